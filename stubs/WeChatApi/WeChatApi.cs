// Stand-in for the WeChat API server (api.weixin.qq.com), which can't be reached from here: the calls that the
// shop's mini-program login (stubs/WeiXinApi, WeiXinApiUrl) and the invoice cards (stubs/CYInterface_SAVETOWECHATCARDS,
// WXCARD_API_URL) make. It answers from the request and from what it was given before (tokens and tickets it
// issued, cards it created, PDFs it received, invoice orders it was asked about), in WeChat's reply shape
// {errcode, errmsg, ...}. Opening an auth_url that it handed out stands for the user's authorization of that order.
// Run: mono WeChatApi.exe [http://127.0.0.1:8095/]
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using StandInHttpServer;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace WeChatApi
{
    public static class WeChatApiStandIn
    {
        /// <summary>access_token issued -> appid</summary>
        private static readonly ConcurrentDictionary<string, string> Tokens = new ConcurrentDictionary<string, string>();
        private static readonly ConcurrentDictionary<string, string> Tickets = new ConcurrentDictionary<string, string>();
        /// <summary>card_id -> payee; s_media_id -> PDF size; order_id -> invoice_status</summary>
        private static readonly ConcurrentDictionary<string, string> Cards = new ConcurrentDictionary<string, string>();
        private static readonly ConcurrentDictionary<string, int> Pdfs = new ConcurrentDictionary<string, int>();
        private static readonly ConcurrentDictionary<string, string> Orders = new ConcurrentDictionary<string, string>();
        private static string Prefix;

        public static void Main(string[] args)
        {
            Prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8095/";
            StandInHttp.Serve(Prefix, "WeChatApi", Answer);
        }

        private static void Answer(HttpListenerContext context)
        {
            JObject answer;
            try
            {
                // Latin-1 keeps an uploaded file's bytes as they are; JSON bodies are read as UTF-8.
                string body = new StreamReader(context.Request.InputStream, Encoding.GetEncoding(28591)).ReadToEnd();
                if (!(context.Request.ContentType ?? "").StartsWith("multipart/"))
                    body = Encoding.UTF8.GetString(Encoding.GetEncoding(28591).GetBytes(body));
                answer = Dispatch(context.Request.Url.AbsolutePath.Trim('/'), context.Request.QueryString, body, context.Request.ContentType);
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

        private static JObject Ok(JObject o)
        {
            o.AddFirst(new JProperty("errmsg", "ok"));
            o.AddFirst(new JProperty("errcode", 0));
            return o;
        }

        private static JObject Dispatch(string path, NameValueCollection query, string body, string contentType)
        {
            string appid;
            if (path == "invoice/auth")
            {
                // The auth page of an order: opening it is the user's authorization.
                if (!Orders.ContainsKey(query["order_id"] ?? "")) return Error(72038, "invoice order never auth");
                Orders[query["order_id"]] = "auth success";
                return Ok(new JObject());
            }
            if (!Tokens.TryGetValue(query["access_token"] ?? "", out appid) && !path.StartsWith("sns/") && path != "cgi-bin/token")
                return Error(40001, "invalid credential, access_token is invalid or not latest");
            string spappid = Convert.ToBase64String(Encoding.UTF8.GetBytes(appid ?? ""));
            JObject req = path.StartsWith("card/") && !(contentType ?? "").StartsWith("multipart/") ? JObject.Parse(body) : null;
            switch (path)
            {
                // Here neither secret nor grant_type is checked, and the openid is derived from
                // the login code. Two login codes from the same user therefore give two different
                // openids. WeChat checks the secret and gives a user the same openid under one
                // appid for every login.
                case "sns/jscode2session":
                    if (string.IsNullOrEmpty(query["appid"])) return Error(40013, "invalid appid");
                    if (string.IsNullOrEmpty(query["js_code"])) return Error(40029, "invalid code");
                    // One login code stands for one user: the openid and session key follow from it.
                    return new JObject
                    {
                        ["openid"] = "o" + Hash("openid" + query["js_code"]).Substring(0, 27),
                        ["session_key"] = Convert.ToBase64String(Encoding.ASCII.GetBytes(Hash("session" + query["js_code"]).Substring(0, 16)))
                    };
                // Here any non-empty secret is accepted, and the token issued stays valid for as
                // long as the process runs, despite expires_in. WeChat checks the secret against
                // the appid and stops accepting a token once it has expired.
                case "cgi-bin/token":
                    if (query["grant_type"] != "client_credential") return Error(40002, "invalid grant_type");
                    if (string.IsNullOrEmpty(query["appid"])) return Error(40013, "invalid appid");
                    if (string.IsNullOrEmpty(query["secret"])) return Error(40125, "invalid appsecret");
                    string token = Guid.NewGuid().ToString("N");
                    Tokens[token] = query["appid"];
                    return new JObject { ["access_token"] = token, ["expires_in"] = 7200 };
                // Like the access tokens, a ticket issued here never expires and stays valid until
                // the process stops, whatever expires_in says. WeChat stops accepting an expired
                // ticket.
                case "cgi-bin/ticket/getticket":
                    if (query["type"] != "wx_card") return Error(40097, "invalid args: type");
                    string ticket = Guid.NewGuid().ToString("N");
                    Tickets[ticket] = appid;
                    return Ok(new JObject { ["ticket"] = ticket, ["expires_in"] = 7200 });
                case "card/invoice/setbizattr":
                    if (query["action"] != "set_contact" || string.IsNullOrEmpty((string)req.SelectToken("contact.phone")))
                        return Error(40097, "invalid args: contact.phone");
                    return Ok(new JObject());
                case "card/invoice/seturl":
                    return Ok(new JObject { ["invoice_url"] = Prefix + "invoice/list?action=list&s_pappid=" + spappid });
                case "card/invoice/getauthurl":
                    if ((string)req["s_pappid"] != spappid) return Error(40097, "invalid args: s_pappid");
                    if (!Tickets.ContainsKey((string)req["ticket"] ?? "")) return Error(40097, "invalid args: ticket");
                    if (string.IsNullOrEmpty((string)req["order_id"]) || string.IsNullOrEmpty((string)req["money"]))
                        return Error(40097, "invalid args: order_id, money");
                    Orders.TryAdd((string)req["order_id"], "auth pending");
                    return Ok(new JObject
                    {
                        ["auth_url"] = Prefix + "invoice/auth?s_pappid=" + Uri.EscapeDataString(spappid) + "&order_id=" + Uri.EscapeDataString((string)req["order_id"]),
                        ["appid"] = appid
                    });
                case "card/invoice/getauthdata":
                    string status;
                    if ((string)req["s_pappid"] != spappid) return Error(40097, "invalid args: s_pappid");
                    if (!Orders.TryGetValue((string)req["order_id"] ?? "", out status)) return Error(72038, "invoice order never auth");
                    return Ok(new JObject { ["invoice_status"] = status, ["auth_time"] = DateTimeOffset.Now.ToUnixTimeSeconds() });
                case "card/invoice/platform/createcard":
                    if (string.IsNullOrEmpty((string)req.SelectToken("invoice_info.payee")) || string.IsNullOrEmpty((string)req.SelectToken("invoice_info.base_info.title")))
                        return Error(40097, "invalid args: payee, title");
                    string cardId = "p" + Guid.NewGuid().ToString("N").Substring(0, 27);
                    Cards[cardId] = (string)req.SelectToken("invoice_info.payee");
                    return Ok(new JObject { ["card_id"] = cardId });
                case "card/invoice/platform/setpdf":
                    // multipart/form-data: the file is what stands between the part's headers and the closing boundary.
                    string boundary = "--" + contentType.Substring(contentType.IndexOf("boundary=") + 9).Trim('"');
                    int start = body.IndexOf("\r\n\r\n", body.IndexOf(boundary)) + 4;
                    string pdf = body.Substring(start, body.IndexOf("\r\n" + boundary, start) - start);
                    if (!pdf.StartsWith("%PDF")) return Error(40005, "invalid file type");
                    string mediaId = Guid.NewGuid().ToString("N");
                    Pdfs[mediaId] = pdf.Length;
                    return Ok(new JObject { ["s_media_id"] = mediaId });
                case "card/invoice/insert":
                    string orderId = (string)req["order_id"] ?? "";
                    if (!Cards.ContainsKey((string)req["card_id"] ?? "")) return Error(40097, "invalid args: card_id");
                    if (!Pdfs.ContainsKey((string)req.SelectToken("card_ext.user_card.invoice_user_data.s_pdf_media_id") ?? ""))
                        return Error(40097, "invalid args: s_pdf_media_id");
                    if (!Orders.TryGetValue(orderId, out status) || status == "auth pending") return Error(72038, "invoice order never auth");
                    if (status == "invoice send") return Error(72031, "invoice already inserted");
                    Orders[orderId] = "invoice send";
                    return Ok(new JObject { ["code"] = Hash(orderId + req["card_id"]).Substring(0, 12), ["openid"] = "o" + Hash("openid" + orderId).Substring(0, 27) });
            }
            return Error(40066, "invalid url");
        }
    }
}
