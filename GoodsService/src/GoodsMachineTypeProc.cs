/*
 * Reads every row of the SPJX table through DbHelper.SelectAll and copies each row into a
 * spjxItem, returning the items in an out list, with a bool result and an out MsgInfo for
 * failures.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

using CommonService.PubData;

using CommonService.Utils.Db;
using System;

namespace GoodsService.Bussiness
{
    public class GoodsMachineTypeProc
    {
        public static bool GetSPJX(out List<spjxItem> spjxList, out MsgInfo msgInfo)
        {
            msgInfo = null;
            // Created before the query, so callers always get a non-null list, even after an
            // exception.
            spjxList = new List<spjxItem>();

            StringBuilder sbCondition = new StringBuilder();

            SqlParameter[] parameters = { };
            try
            {
                sbCondition.Append("select ID,NAME,PYM,BJ_ZZJH,BJ_ZZXS,BJ_YJJX,BJ_GTSP ");
                sbCondition.Append(" from SPJX ");
                // The query has no placeholders, so the parameter array stays empty.
                parameters = new SqlParameter[]
                {
                };


                DataTable goodstable = CommonService.Utils.Db.DbHelper.SelectAll(sbCondition.ToString(), parameters);
                // A null or empty table skips the loop and leaves the list empty.
                if (goodstable != null && goodstable.Rows.Count > 0)
                {
                    for (int i = 0; i < goodstable.Rows.Count; i++)
                    {
                        spjxItem item = new spjxItem();
                        item.id = DbUtils.GetInt(goodstable.Rows[i]["ID"]);
                        item.name = DbUtils.GetString(goodstable.Rows[i]["NAME"]);
                        // PYM fills the code field; the other columns fill fields of matching
                        // names.
                        item.code = DbUtils.GetString(goodstable.Rows[i]["PYM"]);
                        item.BJ_ZZJH = DbUtils.GetInt(goodstable.Rows[i]["BJ_ZZJH"]);
                        item.BJ_ZZXS = DbUtils.GetInt(goodstable.Rows[i]["BJ_ZZXS"]);
                        item.BJ_YJJX = DbUtils.GetInt(goodstable.Rows[i]["BJ_YJJX"]);
                        item.BJ_GTSP = DbUtils.GetInt(goodstable.Rows[i]["BJ_GTSP"]);

                        spjxList.Add(item);
                    }
                }
            }
            catch (System.Exception)
            {
                // Errors from the query or any row end up here, and rows added before the error
                // stay in the list.
                msgInfo = ErrorMsg.E2001("GetSPJX", "取商品机型异常");
                return false;
            }

            // True once the query has run: an empty list then means no rows, and msgInfo stays
            // null; a failed read returns false with msgInfo set.
            return true;
        }
    }
}
