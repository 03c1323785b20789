/*
 * Supplies the ODBC-specific parts of a DataProviderBase: a connection shared across calls,
 * OdbcParameter creation from an explicit OdbcType or from the value's runtime type, command
 * creation, rewriting of named "@name" markers into positional "?" markers, and query wrapping for
 * paging. The connection is created on the first OpenConnection and survives CloseConnection while
 * IsTransaction is true. Both parameter factories bind null and empty-string values as DBNull.
 * Paging uses TOP with an ID exclusion list rather than row numbers.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Text;
using Exceptions;

namespace DataProvider
{
    /// <summary>
    /// ODBC数据库驱动
    /// </summary>
    class OdbcDataProvider:DataProviderBase
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="connectionString">连接字符串</param>
        public OdbcDataProvider(string connectionString) : base(connectionString)
        {
        }

        /// <summary>
        /// SQL解析的正则表达式，用于解析命名参数， ODBC的命名参数用 @[命名参数]
        /// </summary>
        protected override string REX_SQL_PARAM
        {
            // Group 1 holds the bare name, so "@user_id" matches with group 1 "user_id".
            get { return "@([a-zA-Z_0-9]+)"; }

        }


        /// <summary>
        /// 命名参数前缀
        /// </summary>
        protected override string PRE_PARAM
        {
            get { return "@"; }
        }



        /// <summary>
        /// 获取数据源连接对象
        /// </summary>
        protected override void OpenConnection()
        {
            // A connection already held, whatever its state, is reused; a new OdbcConnection is
            // built from ConnectionString only when none exists.
            if (Connection == null)
            {
                this.Connection = new OdbcConnection(ConnectionString);
            }
            // Opening only when the state is not Open lets this be called before every command
            // without reopening.
            if (this.Connection.State != ConnectionState.Open)
            {
                Connection.Open();
            }

        }


        /// <summary>
        /// 关闭数据源
        /// </summary>
        protected override void CloseConnection()
        {
            // Inside a transaction the connection has to stay open for the remaining commands, so
            // nothing happens; otherwise it is closed, disposed and set to null, so the next
            // OpenConnection starts a fresh one.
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

        /// <summary>
        /// 根据C#类型自动推断OdbcType
        /// </summary>
        /// <param name="obj">数据</param>
        /// <returns></returns>
        private OdbcType ConvertToOdbcDbType(object obj)
        {
            //默认的类型
            OdbcType oTempOdbcDbType;

            // A null value is treated as a string, so it gets VarChar and is later bound as
            // DBNull.
            Type tType = (obj == null) ? typeof(string) : obj.GetType();

            //字符类型: OdbcType.VarChar
            if (typeof(string) == tType)
            {
                oTempOdbcDbType = OdbcType.VarChar;

            }
            //整数类型：OdbcType.Int
            else if (typeof(Int32) == tType)
            {
                oTempOdbcDbType = OdbcType.Int;
            }
            //二进制：OdbcType.Binary=byte[]
            else if (typeof(byte[]) == tType)
            {
                oTempOdbcDbType = OdbcType.Binary;
            }
            //日期类型：OdbcType.DateTime
            else if (typeof(DateTime) == tType)
            {
                oTempOdbcDbType = OdbcType.DateTime;
            }
            //decimal：OdbcType.Decimal
            else if (typeof(decimal) == tType || typeof(Int64) == tType)
            {
                // Both decimal and Int64 land here, so long values are sent as Decimal rather than
                // Int.
                oTempOdbcDbType = OdbcType.Decimal;
            }
            //浮点数：OdbcType.Double
            else if (typeof(double) == tType ||
                    typeof(double) == tType)
            {
                oTempOdbcDbType = OdbcType.Double;
            }
            //未找到类型
            else
            {
                // Types without a branch, such as float, bool, short or Guid, stop here with a
                // CodingException that names the type.
                throw new CodingException(string.Format("未找到C#类型{0}在ODBC中对应的数据类型", tType.Name), CodingExceptionType.UnknownValueException);
            }

            return oTempOdbcDbType;
        }



        /// <summary>
        /// 根据数据类型和数据创建[可以指定OdbcDbType的类型]，并返回创建数据库参数，请使用该方法来创建Odbc类型的参数
        /// 否则可能会导致类型转换错误
        /// </summary>
        /// <param name="name">参数名</param>
        /// <param name="dbType">参数类型（OdbcDbType)</param>
        /// <param name="value">参数的值（只能是可以隐式转换为Int32的类型）</param>
        /// <returns></returns>
        protected override IDbDataParameter CreateDataParameter(string name, Enum dbType, object value)
        {
            // The Enum is unboxed to OdbcType, so an enum belonging to another provider fails here
            // with InvalidCastException.
            IDbDataParameter parameter = new OdbcParameter(name, (OdbcType)dbType);
            if (OdbcType.DateTime == (OdbcType)dbType)
            {
                // Date parameters accept a DateTime or any string DateTime.Parse understands,
                // since both go through ToString. Null or a value whose ToString is empty becomes
                // DBNull. The non-date branch applies the same empty check, so an empty string is
                // stored as NULL.
                parameter.Value = value == null || string.IsNullOrEmpty(value.ToString()) ? System.DBNull.Value : (object)DateTime.Parse(value.ToString());
            }
            else
                parameter.Value = (value == null || string.IsNullOrEmpty(value.ToString())) ? System.DBNull.Value : value;
            return parameter;
        }
        /// <summary>
        /// 根据数据类型和数据创建[不会指定OdbcDbType的类型，自动推断]，并返回创建数据库参数，
        /// 请尽可能使用其他重载方法来创建Odbc类型的参数，否则可能会导致类型转换错误
        /// </summary>
        /// <param name="name">参数名</param>
        /// <param name="value">参数的值（只能是可以隐式转换为Int32的类型）</param>
        /// <returns></returns>
        protected override IDbDataParameter CreateDataParameter(string name, object value)
        {
            IDbDataParameter parameter;
            // The OdbcType comes from the value's runtime type, so an unsupported type throws
            // before any parameter exists.
            parameter = new OdbcParameter(name, ConvertToOdbcDbType(value));
            parameter.Value = (value == null || string.IsNullOrEmpty(value.ToString())) ? System.DBNull.Value : value;
            return parameter;
        }
        /// <summary>
        /// 创建数据访问其需命令对象
        /// </summary>
        /// <returns></returns>
        protected override IDbCommand CreateCommand()
        {
            return new OdbcCommand();
        }

        /// <summary>
        /// 在ODBC中，用"？"来做SQL中参数的占位符，本例中使用的是MySQL，没有使用[命名参数（以下一句为例子）
        /// insert <表名>(<字段名列表>) value(@<参数名>,@<参数名>)]，所以不能一次性添加所有参数，
        /// 只能SQL执行时分次添加每个参数（拼接SQL的时候解析每个命名参数，分配指定的参数对象
        /// </summary>
        /// <returns>执行SQL</returns>
        protected override string GetDataBaseExeSql(string sql)
        {
            string execSql = sql;
            // Each named marker becomes "?", so "a=@x AND b=@x" turns into "a=? AND b=?". ODBC
            // binds by position, so parameters must be supplied once per occurrence, in text
            // order.
            execSql = System.Text.RegularExpressions.Regex.Replace(execSql, REX_SQL_PARAM, "?");
            return execSql;
        }
        /// <summary>
        /// ODBC数据库分页
        /// </summary>
        /// <param name="pageSize">每页数量</param>
        /// <param name="pageIndex">当前页号，页号以0起始</param>
        /// <param name="sql"></param>
        /// <param name="sort">排序条件</param>
        /// <returns></returns>
        protected override string AppendPagingSQL(int pageSize, int pageIndex, string sql, SortCondition sort)
        {
            string sortedSql = string.Empty;
            // Sorting is applied before paging, so the outer TOP and the excluded subquery both
            // wrap the same ordered SQL.
            if (sort != null)
                sortedSql = AppendSortSQL(sql, sort);
            else
                sortedSql = sql;
            // A page size below 1 or a negative page index turns paging off and returns the sorted
            // SQL unchanged.
            if (pageSize < 1 || pageIndex < 0)
                return sortedSql;

            //计算min
            int minIndex = pageIndex * pageSize + 1;
            int maxIndex = minIndex + pageSize;
            StringBuilder sb = new StringBuilder();
            // For pageSize 10 and pageIndex 2, minIndex is 21. The query takes TOP 10 rows whose
            // ID is not among the first TOP 20, which gives rows 21 to 30. The wrapped query
            // therefore must expose a column named ID that tells rows apart.
            sb.Append("SELECT TOP ");
            sb.Append(pageSize);
            sb.Append(" * FROM (");
            sb.Append(sortedSql);
            sb.Append(") AS A WHERE ID NOT IN (SELECT ID FROM (SELECT TOP ");
            sb.Append((minIndex - 1));
            sb.Append(" * FROM (");
            sb.Append(sortedSql);
            sb.Append(") AS A) AS B)");
            string result = sb.ToString();
            sb.Length = 0;
            sb = null;
            return result;
        }




    }
}
