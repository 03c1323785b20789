/*
 * Applies member discounts to cart lines. The public overload prices each line at goods.Price; the
 * internal overload takes a per-line base price, where null skips the line. Every line's member
 * discount is reset first, and processing stops there if there is no member or the card cannot
 * discount. Otherwise the card type's rules are loaded once, and each line gets its most specific
 * rule via MatchRule, applied by ApplyRule.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CommonService;
using CommonService.CrmData;
using CommonService.PubData;
using CommonService.Utils.Db;
using PromotionService.Data;

namespace PromotionService.Proc.VipDiscount.Proc
{
    /// <summary>
    /// 会员折扣：按会员卡类型取门店有效的会员折扣规则，商品规则优先于柜组规则，柜组规则优先于全场规则
    /// </summary>
    public class ProcessVipProc
    {
        /// <summary>
        /// 计算会员折扣，结果写入每个商品的 vipbill（单件优惠 DiscountOne）和 MemberDiscount
        /// </summary>
        public static void ProcessVip(int storeId, string sktno, VipCard vip, List<Goods> goodsList)
        {
            ProcessVip(storeId, sktno, vip, goodsList, goods => goods.Price);
        }

        /// <summary>
        /// 按规则计算会员折扣，basePrice 给出每个商品计算折扣的单价（为空的商品不计算）
        /// </summary>
        internal static void ProcessVip(int storeId, string sktno, VipCard vip, List<Goods> goodsList, Func<Goods, int?> basePrice)
        {
            if (goodsList == null)
            {
                return;
            }
            foreach (Goods goods in goodsList)
            {
                // The reset runs before the member check, so calling with a null vip clears all
                // member discounts.
                goods.vipbill = new VipDiscountBill();
                goods.MemberDiscount = 0;
                goods.IRefNo_HY = 0;
            }
            if (vip == null || !vip.canDiscount)
            {
                return;
            }
            DataTable dt;
            try
            {
                dt = PromotionRuleDB.GetVipRules(storeId, vip.cardTypeId);
            }
            catch (Exception ex)
            {
                // sktno is used only in this log message.
                LogHelper.Error("会员折扣规则查询异常！款台：" + sktno, ex);
                return;
            }
            if (dt == null || dt.Rows.Count == 0)
            {
                return;
            }
            foreach (Goods goods in goodsList)
            {
                DataRow rule = MatchRule(dt, goods);
                // basePrice is called for every line, including lines that have no matching rule.
                int? price = basePrice(goods);
                if (rule == null || price == null)
                {
                    continue;
                }
                ApplyRule(goods, rule, price.Value);
            }
        }

        /// <summary>
        /// 取最匹配的规则：指定商品 &gt; 指定柜组 &gt; 不限
        /// </summary>
        internal static DataRow MatchRule(DataTable dt, Goods goods)
        {
            DataRow best = null;
            int bestLevel = -1;
            foreach (DataRow row in dt.Rows)
            {
                int spId = DbUtils.GetInt(row["SP_ID"]);
                int deptId = DbUtils.GetInt(row["DEPTID"]);
                int level;
                // A goods-specific row matches only that goods id, whatever its DEPTID, and ranks
                // above dept and store-wide rows.
                if (spId != 0)
                {
                    if (spId != goods.Id) continue;
                    level = 2;
                }
                else if (deptId != 0)
                {
                    if (deptId != goods.DeptId) continue;
                    level = 1;
                }
                else
                {
                    level = 0;
                }
                // The strict comparison keeps the first row at a given level. Because rows come
                // ordered by BILLID, INX, ties go to the lowest BILLID. Example: a store-wide row
                // and a matching dept row give the dept row.
                if (level > bestLevel)
                {
                    best = row;
                    bestLevel = level;
                }
            }
            return best;
        }

        /// <summary>
        /// 按折扣率计算单件会员优惠，basePrice 为参与折扣的单价
        /// </summary>
        internal static void ApplyRule(Goods goods, DataRow rule, int basePrice)
        {
            double rate = DbUtils.GetDouble(rule["ZKL"]);
            VipDiscountBill bill = new VipDiscountBill();
            bill.BillId = DbUtils.GetInt(rule["BILLID"]);
            bill.Inx = DbUtils.GetInt(rule["INX"]);
            bill.Refno = bill.BillId;
            bill.DiscountRate = rate;
            // Example: base price 1000 at ZKL 0.95 gives 50 per piece, and a sale count of 3 gives
            // a MemberDiscount of 150. The per-piece amount is rounded first, then the total is
            // rounded again because SaleCount is a double.
            bill.DiscountOne = PromotionRuleDB.Round(basePrice * (1 - rate));
            bill.DiscountMoneyOne = bill.DiscountOne;
            goods.vipbill = bill;
            goods.IRefNo_HY = bill.BillId;
            goods.MemberDiscount = PromotionRuleDB.Round(bill.DiscountOne * goods.SaleCount);
        }
    }
}
