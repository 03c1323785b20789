// Stand-in for CYInterface_TRTZT's bookkeeping of posts to the TRTZT 平台: the outcome of each post of a
// till record is written to POS_DDHL_DALSATEC, which the order flow reads back for retries.
using System;
using System.Text;
using CommonService.PubData;
using CommonService.Utils.Db;

namespace CYInterface_TRTZT.DBProc
{
    public class PosDBProc
    {
        public static bool UpdatePos_DDHL_DALSATEC(string storeId, string sktno, string jlbh, string reqStr, string resStr, int status, string msg, ref MsgInfo msgInfo)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" update POS_DDHL_DALSATEC set STATUS=:STATUS,FSCS=(FSCS+1),REQSTR=:REQSTR,RESSTR=:RESSTR,MSG=:MSG");
            sb.Append(" where FDBH=:FDBH and SKTNO=:SKTNO and JLBH=:JLBH");
            try
            {
                int effect = DbHelper.InsertOrUpdateSqlWithTran(sb.ToString(), new
                {
                    STATUS = status,
                    REQSTR = reqStr,
                    RESSTR = resStr,
                    MSG = msg,
                    FDBH = storeId,
                    SKTNO = sktno,
                    JLBH = jlbh
                });
                if (effect != 1)
                {
                    msgInfo = ErrorMsg.E2001("积分上传TRT表更新", "更新失败！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("积分上传TRT表更新", "", ex);
                return false;
            }
            return true;
        }
    }
}
