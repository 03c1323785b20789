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
    /// <summary>The scheduler's profit-sharing jobs (007, 018) and order backflow (014), run by the example scheduler on rows the test writes.</summary>
    public class ScheduledJobsTests
    {
        // The profit-sharing platform's stand-in, where the site's setting WxSubaccoutWsServiceUrl points.
        private static readonly object Gateway = WxSubaccoutWsServiceStandIn.Start(ConfigurationManager.AppSettings["WxSubaccoutWsServiceUrl"]);

        private readonly IDataProvider db = DataProviderTests.Provider();
        private readonly int jlbh = new Random().Next(100000, 999999);

        /// <summary>Runs a job by name in the example scheduler (with the site's settings) while the platform answers
        /// resultCode.</summary>
        private static void Run(string job, string resultCode)
        {
            string scheduler = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../scheduler/bin/Debug/Scheduler.exe"));
            WxSubaccoutWsServiceStandIn.ResultCode = resultCode;
            try
            {
                var start = new ProcessStartInfo("mono", "\"" + scheduler + "\" " + job) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Path.GetDirectoryName(scheduler) };
                using (Process process = Process.Start(start))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    Assert.True(process.ExitCode == 0, output);
                }
            }
            finally
            {
                WxSubaccoutWsServiceStandIn.ResultCode = "PROCESSING";
            }
        }

        /// <summary>The platform's settings, one receiver taking 30% after a 0.6% fee, and till 9018's sale jlbh of
        /// today: 100.00 paid by mobile pay for goods whose contract takes part in profit sharing.</summary>
        private string WriteSale()
        {
            var row = new { SKTNO = "9018", JLBH = jlbh, OUTTRADENO = "T" + jlbh, HTH = "H" + jlbh };
            db.ExecuteNonQuery("DELETE FROM POS_INTERFACE WHERE ID = 8", null);
            db.ExecuteNonQuery("INSERT INTO POS_INTERFACE (ID, NAME, APPSECRET, VAL1, VAL2, VAL3, VAL4, VAL5, VAL6) VALUES (8, '分账', 'K', 'MC1', '商户', 'WX', '001', '门店', '01')", null);
            db.ExecuteNonQuery("DELETE FROM WXFZDEF", null);
            db.ExecuteNonQuery("INSERT INTO WXFZDEF (WXH, NAME, RELATION, FZBL, SXFBL, STATUS) VALUES ('wx-receiver', '接收方', 'MERCHANT_ID', 30, 0.006, 1)", null);
            db.ExecuteNonQuery("INSERT INTO O2OWX (SKTNO, JLBH, OUTTRADENO, TRADENO, JYSJ, DDJE, SFJE, YHJE, YHJE_SHOP, TYPE) VALUES (:SKTNO, :JLBH, :OUTTRADENO, 'TX1', NOW(), 100, 100, 0, 0, 0)", row);
            db.ExecuteNonQuery("INSERT INTO XSJLC (SKTNO, JLBH, SP_ID) VALUES (:SKTNO, :JLBH, :JLBH)", row);
            db.ExecuteNonQuery("INSERT INTO SPXX (SP_ID, SPCODE, HTH) VALUES (:JLBH, :HTH, :HTH)", row);
            db.ExecuteNonQuery("INSERT INTO B2C_FKFSITEM (ID, HTH, NAME, VALUE) VALUES (42, :HTH, 'profit_sharing', 'Y')", row);
            return row.OUTTRADENO;
        }

        private DataRow ShareRow(string outTradeNo)
        {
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
            Assert.Equal("009018" + jlbh.ToString().PadLeft(6, '0'), row["OUTORDERNO"].ToString());
            Assert.Equal(29.82m, Convert.ToDecimal(row["FZJE"]));
            Assert.Equal(70.18m, Convert.ToDecimal(row["FZJE_SHOP"]));
            Assert.Equal(0.60m, Convert.ToDecimal(row["SXF"]));
            Assert.Contains("wx-receiver", row["RECEIVERS"].ToString());
            Assert.Equal(0, Convert.ToInt32(row["STATUS"]));
        }

        [Fact]
        public void ProfitShareMarksTheSaleSharedWhenThePlatformSucceeds()
        {
            string outTradeNo = WriteSale();

            Run("S_Auto_ProfitShare", "SUCCESS");

            DataRow row = ShareRow(outTradeNo);
            Assert.Equal(1, Convert.ToInt32(row["STATUS"]));
            Assert.Equal(1, Convert.ToInt32(row["FSCS"]));
            Assert.Equal("SUCCESS", row["RESULTCODE"].ToString());
        }

        [Fact]
        public void ProfitShareQueryCountsEachTryUntilThePlatformConfirms()
        {
            string outTradeNo = WriteSale();
            Run("S_Auto_ProfitShare", "PROCESSING");
            Assert.Equal(0, Convert.ToInt32(ShareRow(outTradeNo)["STATUS"]));

            Run("S_Auto_ProfitShareQuery", "SUCCESS");

            DataRow row = ShareRow(outTradeNo);
            Assert.Equal(1, Convert.ToInt32(row["STATUS"]));
            Assert.Equal(2, Convert.ToInt32(row["FSCS"]));
        }

        [Fact]
        public void ProfitSharingReturnTakesBackTheSplitOfTheReturnedSale()
        {
            string outTradeNo = WriteSale();
            Run("S_Auto_ProfitShare", "SUCCESS");
            // The return of that sale, paid back by mobile pay.
            var back = new { SKTNO = "9018", JLBH = jlbh + 1, OUTTRADENO = "R" + jlbh, JLBH_OLD = jlbh, SALE = outTradeNo };
            db.ExecuteNonQuery("INSERT INTO O2OWX (SKTNO, JLBH, OUTTRADENO, TRADENO, JYSJ, SFJE, TYPE) VALUES (:SKTNO, :JLBH, :OUTTRADENO, 'TX2', NOW(), 100, 1)", back);
            db.ExecuteNonQuery("INSERT INTO XSJL (SKTNO, JLBH, SKTNO_OLD, JLBH_OLD) VALUES (:SKTNO, :JLBH, :SKTNO, :JLBH_OLD)", back);
            db.ExecuteNonQuery("INSERT INTO O2OWX_FZ (OUTTRADENO, SKTNO, JLBH) VALUES (:SALE, :SKTNO, :JLBH_OLD)", back);

            Run("S_Auto_ProfitSharingReturn", "SUCCESS");

            DataRow row = ShareRow(back.OUTTRADENO);
            Assert.Equal(ShareRow(outTradeNo)["OUTORDERNO"].ToString(), row["OUTORDERNO"].ToString());
            Assert.Equal(1, Convert.ToInt32(row["STATUS"]));
        }

        [Fact]
        public void AutoOrderDdhlKeepsTheOrderPendingWithTheReasonWhileNoPlatformIsSetUp()
        {
            // Store jlbh's till with its cashier, and its paid order of 100.00 (one goods, one pay method) waiting in
            // POS_DDHL; the job takes the pending order tried least often, so older pending rows are cleared first.
            var row = new { FDBH = jlbh, SKTNO = "T" + jlbh, ORDERNO = "D" + jlbh, ID = jlbh };
            db.ExecuteNonQuery("INSERT INTO FDDEF (FDBH, FDMC) VALUES (:FDBH, '门店')", row);
            db.ExecuteNonQuery("INSERT INTO SKTGROUP (ID, NAME, FDBH) VALUES (:ID, '款台组', :FDBH)", row);
            db.ExecuteNonQuery("INSERT INTO VELLAVAN (SKTNO, FDBH, GROUPID) VALUES (:SKTNO, :FDBH, :ID)", row);
            db.ExecuteNonQuery("INSERT INTO BM (DEPTID, BMDM, DEPT_NAME, FDBH) VALUES (:ID, 'B01', '收银部', :FDBH)", row);
            db.ExecuteNonQuery("INSERT INTO RYXX (PERSON_ID, RYDM, PERSON_NAME, DEPTID, STATUS) VALUES (:ID, 'C01', '收银员', :ID, 1)", row);
            db.ExecuteNonQuery("INSERT INTO SKFS (CODE, NAME, TYPE) VALUES (:ID, '现金', 1)", row);
            db.ExecuteNonQuery("INSERT INTO POS_ORDER (ORDERNO, SKTNO, JLBH, FDBH, KSSJ, JSSJ, SKY, XSJE, STATUS) VALUES (:ORDERNO, :SKTNO, :ID, :FDBH, NOW(), NOW(), :ID, 100, 1)", row);
            db.ExecuteNonQuery("INSERT INTO ORDER_ITEM (ORDERNO, TCKT_INX, INX, DEPTID, SP_ID, LSDJ, XSSL, XSJE, ZKJE) VALUES (:ORDERNO, 0, 1, :ID, :ID, 100, 1, 100, 0)", row);
            db.ExecuteNonQuery("INSERT INTO ORDER_PAY (ORDERNO, SKFS, SKJE) VALUES (:ORDERNO, :ID, 100)", row);
            db.ExecuteNonQuery("DELETE FROM POS_DDHL WHERE BJ = 0", null);
            db.ExecuteNonQuery("INSERT INTO POS_DDHL (ORDERNO) VALUES (:ORDERNO)", row);

            Run("S_Auto_Order_DDHL", "PROCESSING");

            // No platform (POS_INTERFACE 99) is set up, so the tax order is not created: the order stays pending with
            // the reason, and the try is counted.
            DataRow ddhl = db.ExecuteTable("SELECT * FROM POS_DDHL WHERE ORDERNO = :ORDERNO", row).Rows[0];
            Assert.Equal(0, Convert.ToInt32(ddhl["BJ"]));
            Assert.Equal(1, Convert.ToInt32(ddhl["FSCS"]));
            Assert.Equal("未找到请求相关配置！", ddhl["MSG"].ToString());
        }

        [Fact]
        public void SignSortsTheKeysAndLeavesOutEmptyValuesAndSign()
        {
            var param = new Dictionary<string, string> { { "b", "2" }, { "a", "1" }, { "c", "" }, { "sign", "x" } };

            // MD5 of "a=1&b=2&key=K"
            Assert.Equal("b41ab19144a0a94a02d36efef0782aa5", CommProc.MakeSign(param, "K"));
        }

        [Fact]
        public void ProfitShareRefusesARequestWithoutMerchantSplitNumber()
        {
            var req = new P_ProfitShareInfo { listno = "1", out_trade_no = "T1", transaction_id = "TX1", trade_date = "20260101", receivers = "[]" };

            Assert.False(CommProc.ProfitShare(req, out R_ProfitShareInfo res, out CommonService.PubData.MsgInfo msg));
            Assert.Contains("商户分账单号无效", msg.msg);
        }
    }
}
