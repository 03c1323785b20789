/*
 * Connects a point-of-sale terminal to WeChat Pay's merchant APIs. It covers QR-code and auth-code
 * payment, order query, refund, reversal, a certificate check, statement download and OpenId
 * lookup. The instance methods only log and hand off to public static wrappers, and each wrapper
 * times one private Do method with a Stopwatch and logs the outcome. Most Do methods put the
 * request fields in a SortedDictionary, sign them with BuildRequest.BuildRequestPara_wx using the
 * shared static signing fields, and post through Core.Post. They parse the XML reply with
 * analyzeXML into a PosO2OResponse_wx and copy the result into an R_PosO2OPay. A return of 0 means
 * success and -1 failure; the auth-code sale can also return 1 when payment waits for the
 * customer's password.
 */
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using BuildRequest = PosProcLibrary.Utils.BuildRequest;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Xml;

namespace ThirdPartyInterface.Wechat
{
    /// <summary>
    /// Holds no instance state. The four instance methods log and delegate to static wrappers, and
    /// those wrappers share the private static signing and merchant fields below, so every caller
    /// in the process uses the same credentials. None of the instance methods reads its
    /// BasePrivoLixCFG argument.
    /// </summary>
    public class Wechat : BaseInterface
    {
        private const string appSale = "WXSale";//消费
        private const string appPreSale = "WXPreSale";//预消费
        private const string appQuery = "WXQuery";//查询
        private const string appRefund = "WXRefund";//退款
        private const string appCancel = "WXCancel";//撤销
        /// <summary>
        /// This string and the public strings after it are appSettings key names, not the values.
        /// The Do methods look them up in ConfigurationManager.AppSettings on each call, so a
        /// missing key yields null at the point where the value is used.
        /// </summary>
        public static string WX_URL_CheckCertificate = "WX_URL_CheckCertificate";
        /// <summary>
        /// Barcode renderer that the QR-code payment path passes to Core.MakeTwoDimentionCode
        /// unchanged. Because it is public and static, whatever instance the host assigns before a
        /// PreSale call renders the code_url image for every caller.
        /// </summary>
        public static System.DotNetBarcode BarCode;
        /// <summary>
        /// Key for the merchant number that the certificate check and the OpenId lookup send as
        /// mch_id instead of the shared mch_id field.
        /// </summary>
        public static string WX_MCHID_CheckCertificate = "WX_MCHID_CheckCertificate";
        /// <summary>
        /// Key for the endpoint address that DoPosPay_GetOpenId reads on each call.
        /// </summary>
        public static string WX_URL_GetOpenId = "WX_URL_GetOpenId";
        /// <summary>
        /// Key for the statement-download endpoint address that DoPosPay_DownBill reads on each
        /// call.
        /// </summary>
        public static string WX_URL_DownBill = "WX_URL_DownBill";
        /// <summary>
        /// Key whose setting DoPosPay_DownBill passes to ProcWXXML as the save type; when the
        /// setting is missing or empty, "0" is used.
        /// </summary>
        public static string WX_SAVE_TYPE = "WX_SAVEBILL_TYPE";


        /// <summary>
        /// Charset handed to every nonce generator and to BuildRequest.BuildRequestPara_wx.
        /// Together with sign_type and key it determines how each request is signed, so changing
        /// any of the three changes every signature this class sends.
        /// </summary>
        private static string input_charset = "";
        private static string sign_type = "";
        /// <summary>
        /// Public account ID sent as appid by every request except the certificate check, which
        /// signs only mch_id and nonce_str.
        /// </summary>
        private static string appId = "";
        /// <summary>
        /// Service-provider merchant number sent as mch_id by the payment, query, refund, reversal
        /// and statement requests. PreSale also passes it to Core.Post in the slot where the other
        /// calls pass certificateKey.
        /// </summary>
        private static string mch_id = "";
        /// <summary>
        /// Signing key passed to BuildRequestPara_wx for every request, including the two requests
        /// that send a different merchant number.
        /// </summary>
        private static string key = "";
        /// <summary>
        /// certificate and certificateKey are the last two string arguments to Core.Post in every
        /// call except PreSale, which passes mch_id and an empty string in those slots.
        /// </summary>
        private static string certificate = "";
        private static string certificateKey = "";
        /// <summary>
        /// Sent as op_user_id, and only by refunds.
        /// </summary>
        private static string op_user_id = "";
        /// <summary>
        /// Sent as goods_tag, and only by the auth-code sale.
        /// </summary>
        private static string goods_tag = "";
        /// <summary>
        /// Size argument passed with code_url to Core.MakeTwoDimentionCode when PreSale renders the
        /// QR image.
        /// </summary>
        private static int picWidthHeight = 100;




        /// <summary>
        /// 消费（二维码或条码自动识别）
        /// </summary>
        /// <param name="request"></param>
        /// <param name="basePrivoLix"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public int Consume(P_PosO2OPay request, BasePrivoLixCFG basePrivoLix, out R_PosO2OPay response)
        {
            int result = -1;
            string pro = "[微信消费]";
            LogHelper.Info(pro, "消费开始");
            // A null or empty BuyerCode means no customer code was scanned. The call then creates
            // a NATIVE order and returns a QR code for the customer to scan (PreSale). Otherwise
            // the scanned code is charged directly (Sale).
            if (request.BuyerCode == null || request.BuyerCode == "")
                result = PosPay_o2o_wx_PreSale(request, out response);//扫码
            else
                result = PosPay_o2o_wx_Sale(request, out response);//被扫
            // Only 0 is logged as success. The Sale path's pending result 1 and every -1 fall into
            // the failure branch, but the code itself is returned unchanged so the caller can tell
            // them apart.
            if (result == 0)
            {
                LogHelper.Info(pro, "消费成功" + response.returnMsg);
                return result;
            }
            else
            {
                LogHelper.Info(pro, "消费失败" + response.returnMsg);
                return result;
            }
        }
        /// <summary>
        /// 查询消费
        /// </summary>
        /// <param name="request"></param>
        /// <param name="basePrivoLix"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public int Query(P_PosO2OPay request, BasePrivoLixCFG basePrivoLix, out R_PosO2OPay response)
        {
            int result = -1;
            string pro = "[微信查询]";
            LogHelper.Info(pro, "查询开始");
            // The result passes straight through. A 0 here means WeChat answered the lookup;
            // whether the order is actually paid is in response.tradeState.
            result = PosPay_o2o_wx_Query(request, out response);
            if (result == 0)
            {
                LogHelper.Info(pro, "查询成功" + response.returnMsg);
                return result;
            }
            else
            {
                LogHelper.Info(pro, "查询失败" + response.returnMsg);
                return result;
            }
        }
        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="request"></param>
        /// <param name="basePrivoLix"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public int Refund(P_PosO2OPay request, BasePrivoLixCFG basePrivoLix, out R_PosO2OPay response)
        {
            int result = -1;
            string pro = "[微信退款]";
            LogHelper.Info(pro, "退款开始");
            // PosPay_o2o_wx_Refund reads OutTradeNo as the new refund number and OutTradeNo_Old
            // with TotalFee_Old as the original order, so the caller must fill both pairs.
            result = PosPay_o2o_wx_Refund(request, out response);
            if (result == 0)
            {
                LogHelper.Info(pro, "退款成功" + response.returnMsg);
                return result;
            }
            else
            {
                LogHelper.Info(pro, "退款失败" + response.returnMsg);
                return result;
            }
        }

        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="request"></param>
        /// <param name="basePrivoLix"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public int Cancel(P_PosO2OPay request, BasePrivoLixCFG basePrivoLix, out R_PosO2OPay response)
        {
            int result = -1;
            string pro = "[微信撤销]";
            LogHelper.Info(pro, "撤销开始");
            // The reversal identifies the payment by OutTradeNo and sub_mch_id only; no amount is
            // sent.
            result = PosPay_o2o_wx_Cancel(request, out response);
            if (result == 0)
            {
                LogHelper.Info(pro, "撤销成功" + response.returnMsg);
                return result;
            }
            else
            {
                LogHelper.Info(pro, "撤销失败" + response.returnMsg);
                return result;
            }
        }

        #region 微信主动扫方法

