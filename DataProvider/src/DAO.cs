/*
 * Wraps an IDataProvider to run insert, delete, update, lock, count and select operations for a
 * model object. Most methods pass an SQLType and the model to ExecuteObject and take one part of
 * its result: a row count, a DataTable or an object array. The shorter Select and SelectList
 * overloads forward to the longest one, filling in -1 for page size and index and null for sort.
 * Clear works differently: it reads the table name from the model's ModelDescription attribute and
 * runs a plain DELETE through ExecuteNonQuery.
 */
using System;
using DataProvider;
using System.Data;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace DataProvider
{
	/// <summary>
	/// データベースアクセスの実装クラス
	/// </summary>
    public class DAO
    {
        /// <summary>
        /// Set once by the constructor and used by every operation.
        /// </summary>
        private IDataProvider _db = null;

        public DAO(IDataProvider db)
		{
			_db = db;
		}

        /// <summary>
        /// Insert
        /// </summary>
        public int Insert(object modelInfo)
        {
            // Returns the EffectRowsCount of the ExecuteObject result.
            return this._db.ExecuteObject(SQLType.INSERT, modelInfo).EffectRowsCount;
        }

        /// <summary>
        /// Delete
        /// </summary>
        public int Delete(object modelInfo)
        {
            return this._db.ExecuteObject(SQLType.DELETE, modelInfo).EffectRowsCount;
        }

        /// <summary>
        /// Update
        /// </summary>
        public int Update(object modelInfo)
        {
            return this._db.ExecuteObject(SQLType.UPDATE, modelInfo).EffectRowsCount;
        }

        /// <summary>
        /// Lock
        /// </summary>
        public void Lock(object modelInfo)
        {
            // The ExecuteObject result is discarded, so the caller gets no row count.
            this._db.ExecuteObject(SQLType.LOCK, modelInfo);
        }

        /// <summary>
        /// Count
        /// </summary>
        public int SelectCnt(object modelInfo)
        {
            DataTable tempData = this._db.ExecuteObject(SQLType.COUNT, modelInfo).ResultDt;
            // A null ResultDt gives 0; otherwise the count is read from the first cell of the
            // first row.
            if (tempData != null)
            {
                return Convert.ToInt32(tempData.Rows[0][0]);                
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// SelectList
        /// </summary>
        public object[] SelectList(object modelInfo)
        {
            // Passes -1 for both page size and page index.
            return this.SelectList(-1, -1, modelInfo);
        }

        /// <summary>
        /// SelectList
        /// </summary>
        public object[] SelectList(int pageSize, int pageIndex, object modelInfo)
        {
            return this.SelectList(pageSize, pageIndex, modelInfo, null);
        }

        /// <summary>
        /// SelectList
        /// </summary>
        public object[] SelectList(int pageSize, int pageIndex, object modelInfo, SortCondition sort)
        {
            // Returns ResultList, the rows as an object array rather than a DataTable.
            return this._db.ExecuteObject(SQLType.SELECT_TO_LIST, pageSize, pageIndex, modelInfo, sort).ResultList;
        }

        /// <summary>
        /// Select
        /// </summary>
        public DataTable Select(object modelInfo)
        {
            return this.Select(-1, -1, modelInfo);
        }

        /// <summary>
        /// SelectObject
        /// </summary>
        public object SelectObject(object modelInfo)
        {
            object[] list = this.SelectList(modelInfo);
            // Returns the first element, or null when the list is null or empty; any further rows
            // are ignored.
            return (list == null || list.Length == 0) ? null : list[0];
        }

        /// <summary>
        /// Select
        /// </summary>
        public DataTable Select(int pageSize, int pageIndex, object modelInfo)
        {
            return this.Select(pageSize, pageIndex, modelInfo, null);
        }

        /// <summary>
        /// Select
        /// </summary>
        public DataTable Select(int pageSize, int pageIndex, object modelInfo, SortCondition sort)
        {
            return this._db.ExecuteObject(SQLType.SELECT, pageSize, pageIndex, modelInfo, sort).ResultDt;
        }
        /// <summary>
        /// Clear
        /// 共通テーブルの削除
        /// </summary>
        /// <param name="modelInfo">テーブルマッピングクラス</param>
        /// <returns>影響を及ぼした件数</returns>
        public int Clear(object modelInfo)
        {
            // Takes the runtime type, so a null modelInfo throws NullReferenceException here.
            Type type = modelInfo.GetType();
            // The table name comes from the ModelDescription attribute on the model's class, not
            // from its field values.
            ModelDescription model_desc = (ModelDescription)Attribute.GetCustomAttribute(type, typeof(ModelDescription));
            String table_name = "";
            if (model_desc != null)
            {
                table_name = model_desc.TableName;
            }

            // A missing attribute or an empty TableName both end here with an exception before any
            // SQL runs.
            if (String.IsNullOrEmpty(table_name))
            {
                throw new Exception("此操作表名属性不能为空!");
            }

            // The statement has no WHERE clause, so it removes every row in the table.
            String sqlStr = "DELETE FROM " + table_name;
            return this._db.ExecuteNonQuery(sqlStr, null);
        }
    }
}
