/*
 * Static order and tax lookups: each method builds a SQL string, runs it through
 * DbHelper.SelectAll and maps only the first returned row. Several order lookups search POS_ORDER
 * first and fall back to the same query against SKTPOS_ORDER when nothing matches there. The
 * source table is carried as 0 or 1: GetPostCXOrderInfo stores it in TicketInfo.Flag and
 * GetOrderFlag returns it, and GetOrderFREETAXInfo takes that value to choose between
 * POS_ORDER_FREETAX and SKTPOS_ORDER_FREETAX. Problems are reported through an out MsgInfo from
 * ErrorMsg, which stays null on success, except in GetOrderFREETAXInfo and GetOrderFlag, which
 * report only through their bool result. The methods share no state.
 */
using System;
using System.Linq;
using System.Text;
using OrderService.Data;
using System.Data;
using CommonService.Utils.Db;
using CommonService;
using CommonService.PubData;
using System.Media;
using System.Net.Sockets;
using System.Windows.Forms;
using CommonService.Utils.Common;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using TicketInfo = OrderService.Data.TicketInfo;

namespace OrderService.Order
{
    public partial class OrderDB
    {
        /// <summary>
        /// Finds one order that still has a POS_DDHL_CX row with BJ = 0 and builds a TicketInfo
        /// from it. POS_ORDER is searched first, with FSCS below 5. SKTPOS_ORDER is searched, with
        /// FSCS below 3, only when that search finds nothing. Returns null with msgInfo still null
        /// when neither table matches. Returns null with msgInfo set when a query throws, because a
        /// match from the first query returns before any later step can fail.
        /// </summary>
        public static TicketInfo GetPostCXOrderInfo(out MsgInfo msgInfo)
        {
            TicketInfo ticketInfo = null;
            msgInfo = null;
            StringBuilder sql = new StringBuilder();
            object parameters = new object();
            try
            {
                sql.Length = 0;
                sql.Append(
                    "select A.SKTNO_OLD,A.JLBH_OLD,A.ORDERNO,A.SKTNO,A.JLBH,A.FDBH,A.JYLX,A.DDLY,A.DDGN,A.KSSJ,A.JSSJ,A.TJSJ,A.QXSJ,A.SKY,A.XSJE,A.STATUS,A.JYJF,A.OLDORDERNO,A.XFJLID,A.SMG_HYID,A.PHONE,A.ZLJE,A.JZRQ");
                sql.Append(" from POS_ORDER A,POS_DDHL_CX B WHERE ");
                sql.Append(" B.BJ=0 AND ");
                sql.Append(" A.ORDERNO =B.ORDERNO ");
                sql.Append(" AND B.FSCS<5 ");

                // Only row 0 is mapped, so this ordering decides which order is returned when
                // several qualify; e.g. rows with FSCS 3 and FSCS 1 yield the order whose FSCS is
                // 1.
                sql.Append(" order by B.FSCS");
                parameters = new
                {
                };

                // The parameter objects are empty because these queries contain no bind
                // placeholders.
                DataTable dataTable = DbHelper.SelectAll(sql.ToString(), parameters);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    ticketInfo = new TicketInfo
                    {
                        OldVellavanNo = DbUtils.GetString(dataTable.Rows[0]["SKTNO_OLD"]),
                        OldJlbh = DbUtils.GetInt64(dataTable.Rows[0]["JLBH_OLD"]),
                        OrderNo = DbUtils.GetString(dataTable.Rows[0]["ORDERNO"]),
                        StoreCode = DbUtils.GetInt(dataTable.Rows[0]["FDBH"]).ToString(),
                        VellavanNo = DbUtils.GetString(dataTable.Rows[0]["SKTNO"]),
                        Jlbh = DbUtils.GetInt64(dataTable.Rows[0]["JLBH"]),
                        KSSJ = DbUtils.GetDateTime(dataTable.Rows[0]["KSSJ"]),
                        JSSJ = DbUtils.GetDateTime(dataTable.Rows[0]["JSSJ"]),
                        TJSJ = DbUtils.GetDateTime(dataTable.Rows[0]["TJSJ"]),
                        QXSJ = DbUtils.GetDateTime(dataTable.Rows[0]["QXSJ"]),
                        Ddly = DbUtils.GetInt(dataTable.Rows[0]["DDLY"]),
                        Jylx = DbUtils.GetInt(dataTable.Rows[0]["JYLX"]),
                        OrderFunction = DbUtils.GetInt(dataTable.Rows[0]["DDGN"]),
                        SaleMoney = DbUtils.GetMoney(dataTable.Rows[0]["XSJE"]),
                        Status = DbUtils.GetInt(dataTable.Rows[0]["STATUS"]),
                        Jyjf = DbUtils.GetDouble(dataTable.Rows[0]["JYJF"]),
                        OldOrderNo = DbUtils.GetString(dataTable.Rows[0]["OLDORDERNO"]),
                        Oldjzrq = DbUtils.GetString(dataTable.Rows[0]["JZRQ"]),
                        Skyid = DbUtils.GetInt(dataTable.Rows[0]["SKY"]),
                        SMG_hyid = DbUtils.GetInt(dataTable.Rows[0]["SMG_HYID"]),
                        CrmServiceBillId = DbUtils.GetInt(dataTable.Rows[0]["XFJLID"]),
                        Phone = DbUtils.GetString(dataTable.Rows[0]["PHONE"]),
                        ChangeMoney = DbUtils.GetMoney(dataTable.Rows[0]["ZLJE"]),
                        Flag = 0
                    };
                }

                // An order found in POS_ORDER always wins; the SKTPOS_ORDER query below runs only
                // when ticketInfo is still null.
                if (ticketInfo != null)
                {
                    return ticketInfo;
                }

                // Clearing the builder is required, otherwise the SKTPOS_ORDER query would be
                // appended to the POS_ORDER text already in sql.
                sql.Length = 0;
                sql.Append("select A.ORDERNO,A.SKTNO,A.JLBH,A.FDBH,A.JYLX,A.DDLY,A.DDGN,A.KSSJ,A.JSSJ,A.TJSJ,A.QXSJ,A.SKY,A.XSJE,A.STATUS,A.JYJF,A.OLDORDERNO,A.XFJLID,A.SMG_HYID,A.PHONE,A.ZLJE,A.JZRQ");
                sql.Append(" from SKTPOS_ORDER A,POS_DDHL_CX B  WHERE ");
                sql.Append(" B.BJ=0 AND ");
                sql.Append(" A.ORDERNO =B.ORDERNO ");
                // This query has no ORDER BY, so when several rows qualify, row 0 is whichever one
                // the database returns first.
                sql.Append(" AND B.FSCS<3 ");

                parameters = new
                {
                };

                dataTable = DbHelper.SelectAll(sql.ToString(), parameters);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    // Flag = 1 marks a row taken from SKTPOS_ORDER and Flag = 0 a row from
                    // POS_ORDER. The SKTNO_OLD and JLBH_OLD columns are not selected here, so
                    // OldVellavanNo and OldJlbh keep their defaults.
                    ticketInfo = new TicketInfo
                    {
                        OrderNo = DbUtils.GetString(dataTable.Rows[0]["ORDERNO"]),
                        StoreCode = DbUtils.GetInt(dataTable.Rows[0]["FDBH"]).ToString(),
                        VellavanNo = DbUtils.GetString(dataTable.Rows[0]["SKTNO"]),
                        Jlbh = DbUtils.GetInt64(dataTable.Rows[0]["JLBH"]),
                        KSSJ = DbUtils.GetDateTime(dataTable.Rows[0]["KSSJ"]),
                        JSSJ = DbUtils.GetDateTime(dataTable.Rows[0]["JSSJ"]),
                        TJSJ = DbUtils.GetDateTime(dataTable.Rows[0]["TJSJ"]),
                        QXSJ = DbUtils.GetDateTime(dataTable.Rows[0]["QXSJ"]),
                        Ddly = DbUtils.GetInt(dataTable.Rows[0]["DDLY"]),
                        Jylx = DbUtils.GetInt(dataTable.Rows[0]["JYLX"]),
                        OrderFunction = DbUtils.GetInt(dataTable.Rows[0]["DDGN"]),
                        SaleMoney = DbUtils.GetMoney(dataTable.Rows[0]["XSJE"]),
                        Status = DbUtils.GetInt(dataTable.Rows[0]["STATUS"]),
                        Jyjf = DbUtils.GetDouble(dataTable.Rows[0]["JYJF"]),
                        OldOrderNo = DbUtils.GetString(dataTable.Rows[0]["OLDORDERNO"]),
                        Oldjzrq = DbUtils.GetString(dataTable.Rows[0]["JZRQ"]),
                        Skyid = DbUtils.GetInt(dataTable.Rows[0]["SKY"]),
                        SMG_hyid = DbUtils.GetInt(dataTable.Rows[0]["SMG_HYID"]),
                        CrmServiceBillId = DbUtils.GetInt(dataTable.Rows[0]["XFJLID"]),
                        Phone = DbUtils.GetString(dataTable.Rows[0]["PHONE"]),
                        ChangeMoney = DbUtils.GetMoney(dataTable.Rows[0]["ZLJE"]),
                        Flag = 1
                    };
                }
            }
            catch (Exception ex)
            {
                // Both queries share this handler. ticketInfo is always null here, since a
                // non-null value from the first query has already been returned.
                CommonService.LogHelper.Error("促销订单查找异常！", ex);
                msgInfo = ErrorMsg.E2001("促销订单查找异常", "促销订单查找异常!", "");
                return ticketInfo;
            }

