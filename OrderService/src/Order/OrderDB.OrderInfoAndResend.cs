/*
 * Loads order headers from POS_ORDER, or from SKTPOS_ORDER when asked, into TicketInfo objects,
 * either for one order chosen by the caller or for the next orders in background queues: timed-out
 * orders, orders waiting in POS_CH_NEW and orders waiting in POS_TJSC for offline push. Every
 * method follows the same path: build the SQL in a StringBuilder, bind an anonymous object's
 * properties by name through DbHelper.SelectAll, map rows with the DbUtils getters, and report
 * failure through a MsgInfo from ErrorMsg.E2001 plus a log entry. Optional columns are appended
 * and later read under matching CheckVersionBig checks, so those pairs must stay in step. Time
 * arithmetic is written per database dialect, chosen by DbUtils.GetCurrentDbType. The methods are
 * static and share no state, so they can be called in any order.
 */
namespace OrderService.Order
{
    using BaseService.Common;
    using CommonService;
    using CommonService.PubData;
    using CommonService.Utils.Common;
    using CommonService.Utils.Db;
    using DbType = CommonService.Utils.Db.DbType;
    using CrmService;
    using CrmService.Data;
    using ExternalApiLib;
    using GoodsService;
    using OrderService.Data;
    using PaymentLib;
    using Stimulsoft.Report;
    using Stimulsoft.Report.Export;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Runtime.Serialization.Json;
    using System.ServiceModel;
    using System.Text;
    using System.Web;
    using System.Web.Script.Serialization;
    using WeiXinApi;