        /// <summary>
        /// 消费主访问的方法
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int PosPay_o2o_wx_PreSale(P_PosO2OPay request, out R_PosO2OPay response)
        {
            string pro = "[微信] <PreSale>";
            // The summary holds terminal, order number and amount. It is logged before the call,
            // so it appears even when the Do method fails at the account check.
            string input = "收款台[" + request.PosId + "] 外部订单[" + request.OutTradeNo + "] 金额[" + request.TotalFee + "]";
            LogHelper.Info(pro , "PosId:" + request.PosId + "input:" + input);

            // The Stopwatch wraps only the Do method. processTime therefore covers the account
            // check, signing, the HTTP round trip and XML parsing, but not the logging in this
            // wrapper.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int result = DoPosPay_o2o_wx_PreSale(request, out response);
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            string procBack = "";
            // DoPosPay_o2o_wx_PreSale sets returnMsg on every return path, including its catch, so
            // the value logged here always describes the outcome.
            procBack = response.returnMsg;
            LogHelper.Info(pro , "PosId:" + request.PosId +
                "processTime:" + processTime + "result:" + result + "procBack:" + procBack);
            return result;
        }
        /// <summary>
        /// 执行消费主访问的方法
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private static int DoPosPay_o2o_wx_PreSale(P_PosO2OPay request, out R_PosO2OPay response)
        {
            // rBytes is cleared before any work. On a failure return the response therefore
            // carries no image, and the caller can test rBytes for null.
            response = new R_PosO2OPay();
            response.rBytes = null;
            string url = "https://api.mch.weixin.qq.com/pay/unifiedorder";
            // A fresh nonce is produced per request, and it is one of the signed fields, so two
            // otherwise identical orders produce different signatures. This path uses
            // CommonUtils.getNoncestr; the other paths use Core.getNoncestr.
            string nonceStr = CommonUtils.getNoncestr(input_charset);
            string sSign = "";
            string log = "";
            string pro = "[微信] <PreSale>";
            bool blCheckFlag = false;
            string reqStr = "";
            // Account check: the shop's STOREID_CHECKCODE value is fetched and verified against
            // PosId, the upper-cased AppCode and OutTradeNo. A mismatch returns -1 before any
            // network traffic. AppCode must be non-null because ToUpper is called on it outside
            // the try block.
            reqStr = CommonUtils.GetReqStr(request.ShopId, O2OData.STOREID_CHECKCODE, false);
            blCheckFlag = CommonUtils.CheckCodeIsRight(request.PosId, request.AppCode.ToUpper(), request.OutTradeNo, reqStr);
            if (!blCheckFlag)
            {
                response.returnMsg = "微信:验证帐户失败";
                LogHelper.Info(pro ,"PosId:"+ request.PosId + "<4.0> 错误:" + response.returnMsg);
                return -1;
            }
            // The goods name comes from configuration and falls back to the fixed offline-goods
            // label when the setting is absent or empty. It is sent as the order body.
            string GoodName = System.Configuration.ConfigurationManager.AppSettings[O2OData.CONFIG_GoodName];
            if (string.IsNullOrEmpty(GoodName))
                GoodName = "线下商品";
            else if (GoodName.Equals(""))
                GoodName = "线下商品";
            // A missing version setting becomes an empty string, and the version field is then
            // left out of the request entirely.
            string sVersion = System.Configuration.ConfigurationManager.AppSettings[O2OData.CONFIG_WX_VERSION];
            if (string.IsNullOrEmpty(sVersion))
                sVersion = "";
            LogHelper.Info(pro , "PosId:" + request.PosId + pro + "<2.1.1.2>推送的商品名:" + GoodName + " 版本号[" + sVersion + "]");

            try
            {
                // SortedDictionary keeps the fields ordered by key before signing. Add throws
                // ArgumentException on a duplicate key, which the catch reports as -1, so each
                // field name may be added only once.
                SortedDictionary<string, string> sPara = new SortedDictionary<string, string>();
                sPara.Add("appid", appId);
                if (string.IsNullOrEmpty(GoodName))
                    sPara.Add("body", request.Desc);
                else if (GoodName.Equals(""))
                    sPara.Add("body", request.Desc);
                else
                    sPara.Add("body", GoodName);
                // The version field is added only when configured, so deployments with and without
                // the setting sign different field sets.
                if (!string.IsNullOrEmpty(sVersion)) sPara.Add("version", sVersion);
                // device_info carries the terminal ID, which lets replies and statement rows be
                // matched back to a terminal.
                sPara.Add("device_info", request.PosId);//终端设备号(收款台台号)
                sPara.Add("mch_id", mch_id);
                sPara.Add("nonce_str", nonceStr);
                sPara.Add("notify_url", Config.NotifyUrl);
                sPara.Add("out_trade_no", request.OutTradeNo);//请求号
                // product_id repeats OutTradeNo, so the order number is sent twice under different
                // field names.
                sPara.Add("product_id", request.OutTradeNo);//请求号
                // After the client IP, sub_mch_id is taken from request.Mch_Id when that is
                // non-null and non-empty, and otherwise from Config.Mch_id. Every request except
                // the certificate check uses this same fallback.
                sPara.Add("spbill_create_ip", request.ClientIp);//客户端IP
                //商户大于XXX时，可选此子商户    //格式为."00001717"
                if (request.Mch_Id == null || request.Mch_Id == "")
                    sPara.Add("sub_mch_id", Config.Mch_id);
                else
                    sPara.Add("sub_mch_id", request.Mch_Id);
                //钱以分为单位
                //总金额
                sPara.Add("total_fee", CommonUtils.StringToMoney(request.TotalFee).ToString());
                // NATIVE asks WeChat to create an order and return a code_url for the customer to
                // scan, instead of charging an auth code as micropay does.
                sPara.Add("trade_type", "NATIVE");
                Dictionary<string, string> dicPara = new Dictionary<string, string>();
                // BuildRequestPara_wx turns the sorted fields into the signed parameter set using
                // the shared sign_type, key and input_charset. The empty dictionary created just
                // above is discarded.
                dicPara = BuildRequest.BuildRequestPara_wx(sPara, sign_type, key, input_charset);
                // CreateLinkString flattens the signed set into one string that is used only for
                // the log lines. What is posted is dicPara itself.
                sSign = Core.CreateLinkString(dicPara);
                LogHelper.Info("PosId:" + request.PosId + "DataIn: " + sSign, "");
                LogHelper.Info("PosId:" + request.PosId + pro + "<2.3>【2018.05.08_8】 请求数据:" + sSign, "");
                // Core.Post gets the terminal ID, the endpoint, the signed parameters, two
                // credential strings and false as its last flag, and returns the raw reply text.
                // Unlike the other calls, PreSale passes mch_id and an empty string as the
                // credentials.
                log = Core.Post(request.PosId, url, dicPara, mch_id, "", false);
                LogHelper.Info("PosId:" + request.PosId + "DataOut: " + log, "");
                LogHelper.Info("PosId:" + request.PosId + pro + "<2.5> 返回数据:" + log, "");
                PosO2OResponse_wx rep_wx = new PosO2OResponse_wx();
                // analyzeXML fills rep_wx in place. Tags missing from the reply leave the matching
                // properties at whatever PosO2OResponse_wx initialises them to.
                analyzeXML(log, rep_wx);
                // The reply is checked in three stages. return_code FAIL is a communication-level
                // error and is reported with return_msg. result_code FAIL is a business error
                // reported as err_code_des plus the translated err_code. Anything else that is not
                // SUCCESS on both codes, including a missing code, becomes a generic failure.
                if ("FAIL".Equals(rep_wx.Return_code))
                {
                    response.returnMsg = rep_wx.Return_msg;
                    LogHelper.Info("PosId:" + request.PosId + pro + "<4.1> 错误:" + response.returnMsg, "");
                    return -1;
                }
                if ("FAIL".Equals(rep_wx.Result_code))
                {
                    // analyzeError translates the error code for display. For err_code NOTENOUGH
                    // the message becomes err_code_des followed by the insufficient-balance text
                    // in parentheses.
                    response.returnMsg = rep_wx.Err_code_des + "(" + analyzeError(rep_wx.Err_code) + ")";
                    LogHelper.Info("PosId:" + request.PosId + pro + "<4.2> 错误:" + response.returnMsg, "");
                    return -1;
                }
                if (!"SUCCESS".Equals(rep_wx.Return_code) || !"SUCCESS".Equals(rep_wx.Result_code))
                {
                    response.returnMsg = "消费失败";
                    LogHelper.Info("PosId:" + request.PosId + pro + "<4.3> 错误:" + response.returnMsg, "");
                    return -1;
                }

                // code_url is returned in two forms: as text in qrString, and rendered by
                // Core.MakeTwoDimentionCode into image bytes in rBytes.
                response.qrString = rep_wx.Code_Url;

                response.rBytes = Core.MakeTwoDimentionCode(rep_wx.Code_Url, picWidthHeight, BarCode);
                response.returnMsg = "交易成功";
                // int.Parse needs numeric Coupon_fee and Total_fee values. An exception goes to
                // the catch, which returns -1 even though the order was created. Example:
                // total_fee 1000 and coupon_fee 200 give actTotalFee 800 and couponFee 200; with
                // coupon_fee 0, actTotalFee is 1000.
                if (int.Parse(rep_wx.Coupon_fee) != 0)
                {
                    response.actTotalFee = int.Parse(rep_wx.Total_fee) - int.Parse(rep_wx.Coupon_fee);
                }
                else
                {
                    response.actTotalFee = int.Parse(rep_wx.Total_fee);
                }
                response.couponFee = int.Parse(rep_wx.Coupon_fee);
                // couponFee_Shop is set to 0 on every successful path in this class, so no
                // merchant-funded discount is reported.
                response.couponFee_Shop = 0;
                response.outRefundNo = rep_wx.Out_refund_no;
                response.refundId = rep_wx.Refund_id;
                response.outTradeNo = rep_wx.Out_trade_no;
                response.tradeState = rep_wx.Trade_state;
                response.transactionId = rep_wx.Transaction_id;
                response.userId = rep_wx.Openid;
                // ReAssignData may rewrite outRefundNo and refundId depending on the platform
                // version. It must therefore run after those fields are filled from the reply, or
                // the values it packs would be stale.
                ReAssignData(rep_wx, ref response);
                LogHelper.Info("PosId:" + request.PosId + pro + "<2.5> 交易成功 金额:" + response.couponFee + " 流水号:" + response.transactionId, "");
                return 0;
            }
            catch(Exception ex)
            {
                // Any exception from the network call, XML parsing or int.Parse ends here as -1
                // with the exception text in returnMsg. Fields assigned before the exception stay
                // in response.
                response.returnMsg = "异常：" + ex.Message;
                LogHelper.Info("PosId:" + request.PosId + pro + "<4.5> 错误:" + response.returnMsg, "");
                return -1;
            }
            finally
            {
            }
        }
        /// <summary>
        /// 消费被访问的方法
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int PosPay_o2o_wx_Sale(P_PosO2OPay request, out R_PosO2OPay response)
        {
            // The summary includes the customer's payment code (BuyerCode) along with terminal,
            // order and amount, and it is written to the log twice.
            string input = "收款台[" + request.PosId + " ] 外部订单[" + request.OutTradeNo + " ] 消费金额[" + request.TotalFee + " ] 付款码[" + request.BuyerCode + "]";
            LogHelper.Info("PosId:" + request.PosId + "WXSale " + input, "");
            string pro = "[微信]<消费>";
            LogHelper.Info("PosId:" + request.PosId + pro + "<2.2>处理参数:" + input, "");

            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Same timing pattern as the PreSale wrapper. A pending result of 1 from
            // DoPosPay_o2o_wx_Sale goes back to Consume unchanged.
            int result = DoPosPay_o2o_wx_Sale(request, out response);
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            string procBack = "";
            procBack = response.returnMsg;
            LogHelper.Info("PosId:" + request.PosId + " appSale:WXSale processTime:" + processTime +
                " result:" + result + " procBack:" + procBack, "");
            return result;
        }
        /// <summary>
        /// 执行消费被访问的方法
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private static int DoPosPay_o2o_wx_Sale(P_PosO2OPay request, out R_PosO2OPay response)
        {
            string pro = "[微信]<消费>";
            // response is created first, so every return below, including the failed account
            // check, hands back a non-null object.
            response = new R_PosO2OPay();

            // micropay charges the customer's scanned auth code immediately, in contrast to the
            // NATIVE order created by PreSale.
            string url = "https://api.mch.weixin.qq.com/pay/micropay";
            string nonceStr = Core.getNoncestr(input_charset);
            string sSign = "";
            string log = "";
            LogHelper.Info("PosId:" + request.PosId + pro + "<2.1.1.1>处理线下线上店:" + request.ShopId + " 验证密码", "");
            string GoodName = System.Configuration.ConfigurationManager.AppSettings[O2OData.CONFIG_GoodName];
            if (string.IsNullOrEmpty(GoodName))
                GoodName = "线下商品";
            else if (GoodName.Equals(""))
                GoodName = "线下商品";
            string sVersion = System.Configuration.ConfigurationManager.AppSettings[O2OData.CONFIG_WX_VERSION];
            if (string.IsNullOrEmpty(sVersion))
                sVersion = "";
            LogHelper.Info("PosId:" + request.PosId + pro + "<2.1.1.2>推送的商品名:" + GoodName + " 版本号[" + sVersion + "]", "");

            // This is the same account check as PreSale. Here it runs after the configuration
            // reads, so a failing check still logs the goods name and version first.
            bool blCheckFlag = false;
            string reqStr = "";
            reqStr = CommonUtils.GetReqStr(request.ShopId, O2OData.STOREID_CHECKCODE, false);
            blCheckFlag = CommonUtils.CheckCodeIsRight(request.PosId, request.AppCode.ToUpper(), request.OutTradeNo, reqStr);
            if (!blCheckFlag)
            {
                response.returnMsg = "微信:验证帐户失败";
                LogHelper.Info("PosId:" + request.PosId + pro + "<4.0> 错误:" + response.returnMsg, "");
                return -1;
            }

            try
            {
                // Unlike PreSale, this request also sends attach, detail, auth_code and goods_tag.
                // attach carries the configured goods name, and body carries the same value.
                SortedDictionary<string, string> sPara = new SortedDictionary<string, string>();
                sPara.Add("appid", appId);//公用，公众账号ID
                sPara.Add("attach", GoodName);//非必传，附加数据，在查询API和支付通知中原样返回，可作为自定义参数使用。
                sPara.Add("detail", request.Attach);//非必传，商品名称明细列表 
                // BuyerCode is already known to be non-empty, because Consume routes here only in
                // that case.
                sPara.Add("auth_code", request.BuyerCode);//必传，扫码支付授权码，设备读取用户微信中的条码或者二维码信息
                if (string.IsNullOrEmpty(GoodName))
                    sPara.Add("body", request.Desc);
                else if (GoodName.Equals(""))
                    sPara.Add("body", request.Desc);
                else
                    sPara.Add("body", GoodName);//必传，商品或支付单简要描述
                sPara.Add("device_info", request.PosId);//非必传，自定义参数，可以为终端设备号(门店号或收银设备ID)，PC网页或公众账号内支付可以传"WEB"
                // goods_tag is the shared static field, so every terminal sends the same tag.
                sPara.Add("goods_tag", goods_tag);//非必传，商品标记，代金券或立减优惠功能的参数
                if (!string.IsNullOrEmpty(sVersion)) sPara.Add("version", sVersion);
                sPara.Add("mch_id", mch_id);//公用，微信支付分配的商户号
                sPara.Add("nonce_str", nonceStr);//公用，反正为了MD5加密用的。
                sPara.Add("out_trade_no", request.OutTradeNo);//公用，收款台自定义的订单号
                sPara.Add("spbill_create_ip", request.ClientIp);//	必传，APP和网页支付提交用户端ip，Native支付填调用微信支付API的机器IP
                //商户大于XXX时，可选此子商户    //格式为."00001717"
                if (request.Mch_Id == null || request.Mch_Id == "")
                    sPara.Add("sub_mch_id", Config.Mch_id);
                else
                    sPara.Add("sub_mch_id", request.Mch_Id);
                sPara.Add("time_expire", "");//非必传，订单失效时间，格式为yyyyMMddHHmmss，如2009年12月27日9点10分10秒表示为20091227091010
                sPara.Add("time_start", "");//非必传，订单生成时间，格式为yyyyMMddHHmmss，如2009年12月25日9点10分10秒表示为20091225091010
                sPara.Add("total_fee", CommonUtils.StringToMoney(request.TotalFee).ToString());//公用，总金额

                Dictionary<string, string> dicPara = new Dictionary<string, string>();
                dicPara = BuildRequest.BuildRequestPara_wx(sPara, sign_type, key, input_charset);
                sSign = Core.CreateLinkString(dicPara);
                LogHelper.Info("PosId:" + request.PosId + "DataIn: " + sSign, "");
                LogHelper.Info("PosId:" + request.PosId + pro + "<2.3>【2018.05.08_2】请求数据:" + sSign.ToString(), "");
                // Posts with the certificate pair and false as the final flag. PreSale passes
                // different credentials for the same two slots.
                log = Core.Post(request.PosId, url, dicPara, certificateKey, certificate, false);
                LogHelper.Info("PosId:" + request.PosId + "DataOut: " + log, "");
                LogHelper.Info("PosId:" + request.PosId + pro + "<2.7>返回数据:" + log, "");
                PosO2OResponse_wx rep_wx = new PosO2OResponse_wx();
                analyzeXML(log, rep_wx);
                if ("FAIL".Equals(rep_wx.Return_code))
                {
                    response.returnMsg = rep_wx.Return_msg;
                    LogHelper.Info("PosId:" + request.PosId + pro + "<4.1> 错误:" + response.returnMsg, "");
                    return -1;
                }
                // A result_code FAIL whose description is the "customer must enter payment
                // password" text is not final. The method returns 1 with returnMsg set to
                // "awaiting payment" and the amount and order fields copied from the reply. Every
                // other business error returns -1.
                if ("FAIL".Equals(rep_wx.Result_code))
                {
                    response.returnMsg = rep_wx.Err_code_des + "(" + analyzeError(rep_wx.Err_code) + ")";
                    LogHelper.Info("PosId:" + request.PosId + pro + "<4.2> 错误:" + response.returnMsg, "");
                    // This is an exact string comparison against the server's description text.
                    // Any difference in wording sends the reply down the -1 path.
                    if (rep_wx.Err_code_des == "需要用户输入支付密码")
                    {
                        response.returnMsg = "等待付款中";
                        // The pending branch copies out_refund_no and refund_id from the reply and
                        // does not call ReAssignData, unlike the final success path.
                        if (int.Parse(rep_wx.Coupon_fee) != 0)
                        {
                            response.actTotalFee = int.Parse(rep_wx.Total_fee) - int.Parse(rep_wx.Coupon_fee);
                        }
                        else
                        {
                            response.actTotalFee = int.Parse(rep_wx.Total_fee);
                        }
                        response.couponFee = int.Parse(rep_wx.Coupon_fee);
                        response.couponFee_Shop = 0;
                        response.outRefundNo = rep_wx.Out_refund_no;
                        response.refundId = rep_wx.Refund_id;
                        response.outTradeNo = rep_wx.Out_trade_no;
                        response.tradeState = rep_wx.Trade_state;
                        response.transactionId = rep_wx.Transaction_id;
                        response.userId = rep_wx.Openid;
                        LogHelper.Info("PosId:" + request.PosId + pro + "<4.2> 提示:" + response.returnMsg, "");
                        return 1;
                    }
                    return -1;
                }
                // Reached when neither code is FAIL but at least one is not SUCCESS, for example
                // when result_code is missing. The same password-pending test applies; in that
                // case it returns 1 with outRefundNo and refundId blanked, and otherwise -1 with
                // the generic message.
                if (!"SUCCESS".Equals(rep_wx.Return_code) || !"SUCCESS".Equals(rep_wx.Result_code))
                {
                    response.returnMsg = "消费失败";
                    if (rep_wx.Err_code_des == "需要用户输入支付密码")
                    {
                        response.returnMsg = "等待付款中";
                        if (int.Parse(rep_wx.Coupon_fee) != 0)
                        {
                            response.actTotalFee = int.Parse(rep_wx.Total_fee) - int.Parse(rep_wx.Coupon_fee);
                        }
                        else
                        {
                            response.actTotalFee = int.Parse(rep_wx.Total_fee);
                        }
                        response.couponFee = int.Parse(rep_wx.Coupon_fee);
                        response.couponFee_Shop = 0;
                        response.outRefundNo = "";
                        response.refundId = "";
                        response.outTradeNo = rep_wx.Out_trade_no;
                        response.tradeState = rep_wx.Trade_state;
                        response.transactionId = rep_wx.Transaction_id;
                        response.userId = rep_wx.Openid;
                        LogHelper.Info("PosId:" + request.PosId + pro + "<4.3> 错误:" + response.returnMsg, "");
                        return 1;
                    }
                    return -1;
                }
                // Success path: outRefundNo and refundId are blanked, and ReAssignData, for some
                // platform versions, then packs those empty values into its version string.
                response.returnMsg = "交易成功";
                if (int.Parse(rep_wx.Coupon_fee) != 0)
                {
                    response.actTotalFee = int.Parse(rep_wx.Total_fee) - int.Parse(rep_wx.Coupon_fee);
                }
                else
                {
                    response.actTotalFee = int.Parse(rep_wx.Total_fee);
                }
                response.couponFee = int.Parse(rep_wx.Coupon_fee);
                response.couponFee_Shop = 0;
                response.outRefundNo = "";
                response.refundId = "";
                response.outTradeNo = rep_wx.Out_trade_no;
                response.tradeState = rep_wx.Trade_state;
                response.transactionId = rep_wx.Transaction_id;
                response.userId = rep_wx.Openid;
                ReAssignData(rep_wx, ref response);
                LogHelper.Info("PosId:" + request.PosId + pro + "<3.1> 操作成功 :", "");
                return 0;
            }
            catch(Exception ex)
            {
                // Exceptions, including a failed int.Parse on a pending reply, become -1. That
                // hides the pending state, so the caller would need a query to learn the real
                // outcome.
                response.returnMsg = "异常:" + ex.Message;
                LogHelper.Info("PosId:" + request.PosId + pro + "<4.5> 错误:" + response.returnMsg, "");
                return -1;
            }
            finally
            {
            }
        }
        /// <summary>
        /// 查询微信
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int PosPay_o2o_wx_Query(P_PosO2OPay request, out R_PosO2OPay response)
        {
            string input = "收款台[" + request.PosId + " ] 外部订单[" + request.OutTradeNo + "]";
            // Only the terminal and order number are logged, because a query sends no amount.
            LogHelper.Info("PosId:" + request.PosId + "appQuery:" + input, "");
            string pro = "[微信] <查询>";
            LogHelper.Info("PosId:" + request.PosId + pro + "<2.2>处理参数:" + input, "");
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Same timing wrapper as the payment paths. The result code reflects whether the
            // lookup succeeded, not whether the order is paid.
            int result = DoPosPay_o2o_wx_Query(request, out response);
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            string procBack = "";
            procBack = response.returnMsg;
            LogHelper.Info("PosId:" + request.PosId +
                "appQuery:WXQueryprocessTime:" + processTime + "result:" + result + "procBack:" + procBack, "");
            return result;
        }
        /// <summary>
        /// 查询执行
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private static int DoPosPay_o2o_wx_Query(P_PosO2OPay request, out R_PosO2OPay response)
        {
            response = new R_PosO2OPay();
            // orderquery looks up the order by out_trade_no. No account check runs first, unlike
            // the two payment paths.
            string url = "https://api.mch.weixin.qq.com/pay/orderquery";
            string nonceStr = Core.getNoncestr(input_charset);
            string sSign = "";
            string log = "";
            string sVersion = System.Configuration.ConfigurationManager.AppSettings[O2OData.CONFIG_WX_VERSION];
            if (string.IsNullOrEmpty(sVersion))
                sVersion = "";
            string pro = "[微信] <查询>";
            LogHelper.Info("PosId:" + request.PosId + pro + "<2.1.1.2> 版本号[" + sVersion + "]", "");
            try
            {
                SortedDictionary<string, string> sPara = new SortedDictionary<string, string>();
                sPara.Add("appid", appId);//公用，公众账号ID
                sPara.Add("mch_id", mch_id);//公用，商户号
                sPara.Add("nonce_str", nonceStr);//公用，随机字符串
                sPara.Add("out_trade_no", request.OutTradeNo);//公用，收款台自定义的订单号
                //商户大于XXX时，可选此子商户    //格式为."00001717"
                if (request.Mch_Id == null || request.Mch_Id == "")
                    sPara.Add("sub_mch_id", Config.Mch_id);
                else
                    sPara.Add("sub_mch_id", request.Mch_Id);
                sPara.Add("transaction_id", "");//JSAPI是支付当时的返回，被扫是没办法给是不是？可以给空。//非必传，微信订单号
                if (!string.IsNullOrEmpty(sVersion)) sPara.Add("version", sVersion);
                Dictionary<string, string> dicPara = new Dictionary<string, string>();
                dicPara = BuildRequest.BuildRequestPara_wx(sPara, sign_type, key, input_charset);
                sSign = Core.CreateLinkString(dicPara);
                LogHelper.Info("PosId:" + request.PosId + "DataIn: " + sSign, "");
                LogHelper.Info("PosId:" + request.PosId + pro + "<2.3>【2018.05.08_3】请求数据:" +sSign.ToString(), "");
                // Posts with the certificate pair and false as the final flag, the same as the
                // sale.
                log = Core.Post(request.PosId, url, dicPara, certificateKey, certificate, false);
                LogHelper.Info("PosId:" + request.PosId + "DataOut: " + log, "");
                LogHelper.Info("PosId:" + request.PosId + pro + "<2.7>返回数据:" + log, "");
                PosO2OResponse_wx rep_wx = new PosO2OResponse_wx();
                analyzeXML(log, rep_wx);
                // The same three-stage check as the other calls. An unknown order usually comes
                // back as result_code FAIL and is reported with the translated err_code.
                if ("FAIL".Equals(rep_wx.Return_code))
                {
                    response.returnMsg = rep_wx.Return_msg;
                    LogHelper.Info("PosId:" + request.PosId + pro + "<4.1> 错误:" + response.returnMsg, "");
                    return -1;
                }
                if ("FAIL".Equals(rep_wx.Result_code))
                {
                    response.returnMsg = rep_wx.Err_code_des + "(" + analyzeError(rep_wx.Err_code) + ")";
                    LogHelper.Info("PosId:" + request.PosId + pro + "<4.2> 错误:" + response.returnMsg, "");
                    return -1;
                }
                if (!"SUCCESS".Equals(rep_wx.Return_code) || !"SUCCESS".Equals(rep_wx.Result_code))
                {
                    response.returnMsg = "查询失败";
                    LogHelper.Info("PosId:" + request.PosId + pro + "<4.3> 错误:" + response.returnMsg, "");
                    return -1;
                }
                // The query returns 0 whenever WeChat answers, whatever the trade state. Callers
                // must read tradeState to know whether payment completed.
                response.returnMsg = "查询成功";
                // Example: total_fee 1500 with coupon_fee 500 gives actTotalFee 1000 and couponFee
                // 500. A non-numeric or absent value makes int.Parse throw into the catch.
                if (int.Parse(rep_wx.Coupon_fee) != 0)
                {
                    response.actTotalFee = int.Parse(rep_wx.Total_fee) - int.Parse(rep_wx.Coupon_fee);
                }
                else
                {
                    response.actTotalFee = int.Parse(rep_wx.Total_fee);
                }
                response.couponFee = int.Parse(rep_wx.Coupon_fee);
                response.couponFee_Shop = 0;
                response.outRefundNo = rep_wx.Out_refund_no;
                response.refundId = rep_wx.Refund_id;
                response.outTradeNo = rep_wx.Out_trade_no;
                response.tradeState = rep_wx.Trade_state;
                response.transactionId = rep_wx.Transaction_id;
                response.userId = rep_wx.Openid;
                if (string.IsNullOrEmpty(response.outRefundNo)) response.outRefundNo = "";
                // outRefundNo is overwritten with the payment time from time_end, normalised by
                // CommonUtils.standDateTimeStr. On a query this field therefore carries the pay
                // time, not a refund number.
                response.outRefundNo = CommonUtils.standDateTimeStr(rep_wx.PayTime);
                // ReAssignData runs after the pay time is stored. On versions it rewrites, the
                // time ends up inside its packed string under the outRefundNo name.
                ReAssignData(rep_wx, ref response);
                // Known trade-state codes are replaced with Chinese display texts, for example
                // SUCCESS becomes the paid text and USERPAYING the customer-paying text. Codes
                // without a case, and a null state, pass through unchanged.
                switch (response.tradeState)
                {
                    case "SUCCESS":
                        response.tradeState = "支付成功";
                        break;
                    case "NOTPAY":
                        response.tradeState = "未支付";
                        break;
                    case "REFUND":
                        response.tradeState = "转入退款";
                        break;
                    case "CLOSED":
                        response.tradeState = "交易已关闭";
                        break;
                    case "REVERSE":
                        response.tradeState = "交易已冲正";
                        break;
                    case "REVOK":
                        response.tradeState = "交易已撤销";
                        break;
                    case "USERPAYING":
                        response.tradeState = "用户支付中";
                        break;
                    case "PAYERROR":
                        response.tradeState = "支付失败";
                        break;
                }
                LogHelper.Info("PosId:" + request.PosId + pro + "<2.7> 状态:" + response.tradeState + " 提示:" + response.returnMsg, "");
                return 0;
            }
            catch(Exception ex)
            {
                // An exception returns -1 and leaves tradeState as it was. The caller cannot tell
                // a failed lookup from an unpaid order except by the return code.
                response.returnMsg = "异常:" + ex.Message;
                LogHelper.Info("PosId:" + request.PosId + pro + "<4.3> 错误:" + response.returnMsg, "");
                return -1;
            }
            finally
            {
            }
        }
        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int PosPay_o2o_wx_Refund(P_PosO2OPay request, out R_PosO2OPay response)
        {
            // The refund log names the fields explicitly: OutTradeNo is the new refund number,
            // while OutTradeNo_Old and TotalFee_Old identify the original payment.
            string input = "posId=" + request.PosId + " oldPosId=" + request.OldPosId +
               " OutTradeNo_Old=" + request.OutTradeNo_Old +
               " outRefundNo=" + request.OutTradeNo + " RefundAmt=" + request.TotalFee +
               " TotalFee_Old=" + request.TotalFee_Old;
            LogHelper.Info("PosId:" + request.PosId + " appRefund:WXRefund input:" + input, "");
            string pro = "[微信] <退款>";
            //调用参数处理
            LogHelper.Info("PosId:" + request.PosId + pro + "<2.2>处理参数:" + input, "");
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Same timing wrapper as the other calls. The result passes through to Refund
            // unchanged.
            int result = DoPosPay_o2o_wx_Refund(request, out response);
            //操作结果返回处理
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            string procBack = "";
            procBack = response.returnMsg;
            LogHelper.Info("PosId:" + request.PosId +
                " appRefund:WXRefund processTime:" + processTime + " result:" + result + " procBack:" + procBack, "");
            return result;
        }
        /// <summary>
        /// 执行退款
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private static int DoPosPay_o2o_wx_Refund(P_PosO2OPay request, out R_PosO2OPay response)
        {
            response = new R_PosO2OPay();
            // The refund endpoint sits under secapi. Here and in the reversal, Core.Post is called
            // with true as its final flag, unlike the other calls.
            string url = "https://api.mch.weixin.qq.com/secapi/pay/refund";
            string nonceStr = Core.getNoncestr(input_charset);
            string sSign = "";
            string log = "";
            string pro = "[微信]<退款>";
            string sVersion = System.Configuration.ConfigurationManager.AppSettings[O2OData.CONFIG_WX_VERSION];
            if (string.IsNullOrEmpty(sVersion))
                sVersion = "";
            // No account check runs before a refund, so the signing credentials are the only gate
            // on this path.
            LogHelper.Info("PosId:" + request.PosId + pro + "<2.1.1>处理线下线上店:" + request.ShopId + " 版本号[" + sVersion + "]", "");

            try
            {
                SortedDictionary<string, string> sPara = new SortedDictionary<string, string>();
                sPara.Add("appid", appId);//公用，公众账号ID
                // device_info is the original payment's terminal (OldPosId), not the terminal
                // issuing the refund.
                sPara.Add("device_info", request.OldPosId);//非必传，自定义参数，可以为终端设备号(门店号或收银设备ID)，PC网页或公众账号内支付可以传"WEB"
                sPara.Add("mch_id", mch_id);//公用，微信支付分配的商户号
                sPara.Add("nonce_str", nonceStr);//公用，反正为了MD5加密用的。
                // op_user_id comes from the shared static field, not from the request, so every
                // refund reports the same operator.
                sPara.Add("op_user_id", op_user_id);//公用，操作员帐号, 默认为商户号
                // The refund's own number comes from OutTradeNo, while the paid order is named by
                // OutTradeNo_Old. Swapping the two would point the refund at a different order
                // number.
                sPara.Add("out_refund_no", request.OutTradeNo);//必传，退款时自己产生的收款台订单号
                sPara.Add("out_trade_no", request.OutTradeNo_Old);//与transaction_id(微信订单号)二选一 商
                // refund_fee is the amount to return now and total_fee is the original order
                // amount; both pass through StringToMoney. Example: a partial refund takes
                // refund_fee from TotalFee and total_fee from TotalFee_Old, so the two may differ.
                sPara.Add("refund_fee", CommonUtils.StringToMoney(request.TotalFee).ToString());//必传，退款 金额
                //商户大于XXX时，可选此子商户    //格式为."00001717"
                if (request.Mch_Id == null || request.Mch_Id == "")
                    sPara.Add("sub_mch_id", Config.Mch_id);
                else
                    sPara.Add("sub_mch_id", request.Mch_Id);
                sPara.Add("total_fee", CommonUtils.StringToMoney(request.TotalFee_Old).ToString());//必传，总金额 总金额
                sPara.Add("transaction_id", "");//与out_trade_no(商户订单号)二选一传入一个即可

                Dictionary<string, string> dicPara = new Dictionary<string, string>();
                dicPara = BuildRequest.BuildRequestPara_wx(sPara, sign_type, key, input_charset);
                sSign = Core.CreateLinkString(dicPara);
                LogHelper.Info("PosId:" + request.PosId + "DataIn: " + sSign, "");
                LogHelper.Info("PosId:" + request.PosId + pro + "<2.3>【2018.05.08_1】请求数据:" +sSign.ToString(), "");
                // Posts with the certificate pair and true as the final flag.
                log = Core.Post(request.PosId, url, dicPara, certificateKey, certificate, true);

                LogHelper.Info("PosId:" + request.PosId + "DataOut: " + log, "");
                LogHelper.Info("PosId:" + request.PosId + pro + "<2.7>返回数据:" + log, "");
                PosO2OResponse_wx rep_wx = new PosO2OResponse_wx();
                analyzeXML(log, rep_wx);
                if ("FAIL".Equals(rep_wx.Return_code))
                {
                    response.returnMsg = rep_wx.Return_msg;
                    LogHelper.Info("PosId:" + request.PosId + pro + "<4.1> 错误:" + response.returnMsg, "");
                    return -1;
                }
                if ("FAIL".Equals(rep_wx.Result_code))
                {
                    response.returnMsg = rep_wx.Err_code_des + "(" + analyzeError(rep_wx.Err_code) + ")";
                    LogHelper.Info("PosId:" + request.PosId + pro + "<4.2> 错误:" + response.returnMsg, "");
                    return -1;
                }
                if (!"SUCCESS".Equals(rep_wx.Return_code) || !"SUCCESS".Equals(rep_wx.Result_code))
                {
                    response.returnMsg = "退款失败";
                    LogHelper.Info("PosId:" + request.PosId + pro + "<4.3> 错误:" + response.returnMsg, "");
                    return -1;
                }
                // Success texts and amounts here come from refund fields, not payment fields;
                // Total_fee and Coupon_fee are ignored.
                response.returnMsg = "退款成功";
                // Example: refund_fee 500 with coupon_refund_fee 100 gives actTotalFee 400 and
                // couponFee 100. int.Parse needs both tags to be numeric, or the catch returns -1
                // after the refund may already have been accepted.
                if (int.Parse(rep_wx.Coupon_refund_fee) != 0)
                {
                    response.actTotalFee = int.Parse(rep_wx.Refund_fee) - int.Parse(rep_wx.Coupon_refund_fee);
                }
                else
                {
                    response.actTotalFee = int.Parse(rep_wx.Refund_fee);
                }
                response.couponFee = int.Parse(rep_wx.Coupon_refund_fee);
                response.couponFee_Shop = 0;
                response.outRefundNo = rep_wx.Out_refund_no;
                response.refundId = rep_wx.Refund_id;
                response.outTradeNo = rep_wx.Out_trade_no;
                response.tradeState = rep_wx.Trade_state;
                response.transactionId = rep_wx.Transaction_id;
                response.userId = rep_wx.Openid;
                // ReAssignData may replace outRefundNo and refundId just copied from the reply
                // with its packed version string and the promotion detail.
                ReAssignData(rep_wx, ref response);
                LogHelper.Info("PosId:" + request.PosId + pro + "<3.1> 操作成功 :", "");
                return 0;
            }
            catch(Exception ex)
            {
                response.returnMsg = "异常:" + ex.Message;
                LogHelper.Info("PosId:" + request.PosId + pro + "<4.5> 错误:" + response.returnMsg, "");
                return -1;
            }
            finally
            {
            }
        }
        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int PosPay_o2o_wx_Cancel(P_PosO2OPay request, out R_PosO2OPay response)
        {
            // Only the terminal and order number are logged, because the reversal carries no
            // amount.
            string input = "posId=" + request.PosId + " out_trade_no=" + request.OutTradeNo;
            LogHelper.Info("PosId:" + request.PosId + " appCancel:WXCancel input:" + input, "");
            string pro = "[微信] <关闭单据>";
            //调用参数处理
            LogHelper.Info("PosId:" + request.PosId + pro + "<2.2>处理参数:" + input, "");
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Same timing wrapper as the other calls. The result passes through to Cancel
            // unchanged.
            int result = DoPosPay_o2o_wx_Cancel(request, out response);
            //操作结果返回处理
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            string procBack = "";
            procBack = response.returnMsg;
            LogHelper.Info("PosId:" + request.PosId +
                " appCancel:WXCancel processTime:" + processTime + " result:" + result + " procBack:" + procBack, "");
            return result;
        }
        /// <summary>
        /// 执行撤销
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private static int DoPosPay_o2o_wx_Cancel(P_PosO2OPay request, out R_PosO2OPay response)
        {
            response = new R_PosO2OPay();
            // The reverse endpoint cancels a payment named by out_trade_no alone; no amount field
            // is signed. Like refund, it is posted with true as the final flag.
            string url = "https://api.mch.weixin.qq.com/secapi/pay/reverse";
            string nonceStr = Core.getNoncestr(input_charset);
            string sSign = "";
            string log = "";
            string pro = "[微信] <关闭单据>";
            string sVersion = System.Configuration.ConfigurationManager.AppSettings[O2OData.CONFIG_WX_VERSION];
            if (string.IsNullOrEmpty(sVersion))
                sVersion = "";
            LogHelper.Info("PosId:" + request.PosId + pro + "<2.1.1>处理线下线上店:" + request.ShopId + " 版本号[" + sVersion + "]", "");
            try
            {
                // Only appid, mch_id, nonce_str, out_trade_no and sub_mch_id are signed; version
                // is read above but not sent.
                SortedDictionary<string, string> sPara = new SortedDictionary<string, string>();
                sPara.Add("appid", appId);//公用，公众账号ID

                sPara.Add("mch_id", mch_id);//公用，商户名
                sPara.Add("nonce_str", nonceStr);//公用，随机字符串
                sPara.Add("out_trade_no", request.OutTradeNo);//公用，商户端自定义的订单号
                //商户大于XXX时，可选此子商户    //格式为."00001717"
                if (request.Mch_Id == null || request.Mch_Id == "")
                    sPara.Add("sub_mch_id", Config.Mch_id);
                else
                    sPara.Add("sub_mch_id", request.Mch_Id);

                Dictionary<string, string> dicPara = new Dictionary<string, string>();
                dicPara = BuildRequest.BuildRequestPara_wx(sPara, sign_type, key, input_charset);
                sSign = Core.CreateLinkString(dicPara);
                LogHelper.Info("PosId:" + request.PosId + "DataIn: " + sSign, "");
                LogHelper.Info("PosId:" + request.PosId + pro + "<2.3>【2018.05.08_5】请求数据:" +sSign.ToString(), "");

                // Posts with the certificate pair and true as the final flag, the same as the
                // refund.
                log = Core.Post(request.PosId, url, dicPara, certificateKey, certificate, true);

                LogHelper.Info("PosId:" + request.PosId + "DataOut: " + log, "");
                LogHelper.Info("PosId:" + request.PosId + pro + "<2.7>返回数据:" + log, "");
                PosO2OResponse_wx rep_wx = new PosO2OResponse_wx();
                analyzeXML(log, rep_wx);
                if ("FAIL".Equals(rep_wx.Return_code))
                {
                    response.returnMsg = rep_wx.Return_msg;
                    LogHelper.Info("PosId:" + request.PosId + pro + "<4.1> 错误:" + response.returnMsg, "");
                    return -1;
                }
                if ("FAIL".Equals(rep_wx.Result_code))
                {
                    response.returnMsg = rep_wx.Err_code_des + "(" + analyzeError(rep_wx.Err_code) + ")";
                    LogHelper.Info("PosId:" + request.PosId + pro + "<4.2> 错误:" + response.returnMsg, "");
                    return -1;
                }
                if (!"SUCCESS".Equals(rep_wx.Return_code) || !"SUCCESS".Equals(rep_wx.Result_code))
                {
                    response.returnMsg = "撤销失败";
                    LogHelper.Info("PosId:" + request.PosId + pro + "<4.3> 错误:" + response.returnMsg, "");
                    return -1;
                }
                // A reply with both codes SUCCESS counts as reversed. The amount fields are then
                // read from the refund tags as in a refund.
                response.returnMsg = "撤销成功";
                // int.Parse needs refund_fee and coupon_refund_fee to be present and numeric. If
                // either is missing or non-numeric, the exception turns a reversal the server
                // accepted into -1.
                if (int.Parse(rep_wx.Coupon_refund_fee) != 0)
                {
                    response.actTotalFee = int.Parse(rep_wx.Refund_fee) - int.Parse(rep_wx.Coupon_refund_fee);
                }
                else
                {
                    response.actTotalFee = int.Parse(rep_wx.Refund_fee);
                }
                response.couponFee = int.Parse(rep_wx.Coupon_refund_fee);
                response.couponFee_Shop = 0;
                response.outRefundNo = rep_wx.Out_refund_no;
                response.refundId = rep_wx.Refund_id;
                // outTradeNo is taken from the request rather than the reply, so it is set even if
                // the reply omits out_trade_no.
                response.outTradeNo = request.OutTradeNo;
                response.tradeState = rep_wx.Trade_state;
                response.transactionId = rep_wx.Transaction_id;
                response.userId = rep_wx.Openid;
                ReAssignData(rep_wx, ref response);
                LogHelper.Info("PosId:" + request.PosId + pro + "<3.1> 操作成功 :", "");
                return 0;
            }
            catch(Exception ex)
            {
                response.returnMsg = "异常:" + ex.Message;
                LogHelper.Info("PosId:" + request.PosId + pro + "<4.5> 错误:" + response.returnMsg, "");
                return -1;
            }
            finally
            {
            }
        }


