/*
 * Keeps a POS terminal's local reference tables in step with a central service, in two directions.
 * On the terminal, DownloadOfflineData and DownloadOfflineData_V2 read each table's watermark from
 * POSDATADEF and post them to a remote endpoint. They then BZip-decompress the returned XML
 * DataSet, upsert every row into the local table, and store the highest TM or SYNC value seen as
 * the table's new watermark. On the serving side, GetOfflineDataList reads the same POSDATADEF
 * definitions and overlays the caller's watermarks. It runs each table's stored SQLSTR, filtered
 * to newer rows and capped at one page, and packs the resulting DataSet as compressed XML bytes
 * and as Base64 compressed JSON. Both sides switch from the integer TM column to the SYNC
 * timestamp when the database is MySQL and CommonUtils.CheckVersionBig("1.26") holds;
 * TestConnection posts a heartbeat and returns the remote database time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using CommonService.PubData;
using CommonService.Utils.Db;
using CommonService.Utils.Common;
using CommonService.Utils.Crypto;
using CommonService;
using BaseService.Common;
using DataProvider;
using DbType = CommonService.Utils.Db.DbType;

namespace BaseService.Offline
{
    /// <summary>
    /// Holds only static methods and no fields, so calls share state only through the local and
    /// remote databases and the application settings they read.
    /// </summary>
    public class OfflineProc
    {
        /// <summary>
        /// Terminal-side pull keyed on the TM column: lists every POSDATADEF table with its TM
        /// value, posts the list, and hands any returned payload to
        /// DownloadOfflineData(R_GetOffline) for the local upsert. Returns false with msgInfo set
        /// on missing input, transport failure or local write failure, and true when the service
        /// returns no data.
        /// </summary>
        public static bool DownloadOfflineData(BaseRequest paramInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            // Rejects a null request or empty storeCode before any query runs, because storeCode
            // is the first argument of PostTrans_NewService and goes into the request body.
            if (paramInfo == null) { msgInfo = ErrorMsg.E2001("DownloadOfflineData", "数据缺失", TipsMsg.GetTipInfo("20032")); return false; }
            if (String.IsNullOrEmpty(paramInfo.storeCode)) { msgInfo = ErrorMsg.E2001("DownloadOfflineData", "数据[storeCode]缺失", TipsMsg.GetTipInfo("20032")); return false; }

            P_GetWaitOffline req = new P_GetWaitOffline();
            req.storeCode = paramInfo.storeCode;
            req.sktno = paramInfo.sktno;
            req.offlineList = new List<P_GetOffline>();
            StringBuilder sb = new StringBuilder();
            // SQLSTR and KEYSTR are selected but only TBLMC and TM are copied into the request, so
            // the receiver relies on its own definitions for the queries and keys.
            sb.Append(" select TBLMC,SQLSTR,KEYSTR,TM  ");
            // Rows with a negative BJ_UPLOAD are excluded here and in every other POSDATADEF read
            // in this class.
            sb.Append(" from POSDATADEF WHERE BJ_UPLOAD>=0 ");
            DataTable dt = DbHelper.SelectAll(sb.ToString());
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    P_GetOffline po = new P_GetOffline()
                    {
                        tblName = dt.Rows[i]["TBLMC"].GetString(),
                        localTm = dt.Rows[i]["TM"].GetInt(),
                    };
                    req.offlineList.Add(po);
                }
            }
            object resultDataObj;
            // On failure resultDataObj may still hold the service's error body, which the block
            // below tries to turn into msgInfo.
            bool isSuccess = NetUtils.PostTrans_NewService(paramInfo.storeCode, "/cyapi/pos/common/getdownloadofflinedata", req, out resultDataObj);
            if (!isSuccess)
            {
                try
                {
                    // The untyped result is converted by serializing to JSON and reading it back
                    // as MsgInfo; if that throws or yields null, the raw JSON text becomes the
                    // detail of a generic E2001 message.
                    msgInfo = JsonHelper.FromJson<MsgInfo>(JsonHelper.ToJson(resultDataObj));
                }
                catch
                {
                    msgInfo = null;
                }
                if (msgInfo == null)
                {
                    msgInfo = ErrorMsg.E2001("DownloadOfflineData", JsonHelper.ToJson(resultDataObj), "");
                }
                LogHelper.Info("DownloadOfflineData-PostTrans_NewService失败", "");
                return false;
            }
            // A successful call that returns no data means there is nothing to download, and that
            // counts as success with msgInfo left null.
            if (resultDataObj == null)
            {
                LogHelper.Info("DownloadOfflineData-无下载数据", "");
                return true;
            }
            // Same JSON round trip as above, this time into R_GetOffline, whose byteData carries
            // the compressed DataSet.
            R_GetOffline resp = JsonHelper.FromJson<R_GetOffline>(JsonHelper.ToJson(resultDataObj));

            // Whatever msgInfo the local write produces becomes this method's msgInfo.
            bool downloadOfflineDataFlag = DownloadOfflineData(resp, out msgInfo);
            if (!downloadOfflineDataFlag)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Same flow as DownloadOfflineData, with three differences: the watermark comes from
        /// MAXTM, MAXSYNC is added when the version check passes, and the request goes to the _v2
        /// endpoint and is written by DownloadOfflineData_V2(R_GetOffline).
        /// </summary>
        public static bool DownloadOfflineData_V2(BaseRequest paramInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            if (paramInfo == null) { msgInfo = ErrorMsg.E2001("DownloadOfflineData_V2", "数据缺失", TipsMsg.GetTipInfo("20032")); return false; }
            if (String.IsNullOrEmpty(paramInfo.storeCode)) { msgInfo = ErrorMsg.E2001("DownloadOfflineData_V2", "数据[storeCode]缺失", TipsMsg.GetTipInfo("20032")); return false; }

            P_GetWaitOffline req = new P_GetWaitOffline();
            req.storeCode = paramInfo.storeCode;
            req.sktno = paramInfo.sktno;
            req.offlineList = new List<P_GetOffline>();
            StringBuilder sb = new StringBuilder();
            sb.Append(" select TBLMC,SQLSTR,KEYSTR,TM,MAXTM ");
            // MAXSYNC is selected only under this check and read only under the identical check
            // inside the loop; the two must stay in step, because indexing a DataRow by a column
            // that was not selected throws.
            if (CommonUtils.CheckVersionBig("1.26"))
            {
                sb.Append(" ,MAXSYNC ");
            }
            sb.Append(" from POSDATADEF WHERE BJ_UPLOAD>=0 ");
            DataTable dt = DbHelper.SelectAll(sb.ToString());
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    P_GetOffline po = new P_GetOffline();
                    po.tblName = dt.Rows[i]["TBLMC"].GetString();
                    // Unlike the first variant, localTm comes from MAXTM rather than TM; the V2
                    // writer updates MAXTM.
                    po.localTm = dt.Rows[i]["MAXTM"].GetInt();
                    if (CommonUtils.CheckVersionBig("1.26"))
                    {
                        // localSync travels as a string; the serving side accepts it only if it
                        // parses as an invariant-culture number.
                        po.localSync = dt.Rows[i]["MAXSYNC"].GetString();
                    }

                    req.offlineList.Add(po);
                }
            }
            object resultDataObj;
            LogHelper.Info("DownloadOfflineData", "开始从服务取数据：", "");

            // Posts the same P_GetWaitOffline shape as the first variant; only the endpoint path
            // and the watermark columns differ.
            bool isSuccess = NetUtils.PostTrans_NewService(paramInfo.storeCode, "/cyapi/pos/common/getdownloadofflinedata_v2", req, out resultDataObj);
            if (!isSuccess)
            {
                try
                {
                    msgInfo = JsonHelper.FromJson<MsgInfo>(JsonHelper.ToJson(resultDataObj));
                }
                catch
                {
                    msgInfo = null;
                }
                if (msgInfo == null)
                {
                    msgInfo = ErrorMsg.E2001("DownloadOfflineData", JsonHelper.ToJson(resultDataObj), "");
                }
                LogHelper.Info("DownloadOfflineData-PostTrans_NewService失败", "");
                return false;
            }
            if (resultDataObj == null)
            {
                LogHelper.Info("DownloadOfflineData-无下载数据", "");
                return true;
            }
            LogHelper.Info("DownloadOfflineData", "从服务取数据结束：", "");
            R_GetOffline resp = JsonHelper.FromJson<R_GetOffline>(JsonHelper.ToJson(resultDataObj));
            LogHelper.Info("DownloadOfflineData", "开始本地更新：", "");
            // The local write runs in one transaction per table, so a failure here can leave
            // earlier tables already committed.
            bool downloadOfflineDataFlag = DownloadOfflineData_V2(resp, out msgInfo);
            if (!downloadOfflineDataFlag)
            {
                return false;
            }
            LogHelper.Info("DownloadOfflineData", "结束本地更新：", "");
            return true;
        }


        /// <summary>
        /// 获取脱机数据列表
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="resultInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool GetOfflineDataList(P_GetWaitOffline paramInfo, out R_GetOffline resultInfo, out MsgInfo msgInfo)
        {
            // Builds the list of tables to send from this side's own POSDATADEF, overlays the
            // caller's watermarks by table name, optionally narrows to one table, then queries
            // each table and packs the result. Returns true with resultInfo left null whenever
            // there is nothing to query.
            resultInfo = null;
            msgInfo = null;
            if (paramInfo == null) { msgInfo = ErrorMsg.E2001("GetOfflineDataList", "数据缺失", TipsMsg.GetTipInfo("20032")); return false; }
            // When downOneTableSign is "1", offlineList must be non-null and hold at most one
            // entry; that entry's table name later selects the only table returned.
            if (!String.IsNullOrEmpty(paramInfo.downOneTableSign) && paramInfo.downOneTableSign == "1" && (paramInfo.offlineList == null || paramInfo.offlineList.Count > 1))
            {
                msgInfo = ErrorMsg.E2001("GetOfflineDataList", "参数[offlineList]错误", ""); return false;
            }

            List<P_GetOffline> wait_getOfflineList = new List<P_GetOffline>();
            StringBuilder sb = new StringBuilder();
            sb.Append(" select TBLMC,SQLSTR,KEYSTR ");
            // On MySQL with the version check, MAXSYNC is read and MAXTM is aliased to 0;
            // otherwise MAXTM is read and MAXSYNC is aliased to a single space. Both branches
            // yield both columns, so the row reads below never miss a column.
            if (BaseClass.GetCurrentDbType() == DbType.MySql && CommonUtils.CheckVersionBig("1.26")) { sb.Append(" ,MAXSYNC,0 AS MAXTM "); }
            else { sb.Append(" ,MAXTM,' ' AS MAXSYNC "); }
            // BJ_UPLOAD is selected so the merge below can decide whether to honour the caller's
            // watermark.
            sb.Append(" ,BJ_UPLOAD from POSDATADEF WHERE BJ_UPLOAD>=0 ");
            DataTable dt = DbHelper.SelectAll(sb.ToString());

            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    P_GetOffline po = new P_GetOffline()
                    {
                        storeCode = paramInfo.storeCode,
                        sktno = paramInfo.sktno,
                        tblName = dt.Rows[i]["TBLMC"].GetString(),
                        localTm = dt.Rows[i]["MAXTM"].GetInt(),
                        localSync = dt.Rows[i]["MAXSYNC"].GetString(),
                        sqlStr = dt.Rows[i]["SQLSTR"].GetString(),
                        keyStr = dt.Rows[i]["KEYSTR"].GetString(),
                        upload_BJ = dt.Rows[i]["BJ_UPLOAD"].GetInt(),

                    };
                    wait_getOfflineList.Add(po);
                }
            }

            // Nothing local and nothing from the caller means an empty answer: true with
            // resultInfo null.
            if ((wait_getOfflineList == null || wait_getOfflineList.Count <= 0) && (paramInfo.offlineList == null || !(paramInfo.offlineList.Count > 0)))
            {
                return true;
            }

            List<P_GetOffline> getOfflineList = new List<P_GetOffline>();
            // Every local table is kept. When the caller lists the same table name, BJ_UPLOAD 1
            // resets localTm to 0 so the TM filter resends the whole table, and any other value
            // copies the caller's localTm and localSync. For example, a caller entry {A, localTm
            // 500} gives table A localTm 500, or 0 if A has BJ_UPLOAD 1; tables the caller omits
            // keep this side's own MAXTM/MAXSYNC.
            foreach (P_GetOffline item in wait_getOfflineList)
            {
                bool isAdd = true;
                if (paramInfo.offlineList != null)
                {
                    foreach (P_GetOffline item1 in paramInfo.offlineList)
                    {
                        // Names are compared case-sensitively; if the caller lists a table twice,
                        // the last matching entry's values win.
                        if (item1.tblName == item.tblName)
                        {
                            if (item.upload_BJ == 1)
                            {
                                // Only localTm is reset here; localSync keeps the value read from
                                // this side's POSDATADEF, and the MySQL path filters on localSync.
                                item.localTm = 0;
                            }
                            else
                            {
                                item.localTm = item1.localTm;
                                item.localSync = item1.localSync;
                            }
                        }
                    }
                }
                if (isAdd)
                {
                    getOfflineList.Add(item);
                }
            }
            if (!String.IsNullOrEmpty(paramInfo.downOneTableSign) && paramInfo.downOneTableSign == "1" && getOfflineList != null)
            {
                // Walks backwards so removing an entry does not shift the indices still to be
                // visited.
                for (int ti = getOfflineList.Count - 1; ti >= 0; ti--)
                {
                    if (getOfflineList[ti].tblName != paramInfo.offlineList[0].tblName)
                    {
                        getOfflineList.Remove(getOfflineList[ti]);
                    }
                }
            }
            // Also reached when the single requested table is not among the local definitions.
            if (getOfflineList == null || !(getOfflineList.Count > 0))
                return true;

            resultInfo = new R_GetOffline();
            // ds collects one DataTable per table that returned rows; tables with no newer rows
            // are absent, not empty.
            DataSet ds = new DataSet();
            int recordcount = 0;

            foreach (P_GetOffline item in getOfflineList)
            {
                // Each table is queried independently and appends to ds; after the loop msgInfo
                // reflects only the last table's call.
                GetOneTabelData(item, ds, out msgInfo);
                if (recordcount > 5) break;
            }

            // Logs the whole DataSet as JSON at debug level, which can be large when pages are
            // full.
            LogHelper.Debug(JsonHelper.ToJson(ds));

            // The same DataSet is encoded twice. byteData holds the BZip-compressed XML
            // serialization that the terminal-side writers decompress and deserialize. data holds
            // Base64 text of BZip-compressed JSON, with the JSON turned into bytes using
            // Encoding.Default.
            byte[] jsToByteData = ComZipUtils.byteXmlSerializer(ds);
            String OutJson = JsonHelper.ToJson(ds, 0);
            byte[] objToByteData = Encoding.Default.GetBytes(OutJson);

            resultInfo.byteData = ComZipUtils.BZipCompress(jsToByteData);
            // recordcount is the number of tables in the DataSet, not the number of rows.
            resultInfo.recordcount = ds.Tables.Count;
            resultInfo.data = Convert.ToBase64String(ComZipUtils.BZipCompress(objToByteData));

            return true;
        }

        /// <summary>
        /// Appends an incremental filter to the table's stored SQLSTR and fetches the first page of
        /// OfflinePageSize rows through DbUtils.GetToRN. It then marks the KEYSTR columns as the
        /// primary key and adds the table to ds under its POSDATADEF name. Any exception becomes an
        /// E1002 msgInfo and false, with ds left unchanged for that table.
        /// </summary>
        private static bool GetOneTabelData(P_GetOffline paramInfo, DataSet ds, out MsgInfo msgInfo)
        {
            msgInfo = null;

            String check1 = @"SP_ID,";
            String check2 = @" WHERE 1=1";
            double localSyncValue;
            // localSync must parse as an invariant-culture float; anything else, such as the
            // single-space MAXSYNC of the non-MySQL branch, is replaced by the literal ' '. This
            // keeps the appended comparison a complete expression; on the TM path localSync is not
            // used at all.
            if (String.IsNullOrEmpty(paramInfo.localSync)
                || !double.TryParse(paramInfo.localSync, NumberStyles.Float, CultureInfo.InvariantCulture, out localSyncValue))
            {
                paramInfo.localSync = "' '";
            }
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(paramInfo.sqlStr);
                // The test is a plain substring search on the upper-cased SQL, so WHERE anywhere
                // after the first character selects the AND form and its absence selects the WHERE
                // form.
                if (paramInfo.sqlStr.ToUpper().IndexOf("WHERE") > 0)
                {
                    // MySQL with the version check filters on whole Unix seconds of SYNC; every
                    // other case filters on TM. For example, localTm 500 against "select * from T"
                    // gives "select * from T WHERE TM >500 order by TM".
                    if (BaseClass.GetCurrentDbType() == DbType.MySql && CommonUtils.CheckVersionBig("1.26"))
                    { sb.Append(" AND FLOOR(UNIX_TIMESTAMP(SYNC)) >" + paramInfo.localSync); }
                    else { sb.Append(@" AND TM>" + paramInfo.localTm); }
                }
                else
                {
                    if (BaseClass.GetCurrentDbType() == DbType.MySql && CommonUtils.CheckVersionBig("1.26"))
                    { sb.Append(@" WHERE FLOOR(UNIX_TIMESTAMP(SYNC)) > " + paramInfo.localSync); }
                    else { sb.Append(@" WHERE TM >" + paramInfo.localTm); }
                }
                // Ordering by the watermark column puts the oldest changes in the first page. The
                // terminal stores the highest value it received as its new watermark, so the next
                // request continues after this page.
                if (BaseClass.GetCurrentDbType() == DbType.MySql && CommonUtils.CheckVersionBig("1.26"))
                { sb.Append(" order by SYNC"); }
                else { sb.Append(" order by TM"); }

                // storeCode and sktno are passed as named parameters that the stored SQL may
                // reference.
                object param = new { paramInfo.storeCode, paramInfo.sktno }; //参数数组
                int OfflinePageSize = 1000;
                try
                {
                    // Page size comes from the TESTDOWNLOAD app setting; a missing or non-numeric
                    // value makes int.Parse throw, and the catch falls back to 1000.
                    OfflinePageSize = int.Parse(global::System.Configuration.ConfigurationManager.AppSettings["TESTDOWNLOAD"]);
                }
                catch
                {
                    OfflinePageSize = 1000;
                }
                // Only rows 1 through OfflinePageSize of the ordered query are fetched; later rows
                // wait for the next request with a higher watermark.
                DataTable dt = DbHelper.SelectAll(DbUtils.GetToRN(sb.ToString(), 1, OfflinePageSize, ""), param);

                if (dt != null && dt.Rows.Count > 0)
                {
                    List<DataColumn> lstKey = new List<DataColumn>();
                    // KEYSTR is trimmed, upper-cased and split on commas, and each column whose
                    // name equals an entry, ignoring case, becomes part of the key. Entries are
                    // not trimmed individually, so "ID, CODE" matches ID only; a null KEYSTR
                    // throws and is reported through the catch.
                    string[] keyStr = paramInfo.keyStr.Trim().ToUpper().Split(',');
                    foreach (DataColumn dc in dt.Columns)
                    {
                        string tablename = dc.ColumnName.ToUpper();
                        foreach (string str in keyStr)
                        {
                            if (str.ToUpper() == tablename.ToUpper())
                            {
                                lstKey.Add(dc);
                            }
                        }
                    }
                    // The table name travels with the data, and the terminal writers use it both
                    // as the target table and as the POSDATADEF key.
                    dt.TableName = paramInfo.tblName;
                    if (lstKey != null && lstKey.Count > 0)
                    {
                        // The terminal writers build their UPDATE WHERE clause from PrimaryKey. A
                        // received table with no key therefore has every row sent straight to
                        // INSERT.
                        dt.PrimaryKey = lstKey.ToArray();
                    }
                    if (dt.Columns.Contains("ROWNO"))
                    {
                        // A ROWNO column, if present, is dropped so the receiver does not try to
                        // write it into the local table.
                        dt.Columns.Remove("ROWNO");
                    }
                    ds.Tables.Add(dt);
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("GetOneTabelData", "", ex, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取脱机数据(下层业务服务调用)
        /// </summary>
        /// <param name="req"></param>
        /// <param name="resultInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool GetOfflineData(P_GetOffline req, out R_GetOffline resultInfo, out MsgInfo msgInfo)
        {
            // Runs one table's query through the DataSet overload of GetOneTabelData and returns
            // only the BZip-compressed XML bytes, with no paging.
            resultInfo = null;
            msgInfo = null;
            DataSet ds = null;
            // Returns false with that overload's msgInfo when the query throws.
            if (!GetOneTabelData(req.tblName, req.sqlStr, req.localTm, req.pageInx, req.pageSize, out ds, out msgInfo))
            {
                return false;
            }
            resultInfo = new R_GetOffline();
            byte[] jsToByteData = ComZipUtils.byteXmlSerializer(ds);
            resultInfo.byteData = ComZipUtils.BZipCompress(jsToByteData);
            return true;
        }


        /// <summary>
        /// 获取脱机数据(下层业务服务调用)
        /// </summary>
        /// <param name="req"></param>
        /// <param name="resultInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool GetOfflineData(P_GetOffline req, out OfflineDataItem resultInfo, out MsgInfo msgInfo)
        {
            // Queries one table through the DataTable overload; on success the result carries the
            // table name, and false with msgInfo means the query threw.
            resultInfo = null;
            msgInfo = null;
            DataTable dt = null;
            if (!GetOneTabelData(req.tblName, req.sqlStr, req.localTm, req.pageInx, req.pageSize, out dt, out msgInfo))
            {
                return false;
            }
            resultInfo = new OfflineDataItem();
            resultInfo.tblName = req.tblName;
            return true;
        }

        private static bool GetOneTabelData(string tblName, string sqlStr, int fromTm, int pageInx, int pageSize,
            out DataSet ds, out MsgInfo msgInfo)
        {
            // Appends TM>fromTm using the same WHERE substring test and runs the whole query with
            // a pageIndex parameter. ds stays null when no row comes back, and an exception yields
            // false with an E1002 msgInfo.
            ds = null;
            msgInfo = null;
            String check1 = @"SP_ID,";
            String check2 = @" WHERE 1=1";
            try
            {
                StringBuilder sb = new global::System.Text.StringBuilder();
                sb.Append(sqlStr);
                if (sqlStr.ToUpper().IndexOf("WHERE") > 0)
                {
                    sb.Append(@" AND TM>" + fromTm);
                }
                else
                {
                    sb.Append(@" WHERE TM>" + fromTm);
                }

                // pageIndex is passed as a named parameter for stored SQL that references it; the
                // query itself is not wrapped in a row range here.
                object param = new { pageIndex = 1 }; //分页参数：当前页

                DataTable dt = DbHelper.SelectAll(sb.ToString(), param);
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataColumn dtColum in dt.Columns)
                    {
                        string ColummnName = dtColum.ColumnName;
                        string ColumnType = dtColum.ToString();
                    }
                    ds = new DataSet();
                    dt.TableName = tblName;
                    ds.Tables.Add(dt);
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("TestConnection", "", ex, "");
                return false;
            }
            return true;
        }

        private static bool GetOneTabelData(string tblName, string sqlStr, int fromTm, int pageInx, int pageSize,
            out DataTable dt, out MsgInfo msgInfo)
        {
            // Same filter and query as the DataSet overload; dt stays null unless at least one row
            // is returned.
            dt = null;
            msgInfo = null;
            String check1 = @"SP_ID,";
            String check2 = @" WHERE 1=1";
            try
            {
                StringBuilder sb = new global::System.Text.StringBuilder();
                sb.Append(sqlStr);
                if (sqlStr.ToUpper().IndexOf("WHERE") > 0)
                {
                    sb.Append(@" AND TM>" + fromTm);
                }
                else
                {
                    sb.Append(@" WHERE TM>" + fromTm);
                }

                object param = new { pageIndex = 1 }; //分页参数：当前页

                DataTable dt1 = DbHelper.SelectAll(sb.ToString(), param);
                if (dt1 != null && dt1.Rows.Count > 0)
                {
                    dt = new DataTable();
                    dt = dt1;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("GetOneTabelData", "", ex, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 更新基础数据到POS本地
        /// </summary>
        /// <param name="req"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool DownloadOfflineData1(List<OfflineDataItem> req, out MsgInfo msgInfo)
        {
            // A null or empty list returns false without opening a transaction, with msgInfo left
            // null.
            msgInfo = null;
            if (req == null || !(req.Count > 0)) return false;
            bool isTransaction = false;
            StringBuilder str = new StringBuilder();
            IDataProvider tranProvider = DbHelper.PosProvider();
            // The finally block closes the transaction on every exit path, including the early
            // false return. It commits only when isTransaction was set by a completed item and
            // rolls back otherwise.
            DbHelper.BeginTransaction(tranProvider);
            try
            {
                foreach (OfflineDataItem item in req)
                {
                    DataTable dt = null;

                    if (dt == null || !(dt.Rows.Count > 0))
                    {
                        continue;
                    }
                    string updateSql = "";
                    string insertSql = "";
                    string valuesSql = "";
                    string whereSql = "";


                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        updateSql = "UPDATE " + item.tblName + " SET";
                        insertSql = "INSERT INTO " + item.tblName + " (";
                        valuesSql = " )VALUES(";
                        whereSql = " WHERE";
                        foreach (DataColumn dc in dt.Columns)
                        {
                            updateSql = updateSql + @" " + dc.ColumnName + "=" + dt.Rows[i][dc.ColumnName].ToString() + ",";
                            insertSql = insertSql + " " + dc.ColumnName + ",";
                            valuesSql = valuesSql + dt.Rows[i][dc.ColumnName].ToString() + ",";

                            foreach (DataColumn dcKey in dt.PrimaryKey)
                            {
                                if (dcKey.ColumnName == dc.ColumnName)
                                {
                                    whereSql = whereSql + @" " + dcKey.ColumnName + "=" + dt.Rows[i][dc.ColumnName].ToString() + " AND";
                                }
                            }
                            if (whereSql.Length > 4)
                            {
                                whereSql = whereSql.Substring(0, whereSql.Length - 3);
                            }
                            else
                            {
                                whereSql = "";
                            }

                        }

                        updateSql = updateSql.Substring(0, updateSql.Length - 1);//join
                        valuesSql += ")";
                    }



                    int resultValue = DbHelper.InsertOrUpdateSql(tranProvider, updateSql, "", false);
                    if (resultValue != 1)
                    {
                        resultValue = DbHelper.InsertOrUpdateSql(tranProvider, valuesSql, "", false);
                        if (resultValue != 1)
                        {
                            return false;
                        }
                    }
                    isTransaction = true;
                }

            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("插入本地失败", "", ex, TipsMsg.GetTipInfo("20045"));
                return false;
            }
            finally
            {
                if (isTransaction)
                { 
                    DbHelper.CommitTransaction(tranProvider); 
                }
                else
                { 
                    DbHelper.RollBackTransaction(tranProvider); 
                }
            }
            return true;
        }

        /// <summary>
        /// 更新基础数据到POS本地
        /// </summary>
        /// <param name="req"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool DownloadOfflineData(R_GetOffline req, out MsgInfo msgInfo)
        {
            // Writes a downloaded payload into the local database. It BZip-decompresses byteData
            // and XML-deserializes it into a DataSet, then upserts each row of each table by
            // trying an UPDATE on its primary key and falling back to INSERT. Afterwards it
            // records the highest TM seen in POSDATADEF.TM; all tables share one transaction.
            msgInfo = null;
            // A null payload returns false with msgInfo left null.
            if (req == null) return false;
            bool isTransaction = false;
            byte[] unByteData = ComZipUtils.BZipDeCompress(req.byteData);

            DataSet ds = (DataSet)ComZipUtils.objXmlDeserialize(unByteData, typeof(DataSet));
            if (ds == null)
            {
                msgInfo = ErrorMsg.E2001("DownloadOfflineData", "带下载数据解析失败！", "");
                return false;
            }
            // An empty DataSet returns true without opening a transaction.
            if (ds.Tables.Count == 0)
            {
                LogHelper.Info("DownloadOfflineData", "无需要更新的数据！", "");
                return true;
            }
            StringBuilder str = new StringBuilder();
            IDataProvider tranProvider = DbHelper.PosProvider();
            // One transaction covers every table. finally commits only when isTransaction was set
            // after the whole loop, so an exception or a failed INSERT in any table rolls back all
            // of them.
            DbHelper.BeginTransaction(tranProvider);
            try
            {
                foreach (DataTable dt in ds.Tables)
                {
                    // maxTime starts at 0 for each table; a table without a TM column therefore
                    // records a watermark of 0. Rows with TM 120, 340 and 200 record 340.
                    int maxTime = 0;
                    string updateSql = "";
                    string insertSql = "";
                    string valuesSql = "";
                    string whereSql = "";

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        Object obj = new Object();
                        // Statements use the upper-cased table name, while POSDATADEF is written
                        // with TableName exactly as received.
                        updateSql = "UPDATE " + dt.TableName.ToUpper() + " SET";
                        insertSql = "INSERT INTO " + dt.TableName.ToUpper() + " (";
                        valuesSql = " )VALUES(";
                        whereSql = " WHERE";
                        foreach (DataColumn dc in dt.Columns)
                        {
                            // A value whose text is empty, such as DBNull or an empty string, is
                            // left out of the SET list, the column list and the key clause. An
                            // UPDATE therefore keeps the local value, and an INSERT leaves that
                            // column to the table's default.
                            if (!String.IsNullOrEmpty(dt.Rows[i][dc.ColumnName].ToString()))
                            {
                                updateSql = updateSql + @" " + dc.ColumnName + "=";
                                insertSql = insertSql + " " + dc.ColumnName + ",";
                                string pass = "";
                                // For table XTCZY, a column whose upper-cased name contains
                                // PASSWORD after the first character is cast to byte[] and
                                // decrypted with CommonUtils.Decrypt. Spaces are stripped, and on
                                // Oracle the text is replaced by its MD5 signature. A value that
                                // is not a byte array throws, which rolls everything back through
                                // the catch.
                                if (dt.TableName.ToUpper() == "XTCZY" && dc.ColumnName.ToUpper().IndexOf("PASSWORD") > 0)
                                {
                                    pass = CommonUtils.Decrypt((byte[])dt.Rows[i][dc.ColumnName]);
                                    pass = pass.Replace(" ", "");
                                    if (DbUtils.GetCurrentDbType() == DbType.Oracle)
                                    {
                                        pass = EncryptUtils.SignMd5(Encoding.UTF8, pass);
                                    }
                                    string isOffline = global::System.Configuration.ConfigurationManager.AppSettings["isOffline"];
                                    if (!string.IsNullOrEmpty(isOffline) && isOffline.ToUpper() == "Y")
                                    {
                                    }
                                }
                                // String values lose every single quote before StringToSql wraps
                                // them, so "O'Neil" is stored as "ONeil". DateTime values are
                                // written as yyyy/MM/dd HH:mm:ss text. Other types use their
                                // ToString() text unquoted, or the processed password when one was
                                // produced.
                                if (dc.DataType == typeof(String))
                                {
                                    valuesSql = valuesSql + CommonUtils.StringToSql(dt.Rows[i][dc.ColumnName].ToString().Replace("'", "")) + ",";
                                    updateSql = updateSql + CommonUtils.StringToSql(dt.Rows[i][dc.ColumnName].ToString().Replace("'", "")) + ",";
                                }
                                else if (dc.DataType == typeof(DateTime))
                                {
                                    valuesSql = valuesSql + CommonUtils.StringToSql(((DateTime)dt.Rows[i][dc.ColumnName]).ToString("yyyy/MM/dd HH:mm:ss")) + ",";
                                    updateSql = updateSql + CommonUtils.StringToSql(((DateTime)dt.Rows[i][dc.ColumnName]).ToString("yyyy/MM/dd HH:mm:ss")) + ",";
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(pass))
                                    {
                                        valuesSql = valuesSql + CommonUtils.StringToSql(pass) + ",";
                                        updateSql = updateSql + CommonUtils.StringToSql(pass) + ",";
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(dt.Rows[i][dc.ColumnName].ToString()))
                                        {
                                            valuesSql = valuesSql + dt.Rows[i][dc.ColumnName].ToString() + ",";
                                            updateSql = updateSql + dt.Rows[i][dc.ColumnName].ToString() + ",";
                                        }
                                    }
                                }

                                // Each key column adds "COL=value AND" to the WHERE clause,
                                // formatted by the same type rules as the SET values.
                                foreach (DataColumn dcKey in dt.PrimaryKey)
                                {
                                    if (dcKey.ColumnName == dc.ColumnName)
                                    {
                                        if (dc.DataType == typeof(String))
                                        {
                                            whereSql = whereSql + @" " + dcKey.ColumnName + "=" + CommonUtils.StringToSql(dt.Rows[i][dc.ColumnName].ToString()) + " AND";
                                        }
                                        else if (dc.DataType == typeof(DateTime))
                                        {
                                            whereSql = whereSql + @" " + dcKey.ColumnName + "=" + CommonUtils.StringToSql(((DateTime)dt.Rows[i][dc.ColumnName]).ToString("yyyy/MM/dd HH:mm:ss")) + " AND";
                                        }
                                        else
                                        {
                                            whereSql = whereSql + @" " + dcKey.ColumnName + "=" + dt.Rows[i][dc.ColumnName].ToString() + " AND";
                                        }
                                    }
                                }
                                // TM values that do not parse as int count as 0 and never lower
                                // the running maximum.
                                if (dc.ColumnName.ToUpper() == "TM")
                                {
                                    int time = 0;
                                    int.TryParse(dt.Rows[i][dc.ColumnName].ToString(), out time);
                                    maxTime = Math.Max(maxTime, time);
                                }
                            }
                        }

                        // whereSql starts as " WHERE", which is 6 characters, so a greater length
                        // means at least one key column matched. Dropping the last 3 characters
                        // removes the trailing AND: " WHERE ID=5 AND" becomes " WHERE ID=5 ". With
                        // no key matched, the clause is emptied.
                        if (whereSql.Length > 6)
                        {
                            whereSql = whereSql.Substring(0, whereSql.Length - 3);
                        }
                        else
                        {
                            whereSql = "";
                        }
                        // Each list ends with a comma that is cut off here before the statements
                        // are joined.
                        updateSql = updateSql.Substring(0, updateSql.Length - 1) + " " + whereSql;//join
                        insertSql = insertSql.Substring(0, insertSql.Length - 1);//join
                        valuesSql = valuesSql.Substring(0, valuesSql.Length - 1) + ")";//join

                        // UPDATE runs only when there is a key clause. An update affecting no rows
                        // falls through to INSERT, which must affect exactly one row; otherwise
                        // the method returns false and the shared transaction is rolled back. For
                        // example, an existing ID=5 row is updated in place, while a new ID=6 row
                        // gets UPDATE 0 and is then inserted.
                        int resultValue = whereSql.Length > 0 ? DbHelper.InsertOrUpdateSql(tranProvider, updateSql, null, 0) : 0;
                        if (resultValue <= 0)
                        {
                            resultValue = DbHelper.InsertOrUpdateSql(tranProvider, insertSql + valuesSql, null, 0);
                            if (resultValue != 1)
                            {
                                return false;
                            }
                        }
                    }
                    // Upserts this table's watermark; when both the UPDATE and the INSERT fail,
                    // the error is only logged and the download still succeeds.
                    string updateDefSql = "UPDATE POSDATADEF SET TM=" + maxTime + " WHERE TBLMC=" + CommonUtils.StringToSql(dt.TableName);
                    string insertDefSql = "INSERT INTO POSDATADEF (TBLMC,TM)VALUES(" + CommonUtils.StringToSql(dt.TableName) + "," + maxTime + ")";
                    int resultValue1 = DbHelper.InsertOrUpdateSql(tranProvider, updateDefSql, null, false);
                    if (resultValue1 <= 0)
                    {
                        resultValue1 = DbHelper.InsertOrUpdateSql(tranProvider, insertDefSql, null, false);
                        if (resultValue1 != 1)
                        {
                            LogHelper.Error("DownloadOfflineData", "POSDATADEF更新失败", "");
                        }
                    }
                }
                // Set only after every table is written, so the finally block commits all tables
                // together.
                isTransaction = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("DownloadOfflineData异常", ex);
                msgInfo = ErrorMsg.E1002("脱机数据保存本地失败", "", ex, TipsMsg.GetTipInfo("20045"));
                return false;
            }
            finally
            {
                if (isTransaction)
                { 
                    DbHelper.CommitTransaction(tranProvider); 
                }
                else
                { 
                    DbHelper.RollBackTransaction(tranProvider); 
                }
            }
            return true;
        }


        /// <summary>
        /// 更新基础数据到POS本地
        /// </summary>
        /// <param name="req"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool DownloadOfflineData_V2(R_GetOffline req, out MsgInfo msgInfo)
        {
            // Writes a downloaded payload like DownloadOfflineData(R_GetOffline), with two
            // differences. Each table gets its own transaction, committed once its rows and
            // watermark are written, so earlier tables stay saved if a later one fails. The
            // watermark stored is MAXSYNC when any SYNC value yields positive seconds, and MAXTM
            // from the TM column otherwise.
            msgInfo = null;
            if (req == null) return false;
            bool isTransaction = false;
            // Decompression and deserialization happen before any transaction, so a malformed
            // payload changes nothing locally.
            byte[] unByteData = ComZipUtils.BZipDeCompress(req.byteData);

            DataSet ds = (DataSet)ComZipUtils.objXmlDeserialize(unByteData, typeof(DataSet));
            if (ds == null)
            {
                msgInfo = ErrorMsg.E2001("DownloadOfflineData", "带下载数据解析失败！", "");
                return false;
            }
            if (ds.Tables.Count == 0)
            {
                LogHelper.Info("DownloadOfflineData", "无需要更新的数据！", "");
                return true;
            }
            StringBuilder str = new StringBuilder();
            IDataProvider tranProvider = DbHelper.PosProvider();
            try
            {
                foreach (DataTable dt in ds.Tables)
                {
                    // A new transaction is started for each table on the same provider and is
                    // closed at the end of that table's iteration.
                    DbHelper.BeginTransaction(tranProvider);
                    int maxTime = 0;
                    // maxSync holds seconds from ConvertDateTimeInt and starts at 0, so a table
                    // without SYNC values records MAXTM instead.
                    int maxSync = 0;
                    string updateSql = "";
                    string insertSql = "";
                    string valuesSql = "";
                    string whereSql = "";

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        Object obj = new Object();
                        updateSql = "UPDATE " + dt.TableName.ToUpper() + " SET";
                        insertSql = "INSERT INTO " + dt.TableName.ToUpper() + " (";
                        valuesSql = " )VALUES(";
                        whereSql = " WHERE";
                        foreach (DataColumn dc in dt.Columns)
                        {
                            if (!String.IsNullOrEmpty(dt.Rows[i][dc.ColumnName].ToString()))
                            {
                                if (dt.Rows[i][dc.ColumnName].ToString().Equals("ROWNO"))
                                {
                                    continue;
                                }
                                updateSql = updateSql + @" " + dc.ColumnName + "=";
                                insertSql = insertSql + " " + dc.ColumnName + ",";
                                string pass = "";
                                if (dt.TableName.ToUpper() == "XTCZY" && dc.ColumnName.ToUpper().IndexOf("PASSWORD") > 0)
                                {

                                    pass = CommonUtils.Decrypt((byte[])dt.Rows[i][dc.ColumnName]);
                                    pass = pass.Replace(" ", "");
                                    if (DbUtils.GetCurrentDbType() == DbType.Oracle)
                                    {
                                        pass = EncryptUtils.SignMd5(Encoding.UTF8, pass);
                                    }
                                    string isOffline = global::System.Configuration.ConfigurationManager.AppSettings["isOffline"];
                                    if (!string.IsNullOrEmpty(isOffline) && isOffline.ToUpper() == "Y")
                                    {
                                    }
                                }
                                // String, DateTime and other values are formatted exactly as in
                                // the single-transaction writer, including the removal of single
                                // quotes from strings.
                                if (dc.DataType == typeof(String))
                                {
                                    valuesSql = valuesSql + CommonUtils.StringToSql(dt.Rows[i][dc.ColumnName].ToString().Replace("'", "")) + ",";
                                    updateSql = updateSql + CommonUtils.StringToSql(dt.Rows[i][dc.ColumnName].ToString().Replace("'", "")) + ",";
                                }
                                else if (dc.DataType == typeof(DateTime))
                                {
                                    valuesSql = valuesSql + CommonUtils.StringToSql(((DateTime)dt.Rows[i][dc.ColumnName]).ToString("yyyy/MM/dd HH:mm:ss")) + ",";
                                    updateSql = updateSql + CommonUtils.StringToSql(((DateTime)dt.Rows[i][dc.ColumnName]).ToString("yyyy/MM/dd HH:mm:ss")) + ",";
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(pass))
                                    {
                                        valuesSql = valuesSql + CommonUtils.StringToSql(pass) + ",";
                                        updateSql = updateSql + CommonUtils.StringToSql(pass) + ",";
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(dt.Rows[i][dc.ColumnName].ToString()))
                                        {
                                            valuesSql = valuesSql + dt.Rows[i][dc.ColumnName].ToString() + ",";
                                            updateSql = updateSql + dt.Rows[i][dc.ColumnName].ToString() + ",";
                                        }
                                    }
                                }

                                foreach (DataColumn dcKey in dt.PrimaryKey)
                                {
                                    if (dcKey.ColumnName == dc.ColumnName)
                                    {
                                        if (dc.DataType == typeof(String))
                                        {
                                            whereSql = whereSql + @" " + dcKey.ColumnName + "=" + CommonUtils.StringToSql(dt.Rows[i][dc.ColumnName].ToString()) + " AND";
                                        }
                                        else if (dc.DataType == typeof(DateTime))
                                        {
                                            whereSql = whereSql + @" " + dcKey.ColumnName + "=" + CommonUtils.StringToSql(((DateTime)dt.Rows[i][dc.ColumnName]).ToString("yyyy/MM/dd HH:mm:ss")) + " AND";
                                        }
                                        else
                                        {
                                            whereSql = whereSql + @" " + dcKey.ColumnName + "=" + dt.Rows[i][dc.ColumnName].ToString() + " AND";
                                        }
                                    }
                                }
                                if (dc.ColumnName.ToUpper() == "TM")
                                {
                                    int time = 0;
                                    int.TryParse(dt.Rows[i][dc.ColumnName].ToString(), out time);
                                    maxTime = Math.Max(maxTime, time);
                                }
                                // Under the version check, each non-empty SYNC value is parsed
                                // with Convert.ToDateTime using a format info whose
                                // ShortDatePattern is yyyy/MM/dd HH:mm:ss. The parsed time is
                                // converted to seconds by ConvertDateTimeInt, and the largest
                                // value is kept.
                                if (CommonUtils.CheckVersionBig("1.26"))
                                {
                                    if (dc.ColumnName.ToUpper() == "SYNC")
                                    {
                                        int sync = 0;
                                        string syncTime = dt.Rows[i][dc.ColumnName].ToString();
                                        if (!string.IsNullOrEmpty(syncTime))
                                        {
                                            DateTimeFormatInfo dtFormat = new global::System.Globalization.DateTimeFormatInfo();
                                            dtFormat.ShortDatePattern = "yyyy/MM/dd HH:mm:ss";
                                            DateTime times = Convert.ToDateTime(syncTime, dtFormat);
                                            sync = ConvertDateTimeInt(times);
                                        }
                                        maxSync = Math.Max(maxSync, sync);
                                    }
                                }
                            }
                        }
                        // Same trimming rule as the single-transaction writer: anything longer
                        // than " WHERE" has its trailing AND removed, and no key means no UPDATE.
                        if (whereSql.Length > 6)
                        {
                            whereSql = whereSql.Substring(0, whereSql.Length - 3);
                        }
                        else
                        {
                            whereSql = "";
                        }
                        updateSql = updateSql.Substring(0, updateSql.Length - 1) + " " + whereSql;//join
                        insertSql = insertSql.Substring(0, insertSql.Length - 1);//join
                        valuesSql = valuesSql.Substring(0, valuesSql.Length - 1) + ")";//join

                        int resultValue = whereSql.Length > 0 ? DbHelper.InsertOrUpdateSql(tranProvider, updateSql, null, 0) : 0;
                        if (resultValue <= 0)
                        {
                            resultValue = DbHelper.InsertOrUpdateSql(tranProvider, insertSql + valuesSql, null, 0);
                            if (resultValue != 1)
                            {
                                // Rolls back only the current table; tables committed in earlier
                                // iterations remain written.
                                DbHelper.RollBackTransaction(tranProvider);
                                return false;
                            }
                        }
                    }
                    string updateDefSql = "";
                    string insertDefSql = "";
                    // Exactly one watermark column is written per table: MAXSYNC when SYNC
                    // produced a positive value, otherwise MAXTM. For example, SYNC values giving
                    // 1000 and 1500 store MAXSYNC 1500.
                    if (maxSync > 0)
                    {
                        updateDefSql = "UPDATE POSDATADEF SET MAXSYNC=" + maxSync + " WHERE TBLMC=" + CommonUtils.StringToSql(dt.TableName);
                        insertDefSql = "INSERT INTO POSDATADEF (TBLMC,MAXSYNC)VALUES(" + CommonUtils.StringToSql(dt.TableName) + "," + maxSync + ")";
                    }
                    else
                    {
                        updateDefSql = "UPDATE POSDATADEF SET MAXTM=" + maxTime + " WHERE TBLMC=" + CommonUtils.StringToSql(dt.TableName);
                        insertDefSql = "INSERT INTO POSDATADEF (TBLMC,MAXTM)VALUES(" + CommonUtils.StringToSql(dt.TableName) + "," + maxTime + ")";
                    }
                    // As in the single-transaction writer, a failed watermark write is logged and
                    // does not stop the commit.
                    int resultValue1 = DbHelper.InsertOrUpdateSql(tranProvider, updateDefSql, null, false);
                    if (resultValue1 <= 0)
                    {
                        resultValue1 = DbHelper.InsertOrUpdateSql(tranProvider, insertDefSql, null, false);
                        if (resultValue1 != 1)
                        {
                            LogHelper.Error("DownloadOfflineData", "POSDATADEF更新失败", "");
                        }
                    }
                    isTransaction = true;
                    if (isTransaction)
                    {
                        // Commits this table's rows and watermark before the next table begins.
                        DbHelper.CommitTransaction(tranProvider);
                    }
                    else
                    {
                        DbHelper.RollBackTransaction(tranProvider);
                    }
                }
                isTransaction = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("DownloadOfflineData异常", ex);
                msgInfo = ErrorMsg.E1002("脱机数据保存本地失败", "", ex, TipsMsg.GetTipInfo("20045"));
                // An exception rolls back the table in progress; earlier per-table commits stand.
                DbHelper.RollBackTransaction(tranProvider);
                return false;
            }
            finally
            {

            }

            return true;
        }




        /// <summary>
        /// 脱机数据转换时间
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static int ConvertDateTimeInt(global::System.DateTime time)
        {
            // DateTime.MinValue maps to 0.
            if (time == DateTime.MinValue)
            {
                return 0;
            }
            // TimeZone.ToLocalTime treats the unspecified-kind epoch as UTC and shifts it to local
            // time. The difference is therefore Unix seconds for a local-time input: at UTC+8,
            // 1970-01-01 08:01:40 local gives 100. Fractional seconds are truncated by the int
            // cast.
            global::System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new global::System.DateTime(1970, 1, 1));
            return (int)(time - startTime).TotalSeconds;
        }


        /// <summary>
        /// 获取数据，并存储到本地Posxxxx数据库
        /// </summary>
        /// <param name="req"></param>
        /// <param name="resultInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool DownloadOfflineData(P_GetOffline req, out R_GetOffline resultInfo, out MsgInfo msgInfo)
        {
            // Runs GetOfflineData locally, then decompresses and deserializes its bytes and passes
            // the DataSet to InsertOfflineData. It returns false only when the compressed bytes
            // are empty; other outcomes are reported through msgInfo.
            resultInfo = null;
            msgInfo = null;
            String strSql = String.Empty;
            if (GetOfflineData(req, out resultInfo, out msgInfo))
            {
                if (resultInfo.byteData.Length == 0) return false;
                byte[] unByteData = ComZipUtils.BZipDeCompress(resultInfo.byteData);

                DataSet ds = (DataSet)ComZipUtils.objXmlDeserialize(unByteData, typeof(DataSet));
                InsertOfflineData(req.tblName, strSql, ds, out msgInfo);
            }


            return true;
        }


        private static bool InsertOfflineData(string tblName, string sqlstr, DataSet ds, out MsgInfo msgInfo)
        {
            // Opens a transaction on the POS provider, walks the rows of the first table, then
            // commits. A DataSet with no tables makes Tables[0] throw, which the catch turns into
            // a rollback and false.
            msgInfo = null;
            StringBuilder str = new StringBuilder();
            IDataProvider tranProvider = DbHelper.PosProvider();
            DbHelper.BeginTransaction(tranProvider);
            try
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                }

                DbHelper.CommitTransaction(tranProvider);
            }
            catch (Exception ex)
            {
                DbHelper.RollBackTransaction(tranProvider);
                msgInfo = ErrorMsg.E1002("插入本地失败", "", ex, TipsMsg.GetTipInfo("20045"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// 心跳测试
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="databaseTime"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool TestConnection(BaseRequest paramInfo, out String databaseTime, out MsgInfo msgInfo)
        {
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("TestConnection_HeartBeat", "没有传分店", "");
            }
            databaseTime = String.Empty;
            msgInfo = new MsgInfo();
            try
            {
                // The heartbeat timeout defaults to 20000 ms. The configured value is read in
                // seconds and multiplied by 1000, so "30" gives 30000. A non-numeric value or an
                // empty list throws, and the outer catch returns false.
                int time = 20000;
                List<CommonService.Utils.Common.ConfigData.ConfigInfo> config = ConfigProc.GetConfig("-1", out msgInfo, CommonService.Utils.Common.ConfigData.ConfigConstant.OUT_TESTCON_TIMEOUT_LONG);
                if (config != null)
                {
                    time = int.Parse(config[0].value) * 1000;
                }
                LogHelper.Info("heartbeat", "offline TestConnection", "time=" + time);

                object resultDataObj;
                // Posts the caller's BaseRequest unchanged to the HeartBeat endpoint, with the
                // computed timeout as the final argument.
                bool isSuccess = NetUtils.PostTrans_NewService(paramInfo.storeCode, "/cyapi/pos/common/HeartBeat", paramInfo, out resultDataObj, time);
                if (!isSuccess)
                {
                    try
                    {
                        // Same error recovery as the download methods: the result is read back as
                        // MsgInfo, with a generic E2001 built from the raw JSON when that fails.
                        msgInfo = JsonHelper.FromJson<MsgInfo>(JsonHelper.ToJson(resultDataObj));
                    }
                    catch
                    {
                        msgInfo = null;
                    }
                    if (msgInfo == null)
                    {
                        msgInfo = ErrorMsg.E2001("TestConnection_HeartBeat", JsonHelper.ToJson(resultDataObj), "");
                    }
                    LogHelper.Info("TestConnection_HeartBeat-PostTrans_NewService失败", "");
                    return false;
                }
                // On success databaseTime comes from R_HeartBeat. With no data, databaseTime stays
                // empty and msgInfo holds an E2001, yet the method still returns true.
                if (resultDataObj != null)
                {
                    databaseTime = JsonHelper.FromJson<R_HeartBeat>(JsonHelper.ToJson(resultDataObj)).databaseTime;
                }
                else
                {
                    msgInfo = ErrorMsg.E2001("TestConnection_HeartBeat", JsonHelper.ToJson(resultDataObj), "");
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("TestConnection_HeartBeat", "", ex, "");
                return false;
            }
            return true;
        }
    }
}
