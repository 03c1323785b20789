// Stand-in for the Alipay open platform SDK (Aop.Api.Response): answer of AlipaySystemOauthToken.
using System;
using Newtonsoft.Json;

namespace Aop.Api.Response
{
    [Serializable]
    public class AlipaySystemOauthTokenResponse : AopResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("alipay_user_id")]
        public string AlipayUserId { get; set; }

        [JsonProperty("user_id")]
        public string UserId { get; set; }
    }
}
