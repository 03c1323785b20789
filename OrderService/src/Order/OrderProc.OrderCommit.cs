/*
 * Commits a POS order. It loads the order and checks its status, payment totals, tax-free quota
 * and CRM card amounts, and it returns false with msgInfo set at the first check that fails. The
 * writes to the order, payment, inventory and downstream tables then run in one database
 * transaction on a single provider, and each step runs only while the previous ones succeeded. CRM
 * card payments saved before that transaction are kept in paymentConsumeRecordList, and the
 * finally block cancels them whenever isnotSavePaymentConsume is set. CRM prepare can end the
 * method early with true when the caller must first buy points or grant coupons. After the commit,
 * the CRM confirm, external posting, printing and tax-free bookkeeping run, and they do not change
 * the returned value.
 */
using System;
using System.Collections.Generic;
using CommonService.PubData;
using CommonService.Utils.Common;
using OrderService.Data;
using CommonService.Utils.Db;
using DataProvider;
using BaseService.Common;
using OrderService.Proc;
using CommonService.Pos_Interface;
using Newtonsoft.Json.Linq;
using OrderService.Print;
using BaseService.Table;
using System.Configuration;
using CommonService;
using PaymentService;
using CrmService.Data;

namespace OrderService.Order
{
    public partial class OrderProc
    {
        /// <summary>
        /// 完成订单
        /// </summary>
        /// <param name="paramInfo">入参</param>
        /// <param name="needVipToOfferCoupon">是否需要会员送券</param>
        /// <param name="msgInfo">信息</param>
        /// <returns></returns>
        public static bool OrderCommit(OrderCommReqAndRes.P_CommitOrder paramInfo, out bool needVipToOfferCoupon,out bool needBuyCent, out MsgInfo msgInfo, TicketInfo ticketInfo = null)
        {

            // Receive the result and message of the bank card save and of the payment cancels in
            // finally; the method never reads them back.
            R_Payment_Consume out_ret = null;
            MsgInfo out_msg = null;

            // Every out parameter is given a default first, so each early return below leaves all
            // three defined.
            msgInfo = null;
            needVipToOfferCoupon = false;
            needBuyCent = false;


            if (ticketInfo == null)
            {
                // A caller may pass an order it has already loaded; otherwise the order is read by
                // the numeric store code. A non-numeric storeCode makes int.Parse throw here,
                // outside the try block, so the exception reaches the caller.
                ticketInfo = OrderDB.GetOrderInfo(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo,"","",0);
            }
            if (ticketInfo == null)
            {
                msgInfo = ErrorMsg.E2001("订单完成", "未找到此订单！", "");
                return false;
            }
            // Only statuses 1, 2 and 3 pass, except that an order with SaleMoney 0 passes whatever
            // its status. For example, status 5 with SaleMoney 0 goes on, and status 5 with
            // SaleMoney 100 is rejected.
            if (ticketInfo.Status != 2 && ticketInfo.Status != 1 && ticketInfo.Status != 3 && ticketInfo.SaleMoney!=0)
            {
                msgInfo = ErrorMsg.E2001("此订单状态，不允许此操作！");
                return false;
            }

            //如果已经是完成状态直接返回
            if (ticketInfo.Status == 1)
            {
                // A repeated commit of a finished order reports success with no writes, and
                // needVipToOfferCoupon and needBuyCent stay false.
                return true;
            }

            // The "-1" default matters because both voucher member ids are later passed to
            // int.Parse for the CRM prepare and confirm calls, where an empty string would throw.
            if (string.IsNullOrEmpty(paramInfo.memberIdToGrantVoucher))
            {
                // An explicit "-100" from the caller is kept, and it later stops the coupon-offer
                // early return.
                paramInfo.memberIdToGrantVoucher = "-1";
            }

            if (string.IsNullOrEmpty(paramInfo.memberIdToReturnVoucher))
            {
                paramInfo.memberIdToReturnVoucher = "-1";
            }

            #region 验证收单订单是否都被收单了
            // Declared outside the region because the same list is used inside the transaction to
            // mark each original order RECEIVED and after the commit for the JD posting.
            List<OrderService.Data.OrderCommReqAndRes.OriginalOrderList> ReceiveOrderList = null;
            //针对收单的订单 验证此订单是否可以提交。
            if (ticketInfo.OrderFunction == (int)OrderFunctionEnum.RECEIVE)
            {
                ReceiveOrderList = OrderDB.GetReceiveOrderList(int.Parse(paramInfo.storeCode),
                  paramInfo.orderNo, out msgInfo, -1);

                if (ReceiveOrderList != null)
                {
                    foreach (var item in ReceiveOrderList)
                    {
                        int orderNoFlag;
                        // GetOrderFlag must succeed for each original order, since its flag
                        // selects how GetOrderInfoBase looks that order up.
                        if (!OrderDB.GetOrderFlag(item.storeCode, item.originalOrderNo, "", "", "", out orderNoFlag))
                        {
                            msgInfo = ErrorMsg.E2001("订单没有找到");
                            return false;
                        }


                        TicketInfo ticketInfo_Rec = OrderDB.GetOrderInfoBase(int.Parse(item.storeCode), item.originalOrderNo, "", out msgInfo, "2", orderNoFlag);
                        if (ticketInfo_Rec == null)
                        {
                            // msgInfo keeps whatever GetOrderInfoBase set.
                            return false;
                        }


                        // A single original order that is already received blocks the whole
                        // commit, so no order can be received twice.
                        if (ticketInfo_Rec.Status == (int)OrderStatus.RECEIVED)
                        {
                            msgInfo = ErrorMsg.E2001("订单(" + item.originalOrderNo + ")已经收单，不允许再次收单！");
                            return false;
                        }

                    }

                }
            }
            #endregion

            #region 免税状态验证
            VELLAVAN vellavan;
            // The till settings are needed by nearly every later branch: tax-free permission, CRM
            // channel, project code, print type and refund control lists.
            VELLAVANProc.GetVELLAVANInfo(ticketInfo.VellavanNo, ticketInfo.StoreCode, out vellavan, out msgInfo);

            if (vellavan == null)
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("没有查到款台配置");
                return false;
            }
            // Tax-free tills enforce a payment window. If more than 15 minutes have passed since
            // TJSJ, the stock lock is released and the order fails. For example, TJSJ at 10:00 and
            // a commit at 10:16 gives 16 > 15 and fails, and exactly 15 minutes still passes.
            if (vellavan.permit_freetax == 1)
            {
                //如果是免税，付款发生到提交订单之间超过15分钟的，抛错！
                if ((DateTime.Now - ticketInfo.TJSJ).TotalMinutes > 15)
                {
                    // Releases the reserved inventory with the payment-timeout status before the
                    // error is returned; the next line overwrites the message it produced.
                    OrderService.Proc.OrderCommProc.DoCancelOrderInventoryLock(ticketInfo, out msgInfo, CH_Status.提交支付超时, -1);

                    msgInfo = ErrorMsg.E2001("", "此订单支付超时！请重新交易！", "");
                    return false;
                }

            }

            #endregion

            //重新赋值
            ticketInfo.SKYInfo = OrderDB.GetOrderSKY(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, out msgInfo);

            #region 四方交易特殊验证
            //验证是否需要对接IEGO
            bool isIEGO = false;
            // Only orders with a positive SaleMoney look up the interface parameters, so zero and
            // negative orders never set isIEGO. The flag adds a save inside the transaction and a
            // post after it.
            if (ticketInfo.SaleMoney > 0)
            {
                string interfaceMsg;
                InterfaceParamBase SFJYInfo = PosInterfaceProc.GetInterfaceParamBase(ticketInfo.StoreCode, 14.ToString(), out interfaceMsg);
                // Val3 must be exactly "1"; a missing parameter set or any other value leaves
                // isIEGO false.
                if (SFJYInfo != null && SFJYInfo.Val3 == "1")
                {
                    isIEGO = true;
                }
            }

