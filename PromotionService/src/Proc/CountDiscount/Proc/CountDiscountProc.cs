/*
 * Applies count-based discounts across a whole cart. It first sums the quantity of each goods id
 * over all lines. For each line it then picks the highest MINCOUNT tier that this total reaches.
 * The tier's MAXCOUNT quantity is shared out line by line in list order through a
 * remaining-quantity counter per goods. A matched line's BackDiscount and backdiscountbill are
 * overwritten. DiscountProc skips lines with DiscountCount > 0, so this step must run before it
 * for that exclusion to apply.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Db;
using PromotionService.Data;

namespace PromotionService.Proc.CountDiscount.Proc
{
    /// <summary>
    /// 计数折扣：同一商品在本单的数量达到起点数量 MINCOUNT 时，按折扣率打折，最多 MAXCOUNT 件（0 不限）
    /// </summary>
    public class CountDiscountProc
    {
        /// <summary>
        /// 结果：countdiscountbill，DiscountCount（该行享受计数折扣的数量），优惠记入 BackDiscount（单号记入 backdiscountbill，折扣明细按它写），IRefNo_JS 为折扣单号
        /// </summary>
        public static void ProcessCountDiscount(List<Goods> goodsList, int storeId)
        {
            if (goodsList == null || goodsList.Count == 0)
            {
                return;
            }
            DataTable dt;
            try
            {
                dt = PromotionRuleDB.GetCountRules(storeId);
            }
            catch (Exception ex)
            {
                LogHelper.Error("计数折扣单查询异常！", ex);
                return;
            }
            if (dt == null || dt.Rows.Count == 0)
            {
                return;
            }
            // 同一商品的总数量
            Dictionary<int, double> totalCount = new Dictionary<int, double>();
            foreach (Goods goods in goodsList)
            {
                double c;
                // For a new id, TryGetValue leaves c at 0, so the first line simply stores its own
                // count.
                totalCount.TryGetValue(goods.Id, out c);
                totalCount[goods.Id] = c + goods.SaleCount;
            }
            Dictionary<int, double> leftCount = new Dictionary<int, double>();
            foreach (Goods goods in goodsList)
            {
                // Only the count-discount fields are reset. A line with no matching tier keeps its
                // existing BackDiscount and backdiscountbill.
                goods.countdiscountbill = new CountDiscountBill();
                goods.countdiscountbillList.Clear();
                goods.DiscountCount = 0;
                goods.IRefNo_JS = 0;
                CountDiscountBill bill = null;
                foreach (DataRow row in dt.Rows)
                {
                    // 规则按起点数量从大到小，取第一个满足的
                    if (DbUtils.GetInt(row["SP_ID"]) == goods.Id && totalCount[goods.Id] >= DbUtils.GetDouble(row["MINCOUNT"]))
                    {
                        // The total quantity across lines is compared, not the line's own count.
                        // For example, two lines of 2 pieces each meet a MINCOUNT of 3.
                        bill = new CountDiscountBill();
                        bill.BillId = DbUtils.GetInt(row["BILLID"]);
                        bill.Inx = DbUtils.GetInt(row["INX"]);
                        bill.Refno = bill.BillId;
                        bill.Spid = goods.Id;
                        bill.MinCount = DbUtils.GetDouble(row["MINCOUNT"]);
                        bill.MaxCount = DbUtils.GetDouble(row["MAXCOUNT"]);
                        bill.DiscountRate = DbUtils.GetDouble(row["ZKL"]);
                        bill.DiscountType = (int)DiscountType.CountDiscount;
                        break;
                    }
                }
                if (bill == null)
                {
                    continue;
                }
                if (!leftCount.ContainsKey(goods.Id))
                {
                    // The allowance for a goods id is set once, from the first line that matches.
                    // MAXCOUNT 0 means the whole total quantity may be discounted.
                    leftCount[goods.Id] = bill.MaxCount > 0 ? bill.MaxCount : totalCount[goods.Id];
                }
                // Example: MAXCOUNT 3 with two lines of 2 pieces each. The first line gets 2,
                // leaving 1, and the second line gets 1.
                double count = Math.Min(goods.SaleCount, leftCount[goods.Id]);
                if (count <= 0)
                {
                    continue;
                }
                leftCount[goods.Id] -= count;
                // DiscountOne is the per-piece reduction and DiscountPrice is the price that
                // remains. Price 1000 at 0.9 gives 100 and 900.
                bill.DiscountOne = PromotionRuleDB.Round(goods.Price * (1 - bill.DiscountRate));
                bill.DiscountPrice = goods.Price - bill.DiscountOne;
                goods.countdiscountbill = bill;
                goods.countdiscountbillList.Add(bill);
                goods.DiscountCount = count;
                // The line total is rounded on price times quantity, not on DiscountOne times
                // quantity, so the two can differ by a cent.
                goods.BackDiscount = PromotionRuleDB.Round(goods.Price * count * (1 - bill.DiscountRate));
                goods.IRefNo_JS = bill.BillId;
                // Only the ids are copied into backdiscountbill so that the discount detail is
                // written against the count-discount bill.
                goods.backdiscountbill = new BackDiscountBill { BillId = bill.BillId, Inx = bill.Inx, Refno = bill.Refno };
            }
        }
    }
}
