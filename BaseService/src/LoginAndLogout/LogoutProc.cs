/*
 * Logs a register out by setting STATUS to 0 on its POS_MONITOR row for the given register and
 * store.
 */
using System;
using System.Linq;
using System.Text;

using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using BaseService.LoginAndLogout.DB;

namespace BaseService.LoginAndLogout
{
    /// <summary>
    /// 退出逻辑
    /// </summary>
    public class LogoutProc
    {
        public static bool LoginOut(P_MONITOR paramInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            int iRet = -1;
            StringBuilder strSql = new StringBuilder();
            try
            {
                #region 更新Monitor
                object objInput = new object();
                strSql.Append(" update POS_MONITOR set STATUS=0 where SKTNO=:SKTNO and FDBH=:FDBH");
                objInput = new { SKTNO = paramInfo.sktno, FDBH = paramInfo.storeCode };
                // The affected row count is not checked, so a register with no monitor row still
                // logs out with true. Only an exception gives false, with tip 20027.
                iRet = DbHelper.InsertOrUpdateSqlWithTran(strSql.ToString(), objInput);
                #endregion
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("LoginOut", "", ex, TipsMsg.GetTipInfo("20027"));
                return false;
            }
            return true;
        }
    }
}
