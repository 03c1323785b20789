// Stand-in for the Alipay open platform SDK (Aop.Api.Response): answer of AlipayTradeCancel.
using System;
using System.Collections.Generic;
using Aop.Api.Domain;
using Newtonsoft.Json;

namespace Aop.Api.Response
{
    [Serializable]
    public class AlipayTradeCancelResponse : AopResponse
    {
        [JsonProperty("trade_no")]
        public string TradeNo { get; set; }

        [JsonProperty("out_trade_no")]
        public string OutTradeNo { get; set; }

        [JsonProperty("retry_flag")]
        public string RetryFlag { get; set; }
    }
}
