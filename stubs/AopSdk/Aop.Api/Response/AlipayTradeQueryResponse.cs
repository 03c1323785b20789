// Stand-in for the Alipay open platform SDK (Aop.Api.Response): answer of AlipayTradeQuery.
using System;
using System.Collections.Generic;
using Aop.Api.Domain;
using Newtonsoft.Json;

namespace Aop.Api.Response
{
    /// <summary>
    /// Only part of the SDK response's fields are mapped here; buyer_logon_id and receipt_amount,
    /// for instance, are absent.
    /// </summary>
    [Serializable]
    public class AlipayTradeQueryResponse : AopResponse
    {
        [JsonProperty("trade_no")]
        public string TradeNo { get; set; }

        [JsonProperty("out_trade_no")]
        public string OutTradeNo { get; set; }

        [JsonProperty("open_id")]
        public string OpenId { get; set; }

        [JsonProperty("buyer_user_id")]
        public string BuyerUserId { get; set; }

        [JsonProperty("trade_status")]
        public string TradeStatus { get; set; }

        [JsonProperty("total_amount")]
        public string TotalAmount { get; set; }

        [JsonProperty("send_pay_date")]
        public string SendPayDate { get; set; }

        [JsonProperty("fund_bill_list")]
        public List<TradeFundBill> FundBillList { get; set; }
    }
}
