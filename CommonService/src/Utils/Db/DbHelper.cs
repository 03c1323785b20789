/*
 * Runs SQL and stored procedures against the POS database through IDataProvider. PosProvider
 * chooses the connection from appSettings flags, and the helpers that take no provider call it
 * each time they run. Most helpers log the SQL through LogHelper before executing it; the
 * ...WithTran variants wrap a single statement in its own transaction and swallow failures. For
 * several statements in one transaction, callers pass the same provider to InsertOrUpdateSql or
 * DeleteSql between BeginTransaction and CommitTransaction.
 */
using System;
using System.Data;
using System.Configuration;
using DataProvider;
using BaseUtilsNew;


namespace CommonService.Utils.Db
{
    public class DbHelper
    {
        #region 构造函数
        /// <summary>
        /// ProcxsjlReq through ProcxsjlReq3 carry the same two inputs and differ only in property
        /// names and in whether the JLBH value is a string or an int. Each has a matching
        /// ExecuteProcedure overload that passes its class as the parameter type.
        /// </summary>
        [Serializable]
        public class ProcxsjlReq
        {
            private string _sktno;
            private string _jlbh;

            [ParameterDirectionAttribute("Input")]
            public string v_SKTID
            {
                get { return _sktno; }
                set { _sktno = value; }
            }
            [OracleDbType("NUMBER")]
            [ParameterDirectionAttribute("Input")]
            public string v_JLBH
            {
                get { return _jlbh; }
                set { _jlbh = value; }
            }
        }
        public class ProcxsjlReq1
        {
            private string p_sktno;
            private string p_jlbh;

            [ParameterDirectionAttribute("Input")]
            public string p_SKTNO
            {
                get { return p_sktno; }
                set { p_sktno = value; }
            }
            [OracleDbType("NUMBER")]
            [ParameterDirectionAttribute("Input")]
            public string p_JLBH
            {
                get { return p_jlbh; }
                set { p_jlbh = value; }
            }
        }
        public class ProcxsjlReq2
        {
            private string sktid;
            private int jlbh;

            [ParameterDirectionAttribute("Input")]
            public string SKTID
            {
                get { return sktid; }
                set { sktid = value; }
            }
            [OracleDbType("NUMBER")]
            [ParameterDirectionAttribute("Input")]
            public int JLBH
            {
                get { return jlbh; }
                set { jlbh = value; }
            }
        }
        public class ProcxsjlReq3
        {
            private string psktid;
            private int pjlbh;

            [ParameterDirectionAttribute("Input")]
            public string pSKTID
            {
                get { return psktid; }
                set { psktid = value; }
            }
            [OracleDbType("NUMBER")]
            [ParameterDirectionAttribute("Input")]
            public int pJLBH
            {
                get { return pjlbh; }
                set { pjlbh = value; }
            }
        }

        /// <summary>
        /// Carries one input, the table name, for ExecuteProcedure(string, BHZT_Req), which runs on
        /// the POS provider.
        /// </summary>
        public class BHZT_Req
        {
            private string tableName;

            [ParameterDirectionAttribute("Input")]
            public string P_TBLNAME
            {
                get { return tableName; }
                set { tableName = value; }
            }
        }

        /// <summary>
        /// The direction attributes mark TBLNAME as input, NewRecNo as output and Result as the
        /// result value.
        /// </summary>
        public class UpdateBHZT_Req
        {
            private string tableName;
            private int newRecNo;
            private int result;
            [ParameterDirectionAttribute("Input")]
            public string TBLNAME
            {
                get { return tableName; }
                set { tableName = value; }
            }
            [ParameterDirectionAttribute("Output")]
            public int NewRecNo
            {
                get { return newRecNo; }
                set { newRecNo = value; }
            }
            [ParameterDirectionAttribute("Result")]
            public int Result
            {
                get { return result; }
                set { result = value; }
            }
        }
        #endregion
        /// <summary>
        /// POS数据库链接
        /// </summary>
        /// <returns></returns>
        public static IDataProvider PosProvider()
        {
            // C# overload resolution prefers this parameterless method over the optional-parameter
            // overload, so every argument-free PosProvider() call comes here and passes "-1".
            return PosProvider("-1");
        }

