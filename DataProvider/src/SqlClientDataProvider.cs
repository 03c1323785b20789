/*
 * Runs SQL text and stored procedures through ADO.NET interfaces. Annotated SQL plus a parameter
 * object becomes a bound command, and results come back as typed objects, DataTables or
 * output-parameter values. Each execute method follows the same path: OpenConnection, build the
 * command, attach the current transaction, execute, increment the query counter, then
 * CloseConnection and report to the monitor in a finally block. Command building uses AnalyseSQL
 * to rewrite optional blocks and criteria, then BindParametersToSQL or BindProcedureParameters to
 * derive parameters by reflection over the argument's properties. Subclasses supply the parameter
 * syntax, parameter and command creation, connection handling and paging SQL. A transaction begun
 * with BeginTransaction is shared by later calls on the same instance until CommitTransaction or
 * AbortTransaction ends it and drops the connection, and a one-shot timer can mark it timed out so
 * the next commit rolls back instead.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections;
using System.Text;
using Exceptions;
using System.Data;
using System.Reflection;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace DataProvider
{ 
	/// <summary>
	/// Concrete providers derive from this class and implement the abstract members. OpenConnection
	/// has to leave the connection set, because BeginTransaction calls BeginTransaction on
	/// _connection right after it and the command builders read Connection directly.
	/// </summary>
	public abstract class SqlClientDataProvider : IDataProvider, IDisposable
	{
		#region 常量定义
		//用于操作类型转换的静态变量
		static readonly Type TypeOfDateTime =typeof(System.DateTime);
		/// <summary>
		/// Together with TypeOfDateTime, these are compared with a property value's runtime type in
		/// IsNull, where the default value of each of these types counts as null.
		/// </summary>
		static readonly Type TypeOfString=typeof(string);
		static readonly Type TypeOfDecimal=typeof(decimal);
		static readonly Type TypeOfInt=typeof(int);
		static readonly Type TypeOfShort=typeof(short);
        static readonly Type TypeOfLong = typeof(long);
		//SQL 操作常量定义
		protected const string REX_SQL_EX="\\/\\*\\{([a-zA-Z]+) ([a-zA-Z_0-9]+)\\}([^\\/\\*]+)\\*\\/";
		protected const string EX_COMM_NOT_NULL="NOTNULL";
		

		
		/// <summary>
		/// Formatted with a criteria name and PRE_PARAM, this gives the text a Condition entry
		/// replaces: the name, ' = ', then the prefix followed by the name again. For the name ID
		/// that is 'ID = ' + prefix + 'ID'.
		/// </summary>
		protected const string CONDITON_STR="{0} = {1}{0}";//条件SQL模板
		/// <summary>
		/// Matches a comma followed only by whitespace before ')'. AnalyseSQL uses it to drop the
		/// comma left behind when the last optional item of a list is removed, so 'INSERT INTO T
		/// (A, B, )' becomes 'INSERT INTO T (A, B)'.
		/// </summary>
		protected const string REX_SQL_INSERT=",\\s*\\)";
        //用于反射来创建类实例的参数数组
		static readonly System.Type[] CONSTRUCTOR_ARGS_TYPE=  new Type[]{typeof(string)};
		#endregion
		#region 抽象函数
		/// <summary>
		/// 获取替换变量的正则表达式
		/// </summary>
		protected abstract string REX_SQL_PARAM{get;}
		/// <summary>
		/// 参数前缀
		/// </summary>
		protected abstract string PRE_PARAM{get;}

		/// <summary>
		/// 实例化一个Parameter对象
		/// </summary>
		/// <param name="name"></param>
		/// <param name="dbType"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		protected abstract IDbDataParameter CreateDataParameter(string name,System.Enum dbType,object value);

		/// <summary>
		///  实例化一个Parameter对象
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		protected abstract IDbDataParameter CreateDataParameter(string name,object value);

		/// <summary>
		/// 创建Command对象
		/// </summary>
		/// <returns></returns>
		protected abstract IDbCommand CreateCommand();

		/// <summary>
		/// 打开数据库链接
		/// </summary>
		/// <returns></returns>
		protected abstract void OpenConnection();
		/// <summary>
		/// 关闭数据库链接
		/// </summary>
		protected abstract void CloseConnection();
		/// <summary>
		/// 为执行SQL 加上分页语句
		/// </summary>
		/// <param name="pageSize">页大小 页大小小于等于0时根据页索引（大于等于0）获取当前页的所有记录</param>
		/// <param name="pageIndex">页索引 页索引小于0时获取所有记录</param>
		/// <param name="sql">需要执行的SQL 语句</param>
		/// <returns></returns>
		protected abstract string AppendPagingSQL(int pageSize,int pageIndex,string sql,SortCondition sort);
        #endregion
		#region 变量定义
		/// <summary>
		/// 数据库链接
		/// </summary>
		private string _connectionString;
		/// <summary>
		/// 分析执行了 SQL 语句的个数
		/// </summary>
		private int _queriesCnt = new int();	
		/// <summary>
		/// 事务
		/// </summary>
		private IDbTransaction _transaction;
		/// <summary>
		/// 执行SQL 后的数据库连接
		/// </summary>
		private IDbConnection _connection;
        /// <summary>
        /// 消息队列实例
        /// </summary>
        protected DataProviderMonitor mon = new DataProviderMonitor();
		#endregion
		#region 构造函数
		/// <summary>
		/// Only stores the connection string. No connection is opened until an execute method or
		/// BeginTransaction calls OpenConnection.
		/// </summary>
		public SqlClientDataProvider(string connectionString)
		{
			
			_connectionString = connectionString;
		}
		#endregion
		#region 属性
		/// <summary>
		/// 数据库链接字符串
		/// </summary>
		protected string ConnectionString
		{
			get { return _connectionString; }
		}
		/// <summary>
		/// 当前链接获取或设置
		/// </summary>
		protected IDbConnection Connection
		{
			// Subclasses assign the live connection here. CommitTransaction and AbortTransaction
			// close it, dispose it and reset it to null.
			set { this._connection = value; }
			get { return _connection; }
		}
		/// <summary>
		/// 是否有事务
		/// </summary>
		public bool IsTransaction
		{
			// True from a successful BeginTransaction until CommitTransaction or AbortTransaction
			// sets the field back to null.
			get { return _transaction != null; }
		}
		/// <summary>
		/// 执行语句数量
		/// </summary>
		public int QueriesCnt
		{
			// Counts only executions that completed. A failing call throws before the increment,
			// so it is never counted.
			get { return _queriesCnt; }
		}
		/// <summary>
		/// Only closes the connection through the subclass. An open transaction is neither
		/// committed nor rolled back here.
		/// </summary>
		public void Dispose()
		{
			CloseConnection();
		}
		#endregion
		#region 内部操作SQL常数
		/// <summary>
		/// 追加筛选条件
		/// </summary>
		/// <param name="sql">原始SQL</param>
		/// <param name="criteria">筛选条件</param>
		/// <returns>返回</returns>
		protected string AppendCriteria(string sql, ref ICriteria criteria)
		{
			// The SQL is upper-cased even when no criteria are given, while text appended from
			// criteria keeps its own case.
			string temp_sql = sql.ToUpper();
			if(criteria == null) return temp_sql;
			Hashtable type_list = criteria.ListType();
			Hashtable value_list = criteria.List();
			// Each NoParam entry appends its value text verbatim to the end of the SQL and is
			// removed from the value table. For example, 'select * from t where 1=1' with an entry
			// ' AND X=1' becomes 'SELECT * FROM T WHERE 1=1 AND X=1'. Hashtable enumeration order
			// is unspecified, so several such entries may be appended in any order.
			foreach(DictionaryEntry param in type_list)
			{
				if((CriteriaType)param.Value == CriteriaType.NoParam)
				{
					temp_sql += value_list[param.Key].ToString();
					value_list.Remove(param.Key);
				}
			}
			return temp_sql;
		}

		/// <summary>
		/// 分析SQL主体函数
		/// </summary>
		/// <param name="sql"></param>
		protected virtual string AnalyseSQL(string sql,object arg,ICriteria criteria)
		{
			// With no argument object nothing is rewritten or upper-cased, so extension blocks and
			// criteria placeholders stay in the SQL as written.
			if(arg==null) 
				return sql;


			// Upper-casing before matching also upper-cases the property names captured from
			// extension blocks. GetProperty's case-sensitive lookup then only finds properties
			// whose names are spelled that way.
			sql = sql.ToUpper();//将所有的SQL转换成大写
			MatchCollection collection=Regex.Matches(sql,REX_SQL_EX);//获取扩展语句，以便移除或补充语句
			System.Type t = arg.GetType();//获取参数的类型，以便反射获取属性值
			Hashtable valuelist = null;
			Hashtable typelist = null;
			if(criteria != null)
			{
				valuelist = criteria.List();
				typelist = criteria.ListType();
			}
			// Criteria entries are applied only for names that appear in an extension block,
			// because that handling sits inside this loop.
			foreach(Match m in collection)
			{
				string name=m.Groups[2].Value;
				PropertyInfo p=t.GetProperty(name);
				// An unknown property is reported before the command is checked, so a block with
				// both problems fails with the missing-property error.
				if(p==null)
					throw new CodingException("找不到SQL定义中名为"+name+"的输入参数",CodingExceptionType.SQLParameterUnDefinedException);
				string exCommand=m.Groups[1].Value;

				// Every occurrence of the whole block is then replaced. Trace: with an int ID of
				// 0, IsNull is true and the block vanishes; with ID 7 only ' AND ID > 0' remains,
				// and its placeholders are bound later.
				if(exCommand!=EX_COMM_NOT_NULL)
					throw new CodingException("未被支持的扩展语法:"+name,CodingExceptionType.NotImplementedException);
				//如果属性的值为空 即不满足要求时 移除这部分语句
				if(IsNull(p, arg))
					sql=sql.Replace(m.Groups[0].Value,string.Empty);
				else
					sql=sql.Replace(m.Groups[0].Value,m.Groups[3].Value);
				if(criteria != null)
				{
					if(valuelist.Contains(name))
					{
						// A Condition entry replaces the text built from CONDITON_STR with the
						// criteria value. A Query entry substitutes the value for occurrences of
						// the name that follow a space or a comma.
						CriteriaType type = (CriteriaType)typelist[name];
						if(type == CriteriaType.Condition)
						{
							sql = sql.Replace(string.Format(CONDITON_STR, name, PRE_PARAM), valuelist[name].ToString());
						}
						else if(type == CriteriaType.Query)
						{
							Regex reg = new Regex(" " + name);
							Regex reg1 = new Regex("," + name);
							Regex reg2 = new Regex(name + " ");
							sql = reg.Replace(sql, " " + valuelist[name].ToString());
							sql = reg1.Replace(sql, "," + valuelist[name].ToString() + ",");
							sql = reg2.Replace(sql, name + " ");

						}
					}
				}
			}
			// Runs after all blocks are resolved, because removing the last optional item in a
			// list is what leaves the dangling comma.
			Regex r = new Regex(REX_SQL_INSERT);
			sql = r.Replace(sql,")");
			return sql.ToString();
		}

		/// <summary>
		/// 判断传入的属性是否为NULL，支持的类型 SimpleType，DateTimem,String
		/// </summary>
		/// <param name="p"></param>
		/// <returns></returns>
		protected bool IsNull(PropertyInfo p, object arg)
		{
			// The value is boxed, so a zero number or DateTime.MinValue counts as null just like a
			// null reference. An int, short, long or decimal property set to 0 therefore removes
			// its optional block, and a nullable int holding 0 boxes to int 0 and counts as null
			// too.
			object obj = p.GetValue(arg, null);
			if (p.GetValue(arg, null) == null)
			{ return true; }
			Type t = obj.GetType();
			if (t.Equals(TypeOfDateTime))
			{ if (DateTime.MinValue.Equals((System.DateTime)obj)) { return true; } }
			if (t.Equals(TypeOfString))
			{ if (((string)obj) == null) { return true; } }
			if (t.Equals(TypeOfDecimal))
			{ if (((decimal)obj) == 0) { return true; } }
			if (t.Equals(TypeOfInt))
			{ if (((int)obj) == 0) { return true; } }
			if (t.Equals(TypeOfShort))
			{ if (((short)obj) == 0) { return true; } }
			if (t.Equals(TypeOfLong))
			{ if (((long)obj) == 0) { return true; } }
			// Any other type, such as bool, double or Guid, counts as null only when the value
			// itself is null.
			return false;
		}

		/// <summary>
		/// 将参数应用到SQL语句中
		/// </summary>
		/// <param name="sql"></param>
		/// <returns></returns>
		protected IDbDataParameter[] BindParametersToSQL(string sql,object arg)
		{
			// Without an argument object the command gets no parameters.
			if(arg==null)
				return new IDbDataParameter[]{};
			ArrayList resultList=new ArrayList();
			Type t=arg.GetType();


			// REX_SQL_PARAM comes from the subclass. Its first group must capture the placeholder
			// name, which is also the property name looked up on the argument.
			MatchCollection collection=Regex.Matches(sql,REX_SQL_PARAM);

            List<string> no = new List<string>() { "MM", "MI", "SS" };//时间里面的MM MI SS不是替换变量
            
            //遍历每个需要替换的变量
            foreach (Match m in collection)
            {
                string name = m.Groups[1].Value;

                //时间明细判断
                if (no.Contains(name.ToUpper()))
                    continue;

                //如果传入参数为简单类型
                if (IsSimpleType(t))
                {
                    //替换变量出现次数必须为1 否则语法错误
                    if (collection.Count == 1)
                    {
                        // A simple-type argument supplies the value of the single placeholder:
                        // with arg 5 and one match named ID, one parameter ID=5 is returned. The
                        // count includes skipped MM, MI and SS matches, so a date mask in the same
                        // SQL makes a simple argument throw ArgumentException.
                        IDbDataParameter param = CreateDataParameter(name, arg);
                        resultList.Add(param);
                        return (IDbDataParameter[])resultList.ToArray(typeof(IDbDataParameter));
                    }
                    else
                    {
                        //如果参数是简单类型 SQL中匹配的属性个数大于1 那么SQL不正确
                        throw new ArgumentException("Sql中对应的字段和传入的参数个数不相符！");
                    }
                }

                //传入参数不是简单类型需要反射获取对应参数
                PropertyInfo p = t.GetProperty(name);
                //判断值是否绑定
                if (p == (PropertyInfo)null)
                    throw new ArgumentException(name + "未绑定值");

                //获取到值
                object val = p.GetValue(arg, null);
                
                //获取自定义属性
                object[] attr = (object[])p.GetCustomAttributes(typeof(IDbTypeAttribute), false);

                // A property carrying IDbTypeAttribute gets the explicit database type in its
                // Value; otherwise the subclass infers the type from the value. A placeholder name
                // that occurs twice in the SQL produces two parameters with that name.
                IDbDataParameter param1;
                if (attr.Length == 0)
                {
                    //根据参数名和值创建匿名参数 匿名参数会根据值类型判断参数类型
                    param1 = CreateDataParameter(name, val);
                }
                else
                {
                    //获取自定义属性数组的第一个属性
                    IDbTypeAttribute dbAttr = (IDbTypeAttribute)attr[0];
                    //创建参数
                    param1 = CreateDataParameter(name, dbAttr.Value, val);
                }
                //将参数加入列表中
                resultList.Add(param1);
            }
			// Parameters come back in the order their placeholders appear in the SQL.
			return (IDbDataParameter[])resultList.ToArray(typeof(IDbDataParameter));
			
		}

        /// <summary>
        /// 将参数应用到存储过程中
        /// </summary>
        /// <param name="arg"></param>
        /// <param name="resultList"></param>
        /// <returns></returns>
        private IDbDataParameter[] BindProcedureParameters(object arg, ref ArrayList resultList)
        {
            if (arg == null)
                return new IDbDataParameter[] { };

            Type t = arg.GetType();
            // Every public instance property of the argument becomes a procedure parameter named
            // after the property.
            PropertyInfo[] propertis = t.GetProperties(BindingFlags.Instance | BindingFlags.Public);

            //创建初始参数列表和初始数组
            ArrayList alist = new ArrayList();
            IDbDataParameter[] parameters = new IDbDataParameter[propertis.Length];
            //遍历属性个数
            foreach (PropertyInfo p in propertis)
            {
                //通过反射获取到属性上绑定的参数名称和类型
                object[] attr = p.GetCustomAttributes(typeof(IDbTypeAttribute), false);
                //获取属性参数方向
                object[] paraDirection = p.GetCustomAttributes(typeof(ParameterDirectionAttribute), false);
                //获取参数名
                string name = p.Name;
                //获取值
                object val = p.GetValue(arg, null);

                //如果方向设置属性为0 即不存在属性 抛出参数异常
                if (paraDirection.Length == 0)
                    throw new ArgumentException(p.Name + "未设置ParameterDirectionAttribute属性");

                // Every property reaching this point carries ParameterDirectionAttribute, since
                // one without it raised ArgumentException. As in BindParametersToSQL,
                // IDbTypeAttribute decides between an explicit and an inferred database type.
                IDbDataParameter param;
                if (attr.Length == 0)
                {
                    //为字段创建匿名参数 但是两个字段不能创建匿名参数，时间和整数型 时间为DateTime时会被识别为字符型，整数型为0时会被识别为字符型
                    param = CreateDataParameter(name, val);
                }
                else
                {
                    //获取设置的属性
                    IDbTypeAttribute dbAttr = (IDbTypeAttribute)attr[0];
                    param = CreateDataParameter(name, dbAttr.Value, val);
                }

                //设置字段参数的方向
                ParameterDirectionAttribute dir = (ParameterDirectionAttribute)paraDirection[0];
                // The attribute's Value is cast straight to ParameterDirection, so it must hold
                // one of that enum's values.
                param.Direction = (ParameterDirection)dir.Value;

                //如果参数的方向为输出实例化列表时需要添加字符串大小和输出参数列表
                if (param.Direction == ParameterDirection.Output)
                {
                    // Output parameters get a fixed size of 1000 and are also collected in the
                    // caller's resultList, which ConvertResultToProcedureObject reads after
                    // execution. InputOutput and ReturnValue parameters are not collected.
                    param.Size = 1000;
                    resultList.Add(param);
                }
                //添加参数到参数列表
                alist.Add(param);
            }
            // Returns all parameters, input and output alike, for BindToProcedureCommand to
            // attach.
            return (IDbDataParameter[])alist.ToArray(typeof(IDbDataParameter));
        }
        /// <summary>
        /// 绑定变量和SQL
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="arg"></param>
        /// <returns></returns>
        protected virtual IDbCommand BindToCommand(string sql, object arg, ICriteria criteria)
        {
            // AnalyseSQL runs first because parameters are derived from the rewritten text.
            // Placeholders inside removed optional blocks are therefore never bound, and criteria
            // values already inlined need no parameter.
            string sql0 = AnalyseSQL(sql, arg, criteria);
            IDbDataParameter[] ps = BindParametersToSQL(sql0, arg);
            IDbCommand command = CreateCommand();
            // GetDataBaseExeSql converts only the command text, after binding, so placeholder
            // names were matched against the text before conversion.
            command.CommandText = GetDataBaseExeSql(sql0);
            // Uses whatever Connection currently holds, so OpenConnection must already have run.
            command.Connection = Connection;
            foreach (IDbDataParameter p in ps)
            {
                command.Parameters.Add(p);
            }
            return command;
        }

        /// <summary>
        /// 获取数据库执行的SQL（用于转化其他模式SQL）
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        protected virtual string GetDataBaseExeSql(string sql)
        {
            // The default keeps the SQL unchanged. Subclasses override it to rewrite the SQL for
            // their database.
            return sql;
        }
        /// <summary>
        /// 绑定变量和存储过程
        /// </summary>
        /// <param name="proName"></param>
        /// <param name="arg"></param>
        /// <returns></returns>
        private IDbCommand BindToProcedureCommand(string proName, object arg,ref ArrayList resultList)
		{
			IDbDataParameter [] ps=BindProcedureParameters(arg,ref resultList);
			IDbCommand  command =CreateCommand();
			// The procedure name becomes the command text. Callers set CommandType.StoredProcedure
			// afterwards.
			command.CommandText=proName;
			command.Connection=Connection;
			foreach(IDbDataParameter p in ps)
			{
				command.Parameters.Add(p);
			}
			return command;
        }
        #endregion


        #region 表达式

        /// <summary>
        /// 为SQL语句附加排序
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        protected string AppendSortSQL(string sql, SortCondition sort)
		{
			// Returns the SQL untouched when there is nothing to sort on.
			if(sort == null || sort.Fields == null || sort.Fields.Length == 0)
				return sql;
			string sortCriteria = string.Empty;
			foreach(string s in sort.Fields)
			{
				if(!string.IsNullOrEmpty(sortCriteria))
				{
					sortCriteria += ",";
				}
				sortCriteria += s;
			}

			sortCriteria = sortCriteria.ToUpper();
			// One direction applies to every field. Example: Fields {"name","age"} with IsAsc
			// false gives 'SELECT * FROM ( sql ) T ORDER BY NAME,AGE DESC'.
			string asc = ( sort == null || sort.IsAsc ) ? "ASC" : "DESC";

			return string.Format("SELECT * FROM ( {0} ) T ORDER BY {1} {2}",sql,sortCriteria,asc);
		}
        #endregion
        #region 内部方法
        /// <summary>
        /// 将DataReader转化为对象集合
        /// </summary>
        /// <param name="ret"></param>
        /// <param name="reader"></param>
        /// <returns></returns>
        object[] ConvertDataReaderToObjects(Type ret,IDataReader reader)
		{
			ArrayList rVal = new ArrayList();
			// Column names are resolved to property names once, before any row is read.
			int cntFields=reader.FieldCount;
			string [] fieldNames=new string[cntFields];
			for(int n=0;n<cntFields;n++)
			{
				fieldNames[n]=ConvertFieldNameToPropertyName(reader.GetName(n));
			}
			while(reader.Read())
			{
				//判断返回的对象是否是简单类型
				if(IsSimpleType(ret))
				{
					//简单类型直接赋值
					if(cntFields > 0)
					{
						// For a simple target type only the first column of each row is used,
						// converted with Convert.ChangeType. For example, ret int with a decimal 3
						// in column 0 yields the int 3.
						object val = Convert.ChangeType(reader.GetValue(0),ret);
						rVal.Add(val);
					}
					continue;
				}
				//遍历每个字段并取值
				object target=ret.Assembly.CreateInstance(ret.FullName);
				// Columns without a property of exactly the same name are skipped, because
				// GetProperty is case-sensitive.
				for(int n=0;n<cntFields;n++)
				{
					//获取对应属性
					PropertyInfo p=ret.GetProperty(fieldNames[n]);
					//判断属性是否不为空
					if(p!=(PropertyInfo)null)
					{
						// decimal and int properties are converted explicitly, so a long column
						// fits an int property. Reference-type properties receive the value's
						// string form. Other value types go through Convert.ChangeType, and
						// nullable ones use their underlying type, so an int? property gets the
						// value converted to int.
						if(!reader.IsDBNull(n))
						{
							//判断属性的类型
							//Decimal 类型
							if(p.PropertyType==typeof(decimal))
							{
								p.SetValue(target, Convert.ToDecimal(reader.GetValue(n)),null);
							}
							//int 类型
							else if(p.PropertyType == typeof(int))
							{
                                p.SetValue(target, Convert.ToInt32(reader.GetValue(n)), null);
							}
							//字符型
							else if (!p.PropertyType.IsValueType)
							{
								p.SetValue(target,reader.GetValue(n).ToString(),null);
							}
							else
							{
								p.SetValue(target, Convert.ChangeType(reader.GetValue(n), Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType), null);
							}
						}
						else if (!p.PropertyType.IsValueType)
						{
							// A database null leaves value-type properties at their default and
							// sets reference-type properties to an empty string.
							p.SetValue(target,string.Empty,null);
						}
					}
				}
				//将所有实例加入列表
				rVal.Add(target);
			}
					
			// The reader is closed only after every row converted; an exception during conversion
			// skips this call.
			reader.Close();
			// Complex results are returned as an array of ret's element type so callers can cast
			// them to ret[]. Simple results stay a plain object[] of boxed values.
			object[] instances=IsSimpleType(ret) == true?rVal.ToArray():(object[])rVal.ToArray(ret);
			return instances;
		}

		/// <summary>
		/// 解析生成的结果对象
		/// </summary>
		/// <param name="ret"></param>
		/// <param name="resultList"></param>
		/// <returns></returns>
		object ConvertResultToProcedureObject(Type ret,ArrayList resultList)
		{
            //实例化解析的类型
			object target=ret.Assembly.CreateInstance(ret.FullName);
            //循环解析出的参数列表
			for(int i=0;i<resultList.Count;i++)
			{
                //获取当前循环的参数
                IDbDataParameter idbParams = (IDbDataParameter)resultList[i];
                //根据绑定参数名获取返回对象中的对应属性
                PropertyInfo p=ret.GetProperty(idbParams.ParameterName);
				//如果属性不为空
				if(p!=(PropertyInfo)null)
				{
                    //根据参数的输出值直接将类型转换成字符型，debug在此一定要加toString，否则会报错。
                    p.SetValue(target, idbParams.Value.ToString(), null);
				}
			}
			// Each output parameter whose name matches a property on ret sets that property to the
			// parameter value's string form, so such properties must accept a string. Properties
			// without a matching output parameter keep their defaults on the fresh instance.
			return target;
		}

		/// <summary>
		/// 将DataReader转化为DataTable
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		DataTable ConvertDataReaderToDataTable(IDataReader reader)
		{
			// Columns take their names and CLR types from the reader, so the table mirrors the
			// result set's schema.
			DataTable result = new DataTable();
			try
			{
				int cntFields = reader.FieldCount;
                //遍历表中所有字段
				for(int n=0;n < cntFields;n++)
				{
                    //向返回列表中添加字段和类型
					result.Columns.Add(reader.GetName(n),reader.GetFieldType(n));
				}
				//循环获取所有记录
				while(reader.Read())
				{
					DataRow row = result.NewRow();
					for(int n=0;n < cntFields;n++)
					{
						//获取每个字段的值
						row[n] = reader.GetValue(n);
					}
					result.Rows.Add(row);
				}
				reader.Close();
			}
			catch(Exception e)
			{
				// Any failure, including a value that does not fit its column while rows are
				// filled, is rethrown as DatabaseException carrying only the message.
				throw new DatabaseException(e.Message);
			}
			return result;
		}
		/// <summary>
		/// 将数据库查询的列转换为对象属性的名称
		/// </summary>
		/// <param name="fieldName"></param>
		/// <returns></returns>
		string ConvertFieldNameToPropertyName(string fieldName)
		{
			// The column name is returned unchanged, so columns map to properties only by exact
			// name.
			string sRet = string.Empty;
            //不做任何变化返回输入值
            return fieldName;
		}
		/// <summary>
		/// 判断传入类型是否是简单类型
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		bool IsSimpleType (Type t )
		{
			// These types are treated as a single scalar value, both for arguments and for
			// results. DateTime, Guid, enums and nullable types are not listed, so they are
			// handled as objects with properties.
			return ( typeof(string) == t  || typeof(int) == t  || typeof(float) == t  || typeof(double) == t  || typeof(decimal) == t  || typeof(bool) == t  || typeof(char) == t
				||typeof(sbyte) == t  || typeof(byte) == t  || typeof(short) == t  || typeof(ushort) == t
				||typeof(long) ==t ||typeof(ulong) == t);
		}
		#endregion
		#region ExecuteNonQuery
		/// <summary>
		/// 执行SQL
		/// </summary>
		/// <param name="sql">需要执行的SQL 语句</param>
		/// <param name="arg">对象模型 或者 参数值</param>
		public int ExecuteNonQuery(string sql, object arg)
		{
            #region 日志计算
            // The start time is taken before the connection opens, so durations sent to the
            // monitor include opening and binding.
            DateTime starttime = DateTime.Now;
            #endregion
            #region SQL执行
            int rValue = -1;
            IDbCommand command = null;
			try
			{
				OpenConnection();
                command = BindToCommand(sql, arg, null);
			    // Assigning _transaction makes the statement part of the active transaction;
			    // outside one the field is null.
			    command.Transaction = _transaction;
                rValue = command.ExecuteNonQuery();
				_queriesCnt++;
			}
			catch(Exception e)
			{
                // The failure goes to the monitor with code 5, the code each catch block in this
                // class uses, before being rethrown. The command is attached to the exception only
                // if binding got far enough to create it.
                mon.SendMsg_sql(e.Message + "#" + sql, 5, starttime, System.DateTime.Now, arg);
                if (command != null)
                {
                    throw new DatabaseException(e.Message, command, DatabaseExceptionType.SQLExecuteFailure);
                }
                else
                {
                    throw new DatabaseException(e.Message);
                }
			}
			finally
			{
				// This runs on success and failure alike, so a failed statement is reported twice:
				// once from the catch with code 5 and once here with code 2.
				CloseConnection();
                mon.SendMsg_sql(sql, 2, starttime, System.DateTime.Now, arg);
            }

            #endregion
            return rValue;
        }
        #endregion
        public int BatchInsert(string tableName, Dictionary<string, object> columnRowData, int len)
        {
            throw new MissingMethodException("未实现批量插入方法","BatchInsert");
        }
        public int BatchInsert(List<BatchDMLParameter> batchInsertParameterList)
        {
            throw new MissingMethodException("未实现批量插入方法", "BatchInsert");
        }


        #region 获取OracleDbType
        /// <summary>
        /// 获取OracleDbType类型根据参数值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        static private SqlDbType GetOracleDbType(object value)
        {
            #region OracleDbType
            SqlDbType DbType = SqlDbType.VarChar;

            if (value is string[])
            {
                DbType = System.Data.SqlDbType.VarChar;
            }
            else if (value is DateTime[])
            {
                DbType = System.Data.SqlDbType.DateTime;
            }
            else if (value is int[] || value is short[])
            {
                DbType = System.Data.SqlDbType.Int;
            }
            else if (value is long[])
            {
                DbType = System.Data.SqlDbType.BigInt;
            }
            else if (value is decimal[] || value is double[] || value is float[])
            {
                DbType = System.Data.SqlDbType.Decimal;
            }
            else if (value is Guid[])
            {
                DbType = System.Data.SqlDbType.VarChar;
            }
            else if (value is bool[] || value is bool[])
            {
                DbType = System.Data.SqlDbType.VarBinary;
            }
            else if (value is byte[])
            {
                DbType = System.Data.SqlDbType.VarBinary;
            }
            else if (value is char[])
            {
                DbType = System.Data.SqlDbType.Char;
            }
            else if (value is StringBuilder[])
            {
                DbType = System.Data.SqlDbType.Text;
            }

            #endregion
            return DbType;
        }
        #endregion

        #region ExecuteObject
        /// <summary>
        /// 执行SQL 语句并返回一个对象
        /// </summary>
        /// <param name="ret">SQL执行后并返回数据转化为对象的类型</param>
        /// <param name="sql">需要执行的SQL 语句</param>
        /// <param name="arg">对象模型 或者 参数值</param>
        /// <returns></returns>
        public object ExecuteObject(Type ret, string sql, object arg)
        {
            // Runs the query without paging (-1, -1) and keeps only the first converted row. An
            // empty result gives null rather than an exception.
            object [] res = ExecuteList(-1,-1,ret,sql, arg);
            return res.Length > 0 ? res[0] : null;
		}
		#endregion
		#region ExecuteList


		/// <summary>
		/// 执行SQL 语句并返回对象集合
		/// </summary>
		/// <param name="ret">SQL 执行后并返回数据转化为对象集合的对象类型</param>
		/// <param name="sql">需要执行的SQL 语句</param>
		/// <param name="arg">对象模型 或者 参数值</param>
		/// <returns></returns>
		public object [] ExecuteList(Type ret,string sql,object arg)
		{
			// Each shorter ExecuteList overload fills the missing pieces with -1 paging and null
			// criteria or sort, and all of them end in the seven-argument overload.
			return ExecuteList(-1,-1,ret,sql,arg);
		}
		/// <summary>
		/// 执行SQL 语句并分页获取对象集合
		/// </summary>
		/// <param name="pageSize">页大小</param>
		/// <param name="pageIndex">页索引</param>
		/// <param name="ret">SQL 执行后并返回数据转化为对象集合的对象类型</param>
		/// <param name="sql">需要执行的SQL 语句</param>
		/// <param name="arg">对象模型 或者 参数值</param>
		/// <returns></returns>
		public object [] ExecuteList(int pageSize,int pageIndex,Type ret,string sql,object arg)
		{
			return ExecuteList(pageSize,pageIndex,ret,sql ,arg,null);
		}
		/// <summary>
		/// 执行SQL 语句分页排序返回对象集合
		/// </summary>
		/// <param name="ret">SQL 执行后并返回数据转化为对象集合的对象类型 代表返回的对象类型</param>
		public object [] ExecuteList(int pageSize,int pageIndex,Type ret,string sql,object arg,SortCondition sort)
		{
			return ExecuteList(pageSize , pageIndex , ret , sql , arg , null , sort);
		}
		/// <summary>
		/// 执行SQL 语句分页排序返回对象集合
		/// </summary>
		/// <param name="ret">SQL 执行后并返回数据转化为对象集合的对象类型 代表返回的对象类型</param>
		public object [] ExecuteList(int pageSize ,int pageIndex ,Type ret, string sql ,object arg ,ICriteria criteria , SortCondition sort)
		{
			object[] rVal = null;
			// temp_sql stays empty if the failure happens before paging is applied, so the finally
			// block then logs an empty statement.
			string temp_sql = string.Empty;
            #region 日志计算
            DateTime starttime = DateTime.Now;
            #endregion
            #region SQL执行
            try
			{
				OpenConnection();
				// Criteria are merged first, so paging wraps the full filtered query.
				// AppendCriteria also removes the NoParam entries it appended from the value table
				// it received.
				string sql0 = AppendCriteria(sql , ref criteria);
				// Sorting is handed to the subclass's paging SQL here, not to AppendSortSQL.
				temp_sql = AppendPagingSQL(pageSize,pageIndex,sql0,sort);

                CommandBehavior ins = CommandBehavior.Default;

				// criteria is passed on so AnalyseSQL can resolve Condition and Query entries
				// inside optional blocks.
				IDbCommand command = BindToCommand(temp_sql,arg,criteria);
			    command.Transaction=_transaction;
                IDataReader re = command.ExecuteReader(ins);
				// Conversion reads the whole reader while the connection is still open, before the
				// finally block closes it.
				rVal = ConvertDataReaderToObjects(ret,re);
				_queriesCnt++;
			}
			catch(Exception e)
			{
                mon.SendMsg_sql(e.Message + "#" + sql, 5, starttime, System.DateTime.Now, arg, criteria, sort);
                // Unlike ExecuteNonQuery, this path does not attach the command to the exception.
                throw new DatabaseException(e.Message);
			}
			finally
			{
				CloseConnection();
                mon.SendMsg_sql(temp_sql, 1, starttime, System.DateTime.Now, arg, criteria, sort);
            }
            #endregion
            return rVal;
		}

		#endregion

		#region ExecuteProcedure
		/// <summary>
		/// 执行多结果集存储过程，并返回id和txt值
		/// </summary>
		/// <param name="proName"></param>
		/// <param name="ret"></param>
		/// <param name="arg"></param>
		/// <returns></returns>
		public object ExecuteProcedure(string proName,Type ret,object arg)
		{
            #region 日志计算
            DateTime starttime = DateTime.Now;
            #endregion
            #region SQL执行
            IDbCommand command = null;
			//此方法只从输出值来获取返回值
			try
			{
				OpenConnection();
				// Binding fills resultList with the output parameters, whose values can be read
				// once ExecuteNonQuery returns.
				ArrayList resultList=new ArrayList();
				command = BindToProcedureCommand(proName,arg,ref resultList);
				command.CommandType=CommandType.StoredProcedure;
                command.Transaction=_transaction;
                command.ExecuteNonQuery();
				object result = ConvertResultToProcedureObject(ret,resultList);
				_queriesCnt++;
				// Returning inside try still runs the finally block, which closes the connection
				// and logs with code 3.
				return result;
			}
			catch(Exception e)
			{
                mon.SendMsg_sql(e.Message+"#"+proName, 5, starttime, System.DateTime.Now, arg);
                if (command != null)
                {
                    throw new DatabaseException(e.Message, command, DatabaseExceptionType.SQLExecuteFailure);
                }
                else
                {
                    throw new DatabaseException(e.Message);
                }
			}
			finally
			{
				CloseConnection();
                mon.SendMsg_sql(proName, 3, starttime, System.DateTime.Now, arg);
            }
            #endregion
        }
        #endregion
        /// <summary>
        /// 执行多结果集存储过程，并返回id和txt值
        /// </summary>        
        /// <param name="modelInfo">实体模型</param>
        /// <returns></returns>
        public object ExecuteProcedure(object modelInfo)
        {
            DateTime starttime = DateTime.Now;
            string execName = "";

            // The model type must carry ModelDescription with a ProcName, otherwise
            // DatabaseException is thrown before any connection opens. A null modelInfo throws
            // NullReferenceException here, outside the try.
            ModelDescription opsAttr = (ModelDescription)Attribute.GetCustomAttribute(modelInfo.GetType(), typeof(ModelDescription));
            if (opsAttr == null || string.IsNullOrEmpty(opsAttr.ProcName))
            {
                throw new DatabaseException("无法获取该存储过程实体过程名称");
            }
            string realName = opsAttr.ProcName;
            // CallProcName, when set, is the name actually executed, while the finally block
            // always reports ProcName to the monitor.
            execName = string.IsNullOrEmpty(opsAttr.CallProcName) ? realName : opsAttr.CallProcName;

            //进程执行上下文
            IDbCommand command = null;
            try
            {
                OpenConnection();
                ArrayList resultList = new ArrayList();
                command = BindToProcedureCommand(execName, modelInfo, ref resultList);
                command.CommandType = CommandType.StoredProcedure;
                command.Transaction = _transaction;
                command.ExecuteNonQuery();
                // Output values are mapped onto a new instance of the model's type, not back onto
                // modelInfo.
                object result = ConvertResultToProcedureObject(modelInfo.GetType(), resultList);
                _queriesCnt++;
                return result;
            }
            catch (Exception e)
            {
                mon.SendMsg_sql(e.Message + "#" + execName, 5, starttime, System.DateTime.Now, modelInfo);
                if (command != null)
                {
                    throw new DatabaseException(e.Message, command, DatabaseExceptionType.SQLExecuteFailure);
                }
                else
                {
                    throw new DatabaseException(e.Message);
                }
            }
            finally
            {
                CloseConnection();
                mon.SendMsg_sql(realName, 3, starttime, System.DateTime.Now, modelInfo);
            }
        }
        /// <summary>
        /// 存储过程支持参数执行时指定输入输出参数方向
        /// </summary>
        /// <param name="proName"></param>
        /// <param name="ParamStr"></param>
        /// <returns></returns>
        public IDbDataParameter[] ExecuteProcedure(string proName, string ParamStr)
        {
            #region 日志计算
            DateTime starttime = DateTime.Now;
            #endregion
            #region SQL执行
            //进程执行上下文
            IDbCommand command = null;
            //出参列表
            ArrayList alParamResult = new ArrayList();
            try
            {
                OpenConnection();

                command = CreateCommand();
                command.CommandText = proName;
                command.Connection = Connection;
                // ParamStr lists parameters separated by ';', each written as
                // name,type,value,direction, so no field may contain ',' or ';'. Example:
                // 'ID,NUMBER,12,IN;MSG,STRING,,OUT' binds ID as decimal 12 for input and MSG as an
                // empty-string output of size 1000. A segment with fewer than four fields, or an
                // empty trailing segment, fails with an index error reported as DatabaseException.
                string[] paramList = ParamStr == null ? new string[0] : ParamStr.Split(new char[] { ';' });
                // A null or empty ParamStr runs the procedure with no parameters.
                if (ParamStr != null && ParamStr.Length > 0)
                {
                    for (int i = 0; i < paramList.Length; i++)
                    {
                        //参数分为三段：参数名，参数类型，参数值
                        string[] param = paramList[i].Split(new char[] { ',' });
                        //参数值
                        object paramValue = param[2];
                        //参数类型
                        DbType paramType;
                        // Type names are compared upper-cased. Anything other than NUMBER, STRING
                        // or DATE is treated as a string.
                        switch (param[1].ToUpper())
                        {
                            case "NUMBER":
                                paramType = DbType.Decimal; //NUMBER型
                                // An empty NUMBER value becomes the int 0, and a non-numeric value
                                // throws from decimal.Parse.
                                if (param[2] == "")
                                {
                                    paramValue = 0;
                                }
                                else
                                {
                                    paramValue = decimal.Parse(param[2]);
                                }
                                break;
                            case "STRING":
                                paramType = DbType.String; //VARCHAR2型
                                break;
                            case "DATE":
                                paramType = DbType.DateTime; //DATE型
                                // An empty DATE value becomes today's date. Otherwise
                                // DateTime.Parse reads the value using the current culture.
                                if ((param[2] == "") || (paramValue == null) || String.IsNullOrEmpty(paramValue.ToString()))
                                {
                                    paramValue = DateTime.Today;
                                }
                                else
                                {
                                    paramValue = DateTime.Parse((string)param[2]);
                                }
                                break;
                            default:
                                paramType = DbType.String;
                                break;
                        }

                        IDbDataParameter p = null;
                        if (paramValue == DBNull.Value)
                        {
                            p = CreateDataParameter(param[0], paramType, paramValue);
                        }
                        else
                        {
                            p = CreateDataParameter(param[0], paramValue);
                        }

                        // Only a direction of IN, in any case, makes an input parameter. Any other
                        // value, including INOUT, makes it Output with size 1000 and adds it to
                        // the returned list.
                        if (param[3].ToUpper() == "IN")
                        {
                            p.Direction = ParameterDirection.Input;
                        }
                        else
                        {
                            p.Direction = ParameterDirection.Output;
                            p.Size = 1000;
                            alParamResult.Add(p);
                        }
                        command.Parameters.Add(p);
                    }
                }
                command.CommandType = CommandType.StoredProcedure;
                command.Transaction = _transaction;
                command.ExecuteNonQuery();
                _queriesCnt++;
            }
            catch (Exception e)
            {
                mon.SendMsg_sql(e.Message + "#" + proName, 5, starttime, System.DateTime.Now, ParamStr);
                if (command != null)
                {
                    throw new DatabaseException(e.Message, command, DatabaseExceptionType.SQLExecuteFailure);
                }
                else
                {
                    throw new DatabaseException(e.Message);
                }
            }
            finally
            {
                CloseConnection();
                // The monitor receives the procedure name and the raw parameter string joined by
                // ':'.
                mon.SendMsg_sql(proName + ":" + ParamStr, 3, starttime, System.DateTime.Now);
            }
            #endregion
            // Only output parameters are returned, and the caller reads their Value for the
            // procedure's results.
            return (IDbDataParameter[])alParamResult.ToArray(typeof(IDbDataParameter));
        }
        #region ExecuteTable
        /// <summary>
        /// 执行SQL 语句并返回一个数据集
        /// </summary>
        /// <param name="sql">需要执行的SQL 语句</param>
        /// <returns></returns>
        public System.Data.DataTable ExecuteTable(string sql)
        {
            // The ExecuteTable overloads fill in -1 paging and a null argument or sort, and end in
            // the five-argument overload.
            return ExecuteTable(-1, -1, sql, null);
        }
        public System.Data.DataTable ExecuteTable(string sql, object arg)
        {
            return ExecuteTable(-1, -1, sql, arg);
        }
        /// <summary>
        /// 执行SQL 语句并分页返回一个数据集
        /// </summary>
        /// <param name="pageSize">页面大小</param>
        /// <param name="pageIndex">页索引</param>
        /// <param name="sql">需要执行的SQL 语句</param>
        /// <param name="arg">对象模型 或者 参数值</param>
        /// <returns></returns>
        public System.Data.DataTable ExecuteTable(int pageSize, int pageIndex, string sql, object arg)
        {
            return ExecuteTable(pageSize, pageIndex, sql, arg, null);
        }
        /// <summary>
        /// 执行SQL 语句分页排序返回一个数据集
        /// </summary>
        public System.Data.DataTable ExecuteTable(int pageSize, int pageIndex, string sql, object arg, SortCondition sort)
        {
            #region 日志计算
            DateTime starttime = DateTime.Now;
            #endregion
            #region SQL执行
            DataTable result;
            try
            {
                OpenConnection();
                // Unlike ExecuteList, no criteria are applied, and sort is handed only to the
                // paging SQL.
                string temp_sql = AppendPagingSQL(pageSize, pageIndex, sql, sort);

                CommandBehavior ins = CommandBehavior.Default;

                IDbCommand command = BindToCommand(temp_sql, arg, null);
                command.Transaction = _transaction;
                IDataReader re = command.ExecuteReader(ins);
                // The reader is copied completely into a DataTable before the connection closes.
                result = ConvertDataReaderToDataTable(re);
                _queriesCnt++;
            }
            catch (Exception e)
            {
                mon.SendMsg_sql(e.Message + "#" + sql, 5, starttime, System.DateTime.Now, arg, sort);
                throw new DatabaseException(e.Message);
            }
            finally
            {
                CloseConnection();
                mon.SendMsg_sql(sql, 1, starttime, System.DateTime.Now, arg, sort, sort);
            }
            #endregion
            return result;
        }
        #endregion

        #region openbaseddao
        public ExcuteReturn ExecuteObject(SQLType sqlType, object modelInfo)
        {
            // These overloads default to no paging and no sort, then delegate to the five-argument
            // ExecuteObject.
            return ExecuteObject(sqlType, -1, -1, modelInfo, null);
        }

        public ExcuteReturn ExecuteObject(SQLType sqlType, int pageSize, int pageIndex, object modelInfo)
        {
            return ExecuteObject(sqlType, pageSize, pageIndex, modelInfo, null);
        }

        public ExcuteReturn ExecuteObject(SQLType sqlType, int pageSize, int pageIndex, object modelInfo, SortCondition sort)
        {
            #region 格式化SQL

            Type sqlConstructType = typeof(SQLConstruct);
            // SQLConstruct is created with PRE_PARAM as its constructor argument, so the SQL it
            // builds uses this provider's parameter prefix.
            SQLConstruct sqlCosntrcut = (SQLConstruct)Activator.CreateInstance(sqlConstructType,new string [] { PRE_PARAM});


            IList<ReflectParam> paramValues = null;
            // SQLConvert returns the statement for sqlType built from modelInfo, and through
            // paramValues it returns the values to bind.
            string temp_sql = sqlCosntrcut.SQLConvert(sqlType, modelInfo, out paramValues);
            temp_sql = AppendPagingSQL(pageSize, pageIndex, temp_sql, sort);
            temp_sql = GetDataBaseExeSql(temp_sql);
            #endregion

            #region 参数处理
            List<IDataParameter> paramList = new List<IDataParameter>();

            foreach (ReflectParam reflectParams in paramValues)
            {
                if (reflectParams.Attr == null)
                {
                    // Parameter names are the prefix plus the reflected name. When the
                    // ReflectParam has an attribute, it is read as IDbTypeAttribute and gives an
                    // explicit database type.
                    paramList.Add(CreateDataParameter(PRE_PARAM + reflectParams.Name, reflectParams.Value));
                }
                else
                {
                    paramList.Add(CreateDataParameter(PRE_PARAM + reflectParams.Name, ((IDbTypeAttribute)reflectParams.Attr).Value, reflectParams.Value));
                }
            }

            #endregion

            return ExecuteFormatSQL(sqlType, temp_sql, modelInfo, paramList);
        }

        public ExcuteReturn ExecuteFormatSQL(SQLType sqlType, string sql, object modelInfo, List<IDataParameter> paramList)
        {
            #region 执行结果
            DataTable dt = null;
            object[] objList = null;
            #endregion

            #region 日志计算
            int rowsCount = 0;
            IDbCommand command = null;
            DateTime starttime = DateTime.Now;
            #endregion

            #region SQL执行

            try
            {
                OpenConnection();
                // The SQL received is passed again through AppendPagingSQL with -1, -1 and no
                // sort, and then through GetDataBaseExeSql, before execution.
                string temp_sql = AppendPagingSQL(-1, -1, sql, null);
                temp_sql = GetDataBaseExeSql(temp_sql);

                CommandBehavior ins = CommandBehavior.Default;

                command = CreateCommand();
                command.CommandText = temp_sql;
                command.Connection = Connection;

                // Parameters are attached as given. Each must also implement IDbDataParameter, or
                // the cast throws.
                foreach (IDataParameter param in paramList)
                {
                    IDbDataParameter paramCom = (IDbDataParameter)param;
                    command.Parameters.Add(paramCom);
                }             
                command.Transaction = _transaction;

                // SELECT and COUNT both read into a DataTable, and SELECT_TO_LIST also maps the
                // rows onto instances of modelInfo's type. Every other SQLType runs as a non-query
                // whose affected row count is returned.
                if (sqlType == SQLType.SELECT || sqlType == SQLType.SELECT_TO_LIST)
                {
                    IDataReader re = command.ExecuteReader(ins);
                    dt = ConvertDataReaderToDataTable(re);
                    if (sqlType == SQLType.SELECT_TO_LIST)
                    {
                        objList = ConvertDataToList(dt, modelInfo.GetType());
                    }
                }
                else if (sqlType == SQLType.COUNT)
                {
                    IDataReader re = command.ExecuteReader(ins);
                    dt = ConvertDataReaderToDataTable(re);
                }
                else
                {
                    rowsCount = command.ExecuteNonQuery();
                }
                _queriesCnt++;
            }
            catch (Exception e)
            {

                mon.SendMsg_sql(e.Message + "#" + sql, 5, starttime, System.DateTime.Now, modelInfo, paramList);
                if (command != null)
                {
                    throw new DatabaseException(e.Message, command, DatabaseExceptionType.SQLExecuteFailure);
                }
                else
                {
                    throw new DatabaseException(e.Message);
                }
            }
            finally
            {
                CloseConnection();
                mon.SendMsg_sql(sql, 1, starttime, System.DateTime.Now, modelInfo, paramList);
            }
            #endregion

            #region 结果封装
            // ExcuteSQLFormat holds the SQL as passed in, upper-cased. EffectRowsCount stays 0 for
            // the reading statement types, and ResultList is filled only for SELECT_TO_LIST.
            return new ExcuteReturn()
            {
                ExcuteSQLFormat = sql.ToUpper(),
                EffectRowsCount = rowsCount,
                ResultDt = dt,
                ResultList = objList
            };


            #endregion
        }

        public DAO GetDao()
        {
            // Creates a DAO through a constructor that takes this provider instance.
            return (DAO)Activator.CreateInstance(typeof(DAO), this);
        }

        /// <summary>
        /// Maps each row onto a new T, matching columns to properties by exact name. decimal and
        /// int properties are converted; every other property is assigned the value's string form
        /// and so must accept a string. Database nulls leave value types at their default and set
        /// reference types to an empty string.
        /// </summary>
        public T[] ConvertDataToList<T>(System.Data.DataTable dt)
        {
            List<T> list = new List<T>();
            Type type = typeof(T);
            object t = null;
            foreach (DataRow dr in dt.Rows)
            {
                t = type.Assembly.CreateInstance(type.FullName);
                foreach (DataColumn dc in dt.Columns)
                {
                    PropertyInfo p = type.GetProperty(dc.ColumnName);
                    if (p == (PropertyInfo)null)
                        continue;
                    if (dr[dc.ColumnName] != DBNull.Value)
                    {
                        //Decimal 类型
                        if (p.PropertyType == typeof(decimal))
                        {
                            p.SetValue(t, Convert.ToDecimal(dr[dc.ColumnName]), null);
                        }
                        //int 类型
                        else if (p.PropertyType == typeof(int))
                        {
                            p.SetValue(t, Convert.ToInt32(dr[dc.ColumnName]), null);
                        }
                        //其他类型均转化为字符型
                        else
                        {
                            p.SetValue(t, dr[dc.ColumnName].ToString(), null);
                        }
                    }
                    else if (!p.PropertyType.IsValueType)
                    {
                        p.SetValue(t, string.Empty, null);
                    }
                }
                list.Add((T)t);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Does the same mapping as ConvertDataToList&lt;T&gt; for a type known only at run time.
        /// The array has that element type, so callers can cast it to the typed array.
        /// </summary>
        private object[] ConvertDataToList(System.Data.DataTable dt, Type type)
        {
            ArrayList list = new ArrayList();
            object t = null;
            foreach (DataRow dr in dt.Rows)
            {
                t = type.Assembly.CreateInstance(type.FullName);
                foreach (DataColumn dc in dt.Columns)
                {
                    PropertyInfo p = type.GetProperty(dc.ColumnName);
                    if (p != (PropertyInfo)null)
                    {
                        if (dr[dc.ColumnName] != DBNull.Value)
                        {
                            //Decimal 类型
                            if (p.PropertyType == typeof(decimal))
                            {
                                p.SetValue(t, Convert.ToDecimal(dr[dc.ColumnName]), null);
                            }
                            //int 类型
                            else if (p.PropertyType == typeof(int))
                            {
                                p.SetValue(t, Convert.ToInt32(dr[dc.ColumnName]), null);
                            }
                            //其他类型均转化为字符型
                            else
                            {
                                p.SetValue(t, dr[dc.ColumnName].ToString(), null);
                            }
                        }
                        else if (!p.PropertyType.IsValueType)
                        {
                            p.SetValue(t, string.Empty, null);
                        }
                    }
                }
                list.Add(t);
            }
            return (object[])list.ToArray(type);
        }
        #endregion



        #region 底层封装数据库逻辑操作[触发器]
        /// <summary>
        /// 表锁定（默认不做任何操作）
        /// </summary>
        /// <param name="modelInfo"></param>
        public virtual void Lock(object modelInfo)
        {
        }

        #endregion

        #region 事务管理
        /// <summary>
        /// 事务超时时间
        /// </summary>
        private int _TimeOutSce = 0;
        /// <summary>
        /// Zero means not yet set. The first read takes DataProviderTimeOutSce from appSettings, or
        /// 300 if it is missing or not an integer, and caches the result; setting 0 makes the next
        /// read repeat the lookup.
        /// </summary>
        public int TimeOutSce
        {
            set { this._TimeOutSce = value; }
            get
            {
                if (_TimeOutSce == 0)
                {
                    string up = System.Configuration.ConfigurationManager.AppSettings["DataProviderTimeOutSce"];
                    int res;
                    if (int.TryParse(up, out res))
                    {
                        _TimeOutSce = res;
                        return res;
                    }
                    else
                    {
                        _TimeOutSce = 300;
                        return _TimeOutSce;
                    }
                }
                return _TimeOutSce;
            }
        }

        private bool _HasTransaction = true;
        /// <summary>
        /// When disabled, Begin, Commit and Abort skip all transaction work, so statements run on
        /// their own. Commit and Abort still close and release the connection.
        /// </summary>
        public void HasTransaction(bool b)
        {
            _HasTransaction = b;
        }

        /// <summary>
        /// 使用默认超时时间开始事务
        /// </summary>
        public void BeginTransaction()
        {
            // TimeOutSce is in seconds.
            BeginTransaction(this.TimeOutSce);
        }
        System.Threading.Timer _TimeOut;
        bool _timedOut; // 计时器只置超时标记，回滚在调用者线程提交时进行
        public void BeginTransaction(int time)
        {
            mon.SendMsg_sql("开始事务", 4, System.DateTime.Now, System.DateTime.Now, time);
            // A second BeginTransaction while one is active only logs. Nested begins therefore
            // share the outer transaction, and the first Commit or Abort ends it.
            if (_HasTransaction && !IsTransaction)
            {
                _timedOut = false;
                // The timer fires once after time seconds, since a period of -1 disables repeats;
                // for example, 300 gives a due time of 300000 ms.
                _TimeOut = new System.Threading.Timer(new System.Threading.TimerCallback(timercall), null, time * 1000, -1);
                OpenConnection();
                // The transaction is started directly on _connection, so OpenConnection must have
                // set it.
                _transaction = _connection.BeginTransaction();
            }
        }

        /// <summary>
        /// Same as the overload above, but starts the transaction with the given isolation level.
        /// </summary>
        public void BeginTransaction(int time, IsolationLevel iso)
        {
            mon.SendMsg_sql("开始事务", 4, System.DateTime.Now, System.DateTime.Now, time);
            if (_HasTransaction && !IsTransaction)
            {
                _timedOut = false;
                _TimeOut = new System.Threading.Timer(new System.Threading.TimerCallback(timercall), null, time * 1000, -1);
                OpenConnection();
                _transaction = _connection.BeginTransaction(iso);
            }
        }
        private void timercall(object state)
        {
            // Runs on a thread-pool thread and never touches the transaction or the connection
            // itself.
            if (_TimeOut != null) { _TimeOut.Dispose(); }
            try
            {
                _timedOut = true;
            }
            catch (Exception e)
            {
                mon.SendMsg_sql(e.Message + "#操作超时", 5, DateTime.Now, DateTime.Now);
                return;
            }
            mon.SendMsg_sql("操作超时", 5, DateTime.Now, DateTime.Now);
        }

        public void CommitTransaction()
        {
            mon.SendMsg_sql("事务提交", 4, System.DateTime.Now, System.DateTime.Now);
            if (_HasTransaction && IsTransaction)
            {
                if (_TimeOut != null)
                {
                    _TimeOut.Dispose();
                }
                // A timed-out transaction is rolled back through AbortTransaction, which also
                // releases the connection. The commit then fails with a plain Exception.
                if (_timedOut)
                {
                    AbortTransaction();
                    throw new Exception("操作超时");
                }
                if (_transaction != null)
                {
                    _transaction.Commit();
                    _transaction = null;
                }
            }
            // Runs whether or not a transaction existed. ConnectionState.Closed is 0, so a
            // connection in any other state is closed, then disposed and cleared.
            if (Connection != null)
            {
                if (Connection.State > 0)
                {
                    Connection.Close();
                }
                Connection.Dispose();
                Connection = null;
            }
        }

        public void AbortTransaction()
        {
            mon.SendMsg_sql("事务回滚", 4, System.DateTime.Now, System.DateTime.Now);
            // Rolls back and disposes the transaction when one is active, then always releases the
            // connection as CommitTransaction does. _timedOut is not reset here; the next
            // BeginTransaction resets it.
            if (_HasTransaction && IsTransaction)
            {
                if (_TimeOut != null)
                {
                    _TimeOut.Dispose();
                }
                if (_transaction != null)
                {
                    _transaction.Rollback();
                    _transaction.Dispose();
                    _transaction = null;
                }
            }
            if (Connection != null)
            {
                if (Connection.State > 0)
                {
                    Connection.Close();
                }
                Connection.Dispose();
                Connection = null;
            }
        }
        #endregion


        #region 统一回收
        /// <summary>
        /// 资源统一回收
        /// </summary>
        public void DisposeObject()
        {
            // Same as Dispose: only the subclass's CloseConnection runs.
            Dispose();
        }
        #endregion
    }
}
