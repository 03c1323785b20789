/*
 * Declares the contract for a data provider that runs SQL text or model objects and returns single
 * results, lists, paged and sorted lists, data tables, DML counts, batch inserts and stored
 * procedure results, along with explicit transaction control. ICriteria collects parameter names,
 * each tied to the comparison it should use, and returns them as hashtables. One ExecuteList
 * overload accepts that object together with paging and sorting. The enums select DML and criteria
 * kinds, and IDbTypeAttribute exposes an untyped enum value.
 */
using System.Collections;
using System.Data;
using Exceptions;
using System.Collections.Generic;
using System;

namespace DataProvider {

    /// <summary>
    /// Covers only the three data-changing statement kinds, a narrower set than SQLType.
    /// </summary>
    public enum DMLType {
        Insert,
        Update,
        Delete
    }

    /// <summary>
    /// Three kinds a criteria entry can be tagged with; the second IgnoreCase overload takes one of
    /// them.
    /// </summary>
    public enum CriteriaType {
        Query,
        Condition,
        NoParam
    }

    public interface ICriteria {
        void IgnoreCase(string name);
        void IgnoreCase(string name, CriteriaType type);
        void Like(string name);
        void Like(string name, bool isIgnoreCase);
        void NotLike(string name);
        void NotLike(string name, bool isIgnoreCase);
        void IsNull(string name);
        void IsNotNull(string name);
        void NotEquals(string name);
        void LessThan(string name);
        void LessThanEquals(string name);
        void MoreThan(string name);
        void MoreThanEquals(string name);
        Hashtable List();
        Hashtable ListType();
    }

    public interface IDataProvider {
        bool IsTransaction { get; }
        int QueriesCnt { get; }
        object ExecuteObject(Type ret, string sql, object arg);
        object[] ExecuteList(Type ret, string sql, object arg);
        /// <summary>
        /// Each overload builds on the same type, SQL and argument by adding paging, then sorting,
        /// then criteria.
        /// </summary>
        object[] ExecuteList(int pageSize, int pageIndex, 
            Type ret, string sql, object arg);
        object[] ExecuteList(int pageSize, int pageIndex, 
            Type ret, string sql, object arg, SortCondition sort);
        object[] ExecuteList(int pageSize, int pageIndex,
            Type ret, string sql, object arg, 
            ICriteria criteria, SortCondition sort);
        /**更新操作DML*/
        int ExecuteNonQuery(string sql, object arg);
        /// <summary>
        /// 批量插入
        /// </summary>
        /// <param name="tableName">目标表名称</param>
        /// <param name="columnRowData">列行对(columnName,参数对象)</param>
        /// <param name="len">数据条数</param>
        int BatchInsert(string tableName, Dictionary<string, object> columnRowData, int len);
        /// <summary>
        /// 批量插入
        /// </summary>
        /// <param name="batchInsertParameterList">批量插入参数</param>
        /// <returns></returns>
        int BatchInsert(List<BatchDMLParameter> batchInsertParameterList);

        object ExecuteProcedure(string proName, Type ret, object arg);
        object ExecuteProcedure(object modelInfo);
        /// <summary>
        /// Returns IDbDataParameter objects rather than a mapped result, and takes all parameters
        /// as a single string.
        /// </summary>
        IDbDataParameter[] ExecuteProcedure(string proName, string ParamStr);
        /**结果集DataTable*/
        DataTable ExecuteTable(string sql);
        DataTable ExecuteTable(string sql, object arg);
        DataTable ExecuteTable(int pageSize, int pageIndex, string sql, object arg);
        /**统一操作对象*/
        ExcuteReturn ExecuteObject(
            SQLType sqlType, object modelInfo);
        /// <summary>
        /// These overloads add paging and then sorting to the model-driven form, which returns
        /// ExcuteReturn instead of raw objects.
        /// </summary>
        ExcuteReturn ExecuteObject(
           SQLType sqlType, int pageSize, int pageIndex, object modelInfo);
        ExcuteReturn ExecuteObject(
           SQLType sqlType, int pageSize, int pageIndex, 
           object modelInfo, SortCondition sort);
        ExcuteReturn ExecuteFormatSQL(SQLType sqlType, string sql, object modelInfo, List<IDataParameter> paramList);

        /**结果转换集合*/
        T[] ConvertDataToList<T>(DataTable dt);
        /**获取DAO数据库访问对象*/
        DAO GetDao();
        /// <summary>
        /// 加锁
        /// </summary>
        /// <param name="modelInfo"></param>
        void Lock(object modelInfo);

        // --------------------------------------------------------------------
        // ADONET原生态事务处理
        // --------------------------------------------------------------------
        void HasTransaction(bool b);
        void BeginTransaction();
        void BeginTransaction(int time);
        /// <summary>
        /// Each overload adds to the transaction start, first a time value and then a System.Data
        /// IsolationLevel.
        /// </summary>
        void BeginTransaction(int time, IsolationLevel iso);
        void AbortTransaction();
        void CommitTransaction();
        void DisposeObject();
    }
    /// <summary>
    /// Internal, so only code inside this assembly can see it; Value is typed as Enum so any
    /// enumeration can be returned.
    /// </summary>
    internal interface IDbTypeAttribute {
        Enum Value { get; }
    }
}
