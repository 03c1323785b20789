/*
 * Signs gateway request parameters and sends them. BuildRequestPara filters and sorts the caller's
 * parameters with FilterPara, joins them with CreateLinkString, signs that text with
 * AlipayMD5.Sign using Config.Key and Config.Input_charset, and appends the result as "sign". One
 * BuildRequest POSTs the signed set and returns the reply text, and the other returns an HTML form
 * that posts it from the browser. ParseResponse turns a key=value&... reply back into a
 * dictionary.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;

namespace PaymentLib.MAli
{
    /// <summary>
    /// 手机支付宝请求：参数去掉空值和sign后按参数名排序拼成key=value&amp;...，用Config.Key做MD5签名
    /// </summary>
    internal static class Submit
    {
        /// <summary>
        /// Drops entries whose key is "sign" in any letter case or whose value is null or empty,
        /// then orders by ordinal key, so uppercase sorts before lowercase: {b=2, A=1, Sign=x,
        /// c=""} becomes A=1, b=2.
        /// </summary>
        internal static Dictionary<string, string> FilterPara(Dictionary<string, string> dicArrayPre)
        {
            return dicArrayPre.Where(p => p.Key.ToLower() != "sign" && !string.IsNullOrEmpty(p.Value))
                .OrderBy(p => p.Key, System.StringComparer.Ordinal).ToDictionary(p => p.Key, p => p.Value);
        }

        internal static string CreateLinkString(Dictionary<string, string> dicArray)
        {
            // Values are joined raw, not URL-encoded, and this exact text is what gets signed; an
            // empty dictionary gives an empty string.
            return string.Join("&", dicArray.Select(p => p.Key + "=" + p.Value));
        }

        private static Dictionary<string, string> BuildRequestPara(Dictionary<string, string> sParaTemp)
        {
            Dictionary<string, string> sPara = FilterPara(sParaTemp);
            // The signature is computed over the filtered parameters before "sign" is added, so it
            // never covers itself.
            sPara.Add("sign", AlipayMD5.Sign(CreateLinkString(sPara), Config.Key, Config.Input_charset));
            return sPara;
        }

        /// <summary>
        /// 把签名后的参数POST到网关，返回网关的应答
        /// </summary>
        public static string BuildRequest(string GATEWAY_NEW, Dictionary<string, string> sParaTemp)
        {
            Encoding code = Encoding.GetEncoding(Config.Input_charset);
            Dictionary<string, string> sPara = BuildRequestPara(sParaTemp);
            byte[] data = code.GetBytes(string.Join("&", sPara.Select(p => p.Key + "=" + HttpUtility.UrlEncode(p.Value, code))));
            // Only "_input_charset=" is appended, so GATEWAY_NEW has to end with "?" or "&" for
            // the query string to form.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(GATEWAY_NEW + "_input_charset=" + Config.Input_charset);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            // A non-success HTTP status makes GetResponse throw WebException, which is not caught
            // here.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), code))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// 提交到网关的自动提交表单
        /// </summary>
        public static string BuildRequest(string GATEWAY_NEW, Dictionary<string, string> sParaTemp, string strMethod, string strButtonValue)
        {
            Dictionary<string, string> dicPara = BuildRequestPara(sParaTemp);
            StringBuilder sbHtml = new StringBuilder();
            sbHtml.Append("<form id='alipaysubmit' name='alipaysubmit' action='" + GATEWAY_NEW + "_input_charset=" + Config.Input_charset + "' method='" + strMethod.ToLower().Trim() + "'>");
            foreach (KeyValuePair<string, string> temp in dicPara)
            {
                sbHtml.Append("<input type='hidden' name='" + temp.Key + "' value='" + HttpUtility.HtmlAttributeEncode(temp.Value) + "'/>");
            }
            sbHtml.Append("<input type='submit' value='" + strButtonValue + "' style='display:none;'></form>");
            sbHtml.Append("<script>document.forms['alipaysubmit'].submit();</script>");
            return sbHtml.ToString();
        }

        /// <summary>
        /// 解析网关应答key=value&amp;...，res_data中的request_token放入"request_token"
        /// </summary>
        public static Dictionary<string, string> ParseResponse(string strText)
        {
            Dictionary<string, string> dicText = new Dictionary<string, string>();
            // Pieces with no "=" or starting with "=" are skipped, and values keep any later "="
            // and are not URL-decoded. A repeated key keeps its last value, so "a=1&b=x=y&=z&c"
            // gives a=1 and b=x=y.
            foreach (string text in strText.Split('&'))
            {
                int nPos = text.IndexOf('=');
                if (nPos > 0) dicText[text.Substring(0, nPos)] = text.Substring(nPos + 1);
            }
            if (dicText.ContainsKey("res_data"))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(dicText["res_data"]);
                // If res_data has no request_token node, SelectSingleNode returns null and reading
                // InnerText throws NullReferenceException.
                dicText["request_token"] = xmlDoc.SelectSingleNode("/direct_trade_create_res/request_token").InnerText;
            }
            return dicText;
        }
    }
}
