/*
 * Order cancellation, saving of CRM checkout results, and spreading of tax, discount and payment
 * amounts over pay items and goods. The two database methods open a POS provider and run their
 * writes in one transaction. They roll back on a false result or an exception and report through
 * msgInfo. The three proportion methods work in memory on integer amounts, giving each entry a
 * rounded share by ratio; where the last entry takes the remainder, the shares add up exactly to
 * the total. ProportionPaymentToGoods builds the GoodsPamentData list whose Yhje values
 * ProportionPreferentialMoneyToGoods can consume.
 */
using System;
using System.Collections.Generic;
using CommonService.CrmData;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using CrmService.Data;
using DataProvider;
using OrderService.Data;
using static OrderService.Data.OrderCommReqAndRes;

namespace OrderService.Order
{
    public partial class OrderProc
    {
        /// <summary>
        /// 订单撤销：已完成的订单不允许撤销，已付过款的订单须先退款
        /// </summary>
        public static bool OrderCancel(BaseOrderInfo paramInfo, out MsgInfo msgInfo)
        {
            // int.Parse runs outside any try, so a non-numeric storeCode throws to the caller. A
            // null ticket returns false with the msgInfo that GetOrderInfo produced.
            TicketInfo ticketInfo = OrderDB.GetOrderInfo(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
            if (ticketInfo == null)
            {
                return false;
            }
            if (ticketInfo.Status == (int)OrderStatus.FINISH)
            {
                msgInfo = ErrorMsg.E2001("此订单已完成，不允许撤销！");
                return false;
            }
            //撤销过
            if (ticketInfo.Status == (int)OrderStatus.CANCEL)
            {
                // An already cancelled order returns true without writing, so the call can be
                // repeated.
                return true;
            }
            // A null pay list is treated like an empty one, so cancellation goes on.
            List<TicketPayItem> payedList = OrderDB.GetOrderPayList(int.Parse(paramInfo.storeCode), paramInfo.orderNo, ticketInfo.VellavanNo, out msgInfo);
            if (payedList != null && payedList.Count > 0)
            {
                msgInfo = ErrorMsg.E2001("此订单已付过款，不允许撤销！");
                return false;
            }
            IDataProvider provider = DbHelper.PosProvider();
            try
            {
                // The status change is the only write and is committed only when ChangeOrderStatus
                // returns true.
                DbHelper.BeginTransaction(provider);
                if (!OrderDB.ChangeOrderStatus(provider, int.Parse(paramInfo.storeCode), paramInfo.orderNo, OrderStatus.CANCEL, out msgInfo))
                {
                    DbHelper.RollBackTransaction(provider);
                    return false;
                }
                DbHelper.CommitTransaction(provider);
            }
            catch (Exception ex)
            {
                DbHelper.RollBackTransaction(provider);
                msgInfo = ErrorMsg.E1002("订单撤销", "", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 保存CRM结账返回信息：返券、待返券，以及预结算返回的退券
        /// </summary>
        public static bool SaveCRM_CHECKOUT(VELLAVAN vellavan, JsCrmReturnParamFromCheckOut checkOut, TicketInfo ticketInfo, out MsgInfo msgInfo,
            JsCrmReturnParamfromJmPrepareCheckOut prepareCheckOut)
        {
            msgInfo = null;
            // A non-numeric StoreCode throws here, before the try, straight to the caller.
            int storeId = int.Parse(ticketInfo.StoreCode);
            IDataProvider provider = DbHelper.PosProvider();
            try
            {
                DbHelper.BeginTransaction(provider);
                // result chains the three saves: each runs only if the earlier ones succeeded, and
                // null or empty lists are skipped. With nothing to save, the transaction commits
                // with no writes.
                bool result = true;
                if (checkOut.OfferCouponListCheckout != null && checkOut.OfferCouponListCheckout.Count > 0)
                {
                    result = OrderDB.SaveORDER_OfferCoupon(vellavan, provider, storeId, ticketInfo.OrderNo, checkOut.OfferCouponListCheckout, out msgInfo);
                }
                if (result && checkOut.CrmSaleMoneyLeftWhenPromCalc != null && checkOut.CrmSaleMoneyLeftWhenPromCalc.Count > 0)
                {
                    result = OrderDB.SaveORDER_WaitOfferCoupon(provider, storeId, ticketInfo.OrderNo, checkOut.CrmSaleMoneyLeftWhenPromCalc, out msgInfo);
                }
                // prepareCheckOut may be null. A null checkOut throws inside the try and ends in a
                // rollback with an E1002 message.
                if (result && prepareCheckOut != null && prepareCheckOut.OfferBackCouponList != null && prepareCheckOut.OfferBackCouponList.Count > 0)
                {
                    result = OrderDB.SaveORDER_OfferBackCoupon(provider, storeId, ticketInfo.OrderNo, prepareCheckOut.OfferBackCouponList, out msgInfo);
                }
                // A failed save rolls back every earlier save of this call and keeps the msgInfo
                // from the failing save.
                if (!result)
                {
                    DbHelper.RollBackTransaction(provider);
                    return false;
                }
                DbHelper.CommitTransaction(provider);
            }
            catch (Exception ex)
            {
                DbHelper.RollBackTransaction(provider);
                msgInfo = ErrorMsg.E1002("保存CRM结账信息", "", ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// 将征税金额按付款金额比例分摊到各付款方式（PayAmount_tax_share），最后一笔取余数
        /// </summary>
        public static void ProportionTaxMoneyToPay(TicketInfo ticketInfo)
        {
            if (ticketInfo.PayList == null || ticketInfo.PayList.Count == 0)
            {
                return;
            }
            int taxMoney = ticketInfo.TotalTaxMoney;
            int payMoney = 0;
            foreach (TicketPayItem pay in ticketInfo.PayList)
            {
                payMoney += pay.PayAmount;
            }
            int assigned = 0;
            for (int i = 0; i < ticketInfo.PayList.Count; i++)
            {
                TicketPayItem pay = ticketInfo.PayList[i];
                // Zero tax or zero total payment gives every item a zero share and avoids dividing
                // by zero.
                if (taxMoney == 0 || payMoney == 0)
                {
                    pay.PayAmount_tax_share = 0;
                }
                else if (i == ticketInfo.PayList.Count - 1)
                {
                    // Example: tax 100 over three payments of 500 each gives 100*500/1500 = 33.3,
                    // rounded to 33 twice. The last item takes 100 - 66 = 34, so the shares sum
                    // exactly to the tax.
                    pay.PayAmount_tax_share = taxMoney - assigned;
                }
                else
                {
                    pay.PayAmount_tax_share = CommonUtils.RoundMoney((double)taxMoney * pay.PayAmount / payMoney);
                    assigned += pay.PayAmount_tax_share;
                }
            }
        }

        /// <summary>
        /// 将优惠金额（纸质优惠券3、类型24的付款）分配至商品（Preferential_NOMD）。
        /// 已有商品优惠分摊信息时按分摊信息的优惠金额记入
        /// </summary>
        public static void ProportionPreferentialMoneyToGoods(List<GoodsPamentData> goodsPamentDataList, TicketInfo ticketInfo, List<RSaleBillArticleCoupon> articleCouponList)
        {
            if (ticketInfo.GoodsList == null || ticketInfo.GoodsList.Count == 0)
            {
                return;
            }
            // When payment shares are given, each item's discount is the sum of its Yhje minus
            // DecreasePreferential, and the pay list is ignored. Items whose Yhje sums to zero
            // keep their old value. Here Preferential_NOMD is overwritten, while the ratio branch
            // below adds to it.
            if (goodsPamentDataList != null && goodsPamentDataList.Count > 0)
            {
                foreach (Goods goods in ticketInfo.GoodsList)
                {
                    int yhje = 0;
                    foreach (GoodsPamentData data in goodsPamentDataList)
                    {
                        if (data.GoodsGuid == goods.GoodsGuid)
                        {
                            yhje += data.Yhje;
                        }
                    }
                    if (yhje != 0)
                    {
                        goods.Preferential_NOMD = yhje - goods.DecreasePreferential;
                    }
                }
                return;
            }
            if (ticketInfo.PayList == null || ticketInfo.PayList.Count == 0)
            {
                return;
            }
            int preferentialTotalMoney = 0;
            int skfsMoney = 0;
            foreach (TicketPayItem pay in ticketInfo.PayList)
            {
                skfsMoney += pay.PayAmount;
                // Only pay types 3 and 24 count as discount, but every payment counts toward the
                // total.
                if (pay.PayType == 3 || pay.PayType == 24)
                {
                    preferentialTotalMoney += pay.PayAmount;
                }
            }
            if (preferentialTotalMoney == 0 || skfsMoney == 0)
            {
                return;
            }
            // Ratio of discount payments to all payments, e.g. 200 out of 1000 gives 0.2.
            double moneyQuality = (double)preferentialTotalMoney / skfsMoney;
            int assigned = 0;
            for (int i = 0; i < ticketInfo.GoodsList.Count; i++)
            {
                Goods goods = ticketInfo.GoodsList[i];
                // Every item except the last gets (SaleMoney - PreferentialMoney) times the ratio,
                // rounded; the last item gets what is left. Example: ratio 0.2 and nets of 600 and
                // 400 give 120, then 200 - 120 = 80.
                int share = i == ticketInfo.GoodsList.Count - 1 ? preferentialTotalMoney - assigned
                    : CommonUtils.RoundMoney((goods.SaleMoney - goods.PreferentialMoney) * moneyQuality);
                goods.Preferential_NOMD += share;
                assigned += share;
            }
        }

        /// <summary>
        /// 将付款明细按商品金额比例分配至商品，最后一个商品取余数；
        /// CRM返回了券在商品上的分摊（RSaleBillArticleCoupon）的券付款按CRM的分摊记入
        /// </summary>
        public static List<GoodsPamentData> ProportionPaymentToGoods(TicketInfo ticketInfo, List<RSaleBillArticleCoupon> articleCouponList, List<GoodsPamentData> goodsPamentDataList = null)
        {
            // The result holds one entry per pay item per goods item, grouped by pay item. It is
            // empty when either list is null or empty.
            List<GoodsPamentData> moneybox = new List<GoodsPamentData>();
            if (ticketInfo.PayList == null || ticketInfo.PayList.Count == 0 || ticketInfo.GoodsList == null || ticketInfo.GoodsList.Count == 0)
            {
                return moneybox;
            }
            // The ratio base is gross SaleMoney; PreferentialMoney is not deducted here, unlike in
            // the discount split.
            int goodsMoney = 0;
            foreach (Goods goods in ticketInfo.GoodsList)
            {
                goodsMoney += goods.SaleMoney;
            }
            foreach (TicketPayItem pay in ticketInfo.PayList)
            {
                // Coupon shares match when CouponType equals the pay item's Yhqid. If any share
                // matches, every goods item of this payment takes its amount from CRM instead of
                // from the ratio.
                List<RSaleBillArticleCoupon> couponShares = articleCouponList == null ? null
                    : articleCouponList.FindAll(c => c.CouponType == pay.Yhqid);
                int assigned = 0;
                for (int i = 0; i < ticketInfo.GoodsList.Count; i++)
                {
                    Goods goods = ticketInfo.GoodsList[i];
                    GoodsPamentData data = new GoodsPamentData();
                    data.Id = pay.PayCode;
                    data.GoodsId = goods.Id;
                    data.GoodsGuid = goods.GoodsGuid;
                    data.Inx = goods.SubGoodsInx;
                    data.TckInx = goods.SubTicktInx;
                    data.DeptId = goods.DeptId;
                    if (couponShares != null && couponShares.Count > 0)
                    {
                        // Goods are matched by CrmInx. A goods item with no CRM share keeps Skje
                        // 0, and no remainder is applied in this path, so the total follows CRM's
                        // amounts.
                        RSaleBillArticleCoupon share = couponShares.Find(c => c.ArticleInx == goods.CrmInx);
                        if (share != null)
                        {
                            // The CRM amount is scaled by 100 and rounded to an integer, e.g.
                            // 12.34 becomes 1234.
                            data.Skje = CommonUtils.RoundMoney(share.SharedMoney * 100);
                            data.Yqbl = share.SaleMoney_yqbl;
                            data.ShareRare = share.ShareRate;
                        }
                    }
                    else if (i == ticketInfo.GoodsList.Count - 1)
                    {
                        // The last goods item takes the remainder, so the shares add up to
                        // PayAmount. For example, 90 over goods of 200 and 100 gives 60 and then
                        // 30.
                        data.Skje = pay.PayAmount - assigned;
                    }
                    else if (goodsMoney != 0)
                    {
                        // When goodsMoney is zero, every goods item except the last stays at 0, so
                        // the last one takes the whole payment.
                        data.Skje = CommonUtils.RoundMoney((double)goods.SaleMoney * pay.PayAmount / goodsMoney);
                    }
                    assigned += data.Skje;
                    // When an earlier list is given, Yhje is carried over from the entry with the
                    // same pay code and goods GUID, so discounts survive a recomputed Skje.
                    if (goodsPamentDataList != null)
                    {
                        GoodsPamentData old = goodsPamentDataList.Find(d => d.Id == data.Id && d.GoodsGuid == data.GoodsGuid);
                        if (old != null)
                        {
                            data.Yhje = old.Yhje;
                        }
                    }
                    moneybox.Add(data);
                }
            }
            return moneybox;
        }
    }
}
