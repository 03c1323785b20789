// Stands in for the maker's logging library BF.Log (namespace BF.Log.Log): a logger whose
// methods take a title and any number of values, written as one line to System.Diagnostics.Trace.
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;

namespace BF.Log.Log
{
    public class Logger
    {
        private readonly string name;

        public Logger(Type type)
        {
            name = type == null ? "" : type.FullName;
        }

        public void Debug(string title, params object[] values) { Write("DEBUG", title, values); }
        public void Info(string title, params object[] values) { Write("INFO", title, values); }
        public void Woring(string title, params object[] values) { Write("WARN", title, values); }
        public void Error(string title, params object[] values) { Write("ERROR", title, values); }

        private static string Text(object v)
        {
            if (v == null) return "null";
            if (v is IEnumerable && !(v is string)) return "[" + string.Join(", ", ((IEnumerable)v).Cast<object>().Select(Text)) + "]";
            return v.ToString();
        }

        private void Write(string level, string title, object[] values)
        {
            string text = values == null ? "" : string.Join(" | ", values.Select(Text));
            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + name + " " + title + " " + text);
        }
    }
}