    /// <summary>
    /// 订单库
    /// </summary>
    public partial class OrderDB
    {
        /// <summary>
        /// 查询小票信息
        /// </summary>
        /// <param name="orderNo">小票编号</param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static TicketInfo GetOrderInfo(int storeId, string orderNo, out MsgInfo msgInfo, string status = "", string ddly = "", int flag = 0, string sktno = "", string jlbh = "")
        {
            // Stays null unless a row is found. Once it is set, it is returned even when a later
            // step fails, so callers must check msgInfo as well as the return value.
            TicketInfo ticketInfo = null;
            msgInfo = null;
            StringBuilder sb = new StringBuilder();
            object parObj = new object();
            try
            {
                // These base columns are always read below. Any column added here must also be
                // mapped in the initializer, or it is fetched and ignored.
                sb.Append("select ORDERNO,SKTNO,JLBH,FDBH,JYLX,DDLY,DDGN,KSSJ,JSSJ,QXSJ,SKY,XSJE,STATUS,JYJF,OLDORDERNO,XFJLID,SMG_HYID,PHONE,ZLJE,JZRQ");
                // Each CheckVersionBig check here has a twin in the mapping section below. If a
                // column were read without the same check, the DataRow indexer would throw for the
                // missing column and the catch block would turn it into a lookup error.
                if (CommonUtils.CheckVersionBig("1.02"))
                {
                    sb.Append(",DELIVERYSTATUS,DELIVERYTYPE,ZTDID,DDYF,BZ");
                }
                if (CommonUtils.CheckVersionBig("1.04"))
                {
                    sb.Append(",DJDSTATUS");
                }
                //v1.5增加下单时间
                if (CommonUtils.CheckVersionBig("1.05"))
                {
                    sb.Append(",TJSJ");
                }
                if (CommonUtils.CheckVersionBig("1.07"))
                {
                    sb.Append(",DZRQ");
                }
                if (CommonUtils.CheckVersionBig("1.08"))
                {
                    sb.Append(",BJ_FREETAX,DYKKH,DYKCXDBH");
                }
                if (CommonUtils.CheckVersionBig("1.20"))
                {
                    sb.Append(",XSHTH,PARENTORDERNO");
                }
                if (CommonUtils.CheckVersionBig("1.22"))
                {
                    sb.Append(",CRMONLINE");
                }
                if (CommonUtils.CheckVersionBig("1.38"))
                {
                    sb.Append(",PARAM1");
                }
                // The constant FLAG column records which table the row came from (1 for
                // SKTPOS_ORDER, 0 for POS_ORDER). It is mapped into ticketInfo.Flag so later code
                // can tell them apart without re-querying.
                if (flag == 1)
                {
                    sb.Append(",1 FLAG");
                    sb.Append(" from SKTPOS_ORDER");
                }
                else
                {
                    sb.Append(",0 FLAG");
                    sb.Append(" from POS_ORDER");
                }
                // An order number takes priority. Only when it is null or empty does the lookup
                // fall back to the till number plus JLBH pair, so callers using that path must
                // pass both sktno and jlbh.
                if (!string.IsNullOrEmpty(orderNo))
                {
                    sb.Append(" where ORDERNO =:ORDERNO ");
                }
                else
                {
                    sb.Append(" where SKTNO =:SKTNO AND JLBH=:JLBH ");
                }
                // The status and DDLY filters are added only when non-empty, so the default ""
                // means no filtering on those columns rather than matching an empty value.
                if (!string.IsNullOrEmpty(status))
                {
                    sb.Append(" AND STATUS =:STATUS");
                }
                if (!string.IsNullOrEmpty(ddly))
                {
                    sb.Append(" AND DDLY =:DDLY");
                }
                // Parameters are bound by name, so every placeholder used in the SQL above
                // (ORDERNO or SKTNO/JLBH, plus STATUS and DDLY when appended) must have a matching
                // property here.
                parObj = new
                {
                    ORDERNO = orderNo,
                    STATUS = status,
                    DDLY = ddly,
                    SKTNO = sktno,
                    JLBH = jlbh,
                    FDBH = storeId
                };
                // Only the first returned row is used. With an order-number lookup at most one row
                // is expected; with the till/JLBH lookup the first matching row wins.
                DataTable myDT = DbHelper.SelectAll(sb.ToString(), parObj);
                if (myDT != null && myDT.Rows.Count > 0)
                {
                    // FDBH is read as an integer and turned into a string for StoreCode, so a
                    // stored 12 becomes "12". DZRQ is read only when its column was selected
                    // above.
                    ticketInfo = new TicketInfo
                    {

                        OrderNo = DbUtils.GetString(myDT.Rows[0]["ORDERNO"]),
                        StoreCode = DbUtils.GetInt(myDT.Rows[0]["FDBH"]).ToString(),
                        VellavanNo = DbUtils.GetString(myDT.Rows[0]["SKTNO"]),
                        Jlbh = DbUtils.GetInt64(myDT.Rows[0]["JLBH"]),
                        KSSJ = DbUtils.GetDateTime(myDT.Rows[0]["KSSJ"]),
                        JSSJ = DbUtils.GetDateTime(myDT.Rows[0]["JSSJ"]),
                        QXSJ = DbUtils.GetDateTime(myDT.Rows[0]["QXSJ"]),
                        Ddly = DbUtils.GetInt(myDT.Rows[0]["DDLY"]),
                        Jylx = DbUtils.GetInt(myDT.Rows[0]["JYLX"]),
                        OrderFunction = DbUtils.GetInt(myDT.Rows[0]["DDGN"]),
                        SaleMoney = DbUtils.GetMoney(myDT.Rows[0]["XSJE"]),
                        Status = DbUtils.GetInt(myDT.Rows[0]["STATUS"]),
                        Jyjf = DbUtils.GetDouble(myDT.Rows[0]["JYJF"]),
                        OldOrderNo = DbUtils.GetString(myDT.Rows[0]["OLDORDERNO"]),
                        Oldjzrq = DbUtils.GetString(myDT.Rows[0]["JZRQ"]),
                        Dzrq = CommonUtils.CheckVersionBig("1.07") ? DbUtils.GetString(myDT.Rows[0]["DZRQ"]) : "",
                        Skyid = DbUtils.GetInt(myDT.Rows[0]["SKY"]),
                        SMG_hyid = DbUtils.GetInt(myDT.Rows[0]["SMG_HYID"]),
                        CrmServiceBillId = DbUtils.GetInt(myDT.Rows[0]["XFJLID"]),
                        Phone = DbUtils.GetString(myDT.Rows[0]["PHONE"]),
                        ChangeMoney = DbUtils.GetMoney(myDT.Rows[0]["ZLJE"]),
                        Flag = DbUtils.GetInt(myDT.Rows[0]["FLAG"])
                    };

                    // Mirrors the column gates in the SELECT. These fields keep their TicketInfo
                    // defaults when the check is false.
                    if (CommonUtils.CheckVersionBig("1.02"))
                    {
                        ticketInfo.DeliveryStatus = DbUtils.GetInt(myDT.Rows[0]["DELIVERYSTATUS"]);
                        ticketInfo.DeliveryType = DbUtils.GetInt(myDT.Rows[0]["DELIVERYTYPE"]);
                        ticketInfo.SelfShopId = DbUtils.GetInt(myDT.Rows[0]["ZTDID"]);
                        ticketInfo.TransportFee = DbUtils.GetMoney(myDT.Rows[0]["DDYF"]);
                        ticketInfo.Remark = DbUtils.GetString(myDT.Rows[0]["BZ"]);
                    }

                    if (CommonUtils.CheckVersionBig("1.04"))
                    {
                        ticketInfo.DJDstatus = DbUtils.GetInt(myDT.Rows[0]["DJDSTATUS"]);
                    }
                    //v15版本增加下单时间
                    if (CommonUtils.CheckVersionBig("1.05"))
                    {
                        ticketInfo.TJSJ = DbUtils.GetDateTime(myDT.Rows[0]["TJSJ"]);
                    }
                    if (CommonUtils.CheckVersionBig("1.08"))
                    {
                        ticketInfo.FreeTax_BJ = DbUtils.GetInt(myDT.Rows[0]["BJ_FREETAX"]);
                        ticketInfo.TourGuideCardNo = DbUtils.GetString(myDT.Rows[0]["DYKKH"]);
                        ticketInfo.TourGuideCard_CXDDH = DbUtils.GetString(myDT.Rows[0]["DYKCXDBH"]);
                    }
                    if (CommonUtils.CheckVersionBig("1.20"))
                    {
                        ticketInfo.Xshth = DbUtils.GetString(myDT.Rows[0]["XSHTH"]);
                        ticketInfo.ParentOrderno = DbUtils.GetString(myDT.Rows[0]["PARENTORDERNO"]);
                    }                    
                    if (CommonUtils.CheckVersionBig("1.22"))
                    {
                        ticketInfo.CrmOnline = DbUtils.GetInt(myDT.Rows[0]["CRMONLINE"]);
                    }
                    if (CommonUtils.CheckVersionBig("1.38"))
                    {
                        ticketInfo.Parm1 = DbUtils.GetString(myDT.Rows[0]["PARAM1"]);
                    }
                }
                else
                {
                    // No matching row returns null together with an "order not found" message. The
                    // original-order, till and table lookups below are skipped.
                    msgInfo = ErrorMsg.E2001("订单没有查到", "订单不存在!");
                    return ticketInfo;
                }
                // For a refund or reversal, the original order's till and receipt number are
                // looked up. POS_ORDER is tried first and SKTPOS_ORDER only when nothing is found
                // there. If neither table has it, OldVellavanNo and OldJlbh stay unset and no error is
                // raised.
                if (!string.IsNullOrEmpty(ticketInfo.OldOrderNo))
                {
                    // Clearing Length reuses the same builder. Without it the new SELECT would be
                    // appended to the first query's text.
                    sb.Length = 0;
                    sb.Append("select SKTNO,JLBH");
                    sb.Append(" from POS_ORDER");
                    sb.Append(" where ORDERNO =:ORDERNO");
                    parObj = new
                    {
                        ORDERNO = ticketInfo.OldOrderNo
                    };
                    myDT = DbHelper.SelectAll(sb.ToString(), parObj);
                    if (myDT != null && myDT.Rows.Count > 0)
                    {
                        ticketInfo.OldVellavanNo = DbUtils.GetString(myDT.Rows[0]["SKTNO"]);
                        ticketInfo.OldJlbh = DbUtils.GetInt64(myDT.Rows[0]["JLBH"]);
                    }
                    else
                    {
                        sb.Length = 0;
                        sb.Append("select SKTNO,JLBH");
                        sb.Append(" from SKTPOS_ORDER");
                        sb.Append(" where ORDERNO =:ORDERNO");
                        parObj = new
                        {
                            ORDERNO = ticketInfo.OldOrderNo
                        };
                        myDT = DbHelper.SelectAll(sb.ToString(), parObj);
                        if (myDT != null && myDT.Rows.Count > 0)
                        {
                            ticketInfo.OldVellavanNo = DbUtils.GetString(myDT.Rows[0]["SKTNO"]);
                            ticketInfo.OldJlbh = DbUtils.GetInt64(myDT.Rows[0]["JLBH"]);
                        }
                    }
                }
                // Till details are needed only to decide whether table and diner data apply. An
                // order with no till number skips this and returns without msgInfo being touched
                // here.
                if (!string.IsNullOrEmpty(ticketInfo.VellavanNo))
                {
                    VELLAVAN vellavan = null;
                    // GetVELLAVANInfo writes msgInfo. On the success path that value is what the
                    // caller receives, because nothing below resets it.
                    VELLAVANProc.GetVELLAVANInfo(ticketInfo.VellavanNo, ticketInfo.StoreCode, out vellavan, out msgInfo, 0);
                    // A missing till configuration returns the already-filled ticketInfo with an
                    // error message, so a non-null result alone does not mean the lookup fully
                    // succeeded.
                    if (vellavan == null)
                    {
                        msgInfo = ErrorMsg.E2001("没有查到款台配置");
                        return ticketInfo;
                    }
                    // TABLEID and DINNERS are fetched only when permit_cy is 0. Otherwise TableId
                    // and MealsCount keep their defaults.
                    if (vellavan.permit_cy == 0)
                    {
                        sb.Length = 0;
                        sb.Append("select TABLEID,DINNERS");
                        // Reads from the same table the main query used, keyed by the order number
                        // found there, so SKTPOS_ORDER orders are not looked up in POS_ORDER.
                        if (flag == 1)
                        {
                            sb.Append(" from SKTPOS_ORDER");
                        }
                        else
                        {
                            sb.Append(" from POS_ORDER");
                        }
                        sb.Append(" where ORDERNO =:ORDERNO");
                        parObj = new
                        {
                            ORDERNO = ticketInfo.OrderNo
                        };
                        myDT = DbHelper.SelectAll(sb.ToString(), parObj);
                        if (myDT != null && myDT.Rows.Count > 0)
                        {
                            ticketInfo.TableId = DbUtils.GetInt(myDT.Rows[0]["TABLEID"]);
                            ticketInfo.MealsCount = DbUtils.GetInt(myDT.Rows[0]["DINNERS"]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a missing column or a failed query, is logged with the
                // requested order number. Whatever ticketInfo held at that point (null or partly
                // filled) is returned along with the error message.
                LogHelper.Error("订单" + orderNo + "订单查找异常！", ex);
                msgInfo = ErrorMsg.E2001("订单查找异常", "订单查找异常!");
                return ticketInfo;
            }

            return ticketInfo;
        }

        /// <summary>
        /// 超时订单商品
        /// </summary>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static TicketInfo GetOutTimeOrderInfo(out MsgInfo msgInfo)
        {
            // Picks one POS_ORDER row whose submit time TJSJ is more than 16 minutes old while
            // STATUS is 2 or 3 and JYLX is not 1. It returns null plus a "not found" message when
            // none qualify.
            TicketInfo ticketInfo = null;
            msgInfo = null;
            StringBuilder sb = new StringBuilder();
            object parObj = new object();
            try
            {
                // The alias A is needed only for consistency with the filters below. This mapping
                // reads a smaller set than GetOrderInfo, so Flag, TJSJ, DZRQ and the later-version
                // fields stay at their defaults.
                sb.Append("select A.ORDERNO,A.SKTNO,A.JLBH,A.FDBH,A.JYLX,A.DDLY,A.DDGN,A.KSSJ,A.JSSJ,A.QXSJ,A.SKY,A.XSJE,A.STATUS,A.JYJF,A.OLDORDERNO,A.XFJLID,A.SMG_HYID,A.PHONE,A.ZLJE,A.JZRQ");
                if (CommonUtils.CheckVersionBig("1.02"))
                {
                    sb.Append(",A.DELIVERYSTATUS,A.DELIVERYTYPE,A.ZTDID,A.DDYF,A.BZ");
                }
                if (CommonUtils.CheckVersionBig("1.04"))
                {
                    sb.Append(",DJDSTATUS");
                }
                sb.Append(" from POS_ORDER A");
                // On Oracle, subtracting dates gives days, so multiplying by 24*60 gives minutes.
                // For example, a TJSJ 20 minutes ago gives about -20, which passes "< -16", while
                // one 10 minutes ago gives -10 and is left out.
                if (DbUtils.GetCurrentDbType() == DbType.MySql)
                {
                    sb.Append(" WHERE CONVERT((A.TJSJ- NOW())*24*60,signed)<-16");
                }
                else
                {
                    sb.Append(" WHERE TO_NUMBER((A.TJSJ- sysdate)*24*60)<-16");
                }
                // Only orders in status 2 or 3 are treated as timed out. Other statuses are never
                // picked, however old they are.
                sb.Append(" AND A.STATUS in (2,3)");
                sb.Append(" AND A.JYLX <>1");
                parObj = new
                {
                };
                // The anonymous object is empty because the query has no placeholders.
                DataTable myDT = DbHelper.SelectAll(sb.ToString(), parObj);
                if (myDT != null && myDT.Rows.Count > 0)
                {
                    // There is no ORDER BY, so when several orders qualify, the database decides
                    // which row comes first and only that one is returned per call.
                    ticketInfo = new TicketInfo
                    {

                        OrderNo = DbUtils.GetString(myDT.Rows[0]["ORDERNO"]),
                        StoreCode = DbUtils.GetInt(myDT.Rows[0]["FDBH"]).ToString(),
                        VellavanNo = DbUtils.GetString(myDT.Rows[0]["SKTNO"]),
                        Jlbh = DbUtils.GetInt64(myDT.Rows[0]["JLBH"]),
                        KSSJ = DbUtils.GetDateTime(myDT.Rows[0]["KSSJ"]),
                        JSSJ = DbUtils.GetDateTime(myDT.Rows[0]["JSSJ"]),
                        QXSJ = DbUtils.GetDateTime(myDT.Rows[0]["QXSJ"]),
                        Ddly = DbUtils.GetInt(myDT.Rows[0]["DDLY"]),
                        Jylx = DbUtils.GetInt(myDT.Rows[0]["JYLX"]),
                        OrderFunction = DbUtils.GetInt(myDT.Rows[0]["DDGN"]),
                        SaleMoney = DbUtils.GetMoney(myDT.Rows[0]["XSJE"]),
                        Status = DbUtils.GetInt(myDT.Rows[0]["STATUS"]),
                        Jyjf = DbUtils.GetDouble(myDT.Rows[0]["JYJF"]),
                        OldOrderNo = DbUtils.GetString(myDT.Rows[0]["OLDORDERNO"]),
                        Oldjzrq = DbUtils.GetString(myDT.Rows[0]["JZRQ"]),
                        Skyid = DbUtils.GetInt(myDT.Rows[0]["SKY"]),
                        SMG_hyid = DbUtils.GetInt(myDT.Rows[0]["SMG_HYID"]),
                        CrmServiceBillId = DbUtils.GetInt(myDT.Rows[0]["XFJLID"]),
                        Phone = DbUtils.GetString(myDT.Rows[0]["PHONE"]),
                        ChangeMoney = DbUtils.GetMoney(myDT.Rows[0]["ZLJE"])
                    };

                    if (CommonUtils.CheckVersionBig("1.02"))
                    {
                        ticketInfo.DeliveryStatus = DbUtils.GetInt(myDT.Rows[0]["DELIVERYSTATUS"]);
                        ticketInfo.DeliveryType = DbUtils.GetInt(myDT.Rows[0]["DELIVERYTYPE"]);
                        ticketInfo.SelfShopId = DbUtils.GetInt(myDT.Rows[0]["ZTDID"]);
                        ticketInfo.TransportFee = DbUtils.GetMoney(myDT.Rows[0]["DDYF"]);
                        ticketInfo.Remark = DbUtils.GetString(myDT.Rows[0]["BZ"]);
                    }

                    if (CommonUtils.CheckVersionBig("1.04"))
                    {
                        ticketInfo.DJDstatus = DbUtils.GetInt(myDT.Rows[0]["DJDSTATUS"]);
                    }
                }
                else
                {
                    // An empty result is reported as "order not found", so a caller polling this
                    // queue will see this message whenever nothing has timed out.
                    msgInfo = ErrorMsg.E2001("订单没有查到", "订单不存在!");
                    return ticketInfo;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("超时订单订单查找异常！", ex);
                msgInfo = ErrorMsg.E2001("超时订单订单查找异常", "超时订单订单查找异常!");
                return ticketInfo;
            }

            return ticketInfo;
        }

        /// <summary>
        /// 检查原订单近期是否已在其他款台退货
        /// </summary>
        /// <param name="sktno">当前款台</param>
        /// <param name="orderNo">当前订单编号</param>
        /// <param name="orderNoOld">原订单编号</param>
        /// <returns></returns>
        public static bool CheckOrderRefund(int storeId, string sktno, string orderNo, string orderNoOld)
        {
            // Starts as true ("refund allowed") and turns false only when a conflicting refund is
            // counted. A query failure therefore leaves it true.
            bool flag = true;
            StringBuilder sb = new StringBuilder();
            object parObj = new object();
            try
            {
                sb.Append("select count(*) SL");
                sb.Append(" from POS_ORDER");
                sb.Append(" where OLDORDERNO =:OLDORDERNO");
                // When orderNo is empty the self-exclusion is skipped, and the current order is
                // counted too if it already exists with another till number.
                if (!string.IsNullOrEmpty(orderNo))
                {
                    sb.Append(" AND ORDERNO <>:ORDERNO");
                }
                // Orders in status 1 or 4 do not count as conflicts. Every other status
                // referencing the same original does.
                sb.Append(" AND STATUS <>1");
                sb.Append(" AND STATUS <>4");
                sb.Append(" AND SKTNO <>:SKTNO");
                // On Oracle, (SYSDATE - KSSJ) is in days, so multiplying by 24*60 gives minutes,
                // and "< 5" keeps orders started in the last five minutes. Example: a refund of
                // the same original started 3 minutes ago on another till counts, while one
                // started 7 minutes ago does not.
                if (DbUtils.GetCurrentDbType() == DbType.MySql)
                {
                    sb.Append(" AND (NOW() - KSSJ) * 24 * 60 < 5");
                }
                else
                {
                    sb.Append(" AND (SYSDATE - KSSJ) * 24 * 60 < 5");
                }
                parObj = new
                {
                    OLDORDERNO = orderNoOld,
                    ORDERNO = orderNo,
                    SKTNO = sktno
                };
                // count(*) always returns one row, so the row check mostly guards a null DataTable
                // from DbHelper.
                DataTable myDT = DbHelper.SelectAll(sb.ToString(), parObj);
                if (myDT != null && myDT.Rows.Count > 0)
                {
                    int sl = DbUtils.GetInt(myDT.Rows[0]["SL"]);
                    // Example: till 01 checks original order X. If till 02 opened a refund of X
                    // two minutes ago with status 2, SL is 1 and the method returns false.
                    if (sl > 0)
                    {
                        flag = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, and the default true is returned, so a failed check does
                // not block the refund.
                LogHelper.Error("订单退货检查" + orderNoOld, ex);
                return flag;
            }

            return flag;
        }

        /// <summary>
        /// 查询待冲红的订单
        /// </summary>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static TicketInfo GetCHOrderInfo(out MsgInfo msgInfo)
        {
            TicketInfo ticketInfo = null;
            msgInfo = null;
            StringBuilder sb = new StringBuilder();
            object parObj = new object();
            try
            {
                // The builder is new and already empty, so this reset has no effect beyond
                // matching the other methods.
                sb.Length = 0;
                sb.Append("select A.ORDERNO,A.SKTNO,A.JLBH,A.FDBH,A.JYLX,A.DDLY,A.DDGN,A.KSSJ,A.JSSJ,A.QXSJ,A.SKY,A.XSJE,A.STATUS,A.JYJF,A.OLDORDERNO,A.XFJLID,A.SMG_HYID,A.PHONE,A.ZLJE,A.JZRQ");
                // The inner join keeps only orders that have a POS_CH_NEW row, and every filter on
                // B below applies to that queue row.
                sb.Append(" from POS_ORDER A,POS_CH_NEW B");
                sb.Append(" WHERE A.ORDERNO=B.ORDERNO ");
                // FSCS below 3 belongs to this single-order query. Rows at 3 or more are left to
                // GetCHOrderInfoList, which uses a two-hour age filter instead.
                sb.Append(" AND B.FSCS<3 ");
                // A queue row qualifies either because its STATUS is 1 or because the order's TJSJ
                // is more than 16 minutes old (same minute arithmetic as GetOutTimeOrderInfo).
                if (DbUtils.GetCurrentDbType() == DbType.MySql)
                {
                    sb.Append(" AND (B.STATUS=1 OR (CONVERT((A.TJSJ- NOW())*24*60,signed)<-16))");
                }
                else
                {
                    sb.Append(" AND (B.STATUS=1 OR (TO_NUMBER((A.TJSJ- sysdate)*24*60)<-16))");
                }
                sb.Append(" AND B.BJ=0");
                sb.Append(" AND A.STATUS<>1");
                sb.Append(" AND A.JYLX <>1");
                // The ordering makes the first row the one with the lowest FSCS, and among equal
                // FSCS the earliest KSSJ. Only that row is returned.
                sb.Append(" order by B.FSCS,A.KSSJ");
                parObj = new
                {
                };

                // No placeholders are used, so the parameter object is empty.
                DataTable myDT = DbHelper.SelectAll(sb.ToString(), parObj);
                if (myDT != null && myDT.Rows.Count > 0)
                {
                    ticketInfo = new TicketInfo
                    {

                        OrderNo = DbUtils.GetString(myDT.Rows[0]["ORDERNO"]),
                        StoreCode = DbUtils.GetInt(myDT.Rows[0]["FDBH"]).ToString(),
                        VellavanNo = DbUtils.GetString(myDT.Rows[0]["SKTNO"]),
                        Jlbh = DbUtils.GetInt64(myDT.Rows[0]["JLBH"]),
                        KSSJ = DbUtils.GetDateTime(myDT.Rows[0]["KSSJ"]),
                        JSSJ = DbUtils.GetDateTime(myDT.Rows[0]["JSSJ"]),
                        QXSJ = DbUtils.GetDateTime(myDT.Rows[0]["QXSJ"]),
                        Ddly = DbUtils.GetInt(myDT.Rows[0]["DDLY"]),
                        Jylx = DbUtils.GetInt(myDT.Rows[0]["JYLX"]),
                        OrderFunction = DbUtils.GetInt(myDT.Rows[0]["DDGN"]),
                        SaleMoney = DbUtils.GetMoney(myDT.Rows[0]["XSJE"]),
                        Status = DbUtils.GetInt(myDT.Rows[0]["STATUS"]),
                        Jyjf = DbUtils.GetDouble(myDT.Rows[0]["JYJF"]),
                        OldOrderNo = DbUtils.GetString(myDT.Rows[0]["OLDORDERNO"]),
                        Oldjzrq = DbUtils.GetString(myDT.Rows[0]["JZRQ"]),
                        Skyid = DbUtils.GetInt(myDT.Rows[0]["SKY"]),
                        SMG_hyid = DbUtils.GetInt(myDT.Rows[0]["SMG_HYID"]),
                        CrmServiceBillId = DbUtils.GetInt(myDT.Rows[0]["XFJLID"]),
                        Phone = DbUtils.GetString(myDT.Rows[0]["PHONE"]),
                        ChangeMoney = DbUtils.GetMoney(myDT.Rows[0]["ZLJE"])
                    };
                }
                else
                {
                    // "Not found" here just means the queue has nothing eligible, so callers use
                    // msgInfo to tell an empty queue from a real order.
                    msgInfo = ErrorMsg.E2001("订单没有查到", "订单不存在!");
                    return ticketInfo;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("超时订单订单查找异常！", ex);
                msgInfo = ErrorMsg.E2001("超时订单订单查找异常", "超时订单订单查找异常!");
                return ticketInfo;
            }

            return ticketInfo;
        }

        /// <summary>
        /// 查询待冲红的订单
        /// </summary>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static List<TicketInfo> GetCHOrderInfoList(out MsgInfo msgInfo)
        {
            List<TicketInfo> ticketInfoList = null;
            msgInfo = null;
            StringBuilder sb = new StringBuilder();
            object parObj = new object();
            try
            {
                // The builder is new, so this reset does nothing. It is kept the same as the
                // sibling methods.
                sb.Length = 0;
                sb.Append("select A.ORDERNO,A.SKTNO,A.JLBH,A.FDBH,A.JYLX,A.DDLY,A.DDGN,A.KSSJ,A.JSSJ,A.QXSJ,A.SKY,A.XSJE,A.STATUS,A.JYJF,A.OLDORDERNO,A.XFJLID,A.SMG_HYID,A.PHONE,A.ZLJE,A.JZRQ");
                sb.Append(" from POS_ORDER A,POS_CH_NEW B");
                sb.Append(" WHERE A.ORDERNO=B.ORDERNO ");
                // Takes the rows that GetCHOrderInfo never picks (FSCS of 3 or more) and returns
                // all of them at once instead of one per call.
                sb.Append(" AND B.FSCS>=3 ");
                // On Oracle, (sysdate - KSSJ) is in days, so multiplying by 24 gives hours, and ">
                // 2" keeps orders started more than two hours ago. Example: KSSJ three hours ago
                // gives 3 and is included; one hour ago gives 1 and is skipped.
                if (DbUtils.GetCurrentDbType() == DbType.MySql)
                {
                    sb.Append(" AND (CONVERT((NOW()-A.KSSJ )*24,signed)>2)");
                }
                else
                {
                    sb.Append(" AND (TO_NUMBER((sysdate-A.KSSJ )*24)>2)");
                }
                sb.Append(" AND B.BJ=0");
                sb.Append(" AND A.STATUS<>1");
                sb.Append(" AND A.JYLX <>1");
                sb.Append(" order by B.FSCS,A.KSSJ");
                parObj = new
                {
                };

                DataTable myDT = DbHelper.SelectAll(sb.ToString(), parObj);
                if (myDT != null && myDT.Rows.Count > 0)
                {
                    // The list is created only when rows exist, so callers get null, never an
                    // empty list, together with the "not found" message.
                    ticketInfoList = new List<TicketInfo>();
                    for (int i = 0; i < myDT.Rows.Count; i++)
                    {
                        TicketInfo ticketInfo = new TicketInfo
                        {

                            OrderNo = DbUtils.GetString(myDT.Rows[i]["ORDERNO"]),
                            StoreCode = DbUtils.GetInt(myDT.Rows[i]["FDBH"]).ToString(),
                            VellavanNo = DbUtils.GetString(myDT.Rows[i]["SKTNO"]),
                            Jlbh = DbUtils.GetInt64(myDT.Rows[i]["JLBH"]),
                            KSSJ = DbUtils.GetDateTime(myDT.Rows[i]["KSSJ"]),
                            JSSJ = DbUtils.GetDateTime(myDT.Rows[i]["JSSJ"]),
                            QXSJ = DbUtils.GetDateTime(myDT.Rows[i]["QXSJ"]),
                            Ddly = DbUtils.GetInt(myDT.Rows[i]["DDLY"]),
                            Jylx = DbUtils.GetInt(myDT.Rows[i]["JYLX"]),
                            OrderFunction = DbUtils.GetInt(myDT.Rows[i]["DDGN"]),
                            SaleMoney = DbUtils.GetMoney(myDT.Rows[i]["XSJE"]),
                            Status = DbUtils.GetInt(myDT.Rows[i]["STATUS"]),
                            Jyjf = DbUtils.GetDouble(myDT.Rows[i]["JYJF"]),
                            OldOrderNo = DbUtils.GetString(myDT.Rows[i]["OLDORDERNO"]),
                            Oldjzrq = DbUtils.GetString(myDT.Rows[i]["JZRQ"]),
                            Skyid = DbUtils.GetInt(myDT.Rows[i]["SKY"]),
                            SMG_hyid = DbUtils.GetInt(myDT.Rows[i]["SMG_HYID"]),
                            CrmServiceBillId = DbUtils.GetInt(myDT.Rows[i]["XFJLID"]),
                            Phone = DbUtils.GetString(myDT.Rows[i]["PHONE"]),
                            ChangeMoney = DbUtils.GetMoney(myDT.Rows[i]["ZLJE"])
                        };
                        ticketInfoList.Add(ticketInfo);
                    }
                }
                else
                {
                    // Both the empty case and the exception case return null with a message, so
                    // null alone does not say which happened.
                    msgInfo = ErrorMsg.E2001("订单没有查到", "订单不存在!");
                    return ticketInfoList;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("冲红订单订单查找异常！", ex);
                msgInfo = ErrorMsg.E2001("冲红订单订单查找异常", "冲红订单订单查找异常!");
                return ticketInfoList;
            }

            return ticketInfoList;
        }

        /// <summary>
        /// pos脱机推送查询
        /// </summary>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static TicketInfo GetPostOrderInfoOffline(out MsgInfo msgInfo)
        {
            TicketInfo ticketInfo = null;
            msgInfo = null;
            StringBuilder sb = new StringBuilder();
            object parObj = new object();
            try
            {
                // The builder is new, so this reset has no effect.
                sb.Length = 0;
                sb.Append("select A.ORDERNO,A.SKTNO,A.JLBH,A.FDBH,A.JYLX,A.DDLY,A.DDGN,A.KSSJ,A.JSSJ,A.QXSJ,A.SKY,A.XSJE,A.STATUS,A.JYJF,A.OLDORDERNO,A.XFJLID,A.SMG_HYID,A.PHONE,A.ZLJE,A.JZRQ");
                // Joins with POS_TJSC and keeps orders with STATUS 1 whose queue row has BJ other
                // than 1, meaning entries not yet marked with BJ = 1.
                sb.Append(" from POS_ORDER A,POS_TJSC B");
                sb.Append(" WHERE B.BJ<>1");                
                sb.Append(" AND A.STATUS=1 ");
                sb.Append(" AND A.ORDERNO =B.ORDERNO ");
                // Each branch requires JSSJ to be more than 60 seconds old. On Oracle, (SYSDATE -
                // JSSJ) is in days, so multiplying by 60*60*24 gives seconds; JSSJ 90 seconds ago
                // gives about 90 and passes.
                if (DbUtils.GetCurrentDbType() == DbType.MySql)
                {
                    sb.Append(" and NOW()-A.JSSJ > 60");
                }
                else if (DbUtils.GetCurrentDbType() == DbType.SQLite)
                {
                    // SQLite has no date subtraction, so both times are turned into Julian day
                    // numbers. Their difference in days times 86400 gives seconds; for example, 90
                    // seconds is about 0.00104 days, which scales back to about 90.
                    sb.Append(" and (julianday(datetime('now', 'localtime')) -julianday(A.JSSJ))*60*60*24 > 60");
                }
                else
                {
                    sb.Append(" and (SYSDATE-A.JSSJ)*60*60*24 > 60");
                }
                // The lowest FSCS comes first, and only that first row is returned per call.
                sb.Append(" order by B.FSCS");
                parObj = new
                {
                };

                // This call passes an extra false argument to SelectAll, which the other queries
                // in this file do not.
                DataTable myDT = DbHelper.SelectAll(sb.ToString(), parObj, false);
                if (myDT != null && myDT.Rows.Count > 0)
                {
                    // Flag is set to 0 directly because only POS_ORDER is read here, matching the
                    // FLAG = 0 that GetOrderInfo reports for that table.
                    ticketInfo = new TicketInfo
                    {

                        OrderNo = DbUtils.GetString(myDT.Rows[0]["ORDERNO"]),
                        StoreCode = DbUtils.GetInt(myDT.Rows[0]["FDBH"]).ToString(),
                        VellavanNo = DbUtils.GetString(myDT.Rows[0]["SKTNO"]),
                        Jlbh = DbUtils.GetInt64(myDT.Rows[0]["JLBH"]),
                        KSSJ = DbUtils.GetDateTime(myDT.Rows[0]["KSSJ"]),
                        JSSJ = DbUtils.GetDateTime(myDT.Rows[0]["JSSJ"]),
                        QXSJ = DbUtils.GetDateTime(myDT.Rows[0]["QXSJ"]),
                        Ddly = DbUtils.GetInt(myDT.Rows[0]["DDLY"]),
                        Jylx = DbUtils.GetInt(myDT.Rows[0]["JYLX"]),
                        OrderFunction = DbUtils.GetInt(myDT.Rows[0]["DDGN"]),
                        SaleMoney = DbUtils.GetMoney(myDT.Rows[0]["XSJE"]),
                        Status = DbUtils.GetInt(myDT.Rows[0]["STATUS"]),
                        Jyjf = DbUtils.GetDouble(myDT.Rows[0]["JYJF"]),
                        OldOrderNo = DbUtils.GetString(myDT.Rows[0]["OLDORDERNO"]),
                        Oldjzrq = DbUtils.GetString(myDT.Rows[0]["JZRQ"]),
                        Skyid = DbUtils.GetInt(myDT.Rows[0]["SKY"]),
                        SMG_hyid = DbUtils.GetInt(myDT.Rows[0]["SMG_HYID"]),
                        CrmServiceBillId = DbUtils.GetInt(myDT.Rows[0]["XFJLID"]),
                        Phone = DbUtils.GetString(myDT.Rows[0]["PHONE"]),
                        ChangeMoney = DbUtils.GetMoney(myDT.Rows[0]["ZLJE"]),
                        Flag = 0
                    };
                }
                // Unlike the other queue readers, an empty result falls through to return null
                // with msgInfo still null, so null without a message means nothing is waiting.
                if (ticketInfo != null)
                {
                    return ticketInfo;
                }

            }
            catch (Exception ex)
            {
                // Logged at Info level with the exception message, the SQL text and the parameter
                // object, then reported as an error message with a null result.
                LogHelper.Info("查询脱机待推送失败！",ex.Message +" SQL语句：" + sb.ToString(), parObj, "");
                msgInfo = ErrorMsg.E2001("查询脱机待推送的订单异常", "查询脱机待推送的订单查找异常!");
                return ticketInfo;
            }
            return ticketInfo;
        }
    }
}
