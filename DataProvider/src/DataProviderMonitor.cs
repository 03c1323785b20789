/*
 * Records executed SQL, either by forwarding it over a TCP socket or by writing it to a log,
 * depending on application settings. SendMsg_sql collects the request URL and a request dump from
 * HttpConstruct. When a ClientPort setting exists and IsRecordExecSQL is on, it joins URL, SQL,
 * formatted parameters, request dump and session ID into one delimited message for BFSocketProc.
 * With recording on but no port, it writes a debug log entry with the elapsed time instead. Calls
 * with type 5 also go to the error log, whatever the settings, and each setting is reread from
 * configuration on every property access.
 */
using BFLogFactory;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Web;

namespace DataProvider
{
    public class DataProviderMonitor
    {
        /// <summary>
        /// Both writers are created on first use through Log and E_Log: debug entries go to the
        /// "DBLOG" writer, errors and socket failures to "E_DBLOG".
        /// </summary>
        private LogWriter _log;
        private LogWriter _elog;

        public LogWriter Log
        {
            get
            {
                if (_log == null)
                    _log = new LogWriter("DBLOG");
                return _log;
            }
        }

        public LogWriter E_Log
        {
            get
            {
                if (_elog == null)
                    _elog = new LogWriter("E_DBLOG");
                return _elog;
            }
        }

        /// <summary>
        /// 监听端口
        /// </summary>
        public string ClientPort
        {
            get
            {
                string strClientPort = System.Configuration.ConfigurationManager.AppSettings["ClientPort"];
                // A missing setting becomes an empty string, which SendMsg_sql takes as "do not
                // forward over the socket".
                if (string.IsNullOrEmpty(strClientPort))
                {
                    strClientPort = "";
                }
                return strClientPort;
            }
        }

        /// <summary>
        /// 是否需要记录执行SQL
        /// </summary>
        public bool IsRecordExecSQL
        {
            get
            {
                string strIsRecordExecSQL = System.Configuration.ConfigurationManager.AppSettings["IsRecordExecSQL"];
                if (string.IsNullOrEmpty(strIsRecordExecSQL))
                {
                    strIsRecordExecSQL = "";
                }
                // Upper-casing makes the test case-insensitive, so "true" or "True" turn recording
                // on, and any other value, including a missing one, turns it off.
                return strIsRecordExecSQL.ToUpper() == "TRUE";
            }
        }

        /// <summary>
        /// 监听IP
        /// </summary>
        public string ClientIP
        {
            get
            {
                string strClientIP = System.Configuration.ConfigurationManager.AppSettings["ClientIP"];
                if (string.IsNullOrEmpty(strClientIP))
                {

                    // With no ClientIP setting, the monitor address falls back to the caller's
                    // address, trying REMOTE_ADDR, then UserHostAddress.
                    // Outside a request it stays null and nothing is sent.
                    if (HttpContext.Current != null)
                    {
                        if (string.IsNullOrEmpty(strClientIP))
                        {
                            strClientIP = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
                        }
                        if (string.IsNullOrEmpty(strClientIP))
                        {
                            strClientIP = HttpContext.Current.Request.UserHostAddress;
                        }
                    }
                }
                return strClientIP;
            }
        }

