/*
 * Talks to the bank's payment gateway in three flows that all read merchant settings from the
 * CCBBaseInfo passed to the constructor. Pay builds a parameter string, signs it with a lowercase
 * MD5 hex digest and returns an HTML page that sends the browser to the gateway URL. CCB_GetPost
 * reads the bank's redirect query string and has the whole query text checked by the signing
 * service behind NetPaySocketUtil. It then maps the result to a CallBackInfo. CCBPay_Sch posts a
 * GBK-encoded order query; MakeSchCall parses the XML reply, and CheckXML rebuilds a fixed-order
 * field chain for the same signing service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Security.Cryptography;
using System.IO;
using System.Globalization;
using System.Xml;

namespace PaymentLib.CCB
{
    public class CCBPay : PayBase
    {

        /// <summary>
        /// 建行支付
        /// </summary>
        CCBBaseInfo baseInfo;

        /// <summary>
        /// Every method reads merchant fields from info, so it has to be filled in before Pay,
        /// CCB_GetPost or CCBPay_Sch is called.
        /// </summary>
        public CCBPay(CCBBaseInfo info)
        {
            baseInfo = info;     
        }

        /// <summary>
        /// 返回建行支付服务地址
        /// </summary>
        /// <param name="info"></param>
        public string Pay(CCBPayInfo info)
        {
            // puburl ends up as the gateway URL, then "?", the sent parameter string, and finally
            // "&MAC=" followed by the digest, e.g. URL?MERCHANTID=...&REMARK2=...&MAC= plus 32 hex
            // characters.
            string puburl = "";
            //建立请求
            string basecmd = "MERCHANTID=" + baseInfo.MERCHANTID + "&POSID=" + baseInfo.POSID + "&BRANCHID=" + baseInfo.BRANCHID + "&ORDERID=" + info.Orderid
                + "&PAYMENT=" + (decimal)info.Je / 100.00m + "&CURCODE=" + baseInfo.CURCODE + "&TXCODE=" + baseInfo.TXCODE +
                "&REMARK1=" + baseInfo.REMARK1 + "&REMARK2=" + baseInfo.REMARK2;
            string MAC = "";
            string pubcmd = "";
            string orgcmd = basecmd;

            pubcmd = basecmd;
            // Only TYPE "3" extends orgcmd. For every other value orgcmd stays basecmd, and the MAC
            // covers basecmd alone.
            switch (baseInfo.TYPE)
            {
                case "0":
                    break;
                case "1":
                    break;
                case "3":
                    // PUB is part of the hashed text but is left out of orgcmd, so it never
                    // appears in the URL. Both strings also force TYPE=1, whatever value
                    // baseInfo.TYPE held.
                    pubcmd = basecmd + "&TYPE=1" + "&PUB=" + baseInfo.PUB + "&GATEWAY=" + baseInfo.GATEWAY + "&CLIENTIP=" + baseInfo.CLIENTIP
                        + "&REGINFO=" + baseInfo.REGINFO + "&PROINFO=" + baseInfo.PROINFO + "&REFERER=" + baseInfo.REFERER;//生成MAC校验码的源字符串
                    // Apart from PUB, this keeps the same fields in the same order as pubcmd.
                    orgcmd = basecmd + "&TYPE=1" + "&GATEWAY=" + baseInfo.GATEWAY + "&CLIENTIP=" + baseInfo.CLIENTIP
                        + "&REGINFO=" + baseInfo.REGINFO + "&PROINFO=" + baseInfo.PROINFO + "&REFERER=" + baseInfo.REFERER;//实际到客户端的地址字符串

                    break;
                default:
                    break;
            }
            // The amount inside basecmd is Je divided by 100 as a decimal, so Je 12345 is sent as
            // PAYMENT=123.45 and the MAC is computed over that text.
            MAC = Hex_MD5(pubcmd);        //生成MAC校验码
            // The MAC is appended as the last parameter, after everything in orgcmd.
            puburl = baseInfo.URL + "?" + orgcmd + "&MAC=" + MAC;

            // The form has no inputs, so every parameter travels in the query string of the action
            // URL. The onload script submits the form as soon as the page loads, and the page
            // declares gb2312 as its charset.
            return "<!DOCTYPE HTML PUBLIC '-//W3C//DTD HTML 4.01 Transitional//EN'>\r\n                             <html>\r\n                                 <head>\r\n                                    <meta http-equiv='Content-Type' content='text/html; charset=gb2312' />\r\n                                    <title>建行支付</title>\r\n                                 </head>\r\n                                 <body onload=\"javascript:document.getElementById('ccbpaysubmit').submit();\">\r\n                                      <form id='ccbpaysubmit' name='form1' runat='server' action='" + puburl + "' method='post'>\r\n                                      </form>\r\n                                 </body>\r\n                            </html>";
        }

        /// <summary>
        /// md5编码
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string Hex_MD5(string str)
        {
            // Encoding.Default is the process's default code page, so for non-ASCII values such as
            // Chinese remarks the digest depends on that machine setting.
            byte[] data = System.Text.Encoding.Default.GetBytes(str);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] result = md5.ComputeHash(data);
            string ret = "";
            // Each byte becomes two lowercase hex digits, so the result is always 32 characters
            // long; byte 0x0A becomes "0a".
            for (int i = 0; i < result.Length; i++)
                ret += result[i].ToString("x2");
            return ret;
        }

        /// <summary>
        /// 建行支付通知书
        /// </summary>
        /// <param name="context">请求上下文</param>
        /// <returns></returns>
        public CallBackInfo CCB_GetPost(System.Web.HttpContext context)
        {
            CallBackInfo sbi;
            // Parameters missing from the query string come back as null.
            string POSID = context.Request.QueryString["POSID"];              //商户代码
            string BRANCHID = context.Request.QueryString["BRANCHID"];              //分行代码
            string ORDERID = context.Request.QueryString["ORDERID"];              //定单号
            string PAYMENT = context.Request.QueryString["PAYMENT"];              //实际支付金额
            string CURCODE = context.Request.QueryString["CURCODE"];              //支付币种
            string REMARK1 = context.Request.QueryString["REMARK1"];              //备注1
            string REMARK2 = context.Request.QueryString["REMARK2"];              //备注2
            string ACC_TYPE = context.Request.QueryString["ACC_TYPE"];              //付款卡种 1:建行龙卡信用卡 2:建行储蓄卡
            string SUCCESS = context.Request.QueryString["SUCCESS"];              //N：支付失败，交易终止；Y：支付成功
            string TYPE = context.Request.QueryString["TYPE"];              //1:B2C/订单支付b
            string REFERER = context.Request.QueryString["REFERER"];              //订单来源
            string CLIENTIP = context.Request.QueryString["CLIENTIP"];              //加密方式填的客户端IP
            string ACCDATE = context.Request.QueryString["ACCDATE"];              //交易日期
            string USRMSG = context.Request.QueryString["USRMSG"];              //用户信息
            string SIGN = context.Request.QueryString["SIGN"];              //银行对应签名指

            // respSign1 is everything after the first '?', which is the raw query text in the
            // order the bank sent it, SIGN included. CheckSign passes this whole text on; for
            // "/cb?POSID=1&SIGN=ab" it is "POSID=1&SIGN=ab".
            string respSign1 = context.Request.Url.ToString().Substring(context.Request.Url.ToString().IndexOf("?") + 1);
            // respSign2 is the text after the last '=' in the URL, which is the value of the final
            // query parameter; for the example above it is "ab".
            string respSign2 = context.Request.Url.ToString().Substring(context.Request.Url.ToString().LastIndexOf("=") + 1);
            // The signature is checked first, and SUCCESS is only looked at for a notification the
            // service accepts.
            if (CheckSign(respSign1, respSign2))
            {
                if (SUCCESS == "Y")
                {
                    sbi = new CallBackInfo();
                    sbi.CupReserved = CURCODE;
                    // PAYMENT is in yuan: "123.45" × 10000 / 100 = 12345, so OrderAmount is in
                    // fen. Digits past two decimals are truncated by the int cast, so "1.005"
                    // gives 100. A null PAYMENT converts to 0, and non-numeric text throws
                    // FormatException.
                    sbi.OrderAmount = (int)(System.Convert.ToDecimal(PAYMENT) * 10000 / 100);
                    sbi.OrderCurrency = CurrencyType.RMB;
                    // Leading zeros are stripped from the merchant order number, so "000123"
                    // becomes "123", while Qid keeps the padded value. An all-zero ID yields an
                    // empty string.
                    sbi.OrderNumber = ORDERID.TrimStart('0');
                    sbi.Qid = ORDERID;
                    // ACCDATE has to match yyyyMMdd exactly; any other shape, or null, throws out
                    // of this method.
                    sbi.RespTime = DateTime.ParseExact(ACCDATE, "yyyyMMdd", CultureInfo.CurrentCulture);
                    sbi.Type = SuccessType.Success;
                }
                else
                {
                    // Fail keeps the raw SUCCESS value, for example "N", as the message.
                    sbi = new CallBackInfo()
                    {
                        Type = SuccessType.Fail,
                        Msg = SUCCESS
                    };
                }
            }
            else
            {
                // Error means the signing service did not answer with "Y"; no request field is
                // copied into the result.
                sbi = new CallBackInfo()
                {
                    Type = SuccessType.Error,
                    Msg = ErrorMsg.E1003(BankType.CCBPay)
                };
            }
            return sbi;
        }

        /// <summary>
        /// 校验签名
        /// </summary>
        /// <param name="notifyData"></param>
        /// <param name="signMsg"></param>
        /// <returns></returns>
        private bool CheckSign(string notifyData, string signMsg)
        {
            // A new NetPaySocketUtil is created on each call, and the host and port come from the
            // code, not from baseInfo.
            NetPaySocketUtil netPaySocketUtil = new NetPaySocketUtil();
            string signResult = netPaySocketUtil.exeSign("10.0.48.31", 55533, notifyData);
            // Only the first character of the service's reply is inspected: a reply starting with
            // "Y" counts as valid, and anything else is rejected.
            if (signResult.Substring(0, 1) == "Y")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 建行支付查询接口
        /// </summary>
        /// <param name="info">查询信息</param>
        public CallBackInfo CCBPay_Sch(CCBPaySchInfo info)
        {
            string MAC = "";
            string org = "";
            // Unlike in Pay, TXCODE is fixed at 410408 and TYPE at 0 here, instead of being taken
            // from baseInfo.
            string pub = "MERCHANTID=" + baseInfo.MERCHANTID +                         //商户代码
                  "&BRANCHID=" + baseInfo.BRANCHID +                           //分行代码
                  "&POSID=" + baseInfo.POSID +                                 //商户代码
                  "&ORDERDATE=" + baseInfo.ORDERDATE +                         //交易日期
                  "&BEGORDERTIME=" + baseInfo.BEGORDERTIME +                   //开始时间
                  "&ENDORDERTIME=" + baseInfo.ENDORDERTIME +                   //结束时间
                  "&ORDERID=" + info.OrderID +                                               //定单号
                  "&QUPWD=" +                                                  //查询口令
                  "&TXCODE=" + "410408" +                           //交易代码   固定值 410408
                  "&TYPE=0" +                                     //交易种类   固定值 0
                  "&KIND=" + baseInfo.KIND +                                 //账户类型
                  "&STATUS=" + baseInfo.STATUS +                               //交易状态
                  "&SEL_TYPE=" + baseInfo.SEL_TYPE +                           //查询种类
                  "&PAGE=" + baseInfo.PAGE +                                   //页数
                  "&OPERATOR=" + baseInfo.OPERATOR +                           //操作员代码
                  "&CHANNEL=" + baseInfo.CHANNEL;                             //发送方渠道

            org = "MERCHANTID=" + baseInfo.MERCHANTID +                         //商户代码
                  "&BRANCHID=" + baseInfo.BRANCHID +                           //分行代码
                  "&POSID=" + baseInfo.POSID +                                 //商户代码
                  "&ORDERDATE=" + baseInfo.ORDERDATE +                         //交易日期
                  "&BEGORDERTIME=" + baseInfo.BEGORDERTIME +                   //开始时间
                  "&ENDORDERTIME=" + baseInfo.ENDORDERTIME +                   //结束时间
                  "&ORDERID=" + info.OrderID +                                            //定单号
                  "&QUPWD=" + baseInfo.QUPWD +                                 //查询口令
                  "&TXCODE=" + "410408" +                           //交易代码   固定值 410408
                  "&TYPE=0" +                                     //交易种类   固定值 0
                  "&KIND=" + baseInfo.KIND +                                 //账户类型
                  "&STATUS=" + baseInfo.STATUS +                                 //交易状态
                  "&SEL_TYPE=" + baseInfo.SEL_TYPE +                               //查询种类
                  "&PAGE=" + baseInfo.PAGE +                                   //当前查询页数
                  "&OPERATOR=" + baseInfo.OPERATOR +                           //操作员代码
                  "&CHANNEL=" + baseInfo.CHANNEL;                              //发送方渠道

            // The MAC is the digest of pub, which has a blank QUPWD, while the posted org carries
            // baseInfo.QUPWD, so the query password is never part of the hashed text.
            MAC = Hex_MD5(pub);         //生成MAC校验码

            // This is the same baseInfo.URL that Pay uses as its form target.
            System.Net.HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(baseInfo.URL);
            httpRequest.AllowAutoRedirect = true;
            httpRequest.Method = "POST";
            httpRequest.ContentType = "application/x-www-form-urlencoded"; ;
            httpRequest.UserAgent = "Mozilla/5.0 (X11; U; Linux i686; zh-CN; rv:1.9.1.2) Gecko/20090803 Fedora/3.5.2-2.fc11 Firefox/3.5.2";

            // The posted body is org followed by the digest of pub.
            string postdata = org + "&MAC=" + MAC;
            //服务端参数编码 必须用 GBK 否则无法获得返回结果
            Encoding GB2312encoding = Encoding.GetEncoding("GBK");
            // ContentLength is the GBK byte count, not the character count, because Chinese
            // characters take two bytes each in GBK.
            byte[] bytedata = GB2312encoding.GetBytes(postdata);
            httpRequest.ContentLength = bytedata.Length;

            // The 30-second limit applies to getting the request stream and to GetResponse;
            // running out of time throws WebException to the caller.
            httpRequest.Timeout = 30 * 1000;

            using (Stream outStream = httpRequest.GetRequestStream())
            {
                outStream.Write(bytedata, 0, bytedata.Length);
            }

            string retstr = "";
            // GetResponse sits outside the try, so connection failures and non-success HTTP
            // statuses reach the caller as WebException; only reading the body is wrapped.
            HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse();
            try
            {
                System.IO.StreamReader SR = new StreamReader(httpResponse.GetResponseStream(), GB2312encoding);
                
                // If reading throws, retstr stays "" and MakeSchCall returns a CallBackInfo that
                // it has not filled in.
                retstr = SR.ReadToEnd();
            }
            catch (Exception ex)
            { }
            httpResponse.Close();

            return MakeSchCall(retstr);
        }

        /// <summary>
        /// 建行支付查询生成通知包并验签
        /// </summary>
        /// <param name="retstr">返回字符</param>
        /// <returns></returns>
        private CallBackInfo MakeSchCall(string retstr)
        {
            // For null or empty retstr nothing below runs, and cbi is returned as created, without
            // Type or Msg set here.
            CallBackInfo cbi = new CallBackInfo();
            if (!string.IsNullOrEmpty(retstr))
            {
                XmlDocument mdom = new XmlDocument();
                // This expects a root element named DOCUMENT with a QUERYORDER child. LoadXml
                // throws XmlException on malformed text, and if either node is missing
                // SelectSingleNode returns null and the next call throws.
                mdom.LoadXml(retstr);
                XmlNode QDOCUMENT = mdom.SelectSingleNode("DOCUMENT");        //获取查询订单数组
                XmlNode QUERYORDER = QDOCUMENT.SelectSingleNode("QUERYORDER");        //获取查询订单数组

                XmlNode xStatus = QUERYORDER.SelectSingleNode("STATUS");
                // A missing STATUS element marks an error reply, whose text is read from a
                // lowercase retmsg element.
                if (xStatus == null)   //出现错误信息
                {
                    cbi.Type = SuccessType.Error;
                    cbi.Msg = QUERYORDER.SelectSingleNode("retmsg").InnerText;
                }
                else
                {
                    // The comparison is exact and ordinal against the literal 成功. Any other text,
                    // including one with extra whitespace, goes to the Fail branch.
                    if (xStatus.InnerText.Equals("成功"))     //交易成功
                    {
                        // CheckXML fills this dictionary, and its keys are only read after the
                        // signature passes.
                        SortedDictionary<string, string> signpram = new SortedDictionary<string, string>();
                        //获得参数
                        if (CheckXML(QUERYORDER, ref signpram))
                        {
                            cbi.Type = SuccessType.Success;
                            cbi.OrderNumber = signpram["ORDERID"];
                            // ORDERDATE here uses "yyyy-MM-dd HH:mm:ss", unlike the yyyyMMdd
                            // ACCDATE in CCB_GetPost.
                            cbi.RespTime = DateTime.ParseExact(signpram["ORDERDATE"], "yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture);
                            // The int cast happens before the division, so "123.45" gives 1234500
                            // / 100 = 12345 fen by integer division. Amounts above about 214748.36
                            // yuan exceed int, and the cast throws OverflowException.
                            cbi.OrderAmount =  (int)(System.Convert.ToDecimal(signpram["AMOUNT"]) * 10000) / 100;
                            cbi.CupReserved = "";
                        }
                        else
                        {
                            cbi.Type = SuccessType.Error;
                            cbi.Msg = ErrorMsg.E1003(BankType.CCBPay);
                        }
                    }
                    else
                    {
                        cbi.Type = SuccessType.Fail;
                        // The status text is passed on as the message.
                        cbi.Msg = xStatus.InnerText;
                    }
                }

            }
            return cbi;
        }


        /// <summary>
        /// 验签
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="signpram"></param>
        /// <returns></returns>
        private bool CheckXML(XmlNode xml, ref SortedDictionary<string, string> signpram)
        {
            // spram takes every child of QUERYORDER, and looking up a name that is not there
            // throws KeyNotFoundException. signpram has to arrive empty, because Add throws
            // ArgumentException for a key that already exists.
            SortedDictionary<string, string> spram = new SortedDictionary<string, string>();
            BulidPram(xml, ref spram);
            signpram.Add("SIGN", spram["SIGN"]);
            signpram.Add("MERCHANTID", spram["MERCHANTID"]);
            signpram.Add("BRANCHID", spram["BRANCHID"]);
            signpram.Add("POSID", spram["POSID"]);
            signpram.Add("ORDERID", spram["ORDERID"]);
            signpram.Add("ORDERDATE", spram["ORDERDATE"]);
            signpram.Add("ACCDATE", spram["ACCDATE"]);
            signpram.Add("AMOUNT", spram["AMOUNT"]);
            signpram.Add("STATUSCODE", spram["STATUSCODE"]);
            signpram.Add("STATUS", spram["STATUS"]);
            signpram.Add("REFUND", spram["REFUND"]);

            // The chain uses a fixed field order, not the SortedDictionary's alphabetical order,
            // and ends with SIGN, e.g. "MERCHANTID=m&BRANCHID=b&...&REFUND=0&SIGN=s".
            System.Text.StringBuilder buffer = new System.Text.StringBuilder();
            buffer.Append("MERCHANTID=" + spram["MERCHANTID"] + "&");
            buffer.Append("BRANCHID=" + spram["BRANCHID"] + "&");
            buffer.Append("POSID=" + spram["POSID"] + "&");
            buffer.Append("ORDERID=" + spram["ORDERID"] + "&");
            buffer.Append("ORDERDATE=" + spram["ORDERDATE"] + "&");
            buffer.Append("ACCDATE=" + spram["ACCDATE"] + "&");
            buffer.Append("AMOUNT=" + spram["AMOUNT"] + "&");
            buffer.Append("STATUSCODE=" + spram["STATUSCODE"] + "&");
            buffer.Append("STATUS=" + spram["STATUS"] + "&");
            buffer.Append("REFUND=" + spram["REFUND"] + "&");
            buffer.Append("SIGN=" + spram["SIGN"] + "&");
            // Removing the last character drops the '&' that was appended after SIGN.
            int index = buffer.Length;
            buffer.Remove(index - 1, 1);
            string signChecksChain = buffer.ToString();

            NetPaySocketUtil netPaySocketUtil = new NetPaySocketUtil();
            // This uses the same service and the same "Y"-prefix rule as CheckSign, but sends the
            // rebuilt chain instead of raw query text.
            string signResult = netPaySocketUtil.exeSign("10.0.48.31", 55533, signChecksChain);
            if (signResult.Substring(0, 1) == "Y")
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// 通过genxml 构造键值对
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="pram"></param>
        private void BulidPram(XmlNode xml, ref SortedDictionary<string, string> pram)
        {
            // Element names become keys and their InnerText becomes the values; two children with
            // the same name make Add throw ArgumentException.
            foreach (XmlNode child in xml.ChildNodes)
            {
                pram.Add(child.Name, child.InnerText);
            }
        }

        /// <summary>
        /// 校验签名预处理
        /// </summary>
        /// <param name="str"></param>
        /// <param name="key"></param>
        private string GetValueFormStrs(string str, string key)
        {
            // Returns the value of the first pair that starts with key, ignoring case. Matching is
            // by prefix, so key "POS" also matches "POSID=7" and returns "7"; with no match the
            // result is null.
            string[] pairs = str.Split('&');
            foreach (string s in pairs)
            {
                if (s.ToLower().StartsWith(key.ToLower()))
                {
                    // The value is everything after the first '=', so "A=b=c" yields "b=c". A pair
                    // with no '=' yields the whole pair, because IndexOf returns -1.
                    return s.Substring(s.IndexOf('=') + 1);
                }
            }
            return null;
        }
    }
}
