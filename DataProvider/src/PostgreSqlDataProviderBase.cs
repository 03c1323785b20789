using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Threading;

namespace DataProvider
{
	/// <summary>
	/// PostgreSqlDataProviderBase 的摘要说明。
	///   PostgreSql 数据库提供基类，提供访问数据库的方法。
	/// </summary>
	public abstract class PostgreSqlDataProviderBase : IDataProvider, IDisposable
	{
		#region Implement PostgreSql specific SQL extended syntax

		// 这几个是扩展语法规则的定义，如果SQL中需要定制扩展语法，需要在下面扩充
		//---------------------------------------------
		protected const string REX_SQL_EX = @"\/\*\{([a-zA-Z]+) ([a-zA-Z_0-9]+)\}([^\/\*]+)\*\/";
		/// <summary>
		/// AnalyseSQL upper-cases the command word taken from REX_SQL_EX before comparing it with
		/// this constant, so notnull, NotNull and NOTNULL all select the same rule.
		/// </summary>
		protected const string EX_COMM_NOT_NULL = "NOTNULL";
		//---------------------------------------------

		// 这两个是扩展语法对应列解释所需变量
		//---------------------------------------------
		protected abstract string REX_SQL_PARAM { get; }
		/// <summary>
		/// Filled with the column name as {0} and PRE_PARAM as {1}, giving text of the form "COL =
		/// " followed by the prefix and COL again. AnalyseSQL swaps that exact text for a Condition
		/// criterion's SQL, so the SQL must use one space on each side of "=" for the swap to
		/// happen.
		/// </summary>
		protected const string CONDITON_STR = "{0} = {1}{0}";
		//---------------------------------------------


		// 这个是匹配SQL INSERT语句中最后一个逗号,这是因为使用了字段条件扩展语法，导致字段变动
		//---------------------------------------------
		protected const string REX_SQL_INSERT = @",\s*\)";
		//---------------------------------------------

        protected abstract string PRE_PARAM { get; }

		#endregion

		/// <summary>
		/// 维护一个连接字符串属性,用来与指定数据库建立连接
		/// </summary>
		private string _connectionString = null;
		/// <summary>
		/// 与数据库建立连接的逻辑回话
		/// </summary>
		private IDbConnection _connection = null;
		/// <summary>
		/// 数据库事务
		/// </summary>
		private IDbTransaction _transaction = null;

        /// <summary>
        /// 事务超时定时器
        /// </summary>
        private Timer _TimeOut;
        /// <summary>
        /// Cleared by each BeginTransaction that really starts a transaction and read by
        /// CommitTransaction.
        /// </summary>
        private bool _timedOut; // 计时器只置超时标记，回滚在调用者线程提交时进行

        /// <summary>
        /// Raised after a command has finished without throwing in ExecuteNonQuery, ExecuteList,
        /// the three ExecuteProcedure methods, ExecuteTable and ExecuteFormatSQL; the BatchInsert
        /// methods leave it unchanged.
        /// </summary>
        private int _queriesCnt = 0;

        /// <summary>
        /// The Enum overload receives the value of an IDbTypeAttribute so a property can force its
        /// database type; the other overload lets the subclass infer the type from the value.
        /// </summary>
        protected abstract IDbDataParameter CreateDataParameter(string name, Enum dbType, object value);
        protected abstract IDbDataParameter CreateDataParameter(string name, object value);
        protected abstract IDbCommand CreateCommand();

        /// <summary>
        /// Each single-command execute method calls OpenConnection before it binds and
        /// CloseConnection in its finally, and BeginTransaction also opens it. The subclass
        /// therefore decides whether _connection, and with it an open _transaction, survives
        /// between calls.
        /// </summary>
        protected abstract void OpenConnection();
        protected abstract void CloseConnection();

        /// <summary>
        /// Receives -1 for both page values on every unpaged call in this class, and also gets the
        /// sort condition, so any ORDER BY wrapping is left to the subclass.
        /// </summary>
        protected abstract string AppendPagingSQL(int pageSize, int pageIndex, string sql, SortCondition sort);

        /// <summary>
        /// Only stores the string; no connection is opened until an execute method or
        /// BeginTransaction runs.
        /// </summary>
        public PostgreSqlDataProviderBase(string connectionString)
		{
			_connectionString = connectionString;
		}

		#region implements methods

		private static readonly Type[] CONSTRUCTOR_ARGS_TYPE = new Type[] { typeof(string) };

        /// <summary>
        /// 是否转化数据列名父为大写  start
        /// </summary>
        private bool IsConvertDataTableColumnNameToUpper
        {
            // Read from application settings on every access, with no caching; a missing or empty
            // key yields false, and only the text true in any letter case yields true.
            get
            {
                string strvalue = ConfigurationManager.AppSettings["PostgreSQL-PolarDB:IsConvertDataTableColumnNameToUpper"];
                if (String.IsNullOrEmpty(strvalue)) strvalue = "";
                return strvalue.ToUpper() == "TRUE";
            }
        }
		/// <summary>
        /// 抽象属性 _connectionString
		/// </summary>
		protected string ConnectionString
		{
			get{ return _connectionString; }
		}
        /// <summary>
        /// 抽象属性 _connection
        /// </summary>
        protected IDbConnection Connection
        {
            // CommitTransaction and AbortTransaction dispose the connection and set this back to
            // null.
            get { return _connection; }
            set { _connection = value; }

        }
		/// <summary>
		/// 是否在事务中
		/// </summary>
		public bool IsTransaction
		{
			// Depends only on _transaction, so it turns false as soon as CommitTransaction or
			// AbortTransaction clears that field.
			get{ return _transaction != null; }
		}
		public int QueriesCnt
		{
			get{ return _queriesCnt; }
		}
		#endregion

		/// <summary>
		/// 监测信息记录
		/// </summary>
		protected DataProviderMonitor mon = new DataProviderMonitor();
		/// <summary>
		/// 析构对象
		/// </summary>
		public void Dispose()
		{
            // Only delegates to CloseConnection; _transaction, the timer and the timeout flag are
            // left as they are.
            CloseConnection();
		}

		#region 简化执行相似方法中的重复语句段

