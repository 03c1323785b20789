/*
 * Builds signed Alipay request parameters from a sorted dictionary. FilterPara drops sign,
 * sign_type and empty values, CreateLinkString joins the rest in key order, and that text is
 * MD5-signed with the key from AliBaseInfo. The signed set is then output either as a URL-encoded
 * query string or as a hidden-field HTML form that submits itself to the gateway or the refund
 * address. Notify calls the same two static helpers, so changing their rules changes verification
 * as well.
 */
using System.Collections.Generic;
using System.Text;
using System.Web;

namespace PaymentLib.Ali
{
    /// <summary>
    /// 支付宝请求的签名和表单：参数去掉空值、sign、sign_type后按参数名排序，
    /// 拼成key=value&amp;...，用本实例设置的Sign做MD5签名
    /// </summary>
    internal class Submit
    {
        AliBaseInfo baseinfo;
        public Submit(AliBaseInfo info)
        {
            baseinfo = info;
            GATEWAY_NEW = info.GateUri;
        }

        /// <summary>
        /// 支付宝网关地址
        /// </summary>
        public string GATEWAY_NEW;

        /// <summary>
        /// 除去空值和签名参数
        /// </summary>
        public static SortedDictionary<string, string> FilterPara(SortedDictionary<string, string> dicArrayPre)
        {
            SortedDictionary<string, string> dicArray = new SortedDictionary<string, string>();
            foreach (KeyValuePair<string, string> temp in dicArrayPre)
            {
                // The sign and sign_type checks ignore case, and null or empty values are dropped;
                // for example, {a=1, b=, SIGN=x} becomes {a=1}.
                if (temp.Key.ToLower() != "sign" && temp.Key.ToLower() != "sign_type" && !string.IsNullOrEmpty(temp.Value))
                    dicArray.Add(temp.Key, temp.Value);
            }
            return dicArray;
        }

        /// <summary>
        /// 拼成key=value&amp;key=value
        /// </summary>
        public static string CreateLinkString(IDictionary<string, string> dicArray)
        {
            StringBuilder prestr = new StringBuilder();
            // A SortedDictionary enumerates its keys in ascending order, which fixes the order the
            // signature covers; any other IDictionary is joined in its own enumeration order.
            foreach (KeyValuePair<string, string> temp in dicArray)
            {
                prestr.Append(temp.Key + "=" + temp.Value + "&");
            }
            // Drops the trailing &; an empty dictionary yields an empty string.
            if (prestr.Length > 0) prestr.Remove(prestr.Length - 1, 1);
            return prestr.ToString();
        }

        /// <summary>
        /// 待签名串的签名
        /// </summary>
        public string BuildRequestMysign(SortedDictionary<string, string> sPara)
        {
            // Signs the joined text exactly as given, so callers must pass parameters that are
            // already filtered, as BuildRequestPara does.
            return AlipayMD5.Sign(CreateLinkString(sPara), baseinfo.Sign, baseinfo.Input_charset);
        }

        /// <summary>
        /// 过滤后的参数加上sign和sign_type
        /// </summary>
        private SortedDictionary<string, string> BuildRequestPara(SortedDictionary<string, string> sParaTemp)
        {
            SortedDictionary<string, string> sPara = FilterPara(sParaTemp);
            string mysign = BuildRequestMysign(sPara);
            // sign and sign_type are added only after signing, so neither is part of the signed
            // text; FilterPara already removed both keys, so Add does not collide.
            sPara.Add("sign", mysign);
            sPara.Add("sign_type", baseinfo.Sign_type);
            return sPara;
        }

        /// <summary>
        /// 签名后的参数串，值按code做URL编码
        /// </summary>
        public string BuildRequestParaToString(SortedDictionary<string, string> sParaTemp, Encoding code)
        {
            SortedDictionary<string, string> sPara = BuildRequestPara(sParaTemp);
            StringBuilder prestr = new StringBuilder();
            foreach (KeyValuePair<string, string> temp in sPara)
            {
                // Only the values are URL-encoded, with the encoding passed in; the keys go in
                // unchanged.
                prestr.Append(temp.Key + "=" + HttpUtility.UrlEncode(temp.Value, code) + "&");
            }
            if (prestr.Length > 0) prestr.Remove(prestr.Length - 1, 1);
            return prestr.ToString();
        }

        /// <summary>
        /// 提交到网关的自动提交表单
        /// </summary>
        public string BuildRequest(SortedDictionary<string, string> sParaTemp, string strMethod, string strButtonValue)
        {
            return BuildForm(GATEWAY_NEW, sParaTemp, strMethod, strButtonValue);
        }

        /// <summary>
        /// 提交到退款地址的自动提交表单
        /// </summary>
        public string BuildRefundRequest(SortedDictionary<string, string> sParaTemp, string strMethod, string strButtonValue)
        {
            return BuildForm(baseinfo.RefundUri, sParaTemp, strMethod, strButtonValue);
        }

        private string BuildForm(string gateway, SortedDictionary<string, string> sParaTemp, string strMethod, string strButtonValue)
        {
            SortedDictionary<string, string> dicPara = BuildRequestPara(sParaTemp);
            StringBuilder sbHtml = new StringBuilder();
            // _input_charset is appended straight after the gateway address, so that address must
            // supply the separator before it; strMethod is lowered and then trimmed, so " POST"
            // becomes post.
            sbHtml.Append("<form id='alipaysubmit' name='alipaysubmit' action='" + gateway + "_input_charset=" + baseinfo.Input_charset + "' method='" + strMethod.ToLower().Trim() + "'>");
            foreach (KeyValuePair<string, string> temp in dicPara)
            {
                // Values are HTML-attribute-encoded because they sit inside single-quoted value
                // attributes; keys and strButtonValue are inserted without encoding.
                sbHtml.Append("<input type='hidden' name='" + temp.Key + "' value='" + HttpUtility.HtmlAttributeEncode(temp.Value) + "'/>");
            }
            sbHtml.Append("<input type='submit' value='" + strButtonValue + "' style='display:none;'></form>");
            // The script submits the form as soon as the page runs it, so the hidden submit button
            // is never clicked.
            sbHtml.Append("<script>document.forms['alipaysubmit'].submit();</script>");
            return sbHtml.ToString();
        }
    }
}
