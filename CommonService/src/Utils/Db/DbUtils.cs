/*
 * Turns raw database cell values into .NET types, with defaults for missing values, and rewrites
 * Oracle-style SQL fragments (NVL, SYSDATE, TO_DATE, rownum paging) for the configured database.
 * It also hands out sequence numbers from the BHZT table. Every dialect helper calls
 * GetCurrentDbType, which reads the providerName app setting and falls back to the static iDbType,
 * so one of them must be set before SQL is built. The BHZT counters take a provider from
 * DbHelper.PosProvider, begin a transaction, increment, read the value back and commit, rolling
 * back on exceptions. The value getters treat null, and any value whose ToString is empty such as
 * DBNull, as missing.
 */
using CommonService.PubData;
using CommonService.Utils.Common;
using DataProvider;
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text;

namespace CommonService.Utils.Db
{
    public class DbUtils
    {
        /// <summary>
        /// 0 = MySql，1=sqlserver，2=sqlite，3=oracle,4=PostgreSQL,6=Sybase
        /// </summary>
        public static int iDbType;

        #region 取数据库中的值

        /// <summary>
        /// 取数据库中的int值
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static int GetInt(object data)
        {
            // DBNull.Value.ToString() returns an empty string, so both null and DBNull map to 0.
            // Any other text goes to int.Parse, which throws FormatException for "abc" or "1.5"
            // and OverflowException beyond the int range; nothing is rounded.
            if (data == null || string.IsNullOrEmpty(data.ToString()))
                return 0;
            return int.Parse(data.ToString());
        }
        /// <summary>
        /// 取数据库中的int值， 赋缺省值
        /// </summary>
        /// <param name="data"></param>
        /// <param name="output">缺省输出值</param>
        /// <returns></returns>
        public static int GetInt(object data,int output)
        {
            // Same rules as the single-argument overload, except that a missing value returns the
            // caller's default; GetInt(DBNull.Value, -1) and GetInt("", -1) both give -1.
            if (data == null || string.IsNullOrEmpty(data.ToString()))
                return output;
            return int.Parse(data.ToString());
        }

        /// <summary>
        /// 取数据库中的long64值
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static long GetInt64(object data)
        {
            if (data == null || string.IsNullOrEmpty(data.ToString()))
                return 0;
            // long.Parse accepts the full 64-bit range, so values above 2147483647 need this
            // rather than GetInt.
            return long.Parse(data.ToString());
        }

        /// <summary>
        /// 取数据库中Double
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static double GetDouble(object data)
        {
            if (data == null || string.IsNullOrEmpty(data.ToString()))
                return 0;
            // double.Parse uses the current thread culture, so the decimal separator in the text
            // must match that culture.
            return double.Parse(data.ToString());
        }

        /// <summary>
        /// 取数据库中float值
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static float GetFloat(object data)
        {
            if (data == null || string.IsNullOrEmpty(data.ToString()))
                return 0;
            // Same rules as GetDouble, parsed into single precision.
            return float.Parse(data.ToString());
        }

        /// <summary>
        /// 取数据库中的string值
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string GetString(object data)
        {
            // Unlike the numeric getters this never parses and so never throws: a missing value
            // becomes "" and anything else is its ToString text.
            if (data == null || string.IsNullOrEmpty(data.ToString()))
                return "";
            else
                return data.ToString();
        }

        /// <summary>
        /// 取数据库中的bool
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool GetBool(object data)
        {
            // Truth goes through int parsing: "1" or "5" give true, "0" and missing give false,
            // and text such as "true" throws FormatException from GetInt.
            return GetInt(data) != 0;
        }

        /// <summary>
        /// 取数据库中的日期
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static DateTime GetDate(object data)
        {
            if (data == null || string.IsNullOrEmpty(data.ToString()))
                return DateTime.MinValue;
            // Convert.ToDateTime throws on text it cannot parse; GetDateTime returns
            // DateTime.MinValue instead.
            return Convert.ToDateTime(data.ToString());
        }
        
        /// <summary>
        /// 转换时间类型
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static DateTime GetDateTime(object data)
        {
            DateTime dt = DateTime.MinValue;
            if (data == null || string.IsNullOrEmpty(data.ToString()))
                return dt;
            else
            {
                // TryParse sets dt to DateTime.MinValue when parsing fails, so unparsable text and
                // missing values both come back as MinValue without an exception.
                DateTime.TryParse( data.ToString(),out dt);
                return dt;
            }
                
        }

