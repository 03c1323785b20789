/*
 * Adds or clears the payment methods of a saved order, then recomputes its promotions and totals
 * and reports the balance. It loads the order, its VELLAVAN register record and its goods, and
 * rejects orders that are past the payment time limit, in the wrong status, empty, or already
 * being refunded. When clearPay is set it deletes the stored payments. Otherwise it merges the
 * incoming items with any stored ones that were not resent, splits any excess into cash change or
 * coupon overflow, and rewrites the payment rows. Both paths share one provider transaction, which
 * commits only after the status is set to PAY, or back to PREPARE. After the commit, app settings
 * decide whether platform discounts or CRM member pricing are rerun; then SaleMoney is recomputed,
 * the amounts are saved and the response is filled.
 */
using DataProvider;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OrderService.Data;
using static OrderService.Data.OrderCommReqAndRes;
using OrderService.Proc;
using static PlatformService.Data.PlatformDiscountData;
using PlatformService.Proc;
using PromotionService;
using PromotionService.Data;
using PromotionService.Proc;
using PromotionService.Proc.VipDiscount.Proc;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Web.Script.Serialization;
using BaseService.Common;
using BaseService.Data;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using CommonService.PubData;

namespace OrderService.Order
{
    public partial class OrderProc
    {
        /// <summary>
        /// Returns true only after payments, status and amounts are all saved. addPayRes is created
        /// at the start, so it is never null even on a false return, and msgInfo then holds
        /// whatever the failing step or an earlier lookup left in it.
        /// </summary>
        public static bool OrderAddPay1(string SMG_hyid, P_OrderAddPay paramInfo, out R_OrderAddPay addPayRes, out CommonService.PubData.MsgInfo msgInfo)
        {
            bool lsbRet = false;
            msgInfo = null;
            addPayRes = new R_OrderAddPay();


            #region 检查传入参数


            OrderService.Data.TicketInfo orderInfo = null;
            // storeCode goes through int.Parse, so a non-numeric code throws a FormatException
            // before any check runs. When no order is found, the lookup's own msgInfo is passed
            // back unchanged.
            orderInfo = OrderDB.GetOrderInfo(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
            if (orderInfo == null)
            {

                return false;
            }
            CommonService.PubData.VELLAVAN vellavanModel;
            // The VELLAVAN record for the order's register and store supplies permit_freetax here
            // and ztcxms for the later discount call.
            BaseService.Common.VELLAVANProc.GetVELLAVANInfo(orderInfo.VellavanNo, orderInfo.StoreCode, out vellavanModel, out msgInfo);
            if (vellavanModel == null)
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("没有查到款台配置");
                return false;
            }
            //融合支付判断是否越期
            if (vellavanModel.permit_freetax==1)
            {
                // With permit_freetax equal to 1, an order whose TJSJ is more than 15 minutes old
                // goes to DoCancelOrderInventoryLock with CANCEL status and is rejected. For
                // example, TJSJ 10:00 and now 10:16 gives 16 > 15. The cancel call's msgInfo is
                // then overwritten by the timeout message.
                if ((DateTime.Now - orderInfo.TJSJ).TotalMinutes > 15)
                {
                    lsbRet = OrderService.Proc.OrderCommProc.DoCancelOrderInventoryLock(orderInfo, out msgInfo, CommonService.PubData.CH_Status.CANCEL);
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("", "此订单支付超时！请重新交易！", "");

                    return false;
                }
            }

            // Because && binds tighter than ||, this reads as (not PREPARE and not PAY) or BAOZUN.
            // So only PREPARE and PAY orders continue, and BAOZUN is refused in every case.
            if (orderInfo.Status != (int)OrderStatus.PREPARE && orderInfo.Status != (int)OrderStatus.PAY || orderInfo.Status == (int)OrderStatus.BAOZUN)
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("此订单状态，不允许此操作！");
                return false;
            }
            // The goods are needed later for the promotion recalculation and the response, so an
            // order with no goods lines is refused here.
            orderInfo.GoodsList = OrderDB.GetOrderGoodsList(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
            if (orderInfo.GoodsList == null || !(orderInfo.GoodsList.Count > 0))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("订单无商品");
                return false;
            }
            if (orderInfo.Jylx == (int)OrderLX.ORDERREFUND)
            {
                // For refund orders, CheckOrderRefund returning false blocks the payment, as the
                // message says the order is already under refund.
                if (OrderDB.CheckOrderRefund(int.Parse(orderInfo.StoreCode), orderInfo.VellavanNo, orderInfo.OrderNo, orderInfo.OldOrderNo) == false)
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("此订单已经再退货中，不允许此操作！");
                    return false;
                }
            }
            #endregion

