using CommonService;
using CommonService.PubData;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using ThirdPartyInterface.MAOKU;
using static ThirdPartyInterface.MAOKU.MaoKuProc;

namespace BrivoRio.Controllers.POS
{
    /// <summary>
    /// 对接猫酷控制器
    /// </summary>
    [RoutePrefix("zalbevo/pos/maoku")]
    public class maokuController : BaseController
    {
        /// <summary>
        /// 猫酷使用优/抵/券
        /// </summary>
        /// <returns></returns>
        [Route("processVoucher"), HttpPost]
        public ResultInfo<object> ProcessVoucher()
        {
            // LocalPath is the URL path without the query string, for example
            // /zalbevo/pos/maoku/processVoucher when the site runs at the root. It is handed to
            // GetParamObject and starts every log line this request writes, so log entries can be
            // matched to the route.
            var path = HttpContext.Current.Request.Url.LocalPath;

            // The stopwatch covers parsing, the remote call, persistence and building the
            // response. The logged time is therefore the whole action except the final log write.
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            var result = new ResultInfo<object>();
            // innerMsg serves as both the failure signal and its carrier. GetParamObject, PreSave
            // and Update each overwrite it through an out parameter, and whatever the last of them
            // wrote decides Msg and Tips of a failed response.
            MsgInfo innerMsg = null;
            // success starts false, so any path that never reaches the remote call (a parse error
            // or a PreSave rejection) falls into the failure branch.
            var success = false;
            // retMessage collects the text returned by MaoKuProc.ProcessVoucher. It is appended to
            // innerMsg.msg on failure and becomes Msg on success, then it is reused at the end as
            // the timing log prefix.
            var retMessage = "";
            // amount is filled by the remote call and forwarded to Update as text formatted with
            // the current culture. For example, 12.5 becomes "12.5" under a culture that uses a
            // dot for decimals.
            double amount = 0;
            // transID stays empty in this action; ProcessVoucher_V2 is the variant that receives
            // one back by ref before Update.
            var transID = "";
            //记录响应时间：
            string strProcessTime = "";
            // The outer try catches what escapes parameter parsing and response building.
            // Exceptions thrown by the MaoKuProc calls are caught by the inner try.
            try
            {
                // A non-null innerMsg after this call means the body could not be turned into
                // P_MAOKU_ProcessVoucher. In that case param is not touched and the failure branch
                // reports innerMsg.
                var param = GetParamObject<P_MAOKU_ProcessVoucher>(path, false, out innerMsg);
                if (innerMsg == null)
                {
                    try
                    {
                        // PreSave runs before anything is sent out. When it returns false, the
                        // remote call and Update are both skipped, success stays false, and the
                        // innerMsg PreSave wrote becomes the reported reason.
                        if (MaoKuProc.PreSave(param, out innerMsg))
                        {
                            // The voucher fields go one by one rather than as the param object.
                            // retMessage and amount come back by ref, and a false return leaves
                            // success false, so Update is never reached.
                            success = MaoKuProc.ProcessVoucher(param.VCode, param.Verification, param.McShopID, param.CrmShopID, param.DevShopID, param.POSID, param.TradeSerialNo, param.OrderNo, param.ThirdOperator, param.guid, ref retMessage, ref amount);
                            // Update runs only after the remote use returned true, so a rejected
                            // voucher writes nothing. If Update returns false, the action reports
                            // failure with Update's innerMsg although ProcessVoucher had returned
                            // true.
                            if (success)
                            {
                                //进行持久化处理：
                                success = MaoKuProc.Update(param, amount.ToString(), transID, out innerMsg);
                            }
                        }

                    }
                    catch (Exception exp)
                    {
                        // The exception text goes only to the error log, not into the response
                        // message. success keeps whatever value it held before the throw, and the
                        // branch that follows is chosen from that value.
                        LogHelper.Error(path, RequestId, " MaoKuProc.ProcessVoucher异常" + exp.Message, "");
                        result.Code = "2002";
                        result.Msg = "发生异常";
                    }
                }

                // In the failure branch, Msg is innerMsg.msg followed directly by retMessage with
                // no separator. For example, msg "A" and retMessage "B" give "AB", and msg "A"
                // with an empty retMessage gives just "A".
                if (!success)
                {
                    result.Code = "-1";
                    if (innerMsg != null)
                    {
                        result.Msg = innerMsg.msg + retMessage;
                        result.Tips = innerMsg.tips;
                    }
                    else
                    {
                        // With no innerMsg, the remote call's own text is the only message, and
                        // Tips is left unset.
                        result.Msg = retMessage;
                    }
                }
                else
                {

                    // Code "0" marks success. This action sends back no data, only the message
                    // from the remote call.
                    result.Code = "0";
                    result.Data = null;
                    result.Msg = retMessage;
                }
            }
            catch (Exception exp)
            {
                // Only exceptions outside the inner try end here, such as one from GetParamObject
                // or from building the response, so the 2002 code and this fixed message are what
                // the client receives for them.
                LogHelper.Error(path, RequestId, " MaoKuProc.ProcessVoucher_异常" + exp.Message, "");
                result.Code = "2002";
                result.Msg = " MaoKuProc.ProcessVoucher_发生异常";
            }

            // The watch stops after the response object is complete, so the measured time does not
            // include the log write that follows.
            sw.Stop();
            //记录响应时间：
            strProcessTime = sw.ElapsedMilliseconds.ToString() + "ms";
            // retMessage is reused as the log prefix. result.Msg already references the earlier
            // string, so reassigning the variable does not change the response. With 37 ms
            // elapsed, the prefix reads <path>_response]_processTime[37ms]_.
            retMessage = path + "_response]_processTime[" + strProcessTime + "]_";
            // One info entry per request records the timing prefix, RequestId and the whole result
            // object, on success and failure alike.
            LogHelper.Info(retMessage, RequestId, result);
            return result;
        }