        /// <summary>
        /// 校验微信证书
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int PosPay_Certificate(P_PosO2OPay request, out R_PosO2OPay response)
        {
            // This wrapper logs with the sale's labels and BuyerCode even though no payment takes
            // place.
            string input = "收款台[" + request.PosId + " ] 外部订单[" + request.OutTradeNo + " ] 消费金额[" + request.TotalFee + " ] 付款码[" + request.BuyerCode + "]";
            LogHelper.Info("PosId:" + request.PosId + " appSale:WXSale input:" + input, "");
            string pro = "[微信]<检查证书>";
            //调用参数处理
            LogHelper.Info("PosId:" + request.PosId + pro + "<2.2>处理参数:" + input, "");

            Stopwatch sw = new Stopwatch();
            sw.Start();
            // The certificate check is timed and logged the same way as the payment calls.
            int result = DoPosPay_Certificate(request, out response);
            //操作结果返回处理
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            string procBack = "";
            procBack = response.returnMsg;
            LogHelper.Info("PosId:" + request.PosId + " appSale:WXSale processTime:" + processTime +
                " result:" + result + " procBack:" + procBack, "");
            return result;
        }
        /// <summary>
        /// 校验微信证书方法
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private static int DoPosPay_Certificate(P_PosO2OPay request, out R_PosO2OPay response)
        {
            string pro = "[微信]<检查证书>";
            response = new R_PosO2OPay();
            // The endpoint and merchant number come from appSettings rather than the shared
            // fields. A missing key gives null, which reaches the request as a null URL or mch_id.
            string url = System.Configuration.ConfigurationManager.AppSettings[WX_URL_CheckCertificate];
            string mch_id_a = System.Configuration.ConfigurationManager.AppSettings[WX_MCHID_CheckCertificate];
            string nonceStr = Core.getNoncestr(input_charset);
            string sSign = "";
            string log = "";
            LogHelper.Info("PosId:" + request.PosId + pro + "<2.1.1.1>处理线下线上店:" + request.ShopId + " 验证证书 地址【 " + url + "】 MchId[" + mch_id_a + "]", "");
            try
            {
                SortedDictionary<string, string> sPara = new SortedDictionary<string, string>();
                // Only mch_id and nonce_str are signed: there is no appid or sub_mch_id, and the
                // shared key still signs.
                sPara.Add("mch_id", mch_id_a);//公用，商户名，微信支付分配的商户号
                sPara.Add("nonce_str", nonceStr);//公用，随机字符串，不长于32位。推荐随机数生成算法
                Dictionary<string, string> dicPara = new Dictionary<string, string>();
                dicPara = BuildRequest.BuildRequestPara_wx(sPara, sign_type, key, input_charset);
                sSign = Core.CreateLinkString(dicPara);
                LogHelper.Info("PosId:" + request.PosId + pro + "<2.3>请求数据:【2018.05.08】" + sSign.ToString(), "");
                // Posts with the certificate pair and false. Presumably a reply arrives only if
                // the certificate is accepted, but that depends on Core.Post.
                log = Core.Post(request.PosId, url, dicPara, certificateKey, certificate, false);
                LogHelper.Info("PosId:" + request.PosId + "DataOut: " + log, "");
                LogHelper.Info("PosId:" + request.PosId + pro + "<2.7>返回数据:" + log, "");
                PosO2OResponse_wx rep_wx = new PosO2OResponse_wx();
                analyzeXML(log, rep_wx);
                if ("FAIL".Equals(rep_wx.Return_code))
                {
                    response.returnMsg = "微信检查证书" + rep_wx.Return_msg;
                    LogHelper.Info("PosId:" + request.PosId + pro + "<4.1> 错误:" + response.returnMsg, "");
                    return -1;
                }
                if ("FAIL".Equals(rep_wx.Result_code))
                {
                    response.returnMsg = "微信检查证书" + rep_wx.Err_code_des + "(" + analyzeError(rep_wx.Err_code) + ")";
                    LogHelper.Info("PosId:" + request.PosId + pro + "<4.2> 错误:" + response.returnMsg, "");
                    return -1;
                }
                // Only return_code must be SUCCESS. result_code is checked only for an explicit
                // FAIL, so a reply without result_code still passes.
                if (!("SUCCESS".Equals(rep_wx.Return_code)))
                {
                    response.returnMsg = "微信检查证书失败";
                    return -1;
                }
                // On success the amounts are zeroed, and the order fields are copied from the
                // reply, where present.
                response.returnMsg = "微信检查证书成功";
                response.actTotalFee = 0;
                response.couponFee = 0;
                response.couponFee_Shop = 0;
                response.outRefundNo = "";
                response.refundId = "";
                response.outTradeNo = rep_wx.Out_trade_no;
                response.tradeState = rep_wx.Trade_state;
                response.transactionId = rep_wx.Transaction_id;
                response.userId = rep_wx.Openid;
                LogHelper.Info("PosId:" + request.PosId + pro + "<3.1> 操作成功 :", "");
                return 0;
            }
            catch (Exception ex)
            {
                response.returnMsg = "异常:" + ex.Message;
                LogHelper.Info("PosId:" + request.PosId + pro + "<4.5> 错误:" + response.returnMsg, "");
                return -1;
            }
            finally
            {
            }
        }
        /// <summary>
        /// 取微信数据 执行前登记好了台帐 这里先下载数据到文件中
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int PosPay_DownBill(P_PosO2OPay request, out R_PosO2OPay response)
        {
            // This wrapper logs with the sale's labels and fields; none of them is used by the
            // download except PosId and ShopId.
            string input = "收款台[" + request.PosId + " ] 外部订单[" + request.OutTradeNo + " ] 消费金额[" + request.TotalFee + " ] 付款码[" + request.BuyerCode + "]";
            LogHelper.Info("PosId:" + request.PosId + " appSale:WXSale input:" + input, "");
            string pro = "[微信]<下载交易数据>";
            LogHelper.Info("PosId:" + request.PosId + "PosId:" + request.PosId + " " + pro + "<2.2>处理参数:" + input, "");

            Stopwatch sw = new Stopwatch();
            sw.Start();
            // The download is timed like the other calls. Parsing and saving happen inside it, so
            // they are included in processTime.
            int result = DoPosPay_DownBill(request, out response);
            //操作结果返回处理
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            string procBack = "";
            procBack = response.returnMsg;
            LogHelper.Info("PosId:" + request.PosId + " appSale:WXSale processTime:" + processTime +
                " result:" + result + " procBack:" + procBack, "");
            return result;
        }


