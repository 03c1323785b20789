using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Configuration;
using System.Threading;
using DataProvider;

using Exceptions;

namespace DataProvider
{
	/// <summary>
	/// 数据库访问抽象类。
	/// </summary>
	public abstract class SQLiteDataProviderBase : IDataProvider, IDisposable
	{
		#region 构造函数

		/// <summary>
		/// Only stores the string; no connection exists until a subclass's OpenConnection runs.
		/// </summary>
		public SQLiteDataProviderBase(string connectionString)
		{
			_connectionString = connectionString;
		}
		#endregion

		#region 字段

		protected const string REX_SQL_EX = @"\/\*\{([a-zA-Z]+) ([a-zA-Z_0-9]+)\}([^\/\*]+)\*\/";
		/// <summary>
		/// AnalyseSQL compares this against text it has already upper-cased, so the keyword must
		/// stay in upper case.
		/// </summary>
		protected const string EX_COMM_NOT_NULL = "NOTNULL";
		/// <summary>
		/// Produces text such as "NAME = :NAME" when the prefix is ":".
		/// </summary>
		protected const string CONDITON_STR = "{0} = {1}{0}";
		/// <summary>
		/// Matches a comma followed only by whitespace and ")". AnalyseSQL uses it to close lists
		/// left open by dropped blocks, so "(A, B, )" becomes "(A, B)".
		/// </summary>
		protected const string REX_SQL_INSERT = @",\s*\)";

		#endregion

		#region 抽象成员

		/// <summary>参数匹配正则表达式</summary>
		protected abstract string REX_SQL_PARAM { get; }

		/// <summary>参数前缀</summary>
		protected abstract string PRE_PARAM { get; }

		/// <summary>
		/// Used when a property carries IDbTypeAttribute; the subclass interprets the enum value as
		/// its own provider type.
		/// </summary>
		protected abstract IDbDataParameter CreateDataParameter(string name, Enum dbType, object value);

		protected abstract IDbDataParameter CreateDataParameter(string name, object value);

		protected abstract IDbCommand CreateCommand();

		protected abstract void OpenConnection();

		protected abstract void CloseConnection();

		/// <summary>
		/// Callers in this class pass -1, -1 for unpaged queries and may pass a null sort. The
		/// returned text is what gets analysed and parameter-bound.
		/// </summary>
		protected abstract string AppendPagingSQL(int pageSize, int pageIndex, string sql, SortCondition sort);

		#endregion

		#region 属性

		/// <summary>连接字符串プロパティ </summary>
		protected string ConnectionString
		{
			get	{return _connectionString;}
		}

		/// <summary>コネクションプロパティ</summary>
		protected IDbConnection Connection
		{
			get	{return _connection;}
			set {_connection = value;}
		}

		/// <summary>
		/// 获取事务是否已开启。
		/// </summary>
		public bool IsTransaction 
		{ 
			// True from BeginTransaction until CommitTransaction or AbortTransaction clears
			// _transaction.
			get { return _transaction != null; }
		}

		/// <summary>
		/// Incremented after each successful ExecuteNonQuery, ExecuteList, ExecuteProcedure,
		/// ExecuteTable and ExecuteFormatSQL call. The BatchInsert methods do not count, and the
		/// counter is never reset.
		/// </summary>
		public int QueriesCnt
		{
			get { return _queriesCnt;}			
		}

		private string _connectionString = null;
		private IDbConnection _connection = null;
		/// <summary>
		/// Each execute method assigns this to its command, so statements join the open transaction
		/// when it is non-null.
		/// </summary>
		private IDbTransaction _transaction = null;

		private int _queriesCnt = 0;
		#endregion

		/// <summary>
		/// Each execute path sends code 1 for reads, 2 for writes and counts, 3 for procedures, 4
		/// for transaction events and 5 for failures.
		/// </summary>
		protected DataProviderMonitor mon = new DataProviderMonitor();

		#region 方法

		/// <summary>
		/// 关闭该链接。
		/// </summary>
		public void Dispose()
		{
			// Only calls CloseConnection; it does not touch an open transaction or the timeout
			// timer.
			CloseConnection();
		}

		#region 条件SQL绑定

		/// <summary>
		/// 添加条件语句
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="criteria"></param>
		/// <returns></returns>
		protected string AppendCriteria(string sql, ref ICriteria criteria)
		{
			// The whole statement, literals included, is upper-cased even when there is no
			// criteria. AnalyseSQL later depends on this upper case.
			string upSQL = sql.ToUpper();

			if (criteria == null)
				return upSQL;

			Hashtable types = criteria.ListType();
			Hashtable criterias = criteria.List();

			// Entries of type NoParam are glued onto the end with no separator. Each fragment must
			// therefore bring its own leading space and keyword, e.g. " AND X = 1". The entry is
			// then removed from the table returned by List().
			foreach (DictionaryEntry de in types)
			{
				if ((CriteriaType)de.Value == CriteriaType.NoParam)
				{
					upSQL = upSQL + criterias[de.Key].ToString();
					criterias.Remove(de.Key);
				}
			}
			return upSQL;
		}

		//获取SQL语句中的扩展语法
		//{扩展语法 参数} sql限定条件 {扩展语法 参数} 
		#endregion
		protected virtual string AnalyseSQL(string sql, object arg, ICriteria criteria)
		{
			// With a null arg the text comes back in its original case. The NOTNULL blocks stay in
			// place because they are SQL comments.
			if (arg == null)
			{
				return sql;
			}

			// Because the text is upper-cased, the property names read from the blocks are upper
			// case. GetProperty is case-sensitive, so those properties must be declared in upper
			// case on the argument type.
			string upSQL = sql.ToUpper();

			MatchCollection matchs = Regex.Matches(upSQL, REX_SQL_EX);
			Type t = arg.GetType();
			PropertyInfo p = null;

			string propertyName;

			Hashtable cList = null;
			Hashtable ctList = null;
			if (criteria != null)
			{
				cList = criteria.List();
				ctList = criteria.ListType();
			}

			// string.Replace swaps every identical occurrence of the matched block, so a
			// duplicated block is resolved in one pass.
			foreach (Match match in matchs)
			{
				propertyName = match.Groups[2].Value;
				p = t.GetProperty(propertyName);
				if (p == null)
					throw new CodingException("找不到SQL定义中名为" + propertyName +"的输入参数", CodingExceptionType.FileNotFount);

				switch (match.Groups[1].Value)
				{
					case EX_COMM_NOT_NULL:
						if (IsNull(p, arg))	
						{
							upSQL = upSQL.Replace(match.Groups[0].Value, string.Empty);
						}
						else
						{
							upSQL = upSQL.Replace(match.Groups[0].Value, match.Groups[3].Value);
						}
						break;

					default:
						// Any keyword other than NOTNULL throws; the message carries the property
						// name, not the keyword.
						throw new CodingException("未被支持的扩展语法:" + propertyName, CodingExceptionType.NotSupportSyntax);
				}

				// Criteria are applied only to properties named in a block, and only when the
				// criteria list contains that name.
				if (criteria != null)
				{
					if (cList.Contains(propertyName))
					{
						CriteriaType ct = (CriteriaType)ctList[propertyName];

						if (ct == CriteriaType.Condition)
							upSQL = upSQL.Replace(string.Format("{0} = {1}{0}", propertyName, PRE_PARAM), cList[propertyName].ToString());
						else if (ct == CriteriaType.Query)
						{

							// The name holds only letters, digits and underscores, so it is safe
							// to use unescaped as a regex pattern.
							Regex regFieldName = new Regex(" " + propertyName);
							Regex regFieldName2 = new Regex("," + propertyName);
							Regex regFieldName3 = new Regex(propertyName + " ");

							// For a Query criterion, " NAME" becomes " " plus the fragment, and
							// ",NAME" becomes "," plus the fragment plus ",". The trailing-comma
							// cleanup below removes a comma left before ")".
							upSQL = regFieldName.Replace(upSQL, " " + cList[propertyName].ToString());
							upSQL = regFieldName2.Replace(upSQL, "," + cList[propertyName].ToString() + ",");
							upSQL = regFieldName3.Replace(upSQL, propertyName + " ");
						}
					}
				}
			}

			// Runs after all blocks are resolved, so commas left by removed blocks at the end of a
			// list are dropped.
			Regex rgx = new Regex(REX_SQL_INSERT);
			upSQL = rgx.Replace(upSQL, ")");

			return upSQL.ToString();
		}