        /// <summary>
        /// 猫酷退使用的优/抵/券
        /// </summary>
        /// <returns></returns>
        [Route("cancelVoucher"), HttpPost]
        public ResultInfo<object> CancelVoucher()
        {
            // Same path capture and timing scheme as processVoucher; this action reverses a
            // voucher use instead of making one.
            var path = HttpContext.Current.Request.Url.LocalPath;

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            var result = new ResultInfo<object>();
            MsgInfo innerMsg = null;
            var success = false;
            var retMessage = "";

            //记录响应时间：
            string strProcessTime = "";
            try
            {
                // The body is read as P_MAOKU_CancelVoucher. A non-null innerMsg skips the whole
                // cancel sequence and goes straight to the failure branch.
                var param = GetParamObject<P_MAOKU_CancelVoucher>(path, false, out innerMsg);
                if (innerMsg == null)
                {
                    try
                    {
                        // PreSave_Cancel gates the cancel the way PreSave gates a use. A false
                        // return skips CancelVoucher and Update_Cancel and reports the innerMsg it
                        // wrote.
                        if (MaoKuProc.PreSave_Cancel(param, out innerMsg))
                        {
                            // The whole param object goes to CancelVoucher, and only retMessage
                            // comes back. That is why the success response of this route carries
                            // no Data.
                            success = MaoKuProc.CancelVoucher(param, ref retMessage);
                            // Update_Cancel runs only after the remote cancel returned true. Its
                            // out innerMsg replaces the one left by PreSave_Cancel, so an
                            // Update_Cancel failure reports its own reason.
                            if (success)
                            {
                                //持久化处理：
                                success = MaoKuProc.Update_Cancel(param, out innerMsg);
                            }
                        }

                    }
                    catch (Exception exp)
                    {
                        // Logged under the CancelVoucher label. success keeps its value from
                        // before the throw, which decides the branch taken next.
                        LogHelper.Error(path, RequestId, "MaoKuProc.CancelVoucher异常" + exp.Message, "");
                        result.Code = "2002";
                        result.Msg = "MaoKuProc.CancelVoucher发生异常";
                    }
                }

                // Same message rule as the other actions: innerMsg.msg immediately followed by
                // retMessage, or retMessage alone when innerMsg is null.
                if (!success)
                {
                    result.Code = "-1";
                    if (innerMsg != null)
                    {
                        result.Msg = innerMsg.msg + retMessage;
                        result.Tips = innerMsg.tips;
                    }
                    else
                    {
                        result.Msg = retMessage;
                    }
                }
                else
                {

                    // Success returns Code "0" and the remote message, with Data null.
                    result.Code = "0";
                    result.Data = null;
                    result.Msg = retMessage;
                }
            }
            catch (Exception exp)
            {
                // Exceptions outside the inner try, such as a parsing error, end here with code
                // 2002.
                LogHelper.Error(path, RequestId, "MaoKuProc.CancelVoucher_异常" + exp.Message, "");
                result.Code = "2002";
                result.Msg = "MaoKuProc.CancelVoucher_发生异常";
            }

            //记录响应时间：
            sw.Stop();
            strProcessTime = sw.ElapsedMilliseconds.ToString() + "ms";
            // Same prefix form as the other actions, for example
            // <path>_response]_processTime[12ms]_ for a 12 ms request.
            retMessage = path + "_response]_processTime[" + strProcessTime + "]_";
            LogHelper.Info(retMessage, RequestId, result);
            return result;
        }

        /// <summary>
        /// 猫酷校验优/抵/券
        /// </summary>
        /// <returns></returns>
        [Route("queryVoucher"), HttpPost]
        public ResultInfo<object> QueryVoucher()
        {
            var path = HttpContext.Current.Request.Url.LocalPath;

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            var result = new ResultInfo<object>();
            MsgInfo innerMsg = null;
            // ret_data receives the coupon details by ref from MaoKuProc.QueryVoucher. It is
            // placed in the response only when the call returns true.
            MaoKuProc.CouponInfo ret_data = null;
            var success = false;
            var retMessage = "";

            //记录响应时间：
            string strProcessTime = "";
            try
            {
                // The body maps straight onto MaoKuProc.VoucherInfo. No PreSave or Update step
                // surrounds the call in this action.
                var param = GetParamObject<MaoKuProc.VoucherInfo>(path, false, out innerMsg);
                if (innerMsg == null)
                {
                    //优惠券校验：
                    try
                    {
                        // A single call checks the voucher. On true, ret_data holds the CouponInfo
                        // and retMessage the remote text; on false, the failure branch uses
                        // retMessage, since innerMsg is still null.
                        success = MaoKuProc.QueryVoucher(param, ref ret_data, ref retMessage);
                    }
                    catch (Exception exp)
                    {
                        // The exception message is written only to the log; the response text is
                        // taken from the branch selected by success afterwards.
                        LogHelper.Error(path, RequestId, "MaoKuProc.QueryVoucher异常" + exp.Message, "");
                        result.Code = "2002";
                        result.Msg = "MaoKuProc.QueryVoucher发生异常";
                    }
                }

                // Because no step after parsing sets innerMsg, a rejected voucher reports only
                // retMessage here.
                if (!success)
                {
                    result.Code = "-1";
                    if (innerMsg != null)
                    {
                        result.Msg = innerMsg.msg + retMessage;
                        result.Tips = innerMsg.tips;
                    }
                    else
                    {
                        result.Msg = retMessage;
                    }
                }
                else
                {
                    result.Code = "0";
                    // Data first holds the coupon and is then replaced by what MakeResponseData
                    // returns for it. The second value is what the client receives.
                    result.Data = ret_data;
                    result.Data = MakeResponseData(result.Data);
                    result.Msg = retMessage;
                }
            }
            catch (Exception exp)
            {
                // Reached only by exceptions from parsing or from building the response, which
                // produce code 2002.
                LogHelper.Error(path, RequestId, "MaoKuProc.QueryVoucher_异常" + exp.Message, "");
                result.Code = "2002";
                result.Msg = "MaoKuProc.QueryVoucher_发生异常";
            }

            //记录响应时间：
            sw.Stop();
            strProcessTime = sw.ElapsedMilliseconds.ToString() + "ms";
            // The timing prefix is built after the response is final, so it never leaks into
            // result.Msg.
            retMessage = path + "_response]_processTime[" + strProcessTime + "]_";
            LogHelper.Info(retMessage, RequestId, result);
            return result;
        }

        /// <summary>
        /// 猫酷导入销售数据接口
        /// </summary>
        /// <returns></returns>
        [Route("importSaleData"), HttpPost]
        public ResultInfo<object> ImportSaleData()
        {
            // Path and stopwatch set up as in the voucher actions; this route forwards sale data.
            var path = HttpContext.Current.Request.Url.LocalPath;
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            var result = new ResultInfo<object>();

            MsgInfo innerMsg = null;
            var success = false;
            var retMessage = "";
            // transID is filled by MaoKuProc.ImportData and is the only value handed back to the
            // caller.
            var transID = "";
            // rData stays null unless ImportData returns true, so a failed import never returns a
            // partially filled object.
            R_MAOKU_ImportSaleData rData = null;
            //记录响应时间：
            string strProcessTime = "";
            try
            {
                var param = GetParamObject<P_MAOKU_ImportSaleData>(path, false, out innerMsg);

                if (innerMsg == null)
                {
                    try
                    {
                        // ImportData sends the sale data and hands back a transaction id through
                        // transID and text through retMessage. No pre-save or update step is done
                        // by this controller.
                        success = MaoKuProc.ImportData(param, ref transID, ref retMessage);
                        if (success)
                        {
                            // A new R_MAOKU_ImportSaleData wraps the id. For example, transID "T1"
                            // gives Data with TransID "T1" before MakeResponseData runs.
                            rData = new R_MAOKU_ImportSaleData();
                            rData.TransID = transID;
                        }
                    }
                    catch (Exception exp)
                    {
                        // Logged with the ImportSaleData label; success remains as it was before
                        // the throw.
                        LogHelper.Error(path, RequestId, " MaoKuProc.ImportSaleData异常：" + exp.Message, "");
                        result.Code = "2002";
                        result.Msg = " MaoKuProc.ImportSaleData发生异常";
                    }
                }

                // Failure text follows the shared rule. A rejected import with no innerMsg shows
                // only the text ImportData put into retMessage.
                if (!success)
                {
                    result.Code = "-1";
                    if (innerMsg != null)
                    {
                        result.Msg = innerMsg.msg + retMessage;
                        result.Tips = innerMsg.tips;
                    }
                    else
                    {
                        result.Msg = retMessage;
                    }
                }
                else
                {
                    result.Code = "0";
                    // The wrapped id is passed through MakeResponseData, and its return value
                    // replaces Data.
                    result.Data = rData;
                    result.Data = MakeResponseData(result.Data);
                    result.Msg = retMessage;
                }
            }
            catch (Exception exp)
            {
                // Outer catch for parsing and response building, producing code 2002.
                LogHelper.Error(path, RequestId, " MaoKuProc.ImportSaleData_异常" + exp.Message, "");
                result.Code = "2002";
                result.Msg = " MaoKuProc.ImportSaleData_发生异常";
            }
            //记录响应时间：
            sw.Stop();
            strProcessTime = sw.ElapsedMilliseconds.ToString() + "ms";
            // Same timing prefix form, for example <path>_response]_processTime[5ms]_.
            retMessage = path + "_response]_processTime[" + strProcessTime + "]_";
            LogHelper.Info(retMessage, RequestId, result);
            return result;
        }

