/*
 * An ASP.NET Web API controller that exposes POST endpoints under cyapi/pos/mbyz for point-of-sale
 * card, coupon and member calls. Every action follows the same path. It reads the body through
 * GetParamObject, hands the parsed object to MBYZProc or to the ThirdPay helper class, and turns
 * the boolean result plus the MsgInfo error into a ResultInfo reply. On success the code is "0"
 * and the data goes through MakeResponseData; on failure the code, msg and tips come from the
 * error; an exception gives "2002". The writeBack, lpksale and lpkrefund actions chain a pre-save,
 * a gateway call and a write-back, and each step runs only after the previous one returned true.
 * No state is shared between actions; every value is a local of the current request, and the
 * elapsed time is logged against RequestId.
 */
using CommonService;
using CommonService.PubData;
using PubData = CommonService.PubData;
using System;
using System.Diagnostics;
using System.Web;
using System.Web.Http;
using ThirdPartyInterface.MBYZ;
using ThirdPartyInterface.ThirdPay;


namespace BrivoRio.Controllers.POS
{
    /// <summary>
    /// All routes below sit under this prefix, so for example the INFO action is reached by POST at
    /// cyapi/pos/mbyz/info; only POST is accepted because every action carries HttpPost.
    /// </summary>
    [RoutePrefix("cyapi/pos/mbyz")]
    public class mbyzController : BaseController
    {
        /// <summary>
        /// Member info lookup through MBYZProc.INFO, using the typed P_MBYZ_INFO request and
        /// R_MBYZ_INFO reply; the other single-call actions repeat this shape with different types.
        /// </summary>
        [Route("info")]
        [HttpPost]
        public ResultInfo<object> INFO()
        {
            // The local path is both the log key and the first argument to GetParamObject; it is
            // read before the try, so a failure here is not turned into a ResultInfo by this
            // action.
            String path = System.Web.HttpContext.Current.Request.Url.LocalPath;

            // The stopwatch covers parsing, the backend call and building the reply, and is read
            // once just before the final log line.
            Stopwatch timer = new Stopwatch();
            timer.Start();

            // The reply object is filled in place by whichever branch runs, and the same instance
            // is logged and returned.
            ResultInfo<object> result = new ResultInfo<object>();
            // Null means no error so far; GetParamObject assigns it through out, and MBYZProc.INFO
            // may replace it through ref.
            PubData.MsgInfo Err = null;
            PubData.R_MBYZ_INFO info = null;
            // Starting at false makes the failure branch run whenever parsing reports an error or
            // the backend call throws, because ret is then never set to true.
            bool ret = false;

            try
            {
                // The false argument is passed the same way by every action in this controller; a
                // non-null Err afterwards stops the backend call.
                PubData.P_MBYZ_INFO data = GetParamObject<PubData.P_MBYZ_INFO>(path, false, out Err);

                // When parsing fails, the backend is skipped, ret stays false, and the reply is
                // built from the parse error.
                if (Err == null)
                {
                    try
                    {
                        // Only a true return leads to a success reply; info is read only in that
                        // branch.
                        ret = MBYZProc.INFO(data, out info, ref Err);
                    }
                    catch (Exception ex)
                    {
                        // After this catch ret is still false, so control goes on to the failure
                        // branch below, which then sets Code, Msg and Tips from Err.
                        CommonService.LogHelper.Error(path, RequestId, "mbyz_info异常" + ex.Message);

                        result.Code = "2002";
                        result.Msg = "mbyz_info发生异常";
                    }
                }

                // Failure reply: the code, message and tips are copied straight from the MsgInfo
                // returned by parsing or by the backend call.
                if (ret == false)
                {
                    result.Code = Err.code;
                    result.Msg = Err.msg;
                    result.Tips = Err.tips;
                }
                else
                {
                    // "0" is the success code used by every action in this controller.
                    result.Code = "0";
                    result.Data = info;

                    // Data is first set to the raw result and then replaced by the value
                    // MakeResponseData returns, so the client receives that returned value.
                    result.Data = MakeResponseData(result.Data);
                }
            }
            catch (Exception ex)
            {
                // The outer catch handles anything thrown in the try that the inner catch does not
                // cover, including while the reply is being built, and replaces the reply with
                // code "2002".
                CommonService.LogHelper.Error(path, RequestId, "mbyz_info_异常" + ex.Message);

                result.Code = "2002";
                result.Msg = "mbyz_info_发生异常";
            }

            timer.Stop();
            // The elapsed time is formatted as milliseconds with a unit suffix; for 42 ms this
            // gives "42ms".
            string runTime = timer.ElapsedMilliseconds.ToString() + "ms";
            // For a path of /cyapi/pos/mbyz/info and 42 ms, the log text is
            // "/cyapi/pos/mbyz/info_response]_processTime[42ms]_", and the whole result object is
            // logged with it.
            LogHelper.Info(path + "_response]_processTime[" + runTime + "]_", RequestId, result);

            return result;
        }
        /// <summary>
        /// Card inquiry through MBYZProc.InquiryInfo, using P_MBYZ_INQUERY as the request type and
        /// R_MBYZ_INQUERY as the reply type.
        /// </summary>
        [Route("cardInquery")]
        [HttpPost]
        public ResultInfo<object> CardInquery()
        {
            // The local path is read before the try block, as in the other actions.
            String path = System.Web.HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> result = new ResultInfo<object>();
            PubData.MsgInfo Err = null;
            PubData.R_MBYZ_INQUERY info = null;
            bool ret = false;

            try
            {
                // Binds the body to the inquiry parameter type; a parse failure leaves Err set and
                // skips the backend call.
                PubData.P_MBYZ_INQUERY data = GetParamObject<PubData.P_MBYZ_INQUERY>(path, false, out Err);

                if (Err == null)
                {
                    try
                    {
                        // A single backend call with no side steps; its boolean alone decides
                        // between the success and failure replies.
                        ret = MBYZProc.InquiryInfo(data, out info, ref Err);
                    }
                    catch (Exception ex)
                    {
                        CommonService.LogHelper.Error(path, RequestId, "mbyz_InquiryInfo异常" + ex.Message);

                        result.Code = "2002";
                        result.Msg = "mbyz_InquiryInfo发生异常";
                    }
                }

                // Reached on a false return, on a parse error, or after the inner catch; the reply
                // fields come from Err in every case.
                if (ret == false)
                {
                    result.Code = Err.code;
                    result.Msg = Err.msg;
                    result.Tips = Err.tips;
                }
                else
                {
                    result.Code = "0";
                    result.Data = info;

                    result.Data = MakeResponseData(result.Data);
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error(path, RequestId, "mbyz_InquiryInfo_异常" + ex.Message);

                result.Code = "2002";
                result.Msg = "mbyz_InquiryInfo_发生异常";
            }

            timer.Stop();
            string runTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(path + "_response]_processTime[" + runTime + "]_", RequestId, result);

            return result;
        }

        [Route("writeBack")]
        [HttpPost]
        public ResultInfo<object> WriteBack()
        {
            // Counter write-back flow: pre-save, then the ServiceCash_desk call, then an update of
            // the order details with the amount it returned.
            String path = System.Web.HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> result = new ResultInfo<object>();
            PubData.MsgInfo Err = null;
            PubData.R_MBYZ_ServiceCash_desk info = null;
            bool ret = false;

            try
            {
                // The same P_MBYZ_ServiceCash_desk object is passed to all three steps below, so
                // each step sees the same request values.
                PubData.P_MBYZ_ServiceCash_desk data = GetParamObject<PubData.P_MBYZ_ServiceCash_desk>(path, false, out Err);

                if (Err == null)
                {
                    try
                    {
                        // The pre-save must succeed before the gateway is called; if it returns
                        // false, neither later step runs and the reply comes from Err.
                        ret = MBYZProc.PreSave(data,  ref Err); //预保存
                        if (ret)
                        {
                            // info is filled only by this call, which is why the update step below
                            // runs only when this call returned true.
                            ret = MBYZProc.ServiceCash_desk(data, out info, ref Err);
                            // Example: if ServiceCash_desk returns true with amount 80, Update
                            // receives 80 and the reply carries that info; if it returns false,
                            // Update is skipped and ret stays false.
                            if (ret)
                            {
                                //回写柜台券后金额至订单明细
                                ret = MBYZProc.Update(data, info.amount, ref Err);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        CommonService.LogHelper.Error(path, RequestId, "mbyz_ServiceCash_desk异常" + ex.Message);
                        // ret must be reset because PreSave or ServiceCash_desk may already have
                        // set it to true before a later step threw; without the reset the success
                        // branch would return code "0".
                        ret = false;

                        result.Code = "2002";
                        result.Msg = "mbyz_ServiceCash_desk发生异常";
                    }
                }

                // Any false in the chain (pre-save, gateway or update) ends up here, and the reply
                // uses whatever Err holds at that point.
                if (ret == false)
                {
                    result.Code = Err.code;
                    result.Msg = Err.msg;
                    result.Tips = Err.tips;
                }
                else
                {
                    result.Code = "0";
                    // On success the data sent back is the gateway result, not the outcome of the
                    // update step.
                    result.Data = info;

                    result.Data = MakeResponseData(result.Data);
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error(path, RequestId, "mbyz_ServiceCash_desk_异常" + ex.Message);

                result.Code = "2002";
                result.Msg = "mbyz_ServiceCash_desk_发生异常";
            }

            timer.Stop();
            string runTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(path + "_response]_processTime[" + runTime + "]_", RequestId, result);

            return result;
        }

        /// <summary>
        /// 礼品卡信息查询
        /// </summary>
        [Route("lpkinfo")]
        [HttpPost]
        public ResultInfo<object> LPKINFO()
        {
            // Card info lookup through MBYZProc.LPKINFO; unlike the sale and refund actions it
            // writes nothing back.
            String path = System.Web.HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> result = new ResultInfo<object>();
            PubData.MsgInfo Err = null;
            PubData.R_MBYZ_LPKINFO info = null;
            bool ret = false;

            try
            {
                // The request is bound to P_MBYZ_LPKINFO; the reply type is R_MBYZ_LPKINFO.
                PubData.P_MBYZ_LPKINFO data = GetParamObject<PubData.P_MBYZ_LPKINFO>(path, false, out Err);

                if (Err == null)
                {
                    try
                    {
                        // One backend call decides the reply; there is no pre-save or update step
                        // around it.
                        ret = MBYZProc.LPKINFO(data, out info, ref Err);
                    }
                    catch (Exception ex)
                    {
                        CommonService.LogHelper.Error(path, RequestId, "mbyz_lpkinfo异常" + ex.Message);

                        result.Code = "2002";
                        result.Msg = "mbyz_lpkinfo发生异常";
                    }
                }

                if (ret == false)
                {
                    result.Code = Err.code;
                    result.Msg = Err.msg;
                    result.Tips = Err.tips;
                }
                else
                {
                    result.Code = "0";
                    result.Data = info;

                    result.Data = MakeResponseData(result.Data);
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error(path, RequestId, "mbyz_lpkinfo_异常" + ex.Message);

                result.Code = "2002";
                result.Msg = "mbyz_lpkinfo_发生异常";
            }

            timer.Stop();
            string runTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(path + "_response]_processTime[" + runTime + "]_", RequestId, result);

            return result;
        }

        /// <summary>
        /// 墨博预消费
        /// </summary>
        [Route("lpksale")]
        [HttpPost]
        public ResultInfo<object> LPKSALE()
        {
            // Sale flow with the same three-step chain as writeBack, but the update also records
            // the trade number.
            String path = System.Web.HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> result = new ResultInfo<object>();
            PubData.MsgInfo Err = null;
            PubData.R_MBYZ_LPKSALE info = null;
            bool ret = false;

            try
            {
                // The parsed P_MBYZ_LPKSALE instance is shared by PreSave, LPKSALE and Update.
                PubData.P_MBYZ_LPKSALE data = GetParamObject<PubData.P_MBYZ_LPKSALE>(path, false, out Err);

                if (Err == null)
                {
                    try
                    {
                        // The PreSave overload used here takes the sale parameter type; a false
                        // return stops the chain before anything is sent to LPKSALE.
                        ret = MBYZProc.PreSave(data, ref Err); //预保存
                        if (ret)
                        {
                            // The trade amount and trade number used by the update come only from
                            // this call's output.
                            ret = MBYZProc.LPKSALE(data, out info, ref Err);
                            // Example: a sale returning tradeAmount 50 and tradeNo T1 leads to
                            // Update(data, 50, T1); the reply then carries the LPKSALE result as
                            // data.
                            if (ret)
                            {
                                //回写柜台券后金额至订单明细
                                ret = MBYZProc.Update(data, info.tradeAmount, info.tradeNo, ref Err);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        CommonService.LogHelper.Error(path, RequestId, "mbyz_lpkSALE异常" + ex.Message);
                        // The reset covers the case where PreSave or LPKSALE returned true before
                        // Update threw, so that the reply is not a success.
                        ret = false;

                        result.Code = "2002";
                        // This action uses a generic message on exceptions; the log line above
                        // carries the action-specific text.
                        result.Msg = "发生异常";
                    }
                }

                if (ret == false)
                {
                    // If Update returns false after a sale that succeeded, this branch still
                    // reports failure, using Err from the update step.
                    result.Code = Err.code;
                    result.Msg = Err.msg;
                    result.Tips = Err.tips;
                }
                else
                {
                    result.Code = "0";
                    result.Data = info;

                    result.Data = MakeResponseData(result.Data);
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error(path, RequestId, "mbyz_lpkSALE_异常" + ex.Message);

                result.Code = "2002";
                result.Msg = "发生异常";
            }

            timer.Stop();
            string runTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(path + "_response]_processTime[" + runTime + "]_", RequestId, result);

            return result;
        }

        /// <summary>
        /// 礼品卡退货
        /// </summary>
        [Route("lpkrefund")]
        [HttpPost]
        public ResultInfo<object> LPKREFUND()
        {
            // Refund flow: pre-save, then LPKREFUND, then an update of the order details with the
            // refund amount and refund number.
            String path = System.Web.HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> result = new ResultInfo<object>();
            PubData.MsgInfo Err = null;
            PubData.R_MBYZ_LPKREFUND info = null;
            bool ret = false;

            try
            {
                // The request is bound to P_MBYZ_LPKREFUND; all three steps get that same object.
                PubData.P_MBYZ_LPKREFUND data = GetParamObject<PubData.P_MBYZ_LPKREFUND>(path, false, out Err);

                if (Err == null)
                {
                    try
                    {
                        // The pre-save for the refund request runs first; a false return leaves
                        // the refund uncalled.
                        ret = MBYZProc.PreSave(data, ref Err); //预保存
                        if (ret)
                        {
                            // refundAmount and refundNo, which the update step needs, are
                            // available only after this call returns true.
                            ret = MBYZProc.LPKREFUND(data, out info, ref Err);
                            // Example: a refund returning refundAmount 30 and refundNo R1 leads to
                            // Update(data, 30, R1).
                            if (ret)
                            {
                                //回写券后金额,退款单号至订单明细
                                ret = MBYZProc.Update(data, info.refundAmount, info.refundNo, ref Err);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        CommonService.LogHelper.Error(path, RequestId, "mbyz_LPKREFUND异常" + ex.Message);
                        // The reset is needed because an earlier step may have set ret to true
                        // before the exception was thrown.
                        ret = false;

                        result.Code = "2002";
                        result.Msg = "发生异常";
                    }
                }

                if (ret == false)
                {
                    result.Code = Err.code;
                    result.Msg = Err.msg;
                    result.Tips = Err.tips;
                }
                else
                {
                    result.Code = "0";
                    // As in the other chained actions, the data returned is the result of the
                    // gateway step.
                    result.Data = info;

                    result.Data = MakeResponseData(result.Data);
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error(path, RequestId, "mbyz_LPKREFUND_异常" + ex.Message);

                result.Code = "2002";
                result.Msg = "发生异常";
            }

            timer.Stop();
            string runTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(path + "_response]_processTime[" + runTime + "]_", RequestId, result);

            return result;
        }

        /// <summary>
        /// 礼品卡状态查询
        /// </summary>
        [Route("lpkquery")]
        [HttpPost]
        public ResultInfo<object> LPKQUERY()
        {
            // Status query; it writes back to the order details only when the returned payStatus
            // is "1".
            String path = System.Web.HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> result = new ResultInfo<object>();
            PubData.MsgInfo Err = null;
            PubData.R_MBYZ_LPKQUERY info = null;
            bool ret = false;

            try
            {
                // The request is bound to P_MBYZ_LPKQUERY, which is passed both to the query and
                // to the status update.
                PubData.P_MBYZ_LPKQUERY data = GetParamObject<PubData.P_MBYZ_LPKQUERY>(path, false, out Err);

                if (Err == null)
                {
                    try
                    {
                        // A true return with any payStatus other than "1" still gives a success
                        // reply; the update is skipped and ret stays true.
                        ret = MBYZProc.LPKQUERY(data, out info, ref Err);
                        // The comparison is an exact string match, so for example "1" triggers the
                        // update while "0", an empty value or null does not.
                        if(ret&&info.payStatus=="1")//退货支付成功
                        {
                            // This Update overload takes only the request and no amount; when it
                            // returns false, the whole reply turns into a failure even though the
                            // query itself succeeded.
                            ret = MBYZProc.Update(data, ref Err); //订单明细回写状态为已退货
                        }
                    }
                    catch (Exception ex)
                    {
                        CommonService.LogHelper.Error(path, RequestId, "mbyz_LPKQUERY异常" + ex.Message);
                        // Reset because LPKQUERY may have returned true before Update threw.
                        ret = false;

                        result.Code = "2002";
                        result.Msg = "发生异常";
                    }
                }

                if (ret == false)
                {
                    result.Code = Err.code;
                    result.Msg = Err.msg;
                    result.Tips = Err.tips;
                }
                else
                {
                    result.Code = "0";
                    // On success the data is the query result whether or not the update ran, so
                    // the client can read payStatus itself.
                    result.Data = info;

                    result.Data = MakeResponseData(result.Data);
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error(path, RequestId, "mbyz_LPKQUERY_异常" + ex.Message);

                result.Code = "2002";
                result.Msg = "mbyz_LPKQUERY_发生异常";
            }

            timer.Stop();
            string runTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(path + "_response]_processTime[" + runTime + "]_", RequestId, result);

            return result;
        }

        [Route("infoNew")]
        [HttpPost]
        public ResultInfo<object> INFO_New()
        {
            // Member info through the ThirdPay helper class instead of MBYZProc; the request body
            // is passed through untyped.
            String path = System.Web.HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> result = new ResultInfo<object>();
            PubData.MsgInfo Err = null;
            // Typed as object because the ThirdPay helper decides the shape of the result.
            object info = null;
            bool ret = false;

            try
            {
                // Binding to object leaves all field handling to the ThirdPay helper; only the
                // parse error is checked here.
                object o = GetParamObject<object>(path, false, out Err);

                if (Err == null)
                {
                    try
                    {
                        // Err is passed by out here, so the helper must assign it on every normal
                        // return, possibly to null on success.
                        ret = ThirdPartyInterface.ThirdPay.MoBoYunZhouProc.Proc_MemberSimpleInfo(o, out info, out Err);
                    }
                    catch (Exception ex)
                    {
                        CommonService.LogHelper.Error(path, RequestId, "mbyz_infoNew异常" + ex.Message);

                        result.Code = "2002";
                        result.Msg = "mbyz_info发生异常";
                    }
                }

                // A false return, a parse error, or an exception caught by the inner handler all
                // lead to this branch.
                if (ret == false)
                {
                    result.Code = Err.code;
                    result.Msg = Err.msg;
                    result.Tips = Err.tips;
                }
                else
                {
                    result.Code = "0";
                    result.Data = info;

                    result.Data = MakeResponseData(result.Data);
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error(path, RequestId, "mbyz_info_异常" + ex.Message);

                result.Code = "2002";
                result.Msg = "mbyz_info_发生异常";
            }

            timer.Stop();
            string runTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(path + "_response]_processTime[" + runTime + "]_", RequestId, result);

            return result;
        }

        [Route("couponsn")]
        [HttpPost]
        public ResultInfo<object> CouponSn()
        {
            // Coupon lookup through the ThirdPay helper's Proc_CouponSn, with the same untyped
            // request handling as infoNew.
            String path = System.Web.HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> result = new ResultInfo<object>();
            PubData.MsgInfo Err = null;
            object info = null;
            bool ret = false;

            try
            {
                // The untyped body goes straight to the helper; nothing is checked here except the
                // parse error.
                object o = GetParamObject<object>(path, false, out Err);

                if (Err == null)
                {
                    try
                    {
                        
                        // The helper's boolean decides the reply; info is read only when it is
                        // true.
                        ret = ThirdPartyInterface.ThirdPay.MoBoYunZhouProc.Proc_CouponSn(o, out info, out Err);
                    }
                    catch (Exception ex)
                    {
                        // The inner catch logs a couponsn-specific message, while the outer catch
                        // below uses the info message text; the path in each log entry shows which
                        // action ran.
                        CommonService.LogHelper.Error(path, RequestId, "mbyz_couponsn异常" + ex.Message);

                        result.Code = "2002";
                        result.Msg = "mbyz_couponsn发生异常";
                    }
                }

                if (ret == false)
                {
                    result.Code = Err.code;
                    result.Msg = Err.msg;
                    result.Tips = Err.tips;
                }
                else
                {
                    result.Code = "0";
                    result.Data = info;

                    result.Data = MakeResponseData(result.Data);
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error(path, RequestId, "mbyz_info_异常" + ex.Message);

                result.Code = "2002";
                result.Msg = "mbyz_info_发生异常";
            }

            timer.Stop();
            string runTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(path + "_response]_processTime[" + runTime + "]_", RequestId, result);

            return result;
        }
        [Route("couponlist")]
        [HttpPost]
        public ResultInfo<object> CouponList()
        {
            // Coupon list by card number through Proc_CouponList_ByCardNo.
            String path = System.Web.HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> result = new ResultInfo<object>();
            PubData.MsgInfo Err = null;
            object info = null;
            bool ret = false;

            try
            {
                object o = GetParamObject<object>(path, false, out Err);

                if (Err == null)
                {
                    try
                    {
                        // The card number must be present in the untyped body in whatever form the
                        // helper expects; this action does not read it.
                        ret = ThirdPartyInterface.ThirdPay.MoBoYunZhouProc.Proc_CouponList_ByCardNo(o, out info, out Err);
                    }
                    catch (Exception ex)
                    {
                        // The log text and Msg here are the same strings that infoNew uses, so log
                        // entries are told apart by the path argument.
                        CommonService.LogHelper.Error(path, RequestId, "mbyz_infoNew异常" + ex.Message);

                        result.Code = "2002";
                        result.Msg = "mbyz_info发生异常";
                    }
                }

                if (ret == false)
                {
                    result.Code = Err.code;
                    result.Msg = Err.msg;
                    result.Tips = Err.tips;
                }
                else
                {
                    result.Code = "0";
                    result.Data = info;
                    result.Data = MakeResponseData(result.Data);
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error(path, RequestId, "mbyz_info_异常" + ex.Message);

                result.Code = "2002";
                result.Msg = "mbyz_info_发生异常";
            }

            timer.Stop();
            string runTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(path + "_response]_processTime[" + runTime + "]_", RequestId, result);

            return result;
        }
        [Route("couponlistbyphone")]
        [HttpPost]
        public ResultInfo<object> CouponListNew()
        {
            // Route couponlistbyphone maps to this method; clients call the route, not the method
            // name.
            String path = System.Web.HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> result = new ResultInfo<object>();
            PubData.MsgInfo Err = null;
            object info = null;
            bool ret = false;

            try
            {
                object o = GetParamObject<object>(path, false, out Err);

                if (Err == null)
                {
                    try
                    {
                        // Same flow as the card-number list, but it calls Proc_CouponList_ByPhone.
                        ret = ThirdPartyInterface.ThirdPay.MoBoYunZhouProc.Proc_CouponList_ByPhone(o, out info, out Err);
                    }
                    catch (Exception ex)
                    {
                        // This catch shares its log text with infoNew and couponlist; the path
                        // argument identifies which action ran.
                        CommonService.LogHelper.Error(path, RequestId, "mbyz_infoNew异常" + ex.Message);

                        result.Code = "2002";
                        result.Msg = "mbyz_info发生异常";
                    }
                }

                if (ret == false)
                {
                    result.Code = Err.code;
                    result.Msg = Err.msg;
                    result.Tips = Err.tips;
                }
                else
                {
                    result.Code = "0";
                    result.Data = info;

                    result.Data = MakeResponseData(result.Data);
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error(path, RequestId, "mbyz_info_异常" + ex.Message);

                result.Code = "2002";
                result.Msg = "mbyz_info_发生异常";
            }

            timer.Stop();
            string runTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(path + "_response]_processTime[" + runTime + "]_", RequestId, result);

            return result;
        }
        [Route("couponbatchwriteback")]
        [HttpPost]
        public ResultInfo<object> CouponBatchWriteBack()
        {
            // Batch coupon write-back through Proc_CouponBatchWriteBack; any write happens inside
            // the helper, and this action only reports its outcome.
            String path = System.Web.HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> result = new ResultInfo<object>();
            PubData.MsgInfo Err = null;
            object info = null;
            bool ret = false;

            try
            {
                object o = GetParamObject<object>(path, false, out Err);

                if (Err == null)
                {
                    try
                    {
                        // One call for the whole batch; this action gets back a single boolean,
                        // with no result per item.
                        ret = ThirdPartyInterface.ThirdPay.MoBoYunZhouProc.Proc_CouponBatchWriteBack(o, out info, out Err);
                    }
                    catch (Exception ex)
                    {
                        // The log and Msg strings are shared with infoNew; the path identifies the
                        // batch write-back action.
                        CommonService.LogHelper.Error(path, RequestId, "mbyz_infoNew异常" + ex.Message);

                        result.Code = "2002";
                        result.Msg = "mbyz_info发生异常";
                    }
                }

                if (ret == false)
                {
                    result.Code = Err.code;
                    result.Msg = Err.msg;
                    result.Tips = Err.tips;
                }
                else
                {
                    result.Code = "0";
                    result.Data = info;

                    result.Data = MakeResponseData(result.Data);
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error(path, RequestId, "mbyz_info_异常" + ex.Message);

                result.Code = "2002";
                result.Msg = "mbyz_info_发生异常";
            }

            timer.Stop();
            string runTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(path + "_response]_processTime[" + runTime + "]_", RequestId, result);

            return result;
        }
        [Route("getpostradedetail")]
        [HttpPost]
        public ResultInfo<object> GetPosTradeDetail()
        {
            // Query of POS trade details through Proc_GetPosTradeDetail.
            String path = System.Web.HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> result = new ResultInfo<object>();
            PubData.MsgInfo Err = null;
            object info = null;
            bool ret = false;

            try
            {
                object o = GetParamObject<object>(path, false, out Err);

                if (Err == null)
                {
                    try
                    {
                        // Read-only from this action's point of view: there is no pre-save or
                        // update around the call.
                        ret = ThirdPartyInterface.ThirdPay.MoBoYunZhouProc.Proc_GetPosTradeDetail(o, out info, out Err);
                    }
                    catch (Exception ex)
                    {
                        CommonService.LogHelper.Error(path, RequestId, "mbyz_GetPosTradeDetail异常" + ex.Message);

                        result.Code = "2002";
                        // The same user-facing message is used by both catches of this action, so
                        // only the log text shows whether the inner or the outer one ran.
                        result.Msg = "查询墨博券核销明细发生异常";
                    }
                }

                if (ret == false)
                {
                    result.Code = Err.code;
                    result.Msg = Err.msg;
                    result.Tips = Err.tips;
                }
                else
                {
                    result.Code = "0";
                    result.Data = info;

                    result.Data = MakeResponseData(result.Data);
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error(path, RequestId, "mbyz_GetPosTradeDetail_异常" + ex.Message);

                result.Code = "2002";
                result.Msg = "查询墨博券核销明细发生异常";
            }

            timer.Stop();
            string runTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(path + "_response]_processTime[" + runTime + "]_", RequestId, result);

            return result;
        }


        /// <summary>
        /// 专用购物卡消费
        /// </summary>
        [Route("gwksale")]
        [HttpPost]
        public ResultInfo<object> GWKSale()
        {
            // Sale through Proc_GWKsale; unlike lpksale, this action runs no pre-save or order
            // update of its own around the call.
            String path = System.Web.HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> result = new ResultInfo<object>();
            PubData.MsgInfo Err = null;
            object info = null;
            bool ret = false;

            try
            {
                // The untyped body is passed to the helper unchanged.
                object o = GetParamObject<object>(path, false, out Err);

                if (Err == null)
                {
                    try
                    {

                        // Any order write-back for this sale is left to the helper; this action
                        // only maps the boolean and Err into a reply.
                        ret = ThirdPartyInterface.ThirdPay.MoBoYunZhouProc.Proc_GWKsale(o, out info, out Err);
                    }
                    catch (Exception ex)
                    {
                        CommonService.LogHelper.Error(path, RequestId, "mbyz_GWKSale异常" + ex.Message);

                        result.Code = "2002";
                        result.Msg = "mbyz_GWKSale发生异常";
                    }
                }

                if (ret == false)
                {
                    // A parse error, a false return, or an inner exception all produce the reply
                    // from Err here.
                    result.Code = Err.code;
                    result.Msg = Err.msg;
                    result.Tips = Err.tips;
                }
                else
                {
                    result.Code = "0";
                    result.Data = info;

                    result.Data = MakeResponseData(result.Data);
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error(path, RequestId, "mbyz_GWKSale_异常" + ex.Message);

                result.Code = "2002";
                result.Msg = "mbyz_GWKSale_发生异常";
            }

            timer.Stop();
            string runTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(path + "_response]_processTime[" + runTime + "]_", RequestId, result);

            return result;
        }


        /// <summary>
        /// 专用购物卡退货
        /// </summary>
        [Route("gwkrefund")]
        [HttpPost]
        public ResultInfo<object> GWKRefund()
        {
            // Refund through Proc_GWKRefund, again as a single helper call with no local
            // write-back step.
            String path = System.Web.HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> result = new ResultInfo<object>();
            PubData.MsgInfo Err = null;
            object info = null;
            bool ret = false;

            try
            {
                // The untyped body is passed unchanged, as for gwksale.
                object o = GetParamObject<object>(path, false, out Err);

                if (Err == null)
                {
                    try
                    {

                        // Err is an out argument here, so it takes whatever value the helper
                        // assigns on return.
                        ret = ThirdPartyInterface.ThirdPay.MoBoYunZhouProc.Proc_GWKRefund(o, out info, out Err);
                    }
                    catch (Exception ex)
                    {
                        CommonService.LogHelper.Error(path, RequestId, "mbyz_GWKRefund异常" + ex.Message);

                        result.Code = "2002";
                        result.Msg = "mbyz_GWKRefund发生异常";
                    }
                }

                // A false return from the refund helper, a parse error, or an inner exception all
                // lead to this branch.
                if (ret == false)
                {
                    result.Code = Err.code;
                    result.Msg = Err.msg;
                    result.Tips = Err.tips;
                }
                else
                {
                    result.Code = "0";
                    result.Data = info;

                    result.Data = MakeResponseData(result.Data);
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error(path, RequestId, "mbyz_GWKRefund_异常" + ex.Message);

                result.Code = "2002";
                result.Msg = "mbyz_GWKRefund_发生异常";
            }

            timer.Stop();
            string runTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(path + "_response]_processTime[" + runTime + "]_", RequestId, result);

            return result;
        }


        /// <summary>
        /// 专用购物卡状态查询
        /// </summary>
        [Route("gwkquery")]
        [HttpPost]
        public ResultInfo<object> GWKQuery()
        {
            // Status query through Proc_GWKQuery; unlike lpkquery, it does not check any status
            // field or update order details here.
            String path = System.Web.HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> result = new ResultInfo<object>();
            PubData.MsgInfo Err = null;
            object info = null;
            bool ret = false;

            try
            {
                // The untyped body goes to the helper unchanged.
                object o = GetParamObject<object>(path, false, out Err);

                if (Err == null)
                {
                    try
                    {

                        // The helper's boolean alone decides success; whatever status it returns
                        // goes back to the client as data.
                        ret = ThirdPartyInterface.ThirdPay.MoBoYunZhouProc.Proc_GWKQuery(o, out info, out Err);
                    }
                    catch (Exception ex)
                    {
                        CommonService.LogHelper.Error(path, RequestId, "mbyz_GWKQuery异常" + ex.Message);

                        result.Code = "2002";
                        result.Msg = "mbyz_GWKQuery发生异常";
                    }
                }

                // Failure handling is the same as in every other action: the reply takes the code,
                // msg and tips from Err.
                if (ret == false)
                {
                    result.Code = Err.code;
                    result.Msg = Err.msg;
                    result.Tips = Err.tips;
                }
                else
                {
                    result.Code = "0";
                    result.Data = info;

                    // The query result goes through MakeResponseData like every other success
                    // reply in this controller.
                    result.Data = MakeResponseData(result.Data);
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error(path, RequestId, "mbyz_GWKQuery_异常" + ex.Message);

                result.Code = "2002";
                result.Msg = "mbyz_GWKQuery_发生异常";
            }

            timer.Stop();
            // Elapsed time is logged for this action in the same format as all the others, on both
            // success and handled failure.
            string runTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(path + "_response]_processTime[" + runTime + "]_", RequestId, result);

            return result;
        }
    }
}
