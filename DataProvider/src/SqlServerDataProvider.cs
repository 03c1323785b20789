/*
 * Adapts the shared SqlClientDataProvider to SQL Server. It opens and closes a SqlConnection, maps
 * CLR values to SqlDbType parameters, appends OFFSET/FETCH paging and issues table locks. The @
 * prefix is used both in the placeholder regex and in the flag handed to SQLConstruct for Lock.
 */
using Exceptions;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace DataProvider
{
    class SqlServerDataProvider : SqlClientDataProvider
    {
        public SqlServerDataProvider(String s)
            : base(s)
        {

        }
        override protected string REX_SQL_PARAM
        {
            get
            {
                // Captures the name after @, so "@ID" yields "ID".
                return @"@([a-zA-Z_0-9]+)";
            }
        }

        protected override string PRE_PARAM
        {
            get
            {
                return "@";
            }
        }
        override protected void OpenConnection()
        {
            // The connection is created lazily and reused across calls until CloseConnection
            // disposes it.
            if (Connection == null)
            {
                Connection = new SqlConnection(this.ConnectionString);
            }
            if (Connection.State != ConnectionState.Open)
            {
                Connection.Open();
            }
        }

        override protected void CloseConnection()
        {
            // While IsTransaction is set, the connection is kept so later statements run on the
            // same connection. Otherwise it is disposed and nulled, and the next OpenConnection
            // builds a new one.
            if (this.Connection != null && !this.IsTransaction)
            {
                if (this.Connection.State > 0)
                {
                    this.Connection.Close();
                }
                this.Connection.Dispose();
                this.Connection = null;
            }
        }

        private SqlDbType ConvertToSqlServerDbType(object obj)
        {
            // A null value maps to VarChar; any type not listed here, such as bool, double or
            // Guid, throws CodingException.
            Type csType = obj == null ? typeof(string) : obj.GetType();
            if (typeof(string) == csType)
            {
                return SqlDbType.VarChar;
            }
            if (typeof(int) == csType || typeof(long) == csType)
            {
                // int and long are sent as Decimal, not Int.
                return SqlDbType.Decimal;
            }
            if (typeof(byte[]) == csType)
            {
                return SqlDbType.VarBinary;
            }
            if (typeof(DateTime) == csType)
            {
                // DateTime keeps both the date and the time of day.
                return SqlDbType.DateTime;
            }
            if (typeof(decimal) == csType)
            {
                return SqlDbType.Decimal;
            }
            throw new CodingException(string.Format("未找到C#类型{0}在SqlServer中对应的数据类型", csType.Name));
        }

        override protected IDbDataParameter CreateDataParameter(string name, System.Enum dbType, object value)
        {
            // The dbType hint is ignored; the SQL type is taken from the value alone.
            return CreateDataParameter(name, value);
        }

        override protected IDbDataParameter CreateDataParameter(string name, object value)
        {
            IDbDataParameter result = new SqlParameter(name, ConvertToSqlServerDbType(value));

            // A null value and any value whose ToString is empty become DBNull, so "" is sent as
            // NULL.
            result.Value = value == null || string.IsNullOrEmpty(value.ToString()) ? DBNull.Value : value;
            return result;
        }

        override protected IDbCommand CreateCommand()
        {
            return new SqlCommand();
        }

        /// <summary>
        /// 使用OFFSET ... FETCH NEXT分页，SQL 2008不支持
        /// </summary>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <param name="sql"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        override protected string AppendPagingSQL(int pageSize, int pageIndex, string sql, SortCondition sort)
        {
            string text = string.Empty;
            //有排序
            if (sort != null)
            {
                text = this.AppendSortSQL(sql, sort);
            }
            else
            {
                text = sql;
            }

            // A pageSize of zero or less, or a negative pageIndex, returns the sorted SQL with no
            // paging.
            if (!(pageSize > 0 && pageIndex >= 0))
            {
                return text;
            }

            // Example: pageSize 20 and pageIndex 2 give idx 40, which appends " offset 40 rows
            // fetch next 20 rows only".
            int idx = pageIndex * pageSize;
            int topIdx = idx + pageSize;

            StringBuilder sbr = new StringBuilder();
            // SQL Server accepts OFFSET only after an ORDER BY, so either sort or sql itself has
            // to supply one.
            sbr.Append(text + " offset " + idx + " rows fetch next " + pageSize + " rows only");
            text = sbr.ToString();

            sbr.Length = 0;
            sbr = null;

            return text;
        }
        #region 锁定

        public override void Lock(object modelInfo)
        {
            // SQLConstruct gets the @ prefix; the lock text has no placeholders, so no parameters
            // are passed.
            SQLConstruct SQLMapping = new SQLConstruct(this.PRE_PARAM);
            string SQL = SQLMapping.ConvertToLOCK(modelInfo);
            base.ExecuteNonQuery(SQL, null);
        }

        #endregion
    }
}