            //银行卡特殊处理
            if (paramInfo.yhkCard != null && paramInfo.yhkCard.Count > 0)
            {
                // Bank card payments are saved at once with type 1 and a fresh GUID for each call.
                // This record is not added to paymentConsumeRecordList, so the finally block does
                // not cancel it if a later step fails.
                P_Payment_Consume param_Payment_Consume = new P_Payment_Consume()
                {
                    orderno = paramInfo.orderNo,
                    storeCode = paramInfo.storeCode,
                    type = 1,
                    saleType = ticketInfo.Jylx,
                    guid = Guid.NewGuid().ToString("N"),
                    cashier = ticketInfo.SKYInfo.PersonCode,
                    accountDate = ticketInfo.Oldjzrq,
                    yhkCard = paramInfo.yhkCard
                };
                // When the save fails, its own message is replaced with a generic one.
                bool r_out = BasePayment.SavePayment_new(param_Payment_Consume, out out_ret, out msgInfo);

                if (!r_out)
                {
                    msgInfo = ErrorMsg.E2001("保存支付明细失败");
                    return false;
                }

            }
            #endregion


            //如果AppOrder的park传了入来到这里清空一下，是因为下单再支付那里已经清掉了
            if (paramInfo.payList != null && paramInfo.payList.Count > 0)
            {
                // The caller's pay list is merged into the stored order payments through
                // OrderAddPay before the payments are read back at 209, with clearPay passed as
                // false.
                OrderCommReqAndRes.P_OrderAddPay param = new OrderCommReqAndRes.P_OrderAddPay()
                {
                    payList = new List<OrderCommReqAndRes.PayItem>(),
                    clearPay = false,
                    ddly = ticketInfo.Ddly.ToString(),
                    orderNo = ticketInfo.OrderNo,
                    storeCode = ticketInfo.StoreCode,
                    sktno = ticketInfo.VellavanNo
                };

                // The empty list created in the initializer is replaced by the caller's list
                // itself.
                param.payList = paramInfo.payList;
                OrderCommReqAndRes.R_OrderAddPay o;
                bool r = OrderCommProc.OrderAddPay("", param, out o, out msgInfo);
                if (!r)
                {
                    // The detailed message from OrderAddPay is logged before the generic message
                    // replaces it.
                    LogHelper.Info("", "同步交易失败! " + ticketInfo.OrderNo, msgInfo, "");
                    msgInfo = ErrorMsg.E2001("同步交易失败");
                    return false;
                }
                //清空掉
                msgInfo = null;
            }
            // Set when an electronic-invoice payment with sub-payments is found. It later makes
            // the transaction rewrite the ORDER_PAY rows and finish each voucher number collected
            // in djdh.
            bool IsDZFPYH = false;//是否有电子礼券
            // totalpay, totalpay_yh and totalpay_bj add PayAmount plus OverflowAmount of the
            // invoice sub-payments of the stored-value, coupon and coded-coupon types. The CRM
            // checks subtract these amounts, so money nested inside invoice payments is not
            // expected in the caller's card lists.
            int totalpay = 0;
            int totalpay_yh = 0;
            int totalpay_bj = 0;
            // Holds the distinct DJDH values of the invoice sub-payments, in the order they are
            // first seen.
            List<string> djdh = new List<string>();
            List<TicketPayItem> PayList;
            // Reads the payments stored for this store, order and till.
            PayList = OrderDB.GetOrderPayList(int.Parse(paramInfo.storeCode), paramInfo.orderNo, paramInfo.sktno, out msgInfo);
            // For a zero-amount order the stored payments are discarded and replaced by one zero
            // "虚拟现金" item. This way the empty pay-list check passes and the ORDER_PAY rewrite at
            // 784 has a row to write. PayCode defaults to 1 and is 6 for one particular project
            // code.
            if (ticketInfo.SaleMoney == 0)
            {
                int NetWork_PayCode = 1;
                if (vellavan.projectCode == CommonService.PubData.ProjectCode.TGJH.ToString())
                { NetWork_PayCode = 6; }
                TicketPayItem item = new TicketPayItem()
                {
                    PayAmount = 0,
                    PayCode = NetWork_PayCode,
                    PayType = 0,
                    PayName = "虚拟现金",
                    OverflowAmount = 0
                };
                PayList = new List<TicketPayItem>();
                PayList.Add(item);

            }
            if (PayList != null)
            {
                // Rebuilds the order's pay list. Invoice payments are flattened into their
                // sub-payments, and every other item is copied across unchanged.
                ticketInfo.PayList = new List<TicketPayItem>();
                foreach (var item in PayList)
                {
                    // Only an invoice payment with a non-empty DJDPayInfoList is flattened; an
                    // invoice payment without sub-payments falls to the else branch and is kept as
                    // it is.
                    if (item.PayType == (int)CommonService.PubData.PayType.电子发票支付 && item.DJDPayInfoList != null && item.DJDPayInfoList.Count > 0)
                    {
                        IsDZFPYH = true;//是否有电子礼券
                        foreach (var itemsub in item.DJDPayInfoList)
                        {
                            if (itemsub.PayType == (int)CommonService.PubData.PayType.充值卡)
                            {
                                totalpay += itemsub.PayAmount + itemsub.OverflowAmount;
                            }
                            if (itemsub.PayType == (int)CommonService.PubData.PayType.优惠券)
                            {
                                totalpay_yh += itemsub.PayAmount + itemsub.OverflowAmount;
                            }
                            if (itemsub.PayType == (int)CommonService.PubData.PayType.编码券)
                            {
                                totalpay_bj += itemsub.PayAmount + itemsub.OverflowAmount;
                            }
                            //把子付款方式加进去
                            bool IsFind = false;
                            // Sub-payments are merged by PayCode into entries already in the list,
                            // including items copied from the else branch. For example,
                            // sub-payments of 500 and 300 with the same PayCode give one entry of
                            // 800, and their overflow and original amounts are summed the same
                            // way.
                            foreach (var itemP in ticketInfo.PayList)
                            {
                                if (itemP.PayCode == itemsub.PayCode)
                                {
                                    IsFind = true;
                                    itemP.PayAmount = itemP.PayAmount + itemsub.PayAmount;
                                    itemP.OverflowAmount = itemP.OverflowAmount + itemsub.OverflowAmount;
                                    itemP.PayAmount_original = itemP.PayAmount_original + itemsub.PayAmount_original;
                                }
                            }
                            if (!IsFind)
                            {
                                ticketInfo.PayList.Add(itemsub);
                            }

                            // A linear scan keeps djdh free of duplicates.
                            bool isdjdhexist = false;
                            foreach (var djdhstr in djdh)
                            {
                                if (djdhstr == itemsub.DJDH)
                                {
                                    isdjdhexist = true;
                                    break;
                                }
                            }
                            if (!isdjdhexist)
                            {
                                djdh.Add(itemsub.DJDH);

                            }
                        }
                    }
                    else
                    {
                        ticketInfo.PayList.Add(item);
                    }
                }
            }


            // After flattening, at least one payment must remain, or the order cannot be
            // completed.
            if (ticketInfo.PayList == null || !(ticketInfo.PayList.Count > 0))
            {
                msgInfo = ErrorMsg.E2001("此订单未找到付款方式！");
                return false;
            }

            // The goods lines are loaded here because the discount and payment apportioning and
            // the order-item update inside the transaction work on them.
            ticketInfo.GoodsList = OrderDB.GetOrderGoodsList(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);

