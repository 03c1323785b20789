/*
 * Adapts SybaseAseClientDataProviderBase to Sybase ASE through AdoNetCore.AseClient. It manages an
 * AseConnection, converts CLR values to AseDbType parameters and issues table locks. String values
 * pass through SybaseUtils encoding helpers before being set. REX_SQL_PARAM matches names written
 * after a colon, while created parameters get the @ prefix. Paging throws whenever it is actually
 * requested.
 */
using System;
using System.Data;
using Exceptions;

using AdoNetCore.AseClient;
namespace DataProvider
{
    class SybaseAseClientDataProvider : SybaseAseClientDataProviderBase
    {
        public SybaseAseClientDataProvider(String s)
            : base(s)
        {

        }
        override protected string REX_SQL_PARAM
        {
            get
            {
                // Captures the name after the colon, so ":ID" yields "ID".
                return @":([a-zA-Z_0-9]+)";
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
            // The connection is created lazily and reused until CloseConnection disposes it.
            if (Connection == null)
            {
                Connection = new AseConnection(this.ConnectionString);
            }
            if (Connection.State != ConnectionState.Open)
            {
                Connection.Open();
            }
        }

        override protected void CloseConnection()
        {
            // The connection is kept open during a transaction; otherwise it is disposed and
            // nulled, so the next open starts fresh.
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

        /// <summary>
        /// A csType already set by the caller takes precedence over the value's own type; a null
        /// csType with a null value is treated as string. long maps to Decimal and float to Double,
        /// and any other unlisted type throws CodingException.
        /// </summary>
        private AseDbType ConvertToOracleDbType(object obj, ref Type csType)
        {
            if (csType == null)
                csType = obj == null ? typeof(string) : obj.GetType();
            if (typeof(string) == csType)
            {
                return AseDbType.VarChar;
            }
            if (typeof(int) == csType)
            {
                return AseDbType.Integer;
            }
            if (typeof(byte[]) == csType)
            {
                return AseDbType.VarBinary;
            }
            if (typeof(DateTime) == csType)
            {
                return AseDbType.DateTime;
            }
            if (typeof(float) == csType)
            {
                return AseDbType.Double;
            }
            if (typeof(double) == csType || typeof(Double) == csType)
            {
                return AseDbType.Double;
            }
            if (typeof(decimal) == csType || typeof(long) == csType)
            {
                return AseDbType.Decimal;
            }
            throw new CodingException(string.Format("未找到C#类型{0}在Oracle中对应的数据类型", csType.Name));
        }

        override protected IDbDataParameter CreateDataParameter(string name, System.Enum dbType, object value)
        {
            IDbDataParameter result = null;
            // The enum is compared by name, so a member named Date from any enum takes this
            // branch.
            if (AseDbType.Date.ToString() == dbType.ToString())
            {
                object oVal;
                // A null value or one whose ToString is empty becomes DBNull; any other value is
                // parsed with DateTime.Parse from its string form, which throws on text it cannot
                // read.
                if (value == null || string.IsNullOrEmpty(value.ToString()))
                    oVal = DBNull.Value;
                else
                    oVal = DateTime.Parse(value.ToString());

                result = new AseParameter(PRE_PARAM + name, AseDbType.Date);
                result.Value = oVal;
            }
            else
            {
                // The type hint applies only when the value is null or a string; other values keep
                // their own type.
                Type cstype = null;
                // The type hint counts only for string and null values, so text can be sent as
                // another type.
                if (value != null && value.GetType() != typeof(string))
                {
                    dbType = null;
                }
                if (dbType != null)
                {
                    // Example: a hint named Int32 resolves to System.Int32 and maps to Integer. A
                    // name that is not a System type resolves to null, so the value's type is
                    // used.
                    cstype = Type.GetType("System." + dbType.ToString());
                }
                AseDbType type = ConvertToOracleDbType(value, ref cstype);
                result = new AseParameter(PRE_PARAM + name, type);
                // String values pass through SybaseUtils.EncodingToCp850 and null becomes DBNull;
                // unlike the two-argument overload, an empty string is not turned into DBNull.
                result.Value = result.Value = value != null && value.GetType() == typeof(string)? SybaseUtils.EncodingToCp850(value.ToString()) : (value ?? DBNull.Value);
            }
            return result;
        }

        override protected IDbDataParameter CreateDataParameter(string name, object value)
        {
            Type cstype = null;
            // The prefix is added only when it is missing: "ID" becomes "@ID", while "@ID" is kept
            // as it is.
            IDbDataParameter result = new AseParameter(name.Substring(0,1).Equals(PRE_PARAM)?name:string.Join("",PRE_PARAM,name), ConvertToOracleDbType(value,ref cstype));
            // This overload encodes strings with SybaseUtils.EncodingToGb2312 rather than
            // EncodingToCp850.
            value = value != null && value.GetType() == typeof(string) ? SybaseUtils.EncodingToGb2312(value.ToString()) : value;
            // Null values and values whose ToString is empty are sent as DBNull.
            result.Value = value != null && !string.IsNullOrEmpty(value.ToString()) ? value : DBNull.Value;
            return result;
        }

        override protected IDbCommand CreateCommand()
        {
            return new AseCommand();
        }

        /// <summary>
        /// 不支持OFFSET分页语法，需要分页时请使用临时表或存储过程实现
        /// </summary>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <param name="sql"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        override protected string AppendPagingSQL(int pageSize, int pageIndex, string sql, SortCondition sort)
        {
            string text = string.Empty;
            if (sort != null)
            {
                text = this.AppendSortSQL(sql, sort);
            }
            else
            {
                text = sql;
            }
            // With no paging requested, the SQL is returned, sorted when sort is given; a positive
            // pageSize with a non-negative pageIndex always throws DatabaseException.
            if (!(pageSize > 0 && pageIndex >= 0))
            {
                return text;
            }

            throw new DatabaseException("DataProvider不支持此分页方式,请使用临时表或存储过程实现");
        }

        #region 锁定

        public override void Lock(object modelInfo)
        {
            // SQLConstruct gets the @ prefix, and the parameterless lock text runs through
            // ExecuteNonQuery.
            SQLConstruct SQLMapping = new SQLConstruct(this.PRE_PARAM);
            string SQL = SQLMapping.ConvertToLOCK(modelInfo);
            base.ExecuteNonQuery(SQL, null);
        }
        #endregion
    }
}
