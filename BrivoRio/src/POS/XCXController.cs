/*
 * Serves payment endpoints under cyapi/b2c/payment: a payment callback, two routes that fetch
 * prepay parameters, a payment-state check and a list of usable payment methods. Apart from the
 * callback, each action parses its body through GetParamObject, falls back to SystemInfo.ddly when
 * the client sends an empty ddly, and calls an SMG_OrderCommProc method with the caller's
 * MemberId. A null MsgInfo then means code "0", and a set one supplies the code and message. Every
 * action times itself with a Stopwatch and writes one info log holding the result and the elapsed
 * milliseconds, and a thrown exception becomes code "2002".
 */
using System;
using System.Text;
using System.Web;
using System.Web.Http;
using CommonService;
using CommonService.Utils.Common;
using CommonService.PubData;
using Stimulsoft.Report;
using Stimulsoft.Report.Export;
using PlatformService.Proc;
using Newtonsoft.Json.Linq;
using System.Web.UI;
using static OrderService.Data.SMG_DataReqAndRes;
using static OrderService.Data.OrderCommReqAndRes;
using OrderService.Proc;

namespace BrivoRio.Controllers.POS
{
    /// <summary>
    /// Each Route below is appended to this prefix, giving for example
    /// cyapi/b2c/payment/wxparaminfo.
    /// </summary>
    [RoutePrefix("cyapi/b2c/payment")]
    public class XCXController : BaseController
    {
        
        /// <summary>
        /// 第三方交易前台返回接口(一次交易中可能有多个订单)
        /// </summary>
        [Route("wechat/61")]
        [HttpPost]
        public void PayReturn_WeCaht61()
        {
            string url = HttpContext.Current.Request.Url.LocalPath;
            System.Diagnostics.Stopwatch siWatch = new System.Diagnostics.Stopwatch();
            siWatch.Start();

            ResultInfo<object> result = new ResultInfo<object>();

            string curOrderNum = "";

            try
            {
                // The buffer is sized from InputStream.Length and filled by a single Read call.
                // The bytes are decoded with Encoding.Default and then URL-decoded before being
                // logged and passed on.
                byte[] byteArray = new byte[HttpContext.Current.Request.InputStream.Length];
                HttpContext.Current.Request.InputStream.Read(byteArray, 0, byteArray.Length);
                string postData = System.Text.Encoding.Default.GetString(byteArray);

                postData = HttpContext.Current.Server.UrlDecode(postData);

                LogHelper.Info("wechat/61", "获取回调结果", postData);

                // HasPayNew receives the whole decoded body, and the order number it returns
                // decides whether the success fields below are filled.
                curOrderNum = SMG_OrderCommProc.HasPayNew(postData);

                // The success fields are set only when HasPayNew returns null or empty. The method
                // returns void, so result is used only in the closing log line.
                if (string.IsNullOrEmpty(curOrderNum))
                {
                    result.Code = "0";
                    result.Msg = "操作成功";
                    result.Data = curOrderNum;
                    result.Data = MakeResponseData(result.Data);
                }
            }
            catch (Exception e)
            {
                // A failure here is logged with LogHelper.Info, and the "2002" result is carried
                // into the final log.
                LogHelper.Info(url, RequestId, "支付参数获取_异常!" + e.Message);
                result.Code = "2002";
                result.Msg = "支付参数获取_发生异常";
            }

            siWatch.Stop();
            string processTime = siWatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(url + "_response]" + "_processTime[" + processTime + "]" + "_",
                          RequestId, result);
        }

