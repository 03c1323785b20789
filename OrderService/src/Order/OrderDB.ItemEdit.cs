/*
 * Adds, edits and deletes order lines and the rows that hang off them. SaveORDER_ITEM inserts a
 * new ORDER_ITEM row when no line GUID is given, numbering it from the rows already on the order.
 * When a GUID is given, it updates that stored line, or deletes it when the new count is zero. On
 * tills whose configuration has permit_freetax 1, each insert or update is followed by a
 * POS_ORDER_FREETAX row, then SaveORDER_ITEM_GOLD. The delete methods remove item, tax-free and
 * discount rows, and Update_ORDER_ITEM_DISC writes discount rows by updating first and inserting
 * when nothing matched. Every method reports failure by returning false with msgInfo set.
 */
using CommonService.PubData;
using OrderService.Data;
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using DataProvider;

namespace OrderService.Order
{
    public partial class OrderDB
    {
        /// <summary>
        /// 保存订单商品明细表 ORDER_ITEM
        /// 断点唱收时，新购的商品不能修改
        /// 商品增加后，根据单品设置，如果有赠送券，判断是否已经符合拿券金额事件
        /// </summary>
        /// <param name="_dataProvider"></param>
        /// <param name="paramInfo"></param>
        /// <param name="goods"></param>
        /// <param name="msgInfo"></param>
        /// <param name="saveDB"></param>
        /// <param name="tempinx">商品序号偏移</param>
        /// <returns></returns>
        public static bool SaveORDER_ITEM(IDataProvider _dataProvider, OrderCommReqAndRes.P_AddGoodsInfo paramInfo, Goods goods, out MsgInfo msgInfo, bool saveDB = true, int tempinx=0)
        {
            // Success paths leave msgInfo null unless a called lookup fills it; every failure path
            // overwrites it with its own message.
            msgInfo = null;
            // Holds the affected-row count returned by DbHelper; inserts and updates must report
            // exactly 1.
            int result = -1;
            VELLAVAN vellavan;
            // An empty till number is filled from the stored order's VellavanNo. It is written
            // back into paramInfo, so the SKTNO column and the gold-line save further down use the
            // same till. This lookup runs outside the try, so a parse or lookup exception here
            // propagates to the caller.
            if (paramInfo.sktno == "")
            {
                var order = GetOrderInfo(Int32.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo, "", "", 0,"","");
                paramInfo.sktno = order.VellavanNo;
            }
            // The till configuration is needed later because its permit_freetax flag decides
            // whether tax-free rows are written and deleted. A null result stops the call before
            // any database write.
            BaseService.Common.VELLAVANProc.GetVELLAVANInfo(paramInfo.sktno, paramInfo.storeCode, out vellavan, out  msgInfo);
            if (vellavan == null)
            {
                msgInfo = ErrorMsg.E2001("没有查到款台配置");
                return false;
            }
            // One builder is reused for every statement; each block resets Length to 0 before
            // appending, so text from an earlier query never leaks into the next.
            var sbSql = new StringBuilder();
            //序号
            DataTable dt = new DataTable();
            // Holds an anonymous object whose property names match the :NAME placeholders of the
            // statement being run.
            object oParam = null;

            try
            {
                // Tells "the max query found no rows" (null max) apart from a real maximum, so the
                // second lookup can be skipped on an empty scope.
                bool noItemYet = false;
                int maxTicktInx = 0;
                // Starts at -1 so a new line gets CRMINX = crmInx + 1. Example: no existing rows
                // give 0, and an existing maximum of 4 gives 5.
                int crmInx = -1;
                // An empty goodsGuid means a new line is being added; a non-empty one selects the
                // edit-or-delete branch for the stored line with that GUID.
                if (String.IsNullOrEmpty(paramInfo.goodsGuid))
                {
                    //查询小票序号
                    var pHashtable = BaseService.Common.ConfigProc.GetConfigData(paramInfo.storeCode, out msgInfo);
                    sbSql.Length = 0;
                    // max() returns one row even when nothing matches, with a null TCKT_INX in
                    // that case. The CRMINX expression is passed through DbUtils.GetNvl before it
                    // is added to the select.
                    sbSql.AppendLine(" select max(TCKT_INX) TCKT_INX," + CommonService.Utils.Db.DbUtils.GetNvl(" NVL(max(CRMINX),-1) CRMINX"));
                    sbSql.AppendLine(" from ORDER_ITEM WHERE ORDERNO= :ORDERNO");
                    // In mode 0 the maximum is limited to the request's ticket index; modes 1 and
                    // 2 take the maximum over the whole order.
                    if (pHashtable.XPHLY == 0)//0单款台1按全州2按部门
                    {
                        sbSql.AppendLine(" AND TCKT_INX= :TCKT_INX");
                    }
                    oParam = new { ORDERNO = paramInfo.orderNo, TCKT_INX = paramInfo.ticktInx };
                    dt = DbHelper.SelectAll(sbSql.ToString(), oParam);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // An empty TCKT_INX string means the scope has no rows yet. noItemYet then
                        // skips the second query, and the new line keeps inx "0" and iTicktInx
                        // "0".
                        if (!String.IsNullOrEmpty(dt.Rows[0]["TCKT_INX"].ToString()))
                        {
                            maxTicktInx = DbUtils.GetInt(dt.Rows[0]["TCKT_INX"]);
                            noItemYet = false;
                        }
                        else
                        {
                            noItemYet = true;
                        }
                        crmInx = DbUtils.GetInt(dt.Rows[0]["CRMINX"]);
                    }
                    //序号 INX
                    string inx = "0";
                    string iTicktInx = "0";
                    int yyy = 0;
                    // Finds the highest-numbered existing line in the chosen scope; the new line
                    // continues from it.
                    if (!noItemYet)
                    {
                        sbSql.Length = 0;
                        sbSql.AppendLine(" select C.INX,C.TCKT_INX,C.YYY from ORDER_ITEM C WHERE C.ORDERNO= :ORDERNO ");
                        if (pHashtable.XPHLY == 0)//0单款台1按全州2按部门
                        {
                            //小票序号
                            sbSql.AppendLine(" AND C.TCKT_INX= :TCKT_INX");
                        }
                        else if (pHashtable.XPHLY == 2)
                        {
                            // Mode 2 keeps rows whose salesperson YYY belongs to a department
                            // whose BMDM code is a prefix of the BMDM code of the goods'
                            // department.
                            sbSql.AppendLine(" AND EXISTS (SELECT 1 from BM M,RYXX R,BM M2 ");
                            sbSql.AppendLine(" WHERE  R.DEPTID = M.DEPTID AND M2.BMDM LIKE M.BMDM || '%' AND C.YYY = R.PERSON_ID AND M2.DEPTID = :DEPTID )");
                        }
                        else
                        {
                            // Mode 1, and any other XPHLY value, keeps rows with the same DEPTID
                            // as the goods.
                            sbSql.AppendLine(" AND C.DEPTID =:DEPTID");
                        }
                        sbSql.AppendLine(" order by C.inx desc ");
                        oParam = new { ORDERNO = paramInfo.orderNo, DEPTID = goods.DeptId, TCKT_INX = paramInfo.ticktInx };
                        dt = DbHelper.SelectAll(sbSql.ToString(), oParam);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            // Example: the top row has INX 3 on TCKT_INX 2. The new line becomes
                            // INX 4 on ticket 2 and inherits that row's YYY.
                            inx = (CommonService.Utils.Db.DbUtils.GetInt(dt.Rows[0]["INX"]) + 1).ToString();
                            iTicktInx = DbUtils.GetInt(dt.Rows[0]["TCKT_INX"]).ToString();
                            yyy = DbUtils.GetInt(dt.Rows[0]["YYY"]);

                        }
                        else
                        {
                            // The order has rows, but none in this scope, so the line opens a new
                            // ticket one above the order maximum while inx stays "0". Example: a
                            // maximum TCKT_INX of 5 puts the line on ticket 6 as INX 0.
                            iTicktInx = (maxTicktInx + 1).ToString();
                        }

                    }
                    // Only modes 1 and 2 take the ticket number from the lookups; mode 0 keeps the
                    // request's ticktInx. In both cases tempinx shifts the line number, so inx "4"
                    // with tempinx 2 gives SubGoodsInx 6.
                    if (pHashtable.XPHLY == 1 || pHashtable.XPHLY == 2)
                    {
                        goods.SubTicktInx = Int32.Parse(iTicktInx);
                        goods.SubGoodsInx = Int32.Parse(inx)+ tempinx;
                    }
                    else
                    {
                        goods.SubTicktInx = paramInfo.ticktInx;
                        goods.SubGoodsInx = Int32.Parse(inx)+ tempinx;
                    }

                    // A caller-supplied GUID is kept. Otherwise a new GUID is formatted as 32 hex
                    // digits without dashes; that value keys the tax-free and later edit rows.
                    if (String.IsNullOrEmpty(goods.GoodsGuid))
                        goods.GoodsGuid = Guid.NewGuid().ToString("N");
                    // For any PromotionGoodsbj other than "0", the salesperson is copied from the
                    // last line in scope. This is 0 when the scope had no rows.
                    if (goods.PromotionGoodsbj != "0")
                    {
                        goods.PersonId = yyy;
                    }


                    // Goods without a positive price take the request price. SaleMoney is
                    // recomputed as price times count and rounded, and the discount is cleared.
                    // Example: price 12 and count 3 give SaleMoney 36.
                    if (goods.Price <= 0)
                    {
                        goods.Price = CommonUtils.StringToMoney(paramInfo.goodsPrice);
                        goods.SaleMoney = CommonUtils.RoundMoney(goods.Price * goods.SaleCount);
                        goods.Discount = 0;
                    }
                    // A gift request overrides any price set above: price, money and discount
                    // become zero and the flag becomes "3". The edit branch also treats "3" as a
                    // gift.
                    if (paramInfo.giftGoods == 1)
                    {
                        //售价
                        goods.Price = 0;
                        goods.SaleMoney = 0;
                        goods.Discount = 0;
                        goods.PromotionGoodsbj = "3";
                    }


                    // With saveDB false, the line numbers and prices are still written onto goods
                    // but no ORDER_ITEM row is inserted. The tax-free and gold saves below still
                    // run.
                    if (saveDB)
                    {
                        sbSql.Length = 0;
                        sbSql.Append("insert into ORDER_ITEM(ORDERNO,SKTNO,TCKT_INX,INX,DEPTID,DEPTCODE,SP_ID,BARCODE,LSDJ,XSSL,XSJE,ZKJE,CRMINX,GUID,INPUTCODE,CODE,YYY,STAMP");
                        // Optional columns are appended under conditions, and the VALUES list
                        // below repeats the same conditions in the same order; both lists must
                        // change together or columns and values misalign.
                        if (CommonUtils.CheckVersionBig("1.03")) {
                            sbSql.Append(",CXSPBJ");
                        }
                        if (CommonUtils.CheckVersionBig("1.07"))
                        {
                            sbSql.Append(",XSDD_JLBH,SPJX");
                        }
                        // Columns are chosen by request fields, but some values come from goods.
                        // TASTEID uses goods.TasteId, DESCMSG and BZ both use goods.Remark, and
                        // YDBJ is gated on ckdd but filled from ydbj.
                        if (!string.IsNullOrEmpty(paramInfo.tasteId))
                        {
                            sbSql.Append(",TASTEID");
                        }   
                        if (!string.IsNullOrEmpty(paramInfo.desc))
                        {
                            sbSql.Append(",DESCMSG,BZ");
                        }
                        if (!string.IsNullOrEmpty(paramInfo.ckdd))
                        {
                            sbSql.Append(",YDBJ");
                        }
                        if (!string.IsNullOrEmpty(goods.Xj_Barcode))
                        {
                            sbSql.Append(",XJBARCODE");
                        }
                        sbSql.Append(")");
                        sbSql.Append(" values (:ORDERNO,:SKTNO,:TCKT_INX,:INX,:DEPTID,:DEPTCODE,:SP_ID,:BARCODE,:LSDJ,:XSSL,:XSJE,:ZKJE,:CRMINX,:GUID,:INPUTCODE,:CODE,:YYY,:STAMP");
                        if (CommonUtils.CheckVersionBig("1.03")) {
                            sbSql.Append(",:CXSPBJ");
                        }
                        if (CommonUtils.CheckVersionBig("1.07"))
                        {
                            sbSql.Append(",:XSDD_JLBH,:SPJX");
                        }
                        if (!string.IsNullOrEmpty(paramInfo.tasteId))
                        {
                            sbSql.Append(",:TASTEID");
                        }
                        if (!string.IsNullOrEmpty(paramInfo.desc))
                        {
                            sbSql.Append(",:DESCMSG,:BZ");
                        }
                        if (!string.IsNullOrEmpty(paramInfo.ckdd))
                        {
                            sbSql.Append(",:YDBJ");
                        }
                        if (!string.IsNullOrEmpty(goods.Xj_Barcode))
                        {
                            sbSql.Append(",:XJBARCODE");
                        }
                        sbSql.Append(")");

                        // The object carries every possible parameter, while only the columns
                        // appended above appear in the SQL. XSJE stores SaleMoney plus TaxAmount,
                        // and CRMINX is one above the order's current maximum.
                        oParam = new
                        {
                            ORDERNO = paramInfo.orderNo,
                            SKTNO = paramInfo.sktno,
                            TCKT_INX = goods.SubTicktInx,
                            INX = goods.SubGoodsInx,
                            DEPTID = goods.DeptId,
                            DEPTCODE = goods.DeptCode,
                            SP_ID = goods.Id,
                            BARCODE = goods.BarCode,
                            LSDJ = CommonUtils.MoneyToString(goods.Price),
                            XSSL = goods.SaleCount.ToString(),
                            XSJE = CommonUtils.MoneyToString(goods.SaleMoney + goods.TaxAmount),
                            ZKJE = CommonUtils.MoneyToString(goods.Discount),
                            CRMINX = crmInx + 1,
                            GUID = goods.GoodsGuid,
                            INPUTCODE = goods.InputCode,
                            CODE = goods.Code,
                            YYY = goods.PersonId,
                            STAMP = goods.Stamp,
                            CXSPBJ = goods.PromotionGoodsbj,
                            XSDD_JLBH = paramInfo.xsdd_jlbh,
                            SPJX = paramInfo.machineType,
                            YDBJ = paramInfo.ydbj,
                            TASTEID = goods.TasteId,
                            DESCMSG = goods.Remark,
                            BZ = goods.Remark,
                            XJBARCODE = goods.Xj_Barcode
                        };
                        result = DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), oParam);
                        // Anything other than exactly one inserted row is treated as a failed
                        // save.
                        if (result != 1)
                        {
                            msgInfo = ErrorMsg.E2001("保存失败！");
                            return false;
                         }
                    }
                }
                else
                {
                    // The edit branch rejects goods with a non-zero BulkSpType before reading
                    // anything.
                    if (goods.BulkSpType != 0)
                    {
                        msgInfo = ErrorMsg.E2001("订单商品操作", "散称商品不允许修改数量！", "");
                        return false;
                    }
                    double sslOld = 0;
                    int salePriceOld = 0;
                    // The request price is parsed here so it can be compared with the stored LSDJ
                    // before deciding which price to keep.
                    int salePriceNew = CommonUtils.StringToMoney(paramInfo.goodsPrice);
                    //新的数量不大于0，则为删除操作
                    double newCount = 0; double.TryParse(paramInfo.count, out newCount);
                    sbSql.Length = 0;
                    // Reads the stored line by GUID. Its INX and TCKT_INX are copied onto goods so
                    // the tax-free and gold rows written later use the stored numbers, not fresh
                    // ones.
                    sbSql.AppendLine(" select XSSL,XSJE,LSDJ,TCKT_INX,INX");
                    if (CommonUtils.CheckVersionBig("1.03")) {
                        sbSql.Append(",CXSPBJ");
                    }
                    sbSql.AppendLine(" from ORDER_ITEM ");
                    sbSql.AppendLine(" WHERE GUID=:GUID");
                    oParam = new { GUID = paramInfo.goodsGuid };
                    dt = DbHelper.SelectAll(sbSql.ToString(), oParam);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        sslOld = DbUtils.GetDouble(dt.Rows[0]["XSSL"]);
                        salePriceOld = DbUtils.GetMoney(dt.Rows[0]["LSDJ"]);
                        goods.SubGoodsInx = DbUtils.GetInt(dt.Rows[0]["INX"]);
                        goods.SubTicktInx = DbUtils.GetInt(dt.Rows[0]["TCKT_INX"]);
                        if (CommonUtils.CheckVersionBig("1.03"))
                        {
                                goods.PromotionGoodsbj = DbUtils.GetString(dt.Rows[0]["CXSPBJ"]);
                        }
                    }
                    else
                    {
                        // An unknown GUID fails without changing anything.
                        msgInfo = ErrorMsg.E2001("订单商品操作", "购物车中不存在此商品！", "");
                        return false;
                    }
                    // Only the exact value 0 deletes the line; any other count, negative included,
                    // updates it.
                    if (newCount != 0)
                    {
                        sbSql.Length = 0;
                        // The stored quantity comes from goods.SaleCount, not from newCount, which
                        // only chooses between update and delete.
                        sbSql.AppendLine(" update ORDER_ITEM set XSSL=:XSSL,XSJE=:XSJE,LSDJ=:LSDJ,ZKJE=:ZKJE,STAMP=:STAMP ");
                        if (!string.IsNullOrEmpty(paramInfo.tasteId))
                        {
                            sbSql.Append(",TASTEID=:TASTEID");
                        }
                        if (!string.IsNullOrEmpty(paramInfo.desc))
                        {
                            sbSql.Append(",DESCMSG=:DESCMSG,BZ=:BZ");
                        }
                        
                        sbSql.AppendLine("  WHERE GUID = :GUID");
                        if (paramInfo.giftGoods == 1)
                        {
                            goods.PromotionGoodsbj = "3";
                        }
                        // The request price is kept only when it is positive, differs from the
                        // stored price and GoodsType is non-zero. Otherwise the stored price
                        // stays, or is zeroed for a gift. Example: stored 1000, request 1200 and
                        // GoodsType 0 keep 1000.
                        if (!(salePriceNew > 0 && salePriceNew != salePriceOld && goods.GoodsType != 0))
                        {
                            salePriceNew = salePriceOld;
                            if (goods.PromotionGoodsbj == "3")//赠品的折扣只显示不生效
                            {
                                salePriceNew = 0;
                                //售价
                                goods.Price = 0;
                                goods.SaleMoney = 0;
                                goods.Discount = 0;
                                goods.TaxAmount = 0;
                            }
                        }
                        oParam = new
                        {
                            LSDJ = CommonUtils.MoneyToString(salePriceNew),
                            XSSL = goods.SaleCount.ToString(),
                            XSJE = CommonUtils.MoneyToString(goods.SaleMoney + goods.TaxAmount),
                            ZKJE = CommonUtils.MoneyToString(goods.Discount),
                            GUID = paramInfo.goodsGuid,
                            STAMP = goods.Stamp,
                            TASTEID = goods.TasteId,
                            DESCMSG = goods.Remark,
                            BZ = goods.Remark
                        };

                        result = DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), oParam);
                        if (result != 1)
                        {
                            msgInfo = ErrorMsg.E2001("订单商品操作", "商品数量修改失败！", "");
                            return false;
                        }
                        // The existing tax-free row for this GUID is deleted so the insert after
                        // this branch can write it afresh. If no row is deleted, the call fails
                        // after the item update has already been written.
                        if (vellavan.permit_freetax == 1)
                        {
                            sbSql.Length = 0;
                            sbSql.Append(" delete from POS_ORDER_FREETAX where ORDERNO =:ORDERNO AND GUID=:GUID");
                            oParam = new { ORDERNO = paramInfo.orderNo, GUID = paramInfo.goodsGuid };
                            result = CommonService.Utils.Db.DbHelper.DeleteSql(_dataProvider, sbSql.ToString(), oParam);
                            if (result <= 0)
                            {
                                msgInfo = ErrorMsg.E2001("订单商品操作", "订单免税商品删除失败！", "");
                                return false;
                            }
                        }
                    }
                    else
                    {
                        // A zero count removes the line and, on tax-free tills, its tax-free rows
                        // through Delete_ORDER_ITEM, then the gold rows. The gold delete's outcome
                        // is ignored, and the method returns true without the tax-free insert or
                        // gold save.
                        if (!Delete_ORDER_ITEM(_dataProvider, paramInfo.orderNo, paramInfo.ddly, Int32.Parse(paramInfo.storeCode), paramInfo.goodsGuid, out msgInfo))
                        {
                            return false;
                        }
                        MsgInfo msg;
                        Delete_ORDER_ITEM_GOLD(_dataProvider, paramInfo.orderNo, Int32.Parse(paramInfo.storeCode), goods.GoodsGuid, out msg);
                        return true;
                    }
                }
                // Reached after both the insert path and the update path.
                if (vellavan.permit_freetax == 1)
                {
                    #region 免税信息
                    // The taxed count is the ceiling of the taxable money divided by the actual
                    // unit price. Example: SaleMoney 300, Discount 0, Xsje_FreeTax 100 and
                    // ActPrice 100 give 2 taxed, and SaleCount 3 leaves 1 tax-free.
                    if (goods.Xsje_FreeTax != 0)
                    {
                        //税务件数  
                        goods.Tax_count = (float)Math.Ceiling(((double)(goods.SaleMoney - goods.Discount - goods.Xsje_FreeTax)) / ((double)goods.ActPrice));
                        //免税件数
                        goods.Freetax_count = (float)goods.SaleCount - goods.Tax_count;
                    }
                    else
                    {
                        // With no tax-free money, every unit counts as taxed and the tax-free
                        // count is 0.
                        goods.Tax_count = (float)goods.SaleCount;

                        //免税件数
                        goods.Freetax_count = (float)goods.SaleCount - goods.Tax_count;
                    }
                    sbSql.Length = 0;
                    // MSXPH is filled with the order number. The row is keyed to the line by GUID,
                    // which for an edit is the GUID whose old row was deleted above.
                    sbSql.Append(@"insert into POS_ORDER_FREETAX(ORDERNO,GUID,MSXPH,SP_ID,TAXRATE,TAXAMOUNT,PRICEBEFORE,TAXED,TAXEDBUTFREE,TAXFREEAMOUNT,TAXFREEAMOUNT_TAXEDPRODUCT,MS_SPDL,MS_SPXL,XSSL,FREETAX_SL,TAX_SL");

                    sbSql.Append(")");
                    sbSql.Append(" values (:ORDERNO,:GUID,:MSXPH,:SP_ID,:TAXRATE,:TAXAMOUNT,:PRICEBEFORE,:TAXED,:TAXEDBUTFREE,:TAXFREEAMOUNT,:TAXFREEAMOUNT_TAXEDPRODUCT,:MS_SPDL,:MS_SPXL,:XSSL,:FREETAX_SL,:TAX_SL");
                    sbSql.Append(")");

                    // PRICEBEFORE is SaleMoney minus Discount minus TaxFreeAmount. Counts are
                    // written as float strings derived from SaleCount.
                    oParam = new
                    {
                        ORDERNO = paramInfo.orderNo,
                        GUID = goods.GoodsGuid,
                        MSXPH = paramInfo.orderNo,
                        SP_ID = goods.Id,
                        TAXRATE = goods.Ms_sl.ToString(),
                        TAXAMOUNT = CommonUtils.MoneyToString(goods.TaxAmount),
                        PRICEBEFORE = CommonUtils.MoneyToString(goods.SaleMoney - goods.Discount - goods.TaxFreeAmount),
                        TAXED = goods.Taxed,
                        TAXEDBUTFREE = goods.TaxedButFree,
                        TAXFREEAMOUNT = CommonUtils.MoneyToString(goods.TaxFreeAmount),
                        TAXFREEAMOUNT_TAXEDPRODUCT = CommonUtils.MoneyToString(goods.TaxFreeAmount_TaxedProduct),
                        MS_SPDL = goods.Ms_spdl,
                        MS_SPXL = goods.Ms_spxl,
                        FREETAX_SL = goods.Freetax_count.ToString(),
                        TAX_SL = goods.Tax_count.ToString(),
                        XSSL = goods.SaleCount.ToString()
                    };
                    result = DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), oParam);
                    if (result != 1)
                    {
                        msgInfo = ErrorMsg.E2001("POS_ORDER_FREETAX", "保存失败！", "");
                        return false;
                    }
                    #endregion
                }

                // Runs on every path that did not delete the line, including saveDB false. The
                // gold method's own message is replaced by a fixed one when it fails.
                bool saveOK = SaveORDER_ITEM_GOLD(_dataProvider, paramInfo.sktno, paramInfo.orderNo, goods, out msgInfo);
                if (!saveOK)
                {
                    msgInfo = ErrorMsg.E2001("黄金商品明细", "保存失败！", "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception inside the try, such as a bad number in storeCode or a database
                // error, is wrapped in an E1002 message that carries the exception.
                msgInfo = ErrorMsg.E1002("订单商品操作", "", ex, "");
                return false;
            }
            return true;
        }
        /// <summary>
        /// 删除订单商品明细表 ORDER_ITEM
        /// </summary>
        /// <param name="_dataProvider"></param>
        /// <param name="orderNo"></param>
        /// <param name="ddly"></param>
        /// <param name="storeId"></param>
        /// <param name="guid"></param>
        /// <param name="msgInfo"></param>
        /// <param name="cxspbj"></param>
        /// <returns></returns>
        public static bool Delete_ORDER_ITEM(IDataProvider _dataProvider, string orderNo, string ddly, int storeId, string guid, out MsgInfo msgInfo, int cxspbj = 0)
        {
            // Builds the item delete first but runs it last. The order is read to find its till,
            // and on tax-free tills the POS_ORDER_FREETAX rows are deleted before the ORDER_ITEM
            // rows.
            bool result = false;
            msgInfo = null;
            var sbSql = new StringBuilder();
            object oParam = null;
            try
            {

                //删除订单商品明细表 ORDER_ITEM
                sbSql.Length = 0;
                // Without a GUID, the delete covers every line of the order.
                sbSql.Append(" delete from ORDER_ITEM where ORDERNO =:ORDERNO");
                if (!String.IsNullOrEmpty(guid))
                {
                    sbSql.Append(" AND GUID = :GUID");
                }
                // A cxspbj of 0 or below adds no filter, 100 keeps any positive CXSPBJ, and other
                // positive values must match exactly.
                if (cxspbj > 0)
                {
                    if (cxspbj == 100)
                    {
                        sbSql.Append(" AND CXSPBJ>0");
                    }
                    else
                    {
                        sbSql.Append(" AND CXSPBJ=:CXSPBJ");
                    }
                }
                oParam = new { ORDERNO = orderNo, GUID = guid, CXSPBJ = cxspbj };
                // Kept as a string because the builder is reused for the tax-free statement before
                // the item delete runs.
                string itemSql = sbSql.ToString();
                int iResult;
                // The order is read only for its till number. The following lookup reads
                // permit_freetax from that till, and a missing till configuration stops the call
                // before anything is deleted.
                TicketInfo order = GetOrderInfo(storeId, orderNo, out msgInfo, "", "", 0,"","");
                VELLAVAN vellavan;
                BaseService.Common.VELLAVANProc.GetVELLAVANInfo(order.VellavanNo, Convert.ToString(storeId), out vellavan, out msgInfo);
                if (vellavan == null)
                {
                    msgInfo = ErrorMsg.E2001("没有查到款台配置");
                    return false;
                }
                if (vellavan.permit_freetax == 1)
                {
                    sbSql.Length = 0;
                    sbSql.Append(" delete from POS_ORDER_FREETAX where ORDERNO =:ORDERNO");
                    if (!String.IsNullOrEmpty(guid))
                    {
                        sbSql.Append(" AND GUID = :GUID");
                    }
                    if (cxspbj > 0)
                    {
                        // The subquery reads ORDER_ITEM before the item rows are deleted below,
                        // so it matches the GUIDs of the lines being removed.
                        sbSql.Append(" AND GUID in( select GUID from ORDER_ITEM ");
                        if (cxspbj == 100)
                        {
                            sbSql.Append(" where CXSPBJ>0");
                        }else
                        {
                            sbSql.Append(" where CXSPBJ=:CXSPBJ");
                        }
                        
                        sbSql.Append(" )");
                    }
                    // The same object also serves the item delete below; it carries all three
                    // possible parameters for either statement.
                    oParam = new { ORDERNO = orderNo, GUID = guid, CXSPBJ = cxspbj };
                    iResult = CommonService.Utils.Db.DbHelper.DeleteSql(_dataProvider, sbSql.ToString(), oParam);
                    // When the till allows tax-free sales and no tax-free row matches, the call
                    // returns false before the item rows are deleted.
                    if (iResult <= 0)
                    {
                        msgInfo = ErrorMsg.E2001("订单商品操作", "订单免税商品删除失败！", "");
                        return false;
                    }
                }
                // Deleting zero item rows counts as failure. A line that is already gone therefore
                // returns false even after its tax-free rows were removed.
                iResult = CommonService.Utils.Db.DbHelper.DeleteSql(_dataProvider, itemSql, oParam);
                if (iResult <= 0)
                {
                    msgInfo = ErrorMsg.E2001("订单商品操作", "订单商品删除失败！", "");
                    return false;
                }
                result = true;
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("订单商品操作", "", ex, "");
                return false;
            }
            return result;
        }

        /// <summary>
        /// 删除订单免税商品表  POS_ORDER_FREETAX
        /// </summary>
        /// <param name="_dataProvider"></param>
        /// <param name="orderNo"></param>
        /// <param name="ddly"></param>
        /// <param name="storeId"></param>
        /// <param name="guid"></param>
        /// <param name="msgInfo"></param>
        /// <param name="cxspbj"></param>
        /// <returns></returns>
        public static bool Delete_ORDER_ITEM_TAX(IDataProvider _dataProvider, string orderNo, string ddly, int storeId, string guid, out MsgInfo msgInfo, int cxspbj = 0)
        {
            bool result = false;
            msgInfo = null;
            var sbSql = new StringBuilder();
            object oParam = null;
            try
            {

                //删除订单免税商品表 
                sbSql.Length = 0;
                // Removes every tax-free row of the order regardless of the other arguments.
                // Deleting zero rows returns false.
                sbSql.Append(" delete from POS_ORDER_FREETAX where ORDERNO =:ORDERNO");
                oParam = new { ORDERNO = orderNo, GUID = guid };
                int iResult = CommonService.Utils.Db.DbHelper.DeleteSql(_dataProvider, sbSql.ToString(), oParam);
                if (iResult <= 0)
                {
                    msgInfo = ErrorMsg.E2001("订单商品操作", "订单免税商品删除失败！", "");
                    return false;
                }
                result = true;
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("订单商品操作", "", ex, "");
                return false;
            }
            return result;
        }



        /// <summary>
        /// 删除订单商品折扣明细  ORDER_ITEM_DISC
        /// </summary>
        /// <param name="_dataProvider"></param>
        /// <param name="orderNo"></param>
        /// <param name="storeId"></param>
        /// <param name="tickINX"></param>
        /// <param name="inx"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool Delete_ORDER_ITEM_DISC(IDataProvider _dataProvider, string orderNo, int storeId, int tickINX, int inx, out MsgInfo msgInfo)
        {
            bool result = false;
            msgInfo = null;
            var sbSql = new StringBuilder();
            object oParam = null;
            try
            {

                sbSql.Length = 0;
                sbSql.Append(" delete from ORDER_ITEM_DISC where ORDERNO =:ORDERNO");
                if (tickINX >= 0)
                {
                    sbSql.Append(" AND TCKT_INX = :TCKT_INX");
                }

                if (inx >= 0)
                {
                    sbSql.Append(" AND INX = :INX");
                }
                oParam = new { ORDERNO = orderNo, TCKT_INX = tickINX, INX = inx };
                // The row count is not checked, so having no matching discount rows still
                // succeeds.
                CommonService.Utils.Db.DbHelper.DeleteSql(_dataProvider, sbSql.ToString(), oParam);

                // When CheckVersionBig("1.12") is true, the order's discount-coupon rows are also
                // cleared. That call may set msgInfo, but this method still returns true.
                if (CommonService.Utils.Common.CommonUtils.CheckVersionBig("1.12"))
                {
                    Delete_ORDER_ITEM_DISCCOUPON(_dataProvider, "", orderNo, out msgInfo);
                }
                result = true;
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("订单商品折扣操作", "", ex, "");
                return false;
            }
            return result;
        }
        /// <summary>
        /// 更新订单商品折扣明细  ORDER_ITEM_DISC
        /// </summary>
        /// <param name="_dataProvider"></param>
        /// <param name="orderNo"></param>
        /// <param name="storeId"></param>
        /// <param name="goodsList"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool Update_ORDER_ITEM_DISC(IDataProvider _dataProvider, string orderNo, int storeId, List<Goods> goodsList, out MsgInfo msgInfo)
        {
            bool result = false;
            msgInfo = null;
            var sbSql = new StringBuilder();
            object oParam = null;
            try
            {
                // Goods are processed in list order. A failed insert returns false at once, and
                // rows written for earlier goods are not undone here.
                foreach (Goods goods in goodsList)
                {
                    // A line with zero or negative sale money is skipped, so later goods in the
                    // list are still processed; this also keeps the divisions below from
                    // dividing by zero.
                    if (goods.SaleMoney <= 0)
                    {
                        continue;
                    }
                    int discount = 0;
                    int refNo = -1;
                    int IRefNo_MJ = -1;
                    int IRefNo_ZK = -1;
                    decimal zkl = 0.0m;
                    // The discount type selects both the amount and the rate. Example: SaleMoney
                    // 200 with FrontDiscount 50 gives 1 - 50/200 = 0.75, while type 12 with
                    // ChangeDiscount 50 gives 50/200 = 0.25. Types 3 and 7 also carry a reference
                    // number, and unlisted types leave the discount at 0.
                    switch (goods.DiscountType)
                    {   
                        case 1://优惠金额
                            discount = goods.FrontDiscount;
                            zkl = 1 - (decimal)discount / (decimal)goods.SaleMoney;   //折口率
                            break;
                        case 11://会员优惠金额
                            discount = goods.MemberDiscount;
                            zkl = 1 - (decimal)discount / (decimal)goods.SaleMoney;   //折口率
                            break;
                        case 3://折扣
                            discount = goods.BackDiscount;
                            zkl = 1 - (decimal)discount / (decimal)goods.SaleMoney;   //折口率
                            refNo = goods.IRefNo_ZK;
                            IRefNo_MJ = -1;
                            IRefNo_ZK = -1;
                            break;
                        case 7://满减
                            discount = goods.DecreaseDiscount;
                            zkl = 1 - (decimal)discount / (decimal)goods.SaleMoney;   //折口率
                            refNo = goods.IRefNo_MJ;
                            break;
                        case 12://换购
                            discount = goods.ChangeDiscount;
                            zkl = (decimal)discount / (decimal)goods.SaleMoney;   //折口率
                            break;
                        default:
                            break;
                    }
                    // A zero amount, including every unlisted discount type, writes no row and
                    // leaves any existing row untouched.
                    if (discount == 0)
                    {
                        //折扣为0，不增加折扣记录
                        continue;
                    }
                    // The rate is rounded to three decimals, so 1 - 1/3 is stored as 0.667.
                    zkl = Math.Round(zkl, 3);
                    //解决批发或者团购时，订单明细表没有数据，订单商品折扣明细表有数据的情况
                    sbSql.Length = 0;
                    // A discount row is identified by order, ticket index, line index and discount
                    // type, so each line keeps at most one row per type through this method.
                    sbSql.Append(" update ORDER_ITEM_DISC set ZKJE=:ZKJE,ZKL=:ZKL,REFNO=:REFNO ");
                    sbSql.Append(" where ORDERNO =:ORDERNO AND TCKT_INX=:TCKT_INX AND INX=:INX AND ZKLX=:ZKLX");
                    oParam = new { ORDERNO = orderNo, TCKT_INX = goods.SubTicktInx, INX = goods.SubGoodsInx, ZKJE = CommonUtils.MoneyToString(discount), ZKLX = (int)goods.DiscountType, ZKL = zkl, REFNO = refNo };
                    int iResult = DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), oParam);
                    // An update that matched nothing falls back to an insert with the same values.
                    // Only that insert's failure stops the loop.
                    if (iResult == 0)
                    {
                        sbSql.Length = 0;
                        sbSql.Append("insert into ORDER_ITEM_DISC(ORDERNO,TCKT_INX,INX,ZKJE,ZKLX,ZKL,REFNO)");
                        sbSql.Append("values (:ORDERNO,:TCKT_INX,:INX,:ZKJE,:ZKLX,:ZKL,:REFNO)");
                        oParam = new { ORDERNO = orderNo, TCKT_INX = goods.SubTicktInx, INX = goods.SubGoodsInx, ZKJE = CommonUtils.MoneyToString(discount), ZKLX = (int)goods.DiscountType, ZKL = zkl, REFNO = refNo };
                        iResult = DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), oParam);
                        if (iResult <= 0)
                        {
                            msgInfo = ErrorMsg.E2001("保存商品折扣明细", "保存失败！", "");
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("订单商品折扣操作", "", ex, "");
                return false;
            }
            return true;
        }
    }
}
