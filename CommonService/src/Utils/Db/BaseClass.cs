/*
 * Builds database provider objects from appSettings. The SERVER, USER, PWD, providerName, POOL,
 * CHARSET and MYSQLSSLMODE settings become a provider-specific connection string. The provider
 * class named by providerName is then loaded from the DataProvider assembly and constructed by
 * reflection with that string. GetDataprovider keeps the resolved connection details in the static
 * DbConnInfo dictionary under lockObj, so the configuration is read and PWD decrypted only until
 * slots 0 and 1 are filled; each call still constructs a new provider. InitProvider chooses a
 * connection-string builder by substring match on the provider name, and each Get...Connstr helper
 * parses the SERVER value in its comma- and semicolon-separated forms.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Data;
using BaseUtilsNew;
using DataProvider;

namespace CommonService.Utils.Db
{
	public class BaseClass
	{
        /// <summary>
        /// Read by the three-argument InitProvider as the replacement for an empty DSNstr.
        /// </summary>
        public static string AppDSN = ""; 

		public static string Dateformat;

        /// <summary>
        /// Guards the DbConnInfo rebuild and lookup in GetDataprovider; Monitor locks are
        /// reentrant, so the second lock on this same object inside that method does not block the
        /// thread already holding it.
        /// </summary>
        private static object lockObj = new object();

        private static readonly Random sharedRandom = new Random();

		/// <summary>
		/// 数据库连接字符串信息
		/// </summary>
		public static Dictionary<int, DbConnectionInfo> DbConnInfo;

		/// <summary>
		/// Returns a 17-digit local timestamp (year down to milliseconds) followed by a suffix of 1
		/// to 999 with no zero padding. A suffix of 7 gives an 18-character id and 512 gives 20.
		/// The lock is needed because System.Random is not thread-safe.
		/// </summary>
		public static string GenerateTimestampId()
		{
			// One shared Random is used for every call, so calls in the same tick draw successive
			// suffixes instead of repeating a clock-seeded one.
			Random objSeed = sharedRandom;
			string currDateTime = DateTime.Now.ToString("yyyyMMddHHmmssfff");
			string random;
			lock (objSeed)
			{
				random = objSeed.Next(1, 1000).ToString();
			}

			return currDateTime + random;
		}

		/// <summary>
		/// Reads providerName and returns the first DbType whose upper-cased name appears in it;
		/// any other text, a PolarDB provider name included, yields Oracle. A missing providerName
		/// setting makes ToUpper throw NullReferenceException.
		/// </summary>
		public static DbType GetCurrentDbType()
		{
            string plat = System.Configuration.ConfigurationManager.AppSettings["providerName"];
			// The test is > 0, so a match counts only after the first character:
			// "DataProvider.SqlServerDataProvider" has SQLSERVER at index 13 and matches, while a
			// value starting with "SqlServer" does not.
			if (plat.ToUpper().IndexOf("SQLSERVER") > 0)
			{
				return DbType.SqlServer;
			}
			else if (plat.ToUpper().IndexOf("MYSQL") > 0)
			{
				return DbType.MySql;
			}
			else if (plat.ToUpper().IndexOf("SQLITE") > 0)
			{
				return DbType.Sqlite;
			}
			else if (plat.ToUpper().IndexOf("POSTGRESQL") > 0)
			{
				return DbType.PostgreSQL;
			}
			else if (plat.ToUpper().IndexOf("SYBASE") > 0)
			{
				return DbType.Sybase;
			}
			else
				return DbType.Oracle;
		}

		/// <summary>
		/// Maps a DbType to a class name in the same form as the providerName setting. Sqlite maps
		/// to an empty string, and every value not listed, Oracle included, maps to
		/// OracleDataProvider.
		/// </summary>
		public string GetProviderName(DbType _dbType)
		{
			string providerName = string.Empty;

			if (_dbType == DbType.MySql)
			{
				providerName = "DataProvider.MySqlDataProvider";
			}
			else if (_dbType == DbType.SqlServer)
			{
				providerName = "DataProvider.SqlServerDataProvider";
			}
			else if (_dbType == DbType.Sqlite)
			{
				providerName = "";
			}
			else if (_dbType == DbType.PostgreSQL)
			{
				providerName = "DataProvider.PostgreSqlDataProvider";
			}
			else if (_dbType == DbType.PolarDB)
			{
				providerName = "DataProvider.PolarDBOracleProvider";
			}
			else if (_dbType == DbType.Sybase)
			{
				providerName = "DataProvider.SybaseAseClientDataProvider";
			}
			else
			{
				providerName = "DataProvider.OracleDataProvider";
			}

			return providerName;
		}

        /// <summary>
        /// Returns a provider for the given connection slot, keyed by the enum's integer value in
        /// DbConnInfo. A null dictionary is created first, and a rebuild from configuration runs
        /// while it holds fewer than two entries.
        /// </summary>
        public static IDataProvider GetDataprovider(DbConnection dbname)
        {
            lock (lockObj)
            {
            if (DbConnInfo == null)
            {
                DbConnInfo = new Dictionary<int, DbConnectionInfo>();
            }


            // The count, the rebuild and the final lookup all run under the lock, so only one
            // thread touches the cache at a time.
            if (DbConnInfo.Count < 2)
            {

                // This block runs only while the count is below 2; once slots 0 and 1 exist, later
                // calls skip straight to the lookup and no longer read SERVER, USER or PWD, so
                // configuration changes after that point are not seen.
                lock (lockObj)
                {

                    string DSNstr = System.Configuration.ConfigurationManager.AppSettings["SERVER"];
                    string providerName = System.Configuration.ConfigurationManager.AppSettings["providerName"];
                    Type t = Type.GetType(providerName + ",DataProvider");
                    // Slot 0 is dropped first so that the Add below cannot collide with an older
                    // entry.
                    if (DbConnInfo.ContainsKey(0))
                    {
                        DbConnInfo.Remove(0);
                    }

                    //连接密文解密
                    string pwdTemp = System.Configuration.ConfigurationManager.AppSettings["PWD"];
                    if (!string.IsNullOrEmpty(pwdTemp))
                    {
                        Security security = new Security();
                        //解密
                        try
                        {
                            // If Decrypt throws, the exception is discarded and pwdTemp keeps the
                            // configured text, which then serves as the password for both slots.
                            pwdTemp = security.Decrypt(pwdTemp);
                        }
                        catch
                        {

                        }

                    }

                    // Slot 0 is added when the requested key is missing, or present with an empty
                    // dsn; for dbname 0 the key was just removed, so slot 0 is always re-added
                    // with the current settings.
                    if (!DbConnInfo.ContainsKey((int)dbname))
                    {
                        DbConnInfo.Add(0, new DbConnectionInfo() { dsn = DSNstr, mc = System.Configuration.ConfigurationManager.AppSettings["USER"], psw = pwdTemp });
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(DbConnInfo[(int)dbname].dsn))
                        {
                            DbConnInfo.Add(0, new DbConnectionInfo() { dsn = DSNstr, mc = System.Configuration.ConfigurationManager.AppSettings["USER"], psw = pwdTemp });
                        }
                    }

                    //默认连接
                    IDataProvider objProvider = InitProvider(DSNstr, System.Configuration.ConfigurationManager.AppSettings["USER"], pwdTemp);
                    //增加直接连接
                    string bfuser = System.Configuration.ConfigurationManager.AppSettings["USER"];
                    string bfpwd = pwdTemp;
                    // This login uses the decrypted PWD, which is what slot 1 and the BFPOS
                    // return carry.
                    IDataProvider bfobjProvider = InitProvider(DSNstr, bfuser, bfpwd);

                    // Slot 1 is replaced the same way, so after a rebuild both slots hold SERVER,
                    // USER and the same decrypted password.
                    if (DbConnInfo.ContainsKey(1))
                    {
                        DbConnInfo.Remove(1);
                    }
                    //数据库联接串
                    DbConnInfo.Add(1, new DbConnectionInfo() { dsn = DSNstr, mc = bfuser, psw = bfpwd });

                    // For BFPOS the provider built above is returned at once; other values fall
                    // through to the lookup, which builds another provider from the stored slot.
                    if (dbname == DbConnection.BFPOS)
                    {
                        return bfobjProvider;
                    }
                }

            }

            // Only keys 0 and 1 are filled here, so an enum value with another integer throws
            // KeyNotFoundException unless other code has added that key to the public dictionary.
            DbConnectionInfo connInfo = DbConnInfo[(int)dbname];
            return InitProvider(connInfo.dsn, connInfo.mc, connInfo.psw);
            }

        }

        /// <summary>
        /// Builds an Oracle connection string from one of three DSN forms: a plain alias with no
        /// comma ("data source=ALIAS; "); "host,port,service" as a single-address DESCRIPTION; or
        /// semicolon-separated "host,port[,service]" entries as an ADDRESS_LIST. A ';' at index 0
        /// counts as no ';', because the test is &lt;= 0.
        /// </summary>
        public static string GetORACLEConnstr(string DSNstr, string user, string pwd)
		{
			string POOL = System.Configuration.ConfigurationManager.AppSettings["POOL"];
			string strinit = "data source=";
			string[] arrDSNSTR = DSNstr.Split(';');

			if (DSNstr.IndexOf(';') <= 0)
			{
				if (DSNstr.IndexOf(',') <= 0)
				{
					strinit = strinit + DSNstr + "; ";
				}
				else
				{
					// This form needs three comma parts; "host,1521" alone throws
					// IndexOutOfRangeException at arrs[2].
					string[] arrs = DSNstr.Split(',');
					string HOST = arrs[0];
					string PORT = arrs[1];
					string SNAME = arrs[2];
					strinit = strinit + "(DESCRIPTION =" +
									"(ADDRESS_LIST =" +
									"      (ADDRESS = (PROTOCOL = TCP)(HOST = " + HOST + ")(PORT = " + PORT + ")))" +
									"(CONNECT_DATA =" +
									"      (SERVICE_NAME = " + SNAME + ")));";
				}

			}
			else
			{
				String SNAME = "";

				strinit += " (DESCRIPTION =" +
								"(ADDRESS_LIST =";

				for (int i = 0; i < arrDSNSTR.Length; i++)
				{
					string[] arrs = arrDSNSTR[i].Split(',');
					// Pieces without a comma, such as the empty piece after a trailing ';', add no
					// ADDRESS.
					if (arrs.Length <= 1)
					{
                        strinit = strinit + "";
                        continue;
					}
					else
					{
						string HOST = arrs[0];
						string PORT = arrs[1];
						// SERVICE_NAME comes from the last entry with exactly three parts and is
						// left empty if none has three. Example: "h1,1521;h2,1521,orcl" yields two
						// ADDRESS elements and SERVICE_NAME = orcl.
						if (arrs.Length == 3)
						{
							SNAME = arrs[2];
						}

						strinit = strinit +
										" (ADDRESS = (PROTOCOL = TCP)(HOST = " + HOST + ")(PORT = " + PORT + "))";
					}
				}
				strinit = strinit + ")(CONNECT_DATA =" +
								"      (SERVICE_NAME = " + SNAME + ")));";
			}

			strinit = strinit + "user id=" + user + ";Password=" + pwd + ";";
			// POOL is appended verbatim; a missing setting is null, which concatenates as nothing.
			strinit += POOL;

			return strinit;
		}

        /// <summary>
        /// Parses the same three DSN forms as the Oracle builder, but writes them as Data Source,
        /// Port and Database key pairs. In the list form, each entry with two or more parts appends
        /// its host and port, and a third part adds Database.
        /// </summary>
        public static string GetSybaseConnstr(string DSNstr, string user, string pwd)
        {
            string POOL = System.Configuration.ConfigurationManager.AppSettings["POOL"];
            string strinit = "Data Source=";
            string[] arrDSNSTR = DSNstr.Split(';');

            if (DSNstr.IndexOf(';') <= 0)
            {
                if (DSNstr.IndexOf(',') <= 0)
                {
                    strinit = strinit + DSNstr + "; ";
                }
                else
                {
                    string[] arrs = DSNstr.Split(',');
                    string HOST = arrs[0];
                    string PORT = arrs[1];
                    string SNAME = arrs[2];
                    strinit = strinit  + HOST + ";Port= " + PORT + ";Database=" + SNAME;
                }
            }
            else
            {
                String SNAME = "";
                for (int i = 0; i < arrDSNSTR.Length; i++)
                {
                    string[] arrs = arrDSNSTR[i].Split(',');
                    if (arrs.Length <= 1)
                    {
                        strinit = strinit + "";
                        continue;
                    }
                    else
                    {
                        string HOST = arrs[0];
                        string PORT = arrs[1];
                        strinit = strinit +  HOST + ";Port= " + PORT;
                        if (arrs.Length == 3)
                        {
                            SNAME = arrs[2];
                            strinit = strinit+ ";Database=" + SNAME;
                        }

                       
                    }
                }
               
            }

            strinit = strinit + ";UID="+user+ ";PWD=" + pwd + ";";
            // Sybase strings always end with the fixed charset=cp850 option after UID and PWD.
            strinit += "charset=cp850;";

            return strinit;
        }

        /// <summary>
        /// Uses the same DSN parsing as the Sybase builder, but ends with the POOL setting instead
        /// of a charset.
        /// </summary>
        public static string GetSqlLiteConnstr(string DSNstr, string user, string pwd)
        {
            string POOL = System.Configuration.ConfigurationManager.AppSettings["POOL"];
            string strinit = "Data Source=";
            string[] arrDSNSTR = DSNstr.Split(';');

            if (DSNstr.IndexOf(';') <= 0)
            {
                if (DSNstr.IndexOf(',') <= 0)
                {
                    strinit = strinit + DSNstr + "; ";
                }
                else
                {
                    string[] arrs = DSNstr.Split(',');
                    string HOST = arrs[0];
                    string PORT = arrs[1];
                    string SNAME = arrs[2];
                    strinit = strinit + HOST + ";Port= " + PORT + ";Database=" + SNAME;
                }
            }
            else
            {
                String SNAME = "";
                for (int i = 0; i < arrDSNSTR.Length; i++)
                {
                    string[] arrs = arrDSNSTR[i].Split(',');
                    if (arrs.Length <= 1)
                    {
                        strinit = strinit + "";
                        continue;
                    }
                    else
                    {
                        string HOST = arrs[0];
                        string PORT = arrs[1];
                        strinit = strinit + HOST + ";Port= " + PORT;
                        if (arrs.Length == 3)
                        {
                            SNAME = arrs[2];
                            strinit = strinit + ";Database=" + SNAME;
                        }
                    }
                }
                
            }
            strinit = strinit +";UID=" + user + ";PWD=" + pwd +";"+ POOL ;

            return strinit;
        }

        /// <summary>
        /// Needs DSNstr as "host,port,db,pool"; fewer than four comma parts throws
        /// IndexOutOfRangeException. The fourth part goes in verbatim, and db becomes the quoted
        /// SearchPath. Example: "h,5432,app,Pooling=true" gives "Server=h;Port=5432;User
        /// Id=U;Password=P;Pooling=true;SearchPath='app';".
        /// </summary>
        public static string GetPostgreSQLConnstr(string DSNstr,string USER,string PWD)
        {
            string strinit = "";
            string[] arrs = DSNstr.Split(',');
            string HOST = arrs[0];
            string PORT = arrs[1];
            string DBName = arrs[2];
            string POOL = arrs[3];
            strinit =strinit+ "Server=" + HOST + ";Port=" + PORT + ";User Id=" + USER + ";Password=" + PWD + ";"+ POOL + ";SearchPath='"+ DBName + "';";
            return strinit;
        }

        /// <summary>
        /// Returns an Oracle-style string whose Data Source is the SERVER text after its second
        /// comma. PWD is used as configured, without the Decrypt step. The result is empty unless
        /// providerName contains "oracle".
        /// </summary>
        public static string GetConnectionString()
		{
			string strinit = "";

			string dsn = System.Configuration.ConfigurationManager.AppSettings["SERVER"];
			int firstpos = dsn.IndexOf(",");
			// For "h,1521,orcl" the second comma is at index 6, so secondpos is 7 and SNAME is
			// "orcl". With only one comma, IndexOf returns -1, secondpos becomes 0 and the whole
			// SERVER value is used.
			int secondpos = dsn.IndexOf(",", firstpos + 1) + 1;
			string SNAME = dsn.Substring(secondpos, dsn.Length - secondpos);

			string user = System.Configuration.ConfigurationManager.AppSettings["USER"];
			string pwd = System.Configuration.ConfigurationManager.AppSettings["PWD"];

			string ProviderName = System.Configuration.ConfigurationManager.AppSettings["providerName"];

			if (ProviderName.ToLower().Contains("oracle"))
			{
				// The provider receives the pool fragment as written.
				strinit = "Data Source=" + SNAME + ";User ID=" + user + ";Password=" + pwd + ";Min Pool Size=1; Max Pool Size=100;";
			}

			return strinit;
		}

		/// <summary>
		/// Return IDataProvider.
		/// </summary>
		/// <param name="DSNstr"></param>
		/// <param name="USER"></param>
		/// <param name="PWD"></param>
		/// <returns></returns>
		public static IDataProvider InitProvider(string DSNstr, string USER, string PWD)
        {
			// Builds a connection string for the configured providerName and constructs that
			// provider class with it. Each call reads the settings afresh and creates a new
			// provider instance.
			string ProviderName = System.Configuration.ConfigurationManager.AppSettings["providerName"];
			string POOL = System.Configuration.ConfigurationManager.AppSettings["POOL"];
			string CHARSET = System.Configuration.ConfigurationManager.AppSettings["CHARSET"];
            string MYSQLSSLMODE= System.Configuration.ConfigurationManager.AppSettings["MYSQLSSLMODE"];
			// Type.GetType returns null when the name does not resolve, and the t.GetConstructor
			// call below then throws NullReferenceException.
			Type t = Type.GetType(ProviderName + ",DataProvider");

            string dsn = "";
            // An empty DSNstr falls back to AppDSN, but only the Oracle and Sybase branches read
            // dsn; the PostgreSQL, SQLite, MySQL and final branches split DSNstr itself.
            if (DSNstr == "")
            {
                dsn = AppDSN;
            }
            else
            {
                dsn = DSNstr;
            }

			string strinit = "";

			// Branch order settles overlapping names: any provider containing "oracle",
			// PolarDBOracleProvider included, takes the Oracle format before later tests run.
			if (ProviderName.ToLower().Contains("oracle"))
			{
				strinit = GetORACLEConnstr(dsn, USER, PWD);
			}
			else if (ProviderName.ToLower().Contains("sybase".ToLower()))
			{
				strinit = GetSybaseConnstr(dsn, USER, PWD);
            }
            else if (ProviderName.ToLower().Contains("PostgreSqlDataProvider".ToLower()))
            {
                strinit = GetPostgreSQLConnstr(DSNstr, USER, PWD);
            }
            else if (ProviderName.ToLower().Contains("SQLite".ToLower()))
            {
                strinit = GetSqlLiteConnstr(DSNstr, USER, PWD);
            }
            else if (ProviderName.ToLower().Contains("MySql".ToLower()))
            {
                if (string.IsNullOrEmpty(CHARSET))
                {
                    CHARSET = "utf8";
                }

                strinit = "";
                // Example: "db1,3306,shop" with no CHARSET or MYSQLSSLMODE gives "Data
                // Source=db1;Port=3306;Database=shop;User Id=U;Password=P;charset='utf8';SSL
                // Mode=None;" followed by POOL. Fewer than three comma parts throws at arrs[2].
                string[] arrs = DSNstr.Split(',');
                string HOST = arrs[0];
                string PORT = arrs[1];
                string DB = arrs[2];

                strinit = strinit + "Data Source=" + HOST + ";Port=" + PORT + ";Database=" + DB + ";User Id=" + USER + ";Password=" + PWD + ";charset='" + CHARSET + "';";
                if (!string.IsNullOrEmpty(MYSQLSSLMODE))
                {
                    strinit = strinit + "SSL Mode=" + MYSQLSSLMODE + ";";
                }
                else
                {
                    strinit +="SSL Mode=None;";
                }

                strinit += POOL;
            }
			else
			{
				// Every other provider name, SqlServerDataProvider among them, gets the same
				// host/port/database format as MySQL, without an SSL Mode entry.
				if (string.IsNullOrEmpty(CHARSET))
				{
					CHARSET = "utf8";
				}

				strinit = "";
				string[] arrs = DSNstr.Split(',');
				string HOST = arrs[0];
				string PORT = arrs[1];
				string DB = arrs[2];

				strinit = strinit + "Data Source=" + HOST + ";Port=" + PORT + ";Database=" + DB + ";User Id=" + USER + ";Password=" + PWD + ";charset='" + CHARSET + "';";
				strinit += POOL;
			}
			// The provider class needs a public constructor taking a single string; GetConstructor
			// returns null otherwise, and Invoke then throws.
			ConstructorInfo ci = t.GetConstructor(new Type[] { typeof(System.String) });
            return (IDataProvider)ci.Invoke(new object[] { strinit });
        }
        /// <summary>
        /// 根据参数不同，连接的数据库也不同
        /// </summary>
        /// <param name="DSNstr"></param>
        /// <param name="USER"></param>
        /// <param name="PWD"></param>
        /// <param name="providerName"></param>
        /// <returns></returns>
        public static IDataProvider InitProvider(string DSNstr, string USER, string PWD,string providerName)
        {
           
            // Same dispatch as the three-argument overload, but driven by the providerName
            // argument: DSNstr is used as given with no AppDSN fallback. MySQL providers land in
            // the last branch, so no SSL Mode is added; POOL and CHARSET are read only there.
            Type t = Type.GetType(providerName + ",DataProvider");

            string strinit = "";

            if (providerName.ToLower().Contains("oracle"))
            {
                strinit = GetORACLEConnstr(DSNstr, USER, PWD);
            }
            else if (providerName.ToLower().Contains("sybase".ToLower()))
            {
                strinit = GetSybaseConnstr(DSNstr, USER, PWD);
            }
            else if (providerName.ToLower().Contains("PostgreSqlDataProvider".ToLower()))
            {
                strinit = GetPostgreSQLConnstr(DSNstr, USER, PWD);
            }
            else if (providerName.ToLower().Contains("SQLite".ToLower()))
            {
                strinit = GetSqlLiteConnstr(DSNstr, USER, PWD);
            }
            else
            {
                string POOL = System.Configuration.ConfigurationManager.AppSettings["POOL"];
                string CHARSET = System.Configuration.ConfigurationManager.AppSettings["CHARSET"];
                if (string.IsNullOrEmpty(CHARSET))
                {
                    CHARSET = "utf8";
                }

                strinit = "";
                string[] arrs = DSNstr.Split(',');
                string HOST = arrs[0];
                string PORT = arrs[1];
                string DB = arrs[2];

                strinit = strinit + "Data Source=" + HOST + ";Port=" + PORT + ";Database=" + DB + ";User Id=" + USER + ";Password=" + PWD + ";charset='" + CHARSET + "';";
                strinit += POOL;
            }
            ConstructorInfo ci = t.GetConstructor(new Type[] { typeof(System.String) });
            return (IDataProvider)ci.Invoke(new object[] { strinit });
        }

        /// <summary>
        /// 特殊数据库连接
        /// </summary>
        /// <param name="DSNstr"></param>
        /// <param name="USER"></param>
        /// <param name="PWD"></param>
        /// <returns></returns>
        private static IDataProvider InitProvider_PostgreSQL(string DSNstr, string USER, string PWD)
        {
            // Builds the same PostgreSQL string as GetPostgreSQLConnstr, including the fourth DSN
            // part taken as a verbatim pool fragment, but resolves the provider class from the
            // providerName setting.
            string providerName = System.Configuration.ConfigurationManager.AppSettings["providerName"];
            Type t = Type.GetType(providerName + ",DataProvider");

            string strinit = "";


            strinit = "";
            string[] arrs = DSNstr.Split(',');
            string HOST = arrs[0];
            string PORT = arrs[1];
            string DB = arrs[2];
            string POOL = arrs[3];
            strinit = strinit + "Server=" + HOST + ";Port=" + PORT + ";User Id=" + USER + ";Password=" + PWD + ";" + POOL + ";SearchPath='" + DB + "';";
           
            ConstructorInfo ci = t.GetConstructor(new Type[] { typeof(System.String) });
            return (IDataProvider)ci.Invoke(new object[] { strinit });
        }
        /// <summary>
        /// 平台读数据库
        /// </summary>
        /// <param name="dbname">写数据库，或者读数据库</param>
        /// <returns>返回数据库连接</returns>
        public static IDataProvider InitAppProvider(DbConnection dbname)
		{
			// Builds a fresh provider on each call directly from SERVER, USER and PWD, bypassing
			// the DbConnInfo cache and the Security.Decrypt step, so PWD reaches the connection
			// string exactly as configured.
			IDataProvider objProvider = null;

			string DSNstr = System.Configuration.ConfigurationManager.AppSettings["SERVER"];
			string providerName = System.Configuration.ConfigurationManager.AppSettings["providerName"];
			Type t = Type.GetType(providerName + ",DataProvider");


			objProvider = InitProvider(DSNstr, System.Configuration.ConfigurationManager.AppSettings["USER"], System.Configuration.ConfigurationManager.AppSettings["PWD"]);


			return objProvider;

		}

		#region Manager Or DAO

		/// <summary>
		/// Return a manager or DAO impl.
		/// </summary>
		/// <param name="t">Type</param>
		/// <param name="dataProvider">IDataProvider arg</param>
		/// <returns>Object type.</returns>
		public static Object GetManagerOrDAO(Type t, IDataProvider dataProvider)
		{

			// The binding flags ask for a non-public instance constructor whose parameters accept
			// the single IDataProvider argument; if no constructor matches, Activator throws
			// MissingMethodException.
			return Activator.CreateInstance(t, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { dataProvider }, null);
		}

		#endregion
	}
}
