/*
 * Lists the distinct cash-register numbers that have completed sales (STATUS=1) for one store, one
 * page at a time. QuerySaleInfo reads a begin time, an end time and a SKY value from the typed
 * query items and builds SQL over POS_ORDER. When the time window exceeds one day, a UNION over
 * SKTPOS_ORDER is added, with rows tagged FLAG 0 or 1. DbUtils.GetToRN wraps the SQL for paging,
 * and the page's rows are reduced to one R_ResultItem per SKTNO.
 */
using CommonService.PubData;
using CommonService.Utils.Db;
using System.Data;
using System.Text;
using System;
using CommonService;
using System.Collections.Generic;
using System.Linq;

namespace BaseService.Report
{
    public class ReportProc_LANVEZO
    {
        public static bool QuerySaleInfo(P_QuerySaleInfo paramInfo, out R_QuerySaleInfo resultInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            resultInfo = null;
            // At least one query item and a store code are required; both failures use tip 20036.
            if (paramInfo.queryInfos == null || paramInfo.queryInfos.Count <= 0)
            {
                msgInfo = ErrorMsg.E2001("查询销售数据", "条件无效", TipsMsg.GetTipInfo("20036"));
                return false;
            }

            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("查询销售数据", "分店无效", TipsMsg.GetTipInfo("20036"));
                return false;
            }

