/*
 * Turns an entity object into SQL text and a matching parameter list by reflection. SQLConvert is
 * the entry point. It switches on SQLType to one Convert method, and each of those calls
 * _getPropertyInfoValue. That helper reads the table name from ModelDescription and collects
 * upper-cased column names, placeholders and WHERE terms for every non-null property. The
 * placeholder prefix comes from the constructor and is shared by all generated text, so it must
 * match the prefix the calling provider gives its parameters. A null model yields the text "NOP",
 * and anonymous types are rejected with an exception once reflection has run.
 */
using Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DataProvider
{
    #region SQL操作帮助类
    class SQLConstruct
    {
        /// <summary>
        /// The {n} slots are filled by string.Format; SELECT and UPDATE text is passed through
        /// ExceptWhere so that an empty condition list does not leave a dangling WHERE.
        /// </summary>
        private const string INSERTSTR = "INSERT INTO {0}({1}) VALUES({2})";
        private const string SELECTSTR = "SELECT {0} FROM {1} WHERE {2}";
        private const string DELETESTR = "DELETE FROM {0} WHERE {1}";
        private const string UPDATESTR = "UPDATE {0} SET {1} WHERE {2}";
        private const string LOCKSTR = "LOCK TABLE {0} IN EXCLUSIVE MODE WAIT";
        /// <summary>
        /// Has no WHERE slot, so the statement built from it removes every row of the table.
        /// </summary>
        private const string CLEAR = "DELETE FROM {0} ";
        /// <summary>
        /// Placeholder prefix put in front of every column name in VALUES, SET and WHERE text; the
        /// providers pass their PRE_PARAM here, so ":" is replaced on construction.
        /// </summary>
        private string PARAMFLAG = ":";
        public SQLConstruct(string ParamFlag)
        {
            this.PARAMFLAG = ParamFlag;
        }
        #region 通过实体对象的，生成SQL字段/字段名/值的类

        /// <summary>
        /// 通过实体对象,获取对应表明/字段名/值/参数值的一系列信息
        /// </summary>
        /// <param name="sqlmodel">实体对象,传入参数则生成where 字符创</param>
        /// <param name="tableName">对象对应的表名</param>
        /// <param name="col">字 段名</param>
        /// <param name="val">值</param>
        /// <param name="paramList">参数如果是对象，生成SQL参数数组</param>
        private void _getPropertyInfoValue(object sqlmodel, out string tableName
            , out IList<string> key, out IList<string> col, out IList<string> val, out IList<string> where, out IList<ReflectParam> paramList)
        {
            // Every out list is created before the null check, so a null model returns empty lists
            // rather than nulls, and callers can call Count and ToArray on them.
            tableName = "";
            col = new List<string>();
            where = new List<string>();
            val = new List<string>();
            key = new List<string>();
            paramList = new List<ReflectParam>();
            if (sqlmodel == null)
            {
                return;
            }

            object tempVal = null;
            Type t = sqlmodel.GetType();
            // When the type has no ModelDescription, tableName stays empty and each caller falls
            // back to the type's own name.
            ModelDescription mdAttr = (ModelDescription)System.Attribute.GetCustomAttribute(t, typeof(ModelDescription));
            //获取绑定的扩展表名
            if (mdAttr != null)
            {
                tableName = mdAttr.TableName;
            }
            PropertyInfo[] props = t.GetProperties();
            object[] typeAttrs = null;
            bool isPrimaryKey = false;
            //遍历属性
            foreach (var prop in props)
            {
                // The flag is recomputed for each property, so it never carries over from the
                // previous one.
                isPrimaryKey = prop.GetCustomAttributes(typeof(PrimaryKey), false).Length == 0 ? false : true;
                
                tempVal = prop.GetValue(sqlmodel, null);
                if (isPrimaryKey)
                {
                    // Key entries are added before the null check, so a primary key whose value is
                    // null still appears in key even though it gets no column, WHERE term or
                    // parameter.
                    key.Add(prop.Name.ToUpper() + "=" + PARAMFLAG + prop.Name.ToUpper());
                }
                if (tempVal == null)
                {
                    continue;
                }
                // Example with PARAMFLAG "@" and a property Name holding "x": col gets "NAME", val
                // gets "@NAME", where gets "NAME=@NAME" and the ReflectParam is named "NAME".
                col.Add(prop.Name.ToUpper());
                val.Add(PARAMFLAG + prop.Name.ToUpper());
                where.Add(prop.Name.ToUpper() + "=" + PARAMFLAG + prop.Name.ToUpper());
                // Only attributes declared directly on the property are read (inherit false); Attr
                // takes the first IDbTypeAttribute, or null when there is none.
                typeAttrs = prop.GetCustomAttributes(typeof(IDbTypeAttribute), false);
                if (typeAttrs.Length == 0)
                {
                    paramList.Add(new ReflectParam() { Attr = null, Name = prop.Name.ToUpper(), Value = tempVal });
                }
                else
                {
                    paramList.Add(new ReflectParam() { Attr = typeAttrs[0], Name = prop.Name.ToUpper(), Value = tempVal });
                }
            }
        }

        /// <summary>
        /// 通过实体对象,获取对应表明/字段名/值/参数值的一系列信息
        /// </summary>
        /// <param name="sqlmodel">实体对象,传入参数则生成where 字符创</param>
        /// <param name="where">字 段名</param>
        private void _getPropertyInfoValue(object sqlmodel,  out IList<string> where)
        {
            where = new List<string>();
            // This overload builds only the WHERE terms from non-null properties; it ignores
            // attributes, keys and the table name.
            if (sqlmodel == null)
            {
                return;
            }

            object tempVal = null;
            Type t = sqlmodel.GetType();
            PropertyInfo[] props = t.GetProperties();
            //遍历属性
            foreach (var prop in props)
            {
                tempVal = prop.GetValue(sqlmodel, null);
               
                if (tempVal == null)
                {
                    continue;
                }
                where.Add(prop.Name.ToUpper() + "=" + PARAMFLAG + prop.Name.ToUpper());
            }
        }

        /// <summary>
        /// 清除SQL语句中的WHERE关键字
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns></returns>
        private string ExceptWhere(string sql)
        {
            // Example: "SELECT * FROM T WHERE " ends with WHERE after trimming, and the split
            // keeps only the first piece, "SELECT * FROM T ".
            if (sql.ToUpper().Trim().EndsWith("WHERE"))
            {
                return sql.Split(new string[] { "WHERE" }, StringSplitOptions.RemoveEmptyEntries)[0];
            }
            return sql;
        }

        /// <summary>
        /// 移除字符串结尾的''
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        private string RemoveSuffix(string source, string suxfix)
        {
            // Every occurrence of suxfix is dropped, not only the trailing one, so "A,B," with ","
            // gives "AB"; a string that does not end with suxfix comes back upper-cased.
            if (source.EndsWith(suxfix))
            {
                var tempArr = source.Split(new string[] { suxfix }, StringSplitOptions.RemoveEmptyEntries);
                IList<string> retList = new List<string>(tempArr);
                return string.Join("", retList.ToArray());
            }
            return source.ToUpper();
        }

        /// <summary>
        /// 根据Model实体类组装为INSERT语句使用
        /// </summary>
        /// <param name="sqlmodel">数据model</param>
        /// <param name="paramList">参数数组</param>
        /// <returns></returns>
        private string ConvertToInsert(object sqlmodel, out IList<ReflectParam> paramList)
        {
            if (sqlmodel != null)
            {
                Type t1 = sqlmodel.GetType();
                IList<string> values = null;
                IList<string> cols = null;
                IList<string> where = null;
                IList<string> key = null;
                string tableName;
                _getPropertyInfoValue(sqlmodel, out tableName,out key, out cols, out values, out where, out paramList);
                // The anonymous-type check runs after reflection, so property getters have already
                // been called when the exception is thrown.
                if (t1.Name.Contains("AnonymousType"))
                {
                    throw new Exception("表的实体不能是匿名类");
                }
                if (string.IsNullOrEmpty(tableName))
                {
                    tableName = t1.Name;
                }
                // Example: a type T with ID=1 and NAME="a" gives "INSERT INTO T(ID,NAME)
                // VALUES(:ID,:NAME)"; null properties are left out of both lists.
                return string.Format(SQLConstruct.INSERTSTR
                    , tableName
                    , string.Join(",", cols.ToArray())
                    , string.Join(",", values.ToArray()));
            }
            else
            {
                paramList = null;
                // A null model yields "NOP" with a null paramList, so callers have to check
                // paramList before using it.
                return "NOP";
            }
        }


        /// <summary>
        /// 根据Model实体类组装为DELETE语句使用
        /// </summary>
        /// <param name="sqlmodel">数据model</param>
        /// <param name="paramList">参数数组</param>
        /// <returns></returns>
        private string ConvertToDelete(object sqlmodel, out IList<ReflectParam> paramList)
        {
            if (sqlmodel != null)
            {
                Type t1 = sqlmodel.GetType();
                IList<string> _where = null;
                IList<string> cols = null;
                IList<string> vals = null;
                IList<string> key = null;
                string tableName;
                _getPropertyInfoValue(sqlmodel, out tableName, out key, out cols, out vals, out _where, out paramList);
                if (t1.Name.Contains("AnonymousType"))
                {
                    throw new Exception("表的实体不能是匿名类");
                }
                if (string.IsNullOrEmpty(tableName))
                {
                    tableName = t1.Name;
                }
                // Every non-null property becomes an AND condition, not only the primary keys, and
                // paramList holds a value for each of them.
                return string.Format(SQLConstruct.DELETESTR, tableName, string.Join(" AND ", _where.ToArray()));
            }
            else
            {
                paramList = null;
                return "NOP";
            }
        }

        /// <summary>
        /// 清空表数据
        /// </summary>
        /// <param name="sqlmodel">数据model</param>
        /// <param name="paramList">参数数组</param>
        /// <returns></returns>
        private string ConvertToClearTable(object sqlmodel, out IList<ReflectParam> paramList)
        {
            if (sqlmodel != null)
            {
                Type t1 = sqlmodel.GetType();
                IList<string> _where = null;
                IList<string> cols = null;
                IList<string> vals = null;
                IList<string> key = null;
                string tableName;
                _getPropertyInfoValue(sqlmodel, out tableName, out key, out cols, out vals, out _where, out paramList);
                if (t1.Name.Contains("AnonymousType"))
                {
                    throw new Exception("表的实体不能是匿名类");
                }
                if (string.IsNullOrEmpty(tableName))
                {
                    tableName = t1.Name;
                }
                // Property values do not reach the SQL text, but paramList is still filled from
                // the model even though the statement has no placeholders.
                return string.Format(SQLConstruct.CLEAR, tableName);
            }
            else
            {
                paramList = null;
                return "NOP";
            }
        }

        /// <summary>
        /// 根据Model实体类组装为UPDATE语句使用(主键作为更新的Where条件)
        /// </summary>
        /// <param name="sqlmodel">数据model</param>
        /// <param name="paramList">参数数组</param>
        /// <returns></returns>
        private string ConvertToUpdate(object sqlmodel, out IList<ReflectParam> paramList)
        {
            if (sqlmodel != null)
            {
                Type t1 = sqlmodel.GetType();
                IList<string> _where = null;
                IList<string> cols = null;
                IList<string> vals = null;
                IList<string> key = null;
                string tableName;
                _getPropertyInfoValue(sqlmodel, out tableName, out key, out cols, out vals, out _where, out paramList);
                // With no PrimaryKey property the text "Error SQL" is returned, and paramList
                // still holds every non-null property.
                if (key.Count == 0)
                {
                    return "Error SQL";
                }
                if (t1.Name.Contains("AnonymousType"))
                {
                    throw new Exception("表的实体不能是匿名类");
                }
                if (string.IsNullOrEmpty(tableName))
                {
                    tableName = t1.Name;
                }
                IList<ReflectParam> temp=new List<ReflectParam>();

                //移除主键
                var cols1 = _where.Where(A => key.Count(B => B.Equals(A)) == 0).ToArray();

                IList<ReflectParam> allParams = paramList;
                // SET parameters come first and key parameters after them, so the list follows the
                // order in which the placeholders appear in the text. A key whose value was null
                // finds no ReflectParam and is skipped.
                foreach (var item in cols1.Concat(key))
                {
                    // Splitting "NAME=:NAME" on '=' gives "NAME", which is matched against the
                    // upper-cased ReflectParam name.
                    var param = allParams.FirstOrDefault(A => item.Split('=')[0].Equals(A.Name));
                    if (param != null)
                    temp.Add(param);
                }
            
                paramList = temp;
                // Worked result for the example above: "UPDATE T SET NAME=:NAME WHERE ID=:ID",
                // with parameters NAME then ID.
                return this.ExceptWhere(string.Format(SQLConstruct.UPDATESTR, tableName, string.Join(",", cols1)
                    , string.Join(" AND ", key)));
            }
            else
            {
                paramList = null;
                return "NOP";
            }
        }


        /// <summary>
        /// 根据Model实体类组装为SELECT语句使用
        /// </summary>
        /// <param name="sqlmodel">数据model</param>
        /// <param name="paramList">参数数组</param>
        /// <returns></returns>
        private string ConvertToSelect(object sqlmodel, out  IList<ReflectParam> paramList)
        {
            if (sqlmodel != null)
            {
                Type t1 = sqlmodel.GetType();
                IList<string> _where = null;
                IList<string> cols = null;
                IList<string> vals = null;
                IList<string> key = null;
                string tableName;
                _getPropertyInfoValue(sqlmodel, out tableName, out key, out cols, out vals, out _where, out paramList);
                if (t1.Name.Contains("AnonymousType"))
                {
                    throw new Exception("表的实体不能是匿名类");
                }

                // As with the other statements, a missing ModelDescription falls back to the type
                // name.
                if (string.IsNullOrEmpty(tableName))
                {
                    tableName = t1.Name;
                }
                // All non-null properties are ANDed together; if every property is null,
                // ExceptWhere trims the text to "SELECT * FROM T ".
                return this.ExceptWhere(string.Format(SQLConstruct.SELECTSTR, "*", tableName, string.Join(" AND ", _where.ToArray())));
            }
            else
            {
                paramList = null;
                return "NOP";
            }
        }

        /// <summary>
        /// 根据Model实体类组装为LOCK表语句使用
        /// </summary>
        /// <param name="sqlmodel">数据model</param>
        /// <returns></returns>
        public string ConvertToLOCK(object sqlmodel)
        {
            if (sqlmodel != null)
            {
                Type t1 = sqlmodel.GetType();
                string TableName = "";
                // Reads only the class attribute and no property values, so the model's contents
                // do not affect the lock text.
                ModelDescription mdAttr = (ModelDescription)System.Attribute.GetCustomAttribute(t1, typeof(ModelDescription));
                if (mdAttr != null)
                {
                    TableName = mdAttr.TableName;
                }

                // Table name comes from ModelDescription; without it the type name is used.
                if (string.IsNullOrEmpty(TableName))
                {
                    TableName = t1.Name;
                }
                // Example: a model of type T with no ModelDescription gives "LOCK TABLE T IN
                // EXCLUSIVE MODE WAIT".
                return string.Format(SQLConstruct.LOCKSTR, TableName);
            }
            else
            {
                return "NOP";
            }
        }

        #endregion
        #region 公开方法
        /// <summary>
        /// 根据Model实体类组装SQL语句
        /// </summary>
        /// <param name="sqltype">SQL类型</param>
        /// <param name="model">数据model</param>
        /// <param name="paramList">参数数组</param>
        /// <returns></returns>
        public string SQLConvert(SQLType sqltype, object model, out IList<ReflectParam> paramList)
        {
            // An unhandled SQLType leaves the result as an empty string and paramList as null.
            string result = string.Empty;
            switch (sqltype)
            {
                case SQLType.INSERT:
                    result = ConvertToInsert(model, out paramList);
                    break;
                case SQLType.DELETE:
                    result = ConvertToDelete(model, out paramList);
                    break;
                case SQLType.UPDATE:
                    result = ConvertToUpdate(model, out paramList);
                    break;
                case SQLType.SELECT:
                    result = ConvertToSelect(model, out paramList);
                    break;
                // SELECT_TO_LIST produces the same text and parameters as SELECT.
                case SQLType.SELECT_TO_LIST:
                    result = ConvertToSelect(model, out paramList);
                    break;
                case SQLType.COUNT:
                    // Example: "SELECT * FROM T WHERE ID=:ID" becomes "SELECT COUNT(1) FROM T
                    // WHERE ID=:ID"; the same parameters are used.
                    result = ConvertToSelect(model, out paramList).Replace("*", "COUNT(1)");
                    break;
                default:
                    paramList = null;
                    break;
            }
            return result;
        }
        #endregion
    }
    #endregion

    #region 反射辅助类
    /// <summary>
    /// One reflected, non-null property value: Name is the upper-cased property name, Value is the
    /// value read from the model, and Attr is its first IDbTypeAttribute or null.
    /// </summary>
    class ReflectParam
    {
        public string Name { get; set; }
        public object Attr { get; set; }
        public object Value { get; set; }
    }    
    #endregion
}