        /// <summary>
        /// 上送日志信息到本地端口
        /// </summary>
        /// <param name="sql">执行的sql</param>
        /// <param name="begin">开始时间</param>
        /// <param name="end">结束时间</param>
        /// <param name="obj">sql参数</param>
        public void SendMsg_sql(string sql, int type, DateTime begin, DateTime end, params object[] obj)
        {
            string url = string.Empty;
            string httpContent = string.Empty;
            try
            {
                //防止HttpContext.Current为NULL时引发异常
                url = HttpContext.Current == null ? "OTHER" : HttpContext.Current.Request?.Url?.ToString();
                // If reading the request throws, url and httpContent keep whatever was assigned
                // before the exception, and the method carries on.
                httpContent = HttpConstruct.HttpContent;
            }
            catch (Exception)
            {
            }
            if (!string.IsNullOrEmpty(ClientPort) && IsRecordExecSQL)
            {
                try
                {
                    // If ClientIP resolves to nothing, the message is dropped with no log entry,
                    // because the debug branch below is not reached.
                    if (!string.IsNullOrEmpty(ClientIP))
                    {
                        string sessionID = HttpContext.Current != null && HttpContext.Current.Session != null
                            ? HttpContext.Current.Session.SessionID
                            : "无session";
                        string separate = "$###$";
                        // Fields are joined with "$###$" in the order URL, SQL, parameters,
                        // request dump, session ID, so a receiver splitting on that marker sees
                        // five parts unless the marker also occurs inside a field.
                        string message = url + separate + sql + separate + ObjToStr(obj) + separate + httpContent + separate + sessionID;
                        // With a null callback the send outcome is not reported; only exceptions
                        // thrown before the thread starts reach the catch below.
                        BFSocketProc.SendThread(ClientIP, ClientPort, message, null);
                    }
                }
                catch (Exception e)
                {
                    E_Log.Error("发送socket消息错误", e);
                }
            }
            else if(IsRecordExecSQL)
            {
                Log.Debug("DB执行SQL", "用时:" + DateDiff(begin, end), end,url, sql, ObjToStr(obj), httpContent);
            }
         
            // This check is independent of the branches above, so one call can produce a socket
            // message or debug entry and also an error entry.
            if (type == 5)
            {
                E_Log.Error("报错sql日志", url, sql, ObjToStr(obj), httpContent);
            }
        }

        /// <summary>
        /// 计算时间差
        /// </summary>
        private string DateDiff(DateTime DateTime1, DateTime DateTime2)
        {
            string dateDiff = null;
            TimeSpan ts1 = new TimeSpan(DateTime1.Ticks);
            TimeSpan ts2 = new TimeSpan(DateTime2.Ticks);
            // Duration makes the result non-negative, so argument order does not matter; a gap of
            // 1250.6 ms is formatted as "1251".
            TimeSpan ts = ts1.Subtract(ts2).Duration();
            dateDiff = ts.TotalMilliseconds.ToString("F0");
            return dateDiff;
        }

        /// <summary>
        /// 转换参数为string
        /// </summary>
        public string ObjToStr(object[] pobj)
        {
            // A null array yields "no param", while an array whose elements produce no text yields
            // "no para" at the end.
            if (pobj == null) return "no param";
            string strSql = "";
            foreach (object o in pobj)
            {
                // Null elements are skipped without any output.
                if (o != null)
                {
                    // 参数列表
                    if (o is List<IDataParameter>)
                    {
                        var obj = o as List<IDataParameter>;
                        foreach (IDataParameter para in obj)
                        {
                            strSql += "    " + para.ParameterName + ":" + para.Value + Environment.NewLine;
                        }
                    }
                    //排序条件
                    else if (o is SortCondition)
                    {
                        var obj = o as SortCondition;
                        // The IsAsc value is appended straight after the text "IsAsc" with no
                        // colon, and the field names are joined with commas.
                        strSql += "    SortColumn:" + string.Join(",", obj.Fields) + ",IsAsc" + obj.IsAsc + Environment.NewLine;
                    }
                    else
                    {
                        //单对象
                        Type oType = o.GetType();
                        // Each public instance property becomes an indented name:value line, and a
                        // null value is written as an empty string.
                        PropertyInfo[] props = oType.GetProperties(BindingFlags.Public | BindingFlags.Instance);
                        foreach (var prop in props)
                        {
                            try
                            {
                                string key = prop.Name;
                                string value = prop.GetValue(o, null) == null ? "" : prop.GetValue(o, null).ToString();
                                strSql += "    " + key + ":" + value + Environment.NewLine;
                            }
                            catch (Exception e)
                            {
                                // A getter that throws ends the whole method here: the message is
                                // appended and returned, so later properties and later array
                                // elements are not formatted.
                                return strSql += "   " + e.Message + Environment.NewLine;
                            }
                        }
                    }
                }
            }
            if (string.IsNullOrEmpty(strSql))
                strSql = "no para";
            return strSql;
        }
    }
}