        /// <summary>
        /// 猫酷校验优惠券
        /// </summary>
        /// <returns></returns>
        [Route("queryVoucher_V2"), HttpPost]
        public ResultInfo<object> QueryVoucher_V2()
        {
            // Same structure as queryVoucher; only the MaoKuProc method called differs.
            var path = HttpContext.Current.Request.Url.LocalPath;

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            var result = new ResultInfo<object>();
            MsgInfo innerMsg = null;
            MaoKuProc.CouponInfo ret_data = null;
            var success = false;
            var retMessage = "";

            //记录响应时间：
            string strProcessTime = "";
            try
            {
                // Takes the same VoucherInfo input and returns the same CouponInfo output type as
                // queryVoucher, so callers can switch routes without changing payloads.
                var param = GetParamObject<MaoKuProc.VoucherInfo>(path, false, out innerMsg);
                if (innerMsg == null)
                {
                    //优惠券校验：
                    try
                    {
                        // QueryVoucher_V2 is called instead of QueryVoucher. Its exceptions are
                        // logged under the QueryVoucher label, so log searches for this route need
                        // that text.
                        success = MaoKuProc.QueryVoucher_V2(param, ref ret_data, ref retMessage);
                    }
                    catch (Exception exp)
                    {
                        LogHelper.Error(path, RequestId, "MaoKuProc.QueryVoucher异常" + exp.Message, "");
                        result.Code = "2002";
                        result.Msg = "MaoKuProc.QueryVoucher发生异常";
                    }
                }

                // No innerMsg is set after parsing, so a failed check reports retMessage alone.
                if (!success)
                {
                    result.Code = "-1";
                    if (innerMsg != null)
                    {
                        result.Msg = innerMsg.msg + retMessage;
                        result.Tips = innerMsg.tips;
                    }
                    else
                    {
                        result.Msg = retMessage;
                    }
                }
                else
                {
                    result.Code = "0";
                    // The coupon is assigned and then replaced by the MakeResponseData output, as
                    // in queryVoucher.
                    result.Data = ret_data;
                    result.Data = MakeResponseData(result.Data);
                    result.Msg = retMessage;
                }
            }
            catch (Exception exp)
            {
                // The outer log entry also uses the QueryVoucher_ label rather than a V2 one.
                LogHelper.Error(path, RequestId, "MaoKuProc.QueryVoucher_异常" + exp.Message, "");
                result.Code = "2002";
                result.Msg = "MaoKuProc.QueryVoucher_发生异常";
            }

            //记录响应时间：
            sw.Stop();
            strProcessTime = sw.ElapsedMilliseconds.ToString() + "ms";
            // Timing prefix built from this route's own path, which tells it apart from
            // queryVoucher in the log.
            retMessage = path + "_response]_processTime[" + strProcessTime + "]_";
            LogHelper.Info(retMessage, RequestId, result);
            return result;
        }

        /// <summary>
        /// 猫酷使用优惠券
        /// </summary>
        /// <returns></returns>
        [Route("processVoucher_V2"), HttpPost]
        public ResultInfo<object> ProcessVoucher_V2()
        {
            // Same flow as processVoucher, but it also returns the voucher code and amount to the
            // caller.
            var path = HttpContext.Current.Request.Url.LocalPath;

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            var result = new ResultInfo<object>();
            MsgInfo innerMsg = null;
            var success = false;
            var retMessage = "";
            double amount = 0;
            var transID = "";
            // rdata is built only after a successful remote use and carries the voucher code and
            // amount back, unlike processVoucher, which returns no data.
            R_MAOKU_ProcessVoucher rdata = null;

            //记录响应时间：
            string strProcessTime = "";
            try
            {
                var param = GetParamObject<P_MAOKU_ProcessVoucher>(path, false, out innerMsg);
                if (innerMsg == null)
                {
                    try
                    {
                        // Same PreSave gate and P_MAOKU_ProcessVoucher input as processVoucher; a
                        // false return here skips both the remote call and Update.
                        if (MaoKuProc.PreSave(param, out innerMsg))
                        {
                            // Unlike the first version, this passes the whole param and also
                            // receives transID by ref, which is then handed on to Update.
                            success = MaoKuProc.ProcessVoucher_V2(param, ref retMessage, ref amount, ref transID);
                            if (success)
                            {
                                // rdata is filled before Update runs. If Update then returns
                                // false, rdata is not sent, because the failure branch does not
                                // read it.
                                rdata = new R_MAOKU_ProcessVoucher();
                                // amount is formatted with the current culture; 20 becomes "20"
                                // and 20.5 becomes "20.5" under a dot-decimal culture.
                                rdata.amount = amount.ToString();
                                rdata.VCode = param.VCode;

                                //进行持久化处理：
                                success = MaoKuProc.Update(param, amount.ToString(), transID, out innerMsg);
                            }
                        }

                    }
                    catch (Exception exp)
                    {
                        // Logged under the ProcessVoucher label. success keeps the value it had
                        // when the exception was thrown.
                        LogHelper.Error(path, RequestId, " MaoKuProc.ProcessVoucher异常" + exp.Message, "");
                        result.Code = "2002";
                        result.Msg = " MaoKuProc.ProcessVoucher发生异常";
                    }
                }

                // Failure text combines innerMsg.msg, written by GetParamObject, PreSave or
                // Update, with the remote retMessage.
                if (!success)
                {
                    result.Code = "-1";
                    if (innerMsg != null)
                    {
                        result.Msg = innerMsg.msg + retMessage;
                        result.Tips = innerMsg.tips;
                    }
                    else
                    {
                        result.Msg = retMessage;
                    }
                }
                else
                {

                    result.Code = "0";
                    // Data is the code-and-amount object, then replaced by the MakeResponseData
                    // output.
                    result.Data = rdata;
                    result.Data = MakeResponseData(result.Data);
                    result.Msg = retMessage;
                }
            }
            catch (Exception exp)
            {
                // Outer catch for parsing and response errors, returning code 2002.
                LogHelper.Error(path, RequestId, " MaoKuProc.ProcessVoucher_异常" + exp.Message, "");
                result.Code = "2002";
                result.Msg = " MaoKuProc.ProcessVoucher_发生异常";
            }

            sw.Stop();
            //记录响应时间：
            strProcessTime = sw.ElapsedMilliseconds.ToString() + "ms";
            // Timing prefix for this route, with the same format as the others.
            retMessage = path + "_response]_processTime[" + strProcessTime + "]_";
            LogHelper.Info(retMessage, RequestId, result);
            return result;
        }