        /// <summary>
        /// 获取订单支付Weixin参数信息
        /// </summary>
        [Route("wxparaminfo")]
        [HttpPost]
        public ResultInfo<object> GetOrderPaymentParamInfo_WX()
        {
            string url = HttpContext.Current.Request.Url.LocalPath;
            System.Diagnostics.Stopwatch siWatch = new System.Diagnostics.Stopwatch();
            siWatch.Start();
            
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            bool bl = false;
            R_PaymentParamInfo resp = null;
            try
            {
                // The typed parse gives direct access to p.ddly. When msg comes back set, p is not
                // used.
                P_PaymentWeixinParamInfo p = GetParamObject<P_PaymentWeixinParamInfo>(url, true, out msg, true, true, true);

                if (msg == null)
                {
                    // A client that omits ddly or sends it empty gets SystemInfo.ddly in its place
                    // before the service call.
                    if (string.IsNullOrEmpty(p.ddly))
                    {
                        p.ddly = SystemInfo.ddly;
                    }
                    // This action and GetOrderPaymentParamInfo_ZFB make this same call with the
                    // same parameter type, so nothing in the controller tells the two routes
                    // apart.
                    bl = SMG_OrderCommProc.GetPreparePayInfo_WX_ZFB(MemberId, p, out resp, out msg);
                    if (bl)
                    {
                        result.Code = "0";
                        result.Data = resp;
                        result.Data = MakeResponseData(result.Data);
                    }
                    else
                    {
                        // On failure with a message, the service's own code is forwarded. Without
                        // one, "2001" is used so the response still carries a non-zero code.
                        if (msg != null)
                        {
                            result.Code = msg.code;
                            result.Msg = msg.msg;
                        }
                        else
                        {
                            result.Code = "2001";
                            result.Msg = "支付参数获取失败！";
                        }
                    }
                }
                else
                {
                    // On a parse failure, GetParamObject's code and message are returned unchanged
                    // and the service is never called.
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                }
            }
            catch (Exception e)
            {
                LogHelper.Error(url, RequestId,"支付参数获取_异常"+ e.Message);
                result.Code = "2002";
                result.Msg = "支付参数获取_发生异常";
            }

            siWatch.Stop();
            string processTime = siWatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(url + "_response]" + "_processTime[" + processTime + "]" + "_",
                          RequestId, result);

            return result;
        }

        /// <summary>
        /// 获取订单支付ZFB参数信息
        /// </summary>
        [Route("zfbparaminfo")]
        [HttpPost]
        public ResultInfo<object> GetOrderPaymentParamInfo_ZFB()
        {
            string url = HttpContext.Current.Request.Url.LocalPath;
            System.Diagnostics.Stopwatch siWatch = new System.Diagnostics.Stopwatch();
            siWatch.Start();

            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            bool bl = false;
            R_PaymentParamInfo resp = null;
            try
            {
                // Same steps as GetOrderPaymentParamInfo_WX, including the
                // P_PaymentWeixinParamInfo type, so a change to either action should be made in
                // both.
                P_PaymentWeixinParamInfo p = GetParamObject<P_PaymentWeixinParamInfo>(url, true, out msg, true, true, true);
                if (msg == null)
                {
                    if (string.IsNullOrEmpty(p.ddly))
                    {
                        p.ddly = SystemInfo.ddly;
                    }

                    bl = SMG_OrderCommProc.GetPreparePayInfo_WX_ZFB(MemberId, p, out resp, out msg);
                    if (bl)
                    {
                        result.Code = "0";
                        result.Data = resp;
                        result.Data = MakeResponseData(result.Data);
                    }
                    else
                    {
                        if (msg != null)
                        {
                            result.Code = msg.code;
                            result.Msg = msg.msg;
                        }
                        else
                        {
                            result.Code = "2001";
                            result.Msg = "支付参数获取失败！";
                        }
                    }
                }
                else
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                }
            }
            catch (Exception e)
            {
                LogHelper.Error(url, RequestId, "支付参数获取_异常" + e.Message);
                result.Code = "2002";
                result.Msg = "支付参数获取_发生异常";
            }

            siWatch.Stop();
            string processTime = siWatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(url + "_response]" + "_processTime[" + processTime + "]" + "_",
                           RequestId, result);

            return result;
        }

