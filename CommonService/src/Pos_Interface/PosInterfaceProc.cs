/*
 * Loads POS_INTERFACE parameter rows (key, secret, URL and VAL columns) for a store code fdbh,
 * with a cache in front of each query. Rows with FDBH -1 are shared; when fdbh is set and not
 * "-1", that store's own rows are read too. One overload returns a single row by id, and the
 * others return lists, optionally limited to IDs 800–899 or to one VAL4 value. Results are cached
 * for 240 under a key built from the inputs, and so is the string marker "无此操作" when no row is
 * found. On a database error the methods return null, put the reason in msg and cache nothing.
 */
using CommonService.Param;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using CommonService.PubData;
using CommonService.Cache;

namespace CommonService.Pos_Interface
{
    /// <summary>
    /// POS端接口
    /// </summary>
    public class PosInterfaceProc
    {
        #region 取接口参数APPKEY[ID]
        /// <summary>
        /// 按参数编号取接口参数
        /// </summary>
        public static InterfaceParamBase GetInterfaceParamBase(string fdbh, string id, out string msg)
        {
            msg = string.Empty;
            InterfaceParamBase dataInterfaceParamBase = null;
            // int.Parse runs before the try, so a null or non-numeric id throws to the caller
            // instead of filling msg.
            int idValue = int.Parse(id);
            #region 进行缓存
            //防止击穿
            string cacheValue = CacheProc.GetCache<string>("GetInterfaceParamBase", id + fdbh);
            if (cacheValue == "无此操作")
            {
                return dataInterfaceParamBase;
            }
            // Keys join id and fdbh with "&", so id 12 and store 0101 give "12&0101"; a cached
            // object under that key is returned without a query.
            dataInterfaceParamBase = CacheProc.GetCache<InterfaceParamBase>("GetInterfaceParamBase", id + "&" + fdbh);
            if (dataInterfaceParamBase != null)
            {
                return dataInterfaceParamBase;
            }
            #endregion

            StringBuilder sqlSb = new StringBuilder();
            try
            {
                object sqlParams = null;
                sqlSb.Append("select ID,NAME,APPKEY,APPSECRET,URL,VAL1,VAL2,VAL3,VAL4 from POS_INTERFACE WHERE ID=:ID ");
                // A null, empty or "-1" fdbh reads only shared rows. Any other value reads shared
                // rows plus that store's rows, so a store row can stand in for a shared row with
                // the same ID.
                if (string.IsNullOrEmpty(fdbh) || fdbh == "-1")
                {
                    sqlSb.Append(" AND FDBH=-1");
                }
                else
                {
                    sqlSb.Append(" AND (FDBH=-1 OR FDBH=:FDBH)");
                }
                sqlSb.Append(" ORDER BY CASE WHEN FDBH=-1 THEN 1 ELSE 0 END");
                sqlParams = new { ID = idValue, FDBH = fdbh };
                DataTable dtInterface = DbHelper.SelectAll(sqlSb.ToString(), sqlParams);
                // Only Rows[0] is used. When a shared row and a store row both match, the store
                // row is ordered first.
                if (dtInterface != null && dtInterface.Rows.Count > 0)
                {
                    dataInterfaceParamBase = new InterfaceParamBase();
                    // Id is set from the parsed argument, not read from the row.
                    dataInterfaceParamBase.Id = idValue;
                    dataInterfaceParamBase.Name = DbUtils.GetString(dtInterface.Rows[0]["NAME"]);
                    dataInterfaceParamBase.Url = DbUtils.GetString(dtInterface.Rows[0]["URL"]);
                    dataInterfaceParamBase.Appkey = DbUtils.GetString(dtInterface.Rows[0]["APPKEY"]);
                    dataInterfaceParamBase.Appsecret = DbUtils.GetString(dtInterface.Rows[0]["APPSECRET"]);
                    dataInterfaceParamBase.Val1 = DbUtils.GetString(dtInterface.Rows[0]["VAL1"]);
                    dataInterfaceParamBase.Val2 = DbUtils.GetString(dtInterface.Rows[0]["VAL2"]);
                    dataInterfaceParamBase.Val3 = DbUtils.GetString(dtInterface.Rows[0]["VAL3"]);
                    dataInterfaceParamBase.Val4 = DbUtils.GetString(dtInterface.Rows[0]["VAL4"]);
                }
                else
                {
                    //防止击穿
                    CacheProc.AddCache("GetInterfaceParamBase", 240, "无此操作", id + "&" + fdbh);
                    // A missing row is not an exception: the caller gets null with this msg.
                    msg = "此接口参数未定义";
                    return dataInterfaceParamBase;
                }
                #region 加载缓存
                // Reaching here means a row was mapped, so the object is cached under the same
                // id&fdbh key the lookup above reads.
                if (dataInterfaceParamBase != null)
                {
                    CacheProc.AddCache("GetInterfaceParamBase", 240, dataInterfaceParamBase, id + "&" + fdbh);
                }
                #endregion
            }
            catch (Exception ex)
            {
                // No cache entry is written on an exception, so the next call with the same inputs
                // queries again.
                msg = "查询接口参数异常:" + ex.Message;
                LogHelper.Info(msg + ":" + ex.Message);
                return dataInterfaceParamBase;
            }
            return dataInterfaceParamBase;
        }
        #endregion

