/*
 * These tests check the scheduler's profit-sharing and order-backflow jobs from outside. Each test
 * writes input rows through IDataProvider, starts the scheduler executable under mono with one job
 * name, and then reads back the rows the job wrote. The profit-sharing tests use till 9018 with a
 * record number drawn per test instance. They set the answer of the in-process profit-sharing
 * server through its static ResultCode before each run and reset it afterwards. The backflow tests
 * build a Shop, write orders with WriteOrder, queue them, run the job and clean up in
 * RemoveBackflow inside finally. The KAB, MakeSign and ProfitShare tests call library methods
 * directly in this process.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using DataProvider;
using WZFProfitShareService.Data.CommReqAndRes;
using WZFProfitShareService.Proc;
using WxSubaccoutWsService;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>The scheduler's profit-sharing jobs (order_autoprofitshare, WZFProfitShareService) and order backflow (order_ddhl), run by the example scheduler on rows the test writes.</summary>
    public class ScheduledJobsTests : IDisposable
    {
        // The profit-sharing platform's stand-in, where the site's setting WxSubaccoutWsServiceUrl points.
        private static readonly object Gateway = WxSubaccoutWsServiceStandIn.Start(ConfigurationManager.AppSettings["WxSubaccoutWsServiceUrl"]);

        /// <summary>
        /// xUnit builds a new instance of this class for each test and disposes it afterwards, so
        /// each test gets its own provider and its own jlbh.
        /// </summary>
        private readonly IDataProvider db = DataProviderTests.Provider();
        /// <summary>
        /// This is the sale's record number on till 9018. The return uses jlbh + 1 and the unlinked
        /// refund uses jlbh + 2, and Dispose deletes all three. The range 100000 to 999998 always
        /// gives six digits.
        /// </summary>
        private readonly int jlbh = new Random().Next(100000, 999999);

        /// <summary>Removes the sale and its return that WriteSale and the return tests wrote, and their splits.</summary>
        public void Dispose()
        {
            // HTH is "H" + jlbh, the contract WriteSale gave the goods, so the B2C_FKFSITEM flag
            // row is found by it.
            var row = new { SKTNO = "9018", JLBH = jlbh, NEXT = jlbh + 1, LAST = jlbh + 2, HTH = "H" + jlbh };
            // Covers the sale, return and refund rows in O2OWX, the return's XSJL link, and the
            // ORDER_PROFITSHARE rows written for the sale and the return.
            foreach (string sql in new[] { "DELETE FROM O2OWX WHERE SKTNO = :SKTNO AND JLBH IN (:JLBH, :NEXT, :LAST)", "DELETE FROM XSJLC WHERE SKTNO = :SKTNO AND JLBH = :JLBH",
                "DELETE FROM XSJL WHERE SKTNO = :SKTNO AND JLBH = :NEXT", "DELETE FROM O2OWX_FZ WHERE SKTNO = :SKTNO AND JLBH = :JLBH", "DELETE FROM SPXX WHERE SP_ID = :JLBH",
                "DELETE FROM B2C_FKFSITEM WHERE HTH = :HTH", "DELETE FROM ORDER_PROFITSHARE WHERE SKTNO = :SKTNO AND JLBH IN (:JLBH, :NEXT)" })
                db.ExecuteNonQuery(sql, row);
        }

        /// <summary>Runs a job by name in the example scheduler (with the site's settings) while the platform answers
        /// resultCode.</summary>
        private static void Run(string job, string resultCode)
        {
            // The scheduler's Debug build output is reached by going three folders up from the
            // test output directory. GetFullPath resolves the ".." parts, so mono gets an absolute
            // path.
            string scheduler = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../scheduler/bin/Debug/Scheduler.exe"));
            // ResultCode is static and holds for the whole scheduler run. xUnit runs the tests of
            // one class one after another, so no test in this class changes it mid-run.
            WxSubaccoutWsServiceStandIn.ResultCode = resultCode;
            try
            {
                // The path is quoted so a folder name with spaces stays one argument, and the job
                // name follows as the second argument. The working directory is the scheduler's
                // folder, so its relative paths resolve there. Output is redirected so it can be
                // shown on failure.
                var start = new ProcessStartInfo("mono", "\"" + scheduler + "\" " + job) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Path.GetDirectoryName(scheduler) };
                using (Process process = Process.Start(start))
                {
                    // Output is read to the end before WaitForExit. If the test waited first, a
                    // child process that fills the pipe buffer would block and never exit.
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    // A nonzero exit fails the test with the scheduler's printed output as the
                    // message. A job that only records a failure in the database still exits with
                    // 0, so the tests check rows as well.
                    Assert.True(process.ExitCode == 0, output);
                }
            }
            finally
            {
                // The answer is reset in finally, so even a failed run leaves the server answering
                // PROCESSING for the next test.
                WxSubaccoutWsServiceStandIn.ResultCode = "PROCESSING";
            }
        }

        /// <summary>The platform's settings, one receiver taking 30% after a 0.6% fee, and till 9018's sale jlbh of
        /// today: 100.00 paid by mobile pay for goods whose contract takes part in profit sharing.</summary>
        private string WriteSale()
        {
            // OUTTRADENO "T" + jlbh is the key ShareRow later uses to find the job's row.
            var row = new { SKTNO = "9018", JLBH = jlbh, OUTTRADENO = "T" + jlbh, HTH = "H" + jlbh };
            // Row 8 is deleted first so the table holds exactly one row 8 with these values when
            // the insert runs.
            db.ExecuteNonQuery("DELETE FROM POS_INTERFACE WHERE ID = 8", null);
            db.ExecuteNonQuery("INSERT INTO POS_INTERFACE (ID, NAME, APPSECRET, VAL1, VAL2, VAL3, VAL4, VAL5, VAL6) VALUES (8, '分账', 'K', 'MC1', '商户', 'WX', '001', '门店', '01')", null);
            // Every receiver is removed, so wx-receiver with 30% and a fee rate of 0.006 is the
            // only one. The amounts asserted later depend on that.
            db.ExecuteNonQuery("DELETE FROM WXFZDEF", null);
            db.ExecuteNonQuery("INSERT INTO WXFZDEF (WXH, NAME, RELATION, FZBL, SXFBL, STATUS) VALUES ('wx-receiver', '接收方', 'MERCHANT_ID', 30, 0.006, 1)", null);
            // TYPE 0 marks a sale. It was paid 100 in full with no discounts and traded NOW(), so
            // a job that looks at today's sales sees it.
            db.ExecuteNonQuery("INSERT INTO O2OWX (SKTNO, JLBH, OUTTRADENO, TRADENO, JYSJ, DDJE, SFJE, YHJE, YHJE_SHOP, TYPE) VALUES (:SKTNO, :JLBH, :OUTTRADENO, 'TX1', NOW(), 100, 100, 0, 0, 0)", row);
            // These inserts form a chain. XSJLC ties the sale's till and record number to goods
            // whose SP_ID is jlbh, SPXX gives those goods the contract "H" + jlbh, and
            // B2C_FKFSITEM marks that contract with profit_sharing Y.
            db.ExecuteNonQuery("INSERT INTO XSJLC (SKTNO, JLBH, SP_ID) VALUES (:SKTNO, :JLBH, :JLBH)", row);
            db.ExecuteNonQuery("INSERT INTO SPXX (SP_ID, SPCODE, HTH) VALUES (:JLBH, :HTH, :HTH)", row);
            db.ExecuteNonQuery("INSERT INTO B2C_FKFSITEM (ID, HTH, NAME, VALUE) VALUES (42, :HTH, 'profit_sharing', 'Y')", row);
            return row.OUTTRADENO;
        }

        private DataRow ShareRow(string outTradeNo)
        {
            // Exactly one row is required: zero means the job skipped the sale, and two means it
            // wrote the split twice.
            DataTable dt = db.ExecuteTable("SELECT * FROM ORDER_PROFITSHARE WHERE OUTTRADENO = :OUTTRADENO", new { OUTTRADENO = outTradeNo });
            Assert.Equal(1, dt.Rows.Count);
            return dt.Rows[0];
        }

        [Fact]
        public void AutoOrderProfitShareRecordsTheSplitOfTodaysSale()
        {
            string outTradeNo = WriteSale();

            Run("S_Auto_Order_PROFITSHARE", "SUCCESS");

            // 100.00 paid: 30% of it less the 0.6% fee to the receiver, the rest kept by the shop; the
            // result is not written back by this job, so the split stays unconfirmed.
            DataRow row = ShareRow(outTradeNo);
            // The till "9018" is padded to "009018" and the six-digit record number is appended.
            // For example, jlbh 123456 gives "009018123456".
            Assert.Equal("009018" + jlbh.ToString().PadLeft(6, '0'), row["OUTORDERNO"].ToString());
            // The receiver's 30% of 100.00 is 30.00. Taking off 0.6% of that, which is 0.18,
            // leaves 29.82.
            Assert.Equal(29.82m, Convert.ToDecimal(row["FZJE"]));
            // The shop keeps 100.00 − 29.82 = 70.18.
            Assert.Equal(70.18m, Convert.ToDecimal(row["FZJE_SHOP"]));
            // The fee of 0.60 is 0.6% of the full 100.00, not of the receiver's 30.00.
            Assert.Equal(0.60m, Convert.ToDecimal(row["SXF"]));
            Assert.Contains("wx-receiver", row["RECEIVERS"].ToString());
            Assert.Equal(0, Convert.ToInt32(row["STATUS"]));
        }

        [Fact]
        public void ProfitShareMarksTheSaleSharedWhenThePlatformSucceeds()
        {
            string outTradeNo = WriteSale();

            // Unlike the previous test's job, this one sends the split and writes the platform's
            // answer back into the row.
            Run("S_Auto_ProfitShare", "SUCCESS");

            DataRow row = ShareRow(outTradeNo);
            // STATUS 1 marks a confirmed split, FSCS 1 counts the single send, and RESULTCODE
            // keeps the platform's answer.
            Assert.Equal(1, Convert.ToInt32(row["STATUS"]));
            Assert.Equal(1, Convert.ToInt32(row["FSCS"]));
            Assert.Equal("SUCCESS", row["RESULTCODE"].ToString());
        }

        [Fact]
        public void ProfitShareQueryCountsEachTryUntilThePlatformConfirms()
        {
            string outTradeNo = WriteSale();
            // With a PROCESSING answer, the first send leaves the split unconfirmed, which the
            // query job is then expected to finish.
            Run("S_Auto_ProfitShare", "PROCESSING");
            Assert.Equal(0, Convert.ToInt32(ShareRow(outTradeNo)["STATUS"]));

            // The query job gets SUCCESS. FSCS then goes from 1 to 2, which shows that a query
            // counts as another try.
            Run("S_Auto_ProfitShareQuery", "SUCCESS");

            DataRow row = ShareRow(outTradeNo);
            Assert.Equal(1, Convert.ToInt32(row["STATUS"]));
            Assert.Equal(2, Convert.ToInt32(row["FSCS"]));
        }

        [Fact]
        public void ProfitSharingReturnTakesBackTheSplitOfTheReturnedSale()
        {
            string outTradeNo = WriteSale();
            // The sale is shared and confirmed first, so the return has a split to take back.
            Run("S_Auto_ProfitShare", "SUCCESS");
            // The return of that sale, paid back by mobile pay.
            var back = new { SKTNO = "9018", JLBH = jlbh + 1, OUTTRADENO = "R" + jlbh, JLBH_OLD = jlbh, SALE = outTradeNo };
            // TYPE 1 marks the return. It has its own record number jlbh + 1 and pays back the
            // full 100.
            db.ExecuteNonQuery("INSERT INTO O2OWX (SKTNO, JLBH, OUTTRADENO, TRADENO, JYSJ, SFJE, TYPE) VALUES (:SKTNO, :JLBH, :OUTTRADENO, 'TX2', NOW(), 100, 1)", back);
            // XSJL links the return record to the original sale's till and record number.
            db.ExecuteNonQuery("INSERT INTO XSJL (SKTNO, JLBH, SKTNO_OLD, JLBH_OLD) VALUES (:SKTNO, :JLBH, :SKTNO, :JLBH_OLD)", back);
            // O2OWX_FZ records that the original sale was shared under its OUTTRADENO.
            db.ExecuteNonQuery("INSERT INTO O2OWX_FZ (OUTTRADENO, SKTNO, JLBH) VALUES (:SALE, :SKTNO, :JLBH_OLD)", back);

            Run("S_Auto_ProfitSharingReturn", "SUCCESS");

            DataRow row = ShareRow(back.OUTTRADENO);
            // The return's row must reuse the sale's OUTORDERNO, which ties the takeback to the
            // original split.
            Assert.Equal(ShareRow(outTradeNo)["OUTORDERNO"].ToString(), row["OUTORDERNO"].ToString());
            Assert.Equal(1, Convert.ToInt32(row["STATUS"]));
        }

        [Fact]
        public void ProfitSharingReturnSkipsARefundWithoutItsSaleAndTakesBackTheNext()
        {
            string outTradeNo = WriteSale();
            Run("S_Auto_ProfitShare", "SUCCESS");
            // A refund that no return record links to a sale comes first, then the return of that sale.
            var back = new { SKTNO = "9018", JLBH = jlbh + 1, LAST = jlbh + 2, OUTTRADENO = "R" + jlbh, ALONE = "U" + jlbh, JLBH_OLD = jlbh, SALE = outTradeNo };
            // Both refunds go in one statement with the unlinked one first. It is a 10.00 refund
            // with no XSJL or O2OWX_FZ row behind it.
            db.ExecuteNonQuery("INSERT INTO O2OWX (SKTNO, JLBH, OUTTRADENO, TRADENO, JYSJ, SFJE, TYPE) VALUES (:SKTNO, :LAST, :ALONE, 'TX3', NOW(), 10, 1), (:SKTNO, :JLBH, :OUTTRADENO, 'TX2', NOW(), 100, 1)", back);
            db.ExecuteNonQuery("INSERT INTO XSJL (SKTNO, JLBH, SKTNO_OLD, JLBH_OLD) VALUES (:SKTNO, :JLBH, :SKTNO, :JLBH_OLD)", back);
            db.ExecuteNonQuery("INSERT INTO O2OWX_FZ (OUTTRADENO, SKTNO, JLBH) VALUES (:SALE, :SKTNO, :JLBH_OLD)", back);

            Run("S_Auto_ProfitSharingReturn", "SUCCESS");

            // Only the linked return is asserted. Its confirmed row shows the job went on past the
            // unlinked refund, and ShareRow also requires that exactly one row exists for it.
            Assert.Equal(1, Convert.ToInt32(ShareRow(back.OUTTRADENO)["STATUS"]));
        }

        [Fact]
        public void ProfitShareRecordsTheFailureWhenThePlatformSettingsAreMissing()
        {
            string outTradeNo = WriteSale();
            // Settings row 8 is removed after WriteSale wrote it, so the job runs without the
            // platform's settings.
            db.ExecuteNonQuery("DELETE FROM POS_INTERFACE WHERE ID = 8", null);

            Run("S_Auto_ProfitShare", "SUCCESS");

            DataRow row = ShareRow(outTradeNo);
            // The server is set to answer SUCCESS, so FAIL here comes from the missing settings.
            // FSCS 1 counts that failed try.
            Assert.Equal("FAIL", row["RESULTCODE"].ToString());
            Assert.Equal(1, Convert.ToInt32(row["FSCS"]));
        }

        // The platform's replacement (stubs/TaxOrderPlatform, started by run.sh) that POS_INTERFACE rows 99, 101 and 102
        // point at, with its app key and secret.
        private const string Platform = "http://127.0.0.1:8093/";

        /// <summary>shop's paid order: one goods line of 100.00 sold by the shop's cashier (as salesclerk), paid in cash,
        /// with its order function DDGN and status.</summary>
        private static string WriteOrder(Shop shop, string orderNo, int ddgn = 0, int status = 1, int jlbh = 1)
        {
            // shop.Id serves as store and cashier, and the booking date is today. JLBH defaults to
            // 1, so a second order on the same till must pass a different one.
            shop.Db.ExecuteNonQuery("INSERT INTO POS_ORDER (ORDERNO, SKTNO, JLBH, FDBH, DDGN, KSSJ, JSSJ, TJSJ, SKY, XSJE, STATUS, JZRQ) VALUES (:ORDERNO, :SKTNO, :JLBH, :FDBH, :DDGN, NOW(), NOW(), NOW(), :FDBH, 100, :STATUS, CURDATE())",
                new { ORDERNO = orderNo, SKTNO = shop.Till, JLBH = jlbh, FDBH = shop.Id, DDGN = ddgn, STATUS = status });
            foreach (string sql in new[] {
                "INSERT INTO ORDER_ITEM (ORDERNO, TCKT_INX, INX, DEPTID, SP_ID, BARCODE, CODE, LSDJ, XSSL, XSJE, ZKJE) VALUES (:ORDERNO, 0, 1, :ID, :ID, :CODE, :CODE, 100, 1, 100, 0)",
                "INSERT INTO ORDER_PAY (ORDERNO, SKFS, SKJE, YYJE) VALUES (:ORDERNO, :ID, 100, 0)",
                "INSERT INTO ORDER_ITEM_PAY (ORDERNO, TCKT_INX, INX, SKFS, SKJE, SP_ID, DEPTID) VALUES (:ORDERNO, 0, 1, :ID, 100, :ID, :ID)",
                "INSERT INTO ORDER_PERSON (ORDERNO, TCKT_INX, YYY, DEPTID) VALUES (:ORDERNO, 0, :ID, :ID)" })
            {
                // The goods code is "G" + shop.Id and is used both as barcode and as code.
                shop.Db.ExecuteNonQuery(sql, new { ORDERNO = orderNo, ID = shop.Id, CODE = "G" + shop.Id });
            }
            return orderNo;
        }

        /// <summary>A shop with goods and a salesclerk, whose POS_INTERFACE rows point the order backflow at the
        /// platform's replacement (99 tax orders, 101 promotion service, 102 appliance ERP) and at the started site
        /// (1: the XSJL of saveorder, version 801, no CRM); older pending orders of every backflow table are cleared,
        /// as the single-order jobs take the pending order tried least often.</summary>
        private static Shop BackflowShop()
        {
            var shop = new Shop();
            // The person whose PERSON_ID is the shop's id is the one WriteOrder names as cashier
            // and salesperson.
            shop.Sql("UPDATE RYXX SET WORK_TYPE = 2 WHERE PERSON_ID = :ID");
            shop.Sql("INSERT INTO SPXX (SP_ID, SPCODE, BARCODE, NAME, FDBH, STATUS, SHOPID) VALUES (:ID, :SKTNO, :SKTNO, '商品', :ID, 0, :ID)");
            shop.Sql("INSERT INTO GTSP (DEPTID, SP_ID, SHOPID) VALUES (:ID, :ID, :ID)");

            // Row 102 carries FDBH -1 instead of the shop's id, so a leftover from an earlier run
            // would not be cleared by store. It is deleted by id so the insert below can add it.
            shop.Db.ExecuteNonQuery("DELETE FROM POS_INTERFACE WHERE ID = 102", null);
            // Row 1 carries the shop's own key and secret, with a trailing slash cut from the site
            // address. The other rows share the platform address and the POSKEY/POSSECRET pair.
            shop.Db.ExecuteNonQuery("INSERT INTO POS_INTERFACE (ID, FDBH, NAME, APPKEY, APPSECRET, URL, VAL1, VAL2) VALUES (99, :FDBH, '中台', 'POSKEY', 'POSSECRET', :URL, NULL, NULL),"
                + " (101, :FDBH, '促销服务', 'POSKEY', 'POSSECRET', :URL, 'CXSRV', NULL), (102, -1, '家电ERP', 'POSKEY', 'POSSECRET', :URL, 'BFERP', NULL),"
                + " (1, :FDBH, '订单回传', :SYSKEY, :SECRET, :SITE, '801', '0')",
                new { FDBH = shop.Id, URL = Platform, SYSKEY = shop.SysKey, SECRET = shop.Secret, SITE = Shop.Site.TrimEnd('/') });
            // Only pending rows (BJ 0) are removed. Finished rows cannot be picked again, so they
            // may stay.
            foreach (string table in new[] { "POS_DDHL", "POS_DDHL_JD", "POS_DDHL_CX" })
                shop.Db.ExecuteNonQuery("DELETE FROM " + table + " WHERE BJ = 0", null);
            return shop;
        }

        /// <summary>Removes the shop's orders, backflow rows, what the jobs wrote for them, and its POS_INTERFACE rows.</summary>
        private static void RemoveBackflow(Shop shop)
        {
            // LIKE '%' + Id matches every order number these tests build, which is one letter
            // followed by shop.Id, such as "D" + Id.
            foreach (string table in new[] { "POS_ORDER", "ORDER_ITEM", "ORDER_PAY", "ORDER_ITEM_PAY", "ORDER_PERSON", "POS_DDHL", "POS_DDHL_JD", "POS_DDHL_CX", "POS_DDHL_IEGO", "ORDER_OFFERCOUPON" })
                shop.Db.ExecuteNonQuery("DELETE FROM " + table + " WHERE ORDERNO LIKE :ORDERNO", new { ORDERNO = "%" + shop.Id });
            // Row 102 is removed by id because its FDBH is not the shop's. XSJL and XSJLC are
            // cleared by till, which catches the sales the jobs saved.
            foreach (string sql in new[] { "DELETE FROM POS_INTERFACE WHERE FDBH = :ID OR ID = 102", "DELETE FROM SPXX WHERE SP_ID = :ID", "DELETE FROM GTSP WHERE SP_ID = :ID",
                "DELETE FROM POS_DDHL_DALSATEC WHERE SKTNO = :SKTNO", "DELETE FROM IEGO_COUPONRULE WHERE FDBH = :ID", "DELETE FROM XSJL WHERE SKTNO = :SKTNO", "DELETE FROM XSJLC WHERE SKTNO = :SKTNO" })
                shop.Sql(sql);
            // The shop is disposed last, after every row that uses its id or till is gone.
            shop.Dispose();
        }

        private static DataRow Row(Shop shop, string sql, string orderNo)
        {
            DataTable dt = shop.Db.ExecuteTable(sql, new { ORDERNO = orderNo });
            // Exactly one matching row is required, so a job that writes twice, or not at all,
            // fails here.
            Assert.Equal(1, dt.Rows.Count);
            return dt.Rows[0];
        }

        [Fact]
        public void AutoOrderDdhlPushesTheOrderAsATaxOrderAndKeepsThePlatformsTradeNo()
        {
            Shop shop = BackflowShop();
            try
            {
                string orderNo = WriteOrder(shop, "D" + shop.Id);
                shop.Db.ExecuteNonQuery("INSERT INTO POS_DDHL (ORDERNO) VALUES (:ORDERNO)", new { ORDERNO = orderNo });

                Run("S_Auto_Order_DDHL", "PROCESSING");

                DataRow ddhl = Row(shop, "SELECT * FROM POS_DDHL WHERE ORDERNO = :ORDERNO", orderNo);
                Assert.Equal("成功！", ddhl["MSG"].ToString());
                Assert.Equal(1, Convert.ToInt32(ddhl["BJ"]));
                // The order's row in TAXORDER_PLATFORM gives the trade number, and the backflow
                // row must hold the same number as LSH.
                DataRow kept = Row(shop, "SELECT * FROM TAXORDER_PLATFORM WHERE ORDERNUM = :ORDERNO", orderNo);
                Assert.Equal(kept["TRADENO"].ToString(), ddhl["LSH"].ToString());
                Assert.Equal(shop.Store, kept["STORECODE"].ToString());
            }
            finally { RemoveBackflow(shop); }
        }

        [Fact]
        public void AutoOrderDdhlJdAndCxPushTheOrderOfTheirOwnTable()
        {
            Shop shop = BackflowShop();
            try
            {
                string orderNo = WriteOrder(shop, "J" + shop.Id);
                shop.Db.ExecuteNonQuery("INSERT INTO POS_DDHL_JD (ORDERNO) VALUES (:ORDERNO)", new { ORDERNO = orderNo });
                shop.Db.ExecuteNonQuery("INSERT INTO POS_DDHL_CX (ORDERNO) VALUES (:ORDERNO)", new { ORDERNO = orderNo });

                // Each job takes only the queue table it belongs to, so the same order is pushed
                // once to each service.
                Run("S_Auto_Order_DDHL_JD", "PROCESSING");
                Run("S_Auto_Order_DDHL_CX", "PROCESSING");

                // The appliance ERP answers its sales order numbers (kept as JSON), the promotion service its order number.
                DataRow jd = Row(shop, "SELECT * FROM POS_DDHL_JD WHERE ORDERNO = :ORDERNO", orderNo);
                Assert.Equal(1, Convert.ToInt32(jd["BJ"]));
                // The expected LSH wraps the one trade number as a JSON array: a TRADENO of "A1"
                // gives ["A1"]. The OP value selects the ERP's call among the stored ones.
                Assert.Equal("[\"" + Row(shop, "SELECT TRADENO FROM TAXORDER_PLATFORM WHERE ORDERNUM = :ORDERNO AND OP = 'BFERP/SaveORDERINFO'", orderNo)[0] + "\"]", jd["LSH"].ToString());
                DataRow cx = Row(shop, "SELECT * FROM POS_DDHL_CX WHERE ORDERNO = :ORDERNO", orderNo);
                Assert.Equal(1, Convert.ToInt32(cx["BJ"]));
                Assert.Equal(Row(shop, "SELECT TRADENO FROM TAXORDER_PLATFORM WHERE ORDERNUM = :ORDERNO AND OP = 'BFPLAT.CXSRV.CXRESULT.SAVECX_ORDER'", orderNo)[0].ToString(), cx["LSH"].ToString());
                // Neither job adds a row to POS_DDHL, even though both read the same order.
                Assert.Equal(0, shop.Db.ExecuteTable("SELECT * FROM POS_DDHL WHERE ORDERNO = :ORDERNO", new { ORDERNO = orderNo }).Rows.Count);
            }
            finally { RemoveBackflow(shop); }
        }

        [Fact]
        public void AutoOrderDdhlToXsjlSavesTheOrderAsASaleThroughSaveorder()
        {
            Shop shop = BackflowShop();
            try
            {
                string orderNo = WriteOrder(shop, "X" + shop.Id);
                shop.Db.ExecuteNonQuery("INSERT INTO POS_DDHL (ORDERNO) VALUES (:ORDERNO)", new { ORDERNO = orderNo });

                Run("S_Auto_Order_DDHL_TO_XSJL", "PROCESSING");

                DataRow ddhl = Row(shop, "SELECT * FROM POS_DDHL WHERE ORDERNO = :ORDERNO", orderNo);
                Assert.Equal("成功！", ddhl["MSG"].ToString());
                Assert.Equal(1, Convert.ToInt32(ddhl["BJ"]));
                // One XSJL row for the till means saveorder saved exactly one sale.
                Assert.Equal(1, shop.Db.ExecuteTable("SELECT * FROM XSJL WHERE SKTNO = :SKTNO", new { SKTNO = shop.Till }).Rows.Count);
            }
            finally { RemoveBackflow(shop); }
        }

        [Fact]
        public void AutoOrderListDdhlToXsjlSavesEachOrderAndUnlocksAFailedOneWithTheReason()
        {
            Shop shop = BackflowShop();
            try
            {
                string sale = WriteOrder(shop, "L" + shop.Id);
                // An order whose goods are not sold at that counter is refused by saveorder: it is unlocked with the reason.
                string bad = WriteOrder(shop, "B" + shop.Id, jlbh: 2);
                // DEPTID -1 moves the goods line off the shop's counter.
                shop.Db.ExecuteNonQuery("UPDATE ORDER_ITEM SET DEPTID = -1 WHERE ORDERNO = :ORDERNO", new { ORDERNO = bad });
                shop.Db.ExecuteNonQuery("INSERT INTO POS_DDHL (ORDERNO) VALUES (:ORDERNO), (:BAD)", new { ORDERNO = sale, BAD = bad });

                Run("S_Auto_OrderList_DDHL_TO_XSJL", "PROCESSING");

                Assert.Equal(1, Convert.ToInt32(Row(shop, "SELECT BJ FROM POS_DDHL WHERE ORDERNO = :ORDERNO", sale)[0]));
                // Only one XSJL row exists, so only the good order became a sale.
                Assert.Equal(1, shop.Db.ExecuteTable("SELECT * FROM XSJL WHERE SKTNO = :SKTNO", new { SKTNO = shop.Till }).Rows.Count);
                DataRow failed = Row(shop, "SELECT * FROM POS_DDHL WHERE ORDERNO = :ORDERNO", bad);
                // BJ goes back to 0, which leaves the order pending for a later run, and MSG keeps
                // the refusal.
                Assert.Equal(0, Convert.ToInt32(failed["BJ"]));
                Assert.Equal("推订单失败！", failed["MSG"].ToString());
            }
            finally { RemoveBackflow(shop); }
        }

        [Fact]
        public void AutoOrderListDdhlToSktdjdSavesTheDepositOrder()
        {
            Shop shop = BackflowShop();
            try
            {
                // DDGN 1 gives the order the function this deposit job handles.
                string orderNo = WriteOrder(shop, "S" + shop.Id, 1);
                shop.Db.ExecuteNonQuery("INSERT INTO POS_DDHL (ORDERNO) VALUES (:ORDERNO)", new { ORDERNO = orderNo });

                Run("S_Auto_OrderList_DDHL_TO_SKTDJD", "PROCESSING");

                DataRow ddhl = Row(shop, "SELECT * FROM POS_DDHL WHERE ORDERNO = :ORDERNO", orderNo);
                Assert.Equal("成功！", ddhl["MSG"].ToString());
                Assert.Equal(1, shop.Db.ExecuteTable("SELECT * FROM XSJL WHERE SKTNO = :SKTNO", new { SKTNO = shop.Till }).Rows.Count);
            }
            finally { RemoveBackflow(shop); }
        }

        [Fact]
        public void AutoOrderListDdhlToXsjlReceiveSavesTheReceivedOrder()
        {
            Shop shop = BackflowShop();
            try
            {
                // DDGN 8 gives the order the function this receive job handles.
                string orderNo = WriteOrder(shop, "R" + shop.Id, 8);
                shop.Db.ExecuteNonQuery("INSERT INTO POS_DDHL (ORDERNO) VALUES (:ORDERNO)", new { ORDERNO = orderNo });

                Run("S_Auto_OrderList_DDHL_TO_XSJL_RECEIVE", "PROCESSING");

                DataRow ddhl = Row(shop, "SELECT * FROM POS_DDHL WHERE ORDERNO = :ORDERNO", orderNo);
                Assert.Equal("成功！", ddhl["MSG"].ToString());
                Assert.Equal(1, shop.Db.ExecuteTable("SELECT * FROM XSJL WHERE SKTNO = :SKTNO", new { SKTNO = shop.Till }).Rows.Count);
            }
            finally { RemoveBackflow(shop); }
        }

        [Fact]
        public void AutoOrderDdhlToXsjlcMobileSavesTodaysOpenBillAndRecordsIt()
        {
            Shop shop = BackflowShop();
            try
            {
                // An open bill (DDGN 8) of today in state 2, not yet in POS_DDHL; the job takes the first such order, so
                // other ones of today are cleared first.
                shop.Db.ExecuteNonQuery("DELETE FROM POS_ORDER WHERE DDGN = 8 AND DATE(KSSJ) = CURDATE() AND NOT EXISTS (SELECT 1 FROM POS_DDHL L WHERE L.ORDERNO = POS_ORDER.ORDERNO)", null);
                // The order is DDGN 8 with status 2 and has no POS_DDHL row yet, so the row
                // asserted below must come from the job itself.
                string orderNo = WriteOrder(shop, "M" + shop.Id, 8, 2);

                Run("S_Auto_Order_DDHL_TO_XSJLC_MOBILE", "PROCESSING");

                DataRow ddhl = Row(shop, "SELECT * FROM POS_DDHL WHERE ORDERNO = :ORDERNO", orderNo);
                // The job copies the order's till and status into the POS_DDHL row it adds.
                Assert.Equal(shop.Till, ddhl["SKTNO"].ToString());
                Assert.Equal(2, Convert.ToInt32(ddhl["STATUS"]));
                Assert.Equal(1, shop.Db.ExecuteTable("SELECT * FROM XSJL WHERE SKTNO = :SKTNO", new { SKTNO = shop.Till }).Rows.Count);
            }
            finally { RemoveBackflow(shop); }
        }

        [Fact]
        public void AutoOrderDdhlIegoResendsAFailedOrderAndKeepsTheCouponsItGains()
        {
            Shop shop = BackflowShop();
            try
            {
                // IEGO's rules of the store: 10.00 off from 50.00, 100.00 off from 500.00; the order's first send failed.
                shop.Sql("INSERT INTO IEGO_COUPONRULE (FDBH, MINAMT, COUPON_NAME, COUPON_CLASS, COUPON_TYPE, FACE_VALUE, VALID_DAYS, NOTE) VALUES (:ID, 50, '满50券', 3, 'A', 10, 30, '满50返10'), (:ID, 500, '满500券', 3, 'A', 100, 30, '')");
                string orderNo = "I" + shop.Id;
                // The request carries ORD_AMT 100.0, which lies between the 50 and 500 thresholds.
                string request = "{\"StoreId\":\"" + shop.Store + "\",\"Sktno\":\"" + shop.Till + "\",\"OrderNo\":\"" + orderNo + "\",\"InterfaceId\":\"1\",\"TradeType\":\"lorroza.omp.event.coupongain.cpfcalc\","
                    + "\"Data\":{\"singleInfo\":{\"FDBH\":\"" + shop.Store + "\",\"FLOW_NO\":\"" + orderNo + "\",\"ORD_TYPE_CD\":\"1\",\"ORD_AMT\":100.0},\"zturl\":\"0\",\"buz_type\":\"Y\"}}";
                // BJ 0 keeps the order pending, and FSCS 1 records the one failed send.
                shop.Db.ExecuteNonQuery("INSERT INTO POS_DDHL_IEGO (ORDERNO, FDBH, SKTNO, JLBH, STATUS, BJ, FSCS, REQSTR) VALUES (:ORDERNO, :FDBH, :SKTNO, 1, 1, 0, 1, :REQSTR)",
                    new { ORDERNO = orderNo, FDBH = shop.Id, SKTNO = shop.Till, REQSTR = request });

                Run("S_Auto_Order_DDHL_IEGO", "PROCESSING");

                DataRow iego = Row(shop, "SELECT * FROM POS_DDHL_IEGO WHERE ORDERNO = :ORDERNO", orderNo);
                Assert.Equal(1, Convert.ToInt32(iego["BJ"]));
                // FSCS goes from 1 to 2 for the resend, and BJ 1 marks it done.
                Assert.Equal(2, Convert.ToInt32(iego["FSCS"]));
                // 100.00 reaches the 50 rule but not the 500 one, so only a single 10.00 coupon is
                // allowed. Row fails if the higher rule added a second coupon.
                DataRow coupon = Row(shop, "SELECT * FROM ORDER_OFFERCOUPON WHERE ORDERNO = :ORDERNO", orderNo);
                Assert.Equal("满50券", coupon["NAME"].ToString());
                Assert.Equal(10m, Convert.ToDecimal(coupon["JE"]));
                // The expiry is today plus the rule's VALID_DAYS of 30.
                Assert.Equal(DateTime.Today.AddDays(30), Convert.ToDateTime(coupon["VALIDDATE"]));
            }
            finally { RemoveBackflow(shop); }
        }

        [Fact]
        public void AutoOrderDdhlDalsatecResendsThePointsUploadAndRecordsTheRefusal()
        {
            Shop shop = BackflowShop();
            try
            {
                // A points upload of the till whose first send failed; the TRTZT platform can't be reached from here.
                string request = "{\"StoreId\":\"" + shop.Store + "\",\"Sktno\":\"" + shop.Till + "\",\"Jlbh\":\"1\",\"Data\":{\"jf\":10}}";
                // STATUS 0 with FSCS 1 is a points upload that failed once and is still pending.
                shop.Db.ExecuteNonQuery("INSERT INTO POS_DDHL_DALSATEC (FDBH, SKTNO, JLBH, STATUS, FSCS, REQSTR) VALUES (:FDBH, :SKTNO, 1, 0, 1, :REQSTR)",
                    new { FDBH = shop.Id, SKTNO = shop.Till, REQSTR = request });

                Run("S_Auto_Order_DDHL_DALSATEC", "PROCESSING");

                // Only this till's row is read. RemoveBackflow deletes it by till afterwards.
                DataRow row = shop.Db.ExecuteTable("SELECT * FROM POS_DDHL_DALSATEC WHERE SKTNO = :SKTNO", new { SKTNO = shop.Till }).Rows[0];
                // The refusal leaves STATUS at 0 and raises FSCS to 2. MSG keeps the reason and
                // REQSTR keeps the original request.
                Assert.Equal(0, Convert.ToInt32(row["STATUS"]));
                Assert.Equal(2, Convert.ToInt32(row["FSCS"]));
                Assert.Equal("TRTZT 平台接口不可用", row["MSG"].ToString());
                Assert.Contains("\"jf\":10", row["REQSTR"].ToString());
            }
            finally { RemoveBackflow(shop); }
        }

        [Fact]
        public void KabOfflineUploadMarksOnlyTheRowOfTheTypeItResent()
        {
            // An order with a pending refund (type 1, resent first: it is the oldest) and its sale marker (type 0, not yet
            // due); the port authority's test switch TEST_KAB accepts the resend without a return code.
            string orderNo = "KAB" + jlbh;
            string request = "{\"StoreId\":\"1\",\"Sktno\":\"9018\",\"OrderNo\":\"" + orderNo + "\",\"TradeType\":\"2\",\"Data\":{\"a\":1}}";
            // Both rows share the order number, have an old trade time and start with FSCS 0. Only
            // the refund row carries the request in INFO.
            db.ExecuteNonQuery("INSERT INTO KAB_OFFLINE (ORDERNO, STATUS, TYPE, JYSJ, INFO, FSCS) VALUES (:ORDERNO, 1, 1, '2000-01-01', :INFO, 0), (:ORDERNO, 0, 0, '2000-01-01', '', 0)",
                new { ORDERNO = orderNo, INFO = request });
            // The element is changed in this process's configuration, and the shipped value is
            // kept so it can be restored.
            KeyValueConfigurationElement testKab = BaseServiceTests.AppSetting("TEST_KAB");
            string shipped = testKab.Value;
            testKab.Value = "Y";
            try
            {
                // The method is called in this process rather than through the scheduler, so it
                // sees the changed TEST_KAB value.
                Assert.True(OrderService.Proc.OrderCommProc.BackgroundThreadKAB_Offline());
                DataTable rows = db.ExecuteTable("SELECT TYPE, STATUS, FSCS FROM KAB_OFFLINE WHERE ORDERNO = :ORDERNO ORDER BY TYPE", new { ORDERNO = orderNo });
                // ORDER BY TYPE puts type 0 first, and each row is read as "TYPE:STATUS:FSCS". The
                // sale marker stays 0:0:0 while the refund becomes 1:1:1, one send marked done.
                Assert.Equal("0:0:0", rows.Rows[0]["TYPE"] + ":" + rows.Rows[0]["STATUS"] + ":" + rows.Rows[0]["FSCS"]);
                Assert.Equal("1:1:1", rows.Rows[1]["TYPE"] + ":" + rows.Rows[1]["STATUS"] + ":" + rows.Rows[1]["FSCS"]);
            }
            finally
            {
                // The shipped value is restored even when an assertion fails, and the order's rows
                // are removed.
                testKab.Value = shipped;
                db.ExecuteNonQuery("DELETE FROM KAB_OFFLINE WHERE ORDERNO = :ORDERNO", new { ORDERNO = orderNo });
            }
        }

        [Fact]
        public void SignSortsTheKeysAndLeavesOutEmptyValuesAndSign()
        {
            // "b" is added before "a", so a correct sign proves the keys were sorted. "c" has an
            // empty value and "sign" is the sign field, and both must be left out.
            var param = new Dictionary<string, string> { { "b", "2" }, { "a", "1" }, { "c", "" }, { "sign", "x" } };

            // MD5 of "a=1&b=2&key=K"
            Assert.Equal("b41ab19144a0a94a02d36efef0782aa5", CommProc.MakeSign(param, "K"));
        }

        [Fact]
        public void ProfitShareRefusesARequestWithoutMerchantSplitNumber()
        {
            // The request sets the list and trade numbers, a trade date and an empty receivers
            // array, but no merchant split number.
            var req = new P_ProfitShareInfo { listno = "1", out_trade_no = "T1", transaction_id = "TX1", trade_date = "20260101", receivers = "[]" };

            // The call must return false and report the invalid merchant split number in msg.
            Assert.False(CommProc.ProfitShare(req, out R_ProfitShareInfo res, out CommonService.PubData.MsgInfo msg));
            Assert.Contains("商户分账单号无效", msg.msg);
        }
    }
}