        private static int DoPosPay_DownBill(P_PosO2OPay request, out R_PosO2OPay response)
        {
            // Requests the merchant statement for one date. A reply that begins with the xml tag
            // is an error document and is checked like the other calls. Any other text is treated
            // as the statement itself and handed to ProcWXXML.
            string pro = "[微信]<下载数据>";
            string reqStr = "";
            response = new R_PosO2OPay();
            string url = System.Configuration.ConfigurationManager.AppSettings[WX_URL_DownBill];
            string nonceStr = Core.getNoncestr(input_charset);
            string sSign = "";
            string log = "";
            // Despite its name, GoodName holds the bill type, fixed at ALL so that every order of
            // the day is requested.
            string GoodName = "ALL";
            string sDate = System.DateTime.Now.ToString("yyyyMMdd");
            // The bill date sent as bill_date comes from the shop's STOREID_BILLDATE value through
            // CommonUtils.GetReqStr.
            sDate = CommonUtils.GetReqStr(request.ShopId, O2OData.STOREID_BILLDATE, false);

            LogHelper.Info("PosId:" + request.PosId + pro + "<2.1.1.1>处理线下线上店:" + request.ShopId + " 下载交易数据 地址【 " + url + "】", "");
            try
            {
                SortedDictionary<string, string> sPara = new SortedDictionary<string, string>();
                sPara.Add("appid", appId);//公用，公众账号ID
                sPara.Add("mch_id", mch_id);//公用，商户号
                sPara.Add("nonce_str", nonceStr);//公用，随机字符串

                //商户大于XXX时，可选此子商户    //格式为."00001717"
                if (request.Mch_Id == null || request.Mch_Id == "")
                    sPara.Add("sub_mch_id", Config.Mch_id);
                else
                    sPara.Add("sub_mch_id", request.Mch_Id);

                sPara.Add("bill_date", sDate);//公用，对账单日期，下载对账单的日期，格式：20140603

                sPara.Add("bill_type", GoodName);//必传，账单类型，ALL，返回当日所有订单信息，默认值，SUCCESS，返回当日成功支付的订单，REFUND，返回当日退款订单，
                Dictionary<string, string> dicPara = new Dictionary<string, string>();
                dicPara = BuildRequest.BuildRequestPara_wx(sPara, sign_type, key, input_charset);
                sSign = Core.CreateLinkString(dicPara);
                LogHelper.Info("PosId:" + request.PosId + "PosId:" + request.PosId + pro + "<2.3>【2018.05.08_6】请求数据:" +sSign.ToString(), "");
                log = Core.Post(request.PosId, url, dicPara, certificateKey, certificate, false);
                LogHelper.Info("PosId:" + request.PosId + "DataOut: " + log, "");
                LogHelper.Info("PosId:" + request.PosId + pro + "<2.7>返回数据:" + log, "");
                PosO2OResponse_wx rep_wx = new PosO2OResponse_wx();

                // Substring(0, 5) throws on a reply shorter than five characters or a null reply,
                // and the catch turns that into -1. A reply starting with the xml tag takes the
                // error branch; a statement starts with its header row and takes the parsing
                // branch.
                if (log.Substring(0, 5) == "<xml>")
                {
                    analyzeXML(log, rep_wx);
                    // The same three-stage error check as the other calls, with a
                    // statement-download prefix on each message.
                    if ("FAIL".Equals(rep_wx.Return_code))
                    {
                        response.returnMsg = "下载微信数据失败" + rep_wx.Return_msg;
                        LogHelper.Info("PosId:" + request.PosId + pro + "<4.1> 错误:" + response.returnMsg, "");
                        return -1;
                    }
                    if ("FAIL".Equals(rep_wx.Result_code))
                    {
                        response.returnMsg = "下载微信数据" + rep_wx.Err_code_des + "(" + analyzeError(rep_wx.Err_code) + ")";
                        LogHelper.Info("PosId:" + request.PosId + pro + "<4.2> 错误:" + response.returnMsg, "");
                        return -1;
                    }
                    if (!("SUCCESS".Equals(rep_wx.Return_code)))
                    {
                        response.returnMsg = "下载微信数据失败";
                        return -1;
                    }
                }
                else
                {
                    // The raw statement text is logged in full, together with its character count,
                    // before parsing.
                    reqStr = log;
                    LogHelper.Info("PosId:" + request.PosId + pro + "<2.8.2> 返回数据长:" + reqStr.Count() + " 处理后返回数据:" + reqStr, "");
                    int rev = -1;
                    string sType = "0";
                    // The save type comes from the WX_SAVEBILL_TYPE setting and defaults to "0".
                    // It is passed to ProcWXXML and on to SaveWXDataList.
                    sType = System.Configuration.ConfigurationManager.AppSettings[WX_SAVE_TYPE];
                    if (string.IsNullOrEmpty(sType))
                        sType = "0";
                    // ProcWXXML gets the terminal ID as the device, an empty path, the bill date
                    // and the save type. It returns 0 only when at least one record was parsed and
                    // the save step returned 0.
                    rev = ProcWXXML(request.PosId, "", sDate, sType, reqStr);
                    if (rev == 0)
                    {
                        response.returnMsg = "微信下载数据成功";
                        response.actTotalFee = 0;
                        response.couponFee = 0;
                        response.couponFee_Shop = 0;
                        response.outRefundNo = "";
                        response.refundId = "";
                        response.outTradeNo = rep_wx.Out_trade_no;
                        response.tradeState = rep_wx.Trade_state;
                        response.transactionId = rep_wx.Transaction_id;
                        response.userId = rep_wx.Openid;
                    }
                    else
                    {
                        // A parse or save failure becomes the generic download-failed message; the
                        // detail appears only in ProcWXXML's log lines.
                        response.returnMsg = "下载微信数据失败";
                        return -1;
                    }
                }
                LogHelper.Info("PosId:" + request.PosId + pro + "<3.1> 操作成功 :", "");
                return 0;
            }
            catch(Exception ex)
            {
                response.returnMsg = "异常:" + ex.Message;
                LogHelper.Info("PosId:" + request.PosId + pro + "<4.5> 错误:" + response.returnMsg, "");
                return -1;
            }
            finally
            {
            }
        }

