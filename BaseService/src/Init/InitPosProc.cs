/*
 * Prepares a POS terminal at startup. InitPos checks the request and resolves the terminal number
 * to a register number and store code through the POSCFG table. It stamps the result with the
 * database server's clock and then asks VELLAVANProc to confirm that register's status. A failed
 * step returns false with msgInfo set, and each later step runs only after the earlier ones
 * succeed. TestConnection separately reads the database clock with a query adapted to the
 * configured database type.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;

using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using BaseService.Common;

namespace BaseService.Init
{
    public class InitPosProc
    {
        public static bool InitPos(P_Init paramInfo, out R_Init resultInfo, out MsgInfo msgInfo)
        {
            resultInfo = null;
            msgInfo = null;

            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("数据缺失");
                return false;
            }

            // Only null is rejected here. An empty terminal number passes on and fails later in
            // the POSCFG lookup with the not-configured message.
            if (paramInfo.terminalNo == null)
            {
                msgInfo = ErrorMsg.E2001("终端号无效");
                return false;
            }

            bool result = GetInitInfo(paramInfo, out resultInfo, out msgInfo);
            if (!result || resultInfo == null)
            {
                return false;
            }

            // The zero and empty arguments are passed through unchanged from this call; their
            // meaning is defined by CheckVellavanStatus.
            result = VELLAVANProc.CheckVellavanStatus(resultInfo.sktno, resultInfo.storeCode, 0, "", paramInfo.terminalNo,"", out msgInfo);
            // When the status check fails, resultInfo stays filled from the lookup, so callers
            // must go by the return value rather than by resultInfo being non-null.
            if (!result)
            {
                return false;
            }
            return true;
        }

        private static bool GetInitInfo(P_Init paramInfo, out R_Init resultInfo, out MsgInfo msgInfo)
        {
            resultInfo = null;
            msgInfo = null;

            // 执行SQL，返回结果集
            StringBuilder sbSql = new StringBuilder();
            try
            {
                resultInfo = new R_Init();
                resultInfo.databaseTime = global::System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // The stored value is the database server's time, not the local clock, formatted
                // as yyyy-MM-dd HH:mm:ss.
                resultInfo.databaseTime = DbUtils.GetDatebaseDateTime().ToString("yyyy-MM-dd HH:mm:ss");

                object _param = new object();

                sbSql.Length = 0;
                sbSql.Append("select SKTNO,FDBH from POSCFG  ");
                sbSql.Append(" where TERMINAL=:TERMINAL");


                _param = new { TERMINAL = paramInfo.terminalNo };
                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), _param);
                // If several POSCFG rows share the terminal, only the first returned row is used.
                if (dt != null && dt.Rows.Count > 0)
                {
                    resultInfo.sktno = DbUtils.GetString(dt.Rows[0]["SKTNO"]);
                    resultInfo.storeCode = DbUtils.GetString(dt.Rows[0]["FDBH"]);
                }
                else
                {
                    msgInfo = ErrorMsg.E2001("GetInitInfo", "没有查到此设备(" + paramInfo.terminalNo + " )配置", "");
                    return false;
                }
            }
            catch (Exception)
            {
                // Any exception, including a database failure, is reported with the same
                // not-configured message as a missing row.
                msgInfo = ErrorMsg.E2001("GetInitInfo", "没有查到此设备(" + paramInfo.terminalNo + " )配置", "");
                return false;
            }
            return true;
        }

        public static bool TestConnection(out string databaseTime, out MsgInfo msgInfo)
        {
            DateTime dt = DateTime.Now.Date;
            databaseTime = string.Empty;
            // Unlike the other methods, success leaves msgInfo as a new empty MsgInfo rather than
            // null.
            msgInfo = new MsgInfo();

            try
            {
                // 执行SQL，返回结果集
                StringBuilder sbSql = new StringBuilder();

                string sql = "SELECT " + DbUtils.GetSYSDATE("SYSDATE") + " TIME FROM DUAL";
                if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.SQLSERVER)
                {
                    // SQL Server has no DUAL table, so the clause is removed. The whole statement
                    // is upper-cased first so that the replacement matches.
                    sql = sql.ToUpper().Replace("FROM DUAL", "");
                }
                sbSql.Append(sql);


                DataTable dtResult = DbHelper.SelectAll(sbSql.ToString());
                // An empty result still returns true, with databaseTime left empty.
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    databaseTime = dtResult.Rows[0]["TIME"].ToString();
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("TestConnection", "", ex, "");
                return false;
            }
            return true;
        }
    }
}
