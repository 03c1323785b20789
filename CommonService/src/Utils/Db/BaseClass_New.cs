/*
 * Builds IDataProvider objects for the application's databases from connection details found in
 * app settings, in the SYSTEMINFO table, or in a platform web service, and turns those details
 * into provider-specific connection strings. Each GetDataprovider variant starts from some entry
 * point: a cached provider, the BaseClass provider, or the SERVER, USER and PWD settings. It
 * fetches a DSN, a user, a password and a type code, then calls InitProvider or InitProvider_YUN.
 * Those two map the code to a class name through GetProviderName and create the class by
 * reflection. Most variants share the static DbConnInfo dictionary under lockObj and fill it only
 * while its entry count is below their own threshold, so whichever variant loads first decides
 * what the others find. The first two variants also keep a built provider in CacheProc.
 */
using CommonService.Cache;
using DataProvider;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Reflection;
using System.Text;
using BaseUtilsNew;
using CommonService.Utils.Common;
using CommonService.Utils.Crypto;
using Evvonex.Base.Crypto;

namespace CommonService.Utils.Db
{
    /// <summary>
    /// 数据连接基类
    /// 我们的做法是：框架不间断的运行，我们只需要访问数据的时候才更新连接
    /// 这样可以保证服务端基本上没有什么压力
    /// </summary>
    public class BaseClass_New
    {
        /// <summary>
        /// Keys are either (int)DbConnection values such as BFPOS and HQ, or numeric SYSTEMINFO IDs
        /// such as 500 or 500007. The dictionary is created lazily under lockObj. Each loader
        /// reloads only while Count is below its own threshold (1, 2 or 6), or, in the store
        /// variant, only when it is empty. Entries written by one variant therefore change what the
        /// others do.
        /// </summary>
        public static Dictionary<int, DbConnectionInfo> DbConnInfo;
        /// <summary>
        /// Decrypts the VAL column when it comes back as a byte array. Each SYSTEMINFO read first
        /// takes VAL as a string and replaces it with this result only if both the cast and the
        /// decryption succeed.
        /// </summary>
        static DbCryptoContext _dc = new DbCryptoContext(CipherDB.BF8_DES);
        /// <summary>
        /// Guards DbConnInfo. The nested lock(lockObj) blocks inside the loaders re-enter the
        /// monitor this thread already holds, so they do not block.
        /// </summary>
        private static object lockObj = new object();
        /// <summary>
        /// A single instance avoids the repeated sequences that Random objects created in quick
        /// succession can produce.
        /// </summary>
        private static Random randomObj = new Random();
        /// <summary>
        /// 生成TimestampID
        /// </summary>
        /// <returns></returns>
        public static string GenerateTimestampId()
        {
            // One shared Random is used for every call.
            Random random = randomObj;
            // Local time to the millisecond, always 17 digits; a time of 14:05:09.123, for
            // example, ends the stamp with 140509123.
            string timestamp = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            string randomNumber;
            // Random is not thread-safe, so Next runs under a lock on the shared instance.
            lock (randomObj)
            {
                // Next(1, 1000) yields 1 to 999 with no zero padding, so the id is 18 to 20
                // characters long: a draw of 7 appends "7" and a draw of 345 appends "345". Two
                // calls in the same millisecond that draw the same number return the same id.
                randomNumber = random.Next(1, 1000).ToString();
            }
            return timestamp + randomNumber;
        }
        /// <summary>
        /// 获取当前默认数据库类型根据数据库连接判断，兼容之前
        /// </summary>
        /// <returns></returns>
        public static DbType GetCurrentDbType()
        {
            // The upper-cased providerName setting is tested against the keywords in this order,
            // with Oracle as the fallback. For example, "DataProvider.MySqlDataProvider" contains
            // "MYSQL" and yields DbType.MySql. A missing setting leaves strServer null, and the
            // ToUpper call throws.
            string strServer = ConfigurationManager.AppSettings["providerName"];
            if (strServer.ToUpper().IndexOf("SQLSERVER") > 0)
            {
                return DbType.SqlServer;
            }
            if (strServer.ToUpper().IndexOf("MYSQL") > 0)
            {
                return DbType.MySql;
            }
            if (strServer.ToUpper().IndexOf("SQLITE") > 0)
            {
                return DbType.Sqlite;
            }
            if (strServer.ToUpper().IndexOf("POSTGRESQL") > 0)
            {
                return DbType.PostgreSQL;
            }
            if (strServer.ToUpper().IndexOf("SYBASE") > 0)
            {
                return DbType.Sybase;
            }
            // Any provider name without one of the keywords above, including an Oracle provider
            // name, ends here.
            return DbType.Oracle;
        }
        /// <summary>
        /// 获取当前数据库类型选择重点
        /// 常见的数据库连接字符串 
        /// Sql server直接连接 Data Source=127.0.0.1; Initial Catalog=data;
        /// SQLite直接连接 Data Source=127.0.0.1;Version=3;UTF8Encoding=True;数据文件为test.db3;默认当前EXE目录下的.\\Database\\test.db3
        /// MySql Server=127.0.0.1;Port=3306;DataBase=test;Uid=root;Pwd=系统密码;Charset=utf8;
        /// PostgreSQL Server=127.0.0.1;Port=5432;User Id=openpg;Password=系统密码;Database=dbtest;Pooling=true;Charset='utf8';
        /// Oracle Data Source=127.0.0.1:1521/服务名;User ID=下面的hrs;Password=密码;Integrated Security=no; Provider=OraOLEDB.Oracle;Initial Catalog=dbtest;Unicode=True
        /// Sybase Provider=Sybase.ASEOLEDBProvider.2;AseNetworkProtocol=TLI;AseServerName=AS0;Location=1;Initial Catalog=DBNAME;Connection Timeout=5;FlatQuery=select 1;Persist Security Info=True;Auto Translate=True;Data Source=127.0.0.1;Port=5000;Database=数据库名;User ID=admin;Password=密码;Charset=cp850;
        /// </summary>
        /// <param name="_dbType"></param>
        /// <returns></returns>
        public static string GetProviderName(int _dbType)
        {
            // Maps the numeric DB_TYPE code to a class in the DataProvider assembly: 0 MySql, 1
            // SqlServer, 2 SQLite, 4 PostgreSql, 5 PolarDB Oracle, 6 Sybase. Code 3, which the
            // loaders use as their default before a row is read, falls to the Oracle provider, as
            // does any other value such as -1 or 7.
            string ProviderName = string.Empty;
            if (_dbType == 0)
            {
                ProviderName = "DataProvider.MySqlDataProvider";
            }
            else if (_dbType == 1)
            {
                ProviderName = "DataProvider.SqlServerDataProvider";
            }
            else if (_dbType == 2)
            {
                ProviderName = "DataProvider.SQLiteDataProvider";
            }
            else if (_dbType == 4)
            {
                ProviderName = "DataProvider.PostgreSqlDataProvider";
            }
            else if (_dbType == 5)
            {
                ProviderName = "DataProvider.PolarDBOracleProvider";
            }
            else if (_dbType == 6)
            {
                ProviderName = "DataProvider.SybaseAseClientDataProvider";
            }
            else
            {
                ProviderName = "DataProvider.OracleDataProvider";
            }
            return ProviderName;
        }

