/*
 * Reads and writes single text values in OTHERINFO, with each row keyed by ID plus an integer LX.
 * GetOtherInfo returns the INFO of the first matching row, or an empty string. SaveOtherInfo
 * inserts one row under a key the caller supplies or a newly generated GUID. It hands that key
 * back only when exactly one row was inserted.
 */
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Db;
using DataProvider;
using System;
using System.Data;
using System.Linq;
using System.Text;

namespace BaseService.Common.DB
{
    public class OTHERINFO_DB
    {
        /// <summary>
        /// 获其他信息
        /// </summary>
        /// <param name="lx"></param> 
        /// <param name="info"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool GetOtherInfo(int lx, string id, out string info, out MsgInfo msgInfo)
        {
            // info starts empty, so both a missing row and a failed query leave the caller with an
            // empty string.
            info = "";
            msgInfo = null; 
            try
            {
                StringBuilder strSql = new StringBuilder();
                object param = new Object();
                //查询其他信息
                strSql.Length = 0;
                strSql.Append("select INFO from OTHERINFO where ID=:ID AND LX=:LX");
                param = new
                {
                    id = id,
                    lx = lx
                };
                DataTable dt = DbHelper.SelectAll(strSql.ToString(), param);
                if (dt != null && dt.Rows.Count > 0)
                {
                    info = DbUtils.GetString(dt.Rows[0]["INFO"]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetOtherInfo", "取OtherInfo异常", ex,"");
                msgInfo = ErrorMsg.E2001("GetOtherInfo", "取OtherInfo异常", "");
                
            }
            // True is returned on every path, including after an exception, so callers can tell a
            // failure apart only by a non-null msgInfo.
            return true;
        }
        /// <summary>
        /// 保存其他信息
        /// </summary>
        /// <param name="lx"></param>
        /// <param name="info"></param> 
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool SaveOtherInfo(int lx, string info, out string id, out MsgInfo msgInfo,string ids="", IDataProvider _dataProvider = null)
        {
            msgInfo = null;
            int rst = -1;
            // id stays empty unless the insert succeeds.
            id = "";
            string newId = "";
            StringBuilder strSql = new StringBuilder();
            try
            {
                // A non-empty ids is used as the key verbatim; otherwise a fresh GUID string is
                // generated.
                if (!string.IsNullOrEmpty(ids))
                {
                    newId = ids;
                }
                else
                {
                    newId = global::System.Guid.NewGuid().ToString();
                }

                object param = new Object();
                //保存其他信息
              
                strSql.Append(" INSERT INTO OTHERINFO(ID,LX,INFO) VALUES(:ID,:LX,:INFO)");

                param = new
                {
                    id = newId,
                    lx = lx,
                    info = info
                };
                // With a caller-supplied provider the insert runs on that connection and so shares
                // the caller's open work; without one, InsertOrUpdateSqlWithTran performs it on
                // its own.
                if (_dataProvider != null)
                {
                    rst = DbHelper.InsertOrUpdateSql(_dataProvider, strSql.ToString(), param);
                }
                else
                {
                    rst = DbHelper.InsertOrUpdateSqlWithTran(strSql.ToString(), param);
                }
               
                // Anything other than exactly one affected row is a failure: msgInfo gets E2001,
                // false is returned and id is still empty.
                if (rst != 1)
                {
                    msgInfo = ErrorMsg.E2001("SaveOtherInfo", "SaveOtherInfo失败！", "");
                    return false;
                }
                id = newId;
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("SaveOtherInfo", "", ex, "");
                return false;
            }
            return true;
        }
    }
}