        /// <summary>
        /// 追加查询条件
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="criteria"></param>
        /// <returns></returns>
        protected string AppendCriteria(string sql, ref ICriteria criteria)
        {
            // Upper-casing happens before the null check, but the upper-cased text is returned
            // only when criteria is non-null; with null criteria the caller gets sql back
            // unchanged. Example: "select * from t where 1=1" plus one NoParam entry whose text is
            // " and x is null" returns "SELECT * FROM T WHERE 1=1 and x is null". The appended
            // text keeps its own case.
            string _sql = sql.ToUpper();   //查询条件按大写列名替换
            if (criteria == null) 
                return sql;
            else
            {
                // ListType maps each key to its CriteriaType, and List maps the same key to its
                // SQL text or value. The loop walks listType and removes from the other table, so
                // it never changes the collection it enumerates.
                Hashtable listType = criteria.ListType();
                Hashtable hash = criteria.List();

                //无参数Criteria, 不需要在后面进行查询条件替换
                foreach (DictionaryEntry de in listType)
                {
                    if ((CriteriaType)de.Value == CriteriaType.NoParam)
                    {
                        // NoParam texts are appended in Hashtable enumeration order, which is not
                        // guaranteed to match insertion order, so each text should stand on its
                        // own (for example, start with its own AND).
                        _sql += hash[de.Key].ToString();
                        // Drops the used entry from the table returned by List(), so that
                        // AnalyseSQL, which calls List() again, skips it if the same table comes
                        // back.
                        hash.Remove(de.Key);
                    }
                }

                return _sql;
            }
        }
        /// <summary>
        /// DML扩展语法
        /// 如果要扩展新的语法，只需做三件事：需在本类内定义扩展语法规则、扩展语法对应动作的函数、更新EvaluateSQL函数使其支持扩展新语法
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <param name="arg">查询语句输入参数</param>
        /// <returns>扩展后的SQL语句</returns>
        protected virtual string AnalyseSQL(string sql, object arg, ICriteria criteria)
        {
            // With no argument object, no property can be tested, so the extended blocks stay in
            // the text as ordinary SQL block comments and do nothing.
            if (arg == null)
            {
                return sql;
            }

            //保留SQL原有大小写，属性名不区分大小写
            string _sql = sql;
            // REX_SQL_EX captures the command word as group 1, the property name as group 2 and
            // the body as group 3. The body may not contain '/' or '*', so a block whose body uses
            // either is not matched and stays a plain comment. All matches are found on the
            // original text before any replacement.
            MatchCollection mc = Regex.Matches(_sql, REX_SQL_EX);
            Type type = arg.GetType();
            PropertyInfo pi = null;
            string columnName;

            Hashtable hash = null;
            Hashtable listType = null;
            if (criteria != null)
            {
                hash = criteria.List();
                listType = criteria.ListType();
            }

            // string.Replace rewrites every copy of a matched block. If the same block appears
            // twice, the first match handles both and the second finds nothing left to replace.
            foreach (Match m in mc)
            {
                columnName = m.Groups[2].Value;
                // The lookup ignores case, so a block naming AGE binds to a property Age. A name
                // with no matching public instance property stops the call before its command word
                // is checked.
                pi = type.GetProperty(columnName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
                if (pi == null)
                {
                    throw new Exceptions.CodingException("找不到SQL定义中名为" + columnName + "的输入参数", Exceptions.CodingExceptionType.DEV_EXCEPTIONS_PARAM_ERR);
                }
                // Any command word other than NOTNULL throws. The message reports the property
                // name from the block, not the unsupported word.
                switch (m.Groups[1].Value.ToUpper())
                {
                    //在SQL定义中判断传入参数是否为空。例如：/*{notnull COLUMNNAME}and columnname=:columnname*/
                    case EX_COMM_NOT_NULL:
                        if (IsNull(pi, arg))
                        {
                            _sql = _sql.Replace(m.Groups[0].Value, string.Empty);
                        }
                        else
                        {
                            _sql = _sql.Replace(m.Groups[0].Value, m.Groups[3].Value);
                        }
                        break;
                    default:
                        //统一异常：  DEV_EXCEPTIONS_DEF_ERR
                        throw new Exceptions.CodingException("未被支持的扩展语法:" + columnName, Exceptions.CodingExceptionType.DEV_EXCEPTIONS_DEF_ERR);
                }

                // Criteria are applied only to property names that appear in an extended block. A
                // criterion whose column has no block in the SQL is not applied by this method.
                if (criteria != null)
                {
                    if (hash.Contains(columnName))
                    {
                        CriteriaType cType = (CriteriaType)listType[columnName];

                        // When ExecuteList passes criteria, AppendCriteria has already upper-cased
                        // the SQL, so the block names seen here and the keys they are looked up
                        // with are upper-case.
                        if (cType == CriteriaType.Condition)
                            _sql = _sql.Replace(string.Format(CONDITON_STR, columnName, PRE_PARAM), hash[columnName].ToString());
                        else if (cType == CriteriaType.Query)
                        {
                            // The column name matches only letters, digits and underscore, so it
                            // has no regex metacharacters and can be used as a pattern directly.
                            // The patterns also match the start of longer names: " AGE" matches
                            // inside " AGED".
                            Regex r1 = new Regex(" " + columnName);
                            Regex r2 = new Regex("," + columnName);
                            Regex r3 = new Regex(columnName + " ");

                            // Example: with column AGE mapped to the text age_col, " AGE" becomes
                            // " age_col" and ",AGE" becomes ",age_col,".
                            _sql = r1.Replace(_sql, " " + hash[columnName].ToString());
                            _sql = r2.Replace(_sql, "," + hash[columnName].ToString() + ",");
                            _sql = r3.Replace(_sql, columnName + " ");
                        }
                    }
                }
            }


            // Removes a comma followed by optional whitespace before ")", which is left over when
            // the last optional column in a list is dropped. Example: "INSERT INTO T (A, B, )
            // VALUES (:A, :B, )" becomes "INSERT INTO T (A, B) VALUES (:A, :B)". It runs on every
            // SQL statement that reaches it, including ones with no blocks.
            Regex rInsert = new Regex(REX_SQL_INSERT);

            _sql = rInsert.Replace(_sql, ")");

            return _sql.ToString();
        }

		/// <summary>
		///若返回true，表示是NULL，delete等处理。
		///反之则相反
		/// </summary>
		/// <param name="p"></param>
		/// <param name="arg"></param>
		/// <returns></returns>
		protected bool IsNull(PropertyInfo p, object arg)
		{
			// Returns true for null, DateTime.MinValue, and zero of decimal, int, short or long;
			// all other types and values count as present. A Nullable<int> holding 0 boxes to an
			// int, so it also counts as null, and a boolean false or a double 0 does not.
			object PropertyValue = p.GetValue(arg, null);

			if (p.GetValue(arg, null) == null)
			{
				return true;
			}

			Type proType = PropertyValue.GetType();
			if (proType.Equals(TypeOfDateTime) && DateTime.MinValue.Equals((DateTime)PropertyValue))
			{
				return true;
			}
			else if (proType.Equals(TypeOfString) && ((string)PropertyValue) == null)
			{
				return true;
			}
			else if (proType.Equals(TypeOfDecimal) && ((decimal)PropertyValue) == 0)
			{
				return true;
			}
			else if (proType.Equals(TypeOfInt) && ((int)PropertyValue) == 0)
			{
				return true;
			}
			else if (proType.Equals(TypeOfShort) && ((short)PropertyValue) == 0)
			{
				return true;
			}
			else if (proType.Equals(TypeOfLong) && ((long)PropertyValue) == 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Cached Type objects that IsNull compares against the runtime type of the boxed property
		/// value.
		/// </summary>
		private static readonly Type TypeOfDateTime = typeof(DateTime);
		private static readonly Type TypeOfString = typeof(string);
		private static readonly Type TypeOfDecimal = typeof(decimal);
		private static readonly Type TypeOfInt = typeof(int);
		private static readonly Type TypeOfShort = typeof(short);
		private static readonly Type TypeOfLong = typeof(long);

        /// <summary>
        /// 使用arg对象的传递BindParameters
        /// 将SQL (:PARAM1,:PARAM2) 绑定 arg的属性PARAM1，PARAM2
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="arg"></param>
        /// <returns></returns>
        protected IDbDataParameter[] BindParametersToSQL(string sql, object arg)
        {
            //没有输入参数，直接返回空数组
            if (arg == null)
            {
                // With no argument, no parameters are created, so any placeholder still in the SQL
                // reaches the database unbound.
                return new IDbDataParameter[] { };
            }

            ArrayList paraArray = new ArrayList();
            Type type = arg.GetType();

            //SQL里面的参数，MM,MI,SS是有特殊所指的，不处理
            MatchCollection mc = Regex.Matches(sql, REX_SQL_PARAM);
            // REX_SQL_PARAM comes from the subclass, and its group 1 is the placeholder name.
            // Names are upper-cased before this list is checked, so mm, Mi and SS in any case
            // produce no parameter.
            List<string> spacilColumnList = new List<string> { "MM", "MI", "SS" };
            PropertyInfo pi = null;
            IDbDataParameter para;
            string columnName;
            object columnValue;

            foreach (Match m in mc)
            {
                columnName = m.Groups[1].Value;
                //不处理
                if (spacilColumnList.Contains(columnName.ToUpper()))
                {
                    continue;
                }

                //输入的不是对象，是简单类型
                if (IsSimpleType(type))
                {
                    // A plain value such as 42 is accepted only when the SQL has exactly one regex
                    // match. That count includes skipped MM, MI or SS matches. Example: "WHERE ID
                    // = :ID" with arg 42 returns one parameter ID = 42 and stops reading at once.
                    if (mc.Count == 1)
                    {
                        columnValue = arg;
                        para = CreateDataParameter(columnName, columnValue);
                        paraArray.Add(para);
                        return (IDbDataParameter[])paraArray.ToArray(typeof(IDbDataParameter));
                    }
                    else
                    {
                        throw new ArgumentException("Sql中对应的字段和传入的参数个数不相符！");
                    }
                }
                else
                {
                    // Each match adds its own parameter, so a placeholder used twice yields two
                    // parameters with the same name. A name with no public instance property,
                    // matched ignoring case, throws ArgumentException.
                    pi = type.GetProperty(columnName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
                    if (pi == null)
                    {
                        throw new ArgumentException(columnName + "未绑定值");
                    }

                    columnValue = pi.GetValue(arg, null);
                    /***
                     * 增加给特定类型属性的赋于SQLType的功能。默认是会自动判断属性的类型来进行确定赋值的SQL类型
                     * 只有添加特性的属性会起作用，方便当模糊匹配（by like）时。把参数的类型是些字段转换为字符串类型
                    ***/
                    if (pi.GetCustomAttributes(typeof(IDbTypeAttribute), false).Length == 0)
                    {
                        // Without the attribute, the subclass derives the database type from the
                        // value.
                        para = CreateDataParameter(columnName, columnValue);
                    }
                    else
                    {
                        // The attribute's Value is passed on as an Enum, which lets a property
                        // that is not a string be bound with an explicit type such as a string
                        // type for LIKE matching.
                        IDbTypeAttribute attr = (IDbTypeAttribute)pi.GetCustomAttributes(typeof(IDbTypeAttribute), false)[0];
                        para = CreateDataParameter(columnName, attr.Value, columnValue);
                    }
                    paraArray.Add(para);
                }
            }
            return (IDbDataParameter[])paraArray.ToArray(typeof(IDbDataParameter));
        }

        /// <summary>
        /// 存储过程参数绑定
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private IDbDataParameter[] BindProcedureParameters(object arg, ref ArrayList resultList)
        {
            //没有输入参数，直接返回空数组
            if (arg == null)
            {
                // A null argument yields a procedure call with no parameters, and resultList stays
                // empty.
                return new IDbDataParameter[] { };
            }

            Type type = arg.GetType();
            // Every public instance property becomes a parameter, in the order reflection returns
            // them, named exactly as the property.
            PropertyInfo[] pis = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            ArrayList paraArray = new ArrayList();
            IDbDataParameter[] paraResult = new IDbDataParameter[pis.Length];
            IDbDataParameter para;
            string columnName;
            object columnValue;
            foreach (PropertyInfo pi in pis)
            {
                object[] types = pi.GetCustomAttributes(typeof(IDbTypeAttribute), false);
                object[] directions = pi.GetCustomAttributes(typeof(ParameterDirectionAttribute), false);
                columnName = pi.Name;
                columnValue = pi.GetValue(arg, null);

                if (directions.Length == 0)
                {
                    // Each property must carry ParameterDirectionAttribute. One without it aborts
                    // binding before any command is run.
                    throw new ArgumentException(pi.Name + "未设置ParameterDirectionAttribute属性");
                }
                
                if (types.Length == 0)
                {
                    para = CreateDataParameter(columnName, columnValue);
                }
                else
                {
                    IDbTypeAttribute attr = (IDbTypeAttribute)types[0];
                    para = CreateDataParameter(columnName, attr.Value, columnValue);
                }
                ParameterDirectionAttribute rv = (ParameterDirectionAttribute)directions[0];
                para.Direction = (ParameterDirection)rv.Value;
                // Only Output parameters get a size of 1000 and are recorded in resultList for
                // ConvertResultToProcedureObject. InputOutput and ReturnValue parameters are bound
                // but not read back.
                if (para.Direction == ParameterDirection.Output)
                {
                    para.Size = 1000;
                    resultList.Add(para);
                }
                paraArray.Add(para);
            }
            return (IDbDataParameter[])paraArray.ToArray(typeof(IDbDataParameter));
        }

        protected virtual IDbCommand BindToCommand(string sql, object arg, ICriteria criteria)
        {
            // Extended blocks are resolved before binding, so the placeholders inside a dropped
            // block never become parameters. Binding runs on the rewritten text, and
            // GetDataBaseExeSql is applied only after, so the placeholder regex never sees the
            // hook's output.
            string commandSQL = AnalyseSQL(sql, arg, criteria);
            IDbDataParameter[] paras = BindParametersToSQL(commandSQL, arg);
            IDbCommand comm = CreateCommand();
            comm.CommandText = GetDataBaseExeSql(commandSQL);
            // The command gets the current _connection but no transaction; each caller assigns
            // _transaction itself.
            comm.Connection = _connection;
            foreach (IDbDataParameter para in paras)
            {
                comm.Parameters.Add(para);
            }
            return comm;
        }

        /// <summary>
        /// The default returns the text unchanged. A subclass can override it to rewrite the final
        /// command text just before execution.
        /// </summary>
        protected virtual string GetDataBaseExeSql(string sql)
        {
            return sql;
        }

        /// <summary>
        /// Only the procedure name becomes CommandText. Callers set CommandType to StoredProcedure
        /// and the timeout themselves.
        /// </summary>
        private IDbCommand BindToProcedureCommand(string proName, object arg, ref ArrayList resultList)
        {
            IDbDataParameter[] paras = BindProcedureParameters(arg, ref resultList);
            IDbCommand comm = CreateCommand();
            comm.CommandText = proName;
            comm.Connection = _connection;
            foreach (IDbDataParameter para in paras)
            {
                comm.Parameters.Add(para);
            }
            return comm;
        }

		/// <summary>
		/// 输出添加排序的SQL语句
		/// </summary>
		/// <param name="sql">查询语句</param>
		/// <param name="sort">排序</param>
		/// <returns>扩展后的SQL语句</returns>
		protected string AppendSortSQL(string sql, SortCondition sort)
		{
			// No sort condition, or an empty field list, leaves the SQL untouched.
			if (sort == null || sort.Fields == null || sort.Fields.Length == 0)
			{
				return sql;
			}
            else
			{
                string fields = string.Empty;
                foreach (string t in sort.Fields)
                {
                    if (!string.IsNullOrEmpty(fields)) fields += ",";
                    fields += t;
                }
                fields = fields.ToUpper();
                // One direction applies to all fields. Example: Fields {"name","id"} with IsAsc
                // false gives "SELECT * FROM ( sql ) T ORDER BY NAME,ID DESC".
                string sequenceStr = (sort.IsAsc || sort == null) ? "ASC" : "DESC";
                return string.Format("SELECT * FROM ( {0} ) T ORDER BY {1} {2}", sql, fields, sequenceStr);
			}
		}

		#endregion

		#region 各种查询种类的实现

        /// <summary>
        /// 将DataReader中所有的记录转化为OBJECT
        /// </summary>
        /// <param name="type"></param>
        /// <param name="reader"></param>
        /// <returns></returns>
        private Object[] ConvertDataReaderToObjects(Type type, IDataReader reader)
        {
            ArrayList list = new ArrayList();
            Object obj;
            PropertyInfo pi;

            // Column names are converted once before the row loop and reused for every row.
            int columnCount = reader.FieldCount;
            string[] FieldName = new string[columnCount];
            for (int j = 0; j < columnCount; j++)
            {
                //查询出来的列名需要转化为类属性名
                FieldName[j] = ConvertFieldNameToPropertyName(reader.GetName(j));
            }

            while (reader.Read())
            {
                //需要查询的数据为简单类型
                if (IsSimpleType(type))
                {
                    //赋成和原来一样的值
                    if (columnCount > 0)
                    {
                        // For a simple return type, only column 0 is read and converted with
                        // Convert.ChangeType. Example: a numeric 3.0 read as int gives 3. A reader
                        // with no columns yields an empty result.
                        obj = Convert.ChangeType(reader.GetValue(0), type);
                        list.Add(obj);
                    }
                    //简单类型的数据就从这里读下一行
                    continue;
                }
                //抛弃构造函数，创建返回类型实例
                obj = type.Assembly.CreateInstance(type.FullName);
                //给对象类型的属性赋值
                for (int i = 0; i < columnCount; i++)
                {
                    // Columns with no public property of the same name, compared ignoring case,
                    // are skipped.
                    pi = type.GetProperty(FieldName[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
                    //找到属性
                    if (pi != null)
                    {
                        //赋值非空
                        if (!reader.IsDBNull(i))
                        {
                            // decimal and int properties go through Convert, so a database numeric
                            // 12.0 becomes 12 for an int property. Properties that can hold a
                            // string, which includes object, receive the value's text. Anything
                            // else is converted to the underlying type of a Nullable, so int?
                            // works as well.
                            if (pi.PropertyType == typeof(decimal))
                            {
                                pi.SetValue(obj, Convert.ToDecimal(reader.GetValue(i)), null);
                            }
                            else if (pi.PropertyType == typeof(int))
                            {
                                pi.SetValue(obj, Convert.ToInt32(reader.GetValue(i)), null);
                            }
                            else if (pi.PropertyType.IsAssignableFrom(typeof(string)))
                            {
                                pi.SetValue(obj, reader.GetValue(i).ToString(), null);
                            }
                            else
                            {
                                pi.SetValue(obj, Convert.ChangeType(reader.GetValue(i), Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType), null);
                            }
                        }
                        else if (pi.PropertyType.IsAssignableFrom(typeof(string)))
                        {
                            // A database null sets string-compatible properties to an empty
                            // string. Properties of any other type keep the default value from the
                            // parameterless constructor.
                            pi.SetValue(obj, string.Empty, null);
                        }
                    }
                }

                list.Add(obj);
            }
            // The reader is closed here only when every row converts. If a conversion throws, the
            // reader stays open until the caller's CloseConnection runs.
            reader.Close();
            if (IsSimpleType(type))
            {
                // An array of value types such as int[] cannot be cast to object[], so simple
                // results are returned as a plain object array.
                return list.ToArray();
            }
            // ToArray(type) builds an array of the model type, such as Foo[], which array
            // covariance lets pass as object[] and lets callers cast back to the model type.
            return (Object[])list.ToArray(type);
        }

        /**
         * 将存储过程结果放入结果集
         */
        private Object ConvertResultToProcedureObject(Type type, ArrayList resultList)
        {
            Object obj;
            PropertyInfo pi;
            //抛弃构造函数，创建返回类型实例
            obj = type.Assembly.CreateInstance(type.FullName);
            //给对象类型的属性赋值
            for (int i = 0; i < resultList.Count; i++)
            {
                //找到属性
                IDbDataParameter p = (IDbDataParameter)resultList[i];
                // Output parameters are matched to properties by parameter name, ignoring case.
                // Values are stored as text, so each matching property must accept a string or
                // SetValue throws.
                pi = type.GetProperty(p.ParameterName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
                if (pi != null)
                {
                    pi.SetValue(obj, p.Value.ToString(), null);
                }
            }

            return obj;
        }
		/// <summary>
		///  将DataReader中的数据转化为DataTable
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		private DataTable ConvertDataReaderToDataTable(IDataReader reader)
		{
			// Column names and CLR types come from the reader. A duplicate column name makes
			// Columns.Add throw, and that error is rewrapped below like any other.
			DataTable dt = new DataTable();

			//构建DataTable
			try
			{
				//构建dt的字段
                int fieldsCount = reader.FieldCount;
				for (int i = 0; i < fieldsCount; i++)
				{
					dt.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
				}
				//Load数据
				while (reader.Read())
				{
					DataRow dr = dt.NewRow();
					for (int i = 0; i < fieldsCount; i++)
					{
						dr[i] = reader.GetValue(i);
					}

					dt.Rows.Add(dr);
				}
				reader.Close();
			}
			catch (Exception ex)
			{
				// Only the message text is carried into DatabaseException.
				throw new Exceptions.DatabaseException(ex.Message);
			}
			return dt;
		}

		/// <summary>
		/// 转换查询结果的列名到对象类型的属性名
		/// </summary>
		/// <param name="fieldName"></param>
		/// <returns></returns>
		private string ConvertFieldNameToPropertyName(string fieldName)
		{
			// Returns the name unchanged; matching to properties relies on the case-insensitive
			// GetProperty lookups.
			string pName = string.Empty;
			pName = fieldName;
			return pName;
		}

		private bool IsSimpleType(Type t)
		{
			// Includes string, decimal and the listed primitives, but not DateTime, Guid, uint or
			// Nullable types, which therefore take the object-mapping path in
			// ConvertDataReaderToObjects.
			return (typeof(string) == t) || (typeof(int) == t) ||
		   (typeof(float) == t) || (typeof(double) == t)
		   || (typeof(decimal) == t) || (typeof(bool) == t)
		   || (typeof(char) == t) || (typeof(sbyte) == t)
		   || (typeof(byte) == t) || (typeof(short) == t)
		   || (typeof(ushort) == t) || (typeof(long) == t)
		   || (typeof(ulong) == t);
		}
		#endregion

		#region IDataProvider 方法实现

        /// <summary>
        /// 执行Insert Update Delete DML语句，DDL语句，放回影响行数
        /// </summary>
        /// <param name="sql">Insert Update Delete DML语句，DDL语句</param>
        /// <param name="arg">SQL中的占位符PlaceHolder需要替换的参数</param>
        /// <returns></returns>
        public int ExecuteNonQuery(string sql, object arg)
        {
            // Example flow: open the connection, bind the command without criteria, attach
            // _transaction (null when none is active), execute, count, then close and report in
            // finally.
            DateTime time1 = DateTime.Now;
            int result = -1;
            IDbCommand comm = null;
            try
            {
                OpenConnection();
                comm = BindToCommand(sql, arg, null);
                comm.Transaction = _transaction;
                result = comm.ExecuteNonQuery();
                _queriesCnt++;
            }
            catch (Exception e)
            {
                // Failures are reported with code 5 and the message joined to the raw SQL by '#'.
                // The DatabaseException carries the command once binding has produced one.
                mon.SendMsg_sql(e.Message + "#" + sql, 5, time1, DateTime.Now, arg);
                if (comm != null)
                    throw new Exceptions.DatabaseException(e.Message, comm);
                else
                    throw new Exceptions.DatabaseException(e.Message);
            }
            finally
            {
                // The finally block also runs after a failure, so a failing call reports code 5
                // and then code 2 for the same SQL.
                CloseConnection();
                mon.SendMsg_sql(sql, 2, time1, DateTime.Now, arg);
            }
            return result;
        }

        /// <summary>
        /// The table takes columns as arrays: each dictionary value is an array with at least len
        /// elements, and row i uses element i of every array. Example: {"ID": int[]{1,2}, "NAME":
        /// string[]{"a","b"}} with len 2 runs "INSERT INTO T (ID,NAME) VALUES (:ID,:NAME)" twice.
        /// </summary>
        public int BatchInsert(string tableName, Dictionary<string, Object> columnRowData, int len)
        {
            bool rest = string.IsNullOrEmpty(tableName);
            if (rest)
            {
                throw new ArgumentException("必须指定批量插入的表名称", "tableName");
            }

            bool restCol = (columnRowData == null || columnRowData.Count < 1);
            if (restCol)
            {
                throw new ArgumentException("必须指定批量插入的字段名称", "columnRowData");
            }
            
            int updateCount = 0;

            string[] keys = columnRowData.Keys.ToArray();
            StringBuilder upDateSQL = new StringBuilder();
            if (columnRowData.Count > 0)
            {
                Npgsql.NpgsqlTransaction transaction = null;

                try
                {
                    upDateSQL.AppendFormat("INSERT INTO {0} (", tableName);
                    upDateSQL.Append(string.Join(",", keys));
                    upDateSQL.Append(") VALUES (");
                    // Placeholders here use a fixed ':' prefix rather than PRE_PARAM, and column
                    // names double as parameter names.
                    upDateSQL.Append(":"+ string.Join(",:", keys));
                    upDateSQL.Append(")");

                    OpenConnection();

                    // This is a separate Npgsql transaction, not _transaction, and the cast
                    // requires the subclass's connection to be an NpgsqlConnection.
                    transaction = (Npgsql.NpgsqlTransaction)Connection.BeginTransaction();

                    for (int i = 0; i < len; i++)
                    {
                        Npgsql.NpgsqlCommand comm = new Npgsql.NpgsqlCommand();
                        comm.Connection = (Npgsql.NpgsqlConnection)Connection;
                        comm.CommandType = CommandType.Text;
                        comm.CommandText = upDateSQL.ToString();
                        // A fresh command is built per row, each with the TimeOutSce limit in
                        // seconds.
                        comm.CommandTimeout = TimeOutSce;

                        foreach (string key in keys)
                        {
                            // The parameter type follows the runtime type of the whole column
                            // array, and StringBuilder elements are sent as their string text.
                            NpgsqlTypes.NpgsqlDbType oracleDbType = GetOracleDbType(columnRowData[key]);

                            Npgsql.NpgsqlParameter para = new Npgsql.NpgsqlParameter(key, oracleDbType);

                            para.Direction = ParameterDirection.Input;
                            if (columnRowData[key] is StringBuilder[])
                            {
                                para.Value = ((Array)columnRowData[key]).GetValue(i).ToString();
                            }
                            else
                            {
                                para.Value = ((Array)columnRowData[key]).GetValue(i);
                            }
                            comm.Parameters.Add(para);
                        }

                        comm.Transaction = transaction;
                        updateCount += comm.ExecuteNonQuery();
                    }
                    // Commits only after all len rows succeed. With len 0 an empty transaction
                    // commits and 0 is returned.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (transaction != null)
                    {
                        // Any failure, including an array shorter than len, rolls back every row
                        // inserted so far.
                        transaction.Rollback();
                    }
                    throw ex;
                }
                finally
                {
                    if (Connection != null)
                    {
                        // Closes Connection directly instead of through CloseConnection.
                        Connection.Close();
                    }
                }
            }

            return updateCount;
        }

        /// <summary>
        /// All items run inside one Npgsql transaction, and the return value is the total of
        /// affected rows across every item.
        /// </summary>
        public int BatchInsert(List<BatchDMLParameter> batchInsertParameterList)
        {
            bool restCol = (batchInsertParameterList == null);
            if (restCol)
            {
                throw new ArgumentException("必须指定", "batchInsertParameterList");
            }
            int updateCount = 0;

            // The connection is opened and the transaction begun before the try block, so a
            // failure here is thrown without the rollback below.
            OpenConnection();
            Npgsql.NpgsqlTransaction transaction = (Npgsql.NpgsqlTransaction)Connection.BeginTransaction();
            try
            {
                List<string> spacilColumnList = new List<string> { "MM", "MI", "SS" };
                string sqlStr = string.Empty;

                foreach (BatchDMLParameter para in batchInsertParameterList)
                {
                    sqlStr = para.rSQL;
                    Dictionary<string, Object> columnRowData = para.fieldValueInfoList;
                    int len = para.Len;


                    bool restSql = string.IsNullOrEmpty(sqlStr);
                    if (restSql)
                    {
                        // An item with no SQL or no column arrays aborts the whole batch,
                        // including rows already run for earlier items.
                        transaction.Rollback();
                        throw new ArgumentException("必须指定DML语句", "rSQL");
                    }

                    restCol = (columnRowData == null || columnRowData.Count < 1);
                    if (restCol)
                    {
                        transaction.Rollback();
                        throw new ArgumentException("必须指定批量插入的字段名称", "columnRowData");
                    }

                    MatchCollection mc = Regex.Matches(para.rSQL, REX_SQL_PARAM);
                    string columnName;
                    foreach (Match m in mc)
                    {
                        columnName = m.Groups[1].Value;

                        //不处理
                        if (spacilColumnList.Contains(columnName.ToUpper()))
                        {
                            continue;
                        }
                        //SQL中的置换符比较特殊
                        para.rSQL = para.rSQL.Replace(m.Groups[0].Value, PRE_PARAM + columnName);
                    }
                    sqlStr = para.rSQL;
                    string[] keys = columnRowData.Keys.ToArray();
                    if (columnRowData.Count > 0)
                    {
                        for (int i = 0; i < len; i++)
                        {
                            Npgsql.NpgsqlCommand comm = new Npgsql.NpgsqlCommand();
                            comm.Connection = (Npgsql.NpgsqlConnection)Connection;
                            comm.CommandType = CommandType.Text;
                            comm.CommandText = para.rSQL;
                            comm.CommandTimeout = TimeOutSce;

                            // Every dictionary entry becomes a parameter for each row, named by
                            // its key, with element i taken from its array as in the single-table
                            // overload.
                            foreach (var pair in columnRowData)
                            {
                                NpgsqlTypes.NpgsqlDbType oracleDbType = GetOracleDbType(pair.Value);

                                Npgsql.NpgsqlParameter dbPara = new Npgsql.NpgsqlParameter(pair.Key, oracleDbType);
                                dbPara.Direction = ParameterDirection.Input;
                                if (pair.Value is StringBuilder[])
                                {
                                    dbPara.Value = ((Array)pair.Value).GetValue(i).ToString();
                                }
                                else
                                {
                                    dbPara.Value = ((Array)pair.Value).GetValue(i);
                                }
                                comm.Parameters.Add(dbPara);
                            }

                            comm.Transaction = transaction;
                            updateCount += comm.ExecuteNonQuery();
                        }
                    }
                }
                transaction.Commit();
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                throw ex;
            }
            finally
            {
                if (Connection != null)
                {
                    Connection.Close();
                }
            }
            return updateCount;
        }

        /// <summary>
        /// The type is chosen from the runtime array type; the first matching branch wins, and
        /// unlisted types such as object[] fall back to Varchar. float[] takes the Double branch,
        /// so the Numeric branch is reached only by decimal[] and double[]. Guid[] is sent as
        /// Varchar.
        /// </summary>
        private static NpgsqlTypes.NpgsqlDbType GetOracleDbType(Object value)
        {
            NpgsqlTypes.NpgsqlDbType oracleDbType = NpgsqlTypes.NpgsqlDbType.Varchar;

            if (value is string[])
            {
                oracleDbType = NpgsqlTypes.NpgsqlDbType.Varchar;
            }
            else if (value is DateTime[])
            {
                oracleDbType = NpgsqlTypes.NpgsqlDbType.Timestamp;
            }
            else if (value is float[])
            {
                oracleDbType = NpgsqlTypes.NpgsqlDbType.Double;
            }
            else if ((value is int[]) || (value is short[]))
            {
                oracleDbType = NpgsqlTypes.NpgsqlDbType.Integer;
            }
            else if (value is long[])
            {
                oracleDbType = NpgsqlTypes.NpgsqlDbType.Bigint;
            }
            else if (value is decimal[] || value is double[] || value is float[])
            {
                oracleDbType = NpgsqlTypes.NpgsqlDbType.Numeric;
            }
            else if (value is Guid[])
            {
                oracleDbType = NpgsqlTypes.NpgsqlDbType.Varchar;
            }
            else if (value is bool[] || value is bool[])
            {
                oracleDbType = NpgsqlTypes.NpgsqlDbType.Boolean;
            }
            else if ((value is byte[]) || (value is byte[]) || (value is byte[][]) || (value is byte[][]))
            {
                oracleDbType = NpgsqlTypes.NpgsqlDbType.Bytea;
            }
            else if (value is char[])
            {
                oracleDbType = NpgsqlTypes.NpgsqlDbType.Char;
            }
            else if (value is StringBuilder[])
            {
                oracleDbType = NpgsqlTypes.NpgsqlDbType.Text;
            };

            return oracleDbType;
        }

        /// <summary>
        /// 执行查询，根据输入参数返回自定义对象
        /// </summary>
        /// <param name="ret">重返对象</param>
        /// <param name="sql">SQL语句</param>
        /// <param name="arg">SQL中的占位符PlaceHolder需要替换的参数</param>
        /// <returns>自定义对象</returns>
        public object ExecuteObject(Type ret, string sql, object arg)
		{
			// Runs the full unpaged query and reads every row, then returns the first one, or null
			// when there are none.
			Object[] objs = ExecuteList(-1, -1, ret, sql, arg);

			return objs.Length > 0 ? objs[0] : null;
		}

		/// <summary>
		/// 执行查询，无排序条件，返回自定义对象列表
		/// </summary>
        /// <param name="ret">返回类型</param>
		/// <param name="sql">DQL语句</param>
		/// <param name="arg">SQL中的占位符PlaceHolder需要替换的参数</param>
		/// <returns>对象列表</returns>
		public object[] ExecuteList(Type ret, string sql, object arg)
		{
			// Each shorter overload supplies the missing pieces: -1 page values, null criteria and
			// null sort.
			return ExecuteList(-1, -1, ret, sql, arg);
		}

		/// <summary>
		/// 执行查询，无排序条件，返回自定义对象列表
		/// </summary>
		/// <param name="pageSize">当页记录数量</param>
		/// <param name="pageIndex">当页页码号（从0开始）</param>
		/// <param name="ret">返回类型</param>
		/// <param name="sql">DQL语句</param>
		/// <param name="arg">SQL中的占位符PlaceHolder需要替换的参数</param>
		/// <returns>对象列表</returns>
		public object[] ExecuteList(int pageSize, int pageIndex, Type ret, string sql, object arg)
		{
			return ExecuteList(pageSize, pageIndex, ret, sql, arg, null);
		}
		
		/// <summary>
		/// 执行查询，有排序条件，返回自定义对象列表
		/// </summary>
		/// <param name="pageSize">当页记录数量</param>
		/// <param name="pageIndex">当页页码号（从0开始）</param>
		/// <param name="ret">返回类型</param>
		/// <param name="sql">DQL语句</param>
		/// <param name="arg">SQL中的占位符PlaceHolder需要替换的参数</param>
		/// <param name="sort">排序条件</param>
		/// <returns>对象列表</returns>
		public object[] ExecuteList(int pageSize, int pageIndex, Type ret, string sql, object arg, SortCondition sort)
		{
			return ExecuteList(pageSize, pageIndex, ret, sql, arg, null, sort);
		}

		/// <summary>
		/// 执行查询，有排序条件，返回自定义对象列表
		/// </summary>
		/// <param name="pageSize">当页记录数量</param>
		/// <param name="pageIndex">当页页码号（从0开始）</param>
		/// <param name="ret">返回类型</param>
		/// <param name="sql">DQL语句</param>
		/// <param name="arg">SQL中的占位符PlaceHolder需要替换的参数</param>
		/// <param name="sort">排序条件</param>
		/// <returns>对象列表</returns>
		public object[] ExecuteList(int pageSize, int pageIndex, Type ret, string sql, object arg, ICriteria criteria, SortCondition sort)
		{
			// Order of steps: criteria text is appended to the raw SQL, AppendPagingSQL wraps the
			// result, then BindToCommand rewrites extended blocks and binds parameters on the
			// paged text.
			Object[] objs;
			IDbCommand comm = null;
			DateTime time1 = DateTime.Now;
			// Starts empty, so if a failure happens before paging, the finally report carries an
			// empty SQL string.
			string sql1 = string.Empty;
			try
			{
				OpenConnection();

                string sqlAfterCritiria = AppendCriteria(sql, ref criteria);
                sql1 = AppendPagingSQL(pageSize, pageIndex, sqlAfterCritiria, sort);
				CommandBehavior behavior = CommandBehavior.Default;

				comm = BindToCommand(sql1, arg, criteria);
				comm.Transaction = _transaction;
				IDataReader reader = comm.ExecuteReader(behavior);
				// ConvertDataReaderToObjects closes the reader once all rows are mapped.
				objs = ConvertDataReaderToObjects(ret, reader);
				_queriesCnt++;
			}
			catch (Exception ex)
			{
				mon.SendMsg_sql(ex.Message + "#" + sql, 5, time1, DateTime.Now, arg, criteria, sort);
				// Unlike ExecuteNonQuery, the exception here does not carry the command.
				throw new Exceptions.DatabaseException(ex.Message);
			}
			finally
			{
				CloseConnection();
				// Successful queries are reported with code 1 and the paged SQL, while errors
				// above report the original SQL.
				mon.SendMsg_sql(sql1, 1, time1, DateTime.Now, arg, criteria, sort);
			}
			return objs;
		}

		/// <summary>
		/// 根据存储过程处理结果，返回自定义类型
		/// </summary>
		/// <param name="proName"></param>
		/// <param name="ret"></param>
		/// <param name="arg"></param>
		/// <returns></returns>
		public object ExecuteProcedure(string proName, Type ret, object arg)
        {
            // Inputs come from all public properties of arg. A new instance of ret receives the
            // output parameters as strings.
            DateTime time1 = DateTime.Now;
            Object obj;
            IDbCommand comm = null;
            try
            {
                OpenConnection();
                ArrayList resultList = new ArrayList();
                comm = BindToProcedureCommand(proName, arg, ref resultList);
                // The procedure name is sent as a stored procedure call, with the TimeOutSce limit
                // in seconds.
                comm.CommandType = System.Data.CommandType.StoredProcedure;
                comm.CommandTimeout = TimeOutSce;
                comm.Transaction = _transaction;
                comm.ExecuteNonQuery();
                obj = ConvertResultToProcedureObject(ret, resultList);
                _queriesCnt++;
            }
            catch (Exception ex)
            {
                mon.SendMsg_sql(ex.Message + "#" + proName, 5, time1, DateTime.Now, arg);
                if (comm != null)
                    throw new Exceptions.DatabaseException(ex.Message, comm);
                else
                    throw new Exceptions.DatabaseException(ex.Message);
            }
            finally
            {
                CloseConnection();
                mon.SendMsg_sql(proName, 3, time1, DateTime.Now, arg);
            }
            return obj;
        }

        /// <summary>
        /// ・此方法会自动取得DAO上挂的当前的model的ModelDescription的ProcName的值作为存储过程名
        /// ・适用于ProcName与数据库里的名字不一致的情况下
        /// </summary>
        /// <returns></returns>
        public object ExecuteProcedure(object modelInfo)
        {
            // The model type must carry ModelDescription with a ProcName. CallProcName, when set,
            // is what is actually executed.
            string procName = ""; //数据库里的名字
            string callProcName = ""; //真正被调用的名字
            DateTime time1 = DateTime.Now;
            ModelDescription description = (ModelDescription)System.Attribute.GetCustomAttribute(modelInfo.GetType(), typeof(ModelDescription));
            if (description == null || string.IsNullOrEmpty(description.ProcName))
                throw new Exceptions.DatabaseException("无法获取该存储过程实体过程名称");
            procName = description.ProcName;
            callProcName = string.IsNullOrEmpty(description.CallProcName) ? procName : description.CallProcName;
            Object obj;
            IDbCommand comm = null;
            try
            {
                OpenConnection();
                ArrayList resultList = new ArrayList();
                comm = BindToProcedureCommand(callProcName, modelInfo, ref resultList);
                comm.CommandType = System.Data.CommandType.StoredProcedure;
                comm.CommandTimeout = TimeOutSce;
                comm.Transaction = _transaction;
                comm.ExecuteNonQuery();
                // The results go into a new instance of the model's type; the modelInfo passed in
                // is not updated.
                obj = ConvertResultToProcedureObject(modelInfo.GetType(), resultList);
                _queriesCnt++;
            }
            catch (Exception ex)
            {
                // Failures are reported under callProcName, while the finally report uses
                // procName.
                mon.SendMsg_sql(ex.Message + "#" + callProcName, 5, time1, DateTime.Now, modelInfo);
                if (comm != null)
                    throw new Exceptions.DatabaseException(ex.Message, comm);
                else
                    throw new Exceptions.DatabaseException(ex.Message);
            }
            finally
            {
                CloseConnection();
                mon.SendMsg_sql(procName, 3, time1, DateTime.Now, modelInfo);
            }
            return obj;
        }

        /// <summary>
        /// ParamStr holds entries separated by ';', each written as "name,type,value,direction"
        /// with at least four comma-separated fields. A value therefore cannot contain ',' or ';'.
        /// Only the output parameters are returned, in the order they were declared.
        /// </summary>
        public IDbDataParameter[] ExecuteProcedure(string proName, string ParamStr)
        {
            IDbCommand comm = null;
            ArrayList outList = new ArrayList();
            DateTime time1 = DateTime.Now;
            try
            {
                OpenConnection();
                CommandBehavior behavior = CommandBehavior.Default;

                comm = CreateCommand();
                comm.Connection = Connection;
                // Builds a CALL statement as plain text, with ':' hard-coded as the placeholder
                // prefix.
                String s = "call " + proName + "(";
                string[] paramDefs;
                // A null or empty ParamStr produces "call proName()" with no parameters.
                paramDefs = ParamStr != null ? ParamStr.Split(';') : new string[0];
                if (ParamStr != null && ParamStr.Length > 0)
                {
                    for (int j = 0; j < paramDefs.Length; j++)
                    {
                        string[] paramParts = paramDefs[j].Split(',');

                        Object txPm = paramParts[2];
                        IDbDataParameter cmdParam;
                        DbType paramDbType;

                        switch (paramParts[1].ToUpper())
                        {
                            case "NUMBER":
                                paramDbType = DbType.Decimal;
                                if (paramParts[2] == "")
                                {
                                    // An empty NUMBER value becomes the integer 0, not a decimal.
                                    txPm = 0;
                                }
                                else
                                {
                                    txPm = decimal.Parse(paramParts[2]);
                                }
                                break;
                            case "STRING":
                                paramDbType = DbType.String;
                                txPm = paramParts[2];
                                break;
                            case "DATE":
                                paramDbType = DbType.DateTime;
                                if (paramParts[2] == "" || txPm == null || string.IsNullOrEmpty(txPm.ToString()))
                                {
                                    // An empty DATE value defaults to today's date at midnight.
                                    txPm = DateTime.Today;
                                }
                                else
                                {
                                    txPm = DateTime.Parse(paramParts[2]);
                                }
                                break;
                            default:
                                paramDbType = DbType.String;
                                txPm = paramParts[2];
                                break;
                        }
                        if (txPm == DBNull.Value)
                        {
                            cmdParam = CreateDataParameter(paramParts[0], (Enum)paramDbType, txPm);
                        }
                        else
                        {
                            cmdParam = CreateDataParameter(paramParts[0], txPm);
                        }

                        // A comma is added once a ':' placeholder is already present. Example:
                        // "P_ID,NUMBER,5,IN;P_MSG,STRING,,OUT" gives "call proName(:P_ID,:P_MSG)",
                        // with P_ID = 5 as input and P_MSG as an output of size 1000.
                        if (s.IndexOf(":") > 0) s = s + ",";
                        s = s + ":" + paramParts[0];
                        // Any direction other than IN, in any case, is treated as output.
                        if ((paramParts[3].ToUpper() == "IN"))
                        {
                            cmdParam.Direction = System.Data.ParameterDirection.Input;
                        }
                        else //out param
                        {
                            cmdParam.Direction = System.Data.ParameterDirection.Output;
                            cmdParam.Size = 1000;
                            outList.Add(cmdParam);

                        }
                        comm.Parameters.Add(cmdParam);
                    }
                }
                s += ")";
                comm.CommandText = s;
                comm.CommandType = CommandType.Text;
                comm.Transaction = _transaction;
                comm.ExecuteNonQuery();
                _queriesCnt++;
            }
            catch (Exception ex)
            {
                mon.SendMsg_sql(ex.Message + "#" + proName, 5, time1, DateTime.Now, ParamStr);
                if (comm != null)
                    throw new Exceptions.DatabaseException(ex.Message, comm);
                else
                    throw new Exceptions.DatabaseException(ex.Message);
            }
            finally
            {
                CloseConnection();
                mon.SendMsg_sql(proName + ":" + ParamStr, 3, time1, DateTime.Now);
            }
            return (IDbDataParameter[])outList.ToArray(typeof(IDbDataParameter));
        }

		/// <summary>
		///  执行查询，返回结果集DataTable
		/// </summary>
		/// <param name="sql">DQL语句</param>
		/// <returns>DataTable</returns>
		public DataTable ExecuteTable(string sql)
		{
			// Each shorter overload supplies -1 for the page values, a null arg and a null sort as
			// needed.
			return ExecuteTable(-1, -1, sql, null);
		}

		/// <summary>
		///  执行查询，返回结果集DataTable
		/// </summary>
		/// <param name="sql">DQL语句</param>
		/// <param name="arg">SQL中的占位符PlaceHolder需要替换的参数</param>
		/// <returns>DataTable</returns>
		public DataTable ExecuteTable(string sql, object arg)
		{
			return ExecuteTable(-1, -1, sql, arg);
		}

		/// <summary>
		///  执行查询，返回结果集DataTable
		/// </summary>
		/// <param name="pageSize">当页记录数量</param>
		/// <param name="pageIndex">当页页码号（从0开始）</param>
		/// <param name="sql">DQL语句</param>
		/// <param name="arg">SQL中的占位符PlaceHolder需要替换的参数</param>
		/// <returns>DataTable</returns>
		public DataTable ExecuteTable(int pageSize, int pageIndex, string sql, object arg)
		{
			return ExecuteTable(pageSize, pageIndex, sql, arg, null);
		}

		/// <summary>
		/// 执行查询，结果集DataTable
		/// </summary>
		/// <param name="pageSize">当页记录数量</param>
		/// <param name="pageIndex">当页页码号（从0开始）</param>
		/// <param name="sql">DQL语句</param>
		/// <param name="arg">SQL中的占位符PlaceHolder需要替换的参数</param>
		/// <param name="sort">排序条件</param>
		/// <returns>DataTable</returns>
		public DataTable ExecuteTable(int pageSize, int pageIndex, string sql, object arg, SortCondition sort)
		{
            // Unlike ExecuteList, no criteria are applied; extended blocks are still rewritten
            // through BindToCommand.
            DataTable dt;
			IDbCommand comm = null;
			DateTime time1 = DateTime.Now;
			try
			{
				OpenConnection();
				string sql1 = AppendPagingSQL(pageSize, pageIndex, sql, sort);
				CommandBehavior behavior = CommandBehavior.Default;

				comm = BindToCommand(sql1, arg, null);
				comm.Transaction = _transaction;
				IDataReader reader = comm.ExecuteReader(behavior);
				dt = ConvertDataReaderToDataTable(reader);
				_queriesCnt++;
			}
			catch (Exception ex)
			{
				mon.SendMsg_sql(ex.Message + "#" + sql, 5, time1, DateTime.Now, arg, sort);
				throw new Exceptions.DatabaseException(ex.Message);
			}
			finally
			{
				CloseConnection();
                // Success is reported with code 1 and the original, unpaged SQL.
                mon.SendMsg_sql(sql, 1, time1, DateTime.Now,arg,sort, sort);
			}

            // Runs after the connection is closed and re-reads the setting on every call. When it
            // is true, every column name is upper-cased, so callers must index columns in upper
            // case.
            if (IsConvertDataTableColumnNameToUpper)
            {
                if (dt != null)
                {
                    foreach (DataColumn columne in dt.Columns)
                    {
                        columne.ColumnName = columne.ColumnName.ToUpper();
                    }
                }
            }

			return dt;
		}

		#endregion

		#region Orm operation methods

        public ExcuteReturn ExecuteObject(SQLType sqlType, object modelInfo)
        {
            // With -1 page values and a null sort, the call runs without paging.
            return ExecuteObject(sqlType, -1, -1, modelInfo, null);
        }

        public ExcuteReturn ExecuteObject(SQLType sqlType, int pageSize, int pageIndex, object modelInfo)
        {
            return ExecuteObject(sqlType, pageSize, pageIndex, modelInfo, null);
        }
        public ExcuteReturn ExecuteObject(SQLType sqlType, int pageSize, int pageIndex, object modelInfo, SortCondition sort)
        {
            Type convertType = typeof(SQLConstruct);
            // SQLConstruct gets PRE_PARAM, so the SQL it generates uses the same placeholder
            // prefix as the parameters built below.
            SQLConstruct _convert = (SQLConstruct)Activator.CreateInstance(convertType, new object[] { PRE_PARAM });
            IList<ReflectParam> convertResult = null;
            string sql = _convert.SQLConvert(sqlType, modelInfo, out convertResult);
            string pagingSql = AppendPagingSQL(pageSize, pageIndex, sql, sort);
            // The SQL passes through AppendPagingSQL and GetDataBaseExeSql here, and again in
            // ExecuteFormatSQL. Both hooks therefore receive their own output a second time and
            // must accept it.
            pagingSql = GetDataBaseExeSql(pagingSql);
            List<IDataParameter> parameters = new List<IDataParameter>();
            foreach (ReflectParam pt in convertResult)
            {
                // A ReflectParam without an attribute lets the subclass infer its type; one with
                // an attribute passes its IDbTypeAttribute value.
                if (pt.Attr == null)
                {
                    parameters.Add(CreateDataParameter(pt.Name, pt.Value));
                }
                else
                {
                    parameters.Add(CreateDataParameter(pt.Name, ((IDbTypeAttribute)pt.Attr).Value, pt.Value));
                }
            }

            return ExecuteFormatSQL(sqlType, pagingSql, modelInfo, parameters);
        }

        /// <summary>
        /// SELECT and SELECT_TO_LIST read into a DataTable, and SELECT_TO_LIST also maps rows onto
        /// modelInfo's type. COUNT reads a DataTable too. Every other SQLType runs as a non-query,
        /// and only that path sets EffectRowsCount.
        /// </summary>
        public ExcuteReturn ExecuteFormatSQL(SQLType sqlType, string sql, object modelInfo, List<IDataParameter> paramList)
        {
            DataTable dt = null;
            Object[] objList = null;
            int cnt = 0;
            IDbCommand comm = null;

            DateTime time1 = DateTime.Now;
            try
            {
                OpenConnection();
                string executeSQL = AppendPagingSQL(-1, -1, sql, null);
                executeSQL = GetDataBaseExeSql(executeSQL);
                CommandBehavior behavior = CommandBehavior.Default;

                comm = CreateCommand();
                comm.CommandText = executeSQL;
                comm.Connection = Connection;
                // Each entry is cast to IDbDataParameter, so paramList must hold only that
                // interface's implementations or the cast throws.
                foreach (IDbDataParameter para in paramList)
                {
                    comm.Parameters.Add(para);
                }
                comm.Transaction = _transaction;

                if (sqlType == SQLType.SELECT || sqlType == SQLType.SELECT_TO_LIST)
                {
                    IDataReader reader = comm.ExecuteReader(behavior);
                    dt = ConvertDataReaderToDataTable(reader);
                    // Success is reported inside each branch with code 1 for selects and code 2
                    // for counts and changes; the finally block only closes the connection.
                    mon.SendMsg_sql(sql, 1, time1, DateTime.Now, modelInfo, paramList);
                    if (sqlType == SQLType.SELECT_TO_LIST)
                    {
                        objList = ConvertDataToList(dt, modelInfo.GetType());
                    }
                }
                else if (sqlType == SQLType.COUNT)
                {
                    IDataReader reader = comm.ExecuteReader(behavior);
                    dt = ConvertDataReaderToDataTable(reader);
                    mon.SendMsg_sql(sql, 2, time1, DateTime.Now, modelInfo, paramList);
                }
                else
                {
                    cnt = comm.ExecuteNonQuery();
                    mon.SendMsg_sql(sql, 2, time1, DateTime.Now, modelInfo, paramList);
                }
                _queriesCnt++;
            }
            catch (Exception ex)
            {
                mon.SendMsg_sql(ex.Message + "#" + sql, 5, time1, DateTime.Now, modelInfo, paramList);
                if (comm != null)
                    throw new Exceptions.DatabaseException(ex.Message, comm);
                else
                    throw new Exceptions.DatabaseException(ex.Message);
            }
            finally
            {
                CloseConnection();
            }
            // ExcuteSQLFormat is the caller's SQL upper-cased, before the paging and
            // GetDataBaseExeSql hooks in this method.
            return new ExcuteReturn() { ExcuteSQLFormat = sql.ToUpper(), EffectRowsCount = cnt, ResultDt = dt, ResultList = objList };

        }

		public DAO GetDao()
		{
            // The DAO is created around this provider instance, so it shares this provider's
            // connection and transaction state.
            DAO dao = (DAO)Activator.CreateInstance(typeof(DAO), new Object[] { this });
			return dao;
		}

		/// <summary>
		/// Columns map to properties by name, ignoring case. decimal and int properties are
		/// converted; every other property is set to the value's text, so those properties must be
		/// strings or SetValue throws. A null maps to an empty string for string properties only.
		/// </summary>
		public T[] ConvertDataToList<T>(DataTable dt)
		{
			List<T> list = new List<T>();
			Type type = typeof(T);

			object obj = null;
			PropertyInfo pi;
			foreach (DataRow dr in dt.Rows)
			{
				//Create instance
				obj = type.Assembly.CreateInstance(type.FullName);
				foreach (DataColumn dc in dt.Columns)
				{
					pi = type.GetProperty(dc.ColumnName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
					if (pi == null) continue;
					if (dr[dc.ColumnName] != null && dr[dc.ColumnName] != DBNull.Value)
					{
						if (pi.PropertyType == typeof(decimal))
						{
							pi.SetValue(obj, Convert.ToDecimal(dr[dc.ColumnName]), null);
						}
						else if (pi.PropertyType == typeof(int))
						{
							pi.SetValue(obj, Convert.ToInt32(dr[dc.ColumnName]), null);
						}
						else
						{
							pi.SetValue(obj, dr[dc.ColumnName].ToString(), null);
						}
					}
					else if (pi.PropertyType == typeof(string))
					{
						pi.SetValue(obj, string.Empty, null);
					}
				}
				list.Add((T)obj);
			}
			return list.ToArray();
		}

		/// <summary>
		/// Follows the same mapping rules as the generic version, but returns an array of the
		/// runtime type so callers can cast it back to the model array.
		/// </summary>
		private object[] ConvertDataToList(DataTable dt, Type type)
		{
			ArrayList list = new ArrayList();
			object obj = null;
			PropertyInfo pi;
			foreach (DataRow dr in dt.Rows)
			{
				//Create instance
				obj = type.Assembly.CreateInstance(type.FullName);
				foreach (DataColumn dc in dt.Columns)
				{
					pi = type.GetProperty(dc.ColumnName.ToUpper(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);

					if (pi == null) continue;

					if (dr[dc.ColumnName] != null && dr[dc.ColumnName] != DBNull.Value)
					{
						if (pi.PropertyType == typeof(decimal))
						{
							pi.SetValue(obj, Convert.ToDecimal(dr[dc.ColumnName]), null);
						}
						else if (pi.PropertyType == typeof(int))
						{
							pi.SetValue(obj, Convert.ToInt32(dr[dc.ColumnName]), null);
						}
						else
						{
							pi.SetValue(obj, dr[dc.ColumnName].ToString(), null);
						}
					}
					else if (pi.PropertyType == typeof(string))
					{
						pi.SetValue(obj, string.Empty, null);
					}
				}
				list.Add(obj);
			}
			return (object[])list.ToArray(type);
		}

        #endregion

        /// <summary>
        /// A no-op in this class; subclasses can override it to lock the row for a model.
        /// </summary>
        public virtual void Lock(object modelInfo)
        {
        }
        /// <summary>
        /// Zero means not loaded yet, which makes TimeOutSce read the configuration.
        /// </summary>
        private int _TimeOutSce = 0;

        /// <summary>
        /// Starts true, so transactions are honored until HasTransaction(false) is called.
        /// </summary>
        private bool _HasTransaction = true;

        public int TimeOutSce
        {
            get
            {
                // Reads DataProviderTimeOutSce once and caches it. A missing or unparsable value
                // gives 300 seconds. A configured 0 is not cached, so the setting is read again on
                // the next access, and assigning 0 forces a reload the same way.
                if (_TimeOutSce == 0)
                {
                    // 尝试取得timeoutsce设置
                    int result;
                    string dftsStr = ConfigurationManager.AppSettings["DataProviderTimeOutSce"];
                    if (int.TryParse(dftsStr, out result))
                    {
                        _TimeOutSce = result;
                        return result;
                    }
                    else
                    {
                        _TimeOutSce = 300;
                        return _TimeOutSce;
                    }
                }
                else
                    return _TimeOutSce;
            }
            set { _TimeOutSce = value; }
        }

        /// <summary>
        /// 设置是否支持事务操作
        /// </summary>
        public void HasTransaction(bool b)
        {
            // With false, Begin, Commit and Abort skip their transaction work. Commit and Abort
            // still close and dispose the connection.
            _HasTransaction = b;
        }
		/// <summary>
		/// 开始数据库事务，若在TimeOutSce秒以内未提交事务，将强制回滚
		/// </summary>
		public void BeginTransaction()
		{
			// Uses TimeOutSce, 300 seconds unless configured, as the time allowed before the
			// commit is refused.
			this.BeginTransaction(TimeOutSce);
		}
		/// <summary>
		/// 开始数据库事务，若time秒后未提交事务，将强制回滚
		/// </summary>
		/// <param name="time">等待时间</param>
		public void BeginTransaction(int time)
		{

            // The begin event is reported with code 4 even when no new transaction is started.
            DateTime msgtime = DateTime.Now;
            mon.SendMsg_sql("开始事务", 4, msgtime, msgtime, time);

            // A call made while a transaction is already open does nothing, so nested begins share
            // the outer transaction, and the first commit or abort ends it.
            if (_HasTransaction && !IsTransaction)
            {
                _timedOut = false;
                // This is a one-shot timer, since a period of -1 means no repeat. time is in
                // seconds: 0 fires at once, a negative value throws, and a value above 2147483
                // makes time * 1000 overflow int.
                _TimeOut = new Timer(timercall, null, time * 1000, -1);
                OpenConnection();
                // _transaction is bound to the connection that the following commands receive
                // through BindToCommand.
                _transaction = _connection.BeginTransaction();
            }
		}

		/// <summary>
		/// 开始数据库事务，若time秒后未提交事务，将强制回滚
		/// </summary>
		/// <param name="time">等待时间</param>
		/// <param name="iso"></param>
		public void BeginTransaction(int time, IsolationLevel iso)
		{
			// Behaves like BeginTransaction(int), but starts the transaction with the given
			// isolation level.
			DateTime msgtime = DateTime.Now;
			mon.SendMsg_sql("开始事务", 4, msgtime, msgtime, time);

			if (_HasTransaction && !IsTransaction)
			{
				_timedOut = false;
				_TimeOut = new Timer(timercall, null, time * 1000, -1);
                OpenConnection();
				_transaction = _connection.BeginTransaction(iso);
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread. It stops the timer, sets _timedOut and reports code 5
		/// through the caught exception. The transaction itself stays untouched until the owning
		/// thread calls CommitTransaction.
		/// </summary>
		private void timercall(object state)
		{
			try
			{
				if (_TimeOut != null) _TimeOut.Dispose();
				_timedOut = true;
				throw new Exception("操作超时"); ;
			}
			catch (Exception ex)
			{
				mon.SendMsg_sql(ex.Message, 5, DateTime.Now, DateTime.Now);
			}
		}


		/// <summary>
		/// 提交数据库事务
		/// </summary>
		public void CommitTransaction()
		{
			// The commit event is reported with code 4 before any checks.
			DateTime time = DateTime.Now;
			mon.SendMsg_sql("事务提交", 4, time, time);

			if (_HasTransaction && IsTransaction)
			{
				
				//取消等待定时器
				if (_TimeOut != null) _TimeOut.Dispose();
			
				// After a timeout the work is rolled back instead of committed. AbortTransaction
				// also releases the connection, and the caller then gets an exception.
				if (_timedOut)
				{
					AbortTransaction();
					throw new Exception("操作超时");
				}

				if (_transaction != null)
				{
					_transaction.Commit();
					// Clearing the field makes IsTransaction false, so later commands run without
					// a transaction.
					_transaction = null;
				}
                
			}

            // 释放连接
            if (Connection != null)
            {
                // The connection is released whether or not a transaction was active, so later
                // calls depend on OpenConnection to provide a new one.
                if (Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                } 
                Connection.Dispose();
                Connection = null;
            }
		
		}

		/// <summary>
		/// 回滚数据库事务
		/// </summary>
		public void AbortTransaction()
		{
			// The rollback event is reported with code 4 before any checks.
			DateTime time = DateTime.Now;
			mon.SendMsg_sql("事务回滚", 4, time, time);

			if (_HasTransaction && IsTransaction)
			{
				//取消等待定时器
				if (_TimeOut != null) _TimeOut.Dispose();

				if (_transaction != null)
				{
					// The rollback happens before Dispose, then the field is cleared so
					// IsTransaction turns false.
					_transaction.Rollback();
					_transaction.Dispose();
					_transaction = null;

				}
				
			}

            // 释放连接
            if (Connection != null)
            {
                // As in CommitTransaction, the connection is closed, disposed and set to null even
                // when no transaction was active.
                if (Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
                Connection.Dispose();
                Connection = null;
            }
		}

		/// <summary>
		/// 资源释放,用来释放MS数据库连接和释放非MS托管资源
		/// </summary>
		public void DisposeObject()
		{
			// Same as Dispose: only CloseConnection runs.
			this.Dispose();
		}
	}
}
