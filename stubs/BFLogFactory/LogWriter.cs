// Stand-in for the maker's log library BFLogFactory (not available here): LogWriter writes the lines it is
// given, one file a day, under the logPath appSetting (or the application folder) in a folder named after the log.
using System;
using System.Configuration;
using System.IO;
using System.Text;

namespace BFLogFactory
{
    public class LogWriter
    {
        private static readonly object Sync = new object();
        private readonly string _name;

        public LogWriter(string name)
        {
            _name = name;
        }

        public void Debug(string title, params object[] items) { Write("DEBUG", title, items); }

        public void Info(string title, params object[] items) { Write("INFO", title, items); }

        public void Error(string title, params object[] items) { Write("ERROR", title, items); }

        private void Write(string level, string title, object[] items)
        {
            var line = new StringBuilder();
            line.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append(' ').Append(level).Append(' ').Append(title);
            foreach (object item in items ?? new object[0])
                line.Append(" | ").Append(item);
            string root = ConfigurationManager.AppSettings["logPath"];
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log");
            string dir = Path.Combine(root, _name);
            lock (Sync)
            {
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log"), line.AppendLine().ToString());
            }
        }
    }
}
