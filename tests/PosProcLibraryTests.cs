using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using PosProcLibrary.Data;
using PosProcLibrary.Proc;
using PosProcLibrary.Proc.PRIVOLIX;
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

        /// <summary>A sale at the PRIVOLIX stand-in with a buyer code that starts with a letter: a self-service (type 5) till's sale reaches the gateway and waits for the buyer; a WeChat sale that is checked before the gateway is refused as a wrong code.</summary>
        [Fact]
        public void SaleWithLetterBuyerCodeReachesTheGatewayOrIsRefusedAsAWrongCode()
        {
            string ip = PrivoLixConfig.Ip, port = PrivoLixConfig.Port;
            int selfpos = PrivoLixConfig.SelfposType, cloud = PrivoLixConfig.IsCloud, transform = PrivoLixConfig.IsNeedTransformation, wxzfb = PrivoLixConfig.IsWxZfb;
            PrivoLixConfig.Ip = "127.0.0.1";
            PrivoLixConfig.Port = "8096";
            PrivoLixConfig.SelfposType = 5;
            PrivoLixConfig.IsCloud = 1;
            PrivoLixConfig.IsNeedTransformation = 1;
            try
            {
                var request = new PosO2ORequest();
                request.Req_Base.LogPath = Path.Combine(Path.GetTempPath(), "privolix" + Guid.NewGuid().ToString("N"));
                PosO2ORequest_Work work = request.Req_Work;
                work.AppCode = "PRIVOLIX"; work.AppType = "SALE"; work.PosId = "T1"; work.ReceiptNo = "1"; work.ShopId = "S1"; work.PersonId = "P1";
                work.OutTradeNo = "OT" + Guid.NewGuid().ToString("N").Substring(0, 12); work.TotalFee = "100"; work.BuyerCode = "FP1234567890123456";
                Assert.Equal(1, O2OSaleProc.PosPay_o2o(request, out PosO2OResponse response));
                Assert.Equal("INPROCESS", response.TradeState);

                PrivoLixConfig.SelfposType = 0; PrivoLixConfig.IsNeedTransformation = 0; PrivoLixConfig.IsWxZfb = 0;
                request.ReqPrivolixBase = null;
                work.AppCode = "WX";
                Assert.Equal(-1, O2OSaleProc.PosPay_o2o(request, out response));
                Assert.Equal("请输入正确的微信付款码", response.ReturnMsg);
            }
            finally
            {
                PrivoLixConfig.Ip = ip; PrivoLixConfig.Port = port; PrivoLixConfig.SelfposType = selfpos; PrivoLixConfig.IsCloud = cloud; PrivoLixConfig.IsNeedTransformation = transform; PrivoLixConfig.IsWxZfb = wxzfb;
            }
        }

        /// <summary>A till's PRIVOLIX_MELNOFEN sale without item details (cyapi/pos/o2o) reaches the gateway stand-in whole: the buyer can pay it.</summary>
        [Fact]
        public void MelnofenSaleWithoutItemsReachesTheGatewayWhole()
        {
            using (var shop = new Shop())
            {
                shop.Sql("INSERT INTO POSPRIVOLIXCFG (ID, IP, PORT, ERPCODE, IS_CLOUD, IS_TRANSFORMATION) VALUES (:ID, '127.0.0.1', '8096', 'E1', 1, 1)");
                shop.Sql("INSERT INTO POSO2OCFG (SKTNO, PRIVOLIX_MCHID, ERPCODE) VALUES (:SKTNO, '', 'E1')");
                try
                {
                    shop.Post("cyapi/pos/o2o/PosPay_o2o", new { AppCode = "PRIVOLIX_MELNOFEN", AppType = "SALE", PosId = shop.Till, ReceiptNo = "1", Orderno = "O" + shop.Id,
                        PayCode = shop.Store, Guid = "G1", OutTradeNo = "OT" + shop.Id, TotalFee = "1970", Channel = "1", PersonId = shop.Store });
                    using (var client = new TcpClient("127.0.0.1", 8096))
                    {
                        byte[] line = Encoding.ASCII.GetBytes("PAY OT" + shop.Id + "\n");
                        client.GetStream().Write(line, 0, line.Length);
                        Assert.Equal("OK 1970", new StreamReader(client.GetStream()).ReadLine());
                    }
                }
                finally
                {
                    shop.Sql("DELETE FROM POSPRIVOLIXCFG WHERE ID = :ID");
                    shop.Sql("DELETE FROM POSO2OCFG WHERE SKTNO = :SKTNO");
                    shop.Db.ExecuteNonQuery("DELETE FROM ORDER_PAYMENT_DETAIL WHERE ORDERNO = :ORDERNO", new { ORDERNO = "O" + shop.Id });
                }
            }
        }
    }
}
