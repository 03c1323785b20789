/*
 * Unit and integration tests for the common helpers: money text to integer cents, goods-line
 * cloning, database version comparison, the POS database loaders, HTTP failure, SQL dialect
 * helpers, number drawing and paging. Helpers whose result depends on appSettings run in a new
 * application domain built on a temporary configuration file. These are reached through a
 * MarshalByRefObject proxy, and the domain and the file are both removed in finally. Database
 * tests go through DbHelper to the configured MariaDB server.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using Xunit;

namespace BackEnd.Tests
{
    public class CommonServiceTests
    {
        [Fact]
        public void MoneyTextRoundTripsThroughIntegerCents()
        {
            Assert.Equal(1234, CommonUtils.StringToMoney("12.34"));
            Assert.Equal("12.34", CommonUtils.MoneyToString(1234));
            // "-0.5" reads as -50 cents, and both the sign and the two decimals come back:
            // "-0.50".
            Assert.Equal("-0.50", CommonUtils.MoneyToString(CommonUtils.StringToMoney("-0.5")));
        }

        [Fact]
        public void StringToMoneyRoundsHalfCentsAwayFromZeroAndReadsNonNumbersAsZero()
        {
            // 12.345 is 1234.5 cents and rounds to 1235; the negative value rounds to -1235, away
            // from zero rather than to even.
            Assert.Equal(1235, CommonUtils.StringToMoney("12.345"));
            Assert.Equal(-1235, CommonUtils.StringToMoney("-12.345"));
            // Text with a unit after the number is not read as a number, so it gives 0 and raises
            // no exception.
            Assert.Equal(0, CommonUtils.StringToMoney("12元"));
        }

        [Fact]
        public void ClearingTheDiscountsOfAClonedGoodsLineKeepsTheOriginalLinesDiscounts()
        {
            var line = new Goods();
            line.DiscountBillList.Add(new GoodsDiscountBill { DiscountType = (int)DiscountBillBusiType.SalePromotion, DiscountMoney = 150 });

            // The clone must carry its own DiscountBillList: clearing the clone's discounts leaves
            // the original's 150-cent promotion in place.
            var split = (Goods)line.Clone();
            split.ClearDiscount(true);

            Assert.Equal(0, split.BackDiscount);
            Assert.Equal(150, line.BackDiscount);
            Assert.Single(line.DiscountBillList);
        }

        /// <summary>Runs CheckVersionBig in an application domain whose configuration sets DBVERSION.</summary>
        public class VersionCheck : MarshalByRefObject
        {
            public bool Check(string version) { return CommonUtils.CheckVersionBig(version); }
        }

        [Fact]
        public void CheckVersionBigComparesTheDatabaseVersionSegmentBySegment()
        {
            string config = Path.Combine(Path.GetTempPath(), "dbversion_" + Guid.NewGuid().ToString("N") + ".config");
            // A configuration holding only DBVERSION 1.10, so each check compares against that
            // version alone.
            File.WriteAllText(config, "<configuration><appSettings><add key=\"DBVERSION\" value=\"1.10\" /></appSettings></configuration>");
            AppDomain domain = AppDomain.CreateDomain("dbversion", null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                var check = (VersionCheck)domain.CreateInstanceAndUnwrap(typeof(VersionCheck).Assembly.FullName, typeof(VersionCheck).FullName);
                Assert.True(check.Check("1.10"));
                // Against 1.10, "1.9" passes because 10 beats 9 as a number, whereas as text
                // "1.10" would sort below "1.9"; "1.35" fails since 35 is above 10.
                Assert.True(check.Check("1.9"));
                Assert.False(check.Check("1.35"));
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }

        /// <summary>Asks BaseClass_New.GetDataprovider2 for BFPOS (or GetDataprovider_storeId1) in a domain of its own settings.</summary>
        public class PosLoader : MarshalByRefObject
        {
            public string Charset(bool byStore)
            {
                var dp = byStore ? BaseClass_New.GetDataprovider_storeId1(DbConnection.BFPOS) : BaseClass_New.GetDataprovider2(DbConnection.BFPOS);
                // @@character_set_client shows which charset the connection was opened with, and
                // so whose settings built the connection.
                return DbUtils.GetString(dp.ExecuteTable("select @@character_set_client C", new { }).Rows[0]["C"]);
            }
        }

        [Fact]
        public void BfposIsTheSettingsDatabaseOnEveryCallOfTheHeadOfficeLoaders()
        {
            string config = Path.Combine(Path.GetTempPath(), "bfpos_" + Guid.NewGuid().ToString("N") + ".config");
            // Sets CHARSET to latin1 and copies providerName, SERVER, USER and PWD from this
            // domain, so the new domain reaches the same server.
            File.WriteAllText(config, "<configuration><appSettings><add key=\"CHARSET\" value=\"latin1\" />"
                + string.Concat(new[] { "providerName", "SERVER", "USER", "PWD" }.Select(k => "<add key=\"" + k + "\" value=\"" + System.Configuration.ConfigurationManager.AppSettings[k] + "\" />"))
                + "</appSettings></configuration>");
            AppDomain domain = AppDomain.CreateDomain("bfpos", null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                var loader = (PosLoader)domain.CreateInstanceAndUnwrap(typeof(PosLoader).Assembly.FullName, typeof(PosLoader).FullName);
                // The head-office loader is asked twice, so its second call must still follow the
                // settings, and the store loader is asked once.
                Assert.Equal("latin1", loader.Charset(false));
                Assert.Equal("latin1", loader.Charset(false));
                Assert.Equal("latin1", loader.Charset(true));
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }

        [Fact]
        public void GetReportsAnUnreachableHostAsFailure()
        {
            string text = "";
            // Nothing is expected to listen on port 1 of the loopback address, so the request
            // fails and Get must return false.
            Assert.False(NetUtils.Get("http://127.0.0.1:1/", ref text));
        }

        [Fact]
        public void DbUtilsTurnsNvlAndSysdateIntoMariaDbFunctions()
        {
            // NVL and SYSDATE are written Oracle-style and passed through the helpers, and the
            // results must come back as 5 and the current time.
            string sql = "select " + DbUtils.GetNvl("NVL(NULL, 5)") + " X, " + DbUtils.GetSYSDATE("SYSDATE") + " T from DUAL";

            DataTable dt = DbHelper.SelectAll(sql, new { });

            Assert.Equal(5, DbUtils.GetInt(dt.Rows[0]["X"]));
            // The database time must lie within one minute of the local clock.
            Assert.InRange(DbUtils.GetDateTime(dt.Rows[0]["T"]), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void NumbersDrawnAtTheSameTimeForOneTableAreAllDifferent()
        {
            string table = "T" + Guid.NewGuid().ToString("N").Substring(0, 12).ToUpper();
            // Three counters start at REC_NUM 0: one for store 7, one with no store and one for
            // store 8, all under a random table name so separate runs cannot meet.
            DbHelper.InsertOrUpdateSqlWithTran("INSERT INTO BHZT (TBLNAME, REC_NUM, FDBH) VALUES (:A, 0, 7), (:B, 0, NULL), (:C, 0, 8)", new { A = table + "S", B = table, C = table + "U" });
            try
            {
                var drawn = new ConcurrentBag<string>();
                // i % 3 splits the 300 draws into 100 per counter, on up to eight threads; the S
                // and U prefixes keep equal numbers from different counters apart.
                Parallel.For(0, 300, new ParallelOptions { MaxDegreeOfParallelism = 8 }, i =>
                    drawn.Add(i % 3 == 0 ? "S" + DbUtils.UpdateBHZT1("7", table + "S") : i % 3 == 1 ? "U" + DbUtils.UpdateBHZT("8", table + "U") : DbUtils.UpdateBHZT(table)));

                // 300 distinct values means no number was handed out twice, and with 100 draws
                // starting from 0, each counter must reach 100.
                Assert.Equal(300, drawn.Distinct().Count());
                Assert.Contains("S100", drawn);
                Assert.Contains("U100", drawn);
                Assert.Contains("100", drawn);
            }
            finally
            {
                DbHelper.InsertOrUpdateSqlWithTran("DELETE FROM BHZT WHERE TBLNAME IN (:A, :B, :C)", new { A = table + "S", B = table, C = table + "U" });
            }
        }

        [Fact]
        public void DbUtilsPagesWithLimitOnMariaDb()
        {
            // Five rows ordered by N; the arguments 2 and 2 must select the third and fourth rows,
            // 3 and 4.
            string sql = DbUtils.GetToRN("select N from (select 1 N union all select 2 union all select 3 union all select 4 union all select 5) T", 2, 2, "order by N");

            DataTable dt = DbHelper.SelectAll(sql, new { });

            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(3, DbUtils.GetInt(dt.Rows[0]["N"]));
            Assert.Equal(4, DbUtils.GetInt(dt.Rows[1]["N"]));
        }
    }
}
