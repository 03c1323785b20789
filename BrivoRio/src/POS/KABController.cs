/*
 * Exposes three POS endpoints for KAB: one queries quota usage for an order, and two forward a
 * request to KAB_InterFace. Each action reads the request body into a typed parameter object
 * through GetParamObject from BaseController and stops there if that reports an error. Otherwise
 * it calls the order-service routine and maps the outcome onto a ResultInfo: Code "0" on success,
 * a returned or fallback "-1" code on failure, and "2002" on any exception. A stopwatch times the
 * whole action, and the elapsed milliseconds are logged with the response.
 */
using System;
using System.Diagnostics;
using System.Web;
using System.Web.Http;

namespace BrivoRio.Controllers.POS
{
    /// <summary>
    /// KAB合作v2.0
    /// </summary>
    [RoutePrefix("cyapi/pos/kab")]
    public class KABController : BaseController
    {
        /// <summary>
        /// 查询额度信息
        /// </summary>
        /// <param name="Param">
        /// {
        /// "OrderNo": "订单No", 
        /// "Timestamp": "时间戳(yyyyMMddHHmmssfff),
        /// "RandStr": "随机字符串",
        /// "Signature": "签名值"
        /// }
        /// </param>
        /// <returns></returns>
        [Route("qryquotaused")]
        public CommonService.PubData.ResultInfo<Object> QueryKAB_ED_Info()
        {
            // The local path is passed to GetParamObject and also prefixes the response log line.
            string requestUrl = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            CommonService.PubData.ResultInfo<Object> resultObj = new CommonService.PubData.ResultInfo<Object>();
            CommonService.PubData.MsgInfo errorInfo = null;

            OrderService.Data.OrderCommReqAndRes.P_OrderIdentityInfo paramInfo = null;
            OrderService.Data.OrderCommReqAndRes.R_OrderIdentityInfo result = null;
            bool audRet = false;
            try
            {
                // When parsing fails errorInfo is set and the quota query is skipped, leaving
                // audRet false so the parse error's code and message are what the caller sees.
                paramInfo = this.GetParamObject<OrderService.Data.OrderCommReqAndRes.P_OrderIdentityInfo>(requestUrl, false, out errorInfo);
                if (errorInfo == null)
                {
                    // MemberId comes from BaseController; on success result becomes the response
                    // data after MakeResponseData, and on failure errorInfo carries the code and
                    // message.
                    audRet = OrderService.Proc.OrderCommProc.QueryKAB_EDInfo(MemberId, paramInfo, out result, out errorInfo);
                    if (audRet)
                    {
                        resultObj.Data = result;
                        resultObj.Data = MakeResponseData(resultObj.Data);
                    }
                }
                if (!audRet)
                {
                    if (errorInfo != null)
                    {
                        resultObj.Code = errorInfo.code;
                        resultObj.Msg = errorInfo.msg;
                    }
                    else
                    {
                        // Reached when the query returned false without an error object.
                        resultObj.Code = "-1";
                        resultObj.Msg = "失败";
                    }
                }
                else { resultObj.Code = "0"; }
            }
            catch (Exception err)
            {
                CommonService.LogHelper.Error("查询航班信息-异常", this.RequestId, err);
                // Any exception, including one from parameter parsing, sets Code to 2002 with a
                // fixed message.
                resultObj.Code = "2002";
                resultObj.Msg = "查询航班信息-异常";
            }

            watch.Stop();

            string executeTime = watch.ElapsedMilliseconds.ToString() + "ms";
            // Logs the path, the elapsed time such as 35ms, the request id and the full result
            // object once per call, on every path including exceptions.
            CommonService.LogHelper.Info(requestUrl + "_response]_processTime[" + executeTime + "]_", this.RequestId, resultObj);

            return resultObj;
        }

