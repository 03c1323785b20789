/*
 * Implements the bank gateway operations on top of PayBase: a browser payment page, refunds,
 * payment-status queries and reading the bank's notification post. For a payment, MakeXml builds
 * the request XML and GetBW signs it with the B2CUtilClass component, using the certificate files
 * and passwords from the ICBCBaseInfo given to the constructor, then wraps it in an HTML page that
 * submits itself. For a refund, the XML is first sent to SignUri and replaced by the sign element
 * of that reply. Refunds and queries are posted to the NCuri servlet. A reply that starts with
 * "reqData" is Base64-decoded and walked by BuildSchInfo into a CallBackInfo; any other reply
 * becomes an error message. Notifications are verified with CheckSign before BuildInfo reads them.
 */
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;
using PaymentLib;
using ICBCEBANKUTILLib;
using System.Web;
namespace PaymentLib.ICBC
{
    /// <summary>
    /// 工行付款业务
    /// </summary>
    public class ICBCPay:PayBase
    {
        /// <summary>
        /// Set only by the constructor. It supplies certificate paths, passwords, addresses and
        /// account codes to the refund and query builders, the send paths and both signing
        /// routines.
        /// </summary>
        private ICBCBaseInfo baseinfo;

        /// <summary>
        /// info is not checked: a null value fails with NullReferenceException at the first member
        /// read, not here.
        /// </summary>
        public ICBCPay(ICBCBaseInfo info)
        {
            baseinfo = info;
        }

        #region 索引方法
        /// <summary>
        /// 发送工行银行网关付款请求
        /// </summary>
        /// <param name="info">要发送的付款信息</param>
        /// <returns>返回一个包含了表单的HTML源码，用于特定浏览器跳转</returns>
        public string ICBC_Pay(ICBCPayInfo info)
        {
            // The interface name passed to GetBW is the same literal that MakeXml writes into
            // interfaceName, so a change must be made in both places.
            string xml= MakeXml(info);
            return GetBW(xml,"ICBC_PERBANK_B2C");
        }
        /// <summary>
        /// 工行银行网关退款
        /// </summary>
        /// <param name="info">要执行的退款信息</param>
        /// <returns>返回此次操作的情况</returns>
        public CallBackInfo ICBC_Refund(ICBCRefundInfo info)
        {
            CallBackInfo callbackinfo=new CallBackInfo();
            // The unsigned CMS document goes to getsign first; only the sign text it returns is
            // sent, URL-encoded, in reqData.
            string xml=MakeXml(info);
            //获取签名后的可直接发送的xml
            string signstr = getsign(xml);
            //退款请求单发送地址
            string UseURI = this.baseinfo.NCuri + "/servlet/ICBCCMPAPIReqServlet?" +
                "userID=" + this.baseinfo.Id +
                "&PackageID=" + info.PackageID +
                "&SendTime=" + System.DateTime.Now.ToString("yyyyMMddHHmmssfff000");
            // reqData holds the signed text URL-encoded; an empty Cert= is still sent.
            string UsePost = "Version=0.0.0.1&TransCode=EBUSCOM&BankCode=102&GroupCIS=" + this.baseinfo.Cis + "&ID=" + this.baseinfo.Id + "&PackageID=" + info.PackageID + "&Cert=&reqData=" + HttpUtility.UrlEncode(signstr, base.BaseEncoding);
            // The URL and form body go to PayBase's GetResponse, and the whole reply stream is
            // then read as text in BaseEncoding.
            HttpWebResponse rep= GetResponse(UseURI,UsePost,base.BaseEncoding);
            StreamReader SR = new StreamReader(rep.GetResponseStream(), this.BaseEncoding);
            string returnstring = SR.ReadToEnd();
            // A reply that starts with "reqData" carries Base64 data after an 8-character prefix;
            // Substring(8) drops "reqData" and the one character after it.
            if(returnstring.StartsWith("reqData"))
            {
                string backstrinfo = DecodeBase64(BaseEncoding,returnstring.Substring(8));
                XmlDocument doc=new XmlDocument();
                // If the decoded text is not XML, LoadXml throws XmlException; nothing here
                // catches it, so it reaches the caller.
                doc.LoadXml(backstrinfo);
                // The refund reply is read by BuildSchInfo, the same walker ICBC_Sch uses, so only
                // OrderNum, OrderAmt, SerialNo, TranDate, TranTime, Result and RetMsg are picked
                // up.
                BuildSchInfo(ref callbackinfo,doc.DocumentElement);
            }
            else
            {
                // Any reply without the prefix is kept whole as Msg, with Type set to Error.
                callbackinfo.Type = SuccessType.Error;
                callbackinfo.Msg = returnstring;
            }
            callbackinfo.BankType=BankType.ICBCPay;
            return callbackinfo;
        }

