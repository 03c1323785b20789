/*
 * Runs UnionPay transactions through the UPOPSDK services. The constructor turns a UnionBaseInfo
 * into an SDK configuration and loads it. Each operation then builds a per-request dictionary,
 * mostly through union_LoadPayInfo, and adds a transType. It sends the dictionary with
 * FrontPaySrv, BackPaySrv or QuerySrv and maps the response fields into a CallBackInfo. Response
 * code "00" marks success for back-end pay, refund and cancel, while Union_Sch branches on the
 * queryResult field, and Union_GetPost parses a posted request body into the same CallBackInfo
 * shape.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UPOPSDK;
using UPOPSDK.Util;
using System.IO;
using System.Web;
using System.Globalization;

namespace PaymentLib.Union
{
    /// <summary>
    /// 银联支付
    /// </summary>
    public class UnionPay : PayBase
    {
        private UnionBaseInfo baseinfo;

        /// <summary>
        ///  银联接口初始化
        /// </summary>
        public UnionPay(UnionBaseInfo info)
            : base()
        {
            this.baseinfo = info;
            UPOPSrv.ConfigInf configinf = new UPOPSrv.ConfigInf();
            StrDictSerializable strDictSerializable = new UPOPSDK.Util.StrDictSerializable();
            // Version is read through its getter, so an empty setting arrives here already
            // defaulted to "1.0.0".
            strDictSerializable["version"] = baseinfo.Version;
            strDictSerializable["charset"] = baseinfo.Charset;
            strDictSerializable["merId"] = baseinfo.MerId;
            strDictSerializable["acqCode"] = baseinfo.Acqcode;
            strDictSerializable["merCode"] = baseinfo.MerCode;
            strDictSerializable["merAbbr"] = baseinfo.Mername;

            configinf.backPayURL = baseinfo.BackPayURL;
            configinf.frontPayURL = baseinfo.FrontPayURL;
            configinf.queryURL = baseinfo.QueryURL;
            configinf.securityKey = baseinfo.SecurityKey;
            configinf.signMethod = baseinfo.SignMethod;
            // payParamsPredef carries the six merchant-level values. The string arrays that follow
            // name the payment fields, the payment fields that must be non-empty, the query
            // fields, and the merReserved fields; the merReserved list includes cardNumber,
            // cardCvn2 and cardExpire, which Union_PayBack adds.
            configinf.payParamsPredef = strDictSerializable;
            //支付接口的参数列表
            configinf.payParams = new string[] {
           "version",         "charset",          "transType",        "origQid",        "merId",           		   "merAbbr",           "acqCode",          "merCode",           "commodityUrl",		   "commodityName",
           "commodityUnitPrice",        "commodityQuantity",          "commodityDiscount",       "transferFee",        "orderNumber",  		   "orderAmount",              "orderCurrency",    "orderTime",          "customerIp",
           "customerName",          "defaultPayType",          "defaultBankNumber",      	   "transTimeout",           "frontEndUrl",  		   "backEndUrl",               "merReserved"
           };
            //不可以为空的参数列表
            configinf.payParamsNotEmpty = new string[] {  "version",
                "charset",    "transType",  "merId",  "merAbbr",
                "orderNumber",    "orderAmount",                      "orderCurrency",     "orderTime",
                "customerIp",     "frontEndUrl",    "backEndUrl"};
            //查询参数列表
            configinf.queryParams = new string[] { "version",         "charset",          "transType",        "merId",    "orderNumber",                        "orderTime",    "merReserved" };
            //merReservedString
            configinf.merReservedParams = new string[] {"cardNumber",           "pan",           "cardPasswd",         "password",           "credentialType",                     "idType",             "cardCvn2",           "cvn",
														"cardExpire",           "expire",           "credentialNumber",         "idNo",           "credentialName",                      "name",          "phoneNumber",      "mobile",
														"merAbstract",          "orderTimeoutDate",           "origOrderNumber",        "origOrderTime" };
            // Called on each construction with this instance's settings; the request services
            // created below receive only their per-request dictionary.
            UPOPSrv.LoadConf(configinf);
        }


        /// <summary>
        /// 支付跳转
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public string Union_PayFront(UnionPayInfo info)
        {
            // Starts from the shared order fields and adds the pay transType and a timeout; unlike
            // Union_PayBack, no card fields are added.
            Dictionary<string, string> union_Dic = union_LoadPayInfo(info);
            union_Dic["transType"] = Union_transType.Pay;
            // The timeout goes out in whole milliseconds: a 30-minute TimeSpan gives "1800000",
            // and the int cast drops any fraction of a millisecond.
            union_Dic["transTimeout"] = ((int)info.TimeOut.TotalMilliseconds).ToString();
            // Returns the HTML string produced by the SDK; no gateway response is parsed on this
            // path.
            return new FrontPaySrv(union_Dic).CreateHtml();
        }

        /// <summary>
        /// 后台支付
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public CallBackInfo Union_PayBack(UnionPayInfo info)
        {
            Dictionary<string, string> union_Dic = union_LoadPayInfo(info);
            union_Dic["transType"] = Union_transType.Pay;
            // Card number, CVN2 and expiry are added only on this path. Null values are passed
            // through as they are, since union_LoadPayInfo does not handle these fields.
            union_Dic["cardNumber"] = info.CardNumber;
            union_Dic["cardCvn2"] = info.CardCvn2;
            union_Dic["cardExpire"] = info.CardExpire;
            // Request returns the parsed gateway response directly, so this call blocks until it
            // arrives.
            SrvResponse result = new BackPaySrv(union_Dic).Request();
            CallBackInfo cb = new CallBackInfo();
            string responseCode = result.ResponseCode;
            // Preset to Success and overwritten below; only respCode "00" leaves it as Success.
            cb.Type = SuccessType.Success;
            // A missing cupReserved or qid becomes an empty string rather than null, and both are
            // filled whatever the response code.
            cb.CupReserved = result.HasField("cupReserved") ? result.Fields["cupReserved"] : "";
            cb.Qid = result.HasField("qid") ? result.Fields["qid"] : "";
            if (responseCode == "00")
            {
                cb.Type = SuccessType.Success;
            }
            else
            {
                string respMsg = result.HasField("respMsg") ? result.Fields["respMsg"] : "";
                // For respCode C and respMsg M, the text is "银联: [C] : M " with a trailing space;
                // an absent respMsg leaves nothing after the colon.
                cb.Msg = string.Format("银联: [{0}] : {1} ", result.Fields["respCode"], respMsg);
                cb.Type = SuccessType.Error;
            }
            return cb;
        }

        /// <summary>
        /// 当天的交易才能退款
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public CallBackInfo Union_Refund(UnionPayInfo info)
        {
            Dictionary<string, string> union_Dic = union_LoadPayInfo(info);
            union_Dic["transType"] = Union_transType.Refund;
            // A refund sends only union_LoadPayInfo's fields plus the refund transType, with no
            // card or timeout fields.
            SrvResponse result = new BackPaySrv(union_Dic).Request();
            CallBackInfo cb = new CallBackInfo();
            string responseCode = result.ResponseCode;
            cb.Type = SuccessType.Success;
            cb.CupReserved = result.HasField("cupReserved") ? result.Fields["cupReserved"] : "";
            cb.Qid = result.HasField("qid") ? result.Fields["qid"] : "";
            // respTime must be exactly yyyyMMddHHmmss, 14 digits, or ParseExact throws
            // FormatException. When the field is absent, RespTime keeps its default.
            if (result.HasField("respTime")) cb.RespTime = DateTime.ParseExact(result.Fields["respTime"], "yyyyMMddHHmmss", CultureInfo.CurrentCulture);
            // Parsed as Int32, so a value containing a decimal point throws FormatException; an
            // absent field gives 0.
            cb.OrderAmount = result.HasField("orderAmount") ? Convert.ToInt32(result.Fields["orderAmount"]) : 0;
            // Only code 156 maps to CurrencyType.人民. Any other code, or a missing field, maps to
            // CurrencyType.美元.
            cb.OrderCurrency = (result.HasField("orderCurrency") && result.Fields["orderCurrency"] == "156" ? CurrencyType.人民 : CurrencyType.美元);
            cb.OrderNumber = result.HasField("orderNumber") ? result.Fields["orderNumber"] : "";

            // The fields above are filled before this check, so an error result still carries
            // whatever qid, amount and order number the gateway returned.
            if (responseCode == "00")
            {
                cb.Type = SuccessType.Success;
            }
            else
            {
                string respMsg = result.HasField("respMsg") ? result.Fields["respMsg"] : "";
                cb.Msg = string.Format("银联: [{0}] : {1} ", result.Fields["respCode"], respMsg);
                cb.Type = SuccessType.Error;
            }
            return cb;
        }


        /// <summary>
        /// 当天的交易才能退款
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public CallBackInfo Union_PayCancel(UnionPayInfo info)
        {
            Dictionary<string, string> union_Dic = union_LoadPayInfo(info);
            union_Dic["transType"] = Union_transType.PayCancel;
            SrvResponse result = new BackPaySrv(union_Dic).Request();
            CallBackInfo cb = new CallBackInfo();
            // Unlike Union_Refund, response fields are copied only when the code is "00", and each
            // is read without HasField. A success response missing any of them therefore throws
            // KeyNotFoundException, while a failed cancel returns only Type and Msg.
            if (result.ResponseCode == "00")
            {
                cb.Type = SuccessType.Success;
                cb.CupReserved = result.Fields["cupReserved"];
                cb.Qid = result.Fields["qid"];
                cb.RespTime = DateTime.ParseExact(result.Fields["respTime"], "yyyyMMddHHmmss", CultureInfo.CurrentCulture);
                cb.OrderAmount = Convert.ToInt32(result.Fields["orderAmount"]);
                cb.OrderCurrency = (result.Fields["orderCurrency"] == "156" ? CurrencyType.人民 : CurrencyType.美元);
                cb.OrderNumber = result.Fields["orderNumber"];
            }
            else
            {
                string respMsg = result.HasField("respMsg") ? result.Fields["respMsg"] : "";
                cb.Msg = string.Format("银联: [{0}] : {1} ", result.Fields["respCode"], respMsg);
                cb.Type = SuccessType.Error;
            }
            return cb;
        }

        /// <summary>
        /// 银联查询
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public CallBackInfo Union_Sch(UnionSchInfo info)
        {
            // The query dictionary carries only these four request-specific fields. The order time
            // uses the same yyyyMMddHHmmss format that union_LoadPayInfo uses for orderTime.
            SrvResponse queryResult = new QuerySrv((new Dictionary<string, string>()
            { { "orderNumber", info.OrderNumber },
          { "transType", info.TransType },
          { "orderTime", info.OrderTime.ToString("yyyyMMddHHmmss") },
          { "merReserved", info.MerReserved } })).Request();
            CallBackInfo cb = new CallBackInfo();
            // A missing queryResult becomes "", which matches no state below and falls through to
            // the Error branch.
            string queryState = queryResult.HasField("queryResult") ? queryResult.Fields["queryResult"] : "";
            cb.Type = SuccessType.Success;
            cb.CupReserved = queryResult.HasField("cupReserved") ? queryResult.Fields["cupReserved"] : "";
            cb.Qid = queryResult.HasField("qid") ? queryResult.Fields["qid"] : "";
            // OrderNumber is copied from the request, not from the response.
            cb.OrderNumber = info.OrderNumber;
            /*
            0 – 成功 查询交易成功。（原交易成功的结果）
            1 – 失败 查询原交易失败。（原交易失败的结果）
            2 – 等待 原交易已网关成功接收，正在处理中，需要稍后再次查询。
            cupRservedString里返回实际支付状态
            3 – 无查询对象 无查询对象
             */
            if (queryState == "0")
            {
                cb.Type = SuccessType.Success;
                // On state 0 the amount is extracted from the cupReserved text by getje rather
                // than read from an orderAmount field. cupReserved and respTime must both be
                // present, since they are read without HasField.
                cb.OrderAmount = getje(queryResult.Fields["cupReserved"]);
                cb.RespTime = DateTime.ParseExact(queryResult.Fields["respTime"], "yyyyMMddHHmmss", CultureInfo.CurrentCulture);
            }
            else if (queryState == "1")
            {
                cb.Type = SuccessType.Fail;
            }
            else if (queryState == "2")
            {
                cb.Type = SuccessType.Wait;
            }
            else if (queryState == "3")
            {
                cb.Type = SuccessType.NotFound;
            }
            else
            {
                // Any state other than 0–3, including an empty one, is reported as Error using the
                // gateway's respCode and respMsg.
                string respMsg = queryResult.HasField("respMsg") ? queryResult.Fields["respMsg"] : "";
                cb.Msg = string.Format("银联: [{0}] : {1} ", queryResult.Fields["respCode"], respMsg);
                cb.Type = SuccessType.Error;
            }
            return cb;
        }

        /// <summary>
        /// Returns the number that follows "orderAmount=" and is directly followed by "&amp;"; for
        /// "a=1&amp;orderAmount=1000&amp;b=2" it returns 1000. No match, more than one match, or an
        /// amount at the very end with no trailing "&amp;" all give 0. A match such as "10.00"
        /// makes Convert.ToInt32 throw FormatException.
        /// </summary>
        private int getje(string str)
        {
            string pattern = @"(?<=orderAmount=)[\d\.]+(?=&)";
            MatchCollection matchs = Regex.Matches(str, pattern);
            if (matchs != null && matchs.Count == 1)
            {
                return Convert.ToInt32(matchs[0].Value);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 商场系统处理银联回传的表单结果
        /// </summary>
        public CallBackInfo Union_GetPost(HttpContext context)
        {
            // The whole body is read with the base class's BaseEncoding and URL-unescaped as a
            // single string before SrvResponse parses it into fields.
            StreamReader reader = new StreamReader(context.Request.InputStream, BaseEncoding);

            SrvResponse frontRev = new SrvResponse(Uri.UnescapeDataString(reader.ReadToEnd()));
            CallBackInfo cb = new CallBackInfo();
            Dictionary<string, string> fields = frontRev.Fields;
            cb.Msg = frontRev.HasField("respMsg") ? fields["respMsg"] : "";
            cb.OrderAmount = frontRev.HasField("orderAmount") ? Convert.ToInt32(fields["orderAmount"]) : 0;
            cb.OrderCurrency = (frontRev.HasField("orderCurrency") && fields["orderCurrency"] == "156" ? CurrencyType.人民 : CurrencyType.美元);
            cb.OrderNumber = frontRev.HasField("orderNumber") ? fields["orderNumber"] : "";
            cb.Qid = frontRev.HasField("qid") ? fields["qid"] : "";
            if (frontRev.HasField("respTime")) cb.RespTime = DateTime.ParseExact(fields["respTime"], "yyyyMMddHHmmss", CultureInfo.CurrentCulture);
            // Unlike the other methods, a non-"00" code maps to Fail rather than Error. Msg is
            // taken from respMsg on success as well.
            cb.Type = (frontRev.ResponseCode == "00" ? SuccessType.Success : SuccessType.Fail);
            return cb;
        }
        /// <summary>
        /// 载入银联支付参数
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private Dictionary<string, string> union_LoadPayInfo(UnionPayInfo info)
        {
            // Builds the fields shared by pay, refund and cancel requests. Null strings become "",
            // except OrigQid, which passes through as given. Decimals use ToString, which keeps
            // their scale, so 100m is sent as "100" and 100.00m as "100.00". orderCurrency is
            // "156" only for CurrencyType.人民 and empty otherwise. orderTime is formatted as
            // yyyyMMddHHmmss.
            return new Dictionary<string, string>(){
					 {"origQid",info.OrigQid},
          { "commodityUrl", info.SPuri==null ? "":info.SPuri},
          { "commodityName", info.SPname==null ? "":info.SPname },
          { "commodityUnitPrice",info.SPDJ.ToString() },
          { "commodityQuantity", info.SPSL.ToString()  },
          { "orderNumber", info.OrderNumber == null ? "":info.OrderNumber},
          { "orderAmount", info.OrderAmount.ToString() },
          { "orderCurrency", info.CurrencyType == CurrencyType.人民 ? "156" : ""},
          { "orderTime",info.OrderTime.ToString("yyyyMMddHHmmss") },
          { "customerIp",info.Ip==null ? "":info.Ip},
          { "frontEndUrl", info.FrontEndUrl==null ? "" :info.FrontEndUrl },
          { "backEndUrl", info.BackEndUrl ==null ? "" :info.BackEndUrl}};
        }
    }
}