        /// <summary>
        /// 访问系统数据库
        /// </summary>
        /// <returns></returns>
        public static DataProvider.IDataProvider GetDataprovider(DbConnection dbname)
        {
            IDataProvider dataprovider = null;
            // The cache key does not include dbname, so once a provider is cached under
            // "dataprovider", every dbname receives that same provider.
            dataprovider = CommonService.Cache.CacheProc.GetCache<IDataProvider>("dataprovider", "");
            if (dataprovider != null)
            {
                return dataprovider;
            }
            try
            {
                // These defaults survive only when SYSTEMINFO returns no row. In that case no
                // provider is built, and null is returned without being cached.
                string dsn = "";
                string user = "";
                string pwd = ""; //要加密存储到数据库
                int _dbType = 3;

                // 旧的写法替换为新的写法。转换为字典
                IDataProvider provider = BaseClass.GetDataprovider(dbname);
                // The query runs on whatever provider BaseClass.GetDataprovider returns for
                // dbname. It reads the row with ID 500, whose MC, VAL, CONN_STR and DB_TYPE
                // columns hold the user, password, DSN and type code.
                StringBuilder sqlstr = new StringBuilder();
                Object pars = new Object();
                sqlstr.Length = 0;
                sqlstr.Append("select MC,VAL,DB_TYPE,CONN_STR from SYSTEMINFO");
                sqlstr.Append(" where ID=:ID  ");
                pars = new { ID = 500 };
                // The anonymous object supplies the :ID parameter. The placeholder is handed
                // unchanged to the provider that BaseClass returned.
                DataTable systemInfo = provider.ExecuteTable(sqlstr.ToString(), pars);
                if (systemInfo != null && systemInfo.Rows.Count > 0)
                {
                    user = DbUtils.GetString(systemInfo.Rows[0]["MC"]);
                    // VAL is read as a string first, so a plain-text password still works. If the
                    // column holds bytes, the DecFromByte call below replaces it; a failed cast or
                    // decryption leaves the string value in place.
                    pwd = DbUtils.GetString(systemInfo.Rows[0]["VAL"]);
                    dsn = DbUtils.GetString(systemInfo.Rows[0]["CONN_STR"]);
                    _dbType = DbUtils.GetInt(systemInfo.Rows[0]["DB_TYPE"]);
                    try
                    {
                        pwd = _dc.DecFromByte((byte[])systemInfo.Rows[0]["VAL"]);
                    }
                    catch
                    { }

                    // The provider is built from the row's own type code, so it can target a
                    // different kind of database than the one that holds SYSTEMINFO.
                    dataprovider = InitProvider(dsn, user, pwd, _dbType);

                }

            }
            catch (Exception ex)
            {
            }
            // Any exception above, from the query or from the reflection in InitProvider, is
            // swallowed and leaves dataprovider null. A failure is therefore never cached and is
            // tried again on the next call.
            if (dataprovider != null)
            {
                //只存储正确的数据库驱动
                CommonService.Cache.CacheProc.AddCache("dataprovider", 360, dataprovider, "");
            }

            return dataprovider;

        }


        /// <summary>
        /// 管理数据库和网站数据库模式
        /// </summary>
        /// <returns></returns>
        public static DataProvider.IDataProvider GetDataprovider1(DbConnection dbname)
        {
            IDataProvider dataprovider = null;
            // Uses its own key, "dataprovider1", again without dbname. Once a provider is stored,
            // every dbname receives it for as long as the cache holds it.
            dataprovider = CommonService.Cache.CacheProc.GetCache<IDataProvider>("dataprovider1", "");
            if (dataprovider != null)
            {
                return dataprovider;
            }
            try
            {
                var dsn = "";
                var user = "";
                var pwd = "";//要加密存储到数据库
                var _dbType = 3;

                // The same ID 500 read as in GetDataprovider, made through the BaseClass provider
                // for dbname.
                IDataProvider provider = BaseClass.GetDataprovider(dbname);
                StringBuilder sqlstr = new StringBuilder();
                Object pars = new Object();
                sqlstr.Length = 0;
                sqlstr.Append("select MC,VAL,DB_TYPE,CONN_STR from SYSTEMINFO");
                sqlstr.Append(" where ID=:ID  ");
                pars = new { ID = 500 };
                DataTable systemInfo = provider.ExecuteTable(sqlstr.ToString(), pars);
                if (systemInfo != null && systemInfo.Rows.Count > 0)
                {
                    user = DbUtils.GetString(systemInfo.Rows[0]["MC"]);
                    pwd = DbUtils.GetString(systemInfo.Rows[0]["VAL"]);
                    dsn = DbUtils.GetString(systemInfo.Rows[0]["CONN_STR"]);
                    _dbType = DbUtils.GetInt(systemInfo.Rows[0]["DB_TYPE"]);
                    try
                    {
                         pwd = _dc.DecFromByte((byte[])systemInfo.Rows[0]["VAL"]);
                    }
                    catch
                    { }

                }

                // The dictionary is filled only while it holds fewer than two entries. Once BFPOS
                // and HQ are present, or any two entries written by another variant, this block is
                // skipped and the provider is built from the stored entry.
                lock (lockObj)
                {
                if (DbConnInfo == null)
                {
                    DbConnInfo = new Dictionary<int, DbConnectionInfo>();
                }

                if (DbConnInfo.Count < 2)
                {
                    lock (lockObj)
                    {
                        //第一步加载访问系统的数据库
                        string ProviderName = GetProviderName(_dbType);
                        Type type = Type.GetType(ProviderName + ",DataProvider");

                        // Removing before adding keeps Dictionary.Add from throwing on a key
                        // already present, for example when another variant left a single entry
                        // and Count stayed below two.
                        if (DbConnInfo.ContainsKey((int)DbConnection.BFPOS))
                        {
                            DbConnInfo.Remove((int)DbConnection.BFPOS);
                        }

                        var _pwd = ConfigurationManager.AppSettings["PWD"];
                        //数据库密码加密处理
                        if (!string.IsNullOrEmpty(_pwd))
                        {
                            Security sp = new Security();
                            try
                            {
                                _pwd = sp.Decrypt(_pwd);
                            }
                            catch
                            { }
                        }
                        // The BFPOS entry uses the SYSTEMINFO password, as dp1 just below does.
                        DbConnInfo.Add((int)DbConnection.BFPOS, new DbConnectionInfo { dsn = dsn, mc = user, psw = pwd, dbType = _dbType });
                        //该方法内部做了加密处理
                        IDataProvider dp1 = InitProvider(dsn, user, pwd, _dbType);


                        //第二步加载表
                        if (DbConnInfo.ContainsKey((int)DbConnection.HQ))
                        {
                            DbConnInfo.Remove((int)DbConnection.HQ);
                        }
                        // HQ receives the same DSN, user, password and type code as BFPOS, so in
                        // this variant both keys reach the database named in SYSTEMINFO.
                        DbConnInfo.Add((int)DbConnection.HQ, new DbConnectionInfo { dsn = dsn, mc = user, psw = pwd, dbType = _dbType });


                        if (dbname == DbConnection.BFPOS)
                        {
                            dataprovider = dp1;
                            // Returning from inside try still runs the finally block, so dp1 is
                            // also cached under "dataprovider1".
                            return dataprovider;
                        }
                    }
                }

                // A dbname without an entry makes the indexer throw KeyNotFoundException. The
                // catch below swallows it, and the method returns null.
                DbConnectionInfo connInfo = DbConnInfo[(int)dbname];
                dataprovider = InitProvider(connInfo.dsn, connInfo.mc, connInfo.psw, connInfo.dbType);
                }

            }
            catch (Exception ex)
            {
            }
            finally
            {
                // The finally runs on every exit, including the early return and the swallowed
                // exceptions, and stores only a non-null provider.
                if (dataprovider != null)
                {
                    //只存储正确的数据库驱动
                    CommonService.Cache.CacheProc.AddCache("dataprovider1", 360, dataprovider, "");
                }
            }

            return dataprovider;

        }

