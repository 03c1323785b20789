/*
 * Exposes order endpoints under cyapi/b2c/order as HTTP POST actions: preparing a temporary order,
 * reading it back, confirming it, cancelling, listing, showing detail, updating delivery data and
 * creating an order in one step. Each action follows the same path: it takes the request path as a
 * trace key, starts a stopwatch, parses the body through the base controller's GetParamObject, and
 * hands the parsed values plus the base controller's MemberId to a static SMG_OrderCommProc
 * method. A MsgInfo left null by parsing and by processing means success, reported as Code "0"
 * with Data passed through MakeResponseData; a non-null MsgInfo supplies Code and Msg instead.
 * Exceptions become Code "2002", and the envelope is then logged with the elapsed milliseconds
 * under RequestId.
 */
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using Newtonsoft.Json.Linq;
using OrderService.Data;
using static OrderService.Data.OrderCommReqAndRes;
using static OrderService.Data.SMG_DataReqAndRes;
using OrderService.Order;
using OrderService.Proc;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace BrivoRio.Controllers.SMG
{
    /// <summary>
    /// Each action's Route is appended to this prefix, so CreateTempOrderInfo answers POST
    /// cyapi/b2c/order/createprepare and CancelOrder answers POST cyapi/b2c/order/cancel.
    /// </summary>
    [RoutePrefix("cyapi/b2c/order")]
    public class SMGOrderController:BrivoRio.Controllers.POS.BaseController
    {
        [Route("createprepare")]
        [HttpPost]
        public ResultInfo<object> CreateTempOrderInfo()
        {
            // The local path (the URL path without host or query string) is the trace key for both
            // the error log in the catch and the response log at the end.
            var curtrace = HttpContext.Current.Request.Url.LocalPath;
            // Timing starts before parsing, so the logged processTime covers body parsing, the
            // processing call and response shaping together.
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            // ddh receives the order number produced by the prepare step and is the only value
            // returned to the client on success.
            string ddh = string.Empty;
            bool succ = false;
          
            try
            {
                // Parsing problems come back through msgInfo; only a null msgInfo lets the request
                // reach the processing layer, otherwise its code and message are returned
                // directly.
                P_TempOrderCreateInfo reqData = GetParamObject<P_TempOrderCreateInfo>(curtrace, true, out msgInfo,true,true,true);
                if (msgInfo == null)
                {
                    // Success needs both a true return value and a null msgInfo; either signal
                    // alone sends the request down the error branch.
                    succ = SMG_OrderCommProc.MakeOrderPrepareInfo(this.MemberId, reqData, out ddh, out msgInfo);
                    if (!succ || msgInfo != null)
                    {
                        //错误情况
                        ret.Code = msgInfo.code;
                        ret.Msg = msgInfo.msg;
                    }
                    else
                    {
                        // The anonymous object makes the payload serialise as a single orderNum
                        // field holding the new order number.
                        ret.Code = "0";
                        ret.Data = new
                        {
                            orderNum = ddh
                        };
                        ret.Data = MakeResponseData(ret.Data);
                    }

                }
                else
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                }
            }
            catch (Exception ex)
            {
                // The catch replaces any Code or Msg set earlier in the try block with the fixed
                // code "2002" and does not rethrow, so the response log below still runs.
                LogHelper.Error(curtrace, this.RequestId, ("创建临时订单-异常!" + ex), "");
                ret.Code = "2002";
                ret.Msg = "创建临时订单,发生异常";
            }
            stopwatch.Stop();
            // The elapsed time is logged as text with a unit suffix, e.g. 37 elapsed milliseconds
            // become "37ms".
            var processTime = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(
            curtrace + "_response]_processTime[" + processTime + "]_"
            , this.RequestId, ret, "");
            //返回响应信息



            return ret;
        }
        /// <summary>
        /// 获取订单临时订单信息
        /// </summary>
        /// <returns></returns>
        [Route("gettemporderinfo")]
        [HttpPost]
        public ResultInfo<object> GetTempOrderInfo()
        {
            // Reads a prepared temporary order back, keyed by member, store, ddly and order number
            // taken from a loosely parsed body.
            var curtrace = HttpContext.Current.Request.Url.LocalPath;
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            string ddh = string.Empty;
            string sjch=string.Empty;
            string storeId = string.Empty;
            try
            {
                // The body is parsed as a plain JObject, so fields are read one by one by name
                // rather than bound to a request type.
                var reqData = GetParamObject<JObject>(curtrace, true, out msgInfo,true,true,true);
                // Fields are read whenever a JObject came back, even if msgInfo already reports a
                // problem; if reqData is null but msgInfo is null, the three empty strings are
                // still passed to the processing call.
                if (reqData != null)
                {
                    ddh = JsonHelper.GetJObjectValue(reqData, "orderNum");
                    // Unlike cancel, list and detail, no SystemInfo.ddly fallback is applied here,
                    // so an empty ddly reaches GetTempOrderDetailInfo unchanged.
                    sjch= JsonHelper.GetJObjectValue(reqData, "ddly");
                    storeId = JsonHelper.GetJObjectValue(reqData, "storeId");
                }
                if (msgInfo == null)
                {
                    // Data is assigned before msgInfo is checked, so an error response still
                    // carries whatever the processing call returned, shaped by MakeResponseData.
                    ret.Data = SMG_OrderCommProc.GetTempOrderDetailInfo(this.MemberId,storeId,sjch,ddh,  out msgInfo);
                    ret.Data = MakeResponseData(ret.Data);
                    if (msgInfo != null)
                    {
                        //错误情况
                        ret.Code = msgInfo.code;
                        ret.Msg = msgInfo.msg;
                    }
                    else
                    {
                        ret.Code = "0";
                    }
                }
                else
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(curtrace, this.RequestId, ("创建临时订单-异常!" + ex), "");
                ret.Code = "2002";
                ret.Msg = "创建临时订单,发生异常";
            }
            stopwatch.Stop();
            var processTime = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(
            curtrace + "_response]_processTime[" + processTime + "]_"
            , this.RequestId, ret, "");
            //返回响应信息



            return ret;

        }
        /// <summary>
        /// 确认创建临时订单信息
        /// </summary>
        /// <returns></returns>
        [Route("createconfirm")]
        [HttpPost]
        public ResultInfo<object> CreateConfirmOrderInfo()
        {
            // outParam receives the confirmed order data that becomes Data on success.
            var curtrace = HttpContext.Current.Request.Url.LocalPath;
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> ret = new ResultInfo<object>();
            R_ConfirmOrderCreateInfo outParam=null;
            MsgInfo msgInfo = null;
            string ddh = string.Empty;
            bool succ = false;
          
            try
            {
                // The body binds to P_ConfirmOrderCreateInfo and is handed unchanged to
                // MakeOrderConfirm together with MemberId.
                var reqData = GetParamObject<P_ConfirmOrderCreateInfo>(curtrace, true, out msgInfo,true,true,true);
                if (msgInfo == null)
                {
                    succ = SMG_OrderCommProc.MakeOrderConfirm(this.MemberId, reqData,out outParam, out msgInfo);
                    // As in the prepare step, a false return or a non-null msgInfo each count as
                    // failure.
                    if (!succ || msgInfo != null)
                    {
                        //错误情况
                        ret.Code = msgInfo.code;
                        ret.Msg = msgInfo.msg;
                    }
                    else
                    {
                        ret.Code = "0";
                        ret.Data = outParam;
                        ret.Data = MakeResponseData(ret.Data);
                    }

                }
                else
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(curtrace, this.RequestId, ("创建临时订单-异常!" + ex), "");
                ret.Code = "2002";
                ret.Msg = "创建临时订单,发生异常";
            }
            stopwatch.Stop();
            var processTime = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(
            curtrace + "_response]_processTime[" + processTime + "]_"
            , this.RequestId, ret, "");
            //返回响应信息



            return ret;
        }
        /// <summary>
        /// 订单取消
        /// </summary>
        /// <returns></returns>
        [Route("cancel")]
        [HttpPost]
        public ResultInfo<object> CancelOrder()
        {
            // Cancels an order identified by order number, store and ddly read from a JObject
            // body.
            var curtrace = HttpContext.Current.Request.Url.LocalPath;
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> ret = new ResultInfo<object>();
            // outParam is never assigned in this action, so a successful cancel returns Data built
            // from null and the outcome is carried by Code alone.
            R_ConfirmOrderCreateInfo outParam=null;
            MsgInfo msgInfo = null;
            string orderid = string.Empty;
            string storeid = string.Empty;
            string sjch = string.Empty;
            bool succ = false;
            try
            {
                var reqData = GetParamObject<JObject>(curtrace, true, out msgInfo,true,true,true);
                if (reqData != null)
                {
                    orderid = JsonHelper.GetJObjectValue(reqData, "orderNum");
                    storeid = JsonHelper.GetJObjectValue(reqData, "storeId");
                    sjch = JsonHelper.GetJObjectValue(reqData, "ddly");
                    // An empty or missing ddly falls back to SystemInfo.ddly; the fallback only
                    // runs when a JObject was parsed.
                    if (string.IsNullOrEmpty(sjch))
                    {
                        sjch = SystemInfo.ddly; //收银终端机号
                    }
                }
                if (msgInfo == null)
                {
                    // Argument order differs from the read actions: ddly comes before storeId
                    // here, and the order number comes last.
                    succ = SMG_OrderCommProc.CancelOrder(this.MemberId,sjch,storeid, orderid, out msgInfo);
                    if (!succ || msgInfo != null)
                    {
                        //错误情况
                        ret.Code = msgInfo.code;
                        ret.Msg = msgInfo.msg;
                    }
                    else
                    {
                        ret.Code = "0";
                        ret.Data = outParam;
                        ret.Data = MakeResponseData(ret.Data);
                    }

                }
                else
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(curtrace, this.RequestId, ("创建临时订单-异常!" + ex), "");
                ret.Code = "2002";
                ret.Msg = "创建临时订单,发生异常";
            }
            stopwatch.Stop();
            var processTime = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(
            curtrace + "_response]_processTime[" + processTime + "]_"
            , this.RequestId, ret, "");
            //返回响应信息



            return ret;
        }
        /// <summary>
        /// 订单列表信息
        /// </summary>
        /// <returns></returns>
        [Route("orderlist")]
        [HttpPost]
        public ResultInfo<object> GetOrderList()
        {
            // Returns one page of the member's orders, filtered by store and ordertype, with the
            // total count alongside.
            var curtrace = HttpContext.Current.Request.Url.LocalPath;
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            string sjch = string.Empty;
            string storeCode =string.Empty;
            // paegNo holds the request's pageNo text; paging values stay strings and are passed
            // unparsed to GetOrderTypeList.
            string paegNo = string.Empty;
            string pageSize=string.Empty;
            string ordertype = string.Empty;
            string storeId = string.Empty;
            List<R_OrderDetalInfo> outList = null;
            try
            {
                var reqData = GetParamObject<JObject>(curtrace, true, out msgInfo, true, true, true);
                if (reqData != null)
                {
                    storeId = JsonHelper.GetJObjectValue(reqData, "storeId");
                    ordertype = JsonHelper.GetJObjectValue(reqData, "ordertype");
                    paegNo = JsonHelper.GetJObjectValue(reqData, "pageNo");
                    pageSize = JsonHelper.GetJObjectValue(reqData, "pageSize");
                    sjch = JsonHelper.GetJObjectValue(reqData, "ddly");
                    if (string.IsNullOrEmpty(sjch))
                    {
                        sjch = SystemInfo.ddly; //收银终端机号
                    }
                }
                if (msgInfo == null)
                {
                    int total = 0;
                    // total is filled by the processing call as an out value and reported next to
                    // the returned rows.
                    outList= SMG_OrderCommProc.GetOrderTypeList(this.MemberId,storeId,paegNo, pageSize,sjch, ordertype,out total, out msgInfo);
                    if (msgInfo != null)
                    {
                        //错误情况
                        ret.Code = msgInfo.code;
                        ret.Msg = msgInfo.msg;
                    }
                    else
                    {
                        // A null list becomes an empty one so the response's data field is an
                        // empty array rather than null.
                        if (outList == null) outList = new List<R_OrderDetalInfo>();
                        // IsNullOrEmpty turns a null page value into an empty string, e.g. a body
                        // without pageSize yields pageSize "" in the response when GetJObjectValue
                        // returns null for it.
                        if(string.IsNullOrEmpty(paegNo))paegNo = string.Empty;
                        if(string.IsNullOrEmpty(pageSize))pageSize = string.Empty;
                        ret.Code = "0";
                        // The response echoes the paging input next to total and the rows, e.g. {
                        // pageNo: "1", pageSize: "10", total: 23, data: [...] }.
                        ret.Data = new {
                            pageNo = paegNo,
                            pageSize=pageSize,
                            total=total,
                            data= outList
                        };
                        ret.Data = MakeResponseData(ret.Data);
                    }

                }
                else
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(curtrace, this.RequestId, ("查询购物车异常!" + ex), "");
                ret.Code = "2002";
                ret.Msg = "查询购物车商品异常!";
            }
            stopwatch.Stop();
            var processTime = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(
            curtrace + "_response]_processTime[" + processTime + "]_"
            , this.RequestId, ret, "");
            //返回响应信息



            return ret;

        }
        /// <summary>
        /// 订单详情
        /// </summary>
        /// <returns></returns>
        [Route("orderdetail")]
        [HttpPost]
        public ResultInfo<object> GetOrderDetail()
        {
            // Returns the detail of a placed order; ddly falls back to SystemInfo.ddly as in
            // cancel and list.
            var curtrace = HttpContext.Current.Request.Url.LocalPath;
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            string ddh = string.Empty;
            string sjch = string.Empty;
            string storeId = string.Empty;
            try
            {
                var reqData = GetParamObject<JObject>(curtrace, true, out msgInfo, true, true, true);
                if (reqData != null)
                {
                    ddh = JsonHelper.GetJObjectValue(reqData, "orderNum");
                    sjch = JsonHelper.GetJObjectValue(reqData, "ddly");
                    storeId = JsonHelper.GetJObjectValue(reqData, "storeId");
                    if (string.IsNullOrEmpty(sjch))
                    {
                        sjch = SystemInfo.ddly; //收银终端机号
                    }
                }
                if (msgInfo == null)
                {
                    // The trailing -1 is passed to GetOrderDetailInfo as given; temporary orders
                    // use the separate GetTempOrderDetailInfo call instead.
                    ret.Data = SMG_OrderCommProc.GetOrderDetailInfo(this.MemberId, storeId, sjch, ddh, out msgInfo, -1);
                    // As in GetTempOrderInfo, Data is shaped before msgInfo decides between Code
                    // "0" and the error code.
                    ret.Data = MakeResponseData(ret.Data);
                    if (msgInfo != null)
                    {
                        //错误情况
                        ret.Code = msgInfo.code;
                        ret.Msg = msgInfo.msg;
                    }
                    else
                    {
                        ret.Code = "0";
                    }
                }
                else
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(curtrace, this.RequestId, ("创建临时订单-异常!" + ex), "");
                ret.Code = "2002";
                ret.Msg = "创建临时订单,发生异常";
            }
            stopwatch.Stop();
            var processTime = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(
            curtrace + "_response]_processTime[" + processTime + "]_"
            , this.RequestId, ret, "");
            //返回响应信息



            return ret;

        }
        /// <summary>
        /// 更新订单信息
        /// </summary>
        /// <returns></returns>
        [Route("updatedelivery")]
        [HttpPost]
        public ResultInfo<object> UpdateOrderDelivery()
        {
            // Updates an order's delivery data from a typed request body.
            var curtrace = HttpContext.Current.Request.Url.LocalPath;
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            string ddh = string.Empty;
            string sjch = string.Empty;
            string ordercode = string.Empty;
            try
            {
                // The whole P_UpdateOrderDeliveryInfo body goes to UpdateOrder_Delivery, whose
                // return value becomes Data before msgInfo is inspected.
                var reqData = GetParamObject<P_UpdateOrderDeliveryInfo>(curtrace, true, out msgInfo,true,true,true);
                if (msgInfo == null)
                {
                    ret.Data = SMG_OrderCommProc.UpdateOrder_Delivery(this.MemberId, reqData,out msgInfo);
                    ret.Data = MakeResponseData(ret.Data);
                    if (msgInfo != null)
                    {
                        //错误情况
                        ret.Code = msgInfo.code;
                        ret.Msg = msgInfo.msg;
                    }
                    else
                    {
                        ret.Code = "0";
                    }
                }
                else
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                }
            }
            catch (Exception ex)
            {
                // This catch logs and reports with its own delivery-update message instead of the
                // shared temporary-order text, still with code "2002".
                LogHelper.Error(curtrace, this.RequestId, ("更新订单配送信息-异常!" + ex), "");
                ret.Code = "2002";
                ret.Msg = "更新订单配送信息,发生异常";
            }
            stopwatch.Stop();
            var processTime = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(
            curtrace + "_response]_processTime[" + processTime + "]_"
            , this.RequestId, ret, "");
            //返回响应信息



            return ret;

        }

        /// <summary>
        /// 创建订单(无须购物车直接下单)
        /// </summary>
        /// <returns></returns>
        [Route("createorder")]
        [HttpPost]
        public ResultInfo<object> CreateOrderFast()
        {
            // Creates an order directly from one goods entry described by P_AddShopCartInfo,
            // without a separate cart step.
            var curtrace = HttpContext.Current.Request.Url.LocalPath;
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> ret = new ResultInfo<object>();
            R_ConfirmOrderCreateInfo outParam = null;
            MsgInfo msgInfo = null;
            string ddh = string.Empty;
            bool succ = false;
            // deleteMsgInfo collects the outcome of the cleanup call on failure; it is not read
            // afterwards, so the cleanup result never reaches the client.
            MsgInfo deleteMsgInfo = null;

            try
            {
                var reqData = GetParamObject<P_AddShopCartInfo>(curtrace, true, out msgInfo, true, true, true);
                if (msgInfo == null)
                {
                    // Success needs both a true return value and a null msgInfo, matching the
                    // prepare and confirm actions.
                    succ = SMG_OrderCommProc.CreateOrderFast(this.MemberId, reqData, out outParam, out msgInfo);
                    if (!succ || msgInfo != null)
                    {
                        // On failure the goods entry named by the request (member, ddly, store
                        // code, goodsGuid) is deleted from the cart before the error is reported.
                        try
                        {
                            // int.Parse throws for a null or non-numeric storeCode; the empty
                            // catch swallows that and any delete failure, so cleanup never
                            // replaces the processing error in the response.
                            OrderProc_DB_SMG.Delete_ORDER_CART_Goods(this.MemberId, reqData.ddly, int.Parse(reqData.storeCode), reqData.goodsGuid, out deleteMsgInfo);
                        }
                        catch
                        {

                        }

                        //错误情况
                        ret.Code = msgInfo.code;
                        ret.Msg = msgInfo.msg;
                    }
                    else
                    {
                        ret.Code = "0";
                        // On success outParam, filled by CreateOrderFast, is returned as the order
                        // payload, the same shape the confirm action returns.
                        ret.Data = outParam;
                        ret.Data = MakeResponseData(ret.Data);
                    }

                }
                else
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                }
            }
            catch (Exception ex)
            {
                // An exception thrown during parsing or processing lands here and yields code
                // "2002"; the cleanup's own exceptions never reach this catch.
                LogHelper.Error(curtrace, this.RequestId, ("创建临时订单-异常!" + ex), "");
                ret.Code = "2002";
                ret.Msg = "创建临时订单,发生异常";
            }
            stopwatch.Stop();
            var processTime = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(
            curtrace + "_response]_processTime[" + processTime + "]_"
            , this.RequestId, ret, "");
            //返回响应信息



            return ret;
        }
    }
}
