/*
 * Provides four POST endpoints under cyapi/b2c/product for mini-program clients: the nearest store
 * and a store list by coordinates, the notice list for a store, and shop or department details.
 * Each action reads the request path as its log key and times the call with a stopwatch. It parses
 * the posted JSON with GetParamObject, hands the fields to a CommonProcSmg query and passes the
 * returned data through MakeResponseData. A null MsgInfo from parsing and from the query yields
 * Code "0"; otherwise the MsgInfo code and message are returned. Exceptions are logged and
 * answered with Code "2002", and each action logs elapsed time and result after its try block.
 */
using System;
using System.Diagnostics;
using System.Web.Http;
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using Newtonsoft.Json.Linq;
using OrderService.Common;
using OrderService.Service.SMG_Api;
using BrivoRio.Controllers.POS;

namespace BrivoRio.Controllers.SMG
{
    /// <summary>
    /// 商品
    /// </summary>
    [RoutePrefix("cyapi/b2c/product")]
    public class ProductController : BaseController
    {
        /// <summary>
        /// 根据地理坐标查询门店信息
        /// </summary>
        /// <returns></returns>
        [Route("nearstore")]
        [HttpPost]
        public ResultInfo<object> GetNearStoreInfo()
        {
            // Used as the function name in both the error log and the timing log of this call.
            var funcName = System.Web.HttpContext.Current.Request.Url.LocalPath;

            // 计算处理时间
            var sw = new Stopwatch();
            // Started before parsing, so the logged time includes parsing and the store lookup.
            sw.Start();

            var result = new ResultInfo<object>();
            MsgInfo msg = null;

            string localtype = string.Empty;
            string longitude = string.Empty;
            string latitude = string.Empty;

            try
            {
                // post数据转换
                var retObj = GetParamObject<JObject>(funcName, false, out msg);
                // The coordinates and localtype are forwarded as strings; this action neither
                // parses nor range-checks them.
                if (null != retObj)
                {
                    localtype = JsonHelper.GetJObjectValue(retObj, "localtype");
                    longitude = JsonHelper.GetJObjectValue(retObj, "longitude");
                    latitude = JsonHelper.GetJObjectValue(retObj, "latitude");
                }

                // Skipped when parsing already produced msg; that msg then drives the error branch
                // below.
                if (msg == null)
                {
                    result.Data = CommonProcSmg.GetNearMd(localtype, longitude, latitude, out msg);
                    result.Data = MakeResponseData(result.Data);
                }

                // On failure Data is left as GetNearMd returned it, whereas the other actions in
                // this controller clear Data alongside an error code.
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
            catch (Exception ex)
            {
                LogHelper.Error(funcName, RequestId, "附近门店查询异常!" + ex, "");

                // Data may already hold a query result if the exception was thrown after it was
                // assigned; only Code and Msg change here.
                result.Code = "2002";
                result.Msg = "附近门店查询异常";
            }

            sw.Stop();
            var processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            // Runs after the catch, so exception responses are timed and logged too.
            LogHelper.Info(funcName + "_response]_processTime[" + processTime + "]_", RequestId, result, "");
            return result;
        }

        /// <summary>
        /// 根据地理坐标查询门店列表
        /// </summary>
        /// <returns></returns>
        [Route("storelist")]
        [HttpPost]
        public ResultInfo<object> GetNearStoreListInfo()
        {
            var funcName = System.Web.HttpContext.Current.Request.Url.LocalPath;

            // 计算处理时间
            var sw = new Stopwatch();
            sw.Start();

            var result = new ResultInfo<object>();
            MsgInfo msg = null;

            string localtype = string.Empty;
            string longitude = string.Empty;
            string latitude = string.Empty;

            try
            {
                // post数据转换
                var retObj = GetParamObject<JObject>(funcName, false, out msg);
                // Takes the same three inputs as nearstore and forwards them unchanged to the list
                // variant of the query.
                if (null != retObj)
                {
                    localtype = JsonHelper.GetJObjectValue(retObj, "localtype");
                    longitude = JsonHelper.GetJObjectValue(retObj, "longitude");
                    latitude = JsonHelper.GetJObjectValue(retObj, "latitude");
                }

                if (msg == null)
                {
                    // Takes the list variant of the coordinate lookup; its result is wrapped by
                    // MakeResponseData before the msg check.
                    result.Data = CommonProcSmg.GetNearMdList(localtype, longitude, latitude, out msg);
                    result.Data = MakeResponseData(result.Data);
                }

                if (msg != null)
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    // Data is cleared so clients never see a partial list next to an error code.
                    result.Data = null;
                }
                else
                {
                    result.Code = "0";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(funcName, RequestId, "门店列表异常!" + ex, "");

                result.Code = "2002";
                result.Msg = "门店列表查询异常";
            }

            sw.Stop();
            var processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(funcName + "_response]_processTime[" + processTime + "]_", RequestId, result, "");
            return result;
        }

        /// <summary>
        /// 获取提示信息
        /// </summary>
        /// <returns></returns>
        [Route("infolist")]
        [HttpPost]
        public ResultInfo<object> GetInfoList()
        {
            var funcName = System.Web.HttpContext.Current.Request.Url.LocalPath;

            // 计算处理时间
            var sw = new Stopwatch();
            sw.Start();

            var result = new ResultInfo<object>();
            MsgInfo msg = null;

            string ddly = string.Empty;
            string dhfs = string.Empty;
            string storeId = string.Empty;

            try
            {
                // post数据转换
                var retObj = GetParamObject<JObject>(funcName, false, out msg);
                // No SystemInfo.ddly fallback is applied here, so ddly is forwarded to the query
                // exactly as read from the request.
                if (null != retObj)
                {
                    ddly = JsonHelper.GetJObjectValue(retObj, "ddly");
                    dhfs = JsonHelper.GetJObjectValue(retObj, "dhfs");
                    storeId = JsonHelper.GetJObjectValue(retObj, "storeId");
                }

                if (msg == null)
                {
                    // Only storeId and ddly are passed to the notice query.
                    result.Data = CommonProcSmg.GetInfoList(storeId, ddly, out msg);
                    result.Data = MakeResponseData(result.Data);
                }

                if (msg != null)
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    // Cleared on error for the same reason as in the store list action.
                    result.Data = null;
                }
                else
                {
                    result.Code = "0";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(funcName, RequestId, "提示信息获取异常!" + ex, "");

                result.Code = "2002";
                result.Msg = "提示信息查询异常";
            }

            sw.Stop();
            var processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(funcName + "_response]_processTime[" + processTime + "]_", RequestId, result, "");
            return result;
        }

        /// <summary>
        /// 获取店铺/部门
        /// </summary>
        /// <returns></returns>
        [Route("queryshopinfo")]
        [HttpPost]
        public ResultInfo<object> GetShopOrBMInfo()
        {
            var funcName = System.Web.HttpContext.Current.Request.Url.LocalPath;

            // 计算处理时间
            var sw = new Stopwatch();
            sw.Start();

            var result = new ResultInfo<object>();
            MsgInfo msg = null;

            string ddly = string.Empty;
            string deptCode = string.Empty;
            string storeId = string.Empty;

            try
            {
                // post数据转换
                var retObj = GetParamObject<JObject>(funcName, false, out msg);
                if (null != retObj)
                {
                    ddly = JsonHelper.GetJObjectValue(retObj, "ddly");
                    deptCode = JsonHelper.GetJObjectValue(retObj, "deptCode");
                    storeId = JsonHelper.GetJObjectValue(retObj, "storeId");
                }

                if (msg == null)
                {
                    // The lookup is keyed by storeId and deptCode as read from the request, with
                    // no fallback values.
                    result.Data = CommonProcSmg.GetShopOrBMInfo(storeId, deptCode, out msg);
                    result.Data = MakeResponseData(result.Data);
                }

                if (msg != null)
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    // Cleared so an error response carries no shop or department data.
                    result.Data = null;
                }
                else
                {
                    result.Code = "0";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(funcName, RequestId, "提示信息获取异常!" + ex, "");

                result.Code = "2002";
                result.Msg = "提示信息查询异常";
            }

            sw.Stop();
            var processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(funcName + "_response]_processTime[" + processTime + "]_", RequestId, result, "");
            return result;
        }
    }
}
