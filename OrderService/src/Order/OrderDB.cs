/*
 * Reads and writes order data: sales-contract (XSHT) lookups, new POS_ORDER rows, merged-order
 * links, delivery details and contract totals. Queries go through DbHelper with colon-prefixed
 * bind names, matched by name to the properties of an anonymous object. Lookups read both POS_
 * tables and SKTPOS_ tables and merge them with UNION, and a FLAG column of 0 or 1 tells which
 * table set a row came from. SavePOS_ORDER opens and commits its own transaction. The other
 * writers run on the IDataProvider the caller passes in, so the caller owns commit and rollback.
 * Every method catches exceptions and reports failure through a false or null return plus a
 * MsgInfo.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using CommonService.Utils.Common;
using CommonService.PubData;
using CommonService.Utils.Db;
using OrderService.Data;
using CommonService;
using DataProvider;

namespace OrderService.Order
{
    public partial class OrderDB
    {
        /// <summary>
        /// Builds a distinct list of contract number, store and parent order number for orders
        /// whose JSSJ falls between beginTime and endTime. On success it returns true with a
        /// non-empty list. When nothing matches, the list stays null and an E777 message is
        /// returned with false.
        /// </summary>
        public static bool GetXSHTList(OrderCommReqAndRes.P_GetXSHT paramInfo, out List<OrderService.Data.xshtorderItem> xshtorderItemlist, out MsgInfo msgInfo)
        {
            msgInfo = null;
            xshtorderItemlist = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                // Page index below 1 becomes 1, and a page size of zero, negative or over 10000
                // becomes 50. For example, pageSize 0 and pageNo 0 become 50 and 1.
                int pagesize = paramInfo.pageSize;
                int pageindex = paramInfo.pageNo;
                if(pageindex<1)
                {
                    pageindex = 1;
                }
                if (pageindex < 0) pageindex = 0;
                if (pagesize > 10000 || pagesize <= 0) pagesize = 50;
                int startnum = (pageindex - 1) * pagesize;
                int endnum = pageindex * pagesize;
                sql.Length = 0;

                object par = new object();
                
                // The contract row joins its orders through B.PARENTORDERNO, so each row pairs a
                // contract with its child orders, not with the contract's own order.
                sql.Append(" select DISTINCT A.XSHTH,B.FDBH,A.ORDERNO from POS_XSHT A,POS_ORDER B ");
                // The extra FROM tables here and the matching WHERE conditions below are chosen by
                // the same tests, so that every alias added to FROM is also constrained. If a test
                // is changed in one place and not the other, the query gets an unconstrained cross
                // join or references an alias that does not exist.
                if (!string.IsNullOrEmpty(paramInfo.vellavanNo) || !string.IsNullOrEmpty(paramInfo.person_id))
                {
                    sql.Append(",HT_JKPD D,WY_WLDPITEM M ");
                    if (!string.IsNullOrEmpty(paramInfo.vellavanNo))
                    {
                        // S is only needed to filter by register number (SKTNO), and P only to
                        // filter by person. When both filters are given, both tables join on the
                        // same M.SHOPID.
                        sql.Append(",VELLAVAN_SHOP S ");
                    }
                    if (!string.IsNullOrEmpty(paramInfo.person_id))
                    {
                        sql.Append(",RYXX_SHOP P ");
                    }
                }
                sql.Append(" where A.ORDERNO=B.PARENTORDERNO  AND B.JSSJ>=:KSSJ AND B.JSSJ<=:JSSJ ");
                if (!string.IsNullOrEmpty(paramInfo.vellavanNo) || !string.IsNullOrEmpty(paramInfo.person_id))
                {
                    sql.Append("  AND D.JKPZH=A.XSHTH ");
                    sql.Append("   AND  M.HTH=D.HTH  ");
                    if (!string.IsNullOrEmpty(paramInfo.vellavanNo))
                    {
                        sql.Append("  AND S.SKTNO =:SKTNO  ");
                        sql.Append("  AND M.SHOPID = S.SHOPID  ");
                    }
                    if (!string.IsNullOrEmpty(paramInfo.person_id))
                    {
                        sql.Append("  AND P.PERSON_ID =:PERSON_ID  ");
                        sql.Append("  AND P.SHOPID = M.SHOPID  ");
                    }
                }
                // The history branch repeats the same filter shape twice more: once for SKTPOS
                // contracts with SKTPOS orders, and once for current contracts whose child orders
                // are already in SKTPOS_ORDER. UNION removes rows duplicated across the branches.
                if (paramInfo.queryHistoryData)
                {
                    sql.Append(" UNION ");
                    sql.Append(" select DISTINCT A.XSHTH,B.FDBH,A.ORDERNO from SKTPOS_XSHT A,SKTPOS_ORDER B ");
                    if (!string.IsNullOrEmpty(paramInfo.vellavanNo) || !string.IsNullOrEmpty(paramInfo.person_id))
                    {
                        sql.Append(",HT_JKPD D,WY_WLDPITEM M ");
                        if (!string.IsNullOrEmpty(paramInfo.vellavanNo))
                        {
                            sql.Append(",VELLAVAN_SHOP S ");
                        }
                        if (!string.IsNullOrEmpty(paramInfo.person_id))
                        {
                            sql.Append(",RYXX_SHOP P ");
                        }
                    }
                    // The :KSSJ, :JSSJ, :SKTNO and :PERSON_ID placeholders repeat in every branch
                    // and are all filled from the single parameter object built below.
                    sql.Append(" where A.ORDERNO=B.PARENTORDERNO  AND B.JSSJ>=:KSSJ AND B.JSSJ<=:JSSJ ");
                    if (!string.IsNullOrEmpty(paramInfo.vellavanNo) || !string.IsNullOrEmpty(paramInfo.person_id))
                    {
                        sql.Append("  AND D.JKPZH=A.XSHTH ");
                        sql.Append("   AND  M.HTH=D.HTH  ");
                        if (!string.IsNullOrEmpty(paramInfo.vellavanNo))
                        {
                            sql.Append("  AND S.SKTNO =:SKTNO  ");
                            sql.Append("  AND M.SHOPID = S.SHOPID  ");
                        }
                        if (!string.IsNullOrEmpty(paramInfo.person_id))
                        {
                            sql.Append("  AND P.PERSON_ID =:PERSON_ID  ");
                            sql.Append("  AND P.SHOPID = M.SHOPID  ");
                        }
                    }
                    sql.Append(" UNION ");
                    sql.Append(" select DISTINCT A.XSHTH,B.FDBH,A.ORDERNO from POS_XSHT A,SKTPOS_ORDER B ");
                    if (!string.IsNullOrEmpty(paramInfo.vellavanNo) || !string.IsNullOrEmpty(paramInfo.person_id))
                    {
                        sql.Append(",HT_JKPD D,WY_WLDPITEM M ");
                        if (!string.IsNullOrEmpty(paramInfo.vellavanNo))
                        {
                            sql.Append(",VELLAVAN_SHOP S ");
                        }
                        if (!string.IsNullOrEmpty(paramInfo.person_id))
                        {
                            sql.Append(",RYXX_SHOP P ");
                        }
                    }
                    sql.Append(" where A.ORDERNO=B.PARENTORDERNO  AND B.JSSJ>=:KSSJ AND B.JSSJ<=:JSSJ ");
                    if (!string.IsNullOrEmpty(paramInfo.vellavanNo) || !string.IsNullOrEmpty(paramInfo.person_id))
                    {
                        sql.Append("  AND D.JKPZH=A.XSHTH ");
                        sql.Append("   AND  M.HTH=D.HTH  ");
                        if (!string.IsNullOrEmpty(paramInfo.vellavanNo))
                        {
                            sql.Append("  AND S.SKTNO =:SKTNO  ");
                            sql.Append("  AND M.SHOPID = S.SHOPID  ");
                        }
                        if (!string.IsNullOrEmpty(paramInfo.person_id))
                        {
                            sql.Append("  AND P.PERSON_ID =:PERSON_ID  ");
                            sql.Append("  AND P.SHOPID = M.SHOPID  ");
                        }
                    }
                }
                // DateTime.Parse throws on a missing or malformed beginTime or endTime. That
                // exception lands in the catch and becomes an E1002 error rather than a query with
                // no date range.
                par = new
                {
                    KSSJ = DateTime.Parse(paramInfo.beginTime),
                    JSSJ = DateTime.Parse(paramInfo.endTime),
                    SKTNO = paramInfo.vellavanNo,
                    PERSON_ID = paramInfo.person_id,
                };
                string execsql = sql.ToString();
                // Paging is wrapped around the whole UNION text only when no contract number is
                // supplied. With a contract number, every matching row is returned in one result.
                if (string.IsNullOrEmpty(paramInfo.xshth))//无需更具销售合同查询的时再分页
                {
                    execsql = DbUtils.GetToRN(sql.ToString(), paramInfo.pageNo, paramInfo.pageSize);
                }

                // The list is built only when at least one row comes back, so callers see either
                // null or a non-empty list.
                DataTable dt = DbHelper.SelectAll(execsql.ToString(), par);
                if (dt != null && dt.Rows.Count > 0)
                {
                    xshtorderItemlist = new List<OrderService.Data.xshtorderItem>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        OrderService.Data.xshtorderItem xshtorderItem = new OrderService.Data.xshtorderItem
                        {
                            orderno = DbUtils.GetString(dt.Rows[i]["ORDERNO"]),
                            xshth = DbUtils.GetString(dt.Rows[i]["XSHTH"]),
                            fdbh = DbUtils.GetString(dt.Rows[i]["FDBH"]),
                        };
                        xshtorderItemlist.Add(xshtorderItem);
                    }
                }
                else
                {
                    msgInfo = ErrorMsg.E777("没有找到销售合同！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("GetXSHTLIST", "", ex, "");
                return false;
            }
            return true;
        }
         
        /// <summary>
        /// Loads one contract's header and then the child orders under that header's order for
        /// store fdbh. The child query uses res.orderNo, so it can only run after the header lookup
        /// has succeeded.
        /// </summary>
        public static bool GetXSHT(string xshth, string fdbh, out OrderCommReqAndRes.R_GetXSHT res, out MsgInfo msgInfo)
        {
            msgInfo = null;
            res = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                sql.Length = 0;
                object par = new object();
                // Each branch joins contract and order on A.ORDERNO = B.ORDERNO, meaning the
                // contract's own order. FLAG is 0 for the current POS tables and 1 when the order
                // is in SKTPOS_ORDER, whichever table the contract row is in.
                sql.Append(" SELECT  0 FLAG,A.ORDERNO,A.DDJE,A.ZKJE,A.STATUS,A.YFJE,B.KSSJ  FROM POS_XSHT A,POS_ORDER B where A.XSHTH=:XSHTH AND A.ORDERNO=B.ORDERNO ");
                sql.Append(" UNION ");
                sql.Append(" SELECT  1 FLAG,A.ORDERNO,A.DDJE,A.ZKJE,A.STATUS,A.YFJE,B.KSSJ  FROM SKTPOS_XSHT A,SKTPOS_ORDER B  where A.XSHTH=:XSHTH AND A.ORDERNO=B.ORDERNO ");
                sql.Append(" UNION ");
                sql.Append(" SELECT  1 FLAG,A.ORDERNO,A.DDJE,A.ZKJE,A.STATUS,A.YFJE,B.KSSJ  FROM POS_XSHT A,SKTPOS_ORDER B  where A.XSHTH=:XSHTH AND A.ORDERNO=B.ORDERNO ");
                par = new
                {
                    XSHTH = xshth,
                };
                // Only the first returned row fills the header. The UNION has no ORDER BY, so if
                // the contract number matches in more than one branch, which row wins is up to the
                // database.
                DataTable dt = DbHelper.SelectAll(sql.ToString(), par);
                if (dt != null && dt.Rows.Count > 0)
                {
                    res = new OrderCommReqAndRes.R_GetXSHT();
                    res.orderNo = DbUtils.GetString(dt.Rows[0]["ORDERNO"]);
                    res.zkje = DbUtils.GetString(dt.Rows[0]["ZKJE"]);
                    res.yfje = DbUtils.GetString(dt.Rows[0]["YFJE"]);
                    res.ddje = DbUtils.GetString(dt.Rows[0]["DDJE"]);
                    res.status = DbUtils.GetString(dt.Rows[0]["STATUS"]);
                    res.xshth = xshth;
                    res.jysj = DbUtils.GetString(dt.Rows[0]["KSSJ"]);
                    res.flag = DbUtils.GetInt(dt.Rows[0]["FLAG"]);
                }
                else
                {
                    msgInfo = ErrorMsg.E777("没有找到销售合同！");
                    return false;
                }
                sql.Length = 0;
                par = new object();
                // Child orders are matched by parent order and store, from both the current and
                // SKTPOS order tables. THSL is a per-order subquery sum over QTTHSL.
                sql.Append("SELECT  0 FLAG,A.STATUS,A.ORDERNO,A.XSJE,(select sum(THSL) from QTTHSL B WHERE B.ORDERNO=A.ORDERNO ) AS THSL   FROM POS_ORDER A  where A.PARENTORDERNO=:PARENTORDERNO and A.FDBH=:FDBH   ");
                sql.Append(" UNION ");
                sql.Append(" SELECT 1 FLAG,A.STATUS, A.ORDERNO,A.XSJE,(select sum(THSL) from QTTHSL B WHERE B.ORDERNO=A.ORDERNO ) AS THSL  FROM SKTPOS_ORDER A  where A.PARENTORDERNO=:PARENTORDERNO and A.FDBH=:FDBH   ");
                par = new
                {
                    PARENTORDERNO = res.orderNo,
                    FDBH = fdbh,
                };
                // An empty child result still returns true. In that case res.orderList stays null
                // rather than becoming an empty list.
                dt = DbHelper.SelectAll(sql.ToString(), par);
                if (dt != null && dt.Rows.Count > 0)
                {
                    res.orderList = new List<OrderCommReqAndRes.orderItem>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {

                        OrderCommReqAndRes.orderItem orderItem = new OrderCommReqAndRes.orderItem();
                        orderItem.orderNo = DbUtils.GetString(dt.Rows[i]["ORDERNO"]);
                        orderItem.xsje = DbUtils.GetString(dt.Rows[i]["XSJE"]);
                        orderItem.thsl = DbUtils.GetString(dt.Rows[i]["THSL"]);
                        orderItem.flag = DbUtils.GetInt(dt.Rows[i]["FLAG"]);
                        orderItem.status = DbUtils.GetString(dt.Rows[i]["STATUS"]);
                        // SUM over no QTTHSL rows yields NULL. That arrives here as null or empty
                        // and is normalised to "0", so an order with no returns reports "0".
                        if (string.IsNullOrEmpty(orderItem.thsl))
                        {
                            orderItem.thsl = "0";
                        }
                        res.orderList.Add(orderItem);
                    }
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("GetXSHT", "", ex, "");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Inserts one POS_ORDER row and, for table service, marks the dining table occupied. Both
        /// writes run in one transaction on the POS provider, so a failed table update also undoes
        /// the order insert.
        /// </summary>
        public static bool SavePOS_ORDER(int shopid, int mealsCount, string tableId, int storeId, string sktno, string orderNo, int ddly, OrderStatus orderStatus,
            OrderJYLX jylx, int orderFunction, int sky, string hyid, string oldOrderNo, string thyy, out MsgInfo msgInfo, string oldVellavanNo = "", int oldjlbh = 0, string xshth = "", string parentOrderno="", string bulkOrderSign="")
        {
            msgInfo = null;
            int ret = -1;
            StringBuilder sql = new StringBuilder();
            CommonService.PubData.VELLAVAN vellavanInfo;
            // The register configuration for sktno and the store is required. If it is missing,
            // the method fails before any transaction opens and replaces whatever msgInfo the
            // lookup produced.
            BaseService.Common.VELLAVANProc.GetVELLAVANInfo(sktno, storeId.ToString(), out vellavanInfo, out msgInfo, 0);
            if (vellavanInfo == null)
            {
                msgInfo = ErrorMsg.E2001("没有查到款台配置");
                return false;
            }

            // The project code decides, together with the version check, whether PARAM1 is
            // written.
            string code = BaseService.Common.VELLAVANProc.GetProjectCode(sktno, "105");//对接项目类型处理

            int freeTax = 0;
            if (vellavanInfo.permit_freetax == (int)PubEnum.OneOrZero.One)
            {
                freeTax = 1;
            }
            object par = new object();
            IDataProvider dbPOS = DbHelper.PosProvider();
            try
            {
                // The column list built from here must match the VALUES list built after it, in
                // the same order and under the same conditions. Each optional column is guarded
                // identically in both halves, and changing one half alone misaligns columns and
                // values.
                DbHelper.BeginTransaction(dbPOS);
                sql.Append("insert into POS_ORDER(ORDERNO,FDBH,SKTNO,DDLY,DDGN,JYLX,STATUS,KSSJ,SMG_HYID,SKY,OLDORDERNO,SKTNO_OLD,JLBH_OLD");
                if (vellavanInfo.permit_freetax == (int)PubEnum.OneOrZero.One)
                {
                    sql.Append(",BJ_FREETAX");
                }
                if (!string.IsNullOrEmpty(thyy))
                {
                    sql.Append(",THYY");
                }
                if (!string.IsNullOrEmpty(tableId))
                {
                    // DINNERS, which comes from mealsCount, is written only together with a table
                    // id.
                    sql.Append(",TABLEID,DINNERS");
                }
                if (!string.IsNullOrEmpty(xshth))
                {
                    sql.Append(",XSHTH");
                }
                if (!string.IsNullOrEmpty(parentOrderno))
                {
                    sql.Append(",PARENTORDERNO");
                }
                // CRMONLINE is written only when CommonUtils.CheckVersionBig("1.22") returns true.
                // The check is evaluated again for the VALUES half, so both halves follow the same
                // result.
                if (CommonUtils.CheckVersionBig("1.22"))
                {
                    sql.Append(",CRMONLINE");
                }
                sql.Append(",DJDSTATUS");
                if (CommonUtils.CheckVersionBig("1.38") || (!string.IsNullOrEmpty(code) && code.Equals(ProjectCode.HNKABFIRST.ToString())))
                {
                    sql.Append(",PARAM1");
                }
                // KSSJ is set from the database clock through DbUtils.GetSYSDATE and not from a
                // bind value, so the KSSJ property in the parameter object is not referenced by
                // this SQL.
                sql.Append(")values (:ORDERNO,:FDBH,:SKTNO,:DDLY,:DDGN,:JYLX,:STATUS," + DbUtils.GetSYSDATE("SYSDATE")
                    + ",:SMG_HYID,:SKY,:OLDORDERNO,:SKTNO_OLD,:JLBH_OLD");
                if (vellavanInfo.permit_freetax == (int)PubEnum.OneOrZero.One)
                {
                    sql.Append(",:BJ_FREETAX");
                }
                if (!string.IsNullOrEmpty(thyy))
                {
                    sql.Append(",:THYY");
                }
                if (!string.IsNullOrEmpty(tableId))
                {
                    sql.Append(",:TABLEID,:DINNERS");
                }
                if (!string.IsNullOrEmpty(xshth))
                {
                    sql.Append(",:XSHTH");
                }
                if (!string.IsNullOrEmpty(parentOrderno))
                {
                    sql.Append(",:PARENTORDERNO");
                }
                if(CommonUtils.CheckVersionBig("1.22"))
                {
                    sql.Append(",:CRMONLINE");
                }
                sql.Append(",:DJDSTATUS");
                if (CommonUtils.CheckVersionBig("1.38") || (!string.IsNullOrEmpty(code) && code.Equals(ProjectCode.HNKABFIRST.ToString())))
                {
                    sql.Append(",:PARAM1");
                }
                sql.Append(")");
                // The parameter object always carries every property. The SQL text references only
                // those whose columns were appended above. CRMONLINE and DJDSTATUS are always
                // written as 0.
                par = new
                {
                    ORDERNO = orderNo,
                    FDBH = storeId,
                    SKTNO = sktno,
                    DDLY = ddly,
                    JYLX = (int)jylx,
                    STATUS = (int)orderStatus,
                    DDGN = orderFunction,
                    KSSJ = DateTime.Now,
                    SMG_HYID = hyid,
                    SKY = sky,
                    OLDORDERNO = oldOrderNo,
                    SKTNO_OLD = oldVellavanNo,
                    JLBH_OLD = oldjlbh,
                    BJ_FREETAX = freeTax,
                    THYY = thyy,
                    TABLEID = tableId,
                    DINNERS = mealsCount,
                    XSHTH = xshth,
                    PARENTORDERNO = parentOrderno,
                    CRMONLINE = 0,
                    DJDSTATUS = 0,
                    PARAM1 = bulkOrderSign,
                };
                ret = DbHelper.InsertOrUpdateSql(dbPOS, sql.ToString(), par);
                // Exactly one inserted row counts as success. Any other count rolls back and
                // returns false.
                if (ret != 1)
                {
                    msgInfo = ErrorMsg.E2001("POS_ORDER", "保存失败！", "");
                    DbHelper.RollBackTransaction(dbPOS);
                    return false;
                }
                if (!string.IsNullOrEmpty(tableId))
                {
                    sql.Length = 0;
                    // The table row is keyed by shopid and tableId, and STATUS 1 is written into
                    // it. If that update does not hit exactly one row, for example because the
                    // table id does not exist for the shop, the whole order insert is rolled back.
                    sql.Append(" update TABLEDEF set STATUS=:STATUS where SHOPID=:SHOPID AND TABLEID=:TABLEID");
                    par = new
                    {
                        STATUS = 1,
                        SHOPID = shopid,
                        TABLEID = tableId,
                    };
                    ret = DbHelper.InsertOrUpdateSql(dbPOS, sql.ToString(), par);
                    if (ret != 1)
                    {
                        msgInfo = ErrorMsg.E2001("ChangeTableStatus", "ChangeTableStatus失败！", "");
                        DbHelper.RollBackTransaction(dbPOS);
                        return false;
                    }
                }
                DbHelper.CommitTransaction(dbPOS);
            }
            catch (Exception ex)
            {
                // Any exception after BeginTransaction, including one from building the SQL, rolls
                // back before the error message is returned.
                DbHelper.RollBackTransaction(dbPOS);
                msgInfo = ErrorMsg.E1002("POS_ORDER", "", ex, "");
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Records that order orderNo in storeId was formed from an original order, one link row
        /// per call. It uses the caller's provider and neither commits nor rolls back, so a false
        /// return leaves transaction handling to the caller.
        /// </summary>
        public static bool SavePOS_ORDER_Receive(IDataProvider _dataProvider, int storeId, string orderNo, int storeId_original, string orderNo_original, out MsgInfo msgInfo)
        {
            msgInfo = null;
            int ret = -1;
            StringBuilder sql = new StringBuilder();
            object par = new object();
            try
            {
                sql.Length = 0;
                // GetReceiveOrderList reads these rows back by ORDERNO and FDBH.
                sql.Append("insert into POS_ORDER_RECEIVE(ORDERNO,FDBH,ORDERNO_ORIGINAL,FDBH_ORIGINAL");
                sql.Append(")values (:ORDERNO,:FDBH,:ORDERNO_ORIGINAL,:FDBH_ORIGINAL");
                sql.Append(")");
                par = new
                {
                    ORDERNO = orderNo,
                    FDBH = storeId,
                    ORDERNO_ORIGINAL = orderNo_original,
                    FDBH_ORIGINAL = storeId_original
                };
                ret = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), par);
                if (ret != 1)
                {
                    msgInfo = ErrorMsg.E2001("POS_ORDER_RECEIVE", "保存失败！", "");
                    return false;
                }

            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("POS_ORDER_RECEIVE", "", ex, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes every link row for orderNo in any store; storeId is not part of the filter. The
        /// deleted row count is not checked, so deleting nothing still returns true.
        /// </summary>
        public static bool DelPOS_ORDER_Receive(IDataProvider _dataProvider, int storeId, string orderNo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            int ret = -1;
            StringBuilder sql = new StringBuilder();
            object par = new object();
            try
            {
                sql.Length = 0;
                sql.Append(" delete from POS_ORDER_RECEIVE where ORDERNO =:ORDERNO");
                par = new
                {
                    ORDERNO = orderNo,
                };
                ret = DbHelper.DeleteSql(_dataProvider, sql.ToString(), par);
                
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("DelPOS_ORDER_Receive", "", ex, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes one delivery record for an order, including the original order it came from. It
        /// uses the caller's provider, and the caller controls the transaction.
        /// </summary>
        public static bool SavePOS_ORDER_DELIVERY(IDataProvider _dataProvider, int storeId, string orderNo, DELIVERYITEM deliveryItem, out MsgInfo msgInfo)
        {
            msgInfo = null;
            int ret = -1;
            StringBuilder sql = new StringBuilder();
            object par = new object();
            try
            {
                // A non-empty delivery date is parsed and truncated to its date part, so any time
                // of day becomes midnight. An unparsable string throws and is reported as an E1002
                // error. A null or empty value is passed through unchanged.
                object shrq = null;
                if (!string.IsNullOrEmpty(deliveryItem.shrq))
                {
                    shrq = Convert.ToDateTime(deliveryItem.shrq).Date;
                }
                else
                {
                    shrq = deliveryItem.shrq;
                }
                sql.Length = 0;
                sql.Append("insert into POS_ORDER_DELIVERY(ORDERNO,FDBH,ORDERNO_ORIGINAL,FDBH_ORIGINAL");
                sql.Append(",SHRQ,CKBM,SHFS,SHLX,SHQY1,SHQY2,SHQY3,SHFY,PHONE,NAME,ADDRESS,AZQYID,SHQYID,BZ,SHSDID,AZFSID,BJ_DT,FLOOR");
                sql.Append(")values (:ORDERNO,:FDBH,:ORDERNO_ORIGINAL,:FDBH_ORIGINAL");
                sql.Append(",:SHRQ,:CKBM,:SHFS,:SHLX,:SHQY1,:SHQY2,:SHQY3,:SHFY,:PHONE,:NAME,:ADDRESS,:AZQYID,:SHQYID,:BZ,:SHSDID,:AZFSID,:BJ_DT,:FLOOR");
                sql.Append(")");
                // Several bind names differ from the item's field names: SHSDID takes shsd, AZFSID
                // takes azfs and BJ_DT takes hasElevator.
                par = new
                {
                    ORDERNO = orderNo,
                    FDBH = storeId,
                    ORDERNO_ORIGINAL = deliveryItem.originalOrderNo,
                    FDBH_ORIGINAL = deliveryItem.originalStoreId,
                    SHRQ = shrq,
                    CKBM = deliveryItem.ckbm,
                    SHFS = deliveryItem.shfs,
                    SHLX = deliveryItem.shlx,
                    SHQY1 = deliveryItem.shqy1,
                    SHQY2 = deliveryItem.shqy2,
                    SHQY3 = deliveryItem.shqy3,
                    SHFY = deliveryItem.shfy,
                    PHONE = deliveryItem.phone,
                    NAME = deliveryItem.name,
                    ADDRESS = deliveryItem.address,
                    AZQYID = deliveryItem.azqyId,
                    SHQYID = deliveryItem.shqyId,
                    SHSDID = deliveryItem.shsd,
                    AZFSID = deliveryItem.azfs,
                    BJ_DT = deliveryItem.hasElevator,
                    FLOOR = deliveryItem.floor,
                    BZ = deliveryItem.bz,
                };
                ret = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), par);
                if (ret != 1)
                {
                    msgInfo = ErrorMsg.E2001("POS_ORDER_DELIVERY", "保存失败！", "");
                    return false;
                }

            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("POS_ORDER_DELIVERY", "", ex, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes all delivery rows for orderNo regardless of store, and returns true whether or
        /// not any row existed.
        /// </summary>
        public static bool DelPOS_ORDER_DELIVERY(IDataProvider _dataProvider, int storeId, string orderNo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            int ret = -1;
            StringBuilder sql = new StringBuilder();
            object par = new object();
            try
            {
                sql.Length = 0;
                sql.Append(" delete from POS_ORDER_DELIVERY where ORDERNO =:ORDERNO");
                par = new
                {
                    ORDERNO = orderNo,
                };
                ret = DbHelper.DeleteSql(_dataProvider, sql.ToString(), par);
     
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("DelPOS_ORDER_DELIVERY", "", ex, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces the POS_XSHT row for a contract by deleting and then inserting on the caller's
        /// provider. Saving the same contract again overwrites it instead of duplicating it.
        /// </summary>
        public static bool SavePOS_XSHT(IDataProvider _dataProvider, string xshth, TicketInfo ticket, out MsgInfo msgInfo)
        {
            msgInfo = null;
            int ret = -1;
            StringBuilder sql = new StringBuilder();
            object par = new object();
            try
            {
                sql.Length = 0;
                sql.Append(" delete from POS_XSHT where XSHTH =:XSHTH");
                par = new
                {
                    XSHTH = xshth,
                };
                // The delete count is ignored because on a contract's first save there is nothing
                // to delete.
                ret = DbHelper.DeleteSql(_dataProvider, sql.ToString(), par);
                sql.Length = 0;
                sql.Append("insert into POS_XSHT(XSHTH,DDJE,ZKJE,STATUS,YFJE,ORDERNO");
                sql.Append(")values (:XSHTH,:DDJE,:ZKJE,:STATUS,:YFJE,:ORDERNO");
                sql.Append(")");
                par = new
                {
                    XSHTH = xshth,
                    DDJE = CommonUtils.MoneyToString(ticket.TotalMoney - ticket.TotalDiscount),
                    ZKJE = CommonUtils.MoneyToString(ticket.TotalDiscount),
                    STATUS = "2", //全程都算已支付
                    YFJE = "0",
                    ORDERNO = ticket.OrderNo
                };
                ret = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), par);
                if (ret != 1)
                {
                    msgInfo = ErrorMsg.E2001("POS_XSHT", "保存失败！", "");
                    return false;
                }

            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("POS_XSHT", "", ex, "");
                return false;
            }
            return true;
        }
        /// <summary>
        ///  查询当前订单是否是合单订单
        /// </summary>
        public static List<OrderCommReqAndRes.OriginalOrderList> GetReceiveOrderList(int storeId,string orderNo, out MsgInfo msgInfo, int flag =-1)
        {

            // Returns the original orders that were merged into orderNo for storeId, or null with
            // a message when there are none or the query fails.
            List<OrderCommReqAndRes.OriginalOrderList> orderList = null;
            msgInfo = null;
            StringBuilder sql = new StringBuilder();
            object par = new object();
            try
            {
                sql.Append("select ORDERNO_ORIGINAL,FDBH_ORIGINAL");
                // flag 1 selects the SKTPOS link table, matching the FLAG value of 1 used for
                // SKTPOS rows in GetXSHT. Any other value, including the default -1, reads
                // POS_ORDER_RECEIVE.
                if (flag == 1)
                {
                    sql.Append(" from SKTPOS_ORDER_RECEIVE ");
                }
                else
                {
                    sql.Append(" from POS_ORDER_RECEIVE ");
                }

                sql.Append(" where ORDERNO =:ORDERNO and FDBH=:FDBH");
                par = new
                {
                    ORDERNO = orderNo,
                    FDBH = storeId,
                };
                DataTable dt = DbHelper.SelectAll(sql.ToString(), par);
                if (dt != null && dt.Rows.Count > 0)
                {
                    orderList = new List<OrderCommReqAndRes.OriginalOrderList>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        OrderCommReqAndRes.OriginalOrderList originalOrder = new OrderCommReqAndRes.OriginalOrderList();
                        originalOrder.originalOrderNo = DbUtils.GetString(dt.Rows[i]["ORDERNO_ORIGINAL"]);
                        // The original store number is read as an int and returned as its decimal
                        // string.
                        originalOrder.storeCode = DbUtils.GetInt(dt.Rows[i]["FDBH_ORIGINAL"]).ToString();
                        orderList.Add(originalOrder);
                    }
                }
                else
                {
                    // Finding no rows is reported as null plus a message, the same return shape as
                    // an exception. Callers therefore check for null rather than an empty list.
                    msgInfo = ErrorMsg.E2001("收单信息没有查到", "收单信息没有查到!", "");
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Only this path writes to the log. The message returned to the caller carries no
                // exception detail.
                LogHelper.Error("订单" + orderNo + "收单信息查找异常！", ex);
                msgInfo = ErrorMsg.E2001("订单收单", "收单信息查找异常!", "");
                return null;
            }
            return orderList;
        }
    }
}
