/*
 * Supplies the MySQL-specific parts of a provider whose shared logic is in MySqlDataProviderBase.
 * These are the ":name" placeholder pattern and "@" parameter prefix, connection opening and
 * closing, mapping .NET value types to MySqlDbType, building parameters, adding a LIMIT clause for
 * paging and issuing a lock statement. Parameter types always come from the runtime type of the
 * value, and null or empty values are stored as DBNull. The connection is created on demand and
 * kept open while IsTransaction is set.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Text;

namespace DataProvider
{
    /// <summary>
    /// MySql数据库访问
    /// </summary>
    class MySqlDataProvider : MySqlDataProviderBase
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MySqlDataProvider(string s) : base(s)
        {
        }

        /// <summary>
        /// 匹配sql中的参数
        /// </summary>
        protected override string REX_SQL_PARAM
        {
            // The group captures the name after the colon, so ":userId" yields "userId".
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
            // The connection is reused across calls and created only when none exists, for example
            // after CloseConnection has cleared it.
            if (Connection == null)
            {
                Connection = new MySqlConnection(ConnectionString);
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
            // While IsTransaction is set the connection is left untouched; it is closed, disposed
            // and cleared only by a call made when IsTransaction is false.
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

        private MySqlDbType ConvertToMySqlDbType(object obj)
        {
            MySqlDbType result;
            // A null value is typed as a string and gets VarChar, so null parameters do not throw
            // here.
            Type objType = obj == null ? typeof(string) : obj.GetType();
            if (typeof(string) == objType)
            {
                result = MySqlDbType.VarChar;
            }
            else if (typeof(int) == objType || typeof(long) == objType)
            {
                // int and long map to Decimal; Guid, nullable int and other types outside this list
                // throw a CodingException.
                result = MySqlDbType.Decimal;
            }
            else if (typeof(Byte[]) == objType)
            {
                result = MySqlDbType.Blob;
            }
            else if (typeof(DateTime) == objType)
            {
                result = MySqlDbType.DateTime;
            }
            else if (typeof(double) == objType || typeof(double?) == objType)
            {
                result = MySqlDbType.Double;
            }
            else if (typeof(float) == objType || typeof(float?) == objType)
            {
                result = MySqlDbType.Float;
            }
            else if (typeof(decimal) == objType)
            {
                result = MySqlDbType.Decimal;
            }
            else if (typeof(bool) == objType)
            {
                // Booleans are sent with the single-byte column type.
                result = MySqlDbType.Byte;
            }
            else
            {
                throw new Exceptions.CodingException(string.Format("未找到C#类型{0}在MySql中对应的数据类型", objType.Name)
                    , Exceptions.CodingExceptionType.Error);
            }

            return result;
        }

        /// <summary>
        /// 创建参数实例
        /// </summary>
        protected override IDbDataParameter CreateDataParameter(string name, Enum dbType, object value)
        {
            // The MySqlDbType comes from the value's runtime type; dbType only decides below
            // whether the value is parsed as a date.
            IDbDataParameter sqlParam = new MySqlParameter(name, ConvertToMySqlDbType(value));

            if (MySqlDbType.Date == (MySqlDbType)dbType || MySqlDbType.DateTime == (MySqlDbType)dbType)
            {
                // Date and DateTime values are parsed again from their string form; null or empty
                // text becomes DBNull, and text that DateTime.Parse cannot read throws
                // FormatException.
                object obj = value == null || String.IsNullOrEmpty(value.ToString()) ? (object)DBNull.Value : DateTime.Parse(value.ToString());
                sqlParam.Value = obj;
            }
            else
            {
                // Any value whose ToString is empty, such as "", is stored as DBNull rather than
                // as an empty string.
                sqlParam.Value = value != null && !String.IsNullOrEmpty(value.ToString()) ? value : DBNull.Value;
            }

            return sqlParam;
        }

        protected override IDbDataParameter CreateDataParameter(string name, object value)
        {
            IDbDataParameter sqlParam = new MySqlParameter(name, ConvertToMySqlDbType(value));
            // This overload does no date parsing; a non-empty value is used as given.
            sqlParam.Value = value != null && !String.IsNullOrEmpty(value.ToString()) ? value : DBNull.Value;
  
            return sqlParam;
        }

        protected override IDbCommand CreateCommand()
        {
            return new MySqlCommand();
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
            // Paging is skipped when pageSize is below 1 or pageIndex is negative, but the sorting
            // from AppendSortSQL is still applied.
            if (pageSize < 1 || pageIndex < 0)
            {
                return newCommand;
            }
            
            // This uses MySQL's "limit offset,count" form: pageSize 10 and pageIndex 2 give "
            // limit 20,10", which is rows 21 to 30.
            int StartIndex = pageIndex * pageSize;
            int EndIndex = pageSize;
            StringBuilder strSql = new StringBuilder();
            strSql.Append(newCommand);
            strSql.Append(" limit ");
            strSql.Append(StartIndex);
            strSql.Append(",");
            strSql.Append(EndIndex);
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
