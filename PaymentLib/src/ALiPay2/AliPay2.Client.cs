/*
 * Wraps the Alipay open-platform SDK for one merchant: creating WAP or app payment orders, reading
 * and verifying payment or refund notifications, querying a trade, refunding, and querying a
 * refund. Each public method builds a new DefaultAopClient from the AliBaseInfo kept by the
 * constructor, fills an SDK model, runs it, and maps the reply into a CallBackInfo whose amounts
 * are in fen, the yuan value times 100. Notifications are collected by
 * GetRequestNameValueCollection and signature-checked before any field is read. Refund and refund
 * query parse the raw JSON Body with Newtonsoft instead of the typed response, and turn request or
 * parse exceptions into Error results.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using Aop.Api;
using Aop.Api.Util;
using Aop.Api.Response;
using Aop.Api.Domain;
using Aop.Api.Request;
namespace PaymentLib.ALiPay2
{
    /// <summary>
    /// 支付宝退款信息
    /// </summary>
    public class AliRefundInfo {
        /// <summary>
        /// Public fields back the properties below, so a value set through either one is seen by
        /// both; Ali2_Refund reads _refundreason directly.
        /// </summary>
        public string _tradeno;
        public string _outtradeno;
        public string _outrequestno;
        public string _refundamount;
        public string _refundreason;
        public string _storeid;
        public string _terminalid;
        public string _operatorid;
        /// <summary>
        /// Every field starts null; callers set only what the chosen call needs.
        /// </summary>
        public AliRefundInfo() {
        }
        /// <summary>
        /// TradeNo and OutTradeNo are copied unchanged into both the refund model and the
        /// refund-query model.
        /// </summary>
        public string TradeNo { get { return _tradeno; } set { _tradeno = value; } }
        public string OutTradeNo { get { return _outtradeno; } set { _outtradeno = value; } }
        /// <summary>
        /// OutRequestNo goes into both calls as well, so a refund query that passes the number used
        /// for a refund asks about that refund.
        /// </summary>
        public string OutRequestNo { get { return _outrequestno; } set { _outrequestno = value; } }
        /// <summary>
        /// The amount string is passed through as is, so its format is the caller's job; unlike
        /// Ali2_Pay there is no F2 formatting here.
        /// </summary>
        public string RefundAmount { get { return _refundamount; } set { _refundamount = value; } }
        public string RefundReason { get { return _refundreason; } set { _refundreason = value; } }
        public string StoreId { get { return _storeid; } set { _storeid = value; } }
        public string TerminalId { get { return _terminalid; } set { _terminalid = value; } }
        public string OperatorId { get { return _operatorid; } set { _operatorid = value; } }
    }
    /// <summary>
    /// Each instance holds one merchant's settings in baseinfo; every call below reads the gateway,
    /// keys, charset, sign type and notify URL from it.
    /// </summary>
    public class ALiPay2 : PayBase
    {
        /// <summary>
        /// 传递的服务器端必须属性值
        /// </summary>
        private AliBaseInfo baseinfo;
          
        #region 构造函数
        /// <summary>
        /// Config is static, so every instance shares it. The clients built in this class read
        /// their settings from baseinfo, so each instance uses its own settings.
        /// </summary>
        public ALiPay2(AliBaseInfo info)
        {
            baseinfo = info;
            // Nothing in this class reads Config afterwards, and Config keeps whatever the last
            // constructed instance wrote, with format fixed to "json".
            Config.alipay_public_key = info.PublicKey;
            Config.app_id = info.Appid;
            Config.charset = info.Input_charset;
            Config.format = "json";
            Config.gatewayUrl = info.GateUri;
            Config.private_key = info.PrivateKey;
            Config.sign_type = info.Sign_type;
        }
        #endregion
        /// <summary>
        /// 支付宝支付请求  wap页面支付或手机app支付
        /// </summary>
        /// <param name="info"></param>
        public string Ali2_Pay(AliPayInfo info)
        {
            // A fresh client per call, built from baseinfo with JSON format and API version "1.0",
            // so no client state carries over between calls.
            IAopClient client = new DefaultAopClient(baseinfo.GateUri, baseinfo.Appid, baseinfo.PrivateKey, "json", "1.0", baseinfo.Sign_type, baseinfo.PublicKey, baseinfo.Input_charset, true);
            /**********************/
            // wap 手机网站支付接口2.0 , AlipayTradeWapPayRequest
            /**********************/
            // 封装请求支付信息
            string out_trade_no = info.Out_trade_no;
            //订单名称，必填
            string subject = info.Subject;
            //订单金额，单位元，保留两位小数
            string total_amount = info.Total_amount.ToString("F2");

            //商品描述，可空 帐单备注
            string body = info.Body;

            // 超时时间 可空
            TimeSpan timeout = info.Timeout_express;
            string timeoutExpress = "";
            // TimeSpan.MinValue or Zero stands for "not set" and falls back to one hour.
            if (timeout == TimeSpan.MinValue || timeout == TimeSpan.Zero)
            {
                timeoutExpress = "1h";
            }
            else
            {
                // TotalMinutes is truncated to whole minutes, so 90.5 minutes sends "90m" and
                // anything under one minute sends "0m".
                int minutes = (int)timeout.TotalMinutes;
                timeoutExpress = minutes.ToString() + "m";
                // From 60 minutes up, whole hours are sent in hours, e.g. 25 hours becomes
                // "25h"; other values such as 90 minutes stay in minutes.
                if ((int)timeout.TotalMinutes >= 60 && (int)timeout.TotalMinutes % 60 == 0)
                {
                    timeoutExpress = ((int)timeout.TotalMinutes / 60) + "h";
                }
            }
            string strresult;
            // The comparison is exact and case-sensitive; any other Trade_type, null included,
            // takes the app payment branch.
            if (baseinfo.Trade_type == "WAP")
            {
                #region wap 手机网站支付接口2.0 , AlipayTradeWapPayRequest
                // The same Notify_url is used as the quit URL, the return URL and the notify URL.
                string strNotifyuri = baseinfo.Notify_url;
                AlipayTradeWapPayModel model = new AlipayTradeWapPayModel();
                model.Body = body;
                model.Subject = subject;
                model.TotalAmount = total_amount;
                model.OutTradeNo = out_trade_no;
                model.ProductCode = info.Product_code;
                model.QuitUrl = strNotifyuri;
                model.TimeoutExpress = timeoutExpress;
                model.StoreId = info.Store_id;
                AlipayTradeWapPayRequest request = new AlipayTradeWapPayRequest();
                request.SetReturnUrl(strNotifyuri);
                request.SetNotifyUrl(strNotifyuri);
                request.SetBizModel(model);
                try
                {
                    // pageExecute with "post" prepares the page request; its Body is returned
                    // unchanged.
                    AlipayTradeWapPayResponse response = client.pageExecute(request, null, "post");
                    strresult = response.Body;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                #endregion
            }
            else {
                #region 手机app 支付接口2.0 , AlipayTradeAppPayRequest
                AlipayTradeAppPayModel model = new AlipayTradeAppPayModel();
                model.Body = body;
                model.Subject = subject;
                model.TotalAmount = total_amount;
                model.OutTradeNo = out_trade_no;
                model.ProductCode = info.Product_code;
                model.TimeoutExpress = timeoutExpress;
                model.StoreId = info.Store_id;
                AlipayTradeAppPayRequest request = new AlipayTradeAppPayRequest();
                request.SetReturnUrl(baseinfo.Notify_url);
                request.SetNotifyUrl(baseinfo.Notify_url);
                request.SetBizModel(model);
                try
                {
                    // SdkExecute signs the order parameters without contacting the gateway; Body
                    // holds the resulting order string, which is what this method returns.
                    AlipayTradeAppPayResponse response = client.SdkExecute(request);
                    strresult = response.Body;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                #endregion
            }
            return strresult;
        }
        /// <summary>
        /// 支付宝后台通知返回参数
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public CallBackInfo Ali2_GetPost(HttpContext context)
        {
            CallBackInfo cbi = new CallBackInfo();
            Dictionary<string, string> sortedParams = new Dictionary<string, string>();
            bool isGetRequest = false;
            // Only a GET, in any letter case, reads the query string; every other verb reads the
            // form, and the same choice is made for each field read below.
            if (context.Request.RequestType.ToLower() == "get")
            {
                isGetRequest = true;
            }
            sortedParams = GetRequestNameValueCollection(context, isGetRequest);
            // An empty collection becomes an Error result with the "没有报文" message, and nothing is
            // written to the response.
            if (sortedParams.Count > 0)
            {
                //通知校验ID
                string notify_id = isGetRequest ? context.Request.QueryString["notify_id"] : context.Request.Form["notify_id"];

                //计算得出通知验证结果
                bool verifyResult = AlipaySignature.RSACheckV1(sortedParams, baseinfo.PublicKey, baseinfo.Input_charset, baseinfo.Sign_type, true);

                if (verifyResult)
                {
                    //验证成功
                    string notify_type = isGetRequest ? context.Request.QueryString["notify_type"] : context.Request.Form["notify_type"];
                    // Only this branch writes "success" to the response; a refund notification
                    // writes nothing here, and any other notify_type leaves cbi as constructed.
                    if (notify_type == "trade_status_sync")//支付完成通知
                    {
                        DateTime rtime = new DateTime();
                        // When notify_time does not parse, RespTime keeps its value from
                        // construction.
                        if (DateTime.TryParse(isGetRequest ? context.Request.QueryString["notify_time"] : context.Request.Form["notify_time"], out rtime))
                        {
                            cbi.RespTime = rtime;
                        }
                        string trade_status = isGetRequest ? context.Request.QueryString["trade_status"] : context.Request.Form["trade_status"];
                        // TRADE_SUCCESS and TRADE_FINISHED count as paid; any other status, or
                        // none, gives Fail.
                        cbi.Type = trade_status == "TRADE_SUCCESS" || trade_status == "TRADE_FINISHED" ? SuccessType.Success : SuccessType.Fail;
                        cbi.OrderNumber = isGetRequest ? context.Request.QueryString["out_trade_no"] : context.Request.Form["out_trade_no"];
                        cbi.Qid = isGetRequest ? context.Request.QueryString["trade_no"] : context.Request.Form["trade_no"];
                        cbi.Msg = isGetRequest ? context.Request.QueryString["trade_status"] : context.Request.Form["trade_status"];
                        // Yuan become fen: "12.34" gives 1234; a missing total_amount converts to
                        // 0, and non-numeric text throws out of the method.
                        cbi.OrderAmount = Convert.ToInt32(Convert.ToDecimal(isGetRequest ? context.Request.QueryString["total_amount"] : context.Request.Form["total_amount"]) * 100);
                        //需要返回一个字符串 
                        context.Response.Write("success");
                    }
                    else if (notify_type == "batch_refund_notify")//退款完成通知
                    {
                        string successNum = isGetRequest ? context.Request.QueryString["success_num"] : context.Request.Form["success_num"];
                        // Success only when success_num is exactly "1"; the status check on the
                        // details below can still turn it into Fail.
                        cbi.Type = successNum == "1" ? SuccessType.Success : SuccessType.Fail;
                        DateTime rtime = new DateTime();
                        if (DateTime.TryParse(isGetRequest ? context.Request.QueryString["notify_time"] : context.Request.Form["notify_time"], out rtime))
                        {
                            cbi.RespTime = rtime;
                        }
                        cbi.RespTime = rtime;
                        cbi.OrderNumber = isGetRequest ? context.Request.QueryString["batch_no"] : context.Request.Form["batch_no"];
                        cbi.Msg = isGetRequest ? context.Request.QueryString["result_details"] : context.Request.Form["result_details"];
                        // result_details is split on '^': part 0 becomes Qid, part 1 is the amount
                        // in yuan and part 2 the status, e.g. "T1^1.50^SUCCESS" gives Qid "T1" and
                        // OrderAmount 150; fewer than three parts throws.
                        string[] detailParts = cbi.Msg.Split('^');
                        cbi.OrderAmount = Convert.ToInt32(Convert.ToDecimal(detailParts[1]) * 100);
                        cbi.Qid = detailParts[0];
                        // Longer batch numbers lose their first eight characters, e.g.
                        // "12345678ABC" becomes "ABC"; eight characters or fewer stay whole.
                        if (cbi.OrderNumber.Length > 8)
                        {
                            cbi.OrderNumber = cbi.OrderNumber.Substring(8);
                        }
                        // The status part is compared case-insensitively, and anything other than
                        // SUCCESS forces Fail even when success_num was "1".
                        if (detailParts[2].ToUpper() != "SUCCESS")
                        {
                            cbi.Type = SuccessType.Fail;
                        }
                    }
                }
                else
                {
                    //验证失败
                    cbi.Type = SuccessType.Error;
                    cbi.Msg = ErrorMsg.E1003(BankType.AliPay2);
                }
            }
            else
            {
                cbi.Type = SuccessType.Error;
                cbi.Msg = "支付宝:没有报文";
            }
            return cbi;
        }
        /// <summary>
        /// 支付宝订单查询
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public CallBackInfo Ali2_Sch(AliSchInfo info)
        {
            CallBackInfo cbi = new CallBackInfo();
            // The query uses the same per-call client setup as payment.
            IAopClient client = new DefaultAopClient(baseinfo.GateUri, baseinfo.Appid, baseinfo.PrivateKey, "json", "1.0", baseinfo.Sign_type, baseinfo.PublicKey, baseinfo.Input_charset, true);
            //商户订单号
            string out_trade_no = info.Out_trade_no;
            //交易订单号
            string trade_no = info.Trade_no;

            AlipayTradeQueryModel model = new AlipayTradeQueryModel();
            // Both numbers are sent as given, null included.
            model.OutTradeNo = out_trade_no;
            model.TradeNo = trade_no;

            AlipayTradeQueryRequest request = new AlipayTradeQueryRequest();
            request.SetBizModel(model);

            AlipayTradeQueryResponse response = null;
            string strresult = "";
            try
            {
                // The raw Body is logged before any check, so every reply is recorded.
                response = client.Execute(request);
                strresult = response.Body;
                log.Info("支付宝2查询返回", strresult);
                // Only codes "10000" and "40004" are examined further; any other code is an Error
                // with the E1003 message.
                if (response.Code == "40004" || response.Code == "10000")
                {
                    // Within those two codes, IsError separates a completed query from a business
                    // error.
                    if (!response.IsError)
                    {
                        // Only a paid or finished trade yields Success with Qid, amount in fen,
                        // order number and payment time; any other status is Fail with the status
                        // text as Msg.
                        if (response.TradeStatus == "TRADE_SUCCESS" || response.TradeStatus == "TRADE_FINISHED")
                        {
                            cbi.Type = SuccessType.Success;
                            cbi.Qid = response.TradeNo;
                            cbi.OrderAmount = Convert.ToInt32(Convert.ToDecimal(response.TotalAmount) * 100);
                            cbi.OrderNumber = response.OutTradeNo;
                            // A null SendPayDate converts to DateTime.MinValue; text that is not a
                            // date throws and leaves the method.
                            cbi.RespTime = Convert.ToDateTime(response.SendPayDate);
                        }
                        else
                        {
                            cbi.Type = SuccessType.Fail;
                            cbi.Msg = response.TradeStatus;
                        }
                    }
                    else
                    {
                        // A trade that does not exist is a Fail rather than an Error, with Msg
                        // such as "msg#ACQ.TRADE_NOT_EXIST#sub message"; every other business
                        // error is an Error.
                        if (response.SubCode == "ACQ.TRADE_NOT_EXIST")
                        {
                            cbi.Type = SuccessType.Fail;
                            cbi.Msg = response.Msg + "#" + response.SubCode + "#" + response.SubMsg;
                        }
                        else
                        {
                            cbi.Type = SuccessType.Error;
                            cbi.Msg = ErrorMsg.E1003(BankType.AliPay2);
                        }
                    }
                }
                else
                {
                    cbi.Type = SuccessType.Error;
                    cbi.Msg = ErrorMsg.E1003(BankType.AliPay2);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return cbi;
        }
        /// <summary>
        /// 支付宝退款申请
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public CallBackInfo Ali2_Refund(AliRefundInfo info)
        {
            CallBackInfo cbi = new CallBackInfo();
            // Set first so every return path, including the early error returns, reports AliPay2.
            cbi.BankType = BankType.AliPay2;
            string jsonresult = string.Empty;
            //的商户订单号和支付宝交易号不能同时为空。 trade_no、  out_trade_no如果同时存在优先取trade_no
            //需要退款的金额，该金额不能大于订单金额,必填
            //退款的原因说明
            //标识一次退款请求，同一笔交易多次退款需要保证唯一，如需部分退款，则此参数必传
            IAopClient client = new DefaultAopClient(baseinfo.GateUri, baseinfo.Appid, baseinfo.PrivateKey, "json", "1.0", baseinfo.Sign_type, baseinfo.PublicKey, baseinfo.Input_charset, true);
            AlipayTradeRefundModel model = new AlipayTradeRefundModel();
            model.TradeNo = info.TradeNo;
            model.OutTradeNo = info.OutTradeNo;
            model.OutRequestNo = info.OutRequestNo;
            model.RefundAmount = info.RefundAmount;
            // A null or empty reason is sent as "正常退货".
            model.RefundReason = string.IsNullOrEmpty(info._refundreason) ? "正常退货" : info._refundreason;
            model.StoreId = info.StoreId;
            model.TerminalId = info.TerminalId;
            // Store, terminal and operator IDs are passed through as given, null included.
            model.OperatorId = info.OperatorId;
            try
            {
                AlipayTradeRefundRequest request = new AlipayTradeRefundRequest();
                request.SetBizModel(model);
                AlipayTradeRefundResponse response = client.Execute(request);
                jsonresult = response.Body;
            }
            catch (Exception ex)
            {
                // A failed request, such as a network or signing exception, returns Error with the
                // E1005 message, "#退款请求异常#" and the exception text, before any parsing.
                cbi.Type = SuccessType.Error;
                cbi.Msg = ErrorMsg.E1005(BankType.AliPay2) + "#退款请求异常#" + ex.Message;
                return cbi;
            }

            try
            {
                // The raw Body is parsed as JSON and the reply is read from its top-level
                // "alipay_trade_refund_response" object; the typed response fields are not used.
                JObject returnInfo = JObject.Parse(jsonresult);
                //筛选"alipay_trade_refund_response"的内容
                JToken responseNode;
                bool found = returnInfo.TryGetValue("alipay_trade_refund_response", out responseNode);
                //判断alipay_trade_refund_response是否为空
                if (!found || responseNode == null)
                {
                    //退款失败，请联系客服
                    cbi.Type = SuccessType.Error;
                    // A missing or null node is an Error, and the raw body is logged for
                    // inspection.
                    cbi.Msg = ErrorMsg.E1005(BankType.AliPay2) + "#退款结果解析";
                    log.Error("Ali2_Refund_BackStr",jsonresult);
                    return cbi;
                }
                else
                {
                    //10000代表成功
                    string code = responseNode.Value<string>("code");
                    string msg = responseNode.Value<string>("msg");
                    string sub_code = responseNode.Value<string>("sub_code");
                    string sub_msg = responseNode.Value<string>("sub_msg");

                    // Only code "10000" counts as accepted; then trade_no, out_trade_no,
                    // refund_fee and gmt_refund_pay must all be present and refund_fee must parse
                    // as a decimal, otherwise the result is an Error and the body is logged.
                    if (code == "10000")
                    {
                        //支付宝交易号
                        string trade_no = string.Empty;
                        //创建订单报文里的商户订单号
                        string out_trade_no = string.Empty;
                        //退款总金额,该金额不含红包和集分宝的金额
                        string refund_fee = string.Empty;
                        decimal refundfee;
                        //交易退款时间
                        string gmt_refund_pay = string.Empty;

                        trade_no = responseNode.Value<string>("trade_no");//对应于标准对账文件的“源支付平台流水”项
                        out_trade_no = responseNode.Value<string>("out_trade_no");
                        refund_fee = responseNode.Value<string>("refund_fee");
                        gmt_refund_pay = responseNode.Value<string>("gmt_refund_pay");

                        if (string.IsNullOrEmpty(trade_no) || string.IsNullOrEmpty(out_trade_no) || string.IsNullOrEmpty(refund_fee) || string.IsNullOrEmpty(gmt_refund_pay) || !decimal.TryParse(refund_fee, out refundfee))
                        {
                            cbi.Type = SuccessType.Error;
                            cbi.Msg = "退款结果参数异常";
                            log.Error("Ali2_Refund_BackStr", jsonresult);
                        }
                        else
                        {
                            cbi.Type = SuccessType.Success;
                            cbi.Msg = "退款申请成功";
                            //元转换为分
                            cbi.OrderAmount = Convert.ToInt32((refundfee * 100).ToString("F0"));
                            // The currency is always set to RMB; the reply's currency is not read.
                            cbi.OrderCurrency = CurrencyType.RMB;
                            cbi.OrderNumber = out_trade_no;
                            cbi.Qid = trade_no;
                            DateTime rtime = DateTime.Now;
                            DateTime.TryParse(gmt_refund_pay, out rtime);
                            cbi.RespTime = rtime;
                        }
                    }
                    else
                    {
                        cbi.Type = SuccessType.Error;
                        // Any other code becomes an Error whose Msg carries sub_code and sub_msg.
                        cbi.Msg = string.Format("退款失败,代码{0},原因{1}",sub_code,sub_msg);
                        log.Error("Ali2_Refund_BackStr", jsonresult);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception while parsing, such as a Body that is not JSON or an amount too
                // large for int, gives an Error with the exception text, and the body is logged.
                cbi.Type = SuccessType.Error;
                cbi.Msg = ErrorMsg.E1005(BankType.AliPay2) + "#退款结果解析#" + ex.Message;
                log.Error("Ali2_Refund_BackStr", jsonresult);
            }
            return cbi;
        }
        /// <summary>
        /// 支付宝退款查询
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public CallBackInfo Ali2_SchRefund(AliRefundInfo info)
        {
            CallBackInfo cbi = new CallBackInfo();
            // Set first so every return path reports AliPay2.
            cbi.BankType = BankType.AliPay2;
            string jsonresult = string.Empty;
            //的商户订单号和支付宝交易号不能同时为空。 trade_no、  out_trade_no如果同时存在优先取trade_no
            //退款请求号，为发起退款时传入的请求号
            IAopClient client = new DefaultAopClient(baseinfo.GateUri, baseinfo.Appid, baseinfo.PrivateKey, "json", "1.0", baseinfo.Sign_type, baseinfo.PublicKey, baseinfo.Input_charset, true);

            AlipayTradeFastpayRefundQueryModel model = new AlipayTradeFastpayRefundQueryModel();
            model.TradeNo = info.TradeNo;
            model.OutTradeNo = info.OutTradeNo;
            // The query is keyed by the trade plus OutRequestNo, the number the refund was sent
            // with.
            model.OutRequestNo = info.OutRequestNo;

            try
            {
                AlipayTradeFastpayRefundQueryRequest request = new AlipayTradeFastpayRefundQueryRequest();
                request.SetBizModel(model);

                AlipayTradeFastpayRefundQueryResponse response = client.Execute(request);
                Console.WriteLine(response.Body);
                jsonresult = response.Body;
            }
            catch (Exception ex)
            {
                // Request exceptions return an Error with "#退款查询请求异常#" and the exception text
                // before any parsing.
                cbi.Type = SuccessType.Error;
                cbi.Msg = ErrorMsg.E1005(BankType.AliPay2) + "#退款查询请求异常#" + ex.Message;
                return cbi;
            }


            try
            {
                // Parsed the same way as in Ali2_Refund, but under the
                // "alipay_trade_fastpay_refund_query_response" node.
                JObject returnInfo = JObject.Parse(jsonresult);
                //筛选"alipay_trade_fastpay_refund_query_response"的内容
                JToken responseNode;
                bool found = returnInfo.TryGetValue("alipay_trade_fastpay_refund_query_response", out responseNode);
                //判断alipay_trade_fastpay_refund_query_response是否为空
                if (!found || responseNode == null)
                {
                    cbi.Type = SuccessType.Error;
                    cbi.Msg = ErrorMsg.E1005(BankType.AliPay2) + "#退款查询结果解析";
                    log.Error("Ali2_SchRefund_BackStr", jsonresult);
                    return cbi;
                }
                else
                {
                    //10000代表成功
                    string code = responseNode.Value<string>("code");
                    string msg = responseNode.Value<string>("msg");
                    string sub_code = responseNode.Value<string>("sub_code");
                    string sub_msg = responseNode.Value<string>("sub_msg");

                    if (code == "10000")
                    {
                        //支付宝交易号
                        string trade_no = string.Empty;
                        //创建订单报文里的商户订单号
                        string out_trade_no = string.Empty;
                        //本次退款请求的金额
                        string refund_amount = string.Empty;
                        //退款金额
                        decimal refundfee;

                        trade_no = responseNode.Value<string>("trade_no");//对应于标准对账文件的“源支付平台流水”项
                        out_trade_no = responseNode.Value<string>("out_trade_no");
                        refund_amount = responseNode.Value<string>("refund_amount");

                        // A "10000" reply still needs trade_no, out_trade_no and a refund_amount
                        // that parses as a decimal; otherwise it is an Error and the body is
                        // logged.
                        if (string.IsNullOrEmpty(trade_no) || string.IsNullOrEmpty(out_trade_no) || string.IsNullOrEmpty(refund_amount)  || !decimal.TryParse(refund_amount, out refundfee))
                        {
                            cbi.Type = SuccessType.Error;
                            cbi.Msg = "退款查询结果参数异常";
                            log.Error("Ali2_SchRefund_BackStr", jsonresult);
                        }
                        else
                        {
                            cbi.Type = SuccessType.Success;
                            //元转换为分
                            cbi.OrderAmount = Convert.ToInt32((refundfee * 100).ToString("F0"));
                            cbi.OrderCurrency = CurrencyType.RMB;
                            cbi.OrderNumber = out_trade_no;
                            cbi.Qid = trade_no;
                            // RespTime is the local time of this query, since no time field of the
                            // reply is read.
                            DateTime rtime = DateTime.Now;
                            cbi.RespTime = rtime;
                        }
                    }
                    else
                    {
                        // Any other code is an Error with sub_code and sub_msg, logged with the
                        // raw body.
                        cbi.Type = SuccessType.Error;
                        cbi.Msg = string.Format("退款失败,代码{0},原因{1}", sub_code, sub_msg);
                        log.Error("Ali2_SchRefund_BackStr", jsonresult);
                    }
                }
            }
            catch (Exception ex)
            {
                cbi.Type = SuccessType.Error;
                cbi.Msg = ErrorMsg.E1005(BankType.AliPay2) + "#退款查询结果解析#" + ex.Message;
                log.Error("Ali2_SchRefund_BackStr", jsonresult);
            }
            return cbi;
        }
        /// <summary>
        /// 支付宝通知请求后的处理
        /// </summary>
        /// <param name="successFlag"></param>
        /// <param name="rMsg"></param>
        public void NotifyAlipayProcessResult(bool successFlag, string rMsg)
        {

            Dictionary<string, string> sPara = new Dictionary<string, string>();
            // Writes "success" or "fail" to the current HTTP response, so it works only where
            // HttpContext.Current is set.
            string reply = successFlag ? "success" : "fail";
            HttpContext.Current.Response.Write(reply);
        }
        /// <summary>
        /// 支付宝获取通知信息
        /// </summary>
        /// <param name="context"></param>
        /// <param name="isGetRequest"></param>
        /// <returns></returns>
        private Dictionary<string, string> GetRequestNameValueCollection(HttpContext context, bool isGetRequest)
        {
            String[] requestItem = null;
            // Same source rule as in Ali2_GetPost: the query string for GET, the form otherwise.
            if (isGetRequest)
            {
                requestItem = context.Request.QueryString.AllKeys;
            }
            else
            {
                requestItem = context.Request.Form.AllKeys;
            }
            StringBuilder sName = new StringBuilder();
            Dictionary<string, string> sArray = new Dictionary<string, string>();
            // Each key is copied with its value; a key sent more than once reaches the dictionary
            // as one comma-joined value, since that is how the collection's indexer returns it.
            for (int i = 0; i < requestItem.Length; i++)
            {
                if (isGetRequest)
                {
                    sArray.Add(requestItem[i], context.Request.QueryString[requestItem[i]]);
                }
                else
                {
                    sArray.Add(requestItem[i], context.Request.Form[requestItem[i]]);
                }
                // sName is used only for the log line, e.g. a=1 and b=2 on a POST give
                // "POST#a=1&b=2&".
                sName.Append(requestItem[i] + "=" + sArray[requestItem[i]] + "&");
            }
            log.Info("支付宝返回数据", context.Request.RequestType + "#" + sName);
            return sArray;
        }
    }
}