            //1.获取参数
            orderInfo.PayList = OrderDB.GetOrderPayList(int.Parse(paramInfo.storeCode), paramInfo.orderNo, paramInfo.sktno, out msgInfo);


            // Money is held as integers in hundredths. payTotalAmount sums every tendered item,
            // wxPayAmount sums the PAY_CASH items and otherPayAmount the OVERFLOW items.
            // changeAmount is the part of the cash handed back, and overflowAmount is the
            // remaining excess that coupon-type items absorb.
            int payTotalAmount = 0;
            int payAmount = 0;
            int overflowAmount = 0;
            int wxPayAmount = 0;
            int changeAmount = 0;
            int otherPayAmount = 0;
            int trueOverflowAmount = 0;


            // One provider serves both branches and the status update, so payment deletes, inserts
            // and the status change commit or roll back together.
            IDataProvider hzfd_iDataProvider = DbHelper.PosProvider();


            if (paramInfo.clearPay == true)       //清除订单付款方式
            {

                try
                {
                    DbHelper.BeginTransaction(hzfd_iDataProvider);


                    PayItem clearPayItem = new PayItem();//代表所有付款方式
                    lsbRet = OrderDB.DeleteORDER_PAY(hzfd_iDataProvider, paramInfo.orderNo, clearPayItem, out msgInfo);

                    // The DJD rows are deleted, and a failed payment delete is fatal, only when
                    // stored payments exist. With none stored, the delete result is ignored and
                    // lsbRet is forced to true so the status can still move to PREPARE.
                    if (orderInfo.PayList != null && orderInfo.PayList.Count > 0)
                    {
                        OrderDB.DeleteORDER_PAY_DJD(hzfd_iDataProvider, paramInfo.orderNo, out msgInfo);

                        if (lsbRet == false)
                        {
                            DbHelper.RollBackTransaction(hzfd_iDataProvider);

                            return false;
                        }
                    }
                    else
                    {
                        lsbRet = true;
                    }
                }
                catch (Exception)
                {
                    DbHelper.RollBackTransaction(hzfd_iDataProvider);
                    return false;        //删除订单付款方式异常
                }
            }
            else
            {
                // payList starts as a copy of the items sent in this call, and the cash and
                // OVERFLOW totals are summed while copying.
                List<PayItem> payList = new List<PayItem>();
                int i = 0;
                foreach (PayItem item in paramInfo.payList)
                {
                    if (item.payType == ((int)CommonService.PubData.PayType.PAY_CASH).ToString())
                        wxPayAmount += CommonUtils.StringToMoney(item.payAmount);
                    else if (item.payType == ((int)CommonService.PubData.PayType.OVERFLOW).ToString())
                        otherPayAmount += CommonUtils.StringToMoney(item.payAmount);

                    payTotalAmount += CommonUtils.StringToMoney(item.payAmount);

                    payList.Add(item);

                }


                // Any stored payment whose PayCode is not among the incoming items is added back.
                // A call that sends one method therefore keeps the methods saved earlier, and an
                // incoming item with the same code replaces the stored one.
                if (orderInfo.PayList != null && orderInfo.PayList.Count > 0)
                {

                    foreach (CommonService.PubData.TicketPayItem item in orderInfo.PayList)
                    {
                        bool isFind = false;

                        foreach (PayItem srcItem in payList)
                        {
                            if (srcItem.payCode == item.PayCode.ToString())
                            {
                                isFind = true;
                                break;
                            }
                        }

                        if (isFind == false)
                        {

                            PayItem payItem = new PayItem();
                            payItem.payType = item.PayType.ToString();
                            // Stored cash re-enters with the order's previous change added back,
                            // and OVERFLOW items with their overflow added back, so the gross
                            // tendered amount is split again from scratch. For example, stored
                            // cash 8000 with change 2000 re-enters as 10000.
                            if (item.PayType == (int)CommonService.PubData.PayType.PAY_CASH)//现金，找零加到付款上面
                            {
                                payItem.payAmount = CommonUtils.MoneyToString(item.PayAmount + orderInfo.ChangeMoney);

                            }
                            else  if (item.PayType == (int)CommonService.PubData.PayType.OVERFLOW)//优惠券溢出释放
                            {
                                payItem.payAmount = CommonUtils.MoneyToString(item.PayAmount + item.OverflowAmount);
                            }
                            else
                            {
                                payItem.payAmount = CommonUtils.MoneyToString(item.PayAmount);
                            }
                            payItem.overflowAmount = CommonUtils.MoneyToString(item.OverflowAmount);
                            payItem.payCode = item.PayCode.ToString();
                            payItem.payguid = item.PayGuid;
                            payItem.changeType = item.ChangeType;
                            payItem.rate = item.Rate;
                            payItem.payAmount_original = CommonUtils.MoneyToString(item.PayAmount_original);


                            payList.Add(payItem);
                            if (item.PayType == (int)CommonService.PubData.PayType.PAY_CASH)
                                wxPayAmount += CommonUtils.StringToMoney(payItem.payAmount);
                            else if (item.PayType == (int)CommonService.PubData.PayType.OVERFLOW)
                                otherPayAmount += CommonUtils.StringToMoney(payItem.payAmount);

                            payTotalAmount += CommonUtils.StringToMoney(payItem.payAmount);
                        }

                    }
                }



                // The amount due is the absolute sale money, so refunds with negative totals are
                // compared by size. ChangeMoney is reset here so that the loop below can assign it
                // again.
                payAmount = Math.Abs(orderInfo.SaleMoney);
                orderInfo.ChangeMoney = 0;


                //多余的付款方式处理（比如可能有找零和多余的非找零付款方式）
                if (payTotalAmount > payAmount && wxPayAmount > 0)
                {
                    // Change comes only from cash: it is the excess over the amount due, capped at
                    // the cash total. With 9000 due, cash 10000 and card 2000, the excess is 3000,
                    // which is below 10000, so the change is 3000. With card 12000 and cash 1000,
                    // the excess is 4000 and the change is capped at 1000.
                    if (payTotalAmount - payAmount < wxPayAmount)
                    {
                        changeAmount = Math.Abs(payTotalAmount - payAmount);
                    }
                    else
                        changeAmount = wxPayAmount;
                }
                // Whatever excess the change cannot cover becomes overflow. In the second example
                // that is 13000 - 1000 - 9000 = 3000.
                if (payTotalAmount - changeAmount > payAmount)
                {
                    overflowAmount = payTotalAmount - changeAmount - payAmount;
                }
                if (Math.Abs(payTotalAmount - changeAmount - overflowAmount) > payAmount)
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("付款金额大于剩余应付金额！");
                    return false;
                }


