// Stand-in for the Alipay open platform SDK (Aop.Api.Domain): business model AlipayTradeRefundModel.
using System;
using Newtonsoft.Json;

namespace Aop.Api.Domain
{
    /// <summary>
    /// Only some of the SDK refund model's fields appear here; the SDK class also has goods_detail.
    /// </summary>
    [Serializable]
    public class AlipayTradeRefundModel : AopObject
    {
        [JsonProperty("trade_no")]
        public string TradeNo { get; set; }

        [JsonProperty("out_trade_no")]
        public string OutTradeNo { get; set; }

        [JsonProperty("out_request_no")]
        public string OutRequestNo { get; set; }

        [JsonProperty("refund_amount")]
        public string RefundAmount { get; set; }

        [JsonProperty("refund_reason")]
        public string RefundReason { get; set; }

        [JsonProperty("store_id")]
        public string StoreId { get; set; }

        [JsonProperty("terminal_id")]
        public string TerminalId { get; set; }

        [JsonProperty("operator_id")]
        public string OperatorId { get; set; }
    }
}