		//判断属性是否为空
		protected bool IsNull(PropertyInfo p, object arg)
		{
			// Empty means null, DateTime.MinValue, or zero for decimal, int, short and long. A
			// guarded block is therefore dropped for 0, and 0 cannot be used as a real filter
			// value. An empty string is not null and keeps its block. Other types, such as bool or
			// double, count as empty only when null.
			object objValue = p.GetValue(arg, null);
			// 判断属性值是否为Null
			if (p.GetValue(arg, null) == null)
			{
				return true;
			}

			// 属性值为Null值的情况
			Type t = objValue.GetType();
			if (t.Equals(TypeOfDateTime))
			{
				DateTime dt = DateTime.MinValue;
				if (dt.Equals((DateTime)objValue))
				{
					return true;
				}
			}
			else if (t.Equals(TypeOfString))
			{
				if ((string)objValue == null)
				{
					return true;
				}
			}
			else if (t.Equals(TypeOfDecimal))
			{
				if ((decimal)objValue == System.Decimal.Zero)
				{
					return true;
				}
			}
			else if (t.Equals(TypeOfInt))
			{
				if ((int)objValue == 0)
				{
					return true;
				}
			}
			else if (t.Equals(TypeOfShort))
			{
				if ((short)objValue == 0)
				{
					return true;
				}
			}
			else if (t.Equals(TypeOfLong))
			{
				if ((long)objValue == 0)
				{
					return true;
				}
			}
			return false;
		}
		/*****************************************/
		private static readonly Type[] CONSTRUCTOR_ARGS_TYPE = { typeof(string) };

		/// <summary>
		/// Cached types that IsNull compares against the runtime type of the property value.
		/// </summary>
		private static readonly Type TypeOfDateTime = typeof(System.DateTime);
		private static readonly Type TypeOfString = typeof(string);
		private static readonly Type TypeOfDecimal = typeof(decimal);
		private static readonly Type TypeOfInt = typeof(int);
		private static readonly Type TypeOfShort = typeof(short);
		private static readonly Type TypeOfLong = typeof(long);

		/// <summary>
		/// 把SQL中的条件语句和动态对象绑定。
		/// </summary>
		/// <param name="sql">基SQL文。</param>
		/// <param name="arg">动态参数。</param>
		/// <returns>跟动态参数绑定后的IDbDataParameter列表。</returns>
		protected IDbDataParameter[] BindParametersToSQL(ref string sql, object arg)
		{
			// 动态参数为null的场合
			if (arg == null)
			{
				// A null arg gives no parameters and leaves placeholders in their original form.
				return new IDbDataParameter[0];
			}

			// 条件参数预先用IDbDataParameter类型保存
			ArrayList paramList = new ArrayList();

			// 获取动态对象类型
			Type t = arg.GetType();

			// 获取参数
			MatchCollection match = Regex.Matches(sql, REX_SQL_PARAM);
			// Matches whose name upper-cases to MM, MI or SS are neither rewritten nor bound, so a
			// property with one of these names cannot be bound here.
			List<string> filter = new List<string> { "MM", "MI", "SS" };

			// 逐个获取参数
			PropertyInfo p = null;
			// Every occurrence of the matched placeholder is rewritten to PRE_PARAM plus the name.
			// A placeholder used twice yields two parameters, and BindToCommand keeps only the
			// first.
			foreach (Match m in match)
			{
				// 获取参数名称
				string param = m.Groups[1].Value;
				if (filter.Contains(param.ToUpper()))
					continue;

				// 替换参数名称前缀
				sql = sql.Replace(m.Groups[0].Value, PRE_PARAM + param);

				// 绑定参数名和属性名
				if (IsSimpleType(t))
				{
					// A simple-type arg is itself the value. match.Count includes skipped MM/MI/SS
					// matches, so SQL with one real placeholder plus such a match throws here.
					if (match.Count == 1)
					{
						object value = arg;
						IDbDataParameter simpleIdp = CreateDataParameter(PRE_PARAM + param, value);
						paramList.Add(simpleIdp);
						return (IDbDataParameter[])paramList.ToArray(typeof(IDbDataParameter));
					}
					else
						throw new ArgumentException("Sql中对应的字段和传入的参数个数不相符！");
				}

				// When arg is non-null, AnalyseSQL has already upper-cased the SQL. The
				// placeholder names, and so the property names they must match, are therefore
				// upper case.
				p = t.GetProperty(param);
				if (p == null)
				{
					throw new ArgumentException(param + "未绑定值");
				}

				// 获取动态参数值
				object v = p.GetValue(arg, null);
				//根据属性的值获取DbType属性
				object[] objs = p.GetCustomAttributes(typeof(DataProvider.IDbTypeAttribute), false);
				IDbDataParameter idp;
				// Without IDbTypeAttribute the provider infers the type from the value; otherwise
				// the first attribute's Value is passed to the typed overload.
				if (objs.Length == 0)
				{
					idp = CreateDataParameter(PRE_PARAM + param, v);
				}
				else
				{
					IDbTypeAttribute attr = (IDbTypeAttribute)objs[0];
					idp = CreateDataParameter(PRE_PARAM + param, attr.Value, v);
				}
				// 把该参数放入参数列表
				paramList.Add(idp);
			}
			return (IDbDataParameter[])paramList.ToArray(typeof(IDbDataParameter));
		}

		/// <summary>
		/// 绑定存储过程参数
		/// </summary>
		/// <param name="arg"></param>
		/// <param name="resultList"></param>
		/// <returns></returns>
		private IDbDataParameter[] BindProcedureParameters(object arg, ref ArrayList resultList)
		{

			// 动态参数为null的场合
			if (arg == null)
			{
				// Every public instance property of arg becomes a parameter named PRE_PARAM plus
				// the property name, in reflection order.
				return new IDbDataParameter[0];
			}

			// 获取动态对象类型
			Type t = arg.GetType();

			// 获取参数
			PropertyInfo[] ps = t.GetProperties(BindingFlags.Instance | BindingFlags.Public);
			ArrayList paramList = new ArrayList();
			IDbDataParameter[] rtnParams = new IDbDataParameter[ps.Length];
            IDbDataParameter idp;

            // 逐个获取参数
            foreach (PropertyInfo p in ps)
			{
				object[] objs = p.GetCustomAttributes(typeof(DataProvider.IDbTypeAttribute), false);
				object[] objs2 = p.GetCustomAttributes(typeof(DataProvider.ParameterDirectionAttribute), false);

				string propertyname = p.Name;
				object propertyvalue = p.GetValue(arg, null);
				// Each property must carry ParameterDirectionAttribute or binding fails with
				// ArgumentException before the command runs.
				if (objs2.Length == 0)
				{
					throw new ArgumentException(p.Name + "未设置ParameterDirectionAttribute属性");
				}

				if (objs.Length == 0)
				{
					idp = CreateDataParameter(PRE_PARAM + propertyname, propertyvalue);
				}
				else
				{
					IDbTypeAttribute attr = (IDbTypeAttribute)objs[0];
					idp = CreateDataParameter(PRE_PARAM + propertyname, attr.Value, propertyvalue);
				}

				DataProvider.ParameterDirectionAttribute attr2 = (DataProvider.ParameterDirectionAttribute)objs2[0];
				idp.Direction = (System.Data.ParameterDirection)attr2.Value;

				// Only pure Output parameters get a fixed Size of 1000 and go into resultList,
				// which is read after execution. InputOutput parameters are bound but not
				// collected.
				if (idp.Direction == ParameterDirection.Output)
				{
					idp.Size = 1000;
					resultList.Add(idp);
				}
				paramList.Add(idp);
			}
			return (IDbDataParameter[])paramList.ToArray(typeof(IDbDataParameter));
		}

