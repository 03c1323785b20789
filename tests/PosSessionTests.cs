using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Http;
using CommonService.PubData;
using CommonService.Utils.Crypto;
using DataProvider;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The POS session (cyapi/pos/common) posted to the started site as a till does: form fields sys_key, timestamp,
    /// format, version, Params_json and the sign that BaseController checks.
    /// </summary>
    public class PosSessionTests
    {
        private const string Site = "http://127.0.0.1:8080/cyapi/pos/common/";

        private readonly IDataProvider db;
        private readonly int id = new Random().Next(100000, 999999999);
        private string SysKey => "K" + id;
        private string Secret => "S" + id;
        private string Store => "F" + id;
        private string Till => "T" + id;
        private string Device => "D" + id;
        private string DeviceTill => "I" + id;
        private string Cashier => "C" + id;

        public PosSessionTests()
        {
            BaseServiceTests.KeepAppConfig();
            db = DataProviderTests.Provider();
        }

        private JObject Post(string route, object param)
        {
            var info = new BaseParamInfo
            {
                sys_key = SysKey,
                timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                format = "json",
                version = "1.0",
                Params_json = JObject.FromObject(param).ToString(Newtonsoft.Json.Formatting.None),
                secretkey = Secret
            };
            var form = new Dictionary<string, string>
            {
                { "sys_key", info.sys_key }, { "timestamp", info.timestamp }, { "format", info.format },
                { "version", info.version }, { "Params_json", (string)info.Params_json }, { "sign", EncryptUtils.GetSignStr(info) }
            };
            using (var client = new HttpClient())
            {
                var res = client.PostAsync(Site + route, new FormUrlEncodedContent(form)).Result;
                return JObject.Parse(res.Content.ReadAsStringAsync().Result);
            }
        }

        private int TillStatus(string sktno)
        {
            DataTable dt = db.ExecuteTable("SELECT STATUS FROM POS_MONITOR WHERE SKTNO = :SKTNO", new { SKTNO = sktno });
            return Convert.ToInt32(dt.Rows[0]["STATUS"]);
        }

        /// <summary>
        /// A signing system, a store with a till set up on a device (init claims it for that device) and a till for the
        /// cashier's login, and a cashier of that store with one pay method.
        /// </summary>
        private void AddTillAndCashier()
        {
            db.ExecuteNonQuery("INSERT INTO POS_SYSTEM (ID, NAME, SYSKEY, SECRETKEY) VALUES (:ID, 'POS', :SYSKEY, :SECRETKEY)", new { ID = id, SYSKEY = SysKey, SECRETKEY = Secret });
            db.ExecuteNonQuery("INSERT INTO FDDEF (FDBH, FDMC) VALUES (:FDBH, '门店')", new { FDBH = Store });
            db.ExecuteNonQuery("INSERT INTO SKTGROUP (ID, NAME, FDBH) VALUES (:ID, '款台组', :FDBH)", new { ID = id, FDBH = Store });
            db.ExecuteNonQuery("INSERT INTO VELLAVAN (SKTNO, FDBH, GROUPID) VALUES (:SKTNO, :FDBH, :GROUPID)", new { SKTNO = Till, FDBH = Store, GROUPID = id });
            db.ExecuteNonQuery("INSERT INTO POSCFG (TERMINAL, SKTNO, FDBH) VALUES (:TERMINAL, :SKTNO, :FDBH)", new { TERMINAL = Device, SKTNO = DeviceTill, FDBH = Store });
            db.ExecuteNonQuery("INSERT INTO SKFS (CODE, NAME, TYPE, ZLCLFS, XSSX) VALUES (:CODE, '现金', 1, 0, 1)", new { CODE = id });
            db.ExecuteNonQuery("INSERT INTO VELLAVAN_SKFS (SKTNO, SKFSID) VALUES (:SKTNO, :SKFSID)", new { SKTNO = Till, SKFSID = id });
            db.ExecuteNonQuery("INSERT INTO BM (DEPTID, BMDM, DEPT_NAME, FDBH) VALUES (:DEPTID, 'B01', '收银部', :FDBH)", new { DEPTID = id, FDBH = Store });
            db.ExecuteNonQuery("INSERT INTO RYXX (PERSON_ID, RYDM, PERSON_NAME, DEPTID, WORK_TYPE, STATUS) VALUES (:PERSON_ID, :RYDM, '收银员', :DEPTID, 1, 1)",
                new { PERSON_ID = id, RYDM = Cashier, DEPTID = id });
            db.ExecuteNonQuery("INSERT INTO XTCZY (PERSON_ID, LOGIN_PASSWORD) VALUES (:PERSON_ID, :LOGIN_PASSWORD)",
                new { PERSON_ID = id, LOGIN_PASSWORD = new BaseUtilsNew.Security().Encrypt("1234".PadRight(12, ' ')) });
            db.ExecuteNonQuery("INSERT INTO XTCZY_POSQX (PERSON_ID, MSG_ID, VALUE, CAPTION, LX) VALUES (:PERSON_ID, '1', '1', '退货', 0)", new { PERSON_ID = id });
        }

        private void RemoveTillAndCashier()
        {
            var key = new { ID = id, FDBH = Store, SKTNO = Till, DEVICETILL = DeviceTill };
            foreach (string sql in new[] {
                "DELETE FROM POS_SYSTEM WHERE ID = :ID", "DELETE FROM FDDEF WHERE FDBH = :FDBH", "DELETE FROM SKTGROUP WHERE ID = :ID",
                "DELETE FROM VELLAVAN WHERE SKTNO = :SKTNO", "DELETE FROM POSCFG WHERE SKTNO = :DEVICETILL", "DELETE FROM POS_MONITOR WHERE SKTNO IN (:SKTNO, :DEVICETILL)",
                "DELETE FROM SKFS WHERE CODE = :ID", "DELETE FROM VELLAVAN_SKFS WHERE SKTNO = :SKTNO", "DELETE FROM BM WHERE DEPTID = :ID",
                "DELETE FROM RYXX WHERE PERSON_ID = :ID", "DELETE FROM XTCZY WHERE PERSON_ID = :ID", "DELETE FROM XTCZY_POSQX WHERE PERSON_ID = :ID" })
            {
                db.ExecuteNonQuery(sql, key);
            }
        }

        [Fact]
        public void TillInitCashierLoginAndLogout()
        {
            AddTillAndCashier();
            try
            {
                JObject init = Post("init", new { terminalNo = Device, version = "1.0" });
                Assert.Equal("0", (string)init["Code"]);
                Assert.Equal(DeviceTill, (string)init["Data"]["sktno"]);
                Assert.Equal(Store, (string)init["Data"]["storeCode"]);
                Assert.Equal(1, TillStatus(DeviceTill));

                JObject login = Post("login", new { sktno = Till, storeCode = Store, personCode = Cashier, password = "1234", mac = Device, version = "1.0" });
                Assert.Equal("0", (string)login["Code"]);
                Assert.Equal(Cashier, (string)login["Data"]["cashierCode"]);
                Assert.Equal("现金", (string)login["Data"]["payList"][0]["payName"]);
                Assert.Equal(1, TillStatus(Till));

                JObject logout = Post("loginout", new { sktno = Till, storeCode = Store, personId = id });
                Assert.Equal("0", (string)logout["Code"]);
                Assert.Equal(0, TillStatus(Till));
            }
            finally
            {
                RemoveTillAndCashier();
            }
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            AddTillAndCashier();
            try
            {
                JObject login = Post("login", new { sktno = Till, storeCode = Store, personCode = Cashier, password = "9999", mac = Device, version = "1.0" });
                Assert.Equal("2002", (string)login["Code"]);
                Assert.EndsWith("用户名或密码不正确", (string)login["Msg"]);
            }
            finally
            {
                RemoveTillAndCashier();
            }
        }

        [Fact]
        public void RequestWithAWrongSignIsRefused()
        {
            AddTillAndCashier();
            try
            {
                using (var client = new HttpClient())
                {
                    var form = new Dictionary<string, string>
                    {
                        { "sys_key", SysKey }, { "timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }, { "format", "json" },
                        { "version", "1.0" }, { "Params_json", "{\"terminalNo\":\"" + Device + "\"}" }, { "sign", "0123456789ABCDEF0123456789ABCDEF" }
                    };
                    var res = client.PostAsync(Site + "init", new FormUrlEncodedContent(form)).Result;
                    JObject init = JObject.Parse(res.Content.ReadAsStringAsync().Result);
                    Assert.Equal("1005", (string)init["Code"]);
                    Assert.Equal("签名验证失败", (string)init["Msg"]);
                }
            }
            finally
            {
                RemoveTillAndCashier();
            }
        }
    }
}
