// Stand-in for the WeChat Pay merchant API (api.mch.weixin.qq.com), which can't be reached from here: the calls that
// the shop's pay parameters (cyapi/b2c/payment/wxparaminfo, pay/unifiedorder), its pay state and its pay notice
// (pay/orderquery) make through PaymentLib's WxPay, at the addresses that the B2C_FKFSITEM rows FrontPayUri and SchUri give.
// It checks each request's sign with the merchant's key and signs its answers (MD5 over the sorted fields, &key=),
// keeps the orders placed with it, and answers them unpaid (NOTPAY) until the shopper pays: a test's own call
// POST pay/shopperpay with <out_trade_no> marks the order paid and answers the payment notice that WeChat Pay sends.
// Run: mono WeChatPay.exe [http://127.0.0.1:8098/] [MCH_ID=KEY ...]   (the merchants it knows, with their keys)
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using StandInHttpServer;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace WeChatPay
{
    public static class WeChatPayStandIn
    {
        /// <summary>mch_id -> API key</summary>
        private static readonly Dictionary<string, string> Keys = new Dictionary<string, string>();

        /// <summary>out_trade_no -> the order's fields (trade_state NOTPAY or SUCCESS)</summary>
        private static readonly ConcurrentDictionary<string, Dictionary<string, string>> Orders =
            new ConcurrentDictionary<string, Dictionary<string, string>>();

        public static void Main(string[] args)
        {
            foreach (string merchant in args.Skip(1))
            {
                Keys[merchant.Split('=')[0]] = merchant.Substring(merchant.IndexOf('=') + 1);
            }
            StandInHttp.Serve(args.Length > 0 ? args[0] : "http://127.0.0.1:8098/", "WeChatPay", Answer);
        }

        private static void Answer(HttpListenerContext context)
        {
            string answer;
            try
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                answer = ToXml(Dispatch(context.Request.Url.AbsolutePath.Trim('/'), FromXml(body)));
            }
            catch (Exception ex)
            {
                answer = ToXml(Fail("SYSTEMERROR " + ex.Message));
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static Dictionary<string, string> Dispatch(string path, Dictionary<string, string> req)
        {
            string key;
            string outTradeNo = Get(req, "out_trade_no");
            Dictionary<string, string> order;
            if (path == "pay/shopperpay")
            {
                if (!Orders.TryGetValue(outTradeNo, out order)) return Fail("ORDERNOTEXIST");
                lock (order)
                {
                    order["trade_state"] = "SUCCESS";
                    order["transaction_id"] = "42" + DateTime.Now.ToString("yyyyMMddHHmmss") + Math.Abs(outTradeNo.GetHashCode());
                    order["time_end"] = DateTime.Now.ToString("yyyyMMddHHmmss");
                }
                // The payment notice: the paid order's fields, signed.
                Dictionary<string, string> notice = order.Where(kv => kv.Key != "trade_state" && kv.Key != "prepay_id").ToDictionary(kv => kv.Key, kv => kv.Value);
                notice["return_code"] = notice["result_code"] = "SUCCESS";
                return Signed(notice, Keys[order["mch_id"]]);
            }
            if (!Keys.TryGetValue(Get(req, "mch_id"), out key)) return Fail("mch_id参数格式错误");
            if (Get(req, "sign") != Sign(req, key)) return Fail("签名错误");
            Dictionary<string, string> answer = new Dictionary<string, string>
            {
                ["return_code"] = "SUCCESS", ["return_msg"] = "OK", ["appid"] = Get(req, "appid"), ["mch_id"] = req["mch_id"],
                ["nonce_str"] = Guid.NewGuid().ToString("N"), ["result_code"] = "SUCCESS"
            };
            switch (path)
            {
                case "pay/unifiedorder":
                    int fee;
                    if (outTradeNo == "" || !int.TryParse(Get(req, "total_fee"), out fee) || fee <= 0) return Signed(Refused(answer, "PARAM_ERROR"), key);
                    if (Orders.TryGetValue(outTradeNo, out order) && order["trade_state"] == "SUCCESS") return Signed(Refused(answer, "ORDERPAID"), key);
                    string prepayId = "wx" + Guid.NewGuid().ToString("N");
                    Orders[outTradeNo] = new Dictionary<string, string>
                    {
                        ["appid"] = Get(req, "appid"), ["mch_id"] = req["mch_id"], ["out_trade_no"] = outTradeNo, ["total_fee"] = fee.ToString(),
                        ["cash_fee"] = fee.ToString(), ["fee_type"] = "CNY", ["trade_type"] = Get(req, "trade_type"), ["openid"] = Get(req, "openid"),
                        ["attach"] = Get(req, "attach"), ["trade_state"] = "NOTPAY", ["prepay_id"] = prepayId
                    };
                    answer["trade_type"] = Get(req, "trade_type");
                    answer["prepay_id"] = prepayId;
                    if (answer["trade_type"] == "NATIVE") answer["code_url"] = "weixin://wxpay/bizpayurl?pr=" + prepayId.Substring(2, 7);
                    return Signed(answer, key);
                case "pay/orderquery":
                    if (!Orders.TryGetValue(outTradeNo, out order) || order["mch_id"] != req["mch_id"]) return Signed(Refused(answer, "ORDERNOTEXIST"), key);
                    lock (order)
                    {
                        foreach (KeyValuePair<string, string> kv in order) if (kv.Key != "prepay_id") answer[kv.Key] = kv.Value;
                    }
                    answer["trade_state_desc"] = answer["trade_state"] == "SUCCESS" ? "支付成功" : "订单未支付";
                    return Signed(answer, key);
            }
            return Fail("invalid url");
        }

        private static string Get(Dictionary<string, string> d, string name) => d.TryGetValue(name, out string v) && v != null ? v : "";

        private static Dictionary<string, string> Fail(string msg) =>
            new Dictionary<string, string> { ["return_code"] = "FAIL", ["return_msg"] = msg };

        private static Dictionary<string, string> Refused(Dictionary<string, string> answer, string errCode)
        {
            answer["result_code"] = "FAIL";
            answer["err_code"] = errCode;
            answer["err_code_des"] = errCode;
            return answer;
        }

        private static Dictionary<string, string> Signed(Dictionary<string, string> answer, string key)
        {
            answer["sign"] = Sign(answer, key);
            return answer;
        }

        /// <summary>MD5 (upper case) of the non-empty fields but sign, sorted by name, as k=v&amp;... plus &amp;key=KEY</summary>
        private static string Sign(Dictionary<string, string> fields, string key)
        {
            string text = string.Join("&", fields.Where(kv => kv.Key != "sign" && !string.IsNullOrEmpty(kv.Value))
                .OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => kv.Key + "=" + kv.Value)) + "&key=" + key;
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
        }

        private static Dictionary<string, string> FromXml(string xml)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(xml);
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element) fields[node.Name] = node.InnerText;
            }
            return fields;
        }

        private static string ToXml(Dictionary<string, string> fields) =>
            "<xml>" + string.Concat(fields.Select(kv => "<" + kv.Key + "><![CDATA[" + kv.Value + "]]></" + kv.Key + ">")) + "</xml>";
    }
}