		#region 参数绑定
		/// <summary>
		/// Runs AnalyseSQL first so guarded blocks are resolved before placeholders are counted and
		/// bound. The GetDataBaseExeSql hook runs last.
		/// </summary>
		protected virtual IDbCommand BindToCommand(string sql, object arg, ICriteria criteria)
		{
			string formatedSql = AnalyseSQL(sql, arg, criteria);

			// 绑定所有参数
			IDbDataParameter[] parameters = BindParametersToSQL(ref formatedSql, arg);

			// 新增Command对象
			IDbCommand command = CreateCommand();
			command.CommandText = GetDataBaseExeSql(formatedSql);
			command.Connection = Connection;

			foreach (IDbDataParameter p in parameters)
			{
				// Drops parameters whose name is already present, which happens when one
				// placeholder appears more than once.
				if (!command.Parameters.Contains(p.ParameterName))
				{
					command.Parameters.Add(p);
				}
			}
			return command;
		}
		/// <summary>
		/// Returns the text unchanged; subclasses may rewrite the final SQL. On the ExecuteObject
		/// path it runs twice, once there and once in ExecuteFormatSQL, so an override must
		/// tolerate repeated application.
		/// </summary>
		protected virtual string GetDataBaseExeSql(string sql)
		{
			return sql;
		}
		/// <summary>
		/// The caller sets CommandType and Transaction; parameters are added with no duplicate
		/// check because each property yields one name.
		/// </summary>
		private IDbCommand BindToProcedureCommand(string proName, object arg, ref ArrayList resultList)
		{
			// 绑定所有参数
			IDbDataParameter[] parameters = BindProcedureParameters(arg, ref resultList);

			// 新增Command对象
			IDbCommand command = CreateCommand();
			command.CommandText = proName;
			command.Connection = Connection;

			foreach (IDbDataParameter p in parameters)
			{
				command.Parameters.Add(p);
			}

			return command;
		}

		#endregion

		#region 尾部补充
		/// <summary>
		/// Wraps the query so sorting applies to its result. Fields ["a","b"] with IsAsc false give
		/// "SELECT * FROM ( sql ) tmp ORDER BY A,B DESC". In SQL that single DESC binds only to B.
		/// </summary>
		protected string AppendSortSQL(string sql, SortCondition sort)
		{
			if (sort == null || sort.Fields == null || sort.Fields.Length == 0)
				return sql;
			else
			{
				string fields = string.Empty;

				foreach (string f in sort.Fields)
				{
					if (!string.IsNullOrEmpty(fields))
						fields += ",";

					fields += f;
				}

				fields = fields.ToUpper();
				string sctype = (sort == null || sort.IsAsc) ? "ASC" : "DESC";

				return string.Format("SELECT * FROM ( {0} ) tmp ORDER BY {1} {2}", sql, fields, sctype);
			}
		}
		#endregion

		#region DataReader转化为各个类型结果 重载

		/// <summary>
		/// 把DataReader转化为值对象列表。
		/// </summary>
		/// <param name="ret">值对象范型。</param>
		/// <param name="reader"></param>
		/// <returns></returns>
		private object[] ConvertDataReaderToObjects(Type ret, IDataReader reader)
		{
			// 返回值ArrayList
			ArrayList objects = new ArrayList();

			// 获取DataReader列数
			int columnCount = reader.FieldCount;

			// DataReader列的自定义名的数组
			string[] fieldNames = new string[columnCount];

			// 预先编辑列名列表（把数据库中的列名转换成值对象的属性名）
			for (int i = 0; i < columnCount; i++)
			{
				// Column names are used unchanged as property names.
				fieldNames[i] = ConvertFieldNameToPropertyName(reader.GetName(i));
			}

			object obj;
			PropertyInfo p;
			// 一行一行的读取DataReader
			while (reader.Read())
			{
				// For simple types only column 0 of each row is converted with Convert.ChangeType,
				// and any other columns are ignored.
				if (IsSimpleType(ret))
				{
					if (columnCount > 0)
					{
						obj = Convert.ChangeType(reader.GetValue(0), ret);
						objects.Add(obj);
					}
					continue;
				}

				// 创建值对象实例
				obj = ret.Assembly.CreateInstance(ret.FullName);

				for (int i = 0; i < columnCount; i++)
				{
					// 根据列名获取属性
					p = ret.GetProperty(fieldNames[i].Replace("@", ""));
					if (p == (PropertyInfo)null)
						continue;

					// 向动态对象中赋值
					if (!reader.IsDBNull(i))
					{
						// decimal, int and string get explicit conversions. Other types go through
						// ChangeType to the Nullable underlying type, so an int? property receives
						// ChangeType(value, int).
						if (p.PropertyType == typeof(decimal))
						{
							p.SetValue(obj, Convert.ToDecimal(reader.GetValue(i)), null);
						}
						else if (p.PropertyType == typeof(int))
						{
							p.SetValue(obj, Convert.ToInt32(reader.GetValue(i)), null);
						}
						else if (p.PropertyType == typeof(string))
						{
							p.SetValue(obj, reader.GetValue(i).ToString(), null);
						}
						else
						{
							p.SetValue(obj, Convert.ChangeType(reader.GetValue(i), Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType), null);
						}
					}
					else if (p.PropertyType == typeof(string))
					{
						p.SetValue(obj, string.Empty, null);
					}
				}
				objects.Add(obj);
			}
			reader.Close();

			// ToArray(ret) yields an array of the element type, so callers can cast the result to,
			// for example, a typed array of ret.
			if (IsSimpleType(ret))
				return objects.ToArray();
			else
				return (object[])objects.ToArray(ret);
		}

		/// <summary>
		/// Builds a new ret instance and assigns each output parameter's Value.ToString(). The
		/// matching properties must therefore be strings, and DBNull becomes an empty string.
		/// </summary>
		private object ConvertResultToProcedureObject(Type ret, ArrayList resultList)
		{
			object obj;

			obj = ret.Assembly.CreateInstance(ret.FullName);

			PropertyInfo p;
			IDbDataParameter data;
			for (int i = 0; i < resultList.Count; i++)
			{
				data = (IDbDataParameter)resultList[i];

				// Strips "@" from the parameter name to find the property; parameters without a
				// matching property are ignored.
				p = ret.GetProperty(data.ParameterName.Replace("@", ""));
				if (p != (PropertyInfo)null)
				{
					p.SetValue(obj, data.Value.ToString(), null);
				}
			}
			return obj;
		}
		#endregion

		/// <summary>
		/// 把DataReader转化为DataTable。
		/// </summary>
		/// <param name="reader">DataReader。</param>
		/// <returns>DataTable。</returns>
		private DataTable ConvertDataReaderToDataTable(IDataReader reader)
		{
			// The column names and types come from the reader schema, and every cell value is
			// copied as-is, DBNull included.
			DataTable myDataTable = new DataTable();
			try
			{
				// 获取DataReader列数
				int columnCount = reader.FieldCount;

				// 把DataReader信息复制到DataTable中
				for (int i = 0; i < columnCount; i++)
				{
					myDataTable.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
				}

				// 一行一行的读取DataReader
				while (reader.Read())
				{
					DataRow dr = myDataTable.NewRow();
					for (int i = 0; i < columnCount; i++)
					{
						dr[i] = reader.GetValue(i);
					}
					myDataTable.Rows.Add(dr);
				}
				reader.Close();
			}
			catch (Exception e)
			{
				// Any failure while reading is rethrown as DatabaseException carrying only the
				// original message.
				throw new DatabaseException(e.Message);
			}
			return myDataTable;
		}

