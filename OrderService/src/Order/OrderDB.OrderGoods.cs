/*
 * Reads the line items of a sales order from the database into Goods objects: either every line of
 * an order, or the single line that matches a goods GUID. Both methods first load the VELLAVAN
 * configuration for the order's counter number. That configuration, together with the order's
 * tax-free flag, decides which tables, joins and optional columns go into one SQL select, whose
 * column list also grows with CommonUtils.CheckVersionBig gates. Each result row is mapped field
 * by field into a Goods. The Goods is then enriched by further calls and per-row queries, such as
 * goods details, gold items, controlled goods, type and brand. Failures in the query and mapping
 * are logged and reported through the out MsgInfo, and the caller gets null or a partial result.
 */
using CommonService.PubData;
using CommonService.Utils.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using CommonService.Utils.Db;
using GoodsService.Bussiness;
using BaseService.Common;
using Newtonsoft.Json;
using OrderService.Order.OBRANOR;
using Newtonsoft.Json.Linq;


namespace OrderService.Order
{
    /// <summary>
    /// 订单数据库操作对象
    /// </summary>
    public partial class OrderDB
    {
        /// <summary>
        /// 查询订单商品明细列表
        /// </summary>
        /// <param name="storeId">门店编号</param>
        /// <param name="orderNo">订单号</param>
        /// <param name="msgInfo">返回参数</param>
        /// <param name="flag">查询标志 0默认，1款台订单列表(含附属单)</param>
        /// <param name="isSelectSPXX">是否查询商品信息 1是 0否（只查询订单里的商品信息，商品信息从订单表ORDER_ITEM中获取）</param>
        /// <returns></returns>
        public static List<Goods> GetOrderGoodsList(int storeId, string orderNo, out MsgInfo msgInfo, int flag = 0, int isSelectSPXX = 1, bool returnTax = false, int shopid = -1)
        {
            // retList is created only once rows are found, so every early return before that point
            // yields null; callers must check for null and read msgInfo.
            List<Goods> retList = null;

            msgInfo = null;

            // flag is forwarded so the header lookup follows the same flag as the item query
            // below. A null header returns null, with whatever msgInfo GetOrderInfo set.
            OrderService.Data.TicketInfo orderInfo = GetOrderInfo(storeId, orderNo, out msgInfo, "", "", flag);

            if (orderInfo == null)
            {
                return retList;
            }
            VELLAVAN vellavan;
            // The counter number stored on the order header, not a caller argument, picks the
            // configuration; its projectCode and permit_cy steer everything below.
            BaseService.Common.VELLAVANProc.GetVELLAVANInfo(orderInfo.VellavanNo, storeId.ToString(), out vellavan, out msgInfo);
            if (vellavan == null)
            {
                // A missing configuration replaces whatever msgInfo GetVELLAVANInfo returned with
                // this generic error.
                msgInfo = ErrorMsg.E2001("没有查到款台配置");
                return retList;
            }
            //该项目的订单调用单独的查询函数
            if (vellavan.projectCode == ProjectCode.Obranor.ToString())
            {
                // Orders for this project are read entirely by OrderDB_OBRANOR. Nothing below runs
                // for them, including the discount and return enrichment.
                return OrderDB_OBRANOR.GetOrderGoodsList(storeId, orderNo, out msgInfo, flag, isSelectSPXX, returnTax);
            }


            // strSql is reused for the per-row SPXX and SPSB queries inside the loop; that works
            // only because the main select has already run by then.
            StringBuilder strSql = new StringBuilder();

            object param = new object();

            try
            {
                strSql.Length = 0;
                // The base columns are always selected. Each column appended below must be read
                // back under the same condition, because DataRow access by a column name that was
                // not selected throws, and the catch block then ends the call.
                strSql.Append("select TCKT_INX,A.INX,A.DEPTID,A.SP_ID,A.BARCODE,A.LSDJ,A.XSSL,A.XSJE,A.ZKJE,A.CRMINX,A.GUID,A.INPUTCODE,A.CODE,A.DEPTCODE,A.MBYH,A.YHJE,A.STAMP,A.YYY,A.TCKT_INX_OLD,A.INX_OLD,A.JF");
                // The order header's FreeTax_BJ decides whether the tax columns and joins are
                // added. GetOrderGoods uses the counter's permit_freetax instead.
                if (orderInfo.FreeTax_BJ == 1)
                {
                    strSql.Append(",B.MS_SL,B.MS_SPDL,B.MS_SPXL,B.MS_WSJG,B.ECODE,B.FREE_SPBJ,C.TAXAMOUNT,C.TAXFREEAMOUNT,C.TAXFREEAMOUNT_TAXEDPRODUCT,FREETAX_SL,TAX_SL,PRICEBEFORE,B.SHOPID,C.TAXED");
                }

                if (CommonUtils.CheckVersionBig("1.02"))
                {
                    strSql.Append(",A.BZ");
                }

                if (CommonUtils.CheckVersionBig("1.03"))
                {
                    strSql.Append(",A.CXSPBJ");
                }

                if (CommonUtils.CheckVersionBig("1.06"))
                {
                    strSql.Append(",A.BGH");
                }

                if (CommonUtils.CheckVersionBig("1.07"))
                {
                    strSql.Append(",A.XSDD_JLBH,A.SPJX");
                }

                if (CommonUtils.CheckVersionBig("1.16"))
                {
                    strSql.Append(",A.YDBJ");
                }
                // The original order number and store columns are selected without any version
                // gate and are read back for every row.
                strSql.Append(",A.ORDERNO_ORIGINAL,A.FDBH_ORIGINAL");

                if (CommonUtils.CheckVersionBig("1.17"))
                {
                    strSql.Append(",A.XJBARCODE");
                }

                if (CommonUtils.CheckVersionBig("1.21"))
                {
                    strSql.Append(",A.TJRCODE");
                }

                // Taste ids are selected only when permit_cy is 0; the same test guards the read
                // and the taste-name lookup in the loop.
                if (vellavan.permit_cy == 0)
                {
                    strSql.Append(",A.TASTEID");
                }

                // flag 1 reads SKTORDER_ITEM instead of ORDER_ITEM, and the same switch picks the
                // matching free-tax table further down.
                if (flag == 1)
                {
                    strSql.Append(" from SKTORDER_ITEM A");
                }
                else
                {
                    strSql.Append(" from ORDER_ITEM A");
                }

                if (orderInfo.FreeTax_BJ == 1)
                {
                    strSql.Append(",SPXX B");
                }

                if (orderInfo.FreeTax_BJ == 1)
                {
                    if (flag == 1)
                    {
                        strSql.Append(" ,SKTPOS_ORDER_FREETAX C");
                    }
                    else
                    {
                        strSql.Append(" ,POS_ORDER_FREETAX C");
                    }
                }
                strSql.Append(" where A.ORDERNO =:ORDERNO ");

                // With the tax-free flag, SPXX and the free-tax table are plain inner joins. An
                // item line with no SPXX row for this store, or no free-tax row with the same GUID
                // and order, is therefore left out of the result.
                if (orderInfo.FreeTax_BJ == 1)
                {
                    strSql.Append(" AND A.SP_ID=B.SP_ID AND B.FDBH=:FDBH");
                    if (orderInfo.FreeTax_BJ == 1)
                    {
                        strSql.Append(" AND A.GUID=C.GUID AND A.ORDERNO = C.ORDERNO");
                    }
                }
                if (orderInfo.FreeTax_BJ == 1)
                {
                    strSql.Append(" AND A.SP_ID=B.SP_ID AND B.FDBH=:FDBH AND A.GUID=C.GUID");
                    strSql.Append(" AND A.ORDERNO = C.ORDERNO");
                }
                strSql.Append(" ORDER BY A.TCKT_INX,A.INX ASC");

                // FDBH binds the store id; only the free-tax join conditions refer to it.
                param = new { ORDERNO = orderNo, FDBH = storeId };

                System.Data.DataTable dt = DbHelper.SelectAll(strSql.ToString(), param);

                // An order with no item rows is reported as not found in the else branch and
                // returns null.
                if (dt != null && dt.Rows.Count > 0)
                {
                    retList = new List<Goods>();
                    //遍历循环获取订单商品信息
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        Goods goods = new Goods();

                        goods.SubTicktInx = DbUtils.GetInt(dt.Rows[i]["TCKT_INX"]);

                        goods.SubGoodsInx = DbUtils.GetInt(dt.Rows[i]["INX"]);

                        goods.DeptId = DbUtils.GetInt(dt.Rows[i]["DEPTID"]);

                        goods.DeptCode = DbUtils.GetString(dt.Rows[i]["DEPTCODE"]);

                        goods.Id = DbUtils.GetInt(dt.Rows[i]["SP_ID"]);

                        goods.BarCode = DbUtils.GetString(dt.Rows[i]["BARCODE"]);

                        goods.Price = DbUtils.GetMoney(dt.Rows[i]["LSDJ"]);

                        goods.SaleCount = DbUtils.GetDouble(dt.Rows[i]["XSSL"]);

                        goods.Cent = DbUtils.GetDouble(dt.Rows[i]["JF"]);


                        // For a tax-free order, when the caller did not ask for tax (returnTax
                        // false), the tax is taken out of the sale amount. For example, XSJE 1000
                        // with TAXAMOUNT 130 gives SaleMoney 870; with returnTax true it stays
                        // 1000.
                        if (orderInfo.FreeTax_BJ == 1 && !returnTax)
                        {
                            goods.SaleMoney = DbUtils.GetMoney(dt.Rows[i]["XSJE"]) - DbUtils.GetMoney(dt.Rows[i]["TAXAMOUNT"]);
                        }
                        else
                        {
                            goods.SaleMoney = DbUtils.GetMoney(dt.Rows[i]["XSJE"]);
                        }
                        goods.Discount = DbUtils.GetMoney(dt.Rows[i]["ZKJE"]);

                        goods.CrmInx = DbUtils.GetInt(dt.Rows[i]["CRMINX"]);

                        // CrmInx and CrmInxOld are both set from the same CRMINX value here.
                        goods.CrmInxOld = DbUtils.GetInt(dt.Rows[i]["CRMINX"]);

                        goods.GoodsGuid = DbUtils.GetString(dt.Rows[i]["GUID"]);

                        goods.InputCode = DbUtils.GetString(dt.Rows[i]["INPUTCODE"]);

                        goods.Code = DbUtils.GetString(dt.Rows[i]["CODE"]);

                        int yhje = DbUtils.GetMoney(dt.Rows[i]["YHJE"]);

                        goods.DecreasePreferential = DbUtils.GetMoney(dt.Rows[i]["MBYH"]);

                        // Preferential_NOMD is YHJE minus MBYH. For example, YHJE 500 and MBYH 200
                        // give 300; yhje is used only for this difference.
                        goods.Preferential_NOMD = yhje - goods.DecreasePreferential;

                        goods.Stamp = DbUtils.GetString(dt.Rows[i]["STAMP"]);

                        goods.PersonId = DbUtils.GetInt(dt.Rows[i]["YYY"]);

                        goods.SubGoodsInx_old = DbUtils.GetInt(dt.Rows[i]["INX_OLD"]);

                        goods.SubTicktInx_old = DbUtils.GetInt(dt.Rows[i]["TCKT_INX_OLD"]);

                        //商品信息
                        if (isSelectSPXX == 1)
                        {
                            // GetGoodsInfo receives the goods object, and its return value is not
                            // used. It runs before the version-gated reads below, so where both
                            // set the same property, the item row's value is the one kept.
                            GoodsProc.GetGoodsInfo(goods, storeId, orderNo, orderInfo.VellavanNo, flag);
                        }

                        // Each read from here on is guarded by the same CheckVersionBig argument
                        // that added its column to the select, keeping reads and selected columns
                        // paired.
                        if (CommonUtils.CheckVersionBig("1.02"))
                        {
                            goods.Remark = DbUtils.GetString(dt.Rows[i]["BZ"]);
                        }

                        if (CommonUtils.CheckVersionBig("1.03"))
                        {
                            goods.PromotionGoodsbj = DbUtils.GetString(dt.Rows[i]["CXSPBJ"]);
                        }

                        if (CommonUtils.CheckVersionBig("1.06"))
                        {
                            goods.PackageNo = DbUtils.GetString(dt.Rows[i]["BGH"]);
                        }

                        if (CommonUtils.CheckVersionBig("1.07"))
                        {
                            goods.Xsdd_jlbh = DbUtils.GetString(dt.Rows[i]["XSDD_JLBH"]);

                            goods.Spjx = DbUtils.GetInt(dt.Rows[i]["SPJX"]);
                        }

                        if (CommonUtils.CheckVersionBig("1.16"))
                        {
                            goods.Yd_bj = DbUtils.GetInt(dt.Rows[i]["YDBJ"]);
                        }

                        if (CommonUtils.CheckVersionBig("1.17"))
                        {
                            goods.Xj_Barcode = DbUtils.GetString(dt.Rows[i]["XJBARCODE"]);
                        }

                        if (CommonUtils.CheckVersionBig("1.21"))
                        {
                            goods.TjrCode = DbUtils.GetString(dt.Rows[i]["TJRCODE"]);
                        }

                        if (orderInfo.FreeTax_BJ == 1)
                        {
                            // These reads use the SPXX and free-tax columns, which exist in the
                            // row only when the tax-free flag added them to the select.
                            goods.Ms_sl = DbUtils.GetFloat(dt.Rows[i]["MS_SL"]);

                            goods.Ms_spdl = DbUtils.GetString(dt.Rows[i]["MS_SPDL"]);

                            goods.Ms_spxl = DbUtils.GetString(dt.Rows[i]["MS_SPXL"]);

                            goods.Ecode = DbUtils.GetString(dt.Rows[i]["ECODE"]);

                            goods.Free_spbj = DbUtils.GetInt(dt.Rows[i]["FREE_SPBJ"]);

                            goods.Ms_wsjg = DbUtils.GetMoney(dt.Rows[i]["PRICEBEFORE"]);

                            goods.TaxAmount = DbUtils.GetMoney(dt.Rows[i]["TAXAMOUNT"]);
                            goods.Freetax_count = DbUtils.GetFloat(dt.Rows[i]["FREETAX_SL"]);
                            goods.Tax_count = DbUtils.GetFloat(dt.Rows[i]["TAX_SL"]);

                            // Xsje_FreeTax takes TAXFREEAMOUNT when it is non-zero, then is
                            // replaced by TAXFREEAMOUNT_TAXEDPRODUCT when that is non-zero. So 300
                            // and 120 leave 120, and two zeros leave the property untouched;
                            // TaxFreeAmount and TaxFreeAmount_TaxedProduct each keep their own
                            // value.
                            if (DbUtils.GetMoney(dt.Rows[i]["TAXFREEAMOUNT"]) != 0)
                            {
                                goods.Xsje_FreeTax = DbUtils.GetMoney(dt.Rows[i]["TAXFREEAMOUNT"]);
                                goods.TaxFreeAmount = DbUtils.GetMoney(dt.Rows[i]["TAXFREEAMOUNT"]);
                            }
                            if (DbUtils.GetMoney(dt.Rows[i]["TAXFREEAMOUNT_TAXEDPRODUCT"]) != 0)
                            {
                                goods.Xsje_FreeTax = DbUtils.GetMoney(dt.Rows[i]["TAXFREEAMOUNT_TAXEDPRODUCT"]);
                                goods.TaxFreeAmount_TaxedProduct = DbUtils.GetMoney(dt.Rows[i]["TAXFREEAMOUNT_TAXEDPRODUCT"]);
                            }
                            goods.Taxed = DbUtils.GetInt(dt.Rows[i]["TAXED"]);
                        }
                        if (vellavan.permit_cy == 0)
                        {
                            // The taste-name lookup uses the shopid argument, which defaults to
                            // -1, and assigns msgInfo; rows with an empty taste id skip it.
                            goods.TasteId = DbUtils.GetString(dt.Rows[i]["TASTEID"]);
                            if (!string.IsNullOrEmpty(goods.TasteId))
                            {
                                goods.TasteName = GoodsFlavorProc.GetCYGoodsTasteName(shopid, goods.Id, goods.TasteId, out msgInfo);
                            }
                        }

                        //商品类型为4 黄金产品 需要通过样品规格查询商品真实编码
                        if (goods.GoodsType == 4)
                        {
                            // GoodsType at this point holds whatever was set before, for example
                            // by GetGoodsInfo. The SPTYPE query further down sets it only
                            // afterwards, so that query does not affect this test for the same
                            // row. The helper also assigns msgInfo.
                            QueryOrderGoldGoodsInfo(storeId, orderNo, goods, out msgInfo, flag);

                        }

                        //如果该商品是控货商品 需要查询商品原本的行编号
                        if (goods.Spjx != -1)
                        {
                            // Like the other enrichment calls, this assigns msgInfo. On success,
                            // the msgInfo a caller sees is the one left by the last of these
                            // calls, or by the discount and return reads after the loop.
                            GoodsProc.QueryOrderJDGoodsInfo(storeId, goods, out msgInfo);

                        }

                        // These two columns are always selected, so they are read without a
                        // version gate.
                        goods.OriginalOrderNo = DbUtils.GetString(dt.Rows[i]["ORDERNO_ORIGINAL"]);
                        //添加原门店号
                        goods.OriginalStoreId = DbUtils.GetInt(dt.Rows[i]["FDBH_ORIGINAL"]);

                        if (CommonUtils.CheckVersionBig("1.10"))
                        {
                            strSql.Length = 0;

                            // This runs one extra SPXX query per item line, reading SPTYPE and
                            // FKCXSBJ for this goods id and store; FKCXSBJ is wrapped through
                            // DbUtils.GetNvl.
                            strSql.Append(" select SPTYPE, " + DbUtils.GetNvl("nvl(FKCXSBJ,0)") + " FKCXSBJ FROM SPXX ");
                            strSql.Append(" WHERE SP_ID=:SP_ID AND FDBH=:FDBH");

                            param = new { SP_ID = goods.Id, FDBH = storeId };

                            DataTable spxxInfoDT = DbHelper.SelectAll(strSql.ToString(), param);

                            // Only the first matching row is used. When none is found, GoodsType
                            // and CtrlNegSell keep their earlier values.
                            if (spxxInfoDT != null && spxxInfoDT.Rows.Count > 0)
                            {
                                goods.GoodsType = DbUtils.GetInt(spxxInfoDT.Rows[0]["SPTYPE"]);
                                goods.CtrlNegSell = DbUtils.GetInt(spxxInfoDT.Rows[0]["FKCXSBJ"]);
                            }
                        }

                        //查询商标名称
                        if (goods.SbId > 0 && CommonUtils.CheckVersionBig("1.13"))
                        {
                            // SbId is not read from the item row in this method, so this brand
                            // lookup runs only if earlier code set SbId above 0.
                            strSql.Length = 0;

                            strSql.Append(" select NAME FROM SPSB ");
                            strSql.Append(" WHERE SBID=:SBID");

                            param = new { SBID = goods.SbId };

                            DataTable spsbInfoDT = DbHelper.SelectAll(strSql.ToString(), param);

                            if (spsbInfoDT != null && spsbInfoDT.Rows.Count > 0)
                            {
                                goods.SbName = DbUtils.GetString(spsbInfoDT.Rows[0]["NAME"]);
                            }
                        }
                        // A goods object is added only after all of its enrichment has run. If any
                        // step throws, the lines added so far remain in retList, which the catch
                        // block returns.
                        retList.Add(goods);
                    }
                }
                else
                {
                    // This path is reached only when the select returned no rows, so retList is
                    // still null here.
                    msgInfo = ErrorMsg.E2001("订单商品没有查到", "订单商品不存在!", "");

                    return retList;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the order number and replaced by a generic error;
                // retList may already hold the lines mapped before the failure.
                CommonService.LogHelper.Error("订单" + orderNo + "订单查找异常！", ex);
                msgInfo = ErrorMsg.E2001("订单查找异常", "订单查找异常!", "");
                return retList;
            }

            // Discount and return-quantity details are read only after every line has been mapped,
            // because both calls take the whole list; their msgInfo replaces any set inside the
            // loop.
            if (retList != null && retList.Count > 0)
            {
                //读取订单分摊折扣信息
                GetORDER_ITEM_DISC(orderNo, retList, out msgInfo, flag);

                //订单分摊退货数量信息
                if (isSelectSPXX == 1)
                {
                   // Return quantities are skipped when isSelectSPXX is 0, while discount data is
                   // read either way.
                   GetORDER_ITEM_THSL(orderNo, retList, out msgInfo);
                }
            }

            return retList;
        }

