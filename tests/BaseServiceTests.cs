/*
 * Integration tests against the configured database for cashier password change and login,
 * per-till limits, re-saved stock counts and pay-method lookup below a database version. Each
 * database test inserts rows under a random id and deletes them again in a finally block. The test
 * framework class named in the assembly attribute runs KeepAppConfig once before any test, and
 * each extra application domain runs it again, since every domain has its own configuration state.
 * Where a test needs a different setting, it copies the configuration file with one value changed
 * and runs the code under test in a new domain through a MarshalByRefObject proxy.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using BaseService.Common;
using CommonService.PubData;
using DataProvider;
using Xunit;
using Xunit.Abstractions;

[assembly: TestFramework("BackEnd.Tests.AppConfigTestFramework", "BackEnd.Tests")]

namespace BackEnd.Tests
{
    public class BaseServiceTests
    {
        /// <summary>
        /// Set under the lock once the configuration system has been replaced, so later calls in
        /// the same domain return at once.
        /// </summary>
        private static bool appConfigKept;

        /// <summary>
        /// Under Mono the first use of HttpRuntime (CacheProc) outside ASP.NET switches ConfigurationManager to the
        /// web configuration system, whose appSettings are empty in a test domain. Start HttpRuntime once here and
        /// put the test domain's own configuration back, so the code under test still reads the site's settings.
        /// </summary>
        internal static void KeepAppConfig()
        {
            // The framework constructor and PayCodeLookup may both call this method; the lock
            // keeps the swap to a single run per domain.
            lock (typeof(BaseServiceTests))
            {
                if (appConfigKept) return;
                // Reading the cache starts HttpRuntime and triggers the switch to the web system,
                // so this must come before the swap below, or the switch would happen afterwards
                // and undo it.
                var cache = HttpRuntime.Cache;
                Type client = typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem");
                // Invokes the non-public static ChangeConfigurationSystem, hence the null target,
                // with a new instance of the internal client type built through its non-public
                // constructor.
                typeof(ConfigurationManager).GetMethod("ChangeConfigurationSystem", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new[] { Activator.CreateInstance(client, true) });
                appConfigKept = true;
            }
        }

        /// <summary>The setting of the configuration that ConfigurationManager.AppSettings is read from, to switch in-process.</summary>
        internal static KeyValueConfigurationElement AppSetting(string key)
        {
            // Goes through the non-public ConfigurationSystem property and then that object's
            // non-public Configuration, so changing the returned element changes what AppSettings
            // reads in this process.
            object system = typeof(ConfigurationManager).GetProperty("ConfigurationSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return ((Configuration)system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(system)).AppSettings.Settings[key];
        }

        /// <summary>A cashier (RYXX + XTCZY) whose stored password is what the password change writes.</summary>
        private static void AddCashier(IDataProvider db, int personId, string rydm, string password, object operStation)
        {
            db.ExecuteNonQuery("INSERT INTO RYXX (PERSON_ID, RYDM, PERSON_NAME, STATUS) VALUES (:PERSON_ID, :RYDM, '收银员', 1)",
                new { PERSON_ID = personId, RYDM = rydm });
            // The password is padded to 12 characters before Encrypt, so "1234" is stored as
            // "1234" plus eight spaces; a null operStation is what lets the first test log in at
            // till K01 with no XTCZY_STATION row.
            db.ExecuteNonQuery("INSERT INTO XTCZY (PERSON_ID, LOGIN_PASSWORD, OPER_STATION) VALUES (:PERSON_ID, :LOGIN_PASSWORD, :OPER_STATION)",
                new { PERSON_ID = personId, LOGIN_PASSWORD = new BaseUtilsNew.Security().Encrypt(password.PadRight(12, ' ')), OPER_STATION = operStation });
        }

        private static void RemoveCashier(IDataProvider db, int personId)
        {
            // Deletes in the reverse order of the inserts, removing the till links a test may have
            // added first and RYXX last.
            db.ExecuteNonQuery("DELETE FROM XTCZY_STATION WHERE PERSON_ID = :PERSON_ID", new { PERSON_ID = personId });
            db.ExecuteNonQuery("DELETE FROM XTCZY WHERE PERSON_ID = :PERSON_ID", new { PERSON_ID = personId });
            db.ExecuteNonQuery("DELETE FROM RYXX WHERE PERSON_ID = :PERSON_ID", new { PERSON_ID = personId });
        }

        [Fact]
        public void ChangedPasswordIsTheOneTheLoginCheckAccepts()
        {
            IDataProvider db = DataProviderTests.Provider();
            // A random id from 100000 up makes clashes with existing cashiers unlikely; the
            // cashier code is that id with a T in front.
            int personId = new Random().Next(100000, int.MaxValue);
            string rydm = "T" + personId;
            AddCashier(db, personId, rydm, "1234", null);
            try
            {
                MsgInfo msg;
                var change = new P_ChangePassWord { personId = personId.ToString(), personCode = rydm, old_password = "9999", password = "5678", storeCode = "1" };
                // A wrong old password, 9999 against the stored 1234, must be refused with the
                // login error.
                Assert.False(PasswordProc.ChangePassWord_old(change, out msg));
                Assert.EndsWith("用户名或密码不正确", msg.msg);

                change.old_password = "1234";
                Assert.True(PasswordProc.ChangePassWord_old(change, out msg));

                // After the change, only the new password passes the login check at till K01.
                Assert.True(PasswordProc.CheckPassword("K01", "1", rydm, personId, "5678", out msg));
                Assert.False(PasswordProc.CheckPassword("K01", "1", rydm, personId, "1234", out msg));
                Assert.EndsWith("用户名或密码不正确", msg.msg);
            }
            finally
            {
                RemoveCashier(db, personId);
            }
        }

        [Fact]
        public void CashierWithAnOperatingStationMayOnlyUseTheTillsListedForHim()
        {
            IDataProvider db = DataProviderTests.Provider();
            int personId = new Random().Next(100000, int.MaxValue);
            string rydm = "T" + personId;
            AddCashier(db, personId, rydm, "1234", 1);
            try
            {
                MsgInfo msg;
                // With OPER_STATION 1 and no XTCZY_STATION row for K02, even the right password is
                // refused, and the till message is given.
                Assert.False(PasswordProc.CheckPassword("K02", "1", rydm, personId, "1234", out msg));
                Assert.EndsWith("对不起，您不能操作本款台", msg.msg);

                // Listing K02 for this cashier is enough for the same login to pass.
                db.ExecuteNonQuery("INSERT INTO XTCZY_STATION (PERSON_ID, STATION_ID) VALUES (:PERSON_ID, 'K02')", new { PERSON_ID = personId });
                Assert.True(PasswordProc.CheckPassword("K02", "1", rydm, personId, "1234", out msg));
            }
            finally
            {
                RemoveCashier(db, personId);
            }
        }

        /// <summary>
        /// A till saves a count again under one serial number, with a new item listed before the counted one: type 1
        /// replaces its items and type 0 adds the new item and updates the other, each item once.
        /// </summary>
        [Fact]
        public void InventorySavedAgainKeepsEachItemOnce()
        {
            using (var shop = new Shop())
            {
                try
                {
                    foreach (string type in new[] { "1", "0" })
                    {
                        var first = new[] { new { id = shop.Store, count = "5", inx = 0 } };
                        // The second save lists the new item, id shop.Id + 1, ahead of the item
                        // already counted, whose count rises from 5 to 6.
                        var again = new[] { new { id = (shop.Id + 1).ToString(), count = "3", inx = 0 }, new { id = shop.Store, count = "6", inx = 1 } };
                        // Both saves use serial number L1, and each must answer with a Code of
                        // "0".
                        foreach (var goodList in new[] { first, again })
                            Assert.Equal("0", (string)shop.Post("cyapi/pos/product/saveinventory", new { storeId = shop.Store, sktno = shop.Till, lsh = "L1", type, bj = 0, personId = shop.Store, goodList })["Code"]);
                        DataTable items = shop.Db.ExecuteTable("SELECT SPID, COUNT FROM POS_INVENTORY_ITEM WHERE FDBH = :FDBH AND LSH = 'L10' AND TYPE = :TYPE ORDER BY SPID", new { FDBH = shop.Id, TYPE = type });
                        // Exactly two rows must remain: the counted item at its latest count of 6
                        // and the new item at 3, with no second row for either.
                        Assert.Equal(new[] { "6", "3" }, items.Rows.Cast<DataRow>().Select(r => r["COUNT"].ToString()));
                    }
                }
                finally
                {
                    shop.Sql("DELETE FROM POS_INVENTORY WHERE FDBH = :ID");
                    shop.Sql("DELETE FROM POS_INVENTORY_ITEM WHERE FDBH = :ID");
                }
            }
        }

        /// <summary>Runs GetSKFSInfo in an application domain whose configuration is the site's with DBVERSION set.</summary>
        public class PayCodeLookup : MarshalByRefObject
        {
            public string Name(int payCode)
            {
                KeepAppConfig();
                MsgInfo msg;
                TicketPayItem item = SkfsProc.GetSKFSInfo(1, payCode, false, out msg);
                // On a null result the message text is returned instead, so a failed assertion
                // shows why the lookup found nothing.
                return item == null ? "null: " + (msg == null ? "" : msg.msg) : item.PayName;
            }
        }

        [Fact]
        public void PayMethodIsFoundBelowDatabaseVersion105()
        {
            IDataProvider db = DataProviderTests.Provider();
            int code = new Random().Next(100000, int.MaxValue);
            string site = File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            string config = Path.Combine(Path.GetTempPath(), "skfs_" + code + ".config");
            // Copies the site's configuration with DBVERSION set to 1.04; if the file has no such
            // key and value pair, the copy is unchanged.
            File.WriteAllText(config, System.Text.RegularExpressions.Regex.Replace(site, "key=\"DBVERSION\" value=\"[^\"]*\"", "key=\"DBVERSION\" value=\"1.04\""));
            // The new domain loads the test assembly from the same base directory but reads the
            // temporary configuration.
            AppDomain domain = AppDomain.CreateDomain("skfs", null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            // The pay-method row goes in through this domain's provider, and the other domain sees
            // it through the shared database.
            db.ExecuteNonQuery("INSERT INTO SKFS (CODE, NAME, TYPE, ZLCLFS, XSSX) VALUES (:CODE, '现金', 1, 0, 1)", new { CODE = code });
            try
            {
                // PayCodeLookup derives from MarshalByRefObject, so this returns a proxy and Name
                // runs inside the new domain.
                var lookup = (PayCodeLookup)domain.CreateInstanceAndUnwrap(typeof(PayCodeLookup).Assembly.FullName, typeof(PayCodeLookup).FullName);
                Assert.Equal("现金", lookup.Name(code));
            }
            finally
            {
                db.ExecuteNonQuery("DELETE FROM SKFS WHERE CODE = :CODE", new { CODE = code });
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }
    }

    /// <summary>Runs KeepAppConfig in the test domain before any test class starts.</summary>
    public class AppConfigTestFramework : Xunit.Sdk.XunitTestFramework
    {
        public AppConfigTestFramework(IMessageSink messageSink) : base(messageSink)
        {
            BaseServiceTests.KeepAppConfig();
        }
    }
}
