// Stand-in for the Alipay open platform SDK (Aop.Api.Response): answer of AlipayTradeRefund.
using System;
using System.Collections.Generic;
using Aop.Api.Domain;
using Newtonsoft.Json;

namespace Aop.Api.Response
{
    /// <summary>
    /// Only part of the SDK response's fields are mapped here; gmt_refund_pay, for one, is absent.
    /// </summary>
    [Serializable]
    public class AlipayTradeRefundResponse : AopResponse
    {
        [JsonProperty("trade_no")]
        public string TradeNo { get; set; }

        [JsonProperty("out_trade_no")]
        public string OutTradeNo { get; set; }

        [JsonProperty("open_id")]
        public string OpenId { get; set; }

        [JsonProperty("fund_change")]
        public string FundChange { get; set; }

        [JsonProperty("refund_fee")]
        public string RefundFee { get; set; }
    }
}