            //订单的应收必须要等于已收。
            if (ticketInfo.SaleMoney != ticketInfo.TotalSKJE)
            {
                // The amount due must match the amount collected exactly; any difference, in
                // either direction, rejects the order.
                msgInfo = ErrorMsg.E2001("此订单未支付完毕！");
                return false;
            }

            //退货单不校验。
            if (ticketInfo.OrderFunction != (int)OrderFunctionEnum.RefundOrder)
            {
                //原价-优惠=已收。
                if (ticketInfo.TotalMoney + ticketInfo.TotalTaxMoney - ticketInfo.TotalDiscount != ticketInfo.TotalSKJE)
                {
                    // Example: TotalMoney 10000 plus TotalTaxMoney 500 minus TotalDiscount 1000
                    // gives 9500, which must equal TotalSKJE. Orders with the RefundOrder function
                    // skip this check.
                    msgInfo = ErrorMsg.E2001("此订单未支付完毕！");
                    return false;
                }
            }

            //验证订单的非卡券总额要大于税额
            if (ticketInfo.Total_Skje_Except_YHQ_CZK < ticketInfo.TotalTaxMoney && ticketInfo.Jylx != (int)CommonService.PubData.OrderTypeEnum.退款 && ticketInfo.TotalMoney > 0)
            {
                // The money paid other than by coupons and stored-value cards must cover the tax.
                // For example, a tax of 300 with 200 of such payments fails. Refunds and orders
                // whose TotalMoney is not positive are exempt.
                msgInfo = ErrorMsg.E2001("使用非卡券付款方式不足以支付行邮税！");
                return false;
            }

            #region 免税相关验证
            // Only sales on tax-free tills go through the passenger and quota checks; ddlx is
            // compared as the string form of the enum value.
            if (vellavan.permit_freetax == 1 && paramInfo.ddlx == "" + (int)OrderTypeEnum.销售)
            {
                //查询免税数据
                string TestKAB = ConfigurationManager.AppSettings["TEST_KAB"];
                // When TEST_KAB is "Y", in any letter case, the passenger and quota checks are
                // skipped completely and PassengerInfo keeps its loaded value.
                if (string.IsNullOrEmpty(TestKAB) || !TestKAB.ToUpper().Equals("Y"))
                {
                    // The passenger record must have a phone, a leaveType of 0 or more and an
                    // idNo; otherwise the commit stops.
                    ticketInfo.PassengerInfo = TaxOrderDB.GetOrderCertificateInfo(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, out msgInfo);
                    if (!(!string.IsNullOrEmpty(ticketInfo.PassengerInfo.phone) && ticketInfo.PassengerInfo.leaveType >= 0)
                       || string.IsNullOrEmpty(ticketInfo.PassengerInfo.idNo))
                    {
                        msgInfo = ErrorMsg.E2001("顾客行程信息或者手机号有错误，请重新操作！");
                        return false;
                    }

                    // Builds the quota query from the request's store, till and record number and
                    // from the passenger's id and locality fields.
                    OrderCommReqAndRes.P_OrderIdentityInfo Porderquota = new OrderCommReqAndRes.P_OrderIdentityInfo();
                    Porderquota.storeCode = paramInfo.storeCode;
                    Porderquota.sktno = paramInfo.sktno;
                    Porderquota.jlbh = paramInfo.jlbh;
                    Porderquota.orderNo = paramInfo.orderNo;
                    Porderquota.idNo = ticketInfo.PassengerInfo.idNo;
                    Porderquota.idType = ticketInfo.PassengerInfo.idType;
                    Porderquota.idNo = ticketInfo.PassengerInfo.idNo;
                    Porderquota.local = ticketInfo.PassengerInfo.local;
                    OrderCommReqAndRes.R_OrderIdentityInfo r;
                    // If the quota query itself fails, nothing is checked and the commit goes on;
                    // only a successful query is compared against the order.
                    bool ret = TaxOrderProc.Query_KAB_ED_Info(Porderquota, out r, out msgInfo);

                    //额度成功了
                    if (ret)
                    {
                        LogHelper.Info("ticketInfo.MSPTotalMoney=" + ticketInfo.MSPTotalMoney + " ticketInfo.PassengerInfo.ksed=" + ticketInfo.PassengerInfo.ksed
                             + "  CommonUtils.StringToMoney(orderIdentityInfo.taxedMoney)=" + CommonUtils.StringToMoney(r.taxedMoney), "");
                        // The order's tax-free total must equal the converted taxedMoney minus
                        // ksed. For example, a converted taxedMoney of 150000 with ksed 100000
                        // requires MSPTotalMoney 50000. On a match, jsed keeps the converted
                        // value, and it is written back to the passenger record after the commit.
                        if (ticketInfo.MSPTotalMoney != CommonUtils.StringToMoney(r.taxedMoney) - ticketInfo.PassengerInfo.ksed)
                        {
                            msgInfo = ErrorMsg.E2001("额度扣减错误！");
                            return false;
                        }
                        ticketInfo.PassengerInfo.jsed = CommonUtils.StringToMoney(r.taxedMoney);
                    }
                }
            }
            // For one particular project code, a sale with SaleMoney of 10000000 or more fails
            // when its invoice amount also reaches 10000000. Sales below that threshold skip the
            // invoice lookup.
            if (VELLAVANProc.GetProjectCode(paramInfo.sktno) == ProjectCode.花王.ToString())
            {
                if (ticketInfo.Jylx == (int)OrderTypeEnum.销售 && ticketInfo.SaleMoney >= 10000000)
                {
                    ticketInfo.InvoiceAmount = OrderDB.GetOrderInvoiceMoney(ticketInfo.StoreCode, ticketInfo.OrderNo);
                    if (ticketInfo.InvoiceAmount >= 10000000)
                    {
                        msgInfo = ErrorMsg.E2001("订单发票开票金额大于限额，不允许交易！");
                        return false;
                    }
                }
            }

            #endregion


            LogHelper.Info("针对crm相关扣款，再这里处理", "");