        /// <summary>
        /// 猫酷使用优惠券
        /// </summary>
        /// <returns></returns>
        [Route("processVoucher_V3"), HttpPost]
        public ResultInfo<object> ProcessVoucher_V3()
        {
            // Same gate, call and persistence order as processVoucher_V2, but with a different
            // remote method.
            var path = HttpContext.Current.Request.Url.LocalPath;

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            var result = new ResultInfo<object>();
            MsgInfo innerMsg = null;
            var success = false;
            var retMessage = "";
            double amount = 0;
            var transID = "";
            // Holds the code and amount for the response once the remote use returns true.
            R_MAOKU_ProcessVoucher rdata = null;

            //记录响应时间：
            string strProcessTime = "";
            try
            {
                var param = GetParamObject<P_MAOKU_ProcessVoucher>(path, false, out innerMsg);
                if (innerMsg == null)
                {
                    try
                    {
                        // PreSave must return true before V3 is called; otherwise its innerMsg is
                        // reported.
                        if (MaoKuProc.PreSave(param, out innerMsg))
                        {
                            // V3 takes the same separate fields as the first version and returns
                            // only retMessage and amount. transID is not returned, so Update
                            // receives its empty initial value.
                            success = MaoKuProc.ProcessVoucher_V3(param.VCode, param.Verification, param.McShopID, param.CrmShopID, param.DevShopID, param.POSID, param.TradeSerialNo, param.OrderNo, param.ThirdOperator, param.guid, ref retMessage, ref amount);

                            if (success)
                            {
                                // The response object is built the same way as in
                                // processVoucher_V2, so both routes give callers the same Data
                                // shape.
                                rdata = new R_MAOKU_ProcessVoucher();
                                rdata.amount = amount.ToString();
                                rdata.VCode = param.VCode;

                                //进行持久化处理：
                                success = MaoKuProc.Update(param, amount.ToString(), transID, out innerMsg);
                            }
                        }

                    }
                    catch (Exception exp)
                    {
                        // Logged under the ProcessVoucher label; the branch that follows depends
                        // on success as it stood before the throw.
                        LogHelper.Error(path, RequestId, " MaoKuProc.ProcessVoucher异常" + exp.Message, "");
                        result.Code = "2002";
                        result.Msg = " MaoKuProc.ProcessVoucher发生异常";
                    }
                }

                // Shared failure rule: innerMsg.msg plus retMessage, or retMessage alone.
                if (!success)
                {
                    result.Code = "-1";
                    if (innerMsg != null)
                    {
                        result.Msg = innerMsg.msg + retMessage;
                        result.Tips = innerMsg.tips;
                    }
                    else
                    {
                        result.Msg = retMessage;
                    }
                }
                else
                {

                    result.Code = "0";
                    // The code-and-amount object is placed in Data and then replaced by the
                    // MakeResponseData output.
                    result.Data = rdata;
                    result.Data = MakeResponseData(result.Data);
                    result.Msg = retMessage;
                }
            }
            catch (Exception exp)
            {
                // Outer catch, code 2002.
                LogHelper.Error(path, RequestId, " MaoKuProc.ProcessVoucher_异常" + exp.Message, "");
                result.Code = "2002";
                result.Msg = " MaoKuProc.ProcessVoucher_发生异常";
            }

            sw.Stop();
            //记录响应时间：
            strProcessTime = sw.ElapsedMilliseconds.ToString() + "ms";
            // Timing prefix for processVoucher_V3.
            retMessage = path + "_response]_processTime[" + strProcessTime + "]_";
            LogHelper.Info(retMessage, RequestId, result);
            return result;
        }

        /// <summary>
        /// 猫酷退使用的优惠券
        /// </summary>
        /// <returns></returns>
        [Route("cancelVoucher_V2"), HttpPost]
        public ResultInfo<object> CancelVoucher_V2()
        {
            // Cancel route that returns a result object with the money used, instead of only a
            // message.
            var path = HttpContext.Current.Request.Url.LocalPath;

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            var result = new ResultInfo<object>();
            MsgInfo innerMsg = null;
            var success = false;
            var retMessage = "";
            // cancelUseCoupon is created just before the remote call and filled by it. usedMoney
            // is added afterwards from Update_Cancel2.
            CancelUseCoupon cancelUseCoupon = null;
            // usedMoney is an int returned by Update_Cancel2 and sent back as text; for example,
            // 300 becomes "300".
            int usedMoney = 0;

            //记录响应时间：
            string strProcessTime = "";
            try
            {
                // The body is read as P_MAOKU_CancelVoucher2, which carries the flag field the
                // first cancel input is not shown using.
                var param = GetParamObject<P_MAOKU_CancelVoucher2>(path, false, out innerMsg);
                if (innerMsg == null)
                {
                    // A missing or empty flag is replaced with "0" before PreSave_Cancel2 sees it,
                    // so every later step receives a non-empty flag.
                    if (string.IsNullOrEmpty(param.flag))
                    {
                        param.flag = "0";
                    }

                    try
                    {
                        // PreSave_Cancel2 gates the whole cancel; a false return skips the remote
                        // call, persistence and the response object.
                        if (MaoKuProc.PreSave_Cancel2(param, out innerMsg))
                        {
                            // The object is allocated here and passed by ref, so CancelVoucher_V2
                            // may fill it or swap in another instance. Whichever it leaves is what
                            // the response uses.
                            cancelUseCoupon = new CancelUseCoupon();
                            success = MaoKuProc.CancelVoucher_V2(param, ref cancelUseCoupon, ref retMessage);

                            if (success)
                            {
                                //持久化处理：
                                success = MaoKuProc.Update_Cancel2(param, out usedMoney, out innerMsg);
                                // usedMoney is copied into the response object even when
                                // Update_Cancel2 returns false, because an out parameter is always
                                // assigned. It only reaches the client when success is true.
                                cancelUseCoupon.usedMoney = usedMoney.ToString();
                            }
                        }

                    }
                    catch (Exception exp)
                    {
                        // Logged under the CancelVoucher label; the branch taken next depends on
                        // success as it stood before the throw.
                        LogHelper.Error(path, RequestId, "MaoKuProc.CancelVoucher异常" + exp.Message, "");
                        result.Code = "2002";
                        result.Msg = "MaoKuProc.CancelVoucher发生异常";
                    }
                }

                // Failure text follows the shared rule, with innerMsg coming from parsing,
                // PreSave_Cancel2 or Update_Cancel2, whichever wrote it last.
                if (!success)
                {
                    result.Code = "-1";
                    if (innerMsg != null)
                    {
                        result.Msg = innerMsg.msg + retMessage;
                        result.Tips = innerMsg.tips;
                    }
                    else
                    {
                        result.Msg = retMessage;
                    }
                }
                else
                {

                    result.Code = "0";
                    // The cancel result, including usedMoney, is placed in Data and then replaced
                    // by the MakeResponseData output.
                    result.Data = cancelUseCoupon;
                    result.Data = MakeResponseData(result.Data);
                    result.Msg = retMessage;
                }
            }
            catch (Exception exp)
            {
                // Outer catch for parsing and response building, code 2002.
                LogHelper.Error(path, RequestId, "MaoKuProc.CancelVoucher_异常" + exp.Message, "");
                result.Code = "2002";
                result.Msg = "MaoKuProc.CancelVoucher_发生异常";
            }

            //记录响应时间：
            sw.Stop();
            strProcessTime = sw.ElapsedMilliseconds.ToString() + "ms";
            // Timing prefix for cancelVoucher_V2.
            retMessage = path + "_response]_processTime[" + strProcessTime + "]_";
            LogHelper.Info(retMessage, RequestId, result);
            return result;
        }