        /// <summary>
        /// 强制添加POS总部库和DBlink访问方式兼容2种模式  2022关闭    1.管理数据库和总部数据库一体模式  2.DBLink  
        /// </summary>
        /// <returns></returns>
        public static DataProvider.IDataProvider GetDataprovider2(DbConnection dbname)
        {
            // Unlike the two methods above, this one has no try/catch and no cache. A failed
            // query, a missing key or a reflection error reaches the caller, and every call goes
            // through InitProvider or BaseClass.InitProvider again.
            lock (lockObj)
            {
            if (DbConnInfo == null)
            {
                DbConnInfo = new Dictionary<int, DbConnectionInfo>();
            }

            // Loads only while fewer than two entries exist. BFPOS comes from the SERVER, USER and
            // PWD settings; HQ comes from the SYSTEMINFO row with ID 500, read through that BFPOS
            // database.
            if (DbConnInfo.Count < 2)
            {
                lock (lockObj)
                {
                    var dsn = "";
                    var user = "";
                    var pwd = "";//要加密存储到数据库
                    int _dbType = 3;

                    //第1步先加载HQ的信息,dblink使用端口号不带库的方式
                    //适用于dblink名为sqlserver_db的dblink    
                    var hq_server = ConfigurationManager.AppSettings["SERVER"];
                    var provider_name = ConfigurationManager.AppSettings["providerName"];
                    var hq_user = ConfigurationManager.AppSettings["USER"];
                    var hq_pwd = ConfigurationManager.AppSettings["PWD"];
                    // The BFPOS entry stores this DbType enum value cast to int rather than a
                    // GetProviderName code. The entry is read back only through
                    // BaseClass.InitProvider, which takes no type code.
                    var _hq_dbType = GetCurrentDbType();//当前数据库类型

                    if (DbConnInfo.ContainsKey((int)DbConnection.BFPOS))
                    {
                        DbConnInfo.Remove((int)DbConnection.BFPOS);
                    }

                    //数据库密码加密处理
                    if (!string.IsNullOrEmpty(hq_pwd))
                    {
                        // PWD may be stored encrypted. If Security.Decrypt throws, the setting is
                        // used as it stands, so a plain-text password works too.
                        Security sp = new Security();
                        try
                        {
                            hq_pwd = sp.Decrypt(hq_pwd);
                        }
                        catch
                        { }
                    }
                    DbConnInfo.Add((int)DbConnection.BFPOS, new DbConnectionInfo { dsn = hq_server, mc = hq_user, psw = hq_pwd, dbType = (int)_hq_dbType });
                    //该方法内部做了加密处理
                    IDataProvider dp1 = BaseClass.InitProvider(hq_server, hq_user, hq_pwd);

                    StringBuilder sqlstr = new StringBuilder();
                    sqlstr.Length = 0;
                    sqlstr.Append("select MC,VAL,DB_TYPE,CONN_STR from SYSTEMINFO");
                    sqlstr.Append(" where ID=:ID  ");
                    Object pars = new Object();
                    pars = new { ID = 500 };
                    // The query runs on dp1, the database named by the app settings, not on the
                    // database being looked up.
                    DataTable systemInfo = dp1.ExecuteTable(sqlstr.ToString(), pars);
                    if (systemInfo != null && systemInfo.Rows.Count > 0)
                    {
                        user = DbUtils.GetString(systemInfo.Rows[0]["MC"]);
                        pwd = DbUtils.GetString(systemInfo.Rows[0]["VAL"]);
                        dsn = DbUtils.GetString(systemInfo.Rows[0]["CONN_STR"]);
                        _dbType = DbUtils.GetInt(systemInfo.Rows[0]["DB_TYPE"]);
                        try
                        {
                            pwd = _dc.DecFromByte((byte[])systemInfo.Rows[0]["VAL"]);
                        }
                        catch
                        { }

                    }


                    //第二步加载表
                    IDataProvider dp2 = InitProvider(dsn, user, pwd,_dbType);
                    if (DbConnInfo.ContainsKey((int)DbConnection.HQ))
                    {
                        DbConnInfo.Remove((int)DbConnection.HQ);
                    }
                    DbConnInfo.Add((int)DbConnection.HQ, new DbConnectionInfo { dsn = dsn, mc = user, psw = pwd, dbType = _dbType });
                    // DbUtils.iDbType is set to the HQ type code as a side effect, and only on a
                    // call that performs the load.
                    DbUtils.iDbType = _dbType;

                    // BFPOS is the app-setting database on the load call and on later calls.
                    if (dbname == DbConnection.BFPOS)
                    {
                        return dp1;
                    }
                }
            }
            // After the load, or when at least two entries already exist, dbname is looked up
            // directly. A dbname whose entry no variant has written makes the indexer throw.
            DbConnectionInfo connInfo = DbConnInfo[(int)dbname];
            // The BFPOS entry holds the SERVER setting in its "host,port,db" form, which
            // BaseClass.InitProvider reads, as for dp1 above.
            if (dbname == DbConnection.BFPOS)
            {
                return BaseClass.InitProvider(connInfo.dsn, connInfo.mc, connInfo.psw);
            }
            return InitProvider(connInfo.dsn, connInfo.mc, connInfo.psw, connInfo.dbType);
            }
        }

