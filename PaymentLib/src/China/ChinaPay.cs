/*
 * Builds and checks ChinaPay transactions for one merchant configuration. Each outgoing request is
 * a string of fields signed with the merchant key through the shared NetPayClient. Pay returns an
 * auto-submitting HTML form for the browser. ChinaPay_Sch and ChinaPay_Refound send requests from
 * the server and turn the '&'-separated reply into a CallBackInfo. ChinaPay_GetPost reads the
 * bank's posted callback. Replies and callbacks are trusted only when netpay.check on their fields
 * returns "0"; when it does, a status code picks Success, Fail or Wait.
 */
using System;
using System.Text;
using System.Web;
using System.IO;
using System.Net;
using BF.Log.Log;
namespace PaymentLib.China
{
    /// <summary>
    /// 中国 流动网上支付接口
    /// </summary>
    public class ChinaPay : PayBase
    {
        #region 基础参数
        /// <summary>
        /// Merchant settings supplied at construction: merchant id, key file paths, gateway, query
        /// and return URLs, and gate id.
        /// </summary>
        ChinaBaseInfo baseinfo;
        /// <summary>
        /// One signing client per ChinaPay instance, shared by every sign and verify call in this
        /// class; it only has keys once the constructor has run.
        /// </summary>
        CHINAPAYLib.NetPayClient netpay = new CHINAPAYLib.NetPayClient();
        #endregion
        /// <summary>
        /// Loads the private and public key files into netpay before anything else can run, because
        /// signData and check in the other methods depend on them.
        /// </summary>
        public ChinaPay(ChinaBaseInfo info) {
            baseinfo = info; 
            netpay.setMerKeyFile(baseinfo.Pirkey);
            netpay.setPubKeyFile(baseinfo.Pubkey); 
        }

        #region 支付接口
        /// <summary>
        /// 支付函数，封装的交易签名、交易提交、银行返回数据签名验证
        /// </summary>
        public string Pay(ChinaPayInfo info) {
            string Curyid = "156";//交易币种(固定值)
            // Zero-pads the amount to 12 digits: 1234 + 1000000000000 = 1000000001234, and
            // dropping the leading '1' gives "000000001234". For any Je from 0 to int.MaxValue the
            // sum has exactly 13 digits, so the padded width holds.
            string TransAmt = (info.Je+1000000000000).ToString().Substring(1);
            string TransDate = info.TransTime.ToString("yyyyMMdd");

            // The signed string joins merchant id, order id, padded amount, currency, date,
            // transaction type "0001" and Priv in that fixed order. The same values go into the
            // form below, so the signature only matches if both use identical text.
            string Chkvalue = netpay.signData(baseinfo.Merid, baseinfo.Merid + info.Orderid + TransAmt + Curyid + TransDate + "0001"+info.Priv);

            // Returns an HTML body whose onload posts the hidden form to Payuri at once. Free-text
            // values are attribute-encoded; the amount, currency and date are built here from
            // digits only.
            return @"
                    <body onload=""javascript:document.getElementById('chinapay').submit();"">
                        <form id=""chinapay"" action=""" + HttpUtility.HtmlAttributeEncode(baseinfo.Payuri) + @""" METHOD=POST> 
                            <input type=hidden name=""MerId"" value=""" + HttpUtility.HtmlAttributeEncode(baseinfo.Merid) + @"""/> 
                            <input type=hidden name=""OrdId"" value=""" + HttpUtility.HtmlAttributeEncode(info.Orderid) + @"""/>  
                            <input type=hidden name=""TransAmt"" value=""" + TransAmt + @"""/> 
                            <input type=hidden name=""CuryId"" value=""" + Curyid + @"""/> 
                            <input type=hidden name=""TransDate"" value=""" + TransDate + @"""/>
                            <input type=hidden name=""TransType"" value=""0001""/> 
                            <input type=hidden name=""Version"" value=""20070129""/> 
                            <input type=hidden name=""BgRetUrl"" value=""" + HttpUtility.HtmlAttributeEncode(baseinfo.Backuri) + @"""/>
                            <input type=hidden name=""PageRetUrl"" value=""" + HttpUtility.HtmlAttributeEncode(baseinfo.Fountbackuri) + @"""/>
                            <input type=hidden name=""GateId"" value=""" + HttpUtility.HtmlAttributeEncode(baseinfo.GateId) + @""">
                            <input type=hidden name=""Priv1"" value=""" + HttpUtility.HtmlAttributeEncode(info.Priv) + @""">
                            <input type=hidden name=""ChkValue"" value=""" + HttpUtility.HtmlAttributeEncode(Chkvalue) + @"""> 
                        </form>
                    </body>";
        } 
        #endregion