        /// <summary>
        /// 取OpenId
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int PosPay_GetOpenId(P_PosO2OPay request, out R_PosO2OPay response)
        {
            // Logs with the sale's labels; BuyerCode is the customer's scanned code that the
            // lookup needs.
            string input = "收款台[" + request.PosId + " ] 外部订单[" + request.OutTradeNo + " ] 消费金额[" + request.TotalFee + " ] 付款码[" + request.BuyerCode + "]";
            LogHelper.Info("PosId:" + request.PosId + " appSale:WXSale input:" + input, "");
            string pro = "[微信]<获取OPENID>";
            LogHelper.Info("PosId:" + request.PosId + pro + "<2.2>处理参数:" + input, "");
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int result = DoPosPay_GetOpenId(request, out response);
            //操作结果返回处理
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            string procBack = "";
            procBack = response.returnMsg;
            LogHelper.Info("PosId:" + request.PosId + " appSale:WXSale processTime:" + processTime +
                " result:" + result + " procBack:" + procBack, "");
            return result;
        }
        /// <summary>
        /// Sends the customer's scanned auth code to the configured endpoint and returns the
        /// payer's openid from the reply in userId.
        /// </summary>
        private static int DoPosPay_GetOpenId(P_PosO2OPay request, out R_PosO2OPay response)
        {
            string sub_appid = "";//子商户公众账号ID    必须子商户配置过公众账号功能授权目录, 格式为"111111111"
            string pro = "[微信]<获取OPENID>";
            response = new R_PosO2OPay();
            // The endpoint and merchant number come from appSettings, and the merchant number is
            // the certificate-check one, not the shared mch_id.
            string url = System.Configuration.ConfigurationManager.AppSettings[WX_URL_GetOpenId];
            string mch_id_a = System.Configuration.ConfigurationManager.AppSettings[WX_MCHID_CheckCertificate];
            string nonceStr = Core.getNoncestr(input_charset);
            string sSign = "";
            string log = "";
            LogHelper.Info("PosId:" + request.PosId + pro + "<2.1.1.1>处理线下线上店:" + request.ShopId + " 验证地址【 " + url + "】 MchId[" + mch_id_a + "]", "");
            try
            {
                SortedDictionary<string, string> sPara = new SortedDictionary<string, string>();
                sPara.Add("appid", appId);//公用，公众账号ID
                // sub_appid is always sent as an empty string, so it appears in the signed field
                // set.
                sPara.Add("sub_appid", sub_appid);//非必传，子商户公众账号ID  一般集团不会用到
                sPara.Add("mch_id", mch_id_a);//公用，商户名，微信支付分配的商户号
                //商户大于XXX时，可选此子商户    //格式为."00001717"
                if (request.Mch_Id == null || request.Mch_Id == "")
                    sPara.Add("sub_mch_id", Config.Mch_id);
                else
                    sPara.Add("sub_mch_id", request.Mch_Id);

                // auth_code comes from BuyerCode, which this method does not check for null or
                // empty before signing.
                sPara.Add("auth_code", request.BuyerCode);//必传，扫码支付授权码，设备读取用户终端或被扫客户端的条码或者二维码中的数字
                sPara.Add("nonce_str", nonceStr);//公用，随机字符串，不长于32位。
                //微信签名的密匙
                Dictionary<string, string> dicPara = new Dictionary<string, string>();
                dicPara = BuildRequest.BuildRequestPara_wx(sPara, sign_type, key, input_charset);
                sSign = Core.CreateLinkString(dicPara);
                LogHelper.Info("PosId:" + request.PosId + pro + "<2.3>请求数据:【2018.05.14】" + sSign.ToString(), "");
                log = Core.Post(request.PosId, url, dicPara, certificateKey, certificate, false);
                LogHelper.Info("PosId:" + request.PosId + pro + "<2.7>返回数据:" + log, "");
                PosO2OResponse_wx rep_wx = new PosO2OResponse_wx();
                analyzeXML(log, rep_wx);
                if ("FAIL".Equals(rep_wx.Return_code))
                {
                    response.returnMsg = "微信获取OpenId" + rep_wx.Return_msg;
                    LogHelper.Info("PosId:" + request.PosId + pro + "<4.1> 错误:" + response.returnMsg, "");
                    return -1;
                }
                if ("FAIL".Equals(rep_wx.Result_code))
                {
                    response.returnMsg = "微信获取OpenId" + rep_wx.Err_code_des + "(" + analyzeError(rep_wx.Err_code) + ")";
                    LogHelper.Info("PosId:" + request.PosId + pro + "<4.2> 错误:" + response.returnMsg, "");
                    return -1;
                }
                // As in the certificate check, only return_code must be SUCCESS; a missing
                // result_code still passes.
                if (!("SUCCESS".Equals(rep_wx.Return_code)))
                {
                    response.returnMsg = "微信获取OpenId失败";
                    return -1;
                }
                response.returnMsg = "微信获取OpenId成功";
                response.actTotalFee = 0;
                response.couponFee = 0;
                response.couponFee_Shop = 0;
                response.outRefundNo = "";
                response.refundId = "";
                response.outTradeNo = rep_wx.Out_trade_no;
                response.tradeState = rep_wx.Trade_state;
                response.transactionId = rep_wx.Transaction_id;
                // The openid from the reply is returned in userId; the amounts are zeroed.
                response.userId = rep_wx.Openid;
                LogHelper.Info("PosId:" + request.PosId + pro + "<3.1> 操作成功 :", "");
                return 0;
            }
            catch (Exception ex)
            {
                response.returnMsg = "异常:" + ex.Message;
                LogHelper.Info("PosId:" + request.PosId + pro + "<4.5> 错误:" + response.returnMsg, "");
                return -1;
            }
            finally
            {
            }
        }
        /// <summary>
        /// 取配置的方法
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int PosPay_GetCFG(P_PosO2OPay request, out R_PosO2OPay response)
        {
            // Logs with the sale's labels, and then loads the WeChat Pay configuration for this
            // terminal.
            string input = "收款台[" + request.PosId + " ] 外部订单[" + request.OutTradeNo + " ] 消费金额[" + request.TotalFee + " ] 付款码[" + request.BuyerCode + "]";
            LogHelper.Info("PosId:" + request.PosId + " appSale:WXSale input:" + input, "");
            string pro = "[微信]<获取支付平台的配置>";
            LogHelper.Info("PosId:" + request.PosId + pro + "<2.2>处理参数:" + input, "");
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Timed like the other calls, although DoPosPay_GetCFG makes no network request.
            int result = DoPosPay_GetCFG(request, out response);
            //操作结果返回处理
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            string procBack = "";
            procBack = response.returnMsg;
            LogHelper.Info("PosId:" + request.PosId + " appSale:WXSale processTime:" + processTime +
                " result:" + result + " procBack:" + procBack, "");
            return result;
        }
        /// <summary>
        /// 获取微信配置
        /// </summary>
        /// <param name="posId"></param>
        /// <param name="sPath"></param>
        /// <param name="shopId"></param>
        /// <param name="config"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static int DoGetWXpayConfig(string posId, string sPath, int shopId, out MobilePayConfig config, out string message)
        {
            // Builds the config through IniData and returns 0 with an empty message; shopId is
            // written to the log.
            message = "";
            config = new MobilePayConfig();
            IniData(ref config);
            string pro = "[取配置信息_微信]";
            LogHelper.Info("PosId:" + posId + pro + "<1.1> 店代码[" + shopId + "]", "");
            return 0;
        }