		/// <summary>
		/// 在列名的Table的名称替换时使用。
		/// </summary>
		/// <param name="fieldName">列名</param>
		/// <returns>属性名</returns>
		private string ConvertFieldNameToPropertyName(string fieldName)
		{
			// Identity mapping: the column name must exactly match the property name, including
			// case.
			string propertyName = string.Empty;
			propertyName = fieldName;
			return propertyName;
		}

		/// <summary>
		/// 判断参数是否是简单类型
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		private bool IsSimpleType(Type t)
		{
			// DateTime, Guid and nullable types are absent. An arg of those types is treated as an
			// object whose properties are bound by name.
			return (typeof(string) == t ||
				typeof(int) == t ||
				typeof(float) == t ||
				typeof(double) == t ||
				typeof(decimal) == t ||
				typeof(bool) == t ||
				typeof(char) == t ||
				typeof(sbyte) == t ||
				typeof(byte) == t ||
				typeof(short) == t ||
				typeof(ushort) == t ||
				typeof(long) == t ||
				typeof(ulong) == t
				);
		}

		#endregion

		#region 无返回值sql执行方法

		/// <summary>
		/// 执行增删改方法
		/// </summary>
		/// <param name="sql">基SQL文</param>
		/// <param name="arg">动态参数</param>
		/// <returns>结果数</returns>
		public int ExecuteNonQuery(string sql, object arg)
		{
			// Opens the connection, binds with no criteria, runs inside the current transaction if
			// any, then always calls CloseConnection. Returns the affected-row count, or -1 is
			// never returned because failures throw.
			DateTime startTime = System.DateTime.Now;
			int cnt = -1;
			IDbCommand command = null;
			try
			{
				OpenConnection();

				command = BindToCommand(sql, arg, null);
				command.Transaction = this._transaction;
				cnt = command.ExecuteNonQuery();

				_queriesCnt++;
			}
			catch (Exception ex)
			{
				// Failures are logged with code 5 and wrapped; the finally block still logs code 2
				// for the same call.
				mon.SendMsg_sql(ex.Message + "#" + sql, 5, startTime, System.DateTime.Now, new object[] { arg });
				if (command != null)
					throw new DatabaseException(ex.Message, command, DatabaseExceptionType.ExecuteNonQuery);
				else
					throw new DatabaseException(ex.Message);
			}
			finally
			{
				CloseConnection();
				mon.SendMsg_sql(sql, 2, startTime, System.DateTime.Now, new object[] { arg });
			}
			return cnt;
		}

		/// <summary>
		/// 执行批量插入方法(批量插入针对同结构表的列批量)
		/// </summary>
		/// <param name="tableName">需要操作的表名称</param>
		/// <param name="columnRowData">列数据集合</param>
		/// <param name="len">列数据长度</param>
		public int BatchInsert(string tableName, Dictionary<string, object> columnRowData, int len)
		{
			// Each dictionary value must be an array holding one element per row; len is the row
			// count. {"NAME": string[]{"a","b"}, "AGE": int[]{1,2}} with len 2 inserts two rows.
			bool isTableNull = string.IsNullOrEmpty(tableName);
			if (isTableNull)
			{
				throw new ArgumentException("必须指定批量插入的表名称","tableName");
			}

			bool isDictionary = columnRowData == null || columnRowData.Count < 1;
			if (isDictionary)
			{
				throw new ArgumentException("必须指定批量插入的字段名称", "columnRowData");
			}
			int cnt = 0;

			string[] fieldArray = columnRowData.Keys.ToArray();

			//声明StringBuilder
			StringBuilder sql = new StringBuilder();

			//命名StringBuilder
			bool isHasColumn = columnRowData.Count > 0;
			if (isHasColumn)
			{
				//INSERT INTO tableName (name,createDate) VALUES(:name,:createDate)
				sql.AppendFormat("INSERT INTO {0} (", tableName);
				sql.Append(string.Join(",", fieldArray));
				sql.Append(") VALUES (");
				// Placeholders are built with ":" here regardless of PRE_PARAM, giving "INSERT
				// INTO T (NAME,AGE) VALUES (:NAME,:AGE)".
				sql.Append(":" + string.Join(",:", fieldArray));
				sql.Append(")");

				OpenConnection();
				//声明本地DbCommand
				SQLiteCommand cmd = new SQLiteCommand();
				cmd.Connection = (SQLiteConnection)this.Connection;//将本地DbCommand的Connection切换到连接的数据库
				cmd.CommandType = CommandType.Text;
				cmd.CommandText = sql.ToString(); //将本地DbCommand的CommandText切换到插入的SQL语句
				// Uses the configured timeout, which is 300 seconds when no valid setting exists.
				cmd.CommandTimeout = this.TimeOutSce;

				foreach (string key in fieldArray)
				{
					// The type comes from the whole array (see GetDbType), so every row of a
					// column shares one DbType.
					DbType type = GetDbType(columnRowData[key]);
					SQLiteParameter parm = new SQLiteParameter(key, type);
					parm.Direction = ParameterDirection.Input;
					parm.DbType = type;
					parm.Value = columnRowData[key];
					cmd.Parameters.Add(parm);
				}

				// This local transaction is independent of _transaction, so the batch commits or
				// rolls back as one unit on its own.
				SQLiteTransaction trans = ((SQLiteConnection)this.Connection).BeginTransaction();
				try
				{
					cmd.Transaction = trans;
					// One command is reused; for each row i only the parameter values change
					// before execution, and cnt sums the affected rows.
					for (int i = 0; i < len; i++)
					{
						foreach (string key in fieldArray)
						{
							cmd.Parameters[key].Value = ((Array)columnRowData[key]).GetValue(i);
						}
						cnt += cmd.ExecuteNonQuery();
					}
					trans.Commit();
				}
				catch (Exception ex)
				{
					trans.Rollback();
					throw ex;
				}
				finally
				{
					// Closes the connection directly instead of through CloseConnection.
					if (this.Connection != null)
					{
						this.Connection.Close();
					}
				}
			}
			return cnt;
		}

