/*
 * Runs SQL text, stored procedures and batch inserts through ADO.NET interfaces, and turns the
 * results into entity arrays, DataTables or output-parameter objects. A typical query takes this
 * path: open the connection, let AppendCriteria and the subclass's AppendPagingSQL wrap the SQL,
 * then call BindToCommand. That runs AnalyseSQL to drop or keep optional fragments and
 * BindParametersToSQL to read parameter values from the argument's properties. The command then
 * runs and a converter maps the reader. Every public execute method closes the connection
 * afterwards, reports timing to mon and counts successes in _queriesCnt. All commands share
 * _connection and _transaction, which BeginTransaction sets up and CommitTransaction or
 * AbortTransaction tear down. A one-shot timer only raises a flag, and CommitTransaction turns
 * that flag into a rollback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Collections;
using System.Configuration;
using System.Threading;
using EnterpriseDB.EDBClient;
using EDBTypes;

namespace DataProvider
{
    /// <summary>
    /// Subclasses supply the parameter prefix and pattern, command and parameter creation, opening
    /// and closing of the connection, and paging; everything else here is shared. BatchInsert works
    /// directly with EDBConnection, so the subclass's connection must be one.
    /// </summary>
    public abstract class PolarDBOracleProviderBase : IDataProvider, IDisposable
    {
        #region 常量

        /// <summary>
        /// 扩展sql执行前后部分正规表达式
        /// </summary>
        protected const string REX_SQL_EX = @"\/\*\{([a-zA-Z]+) ([a-zA-Z_0-9]+)\}([^\/\*]+)\*\/";
        /// <summary>
        /// 非空字段扩展
        /// </summary>
        protected const string EX_COMM_NOT_NULL = @"NOTNULL";
        /// <summary>
        /// 参数数据
        /// </summary>
        protected abstract string REX_SQL_PARAM { get; }
        /// <summary>
        /// 条件占位符
        /// </summary>
        protected const string CONDITON_STR = "{0} = {1}{0}";
        /// <summary>
        /// 参数前缀
        /// </summary>
        protected abstract string PRE_PARAM { get; }
        /// <summary>
        /// 插入时多余逗号匹配正则表达式
        /// </summary>
        protected const string REX_SQL_INSERT = @",\s*\)";
        #endregion

        private static readonly Type[] CONSTRUCTOR_ARGS_TYPE = new Type[] { typeof(string) };
        /// <summary>
        /// Exact runtime types that IsNull compares against when it decides whether a property
        /// counts as empty.
        /// </summary>
        private static readonly Type TypeOfDateTime = typeof(DateTime);
        private static readonly Type TypeOfString = typeof(string);
        private static readonly Type TypeOfDecimal = typeof(decimal);
        private static readonly Type TypeOfInt = typeof(int);
        private static readonly Type TypeOfShort = typeof(short);
        private static readonly Type TypeOfLong = typeof(long);

        /// <summary>
        /// Set only by the constructor; derived classes read it through ConnectionString to build
        /// the connection.
        /// </summary>
        private string _connectionString;
        /// <summary>
        /// Shared by every command built here; CommitTransaction and AbortTransaction dispose it
        /// and set it to null, so the next OpenConnection has to supply a new one.
        /// </summary>
        private IDbConnection _connection;
        /// <summary>
        /// Non-null only between a started BeginTransaction and the matching commit or rollback;
        /// each execute method copies it onto its command so the statement joins the open
        /// transaction.
        /// </summary>
        private IDbTransaction _transaction;

        protected string ConnectionString
        {
            get { return _connectionString; }
        }

        protected IDbConnection Connection
        {
            get { return _connection; }
            set { _connection = value; }
        }

        /// <summary>
        /// 是否是事务
        /// </summary>
        /// <returns>true/if</returns>
        public bool IsTransaction
        {
            get { return _transaction != null; }
        }

        /// <summary>
        /// DataTable列名是否转换为大写
        /// </summary>
        private bool IsConvertDataTableColumnNameToUpper
        {
            get
            {
                // Read from app settings on every access; a missing or empty value counts as
                // false, and the test ignores case, so "true" and "True" both turn the conversion
                // on.
                string isUpper = ConfigurationManager.AppSettings["PostgreSQL-PolarDB:IsConvertDataTableColumnNameToUpper"];
                if (string.IsNullOrEmpty(isUpper))
                {
                    isUpper = "";
                }
                return isUpper.ToUpper() == "TRUE";
            }
        }

        /// <summary>
        /// Raised by one after each successful ExecuteNonQuery, ExecuteList, ExecuteProcedure,
        /// ExecuteTable and ExecuteFormatSQL call; the BatchInsert methods do not change it.
        /// </summary>
        private int _queriesCnt = 0;
        /// <summary>
        /// 执行次数
        /// </summary>
        public int QueriesCnt
        {
            get { return _queriesCnt; }
        }

        /// <summary>
        /// Receives a message for each execution; the int argument codes the kind of event as used
        /// in this class: 1 for queries, 2 for non-queries and counts, 3 for procedures, 4 for
        /// transaction events and 5 for errors.
        /// </summary>
        protected DataProviderMonitor mon = new DataProviderMonitor();


        /// <summary>
        /// Only stores the string; no connection is opened until an execute method or
        /// BeginTransaction calls OpenConnection.
        /// </summary>
        public PolarDBOracleProviderBase(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Only closes the connection through the subclass; an open transaction is not committed or
        /// rolled back here.
        /// </summary>
        public void Dispose()
        {
            CloseConnection();
        }

        /// <summary>
        /// 搜索构造
        /// </summary>
        /// <param name="sql">原始sql</param>
        /// <param name="criteria">条件构造</param>
        /// <returns>整合条件构造后的sql语句</returns>
        protected string AppendCriteria(string sql, ref ICriteria criteria)
        {
            // The whole statement is upper-cased before anything is appended, so string literals
            // in the SQL are upper-cased as well.
            string str = sql.ToUpper();
            // With no criteria the result is just the upper-cased SQL.
            if (criteria == null) return str;

            Hashtable key2type = criteria.ListType();//获取类型table
            Hashtable key2value = criteria.List();//获取值table
            // Each NoParam entry is appended as raw text and then removed from the value table
            // that List() returned; several such entries follow Hashtable order, which is not the
            // order in which they were added.
            foreach (DictionaryEntry item in key2type)
            {
                if ((CriteriaType)item.Value == CriteriaType.NoParam)
                {
                    str += key2value[item.Key].ToString();
                    key2value.Remove(item.Key);//用完就删除该项
                }
            }
            return str;
        }

        /// <summary>
        /// 分析SQL
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="arg">输入参数</param>
        /// <param name="criteria">条件构造</param>
        /// <returns>处理扩展sql后的语句</returns>
        protected virtual string AnalyseSQL(string sql, object arg, ICriteria criteria)
        {
            // A null argument returns the SQL untouched and not upper-cased, because without an
            // argument no marker property could be checked.
            if (arg == null) { return sql; }//无扩展查询也无替换参数

            //去除扩展部分
            string selectSQL = sql.ToUpper();


            ///---处理SQL定义中是否含有需要根据属性而舍弃的部分---Start---
            MatchCollection mc = Regex.Matches(selectSQL, REX_SQL_EX);
            Type type = arg.GetType();
            string pName = null;
            PropertyInfo pInfo = null;

            Hashtable key2value = null;
            Hashtable key2type = null;
            // The criteria tables are fetched once here and then consulted only for names that
            // appear in markers.
            if (criteria != null)
            {
                key2value = criteria.List();
                key2type = criteria.ListType();
            }
            foreach (Match item in mc)
            {
                pName = item.Groups[2].Value;   //参数名称
                // Every marker must name a public instance property of the argument; otherwise a
                // CodingException stops the whole statement.
                pInfo = type.GetProperty(pName, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
                if (pInfo == null)
                {
                    throw new Exceptions.CodingException("找不到SQL定义中名为" + pName + "的输入参数"
                        , Exceptions.CodingExceptionType.SQLParamNotExists);
                }
                //处理
                bool removed = false;
                // NOTNULL is the only marker command accepted; any other command name throws.
                switch (item.Groups[1].Value)
                {
                    case EX_COMM_NOT_NULL:   //当不为空时使用的条件
                        // IsNull also treats 0 and DateTime.MinValue as empty, so a fragment
                        // guarded by an int property holding 0 is removed just as for null.
                        if (IsNull(pInfo, arg))
                        {
                            // String.Replace removes every identical copy of this marker text, not
                            // just the matched one.
                            selectSQL = selectSQL.Replace(item.Groups[0].Value, string.Empty);
                            removed = true;
                        }
                        break;
                    default:
                        throw new Exceptions.CodingException("未被支持的扩展语法:" + pName
                            , Exceptions.CodingExceptionType.SupportedExSql);
                }

                if (!removed)
                {
                    // Keeping a fragment means replacing the whole marker with its inner text, so
                    // the comment delimiters never reach the database.
                    selectSQL = selectSQL.Replace(item.Groups[0].Value, item.Groups[3].Value);//保留部分
                }

                if (criteria != null)
                {
                    // The key comes from the upper-cased SQL and Hashtable keys compare
                    // case-sensitively, so criteria keys must be upper case to be found.
                    if (key2value.Contains(pName))
                    {
                        CriteriaType cType = (CriteriaType)key2type[pName];
                        // For a prefix of ':' and name AGE, CONDITON_STR gives "AGE = :AGE", and
                        // that text is replaced by the criteria value in full.
                        if (cType == CriteriaType.Condition) selectSQL = selectSQL.Replace(string.Format(CONDITON_STR, pName, PRE_PARAM), key2value[pName].ToString());
                        else if (cType == CriteriaType.Query)
                        {
                            // The patterns are built from the bare name, so r1 turns " AGE" into "
                            // value" and r2 turns ",AGE" into ",value,", applied to every match in
                            // the statement.
                            Regex r1 = new Regex(" " + pName);
                            Regex r2 = new Regex("," + pName);
                            Regex r3 = new Regex(pName + " ");
                            selectSQL = r1.Replace(selectSQL, " " + key2value[pName].ToString());
                            selectSQL = r2.Replace(selectSQL, "," + key2value[pName].ToString() + ",");
                            selectSQL = r3.Replace(selectSQL, pName + " ");
                        }
                    }
                }


            }
            //---处理SQL定义中是否含有需要根据属性而舍弃的部分---End---
            Regex r = new Regex(REX_SQL_INSERT);

            // Dropping the last optional column leaves a trailing comma. For example "INSERT INTO
            // T (A, B, ) VALUES (:A, :B, )" becomes "INSERT INTO T (A, B) VALUES (:A, :B)". The
            // pattern applies to every ", )" in the statement.
            selectSQL = r.Replace(selectSQL, ")");//消除多余逗号

            return selectSQL.ToString();
        }

        /// <summary>
        /// 属性是否为null
        /// </summary>
        /// <param name="p">属性</param>
        /// <param name="arg">对象</param>
        /// <returns>true/if</returns>
        protected bool IsNull(PropertyInfo p, object arg)
        {
            object val = p.GetValue(arg, null);
            if (p.GetValue(arg, null) == null)
            {
                return true;
            }
            // The check uses the boxed runtime type, so a nullable int holding 0 boxes as int and
            // also counts as empty.
            Type t = val.GetType();
            //DateTime型值为0001/1/1 0:00:00时为空值
            if (t.Equals(TypeOfDateTime) && DateTime.MinValue.Equals((DateTime)val)) return true;
            else if (t.Equals(TypeOfString) && (string)val == null) return true;
            else if (t.Equals(TypeOfDecimal) && (decimal)val == 0) return true;
            else if (t.Equals(TypeOfInt) && (int)val == 0) return true;
            else if (t.Equals(TypeOfShort) && (short)val == 0) return true;
            else if (t.Equals(TypeOfLong) && (long)val == 0) return true;
            // Other types, such as bool false or double 0, are never treated as empty.
            return false;
        }

        /// <summary>
        /// 为SQL绑定入参
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="arg">对象</param>
        /// <returns>参数体</returns>
        protected IDbDataParameter[] BindParametersToSQL(string sql, object arg)
        {
            // With no argument, no parameters are bound, so the SQL must contain no placeholders.
            if (arg == null)
            {
                return new IDbDataParameter[0];
            }
            ArrayList resultList = new ArrayList();

            Type type = arg.GetType();
            // REX_SQL_PARAM comes from the subclass and must capture the parameter name in group
            // 1.
            MatchCollection mc = Regex.Matches(sql, REX_SQL_PARAM);

            //对应mysql语句中取系统时间字段
            List<string> sqlfixparams = new List<string>() { "MM", "MI", "SS" };

            PropertyInfo pInfo = null;
            IDbDataParameter th;
            string pName;
            object pValue;

            foreach (Match item in mc)
            {
                pName = item.Groups[1].Value;
                // Tokens named MM, MI or SS, in any case, are skipped so they are never bound as
                // parameters.
                if (sqlfixparams.Contains(pName.ToUpper())) continue;
                // A simple-typed argument, such as an int or a string, is bound as the value of
                // the only placeholder. mc.Count also counts skipped MM, MI and SS tokens, so any
                // second match makes this throw.
                if (IsSimpleType(type))
                {

                    if (mc.Count == 1)
                    {
                        pValue = arg;
                        th = CreateDataParameter(pName, pValue);
                        resultList.Add(th);
                        return (IDbDataParameter[])resultList.ToArray(typeof(IDbDataParameter));
                    }
                    else
                    {
                        throw new ArgumentException("Sql中对应的字段和传入的参数个数不相符！");
                    }

                }

                // Each match produces its own parameter, so a name used twice in the SQL is bound
                // twice.
                pInfo = type.GetProperty(pName, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
                if (pInfo == null)
                {
                    //找不到该属性值
                    throw new ArgumentException(pName + "未绑定值");
                }
                pValue = pInfo.GetValue(arg, null);
                // The first IDbTypeAttribute fixes the database type; without one the subclass
                // works out the type from the value.
                object[] attrs = pInfo.GetCustomAttributes(typeof(IDbTypeAttribute), false);
                if (attrs.Length == 0)
                {
                    th = CreateDataParameter(pName, pValue);
                }
                else
                {
                    IDbTypeAttribute att = (IDbTypeAttribute)attrs[0];
                    th = CreateDataParameter(pName, att.Value, pValue);
                }

                resultList.Add(th);
            }

            return (IDbDataParameter[])resultList.ToArray(typeof(IDbDataParameter));
        }

        /// <summary>
        /// 为存储过程绑定参数
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private IDbDataParameter[] BindProcedureParameters(object arg, ref ArrayList resultList)
        {
            // Every public instance property becomes a parameter and must carry
            // ParameterDirectionAttribute, or the call throws before anything runs.
            if (arg == null)
            {
                return new IDbDataParameter[0];
            }

            Type type = arg.GetType();
            PropertyInfo[] pInfo = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            ArrayList pList = new ArrayList();
            IDbDataParameter[] ret = new IDbDataParameter[pInfo.Length];
            IDbDataParameter th;
            string pName;
            object pValue;
            foreach (PropertyInfo pi in pInfo)
            {
                object[] attr_dbtype = pi.GetCustomAttributes(typeof(IDbTypeAttribute), false);
                object[] attr_direction = pi.GetCustomAttributes(typeof(ParameterDirectionAttribute), false);
                pName = pi.Name;
                pValue = pi.GetValue(arg, null);
                if (attr_direction.Length != 0)
                {
                    if (attr_dbtype.Length == 0)
                    {
                        th = CreateDataParameter(pName, pValue);
                    }
                    else
                    {
                        IDbTypeAttribute att = (IDbTypeAttribute)attr_dbtype[0];
                        th = CreateDataParameter(pName, att.Value, pValue);
                    }
                    ParameterDirectionAttribute pda = (ParameterDirectionAttribute)attr_direction[0];
                    th.Direction = (ParameterDirection)pda.Value;
                    // Only Output parameters get a 1000-character size and are collected for
                    // reading back; InputOutput and ReturnValue parameters are bound but not
                    // collected.
                    if (th.Direction == ParameterDirection.Output)
                    {
                        th.Size = 1000;
                        resultList.Add(th);     //返回参数
                    }
                }
                else
                {
                    throw new ArgumentException(pi.Name + "未设置ParameterDirectionAttribute属性");
                }
                pList.Add(th);

            }
            return (IDbDataParameter[])pList.ToArray(typeof(IDbDataParameter));
        }

        /// <summary>
        /// 绑定命令
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="arg"></param>
        /// <returns></returns>
        protected virtual IDbCommand BindToCommand(string sql, object arg, ICriteria criteria)
        {
            // Fragments are resolved before binding, so parameters inside dropped fragments are
            // never bound. GetDataBaseExeSql runs only afterwards, so binding matches the text
            // before that hook.
            string sqlText = AnalyseSQL(sql, arg, criteria);
            IDbDataParameter[] ps = BindParametersToSQL(sqlText, arg);


            IDbCommand th_cmd = CreateCommand();

            th_cmd.CommandText = GetDataBaseExeSql(sqlText);
            // The transaction is not set here; each caller assigns it after binding.
            th_cmd.Connection = Connection;
            foreach (IDbDataParameter p in ps)
            {
                th_cmd.Parameters.Add(p);
            }

            return th_cmd;
        }

        /// <summary>
        /// 获取数据库可执行的SQL代码
        /// 默认情况下为原sql语句
        /// </summary>
        /// <param name="sql">sql执行语句</param>
        /// <returns>可执行SQL，只有应用中存在数据库扩展语法才会有区别</returns>
        protected virtual string GetDataBaseExeSql(string sql)
        {
            //do nothing
            return sql;
        }

        /// <summary>
        /// 绑定存储过程
        /// </summary>
        /// <param name="proName"></param>
        /// <param name="arg"></param>
        /// <returns></returns>
        private IDbCommand BindToProcedureCommand(string proName, object arg, ref ArrayList resultList)
        {
            // Output parameters are added to resultList while binding, and callers read their
            // values after the procedure runs.
            IDbDataParameter[] ps = BindProcedureParameters(arg, ref resultList);
            IDbCommand th_cmd = CreateCommand();

            th_cmd.CommandText = proName;
            th_cmd.Connection = Connection;
            foreach (IDbDataParameter p in ps)
            {
                th_cmd.Parameters.Add(p);
            }

            return th_cmd;
        }

        /// <summary>
        /// 追加排序
        /// </summary>
        /// <param name="sql">原始sql</param>
        /// <param name="sort">排序条件</param>
        /// <returns>整合排序后的sql</returns>
        protected string AppendSortSQL(string sql, SortCondition sort)
        {
            // Without sort fields the SQL is returned unchanged, with no wrapping subquery.
            if (sort == null || sort.Fields == null || sort.Fields.Length == 0)
            {
                return sql;
            }
            else
            {
                string fieldStr = string.Empty;
                //拼接字段
                foreach (string item in sort.Fields)
                {
                    string field = (item ?? string.Empty).Trim();
                    // Only plain or dotted identifiers pass, for example "NAME" or "T.NAME"; "NAME
                    // DESC" or "1" throws, because the fields go straight into the ORDER BY text.
                    if (!Regex.IsMatch(field, @"^[A-Za-z_][A-Za-z0-9_$]*(\.[A-Za-z_][A-Za-z0-9_$]*)*$"))
                    {
                        throw new ArgumentException("排序字段名称不合法：" + item, "sort");
                    }
                    if (!string.IsNullOrEmpty(fieldStr)) 
                        fieldStr += ",";
                    fieldStr += field;
                }
                fieldStr = fieldStr.ToUpper();
                // One direction applies to all fields, so ["A","B"] with IsAsc false yields "ORDER
                // BY A,B DESC".
                string ascStr = ((sort == null || sort.IsAsc) ? "ASC" : "DESC");

                // For example "SELECT ID FROM X" with field "id" becomes "SELECT * FROM ( SELECT
                // ID FROM X ) T ORDER BY ID ASC"; the fields must be columns of the inner result.
                return string.Format("SELECT * FROM ( {0} ) T ORDER BY {1} {2}", sql, fieldStr, ascStr);

            }
        }
        /// <summary>
        /// 转换DataReader到对应的类型数组
        /// </summary>
        /// <param name="ret">类型</param>
        /// <param name="reader">DataReader</param>
        /// <returns>数组</returns>
        private object[] ConvertDataReaderToObjects(Type ret, IDataReader reader)
        {
            // Column names are resolved once, before the rows are read, and then reused for each
            // row.
            ArrayList alResult = new ArrayList();
            object objResult;

            PropertyInfo pInfo = null;
            int count = reader.FieldCount;
            string[] fieldName = new string[count];
            for (int i = 0; i < count; i++)
            {
                fieldName[i] = ConvertFieldNameToPropertyName(reader.GetName(i));
            }
            while (reader.Read())
            {
                if (IsSimpleType(ret))
                {
                    // For simple result types only the first column of each row is kept, converted
                    // with Convert.ChangeType.
                    if (count > 0)
                    {
                        objResult = Convert.ChangeType(reader.GetValue(0), ret);
                        alResult.Add(objResult);
                    }
                    continue;
                }

                //获取实例
                objResult = ret.Assembly.CreateInstance(ret.FullName);


                for (int i = 0; i < count; i++)
                {
                    // The property lookup ignores case, and columns with no matching public
                    // property are skipped.
                    pInfo = ret.GetProperty(fieldName[i]
                        , BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
                    if (pInfo != null)
                    {
                        if (!reader.IsDBNull(i))
                        {
                            if (pInfo.PropertyType == typeof(decimal))
                            {
                                pInfo.SetValue(objResult, Convert.ToDecimal(reader.GetValue(i)), null);
                            }
                            else if (pInfo.PropertyType == typeof(int))
                            {
                                pInfo.SetValue(objResult, Convert.ToInt32(reader.GetValue(i)), null);
                            }
                            else if (pInfo.PropertyType == typeof(string))
                            {
                                pInfo.SetValue(objResult, reader.GetValue(i).ToString(), null);
                            }
                            else
                            {
                                // Nullable properties are converted to their underlying type; for
                                // example a numeric column read as decimal 5 into a long? property
                                // is stored as 5L.
                                pInfo.SetValue(objResult, Convert.ChangeType(reader.GetValue(i), Nullable.GetUnderlyingType(pInfo.PropertyType) ?? pInfo.PropertyType), null);
                            }
                        }
                        else if (pInfo.PropertyType == typeof(string))
                        {
                            pInfo.SetValue(objResult, string.Empty, null);
                        }

                    }
                }
                alResult.Add(objResult);

            }
            // The reader is closed only after every row has been consumed.
            reader.Close();

            if (IsSimpleType(ret))
            {
                return alResult.ToArray();
            }
            else
            {
                // Entity results come back as an array of the requested type, which passes as
                // object[] through array covariance when the type is a reference type.
                return (object[])alResult.ToArray(ret);
            }

        }

        /// <summary>
        /// 转换执行sql后的结果转换至存储过程返回参数
        /// </summary>
        /// <param name="ret">类型</param>
        /// <param name="resultList">列表</param>
        /// <returns>对象</returns>
        private object ConvertResultToProcedureObject(Type ret, ArrayList resultList)
        {
            //获取实例
            object objResult = ret.Assembly.CreateInstance(ret.FullName);
            IDbDataParameter item;
            //赋值
            PropertyInfo pInfo = null;
            // Each output parameter's value is written as a string into the property with the same
            // name, ignoring case, so those properties must be string-typed; a DBNull value
            // becomes an empty string.
            for (int i = 0; i < resultList.Count; i++)
            {
                item = (IDbDataParameter)resultList[i];
                pInfo = ret.GetProperty(item.ParameterName
                    , BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
                if (pInfo != null)
                {
                    pInfo.SetValue(objResult, item.Value.ToString(), null);
                }
            }
            return objResult;
        }

        /// <summary>
        /// 转换DataReader到DataTable
        /// </summary>
        /// <param name="reader">DataReader</param>
        /// <returns>DataTable</returns>
        private DataTable ConvertDataReaderToDataTable(IDataReader reader)
        {
            // Column types come from the reader; duplicate column names make DataTable throw, and
            // that error is rethrown as a DatabaseException carrying only the message.
            DataTable dt = new DataTable();
            try
            {
                int count = reader.FieldCount;
                for (int i = 0; i < count; i++)
                {
                    dt.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                }
                while (reader.Read())
                {
                    DataRow dr = dt.NewRow();
                    for (int i = 0; i < count; i++)
                    {
                        dr[i] = reader.GetValue(i);
                    }
                    dt.Rows.Add(dr);
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                throw new Exceptions.DatabaseException(ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// 统一规则转换列名为属性名
        /// </summary>
        /// <param name="fieldName">列名</param>
        /// <returns>属性名</returns>
        private string ConvertFieldNameToPropertyName(string fieldName)
        {
            // Names pass through unchanged; matching to properties relies on the case-insensitive
            // lookups in the callers.
            string newProName = string.Empty;
            newProName = fieldName;
            return newProName;
        }

        /// <summary>
        /// 判断是否是简单类型
        /// </summary>
        /// <param name="t">类型t</param>
        /// <returns>ture/if</returns>
        private bool IsSimpleType(Type t)
        {
            // DateTime, Guid and nullable types are not listed, so they are handled as entity
            // types with properties.
            return typeof(string) == t
                || typeof(int) == t
                || typeof(float) == t
                || typeof(double) == t
                || typeof(decimal) == t
                || typeof(bool) == t
                || typeof(char) == t
                || typeof(sbyte) == t
                || typeof(byte) == t
                || typeof(short) == t
                || typeof(ushort) == t
                || typeof(long) == t
                || typeof(ulong) == t;
        }
        /// <summary>
        /// 创建DbCommand对象，用一子类为各种DataProvider创建相应的对象
        /// </summary>        
        protected abstract IDbCommand CreateCommand();

        /// <summary>
        /// 创建DbCommand对象的参数的方法
        /// </summary>
        /// <param name="name">"@"+参数名</param>
        /// <param name="dbType">参数的类型</param>
        /// <param name="value">参数的值</param>
        /// <returns>参数对象</returns>
        protected abstract IDbDataParameter CreateDataParameter(string name, Enum dbType, object value);

        /// <summary>
        /// Without an explicit database type, the subclass has to infer one from the value.
        /// </summary>
        protected abstract IDbDataParameter CreateDataParameter(string name, object value);

        /// <summary>
        /// 打开数据库连接
        /// </summary>
        protected abstract void OpenConnection();

        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        protected abstract void CloseConnection();

        /// <summary>
        /// 追加分页
        /// </summary>
        /// <param name="pageSize">每页的大小</param>
        /// <param name="pageIndex">页面下标</param>
        /// <param name="sql">原始sql</param>
        /// <param name="sort">排序参数</param>
        /// <returns>整合分页后的sql</returns>
        protected abstract string AppendPagingSQL(int pageSize, int pageIndex, string sql, SortCondition sort);

        #region IDal 成员

        /// <summary>
        /// 执行sql，返回受影响行数
        /// </summary>        
        /// <returns>受影响行数</returns>
        public int ExecuteNonQuery(string sql, object arg)
        {
            // The start time is taken before the connection opens, so the reported duration
            // includes connecting and binding.
            DateTime Date1 = DateTime.Now;
            int result = -1;
            IDbCommand th_cmd = null;
            try
            {
                OpenConnection();

                th_cmd = BindToCommand(sql, arg, null);
                // A null transaction runs the statement outside any transaction; otherwise it
                // joins the one started by BeginTransaction.
                th_cmd.Transaction = this._transaction;
                result = th_cmd.ExecuteNonQuery();

                _queriesCnt++;
            }
            catch (Exception ex)
            {
                // The original exception is wrapped; when the command was already built it travels
                // with the exception. Because finally also runs, a failed call reports both code 5
                // and code 2.
                mon.SendMsg_sql(ex.Message + "#" + sql, 5, Date1, DateTime.Now, arg);
                if (th_cmd != null) throw new Exceptions.DatabaseException(ex.Message, th_cmd, Exceptions.DatabaseExceptionType.DatabaseExceptShow);
                else throw new Exceptions.DatabaseException(ex.Message);
            }
            finally
            {
                // CloseConnection runs after every call, including calls inside a transaction, so
                // keeping the connection open during a transaction is the subclass's task.
                CloseConnection();
                mon.SendMsg_sql(sql, 2, Date1, DateTime.Now, arg);
            }
            return result;
        }

        /// <summary>
        /// Each dictionary value must be an array holding at least len elements, and row i binds
        /// element i of every array. For example ID=int[]{1,2}, NAME=string[]{"a","b"} and len 2
        /// run the insert twice inside one transaction of its own, separate from _transaction.
        /// </summary>
        public int BatchInsert(string tableName, Dictionary<string, object> columnRowData, int len)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentException("必须指定批量插入的表名称", "tableName");
            }

            if (columnRowData == null || columnRowData.Count < 1)
            {
                throw new ArgumentException("必须指定批量插入的字段名称", "columnRowData");
            }

            int effectRow = 0;
            string[] fields = columnRowData.Keys.ToArray();
            StringBuilder rSQL = new StringBuilder();
            if (columnRowData.Count > 0)
            {
                EDBTransaction pgsqlTransaction = null;
                try
                {
                    #region 组装插入语句
                    // The table and column names are inserted verbatim, and the placeholders use
                    // ':' directly rather than PRE_PARAM. Columns A and B give "INSERT INTO T
                    // (A,B) VALUES (:A,:B)".
                    rSQL.AppendFormat("INSERT INTO {0} (", tableName);
                    rSQL.Append(string.Join(",", fields));
                    rSQL.Append(") VALUES (");
                    rSQL.Append(":" + string.Join(",:", fields));
                    rSQL.Append(")");
                    #endregion 组装插入语句

                    OpenConnection();
                    // The connection must be an EDBConnection; otherwise the cast yields null and
                    // the call fails before a transaction exists.
                    pgsqlTransaction = (this.Connection as EDBConnection).BeginTransaction();

                    for (int rowIndex = 0; rowIndex < len; rowIndex++)
                    {
                        // A fresh command is built for each row, with the TimeOutSce timeout and
                        // the batch transaction.
                        EDBCommand pgsqlCommand = new EDBCommand();
                        pgsqlCommand.Connection = ((EDBConnection)this.Connection);
                        pgsqlCommand.CommandType = CommandType.Text;
                        pgsqlCommand.CommandText = rSQL.ToString();
                        pgsqlCommand.CommandTimeout = this.TimeOutSce;

                        foreach (string fieldName in fields)
                        {
                            // The database type depends on the kind of array the column holds, not
                            // on the individual element.
                            EDBTypes.EDBDbType pgsqlDbType = GetOracleDbType(columnRowData[fieldName]);

                            EDBParameter pgsqlParameter = new EDBParameter(fieldName, pgsqlDbType);
                            pgsqlParameter.Direction = ParameterDirection.Input;
                            // A value that is not an array, or an array shorter than len, fails
                            // here and rolls back every row inserted so far.
                            pgsqlParameter.Value = (columnRowData[fieldName] as Array).GetValue(rowIndex);
                            pgsqlCommand.Parameters.Add(pgsqlParameter);
                        }
                        pgsqlCommand.Transaction = pgsqlTransaction;

                        effectRow += pgsqlCommand.ExecuteNonQuery();
                    }
                    // The commit happens only after every row has succeeded, so the batch is
                    // all-or-nothing.
                    pgsqlTransaction.Commit();

                }
                catch (Exception ex)
                {
                    if (pgsqlTransaction != null) pgsqlTransaction.Rollback();
                    throw ex;
                }
                finally
                {
                    if (this.Connection != null)
                    {
                        // The connection is closed directly instead of through CloseConnection,
                        // and the connection object is kept for reuse.
                        this.Connection.Close();
                    }
                }
            }
            return effectRow;
        }

        /// <summary>
        /// Runs several DML statements with their own row arrays inside one transaction, so a
        /// failure in any statement undoes all of them.
        /// </summary>
        public int BatchInsert(List<BatchDMLParameter> batchInsertParameterList)
        {
            if (batchInsertParameterList == null)
            {
                throw new ArgumentException("必须指定", "batchInsertParameterList");
            }

            int effectRow = 0;

            OpenConnection();
            EDBTransaction pgsqlTransaction = (this.Connection as EDBConnection).BeginTransaction();

            try
            {
                List<string> sqlfixparams = new List<string>() { "MM", "MI", "SS" };

                string rSQL = string.Empty;
                foreach (var bDMLPar in batchInsertParameterList)
                {
                    rSQL = bDMLPar.rSQL;
                    Dictionary<string, object> columnRowData = bDMLPar.fieldValueInfoList;
                    int len = bDMLPar.Len;

                    if (string.IsNullOrEmpty(rSQL))
                    {
                        // A missing statement or missing columns anywhere in the list aborts the
                        // whole batch, including statements that already ran.
                        pgsqlTransaction.Rollback();
                        throw new ArgumentException("必须指定DML语句", "rSQL");
                    }

                    if (columnRowData == null || columnRowData.Count < 1)
                    {
                        pgsqlTransaction.Rollback();
                        throw new ArgumentException("必须指定批量插入的字段名称", "columnRowData");
                    }



                    #region 对SQL语句内数据库专有名词绑定处理

                    // Each placeholder token is rewritten to PRE_PARAM plus its name. This changes
                    // rSQL on the caller's BatchDMLParameter object, and the skipped MM, MI and SS
                    // tokens stay as written.
                    MatchCollection mc = Regex.Matches(bDMLPar.rSQL, REX_SQL_PARAM);
                    string pName;
                    //对应mysql语句中取系统时间字段
                    foreach (Match item in mc)
                    {
                        pName = item.Groups[1].Value;
                        if (sqlfixparams.Contains(pName.ToUpper())) continue;
                        bDMLPar.rSQL = bDMLPar.rSQL.Replace(item.Groups[0].Value, PRE_PARAM + pName);
                    }


                    #endregion 对SQL语句内数据库专有名词绑定处理
                    rSQL = bDMLPar.rSQL;
                    string[] fields = columnRowData.Keys.ToArray();
                    if (columnRowData.Count > 0)
                    {
                        for (int rowIndex = 0; rowIndex < len; rowIndex++)
                        {
                            EDBCommand pgsqlCommand = new EDBCommand();
                            pgsqlCommand.Connection = ((EDBConnection)this.Connection);
                            pgsqlCommand.CommandType = CommandType.Text;
                            pgsqlCommand.CommandText = bDMLPar.rSQL;
                            pgsqlCommand.CommandTimeout = this.TimeOutSce;

                            // A parameter is added for every dictionary key, whether or not the
                            // statement uses that name.
                            foreach (var columnKV in columnRowData)
                            {
                                EDBTypes.EDBDbType pgsqlDbType = GetOracleDbType(columnKV.Value);

                                EDBParameter pgsqlParameter = new EDBParameter(columnKV.Key, pgsqlDbType);
                                pgsqlParameter.Direction = ParameterDirection.Input;
                                pgsqlParameter.Value = (columnKV.Value as Array).GetValue(rowIndex);
                                pgsqlCommand.Parameters.Add(pgsqlParameter);
                            }
                            pgsqlCommand.Transaction = pgsqlTransaction;
                            effectRow += pgsqlCommand.ExecuteNonQuery();
                        }
                    }
                }

                pgsqlTransaction.Commit();

            }
            catch (Exception ex)
            {
                pgsqlTransaction.Rollback();
                throw ex;
            }
            finally
            {
                if (this.Connection != null)
                {
                    this.Connection.Close();
                }
            }
            return effectRow;
        }
        /// <summary>
        /// Falls back to VarChar for any array type not listed. Earlier branches win, so float[]
        /// maps to Float and not to Number, short[] maps to Integer, decimal[] maps to Number, and
        /// byte[][] maps to Blob.
        /// </summary>
        private static EDBDbType GetOracleDbType(object value)
        {
            EDBDbType pgsqlDbType = EDBDbType.VarChar;
            if (value is string[])
            {
                pgsqlDbType = EDBDbType.VarChar;
            }
            else if (value is DateTime[])
            {
                pgsqlDbType = EDBDbType.Date;
            }
            else if (value is float[])
            {
                pgsqlDbType = EDBDbType.Float;
            }
            else if (value is int[] || value is short[])
            {
                pgsqlDbType = EDBDbType.Integer;
            }
            else if (value is long[])
            {
                pgsqlDbType = EDBDbType.Bigint;
            }
            else if (value is decimal[] || value is double[] || value is float[])
            {
                pgsqlDbType = EDBDbType.Number;
            }
            else if (value is Guid[])
            {
                pgsqlDbType = EDBDbType.VarChar;
            }
            else if (value is bool[] || value is bool[])
            {
                pgsqlDbType = EDBDbType.Boolean;
            }
            else if (value is byte[] || value is byte[] || value is byte[][] || value is byte[][])
            {
                pgsqlDbType = EDBDbType.Blob;
            }
            else if (value is char[])
            {
                pgsqlDbType = EDBDbType.Char;
            }
            else if (value is StringBuilder[])
            {
                pgsqlDbType = EDBDbType.NVarchar2;
            }
            return pgsqlDbType;
        }

        /// <summary>
        /// 执行sql，返回第一行第一列的数据，数据库空值处理为NULL
        /// </summary>        
        /// <returns>第一行第一列的数据</returns>
        public object ExecuteObject(Type ret, string sql, object arg)
        {
            // Runs the unpaged query and returns its first mapped row, or null when there are no
            // rows.
            object[] lst = ExecuteList(-1, -1, ret, sql, arg);
            if (lst.Length == 0)
            {
                return null;
            }
            else
            {
                return lst[0];
            }
        }

        /// <summary>
        /// 执行sql，返回实体类的数组
        /// </summary>
        /// <param name="ret">实体类</param>
        /// <param name="sql">查询SQL</param>
        /// <param name="arg">查询参数</param>
        /// <returns></returns>
        public object[] ExecuteList(Type ret, string sql, object arg)
        {
            return ExecuteList(-1, -1, ret, sql, arg);
        }

        /// <summary>
        /// 执行sql，返回分页的实体类的数组
        /// </summary>
        /// <param name="pageSize">每页的大小</param>
        /// <param name="pageIndex">页面下标</param>
        /// <param name="ret">实体类</param>
        /// <param name="sql">查询SQL</param>
        /// <param name="arg">查询参数</param>
        /// <returns></returns>
        public object[] ExecuteList(int pageSize, int pageIndex, Type ret, string sql, object arg)
        {
            return ExecuteList(pageSize, pageIndex, ret, sql, arg, null);
        }
        /// <summary>
        /// 执行sql，返回分页且排序的实体类的数组
        /// </summary>
        /// <param name="pageSize">每页的大小</param>
        /// <param name="pageIndex">页面下标</param>
        /// <param name="ret">实体类</param>
        /// <param name="sql">查询SQL</param>
        /// <param name="arg">查询参数</param>
        /// <param name="sort">排序参数</param>
        /// <returns></returns>
        public object[] ExecuteList(int pageSize, int pageIndex, Type ret, string sql, object arg, SortCondition sort)
        {
            // All shorter ExecuteList overloads end in the full overload, with -1 paging and null
            // criteria or sort; what -1 means is left to the subclass's AppendPagingSQL.
            return ExecuteList(pageSize, pageIndex, ret, sql, arg, null, sort);
        }

        /// <summary>
        /// 执行sql，返回实体类的数组
        /// </summary>
        /// <param name="pageSize">每页的大小</param>
        /// <param name="pageIndex">页面下标</param>
        /// <param name="ret">实体类</param>
        /// <param name="sql">查询SQL</param>
        /// <param name="arg">查询参数</param>
        /// <param name="criteria">搜索条件</param>
        /// <param name="sort">排序参数</param>
        /// <returns></returns>
        public object[] ExecuteList(int pageSize, int pageIndex, Type ret, string sql, object arg, ICriteria criteria, SortCondition sort)
        {


            object[] result;
            IDbCommand th_cmd = null;
            DateTime Date1 = DateTime.Now;

            string newSQL = string.Empty;
            try
            {
                OpenConnection();
                // The criteria text is appended before paging, so NoParam fragments end up inside
                // the paged query.
                string tempSql = AppendCriteria(sql, ref criteria);
                // Paging wraps the SQL before AnalyseSQL runs, so optional-fragment markers are
                // still resolved inside the wrapped text.
                newSQL = AppendPagingSQL(pageSize, pageIndex, tempSql, sort);
                CommandBehavior cb = CommandBehavior.Default;
                th_cmd = BindToCommand(newSQL, arg, criteria);
                th_cmd.Transaction = this._transaction;

                IDataReader reader = th_cmd.ExecuteReader(cb);
                result = ConvertDataReaderToObjects(ret, reader);

                _queriesCnt++;
            }
            catch (Exception ex)
            {
                // The error report uses the caller's SQL, while the finally report uses newSQL,
                // which is still empty if the failure came before paging.
                mon.SendMsg_sql(ex.Message + "#" + sql, 5, Date1, DateTime.Now, arg, criteria, sort);
                throw new Exceptions.DatabaseException(ex.Message);
            }
            finally
            {
                CloseConnection();
                mon.SendMsg_sql(newSQL, 1, Date1, DateTime.Now, arg, criteria, sort);
            }


            return result;

        }      

        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <param name="proName">存储过程名称（并前缀在未修改的情况下视为通过属性查找所调用存储过程）</param>
        /// <param name="ret">返回参数类型</param>
        /// <param name="arg">参数类型</param>
        /// <returns></returns>
        public object ExecuteProcedure(string proName, Type ret, object arg)
        {
            // The procedure's parameters come from every property of arg, and its Output parameter
            // values are copied into a new instance of ret.
            DateTime Date1 = DateTime.Now;
            object result;
            IDbCommand th_cmd = null;
            try
            {
                OpenConnection();
                ArrayList resultList = new ArrayList();
                th_cmd = BindToProcedureCommand(proName, arg, ref resultList);
                th_cmd.CommandType = CommandType.StoredProcedure;
                th_cmd.Transaction = this._transaction;
                // The configured timeout applies to procedure calls here; the text-SQL paths leave
                // the command's timeout as it is.
                th_cmd.CommandTimeout = this.TimeOutSce;

                th_cmd.ExecuteNonQuery();

                result = ConvertResultToProcedureObject(ret, resultList);

                _queriesCnt++;

            }
            catch (Exception ex)
            {
                mon.SendMsg_sql(ex.Message + "#" + proName, 5, Date1, DateTime.Now, arg);
                if (th_cmd != null) throw new Exceptions.DatabaseException(ex.Message, th_cmd, Exceptions.DatabaseExceptionType.DatabaseExceptShow);
                else throw new Exceptions.DatabaseException(ex.Message);
            }
            finally
            {
                CloseConnection();
                mon.SendMsg_sql(proName, 3, Date1, DateTime.Now, arg);
            }
            return result;
        }

        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <param name="modelInfo">带存储过程属性的参数实体</param>
        /// <returns></returns>
        public object ExecuteProcedure(object modelInfo)
        {
            string proName = "";
            string callProcName = "";
            DateTime Date1 = DateTime.Now;
            // The ModelDescription attribute on the model's type supplies ProcName; CallProcName,
            // when set, is the name actually executed, while the success report still uses
            // ProcName.
            ModelDescription md = (ModelDescription)Attribute.GetCustomAttribute(modelInfo.GetType(), typeof(ModelDescription));
            if (md == null || string.IsNullOrEmpty(md.ProcName)) throw new Exceptions.DatabaseException("无法获取该存储过程实体过程名称");
            proName = md.ProcName;
            callProcName = (string.IsNullOrEmpty(md.CallProcName) ? proName : md.CallProcName);
            object result;
            IDbCommand th_cmd = null;
            try
            {
                OpenConnection();
                ArrayList resultList = new ArrayList();
                th_cmd = BindToProcedureCommand(callProcName, modelInfo, ref resultList);
                th_cmd.CommandType = CommandType.StoredProcedure;
                th_cmd.Transaction = this._transaction;
                th_cmd.CommandTimeout = this.TimeOutSce;
                th_cmd.ExecuteNonQuery();

                // The result is a new instance of the model's type filled from the output
                // parameters, not the object that was passed in.
                result = ConvertResultToProcedureObject(modelInfo.GetType(), resultList);

                _queriesCnt++;

            }
            catch (Exception ex)
            {
                mon.SendMsg_sql(ex.Message + "#" + callProcName, 5, Date1, DateTime.Now, modelInfo);
                if (th_cmd != null) throw new Exceptions.DatabaseException(ex.Message, th_cmd, Exceptions.DatabaseExceptionType.DatabaseExceptShow);
                else throw new Exceptions.DatabaseException(ex.Message);
            }
            finally
            {
                CloseConnection();
                mon.SendMsg_sql(proName, 3, Date1, DateTime.Now, modelInfo);
            }
            return result;
        }

        /// <summary>
        /// 信赖过程调用
        /// </summary>
        /// <param name="proName">存储过程名称</param>
        /// <param name="ParamStr">参数集</param>
        /// <returns>返回IDbDataParameter[]</returns>
        public IDbDataParameter[] ExecuteProcedure(string proName, string ParamStr)
        {
            // ParamStr holds entries such as "P_ID,NUMBER,12,IN;P_MSG,STRING,,OUT", each split
            // into name, type, value and direction. Callers read the returned output parameters'
            // Value after the call.
            IDbCommand th_cmd = null;
            IDbDataParameter th;
            ArrayList resultList = new ArrayList();
            DateTime Date1 = DateTime.Now;

            try
            {
                OpenConnection();

                CommandBehavior cb = CommandBehavior.Default;
                th_cmd = CreateCommand();
                th_cmd.CommandText = proName;
                th_cmd.Connection = Connection;
                string[] paramDefs = ParamStr.Split(new char[] { ';' });
                // An empty string adds no parameters, because the length check skips the single
                // empty entry produced by Split.
                if (ParamStr != null && ParamStr.Length > 0)
                {
                    for (int k = 0; k < paramDefs.Length; k++)
                    {
                        // Each entry needs at least four comma-separated parts, so a value cannot
                        // contain a comma.
                        string[] paramParts = paramDefs[k].Split(new char[] { ',' });
                        object objValue = paramParts[2];
                        DbType enDbType = DbType.String;
                        switch (paramParts[1].ToUpper())
                        {
                            case "NUMBER":
                                enDbType = DbType.Decimal;
                                // An empty NUMBER value is bound as 0; otherwise decimal.Parse
                                // must accept it.
                                if (paramParts[2] == "")
                                {
                                    objValue = 0;
                                }
                                else
                                {
                                    objValue = decimal.Parse(paramParts[2]);
                                }
                                break;
                            case "STRING":
                                enDbType = DbType.String;
                                break;
                            case "DATE":
                                enDbType = DbType.DateTime;
                                // An empty DATE value is bound as today's date; otherwise
                                // DateTime.Parse reads it with the current culture.
                                if (paramParts[2] == "" || objValue == null || string.IsNullOrEmpty(objValue.ToString()))
                                    objValue = DateTime.Today;
                                else
                                    objValue = DateTime.Parse(paramParts[2]);
                                break;
                            default:
                                enDbType = DbType.String;
                                break;
                        }

                        if (objValue == DBNull.Value)
                            th = CreateDataParameter(paramParts[0], enDbType, objValue);
                        else
                            th = CreateDataParameter(paramParts[0], objValue);
                        // Only "IN", in any case, is an input; any other direction text becomes an
                        // Output parameter sized 1000 and is returned to the caller.
                        if (paramParts[3].ToUpper() == "IN")
                            th.Direction = ParameterDirection.Input;
                        else
                        {
                            th.Direction = ParameterDirection.Output;
                            th.Size = 1000;
                            resultList.Add(th);
                        }
                        th_cmd.Parameters.Add(th);
                    }
                }

                th_cmd.CommandType = CommandType.StoredProcedure;
                th_cmd.Transaction = this._transaction;

                th_cmd.ExecuteNonQuery();
                _queriesCnt++;

            }
            catch (Exception ex)
            {
                mon.SendMsg_sql(ex.Message + "#" + proName, 5, Date1, DateTime.Now, ParamStr);
                if (th_cmd != null) throw new Exceptions.DatabaseException(ex.Message, th_cmd, Exceptions.DatabaseExceptionType.DatabaseExceptShow);
                else throw new Exceptions.DatabaseException(ex.Message);
            }
            finally
            {
                CloseConnection();
                mon.SendMsg_sql(proName + ":" + ParamStr, 3, Date1, DateTime.Now);
            }

            // Only the output parameters come back, and the array is empty when there are none.
            return (IDbDataParameter[])resultList.ToArray(typeof(IDbDataParameter));

        }

        /// <summary>
        /// 执行sql，返回DataTable
        /// </summary>
        /// <param name="sql">要执行的sql</param>
        /// <returns>DataTable</returns>
        public DataTable ExecuteTable(string sql)
        {
            // The shorter ExecuteTable overloads pass -1 paging and a null argument or sort down
            // to the full overload.
            return ExecuteTable(-1, -1, sql, null);
        }

        /// <summary>
        /// 执行sql，返回DataTable
        /// </summary>
        /// <param name="sql">要执行的sql</param>
        /// <returns>DataTable</returns>
        public DataTable ExecuteTable(string sql, object arg)
        {
            return ExecuteTable(-1, -1, sql, arg);
        }

        /// <summary>
        /// 执行sql，返回分页的DataTable
        /// </summary>
        /// <param name="pageSize">每页的大小</param>
        /// <param name="pageIndex">页面下标</param>
        /// <param name="sql">SQL</param>
        /// <param name="arg">参数</param>
        /// <returns>DataTable</returns>
        public DataTable ExecuteTable(int pageSize, int pageIndex, string sql, object arg)
        {
            return ExecuteTable(pageSize, pageIndex, sql, arg, null);
        }
        /// <summary>
        /// 执行sql，返回分页且排序的DataTable
        /// </summary>
        /// <param name="pageSize">每页的大小</param>
        /// <param name="pageIndex">页面下标</param>
        /// <param name="sql">SQL</param>
        /// <param name="arg">参数</param>
        /// <param name="sort">排序参数</param>
        /// <returns>DataTable</returns>
        public DataTable ExecuteTable(int pageSize, int pageIndex, string sql, object arg, SortCondition sort)
        {
            DataTable result = null;
            IDbCommand th_cmd = null;
            DateTime Date1 = DateTime.Now;
            try
            {
                OpenConnection();

               
                // No criteria step here; when arg is non-null, AnalyseSQL inside BindToCommand
                // still upper-cases the statement and resolves its markers.
                string finalSQL = AppendPagingSQL(pageSize, pageIndex, sql, sort);

               

                CommandBehavior cb = CommandBehavior.Default;
                th_cmd = BindToCommand(finalSQL, arg, null);
                th_cmd.Transaction = this._transaction;

                IDataReader reader = th_cmd.ExecuteReader(cb);
                result = ConvertDataReaderToDataTable(reader);

                _queriesCnt++;
            }
            catch (Exception ex)
            {
                mon.SendMsg_sql(ex.Message + "#" + sql, 5, Date1, DateTime.Now, arg, sort);
                throw new Exceptions.DatabaseException(ex.Message);
            }
            finally
            {
                CloseConnection();
                mon.SendMsg_sql(sql, 1, Date1, DateTime.Now, arg, sort, sort);
            }
            // Column renaming happens after the connection is closed. With the setting on, a
            // column named user_name becomes USER_NAME.
            if (IsConvertDataTableColumnNameToUpper)
            {
                if (result != null)
                {
                    foreach (DataColumn column in result.Columns)
                    {
                        column.ColumnName = column.ColumnName.ToUpper();
                    }
                }
            }
            return result;
        }

        #endregion

        #region 通过SQLConstruct构建的SQL执行语句

        /// <summary>
        /// 基于模型的SQL执行
        /// </summary>
        /// <param name="sqlType">SQL类型</param>
        /// <param name="modelInfo">实体类</param>
        /// <returns>执行结果</returns>
        public ExcuteReturn ExecuteObject(SQLType sqlType, object modelInfo)
        {
            return ExecuteObject(sqlType, -1, -1, modelInfo, null);
        }

        /// <summary>
        /// 基于模型的SQL执行
        /// </summary>
        /// <param name="sqlType">SQL类型</param>
        /// <param name="pageSize">分页大小</param>
        /// <param name="pageIndex">分页序号</param>
        /// <param name="modelInfo">实体类</param>
        /// <returns>执行结果</returns>
        public ExcuteReturn ExecuteObject(SQLType sqlType, int pageSize, int pageIndex, object modelInfo)
        {
            return ExecuteObject(sqlType, pageSize, pageIndex, modelInfo, null);
        }

        /// <summary>
        /// 基于模型的分页排序SQL执行
        /// </summary>
        /// <param name="sqlType">SQL类型</param>
        /// <param name="pageSize">分页大小</param>
        /// <param name="pageIndex">分页序号</param>
        /// <param name="modelInfo">实体类</param>
        /// <param name="sort">排序参数</param>
        /// <returns>执行结果</returns>
        public ExcuteReturn ExecuteObject(SQLType sqlType, int pageSize, int pageIndex, object modelInfo, SortCondition sort)
        {
            // SQLConstruct receives the provider's prefix, so the SQL it generates from modelInfo
            // uses the same placeholders as the parameters built below.
            Type constructType = typeof(SQLConstruct);
            object[] args = { PRE_PARAM };
            SQLConstruct constructor = (SQLConstruct)Activator.CreateInstance(constructType, args);
            IList<ReflectParam> paramList = null;

            string PreparedSQL = constructor.SQLConvert(sqlType, modelInfo, out paramList);

            // ExecuteFormatSQL applies AppendPagingSQL(-1, -1) and GetDataBaseExeSql again, so on
            // this path both hooks must keep already processed text correct.
            string finalSQL = AppendPagingSQL(pageSize, pageIndex, PreparedSQL, sort);

            finalSQL = GetDataBaseExeSql(finalSQL);

            List<IDataParameter> paramList2 = new List<IDataParameter>();

            foreach (ReflectParam item in paramList)
            {
                // A parameter without a type attribute has its database type inferred by the
                // subclass; otherwise the attribute's value is used.
                if (item.Attr == null)
                {
                    paramList2.Add(CreateDataParameter(item.Name, item.Value));
                }
                else
                {
                    paramList2.Add(CreateDataParameter(item.Name, ((IDbTypeAttribute)item.Attr).Value, item.Value));
                }

            }
            return ExecuteFormatSQL(sqlType, finalSQL, modelInfo, paramList2);
        }

        /// <summary>
        /// 复合参数的SQL执行
        /// </summary>
        /// <param name="sqlType">SQL类型</param>
        /// <param name="sql">完整的SQL语句</param>
        /// <param name="modelInfo">实体类信息</param>
        /// <param name="paramList">dbParam参数列表</param>
        /// <returns>执行后返回数据类型</returns>
        public ExcuteReturn ExecuteFormatSQL(SQLType sqlType, string sql, object modelInfo, List<IDataParameter> paramList)
        {
            // Does not run AnalyseSQL or reflection binding; the SQL and the parameter objects are
            // used as given. The outcome is reported through ExcuteReturn.
            DataTable resultDt = null;
            object[] resultList = null;
            int effectRows = 0;
            IDbCommand th_cmd = null;
            DateTime Date1 = DateTime.Now;

            try
            {
                OpenConnection();

                string finalSQL = AppendPagingSQL(-1, -1, sql, null);

                finalSQL = GetDataBaseExeSql(finalSQL);

                CommandBehavior cb = CommandBehavior.Default;
                th_cmd = CreateCommand();
                th_cmd.CommandText = finalSQL;
                th_cmd.Connection = Connection;
                foreach (IDataParameter param in paramList)
                {
                    th_cmd.Parameters.Add(param);
                }
                th_cmd.Transaction = this._transaction;

                // Both SELECT kinds read into a DataTable; SELECT_TO_LIST also maps each row to
                // the model's type, so modelInfo must not be null for it.
                if (sqlType == SQLType.SELECT || sqlType == SQLType.SELECT_TO_LIST)
                {
                    IDataReader reader = th_cmd.ExecuteReader(cb);
                    resultDt = ConvertDataReaderToDataTable(reader);

                    mon.SendMsg_sql(sql, 1, Date1, DateTime.Now, modelInfo, paramList);
                    if (sqlType == SQLType.SELECT_TO_LIST)
                    {
                        resultList = ConvertDataToList(resultDt, modelInfo.GetType());
                    }
                }
                else if (sqlType == SQLType.COUNT)
                {
                    // A COUNT also comes back as a DataTable, with the value in its first row.
                    IDataReader reader = th_cmd.ExecuteReader(cb);
                    resultDt = ConvertDataReaderToDataTable(reader);
                    mon.SendMsg_sql(sql, 2, Date1, DateTime.Now, modelInfo, paramList);
                }
                else
                {
                    // Every other SQL type runs as a non-query, and only the affected row count is
                    // kept.
                    effectRows = th_cmd.ExecuteNonQuery();
                    mon.SendMsg_sql(sql, 2, Date1, DateTime.Now, modelInfo, paramList);
                }

                _queriesCnt++;
            }
            catch (Exception ex)
            {
                mon.SendMsg_sql(ex.Message + "#" + sql, 5, Date1, DateTime.Now, modelInfo, paramList);
                if (th_cmd != null) throw new Exceptions.DatabaseException(ex.Message, th_cmd, Exceptions.DatabaseExceptionType.DatabaseExceptShow);
                else throw new Exceptions.DatabaseException(ex.Message);
            }
            finally
            {
                CloseConnection();
            }

            ExcuteReturn result = new ExcuteReturn();
            // The reported SQL is the caller's text upper-cased, not the paged text that was
            // executed.
            result.ExcuteSQLFormat = sql.ToUpper();
            result.EffectRowsCount = effectRows;
            result.ResultDt = resultDt;
            result.ResultList = resultList;

            return result;
        }

        public DAO GetDao()
        {
            // The DAO is constructed around this provider instance, so it shares the connection
            // and transaction state.
            DAO tDao = (DAO)Activator.CreateInstance(typeof(DAO), new object[] { this });
            return tDao;
        }

        /// <summary>
        /// Columns map to properties by name, ignoring case. Decimal and int properties are
        /// converted; every other non-null value is assigned through ToString, so other property
        /// types must be string to accept it.
        /// </summary>
        public T[] ConvertDataToList<T>(DataTable dt)
        {
            List<T> list = new List<T>();

            Type t = typeof(T);

            object obj = null;
            PropertyInfo pInfo = null;

            foreach (DataRow row in dt.Rows)
            {
                //获取实例
                obj = t.Assembly.CreateInstance(t.FullName);

                foreach (DataColumn column in dt.Columns)
                {
                    pInfo = t.GetProperty(column.ColumnName
                         , BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
                    if (pInfo == null) { continue; }
                    // A database null gives string properties an empty string and leaves other
                    // properties at their default.
                    if (row[column.ColumnName] != null && row[column.ColumnName] != DBNull.Value)
                    {
                        if (pInfo.PropertyType == typeof(decimal))
                        {
                            pInfo.SetValue(obj, Convert.ToDecimal(row[column.ColumnName]), null);
                        }
                        else if (pInfo.PropertyType == typeof(int))
                        {
                            pInfo.SetValue(obj, Convert.ToInt32(row[column.ColumnName]), null);
                        }
                        else
                        {
                            pInfo.SetValue(obj, row[column.ColumnName].ToString(), null);
                        }
                    }
                    else if (pInfo.PropertyType == typeof(string))
                    {
                        pInfo.SetValue(obj, string.Empty, null);
                    }
                }
                list.Add((T)obj);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Same mapping as ConvertDataToList&lt;T&gt;, but for a type known only at run time; the
        /// result is an array of that type returned as object[].
        /// </summary>
        private object[] ConvertDataToList(DataTable dt, Type type)
        {
            ArrayList list = new ArrayList();

            object obj = null;
            PropertyInfo pInfo = null;

            foreach (DataRow row in dt.Rows)
            {
                //获取实例
                obj = type.Assembly.CreateInstance(type.FullName);

                foreach (DataColumn column in dt.Columns)
                {
                    pInfo = type.GetProperty(column.ColumnName.ToUpper()
                    , BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);


                    if (pInfo == null) { continue; }
                    if (row[column.ColumnName] != null && row[column.ColumnName] != DBNull.Value)
                    {
                        if (pInfo.PropertyType == typeof(decimal))
                        {
                            pInfo.SetValue(obj, Convert.ToDecimal(row[column.ColumnName]), null);
                        }
                        else if (pInfo.PropertyType == typeof(int))
                        {
                            pInfo.SetValue(obj, Convert.ToInt32(row[column.ColumnName]), null);
                        }
                        else
                        {
                            pInfo.SetValue(obj, row[column.ColumnName].ToString(), null);
                        }
                    }
                    else if (pInfo.PropertyType == typeof(string))
                    {
                        pInfo.SetValue(obj, string.Empty, null);
                    }
                }
                list.Add(obj);
            }
            return (object[])list.ToArray(type);
        }

        #endregion

        /// <summary>
        /// 锁定事务
        /// </summary>
        /// <param name="modelInfo"></param>
        public virtual void Lock(object modelInfo)
        {

        }

        #region 数据库连接,事务开始结束
        /// <summary>
        /// Zero means the timeout has not been resolved yet, so the next read of TimeOutSce loads
        /// it from configuration.
        /// </summary>
        private int _TimeOutSce = 0;

        /// <summary>
        /// 执行SQL的超时时间，默认300秒
        /// </summary>
        /// 
        public int TimeOutSce
        {
            // Resolved once and then cached. A DataProviderTimeOutSce setting of "60" gives 60,
            // while a missing or non-numeric setting gives 300. A configured or assigned 0 is not
            // cached, so configuration is read again on the next access.
            get
            {
                #region 设置超时时间
                if (_TimeOutSce == 0)
                {
                    int tTimeOutSce;

                    string timeOutSce = ConfigurationManager.AppSettings["DataProviderTimeOutSce"];
                    if (int.TryParse(timeOutSce, out tTimeOutSce))
                    {
                        _TimeOutSce = tTimeOutSce;
                        return tTimeOutSce;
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
                #endregion
            }
            set { this._TimeOutSce = value; }

        }       

        /// <summary>
        /// True by default; when false, the transaction methods neither start nor end a
        /// transaction, but commit and abort still close and dispose the connection.
        /// </summary>
        private bool _HasTransaction = true;


        /// <summary>
        /// 单例模式，设置是否为事务
        /// </summary>
        /// <param name="b"></param>
        public void HasTransaction(bool b)
        {
            _HasTransaction = b;//初始化赋值
        }

        /// <summary>
        /// 开始执行事务
        /// </summary>
        public void BeginTransaction()
        {
            // The transaction's time limit, in seconds, is the statement timeout, 300 unless
            // configured.
            BeginTransaction(TimeOutSce);
     
        }

        /// <summary>
        /// 单线程
        /// 开始执行事务
        /// </summary>
        /// <param name="time">事务时间</param>
        public void BeginTransaction(int time)
        {
            DateTime Date1 = DateTime.Now;
            // The start event is reported even when no new transaction is opened.
            mon.SendMsg_sql("开始事务", 4, Date1, Date1, time);
            // A call while a transaction is already open does nothing, so there is no nesting, and
            // the first commit or abort ends the single shared transaction.
            if (_HasTransaction && !IsTransaction) //判断是否已经有一个事务存在
            {
                _timedOut = false;
                // The timer fires once, after time seconds converted to milliseconds (300 becomes
                // 300000); a period of -1 stops it from repeating, and time * 1000 must fit in an
                // int.
                _TimeOut = new Timer(new TimerCallback(timercall), null, time * 1000, -1);
                OpenConnection();                   //打开连接
                // OpenConnection must leave _connection open, because the transaction is started
                // directly on it.
                _transaction = _connection.BeginTransaction();  //开始本次事务
            }
        }

        /// <summary>
        /// 单线程
        /// 开始执行事务
        /// </summary>
        /// <param name="time">事务时间</param>
        /// <param name="iso">指定连接的事务锁定行为</param>
        public void BeginTransaction(int time, IsolationLevel iso)
        {
            DateTime Date1 = DateTime.Now;
            mon.SendMsg_sql("开始事务", 4, Date1, Date1, time);
            if (_HasTransaction && !IsTransaction) //判断是否已经有一个事务存在
            {
                _timedOut = false;
                _TimeOut = new Timer(new TimerCallback(timercall), null, time * 1000, -1);
                OpenConnection();                   //打开连接

                _transaction = _connection.BeginTransaction(iso);   //开始本次事务
            }
        }

        private Timer _TimeOut = null;
        /// <summary>
        /// The flag is shared with the timer's thread pool callback; it is read and written only
        /// under _transactionLock.
        /// </summary>
        private bool _timedOut = false; // 计时器只置超时标记，回滚在调用者线程提交时进行

        private readonly object _transactionLock = new object();

        /// <summary>
        /// Runs on a timer thread and only marks the timeout; it never touches the connection, and
        /// any exception it raises is swallowed.
        /// </summary>
        private void timercall(object state)
        {
            try
            {
                lock (_transactionLock)
                {
                    if (_TimeOut != null) _TimeOut.Dispose();
                    _timedOut = true;
                }
                mon.SendMsg_sql("操作超时", 5, DateTime.Now, DateTime.Now);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 提交当前事务
        /// </summary>
        public void CommitTransaction()
        {
            // A timed-out transaction is rolled back here and an exception is thrown instead of
            // committing; AbortTransaction takes the same lock again, which Monitor allows on the
            // same thread.
            DateTime Date1 = DateTime.Now;
            mon.SendMsg_sql("事务提交", 4, Date1, Date1);
            lock (_transactionLock)
            {
                if (_HasTransaction && IsTransaction)
                {
                    if (_TimeOut != null) _TimeOut.Dispose();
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
                // The connection is always closed, disposed and cleared, even without a
                // transaction, so the next operation must open a new one.
                if (Connection != null)
                {
                    if (Connection.State != System.Data.ConnectionState.Closed)
                    {
                        Connection.Close();
                    }
                    Connection.Dispose();
                    Connection = null;
                }
            }
        }

        /// <summary>
        /// 终止/回滚事务
        /// </summary>
        public void AbortTransaction()
        {
            // Rolls back, disposes the transaction and clears it, then closes and disposes the
            // connection just as a commit does.
            DateTime Date1 = DateTime.Now;
            mon.SendMsg_sql("事务回滚", 4, Date1, Date1);
            lock (_transactionLock)
            {
                if (_HasTransaction && IsTransaction)
                {
                    if (_TimeOut != null) _TimeOut.Dispose();
                    if (_transaction != null)
                    {
                        _transaction.Rollback();
                        _transaction.Dispose();
                        _transaction = null;
                    }
                }
                if (Connection != null)
                {
                    if (Connection.State != System.Data.ConnectionState.Closed)
                    {
                        Connection.Close();
                    }
                    Connection.Dispose();
                    Connection = null;
                }
            }
        }

        /// <summary>
        /// Another public entry point to Dispose, which closes the connection through the subclass.
        /// </summary>
        public void DisposeObject()
        {
            Dispose();
        }
        #endregion

    }
}