        /// <summary>
        /// 强制添加POS总部库和DBlink访问方式兼容2种模式  2022关闭    1.管理数据库和总部数据库一体模式  2.DBLink  
        /// 动态库关联模式 2021.11.15
        /// </summary>
        /// <returns></returns>
        public static DataProvider.IDataProvider GetDataprovider_storeId1(DbConnection dbname, string storeId = "-1")
        {
            // Store rows use the SYSTEMINFO ID "500" followed by the store number padded to at
            // least three digits: storeId "7" gives "500007", and "1234" gives "5001234" because
            // PadLeft never truncates. The default "-1", zero, null or a non-numeric value leaves
            // sysid at "500", since a failed TryParse sets _storeId to 0.
            string sysid = "500";
            int _storeId = -1;
            int.TryParse(storeId, out _storeId);
            if (_storeId > 0)
            {
                sysid = "500" + _storeId.ToString().PadLeft(3, '0');
            }

            lock (lockObj)
            {
            if (DbConnInfo == null)
            {
                DbConnInfo = new Dictionary<int, DbConnectionInfo>();
            }

            // Reloads while fewer than six entries exist. This method adds only BFPOS and HQ, so
            // it reloads on every call unless other code has stored six or more entries. Each
            // reload replaces HQ with the row for the current store.
            if (DbConnInfo.Count < 6)
            {
                lock (lockObj)
                {
                    var dsn = "";
                    var user = "";
                    var pwd = "";//要加密存储到数据库
                    int _dbType = 3;


                    //第1步先加载HQ的信息,dblink使用端口号不带库的方式
                    //适用于dblink名为sqlserver_db的dblink    
                    var hq_server = ConfigurationManager.AppSettings["SERVER"];
                    var provider_name = ConfigurationManager.AppSettings["providerName"];
                    var hq_user = ConfigurationManager.AppSettings["USER"];
                    var hq_pwd = ConfigurationManager.AppSettings["PWD"];
                    var _hq_dbType = GetCurrentDbType();//当前数据库类型

                    if (DbConnInfo.ContainsKey((int)DbConnection.BFPOS))
                    {
                        DbConnInfo.Remove((int)DbConnection.BFPOS);
                    }

                    //数据库密码加密处理
                    if (!string.IsNullOrEmpty(hq_pwd))
                    {
                        Security sp = new Security();
                        try
                        {
                            hq_pwd = sp.Decrypt(hq_pwd);
                        }
                        catch
                        { }
                    }

                    // Same BFPOS load as in GetDataprovider2: the app-setting credentials, PWD
                    // decrypted when possible, and the DbType cast to int.
                    DbConnInfo.Add((int)DbConnection.BFPOS, new DbConnectionInfo { dsn = hq_server, mc = hq_user, psw = hq_pwd, dbType = (int)_hq_dbType });
                    //该方法内部做了加密处理
                    IDataProvider dp1 = BaseClass.InitProvider(hq_server, hq_user, hq_pwd);

                    StringBuilder sqlstr = new StringBuilder();
                    sqlstr.Length = 0;
                    sqlstr.Append("select MC,VAL,DB_TYPE,CONN_STR from SYSTEMINFO");
                    sqlstr.Append(" where ID=:ID  ");
                    Object pars = new Object();
                    // ID is passed as the string sysid, for example "500007". If no row matches,
                    // dp2 and the HQ entry are built from empty values and type code 3, which
                    // GetProviderName maps to Oracle.
                    pars = new { ID = sysid };
                    DataTable systemInfo = dp1.ExecuteTable(sqlstr.ToString(), pars);
                    if (systemInfo != null && systemInfo.Rows.Count > 0)
                    {
                        user = DbUtils.GetString(systemInfo.Rows[0]["MC"]);
                        pwd = DbUtils.GetString(systemInfo.Rows[0]["VAL"]);
                        dsn = DbUtils.GetString(systemInfo.Rows[0]["CONN_STR"]);
                        _dbType = DbUtils.GetInt(systemInfo.Rows[0]["DB_TYPE"]);
                        try
                        { pwd = _dc.DecFromByte((byte[])systemInfo.Rows[0]["VAL"]); }
                        catch
                        { }

                    }

                    //第二步加载表
                    IDataProvider dp2 = InitProvider(dsn, user, pwd,_dbType);
                    if (DbConnInfo.ContainsKey((int)DbConnection.HQ))
                    {
                        DbConnInfo.Remove((int)DbConnection.HQ);
                    }
                    DbConnInfo.Add((int)DbConnection.HQ, new DbConnectionInfo { dsn = dsn, mc = user, psw = pwd, dbType = _dbType });

                    DbUtils.iDbType = _dbType;
                    if (dbname == DbConnection.BFPOS)
                    {
                        return dp1;
                    }

                }
            }

            // Built from the stored entry, so for HQ the result points at the store database that
            // the most recent load wrote.
            DbConnectionInfo connInfo = DbConnInfo[(int)dbname];
            return InitProvider(connInfo.dsn, connInfo.mc, connInfo.psw, connInfo.dbType);
            }
        }


