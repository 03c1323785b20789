/*
 * Runs order queries against the current tables and, when asked, the later-period history tables.
 * GetOrderBaseList builds one parameterized SQL text from whichever filters are set, adds a UNION
 * over the history tables for wide date ranges, pages it and maps each row to a TicketInfo. It can
 * also attach duty-free passenger data per row. The other methods first load one order header
 * through GetOrderInfo and then hang detail lists on it, such as goods, payments, sales staff,
 * member, coupons and delivery. Each method reports problems through the out MsgInfo, and a later
 * helper call overwrites the value set by an earlier one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using OrderService.Data;
using BaseService.Common;
using static OrderService.Data.OrderCommReqAndRes;
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using CrmService;
using CommonService.Utils;
using CommonService.Utils.Db;
using Newtonsoft.Json;
using PaymentLib;
using CrmService.Data;
using Newtonsoft.Json.Linq;
using System.ServiceModel;
using Newtonsoft.Json.Converters;
using System.Linq;
using Stimulsoft.Report.Export;
using WeiXinApi;
using DataProvider;
using ExternalApiLib;

namespace OrderService.Order
{
    /// <summary>
    /// 订单查询DB
    /// </summary>
    public partial class OrderDB
    {

        /// <summary>
        /// 分页查询订单基础信息列表
        /// </summary>
        /// <param name="paramInfo">查询条件</param>
        /// <param name="msgInfo">返回MsgInfo错误信息</param>
        /// <param name="other">是否同时查询免税旅客信息</param>
        /// <returns></returns>
        public static List<TicketInfo> GetOrderBaseList(P_QueryOrder paramInfo, out MsgInfo msgInfo, bool other = false)
        {
            // Returns null with msgInfo set when nothing matches or the query throws. Otherwise it
            // returns one page of orders, newest first. When paramInfo.orderNo is set, all
            // matching rows come back unpaged. paramInfo is changed in place: queryHistoryData may
            // be switched on, and empty beginTime/endTime are filled with the current time.
            msgInfo = null;
            List<TicketInfo> result = null;
            StringBuilder sb = new StringBuilder();
            object param = new object();

            try
            {
                // Paging values are normalized before use. Example: pageNo 0 becomes 1. A pageSize
                // of 0, a negative pageSize or 20000 becomes 50, while 10000 is kept.
                int pageSize = paramInfo.pageSize;
                int pageNo = paramInfo.pageNo;
                if (pageNo < 1)
                {
                    pageNo = 1;
                }
                if (pageSize > 10000 || pageSize <= 0) pageSize = 50;

                CommonService.PubData.VELLAVAN vellavan = null;
                // The till is looked up only when sktno is given. Otherwise vellavan stays null, and
                // the dining columns are neither selected nor read.
                if (!string.IsNullOrEmpty(paramInfo.sktno))
                {
                    BaseService.Common.VELLAVANProc.GetVELLAVANInfo(paramInfo.sktno, paramInfo.storeCode, out vellavan, out msgInfo, 0);
                }

                string sql;
                DataTable dt;

                //查询时间跨度超过一天时同时查询后流水
                if (!string.IsNullOrEmpty(paramInfo.beginTime) || !string.IsNullOrEmpty(paramInfo.endTime))
                {
                    // A missing bound defaults to now, so giving only a begin time measures the
                    // span from that time to the present.
                    DateTime beginTime = DateTime.Now;
                    DateTime endTime = DateTime.Now;
                    if (!string.IsNullOrEmpty(paramInfo.beginTime))
                    {
                        beginTime = DateTime.Parse(paramInfo.beginTime);
                    }
                    if (!string.IsNullOrEmpty(paramInfo.endTime))
                    {
                        endTime = DateTime.Parse(paramInfo.endTime);
                    }
                    // The span must be strictly more than one day. Example: begin 3 days ago with
                    // no end gives 3 > 1, so the history tables are added. A span of exactly 24
                    // hours does not add them. The flag is only ever set to true here, so a caller
                    // that already asked for history keeps it.
                    if ((endTime - beginTime).TotalDays > 1d)
                    {
                        paramInfo.queryHistoryData = true;
                    }
                }

                // Every branch below appends to this one builder, so the current-table half, the
                // optional history half and the ORDER BY end up as one statement.
                sb.Length = 0;
                // The constant FLAG column is 0 in this half and 1 in the history half. It is read
                // into ticket.Flag, so each row remembers which table set it came from.
                sb.Append(" select A.ORDERNO,A.SKTNO,A.JLBH,A.FDBH,A.JYLX,A.DDLY,A.DDGN,A.KSSJ,A.JSSJ,A.QXSJ,A.SKY,A.XSJE,A.STATUS,A.JYJF,A.OLDORDERNO,A.SMG_HYID,A.PHONE,A.ZLJE,A.JZRQ,0 FLAG");
                // TABLEID and DINNERS are selected only when the till's permit_cy is 0. The
                // history branch uses the same test, so the UNION halves keep equal column
                // counts, and the row reader also checks the columns are present, so it never
                // asks for a column that was not selected.
                if (vellavan != null && vellavan.permit_cy == 0)
                {
                    sb.Append(",TABLEID,DINNERS");
                }
                // The version check picks whether DJDSTATUS is selected. The row reader repeats
                // the same check before reading that column.
                if (CommonService.Utils.Common.CommonUtils.CheckVersionBig("1.04"))
                {
                    sb.Append(",DJDSTATUS");
                }
                // ZKJE is a per-order subquery that sums the item discounts of the matching items,
                // with NVL turning "no items" into 0 rather than NULL.
                sb.Append(" ,(select " + CommonService.Utils.Db.DbUtils.GetNvl(" NVL(sum(B.ZKJE), 0)") + " from ORDER_ITEM B where A.orderno = B.orderno) ZKJE");
                sb.Append(" & FROM POS_ORDER A");
                // Extra tables are joined only when both queryType and queryKeyword are non-empty.
                // The matching WHERE clauses below test the same pair, so a joined table always
                // gets its join condition.
                if (!string.IsNullOrEmpty(paramInfo.queryType) && !string.IsNullOrEmpty(paramInfo.queryKeyword))
                {
                    if (paramInfo.queryType == "2")
                    {
                        sb.Append(" ,POS_CERTIFICATEINFO C");
                    }
                    if (paramInfo.queryType == "1")
                    {
                        // With orderFunction 1 the keyword is matched against the order's own
                        // PHONE column, so the member table is not joined. Any other value matches
                        // the member table's HYID instead.
                        if (paramInfo.orderFunction != 1)
                        {
                            sb.Append(" ,ORDER_MEM M");
                        }
                    }
                }
                if (!string.IsNullOrEmpty(paramInfo.mobileNumber))
                {
                    sb.Append(" ,POS_ORDER_DELIVERY D");
                }
                // A non-zero shopid restricts orders to cashiers (SKY) whose staff record carries
                // that shop id.
                if (paramInfo.shopid != 0)
                {
                    sb.Append(" ,RYXX R");
                }
                // Every query is limited to the store given in paramInfo.storeCode. The remaining
                // conditions are ANDed on only for the filters that are present.
                sb.Append(" where A.FDBH =:FDBH ");
                if (!string.IsNullOrEmpty(paramInfo.queryType) && !string.IsNullOrEmpty(paramInfo.queryKeyword))
                {
                    if (paramInfo.queryType == "1" && !string.IsNullOrEmpty(paramInfo.queryKeyword))
                    {
                        if (paramInfo.orderFunction == 1)
                        {
                            sb.Append(" AND A.PHONE=:SJHM");
                        }
                        else
                        {
                            sb.Append(" AND M.HYID=:SJHM");
                            sb.Append(" AND A.ORDERNO=M.ORDERNO");
                        }
                    }
                    if (paramInfo.queryType == "2" && !string.IsNullOrEmpty(paramInfo.queryKeyword))
                    {
                        sb.Append(" AND C.ZJHM=:ZJHM");
                        sb.Append(" AND A.ORDERNO=C.ORDERNO");
                    }
                }
                if (!string.IsNullOrEmpty(paramInfo.mobileNumber))
                {
                    sb.Append(" AND A.ORDERNO=D.ORDERNO ");
                    sb.Append(" AND D.PHONE=:PHONE ");
                }
                if (!string.IsNullOrEmpty(paramInfo.operatorCode))
                {
                    sb.Append(" AND A.SKY=:SKY");
                }
                if (paramInfo.shopid != 0)
                {
                    sb.Append(" AND A.SKY=R.PERSON_ID AND R.SHOPID=:SHOPID");
                }
                // The duty-free filter applies only when the version check passes. shopType 1
                // keeps BJ_FREETAX=1 rows and 2 keeps BJ_FREETAX=0 rows. Any other value adds no
                // condition.
                if (CommonService.Utils.Common.CommonUtils.CheckVersionBig("1.06"))
                {
                    if (paramInfo.shopType == 1)
                    {
                        sb.Append(" AND BJ_FREETAX=1 ");
                    }
                    else if (paramInfo.shopType == 2)
                    {
                        sb.Append(" AND BJ_FREETAX=0 ");
                    }
                }
                if (!string.IsNullOrEmpty(paramInfo.status))
                {
                    sb.Append(" AND STATUS=:STATUS ");
                }
                // A negative orderFunction means "any function". Zero or above filters on DDGN.
                if (paramInfo.orderFunction >= 0)
                {
                    sb.Append(" AND A.DDGN=:DDGN ");
                }
                if (!string.IsNullOrEmpty(paramInfo.tableNo))
                {
                    sb.Append(" AND TABLEID=:TABLEID ");
                }
                if (!string.IsNullOrEmpty(paramInfo.smgHyid))
                {
                    sb.Append(" AND SMG_HYID=:SMG_HYID ");
                }
                if (!string.IsNullOrEmpty(paramInfo.beginTime))
                {
                    // An order matches when its end time (JSSJ) falls after the begin time. An
                    // order whose STATUS is not 1 may instead match on its start time (KSSJ). The
                    // end-time clause below mirrors this.
                    sb.Append(" AND (JSSJ >=:KSSJ or (STATUS<>1 AND KSSJ >=:KSSJ)) ");
                }
                if (!string.IsNullOrEmpty(paramInfo.endTime))
                {
                    sb.Append(" AND (JSSJ <=:JSSJ or (STATUS<>1 AND KSSJ <=:JSSJ))");
                }
                if (!string.IsNullOrEmpty(paramInfo.sktno))
                {
                    sb.Append(" AND SKTNO=:SKTNO ");
                }
                if (!string.IsNullOrEmpty(paramInfo.jlbh))
                {
                    sb.Append(" AND JLBH =:JLBH ");
                }
                if (!string.IsNullOrEmpty(paramInfo.orderNo))
                {
                    sb.Append(" AND ORDERNO=:ORDERNO ");
                }
                if (!string.IsNullOrEmpty(paramInfo.ddly))
                {
                    sb.Append(" AND DDLY=:DDLY ");
                }
                if (!string.IsNullOrEmpty(paramInfo.ddlx) && CommonService.Utils.Common.CommonUtils.CheckVersionBig("1.34"))
                {
                    sb.Append(" AND JYLX=:JYLX ");
                }

                //后流水
                if (paramInfo.queryHistoryData)
                {
                    // UNION rather than UNION ALL removes rows that are identical in every
                    // selected column. Rows from the two halves always differ in FLAG, though. The
                    // history half repeats the same filters against the SKT-prefixed tables, so
                    // both halves return the same column list in the same order.
                    sb.Append(" UNION");
                    sb.Append(" SELECT A.ORDERNO,A.SKTNO,A.JLBH,A.FDBH,A.JYLX,A.DDLY,A.DDGN,A.KSSJ,A.JSSJ,A.QXSJ,A.SKY,A.XSJE,A.STATUS,A.JYJF,A.OLDORDERNO,A.SMG_HYID,A.PHONE,A.ZLJE,A.JZRQ,1 FLAG");
                    if (vellavan != null && vellavan.permit_cy == 0)
                    {
                        sb.Append(",TABLEID,DINNERS");
                    }
                    if (CommonService.Utils.Common.CommonUtils.CheckVersionBig("1.04"))
                    {
                        sb.Append(",DJDSTATUS");
                    }
                    sb.Append(" ,(select " + CommonService.Utils.Db.DbUtils.GetNvl(" NVL(sum(B.ZKJE), 0)") + " from SKTORDER_ITEM B where A.orderno = B.orderno) ZKJE");
                    sb.Append(" & FROM SKTPOS_ORDER A");
                    if (!string.IsNullOrEmpty(paramInfo.queryType) && !string.IsNullOrEmpty(paramInfo.queryKeyword))
                    {
                        if (paramInfo.queryType == "2")
                        {
                            sb.Append(" ,POS_CERTIFICATEINFO C");
                        }
                        if (paramInfo.queryType == "1")
                        {
                            if (paramInfo.orderFunction != 1)
                            {
                                sb.Append(" ,SKTORDER_MEM M");
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(paramInfo.mobileNumber))
                    {
                        sb.Append(" ,SKTPOS_ORDER_DELIVERY D");
                    }
                    if (paramInfo.shopid != 0)
                    {
                        sb.Append(" ,RYXX R");
                    }
                    sb.Append(" where A.FDBH =:FDBH ");
                    if (!string.IsNullOrEmpty(paramInfo.queryType) && !string.IsNullOrEmpty(paramInfo.queryKeyword))
                    {
                        if (paramInfo.queryType == "1" && !string.IsNullOrEmpty(paramInfo.queryKeyword))
                        {
                            if (paramInfo.orderFunction == 1)
                            {
                                sb.Append(" AND A.PHONE=:SJHM");
                            }
                            else
                            {
                                sb.Append(" AND M.HYID=:SJHM");
                                sb.Append(" AND A.ORDERNO=M.ORDERNO");
                            }
                        }
                        if (paramInfo.queryType == "2" && !string.IsNullOrEmpty(paramInfo.queryKeyword))
                        {
                            sb.Append(" AND C.ZJHM=:ZJHM");
                            sb.Append(" AND A.ORDERNO=C.ORDERNO");
                        }
                    }
                    if (!string.IsNullOrEmpty(paramInfo.mobileNumber))
                    {
                        sb.Append(" AND A.ORDERNO=D.ORDERNO ");
                        sb.Append(" AND D.PHONE=:PHONE ");
                    }
                    if (!string.IsNullOrEmpty(paramInfo.operatorCode))
                    {
                        sb.Append(" AND A.SKY=:SKY");
                    }
                    if (paramInfo.shopid != 0)
                    {
                        sb.Append(" AND A.SKY=R.PERSON_ID AND R.SHOPID=:SHOPID");
                    }
                    if (CommonService.Utils.Common.CommonUtils.CheckVersionBig("1.06"))
                    {
                        if (paramInfo.shopType == 1)
                        {
                            sb.Append(" AND BJ_FREETAX=1 ");
                        }
                        else if (paramInfo.shopType == 2)
                        {
                            sb.Append(" AND BJ_FREETAX=0 ");
                        }
                    }
                    if (!string.IsNullOrEmpty(paramInfo.status))
                    {
                        sb.Append(" AND STATUS=:STATUS ");
                    }
                    if (!string.IsNullOrEmpty(paramInfo.tableNo))
                    {
                        sb.Append(" AND TABLEID=:TABLEID ");
                    }
                    if (!string.IsNullOrEmpty(paramInfo.ddly))
                    {
                        sb.Append(" AND DDLY=:DDLY ");
                    }
                    if (!string.IsNullOrEmpty(paramInfo.ddlx) && CommonService.Utils.Common.CommonUtils.CheckVersionBig("1.34"))
                    {
                        sb.Append(" AND JYLX=:JYLX ");
                    }
                    if (!string.IsNullOrEmpty(paramInfo.smgHyid))
                    {
                        sb.Append(" AND SMG_HYID=:SMG_HYID ");
                    }
                    if (!string.IsNullOrEmpty(paramInfo.beginTime))
                    {
                        sb.Append(" AND (JSSJ >=:KSSJ or (STATUS<>1 AND KSSJ >=:KSSJ)) ");
                    }
                    if (!string.IsNullOrEmpty(paramInfo.endTime))
                    {
                        sb.Append(" AND (JSSJ <=:JSSJ or (STATUS<>1 AND KSSJ <=:JSSJ))");
                    }
                    if (!string.IsNullOrEmpty(paramInfo.sktno))
                    {
                        sb.Append(" AND SKTNO=:SKTNO ");
                    }
                    if (!string.IsNullOrEmpty(paramInfo.jlbh))
                    {
                        sb.Append(" AND JLBH =:JLBH ");
                    }
                    if (!string.IsNullOrEmpty(paramInfo.orderNo))
                    {
                        sb.Append(" AND ORDERNO=:ORDERNO ");
                    }
                    if (paramInfo.orderFunction >= 0)
                    {
                        sb.Append(" AND A.DDGN=:DDGN ");
                    }
                }

                // The ORDER BY follows the last half, so it sorts the whole union. Status "1"
                // sorts by end time and everything else by order number, both descending.
                if (!string.IsNullOrEmpty(paramInfo.status) && paramInfo.status == "1")
                {
                    sb.Append(" order by JSSJ desc");
                }
                else
                {
                    sb.Append(" order by ORDERNO desc");
                }

                sql = sb.ToString();
                // Paging is applied only when no order number is given. A lookup by order number
                // returns every matching row, current and history alike.
                if (string.IsNullOrEmpty(paramInfo.orderNo))
                {
                    sql = CommonService.Utils.Db.DbUtils.GetToRN(sb.ToString(), pageNo, pageSize, "");
                }

                // These defaults are written after the SQL text is built, so they add no time
                // condition. They exist so that DateTime.Parse below always has a value for KSSJ
                // and JSSJ.
                if (string.IsNullOrEmpty(paramInfo.endTime))
                {
                    paramInfo.endTime = DateTime.Now.ToString();
                }
                if (string.IsNullOrEmpty(paramInfo.beginTime))
                {
                    paramInfo.beginTime = DateTime.Now.ToString();
                }

                // One anonymous object supplies every named placeholder, whether or not its clause
                // was appended. Names such as SJHM and ZJHM both carry queryKeyword, because only
                // one of them appears in the SQL for a given queryType.
                param = new
                {
                    FDBH = paramInfo.storeCode,
                    KSSJ = DateTime.Parse(paramInfo.beginTime),
                    JSSJ = DateTime.Parse(paramInfo.endTime),
                    STATUS = paramInfo.status,
                    SMG_HYID = paramInfo.smgHyid,
                    DDLY = paramInfo.ddly,
                    DDGN = paramInfo.orderFunction,
                    SKTNO = paramInfo.sktno,
                    JLBH = paramInfo.jlbh,
                    ORDERNO = paramInfo.orderNo,
                    SJHM = paramInfo.queryKeyword,
                    ZJHM = paramInfo.queryKeyword,
                    TABLEID = paramInfo.tableNo,
                    SHOPID = paramInfo.shopid,
                    PHONE = paramInfo.mobileNumber,
                    SKY = paramInfo.operatorCode,
                    JYLX = paramInfo.ddlx
                };

                dt = CommonService.Utils.Db.DbHelper.SelectAll(sql, param);
                // A null or empty table is reported as "not found" with E2001, and the method
                // returns null rather than an empty list.
                if (dt != null && dt.Rows.Count > 0)
                {
                    result = new List<TicketInfo>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow row = dt.Rows[i];
                        // Each row is mapped field by field through the DbUtils converters. FDBH
                        // is read as an int and then turned back into a string for StoreCode.
                        TicketInfo ticket = new TicketInfo()
                        {
                            OrderNo = CommonService.Utils.Db.DbUtils.GetString(row["ORDERNO"]),
                            StoreCode = CommonService.Utils.Db.DbUtils.GetInt(row["FDBH"]).ToString(),
                            VellavanNo = CommonService.Utils.Db.DbUtils.GetString(row["SKTNO"]),
                            Jlbh = CommonService.Utils.Db.DbUtils.GetInt64(row["JLBH"]),
                            KSSJ = CommonService.Utils.Db.DbUtils.GetDateTime(row["KSSJ"]),
                            JSSJ = CommonService.Utils.Db.DbUtils.GetDateTime(row["JSSJ"]),
                            QXSJ = CommonService.Utils.Db.DbUtils.GetDateTime(row["QXSJ"]),
                            Ddly = CommonService.Utils.Db.DbUtils.GetInt(row["DDLY"]),
                            Jylx = CommonService.Utils.Db.DbUtils.GetInt(row["JYLX"]),
                            OrderFunction = CommonService.Utils.Db.DbUtils.GetInt(row["DDGN"]),
                            SaleMoney = CommonService.Utils.Db.DbUtils.GetMoney(row["XSJE"]),
                            Status = CommonService.Utils.Db.DbUtils.GetInt(row["STATUS"]),
                            Jyjf = CommonService.Utils.Db.DbUtils.GetDouble(row["JYJF"]),
                            OldOrderNo = CommonService.Utils.Db.DbUtils.GetString(row["OLDORDERNO"]),
                            Oldjzrq = CommonService.Utils.Db.DbUtils.GetString(row["JZRQ"]),
                            Skyid = CommonService.Utils.Db.DbUtils.GetInt(row["SKY"]),
                            SMG_hyid = CommonService.Utils.Db.DbUtils.GetInt(row["SMG_HYID"]),
                            Phone = CommonService.Utils.Db.DbUtils.GetString(row["PHONE"]),
                            ChangeMoney = CommonService.Utils.Db.DbUtils.GetMoney(row["ZLJE"]),
                            TotalDiscount = CommonService.Utils.Db.DbUtils.GetMoney(row["ZKJE"]),
                            Flag = CommonService.Utils.Db.DbUtils.GetInt(row["FLAG"])
                        };

                        if (CommonService.Utils.Common.CommonUtils.CheckVersionBig("1.04"))
                        {
                            ticket.DJDstatus = CommonService.Utils.Db.DbUtils.GetInt(row["DJDSTATUS"]);
                        }
                        // TableId and MealsCount are read only when the till allows them and both
                        // columns really came back in the result.
                        if (vellavan != null && vellavan.permit_cy == 0 && dt.Columns.Contains("TABLEID") && dt.Columns.Contains("DINNERS"))
                        {
                            ticket.TableId = CommonService.Utils.Db.DbUtils.GetInt(row["TABLEID"]);
                            ticket.MealsCount = CommonService.Utils.Db.DbUtils.GetInt(row["DINNERS"]);
                        }

                        // Passenger lookup needs a till. When none was given as a filter, the till
                        // of the first row is looked up and stays in vellavan, so every later row
                        // reuses it.
                        if (other)
                        {
                            if (vellavan == null)
                            {
                                BaseService.Common.VELLAVANProc.GetVELLAVANInfo(ticket.VellavanNo, ticket.StoreCode, out vellavan, out msgInfo, 0);
                            }
                            // If no till can be found, the row is skipped and never added to the
                            // result, so the list can be shorter than the page.
                            if (vellavan == null)
                            {
                                continue;
                            }
                            //免税款台查询旅客信息
                            if (vellavan.permit_freetax == 1)
                            {
                                // ticket.Flag (0 for current, 1 for history) is passed on so the
                                // certificate lookup reads from the same table set the order came
                                // from.
                                ticket.PassengerInfo = TaxOrderDB.GetOrderCertificateInfo(int.Parse(ticket.StoreCode), ticket.OrderNo, out msgInfo, ticket.Flag);
                                // For a Jylx 1 order that has an OldOrderNo and no certificate of
                                // its own, the passenger data is taken from the original order
                                // instead.
                                if (ticket.Jylx == 1 && !string.IsNullOrEmpty(ticket.OldOrderNo) && ticket.PassengerInfo == null)
                                {
                                    ticket.PassengerInfo = TaxOrderDB.GetOrderCertificateInfo(int.Parse(ticket.StoreCode), ticket.OldOrderNo, out msgInfo, ticket.Flag);
                                }
                                GetOrderFREETAXInfo(ticket, out msgInfo, ticket.Flag);
                            }
                        }
                        result.Add(ticket);
                    }
                }
                else
                {
                    // On an empty result msgInfo carries the "not found" text, and the caller gets
                    // null.
                    msgInfo = ErrorMsg.E2001("订单列表查询", "订单列表没有查到!", "");
                    return result;
                }
            }
            catch (Exception ex)
            {
                // An exception returns whatever result held at that moment. That is null if it
                // came before the rows were read, or a partly filled list if it came while mapping
                // rows.
                LogHelper.Error("订单列表查找异常！", ex);
                msgInfo = ErrorMsg.E2001("订单列表查找异常", "订单列表查找异常!", "");
                return result;
            }
            return result;
        }

        #region 基础订单接口 只查询订单基础信息，不关联其他表
        /// <summary>
        /// 查询订单基础信息接口_only，only表示只查询订单本身区分于其他查询订单接口
        /// </summary>
        /// <param name="storeId">门店ID</param>
        /// <param name="orderNo">订单号</param>
        /// <param name="ddly">订单来源</param>
        /// <param name="msgInfo">返回MsgInfo错误信息</param>
        /// <param name="status">交易状态-可空（为空默认查询所有状态）0:未付款 1:已付款 9:已完成</param>
        /// <param name="flag">查询订单方式0：当前 1：历史后流水</param>
        /// <returns></returns>
        public static TicketInfo GetOrderInfoAllBase(int storeId, string orderNo, string ddly, out MsgInfo msgInfo, string status = "",
            int flag = -1)
        {
            // Loads the header and then goods, payments, sales staff, cashier and member. A null
            // return means the header was not found, and msgInfo then holds the value from
            // GetOrderInfo. After success msgInfo holds whatever the last detail call that sets it
            // reported.
            TicketInfo result = null;
            msgInfo = null;

            try
            {
                //首先查着单头
                result = GetOrderInfo(storeId, orderNo, out msgInfo, status, ddly, flag);
                // The header must exist before any detail is queried. The payment lookup also uses
                // the header's VellavanNo.
                if (result == null)
                {
                    return result;
                }

                //查货项信息
                result.GoodsList = GetOrderGoodsList(storeId, orderNo, out msgInfo, flag);
                //查付款列表
                result.PayList = GetOrderPayList(storeId, orderNo, result.VellavanNo, out msgInfo, flag);
                //查导购员列表
                result.SalerInfoList = GetOrderSalerList(storeId, orderNo, out msgInfo, flag);
                //查营业员信息
                result.SKYInfo = GetOrderSKY(storeId, orderNo, out msgInfo, flag);
                //查会员信息
                result.Vip = GetOrderMember(storeId, orderNo, flag);
            }
            catch (Exception ex)
            {
                // When a detail query throws, the header with the details loaded so far is still
                // returned, with msgInfo carrying the exception text.
                LogHelper.Error("订单" + orderNo + "订单查找异常！", ex);
                msgInfo = ErrorMsg.E2001("订单查询异常", ex.Message ?? "", "");
                return result;
            }
            return result;
        }

        /// <summary>
        /// 查询订单基础信息接口，用于机场离岛优化流程
        /// 查询基础：货品信息、导购员列表信息
        /// </summary>
        /// <param name="storeId">门店ID</param>
        /// <param name="orderNo">订单号</param>
        /// <param name="ddly">订单来源</param>
        /// <param name="msgInfo">返回MsgInfo错误信息</param>
        /// <param name="status">交易状态-可空（为空默认查询所有状态）0:未付款 1:已付款 9:已完成</param>
        /// <param name="flag">查询订单方式0：当前 1：历史后流水</param>
        /// <returns></returns>
        public static TicketInfo GetOrderInfoBase(int storeId, string orderNo, string ddly, out MsgInfo msgInfo, string status = "",
            int flag = -1)
        {
            // A lighter version of the loader above that attaches only the goods list and the
            // sales staff list to the header, and leaves payments, cashier and member unset.
            TicketInfo result = null;
            msgInfo = null;

            try
            {
                //首先查着单头
                result = GetOrderInfo(storeId, orderNo, out msgInfo, status, ddly, flag);
                // A missing header ends the call with null before any detail query runs.
                if (result == null)
                {
                    return result;
                }

                //查货项信息
                result.GoodsList = GetOrderGoodsList(storeId, orderNo, out msgInfo, flag);

                //查导购员列表
                result.SalerInfoList = GetOrderSalerList(storeId, orderNo, out msgInfo, flag);
            }
            catch (Exception ex)
            {
                // As above, a throwing detail query still returns the partly filled header with
                // the exception message in msgInfo.
                LogHelper.Error("订单" + orderNo + "订单查找异常！", ex);
                msgInfo = ErrorMsg.E2001("订单查询异常", ex.Message ?? "", "");
                return result;
            }
            return result;
        }
        #endregion

        /// <summary>
        /// 查询订单信息所有信息
        /// </summary>
        /// <param name="storeId">门店ID</param>
        /// <param name="orderNo">订单号</param>
        /// <param name="ddly">订单来源</param>
        /// <param name="msgInfo">返回MsgInfo错误信息</param>
        /// <param name="status">交易状态-可空（为空默认查询所有状态）0:未付款 1:已付款 9:已完成</param>
        /// <param name="flag">查询订单方式0：当前 1：历史后流水</param>
        /// <param name="checkPlatformOrderStatus">为了兼容购物券订单是否已提货-如果为false则直接返回已提货判断结果</param>
        /// <returns></returns>
        public static TicketInfo GetOrderInfoAll(int storeId, string orderNo, string ddly, out MsgInfo msgInfo, string status = ""
            , int flag = 0, bool notQueryDetail = false, bool checkPlatformOrderStatus = false, int shopType = -1)
        {
            // Loads the header, then checks shopType: 1 demands a duty-free order and 2 a
            // non-duty-free one, while other values skip the check. notQueryDetail skips every
            // detail list, but passenger data is still attached to duty-free orders.
            // checkPlatformOrderStatus enables the pick-up status query for duty-free sale orders.
            TicketInfo result = null;
            msgInfo = null;

            try
            {
                //查单头
                result = GetOrderInfo(storeId, orderNo, out msgInfo, status, ddly, flag);
                if (result == null)
                {
                    return result;
                }

                // A mismatch returns null with an explanatory msgInfo. Example: shopType 2 with
                // FreeTax_BJ 1 is rejected. shopType 1 with FreeTax_BJ 0 is rejected as well.
                if (shopType == 1 || shopType == 2)
                {
                    if (shopType == 1 && result.FreeTax_BJ != 1)
                    {
                        msgInfo = ErrorMsg.E2001("此订单不是免税款台订单");
                        return null;
                    }

                    if (shopType == 2 && result.FreeTax_BJ == 1)
                    {
                        msgInfo = ErrorMsg.E2001("此订单不是有税款台订单");
                        return null;
                    }

                }

                // The platform is asked only for duty-free orders with Jylx 0 when the caller
                // requests the check.
                if (result.FreeTax_BJ == 1 & checkPlatformOrderStatus && result.Jylx == 0)  //非查单结单,查提货状态
                {
                    // The request carries this order number as a pick-up number and the single
                    // status 50.
                    PlatformService.Data.PlatformOrderData.OrderPassenderStatusQueryReq oReq = new PlatformService.Data.PlatformOrderData.OrderPassenderStatusQueryReq();
                    oReq.pickupnoList.Add(result.OrderNo);
                    oReq.status.Add(50);

                    PlatformService.Data.PlatformOrderData.OrderPassenderStatusQueryRes oRes = null;
                    string error = null;

                    oRes = PlatformService.Proc.PlatformProc.OrderPassengerStatusQuery(oReq, out error);

                    // A null response leaves both PickUpStatus and ReturnTax unchanged. A count
                    // above zero sets PickUpStatus, and a count of zero sets ReturnTax instead.
                    if (oRes != null)
                    {
                        if (oRes.totalNum > 0)
                        {
                            //还未提货
                            result.PickUpStatus = true;  //官网预约订单还未提货
                        }
                        else
                        {
                            //已提货优先顺序高于返利单,已经提货不用判断是否返利单
                            //返利单状态
                            result.ReturnTax = true;
                        }
                    }

                }

                if (!notQueryDetail)
                {

                    //查营业员信息
                    result.SKYInfo = GetOrderSKY(storeId, orderNo, out msgInfo, flag);
                    //查货项信息
                    result.GoodsList = GetOrderGoodsList(storeId, orderNo, out msgInfo, flag, 1, false, result.SKYInfo.ShopID);
                    //查付款列表
                    result.PayList = GetOrderPayList(storeId, orderNo, result.VellavanNo, out msgInfo, flag);

                    // The project code fetched here chooses two of the optional payment steps
                    // below. It is compared against the names of ProjectCode values 8 and 16.
                    string projectCode = BaseService.Common.VELLAVANProc.GetProjectCode("", "105");

                    //优惠支付明细
                    if (result.PayList != null && (CommonService.Utils.Common.CommonUtils.CheckVersionBig("1.30") ||
                        !string.IsNullOrEmpty(projectCode) && projectCode.Equals(((CommonService.PubData.ProjectCode)8).ToString())))
                    {
                        List<OrderPayitem> orderPayList = new List<OrderPayitem>();
                        OrderPaymentProc.GetOrderPayment_DJD(orderNo, ref orderPayList, out msgInfo, flag);
                        // Each DJD payment detail is added to every pay item whose PayCode, as a
                        // string, equals its pay_code. An item with no match keeps its PayInfoList
                        // unchanged.
                        foreach (TicketPayItem pay_item in result.PayList)
                        {
                            foreach (OrderPayitem pay_item_temp in orderPayList)
                            {
                                if (pay_item.PayCode.ToString() == pay_item_temp.pay_code)
                                {
                                    pay_item.PayInfoList.Add(pay_item_temp);
                                }
                            }
                        }
                    }

                    //优惠支付明细
                    if (result.PayList != null && CommonService.Utils.Common.CommonUtils.CheckVersionBig("1.33"))
                    {
                        // When the version check passes, this step fills PayAmount_kt on every pay
                        // item, whether or not the step above also ran.
                        List<OrderPayitem> orderPayList = new List<OrderPayitem>();
                        OrderPaymentProc.GetOrderPayment_YTJL(result.OrderNo, ref orderPayList, out msgInfo, flag);
                        bool finded = false;
                        foreach (TicketPayItem pay_item in result.PayList)
                        {
                            finded = false;
                            foreach (OrderPayitem pay_item_temp in orderPayList)
                            {
                                if (pay_item.PayCode.ToString() == pay_item_temp.pay_code)
                                {
                                    finded = true;
                                    // Example: PayAmount 1000 with a matching pay_amount of "200"
                                    // gives PayAmount_kt 800. If several entries share the code,
                                    // the last one wins.
                                    pay_item.PayAmount_kt = pay_item.PayAmount - int.Parse(pay_item_temp.pay_amount);//目前支付方式可退金额
                                }
                            }
                            // With no matching entry, the whole PayAmount counts as PayAmount_kt.
                            if (!finded)
                            { //不存在相同支付方式的优惠，就是用其原值
                                pay_item.PayAmount_kt = pay_item.PayAmount;
                            }
                        }
                    }

                    //204版本投资公司定金支付方式
                    if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(((CommonService.PubData.ProjectCode)16).ToString()))
                    {
                        // The DJD payment list is loaded only when the project code matches the
                        // name of ProjectCode value 16.
                        result.DjdPayInfoList = GetOrderDJDPayList(storeId, orderNo, out msgInfo, flag);
                    }

                    //查导购员列表
                    result.SalerInfoList = GetOrderSalerList(storeId, orderNo, out msgInfo, flag);
                    //查会员信息
                    result.Vip = GetOrderMember(storeId, orderNo, flag);

                    result.OfferCouponList = GetOrderOfferCouponList(storeId, orderNo, result.VellavanNo, out msgInfo, flag);
                    result.WaitOfferCouponList = GetOrderWaitOfferCouponList(storeId, orderNo, out msgInfo, flag);
                    result.LottosList = GetOrderLottosList(storeId, orderNo, out msgInfo, flag);
                    // Delivery details are fetched only for DeliveryType 0, 1 or 2. Other types
                    // leave DeliveryInfo as the header set it, while DeliveryList below is always
                    // queried.
                    if (result.DeliveryType == 2 ||
                       result.DeliveryType == 0 ||
                       result.DeliveryType == 1)
                    {
                        result.DeliveryInfo = GetOrderDelivery(storeId, orderNo, out msgInfo, flag);
                    }

                    // GoodsPamentDataList is queried with flag -1 and the store code parsed from
                    // the header rather than storeId, so its table choice does not follow the
                    // caller's flag.
                    result.DeliveryList = GetDELIVERYList(storeId, orderNo, out msgInfo, flag);
                    //查询高端商品信息
                    result.GoodsPamentDataList = GetGoodsPamentDataList(int.Parse(result.StoreCode), result.OrderNo, out msgInfo, -1);
                }

                // Passenger certificate data is attached to every duty-free order, including when
                // notQueryDetail skipped the other lists.
                if (result.FreeTax_BJ == 1)
                {
                    result.PassengerInfo = TaxOrderDB.GetOrderCertificateInfo(storeId, orderNo, out msgInfo, flag);

                }
            }
            catch (Exception ex)
            {
                // As in the other loaders, an exception returns the partly built order with the
                // exception message in msgInfo.
                LogHelper.Error("订单" + orderNo + "订单查找异常！", ex);
                msgInfo = ErrorMsg.E2001("订单查询异常", ex.Message ?? "", "");
                return result;
            }
            return result;
        }

        /// <summary>
        /// 能传什么填什么，不传表示以上传为主
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="orderNo"></param>
        /// <param name="ticketInfo"></param>
        /// <param name="msgInfo"></param>
        public static void GetOrderInfoAll_New(int storeId, string orderNo, ref TicketInfo ticketInfo, out MsgInfo msgInfo)
        {
            // Completes a ticket in place. Only the parts that are null or empty are queried, and
            // all queries use flag 0, the current tables. Through ref, a caller passing null
            // receives a newly loaded ticket, or still null if the header is missing.
            msgInfo = null;

            try
            {

                if (ticketInfo == null)
                {
                    // The header is loaded with empty status and source filters, so any status or
                    // source matches.
                    ticketInfo = GetOrderInfo(storeId, orderNo, out msgInfo, "", "", 0);
                }

                // Without a header nothing else is loaded, and msgInfo keeps GetOrderInfo's value.
                if (ticketInfo == null)
                {
                    return;
                }

                //查货项信息
                if (ticketInfo.GoodsList == null || ticketInfo.GoodsList.Count <= 0)
                {
                    // Goods are reloaded only when the list is null or has no items. The parts
                    // below follow the same rule with their own emptiness tests: PersonId <= 0 for
                    // the cashier, cardId <= 0 for the member, and an empty recvMphone for
                    // delivery.
                    ticketInfo.GoodsList = GetOrderGoodsList(storeId, orderNo, out msgInfo, 0);
                }
                //查付款列表
                if (ticketInfo.PayList == null || ticketInfo.PayList.Count <= 0) ticketInfo.PayList = GetOrderPayList(storeId, orderNo, ticketInfo.VellavanNo, out msgInfo, 0);
                //查导购员列表
                if (ticketInfo.SalerInfoList == null || ticketInfo.SalerInfoList.Count <= 0) ticketInfo.SalerInfoList = GetOrderSalerList(storeId, orderNo, out msgInfo, 0);
                //查营业员信息
                if (ticketInfo.SKYInfo == null || ticketInfo.SKYInfo.PersonId <= 0) ticketInfo.SKYInfo = GetOrderSKY(storeId, orderNo, out msgInfo, 0);
                //查会员信息
                if (ticketInfo.Vip == null || ticketInfo.Vip.cardId <= 0) ticketInfo.Vip = GetOrderMember(storeId, orderNo, 0);
                //查优惠卷信息
                if (ticketInfo.OfferCouponList == null || ticketInfo.OfferCouponList.Count <= 0) ticketInfo.OfferCouponList = GetOrderOfferCouponList(storeId, orderNo, ticketInfo.VellavanNo, out msgInfo, 0);
                //查优惠卷信息
                if (ticketInfo.WaitOfferCouponList == null || ticketInfo.WaitOfferCouponList.Count <= 0) ticketInfo.WaitOfferCouponList = GetOrderWaitOfferCouponList(storeId, orderNo, out msgInfo, 0);
                //中奖信息
                if (ticketInfo.LottosList == null || ticketInfo.LottosList.Count <= 0) ticketInfo.LottosList = GetOrderLottosList(storeId, orderNo, out msgInfo, 0);
                //查送货信息
                if (ticketInfo.DeliveryInfo == null || string.IsNullOrEmpty(ticketInfo.DeliveryInfo.recvMphone))
                {
                    // Even when delivery info is missing, it is fetched only for DeliveryType 0, 1
                    // or 2.
                    if (ticketInfo.DeliveryType == 2 ||
                        ticketInfo.DeliveryType == 0 ||
                        ticketInfo.DeliveryType == 1)
                    {
                        ticketInfo.DeliveryInfo = GetOrderDelivery(storeId, orderNo, out msgInfo, 0);
                    }
                }
                // Passenger data is filled for duty-free tickets only when none is attached yet.
                if (ticketInfo.FreeTax_BJ == 1 && ticketInfo.PassengerInfo == null)
                {
                    ticketInfo.PassengerInfo = TaxOrderDB.GetOrderCertificateInfo(storeId, orderNo, out msgInfo, 0);
                }

            }
            catch (Exception ex)
            {
                // On an exception the ticket keeps whatever parts were filled before it, and
                // msgInfo carries the exception text.
                LogHelper.Error("订单" + orderNo + "订单查找异常！", ex);
                msgInfo = ErrorMsg.E2001("订单查询异常", ex.Message ?? "", "");
                return;
            }
        }


    }




}
