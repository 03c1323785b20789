/*
 * Exposes Web API actions under cyapi/pos/interface; most of them parse the request parameters,
 * pass them to one processor method in ThirdPartyInterface and wrap the outcome in a
 * ResultInfo<object> holding a string Code, a Msg and Data. The usual sequence inside an action
 * is: read the request path, start a stopwatch, call the base controller's GetParamObject, call
 * the processor only if that left msg null, then turn the boolean result and out msg into Code
 * "0", "-1" or "2002", or into the processor's own msg.code on some routes. The paymem action
 * reads the raw body as UTF-8 JSON itself and returns a plain object instead of the ResultInfo.
 * Every action ends by logging the response and its elapsed milliseconds under the base
 * controller's RequestId. No state is kept between requests.
 */
using CommonService.PubData;
using System;
using System.Web;
using System.Web.Http;
using CommonService;
using System.Diagnostics;
using CommonService.Utils.Common;
using System.Text;

namespace BrivoRio.Controllers.POS
{
    /// <summary>
    /// 接口程序
    /// </summary>
    [RoutePrefix("cyapi/pos/interface")]
    public class InterfaceController : BaseController
    {
        /// <summary>
        /// 第三方服务
        /// </summary>
        /// <returns></returns>
        [Route("ztf")]
        public ResultInfo<object> General()
        {
            // Request path without its query string, e.g. /cyapi/pos/interface/ztf when the site
            // runs at its root; it is given to GetParamObject and tags every log line written for
            // this request.
            string url = HttpContext.Current.Request.Url.LocalPath;
            // Started before parameter parsing, so the logged time covers parsing, the ZTFProc
            // call and response shaping; serialisation of the returned object by Web API happens
            // after return and is not counted.
            Stopwatch watch = new Stopwatch();
            watch.Start();

            // Every path through the try and catch below sets Code and Msg on this object before
            // it is logged and returned; Data is set only on success.
            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            // These defaults decide the outcome when the processor is skipped or throws: result
            // stays false and retMsg stays null, so the request goes to the failure branch with no
            // Data.
            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, false, out msg);

                // GetParamObject reports problems through msg; a non-null msg skips ZTFProc, and
                // its msg text becomes the reply in the failure branch below.
                if (msg == null)
                {

                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.ZTF.ZTFProc.General(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        // Only ex.Message is logged, not the stack. Because result is still false
                        // after this catch, the failure branch then assigns Code -1 and, for Msg,
                        // either msg.msg, if the processor set msg before throwing, or 失败, in
                        // place of the 2002 values set here.
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                    //返回数据
                }

                // On this route Code is fixed at -1 for every failure; any code the processor
                // placed in msg is dropped and only msg.msg is kept.
                if (!result)
                {
                    retMsgOut.Code = "-1";
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                    }
                    else
                    {
                        retMsgOut.Msg = "失败";
                    }
                }
                else
                {
                    // Data first holds the raw processor output and is then replaced by whatever
                    // MakeResponseData returns for it; if that call throws, the outer catch sets
                    // 2002 while Data still holds the raw output.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                // Reached when GetParamObject, MakeResponseData or the mapping above throws;
                // nothing after this changes Code or Msg, so the client receives 2002 and 发生异常.
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            // ElapsedMilliseconds is a whole number, so 35.8 ms of work is written as 35ms.
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            // Example: path /cyapi/pos/interface/ztf and 35 ms give the tag
            // /cyapi/pos/interface/ztf_response]_processTime[35ms]_, logged with RequestId and the
            // full response object including Data.
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;
        }


