/*
 * Manages restaurant tables (TABLEDEF) and their bookings (TABLE_BOOK). GetTable loads a shop's
 * tables, optionally by status, then calls GetTableReserveList once for the whole shop and
 * attaches each booking to the table with the same id. ReserveTable inserts a booking with STATUS
 * 0, and CancelReserveTable sets it to 4. GetTableReserveList leaves status 4 out and returns only
 * bookings that start after today's midnight. ChangeTableStatus updates one table's status, and
 * each method returns a success flag with details in msgInfo.
 */
using CommonService;
using CommonService.PubData;
using CommonService.Utils;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using DataProvider;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace BaseService.Table
{
    /// <summary>
    /// 餐桌
    /// </summary>
    public class TableProc
    {
        /// <summary>
        /// 取餐桌
        /// </summary>
        /// <param name="shopid"></param>
        /// <param name="tableList"></param>
        /// <param name="msgInfo"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public static bool GetTable(int shopid, out List<TABLE> tableList, out MsgInfo msgInfo, int status = -1)
        {
            msgInfo = null;
            tableList = null;
            bool bl = false;
            try
            {
                StringBuilder strSql = new StringBuilder();
                object parameters = new object();

                strSql.Length = 0;
                strSql.Append("SELECT TABLEID,SHOPID,TABLEMC,TABLESIZE,STATUS from TABLEDEF");
                strSql.Append(" WHERE SHOPID=:SHOPID");
                // status -1 means every status; STATUS is bound in both cases but only referenced
                // when this clause is added.
                if (status != -1)
                {
                    strSql.Append(" AND STATUS=:STATUS");
                }
                parameters = new
                {
                    SHOPID = shopid,
                    STATUS = status
                };

                DataTable dataTable = DbHelper.SelectAll(strSql.ToString(), parameters);

                // If no tables match, tableList stays null and the method returns true without
                // loading bookings.
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    tableList = new List<TABLE>();
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        TABLE tb = new TABLE();

                        tb.id = DbUtils.GetInt(dataTable.Rows[i]["TABLEID"]);
                        tb.shopid = DbUtils.GetInt(dataTable.Rows[i]["SHOPID"]);
                        tb.name = DbUtils.GetString(dataTable.Rows[i]["TABLEMC"]);
                        tb.size = DbUtils.GetInt(dataTable.Rows[i]["TABLESIZE"]);
                        tb.status = DbUtils.GetInt(dataTable.Rows[i]["STATUS"]);

                        tableList.Add(tb);
                    }
                }

                if (tableList != null && tableList.Count > 0)
                {
                    List<TableReserve> tableReserveList = new List<TableReserve>();
                    // Bookings for all tables of the shop come from one query (tableId -1) and are
                    // matched in memory, not fetched per table.
                    bl = GetTableReserveList(shopid, out tableReserveList, out msgInfo, -1);
                    // If reading bookings fails, false is returned with that method's msgInfo
                    // while tableList already holds the tables.
                    if (!bl)
                    {
                        return false;
                    }
                    if (tableReserveList != null)
                    {
                        foreach (TABLE ta in tableList)
                        {
                            foreach (TableReserve tr in tableReserveList)
                            {
                                // Matching compares the table's id with the booking's TABLEID; a
                                // booking whose table was not loaded, for example one filtered out
                                // by status, is dropped.
                                if (ta.id == tr.id)
                                {
                                    ta.tableReserveList.Add(tr);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged in full, but the caller only gets a generic E2001
                // message.
                LogHelper.Error("GetTable", "取餐桌失败", ex);
                msgInfo = ErrorMsg.E2001("GetTable", "取餐桌失败", "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 订台
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="bookNo">本次订台的订台流水号</param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool ReserveTable(P_ReserveTable paramInfo, out string bookNo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            int rel = -1;
            bookNo = "";
            // Only beginTime is checked here; a value DateTime.Parse cannot read throws inside the
            // try and is returned as E1002.
            if (string.IsNullOrEmpty(paramInfo.beginTime))
            {
                msgInfo = ErrorMsg.E2001("预约失败", "预约时间为空！", "");
                return false;
            }
            StringBuilder strSql = new StringBuilder();
            try
            {
                object dataParameters = new object();
                // The booking number joins the shopid/id expression, the current time to the
                // millisecond and five digits from CommonUtils.random_number; it goes back to the
                // caller through bookNo for later cancellation.
                bookNo = (paramInfo.shopid + paramInfo.id) + DateTime.Now.ToString("yyyyMMddHHmmssfff") + CommonUtils.random_number(5);
                strSql.Length = 0;
                strSql.Append(" INSERT INTO TABLE_BOOK(BOOKNO,TABLEID,SHOPID,STARTTIME,BOOKTIME,PHONE,BOOKNAME,STATUS,DINNERS)");
                strSql.Append(" VALUES (:BOOKNO,:TABLEID,:SHOPID,:STARTTIME,:BOOKTIME,:PHONE,:BOOKNAME,:STATUS,:DINNERS)");
                // New bookings start at STATUS 0; BOOKTIME records when the booking was made and
                // STARTTIME when it begins.
                dataParameters = new
                {
                    BOOKNO = bookNo,
                    TABLEID = paramInfo.id,
                    SHOPID = paramInfo.shopid,
                    STARTTIME = DateTime.Parse(paramInfo.beginTime),
                    BOOKTIME = DateTime.Now,
                    PHONE = paramInfo.phone,
                    BOOKNAME = paramInfo.name,
                    DINNERS = paramInfo.mealsCount,
                    STATUS = 0
                };
                rel = DbHelper.InsertOrUpdateSqlWithTran(strSql.ToString(), dataParameters);
                // Success means exactly one inserted row; bookNo keeps its generated value even
                // when false is returned.
                if (rel != 1)
                {
                    msgInfo = ErrorMsg.E2001("ReserveTable", "写预定记录失败！", "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("ReserveTable", "", ex, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 撤销预约
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool CancelReserveTable(P_CancelReserveTable paramInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            int rel = -1;   
            StringBuilder strSql = new StringBuilder();

            try
            {

                object dataParameters = new object();

                // Only BOOKNO is matched, so an already cancelled booking is updated again and
                // still counts as success.
                strSql.Append(" update TABLE_BOOK set STATUS=:STATUS where  BOOKNO=:BOOKNO");

                // STATUS 4 is the value GetTableReserveList filters out, which is what removes a
                // cancelled booking from the lists.
                dataParameters = new
                {
                    BOOKNO = paramInfo.bookNo,
                    STATUS = 4
                };

                rel = DbHelper.InsertOrUpdateSqlWithTran(strSql.ToString(), dataParameters);
                // An unknown bookNo affects no row and produces the failure message.
                if (rel != 1)
                {
                    msgInfo = ErrorMsg.E2001("CancelReserveTable", "CancelReserveTable失败！", "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("CancelReserveTable", "", ex, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 查特定台的预定列表
        /// </summary>
        /// <param name="shopid"></param>
        /// <param name="tableReserveList"></param>
        /// <param name="msgInfo"></param>
        /// <param name="tableId"></param>
        /// <returns></returns>
        public static bool GetTableReserveList(int shopid, out List<TableReserve> tableReserveList, out MsgInfo msgInfo, int tableId = -1)
        {
            tableReserveList = null;
            msgInfo = null;
            try
            {
                StringBuilder strSql = new StringBuilder();
                object parameters = new object();

                strSql.Length = 0;
                strSql.Append(" SELECT BOOKNO,TABLEID,SHOPID,STARTTIME,BOOKTIME,PHONE,BOOKNAME,STATUS,DINNERS");
                strSql.Append(" from TABLE_BOOK");
                strSql.Append(" WHERE SHOPID=:SHOPID  ");

                // tableId -1 queries the whole shop, as GetTable does; TABLEID is bound either
                // way.
                if (tableId != -1)
                {
                    strSql.Append(" AND TABLEID=:TABLEID");
                }

                strSql.Append(" AND STATUS<>:STATUS");

                // The lower bound is today's date written into the SQL as a text literal, so only
                // bookings starting after midnight today are returned; each database type gets its
                // own formatting of that literal through DbUtils.GetToDate.
                if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.Oracle)
                {
                    strSql.Append(" AND STARTTIME> " + DbUtils.GetToDate("to_date('" + DateTime.Today.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                }
                else if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.ACCESS)
                {
                    strSql.Append(" AND STARTTIME>  " + DbUtils.GetToDate("to_date('" + DateTime.Today.ToString("yyyy/MM/dd") + "','yyyyMMdd')"));
                }
                else
                {
                    strSql.Append(" AND STARTTIME> " + DbUtils.GetToDate("to_date('" + DateTime.Today.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                }

                // Results are ordered by when they were booked, not by when they start.
                strSql.Append(" ORDER BY BOOKTIME ASC");
                parameters = new
                {
                    SHOPID = shopid,
                    TABLEID = tableId,
                    STATUS = 4
                };
                // The full SQL text is logged at info level on every call.
                LogHelper.Info("sql=" + strSql.ToString());
                DataTable dataTable = DbHelper.SelectAll(strSql.ToString(), parameters);

                // If there are no bookings, tableReserveList stays null with a true result, which
                // GetTable checks before matching.
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    tableReserveList = new List<TableReserve>();
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        TableReserve tr = new TableReserve();
                        tr.id = DbUtils.GetInt(dataTable.Rows[i]["TABLEID"]);
                        tr.bookNo = DbUtils.GetString(dataTable.Rows[i]["BOOKNO"]);
                        tr.shopid = DbUtils.GetInt(dataTable.Rows[i]["SHOPID"]);
                        // Times are returned as "yyyy-MM-dd HH:mm:ss" strings.
                        tr.beginTime = DbUtils.GetDateTime(dataTable.Rows[i]["STARTTIME"]).ToString("yyyy-MM-dd HH:mm:ss");
                        tr.bookTime = DbUtils.GetDateTime(dataTable.Rows[i]["BOOKTIME"]).ToString("yyyy-MM-dd HH:mm:ss");
                        tr.phone = DbUtils.GetString(dataTable.Rows[i]["PHONE"]);
                        tr.status = DbUtils.GetInt(dataTable.Rows[i]["STATUS"]);
                        tr.name = DbUtils.GetString(dataTable.Rows[i]["BOOKNAME"]);
                        tr.mealsCount = DbUtils.GetInt(dataTable.Rows[i]["DINNERS"]);
                        tableReserveList.Add(tr);
                    }
                }

            }
            catch (Exception ex)
            {
                // As in GetTable, the exception is logged and the caller gets a generic E2001.
                LogHelper.Error("GetTableReserveList", "取预定列表异常", ex);
                msgInfo = ErrorMsg.E2001("GetTableReserveList", "取预定列表异常", "");
                return false;
            }
            return true;
        }


        /// <summary>
        /// 变更餐桌状态
        /// </summary>
        /// <param name="status"></param>
        /// <param name="shopid"></param>
        /// <param name="id"></param>
        /// <param name="msgInfo"></param>
        /// <param name="_dataProvider"></param>
        /// <returns></returns>
        public static bool ChangeTableStatus(int status, int shopid, int id, out MsgInfo msgInfo,IDataProvider _dataProvider = null)
        {
            msgInfo = null;
            int rel = -1;
            StringBuilder strSql = new StringBuilder();

            try
            {

                object dataParameters = new object();

                strSql.Append(" update TABLEDEF set STATUS=:STATUS where SHOPID=:SHOPID AND TABLEID=:TABLEID");

                dataParameters = new
                {
                    STATUS = status,
                    SHOPID = shopid,
                    TABLEID = id
                };
                // With a provider, the update goes through InsertOrUpdateSql on that provider;
                // without one, InsertOrUpdateSqlWithTran is used.
                if(_dataProvider != null)
                {
                    rel = DbHelper.InsertOrUpdateSql(_dataProvider, strSql.ToString(), dataParameters);
                }
                else {
                    rel = DbHelper.InsertOrUpdateSqlWithTran( strSql.ToString(), dataParameters);
                }
                
                // Exactly one row must match SHOPID and TABLEID; a table that does not exist
                // produces the failure message.
                if (rel != 1)
                {
                    msgInfo = ErrorMsg.E2001("ChangeTableStatus", "ChangeTableStatus失败！", "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("ChangeTableStatus", "", ex, "");
                return false;
            }
            return true;
        }
    }
}