        /// <summary>
        /// 取配置信息的方法
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private static int DoPosPay_GetCFG(P_PosO2OPay request, out R_PosO2OPay response)
        {
            // Packs the configuration into the response. outRefundNo gets
            // "KEY=…|MERID=…|SELLER=…|SUBJECT=…" built from key, merchant, seller and subject, and
            // qrString gets url. With the blank values IniData sets, outRefundNo reads
            // "KEY=|MERID=|SELLER=|SUBJECT=".
            int result = -1;
            string pro = "[微信]<获取支付平台的配置>";
            response = new R_PosO2OPay();
            LogHelper.Info("PosId:" + request.PosId + pro + "<2.1.1.1>", "");
            try
            {
                // shopId is fixed at 0, so the configuration request does not depend on
                // request.ShopId.
                int shopId = 0;
                string message = "";
                MobilePayConfig config = new MobilePayConfig();
                // The return code of DoGetWXpayConfig decides success; its message is appended
                // only on failure.
                result = DoGetWXpayConfig(request.PosId, "", shopId, out config, out message);
                if (result != 0)
                {
                    response.returnMsg = "微信取连接配置失败" + message;
                    LogHelper.Info("PosId:" + request.PosId + pro + "<4.1> 错误:" + response.returnMsg, "");
                    return -1;
                }
                response.returnMsg = "获取微信配置成功";
                response.actTotalFee = 0;
                response.couponFee = 0;
                response.couponFee_Shop = 0;
                response.outRefundNo = "";
                response.refundId = "";
                response.userId = config.log;
                // The four values are joined with '|' and no escaping, so a value containing '|'
                // or '=' would break parsing on the receiving side.
                response.outRefundNo = "KEY=" + config.key + "|MERID=" + config.merchant + "|SELLER=" + config.seller + "|SUBJECT=" + config.subject;
                response.qrString = config.url;
                response.tradeState = "";
                response.transactionId = "";
                response.userId = "";
                LogHelper.Info("PosId:" + request.PosId + pro + "<3.1> 操作成功 :", "");
                return 0;
            }
            catch(Exception ex)
            {
                response.returnMsg = "异常:" + ex.Message;
                LogHelper.Info("PosId:" + request.PosId + pro + "<4.5> 错误:" + response.returnMsg, "");
                return -1;
            }
            finally
            {

            }

        }



        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="sDevice"></param>
        /// <param name="sPath"></param>
        /// <param name="sDate"></param>
        /// <param name="sSaveType"></param>
        /// <param name="wxTranList"></param>
        /// <returns></returns>
        public static int SaveWXDataList(string sDevice, string sPath, string sDate, string sSaveType, List<WXDetail> wxTranList)
        {
            int result = -1;

            return result;
        }
        /// <summary>
        /// 处理XML 保存数据
        /// </summary>
        /// <param name="sDevice"></param>
        /// <param name="sPath"></param>
        /// <param name="sDate"></param>
        /// <param name="sSaveType"></param>
        /// <param name="sour"></param>
        /// <returns></returns>
        public static int ProcWXXML(string sDevice, string sPath, string sDate, string sSaveType, string sour)
        {
            // Turns a downloaded statement into WXDetail records and passes the list to
            // SaveWXDataList. Each record fills up to 24 named columns by position, and columns
            // after the 24th are ignored. An empty result returns -1 without calling the save
            // step.
            int result = -1;
            WXDetail wxTranInfo = new WXDetail();
            List<WXDetail> wxTranList = new List<WXDetail>();

            string pro = "处理字符串";
            LogHelper.Info(pro + "<1.1.1> 输入字符串的长度:" + System.Linq.Enumerable.Count(sour), "");
            // Commas become spaces before splitting, so the header's column names separate on
            // spaces. A comma inside a value therefore turns into a space.
            string str = sour.Replace(",", " ");
            // The statement text is one flat list of fields separated by backticks, after commas
            // have been turned into spaces. Element 0 is the header line, and every record after
            // it takes exactly as many elements as the header has space-separated names. At least
            // three elements are required, because fields[1] and fields[2] are read for the log below.
            // With fewer, an IndexOutOfRangeException escapes to the caller's catch block.
            string[] fields = str.Split('`');
            // The header's space-separated names set the record width. Example: a header of 3
            // names over 8 fields gives records from fields 1–3 and 4–6; field 7 alone is
            // incomplete and dropped.
            string[] tran_Col = fields[0].Split(' ');
            string col = "";
            bool blExcp = true;
            // This is the index in fields of the first field of the current record. It starts at 1
            // to skip the header and grows by tran_Col.Length after each record.
            int iStartIdx = 1;
            int i = 0, Idx = 0, Idx1 = 0;

            // iNum is the number of backtick-separated elements, header included. It bounds the
            // outer loop and selects the last two elements for the diagnostic log.
            int iNum = fields.Length;
            LogHelper.Info(pro + "<1.1.2> 准备处理的字符串长Length:" + iNum + " 字符串计数count:" + System.Linq.Enumerable.Count(fields) + " 去空格后的长:" + System.Linq.Enumerable.Count(str), "");
            // These splits exist only to log the sizes of the first three and last two elements,
            // which helps show where the trailing summary begins.
            string[] col1 = fields[0].Split(' ');
            string[] col2 = fields[1].Split(' ');
            string[] col3 = fields[2].Split(' ');
            string[] col4 = fields[iNum - 2].Split(' ');
            string[] col5 = fields[iNum - 1].Split(' ');
            LogHelper.Info(pro + "<1.1.3> 序号0[" + fields[0] + "] 长" + col1.Length + " 序号1:" + fields[1] + "] 长" + col2.Length + " 序号2:" + fields[2] + "] 长" + col3.Length +
                "  最后二项:" + fields[iNum - 2] + "] 长" + col4.Length + "  最后一项:" + fields[iNum - 1] + "] 长" + col5.Length + " ", "");
            // k moves through the elements one record at a time. The k update at the end of the
            // body, plus the loop's own k++, advances it by exactly tran_Col.Length per pass.
            for (int k = 0; k < iNum; k++)
            {

                i = 0;
                blExcp = true;
                //进一行一行的处理回来的文件 按逗号分
                wxTranInfo = new WXDetail();
                // Columns are read at iStartIdx + i. A record stops as soon as an index reaches
                // fields.Length, leaving blExcp false so the record is not added.
                for (i = 0; i < tran_Col.Length; i++)
                {
                    Idx = fields.Length;
                    Idx1 = i + iStartIdx;
                    // When the record would run past the end of fields, it is marked incomplete and
                    // abandoned. The trailing summary lines of the statement normally end parsing
                    // this way, so a record that is cut short is never added.
                    if (Idx > Idx1)
                        if (fields[i + iStartIdx] != null)
                            col = fields[i + iStartIdx];
                        else
                        {
                            col = "";
                            blExcp = false;
                        }
                    else
                    {
                        col = "";
                        blExcp = false;
                    }
                    if (!blExcp)
                    {
                        break;
                    }
                    // Column 0 is the trade time. The continue skips the if chain below for it,
                    // which would not match anyway.
                    if (i == 0)
                    {
                        wxTranInfo.tradeTime = col;
                        continue;
                    }
                    // Columns map strictly by position, so the statement's column order must match
                    // this chain. If the header has fewer names than a field needs, that WXDetail
                    // field stays unset.
                    if (i == 1) wxTranInfo.publicAccount = col;
                    else if (i == 2) wxTranInfo.merchantNo = col;
                    else if (i == 3) wxTranInfo.subMerchantNo = col;
                    else if (i == 4) wxTranInfo.deviceNo = col;
                    else if (i == 5) wxTranInfo.wxOrderNo = col;
                    else if (i == 6) wxTranInfo.merchantOrderNo = col;
                    else if (i == 7) wxTranInfo.userNo = col;
                    else if (i == 8) wxTranInfo.tranType = col;
                    else if (i == 9) wxTranInfo.tranStatus = col;
                    else if (i == 10) wxTranInfo.payingBank = col;
                    else if (i == 11) wxTranInfo.moneyType = col;
                    else if (i == 12) wxTranInfo.totalMoney = col;
                    else if (i == 13) wxTranInfo.luckyMoneyCompany = col;
                    else if (i == 14) wxTranInfo.wxBackOrderNo = col;
                    else if (i == 15) wxTranInfo.merchantBackOrderNo = col;
                    else if (i == 16) wxTranInfo.backMoney = col;
                    else if (i == 17) wxTranInfo.backLuckyMoneyCompany = col;
                    else if (i == 18) wxTranInfo.backType = col;
                    else if (i == 19) wxTranInfo.backStatus = col;
                    else if (i == 20) wxTranInfo.merchantName = col;
                    else if (i == 21) wxTranInfo.merchantData = col;
                    else if (i == 22) wxTranInfo.serviceCharge = col;
                    else if (i == 23)
                    {
                        // The rate keeps only the text up to and including the first '%', so
                        // "0.60% " followed by a line break becomes "0.60%". A value without '%'
                        // makes IndexOf return -1 and Substring throw, and the exception reaches
                        // the caller's catch.
                        string tempCol = "";
                        tempCol = col.Substring(0, col.IndexOf('%'));
                        tempCol = tempCol + "%";
                        wxTranInfo.tranRate = CommonUtils.StandString2(tempCol);
                    }
                }
                // Each record is serialised to JSON only for logging, whether or not it is
                // complete.
                string json11 = JsonHelper.ToJson(wxTranInfo);
                if (blExcp) LogHelper.Info(pro + "<1.2.1> 检查正确时  第" + k + "行 " + json11 + "", "");
                else LogHelper.Info(pro + "<1.2.2> 检查错误时  第" + k + "行 " + json11 + "", "");
                // Only records whose columns all fitted inside fields are kept. The cut-short
                // record at the end is logged and discarded.
                if (blExcp)
                {
                    wxTranList.Add(wxTranInfo);
                    LogHelper.Info(pro + "<1.2.3.1> 检查正确时  添加数据 数据条数:" + System.Linq.Enumerable.Count(wxTranList) + "", "");
                }
                // Once the list reaches 1044 records, every later pass also logs the last two
                // statement elements. This only affects logging.
                if (System.Linq.Enumerable.Count(wxTranList) >= 1044)
                {
                    LogHelper.Info(pro + "<1.2.3.2> 现在的条数是1044 要开始检查了 :" + System.Linq.Enumerable.Count(wxTranList) +
                        " 最后二项:" + fields[iNum - 2] + "]  最后一项:" + fields[iNum - 1] + "] ", "");
                }
                // Adding tran_Col.Length − 1 here and 1 in the loop header moves k to the next
                // record's start. iStartIdx moves by the same amount so the two stay in step.
                k = k + tran_Col.Length - 1;
                //每读完一行都加上
                iStartIdx = iStartIdx + tran_Col.Length;
            }

            // An empty list, for example a statement with only a header or with no complete
            // record, returns -1 and skips saving.
            if (wxTranList == null)
                return -1;
            else if (!(wxTranList.Count > 0))
                return -1;
            else
            {
                LogHelper.Info(pro + "<1.2.3.3> 数据总条数:" + wxTranList.Count.ToString() + "", "");
                result = SaveWXDataList(sDevice, sPath, sDate, sSaveType, wxTranList);

                return result;
            }
        }