        /// <summary>
        /// 门店分库
        /// </summary>
        /// <returns></returns>
        public static DataProvider.IDataProvider GetDataprovider_storeId(DbConnection dbname, string storeId)
        {
            //2022版中DbConnection.HQ=分店库
            string sysid = "500";
            // Per-store lookup is switched on only when POSDB_FD is "Y" in any letter case;
            // otherwise every store maps to ID 500. This method keys the dictionary by the numeric
            // SYSTEMINFO ID itself, for example 500 or 500007.
            string post_fd = System.Configuration.ConfigurationManager.AppSettings["POSDB_FD"];
            if (!string.IsNullOrEmpty(post_fd) && post_fd.ToUpper() == "Y")
            {
                int _storeId = -1;
                int.TryParse(storeId, out _storeId);
                if (_storeId > 0)
                {
                    sysid = "500" + _storeId.ToString().PadLeft(3, '0');
                }
            }
            lock (lockObj)
            {
            DbConnectionInfo connInfo = null;
            if (DbConnInfo == null)
            {
                DbConnInfo = new Dictionary<int, DbConnectionInfo>();
            }
            // Any existing entry, including BFPOS or HQ entries left by another variant, means the
            // store rows count as loaded, and no query runs.
            if (DbConnInfo.Count > 0)
            {
                try
                {
                    // int.Parse cannot fail here, because sysid is built only from digits. A store
                    // without an entry makes the indexer throw; the error is logged and null is
                    // returned.
                    connInfo = DbConnInfo[int.Parse(sysid)];
                }
                catch (Exception ex)
                {
                    LogHelper.Error("未找到（" + sysid + "）分店库配置！", ex);
                    return null;
                }
                // An entry with an empty DSN falls back to the ID 500 entry. If 500 is missing,
                // the store's own entry is read again, so the empty DSN stays.
                if (connInfo == null || string.IsNullOrEmpty(connInfo.dsn))
                {
                    //缺少分店库配置信息，取总部库
                    try
                    {
                        connInfo = DbConnInfo[500];
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error("未找到（500）分店库配置！", ex);
                        connInfo = DbConnInfo[int.Parse(sysid)];
                    }

                }
                if (connInfo != null && !string.IsNullOrEmpty(connInfo.dsn))
                {
                    return InitProvider(connInfo.dsn, connInfo.mc, connInfo.psw, connInfo.dbType);
                }
                else
                {
                    // With no usable DSN, a provider is still built from a blank DbConnectionInfo.
                    // Its dbType of 0 maps to the MySql provider, and the connection string
                    // becomes just ";User Id=;Password=;".
                    connInfo = new DbConnectionInfo();
                    return InitProvider(connInfo.dsn, connInfo.mc, connInfo.psw, connInfo.dbType);
                }
            }
            else
            {
                // First load: every SYSTEMINFO row whose ID starts with 500 is read through the
                // app-settings database and stored under its numeric ID.
                lock (lockObj)
                {
                    var dsn = "";
                    var user = "";
                    var pwd = "";//要加密存储到数据库
                    int _dbType = 3;
                    int store_id = 500;


                    //第1步先加载HQ的信息,dblink使用端口号不带库的方式
                    //适用于dblink名为sqlserver_db的dblink    
                    var hq_server = ConfigurationManager.AppSettings["SERVER"];
                    var provider_name = ConfigurationManager.AppSettings["providerName"];
                    var hq_user = ConfigurationManager.AppSettings["USER"];
                    var hq_pwd = ConfigurationManager.AppSettings["PWD"];
                    var _hq_dbType = GetCurrentDbType();//当前数据库类型

                    if (DbConnInfo.ContainsKey((int)DbConnection.BFPOS))
                    {
                        DbConnInfo.Remove((int)DbConnection.BFPOS);
                    }

                    //数据库密码加密处理
                    if (!string.IsNullOrEmpty(hq_pwd))
                    {
                        Security sp = new Security();
                        try
                        {
                            hq_pwd = sp.Decrypt(hq_pwd);
                        }
                        catch
                        { }
                    }

                    //该方法内部做了加密处理
                    IDataProvider dp1 = BaseClass.InitProvider(hq_server, hq_user, hq_pwd);

                    StringBuilder sqlstr = new StringBuilder();
                    sqlstr.Length = 0;
                    sqlstr.Append("select MC,VAL,DB_TYPE,CONN_STR,ID from SYSTEMINFO");
                    // One LIKE query returns the head-office row 500 together with every store
                    // row, such as 500007.
                    sqlstr.Append(" where ID LIKE '500%'");
                    Object pars = new Object();
                    pars = new { ID = sysid };
                    DataTable systemInfo = dp1.ExecuteTable(sqlstr.ToString(), pars);
                    if (systemInfo != null && systemInfo.Rows.Count > 0)
                    {
                        // Each row sets all five locals before it is stored, and its entry
                        // replaces any existing entry with the same ID.
                        for (int i = 0; i < systemInfo.Rows.Count; i++)
                        {
                            user = DbUtils.GetString(systemInfo.Rows[i]["MC"]);
                            pwd = DbUtils.GetString(systemInfo.Rows[i]["VAL"]);
                            dsn = DbUtils.GetString(systemInfo.Rows[i]["CONN_STR"]);
                            _dbType = DbUtils.GetInt(systemInfo.Rows[i]["DB_TYPE"]);
                            store_id = DbUtils.GetInt(systemInfo.Rows[i]["ID"]);
                            try
                            { pwd = _dc.DecFromByte((byte[])systemInfo.Rows[i]["VAL"]); }
                            catch
                            { }

                            if (DbConnInfo.ContainsKey(store_id))
                            {
                                DbConnInfo.Remove(store_id);
                            }
                            DbConnInfo.Add(store_id, new DbConnectionInfo { dsn = dsn, mc = user, psw = pwd, dbType = _dbType });
                        }
                    }

                }
                // Unlike the branch above, a missing key is not caught here: if no row matched
                // sysid, the indexer throws KeyNotFoundException to the caller.
                connInfo = DbConnInfo[int.Parse(sysid)];
                if (connInfo != null && !string.IsNullOrEmpty(connInfo.dsn))
                {
                    // iDbType is updated only when the chosen entry has a DSN, but a provider is
                    // returned in both cases.
                    DbUtils.iDbType = connInfo.dbType;
                }
                return InitProvider(connInfo.dsn, connInfo.mc, connInfo.psw, connInfo.dbType);
            }
            }
        }





