// Stand-in for the Alipay open platform SDK (Aop.Api.Response): answer of ZolozAuthenticationCustomerSmilepayInitialize.
using System;
using System.Collections.Generic;
using Aop.Api.Domain;
using Newtonsoft.Json;

namespace Aop.Api.Response
{
    [Serializable]
    public class ZolozAuthenticationCustomerSmilepayInitializeResponse : AopResponse
    {
        [JsonProperty("result")]
        public string Result { get; set; }
    }
}