            #region CRM相关验证
            // These totals come from the caller's card lists. They are compared with the stored
            // payments at 546–561 and are checked only when crmChannel is 0.
            int totalCzk = 0;
            int totalYhq = 0;
            int totalBmq = 0;
            // Collects at most one consumption record for each card kind: plain coupons,
            // stored-value cards and coded coupons. All cards of a kind are attached to that
            // record, and the records are saved inside the try block.
            List<P_Payment_Consume> taskPaymentConsumeCrm = new List<P_Payment_Consume>();
            // Card checks and card redemption apply only to CRM channel 0; other channels skip
            // this whole region.
            if (vellavan.crmChannel == 0)
            {
                if (paramInfo.yhqCard != null && paramInfo.yhqCard.Count > 0)
                {
                    // As the error text states, CrmOnline 1 is the CRM offline state, in which
                    // card redemption is refused.
                    if (ticketInfo.CrmOnline == 1)
                    {
                        msgInfo = ErrorMsg.E2001("CRM脱机不能核销储值卡优惠券！");
                        return false;
                    }
                    // Only the first coupon creates a record, taking its payType and payCode,
                    // while every coupon's usedMoney is added to totalYhq.
                    int fristYhq = 0;
                    foreach (var card in paramInfo.yhqCard)
                    {
                        totalYhq += CommonUtils.StringToMoney(card.usedMoney);
                        //insert收款

                        if (fristYhq == 0)
                        {
                            P_Payment_Consume param_Payment_Consume = new P_Payment_Consume()
                            {
                                orderno = paramInfo.orderNo,
                                storeCode = paramInfo.storeCode,
                                type = card.payType,
                                code = card.payCode,
                                saleType = ticketInfo.Jylx,
                                guid = Guid.NewGuid().ToString("N"),
                                cashier = ticketInfo.SKYInfo.PersonCode,
                                accountDate = ticketInfo.Oldjzrq

                            };
                            taskPaymentConsumeCrm.Add(param_Payment_Consume);
                            fristYhq++;
                        }

                    }
                    // Attaches every coupon card to each collected record whose type is the coupon
                    // type. The attachment therefore depends on the first card's payType matching
                    // that enum value.
                    foreach (var itemPay in taskPaymentConsumeCrm)
                    {
                        if (itemPay.type == (int)PaymentTypeEnum.优惠券)
                        {
                            foreach (var card in paramInfo.yhqCard)
                            {
                                itemPay.yhqCard.Add(card);
                            }
                        }

                    }
                }
                if (paramInfo.czkCard != null && paramInfo.czkCard.Count > 0)
                {
                    if (ticketInfo.CrmOnline == 1)
                    {
                        msgInfo = ErrorMsg.E2001("CRM脱机不能核销储值卡优惠券！");
                        return false;
                    }

                    // The stored-value cards follow the same pattern, with the first card creating
                    // the record and every card's amount added to totalCzk.
                    int fristCzk = 0;
                    foreach (var card in paramInfo.czkCard)
                    {
                        totalCzk += CommonUtils.StringToMoney(card.amount);
                        //insert收款
                        if (fristCzk == 0)
                        {

                            P_Payment_Consume param_Payment_Consume = new P_Payment_Consume()
                            {
                                orderno = paramInfo.orderNo,
                                storeCode = paramInfo.storeCode,
                                type = card.payType,
                                code = card.payCode,
                                saleType = ticketInfo.Jylx,
                                guid = Guid.NewGuid().ToString("N"),
                                cashier = ticketInfo.SKYInfo.PersonCode,
                                accountDate = ticketInfo.Oldjzrq
                            };
                            taskPaymentConsumeCrm.Add(param_Payment_Consume);
                            fristCzk++;
                        }

                    }

                    // This loop also visits the coupon record created above, but it attaches
                    // stored-value cards only to records of the stored-value type.
                    foreach (var itemPay in taskPaymentConsumeCrm)
                    {
                        if (itemPay.type == (int)PaymentTypeEnum.储值卡)
                        {
                            foreach (var card in paramInfo.czkCard)
                            {
                                itemPay.czkCard.Add(card);
                            }
                        }

                    }
                }

                if (paramInfo.bmqCard != null && paramInfo.bmqCard.Count > 0)
                {
                    if (ticketInfo.CrmOnline == 1)
                    {
                        msgInfo = ErrorMsg.E2001("CRM脱机不能核销储值卡优惠券！");
                        return false;
                    }
                    int fristBmq = 0;
                    foreach (var card in paramInfo.bmqCard)
                    {
                        totalBmq += CommonUtils.StringToMoney(card.amount);
                        //insert收款

                        if (fristBmq == 0)
                        {

                            // isCoded 1 marks this as the coded-coupon record, so the attach loop
                            // below can tell it apart from a plain coupon record of the same type.
                            P_Payment_Consume param_Payment_Consume = new P_Payment_Consume()
                            {
                                orderno = paramInfo.orderNo,
                                storeCode = paramInfo.storeCode,
                                type = card.payType,
                                code = card.payCode,
                                saleType = ticketInfo.Jylx,
                                guid = Guid.NewGuid().ToString("N"),
                                isCoded = 1,
                                cashier = ticketInfo.SKYInfo.PersonCode,
                                accountDate = ticketInfo.Oldjzrq
                            };
                            taskPaymentConsumeCrm.Add(param_Payment_Consume);
                            fristBmq++;
                        }

                    }

                    foreach (var itemPay in taskPaymentConsumeCrm)
                    {
                        if (itemPay.type == (int)PaymentTypeEnum.优惠券 && itemPay.isCoded == 1)
                        {
                            foreach (var card in paramInfo.bmqCard)
                            {
                                itemPay.bmqCard.Add(card);
                            }
                        }

                    }
                }


                // Totals of the stored payments: PayType 2 goes into AppCzkotalMoney, and PayType
                // 4 is split by Iscoded into plain and coded coupon totals, each counting
                // PayAmount plus OverflowAmount.
                int AppCzkotalMoney = 0;
                int AppYhqtotalMoney = 0;
                int AppBmqtotalMoney = 0;
                foreach (var item in ticketInfo.PayList)
                {
                    if (item.PayType == 2)
                    {
                        AppCzkotalMoney += (item.PayAmount + item.OverflowAmount);
                    }
                    if (item.PayType == 4 && item.Iscoded != 1)
                    {
                        AppYhqtotalMoney += (item.PayAmount + item.OverflowAmount);
                    }
                    if (item.PayType == 4 && item.Iscoded == 1)
                    {
                        AppBmqtotalMoney += (item.PayAmount + item.OverflowAmount);
                    }
                }

                // Example: stored-value payments of 8000, of which 3000 came from invoice
                // sub-payments, require the caller's czkCard amounts to add up to exactly 5000.
                if (AppCzkotalMoney - totalpay != totalCzk)
                {
                    msgInfo = ErrorMsg.E2001("储值卡收款金额与储值卡列表金额不一致！");
                    return false;
                }
                if (ticketInfo.Jylx != (int)OrderTypeEnum.退款)//退款时优惠券付款方式不传优惠券列表
                {
                    if (AppYhqtotalMoney - totalpay_yh != totalYhq)
                    {
                        msgInfo = ErrorMsg.E2001("优惠券卡收款金额与优惠券卡列表金额不一致！");
                        return false;
                    }
                }
                if (ticketInfo.Jylx != (int)OrderTypeEnum.退款)//退款时编码券付款方式不传优惠券列表
                {
                    if (AppBmqtotalMoney - totalpay_bj != totalBmq)
                    {
                        msgInfo = ErrorMsg.E2001("编码券收款金额与编码券列表金额不一致！");
                        return false;
                    }
                }
            }

            #endregion

            // Set on every failure path inside the try block and on the two early-success returns
            // from the CRM prepare. When set, finally cancels the card payments saved in this
            // call.
            bool isnotSavePaymentConsume = false;
            // Cleared when the CRM is offline and no coupon cards were sent, or when the order has
            // no CRM bill id. This single flag gates both the prepare call and the confirm call
            // after the commit.
            bool needCrmCommit = true;
            bool crmResult = false;
            string ret_msg = "";

            List<P_Payment_Consume> paymentConsumeRecordList = new List<P_Payment_Consume>();

            CrmService.Data.JsCrmReturnParamFromCheckOut crmCheckOutResult = null;
            CrmService.Data.JsCrmReturnParamfromJmPrepareCheckOut crmPrepareList = null;
            List<RSaleBillArticleCoupon> rSaleBillArticleCouponList = null;

            // NOCRM "Y", in any letter case, turns off the CRM prepare and confirm; any other
            // value or no value leaves them on.
            string OffecrmNo = ConfigurationManager.AppSettings["NOCRM"];
            // commonData may be null, and every later use checks for that first.
            CommonService.Utils.Common.ConfigData.ConfigDataItem commonData = ConfigProc.GetConfigData(paramInfo.storeCode, out msgInfo);

            // Created outside the try block so the catch can roll back on it; after the commit it
            // is also used for SavePos_DDHL.
            DataProvider.IDataProvider provider = DbHelper.PosProvider();


