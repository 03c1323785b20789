/*
 * Finds a job method by the name given on the command line, runs it and prints its outcome. The
 * job must be a public static bool method of an exported type, taking one ref or out string, in
 * one of the listed DLLs beside the executable; the string it writes is printed as the message.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Scheduler
{
    /// <summary>
    /// 计划任务调度示例：按作业名（S_Auto_Order_PROFITSHARE、S_Auto_Order_DDHL 等）调用入口，打印返回结果与消息。
    /// 用法：mono Scheduler.exe 作业名
    /// </summary>
    public class Program
    {
        /// <summary>提供计划任务入口的程序集</summary>
        private static readonly string[] JobAssemblies = { "order_autoprofitshare", "order_ddhl", "WZFProfitShareService" };

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: Scheduler.exe S_Auto_...");
                return 2;
            }
            // Assemblies are tried in array order and missing files are skipped; the first match
            // by exact, case-sensitive name wins.
            MethodInfo job = JobAssemblies
                .Select(name => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".dll"))
                .Where(File.Exists)
                .SelectMany(path => Assembly.LoadFrom(path).GetExportedTypes())
                .Select(type => type.GetMethod(args[0], BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string).MakeByRefType() }, null))
                .FirstOrDefault(method => method != null && method.ReturnType == typeof(bool));
            if (job == null)
            {
                Console.WriteLine("unknown job: " + args[0]);
                return 2;
            }
            object[] param = { "" };
            bool result = (bool)job.Invoke(null, param);
            Console.WriteLine(job.DeclaringType.Name + "." + job.Name + " result: " + result);
            Console.WriteLine("message: " + param[0]);
            // The exit code is 0 when the job returns true and 1 when it returns false; usage and
            // unknown-job errors return 2.
            return result ? 0 : 1;
        }
    }
}
