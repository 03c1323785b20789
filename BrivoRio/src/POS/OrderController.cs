/*
 * Exposes point-of-sale order operations as HTTP POST actions under the route prefix
 * cyapi/pos/order, each returning a ResultInfo<object> envelope. Every action follows one pattern:
 * capture the request path, start a stopwatch, optionally call Check_MD, bind the body to a
 * parameter type with GetParamObject, hand it to a static backend (mostly OrderCommProc, also
 * PrintProc and PlatformProc), and map the returned boolean and MsgInfo onto Code, Msg, Tips and
 * Data. Code "0" means success, and caught exceptions become "2002". Some failure branches fall
 * back to "2001" or "-1" when no message object exists. The actions share no state of their own
 * beyond the inherited MemberId and RequestId members. Each path that reaches the end of an action
 * logs the response with its elapsed time, keyed by path and request id.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System.Web.Http;

using Newtonsoft.Json;
using CommonService;
using CommonService.PubData;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using OrderService.Proc;
using BrivoRio.Controllers;
using OrderService.Data;
using static OrderService.Data.OrderCommReqAndRes;
using OrderService.Print;

namespace BrivoRio.Controllers.POS
{
    /// <summary>
    /// 订单处理
    /// </summary>
    [RoutePrefix("cyapi/pos/order")]
    public class OrderController : BaseController
    {
        /// <summary>
        /// 订单创建
        /// </summary>
        /// <returns></returns>
        [Route("create")]
        [HttpPost]
        public ResultInfo<object> CreateOrder()
        {
            // The local path, for example /cyapi/pos/order/create when the site is hosted at the
            // root, is used twice: as the key handed to GetParamObject and as the prefix of the
            // response log line written at the end.
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            // Timing starts before authorization and parsing, so the logged duration covers the
            // whole action. It is stopped only after the try/catch, so a return from inside the
            // try writes no timing log.
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            // res is the single envelope returned on every path. Its Code stays unset until one of
            // the success, failure or exception branches below assigns it.
            ResultInfo<object> res = new ResultInfo<object>();
            // sMsgInfo is the shared error channel. GetParamObject sets it when the body cannot be
            // bound, and OrderCommProc writes its own failure or hint message into the same
            // variable through its out parameter.
            MsgInfo sMsgInfo = null;
            P_CreatOrderInfo pm = null;
            R_CreatOrderInfo r_CreatOrderInfo = null;
            // result starts false so that a binding failure, which skips the backend call
            // entirely, still lands in the failure branch and reports the binder's message.
            bool result = false;
            try
            {
                // A non-null value from Check_MD is an already built response and is returned
                // unchanged. That return skips parsing, the backend call and the closing timing
                // log.
                var ret_user = Check_MD();
                if (ret_user != null)
                    return ret_user;

                // The request body is bound to P_CreatOrderInfo. The same flag values are passed
                // by nearly every action in this controller; FastTransaction is the one that
                // passes true as the second argument.
                pm = GetParamObject<P_CreatOrderInfo>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // MemberId, inherited from the base controller, goes in alongside the parsed
                    // parameters. r_CreatOrderInfo is read only when the returned flag is true.
                    result = OrderCommProc.CreatOrder(MemberId, pm, out r_CreatOrderInfo, out sMsgInfo);
                    if (result)
                    {
                        res.Data = r_CreatOrderInfo;
                        // The raw result is stored first and then replaced by whatever
                        // MakeResponseData returns, so the client receives the transformed form
                        // rather than the R_ object itself.
                        res.Data = MakeResponseData(res.Data);
                    }
                }
                // On failure the three response fields are copied from sMsgInfo, whether it came
                // from binding or from the backend.
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    // Success sets only Code to "0"; Msg and Tips keep the values ResultInfo
                    // starts with.
                    res.Code = "0";
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error(urlPath, RequestId, "订单生成异常！" + ex, "");
                // Any exception from binding, the backend or MakeResponseData becomes code 2002
                // with a fixed message, and here Tips repeats Msg.
                res.Code = "2002";
                res.Msg = "订单生成异常";
                res.Tips = res.Msg;
            }
            sw.Stop();
            // Elapsed time is written as whole milliseconds with an ms suffix. For example, 153
            // elapsed milliseconds gives a log prefix of urlPath +
            // "_response]_processTime[153ms]_".
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            // The final envelope, including its Data, is logged under RequestId just before it is
            // returned.
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        /// 订单添加商品
        /// </summary>
        /// <returns></returns>
        [Route("addgoods")]
        [HttpPost]
        public ResultInfo<object> AddOrderGoods()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            R_OrderGoods r_OrderGoods = null;
            bool result = false;
            // msg receives a text output from AddOrderGoods that plays no part in the response;
            // hints reach the client through sMsgInfo instead.
            string msg;
            try
            {
                // As in CreateOrder, a non-null authorization result ends the action here without
                // a timing log.
                var ret_user = Check_MD();
                if (ret_user != null)
                    return ret_user;

                // The body is bound to P_AddGoodsInfo. A binding problem leaves result false and
                // skips the backend.
                P_AddGoodsInfo pm = GetParamObject<P_AddGoodsInfo>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // The backend may return true and still fill sMsgInfo. The success branch
                    // below treats that case as a hint rather than an error.
                    result = OrderCommProc.AddOrderGoods(MemberId, pm, out msg, out r_OrderGoods, out sMsgInfo);
                    if (result)
                    {
                        res.Data = r_OrderGoods;
                        res.Data = MakeResponseData(res.Data);
                    }
                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    res.Msg = "";
                    // A successful call that also produced a MsgInfo uses its tips text for both
                    // Msg and Tips. Its code and msg are ignored, so Code stays "0".
                    if (sMsgInfo != null)
                    {
                        res.Msg = sMsgInfo.tips;
                        res.Tips = sMsgInfo.tips;
                    }
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error("订单添加商品-异常", RequestId, ex, "");
                // Unlike CreateOrder, this exception branch sets only Code and Msg and leaves Tips
                // unset.
                res.Code = "2002";
                res.Msg = "订单添加商品-异常";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        /// 订单添加会员信息
        /// </summary>
        /// <returns></returns>
        [Route("addmember")]
        [HttpPost]
        public ResultInfo<object> AddOrderMember()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            R_MemberInfo r_MemberInfo = null;
            bool result = false;
            try
            {
                // This action has no Check_MD step and goes straight to binding P_GetMemberInfo.
                P_GetMemberInfo pm = GetParamObject<P_GetMemberInfo>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // AddOrderMember receives no MemberId, unlike the create and add-goods calls.
                    // r_MemberInfo is attached only when the call returns true.
                    result = OrderCommProc.AddOrderMember(pm, out r_MemberInfo, out sMsgInfo);
                    if (result)
                    {
                        res.Data = r_MemberInfo;
                        // The member result is passed through MakeResponseData in the same way as
                        // the order results above.
                        res.Data = MakeResponseData(res.Data);
                    }
                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error("临时订单信息生成正式订单-异常", RequestId, ex, "");
                // The exception branch sets only Code and Msg.
                res.Code = "2002";
                res.Msg = "发生异常";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }
       

        /// <summary>
        /// 订单准备付款
        /// </summary>
        /// <returns></returns>
        [Route("prepare")]
        [HttpPost]
        public ResultInfo<object> OrderPrepare()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            R_OrderPrepare r_OrderPrepare = null;
            bool result = false;
            try
            {
                // Prepare-for-payment is gated by Check_MD; an early return here produces no
                // timing log.
                var ret_user = Check_MD();
                if (ret_user != null)
                    return ret_user;

                // The body is bound to P_OrderPrepare, the same type PrepareCalculatePromotion
                // uses further down.
                P_OrderPrepare pm = GetParamObject<P_OrderPrepare>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // MemberId and the parsed parameters go to OrderCommProc.OrderPrepare. Its
                    // R_OrderPrepare output becomes the response data only on success.
                    result = OrderCommProc.OrderPrepare(MemberId, pm, out r_OrderPrepare, out sMsgInfo);
                    if (result)
                    {
                        res.Data = r_OrderPrepare;
                        res.Data = MakeResponseData(res.Data);
                    }
                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    // Success carries only Code "0" and the transformed data; no message text is
                    // set.
                    res.Code = "0";
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error("订单准备付款-异常", RequestId, ex, "");
                res.Code = "2002";
                res.Msg = "准备付款异常";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        /// 同步订单付款信息
        /// </summary>
        /// <returns></returns>
        [Route("addpay")]
        [HttpPost]
        public ResultInfo<object> OrderAddPay()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            R_OrderAddPay r_OrderAddPay = null;
            bool result = false;
            try
            {
                // Payment synchronization is also gated by Check_MD.
                var ret_user = Check_MD();
                if (ret_user != null)
                    return ret_user;

                P_OrderAddPay pm = GetParamObject<P_OrderAddPay>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // Nothing is attached here. Data is set in the success branch below, so it is
                    // present exactly when result is true.
                    result = OrderCommProc.OrderAddPay(MemberId, pm, out r_OrderAddPay, out sMsgInfo);
                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    res.Data = r_OrderAddPay;
                    // r_OrderAddPay is passed through MakeResponseData before it is returned.
                    res.Data = MakeResponseData(res.Data);
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error("同步订单付款信息-异常", RequestId, ex, "");
                res.Code = "2002";
                res.Msg = "同步订单付款信息异常！";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        /// 订单完成
        /// </summary>
        /// <returns></returns>
        [Route("commit")]
        [HttpPost]
        public ResultInfo<object> OrderCommit()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            bool result = false;
            R_Order r_Order = null;
            try
            {


                // The commit action also requires Check_MD to return null before it reads the
                // body.
                var ret_user = Check_MD();
                if (ret_user != null)
                    return ret_user;
                P_CommitOrder pm = GetParamObject<P_CommitOrder>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // OrderCommit takes only the parsed P_CommitOrder, with no MemberId, and
                    // reports the finished order as an R_Order.
                    result = OrderCommProc.OrderCommit(pm, out r_Order, out sMsgInfo);
                }
                if (!result)
                {
                    // This failure branch handles a backend that returns false without a MsgInfo.
                    // In that case it uses the fixed code 2001 and a generic message instead of
                    // reading a null message object.
                    if (sMsgInfo != null)
                    {
                        res.Code = sMsgInfo.code;
                        res.Msg = sMsgInfo.msg;
                        res.Tips = sMsgInfo.tips;
                    }
                    else
                    {
                        res.Code = "2001";
                        res.Msg = "订单完成操作出现错误！";
                    }
                }
                else
                {
                    res.Code = "0";
                    res.Data = r_Order;
                    // The committed order is returned through MakeResponseData, the same R_Order
                    // type that front discount returns.
                    res.Data = MakeResponseData(res.Data);
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error("订单完成-异常", RequestId, ex, "");
                res.Code = "2002";
                res.Msg = "订单完成操作出现异常";
                // Here Tips carries its own text, which differs from Msg only by the trailing
                // exclamation mark.
                res.Tips = "订单完成操作出现异常！";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        /// 查询订单信息
        /// </summary>
        /// <returns></returns>
        [Route("query")]
        [HttpPost]
        public ResultInfo<object> QueryOrder()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            R_QueryOrder r_QueryOrder = null;
            bool result = false;
            try
            {
                // Order queries are gated by Check_MD like the other state-reading actions at the
                // top of this controller.
                var ret_user = Check_MD();
                if (ret_user != null)
                    return ret_user;

                P_QueryOrder pm = GetParamObject<P_QueryOrder>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // OrderQuery does not receive MemberId. Its R_QueryOrder output is attached
                    // only when it returns true.
                    result = OrderCommProc.OrderQuery(pm, out r_QueryOrder, out sMsgInfo);
                    if (result)
                    {
                        res.Data = r_QueryOrder;
                        res.Data = MakeResponseData(res.Data);
                    }
                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error("订单信息查询-异常", RequestId, ex, "");
                res.Code = "2002";
                res.Msg = "订单信息查询异常";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }


        /// <summary>
        /// 订单取消
        /// </summary>
        /// <returns></returns>
        [Route("cancel")]
        [HttpPost]
        public ResultInfo<object> CancelOrder()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            bool result = false;
            try
            {
                // Cancellation binds the shared BaseOrderInfo type, which several other actions
                // here also use as their parameter.
                BaseOrderInfo pm = GetParamObject<BaseOrderInfo>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // OrderCancel returns only a flag and a message, so a successful cancel
                    // responds with Code "0" and no Data.
                    result = OrderCommProc.OrderCancel(pm, out sMsgInfo);
                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    // Success sets only the code.
                    res.Code = "0";
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error("订单取消-异常", RequestId, ex, "");
                res.Code = "2002";
                res.Msg = "订单取消操作出异常";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        /// 订单打印服务
        /// </summary>
        /// <returns></returns>
        [Route("print")]
        [HttpPost]
        public ResultInfo<object> PrintOrder(P_Print __req)
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            R_Print r_Print = null;
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            bool result = false;
            string printList;
            try
            {
                // The print parameters come from the body through GetParamObject, the same way
                // every other action reads its input.
                P_Print pm = GetParamObject<P_Print>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // PrintProc.printOrder, rather than OrderCommProc, takes the template name and
                    // order number and returns the printable content as one string in printList.
                    result = PrintProc.printOrder(pm.tplName, pm.orderno, out printList, out sMsgInfo);
                    if (result)
                    {
                        // The string is wrapped in a new R_Print so the response exposes it as a
                        // printList field.
                        r_Print = new R_Print();
                        r_Print.printList = printList;
                        res.Data = r_Print;
                        res.Data = MakeResponseData(res.Data);
                    }
                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    // Printing is one of the few actions that also sets a fixed success message
                    // alongside Code "0".
                    res.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error("班报-异常", RequestId, ex, "");
                res.Code = "2002";
                res.Msg = "班报发生异常";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        /// 订单前台折扣
        /// </summary>
        /// <returns></returns>
        [Route("frontdiscount")]
        [HttpPost]
        public ResultInfo<object> OrderFrontDiscount()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            bool result = false;
            R_Order r_Order = null;
            try
            {
                // Front discount binds P_OrderFrontDiscount and runs without a Check_MD step.
                P_OrderFrontDiscount pm = GetParamObject<P_OrderFrontDiscount>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // OrderFrontDiscount returns the recalculated order as an R_Order.
                    result = OrderCommProc.OrderFrontDiscount(pm, out r_Order, out sMsgInfo);
                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    // A successful discount may carry a hint. Only its tips text is copied, and
                    // Msg stays unset.
                    if (sMsgInfo != null)
                    {
                        res.Tips = sMsgInfo.tips;
                    }
                    res.Data = r_Order;
                    res.Data = MakeResponseData(res.Data);
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error("订单前台折扣-异常", RequestId, ex, "");
                res.Code = "2002";
                res.Msg = "订单前台折扣异常";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        /// 订单使用折扣券
        /// </summary>
        /// <returns></returns>
        [Route("usediscountcoupon")]
        [HttpPost]
        public ResultInfo<object> OrderDiscountCoupon()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            bool result = false;
            // The coupon response type comes from CrmService.Data, not from the order data types
            // used elsewhere in this controller.
            CrmService.Data.DiscountCoupon discountCouponReponse=null;
            try
            {
                P_OrderDiscountCouponDiscount pm = GetParamObject<P_OrderDiscountCouponDiscount>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // OrderDiscountCoupon binds P_OrderDiscountCouponDiscount and fills a
                    // DiscountCoupon rather than an order object.
                    result = OrderCommProc.OrderDiscountCoupon(pm, out discountCouponReponse, out sMsgInfo);
                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    // As with front discount, a hint on success only fills Tips.
                    if (sMsgInfo != null)
                    {
                        res.Tips = sMsgInfo.tips;
                    }
                    res.Data = discountCouponReponse;
                    // The coupon object, not the order, is what the client receives after
                    // MakeResponseData.
                    res.Data = MakeResponseData(res.Data);
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error("订单前台折扣-异常", RequestId, ex, "");
                res.Code = "2002";
                res.Msg = "订单前台折扣异常";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        /// 查询商品信息
        /// </summary>
        /// <returns></returns>
        [Route("querygoods")]
        [HttpPost]
        public ResultInfo<object> QueryGoods()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            bool result = false;
            R_OrderGoods r_OrderGoods = null;
            try
            {
                // Goods lookup binds P_QueryGoods and needs no authorization check.
                P_QueryGoods pm = GetParamObject<P_QueryGoods>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // QueryGoodsInfo fills the same R_OrderGoods type that AddOrderGoods returns.
                    result = OrderCommProc.QueryGoodsInfo(pm, out r_OrderGoods, out sMsgInfo);
                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    res.Data = r_OrderGoods;
                    // The goods result is transformed before it is returned.
                    res.Data = MakeResponseData(res.Data);
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error("查询商品信息-异常", RequestId, ex, "");
                res.Code = "2002";
                res.Msg = "查询商品信息异常";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        /// 订单退货准备
        /// </summary>
        /// <returns></returns>
        [Route("backgoodsprepare")]
        [HttpPost]
        public ResultInfo<object> OrderBackPrepare()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            R_OrderBackPrepare r_OrderBackPrepare = null;
            bool result = false;
            try
            {
                // Return preparation is gated by Check_MD.
                var ret_user = Check_MD();
                if (ret_user != null)
                    return ret_user;

                P_OrderBackPrepare pm = GetParamObject<P_OrderBackPrepare>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // OrderBackPrepare receives MemberId and fills an R_OrderBackPrepare, which is
                    // attached only on success.
                    result = OrderCommProc.OrderBackPrepare(MemberId, pm, out r_OrderBackPrepare, out sMsgInfo);
                    if (result)
                    {
                        res.Data = r_OrderBackPrepare;
                        res.Data = MakeResponseData(res.Data);
                    }
                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error("订单准备付款-异常", RequestId, ex, "");
                res.Code = "2002";
                res.Msg = "准备付款异常";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }


        /// <summary>
        /// 获取交班最大记录编号api
        /// </summary>
        /// <returns></returns>
        [Route("getmaxjlbh")]
        [HttpPost]
        public ResultInfo<object> GetMaxJLBH()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            string queryStr = string.Empty;
            string orderno = string.Empty;
            bool result = false;

            BaseOrderInfo r_OrderMaxJLBH = null;
            try
            {
                // The parameters are bound to BaseOrderInfo.
                BaseOrderInfo pm = GetParamObject<BaseOrderInfo>(urlPath, false, out sMsgInfo, true, true, true);

                if (sMsgInfo == null)
                {
                    // GetMaxJLBH reports its result as a BaseOrderInfo, the same type as its
                    // input.
                    result = OrderCommProc.GetMaxJLBH(pm, out r_OrderMaxJLBH, out sMsgInfo);
                }

                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    // Success returns a fixed message along with the transformed result.
                    res.Msg = "操作成功";
                    res.Data = r_OrderMaxJLBH;
                    res.Data = MakeResponseData(res.Data);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("脱机数据上传-异常", "requestId:" + RequestId, ex, "");
                res.Code = "2002";
                res.Msg = "服务器发生异常";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        /// 保存pos相关信息api
        /// </summary>
        /// <returns></returns>
        [Route("SavePosOrder")]
        [HttpPost]
        public ResultInfo<object> SavePosOrder()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            string queryStr = string.Empty;
            string orderno = string.Empty;
            bool result = false;

            R_SaveOrder r_SaveOrder = null;
            try
            {
                // POS order saving binds ReqPosOrderInfo and checks three fields here before any
                // backend call.
                ReqPosOrderInfo pm = GetParamObject<ReqPosOrderInfo>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // The checks run in order and the first one that fails wins. A request missing
                    // both OrderNo and CashierNo reports only the order number.
                    if (String.IsNullOrEmpty(pm.OrderNo))
                    {
                        // The missing value is appended to the message, so a null or empty OrderNo
                        // leaves nothing after the colon.
                        sMsgInfo = ErrorMsg.E2001("没有传入订单号：" + pm.OrderNo);
                        result = false;
                    }
                    else if (String.IsNullOrEmpty(pm.CashierNo))
                    {
                        sMsgInfo = ErrorMsg.E2001("没有传入收款台号：" + pm.CashierNo);
                        result = false;
                    }
                    else if (pm.TranNum < 1)
                    {
                        // Any TranNum below 1, such as 0 or -2, is rejected with the value
                        // appended; 1 is the smallest count accepted.
                        sMsgInfo = ErrorMsg.E2001("没有交易笔数或者交易笔数小于1：" + pm.TranNum);
                        result = false;
                    }
                    else
                    {
                        // The backend is reached only after all three checks pass.
                        result = OrderCommProc.SavePosOrder(pm, out r_SaveOrder, out sMsgInfo);
                    }
                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    // Success returns a fixed message with no Data attached.
                    res.Code = "0";
                    res.Msg = "操作成功";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("数据保存-异常", "requestId:" + RequestId, ex, "");
                res.Code = "2002";
                res.Msg = "服务器发生异常";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        /// 保存pos相关信息api
        /// </summary>
        /// <returns></returns>
        [Route("saveorder")]
        [HttpPost]
        public ResultInfo<object> SaveOrder()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            string queryStr = string.Empty;
            string orderno = string.Empty;
            bool result = false;

            R_SaveOrder r_SaveOrder = null;
            try
            {
                // The sales-save action is gated by Check_MD.
                var ret_user = Check_MD();
                if (ret_user != null)
                    return ret_user;

                // The request body is bound to R_PosOrderInfo, a type with an R_ prefix used here
                // as input.
                R_PosOrderInfo pm = GetParamObject<R_PosOrderInfo>(urlPath, false, out sMsgInfo, true, true, true);


                if (sMsgInfo == null)
                {
                    //业务代码
                    if (string.IsNullOrEmpty(pm.version))
                    {
                        // An empty or missing version is rejected before saving. ErrorMsg.E2001
                        // builds the MsgInfo from the text.
                        sMsgInfo = ErrorMsg.E2001("版本号[version]不能为空");
                        result = false;
                    }
                    else
                    {
                        // SavePosOrderAndCRM is called only when a version is present.
                        result = OrderCommProc.SavePosOrderAndCRM(pm, out r_SaveOrder, out sMsgInfo);
                    }
                }
                if (!result)
                {
                    // If the backend returns false without a message, a generic save-failure
                    // MsgInfo is built so the fields below have a source.
                    if (sMsgInfo == null)
                        sMsgInfo = ErrorMsg.E2001("保存销售记录失败！");

                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    res.Msg = "操作成功";
                    res.Data = r_SaveOrder;
                    // The R_SaveOrder produced by the backend is transformed and returned on
                    // success.
                    res.Data = MakeResponseData(res.Data);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("数据保存-异常", "requestId:" + RequestId, ex, "");
                res.Code = "2002";
                res.Msg = "服务器发生异常";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        /// 修改清算日期
        /// </summary>
        /// <returns></returns>
        [Route("modifyorderjzrq")]
        [HttpPost]
        public ResultInfo<object> ModifyOrderJzrq()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            string queryStr = string.Empty;
            string orderno = string.Empty;
            bool result = false;

            try
            {
                // The clearing-date change binds R_ModifyOrderJzrqInfo and runs without Check_MD.
                R_ModifyOrderJzrqInfo pm = GetParamObject<R_ModifyOrderJzrqInfo>(urlPath, false, out sMsgInfo, true, true, true);


                if (sMsgInfo == null)
                {
                    //业务代码
                    if (String.IsNullOrEmpty(pm.version))
                    {
                        // Like saveorder, this action requires a non-empty version before it calls
                        // the backend.
                        sMsgInfo = ErrorMsg.E2001("版本号[version]不能为空");
                        result = false;
                    }
                    else
                    {
                        // ModifyOrderJzrq returns only a flag and a message, so success carries no
                        // Data.
                        result = OrderCommProc.ModifyOrderJzrq(pm, out sMsgInfo);
                    }
                }
                if (!result)
                {
                    // A false result with no message is given a generic bookkeeping-date failure
                    // message.
                    if (sMsgInfo == null)
                        sMsgInfo = ErrorMsg.E2001("修改记账日期失败！");

                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    res.Msg = "操作成功";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("修改记账日期-异常", "requestId:" + RequestId, ex, "");
                res.Code = "2002";
                res.Msg = "服务器发生异常";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        /// 保存pos相关信息api
        /// </summary>
        /// <returns></returns>
        [Route("saveorder_test")]
        [HttpPost]
        public ResultInfo<object> SaveOrder_TEST()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            string queryStr = string.Empty;
            string orderno = string.Empty;
            bool result = false;

            R_SaveOrder r_SaveOrder = null;
            try
            {
                // The body is bound to TicketInfo, the same type saveofflineorder uses.
                TicketInfo pm = GetParamObject<TicketInfo>(urlPath, false, out sMsgInfo, true, true, true);


                if (sMsgInfo == null)
                {
                    // DoPostOrdertoXSJL returns only a flag and a message; nothing from it is
                    // placed in Data.
                    result = OrderCommProc.DoPostOrdertoXSJL(pm, out sMsgInfo);
                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    // Success is reported with a fixed message only.
                    res.Msg = "操作成功";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("数据保存-异常", "requestId:" + RequestId, ex, "");
                res.Code = "2002";
                res.Msg = "服务器发生异常";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }


        /// <summary>
        /// 10种销售结构保存pos相关信息api
        /// </summary>
        /// <returns></returns>
        [Route("saveorder_10")]
        [HttpPost]
        public ResultInfo<object> SaveOrder_10()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            string queryStr = string.Empty;
            string orderno = string.Empty;
            bool result = false;

            R_SaveOrder r_SaveOrder = null;
            try
            {
                // This save variant is gated by Check_MD, unlike the other ticket-based saves.
                var ret_user = Check_MD();
                if (ret_user != null)
                    return ret_user;

                // The input is a full R_Order, the same type commit and front discount return.
                R_Order pm = GetParamObject<R_Order>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // SavePosOrder_10_0 fills r_SaveOrder, but success below returns only Code and
                    // a message.
                    result = OrderCommProc.SavePosOrder_10_0(pm, out r_SaveOrder, out sMsgInfo);
                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    res.Msg = "操作成功";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("数据保存-异常", "requestId:" + RequestId, ex, "");
                res.Code = "2002";
                res.Msg = "服务器发生异常";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        /// 订单状态更新
        /// </summary>
        /// <returns></returns>
        [Route("updataorderstatus")]
        [HttpPost]
        public ResultInfo<object> OrderStatusUpdata()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            string queryStr = string.Empty;
            string orderno = string.Empty;
            bool result = false;

            R_SaveOrder r_SaveOrder = null;
            try
            {
                // The status update binds P_PosOrderSatus.
                P_PosOrderSatus pm = GetParamObject<P_PosOrderSatus>(urlPath, false, out sMsgInfo, true, true, true);


                // A binding failure skips Update_Order_Status and leaves result false.
                if (sMsgInfo == null)
                {
                    //业务代码
                    result = OrderCommProc.Update_Order_Status(pm, out sMsgInfo);
                }
                if (!result)
                {
                    // A false result with no message gets a generic MsgInfo from ErrorMsg.E2001.
                    if (sMsgInfo == null)
                        sMsgInfo = ErrorMsg.E2001("保存销售记录失败！");

                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    res.Msg = "操作成功";
                    res.Data = r_SaveOrder;
                    res.Data = MakeResponseData(res.Data);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("数据保存-异常", "requestId:" + RequestId, ex, "");
                res.Code = "2002";
                res.Msg = "服务器发生异常";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        /// 脱机情况下将 RAW文本文件上传入库 首次发法交易时触发进程POST
        /// </summary>
        /// <returns></returns>
        [Route("uploadofflineorder")]
        [HttpPost]
        public ResultInfo<object> UploadOrder_Offline()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            string queryStr = string.Empty;
            string orderno = string.Empty;
            bool result = false;

            try
            {
                // Offline upload binds BaseOrderInfo and runs without an authorization check.
                BaseOrderInfo pm = GetParamObject<BaseOrderInfo>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // UploadPosOrder_Offline reports only success or a message, so the response
                    // carries no Data.
                    result = OrderCommProc.UploadPosOrder_Offline(pm, out sMsgInfo);
                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    // Success sets Code "0" and a fixed message.
                    res.Code = "0";
                    res.Msg = "操作成功";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("脱机数据上传-异常", "requestId:" + RequestId, ex, "");
                res.Code = "2002";
                res.Msg = "服务器发生异常";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        /// 销售数据离线暂存,上传至ORACLE
        /// </summary>
        /// <returns></returns>
        [Route("saveofflineorder")]
        [HttpPost]
        public ResultInfo<object> SaveOrder_Offline()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            string queryStr = string.Empty;
            string orderno = string.Empty;
            bool result = false;

            R_SaveOrder r_SaveOrder = null;
            try
            {
                // Offline save binds TicketInfo, the same input shape as saveorder_test.
                TicketInfo pm = GetParamObject<TicketInfo>(urlPath, false, out sMsgInfo, true, true, true);


                if (sMsgInfo == null)
                {
                    // SavePosOrder_Offline returns only a flag and a message.
                    result = OrderCommProc.SavePosOrder_Offline(pm, out sMsgInfo);
                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    res.Msg = "操作成功";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("数据保存-异常", "requestId:" + RequestId, ex, "");
                res.Code = "2002";
                res.Msg = "服务器发生异常";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }


        /// <summary>
        /// 订单绑定身份信息
        /// </summary>
        /// <returns></returns>
        [Route("bindidentity")]
        [HttpPost]
        public ResultInfo<object> QueryAndBindIdentityInfo()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            R_OrderIdentityInfo r_OrderIdentityInfo = null;
            bool result = false;
            try
            { 
                // Identity binding reads P_OrderIdentityInfo and does not call Check_MD.
                P_OrderIdentityInfo pm = GetParamObject<P_OrderIdentityInfo>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // QueryAndBindIdentityInfo receives MemberId and fills an R_OrderIdentityInfo,
                    // which is transformed and attached only on success.
                    result = OrderCommProc.QueryAndBindIdentityInfo(MemberId, pm, out r_OrderIdentityInfo, out sMsgInfo);
                    if (result)
                    {
                        res.Data = r_OrderIdentityInfo;
                        res.Data = MakeResponseData(res.Data);
                    }
                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    // A message on success is passed through in full, with both msg and tips
                    // copied, unlike the tips-only handling in the discount actions.
                    if (sMsgInfo != null)
                    {
                        res.Msg = sMsgInfo.msg;
                        res.Tips = sMsgInfo.tips;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("查询身份信息并绑定到订单-异常", RequestId, ex, "");
                res.Code = "2002";
                res.Msg = "查询身份信息并绑定到订单-异常";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        /// 航班信息修改
        /// </summary>
        /// <returns></returns>
        [Route("changeflightinfo")]
        [HttpPost]
        public ResultInfo<object> ChangeFlightInfo()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            R_OrderIdentityInfo r_OrderIdentityInfo = null;
            bool result = false;
            try
            {
                // The flight change binds P_ChangeOrderFlightInfo.
                P_ChangeOrderFlightInfo pm = GetParamObject<P_ChangeOrderFlightInfo>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // ChangeOrderFlightInfo receives MemberId and reports through the same
                    // R_OrderIdentityInfo type that identity binding uses.
                    result = OrderCommProc.ChangeOrderFlightInfo(MemberId, pm, out r_OrderIdentityInfo, out sMsgInfo);
                    if (result)
                    {
                        res.Data = r_OrderIdentityInfo;
                        res.Data = MakeResponseData(res.Data);
                    }
                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("航班信息修改-异常", RequestId, ex, "");
                res.Code = "2002";
                res.Msg = "航班信息修改-异常";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        /// 冲红订单额度锁定
        /// </summary>
        /// <returns></returns>
        [Route("cancelinventorylock")]
        [HttpPost]
        public ResultInfo<object> CancelInventoryLock()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            bool result = false;
            try
            {
                // Releasing the inventory lock binds BaseOrderInfo.
                BaseOrderInfo pm = GetParamObject<BaseOrderInfo>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // CancelOrderInventoryLock returns only a flag and a message.
                    result = OrderCommProc.CancelOrderInventoryLock(MemberId, pm, out sMsgInfo);
                }
                if (!result)
                {
                    // A false result without a message falls back to code "-1" and a fixed text,
                    // not the 2001 used by commit.
                    if (sMsgInfo != null)
                    {
                        res.Code = sMsgInfo.code;
                        res.Msg = sMsgInfo.msg;
                        res.Tips = sMsgInfo.tips;
                    }
                    else
                    {
                        res.Code = "-1";
                        res.Msg = "冲红订单额度锁定错误！";
                    }

                }
                else
                {
                    res.Code = "0";
                    // Success returns a fixed message with no Data.
                    res.Msg = "操作成功";

                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("冲红订单额度锁定-异常", RequestId, ex, "");
                res.Code = "2002";
                res.Msg = "冲红订单额度锁定-异常！";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        /// 获取分货单号
        /// </summary>
        /// <returns></returns>
        [Route("getsortno")]
        [HttpPost]
        public ResultInfo<object> GetSortNo()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            bool result = false;
            try
            {
                // The sort-number request is bound to R_OrderIdentityInfo.
                R_OrderIdentityInfo pm = GetParamObject<R_OrderIdentityInfo>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // GetSortNo receives the bound object and MemberId and returns no separate
                    // output object.
                    result = OrderCommProc.GetSortNo(MemberId, pm, out sMsgInfo);
                }
                if (!result)
                {
                    // When there is no message object, the failure falls back to code "-1".
                    if (sMsgInfo != null)
                    {
                        res.Code = sMsgInfo.code;
                        res.Msg = sMsgInfo.msg;
                        res.Tips = sMsgInfo.tips;
                    }
                    else
                    {
                        res.Code = "-1";
                        res.Msg = "获取分货单号错误！";
                    }
                }
                else
                {
                    res.Code = "0";
                    res.Msg = "操作成功";
                    // The sort number is read back from the request object after GetSortNo has
                    // run, so the response holds whatever sortNo the object carries at that point,
                    // wrapped as a one-field anonymous object.
                    res.Data = new
                    {
                        sortNo = ((P_OrderIdentityInfo)pm).sortNo
                    };
                    res.Data = MakeResponseData(res.Data);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("获取分货单号-异常", RequestId, ex, "");
                res.Code = "2002";
                res.Msg = "获取分货单号-异常！";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        /// 商品免税额度检查
        /// </summary>
        /// <returns></returns>
        [Route("checkgoodsfreetax")]
        [HttpPost]
        public ResultInfo<object> CheckGoodsFreeTax()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            bool result = false;
            try
            {
                // The duty-free check binds P_CheckGoodsFreeTax.
                P_CheckGoodsFreeTax pm = GetParamObject<P_CheckGoodsFreeTax>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // CheckGoodsFreeTax returns only a flag and a message. Passing the check
                    // yields Code "0" with a fixed message and no Data.
                    result = OrderCommProc.CheckGoodsFreeTax(MemberId, pm, out sMsgInfo);
                }
                if (!result)
                {
                    // The same "-1" fallback as the inventory-lock and sort-number actions applies
                    // when the backend gives no message.
                    if (sMsgInfo != null)
                    {
                        res.Code = sMsgInfo.code;
                        res.Msg = sMsgInfo.msg;
                        res.Tips = sMsgInfo.tips;
                    }
                    else
                    {
                        res.Code = "-1";
                        res.Msg = "商品免税额度检查错误！";
                    }
                }
                else
                {
                    res.Code = "0";
                    res.Msg = "操作成功";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("商品免税额度检查-异常", RequestId, ex, "");
                res.Code = "2002";
                res.Msg = "商品免税额度检查-异常！";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        //计算促销活动前准备
        [Route("preparecalculatepromotion")]
        [HttpPost]
        public ResultInfo<object> PrepareCalculatePromotion()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            R_OrderPrepare r_OrderPrepare = null;
            bool result = false;
            try
            {
                // Uses the same P_OrderPrepare input as OrderPrepare, but without the Check_MD
                // gate.
                P_OrderPrepare pm = GetParamObject<P_OrderPrepare>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // PrepareCalculatePromotion fills an R_OrderPrepare, which is transformed and
                    // attached only on success.
                    result = OrderCommProc.PrepareCalculatePromotion(MemberId, pm, out r_OrderPrepare, out sMsgInfo);
                    if (result)
                    {
                        res.Data = r_OrderPrepare;
                        res.Data = MakeResponseData(res.Data);
                    }
                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error("订单准备付款-异常", RequestId, ex, "");
                res.Code = "2002";
                res.Msg = "准备付款异常";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        /// 查询身份信息
        /// </summary>
        /// <returns></returns>
        [Route("querycustomertrip")]
        [HttpPost]
        public ResultInfo<object> QueryCustomerTripInfo()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            R_OrderIdentityInfo r_OrderIdentityInfo = null;
            bool result = false;
            try
            {
                // Trip lookup binds P_OrderIdentityInfo.
                P_OrderIdentityInfo pm = GetParamObject<P_OrderIdentityInfo>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // QueryCustomerTripInfo has no output object, only MemberId, the bound
                    // parameters and a message.
                    result = OrderCommProc.QueryCustomerTripInfo(MemberId, pm, out sMsgInfo);
                    if (result)
                    {
                        // The request object itself is returned as the data, so whatever the
                        // backend set on pm during the call is what the client sees.
                        res.Data = pm;
                        res.Data = MakeResponseData(res.Data);
                    }
                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("查询身份信息并绑定到订单-异常", RequestId, ex, "");
                res.Code = "2002";
                res.Msg = "查询身份信息并绑定到订单-异常";
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }
    

    
        /// <summary>
        /// 快速开单
        /// </summary>
        /// <returns></returns>
        [Route("ked")]
        [HttpPost]
        public ResultInfo<object> KEDOrder()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            bool result = false;
            try
            {
                // Quick order opening binds BaseOrderInfo.
                BaseOrderInfo pm = GetParamObject<BaseOrderInfo>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // Order_KED returns only a flag and a message, so success carries only Code
                    // "0".
                    result = OrderCommProc.Order_KED(pm, out sMsgInfo);
                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                }
            }
            catch (Exception ex)
            {
                //记录日志
                 
                LogHelper.Error(urlPath, RequestId, "订单生成异常！" + ex, "");
                // The exception handler logs under urlPath with the exception appended to the
                // text, and copies Msg into Tips.
                res.Code = "2002";
                res.Msg = "订单生成异常";
                res.Tips = res.Msg;
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }
        /// <summary>
        /// 快速开单
        /// </summary>
        /// <returns></returns>
        [Route("edch")]
        [HttpPost]
        public ResultInfo<object> CHEDOrder()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();
            MsgInfo sMsgInfo = null;
            bool result = false;
            try
            {
                // The edch action also binds BaseOrderInfo.
                BaseOrderInfo pm = GetParamObject<BaseOrderInfo>(urlPath, false, out sMsgInfo, true, true, true);
                if(sMsgInfo==null)
                {
                    // Order_CHED returns only a flag and a message.
                    result = OrderCommProc.Order_CHED(pm,  out sMsgInfo);
                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    // Success sets only the code.
                    res.Code = "0";
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error(urlPath, RequestId, "订单生成异常！" + ex, "");
                res.Code = "2002";
                res.Msg = "订单生成异常";
                res.Tips = res.Msg;
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }


        /// <summary>
        ///取消钱买分
        /// </summary>
        /// <returns></returns>
        [Route("ProcCancelMoneyToCent")]
        [HttpPost]
        public ResultInfo<object> ProcCancelMoneyToCent()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();

            // The pre-created R_CancelBuyCent is replaced by the out argument whenever the backend
            // runs, because an out parameter must be assigned by the callee.
            R_CancelBuyCent r_CancelBuyCent=new R_CancelBuyCent();
            MsgInfo sMsgInfo = null;
            bool result = false;
            try
            {
                // The body is bound to P_CancelBuyCent.
                P_CancelBuyCent pm = GetParamObject<P_CancelBuyCent>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // ProcCancelMoneyToCent reports its outcome as an R_CancelBuyCent.
                    result = OrderCommProc.ProcCancelMoneyToCent(pm,out r_CancelBuyCent, out sMsgInfo);
                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                  res.Code = "0";
                  res.Data = r_CancelBuyCent;
                  // The cancellation result is passed through MakeResponseData before it is
                  // returned.
                  res.Data = MakeResponseData(res.Data);
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error(urlPath, RequestId, "取消钱买分异常！" + ex, "");
                res.Code = "2002";
                res.Msg = "取消钱买分异常";
                res.Tips = res.Msg;
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        ///取消钱买券
        /// </summary>
        /// <returns></returns>
        [Route("ProcCancelMoneyToVoucher")]
        [HttpPost]
        public ResultInfo<object> CancelMoneyToBuyVoucher()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();

            // As with the points cancellation, the initial instance is overwritten by the out
            // argument once ProcCancelMoneyToVoucher is called.
            R_CancelBuyVoucher r_CancelBuyVoucher = new R_CancelBuyVoucher();
            MsgInfo sMsgInfo = null;
            bool result = false;
            try
            {
                P_CancelBuyVoucher pm = GetParamObject<P_CancelBuyVoucher>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // ProcCancelMoneyToVoucher takes the bound P_CancelBuyVoucher and fills an
                    // R_CancelBuyVoucher.
                    result = OrderCommProc.ProcCancelMoneyToVoucher(pm, out r_CancelBuyVoucher, out sMsgInfo);
                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    res.Data = r_CancelBuyVoucher;
                    res.Data = MakeResponseData(res.Data);
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error(urlPath, RequestId, "取消钱买券异常！" + ex, "");
                res.Code = "2002";
                res.Msg = "取消钱买券异常";
                res.Tips = res.Msg;
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        ///收单
        /// </summary>
        /// <returns></returns>
        [Route("ReceiveOrder")]
        [HttpPost]
        public ResultInfo<object> ReceiveOrder()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();

            // The receive result is typed R_OrderPrepare, the same type order preparation returns,
            // and the out call replaces this initial instance.
            R_OrderPrepare r_ReceiveOrder = new R_OrderPrepare();
            MsgInfo sMsgInfo = null;
            bool result = false;
            try
            {
                P_ReceiveOrder pm = GetParamObject<P_ReceiveOrder>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // ProcReceiveOrder binds P_ReceiveOrder and reports through that
                    // preparation-shaped result.
                    result = OrderCommProc.ProcReceiveOrder(pm, out r_ReceiveOrder, out sMsgInfo);
                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    res.Data = r_ReceiveOrder;
                    res.Data = MakeResponseData(res.Data);
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error(urlPath, RequestId, "收单异常！" + ex, "");
                res.Code = "2002";
                res.Msg = "收单异常";
                res.Tips = res.Msg;
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        /// 快速收银
        /// </summary>
        /// <returns></returns>
        [Route("fasttransaction")]
        [HttpPost]
        public ResultInfo<object> FastTransaction()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            // This action uses its own variable names (resData, msgInfo, responseResult) but
            // produces the same ResultInfo envelope.
            ResultInfo<object> resData = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            // The backend hands back an untyped object, placed into Data unchanged.
            object responseResult = null;
            bool result = false;
            try
            {
                // This is the one action that passes true as the second GetParamObject argument;
                // the remaining flags match the other actions.
                P_FastTransaction request = GetParamObject<P_FastTransaction>(urlPath, true, out msgInfo, true, true, true);
                // Binding failure and backend failure are handled in separate branches here rather
                // than through one shared result check.
                if (msgInfo == null)
                {
                    /**开始处理业务逻辑*/
                    result = OrderCommProc.FastTransaction(request, out responseResult, out msgInfo);
                    // A message from the backend counts as failure even when the flag is true.
                    // Only Code and Msg are set, and Tips stays unset on this path.
                    if (result == false || msgInfo != null)
                    {
                        resData.Code = msgInfo.code;
                        resData.Msg = msgInfo.msg;
                    }
                    else
                    {
                        resData.Code = "0";
                        // Success attaches the raw result without MakeResponseData, unlike most
                        // other actions.
                        resData.Data = responseResult;
                    }
                }
                else
                {
                    // A binding failure copies only Code and Msg from the binder's message.
                    resData.Code = msgInfo.code;
                    resData.Msg = msgInfo.msg;
                }
            }
            catch (Exception ex)
            {
                //记录日志
                LogHelper.Error(urlPath, RequestId, "快速收银-异常!" + ex, "");
                // Exceptions map to 2002 with a fixed message and no Tips.
                resData.Code = "2002";
                resData.Msg = "快速收银,发生异常";
            }
            
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, resData);
            return resData;
        }


        /// <summary>
        ///获取 型号查询
        /// </summary>
        /// <returns></returns>
        [Route("getVehicleTypeList")]
        [HttpPost]
        public ResultInfo<object> GetVehicleType()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();

            // The pre-created result is replaced by the out argument once GetVehicleTypeList runs.
            R_GetVehicleType r_GetVehicleType = new R_GetVehicleType();
            MsgInfo sMsgInfo = null;
            bool result = false;
            try
            {
                // The model query binds P_GetVehicleType without an authorization check.
                P_GetVehicleType pm = GetParamObject<P_GetVehicleType>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // GetVehicleTypeList fills an R_GetVehicleType, which is transformed and
                    // returned on success.
                    result = OrderCommProc.GetVehicleTypeList(pm, out r_GetVehicleType, out sMsgInfo);
                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    res.Data = r_GetVehicleType;
                    res.Data = MakeResponseData(res.Data);
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error(urlPath, RequestId, " 型号查询异常！" + ex, "");
                res.Code = "2002";
                res.Msg = " 型号查询异常"+ ex;
                res.Tips = res.Msg;
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        ///保存合同（预接待和VMS销售开单完成）
        /// </summary>
        /// <returns></returns>
        [Route("saveContract")]
        [HttpPost]
        public ResultInfo<object> SaveContract()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();

            R_SaveContract r_SaveContract = new R_SaveContract();
            MsgInfo sMsgInfo = null;
            bool result = false;
            try
            {
                // The contract parameters are bound to P_SaveContract.
                P_SaveContract pm = GetParamObject<P_SaveContract>(urlPath, false, out sMsgInfo, true, true, true);
                if (!result)
                {
                    // When there is no message, ErrorMsg.E2001 builds one from a fixed
                    // save-failure text so the three fields below have a source.
                    if (sMsgInfo == null)
                        sMsgInfo = ErrorMsg.E2001("保存合同失败！");

                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    res.Data = r_SaveContract;
                    // The success branch would return the R_SaveContract through MakeResponseData.
                    res.Data = MakeResponseData(res.Data);
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error(urlPath, RequestId, " 保存合同异常！" + ex, "");
                res.Code = "2002";
                res.Msg = " 保存合同异常" + ex;
                res.Tips = res.Msg;
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }


        /// <summary>
        ///合同查询列表
        /// </summary>
        /// <returns></returns>
        [Route("getContractList")]
        [HttpPost]
        public ResultInfo<object> GetContractList()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();

            R_GetContractList r_GetContractList = new R_GetContractList();
            MsgInfo sMsgInfo = null;
            bool result = false;
            try
            {
                // The contract-list parameters are bound to P_GetContractList.
                P_GetContractList pm = GetParamObject<P_GetContractList>(urlPath, false, out sMsgInfo, true, true, true);
                if (!result)
                {
                    // A missing message is replaced by a generic contract-query failure message.
                    if (sMsgInfo == null)
                        sMsgInfo = ErrorMsg.E2001("合同查询失败！");

                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    res.Data = r_GetContractList;
                    res.Data = MakeResponseData(res.Data);
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error(urlPath, RequestId, " 合同查询异常！" + ex, "");
                res.Code = "2002";
                res.Msg = " 合同查询异常" + ex;
                res.Tips = res.Msg;
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        ///合同查询
        /// </summary>
        /// <returns></returns>
        [Route("getContract")]
        [HttpPost]
        public ResultInfo<object> GetContract()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();

            R_GetContract r_GetContract = new R_GetContract();
            MsgInfo sMsgInfo = null;
            bool result = false;
            try
            {
                // The single-contract parameters are bound to P_GetContract.
                P_GetContract pm = GetParamObject<P_GetContract>(urlPath, false, out sMsgInfo, true, true, true);
                if (!result)
                {
                    // Same fallback as the list query, using the same text.
                    if (sMsgInfo == null)
                        sMsgInfo = ErrorMsg.E2001("合同查询失败！");

                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    res.Data = r_GetContract;
                    res.Data = MakeResponseData(res.Data);
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error(urlPath, RequestId, " 合同查询异常！" + ex, "");
                res.Code = "2002";
                res.Msg = " 合同查询异常" + ex;
                res.Tips = res.Msg;
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        ///查询家电销售订单_申请退款
        /// </summary>
        /// <returns></returns>
        [Route("getJDSALEDDSQTK")]
        [HttpPost]
        public ResultInfo<object> GetJDSALEDDSQTK()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();

            // Starts as a plain object and is replaced by the platform call's return value.
            // Success is judged by that value being non-null, not by a returned flag.
            object  r_GetJDSALEDDSQTK = new object();
            MsgInfo sMsgInfo = null;
            string opMsg = "";
            bool result = false;
            try
            {
                // The parameter type comes from PlatformService.Data.PlatformOrderData, not from
                // the order data types.
                PlatformService.Data.PlatformOrderData.P_GetJDSALEDDSQTK pm = GetParamObject< PlatformService.Data.PlatformOrderData.P_GetJDSALEDDSQTK>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // PlatformProc.GetJDSALEDDSQTK returns the result directly and reports
                    // problems only as text in opMsg.
                    r_GetJDSALEDDSQTK = PlatformService.Proc.PlatformProc.GetJDSALEDDSQTK(pm, out opMsg);
                    // A non-null return is the only success signal, so a null return with an empty
                    // opMsg produces a failure with empty text.
                    if (r_GetJDSALEDDSQTK != null)
                    {
                        result = true;
                    }
                }
                if (!result)
                {
                    // Failure always uses code 2001 with opMsg as both message and tip, because no
                    // MsgInfo exists on this path.
                    res.Code = "2001";
                    res.Msg = opMsg;
                    res.Tips = opMsg;
                }
                else
                {
                    res.Code = "0";
                    // The result is wrapped in an anonymous object under the field name model
                    // before MakeResponseData.
                    res.Data = new
                    {
                        model = r_GetJDSALEDDSQTK
                    };
                    res.Data = MakeResponseData(res.Data);
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error(urlPath, RequestId, " 查询家电销售订单_申请退款异常！" + ex, "");
                res.Code = "2002";
                res.Msg = " 查询家电销售订单_申请退款异常" + ex;
                res.Tips = res.Msg;
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        /// 开单
        /// </summary>
        /// <returns></returns>
        [Route("openOrder")]
        [HttpPost]
        public ResultInfo<object> OpenOrder()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();

            // The pre-created R_OpenOrder is replaced by the out argument when OpenOrder runs.
            R_OpenOrder r_OpenOrder= new R_OpenOrder();
            MsgInfo sMsgInfo = null;
            bool result = false;
            try
            {
                P_OpenOrder pm = GetParamObject<P_OpenOrder>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                     // OrderCommProc.OpenOrder takes the bound P_OpenOrder and fills r_OpenOrder.
                     result = OrderCommProc.OpenOrder(pm, out r_OpenOrder, out sMsgInfo);

                }
                if (!result)
                {
                    res.Code = sMsgInfo.code;
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    // The result is attached without MakeResponseData, so the R_OpenOrder goes out
                    // as it is.
                    res.Data = r_OpenOrder;

                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error(urlPath, RequestId, " 开单异常！" + ex, "");
                res.Code = "2002";
                res.Msg = " 开单异常" + ex;
                res.Tips = res.Msg;
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }



        /// <summary>
        ///查询家电销售订单_库存查询
        /// </summary>
        /// <returns></returns>
        [Route("getJDGoodStock")]
        [HttpPost]
        public ResultInfo<object> GetJDGoodStock()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();

            R_GetJDGoodStock r_GetJDGoodStock = new R_GetJDGoodStock();
            MsgInfo sMsgInfo = null;
            string opMsg = "";
            bool result = false;
            try
            {
                // The stock query binds P_GetJDGoodStock.
                P_GetJDGoodStock pm = GetParamObject< P_GetJDGoodStock>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // GetJDGoodStock fills an R_GetJDGoodStock that replaces the initial instance.
                    result = OrderCommProc.GetJDGoodStock(pm, out r_GetJDGoodStock, out sMsgInfo);
                 
                }
                if (!result)
                {
                    // Failure uses the fixed code 2001 and takes only msg and tips from the
                    // message object, whatever code the backend set.
                    res.Code = "2001";
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    res.Data = r_GetJDGoodStock;
                    res.Data = MakeResponseData(res.Data);
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error(urlPath, RequestId, " 查询家电销售订单_申请退款异常！" + ex, "");
                res.Code = "2002";
                res.Msg = " 查询家电销售订单_申请退款异常" + ex;
                res.Tips = res.Msg;
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }


        /// <summary>
        ///查询家居销售合同
        /// </summary>
        /// <returns></returns>
        [Route("getXSHT")]
        [HttpPost]
        public ResultInfo<object> GetXSHT()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();

            // The list starts empty and is replaced by the backend's out argument.
            List<R_GetXSHT> r_GetXSHT = new List<R_GetXSHT> ();
            MsgInfo sMsgInfo = null;
            string opMsg = "";
            bool result = false;
            try
            {
                P_GetXSHT pm = GetParamObject< P_GetXSHT>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // GetXSHT returns the contracts as a List<R_GetXSHT>.
                    result = OrderCommProc.GetXSHT(pm, out r_GetXSHT, out sMsgInfo);
                  
                }
                if (!result)
                {
                    res.Code = "2001";
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    // The list is wrapped under the field name data, so the client receives an
                    // object rather than a bare array.
                    res.Data = new
                    {
                        data = r_GetXSHT
                    };
                    res.Data = MakeResponseData(res.Data);
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error(urlPath, RequestId, " 查询家居销售合同异常！" + ex, "");
                res.Code = "2002";
                res.Msg = " 查询家居销售合同异常" + ex;
                res.Tips = res.Msg;
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }


        /// <summary>
        ///线上小票绑卡
        /// </summary>
        /// <returns></returns>
        [Route("onlineticketbindvipid")]
        [HttpPost]
        public ResultInfo<object> OnlineTicketBindVipid()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();

            // Starts as a plain object; on success it is replaced with an anonymous object built
            // from the request.
            object r_OnlineTicketBindVipid = new object();
            MsgInfo sMsgInfo = null;
            string opMsg = "";
            bool result = false;
            try
            {
                P_OnlineTicketBindVipid pm = GetParamObject<P_OnlineTicketBindVipid>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
             
                   // OnlineTicketBindVipid returns only a flag and a message and writes nothing to
                   // a separate result.
                   result=OrderCommProc.OnlineTicketBindVipid(pm, out sMsgInfo);
                    if(result)
                    {
                        // bindTime is read from pm after the call, so the response echoes whatever
                        // value the request object holds at that point.
                        r_OnlineTicketBindVipid = new
                        {
                            bindTime= pm.bindTime
                        };
                    }
                }
                if (!result)
                {
                    // As in the other later actions, failure uses the fixed code 2001 with the
                    // backend's msg and tips.
                    res.Code = "2001";
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    res.Data = r_OnlineTicketBindVipid ;
                    res.Data = MakeResponseData(res.Data);
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error(urlPath, RequestId, " 查询家电销售订单_申请退款异常！" + ex, "");
                res.Code = "2002";
                res.Msg = " 查询家电销售订单_申请退款异常" + ex;
                res.Tips = res.Msg;
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }

        /// <summary>
        /// 预售查询
        /// </summary>
        /// <returns></returns>
        [Route("queryPresaleRule")]
        [HttpPost]
        public ResultInfo<object> QueryPresaleRule()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();

            // The presale result stays null unless QueryPresaleRule runs and assigns it.
            R_QueryPresaleRule r_QueryPresaleRule = null;
            MsgInfo sMsgInfo = null;
            bool result = false;
            try
            {
                P_QueryPresaleRule pm = GetParamObject<P_QueryPresaleRule>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // QueryPresaleRule binds P_QueryPresaleRule and fills an R_QueryPresaleRule.
                    result= OrderCommProc.QueryPresaleRule(pm, out r_QueryPresaleRule, out sMsgInfo);

                }
                if (!result)
                {
                    // A failed presale lookup reports code 2001 regardless of the backend's own
                    // code.
                    res.Code = "2001";
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    res.Data = r_QueryPresaleRule;
                    res.Data = MakeResponseData(res.Data);
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error(urlPath, RequestId, " 查询家电销售订单_申请退款异常！" + ex, "");
                res.Code = "2002";
                res.Msg = " 查询家电销售订单_申请退款异常" + ex;
                res.Tips = res.Msg;
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }



        /// <summary>
        /// 提货团订使用
        /// </summary>
        /// <returns></returns>
        [Route("useGroupBuyOrder")]
        [HttpPost]
        public ResultInfo<object> QueryGroupBuyInfo()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();

            R_QueryGroupBuyInfo r_QueryGroupBuyInfo = null;
            MsgInfo sMsgInfo = null;
            bool result = false;
            try
            {
                // The group-buy parameters are bound to P_QueryGroupBuyInfo.
                P_QueryGroupBuyInfo pm = GetParamObject<P_QueryGroupBuyInfo>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // QueryGroupBuyInfo fills an R_QueryGroupBuyInfo, which is transformed and
                    // returned on success.
                    result = OrderCommProc.QueryGroupBuyInfo(pm, out r_QueryGroupBuyInfo, out sMsgInfo);

                }
                if (!result)
                {
                    res.Code = "2001";
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    res.Data = r_QueryGroupBuyInfo;
                    res.Data = MakeResponseData(res.Data);
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error(urlPath, RequestId, " 查询家电销售订单_申请退款异常！" + ex, "");
                res.Code = "2002";
                res.Msg = " 查询家电销售订单_申请退款异常" + ex;
                res.Tips = res.Msg;
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }


        /// <summary>
        /// 手续费查询
        /// </summary>
        /// <returns></returns>
        [Route("checkpoundage")]
        [HttpPost]
        public ResultInfo<object> CheckPoundage()
        {
            string urlPath = System.Web.HttpContext.Current.Request.Url.LocalPath; //取得HTTP请求中URL路径
            Stopwatch sw = new Stopwatch();
            sw.Start();//计时1
            ResultInfo<object> res = new ResultInfo<object>();

            R_CheckPoundage r_CheckPoundage = null;
            MsgInfo sMsgInfo = null;
            bool result = false;
            try
            {
                // The fee check binds the shared BaseOrderInfo.
                BaseOrderInfo pm = GetParamObject<BaseOrderInfo>(urlPath, false, out sMsgInfo, true, true, true);
                if (sMsgInfo == null)
                {
                    // CheckPoundage fills an R_CheckPoundage that is attached only when the call
                    // returns true.
                    result = OrderCommProc.CheckPoundage(pm, out r_CheckPoundage, out sMsgInfo);

                }
                if (!result)
                {
                    // Failure uses the fixed code 2001 with the message and tip from the backend's
                    // MsgInfo.
                    res.Code = "2001";
                    res.Msg = sMsgInfo.msg;
                    res.Tips = sMsgInfo.tips;
                }
                else
                {
                    res.Code = "0";
                    res.Data = r_CheckPoundage;
                    res.Data = MakeResponseData(res.Data);
                }
            }
            catch (Exception ex)
            {
                //记录日志

                LogHelper.Error(urlPath, RequestId, " 查询家电销售订单_申请退款异常！" + ex, "");
                res.Code = "2002";
                res.Msg = " 查询家电销售订单_申请退款异常" + ex;
                res.Tips = res.Msg;
            }
            sw.Stop();
            string processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(urlPath + "_response]_processTime[" + processTime + "]_", RequestId, res);
            return res;
        }
    }
}
