// Stand-in for the Alipay open platform SDK (Aop.Api.Response): answer of AlipayTradeFastpayRefundQuery.
using System;
using Newtonsoft.Json;

namespace Aop.Api.Response
{
    /// <summary>
    /// Only part of the SDK response's fields are mapped here; refund_reason, for one, is absent.
    /// </summary>
    [Serializable]
    public class AlipayTradeFastpayRefundQueryResponse : AopResponse
    {
        [JsonProperty("trade_no")]
        public string TradeNo { get; set; }

        [JsonProperty("out_trade_no")]
        public string OutTradeNo { get; set; }

        [JsonProperty("out_request_no")]
        public string OutRequestNo { get; set; }

        [JsonProperty("refund_amount")]
        public string RefundAmount { get; set; }

        [JsonProperty("total_amount")]
        public string TotalAmount { get; set; }
    }
}