            try
            {
                // Counts the CRM records expected in the reversal table: one for each saved
                // stored-value or coupon record, plus one for refunds that are not RefundOrder
                // orders. The count is compared with DeleteCancel's result at 1008.
                int crmTotalCount = 0;

                #region 保存交易流水明细
                if (taskPaymentConsumeCrm.Count > 0)
                {
                    R_Payment_Consume payResult = null;
                    // The first failed save returns false. Only earlier successful saves are in
                    // paymentConsumeRecordList, so finally cancels just those.
                    foreach (P_Payment_Consume pc_tmp in taskPaymentConsumeCrm)
                    {
                        bool pcresult = BasePayment.SavePayment(pc_tmp, out payResult, out msgInfo);
                        if (!pcresult)
                        {
                            isnotSavePaymentConsume = true;
                            return false;
                        }
                        if (pc_tmp.type == (int)PaymentTypeEnum.储值卡)
                        {
                            crmTotalCount++;
                        }
                        else if (pc_tmp.type == (int)PaymentTypeEnum.优惠券)
                        {
                            crmTotalCount++;
                        }
                        paymentConsumeRecordList.Add(pc_tmp);
                    }

                }

                #endregion

                // Runs before PrepareTransaction receives ticketInfo.PayList and before the
                // ORDER_PAY rows are rebuilt.
                ProportionTaxMoneyToPay(ticketInfo);

                LogHelper.Info("crm的预提交", "");

                #region Prepare部分

                if (vellavan.crmChannel == 0)
                {
                    // An offline CRM with no coupon cards skips CRM, unless the order has a VIP
                    // and the till sets postCRMwithVIP to 0. In that case the commit fails,
                    // because CRM is required.
                    bool crmOfflineWithoutCard = ticketInfo.CrmOnline == 1
                        && (paramInfo.yhqCard == null || paramInfo.yhqCard.Count == 0)
                        && (paramInfo.bmqCard == null || paramInfo.bmqCard.Count == 0);
                    if (crmOfflineWithoutCard)
                    {
                        if (ticketInfo.Vip != null && vellavan.postCRMwithVIP == 0)
                        {
                            msgInfo = ErrorMsg.E2001("订单完成异常");
                            isnotSavePaymentConsume = true;
                            LogHelper.Error("crm的预提交失败！", paramInfo.orderNo, "有VIP 且必须要传crm", "");
                            return false;
                        }
                        needCrmCommit = false;
                    }

                    // An order without a positive CRM bill id never calls the CRM prepare or
                    // confirm.
                    if (!(ticketInfo.CrmServiceBillId > 0))
                    {
                        needCrmCommit = false;
                    }

                    if ((string.IsNullOrEmpty(OffecrmNo) || OffecrmNo.ToUpper() != "Y") && ticketInfo.OrderFunction != (int)OrderFunctionEnum.SaleDispatchSlaveOrder && ticketInfo.CrmOnline != 1 && needCrmCommit)
                    {
                        // The prepare call is made only for the Original, NROrder, FastPick and
                        // RECEIVE order functions; the confirm call after the commit uses the same
                        // set.
                        if (ticketInfo.OrderFunction == (int)OrderFunctionEnum.Original || ticketInfo.OrderFunction == (int)OrderFunctionEnum.NROrder
                              || ticketInfo.OrderFunction == (int)OrderFunctionEnum.FastPick || ticketInfo.OrderFunction == (int)OrderFunctionEnum.RECEIVE)
                        {
                            // The voucher member ids are the "-1" defaults set at the top unless
                            // the caller supplied values.
                            crmResult = OrderCRM.PrepareTransaction(ticketInfo, int.Parse(paramInfo.memberIdToReturnVoucher), int.Parse(paramInfo.memberIdToGrantVoucher), ticketInfo.PayList, out crmPrepareList, out ret_msg);
                            if (!crmResult || crmPrepareList == null)
                            {
                                isnotSavePaymentConsume = true;
                                msgInfo = ErrorMsg.E2001("订单完成" + ret_msg);
                                return false;
                            }

                            // The points the CRM returns are stored on the order and are saved
                            // with it in the transaction.
                            ticketInfo.Jyjf = crmPrepareList.BillCent;

                            // Returns true before the order is marked finished or any transaction
                            // starts. finally cancels the card payments, so the caller is expected
                            // to handle the points purchase and commit again.
                            if (crmPrepareList.NeedBuyCent)
                            {
                                needBuyCent = crmPrepareList.NeedBuyCent;
                                isnotSavePaymentConsume = true;
                                return true;
                            }

                            if (ticketInfo.Jylx == (int)CommonService.PubData.OrderTypeEnum.退款)
                            {
                                needVipToOfferCoupon = false;
                            }
                            else
                            {
                                //会员送券
                                if (crmPrepareList.NeedVipToOfferCoupon && paramInfo.memberIdToGrantVoucher != "-100")
                                {
                                    needVipToOfferCoupon = crmPrepareList.NeedVipToOfferCoupon;
                                    ticketInfo.NeedVipToOfferCoupon = crmPrepareList.NeedVipToOfferCoupon;
                                    isnotSavePaymentConsume = true;
                                    return true;
                                }
                            }



                            // The CRM's coupon-per-article data is used in both the discount and
                            // the payment apportioning onto goods.
                            if (crmPrepareList.RSaleBillArticleCoupon != null)
                            {
                                rSaleBillArticleCouponList = crmPrepareList.RSaleBillArticleCoupon;

                            }

                        }
                    }
                }
                #endregion

                List<GoodsPamentData> goodsPamentDataList = null;
                // The other-pay apportioning rows are loaded only from version 1.24 or for one
                // particular project code; otherwise null is passed to the apportioning.
                if (CommonUtils.CheckVersionBig("1.24") || VELLAVANProc.GetProjectCode(ticketInfo.VellavanNo) == ProjectCode.花王.ToString())
                {
                    goodsPamentDataList = OrderDB.GetORDER_ITEM_OTHERPAY(ticketInfo.StoreCode, ticketInfo.OrderNo, out msgInfo);//计算商品优惠分摊信息
                }
                ProportionPreferentialMoneyToGoods(goodsPamentDataList, ticketInfo, rSaleBillArticleCouponList);

                // The status is set only on the in-memory order, and it reaches the database
                // through UpDateOrderAndOrderItem below.
                ticketInfo.Status = (int)OrderStatus.FINISH;



                // From here until the commit or rollback, all writes that take the provider
                // succeed or fail together.
                DbHelper.BeginTransaction(provider);



                // Every later step checks result, so the first failure skips the remaining writes
                // and leads to the rollback at 1028.
                bool result = OrderDB.UpDateOrderAndOrderItem(provider, ticketInfo, out msgInfo, true);
                if (result)
                {
                    // Tax-free tills replace the ORDER_PAY rows with the flattened pay list; the
                    // result of the delete call is not checked.
                    if (vellavan.permit_freetax == 1)
                    {
                        OrderCommReqAndRes.PayItem Op = new OrderCommReqAndRes.PayItem();
                        OrderDB.DeleteORDER_PAY(provider, ticketInfo.OrderNo, Op, out msgInfo);
                        //免税支付表
                        foreach (var item2 in ticketInfo.PayList)
                        {
                            //免税支付
                            Op = new OrderCommReqAndRes.PayItem()
                            {
                                payCode = item2.PayCode.ToString(),
                                payAmount = CommonUtils.MoneyToString(item2.PayAmount),
                                overflowAmount = CommonUtils.MoneyToString(item2.OverflowAmount),
                                payAmount_tax_share = CommonUtils.MoneyToString(item2.PayAmount_tax_share),
                                rate = item2.Rate,
                                payguid = item2.PayGuid
                            };

                            // Stops at the first failed row and leaves result false.
                            result = OrderDB.SaveORDER_PAY(provider, ticketInfo.OrderNo, ticketInfo.VellavanNo, Op, ticketInfo.Jlbh, out msgInfo);
                            if (!result)
                            {
                                break;
                            }
                        }


                    }


                    //项目特殊校验
                    if (vellavan.projectCode == "OBRANOR")
                    {
                        // For one literal project code, an order with both a parent order number
                        // and a contract number updates the contract. For example, TotalMoney
                        // 12345 with TotalDiscount 345 sends 120.0. When retValue comes back as 1,
                        // the parent order is marked finished.
                        int retValue = -1;
                        //如果有合同号的话则回写订货合同表
                        if (result && !string.IsNullOrEmpty(ticketInfo.ParentOrderno) && !string.IsNullOrEmpty(ticketInfo.Xshth))
                        {
                            if (ticketInfo.Jylx == (int)OrderTypeEnum.销售)
                            {
                                result = OrderDB.ChangeXSHTAmountAndStatus(provider, paramInfo.storeCode, ticketInfo.Xshth, (ticketInfo.TotalMoney - ticketInfo.TotalDiscount) * 0.01, out msgInfo, out retValue);
                                if (result && retValue == 1)
                                {
                                    //更改原先的合同订单改为完成
                                    result = OrderDB.ChangeOrderStatus(provider, int.Parse(ticketInfo.StoreCode), ticketInfo.ParentOrderno, OrderStatus.FINISH, out msgInfo, "", 0, 9);
                                }
                            }
                            else if (ticketInfo.Jylx == (int)OrderTypeEnum.退款)
                            {
                                // Refunds send the same amount with the refund change mode and do
                                // not touch the parent order.
                                result = OrderDB.ChangeXSHTAmountAndStatus(provider, paramInfo.storeCode, ticketInfo.Xshth, (ticketInfo.TotalMoney - ticketInfo.TotalDiscount) * 0.01, out msgInfo, out retValue, (int)ChangeMoneyMode.退款);
                            }
                        }
                    }



                    // Marks every original order of a receive order as RECEIVED, stopping at the
                    // first failure.
                    if (ticketInfo.OrderFunction == (int)OrderFunctionEnum.RECEIVE && ReceiveOrderList != null)
                    {
                        foreach (var item in ReceiveOrderList)
                        {
                            result = OrderDB.ChangeOrderStatus(provider, int.Parse(item.storeCode), item.originalOrderNo, OrderStatus.RECEIVED, out msgInfo);
                            if (!result)
                            {
                                break;
                            }
                        }

                    }


                    // Invoice-paid and zero-amount orders rewrite ORDER_PAY again. These rows also
                    // carry the change and original amounts, and then each collected voucher
                    // number is finished.
                    if ((IsDZFPYH || ticketInfo.SaleMoney == 0) && result)
                    {
                        OrderCommReqAndRes.PayItem Op = new OrderCommReqAndRes.PayItem();
                        OrderDB.DeleteORDER_PAY(provider, ticketInfo.OrderNo, Op, out msgInfo);
                        //免税支付表
                        foreach (var item2 in ticketInfo.PayList)
                        {
                            //免税支付
                            Op = new OrderCommReqAndRes.PayItem()
                            {
                                payCode = item2.PayCode.ToString(),
                                payAmount = CommonUtils.MoneyToString(item2.PayAmount),
                                changeAmount = CommonUtils.MoneyToString(item2.ChangeAmount),
                                payAmount_original = CommonUtils.MoneyToString(item2.PayAmount_original),
                                overflowAmount = CommonUtils.MoneyToString(item2.OverflowAmount),
                                payAmount_tax_share = CommonUtils.MoneyToString(item2.PayAmount_tax_share),
                                rate = item2.Rate,
                                payguid = item2.PayGuid
                            };

                            result = OrderDB.SaveORDER_PAY(provider, ticketInfo.OrderNo, ticketInfo.VellavanNo, Op, ticketInfo.Jlbh, out msgInfo);
                            if (!result)
                            {
                                break;
                            }
                        }

                        //电子发票支付修改
                        if (result)
                        {
                            foreach (string djdhstr in djdh)
                            {
                                // Called once for each distinct DJDH, with mode 1 and the voucher
                                // number as the extra arguments.
                                result = OrderDB.ChangeOrderStatus(provider, int.Parse(paramInfo.storeCode), paramInfo.orderNo, OrderStatus.FINISH, out msgInfo, djdhstr, 1);
                                if (!result)
                                {
                                    break;
                                }
                            }
                        }
                    }


                }
                //处理退货
                //判断操作类型 如果是退货  修改POS_ORDER和POS_ORDER_ITEM中顶单状态
                if (result)
                {
                    // Only a RefundOrder that is a refund transaction finishes the original order,
                    // passed as OldOrderNo with mode 2.
                    if (ticketInfo.OrderFunction == (int)OrderFunctionEnum.RefundOrder)
                    {
                        if (ticketInfo.Jylx == (int)CommonService.PubData.OrderTypeEnum.退款)
                        {
                            result = OrderDB.ChangeOrderStatus(provider, int.Parse(paramInfo.storeCode), "", OrderStatus.FINISH, out msgInfo, ticketInfo.OldOrderNo, 2);
                        }
                    }


                }

                //判断操作类型 如果是销售 按库存控制方式扣库存
                if (result && ticketInfo.Jylx == (int)CommonService.PubData.OrderTypeEnum.销售 && commonData != null && (commonData.KCKZFS == 0 || commonData.KCKZFS == 2))
                {
                    // Stock is deducted for sales only when the store's stock control mode KCKZFS
                    // is 0 or 2.
                    result = TaxOrderDB.MovePos_CH(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, "", (int)CH_Status.提交, provider, (int)KCKMoveType.脱机库存扣库存, out msgInfo);
                }

                //判断操作类型 如果是销售 且免税
                if (result && ticketInfo.Jylx == (int)CommonService.PubData.OrderTypeEnum.销售 && vellavan.permit_freetax == 1)
                {
                    // Tax-free sales also move the inventory with the commit move type; both moves
                    // can run for the same order.
                    result = TaxOrderDB.MovePos_CH(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, "", (int)CH_Status.提交, provider, (int)KCKMoveType.提交, out msgInfo);
                }


                if (result)
                {
                    // Runs for every order that still has result true.
                    result = OrderDB.SavePos_TJSC(ticketInfo, provider, out msgInfo);
                }

                //保存pdf
                if (result && paramInfo.checkSignPDFInfo != null && !string.IsNullOrEmpty(paramInfo.checkSignPDFInfo.pdfBase64))
                {
                    // A signed PDF is stored only when the request carries a non-empty base64
                    // body.
                    result = TaxOrderDB.SavePOS_PDFFILE(ticketInfo, paramInfo.checkSignPDFInfo, provider, out msgInfo);
                }
                //保存订单，或者退货
                if (result && commonData != null && commonData.TOZT == 1)
                {
                    // When TOZT is 1, receive orders on tills with permit_gz 1 or 2 use the JD
                    // variant, and all other orders use the plain save.
                    if (ticketInfo.OrderFunction == (int)OrderFunctionEnum.RECEIVE && (vellavan.permit_gz == 1 || vellavan.permit_gz == 2))
                    {
                        result = TaxOrderDB.SavePos_DDHL_JD(ticketInfo, provider, out msgInfo);
                    }
                    else
                    {
                        result = TaxOrderDB.SavePos_DDHL(ticketInfo, provider, out msgInfo);
                    }
                }
                if (result && commonData != null && commonData.TOCXZT == 1)
                {
                    // The TOCXZT flag controls a separate save and is independent of TOZT.
                    result = TaxOrderDB.SavePos_DDHL_CX(ticketInfo, provider, out msgInfo);
                }

                //IEGO
                if (result && isIEGO)
                {
                    // The isIEGO flag set before the transaction adds this save.
                    result = OrderProc_IEGO.SavePos_DDHL_IEGO(ticketInfo, provider, out msgInfo);
                }


                //保存大促折扣
                if (result)
                {
                    // Updates only the pay rows whose Yhje is non-zero. The result check below
                    // still runs on every pass and stops the loop after a failed update.
                    if (CommonUtils.CheckVersionBig("1.24") || VELLAVANProc.GetProjectCode(ticketInfo.VellavanNo) == ProjectCode.花王.ToString())
                    {
                       
                            //更新金额


                            foreach (var item2 in ticketInfo.PayList)
                            {
                                if (item2.Yhje != 0)
                                result = OrderDB.UpdataORDER_PAY(provider, ticketInfo.OrderNo, item2, out msgInfo);


                                if (!result)
                                {
                                    break;
                                }
                            }
                           

                        
                    }
                    //保存分摊优惠信息明细
                    if (result)
                    {
                    
                        // Writes the apportioned discount details kept on the order.
                        result = OrderDB.UpDateOrderPAYMENT_Detail(provider, ticketInfo);

                    }

                    ////保存原条
                    if (result)
                    {
                       
                        // Runs only if the previous writes succeeded.
                        result = OrderDB.UpDateOrderTHSL(provider, ticketInfo);
                      
                    }

                    // Runs whenever this block is entered, even if the two updates above failed.
                    // Its result is kept on the order for the item pay rows and for later use.
                    List<GoodsPamentData> goodsPamentDataList2 = ProportionPaymentToGoods(ticketInfo, rSaleBillArticleCouponList, goodsPamentDataList);

                    ticketInfo.GoodsPamentDataList = goodsPamentDataList2;

                    // Zero-amount orders keep their item pay rows. For other orders the rows are
                    // deleted, with the result unchecked, and then saved from the new
                    // apportioning.
                    if (result && ticketInfo.SaleMoney != 0)
                    {
                        OrderDB.DeleteOrder_Item_Pay(provider, int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, ticketInfo.VellavanNo);
                        result = OrderDB.SaveOrder_Item_Pay(provider, int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, ticketInfo.VellavanNo, ticketInfo.Jlbh, goodsPamentDataList2);//保存商品优惠分摊信息
                    }
				}


                    //保存单价退货时的退款记录 Pos_Order_Thjl
                    if (CommonUtils.CheckVersionBig("1.33"))
                    {
                        // From version 1.33, a refund that is not a RefundOrder, on a till with a
                        // refund-control pay list, records the refund amounts for each payment
                        // against the original order.
                        if (result && ticketInfo.Jylx == (int)CommonService.PubData.OrderTypeEnum.退款 && ticketInfo.OrderFunction != (int)OrderFunctionEnum.RefundOrder && !string.IsNullOrEmpty(vellavan.skfsControlTkjeList))
                        {
                            result = OrderDB.SaveORDER_PAY_THJL(provider, ticketInfo.OrderNo, ticketInfo.OldOrderNo, ticketInfo.PayList, vellavan.skfsControlTkjeList, out msgInfo);
                        }
                    }

                if (result)
                {
                    //此节点主要是推送库存变化事件Pos_Order_Tjsc的DATASTATUS 要变化 还有推送会员会赛信息

                    if (ticketInfo.OrderFunction == (int)OrderFunctionEnum.Original || ticketInfo.OrderFunction == (int)OrderFunctionEnum.NROrder
                        || ticketInfo.OrderFunction == (int)OrderFunctionEnum.FastPick || ticketInfo.OrderFunction == (int)OrderFunctionEnum.RECEIVE)
                    {
                        if (result)
                        {
                            // For the ServicePronvider database type the stored procedure step is
                            // treated as successful and is not called.
                            if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.ServicePronvider)
                            {
                                result = true;
                            }
                            else
                            {
                                result = OrderDB.ProcPOS_ORDER(provider, ticketInfo.OrderNo, out ret_msg);
                            }

                            if (result && ticketInfo.OrderFunction == (int)OrderFunctionEnum.FastPick)
                            {

                                // FastPick orders also run the sales-record procedure with the old
                                // account date.
                                result = OrderDB.ProcPOS_ORDERtoXSJL(provider, ticketInfo.Oldjzrq.ToString(), int.Parse(paramInfo.storeCode), ticketInfo.OrderNo, out ret_msg);
                            }
                        }

                        if (!result)
                        {
                            // This failure path rolls back and returns directly, with its own
                            // message built from ret_msg.
                            DbHelper.RollBackTransaction(provider);
                            msgInfo = ErrorMsg.E2001("订单完成", "保存失败！" + ret_msg, "");
                            LogHelper.Info("", "ProcPOS_ORDER" + ticketInfo.OrderNo, "保存失败！" + ret_msg, "");
                            isnotSavePaymentConsume = true;
                            return false;

                        }
                    }
                }

