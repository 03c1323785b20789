/*
 * Loads every return-reason definition from THYYDEF as id/name pairs into an R_THYY result.
 */
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Db;
using System;
using System.Data;
using System.Linq;
using System.Text;

namespace BaseService.Common.DB
{
    public class THYYDEF_DB
    {
        #region 取下拉框内容
        /// <summary>
        /// 取下拉框内容
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="res"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool GetTHYYDEF(P_THYY paramInfo, out R_THYY res, out MsgInfo msgInfo)
        {
            msgInfo = null;
            res = null;
            try
            {
                StringBuilder strSql = new StringBuilder();
                object param = new Object();
                strSql.Length = 0;
                strSql.Append("SELECT THYYID,THYYMC from THYYDEF");
                // The empty anonymous object supplies no bind variables, because the query has no
                // placeholders.
                param = new
                {
                };
                DataTable dt = DbHelper.SelectAll(strSql.ToString(), param);
                // An empty table leaves res null while still returning true, so callers must
                // handle a null result as well as a false one.
                if (dt != null && dt.Rows.Count > 0)
                {
                    res = new R_THYY();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        THYYDEF TH_info = new THYYDEF();
                        TH_info.id = DbUtils.GetString(dt.Rows[i]["THYYID"]);
                        TH_info.name = DbUtils.GetString(dt.Rows[i]["THYYMC"]);
                        res.thyyList.Add(TH_info);
                    }

                }
            }
            catch (Exception ex)
            {
                // On an exception the error is logged, msgInfo carries E2001 with tip text 20054,
                // and false is returned; res may already hold the rows added before the failure.
                LogHelper.Error("GetTHYYDEF", "取退货原因失败", ex, "");
                msgInfo = ErrorMsg.E2001("GetTHYYDEF", "取退货原因失败", TipsMsg.GetTipInfo("20054"));
                return false;
            }
            return true;

        }
        #endregion
    }
}
