/*
 * Works out how much of each order line falls outside tax-free limits, sets per-line tax amounts
 * from that, checks whether an order still fits the limits, and attaches a member to an order.
 * GetTaxXG reads a line's converted quantity, its category's XGZL/XGSL limits from MSSPLB and the
 * used YGZL/YGSL amounts, and returns how far the line exceeds them. CalculateTaxALL feeds that
 * excess through GetMINMSSE, GetMINMSSL and GetCalculateAmount_TAX. These helpers share state
 * through flags on the Goods objects (Used_lb, Taxed, Nocalculatetax) and through Outcount, so the
 * order of calls matters. QueryGoodsTax and QueryGoodsTax_Check run the same limit and money
 * checks but only report the result in tips.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using BaseService.Common;
using BaseService.Report;
using CommonService;
using CommonService.CrmData;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using CrmService.Query;
using DataProvider;
using Newtonsoft.Json.Linq;
using OrderService.Data;
using static OrderService.Data.OrderCommReqAndRes;
using PlatformService;
using ThirdPartyInterface.ThirdPay;

namespace OrderService.Order
{
    public partial class OrderProc
    {
        #region 根据商品和订单获取商品的限购信息入口 GetTaxXG
        /// <summary>
        /// Returns true and sets outcount_zl/outcount_sl to the amount by which the line, or with
        /// an order number the order's rows of this category, exceeds the category limits after
        /// subtracting used amounts. Both stay 0 when within limits or when the limit is not above
        /// 0. Returns false with msgInfo set when the goods or category row is missing or a query
        /// throws. With an empty orderno it also overwrites goods.Ms_spdl from SPXX.
        /// </summary>
        public static bool GetTaxXG(int storeid, string orderno, Goods goods, out double outcount_zl, out double outcount_sl, out MsgInfo msgInfo, out string mslbmc, int zjlx = 0, string zjhm = "")
        {
            msgInfo = null;
            StringBuilder strsql = new StringBuilder();
            outcount_sl = 0;
            outcount_zl = 0;
            double xgsl = 0;
            double xgzl = 0;
            double ygsl = 0;
            double ygzl = 0;
            double yxssl = 0;
            double yxszl = 0;
            mslbmc = "";
            // Reassigned before each query as the bind-parameter object for that statement.
            object obj = new object();
            try
            {
                strsql.Length = 0;
                // With no order number only this goods line is measured, from SPXX and
                // goods.SaleCount. Otherwise the XSSL of every POS_ORDER_FREETAX row of this
                // order, category and store is summed.
                if (string.IsNullOrEmpty(orderno))
                {
                    // YXSSL and YXSZL use the same expression: count × WEIGHT × FREE_TZJS, where a
                    // zero or null factor counts as 1. Example: SaleCount 3, WEIGHT 0, FREE_TZJS 2
                    // gives 3 × 1 × 2 = 6 for both columns.
                    strsql.Append("select " + DbUtils.GetNvl("NVL(" + goods.SaleCount + ",0)") + " * (case when " + DbUtils.GetNvl("NVL(WEIGHT,0)") + "=0 then 1  else WEIGHT end )*(case when " + DbUtils.GetNvl("NVL(FREE_TZJS,0)") + "=0 then 1 else FREE_TZJS end ) YXSSL ");
                    strsql.Append(", " + DbUtils.GetNvl("NVL(" + goods.SaleCount + ",0)") + " * (case when " + DbUtils.GetNvl("NVL(WEIGHT,0)") + "=0 then 1  else WEIGHT end )*(case when " + DbUtils.GetNvl("NVL(FREE_TZJS,0)") + "=0 then 1 else FREE_TZJS end ) YXSZL ");
                    strsql.Append(" ,B.MS_SPDL" );
                    strsql.Append(" from SPXX B");
                    strsql.Append("  where B.SP_ID=:SP_ID ");
                }
                else
                {
                    // Order path: each row's XSSL is multiplied by the goods' WEIGHT and FREE_TZJS
                    // factors and the products are summed.
                    strsql.Append("select " + DbUtils.GetNvl("SUM(NVL(A.XSSL,0)")+ " * (case when " + DbUtils.GetNvl("NVL(WEIGHT,0)") + "=0 then 1  else WEIGHT end )*(case when " + DbUtils.GetNvl("NVL(FREE_TZJS,0)") + "=0 then 1 else FREE_TZJS end )) YXSSL ");
                    strsql.Append("," + DbUtils.GetNvl("SUM(NVL(A.XSSL,0)") + " * (case when " + DbUtils.GetNvl("NVL(WEIGHT,0)") + "=0 then 1  else WEIGHT end )*(case when " + DbUtils.GetNvl("NVL(FREE_TZJS,0)") + "=0 then 1 else FREE_TZJS end )) YXSZL ");
                    strsql.Append(" from POS_ORDER_FREETAX A,SPXX B");
                    strsql.Append("  where A.ORDERNO =:ORDERNO  AND A.MS_SPDL =:MS_SPDL AND A.SP_ID=B.SP_ID AND B.FDBH=:FDBH ");
                }
                // One anonymous object supplies the parameters for either query shape.
                obj = new { ORDERNO = orderno, MS_SPDL = goods.Ms_spdl, FDBH = storeid, SP_ID = goods.Id };
                DataTable dt = DbHelper.SelectAll(strsql.ToString(), obj);
                if (dt != null && dt.Rows.Count > 0)
                {
                    yxssl = DbUtils.GetDouble(dt.Rows[0]["YXSSL"]);
                    yxszl = DbUtils.GetDouble(dt.Rows[0]["YXSZL"]);
                    // Only the single-line query selects MS_SPDL, so only that path takes the
                    // category from the database. The order path relies on the Ms_spdl already on
                    // the goods.
                    if (string.IsNullOrEmpty(orderno))
                    {
                        goods.Ms_spdl = DbUtils.GetString(dt.Rows[0]["MS_SPDL"]);
                    }
                }
                else
                {
                    // On the order path an empty result is not an error; both totals stay 0.
                    if (string.IsNullOrEmpty(orderno))
                    {
                        msgInfo = ErrorMsg.E2001("未查到免税商品信息！");
                        return false;
                    }
                }
                strsql.Length = 0;
                // Looks up the category's limits and name by the Ms_spdl resolved above, so that
                // step has to run first.
                strsql.Append("select XGZL,XGSL,MS_LBMC ");
                strsql.Append(" from MSSPLB  where MS_SPLB=:MS_SPLB ");
                obj = new { MS_SPLB = goods.Ms_spdl };
                dt = DbHelper.SelectAll(strsql.ToString(), obj);
                if (dt != null && dt.Rows.Count > 0)
                {
                    xgsl = DbUtils.GetDouble(dt.Rows[0]["XGSL"]);
                    xgzl = DbUtils.GetDouble(dt.Rows[0]["XGZL"]);
                    mslbmc = DbUtils.GetString(dt.Rows[0]["MS_LBMC"]);
                }
                else
                {
                    // A category with no limit row fails the whole check instead of being treated
                    // as unlimited.
                    msgInfo = ErrorMsg.E2001("没有查到免税类别限购");
                    return false;
                }

                //查询已用余额
                strsql.Length = 0;
                strsql.Append("select A.YGSL,A.YGZL ");
                // Without an order the used amounts are keyed by the zjlx/zjhm arguments. With an
                // order they come through the certificate rows stored for that order number.
                if (string.IsNullOrEmpty(orderno))
                {
                    strsql.Append(" from POS_MSD_LB A ");
                    strsql.Append(" where A.ZJLX=:ZJLX AND A.ZJHM=:ZJHM AND A.MS_SPLB=:MS_SPLB");
                }
                else
                { 
                    strsql.Append(" from POS_MSD_LB A,POS_CERTIFICATEINFO B ");
                    strsql.Append(" where A.ZJLX=B.ZJLX AND A.ZJHM=B.ZJHM AND A.MS_SPLB=:MS_SPLB AND B.ORDERNO=:ORDERNO ");
                }
                obj = new { MS_SPLB = goods.Ms_spdl, ORDERNO = orderno, ZJLX = zjlx, ZJHM = zjhm };
                dt = DbHelper.SelectAll(strsql.ToString(), obj);
                // With no used-amount row, ygsl and ygzl stay 0, so the full limit counts as
                // available.
                if (dt != null && dt.Rows.Count > 0)
                {
                    ygsl = DbUtils.GetDouble(dt.Rows[0]["YGSL"]);
                    ygzl = DbUtils.GetDouble(dt.Rows[0]["YGZL"]);
                }


                //计算
                if (xgzl > 0)
                {
                    // Example: xgzl 10, ygzl 4, yxszl 8 leaves 6 available, so outcount_zl = 2.
                    // When ygzl has already reached xgzl, the whole 8 is excess. When yxszl is 6
                    // or less, outcount_zl stays 0.
                    if (ygzl >= xgzl)
                    {
                        outcount_zl = yxszl;
                    }
                    else
                    {
                        if(yxszl> (xgzl - ygzl))
                        {
                            outcount_zl = yxszl - (xgzl - ygzl);
                        }

                    }
                }

                // Same rule for the count limit. Example: xgsl 5, ygsl 5 means every unit in yxssl
                // counts as excess.
                if (xgsl > 0)
                {
                    if (ygsl >= xgsl)
                    {
                        outcount_sl = yxssl;
                    }
                    else
                    {
                        if(yxssl> (xgsl-ygsl))
                        {
                            outcount_sl = yxssl - (xgsl - ygsl);
                        }

                    }
                }


            }
            catch (Exception er)
            {

                // Any database or conversion error is logged with the goods code and reported as a
                // failure, not as zero excess.
                LogHelper.Error("商品" + goods.Code + "没有查到免税类别限购！", er);
                msgInfo = ErrorMsg.E2001("免税类别限购异常", "免税类别限购异常!", "");
                return false;
            }
            return true;
        }
        #endregion

        #region 获取免税税率最小的商品序号 GetMINMSSL
        /// <summary>
        /// Returns the index of the line with the lowest Ms_sl among lines whose Nocalculatetax is
        /// not 1. On ties it keeps the earliest. It returns -1 for an empty list or when every line
        /// is excluded.
        /// </summary>
        public static int GetMINMSSL(List<Goods> GoodsList)
        {
            int ret = -1;
            double minsl = 0;
            for(int i=0;i<GoodsList.Count;i++)
            {
                if (GoodsList[i].Nocalculatetax == 1)
                    continue;

                // The first eligible line seeds the minimum, so a later line only wins with a
                // strictly lower rate.
                if (ret == -1)
                {
                    minsl = GoodsList[i].Ms_sl;
                    ret = i;
                    continue;
                }

                if(GoodsList[i].Ms_sl<minsl)
                {
                    minsl = GoodsList[i].Ms_sl;
                    ret = i;
                }
            }

            return ret;
        }
        #endregion

        #region 获取类别免税税额
        /// <summary>
        /// Returns the index of the not-yet-used line in category spdl with the smallest per-unit
        /// value Ms_sl × (SaleMoney − Discount) / SaleCount, or -1 if none is left. Example: Ms_sl
        /// 0.1, SaleMoney 1000, Discount 100, SaleCount 3 gives 30 per unit.
        /// </summary>
        public static int GetMINMSSE(string spdl,List<Goods> GoodsList)
        {
            int ret = -1;
            double minse = 0;
            for (int i = 0; i < GoodsList.Count; i++)
            {

                // Lines already allocated in CalculateTaxALL carry Used_lb = 1, which is what
                // stops the allocation loops from picking the same line again.
                if (GoodsList[i].Used_lb == 1)
                    continue;

                if (spdl != GoodsList[i].Ms_spdl)
                    continue;

                if (ret == -1)
                {
                    minse = GoodsList[i].Ms_sl*(GoodsList[i].SaleMoney - GoodsList[i].Discount) / GoodsList[i].SaleCount;
                    ret = i;
                    continue;
                }


                if ((GoodsList[i].Ms_sl * (GoodsList[i].SaleMoney - GoodsList[i].Discount) / GoodsList[i].SaleCount) < minse)
                {
                    minse = GoodsList[i].Ms_sl * (GoodsList[i].SaleMoney - GoodsList[i].Discount) / GoodsList[i].SaleCount;
                    ret = i;
                }
            }

            return ret;
        }
        #endregion

        #region 获取免税计算的总金额
        /// <summary>
        /// Sums, over all lines, the net amount left after removing the Outcount share. Each line
        /// contributes (SaleMoney − Discount) × (1 − Outcount / SaleCount), rounded per line with
        /// RoundMoney. Example: SaleMoney 900, Discount 0, SaleCount 3, Outcount 1 contributes 600.
        /// </summary>
        public static int GetCalculateAmount_TAX(List<Goods> GoodsList)
        {
            int ret = 0;
            for (var i = 0; i < GoodsList.Count; i++)
            {
                ret += CommonUtils.RoundMoney(GoodsList[i].SaleMoney - GoodsList[i].Discount - (GoodsList[i].SaleMoney - GoodsList[i].Discount) / GoodsList[i].SaleCount * GoodsList[i].Outcount);
            }
            return ret;
        }
        #endregion

        #region 税金计算方法 CalculateTaxALL
        /// <summary>
        /// 税金计算方法
        /// 若该商品是通过规则促销赠送的，则不计算税金
        /// </summary>
        /// <returns></returns>
        public static bool CalculateTaxALL(int storeid,string orderno,List<Goods> GoodsList,out MsgInfo msgInfo,out string tips)
        {
            msgInfo = null;
            tips = "";
            double xgsl = 0.0;
            double xgzl = 0.0;
            //获取免税额度限制
            FreeTaxLimitConfig memberTaxInfo = OrderDB.GetFreeTaxLimitConfig(storeid, out msgInfo);

            // A missing limit configuration stops the calculation; msgInfo comes from the config
            // lookup.
            if (memberTaxInfo == null)
                return false;

            //获取已用额度
            int hzse = OrderDB.GetFREETAXInfo(storeid, orderno, out msgInfo);

            // -1 marks a failed lookup. Any other value is the amount already used, compared with
            // gmjexz and subtracted from sqzxe below.
            if (hzse == -1)
                return false;


            //将订单明细的商品计算税金设空
            for (var i = 0; i < GoodsList.Count; i++)
            {
                // Only TaxAmount is cleared here. Outcount and the Used_lb, Taxed and
                // Nocalculatetax flags keep the values they had when passed in.
                GoodsList[i].TaxAmount = 0;

            }


            // wjs and gs hold the chosen line's weight and FREE_TZJS factors, with 0 replaced by
            // 1. xh is the index of the line being allocated.
            double wjs = 0.0;
            int gs = 0;
            int xh = 0;
            Goods myGoods1=null;
            //先查询种类、数量上限及已用余额，在此基础上进行计算
            for (int i = 0; i < GoodsList.Count; i++)
            {
                myGoods1 = GoodsList[i];
                // Skipping Used_lb lines means each category is handled once: the first line of a
                // category triggers the pass, and the loop at the end of the pass marks the rest.
                if (myGoods1.Used_lb == 1)
                    continue;

                // Only lines with PromotionGoodsbj "0" start a category pass.
                if (myGoods1.PromotionGoodsbj != "0")
                    continue;

                string mslbmc;
                //取MS_SPDL对应的MAX(XGZL)和MAX(XGSL)
                if (!GetTaxXG(storeid, orderno, myGoods1, out xgzl, out xgsl, out msgInfo, out mslbmc))
                {
                    // A failed limit lookup aborts the whole calculation; lines already taxed in
                    // earlier passes keep their TaxAmount.
                    return false;
                }

                // xgzl now holds the excess weight from GetTaxXG, not the limit. The loop hands
                // that excess to the category's lines, lowest per-unit value first, until it is
                // used up.
                while (xgzl > 0)
                {
                    //获得类别免税税额最小的
                    xh = GetMINMSSE(myGoods1.Ms_spdl, GoodsList);
                    if (GoodsList[xh].Weight == 0)
                    {
                        wjs = 1;
                    }
                    else
                    {
                        wjs = GoodsList[xh].Weight;
                    }
                    if (GoodsList[xh].Free_tzjs == 0)
                    {
                        gs = 1;
                    }
                    else
                    {
                        gs = GoodsList[xh].Free_tzjs;
                    }


                    // When the whole line's weighted quantity fits inside the excess, every unit
                    // is taxed and the excess shrinks by that quantity.
                    if ((gs * wjs * GoodsList[xh].SaleCount) <= xgzl)
                    {
                        GoodsList[xh].Outcount = GoodsList[xh].SaleCount;
                        xgzl = xgzl - gs * wjs * GoodsList[xh].SaleCount;
                        GoodsList[xh].TaxAmount = CommonUtils.RoundMoney(GoodsList[xh].Ms_sl * (GoodsList[xh].SaleMoney - GoodsList[xh].Discount) / GoodsList[xh].SaleCount * GoodsList[xh].Outcount); 
                    }
                    else
                    {
                        // Otherwise Ceiling(excess / unit factor) units are taxed. Example: excess
                        // 5, gs 1, wjs 2, SaleCount 4 gives 8 > 5, Ceiling(2.5) = 3 < 4, so
                        // Outcount = 3 and the excess becomes 5 − 6 = −1, which ends the loop.
                        if ((Math.Ceiling(xgzl / (gs * wjs)) >= GoodsList[xh].SaleCount))
                        {
                            GoodsList[xh].Outcount = GoodsList[xh].SaleCount;
                            xgzl = xgzl - gs * wjs * GoodsList[xh].SaleCount;
                            GoodsList[xh].TaxAmount = CommonUtils.RoundMoney(GoodsList[xh].Ms_sl * (GoodsList[xh].SaleMoney - GoodsList[xh].Discount) / GoodsList[xh].SaleCount * GoodsList[xh].Outcount);
                        }
                        else
                        {
                            // Rounding the unit count up can push xgzl below zero, and that is
                            // what stops the while loop.
                            GoodsList[xh].Outcount = Math.Ceiling(xgzl / (gs * wjs));
                            xgzl = xgzl - (gs * wjs) * Math.Ceiling(xgzl / (gs * wjs));
                            GoodsList[xh].TaxAmount = CommonUtils.RoundMoney(GoodsList[xh].Ms_sl * (GoodsList[xh].SaleMoney - GoodsList[xh].Discount) / GoodsList[xh].SaleCount * GoodsList[xh].Outcount);
                        }
                    }
                    // Marking the line Used_lb keeps GetMINMSSE from choosing it again. Taxed
                    // records that it carries a TaxAmount.
                    GoodsList[xh].Used_lb = 1;
                    GoodsList[xh].Taxed = 1;
                }


                // Same allocation for the excess count. Here a -1 index from GetMINMSSE ends the
                // loop when no unused line is left in the category.
                while (xgsl > 0)
                {
                    //获得类别免税税额最小的
                    xh = GetMINMSSE(myGoods1.Ms_spdl, GoodsList);
                    if (xh == -1)
                        break;
                    if (GoodsList[xh].Weight == 0)
                    {
                        wjs = 1;
                    }
                    else
                    {
                        wjs = GoodsList[xh].Weight;
                    }


                    if (GoodsList[xh].Free_tzjs == 0)
                    {
                        gs = 1;
                    }
                    else
                    {
                        gs = GoodsList[xh].Free_tzjs;
                    }

                    // The count check multiplies by gs and wjs just as the weight check does,
                    // because GetTaxXG computed YXSSL with the same factors.
                    if ((gs * wjs * GoodsList[xh].SaleCount) <= xgsl)
                    {
                        GoodsList[xh].Outcount = GoodsList[xh].SaleCount;
                        xgsl = xgsl - gs * wjs * GoodsList[xh].SaleCount;
                        GoodsList[xh].TaxAmount = CommonUtils.RoundMoney(GoodsList[xh].Ms_sl * (GoodsList[xh].SaleMoney- GoodsList[xh].Discount) / GoodsList[xh].SaleCount * GoodsList[xh].Outcount);
                    }
                    else
                    {
                        if ((Math.Ceiling(xgsl / (gs * wjs)) >= GoodsList[xh].SaleCount))
                        {
                            GoodsList[xh].Outcount = GoodsList[xh].SaleCount;
                            xgsl = xgsl - gs * wjs * GoodsList[xh].SaleCount;
                            GoodsList[xh].TaxAmount = CommonUtils.RoundMoney(GoodsList[xh].Ms_sl * (GoodsList[xh].SaleMoney - GoodsList[xh].Discount) / GoodsList[xh].SaleCount * GoodsList[xh].Outcount);
                        }
                        else
                        {
                            GoodsList[xh].Outcount = Math.Ceiling(xgsl / (gs * wjs));
                            xgsl = xgsl - (gs * wjs) * Math.Ceiling(xgsl / (gs * wjs));
                            GoodsList[xh].TaxAmount = CommonUtils.RoundMoney(GoodsList[xh].Ms_sl * (GoodsList[xh].SaleMoney - GoodsList[xh].Discount) / GoodsList[xh].SaleCount * GoodsList[xh].Outcount);
                        }
                    }
                    GoodsList[xh].Used_lb = 1;
                    GoodsList[xh].Taxed = 1;
                }

                #region 将此类别的商品都设置成已使用
                // Marks every line of this category as processed, including lines the allocation
                // never reached, so the outer loop skips them.
                for (var j = 0; j < GoodsList.Count; j++)
                {
                    if (myGoods1.Ms_spdl == GoodsList[j].Ms_spdl)
                    {
                        GoodsList[j].Used_lb = 1;
                    }

                }
                #endregion
            }
            //单商品金额与免税上限之和都小于限购额度
            if (memberTaxInfo.gmjexz >= hzse)
            {
                // Compares the remaining money ceiling (sqzxe − hzse) with the untaxed net total.
                // Example: sqzxe 5000, hzse 1000, total 3000 fits, so no extra tax is added.
                if ((memberTaxInfo.sqzxe - hzse) >= GetCalculateAmount_TAX(GoodsList))
                {
                    //将可操作的金额设置到xsje属性
                    foreach (Goods goods in GoodsList)
                    {
                        // Each line's free amount starts as Xsje_after_xg. The tax from the
                        // category passes is kept as it is.
                        goods.TaxAmount = goods.TaxAmount;
                        goods.Xsje_FreeTax = goods.Xsje_after_xg; //因为此时还未相减
                    }
                }
                else
                {
                    // ce is the overshoot. Example: untaxed total 4500 with 4000 remaining gives
                    // ce = 500.
                    int ce = GetCalculateAmount_TAX(GoodsList) - (memberTaxInfo.sqzxe - hzse);
                    //将可操作的金额设置到xsje属性
                    foreach (Goods goods in GoodsList)
                    {
                        goods.TaxAmount = goods.TaxAmount;
                        goods.Xsje_FreeTax = goods.Xsje_after_xg;
                    }
                    // Spreads the overshoot over lines in rising Ms_sl order. Setting
                    // Nocalculatetax after each step removes the line from GetMINMSSL's next pick.
                    // Example: ce 500 and a line with 300 at rate 0.1 adds 30 tax and leaves ce
                    // 200. A next line with 1000 at rate 0.2 then adds 40 and keeps 800 free.
                    while (ce > 0)
                    {
                        //取税率最小的商品
                        xh = GetMINMSSL(GoodsList);
                        //如果此品种的价格大于超过上限的价格
                        if (GoodsList[xh].Xsje_after_xg >= ce)
                        {
                            // Only the overshoot part of this line is taxed; the rest stays free.
                            GoodsList[xh].TaxAmount = GoodsList[xh].TaxAmount + CommonUtils.RoundMoney(GoodsList[xh].Ms_sl * ce);
                            GoodsList[xh].Xsje_FreeTax = GoodsList[xh].Xsje_after_xg - ce;//减去应计税的金额
                            ce = 0;
                        }
                        else
                        {
                            // The line's whole Xsje_after_xg is taxed and its free amount drops to
                            // 0. The remainder carries on to the next lowest-rate line.
                            GoodsList[xh].TaxAmount = GoodsList[xh].TaxAmount + CommonUtils.RoundMoney(GoodsList[xh].Ms_sl * GoodsList[xh].Xsje_after_xg);
                            GoodsList[xh].Xsje_FreeTax = 0;
                            ce = ce - GoodsList[xh].Xsje_after_xg;
                        }
                        GoodsList[xh].Taxed = 1;
                        GoodsList[xh].Nocalculatetax = 1;
                    }
                }
            }
            else
            {
                // When the used amount already exceeds gmjexz, every non-promotion line is taxed
                // on its full Xsje_after_xg, added on top of any category tax.
                if (memberTaxInfo.gmjexz < hzse)
                {
                    foreach (Goods goods in GoodsList)
                    {
                        if (goods.PromotionGoodsbj != "0")
                            continue;
                        goods.TaxAmount = goods.TaxAmount + CommonUtils.RoundMoney(goods.Xsje_after_xg * goods.Ms_sl);
                        goods.Taxed = 1;
                    }
                }
            }

            return true;
        }
        #endregion

        #region 根据商品获取限购信息 QueryGoodsTax
        /// <summary>
        /// 根据商品获取限购信息
        /// </summary>
        /// <param name="storeid">门店id</param>
        /// <param name="orderno">订单号</param>
        /// <param name="goods">商品实体</param>
        /// <param name="GoodsList">老车站免税订单商品信息</param>
        /// <param name="msgInfo">返回具体报错信息</param>
        /// <param name="tips">税金提示信息</param>
        /// <returns></returns>
        public static bool QueryGoodsTax(int storeid, string orderno, Goods goods,List<Goods> GoodsList,out MsgInfo msgInfo,out string tips,int zjlx=0,string zjhm="")
        {
            msgInfo = null;
            tips = "";
            double xgsl = 0.0;
            double xgzl = 0.0;
            //获取免税额度限制
            FreeTaxLimitConfig memberTaxInfo = OrderDB.GetFreeTaxLimitConfig(storeid, out msgInfo);

            if (memberTaxInfo == null)
                return false;

            //获取已用额度
            int hzse = OrderDB.GetFREETAXInfo(storeid, orderno, out msgInfo,zjlx,zjhm);

            if (hzse == -1)
                return false;

            string mslbmc;
            // Passes zjlx/zjhm through, so without an order number the used amounts are found by
            // these arguments. xgzl/xgsl receive the excess, not the limits.
            if (!GetTaxXG(storeid, orderno, goods, out xgzl, out xgsl, out msgInfo, out mslbmc,zjlx,zjhm))
            {
                return false;
            }

            // Any category excess returns false with tips naming the category. msgInfo stays null
            // here after the successful lookups, which sets this apart from a lookup failure.
            if (xgsl > 0 || xgzl > 0)
            {
                tips = mslbmc + "类别已超限量，开始计算税金";
                return false;
            }

            if (memberTaxInfo.gmjexz >= hzse)
            {
                int licalulatemoney = 0;
                // Without a list the single goods' SaleMoney is checked. Otherwise the list's
                // untaxed net total from GetCalculateAmount_TAX is used.
                if (GoodsList == null)
                {
                    licalulatemoney = goods.SaleMoney;
                }
                else
                {
                    licalulatemoney = OrderProc.GetCalculateAmount_TAX(GoodsList);
                }
                // Passes only when the remaining ceiling sqzxe − hzse covers the amount. Example:
                // 4000 remaining and 4200 to check returns false with the over-limit tips.
                if (!((memberTaxInfo.sqzxe - hzse) >= licalulatemoney))
                {
                    tips = "已超额度，开始计算税金";
                    return false;
                }

            }
            else
            {
                // A used amount above gmjexz fails at once, whatever the order's size.
                tips = "已超额度，开始计算税金";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks a whole list without writing any tax. It first merges lines by category into
        /// GLKDZList, then tests each category against its limits, the used amounts keyed by
        /// zjlx/zjhm, and the money ceiling. It returns false with tips at the first breach, or
        /// with msgInfo on a lookup failure.
        /// </summary>
        public static bool QueryGoodsTax_Check(int storeid, string orderno, List<Goods> GoodsList, out MsgInfo msgInfo, out string tips, int zjlx = 0, string zjhm = "")
        {
            msgInfo = null;
            tips = "";
            //获取免税额度限制
            FreeTaxLimitConfig memberTaxInfo = OrderDB.GetFreeTaxLimitConfig(storeid, out msgInfo);

            if (memberTaxInfo == null)
                return false;

            //获取已用额度
            int hzse = OrderDB.GetFREETAXInfo(storeid, orderno, out msgInfo, zjlx, zjhm);

            if (hzse == -1)
                return false;

            List<Goods> GLKDZList = new List<Goods>();
            StringBuilder strsql = new StringBuilder();
            double outcount_zl = 0;
            double outcount_sl = 0;
            double xgsl = 0;
            double xgzl = 0;
            double ygsl = 0;
            double ygzl = 0;

            #region 获取商品免税种类
            try
            {
                object obj;
                DataTable dt;
                // The input goods are changed in place: Ms_spdl comes from SPXX, SaleCount is
                // replaced by YXSSL, and Weight by YXSZL (the same converted quantity).
                foreach (Goods mygoods in GoodsList)
                {
                    strsql.Length = 0;
                    strsql.Append("select " + DbUtils.GetNvl("NVL(" + mygoods.SaleCount + ",0)") + " * (case when " + DbUtils.GetNvl("NVL(WEIGHT,0)") + "=0 then 1  else WEIGHT end )*(case when " + DbUtils.GetNvl("NVL(FREE_TZJS,0)") + "=0 then 1 else FREE_TZJS end ) YXSSL ");
                    strsql.Append(", " + DbUtils.GetNvl("NVL(" + mygoods.SaleCount + ",0)") + " * (case when " + DbUtils.GetNvl("NVL(WEIGHT,0)") + "=0 then 1  else WEIGHT end )*(case when " + DbUtils.GetNvl("NVL(FREE_TZJS,0)") + "=0 then 1 else FREE_TZJS end ) YXSZL ");
                    strsql.Append(" ,B.MS_SPDL");
                    strsql.Append(" from SPXX B");
                    strsql.Append("  where B.SP_ID=:SP_ID ");
                    // Only SP_ID appears in this statement; the other values are carried in the
                    // object unused by it.
                    obj = new { ORDERNO = orderno, MS_SPDL = mygoods.Ms_spdl, FDBH = storeid, SP_ID = mygoods.Id };
                    dt = DbHelper.SelectAll(strsql.ToString(), obj);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        mygoods.Ms_spdl = DbUtils.GetString(dt.Rows[0]["MS_SPDL"]);
                        mygoods.SaleCount = DbUtils.GetDouble(dt.Rows[0]["YXSSL"]);
                        mygoods.Weight = DbUtils.GetDouble(dt.Rows[0]["YXSZL"]);
                    }
                    else
                    {
                        msgInfo = ErrorMsg.E2001("未查到免税商品信息！");
                        return false;
                    }

                    bool isexist = false; 
                    // The first goods of each category is added to GLKDZList as it is, and later
                    // lines of that category are summed into that same object. Example: two lines
                    // of one category with SaleCount 2 and 3 leave the first at 5.
                    foreach (Goods mygoods1 in GLKDZList)
                    {
                        if (mygoods.Ms_spdl == mygoods1.Ms_spdl)
                        {
                            mygoods1.SaleCount += mygoods.SaleCount;
                            mygoods1.SaleMoney += mygoods.SaleMoney;
                            mygoods1.Discount += mygoods.Discount;
                            mygoods1.Weight += mygoods.Weight;
                            isexist = true;
                        }
                    }

                    if (isexist==false)
                    {
                        GLKDZList.Add(mygoods);
                    }

                }
            }
            catch (Exception er)
            {
                LogHelper.Error("没有查到免税类别限购！", er);
                msgInfo = ErrorMsg.E2001("免税类别限购异常", "免税类别限购异常!", "");
                return false;
            }

            #endregion

            #region 根据商品获取限购信息

            string mslbmc;
            try
            {
                object obj;
                DataTable dt;
                foreach (Goods mygoods in GLKDZList)
                {
                    mslbmc = "";
                    strsql.Length = 0;
                    strsql.Append("select XGZL,XGSL,MS_LBMC ");
                    strsql.Append(" from MSSPLB  where MS_SPLB=:MS_SPLB ");
                    obj = new { MS_SPLB = mygoods.Ms_spdl };
                    dt = DbHelper.SelectAll(strsql.ToString(), obj);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        xgsl = DbUtils.GetDouble(dt.Rows[0]["XGSL"]);
                        xgzl = DbUtils.GetDouble(dt.Rows[0]["XGZL"]);
                        mslbmc = DbUtils.GetString(dt.Rows[0]["MS_LBMC"]);
                    }
                    else
                    {
                        msgInfo = ErrorMsg.E2001("没有查到免税类别限购");
                        return false;
                    }

                    //查询已用余额
                    strsql.Length = 0;
                    strsql.Append("select A.YGSL,A.YGZL ");
                    strsql.Append(" from POS_MSD_LB A ");
                    strsql.Append(" where A.ZJLX=:ZJLX AND A.ZJHM=:ZJHM AND A.MS_SPLB=:MS_SPLB");

                    // Used amounts are reset per category so that a category with no POS_MSD_LB
                    // row does not inherit the previous category's values.
                    ygsl = 0;
                    ygzl = 0;
                    obj = new { MS_SPLB = mygoods.Ms_spdl, ORDERNO = orderno, ZJLX = zjlx, ZJHM = zjhm };
                    dt = DbHelper.SelectAll(strsql.ToString(), obj);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        ygsl = DbUtils.GetDouble(dt.Rows[0]["YGSL"]);
                        ygzl = DbUtils.GetDouble(dt.Rows[0]["YGZL"]);
                    }


                    //计算
                    if (xgzl > 0)
                    {
                        if (ygzl >= xgzl)
                        {
                            outcount_zl = mygoods.Weight;
                        }
                        else
                        {
                            if (mygoods.Weight > (xgzl - ygzl))
                            {
                                outcount_zl = mygoods.Weight - (xgzl - ygzl);
                            }

                        }
                    }

                    if (xgsl > 0)
                    {
                        if (ygsl >= xgsl)
                        {
                            outcount_sl = mygoods.SaleCount;
                        }
                        else
                        {
                            if (mygoods.SaleCount > (xgsl - ygsl))
                            {
                                outcount_sl = mygoods.SaleCount - (xgsl - ygsl);
                            }

                        }
                    }

                    // Any excess stops the check at this category; later categories are not
                    // examined.
                    if (outcount_sl > 0 || outcount_zl > 0)
                    {
                        tips = mslbmc + "类别已超限量，开始计算税金";
                        return false;
                    }

                    // The money check uses the whole merged list, so it gives the same answer in
                    // every category pass.
                    if (memberTaxInfo.gmjexz >= hzse)
                    {

                        int licalulatemoney=0;
                        licalulatemoney = OrderProc.GetCalculateAmount_TAX(GLKDZList);

                        if (!((memberTaxInfo.sqzxe - hzse) >= licalulatemoney))
                        {
                            tips = "已超额度，开始计算税金";
                            return false;
                        }

                    }
                    else
                    {
                        tips = "已超额度，开始计算税金";
                        return false;
                    }
                }
            }
            catch (Exception er)
            {

                // An error while reading limits or used amounts is logged and reported through
                // msgInfo.
                LogHelper.Error("没有查到免税类别限购！", er);
                msgInfo = ErrorMsg.E2001("免税类别限购异常", "免税类别限购异常!", "");
                return false;
            }
            

            #endregion

            return true;
        }
        #endregion

        #region 添加订单会员 AddOrderMember

        /// <summary>
        /// Attaches a member to an order, or removes it when paramInfo.isNew is false. The member
        /// comes from a placeholder, QueryMember_MaoKu or CrmQuery.GetVipCard depending on
        /// isOffline and the till's crmChannel. It may be checked against the order's certificate
        /// data before OrderDB.SaveMember stores it.
        /// </summary>
        public static bool AddOrderMember_Old(P_GetMemberInfo paramInfo, out VipCard memberInfo, out MsgInfo msgInfo, int DeliveryType = -2)
        {
            object result = null;
            bool ret = false;
            memberInfo = null;
            CommonService.PubData.VELLAVAN vellavan;
            // The call's return value is not used; a null vellavan is what signals failure.
            BaseService.Common.VELLAVANProc.GetVELLAVANInfo(paramInfo.sktno, paramInfo.storeCode, out vellavan, out msgInfo, 0);
            if (vellavan == null)
                return false;

            // A crmChannel of -1 means the till has member handling switched off, so no lookup is
            // attempted.
            if (vellavan.crmChannel == -1)
            {
                msgInfo = ErrorMsg.E2001("订单会员操作", "本款台不支持会员！", "");
                return false;
            }
            // For an existing attachment the member is deleted and the method returns without any
            // lookup or save. Success needs both a true result and a null msgInfo.
            if (!paramInfo.isNew)
            {
                ret = OrderDB.DeleteMember(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
                if (msgInfo == null && ret)
                    return true;
                else
                    return false;

            }
            // Offline mode builds a member from the input alone. condType "3" puts cardNo into
            // mobile, and any other value puts it into cardCode.
            if (paramInfo.isOffline == "1")
            {
                memberInfo = new VipCard();
                memberInfo.vipName = "虚拟会员";
                if (paramInfo.condType == "3")
                {
                    memberInfo.mobile = paramInfo.cardNo;
                }
                else
                {
                    memberInfo.cardCode = paramInfo.cardNo;
                }
            }
            else
            {
                // Channel 2 queries by phone when condType is "3" and by card number otherwise.
                // The result's JSON fields are then mapped onto a VipCard.
                if (vellavan.crmChannel == 2)
                {
                    if (paramInfo.condType == "3")
                    {
                        object obj = new { vipPhoneNumber = paramInfo.cardNo, sktno = paramInfo.sktno, storeCode = paramInfo.storeCode };

                        if (!MaoKuProcNew.QueryMember_MaoKu(obj, out result, out msgInfo))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        object obj = new { vipCardNo = paramInfo.cardNo, sktno = paramInfo.sktno, storeCode = paramInfo.storeCode };

                        if (!MaoKuProcNew.QueryMember_MaoKu(obj, out result, out msgInfo))
                        {
                            return false;
                        }
                    }
                    // Serializing and parsing back gives a JObject whatever runtime type
                    // QueryMember_MaoKu returned in result.
                    JObject jobj = JsonHelper.FromJson<JObject>(JsonHelper.ToJson(result));
                    if (jobj == null)
                    {
                        msgInfo = ErrorMsg.E2001("订单会员操作", "猫酷会员查询失败！", "");
                        return false;
                    }
                    else
                    {
                        memberInfo = new VipCard();

                        memberInfo.cardId = DbUtils.GetInt(jobj.GetJObjectValue("ThirdPartyCardID"));
                        memberInfo.cardTypeId = DbUtils.GetInt(jobj.GetJObjectValue("MallCardTypeID"));
                        memberInfo.cardCode = jobj.GetJObjectValue("MallCardNo");
                        memberInfo.mobile = jobj.GetJObjectValue("Mobile");
                        memberInfo.birthday = jobj.GetJObjectValue("Birthday");
                        memberInfo.cardTypeName = jobj.GetJObjectValue("MallCardName");
                        memberInfo.vipName = jobj.GetJObjectValue("NickName");
                        memberInfo.validCent = jobj.GetJObjectValue("Score");
                        // discType is fixed at 0 on this path.
                        memberInfo.discType = 0;



                    }
                }
                else
                {

                    QueryMemberInfoReq req = new QueryMemberInfoReq();
                    // int.Parse throws when condType is not numeric, so this path needs a numeric
                    // condition type.
                    req.condType = int.Parse(paramInfo.condType);
                    req.condValue = paramInfo.cardNo;
                    req.sktno = paramInfo.sktno;
                    req.storeCode = paramInfo.storeCode;
                    
                    // msgInfo is created before the ref call so that GetVipCard has an instance to
                    // fill.
                    msgInfo = new MsgInfo();
                    if (!CrmQuery.GetVipCard(req, ref memberInfo, ref msgInfo))
                    {
                        return false;
                    }
                    // zkType and inputType are copied from the request only on this CRM path.
                    memberInfo.zkType = paramInfo.zkType;
                    memberInfo.inputType=paramInfo.condType;
                }

                
            }


            if (vellavan.checkVipBuyerInfo == 1)
            {
                // The identity check runs only when the till sets checkVipBuyerInfo to 1 and the
                // delivery type is OFF, FDD or WARE.
                if (DeliveryType == (int)EnumList.enumDeliveryType.OFF || DeliveryType == (int)EnumList.enumDeliveryType.FDD || DeliveryType == (int)EnumList.enumDeliveryType.WARE)
                {
                    OrderIdentityInfo orderIdentity = TaxOrderDB.GetOrderCertificateInfo(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
                    if (orderIdentity == null)
                    {
                        msgInfo = ErrorMsg.E2001("未找到此订单的配送信息！");
                        return false;
                    }
                    // && binds tighter than ||, so the check passes when name and ID both match,
                    // or when the phone alone matches, with spaces removed. Example: names "Li
                    // Ming" and "LiMing" with equal ID numbers pass even if the phones differ.
                    if (!(orderIdentity.passengerName.Replace(" ", "") == memberInfo.vipName.Replace(" ", "") && (orderIdentity.idNo ?? "").Replace(" ", "") == (memberInfo.idNo ?? "").Replace(" ", "") || (orderIdentity.phone ?? "").Replace(" ", "") == (memberInfo.mobile ?? "").Replace(" ", "")))
                    {
                        msgInfo = ErrorMsg.E2001("订单顾客信息的与会员信息不符！");
                        return false;
                    }
                }
            }

            // Saving counts as success only when SaveMember returns true and leaves msgInfo null.
            ret = OrderDB.SaveMember(int.Parse(paramInfo.storeCode), paramInfo.orderNo, paramInfo.sktno, memberInfo, out msgInfo);
            if (msgInfo == null && ret)
                return true;
            else
                return false;

        }
        #endregion
    }
}