        /// <summary>
        /// 工行银行网关查询支付状态
        /// </summary>
        /// <param name="info">查询信息</param>
        /// <returns>查询的结果</returns>
        public CallBackInfo ICBC_Sch(ICBCSchInfo info)
        {
            CallBackInfo callbackinfo=new CallBackInfo();
            // For a query, MakeXml returns the whole form body, with the XML appended after
            // reqData=. It is sent as it stands: unlike ICBC_Refund, there is no getsign call and
            // no URL encoding.
            string str_Xml=MakeXml(info);
            // This is the same servlet URL pattern as the refund. SendTime uses
            // yyyyMMddHHmmssfff000, so a time of 13:05:09.123 ends the value with 130509123000.
            string UseURI=this.baseinfo.NCuri+"/servlet/ICBCCMPAPIReqServlet?" +
                "userID=" + this.baseinfo.Id +
                "&PackageID=" + info.PackageID +
                "&SendTime=" + System.DateTime.Now.ToString("yyyyMMddHHmmssfff000");
            HttpWebResponse rep= GetResponse(UseURI,str_Xml,BaseEncoding);
            StreamReader SR=new StreamReader(rep.GetResponseStream(),this.BaseEncoding);
            string returnstring=SR.ReadToEnd();
            // The prefix handling and decoding are the same as in ICBC_Refund, and the same
            // BuildSchInfo mapping applies.
            if(returnstring.StartsWith("reqData"))
            {
                string backstrinfo=DecodeBase64(this.BaseEncoding,returnstring.Substring(8));
                XmlDocument doc=new XmlDocument();
                doc.LoadXml(backstrinfo);
                BuildSchInfo(ref callbackinfo,doc.DocumentElement);
            }
            else
            {
                callbackinfo.Type=SuccessType.Error;
                callbackinfo.Msg=returnstring;
            }
            callbackinfo.BankType=BankType.ICBCPay;
            return callbackinfo;
        }
        /// <summary>
        /// 处理工行网关的后台返回info
        /// </summary>
        /// <param name="context">网页上下文</param>
        /// <returns>返回处理后的信息</returns>
        public CallBackInfo ICBC_GetPost(HttpContext context)
        {
              // Request.Form returns null for a missing field. If the component initialises, a
              // missing notifyData then makes Convert.FromBase64String throw inside CheckSign
              // instead of returning false.
              CallBackInfo callbackinfo=new CallBackInfo();
              string notifyData=context.Request.Form["notifyData"];
              string signMsg=context.Request.Form["signMsg"];

              //验证签名
              if(CheckSign(notifyData,signMsg))
              {

                  //解码
                  byte[] backinfo = Convert.FromBase64String(notifyData);
                  // notifyData is decoded a second time here, after CheckSign, with the same
                  // system default code page used for verification, so the parsed text is the text
                  // that was checked.
                  string transData = System.Text.Encoding.Default.GetString(backinfo);
                  XmlDocument Xdoc = new XmlDocument();
                  Xdoc.LoadXml(transData);
                  // BuildInfo walks the whole notification tree; node names it does not match are
                  // skipped.
                  BuildInfo(ref callbackinfo,Xdoc.DocumentElement);
                  // merVAR is read from its own form field, not from notifyData.
                  callbackinfo.CupReserved=context.Request.Form["merVAR"];
                  callbackinfo.BankType=BankType.ICBCPay;
              }
              else
              {
                  // When verification fails, nothing from notifyData is parsed; only Type and the
                  // E1003 message are set.
                  callbackinfo.Type=SuccessType.Error;
                  callbackinfo.Msg=ErrorMsg.E1003(BankType.ICBCPay);
              }
            return callbackinfo;
        }

        #endregion

        #region 辅助方法