        /// <summary>
        /// 通过接口实现
        /// </summary>
        /// <param name="dbname"></param>
        /// <returns></returns>
        public static DataProvider.IDataProvider GetDataprovider_Platform(DbConnection dbname)
        {
            lock (lockObj)
            {
            if (DbConnInfo == null)
            {
                DbConnInfo = new Dictionary<int, DbConnectionInfo>();
            }
            // Loads only when the dictionary is empty; any entry, from this variant or another,
            // skips the web-service call.
            if (DbConnInfo.Count < 1)
            {
                lock (lockObj)
                {
                    var dsn = "";
                    var user = "";
                    var pwd = "";//要加密存储到数据库
                    int _dbType = 3;
                    //平台车怎么提供客户端访问呢
                    //默认有一台平台，存储系统ID配置文件
                    //ini中配置平台Webserver
                    //ini中配置账套 系统ID；授权码；密匙
                    //平台配置内容：系统ID,授权码，系统名称，访问制定连接串，授权截止日期，当前统计时间，企业名称
                    var config_api_url = ConfigurationManager.AppSettings["configUrl"];
                    var config_appkey = ConfigurationManager.AppSettings["configAppKey"];
                    var config_secret = ConfigurationManager.AppSettings["configSecret"];
                    int sysid = 500;
                    // TryParse overwrites the 500 default. A non-numeric configSysid sets sysid to
                    // 0, which then matches no item in the reply.
                    var config_sysid = ConfigurationManager.AppSettings["configSysid"];
                    if (!string.IsNullOrEmpty(config_sysid))
                    {
                        int.TryParse(config_sysid, out sysid);
                    }
                    // All four settings are required; if any is missing, the error is logged and
                    // null is returned before any request is sent.
                    if (string.IsNullOrEmpty(config_api_url) || string.IsNullOrEmpty(config_appkey) || string.IsNullOrEmpty(config_secret) || string.IsNullOrEmpty(config_sysid))
                    {
                        LogHelper.Error("", "获取平台配置", "webconfig参数配置错误！", "");
                        return null;
                    }
                    PlatformService.Data.PlatformData_SystemInfo.PlatformData_SystemInfo_Request model = new PlatformService.Data.PlatformData_SystemInfo.PlatformData_SystemInfo_Request()
                    {
                        sysId = sysid.ToString()
                    };

                    // A null result is treated as failure and logged with error_msg. Otherwise the
                    // result is a string that is DES-decrypted with configSecret and parsed as a
                    // JSON list of system entries.
                    var ret = NetUtils.PlatformBase_Util("", "", "BFPLAT.BFLIB.DBLINKINFO.GETLIST", model, out var error_msg, config_api_url, config_appkey, config_secret);
                    if (ret != null)
                    {
                        var rest = (string)ret;
                        rest = EncryptUtils.DesDecrypt(rest, config_secret);
                        var rets = JsonHelper.FromJson<List<PlatformService.Data.PlatformData_SystemInfo.PlatformData_SystemInfo_Reponse>>(rest);
                        // When several items carry the same sysid, the last one wins. If none
                        // matches, the locals keep their empty values and type code 3, so an
                        // Oracle provider is built from an empty DSN, and the HQ entry stores
                        // those empty values.
                        foreach (var item in rets)
                        {
                            if (item.sysid == sysid)
                            {
                                user = item.userName;
                                pwd = item.password;
                                dsn = item.connStr;
                                _dbType = item.dbType;
                            }
                        }
                    }
                    else
                    {
                        LogHelper.Error("", "获取平台配置", "接口返回错误！" + error_msg, "");
                        return null;
                    }

                    // iDbType is set before InitProvider, so it holds the platform's type code
                    // even if building the provider throws.
                    DbUtils.iDbType = _dbType;
                    IDataProvider dp1 = InitProvider(dsn, user, pwd, _dbType);

                    if (DbConnInfo.ContainsKey((int)DbConnection.HQ))
                    {
                        DbConnInfo.Remove((int)DbConnection.HQ);
                    }
                    DbConnInfo.Add((int)DbConnection.HQ, new DbConnectionInfo { dsn = dsn, mc = user, psw = pwd, dbType = _dbType });
                    // On the load call and on later calls, BFPOS is served by the HQ entry.
                    if (dbname == DbConnection.BFPOS)
                    {
                        return dp1;
                    }

                }
            }
            // A dbname other than BFPOS or HQ needs an entry written by another variant; otherwise
            // the indexer throws.
            DbConnectionInfo connInfo = DbConnInfo[(int)(dbname == DbConnection.BFPOS ? DbConnection.HQ : dbname)];
            return InitProvider(connInfo.dsn, connInfo.mc, connInfo.psw, connInfo.dbType);
            }
        }

        /// <summary>
        /// 通过接口实现 - 云
        /// 包含 中台数据库和统一数据库
        /// </summary>
        /// <param name="dbname"></param>
        /// <returns></returns>
        public static DataProvider.IDataProvider GetDataprovider_Platform_Yun(DbConnection dbname) {
          lock (lockObj) {
          if (DbConnInfo == null) {
            DbConnInfo = new Dictionary<int, DbConnectionInfo>();
          }
          if (DbConnInfo.Count < 1) {
            lock (lockObj) {
              var dsn = "";
              var user = "";
              var pwd = "";//要加密存储到数据库
              int _dbType = 3;
              //平台车怎么提供客户端访问呢
              //默认有一台平台，存储系统ID配置文件
              //ini中配置平台Webserver
              //ini中配置账套 系统ID；授权码；密匙
              //平台配置内容：系统ID,授权码，系统名称，访问制定连接串，授权截止日期，当前统计时间，企业名称
              var config_api_url = ConfigurationManager.AppSettings["configUrl"];
              var config_appkey = ConfigurationManager.AppSettings["configAppKey"];
              var config_secret = ConfigurationManager.AppSettings["configSecret"];
              // This variant defaults sysid to 301 rather than 500, and the same TryParse rule
              // applies. The request also carries the GlobalData auth id and is sent as a
              // one-element list.
              int sysid = 301;
              var config_sysid = ConfigurationManager.AppSettings["configSysid"];
              if (!string.IsNullOrEmpty(config_sysid))
              {
                int.TryParse(config_sysid, out sysid);
              }
              if (string.IsNullOrEmpty(config_api_url) || string.IsNullOrEmpty(config_appkey) || string.IsNullOrEmpty(config_secret) || string.IsNullOrEmpty(config_sysid))
              {
                LogHelper.Error("", "获取平台配置", "webconfig参数配置错误！", "");
                return null;
              }
              PlatformService.Data.PlatformData_SystemInfo.PlatformData_SystemInfo_Request model = new PlatformService.Data.PlatformData_SystemInfo.PlatformData_SystemInfo_Request()
              {
                sysId = sysid.ToString(),
                m_authid = CommonService.PubData.GlobalData.GetAuthid()
              };
          
              List<PlatformService.Data.PlatformData_SystemInfo.PlatformData_SystemInfo_Request> list=new List<PlatformService.Data.PlatformData_SystemInfo.PlatformData_SystemInfo_Request>();
              list.Add(model);
          
              var ret = NetUtils.PlatformBase_Util("", "", "BFPLAT.CACHE.GETCONFIGCACHELIST", list, out var error_msg, config_api_url,
                config_appkey, config_secret);
              if (ret != null)
              {
                var rest = (string)ret;
                rest = EncryptUtils.DesDecrypt(rest, config_secret);
                var rets = JsonHelper
                  .FromJson<List<PlatformService.Data.PlatformData_SystemInfo.PlatformData_SystemInfo_Yun_Reponse>>(rest);
                foreach (var item in rets)
                {
                  if (item.sysid == sysid)
                  {
                    // Only items for the configured sysid with the key SAAS_POS_FDLIST are used.
                    // Their value is itself a JSON list of databases, and the last database in
                    // that list supplies the connection.
                    if (item.key == "SAAS_POS_FDLIST") //中台数据库
                    {
                      var responses = new List<PlatformService.Data.PlatformData_SystemInfo.PlatformData_SystemInfo_Yun_DataBase>();
                      responses = JsonHelper.FromJson<List<PlatformService.Data.PlatformData_SystemInfo.PlatformData_SystemInfo_Yun_DataBase>>(item.value);
                      foreach (var response in responses)
                      {
                        user = response.userID;
                        pwd = response.password;
                        dsn = response.dbAddr + "," + response.Port + "," +response.dataSource;
                        _dbType = response.dbType;
                      }
                    }
                  }
                }
              }
              else
              {
                LogHelper.Error("", "获取平台配置中心配置", "接口返回错误！" + error_msg, "");
                return null;
              }

              DbUtils.iDbType = _dbType;
              // Both the load call and later lookups go through InitProvider_YUN, whose MySql and
              // fallback branches need the comma form built above.
              IDataProvider dp1 = InitProvider_YUN(dsn, user, pwd, _dbType);

              if (DbConnInfo.ContainsKey((int)DbConnection.HQ))
              {
                DbConnInfo.Remove((int)DbConnection.HQ);
              }
              DbConnInfo.Add((int)DbConnection.HQ, new DbConnectionInfo { dsn = dsn, mc = user, psw = pwd, dbType = _dbType });
              if (dbname == DbConnection.BFPOS)
              {
                return dp1;
              }

            }
          }
          DbConnectionInfo connInfo = DbConnInfo[(int)(dbname == DbConnection.BFPOS ? DbConnection.HQ : dbname)];
          return InitProvider_YUN(connInfo.dsn, connInfo.mc, connInfo.psw, connInfo.dbType);
          }
        }

