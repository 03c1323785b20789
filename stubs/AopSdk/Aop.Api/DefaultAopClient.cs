// Stand-in for the Alipay open platform SDK (Aop.Api): the client. It builds the public and business parameters,
// signs them (RSA/RSA2) with the application private key, posts them to the gateway URL it is given, parses the
// "<api_name>_response" node of the JSON answer and, when an Alipay public key is set, checks the answer's sign.
// The sign-in (alipay.system.oauth.token) is signed the same way but answered here, for its service can't be reached:
// the user id and access token follow from the authorization code, as one code stands for one shopper.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Aop.Api.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Aop.Api
{
    public class DefaultAopClient : IAopClient
    {
        public const string APP_ID = "app_id";
        public const string FORMAT = "format";
        public const string METHOD = "method";
        public const string TIMESTAMP = "timestamp";
        public const string VERSION = "version";
        public const string SIGN_TYPE = "sign_type";
        public const string ACCESS_TOKEN = "auth_token";
        public const string SIGN = "sign";
        public const string CHARSET = "charset";
        public const string NOTIFY_URL = "notify_url";
        public const string RETURN_URL = "return_url";
        public const string APP_AUTH_TOKEN = "app_auth_token";
        public const string BIZ_CONTENT = "biz_content";

        private readonly string serverUrl;
        private readonly string appId;
        private readonly string privateKeyPem;
        private readonly string format;
        private readonly string version;
        private readonly string signType;
        private readonly string alipayPublicKey;
        private readonly string charset;
        private readonly bool keyFromFile;

        public int Timeout { get; set; } = 100000;

        public DefaultAopClient(string serverUrl, string appId, string privateKeyPem, string format, string version,
            string signType, string alipayPulicKey, string charset, bool keyFromFile)
        {
            this.serverUrl = serverUrl;
            this.appId = appId;
            this.privateKeyPem = privateKeyPem;
            this.format = format;
            this.version = version;
            this.signType = string.IsNullOrEmpty(signType) ? "RSA" : signType;
            this.alipayPublicKey = alipayPulicKey;
            this.charset = string.IsNullOrEmpty(charset) ? "utf-8" : charset;
            this.keyFromFile = keyFromFile;
        }

        public T Execute<T>(IAopRequest<T> request) where T : AopResponse
        {
            return Execute(request, null, null);
        }

        public T Execute<T>(IAopRequest<T> request, string session) where T : AopResponse
        {
            return Execute(request, session, null);
        }

        public T Execute<T>(IAopRequest<T> request, string session, string appAuthToken) where T : AopResponse
        {
            IDictionary<string, string> appParams = new Dictionary<string, string>(request.GetParameters());
            IDictionary<string, string> sysParams = SystemParameters(request, session, appAuthToken);
            IDictionary<string, string> all = new Dictionary<string, string>(appParams);
            foreach (KeyValuePair<string, string> kv in sysParams) all[kv.Key] = kv.Value;
            sysParams[SIGN] = AlipaySignature.RSASign(all, privateKeyPem, charset, keyFromFile, signType);

            string url = serverUrl + (serverUrl.Contains("?") ? "&" : "?") + BuildQuery(sysParams);
            // Unlike the real client, this stub makes no HTTP call for the sign-in request, and
            // the signed URL built above is ignored for it.
            string body = request is Request.AlipaySystemOauthTokenRequest ? SignIn(appParams) : DoPost(url, BuildQuery(appParams));

            return ParseResponse(request, body);
        }

        public T pageExecute<T>(IAopRequest<T> request) where T : AopResponse
        {
            return pageExecute(request, null, "POST");
        }

        /// <summary>页面跳转类接口: GET 返回带签名的链接, POST 返回自动提交的表单</summary>
        public T pageExecute<T>(IAopRequest<T> request, string session, string reqMethod) where T : AopResponse
        {
            IDictionary<string, string> all = SignedParameters(request, session, null);
            T rsp = Activator.CreateInstance<T>();
            string url = serverUrl + (serverUrl.Contains("?") ? "&" : "?");
            if ("GET".Equals(reqMethod, StringComparison.OrdinalIgnoreCase))
            {
                rsp.Body = url + BuildQuery(all);
            }
            else
            {
                StringBuilder form = new StringBuilder();
                form.Append("<form id='alipaysubmit' name='alipaysubmit' action='").Append(url).Append("charset=").Append(charset)
                    .Append("' method='POST'>");
                foreach (KeyValuePair<string, string> kv in all)
                {
                    form.Append("<input  name='").Append(kv.Key).Append("' value='")
                        .Append(kv.Value == null ? "" : kv.Value.Replace("'", "&apos;")).Append("'/>");
                }
                form.Append("<input type='submit' value='POST' style='display:none;'></form>");
                form.Append("<script>document.forms['alipaysubmit'].submit();</script>");
                rsp.Body = form.ToString();
            }
            return rsp;
        }

        /// <summary>App 支付等: 返回带签名的请求串, 由客户端提交</summary>
        public T SdkExecute<T>(IAopRequest<T> request) where T : AopResponse
        {
            T rsp = Activator.CreateInstance<T>();
            rsp.Body = BuildQuery(SignedParameters(request, null, null));
            return rsp;
        }

        private IDictionary<string, string> SignedParameters<T>(IAopRequest<T> request, string session, string appAuthToken) where T : AopResponse
        {
            IDictionary<string, string> all = new Dictionary<string, string>(request.GetParameters());
            foreach (KeyValuePair<string, string> kv in SystemParameters(request, session, appAuthToken)) all[kv.Key] = kv.Value;
            all[SIGN] = AlipaySignature.RSASign(all, privateKeyPem, charset, keyFromFile, signType);
            return all;
        }

        private IDictionary<string, string> SystemParameters<T>(IAopRequest<T> request, string session, string appAuthToken) where T : AopResponse
        {
            IDictionary<string, string> p = new Dictionary<string, string>();
            p[METHOD] = request.GetApiName();
            p[VERSION] = string.IsNullOrEmpty(request.GetApiVersion()) ? version : request.GetApiVersion();
            p[APP_ID] = appId;
            p[FORMAT] = format;
            p[TIMESTAMP] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            p[ACCESS_TOKEN] = session;
            p[SIGN_TYPE] = signType;
            p[NOTIFY_URL] = request.GetNotifyUrl();
            p[RETURN_URL] = request.GetReturnUrl();
            p[CHARSET] = charset;
            p[APP_AUTH_TOKEN] = appAuthToken;
            List<string> empty = new List<string>();
            foreach (KeyValuePair<string, string> kv in p) if (string.IsNullOrEmpty(kv.Value)) empty.Add(kv.Key);
            foreach (string k in empty) p.Remove(k);
            return p;
        }

        private string BuildQuery(IDictionary<string, string> parameters)
        {
            Encoding enc = AlipaySignature.GetEncoding(charset);
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> kv in parameters)
            {
                if (string.IsNullOrEmpty(kv.Key) || string.IsNullOrEmpty(kv.Value)) continue;
                if (sb.Length > 0) sb.Append("&");
                sb.Append(kv.Key).Append("=").Append(HttpUtility.UrlEncode(kv.Value, enc));
            }
            return sb.ToString();
        }

        private string DoPost(string url, string postData)
        {
            Encoding enc = AlipaySignature.GetEncoding(charset);
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            req.Timeout = Timeout;
            req.ContentType = "application/x-www-form-urlencoded;charset=" + charset;
            byte[] data = enc.GetBytes(postData);
            req.ContentLength = data.Length;
            using (Stream s = req.GetRequestStream())
            {
                s.Write(data, 0, data.Length);
            }
            using (HttpWebResponse rsp = (HttpWebResponse)req.GetResponse())
            using (StreamReader reader = new StreamReader(rsp.GetResponseStream(), enc))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>换取授权访问令牌: 授权码对应的用户标识(2088开头16位)与令牌由授权码得出</summary>
        private static string SignIn(IDictionary<string, string> appParams)
        {
            string code;
            if (!appParams.TryGetValue("code", out code) || string.IsNullOrEmpty(code))
            {
                // A missing or empty code gets a fixed error_response with sub_code
                // isv.code-invalid, with no gateway involved.
                return "{\"error_response\":{\"code\":\"40002\",\"msg\":\"Invalid Arguments\",\"sub_code\":\"isv.code-invalid\",\"sub_msg\":\"授权码code无效\"}}";
            }
            string hash;
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                hash = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(code))).Replace("-", "");
            }
            // The user id is 2088 plus twelve digits: the first 15 hex digits of the code's MD5,
            // taken modulo 10^12 and zero-padded. One code therefore always yields the same
            // 16-character id, where the real service returns the id of the shopper who granted
            // it.
            string userId = "2088" + (Convert.ToUInt64(hash.Substring(0, 15), 16) % 1000000000000UL).ToString("D12");
            return JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                ["alipay_system_oauth_token_response"] = new Dictionary<string, object>
                {
                    ["user_id"] = userId, ["alipay_user_id"] = userId, ["access_token"] = "authusr" + hash, ["expires_in"] = 1296000
                }
            });
        }

        private T ParseResponse<T>(IAopRequest<T> request, string body) where T : AopResponse
        {
            string nodeName = request.GetApiName().Replace('.', '_') + "_response";
            JObject root = JObject.Parse(body);
            if (root[nodeName] == null && root["error_response"] != null)
            {
                nodeName = "error_response";
            }
            string nodeText = RawNode(body, nodeName);
            T rsp = nodeText == null ? Activator.CreateInstance<T>() : JsonConvert.DeserializeObject<T>(nodeText);
            rsp.Body = body;

            if (!string.IsNullOrEmpty(alipayPublicKey))
            {
                string sign = (string)root[SIGN];
                if (nodeText == null)
                {
                    throw new AopException("sign check fail: Body is Empty!");
                }
                if (!rsp.IsError || !string.IsNullOrEmpty(sign))
                {
                    if (!AlipaySignature.RSACheckContent(nodeText, sign, alipayPublicKey, charset, signType, keyFromFile))
                    {
                        throw new AopException("sign check fail: check Sign and Data Fail!");
                    }
                }
            }
            return rsp;
        }

        /// <summary>取响应中某节点的原文(验签内容)</summary>
        private static string RawNode(string body, string nodeName)
        {
            int i = body.IndexOf("\"" + nodeName + "\"", StringComparison.Ordinal);
            if (i < 0) return null;
            i = body.IndexOf(':', i + nodeName.Length + 2);
            if (i < 0) return null;
            i++;
            while (i < body.Length && char.IsWhiteSpace(body[i])) i++;
            if (i >= body.Length || body[i] != '{') return null;
            int depth = 0;
            bool inString = false;
            for (int j = i; j < body.Length; j++)
            {
                char c = body[j];
                if (inString)
                {
                    if (c == '\\') j++;
                    else if (c == '"') inString = false;
                }
                else if (c == '"') inString = true;
                else if (c == '{') depth++;
                else if (c == '}' && --depth == 0) return body.Substring(i, j - i + 1);
            }
            return null;
        }
    }
}