        /// <summary>
        /// 获取数据库时间
        /// </summary>
        /// <returns></returns>
        public static DateTime GetDatebaseDateTime()
        {
            // The local machine clock is the fallback, returned when the query throws or returns
            // no rows.
            var time = DateTime.Now;
            try
            {
                StringBuilder sql = new StringBuilder();
                // GetSYSDATE replaces the placeholder with the dialect's current-time expression,
                // for example "SELECT NOW() TIME FROM DUAL" on MySQL; the alias TIME is the column
                // the row read below looks up.
                string tempsql = "SELECT " + GetSYSDATE("SYSDATE") + " TIME FROM DUAL";
                if (GetCurrentDbType() == DbType.Sqlite)
                {
                    // Sqlite has no DUAL, so that clause is removed; ToUpper runs first, so the
                    // whole statement is upper-case when it is sent.
                    tempsql = tempsql.ToUpper().Replace("FROM DUAL", "");
                }
                sql.Append(tempsql);
                var datatable = DbHelper.SelectAll(sql.ToString());
                if (datatable != null && datatable.Rows.Count > 0)
                {
                    // The cell goes through GetDateTime, so an unparsable value yields
                    // DateTime.MinValue, not the local-clock fallback.
                    time = GetDateTime(datatable.Rows[0]["TIME"].ToString());
                }
            }
            catch (Exception e)
            {
                // Failures are logged at Info level and swallowed, so a caller cannot tell a
                // database time from the local fallback.
                LogHelper.Info("获取数据库时间异常！" + e.Message, "");
            }
            return time;
        }
        /// <summary>
        /// 根据负2，负1保留小数点后两位
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static int GetMoney(object data)
        {
            // A missing value gives 0; anything else goes to MathUtils.StringToMoney and its int
            // result is returned unchanged.
            if (data == null || string.IsNullOrEmpty(data.ToString()))
                return 0;
            else
                return MathUtils.StringToMoney(data.ToString());
        }


        #endregion

        /// <summary>
        /// 根据数据库适配
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string GetNvl(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return "";
            }
            else
            {
                // For MySQL, Sqlite and Sybase the whole fragment is upper-cased before NVL is
                // replaced, so identifiers and string literals in it change case too;
                // "nvl(a.qty,0)" becomes "IFNULL(A.QTY,0)" on MySQL. Other database types get the
                // fragment back unchanged.
                if (GetCurrentDbType() == DbType.MySql)
                {
                    data = data.ToUpper().Replace("NVL", "IFNULL");
                }
                if (GetCurrentDbType() == DbType.Sqlite)
                {
                    data = data.ToUpper().Replace("NVL", "IFNULL");
                }
                if (GetCurrentDbType() == DbType.Sybase)
                {
                    data = data.ToUpper().Replace("NVL", "ISNULL");
                }
            }
            return data;
        }

        /// <summary>
        /// 根据数据库适配
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string GetSYSDATE(string data = "SYSDATE")
        {
            // With the default argument the result is only the current-time expression: "NOW()" on
            // MySQL, a datetime('now','localtime') call on Sqlite, "GETDATE()" on Sybase, and
            // "SYSDATE" unchanged for the other types. As in GetNvl, the rewritten branches
            // upper-case the entire input.
            if (string.IsNullOrEmpty(data))
            {
                return "";
            }
            else
            {
                if (GetCurrentDbType() == DbType.MySql)
                {
                    data = data.ToUpper().Replace("SYSDATE", "NOW()");
                }
                else if (GetCurrentDbType() == DbType.Sqlite)
                {
                    data = data.ToUpper().Replace("SYSDATE", "datetime('now', 'localtime')");
                }
                else if (GetCurrentDbType() == DbType.Sybase)
                {
                    data = data.ToUpper().Replace("SYSDATE", "GETDATE()");
                }
            }
            return data;
        }