        /// <summary>
        /// POS数据库链接
        /// </summary>
        /// <returns></returns>
        public static IDataProvider PosProvider(string storeId = "-1")
        {
            // Chooses the connection in a fixed order: isOffline, then configPlat, then POSDBCON,
            // then the store-based lookup. Each flag matches "Y" in any letter case, and a missing
            // setting counts as not set.
            string POSDBCON = ConfigurationManager.AppSettings["POSDBCON"];
            string configPlat = ConfigurationManager.AppSettings["configPlat"];
            string isOffline = ConfigurationManager.AppSettings["isOffline"];

            //脱机状态下走本地配置字符串
            if (!string.IsNullOrEmpty(isOffline) && isOffline.ToUpper() == "Y")
            {
                // Offline mode wins even when configPlat or POSDBCON is also Y.
                return BaseClass.GetDataprovider(DbConnection.BFPOS);
            }
            //平台连接
            else if (!string.IsNullOrEmpty(configPlat) && configPlat.ToUpper() == "Y")
            {
                // With configPlat=Y, an empty authid chooses GetDataprovider_Platform and any
                // other value chooses GetDataprovider_Platform_Yun.
                if (string.IsNullOrEmpty(PubData.GlobalData.GetAuthid()))
                {
                    return BaseClass_New.GetDataprovider_Platform(DbConnection.BFPOS);
                }
                else
                    return BaseClass_New.GetDataprovider_Platform_Yun(DbConnection.BFPOS);
            }
            
            //平台线上模式或者脱机模式，连本地数据库
            if (!string.IsNullOrEmpty(POSDBCON) && POSDBCON.ToUpper() == "Y")
            {
                return BaseClass.GetDataprovider(DbConnection.BFPOS);
            }
            else {
                // storeId reaches only this last branch; the earlier branches ignore it.
                return BaseClass_New.GetDataprovider_storeId(DbConnection.BFPOS, storeId);
            }
        }
        /// <summary>
        /// Runs the query without logging, unlike the parameterized overloads.
        /// </summary>
        public static DataTable SelectAll(string sql)
        {
            IDataProvider objProvider = PosProvider();
            return objProvider.ExecuteTable(sql);
        }
        public static IDataParameter[] ExecuteProcedure(IDataProvider _provider, string proName, string ParamStr)
        {
            return _provider.ExecuteProcedure(proName, ParamStr);
        }
        /// <summary>
        /// These typed overloads run on the caller's provider, so they take part in any transaction
        /// the caller has begun on it.
        /// </summary>
        public static object ExecuteProcedure(IDataProvider _provider, string proName, ProcxsjlReq ParamStr)
        {
            return _provider.ExecuteProcedure(proName, typeof(ProcxsjlReq), ParamStr);
        }
        public static object ExecuteProcedure(IDataProvider _provider, string proName, ProcxsjlReq1 ParamStr)
        {
            return _provider.ExecuteProcedure(proName, typeof(ProcxsjlReq1), ParamStr);
        }
        public static object ExecuteProcedure(IDataProvider _provider, string proName, ProcxsjlReq2 ParamStr)
        {
            return _provider.ExecuteProcedure(proName, typeof(ProcxsjlReq2), ParamStr);
        }
        public static object ExecuteProcedure(IDataProvider _provider, string proName, ProcxsjlReq3 ParamStr)
        {
            // Passes typeof(ProcxsjlReq3) so parameters are described by the argument's own type.
            return _provider.ExecuteProcedure(proName, typeof(ProcxsjlReq3), ParamStr);
        }

        /// <summary>
        /// This overload and the object overload below get their own provider from PosProvider()
        /// instead of taking one.
        /// </summary>
        public static object ExecuteProcedure(string proName, BHZT_Req ParamStr)
        {
            IDataProvider _provider = PosProvider();
            return _provider.ExecuteProcedure(proName, typeof(BHZT_Req), ParamStr);
        }

        public static object ExecuteProcedure(string proName, object ParamStr)
        {
            IDataProvider _provider = PosProvider();
            return _provider.ExecuteProcedure(proName, typeof(object), ParamStr);
        }
        public static DataTable SelectAll(string sql, object arg)
        {
            LogHelper.Info("SQL",sql, arg, "");
            IDataProvider _provider = PosProvider();
            return _provider.ExecuteTable(sql, arg);
        }
        /// <summary>
        /// A two-argument SelectAll(sql, arg) call binds to the overload above, so this one is
        /// reached only when a storeId is passed.
        /// </summary>
        public static DataTable SelectAll(string sql, object arg,string storeId = "-1")
        {
            LogHelper.Info("SQL", sql, arg, "");
            IDataProvider _provider = PosProvider(storeId);
            return _provider.ExecuteTable(sql, arg);
        }
        public static DataTable SelectAll(string sql, object arg,bool writeLog)
        {
            if(writeLog)
            {
                LogHelper.Info("SQL", sql, arg, "");
            }
           
            IDataProvider _provider = PosProvider();
            return _provider.ExecuteTable(sql, arg);
        }
        
