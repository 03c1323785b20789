/*
 * Looks up customer rows by phone number, joining GKXX to SHQY on the area record key so each row
 * also carries the area's QYMC and CODE.
 */
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using System;
using System.Text;

namespace BaseService.Common.DB
{
    public class GKXX_DB
    {
        /// <summary>
        /// 获取顾客信息
        /// </summary>
        /// <param name="req"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public static bool GetGKXXInfo(P_GetGKXXInfo req, out object info, out MsgInfo msgInfo)
        {
            msgInfo = null;
            info = null;
            StringBuilder strSql = new StringBuilder();
            object param = new Object();
            strSql.Length = 0;
            strSql.Append("SELECT A.*,B.QYMC,B.CODE FROM GKXX A,SHQY B WHERE A.SHQY=B.JLBH AND A.SJDH=:SJDH");
            param = new
            {
                sjdh = req.phone
            };
            // Whatever DbUtils.GetSQLResult returns is passed out unchanged; only a null result
            // gives false, with msgInfo as that call left it.
            info = DbUtils.GetSQLResult(strSql, param, out msgInfo);
            if (info == null)
            {
                return false;
            }
            return true;
        }
    }
}
