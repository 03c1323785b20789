/*
 * Builds ADO.NET connections from named entries in the connectionStrings section and reads typed
 * column values, with defaults for database nulls. DBConnManager keeps a lock-guarded list of
 * provider settings; each entry is filled on the first request for its name and reused after that.
 * Connections come new and unopened from the cached factory, while the overload with an adapter
 * reads the configuration afresh on each call. DbUtils maps a DBNull column to 0, an empty string
 * or DateTime.MinValue, and otherwise converts the value.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.Collections.Generic;

namespace PosProcLibrary.Utils
{
    public class DbConnSettings
    {
        public string ConnName = string.Empty;
        public string ProviderName = string.Empty;
        public string ConnStr = string.Empty;
        public DbProviderFactory ProviderFactory;
    }

    public class DBConnManager
    {
        static List<DbConnSettings> dbConnSettingsList = new List<DbConnSettings>();
        /// <summary>
        /// Linear search by exact, case-sensitive name. The first request for a name adds the entry
        /// and fills it from configuration, all under the lock, so two threads cannot add the same
        /// name twice.
        /// </summary>
        private static DbConnSettings GetDbConnSettings(string connName)
        {
            lock (dbConnSettingsList)
            {
                foreach (DbConnSettings dbConnSettings in dbConnSettingsList)
                {
                    if (dbConnSettings.ConnName.Equals(connName)) return dbConnSettings;
                }
                DbConnSettings dbConnSettings1 = new DbConnSettings();
                dbConnSettingsList.Add(dbConnSettings1);
                dbConnSettings1.ConnName = connName;
                System.Configuration.ConnectionStringSettings connSettings = ConfigurationManager.ConnectionStrings[connName];
                dbConnSettings1.ProviderName = connSettings.ProviderName;
                dbConnSettings1.ProviderFactory = System.Data.Common.DbProviderFactories.GetFactory(connSettings.ProviderName);
                dbConnSettings1.ConnStr = connSettings.ConnectionString;
                return dbConnSettings1;
            }
        }

        public static DbConnection GetDBConnection(string DbName)
        {
            // Resolves the connection string named by DbName.
            DbConnSettings dbConnSettings = GetDbConnSettings(DbName);
            // The returned connection is not opened; the caller opens it and disposes of it.
            DbConnection dbConn = dbConnSettings.ProviderFactory.CreateConnection();
            dbConn.ConnectionString = dbConnSettings.ConnStr;
            return dbConn;
        }

        public static DbConnection GetDBConnection()
        {
            // Same as the named overload, with the fixed name ERPDB.
            DbConnSettings dbConnSettings = GetDbConnSettings("ERPDB");
            DbConnection dbConn = dbConnSettings.ProviderFactory.CreateConnection();
            dbConn.ConnectionString = dbConnSettings.ConnStr;
            return dbConn;
        }

        public static DbConnection GetDBConnection(string name, ref DbDataAdapter adapter)
        {
            System.Configuration.ConnectionStringSettings connSettings = ConfigurationManager.ConnectionStrings[name];
            DbProviderFactory provider = System.Data.Common.DbProviderFactories.GetFactory(connSettings.ProviderName);
            DbConnection conn = provider.CreateConnection();
            conn.ConnectionString = connSettings.ConnectionString;
            // The adapter comes from the same provider as the connection, so the two match; this
            // overload does not use the cache.
            adapter = provider.CreateDataAdapter();
            return conn;
        }
    }


    public class DbUtils
    {
        public static int GetInt(DbDataReader reader, int index)
        {
            if (reader.IsDBNull(index)) return 0;
            // Parses the value's text form, so a stored 3.5 throws FormatException rather than
            // being truncated.
            return int.Parse(reader.GetValue(index).ToString());
        }

        public static double GetDouble(DbDataReader reader, int index)
        {
            if (reader.IsDBNull(index)) return 0;
            return double.Parse(reader.GetValue(index).ToString());
        }

        public static string GetString(DbDataReader reader, int index)
        {
            if (reader.IsDBNull(index)) return "";
            // GetString needs the column to hold a string; other types throw InvalidCastException
            // and are not converted.
            return reader.GetString(index);
        }

        public static bool GetBool(DbDataReader reader, int index)
        {
            // Any non-zero integer is true; null reads as 0 and so as false.
            return DbUtils.GetInt(reader, index) != 0;
        }

        public static DateTime GetDateTime(DbDataReader reader, int index)
        {
            if (reader.IsDBNull(index)) return DateTime.MinValue;
            return reader.GetDateTime(index);
        }

        public static int GetMoney(DbDataReader reader, int index)
        {
            if (reader.IsDBNull(index)) return 0;
            // The conversion is done by CommonUtils.StringToMoney on the value's text form.
            return CommonUtils.StringToMoney(reader.GetValue(index).ToString());
        }
    }
}
