/*
 * Builds SQL search conditions for individual columns by storing, per upper-cased column name, a
 * condition fragment and a CriteriaType. Each public condition method upper-cases the name, writes
 * the fragment into list and the matching type into listType, so the two tables always share the
 * same keys. A subclass supplies PRE_PARAM, which prefixes the column name to form the parameter
 * placeholder in each fragment. The static Criteria property creates a concrete criteria object by
 * reflection. Callers read the results back through List and ListType.
 */
using System;
using System.Reflection;
using System.Collections;
using DataProvider;

namespace DataProvider
{
	/// <summary>
	/// 検索条件を作成するクラス
	/// Criteiraクラスを使用して条件を作成する
	/// </summary>
	public abstract class CriteriaBase:ICriteria
	{
		/// <summary>
		/// Keyed by upper-cased column name, each value is a SQL fragment; Hashtable.Add throws
		/// ArgumentException on a repeated key, so each column can take one condition per instance,
		/// and "id" and "ID" collide.
		/// </summary>
		public Hashtable list;
		/// <summary>
		/// Holds the CriteriaType for the same key as list; every method adds to both tables.
		/// </summary>
		public Hashtable listType;

		protected const string MODE_AND = "AND";
		protected const string MODE_OR = "OR";

		/// <summary>
		/// Text placed before the column name to make the parameter placeholder, e.g. PRE_PARAM +
		/// "NAME".
		/// </summary>
		abstract protected string PRE_PARAM
		{
			get;
		}

		/// <summary>
		/// An empty type array makes GetConstructor select the public parameterless constructor.
		/// </summary>
		private static readonly Type[] CONSTRUCTOR_ARGS_TYPE = new Type[0];

		public CriteriaBase()
		{
			list = new Hashtable();
			listType = new Hashtable();
		}

        /// <summary>
        /// Criteriaを生成
        /// </summary>
		public static ICriteria Criteria
		{
			get
			{
                // The concrete class is found by its full name at run time, so it must be loadable
                // under that name with a public parameterless constructor; each read of the
                // property returns a new instance.
                String classPath = "DataProvider.OracleCriteria";
			   Type doLose = Type.GetType(classPath);
               ConstructorInfo ci = doLose.GetConstructor(CONSTRUCTOR_ARGS_TYPE);
			   object[] arguments = new object[] {};

			   return (ICriteria) ci.Invoke(arguments);
			}
		}

        /// <summary>
        /// 値の大文字／小文字を意識しない検索を設定        
        /// </summary>
        public void IgnoreCase(String name){
            // Defaults the condition type to Condition.
            this.IgnoreCase(name, CriteriaType.Condition);            
        }		

        public void IgnoreCase(String name,CriteriaType type) {
            String colName = name.ToUpper();
			// For name "code" the fragment is "UPPER(CODE) = " + PRE_PARAM + "CODE"; only the
			// column side is upper-cased here.
			list.Add(colName,"UPPER(" + colName + ") = " + PRE_PARAM + colName);
			listType.Add(colName,type);
		}

        /// <summary>
        /// Like検索を設定
        /// </summary>
		public void Like(String name){
			this.Like(name,false);
		}

        /// <summary>
        /// Like検索を設定
		/// isIgnoreCase＝true：値の大文字／小文字を意識しない検索
        /// </summary>
        public void Like(String name,Boolean isIgnoreCase){
			String colName = name.ToUpper();
            // With isIgnoreCase false, a call on "title" stores "TITLE LIKE " + PRE_PARAM +
            // "TITLE".
            if (isIgnoreCase)
                list.Add(colName, "UPPER(" + colName + ") LIKE " + PRE_PARAM + colName);
            else
                list.Add(colName, colName + " LIKE " + PRE_PARAM + colName);
			listType.Add(colName,CriteriaType.Condition);
		}

        /// <summary>
        /// NotLike検索を設定
        /// </summary>
		public void NotLike(String name){
			this.NotLike(name,false);
		}

        /// <summary>
        /// NotLike検索を設定
		/// isIgnoreCase＝true：値の大文字／小文字を意識しない検索
        /// </summary>
        public void NotLike(String name,Boolean isIgnoreCase){
			String colName = name.ToUpper();
            if (isIgnoreCase)
                list.Add(colName, "UPPER(" + colName + ") NOT LIKE " + PRE_PARAM + colName);
            else
                list.Add(colName, colName + " NOT LIKE " + PRE_PARAM + colName);
			listType.Add(colName,CriteriaType.Condition);
		}

        /// <summary>
        /// 「 and colName is null」の検索を加える
        /// </summary>
        public void IsNull(String name) {
            String colName = name.ToUpper();
            // Unlike the comparison methods, this fragment carries its own leading AND and no
            // placeholder, so its type is NoParam.
            list.Add(colName, " AND " + colName + " IS NULL ");
            listType.Add(colName, CriteriaType.NoParam);
        } 

        /// <summary>
        /// 「 and colName is not null」の検索を加える
        /// </summary>
        public void IsNotNull(String name) {
            String colName = name.ToUpper();
            list.Add(colName, " AND " + colName + " IS NOT NULL ");
            listType.Add(colName, CriteriaType.NoParam);
        }  
   

        /// <summary>
        /// 「not equals」検索を設定
        /// </summary>
        public void NotEquals(String name){
            String colName = name.ToUpper();
			list.Add(colName,colName + " <> " + PRE_PARAM + colName);
			listType.Add(colName,CriteriaType.Condition);
		}

        /// <summary>
        /// 「<」検索を設定
        /// </summary>
        public void LessThan(String name){
			String colName = name.ToUpper();
			list.Add(colName,colName + " < " + PRE_PARAM + colName);
			listType.Add(colName,CriteriaType.Condition);
		}

        /// <summary>
        /// 「<=」検索を設定
        /// </summary>
		public void LessThanEquals(String name){
			String colName = name.ToUpper();
			list.Add(colName,colName + " <= " + PRE_PARAM + colName);
			listType.Add(colName,CriteriaType.Condition);
		}

        /// <summary>
        /// 「>」検索を設定
        /// </summary>
		public void MoreThan(String name){
			String colName = name.ToUpper();
			list.Add(colName,colName + " > " + PRE_PARAM + colName);
			listType.Add(colName,CriteriaType.Condition);
		}

        /// <summary>
        /// 「>=」検索を設定
        /// </summary>
		public void MoreThanEquals(String name){
			String colName = name.ToUpper();
			list.Add(colName,colName + " >= " + PRE_PARAM + colName);
			listType.Add(colName,CriteriaType.Condition);
		}

        /// <summary>
        /// Returns the field itself, so changes made by the caller are seen by this instance.
        /// </summary>
        public Hashtable List()
        {
            return list;
        }

        public Hashtable ListType()
        {
            return listType;
        }        
    }
}
