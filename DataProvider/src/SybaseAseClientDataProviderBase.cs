/*
 * Base class for running SQL and stored procedures against ASE through AdoNetCore.AseClient, with
 * model objects supplying parameter values through reflection. SQL text is uppercased and
 * reworked: extension blocks are kept or removed by AnalyseSQL, and placeholders become parameters
 * in BindParametersToSQL. It is then run on a command made by the subclass, and the reader results
 * are mapped back to objects or DataTables. Subclasses supply the connection lifecycle, command
 * and parameter creation, paging, and the placeholder pattern and prefix. Each Execute method
 * opens the connection, attaches the shared _transaction, executes, increments _queriesCnt,
 * reports to mon and closes in finally. BeginTransaction starts a one-shot timer whose flag
 * CommitTransaction turns into a rollback.
 */
using System;
using System.Data;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Configuration;
using AdoNetCore.AseClient;

namespace DataProvider
{
	/// <summary>
	/// Subclasses must set Connection inside OpenConnection, because BindToCommand, the batch
	/// methods and BeginTransaction read it right after calling OpenConnection.
	/// </summary>
	public abstract class SybaseAseClientDataProviderBase : IDataProvider, IDisposable
	{
		protected const string REX_SQL_EX = @"\/\*\{([a-zA-Z]+) ([a-zA-Z_0-9]+)\}([^\/\*]+)\*\/";
		protected const string EX_COMM_NOT_NULL = "NOTNULL";
		protected const string CONDITON_STR = "{0} = {1}{0}";
		/// <summary>
		/// Matches a comma followed only by whitespace before ')'. AnalyseSQL uses it to turn "(A,
		/// B, )" into "(A, B)" when a removed NOTNULL block leaves a trailing comma in a column or
		/// value list.
		/// </summary>
		protected const string REX_SQL_INSERT = @",\s*\)";
		/// <summary>
		/// Pattern for parameter placeholders. Group 1 must be the field name, and BatchInsert
		/// replaces group 0 with PRE_PARAM plus that name.
		/// </summary>
		protected abstract string REX_SQL_PARAM{get;}
		protected abstract string PRE_PARAM{get;}


		/// <summary>
		/// Reads the app setting on every access. A missing or empty setting gives false, and any
		/// casing of "true" gives true.
		/// </summary>
		private bool IsConvertDataTableColumnNameToUpper
        {
            get
            {
                string str = ConfigurationManager.AppSettings["Ase-Ase:IsConvertDataTableColumnNameToUpper"];
                if (string.IsNullOrEmpty(str))
                {
                    str = "";
                }
                return str.ToUpper() == "TRUE";
            }
        }

		private string _connectionString;
		private IDbConnection _connection;
		/// <summary>
		/// A non-null value marks an open transaction; every Execute method attaches it to its
		/// command, and only Commit and Abort clear it.
		/// </summary>
		private IDbTransaction _transaction;
		protected abstract IDbDataParameter CreateDataParameter(string name, Enum dbType, object value);
		protected abstract IDbDataParameter CreateDataParameter(string name, object value);
		protected abstract IDbCommand CreateCommand();
		protected abstract void OpenConnection();
		protected abstract void CloseConnection();
		protected abstract string AppendPagingSQL(int pageSize,int pageIndex,string sql,SortCondition sort);
		private static readonly System.Type[] CONSTRUCTOR_ARGS_TYPE = new System.Type[]{typeof(string)};
		/// <summary>
		/// Cached types that IsNull compares against to decide which values count as empty.
		/// </summary>
		private static readonly System.Type TypeOfDateTime = typeof(DateTime);
		private static readonly System.Type TypeOfString = typeof(string);
		private static readonly System.Type TypeOfDecimal = typeof(decimal);
		private static readonly System.Type TypeOfInt = typeof(int);
		private static readonly System.Type TypeOfShort = typeof(short);
		private static readonly System.Type TypeOfLong = typeof(long);
		/// <summary>
		/// Receives a message for each execution, each failure and each transaction step.
		/// </summary>
		protected DataProviderMonitor mon = new DataProviderMonitor();
		public SybaseAseClientDataProviderBase(string connectionString)
		{
			_connectionString = connectionString;
			
		}
		protected string ConnectionString
		{
			get{return _connectionString;}
		}

		protected IDbConnection Connection
		{
			get{return _connection;}
			set{_connection = value;}
		}
		/// <summary>
		/// Counts only successful executions; nothing in this class resets it.
		/// </summary>
		private int _queriesCnt = 0;
		
		/// <summary>
		/// 如果当前是在事务处理中 返回true
		/// </summary>
		public bool IsTransaction
		{
			get{return _transaction != null;}
		}

		/// <summary>
		/// 返回查询次数
		/// </summary>
		public int QueriesCnt
		{
			get
			{
				return _queriesCnt;
			}
		}

		/// <summary>
		/// Only closes through CloseConnection; an open _transaction and the timeout timer are left
		/// as they are.
		/// </summary>
		public void Dispose()
		{
			CloseConnection();
		}

		/// <summary>
		/// 将无参数的条件直接追加到SQL末尾
		/// </summary>
		/// <param name="sql">原SQL</param>
		/// <param name="criteria">条件</param>
		/// <returns>追加条件后的SQL</returns>	
		protected string AppendCriteria(string sql, ref ICriteria criteria)
		{
			// Uppercases the SQL even when criteria is null, so string literals in the SQL are
			// uppercased too. Each NoParam criterion's text is appended to the end, and its entry
			// is removed from the table that List() returned.
			string result = sql.ToUpper();
			if (criteria == null)
				return result;
			Hashtable typeHT= criteria.ListType();
			Hashtable targetHT=criteria.List();

			foreach(DictionaryEntry item in typeHT)
			{
				if((CriteriaType)item.Value==CriteriaType.NoParam)
				{
					result += targetHT[item.Key].ToString();
					targetHT.Remove(item.Key);
				}
			}
			
			return result;
		}

