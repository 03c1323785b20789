// Stand-in for the WeChat API server (api.weixin.qq.com), which can't be reached from here: the calls that the
// shop's mini-program login (stubs/WeiXinApi, WeiXinApiUrl) and the invoice cards (stubs/CYInterface_SAVETOWECHATCARDS,
// WXCARD_API_URL) make. It answers from the request and from what it was given before (tokens it issued), in
// WeChat's reply shape {errcode, errmsg, ...}.
// Run: mono WeChatApi.exe [http://127.0.0.1:8095/]
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace WeChatApi
{
    public static class WeChatApiStandIn
    {
        /// <summary>access_token issued -> appid</summary>
        private static readonly ConcurrentDictionary<string, string> Tokens = new ConcurrentDictionary<string, string>();

        public static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://127.0.0.1:8095/");
            listener.Start();
            Console.WriteLine("WeChatApi stand-in listening");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            JObject answer;
            try
            {
                string body = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding).ReadToEnd();
                answer = Dispatch(context.Request.Url.AbsolutePath.Trim('/'), context.Request.QueryString, body);
            }
            catch (Exception ex)
            {
                answer = Error(-1, "system error: " + ex.Message);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString(Newtonsoft.Json.Formatting.None));
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static JObject Error(int code, string msg) => new JObject { ["errcode"] = code, ["errmsg"] = msg };

        private static string Hash(string text)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
        }

        private static JObject Dispatch(string path, NameValueCollection query, string body)
        {
            switch (path)
            {
                case "sns/jscode2session":
                    if (string.IsNullOrEmpty(query["appid"])) return Error(40013, "invalid appid");
                    if (string.IsNullOrEmpty(query["js_code"])) return Error(40029, "invalid code");
                    // One login code stands for one user: the openid and session key follow from it.
                    return new JObject
                    {
                        ["openid"] = "o" + Hash("openid" + query["js_code"]).Substring(0, 27),
                        ["session_key"] = Convert.ToBase64String(Encoding.ASCII.GetBytes(Hash("session" + query["js_code"]).Substring(0, 16)))
                    };
                case "cgi-bin/token":
                    if (query["grant_type"] != "client_credential") return Error(40002, "invalid grant_type");
                    if (string.IsNullOrEmpty(query["appid"])) return Error(40013, "invalid appid");
                    if (string.IsNullOrEmpty(query["secret"])) return Error(40125, "invalid appsecret");
                    string token = Guid.NewGuid().ToString("N");
                    Tokens[token] = query["appid"];
                    return new JObject { ["access_token"] = token, ["expires_in"] = 7200 };
            }
            return Error(40066, "invalid url");
        }
    }
}