        /// <summary>
        /// Sends the unsigned refund XML to baseinfo.SignUri, parses the reply as XML and returns
        /// the text of its sign element. If no such element exists, the result stays the initial
        /// empty string.
        /// </summary>
        private string getsign(string signstr)
        {
            string returnstring="";
            //签名请求发送地址
            string UseURI = this.baseinfo.SignUri;
            // The extra "INFOSEC_SIGN/1.0" argument selects a four-parameter GetResponse overload
            // in PayBase.
            HttpWebResponse rep= GetResponse(UseURI,signstr,"INFOSEC_SIGN/1.0",BaseEncoding);
            StreamReader SR = new StreamReader(rep.GetResponseStream(), this.BaseEncoding);
            string backstr=SR.ReadToEnd();
            XmlDocument doc=new XmlDocument();
            doc.LoadXml(backstr);
            // BuildInfo(ref string) does not descend below a matched sign node; if there are
            // several, the last one in document order wins.
            BuildInfo(ref returnstring,doc.DocumentElement);
            return returnstring;
        }

        private bool CheckSign(string notifyData,string signMsg)
        {
            // A new component is created and initialised from baseinfo on every call, and any
            // non-zero init code counts as a failed check.
            ICBCEBANKUTILLib.B2CUtilClass rc = new ICBCEBANKUTILLib.B2CUtilClass();
            int ret = rc.init(baseinfo.CertFN,baseinfo.CertFNM,baseinfo.KeyFN, baseinfo.Key);
            if (ret != 0) {
              return false;
            }
            byte[] backinfo=System.Convert.FromBase64String(notifyData);
            string notifyDatastring=System.Text.Encoding.Default.GetString(backinfo);
            // The signature covers the decoded text, not the Base64 form. The length passed is the
            // byte count in the default code page.
            ret=rc.verifySignC(notifyDatastring,System.Text.Encoding.Default.GetBytes(notifyDatastring).Length,signMsg,signMsg.Length);
            // Only 0 from verifySignC means valid. Any other code is passed with the decoded text
            // to log.Woring, and false is returned.
            if(ret==0)
                return true;
            else
            {
                log.Woring("工行验签失败:"+ret,notifyDatastring);
                return false;
            }

        }
        #endregion
        #region 组装XML方法


