/*
 * Supplies the SQLite-specific parts of a provider built on SQLiteDataProviderBase. These are the
 * ":name" placeholder pattern and "@" prefix, on-demand connection handling that keeps the
 * connection during a transaction, mapping .NET value types to DbType, building parameters,
 * LIMIT/OFFSET paging and a lock statement. It follows MySqlDataProvider with a different type
 * map: long maps to Int64, bool to Boolean, and float is not accepted. Its two-argument parameter
 * overload also trims DateTime values to whole seconds.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Text;

namespace DataProvider
{
    /// <summary>
    /// SQLite Server数据库访问
    /// </summary>
    class SQLiteDataProvider : SQLiteDataProviderBase
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public SQLiteDataProvider(string s) : base(s)
        {
        }

        /// <summary>
        /// 匹配sql中的参数
        /// </summary>
        protected override string REX_SQL_PARAM
        {
            // The group captures the name after the colon, so ":orderNo" yields "orderNo".
            get { return ":([a-zA-Z_0-9]+)"; }
        }

        /// <summary>
        /// sql中参数的前缀
        /// </summary>
        protected override string PRE_PARAM
        {
            get { return "@"; }
        }

        /// <summary>
        /// 初始化链接
        /// </summary>
        protected override void OpenConnection()
        {
            // The connection is created only when missing, so calls made while a transaction keeps
            // it alive share one connection.
            if (Connection == null)
            {
                Connection = new SQLiteConnection(ConnectionString);
            }
            if (Connection.State != ConnectionState.Open)
            {
                Connection.Open();
            }
        }


        /// <summary>
        /// 链接实例关闭
        /// </summary>
        protected override void CloseConnection()
        {
            // Skipped while IsTransaction is set; otherwise the connection is closed, disposed and
            // cleared, so the next OpenConnection creates a new one.
            if (Connection != null && !IsTransaction)
            {
                if (Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
                Connection.Dispose();
                Connection = null;
            }
        }
    
        private DbType ConvertToDbType(object obj)
        {
            DbType result;
            // A null value is treated as a string, so null parameters get DbType.String.
            Type objType = obj == null ? typeof(string) : obj.GetType();
            if (typeof(string) == objType)
            {
                result = DbType.String;
            }
            else if (typeof(int) == objType)
            {
                // int maps to Decimal here; types outside this list, including float,
                // Guid and nullable int, throw a CodingException.
                result = DbType.Decimal;
            }
            else if (typeof(Byte[]) == objType)
            {
                result = DbType.Binary;
            }
            else if (typeof(DateTime) == objType)
            {
                result = DbType.DateTime;
            }
            else if (typeof(decimal) == objType)
            {
                result = DbType.Decimal;
            }
            else if (typeof(double) == objType || typeof(double?) == objType)
            {
                result = DbType.Double;
            }
            else if (typeof(long) == objType)
            {
                // Unlike int, which maps to Decimal, long keeps an integer type.
                result = DbType.Int64;
            }
            else if (typeof(bool) == objType)
            {
                result = DbType.Boolean;
            }
            else
            {
                throw new Exceptions.CodingException(string.Format("未找到C#类型{0}在SQLite中对应的数据类型", objType.Name)
                    , Exceptions.CodingExceptionType.Error);
            }
            return result;
        }

        /// <summary>
        /// 创建参数实例
        /// </summary>
        protected override IDbDataParameter CreateDataParameter(string name, Enum dbType, object value)
        {


            // The parameter type comes from the value, not from dbType; dbType only selects the
            // date branch below, and only DbType.DateTime selects it.
            IDbDataParameter sqlParam = new SQLiteParameter(name, ConvertToDbType(value));

            if (DbType.DateTime == (DbType)dbType)
            {
                // Null or empty text becomes DBNull; other values are parsed from their string
                // form, and text that cannot be parsed throws FormatException.
                object obj = value == null || String.IsNullOrEmpty(value.ToString()) ? (object)DBNull.Value : DateTime.Parse(value.ToString());
                sqlParam.Value = obj;
            }
            else
            {
                sqlParam.Value = value != null && !String.IsNullOrEmpty(value.ToString()) ? value : DBNull.Value;
            }


            return sqlParam;
        }

        protected override IDbDataParameter CreateDataParameter(string name, object value)
        {
            DbType type = ConvertToDbType(value);
            IDbDataParameter sqlParam = new SQLiteParameter(name, type);

            // The check follows the value's own type, so only real DateTime values reach the cast
            // below.
            if (type == DbType.DateTime)
            {
                // The round trip through a seconds-precision string drops fractions, so a value
                // with 678 milliseconds is stored without them.
                sqlParam.Value = DateTime.Parse(((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss"));
            }
            else
            {
                // Null and values whose text is empty, such as "", become DBNull.
                sqlParam.Value = value != null && !String.IsNullOrEmpty(value.ToString()) ? value : DBNull.Value;
            }
            return sqlParam;
        }

        protected override IDbCommand CreateCommand()
        {
            return new SQLiteCommand();
        }

        /// <summary>
        /// 自动组装分页Sql
        /// </summary>
        /// <param name="pageSize">    pageSize 小于 1 时，返回原SQL</param>
        /// <param name="pageIndex">   默认取值从 0 开始，小于 0 时，返回原SQL</param>
        protected override string AppendPagingSQL(int pageSize, int pageIndex, string sql, SortCondition sort)
        {
            string newCommand = String.Empty;
            if (sort != null)
            {
                newCommand = AppendSortSQL(sql, sort);
            }
            else
            {
                newCommand = sql;
            }
            // Out-of-range paging returns the statement with only the sort applied.
            if (pageSize < 1 || pageIndex < 0)
            {
                return newCommand;
            }

            int StartIndex = pageIndex * pageSize;
            int EndIndex = pageSize;
            StringBuilder strSql = new StringBuilder();
            strSql.Append(newCommand);
            // This uses SQLite's "limit count offset start" form: pageSize 10 and pageIndex 2 give
            // " limit 10 offset 20".
            strSql.Append(" limit ");
            strSql.Append(EndIndex);
            strSql.Append(" offset ");
            strSql.Append(StartIndex);
            string result = strSql.ToString();
            strSql.Length = 0;
            strSql = null;
            return result;
        }

        public override void Lock(object modelInfo)
        {
            SQLConstruct sql = new SQLConstruct(PRE_PARAM);
            // SQLConstruct builds the lock statement with the "@" prefix, and it runs without a
            // parameter list.
            string lockUpdateSql = sql.ConvertToLOCK(modelInfo);
            ExecuteNonQuery(lockUpdateSql, null);
        }
    }
}