        #region 获取连接串相关
        /// <summary>
        /// Appends the credentials to the DSN as written: "Data Source=orcl" with user u and
        /// password p gives "Data Source=orcl;user id=u;Password=p;".
        /// </summary>
        private static string GetORACLEConnstr(string DSNstr, string user, string pwd)
        {
            string connstr = DSNstr;
            connstr = connstr + ";user id=" + user + ";Password=" + pwd + ";";
            return connstr;
        }

        private static string GetSybaseConnstr(string DSNstr, string user, string pwd)
        {
            string POOL = ConfigurationManager.AppSettings["POOL"];
            string connstr = "Data Source=";

            string[] dataresources = DSNstr.Split(';');

            if (DSNstr.IndexOf(";") <= 0) //单节点
            {
                if (DSNstr.IndexOf(",") <= 0) //没有指定端口号
                {
                    connstr += DSNstr + "; ";
                }
                else
                {
                    string[] strarr = DSNstr.Split(',');
                    string host = strarr[0];
                    string port = strarr[1];
                    string dbname = strarr[2];

                    connstr += host + ";Port= " + port + ";Database=" + dbname;
                }
            }
            else //多节点
            {
                string dbname = "";
                for (int i = 0; i < dataresources.Length; i++)
                {
                    string[] strarr = dataresources[i].Split(',');
                    // A segment without a comma adds nothing, because connstr is never null at
                    // this point.
                    if (strarr.Length <= 1)
                    {
                        connstr = connstr ?? "";
                    }
                    else
                    {
                        string host = strarr[0];
                        string port = strarr[1];
                        connstr += host + ";Port= " + port;
                        if (strarr.Length == 3)
                        {
                            dbname = strarr[2];
                           connstr += ";Database=" + dbname ;
                        }

                    }
                }
            }

         

            // charset=cp850 is appended to every Sybase connection string, whichever DSN form was
            // given.
            connstr += ";UID=" + user + ";PWD=" + pwd + ";";
            connstr += "charset=cp850;";

            return connstr;
        }

        /// <summary>
        /// Parses the DSN the same way as GetSybaseConnstr but ends with the POOL setting instead
        /// of a charset. For example, "test.db3" with u, p and POOL "Pooling=true" gives "Data
        /// Source=test.db3; ;UID=u;PWD=p;Pooling=true"; an unset POOL adds nothing.
        /// </summary>
        private static string GetSqlLiteConnstr(string DSNstr, string user, string pwd)
        {
            string POOL = ConfigurationManager.AppSettings["POOL"];
          
            string connstr = "Data Source=";
            string[] dataresources = DSNstr.Split(';');

            if (DSNstr.IndexOf(";") <= 0) //单节点
            {
                if (DSNstr.IndexOf(",") <= 0) //没有指定端口号
                {
                    connstr += DSNstr + "; ";
                }
                else
                {
                    string[] strarr = DSNstr.Split(',');
                    string host = strarr[0];
                    string port = strarr[1];
                    string dbname = strarr[2];

                    connstr += host + ";Port= " + port + ";Database=" + dbname;
                }
            }
            else //多节点
            {
                string dbname = "";
                for (int i = 0; i < dataresources.Length; i++)
                {
                    string[] strarr = dataresources[i].Split(',');
                    if (strarr.Length <= 1)
                    {
                        connstr = connstr ?? "";
                    }
                    else
                    {
                        string host = strarr[0];
                        string port = strarr[1];
                        connstr += host + ";Port= " + port;
                        if (strarr.Length == 3)
                        {
                            dbname = strarr[2];
                            connstr += ";Database=" + dbname;
                        }

                    }
                }
            }

           
        
            connstr += ";UID=" + user + ";PWD=" + pwd + ";" + POOL;

            return connstr;

        }

        private static string InitProvider_PostgreSQL(string DSNstr, string USER, string PWD)
        {
            var _providerName = ConfigurationManager.AppSettings["providerName"];
            Type type = Type.GetType(_providerName + ",DataProvider");
            string connstr = "";
          
            string[] strarr = DSNstr.Split(',');
            string host = strarr[0];
            string port = strarr[1];
            string dbname = strarr[2];
            string POOL = strarr[3];


          
            connstr = connstr + "Server=" + host + ";Port=" + port + ";User Id=" + USER + ";Password=" + PWD +
                      ";" + POOL + ";SearchPath='" + dbname + "';";

              
            return connstr;
        }

 
        #endregion

