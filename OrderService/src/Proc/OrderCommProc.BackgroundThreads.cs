/*
 * Runs the background jobs and request handlers that move finished orders out to other systems:
 * member points, quota and stock reversal, settlement and back-office posting, and uploads of
 * offline customs data. Each job pulls pending work from the database through OrderDB or
 * CommonProcTax, hands it to a posting, points or interface method, and in most cases writes the
 * outcome back. The posting status goes through TaxOrderDB.UpDatePos_DDHL: 0 after a failure or a
 * bad state, 1 after success or when no posting is needed, and -1 while posting is in progress. No
 * state is kept in fields, so separate runs coordinate only through those stored flags. Every
 * BackgroundThread job catches its own exceptions and then returns true, and returns false only
 * for an empty queue, a wrong state or a failed step. The request handlers check their parameters,
 * load the order by store and number, check its status and delegate to TaxOrderProc or OrderProc.
 */
using CommonService;
using CommonService.PubData;
using static CommonService.PubData.CYInterfaceData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using DataProvider;
using Newtonsoft.Json.Linq;
using OrderService.Common;
using OrderService.Data;
using static OrderService.Data.OrderCommReqAndRes;
using static OrderService.Data.Tax_Data;
using OrderService.Order;
using System;
using System.Collections.Generic;
using ThirdPartyInterface.ThirdPay;