        /// <summary>
        /// Builds the B2CReq payment document by string concatenation in a fixed element order.
        /// Each value goes through EscapeXml, so a null property becomes an empty element and
        /// characters such as &amp; become entities.
        /// </summary>
        private string MakeXml(ICBCPayInfo info)
        {
            string Xmlstring = @"<?xml version=""1.0"" encoding=""GBK"" standalone=""no""?>";
            Xmlstring += "<B2CReq>";
            Xmlstring += "<interfaceName>ICBC_PERBANK_B2C" + "</interfaceName>";
            Xmlstring += "<interfaceVersion>1.0.0.11</interfaceVersion>";
            Xmlstring += "<orderInfo>";
            Xmlstring += "<orderDate>" + EscapeXml(info.OrderInfo.OrderDate) + "</orderDate>";
            Xmlstring += "<curType>" + EscapeXml(info.OrderInfo.CurType) + "</curType>";
            Xmlstring += "<merID>" + EscapeXml(info.OrderInfo.MerID) + "</merID>";
            // Exactly one subOrderInfo is written, taken from info.SubOrderInfo.
            Xmlstring += "<subOrderInfoList>";
            Xmlstring += "<subOrderInfo>";
            Xmlstring += "<orderid>" + EscapeXml(info.SubOrderInfo.Orderid) + "</orderid>";
            Xmlstring += "<amount>" + EscapeXml(info.SubOrderInfo.Amount) + "</amount>";
            Xmlstring += "<installmentTimes>" + EscapeXml(info.SubOrderInfo.InstallmentTimes) + "</installmentTimes>";
            Xmlstring += "<merAcct>" + EscapeXml(info.SubOrderInfo.MerAcct) + "</merAcct>";
            Xmlstring += "<goodsID>" + EscapeXml(info.SubOrderInfo.GoodsID) + "</goodsID>";
            Xmlstring += "<goodsName>" + EscapeXml(info.SubOrderInfo.GoodsName) + "</goodsName>";
            Xmlstring += "<goodsNum>" + EscapeXml(info.SubOrderInfo.GoodsNum) + "</goodsNum>";
            Xmlstring += "<carriageAmt>" + EscapeXml(info.SubOrderInfo.CarriageAmt) + "</carriageAmt>";
            Xmlstring += "</subOrderInfo>";
            Xmlstring += "</subOrderInfoList>";
            Xmlstring += "</orderInfo>";
            Xmlstring += "<custom>";
            Xmlstring += "<verifyJoinFlag>" + EscapeXml(info.Custom.VerifyJoinFlag) + "</verifyJoinFlag>";
            Xmlstring += "<Language>" + EscapeXml(info.Custom.Language) + "</Language>";
            Xmlstring += "</custom>";
            Xmlstring += "<message>";
            Xmlstring += "<creditType>" + EscapeXml(info.Message.CreditType) + "</creditType>";
            Xmlstring += "<notifyType>" + EscapeXml(info.Message.NotifyType) + "</notifyType>";
            Xmlstring += "<resultType>" + EscapeXml(info.Message.ResultType) + "</resultType>";
            Xmlstring += "<merReference>" + EscapeXml(info.Message.MerReference) + "</merReference>";
            Xmlstring += "<merCustomIp>" + EscapeXml(info.Message.MerCustomIp) + "</merCustomIp>";
            Xmlstring += "<goodsType>" + EscapeXml(info.Message.GoodsType) + "</goodsType>";
            Xmlstring += "<merCustomID>" + EscapeXml(info.Message.MerCustomID) + "</merCustomID>";
            Xmlstring += "<merCustomPhone>" + EscapeXml(info.Message.MerCustomPhone) + "</merCustomPhone>";
            Xmlstring += "<goodsAddress>" + EscapeXml(info.Message.GoodsAddress) + "</goodsAddress>";
            Xmlstring += "<merOrderRemark>" + EscapeXml(info.Message.MerOrderRemark) + "</merOrderRemark>";
            Xmlstring += "<merHint>" + EscapeXml(info.Message.MerHint) + "</merHint>";
            Xmlstring += "<remark1>" + EscapeXml(info.Message.Remark1) + "</remark1>";
            Xmlstring += "<remark2>" + EscapeXml(info.Message.Remark2) + "</remark2>";
            Xmlstring += "<merURL>" + EscapeXml(info.Message.MerURL) + "</merURL>";
            Xmlstring += "<merVAR>" + EscapeXml(info.Message.MerVAR) + "</merVAR>";
            Xmlstring += "</message>";
            Xmlstring += "</B2CReq>";
            return Xmlstring;
        }