		/// <summary>
		/// 执行批量的自定义的DML语句
		/// </summary>
		/// <param name="batchInsertParameterList">批量插入参数集合</param>
		public int BatchInsert(List<BatchDMLParameter> batchInsertParameterList)
		{
			// Each entry carries its own SQL, its column arrays and Len, and every entry runs
			// inside one shared transaction.
			bool isInsertParameterListNull = batchInsertParameterList == null;
			if (isInsertParameterListNull)
			{
				throw new ArgumentException("必须指定", "batchInsertParameterList");
			}
			int cnt = 0;
			OpenConnection();
			SQLiteTransaction trans = ((SQLiteConnection)this.Connection).BeginTransaction();
			try
			{
				// Same skip list as BindParametersToSQL, so placeholders named MM, MI or SS keep
				// their original form.
				List<string> filter = new List<string> { "MM", "MI", "SS" };
				string rSQLtemp = string.Empty;
				foreach (BatchDMLParameter batchInsertParameter in batchInsertParameterList)
				{
					rSQLtemp = batchInsertParameter.rSQL;
					Dictionary<string, object> columnRowData = batchInsertParameter.fieldValueInfoList;
					int len = batchInsertParameter.Len;
					bool isTableNull = string.IsNullOrEmpty(rSQLtemp);
					if (isTableNull)
					{
						trans.Rollback();
						throw new ArgumentException("必须指定DML语句", "rSQL");
					}

					bool isDictionary = columnRowData == null || columnRowData.Count < 1;
					if (isDictionary)
					{
						trans.Rollback();
						throw new ArgumentException("必须指定批量插入的字段名称", "columnRowData");
					}

					#region 对动态参数进行转化处理
					// 获取参数
					MatchCollection match = Regex.Matches(batchInsertParameter.rSQL, REX_SQL_PARAM);

					// 逐个获取参数
					foreach (Match m in match)
					{
						// 获取参数名称
						string param = m.Groups[1].Value;
						if (filter.Contains(param.ToUpper()))
							continue;
						// 替换参数名称前缀
						batchInsertParameter.rSQL = batchInsertParameter.rSQL.Replace(m.Groups[0].Value, PRE_PARAM + param);
					}
					#endregion

					rSQLtemp = batchInsertParameter.rSQL;
					string[] fieldArray = columnRowData.Keys.ToArray();
					//声明本地DbCommand
					bool isHasColumn = columnRowData.Count > 0;
					if (isHasColumn)
					{
						//根据批量插入执行的长度进行批量插入
						for (int i = 0; i < len; i++)
						{
							SQLiteCommand cmd = new SQLiteCommand();
							cmd.Connection = (SQLiteConnection)this.Connection;//将本地DbCommand的Connection切换到连接的数据库
							cmd.CommandType = CommandType.Text;
							cmd.CommandText = batchInsertParameter.rSQL; //将本地DbCommand的CommandText切换到插入的SQL语句
							cmd.CommandTimeout = this.TimeOutSce;
							foreach (var kv in columnRowData)
							{
								DbType type = GetDbType(kv.Value);
								SQLiteParameter parm = new SQLiteParameter(PRE_PARAM + kv.Key, type);
								parm.Direction = ParameterDirection.Input;
								parm.DbType = type;
								parm.Value = ((Array)kv.Value).GetValue(i);
								cmd.Parameters.Add(parm);
							}
							cmd.Transaction = trans;
							cnt += cmd.ExecuteNonQuery();
						}
					}
				}
				// Commits only after every row of every entry has run; an exception rolls back the
				// whole list.
				trans.Commit();
			}
			catch (Exception ex)
			{
				trans.Rollback();
				throw ex;
			}
			finally
			{
				if (this.Connection != null)
				{
					this.Connection.Close();
				}
			}
			return cnt;
		}

		/// <summary>
		/// 获取对象类型
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private static DbType GetDbType(object value)
		{
			// Chooses the type from the array type. short[] maps to Int32; double[] and float[]
			// map to Decimal; bool[] maps to Byte; unrecognised arrays default to String.
			DbType type = DbType.String;
			if (value is string[])
			{
				type = DbType.String;
			}
			else if (value is DateTime[])
			{
				type = DbType.DateTime;
			}
			else if (value is int[] || value is short[])
			{
				type = DbType.Int32;
			}
			else if (value is long[])
			{
				type = DbType.Int64;
			}
			else if (value is decimal[] || value is double[] || value is float[])
			{
				type = DbType.Decimal;
			}
			else if (value is Guid[])
			{
				type = DbType.Guid;
			}
			else if (value is bool[] || value is Boolean[]) //数据库的布尔类型存储方式不一样，所以要转成Byte型比较好
			{
				type = DbType.Byte;//(存储范围是0-255)
			}
			else if (value is byte[] || value is byte[][])
			{//二进制文件集合
				type = DbType.Binary;
			}
			else if (value is char[])//字符集合因为有无符号字符，所以除非确定字符集合中的字符不会大于上限，否则不能用char或uchar,改用string类型存储好些
			{
				type = DbType.String;
			}
			else if (value is StringBuilder[])
			{
				type = DbType.String;
			}
			return type;
		}

		#endregion

		#region 返回值为ModelVO *执行方法
		/// <summary>
		/// 执行查询对象集合方法
		/// </summary>
		/// <param name="ret">对象类型</param>
		/// <param name="sql">基SQL文</param>
		/// <param name="arg">动态参数对象</param>
		/// <returns>对象列表</returns>
		public object ExecuteObject(Type ret, string sql, object arg)
		{
			// Reads the full unpaged result and returns only the first object, or null when no row
			// matched.
			object[] vo = ExecuteList(-1, -1, ret, sql, arg);
			return vo.Length == 0 ? null : vo[0];
		}

		/// <summary>
		/// 执行查询对象集合方法
		/// </summary>
		/// <param name="ret">对象类型</param>
		/// <param name="sql">基SQL文</param>
		/// <param name="arg">动态参数</param>
		/// <returns>对象列表</returns>
		public object[] ExecuteList(Type ret, string sql, object arg)
		{
			return ExecuteList(-1, -1, ret, sql, arg);
		}

		/// <summary>
		/// 执行分页查询对象集合方法
		/// </summary>
		/// <param name="pageSize">一页的条数</param>
		/// <param name="pageIndex">页索引(0起始)</param>
		/// <param name="ret">对象类型</param>
		/// <param name="sql">基SQL文</param>
		/// <param name="arg">动态参数</param>
		/// <returns>对象列表</returns>
		public object[] ExecuteList(int pageSize, int pageIndex, Type ret, string sql, object arg)
		{
			return ExecuteList(pageSize, pageIndex, ret, sql, arg, null);
		}

		/// <summary>
		/// 执行分页查询对象集合方法
		/// </summary>
		/// <param name="pageSize">一页的条数</param>
		/// <param name="pageIndex">页索引(0起始)</param>
		/// <param name="ret">对象类型</param>
		/// <param name="sql">基SQL文</param>
		/// <param name="arg">动态参数</param>
		/// <param name="sort">排序条件</param>
		/// <returns>对象列表</returns>
		public object[] ExecuteList(int pageSize, int pageIndex, Type ret, string sql, object arg, SortCondition sort)
		{
			return ExecuteList(pageSize, pageIndex, ret, sql, arg, ((ICriteria)null), sort);
		}

		/// <summary>
		/// 执行分页查询对象集合方法
		/// </summary>
		/// <param name="pageSize">一页的条数</param>
		/// <param name="pageIndex">页索引(0起始)</param>
		/// <param name="ret">对象类型</param>
		/// <param name="sql">基SQL文</param>
		/// <param name="arg">动态参数</param>
		/// <param name="sort">排序条件</param>
		/// <returns>对象列表</returns>
		public object[] ExecuteList(int pageSize, int pageIndex, Type ret, string sql, object arg, ICriteria criteria, SortCondition sort)
		{

			object[] list;
			IDbCommand command = null;
			DateTime startTime = System.DateTime.Now;
			string wsql = string.Empty;
			try
			{
				OpenConnection();
				// AppendCriteria upper-cases the SQL and adds NoParam fragments before paging
				// wraps it. Guarded blocks inside the wrapped text are resolved later in
				// BindToCommand.
				string workSql = AppendCriteria(sql, ref criteria);
				wsql = this.AppendPagingSQL(pageSize, pageIndex, workSql, sort);
				CommandBehavior cb = CommandBehavior.Default;
				command = BindToCommand(wsql, arg, criteria);
				command.Transaction = this._transaction;
				IDataReader reader = command.ExecuteReader(cb);
				list = ConvertDataReaderToObjects(ret, reader);
				_queriesCnt++;
			}
			catch (Exception ex)
			{
				mon.SendMsg_sql(ex.Message + "#" + sql, 5, startTime, System.DateTime.Now, new object[] { arg, criteria, sort });
				throw new DatabaseException(ex.Message);
			}
			finally
			{
				CloseConnection();
				// Logs the final wrapped SQL. It is empty if the failure happened before paging
				// was applied.
				mon.SendMsg_sql(wsql, 1, startTime, System.DateTime.Now, new object[] { arg, criteria, sort });
			}
			return list;
		}