            return ticketInfo;
        }


        /// <summary>
        /// Reports whether POS_CH_NEW has at least one row with BJ = 0 for orderno. A missing row
        /// and a thrown exception both return false. They differ only in the MsgInfo text, and only
        /// the exception is logged.
        /// </summary>
        public static bool CheckCHOrderInfo(string orderno, out MsgInfo msgInfo)
        {
            msgInfo = null;
            StringBuilder sql = new StringBuilder();
            object parameters = new object();
            try
            {
                sql.Length = 0;
                sql.Append(
                    "select * ");
                sql.Append(" from POS_CH_NEW ");
                sql.Append(" WHERE BJ=0 ");
                sql.Append(" AND ORDERNO =:ORDERNO ");
                parameters = new
                {
                    ORDERNO = orderno
                };

                // Only the presence of a row matters; the columns from select * are never read.
                DataTable dataTable = DbHelper.SelectAll(sql.ToString(), parameters);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    return true;
                }
                else
                {
                    msgInfo = ErrorMsg.E2001("订单没有查到", "订单不存在!", "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error("超时订单订单查找异常！", ex);
                msgInfo = ErrorMsg.E2001("超时订单订单查找异常", "超时订单订单查找异常!", "");
                return false;
            }
        }


        /// <summary>
        /// Reads the first row of LIMITCONFIG, which the query does not filter, into a
        /// FreeTaxLimitConfig. gmjexz, sqzxe and kmsje are converted with DbUtils.GetMoney, and the
        /// other columns with DbUtils.GetInt.
        /// </summary>
        public static FreeTaxLimitConfig GetFreeTaxLimitConfig(int storeId, out MsgInfo msgInfo)
        {
            FreeTaxLimitConfig freeTaxLimitConfig = null;
            msgInfo = null;
            StringBuilder sql = new StringBuilder();
            object parameters = new object();
            try
            {
                sql.Length = 0;
                sql.Append(
                    "select gmjexz,age,sqzxe,bsgmcs,wsgmcs,kmsje,gmts  FROM LIMITCONFIG ");

                parameters = new
                {
                };

                DataTable dataTable = DbHelper.SelectAll(sql.ToString(), parameters);
                // If LIMITCONFIG holds several rows, only the first returned row is used.
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    freeTaxLimitConfig = new FreeTaxLimitConfig
                    {
                        gmjexz = DbUtils.GetMoney(dataTable.Rows[0]["gmjexz"]),
                        age = DbUtils.GetInt(dataTable.Rows[0]["age"]),
                        sqzxe = DbUtils.GetMoney(dataTable.Rows[0]["sqzxe"]),
                        bsgmcs = DbUtils.GetInt(dataTable.Rows[0]["bsgmcs"]),
                        wsgmcs = DbUtils.GetInt(dataTable.Rows[0]["wsgmcs"]),
                        kmsje = DbUtils.GetMoney(dataTable.Rows[0]["kmsje"]),
                        gmts= DbUtils.GetInt(dataTable.Rows[0]["gmts"])
                    };
                }
                else
                {
                    // An empty table is reported with E2002 and an exception with E2001. Both
                    // cases return null.
                    msgInfo = ErrorMsg.E2002("GetMSDInfo", "没有查到免税信息", "");
                    return freeTaxLimitConfig;
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error("没有查到免税信息！", ex);
                msgInfo = ErrorMsg.E2001("查找免税信息异常", "没有查到免税信息!", "");
                return freeTaxLimitConfig;
            }

            return freeTaxLimitConfig;
        }

        /// <summary>
        /// Sums TAXAMOUNT for ticketInfo.OrderNo and writes it into ticketInfo.TotalTaxMoney, so
        /// the caller's object is the output and must not be null. flag 1 reads
        /// SKTPOS_ORDER_FREETAX and any other value reads POS_ORDER_FREETAX, matching the 0/1 Flag
        /// set by GetPostCXOrderInfo. msgInfo is never set to anything but null. Failure shows only
        /// as a false return.
        /// </summary>
        public static bool GetOrderFREETAXInfo(TicketInfo ticketInfo, out MsgInfo msgInfo,int flag=0)
        {
            msgInfo = null;
            StringBuilder sql = new StringBuilder();
            object parameters = new object();
            try
            {
                sql.Length = 0;
                // The NVL makes an order with no tax rows sum to 0 rather than null. The
                // expression is passed through DbUtils.GetNvl before it is used.
                sql.Append("select " + DbUtils.GetNvl(" NVL(SUM(TAXAMOUNT), 0)") + " as TAXAMOUNT");
                if (flag == 1)
                {
                    sql.Append(" from SKTPOS_ORDER_FREETAX ");
                }
                else
                {
                    sql.Append(" from POS_ORDER_FREETAX ");
                }
                sql.Append(" where ORDERNO =:ORDERNO");

                parameters = new
                {
                    ORDERNO = ticketInfo.OrderNo
                };

                DataTable dataTable = DbHelper.SelectAll(sql.ToString(), parameters);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    // If no table or no row comes back, TotalTaxMoney keeps its previous value and
                    // the method still returns true.
                    ticketInfo.TotalTaxMoney = DbUtils.GetMoney(dataTable.Rows[0]["TAXAMOUNT"]);
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error("订单" + ticketInfo.OrderNo + "查找税金数据异常！", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks up the MSSPLB row whose MS_SPLB equals goods.Ms_spdl. The return value is 0 on
        /// every path, so the outcome shows only in msgInfo. It is null when a row exists, and it
        /// holds an E2001 message when none exists or the query throws.
        /// </summary>
        public static int GetFREETAXXG(Goods goods, int storeId, string orderNo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            StringBuilder sql = new StringBuilder();
            int iRet = 0;
            object parameters = new object();
            try
            {
                sql.Append("SELECT MS_LBMC,XGSL,XGZL FROM MSSPLB WHERE MS_SPLB=:MS_SPLB");
                parameters = new
                {
                    MS_SPLB = goods.Ms_spdl
                };

                DataTable dataTable = DbHelper.SelectAll(sql.ToString(), parameters);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                }
                else
                {
                    msgInfo = ErrorMsg.E2001("免税商品限购", "商品不存在!", "");
                    return 0;
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error("免税商品限购！", ex);
                msgInfo = ErrorMsg.E2001("免税商品限购", "免税商品限购查找异常!", "");
                return 0;
            }

            return iRet;
        }
        /// <summary>
        /// Returns the MSED of one POS_MSD row as converted by CommonUtils.StringToMoney. With an
        /// empty orderNo, the row is matched directly by zjlx and zjhm. Otherwise, ZJLX and ZJHM
        /// come from the POS_CERTIFICATEINFO row of that order. A missing row and an exception both
        /// return 0 with msgInfo set, so only a null msgInfo marks a stored MSED that converts to
        /// 0.
        /// </summary>
        public static int GetFREETAXInfo(int storeId, string orderNo,out MsgInfo msgInfo,int zjlx=0,string zjhm="")
        {
            msgInfo = null;
            StringBuilder sql = new StringBuilder();
            int iRet = -1;
            object parameters = new object();
            try
            {
                sql.Append("select MSED ");
                if (string.IsNullOrEmpty(orderNo))
                {
                    sql.Append(" from POS_MSD A ");
                    sql.Append(" where A.ZJLX =:ZJLX AND A.ZJHM=:ZJHM ");
                }
                else
                {
                    sql.Append(" from POS_MSD A,POS_CERTIFICATEINFO B ");
                    sql.Append(" where A.ZJLX =B.ZJLX AND A.ZJHM=B.ZJHM AND B.ORDERNO =:ORDERNO ");
                }

                // All three values are passed whichever of the two SQL forms was built above.
                parameters = new
                {
                    ORDERNO = orderNo,
                    ZJLX = zjlx,
                    ZJHM = zjhm
                };

                DataTable dataTable = DbHelper.SelectAll(sql.ToString(), parameters);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    // Only the first row's MSED is used. It is read as a string, and the converted
                    // result is stored in the int iRet.
                    iRet=CommonUtils.StringToMoney(DbUtils.GetString(dataTable.Rows[0]["MSED"]));
                }
                else
                {
                    msgInfo = ErrorMsg.E2001("订单没有查到", "订单不存在!", "");
                    return 0;
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error("订单" + orderNo + "订单查找异常！", ex);
                msgInfo = ErrorMsg.E2001("订单查找异常", "订单查找异常!", "");
                return 0;
            }

            return iRet;
        }
        /// <summary>
        /// Returns a TicketInfo whose only populated field is Ddly, read from the order named by
        /// OLDORDERNO of the given order. Both queries read OLDORDERNO from POS_ORDER, so orderNo
        /// must exist there. The referenced order is looked for in POS_ORDER first and then in
        /// SKTPOS_ORDER. If neither holds it, or a query throws, the result is null with msgInfo
        /// set.
        /// </summary>
        public static TicketInfo GetOrderDDLY(int storeId, string orderNo, out MsgInfo msgInfo)
        {
            TicketInfo ticketInfo = null;
            msgInfo = null;
            StringBuilder sql = new StringBuilder();
            object parameters = new object();
            try
            {
                sql.Append("select DDLY");
                // Example: if order B has OLDORDERNO = A, calling with B returns A's DDLY. If B
                // has no OLDORDERNO, the comparison matches no row.
                sql.Append(" from POS_ORDER where ORDERNO =(select OLDORDERNO FROM POS_ORDER WHERE ORDERNO=:ORDERNO)");

                parameters = new
                {
                    ORDERNO = orderNo
                };

                DataTable dataTable = DbHelper.SelectAll(sql.ToString(), parameters);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    ticketInfo = new TicketInfo
                    {
                        Ddly = DbUtils.GetInt(dataTable.Rows[0]["DDLY"])
                    };
                }
                else
                {
                    // Clear() does what Length = 0 does elsewhere, so the fallback query starts
                    // from an empty builder.
                    sql.Clear();
                    sql.Append("select DDLY");
                    sql.Append(" from SKTPOS_ORDER where ORDERNO =(select OLDORDERNO FROM POS_ORDER WHERE ORDERNO=:ORDERNO)");

                    parameters = new
                    {
                        ORDERNO = orderNo
                    };
                    dataTable = DbHelper.SelectAll(sql.ToString(), parameters);
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        ticketInfo = new TicketInfo
                        {
                            Ddly = DbUtils.GetInt(dataTable.Rows[0]["DDLY"])
                        };
                    }
                    else
                    {
                        msgInfo = ErrorMsg.E2001("订单没有查到", "订单不存在!", "");
                        return ticketInfo;
                    }
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error("订单" + orderNo + "订单查找异常！", ex);
                msgInfo = ErrorMsg.E2001("订单查找异常", "订单查找异常!", "");
                return ticketInfo;
            }

            return ticketInfo;
        }
      

        /// <summary>
        /// Finds the ORDERNO and STATUS of the first order of store storeCode that matches the
        /// optional filters, trying POS_ORDER and then SKTPOS_ORDER. Each non-empty value among
        /// jlbh, sktno and ddly adds one AND condition. E.g. jlbh "12" with the other two empty
        /// gives "where FDBH =:FDBH AND JLBH =:JLBH". With all three empty, any order of the store
        /// can match. Not finding an order is not an error: the result is "" with Status 0 and
        /// msgInfo null.
        /// </summary>
        public static string GetOrderNo(string storeCode, string jlbh, string sktno,string ddly, out int Status, out MsgInfo msgInfo)
        {
            string orderNo = "";
            msgInfo = null;
            Status = 0;
            StringBuilder sql = new StringBuilder();
            object parameters = new object();
            try
            {
                sql.Length = 0;
                 sql.Append("select ORDERNO,STATUS from POS_ORDER"); 
                sql.Append(" where FDBH =:FDBH");
                if (!string.IsNullOrEmpty(jlbh))
                {
                    sql.Append(" AND JLBH =:JLBH");
                }
                if (!string.IsNullOrEmpty(sktno))
                {
                    sql.Append(" AND SKTNO =:SKTNO");
                }
                if (!string.IsNullOrEmpty(ddly))
                {
                    sql.Append(" AND DDLY =:DDLY");
                }
                parameters = new { FDBH = storeCode,JLBH=jlbh,DDLY=ddly,SKTNO=sktno };
                DataTable dataTable = DbHelper.SelectAll(sql.ToString(),parameters);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    orderNo = DbUtils.GetString(dataTable.Rows[0]["ORDERNO"]);
                    Status = DbUtils.GetInt(dataTable.Rows[0]["STATUS"]);
                }
                // The fallback is decided by the ORDERNO value rather than the row count, so a
                // POS_ORDER row whose ORDERNO reads as empty also sends the search on to
                // SKTPOS_ORDER.
                if (string.IsNullOrEmpty(orderNo))
                {
                    sql.Length = 0;
                    sql.Append("select ORDERNO,STATUS from SKTPOS_ORDER"); 
                    sql.Append(" where FDBH =:FDBH");
                    if (!string.IsNullOrEmpty(jlbh))
                    {
                        sql.Append(" AND JLBH =:JLBH");
                    }
                    if (!string.IsNullOrEmpty(sktno))
                    {
                        sql.Append(" AND SKTNO =:SKTNO");
                    }
                    if (!string.IsNullOrEmpty(ddly))
                    {
                        sql.Append(" AND DDLY =:DDLY");
                    }
                    parameters = new { FDBH = storeCode,JLBH=jlbh,DDLY=ddly,SKTNO=sktno };
                    dataTable = DbHelper.SelectAll(sql.ToString(),parameters);
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        orderNo = DbUtils.GetString(dataTable.Rows[0]["ORDERNO"]);
                        Status = DbUtils.GetInt(dataTable.Rows[0]["STATUS"]);
                    }
                }
            }
            catch (Exception)
            {
                // The method still returns normally here, with msgInfo set and orderNo as read
                // before the failure, usually "".
                msgInfo = ErrorMsg.E2001("订单查找异常", "订单查找异常!", "");
            }

            return orderNo;
        }
        /// <summary>
        /// Tells which table holds an order of store storeCode. flag is 0 for POS_ORDER and 1 for
        /// SKTPOS_ORDER. It stays -1, with a false result, when neither table matches or a query
        /// throws. A non-empty orderNo is the only order condition, and jlbh and sktno are then
        /// ignored. Otherwise, each of jlbh and sktno adds a condition when it is non-empty.
        /// </summary>
        public static bool GetOrderFlag(string storeCode, string orderNo, string jlbh, string sktno, string ddly, out int flag)
        {
            flag = -1;
            StringBuilder sql = new StringBuilder();
            object parameters = new object();
            try
            {
                sql.Length = 0;
                // FLAG is a constant in the select list, so the value read below shows which query
                // matched, not a stored column.
                sql.Append("select ORDERNO,0 FLAG from POS_ORDER"); 
                sql.Append(" where FDBH =:FDBH");
                if (!string.IsNullOrEmpty(orderNo))
                {
                    sql.Append(" AND ORDERNO =:ORDERNO");
                }
                else
                {
                    if (!string.IsNullOrEmpty(jlbh))
                    {
                        sql.Append(" AND JLBH =:JLBH");
                    }
                    if (!string.IsNullOrEmpty(sktno))
                    {
                        sql.Append(" AND SKTNO =:SKTNO");
                    }
                }
                parameters = new { FDBH = storeCode,JLBH=jlbh,DDLY=ddly,SKTNO=sktno ,ORDERNO=orderNo};
                DataTable dataTable = DbHelper.SelectAll(sql.ToString(),parameters);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    // When several orders match, every row carries the same constant FLAG, so
                    // taking row 0 loses nothing.
                    flag = DbUtils.GetInt(dataTable.Rows[0]["FLAG"]);
                }
                else
                {
                    // Each miss is logged at Info level, so a true result after this line means
                    // the order was found only in SKTPOS_ORDER.
                    CommonService.LogHelper.Info("GetOrderFlag","POS_ORDER没有查到");
                    sql.Length = 0;
                    sql.Append("select ORDERNO,1 FLAG from SKTPOS_ORDER"); 
                    sql.Append(" where FDBH =:FDBH");
                    if (!string.IsNullOrEmpty(orderNo))
                    {
                        sql.Append(" AND ORDERNO =:ORDERNO");
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(jlbh))
                        {
                            sql.Append(" AND JLBH =:JLBH");
                        }
                        if (!string.IsNullOrEmpty(sktno))
                        {
                            sql.Append(" AND SKTNO =:SKTNO");
                        }
                    }
                    parameters = new { FDBH = storeCode,JLBH=jlbh,DDLY=ddly,SKTNO=sktno ,ORDERNO=orderNo};
                    dataTable = DbHelper.SelectAll(sql.ToString(),parameters);
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        flag = DbUtils.GetInt(dataTable.Rows[0]["FLAG"]);
                    }
                    else
                    {
                        CommonService.LogHelper.Info("GetOrderFlag","SKTPOS_ORDER没有查到");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // flag is still -1 here, since nothing in the try block can throw after a
                // successful assignment to it.
                CommonService.LogHelper.Error("订单flag查找异常!"+orderNo+" jlbh="+jlbh, ex);
                return false;
            }
            return true;
        }
    }
}
