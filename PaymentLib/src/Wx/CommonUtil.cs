/*
 * Helpers for the xml and MD5 signing scheme used by WxPay. They build a 32-character random nonce
 * and a sorted key=value&... string, whose MD5 with "&key=" plus the secret appended is the
 * signature, and they convert between flat dictionaries and <xml> documents. Because the sorted
 * string skips "sign", GetSign both signs outgoing parameters and recomputes the sign of a parsed
 * reply.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using PaymentLib.Ten;

namespace PaymentLib.Wx
{
    /// <summary>
    /// 微信支付工具：随机串、参数串和签名
    /// </summary>
    public class CommonUtil
    {
        /// <summary>
        /// 32位随机串(字母和数字)
        /// </summary>
        public static string CreateNoncestr()
        {
            string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            byte[] buffer = new byte[32];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(buffer);
            }
            StringBuilder sb = new StringBuilder(32);
            foreach (byte b in buffer) sb.Append(chars[b % chars.Length]);
            return sb.ToString();
        }

        /// <summary>
        /// 参数按参数名的ASCII码排序拼成key=value&amp;key=value，空值和sign不参加
        /// </summary>
        public static string FormatBizQueryParaMap(IDictionary<string, string> paraMap, bool urlencode)
        {
            // Copies into an ordinal-sorted map, so "Body" sorts before "appid". The check below
            // skips empty values and only the exact lowercase key "sign".
            SortedDictionary<string, string> sorted = new SortedDictionary<string, string>(paraMap, StringComparer.Ordinal);
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> kv in sorted)
            {
                if (string.IsNullOrEmpty(kv.Value) || kv.Key == "sign") continue;
                if (sb.Length > 0) sb.Append("&");
                sb.Append(kv.Key + "=" + (urlencode ? HttpUtility.UrlEncode(kv.Value, Encoding.UTF8) : kv.Value));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 签名：排序后的参数串加上&amp;key=密钥，取UTF-8的MD5，大写
        /// </summary>
        public static string GetSign(IDictionary<string, string> paraMap, string key)
        {
            // For {b=2, a=1, sign=x} and key k, the hashed text is a=1&b=2&key=k.
            return MD5Util.GetMD5(FormatBizQueryParaMap(paraMap, false) + "&key=" + key, "utf-8");
        }

        /// <summary>
        /// 参数转为微信支付的xml报文
        /// </summary>
        public static string ArrayToXml(IDictionary<string, string> arr)
        {
            StringBuilder xml = new StringBuilder("<xml>");
            foreach (KeyValuePair<string, string> kv in arr)
            {
                // Values are wrapped in CDATA, and keys become element names as given, in the
                // order arr enumerates them.
                xml.Append("<" + kv.Key + "><![CDATA[" + kv.Value + "]]></" + kv.Key + ">");
            }
            xml.Append("</xml>");
            return xml.ToString();
        }

        /// <summary>
        /// 微信支付的xml报文转为参数
        /// </summary>
        public static Dictionary<string, string> XmlToArray(string xml)
        {
            Dictionary<string, string> arr = new Dictionary<string, string>();
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            foreach (System.Xml.XmlNode node in doc.DocumentElement.ChildNodes)
            {
                // Only direct element children of the root are kept. A nested element's text is
                // flattened through InnerText, and a repeated name keeps its last value.
                if (node.NodeType == System.Xml.XmlNodeType.Element) arr[node.Name] = node.InnerText;
            }
            return arr;
        }
    }
}
