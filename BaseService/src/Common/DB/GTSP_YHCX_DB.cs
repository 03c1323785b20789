/*
 * Reads the SKFS_YH and SKFS_FD columns of the GTSP_YHCX rows that are in effect right now for a
 * given store, YHLX and SKFS_YH value, and returns the raw result of DbUtils.GetSQLResult.
 */
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Db;
using System;
using System.Text;

namespace BaseService.Common.DB
{
    public class GTSP_YHCX_DB
    {
        /// <summary>
        /// 取合作机构
        /// </summary>
        /// <param name="req"></param>
        /// <param name="info"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool GetSKFSYHInfo(P_GetSKFSYHInfo req, out  object info, out MsgInfo msgInfo)
        {
            msgInfo = null;
            info = null;
            StringBuilder strSql = new StringBuilder();
            object param = new Object();
            strSql.Length = 0;
            strSql.Append("SELECT SKFS_YH,SKFS_FD FROM GTSP_YHCX WHERE  KSRQ<=:KSRQ");
            strSql.Append(" AND JSRQ>=:JSRQ AND FDBH=:FDBH AND YHLX=:YHLX AND SKFS_YH=:SKFS_YH");
            // Both date bounds take the current time, so a row matches only while KSRQ <= now <=
            // JSRQ.
            param = new
            {
                ksrq = DateTime.Now,
                jsrq = DateTime.Now,
                fdbh = req.fdbh,
                yhlx = req.yhlx,
                skfs_yh = req.skfs_yh
            };
            // A null result from the query gives false, with msgInfo as GetSQLResult set it; any
            // other result counts as success.
            info = DbUtils.GetSQLResult(strSql, param, out msgInfo);
            if (info == null)
            {
                return false;
            }
            return true;
        }
    }
}
