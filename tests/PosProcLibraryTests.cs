using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using PosProcLibrary.Proc;
using PosProcLibrary.Proc.SQB;
using PosProcLibrary.Utils;
using Xunit;

namespace BackEnd.Tests
{
    public class PosProcLibraryTests
    {
        private static string Md5Upper(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
            }
        }

        /// <summary>Yipay MAC: "&amp;KEY=" + key appended to the parameter string, MD5 in upper-case hex.</summary>
        [Fact]
        public void YipaySignIsUpperMd5OverParametersAndKey()
        {
            string mac = "MERCHANTID=043101180050000&ORDERNO=20261213001&ORDERREQNO=20261213001&ORDERDATE=20261213120000&BARCODE=510000000000000000&ORDERAMT=1250";
            Assert.Equal(Md5Upper(mac + "&KEY=k1"), YipayMD5.Sign(mac, "k1", "UTF-8"));
        }

        /// <summary>SQB query of a sale the shopper is still paying: the order is pending (1), not failed.</summary>
        [Fact]
        public void SqbQueryOfAnOrderStillCreatedIsPending()
        {
            JObject reply = JObject.Parse("{\"result_code\":\"SUCCESS\",\"data\":{\"sn\":\"7894259244096169\",\"status\":\"CREATED\",\"order_status\":\"CREATED\"}}");
            Assert.Equal(1, SQBProc.assignData(reply, out WoSaiDataQueryResp resp));
        }

        /// <summary>Two threads logging at once to two logs of one folder: each log gets every line of its thread.</summary>
        [Fact]
        public void TwoThreadsLoggingToTwoFilesKeepEveryLine()
        {
            string dir = Path.Combine(Path.GetTempPath(), "logwriter" + Guid.NewGuid().ToString("N"));
            Thread[] threads = Enumerable.Range(0, 2).Select(t => new Thread(() =>
            {
                for (int i = 0; i < 1000; i++) LogFileWriter.Write("L" + t, dir, "line", "");
            })).ToArray();
            foreach (Thread thread in threads) thread.Start();
            foreach (Thread thread in threads) thread.Join();
            for (int t = 0; t < 2; t++)
            {
                int lines = Directory.GetFiles(dir, "L" + t + "*").Sum(f =>
                {
                    using (var reader = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                        return reader.ReadToEnd().Split('\n').Count(l => l.Trim() == "line");
                });
                Assert.Equal(1000, lines);
            }
            Directory.Delete(dir, true);
        }
    }
}
