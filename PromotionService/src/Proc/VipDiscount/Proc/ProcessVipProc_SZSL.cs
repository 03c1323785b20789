/*
 * Runs ProcessVipProc.ProcessVip with a price selector that bases each goods line's member
 * discount on its net unit price, rounded by PromotionRuleDB.Round.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CommonService;
using CommonService.CrmData;
using CommonService.PubData;
using PromotionService.Data;

namespace PromotionService.Proc.VipDiscount.Proc
{
    /// <summary>
    /// 会员折扣（SZSL 等项目）：会员折扣在已有优惠（前台、促销、减价、改价）之后的成交单价上计算
    /// </summary>
    public class ProcessVipProc_SZSL
    {
        /// <summary>
        /// A zero SaleCount returns null rather than dividing; SaleMoney 100, Discount 20 and
        /// SaleCount 4 give Round(80 / 4).
        /// </summary>
        public static void ProcessVip(int storeId, string vellavanNo, VipCard vip, List<Goods> goodsList)
        {
            // 成交单价 = (销售金额 - 已有优惠) / 数量
            ProcessVipProc.ProcessVip(storeId, vellavanNo, vip, goodsList,
                goods => goods.SaleCount == 0 ? (int?)null : PromotionRuleDB.Round((goods.SaleMoney - goods.Discount) / goods.SaleCount));
        }
    }
}