        /// <summary>
        /// 根据数据库适配
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string GetToDate(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return "";
            }
            else
            {
                // Only MySQL and Sqlite are rewritten; every other database type gets the fragment
                // back as given.
                if (GetCurrentDbType() == DbType.MySql)
                {
                    data = data.ToUpper().Replace("TO_DATE", "DATE");
                    // Everything from the first comma on, format mask included, is dropped and a
                    // closing parenthesis is added back. "to_date(:BDATE,'yyyy-mm-dd')" becomes
                    // "DATE(:BDATE,'YYYY-MM-DD')", is cut to "DATE(:BDATE" and ends as
                    // "DATE(:BDATE)". If there is no "(" after position 0, no parenthesis is
                    // added.
                    var datas = data.Split(',');
                    data = datas[0];
                    if (data.IndexOf("(") > 0)
                        data += ")";
                }
                else if (GetCurrentDbType() == DbType.Sqlite)
                {
                    // The same cut-and-close rewrite as MySQL, but with DATETIME as the function
                    // name.
                    data = data.ToUpper().Replace("TO_DATE", "DATETIME").Replace("yyyyMMdd","yyyy-MM-dd");
                    var datas = data.Split(',');
                    data = datas[0];
                    if (data.IndexOf("(") > 0)
                        data += ")";
                }
            }
            return data;
        }

        /// <summary>
        /// 根据数据库适配 针对oracle函数ROW_NUMBER() OVER()分页
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string GetToRN1(string data, int minsize, int maxsize, string txt)
        {
            if (string.IsNullOrEmpty(data))
            {
                return "";
            }
            else if (maxsize == 0)
            {
                // A maxsize of 0 means no paging, so the query is returned as given.
                return data;
            }
            else
            {
                // Negative start rows are clamped to 0. In the MySQL and Sqlite branches txt, such
                // as a trailing ORDER BY, is placed before the limit clause.
                if (minsize < 0)
                {
                    minsize = 0;
                }

                if (GetCurrentDbType() == DbType.MySql)
                {
                    // MySQL reads LIMIT a,b as offset a and count b, so minsize 10 and maxsize 20
                    // give "LIMIT 10,20": up to 20 rows after the first 10.
                    data = data + " " + txt + " LIMIT " + minsize + "," + maxsize;
                }
                else if (GetCurrentDbType() == DbType.Sqlite)
                {
                    // Sqlite gets the same pair as count then offset: "LIMIT 20 offset 10".
                    data = data + " " + txt + " LIMIT " + (maxsize) + " offset " + minsize;
                }
                else
                {
                    // Every other database type gets a rownum wrapper where maxsize is the last
                    // row number kept and minsize the first, so 10 and 20 keep rows 10 through 20
                    // inclusive. Here txt follows the wrapper, not the inner query.
                    data = "SELECT * from (select rownum as rowno,r.* from(" + data + " ) r where rownum<=" + maxsize + ") r2 WHERE r2.rowno>=" + minsize + " " + txt;
                }
            }
            return data;
        }

        /// <summary>
        /// 根据数据库适配
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string GetToRN(string data, int pageNo, int pageSize, string txt = "")
        {
            if (string.IsNullOrEmpty(data))
            {
                return "";
            }
            else
            {
                // Page numbers below 2 become 1 and page sizes below 1 become 20, so the offset
                // arithmetic never goes negative.
                if (!(pageNo > 1))
                {
                    pageNo = 1;
                }
                if (!(pageSize > 0))
                {
                    pageSize = 20;
                }

                if (GetCurrentDbType() == DbType.MySql)
                {
                    // Each branch strips every "&" character from the query text before paging is
                    // added.
                    data = data.Replace("&", "");
                    // The offset is (pageNo-1)*pageSize: page 3 with size 20 gives "LIMIT 40,20",
                    // rows 41 to 60.
                    data = data + " " + txt + " LIMIT " + ((pageNo - 1) * pageSize) + "," + pageSize;
                }
                else if (GetCurrentDbType() == DbType.Sqlite)
                {
                    data = data.Replace("&", "");
                    // The same page in Sqlite form: "LIMIT 20 offset 40".
                    data = data + " " + txt + " LIMIT " + pageSize + " offset " + ((pageNo - 1) * pageSize);
                }
                else
                {
                    data = data.Replace("&", "");
                    // Row numbers are 1-based: page 3 of size 20 keeps rownum<=60 and rowno>=41,
                    // the same 20 rows as the MySQL form. txt is joined with no leading space in
                    // this branch.
                    data = "SELECT * from (select rownum as rowno,r.* from(" + data + " ) r where rownum<=" + (pageNo * pageSize) + ") r2  WHERE r2.rowno>=" + ((pageNo - 1) * pageSize + 1) + txt;
                }
            }
            return data;
        }

        /// <summary>
        /// 当前数据库类型
        /// </summary>
        /// <returns></returns>
        public static DbType GetCurrentDbType()
        {
            // A nonempty providerName app setting always takes precedence over iDbType.
            var providerName = ConfigurationManager.AppSettings["providerName"];
            if (!string.IsNullOrEmpty(providerName))
            {
                // Matching is a case-insensitive substring test in this order, so
                // "System.Data.SQLite" yields Sqlite and "MySql.Data.MySqlClient" yields MySql. A
                // nonempty name that matches none of the five yields Oracle.
                if (providerName.ToUpper().IndexOf("SQLSERVER") >= 0)
                {
                    return DbType.SqlServer;
                }
                else if (providerName.ToUpper().IndexOf("MYSQL") >= 0)
                {
                    return DbType.MySql;
                }
                else if (providerName.ToUpper().IndexOf("SQLITE") >= 0)
                {
                    return DbType.Sqlite;
                }
                else if (providerName.ToUpper().IndexOf("POSTGRESQL") >= 0)
                {
                    return DbType.PostgreSQL;
                }
                else if (providerName.ToUpper().IndexOf("SYBASE") >= 0)
                {
                    return DbType.Sybase;
                }
                return DbType.Oracle;
            }
            // Reached only when providerName is empty. Besides the codes listed on iDbType, 5 maps
            // to PolarDB; any other number falls through to Oracle.
            switch (iDbType)
            {
                case 0:
                    return DbType.MySql;
                case 1:
                    return DbType.SqlServer;
                case 2:
                    return DbType.Sqlite;
                case 3:
                    return DbType.Oracle;
                case 4:
                    return DbType.PostgreSQL;
                case 5:
                    return DbType.PolarDB;
                case 6:
                    return DbType.Sybase;
            }
            return DbType.Oracle;
        }

        #region 执行SQL

        /// <summary>
        /// 取SQL，简化检查程序。
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="data">传参</param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static object GetSQLResult(StringBuilder sql, object data, out MsgInfo msgInfo)
        {
            // On success the DataTable is returned boxed as object and msgInfo stays null. With no
            // rows the result is null and msgInfo carries an E2001 message, so callers test the
            // result for null before casting.
            object result = null;
            msgInfo = null;

            try
            {
                // data is passed to DbHelper.SelectAll as the parameter object for the SQL.
                var datatable = DbHelper.SelectAll(sql.ToString(), data);
                if (datatable != null && datatable.Rows.Count > 0)
                {
                    result = datatable;
                }
                else
                {
                    msgInfo = ErrorMsg.E2001("", "没有查到", "");
                }

            }
            catch (Exception e)
            {
                LogHelper.Error("GetSQLResult", "取GetSQLResult异常", e);
                // An exception is logged and becomes an E2001 message with different text from the
                // no-rows case; only that text tells the two apart.
                msgInfo = ErrorMsg.E2001("GetSQLResult", "取GetSQLResult异常", "");
            }

            return result;
        }

        #endregion
        /// <summary>
        /// 获取编码
        /// </summary>
        /// <param name="talName">表名称</param>
        /// <returns></returns>
        public static string GetJLBH_BHZT(string talName)
        {
            // The procedure's output is only logged as JSON; the method returns this initial empty
            // string on both the success path and the exception path.
            string result = "";
            string provider = "UPDATE_BHZT";
            object proc_param = new { P_TBLNAME = talName };
            DbHelper.BHZT_Req request = new DbHelper.BHZT_Req();
            request.P_TBLNAME = talName;
            try
            {
                // Calls stored procedure UPDATE_BHZT with a request whose P_TBLNAME is the table
                // name.
                object result_param = DbHelper.ExecuteProcedure(provider, request);
                LogHelper.Info("GetJLBH_BHZT", "GetJLBH_BHZT", " proc_param=" + JsonHelper.ToJson(result_param));
                return result;

            }
            catch (Exception ex)
            {
                LogHelper.Error("GetJLBH_BHZT-异常", talName, ex);
                return result;
            }

        }
        /// <summary>
        /// 获取编码
        /// </summary>
        /// <param name="talName">表名称</param>
        /// <returns></returns>
        public static string GetJLBH_Update_BHZT(string talName, string dbuser = "")
        {
            string result = "";
            string provider = "Update_BHZT";
            if (!string.IsNullOrEmpty(dbuser))
            {
                // A nonempty dbuser qualifies the procedure name, so dbuser "POS" calls
                // "POS.Update_BHZT".
                provider = dbuser + "." + provider;
            }
            DbHelper.UpdateBHZT_Req request = new DbHelper.UpdateBHZT_Req();

            request.TBLNAME = talName;
            // NewRecNo starts at 0; whatever the procedure returns shows up only in the logged
            // JSON, and the method returns "".
            request.NewRecNo = 0;
            try
            {
                object result_param = DbHelper.ExecuteProcedure(provider, request);
                LogHelper.Info("GetJLBH_BHZT", "GetJLBH_BHZT", " proc_param=" + JsonHelper.ToJson(result_param));
                return result;

            }
            catch (Exception ex)
            {
                LogHelper.Error("GetJLBH_BHZT-异常", talName, ex);
                return result;
            }

        }

        /// <summary>
        /// Returns the next BHZT counter for a store id and table name as a string, or "" on
        /// failure. The table name is upper-cased first, so "sale" and "SALE" share one counter.
        /// </summary>
        public static string UpdateBHZT(string storeId, string TblName)
        {
            TblName = TblName.ToUpper();
            // Both statements and the read-back bind :TBLNAME and :FDBH from this one anonymous
            // object.
            object param = new { FDBH = storeId, TBLNAME = TblName };
            // MySQL uses an upsert keyed by the table's unique key. Every other database gets the
            // MERGE, which matches on table name and store id.
            string sql = BaseClass.GetCurrentDbType() == DbType.MySql ? "insert into BHZT(TBLNAME, REC_NUM, FDBH) values(:TBLNAME, 1, :FDBH) on duplicate key update REC_NUM = REC_NUM + 1 " :
                @"merge into bhzt t1
                                        using (select :TBLNAME tblname, :FDBH fdbh from dual) t2
                                        on (t1.tblname = t2.tblname and t1.fdbh = t2.fdbh)
                                        when matched then
                                          update set t1.rec_num = t1.rec_num + 1
                                        when not matched then
                                          insert (TBLNAME, REC_NUM, FDBH) values (t2.tblname, '1', :FDBH)";

            // The increment and the read-back run in one transaction, so the value is read while
            // the row lock is still held. Any exception yields an empty string and a rollback.
            var dbprovider = DbHelper.PosProvider();
            try
            {
                DbHelper.BeginTransaction(dbprovider);
                DbHelper.InsertOrUpdateSql(dbprovider, sql, param);

                string getRecNoSql = "select REC_NUM  from BHZT where TBLNAME = :TBLNAME AND FDBH=:FDBH";
                DataTable tbRecNo = dbprovider.ExecuteTable(getRecNoSql, param);

                //提交事务
                DbHelper.CommitTransaction(dbprovider);
                // The value is read from the first row by column position: the first call for a
                // new pair gives "1", the next "2".
                return tbRecNo.Rows.Count > 0 ? tbRecNo.Rows[0][0].ToString() : "";
            }
            catch (Exception e)
            {
                LogHelper.Error("UpdateBHZT", e);
                //回滚操作
                DbHelper.RollBackTransaction(dbprovider);
                return "";
            }
        }

        /// <summary>
        /// Same counter as UpdateBHZT(storeId, TblName), but built from separate statements: an
        /// UPDATE first, then an INSERT of REC_NUM 1 only when no row was updated. It returns ""
        /// when the insert affects no rows or an exception occurs.
        /// </summary>
        public static string UpdateBHZT1(string storeId, string TblName)
        {
            string recnoResult = "";
            TblName = TblName.ToUpper();
            var dbprovider = DbHelper.PosProvider();
            try
            {
                StringBuilder sql = new StringBuilder();
                DbHelper.BeginTransaction(dbprovider);
                sql.Length = 0;
                sql.Append(" update BHZT set REC_NUM=REC_NUM+1");
                sql.Append(" where FDBH =:FDBH AND TBLNAME=:TBLNAME");

                object param = new { FDBH = storeId, TBLNAME = TblName };
                // The affected-row count picks the branch: 0 means no row exists yet for this
                // pair.
                int iret = DbHelper.InsertOrUpdateSql(dbprovider, sql.ToString(), param);
                if (iret <= 0)
                {
                    sql.Length = 0;
                    sql.Append("insert into BHZT(TBLNAME, REC_NUM, FDBH)");
                    sql.Append(" values (:TBLNAME, :REC_NUM, :FDBH)");

                    param = new { FDBH = storeId, TBLNAME = TblName, REC_NUM = 1 };

                    iret = DbHelper.InsertOrUpdateSql(dbprovider, sql.ToString(), param);
                    if (iret <= 0)
                    {
                        DbHelper.RollBackTransaction(dbprovider);
                        return recnoResult;
                    }
                }

                // The value is read inside the transaction, while the row lock is still held.
                sql.Length = 0;
                sql.Append("select REC_NUM from BHZT where TBLNAME=:TBLNAME AND FDBH=:FDBH ");

                // The parameter object is rebuilt without REC_NUM, so the select binds only the
                // two keys.
                param = new { FDBH = storeId, TBLNAME = TblName };

                var sqlResult = dbprovider.ExecuteTable(sql.ToString(), param);
                if (sqlResult != null && sqlResult.Rows.Count > 0)
                {
                    // GetString turns a null or DBNull cell into "", which is what the method
                    // returns after commit.
                    recnoResult = GetString(sqlResult.Rows[0]["REC_NUM"]);
                }

                //提交事务
                DbHelper.CommitTransaction(dbprovider);
            }
            catch (Exception e)
            {
                recnoResult = "";
                //回滚操作
                DbHelper.RollBackTransaction(dbprovider);
            }
            return recnoResult;
        }

        /// <summary>
        /// 获取编码
        /// </summary>
        /// <param name="TblName">表名称</param>
        /// <returns></returns>
        public static string UpdateBHZT(string TblName)
        {
            // The return values differ by path. "0" means the insert affected no rows. "" means an
            // exception occurred. Otherwise it is the REC_NUM read before commit.
            string recnoResult = "0";
            // Unlike the two-key overloads, this counter is keyed by table name alone and its rows
            // get no FDBH value. Upper-casing lets callers pass the name in any case.
            TblName = TblName.ToUpper();
            var dbprovider = DbHelper.PosProvider();
            try
            {
                StringBuilder sql = new StringBuilder();

                DbHelper.BeginTransaction(dbprovider);

                #region 先加锁

                sql.Length = 0;
                // The UPDATE runs first so the counter row is locked for the rest of the
                // transaction; under row-level locking a competing caller waits here until commit.
                sql.Append(" update BHZT set REC_NUM=REC_NUM+1");
                sql.Append(" where TBLNAME=:TBLNAME");
                object param = new { TBLNAME = TblName };
                int iret = DbHelper.InsertOrUpdateSql(dbprovider, sql.ToString(), param);

                // Zero affected rows means this table has no counter yet, so one is inserted at 1,
                // which is also the value read back below.
                if (iret <= 0)
                {
                    sql.Length = 0;
                    sql.Append("insert into BHZT(TBLNAME, REC_NUM)");
                    sql.Append(" values (:TBLNAME, :REC_NUM)");
                    param = new { TBLNAME = TblName, REC_NUM = 1 };
                    iret = DbHelper.InsertOrUpdateSql(dbprovider, sql.ToString(), param);
                    if (iret <= 0)
                    {
                        DbHelper.RollBackTransaction(dbprovider);
                        // This return comes after the rollback, with recnoResult still "0".
                        return recnoResult;
                    }
                }

                sql.Length = 0;
                sql.Append("select REC_NUM from BHZT where TBLNAME=:TBLNAME");
                param = new { TBLNAME = TblName };

                var sqlResult = dbprovider.ExecuteTable(sql.ToString(), param);
                if (sqlResult != null && sqlResult.Rows.Count > 0)
                {
                    // If the select finds no row, recnoResult stays "0" and is still committed and
                    // returned.
                    recnoResult = GetString(sqlResult.Rows[0]["REC_NUM"]);
                }

                //提交事务
                DbHelper.CommitTransaction(dbprovider);
                #endregion
            }
            catch (Exception e)
            {
                recnoResult = "";
                //回滚操作
                DbHelper.RollBackTransaction(dbprovider);
            }

            return recnoResult;
        }

    }
}
