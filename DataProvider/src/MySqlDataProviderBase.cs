/*
 * Builds, runs and maps MySQL commands for callers that pass SQL text plus an argument object.
 * Derived classes supply connection opening and closing, command and parameter creation, paging
 * SQL, the parameter prefix and the placeholder regex. Query text goes first through AnalyseSQL,
 * which resolves the extension blocks and the criteria, and then through BindParametersToSQL,
 * which turns each placeholder into a prefixed parameter read from the argument by reflection. The
 * command then runs on the shared Connection and, if one is active, inside _transaction. Results
 * come back as instances of a caller-given type, as a DataTable, or as the output parameters of a
 * stored procedure. BeginTransaction keeps the connection and the transaction across calls until
 * CommitTransaction or AbortTransaction closes the connection, disposes it and sets it to null.
 */
namespace DataProvider
{
	using System.Data;
	using System.Reflection;
	using System.Collections;
	using System.Text.RegularExpressions;
	using Exceptions;
	using BFLogFactory;
	using System.Collections.Generic;
	using MySql.Data.MySqlClient;
    using System;
    using System.Linq;
    using System.Configuration;
    using System.Text;

    /// <summary>
    /// 此抽象类是数据库操作的装饰器
    /// 装去包括：SQL参数匹配替换；查询结果的绑定
    /// 下层实现类必须实现的方法：
    ///   	创建Command，创建参数类，
    ///			打开/关闭连接，开启/提交/回滚事务
    ///			分页SQL的格式化
    /// </summary>
    public abstract class MySqlDataProviderBase : IDataProvider, IDisposable
    {
        /// <summary>
        /// 正则表达式，括在/*{/ *}*/之间的内容为扩展语法
        /// </summary>
        protected const string REX_SQL_EX = @"\/\*\{([a-zA-Z]+) ([a-zA-Z_0-9]+)\}([^\/\*]+)\*\/";

        /// <summary>
        /// 扩展语法：非空字段的内容，保留至SQL，然后对该字段进行空判定。
        /// </summary>
        protected const string EX_COMM_NOT_NULL = "NOTNULL";

        /// <summary>
        /// SQL中替代动态查询条件的字符串
        /// </summary>
        protected const string CONDITON_STR = "{0} = {1}{0}";

        /// <summary>
        /// 正则表达式，括在"#{"和"}"之间的内容为SQL参数
        /// </summary>
        protected abstract string REX_SQL_PARAM { get; }

        /// <summary>
        /// 代表参数的前缀。如ORACLE中是":"，SQL Server中是"@"
        /// </summary>
        protected abstract string PRE_PARAM { get; }

        /// <summary>
        /// 用于匹配插入数据的Insert SQL语句中  最后出现的逗号  的正则表达式
        /// 强制括因为要做数据库间的无缝移植  尽量避免SQL的拼写
        /// 如:insert  into test (a,b,c) values (#{a},#{b},#{c},)
        /// 由于末尾处的逗号,所以正则需匹配该处逗号
        /// </summary>
        protected const string REX_SQL_INSERT = @",\s*\)";

        /// <summary>
        /// 数据库连接字符串。协议://主机:端口@用户名:密码/库名
        /// </summary>
        private string _connectionString;
        /// <summary>
        /// Read by derived classes when they open Connection; it is set once by the constructor and
        /// nothing in this class changes it afterwards.
        /// </summary>
        protected string ConnectionString
        {
            get { return _connectionString; }
        }

        /// <summary>
        /// 数据库连接类
        /// </summary>
        private IDbConnection _connection;
        /// <summary>
        /// Shared by every command built here. Derived classes assign it through the setter, and
        /// CommitTransaction and AbortTransaction close it, dispose it and reset it to null.
        /// </summary>
        protected IDbConnection Connection
        {
            get { return _connection; }
            set { _connection = value; }
        }

        /// <summary>
        /// 数据库事务类
        /// </summary>
        private IDbTransaction _transaction;
        /// <summary>
        /// True from a successful BeginTransaction until CommitTransaction or AbortTransaction
        /// clears _transaction. Every Execute method copies _transaction onto its command, so while
        /// this is true those calls run inside the transaction. BatchInsert opens its own
        /// transaction instead.
        /// </summary>
        public bool IsTransaction
        {
            get { return _transaction != null; }
        }

        /// <summary>
        /// Incremented once after each command that succeeds in an Execute method. Failed commands
        /// are not counted, and neither are the rows written by the two BatchInsert overloads.
        /// </summary>
        private int _queriesCnt = 0;
        public int QueriesCnt
        {
            get { return _queriesCnt; }
        }

        /// <summary>
        /// Receives one message per operation. The second argument groups them: 1 for reader
        /// queries, 2 for non-query and count commands, 3 for stored procedures, 4 for transaction
        /// events and 5 for errors and timeouts.
        /// </summary>
        protected DataProviderMonitor mon = new DataProviderMonitor();

        /// <summary>
        /// 构造函数所需的参数类型数组
        /// </summary>
        private static readonly Type[] CONSTRUCTOR_ARGS_TYPE = { typeof(string) };
        /// <summary>
        /// DateTime的类型
        /// </summary>
        private static readonly Type TypeOfDateTime = typeof(DateTime);
        /// <summary>
        /// string的类型
        /// </summary>
        private static readonly Type TypeOfString = typeof(string);
        /// <summary>
        /// decimal的类型
        /// </summary>
        private static readonly Type TypeOfDecimal = typeof(decimal);
        /// <summary>
        /// int的类型
        /// </summary>
        private static readonly Type TypeOfInt = typeof(int);
        /// <summary>
        /// short的类型
        /// </summary>
        private static readonly Type TypeOfShort = typeof(short);
        /// <summary>
        /// long的类型
        /// </summary>
        private static readonly Type TypeOfLong = typeof(long);

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="connectionString">数据库连接字符串。协议://用户名:密码@主机:端口/库名</param>
        public MySqlDataProviderBase(string connectionString)
        {
            // No connection is opened here. The string is only stored until a derived
            // OpenConnection uses it.
            _connectionString = connectionString;
        }

        /// <summary>
        /// 打开连接(下层必须实现)
        /// </summary>
        protected abstract void OpenConnection();
        /// <summary>
        /// 创建一个参数
        /// 可指定类型
        /// </summary>
        /// <param name="name">参数名</param>
        /// <param name="dbType">数据类型</param>
        /// <param name="value">参数值</param>
        /// <returns>参数</returns>
        protected abstract IDbDataParameter CreateDataParameter(string name, Enum dbType, object value);
        /// <summary>
        /// 创建一个参数
        /// 不指定类型
        /// </summary>
        /// <param name="name">参数名</param>
        /// <param name="value">参数值</param>
        /// <returns></returns>
        protected abstract IDbDataParameter CreateDataParameter(string name, object value);
        /// <summary>
        /// 创建一个命令（下层必须实现）
        /// </summary>
        /// <returns>操作数据库的类</returns>
        protected abstract IDbCommand CreateCommand();
        /// <summary>
        /// 关闭连接（下层必须实现）
        /// </summary>
        protected abstract void CloseConnection();
        /// <summary>
        /// 追加分页SQL（下层必须实现）
        /// </summary>
        /// <param name="pageSize">每页大小</param>
        /// <param name="pageIndex">页号</param>
        /// <param name="sql">原始SQL</param>
        /// <returns>分页SQL</returns>
        protected abstract string AppendPagingSQL(int pageSize, int pageIndex, string sql, SortCondition sort);