        /// <summary>
        /// Builds the refund CMS document. Values from info go through EscapeXml, while baseinfo
        /// values (Cis, Bankcode, Id, ShopCode, ShopAcct) are inserted as stored, so those must
        /// already be valid XML text.
        /// </summary>
        private string MakeXml(ICBCRefundInfo info)
        {
            string Xmlstring = "<?xml version=\"1.0\" encoding=\"GBK\" ?>";
            // TranTime uses HHmmssfff000, so 13:05:09.123 gives the 12 characters 130509123000.
            // SignTime uses yyyyMMddHHmmssfff (17 characters). TranType and ShopType are fixed,
            // and PayType, TransferName and TransferAccNo are always sent empty.
            Xmlstring += "<CMS>" +
                   "<eb>" +
                     "<pub>" +
                       "<TransCode>EBUSCOM</TransCode>" +
                       "<CIS>" + this.baseinfo.Cis + "</CIS>" +
                       "<BankCode>" + this.baseinfo.Bankcode + "</BankCode>" +
                       "<ID>" + this.baseinfo.Id + "</ID>" +
                       "<TranDate>" + info.TranDate.ToString("yyyyMMdd") + "</TranDate>" +
                       "<TranTime>" + info.TranDate.ToString("HHmmssfff000") + "</TranTime>" +
                       "<fSeqno>" + EscapeXml(info.PackageID) + "</fSeqno>" +
                     "</pub>" +
                     "<in>" +
                       "<TranType>0</TranType>" +
                       "<ShopType>2</ShopType>" +
                       "<ShopCode>" + this.baseinfo.ShopCode + "</ShopCode>" +
                       "<ShopAcct>" + this.baseinfo.ShopAcct + "</ShopAcct>" +
                       "<OrderNum>" + EscapeXml(info.OrderNum) + "</OrderNum>" +
                       "<PayType></PayType>" +
                       "<PayDate>" + EscapeXml(info.PayDate) + "</PayDate>" +
                       "<TransferName></TransferName>" +
                       "<TransferAccNo></TransferAccNo>" +
                       "<PayAmt>" + EscapeXml(info.PayAmt) + "</PayAmt>" +
                       "<SignTime>" + info.SignTime.ToString("yyyyMMddHHmmssfff") + "</SignTime>" +
                       "<ReqReserved1>" + EscapeXml(info.ReqReserved1) + "</ReqReserved1>" +
                       "<ReqReserved2>" + EscapeXml(info.ReqReserved2) + "</ReqReserved2>" +
                     "</in>" +
                   "</eb>" +
                 "</CMS>";
            return Xmlstring;
        }
        /// <summary>
        /// Returns an HTTP form body, not plain XML: fixed parameters, then reqData= followed
        /// directly by the CMS document. PackageID appears twice, raw in the parameters and escaped
        /// in fSeqno.
        /// </summary>
        private string MakeXml(ICBCSchInfo info)
        {
            string Xmlstring="Version=0.0.0.1" +
                "&TransCode=B2CPAYINF"+
                "&BankCode=102" +
                "&GroupCIS=" +this.baseinfo.Cis +
                "&ID=" + this.baseinfo.Id +
                "&PackageID=" + info.PackageID +
                "&Cert=" +
                "&reqData=";
            // TranTime here is HHmmssfff, nine digits (13:05:09.123 gives 130509123), which is the
            // only length BuildSchInfo accepts when it reads TranTime back.
            Xmlstring += "<?xml version=\"1.0\" encoding = \"GBK\"?>"+
                "<CMS>"+
                "<eb>"+
                "<pub>"+
                "<TransCode>B2CPAYINF</TransCode>"+
                "<CIS>" + this.baseinfo.Cis +"</CIS>"+
                "<BankCode>" + this.baseinfo.Bankcode +"</BankCode>"+
                "<ID>" + this.baseinfo.Id +"</ID>"+
                "<TranDate>" + info.TranData.ToString("yyyyMMdd") +"</TranDate>"+
                "<TranTime>" + info.TranData.ToString("HHmmssfff") +"</TranTime>"+
                "<fSeqno>" + EscapeXml(info.PackageID) +"</fSeqno>"+
                "</pub>" +
                "<in>"+
                "<ShopType>2</ShopType>"+
                "<ShopCode>" + this.baseinfo.ShopCode +"</ShopCode>"+
                "<ShopAcct>" + this.baseinfo.ShopAcct +"</ShopAcct>"+
                "<QrySerialNo>" + EscapeXml(info.QrySerialNo) +"</QrySerialNo>"+
                "<QryOrderNum>" + EscapeXml(info.QryOrderNum) +"</QryOrderNum>"+
                "<BeginDate></BeginDate>"+
                "<EndDate></EndDate>"+
                "<BeginTime></BeginTime>"+
                "<EndTime></EndTime>"+
                "<ResultType></ResultType>"+
                "<NextTag></NextTag>"+
                "<ReqReserved1></ReqReserved1>"+
                "<ReqReserved2></ReqReserved2>"+
                "</in>"+
                "</eb>"+
                "</CMS>";
            return Xmlstring;
        }

        /// <summary>
        /// Convert.ToString turns null into an empty string and other values into their
        /// current-culture text. SecurityElement.Escape then replaces &lt;, &gt;, &amp;, " and '
        /// with entities, so "A&amp;B" becomes "A&amp;amp;B".
        /// </summary>
        private static string EscapeXml(object value)
        {
            return SecurityElement.Escape(Convert.ToString(value));
        }

