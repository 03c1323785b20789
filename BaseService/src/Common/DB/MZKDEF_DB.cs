/*
 * Fetches the SKFS_CZK rows whose MZKTYPE equals req.type, passing the value as a named bind
 * parameter, and returns the untyped result of DbUtils.GetSQLResult together with its message.
 */
using CommonService.PubData;
using CommonService.Utils.Db;
using System;
using System.Linq;
using System.Text;

namespace BaseService.Common.DB
{
  public  class MZKDEF_DB
    {
        /// <summary>
        /// 获取储值卡收款方式信息
        /// </summary>
        /// <param name="req"></param>
        /// <param name="info"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool GetCZKCode(P_GetCZKCode req,out object info, out MsgInfo msgInfo)
        {
            msgInfo = null;
            info = null;

            //查询数据库
            StringBuilder sBuilder = new StringBuilder();
            Object param = new Object();

            sBuilder.Length = 0;
            sBuilder.Append("SELECT * FROM SKFS_CZK WHERE MZKTYPE=:MZKTYPE");
            // The anonymous object's property name has to match the :MZKTYPE placeholder, because
            // that is how the value is bound; a null req throws here before any query runs.
            param = new
            {
                MZKTYPE=req.type
            };

            info = DbUtils.GetSQLResult(sBuilder, param, out msgInfo);
            // False is returned only when GetSQLResult gives null, and msgInfo is left exactly as
            // that call set it.
            if (info==null)
            {
                return false;
            }
            
            return true;
        }
    }
}