        /// <summary>
        /// 修改暂时没有使用
        /// </summary>
        /// <returns></returns>
        public static string GetConnectionString()
        {
            string connstr = "";

            string strServer = ConfigurationManager.AppSettings["SERVER"]; //server
            int iPort1 = strServer.IndexOf(",");
            int iPort2 = strServer.IndexOf(",", iPort1 + 1) + 1;
            string strDatabase = strServer.Substring(iPort2, strServer.Length - iPort2);
            string user = ConfigurationManager.AppSettings["USER"]; //user
            string pwd = ConfigurationManager.AppSettings["PWD"]; //pwd
            string providerName = ConfigurationManager.AppSettings["providerName"];

            if (providerName.ToLower().Contains("oracle"))
            {
                connstr = "Data Source=" + strDatabase + ";User ID=" + user + ";Password=" +
                          pwd + ";Min Pool Size=1; Max Pool Size=100;";
            }
            return connstr;
        }

        /// <summary>
        /// DataProvider初始化
        /// </summary>
        /// <param name="DSNstr"></param>
        /// <param name="USER"></param>
        /// <param name="PWD"></param>
        /// <returns></returns>
        public static IDataProvider InitProvider(string DSNstr, string USER, string PWD, int _dbType)
        {
            // The connection-string format is chosen from the class name, tested in this order:
            // Sybase, PostgreSql, SQLite, MySql, then everything else. The SqlServer (1) and
            // PolarDB (5) codes therefore share the Oracle form of DSN plus credentials. The
            // provider is then created through its single-string constructor.
            string connstr = "";

            var _providerName = GetProviderName(_dbType);
            // The assembly-qualified name tells Type.GetType to look in the DataProvider assembly.
            // If the type cannot be found, it returns null, and the GetConstructor call below
            // throws.
            Type type = Type.GetType(_providerName + ",DataProvider");
            if (_providerName.ToLower().Contains("sybase".ToLower()))
            {
                connstr = GetSybaseConnstr(DSNstr, USER, PWD);
            }
            else if (_providerName.ToLower().Contains("PostgreSqlDataProvider".ToLower()))
            {
                connstr = InitProvider_PostgreSQL(DSNstr, USER, PWD);
            }
            else if (_providerName.ToLower().Contains("SQLite".ToLower()))
            {
                connstr = GetSqlLiteConnstr(DSNstr, USER, PWD);
            }
            else if (_providerName.ToLower().Contains("MySql".ToLower()))
            {
                connstr = connstr + DSNstr + ";User Id=" + USER + ";Password=" +
                          PWD + ";";
                connstr = connstr.Replace("Server=", "Data Source=");
            }
            else //oracle
            {
                connstr = DSNstr + ";user id=" + USER + ";Password=" +
                          PWD + ";";
            }

            // GetConstructor returns null for a class without a public constructor taking one
            // string, and Invoke then fails.
            ConstructorInfo ci = type.GetConstructor(new Type[] { typeof(String) });
            object[] args = new object[] { connstr };
            return (IDataProvider)ci.Invoke(args);
        }
        
        //分支的初始化新数据库链接
        public static IDataProvider InitProvider_YUN(string DSNstr, string USER, string PWD, int _dbType)
        {
            // Same dispatch as InitProvider, but the MySql and fallback branches take the DSN in
            // "host,port,database" form. They add a charset, which defaults to utf8 when CHARSET
            // is unset, and append the POOL setting as it stands.
            var POOL = ConfigurationManager.AppSettings["POOL"];
            var charset = ConfigurationManager.AppSettings["CHARSET"];
            string connstr = "";

            var _providerName = GetProviderName(_dbType);
            Type type = Type.GetType(_providerName + ",DataProvider");
            if (_providerName.ToLower().Contains("sybase".ToLower()))
            {
                connstr = GetSybaseConnstr(DSNstr, USER, PWD);
            }
            else if (_providerName.ToLower().Contains("PostgreSqlDataProvider".ToLower()))
            {
                connstr = InitProvider_PostgreSQL(DSNstr, USER, PWD);
            }
            else if (_providerName.ToLower().Contains("SQLite".ToLower()))
            {
                connstr = GetSqlLiteConnstr(DSNstr, USER, PWD);
            }
            else if (_providerName.ToLower().Contains("MySql".ToLower()))
            {
                if (string.IsNullOrEmpty(charset))
                {
                    charset = "utf8";
                }
                // A DSN with fewer than three comma parts throws IndexOutOfRangeException here.
                string[] strarr = DSNstr.Split(',');
                string host = strarr[0];
                string port = strarr[1];
                string dbname = strarr[2];
                connstr = connstr + "Data Source=" + host + ";Port=" + port + ";Database=" + dbname +
                          ";User Id=" + USER + ";Password=" +
                          PWD + ";SSL Mode=None;charset='" + charset + "';";
                connstr += POOL;
            }
            else //oracle
            {
                if (string.IsNullOrEmpty(charset))
                {
                    charset = "utf8";
                }
                connstr = "";
                string[] strarr = DSNstr.Split(',');
                string host = strarr[0];
                string port = strarr[1];
                string dbname = strarr[2];
                // The fallback branch, which covers the SqlServer, PolarDB and Oracle codes,
                // builds the same key=value string as the MySql branch but without SSL Mode.
                connstr = connstr + "Data Source=" + host + ";Port=" + port + ";Database=" + dbname +
                          ";User Id=" + USER + ";Password=" +
                          PWD + ";charset='" + charset + "';";
                connstr += POOL;
            }

            ConstructorInfo ci = type.GetConstructor(new Type[] { typeof(String) });
            object[] args = new object[] { connstr };
            return (IDataProvider)ci.Invoke(args);
        }
    }

    /// <summary>
    /// The connection details stored in DbConnInfo. dsn holds the DSN in whatever form the matching
    /// InitProvider branch expects, and mc holds the user name taken from the MC column or the USER
    /// setting. dbType is a GetProviderName code, except in BFPOS entries loaded from app settings,
    /// where it holds a DbType value.
    /// </summary>
    public class DbConnectionInfo
    {
        //数据库服务器IP:端口号
        public string dsn;
        public string mc;
        /// <summary>
        /// The password as it stood after the decryption attempt; every later lookup passes it
        /// straight to InitProvider.
        /// </summary>
        public string psw;
        public int dbType;
    }
}
