// Stand-in for the Alipay open platform SDK (Aop.Api.Response): answer of AlipayTradeCreate.
using System;
using Newtonsoft.Json;

namespace Aop.Api.Response
{
    [Serializable]
    public class AlipayTradeCreateResponse : AopResponse
    {
        [JsonProperty("out_trade_no")]
        public string OutTradeNo { get; set; }

        [JsonProperty("trade_no")]
        public string TradeNo { get; set; }
    }
}
