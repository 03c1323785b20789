/*
 * Turns SQL text plus a parameter object into ADO.NET commands, runs them on one connection held
 * per instance, and maps the results back into objects, DataTables or output values. Most Execute
 * methods follow the same path: OpenConnection, then BindToCommand (AnalyseSQL rewrites the
 * NOTNULL comment blocks, then BindParametersToSQL binds placeholders to properties by
 * reflection), then the current transaction is attached, then the command runs, then
 * CloseConnection runs in finally and the monitor gets a timing message. BeginTransaction stores a
 * transaction that later commands join until CommitTransaction or AbortTransaction ends it and
 * disposes the connection. A one-shot timer only raises a flag, and the commit checks that flag.
 * The two BatchInsert overloads instead use Oracle managed array binding with their own local
 * transaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Data;
using System.Text;
using System.Configuration;
using Exceptions;

namespace DataProvider
{
    /// <summary>
	/// <remarks>支持的数据访问操作的抽像类</remarks>
	/// </summary>
    public abstract class DataProviderBase : IDataProvider, IDisposable
    {
        #region 属性定义
        /// <summary>
        /// SQL命令中参数的说明
        /// </summary>
        protected abstract string REX_SQL_PARAM { get; }
        /// <summary>
        /// SQL命令中参说明的正则表达式
        /// </summary>
        protected const string REX_SQL_EX = @"\/\*\{([a-zA-Z]+) ([a-zA-Z_0-9]+)\}([^\/\*]+)\*\/";
        /// <summary>
        /// SQL命令中参数的前置字符
        /// </summary>
        protected abstract string PRE_PARAM { get; }
        #region 扩展语法的标示说明
        /// <summary>
        /// 属性不为空
        /// </summary>
        protected const string EX_COMM_NOT_NULL = "NOTNULL";
        #endregion
        /// <summary>
        /// 条件表达式
        /// </summary>
		protected const string CONDITON_STR = @"{0} = {1}{0}";
        /// <summary>
        /// 批量插入SQL正则
        /// </summary>
		protected const string REX_SQL_INSERT = @",\s*\)";

        /// <summary>
        /// Set once by the constructor and exposed read-only to subclasses through
        /// ConnectionString.
        /// </summary>
        private string _connectionString;
        /// <summary>
        /// Backing field for Connection. CommitTransaction and AbortTransaction close, dispose and
        /// null it, so the next OpenConnection call finds no connection. BeginTransaction reads
        /// this field directly after OpenConnection, so OpenConnection has to leave it assigned.
        /// </summary>
        private IDbConnection _connection;
        /// <summary>
        /// A non-null value is what IsTransaction reports. Every Execute method copies it into
        /// cmd.Transaction, so while it is set their commands run inside it; while it is null they
        /// run without one.
        /// </summary>
        private IDbTransaction _transaction;
        private static readonly Type[] CONSTRUCTOR_ARGS_TYPE = new Type[] { typeof(string) };
        /// <summary>
        /// These cached Type objects are compared by IsNull and by the string checks in the
        /// row-to-object converters.
        /// </summary>
        private static readonly Type TypeOfDateTime = typeof(DateTime);
        private static readonly Type TypeOfString = typeof(string);
        private static readonly Type TypeOfDecimal = typeof(decimal);
        private static readonly Type TypeOfInt = typeof(int);
        private static readonly Type TypeOfShort = typeof(Int16);
        private static readonly Type TypeOfLong = typeof(Int64);
        #endregion

		#region Execute

        /// <summary>
        /// Incremented only after a command has executed without throwing, and read through
        /// QueriesCnt. The BatchInsert overloads do not change it.
        /// </summary>
        int _queriesCnt = 0;

        /// <summary>
        /// 日志记录
        /// </summary>
        protected DataProviderMonitor mon =new DataProviderMonitor();


        /// <summary>
        /// 执行不带返回值的SQL命令
        /// </summary>
        /// <param name="sql">SQL命令</param>
        /// <param name="arg">参数模型</param>
        /// <returns>返回执行命令所影响的记录数</returns>
        public int ExecuteNonQuery(string sql, object arg)
            {

            // The start time is taken before the connection is opened, so the duration sent to the
            // monitor includes opening, binding and execution.
            DateTime starttime = DateTime.Now;
            // Stays null until BindToCommand returns. The catch block uses that to decide whether
            // the command can be attached to the DatabaseException.
            IDbCommand cmd=null;
            int num = -1;
            try
            {
                // The connection must be open before binding, because BindToCommand assigns
                // this.Connection to the new command.
                OpenConnection();                
                cmd = BindToCommand(sql, arg, null);
                // Joins the active transaction when BeginTransaction has set one; otherwise it
                // assigns null.
                cmd.Transaction = this._transaction;
                num = cmd.ExecuteNonQuery();

                this._queriesCnt++;
            }
            catch (Exception ex)
            {
                // The failure message is the exception text and the SQL joined by '#'. The finally
                // block still sends its own message afterwards, so a failed call produces two
                // monitor messages.
                mon.SendMsg_sql(ex.Message + "#" + sql, 5, starttime, DateTime.Now, new object[]{ arg});
                
                // A null cmd means the failure happened while opening the connection or while
                // analysing and binding the SQL, so there is no command to attach.
                if(cmd!=null)
                    throw new DatabaseException(ex.Message, cmd , DatabaseExceptionType.UNKNOW);
                else
                    throw new DatabaseException(ex.Message);

            }
            finally
            {
                // Runs on both success and failure, so the connection is released even when the
                // catch block rethrows.
                CloseConnection();
                mon.SendMsg_sql(sql, 2, starttime, DateTime.Now, new object[] { arg });
            }
            return num;
            }

        /// <summary>
        /// 批量插入中间数据
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="columnRowData">列名及值</param>
        /// <param name="len">Array中的元素个数</param>
        /// <returns>批量插入数量</returns>
        public int BatchInsert(string tableName, Dictionary<string, Object> columnRowData, int len)
        {
            // Validation runs before anything touches the database, so bad arguments never open a
            // connection.
            bool nullArgs = string.IsNullOrEmpty(tableName);

            if (nullArgs)
            {
                throw new ArgumentException("必须指定批量插入的表名称", "tableName");
            }

            // Each dictionary key is both a column name and a bind name. Each value must be an
            // array that supplies one element per row.
            nullArgs = (columnRowData == null) || (columnRowData.Count < 1);
            if (nullArgs)
            {
                throw new ArgumentException("必须指定批量插入的字段名称", "columnRowData");
            }

            int result = 0;
            // The keys are taken once, so the column list and the placeholder list share one
            // order. Column i always pairs with :column i.
            String[] commonColumns = columnRowData.Keys.ToArray();
            StringBuilder sqlBuffer = new StringBuilder();
            bool hasData = columnRowData.Count > 0;
            if (hasData)
            {
                // For table T with keys A and B, this builds "INSERT INTO T (A,B) VALUES (:A,:B)".
                sqlBuffer.AppendFormat("INSERT INTO {0} (", tableName);
                sqlBuffer.Append(String.Join(",", commonColumns));
                sqlBuffer.Append(") VALUES (");
                // The colon prefix is written out here for Oracle bind syntax. It does not go
                // through PRE_PARAM.
                sqlBuffer.Append(":" + String.Join(",:", commonColumns));
                sqlBuffer.Append(")");  

                // The Connection is then cast to OracleConnection, so this method only runs
                // against a subclass whose connection is an Oracle managed connection; any other
                // connection type throws an InvalidCastException.
                this.OpenConnection();
                Oracle.ManagedDataAccess.Client.OracleCommand cmd = new Oracle.ManagedDataAccess.Client.OracleCommand();
                cmd.Connection = (Oracle.ManagedDataAccess.Client.OracleConnection)(this.Connection);
                // With array binding, the single statement runs once for each index from 0 to
                // len-1. For example, len 3 with A as int[3] and B as string[3] inserts three
                // rows. Each array needs at least len elements.
                cmd.ArrayBindCount = len;
                // Binding by name matches each parameter to the :name placeholder with the same
                // name, not to its position in the Parameters collection.
                cmd.BindByName = true;
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = sqlBuffer.ToString();
                // TimeOutSce loads its value from configuration on first use and defaults to 300
                // seconds.
                cmd.CommandTimeout = TimeOutSce;
                foreach (String propName in commonColumns)
                {
                    // The Oracle type is chosen from the array's element type, so the same table
                    // can take values of differing types per column.
                    Oracle.ManagedDataAccess.Client.OracleDbType type = GetOracleDbType(columnRowData[propName]);

                    Oracle.ManagedDataAccess.Client.OracleParameter param = new Oracle.ManagedDataAccess.Client.OracleParameter(propName, type);
                    param.Direction = ParameterDirection.Input;
                    param.OracleDbTypeEx = type;
                    param.Value = columnRowData[propName];
                    cmd.Parameters.Add(param);
                }

                // This local transaction is separate from the _transaction field. IsTransaction
                // does not see it, and CommitTransaction and AbortTransaction do not affect it.
                Oracle.ManagedDataAccess.Client.OracleTransaction tran = ((Oracle.ManagedDataAccess.Client.OracleConnection)this.Connection).BeginTransaction();
                try
                {
                    cmd.Transaction = tran;
                    // With array binding, the affected-row count covers all array positions, so
                    // three inserted rows return 3.
                    result = cmd.ExecuteNonQuery();
                    tran.Commit();
                }
                catch (Exception e)
                {
                    // Rolling back discards every row of the batch, so a failure at any array
                    // index keeps none of them.
                    tran.Rollback();
                    throw e;
                }
                finally
                {
                    // The connection is closed directly rather than through CloseConnection, and
                    // the Connection property stays assigned.
                    if (this.Connection != null)
                    {
                        this.Connection.Close();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 批量插入中间数据
        /// </summary>
        /// <param name="batchInsertParameterList">批量处理DML参数定义</param>
        /// <returns>批量插入数量</returns>
        public int BatchInsert(List<BatchDMLParameter> batchInsertParameterList)
        {
            // A null list is rejected. An empty list opens a connection, commits an empty
            // transaction and returns 0.
            bool nullArgs = (batchInsertParameterList == null);
            int result = 0;

            if (nullArgs)
            {
                throw new ArgumentException("必须指定", "batchInsertParameterList");
            }

            // One transaction spans all elements, so a failure in a later element also undoes the
            // rows written by earlier ones.
            this.OpenConnection();
            var oraTran = ((Oracle.ManagedDataAccess.Client.OracleConnection)this.Connection).BeginTransaction();

            try
            {
                foreach (BatchDMLParameter element in batchInsertParameterList)
                {
                    // Unlike the dictionary overload, the caller supplies the complete DML text
                    // here, and that text must contain a :key placeholder for every dictionary
                    // key.
                    string rSQL = element.rSQL;
                    Dictionary<string, Object> columnRowData = element.fieldValueInfoList;
                    int len = element.Len;

                    nullArgs = string.IsNullOrEmpty(rSQL);
                    if (nullArgs)
                    {
                        // The transaction is rolled back before the argument error is thrown, so
                        // nothing from earlier elements survives an invalid entry.
                        oraTran.Rollback();
                        throw new ArgumentException("必须指定DML语句", "rSQL");
                    }

                    nullArgs = (columnRowData == null) || (columnRowData.Count < 1);
                    if (nullArgs)
                    {
                        oraTran.Rollback();
                        throw new ArgumentException("必须指定批量插入的字段名称", "columnRowData");
                    }

                    String[] commonColumns = columnRowData.Keys.ToArray();

                    bool hasData = columnRowData.Count > 0;
                    if (hasData)
                    {
                        Oracle.ManagedDataAccess.Client.OracleCommand cmd = new Oracle.ManagedDataAccess.Client.OracleCommand();
                        cmd.Connection = (Oracle.ManagedDataAccess.Client.OracleConnection)(this.Connection);
                        // Each element has its own array length, so different statements in one
                        // call can process different row counts.
                        cmd.ArrayBindCount = len;
                        cmd.BindByName = true;
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = element.rSQL;
                        cmd.CommandTimeout = TimeOutSce;

                        // Each key becomes a named bind parameter. Keys that do not appear in rSQL
                        // are still added to the command.
                        foreach (KeyValuePair<String, Object> fieldValueInfo in columnRowData)
                        {
                            Oracle.ManagedDataAccess.Client.OracleDbType type = GetOracleDbType(fieldValueInfo.Value);
                            Oracle.ManagedDataAccess.Client.OracleParameter param = new Oracle.ManagedDataAccess.Client.OracleParameter(fieldValueInfo.Key, type);
                            param.Direction = ParameterDirection.Input;
                            param.OracleDbTypeEx = type;
                            param.Value = fieldValueInfo.Value;
                            cmd.Parameters.Add(param);
                        }

                        cmd.Transaction = oraTran;
                        // Affected rows add up across elements. For example, an element that
                        // inserts 3 rows followed by one that updates 2 returns 5.
                        result += cmd.ExecuteNonQuery();
                    }
                }

                // The commit happens only after every element has executed, which makes the whole
                // list atomic.
                oraTran.Commit();
            }
            catch (Exception e)
            {
                oraTran.Rollback();
                throw e;
            }
            finally
            {
                // The connection is closed directly; it is not disposed or cleared.
                if (this.Connection != null)
                {
                    this.Connection.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// 根据数据类型获取Oracle中的类型
        /// </summary>
        /// <param name="value">需要批处理或添加的数据</param>
        /// <returns>返回Oracle对象</returns>
        private static Oracle.ManagedDataAccess.Client.OracleDbType GetOracleDbType(object value)
        {
            // Varchar2 is the fallback for null, for scalar values and for any array type that
            // none of the checks below recognise.
            Oracle.ManagedDataAccess.Client.OracleDbType targetValue = Oracle.ManagedDataAccess.Client.OracleDbType.Varchar2;

            if (value is string[])
            {
                targetValue = Oracle.ManagedDataAccess.Client.OracleDbType.Varchar2;
            }
            else if (value is DateTime[])
            {
                targetValue = Oracle.ManagedDataAccess.Client.OracleDbType.TimeStamp;
            }
            else if (value is int[] || value is short[])
            {
                // Both int[] and short[] map to Int32, so short values are sent as 32-bit
                // integers.
                targetValue = Oracle.ManagedDataAccess.Client.OracleDbType.Int32;
            }
            else if (value is long[])
            {
                targetValue = Oracle.ManagedDataAccess.Client.OracleDbType.Int64;
            }
            else if (value is decimal[] || value is double[] || value is float[])
            {
                // Floating-point arrays (double[] and float[]) are sent as Decimal together with
                // decimal[].
                targetValue = Oracle.ManagedDataAccess.Client.OracleDbType.Decimal;
            }
            else if (value is Guid[])
            {
                // Guid arrays are sent as Varchar2, so the target column receives text.
                targetValue = Oracle.ManagedDataAccess.Client.OracleDbType.Varchar2;
            }
            else if (value is bool[] || value is bool[])
            {
                // Boolean arrays are sent with the Byte type.
                targetValue = Oracle.ManagedDataAccess.Client.OracleDbType.Byte;
            }
            else if (value is byte[] || value is byte[] || value is byte[][] || value is byte[][])
            {
                // A single byte[] and a jagged byte[][] both map to Blob.
                targetValue = Oracle.ManagedDataAccess.Client.OracleDbType.Blob;
            }
            else if (value is char[])
            {
                // A char[] maps to Char.
                targetValue = Oracle.ManagedDataAccess.Client.OracleDbType.Char;
            }
            else if (value is StringBuilder[])
            {
                // A StringBuilder[] maps to Clob, which lets long text be sent as character LOBs.
                targetValue = Oracle.ManagedDataAccess.Client.OracleDbType.Clob;
            }
            
            return targetValue;
        }

        /// <summary>
        /// 执行带参数的SQL语句
        /// </summary>
        /// <param name="ret">返回类型</param>
        /// <param name="sql">SQL命令</param>
        /// <param name="arg">参数模型</param>
        /// <returns>返回SQL语句查询到的对象</returns>
        public object ExecuteObject(Type ret, string sql, object arg)
            {
            // Runs the full unpaged query with -1 and -1 and keeps only the first element. Every
            // row is still read and converted. An empty result returns null.
            object[] objs= this.ExecuteList(-1, -1, ret, sql, arg);
            if (objs.Length > 0)
                return objs[0];
            else
                return null;
            }

        /// <summary>
        /// 执行带参数的SQL语句
        /// </summary>
        /// <param name="ret">返回类型</param>
        /// <param name="sql">SQL命令</param>
        /// <param name="arg">参数模型</param>
        /// <returns>返回SQL语句查询到的对象数组</returns>
        public object[] ExecuteList(Type ret, string sql, object arg)
            {
            // Forwards to the paged overload with -1 and -1, which the paging hook receives as "no
            // paging".
            return this.ExecuteList(-1, -1, ret, sql, arg);
            }
        ///// <summary>
        ///// 执行带参数的分页SQL语句
        ///// </summary>
        ///// <param name="pageSize">分页大小</param>
        ///// <param name="pageIndex">分页位置</param>
        ///// <param name="ret">返回类型</param>
        ///// <param name="sql">SQL命令</param>
        ///// <param name="arg">参数模型</param>
        ///// <returns>分页对象</returns>
        public object[] ExecuteList(int pageSize, int pageIndex, Type ret, string sql, object arg)
            {
            // Passes a typed null so that overload resolution picks the SortCondition overload.
            return this.ExecuteList(pageSize, pageIndex, ret, sql, arg, (SortCondition)null);
            }
        ///// <summary>
        ///// 执行带参数的分页排序的SQL语句
        ///// </summary>
        ///// <param name="pageSize">分页大小</param>
        ///// <param name="pageIndex">分页位置</param>
        ///// <param name="ret">返回类型</param>
        ///// <param name="sql">SQL命令</param>
        ///// <param name="arg">参数模型</param>
        ///// <param name="sort">排序模型</param>
        ///// <returns>分页对象</returns>
        public object[] ExecuteList(int pageSize, int pageIndex, Type ret ,string sql, object arg, SortCondition sort)
            {
            // The typed null criteria selects the full overload, and that overload runs
            // AppendCriteria and AnalyseSQL.
            return this.ExecuteList(pageSize, pageIndex, ret, sql, arg, (ICriteria)null, sort);
            }

        /// <summary>
        /// 执行带参数的分页排序的SQL语句
        /// </summary>
        ///<param name="pageSize">分页大小</param>
        ///<param name="pageIndex">分页位置</param>
        ///<param name="ret">返回类型</param>
        ///<param name="sql">SQL命令</param>
        ///<param name="arg">参数模型</param>
        ///<param name="criteria">sql动态属性模型</param>
        ///<param name="sort">排序模型</param>
        ///<returns>分页对象</returns>
        public object[] ExecuteList(int pageSize, int pageIndex, Type ret, string sql, object arg, ICriteria criteria, SortCondition sort)
            {
            object[] ss;
                IDbCommand cmd = null;
            DateTime starttime = DateTime.Now;
            // Starts empty, so if the failure happens before paging is applied, the finally block
            // logs an empty SQL string.
            string sqlD=string.Empty;
            try
            {
                OpenConnection();
		            // AppendCriteria upper-cases the SQL and appends the text of NoParam criteria.
		            // The remaining criteria entries are applied later by AnalyseSQL inside
		            // BindToCommand.
		            string sql2 = this.AppendCriteria(sql, ref criteria);
				// Paging is applied after the criteria text has been appended, so the appended
				// conditions end up inside the paged query.
				sqlD = this.AppendPagingSQL(pageSize, pageIndex, sql2, sort);
                System.Data.CommandBehavior behavior = System.Data.CommandBehavior.Default;
                // BindToCommand receives the paged SQL, so placeholders added by the paging hook
                // are bound from arg as well.
                cmd = this.BindToCommand(sqlD, arg, criteria);
                cmd.Transaction = this._transaction;
                // ConvertDataReaderToObjects closes the reader once it has read all rows.
                IDataReader rd = cmd.ExecuteReader(behavior);
                ss = this.ConvertDataReaderToObjects(ret, rd);

                this._queriesCnt++;
			}
			catch (Exception ex)
			{
                // The error message carries the caller's original SQL, not the paged text in sqlD.
                mon.SendMsg_sql(ex.Message + "#" + sql, 5, starttime, DateTime.Now, new object[]{ arg, criteria, sort});
                // Unlike ExecuteNonQuery, this path never attaches the command to the exception.
                throw new DatabaseException(ex.Message);
			}
			finally
			{
				this.CloseConnection();
                // The finally message carries the paged SQL, so on success the monitor sees the
                // statement that actually ran.
                mon.SendMsg_sql(sqlD, 1, starttime, DateTime.Now, new object[]{ arg, criteria, sort});
			}
			return ss;
            }

        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <param name="proName">存储过程名称</param>
        /// <param name="ret">返回类型</param>
        /// <param name="arg">参数模型</param>
        /// <returns>返回对象</returns>
        public object ExecuteProcedure(string proName, Type ret, object arg)
            {

            DateTime starttime = DateTime.Now;
            object objRet = null;
            IDbCommand cmd = null;
            try
            {
                OpenConnection();
                ArrayList list = new ArrayList();
                // BindToProcedureCommand fills list with the parameters whose direction is Output;
                // those are the values read back afterwards.
                cmd = BindToProcedureCommand(proName, arg, ref list);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Transaction = this._transaction;
                // Output parameter values are only available after the procedure has executed.
                cmd.ExecuteNonQuery();
                // Creates a new instance of ret and copies each output value into the property
                // with the same name, as a string.
                objRet = ConvertResultToProcedureObject(ret, list);

                this._queriesCnt++;
            }
            catch (Exception ex)
            {
                mon.SendMsg_sql(ex.Message + "#" + proName, 5, starttime, DateTime.Now, new object[] { arg });

                if (cmd != null)
                    throw new DatabaseException(ex.Message, cmd, DatabaseExceptionType.UNKNOW);
                else
                    throw new DatabaseException(ex.Message);

            }
            finally
            {
                CloseConnection();
                mon.SendMsg_sql(proName, 3, starttime, DateTime.Now, new object[]{ arg});
            }
            return objRet;
            }

        /// <summary>
        /// 执行下移存储过程
        /// </summary>
        /// <param name="modelInfo">存储过程模型信息</param>
        /// <returns>返回对象</returns>
        public object ExecuteProcedure(object modelInfo)
        {
            string proName = "";
            string callProName = "";
            DateTime starttime = DateTime.Now;
            // The procedure name comes from the ModelDescription attribute on the model's type. A
            // missing attribute or an empty ProcName throws before any connection is opened.
            ModelDescription model = (ModelDescription)Attribute.GetCustomAttribute(modelInfo.GetType(), typeof(ModelDescription));
            if (model == null ||
                string.IsNullOrEmpty(model.ProcName))
                throw new DatabaseException("无法获取该存储过程实体过程名称");
            proName = model.ProcName;
            // CallProcName overrides the name that is called. For example, ProcName "P_A" with an
            // empty CallProcName calls P_A, while CallProcName "PKG.P_A" calls that instead. The
            // success message still logs ProcName.
            callProName = string.IsNullOrEmpty(model.CallProcName) ? proName : model.CallProcName;

            object objRet = null;
            IDbCommand cmd = null;
            try
            {
                OpenConnection();
                ArrayList list = new ArrayList();
                // All public properties of modelInfo become procedure parameters, and each one
                // needs a ParameterDirectionAttribute.
                cmd = BindToProcedureCommand(callProName, modelInfo, ref list);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Transaction = this._transaction;
                cmd.ExecuteNonQuery();
                // The result is a new instance of the model's own type holding only the output
                // values, so the passed-in model is not filled.
                objRet = ConvertResultToProcedureObject(modelInfo.GetType(), list);

                this._queriesCnt++;
            }
            catch (Exception ex)
            {
                mon.SendMsg_sql(ex.Message + "#" + callProName, 5, starttime, DateTime.Now, new object[] { modelInfo });

                if (cmd != null)
                    throw new DatabaseException(ex.Message, cmd, DatabaseExceptionType.UNKNOW);
                else
                    throw new DatabaseException(ex.Message);

            }
            finally
            {
                CloseConnection();
                mon.SendMsg_sql(proName, 3, starttime, DateTime.Now, new object[] { modelInfo });
            }
            return objRet;
        }
        
        /// <summary>
        /// 执行存储过程
        /// <para>该方法是兼容以前的方法，新项目尽量使用新方法</para>
        /// </summary>
        /// <param name="proName">存储过程名称</param>
        /// <param name="ParamStr">参数模型：分“,”“;”两个级别进行分割，“,”是对参数的分割，从左至右是：参数名称，参数类型，参数默认值数值，传入类型，“;”是对多个参数之间的分割。参数类型有NUMBER，STRING，DATE三种值，传入类型有IN，OUT两种值</param>
        /// <returns>参数返回值</returns>
        public IDbDataParameter[] ExecuteProcedure(string proName, string ParamStr)
        {
            IDbCommand cmd = null;
            IDbDataParameter myData;

            ArrayList outparamlist = new ArrayList();
            DateTime starttime = DateTime.Now;
            try
            {
                //当前连接
                OpenConnection();

                //添加参数及值 
                string[] strs;
                string[] tmp;
                object paramvalue;
                DbType ptype;
                CommandBehavior behavior = CommandBehavior.Default;
                cmd = CreateCommand();
                cmd.CommandText = proName;
                cmd.Connection = this.Connection;

                // The format is semicolon-separated entries of name,type,default,direction. For
                // example, "P_ID,NUMBER,5,IN;P_MSG,STRING,,OUT" yields one input parameter and one
                // output parameter. A null or empty string adds no parameters.
                strs = ParamStr == null ? new string[0] : ParamStr.Split(';');   //参数个数组
                if (ParamStr != null && ParamStr.Length > 0)
                {
                    for (int i = 0; i < strs.Length; i++)
                    {
                        // Every entry needs four comma-separated fields. Fewer fields cause an
                        // index error, which the catch block wraps into a DatabaseException.
                        tmp = strs[i].Split(','); //参数信息数组
                        // The default starts out as the raw text and is converted only for the
                        // NUMBER and DATE types.
                        paramvalue = tmp[2]; //参数默认值
                        switch (tmp[1].ToUpper())
                        {
                            case "NUMBER":
                                ptype = DbType.Decimal;
                                // An empty NUMBER default becomes 0. Any other text goes through
                                // decimal.Parse, and text that does not parse fails the whole
                                // call.
                                if (tmp[2] == "") paramvalue = 0;
                                else paramvalue = decimal.Parse(tmp[2]);
                                break;
                            case "STRING":
                                ptype = DbType.String;
                                break;
                            case "DATE":
                                ptype = DbType.DateTime;
                                // An empty DATE default becomes today's date at midnight; other
                                // text goes through DateTime.Parse.
                                if (tmp[2] == "" || paramvalue == null || string.IsNullOrEmpty(paramvalue.ToString())) paramvalue = DateTime.Today;
                                else paramvalue = DateTime.Parse(tmp[2]);
                                break;
                            // Unknown type names are treated like STRING, and their raw text is
                            // kept as the value.
                            default:
                                ptype = DbType.String;
                                break;
                        }

                        if (paramvalue == DBNull.Value) myData = CreateDataParameter(tmp[0], ptype, paramvalue);
                        else myData = CreateDataParameter(tmp[0], paramvalue);
                        
                        // Only "IN", compared case-insensitively, gives an input parameter. Every
                        // other direction text, such as "OUT" or "INOUT", gives an Output
                        // parameter.
                        if (tmp[3].ToUpper() == "IN") myData.Direction = ParameterDirection.Input;
                        else
                        {
                            myData.Direction = ParameterDirection.Output;
                            // Output parameters get a buffer size of 1000, which caps the length
                            // of returned values.
                            myData.Size = 1000;
                            // Only output parameters are collected, and they keep their
                            // declaration order from the string.
                            outparamlist.Add(myData);
                        }
                        cmd.Parameters.Add(myData);
                    }
                }


                //Command 的命令类型是 存储过程
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Transaction = this._transaction;
                cmd.ExecuteNonQuery();

                this._queriesCnt++;
            }
            catch (Exception ex)
            {
                mon.SendMsg_sql(ex.Message + "#" + proName, 5, starttime, DateTime.Now, new object[] { ParamStr});
                
                if (cmd != null)
                    throw new DatabaseException(ex.Message, cmd, DatabaseExceptionType.UNKNOW);
                else
                    throw new DatabaseException(ex.Message);

            }
            finally
            {
                CloseConnection();
                // The success message combines the procedure name and the raw parameter string.
                mon.SendMsg_sql(proName + ":" + ParamStr, 3, starttime, DateTime.Now);
            }

            // The caller reads each element's Value, in the same order the OUT entries appeared in
            // ParamStr.
            return (IDbDataParameter[]) outparamlist.ToArray(typeof(System.Data.IDbDataParameter));
        }



        /// <summary>
        /// 执行SQL命令，并返回DataTable对象
        /// </summary>
        /// <param name="sql">SQL命令</param>
        /// <returns>对象表</returns>
        public DataTable ExecuteTable(string sql)
            {
            // Forwards with no arguments and no paging. A null arg makes AnalyseSQL return the SQL
            // untouched, so it is not upper-cased.
            return ExecuteTable(-1, -1, sql, null);
            }
        /// <summary>
        /// 执行带参数SQL命令，并返回DataTable对象
        /// </summary>
        /// <param name="sql">SQL命令</param>
        /// <param name="arg">参数模型</param>
        /// <returns>对象表</returns>
        public DataTable ExecuteTable(string sql, object arg)
            {
            return ExecuteTable(-1, -1, sql, arg);
            }
        /// <summary>
        /// 执行带参数和分页的SQL命令，并返回DataTable对象
        /// </summary>
        /// <param name="pageSize">分页大小</param>
        /// <param name="pageIndex">分页位置</param>
        /// <param name="sql">SQL命令</param>
        /// <param name="arg">参数模型</param>
        /// <returns>对象表</returns>
        public DataTable ExecuteTable(int pageSize, int pageIndex, string sql, object arg)
            {
            // Forwards with no sort. Unlike ExecuteList, this chain never calls AppendCriteria.
            return ExecuteTable(pageSize, pageIndex, sql, arg, null);
            }

        /// <summary>
        /// 执行带参数、分页和排序的SQL命令，并返回DataTable对象
        /// </summary>
        /// <param name="pageSize">分页大小</param>
        /// <param name="pageIndex">分页位置</param>
        /// <param name="sql">SQL命令</param>
        /// <param name="arg">参数模型</param>
        /// <param name="sort">排序模型</param>
        /// <returns>对象表</returns>
        public DataTable ExecuteTable(int pageSize, int pageIndex, string sql, object arg, SortCondition sort)
        {
 
            DataTable d;
            IDbCommand cmd = null;
            DateTime starttime = DateTime.Now;
            string sqlD=string.Empty;
            try
            {
                OpenConnection();
     			// Paging and sorting are delegated to the subclass's AppendPagingSQL before
     			// binding.
     			sqlD = this.AppendPagingSQL(pageSize, pageIndex, sql, sort);
		        CommandBehavior behavior = System.Data.CommandBehavior.Default;
                cmd = this.BindToCommand(sqlD, arg, null);
                cmd.Transaction = this._transaction;
                IDataReader rd = cmd.ExecuteReader(behavior);
                // The DataTable copies the reader's column names and field types, and the reader
                // is closed during the conversion.
                d = this.ConvertDataReaderToDataTable(rd);

                this._queriesCnt++;
			}
			catch (Exception ex)
			{
                // Failures are reported with the caller's SQL and rethrown without the command
                // attached.
                mon.SendMsg_sql(ex.Message + "#" + sql, 5, starttime, DateTime.Now, new object[] { arg, sort });
                throw new DatabaseException(ex.Message);
			}
			finally
			{
				CloseConnection();
                mon.SendMsg_sql(sql, 1, starttime, DateTime.Now, new object[] { arg, sort, sort });
				
			}

			return d;
        }
        #endregion

		#region ORM

        /// <summary>
        /// 执行封装过的Crud操作
        /// </summary>    
        /// <param name="sqlType">执行类型</param>
        /// <param name="modelInfo">请求模型</param>
        /// <returns>结果模型</returns>
        public ExcuteReturn ExecuteObject(SQLType sqlType, object modelInfo)
        {
            // Runs the CRUD operation without paging or sorting.
            return ExecuteObject(sqlType,-1,-1, modelInfo, null);
        }


        /// <summary>
        /// 执行封装过的Crud操作
        /// </summary>   
        /// <param name="pageSize">分页大小</param>
        /// <param name="pageIndex">分页位置</param>
        /// <param name="sqlType">执行类型</param>
        /// <param name="modelInfo">请求模型</param>
        /// <returns>结果模型</returns>
        public ExcuteReturn ExecuteObject(SQLType sqlType,int pageSize, int pageIndex, object modelInfo)
        {
            // Forwards with a null sort.
            return ExecuteObject(sqlType,pageSize,pageIndex,modelInfo,null);
        }

        /// <summary>
        /// 执行封装过的Crud操作
        /// </summary>   
        /// <param name="pageSize">分页大小</param>
        /// <param name="pageIndex">分页位置</param>
        /// <param name="sqlType">执行类型</param>
        /// <param name="modelInfo">请求模型</param>
        /// <param name="sort">排序模型</param>
        /// <returns>结果模型</returns>
        public ExcuteReturn ExecuteObject(SQLType sqlType,int pageSize, int pageIndex, object modelInfo, SortCondition sort)
        {
            // SQLConstruct is created through reflection with the provider's parameter prefix as
            // its only constructor argument, so the generated SQL uses this provider's placeholder
            // syntax.
            Type sqlConstruct = typeof(SQLConstruct);
            object[] args = { this.PRE_PARAM};
            SQLConstruct construct = (SQLConstruct)Activator.CreateInstance(sqlConstruct, args);
            IList<ReflectParam> reArgs = null;
            // SQLConvert returns the SQL text and, through reArgs, the name, value and optional
            // attribute of each parameter it used.
            string strFormatSQL = construct.SQLConvert(sqlType, modelInfo, out reArgs);
            // Paging is applied here. ExecuteFormatSQL later calls AppendPagingSQL with -1 and -1,
            // and GetDataBaseExeSql, on the already-processed text a second time.
            string strTempSQL = this.AppendPagingSQL(pageSize, pageIndex, strFormatSQL, sort);

            strTempSQL = GetDataBaseExeSql(strTempSQL);

            var mps = new List<IDataParameter>();
            foreach (var p in reArgs)
            {
                // A parameter without an attribute gets its database type inferred from its value.
                // An IDbTypeAttribute supplies an explicit type enum instead.
                if (p.Attr == null)
                    mps.Add(CreateDataParameter(p.Name, p.Value));
                else
                    mps.Add(CreateDataParameter(p.Name, ((IDbTypeAttribute)p.Attr).Value, p.Value));
            }

            // The parameter list is handed over directly, so these parameter objects end up in the
            // command that ExecuteFormatSQL builds.
            return this.ExecuteFormatSQL(sqlType, strTempSQL, modelInfo, mps);            
        }

        /// <summary>
        /// 执行封装过的Crud操作
        /// </summary>   
        /// <param name="sqlType">执行类型</param>
        /// <param name="sql">SQL格式语句</param>
        /// <param name="modelInfo">模型</param>
        /// <param name="paramList">模型的参数列表</param>
        /// <returns>结果模型</returns>
        public ExcuteReturn ExecuteFormatSQL(SQLType sqlType, string sql, object modelInfo, List<IDataParameter> paramList)
        {
            DataTable resultDt = null;
            object[] resultList = null;
            int effectRows = 0;            
            IDbCommand cmd=null;
            DateTime starttime = DateTime.Now;
            
            try
            {
                OpenConnection();

                // Applying the hook with -1 and -1 leaves paging to whatever the subclass does for
                // that case before the database-specific conversion.
                string formatSQLStr = this.AppendPagingSQL(-1, -1, sql, null);
                formatSQLStr = GetDataBaseExeSql(formatSQLStr);
                CommandBehavior behavior = System.Data.CommandBehavior.Default;
                cmd = CreateCommand();
                cmd.CommandText = formatSQLStr;
                cmd.Connection = Connection;
                // The supplied parameters are added exactly as given, with no matching against the
                // placeholders in the SQL.
                foreach (var mp in paramList)
                    cmd.Parameters.Add(mp);
                cmd.Transaction = this._transaction;

                // SELECT and SELECT_TO_LIST read rows into a DataTable, COUNT reads its single
                // result into a DataTable, and every other SQLType runs as a non-query that
                // returns affected rows.
                switch (sqlType)
                {
                    case SQLType.SELECT:
                    case SQLType.SELECT_TO_LIST:

                        IDataReader selectRd = cmd.ExecuteReader(behavior);
                        resultDt = this.ConvertDataReaderToDataTable(selectRd);
                        // Monitor messages are sent inside each branch, not in finally, so a
                        // failed call sends only the error message.
                        mon.SendMsg_sql(sql, 1, starttime, DateTime.Now, new object[] { modelInfo, paramList });
                        if (sqlType == SQLType.SELECT_TO_LIST)
                            resultList = this.ConvertDataToList(resultDt, modelInfo.GetType());
                        break;

                        
                    case SQLType.COUNT:

                        IDataReader countRd = cmd.ExecuteReader(behavior);
                        resultDt = this.ConvertDataReaderToDataTable(countRd);
                        mon.SendMsg_sql(sql, 2, starttime, DateTime.Now, new object[] { modelInfo, paramList });
                        break;

                        
                    default:

                        effectRows = cmd.ExecuteNonQuery();
                        mon.SendMsg_sql(sql, 2, starttime, DateTime.Now, new object[] { modelInfo, paramList });
                        break;
                }

                // The counter changes only when the chosen branch has finished without an
                // exception.
                this._queriesCnt++;
            }
            catch (Exception ex)
            {
                mon.SendMsg_sql(ex.Message + "#" + sql, 5, starttime, DateTime.Now, new object[] { modelInfo, paramList });

                if (cmd != null)
                    throw new DatabaseException(ex.Message, cmd, DatabaseExceptionType.UNKNOW);
                else
                    throw new DatabaseException(ex.Message);
            }
            finally
            {
                CloseConnection();
            }

            // The result is assembled after the connection has closed; nothing in it refers to the
            // command or the reader.
            ExcuteReturn returnInfo = new ExcuteReturn();
            // The recorded SQL is the text that was passed in, upper-cased, not the reprocessed
            // text that actually ran.
            returnInfo.ExcuteSQLFormat = sql.ToUpper();
            // Stays 0 for the SELECT and COUNT branches, because only the non-query branch sets
            // it.
            returnInfo.EffectRowsCount = effectRows;
            returnInfo.ResultDt = resultDt ;
            returnInfo.ResultList = resultList;

            return returnInfo;
            
        }
		#endregion

		#region Dao
        /// <summary>
        /// 获取DAO的对象
        /// </summary>
        /// <returns>DAO对象</returns>
        public DAO GetDao()
            {
            // DAO is created through reflection with this provider as its only constructor
            // argument.
            object[] args = { this };
            DAO dao = (DAO)Activator.CreateInstance(typeof(DAO), args);
            return dao;
            }
		#endregion

		#region 为DaoMgr和本类服务的辅助函数
        /// <summary>
        /// 将DataTable数据转换成对象
        /// </summary>
        /// <typeparam name="T">转换的类型</typeparam>
        /// <param name="dt">datatable</param>
        /// <returns>T[]</returns>
        public T[] ConvertDataToList<T>(DataTable dt)
            {
            // Each row becomes a new T created by full type name, so T needs a public
            // parameterless constructor.
            List<T> objs = new List<T>();
            Type t = typeof(T);
            object o=null;
            foreach (DataRow dr in dt.Rows)
                {
                o = t.Assembly.CreateInstance(t.FullName);
                foreach (DataColumn dc in dt.Columns)
                    {
                    // Columns are matched to properties by exact, case-sensitive name. Columns
                    // without a matching property are skipped.
                    PropertyInfo pi = t.GetProperty(dc.ColumnName);
                    if (pi == null)
                        continue;
                    if (!dr.IsNull(dc))
                        {
                        // Only decimal and int properties are converted. Every other property
                        // receives the value's ToString() text, so such properties must accept a
                        // string.
                        if (pi.PropertyType == typeof(decimal))
                            pi.SetValue(o, Convert.ToDecimal(dr[dc.ColumnName]), null);
                        else if(pi.PropertyType == typeof(int))
                            pi.SetValue(o, Convert.ToInt32(dr[dc.ColumnName]), null);
                        else
                            pi.SetValue(o, dr[dc.ColumnName].ToString(), null);
                        }
                    else if (pi.PropertyType == TypeOfString)
                        pi.SetValue(o, string.Empty, null);
                    }
                objs.Add((T)o);
                }
            return objs.ToArray();
            }
        /// <summary>
        /// 将dt转换为指定类型的对象
        /// </summary>
        /// <param name="dt">datatable</param>
        /// <param name="type">返回数组指定的对象</param>
        /// <returns>object</returns>
        private object[] ConvertDataToList(DataTable dt, Type type)
            {
            // Follows the same mapping rules as the generic ConvertDataToList, but takes the
            // target type at runtime.
            ArrayList objs = new ArrayList();
            object o = null;
            foreach (DataRow dr in dt.Rows)
                {
                o = type.Assembly.CreateInstance(type.FullName);
                foreach (DataColumn dc in dt.Columns)
                    {
                    PropertyInfo pi = type.GetProperty(dc.ColumnName);
                    if (pi == null)
                        continue;
                    if (!dr.IsNull(dc))
                        {
                        if (pi.PropertyType == typeof(decimal))
                            pi.SetValue(o, Convert.ToDecimal(dr[dc.ColumnName]), null);
                        else if (pi.PropertyType == typeof(int))
                            pi.SetValue(o, Convert.ToInt32(dr[dc.ColumnName]), null);
                        else
                            pi.SetValue(o, dr[dc.ColumnName].ToString(), null);
                        }
                    else if (pi.PropertyType == TypeOfString)
                        pi.SetValue(o, string.Empty, null);
                    }
                objs.Add(o);
                }

            // ToArray(type) builds an array of the target element type. The cast to object[] only
            // works when that type is a reference type.
            return (object[])objs.ToArray(type);
            }
  		#endregion

        #region Lock
        /// <summary>
        /// 加锁
        /// </summary>
        /// <param name="modelInfo"></param>
        public virtual void Lock(object modelInfo) { }
        #endregion

        #region Timeout

        /// <summary>
        /// A fresh one-shot timer is created by each BeginTransaction that actually starts a
        /// transaction. Commit, abort and the timer callback dispose it.
        /// </summary>
        System.Threading.Timer _TimeOut;
        bool _timedOut; // 计时器只置超时标记，回滚在调用者线程提交时进行

        /// <summary>
        /// 执行超时秒数
        /// </summary>
        public int TimeOutSce
        {
            get
            {
                // The value 0 means "not loaded yet". The first read takes the
                // DataProviderTimeOutSce appSetting and caches it, so setting the property to 0
                // makes the next read consult configuration again.
                if (this._TimeOutSce == 0)
                {
                    int TimeOut;
                    string textTimeOut = ConfigurationManager.AppSettings["DataProviderTimeOutSce"];
                    // A value of "60" gives 60 seconds. A missing or non-numeric value such as
                    // "abc" falls back to 300. The value is in seconds: BatchInsert uses it as
                    // CommandTimeout, and BeginTransaction multiplies it by 1000 for the timer.
                    if (int.TryParse(textTimeOut, out TimeOut))
                    {
                        this._TimeOutSce = TimeOut;
                        return TimeOut;
                    }
                    else
                    {
                        this._TimeOutSce = 300;
                        return this._TimeOutSce;
                    }
                }
                else
                {
                    return this._TimeOutSce;
                }
            }
            set
            {
                this._TimeOutSce = value;
            }
        }

        #endregion 
        
        #region Transaction

        private int _TimeOutSce = 0;

        /// <summary>
        /// Defaults to true. When false, the begin, commit and abort methods skip all transaction
        /// work, but commit and abort still close and dispose the connection.
        /// </summary>
        private Boolean _HasTransaction = true;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="connectionString">连接字符串</param>
        public DataProviderBase(string connectionString)
        {
            // Only stores the string. No connection exists until a subclass's OpenConnection
            // creates one.
            _connectionString = connectionString;
        }
        #region 属性

        /// <summary>
        /// 获取数据连接字符串
        /// </summary>
        protected string ConnectionString
        {
            get { return _connectionString; }
        }

        /// <summary>
        /// 数据库连接
        /// </summary>
        protected IDbConnection Connection
        {
            get { return _connection; }
            // Subclasses assign the connection through this setter, and commit and abort reset it
            // to null.
            set { _connection = value; }
        }

        /// <summary>
        /// 获取一个值，一个值指示连接是否是事务操作
        /// </summary>
        public bool IsTransaction
        {
            // This reflects only the _transaction field, not the local transactions that the
            // BatchInsert overloads use.
            get { return _transaction != null; }
        }

        /// <summary>
        /// 获取数据库操作的次数
        /// </summary>
        public int QueriesCnt
        {
            get { return _queriesCnt; }
        }
        #endregion

        #region 函数
        /// <summary>
        /// 释放所有使用的资源
        /// </summary>
        public void Dispose()
        {
            // Dispose delegates entirely to CloseConnection and does not itself touch _transaction
            // or the timeout timer.
            CloseConnection();
        }

        /// <summary>
        /// 释放所有使用的资源
        /// </summary>
        public void DisposeObject()
        {
            Dispose();
        }

        /// <summary>
        /// 是否使用事物
        /// </summary>
        /// <param name="b"></param>
        public void HasTransaction(Boolean b)
        {
            // Passing false turns later transaction calls into no-ops, so commands then run with a
            // null transaction.
            _HasTransaction = b;
        }

        /// <summary>
        /// 开始数据库事务
        /// </summary>
        public void BeginTransaction()
        {
            // Uses the configured TimeOutSce as the transaction's time limit in seconds.
            this.BeginTransaction(TimeOutSce);
        }
        /// <summary>
        /// 启动指定事务超时时间的事务
        /// </summary>
        /// <param name="time">最大时间</param>
        public void BeginTransaction(int time)
        {
            DateTime starttime = DateTime.Now;
            // The start message is sent even when no transaction is started because one is already
            // active or transactions are switched off.
            mon.SendMsg_sql("开始事务", 4, starttime, starttime, new object[] { time });
            // A second begin while a transaction is active is ignored, so it neither nests nor
            // restarts the timer.
            if (_HasTransaction && !IsTransaction)
            {
                _timedOut = false;
                // The due time is time*1000 milliseconds and the period of -1 makes the timer fire
                // once. For example, 300 gives 300000 ms. time must stay below about 2147483 so
                // that the product fits in an int.
                _TimeOut = new System.Threading.Timer(new System.Threading.TimerCallback(timercall), null, time * 1000, -1);
                OpenConnection();
                // The transaction is started on the field that OpenConnection has just made
                // available.
                _transaction = _connection.BeginTransaction();
            }
        }

        /// <summary>
        /// 启动指定隔离级别的事务
        /// </summary>
        /// <param name="time">最大时间</param>
        /// <param name="iso">事务的隔离级别</param>
        public void BeginTransaction(int time, System.Data.IsolationLevel iso)
        {
            DateTime starttime = DateTime.Now;
            mon.SendMsg_sql("开始事务", 4, starttime, starttime, new object[] { time });
            if (_HasTransaction && !IsTransaction)
            {
                _timedOut = false;
                _TimeOut = new System.Threading.Timer(new System.Threading.TimerCallback(timercall), null, time * 1000, -1);
                OpenConnection();
                // Works like the other overload, but passes the requested isolation level through
                // to the connection.
                _transaction = _connection.BeginTransaction(iso);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. It only disposes its own timer and raises _timedOut, and
        /// it never touches the connection or the transaction.
        /// </summary>
        void timercall(object state)
        {
            try
            {
                if (this._TimeOut != null)
                    this._TimeOut.Dispose();
                this._timedOut = true;
            }
            catch (Exception ex)
            {
                // The only thing reported here is a failure while disposing the timer; the flag is
                // set before that point is reached only if Dispose succeeds.
                mon.SendMsg_sql("操作超时#" + ex.Message, 5, DateTime.Now, DateTime.Now);
            }
        }

        /// <summary>
        /// 当前事务的提交
        /// </summary>
        public void CommitTransaction()
        {
            DateTime starttime = DateTime.Now;
            mon.SendMsg_sql("事务提交", 4, starttime, starttime);
            if (_HasTransaction && this.IsTransaction)
            {
                // Disposing the timer before the flag is checked stops it from firing after the
                // check.
                if (this._TimeOut != null)
                    this._TimeOut.Dispose();
                if (this._timedOut)
                {
                    // After a timeout the work is rolled back even though every command succeeded,
                    // and the caller gets an exception instead of a commit.
                    this.AbortTransaction();
                    throw new Exception("操作超时");
                }
                if (_transaction != null)
                {
                    _transaction.Commit();
                    _transaction = null;
                }
            }
            // The connection is closed, disposed and cleared whether or not a transaction existed,
            // so the next operation has to open a new connection.
            if (this.Connection != null)
            {
                if (this.Connection.State != ConnectionState.Closed)
                {
                    this.Connection.Close();
                }
                this.Connection.Dispose();
                this.Connection = null;
            }
        }

        /// <summary>
        /// 当前事务的回滚
        /// </summary>
        public void AbortTransaction()
        {
            DateTime starttime = DateTime.Now;
            mon.SendMsg_sql("事务回滚", 4, starttime, starttime);
            if (_HasTransaction && this.IsTransaction)
            {
                // Disposing the timer stops a late timeout callback from raising the flag for a
                // transaction that has already ended.
                if (this._TimeOut != null)
                    this._TimeOut.Dispose();
                if (_transaction != null)
                {
                    _transaction.Rollback();
                    _transaction.Dispose();
                    _transaction = null;
                }
            }
            // As with commit, the connection is always released here, even when transactions are
            // switched off.
            if (this.Connection != null)
            {
                if (this.Connection.State != ConnectionState.Closed)
                {
                    this.Connection.Close();
                }
                this.Connection.Dispose();
                this.Connection = null;
            }
        }
        #endregion
        #endregion

        #region 待实现的方法

        /// <summary>
        /// 创建一个带模糊查询参数的SQL语句
        /// </summary>
        /// <param name="sql">原有语句</param>
        /// <param name="criteria">模糊查询标准</param>
        /// <returns>转为大写并追加无参条件后的SQL</returns>
        protected string AppendCriteria(string sql, ref ICriteria criteria)
            {

            // The whole SQL is upper-cased, including any literal text in it, before anything is
            // appended.
            string strTemp = sql.ToUpper();

            // Without criteria the caller gets only the upper-cased SQL.
            if (criteria == null) return strTemp;
            IDictionary cteTypes = criteria.ListType();
            IDictionary cteVales = criteria.List();
			foreach(DictionaryEntry o in cteTypes)
				{
                if (((CriteriaType)o.Value) == CriteriaType.NoParam)
                    {
                    // The NoParam text is appended without a separator and without upper-casing.
                    // For example, "select * from t where 1=1" plus " AND X>1" gives "SELECT *
                    // FROM T WHERE 1=1 AND X>1".
                    strTemp = strTemp + cteVales[o.Key].ToString();
                    cteVales.Remove(o.Key);
                    }
				}
            return strTemp;
            }
        
        #region sql和parameter的分析实现，子类必须实现

        /// <summary>
        /// 分析SQL语句中的扩展语法及模糊查询条件
        /// </summary>
        /// <param name="sql">命令的SQL语句</param>
        /// <param name="arg">与命令关联的对象</param>
        /// <param name="criteria">与命令关联的模型语法</param>
        protected virtual string AnalyseSQL(string sql, object arg, ICriteria criteria)
            {
            // With a null arg the SQL is returned as given: it is not upper-cased, no markers are
            // processed and the criteria are ignored.
            if (arg == null)
                {
                return sql;
                }




            // Matching runs on upper-cased text, so marker keywords and property names are read in
            // upper case. Because GetProperty is case-sensitive, the properties of arg need
            // upper-case names.
            string strTemp = sql.ToUpper();
            MatchCollection mcs = Regex.Matches(strTemp, REX_SQL_EX);

            //反射相关
            Type objT = arg.GetType();
            PropertyInfo objPI = null;

            string objP;

            //Criterias
            Hashtable cteVs = null;
            Hashtable cteTs = null;
            if (criteria != null)
                {
                cteVs = criteria.List();
                cteTs = criteria.ListType();
                }
            //sql的分析
            foreach (Match m in mcs)
                {
                //处理反射信息
                objP = m.Groups[2].Value;
                // Every marker name must be a public property of arg, otherwise a CodingException
                // is thrown.
                objPI = objT.GetProperty(objP);
                if (objPI == null)
                    {
                    throw new CodingException("找不到SQL定义中名为" + objP + "的输入参数", CodingExceptionType.NoPara);
                    }

                switch (m.Groups[1].Value)
                    {
                    case EX_COMM_NOT_NULL:

                        // An empty value removes the whole block, and any other value replaces the
                        // block with its body. For example, ID = 0 drops " AND ID = :ID", while ID
                        // = 5 keeps it.
                        if (this.IsNull(objPI, arg))
                            {
                            // Replace substitutes every identical copy of the block, so repeated
                            // blocks are removed or kept together.
                            strTemp = strTemp.Replace(m.Groups[0].Value, string.Empty);
                            }
                        else
                            {
                            strTemp = strTemp.Replace(m.Groups[0].Value, m.Groups[3].Value);
                            }
                        break;
                    // NOTNULL is the only keyword supported; any other keyword throws.
                    default:
                        throw new CodingException("未被支持的扩展语法:" + objP, CodingExceptionType.Unsupport);
                    }

                // Criteria are applied only to property names that appear in a marker block.
                if (criteria != null)
                    if (cteVs.Contains(objP))
                        {
                        CriteriaType cteT = ((CriteriaType)cteTs[objP]);
                        // For a Condition criterion, the text "NAME = <prefix>NAME" is replaced by
                        // the criterion's text. With prefix ":" this means "ID = :ID" becomes, for
                        // example, "ID IN (1,2)".
                        if (cteT == CriteriaType.Condition)
                            strTemp = strTemp.Replace(string.Format(CONDITON_STR, objP, this.PRE_PARAM), cteVs[objP].ToString());
                        else if (cteT == CriteriaType.Query)
                        {
                            // The property name is used as the regex pattern as it stands. Marker
                            // names only contain letters, digits and underscores, so it has no
                            // special characters.
                            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(" " + objP);
                            System.Text.RegularExpressions.Regex r2 = new System.Text.RegularExpressions.Regex("," + objP);
                            System.Text.RegularExpressions.Regex r3 = new System.Text.RegularExpressions.Regex(objP + " ");
                            // Occurrences preceded by a space or a comma are replaced by the
                            // criterion's text, and the comma form gets an extra comma after it.
                            strTemp = r.Replace(strTemp, " " + cteVs[objP].ToString());
                            strTemp = r2.Replace(strTemp, "," + cteVs[objP].ToString() + ",");
                            strTemp = r3.Replace(strTemp, objP + " ");
                        }
                        }

                }
            // Removes a trailing comma before a closing parenthesis, so "VALUES (:A, :B, )"
            // becomes "VALUES (:A, :B)" when a NOTNULL block dropped the last item.
            Regex insertRegEx = new Regex(REX_SQL_INSERT);
            strTemp = insertRegEx.Replace(strTemp, ")");
            return strTemp.ToString();
            }
        /// <summary>
        /// 属性是否是空
        /// </summary>
        /// <param name="p">反射属性信息</param>
        /// <param name="arg">类的实例</param>
        /// <returns>布尔</returns>
        protected bool IsNull(PropertyInfo p, object arg)
            {
            // Treated as empty: a null reference, DateTime.MinValue, and zero for decimal, int,
            // short or long. Every other value, including an empty string or a double 0, counts as
            // present.
            object o = p.GetValue(arg, null);
            if (p.GetValue(arg, null) == null)
                return true;

            // The runtime type of the boxed value is checked, so a nullable int property holding 0
            // also counts as empty.
            Type t = (o).GetType();
            if (t.Equals(TypeOfDateTime) && DateTime.MinValue.Equals((DateTime)o))
                {
                return true;
                }
            else if (t.Equals(TypeOfString) && (string)o == null)
                {
                return true;
                }
            else if (t.Equals(TypeOfDecimal) && (decimal)o == 0)
                {
                return true;
                }
            else if (t.Equals(TypeOfInt) && (int)o == 0)
                {
                return true;
                }
            else if (t.Equals(TypeOfShort) && (Int16)o == 0)
                {
                return true;
                }
            else if (t.Equals(TypeOfLong) && (long)o == 0)
                {
                return true;
                }
            else
                return false;
            }

        /// <summary>
        /// 绑定参数到SQL
        /// </summary>
        /// <param name="sql">执行sql命令</param>
        /// <param name="arg">参数数据类</param>
        /// <returns>参数实例</returns>
        protected IDbDataParameter[] BindParametersToSQL(string sql, object arg)
        {
            // A null arg gives no parameters, and any placeholders in the SQL stay unbound.
            if (arg == null)
            {
                return new IDbDataParameter[] { };
            }

            ArrayList parameterList = new ArrayList();
            Type t = arg.GetType();

            // REX_SQL_PARAM comes from the subclass, and its first group must capture the bare
            // parameter name.
            MatchCollection mcs = Regex.Matches(sql, REX_SQL_PARAM);

            // Names equal to MM, MI or SS, compared case-insensitively, never become parameters,
            // so a property with one of these names cannot be bound.
            List<string> params2Ignore = new List<string>() { "MM", "MI", "SS" };
            PropertyInfo objPI = null;
            IDbDataParameter parameter;
            string objP;
            object target;
            foreach (Match m in mcs)
            {
                objP = m.Groups[1].Value;
                if (params2Ignore.Contains(objP.ToUpper()))
                    continue;

                // A simple-type arg such as 5 binds itself to the single placeholder. For example,
                // "WHERE ID = :ID" gives ID=5. The match count includes skipped MM, MI and SS
                // tokens, so any second match throws.
                if (IsSimpleType(t))
                {
                    if (mcs.Count != 1)
                    {
                        throw new ArgumentException("Sql中对应的字段和传入的参数个数不相符！");
                    }

                    target = arg;
                    parameter = CreateDataParameter(objP, target);
                    parameterList.Add(parameter);
                    break;
                }

                // Otherwise each placeholder needs a public property with the same case-sensitive
                // name. A placeholder that appears twice produces two parameters with the same
                // name.
                objPI = t.GetProperty(objP);
                if (objPI == null)
                {
                    throw new ArgumentException(objP + "未绑定值");
                }

                target = objPI.GetValue(arg, null);
                // An IDbTypeAttribute on the property fixes the database type. Without one, the
                // subclass infers the type from the value.
                object[] objs = objPI.GetCustomAttributes(typeof(IDbTypeAttribute), false);
                if (objs.Length == 0)
                {
                    parameter = CreateDataParameter(objP, target);
                }
                else
                {
                    IDbTypeAttribute da = (IDbTypeAttribute)objs[0];
                    parameter = CreateDataParameter(objP, da.Value, target);
                }
                parameterList.Add(parameter);
            }

            return (IDbDataParameter[])parameterList.ToArray(typeof(IDbDataParameter));
        }

        #endregion

        /// <summary>
        /// 绑定参数到存储过程
        /// </summary>
        /// <param name="arg">类的实例</param>
        /// <param name="resultList">result集合</param>
        /// <returns>参数数组</returns>
        private IDbDataParameter[] BindProcedureParameters(object arg, ref ArrayList resultList)
            {
            // A null arg gives a procedure call with no parameters and no outputs.
            if (arg == null)
                {
                return new IDbDataParameter[]{ };
                }
            ArrayList parameterList = new ArrayList();
            Type t = arg.GetType();

            // 利用反射获取类型t 的所有属性 
            PropertyInfo[] objPIs = t.GetProperties(BindingFlags.Public | BindingFlags.Instance);

            ArrayList pl1 = new ArrayList();
            IDbDataParameter[] pl2 = new IDbDataParameter[objPIs.Length];

            IDbDataParameter parameter;
            string objP;
            object target;
            foreach (PropertyInfo p in objPIs)
                {
                object[] objs = p.GetCustomAttributes(typeof(IDbTypeAttribute), false);
                object[] objs2 = p.GetCustomAttributes(typeof(ParameterDirectionAttribute), false);
                //参数的名字
                objP = p.Name;
                //参数的值
                target = p.GetValue(arg, null);
                //处理output参数
                if (objs2.Length == 0)
                    {
                    // A property without a ParameterDirectionAttribute stops the whole binding
                    // with an ArgumentException.
                    throw new ArgumentException(p.Name+"未设置ParameterDirectionAttribute属性");
                    }

                if (objs.Length == 0)
                    {
                    parameter = CreateDataParameter(objP, target);
                    }
                else
                    {
                    IDbTypeAttribute da = (IDbTypeAttribute)objs[0];
                    parameter = CreateDataParameter(objP, da.Value, target);
                    }

                ParameterDirectionAttribute directionAtt = (ParameterDirectionAttribute)objs2[0];
                // The attribute's value is cast straight to ParameterDirection, so it must hold
                // one of that enum's values.
                parameter.Direction = (ParameterDirection)directionAtt.Value;
                // Only plain Output parameters get the 1000 buffer and go into resultList.
                // InputOutput or ReturnValue parameters are bound, but their values are not copied
                // back.
                if (parameter.Direction == ParameterDirection.Output)
                    {
                    parameter.Size = 1000;
                    resultList.Add(parameter);
                    }

                pl1.Add(parameter);
                }

            return (IDbDataParameter[])pl1.ToArray(typeof(IDbDataParameter));
            }

        #region 创造命令相关守护函数
        /// <summary>
        /// 创造命令
        /// </summary>
        /// <param name="sql">执行SQL语句</param>
        /// <param name="arg">执行SQL语句所需参数的类</param>
        /// <param name="criteria">模糊查询的类</param>
        /// <returns>创造出的命令</returns>
        protected virtual IDbCommand BindToCommand(string sql, object arg, ICriteria criteria)
            {
            // The SQL is analysed first so that blocks removed by NOTNULL do not leave
            // placeholders behind. BindParametersToSQL then binds only the placeholders that
            // remain.
            string tempSql = this.AnalyseSQL(sql, arg, criteria);
            IDbDataParameter[] dataParameters = this.BindParametersToSQL(tempSql, arg);
            IDbCommand cmd = this.CreateCommand();
            // The database-specific conversion runs after the parameters have been found, so the
            // parameter names come from the unconverted text.
            cmd.CommandText = GetDataBaseExeSql(tempSql);
            cmd.Connection = this.Connection;
            foreach (IDbDataParameter p in dataParameters)
                cmd.Parameters.Add(p);
            return cmd;
            }

        /// <summary>
        /// 获取可执行的SQL语句
        /// </summary>
        /// <param name="sql">原始SQL语句</param>
        /// <returns>可执行的SQL语句</returns>
        protected virtual string GetDataBaseExeSql(string sql)
        {
            // The default conversion returns the SQL unchanged; subclasses can override it.
            return sql;
        }

        /// <summary>
        /// 创造存储过程命令
        /// </summary>
        /// <param name="proName">存储过程名称</param>
        /// <param name="arg">执行SQL语句所需参数的类</param>
        /// <param name="resultList">返回的结果集</param>
        /// <returns>创造出的命令</returns>
        private IDbCommand BindToProcedureCommand(string proName, object arg, ref ArrayList resultList)
            {
            // resultList is filled as a side effect. The callers set CommandType to
            // StoredProcedure afterwards.
            IDbDataParameter[] dataParameters = this.BindProcedureParameters(arg, ref resultList);
            IDbCommand cmd = this.CreateCommand();
            cmd.CommandText = proName;
            cmd.Connection = this.Connection;
            foreach (IDbDataParameter p in dataParameters)
                cmd.Parameters.Add(p);
            return cmd;
            }
        /// <summary>
        /// 根据排序规则初始化一个SQL命令
        /// </summary>
        /// <param name="sql">表达式</param>
        /// <param name="sort">排序模型</param>
        /// <returns>SQL语句</returns>
        protected string AppendSortSQL(string sql, SortCondition sort)
            {
            // A missing sort or an empty field list leaves the SQL untouched.
            if (sort == null || sort.Fields == null || sort.Fields.Length == 0)
                {
                return sql;
                }
            string sortCriteria = string.Empty;
            foreach (string s in sort.Fields)
                {
                if (!string.IsNullOrEmpty(sortCriteria))
                    sortCriteria += ",";
                sortCriteria += s;
                }
            sortCriteria = sortCriteria.ToUpper();
            string direction = (sort == null || sort.IsAsc) ? "ASC" : "DESC";
            // With fields ["a","b"] and IsAsc false, this gives "SELECT * FROM ( sql ) ORDER BY
            // A,B DESC". In SQL the direction applies only to the last field, so A uses the
            // default ascending order.
            return string.Format("SELECT * FROM ( {0} ) ORDER BY {1} {2}",
                                        sql, sortCriteria, direction);
            }
        /// <summary>
        /// 将DataReader转换成对象组
        /// </summary>
        /// <param name="ret">返回的对象类型</param>
        /// <param name="reader">DataReader</param>
        /// <returns>转换成的对象组</returns>
        private object[] ConvertDataReaderToObjects(Type ret, IDataReader reader)
        {
            ArrayList objs = new ArrayList();
            object o;
            PropertyInfo pi;
            // Property names are worked out once per result set, not once per row.
            int count = reader.FieldCount;
            string[] propertyNameForFileds = new string[count];

            for (int i = 0; i < count; i++)
            {
                propertyNameForFileds[i] = this.ConvertFieldNameToPropertyName(reader.GetName(i));
            }
            while (reader.Read())
            {
                //当ret为string，int………………类型时需处理Fileds属性为0的情况
                if (IsSimpleType(ret))
                {
                    // For simple types only the first column is converted with Convert.ChangeType.
                    // A result with no columns yields no elements, because continue skips every
                    // row.
                    if (count > 0)
                    {
                        o = Convert.ChangeType(reader.GetValue(0), ret);
                        objs.Add(o);
                    }
                    continue;
                }

                o = ret.Assembly.CreateInstance(ret.FullName);
                for (int i = 0; i < count; i++)
                {
                    // The property lookup is case-sensitive, so column names must match the
                    // property names exactly.
                    pi = ret.GetProperty(propertyNameForFileds[i]);
                    if (pi == null)
                        continue;
                    if (!reader.IsDBNull(i))
                    {
                        //Decimal,int,string类型外的类型按属性类型转换
                        if (pi.PropertyType == typeof(Decimal))
                        {
                            pi.SetValue(o, Convert.ToDecimal(reader.GetValue(i)), null);
                        }
                        else if (pi.PropertyType == typeof(Int32))
                        {
                            pi.SetValue(o, Convert.ToInt32(reader.GetValue(i)), null);
                        }
                        else if (pi.PropertyType == TypeOfString)
                        {
                            pi.SetValue(o, reader.GetValue(i).ToString(), null);
                        }
                        else
                        {
                            // Nullable properties are converted to their underlying type. For
                            // example, a DateTime? property receives Convert.ChangeType(value,
                            // typeof(DateTime)).
                            pi.SetValue(o, Convert.ChangeType(reader.GetValue(i), Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType), null);
                        }
                    }
                    else if (pi.PropertyType == TypeOfString)
                    {
                        // A null database value gives a string property string.Empty; properties
                        // of any other type keep their default.
                        pi.SetValue(o, string.Empty, null);
                    }
                }
                objs.Add(o);

            }

            reader.Close();

            // Simple types come back as a plain object[] of boxed values. Other types are built as
            // an array of ret, which must be a reference type for the cast to succeed.
            if (IsSimpleType(ret))
            {
                return objs.ToArray();
            }
            else
            {
                return (object[])objs.ToArray(ret);
            }
        }

        /// <summary>
        /// 执行完存储过程后，讲返回结果集转换为传入类型
        /// </summary>
        /// <param name="ret">转换的类型</param>
        /// <param name="resultList">返回值集合</param>
        /// <returns>转换成功的对象</returns>
        private object ConvertResultToProcedureObject(Type ret, ArrayList resultList)
            {
            // A new instance is created by full type name, so ret needs a public parameterless
            // constructor.
            object o = ret.Assembly.CreateInstance(ret.FullName);
            IDbDataParameter dp;
            PropertyInfo pi;
            for (int i = 0; i < resultList.Count; i++)
                {
                dp = (IDbDataParameter)resultList[i];
                // An output parameter is copied only when ret has a property with exactly the
                // parameter's name.
                pi = ret.GetProperty(dp.ParameterName);
                if (pi == null)
                    continue;
                // Values are stored as strings, so the matching properties must be strings. A
                // DBNull output becomes an empty string through ToString().
                pi.SetValue(o, dp.Value.ToString(), null);
                }
            return o;
            }

        /// <summary>
        /// 将DataReader转换为DataTable对象
        /// </summary>
        /// <param name="reader">DataReader对象</param>
        /// <returns>转换后的DataTable对象</returns>
        private DataTable ConvertDataReaderToDataTable(IDataReader reader)
            {
                DataTable objDs= new DataTable();
                try
                    {

                    int count = reader.FieldCount;
                    for (int i = 0; i < count; i++)
                        {
                        // Column names and types come straight from the reader, so a result with
                        // duplicate column names fails when the table is built.
                        objDs.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                        }

                    while (reader.Read())
                        {
                        DataRow objDr = objDs.NewRow();
                        for (int i = 0; i < count; i++)
                            {
                            // DBNull values are copied unchanged into the row.
                            objDr[i] = reader.GetValue(i);
                            }
                        objDs.Rows.Add(objDr);
                            
                        }
                    reader.Close();

                }
                catch (Exception ex)
                {
                    // Any failure is wrapped in a DatabaseException that keeps only the original
                    // message.
                    throw new DatabaseException(ex.Message);
                }

                return objDs;
            }

        /// <summary>
        /// 转换字段名为属性名
        /// </summary>
        /// <param name="fieldName">字段名</param>
        /// <returns>属性名</returns>
        private string ConvertFieldNameToPropertyName(string fieldName)
            {
            // The field name is returned unchanged, so columns map to properties by their exact
            // names.
            string s = string.Empty;
            s = fieldName; 
            return s;
            }

        /// <summary>
        /// 检查类型是否是简单类型如String，int等
        /// </summary>
        /// <param name="t">类型</param>
        /// <returns>便尔</returns>
        private Boolean IsSimpleType(Type t)
            {
            // Only string, decimal and the listed primitive types count as simple. DateTime, Guid
            // and nullable types are treated as complex and mapped through their properties.
            return typeof(string) == t ||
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
                typeof(ulong) == t;
            }
        #endregion
        #endregion

        #region 实现IDataProvider待实现方法
        
        /// <summary>
        /// 创建一个IDataParameter且赋空值
        /// </summary>
        /// <param name="name">参数的名字</param>
        /// <param name="dbType">参数的SQL数据类型（用Enum类型模糊定义，不同平台可以自定义）</param>
        /// <param name="value">参数的值</param>
        /// <returns>创造的参数</returns>
        protected abstract IDbDataParameter CreateDataParameter(string name, System.Enum dbType, object value);

        /// <summary>
        /// 创建一个IDataParameter,根据接受参数的类型决定其SQL数据类型
        /// </summary>
        /// <param name="name">参数的名字</param>
        /// <param name="value">参数的值</param>
        /// <returns>创造的参数</returns>
        protected abstract IDbDataParameter CreateDataParameter(string name, object value);

        /// <summary>
        /// 创建一个IDbCommand
        /// </summary>
        /// <returns></returns>
        protected abstract IDbCommand CreateCommand();

        /// <summary>
        /// 打开当前数据库连接
        /// </summary>
        protected abstract void OpenConnection();

        /// <summary>
        /// 关闭当前数据库连接
        /// </summary>
        protected abstract void CloseConnection();

        /// <summary>
        /// 追加分页语句
        /// </summary>
        /// <param name="pageSize">分页大小</param>
        /// <param name="pageIndex">分页位置</param>
        /// <param name="sql">SQL语句</param>
        /// <param name="sort">排序字段</param>
        /// <returns>SQL分页语句</returns>
        protected abstract string AppendPagingSQL(int pageSize, int pageIndex, string sql, SortCondition sort);

        #endregion
    }

 
}