		#endregion

		#region 执行存储过程方法
		public object ExecuteProcedure(string proName, Type ret, object arg)
		{
			DateTime startTime = System.DateTime.Now;
			object ret_object;
			IDbCommand command = null;
			try
			{
				OpenConnection();

				ArrayList outputparams = new ArrayList();


				// Output parameters are collected while binding so their values can be read after
				// ExecuteNonQuery.
				command = BindToProcedureCommand(proName, arg, ref outputparams);
				command.CommandType = CommandType.StoredProcedure;
				command.Transaction = this._transaction;

				command.ExecuteNonQuery();
				// Returns a new instance of ret filled only from Output parameters, with values as
				// strings.
				ret_object = ConvertResultToProcedureObject(ret, outputparams);
				_queriesCnt++;
			}
			catch (Exception ex)
			{
				mon.SendMsg_sql(ex.Message + "#" + proName, 5, startTime, System.DateTime.Now, new object[] { arg });
				if (command != null)
					throw new DatabaseException(ex.Message, command, DatabaseExceptionType.ExecuteNonQuery);
				else
					throw new DatabaseException(ex.Message);
			}
			finally
			{
				CloseConnection();
				mon.SendMsg_sql(proName, 3, startTime, System.DateTime.Now, new object[] { arg });
			}
			return ret_object;
		}

		public object ExecuteProcedure(object modelInfo)
		{
			string ProName = "";
			string CallProfName = "";
			DateTime startTime = System.DateTime.Now;
			// The model type's ModelDescription attribute supplies ProcName. CallProcName, when
			// set, is the procedure actually executed, while ProcName appears only in the final
			// log message.
			ModelDescription md = (ModelDescription)Attribute.GetCustomAttribute(modelInfo.GetType(), typeof(ModelDescription));
			if (md == null || string.IsNullOrEmpty(md.ProcName))
				throw new DatabaseException("无法获取该存储过程实体过程名称");
			ProName = md.ProcName;
			CallProfName = string.IsNullOrEmpty(md.CallProcName) ? ProName : md.CallProcName;
			object ret_object;
			IDbCommand command = null;
			try
			{
				OpenConnection();

				ArrayList outputparams = new ArrayList();


				command = BindToProcedureCommand(CallProfName, modelInfo, ref outputparams);
				command.CommandType = CommandType.StoredProcedure;
				command.Transaction = this._transaction;

				command.ExecuteNonQuery();
				// Output values go into a new instance of the model's type; the passed modelInfo
				// is not updated.
				ret_object = ConvertResultToProcedureObject(modelInfo.GetType(), outputparams);
				_queriesCnt++;
			}
			catch (Exception ex)
			{
				mon.SendMsg_sql(ex.Message + "#" + CallProfName, 5, startTime, System.DateTime.Now, new object[] { modelInfo });
				if (command != null)
					throw new DatabaseException(ex.Message, command, DatabaseExceptionType.ExecuteNonQuery);
				else
					throw new DatabaseException(ex.Message);
			}
			finally
			{
				CloseConnection();
				mon.SendMsg_sql(ProName, 3, startTime, System.DateTime.Now, new object[] { modelInfo });
			}
			return ret_object;
		}

		/// <summary>
		/// 调用带返回类型的存储过程
		/// </summary>
		/// <param name="proName">存储过程的名称</param>
		/// <param name="ParamStr">参数条件字符串【例：paratername,type,value,direction】</param>
		/// <returns></returns>
		public IDbDataParameter[] ExecuteProcedure(string proName, string ParamStr)
		{
			IDbCommand command = null;
			IDbDataParameter tPara;
			ArrayList result = new ArrayList();
			DateTime startTime = System.DateTime.Now;
			try
			{
				OpenConnection();
				CommandBehavior cb = CommandBehavior.Default;
				command = CreateCommand();
				command.CommandText = proName;
				command.Connection = Connection;
				// The format is entries split by ';' and fields split by ','.
				// "P_ID,NUMBER,5,IN;P_MSG,STRING,,OUT" binds decimal 5 as input and P_MSG as a
				// size-1000 output. Each entry needs four fields.
				string[] paramsstr = ParamStr == null ? new string[0] : ParamStr.Split(';');
				if (ParamStr != null && ParamStr.Length > 0)
				{
					for (int i = 0; i < paramsstr.Length; i++)
					{
						string[] sv = paramsstr[i].Split(new char[] { ',' });
						object value = sv[2];
						DbType aDbType = DbType.String;
						switch (sv[1].ToUpper())
						{
							case "NUMBER":
								aDbType = DbType.Decimal;
								// An empty NUMBER value is bound as the int 0; anything else is
								// parsed as decimal.
								if (sv[2] == "")
								{
									value = 0;
								}
								else
								{
									value = decimal.Parse(sv[2]);
								}
								break;
							case "STRING":
								aDbType = DbType.String;
								break;
							case "DATE":
								aDbType = DbType.DateTime;

								// An empty DATE value becomes today's date at midnight; otherwise
								// DateTime.Parse reads the text.
								if (sv[2] == "" || value == null || string.IsNullOrEmpty(value.ToString()))
									value = DateTime.Today;
								else
									value = DateTime.Parse(sv[2]);
								break;
							default:
								aDbType = DbType.String;
								break;
						}
						if (value == DBNull.Value)
							tPara = CreateDataParameter(PRE_PARAM + sv[0], aDbType, value);
						else
							tPara = CreateDataParameter(PRE_PARAM + sv[0], value);
						// Any direction other than IN, in any case, becomes Output.
						if (sv[3].ToUpper() == "IN")
							tPara.Direction = ParameterDirection.Input;
						else
						{
							tPara.Direction = ParameterDirection.Output;
							tPara.Size = 1000;
							result.Add(tPara);
						}
						command.Parameters.Add(tPara);
					}
				}
				command.CommandType = CommandType.StoredProcedure;
				command.Transaction = this._transaction;

				command.ExecuteNonQuery();
				_queriesCnt++;
			}
			catch (Exception ex)
			{
				mon.SendMsg_sql(ex.Message + "#" + proName, 5, startTime, System.DateTime.Now, new object[] { ParamStr });
				if (command != null)
					throw new DatabaseException(ex.Message, command, DatabaseExceptionType.ExecuteNonQuery);
				else
					throw new DatabaseException(ex.Message);
			}
			finally
			{
				CloseConnection();
				mon.SendMsg_sql(proName + ":" + ParamStr, 3, startTime, System.DateTime.Now, new object[] { });
			}
			// Returns only the output parameters, whose values are filled after execution.
			return (IDbDataParameter[])result.ToArray(typeof(IDbDataParameter));
		}
		#endregion

		#region 执行DataTable返回值方法

		/// <summary>
		/// 执行查询结果表方法
		/// </summary>
		/// <param name="sql">基SQL文</param>
		/// <returns>结果表</returns>
		public DataTable ExecuteTable(string sql)
		{
			return ExecuteTable(-1, -1, sql, null);
		}

		/// <summary>
		/// 执行查询结果表方法
		/// </summary>
		/// <param name="sql">基SQL文</param>
		/// <param name="arg"></param>
		/// <returns>结果表</returns>
		public DataTable ExecuteTable(string sql, object arg)
		{
			return ExecuteTable(-1, -1, sql, arg);
		}

		/// <summary>
		/// 执行分页查询结果表方法
		/// </summary>
		/// <param name="pageSize"></param>
		/// <param name="pageIndex"></param>
		/// <param name="sql"></param>
		/// <param name="arg"></param>
		/// <returns></returns>
		public DataTable ExecuteTable(int pageSize, int pageIndex, string sql, object arg)
		{
			return ExecuteTable(pageSize, pageIndex, sql, arg, null);
		}