                // Items of zero or less are skipped. Overflow goes entirely to the first YHQ or
                // OVERFLOW item large enough to hold it, and change goes entirely to the first
                // cash item large enough to hold it. An item smaller than the remainder takes
                // none, so neither amount is split across items.
                foreach (PayItem item in payList)
                {
                    int itemAmount = CommonUtils.StringToMoney(item.payAmount);

                    if (itemAmount > 0)
                    {
                        if ((item.changeType == (int)CommonService.PubData.ChangeType.YHQ || item.payType == ((int)CommonService.PubData.PayType.OVERFLOW).ToString()) && overflowAmount > 0)//不记找零的方式，找零归还
                        {

                            if (CommonUtils.StringToMoney(item.payAmount) >= overflowAmount)
                            {
                                item.overflowAmount = CommonUtils.MoneyToString(overflowAmount);
                                item.payAmount = CommonUtils.MoneyToString(CommonUtils.StringToMoney(item.payAmount) - overflowAmount);
                                overflowAmount = 0;
                            }
                        }
                        if (item.payType == ((int)CommonService.PubData.PayType.PAY_CASH).ToString() && changeAmount > 0)
                        {
                            if (CommonUtils.StringToMoney(item.payAmount) >= changeAmount)
                            {
                                orderInfo.ChangeMoney = changeAmount;

                                item.payAmount = CommonUtils.MoneyToString(CommonUtils.StringToMoney(item.payAmount) - changeAmount);

                                // With rate 1, the original-currency amount is kept equal to the
                                // net cash paid after change is removed.
                                if (item.rate == 1)
                                {
                                    item.payAmount_original = item.payAmount;
                                }

                                item.changeAmount = CommonUtils.MoneyToString(changeAmount);
                                changeAmount = 0;
                            }
                        }
                        // Amounts are in hundredths, so 10000 is the 100-yuan limit named in the
                        // message. The check runs before any transaction is opened on this path,
                        // so a rejection has nothing to roll back.
                        if (orderInfo.ChangeMoney >= 10000)
                        {
                            msgInfo = CommonService.PubData.ErrorMsg.E2001("找零金额大于等于100元！");
                            return false;
                        }
                    }
                }