        /// <summary>
        /// 猫酷通知接口
        /// </summary>
        /// <returns></returns>
        [Route("inform"), HttpPost]
        public ResultInfo<object> Inform()
        {
            // Notification route with no pre-save or persistence step in the controller.
            var path = HttpContext.Current.Request.Url.LocalPath;
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            var result = new ResultInfo<object>();
            MsgInfo innerMsg = null;
            var success = false;
            string retMessage = "";
            var transID = "";

            //记录响应时间：
            string strProcessTime = "";
            try
            {
                // The body is read as P_MAOKU_Inform; a parse failure goes straight to the failure
                // branch.
                var param = GetParamObject<P_MAOKU_Inform>(path, false, out innerMsg);

                if (innerMsg == null)
                {
                    try
                    {
                        // Inform is a single call that returns only a message, so Data stays null
                        // on success.
                        success = MaoKuProc.Inform(param, ref retMessage);
                    }
                    catch (Exception exp)
                    {
                        // The exception text is logged only; the response is chosen from success
                        // afterwards.
                        LogHelper.Error(path, RequestId, " MaoKuProc.Inform异常：" + exp.Message, "");
                        result.Code = "2002";
                        result.Msg = " MaoKuProc.Inform发生异常";
                    }
                }

                // A false return from Inform, with innerMsg still null, reports retMessage alone.
                if (!success)
                {
                    result.Code = "-1";
                    if (innerMsg != null)
                    {
                        result.Msg = innerMsg.msg + retMessage;
                        result.Tips = innerMsg.tips;
                    }
                    else
                    {
                        result.Msg = retMessage;
                    }
                }
                else
                {

                    // Success gives Code "0" and Inform's message.
                    result.Code = "0";
                    result.Data = null;
                    result.Msg = retMessage;
                }
            }
            catch (Exception exp)
            {
                // Outer catch, code 2002 with a fixed message.
                LogHelper.Error(path, RequestId, " MaoKuProc.Inform_异常" + exp.Message, "");
                result.Code = "2002";
                result.Msg = " MaoKuProc.Inform_发生异常";
            }

            //记录响应时间：
            sw.Stop();
            strProcessTime = sw.ElapsedMilliseconds.ToString() + "ms";
            // Timing prefix for inform.
            retMessage = path + "_response]_processTime[" + strProcessTime + "]_";
            LogHelper.Info(retMessage, RequestId, result);
            return result;
        }

        /// <summary>
        /// 猫酷根据卡号查询可用券
        /// </summary>
        /// <returns></returns>
        [Route("getCanUseCouponByMallCardNo"), HttpPost]
        public ResultInfo<object> GetCanUseCouponByMallCardNo()
        {
            // Lookup route that returns data filled by MaoKuProc.
            var path = HttpContext.Current.Request.Url.LocalPath;
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            var result = new ResultInfo<object>();
            MsgInfo innerMsg = null;
            var success = false;
            string retMessage = "";
            // data is created inside the try just before the call and filled by ref. It is only
            // returned when the call reports true.
            R_MAOKU_CanUseCoupon data = null;

            //记录响应时间：
            string strProcessTime = "";
            try
            {
                // The body is read as P_MAOKU_CanUseCoupon.
                var param = GetParamObject<P_MAOKU_CanUseCoupon>(path, false, out innerMsg);

                if (innerMsg == null)
                {
                    try
                    {
                        data = new R_MAOKU_CanUseCoupon();
                        // GetCanUseCouponByMallCardNo fills data by ref and its text into
                        // retMessage; the bool it returns alone decides the branch.
                        success = MaoKuProc.GetCanUseCouponByMallCardNo(param, ref data, ref retMessage);

                    }
                    catch (Exception exp)
                    {
                        // Logged under the GetCanUseCouponByMallCardNo label.
                        LogHelper.Error(path, RequestId, "MaoKuProc.GetCanUseCouponByMallCardNo异常" + exp.Message, "");
                        result.Code = "2002";
                        result.Msg = "MaoKuProc.GetCanUseCouponByMallCardNo发生异常";
                    }
                }

                // innerMsg is only set by parsing here, so a false lookup reports retMessage
                // alone.
                if (!success)
                {
                    result.Code = "-1";
                    if (innerMsg != null)
                    {
                        result.Msg = innerMsg.msg + retMessage;
                        result.Tips = innerMsg.tips;
                    }
                    else
                    {
                        result.Msg = retMessage;
                    }
                }
                else
                {

                    result.Code = "0";
                    // Data is the filled R_MAOKU_CanUseCoupon, then replaced by the
                    // MakeResponseData output.
                    result.Data = data;
                    result.Data = MakeResponseData(result.Data);
                    result.Msg = retMessage;
                }
            }
            catch (Exception exp)
            {
                // Outer catch, code 2002.
                LogHelper.Error(path, RequestId, "MaoKuProc.GetCanUseCouponByMallCardNo_异常" + exp.Message, "");
                result.Code = "2002";
                result.Msg = "MaoKuProc.GetCanUseCouponByMallCardNo_发生异常";
            }

            //记录响应时间：
            sw.Stop();
            strProcessTime = sw.ElapsedMilliseconds.ToString() + "ms";
            // Timing prefix for getCanUseCouponByMallCardNo.
            retMessage = path + "_response]_processTime[" + strProcessTime + "]_";
            LogHelper.Info(retMessage, RequestId, result);
            return result;
        }

        /// <summary>
        /// 猫酷根据用户查询可用券
        /// </summary>
        /// <returns></returns>
        [Route("GetCanUseVouchersByUser"), HttpPost]
        public ResultInfo<object> GetCanUseVouchersByUser()
        {
            // Same structure as getCanUseCouponByMallCardNo, with different input and result
            // types.
            var path = HttpContext.Current.Request.Url.LocalPath;
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            var result = new ResultInfo<object>();
            MsgInfo innerMsg = null;
            var success = false;
            string retMessage = "";
            // The result holder is R_MAOKU_CanUseCoupon_trans rather than R_MAOKU_CanUseCoupon.
            R_MAOKU_CanUseCoupon_trans data = null;

            //记录响应时间：
            string strProcessTime = "";
            try
            {
                // The body is read as P_MAOKU_CanUseVouchers.
                var param = GetParamObject<P_MAOKU_CanUseVouchers>(path, false, out innerMsg);
                if (innerMsg == null)
                {
                    try
                    {
                        data = new R_MAOKU_CanUseCoupon_trans();
                        // GetCanUseVouchersByUser fills data by ref and reports success through
                        // its bool return.
                        success = MaoKuProc.GetCanUseVouchersByUser(param, ref data, ref retMessage);

                    }
                    catch (Exception exp)
                    {
                        LogHelper.Error(path, RequestId, "MaoKuProc.GetCanUseVouchersByUser异常" + exp.Message, "");
                        result.Code = "2002";
                        result.Msg = "MaoKuProc.GetCanUseVouchersByUser发生异常";
                    }
                }

                // Shared failure rule; innerMsg is non-null only after a parse failure.
                if (!success)
                {
                    result.Code = "-1";
                    if (innerMsg != null)
                    {
                        result.Msg = innerMsg.msg + retMessage;
                        result.Tips = innerMsg.tips;
                    }
                    else
                    {
                        result.Msg = retMessage;
                    }
                }
                else
                {

                    result.Code = "0";
                    // Data is the filled holder, then replaced by the MakeResponseData output.
                    result.Data = data;
                    result.Data = MakeResponseData(result.Data);
                    result.Msg = retMessage;
                }
            }
            catch (Exception exp)
            {
                // Outer catch, code 2002.
                LogHelper.Error(path, RequestId, "MaoKuProc.GetCanUseVouchersByUser_异常" + exp.Message, "");
                result.Code = "2002";
                result.Msg = "MaoKuProc.GetCanUseVouchersByUser_发生异常";
            }

            //记录响应时间：
            sw.Stop();
            strProcessTime = sw.ElapsedMilliseconds.ToString() + "ms";
            // Timing prefix for GetCanUseVouchersByUser.
            retMessage = path + "_response]_processTime[" + strProcessTime + "]_";
            LogHelper.Info(retMessage, RequestId, result);
            return result;
        }