		protected virtual string AnalyseSQL(string sql,object arg,ICriteria criteria)
		{
			if(arg == null)
				return sql;

			string result = sql.ToUpper();

			//1.分析arg型中的属性，检测sql中的相应变量：如果不为空，替换sql中的扩展语法
			MatchCollection matches = Regex.Matches(result,REX_SQL_EX);
			System.Type t = arg.GetType();
			string field;
			PropertyInfo p = null;

			Hashtable targetHT = null;
			Hashtable typeHT = null;
			if(criteria != null)
			{
				targetHT = criteria.List();
				typeHT = criteria.ListType();
			}

			foreach(Match m in matches)
			{
				field = m.Groups[2].Value;
				// The lookup ignores case because the SQL, and with it the field name, has already
				// been uppercased.
				p = t.GetProperty(field,BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				if(p == null)
					throw new Exceptions.CodingException("找不到SQL定义中名为" + field + "的输入参数", Exceptions.CodingExceptionType.InvalidEleMeet);
				// NOTNULL is the only command handled; any other command word throws.
				switch(m.Groups[1].Value)
				{
					case EX_COMM_NOT_NULL:
						if(IsNull(p,arg))
						{
							//移除该部分sql
							result = result.Replace(m.Groups[0].Value,string.Empty);
                        }
						else
						{
							result = result.Replace(m.Groups[0].Value,m.Groups[3].Value);
						}
						break;
					default:
						throw new Exceptions.CodingException("未被支持的扩展语法:" + field, Exceptions.CodingExceptionType.UnsupportedInstruct);
				}
				// Criteria are applied only to fields named in an extension block. Condition
				// criteria replace "FIELD = <prefix>FIELD" with the criterion's text. Query
				// criteria replace occurrences of the field name that follow a space or comma.
				if(criteria != null)
				{
					if(targetHT.Contains(field))
					{
						CriteriaType cType = (CriteriaType)typeHT[field];
						if(cType == CriteriaType.Condition)
							result = result.Replace(string.Format(CONDITON_STR,field,PRE_PARAM),targetHT[field].ToString());
						else if(cType == CriteriaType.Query)
						{
							Regex r = new Regex(" " + field);
							Regex r1 = new Regex("," + field);
							Regex r2 = new Regex(field + " ");
							result = r.Replace(result," " + targetHT[field].ToString());
							result = r1.Replace(result,"," + targetHT[field] + ",");
							result = r2.Replace(result,field + " ");
						}
					}
				}
			}
			// Runs after all blocks are resolved, so it only cleans up commas left by removed
			// blocks.
			Regex r3= new Regex(REX_SQL_INSERT); 
			result=r3.Replace(result,")");

			return result.ToString();	
		}

		/// <summary>
		/// Treats null, DateTime.MinValue and a zero decimal, int, short or long as empty. For
		/// example, an int property holding 0 returns true, so its NOTNULL block is dropped and a
		/// zero value cannot be used as a filter that way.
		/// </summary>
		protected bool IsNull(PropertyInfo p,object arg)
		{
			object value = p.GetValue(arg,null);
			if(p.GetValue(arg,null) == null)
				return true;

			System.Type t = value.GetType();
			if(t.Equals(TypeOfDateTime) && DateTime.MinValue.Equals((DateTime)value))
				return true;
			if(t.Equals(TypeOfString) && ((string)value) == null)
				return true;
			if(t.Equals(TypeOfDecimal) && ((decimal)value) == 0)
				return true;
			if(t.Equals(TypeOfInt) && ((int)value) == 0)
				return true;
			if(t.Equals(TypeOfShort) && ((short)value) == 0)
				return true;
			if(t.Equals(TypeOfLong) && ((long)value) == 0)
				return true;

			return false;
		}
		/// <summary>
		/// 绑定替换成?的SQL，替换其中的参数，要求必须严格一一对应，多了不行，少了也不行
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="arg"></param>
		/// <returns></returns>
		protected IDbDataParameter[] BindParametersToSQL(ref string sql, object arg)
		{
			if(arg == null)
				return new IDbDataParameter[0];
			ArrayList list = new ArrayList();
			System.Type t = arg.GetType();
			MatchCollection matches = Regex.Matches(sql,REX_SQL_PARAM);
			System.Collections.Generic.List<string> timeList = new System.Collections.Generic.List<string>() { "MM", "MI", "SS" };
			
			PropertyInfo p = null;
			IDbDataParameter dataParameter;
			string field;
			object fieldvalue; 
			foreach(Match m in matches)
			{
				field = m.Groups[1].Value;
				if (timeList.Contains(field.ToUpper()))
                {
					continue;
				}
				// A simple-typed arg binds the whole value to the only placeholder. Skipped MM, MI
				// and SS matches still count in matches.Count, so any second match makes this
				// throw.
				if(IsSimpleType(t))
				{
					if(matches.Count == 1)
					{
						fieldvalue = arg;
						dataParameter = CreateDataParameter(field,fieldvalue);
						list.Add(dataParameter);
						return (IDbDataParameter[])list.ToArray(typeof(IDbDataParameter));
					}
					else
						throw new System.ArgumentException("Sql中对应的字段和传入的参数个数不相符！");
				}
				p = t.GetProperty(field,BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				if(p == null)
				{
					throw new System.ArgumentException(field + "未绑定值");
				}
				fieldvalue = p.GetValue(arg,null);

				// An IDbTypeAttribute on the property selects the overload that takes an explicit
				// database type; without it the subclass infers the type from the value.
				object[] vv= p.GetCustomAttributes(typeof(IDbTypeAttribute),false);
				if(vv.Length==0)
				{
					dataParameter = CreateDataParameter(field,fieldvalue);
				}
				else
				{
					IDbTypeAttribute tt=(IDbTypeAttribute)vv[0];
					dataParameter = CreateDataParameter(field,tt.Value,fieldvalue);
				}
				sql = sql.Replace(":" + field,PRE_PARAM + field);
				list.Add(dataParameter);
			}
			return (IDbDataParameter[])list.ToArray(typeof(IDbDataParameter));
		}
		
		/// <summary>
		/// Every public instance property becomes a parameter, in the order GetProperties returns
		/// them, and each must carry ParameterDirectionAttribute or the call throws. Output
		/// parameters get Size 1000 and are also added to resultList, so their values can be read
		/// back after execution. InputOutput parameters are not added to it.
		/// </summary>
		private IDbDataParameter[] BindProcedureParameters(object arg, ref ArrayList resultList)
		{
			if(arg == null)
				return new IDbDataParameter[0];
			ArrayList list=new ArrayList();
			System.Type t = arg.GetType();
			PropertyInfo[] ps=t.GetProperties(BindingFlags.Instance|BindingFlags.Public );
			IDbDataParameter[] dataParameter = new IDbDataParameter[ps.Length];
			IDbDataParameter IPD;
			foreach (PropertyInfo p in ps)
			{
				object[] vv= p.GetCustomAttributes(typeof(IDbTypeAttribute),false);
				object[] vv1= p.GetCustomAttributes(typeof(ParameterDirectionAttribute),false);
				string field = p.Name;
				object fieldvalue = p.GetValue(arg,null); 
				if(vv1.Length==0)
				{
					throw new System.ArgumentException(p.Name + "未设置ParameterDirectionAttribute属性");
				}
				if(vv.Length==0)
				{
					IPD = CreateDataParameter(field,fieldvalue);
				}
				else
				{
					IDbTypeAttribute tt=(IDbTypeAttribute)vv[0];
					IPD = CreateDataParameter(field,tt.Value,fieldvalue);
				}
				ParameterDirectionAttribute pdd =(ParameterDirectionAttribute)vv1[0];
				IPD.Direction=(ParameterDirection)pdd.Value;
				if(IPD.Direction==ParameterDirection.Output)
				{
					IPD.Size=1000;
					resultList.Add(IPD);
				}
				list.Add(IPD);
			}
			return (IDbDataParameter[])list.ToArray(typeof(IDbDataParameter));
		}


		/// <summary>
		/// AnalyseSQL runs before binding, so placeholders inside removed blocks never need values.
		/// GetDataBaseExeSql is applied only to the final command text, not to parameter values.
		/// </summary>
		protected virtual IDbCommand BindToCommand(string sql, object arg, ICriteria criteria)
		{
			string nsql = AnalyseSQL(sql,arg,criteria);
			IDbDataParameter[] dataParameters = BindParametersToSQL(ref nsql,arg);
			IDbCommand result = CreateCommand();
			result.CommandText = GetDataBaseExeSql(nsql);
			result.Connection = Connection;
			foreach(IDbDataParameter p in dataParameters)
			{
				result.Parameters.Add(p);
			}

			return result;
		}

		/// <summary>
		/// Override point for the text sent to the server; by default it passes the SQL through
		/// SybaseUtils.EncodingToCp850.
		/// </summary>
		protected virtual string GetDataBaseExeSql(string sql)
        {
			return SybaseUtils.EncodingToCp850(sql);
        }

		/// <summary>
		/// Callers set CommandType and timeout after this returns.
		/// </summary>
		private IDbCommand BindToProcedureCommand(string proName,object arg, ref ArrayList resultList)
		{

			IDbDataParameter[] dataParameters = BindProcedureParameters(arg,ref resultList);
			IDbCommand result = CreateCommand();
			result.CommandText = proName;
			result.Connection = Connection;
			foreach(IDbDataParameter p in dataParameters)
			{
				result.Parameters.Add(p);
			}

			return result;
		}

		/// <summary>
		/// Wraps the query as a derived table aliased T. Fields {"a","b"} with IsAsc false give
		/// "SELECT * FROM ( sql ) T ORDER BY A,B DESC", and in SQL that DESC applies only to B.
		/// </summary>
		protected string AppendSortSQL(string sql,SortCondition sort)
		{
			//如果排序条件为空，则返回原SQL
			if(sort == null || sort.Fields == null || sort.Fields.Length == 0)
				return sql;

			string fields = string.Empty;
			foreach(string s in sort.Fields)
			{
				if(!string.IsNullOrEmpty(fields))
					fields += ",";
				fields+=s;
			}
			fields=fields.ToUpper();
			string ascORdesc = (sort == null || sort.IsAsc)?"ASC":"DESC";
			return string.Format("SELECT * FROM ( {0} ) T ORDER BY {1} {2}",sql,fields,ascORdesc);
		}
		
		/// <summary>
		/// Column names become property names unchanged. For a simple ret, each row yields its
		/// first column, with strings passed through EncodingToGb2312 and converted with
		/// Convert.ChangeType. Otherwise a new instance is filled per row, matching properties
		/// without regard to case and ignoring columns that have no property.
		/// </summary>
		private object[] ConvertDataReaderToObjects(System.Type ret, IDataReader reader)
		{
			ArrayList resultList = new ArrayList();
			object result;
			PropertyInfo p;
			int fieldCnt = reader.FieldCount;
			string[] fieldNames = new string[fieldCnt];
			//这是为了兼容DataSet才设计的
			for(int i = 0; i < fieldCnt; i++)
			{
				fieldNames[i] = ConvertFieldNameToPropertyName(reader.GetName(i));
			}
			object value = new object();
			while (reader.Read())
			{
				if(IsSimpleType(ret))
				{
					if(fieldCnt>0)
                    {
						value = reader.GetValue(0);
						result = Convert.ChangeType(value != null && value.GetType() == typeof(string) ? SybaseUtils.EncodingToGb2312(value.ToString()) : value, ret);
						resultList.Add(result);
					}
					continue;
				}
				// Assembly.CreateInstance needs a public parameterless constructor on ret.
				result = ret.Assembly.CreateInstance(ret.FullName);

				for(int i = 0; i < fieldCnt; i++)
				{
					p = ret.GetProperty(fieldNames[i],BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
					if(p != null)
					{
						// A DBNull column leaves the property at its default, except that string
						// properties get string.Empty.
						if (!reader.IsDBNull(i))
						{
							value = reader.GetValue(i);
							if (p.PropertyType == typeof(decimal))
							{
								p.SetValue(result, Convert.ToDecimal(value != null && value.GetType() == typeof(string) ? SybaseUtils.EncodingToGb2312(value.ToString()) : value), null);
							}
							else if (p.PropertyType == typeof(int))
							{
								p.SetValue(result, Convert.ToInt32(value != null && value.GetType() == typeof(string) ? SybaseUtils.EncodingToGb2312(value.ToString()) : value), null);
							}
							else
							{
								p.SetValue(result, value != null && value.GetType() == typeof(string) ? SybaseUtils.EncodingToGb2312(value.ToString()) : value, null);
							}
                        }
                        else if (p.PropertyType == typeof(string))
                        {
							p.SetValue(result, string.Empty, null);
						}
					}
				}
				resultList.Add(result);
			}

			// The reader is closed only when all rows were read; an exception while mapping leaves
			// it open.
			reader.Close();

			// Complex results are returned as an array of ret, so callers can cast the object[] to
			// that array type.
			if(IsSimpleType(ret))
				return resultList.ToArray();
			else
				return (object[])resultList.ToArray(ret);
		}
		/// <summary>
		/// Fills a new instance of ret, not the argument object. Only output parameters are copied,
		/// each into the property named like the parameter with "@" removed, matched without regard
		/// to case.
		/// </summary>
		private object ConvertResultToProcedureObject(System.Type ret, ArrayList resultList)
		{
			object result = ret.Assembly.CreateInstance(ret.FullName);
			IDbDataParameter pm;
			PropertyInfo p;
			for(int i=0;i<resultList.Count;i++)
			{
				pm=(IDbDataParameter)resultList[i];
				p = ret.GetProperty(pm.ParameterName.Replace("@",""),BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				if(p != null)
				{
					p.SetValue(result, pm.Value, null);
				}
			}	
			return result;
		}
		/// <summary>
		/// Columns take the reader's names and field types. String values pass through
		/// EncodingToGb2312, and DBNull values are stored as they are. Any failure is rethrown as a
		/// DatabaseException carrying only the message.
		/// </summary>
		private DataTable ConvertDataReaderToDataTable(IDataReader reader)
		{
			DataTable result = new DataTable();
			try
			{

				int fieldCnt = reader.FieldCount;
				for(int i = 0; i < fieldCnt; i++)
					result.Columns.Add(reader.GetName(i),reader.GetFieldType(i));
				object value = new object();
				while (reader.Read())
				{
					DataRow dr = result.NewRow();
					for (int i = 0; i < fieldCnt; i++)
					{
						value = reader.GetValue(i);
						dr[i] = value.GetType() == typeof(string) ? SybaseUtils.EncodingToGb2312(value.ToString()) : value;
					}  
					result.Rows.Add(dr);
				}

				reader.Close();
			}
            catch (Exception e)
            {
				throw new Exceptions.DatabaseException(e.Message);
            }
			return result;
		}

		/// <summary>
		/// Returns the column name unchanged, so mapping relies on the case-insensitive property
		/// lookup.
		/// </summary>
		private string ConvertFieldNameToPropertyName(string fieldName)
		{
			string result = string.Empty;
			result = fieldName;
			return result;
		}

		/// <summary>
		/// DateTime and other types not listed here are treated as models whose properties are
		/// read.
		/// </summary>
		private bool IsSimpleType(System.Type t)
		{
			return
					typeof(string)	== t ||
					typeof(int)		== t ||
					typeof(float)	== t ||
					typeof(double)	== t ||
					typeof(decimal)	== t ||
					typeof(bool)	== t ||
					typeof(char)	== t ||
					typeof(sbyte)	== t ||
					typeof(byte)	== t ||
					typeof(short)	== t ||
					typeof(ushort)	== t ||
					typeof(long)	== t ||
					typeof(ulong)	== t;
		}

		/// <summary>
		/// Runs without criteria, so AnalyseSQL only resolves extension blocks. The finally block
		/// reports code 2 even after a failure, so a failure produces two monitor messages.
		/// </summary>
		public int ExecuteNonQuery(string sql, object arg)
		{
			DateTime d = DateTime.Now;
			int result = -1;
			IDbCommand cmd = null;
			try
			{
				OpenConnection();
				cmd = BindToCommand(sql, arg, null);
				cmd.Transaction = _transaction;
				result = cmd.ExecuteNonQuery();
				_queriesCnt++;
			}
			catch (Exception e)
			{
				mon.SendMsg_sql(e.Message + "#" + sql, 5, d, DateTime.Now, new object[] { arg });
				// The command is attached to the exception only when binding got far enough to
				// create it.
				if (cmd != null)
					throw new Exceptions.DatabaseException(e.Message, cmd, Exceptions.DatabaseExceptionType.SQLExecuteError);
				else
					throw new Exceptions.DatabaseException(e.Message);
			}
			finally
			{
				CloseConnection();
				mon.SendMsg_sql(sql, 2, d, DateTime.Now, new object[] { arg });
			}
			return result;
		}
		/// <summary>
		/// 批量插入方法
		/// </summary>
		/// <param name="tableName">表名称</param>
		/// <param name="columnRowData">字段名称左边，以及对应的值(列式的方式)</param>
		/// <returns></returns>
		public int BatchInsert(string tableName, Dictionary<string, object> columnRowData,int len)
		{
			if(string.IsNullOrEmpty(tableName))
			{
				throw new ArgumentException("必须指定批量插入的表名称","tableName");
			}
			if(columnRowData == null || columnRowData.Count<1)
			{
				throw new ArgumentException("必须指定批量插入的字段名称","columnRowData");
			}
			//插入条数
			int resultNumber=0;
			string[] columnNames = columnRowData.Keys.ToArray<string>();
			StringBuilder sbSQL = new StringBuilder();
			if (columnRowData.Count > 0)
			{
				AseCommand cmd = null;
				AseTransaction trans = null;
				try
				{
					

					sbSQL.AppendFormat("INSERT INTO {0} (", tableName);
					//拼装字段
					sbSQL.Append(string.Join(",", columnNames));

					sbSQL.Append(") VALUES (");

					sbSQL.Append(PRE_PARAM + string.Join("," + PRE_PARAM, columnNames));
					sbSQL.Append(")");
					OpenConnection();
					// Uses its own AseTransaction, separate from _transaction, so Connection must
					// be an AseConnection, and every row commits or rolls back together.
					trans = ((AseConnection)Connection).BeginTransaction(IsolationLevel.Unspecified);
					for (int rowIndex = 0; rowIndex < len; rowIndex++)
					{
						cmd = new AseCommand();
						cmd.Connection =(AseConnection) Connection;
						cmd.CommandType = CommandType.Text;
						cmd.CommandText = sbSQL.ToString();
						cmd.CommandTimeout=TimeOutSce;
						foreach (string columnName in columnNames)
						{
							// The parameter type comes from the array's element type through
							// GetOracleDbType.
							AseDbType aseDbType = GetOracleDbType(columnRowData[columnName]);
						
							AseParameter param = new AseParameter(columnName, aseDbType);
							param.Direction = ParameterDirection.Input;
							//由于格式化问题，对于字符串特殊处理
							if (columnRowData[columnName] is StringBuilder[])
							{
								param.Value = ((Array)columnRowData[columnName]).GetValue(rowIndex).ToString();
							}
							else
							{
								param.Value = ((Array)columnRowData[columnName]).GetValue(rowIndex);
							}
							cmd.Parameters.Add(param);
						}
						cmd.Transaction = trans;
						// Returns the sum of rows affected over all executed rows.
						resultNumber += cmd.ExecuteNonQuery();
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
					if (Connection != null)
                    {
						// Closes the connection directly instead of calling CloseConnection, and
						// does so after both commit and rollback.
						Connection.Close();
                    }
				}
			}
			return resultNumber;
		}
		/// <summary>
		/// 通用批量的方法
		/// 日期插入的时候要传入：字符串，2010-01-01
		/// 更新的时候，传入条件值，比如：Convert("2010-01-01",System.Data.SqlDbType.Datetime)
		/// </summary>
		/// <param name="batchInsertParameterList">批量传入的参数</param>
		/// <returns></returns>
		public int BatchInsert(List<BatchDMLParameter> batchInsertParameterList)
		{
			if (batchInsertParameterList == null)
			{
				throw new ArgumentException("必须指定", "batchInsertParameterList");
			}
			//插入条数
			int resultNumber = 0;
			OpenConnection();
			AseTransaction trans = ((AseConnection)Connection).BeginTransaction(IsolationLevel.Unspecified);
			try
            {
				List<string> timeList = new List<string>() { "MM", "MI", "SS" };
				string rsql = string.Empty;
				Dictionary<string, object> columnRowData = null;
				int len = 0;
				foreach (BatchDMLParameter p in batchInsertParameterList)
				{
					rsql = p.rSQL;
					columnRowData = p.fieldValueInfoList;
					len = p.Len;
					if (string.IsNullOrEmpty(rsql))
					{
						trans.Rollback();
						throw new ArgumentException("必须指定DML语句", "rSQL");
					}
					if (columnRowData == null || columnRowData.Count < 1)
					{
						trans.Rollback();
						throw new ArgumentException("必须指定批量插入的字段名称", "columnRowData");
					}


					// Rewrites each placeholder match in p.rSQL to PRE_PARAM plus its name, except
					// MM, MI and SS, and so changes the caller's BatchDMLParameter objects.
					MatchCollection matches = Regex.Matches(p.rSQL, REX_SQL_PARAM);
					
					string field;
					foreach (Match m in matches)
					{
						field = m.Groups[1].Value;
						if (timeList.Contains(field.ToUpper()))
						{
							continue;
						}
						p.rSQL = p.rSQL.Replace(m.Groups[0].Value, PRE_PARAM + field);

					}
					rsql = p.rSQL;

					string[] columnNames = columnRowData.Keys.ToArray<string>();
					if (columnRowData.Count > 0)
					{
						for (int rowIndex = 0; rowIndex < len; rowIndex++)
						{
							AseCommand cmd = new AseCommand();
							cmd.Connection = (AseConnection)Connection;
							cmd.CommandType = CommandType.Text;
							cmd.CommandText = p.rSQL;
							cmd.CommandTimeout = TimeOutSce;
							// A parameter is added for every dictionary key, whether or not the
							// statement uses it.
							foreach (KeyValuePair<string,object> columnName in columnRowData)
							{
								AseDbType aseDbType = GetOracleDbType(columnName.Value);

								AseParameter param = new AseParameter(columnName.Key, aseDbType);
								param.Direction = ParameterDirection.Input;
								//由于格式化问题，对于字符串特殊处理
								if (columnName.Value is StringBuilder[])
								{
									param.Value = ((Array)columnName.Value).GetValue(rowIndex).ToString();
								}
								else
								{
									param.Value = ((Array)columnName.Value).GetValue(rowIndex);
								}
								cmd.Parameters.Add(param);
							}
							cmd.Transaction = trans;
							resultNumber += cmd.ExecuteNonQuery();
						}
					}
				}//end foreach
				trans.Commit();
			}
            catch (Exception ex)
            {
				trans.Rollback();
				throw ex;
            }
            finally
            {
				if (Connection != null)
				{
					Connection.Close();
				}
			}
			
			return resultNumber;
		}

		/// <summary>
		/// 根据参数值获取数据库类型。
		/// </summary>
		/// <param name="value">参数值，不能为null。</param>
		/// <returns>对应的AseDbType类型。</returns>
		private static AseDbType GetOracleDbType(object value)
		{
			AseDbType dbtype = AseDbType.VarChar;

			if (value is string[])
				dbtype = AseDbType.VarChar;
			else if (value is DateTime[])
				dbtype = AseDbType.DateTime;
			else if (value is float[])
				dbtype = AseDbType.Double;
			else if (value is int[] || value is short[])
				dbtype = AseDbType.Integer;
			else if (value is long[])
				dbtype = AseDbType.Decimal;
			else if (value is decimal[] || value is double[] || value is float[])
				dbtype = AseDbType.Numeric;
			//不存在Guid
			else if (value is Guid[])
				dbtype = AseDbType.VarChar;
			else if (value is bool[] || value is bool[])
				dbtype = AseDbType.Bit;
			else if (value is Byte[] || value is Byte[][])
				dbtype = AseDbType.VarBinary;
			else if (value is char[])
				dbtype = AseDbType.Char;
			else if (value is StringBuilder[])
				dbtype = AseDbType.Text;
			return dbtype;
		}


		/// <summary>
		/// Passes -1 as page size and index, which AppendPagingSQL interprets. Returns the first
		/// mapped row, or null when no row comes back.
		/// </summary>
		public object ExecuteObject(System.Type ret,string sql,object arg)
		{
			object[] result = ExecuteList(-1,-1,ret,sql,arg);
			return (result.Length > 0)?result[0]:null;
		}

		public object[] ExecuteList(System.Type ret,string sql,object arg)
		{
			return ExecuteList(-1,-1,ret,sql,arg);
		}

		public object[] ExecuteList(int pageSize,int pageIndex,System.Type ret,string sql,object arg)
		{	
			return ExecuteList(pageSize,pageIndex,ret,sql,arg,null);
		}

		public object[] ExecuteList(int pageSize,int pageIndex,System.Type ret,string sql,object arg,SortCondition sort)
		{
			return ExecuteList(pageSize,pageIndex,ret,sql,arg,null,sort);
		}
		/// <summary>
		/// The order matters. AppendCriteria uppercases the SQL and appends NoParam criteria, then
		/// paging is added, and BindToCommand then resolves blocks, Condition and Query criteria
		/// and placeholders. If a step fails before paging, the finally block reports an empty
		/// sqlformat.
		/// </summary>
		public object[] ExecuteList(int pageSize,int pageIndex,System.Type ret, string sql,object arg,ICriteria criteria,SortCondition sort)
        {
			object[] result;
			IDbCommand cmd = null;
			DateTime d = DateTime.Now;
			string sqlformat = string.Empty;
			try
			{
				OpenConnection();
				string executeSql = AppendCriteria(sql,ref criteria);
				sqlformat = AppendPagingSQL(pageSize,pageIndex,executeSql,sort);
				CommandBehavior cb = CommandBehavior.Default;

				cmd = BindToCommand(sqlformat,arg,criteria);
				cmd.Transaction = _transaction;
				IDataReader dr = cmd.ExecuteReader(cb);
				result = ConvertDataReaderToObjects(ret,dr);
				_queriesCnt++;
			}
			catch (Exception e)
			{
				mon.SendMsg_sql(e.Message + "#" + sql, 5, d, DateTime.Now, new object[] { arg, criteria, sort });
				throw new Exceptions.DatabaseException(e.Message);
			}
            finally
            {
				CloseConnection();
				mon.SendMsg_sql(sqlformat, 1, d, DateTime.Now, new object[] { arg, criteria, sort });
			}
			return result;
		}

		/// <summary>
		/// Returns a new ret instance filled only from the output parameters; input values are not
		/// copied back.
		/// </summary>
		public object ExecuteProcedure(string proName,System.Type ret,object arg)
		{
			DateTime d = DateTime.Now;
			object result;
			IDbCommand cmd = null;
			try
			{
				OpenConnection();
				ArrayList resultList=new ArrayList();
				cmd = BindToProcedureCommand(proName, arg, ref resultList);
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = TimeOutSce;
				cmd.Transaction = _transaction;
				

				cmd.ExecuteNonQuery();
				result =ConvertResultToProcedureObject(ret, resultList);
				_queriesCnt++;
			}
			catch (Exception e)
			{
				mon.SendMsg_sql(e.Message + "#" + proName, 5, d, DateTime.Now, new object[] { arg });
				if (cmd != null)
					throw new Exceptions.DatabaseException(e.Message, cmd, Exceptions.DatabaseExceptionType.SQLExecuteError);
				else
					throw new Exceptions.DatabaseException(e.Message);
			}
            finally
            {
				CloseConnection();
				mon.SendMsg_sql(proName, 3, d, DateTime.Now, new object[] { arg });
			}
			return result;
		}

		/// <summary>
		/// The model type must carry ModelDescription with a ProcName, otherwise it throws before
		/// connecting and nothing is sent to mon. CallProcName, when set, is the name actually
		/// called, while ProcName is what gets reported.
		/// </summary>
		public object ExecuteProcedure(object modelInfo)
        {
			string tableName = "";
			string ProName = "";
			DateTime d = DateTime.Now;
			ModelDescription md = (ModelDescription)Attribute.GetCustomAttribute(modelInfo.GetType(), typeof(ModelDescription));
			if (md == null || string.IsNullOrEmpty(md.ProcName))
				throw new Exceptions.DatabaseException("无法获取该存储过程实体过程名称");
			tableName = md.ProcName;
			ProName = string.IsNullOrEmpty(md.CallProcName) ? tableName : md.CallProcName;
			object result;
			IDbCommand cmd = null;
			try
			{
				OpenConnection();
				ArrayList resultList = new ArrayList();
				cmd = BindToProcedureCommand(ProName, modelInfo, ref resultList);
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = TimeOutSce;
				cmd.Transaction = _transaction;


				cmd.ExecuteNonQuery();
				result = ConvertResultToProcedureObject(modelInfo.GetType(), resultList);
				_queriesCnt++;
			}
			catch (Exception e)
			{
				mon.SendMsg_sql(e.Message + "#" + ProName, 5, d, DateTime.Now, new object[] { modelInfo });
				if (cmd != null)
					throw new Exceptions.DatabaseException(e.Message, cmd, Exceptions.DatabaseExceptionType.SQLExecuteError);
				else
					throw new Exceptions.DatabaseException(e.Message);
			}
			finally
			{
				CloseConnection();
				mon.SendMsg_sql(tableName, 3, d, DateTime.Now, new object[] {modelInfo });
			}
			return result;
		}

		/// <summary>
		/// ParamStr holds entries split by ';', each "name,type,value,direction". Example:
		/// "P1,NUMBER,5,IN;P2,STRING,,OUT" binds P1 as decimal 5 input and P2 as an empty-string
		/// output of size 1000. Entries with fewer than four parts, including an empty entry from a
		/// trailing ';', throw. No CommandTimeout is set here.
		/// </summary>
		public IDbDataParameter[] ExecuteProcedure(string proName, string ParamStr)//返回值只有传入的输出参数，其他返回值用函数
		{
			IDbCommand cmd = null; IDbDataParameter paramater;
			ArrayList list = new ArrayList();
			DateTime d = DateTime.Now;
			try
			{
				OpenConnection();
				CommandBehavior cb = CommandBehavior.Default;
				cmd = CreateCommand();
				cmd.CommandText = proName;
				cmd.Connection = Connection;
				if (ParamStr != null && ParamStr.Length > 0)
				{
					string[] sArray = ParamStr.Split(';');
					for (int i = 0; i < sArray.Length; i++)
					{
						string[] sTemp = sArray[i].Split(',');
						object o = sTemp[2];

						AseDbType temp;
						switch (sTemp[1].ToUpper())
						{
							case "NUMBER":
								temp = AseDbType.Decimal;
								// An empty NUMBER value becomes 0; DATE below uses DateTime.Today
								// for an empty value; STRING and unknown types keep the raw text.
								if (sTemp[2] == "")
								{
									o = 0;
									break;
								}
								o = decimal.Parse(sTemp[2]);
								break;
							case "STRING":
								temp = AseDbType.NVarChar;
								break;

							case "DATE":
								temp = AseDbType.Date;
								if (sTemp[2] == "" || o == null || string.IsNullOrEmpty(o.ToString()))
									o = DateTime.Today;
								else o = DateTime.Parse(sTemp[2]);
								break;
							default: temp = AseDbType.NVarChar; break;
						}
						// The typed overload is used only for a DBNull value; otherwise the
						// subclass infers the type from o.
						if (o == DBNull.Value)
							paramater = (IDbDataParameter)CreateDataParameter(sTemp[0],temp, o);
						else paramater = (IDbDataParameter)CreateDataParameter(sTemp[0], o);
						// Only "IN", in any case, is input; every other direction word makes an
						// output parameter, which is returned after execution.
						if (sTemp[3].ToUpper() == "IN") paramater.Direction = ParameterDirection.Input;
						else
						{
							paramater.Direction = ParameterDirection.Output;
							paramater.Size = 1000;
							list.Add(paramater);
						}
						cmd.Parameters.Add(paramater);

					}

				}
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Transaction = _transaction;
				cmd.ExecuteNonQuery();
				_queriesCnt++;
			}
			catch (Exception e)
			{
				mon.SendMsg_sql(e.Message + "#" + proName, 5, d, DateTime.Now, new object[] { ParamStr });
				if (cmd != null)
					throw new Exceptions.DatabaseException(e.Message, cmd, Exceptions.DatabaseExceptionType.SQLExecuteError);
				else
					throw new Exceptions.DatabaseException(e.Message);
			}
            finally
            {
				CloseConnection();
				mon.SendMsg_sql(proName + ":" + ParamStr, 3, d, DateTime.Now);
			}
			return (IDbDataParameter[])list.ToArray(typeof(IDbDataParameter));
		}

		/// <summary>
		/// Runs without criteria. The finally block sends the monitor code 1 after failures as
		/// well.
		/// </summary>
		public DataTable ExecuteTable(string sql)
		{
			return ExecuteTable(-1,-1,sql,null);
		}
		public DataTable ExecuteTable(string sql,object arg)
		{
			return ExecuteTable(-1,-1,sql,arg);
		}
		public DataTable ExecuteTable(int pageSize,int pageIndex, string sql, object arg)
		{
			return ExecuteTable(pageSize,pageIndex,sql,arg,null);
		}
		public DataTable ExecuteTable(int pageSize,int pageIndex, string sql, object arg,SortCondition sort)
		{
			DataTable result;
			IDbCommand cmd = null;
			DateTime d = DateTime.Now;
			try
			{
				OpenConnection();
				string sqlformat = AppendPagingSQL(pageSize,pageIndex,sql,sort);
				CommandBehavior cb = CommandBehavior.Default;

				cmd = BindToCommand(sqlformat,arg,null);
				cmd.Transaction = _transaction;
				IDataReader dr = cmd.ExecuteReader(cb);
				result = ConvertDataReaderToDataTable(dr);
				_queriesCnt++;
			}
			catch (Exception e)
			{
				mon.SendMsg_sql(e.Message + "#" + sql, 5, d, DateTime.Now, new object[] { arg, sort });
				throw new Exceptions.DatabaseException(e.Message);
			}
			finally
			{
				CloseConnection();
				mon.SendMsg_sql(sql, 1, d, DateTime.Now, new object[] { arg, sort, sort });
			}
			// Uppercasing runs after the connection is closed and only when the config flag is
			// set; result is non-null here because failures have already thrown.
			if (IsConvertDataTableColumnNameToUpper)
			{
				if (result != null)
				{
					foreach (DataColumn dataColumn in result.Columns)
					{
						dataColumn.ColumnName = dataColumn.ColumnName.ToUpper();
					}
				}
			}
			return result;
		}

		public ExcuteReturn ExecuteObject(SQLType sqlType, object modelInfo)
        {
			return ExecuteObject(sqlType, -1, -1, modelInfo, null);
		}
		/// <summary>
		/// 功能实现把一个对象转换成增删改查，另外可以封装非对象类型的多值参数
		/// </summary>
		/// <param name="sqlType"></param>
		/// <param name="pageSize"></param>
		/// <param name="pageIndex"></param>
		/// <param name="modelInfo"></param>
		/// <returns></returns>
		public ExcuteReturn ExecuteObject(SQLType sqlType, int pageSize, int pageIndex, object modelInfo)
		{
			return ExecuteObject(sqlType, pageSize, pageIndex, modelInfo, null);
		}
		/// <summary>
		/// SQLConstruct receives PRE_PARAM so the generated placeholders match the parameters built
		/// from reflectParams. A non-null Attr selects the typed CreateDataParameter overload.
		/// </summary>
		public ExcuteReturn ExecuteObject(SQLType sqlType, int pageSize, int pageIndex, object modelInfo, SortCondition sort)
        {
			System.Type t = typeof(SQLConstruct);
			SQLConstruct sc = (SQLConstruct)Activator.CreateInstance(t, new object[1] { PRE_PARAM });
			IList<ReflectParam> reflectParams = null;
			string sql = sc.SQLConvert(sqlType, modelInfo, out reflectParams);
			string executeSql = AppendPagingSQL(pageSize, pageIndex, sql, sort);

			List<IDataParameter> paramList = new List<IDataParameter>();
			foreach (ReflectParam p in reflectParams)
            {
				if (p.Attr == null)
				{
					paramList.Add(CreateDataParameter(p.Name, p.Value));
				}
				else
				{
					paramList.Add(CreateDataParameter(p.Name, ((IDbTypeAttribute)p.Attr).Value, p.Value));
				}
			}

			return ExecuteFormatSQL(sqlType, executeSql, modelInfo, paramList);
		}

		/// <summary>
		///直接传入sql语句和参数，执行语句
		/// 1.如果sqlType=SELECT，就执行query，返回execute的table,update,insert,delete返回execute的影响行数
		/// 2.同时不管哪种类型都返回execute的sql，以供调试使用
		/// </summary>
		/// <param name="sqlType"></param>
		/// <param name="sql"></param>
		/// <param name="modelInfo"></param>
		/// <param name="paramList"></param>
		/// <returns></returns>
		public ExcuteReturn ExecuteFormatSQL(SQLType sqlType, string sql, object modelInfo, List<IDataParameter> paramList)
        {
			DataTable result = null;
			object[] resultList=null;
			int effectRow = 0;
			IDbCommand cmd = null;
			DateTime d = DateTime.Now;
			try
			{
				OpenConnection();

				// AppendPagingSQL with -1 and -1 is applied again even when ExecuteObject already
				// added paging.
				string executeSql = AppendPagingSQL(-1, -1, sql, null);
				executeSql = GetDataBaseExeSql(executeSql);

				CommandBehavior cb = CommandBehavior.Default;

				cmd = CreateCommand();
				cmd.CommandText = executeSql;
				cmd.Connection = Connection;
				foreach (IDbDataParameter param in paramList)
				{
					cmd.Parameters.Add(param);
				}

				cmd.Transaction = _transaction;
				if (sqlType == SQLType.SELECT || sqlType == SQLType.SELECT_TO_LIST)
				{
					IDataReader dr = cmd.ExecuteReader(cb);

					result = ConvertDataReaderToDataTable(dr);
					mon.SendMsg_sql(sql, 1, d, DateTime.Now, new object[] { modelInfo, paramList });
					if (sqlType == SQLType.SELECT_TO_LIST)
					{
						resultList= ConvertDataToList(result,modelInfo.GetType());
					}
				}
				else
				{
					if (sqlType == SQLType.COUNT)
					{
						IDataReader dr = cmd.ExecuteReader(cb);
						result = ConvertDataReaderToDataTable(dr);
						mon.SendMsg_sql(sql, 2, d, DateTime.Now, new object[] { modelInfo, paramList });
					}
					else
					{
						effectRow = cmd.ExecuteNonQuery();
						mon.SendMsg_sql(sql, 2, d, DateTime.Now, new object[] { modelInfo, paramList });
					}
				}
				_queriesCnt++;
			}
			catch (Exception e)
			{
				mon.SendMsg_sql(e.Message + "#" + sql, 5, d, DateTime.Now, new object[] { modelInfo, paramList });
				if (cmd != null)
					throw new Exceptions.DatabaseException(e.Message, cmd, Exceptions.DatabaseExceptionType.SQLExecuteError);
				else
					throw new Exceptions.DatabaseException(e.Message);
			}
			finally
			{
				CloseConnection();
			}
			// ExcuteSQLFormat is the uppercased input SQL, not the text passed through
			// GetDataBaseExeSql.
			return  new ExcuteReturn() {ExcuteSQLFormat=sql.ToUpper(),EffectRowsCount=effectRow,ResultDt=result,ResultList= resultList };
			
		}

		public DAO GetDao()
        {
			// DAO must have a constructor accepting this provider.
			DAO dao = (DAO)Activator.CreateInstance(typeof(DAO), new object[1] { this});
			return dao;
		}



		/// <summary>
		/// Matches columns to T's properties without regard to case. Decimal and int properties are
		/// converted, and every other property receives ToString(), so it must accept a string.
		/// DBNull leaves the property at its default, except that string properties get
		/// string.Empty.
		/// </summary>
		public T[] ConvertDataToList<T>(DataTable dt)
		{
			List<T> result = new List<T>();
			Type type = typeof(T);
			object objM = null;
			PropertyInfo p;

			foreach (DataRow row in dt.Rows)
			{
				objM = type.Assembly.CreateInstance(type.FullName);
				foreach (DataColumn col in dt.Columns)
				{
					p = type.GetProperty(col.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
					if (p == null)
						continue;

					if (row[col.ColumnName] != DBNull.Value)
					{
						if (p.PropertyType == typeof(decimal))
						{
							p.SetValue(objM, Convert.ToDecimal(row[col.ColumnName]), null);
						}
						else if (p.PropertyType == typeof(int))
						{
							p.SetValue(objM, Convert.ToInt32(row[col.ColumnName]), null);
						}
						else
						{
							p.SetValue(objM, row[col.ColumnName].ToString(), null);
						}
					}
					else if (p.PropertyType == typeof(string))
					{
						p.SetValue(objM, string.Empty, null);
					}
				}
				result.Add((T)objM);
			}
			return result.ToArray();
		}

		/// <summary>
		/// Same mapping as ConvertDataToList&lt;T&gt;, with the column name uppercased before the
		/// lookup; the result is an array of type, so callers can cast it.
		/// </summary>
		private object[] ConvertDataToList(DataTable dt,Type type)
		{
			ArrayList result = new ArrayList();
			object obj = null;
			PropertyInfo p;
			
			foreach (DataRow row in dt.Rows)
			{
				obj = type.Assembly.CreateInstance(type.FullName);
				foreach (DataColumn col in dt.Columns)
				{
					//属性名称强制转换大写再比对
					p = type.GetProperty(col.ColumnName.ToUpper(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
					//目标model的属性不存在的情况
					if (p == null)
						continue;
					if (row[col.ColumnName] != DBNull.Value)
					{
						if (p.PropertyType == typeof(decimal))
						{
							p.SetValue(obj, Convert.ToDecimal(row[col.ColumnName]), null);
						}
						else if (p.PropertyType == typeof(int))
						{
							p.SetValue(obj, Convert.ToInt32(row[col.ColumnName]), null);
						}
						else
						{
							p.SetValue(obj, row[col.ColumnName].ToString(), null);
						}
					}
					else if (p.PropertyType == typeof(string))
					{
						p.SetValue(obj, string.Empty, null);
					}
				}
				result.Add(obj);
			}
			return (object[])result.ToArray(type);
		}


		/// <summary>
		/// Does nothing here; subclasses may override it.
		/// </summary>
		public virtual void Lock(object modelInfo)
        {

        }
		/// <summary>
		/// Zero means not yet loaded. The getter reads DataProviderTimeOutSce, falls back to 300
		/// when that cannot be parsed, and caches the result. A configured 0 is stored as 0 and so
		/// is read again on each access. The value is used as command timeout seconds and as the
		/// transaction timer's seconds.
		/// </summary>
		private int _TimeOutSce = 0;
		public int TimeOutSce
		{
			get 
			{
				if (_TimeOutSce == 0)
				{
					string txt = ConfigurationManager.AppSettings["DataProviderTimeOutSce"];
					int n;
					if (int.TryParse(txt, out n))
					{
						_TimeOutSce = n;
						return n;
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
		/// When false, the Begin methods skip transaction work, while Commit and Abort still close
		/// and dispose the connection.
		/// </summary>
		private bool _HasTransaction = true;
		public void HasTransaction(bool b)
		{
			_HasTransaction=b; 

		} 

		public void BeginTransaction()
		{
			BeginTransaction(this.TimeOutSce);			
		}
		/// <summary>
		/// Does nothing beyond reporting when a transaction is already open, so nested calls share
		/// the outer one. The timer fires once after time*1000 ms because the period is -1.
		/// </summary>
		public void BeginTransaction(int time)
		{
			DateTime d = DateTime.Now;
			mon.SendMsg_sql("开始事务", 4, d, d, time);
			if(_HasTransaction)
			{	
				if(!IsTransaction)
				{
					_timedOut = false;
					_TimeOut = new System.Threading.Timer(new System.Threading.TimerCallback(timercall),null,time*1000,-1);
					OpenConnection();
					_transaction = _connection.BeginTransaction();
				}
			}
		}
		public void BeginTransaction(int time,IsolationLevel iso)
		{
			DateTime d = DateTime.Now;
			mon.SendMsg_sql("开始事务", 4, d, d, time);
			if(_HasTransaction)
            {
				if(!IsTransaction)
				{
					_timedOut = false;
					_TimeOut = new System.Threading.Timer(new System.Threading.TimerCallback(timercall), null, time * 1000, -1);
					OpenConnection();
					_transaction = _connection.BeginTransaction(iso);
				}
			}
		}

		System.Threading.Timer _TimeOut;
		bool _timedOut; // 计时器只置超时标记，回滚在调用者线程提交时进行
		/// <summary>
		/// Runs on a timer thread and only sets _timedOut, after disposing the timer; the rollback
		/// happens in CommitTransaction.
		/// </summary>
		private void timercall(object state)
		{
			if(_TimeOut!=null)
				_TimeOut.Dispose();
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
		/// <summary>
		/// A timed-out transaction is rolled back and an exception thrown instead of committing. In
		/// every case the connection is then closed, disposed and set to null.
		/// </summary>
		public void CommitTransaction()
		{
			DateTime d = DateTime.Now;
			mon.SendMsg_sql("事务提交", 4, d, d);
			if(_HasTransaction)
            {
				if(IsTransaction)
				{
					if(_TimeOut!=null)
						_TimeOut.Dispose();
					if(_timedOut)
					{
						AbortTransaction();
						throw new Exception("操作超时");
					}
					if(_transaction != null)
					{
						_transaction.Commit();
						_transaction = null;
					}
				}
			}
			
			if(Connection != null)
			{
				if(Connection.State != ConnectionState.Closed)
                {
					Connection.Close();
				}
				Connection.Dispose();
				Connection = null;
			}
		}

		/// <summary>
		/// Rolls back and disposes the transaction and clears it, then disposes and nulls the
		/// connection the same way CommitTransaction does.
		/// </summary>
		public void AbortTransaction()
		{
			DateTime d = DateTime.Now;
			mon.SendMsg_sql("事务回滚", 4, d, d);
			if(_HasTransaction)
            {
				if(IsTransaction)
				{
					if(_TimeOut!=null)
						_TimeOut.Dispose();
					if(_transaction != null)
					{	
						_transaction.Rollback();
						_transaction.Dispose();
						_transaction = null;
					}
				}
			}
			
			if(Connection != null)
			{
				if(Connection.State != ConnectionState.Closed)
                {
					Connection.Close();
				}
				Connection.Dispose();
				Connection = null;
			}
		}
		/// <summary>
		/// Same as Dispose: it only calls CloseConnection.
		/// </summary>
		public void DisposeObject()
		{
			this.Dispose();
		}
    }
}
