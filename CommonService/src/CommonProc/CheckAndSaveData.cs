/*
 * Records each interface call from a WebApiMonitorLog as one POSLOG row (request JSON, response,
 * result code, timing, thread) and reads those rows back by request id as CheckResponse items.
 * Both methods are gated on CommonUtils.CheckVersionBig("1.35"), and saving also depends on the
 * SAVEPOSLOGDB app setting. Neither passes database or mapping errors to the caller: they log a
 * warning and return false or the list built so far.
 */
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Text;
using System.Threading;
using static CommonService.CommonProc.CommonProc;

namespace CommonService.CommonProc
{
    /// <summary>
    /// 检验数据
    /// </summary>
    public class CheckAndSaveData
    {
        #region 保存接口请求信息
        /// <summary>
        /// 保存接口请求信息
        /// </summary>
        /// <param name="MonLog">接口请求监控记录</param>
        /// <param name="lx">类型</param>
        public static bool SaveRequest(WebApiMonitorLog MonLog, int lx)
        {
            #region 配置
            var SaveRequestFlag = ConfigurationManager.AppSettings["SAVEPOSLOGDB"];
            bool rtnFlag = true;
            // When CheckVersionBig("1.35") is false, saving is opt-in and continues only if
            // SAVEPOSLOGDB is "Y" in any letter case. When it is true, saving is opt-out, so a
            // missing or empty setting also saves and only a value other than "Y" skips. A skipped
            // save still returns true.
            if (!CommonUtils.CheckVersionBig("1.35"))
            {
                if (string.IsNullOrEmpty(SaveRequestFlag) || SaveRequestFlag.ToUpper() != "Y")
                {
                    return true;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(SaveRequestFlag) && SaveRequestFlag.ToUpper() != "Y")
                {
                    return true;
                }
            }
            #endregion

            #region 保存接口请求日志
            try
            {
                double proc_time = 0;
                // PROC_TIME is computed only for lx above 0 and stays 0 otherwise. A start of
                // 10:00:00.000 and an end of 10:00:01.250 give 1.25 seconds.
                if(lx > 0)
                {
                    proc_time = (MonLog.ExecuteEndTime - MonLog.ExecuteStartTime).TotalSeconds;
                }
                #region 保存接口请求日志
                StringBuilder sqlSb = new StringBuilder();
                object paraLogs = null;
                sqlSb.Length = 0;
                sqlSb.Append("insert into POSLOG(REQUESTID,LX,REQUEST,RESPONSE,RESCODE,RESMSG,KSSJ,JSSJ,PROC_TIME,CONTROLLERNAME,THREADID)");
                sqlSb.Append("values (:REQUESTID,:LX,:REQUEST,:RESPONSE,:RESCODE,:RESMSG,:KSSJ,:JSSJ,:PROC_TIME,:CONTROLLERNAME,:THREADID)");
                // A null ActionParamsRequest or response throws here and is caught below, so the
                // method returns false. THREADID is padded to two digits, so thread 7 is stored as
                // "07". RESPONSE is stored as given, and SelectRequest later parses it as JSON.
                paraLogs = new {
                    REQUESTID = MonLog.ActionParamsRequest.requestId,
                    LX = lx,
                    REQUEST = JsonHelper.ToJson(MonLog.ActionParamsRequest),
                    RESPONSE = MonLog.ActionParamsResponse,
                    RESCODE = MonLog.response.Code,
                    RESMSG = MonLog.response.Msg,
                    KSSJ = MonLog.ExecuteStartTime,
                    JSSJ = MonLog.ExecuteEndTime,
                    PROC_TIME = proc_time.ToString(),
                    CONTROLLERNAME = MonLog.ControllerName,
                    THREADID = Thread.CurrentThread.ManagedThreadId.ToString("00") };
                // Any row count other than exactly 1 is logged with that count and counts as
                // failure.
                int affectRows = DbHelper.InsertOrUpdateSqlWithTran(sqlSb.ToString(), paraLogs);
                if (affectRows != 1)
                {
                    LogHelper.Warn("接口记录保存失败！" + affectRows);
                    return false;
                }
                #endregion

            }
            catch (Exception ex)
            {
                // The exception is only logged, so the caller sees false.
                LogHelper.Warn("接口记录保存保存异常！" + ex.Message);
                rtnFlag = false;
            }
            #endregion
            return rtnFlag;
        }
        #endregion

        #region 查询接口请求信息(用于内部系统关联)
        /// <summary>
        /// 查询接口请求信息
        /// </summary>
        /// <param name="requestId">请求编号</param>
        /// <param name="lx">类型</param>
        public static List<CheckResponse> SelectRequest(string requestId, int lx)
        {
            List<CheckResponse> dataCheck = new List<CheckResponse>();
            // When CheckVersionBig("1.35") is false, no query runs and an empty list (not null) is
            // returned.
            if (!CommonUtils.CheckVersionBig("1.35"))
            {
                return dataCheck;
            }
            #region 查询接口请求日志
            try
            {
                StringBuilder sqlSb = new StringBuilder();
                object paraLogs = null;
                sqlSb.Length = 0;
                sqlSb.Append("select REQUESTID,LX,REQUEST,RESPONSE,RESCODE,RESMSG,KSSJ,JSSJ,PROC_TIME,CONTROLLERNAME,THREADID");
                sqlSb.Append(" from POSLOG");
                // Rows are matched on REQUESTID only and come back newest end time first, so one
                // request id can yield several entries with different lx values.
                sqlSb.Append(" where REQUESTID =:REQUESTID");
                sqlSb.Append(" order by JSSJ DESC");
                paraLogs = new {
                    REQUESTID = requestId,
                    LX = lx
                    };
                DataTable dtDatas = DbHelper.SelectAll(sqlSb.ToString(), paraLogs);
                if (dtDatas != null && dtDatas.Rows.Count > 0)
                {
                    for (int i = 0; i < dtDatas.Rows.Count; i++)
                    {
                        CheckResponse dataOne = new CheckResponse();
                        dataOne.lx = DbUtils.GetInt(dtDatas.Rows[i]["LX"]);
                        dataOne.threadId = DbUtils.GetString(dtDatas.Rows[i]["THREADID"]);
                        string jsonRes = DbUtils.GetString(dtDatas.Rows[i]["RESPONSE"]);
                        // An empty RESPONSE leaves info null, but lx and threadId are still
                        // filled.
                        if (!string.IsNullOrEmpty(jsonRes))
                        {
                            dataOne.info = JsonHelper.FromJson<ResultInfo<Object>>(jsonRes);
                        }
                        dataCheck.Add(dataOne);
                    }
                }

            }
            catch (Exception ex)
            {
                // Rows added before the failure stay in the list, so the caller may get a partial
                // result.
                LogHelper.Warn("接口记录查询异常！" + ex.Message);
            }
            #endregion
            return dataCheck;
        }
        /// <summary>
        /// One POSLOG row as SelectRequest returns it: the call type, the parsed response and the
        /// recorded thread id.
        /// </summary>
        public class CheckResponse
        {
            public int lx { get; set; }
            public ResultInfo<Object> info { get; set; }
            public string threadId { get; set; }
        }
        #endregion
    }
}