        #region NewMaoKu
        /// <summary>
        /// 猫酷查询会员信息
        /// </summary>
        /// <returns></returns>
        [Route("queryMemberInfo_New"), HttpPost]
        public ResultInfo<object> GetUserByMobile()
        {
            // From here on, each action forwards an untyped body to MaoKuProcNew and does no
            // checks of its own.
            var path = HttpContext.Current.Request.Url.LocalPath;
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            var result = new ResultInfo<object>();

            MsgInfo innerMsg = null;
            var success = false;
            var retMessage = "";
            object ret_data = null;
            //记录响应时间：
            string strProcessTime = "";
            try
            {
                // The body is read as a plain object and passed on unchanged; no typed field
                // checks happen in this controller.
                var param = GetParamObject<object>(path, false, out innerMsg);

                if (innerMsg == null)
                {
                    try
                    {
                        // QueryMember_MaoKu reports both data and errors through out parameters.
                        // retMessage is not passed, so it stays empty and failure text comes only
                        // from innerMsg.
                        success = ThirdPartyInterface.ThirdPay.MaoKuProcNew.QueryMember_MaoKu(param, out ret_data, out innerMsg);
                    }
                    catch (Exception exp)
                    {
                        LogHelper.Error(path, RequestId, " MaoKuProc.queryMemberInfo异常" + exp.Message, "");
                        result.Code = "2002";
                        result.Msg = "猫酷查询会员发生异常";
                    }
                }

                // Because innerMsg is an out argument of QueryMember_MaoKu, its value here is
                // whatever that call assigned.
                if (!success)
                {
                    result.Code = "-1";
                    if (innerMsg != null)
                    {
                        result.Msg = innerMsg.msg + retMessage;
                        result.Tips = innerMsg.tips;
                    }
                    else
                    {
                        // With no innerMsg, both Msg and Tips are set to retMessage, which is
                        // empty in this action, so the client gets Code "-1" with empty texts.
                        result.Msg = retMessage;
                        result.Tips = retMessage;
                    }
                }
                else
                {

                    result.Code = "0";
                    // The member data is passed through MakeResponseData; Msg stays empty, since
                    // retMessage is never filled.
                    result.Data = ret_data;
                    result.Data = MakeResponseData(result.Data);
                    result.Msg = retMessage;
                }
            }
            catch (Exception exp)
            {
                // This outer catch logs under the ProcessVoucher_ label while the response speaks
                // of a member query, so log searches for this route need that label.
                LogHelper.Error(path, RequestId, "MaoKuProc.ProcessVoucher_异常" + exp.Message, "");
                result.Code = "2002";
                result.Msg = "猫酷查询会员发生异常";
            }

            //记录响应时间：
            sw.Stop();
            strProcessTime = sw.ElapsedMilliseconds.ToString() + "ms";
            // Timing prefix for queryMemberInfo_New.
            retMessage = path + "_response]_processTime[" + strProcessTime + "]_";
            LogHelper.Info(retMessage, RequestId, result);
            return result;
        }

        /// <summary>
        /// 猫酷校验优惠券
        /// </summary>
        /// <returns></returns>
        [Route("queryVoucher_New"), HttpPost]
        public ResultInfo<object> QueryVoucher_V2_New()
        {
            var path = HttpContext.Current.Request.Url.LocalPath;
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            var result = new ResultInfo<object>();
            MsgInfo innerMsg = null;
            // data is declared as object because QueryCoupon_MaoKu returns an untyped result
            // through its out parameter.
            object data = null;
            var success = false;
            var retMessage = "";

            //记录响应时间：
            string strProcessTime = "";
            try
            {
                // Untyped body, forwarded as is.
                var param = GetParamObject<object>(path, false, out innerMsg);
                if (innerMsg == null)
                {
                    //优惠券校验：
                    try
                    {
                        // innerMsg is an out argument, so QueryCoupon_MaoKu always reassigns it,
                        // and its value decides the failure text.
                        success = ThirdPartyInterface.ThirdPay.MaoKuProcNew.QueryCoupon_MaoKu(param, out data, out innerMsg);
                    }
                    catch (Exception exp)
                    {
                        LogHelper.Error(path, RequestId, "MaoKuProc.QueryVoucher异常" + exp.Message, "");
                        result.Code = "2002";
                        result.Msg = "MaoKuProc.QueryVoucher发生异常";
                    }
                }

                // retMessage is not filled in this action, so failure text is innerMsg.msg alone,
                // or empty when innerMsg is null.
                if (!success)
                {
                    result.Code = "-1";
                    if (innerMsg != null)
                    {
                        result.Msg = innerMsg.msg + retMessage;
                        result.Tips = innerMsg.tips;
                    }
                    else
                    {
                        result.Msg = retMessage;
                    }
                }
                else
                {
                    result.Code = "0";
                    // The untyped coupon result is placed in Data and then replaced by the
                    // MakeResponseData output.
                    result.Data = data;
                    result.Data = MakeResponseData(result.Data);
                    result.Msg = retMessage;
                }
            }
            catch (Exception exp)
            {
                // Outer catch, logged under the QueryVoucher_ label, code 2002.
                LogHelper.Error(path, RequestId, "MaoKuProc.QueryVoucher_异常" + exp.Message, "");
                result.Code = "2002";
                result.Msg = "MaoKuProc.QueryVoucher_发生异常";
            }

            //记录响应时间：
            sw.Stop();
            strProcessTime = sw.ElapsedMilliseconds.ToString() + "ms";
            // Timing prefix for queryVoucher_New.
            retMessage = path + "_response]_processTime[" + strProcessTime + "]_";
            LogHelper.Info(retMessage, RequestId, result);
            return result;
        }

