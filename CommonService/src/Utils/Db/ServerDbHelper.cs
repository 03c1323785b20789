/*
 * Runs SQL against a server chosen at run time rather than read from appSettings. PosProvider
 * stores the server, user, password and provider name in static fields and asks
 * ServerProviderFactory for a provider; every other helper calls PosProvider again with those
 * stored values, so a call to PosProvider with real values must come first. The fields are shared
 * by every caller in the process, so the latest PosProvider call decides where later queries go.
 */
using System;
using System.Data;
using DataProvider;
using BaseUtilsNew;


namespace CommonService.Utils.Db
{
    public class ServerDbHelper
    {
        /// <summary>
        /// All four fields start empty; until PosProvider is called, the helpers pass empty strings
        /// to ServerProviderFactory.
        /// </summary>
        public static string dns = "";
        public static string user = "";
        public static string pwd = "";
        public static string providerName = "";
        /// <summary>
        /// POS数据库链接
        /// </summary>
        /// <returns></returns>
        public static IDataProvider PosProvider(string server,string USER,string PWD,string ProviderName)
        {
            // The values are stored before the factory call, so they stay stored even if the
            // factory throws.
            dns = server;
            user = USER;
            pwd = PWD;
            providerName = ProviderName;
            return ServerProviderFactory.GetDataprovider(dns, user, pwd, providerName);
        }

        /// <summary>
        /// Runs the query on the stored server without logging.
        /// </summary>
        public static DataTable SelectAll(string sql)
        {
            IDataProvider objProvider = PosProvider(dns,user,pwd,providerName);
            return objProvider.ExecuteTable(sql);
        }
        public static IDataParameter[] ExecuteProcedure(IDataProvider _provider, string proName, string ParamStr)
        {
            return _provider.ExecuteProcedure(proName, ParamStr);
        }
        public static DataTable SelectAll(string sql, object arg)
        {
            LogHelper.Info("SQL", sql, arg, "");
            IDataProvider _provider = PosProvider(dns, user, pwd, providerName);
            return _provider.ExecuteTable(sql, arg);
        }
        public static DataTable SelectAll(string sql, object arg, bool writeLog)
        {
            if (writeLog)
            {
                LogHelper.Info("SQL", sql, arg, "");
            }

            IDataProvider _provider = PosProvider(dns, user, pwd, providerName);
            return _provider.ExecuteTable(sql, arg);
        }

        /// <summary>
        /// The SQL dialect comes from DbUtils.GetCurrentDbType, not from the providerName stored
        /// here. For MySQL, minsize 11 and maxsize 20 give "LIMIT 10,10"; minsize 30 and maxsize 20
        /// clamp the count to 0 and give "LIMIT 29,0". The ROWNUM path uses the aliases t_rn and
        /// rn_, so rows come back with an extra rn_ column.
        /// </summary>
        public static DataTable SelectRN(string sql, object arg, int minsize, int maxsize)
        {
            if (DbUtils.GetCurrentDbType() == DbType.MySql)
            {
                int firstRow = Math.Max(minsize, 1);
                sql = sql + " LIMIT " + (firstRow - 1) + "," + Math.Max(maxsize - firstRow + 1, 0);
            }
            else
            {
                sql = "SELECT * from (SELECT t_rn.*, ROWNUM rn_ FROM (" + sql + " ) t_rn WHERE ROWNUM <=" + maxsize + ") WHERE rn_ >=" + minsize;
            }
            LogHelper.Info("SQL", sql, arg, "");
            IDataProvider _provider = PosProvider(dns, user, pwd, providerName);
            return _provider.ExecuteTable(sql, arg);
        }
        /// <summary>
        /// Always logs; the four-argument overload lets the caller skip logging.
        /// </summary>
        public static int InsertOrUpdateSql(IDataProvider _provider, string sql, object arg)
        {
            LogHelper.Info("SQL", sql, arg, "");
            return _provider.ExecuteNonQuery(sql, arg);
        }
        public static int InsertOrUpdateSql(IDataProvider _provider, string sql, object arg, bool writeLog)
        {
            if (writeLog)
            {
                LogHelper.Info("SQL", sql, arg, "");
            }
            return _provider.ExecuteNonQuery(sql, arg);
        }

        /// <summary>
        /// Failures are logged and rolled back, not rethrown; the result is 0 unless the commit
        /// itself fails after the statement has run.
        /// </summary>
        public static int InsertOrUpdateSqlWithTran(string sql, object arg)
        {
            IDataProvider _provider = PosProvider(dns, user, pwd, providerName);
            int retCount = 0;
            try
            {
                _provider.BeginTransaction();
                retCount = ServerDbHelper.InsertOrUpdateSql(_provider, sql, arg);
                _provider.CommitTransaction();
            }
            catch (Exception E)
            {
                LogHelper.Error("InsertOrUpdateSqlWithTran", E);
                _provider.AbortTransaction();
            }

            return retCount;
        }
        public static int InsertOrUpdateSqlWithTran(string sql, object arg, bool writeLog)
        {
            IDataProvider _provider = PosProvider(dns, user, pwd, providerName);
            int retCount = 0;
            try
            {
                _provider.BeginTransaction();
                retCount = ServerDbHelper.InsertOrUpdateSql(_provider, sql, arg, writeLog);
                _provider.CommitTransaction();
            }
            catch (Exception E)
            {
                LogHelper.Error("InsertOrUpdateSqlWithTran", E);
                _provider.AbortTransaction();
            }

            return retCount;
        }
        public static int DeleteSql(IDataProvider _provider, string sql, object arg)
        {
            LogHelper.Info("SQL", sql, arg, "");
            return _provider.ExecuteNonQuery(sql, arg);
        }
        /// <summary>
        /// Follows the same begin/commit/abort pattern and returns the same 0-on-failure result as
        /// InsertOrUpdateSqlWithTran.
        /// </summary>
        public static int DeleteSqlWithTran(string sql, object arg)
        {
            IDataProvider _provider = PosProvider(dns, user, pwd, providerName);
            int retCount = 0;
            try
            {
                _provider.BeginTransaction();
                retCount = ServerDbHelper.DeleteSql(_provider, sql, arg);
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
        /// The IsTransaction guards make repeated Begin calls, and Commit or RollBack calls with no
        /// open transaction, do nothing.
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