                if (result && ticketInfo.TableId != 0)
                {
                    // Orders tied to a table lock that table in the same transaction.
                    result = TableProc.ChangeTableStatus((int)TableStatus.Lock, ticketInfo.SKYInfo.ShopID, ticketInfo.TableId, out msgInfo, provider);
                }


                if (result)
                {
                    if (vellavan.crmChannel == 0)
                    {
                        if ((string.IsNullOrEmpty(OffecrmNo) || OffecrmNo.ToUpper() != "Y") && ticketInfo.OrderFunction != (int)OrderFunctionEnum.SaleDispatchSlaveOrder && ticketInfo.CrmOnline != 1)
                        {
                            if (ticketInfo.Jylx == (int)CommonService.PubData.OrderTypeEnum.退款 && ticketInfo.OrderFunction != (int)OrderFunctionEnum.RefundOrder)
                            {
                                // Adds the one extra reversal record expected for refunds that are
                                // not RefundOrder orders.
                                crmTotalCount++;
                            }
                        }

                        LogHelper.Info("", "crmtotalcount=" + crmTotalCount, "", "");

                        // The deleted count must equal crmTotalCount. For example, two saved card
                        // records on such a refund give an expected 3, so deleting only 2 fails
                        // and rolls everything back.
                        int dCount = CrmService.Deal.CrmDeal.DeleteCancel( provider,ticketInfo.VellavanNo, -1, ticketInfo.Jlbh);
                        if (dCount != crmTotalCount)
                        {
                            msgInfo = ErrorMsg.E2001("订单完成, 删除冲正表失败！crmtotalcount=" + crmTotalCount);
                            LogHelper.Info("", "订单完成" + ticketInfo.OrderNo, "删除冲正表失败！", "");
                            result = false;
                            isnotSavePaymentConsume = true;
                        }
                    }
                }

