/*
 * Drives the POS session routes of the running site through the Shop fixture: device init, cashier
 * login and logout, then refusals for a wrong password and a wrong sign. The till's state is
 * checked in POS_MONITOR after each step. Every test disposes its Shop, which deletes the fixture
 * rows, including the till's POS_MONITOR row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The POS session (cyapi/pos/common) posted to the started site as a till does (see Shop.Post).
    /// </summary>
    public class PosSessionTests
    {
        private const string Route = "cyapi/pos/common/";

        /// <summary>
        /// Reads the till's POS_MONITOR status; Rows[0] throws if the site has not yet written a
        /// row for the till.
        /// </summary>
        private static int TillStatus(Shop shop)
        {
            DataTable dt = shop.Db.ExecuteTable("SELECT STATUS FROM POS_MONITOR WHERE SKTNO = :SKTNO", new { SKTNO = shop.Till });
            return Convert.ToInt32(dt.Rows[0]["STATUS"]);
        }

        [Fact]
        public void TillInitCashierLoginAndLogout()
        {
            using (var shop = new Shop())
            {
                // The site must resolve the fixture's device to its till and store, and init sets
                // the till's status to 1.
                JObject init = shop.Post(Route + "init", new { terminalNo = shop.Device, version = "1.0" });
                Assert.Equal("0", (string)init["Code"]);
                Assert.Equal(shop.Till, (string)init["Data"]["sktno"]);
                Assert.Equal(shop.Store, (string)init["Data"]["storeCode"]);
                Assert.Equal(1, TillStatus(shop));

                // The password "1234" matches the one Shop stores encrypted for its cashier, and
                // the first pay method listed is the cash method Shop links to the till.
                JObject login = shop.Post(Route + "login", new { sktno = shop.Till, storeCode = shop.Store, personCode = shop.Cashier, password = "1234", mac = shop.Device, version = "1.0" });
                Assert.Equal("0", (string)login["Code"]);
                Assert.Equal(shop.Cashier, (string)login["Data"]["cashierCode"]);
                Assert.Equal("现金", (string)login["Data"]["payList"][0]["payName"]);
                Assert.Equal(1, TillStatus(shop));

                // Logout goes to the "loginout" route, names the cashier by person id rather than
                // code, and sets the status back to 0.
                JObject logout = shop.Post(Route + "loginout", new { sktno = shop.Till, storeCode = shop.Store, personId = shop.Id });
                Assert.Equal("0", (string)logout["Code"]);
                Assert.Equal(0, TillStatus(shop));
            }
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            using (var shop = new Shop())
            {
                // "9999" differs from the stored "1234", so the site answers code 2002 instead of
                // "0".
                JObject login = shop.Post(Route + "login", new { sktno = shop.Till, storeCode = shop.Store, personCode = shop.Cashier, password = "9999", mac = shop.Device, version = "1.0" });
                Assert.Equal("2002", (string)login["Code"]);
                Assert.EndsWith("用户名或密码不正确", (string)login["Msg"]);
            }
        }

        [Fact]
        public void RequestWithAWrongSignIsRefused()
        {
            using (var shop = new Shop())
            using (var client = new HttpClient())
            {
                // The form is built by hand with a fixed 32-character sign instead of the one
                // Shop.Post computes, so the site's sign check must reject it.
                var form = new Dictionary<string, string>
                {
                    { "sys_key", shop.SysKey }, { "timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }, { "format", "json" },
                    { "version", "1.0" }, { "Params_json", "{\"terminalNo\":\"" + shop.Device + "\"}" }, { "sign", "0123456789ABCDEF0123456789ABCDEF" }
                };
                // Posted directly, without Shop.Post, so nothing recomputes the sign; the site is
                // expected to answer 1005.
                var res = client.PostAsync(Shop.Site + Route + "init", new FormUrlEncodedContent(form)).Result;
                JObject init = JObject.Parse(res.Content.ReadAsStringAsync().Result);
                Assert.Equal("1005", (string)init["Code"]);
                Assert.Equal("签名验证失败", (string)init["Msg"]);
            }
        }
    }
}