        #region 解析回传url
        /// <summary>
        /// 银联返回报文
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public CallBackInfo ChinaPay_GetPost(HttpContext context)
        {
            CallBackInfo info;
            // Each missing form field becomes "" instead of null, so the check call and the
            // comparisons below never receive null.
            string MerId = context.Request.Form["merid"] == null ? "" : context.Request.Form["merid"];
            string OrdId = context.Request.Form["orderno"] == null ? "" : context.Request.Form["orderno"];
            string TransDate = context.Request.Form["transdate"] == null ? "" : context.Request.Form["transdate"];
            string Amt = context.Request.Form["amount"] == null ? "" : context.Request.Form["amount"];
            string CurId = context.Request.Form["currencycode"] == null ? "" : context.Request.Form["currencycode"];
            string TransType = context.Request.Form["transtype"] == null ? "" : context.Request.Form["transtype"];
            string Status = context.Request.Form["status"] == null ? "" : context.Request.Form["status"];
            string Chkvalue = context.Request.Form["checkvalue"] == null ? "" : context.Request.Form["checkvalue"];
            string GateId = context.Request.Form["GateId"] == null ? "" : context.Request.Form["GateId"];
            string Priv1 = context.Request.Form["Priv1"] == null ? "" : context.Request.Form["Priv1"];
            // Only the transaction date is logged here, before verification.
            log.Debug("银联返回日期", TransDate);

            // The callback fields are verified against the bank's checkvalue; a result of "0" is
            // treated as a valid signature.
            if (netpay.check(MerId, OrdId, Amt, CurId, TransDate, TransType, Status, Chkvalue) == "0")
            {
                // Status "1001" is handled as a successful payment; any other status with a valid
                // signature is reported as Fail.
                if (Status == "1001")//交易成功
                {
                    // OrderNumber drops leading zeros ("00001234" becomes "1234"), while Qid keeps
                    // the raw order id. Convert.ToInt32 turns a padded amount such as
                    // "000000001234" into 1234 and throws on non-numeric text. RespTime is local
                    // server time.
                    info = new CallBackInfo() {
                        CupReserved = Priv1,
                        OrderAmount = Convert.ToInt32(Amt),
                        OrderCurrency = CurrencyType.RMB,
                        OrderNumber = OrdId.TrimStart('0'),
                        Qid = OrdId,
                        RespTime = DateTime.Now,
                        Type = SuccessType.Success
                    };
                }
                else
                {
                    // Fail carries the bank's raw status code as its message.
                    info = new CallBackInfo() {
                        Type = SuccessType.Fail,
                        Msg = Status
                    };
                }
            }
            else
            {
                // A failed signature check yields Error with the common verification message, and
                // no order fields are filled in.
                info = new CallBackInfo() {
                    Type = SuccessType.Error,
                    Msg = ErrorMsg.E1003(BankType.ChinaPay)
                };
            }
            return info;
        }
        #endregion

        #region 查询交易
        /// <summary>
        /// 银联通查询
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public CallBackInfo ChinaPay_Sch(ChinaPaySchInfo info) {
            #region 部分参数初始化
            CallBackInfo backinfo = new CallBackInfo();
            #endregion
            // The query signature orders its fields as merchant id, date, order id and "0001",
            // unlike Pay, which puts the order id before the amount and date.
            string TransDate = info.TransDate.ToString("yyyyMMdd");
            string Chkvalue = netpay.signData(baseinfo.Merid, baseinfo.Merid + TransDate + info.OrderID + "0001");
            string submitstr = @"
                    <body onload=""javascript:document.getElementById('chinapay').submit();"">
                        <form id=""chinapay"" action=""" + baseinfo.Schuri + @""" METHOD=POST> 
                            <input type=hidden name=""MerId"" value=""" + baseinfo.Merid + @"""/> 
                            <input type=hidden name=""TransType"" value=""0001"">
                            <input type=hidden name=""OrdId"" value=""" + info.OrderID + @"""/>  
                            <input type=hidden name=""TransDate"" value=""" + TransDate + @"""/>
                            <input type=hidden name=""TransType"" value=""0001""/> 
                            <input type=hidden name=""Version"" value=""20060831""/> 
                            <input type=hidden name=""Resv"" value=""" + info.Resv + @"""/>
                            <input type=hidden name=""ChkValue"" value=""" + Chkvalue + @"""> 
                        </form>
                    </body>";

            GetResponse(baseinfo.Schuri, submitstr, BaseEncoding);

            string form = @"
                        <form  id=""myform""  action=""http://payment-test.chinapay.com/QueryWeb/processQuery.jsp"" METHOD=""post""> 
                        <input type=""text"" name=""MerId"" id=""MerId"" value=""MERCHANT_ID_PLACEHOLDER"">
                        <input type=""text"" name=""TransType"" id=""TransType"" value=""0001"">
                        <input type=""text"" name=""OrdId"" id=""OrdId"" value=""0000000001363600"">
                        <input type=""text"" name=""TransDate"" id=""TransDate"" value=""20100629"">
                        <input type=""text"" name=""Version"" id=""Version"" value=""20060831"">
                        <input type=""text"" name=""Resv"" id=""Resv"" value="" "">
                        <input type=""text"" name=""ChkValue"" id=""ChkValue"" value=""AA45C2A2EE6ED71207B7A4B2BA277A5C57C68EBAA951FAD310AEAC7D1D9136500C18C81270CA2B1423B4C0C9F4BCFC2B25AA1C3F47863DDFDD74A8BF5CBA15C39FCAA6F5D4CA873289BD4E30F94FB3269E86EF50F9137C2264C66D3350BE526B1BAD0CCFE1B35CFC994C9927F0A644BA91FA2F1FD74620EDCB55B63EF1361709"">
                        <input type='submit' value='OK'/>
                        </form>  ";

            string retstr = HttpPost("http://payment-test.chinapay.com/QueryWeb/processQuery.jsp", form);

            // The reply text is turned into a CallBackInfo by MakeSchCall, which needs
            // '&'-separated key=value pairs.
            backinfo = MakeSchCall(retstr);

            return backinfo;
        }

