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
        public static void ProcessVip(int storeId, string vellavanNo, VipCard vip, List<Goods> goodsList)
        {
            if (goodsList == null)
            {
                return;
            }
            foreach (Goods goods in goodsList)
            {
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
                LogHelper.Error("会员折扣规则查询异常！款台：" + vellavanNo, ex);
                return;
            }
            if (dt == null || dt.Rows.Count == 0)
            {
                return;
            }
            foreach (Goods goods in goodsList)
            {
                DataRow rule = ProcessVipProc.MatchRule(dt, goods);
                if (rule == null || goods.SaleCount == 0)
                {
                    continue;
                }
                // 成交单价 = (销售金额 - 已有优惠) / 数量
                int basePrice = PromotionRuleDB.Round((goods.SaleMoney - goods.Discount) / goods.SaleCount);
                ProcessVipProc.ApplyRule(goods, rule, basePrice);
            }
        }
    }
}
