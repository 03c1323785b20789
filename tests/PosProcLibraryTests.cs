using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using PosProcLibrary.Proc;
using PosProcLibrary.Proc.SQB;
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
    }
}
