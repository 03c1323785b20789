/*
 * Static queries that each return the currently valid rows of one kind of store promotion rule.
 * Validity is KSRQ <= now <= JSRQ, with DateTime.Now passed for both bounds. Callers that read
 * Rows[0] or take the first matching row depend on each query's ORDER BY to choose the winning
 * rule. Round converts computed amounts to whole cents.
 */
using System;
using System.Data;
using CommonService.Utils.Db;

namespace PromotionService.Data
{
    /// <summary>
    /// 促销规则读取：门店当前有效（KSRQ &lt;= 现在 &lt;= JSRQ）的各类本地促销规则
    /// </summary>
    public class PromotionRuleDB
    {
        /// <summary>
        /// 会员折扣规则 HYZKGZ：卡类型、柜组、商品为 0 时表示不限
        /// </summary>
        public static DataTable GetVipRules(int storeId, int cardTypeId)
        {
            // HYKTYPE = 0 rows apply to every card type. The query does not filter by dept or
            // goods; ProcessVipProc.MatchRule picks among the rows per goods, and the BILLID, INX
            // order decides ties there.
            string sql = "SELECT BILLID, INX, DEPTID, SP_ID, ZKL FROM HYZKGZ WHERE SHOPID = :SHOPID AND (HYKTYPE = 0 OR HYKTYPE = :HYKTYPE)"
                + " AND KSRQ <= :KSSJ AND JSRQ >= :JSSJ ORDER BY BILLID, INX";
            return DbHelper.SelectAll(sql, new { SHOPID = storeId, HYKTYPE = cardTypeId, KSSJ = DateTime.Now, JSSJ = DateTime.Now });
        }

        /// <summary>
        /// 后台折扣单 HTZKD（按柜组，可指定商品）
        /// </summary>
        public static DataTable GetBackRules(int storeId, int deptId, int goodsId)
        {
            // With a positive goods id, SP_ID DESC puts the goods-specific row ahead of the
            // dept-wide SP_ID = 0 row. Among rows with equal SP_ID, the highest BILLID comes
            // first. BackDiscountProc uses only Rows[0].
            string sql = "SELECT BILLID, INX, SP_ID, ZKL, LIMITCOUNT FROM HTZKD WHERE SHOPID = :SHOPID AND DEPTID = :DEPTID AND (SP_ID = 0 OR SP_ID = :SP_ID)"
                + " AND KSRQ <= :KSSJ AND JSRQ >= :JSSJ ORDER BY SP_ID DESC, BILLID DESC";
            return DbHelper.SelectAll(sql, new { SHOPID = storeId, DEPTID = deptId, SP_ID = goodsId, KSSJ = DateTime.Now, JSSJ = DateTime.Now });
        }

        /// <summary>
        /// 限时特价单 XSTJD
        /// </summary>
        public static DataTable GetLimitSaleRules(int storeId, int goodsId)
        {
            // Lowest PRICE comes first, so DiscountProc's Rows[0] is the cheapest special price.
            // Ties go to the highest BILLID.
            string sql = "SELECT BILLID, INX, PRICE, LIMITCOUNT FROM XSTJD WHERE SHOPID = :SHOPID AND SP_ID = :SP_ID"
                + " AND KSRQ <= :KSSJ AND JSRQ >= :JSSJ ORDER BY PRICE, BILLID DESC";
            return DbHelper.SelectAll(sql, new { SHOPID = storeId, SP_ID = goodsId, KSSJ = DateTime.Now, JSSJ = DateTime.Now });
        }

        /// <summary>
        /// 计数折扣单 JSZKD
        /// </summary>
        public static DataTable GetCountRules(int storeId)
        {
            // Rows for each goods id are grouped, with the largest MINCOUNT first.
            // CountDiscountProc therefore stops at the highest tier that the quantity reaches.
            string sql = "SELECT BILLID, INX, SP_ID, MINCOUNT, MAXCOUNT, ZKL FROM JSZKD WHERE SHOPID = :SHOPID"
                + " AND KSRQ <= :KSSJ AND JSRQ >= :JSSJ ORDER BY SP_ID, MINCOUNT DESC";
            return DbHelper.SelectAll(sql, new { SHOPID = storeId, KSSJ = DateTime.Now, JSSJ = DateTime.Now });
        }

        /// <summary>
        /// 门店集中折扣规则 MBJZGZ
        /// </summary>
        public static DataTable GetMbjzRules(int storeId)
        {
            // Ordering by MBJZID keeps each rule's rows together while ProcessMBJZ groups them by
            // rule id.
            string sql = "SELECT MBJZID, SP_ID, MBZK, MBJZXE, MBJZQD FROM MBJZGZ WHERE SHOPID = :SHOPID"
                + " AND KSRQ <= :KSSJ AND JSRQ >= :JSSJ ORDER BY MBJZID, SP_ID";
            return DbHelper.SelectAll(sql, new { SHOPID = storeId, KSSJ = DateTime.Now, JSSJ = DateTime.Now });
        }

        /// <summary>
        /// 金额取整（分，四舍五入）
        /// </summary>
        public static int Round(double money)
        {
            // Midpoints round away from zero: 12.5 gives 13, -12.5 gives -13, and 12.4 gives 12.
            return (int)Math.Round(money, MidpointRounding.AwayFromZero);
        }
    }
}
