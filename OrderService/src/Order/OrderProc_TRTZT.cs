/*
 * Pending order requests are stored as JSON in the POS_DDHL_DALSATEC table, and this code sends
 * each one through CYInterface_TRTZT.Proc.PosProc.General and records the outcome.
 * BackgroundThreadPostOrderToDALSATEC first calls QueryPos_DDHL_DALSATEC to load the pending rows,
 * then passes each usable request to DoPostOrdertoDALSATEC. After every send,
 * UpdatePos_DDHL_DALSATEC writes back the request JSON, the response JSON, a status of 0 on
 * failure or 1 on success, and the error text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using static CommonService.PubData.CYInterfaceData;
using CommonService;

namespace OrderService.Order
{
    public class OrderProc_TRTZT
    {
        /// <summary>
        /// 回流积分到TRT
        /// </summary>
        public static bool DoPostOrdertoDALSATEC(CYInterface_Request reqObj, out MsgInfo msgInfo)
        {
            msgInfo = null;
            string errstr = "";
            object respObj = null;
            try
            {
                // A null request or null Data fails with E2001 before anything is sent or written
                // back.
                if (reqObj == null || reqObj.Data == null)
                {
                    msgInfo = ErrorMsg.E2001("未找到此订单");
                    return false;
                }

                // General fills respObj and errstr by ref, so both are already set when the
                // failure row is written with status 0.
                if (!CYInterface_TRTZT.Proc.PosProc.General(reqObj, ref respObj, ref errstr))
                {
                    CYInterface_TRTZT.DBProc.PosDBProc.UpdatePos_DDHL_DALSATEC(reqObj.StoreId, reqObj.Sktno, reqObj.Jlbh, JsonHelper.ToJson(reqObj), JsonHelper.ToJson(respObj), 0, errstr, ref msgInfo);

                    return false;
                }

                // Status 1 is written here, and the update may set msgInfo through its ref
                // parameter.
                CYInterface_TRTZT.DBProc.PosDBProc.UpdatePos_DDHL_DALSATEC(reqObj.StoreId, reqObj.Sktno, reqObj.Jlbh, JsonHelper.ToJson(reqObj), JsonHelper.ToJson(respObj), 1, errstr, ref msgInfo);

                // A message from the update is rewrapped with E0, but the method still returns
                // true because the send succeeded.
                if (msgInfo != null)
                {
                    msgInfo = ErrorMsg.E0(msgInfo.msg + "   ", errstr);
                }
            }
            catch (Exception ex)
            {
                // Thrown exceptions are logged with OrderNo and return false, and msgInfo keeps
                // whatever value it already had.
                LogHelper.Error("积分上传回流TRT异常！" + reqObj.OrderNo, ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 后台线程调用
        /// </summary>
        public static bool BackgroundThreadPostOrderToDALSATEC()
        {
            MsgInfo msgLog = null;
            try
            {
                LogHelper.Info("积分上传TRT接口！", "");
                List<CYInterface_Request> list = QueryPos_DDHL_DALSATEC(out msgLog);
                // False only means no rows were pending; individual send failures still end in
                // true.
                if (list == null || list.Count <= 0)
                {
                    return false;
                }
                foreach (CYInterface_Request orderJLH in list)
                {
                    if (orderJLH == null || orderJLH.Data == null)
                    {
                        continue;
                    }
                    // The result and msgLog are discarded, because DoPostOrdertoDALSATEC already
                    // writes each outcome back to the table.
                    DoPostOrdertoDALSATEC(orderJLH, out msgLog);

                }

            }
            catch (Exception ex)
            {
                LogHelper.Error("积分上传TRT异常！", ex);
            }
            // Also reached after a caught exception, so true does not mean every send succeeded.
            return true;
        }


        public static List<CYInterface_Request> QueryPos_DDHL_DALSATEC(out MsgInfo msgInfo)
        {
            msgInfo = null;
            List<CYInterface_Request> list = null;
            StringBuilder sb = new StringBuilder();
            object objPars = new object();
            try
            {
                sb.Length = 0;
                sb.Append("select REQSTR from POS_DDHL_DALSATEC");
                sb.Append(" where STATUS=0");
                // Only rows with STATUS 0 and FSCS from 1 to 9 are picked up, so FSCS 0 or 10 and
                // above are skipped.
                sb.Append(" AND FSCS>=1 AND FSCS<10");
                sb.Append(" ORDER BY FSCS");
                objPars = new
                {
                };
                DataTable dt = DbHelper.SelectAll(sb.ToString(), objPars);
                if (dt != null && dt.Rows.Count > 0)
                {
                    list = new List<CYInterface_Request>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string strData = DbUtils.GetString(dt.Rows[i]["REQSTR"]);
                        // A row whose JSON deserializes to null is still added, and the background
                        // caller skips it.
                        CYInterface_Request itemData = JsonHelper.FromJson<CYInterface_Request>(strData);

                        list.Add(itemData);
                    }
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("积分上传TRT表查询失败", "", ex, "");
                LogHelper.Error("积分上传TRT表查询失败！", ex);
                // After a failure, list is null if the query threw, or holds only the rows read
                // before the error.
                return list;
            }
            return list;
        }

    }
}