        /// <summary>
        /// 猫酷使用优惠券
        /// </summary>
        /// <returns></returns>
        [Route("processVoucher_V2_New"), HttpPost]
        public ResultInfo<object> ProcessVoucher_V2_New()
        {
            var path = HttpContext.Current.Request.Url.LocalPath;
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            var result = new ResultInfo<object>();
            MsgInfo innerMsg = null;
            var success = false;
            var retMessage = "";
            // Holds whatever UseCoupon_MaoKu_V2 returns through its out parameter.
            object rdata = null;

            //记录响应时间：
            string strProcessTime = "";
            try
            {
                // Untyped body, forwarded as is.
                var param = GetParamObject<object>(path, false, out innerMsg);
                if (innerMsg == null)
                {
                    try
                    {
                        // Unlike processVoucher_V2, the controller calls neither PreSave nor
                        // Update here. UseCoupon_MaoKu_V2 is the only step between parsing and the
                        // response.
                        success = ThirdPartyInterface.ThirdPay.MaoKuProcNew.UseCoupon_MaoKu_V2(param, out rdata, out innerMsg);
                    }
                    catch (Exception exp)
                    {
                        // Logged under the ProcessVoucher label; the branch taken next depends on
                        // success as it stood before the throw.
                        LogHelper.Error(path, RequestId, " MaoKuProc.ProcessVoucher异常" + exp.Message, "");
                        result.Code = "2002";
                        result.Msg = " MaoKuProc.ProcessVoucher发生异常";
                    }
                }

                // Failure text is innerMsg.msg from UseCoupon_MaoKu_V2, since retMessage stays
                // empty.
                if (!success)
                {
                    result.Code = "-1";
                    if (innerMsg != null)
                    {
                        result.Msg = innerMsg.msg + retMessage;
                        result.Tips = innerMsg.tips;
                    }
                    else
                    {
                        result.Msg = retMessage;
                    }
                }
                else
                {

                    result.Code = "0";
                    // The result is placed in Data and then replaced by the MakeResponseData
                    // output.
                    result.Data = rdata;
                    result.Data = MakeResponseData(result.Data);
                    result.Msg = retMessage;
                }
            }
            catch (Exception exp)
            {
                // Outer catch, code 2002.
                LogHelper.Error(path, RequestId, " MaoKuProc.ProcessVoucher_异常" + exp.Message, "");
                result.Code = "2002";
                result.Msg = " MaoKuProc.ProcessVoucher_发生异常";
            }

            sw.Stop();
            //记录响应时间：
            strProcessTime = sw.ElapsedMilliseconds.ToString() + "ms";
            // Timing prefix for processVoucher_V2_New.
            retMessage = path + "_response]_processTime[" + strProcessTime + "]_";
            LogHelper.Info(retMessage, RequestId, result);
            return result;
        }

        /// <summary>
        /// 猫酷使用优惠券校验
        /// </summary>
        /// <returns></returns>
        [Route("processVoucherCheck_New"), HttpPost]
        public ResultInfo<object> ProcessVoucherCheck_New()
        {
            var path = HttpContext.Current.Request.Url.LocalPath;
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            var result = new ResultInfo<object>();
            MsgInfo innerMsg = null;
            var success = false;
            var retMessage = "";
            object rdata = null;

            //记录响应时间：
            string strProcessTime = "";
            try
            {
                // Untyped body, forwarded as is.
                var param = GetParamObject<object>(path, false, out innerMsg);
                if (innerMsg == null)
                {
                    try
                    {
                        // UseCouponCheck_MaoKu takes the same kind of untyped body as the use
                        // route and returns its check result in rdata. The controller treats true
                        // as success and returns rdata.
                        success = ThirdPartyInterface.ThirdPay.MaoKuProcNew.UseCouponCheck_MaoKu(param, out rdata, out innerMsg);
                    }
                    catch (Exception exp)
                    {
                        // Logged under the processVoucherCheck_New label, unlike the outer catch.
                        LogHelper.Error(path, RequestId, " MaoKuProc.processVoucherCheck_New异常" + exp.Message, "");
                        result.Code = "2002";
                        result.Msg = " MaoKuProc.processVoucherCheck_New发生异常";
                    }
                }

                // Shared failure rule; innerMsg comes from UseCouponCheck_MaoKu.
                if (!success)
                {
                    result.Code = "-1";
                    if (innerMsg != null)
                    {
                        result.Msg = innerMsg.msg + retMessage;
                        result.Tips = innerMsg.tips;
                    }
                    else
                    {
                        result.Msg = retMessage;
                    }
                }
                else
                {

                    result.Code = "0";
                    // The check result is placed in Data and then replaced by the MakeResponseData
                    // output.
                    result.Data = rdata;
                    result.Data = MakeResponseData(result.Data);
                    result.Msg = retMessage;
                }
            }
            catch (Exception exp)
            {
                // The outer catch uses the ProcessVoucher_ label, which this route shares with the
                // use routes in the log.
                LogHelper.Error(path, RequestId, " MaoKuProc.ProcessVoucher_异常" + exp.Message, "");
                result.Code = "2002";
                result.Msg = " MaoKuProc.ProcessVoucher_发生异常";
            }

            sw.Stop();
            //记录响应时间：
            strProcessTime = sw.ElapsedMilliseconds.ToString() + "ms";
            // Timing prefix for processVoucherCheck_New.
            retMessage = path + "_response]_processTime[" + strProcessTime + "]_";
            LogHelper.Info(retMessage, RequestId, result);
            return result;
        }

        /// <summary>
        /// 猫酷退使用的优惠券
        /// </summary>
        /// <returns></returns>
        [Route("cancelVoucher_V2_New"), HttpPost]
        public ResultInfo<object> CancelVoucher_V2_New()
        {

            var path = HttpContext.Current.Request.Url.LocalPath;
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            var result = new ResultInfo<object>();

            MsgInfo innerMsg = null;
            var success = false;
            var retMessage = "";
            // Holds whatever CancelCoupon_V2 returns through its out parameter. No usedMoney is
            // added here, unlike cancelVoucher_V2.
            object cancelUseCoupon = null;

            //记录响应时间：
            string strProcessTime = "";
            try
            {
                // Untyped body, forwarded as is.
                var param = GetParamObject<object>(path, false, out innerMsg);
                if (innerMsg == null)
                {
                    try
                    {
                        // No PreSave_Cancel2 or Update_Cancel2 runs in this route, and the flag
                        // default applied in cancelVoucher_V2 is not applied to this untyped body.
                        success = ThirdPartyInterface.ThirdPay.MaoKuProcNew.CancelCoupon_V2(param, out cancelUseCoupon, out innerMsg);
                    }
                    catch (Exception exp)
                    {
                        LogHelper.Error(path, RequestId, "MaoKuProc.CancelVoucher异常" + exp.Message, "");
                        result.Code = "2002";
                        result.Msg = "MaoKuProc.CancelVoucher发生异常";
                    }
                }

                // Failure text comes from innerMsg as set by CancelCoupon_V2.
                if (!success)
                {
                    result.Code = "-1";
                    if (innerMsg != null)
                    {
                        result.Msg = innerMsg.msg + retMessage;
                        result.Tips = innerMsg.tips;
                    }
                    else
                    {
                        result.Msg = retMessage;
                    }
                }
                else
                {

                    result.Code = "0";
                    // The cancel result is placed in Data and then replaced by the
                    // MakeResponseData output.
                    result.Data = cancelUseCoupon;
                    result.Data = MakeResponseData(result.Data);
                    result.Msg = retMessage;
                }
            }
            catch (Exception exp)
            {
                // Outer catch, code 2002.
                LogHelper.Error(path, RequestId, "MaoKuProc.CancelVoucher_异常" + exp.Message, "");
                result.Code = "2002";
                result.Msg = "MaoKuProc.CancelVoucher_发生异常";
            }

            //记录响应时间：
            sw.Stop();
            strProcessTime = sw.ElapsedMilliseconds.ToString() + "ms";
            // Timing prefix for cancelVoucher_V2_New.
            retMessage = path + "_response]_processTime[" + strProcessTime + "]_";
            LogHelper.Info(retMessage, RequestId, result);
            return result;
        }

