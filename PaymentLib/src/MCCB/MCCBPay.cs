/*
 * A client for a gateway that signs every message with MD5, driven by reflection over models whose
 * properties carry ParamModelAttribute. CCB2_pay, getPostData and checkSign use one signing rule:
 * the lowercase hex MD5 of "name=value" pairs joined by "&", followed by "&" and the MD5 of
 * SignKey. CCB2_pay returns a self-submitting payment form, and CCB2_PayResult reads notification
 * fields from the request and verifies them. The query, refund and refund query methods post a
 * signed request through getPostData and parse the reply as XML or as a query string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Web;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace PaymentLib.MCCB
{
    public class MCCBPay : PayBase
    {
        /// <summary>
        /// Supplies SignKey to every signing and verification path, which is why the constructor
        /// rejects a null info or an empty key.
        /// </summary>
        private CCB2BaseInfo info;

        public MCCBPay(CCB2BaseInfo info)
        {
            if (info == null) throw new Exception("参数不能为空!");
            if (String.IsNullOrEmpty(info.SignKey)) throw new Exception("签名密钥不能为空!");
            this.info = info;
        }

        private string getSign(string pstr, string signkey, string encode = "UTF-8")
        {
            string unsignstr = pstr + "&" + MD5EncryptPlus(signkey, encode);
            return MD5EncryptPlus(unsignstr, encode);
        }

        /// <summary>
        /// Hashes strSource in the named encoding and returns 32 lowercase hex characters with the
        /// dashes of BitConverter removed.
        /// </summary>
        private string MD5EncryptPlus(string strSource, string encode)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider MD5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            return BitConverter.ToString(MD5.ComputeHash(System.Text.Encoding.GetEncoding(encode).GetBytes(strSource))).Replace("-", "").ToLower();
        }

        #region 获取提交的list

        /// <summary>
        /// Builds the signed request from the model, sends it to postUrl through HttpClient and
        /// returns the text that callers parse as the reply. The computed signature also comes back
        /// through sign.
        /// </summary>
        private string getPostData(object info, string encoding,string postUrl,out string sign)
        {
            if (String.IsNullOrEmpty(encoding)) encoding = "UTF-8";
            HttpClient client = new HttpClient(postUrl, System.Text.Encoding.GetEncoding(encoding));
            // The signed string follows the order that GetProperties returns, which .NET does not
            // guarantee to be declaration order.
            System.Reflection.PropertyInfo[] PropertyInfos = info.GetType().GetProperties();
            object[] attributearr = null;
            ParamModelAttribute paramAttr = null;
            object propertyvalue = null;
            List<string> signlst = new List<string>();
            foreach (System.Reflection.PropertyInfo PropertyInfo in PropertyInfos)
            {//遍历数据对象
                propertyvalue = PropertyInfo.GetValue(info, null);
                // paramAttr is replaced only when an attribute is found, so every property is
                // expected to carry ParamModelAttribute, whose ParamName becomes the field name.
                attributearr = PropertyInfo.GetCustomAttributes(typeof(ParamModelAttribute), false);
                if (attributearr != null)
                {
                    foreach (ParamModelAttribute ct in attributearr)
                    {
                        if (ct != null)
                        {
                            paramAttr = ct;
                        }
                    }
                }
                //新值
                if (propertyvalue == null)
                {
                    // A null value is signed and sent as empty, so a field named X becomes "X=" in
                    // the signed text.
                    propertyvalue = "";
                }

                //验证属性较验
                if (!paramAttr.IsCanBeEmpty && String.IsNullOrEmpty(propertyvalue.ToString()))
                {
                    // A field marked as not allowed to be empty stops the request with an
                    // exception naming the field, before anything is sent.
                    throw new Exception("参数" + paramAttr.ParamName + "不能为空!");
                }

                //添加到签名
                signlst.Add(paramAttr.ParamName + "=" + propertyvalue.ToString());

                //添加到参数列表
                client.PostingData.Add(paramAttr.ParamName, propertyvalue.ToString());
            }

            string pkey = MD5EncryptPlus(this.info.SignKey, encoding);
            // For example, fields a=1 and b=2 are signed as MD5 of "a=1&b=2&" plus MD5(SignKey).
            // The "sign" field is added afterwards and is never part of the hashed text.
            string pstr = MD5EncryptPlus(String.Join("&", signlst) + "&" + pkey, encoding);
            sign = pstr;
            client.PostingData.Add("sign", pstr);
            return client.GetString();//返回提交的数据
        }
        #endregion

        #region 验证签名

        /// <summary>
        /// Recomputes the signature of a reply model with the same rule and compares it with the
        /// model's SIGN property; true means the two match exactly.
        /// </summary>
        private bool checkSign(object obj, string encoding)
        {
            if (String.IsNullOrEmpty(encoding)) encoding = "UTF-8";

            System.Reflection.PropertyInfo[] PropertyInfos = obj.GetType().GetProperties();
            object[] attributearr = null;
            ParamModelAttribute paramAttr = null;
            object propertyvalue = null;
            List<string> signlst = new List<string>();
            string pstr = string.Empty;

            foreach (var PropertyInfo in PropertyInfos)
            {//遍历数据对象

                // The property named SIGN, in any letter case, holds the expected value and is
                // left out of the hashed text.
                if (PropertyInfo.Name.ToUpper().Equals("SIGN"))
                {
                    pstr = PropertyInfo.GetValue(obj,null).ToString();
                    continue;
                }
                propertyvalue = PropertyInfo.GetValue(obj,null);
                attributearr = PropertyInfo.GetCustomAttributes(typeof(ParamModelAttribute), false);
                if (attributearr != null)
                {
                    foreach (ParamModelAttribute ct in attributearr)
                    {
                        if (ct != null)
                        {
                            paramAttr = ct;
                        }
                    }
                }
                //新值
                if (propertyvalue == null)
                {
                    propertyvalue = "";
                }

                // A property without an attribute, when no attribute has been seen yet, is signed
                // under its own property name.
                if (paramAttr == null)
                {
                    signlst.Add(PropertyInfo.Name + "=" + propertyvalue.ToString());
                }
                else
                {
                    //添加到签名
                    signlst.Add(paramAttr.ParamName + "=" + propertyvalue.ToString());
                }
            }

            string pkey = MD5EncryptPlus(info.SignKey, encoding);
            string str = MD5EncryptPlus(String.Join("&", signlst) + "&" + pkey, encoding);
            // The comparison is ordinal and case-sensitive, so the reply's sign must be lowercase
            // hex, as MD5EncryptPlus produces.
            return str.Equals(pstr);
        }
        #endregion

        #region 处理返回信息
        /// <summary>
        /// Returns the value of key from a query-string-like text, or "" when the key is absent.
        /// </summary>
        private string GetParam(string url, string key)
        {
            // Group 1 captures everything after the first "key=" up to the next "&" or the end of
            // the text.
            Regex r = new Regex(@"(?:^|/?|&)" + key + @"=([^&]*)(?:&|$)");
            Match m = r.Match(url);
            string res = string.Empty;
            if (m.Success)
            {
                res = m.Groups[1].Value;
            }
            return res;
        }

        /// <summary>
        /// Deserializes Xml into ThisType and returns null for null or empty text.
        /// </summary>
        public object Deserialize(string Xml, Type ThisType)
        {
            // return null if xml is null
            if (String.IsNullOrEmpty(Xml))
            { return null; }

            // deserialize and return the resulting object
            System.Xml.Serialization.XmlSerializer Serializer = new System.Xml.Serialization.XmlSerializer(ThisType);
            object Instance = null;
            try
            {
                using (StringReader textReader = new StringReader(Xml))
                {
                    Instance = Serializer.Deserialize(textReader);
                }

            }
            catch (Exception ex)
            {
                // Failures are rethrown as ApplicationException carrying the whole XML, the target
                // type and whether the text starts with the UTF-8 byte order mark, which
                // GetString(GetPreamble()) yields as the single character U+FEFF.
                bool preambleDetected = false;

                if (Xml != null && Xml.StartsWith(Encoding.UTF8.GetString(Encoding.UTF8.GetPreamble())))
                {
                    preambleDetected = true;
                }
                throw new ApplicationException(String.Format("Couldn't parse XML: '{0}'; Contains BOM: {1}; Type: {2}.", Xml, preambleDetected, ThisType.FullName), ex);
            }
            return Instance;
        }

        #endregion

        #region 请求支付
        /// <summary>
        /// Returns an HTML fragment whose script submits the payment form to postUrl on page load.
        /// Fields are signed by the same rule as getPostData, but always in UTF-8.
        /// </summary>
        public string CCB2_pay(CCB2SubmitInfo info, string postUrl)
        {
            StringBuilder sb = new StringBuilder("");
            sb.Append("\r\n<script language=\"javascript\">window.onload=function(){document.payform.submit();}</script>\r\n");
            sb.Append("\r\n<form id='payform' name='payform' action='" + postUrl + "' method='POST'>\r\n");
            // Each property becomes a hidden input whose value is HTML-encoded only in the form,
            // not in the signed text. For example, "a&b" is signed as "a&b" and written as
            // "a&amp;b".
            System.Reflection.PropertyInfo[] PropertyInfos = info.GetType().GetProperties();
            object[] attributearr = null;
            ParamModelAttribute paramAttr = null;
            object propertyvalue = null;
            List<string> signlst = new List<string>();
            foreach (System.Reflection.PropertyInfo PropertyInfo in PropertyInfos)
            {//遍历数据对象
                propertyvalue = PropertyInfo.GetValue(info, null);
                attributearr = PropertyInfo.GetCustomAttributes(typeof(ParamModelAttribute), false);
                if (attributearr != null)
                {
                    foreach (ParamModelAttribute ct in attributearr)
                    {
                        if (ct != null)
                        {
                            paramAttr = ct;
                        }
                    }
                }
                //新值
                if (propertyvalue == null)
                {
                    propertyvalue = "";
                }

                //验证属性较验
                if (!paramAttr.IsCanBeEmpty && String.IsNullOrEmpty(propertyvalue.ToString()))
                {
                    throw new Exception("参数" + paramAttr.ParamName + "不能为空!");
                }

                //添加到签名
                signlst.Add(paramAttr.ParamName + "=" + propertyvalue.ToString());

                //添加表单上的隐藏域

                sb.Append("\t<input type='hidden' name='" + paramAttr.ParamName + "' value='" + HttpUtility.HtmlEncode(propertyvalue.ToString()) + "' />\r\n");
            }

            string pkey = MD5EncryptPlus(this.info.SignKey, "UTF-8");
            string pstr = MD5EncryptPlus(String.Join("&", signlst) + "&" + pkey, "UTF-8");
            // The sign input is added after hashing, so it is not one of the signed fields.
            sb.Append("\t<input type='hidden' name='sign' value='" + pstr + "' />\r\n");
            sb.Append("</form>\r\n");
            // The whole form, sign included, goes to the debug log.
            log.Debug("提交报文", sb.ToString());
            return sb.ToString();
        }

        #endregion

        #region 回调

        /// <summary>
        /// Fills a CCB2ResultInfo from the request, checks its sign with the charset it carries and
        /// maps it to a CallBackInfo.
        /// </summary>
        public CallBackInfo CCB2_PayResult(HttpContext context)
        {
            HttpRequest request = context.Request;

            CCB2ResultInfo CCB2ReslutInfo = new CCB2ResultInfo();
            System.Reflection.PropertyInfo[] PropertyInfos = CCB2ReslutInfo.GetType().GetProperties();
            ParamModelAttribute paramAttr = null;
            object[] attributearr = null;
            foreach (var PropertyInfo in PropertyInfos)
            {//遍历数据对象

                attributearr = PropertyInfo.GetCustomAttributes(typeof(ParamModelAttribute), false);
                if (attributearr != null)
                {
                    foreach (ParamModelAttribute ct in attributearr)
                    {
                        if (ct != null)
                        {
                            paramAttr = ct;
                        }
                    }
                }
                if (paramAttr != null)
                {
                    // request[name] searches the query string, form, cookies and server variables
                    // in turn. A missing field becomes null, which checkSign signs as empty. Each
                    // property must be a string to accept this value.
                    PropertyInfo.SetValue(CCB2ReslutInfo, request[paramAttr.ParamName], null);
                }

            }
            log.Debug("交易返回报文", CCB2ReslutInfo);

            // The charset comes from the request itself; an empty value makes checkSign fall back
            // to UTF-8.
            if (checkSign(CCB2ReslutInfo, CCB2ReslutInfo.CharSet))
            {
                int orderAmount = 0;
                // OrderAmount must be integer text; anything else gives Error with the "amount
                // error" message.
                if (int.TryParse(CCB2ReslutInfo.OrderAmount, out orderAmount))
                {
                    // State "0" maps to Fail and every other State value to Success. OrderTime
                    // must match yyyyMMddHHmmss, or ParseExact throws. The Error results below
                    // carry no BankType.
                    return new CallBackInfo()
                    {
                        BankType = BankType.MCCBPay,
                        OrderAmount = orderAmount,
                        OrderNumber = CCB2ReslutInfo.OrderNumber,
                        RespTime = System.DateTime.ParseExact(CCB2ReslutInfo.OrderTime, "yyyyMMddHHmmss", new System.Globalization.DateTimeFormatInfo()),
                        Qid = CCB2ReslutInfo.Qid,
                        Type = CCB2ReslutInfo.State != "0" ? SuccessType.Success : SuccessType.Fail,
                    };
                }
                else
                {
                    return new CallBackInfo() { Type = SuccessType.Error, Msg = "交易金额异常" };
                }
            }
            else
            {
                return new CallBackInfo() { Type = SuccessType.Error, Msg = ErrorMsg.E1003(BankType.MCCBPay) };
            }
        }
        #endregion

        #region 查询
        /// <summary>
        /// 交易查询
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public CCB2PaySrchResult CCB2_PaySrch(CCB2PaySrch info, string postUrl, out bool signSuccess)
        {

            // Sends a signed order query and returns the parsed result; signSuccess reports
            // whether the signatures of the returned orders all matched.
            string sign = string.Empty;
            string postdata = getPostData(info, info.CharSet, postUrl, out sign);
            // The whole reply is URL-decoded before being read as XML.
            postdata = HttpUtility.UrlDecode(postdata);
            //处理多余数据
            int indexq = postdata.IndexOf("<queryorder>");
            // Repeated queryorder elements are wrapped in one queryorders element so that
            // XmlSerializer reads them as the queryorders collection. For example,
            // "<r><queryorder/><queryorder/></r>" becomes
            // "<r><queryorders><queryorder/><queryorder/></queryorders></r>". An element at
            // position 0 is not wrapped, because the test is greater than 0.
            if (indexq > 0)
            {
                postdata = postdata.Insert(indexq, "<queryorders>");
            }

            int indexh = postdata.LastIndexOf("</queryorder>");
            if (indexh > 0)
            {
                indexh = indexh + "</queryorder>".Length;
                postdata = postdata.Insert(indexh, "</queryorders>");
            }


            // Deserialize returns null for an empty reply, and reading respCode then throws.
            CCB2PaySrchResult s = this.Deserialize(postdata, typeof(CCB2PaySrchResult)) as CCB2PaySrchResult;
            signSuccess = false;

            // A respCode other than "00" has no orders to verify and counts as passed. With "00"
            // and no orders, signSuccess stays false.
            if (s.respCode != "00")//失败或无返回订单数据的情况
            {
                signSuccess = true;
            }
            if (s.queryorders != null)
            {
                bool flag = true;
                foreach (queryorder order in s.queryorders)
                {
                    // && short-circuits, so after the first mismatch the remaining orders are not
                    // checked; the outcome replaces the value set above.
                    flag = flag && this.checkSign(order, s.charset);
                }
                signSuccess = flag;
            }
            return s;
        }
        #endregion

        #region "退款"


        /// <summary>
        /// Sends a signed refund request. The reply is a query string whose fields are copied into
        /// a CCB2BackResult by their ParamModelAttribute names.
        /// </summary>
        public CCB2BackResult CCB2_Back(CCB2BackInfo info, string postUrl)
        {
            string sign = string.Empty;
            string postdata = getPostData(info, info.CharSet, postUrl, out sign);
            postdata = HttpUtility.UrlDecode(postdata);

            CCB2BackResult bresult = new CCB2BackResult();
            System.Reflection.PropertyInfo[] PropertyInfos = bresult.GetType().GetProperties();
            ParamModelAttribute paramAttr = null;
            object[] attributearr = null;
            foreach (var PropertyInfo in PropertyInfos)
            {//遍历数据对象

                attributearr = PropertyInfo.GetCustomAttributes(typeof(ParamModelAttribute), false);
                if (attributearr != null)
                {
                    foreach (ParamModelAttribute ct in attributearr)
                    {
                        if (ct != null)
                        {
                            paramAttr = ct;
                        }
                    }
                }
                if (paramAttr != null)
                {
                    // A fixed URL prefix is added so the reply reads as a URL query for GetParam;
                    // fields missing from the reply become "".
                    PropertyInfo.SetValue(bresult, GetParam("http://text/1.aspx?" + postdata, paramAttr.ParamName), null);
                }

            }
            return bresult;
        }
        #endregion



        #region "退款查询"
        /// <summary>
        /// 退款查询
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public CCB2BackSrchResult CCB2_BackSrch(CCB2BackSrch info, string postUrl)
        {
            // Sends a signed refund query, wraps repeated list elements in lists the way
            // CCB2_PaySrch wraps queryorder, and returns the parsed result.
            string sign = string.Empty;
            string postdata = getPostData(info, info.CharSet, postUrl, out sign);

            postdata = HttpUtility.UrlDecode(postdata);
            //处理多余数据
            int indexq = postdata.IndexOf("<list>");
            if (indexq > 0)
            {
                postdata = postdata.Insert(indexq, "<lists>");
            }

            int indexh = postdata.LastIndexOf("</list>");
            if (indexh > 0)
            {

                indexh = indexh + "</list>".Length;
                postdata = postdata.Insert(indexh, "</lists>");
            }


            CCB2BackSrchResult s = Deserialize(postdata, typeof(CCB2BackSrchResult)) as CCB2BackSrchResult;
            // Unlike CCB2_PaySrch, a signature mismatch on any entry throws instead of being
            // reported through a flag; a reply with no entries is not checked at all.
            if (s.lists != null)
            {
                bool flag = true;
                foreach (list order in s.lists)
                {
                    flag = flag && checkSign(order, s.charset);
                }
                if (!flag)
                {
                    throw new Exception("验证签名失败!");
                }
            }
            return s;
        }
        #endregion
    }
}