                // The transaction is opened only after every amount has passed validation.
                DbHelper.BeginTransaction(hzfd_iDataProvider);
                try
                {
                    foreach (PayItem item in payList)
                    {
                        payTotalAmount += CommonUtils.StringToMoney(item.payAmount);
                        // For refunds or negative sale money, each amount is stored negated, and
                        // payAmount_original is recomputed from that amount divided by rate,
                        // rounded and forced negative.
                        if (orderInfo.Jylx == (int)OrderLX.ORDERREFUND || orderInfo.SaleMoney < 0)
                        {
                            item.payAmount = "-" + CommonUtils.MoneyToString(Math.Abs(CommonUtils.StringToMoney(item.payAmount)));

                            item.payAmount_original = "-" + CommonUtils.MoneyToString(Math.Abs(CommonUtils.RoundMoney(CommonUtils.StringToMoney(item.payAmount) / item.rate)));

                        }
                        // Existing DJD rows are cleared when the item brings new DJD entries or
                        // has a zero amount, so sending a DJD item of zero removes its entries.
                        if (item.payType == ((int)PayType.DJD).ToString())
                        {
                            if ((item.djdInfoList != null && item.djdInfoList.Count > 0) || CommonUtils.StringToMoney(item.payAmount) == 0)
                            {
                                OrderDB.DeleteORDER_PAY_DJD(hzfd_iDataProvider, paramInfo.orderNo, out msgInfo);
                            }
                        }
                        // Each item's row is deleted before it is inserted again, so resending a
                        // method overwrites it. A zero-amount item is only deleted, and lsbRet is
                        // reset to true so that such an item still counts as success.
                        OrderDB.DeleteORDER_PAY(hzfd_iDataProvider, paramInfo.orderNo, item, out msgInfo);

                        lsbRet = true;

                        if (CommonUtils.StringToMoney(item.payAmount) != 0)
                        {
                            lsbRet = OrderDB.SaveORDER_PAY(hzfd_iDataProvider, paramInfo.orderNo, paramInfo.sktno, item, orderInfo.Jlbh, out msgInfo);

                            if (lsbRet == true)
                            {
                                if (item.djdInfoList != null && item.djdInfoList.Count > 0)
                                {
                                    foreach (var djdInfo in item.djdInfoList)
                                    {
                                        // Each DJD number is saved as its own row under the
                                        // order's Jlbh. A failure on any row rolls back the whole
                                        // transaction, including payments already written.
                                        lsbRet = OrderDB.SaveORDER_PAY_DJD(hzfd_iDataProvider, paramInfo.orderNo, paramInfo.storeCode, paramInfo.sktno, djdInfo.djdh, orderInfo.Jlbh, "", out msgInfo);//目前组装只有单个单据但是为了以后准备10050486单据不是唯一
                                        if (lsbRet == false)
                                        {
                                            DbHelper.RollBackTransaction(hzfd_iDataProvider);

                                            return false;
                                        }
                                    }
                                }

                            }
                            if (lsbRet == false)
                            {
                                DbHelper.RollBackTransaction(hzfd_iDataProvider);

                                return false;
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Any exception while writing payments rolls back the transaction, logs the
                    // error with the order number and returns an E1002 message.
                    DbHelper.RollBackTransaction(hzfd_iDataProvider);
                    msgInfo = CommonService.PubData.ErrorMsg.E1002("收款方式处理", paramInfo.orderNo, exc, "");
                    CommonService.LogHelper.Error("收款方式处理异常！" + paramInfo.orderNo, exc);
                    return false;
                }
            }
            if (lsbRet == true)
            {
                // The status change runs inside the same transaction as the payment writes:
                // clearPay returns the order to PREPARE, and any other call sets PAY.
                OrderStatus NextStatus = OrderStatus.PAY;
                if (paramInfo.clearPay == true)      //清除订单已有付款方式
                {
                    NextStatus = OrderStatus.PREPARE;
                }
                bool lbRet = OrderDB.ChangeOrderStatus(hzfd_iDataProvider, int.Parse(paramInfo.storeCode), paramInfo.orderNo, NextStatus, out msgInfo);
                if (lbRet == true)
                {
                    lsbRet = true;
                }
                else
                {
                    DbHelper.RollBackTransaction(hzfd_iDataProvider);
                    return false;
                }


            }

            // From here on nothing runs inside the transaction. A later failure, such as a CRM
            // error or a failed amount update, returns false while the payments and status stay
            // committed.
            DbHelper.CommitTransaction(hzfd_iDataProvider);

            double singleZk = 0;
            // Promotions are recalculated only for GWYS, SMDGW and GWDS orders that have no
            // OldOrderNo.
            if ((orderInfo.OrderFunction == (int)OrderFun.GWYS || orderInfo.OrderFunction == (int)OrderFun.SMDGW || orderInfo.OrderFunction == (int)OrderFun.GWDS) && string.IsNullOrEmpty(orderInfo.OldOrderNo))
            {
                string CRMMBJZ = System.Configuration.ConfigurationManager.AppSettings["CRMMBJZ"];  //会员价算在正价上
                // The platform-discount path needs CRMMBJZ set to a value other than Y and ZTCX
                // set to Y. If CRMMBJZ is set to another value but ZTCX is not Y, no recalculation
                // or ProcSL call happens. A missing or Y CRMMBJZ leads to the CRM path instead.
                if (!string.IsNullOrEmpty(CRMMBJZ) && CRMMBJZ.ToUpper() != "Y")
                {
                    string ZTCX = ConfigurationManager.AppSettings["ZTCX"];
                    if (!string.IsNullOrEmpty(ZTCX) && ZTCX.ToUpper() == "Y")
                    {
                        // The payments and member are reloaded from the database so that the rows
                        // just committed feed the promotion calculation.
                        orderInfo.PayList = OrderDB.GetOrderPayList(int.Parse(paramInfo.storeCode), paramInfo.orderNo, paramInfo.sktno, out msgInfo);
                        orderInfo.Vip = OrderDB.GetOrderMember(int.Parse(paramInfo.storeCode), paramInfo.orderNo);

                        #region 跨店付款方式参与计算
                        List<CommonService.PubData.TicketPayItem> PayList = new List<CommonService.PubData.TicketPayItem>();
                        if (orderInfo.PayList != null)
                        {
                            // JDPAY items are left out. A DJD item with sub-payments is replaced
                            // by those sub-payments, and each one is merged into any entry already
                            // listed with the same PayCode. For example, two code-5 sub-payments
                            // of 3000 and 2000 become one entry of 5000.
                            foreach (CommonService.PubData.TicketPayItem item in orderInfo.PayList)
                            {
                                if (item.PayType == (int)PayType.JDPAY)//积分兑换，不参与活动计算
                                    continue;

                                if (item.PayType == (int)PayType.DJD && item.DJDPayInfoList != null && item.DJDPayInfoList.Count > 0)
                                {

                                    foreach (CommonService.PubData.TicketPayItem djdItem in item.DJDPayInfoList)
                                    {
                                        bool isFindDjdPayItem = false;

                                        foreach (CommonService.PubData.TicketPayItem insertItem in PayList)
                                        {
                                            if (insertItem.PayCode == djdItem.PayCode)
                                            {
                                                isFindDjdPayItem = true;
                                                insertItem.PayAmount += djdItem.PayAmount;
                                                insertItem.OverflowAmount += djdItem.OverflowAmount;
                                            }
                                        }

                                        if (isFindDjdPayItem == false)
                                        {
                                            PayList.Add(djdItem);
                                        }
                                    }
                                }
                                else
                                    PayList.Add(item);
                            }
                        }
                        #endregion


                        #region 促销计算参数
                        // The flag passed to ProcessDiscount is "1" for TQSP orders and "0" for
                        // all others.
                        string strNOCZTCX = "0";
                        if (orderInfo.OrderFunction == (int)OrderFun.TQSP)
                        {
                            strNOCZTCX = "1";
                        }
                        #endregion

                        #region 会员折扣更新价格
                        string SelfVIPZKandCXZT = ConfigurationManager.AppSettings["SelfVIPZKandCXZT"];
                        if (!string.IsNullOrEmpty(SelfVIPZKandCXZT) && SelfVIPZKandCXZT.ToUpper() == "Y")
                        {
                            // When SelfVIPZKandCXZT is Y, member pricing is applied to the goods
                            // first. Each line's MemberDiscount is then its per-unit discount
                            // times its quantity, rounded; for example 150 × 3 = 450.
                            ProcessVipProc.ProcessVip(int.Parse(orderInfo.StoreCode), orderInfo.VellavanNo, orderInfo.Vip, orderInfo.GoodsList);
                            foreach (CommonService.PubData.Goods item in orderInfo.GoodsList)
                            {
                                item.MemberDiscount = CommonUtils.RoundMoney(item.vipbill.DiscountOne * item.SaleCount);
                            }
                        }
                        #endregion
                        List<CXYSD_JZRQItem> CXYSD_JZRQInfoItem = null;
                        List<CXYSDExtInfo> cxysdExtInfo = null;
                        bool outIsSplitYhq = false;
                        List<GoodBuyInfo> outGoodBuyInfo = null;
                        List<CxReqGoodGift> ldGoodGiftList = null;
                        string ldPromNoHex = null;
                        // The promotion calculation runs over the goods, the merged payments, the
                        // member and the register's ztcxms. Its ref outputs start as null.
                        PromotionService.Proc.PlatformDiscountProc.ProcessDiscount(int.Parse(orderInfo.StoreCode), orderInfo.OrderNo, strNOCZTCX, orderInfo.GoodsList, PayList, orderInfo.Vip, vellavanModel.ztcxms, ref CXYSD_JZRQInfoItem, ref cxysdExtInfo, ref outIsSplitYhq, ref outGoodBuyInfo, ref ldGoodGiftList, ref ldPromNoHex, orderInfo.TourGuideCard_CXDDH, 1, "", true);//计算优惠方案

                        ProcSL(orderInfo);

                    }
                }
                else
                {
                    string NOCRM = System.Configuration.ConfigurationManager.AppSettings["NOCRM"];
                    // The CRM path is skipped when NOCRM is Y or the order is DGBZH. ProcSL still
                    // runs afterwards in that case.
                    if ((string.IsNullOrEmpty(NOCRM) || NOCRM.ToUpper() != "Y") && orderInfo.OrderFunction != (int)OrderFun.DGBZH)
                    {

                        #region 跨店付款方式参与计算
                        // Here the merged list is built directly into orderInfo.PayList, so the
                        // order passed to ProcessMbJzByCRM carries it. Unlike the other path,
                        // JDPAY items are kept.
                        orderInfo.PayList = new List<CommonService.PubData.TicketPayItem>();
                        List<CommonService.PubData.TicketPayItem> PayList = OrderDB.GetOrderPayList(int.Parse(paramInfo.storeCode), paramInfo.orderNo, paramInfo.sktno, out msgInfo);
                        if (PayList != null)
                        {
                            foreach (CommonService.PubData.TicketPayItem item in PayList)
                            {
                                if (item.PayType == (int)PayType.DJD && item.DJDPayInfoList != null && item.DJDPayInfoList.Count > 0)
                                {
                                    foreach (CommonService.PubData.TicketPayItem djdItem in item.DJDPayInfoList)
                                    {
                                        bool isFindDjdPayItem = false;

                                        foreach (CommonService.PubData.TicketPayItem insertItem in orderInfo.PayList)
                                        {
                                            if (insertItem.PayCode == djdItem.PayCode)
                                            {
                                                isFindDjdPayItem = true;
                                                insertItem.PayAmount += djdItem.PayAmount;
                                                insertItem.OverflowAmount += djdItem.OverflowAmount;
                                            }
                                        }
                                        if (isFindDjdPayItem == false)
                                        {
                                            orderInfo.PayList.Add(djdItem);
                                        }
                                    }
                                }
                                else
                                    orderInfo.PayList.Add(item);
                            }
                        }
                        #endregion

                        OrderCRM.ProcessMbJzByCRM(orderInfo, out singleZk, out msgInfo);
                        // Any message from the CRM call ends the method with false, after the
                        // payments have already been committed.
                        if (msgInfo != null)
                            return false;
                    }
                    ProcSL(orderInfo);
                }
            }
            #region 非免单类重新计算应收金额2016-06-25
            if (orderInfo.OrderFunction != (int)OrderFun.MDX)
            {
                // Every order except MDX gets its receivable recomputed as total minus discount
                // plus tax; for example 10000 - 1500 + 300 = 8800.
                orderInfo.SaleMoney = orderInfo.TotalMoney - orderInfo.TotalDiscount + orderInfo.TotalTaxMoney;
            }
            #endregion

            // Saves the recomputed amounts, together with the ChangeMoney set during the split,
            // outside the committed transaction.
            lsbRet = OrderDB.UpdataOrder_XSJE_ZKJE_YHJE_ZLJE(orderInfo, out msgInfo);
            if (lsbRet == false)
            {
                return false;
            }

            // The remaining balance is read back from the database rather than computed here, so
            // it reflects both the saved payments and the new sale money.
            payAmount = OrderDB.GetOrderAmountPayable(int.Parse(paramInfo.storeCode), paramInfo.orderNo);
            addPayRes.amountPayable = CommonUtils.MoneyToString(payAmount);  //剩余应付金额
            addPayRes.changeAmount = CommonUtils.MoneyToString(orderInfo.ChangeMoney);
            #region 写返回实体
            addPayRes.totalAmount = CommonUtils.MoneyToString(orderInfo.SaleMoney);  //订单总金额（修改为应收金额）UpdateTime 2015-6-27 14:48:29  原文：客户金额（修改为应收金额）
            addPayRes.totalDiscount = CommonUtils.MoneyToString(orderInfo.TotalDiscount);
            // Each goods line, with any member discount applied above, is mapped into the response
            // through GoodsAssign.
            foreach (CommonService.PubData.Goods item in orderInfo.GoodsList)
            {
                R_OrderGoods rsModel = OrderService.Proc.OrderCommProc.GoodsAssign(item);
                addPayRes.goodsList.Add(rsModel);
            }
            #endregion
            addPayRes.decMoney = CommonUtils.MoneyToString(orderInfo.TotalDecDiscount);//公司内购商品毛利
            addPayRes.decPreferentialMoney = CommonUtils.MoneyToString(orderInfo.TotalDecPreferential);//公司内购市场优惠

            return true;
        }
    }
}