            try
            {
                // Both bounds default to the current time, so a missing bound counts as now when
                // the span is measured.
                DateTime timeBegin = DateTime.Now;
                DateTime timeEnd = DateTime.Now;
                string queryBeginTime = "";
                string queryEndTime = "";
                string jlbh = "";
                bool isMul = false;
                // Query types: "1" is the begin time, "2" the end time, "3" the value bound to
                // SKY; items with an empty keyword are ignored, and for a repeated type the last
                // keyword wins.
                foreach (QueryItem item in paramInfo.queryInfos)
                {
                    if (!string.IsNullOrEmpty(item.queryKeyword))
                    {
                        if (item.queryType == "1")
                        {
                            queryBeginTime = item.queryKeyword;
                        }
                        if (item.queryType == "2")
                        {
                            queryEndTime = item.queryKeyword;
                        }
                        if (item.queryType == "3")
                        {
                            jlbh = item.queryKeyword;
                        }
                    }
                }
                //防止跨表
                if (!string.IsNullOrEmpty(queryBeginTime) || !string.IsNullOrEmpty(queryEndTime))
                {
                    if (!string.IsNullOrEmpty(queryBeginTime)) { timeBegin = DateTime.Parse(queryBeginTime); }
                    if (!string.IsNullOrEmpty(queryEndTime)) { timeEnd = DateTime.Parse(queryEndTime); }
                    TimeSpan timeSpan = timeEnd - timeBegin;
                    // Example: a begin time three days ago and no end time gives timeEnd = now and
                    // a span of 3 days, so isMul is true; an end time alone gives timeBegin = now
                    // and a negative span, so the second table is not queried.
                    if (timeSpan.TotalDays > 1)
                    {
                        isMul = true;
                    }
                }

                StringBuilder sqlBuid = new StringBuilder();
                object paramObj = new object();
                sqlBuid.Length = 0;
                // The constant FLAG column marks POS_ORDER rows as 0 and SKTPOS_ORDER rows as 1.
                sqlBuid.Append(" select A.ORDERNO,A.SKTNO,A.JLBH,A.FDBH,A.JYLX,A.DDLY,A.DDGN,A.KSSJ,A.JSSJ,A.QXSJ,A.SKY,A.XSJE,A.STATUS,A.JYJF,A.OLDORDERNO,A.SMG_HYID,A.PHONE,A.ZLJE,A.JZRQ,0 FLAG");
                sqlBuid.Append(" FROM POS_ORDER A");
                sqlBuid.Append(" where A.FDBH =:FDBH ");
                sqlBuid.Append(" AND STATUS=1 ");

                // Filters are appended in the order the items appear; a repeated type appends its
                // clause again, and every copy binds to the same single parameter.
                foreach (QueryItem item in paramInfo.queryInfos)
                {
                    if (!string.IsNullOrEmpty(item.queryKeyword))
                    {
                        if (item.queryType == "1")
                        {
                            // The begin time is compared against the order's end time JSSJ, with
                            // start time KSSJ used for rows whose STATUS is not 1.
                            sqlBuid.Append(" AND (A.JSSJ >=:KSSJ or (A.STATUS<>1 AND A.KSSJ >=:KSSJ)) ");
                        }
                        if (item.queryType == "2")
                        {
                            sqlBuid.Append(" AND (A.JSSJ <=:JSSJ or (A.STATUS<>1 AND A.KSSJ <=:JSSJ))");
                        }
                        if (item.queryType == "3")
                        {
                            sqlBuid.Append(" AND A.SKY=:SKY ");
                        }
                    }
                }

                // The second SELECT repeats the column list and filters so that the UNION lines up
                // column by column.
                if (isMul)
                {
                    sqlBuid.Append(" UNION");
                    sqlBuid.Append(" SELECT A.ORDERNO,A.SKTNO,A.JLBH,A.FDBH,A.JYLX,A.DDLY,A.DDGN,A.KSSJ,A.JSSJ,A.QXSJ,A.SKY,A.XSJE,A.STATUS,A.JYJF,A.OLDORDERNO,A.SMG_HYID,A.PHONE,A.ZLJE,A.JZRQ,1 FLAG");
                    sqlBuid.Append(" FROM SKTPOS_ORDER A");
                    sqlBuid.Append(" where A.FDBH =:FDBH ");
                    sqlBuid.Append(" AND STATUS=1 ");

                    foreach (QueryItem item in paramInfo.queryInfos)
                    {
                        if (!string.IsNullOrEmpty(item.queryKeyword))
                        {
                            if (item.queryType == "1")
                            {
                                sqlBuid.Append(" AND (A.JSSJ >=:KSSJ or (A.STATUS<>1 AND A.KSSJ >=:KSSJ)) ");
                            }
                            if (item.queryType == "2")
                            {
                                sqlBuid.Append(" AND (A.JSSJ <=:JSSJ or (A.STATUS<>1 AND A.KSSJ <=:JSSJ))");
                            }
                            if (item.queryType == "3")
                            {
                                sqlBuid.Append(" AND A.SKY=:SKY ");
                            }
                        }
                    }
                }
                // Sorts the whole result, including the UNION part, by end time, newest first,
                // before paging.
                sqlBuid.Append(" order by JSSJ desc");
                string sql = sqlBuid.ToString();
                // GetToRN wraps the finished SQL so that only the pageNo/pageSize window of rows
                // is returned.
                sql = DbUtils.GetToRN(sqlBuid.ToString(), paramInfo.pageNo, paramInfo.pageSize);

                // All five values are bound every time, even when their clauses were not appended;
                // KSSJ and JSSJ carry the defaulted times.
                paramObj = new
                {
                    FDBH = paramInfo.storeCode,
                    KSSJ = timeBegin,
                    JSSJ = timeEnd,
                    STATUS = 1,
                    SKY = jlbh
                };

                DataTable dataTable = DbHelper.SelectAll(sql, paramObj);
                // With no rows, resultInfo stays null while the method still returns true.
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    resultInfo = new R_QuerySaleInfo();
                    resultInfo.pageNo = paramInfo.pageNo;
                    resultInfo.pageSize = paramInfo.pageSize;
                    resultInfo.resultList = new List<R_ResultItem>();
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        // The linear scan keeps only the first occurrence of each SKTNO, so
                        // resultList holds distinct terminal numbers in the order the page
                        // returned them.
                        string tempVellavanNo = DbUtils.GetString(dataTable.Rows[i]["SKTNO"]);
                        bool isExist = false;
                        foreach (R_ResultItem item in resultInfo.resultList)
                        {
                            if (tempVellavanNo == item.sktno)
                            {
                                isExist = true;
                            }
                        }
                        if (!isExist)
                        {
                            R_ResultItem resultItem = new R_ResultItem();
                            resultItem.sktno = tempVellavanNo;
                            resultInfo.resultList.Add(resultItem);
                        }
                    }
                    // resultCount is the number of distinct terminals on this page, not the number
                    // of sales rows.
                    resultInfo.resultCount = resultInfo.resultList.Count;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a DateTime.Parse failure on a time keyword, clears
                // resultInfo and returns false.
                msgInfo = ErrorMsg.E1002("查询销售数据", "", ex, "");
                resultInfo = null;
                return false;
            }


            return true;
        }
    }
}