        /// <summary>
        /// 查询订单单条商品明细
        /// </summary>
        /// <param name="storeId">门店编号</param>
        /// <param name="orderNo">订单号</param>
        /// <param name="sktno">款台号</param>
        /// <param name="msgInfo">返回参数</param>
        /// <param name="guid">商品guid</param>
        /// <param name="flag">查询标志 0默认，1款台订单列表</param>
        /// <param name="isSelectSPXX">是否查询商品信息 1是 0否（只查询订单里的商品信息，商品信息从订单表ORDER_ITEM中获取）</param>
        /// <returns></returns>
        public static Goods GetOrderGoods(int storeId, string orderNo, string sktno, string guid, out MsgInfo msgInfo, int flag = 0, int isSelectSPXX = 1, bool returnTax = false, int spjx = -1)
        {
            // goods stays null on every error path, so a null return means the line or its counter
            // configuration was not found, with msgInfo saying which.
            Goods goods = null;

            msgInfo = null;

            StringBuilder strSql = new StringBuilder();
            VELLAVAN vellavan;
            // A caller-supplied counter number skips the order header lookup; only an empty sktno
            // makes GetOrderInfo take the number from the order.
            if (string.IsNullOrEmpty(sktno))
            {
                OrderService.Data.TicketInfo orderInfo = GetOrderInfo(storeId, orderNo, out msgInfo, "", "", flag);
                if (orderInfo == null)
                {
                    return goods;
                }
                sktno = orderInfo.VellavanNo;
            }
            BaseService.Common.VELLAVANProc.GetVELLAVANInfo(sktno, storeId.ToString(), out vellavan, out msgInfo);
            if (vellavan == null)
            {
                msgInfo = ErrorMsg.E2001("没有查到款台配置");
                return goods;
            }
           
            // The counter's permit_freetax, logged here at info level, decides the tax columns and
            // joins below, not the order header's FreeTax_BJ used by GetOrderGoodsList.
            CommonService.LogHelper.Info("111skt.permit_freetax=" + vellavan.permit_freetax);
            
            object param = new object();

            try
            {
                strSql.Length = 0;
                // Item columns are aliased with a trailing 1, and every read below uses those
                // aliases, so a new item column needs the suffix in both places. The SPXX and
                // free-tax columns keep their plain names.
                strSql.Append("select A.TCKT_INX as TCKT_INX1,A.INX as INX1,A.DEPTID as DEPTID1,A.SP_ID as SP_ID1,A.BARCODE as BARCODE1,A.LSDJ as LSDJ1,A.XSSL as XSSL1,A.XSJE as XSJE1,A.ZKJE as ZKJE1,A.CRMINX as CRMINX1,A.GUID as GUID1,A.INPUTCODE as INPUTCODE1,A.CODE as CODE1,A.DEPTCODE as DEPTCODE1,A.MBYH as MBYH1,A.YHJE as YHJE1,A.STAMP as STAMP1,A.YYY as YYY1,A.TCKT_INX_OLD as TCKT_INX_OLD1,A.INX_OLD as INX_OLD1,A.JF as JF1");
                if (vellavan.permit_freetax == 1)
                {
                    strSql.Append(",B.MS_SL,B.MS_SPDL,B.MS_SPXL,B.MS_WSJG,B.ECODE,B.FREE_SPBJ,C.TAXAMOUNT,C.TAXFREEAMOUNT,C.TAXFREEAMOUNT_TAXEDPRODUCT,FREETAX_SL,TAX_SL,PRICEBEFORE,B.SHOPID");
                }

                if (CommonUtils.CheckVersionBig("1.02"))
                {
                    strSql.Append(",A.BZ as BZ1");
                }

                if (CommonUtils.CheckVersionBig("1.03"))
                {
                    strSql.Append(",A.CXSPBJ as CXSPBJ1");
                }

                if (CommonUtils.CheckVersionBig("1.06"))
                {
                    strSql.Append(",A.BGH as BGH1");
                }

                if (CommonUtils.CheckVersionBig("1.07"))
                {
                    strSql.Append(",A.XSDD_JLBH as XSDD_JLBH1,A.SPJX as SPJX1");
                }

                if (CommonUtils.CheckVersionBig("1.16"))
                {
                    strSql.Append(",A.YDBJ as YDBJ1");
                }

                // SPTYPE comes from the joined SPXX table in this query, which is why SPXX is also
                // joined when this gate holds, even without tax-free.
                if (CommonUtils.CheckVersionBig("1.10"))
                {
                    strSql.Append(",B.SPTYPE as SPTYPE1");
                }
                if (CommonUtils.CheckVersionBig("1.17"))
                {
                    strSql.Append(",A.XJBARCODE as XJBARCODE1");
                }

                if (CommonUtils.CheckVersionBig("1.21"))
                {
                    strSql.Append(",A.TJRCODE as TJRCODE1");
                }

                if (flag == 1)
                {
                    strSql.Append(" from SKTORDER_ITEM A");
                }
                else
                {
                    strSql.Append(" from ORDER_ITEM A");
                }

                // SPXX is an inner join. When either condition holds, a line whose goods has no
                // SPXX row for this store comes back as not found.
                if (vellavan.permit_freetax == 1 || CommonUtils.CheckVersionBig("1.10"))
                {
                    strSql.Append(",SPXX B");

                    if (vellavan.permit_freetax == 1)
                    {
                        if (flag == 1)
                        {
                            strSql.Append(" ,SKTPOS_ORDER_FREETAX C");
                        }
                        else
                        {
                            strSql.Append(" ,POS_ORDER_FREETAX C");
                        }
                    }
                }
                strSql.Append(" where A.ORDERNO =:ORDERNO ");

                if (vellavan.permit_freetax == 1 || CommonUtils.CheckVersionBig("1.10"))
                {
                    strSql.Append(" AND A.SP_ID=B.SP_ID AND B.FDBH=:FDBH");

                    if (vellavan.permit_freetax == 1)
                    {
                        strSql.Append(" AND A.GUID=C.GUID AND A.ORDERNO = C.ORDERNO");
                    }
                }
                // GUID narrows the select to one goods line. If several rows share it, ORDER BY
                // makes row 0 the one with the lowest TCKT_INX and INX, and the rest are ignored.
                strSql.Append(" AND A.GUID=:GUID");
                strSql.Append(" ORDER BY A.TCKT_INX,A.INX ASC");

                param = new { ORDERNO = orderNo, FDBH = storeId, GUID = guid };

                System.Data.DataTable dt = DbHelper.SelectAll(strSql.ToString(), param);
                
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Only the first row is mapped; i is fixed at 0 so the field reads mirror
                    // those in GetOrderGoodsList.
                    int i = 0;
                    goods = new Goods();

                    goods.SubTicktInx = DbUtils.GetInt(dt.Rows[i]["TCKT_INX1"]);


                    goods.SubGoodsInx = DbUtils.GetInt(dt.Rows[i]["INX1"]);


                    goods.DeptId = DbUtils.GetInt(dt.Rows[i]["DEPTID1"]);

                    goods.DeptCode = DbUtils.GetString(dt.Rows[i]["DEPTCODE1"]);

                    goods.Id = DbUtils.GetInt(dt.Rows[i]["SP_ID1"]);

                    goods.BarCode = DbUtils.GetString(dt.Rows[i]["BARCODE1"]);

                    goods.Price = DbUtils.GetMoney(dt.Rows[i]["LSDJ1"]);

                    goods.SaleCount = DbUtils.GetDouble(dt.Rows[i]["XSSL1"]);

                    goods.Cent = DbUtils.GetDouble(dt.Rows[i]["JF1"]);

                    // The same tax rule as in the list method applies, but it is keyed on
                    // permit_freetax: XSJE1 1000 and TAXAMOUNT 130 give 870 unless returnTax is
                    // true.
                    if (vellavan.permit_freetax == 1 && !returnTax)
                    {
                        goods.SaleMoney = DbUtils.GetMoney(dt.Rows[i]["XSJE1"]) - DbUtils.GetMoney(dt.Rows[i]["TAXAMOUNT"]);
                    }
                    else
                    {
                        goods.SaleMoney = DbUtils.GetMoney(dt.Rows[i]["XSJE1"]);
                    }
                    goods.Discount = DbUtils.GetMoney(dt.Rows[i]["ZKJE1"]);

                    goods.CrmInx = DbUtils.GetInt(dt.Rows[i]["CRMINX1"]);

                    goods.CrmInxOld = DbUtils.GetInt(dt.Rows[i]["CRMINX1"]);

                    goods.GoodsGuid = DbUtils.GetString(dt.Rows[i]["GUID1"]);

                    goods.InputCode = DbUtils.GetString(dt.Rows[i]["INPUTCODE1"]);

                    goods.Code = DbUtils.GetString(dt.Rows[i]["CODE1"]);

                    int yhje = DbUtils.GetMoney(dt.Rows[i]["YHJE1"]);

                    goods.DecreasePreferential = DbUtils.GetMoney(dt.Rows[i]["MBYH1"]);

                    goods.Preferential_NOMD = yhje - goods.DecreasePreferential;

                    goods.Stamp = DbUtils.GetString(dt.Rows[i]["STAMP1"]);

                    goods.PersonId = DbUtils.GetInt(dt.Rows[i]["YYY1"]);

                    goods.SubGoodsInx_old = DbUtils.GetInt(dt.Rows[i]["INX_OLD1"]);

                    goods.SubTicktInx_old = DbUtils.GetInt(dt.Rows[i]["TCKT_INX_OLD1"]);

                    //商品信息
                    if (isSelectSPXX == 1)
                    {
                        GoodsProc.GetGoodsInfo(goods, storeId, orderNo, sktno, flag);
                    }

                    if (CommonUtils.CheckVersionBig("1.02"))
                    {
                        goods.Remark = DbUtils.GetString(dt.Rows[i]["BZ1"]);
                    }

                    if (CommonUtils.CheckVersionBig("1.03"))
                    {
                        goods.PromotionGoodsbj = DbUtils.GetString(dt.Rows[i]["CXSPBJ1"]);
                    }

                    if (CommonUtils.CheckVersionBig("1.06"))
                    {
                        goods.PackageNo = DbUtils.GetString(dt.Rows[i]["BGH1"]);
                    }

                    if (CommonUtils.CheckVersionBig("1.07"))
                    {
                        goods.Xsdd_jlbh = DbUtils.GetString(dt.Rows[i]["XSDD_JLBH1"]);

                        goods.Spjx = DbUtils.GetInt(dt.Rows[i]["SPJX1"]);
                    }

                    if (CommonUtils.CheckVersionBig("1.16"))
                    {
                        goods.Yd_bj = DbUtils.GetInt(dt.Rows[i]["YDBJ1"]);
                    }

                    // Only Xsje_FreeTax is filled from the free-tax amounts here. TaxFreeAmount,
                    // TaxFreeAmount_TaxedProduct and Taxed are not set, and C.TAXED is not
                    // selected.
                    if (vellavan.permit_freetax == 1)
                    {
                        goods.Ms_sl = DbUtils.GetFloat(dt.Rows[i]["MS_SL"]);

                        goods.Ms_spdl = DbUtils.GetString(dt.Rows[i]["MS_SPDL"]);

                        goods.Ms_spxl = DbUtils.GetString(dt.Rows[i]["MS_SPXL"]);

                        goods.Ecode = DbUtils.GetString(dt.Rows[i]["ECODE"]);

                        goods.Free_spbj = DbUtils.GetInt(dt.Rows[i]["FREE_SPBJ"]);

                        goods.Ms_wsjg = DbUtils.GetMoney(dt.Rows[i]["PRICEBEFORE"]);

                        goods.TaxAmount = DbUtils.GetMoney(dt.Rows[i]["TAXAMOUNT"]);
                        goods.Freetax_count = DbUtils.GetFloat(dt.Rows[i]["FREETAX_SL"]);
                        goods.Tax_count = DbUtils.GetFloat(dt.Rows[i]["TAX_SL"]);

                        // When both amounts are non-zero, the taxed-product amount is the one left
                        // in Xsje_FreeTax.
                        if (DbUtils.GetMoney(dt.Rows[i]["TAXFREEAMOUNT"]) != 0)
                        {
                            goods.Xsje_FreeTax = DbUtils.GetMoney(dt.Rows[i]["TAXFREEAMOUNT"]);
                        }
                        if (DbUtils.GetMoney(dt.Rows[i]["TAXFREEAMOUNT_TAXEDPRODUCT"]) != 0)
                        {
                            goods.Xsje_FreeTax = DbUtils.GetMoney(dt.Rows[i]["TAXFREEAMOUNT_TAXEDPRODUCT"]);
                        }
                    }

                    if (CommonUtils.CheckVersionBig("1.10"))
                    {
                        // GoodsType is set from the joined SPTYPE before the gold-goods test
                        // below, so here the item's own type drives that branch.
                        goods.GoodsType = DbUtils.GetInt(dt.Rows[0]["SPTYPE1"]);
                    }

                    if (CommonUtils.CheckVersionBig("1.17"))
                    {
                        goods.Xj_Barcode = DbUtils.GetString(dt.Rows[i]["XJBARCODE1"]);
                    }

                    if (CommonUtils.CheckVersionBig("1.21"))
                    {
                        goods.TjrCode = DbUtils.GetString(dt.Rows[i]["TJRCODE1"]);
                    }

                    //商品类型为4 黄金产品 需要通过样品规格查询商品真实编码
                    if (goods.GoodsType == 4)
                    {
                        // Gold items get their real code through the same helper as in the list
                        // method, which also assigns msgInfo.
                        QueryOrderGoldGoodsInfo(storeId, orderNo, goods, out msgInfo, flag);

                    }

                    //如果该商品是控货商品 需要查询商品原本的行编号
                    if (goods.Spjx != -1)
                    {
                        // Spjx is read from the row only behind the 1.07 gate; otherwise this test
                        // sees whatever value earlier code left.
                        GoodsProc.QueryOrderJDGoodsInfo(storeId, goods, out msgInfo);

                    }
                }
                else
                {
                    // This is reached when no line matched the order and GUID, or when the SPXX
                    // join dropped it.
                    msgInfo = ErrorMsg.E2001("订单商品没有查到", "订单商品不存在!", "");

                    return goods;
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error("订单" + orderNo + "订单查找异常！", ex);
                // The exception is logged with the order number, and the caller gets null with a
                // generic error.
                msgInfo = ErrorMsg.E2001("订单查找异常", "订单查找异常!", "");
                return goods;
            }

            // Unlike GetOrderGoodsList, no discount, return-quantity, taste, brand or
            // original-order data is read for this single line.
            return goods;
        }
    }
}
