/*
 * Supplies PostgreSQL access through Npgsql on top of PostgreSqlDataProviderBase: a lazily
 * created, transaction-aware connection, NpgsqlParameter creation, command creation, ROW_NUMBER
 * paging and a lock statement. Named parameters use ":" and parameter names are lowercased. The
 * typed factory accepts an enum from any provider. A member named Date becomes a Timestamp
 * parameter. A name matching a System type is mapped through that type and the value is converted
 * to it. An NpgsqlDbType is used directly. Anything else is inferred from the value.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using NpgsqlTypes;
using Npgsql;

using Exceptions;
using System.Text;

namespace DataProvider
{
    /// <summary>
    /// PostgreSql数据库驱动
    /// </summary>
    class PostgreSqlDataProvider : PostgreSqlDataProviderBase
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="connectionString">连接字符串</param>
        public PostgreSqlDataProvider(string connectionString) : base(connectionString)
        {
        }

        /// <summary>
        /// SQL解析的正则表达式，用于解析命名参数， PostgreSql的命名参数用 :[命名参数
        /// </summary>
        protected override string REX_SQL_PARAM
        {
            // Group 1 is the bare name, so ":order_no" yields "order_no".
            get { return ":([a-zA-Z_0-9]+)"; }

        }

        /// <summary>
        /// 命名参数前缀
        /// </summary>
        protected override string PRE_PARAM
        {
            get { return ":"; }
        }

        /// <summary>
        /// 获取数据源连接对象
        /// </summary>
        protected override void OpenConnection()
        {
            // An existing connection is reused; a new NpgsqlConnection is created from
            // ConnectionString only when none is held.
            if (Connection == null)
            {
                this.Connection = new NpgsqlConnection(ConnectionString);

            }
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
            // During a transaction the connection stays open for later commands; otherwise it is
            // closed, disposed and cleared so the next OpenConnection builds a new one.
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
        /// 根据C#类型自动推断NpgsqlDbType
        /// </summary>
        /// <param name="obj">数据</param>
        /// <returns></returns>
        private NpgsqlDbType ConvertToOracleDbType(object obj,ref Type csType)
        {
            // A csType supplied by the caller wins over the value's type. Otherwise csType is set
            // from the value, with null treated as string, and the caller sees the result through
            // the ref parameter.
            if (csType == null)
                csType = (obj == null) ? typeof(string) : obj.GetType();

            NpgsqlDbType oTempOracDbType;
            //字符类型: NpgsqlDbType.Varchar
            if (typeof(string) == csType)
            {
                oTempOracDbType = NpgsqlDbType.Varchar;

            }
            //整数类型：NpgsqlDbType.Numeric
            else if (typeof(Int32) == csType)
            {
                // Int32 maps to Numeric, while long maps to Bigint and short to Smallint below, so
                // only 32-bit integers are sent as Numeric.
                oTempOracDbType = NpgsqlDbType.Numeric;
            }
            //二进制：NpgsqlDbType.Bytea
            else if (typeof(byte[]) == csType)
            {
                oTempOracDbType = NpgsqlDbType.Bytea;
            }
            //日期类型：NpgsqlDbType.Timestamp
            else if (typeof(DateTime) == csType)
            {
                // DateTime is sent as Timestamp, the same type the typed factory uses for Date
                // members.
                oTempOracDbType = NpgsqlDbType.Timestamp;
            }
            else if (typeof(float) == csType)
            {
                // float goes to Double, as double does.
                oTempOracDbType = NpgsqlDbType.Double;
            }
            //decimal：NpgsqlDbType.Numeric
            else if (typeof(decimal) == csType)
            {
                oTempOracDbType = NpgsqlDbType.Numeric;
            }
            //浮点数：NpgsqlDbType.Double
            else if (typeof(double) == csType ||
                    typeof(double) == csType)
            {
                oTempOracDbType = NpgsqlDbType.Double;
            }
            else if (typeof(bool) == csType)
            {
                oTempOracDbType = NpgsqlDbType.Boolean;
            }
            else if (typeof(long) == csType)
            {
                oTempOracDbType = NpgsqlDbType.Bigint;
            }
            else if (typeof(short) == csType)
            {
                oTempOracDbType = NpgsqlDbType.Smallint;
            }
            else if (typeof(Guid) == csType)
            {
                // Guid maps to Uuid.
                oTempOracDbType = NpgsqlDbType.Uuid;
            }
            //未找到类型
            else
            {
                // Other types, such as byte or char, throw a CodingException naming the type.
                throw new CodingException(string.Format("未找到C#类型{0}在Oracle中对应的数据类型", csType.Name), CodingExceptionType.UnknownValueException);
            }

            return oTempOracDbType;
        }

        /// <summary>
        /// 根据数据类型和数据创建[可以指定NpgsqlDbType的类型]，并返回创建数据库参数，请使用该方法来创建PostgreSql类型的参数
        /// 否则可能会导致类型转换错误
        /// </summary>
        /// <param name="name">参数名</param>
        /// <param name="dbType">参数类型（NpgsqlDbType)</param>
        /// <param name="value">参数的值（只能是可以隐式转换为Int32的类型）</param>
        /// <returns></returns>
        protected override IDbDataParameter CreateDataParameter(string name, Enum dbType, object value)
        {
            
            IDbDataParameter parameter = null;




            // Matching is by member name, so a member called Date from any enum, such as
            // OracleDbType.Date or NpgsqlDbType.Date, takes this branch and is bound as Timestamp.
            if (NpgsqlDbType.Date.ToString() == dbType.ToString())
            {
                // The value is parsed from its text; null or empty text gives DBNull, and text
                // that cannot be parsed throws FormatException.
                object ptype = value == null || string.IsNullOrEmpty(value.ToString()) ? System.DBNull.Value : (object)DateTime.Parse(value.ToString());
                parameter = new NpgsqlParameter(name.ToLower(), NpgsqlDbType.Timestamp);
                parameter.Value = ptype;
            }
            else
            {
                Type csType = null;
                if (dbType!=null)
                {
                    // A member named Decimal, for example, gives System.Decimal. That maps to
                    // Numeric, and the value "12.5" is converted to 12.5m below.
                    csType = Type.GetType("System." + dbType.ToString());
                }
                NpgsqlDbType item;
                // If no System type matches and dbType is an NpgsqlDbType, for example Uuid, it is
                // used directly and csType becomes the value's runtime type. A non-Npgsql enum
                // without a System match falls back to inference from the value.
                if (csType == null && dbType is NpgsqlDbType)
                {
                    item = (NpgsqlDbType)dbType;
                    csType = (value == null) ? typeof(string) : value.GetType();
                }
                else
                    item = ConvertToOracleDbType(value, ref csType);
                // The name is lowercased, so "OrderNo" becomes "orderno".
                parameter = new NpgsqlParameter(name.ToLower(), item);
                
                // ChangeType converts the value to csType, so "7" with csType Int32 binds as 7.
                // Null and empty-string values become DBNull without conversion.
                parameter.Value = (value == null || string.IsNullOrEmpty(value.ToString())) ? System.DBNull.Value : System.Convert.ChangeType(value, csType);
            }
      
            return parameter;
        }
        /// <summary>
        /// 根据数据类型和数据创建[不会指定NpgsqlDbType的类型，自动推断]，并返回创建数据库参数，
        /// 请尽可能使用其他重载方法来创建PostgreSql类型的参数，否则可能会导致类型转换错误
        /// </summary>
        /// <param name="name">参数名</param>
        /// <param name="value">参数的值（只能是可以隐式转换为Int32的类型）</param>
        /// <returns></returns>
        protected override IDbDataParameter CreateDataParameter(string name, object value)
        {
            Type csType=null;
            // The type is inferred from the value alone, and the value is bound unconverted.
            IDbDataParameter parameter=new NpgsqlParameter(name.ToLower(), ConvertToOracleDbType(value,ref csType));
           
            
            
            parameter.Value = (value == null || string.IsNullOrEmpty(value.ToString())) ? System.DBNull.Value : value;
            return parameter;
        }
        /// <summary>
        /// 创建数据访问其需命令对象
        /// </summary>
        /// <returns></returns>
        protected override IDbCommand CreateCommand()
        {
            return new NpgsqlCommand();
        }

        /// <summary>
        /// PostgreSql数据库分页
        /// </summary>
        /// <param name="pageSize">每页数量</param>
        /// <param name="pageIndex">当前页号，页号以0起始</param>
        /// <param name="sql"></param>
        /// <param name="sort">排序条件</param>
        /// <returns></returns>
        protected override string AppendPagingSQL(int pageSize, int pageIndex, string sql, SortCondition sort)
        {
            string sortedSql = string.Empty;
            if (sort != null)
                sortedSql = AppendSortSQL(sql, sort);
            else
                sortedSql = sql;
            // A page size below 1 or a negative index returns the sorted SQL without paging.
            if (pageSize < 1 || pageIndex < 0)
                return sortedSql;

            //计算min
            int minIndex = pageIndex * pageSize + 1;
            int maxIndex = minIndex + pageSize;
            StringBuilder sb = new StringBuilder();

            // The window has no ORDER BY, so the only ordering is whatever the sorted inner SQL
            // supplies. For pageSize 10 and pageIndex 0, minIndex 1 and maxIndex 11 give rows 1 to
            // 10, and the column N appears in the result.
            sb.Append("SELECT * FROM (SELECT V.*, ROW_NUMBER() OVER () AS N FROM (");
            sb.Append(sortedSql);
            sb.Append(") V) T WHERE N >= ");
            sb.Append(minIndex);
            sb.Append(" AND N < ");
            sb.Append(maxIndex);
            string result = sb.ToString();
            sb.Length = 0;
            sb = null;
            return result;
        }

        /// <summary>
        /// 锁表（注意只能在事务里面锁表，否则会出错）
        /// </summary>
        /// <param name="modelInfo">实例</param>
        public override void Lock(object modelInfo)
        {
            //锁定实体对象的SQL语句的生产者
            SQLConstruct sqlCons = new SQLConstruct(this.PRE_PARAM);

            // The lock statement is built with the ":" prefix and executed with no parameters.
            string LOCKsql = sqlCons.ConvertToLOCK(modelInfo);


            //先更新
            this.ExecuteNonQuery(LOCKsql, null);
        }
    }
}
