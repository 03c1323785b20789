// Stand-in for the Alipay open platform SDK (Aop.Api.Domain): business model AlipayTradeFastpayRefundQueryModel.
using System;
using Newtonsoft.Json;

namespace Aop.Api.Domain
{
    [Serializable]
    public class AlipayTradeFastpayRefundQueryModel : AopObject
    {
        [JsonProperty("trade_no")]
        public string TradeNo { get; set; }

        [JsonProperty("out_trade_no")]
        public string OutTradeNo { get; set; }

        [JsonProperty("out_request_no")]
        public string OutRequestNo { get; set; }
    }
}