        /// <summary>
        /// 更新额度信息
        /// </summary>
        /// <param name="Param">
        /// {
        /// "Service": "updateQuotaUsed", 
        /// "OrderNo": "订单编号",
        /// "Action": "action", 
        /// "Timestamp": "时间戳(yyyyMMddHHmmssfff),
        /// "RandStr": "随机字符串",
        /// "Signature": "签名值"
        /// }
        /// </param>
        /// <returns></returns>
        [Route("updatequotaused")]
        public CommonService.PubData.ResultInfo<Object> UpdateKAB_ED_Info()
        {
            string requestUrl = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            CommonService.PubData.ResultInfo<Object> resultObj = new CommonService.PubData.ResultInfo<Object>();
            CommonService.PubData.MsgInfo errorInfo = null;

            CommonService.PubData.CYInterfaceData.CYInterface_Request paramInfo = null;
            CommonService.PubData.CYInterfaceData.CYInterface_Resp result = null;
            bool audRet = false;
            try
            {
                // This action and SHILLEGAL_KAB parse the same CYInterface_Request type and call
                // the same KAB_InterFace, so the two routes differ only in the request body they
                // carry, such as the Service value listed in their summaries.
                paramInfo = this.GetParamObject<CommonService.PubData.CYInterfaceData.CYInterface_Request>(requestUrl, false, out errorInfo);
                if (errorInfo == null)
                {
                    // KAB_InterFace reports failure through result rather than errorInfo, so a
                    // parse error from GetParamObject is not copied to the response; with result
                    // still null the caller gets -1 and 失败.
                    audRet = OrderService.Common.InterFaceProc.KAB_InterFace(paramInfo, out result);
                    if (audRet)
                    {
                        resultObj.Data = result;
                        resultObj.Data = MakeResponseData(resultObj.Data);
                    }
                }
                if (!audRet)
                {
                    if (result != null)
                    {
                        // On failure the interface's own ReturnCode and ReturnMsg are passed
                        // through unchanged.
                        resultObj.Code = result.ReturnCode;
                        resultObj.Msg = result.ReturnMsg;
                    }
                    else
                    {
                        resultObj.Code = "-1";
                        resultObj.Msg = "失败";
                    }
                }
                else { resultObj.Code = "0"; }
            }
            catch (Exception err)
            {
                CommonService.LogHelper.Error("更新额度信息-异常", this.RequestId, err);
                resultObj.Code = "2002";
                resultObj.Msg = "更新额度信息-异常";
            }

            watch.Stop();

            string executeTime = watch.ElapsedMilliseconds.ToString() + "ms";
            CommonService.LogHelper.Info(requestUrl + "_response]_processTime[" + executeTime + "]_", this.RequestId, resultObj);

            return resultObj;
        }


        /// <summary>
        /// 违法审核
        /// </summary>
        /// <param name="Param">
        /// {
        /// "Service": "shillegal", 
        /// "OrderNo": "订单编号",
        /// "Action": "action", 
        /// "Timestamp": "时间戳(yyyyMMddHHmmssfff),
        /// "RandStr": "随机字符串",
        /// "Signature": "签名值"
        /// }
        /// </param>
        /// <returns></returns>
        [Route("shillegal")]
        public CommonService.PubData.ResultInfo<Object> SHILLEGAL_KAB()
        {
            string requestUrl = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            CommonService.PubData.ResultInfo<Object> resultObj = new CommonService.PubData.ResultInfo<Object>();
            CommonService.PubData.MsgInfo errorInfo = null;

            CommonService.PubData.CYInterfaceData.CYInterface_Request paramInfo = null;
            CommonService.PubData.CYInterfaceData.CYInterface_Resp result = null;
            bool audRet = false;
            try
            {
                // Same parse-then-call sequence as UpdateKAB_ED_Info; only the request body and
                // the logged route tell the two apart.
                paramInfo = this.GetParamObject<CommonService.PubData.CYInterfaceData.CYInterface_Request>(requestUrl, false, out errorInfo);
                if (errorInfo == null)
                {
                    audRet = OrderService.Common.InterFaceProc.KAB_InterFace(paramInfo, out result);
                    if (audRet)
                    {
                        resultObj.Data = result;
                        resultObj.Data = MakeResponseData(resultObj.Data);
                    }
                }
                if (!audRet)
                {
                    if (result != null)
                    {
                        // A non-null result on failure means the interface answered with its own
                        // code; null means it returned nothing, or parsing failed before the call.
                        resultObj.Code = result.ReturnCode;
                        resultObj.Msg = result.ReturnMsg;
                    }
                    else
                    {
                        resultObj.Code = "-1";
                        resultObj.Msg = "失败";
                    }
                }
                else { resultObj.Code = "0"; }
            }
            catch (Exception err)
            {
                CommonService.LogHelper.Error("更新额度信息-异常", this.RequestId, err);
                resultObj.Code = "2002";
                resultObj.Msg = "更新额度信息-异常";
            }

            watch.Stop();

            string executeTime = watch.ElapsedMilliseconds.ToString() + "ms";
            // Written after the catch, so failed and thrown calls are timed and logged too.
            CommonService.LogHelper.Info(requestUrl + "_response]_processTime[" + executeTime + "]_", this.RequestId, resultObj);

            return resultObj;
        }
    }
}
