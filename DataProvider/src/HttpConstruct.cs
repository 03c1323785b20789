/*
 * Builds a multi-line text dump of the current web request for logging. It covers the session,
 * client host and address, user agent, content type, URL, path and method, then every query-string
 * and form field. IsSecretKey masks the values of fields whose names look secret. Outside a
 * request the property returns the fixed text "no request".
 */
using System;
using System.Linq;
using System.Text;
using System.Web;

namespace DataProvider
{
    internal class HttpConstruct
    {
        public static string HttpContent
        {
            get
            {
                if (HttpContext.Current == null)
                    return "no request";
                HttpContext context = HttpContext.Current;
                StringBuilder httpContent = new StringBuilder();

                httpContent.Append("客户端SESSION_ID:" + (context.Session == null ? "无session" : context.Session.SessionID) + Environment.NewLine);
                httpContent.Append("客户端DNS:" + context.Request.UserHostName + Environment.NewLine);
                httpContent.Append("客户端IP:" + context.Request.UserHostAddress + Environment.NewLine);
                httpContent.Append("用户代理:" + context.Request.UserAgent + Environment.NewLine);
                httpContent.Append("类型:" + context.Request.ContentType + Environment.NewLine);
                httpContent.Append("URL:" + context.Request.Url.ToString() + Environment.NewLine);
                httpContent.Append("请求地址:" + context.Request.AppRelativeCurrentExecutionFilePath + Environment.NewLine);
                httpContent.Append("请求方式:" + context.Request.HttpMethod + Environment.NewLine);
                // Query-string and form values go into the log; values of fields whose names
                // suggest secrets are masked.
                httpContent.Append("请求参数:");
                string[] allKey = context.Request.QueryString.AllKeys;
                foreach (string key in allKey)
                {
                    // For a query ?user=a&pwd=x this adds "    user:a" and "    pwd:******".
                    httpContent.Append("    " + key + ":" + (IsSecretKey(key) ? "******" : context.Request.QueryString[key]) + Environment.NewLine);
                }
                allKey = context.Request.Form.AllKeys;
                foreach (string key in allKey)
                {
                    httpContent.Append("    " + key + ":" + (IsSecretKey(key) ? "******" : context.Request.Form[key]) + Environment.NewLine);
                }
                return httpContent.ToString();
            }
        }

        private static bool IsSecretKey(string key)
        {
            // Entries without a name can have a null key; those are never masked.
            if (key == null)
                return false;
            string k = key.ToLowerInvariant();
            // The test is a case-insensitive substring match, so "UserPassword" and "AccessToken"
            // are masked, as is any unrelated name that happens to contain one of the fragments.
            return new[] { "pass", "pwd", "secret", "token", "credential" }.Any(s => k.Contains(s));
        }
    }
}