        /// <summary>
        /// 订单付款情况确认
        /// </summary>
        [Route("checkpaystate")]
        [HttpPost]
        public ResultInfo<object> CheckOrderBankPay()
        {
            string url = HttpContext.Current.Request.Url.LocalPath;
            System.Diagnostics.Stopwatch siWatch = new System.Diagnostics.Stopwatch();
            siWatch.Start();

            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;

            // queryState starts at 2 but reaches the client only if the service call runs. After a
            // parse failure Data stays unset.
            int queryState = 2;
            string orderId = string.Empty;
            string storeId = string.Empty;
            string ddly = string.Empty;

            try
            {
                JObject p = GetParamObject<JObject>(url, true, out msg, true, true, true);
                // The fields are read before msg is checked, so any object that was returned still
                // yields ddly, orderNum and storeId. The request key is orderNum, while the local
                // variable is orderId.
                if (p != null)
                {
                    ddly = JsonHelper.GetJObjectValue(p, "ddly");
                    orderId = JsonHelper.GetJObjectValue(p, "orderNum");
                    storeId = JsonHelper.GetJObjectValue(p, "storeId");
                }
                if (msg == null)
                {
                    if (string.IsNullOrEmpty(ddly))
                    {
                        ddly = SystemInfo.ddly;
                    }

                    // The trailing false is passed as is. The returned integer is wrapped in an
                    // anonymous object, so a result of 1 becomes { state = 1 } before
                    // MakeResponseData.
                    queryState = SMG_OrderCommProc.CheckOrderBankPay(MemberId, storeId, orderId, ddly, out msg, false);

                    result.Data = new { state = queryState };
                    result.Data = MakeResponseData(result.Data);
                }
                // msg is checked again after the call because CheckOrderBankPay can set it. In
                // that case the response carries the service's code while Data still holds the
                // state.
                if (msg != null)
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                }
                else
                {
                    result.Code = "0";
                }
            }
            catch (Exception e)
            {
                LogHelper.Error(url, RequestId, "付款情况确认-异常" + e.Message);
                result.Code = "2002";
                result.Msg = "付款情况确认_发生异常";
            }

            siWatch.Stop();
            string processTime = siWatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(url + "_response]" + "_processTime[" + processTime + "]" + "_",
                           RequestId, result);

            return result;
        }

        /// <summary>
        /// 获取订单付款方式可用列表
        /// </summary>
        [Route("paymentlist")]
        [HttpPost]
        public ResultInfo<object> GetOrderFkfsListInfo()
        {
            string url = HttpContext.Current.Request.Url.LocalPath;
            System.Diagnostics.Stopwatch siWatch = new System.Diagnostics.Stopwatch();
            siWatch.Start();

            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;

            string orderId = string.Empty;
            string storeId = string.Empty;
            string ddly = string.Empty;
            string terminalType = string.Empty;

            try
            {
                // Parsed as a JObject the same way as in checkpaystate, with terminalType as the
                // one extra key read.
                JObject p = GetParamObject<JObject>(url, true, out msg, true, true, true);
                if (p != null)
                {
                    ddly = JsonHelper.GetJObjectValue(p, "ddly");
                    orderId = JsonHelper.GetJObjectValue(p, "orderNum");
                    storeId = JsonHelper.GetJObjectValue(p, "storeId");
                    terminalType = JsonHelper.GetJObjectValue(p, "terminalType");
                }
                if (msg == null)
                {
                    if (string.IsNullOrEmpty(ddly))
                    {
                        ddly = SystemInfo.ddly;
                    }
                    // The list from GetOrderFkfsList goes straight into Data. If the call also
                    // sets msg, the check below turns the code non-zero while the list stays in
                    // Data.
                    result.Data = SMG_OrderCommProc.GetOrderFkfsList(MemberId, storeId, orderId, terminalType, ddly, out msg);

                    result.Data = MakeResponseData(result.Data);
                }

                // This is the single place the response code is decided, covering both a parse
                // failure and a message set by the service.
                if (msg != null)
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                }
                else
                {
                    result.Code = "0";
                }
            }
            catch (Exception e)
            {
                LogHelper.Error(url, RequestId, "付款情况确认-异常" + e.Message);
                result.Code = "2002";
                result.Msg = "付款情况确认_发生异常";
            }

            // As in every action, the duration and the final result are logged together even after
            // an exception, giving one entry per request.
            siWatch.Stop();
            string processTime = siWatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(url + "_response]" + "_processTime[" + processTime + "]" + "_",
                           RequestId, result);

            return result;
        }
    }
}
