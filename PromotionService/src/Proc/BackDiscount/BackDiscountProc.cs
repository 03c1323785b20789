/*
 * Computes the back-office discount for one goods line. It first clears the line's previous
 * result, then takes the single best matching rule row. The discounted quantity is capped by
 * whatever remains of the rule's limit after usedCount. Both the per-piece and total discounts are
 * rounded to cents.
 */
using System;
using System.Data;
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Db;
using PromotionService.Data;

namespace PromotionService.Proc.BackDiscount
{
    /// <summary>
    /// 后台折扣（促销单）
    /// </summary>
    public class BackDiscountProc
    {
        /// <summary>
        /// 按柜组（可指定商品）取后台折扣单计算单个商品的后台折扣。
        /// usedCount 为本单此前已按该折扣单享受的数量，折扣单有限量（LIMITCOUNT &gt; 0）时只对剩余数量打折。
        /// </summary>
        public static void ProcessOneGoodsBackDiscount_GZ(int storeId, Goods goods, double usedCount)
        {
            if (goods == null)
            {
                return;
            }
            // The reset comes first so that a failed query or a missing rule leaves the line with
            // no back discount rather than an old one.
            goods.backdiscountbill = new BackDiscountBill();
            goods.BackDiscount = 0;
            goods.IRefNo_ZK = 0;
            DataTable dt;
            try
            {
                dt = PromotionRuleDB.GetBackRules(storeId, goods.DeptId, goods.Id);
            }
            catch (Exception ex)
            {
                LogHelper.Error("后台折扣单查询异常！", ex);
                return;
            }
            if (dt == null || dt.Rows.Count == 0)
            {
                return;
            }
            // The query's ordering makes the first row the goods-specific rule if one exists,
            // otherwise the dept rule.
            DataRow rule = dt.Rows[0];
            BackDiscountBill bill = new BackDiscountBill();
            bill.BillId = DbUtils.GetInt(rule["BILLID"]);
            bill.Inx = DbUtils.GetInt(rule["INX"]);
            bill.Refno = bill.BillId;
            bill.DiscountRate = DbUtils.GetDouble(rule["ZKL"]);
            bill.LimitCount = DbUtils.GetDouble(rule["LIMITCOUNT"]);

            double count = goods.SaleCount;
            if (bill.LimitCount > 0)
            {
                // Example: limit 5, used 3, sale count 4 gives min(4, 2) = 2. With used 6, max(0,
                // -1) gives 0.
                count = Math.Max(0, Math.Min(count, bill.LimitCount - usedCount));
            }
            bill.DiscountedCount = count;
            // ZKL is the payable fraction. Price 1000 at rate 0.8 gives 200 off per piece, and
            // with count 2 the total is 400. DiscountOne is not reduced by the limit cap.
            bill.DiscountOne = PromotionRuleDB.Round(goods.Price * (1 - bill.DiscountRate));
            bill.DiscountMoney = PromotionRuleDB.Round(goods.Price * count * (1 - bill.DiscountRate));
            goods.backdiscountbill = bill;
            // The bill is kept even when the amount is 0, but BackDiscount and IRefNo_ZK are only
            // set when there is an actual discount.
            if (bill.DiscountMoney != 0)
            {
                goods.BackDiscount = bill.DiscountMoney;
                goods.IRefNo_ZK = bill.BillId;
            }
        }
    }
}