        /// <summary>
        /// 第三方服务
        /// </summary>
        /// <returns></returns>
        [Route("hkrt")]
        public ResultInfo<object> General_HKRT()
        {
            // Same sequence as the ztf action, with HKRTProc.General as the processor and the same
            // boolean GetParamObject overload.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, false, out msg);

                // HKRTProc runs only when parameter parsing left msg null; otherwise result keeps
                // its false default.
                if (msg == null)
                {

                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.HKRT.HKRTProc.General(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        // After this catch result is still false, so the -1 mapping below decides
                        // the final Code and Msg.
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                }

                if (!result)
                {
                    // -1 is assigned before msg is examined, so the processor's own code never
                    // reaches the caller on this route.
                    retMsgOut.Code = "-1";
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                    }
                    else
                    {
                        retMsgOut.Msg = "失败";
                    }
                }
                else
                {
                    // Success rests only on the true return value; retMsg may still be null and is
                    // then handed to MakeResponseData as it is.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
                //返回数据
            }
            catch (Exception ex)
            {
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            // This log line runs on every exit, success or failure, because it sits after the
            // try/catch.
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;
        }


        /// <summary>
        /// 第三方服务
        /// </summary>
        /// <returns></returns>
        [Route("sjgo")]
        public ResultInfo<object> General_SJGO()
        {
            // SJGO route: unlike the ztf and hkrt actions it calls the two-argument GetParamObject
            // overload without the false flag, then forwards the parameters to SJGOProc.General
            // and maps the result with a fixed -1 failure code.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, out msg);

                // A msg set by that two-argument overload still skips SJGOProc, as on the other
                // routes.
                if (msg == null)
                {

                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.SJGO.SJGOProc.General(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        // Exception text is logged with the path and RequestId; the final Code is
                        // settled afterwards by the failure branch, since result remains false.
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                }

                if (!result)
                {
                    // A false return from SJGOProc and a skipped call both give Code -1; the reply
                    // text is msg.msg when msg exists, else 失败.
                    retMsgOut.Code = "-1";
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                    }
                    else
                    {
                        retMsgOut.Msg = "失败";
                    }
                }
                else
                {
                    // Success code "0" is set together with Data and the 成功 message; the three
                    // fields are only filled here.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
                //返回数据
            }
            catch (Exception ex)
            {
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            // The timing tag ends with the route path, e.g.
            // /cyapi/pos/interface/sjgo_response]_processTime[12ms]_ for a 12 ms request.
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;
        }

        /// <summary>
        /// 京东服务-获取用户信息
        /// </summary>
        /// <returns></returns>
        [Route("getjd")]//京东服务
        public ResultInfo<object> General_GETJD()
        {
            // Calls JDFWProc.GetSaleInfo1; apart from which processor method runs, parsing, result
            // mapping and logging match the ztf action.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, false, out msg);

                // When parsing set msg, GetSaleInfo1 is never reached and the reply carries the
                // parsing message.
                if (msg == null)
                {

                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.JDFW.JDFWProc.GetSaleInfo1(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                }

                if (!result)
                {
                    // A false return from GetSaleInfo1 and a skipped call both land here with -1.
                    retMsgOut.Code = "-1";
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                    }
                    else
                    {
                        retMsgOut.Msg = "失败";
                    }
                }
                else
                {
                    // The retMsg from GetSaleInfo1 reaches the caller only after passing through
                    // MakeResponseData.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
                //返回数据
            }
            catch (Exception ex)
            {
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            // Logged with the full retMsgOut, so both the failure text and any returned Data
            // appear in the info log.
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;
        }

        /// <summary>
        /// 京东服务-保存订单
        /// </summary>
        /// <returns></returns>
        [Route("savejd")]//京东服务
        public ResultInfo<object> General_SAVEJD()
        {
            // Calls JDFWProc.SaveProcedure, the second JDFWProc entry point in this controller
            // after GetSaleInfo1 on the getjd route; both share the same parsing and result
            // mapping.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, false, out msg);

                // SaveProcedure is attempted only after GetParamObject left msg null.
                if (msg == null)
                {

                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.JDFW.JDFWProc.SaveProcedure(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                }

                if (!result)
                {
                    // Fixed -1 failure code; a code in msg from SaveProcedure is not forwarded.
                    retMsgOut.Code = "-1";
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                    }
                    else
                    {
                        retMsgOut.Msg = "失败";
                    }
                }
                else
                {
                    // Whatever SaveProcedure returned in retMsg becomes Data after
                    // MakeResponseData.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
                //返回数据
            }
            catch (Exception ex)
            {
                // An exception outside the processor call, such as in GetParamObject, ends here
                // with 2002 and 发生异常.
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;
        }

        /// <summary>
        /// 大京东二方共创
        /// </summary>
        /// <returns></returns>
        [Route("shddhncrm")]//大京东二方共创
        public ResultInfo<object> General_SHDDHNCRM()
        {
            // Uses the two-argument GetParamObject overload and SHDDHNCRMProc.General. Its failure
            // mapping differs from the routes above: when msg is set, the processor's own msg.code
            // is returned instead of -1.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, out msg);

                // SHDDHNCRMProc is reached only with a null msg from parameter parsing.
                if (msg == null)
                {

                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.SHDDHNCRM.SHDDHNCRMProc.General(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        // If SHDDHNCRMProc had set msg before throwing, the failure branch below
                        // returns that msg's code and text rather than 2002; otherwise it returns
                        // -1 and 失败.
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                    //返回数据
                }

                // Example: a msg whose code is "1001" gives Code 1001 with msg.msg as text; with
                // msg null the reply is -1 and 失败.
                if (!result)
                {
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                        // msg.code is copied as it is, with no check for null or empty.
                        retMsgOut.Code = msg.code;
                    }
                    else
                    {
                        // -1 is used only when there is no msg at all.
                        retMsgOut.Code = "-1";
                        retMsgOut.Msg = "失败";
                    }
                }
                else
                {
                    // Success still forces Code "0", whatever the processor put in msg.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                // Exceptions outside the processor call give 2002; a msg.code is not consulted
                // here.
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            // The logged response shows the forwarded msg.code on failures, which can differ from
            // -1 on this route.
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;
        }

        /// <summary>
        /// 礼金卡
        /// </summary>
        /// <returns></returns>
        [Route("cdkgczk")]
        public ResultInfo<object> General_CDKGCZK()
        {
            // Calls CDKGCZKProc.General through the boolean GetParamObject overload and, like the
            // shddhncrm route, forwards msg.code on failure instead of forcing -1.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, false, out msg);

                // Parsing messages skip CDKGCZKProc; the reply then takes both code and text from
                // that msg.
                if (msg == null)
                {

                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.CDKGCZK.CDKGCZKProc.General(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                    //返回数据
                }

                if (!result)
                {
                    // With msg present, Code becomes msg.code, so a parameter problem from
                    // GetParamObject is reported with whatever code that msg carries.
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                        retMsgOut.Code = msg.code;
                    }
                    else
                    {
                        // Fallback when neither parsing nor the processor produced a msg.
                        retMsgOut.Code = "-1";
                        retMsgOut.Msg = "失败";
                    }
                }
                else
                {
                    // Data is only set on this branch; failures return no Data.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                // 2002 here is not replaced later, since only logging follows.
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            // One info log per request, written after the stopwatch stops.
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;
        }

        /// <summary>
        /// 诺诺发票开具
        /// </summary>
        /// <returns></returns>
        [Route("nnfpkj")]//诺诺发票开具
        public ResultInfo<object> General_NNFPKJ()
        {
            // Sends parameters to DZFPProc.FPKJ and passes a failure's msg.code through to the
            // client.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, false, out msg);

                // FPKJ is skipped when parsing produced a msg.
                if (msg == null)
                {

                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.DZFP.DZFPProc.FPKJ(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        // After a throw from FPKJ, result is false and the branch below chooses
                        // between msg.code and -1.
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                    //返回数据
                }

                // Code comes from msg.code when msg exists, so callers can receive codes other
                // than -1 and 2002.
                if (!result)
                {
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                        retMsgOut.Code = msg.code;
                    }
                    else
                    {
                        retMsgOut.Code = "-1";
                        retMsgOut.Msg = "失败";
                    }
                }
                else
                {
                    // retMsg from FPKJ is shaped by MakeResponseData before being returned.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                // Covers throws from GetParamObject and MakeResponseData.
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            // The log carries the whole response, including any Data returned by FPKJ.
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;
        }

        /// <summary>
        /// 诺诺发票查询
        /// </summary>
        /// <returns></returns>
        [Route("nnfpcx")]//诺诺发票查询
        public ResultInfo<object> General_NNFPCX()
        {
            // Same DZFPProc class as the nnfpkj route, calling FPCX instead, with the same
            // msg.code pass-through on failure.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, false, out msg);

                // FPCX runs only with a null msg from parsing.
                if (msg == null)
                {

                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.DZFP.DZFPProc.FPCX(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                    //返回数据
                }

                // Failure codes from FPCX pass through unchanged when it sets msg.
                if (!result)
                {
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                        retMsgOut.Code = msg.code;
                    }
                    else
                    {
                        retMsgOut.Code = "-1";
                        retMsgOut.Msg = "失败";
                    }
                }
                else
                {
                    // Success returns FPCX's retMsg after MakeResponseData.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                // 2002 and 发生异常 are the final values after this catch.
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            // Timing covers parsing, FPCX and response shaping.
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;
        }

        /// <summary>
        /// 百望云
        /// </summary>
        /// <returns></returns>
        [Route("bwyfpkj")]//百望云发票开具
        public ResultInfo<object> General_BWYFPKJ()
        {
            // Calls DZFPProc_BWY.FPKJ_BWY; parsing, msg.code pass-through and logging follow the
            // nnfpkj route.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, false, out msg);

                // FPKJ_BWY is reached only when GetParamObject set no msg.
                if (msg == null)
                {

                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.DZFP_BWY.DZFPProc_BWY.FPKJ_BWY(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                    //返回数据
                }

                // msg.code and msg.msg are both returned when msg exists; otherwise -1 and 失败.
                if (!result)
                {
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                        retMsgOut.Code = msg.code;
                    }
                    else
                    {
                        retMsgOut.Code = "-1";
                        retMsgOut.Msg = "失败";
                    }
                }
                else
                {
                    // Code "0" marks success regardless of any msg content.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                // Exceptions outside FPKJ_BWY end here.
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            // Logged after the stopwatch stops, on every path.
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;
        }

        /// <summary>
        /// 百望云发票查询
        /// </summary>
        /// <returns></returns>
        [Route("bwyfpcx")]//百望云发票查询
        public ResultInfo<object> General_BWYFPCX()
        {
            // Pairs with the bwyfpkj route: same DZFPProc_BWY class, FPCX_BWY method.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, false, out msg);

                // Skipped when parameter parsing set msg.
                if (msg == null)
                {

                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.DZFP_BWY.DZFPProc_BWY.FPCX_BWY(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                    //返回数据
                }

                // Forwards FPCX_BWY's msg.code on failure.
                if (!result)
                {
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                        retMsgOut.Code = msg.code;
                    }
                    else
                    {
                        retMsgOut.Code = "-1";
                        retMsgOut.Msg = "失败";
                    }
                }
                else
                {
                    // Returns FPCX_BWY's retMsg through MakeResponseData.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                // Final 2002 result for exceptions outside the processor call.
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            // One info log per request with the elapsed milliseconds.
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;
        }


        /// <summary>
        /// 会员支付接口程序
        /// </summary>
        /// <returns></returns>
        [Route("paymem")]
        public object General_PayAsMem()
        {
            // Has a different contract from the other actions: it reads the raw request body
            // itself instead of calling GetParamObject and returns a plain object rather than
            // ResultInfo. retMsgOut is still filled, but only for the final log line; retOut is
            // what the client receives.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            // Built for logging only in this action; it is never returned.
            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            // retOut starts null; after an outer exception it is given retMsg, which is still null
            // if the processor was never reached.
            object retOut = null;
            try
            {
                // The buffer is sized from the stream's reported Length and filled by a single
                // Read call; the bytes are decoded as UTF-8 on the next lines.
                byte[] bytes = new byte[HttpContext.Current.Request.InputStream.Length];
                HttpContext.Current.Request.InputStream.Read(bytes, 0, bytes.Length);
                var inputStr = Encoding.UTF8.GetString(bytes);
                // The raw body is logged with RequestId before parsing, so a body that fails to
                // parse is still recorded.
                LogHelper.Info("传入串", RequestId, inputStr, "");
                // JsonHelper parses into a plain object; a parse exception jumps to the outer
                // catch.
                var param = JsonHelper.FromJson<object>(inputStr);

                // msg is not assigned between its declaration and here, so this condition holds on
                // every request and PayAsMemUMSProc is called whenever parsing succeeds.
                if (msg == null)
                {
                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.PayAsMem_UMS.PayAsMemUMSProc.General(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        // Only logs and fills retMsgOut; because result stays false, the failure
                        // branch below then builds the returned object.
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                }

                // Failure replies use -1 with msg.msg or 失败, as other fixed -1 routes do.
                if (!result)
                {
                    retMsgOut.Code = "-1";
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                    }
                    else
                    {
                        retMsgOut.Msg = "失败";
                    }

                    // The client gets an anonymous object with lowercase code and msg members, not
                    // a ResultInfo.
                    retOut = new
                    {
                        code = retMsgOut.Code,
                        msg = retMsgOut.Msg,
                    };
                }
                else
                {
                    // The success values and MakeResponseData's output are stored only in
                    // retMsgOut for the log.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";

                    // The client receives the processor's retMsg unchanged, not the
                    // MakeResponseData output kept in retMsgOut.
                    retOut = retMsg;
                }
                //返回数据
            }
            catch (Exception ex)
            {
                // After an outer exception the response is whatever retMsg holds at this point;
                // retMsgOut gets no 2002 code here, so the log shows the values assigned before
                // the failure.
                retOut = retMsg;
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");


            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            // The log records retMsgOut, which can differ from the retOut actually returned.
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retOut;
        }

        /// <summary>
        /// 刷脸服务
        /// </summary>
        /// <returns></returns>
        [Route("wxface")]
        public ResultInfo<object> General_WXFACE()
        {
            // Calls WXFaceProc.General through the boolean GetParamObject overload, with a fixed
            // -1 failure code.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, false, out msg);

                // WXFaceProc is called only when msg is still null after parsing.
                if (msg == null)
                {

                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.WXFACE.WXFaceProc.General(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        // result stays false after this catch, so the failure branch sets the
                        // final code.
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                    //返回数据
                }

                if (!result)
                {
                    // -1 regardless of msg, whose text alone is used.
                    retMsgOut.Code = "-1";
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                    }
                    else
                    {
                        retMsgOut.Msg = "失败";
                    }

                }
                else
                {
                    // Data from WXFaceProc goes through MakeResponseData.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";

                }
            }
            catch (Exception ex)
            {
                // Outer catch values are final for exceptions outside the processor call.
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            // Logged with the path and elapsed time as in the other actions.
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;

        }

        /// <summary>
        /// 第三方支付
        /// </summary>
        /// <returns></returns>
        [Route("sjpay")]
        public ResultInfo<object> General_SJPAY()
        {
            // Routes to SJProc.General in the SJPAY namespace, a separate processor from SJGOProc
            // on the sjgo route; parsing uses the boolean overload.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, false, out msg);

                // SJProc is skipped when parsing produced a msg.
                if (msg == null)
                {

                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.SJPAY.SJProc.General(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                    //返回数据
                }

                if (!result)
                {
                    // Fixed -1 on failure; msg only supplies the text.
                    retMsgOut.Code = "-1";
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                    }
                    else
                    {
                        retMsgOut.Msg = "失败";
                    }
                }
                else
                {
                    // Success returns SJProc's retMsg after MakeResponseData.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                // 2002 is returned for throws outside SJProc.
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;

        }

        /// <summary>
        /// 电子发票冲红
        /// </summary>
        /// <returns></returns>
        [Route("shijidzfpch")]
        public ResultInfo<object> General_DZFP_LORROZA_CH()
        {
            // Calls DZFPCHProc.General and, like the invoice routes, returns msg.code on failure
            // when msg is set.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, false, out msg);

                // DZFPCHProc runs only after parsing set no msg.
                if (msg == null)
                {

                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.DZFP_LORROZA_CH.DZFPCHProc.General(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        // A msg set by DZFPCHProc before throwing is what the failure branch
                        // reports.
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                    //返回数据
                }

                if (!result)
                {
                    // msg.code passes through; -1 only when msg is null.
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                        retMsgOut.Code = msg.code;
                    }
                    else
                    {
                        retMsgOut.Code = "-1";
                        retMsgOut.Msg = "失败";
                    }
                }
                else
                {
                    // Returns DZFPCHProc's retMsg shaped by MakeResponseData.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                // Final 2002 for exceptions outside the processor.
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            // The info log records the passed-through code on failures.
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;
        }

        /// <summary>
        /// 银联快捷支付
        /// </summary>
        /// <returns></returns>
        [Route("upay")]//银联快捷支付
        public ResultInfo<object> General_UPAY()
        {
            // Calls ThirdPay.UPAYProc.General with the boolean GetParamObject overload and a fixed
            // -1 failure code.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, false, out msg);

                // UPAYProc is called only with a null msg.
                if (msg == null)
                {

                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.ThirdPay.UPAYProc.General(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                    //返回数据
                }

                if (!result)
                {
                    // -1 on every failure here; msg supplies only the text.
                    retMsgOut.Code = "-1";
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                    }
                    else
                    {
                        retMsgOut.Msg = "失败";
                    }
                }
                else
                {
                    // retMsg from UPAYProc becomes Data after MakeResponseData.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                // Exceptions in parsing or response shaping end with 2002.
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;
        }

        /// <summary>
        /// 充值卡
        /// </summary>
        /// <returns></returns>
        [Route("zbdsczk")]
        public ResultInfo<object> General_ZRJCZK()
        {
            // Route zbdsczk maps to the method General_ZRJCZK and the processor
            // ThirdPay.ZRJCZKProc.General; the route string differs from the method and processor
            // names, so search by route when tracing client calls.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, false, out msg);

                // ZRJCZKProc is skipped when parsing set msg.
                if (msg == null)
                {

                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.ThirdPay.ZRJCZKProc.General(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                    //返回数据
                }

                if (!result)
                {
                    // Fixed -1 failure code on this route.
                    retMsgOut.Code = "-1";
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                    }
                    else
                    {
                        retMsgOut.Msg = "失败";
                    }
                }
                else
                {
                    // Data holds ZRJCZKProc's retMsg after MakeResponseData.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                // 2002 and 发生异常 are final here.
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;
        }

        /// <summary>
        /// 银联核心支付
        /// </summary>
        /// <returns></returns>
        [Route("ylpay")]
        public ResultInfo<object> General_YLPAY()
        {
            // Forwards parsed parameters to ThirdPay.YLPAYProc.General and maps the result with a
            // fixed -1 failure code.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, false, out msg);

                // YLPAYProc is reached only when GetParamObject left msg null.
                if (msg == null)
                {

                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.ThirdPay.YLPAYProc.General(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                    //返回数据
                }

                if (!result)
                {
                    // Code -1 whatever msg carries.
                    retMsgOut.Code = "-1";
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                    }
                    else
                    {
                        retMsgOut.Msg = "失败";
                    }
                }
                else
                {
                    // retMsg from YLPAYProc passes through MakeResponseData.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                // Catches throws outside the processor call.
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;
        }

        /// <summary>
        /// 第三方支付
        /// </summary>
        /// <returns></returns>
        [Route("postong")]
        public ResultInfo<object> General_PosTong()
        {
            // Calls ThirdPay.PosTongProc.General; parsing, mapping and logging match the ztf
            // action.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, false, out msg);

                // PosTongProc runs only with a null msg.
                if (msg == null)
                {

                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.ThirdPay.PosTongProc.General(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                    //返回数据
                }

                if (!result)
                {
                    // -1 on failure, text from msg when present.
                    retMsgOut.Code = "-1";
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                    }
                    else
                    {
                        retMsgOut.Msg = "失败";
                    }
                }
                else
                {
                    // Success data from PosTongProc is shaped by MakeResponseData.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                // 2002 for exceptions outside PosTongProc.
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;
        }

        /// <summary>
        /// 第三方渠道
        /// </summary>
        /// <returns></returns>
        [Route("shcs")]
        public ResultInfo<object> General_SHCS()
        {
            // Calls SHCSProc.General with the boolean overload; the only difference from the ztf
            // action is the extra text in the inner catch.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, false, out msg);

                // SHCSProc is skipped when parsing produced a msg.
                if (msg == null)
                {

                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.SHCS.SHCSProc.General(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        // Msg here gets the exception text appended; since result is still false,
                        // the failure branch that follows assigns Msg again, to msg.msg or 失败, so
                        // the exception text stays in the error log.
                        retMsgOut.Msg = "发生异常" + ex.Message;
                    }
                    //返回数据
                }

                if (!result)
                {
                    // Fixed -1 failure code.
                    retMsgOut.Code = "-1";
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                    }
                    else
                    {
                        retMsgOut.Msg = "失败";
                    }
                }
                else
                {
                    // retMsg from SHCSProc becomes Data after MakeResponseData.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                // This outer catch adds no exception text to Msg, unlike the inner one.
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            // Logged with timing on every path.
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;
        }


        /// <summary>
        /// 第三方服务
        /// </summary>
        /// <returns></returns>
        [Route("iego")]
        public ResultInfo<object> General_IEGO()
        {
            // Uses the two-argument GetParamObject overload, as the sjgo, shddhncrm, CCBWeb and
            // kema routes do, and calls ThirdPay.IEGOProc.General.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, out msg);

                // IEGOProc is called only when the two-argument overload set no msg.
                if (msg == null)
                {
                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.ThirdPay.IEGOProc.General(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        // result remains false, so the failure branch decides the final code.
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                    //返回数据
                }

                if (!result)
                {
                    // Fixed -1; msg supplies only the text.
                    retMsgOut.Code = "-1";
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                    }
                    else
                    {
                        retMsgOut.Msg = "失败";
                    }
                }
                else
                {
                    // IEGOProc's retMsg goes through MakeResponseData.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                // Final 2002 for exceptions outside IEGOProc.
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;
        }

        /// <summary>
        /// 三方支付
        /// </summary>
        /// <returns></returns>
        [Route("thirdPay")]
        public ResultInfo<object> General_ThirdPay()
        {
            // The only action that asks GetParamObject for a typed
            // CYInterfaceData.CYInterface_Request instead of object, so ThirdPayProc.General
            // receives that type.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<CYInterfaceData.CYInterface_Request>(url, false, out msg);

                // ThirdPayProc is reached only when the typed parse left msg null.
                if (msg == null)
                {

                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.ThirdPay.ThirdPayProc.General(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        // After this catch the -1 failure mapping still runs.
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                    //返回数据
                }

                if (!result)
                {
                    // -1 for every failure on this route.
                    retMsgOut.Code = "-1";
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                    }
                    else
                    {
                        retMsgOut.Msg = "失败";
                    }
                }
                else
                {
                    // Data is ThirdPayProc's retMsg after MakeResponseData.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                // Catches throws from the typed parse or response shaping.
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;
        }

        /// <summary>
        /// 建行WEB
        /// </summary>
        /// <returns></returns>
        [Route("CCBWeb")]//建行WEB
        public ResultInfo<object> General_JHWEB()
        {
            // Calls JHWEBProc.General through the two-argument GetParamObject overload; the route
            // is CCBWeb while the method and processor use JHWEB.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, out msg);

                // JHWEBProc runs only with a null msg from parsing.
                if (msg == null)
                {

                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.JHWEB.JHWEBProc.General(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        // result stays false after a throw, so the failure branch follows.
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                    //返回数据
                }

                if (!result)
                {
                    // Fixed -1 on failure.
                    retMsgOut.Code = "-1";
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                    }
                    else
                    {
                        retMsgOut.Msg = "失败";
                    }
                }
                else
                {
                    // JHWEBProc's retMsg becomes Data after MakeResponseData.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                // 2002 is final for exceptions outside the processor.
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            // Logged with RequestId and elapsed time.
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;
        }

        /// <summary>
        /// 京东服务-保存订单
        /// </summary>
        /// <returns></returns>
        [Route("jdsaveorder_cyrorix")]
        public ResultInfo<object> General_JD_SaveOrder_CYRORIX()
        {
            // Parses parameters with the boolean GetParamObject overload and uses the same -1, 0
            // and 2002 mapping and timing log as the other routes.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, false, out msg);

                if (msg == null)
                {

                    //业务逻辑 
                    try
                    {
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                    //返回数据
                }

                if (!result)
                {
                    // -1 with msg.msg from parsing when present, else 失败.
                    retMsgOut.Code = "-1";
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                    }
                    else
                    {
                        retMsgOut.Msg = "失败";
                    }
                }
                else
                {
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                // Throws from GetParamObject end here with 2002.
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            // Logged with the elapsed time like every other action.
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;
        }

        /// <summary>
        /// 第三方服务
        /// </summary>
        /// <returns></returns>
        [Route("kema")]
        public ResultInfo<object> General_KEMA()
        {
            // Calls KEMAProc.General through the two-argument GetParamObject overload. A failure
            // still returns the processor's retMsg in Data, not passed through MakeResponseData.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, out msg);

                // KEMAProc is skipped when parsing set msg.
                if (msg == null)
                {

                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.KEMA.KEMAProc.General(
                           param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        // If KEMAProc set retMsg before throwing, that value is still placed in
                        // Data by the failure branch.
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                    //返回数据
                }

                if (!result)
                {
                    // Fixed -1 failure code on this route.
                    retMsgOut.Code = "-1";
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                    }
                    else
                    {
                        retMsgOut.Msg = "失败";
                    }
                    // Data carries retMsg even on failure, so callers can read the processor's
                    // output alongside Code -1; it is null when the processor was skipped or threw
                    // before setting it.
                    retMsgOut.Data = retMsg;
                }
                else
                {
                    // On success retMsg is shaped by MakeResponseData, unlike the failure branch.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                // 2002 leaves Data as whatever was assigned before the exception.
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            // The log shows Data on failures too for this route.
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;
        }

        /// <summary>
        /// 会员卡校验
        /// </summary>
        /// <returns></returns>
        [Route("hdcheckcard")]
        public ResultInfo<object> General_HDCRM()
        {
            // Calls HDCRMProc.General; the FJCZK route below calls the same method with the same
            // arguments, and the route is not passed on, so the processor sees only the parsed
            // parameters.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, false, out msg);

                // HDCRMProc runs only when parsing set no msg.
                if (msg == null)
                {

                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.HDCRM.HDCRMProc.General(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        // result stays false after a throw, leading to the -1 mapping.
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                    //返回数据
                }

                if (!result)
                {
                    // Fixed -1; msg supplies only the text.
                    retMsgOut.Code = "-1";
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                    }
                    else
                    {
                        retMsgOut.Msg = "失败";
                    }
                }
                else
                {
                    // retMsg from HDCRMProc is shaped by MakeResponseData.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                // Final 2002 for exceptions outside HDCRMProc.
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;
        }

        /// <summary>
        /// 储值卡
        /// </summary>
        /// <returns></returns>
        [Route("FJCZK")]
        public ResultInfo<object> General_FJCZK()
        {
            // Makes the same HDCRMProc.General call as the hdcheckcard route; any difference
            // between the two routes has to come from the request contents.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, false, out msg);

                // Skipped when parsing produced a msg.
                if (msg == null)
                {

                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.HDCRM.HDCRMProc.General(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        // Logged and then superseded by the -1 failure mapping.
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                    //返回数据
                }

                if (!result)
                {
                    // -1 on every failure, as on hdcheckcard.
                    retMsgOut.Code = "-1";
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                    }
                    else
                    {
                        retMsgOut.Msg = "失败";
                    }
                }
                else
                {
                    // Same success shaping as hdcheckcard.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                // Throws outside HDCRMProc end with 2002.
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            // The path in the log tag is what tells FJCZK and hdcheckcard requests apart.
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;
        }

        /// <summary>
        /// 第三方商户平台
        /// </summary>
        /// <returns></returns>
        [Route("yhclxs")]
        public ResultInfo<object> General_YHCLXSPay()
        {
            // Calls ThirdPay.YHCLXSProc.General. Its failure mapping first sets -1 and then
            // overwrites it with msg.code when msg is present, so the outcome matches the msg.code
            // pass-through routes.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, false, out msg);

                // YHCLXSProc is reached only with a null msg.
                if (msg == null)
                    {

                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.ThirdPay.YHCLXSProc.General(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        // Logged; the failure branch then sets Code from msg or -1.
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                    //返回数据
                }

                if (!result)
                {
                    // Default failure code, kept only when msg is null.
                    retMsgOut.Code = "-1";
                    if (msg != null)
                    {
                        // Overrides -1 with the processor's or parser's own code, copied without
                        // checks.
                        retMsgOut.Code = msg.code;
                        retMsgOut.Msg = msg.msg;
                    }
                    else
                    {
                        // With no msg the reply stays -1 with 失败.
                        retMsgOut.Msg = "失败";
                    }
                }
                else
                {
                    // Success returns YHCLXSProc's retMsg after MakeResponseData.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                // 2002 for exceptions outside the processor call.
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;
        }

        /// <summary>
        /// 第三方服务
        /// </summary>
        /// <returns></returns>
        [Route("trtzt")]
        public ResultInfo<object> General_TRTZT()
        {
            // Calls TRTZTProc.General with the boolean GetParamObject overload and a fixed -1
            // failure code, following the same steps as the ztf action.
            string url = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            ResultInfo<object> retMsgOut = new ResultInfo<object>();
            //获取参数，
            MsgInfo msg = null;

            object retMsg = null;
            bool result = false;

            try
            {
                //公共方法
                var param = GetParamObject<object>(url, false, out msg);

                // TRTZTProc runs only when parsing left msg null.
                if (msg == null)
                {

                    //业务逻辑 
                    try
                    {
                        //调用
                        result = ThirdPartyInterface.TRTZT.TRTZTProc.General(
                            param, out retMsg, out msg);
                    }
                    catch (Exception ex)
                    {
                        // result remains false, so the failure branch sets the final Code and Msg.
                        LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                        retMsgOut.Code = "2002";
                        retMsgOut.Msg = "发生异常";
                    }
                }

                if (!result)
                {
                    // -1 for all failures here; only msg's text is used.
                    retMsgOut.Code = "-1";
                    if (msg != null)
                    {
                        retMsgOut.Msg = msg.msg;
                    }
                    else
                    {
                        retMsgOut.Msg = "失败";
                    }
                }
                else
                {
                    // retMsg from TRTZTProc becomes Data after MakeResponseData.
                    retMsgOut.Code = "0";
                    retMsgOut.Data = retMsg;

                    //数据自己封装
                    retMsgOut.Data = MakeResponseData(retMsgOut.Data);

                    retMsgOut.Msg = "成功";
                }
                //返回数据
            }
            catch (Exception ex)
            {
                // Exceptions in parsing or response shaping end here with 2002.
                LogHelper.Error(url, RequestId, "异常" + ex.Message, "");
                retMsgOut.Code = "2002";
                retMsgOut.Msg = "发生异常";
            }

            watch.Stop();
            var timer = watch.ElapsedMilliseconds.ToString() + "ms";
            // The response is logged with RequestId and the elapsed time before being returned.
            LogHelper.Info(url + "_response]_processTime[" + timer + "]_", RequestId, retMsgOut, "");
            return retMsgOut;

        }
    }
}
