/*
 * Builds and sends merchant requests to a bank payment gateway: a browser-posted payment form, a
 * server-side refund call and a server-side order query. Merchant settings and the three endpoint
 * addresses live in a CMBBaseInfo that is given to the CMBPay constructor and shared by every
 * request. Each request is a pipe-delimited string that getEnvelopDataStr wraps before sending.
 * The refund and query replies go through getDecryptDataStr and are split on '|' into a
 * CallBackInfo. Both crypto helpers load two certificate files on every call and return the
 * literal "fail" when the library reports a nonzero retCode.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text;

using System.IO;

using System.Net;
using MerchCryptComLib;

namespace PaymentLib.CMB
{
    /// <summary>
    /// Merchant settings and gateway addresses. Every field starts as an empty string, so an unset
    /// value is concatenated into a request as an empty segment instead of throwing.
    /// </summary>
    public class CMBBaseInfo
    {
        public string billNo
        {
            get { return _billNo; }
            set { _billNo = value; }
        }
        public string txAmt
        {
            get { return _txAmt; }
            set { _txAmt = value; }
        }
        public string PayerCurr
        {
            get { return _PayerCurr; }
            set { _PayerCurr = value; }
        }
        public string txDate
        {
            get { return _txDate; }
            set { _txDate = value; }
        }
        public string txTime
        {
            get { return _txTime; }
            set { _txTime = value; }
        }
        public string corpID
        {
            get { return _corpID; }
            set { _corpID = value; }
        }
        public string corpName
        {
            get { return _corpName; }
            set { _corpName = value; }
        }
        public string Billremark1
        {
            get { return _Billremark1; }
            set { _Billremark1 = value; }
        }
        public string Billremark2
        {
            get { return _Billremark2; }
            set { _Billremark2 = value; }
        }
        public string CorpRetType
        {
            get { return _CorpRetType; }
            set { _CorpRetType = value; }
        }
        public string retUrl
        {
            get { return _retUrl; }
            set { _retUrl = value; }
        }
        public string langMAC
        {
            get { return _langMAC; }
            set { _langMAC = value; }
        }
        public string bankeCode
        {
            get { return _bankeCode; }
            set { _bankeCode = value; }
        }
        public string productId
        {
            get { return _productId; }
            set { _productId = value; }
        }

        /// <summary>
        /// Target of the form that Pay emits. SchUri is posted to by CMBPay_Sch and RefoundUri by
        /// CMB_Refund.
        /// </summary>
        public string URL
        {
            get { return _URL; }
            set { _URL = value; }
        }
        public string SchUri
        {
            get { return _SchUri; }
            set { _SchUri = value; }
        }
        public string RefoundUri
        {
            get { return _RefoundUri; }
            set { _RefoundUri = value; }
        }

        private string _billNo = "";
        private string _txAmt = "";
        private string _PayerCurr = "";
        private string _txDate = "";
        private string _txTime = "";
        private string _corpID = "";
        private string _corpName = "";
        private string _Billremark1 = "";
        private string _Billremark2 = "";
        private string _CorpRetType = "";
        private string _retUrl = "";
        private string _langMAC = "";
        private string _bankeCode = "";
        private string _productId = "";
        private string _URL = "";

        private string _SchUri = "";
        private string _RefoundUri = "";
    }

    /// <summary>
    /// Per-order input for Pay.
    /// </summary>
    public class CMBPayInfo
    {
        private string _orderid;
        private int _je;
        private CurrencyType _currtype;
        private DateTime _transTime;
        private string _Priv;

        public string Priv
        {
            get { return _Priv; }
            set { _Priv = value; }
        }

        public DateTime TransTime
        {
            get { return _transTime; }
            set { _transTime = value; }
        }

        public CurrencyType Currtype
        {
            get { return _currtype; }
            set { _currtype = value; }
        }

        /// <summary>
        /// Amount in hundredths: Pay divides it by 100.00M, so 12345 is sent as 123.45.
        /// </summary>
        public int Je
        {
            get { return _je; }
            set { _je = value; }
        }

        public string Orderid
        {
            get { return _orderid; }
            set { _orderid = value; }
        }
    }

    /// <summary>
    /// Input for CMBPay_Sch, where Resv is placed first, ahead of the merchant ID and OrderID.
    /// </summary>
    public class CMBPaySchInfo
    {
        private string _OrderID;
        private DateTime _transDate;
        private string _Resv;
        public string Resv
        {
            get { return _Resv; }
            set { _Resv = value; }
        }

        public DateTime TransDate
        {
            get { return _transDate; }
            set { _transDate = value; }
        }
        public string OrderID
        {
            get { return _OrderID; }
            set { _OrderID = value; }
        }
    }

    public class CMBRefundInfo
    {
        private string _RefundOrderNum = "";
        private string _OrderNum = "";
        private string _ReqReserved1 = "";
        private string _corpID = "";
        /// <summary>
        /// There is no setter, so every refund string built from this class starts with 0001.
        /// </summary>
        private string _TextCode = "0001";
        private string _RefoundBackUri = "";
        private int _PayAmt;
        private DateTime _RefundTime;
        public string RefoundBackUri
        {
            get { return _RefoundBackUri; }
            set { _RefoundBackUri = value; }
        }


        public string TextCode
        {
            get { return _TextCode; }
        }


        public string corpID
        {
            get { return _corpID; }
            set { _corpID = value; }
        }


        public string ReqReserved1
        {
            get { return _ReqReserved1; }
            set { _ReqReserved1 = value; }
        }

        public DateTime RefundTime
        {
            get { return _RefundTime; }
            set { _RefundTime = value; }
        }
        /// <summary>
        /// Written into the refund string as the plain integer, without the division by 100 that
        /// Pay applies to Je.
        /// </summary>
        public int PayAmt
        {
            get { return _PayAmt; }
            set { _PayAmt = value; }
        }
        public string OrderNum
        {
            get { return _OrderNum; }
            set { _OrderNum = value; }
        }
        public string RefundOrderNum
        {
            get { return _RefundOrderNum; }
            set { _RefundOrderNum = value; }
        }
    }

    /// <summary>
    /// Keeps one CMBBaseInfo for all calls. Pay, CMB_Refund and CMBPay_Sch each build a request
    /// from it and from the per-call info object.
    /// </summary>
    class CMBPay : PayBase
    {
        private CMBBaseInfo baseInfo;
        public CMBPay(CMBBaseInfo info)
        {
            baseInfo = info;
        }

        public string Pay(CMBPayInfo info)
        {

            // corpID is joined to Orderid with no separator. The time field keeps only hh:mm:ss of
            // TimeOfDay and drops the colons, so 14:05:09.1234567 becomes 140509, and an amount of
            // 12345 gives 123.45.
            string WebData = baseInfo.corpID + info.Orderid + "|" + info.Je / 100.00M + "|01|" + info.TransTime.Date.ToString("yyyyMMdd") + "|" + info.TransTime.TimeOfDay.ToString().Substring(0, 8).Replace(":", "") + "|" + baseInfo.corpID + "|" + baseInfo.corpName + "|" + baseInfo.Billremark1 + "|" + baseInfo.Billremark2 + "|0|" + baseInfo.retUrl + "|" + baseInfo.langMAC;
            // Returns a page whose onload submits a hidden orderinfo field to baseInfo.URL. If
            // enveloping fails, the field value is the literal fail.
            string retstr = @"<!DOCTYPE HTML PUBLIC '-//W3C//DTD HTML 4.01 Transitional//EN'>
                             <html>
                                 <head>
                                    <meta http-equiv='Content-Type' content='text/html; charset=gb2312' />
                                    <title>民生银行支付</title>
                                 </head>
                                 <body onload=""javascript:document.getElementById('cmbpaysubmit').submit();"">
                                      <form id='cmbpaysubmit' name='orderinfo' runat='server' action='" + baseInfo.URL + @"' method='post'>
                                       <input name='orderinfo' type='hidden' value='" + getEnvelopDataStr(WebData) + @"'>                                      
                                      </form>
                                 </body>
                            </html>";
            return retstr;
        }

        public CallBackInfo CMB_Refund(CMBRefundInfo info)
        {


            CallBackInfo respInfo = new CallBackInfo();
            // Both order numbers are prefixed with baseInfo.corpID, while the second field is
            // info.corpID. The time is yyyyMMddHHmmss, for example 20240102030405.
            string requestStr = info.TextCode + "|" + info.corpID + "|" + info.RefundTime.ToString("yyyyMMddHHmmss") + "|" + baseInfo.corpID + info.OrderNum + "|" + baseInfo.corpID + info.RefundOrderNum + "|" + info.PayAmt + "|" + info.ReqReserved1 + "|" + info.RefoundBackUri;

            HttpWebResponse webResponse = GetResponse(baseInfo.RefoundUri, getEnvelopDataStr(requestStr), BaseEncoding);
            Stream result = webResponse.GetResponseStream();

            StreamReader reader = new StreamReader(result, BaseEncoding);
            string retstr = reader.ReadToEnd();


            // "cryptograph=" is 12 characters long, so Substring(index + 12) starts right after
            // it. When it is missing (-1) or at position 0, index becomes 0 and the first 12
            // characters are dropped.
            int index = retstr.IndexOf("cryptograph=");
            if (index <= 0)
            {
                index = 0;
            }

            string RetData = retstr.Substring(index + 12);
            string[] fields = getDecryptDataStr(RetData).Split('|');
            // Success is judged only by the last field being 00. A failed decrypt returns "fail",
            // which splits into one field and lands in the error branch.
            if (fields[fields.Length - 1] == "00")
            {


                // Reads fields[2] and fields[3] without a length check, so a reply with a trailing
                // 00 but fewer than four fields throws IndexOutOfRangeException.
                respInfo.Msg = fields[2];
                respInfo.Type = SuccessType.Success;
                respInfo.OrderNumber = fields[3];
            }
            else
            {
                respInfo.Type = SuccessType.Error;
                // On error the raw, still-encrypted response text is kept as the message.
                respInfo.Msg = retstr;

            }
            respInfo.BankType = BankType.ICBCPay;
            return respInfo;
        }

        public CallBackInfo CMBPay_Sch(CMBPaySchInfo info)
        {
            // Plain text is Resv|corpID|OrderID, for example with Resv "x" and OrderID "A1":
            // x|<corpID>|A1.
            string WebData = info.Resv + "|" + baseInfo.corpID + "|" + info.OrderID;

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(baseInfo.SchUri);
            req.AllowAutoRedirect = true;
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            req.UserAgent = "Mozilla/5.0 (X11; U; Linux i686; zh-CN; rv:1.9.1.2) Gecko/20090803 Fedora/3.5.2-2.fc11 Firefox/3.5.2";

            string contentData = getEnvelopDataStr(WebData);
            // The same GBK encoding is used both for the request bytes and for reading the reply.
            Encoding e = System.Text.Encoding.GetEncoding("GBK");

            // The body is the enveloped string itself, not a key=value pair, even though the
            // content type says form-urlencoded.
            byte[] postData = e.GetBytes(contentData);
            // ContentLength must be set before GetRequestStream. The stream is then written with
            // exactly that many bytes.
            req.ContentLength = postData.Length;
            // 30000 milliseconds, that is 30 seconds.
            req.Timeout = 30000;

            using (Stream reqStream = req.GetRequestStream())
            {
                reqStream.Write(postData, 0, postData.Length);
            }
            string retHtml = "";
            HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
            // Read errors are swallowed and leave retHtml as "", which MakeSchCall then reports as
            // a failure if it yields fewer than four fields.
            try
            {
                StreamReader sr = new StreamReader(resp.GetResponseStream(), e);
                retHtml = sr.ReadToEnd();
            }
            catch (Exception ex)
            {
            }
            resp.Close();


            return MakeSchCall(retHtml);
        }

        /// <summary>
        /// Turns a query reply into a CallBackInfo. The reply is expected to decrypt into order
        /// number, amount, result and reserved value, in that order.
        /// </summary>
        private CallBackInfo MakeSchCall(string retstr)
        {
            CallBackInfo respInfo = new CallBackInfo(); ;
            // Only these exact lowercase tags are removed. Any other markup stays and reaches the
            // decrypt call.
            retstr = retstr.Replace("<html>", "").Replace("<body>", "").Replace("<div>", "").Replace("</div>", "").Replace("</body>", "").Replace("</html>", "");
            retstr = getDecryptDataStr(retstr);
            string[] fields = retstr.Split('|');
            // Covers the decrypt failure case, where "fail" splits into a single field.
            if (fields.Length < 4)
            {
                respInfo.Type = SuccessType.Error;
                respInfo.Msg = "fail";
                return respInfo;
            }
            string OrderNumber = fields[0];
            string pirce = fields[1];
            string result = fields[2];
            string reserved = fields[3];
            // Only a result of exactly "1" fills in the order data. Type is set only in the error
            // paths.
            if (result == "1")
            {
                respInfo.OrderNumber = OrderNumber;
                // Convert.ToInt32 throws FormatException if the amount field is not an integer
                // string, such as 123.45.
                respInfo.OrderAmount = System.Convert.ToInt32(pirce);
                respInfo.Msg = result;
                respInfo.CupReserved = reserved;
            }
            else
            {
                respInfo.Type = SuccessType.Error;
                respInfo.Msg = "fail";
            }


            return respInfo;
        }

        /// <summary>
        /// Creates a new crypto control on each call, reads the receiving certificate and then the
        /// merchant PFX. A file that fails to load leaves its string empty, and that empty string
        /// is still passed to EnvelopData.
        /// </summary>
        public string getEnvelopDataStr(string Str)
        {
            string sec_cert_str = "";
            string SaveCert_str = "";
            string retstr = "";
            IMerchCryptCtrl cryCtrl = new MerchCryptCtrl(); ;
            cryCtrl.readcert("D:/支付接口/民生银行/公钥证书/测试环境/2048new.cer");
            // retCode 0 after readcert means the certificate text is in cert. Any other value
            // keeps the default "".
            if (cryCtrl.retCode == 0)
                sec_cert_str = cryCtrl.cert;
            //读取发送方商户证书==2048

            //2048-PFX证书
            cryCtrl.readcert("D:/支付接口/民生银行/ceshi.pfx");
            if (cryCtrl.retCode == 0)
                SaveCert_str = cryCtrl.cert;
            string context = Str;
            // Wraps the text using both certificates and the PFX password. The result is available
            // only through EnveData.
            cryCtrl.EnvelopData(context, sec_cert_str, SaveCert_str, @"<pfx-password>");

            // Callers cannot tell the literal "fail" from real data except by comparing strings.
            if (cryCtrl.retCode == 0)
                retstr = cryCtrl.EnveData;
            else
                retstr = "fail";
            return retstr;

        }

        /// <summary>
        /// Mirror of getEnvelopDataStr: it loads the same two certificate files, but calls
        /// DecryptData and reads DecrData.
        /// </summary>
        public string getDecryptDataStr(string Str)
        {
            string sec_cert_str = "";
            string SaveCert_str = "";
            string retstr = "";
            IMerchCryptCtrl cryCtrl = new MerchCryptCtrl(); ;
            cryCtrl.readcert("D:/支付接口/民生银行/公钥证书/测试环境/2048new.cer");
            if (cryCtrl.retCode == 0)
                sec_cert_str = cryCtrl.cert;
            //读取发送方商户证书==2048

            //2048-PFX证书
            cryCtrl.readcert("D:/支付接口/民生银行/ceshi.pfx");
            if (cryCtrl.retCode == 0)
                SaveCert_str = cryCtrl.cert;
            string context = Str;
            // Reverses EnvelopData with the same certificates and password. If this step fails,
            // the result is "fail" rather than an exception.
            cryCtrl.DecryptData(context, sec_cert_str, SaveCert_str, @"<pfx-password>");
            if (cryCtrl.retCode == 0)
                retstr = cryCtrl.DecrData;
            else
                retstr = "fail";
            return retstr;

        }

    }
}