		/// <summary>
		/// 执行查询结果表方法
		/// </summary>
		/// <param name="sql">基SQL文</param>
		/// <returns>结果表</returns>
		public DataTable ExecuteTable(int pageSize, int pageIndex, string sql, object arg, SortCondition sort)
		{
			DataTable dt;
			IDbCommand command = null;

			DateTime startTime = System.DateTime.Now;
			try
			{
				OpenConnection();
				// Unlike ExecuteList, there is no AppendCriteria step, so the SQL is upper-cased
				// only if AnalyseSQL runs with a non-null arg.
				string wsql = this.AppendPagingSQL(pageSize, pageIndex, sql, sort);
				CommandBehavior cb = CommandBehavior.Default;
				command = BindToCommand(wsql, arg, null);
				command.Transaction = this._transaction;

				IDataReader reader = command.ExecuteReader(cb);
				dt = ConvertDataReaderToDataTable(reader);
				_queriesCnt++;
			}
			catch (Exception ex)
			{
				mon.SendMsg_sql(ex.Message + "#" + sql, 5, startTime, System.DateTime.Now, new object[] { arg, sort });
				throw new DatabaseException(ex.Message);
			}
			finally
			{
				CloseConnection();
				mon.SendMsg_sql(sql, 1, startTime, System.DateTime.Now, new object[] { arg, sort, sort });
			}
			return dt;
		}
		#endregion

		#region 执行标准方法
		/// <summary>
		/// 执行复杂对象处理
		/// </summary>
		/// <param name="sqlType">sql操作类型</param>
		/// <param name="modelInfo">实体对象(执行过程传入实体)</param>
		/// <returns>返回影响行/数据/列表</returns>
		public ExcuteReturn ExecuteObject(SQLType sqlType, object modelInfo)
		{
			return ExecuteObject(sqlType, -1, -1, modelInfo, null);
		}

		/// <summary>
		/// 执行复杂对象处理
		/// </summary>
		/// <param name="sqlType">sql操作类型</param>
		/// <param name="pageSize">分页大小</param>
		/// <param name="pageIndex">页索(0起始)</param>
		/// <param name="modelInfo">实体对象(执行过程传入实体)</param>
		/// <returns>返回影响行/数据/列表</returns>
		public ExcuteReturn ExecuteObject(SQLType sqlType, int pageSize, int pageIndex, object modelInfo)
		{
			return ExecuteObject(sqlType, pageSize, pageIndex, modelInfo, null);
		}

		/// <summary>
		/// 执行复杂对象处理
		/// </summary>
		/// <param name="sqlType">sql操作类型</param>
		/// <param name="pageSize">分页大小</param>
		/// <param name="pageIndex">页索(0起始)</param>
		/// <param name="modelInfo">实体对象(执行过程传入实体)</param>
		/// <param name="sort">排序对象</param>
		/// <returns>返回影响行/数据/列表</returns>
		public ExcuteReturn ExecuteObject(SQLType sqlType, int pageSize, int pageIndex, object modelInfo, SortCondition sort)
		{
			//通过类型构造Sql构造类
			ConstructorInfo ci = typeof(SQLConstruct).GetConstructor(new Type[] { typeof(string) });
			SQLConstruct sqlCT = (SQLConstruct)ci.Invoke(new object[] { PRE_PARAM });
			//VO绑定SQL参数
			IList<ReflectParam> paramDict;
			string execSqlTpl = sqlCT.SQLConvert(sqlType, modelInfo, out paramDict);
			//解析带分页的SQL
			string execSql = AppendPagingSQL(pageSize, pageIndex, execSqlTpl, sort);
			execSql = GetDataBaseExeSql(execSql);

			List<IDataParameter> paramList = new List<IDataParameter>();
			foreach (var r in paramDict)
			{
				// An entry without an attribute is bound untyped; otherwise its Attr is cast to
				// IDbTypeAttribute and its Value supplies the provider type.
				if (r.Attr == null)
				{
					paramList.Add(CreateDataParameter(PRE_PARAM + r.Name, r.Value));
				}
				else
				{
					paramList.Add(CreateDataParameter(PRE_PARAM + r.Name, ((IDbTypeAttribute)r.Attr).Value, r.Value));
				}
			}

			//执行核心方法，并将返回结果打包，返回
			return ExecuteFormatSQL(sqlType, execSql, modelInfo, paramList);
		}

		#region 核心处理方法
		/// <summary>
		/// SELECT and SELECT_TO_LIST read into a DataTable, and SELECT_TO_LIST also maps rows to
		/// modelInfo's type. COUNT reads into a DataTable too. Every other type runs as a non-query
		/// and reports affected rows.
		/// </summary>
		public ExcuteReturn ExecuteFormatSQL(SQLType sqlType, string sql, object modelInfo, List<IDataParameter> paramList)
		{
			DataTable dt = null;
			object[] list = null;
			int cnt = 0;
			IDbCommand command = null;
			DateTime startTime = System.DateTime.Now;
			try
			{
				OpenConnection();

				//解析带分页的SQL
				string wsql = this.AppendPagingSQL(-1, -1, sql, null);
				wsql = GetDataBaseExeSql(wsql);

				CommandBehavior cb = CommandBehavior.Default;
				command = CreateCommand();
				command.CommandText = wsql;
				command.Connection = Connection;
				foreach (IDbDataParameter idp in paramList)
				{
					command.Parameters.Add(idp);
				}

				command.Transaction = this._transaction;

				if (sqlType == SQLType.SELECT || sqlType == SQLType.SELECT_TO_LIST)
				{
					IDataReader reader = command.ExecuteReader(cb);
					dt = ConvertDataReaderToDataTable(reader);
					mon.SendMsg_sql(sql, 1, startTime, System.DateTime.Now, new object[] { modelInfo, paramList });
					if (sqlType == SQLType.SELECT_TO_LIST)
					{
						// Needs a non-null modelInfo, whose runtime type becomes the element type
						// of the list.
						list = ConvertDataToList(dt, modelInfo.GetType());
					}
				}
				else if (sqlType == SQLType.COUNT)
				{
					IDataReader reader = command.ExecuteReader(cb);
					dt = ConvertDataReaderToDataTable(reader);
					mon.SendMsg_sql(sql, 2, startTime, System.DateTime.Now, new object[] { modelInfo, paramList });
				}
				else
				{
					cnt = command.ExecuteNonQuery();
					mon.SendMsg_sql(sql, 2, startTime, System.DateTime.Now, new object[] { modelInfo, paramList });
				}
				_queriesCnt++;
			}
			catch (Exception ex)
			{
				mon.SendMsg_sql(ex.Message + "#" + sql, 5, startTime, System.DateTime.Now, new object[] { modelInfo, paramList });
				if (command != null)
					throw new DatabaseException(ex.Message, command, DatabaseExceptionType.ExecuteNonQuery);
				else
					throw new DatabaseException(ex.Message);
			}
			finally
			{
				CloseConnection();
			}

			// The returned SQL is the upper-cased input text, not the final command text.
			return new ExcuteReturn()
			{
				ExcuteSQLFormat = sql.ToUpper(),
				EffectRowsCount = cnt,
				ResultDt = dt,
				ResultList = list,
			};
		}
		#endregion

		#region 获取Dao操作类
		/// <summary>
		/// 获取Dao操作类
		/// </summary>
		public DAO GetDao()
		{
			// The DAO is handed this provider instance, so it shares the same connection and
			// transaction state.
			DAO dao = (DAO)Activator.CreateInstance(typeof(DAO), new object[] { this });
			return dao;
		}
		#endregion

