/*
 * Database helpers for orders and MQTT messages that report failure through a bool or null result
 * plus a MsgInfo out parameter, logging or wrapping exceptions instead of throwing them.
 * GetOrderBaseInfo looks up an order number in POS_ORDER and falls back to SKTPOS_ORDER.
 * GetMQTTInfo lists MQTTDEF rows with FSBJ = 0 whose KSSJ–JSSJ window contains the database's
 * current time. UpdateMQTTInfo sets FSBJ to 1 for one JLBH, which keeps that row out of later
 * GetMQTTInfo results.
 */
using CommonService.CommonProc;
using CommonService.PubData;
using CommonService.Utils;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using DataProvider;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace CommonService.CommonProc
{
    public class CommonProc
    {
        /// <summary>
        /// Outputs start as "" and 0 so they hold defined values on failure. When several rows
        /// share the order number, only the first returned row is used.
        /// </summary>
        public static bool GetOrderBaseInfo(int storeId, string orderNo,out string sktno,out int jlbh,out int billId, out MsgInfo msgInfo)
        {
            sktno = "";
            jlbh = 0;
            billId = 0;
            msgInfo = null;
            System.Text.StringBuilder sqlCondi = new System.Text.StringBuilder();
            object paramCondi = new object();
            try
            {
                sqlCondi.Append("select SKTNO,JLBH,XFJLID");
                sqlCondi.Append(" from POS_ORDER where ORDERNO =:ORDERNO");
                paramCondi = new { ORDERNO = orderNo };
                System.Data.DataTable dt = DbHelper.SelectAll(sqlCondi.ToString(), paramCondi);
                if (dt != null && dt.Rows.Count > 0)
                {
                    sktno = DbUtils.GetString(dt.Rows[0]["SKTNO"]);
                    jlbh = DbUtils.GetInt(dt.Rows[0]["JLBH"]);
                    billId = DbUtils.GetInt(dt.Rows[0]["XFJLID"]);
                }
                else
                {
                    // Resetting Length clears the builder so the fallback query is built from
                    // scratch instead of being appended to the first one.
                    sqlCondi.Length = 0;
                    sqlCondi.Append("select SKTNO,JLBH,XFJLID");
                    sqlCondi.Append(" from SKTPOS_ORDER where ORDERNO =:ORDERNO");
                    paramCondi = new { ORDERNO = orderNo };
                    dt = DbHelper.SelectAll(sqlCondi.ToString(), paramCondi);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        sktno = DbUtils.GetString(dt.Rows[0]["SKTNO"]);
                        jlbh = DbUtils.GetInt(dt.Rows[0]["JLBH"]);
                        billId = DbUtils.GetInt(dt.Rows[0]["XFJLID"]);
                    }
                    else
                    {
                        // Not finding the order in either table returns false with tip 20039. A
                        // database exception also uses that tip but different text, and it is
                        // logged as well.
                        msgInfo = ErrorMsg.E2001("GetOrderBaseInfo", "订单不存在!", TipsMsg.GetTipInfo("20039"));
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Error("订单" + orderNo + "订单查找异常！", e);
                msgInfo = ErrorMsg.E2001("GetOrderBaseInfo","订单查找异常!", TipsMsg.GetTipInfo("20039"));
                return false;
            }
            return true;
        }
        /// <summary>
        /// 获取MQTT信息
        /// </summary>
        public static List<MQTTInfo> GetMQTTInfo(out MsgInfo msgInfo)
        {
            // The list stays null when no rows match or the query fails before the loop, so
            // callers must handle null as well as an empty result.
            List<MQTTInfo> list = null;
            msgInfo = null;
            System.Text.StringBuilder sqlCondi = new System.Text.StringBuilder();
            object paramCondi = new object();
            try
            {
                sqlCondi.Length = 0;
                sqlCondi.Append(" select JLBH,SKTNO,THEME,LX,KSSJ,JSSJ,THEMECONTENT");
                sqlCondi.Append(" FROM MQTTDEF ");
                sqlCondi.Append(" WHERE FSBJ=0");
                // The database's own current-time expression is placed in the SQL text, so the
                // window is compared against the database clock, not the server's.
                sqlCondi.Append(" AND KSSJ <=" + DbUtils.GetSYSDATE());
                sqlCondi.Append(" AND JSSJ >=" + DbUtils.GetSYSDATE());
                paramCondi = new { };
                var dt = DbHelper.SelectAll(sqlCondi.ToString(), paramCondi, false);
                if (dt != null && dt.Rows.Count > 0)
                {
                    list = new List<MQTTInfo>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        var item = new MQTTInfo
                        {
                            theme = DbUtils.GetString(dt.Rows[i]["THEME"]),
                            themeContent = DbUtils.GetString(dt.Rows[i]["THEMECONTENT"]),
                            sktno = DbUtils.GetString(dt.Rows[i]["SKTNO"]),
                            jlbh = DbUtils.GetString(dt.Rows[i]["JLBH"]),
                            lx = DbUtils.GetString(dt.Rows[i]["LX"]),
                            kssj = DbUtils.GetDateTime(dt.Rows[i]["KSSJ"]),
                            jssj = DbUtils.GetDateTime(dt.Rows[i]["JSSJ"])
                        };
                        list.Add(item);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Error("MQTT查找异常！GetMQTTInfo", e);
                msgInfo = ErrorMsg.E1002("MQTT查找异常", "", e, "");
                // If an exception occurs partway through the loop, the rows built so far are
                // returned together with msgInfo.
                return list;
            }
            return list;
        }
        public static bool UpdateMQTTInfo(MQTTInfo info, out MsgInfo msgInfo)
        {
            int nRet = -1;
            msgInfo = null;
            System.Text.StringBuilder sqlCondi = new System.Text.StringBuilder();
            try
            {
                object paramCondi = new object();
                sqlCondi.Length = 0;
                sqlCondi.Append(" UPDATE MQTTDEF SET FSBJ=1 WHERE JLBH=:JLBH ");
                paramCondi = new { JLBH = info.jlbh };
                nRet = DbHelper.InsertOrUpdateSqlWithTran(sqlCondi.ToString(), paramCondi);
                // Success requires exactly one updated row. An unknown JLBH gives 0 and reports
                // failure, and so would several rows sharing the JLBH.
                if (nRet != 1)
                {
                    msgInfo = ErrorMsg.E2001("UpdateMQTTInfo", "UpdateMQTTInfo更新失败！", "");
                    return false;
                }
            }
            catch (Exception e)
            {
                msgInfo = ErrorMsg.E1002("UpdateMQTTInfo", "", e, "");
                return false;
            }
            return true;
        }
    }
}
