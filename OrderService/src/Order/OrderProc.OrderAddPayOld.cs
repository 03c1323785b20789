/*
 * Records the payment lines sent for an existing order, in the older style that gives change, and
 * then reports the order's updated payable amounts. It loads the order, its cash-desk
 * configuration, its goods and its stored payment lines, and merges the incoming payment items
 * into those lines. Depending on app settings and the order type, it may run platform discount
 * processing or CRM processing over the merged lines. It then derives the overpaid and change
 * amounts and writes them to the order through SetZLYYJE. In one database transaction it deletes
 * the stored payment rows, updates the order totals, saves each payment line with its sub-entries
 * and moves the order status, rolling back if any step fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BaseService.Common;
using CommonService;
using CommonService.PubData;
using OrderService.Data;
using DataProvider;
using CommonService.Utils.Db;
using CommonService.Utils.Common;
using CrmService;
using WeiXinApi;
using System.Configuration;
using static OrderService.Data.OrderCommReqAndRes;
using Newtonsoft.Json.Linq;
using OrderService.Proc;
using ExternalApiLib;
using ThirdPartyInterface;
using PromotionService.Proc;
using static PlatformService.Data.PlatformDiscountData;

namespace OrderService.Order
{
    /// <summary>
    /// 订单处理类
    /// </summary>
    public partial class OrderProc
    {
        //采用旧的支付处理方式，带找零处理
        public static bool OrderAddPay_old(string SMG_hyid, P_OrderAddPay paramInfo, out R_OrderAddPay addPayRes, out MsgInfo msgInfo)
        {
            // ok is reused: first as the matched-an-existing-line flag in the merge loop, then as
            // the result of each database step.
            bool ok = false;
            msgInfo = null;
            addPayRes = new R_OrderAddPay();
            TicketInfo order = null;
            // storeCode is parsed with Int32.Parse outside the try block, so a non-numeric store
            // code throws straight to the caller; on a null order, msgInfo is whatever
            // GetOrderInfo set.
            order = OrderDB.GetOrderInfo(Int32.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
            if (order == null)
            {
                return false;
            }

            VELLAVAN vellavan;
            BaseService.Common.VELLAVANProc.GetVELLAVANInfo(order.VellavanNo, order.StoreCode, out vellavan, out msgInfo, 0);

            if (vellavan == null)
            {
                msgInfo = ErrorMsg.E2001("没有查到款台配置");
                return false;
            }

            //免税订单超时15分钟，取消原订单，需重新交易
            if (vellavan.permit_freetax == 1)
            {
                // Example: an order whose TJSJ is 16 minutes old gives 16 > 15, so its inventory
                // lock is released and the timeout message replaces any message from the cancel
                // call.
                if ((DateTime.Now - order.TJSJ).TotalMinutes > 15)
                {
                    bool k = OrderCommProc.DoCancelOrderInventoryLock(order, out msgInfo, CH_Status.CancelOrderAmountPay);
                    msgInfo = ErrorMsg.E2001("", "此订单支付超时！请重新交易！", "");
                    return false;
                }
            }

            //校验订单状态
            if (order.Status == 1 || order.Status == 4 || order.Status == 0)
            {
                // Orders in status 0, 1 or 4 are rejected; every other status goes on.
                msgInfo = ErrorMsg.E2001("此订单状态，不允许此操作！");
                return false;
            }

            //获取订单商品
            order.GoodsList = OrderDB.GetOrderGoodsList(Int32.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
            // A null or empty goods list stops processing, since the discount step and the
            // response both depend on the goods.
            if (order.GoodsList == null || !(order.GoodsList.Count > 0))
            {
                msgInfo = ErrorMsg.E2001("订单无商品");

                return false;
            }
            if (order.Jylx == 1)//退款
            {
                // Only refund-type orders (Jylx 1) are checked; a false result from
                // CheckOrderRefund blocks the payment.
                if (!OrderDB.CheckOrderRefund(Int32.Parse(order.StoreCode), order.VellavanNo, order.OrderNo, order.OldOrderNo))
                { 
                    msgInfo = ErrorMsg.E2001("此订单已经再退货中，不允许此操作！");
                    return false;
                }
            }

            //获取收款信息
            order.PayList = OrderDB.GetOrderPayList(Int32.Parse(paramInfo.storeCode), paramInfo.orderNo, paramInfo.sktno, out msgInfo);

            int hbhlAmount = 0;

            //应收
            int payAmount = 0;
            //找零总额
            int payChangeAmount = 0;
            //多收金额
            int yhje = 0;
            //溢出金额
            int zkje = 0;
            //收款总额
            int xsje_zkqje = 0;
            //可找零的收款金额
            int zlje = 0;
            //超出应收的金额
            int xsje = 0;

            // The provider is created here but used only inside the transaction below.
            IDataProvider db = DbHelper.PosProvider();

            // Null lists are normalised to empty lists so that Clear, the merge loops and Count
            // work without null checks.
            if (order.PayList == null || !(order.PayList.Count > 0))
            {
                order.PayList = new List<TicketPayItem>();
            }
            if (paramInfo.payList == null)
            {
                paramInfo.payList = new List<PayItem>();
            }
            // With clearPay both lists are emptied, so nothing is merged, the save loop is skipped
            // and the order ends in PREPARE once its stored rows are deleted.
            if (paramInfo.clearPay)
            {
                order.PayList.Clear();
                paramInfo.payList.Clear();
            }

            //移除全额抵扣券
            for (int i = order.PayList.Count - 1; i >= 0; i--)
            {
                // The loop runs backwards so that removing an item does not shift the indices
                // still to be visited.
                if (order.PayList[i].PayType == 16)
                {
                    hbhlAmount = order.PayList[i].PayCode;
                    order.PayList.Remove(order.PayList[i]);
                }
            }

            // HashSet.Add returns false on a second visit, so each stored line's DJDPayInfoList is
            // folded into its djdInfoList once, even though the inner loop revisits the lines for
            // every incoming item.
            HashSet<TicketPayItem> djdMerged = new HashSet<TicketPayItem>();
            foreach (PayItem payInfo in paramInfo.payList)
            {
                ok = false;
                //判断是否存在 并且需累加
                foreach (TicketPayItem payInfo2 in order.PayList)
                {
                    //二维码单收款方式
                    if (payInfo2.DJDPayInfoList != null && djdMerged.Add(payInfo2))
                    {
                        // Each sub-payment adds its amount to the djdInfoList entry with the same
                        // djdh; for example, an entry at 1000 plus a sub-payment of 500 becomes
                        // 1500. If no entry matches, a new one is appended.
                        foreach (TicketPayItem djdPayInfo in payInfo2.DJDPayInfoList)
                        {
                            bool isOk = false;
                            foreach (DJDInfo1 djdInfoList in payInfo2.djdInfoList)
                            {
                                if (djdInfoList.djdh == djdPayInfo.DJDH)
                                {
                                    djdInfoList.payAmount = CommonUtils.MoneyToString(CommonUtils.StringToMoney(djdInfoList.payAmount) + djdPayInfo.PayAmount);
                                    isOk = true;
                                }
                            }
                            if (!isOk)
                            {
                                DJDInfo1 djdInfoList = new DJDInfo1();
                                djdInfoList.djdh = djdPayInfo.DJDH;
                                djdInfoList.payAmount = CommonUtils.MoneyToString(djdPayInfo.PayAmount);
                                payInfo2.djdInfoList.Add(djdInfoList);
                            }
                        }

                    }
                    // A match by payment code replaces PayAmount with the request amount, while
                    // PayAmount_original accumulates. For example, a stored 3000 and a request
                    // amount of 2000 leave 2000. Overflow and change are reset.
                    if (payInfo2.PayCode.ToString() == payInfo.payCode)
                    {
                        payInfo2.PayAmount = CommonUtils.StringToMoney(payInfo.payAmount);
                        //其他支付方式的抹零通过这个栏位来描述
                        payInfo2.PayAmount_original = payInfo2.PayAmount_original + CommonUtils.StringToMoney(payInfo.payAmount_original);
                        payInfo2.OverflowAmount = 0;
                        payInfo2.ChangeAmount = 0;
                        ok = true;
                        // The break means only the first stored line with a matching code is
                        // updated.
                        break;
                    }
                }
                //不存在 新加
                if (ok == false)
                {
                    // An unknown payment code makes GetSKFSInfo return null, and the method
                    // returns false with the message from that lookup.
                    TicketPayItem ticketPayItem = SkfsProc.GetSKFSInfo(Int32.Parse(order.StoreCode), Int32.Parse(payInfo.payCode), false, out msgInfo);
                    if (ticketPayItem == null)
                    {
                        return false;
                    }

                    ticketPayItem.PayAmount = CommonUtils.StringToMoney(payInfo.payAmount);
                    ticketPayItem.OverflowAmount = CommonUtils.StringToMoney(payInfo.overflowAmount);

                    ticketPayItem.PayAmount_original = CommonUtils.StringToMoney(payInfo.payAmount_original);

                    ticketPayItem.PayGuid = payInfo.payguid;

                    // Sub-entries are copied only when the request carries some; otherwise the
                    // list stays as the lookup returned it.
                    if (payInfo.djdInfoList != null && payInfo.djdInfoList.Count > 0)
                    {
                        ticketPayItem.djdInfoList = new List<DJDInfo1>();
                        foreach (var item in payInfo.djdInfoList)
                        {
                            DJDInfo1 djdInfoList = new DJDInfo1();
                            djdInfoList.djdh = item.djdh;
                            djdInfoList.payAmount = item.payAmount;

                            ticketPayItem.djdInfoList.Add(djdInfoList);

                        }
                    }

                    order.PayList.Add(ticketPayItem);
                }
            }

            //移除金额为0的收款方式
            for (int i = order.PayList.Count - 1; i >= 0; i--)
            {
                // Because a matched line takes the request amount, sending an amount of zero for
                // an existing code removes that payment method here.
                if (order.PayList[i].PayAmount == 0)
                {
                    order.PayList.Remove(order.PayList[i]);
                }
            }

            double mbjzAmount = 0;
            // Discount or CRM processing runs only for OrderFunction 0, 6 or 8, with no OldOrderNo
            // and a positive SaleMoney.
            if ((order.OrderFunction == 0 || order.OrderFunction == 6 || order.OrderFunction == 8) && string.IsNullOrEmpty(order.OldOrderNo) && order.SaleMoney > 0)
            {
                string crmmbjz = ConfigurationManager.AppSettings["CRMMBJZ"];
                // A CRMMBJZ value other than Y selects the platform discount path, which is
                // further gated by ZTCX=Y; a missing or Y value selects the CRM branch below.
                if (!string.IsNullOrEmpty(crmmbjz) && crmmbjz.ToUpper() != "Y")
                {
                    string ztcx = ConfigurationManager.AppSettings["ZTCX"];
                    if (!string.IsNullOrEmpty(ztcx) && ztcx.ToUpper() == "Y")
                    {
                        order.Vip = OrderDB.GetOrderMember(Int32.Parse(paramInfo.storeCode), paramInfo.orderNo, 0);
                        //参与促销计算的收款方式
                        List<TicketPayItem> discountPayList = new List<TicketPayItem>();
                        // The discount list skips type 16 lines, expands type 7571 lines into
                        // their sub-payments merged by PayCode, and passes other lines through as
                        // the same objects. Sums are therefore added onto the first sub-payment
                        // object of each code, which is also held in the order's DJDPayInfoList.
                        if (order.PayList != null)
                        {
                            foreach (TicketPayItem payItem in order.PayList)
                            {
                                if (payItem.PayType == 16)
                                {
                                    continue;
                                }
                                if (payItem.PayType == 7571 && payItem.DJDPayInfoList != null && payItem.DJDPayInfoList.Count > 0)
                                {
                                    foreach (TicketPayItem djdPayItem in payItem.DJDPayInfoList)
                                    {
                                        bool exists = false;
                                        foreach (TicketPayItem discountPayItem in discountPayList)
                                        {
                                            if (discountPayItem.PayCode == djdPayItem.PayCode)
                                            {
                                                exists = true;
                                                discountPayItem.PayAmount += djdPayItem.PayAmount;
                                                discountPayItem.OverflowAmount += djdPayItem.OverflowAmount;
                                            }
                                        }
                                        if (!exists)
                                        {
                                            discountPayList.Add(djdPayItem);
                                        }
                                    }
                                }
                                else
                                {
                                    discountPayList.Add(payItem);
                                }
                            }
                        }
                        // Presale orders pass "1" as the refund flag to ProcessDiscount; all
                        // others pass "0".
                        string isRefund = "0";
                        if (order.OrderFunction == (int)OrderFunction.Presale)
                        {
                            isRefund = "1";
                        }
                        List<CXYSD_JZRQItem> jzrqList = null;
                        List<CXYSDExtInfo> extInfoList = null;
                        bool discountFlag = false;
                        List<GoodBuyInfo> goodBuyList = null;
                        List<CxReqGoodGift> goodGiftList = null;
                        string discountMsg = null;
                        // The call works on the order's goods, the assembled payment list, the
                        // member and the desk's ztcxms setting.
                        PlatformDiscountProc.ProcessDiscount(Int32.Parse(order.StoreCode), order.OrderNo, isRefund, order.GoodsList, discountPayList, order.Vip, vellavan.ztcxms, ref jzrqList, ref extInfoList, ref discountFlag, ref goodBuyList, ref goodGiftList, ref discountMsg, order.TourGuideCard_CXDDH, 1, "", true);
                    }
                }
                else
                {
                    string nocrm = ConfigurationManager.AppSettings["NOCRM"];
                    // The CRM branch runs unless NOCRM is Y or the order is a NOCRMSale order.
                    if ((string.IsNullOrEmpty(nocrm) || nocrm.ToUpper() != "Y") && order.OrderFunction != (int)OrderFunction.NOCRMSale)
                    {
                        if (order.PayList != null)
                        {
                            // A ToList snapshot is enumerated because sub-payments are appended to
                            // order.PayList inside the loop. Adding to the live list while
                            // enumerating it would throw InvalidOperationException.
                            foreach (TicketPayItem payItem in order.PayList.ToList())
                            {
                                if (payItem.PayType == 7571 && payItem.DJDPayInfoList != null && payItem.DJDPayInfoList.Count > 0)
                                {
                                    // Unlike the platform path, the parent type 7571 line stays in
                                    // the list. Its sub-payments either add into an order line
                                    // with the same PayCode or are appended, so they are saved
                                    // later.
                                    foreach (TicketPayItem djdPayItem in payItem.DJDPayInfoList)
                                    {
                                        bool exists = false;
                                        foreach (TicketPayItem orderPayItem in order.PayList)
                                        {
                                            if (orderPayItem.PayCode == djdPayItem.PayCode)
                                            {
                                                exists = true;
                                                orderPayItem.PayAmount += djdPayItem.PayAmount;
                                                orderPayItem.OverflowAmount += djdPayItem.OverflowAmount;
                                            }
                                        }
                                        if (!exists)
                                        {
                                            order.PayList.Add(djdPayItem);
                                        }
                                    }
                                }
                            }
                        }
                        // A non-null msgInfo after the CRM call counts as failure and ends the
                        // method.
                        OrderCRM.ProcessMbJzByCRM(order, out mbjzAmount, out msgInfo, null);
                        if (msgInfo != null)
                        {
                            return false;
                        }
                    }
                }
            }

            //满抵优惠作为收款方式
            if (order.TotalDecPreferential != 0)
            {
                // If the lookup with -1 and true returns null, no payment method is configured for
                // the preferential amount and the call fails.
                TicketPayItem decPayItem = SkfsProc.GetSKFSInfo(Int32.Parse(order.StoreCode), -1, true, out msgInfo);
                if (decPayItem == null)
                {
                    msgInfo = ErrorMsg.E2001("没用设置满抵的收款方式！");
                    return false;
                }
                decPayItem.PayAmount = order.TotalDecPreferential;
                decPayItem.OverflowAmount = 0;
                // The N format gives 32 hex digits with no hyphens.
                decPayItem.PayGuid = Guid.NewGuid().ToString("N");
                order.PayList.Add(decPayItem);
            }

            if (order.Jylx != 1)
            {
                // ProcSL runs on all orders except refunds, before the amounts below are summed.
                ProcSL(order);
            }

            foreach (TicketPayItem payItem in order.PayList)
            {
                // All amounts are made non-negative so that the sums work for sales and refunds
                // alike; the sign is restored at save time when SaleMoney is negative.
                payItem.PayAmount = Math.Abs(payItem.PayAmount);
                payItem.OverflowAmount = Math.Abs(payItem.OverflowAmount);

                // Lines with ChangeType 0 add PayAmount to zlje, lines with ChangeType 2 add
                // OverflowAmount to zkje, and other change types count in neither.
                if (payItem.ChangeType == 0)
                {
                    payItem.PayAmount = Math.Abs(payItem.PayAmount);
                    payItem.OverflowAmount = Math.Abs(payItem.OverflowAmount);
                    zlje = zlje + payItem.PayAmount;
                }

                if (payItem.ChangeType == 2)
                {
                    payItem.PayAmount = Math.Abs(payItem.PayAmount);
                    payItem.OverflowAmount = Math.Abs(payItem.OverflowAmount);
                    zkje = zkje + payItem.OverflowAmount;
                }
            }

            //计算应收金额
            int yingshou = order.SaleMoney;
            if (yingshou < 0)
            {
                yingshou = Math.Abs(order.SaleMoney);
            }

            xsje_zkqje = order.TotalSKJE;
            // Example: yingshou 10000, TotalSKJE 10500, zkje 0 and zlje 300 give xsje 500 and yhje
            // 200, which is written through SetZLYYJE(order, 200, 0). With zlje 600, yhje would be
            // -100 and is clamped to 0.
            xsje = xsje_zkqje + zkje - yingshou;

            yhje = xsje - zlje;

            if (yhje > 0)
            {
                // When the write fails, the amount is reset with 0 before the error is returned.
                if (!SetZLYYJE(order, yhje, 0))
                {
                    //不成功，则还原
                    SetZLYYJE(order, 0, 0);
                    msgInfo = ErrorMsg.E2001("不能多收！");
                    return false;
                }
            }
            else
            {
                yhje = 0;
            }

            //找零金额
            payChangeAmount = order.TotalSKJE - yingshou;

            // Example: TotalSKJE 10500 against yingshou 10000 gives a change of 500, written with
            // mode 1. A zero or negative difference skips this and is still stored as ChangeMoney
            // below.
            if (payChangeAmount > 0)
            {
                //找零处理
                if (!SetZLYYJE(order, payChangeAmount, 1))
                {
                    //不成功，则还原
                    SetZLYYJE(order, 0, 1);
                    msgInfo = ErrorMsg.E2001("不能多收！");
                    return false;
                }
            }

            order.ChangeMoney = payChangeAmount;
            // The 10000 limit matches the 100-yuan message, which shows that amounts are held as
            // integers in hundredths.
            if (order.ChangeMoney >= 10000)
            {
                msgInfo = ErrorMsg.E2001("找零金额大于等于100元！");
                return false;
            }

            //收款不能大于应收
            if (Math.Abs(order.TotalSKJE) > Math.Abs(order.SaleMoney))
            {
                msgInfo = ErrorMsg.E2001("付款金额大于剩余应付金额！");
                return false;
            }

            try
            {
                //事务开始
                DbHelper.BeginTransaction(db);

                // The stored sub-entry rows and payment rows are deleted first, so the save below
                // rebuilds the payments from order.PayList.
                OrderDB.DeleteORDER_PAY_DJD(db, paramInfo.orderNo, out msgInfo);
                //清除收款方式
                PayItem skfsitem = new PayItem();
                OrderDB.DeleteORDER_PAY(db, paramInfo.orderNo, skfsitem, out msgInfo);

                //重新计算订单总额
                if (order.OrderFunction != 1)
                {
                    // Example: TotalMoney 12000, TotalDiscount 2000 and TotalTaxMoney 500 give a
                    // SaleMoney of 10500, recomputed for every OrderFunction except 1.
                    order.SaleMoney = order.TotalMoney - order.TotalDiscount + order.TotalTaxMoney;
                }

                ok = OrderDB.UpdataOrder_XSJE_ZKJE_YHJE_ZLJE(order, out msgInfo, db);

                if (ok == true && !paramInfo.clearPay)
                {
                    if (order.PayList != null)
                    {
                        foreach (TicketPayItem payItem in order.PayList)
                        {
                            if (payItem.PayAmount == 0)
                            {
                                continue;
                            }

                            // Example: for a refund with SaleMoney -5000, a line of 5000 is saved
                            // as -5000, along with its overflow and original amounts.
                            if (order.SaleMoney < 0)
                            {
                                payItem.PayAmount = -Math.Abs(payItem.PayAmount);
                                payItem.OverflowAmount = -Math.Abs(payItem.OverflowAmount);
                                payItem.PayAmount_original = -Math.Abs(payItem.PayAmount_original);
                            }

                            ok = OrderDB.SaveORDER_PAY(db, paramInfo.orderNo, paramInfo.sktno, payItem, order.Jlbh, out msgInfo);
                            if (!ok)
                            {
                                // Breaking leaves ok false, so the status change is skipped and
                                // the transaction is rolled back below.
                                break;
                            }

                            if (ok)
                            {
                                if (payItem.djdInfoList != null && payItem.djdInfoList.Count > 0)
                                {
                                    foreach (var item in payItem.djdInfoList)
                                    {
                                        ok = OrderDB.SaveORDER_PAY_DJD(db, paramInfo.orderNo, paramInfo.storeCode, paramInfo.sktno, item.djdh, order.Jlbh, payItem.PayCode.ToString(), out msgInfo);
                                        if (ok == false)
                                        {
                                            // A failed sub-entry save rolls back at once and
                                            // returns false, with msgInfo set by that save.
                                            DbHelper.RollBackTransaction(db);
                                            return false;
                                        }
                                    }
                                }
                            }

                        }
                    }
                }

                //更改订单状态
                if (ok == true)
                {
                    // The order moves to PAY, or back to PREPARE when the payments were cleared.
                    OrderStatus skd = OrderStatus.PAY;
                    if (paramInfo.clearPay)
                    {
                        skd = OrderStatus.PREPARE;
                    }
                    ok = OrderDB.ChangeOrderStatus(db, Int32.Parse(paramInfo.storeCode), paramInfo.orderNo, skd, out msgInfo);
                }

                if (ok == true)
                {
                    //事务提交
                    DbHelper.CommitTransaction(db);

                }
                else
                {
                    //事务回滚
                    DbHelper.RollBackTransaction(db);
                    return false;
                }
            }
            catch (Exception e)
            {
                //事务回滚
                DbHelper.RollBackTransaction(db);
                msgInfo = ErrorMsg.E1002("收款方式处理", paramInfo.orderNo, e, "");
                LogHelper.Error("收款方式处理异常！" + paramInfo.orderNo, e);
                return false;
            }

            //先算出应付金额
            int amountPayable = OrderDB.GetOrderAmountPayable(Int32.Parse(paramInfo.storeCode), paramInfo.orderNo);

            // The response totals use the SaleMoney recomputed inside the transaction and the
            // change computed above.
            addPayRes.amountPayable = CommonUtils.MoneyToString(amountPayable);
            addPayRes.changeAmount = CommonUtils.MoneyToString(order.ChangeMoney);
            addPayRes.totalAmount = CommonUtils.MoneyToString(order.SaleMoney);
            addPayRes.totalDiscount = CommonUtils.MoneyToString(order.TotalDiscount);

            //再取订单商品信息
            foreach (CommonService.PubData.Goods goodsItem in order.GoodsList)
            {
                // Each goods line is mapped into the response through GoodsAssign, in the order's
                // goods order.
                R_OrderGoods orderGoods = OrderCommProc.GoodsAssign(goodsItem);
                addPayRes.goodsList.Add(orderGoods);
            }
            addPayRes.decMoney = CommonUtils.MoneyToString(order.TotalDecDiscount);

            addPayRes.decPreferentialMoney = CommonUtils.MoneyToString(order.TotalDecPreferential);

            return true;
        }
    }
}
