/*
 * Reads orders that are waiting to be resent and maps each database row into a Data.TicketInfo for
 * the caller. The resend lookups join an order table with a queue table (POS_DDHL or POS_DDHL_JD)
 * on ORDERNO, keep queue rows with BJ=0 and FSCS below a cap, and search POS_ORDER first. They
 * fall back to SKTPOS_ORDER only when that first query finds nothing, and Flag records the source:
 * 0 for POS_ORDER and 1 for SKTPOS_ORDER. A separate lookup finds today's DDGN 8 orders in
 * POS_ORDER that have no POS_DDHL row yet. Every method is static and keeps no state between
 * calls; each builds its SQL in a StringBuilder and runs it through DbHelper.SelectAll. Failure is
 * reported through the out MsgInfo, which stays null when a query simply returns no rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using CommonService.PubData;
using CommonService.Utils.Db;
using CommonService;

namespace OrderService.Order {
    /// <summary>
    /// 数据访问类OrderDB。
    /// </summary>
    public partial class OrderDB{
        /// <summary>
        /// 获取POS_ORDER表中待重发的第一个订单
        /// </summary>
        /// <param name="msgInfo">调用返回的错误信息</param>
        /// <returns>查询出来的订单信息</returns>
        public static Data.TicketInfo GetPostOrderInfo(out MsgInfo msgInfo) {
            // Stays null until a row is mapped, so callers get null both when no order qualifies
            // and when the lookup fails. Only msgInfo tells these two cases apart.
            Data.TicketInfo ticketInfo = null;
            msgInfo = null;
            StringBuilder strSql = new StringBuilder();
            object objParam = new object();
            try {
                strSql.Length = 0;
                // The fallback query uses the same column list, so both branches fill the same
                // TicketInfo fields from the same columns.
                strSql.Append("select A.ORDERNO,A.SKTNO,A.JLBH,A.FDBH,A.JYLX,A.DDLY,A.DDGN,A.KSSJ,A.JSSJ,A.QXSJ,A.SKY,A.XSJE,A.STATUS,A.JYJF,A.OLDORDERNO,A.XFJLID,A.SMG_HYID,A.PHONE,A.ZLJE,A.JZRQ");
                strSql.Append(" from POS_ORDER A,POS_DDHL B");
                // Keeps queue rows with BJ 0 whose LSH is 0, where a null LSH counts as 0 through
                // the NVL expression passed to DbUtils.GetNvl, and whose FSCS is below 3. A queue
                // row at FSCS 3 or higher is never picked by this branch again.
                strSql.Append(" WHERE B.BJ=0");
                strSql.Append(" AND A.ORDERNO =B.ORDERNO ");
                strSql.Append(" and " + DbUtils.GetNvl("NVL(LSH,0)") + "=0");
                strSql.Append(" AND B.FSCS<3 ");
                // Ascending FSCS makes row 0 the candidate with the lowest FSCS. For example, with
                // queue rows at FSCS 2 and 0, the FSCS 0 order is returned. Ties have no defined
                // order.
                strSql.Append(" order by B.FSCS");

                // The SQL has no placeholders, so an empty parameter object is passed.
                objParam = new { };

                DataTable dtTemp = DbHelper.SelectAll(strSql.ToString(), objParam);
                // Only row 0 is mapped; any further qualifying rows are ignored until a later
                // call.
                if (dtTemp != null && dtTemp.Rows.Count > 0) {
                    // Flag 0 marks an order read from POS_ORDER.
                    ticketInfo = new Data.TicketInfo {
                        OrderNo = DbUtils.GetString(dtTemp.Rows[0]["ORDERNO"]),
                        StoreCode =DbUtils.GetInt(dtTemp.Rows[0]["FDBH"]).ToString(),
                        VellavanNo = DbUtils.GetString(dtTemp.Rows[0]["SKTNO"]),
                        Jlbh = DbUtils.GetInt64(dtTemp.Rows[0]["JLBH"]),
                        KSSJ = DbUtils.GetDateTime(dtTemp.Rows[0]["KSSJ"]),
                        JSSJ = DbUtils.GetDateTime(dtTemp.Rows[0]["JSSJ"]),
                        QXSJ = DbUtils.GetDateTime(dtTemp.Rows[0]["QXSJ"]),
                        Ddly = DbUtils.GetInt(dtTemp.Rows[0]["DDLY"]),
                        Jylx = DbUtils.GetInt(dtTemp.Rows[0]["JYLX"]),
                        OrderFunction = DbUtils.GetInt(dtTemp.Rows[0]["DDGN"]),
                        SaleMoney = DbUtils.GetMoney(dtTemp.Rows[0]["XSJE"]),
                        Status = DbUtils.GetInt(dtTemp.Rows[0]["STATUS"]),
                        Jyjf = DbUtils.GetDouble(dtTemp.Rows[0]["JYJF"]),
                        OldOrderNo = DbUtils.GetString(dtTemp.Rows[0]["OLDORDERNO"]),
                        Oldjzrq = DbUtils.GetString(dtTemp.Rows[0]["JZRQ"]),
                        Skyid = DbUtils.GetInt(dtTemp.Rows[0]["SKY"]),

                        SMG_hyid=DbUtils.GetInt(dtTemp.Rows[0]["SMG_HYID"]),
                        CrmServiceBillId = DbUtils.GetInt(dtTemp.Rows[0]["XFJLID"]),
                        Phone = DbUtils.GetString(dtTemp.Rows[0]["PHONE"]),
                        ChangeMoney=DbUtils.GetMoney(dtTemp.Rows[0]["ZLJE"]),Flag=0
                    };
                    

                    
                }

                // The early return means SKTPOS_ORDER is consulted only when POS_ORDER has no
                // candidate at all.
                if (ticketInfo != null) {
                    return ticketInfo;
                }
                // Emptying the builder is required here; without it the second SELECT would be
                // appended to the first and the statement would be invalid.
                strSql.Length = 0;
                strSql.Append("select A.ORDERNO,A.SKTNO,A.JLBH,A.FDBH,A.JYLX,A.DDLY,A.DDGN,A.KSSJ,A.JSSJ,A.QXSJ,A.SKY,A.XSJE,A.STATUS,A.JYJF,A.OLDORDERNO,A.XFJLID,A.SMG_HYID,A.PHONE,A.ZLJE,A.JZRQ");
                // Unlike the first query, this one has no LSH condition and no ORDER BY, so which
                // qualifying row becomes row 0 is left to the database.
                strSql.Append(" from SKTPOS_ORDER A,POS_DDHL B");
                strSql.Append(" WHERE B.BJ=0");
                strSql.Append(" AND A.ORDERNO =B.ORDERNO ");
                strSql.Append(" AND B.FSCS<3 ");

                objParam = new { }; 

                dtTemp = DbHelper.SelectAll(strSql.ToString(), objParam);
                if (dtTemp != null && dtTemp.Rows.Count > 0)
                {
                    // Flag 1 marks an order read from SKTPOS_ORDER, so callers can tell which
                    // table to act on.
                    ticketInfo = new Data.TicketInfo
                    {
                        OrderNo = DbUtils.GetString(dtTemp.Rows[0]["ORDERNO"]),
                        StoreCode = DbUtils.GetInt(dtTemp.Rows[0]["FDBH"]).ToString(),
                        VellavanNo = DbUtils.GetString(dtTemp.Rows[0]["SKTNO"]),
                        Jlbh = DbUtils.GetInt64(dtTemp.Rows[0]["JLBH"]),
                        KSSJ = DbUtils.GetDateTime(dtTemp.Rows[0]["KSSJ"]),
                        JSSJ = DbUtils.GetDateTime(dtTemp.Rows[0]["JSSJ"]),
                        QXSJ = DbUtils.GetDateTime(dtTemp.Rows[0]["QXSJ"]),
                        Ddly = DbUtils.GetInt(dtTemp.Rows[0]["DDLY"]),
                        Jylx = DbUtils.GetInt(dtTemp.Rows[0]["JYLX"]),
                        OrderFunction = DbUtils.GetInt(dtTemp.Rows[0]["DDGN"]),
                        SaleMoney = DbUtils.GetMoney(dtTemp.Rows[0]["XSJE"]),
                        Status = DbUtils.GetInt(dtTemp.Rows[0]["STATUS"]),
                        Jyjf = DbUtils.GetDouble(dtTemp.Rows[0]["JYJF"]),
                        OldOrderNo = DbUtils.GetString(dtTemp.Rows[0]["OLDORDERNO"]),
                        Oldjzrq = DbUtils.GetString(dtTemp.Rows[0]["JZRQ"]),
                        Skyid = DbUtils.GetInt(dtTemp.Rows[0]["SKY"]),

                        SMG_hyid = DbUtils.GetInt(dtTemp.Rows[0]["SMG_HYID"]),
                        CrmServiceBillId = DbUtils.GetInt(dtTemp.Rows[0]["XFJLID"]),
                        Phone = DbUtils.GetString(dtTemp.Rows[0]["PHONE"]),
                        ChangeMoney = DbUtils.GetMoney(dtTemp.Rows[0]["ZLJE"]),Flag=1
                    };

                }
             
            } catch (Exception exception) {
                // Any exception from either query or from the row mapping lands here. It is logged
                // and converted into an E2001 message for the caller.
                LogHelper.Error("超时订单订单查找异常！", exception);
                msgInfo = ErrorMsg.E2001("超时订单订单查找异常", "超时订单订单查找异常!", "");
                // Each assignment of ticketInfo is immediately followed by a return or the end of
                // the try block, so this path returns null.
                return ticketInfo;
            }
            // Null with msgInfo still null means neither table had a qualifying queue row.
            return ticketInfo;
        }

        /// <summary>
        /// 获取POS_ORDER表列表
        /// </summary>
        /// <param name="msgInfo">调用返回的错误信息</param>
        /// <returns>查询出来的订单列表</returns>
        public static List<Data.TicketInfo> GetPostOrderInfoList(out MsgInfo msgInfo, int ddgn=-1)  
          {  
              // Stays null when neither query returns rows, so callers receive null rather than an
              // empty list.
              List<Data.TicketInfo> lTicketInfo = null;  
              Data.TicketInfo ticketInfo = null;
              
            msgInfo = null;
            StringBuilder strSql = new StringBuilder();
            object objParam = new object();
            try {
                strSql.Length = 0;
                strSql.Append("select A.ORDERNO,A.SKTNO,A.JLBH,A.FDBH,A.JYLX,A.DDLY,A.DDGN,A.KSSJ,A.JSSJ,A.QXSJ,A.SKY,A.XSJE,A.STATUS,A.JYJF,A.OLDORDERNO,A.XFJLID,A.SMG_HYID,A.PHONE,A.ZLJE,A.JZRQ");
                strSql.Append(" from POS_ORDER A,POS_DDHL B");
                strSql.Append(" WHERE B.BJ=0");
                strSql.Append(" AND A.ORDERNO =B.ORDERNO ");
                strSql.Append(" and " + DbUtils.GetNvl("NVL(LSH,0)") + "=0");
                strSql.Append(" AND B.FSCS<3 ");

                // A negative ddgn, including the default -1, adds no DDGN condition. For example,
                // ddgn 8 appends A.DDGN =:DDGN, and the DDGN value 8 is bound to that placeholder.
                if (ddgn >= 0)
                {
                    strSql.Append(" AND A.DDGN =:DDGN ");
                }
                strSql.Append(" order by B.FSCS");

                // The DDGN member is supplied whether or not the placeholder was appended.
                objParam = new {
                    DDGN = ddgn
                };

                DataTable dtTemp = DbHelper.SelectAll(strSql.ToString(), objParam);
                // The list is created only when at least one row comes back, which keeps the
                // null-on-empty rule.
                if (dtTemp != null && dtTemp.Rows.Count > 0) {
                    lTicketInfo = new List<Data.TicketInfo>();
                    // Rows are added in the query's FSCS order, and each is mapped with the same
                    // fields as the single-order lookup.
                    for(int i=0;i < dtTemp.Rows.Count ; i++)
                    {
                        ticketInfo = new Data.TicketInfo {
                            OrderNo = DbUtils.GetString(dtTemp.Rows[i]["ORDERNO"]),
                            StoreCode = DbUtils.GetInt(dtTemp.Rows[i]["FDBH"]).ToString(),
                            VellavanNo = DbUtils.GetString(dtTemp.Rows[i]["SKTNO"]),
                            Jlbh = DbUtils.GetInt64(dtTemp.Rows[i]["JLBH"]),
                            KSSJ = DbUtils.GetDateTime(dtTemp.Rows[i]["KSSJ"]),
                            JSSJ = DbUtils.GetDateTime(dtTemp.Rows[i]["JSSJ"]),
                            QXSJ = DbUtils.GetDateTime(dtTemp.Rows[i]["QXSJ"]),
                            Ddly = DbUtils.GetInt(dtTemp.Rows[i]["DDLY"]),
                            Jylx = DbUtils.GetInt(dtTemp.Rows[i]["JYLX"]),
                            OrderFunction = DbUtils.GetInt(dtTemp.Rows[i]["DDGN"]),
                            SaleMoney = DbUtils.GetMoney(dtTemp.Rows[i]["XSJE"]),
                            Status = DbUtils.GetInt(dtTemp.Rows[i]["STATUS"]),
                            Jyjf = DbUtils.GetDouble(dtTemp.Rows[i]["JYJF"]),
                            OldOrderNo = DbUtils.GetString(dtTemp.Rows[i]["OLDORDERNO"]),
                            Oldjzrq = DbUtils.GetString(dtTemp.Rows[i]["JZRQ"]),
                            Skyid = DbUtils.GetInt(dtTemp.Rows[i]["SKY"]),

                            SMG_hyid = DbUtils.GetInt(dtTemp.Rows[i]["SMG_HYID"]),
                            CrmServiceBillId = DbUtils.GetInt(dtTemp.Rows[i]["XFJLID"]),
                            Phone = DbUtils.GetString(dtTemp.Rows[i]["PHONE"]),
                            ChangeMoney = DbUtils.GetMoney(dtTemp.Rows[i]["ZLJE"]),Flag=0
                        };
                        

                        // Each entry is a new TicketInfo object, so callers can change one entry
                        // without affecting the others.
                        lTicketInfo.Add(ticketInfo);
                    }
                    
                }

                // POS_ORDER results are returned on their own and never merged with SKTPOS_ORDER
                // rows, so a list holds only Flag 0 entries or only Flag 1 entries.
                if (lTicketInfo != null) {
                    return lTicketInfo;
                }

                // The builder is cleared so the fallback statement starts fresh instead of
                // extending the first one.
                strSql.Length = 0;
                strSql.Append("select A.ORDERNO,A.SKTNO,A.JLBH,A.FDBH,A.JYLX,A.DDLY,A.DDGN,A.KSSJ,A.JSSJ,A.QXSJ,A.SKY,A.XSJE,A.STATUS,A.JYJF,A.OLDORDERNO,A.XFJLID,A.SMG_HYID,A.PHONE,A.ZLJE,A.JZRQ");
                // This fallback keeps the optional DDGN condition and the FSCS ordering, but like
                // the single-order fallback it has no LSH condition.
                strSql.Append(" from SKTPOS_ORDER A,POS_DDHL B");
                strSql.Append(" WHERE B.BJ=0");
                strSql.Append(" AND A.ORDERNO =B.ORDERNO ");
                strSql.Append(" AND B.FSCS<3 ");

                if (ddgn >= 0)
                {
                    strSql.Append(" AND A.DDGN =:DDGN ");
                }
                strSql.Append(" order by B.FSCS");

                objParam = new
                {
                    DDGN = ddgn
                };


                // dtTemp is reused; its earlier contents were empty or null, since a non-empty
                // result would already have returned.
                dtTemp = DbHelper.SelectAll(strSql.ToString(), objParam);
                if (dtTemp != null && dtTemp.Rows.Count > 0)
                {
                    lTicketInfo = new List<Data.TicketInfo>();
                    for (int i = 0; i < dtTemp.Rows.Count; i++)
                    {
                        ticketInfo = new Data.TicketInfo
                        {
                            OrderNo = DbUtils.GetString(dtTemp.Rows[i]["ORDERNO"]),
                            StoreCode = DbUtils.GetInt(dtTemp.Rows[i]["FDBH"]).ToString(),
                            VellavanNo = DbUtils.GetString(dtTemp.Rows[i]["SKTNO"]),
                            Jlbh = DbUtils.GetInt64(dtTemp.Rows[i]["JLBH"]),
                            KSSJ = DbUtils.GetDateTime(dtTemp.Rows[i]["KSSJ"]),
                            JSSJ = DbUtils.GetDateTime(dtTemp.Rows[i]["JSSJ"]),
                            QXSJ = DbUtils.GetDateTime(dtTemp.Rows[i]["QXSJ"]),
                            Ddly = DbUtils.GetInt(dtTemp.Rows[i]["DDLY"]),
                            Jylx = DbUtils.GetInt(dtTemp.Rows[i]["JYLX"]),
                            OrderFunction = DbUtils.GetInt(dtTemp.Rows[i]["DDGN"]),
                            SaleMoney = DbUtils.GetMoney(dtTemp.Rows[i]["XSJE"]),
                            Status = DbUtils.GetInt(dtTemp.Rows[i]["STATUS"]),
                            Jyjf = DbUtils.GetDouble(dtTemp.Rows[i]["JYJF"]),
                            OldOrderNo = DbUtils.GetString(dtTemp.Rows[i]["OLDORDERNO"]),
                            Oldjzrq = DbUtils.GetString(dtTemp.Rows[i]["JZRQ"]),
                            Skyid = DbUtils.GetInt(dtTemp.Rows[i]["SKY"]),

                            SMG_hyid = DbUtils.GetInt(dtTemp.Rows[i]["SMG_HYID"]),
                            CrmServiceBillId = DbUtils.GetInt(dtTemp.Rows[i]["XFJLID"]),
                            Phone = DbUtils.GetString(dtTemp.Rows[i]["PHONE"]),
                            ChangeMoney = DbUtils.GetMoney(dtTemp.Rows[i]["ZLJE"]),Flag=1
                        };

                        lTicketInfo.Add(ticketInfo);
                    }

                }

            } catch (Exception exception) {
                // If the exception happens part way through a mapping loop, lTicketInfo already
                // holds the rows added so far. That partial list is returned with msgInfo set, so
                // a non-null msgInfo means the list may be incomplete.
                LogHelper.Error("超时订单订单查找异常！", exception);
                msgInfo = ErrorMsg.E2001("超时订单订单查找异常", "超时订单订单查找异常!", "");
                return lTicketInfo;
            }
            // Null here with msgInfo null means no queue row qualified in either table, with or
            // without the DDGN condition.
            return lTicketInfo;
        }
        /// <summary>
        /// 获取POS_ORDER表中当天未进入重发表的订单
        /// </summary>
        /// <param name="msgInfo">调用返回的错误信息</param>
        /// <returns>查询出来的订单信息</returns>
        public static Data.TicketInfo GetPostOrderInfotoOpenOrder(out MsgInfo msgInfo)
        {
            // Returned as null both when no order matches and when the query fails; msgInfo
            // distinguishes the two.
            Data.TicketInfo ticketInfo = null;
            msgInfo = null;
            StringBuilder strSql = new StringBuilder();
            object objParam = new object();
            try
            {
                strSql.Length = 0;
                // This query selects TJSJ in place of JSSJ, and the mapping below stores it in the
                // JSSJ property.
                strSql.Append(" select A.ORDERNO,A.SKTNO,A.JLBH,A.FDBH,A.JYLX,A.DDLY,A.DDGN,A.KSSJ,A.TJSJ,A.QXSJ,A.SKY,A.XSJE,A.STATUS,A.JYJF,A.OLDORDERNO,A.XFJLID,A.SMG_HYID,A.PHONE,A.ZLJE,A.JZRQ");
                strSql.Append(" from POS_ORDER A");
                // Only DDGN 8 orders started today qualify. trunc compares calendar days, and
                // "today" follows the database server's clock, not the caller's. MySQL uses DATE
                // and CURDATE, every other database trunc and sysdate.
                if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.MySql)
                {
                    strSql.Append(" WHERE A.DDGN = 8 AND DATE(A.KSSJ) = CURDATE()");
                }
                else
                {
                    strSql.Append(" WHERE A.DDGN = 8 AND trunc(A.KSSJ) = trunc(sysdate)");
                }
                // Excludes any order that already has a POS_DDHL row, whatever that row's BJ or
                // FSCS. Only orders not yet queued are returned.
                strSql.Append(" AND NOT EXISTS(SELECT 1 FROM POS_DDHL L WHERE L.ORDERNO = A.ORDERNO)");


                // No placeholders are used; the DDGN value and the date condition are written into
                // the SQL text.
                objParam = new { };

                DataTable dtTemp = DbHelper.SelectAll(strSql.ToString(), objParam);
                // There is no ORDER BY, so when several orders qualify, which one is row 0 is up
                // to the database.
                if (dtTemp != null && dtTemp.Rows.Count > 0)
                {
                    // Flag is 0 because the order comes from POS_ORDER. Unlike the resend lookups,
                    // JSSJ here holds the TJSJ column.
                    ticketInfo = new Data.TicketInfo
                    {
                        OrderNo = DbUtils.GetString(dtTemp.Rows[0]["ORDERNO"]),
                        StoreCode = DbUtils.GetInt(dtTemp.Rows[0]["FDBH"]).ToString(),
                        VellavanNo = DbUtils.GetString(dtTemp.Rows[0]["SKTNO"]),
                        Jlbh = DbUtils.GetInt64(dtTemp.Rows[0]["JLBH"]),
                        KSSJ = DbUtils.GetDateTime(dtTemp.Rows[0]["KSSJ"]),
                        JSSJ = DbUtils.GetDateTime(dtTemp.Rows[0]["TJSJ"]),
                        QXSJ = DbUtils.GetDateTime(dtTemp.Rows[0]["QXSJ"]),
                        Ddly = DbUtils.GetInt(dtTemp.Rows[0]["DDLY"]),
                        Jylx = DbUtils.GetInt(dtTemp.Rows[0]["JYLX"]),
                        OrderFunction = DbUtils.GetInt(dtTemp.Rows[0]["DDGN"]),
                        SaleMoney = DbUtils.GetMoney(dtTemp.Rows[0]["XSJE"]),
                        Status = DbUtils.GetInt(dtTemp.Rows[0]["STATUS"]),
                        Jyjf = DbUtils.GetDouble(dtTemp.Rows[0]["JYJF"]),
                        OldOrderNo = DbUtils.GetString(dtTemp.Rows[0]["OLDORDERNO"]),
                        Oldjzrq = DbUtils.GetString(dtTemp.Rows[0]["JZRQ"]),
                        Skyid = DbUtils.GetInt(dtTemp.Rows[0]["SKY"]),

                        SMG_hyid = DbUtils.GetInt(dtTemp.Rows[0]["SMG_HYID"]),
                        CrmServiceBillId = DbUtils.GetInt(dtTemp.Rows[0]["XFJLID"]),
                        Phone = DbUtils.GetString(dtTemp.Rows[0]["PHONE"]),
                        ChangeMoney = DbUtils.GetMoney(dtTemp.Rows[0]["ZLJE"]),
                        Flag = 0
                    };



                }

                // Unlike the resend lookups there is no SKTPOS_ORDER fallback, so this return and
                // the final one yield the same value.
                if (ticketInfo != null)
                {
                    return ticketInfo;
                }
            }
            catch (Exception exception)
            {
                // Logs and reports with the same text as the resend lookups, so the log alone does
                // not show which method failed.
                LogHelper.Error("超时订单订单查找异常！", exception);
                msgInfo = ErrorMsg.E2001("超时订单订单查找异常", "超时订单订单查找异常!", "");
                return ticketInfo;
            }
            return ticketInfo;
        }
        /// <summary>
        /// 获取待重发的第一个家电订单
        /// </summary>
        /// <param name="msgInfo">调用返回的错误信息</param>
        /// <returns>查询出来的订单信息</returns>
        public static Data.TicketInfo GetPostJDOrderInfo(out MsgInfo msgInfo)
        {
            // Null when nothing qualifies or when the lookup fails; msgInfo tells these apart.
            Data.TicketInfo ticketInfo = null;
            msgInfo = null;
            StringBuilder strSql = new StringBuilder();
            object objParam = new object();
            try
            {
                strSql.Length = 0;
                // This query also reads SKTNO_OLD and JLBH_OLD, which only this main-table branch
                // maps into OldVellavanNo and OldJlbh.
                strSql.Append("select A.SKTNO_OLD,A.JLBH_OLD,A.ORDERNO,A.SKTNO,A.JLBH,A.FDBH,A.JYLX,A.DDLY,A.DDGN,A.KSSJ,A.JSSJ,A.TJSJ,A.QXSJ,A.SKY,A.XSJE,A.STATUS,A.JYJF,A.OLDORDERNO,A.XFJLID,A.SMG_HYID,A.PHONE,A.ZLJE,A.JZRQ");
                // Uses the POS_DDHL_JD queue instead of POS_DDHL and, unlike GetPostOrderInfo, has
                // no LSH condition.
                strSql.Append(" from POS_ORDER A,POS_DDHL_JD B WHERE ");
                strSql.Append(" B.BJ=0 AND ");
                strSql.Append(" A.ORDERNO =B.ORDERNO ");
                // The cap here is FSCS below 5, while the SKTPOS_ORDER fallback uses below 3. A
                // queue row at FSCS 4 is therefore still returned when its order is in POS_ORDER
                // but not when it is in SKTPOS_ORDER.
                strSql.Append(" AND B.FSCS<5 ");

                // Lowest FSCS first, so row 0 is the queue entry with the smallest FSCS.
                strSql.Append(" order by B.FSCS");

                objParam = new { };


                DataTable dtTemp = DbHelper.SelectAll(strSql.ToString(), objParam);
                if (dtTemp != null && dtTemp.Rows.Count > 0)
                {
                    // Flag 0 marks a POS_ORDER source. This mapping also fills TJSJ separately
                    // from JSSJ, along with the two old-value fields.
                    ticketInfo = new Data.TicketInfo
                    {
                        OldVellavanNo= DbUtils.GetString(dtTemp.Rows[0]["SKTNO_OLD"]),
                        OldJlbh=DbUtils.GetInt64(dtTemp.Rows[0]["JLBH_OLD"]),
                        OrderNo = DbUtils.GetString(dtTemp.Rows[0]["ORDERNO"]),
                        StoreCode = DbUtils.GetInt(dtTemp.Rows[0]["FDBH"]).ToString(),
                        VellavanNo = DbUtils.GetString(dtTemp.Rows[0]["SKTNO"]),
                        Jlbh = DbUtils.GetInt64(dtTemp.Rows[0]["JLBH"]),
                        KSSJ = DbUtils.GetDateTime(dtTemp.Rows[0]["KSSJ"]),
                        JSSJ = DbUtils.GetDateTime(dtTemp.Rows[0]["JSSJ"]),
                        TJSJ = DbUtils.GetDateTime(dtTemp.Rows[0]["TJSJ"]),
                        QXSJ = DbUtils.GetDateTime(dtTemp.Rows[0]["QXSJ"]),
                        Ddly = DbUtils.GetInt(dtTemp.Rows[0]["DDLY"]),
                        Jylx = DbUtils.GetInt(dtTemp.Rows[0]["JYLX"]),
                        OrderFunction = DbUtils.GetInt(dtTemp.Rows[0]["DDGN"]),
                        SaleMoney = DbUtils.GetMoney(dtTemp.Rows[0]["XSJE"]),
                        Status = DbUtils.GetInt(dtTemp.Rows[0]["STATUS"]),
                        Jyjf = DbUtils.GetDouble(dtTemp.Rows[0]["JYJF"]),
                        OldOrderNo = DbUtils.GetString(dtTemp.Rows[0]["OLDORDERNO"]),
                        Oldjzrq = DbUtils.GetString(dtTemp.Rows[0]["JZRQ"]),
                        Skyid = DbUtils.GetInt(dtTemp.Rows[0]["SKY"]),

                        SMG_hyid = DbUtils.GetInt(dtTemp.Rows[0]["SMG_HYID"]),
                        CrmServiceBillId = DbUtils.GetInt(dtTemp.Rows[0]["XFJLID"]),
                        Phone = DbUtils.GetString(dtTemp.Rows[0]["PHONE"]),
                        ChangeMoney = DbUtils.GetMoney(dtTemp.Rows[0]["ZLJE"]),
                        Flag = 0
                    };



                }

                // The early return means SKTPOS_ORDER is searched only when POS_ORDER has no
                // qualifying queue row.
                if (ticketInfo != null)
                {
                    return ticketInfo;
                }
                // Clearing the builder keeps the fallback SELECT from being appended to the first
                // statement.
                strSql.Length = 0;
                // This column list has no SKTNO_OLD or JLBH_OLD, so OldVellavanNo and OldJlbh keep
                // their defaults for cashier-side orders.
                strSql.Append("select A.ORDERNO,A.SKTNO,A.JLBH,A.FDBH,A.JYLX,A.DDLY,A.DDGN,A.KSSJ,A.JSSJ,A.TJSJ,A.QXSJ,A.SKY,A.XSJE,A.STATUS,A.JYJF,A.OLDORDERNO,A.XFJLID,A.SMG_HYID,A.PHONE,A.ZLJE,A.JZRQ");
                // This fallback has no ORDER BY, so which qualifying row becomes row 0 is left to
                // the database.
                strSql.Append(" from SKTPOS_ORDER A,POS_DDHL_JD B  WHERE ");
                strSql.Append(" B.BJ=0 AND ");
                strSql.Append(" A.ORDERNO =B.ORDERNO ");
                strSql.Append(" AND B.FSCS<3 ");

                    // No placeholders are used, so an empty parameter object is passed.
                    objParam = new { };
                

                dtTemp = DbHelper.SelectAll(strSql.ToString(), objParam);
                if (dtTemp != null && dtTemp.Rows.Count > 0)
                {
                    // Flag 1 marks a SKTPOS_ORDER source, letting the caller tell which table the
                    // order belongs to.
                    ticketInfo = new Data.TicketInfo
                    {
                        OrderNo = DbUtils.GetString(dtTemp.Rows[0]["ORDERNO"]),
                        StoreCode = DbUtils.GetInt(dtTemp.Rows[0]["FDBH"]).ToString(),
                        VellavanNo = DbUtils.GetString(dtTemp.Rows[0]["SKTNO"]),
                        Jlbh = DbUtils.GetInt64(dtTemp.Rows[0]["JLBH"]),
                        KSSJ = DbUtils.GetDateTime(dtTemp.Rows[0]["KSSJ"]),
                        JSSJ = DbUtils.GetDateTime(dtTemp.Rows[0]["JSSJ"]),
                        TJSJ = DbUtils.GetDateTime(dtTemp.Rows[0]["TJSJ"]),
                        QXSJ = DbUtils.GetDateTime(dtTemp.Rows[0]["QXSJ"]),
                        Ddly = DbUtils.GetInt(dtTemp.Rows[0]["DDLY"]),
                        Jylx = DbUtils.GetInt(dtTemp.Rows[0]["JYLX"]),
                        OrderFunction = DbUtils.GetInt(dtTemp.Rows[0]["DDGN"]),
                        SaleMoney = DbUtils.GetMoney(dtTemp.Rows[0]["XSJE"]),
                        Status = DbUtils.GetInt(dtTemp.Rows[0]["STATUS"]),
                        Jyjf = DbUtils.GetDouble(dtTemp.Rows[0]["JYJF"]),
                        OldOrderNo = DbUtils.GetString(dtTemp.Rows[0]["OLDORDERNO"]),
                        Oldjzrq = DbUtils.GetString(dtTemp.Rows[0]["JZRQ"]),
                        Skyid = DbUtils.GetInt(dtTemp.Rows[0]["SKY"]),

                        SMG_hyid = DbUtils.GetInt(dtTemp.Rows[0]["SMG_HYID"]),
                        CrmServiceBillId = DbUtils.GetInt(dtTemp.Rows[0]["XFJLID"]),
                        Phone = DbUtils.GetString(dtTemp.Rows[0]["PHONE"]),
                        ChangeMoney = DbUtils.GetMoney(dtTemp.Rows[0]["ZLJE"]),
                        Flag = 1
                    };

                }

            }
            catch (Exception exception)
            {
                // Uses its own log and error text, so failures here can be told apart from the
                // other lookups.
                LogHelper.Error("超时家电订单查找异常！", exception);
                msgInfo = ErrorMsg.E2001("超时家电订单查找异常", "超时家电订单查找异常!", "");
                return ticketInfo;
            }
            // Null with msgInfo null means neither table had a qualifying POS_DDHL_JD row.
            return ticketInfo;
        }
	
    }
}