		#region 数据转换方法
		/// <summary>
		/// decimal and int get explicit conversions, and every other property receives the cell's
		/// ToString(). Non-string properties such as long or DateTime therefore fail in SetValue,
		/// and DBNull leaves them at their default.
		/// </summary>
		public T[] ConvertDataToList<T>(DataTable dt)
		{
			var list = new List<T>();
			var t = typeof(T);
			object item = null;
			PropertyInfo p = null;
			foreach (DataRow dr in dt.Rows)
			{
				item = t.Assembly.CreateInstance(t.FullName);
				foreach (DataColumn dc in dt.Columns)
				{
					p = t.GetProperty(dc.ColumnName);
					if (p == (PropertyInfo)null)
						continue;
					if (dr[dc.ColumnName] != null && dr[dc.ColumnName] != DBNull.Value)
					{
						if (p.PropertyType == typeof(decimal))
						{
							p.SetValue(item, Convert.ToDecimal(dr[dc.ColumnName]), null);
						}						
						else if (p.PropertyType == typeof(int))
						{
							p.SetValue(item, Convert.ToInt32(dr[dc.ColumnName]), null);
						}
						else
						{
							p.SetValue(item, dr[dc.ColumnName].ToString(), null);
						}
					}
					else if (p.PropertyType == typeof(string))
					{
						p.SetValue(item, string.Empty, null);
					}
				}
				list.Add((T)item);
			}
			return list.ToArray();
		}
		/// <summary>
		/// Same mapping as the generic version, but returns an array whose element type is the
		/// runtime type.
		/// </summary>
		private object[] ConvertDataToList(DataTable dt, Type type)
		{
			var list = new ArrayList();
			object item = null;
			PropertyInfo p = null;
			foreach (DataRow dr in dt.Rows)
			{
				item = type.Assembly.CreateInstance(type.FullName);
				foreach (DataColumn dc in dt.Columns)
				{
					p = type.GetProperty(dc.ColumnName);
					if (p == (PropertyInfo)null)
					{
						continue;
					}
					if (dr[dc.ColumnName] != null && dr[dc.ColumnName] != DBNull.Value)
					{
						if (p.PropertyType == typeof(decimal))
						{
							p.SetValue(item, Convert.ToDecimal(dr[dc.ColumnName]), null);
						}
						else if (p.PropertyType == typeof(int))
						{
							p.SetValue(item, Convert.ToInt32(dr[dc.ColumnName]), null);
						}
						else
						{
							p.SetValue(item, dr[dc.ColumnName].ToString(), null);
						}
					}
					else if (p.PropertyType == typeof(string))
					{
						p.SetValue(item, string.Empty, null);
					}
				}
				list.Add(item);
			}
			return (object[])list.ToArray(type);
		}
		#endregion

		#region MyRegion
		/// <summary>
		/// Does nothing here; subclasses may override it to lock the row behind a model.
		/// </summary>
		public virtual void Lock(object modelInfo)
		{
		}

		public int TimeOutSce
		{
			// Reads appSettings "DataProviderTimeOutSce" lazily in seconds; a missing or
			// non-integer value caches 300. A value of 0 counts as unset, so a configured "0" is
			// re-read and returned on every access.
			get
			{
				if (_TimeOutSce == 0)
				{
					int num = 0;
					string TimeOutScestr = ConfigurationManager.AppSettings["DataProviderTimeOutSce"];
					if (int.TryParse(TimeOutScestr, out num))
					{
						_TimeOutSce = num;
						return num;
					}
					else
					{
						_TimeOutSce = 300;
						return _TimeOutSce;
					}

				}
				else
				{
					return _TimeOutSce;
				}
			}
			set
			{
				_TimeOutSce = value;
			}
		}
		private int _TimeOutSce = 0;

		#endregion

		#region 事务处理方法
		/// <summary>
		/// When false, Begin, Commit and Abort skip all transaction work, but Commit and Abort
		/// still close and dispose the connection.
		/// </summary>
		bool _HasTransaction = true;
		public void HasTransaction(bool b)
		{
			_HasTransaction = b;
		}
		public void BeginTransaction()
		{
			BeginTransaction(this.TimeOutSce);
		}
		/// <summary>
		/// Does nothing if a transaction is already open, so calls do not nest. The timer fires
		/// once (period -1) after time seconds, e.g. 300 gives 300000 ms.
		/// </summary>
		public void BeginTransaction(int time)
		{
			DateTime startTime = System.DateTime.Now;
			mon.SendMsg_sql("开始事务", 4, startTime, startTime, new object[] { time });
			if (_HasTransaction)
			{
				if (IsTransaction == false)
				{
					_timedOut = false;
					_TimeOut = new Timer(new TimerCallback(timercall), null, time * 1000, -1);
					this.OpenConnection();
					// Reads _connection directly, so OpenConnection must have assigned the field
					// before this line.
					this._transaction = _connection.BeginTransaction();
				}
			}
		}
		/// <summary>
		/// Same as the other overload, but starts the transaction at the given isolation level.
		/// </summary>
		public void BeginTransaction(int time, IsolationLevel iso)
		{
			DateTime startTime = System.DateTime.Now;
			mon.SendMsg_sql("开始事务", 4, startTime, startTime, new object[] { time });
			if (_HasTransaction)
			{
				if (IsTransaction == false)
				{
					_timedOut = false;
					_TimeOut = new Timer(new TimerCallback(timercall), null, time * 1000, -1);
					this.OpenConnection();
					this._transaction = _connection.BeginTransaction(iso);
				}
			}
		}
		/// <summary>
		/// Runs on a thread-pool thread. It disposes the one-shot timer and sets the flag that
		/// CommitTransaction checks.
		/// </summary>
		private void timercall(object state)
		{
			if (_TimeOut != null)
				_TimeOut.Dispose();
			try
			{
				_timedOut = true;
			}
			catch (Exception ex)
			{
				mon.SendMsg_sql(ex.Message + "#操作超时", 5, System.DateTime.Now, System.DateTime.Now, new object[] { });
			}
		}
		/// <summary>
		/// If the timer has fired, the transaction is rolled back and an exception is thrown
		/// instead of committing. In every case the connection is closed, disposed and set to null
		/// afterwards.
		/// </summary>
		public void CommitTransaction()
		{
			DateTime startTime = System.DateTime.Now;
			mon.SendMsg_sql("事务提交", 4, startTime, startTime, new object[] { });
			if (_HasTransaction)
			{
				if (IsTransaction)
				{
					if (_TimeOut != null)
						_TimeOut.Dispose();
					if (_timedOut)
					{
						this.AbortTransaction();
						throw new Exception("操作超时");
					}
					if (_transaction != null)
					{
						this._transaction.Commit();
						this._transaction = null;
					}
				}
			}
			if (Connection != null)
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
		/// Rolls back and disposes the open transaction, then closes, disposes and clears the
		/// connection even when no transaction was open.
		/// </summary>
		public void AbortTransaction()
		{
			DateTime startTime = System.DateTime.Now;
			mon.SendMsg_sql("事务回滚", 4, startTime, startTime, new object[] { });
			if (_HasTransaction)
			{
				if (IsTransaction)
				{
					if (_TimeOut != null)
						_TimeOut.Dispose();
					if (_transaction != null)
					{
						this._transaction.Rollback();
						_transaction.Dispose();
						this._transaction = null;
					}
				}
			}
			if (Connection != null)
			{
				if (Connection.State != ConnectionState.Closed)
				{
					Connection.Close();
				}
				Connection.Dispose();
				Connection = null;
			}
		}
		private Timer _TimeOut = null;
		private bool _timedOut = false; // 计时器只置超时标记，回滚在调用者线程提交时进行
		#endregion 事务处理

		#region 切断释放资源
		/// <summary>
		/// Alias for Dispose, so it likewise only calls CloseConnection.
		/// </summary>
		public void DisposeObject()
		{
			Dispose();
		}
		#endregion 
		#endregion
	}
}
