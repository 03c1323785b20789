/*
 * Serves the POS endpoints for MHKY: looking up flight information, checking whether an order may
 * be placed for a flight, and generating and sending SMS verification messages. Each action parses
 * the request body with GetParamObject and calls the matching order-service routine only if
 * parsing reported no error. It returns a ResultInfo whose Code is "0" on success, the routine's
 * or parser's code on failure, "-1" when no error object exists, and "2002" when an exception
 * escapes. Every call is timed with a stopwatch, and the result is logged with the elapsed
 * milliseconds and request id.
 */
using System;
using System.Diagnostics;
using System.Web;
using System.Web.Http;

namespace BrivoRio.Controllers.POS
{
    /// <summary>
    /// 民航快运V2.0接口
    /// </summary>
    [RoutePrefix("cyapi/pos/mhky")]
    public class MHKYController : BaseController
    {

        /// <summary>
        /// 查询航班信息
        /// </summary>
        /// <param name="Param">
        /// {
        /// "OrderNo": "机票订单No", 
        /// "TripTime": "起飞时间", 
        /// "TripNo": "航班号", 
        /// "StartCode": "起飞机场代码", 
        /// "DestCode":"目标（终点）机场代码", 
        /// "Flag" : "是否向票务端获取航班信息:0-否,1-是"
        /// "Timestamp": "时间戳(yyyyMMddHHmmssfff),
        /// "RandStr": "随机字符串",
        /// "Signature": "签名值"
        /// }
        /// </param>
        /// <returns></returns>
        [Route("querytripinfo")]
        public CommonService.PubData.ResultInfo<Object> QueryTripInfo()
        {
            // Passed to GetParamObject and used as the prefix of the timing log line and, in two
            // actions, of the error log line.
            string requestUrl = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            CommonService.PubData.ResultInfo<Object> resultObj = new CommonService.PubData.ResultInfo<Object>();
            CommonService.PubData.MsgInfo errorInfo = null;

            OrderService.Data.OrderCommReqAndRes.P_OrderIdentityInfo paramInfo = null;
            // The flight lookup fills an object of the same type as the request parameters, which
            // becomes the response data on success.
            OrderService.Data.OrderCommReqAndRes.P_OrderIdentityInfo result = null;
            bool audRet = false;
            try
            {
                paramInfo = this.GetParamObject<OrderService.Data.OrderCommReqAndRes.P_OrderIdentityInfo>(requestUrl, false, out errorInfo);
                if (errorInfo == null)
                {
                    // A parse error skips this call and, with audRet false, is returned through
                    // errorInfo below.
                    audRet = OrderService.Proc.OrderCommProc.QueryTripInfo(MemberId, paramInfo, out result, out errorInfo);
                    if (audRet)
                    {
                        resultObj.Data = result;
                        resultObj.Data = MakeResponseData(resultObj.Data);
                    }
                }

                // On success only Code is set; Msg keeps whatever ResultInfo starts with.
                if (!audRet)
                {
                    if (errorInfo != null)
                    {
                        // errorInfo may come from either the parser or QueryTripInfo, since both
                        // write the same variable.
                        resultObj.Code = errorInfo.code;
                        resultObj.Msg = errorInfo.msg;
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
                CommonService.LogHelper.Error("查询航班信息-异常", this.RequestId, err);
                resultObj.Code = "2002";
                resultObj.Msg = "查询航班信息-异常";
            }

            watch.Stop();

            string executeTime = watch.ElapsedMilliseconds.ToString() + "ms";
            CommonService.LogHelper.Info(requestUrl + "_response]_processTime[" + executeTime + "]_", this.RequestId, resultObj);

            return resultObj;
        }


        /// <summary>
        /// 根据客票率判断是否可以下单接口
        /// </summary>
        /// <param name="Param">
        /// {
        /// "OrderNo": "机票订单No", 
        /// "TripTime": "起飞时间", 
        /// "TripNo": "航班号", 
        /// "StartCode": "起飞机场代码", 
        /// "DestCode":"目标（终点）机场代码", 
        /// "Timestamp": "时间戳(yyyyMMddHHmmssfff),
        /// "RandStr": "随机字符串",
        /// "Signature": "签名值"
        /// }
        /// </param>
        /// <returns></returns>
        [Route("checktripinfo")]
        public CommonService.PubData.ResultInfo<Object> CheckTripInfo()
        {
            string requestUrl = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            CommonService.PubData.ResultInfo<Object> resultObj = new CommonService.PubData.ResultInfo<Object>();
            CommonService.PubData.MsgInfo errorInfo = null;

            // CheckTripInfo reuses the flight-lookup parameter type, whose listed fields are the
            // same order, flight and airport values without Flag.
            OrderService.Data.OrderCommReqAndRes.P_OrderIdentityInfo paramInfo = null;
            object result = null;
            bool audRet = false;
            try
            {
                paramInfo = this.GetParamObject<OrderService.Data.OrderCommReqAndRes.P_OrderIdentityInfo>(requestUrl, false, out errorInfo);
                if (errorInfo == null)
                {
                    // Only a yes-or-no answer is produced: success returns Code 0 with no data,
                    // and a refusal comes back as errorInfo's code and message.
                    audRet = OrderService.Proc.OrderCommProc.CheckTripInfo(MemberId, paramInfo, out errorInfo);
                }

                if (!audRet)
                {
                    if (errorInfo != null)
                    {
                        resultObj.Code = errorInfo.code;
                        resultObj.Msg = errorInfo.msg;
                        // Data is cleared explicitly on this path; on the -1 path it stays at its
                        // default.
                        resultObj.Data = null;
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
                // Only the exception message is logged here, not the exception object, so no stack
                // trace reaches the log from this action or SendPostVerify.
                CommonService.LogHelper.Error(requestUrl, this.RequestId, "异常" + err.Message);
                resultObj.Code = "2002";
                resultObj.Msg = "发生异常";
            }

            watch.Stop();

            string executeTime = watch.ElapsedMilliseconds.ToString() + "ms";
            CommonService.LogHelper.Info(requestUrl + "_response]_processTime[" + executeTime + "]_", this.RequestId, resultObj);

            return resultObj;
        }

        /// <summary>
        /// 生成、发送短信验证信息
        /// </summary>
        /// <param name="Param">
        /// {
        /// "channerOrderId": "外部订单号",
        /// "phoneNum": "短信接收号码",
        /// "type": "类型(order:订单验证短信|cust_service:客服电话短信|passenger:开通保障短信)", 
        /// "Timestamp": "时间戳(yyyyMMddHHmmssfff),
        /// "RandStr": "随机字符串",
        /// "Signature": "签名值"
        /// }
        /// </param>
        /// <returns></returns>
        [Route("sendpostverify")]
        public CommonService.PubData.ResultInfo<Object> SendPostVerify()
        {
            string requestUrl = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            CommonService.PubData.ResultInfo<Object> resultObj = new CommonService.PubData.ResultInfo<Object>();
            CommonService.PubData.MsgInfo errorInfo = null;

            CommonService.PubData.CYInterfaceData.R_SendPostVerify result = null;
            CommonService.PubData.CYInterfaceData.P_SendPostVerify paramInfo = null;
            bool audRet = false;
            try
            {
                paramInfo = this.GetParamObject<CommonService.PubData.CYInterfaceData.P_SendPostVerify>(requestUrl, false, out errorInfo);
                if (errorInfo == null)
                {
                    // Unlike the other actions, every branch below puts result, after
                    // MakeResponseData, into Data, so whatever SendPostVerify wrote, or null,
                    // reaches the caller on failure as well as on success.
                    audRet = OrderService.Common.InterFaceProc.SendPostVerify(MemberId, paramInfo, out result, out errorInfo);
                }

                if (!audRet)
                {
                    if (errorInfo != null)
                    {
                        resultObj.Code = errorInfo.code;
                        resultObj.Msg = errorInfo.msg;
                        // The failure code and message come from errorInfo, while Data still
                        // carries the routine's result.
                        resultObj.Data = result;
                        resultObj.Data = MakeResponseData(resultObj.Data);
                    }
                    else
                    {
                        resultObj.Code = "-1";
                        resultObj.Msg = "失败";
                        resultObj.Data = result;
                        resultObj.Data = MakeResponseData(resultObj.Data);
                    }
                }
                else
                {
                    resultObj.Code = "0";
                    resultObj.Data = result;
                    resultObj.Data = MakeResponseData(resultObj.Data);
                }
            }
            catch (Exception err)
            {
                CommonService.LogHelper.Error(requestUrl, this.RequestId, "异常" + err.Message);
                // An exception anywhere, including in MakeResponseData, leaves Code 2002 and a
                // generic message; Data keeps whatever was assigned before the throw.
                resultObj.Code = "2002";
                resultObj.Msg = "发生异常";
            }

            watch.Stop();

            string executeTime = watch.ElapsedMilliseconds.ToString() + "ms";
            // Written after the catch, so every outcome, thrown or not, is timed and logged with
            // the request id.
            CommonService.LogHelper.Info(requestUrl + "_response]_processTime[" + executeTime + "]_", this.RequestId, resultObj);

            return resultObj;
        }

        
    }
}
