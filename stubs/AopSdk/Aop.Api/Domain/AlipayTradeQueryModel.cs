// Stand-in for the Alipay open platform SDK (Aop.Api.Domain): business model AlipayTradeQueryModel.
using System;
using Newtonsoft.Json;

namespace Aop.Api.Domain
{
    [Serializable]
    public class AlipayTradeQueryModel : AopObject
    {
        [JsonProperty("out_trade_no")]
        public string OutTradeNo { get; set; }

        [JsonProperty("trade_no")]
        public string TradeNo { get; set; }
    }
}