        /// <summary>
        /// 猫酷积分增加接口
        /// </summary>
        /// <returns></returns>
        [Route("addCent_New"), HttpPost]
        public ResultInfo<object> AddCent_New()
        {
            var path = HttpContext.Current.Request.Url.LocalPath;
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            var result = new ResultInfo<object>();

            MsgInfo innerMsg = null;
            var success = false;
            var retMessage = "";
            // Despite its name, this variable holds whatever AddCent returns and is sent back as
            // Data on success.
            object cancelUseCoupon = null;

            //记录响应时间：
            string strProcessTime = "";
            try
            {
                // Untyped body, forwarded as is.
                var param = GetParamObject<object>(path, false, out innerMsg);
                if (innerMsg == null)
                {
                    try
                    {
                        // AddCent fills the result and innerMsg through out parameters; its bool
                        // alone decides the branch.
                        success = ThirdPartyInterface.ThirdPay.MaoKuProcNew.AddCent(param, out cancelUseCoupon, out innerMsg);

                    }
                    catch (Exception exp)
                    {
                        // The log and the response both use the same fixed points-error text.
                        LogHelper.Error(path, RequestId, "增加积分发生异常！" + exp.Message, "");
                        result.Code = "2002";
                        result.Msg = "增加积分发生异常！";
                    }
                }

                if (!success)
                {
                    result.Code = "-1";
                    if (innerMsg != null)
                    {
                        result.Msg = innerMsg.msg + retMessage;
                        result.Tips = innerMsg.tips;
                    }
                    else
                    {
                        // Msg and Tips both fall back to retMessage, which is empty here because
                        // AddCent is not given it.
                        result.Msg = retMessage;
                        result.Tips = retMessage;
                    }
                }
                else
                {
                    result.Code = "0";
                    // The AddCent result is placed in Data and then replaced by the
                    // MakeResponseData output.
                    result.Data = cancelUseCoupon;
                    result.Data = MakeResponseData(result.Data);
                    result.Msg = retMessage;
                }
            }
            catch (Exception exp)
            {
                // Outer catch; the same text as the inner catch, so the log does not show which
                // part threw.
                LogHelper.Error(path, RequestId, "增加积分发生异常！" + exp.Message, "");
                result.Code = "2002";
                result.Msg = "增加积分发生异常！";
            }

            //记录响应时间：
            sw.Stop();
            strProcessTime = sw.ElapsedMilliseconds.ToString() + "ms";
            // Timing prefix for addCent_New.
            retMessage = path + "_response]_processTime[" + strProcessTime + "]_";
            LogHelper.Info(retMessage, RequestId, result);
            return result;
        }

        /// <summary>
        /// 猫酷通知接口
        /// </summary>
        /// <returns></returns>
        [Route("inform_V2_New"), HttpPost]
        public ResultInfo<object> Inform_New()
        {
            var path = HttpContext.Current.Request.Url.LocalPath;
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            var result = new ResultInfo<object>();
            MsgInfo innerMsg = null;
            var success = false;
            string retMessage = "";

            //记录响应时间：
            string strProcessTime = "";
            try
            {
                // Untyped body, forwarded as is.
                var param = GetParamObject<object>(path, false, out innerMsg);
                object data = null;
                if (innerMsg == null)
                {
                    try
                    {
                        // Inform_V2 receives the untyped body; its bool return and innerMsg decide
                        // the branch taken next.
                        success = ThirdPartyInterface.ThirdPay.MaoKuProcNew.Inform_V2(param, out data, out innerMsg);
                    }
                    catch (Exception exp)
                    {
                        LogHelper.Error(path, RequestId, " MaoKuProc.Inform异常：" + exp.Message, "");
                        result.Code = "2002";
                        result.Msg = " MaoKuProc.Inform发生异常";
                    }
                }

                // Failure text is innerMsg.msg from Inform_V2, since retMessage stays empty.
                if (!success)
                {
                    result.Code = "-1";
                    if (innerMsg != null)
                    {
                        result.Msg = innerMsg.msg + retMessage;
                        result.Tips = innerMsg.tips;
                    }
                    else
                    {
                        result.Msg = retMessage;
                    }
                }
                else
                {

                    result.Code = "0";
                    // Success sends Code "0" with Data null; only the outcome is reported to the
                    // caller.
                    result.Data = null;
                    result.Msg = retMessage;
                }
            }
            catch (Exception exp)
            {
                // Outer catch, code 2002.
                LogHelper.Error(path, RequestId, " MaoKuProc.Inform_异常" + exp.Message, "");
                result.Code = "2002";
                result.Msg = " MaoKuProc.Inform_发生异常";
            }

            //记录响应时间：
            sw.Stop();
            strProcessTime = sw.ElapsedMilliseconds.ToString() + "ms";
            // Timing prefix for inform_V2_New.
            retMessage = path + "_response]_processTime[" + strProcessTime + "]_";
            LogHelper.Info(retMessage, RequestId, result);
            return result;
        }

        /// <summary>
        /// 猫酷退货退积分
        /// </summary>
        /// <returns></returns>
        [Route("return_New"), HttpPost]
        public ResultInfo<object> ReturnOrder_New()
        {
            var path = HttpContext.Current.Request.Url.LocalPath;
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            var result = new ResultInfo<object>();
            MsgInfo innerMsg = null;
            var success = false;
            var retMessage = "";
            // Holds whatever Return produces through its out parameter.
            object rdata = null;

            //记录响应时间：
            string strProcessTime = "";
            try
            {
               
                // Untyped body, forwarded as is.
                var param = GetParamObject<object>(path, false, out innerMsg);

                if (innerMsg == null)
                {
                    try
                    {
                        // Return receives the body and yields its outcome through rdata and
                        // innerMsg. The controller does no checking of its own before or after.
                        success = ThirdPartyInterface.ThirdPay.MaoKuProcNew.Return(param, out rdata, out innerMsg);
                    }
                    catch (Exception exp)
                    {
                        LogHelper.Error(path, RequestId, "执行退货退积分异常" + exp.Message, "");
                        result.Code = "2002";
                        result.Msg = "执行退货退积分发生异常";
                    }
                }

                // Shared failure rule; innerMsg comes from Return.
                if (!success)
                {
                    result.Code = "-1";
                    if (innerMsg != null)
                    {
                        result.Msg = innerMsg.msg + retMessage;
                        result.Tips = innerMsg.tips;
                    }
                    else
                    {
                        // With no innerMsg, Msg and Tips are both set to retMessage, which stays
                        // empty in this action.
                        result.Msg = retMessage;
                        result.Tips = retMessage;
                    }
                }
                else
                {
                    result.Code = "0";
                    // The return result is placed in Data and then replaced by the
                    // MakeResponseData output.
                    result.Data = rdata;
                    result.Data = MakeResponseData(result.Data);
                    result.Msg = retMessage;
                }
            }
            catch (Exception exp)
            {
                // Both catches log and answer with the same text, so the log alone does not show
                // whether the throw came from Return or from parsing and response building.
                LogHelper.Error(path, RequestId, "执行退货退积分异常" + exp.Message, "");
                result.Code = "2002";
                result.Msg = "执行退货退积分发生异常";
            }

            //记录响应时间：
            sw.Stop();
            strProcessTime = sw.ElapsedMilliseconds.ToString() + "ms";
            // Timing prefix for return_New, logged with the final result.
            retMessage = path + "_response]_processTime[" + strProcessTime + "]_";
            LogHelper.Info(retMessage, RequestId, result);
            return result;
        }
        #endregion

    }
}
