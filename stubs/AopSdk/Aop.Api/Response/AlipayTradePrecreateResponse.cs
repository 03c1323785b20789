// Stand-in for the Alipay open platform SDK (Aop.Api.Response): answer of AlipayTradePrecreate.
using System;
using System.Collections.Generic;
using Aop.Api.Domain;
using Newtonsoft.Json;

namespace Aop.Api.Response
{
    [Serializable]
    public class AlipayTradePrecreateResponse : AopResponse
    {
        [JsonProperty("out_trade_no")]
        public string OutTradeNo { get; set; }

        [JsonProperty("qr_code")]
        public string QrCode { get; set; }
    }
}
