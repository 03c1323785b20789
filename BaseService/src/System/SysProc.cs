/*
 * Reads per-system API settings from POS_SYSTEM by system key and resolves a login token to a
 * member user ID through B2C_HYXXTOKEN. Both methods log and swallow database exceptions and fall
 * back to empty strings instead of failing.
 */
using CommonService;
using CommonService.PubData;
using CommonService.Utils;
using CommonService.Utils.Db;
using System;
using System.Data;
using System.Text;

namespace BaseService.System
{
    /// <summary>
    /// 系统基础类
    /// </summary>
    public class SysProc
    {
        public void GetApiSysInfo(string sys_key, out string SysId, out string SecretKey, out string shdm, out string wxid, out string ddly, out string dhfs)
        {
            SysId = string.Empty;
            SecretKey = string.Empty;
            shdm = string.Empty;
            wxid = string.Empty;
            ddly = string.Empty;
            dhfs = string.Empty;

            StringBuilder strSql = new StringBuilder();
            try
            {
                strSql.Length = 0;
                // With an empty key no query runs, and every out value stays empty.
                if (!string.IsNullOrEmpty(sys_key))
                {
                    object paramObj = new object();
                    strSql.Append("select ID,NAME,SYSKEY,SECRETKEY,SHDM,DDLY from POS_SYSTEM WHERE SYSKEY=:SYSKEY");
                    paramObj = new { SYSKEY = sys_key };
                    DataTable ds = DbHelper.SelectAll(strSql.ToString(), paramObj);
                    if (ds != null && ds.Rows.Count > 0)
                    {
                        // Only the first matching row is read; wxid and dhfs are not selected and
                        // stay empty.
                        SysId = DbUtils.GetString(ds.Rows[0]["ID"]);
                        SecretKey = DbUtils.GetString(ds.Rows[0]["SECRETKEY"]);
                        shdm = DbUtils.GetString(ds.Rows[0]["SHDM"]);
                        ddly = DbUtils.GetString(ds.Rows[0]["DDLY"]);
                    }
                }
            }
            catch (Exception ex)
            {
                // Out values assigned before the exception keep their values; the rest stay empty.
                LogHelper.Error(" 取POS_SYSTEM异常！", ex);
            }
        }

        /// <summary>
        /// Returns the USERID for the exact DDLY and TOKEN pair, or an empty string when either
        /// input is empty, nothing matches, or the query throws; msgInfo is never set.
        /// </summary>
        public string GetHyIdByToken(string ddly, string loginToken, out MsgInfo msgInfo)
        {
            msgInfo = null;
            string token = string.Empty;


            if (string.IsNullOrEmpty(ddly) || string.IsNullOrEmpty(loginToken))
            {
                return token;
            }

            StringBuilder strSql = new StringBuilder();
            try
            {
                object paramObj = new object();
                strSql.Length = 0;
                strSql.Append("select USERID from B2C_HYXXTOKEN");
                strSql.Append(" WHERE DDLY=:DDLY AND TOKEN=:TOKEN");
                paramObj = new
                {
                    DDLY = ddly,
                    TOKEN = loginToken
                };
                DataTable ds = DbHelper.SelectAll(strSql.ToString(), paramObj);
                if (ds != null && ds.Rows.Count > 0)
                {
                    // When several rows match, the first one returned is used.
                    token = DbUtils.GetString(ds.Rows[0]["USERID"]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(" 取GetHyIdByToken异常！", ex);
            }
            return token;
        }
    }
}