        /// <summary>
        /// Writes postDataStr as a form-urlencoded POST body encoded as GB2312, then reads the
        /// whole reply as GB2312 and returns it.
        /// </summary>
        private string HttpPost(string Url, string postDataStr) {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = Encoding.UTF8.GetByteCount(postDataStr);
            StreamWriter writer = new StreamWriter(request.GetRequestStream(), Encoding.GetEncoding("gb2312"));
            writer.Write(postDataStr);
            writer.Close();
            var response = (HttpWebResponse)request.GetResponse();
            Stream s = response.GetResponseStream();
            StreamReader sRead = new StreamReader(s, Encoding.GetEncoding("gb2312"));
            string postContent = sRead.ReadToEnd();
            sRead.Close();
            s.Close();
            return postContent;
        } 
        #endregion

        #region 退款
        /// <summary>
        /// 中国CHINAPAY退款接口
        /// </summary>
        /// <returns></returns>
        public CallBackInfo ChinaPay_Refound(ChinaPayRefoundInfo info) {
            CallBackInfo reback = new CallBackInfo();
            string TransDate = info.TransDate.ToString("yyyyMMdd");
            // The refund signature joins merchant id, date, order id, the unpadded amount and the
            // refund order id. The refund order id is also sent as Resv.
            string Chkvalue = netpay.signData(baseinfo.Merid, baseinfo.Merid + TransDate + info.Orderid + info.Je.ToString() + info.Refoundorderid);
            string submitstr = @"
                    <body onload=""javascript:document.getElementById('chinapay').submit();"">
                        <form id=""chinapay"" action=""" + baseinfo.Schuri + @""" METHOD=POST> 
                            <input type=hidden name=""MerId"" value=""" + baseinfo.Merid + @"""/> 
                            <input type=hidden name=""TransType"" value=""0002"">
                            <input type=hidden name=""OrdId"" value=""" + info.Orderid + @"""/>  
                            <input type=hidden name=""RefundAmount"" value=""" + info.Je + @"""/>
                            <input type=hidden name=""TransDate"" value=""" + TransDate + @"""/> 
                            <input type=hidden name=""Version"" value=""20070129""/> 
                            <input type=hidden name=""ReturnURL"" value="""">（
                            <input type=hidden name=""Resv"" value=""" + info.Refoundorderid + @"""/>
                            <input type=hidden name=""ChkValue"" value=""" + Chkvalue + @"""> 
                        </form>
                    </body>";

            // Reads the whole reply body from GetResponse with BaseEncoding and passes it to
            // MakeRefundCall for parsing.
            string retstr = new StreamReader(GetResponse(baseinfo.Schuri, submitstr, BaseEncoding).GetResponseStream(), BaseEncoding).ReadToEnd();

            reback = MakeRefundCall(retstr);
            return reback;
        }

        /// <summary>
        /// Reads a refund reply. ResponeseCode must be "0" before the signed fields are verified;
        /// the key names are looked up exactly as spelled here.
        /// </summary>
        private CallBackInfo MakeRefundCall(string retstr) {
            CallBackInfo back = new CallBackInfo();
            if (GetValueFormStrs(retstr, "ResponeseCode") == "0") {
                string MerId = GetValueFormStrs(retstr, "merid");
                string OrdId = GetValueFormStrs(retstr, "OrderId");
                string Amt = GetValueFormStrs(retstr, "RefundAmout");
                // Currency is fixed to "156" rather than read from the reply, so check always sees
                // "156" and the mapping below always picks RMB.
                string CurId = "156";
                string TransDate = GetValueFormStrs(retstr, "ProcessDate");
                string TransType = GetValueFormStrs(retstr, "transtype");
                string Status = GetValueFormStrs(retstr, "status");
                string Chkvalue = GetValueFormStrs(retstr, "checkvalue");
                string Priv1 = GetValueFormStrs(retstr, "Priv1");
                if (netpay.check(MerId, OrdId, Amt, CurId, TransDate, TransType, Status, Chkvalue) == "0") {
                    // Refund status "1" and any status not listed map to Wait, "3" to Success, and
                    // "8" to Fail.
                    switch (Status) {
                        case "1":
                            back.Type = SuccessType.Wait;
                            break;
                        case "3":
                            back.Type = SuccessType.Success;
                            break;
                        case "8":
                            back.Type = SuccessType.Fail;
                            break;
                        default:
                            back.Type = SuccessType.Wait;
                            break;
                    }
                    back.OrderNumber = OrdId;
                    back.OrderAmount = Convert.ToInt32(Amt);
                    back.OrderCurrency = CurId == "156" ? CurrencyType.RMB : CurrencyType.HKD;
                    // ProcessDate must be exactly yyyyMMdd, for example "20240115"; otherwise
                    // ParseExact throws and the exception leaves this method.
                    back.RespTime = DateTime.ParseExact(TransDate, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture);
                    back.CupReserved = Priv1;
                }
                else {
                    back.Type = SuccessType.Error;
                    back.Msg = ErrorMsg.E1003(BankType.ChinaPay);
                }
            }
            else {
                back.Type = SuccessType.Error;
                // A non-zero ResponeseCode gives Error with the reply's Message text, which is
                // null if the reply has no Message field.
                back.Msg = GetValueFormStrs(retstr, "Message");
            }
            return back;
        }
        #endregion

        #region 工具

        /// <summary>
        /// Reads a query reply with the same gate as MakeRefundCall: ResponeseCode "0", then the
        /// signature check. Currency comes from the reply here, "156" maps to RMB and any other
        /// code to HKD.
        /// </summary>
        private CallBackInfo MakeSchCall(string retstr) {
            CallBackInfo back = new CallBackInfo();
            if (GetValueFormStrs(retstr, "ResponeseCode") == "0") {
                string MerId = GetValueFormStrs(retstr, "merid");
                string OrdId = GetValueFormStrs(retstr, "orderno");
                string Amt = GetValueFormStrs(retstr, "amount");
                string CurId = GetValueFormStrs(retstr, "currencycode");
                string TransDate = GetValueFormStrs(retstr, "transdate");
                string TransType = GetValueFormStrs(retstr, "transtype");
                string Status = GetValueFormStrs(retstr, "status");
                string Chkvalue = GetValueFormStrs(retstr, "checkvalue");
                string Priv1 = GetValueFormStrs(retstr, "Priv1");
                if (netpay.check(MerId, OrdId, Amt, CurId, TransDate, TransType, Status, Chkvalue) == "0") {
                    // Status "1001" is success. Otherwise the order fields are still filled in but
                    // the type is Fail and RespTime is left unset.
                    if (Status == "1001") {
                        back.Type = SuccessType.Success;
                        back.OrderNumber = OrdId;
                        back.OrderAmount = Convert.ToInt32(Amt);
                        back.OrderCurrency = CurId == "156" ? CurrencyType.RMB : CurrencyType.HKD;
                        back.RespTime = DateTime.Now;
                        back.CupReserved = Priv1;
                    }
                    else {
                        back.Type = SuccessType.Fail;
                        back.OrderNumber = OrdId;
                        back.OrderAmount = Convert.ToInt32(Amt);
                        back.OrderCurrency = CurId == "156" ? CurrencyType.RMB : CurrencyType.HKD;
                        back.CupReserved = Priv1;
                    }
                }
                else {
                    back.Type = SuccessType.Error;
                    back.Msg = ErrorMsg.E1003(BankType.ChinaPay);
                }
            }
            else {
                back.Type = SuccessType.Error;
                back.Msg = GetValueFormStrs(retstr, "Message");
            }
            return back;
        }

        /// <summary>
        /// Splits on '&amp;' and returns the text after the first '=' of the first segment that
        /// starts with key, ignoring case. With "ResponeseCode=0&amp;Message=ok" and key
        /// "responesecode" the result is "0". Because it matches on a prefix, "merid" would also
        /// match a segment such as "meridx=…". A matching segment with no '=' is returned whole,
        /// since IndexOf gives -1 and Substring(0) keeps every character. null means no match.
        /// </summary>
        private string GetValueFormStrs(string str, string key) {
            string[] strs = str.Split('&');
            foreach (string s in strs) {
                if (s.ToLower().StartsWith(key.ToLower()))
                    return s.Substring(s.IndexOf('=') + 1);
            }
            return null;
        } 
        #endregion
    }
}
