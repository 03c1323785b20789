/*
 * Reads every row of the BANKDEF table through DbUtils.GetSQLResult with an empty parameter object
 * and returns the result untyped, reporting success whenever that result is not null.
 */
using CommonService.PubData;
using CommonService.Utils.Db;
using System;
using System.Linq;
using System.Text;

namespace BaseService.Common.DB
{
  public  class BANKDEF_DB
    {
        /// <summary>
        /// 获取支付宝跟微信接口信息
        /// </summary>
        /// <param name="req"></param>
        /// <param name="info"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool GetZPInfo(P_GetZPInfo req, out object info, out MsgInfo msgInfo)
        {
            msgInfo = null;
            info = null;
            //查询数据库
            StringBuilder sBuilder = new StringBuilder();
            Object param = new Object();
            sBuilder.Length = 0;
            sBuilder.Append("SELECT * FROM BANKDEF");
            param = new { };
            info = DbUtils.GetSQLResult(sBuilder, param, out msgInfo);
            // A null result is the only failure signal; msgInfo then holds whatever GetSQLResult
            // put into it, so callers read the reason from there.
            if (info == null)
            {
                return false;
            }
            return true;
        }
    }
}
