// Stand-in for the Alipay open platform SDK (Aop.Api.Request): API alipay.system.oauth.token.
using System.Collections.Generic;
using Aop.Api.Response;

namespace Aop.Api.Request
{
    /// <summary>
    /// Unlike the SDK request, this stub has no RefreshToken property, so refresh_token is never
    /// sent.
    /// </summary>
    public class AlipaySystemOauthTokenRequest : AopRequest<AlipaySystemOauthTokenResponse>
    {
        public string GrantType { get; set; }
        public string Code { get; set; }

        public override string GetApiName()
        {
            return "alipay.system.oauth.token";
        }

        public override IDictionary<string, string> GetParameters()
        {
            IDictionary<string, string> parameters = base.GetParameters();
            parameters.Add("grant_type", GrantType);
            parameters.Add("code", Code);
            return parameters;
        }
    }
}
