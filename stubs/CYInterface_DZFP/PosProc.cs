// Stand-in for the maker's client library CYInterface_DZFP (the 电子发票平台 connector). General is a small working
// replacement of the e-invoice scan (扫码开票): it keeps each scan it gets (table DZFP_SCAN, CYInterface_DZFP.sql)
// and answers from them. The other calls reach a remote platform that cannot be reached from here: they refuse,
// false with the reason.
using System;
using System.Data;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using Newtonsoft.Json.Linq;

namespace CYInterface_DZFP.Proc
{
    public class PosProc
    {
        private const string Unreachable = "电子发票平台接口不可用";

        /// <summary>
        /// 扫码开票：请求 {operater 接口标识码, orderno 记录编号, content}，应答 {status, message}。
        /// 同一款台同一记录编号的第一次扫码被受理并保存；再次扫码答复已受理的那次。
        /// </summary>
        public static bool General(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            JObject req = JObject.Parse(JsonHelper.ToJson(reqObj));
            string operater = (string)req["operater"], orderno = (string)req["orderno"], content = (string)req["content"];
            if (string.IsNullOrEmpty(operater)) { msgInfo = ErrorMsg.E1001("接口标识码"); return false; }
            if (string.IsNullOrEmpty(orderno)) { msgInfo = ErrorMsg.E1001("记录编号"); return false; }
            if (string.IsNullOrEmpty(content)) { msgInfo = ErrorMsg.E1001("content"); return false; }

            var key = new { OPERATER = operater, ORDERNO = orderno };
            DataTable dt = DbHelper.SelectAll("SELECT CONTENT,SJ FROM DZFP_SCAN WHERE OPERATER=:OPERATER AND ORDERNO=:ORDERNO", key);
            if (dt != null && dt.Rows.Count > 0)
            {
                resObj = new { status = "9999", message = "记录" + orderno + "已于" + Convert.ToDateTime(dt.Rows[0]["SJ"]).ToString("yyyy-MM-dd HH:mm:ss") + "扫码开票" };
                return true;
            }
            DbHelper.InsertOrUpdateSqlWithTran("INSERT INTO DZFP_SCAN (OPERATER,ORDERNO,CONTENT,SJ) VALUES (:OPERATER,:ORDERNO,:CONTENT,:SJ)",
                new { OPERATER = operater, ORDERNO = orderno, CONTENT = content, SJ = DateTime.Now });
            resObj = new { status = "0000", message = "记录" + orderno + "扫码开票已受理" };
            return true;
        }

        public static bool CancelFP(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = ErrorMsg.E2001(Unreachable);
            return false;
        }

        public static bool KJFP(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = ErrorMsg.E2001(Unreachable);
            return false;
        }

        public static bool QueryFP(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = ErrorMsg.E2001(Unreachable);
            return false;
        }
    }
}
