/*
 * Applies the time-limited special price to one goods line. It skips lines that already got a
 * count discount and resets the line's previous result. It then takes the cheapest valid special
 * price, ignores it unless it is below the current price, and caps the discounted quantity at
 * LIMITCOUNT.
 */
using System;
using System.Data;
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Db;
using PromotionService.Data;

namespace PromotionService.Proc
{
    /// <summary>
    /// 单品折扣：限时特价单
    /// </summary>
    public class DiscountProc
    {
        /// <summary>
        /// 按门店有效的限时特价单给商品减价，优惠记入 DecreaseDiscount。
        /// 已享受计数折扣（DiscountCount &gt; 0）的商品行不再参与。
        /// </summary>
        public static void ProcessDiscountByDiscount(int storeId, Goods goods)
        {
            // This return happens before the reset, so a count-discounted line keeps whatever
            // limitsalebill and DecreaseDiscount it already had.
            if (goods == null || goods.DiscountCount > 0)
            {
                return;
            }
            goods.limitsalebill = new LimitSaleBill();
            goods.DecreaseDiscount = 0;
            goods.IRefNo_MJ = 0;
            DataTable dt;
            try
            {
                dt = PromotionRuleDB.GetLimitSaleRules(storeId, goods.Id);
            }
            catch (Exception ex)
            {
                LogHelper.Error("限时特价单查询异常！", ex);
                return;
            }
            if (dt == null || dt.Rows.Count == 0)
            {
                return;
            }
            DataRow rule = dt.Rows[0];
            LimitSaleBill bill = new LimitSaleBill();
            bill.BillId = DbUtils.GetInt(rule["BILLID"]);
            bill.Inx = DbUtils.GetInt(rule["INX"]);
            bill.Refno = bill.BillId;
            bill.Price = DbUtils.GetMoney(rule["PRICE"]);
            bill.LimitCount = DbUtils.GetDouble(rule["LIMITCOUNT"]);
            // Returning here, after the reset, leaves an empty bill and a discount of 0.
            if (bill.Price >= goods.Price)
            {
                return;
            }
            double count = goods.SaleCount;
            // Example: price 1500, special 1200, sale count 5, limit 3. DiscountOne is 300 and
            // DecreaseDiscount is 900. The limit here does not take earlier use into account.
            if (bill.LimitCount > 0 && count > bill.LimitCount)
            {
                count = bill.LimitCount;
            }
            bill.DiscountOne = goods.Price - bill.Price;
            goods.limitsalebill = bill;
            goods.DecreaseDiscount = PromotionRuleDB.Round(bill.DiscountOne * count);
            goods.IRefNo_MJ = bill.BillId;
        }
    }
}