                if (result)
                {
                    // The order counts as completed only from this point; the steps after the try
                    // block only post, print or log.
                    DbHelper.CommitTransaction(provider);

                }
                else
                {
                    LogHelper.Info("", "订单完成" + ticketInfo.OrderNo, "有错误！RollBack了", "");
					// The card payments saved in this call are cancelled by finally.
					isnotSavePaymentConsume = true;

					DbHelper.RollBackTransaction(provider);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception in the transaction, including a failed int.Parse, is rolled back
                // and reported as an error instead of being thrown to the caller.
                isnotSavePaymentConsume = true;
                DbHelper.RollBackTransaction(provider);
                msgInfo = ErrorMsg.E1002("订单完成异常", "", ex, "");
                LogHelper.Error("ProcPOS_ORDER保存失败！", paramInfo.orderNo, ex, "");
                return false;

            }
            finally
            {
                //如果isnotSavePaymentConsume==true标记提交失败了 那么需要删除付款记录
                if (isnotSavePaymentConsume)
                {
                    //pos付款方式交易撤销
                    if (paymentConsumeRecordList != null && paymentConsumeRecordList.Count > 0)
                    {
                        // Each saved card payment is cancelled, and the cancel results are
                        // ignored.
                        foreach (P_Payment_Consume pc_tmp in paymentConsumeRecordList)
                        {
                            BasePayment.CancelPayment(pc_tmp, out out_ret, out out_msg);
                        }
                    }
                    //交易成功还要撤回 
                    if (ticketInfo.Jylx == (int)CommonService.PubData.OrderTypeEnum.退款)
                    {
                        // Refunds also call CheckCRMJYBZIsExist with the CRM confirm type when the
                        // commit does not go through.
                        CrmService.Deal.CrmDeal.CheckCRMJYBZIsExist(ticketInfo.VellavanNo, Convert.ToInt32(CrmCancelType.CrmConfirm), ticketInfo.Jlbh, out ret_msg);
                    }
                }
            }


