/*
 * Two steps that must run in order over the same goodsList. SetMbjzDefData groups the rule rows
 * into one TMbJzD per rule id and adds up each rule's cart lines. ProcessERP_MJ then splits each
 * qualifying rule's discount across those lines in proportion to their per-line discounts. The
 * TMbJzD list carries the state between the two steps. Shares are added to DecreaseDiscount, so
 * they stack on top of any earlier special-price discount.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Db;
using PromotionService.Data;

namespace PromotionService.Proc.MBDiscount.Proc
{
    /// <summary>
    /// 门店集中折扣（满减）
    /// </summary>
    public class ProcessMBJZ
    {
        /// <summary>
        /// 读取门店有效的集中折扣规则，统计购物车中参与每个规则的商品（只保留有商品参与的规则）
        /// </summary>
        public static void SetMbjzDefData(List<Goods> goodsList, int storeId, List<TMbJzD> listTMbJzD)
        {
            if (goodsList == null || listTMbJzD == null)
            {
                return;
            }
            DataTable dt;
            try
            {
                dt = PromotionRuleDB.GetMbjzRules(storeId);
            }
            catch (Exception ex)
            {
                LogHelper.Error("门店集中折扣规则查询异常！", ex);
                return;
            }
            if (dt == null || dt.Rows.Count == 0)
            {
                return;
            }
            // 按规则汇总：规则商品ID与单件集中优惠
            List<TMbJzD> rules = new List<TMbJzD>();
            Dictionary<int, Dictionary<int, int>> ruleZk = new Dictionary<int, Dictionary<int, int>>();
            foreach (DataRow row in dt.Rows)
            {
                int id = DbUtils.GetInt(row["MBJZID"]);
                // Rows arrive grouped by MBJZID. The limit and threshold come only from the first
                // row of each rule id.
                TMbJzD rule = rules.Find(r => r.IZKDBH == id);
                if (rule == null)
                {
                    rule = new TMbJzD();
                    rule.IZKDBH = id;
                    rule.MMBJZXE = DbUtils.GetMoney(row["MBJZXE"]);
                    rule.MMBJZQD = DbUtils.GetMoney(row["MBJZQD"]);
                    rules.Add(rule);
                    ruleZk[id] = new Dictionary<int, int>();
                }
                int spId = DbUtils.GetInt(row["SP_ID"]);
                // If a goods id appears twice in one rule, it is listed once in SpIDArray and the
                // later row's MBZK wins.
                if (!ruleZk[id].ContainsKey(spId))
                {
                    rule.SpIDArray[rule.ISPCount] = spId;
                    rule.ISPCount++;
                }
                ruleZk[id][spId] = DbUtils.GetMoney(row["MBZK"]);
            }
            foreach (TMbJzD rule in rules)
            {
                foreach (Goods goods in goodsList)
                {
                    int zkOne;
                    if (!ruleZk[rule.IZKDBH].TryGetValue(goods.Id, out zkOne))
                    {
                        continue;
                    }
                    // The base is the line's sale money minus its existing Discount.
                    int saleMoney = goods.SaleMoney - goods.Discount;
                    // Example: MBZK 50 per piece at sale count 3 gives 150.
                    int zk = PromotionRuleDB.Round(zkOne * goods.SaleCount);
                    // One entry is added per cart line, in goodsList order. The same goods on two
                    // lines counts twice, and mGZ_ZK_Array stays aligned with the rule's lines.
                    rule.IGZCount++;
                    rule.MTotalBase += saleMoney;
                    rule.MTotalMbZK += zk;
                    rule.mGZ_XS_Array.Add(saleMoney);
                    rule.mGZ_ZK_Array.Add(zk);
                }
                // Rules with no participating line are not added to listTMbJzD.
                if (rule.IGZCount > 0)
                {
                    listTMbJzD.Add(rule);
                }
            }
        }

        /// <summary>
        /// 满足起点（参与金额合计 &gt;= MMBJZQD）的规则，按各商品的集中优惠比例分摊优惠（不超过限额 MMBJZXE，0 不限，且不超过参与金额），
        /// 记入商品的 DecreaseDiscount，最后一个商品取余数
        /// </summary>
        public static void ProcessERP_MJ(List<Goods> goodsList, List<TMbJzD> listTMbJzD)
        {
            if (goodsList == null || listTMbJzD == null)
            {
                return;
            }
            foreach (TMbJzD rule in listTMbJzD)
            {
                // A rule is skipped when its base total is below the threshold or when it has no
                // discount to give.
                if (rule.IGZCount == 0 || rule.MTotalBase < rule.MMBJZQD || rule.MTotalMbZK <= 0)
                {
                    continue;
                }
                int total = rule.MTotalMbZK;
                // Example: discount total 800, limit 500, base 3000 gives 500. If the base were
                // 400, the total would drop to 400.
                if (rule.MMBJZXE > 0 && total > rule.MMBJZXE)
                {
                    total = rule.MMBJZXE;
                }
                if (total > rule.MTotalBase)
                {
                    total = rule.MTotalBase;
                }
                List<Goods> ruleGoods = new List<Goods>();
                foreach (Goods goods in goodsList)
                {
                    // Lines are collected in goodsList order, which is the same order used to fill
                    // mGZ_ZK_Array, so index i refers to the same line in both.
                    if (Array.IndexOf(rule.SpIDArray, goods.Id, 0, rule.ISPCount) >= 0)
                    {
                        ruleGoods.Add(goods);
                    }
                }
                int left = total;
                for (int i = 0; i < ruleGoods.Count && i < rule.mGZ_ZK_Array.Count; i++)
                {
                    // Example: total 500, per-line discounts [150, 250], sum 400. The first share
                    // is Round(187.5) = 188 and the last takes the remainder, 312, so the shares
                    // add up exactly to total.
                    int share = i == ruleGoods.Count - 1 ? left : PromotionRuleDB.Round((double)total * rule.mGZ_ZK_Array[i] / rule.MTotalMbZK);
                    left -= share;
                    // Added rather than assigned, so a line that is in several rules accumulates
                    // all its shares.
                    ruleGoods[i].DecreaseDiscount += share;
                    ruleGoods[i].IRefNo_MJ = rule.IZKDBH;
                }
            }
        }
    }
}
