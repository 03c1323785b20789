// Stand-in for the Alipay open platform SDK (Aop.Api): base of every response.
using System;
using Newtonsoft.Json;

namespace Aop.Api
{
    [Serializable]
    public abstract class AopResponse
    {
        /// <summary>网关返回码</summary>
        [JsonProperty("code")]
        public string Code { get; set; }

        /// <summary>网关返回码描述</summary>
        [JsonProperty("msg")]
        public string Msg { get; set; }

        /// <summary>业务返回码</summary>
        [JsonProperty("sub_code")]
        public string SubCode { get; set; }

        /// <summary>业务返回码描述</summary>
        [JsonProperty("sub_msg")]
        public string SubMsg { get; set; }

        /// <summary>响应原始内容</summary>
        [JsonIgnore]
        public string Body { get; set; }

        /// <summary>响应结果是否错误</summary>
        [JsonIgnore]
        public bool IsError
        {
            get { return !string.IsNullOrEmpty(this.SubCode); }
        }
    }
}