        #region 取接口参数APPKEY[全部]
        /// <summary>
        /// 取门店全部接口参数
        /// </summary>
        public static List<InterfaceParamBase> GetInterfaceParamBase(string fdbh, int lx, out string msg)
        {
            // A cached not-defined marker returns null with msg left empty, whereas the first miss
            // sets msg.
            msg = string.Empty;
            List<InterfaceParamBase> dataInterfaceParamList = null;
            #region 进行缓存
            // fdbh must not be null here, because ToString runs outside the try. The cache key is
            // fdbh and lx, so each lx has its own cached list.
            string cacheValue = CacheProc.GetCache<string>("GetInterfaceParamBaseList", fdbh.ToString() + "&" + lx);
            //防止击穿
            if (cacheValue == "无此操作")
            {
                return dataInterfaceParamList;
            }
            dataInterfaceParamList = CacheProc.GetCache<List<InterfaceParamBase>>("GetInterfaceParamBaseList", fdbh.ToString() + "&" + lx);
            if (dataInterfaceParamList != null)
            {
                return dataInterfaceParamList;
            }
            #endregion

            StringBuilder sqlSb = new StringBuilder();
            try
            {
                object sqlParams = null;
                sqlSb.Append("select ID,NAME,APPKEY,APPSECRET,URL,VAL1,VAL2,VAL3,VAL4 from POS_INTERFACE ");
                if (string.IsNullOrEmpty(fdbh) || fdbh == "-1")
                {
                    sqlSb.Append(" WHERE FDBH=-1");
                }
                else
                {
                    sqlSb.Append(" WHERE (FDBH=-1 OR FDBH=:FDBH)");
                }
                // Only lx 800 adds an ID range. Every other lx reads all matching rows, yet the
                // cache key still includes lx, so lx 0 and lx 1 each cache their own copy of the
                // same rows.
                if (lx == 800)
                {
                    sqlSb.Append(" AND ID>=800 AND ID<=899");
                }
                sqlParams = new { FDBH = fdbh };
                DataTable dtInterface = DbHelper.SelectAll(sqlSb.ToString(), sqlParams);
                // There is no ORDER BY, so row order is whatever the database returns. A shared
                // row and a store row with the same ID both appear in the list.
                if (dtInterface != null && dtInterface.Rows.Count > 0)
                {
                    dataInterfaceParamList = new List<InterfaceParamBase>();
                    for (int i = 0; i < dtInterface.Rows.Count; i++)
                    {
                        InterfaceParamBase dataInterfaceParamBase = new InterfaceParamBase();
                        // Unlike the single-row overload, Id is read from each row's ID column.
                        dataInterfaceParamBase.Id = DbUtils.GetInt(dtInterface.Rows[i]["ID"]);
                        dataInterfaceParamBase.Name = DbUtils.GetString(dtInterface.Rows[i]["NAME"]);
                        dataInterfaceParamBase.Url = DbUtils.GetString(dtInterface.Rows[i]["URL"]);
                        dataInterfaceParamBase.Appkey = DbUtils.GetString(dtInterface.Rows[i]["APPKEY"]);
                        dataInterfaceParamBase.Appsecret = DbUtils.GetString(dtInterface.Rows[i]["APPSECRET"]);
                        dataInterfaceParamBase.Val1 = DbUtils.GetString(dtInterface.Rows[i]["VAL1"]);
                        dataInterfaceParamBase.Val2 = DbUtils.GetString(dtInterface.Rows[i]["VAL2"]);
                        dataInterfaceParamBase.Val3 = DbUtils.GetString(dtInterface.Rows[i]["VAL3"]);
                        dataInterfaceParamBase.Val4 = DbUtils.GetString(dtInterface.Rows[i]["VAL4"]);
                        dataInterfaceParamList.Add(dataInterfaceParamBase);
                    }
                }
                else
                {
                    //防止击穿
                    CacheProc.AddCache("GetInterfaceParamBaseList", 240, "无此操作", fdbh.ToString() + "&" + lx);
                    // The marker shares the fdbh and lx key. A miss for one lx makes later calls for
                    // that lx return null without a query until the marker expires.
                    msg = "此接口参数未定义";
                    return dataInterfaceParamList;
                }
                #region 加载缓存
                // The filled list is cached under fdbh&lx, for example "0101&800".
                if (dataInterfaceParamList != null)
                {
                    CacheProc.AddCache("GetInterfaceParamBaseList", 240, dataInterfaceParamList, fdbh.ToString() + "&" + lx);
                }
                #endregion
            }
            catch (Exception ex)
            {
                // As in the single-row lookup, an exception returns null with the reason in msg
                // and leaves the cache untouched.
                msg = "查询接口参数异常:" + ex.Message;
                LogHelper.Info(msg + ":" + ex.Message);
                return dataInterfaceParamList;
            }
            return dataInterfaceParamList;
        }
        /// <summary>
        /// 取门店接口参数(可按收款台号)
        /// </summary>
        public static List<InterfaceParamBase> GetInterfaceParamBase(string fdbh, string vellavanNo, int lx, out string msg)
        {
            // Works like the overload above, but also reads VAL5–VAL10 and can filter by till
            // number (vellavanNo) against VAL4.
            msg = string.Empty;
            List<InterfaceParamBase> dataInterfaceParamList = null;
            #region 进行缓存
            // This overload reads the "GetInterfaceParamBaseList" entry under a key of fdbh, lx
            // and vellavanNo, and checks no not-defined marker first.
            dataInterfaceParamList = CacheProc.GetCache<List<InterfaceParamBase>>("GetInterfaceParamBaseList", fdbh.ToString() + "&" + lx + "&" + vellavanNo);
            // A cached list under fdbh&lx&vellavanNo, such as "0101&800&03", returns at once. With
            // no till number the key ends in "&", as in "0101&800&".
            if (dataInterfaceParamList != null)
            {
                return dataInterfaceParamList;
            }
            #endregion
            StringBuilder sqlSb = new StringBuilder();
            try
            {
                object sqlParams = null;
                sqlSb.Append("select ID,NAME,APPKEY,APPSECRET,URL,VAL1,VAL2,VAL3,VAL4,VAL5,VAL6,VAL7,VAL8,VAL9,VAL10 from POS_INTERFACE ");
                if (string.IsNullOrEmpty(fdbh) || fdbh == "-1")
                {
                    sqlSb.Append(" WHERE FDBH=-1");
                }
                else
                {
                    sqlSb.Append(" WHERE (FDBH=-1 OR FDBH=:FDBH)");
                }
                if (lx == 800)
                {
                    sqlSb.Append(" AND ID>=800 AND ID<=899");
                }
                // A null or empty vellavanNo adds no VAL4 filter.
                if (!string.IsNullOrEmpty(vellavanNo))
                {
                    sqlSb.Append(" AND VAL4=:VAL4");
                }
                sqlParams = new { VAL4 = vellavanNo, FDBH = fdbh };
                DataTable dtInterface = DbHelper.SelectAll(sqlSb.ToString(), sqlParams);
                // When vellavanNo is given, only rows whose VAL4 equals it exactly are kept. A
                // store with no row for that till therefore gets null and msg set, not the
                // unfiltered list.
                if (dtInterface != null && dtInterface.Rows.Count > 0)
                {
                    dataInterfaceParamList = new List<InterfaceParamBase>();
                    for (int i = 0; i < dtInterface.Rows.Count; i++)
                    {
                        InterfaceParamBase dataInterfaceParamBase = new InterfaceParamBase();
                        dataInterfaceParamBase.Id = DbUtils.GetInt(dtInterface.Rows[i]["ID"]);
                        dataInterfaceParamBase.Name = DbUtils.GetString(dtInterface.Rows[i]["NAME"]);
                        dataInterfaceParamBase.Url = DbUtils.GetString(dtInterface.Rows[i]["URL"]);
                        dataInterfaceParamBase.Appkey = DbUtils.GetString(dtInterface.Rows[i]["APPKEY"]);
                        dataInterfaceParamBase.Appsecret = DbUtils.GetString(dtInterface.Rows[i]["APPSECRET"]);
                        dataInterfaceParamBase.Val1 = DbUtils.GetString(dtInterface.Rows[i]["VAL1"]);
                        dataInterfaceParamBase.Val2 = DbUtils.GetString(dtInterface.Rows[i]["VAL2"]);
                        dataInterfaceParamBase.Val3 = DbUtils.GetString(dtInterface.Rows[i]["VAL3"]);
                        dataInterfaceParamBase.Val4 = DbUtils.GetString(dtInterface.Rows[i]["VAL4"]);
                        // VAL5 to VAL10 are read only by this overload; lists from the other
                        // overloads leave them unset.
                        dataInterfaceParamBase.Val5 = DbUtils.GetString(dtInterface.Rows[i]["VAL5"]);
                        dataInterfaceParamBase.Val6 = DbUtils.GetString(dtInterface.Rows[i]["VAL6"]);
                        dataInterfaceParamBase.Val7 = DbUtils.GetString(dtInterface.Rows[i]["VAL7"]);
                        dataInterfaceParamBase.Val8 = DbUtils.GetString(dtInterface.Rows[i]["VAL8"]);
                        dataInterfaceParamBase.Val9 = DbUtils.GetString(dtInterface.Rows[i]["VAL9"]);
                        dataInterfaceParamBase.Val10 = DbUtils.GetString(dtInterface.Rows[i]["VAL10"]);
                        dataInterfaceParamList.Add(dataInterfaceParamBase);
                    }
                }
                else
                {
                    //防止击穿
                    CacheProc.AddCache("GetInterfaceParamBaseList", 240, "无此操作", fdbh.ToString() + "&" + lx + "&" + vellavanNo);
                    // The marker written here goes under this overload's own key.
                    msg = "此接口参数未定义";
                    return dataInterfaceParamList;
                }
                #region 加载缓存
                // The three-part key keeps till-filtered lists apart from the fdbh&lx lists of the
                // overload above, even though both use the GetInterfaceParamBaseList name.
                if (dataInterfaceParamList != null)
                {
                    CacheProc.AddCache("GetInterfaceParamBaseList", 240, dataInterfaceParamList, fdbh.ToString() + "&" + lx + "&" + vellavanNo);
                }
                #endregion
            }
            catch (Exception ex)
            {
                // msg gets the exception text, null is returned, and nothing is cached.
                msg = "查询接口参数异常:" + ex.Message;
                LogHelper.Info(msg + ":" + ex.Message);
                return dataInterfaceParamList;
            }
            return dataInterfaceParamList;
        }
        #endregion
    }
}