        #endregion
        #region 传入报文读取方法
        /// <summary>
        /// A recursive pre-order walk: each node's Name is matched exactly against the cases using
        /// its InnerText, then every child is visited. Container elements and #text nodes therefore
        /// fall into default, and a later node with the same name overwrites an earlier one.
        /// </summary>
        private void BuildSchInfo(ref CallBackInfo call,XmlNode Node)
        {
            string name=Node.Name;
            string value=Node.InnerText;
            switch(name)
            {
                case "OrderNum":
                    call.OrderNumber=value;
                    break;
                case "OrderAmt":
                    call.OrderAmount=base.GetInt(value);
                    break;
                case "SerialNo":
                    call.Qid=value;
                    break;
                case "TranDate":
                    // TranDate must be yyyyMMdd. It replaces only the date part and keeps the time
                    // of day already in RespTime, so TranDate and TranTime may arrive in either
                    // order. A value shorter than 8 characters throws ArgumentOutOfRangeException.
                    call.RespTime = new DateTime(Convert.ToInt32(value.Substring(0, 4)), Convert.ToInt32(value.Substring(4,2)),Convert.ToInt32(value.Substring(6,2)),call.RespTime.Hour,call.RespTime.Minute,call.RespTime.Second,call.RespTime.Millisecond);
                    break;
                case "TranTime":
                    // Only a 9-character value is used: 130509123 becomes 13:05:09.123. Any other
                    // length leaves RespTime unchanged.
                    if (value.Length == 9)
                        call.RespTime = new DateTime(call.RespTime.Year, call.RespTime.Month, call.RespTime.Day, Convert.ToInt32(value.Substring(0, 2)),Convert.ToInt32(value.Substring(2,2)), Convert.ToInt32(value.Substring(4,2)),Convert.ToInt32(value.Substring(6)));
                    break;
                case "Result":
                    // "99" is treated the same as "3" (Wait), and any unlisted code, including
                    // empty, becomes Fail.
                    switch(value)
                    {
                        case "1":
                            call.Type=SuccessType.Success;
                            break;
                        case "2":
                            call.Type=SuccessType.Fail;
                            break;
                        case "3":
                            call.Type=SuccessType.Wait;
                            break;
                        case "99":
                            call.Type=SuccessType.Wait;
                            break;
                        default:
                            call.Type=SuccessType.Fail;
                            break;
                    }
                    break;
                // RetMsg forces Type to Error. Because nodes are applied in document order,
                // whichever of Result and RetMsg comes later decides the final Type.
                case "RetMsg":
                    call.Msg = value;
                    call.Type=SuccessType.Error;
                    break;
                default:
                    break;
            }
            if(Node.HasChildNodes)
            {
                foreach(XmlNode CNode in Node.ChildNodes)
                {
                    BuildSchInfo(ref call,CNode);
                }
            }
        }


        /// <summary>
        /// The same pre-order walk as BuildSchInfo, but it reads notification field names, which
        /// are matched case-sensitively.
        /// </summary>
        private void BuildInfo(ref CallBackInfo call, XmlNode Node)
        {
            string name = Node.Name;
            string value = Node.InnerText;
            switch (name)
            {
                case "comment":
                    call.Msg = value;
                    break;
                case "amount":
                    call.OrderAmount = GetInt(value);
                    break;
                case "curType":
                    // Only "001" maps to RMB; every other code, including an empty one, becomes
                    // USD.
                    call.OrderCurrency = (value=="001"?CurrencyType.RMB:CurrencyType.USD);
                    break;
                case "orderid":
                    // The order id is kept exactly as the bank returns it.
                    call.OrderNumber = value;
                    break;
                case "TranBatchNo":
                    call.Qid=value;
                    break;
                case "notifyDate":
                    // The value must match yyyyMMddHHmmss exactly (14 digits), or a
                    // FormatException is thrown; the null provider means the current culture is
                    // used.
                    call.RespTime = DateTime.ParseExact(value, "yyyyMMddHHmmss", null);
                    break;
                case "tranStat":
                    // An unlisted tranStat leaves Type as it was.
                    switch (value)
                    {
                        case "1":
                            call.Type = SuccessType.Success;
                            break;
                        case "2":
                            call.Type = SuccessType.Fail;
                            break;
                        case "3":
                            call.Type = SuccessType.Wait;
                            break;
                        default:
                            break;
                    }
                    break;
            }
            if (Node.HasChildNodes)
            {
                foreach (XmlNode CNode in Node.ChildNodes)
                {
                    BuildInfo(ref call, CNode);
                }
            }

        }

        private void BuildInfo(ref string sign, XmlNode Node)
        {
            string name = Node.Name;
            string value = Node.InnerText;

            // ToLower makes the match ignore case, so "Sign" and "SIGN" also count.
            if (name.ToLower()=="sign")
                sign = value;
            else
            {
                if (Node.HasChildNodes)
                {
                    foreach (XmlNode CNode in Node.ChildNodes)
                    {
                        BuildInfo(ref sign, CNode);
                    }
                }
            }
        }

