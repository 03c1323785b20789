/*
 * Implements the data provider for OLE DB connections, with SQL templates that use colon-prefixed
 * named parameters. A single Connection object is created lazily, reused across calls and torn
 * down by CloseConnection unless IsTransaction is set; CreateCommand depends on OpenConnection
 * having run first. AnalyseSQL rewrites a template in two passes. The first pass keeps or drops
 * optional sections based on the properties of the argument object and applies criteria
 * substitutions. The second pass replaces each remaining :name placeholder with a literal built
 * from the property value, formatted by the Oracle type in the property's IDbTypeAttribute.
 * AppendPagingSQL then wraps the SQL in a ROWNUM range filter.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using Exceptions;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DataProvider
{
    /// <summary>
    /// Supplies the OLE DB specific hooks that DataProviderBase calls: connection lifecycle,
    /// parameter creation, SQL rewriting and paging.
    /// </summary>
    class OleDbDataProvider:DataProviderBase
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="connectionString">连接字符串</param>
        public OleDbDataProvider(string connectionString) : base(connectionString)
        {
        }

        /// <summary>
        /// SQL解析的正则表达式，用于解析命名参数， OLEDB的命名参数用 :[命名参数]
        /// </summary>
        protected override string REX_SQL_PARAM
        {
            // Group 1 captures the name without the colon, so ":user_id" yields "user_id"; the
            // name ends at the first character outside letters, digits and underscore.
            get { return ":([a-zA-Z_0-9]+)"; }

        }


        /// <summary>
        /// 命名参数前缀
        /// </summary>
        protected override string PRE_PARAM
        {
            // Used to build the per-placeholder regex in the second pass of AnalyseSQL and as an
            // argument when formatting CONDITON_STR.
            get { return ":"; }
        }



        /// <summary>
        /// 获取数据源连接对象
        /// </summary>
        protected override void OpenConnection()
        {
            // The connection is created only once and then kept across calls until CloseConnection
            // sets it back to null.
            if (Connection == null)
            {
                this.Connection = new OleDbConnection(ConnectionString);
            }
            // Calling Open on an already open OleDbConnection throws InvalidOperationException, so
            // the state is checked first.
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
            // While IsTransaction is true the connection is left open, so commands issued later
            // run on the same connection.
            if (Connection != null && !IsTransaction)
            {
                if (Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
                Connection.Dispose();
                // Clearing the field makes the next OpenConnection build a fresh connection
                // instead of reusing a disposed one.
                Connection = null;
            }
        }

        /// <summary>
        /// 根据C#类型自动推断OleDbType
        /// </summary>
        /// <param name="obj">数据</param>
        /// <returns></returns>
        private OleDbType ConvertToOleDbType(object obj)
        {
            //默认的类型
            OleDbType oTempOleDbType;

            // A null value is treated as a string, so it maps to VarChar; CreateDataParameter then
            // stores DBNull as its value.
            Type tType = (obj == null) ? typeof(string) : obj.GetType();
            
            //字符类型: OleDbType.VarChar
            if (typeof(string) == tType)
            {
                oTempOleDbType = OleDbType.VarChar;

            }
            //整数类型：OleDbType.Integer
            else if (typeof(Int32) == tType)
            {
                oTempOleDbType = OleDbType.Integer;
            }
            //二进制：OleDbType.Binary=byte[]
            else if (typeof(byte[]) == tType)
            {
                oTempOleDbType = OleDbType.Binary;
            }
            //日期类型：OleDbType.Date
            else if (typeof(DateTime) == tType)
            {
                oTempOleDbType = OleDbType.Date;
            }
            //浮点数：OleDbType.Double
            else if (typeof(double) == tType ||
                    typeof(double) == tType)
            {
                oTempOleDbType = OleDbType.Double;
            }
            //decimal：OleDbType.Decimal
            else if (typeof(decimal) == tType || typeof(Int64) == tType)
            {
                // Int64 is mapped to Decimal. Any type not listed, such as float, bool, short or
                // Guid, reaches the throw below.
                oTempOleDbType = OleDbType.Decimal;
            }
            //未找到类型
            else
            {
                throw new CodingException(string.Format("未找到C#类型{0}在ODBC中对应的数据类型", tType.Name), CodingExceptionType.UnknownValueException);
            }

            return oTempOleDbType;
        }


        /// <summary>
        /// 根据数据类型和数据创建[可以指定OleDbType的类型]，并返回创建数据库参数
        /// </summary>
        /// <param name="name">参数名</param>
        /// <param name="dbType">参数类型（OleDbType)</param>
        /// <param name="value">参数的值（只能是可以隐式转换为Int32的类型）</param>
        /// <returns></returns>
        protected override IDbDataParameter CreateDataParameter(string name, Enum dbType, object value)
        {
            // The OleDbType is not taken from dbType directly; it comes from
            // ConvertOracleDbTypeToOleDbType.
            IDbDataParameter parameter = new OleDbParameter(name, ConvertOracleDbTypeToOleDbType(dbType));
            if (OleDbType.Date == (OleDbType)dbType)
            {
                // In the Date branch the value is re-parsed from its string form with
                // DateTime.Parse under the current culture. Null or empty text becomes DBNull, and
                // unparsable text throws FormatException.
                parameter.Value = value == null || string.IsNullOrEmpty(value.ToString()) ? System.DBNull.Value : (object)DateTime.Parse(value.ToString());
            }
            else
                parameter.Value = (value == null || string.IsNullOrEmpty(value.ToString())) ? System.DBNull.Value : value;
            return parameter;
        }

        /// <summary>
        /// Only Date, Decimal and Varchar2 are mapped; every other Oracle type keeps the VarChar
        /// default set below.
        /// </summary>
        private OleDbType ConvertOracleDbTypeToOleDbType(Enum dbType)
        {
            Oracle.ManagedDataAccess.Client.OracleDbType oldT = (Oracle.ManagedDataAccess.Client.OracleDbType)dbType;

            OleDbType nowT = OleDbType.VarChar;

            switch (oldT)
            {
                case Oracle.ManagedDataAccess.Client.OracleDbType.Date:

                    nowT = OleDbType.Date;

                    break;

                case Oracle.ManagedDataAccess.Client.OracleDbType.Decimal:

                    nowT = OleDbType.Decimal;

                    break;

                case Oracle.ManagedDataAccess.Client.OracleDbType.Varchar2:

                    nowT = OleDbType.VarChar;

                    break;

            }
            return nowT;
        }

        /// <summary>
        /// 根据数据类型和数据创建[不会指定OleDbType的类型，自动推断]，并返回创建数据库参数，
        /// </summary>
        /// <param name="name">参数名</param>
        /// <param name="value">参数的值（只能是可以隐式转换为Int32的类型）</param>
        /// <returns></returns>
        protected override IDbDataParameter CreateDataParameter(string name, object value)
        {
            IDbDataParameter parameter;
            // The type is inferred from the runtime value, so an unmapped value type throws before
            // any parameter exists.
            parameter = new OleDbParameter(name, ConvertToOleDbType(value));

            // An empty string is sent as DBNull, just like null, so the two cannot be told apart
            // in the database.
            parameter.Value = (value == null || string.IsNullOrEmpty(value.ToString())) ? System.DBNull.Value : value;
            return parameter;
        }



        /// <summary>
        /// 创建数据访问其需命令对象
        /// </summary>
        /// <returns></returns>
        protected override IDbCommand CreateCommand()
        {
            // Connection must already have been set by OpenConnection, because it is dereferenced
            // directly here.
            return Connection.CreateCommand();
        }


        /// <summary>
        /// 分析SQL，参考标准化SQL扩展语法，解析出可选参数 以及替换条件属性
        /// </summary>
        /// <param name="sql">用户需要执行的SQl</param>
        /// <param name="arg">sql参数值</param>
        /// <param name="criteria">传入的附加查询条件</param>
        /// <returns>返回处理后的SQL，去掉没有值的可选参数部分</returns>
        protected override string AnalyseSQL(string sql, object arg, ICriteria criteria)
        {
            // Without an argument object nothing is resolved: optional sections and placeholders
            // are left in the SQL as written.
            if (arg == null)
            {
                return sql;
            }
            string result = sql;
            // As used below, group 1 of each match is the extension keyword, group 2 the property
            // name, and group 3 the text kept when the property has a value.
            MatchCollection mats = Regex.Matches(result, REX_SQL_EX);

            System.Type type = arg.GetType();
            System.Reflection.PropertyInfo p = null;
            string propertyName;

            Hashtable columnHt = null;
            Hashtable columnHtType = null;

            if (criteria != null)
            {
                // The two tables are keyed by property name: one holds the substitution value and
                // the other its CriteriaType.
                columnHt = criteria.List();
                columnHtType = criteria.ListType();
            }

            #region 先处理可选参数及条件替换
            foreach (Match mat in mats)
            {

                propertyName = mat.Groups[2].Value;

                // The property is looked up case-insensitively among public instance properties,
                // so ":UserId" binds to a property named userid.
                p = type.GetProperty(propertyName, System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

                if (p == null)
                {
                    throw new CodingException("找不到SQL定义中名为" + propertyName + "的输入参数", CodingExceptionType.KeyNotFoundException);
                }
                switch (mat.Groups[1].Value.ToUpper())
                {
                    case EX_COMM_NOT_NULL:
                        {
                            // Example: if the whole match is an optional block and IsNull reports
                            // the property empty, the block is deleted. Otherwise the block is
                            // replaced by its inner text. string.Replace affects every identical
                            // occurrence of the block.
                            if (IsNull(p, arg))
                            {
                                //如果值为空，则去掉可选参数部分的语法
                                result = result.Replace(mat.Groups[0].Value, string.Empty);
                            }
                            else
                            {
                                //保留参数部分
                                result = result.Replace(mat.Groups[0].Value, mat.Groups[3].Value);
                            }
                        }
                        break;
                    // Any keyword other than EX_COMM_NOT_NULL stops processing with an exception.
                    default:
                        {
                            throw new CodingException("未被支持的扩展语法:" + propertyName, CodingExceptionType.UnknownValueException);
                        }
                }

                //处理参数
                if (criteria != null)
                {
                    //先判断传入的ListColumn是否存在键 
                    if (columnHt.Contains(propertyName))
                    {
                        CriteriaType cType = (CriteriaType)columnHtType[propertyName];
                        // For a Condition entry, the text produced from CONDITON_STR with this
                        // name and prefix is replaced verbatim by the criteria value's string
                        // form.
                        if (cType == CriteriaType.Condition)
                            result = result.Replace(string.Format(CONDITON_STR, propertyName, PRE_PARAM), columnHt[propertyName].ToString());
                        else if (cType == CriteriaType.Query)
                        {
                            // For a Query entry, the name preceded by a space becomes the criteria
                            // value, and the name preceded by a comma becomes the value followed
                            // by an extra comma. The patterns are built from the raw property
                            // name.
                            Regex rx1 = new Regex(" " + propertyName);
                            Regex rx2 = new Regex("," + propertyName);
                            Regex rx3 = new Regex(propertyName + " ");
                            result =  rx1.Replace(result, " " + columnHt[propertyName].ToString());
                            result = rx2.Replace(result, "," + columnHt[propertyName].ToString() + ",");
                            result = rx3.Replace(result, propertyName + " ");
                        }

                    }
                }

            }
            #endregion
            // The second pass scans the text left after the first pass, so placeholders inside
            // removed optional blocks are never looked up.
            string tempResult = result.ToString();
            #region 处理参数
            mats = Regex.Matches(tempResult, REX_SQL_PARAM);

            //特殊属性
            List<string> specialProperty = new List<string>() { "MM", "MI", "SS" };

            //参数对象
            System.Reflection.PropertyInfo param = null;
            //参数对象的值
            object propertyValue;


            foreach (Match mat in mats)
            {
               //属性名称
                string mn = mat.Groups[1].Value;

                //特殊属性，不用赋值，已经是约定代表 月 时 分 秒
                if (specialProperty.Contains(mn.ToUpper()))
                    continue;

                //取得参数对象
                param = type.GetProperty(mn, System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

                //无此参数
                if (param == null)
                {
                    // Every placeholder that survives the first pass must correspond to a public
                    // property of arg.
                    throw new ArgumentException(mn + "未绑定值");
                }


                //得到值
                propertyValue = param.GetValue(arg, null);

                // The bound property is expected to carry IDbTypeAttribute, whose Value supplies
                // the Oracle type used to format the literal.
                object[] att = param.GetCustomAttributes(typeof(IDbTypeAttribute), false);


                IDbTypeAttribute dbTypeAttrib = (IDbTypeAttribute)att[0];



                // Passing a count of 1 replaces only the first remaining occurrence, so a
                // placeholder used twice is substituted once for each of its two matches, in
                // order.
                Regex rx = new Regex(PRE_PARAM + mn);
                //当参数值为null的时候，参数值替代为DBNull.Value
                tempResult = rx.Replace(tempResult, ConvertToOleDbParam(dbTypeAttrib.Value, propertyValue), 1);



            }

            #endregion

            return tempResult;
        }


        /// <summary>
        /// Builds SQL literal text instead of a bound parameter. Examples: Varchar2 "O'Neil" gives
        /// 'O''Neil'; Decimal 5 gives 5; null or "" gives NULL. A Date value gives
        /// to_date('text','yyyy-mm-dd hh24:mi:ss').
        /// </summary>
        private string ConvertToOleDbParam(Enum dbType, object value)
        {
            string s = string.Empty;
            Oracle.ManagedDataAccess.Client.OracleDbType dbt = (Oracle.ManagedDataAccess.Client.OracleDbType)dbType;
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                s = "NULL";
            }
            else
            {
                s = value.ToString();
                //varchar2
                if (dbt == Oracle.ManagedDataAccess.Client.OracleDbType.Varchar2 ||
                    dbt == Oracle.ManagedDataAccess.Client.OracleDbType.Clob)
                    s = "'" + value.ToString().Replace("'", "''") + "'";
                //datetime
                else if (dbt == Oracle.ManagedDataAccess.Client.OracleDbType.Date)
                    s = "to_date('" + value.ToString().Replace("'", "''") + "','yyyy-mm-dd hh24:mi:ss')";
                //非数值的值按字符串常量写入
                else if (!IsNumericValue(value))
                    s = "'" + value.ToString().Replace("'", "''") + "'";
            }
            return s;
        }

        /// <summary>
        /// Every primitive numeric TypeCode counts as numeric; Boolean, Char, DateTime, String and
        /// all others do not.
        /// </summary>
        private static bool IsNumericValue(object value)
        {
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// OLEDB数据库分页
        /// </summary>
        /// <param name="pageSize">每页数量</param>
        /// <param name="pageIndex">当前页号，页号以0起始</param>
        /// <param name="sql"></param>
        /// <param name="sort">排序条件</param>
        /// <returns></returns>
        protected override string AppendPagingSQL(int pageSize, int pageIndex, string sql, SortCondition sort)
        {
            string sortedSql = string.Empty;
            // Sorting is applied before the wrap, so ROWNUM numbers rows in sorted order.
            if (sort != null)
                sortedSql = AppendSortSQL(sql, sort);
            else
                sortedSql = sql;
            // A page size below 1 or a negative index returns the sorted SQL with no paging.
            if (pageSize < 1 || pageIndex < 0)
                return sortedSql;

            //计算min
            int minIndex = pageIndex * pageSize + 1;
            int maxIndex = minIndex + pageSize;
            StringBuilder sb = new StringBuilder();

            // ROWNUM is aliased as N in an inner query because Oracle assigns ROWNUM as rows are
            // produced and cannot filter it with a lower bound directly; the outer query filters
            // on N.
            sb.Append("SELECT * FROM (SELECT V.*, ROWNUM AS N FROM (");
            sb.Append(sortedSql);
            sb.Append(") V) WHERE N >= ");
            sb.Append(minIndex);
            sb.Append(" AND N < ");
            sb.Append(maxIndex);
            string result = sb.ToString();
            sb.Length = 0;
            sb = null;
            return result;
        }

      
    }
}