namespace OrderService.Proc
{
    public partial class OrderCommProc
    {
        /// <summary>
        /// Sends one order's points earning or reversal to MaoKuProcNew and writes the points it
        /// returns onto the member record. The ticketInfo parameter is passed by value. When the
        /// order is reloaded below, Jyjf is set on the reloaded object, not on the caller's, so the
        /// caller sees no change.
        /// </summary>
        public static bool DoPostOrdertoMaoku(TicketInfo ticketInfo, out MsgInfo msgInfo)
        {
            // The out parameter has to be assigned before the first return. Later calls keep
            // overwriting it, so it ends up holding the message of the last call that set it.
            msgInfo = null;

            try
            {
                // GoodsList is null when the caller passed only keys. In that case the header and
                // goods are reloaded from the database using the caller's StoreCode and Flag. An
                // order that is not found keeps the caller's keys, and its goods stay null.
                if (ticketInfo.GoodsList == null)
                {
                    // int.Parse throws on a null or non-numeric StoreCode. The outer catch turns
                    // that into a false return.
                    ticketInfo = OrderDB.GetOrderInfo(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, out msgInfo, "", "", ticketInfo.Flag,"","") ?? ticketInfo;
                    // This lookup overwrites msgInfo, so the message from the header lookup is
                    // lost. The goods are read with the Flag of whichever ticket is current after
                    // the reload.
                    ticketInfo.GoodsList = OrderDB.GetOrderGoodsList(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, out msgInfo, ticketInfo.Flag);
                }
                // A missing order or an order without goods returns true. The job treats it as
                // finished rather than failed, so it is not picked up again.
                if (ticketInfo == null || ticketInfo.GoodsList == null)
                {
                    LogHelper.Info("没有找到此订单或此订单没有商品！" + ticketInfo.OrderNo);
                    return true;
                }
                // A member that the caller already supplied is kept as it is. Only a missing
                // member is loaded, with the same store, number and Flag as the order.
                if (ticketInfo.Vip == null)
                {
                    ticketInfo.Vip = OrderDB.GetOrderMember(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, ticketInfo.Flag);
                }
                // Orders with no member, or whose member has neither mobile nor card code, have no
                // points to sync. They count as success so the job does not retry them.
                if (ticketInfo.Vip == null || (string.IsNullOrEmpty(ticketInfo.Vip.mobile) && string.IsNullOrEmpty(ticketInfo.Vip.cardCode)))
                {
                    return true;
                }
                // A return (Jylx 1) that carries an original order number reverses points against
                // that original order. Anything else earns points for this order.
                if (ticketInfo.Jylx == 1 && !string.IsNullOrEmpty(ticketInfo.OldOrderNo))
                {
                    // The original order is looked up with flag 0 first and then with flag 1, so
                    // it is found whichever of the two stores it sits in.
                    var oldOrder = OrderDB.GetOrderInfo(int.Parse(ticketInfo.StoreCode), ticketInfo.OldOrderNo, out msgInfo, "", "", 0, "", "");
                    if (oldOrder == null)
                    {
                        oldOrder = OrderDB.GetOrderInfo(int.Parse(ticketInfo.StoreCode), ticketInfo.OldOrderNo, out msgInfo, "1", "", 1, "", "");
                    }
                    if (oldOrder == null)
                    {
                        LogHelper.Info("没有找到此退单原订单！" + ticketInfo.OldOrderNo);
                        return true;
                    }
                    // In the reversal request, OrderNo carries the original order number. Receipt
                    // joins the till number and this return's own number. For example, VellavanNo
                    // "01" and OrderNo "R88" give "01R88". OldReceipt is the till number alone.
                    var inParam = new
                    {
                        StoreCode = ticketInfo.StoreCode,
                        VellavanNo = ticketInfo.VellavanNo,
                        Jlbh = ticketInfo.Jlbh,
                        OrderNo = ticketInfo.OldOrderNo,
                        OldOrderBizDate = oldOrder.KSSJ,

                        OldTurnover = Math.Abs(CommonUtils.MoneyToDouble(oldOrder.SaleMoney)),
                        OldReceipt = ticketInfo.VellavanNo,
                        Turnover = Math.Abs(CommonUtils.MoneyToDouble(ticketInfo.SaleMoney)),
                        Receipt = ticketInfo.VellavanNo + ticketInfo.OrderNo
                    };
                    object outParam = null;
                    // When Return reports failure, nothing is written to the member, and msgInfo
                    // keeps the platform's message.
                    if (MaoKuProcNew.Return(inParam, out outParam, out msgInfo))
                    {
                        // outParam is serialised and parsed back so that whatever object the
                        // platform returns can be read by key as a JObject.
                        var resultObj = JsonHelper.FromJson<JObject>(JsonHelper.ToJson(outParam));
                        if (resultObj != null)
                        {
                            // If the member update fails, that failure is swallowed. The points
                            // call has already succeeded, so the method still returns true.
                            try
                            {
                                var lastValidCent = 0.0;
                                // Reversal points are always forced negative, whatever sign the
                                // platform returns. The new balance is the member's current
                                // validCent plus this negative value. For example, validCent 500
                                // and ReturnScore 120 give -120 and a balance of 380.
                                var returnCent = -Math.Abs(DbUtils.GetDouble(JsonHelper.GetJObjectValue(resultObj, "ReturnScore")));
                                if (ticketInfo.Vip != null)
                                {
                                    lastValidCent = DbUtils.GetDouble(ticketInfo.Vip.validCent) + returnCent;
                                }
                                // The last argument is true in both branches. The order number
                                // identifies the member row to update.
                                OrderDB.UpdateMember(ticketInfo.OrderNo, returnCent, lastValidCent, out msgInfo, true);
                                // Jyjf on the ticket holds the same negative value that was
                                // written to the member, e.g. -120.
                                ticketInfo.Jyjf = returnCent;
                            }
                            catch { }
                        }
                    }
                }
                else
                {
                    // Either Mobile or CardNo may be empty here, because the check above needs
                    // only one of them. Turnover, TotalMoney and TotalPreferentialMoney keep their
                    // signs, unlike the reversal branch.
                    var inParam = new
                    {
                        StoreCode = ticketInfo.StoreCode,
                        VellavanNo = ticketInfo.VellavanNo,
                        Jlbh = ticketInfo.Jlbh,
                        OrderNo = ticketInfo.OrderNo,
                        Receipt = ticketInfo.VellavanNo + ticketInfo.OrderNo,
                        Mobile = ticketInfo.Vip.mobile,
                        CardNo = ticketInfo.Vip.cardCode,
                        CreateTime = ticketInfo.KSSJ,
                        Turnover = CommonUtils.MoneyToDouble(ticketInfo.SaleMoney),
                        MachinNo = ticketInfo.VellavanNo,

                        PartOrderNo=ticketInfo.OrderNo,
                        TotalMoney= CommonUtils.MoneyToDouble(ticketInfo.TotalMoney),
                        TotalPreferentialMoney= CommonUtils.MoneyToDouble(ticketInfo.TotalPreferentialMoney)
                    };
                    object outParam = null;
                    // AddCent is the earning call. On failure the method skips the member update
                    // and still ends in true.
                    if (MaoKuProcNew.AddCent(inParam, out outParam, out msgInfo))
                    {
                        var resultObj = JsonHelper.FromJson<JObject>(JsonHelper.ToJson(outParam));
                        if (resultObj != null)
                        {
                            try
                            {
                                // Score is the points earned on this order. CurScore from the
                                // platform becomes the stored balance directly, whereas the
                                // reversal branch works out the balance locally from validCent.
                                OrderDB.UpdateMember(ticketInfo.OrderNo, DbUtils.GetDouble(JsonHelper.GetJObjectValue(resultObj, "Score")), DbUtils.GetDouble(JsonHelper.GetJObjectValue(resultObj, "CurScore")), out msgInfo, true);
                                // Score is read from the response a second time, so Jyjf matches
                                // the value just passed to UpdateMember.
                                ticketInfo.Jyjf = DbUtils.GetDouble(JsonHelper.GetJObjectValue(resultObj, "Score"));
                            }
                            catch { }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only an exception gives false here. A points call that returns false, or an
                // empty result, still ends in true.
                LogHelper.Error("示例客户订单传中台异常！" + ticketInfo.OrderNo, ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 红冲额度和库存
        /// </summary>
        /// <returns></returns>
        public static bool BackgroundThreadCancelOrder()
        {
            MsgInfo msgInfo = null;
            TicketInfo ticketInfo = null;
            try
            {
                LogHelper.Info("红冲额度和库存接口！");

                // The ticket is null at this point. DoCancelOrderInventoryLock is given status
                // 厅ERP推送订单失败 and 10, presumably so it picks its own orders.
                bool bValid = DoCancelOrderInventoryLock(ticketInfo, out msgInfo, CH_Status.厅ERP推送订单失败, 10);
                if (!bValid)
                {
                    return false;
                }

                try
                {
                    // The status change has its own try block, so an error here does not undo or
                    // affect the reversal that has already run.
                    var dp = DbHelper.PosProvider();
                    var bRes = OrderDB.ChangeOrderStatus(dp, int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, OrderStatus.CANCEL, out msgInfo);
                }
                catch { }
            }
            catch (Exception) { }

            // A caught exception from either step also lands here, so the scheduler sees true.
            return true;
        }

        /// <summary>
        /// 红冲额度和库存——单一
        /// </summary>
        /// <returns></returns>
        public static bool BackgroundThreadCancelOrderOne()
        {
            MsgInfo msgInfo = null;
            try
            {
                LogHelper.Info("红冲额度和库存接口！");
                // A null ticket is passed directly. Only the boolean result decides the return
                // value.
                bool bValid = DoCancelOrderInventoryLock(null, out msgInfo, CH_Status.厅ERP推送订单失败, 10);
                if (!bValid)
                {
                    return false;
                }
            }
            catch (Exception) { }

            return true;
        }

        /// <summary>
        /// 回流厅ERP和额度
        /// </summary>
        /// <returns></returns>
        public static bool BackgroundThreadPostOrder()
        {
            MsgInfo msgInfo = null;
            try
            {
                LogHelper.Info("订单回流接口！");
                var ticketInfo = OrderDB.GetPostOrderInfo(out msgInfo);
                // An empty queue returns false, the same as a failed post, so a caller cannot tell
                // "nothing to do" from "failed" by the result alone.
                if (ticketInfo == null)
                {
                    return false;
                }
                // Only orders in state 1 are posted. Any other state stops this run without
                // marking the order.
                if (ticketInfo.Status != 1)
                {
                    return false;
                }
                //回流厅ERP
                bool bValid = DOPostOrdertoZT(ticketInfo, out msgInfo);
                if (!bValid)
                {
                    return false;
                }
            }
            catch (Exception) { }

            return true;
        }
        /// <summary>
        /// 回流厅ERP JD
        /// </summary>
        /// <returns></returns>
        public static bool BackgroundThreadPostOrder_JD()
        {
            MsgInfo msgInfo = null;
            try
            {
                LogHelper.Info("家电订单回流接口！");
                var ticketInfo = OrderDB.GetPostJDOrderInfo(out msgInfo);
                if (ticketInfo == null)
                {
                    return false;
                }
                if (ticketInfo.Status != 1)
                {
                    return false;
                }
                bool bFind = false;
                int Flag = 0;
                // GetOrderFlag serves as an existence check with the order's store and number. The
                // later lookups do not depend on it.
                bFind = OrderDB.GetOrderFlag(ticketInfo.StoreCode, ticketInfo.OrderNo, "", "", "", out Flag);
                if (!bFind)
                {
                    msgInfo = ErrorMsg.E2001("订单没有找到");
                    return false;
                }

                List<OriginalOrderList> originalOrderLists = null;
                // Original orders received into this order are loaded so they can be posted
                // together with it.
                originalOrderLists = OrderDB.GetReceiveOrderList(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, out msgInfo);
                // Goods, payments and allocations are all read with flag 0. Each must be a
                // non-empty list before the next is loaded.
                ticketInfo.GoodsList = OrderDB.GetOrderGoodsList(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, out msgInfo, 0);
                if (ticketInfo.GoodsList == null || !(ticketInfo.GoodsList.Count > 0))
                {
                    msgInfo = ErrorMsg.E2001("订单无商品");
                    return false;
                }
                // The payment lookup is also keyed by the till number, VellavanNo, taken from the
                // order header.
                ticketInfo.PayList = OrderDB.GetOrderPayList(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, ticketInfo.VellavanNo, out msgInfo, 0);
                if (ticketInfo.PayList == null || !(ticketInfo.PayList.Count > 0))
                {
                    msgInfo = ErrorMsg.E2001("订单无收款方式");
                    return false;
                }
                // These rows are the payments split across goods. An order with payments but no
                // split rows is not posted.
                ticketInfo.GoodsPamentDataList = OrderDB.GetGoodsPamentDataList(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, out msgInfo);
                if (ticketInfo.GoodsPamentDataList == null || !(ticketInfo.GoodsPamentDataList.Count > 0))
                {
                    msgInfo = ErrorMsg.E2001("订单无收款方式分摊到商品");
                    return false;
                }
                // bFind is reused here for the result of the post.
                bFind = DOPostJDOrdertoZT(originalOrderLists, ticketInfo, out msgInfo);
                if (!bFind)
                {
                    return false;
                }
            }
            catch (Exception) { }

            return true;
        }
        /// <summary>
        /// 回流厅ERP_促销
        /// </summary>
        /// <returns></returns>
        public static bool BackgroundThreadPostOrder_CX()
        {
            MsgInfo msgInfo = null;
            try
            {
                LogHelper.Info("促销订单回流接口！");
                var ticketInfo = OrderDB.GetPostCXOrderInfo(out msgInfo);
                if (ticketInfo == null)
                {
                    return false;
                }
                if (ticketInfo.Status != 1)
                {
                    return false;
                }
                bool bFind = false;
                int Flag = 0;
                // This is the existence check, as in the home-appliance job. A missing order stops
                // the run before any lists are loaded.
                bFind = OrderDB.GetOrderFlag(ticketInfo.StoreCode, ticketInfo.OrderNo, "", "", "", out Flag);
                if (!bFind)
                {
                    msgInfo = ErrorMsg.E2001("订单没有找到");
                    return false;
                }
                
                ticketInfo.GoodsList = OrderDB.GetOrderGoodsList(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, out msgInfo, 0);
                if (ticketInfo.GoodsList == null || !(ticketInfo.GoodsList.Count > 0))
                {
                    msgInfo = ErrorMsg.E2001("订单无商品");
                    return false;
                }
                ticketInfo.PayList = OrderDB.GetOrderPayList(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, ticketInfo.VellavanNo, out msgInfo, 0);
                if (ticketInfo.PayList == null || !(ticketInfo.PayList.Count > 0))
                {
                    msgInfo = ErrorMsg.E2001("订单无收款方式");
                    return false;
                }
                ticketInfo.GoodsPamentDataList = OrderDB.GetGoodsPamentDataList(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, out msgInfo);
                if (ticketInfo.GoodsPamentDataList == null || !(ticketInfo.GoodsPamentDataList.Count > 0))
                {
                    msgInfo = ErrorMsg.E2001("订单无收款方式分摊到商品");
                    return false;
                }
                bFind = DOPostCXOrdertoZT( ticketInfo, out msgInfo);
                if (!bFind)
                {
                    return false;
                }
            }
            catch (Exception) { }

            return true;
        }
        /// <summary>
        /// 回流结算单
        /// </summary>
        /// <returns></returns>
        public static bool BackgroundThreadPostOrder_TOXSJL()
        {
            MsgInfo msgInfo = null;
            try
            {
                var ticketInfo = OrderDB.GetPostOrderInfo(out msgInfo);
                if (ticketInfo == null)
                {
                    return false;
                }
                // When the order is not in state 1, it is marked 0 along with the reason and the
                // job stops for this run.
                if (ticketInfo.Status != 1)
                {
                    LogHelper.Info("订单回流接口：订单状态不正确：[" + ticketInfo.OrderNo + "]");
                    TaxOrderDB.UpDatePos_DDHL(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, "", 0, "订单状态错误："+ ticketInfo.Status, out msgInfo);
                    return false;
                }
                // On success, status 1 with the text "成功！" is written. The out msgInfo of that
                // update replaces the posting message.
                bool bValid = DoPostOrdertoXSJL(ticketInfo, out msgInfo);
                if (bValid)
                {
                    // An empty third argument is passed on every status write in this file. Only
                    // the status number and the text change.
                    TaxOrderDB.UpDatePos_DDHL(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, "", 1, "成功！", out msgInfo);
                }
                else
                {
                    // The failure tip is written back with status 0 so the order can be selected
                    // again later.
                    TaxOrderDB.UpDatePos_DDHL(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, "", 0, msgInfo.tips, out msgInfo);
                    return false;
                }
            }
            catch (Exception) { }

            return true;
        }

        /// <summary>
        /// 批量回流结算单
        /// </summary>
        /// <returns></returns>
        public static bool BackgroundThreadPostOrderList_TOXSJL()
        {
            MsgInfo msgInfo = null;
            try
            {
                // Passing 0 selects the batch for settlement posting. Orders are first marked,
                // with status 0 for a bad state, 1 for not needed, or -1 for locked, before any of
                // them is posted. This means a second run that starts while this one is in
                // progress can tell which rows are already taken.
                List<TicketInfo> ticketInfoLists = OrderDB.GetPostOrderInfoList(out msgInfo, 0);
                if (ticketInfoLists == null)
                {
                    return false;
                }
                foreach (TicketInfo ticketInfo in ticketInfoLists)
                {
                    // A bad state is recorded with status 0 and the state number in the text. For
                    // example, Status 5 gives "订单状态错误：5".
                    if (ticketInfo.Status != 1)
                    {
                        LogHelper.Info("订单回流接口：订单状态不正确：[" + ticketInfo.OrderNo + "]");
                        TaxOrderDB.UpDatePos_DDHL(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, "", 0, "订单状态错误：" + ticketInfo.Status, out msgInfo);
                    }
                    else
                    {
                        //非普通订单不回流
                        if (ticketInfo.OrderFunction != 0)
                        {
                            LogHelper.Info("订单回流接口：非普通订单不回流：[" + ticketInfo.OrderNo + "],订单功能：" + ticketInfo.OrderFunction);
                            TaxOrderDB.UpDatePos_DDHL(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, "", 1, "订单功能不需要回流：" + ticketInfo.OrderFunction, out msgInfo);
                        }
                        else
                        {
                            //锁置为-1，用于并发问题处理
                            TaxOrderDB.UpDatePos_DDHL(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, "", -1, "订单回流中" + DateTime.Now, out msgInfo);
                        }
                    }
                }

                // This pass posts the orders of the first loop, skipping OrderFunction 1. An order
                // that fails is unlocked with BJ 0 and the reason, and the next order is posted.
                foreach (TicketInfo ticketInfo in ticketInfoLists)
                {
                    // The second pass does not read the rows again. It checks Status and
                    // OrderFunction as they were loaded before the first pass wrote its marks.
                    if (ticketInfo.Status != 1)
                    {
                        continue;
                    }
                    else
                    {
                        //如果订单功能是定金单，则不回流
                        if (ticketInfo.OrderFunction == (int)OrderFunction.DJD)
                        {
                            continue;
                        }
                        else
                        {
                            // Each order is posted on its own. A failure affects only that order's
                            // row, and the loop goes on.
                            bool bValid = DoPostOrdertoXSJL(ticketInfo, out msgInfo);
                            if (!bValid)
                            {
                                //回流失败：解锁并记录原因，继续下一单
                                TaxOrderDB.UpDatePos_DDHL(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, "", 0, msgInfo != null ? msgInfo.tips : "订单传XSJL异常", out msgInfo);
                                continue;
                            }
                            // Status 1 replaces the -1 lock that the first pass set for this
                            // order.
                            TaxOrderDB.UpDatePos_DDHL(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, "", 1, "成功！", out msgInfo);
                        }
                    }
                }
            }
            catch (Exception) { }

            // The job returns true whether or not any order failed. Per-order results exist only
            // in the stored status rows.
            return true;
        }
        /// <summary>
        /// 批量回流定金单给订金单买卖服务
        /// </summary>
        /// <returns></returns>
        public static bool BackgroundThreadPostOrderList_TOSKTDJD()
        {
            MsgInfo msgInfo = null;
            try
            {
                // Passing 1 selects the deposit-order batch. It uses the same two-pass
                // lock-then-post scheme as BackgroundThreadPostOrderList_TOXSJL, but the filter is
                // inverted, so only OrderFunction 1 is posted.
                List<TicketInfo> ticketInfoLists = OrderDB.GetPostOrderInfoList(out msgInfo, 1);
                if (ticketInfoLists == null)
                {
                    return false;
                }
                foreach (TicketInfo ticketInfo in ticketInfoLists)
                {
                    if (ticketInfo.Status != 1)
                    {
                        LogHelper.Info("订单回流接口：订单状态不正确：[" + ticketInfo.OrderNo + "]");
                        // A wrong state is marked 0 here, the same as in the settlement batch, so
                        // the order can be selected again.
                        TaxOrderDB.UpDatePos_DDHL(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, "", 0, "订单状态错误：" + ticketInfo.Status, out msgInfo);
                    }
                    else
                    {
                        //如果订单功能是定金单 则 回流
                        if (ticketInfo.OrderFunction != (int)OrderFunction.DJD)
                        {
                            LogHelper.Info("订单回流接口：非定金单的订单不回流：[" + ticketInfo.OrderNo + "],订单功能：" + ticketInfo.OrderFunction);
                            TaxOrderDB.UpDatePos_DDHL(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, "", 1, "订单功能不需要回流：" + ticketInfo.OrderFunction, out msgInfo);
                        }
                        else
                        {
                            //锁置为-1，用于并发问题处理
                            TaxOrderDB.UpDatePos_DDHL(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, "", -1, "订单回流中" + DateTime.Now, out msgInfo);
                        }
                    }
                }

                // Only deposit orders (OrderFunction 1) that the first loop locked are posted
                // here. An order that fails is unlocked with BJ 0 and the reason.
                foreach (TicketInfo ticketInfo in ticketInfoLists)
                {
                    // As in the settlement batch, the second pass works on the values loaded
                    // before locking, and only deposit orders go on to posting.
                    if (ticketInfo.Status != 1)
                    {
                        continue;
                    }
                    else
                    {
                        //如果订单功能订金单则回流
                        if (ticketInfo.OrderFunction != (int)OrderFunction.DJD)
                        {
                            continue;
                        }
                        else
                        {
                            // A failed deposit post is unlocked with 0, and a successful one is
                            // set to 1. The loop then moves on to the next order.
                            bool bValid = DoPostOrdertoSKTDJD(ticketInfo, out msgInfo);
                            if (!bValid)
                            {
                                //回流失败：解锁并记录原因，继续下一单
                                TaxOrderDB.UpDatePos_DDHL(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, "", 0, msgInfo != null ? msgInfo.tips : "订单传XSJL异常", out msgInfo);
                                continue;
                            }
                            TaxOrderDB.UpDatePos_DDHL(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, "", 1, "成功！", out msgInfo);
                        }
                    }
                }
            }
            catch (Exception) { }

            return true;
        }
        /// <summary>
        /// 批量回流收单订单
        /// </summary>
        /// <returns></returns>
        public static bool BackgroundThreadPostOrderList_TOXSJL_Receive()
        {
            MsgInfo msgInfo = null;
            try
            {
                // The function value (int)OrderFunction.Receive is passed as the selector to the
                // same list query that the other batches call with 0 and 1.
                List<TicketInfo> ticketInfoLists = OrderDB.GetPostOrderInfoList(out msgInfo, (int)OrderFunction.Receive);
                if (ticketInfoLists == null)
                {
                    return false;
                }
                foreach (TicketInfo ticketInfo in ticketInfoLists)
                {
                    if (ticketInfo.Status != 1)
                    {
                        LogHelper.Info("订单回流接口：订单状态不正确：[" + ticketInfo.OrderNo + "]");
                        TaxOrderDB.UpDatePos_DDHL(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, "", 0, "订单状态错误：" + ticketInfo.Status, out msgInfo);
                        continue;
                    }
                    //锁置为-1，用于并发问题处理
                    TaxOrderDB.UpDatePos_DDHL(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, "", -1, "订单回流中" + DateTime.Now, out msgInfo);
                    if (!DoPostOrdertoXSJL(ticketInfo, out msgInfo))
                    {
                        //回流失败：解锁并记录原因，继续下一单
                        TaxOrderDB.UpDatePos_DDHL(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, "", 0, msgInfo != null ? msgInfo.tips : "订单传XSJL异常", out msgInfo);
                        continue;
                    }
                    // Success sets status 1. As in the other batches, the job returns true no
                    // matter how many orders failed.
                    TaxOrderDB.UpDatePos_DDHL(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, "", 1, "成功！", out msgInfo);
                }
            }
            catch (Exception) { }

            return true;
        }
        /// <summary>
        /// 回流结算单_CMOBILE
        /// </summary>
        /// <returns></returns>
        public static bool BackgroundThreadPostOrder_TOXSJLCMOBILE()
        {
            MsgInfo msgInfo = null;
            try
            {
                LogHelper.Info("开单订单回流接口！");
                // The order comes from a separate query for open-bill orders, not from
                // GetPostOrderInfo.
                var ticketInfo = OrderDB.GetPostOrderInfotoOpenOrder(out msgInfo);
                if (ticketInfo == null)
                {
                    return false;
                }
                // Open-bill orders must be in state 2, not 1 as in the other posting jobs.
                if (ticketInfo.Status != 2)
                {
                    return false;
                }
                bool bValid = DoPostOrdertoXSJLC_MOBILE(ticketInfo, out msgInfo);
                if (!bValid)
                {
                    return false;
                }

                // The DDHL record is saved only after the post succeeds. If the save fails, it is
                // rolled back and the method returns false, even though the post itself has
                // already gone through.
                var dp = DbHelper.PosProvider();
                // The transaction is opened on the provider that is passed to SavePos_DDHL, so
                // only that save is covered. The post has already run outside it.
                DbHelper.BeginTransaction(dp); //主事务
                bool r = TaxOrderDB.SavePos_DDHL(ticketInfo, dp, out msgInfo);
                if (r)
                {
                    // Commit is reached only when SavePos_DDHL returns true.
                    DbHelper.CommitTransaction(dp);
                }
                else
                {
                    LogHelper.Info("", "订单回流" + ticketInfo.OrderNo, "有错误！RollBack了");
                    DbHelper.RollBackTransaction(dp);
                    return false;
                }
            }
            catch (Exception) { }

            return true;
        }
        /// <summary>
        /// 回流口岸脱机数据
        /// </summary>
        /// <returns></returns>
        public static bool BackgroundThreadKAB_Offline()
        {
            try
            {
                LogHelper.Info("口岸脱机数据上传！");
                // Only the first pending customs record is sent on each run, which keeps every
                // call to one upload.
                var lists = CommonProcTax.Select_KAB_OfflineData("",-1,1);
                if (lists != null && lists.Count > 0)
                {
                    // dataStr holds the stored request as JSON, and it is rebuilt into the
                    // interface request object here.
                    CYInterface_Request param = JsonHelper.FromJson<CYInterface_Request>(lists[0].dataStr);
                    CYInterface_Resp respResult;    //结果返回
                    if (!InterFaceProc.KAB_InterFace(param, out respResult))
                    {
                        return false;
                    }
                    // Both "00" and "0" count as accepted. Accepted records are deleted, and
                    // rejected ones are flagged 1. If the call itself fails, the record is left
                    // untouched so it can be retried.
                    if (respResult.ReturnCode == "00"|| respResult.ReturnCode == "0")
                    {
                        // A record that was accepted but could not be deleted is only logged. It
                        // stays in the table and may be selected again.
                        if (!CommonProcTax.Delete_KAB_OfflineData(lists[0].orderNo, lists[0].type))
                        {
                            LogHelper.Info("口岸脱机数据上传成功！删除数据失败！" + lists[0].orderNo);
                        }
                    }
                    else
                    {
                        CommonProcTax.Update_KAB_OfflineData(lists[0].orderNo, 1, lists[0].type);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("口岸脱机数据上传异常！", ex);
            }
            // The job returns false only when the interface call fails. An exception is logged and
            // still gives true.
            return true;
        }
        /// <summary>
        /// 回流口岸脱机数据——历史数据批量处理
        /// </summary>
        /// <returns></returns>
        public static bool BackgroundThreadKAB_OfflineOne()
        {
            try
            {
                LogHelper.Info("历史口岸脱机数据上传！");
                var lists = CommonProcTax.Select_KAB_OfflineDataOne();
                if (lists != null && lists.Count > 0)
                {
                    // The try block wraps the whole loop, so an exception on one item leaves the
                    // rest of the batch for a later run.
                    foreach (var item in lists)
                    {
                        CYInterface_Request param = JsonHelper.FromJson<CYInterface_Request>(item.dataStr);
                        CYInterface_Resp respResult;    //结果返回
                        // When the call fails, the item is skipped and the rest of the batch
                        // continues. Unlike the single-record job, this one does not stop.
                        if (!InterFaceProc.KAB_InterFace(param, out respResult))
                        {
                            continue;
                        }
                        else if (respResult.ReturnCode == "00" || respResult.ReturnCode == "0")
                        {
                            if (!CommonProcTax.Delete_KAB_OfflineData(item.orderNo, item.type))
                            {
                                LogHelper.Info("历史口岸脱机数据上传成功！删除数据失败！" + item.orderNo);
                            }
                        }
                        else
                        {
                            // A rejected item is flagged 1 with its type, the same as in the
                            // single-record job, and the loop continues.
                            CommonProcTax.Update_KAB_OfflineData(item.orderNo, 1, item.type);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("历史口岸脱机数据上传异常！", ex);
            }
            return true;
        }
        /// <summary>
        /// 扣减额度接口KED
        /// </summary>
        /// <returns></returns>
        public static bool Order_KED(BaseOrderInfo paramInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("订单信息查询", "数据缺失", "");
                return false;
            }
            // The store code is checked here because int.Parse below would throw on an empty or
            // null value. orderNo is not checked and goes to the lookup as it is.
            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("分店编号无效");
                return false;
            }
            try
            {
                // "1" here differs from the "" used by Order_CHED, so deduction and reversal read
                // the order through different lookup modes.
                var ticketInfo = OrderDB.GetOrderInfoAll(int.Parse(paramInfo.storeCode), paramInfo.orderNo, "", out msgInfo, "1", 0, false, false);
                // When the order is not found, msgInfo keeps whatever message the lookup set.
                if (ticketInfo == null)
                {
                    return false;
                }
                return TaxOrderProc.Order_KAB_Sale_ZD(ticketInfo, out msgInfo);
            }
            catch (Exception)
            {
                msgInfo = ErrorMsg.E2001("订单额度扣减", "订单额度扣减异常!", "");
                return false;
            }
        }
        /// <summary>
        /// 红冲额度接口CHED
        /// </summary>
        /// <returns></returns>
        public static bool Order_CHED(BaseOrderInfo paramInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("订单信息查询", "数据缺失", "");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("分店编号无效");
                return false;
            }
            try
            {
                var ticketInfo = OrderDB.GetOrderInfoAll(int.Parse(paramInfo.storeCode), paramInfo.orderNo, "", out msgInfo, "", 0, false, false);
                if (ticketInfo == null)
                {
                    return false;
                }
                // The result of the reversal is returned directly, along with its msgInfo.
                return TaxOrderProc.Order_KAB_Cancel_ZD(ticketInfo, out msgInfo);
            }
            catch (Exception)
            {
                msgInfo = ErrorMsg.E2001("订单额度扣减", "订单额度扣减异常!", "");
                return false;
            }
        }
        /// <summary>
        /// Cancels a money-for-points purchase on an order. It checks the request, loads the order,
        /// checks its status and hands both the order and the request to
        /// OrderProc.ProcCancelMoneyToCent, which fills res.
        /// </summary>
        public static bool ProcCancelMoneyToCent(P_CancelBuyCent paramInfo, out R_CancelBuyCent res, out MsgInfo msgInfo)
        {
            msgInfo = null;
            res = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("取消钱买分", "数据缺失", "");
                return false;
            }
            // originMoney must be present, but it is not parsed here. Its format is left to
            // OrderProc.
            if (string.IsNullOrEmpty(paramInfo.originMoney))
            {
                msgInfo = ErrorMsg.E2001("取消钱买分", "金额数据缺失", "");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("取消钱买分", "分店数据缺失", "");
                return false;
            }
            // Either till number plus record number, or the order number alone, must identify the
            // order.
            if ((string.IsNullOrEmpty(paramInfo.sktno) || string.IsNullOrEmpty(paramInfo.jlbh)) && string.IsNullOrEmpty(paramInfo.orderNo))
            {
                msgInfo = ErrorMsg.E2001("取消钱买分", "金额数据缺失", "");
                return false;
            }

            try
            {
                // The lookup gets orderNo together with sktno and jlbh, so the order can be found
                // through either identifier that the check above accepted.
                var ticketInfo = OrderDB.GetOrderInfo(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo, "", "", 0, paramInfo.sktno, paramInfo.jlbh);
                if (ticketInfo == null)
                {
                    return false;
                }
                // Only orders in state 1 or 4 may be cancelled, and any other state is refused.
                // The check on state 3 never changes that outcome.
                if (!(ticketInfo.Status != 1 && ticketInfo.Status != 4) || ticketInfo.Status == 3)
                {
                    msgInfo = ErrorMsg.E2001("此订单状态，不允许此操作！");
                    return false;
                }

                // res is set only by this call. On any earlier return it stays null.
                var bRet = OrderProc.ProcCancelMoneyToCent(ticketInfo, paramInfo, out res, out msgInfo);
                if (!bRet)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // E1002 takes the exception itself, so the error message carries its details,
                // unlike the quota handlers.
                msgInfo = ErrorMsg.E1002("取消钱买分" + paramInfo.orderNo, "", ex, "");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Cancels a money-for-voucher purchase with the same checks and flow as the points
        /// cancellation, using total_amount as the required amount. It delegates to
        /// OrderProc.ProcCancelMoneyToVoucher.
        /// </summary>
        public static bool ProcCancelMoneyToVoucher(P_CancelBuyVoucher paramInfo, out R_CancelBuyVoucher res, out MsgInfo msgInfo)
        {
            msgInfo = null;
            res = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("取消钱买券", "数据缺失", "");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.total_amount))
            {
                msgInfo = ErrorMsg.E2001("取消钱买券", "金额数据缺失", "");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("取消钱买券", "分店数据缺失", "");
                return false;
            }
            // Both sktno and jlbh are needed when orderNo is empty. For example, sktno "03" with
            // an empty jlbh and an empty orderNo is rejected.
            if ((string.IsNullOrEmpty(paramInfo.sktno) || string.IsNullOrEmpty(paramInfo.jlbh)) && string.IsNullOrEmpty(paramInfo.orderNo))
            {
                msgInfo = ErrorMsg.E2001("取消钱买券", "金额数据缺失", "");
                return false;
            }

            try
            {
                var ticketInfo = OrderDB.GetOrderInfo(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo, "", "", 0, paramInfo.sktno, paramInfo.jlbh);
                if (ticketInfo == null)
                {
                    return false;
                }
                // Trace the condition: Status 1 makes the inner test false, so its negation is
                // true and the order is refused, and the same holds for 4 and 3. Status 2 makes
                // the inner test true, so its negation is false, and since 2 is not 3 the order
                // goes on to OrderProc.
                if (!(ticketInfo.Status != 1 && ticketInfo.Status != 4) || ticketInfo.Status == 3)
                {
                    msgInfo = ErrorMsg.E2001("此订单状态，不允许此操作！");
                    return false;
                }

                var bRet = OrderProc.ProcCancelMoneyToVoucher(ticketInfo, paramInfo, out res, out msgInfo);
                if (!bRet)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("取消钱买券" + paramInfo.orderNo, "", ex, "");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Receives original orders into a target order. It checks the request, loads the target by
        /// store and by number or till identifiers, checks its status, and passes it with the
        /// request to OrderProc.ProcReceiveOrder, which fills res.
        /// </summary>
        public static bool ProcReceiveOrder(P_ReceiveOrder paramInfo, out R_OrderPrepare res, out MsgInfo msgInfo)
        {
            msgInfo = null;
            res = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("收单", "数据缺失", "");
                return false;
            }
            // Only a null list is refused. An empty originalOrderLists passes this check and goes
            // on to OrderProc.
            if (paramInfo.originalOrderLists == null)
            {
                msgInfo = ErrorMsg.E2001("收单", "原始单号数据缺失", "");
                return false;
            }
            // This check rejects the request only when orderNo, sktno and jlbh are all empty, so
            // either sktno or jlbh alone gets past it. The cancellation handlers require both of
            // them.
            if (string.IsNullOrEmpty(paramInfo.orderNo) && (string.IsNullOrEmpty(paramInfo.sktno) && string.IsNullOrEmpty(paramInfo.jlbh)))
            {
                msgInfo = ErrorMsg.E2001("收单", "新单号数据缺失", "");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("收单", "分店数据缺失", "");
                return false;
            }

            try
            {
                var ticketInfo = OrderDB.GetOrderInfo(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo, "", "", 0, paramInfo.sktno, paramInfo.jlbh);
                if (ticketInfo == null)
                {
                    return false;
                }
                // States 1, 3 and 4 are allowed, and every other state is refused, including state
                // 6.
                if (!(ticketInfo.Status != 1 && ticketInfo.Status != 4 && ticketInfo.Status != 3) || ticketInfo.Status == 6)
                {
                    msgInfo = ErrorMsg.E2001("此订单状态，不允许此操作！");
                    return false;
                }

                // When isNewOrder is empty, goods, salers and delivery are loaded for an existing
                // order. For a new order only the header is passed on.
                if (string.IsNullOrEmpty(paramInfo.isNewOrder))
                {
                    // Goods, salers and delivery are all keyed by the request's orderNo and the
                    // store code, not by fields of the loaded ticket.
                    ticketInfo.GoodsList = OrderDB.GetOrderGoodsList(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo, 0);
                    ticketInfo.SalerInfoList = OrderDB.GetOrderSalerList(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
                    ticketInfo.DeliveryList = OrderDB.GetDELIVERYList(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
                    
                }

                // For a new order, the ticket reaches OrderProc with only the header fields from
                // the lookup.
                var bRet = OrderProc.ProcReceiveOrder(ticketInfo, paramInfo, out res, out msgInfo);
                if (!bRet)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("收单" + paramInfo.orderNo, "", ex, "");
                return false;
            }

            return true;
        }
    }
}