        #endregion
        #region 辅助方法
        /// <summary>
        /// 获取工行传输数据
        /// </summary>
        /// <param name="TransDataBase"></param>
        /// <param name="interfacename"></param>
        /// <returns></returns>
        private string GetBW(string TransDataBase,string interfacename)
        {
            // Each call creates and initialises a fresh B2CUtilClass from baseinfo. Init, signing
            // and certificate retrieval each throw an Exception on failure, so the method returns
            // either a complete page or nothing.
            B2CUtilClass B2C = new B2CUtilClass();
            //用公钥加密的私钥证书存放路径
            string CertFN = baseinfo.CertFN;
            //用公钥加密的私钥证书密码
            string CertFNM = baseinfo.CertFNM;
            //用私钥证书存放路径
            string KeyFN = baseinfo.KeyFN;
            //用私钥证书密码
            string Key = baseinfo.Key;
            //初始证书
            int Ret = B2C.init(CertFN, CertFNM, KeyFN, Key);
            if (Ret != 0)
            {
                throw (new Exception("初始化失败！错误代码：" + Ret.ToString()));
            }

            // tranData is the XML encoded in the system default code page and then Base64. The
            // signature is computed over the raw text with that code page's byte length, the same
            // convention CheckSign uses for notifications.
            string TransData = System.Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(TransDataBase));
            //签名
            string sign = B2C.signC(TransDataBase, System.Text.Encoding.Default.GetBytes(TransDataBase).Length);
            // An empty signature is treated as failure, and getRC supplies the code for the
            // message.
            if (string.IsNullOrEmpty(sign))
            {
                throw (new Exception("签名失败！错误原因：" + B2C.getRC().ToString()));
            }
            //获取证书
            string merCert = B2C.getCert(1);

            // An empty certificate string also counts as failure.
            if (string.IsNullOrEmpty(merCert))
            {
                throw (new Exception("获取商户证书失败，错误原因：" + B2C.getRC().ToString()));
            }

            // The page posts itself: body onload submits form icbcpaysubmit to baseinfo.PayUri
            // with five hidden fields, and its submit button is hidden.
            StringBuilder Post = new StringBuilder();
            Post.Append(@"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"">");
            Post.Append(@"<html xmlns=""http://www.w3.org/1999/xhtml"">");
            Post.Append(@"<head id=""Head1""  runat=""server"">");
            Post.Append(@"<meta http-equiv=""Content-Type"" content=""text/html; charset=GBK"" />");
            Post.Append(@"<title>工商银行付款</title>");
            Post.Append(@"</head>");
            Post.Append(@"<body onload=""javascript:document.getElementById('icbcpaysubmit').submit();"">");
            Post.Append(@"<form id='icbcpaysubmit'  name=""form1""  runat=""server"" action='" + this.baseinfo.PayUri + @"' method='post'>");
            Post.Append(@"<INPUT NAME=""interfaceName"" TYPE=""hidden"" value=""" + interfacename + @""">");
            Post.Append(@"<INPUT NAME=""interfaceVersion"" TYPE=""hidden"" value=""1.0.0.11"">");
            // Base64 text contains only letters, digits, +, / and =, so it fits inside the
            // double-quoted attribute without escaping.
            Post.Append(@"<INPUT NAME=""tranData"" TYPE=""hidden"" value=""" + TransData + @""">");
            Post.Append(@"<INPUT NAME=""merSignMsg"" TYPE=""hidden"" value=""" + sign + @""">");
            Post.Append(@"<INPUT NAME=""merCert"" TYPE=""hidden"" value=""" + merCert + @""">");
            Post.Append(@"<input type='submit' style="" display:none"" ></form>");
            Post.Append(@"</body>");
            Post.Append(@"</html>");
            return Post.ToString();
        }
        /// <summary>
        /// Used for the refund and query replies, each time with BaseEncoding. Invalid Base64
        /// throws FormatException, and the decoded bytes are read in the given encoding.
        /// </summary>
        public static string DecodeBase64(System.Text.Encoding encode, string result)
        {
            byte[] bytes = Convert.FromBase64String(result);
            return encode.GetString(bytes);
        }
        #endregion
    }
}