        /// <summary>
        /// 取最大记录号头 (文件相关的操作)
        /// </summary>
        /// <param name="sDevice">机台号</param>
        /// <param name="sPath">文件路径</param>
        /// <param name="id">输出机台最大值</param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool GetMaxId(string sDevice, string sPath, out int id, out string message)
        {
            id = 0;
            message = "";
            int nums = 0;
            string pro = "[取最大记录号_WXZFJL_PT]";
            LogHelper.Info(pro + "<1.1>", "");
            try
            {
            }
            catch(Exception ex)
            {
                message = "取最大jlbh失败: " + ex.Message.ToString();
                LogHelper.Info(pro + "<4.1> 错误: " + message.ToString(), "");
                return false;
            }
            return true;
        }


        /// <summary>
        /// 解析返回结果
        /// </summary>
        /// <param name="xmlString">返回结果</param>
        /// <returns>PosO2OResponse</returns>
        private static void analyzeXML(string xmlString, PosO2OResponse_wx response)
        {
            // Reads the reply element by element. For each recognised tag it advances one node and
            // takes that node's Value, so the value must be text or CDATA placed directly after
            // the start tag.
            XmlTextReader reader = new XmlTextReader(xmlString, XmlNodeType.Document, null);
            // Setting XmlResolver to null stops the reader from resolving external DTDs or
            // entities referenced by the reply.
            reader.XmlResolver = null;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Unrecognised tags are ignored. A tag that appears more than once keeps the
                    // last non-empty value.
                    switch (reader.Name)
                    {
                        case "return_code":
                            reader.Read();
                            // An empty tag moves the reader to its end element, whose Value is
                            // empty, so the property keeps its earlier value.
                            if (reader.Value != "")
                            {
                                response.Return_code = reader.Value;
                            }
                            break;
                        // promotion_detail is stored as raw text. ReAssignData later passes it on
                        // in refundId for some platform versions.
                        case "promotion_detail":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Promotion_detail = reader.Value;
                            }
                            break;
                        case "return_msg":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Return_msg = reader.Value;
                            }
                            break;
                        case "result_code":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Result_code = reader.Value;
                            }
                            break;
                        case "err_code":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Err_code = reader.Value;
                            }
                            break;
                        case "err_code_des":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Err_code_des = reader.Value;
                            }
                            break;
                        case "openid":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Openid = reader.Value;
                            }
                            break;
                        case "total_fee":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Total_fee = reader.Value;
                            }
                            break;
                        case "coupon_fee":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Coupon_fee = reader.Value;
                            }
                            break;
                        case "transaction_id":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Transaction_id = reader.Value;
                            }
                            break;
                        case "out_trade_no":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Out_trade_no = reader.Value;
                            }
                            break;
                        case "trade_state":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Trade_state = reader.Value;
                            }
                            break;
                        case "out_refund_no":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Out_refund_no = reader.Value;
                            }
                            break;
                        case "refund_id":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Refund_id = reader.Value;
                            }
                            break;
                        case "refund_fee":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Refund_fee = reader.Value;
                            }
                            break;
                        case "coupon_refund_fee":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Coupon_refund_fee = reader.Value;
                            }
                            break;
                        case "refund_count":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Refund_count = reader.Value;
                            }
                            break;
                        case "code_url":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Code_Url = reader.Value;
                            }
                            break;
                        // time_end is stored as PayTime. DoPosPay_o2o_wx_Query formats it into
                        // outRefundNo.
                        case "time_end":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.PayTime = reader.Value;
                            }
                            break;
                    }
                }
            }
            reader.Close();
            // The second pass runs only when refund_count was found. It collects the numbered
            // per-refund tags, and with no count it returns right after the first pass.
            if (response.Refund_count == null || response.Refund_count == "") return;
            // A new reader is needed because XmlTextReader reads forward only and cannot restart
            // the first pass.
            reader =
                   new XmlTextReader(xmlString, XmlNodeType.Document, null);
            reader.XmlResolver = null;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // int.Parse throws on a non-numeric refund_count, and the exception reaches
                    // the calling Do method's catch. Example: a count of 2 checks the suffixes _0
                    // and _1 on every element.
                    int count = int.Parse(response.Refund_count);
                    for (int i = 0; i <= count - 1; i++)
                    {
                        // After a match the reader sits on the text node, whose empty Name matches
                        // no later index, so each element is collected at most once.
                        if (reader.Name == "out_refund_no_" + i)
                        {
                            reader.Read();
                            if (reader.Value != "")
                            {
                                // Values are appended in document order. The lists must already
                                // exist on the response object for Add to work.
                                response.Out_refund_nos.Add(reader.Value);
                            }
                            continue;
                        }
                        else if (reader.Name == "refund_id_" + i)
                        {
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Refund_ids.Add(reader.Value);
                            }
                            continue;
                        }
                        else if (reader.Name == "refund_channel_" + i)
                        {
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Refund_channels.Add(reader.Value);
                            }
                            continue;
                        }
                        else if (reader.Name == "refund_fee_" + i)
                        {
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Refund_fees.Add(reader.Value);
                            }
                            continue;
                        }
                        else if (reader.Name == "coupon_refund_fee_" + i)
                        {
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Coupon_refund_fees.Add(reader.Value);
                            }
                            continue;
                        }
                        else if (reader.Name == "refund_status_" + i)
                        {
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Refund_status.Add(reader.Value);
                            }
                            continue;
                        }
                    }
                }
            }
            reader.Close();
        }
        /// <summary>
        /// Maps known err_code values to Chinese descriptions used inside returnMsg. Any other
        /// code, including null, is returned unchanged, so an unknown code such as USERPAYING
        /// appears as the raw code in parentheses.
        /// </summary>
        private static string analyzeError(string error)
        {
            string ret = "";
            switch (error)
            {
                case "NOAUTH":
                    ret = "商户无权限";
                    break;
                case "AUTHCODEEXPIRE":
                    ret = "授权码已过期";
                    break;
                case "NOTENOUGH":
                    ret = "余额不足";
                    break;
                case "NOTSUPORTCARD":
                    ret = "不支持卡类型";
                    break;
                case "ORDERPAID":
                    ret = "商户订单已支付";
                    break;
                case "ORDERCLOSED":
                    ret = "订单已关闭";
                    break;
                case "BANKERROR":
                    ret = "银行系统异常";
                    break;
                case "SYSTEMERROR":
                    ret = "系统错误";
                    break;
                case "ORDERNOTEXIST":
                    ret = "订单不存在";
                    break;
                default:
                    ret = error;
                    break;
            }
            return ret;
        }
        /// <summary>
        /// Rewrites the response by platform version from CommonUtils.GetPlatVersion. VERSION_1 and
        /// unknown values leave descData untouched. VERSION_2 to VERSION_5 pack the version and the
        /// current outRefundNo and refundId into outRefundNo, then move Promotion_detail into
        /// refundId. Every path returns true.
        /// </summary>
        public static bool ReAssignData(PosO2OResponse_wx sourData, ref R_PosO2OPay descData)
        {
            int methodType = 0;
            bool result = false;
            // The platform version is read on every call, so a configuration change takes effect
            // on the next response without a restart here.
            string sSiteID = CommonUtils.GetPlatVersion();
            if (O2OData.VERSION_1.Equals(sSiteID))
            {
                methodType = 0;
                return true;
            }
            else if (O2OData.VERSION_2.Equals(sSiteID))
            {
                methodType = 1;
            }
            else if (O2OData.VERSION_3.Equals(sSiteID))
            {
                methodType = 1;
            }
            else if (O2OData.VERSION_4.Equals(sSiteID))
            {
                methodType = 1;
            }
            else if (O2OData.VERSION_5.Equals(sSiteID))
            {
                methodType = 1;
            }
            else
            {
                methodType = 0;
                return true;
            }
            // Only methodType 1 reaches this point, because the branches that set 0 have already
            // returned.
            if (methodType == 1)
            {
                string sConfig = "";
                string sOutRefundNo = "";
                string sRefundId = "";
                // The packed string must be built before either field is overwritten. Example:
                // version V, outRefundNo "R1" and refundId "W1" give the CONFIG_VERSION name, then
                // "=V|outRefundNo=R1|refundId=W1".
                sConfig = O2OData.CONFIG_VERSION + "=" + sSiteID + "|outRefundNo=" + descData.outRefundNo + "|refundId=" + descData.refundId;
                sOutRefundNo = sourData.Promotion_detail;
                // Callers on these versions find the original outRefundNo and refundId inside this
                // string, and the promotion detail in refundId.
                descData.outRefundNo = sConfig;   //取跳转的数据交叉传输
                descData.refundId = sOutRefundNo;    //优惠明细
                result = true;
                return result;
            }
            else
                return true;
        }
        /// <summary>
        /// Resets the seven listed config fields to empty strings and returns true.
        /// DoGetWXpayConfig uses it to produce the blank configuration it returns.
        /// </summary>
        public static bool IniData(ref MobilePayConfig config)
        {
            bool result = false;
            config.key = "";
            config.log = "";
            config.merchant = "";
            config.payChannel = "";
            config.seller = "";
            config.subject = "";
            config.url = "";
            result = true;
            return result;
        }

        #endregion
    }
}
