/*
 * Reads configuration values from the BFCONFIG table. Rows with FDBH '-1' apply to every store,
 * and rows with a store's own FDBH apply to that store only. GetConfig returns raw record/value
 * pairs, either for one record number or for a fixed pair of numbers. GetConfigData reads a fixed
 * set of record numbers into the named fields of one ConfigDataItem. Both check CacheProc first
 * and cache only non-empty results, so an empty or failed lookup queries the database again on the
 * next call. Exceptions are caught and reported through msgInfo rather than thrown.
 */
using BaseService.Common.DB;
using CommonService;
using CommonService.Cache;
using CommonService.PubData;
using CommonService.Utils;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace BaseService.Common
{
    /// <summary>
    /// 系统参数设定处理
    /// </summary>
    public class ConfigProc
    {
        /// <summary>
        /// 取系统配置参数
        /// </summary>
        /// <param name="fdbh"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static List<ConfigData.ConfigInfo> GetConfig(string fdbh, out MsgInfo msgInfo, Int64 jlbh = -1)
        {
            msgInfo = null;
            List<ConfigData.ConfigInfo> result = null;
            // The cache key joins the store code and the record number. For example, fdbh "001"
            // with jlbh 12 gives "001&12", and the default -1 gives "001&-1", so each pair is
            // cached on its own. A hit returns at once with msgInfo left null.
            result = CacheProc.GetCache<List<ConfigData.ConfigInfo>>("GetConfig", new String[] {fdbh +"&"+ jlbh });
            if (result != null)
            {
                return result;
            }
            StringBuilder SqlBuilder = new StringBuilder();
            try
            {
                object paramValues = new object();
                SqlBuilder.Append(@"select JLBH,CUR_VAL,LX  FROM BFCONFIG WHERE (FDBH= '-1' OR FDBH=:FDBH)");
                // A positive jlbh narrows the query to that one record. Zero or a negative value
                // keeps every row of both scopes, and the loop below filters them by number.
                if (jlbh > 0)
                {
                    SqlBuilder.Append(@" AND JLBH=:JLBH ");
                    // Callers read the first row, so the store's own row comes before the global one.
                    SqlBuilder.Append(" ORDER BY CASE WHEN FDBH='-1' THEN 1 ELSE 0 END");
                }
                paramValues = new { FDBH = fdbh, JLBH = jlbh.ToString() };
                global::System.Data.DataTable ds = DbHelper.SelectAll(SqlBuilder.ToString(), paramValues);
                if (ds != null && ds.Rows.Count > 0)
                {
                    result = new List<ConfigData.ConfigInfo>();
                    for (int i = 0; i < ds.Rows.Count; i++)
                    {
                        Int64 id = DbUtils.GetInt64(ds.Rows[i]["JLBH"]);
                        // With a positive jlbh every matching row is kept, so a store with its own
                        // row gets two entries for the same number.
                        if (jlbh > 0)
                        {
                            if (id == jlbh)
                            {
                                ConfigData.ConfigInfo item = new ConfigData.ConfigInfo()
                                {
                                    id = DbUtils.GetInt(ds.Rows[i]["JLBH"]),
                                    desc = DbUtils.GetString(ds.Rows[i]["LX"]),
                                    value = DbUtils.GetString(ds.Rows[i]["CUR_VAL"])
                                };
                                result.Add(item);
                            }
                        }
                        else
                        {
                            // Without a record number only these two numbers are kept. This query
                            // has no ORDER BY, so a global and a store row for the same number can
                            // come back in either order.
                            if (id == 1101002002 || id == 12)
                            {
                                ConfigData.ConfigInfo item = new ConfigData.ConfigInfo()
                                {
                                    id = DbUtils.GetInt(ds.Rows[i]["JLBH"]),
                                    desc = DbUtils.GetString(ds.Rows[i]["LX"]),
                                    value = DbUtils.GetString(ds.Rows[i]["CUR_VAL"])
                                };
                                result.Add(item);
                            }
                        }
                    }
                }
                // An empty list becomes null and is not cached. Callers therefore see null both
                // when the table has no rows and when none of the wanted numbers matched.
                if (result != null && result.Count > 0)
                {
                    CacheProc.AddCache("GetConfig", 240, result, new String[] {  fdbh + "&" + jlbh });
                }
                else
                {
                    result = null;
                }
            }
            catch (Exception ex)
            {
                // On an exception msgInfo carries the error and result is returned as it stands:
                // null if the query failed, otherwise the list as filled so far. Nothing is cached
                // in this case.
                msgInfo = CommonService.PubData.ErrorMsg.E1002("GetConfig", "", ex, CommonService.PubData.TipsMsg.GetTipInfo("20020"));
                return result;
            }
            return result;
        }

        /// <summary>
        /// 取系统配置参数
        /// </summary>
        /// <param name="fdbh"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static ConfigData.ConfigDataItem GetConfigData(string fdbh, out MsgInfo msgInfo)
        {
            ConfigData.ConfigDataItem result = null;
            msgInfo = null;
            // The cache key is the store code alone, because the set of record numbers never
            // changes.
            result = CacheProc.GetCache<ConfigData.ConfigDataItem>("GetConfigData", new String[] { fdbh });
            if (result != null)
            {
                return result;
            }
            try
            {
                StringBuilder SqlBuilder = new StringBuilder();
                object paramValues = new object();
                SqlBuilder.Append(@"select JLBH,CUR_VAL,LX  FROM BFCONFIG WHERE (FDBH= '-1' OR FDBH=:FDBH)");
                // The record numbers are written into the IN list as literals, eleven in all. Each
                // also has a case in the switch below; a number added here without a case would be
                // read and ignored.
                SqlBuilder.Append(@" AND JLBH in(" + 1500001115);
                SqlBuilder.Append("," + 1500001116);
                SqlBuilder.Append("," + 1500001113);
                SqlBuilder.Append("," + 1500001114);
                SqlBuilder.Append("," + 1500001126);
                SqlBuilder.Append("," + 1080100002);
                SqlBuilder.Append("," + 1500001117);
                SqlBuilder.Append("," + 1500001102);
                SqlBuilder.Append("," + 1500001103);
                SqlBuilder.Append("," + 1500001101);
                SqlBuilder.Append("," + 1101002005);
                // Global rows sort first and store rows after them. Since the loop assigns fields
                // in row order, a store's own value overwrites the global one for the same number.
                SqlBuilder.Append(") ORDER BY CASE WHEN FDBH='-1' THEN 0 ELSE 1 END");
                paramValues = new { FDBH = fdbh };
                global::System.Data.DataTable ds = DbHelper.SelectAll(SqlBuilder.ToString(), paramValues);
                if (ds != null && ds.Rows.Count > 0)
                {
                    // A field whose number has no row keeps the value the ConfigDataItem
                    // constructor leaves.
                    result = new ConfigData.ConfigDataItem();
                    for (int i = 0; i < ds.Rows.Count; i++)
                    {
                        Int64 id = DbUtils.GetInt64(ds.Rows[i]["JLBH"]);
                        string value = DbUtils.GetString(ds.Rows[i]["CUR_VAL"]);
                        switch (id)
                        {
                            case 1500001115:
                                // Assigned even when empty, so an empty store row replaces a
                                // global value. The same holds for the three BulkSP fields.
                                result.BGHQD = value;
                                break;
                            case 1500001116:
                                // Empty values are skipped, so an empty store row leaves an
                                // earlier global value in place. A non-numeric value makes
                                // int.Parse throw into the catch, which returns the item as filled
                                // so far without caching it.
                                if (!string.IsNullOrEmpty(value))
                                {
                                    result.KCKZFS = int.Parse(value);
                                }
                                break;
                            case 1500001113:
                                if (!string.IsNullOrEmpty(value))
                                {
                                    result.XPHLY = int.Parse(value);
                                }
                                break;
                            case 1500001114:
                                if (!string.IsNullOrEmpty(value))
                                {
                                    result.TOZT = int.Parse(value);
                                }
                                break;
                            case 1500001126:
                                if (!string.IsNullOrEmpty(value))
                                {
                                    result.TOCXZT = int.Parse(value);
                                }
                                break;
                            case 1080100002:
                                if (!string.IsNullOrEmpty(value))
                                {
                                    result.ZTCXJG = value;
                                }
                                break;
                            case 1500001117:
                                // An empty or non-numeric value here leaves the field at its
                                // default.
                                result.CXSPCOUNT = CommonUtils.StringToInt(value, result.CXSPCOUNT);
                                break;
                            case 1500001102:
                                result.BulkSP_JE = value;
                                break;
                            case 1500001103:
                                result.BulkSP_SL = value;
                                break;
                            case 1500001101:
                                result.BulkSP_ZL = value;
                                break;
                            case 1101002005:
                                // Same guarded parse as above; an empty PLULENGTH value keeps
                                // the default.
                                result.PLULENGTH = CommonUtils.StringToInt(value, result.PLULENGTH);
                                break;
                            default:
                                break;
                        }
                    }
                }
                // Any item built from at least one row is cached. With no rows the method returns
                // null and msgInfo stays null.
                if (result != null)
                {
                    CacheProc.AddCache("GetConfigData", 60, result, new String[] { fdbh });
                }
            }
            catch (Exception ex)
            {
                // Same error path as GetConfig: msgInfo is set and the uncached, possibly partly
                // filled item is returned.
                msgInfo = CommonService.PubData.ErrorMsg.E1002("GetConfigData", "", ex, CommonService.PubData.TipsMsg.GetTipInfo("20020"));
                return result;
            }
            return result;
        }
    }
}
