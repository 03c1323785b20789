/*
 * Writes timestamped log lines to one file per kind inside a folder for each day. Every public
 * overload passes its parts to Write, which joins the non-null parts after the time and the
 * managed thread id. Strings are written as they are, exceptions through ToString, and other
 * objects as JSON. Appends are serialized by one static lock, and any failure while resolving the
 * path or writing is swallowed.
 */
using System;
using System.Configuration;
using System.IO;
using System.Text;

namespace CommonService
{
    /// <summary>
    /// 日志：按天写在 logPath 配置的目录下（相对路径以程序目录为准），每类一个文件：
    /// logPath/yyyyMMdd/Info.log、Error.log、Debug.log、Warn.log、Crm.log、Interface.log
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// There is one lock for all kinds and days, so within this process only one thread appends
        /// to any log file at a time.
        /// </summary>
        private static readonly object lockObj = new object();

        public static void Info(string msg) { Write("Info", msg); }
        public static void Info(string title, object msg) { Write("Info", title, msg); }
        public static void Info(string category, object title, object msg) { Write("Info", category, title, msg); }
        public static void Info(string category, object title, object msg, object ext) { Write("Info", category, title, msg, ext); }

        public static void Error(string msg) { Write("Error", msg); }
        public static void Error(string msg, Exception ex) { Write("Error", msg, ex); }
        public static void Error(string category, object title, object msg) { Write("Error", category, title, msg); }
        public static void Error(string category, object title, object msg, object ext) { Write("Error", category, title, msg, ext); }

        public static void Debug(string msg) { Write("Debug", msg); }
        public static void Debug(string title, object msg) { Write("Debug", title, msg); }

        public static void Warn(string msg) { Write("Warn", msg); }

        /// <summary>CRM 交互日志</summary>
        public static void InfoCrm(string title, object msg) { Write("Crm", title, msg); }
        public static void InfoCrm(string category, object title, object msg) { Write("Crm", category, title, msg); }

        /// <summary>外部接口收发日志</summary>
        public static void InfoInterface(string title, object msg) { Write("Interface", title, msg); }

        private static void Write(string kind, params object[] parts)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            sb.Append(" [").Append(System.Threading.Thread.CurrentThread.ManagedThreadId).Append("]");
            foreach (object part in parts)
            {
                if (part == null) continue;
                // For example, Info("saved", order) writes the title followed by order as JSON. If
                // JSON serialization throws, JsonToText falls back to the object's ToString.
                string text = part is string ? (string)part : (part is Exception ? part.ToString() : JsonToText(part));
                // Empty text is skipped, so an empty part adds no extra space.
                if (text.Length > 0) sb.Append(' ').Append(text);
            }
            try
            {
                string dir = ConfigurationManager.AppSettings["logPath"];
                if (string.IsNullOrEmpty(dir)) dir = "log";
                // A relative logPath, including the default "log", is resolved against the
                // application base directory rather than the working directory.
                if (!Path.IsPathRooted(dir)) dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dir);
                dir = Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd"));
                lock (lockObj)
                {
                    // CreateDirectory does nothing when the folder already exists, so calling it
                    // before every append also covers the first write of each day.
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(Path.Combine(dir, kind + ".log"), sb.AppendLine().ToString(), Encoding.UTF8);
                }
            }
            catch
            {
                // 写日志失败不影响业务
            }
        }

        private static string JsonToText(object obj)
        {
            try { return Newtonsoft.Json.JsonConvert.SerializeObject(obj); }
            catch { return obj.ToString(); }
        }
    }
}
