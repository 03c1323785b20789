/*
 * Exposes two routes under cyapi/pos/syvira, query and save, that each read the request body as an
 * untyped object, pass it to the matching SyviRaProc method and wrap the outcome in a ResultInfo.
 * Both actions follow the same sequence: parse the body, call the processor, map its boolean
 * result to code "0" or "-1", catch anything thrown as "2002", and log the response with its
 * elapsed time. No state is kept between calls, since each request works only with its own locals.
 */
using CommonService;
using CommonService.Utils.Common;
using System;
using System.Web;
using System.Web.Http;
using CommonService.PubData;

namespace BrivoRio.Controllers.POS
{
    /// <summary>
    /// Box-code endpoints that forward the request body unchanged to the third-party SyviRa
    /// interface.
    /// </summary>
    [RoutePrefix("cyapi/pos/syvira")]
    public class SyviRaController : BaseController
    {
        /// <summary>
        /// Success needs two things: msg must still be null after parsing, and QueryBoxCode must
        /// return true. bl starts false, so a body that fails to parse skips the call and ends up
        /// in the "-1" branch.
        /// </summary>
        [Route("query")]
        public ResultInfo<Object> QueryBoxCode()
        {
            string url = HttpContext.Current.Request.Url.LocalPath;
            System.Diagnostics.Stopwatch siWatch = new System.Diagnostics.Stopwatch();
            siWatch.Start();

            ResultInfo<Object> result = new ResultInfo<Object>();
            MsgInfo msg = null;
            object resp = null;
            bool bl = false;
            try
            {
                Object p = GetParamObject<Object>(url, false, out msg, true, true, true);
                if (msg == null)
                {
                    try
                    {
                        bl = ThirdPartyInterface.SyviRa.SyviRaProc.QueryBoxCode(p, out resp, out msg);
                    }
                    catch (Exception e)
                    {
                        LogHelper.Error(url, RequestId, "查询箱码异常" + e.Message);
                        result.Code = "2002";
                        result.Msg = "查询箱码发生异常";
                    }
                }
                // This branch is also reached when parsing failed, because bl is still false. The
                // message then comes from msg when one was set, and is the generic failure text
                // otherwise.
                if (!bl)
                {
                    result.Code = "-1";
                    if (msg != null)
                    {
                        result.Msg = msg.msg;
                    }
                    else
                    {
                        result.Msg = "失败";
                    }
                }
                else
                {
                    result.Code = "0";
                    result.Data = resp;
                    // The raw resp is stored first and then replaced by its MakeResponseData form.
                    // The success message is set only on this path.
                    result.Data = MakeResponseData(result.Data);
                    result.Msg = "成功";

                }
            }
            catch (Exception e)
            {
                // The outer catch covers anything thrown while parsing the parameters or shaping
                // the response.
                LogHelper.Error(url, RequestId, "查询箱码_异常" + e.Message);
                result.Code = "2002";
                result.Msg = "查询箱码_发生异常";
            }

            // Timing and the response log run on every path, including after a caught exception.
            // Each request therefore produces one response log entry whose label ends like
            // "_processTime[37ms]_" for a 37 ms call.
            siWatch.Stop();
            string processTime = siWatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(url + "_response]" + "_processTime[" + processTime + "]" + "_",
                          RequestId, result);

            return result;
        }
        /// <summary>
        /// Same flow as QueryBoxCode, with SaveBoxCode as the call. A change to the code mapping in
        /// either action should be made in both so the two routes keep answering alike.
        /// </summary>
        [Route("save")]
        public ResultInfo<Object> SaveBoxCode()
        {
            string url = HttpContext.Current.Request.Url.LocalPath;
            System.Diagnostics.Stopwatch siWatch = new System.Diagnostics.Stopwatch();
            siWatch.Start();

            ResultInfo<Object> result = new ResultInfo<Object>();
            MsgInfo msg = null;
            object resp = null;
            bool bl = false;
            try
            {
                Object p = GetParamObject<Object>(url, false, out msg, true, true, true);
                if (msg == null)
                {
                    try
                    {
                        bl = ThirdPartyInterface.SyviRa.SyviRaProc.SaveBoxCode(p, out resp, out msg);
                    }
                    catch (Exception e)
                    {
                        LogHelper.Error(url, RequestId, "保存箱码异常" + e.Message);
                        result.Code = "2002";
                        result.Msg = "保存箱码发生异常";
                    }
                }
                if (!bl)
                {
                    result.Code = "-1";
                    if (msg != null)
                    {
                        result.Msg = msg.msg;
                    }
                    else
                    {
                        result.Msg = "失败";
                    }
                }
                else
                {
                    result.Code = "0";
                    result.Data = resp;
                    result.Data = MakeResponseData(result.Data);
                    result.Msg = "成功";

                }
            }
            catch (Exception e)
            {
                LogHelper.Error(url, RequestId, "保存箱码_异常" + e.Message);
                result.Code = "2002";
                result.Msg = "保存箱码_发生异常";
            }

            siWatch.Stop();
            string processTime = siWatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(url + "_response]" + "_processTime[" + processTime + "]" + "_",
                          RequestId, result);

            return result;
        }
    }
}
