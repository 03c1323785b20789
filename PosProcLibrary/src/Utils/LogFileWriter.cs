/*
 * Appends lines to dated log files through one static writer shared by Write and Write2. Each call
 * builds a file name and creates the folder if needed. Under the sync lock it writes to the open
 * writer if that writer's file name matches; otherwise it closes the writer and opens the new
 * file. Every write is flushed at once. A failure to open or write is swallowed and the line is
 * dropped, and a failed open leaves the writer null so the next call tries again.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace PosProcLibrary.Utils
{
    /// <summary>
    /// 自定义的StreamWriter。
    /// </summary>
    public class MyStreamWriter : StreamWriter
    {
        private string fileName;
        public string FileName
        {
            get { return fileName; }
            set { this.fileName = value; }            
        }

        /// <summary>
        /// Opens in Append mode when append is true and otherwise truncates with Create;
        /// FileShare.ReadWrite lets other handles open the same file while this one writes.
        /// </summary>
        public MyStreamWriter(string path, bool append)
            : base(new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
        {
            // Keeps the path exactly as given, so LogFileWriter's name check compares the exact
            // string built by Path.Combine.
            fileName = path;
        }
    }

    public class LogFileWriter
    {
        private static MyStreamWriter writer = null;
        /// <summary>
        /// 互斥器，用于线程同步
        /// </summary>
        private static object sync = new object();
        public static void Write(string logName, string pathName, string logText, string suffix)
        {
            // The name is logName, the date as yyyy-MM-dd, suffix, an underscore and the process
            // id. For example, "pos" with suffix "_a" and process 1234 gives
            // "pos<yyyy-MM-dd>_a_1234.log", so each process writes its own file.
            logName = logName + DateTime.Now.Date.ToString("yyyy-MM-dd") + suffix + "_" + Process.GetCurrentProcess().Id + ".log";

            // The check and creation run outside the lock; CreateDirectory does nothing when the
            // folder already exists, so concurrent calls do not fail here.
            if (!Directory.Exists(pathName))
            {
                Directory.CreateDirectory(pathName);

            }
            lock (sync)
            {
            if (writer == null)
            {
                try
                {
                    writer = new MyStreamWriter(Path.Combine(pathName, logName), true);
                }
                catch
                {
                    writer = null;
                    return;
                }
                // The thread already holds sync, and Monitor locks are re-entrant, so this inner
                // lock does not block.
                lock (sync)
                {
                    try
                    {
                        writer.WriteLine(logText);
                        writer.Flush();
                    }
                    catch { }
                }
                return;
            }
            // A match means the same day and name, so the open writer is reused; any other name,
            // including the next day's, falls through to a reopen.
            if (writer.FileName == Path.Combine(pathName, logName))
            {
                lock (sync)
                {
                    try
                    {
                        writer.WriteLine(logText);
                        writer.Flush();
                    }
                    catch { }
                }
                return;
            }

            try
            {
                // The old file is closed first; if opening the new one throws, the writer becomes
                // null and this line is lost.
                writer.Close();
                writer.Dispose();
                writer = new MyStreamWriter(Path.Combine(pathName, logName), true);
            }
            catch
            {
                writer = null;
                return;
            }

            lock (sync)
            {
                try
                {
                    writer.WriteLine(logText);
                    writer.Flush();
                }
                catch { }
            }
            }
        }
        public static void Write2(string logName, string pathName, string logText, string suffix)
        {
            // Unlike Write, this name leaves out the suffix and the process id, so it is just
            // logName plus the date and all processes share one file.
            logName = logName + DateTime.Now.Date.ToString("yyyy-MM-dd") + ".log";

            if (!Directory.Exists(pathName))
            {
                Directory.CreateDirectory(pathName);

            }
            lock (sync)
            {
            if (writer == null)
            {
                try
                {
                    writer = new MyStreamWriter(Path.Combine(pathName, logName), true);
                }
                catch
                {
                    writer = null;
                    return;
                }
                lock (sync)
                {
                    try
                    {
                        writer.WriteLine(logText);
                        writer.Flush();
                    }
                    catch { }
                }
                return;
            }
            if (writer.FileName == Path.Combine(pathName, logName))
            {
                lock (sync)
                {
                    try
                    {
                        // Moves to the file's current end before writing, so lines that another
                        // handle has appended to this shared file are not overwritten.
                        writer.BaseStream.Seek(0, SeekOrigin.End);
                        writer.WriteLine(logText);
                        writer.Flush();
                    }
                    catch { }
                }
                return;
            }

            try
            {
                writer.Close();
                writer.Dispose();
                writer = new MyStreamWriter(Path.Combine(pathName, logName), true);
            }
            catch
            {
                writer = null;
                return;
            }

            lock (sync)
            {
                try
                {
                    writer.WriteLine(logText);
                    writer.Flush();
                }
                catch { }
            }
            }
        }
    }
}
