/*
 * Loads the goods lines of one order and maps each database row to a Goods object, reading
 * SKTORDER_ITEM when flag is 1 and ORDER_ITEM otherwise. The order header is read first through
 * OrderDB.GetOrderInfo, because its FreeTax_BJ mark decides whether a free-tax table is joined
 * into the query. Columns from later schema versions are both selected and read only when
 * CommonUtils.CheckVersionBig passes for that version. After mapping, OrderDB helpers add
 * discount-split details to the list and, when base goods info was requested, the real substitute
 * sale counts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using GoodsService.Bussiness;
using OrderService.Data;

namespace OrderService.Order.OBRANOR
{
    /// <summary>
    /// 订单数据库操作方法
    /// </summary>
    class OrderDB_OBRANOR
    {
        /// <summary>
        /// 查找订单商品列表
        /// </summary>
        /// <param name="storeId">分店编号</param>
        /// <param name="orderNo">订单号</param> 
        /// <param name="msgInfo">返回消息</param>
        /// <param name="flag">0：暂存，1：已提交</param>
        /// <param name="isSelectSPXX">是否查基础商品信息，1：要查，其它不查</param>
        /// <param name="returnTax">是否返回税信息，1：要返回</param>
        /// <returns>返回可用数据，失败时返回NULL</returns>
        public static List<Goods> GetOrderGoodsList(int storeId, string orderNo, out MsgInfo msgInfo, int flag = 0, int isSelectSPXX = 1, bool returnTax = false)
        {
            List<Goods> goodsList = null;
            msgInfo = null;
            StringBuilder sb = new StringBuilder();
            // The header is needed before the SQL is built, since its FreeTax_BJ and VellavanNo
            // are used below; the msgInfo it sets can be overwritten by later steps.
            TicketInfo order = OrderDB.GetOrderInfo(storeId, orderNo, out msgInfo, "", "", flag);
            object param = new object();
            try
            {
                sb.Length = 0;
                // Every column named here or in the version-gated appends must also be read in the
                // row loop, and the reverse: reading a column that was not selected throws and
                // ends in the catch below.
                sb.Append("select A.TCKT_INX,A.INX,A.DEPTID,A.SP_ID,A.BARCODE,A.LSDJ,A.XSSL,A.XSJE,A.ZKJE,A.CRMINX,A.GUID,A.INPUTCODE,A.CODE,A.DEPTCODE," +
                    "A.MBYH,A.YHJE,A.STAMP,A.YYY,A.TCKT_INX_OLD,A.INX_OLD,JF");
                if (CommonUtils.CheckVersionBig("1.02"))
                { sb.Append(",A.BZ"); }
                if (CommonUtils.CheckVersionBig("1.03"))
                { sb.Append(",A.CXSPBJ"); }
                if (CommonUtils.CheckVersionBig("1.06"))
                { sb.Append(",A.BGH"); }
                if (CommonUtils.CheckVersionBig("1.07"))
                { sb.Append(",A.XSDD_JLBH,A.SPJX"); }
                if (CommonUtils.CheckVersionBig("1.16"))
                { sb.Append(",A.YDBJ"); }
                // The original order number and store columns are selected on every version, so
                // they are read in every row without a version check.
                sb.Append(",A.ORDERNO_ORIGINAL,A.FDBH_ORIGINAL");

                if (CommonUtils.CheckVersionBig("1.10"))
                { sb.Append(",B.SPTYPE"); }
                if (CommonUtils.CheckVersionBig("1.17"))
                { sb.Append(",A.XJBARCODE"); }
                if (flag == 1)
                {
                    sb.Append(" from SKTORDER_ITEM A");
                }
                else
                {
                    sb.Append(" from ORDER_ITEM A");
                }
                // SPXX is joined only from 1.10 on, where its join condition is added below.
                if (CommonUtils.CheckVersionBig("1.10"))
                {
                    sb.Append(",SPXX B");
                }
                // With FreeTax_BJ equal to 1 the free-tax table is joined on GUID and ORDERNO, so
                // only goods lines that have a matching free-tax row come back.
                if (order.FreeTax_BJ == 1)
                {
                    if (flag == 1)
                    {
                        sb.Append(" ,SKTPOS_ORDER_FREETAX C");
                    }
                    else
                    {
                        sb.Append(" ,POS_ORDER_FREETAX C");
                    }
                }
                // FDBH is bound in the parameters on every version, but the SQL uses it only once
                // the SPXX join condition is appended.
                sb.Append(" where A.ORDERNO =:ORDERNO ");
                if (CommonUtils.CheckVersionBig("1.10"))
                {
                    sb.Append(" AND A.SP_ID=B.SP_ID AND B.FDBH=:FDBH");
                }
                if (order.FreeTax_BJ == 1)
                {
                    sb.Append(" AND A.GUID=C.GUID AND A.ORDERNO = C.ORDERNO");
                }
                // Sorting by sub-ticket index and then line index keeps lines grouped by
                // sub-ticket and in line order within each.
                sb.Append(" ORDER BY A.TCKT_INX,A.INX ASC");
                param = new
                {
                    ORDERNO = orderNo,
                    FDBH = storeId
                };

                DataTable dtCurrent = DbHelper.SelectAll(sb.ToString(), param);
                // No rows gives a null list plus an E2001 message, not an empty list.
                if (dtCurrent != null && dtCurrent.Rows.Count > 0)
                {
                    goodsList = new List<Goods>();
                    for (int i = 0; i < dtCurrent.Rows.Count; i++)
                    {
                        Goods goods = new Goods();
                        goods.SubTicktInx = DbUtils.GetInt(dtCurrent.Rows[i]["TCKT_INX"]);
                        goods.SubGoodsInx = DbUtils.GetInt(dtCurrent.Rows[i]["INX"]);

                        goods.DeptId = DbUtils.GetInt(dtCurrent.Rows[i]["DEPTID"]);
                        goods.DeptCode = DbUtils.GetString(dtCurrent.Rows[i]["DEPTCODE"]);
                        goods.Id = DbUtils.GetInt(dtCurrent.Rows[i]["SP_ID"]);
                        goods.BarCode = DbUtils.GetString(dtCurrent.Rows[i]["BARCODE"]);
                        goods.Price = DbUtils.GetMoney(dtCurrent.Rows[i]["LSDJ"]);
                        goods.SaleCount = DbUtils.GetDouble(dtCurrent.Rows[i]["XSSL"]);
                        goods.Cent = DbUtils.GetDouble(dtCurrent.Rows[i]["JF"]);
                        goods.SaleMoney = DbUtils.GetMoney(dtCurrent.Rows[i]["XSJE"]);
                        goods.Discount = DbUtils.GetMoney(dtCurrent.Rows[i]["ZKJE"]);
                        goods.CrmInx = DbUtils.GetInt(dtCurrent.Rows[i]["CRMINX"]);
                        // CrmInxOld is filled from the same CRMINX column as CrmInx, so the two
                        // are equal right after loading.
                        goods.CrmInxOld = DbUtils.GetInt(dtCurrent.Rows[i]["CRMINX"]);
                        goods.GoodsGuid = DbUtils.GetString(dtCurrent.Rows[i]["GUID"]);
                        goods.InputCode = DbUtils.GetString(dtCurrent.Rows[i]["INPUTCODE"]);
                        goods.Code = DbUtils.GetString(dtCurrent.Rows[i]["CODE"]);
                        int curYHJE = DbUtils.GetMoney(dtCurrent.Rows[i]["YHJE"]);

                        goods.DecreasePreferential = DbUtils.GetMoney(dtCurrent.Rows[i]["MBYH"]);
                        // Preferential_NOMD is YHJE minus MBYH; for example YHJE 300 and MBYH 100
                        // give 200, with the 100 kept in DecreasePreferential.
                        goods.Preferential_NOMD = curYHJE - goods.DecreasePreferential;
                        goods.Stamp = DbUtils.GetString(dtCurrent.Rows[i]["STAMP"]);
                        goods.PersonId = DbUtils.GetInt(dtCurrent.Rows[i]["YYY"]);
                        goods.SubGoodsInx_old = DbUtils.GetInt(dtCurrent.Rows[i]["INX_OLD"]);
                        goods.SubTicktInx_old = DbUtils.GetInt(dtCurrent.Rows[i]["TCKT_INX_OLD"]);

                        // With isSelectSPXX set to 1, GoodsProc.GetGoodsInfo runs once per row,
                        // adding a lookup for each goods line; any other value skips it.
                        if (isSelectSPXX == 1)
                        {
                            GoodsProc.GetGoodsInfo(goods, storeId, orderNo, order.VellavanNo, flag);
                        }
                        // Each check here mirrors the select-list check for the same version, so a
                        // column is read only when it was selected.
                        if (CommonUtils.CheckVersionBig("1.02"))
                        {
                            goods.Remark = DbUtils.GetString(dtCurrent.Rows[i]["BZ"]);
                        }
                        if (CommonUtils.CheckVersionBig("1.03"))
                        {
                            goods.PromotionGoodsbj = DbUtils.GetString(dtCurrent.Rows[i]["CXSPBJ"]);
                        }
                        if (CommonUtils.CheckVersionBig("1.06"))
                        {
                            goods.PackageNo = DbUtils.GetString(dtCurrent.Rows[i]["BGH"]);
                        }
                        if (CommonUtils.CheckVersionBig("1.07"))
                        {
                            goods.Xsdd_jlbh = DbUtils.GetString(dtCurrent.Rows[i]["XSDD_JLBH"]);
                            goods.Spjx = DbUtils.GetInt(dtCurrent.Rows[i]["SPJX"]);
                        }
                        if (CommonUtils.CheckVersionBig("1.16"))
                        {
                            goods.Yd_bj = DbUtils.GetInt(dtCurrent.Rows[i]["YDBJ"]);
                        }
                        if (CommonUtils.CheckVersionBig("1.17"))
                        {
                            goods.Xj_Barcode = DbUtils.GetString(dtCurrent.Rows[i]["XJBARCODE"]);
                        }
                        goods.OriginalOrderNo = DbUtils.GetString(dtCurrent.Rows[i]["ORDERNO_ORIGINAL"]);
                        goods.OriginalStoreId = DbUtils.GetInt(dtCurrent.Rows[i]["FDBH_ORIGINAL"]);

                        goodsList.Add(goods);
                    }
                }
                else
                {
                    msgInfo = ErrorMsg.E2001("订单商品没有查到", "订单商品不存在!");
                    return goodsList;
                }
            }
            catch (Exception ex)
            {
                // Any exception while building, querying or mapping ends up here; goodsList may
                // already hold the rows mapped so far, and that partial list is returned with the
                // error message.
                LogHelper.Error("订单" + orderNo + "订单查找异常！", ex);
                msgInfo = ErrorMsg.E2001("订单查找异常", "订单查找异常!");
                return goodsList;
            }
            // Post-processing runs only for a non-empty list, and each helper writes msgInfo, so
            // the caller sees the message from the last helper that ran.
            if (goodsList != null && goodsList.Count > 0)
            {
                //增加记录商品分摊明细
                OrderDB.GetORDER_ITEM_DISC(orderNo, goodsList, out msgInfo, flag);
                //增加订单买赠返回商品真实替售数量
                if (isSelectSPXX == 1)
                {
                    // Substitute counts are filled only when base goods info was fetched, matching
                    // the isSelectSPXX gate in the row loop.
                    OrderDB.GetORDER_ITEM_THSL(orderNo, goodsList, out msgInfo);
                }

            }
            return goodsList;
        }

    }
}
