/*
 * Records the payments tendered against an existing order and answers order queries. OrderAddPay
 * loads the order, its register configuration, goods and stored payments. It rejects orders that
 * are timed out, in a barred status, already collected or already in a refund, and then merges the
 * request's payment list into the stored one. From that list it may run platform discount or CRM
 * processing, add a full-reduction payment, and let SetZLYYJE spread any surplus into overflow and
 * change amounts. It then rewrites the payment rows and order totals in one transaction and builds
 * the response; GetUpToCRMPayList expands voucher payments for the CRM step, and OrderQuery finds
 * orders by member card, by filters or by order number.
 */
using System;
using System.Collections.Generic;
using CommonService.PubData;
using static CommonService.Utils.Common.ConfigData;
using CommonService.Utils.Db;
using DataProvider;
using OrderService.Data;
using static OrderService.Data.OrderCommReqAndRes;
using OrderService.Order.OBRANOR;
using BaseService.Common;
using CrmService.Query;
using CommonService.CrmData;
using PromotionService.Data;
using CommonService.Utils.Common;
using OrderService.Proc;
using System.Configuration;
using PlatformService.Data;
using PromotionService.Proc;

namespace OrderService.Order
{
    public partial class OrderProc
    {

        /// <summary>
        /// Returns true only after the transaction commits. On failure it returns false, with
        /// msgInfo either built here or left as the failing call set it. addPayRes is created up
        /// front so callers always get an object, but it is filled only on success. storeCode is
        /// parsed with int.Parse on each lookup, so a non-numeric code throws before the try block
        /// is reached.
        /// </summary>
        public static bool OrderAddPay(string SMG_hyid, P_OrderAddPay paramInfo, out R_OrderAddPay addPayRes, out MsgInfo msgInfo)
        {
            bool isok = false;
            msgInfo = null;
            addPayRes = new R_OrderAddPay();
             
            #region 获取订单信息
            // ticketInfo is the working copy for the whole method: payments, totals and SaleMoney
            // are changed on it and written back in the transaction.
            var ticketInfo = OrderDB.GetOrderInfo(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
            if (ticketInfo == null)
            {
                return false;
            }

            VELLAVAN vellavan;
            // The register record (vellavan) decides the timeout rule, the goods source, the
            // discount mode and the CRM channel used later.
            BaseService.Common.VELLAVANProc.GetVELLAVANInfo(ticketInfo.VellavanNo, ticketInfo.StoreCode, out vellavan, out msgInfo);
            if (vellavan == null)
            {
                msgInfo = ErrorMsg.E2001("没有查到款台配置");
                return false;
            }


            // Only registers with permit_freetax 1 enforce the time limit. When more than 15
            // minutes have passed since TJSJ, the order's inventory lock is cancelled through
            // OrderCommProc before the call fails.
            if (vellavan.permit_freetax == 1)
            {
                if ((DateTime.Now - ticketInfo.TJSJ).TotalMinutes > 15)
                {

                    OrderCommProc.DoCancelOrderInventoryLock(ticketInfo, out msgInfo);
                    msgInfo = ErrorMsg.E2001("", "此订单支付超时！请重新交易！", "");
                    return false;
                }
            }

            // Statuses 0, 1, 4 and 6 take no payment.
            if (!(ticketInfo.Status != 1 && ticketInfo.Status != 0 && ticketInfo.Status != 4) || ticketInfo.Status == 6)
            {
                msgInfo = ErrorMsg.E2001("此订单状态，不允许此操作！");
                return false;
            }
            #endregion

            #region 收单前先检查代收单是否已经收单
            List<OriginalOrderList> originalOrderList = null;
            // For a Receive order, each original order it collects is checked, and any one already
            // at status 6 blocks the whole payment. A null list from GetReceiveOrderList skips the
            // check.
            if (ticketInfo.OrderFunction == (int)OrderFunction.Receive)
            {
                originalOrderList = OrderDB.GetReceiveOrderList(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo, -1);
                if (originalOrderList != null)
                {
                    foreach (var o in originalOrderList)
                    {
                        int flag;
                        // The flag found here is passed into GetOrderInfoBase; if no flag is
                        // found, the payment fails.
                        if (!OrderDB.GetOrderFlag(o.storeCode, o.originalOrderNo, "", "", "", out flag))
                        {
                            msgInfo = ErrorMsg.E2001("订单没有找到");
                            return false;
                        }
                        TicketInfo aaTicketInfo = OrderDB.GetOrderInfoBase(int.Parse(o.storeCode), o.originalOrderNo, "", out msgInfo, "2", flag);
                        if (aaTicketInfo == null)
                        {
                            return false;
                        }
                        if (aaTicketInfo.Status == 6)// 已经收单
                        {
                            msgInfo = ErrorMsg.E2001("订单(" + o.originalOrderNo + ")已经收单，不允许再次收单！");
                            return false;
                        }
                    }
                }
            }
            #endregion

            // 商品明细
            if (vellavan.projectCode == ProjectCode.OBRANOR.ToString())
            {
                // OBRANOR registers read goods through their own data class, and every other
                // project uses OrderDB. In both cases an empty or null list stops the payment.
                ticketInfo.GoodsList = OrderDB_OBRANOR.GetOrderGoodsList(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
            }
            else
            {
                ticketInfo.GoodsList = OrderDB.GetOrderGoodsList(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
            }
            if (ticketInfo.GoodsList == null || ticketInfo.GoodsList.Count <= 0)
            {
                msgInfo = ErrorMsg.E2001("订单无商品");
                return false;
            }

            #region 退货则检查此订单是否已经在退货单中
            // Orders with Jylx 1 must pass CheckOrderRefund, and a false result rejects the
            // payment. The same Jylx value later skips ProcSL.
            if (ticketInfo.Jylx == 1)
            {
                if (!OrderDB.CheckOrderRefund(int.Parse(ticketInfo.StoreCode), ticketInfo.VellavanNo, ticketInfo.OrderNo, ticketInfo.OldOrderNo))
                {
                    msgInfo = ErrorMsg.E2001("此订单已经再退货中，不允许此操作！");
                    return false;
                }
            }
            #endregion

            // 收款列表
            ticketInfo.PayList = OrderDB.GetOrderPayList(int.Parse(paramInfo.storeCode), paramInfo.orderNo, paramInfo.sktno, out msgInfo);

            // All sums are int values as returned by CommonUtils.StringToMoney. change totals
            // change-type payments, reciveshanyu totals overflow on overflow-type payments, and
            // leave and amountshouldreceive are the surpluses handed to SetZLYYJE.
            int aamount_should = 0;

            int amount_receives = 0;
            int change = 0;
            int reciveshanyu = 0;
            int leave = 0;
            int amountshouldreceive = 0;
            int overflowAmount = 0;

            // changestatus turns false when the incoming payments repeat stored amounts (see the
            // amtCount test), and it then suppresses the CRM and discount step.
            bool changestatus = true;
            // The provider is obtained here but used only inside the transaction near the end.
            IDataProvider provider = DbHelper.PosProvider();

            #region 收款方式处理
            // A missing stored list and a missing request list are both replaced by empty lists,
            // so the merge loops below never meet null.
            if (ticketInfo.PayList == null || !(ticketInfo.PayList.Count > 0))
            {
                ticketInfo.PayList = new List<TicketPayItem>();
            }

            if (paramInfo.payList == null)
            {
                paramInfo.payList = new List<PayItem>();
            }

            // 清除付款
            if (paramInfo.clearPay)
            {
                // clearPay empties both lists. Nothing is merged, only a full-reduction payment
                // may be added, no payment rows are saved, and the order goes back to PREPARE.
                ticketInfo.PayList.Clear();
                paramInfo.payList.Clear();
            }

            // 移除节能补贴付款
            for (int i = ticketInfo.PayList.Count - 1; i >= 0; i--)
            {
                // Walking backwards keeps indexes valid while removing. Entries of type 节能补贴 are
                // dropped from the stored list, so they are not written back when the rows are
                // rewritten unless the request supplies them again.
                if (ticketInfo.PayList[i].PayType == (int)BaseService.Data.SkfsLx.节能补贴)
                {
                    overflowAmount = ticketInfo.PayList[i].PayCode;
                    ticketInfo.PayList.Remove(ticketInfo.PayList[i]);
                }
            }
            

            // Each incoming item is matched to stored items by PayCode, compared as strings. A
            // match overwrites the stored amount and original amount, zeroes its overflow and
            // change so SetZLYYJE can recompute them, and appends the incoming voucher entries. No
            // match adds a new item built from the register's payment-method configuration.
            foreach (var item0 in paramInfo.payList)
            {
                int amtCount = 0;
                bool IsAdd = false;
                foreach (var item2 in ticketInfo.PayList)
                {
                    if (item2.PayCode.ToString() == item0.payCode)
                    {
                        // amtCount counts stored items with this code whose amount already equals
                        // the incoming amount.
                        if (item2.PayAmount == CommonUtils.StringToMoney(item0.payAmount))
                        {
                            amtCount++;
                        }

                        item2.PayAmount = CommonUtils.StringToMoney(item0.payAmount);
                        item2.PayAmount_original = CommonUtils.StringToMoney(item0.payAmount_original);
                        item2.OverflowAmount = 0;
                        item2.ChangeAmount = 0;

                        IsAdd = true;


                        // 电子券
                        if (item0.djdInfoList != null && item0.djdInfoList.Count > 0)
                        {
                            foreach (var item in item0.djdInfoList)
                            {
                                DJDInfo1 dJDInfo1 = new DJDInfo1()
                                {
                                    djdh = item.djdh,
                                    payAmount = item.payAmount
                                };
                                item2.djdInfoList.Add(dJDInfo1);
                            }
                        }
                    }
                    else if (item2.DJDPayInfoList != null)
                    {
                        // For stored items that do not match this incoming code, each voucher in
                        // DJDPayInfoList whose DJDH is missing from djdInfoList is copied into it.
                        // The voucher rows saved later therefore also cover vouchers known only
                        // from DJDPayInfoList. This runs once per incoming item, but the DJDH
                        // check keeps repeats out.
                        foreach (var item in item2.DJDPayInfoList)
                        {
                            bool djdhListed = false;
                            foreach (var k in item2.djdInfoList)
                            {
                                if (k.djdh == item.DJDH)
                                {
                                    djdhListed = true;
                                }
                            }
                            if (!djdhListed)
                            {
                                DJDInfo1 dJDInfo1 = new DJDInfo1()
                                {
                                    djdh = item.DJDH,
                                    payAmount = CommonUtils.MoneyToString(item.PayAmount)
                                };
                                item2.djdInfoList.Add(dJDInfo1);
                            }
                        }
                    }

                }
                // amtCount restarts at zero for every incoming item, so this compares one item's
                // matches with the size of the whole request. For example, a one-item request
                // whose amount equals the stored amount for that code gives 1 == 1 and clears
                // changestatus. A two-item request with one match each never does. Once false,
                // changestatus stays false.
                if (paramInfo.payList != null && paramInfo.payList.Count > 0 && amtCount == paramInfo.payList.Count)
                {
                    changestatus = false;

                }


                
                //判断新支付方式是否已经在原支付方式列表中
                if (!IsAdd)
                {
                    // The new item comes from the payment-method configuration for this store. An
                    // unknown code fails the whole call before anything is written.
                    TicketPayItem ticketPayItem = SkfsProc.GetSKFSInfo(int.Parse(ticketInfo.StoreCode), int.Parse(item0.payCode), false, out msgInfo);
                    if (ticketPayItem == null)
                    {
                        msgInfo = ErrorMsg.E2001("本款台无（" + item0.payCode + "）该收款方式！");
                        return false;
                    }

                    ticketPayItem.PayAmount = CommonUtils.StringToMoney(item0.payAmount);
                    // Unlike a matched item, a new item takes its overflow from the request;
                    // SetZLYYJE may replace it later.
                    ticketPayItem.OverflowAmount = CommonUtils.StringToMoney(item0.overflowAmount);
                    ticketPayItem.PayAmount_original = CommonUtils.StringToMoney(item0.payAmount_original);
                    ticketPayItem.PayGuid = item0.payguid;

                    // 电子券
                    if (item0.djdInfoList != null && item0.djdInfoList.Count > 0)
                    {
                        ticketPayItem.djdInfoList = new List<DJDInfo1>();
                        foreach (var item in item0.djdInfoList)
                        {
                            DJDInfo1 dJDInfo1 = new DJDInfo1()
                            {
                                djdh = item.djdh,
                                payAmount = item.payAmount
                            };
                            ticketPayItem.djdInfoList.Add(dJDInfo1);
                        }
                    }

                    ticketInfo.PayList.Add(ticketPayItem);
                }
            }
            #endregion

            // 移除0付款
            for (int i = ticketInfo.PayList.Count - 1; i >= 0; i--)
            {
                // Zero amounts are dropped after the merge, so sending 0 for a code removes that
                // payment.
                if (ticketInfo.PayList[i].PayAmount == 0)
                {
                    ticketInfo.PayList.Remove(ticketInfo.PayList[i]);
                }
            }

            double payAmount = 0;
            // key gates the CRM step. It turns false for BWY project registers whose order has
            // Parm1 "1", for OrderFunction 1, for orders with an OldOrderNo, and when SaleMoney is
            // not positive.
            bool key = true;
            if (BaseService.Common.VELLAVANProc.GetProjectCode(ticketInfo.VellavanNo, "105") == ProjectCode.BWY.ToString() && ticketInfo.Parm1 == "1")
            {
                key = false;
            }

            if (ticketInfo.OrderFunction == 1 || !string.IsNullOrEmpty(ticketInfo.OldOrderNo) || !(ticketInfo.SaleMoney > 0))
            {
                key = false;
            }
            #region 如果是零售，则通知CRM积分

            // The CRM step runs only for OrderFunction 0 or 6, or 8 without an OldOrderNo, and
            // only with positive SaleMoney, changestatus still true and key true.
            if ((ticketInfo.OrderFunction == 0 || ticketInfo.OrderFunction == 6 || (ticketInfo.OrderFunction == 8 && string.IsNullOrEmpty(ticketInfo.OldOrderNo)))
                && ticketInfo.SaleMoney > 0 && changestatus
                && key)
            {
                #region 从CRM获取积分
                var ccrg = ConfigurationManager.AppSettings["CRMMBJZ"];
                // CRMMBJZ set to anything other than Y selects platform discount matching, which
                // runs only when ZTCX is Y. An empty CRMMBJZ or Y selects the CRM route in the
                // else branch.
                if (!string.IsNullOrEmpty(ccrg) && ccrg.ToUpper() != "Y")
                {
                    var ZTCX = ConfigurationManager.AppSettings["ZTCX"];
                    if (!string.IsNullOrEmpty(ZTCX) && ZTCX.ToUpper() == "Y")
                    {
                        // The member is reloaded from the order before discounts are matched.
                        ticketInfo.Vip = OrderDB.GetOrderMember(int.Parse(paramInfo.storeCode), paramInfo.orderNo);

                        // Discount matching gets its own list. It holds Clone() results of the
                        // ordinary payments, skipping 节能补贴 and 电子券 items, followed by each
                        // voucher's DJDPayInfoList entries. Those entries' amounts and overflow
                        // are added onto an entry with the same PayCode, or appended when none
                        // exists.
                        List<TicketPayItem> ticketPayItems = new List<TicketPayItem>();
                        if (ticketInfo.PayList != null)
                        {
                            foreach (var item in ticketInfo.PayList)
                            {
                                if (item.PayType == (int)BaseService.Data.SkfsLx.节能补贴)
                                {
                                    continue;
                                }
                                if (item.PayType == (int)BaseService.Data.SkfsLx.电子券)
                                {
                                    continue;
                                }
                                TicketPayItem t = (TicketPayItem)item.Clone();
                                ticketPayItems.Add(t);
                            }
                            foreach (var item in ticketInfo.PayList)
                            {
                                if (item.PayType == (int)BaseService.Data.SkfsLx.节能补贴)
                                {
                                    continue;
                                }
                                if (item.PayType == (int)BaseService.Data.SkfsLx.电子券 && item.DJDPayInfoList != null && item.DJDPayInfoList.Count > 0)
                                {
                                    foreach (var item2 in item.DJDPayInfoList)
                                    {
                                        bool merged = false;
                                        foreach (var tt in ticketPayItems)
                                        {
                                            if (tt.PayCode == item2.PayCode)
                                            {
                                                merged = true;
                                                tt.PayAmount += item2.PayAmount;
                                                tt.OverflowAmount += item2.OverflowAmount;
                                            }
                                        }

                                        if (!merged)
                                        {
                                            ticketPayItems.Add(item2);
                                        }
                                    }
                                }
                            }

                        }
                        // isLs is "1" only for Presale orders.
                        string isLs = "0";
                        if (ticketInfo.OrderFunction == (int)OrderFunction.Presale)
                        {
                            isLs = "1";
                        }

                        List<PlatformService.Data.PlatformDiscountData.CXYSD_JZRQItem> cXYSDInfo_J = null;
                        List<PlatformService.Data.PlatformDiscountData.CXYSDExtInfo> cXYSDExtInfos = null;
                        bool QBTMZKConflictFlag = false;
                        List<PlatformService.Data.PlatformDiscountData.GoodBuyInfo> dagitem = null;
                        List<PlatformService.Data.PlatformDiscountData.CxReqGoodGift> cgItemList = null;
                        string cxghs = null;
                        //匹配优惠
                        PlatformDiscountProc.ProcessDiscount(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, isLs, ticketInfo.GoodsList, ticketPayItems, ticketInfo.Vip, vellavan.ztcxms,
                             ref cXYSDInfo_J, ref cXYSDExtInfos, ref QBTMZKConflictFlag, ref dagitem, ref cgItemList, ref cxghs, 
                             ticketInfo.TourGuideCard_CXDDH, 1);
                    }
                }
                else
                {
                    // The CRM route runs only for crmChannel 0, after CheckCrmOnline sets
                    // CrmOnline. It is skipped when NOCRM is Y, for NOCRMSale orders and when
                    // CrmOnline is 1.
                    if (vellavan.crmChannel == 0)
                    {
                        OrderCommProc.CheckCrmOnline(ticketInfo, out msgInfo);
                        var nocrm = ConfigurationManager.AppSettings["NOCRM"];
                        if ((string.IsNullOrEmpty(nocrm) || nocrm.ToUpper() != "Y") && ticketInfo.OrderFunction != (int)OrderFunction.NOCRMSale && ticketInfo.CrmOnline != 1)
                        {
                            List<TicketPayItem> lstPay = null;
                            if (ticketInfo.PayList != null)
                            {
                                // Voucher payments are first expanded by GetUpToCRMPayList, then
                                // rows with the same PayCode are summed into one. For example, two
                                // rows of code 5 worth 300 and 200 become one row of 500, with
                                // their overflow and original amounts added as well.
                                List<TicketPayItem> ts = GetUpToCRMPayList(int.Parse(ticketInfo.StoreCode), ticketInfo.PayList, ticketInfo.VellavanNo, out msgInfo);
                                lstPay = new List<TicketPayItem>();
                                foreach (var item in ts)
                                {
                                    bool merged = false;
                                    foreach (var tt in lstPay)
                                    {
                                        if (tt.PayCode == item.PayCode)
                                        {
                                            merged = true;
                                            tt.PayAmount += item.PayAmount;
                                            tt.OverflowAmount += item.OverflowAmount;
                                            tt.PayAmount_original += item.PayAmount_original;
                                        }
                                    }

                                    if (!merged)
                                    {
                                        lstPay.Add(item);
                                    }
                                }

                            }
                            // Any msgInfo from ProcessMbJzByCRM aborts the payment before anything
                            // is written.
                            OrderCRM.ProcessMbJzByCRM(ticketInfo, out payAmount, out msgInfo, lstPay);
                            if (msgInfo != null)
                            {
                                return false;
                            }
                        }
                    }
                }
                #endregion

            }
            #endregion
            #region 发送满抵支付方式

            // A nonzero TotalDecPreferential is paid by the configuration entry looked up with
            // code -1 and flag true. It is added after the merge and the zero removal, so it is
            // not dropped, and it gets a fresh GUID on each call.
            if (ticketInfo.TotalDecPreferential != 0)
            {
                TicketPayItem ticketPayItem = SkfsProc.GetSKFSInfo(int.Parse(ticketInfo.StoreCode), -1, true, out msgInfo);
                if (ticketPayItem == null)
                {
                    msgInfo = ErrorMsg.E2001("没用设置满抵的收款方式！");
                    return false;
                }

                ticketPayItem.PayAmount = ticketInfo.TotalDecPreferential;
                ticketPayItem.OverflowAmount = 0;
                ticketPayItem.PayGuid = Guid.NewGuid().ToString("N");

                ticketInfo.PayList.Add(ticketPayItem);
            }
            #endregion
            #region 打折-算
            //打折
            if (ticketInfo.Jylx != 1)
            {
                // ProcSL runs for every order except those with Jylx 1.
                ProcSL(ticketInfo);
            }

            #endregion

            #region 汇总计算
            // 累加
            foreach (var item0 in ticketInfo.PayList)
            {
                // Amounts are made positive here; orders with negative SaleMoney get their sign
                // back only when the rows are saved.
                item0.PayAmount = Math.Abs(item0.PayAmount);
                item0.OverflowAmount = Math.Abs(item0.OverflowAmount);
                // change sums PayAmount of change-type items, and reciveshanyu sums OverflowAmount
                // of overflow-type items; other types count in neither.
                if (item0.ChangeType == (int)PLATFORM.GOODDATA.找零收款类型.找零)
                {
                    change = change + item0.PayAmount;
                }

                if (item0.ChangeType == (int)PLATFORM.GOODDATA.找零收款类型.溢余)
                {
                    reciveshanyu = reciveshanyu + item0.OverflowAmount;
                }
            }

            aamount_should = ticketInfo.SaleMoney;
            if (aamount_should < 0)
            {
                aamount_should = Math.Abs(aamount_should);
            }

            // Worked example: assume TotalSKJE reads 1200, SaleMoney is 1000, and there is one
            // change-type item of 1200 and no overflow. Then amount_receives = 1200 + 0 - 1000 =
            // 200 and leave = 200 - 1200 = -1000, so no overflow is set. amountshouldreceive =
            // 200, so that item gets ChangeAmount 200 and PayAmount 1000, and ChangeMoney becomes
            // 200.
            amount_receives = ticketInfo.TotalSKJE + reciveshanyu - aamount_should;

            leave = amount_receives - change;
            // A surplus larger than all change-type payments must be absorbed as overflow. If the
            // overflow-type items cannot hold it, their overflow is reset to zero and the call
            // fails.
            if (leave > 0)
            {
                if (!SetZLYYJE(ticketInfo, leave, 0))
                {
                    SetZLYYJE(ticketInfo, 0, 0);
                    msgInfo = ErrorMsg.E2001("不能多收！");
                    return false;
                }
            }
            else
            {
                leave = 0;
            }


            amountshouldreceive = ticketInfo.TotalSKJE - aamount_should;
            // The whole surplus is then split as change across change-type items. If they cannot
            // cover it, change is reset and the call fails.
            if (amountshouldreceive > 0)
            {
                if (!SetZLYYJE(ticketInfo, amountshouldreceive, 1))
                {
                    SetZLYYJE(ticketInfo, 0, 1);
                    msgInfo = ErrorMsg.E2001("不能多收！");
                    return false;
                }
            }
            else
            {
                amountshouldreceive = 0;
            }

            // 根据收款和补货总计获取找零

            ticketInfo.ChangeMoney = amountshouldreceive;

            // ChangeMoney must stay below 10000, and the total received may not exceed SaleMoney
            // in absolute value. Both checks run before the transaction, so a rejection leaves the
            // stored payment rows untouched.
            if (!(ticketInfo.ChangeMoney < 10000))
            {
                msgInfo = ErrorMsg.E2001("找零金额大于等于100元！");
                return false;
            }

            if (Math.Abs(ticketInfo.TotalSKJE) > Math.Abs(ticketInfo.SaleMoney))
            {
                msgInfo = ErrorMsg.E2001("付款金额大于剩余应付金额！");
                return false;
            }
            #endregion
            try
            {
                // All writes share this provider. Old voucher rows and payment rows are deleted,
                // order totals are updated, new rows are written and the status is changed, then
                // the work commits. Any failure rolls everything back, the deletes included.
                DbHelper.BeginTransaction(provider);
                // 清除原来的收款方式
                OrderDB.DeleteORDER_PAY_DJD(provider, paramInfo.orderNo, out msgInfo);
                PayItem payItem6 = new PayItem();
                OrderDB.DeleteORDER_PAY(provider, paramInfo.orderNo, payItem6, out msgInfo);

                if (ticketInfo.OrderFunction != 1)
                {
                    // For every order except OrderFunction 1, SaleMoney is recomputed from the
                    // goods totals before UpdataOrder writes it and before the sign test below.
                    ticketInfo.SaleMoney = ticketInfo.TotalMoney - ticketInfo.TotalDiscount
                        + ticketInfo.TotalTaxMoney;
                }

                isok = OrderDB.UpdataOrder_XSJE_ZKJE_YHJE_ZLJE(ticketInfo, out msgInfo, provider);

                // 保存收款方式
                if (isok && !paramInfo.clearPay && ticketInfo.PayList != null)
                {

                    // With clearPay nothing is saved here, so the order is left with no payment
                    // rows.
                    foreach (var item in ticketInfo.PayList)
                    {
                        if (item.PayAmount == 0)
                        {
                            continue;
                        }
                        if (ticketInfo.SaleMoney < 0)
                        {
                            // A negative SaleMoney makes all three amounts negative before saving;
                            // for example, PayAmount 500 is stored as -500.
                            item.PayAmount = -Math.Abs(item.PayAmount);
                            item.OverflowAmount = -Math.Abs(item.OverflowAmount);
                            item.PayAmount_original = -Math.Abs(item.PayAmount_original);
                        }

                        isok = OrderDB.SaveORDER_PAY(provider, paramInfo.orderNo, paramInfo.sktno, item, ticketInfo.Jlbh, out msgInfo);
                        // A failed payment row breaks out of the loop, and the rollback happens in
                        // the isok check below. A failed voucher row rolls back and returns at
                        // once.
                        if (!isok)
                        {
                            break;
                        }
                        if (isok)
                        {

                            // 保存电子券信息
                            if (item.djdInfoList != null && item.djdInfoList.Count > 0)
                            {
                                foreach (var djdItem in item.djdInfoList)
                                {
                                    isok = OrderDB.SaveORDER_PAY_DJD(provider, paramInfo.orderNo, paramInfo.storeCode, paramInfo.sktno, djdItem.djdh, ticketInfo.Jlbh, item.PayCode.ToString(), out msgInfo);
                                    if (!isok)
                                    {
                                        DbHelper.RollBackTransaction(provider);
                                        return false;
                                    }
                                }
                            }
                        }
                    }

                }

                if (isok)
                {
                    // clearPay sets the order back to PREPARE, otherwise it goes to PAY. A failed
                    // status change also rolls back.
                    OrderStatus orderStatus = OrderStatus.PAY;
                    if (paramInfo.clearPay)
                    {
                        orderStatus = OrderStatus.PREPARE;
                    }
                    isok = OrderDB.ChangeOrderStatus(provider, int.Parse(paramInfo.storeCode), paramInfo.orderNo, orderStatus, out msgInfo);
                }

                if (isok)
                {
                    DbHelper.CommitTransaction(provider);
                }
                else
                {
                    DbHelper.RollBackTransaction(provider);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // An exception anywhere in the transaction rolls it back, is logged with the order
                // number and is returned as E1002.
                DbHelper.RollBackTransaction(provider);
                msgInfo = ErrorMsg.E1002("收款方式处理", paramInfo.orderNo, ex);
                CommonService.LogHelper.Error("收款方式处理异常！" + paramInfo.orderNo, ex);
                return false;
            }


            #region 打折
            // The response is built only after the commit. amountPayable is read back from the
            // database, while the other figures come from the in-memory ticket.
            int amountPayable = OrderDB.GetOrderAmountPayable(int.Parse(paramInfo.storeCode), paramInfo.orderNo);
            addPayRes.amountPayable = CommonUtils.MoneyToString(amountPayable);

            addPayRes.changeAmount = CommonUtils.MoneyToString(ticketInfo.ChangeMoney);
            // totalAmount subtracts TotalDecPreferential, unlike the SaleMoney formula saved
            // above, so the two can differ by that amount.
            addPayRes.totalAmount = CommonUtils.MoneyToString(ticketInfo.TotalMoney - ticketInfo.TotalDiscount - ticketInfo.TotalDecPreferential + ticketInfo.TotalTaxMoney);
            addPayRes.totalDiscount = CommonUtils.MoneyToString(ticketInfo.TotalDiscount);

            foreach (var item in ticketInfo.GoodsList)
            {
                R_OrderGoods rOrderGoods = OrderCommProc.GoodsAssign(item);
                addPayRes.goodsList.Add(rOrderGoods);
            }

            addPayRes.decMoney = CommonUtils.MoneyToString(ticketInfo.TotalDecDiscount);
            addPayRes.decPreferentialMoney = CommonUtils.MoneyToString(ticketInfo.TotalDecPreferential);

            return true;
            #endregion
        }

        /// <summary>
        /// 处理一整单支付电子券的情况
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="PayList"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        private static List<TicketPayItem> GetUpToCRMPayList(int storeId, List<TicketPayItem> PayList, string sktno, out MsgInfo msgInfo)
        {
            msgInfo = null;
            // Builds the list sent to CRM. Each non-voucher item is added as a Clone() result. A
            // 电子券 item is replaced by the payment rows GetOrderPayList returns when each voucher
            // number in its djdInfoList is used as the order number, and the voucher item itself
            // is never added. A voucher item with no djdInfoList adds nothing, and msgInfo keeps
            // whatever the last lookup set.
            List<TicketPayItem> ticketPayItems = new List<TicketPayItem>();
            foreach (var item in PayList)
            {
                TicketPayItem tpi = (TicketPayItem)item.Clone();
                if (tpi.PayType == (int)BaseService.Data.SkfsLx.电子券)
                {
                    if (tpi.djdInfoList != null && tpi.djdInfoList.Count > 0 )
                    {
                        foreach (var di in tpi.djdInfoList)
                        {
                            List<TicketPayItem> list = OrderDB.GetOrderPayList(storeId, di.djdh, sktno, out msgInfo);
                            if (list != null)
                            {
                                ticketPayItems.AddRange(list);
                            }
                        }
                    }
                }
                else
                {
                    ticketPayItems.Add(tpi);
                }
            }

            return ticketPayItems;
        }

        // true 处理完成  false 没有找到相应的收款方式
        private static bool SetZLYYJE(TicketInfo ticketInfo, int value, int clfs)
        {
            // Spreads value over the payments in list order. clfs 0 uses overflow-type items and
            // OverflowAmount; clfs 1 uses change-type items and ChangeAmount. Each such item first
            // takes its previous share back into PayAmount, then gives up the smaller of PayAmount
            // and what remains of value. Example with value 300 and items of 200 and 500: the
            // first gives 200 and keeps 0, the second gives 100 and keeps 400, value ends at 0,
            // and the method returns true. Calling with value 0 only returns earlier shares to
            // PayAmount, which is how the caller undoes a failed split.
            bool key = false;
            try
            {
                foreach (var item in ticketInfo.PayList)
                {
                    if (clfs == 0)
                    {
                        if (item.ChangeType == (int)PLATFORM.GOODDATA.找零收款类型.溢余)
                        {
                            item.PayAmount += item.OverflowAmount;
                            item.OverflowAmount = 0;
                            if (item.PayAmount >= value)
                            {
                                item.OverflowAmount = value;
                            }
                            else
                            {
                                item.OverflowAmount = item.PayAmount;
                            }

                            value -= item.OverflowAmount;
                            item.PayAmount = item.PayAmount - item.OverflowAmount;

                            // Where Rate is 1, the original-currency amount follows the adjusted
                            // PayAmount; in clfs 0 this applies only to overflow-type items.
                            if (item.Rate == 1)
                            {
                                item.PayAmount_original = item.PayAmount;
                            }
                        }
                    }
                    else
                    if (clfs == 1)
                    {
                        if (item.ChangeType == (int)PLATFORM.GOODDATA.找零收款类型.找零)
                        {
                            item.PayAmount += item.ChangeAmount;
                            item.ChangeAmount = 0;
                            if (item.PayAmount >= value)
                            {
                                item.ChangeAmount = value;
                            }
                            else
                            {
                                item.ChangeAmount = item.PayAmount;
                            }
                            value -= item.ChangeAmount;
                            item.PayAmount = item.PayAmount - item.ChangeAmount;
                        }

                        // 如果汇率为1 则外币=人民币


                        if (item.Rate == 1)
                        {
                            // In clfs 1 this sync sits outside the change-type test, so every item
                            // with Rate 1 gets PayAmount_original set to PayAmount.
                            item.PayAmount_original = item.PayAmount;
                        }
                    }
                }

                // The result is true only when value is fully absorbed; leftover value means the
                // eligible items could not hold it.
                if (value == 0)
                {
                    key = true;
                }
            }
            catch (Exception ex)
            {
                // An exception is logged and reported as false, and any shares already moved stay
                // on the items.
                CommonService.LogHelper.Error("找零、溢余金额计算异常！", ex);
                return false;
            }
            return key;
        }

        /// <summary>
        /// 根据不同的搜索字段（单号、小票号）查询订单
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static List<TicketInfo> OrderQuery(P_QueryOrder paramInfo, out MsgInfo msgInfo)
        {
            // Returns null when the member lookup fails, when the order number has no flag, or
            // when the base list is null; otherwise it returns a list that may be empty.
            List<TicketInfo> ticketInfoList = null;
            msgInfo = null;

            // With queryType "1", the keyword is resolved through CRM as a member query and
            // replaced by the card's cardId before the order search.
            if (!string.IsNullOrEmpty(paramInfo.queryType) && !string.IsNullOrEmpty(paramInfo.queryKeyword) && paramInfo.queryType == "1")//会员卡号
            {

                if (string.IsNullOrEmpty(paramInfo.curVellavanNo))
                {
                    paramInfo.curVellavanNo = paramInfo.sktno;
                }

                QueryMemberInfoReq qMemberInfo = new QueryMemberInfoReq()
                {
                    condType = 1,
                    condValue = paramInfo.queryKeyword,
                    sktno = paramInfo.curVellavanNo,
                    storeCode = paramInfo.storeCode
                };

                // When the first terminal configuration value is "1", condType 3 is used instead
                // of 1.
                var configInfoList = BaseService.Common.ConfigProc.GetConfig(paramInfo.storeCode, out msgInfo, (long)BaseService.Data.ConfigId.终端配置.养老宝查询会员是否输入卡密码);
                if (configInfoList != null && configInfoList[0].value == "1")
                {
                    qMemberInfo.condType = 3;
                }
                // msgInfo is reset to a fresh object because GetVipCard takes it by ref.
                msgInfo = new MsgInfo();

                VipCard vipCard = null;
                if (!CrmQuery.GetVipCard(qMemberInfo, ref vipCard, ref msgInfo))
                {
                    msgInfo = ErrorMsg.E2001("会员查询失败");
                    return ticketInfoList;
                }

                paramInfo.queryKeyword = vipCard.cardId.ToString();
            }

            // Without an order number, the search uses paramInfo's filters. With notQueryDetail,
            // the base rows are returned as they are. Otherwise each row is reloaded by
            // GetOrderInfoAll with its own store and flag, and orders that fail to load are
            // skipped.
            if (string.IsNullOrEmpty(paramInfo.orderNo))
            {
                if (paramInfo.notQueryDetail)
                {
                    ticketInfoList = OrderDB.GetOrderBaseList(paramInfo, out msgInfo, paramInfo.notQueryDetail);
                }
                else
                {
                    List<TicketInfo> AA_ticketInfoList = OrderDB.GetOrderBaseList(paramInfo, out msgInfo, paramInfo.notQueryDetail);
                    if (AA_ticketInfoList != null)
                    {
                        ticketInfoList = new List<TicketInfo>();
                        foreach (var item in AA_ticketInfoList)
                        {
                            TicketInfo ticketInfo = OrderDB.GetOrderInfoAll(int.Parse(item.StoreCode), item.OrderNo, "", out msgInfo, paramInfo.status, item.Flag, paramInfo.notQueryDetail, false, paramInfo.shopType);
                            if (ticketInfo == null)
                            {
                                continue;
                            }
                            ticketInfoList.Add(ticketInfo);
                        }
                    }
                }
            }
            else
            {
                List<QueryData> queryDataList = new List<QueryData>();
                QueryData queryData = new QueryData()
                {
                    orderNo = paramInfo.orderNo
                };
                // With an order number, GetOrderFlag decides whether the order exists. Flag -1
                // ends the query with an error. Otherwise the single order is loaded with the
                // request's store code and true as the last argument, unlike the filter path,
                // which passes false and shopType.
                OrderDB.GetOrderFlag(paramInfo.storeCode, paramInfo.orderNo, paramInfo.jlbh, paramInfo.sktno, paramInfo.ddly, out queryData.flag);

                CommonService.LogHelper.Info("flag=" + queryData.flag);
                if (queryData.flag != -1)
                {
                    queryDataList.Add(queryData);
                }
                else
                {
                    msgInfo = ErrorMsg.E2001("没有查到!");
                    return ticketInfoList;
                }

                ticketInfoList = new List<TicketInfo>();
                foreach (var item in queryDataList)
                {
                    TicketInfo ticketInfo = OrderDB.GetOrderInfoAll(int.Parse(paramInfo.storeCode), item.orderNo, "", out msgInfo, paramInfo.status, item.flag, paramInfo.notQueryDetail, true);
                    if (ticketInfo == null)
                    {
                        continue;
                    }
                    ticketInfoList.Add(ticketInfo);
                }
            }

            return ticketInfoList;
        }

    }
}