        /// <summary>
        /// With MySQL, LIMIT takes an offset and a count, so the row range is converted to them.
        /// Elsewhere, ROWNUM is numbered in an inner query before the lower bound is applied,
        /// because ROWNUM is assigned as rows pass the filter.
        /// </summary>
        public static DataTable SelectRN(string sql, object arg, int minsize, int maxsize)
        {
            // Example: minsize 11 and maxsize 20 give offset 10 and "LIMIT 10,10", which is rows
            // 11 to 20; minsize 0 and minsize 1 both start at offset 0. On the ROWNUM path the
            // outer SELECT * also returns the RN column.
            if (DbUtils.GetCurrentDbType() == DbType.MySql)
            {
                int offset = Math.Max(minsize, 1) - 1;
                sql = sql + " LIMIT " + offset + "," + (maxsize - offset);
            }
            else
            {
                sql = "SELECT * from (SELECT t.*, ROWNUM RN FROM (" + sql + " ) t WHERE ROWNUM <=" + maxsize + ") WHERE RN >=" + minsize;
            }
            LogHelper.Info("SQL",sql, arg, "");
            IDataProvider _provider = PosProvider();
            return _provider.ExecuteTable(sql, arg);
        }
        /// <summary>
        /// Logs when noWriteLog is 0, the default, and skips logging for any other value. The
        /// caller owns the provider and any transaction on it.
        /// </summary>
        public static int InsertOrUpdateSql(IDataProvider _provider, string sql, object arg, int noWriteLog = 0)
        {
            if (noWriteLog == 0)
            {
                LogHelper.Info("SQL", sql, arg, "");
            }
            return _provider.ExecuteNonQuery(sql, arg);
        }
        public static int InsertOrUpdateSql(IDataProvider _provider, string sql, object arg,bool writeLog)
        {
            if (writeLog)
            {
                LogHelper.Info("SQL", sql, arg, "");
            }
            return _provider.ExecuteNonQuery(sql, arg);
        }

        /// <summary>
        /// Begins, runs and commits on a provider from PosProvider(). Any exception is logged and
        /// followed by AbortTransaction rather than rethrown, so a failed statement returns 0. If
        /// the commit itself throws, retCount already holds the statement's count, and that value
        /// is returned after the rollback.
        /// </summary>
        public static int InsertOrUpdateSqlWithTran(string sql, object arg)
        {
            IDataProvider _provider = PosProvider();
            int retCount = 0;
            try
            {
                _provider.BeginTransaction();
                retCount = DbHelper.InsertOrUpdateSql(_provider, sql, arg);
                _provider.CommitTransaction();
            }
            catch (Exception E)
            {
                LogHelper.Error("InsertOrUpdateSqlWithTran", E);
                _provider.AbortTransaction();
            }

            return retCount;
        }
        /// <summary>
        /// Reached only when a storeId is passed; a two-argument call binds to the overload above.
        /// The failure handling is the same.
        /// </summary>
        public static int InsertOrUpdateSqlWithTran(string sql, object arg, string storeId = "-1")
        {
            IDataProvider _provider = PosProvider(storeId);
            int retCount = 0;
            try
            {
                _provider.BeginTransaction();
                retCount = DbHelper.InsertOrUpdateSql(_provider, sql, arg);
                _provider.CommitTransaction();
            }
            catch (Exception E)
            {
                LogHelper.Error("InsertOrUpdateSqlWithTran", E);
                _provider.AbortTransaction();
            }

            return retCount;
        }
        /// <summary>
        /// writeLog is forwarded to the bool overload of InsertOrUpdateSql; failures are handled as
        /// in the other transaction wrappers.
        /// </summary>
        public static int InsertOrUpdateSqlWithTran(string sql, object arg,bool writeLog)
        {
            IDataProvider _provider = PosProvider();
            int retCount = 0;
            try
            {
                _provider.BeginTransaction();
                retCount = DbHelper.InsertOrUpdateSql(_provider, sql, arg, writeLog);
                _provider.CommitTransaction();
            }
            catch (Exception E)
            {
                LogHelper.Error("InsertOrUpdateSqlWithTran", E);
                _provider.AbortTransaction();
            }

            return retCount;
        }
        /// <summary>
        /// Always logs; there is no switch to turn logging off.
        /// </summary>
        public static int DeleteSql(IDataProvider _provider, string sql, object arg)
        {
            LogHelper.Info("SQL",sql, arg, "");
            return _provider.ExecuteNonQuery(sql, arg);
        }
        /// <summary>
        /// Uses the same begin/commit/abort pattern and the same 0-on-failure result as
        /// InsertOrUpdateSqlWithTran.
        /// </summary>
        public static int DeleteSqlWithTran(string sql, object arg)
        {
            IDataProvider _provider = PosProvider();
            int retCount = 0;
            try
            {
                _provider.BeginTransaction();
                retCount = DbHelper.DeleteSql(_provider, sql, arg);
                _provider.CommitTransaction();
            }
            catch (Exception E)
            {
                LogHelper.Error("DeleteSqlWithTran", E);
                _provider.AbortTransaction();
            }

            return retCount;
        }

        /// <summary>
        /// The IsTransaction checks make Begin a no-op inside a running transaction and Commit and
        /// RollBack no-ops outside one, so code sharing one provider can call them without tracking
        /// the state.
        /// </summary>
        public static void BeginTransaction(IDataProvider _provider)
        {
            if (_provider.IsTransaction == false)
                _provider.BeginTransaction();
        }
        
        public static void CommitTransaction(IDataProvider _provider)
        {
            if (_provider.IsTransaction == true)
                _provider.CommitTransaction();
        }
        
        public static void RollBackTransaction(IDataProvider _provider)
        {
            if (_provider.IsTransaction == true)
                _provider.AbortTransaction();
        }
    }
}