            // The CRM confirm runs after the commit, under the same conditions as the prepare; a
            // failure is only logged and the method still returns true.
            if (vellavan.crmChannel == 0)
            {
                if ((string.IsNullOrEmpty(OffecrmNo) || OffecrmNo.ToUpper() != "Y") && ticketInfo.OrderFunction != (int)OrderFunctionEnum.SaleDispatchSlaveOrder && ticketInfo.CrmOnline != 1 && needCrmCommit)
                {
                    if (ticketInfo.OrderFunction == (int)OrderFunctionEnum.Original
                                       || ticketInfo.OrderFunction == (int)OrderFunctionEnum.NROrder
                                         || ticketInfo.OrderFunction == (int)OrderFunctionEnum.FastPick || ticketInfo.OrderFunction == (int)OrderFunctionEnum.RECEIVE)
                    {
                        string cardcode = "";
                        if (ticketInfo.Vip != null && !string.IsNullOrEmpty(ticketInfo.Vip.cardCode))
                        {
                            cardcode = ticketInfo.Vip.cardCode;
                        }

                        // The confirm uses the CRM bill id and passes the VIP card code, or an
                        // empty string when there is no VIP.
                        crmResult = OrderCRM.ConfirmCommitTransaction(paramInfo.storeCode, ticketInfo.VellavanNo, ticketInfo.OrderNo, ticketInfo.CrmServiceBillId,
                         int.Parse(paramInfo.memberIdToGrantVoucher), cardcode, out crmCheckOutResult, out ret_msg);
                        if (!crmResult)
                        {
                            LogHelper.Info("OrderCommit", "CRM正式提交失败！" + ticketInfo.OrderNo, ret_msg, "");
                        }
                        // Whatever the CRM returns is saved whenever a result object exists, even
                        // when the confirm reported failure.
                        if (crmCheckOutResult != null)
                        {
                            //保存CRM返回信息
                            SaveCRM_CHECKOUT(vellavan, crmCheckOutResult, ticketInfo, out msgInfo, crmPrepareList);
                        }
                    }
                }
            }
            else if (vellavan.crmChannel == 2)
            {
                MsgInfo crmMsg;
                // CRM channel 2 posts the finished order through DoPostOrdertoMaoku instead, and
                // its message is ignored.
                OrderCommProc.DoPostOrdertoMaoku(ticketInfo, out crmMsg);

            }

            //IEGO
            if (isIEGO)
            {
                // Posts the order when the isIEGO flag was set before the transaction; the outcome
                // does not change the result.
                OrderProc_IEGO.PostOrdertoIEGO(ticketInfo, out msgInfo);
            }

            if (commonData != null && commonData.TOZT == 1)
            {
                if (ticketInfo.OrderFunction == (int)OrderFunctionEnum.RECEIVE && (vellavan.permit_gz == 1 || vellavan.permit_gz == 2))
                {
                    // Reloads the full order and assigns it to ticketInfo, so printing, tax-free
                    // handling and the later saves all work on the reloaded order.
                    ticketInfo = OrderDB.GetOrderInfoAll(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, ticketInfo.Ddly.ToString(), out msgInfo, "1");
                    OrderCommProc.DOPostJDOrdertoZT(ReceiveOrderList, ticketInfo, out msgInfo);
                }
                else
                {
                    OrderCommProc.DOPostOrdertoZT(ticketInfo, out msgInfo);
                }
            }

            // Auto-print runs only when GetPosOrderNoPrint_CRM returns at least one row for this
            // order.
            if (vellavan.printType == (int)CommonService.PubData.PrintType.自动打印NR或R)
            {
                MsgInfo printMsg;
                List<R_GetOrderInfoPrint_CRM> datalist = BackGround.AutoPrintOrder.GetPosOrderNoPrint_CRM(ticketInfo.StoreCode, ticketInfo.OrderNo, ticketInfo.VellavanNo, out printMsg);
                if (datalist != null && datalist.Count > 0)
                {
                    PrintProc.OrderPrint(ticketInfo.StoreCode, ticketInfo.OrderNo, ticketInfo.Jlbh, ticketInfo.Ddly.ToString(), false);
                }
            }



            //退款交易 保存新盒子退款信息
            if (vellavan != null && vellavan.permit_freetax == 1)
            {

                //保存信息
                if (ticketInfo.Jylx == (int)OrderTypeEnum.退款)
                {

                    // A tax-free refund is recorded first. The refund call then runs, and the
                    // record is marked 1 with "成功" or 0 with the returned message.
                    if (TaxOrderDB.SaveKabRefund(ticketInfo, out msgInfo))
                    {
                        bool r = TaxOrderProc.Order_KAB_Refund(ticketInfo, out msgInfo);
                        if (r)
                        {
                            TaxOrderDB.UpdateKabRefund(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, 1, "成功", out msgInfo);
                        }
                        else
                        {
                            TaxOrderDB.UpdateKabRefund(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, 0, msgInfo.msg, out msgInfo);
                        }
                    }
                   

                }
                else
                {
                    //更新已用免税额度
                    if (ticketInfo.PassengerInfo != null)
                    {
                        // Sales write back jsed; PassengerInfo is filled by the quota check above
                        // only when that check ran.
                        MsgInfo jsedMsg;
                        TaxOrderDB.UpdateOrderCertificateInfoJSED(ticketInfo.OrderNo,ticketInfo.PassengerInfo.idType, ticketInfo.PassengerInfo.idNo, ticketInfo.PassengerInfo.jsed, out jsedMsg);
                    }
                }
                // Runs for every tax-free order, refund or sale.
                OrderService.Common.CommonProcTax.Update_KAB_OfflineData(ticketInfo.OrderNo, 1);
                MsgInfo m;
                TaxOrderDB.UpdatePos_MSDAndPos_MSD_LB(ticketInfo, out m);
            }

            // TOXSJL must be exactly "Y", because this comparison is case-sensitive, unlike NOCRM
            // and TEST_KAB.
            string orgpos_log = ConfigurationManager.AppSettings["TOXSJL"];
            if (!string.IsNullOrEmpty(orgpos_log) && orgpos_log == "Y")
            {
                // One particular project code saves Original, RECEIVE and RefundOrder orders;
                // every other project saves only Original orders. The provider's transaction is
                // already committed and the result is ignored.
                if (VELLAVANProc.GetProjectCode(paramInfo.sktno) == ProjectCode.GM.ToString())
                {
                    if (ticketInfo.OrderFunction == (int)OrderFunctionEnum.Original || ticketInfo.OrderFunction == (int)OrderFunctionEnum.RECEIVE || ticketInfo.OrderFunction == (int)OrderFunctionEnum.RefundOrder)
                    {
                        bool r = TaxOrderDB.SavePos_DDHL(ticketInfo, provider, out msgInfo);
                    }
                }
                else
                {
                    if (ticketInfo.OrderFunction == (int)OrderFunctionEnum.Original)
                    {
                        bool r = TaxOrderDB.SavePos_DDHL(ticketInfo, provider, out msgInfo);
                    }
                }
            }

            // True is returned here whatever happened after the commit, since all later failures
            // are only logged or stored in msgInfo.
            return true;
        }
    }
}