        #region 中间实现类，处理SQL参数的匹配替换，和查询结果的绑定
        /// <summary>
        /// Uppercases the whole SQL, quoted literals included, and then appends the text of each
        /// criteria entry marked NoParam to the end. For example, "select * from t where 1=1" with
        /// a NoParam value " and a=1" becomes "SELECT * FROM T WHERE 1=1 and a=1", and the appended
        /// text keeps its own case.
        /// </summary>
        protected string AppendCriteria(string sql, ref ICriteria criteria)
        {
            // The uppercasing happens even when criteria is null. Everything that ExecuteList
            // passes on is therefore upper case, and later property lookups use IgnoreCase so that
            // placeholders still resolve.
            string sqlString = sql.ToUpper();
            if (criteria == null) { return sqlString; }
            Hashtable htType = criteria.ListType();
            Hashtable htList = criteria.List();
            foreach (DictionaryEntry de in htType)
            {
                if ((CriteriaType)de.Value == CriteriaType.NoParam)
                {
                    // The entry is removed from the table returned by List(), so that the later
                    // criteria pass in AnalyseSQL does not treat it as a condition or query value.
                    sqlString += htList[de.Key].ToString();
                    htList.Remove(de.Key);
                }
            }
            return sqlString;
        }
        /// <summary>
        /// 分析SQL语句,返回替换了字段条件和空条件后的SQL
        /// 匹配"/*{NOTNULL PropName}PropName NotName = #{PropName}*/"
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="arg">输入的参数对象</param>
        /// <returns>SQL语句</returns>
        protected virtual string AnalyseSQL(string sql, object arg, ICriteria criteria)
        {
            // With no argument object the SQL is returned untouched. Extension blocks then remain
            // in the text as SQL comments, the criteria are ignored and the trailing-comma cleanup
            // at the end does not run.
            if (arg == null) { return sql; }
            string String2Do = sql;

            //正则匹配将要转换的SQL片段
            MatchCollection exCollection = Regex.Matches(String2Do, REX_SQL_EX);
            Type type = arg.GetType();
            string strMatchField = null;
            PropertyInfo prop = null;

            // ht holds the criteria values and htType their CriteriaType. Both stay null when
            // criteria is null, and the criteria block below is guarded by the same null test.
            Hashtable ht = null;
            Hashtable htType = null;
            if (criteria != null)
            {
                ht = criteria.List();
                htType = criteria.ListType();
            }

            // The matches are collected from the SQL before any replacement. Each block is
            // rewritten with string.Replace, so two identical block texts are both handled on the
            // first match, and the second match then finds nothing left to replace.
            foreach (Match m in exCollection)
            {
                // REX_SQL_EX captures the command word in group 1, the property name in group 2
                // and the block body in group 3. The body may not contain '/' or '*'.
                strMatchField = m.Groups[2].Value;
                prop = type.GetProperty(strMatchField, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
                // Every block must name a public instance property of the argument, matched
                // without regard to case. Otherwise CodingException is thrown, even when criteria
                // holds a value for that name.
                if (prop == null) { throw new CodingException("找不到SQL定义中名为" + strMatchField + "的输入参数", CodingExceptionType.MissingParameter); }
                switch (m.Groups[1].Value)
                {
                    //非空字段
                    case EX_COMM_NOT_NULL:
                        if (IsNull(prop, arg))
                        {
                            String2Do = String2Do.Replace(m.Groups[0].Value, string.Empty);
                        }
                        else
                        {
                            String2Do = String2Do.Replace(m.Groups[0].Value, m.Groups[3].Value);
                        }
                        break;
                    //其它不支持的扩展语法
                    default:
                        // Only NOTNULL is understood, and any other command word stops the
                        // analysis. The exception message carries the group-2 property name, not
                        // the command word.
                        throw new CodingException("未被支持的扩展语法:" + strMatchField, CodingExceptionType.NoSupportedGrammar);
                }

                if (criteria != null)
                {
                    // Hashtable.Contains is case-sensitive. A criteria key matches only when it is
                    // spelled exactly like the block's property name, which is upper case when the
                    // call comes through ExecuteList.
                    if (ht.Contains(strMatchField))
                    {
                        CriteriaType flag = (CriteriaType)htType[strMatchField];
                        // For a Condition entry, the code looks for the literal text built from
                        // CONDITON_STR, for instance "NAME = @NAME" with a prefix of "@". Every
                        // occurrence of that text is replaced by the criteria value's string form.
                        if (flag == CriteriaType.Condition)
                            String2Do = String2Do.Replace(string.Format(CONDITON_STR, strMatchField, PRE_PARAM),
                                ht[strMatchField].ToString());
                        else if (flag == CriteriaType.Query)
                        {
                            // For a Query entry, the name is replaced by the criteria value
                            // wherever it follows a space or a comma. After a comma, a comma is
                            // also appended after the value, and REX_SQL_INSERT removes that comma
                            // again when it ends up just before ')'.
                            Regex reg0 = new Regex(" " + strMatchField);
                            Regex reg1 = new Regex("," + strMatchField);
                            Regex reg2 = new Regex(strMatchField + " ");
                            String2Do = reg0.Replace(String2Do, " " + ht[strMatchField].ToString());
                            String2Do = reg1.Replace(String2Do, "," + ht[strMatchField].ToString() + ",");
                            String2Do = reg2.Replace(String2Do, strMatchField + " ");
                        }
                    }
                }
            }
            // Removes a comma that is followed only by whitespace before ')'. The statement
            // "values (#{a},#{b},)" becomes "values (#{a},#{b})", so templates can leave a
            // trailing comma after optional blocks. The cleanup applies anywhere in the SQL, not
            // only in INSERT statements.
            Regex re = new Regex(REX_SQL_INSERT);
            String2Do = re.Replace(String2Do, ")");
            return String2Do.ToString();
        }

        /// <summary>
        /// 判定某个属性值是否为空
        /// </summary>
        /// <param name="prop">属性</param>
        /// <param name="arg">参数对象</param>
        /// <returns>空，true；非空，false</returns>
        protected bool IsNull(PropertyInfo prop, object arg)
        {
            // The runtime value decides emptiness. null, DateTime.MinValue, "" and zero decimal,
            // int, short or long all count as empty. Every other type, such as bool, double or
            // Guid, is empty only when it is null.
            object o = prop.GetValue(arg, null);

            #region 属性值为null视为空
            if (prop.GetValue(arg, null) == null)
            {
                return true;
            }
            #endregion

            #region 属性类型为string等类型判断为空
            // o is non-null here. The branch is chosen by its runtime type rather than by the
            // declared property type, so a nullable int holding 0 is boxed as int and counts as
            // empty.
            Type type = o.GetType();
            if (type.Equals(TypeOfDateTime) && DateTime.MinValue.Equals((DateTime)o))
            {
                return true;
            }
            else if (type.Equals(TypeOfString) && string.Empty == (string)o)
            {
                return true;
            }
            else if (type.Equals(TypeOfDecimal) && decimal.Zero == (decimal)o)
            {
                return true;
            }
            else if (type.Equals(TypeOfInt) && default(int) == (int)o)
            {
                return true;
            }
            else if (type.Equals(TypeOfShort) && default(short) == (short)o)
            {
                return true;
            }
            else if (type.Equals(TypeOfLong) && default(long) == (long)o)
            {
                return true;
            }
            #endregion

            return false;
        }

        /// <summary>
        /// 绑定传入的SQL参数和SQL语句
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="arg">输入的参数对象</param>
        /// <returns>参数</returns>
        protected IDbDataParameter[] BindParametersToSQL(ref string sql, object arg)
        {
            // A null argument produces no parameters, and every placeholder is left in the SQL as
            // written.
            if (arg == null) { return new IDbDataParameter[0]; }
            ArrayList paraAryL = new ArrayList();
            Type type = arg.GetType();
            // REX_SQL_PARAM comes from the derived class, and its group 1 is taken as the
            // placeholder name. The collection is built before any rewriting, so a placeholder
            // used twice yields two matches.
            MatchCollection paraCollection = Regex.Matches(sql, REX_SQL_PARAM);
            List<string> lstDatetime = new List<string>() { "MM", "MI", "SS" };
            PropertyInfo prop = null;
            foreach (Match m in paraCollection)
            {
                string strMatchField = m.Groups[1].Value;
                // A placeholder named MM, MI or SS, in any case, is left in the SQL exactly as
                // written and receives no parameter.
                if (lstDatetime.Contains(strMatchField.ToUpper()))
                {
                    continue;
                }
                // Replaces every occurrence of this placeholder text with prefix plus name. A
                // repeated placeholder therefore also adds a second parameter of the same name,
                // which BindToCommand drops.
                sql = sql.Replace(m.Groups[0].Value, PRE_PARAM + strMatchField);
                // A simple-typed argument is the value of the only placeholder. The count includes
                // skipped MM/MI/SS matches and repeated placeholders, so the argument 5 with "ID =
                // #{id}" binds one parameter, while the same argument with "#{id} OR #{id}"
                // throws.
                if (IsSimpleType(type))
                {
                    if (paraCollection.Count == 1)
                    {
                        object value = arg;
                        IDbDataParameter parameter = CreateDataParameter(PRE_PARAM + strMatchField, value);
                        paraAryL.Add(parameter);
                        return (IDbDataParameter[])paraAryL.ToArray(typeof(IDbDataParameter));
                    }
                    else
                    {
                        throw new ArgumentException("Sql中对应的字段和传入的参数个数不相符！");
                    }

                }
                // The lookup first tries a property with the placeholder's name, ignoring case. It
                // then falls back to the case-sensitive property "Value" plus the number of
                // parameters added so far plus one. With #{a},#{b} and no matching names, a reads
                // Value1 and b reads Value2, and skipped MM/MI/SS placeholders do not advance the
                // count.
                prop = type.GetProperty(strMatchField, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance) ?? type.GetProperty("Value" + (paraAryL.Count + 1)); // ClassLibrary.PackClass.ParamObject: values in placeholder order
                if (prop == null)
                {
                    throw new ArgumentException(strMatchField + "未绑定值");
                }
                //获取属性对应的DbType
                object objValue = prop.GetValue(arg, null);
                // If the property carries an IDbTypeAttribute, its Value fixes the database type
                // of the parameter. Otherwise the derived CreateDataParameter decides the type
                // from the value.
                object[] attributes = prop.GetCustomAttributes(typeof(IDbTypeAttribute), false);
                IDbDataParameter parameter2;
                if (attributes.Length == 0)
                {
                    //不设置DbType
                    parameter2 = CreateDataParameter(PRE_PARAM + strMatchField, objValue);
                }
                else
                {
                    IDbTypeAttribute attrib = (IDbTypeAttribute)attributes[0];
                    parameter2 = CreateDataParameter(PRE_PARAM + strMatchField, attrib.Value, objValue);
                }
                paraAryL.Add(parameter2);
            }
            return (IDbDataParameter[])paraAryL.ToArray(typeof(IDbDataParameter));
        }
        /// <summary>
        /// 绑定传入的参数和存储过程调用语句
        /// </summary>
        /// <param name="arg">输入参数实体对象</param>
        /// <param name="resultList">存储过程返回的参数</param>
        /// <returns>传入的参数的反射类型</returns>
        private IDbDataParameter[] BindProcedureParameters(object arg, ref ArrayList resultList)
        {
            // Turns every public instance property of the argument into a parameter, named with
            // the prefix plus the exact property name. The SQL is not consulted, so the procedure
            // must accept every property of the argument.
            if (arg == null) { return new IDbDataParameter[0]; }
            Type type = arg.GetType();

            PropertyInfo[] props = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            ArrayList AryL = new ArrayList();
            IDbDataParameter[] paras = new IDbDataParameter[props.Length];
            foreach (PropertyInfo prop in props)
            {
                object[] attributes = prop.GetCustomAttributes(typeof(IDbTypeAttribute), false);
                object[] atb = prop.GetCustomAttributes(typeof(ParameterDirectionAttribute), false);

                string ParaFiled = prop.Name;
                object objValue = prop.GetValue(arg, null);
                // Each property must carry a ParameterDirectionAttribute, even one that is
                // input-only. A missing attribute throws, and the properties checked before it are
                // not used.
                if (atb.Length == 0)
                {
                    throw new ArgumentException(prop.Name + "未设置ParameterDirectionAttribute属性");
                }
                IDbDataParameter parameter;
                if (attributes.Length == 0)
                {
                    parameter = CreateDataParameter(this.PRE_PARAM + ParaFiled, objValue);
                }
                else
                {
                    IDbTypeAttribute attr = (IDbTypeAttribute)(attributes[0]);
                    parameter = CreateDataParameter(this.PRE_PARAM + ParaFiled, attr.Value, objValue);
                }

                ParameterDirectionAttribute pValue = (ParameterDirectionAttribute)atb[0];
                parameter.Direction = (ParameterDirection)pValue.Value;
                // Only pure Output parameters receive a 1000-character size and are collected in
                // resultList for ConvertResultToProcedureObject. InputOutput and ReturnValue
                // parameters are sent, but their results are not mapped back.
                if (parameter.Direction == ParameterDirection.Output)
                {
                    parameter.Size = 1000;
                    resultList.Add(parameter);
                }
                AryL.Add(parameter);
            }
            return (IDbDataParameter[])AryL.ToArray(typeof(IDbDataParameter));
        }
        /// <summary>
        /// 将参数绑定至SQL
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="arg">输入的参数对象</param>
        /// <returns>SQL对象</returns>
        protected virtual IDbCommand BindToCommand(string sql, object arg, ICriteria criteria)
        {
            // AnalyseSQL must run before placeholder binding. Placeholders inside NOTNULL blocks
            // that were removed are then gone from the text, so no parameters are created for
            // empty values.
            string sqlString = AnalyseSQL(sql, arg, criteria);                 //分析SQL语句
            IDbDataParameter[] param = BindParametersToSQL(ref sqlString, arg);//绑定传入的SQL参数和SQL语句
            IDbCommand command = CreateCommand();                              //创建一个数据库命令
            // GetDataBaseExeSql is applied to the fully rewritten SQL, after the placeholders have
            // become prefixed parameter names.
            command.CommandText = GetDataBaseExeSql(sqlString);                //设置命令
            command.Connection = Connection;
            foreach (var item in param)
            {
                // Parameters sharing a name come from the same property and carry the same value,
                // so keeping only the first one loses nothing.
                if (!command.Parameters.Contains(item.ParameterName))
                {
                    command.Parameters.Add(item);
                }
            }
            return command;                                                    //将参数类对象和SQL对象进行绑定
        }
        /// <summary>
        /// This hook lets a derived class adjust the final SQL text, and here it returns the text
        /// unchanged. BindToCommand, ExecuteObject(SQLType, ...) and ExecuteFormatSQL call it, and
        /// the ExecuteObject path calls it twice on the same text.
        /// </summary>
        protected virtual string GetDataBaseExeSql(string sql)
        {
            return sql;
        }
        /// <summary>
        /// 将参数绑定至存储过程的SQL
        /// </summary>
        /// <param name="proName"></param>
        /// <param name="arg">输入的参数对象</param>
        /// <param name="resultList">存储过程返回的参数</param>
        /// <returns>SQL对象</returns>
        private IDbCommand BindToProcedureCommand(string proName, object arg, ref ArrayList resultList)
        {
            // The procedure name is used as the command text, with no analysis or placeholder
            // rewriting. The callers set CommandType.StoredProcedure and the transaction
            // afterwards.
            IDbDataParameter[] param = BindProcedureParameters(arg, ref resultList);                //绑定传入的SQL参数和SQL语句
            IDbCommand command = CreateCommand();           //创建一个数据库命令
            command.CommandText = proName;   //设置命令
            command.Connection = Connection;
            foreach (IDataParameter p in param)           //将参数添加到命令中
            {
                command.Parameters.Add(p);
            }
            return command;                                 //将参数类对象和SQL对象进行绑定
        }

        /// <summary>
        /// Wraps the query as a derived table and orders it by the uppercased field list. Fields
        /// {"name","id"} with IsAsc false give "SELECT * FROM ( sql ) tmp ORDER BY NAME,ID DESC".
        /// In SQL the single direction word applies only to the last field, so the earlier fields
        /// sort ascending.
        /// </summary>
        protected string AppendSortSQL(string sql, SortCondition sort)
        {
            // A null sort, or one without fields, leaves the SQL unchanged.
            if (sort == null || sort.Fields == null || sort.Fields.Length == 0) return sql;
            string fields = string.Empty;
            foreach (string f in sort.Fields)
            {
                if (!string.IsNullOrEmpty(fields)) fields += ",";

                fields += f;
            }
            fields = fields.ToUpper();

            string asc = (sort.IsAsc == false && sort != null) ? "DESC" : "ASC";

            return string.Format(@"SELECT * FROM ( {0} ) tmp ORDER BY {1} {2}", sql, fields, asc);
        }

        /// <summary>
        /// 将DataReader转换为T[]类型
        /// </summary>
        /// <param name="ret">用户自定义类型的Class</param>
        /// <param name="reader">SQL执行结果</param>
        /// <returns>查询结果T[]。长度为反射类型数组的长度。T[0]为表结构</returns>
        private object[] ConvertDataReaderToObjects(Type ret, IDataReader reader)
        {
            // Maps every reader row onto the caller's type and closes the reader once the rows are
            // read. A simple type takes the first column of each row. Any other type is created
            // through its parameterless constructor, and its properties are filled from columns
            // with the same name.
            ArrayList resultList = new ArrayList();
            object objInstance;
            PropertyInfo prop;
            //获取列名称数组
            int fieldCount = reader.FieldCount;
            string[] fieldName = new string[fieldCount];
            for (int i = 0; i < fieldCount; i++)
            {
                // Column names are used as they are, because ConvertFieldNameToPropertyName
                // returns its input unchanged.
                fieldName[i] = ConvertFieldNameToPropertyName(reader.GetName(i));
            }
            //将SQL执行结果绑定至T类型数组
            while (reader.Read())
            {
                //如果泛型T的类型为基本类型，则直接将每行查询结果的第一列赋予该类型数组
                if (IsSimpleType(ret))
                {
                    // A row is skipped only when the result has no columns. Any columns after the
                    // first are ignored for simple types.
                    if (fieldCount > 0)
                    {
                        // A database NULL read into a value type becomes that type's default, for
                        // example 0 for int. Any other value goes through Convert.ChangeType, so
                        // "12" read into int gives 12.
                        objInstance = reader.IsDBNull(0) && ret.IsValueType ? Activator.CreateInstance(ret) : Convert.ChangeType(reader.GetValue(0), ret);
                        resultList.Add(objInstance);
                    }
                    continue;
                }

                objInstance = ret.Assembly.CreateInstance(ret.FullName);
                for (int i = 0; i < fieldCount; i++)
                {
                    // This lookup is case-sensitive and drops any '@' from the column name. A
                    // column "AGE" does not fill a property "Age", and columns without a matching
                    // property are ignored.
                    prop = ret.GetProperty(fieldName[i].Replace("@", ""));
                    if (prop != null)
                    {
                        // A NULL column sets a string property to "" and leaves any other property
                        // at its constructed value.
                        if (!reader.IsDBNull(i))
                        {
                            if (prop.PropertyType == typeof(decimal))
                            {
                                prop.SetValue(objInstance, Convert.ToDecimal(reader.GetValue(i)), null);
                            }
                            else if (prop.PropertyType == typeof(int))
                            {
                                prop.SetValue(objInstance, Convert.ToInt32(reader.GetValue(i)), null);
                            }
                            else if (prop.PropertyType == typeof(string))
                            {
                                prop.SetValue(objInstance, reader.GetValue(i).ToString(), null);
                            }
                            else
                            {
                                // Nullable properties are converted to their underlying type, so a
                                // BIGINT column can fill a long? property. A conversion that fails
                                // throws, and ExecuteList then wraps the error.
                                prop.SetValue(objInstance, Convert.ChangeType(reader.GetValue(i), Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType), null);
                            }

                        }
                        else if (prop.PropertyType == typeof(string))
                        {
                            prop.SetValue(objInstance, string.Empty, null);
                        }
                    }
                }
                resultList.Add(objInstance);
            }
            reader.Close();
            // Simple types come back as an object[] of boxed values. Other types come back as an
            // array of the real type, returned as object[], so callers can cast the result to that
            // type's array.
            if (IsSimpleType(ret))
            {
                return resultList.ToArray();
            }
            return (object[])resultList.ToArray(ret);
        }
        private object ConvertResultToProcedureObject(Type ret, ArrayList resultList)
        {
            // Creates a new instance of ret and copies each collected output parameter into the
            // property with the parameter's name, with '@' removed. Matching therefore works only
            // when the prefix is '@' or there is none.
            object objInstance = ret.Assembly.CreateInstance(ret.FullName);
            IDataParameter parameter;
            PropertyInfo prop;
            for (int i = 0; i < resultList.Count; i++)
            {
                parameter = (IDataParameter)resultList[i];
                prop = ret.GetProperty(parameter.ParameterName.Replace("@", ""));
                if (prop != null)
                {
                    // The value is stored as its string form, so every target property must be of
                    // type string. A null Value cannot be converted, while DBNull becomes "".
                    prop.SetValue(objInstance, parameter.Value.ToString(), null);
                }
            }
            return objInstance;
        }
        /// <summary>
        /// 将DataReader转换为DataTalbe类型
        /// </summary>
        /// <param name="reader">SQL执行结果</param>
        /// <returns>查询结果DataTable</returns>
        private DataTable ConvertDataReaderToDataTable(IDataReader reader)
        {
            // Builds one DataTable column per reader column, using the reader's name and field
            // type, and copies every row. Duplicate column names fail in Columns.Add. Any failure
            // is rethrown as a DatabaseException that carries only the message.
            DataTable result = new DataTable();
            try
            {
                int fieldCount = reader.FieldCount;
                //建立结果DataTable的表头
                for (int i = 0; i < fieldCount; i++)
                {
                    result.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                }
                //将SQL执行结果绑定至DataTable
                while (reader.Read())
                {
                    DataRow dr = result.NewRow();
                    for (int i = 0; i < fieldCount; i++)
                    {
                        dr[i] = reader.GetValue(i);
                    }
                    result.Rows.Add(dr);
                }
                reader.Close();
            }
            catch (Exception e)
            {
                throw new DatabaseException(e.Message);
            }

            return result;
        }
        /// <summary>
        /// 将字段名称转换为属性名称
        /// </summary>
        /// <param name="fieldName">字段名称</param>
        /// <returns>属性名称</returns>
        private string ConvertFieldNameToPropertyName(string fieldName)
        {
            // Column names map to property names unchanged. This is the single place where a
            // naming rule between columns and properties could be applied.
            string newFieldName = string.Empty;
            newFieldName = fieldName;
            return newFieldName;
        }
        /// <summary>
        /// 判断是否为简单类型
        /// </summary>
        /// <param name="t">类型</param>
        /// <returns>是否为简单类型</returns>
        private bool IsSimpleType(Type t)
        {
            // Types listed here are bound as a single value, not as objects with properties.
            // DateTime, Guid, UInt32 and nullable types are not listed, so they take the
            // property-by-property path in ConvertDataReaderToObjects and BindParametersToSQL.
            return (typeof(string) == t || typeof(Int32) == t || typeof(float) == t || typeof(double) == t || typeof(decimal) == t || typeof(bool) == t || typeof(char) == t || typeof(sbyte) == t || typeof(byte) == t || typeof(Int16) == t || typeof(UInt16) == t || typeof(Int64) == t || typeof(UInt64) == t);
        }
        #endregion

        #region 进行数据库操作(DDL,DML,Procedure,DQL等)，返回结果的方法
        /// <summary>
        /// 将SQL片段组装成SQL语句
        /// </summary>
        /// <param name="sql">SQL片段</param>
        /// <param name="arg">参数对象</param>
        /// <returns>执行受影响的行数</returns>
        public int ExecuteNonQuery(string sql, object arg)
        {
            // Runs one statement without criteria and returns the affected-row count from the
            // provider. AppendCriteria is not called, so unlike ExecuteList the SQL keeps its
            // original case.
            DateTime dtStart = DateTime.Now;
            int result = -1;
            IDbCommand cmd = null;
            try
            {
                OpenConnection();                                        //连接数据库
                // Binding happens after the connection is opened, so that the command can take the
                // current Connection.
                cmd = this.BindToCommand(sql, arg, null);          //绑定SQL
                // Joins the active transaction if there is one. Otherwise _transaction is null and
                // the statement runs on its own.
                cmd.Transaction = _transaction;
                result = cmd.ExecuteNonQuery();
                _queriesCnt++;
            }
            catch (Exception ex)
            {
                mon.SendMsg_sql(ex.Message + "#" + sql, 5, dtStart, DateTime.Now, arg);
                // The command is attached to the exception when binding got that far. A failure
                // during OpenConnection or binding carries only the message.
                if (cmd != null) throw new DatabaseException(ex.Message, cmd);
                throw new DatabaseException(ex.Message);
            }
            finally
            {
                CloseConnection();
                // The finally block also runs after a failure, so a failed call sends both the
                // error message (5) and this message (2).
                mon.SendMsg_sql(sql, 2, dtStart, DateTime.Now, arg);
            }
            return result;
        }

        /// <summary>
        /// 批量插入,通常指定tableName和csv文件对插入顺序有要求的提供columnsOrder参数
        /// </summary>
        /// <param name="tableName">表名称</param>
        /// <param name="columnRowData">字段名称及其值</param>
        /// <param name="len">行数</param>
        /// <returns>受影响的行数</returns>
        public int BatchInsert(string tableName, Dictionary<string, object> columnRowData, int len)
        {

            // Inserts len rows into tableName. Each dictionary key is a column name, and each
            // value must be an array holding at least len elements, with element i going to row i.
            // With columns a and b and a prefix of "@", the statement is "INSERT INTO t (a,b)
            // VALUES (@a,@b)".
            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentException("必须指定批量插入的表名称", "tableName");
            }
            if (columnRowData == null || columnRowData.Count < 1)
            {
                throw new ArgumentException("必须指定批量插入的字段名称", "columnRowData");
            }
            int result = 0;
            string[] columnArrary = columnRowData.Keys.ToArray();
            StringBuilder sb = new StringBuilder();
            if (columnRowData.Count > 0)
            {
                sb.AppendFormat("INSERT INTO {0} (", tableName);
                sb.Append(string.Join(",", columnArrary));
                sb.Append(") VALUES (");
                // The key list is joined with a comma and the prefix, so every column gets one
                // prefixed parameter slot, in dictionary order.
                sb.Append(PRE_PARAM + string.Join("," + PRE_PARAM, columnArrary));
                sb.Append(")");
                this.OpenConnection();
                MySqlCommand cmd = new MySqlCommand();
                // The derived connection must be a MySqlConnection, or the cast throws before any
                // row is written.
                cmd.Connection = (MySqlConnection)this.Connection;
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = sb.ToString();
                cmd.CommandTimeout = this.TimeOutSce;
                foreach (string col in columnArrary)
                {
                    // The parameter type comes from the array type of the column as a whole, not
                    // from its elements. Parameters are named with the bare column name, and the
                    // loop below looks them up by that name.
                    MySqlDbType mysqlType = GetMySqlDbType(columnRowData[col]);
                    MySqlParameter parm = new MySqlParameter(col, mysqlType);
                    parm.Direction = ParameterDirection.Input;
                    parm.MySqlDbType = mysqlType;
                    parm.Value = columnRowData[col];
                    cmd.Parameters.Add(parm);
                }
                // This method starts its own transaction on the connection and does not use
                // _transaction or the timeout timer.
                MySqlTransaction transaction = ((MySqlConnection)this.Connection).BeginTransaction();
                try
                {
                    cmd.Transaction = transaction;
                    // The same command is reused for every row, with only the parameter values
                    // reassigned. A len of 0 executes nothing, commits, and returns 0.
                    for (int i = 0; i < len; i++)
                    {
                        foreach (string col in columnArrary)
                        {
                            cmd.Parameters[col].Value = ((Array)columnRowData[col]).GetValue(i);
                        }
                        result += cmd.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Any failure rolls back every row inserted so far, and the exception is
                    // thrown again.
                    transaction.Rollback();
                    throw ex;
                }
                finally
                {
                    // The connection is closed directly here rather than through CloseConnection,
                    // both on success and on failure.
                    if (this.Connection != null)
                    {
                        this.Connection.Close();
                    }
                }
            }

            return result;

        }

        public int BatchInsert(List<BatchDMLParameter> batchInsertParameterList)
        {
            // Runs every entry's statement once per row, inside a single new transaction that
            // commits only after all entries succeed. The result is the sum of affected rows over
            // all entries.
            if (batchInsertParameterList == null)
            {
                throw new ArgumentException("必须指定", "batchInsertParameterList");
            }
            int result = 0;
            this.OpenConnection();
            MySqlTransaction transaction = ((MySqlConnection)this.Connection).BeginTransaction();
            try
            {
                string rSQL = string.Empty;
                List<string> lstDatetime = new List<string>() { "MM", "MI", "SS" };
                foreach (BatchDMLParameter insertParameter in batchInsertParameterList)
                {
                    rSQL = insertParameter.rSQL;
                    Dictionary<string, object> columnRowData = insertParameter.fieldValueInfoList;
                    int len = insertParameter.Len;

                    // An entry with empty SQL or without columns ends the whole batch, including
                    // the entries that have already executed.
                    if (string.IsNullOrEmpty(rSQL))
                    {
                        transaction.Rollback();
                        throw new ArgumentException("必须指定DML语句", "rSQL");
                    }
                    if (columnRowData == null || columnRowData.Count < 1)
                    {
                        transaction.Rollback();
                        throw new ArgumentException("必须指定批量插入的字段名称", "columnRowData");
                    }
                    // Placeholders are rewritten the same way as in BindParametersToSQL, and MM,
                    // MI and SS are again skipped. The rewritten text is stored back into the
                    // entry's rSQL, so the caller's objects keep the prefixed form after the call.
                    MatchCollection paraCollection = Regex.Matches(insertParameter.rSQL, REX_SQL_PARAM);
                    foreach (Match m in paraCollection)
                    {
                        string strMatchField = m.Groups[1].Value;
                        if (lstDatetime.Contains(strMatchField.ToUpper()))
                        {
                            continue;
                        }
                        insertParameter.rSQL = insertParameter.rSQL.Replace(m.Groups[0].Value, PRE_PARAM + strMatchField);
                    }
                    rSQL = insertParameter.rSQL;
                    string[] columnArrary = columnRowData.Keys.ToArray();
                    if (columnRowData.Count > 0)
                    {
                        // Each row gets a new command. Every dictionary key becomes a parameter
                        // named with the prefix plus the key, whether or not the SQL uses it, and
                        // element i of each array is the value for row i.
                        for (int i = 0; i < len; i++)
                        {

                            MySqlCommand cmd = new MySqlCommand();
                            cmd.Connection = (MySqlConnection)this.Connection;
                            cmd.CommandType = CommandType.Text;
                            cmd.CommandText = insertParameter.rSQL;
                            cmd.CommandTimeout = this.TimeOutSce;
                            foreach (var col in columnRowData)
                            {
                                MySqlDbType mysqlType = GetMySqlDbType(col.Value);
                                MySqlParameter parm = new MySqlParameter(PRE_PARAM + col.Key, mysqlType);
                                parm.Direction = ParameterDirection.Input;
                                parm.MySqlDbType = mysqlType;
                                parm.Value = ((Array)col.Value).GetValue(i);
                                cmd.Parameters.Add(parm);
                            }
                            cmd.Transaction = transaction;
                            result = result + cmd.ExecuteNonQuery();
                        }
                    }
                }
                // The commit is reached only after every entry and every row has executed, so the
                // batch either applies completely or not at all.
                transaction.Commit();
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                throw ex;
            }
            finally
            {
                if (this.Connection != null)
                {
                    this.Connection.Close();
                }
            }
            return result;

        }

        /// <summary>
        /// Chooses the MySQL type from the array type of a whole column. Both int[] and short[] map
        /// to Int32, double[] and float[] map to Decimal, and any unlisted array, such as int?[],
        /// falls back to VarChar.
        /// </summary>
        private static MySqlDbType GetMySqlDbType(object value)
        {
            var type = MySqlDbType.VarChar;
            if (value is string[])
            {
                type = MySqlDbType.VarChar;
            }
            else if (value is DateTime[])
            {
                type = MySqlDbType.DateTime;
            }
            else if (value is int[] || value is short[])
            {
                type = MySqlDbType.Int32;
            }
            else if (value is long[])
            {
                type = MySqlDbType.Int64;
            }
            else if (value is decimal[] || value is double[] || value is float[])
            {
                type = MySqlDbType.Decimal;
            }
            else if (value is Guid[])
            {
                type = MySqlDbType.Guid;
            }
            else if (value is bool[] || value is bool?[])
            {
                type = MySqlDbType.Byte;
            }
            else if (value is Byte[] || value is Byte?[] || value is byte[][] || value is byte[][])
            {
                type = MySqlDbType.Blob;
            }
            else if (value is char[])
            {
                type = MySqlDbType.VarChar;
            }
            else if (value is StringBuilder[])
            {
                type = MySqlDbType.Text;
            }
            return type;
        }

        /// <param name="ret">用户自定义类。该类的属性由查询结果集的列来确定。类型为基本类型时，结果集的行数和列数必须确定为1。</param>
        /// <param name="sql">SQL名称</param>
        /// <param name="arg">参数对象</param>
        /// <returns>按照自定义类来绑定的查询结果行</returns>
        public object ExecuteObject(Type ret, string sql, object arg)
        {
            // Reads all rows through ExecuteList, with -1 for both paging arguments, and returns
            // the first row or null when there are none. The extra rows are fetched and then
            // discarded.
            Object[] arrayList = ExecuteList(-1, -1, ret, sql, arg);
            if (arrayList.Length != 0)
            {
                return arrayList[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 根据用户自定义类型，将SQL执行结果绑定到自定义类型后返回
        /// </summary>
        /// <param name="ret">用户自定义类。该类的属性由查询结果集的列来确定。类型为基本类型时，结果集的行数和列数必须确定为1。</param>
        /// <param name="sql">SQL片段。应为SELECT查询语句</param>
        /// <param name="arg">参数对象</param>
        /// <returns>按照自定义类来绑定的查询结果行</returns>
        public object[] ExecuteList(Type ret, string sql, object arg)
        {
            // Passes -1 for both paging arguments, the same values that every non-paged overload
            // in this class uses.
            return this.ExecuteList(-1, -1, ret, sql, arg);
        }

        /// <summary>
        /// 根据用户自定义类型，将SQL执行结果绑定到自定义类型后返回
        /// </summary>
        /// <param name="pageSize">每页大小</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="ret">用户自定义类。该类的属性由查询结果集的列来确定。类型为基本类型时，结果集的行数和列数必须确定为1。</param>
        /// <param name="sql">SQL片段。应为SELECT查询语句</param>
        /// <param name="arg">参数对象</param>
        /// <returns>按照自定义类来绑定的查询结果行</returns>
        public object[] ExecuteList(int pageSize, int pageIndex, Type ret, string sql, object arg)
        {
            return this.ExecuteList(pageSize, pageIndex, ret, sql, arg, null);
        }
        /// <summary>
        /// 根据用户自定义类型，将SQL执行结果绑定到自定义类型后返回
        /// </summary>
        /// <param name="pageSize">每页大小</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="ret">用户自定义类。该类的属性由查询结果集的列来确定。类型为基本类型时，结果集的行数和列数必须确定为1。</param>
        /// <param name="sql">SQL片段。应为SELECT查询语句</param>
        /// <param name="arg">参数对象</param>
        /// <returns>按照自定义类来绑定的查询结果行</returns>
        public object[] ExecuteList(int pageSize, int pageIndex, Type ret, string sql, object arg, SortCondition sort)
        {
            return this.ExecuteList(pageSize, pageIndex, ret, sql, arg, null, sort);
        }

        /// <summary>
        /// Works in this order: open the connection, uppercase the SQL and append NoParam criteria,
        /// apply paging, then resolve the extension blocks and bind the parameters. Paging
        /// therefore wraps SQL that still contains unresolved blocks and placeholders.
        /// </summary>
        public object[] ExecuteList(int pageSize, int pageIndex, Type ret, string sql, object arg, ICriteria criteria, SortCondition sort)
        {
            object[] result;
            IDbCommand cmd = null;
            DateTime dtStart = DateTime.Now;
            string pagingSql = string.Empty;
            try
            {
                OpenConnection();                                             //连接数据库
                //排序sql
                string criteriaSql = AppendCriteria(sql, ref criteria);                     //制作按条件查询的SQL   
                //制作分页SQL
                pagingSql = AppendPagingSQL(pageSize, pageIndex, criteriaSql, sort);
                CommandBehavior cb = CommandBehavior.Default;                    //打开游标
                cmd = BindToCommand(pagingSql, arg, criteria);                               //绑定SQL
                cmd.Transaction = _transaction;
                IDataReader reader = cmd.ExecuteReader(cb);                      //执行SQL
                result = ConvertDataReaderToObjects(ret, reader);                //将SQL执行结果绑定到自定义类型后返回
                _queriesCnt++;
            }
            catch (Exception e)
            {
                // The error message carries the original SQL, and the exception raised here does
                // not carry the command.
                mon.SendMsg_sql(e.Message + "#" + sql, 5, dtStart, DateTime.Now, arg, criteria, sort);
                throw new DatabaseException(e.Message);
            }
            finally
            {
                CloseConnection();
                // pagingSql is still empty when the failure happened before paging, so in that
                // case this message carries no SQL.
                mon.SendMsg_sql(pagingSql, 1, dtStart, DateTime.Now, arg, criteria, sort);
            }
            return result;
        }
        /// <summary>
        /// 调用存储过程
        /// </summary>
        /// <param name="proName">存储过程名称</param>
        /// <param name="ret">返回的类型名称</param>
        /// <param name="arg">参数</param>
        /// <returns></returns>
        public object ExecuteProcedure(string proName, Type ret, object arg)
        {
            // Runs the procedure with a parameter built from every property of arg. It then
            // returns a new instance of ret whose string properties hold the output parameter
            // values.
            DateTime dtStart = DateTime.Now;
            object result;
            IDbCommand cmd = null;
            try
            {
                OpenConnection();                                                     //连接数据库
                ArrayList resultList = new ArrayList();
                cmd = BindToProcedureCommand(proName, arg, ref resultList);           //绑定SQL
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Transaction = _transaction;
                cmd.ExecuteNonQuery();                                                //执行SQL
                result = ConvertResultToProcedureObject(ret, resultList);             //将返回变量绑定到自定义类型后返回
                _queriesCnt++;
            }
            catch (Exception e)
            {
                mon.SendMsg_sql(e.Message + "#" + proName, 5, dtStart, DateTime.Now, arg);
                if (cmd != null) throw new DatabaseException(e.Message, cmd);
                throw new DatabaseException(e.Message);
            }
            finally
            {
                CloseConnection();
                mon.SendMsg_sql(proName, 3, dtStart, DateTime.Now, arg);
            }
            return result;
        }
        /// <summary>
        /// 调用存储过程
        /// </summary>
        /// <param name="modelInfo">自定义类型</param>
        /// <returns></returns>
        public object ExecuteProcedure(object modelInfo)
        {
            string pSqlName = "";
            string callSqlName = "";
            DateTime dtStart = DateTime.Now;
            // The model type must carry a ModelDescription with ProcName set. When CallProcName is
            // set, it is the procedure that actually runs.
            ModelDescription md = (ModelDescription)Attribute.GetCustomAttribute(modelInfo.GetType(), typeof(ModelDescription));
            if (md == null || string.IsNullOrEmpty(md.ProcName))
                throw new DatabaseException("无法获取该存储过程实体过程名称");
            pSqlName = md.ProcName;
            callSqlName = string.IsNullOrEmpty(md.CallProcName) ? pSqlName : md.CallProcName;
            object result;
            IDbCommand cmd = null;
            try
            {
                OpenConnection();                                                               //连接数据库
                ArrayList resultList = new ArrayList();
                cmd = BindToProcedureCommand(callSqlName, modelInfo, ref resultList);           //绑定SQL
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Transaction = _transaction;
                cmd.ExecuteNonQuery();
                // The outputs go into a new instance of the model's type that has only those
                // properties filled. The model object that was passed in is not changed.
                result = ConvertResultToProcedureObject(modelInfo.GetType(), resultList);       //将返回变量绑定到自定义类型后返回
                _queriesCnt++;
            }
            catch (Exception e)
            {
                mon.SendMsg_sql(e.Message + "#" + callSqlName, 5, dtStart, DateTime.Now, modelInfo);
                if (cmd != null) throw new DatabaseException(e.Message, cmd);
                throw new DatabaseException(e.Message);
            }
            finally
            {
                CloseConnection();
                // The success message names ProcName, while the error message above names the
                // procedure that was actually called.
                mon.SendMsg_sql(pSqlName, 3, dtStart, DateTime.Now, modelInfo);
            }
            return result;
        }
        /// <summary>
        /// 根据参数名称,参数类型,参数值,参数输入输出方向 拆分
        /// 调用存储过程
        /// </summary>
        /// <param name="proName">存储过程名称</param>
        /// <param name="ParamStr">将参数用分号(;)连接起来 如：StrCode,string,123456,IN;IntCode,int,123,OUT;dateCode,date,2007-04-17,IN</param>
        /// <returns>IDbDataParameter[]返回参数数组</returns>
        public IDbDataParameter[] ExecuteProcedure(string proName, string ParamStr)
        {
            // Runs a procedure whose parameters are described in ParamStr and returns only the
            // Output parameters, each holding the value the procedure produced.
            IDbCommand cmd = null;
            IDbDataParameter parameter;
            ArrayList AryL = new ArrayList();
            DateTime dtStart = DateTime.Now;
            try
            {
                OpenConnection();                                      //连接数据库          
                CommandBehavior cb = CommandBehavior.Default;          //打开游标          
                cmd = CreateCommand();
                cmd.CommandText = proName;
                cmd.Connection = Connection;
                // Segments are separated by ';' and their fields by ',', so values cannot contain
                // either character. A segment with fewer than four fields, including the empty one
                // left by a trailing ';', throws and is wrapped in a DatabaseException.
                string[] param = ParamStr.Split(';');
                // An empty ParamStr splits into one empty segment, and this check then skips it,
                // so the procedure is called with no parameters.
                if (ParamStr != null && ParamStr.Length > 0)           //绑定SQL
                {
                    for (int i = 0; i < param.Length; i++)
                    {
                        string[] par = param[i].Split(',');
                        DbType str;
                        object value = par[2];
                        switch (par[1].ToUpper())
                        {
                            // A NUMBER value is parsed as decimal, and an empty one becomes 0. A
                            // malformed number throws and aborts the call.
                            case "NUMBER":
                                str = DbType.Decimal;
                                if (par[2] == "")
                                    value = 0;
                                else
                                    value = decimal.Parse(par[2]);
                                break;
                            case "STRING":
                                str = DbType.String;
                                break;
                            // A DATE value is parsed with DateTime.Parse, and an empty one becomes
                            // today's date at midnight.
                            case "DATE":
                                str = DbType.DateTime;
                                if (par[2] == "" || value == null || string.IsNullOrEmpty(value.ToString()))
                                    value = DateTime.Today;
                                else
                                    value = DateTime.Parse(par[2]);
                                break;
                            // STRING and any unrecognized type word keep the raw text as a string
                            // value.
                            default:
                                str = DbType.String;
                                break;
                        }
                        if (value == DBNull.Value)
                            parameter = CreateDataParameter(PRE_PARAM + par[0], str, value);
                        else
                            parameter = CreateDataParameter(PRE_PARAM + par[0], value);
                        // Only IN, in any case, makes an input parameter. Any other word, INOUT
                        // included, makes an Output parameter with size 1000 that is added to the
                        // returned array.
                        if (par[3].ToUpper() == "IN")
                            parameter.Direction = ParameterDirection.Input;
                        else
                        {
                            parameter.Direction = ParameterDirection.Output;
                            parameter.Size = 1000;
                            AryL.Add(parameter);
                        }
                        cmd.Parameters.Add(parameter);
                    }
                }
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Transaction = _transaction;
                cmd.ExecuteNonQuery();
                _queriesCnt++;
            }
            catch (Exception e)
            {
                mon.SendMsg_sql(e.Message + "#" + proName, 5, dtStart, DateTime.Now, ParamStr);
                if (cmd != null) throw new DatabaseException(e.Message, cmd);
                throw new DatabaseException(e.Message);
            }
            finally
            {
                CloseConnection();
                mon.SendMsg_sql(proName + ":" + ParamStr, 3, dtStart, DateTime.Now);
            }
            IDbDataParameter[] Retval = (IDbDataParameter[])AryL.ToArray(typeof(IDbDataParameter));
            return Retval;
        }
        /// <summary>
        /// 根据SQL返回DataTable
        /// </summary>
        /// <param name="sql">SQL片段。它应为一个SELECT查询语句</param>
        /// <returns>SQL执行结果集
        /// 结果集的列数确定为DataTable的属性数，确定为定义时的顺序
        /// </returns>
        public DataTable ExecuteTable(string sql)
        {
            // Shorthand for an unpaged query with no argument object, so any placeholders stay in
            // the SQL.
            return this.ExecuteTable(-1, -1, sql, null);
        }
        /// <summary>
        /// 根据SQL返回DataTable
        /// </summary>
        /// <param name="sql">SQL片段</param>
        /// <param name="arg">参数对象</param>
        /// <returns>SQL执行结果集
        /// 结果集的列数确定为DataTable的属性数，确定为定义时的顺序
        /// </returns>        
        public DataTable ExecuteTable(string sql, object arg)
        {
            return this.ExecuteTable(-1, -1, sql, arg);
        }
        /// <summary>
        /// 根据SQL返回DataTable
        /// </summary>
        /// <param name="pageSize">每页大小</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="sql">SQL片段。它应为一个SELECT查询语句</param>
        /// <param name="arg">参数对象</param>
        /// <returns></returns>
        public DataTable ExecuteTable(int pageSize, int pageIndex, string sql, object arg)
        {
            return this.ExecuteTable(pageSize, pageIndex, sql, arg, null);
        }
        /// <summary>
        /// 根据SQL返回DataTable
        /// </summary>
        /// <param name="pageSize">每页大小</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="sql">SQL片段。它应为一个SELECT查询语句</param>
        /// <param name="arg">参数对象</param>
        /// <returns></returns>
        public DataTable ExecuteTable(int pageSize, int pageIndex, string sql, object arg, SortCondition sort)
        {
            // Runs the query with paging and returns every row as a DataTable. AppendCriteria is
            // not called here, so the SQL keeps its case and no criteria apply.
            DataTable result;
            IDbCommand cmd = null;
            DateTime dtStart = DateTime.Now;
            try
            {
                OpenConnection();                                          //连接数据库。
                string pagingSql = AppendPagingSQL(pageSize, pageIndex, sql, sort);      //制作分页SQL
                CommandBehavior cb = CommandBehavior.Default;              //打开游标
                // BindToCommand runs after paging, so extension blocks and placeholders are
                // resolved inside the paged SQL.
                cmd = BindToCommand(pagingSql, arg, null);                                 //绑定SQL
                cmd.Transaction = _transaction;
                IDataReader reader = cmd.ExecuteReader(cb);                //执行SQL
                result = ConvertDataReaderToDataTable(reader);             //将SQL执行结果绑定DateTable后返回
                _queriesCnt++;
            }
            catch (Exception e)
            {
                mon.SendMsg_sql(e.Message + "#" + sql, 5, dtStart, DateTime.Now, arg, sort);
                throw new DatabaseException(e.Message);
            }
            finally
            {
                CloseConnection();
                mon.SendMsg_sql(sql, 1, dtStart, DateTime.Now, arg, sort, sort);
            }
            return result;
        }
        /// <summary>
        /// 使用自定义类查询数据库
        /// </summary>
        /// <param name="sqlType">枚举类型（SELECT、UPDATE、INSERT、DELETE）</param>
        /// <param name="modelInfo">自定义类</param>
        /// <returns></returns>
        public ExcuteReturn ExecuteObject(SQLType sqlType, object modelInfo)
        {
            return ExecuteObject(sqlType, -1, -1, modelInfo, null);
        }
        /// <summary>
        /// 使用自定义类查询数据库
        /// </summary>
        /// <param name="sqlType">枚举类型（SELECT、UPDATE、INSERT、DELETE）</param>
        /// <param name="modelInfo">自定义类</param>
        /// <returns></returns>
        public ExcuteReturn ExecuteObject(SQLType sqlType, int pageSize, int pageIndex, object modelInfo)
        {
            return ExecuteObject(sqlType, pageSize, pageIndex, modelInfo, null);
        }
        /// <summary>
        /// 使用自定义类查询数据库
        /// </summary>
        /// <param name="sqlType">枚举类型（SELECT、UPDATE、INSERT、DELETE）</param>
        /// <param name="modelInfo">自定义类</param>
        /// <returns></returns>
        public ExcuteReturn ExecuteObject(SQLType sqlType, int pageSize, int pageIndex, object modelInfo, SortCondition sort)
        {
            // SQLConvert builds the statement and its parameter list from the model object. Each
            // parameter is named with the prefix plus ReflectParam.Name, and the parameter's type
            // is fixed only when an IDbTypeAttribute is present.
            SQLConstruct SQLModel = new SQLConstruct(PRE_PARAM);

            IList<ReflectParam> paraList;
            string executeSQL = SQLModel.SQLConvert(sqlType, modelInfo, out paraList);
            // The paging and the GetDataBaseExeSql hook applied here are applied again inside
            // ExecuteFormatSQL with -1 paging arguments. Derived overrides therefore receive text
            // they may already have processed.
            string sql = this.AppendPagingSQL(pageSize, pageIndex, executeSQL, sort);
            sql = this.GetDataBaseExeSql(sql);
            List<IDataParameter> dbParamList = new List<IDataParameter>();
            foreach (ReflectParam para in paraList)
            {
                if (para.Attr == null)
                {
                    dbParamList.Add(CreateDataParameter(PRE_PARAM + para.Name, para.Value));
                }
                else
                {
                    dbParamList.Add(CreateDataParameter(PRE_PARAM + para.Name, ((IDbTypeAttribute)para.Attr).Value, para.Value));
                }
            }
            return ExecuteFormatSQL(sqlType, sql, modelInfo, dbParamList);
        }

        /// <summary>
        /// 使用格式化sql查询数据库
        /// </summary>
        /// <param name="sqlType"></param>
        /// <param name="sql"></param>
        /// <param name="modelInfo"></param>
        /// <param name="paramList"></param>
        /// <returns></returns>
        public ExcuteReturn ExecuteFormatSQL(SQLType sqlType, string sql, object modelInfo, List<IDataParameter> paramList)
        {
            // Runs SQL that has already been formatted, using the caller's parameter objects
            // unchanged. SELECT and COUNT fill a DataTable. SELECT_TO_LIST also maps the rows onto
            // the model's type. Any other type returns the affected-row count.
            DataTable resultDataTable = null;
            object[] resultList = null;
            int effectRows = 0;
            IDbCommand cmd = null;
            DateTime dtStart = DateTime.Now;
            try
            {
                this.OpenConnection();                                                      //连接数据库
                string executeSQL = AppendPagingSQL(-1, -1, sql, null);
                executeSQL = this.GetDataBaseExeSql(executeSQL);
                CommandBehavior cb = CommandBehavior.Default;                               //打开游标
                cmd = this.CreateCommand();
                cmd.CommandText = executeSQL;
                cmd.Connection = this.Connection;
                // The caller's parameter objects are attached to this command unchanged, so their
                // names must already include the prefix.
                foreach (IDataParameter p in paramList)           //将参数添加到命令中
                {
                    cmd.Parameters.Add(p);
                }
                cmd.Transaction = _transaction;
                if (sqlType == SQLType.SELECT || sqlType == SQLType.SELECT_TO_LIST)
                {
                    IDataReader reader = cmd.ExecuteReader(cb);                             //执行SQL
                    resultDataTable = ConvertDataReaderToDataTable(reader);                 //将SQL执行结果绑定DataTable后返回
                    this.mon.SendMsg_sql(sql, 1, dtStart, DateTime.Now, modelInfo, paramList);
                    // SELECT_TO_LIST needs a non-null modelInfo, because its type decides which
                    // objects are created. Properties are matched to columns ignoring case.
                    if (sqlType == SQLType.SELECT_TO_LIST)
                    {
                        resultList = ConvertDataToList(resultDataTable, modelInfo.GetType());
                    }
                }
                else
                {
                    if (sqlType == SQLType.COUNT)
                    {
                        IDataReader reader = cmd.ExecuteReader(cb);                             //执行SQL
                        resultDataTable = ConvertDataReaderToDataTable(reader);                 //将SQL执行结果绑定DataTable后返回
                        this.mon.SendMsg_sql(sql, 2, dtStart, DateTime.Now, modelInfo, paramList);
                    }
                    else
                    {
                        // Every SQLType other than SELECT, SELECT_TO_LIST and COUNT is run as a
                        // non-query, and only this branch sets EffectRowsCount.
                        effectRows = cmd.ExecuteNonQuery();                                     //执行SQL
                        this.mon.SendMsg_sql(sql, 2, dtStart, DateTime.Now, modelInfo, paramList);
                    }
                }
                _queriesCnt++;
            }
            catch (Exception e)
            {
                this.mon.SendMsg_sql(e.Message + "#" + sql, 5, dtStart, DateTime.Now, modelInfo, paramList);
                if (cmd != null) throw new DatabaseException(e.Message, cmd);
                throw new DatabaseException(e.Message);
            }
            finally
            {
                CloseConnection();
            }
            // ExcuteSQLFormat holds the uppercased SQL as it was passed in, not the text after
            // paging and hooks. Any result the call did not produce stays null or 0.
            return new ExcuteReturn()
            {
                ExcuteSQLFormat = sql.ToUpper(),
                EffectRowsCount = effectRows,
                ResultDt = resultDataTable,
                ResultList = resultList
            };
        }

        /// <summary>
        /// Every call creates a new DAO around this same provider instance.
        /// </summary>
        public DAO GetDao()
        {
            DAO dao = new DAO(this);
            return dao;
        }
        /// <summary>
        /// 转换指定类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dt"></param>
        /// <returns></returns>
        public T[] ConvertDataToList<T>(DataTable dt)
        {
            // Maps each row to a new T, filling properties whose names match a column exactly,
            // with case counted. NULL handling and conversions follow ConvertDataReaderToObjects.
            // An empty table gives an empty array.
            List<T> list = new List<T>();
            Type type = typeof(T);
            object objInstance = null;
            PropertyInfo prop;
            foreach (DataRow dr in dt.Rows)
            {
                objInstance = type.Assembly.CreateInstance(type.FullName);
                foreach (DataColumn dc in dt.Columns)
                {
                    prop = type.GetProperty(dc.ColumnName);
                    if (prop == null) continue;
                    if (!dr.IsNull(dc))
                    {
                        if (prop.PropertyType == typeof(decimal))
                        {
                            prop.SetValue(objInstance, Convert.ToDecimal(dr[dc.ColumnName]), null);
                        }
                        else if (prop.PropertyType == typeof(int))
                        {
                            prop.SetValue(objInstance, Convert.ToInt32(dr[dc.ColumnName]), null);
                        }
                        else if (prop.PropertyType == typeof(string))
                        {
                            prop.SetValue(objInstance, dr[dc.ColumnName].ToString(), null);
                        }
                        else
                        {
                            prop.SetValue(objInstance, Convert.ChangeType(dr[dc.ColumnName], Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType), null);
                        }
                    }
                    else if (prop.PropertyType == typeof(string))
                    {
                        prop.SetValue(objInstance, string.Empty, null);
                    }
                }
                list.Add((T)objInstance);
            }
            return list.ToArray();
        }
        /// <summary>
        /// Does the same as the generic overload, except that property names are matched ignoring
        /// case. The returned array has the element type of type, typed as object[].
        /// </summary>
        private object[] ConvertDataToList(DataTable dt, Type type)
        {
            ArrayList list = new ArrayList();
            object objInstance = null;
            PropertyInfo prop;
            foreach (DataRow dr in dt.Rows)
            {
                objInstance = type.Assembly.CreateInstance(type.FullName);
                foreach (DataColumn dc in dt.Columns)
                {
                    prop = type.GetProperty(dc.ColumnName, BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.Instance);
                    if (prop == null) continue;
                    if (!dr.IsNull(dc))
                    {
                        if (prop.PropertyType == typeof(decimal))
                        {
                            prop.SetValue(objInstance, Convert.ToDecimal(dr[dc.ColumnName]), null);
                        }
                        else if (prop.PropertyType == typeof(int))
                        {
                            prop.SetValue(objInstance, Convert.ToInt32(dr[dc.ColumnName]), null);
                        }
                        else if (prop.PropertyType == typeof(string))
                        {
                            prop.SetValue(objInstance, dr[dc.ColumnName].ToString(), null);
                        }
                        else
                        {
                            prop.SetValue(objInstance, Convert.ChangeType(dr[dc.ColumnName], Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType), null);
                        }
                    }
                    else if (prop.PropertyType == typeof(string))
                    {
                        prop.SetValue(objInstance, string.Empty, null);
                    }
                }
                list.Add(objInstance);
            }
            return (object[])list.ToArray(type);
        }
        #endregion

        #region 事务相关

        private int _TimeOutSce = 0;
        /// <summary>
        /// Timeout in seconds, used as the batch command timeout and as the transaction timer. The
        /// value 0 means not yet loaded.
        /// </summary>
        public int TimeOutSce
        {
            get
            {
                if (_TimeOutSce == 0)
                {
                    // The setting defaults to 300 when the key is absent, and a value that is not
                    // an integer also gives 300. A configured 0 parses to 0 and is stored as 0, so
                    // the setting is read again on every access.
                    string timeOutSce = ConfigurationManager.AppSettings["DataProviderTimeOutSce"]!=null ?
                   ConfigurationManager.AppSettings["DataProviderTimeOutSce"] : "300";
                    int sceNum;
                    if (int.TryParse(timeOutSce, out sceNum))
                    {
                        _TimeOutSce = sceNum;
                        return sceNum;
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

        /// <summary>
        /// Defaults to true. When false, the Begin, Commit and Abort methods skip all transaction
        /// work, but Commit and Abort still close and release the connection.
        /// </summary>
        bool _HasTransaction = true;
        /// <remarks>增加是否有事务参数。</remarks>
        public void HasTransaction(bool b)
        {
            _HasTransaction = b;
        }

        /// <summary>
        /// 启动事务
        /// </summary>
        public void BeginTransaction()
        {
            // Uses TimeOutSce, so the timer length follows the configured setting.
            this.BeginTransaction(TimeOutSce);
        }

        /// <summary>
        /// 启动事务
        /// </summary>
        /// <param name="time">事务超时时间</param>
        public void BeginTransaction(int time)
        {
            // The monitor event is sent even when nothing starts. A call made while a transaction
            // is already active does nothing, so transactions do not nest and no second timer is
            // created.
            DateTime dt = DateTime.Now;
            mon.SendMsg_sql("开始事务", 4, dt, dt, time);
            if (_HasTransaction && !IsTransaction)
            {
                _timedOut = false;
                // A one-shot timer, with a period of -1, that fires once after the timeout in
                // seconds. For example, 300 becomes 300000 ms. When it fires, it marks the
                // transaction as timed out.
                _TimeOut = new System.Threading.Timer(new System.Threading.TimerCallback(timercall), null, time * 1000, -1);
                this.OpenConnection();
                // The connection is opened before the transaction begins on it. It stays open
                // until Commit or Abort, and every Execute command picks the transaction up
                // through _transaction.
                _transaction = _connection.BeginTransaction();
            }
        }
        /// <summary>
        /// Behaves like BeginTransaction(int) but starts the transaction with the given isolation
        /// level.
        /// </summary>
        public void BeginTransaction(int time, IsolationLevel iso)
        {
            DateTime dt = DateTime.Now;
            mon.SendMsg_sql("开始事务", 4, dt, dt, time);
            if (_HasTransaction && !IsTransaction)
            {
                _timedOut = false;
                _TimeOut = new System.Threading.Timer(new System.Threading.TimerCallback(timercall), null, time * 1000, -1);
                this.OpenConnection();
                _transaction = _connection.BeginTransaction(iso);
            }
        }
        /// <summary>
        /// Set by BeginTransaction and disposed by the timer callback, by CommitTransaction or by
        /// AbortTransaction, whichever runs first.
        /// </summary>
        private System.Threading.Timer _TimeOut = null;
        private bool _timedOut = false; // 计时器只置超时标记，回滚在调用者线程提交时进行
        /// <summary>
        /// Runs on a thread-pool thread. Commands issued after the timeout still run inside the
        /// transaction, and only CommitTransaction refuses to commit.
        /// </summary>
        private void timercall(object state)
        {
            if (_TimeOut != null) _TimeOut.Dispose();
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
        /// 提交事务
        /// </summary>
        public void CommitTransaction()
        {
            DateTime dt = DateTime.Now;
            mon.SendMsg_sql("事务提交", 4, dt, dt);
            // When the timer has fired, the transaction is rolled back and the connection released
            // before the exception is thrown, so the caller must not call AbortTransaction again
            // for it.
            if (_HasTransaction && this.IsTransaction)
            {
                if (_TimeOut != null) _TimeOut.Dispose();
                if (_timedOut)
                {
                    this.AbortTransaction();
                    throw new Exception("操作超时");
                }
                if (_transaction != null)
                {
                    _transaction.Commit();
                    _transaction = null;
                }
            }
            // This runs even when no transaction was active. Connection is null afterwards, so
            // later operations depend on OpenConnection supplying a new one.
            if (this.Connection != null)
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
        /// 回滚事务
        /// </summary>
        public void AbortTransaction()
        {
            // Rolls back and disposes the active transaction, if there is one, and stops the
            // timer. The connection is then closed, disposed and set to null even when no
            // transaction existed.
            DateTime dt = DateTime.Now;
            mon.SendMsg_sql("事务回滚", 4, dt, dt);
            if (_HasTransaction && this.IsTransaction)
            {
                if (_TimeOut != null) _TimeOut.Dispose();
                if (_transaction != null)
                {
                    _transaction.Rollback();
                    _transaction.Dispose();
                    _transaction = null;
                }
            }
            if (this.Connection != null)
            {
                if (Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
                Connection.Dispose();
                Connection = null;
            }
        }
        #endregion

        #region 其他
        /// <summary>
        /// Only CloseConnection runs here. An open transaction has to be ended with
        /// CommitTransaction or AbortTransaction before disposal.
        /// </summary>
        public void Dispose()
        {
            CloseConnection();
        }
        /// <summary>
        /// A plain alias for Dispose.
        /// </summary>
        public void DisposeObject()
        {
            this.Dispose();
        }
        /// <summary>
        /// Does nothing in this class, so derived classes may override it.
        /// </summary>
        public virtual void Lock(object modelInfo)
        {
        }
        #endregion
    }
}
