/*
 * Drives the shop's mini-program routes end to end over HTTP: each test logs a shopper in, posts
 * signed requests, and checks both the JSON answer and the rows the site wrote. The constructor
 * seeds one store, till, department, staff, two goods, a pay method and CRM credentials, all
 * derived from shop.Id through Keys, and Dispose deletes them again. xUnit builds a fresh instance
 * per test, so every test gets its own seeded store. Login records each shopper as DDLY:HYID in
 * members so that their login rows are removed too. Requests go through Post, with Cart and Order
 * adding the store fields, and One reads single values back for the assertions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The mini-program shop (cyapi/b2c/*) posted as the WeChat mini-program does: signed as a till is, with the
    /// shopper's login token. The shop's store has a 3-digit code and a 6-character till, as the pay's order number
    /// (out_trade_no) carries them; the WeChat API, WeChat Pay and CRM stand-ins answer its outside calls.
    /// </summary>
    public class ShopMiniProgramTests : IDisposable
    {
        /// <summary>The shop's WeChat pay method (BFCONFIG 860) and Alipay one (861); the site keeps them in its caches.</summary>
        private const int PayCode = 60813, AliPayCode = 60812;
        /// <summary>
        /// Ends in a slash so the constructor's CONCAT and PostText can append paths such as
        /// pay/unifiedorder directly. The same base is written into the pay parameters, so the
        /// site's pay calls and this test's pay/shopperpay call reach the same local endpoint.
        /// </summary>
        private const string PayUrl = "http://127.0.0.1:8098/";
        /// <summary>
        /// Holds the database handle and the keys for this test instance. Every value in Keys
        /// derives from its Id, and Dispose disposes it last, after every cleanup statement has
        /// used its Db.
        /// </summary>
        private readonly Shop shop = new Shop();
        /// <summary>The shoppers logged in, as DDLY:HYID.</summary>
        private readonly List<string> members = new List<string>();
        /// <summary>
        /// Takes the HYID half of the i-th login, e.g. "13:5001" gives "5001". A repeat login of
        /// the same shopper adds a second entry, so indexes count logins, not distinct shoppers.
        /// </summary>
        private string Member(int i) => members[i].Split(':')[1];
        /// <summary>
        /// Maps a non-negative Id to a 3-digit store code: Id 1234 gives 1234 % 900 = 334, plus
        /// 100, so store "434".
        /// </summary>
        private string Store => (100 + shop.Id % 900).ToString();
        /// <summary>
        /// The 6-character till, e.g. "SMG434" for store "434". Store and till both reappear inside
        /// the pay order number that the pay test checks.
        /// </summary>
        private string Till => "SMG" + Store;
        /// <summary>
        /// Barcodes of the two goods seeded in the constructor, unique per Id; G1 sells at 12.50
        /// and G2 at 7.25.
        /// </summary>
        private string Goods1 => "G1" + shop.Id;
        private string Goods2 => "G2" + shop.Id;

        /// <summary>
        /// Inserts rows in an order where later rows reuse codes made earlier. The till and
        /// department name the store, the staff name the department, the online store names the
        /// till and the staff codes, and the stock rows name the goods and the department.
        /// </summary>
        public ShopMiniProgramTests()
        {
            // Gives the shop's own system row order source 13, which the WeChat tests pass as
            // ddly; the Alipay test adds a second row for source 12.
            Sql("UPDATE POS_SYSTEM SET DDLY = '13' WHERE ID = :ID");
            // App id and secret for source 13; Phone queries the session endpoint with this same
            // app id.
            Sql("INSERT INTO B2C_WX (DDLY, APPID, APPSECRET) VALUES (13, 'wxsmgtest', 'wxsmgsecret')");
            Sql("INSERT INTO FDDEF (FDBH, FDMC) VALUES (:STORE, '小程序门店')");
            Sql("INSERT INTO VELLAVAN (SKTNO, FDBH, GROUPID) VALUES (:TILL, :STORE, :ID)");
            // The department id is Id + 1 and its code is D{Id}, which queryshopinfo takes as
            // deptCode.
            Sql("INSERT INTO BM (DEPTID, BMDM, DEPT_NAME, FDBH, STATUS) VALUES (:ID + 1, CONCAT('D', :ID), '食品部', :STORE, 1)");
            // A cashier (work type 1) and a salesperson (work type 2), coded SKY and YYY plus the
            // store, the same codes the online store row names.
            Sql("INSERT INTO RYXX (PERSON_ID, RYDM, PERSON_NAME, DEPTID, WORK_TYPE, STATUS) VALUES " +
                "(:ID + 1, CONCAT('SKY', :STORE), '线上收款员', :ID + 1, 1, 1), (:ID + 2, CONCAT('YYY', :STORE), '线上营业员', :ID + 1, 2, 1)");
            // The online store sits at 121.4737, 31.2304; nearstore and storelist measure their
            // distances from these coordinates.
            Sql("INSERT INTO B2C_MDDY (MDID, MDDM, MDMC, XSBJ, SKTNO, SKY, YYY, CRM_TYPE, LNG, LAT, ADDRESS, CITY, QYDM, PHONE) VALUES " +
                "(:STORE, CONCAT('M', :STORE), '线上门店', 1, :TILL, CONCAT('SKY', :STORE), CONCAT('YYY', :STORE), 1, 121.4737, 31.2304, '南京路1号', '上海', '310000', '021-1')");
            Sql("INSERT INTO SPSB (SBID, NAME) VALUES (:ID, '品牌')");
            // Each good has a retail price and then a member price: 12.50/12.00 and 7.25/7.00. The
            // tests' totals use the retail price.
            Sql("INSERT INTO SPXX (SP_ID, SPCODE, FDBH, BARCODE, NAME, UNIT, LSDJ, HYLSDJ, STATUS, SB) VALUES " +
                "(:ID + 1, CONCAT('S1', :ID), :STORE, CONCAT('G1', :ID), '苹果', '个', 12.50, 12.00, 0, :ID), " +
                "(:ID + 2, CONCAT('S2', :ID), :STORE, CONCAT('G2', :ID), '香蕉', '个', 7.25, 7.00, 0, :ID)");
            // Stock of 100 for each good at the store's department.
            Sql("INSERT INTO GTSP (DEPTID, SP_ID, SHOPID, GZKCSL) VALUES (:ID + 1, :ID + 1, :STORE, 100), (:ID + 1, :ID + 2, :STORE, 100)");
            Sql("INSERT INTO SKFS (CODE, NAME, TYPE, ZLCLFS, XSSX) VALUES (:PAYCODE, '微信小程序支付', 1, 0, 1)");
            // Enables PayCode for this store, with all three of its flags set to 1.
            Sql("INSERT INTO SKFS_SMG (FDBH, CODE, PS_BJ, ZT_BJ, DD_BJ) VALUES (:STORE, :PAYCODE, 1, 1, 1)");
            // Config 860 names PayCode as the store's WeChat pay method, and createconfirm returns
            // this code as paycode.
            Sql("INSERT INTO BFCONFIG (JLBH, FDBH, LX, CUR_VAL) VALUES (860, :STORE, '微信小程序付款方式', :PAYCODE), (1500001120, :STORE, '手机号查会员', '1')");
            // WeChat Pay's addresses: the pay parameters' rows name the stand-in.
            Sql("INSERT INTO B2C_FKFSITEM (ID, FDBH, NAME, VALUE, APPBJ) VALUES (:PAYCODE, 0, 'FrontPayUri', CONCAT(:PAYURL, 'pay/unifiedorder'), 0), " +
                "(:PAYCODE, 0, 'SchUri', CONCAT(:PAYURL, 'pay/orderquery'), 0)");
            // The till's CRM login uses the same user and password as the CRMSTUB_USER row
            // inserted next, at CRMURL.
            Sql("INSERT INTO SKTCRMCFG (ID, SKTNO, MDDM, CRMUSER, CRMPASSWD, SHDM, MDID, URL) VALUES (:ID, :TILL, CONCAT('M', :STORE), CONCAT('SMG', :STORE), 'pw', 'S1', :STORE, :CRMURL)");
            Sql("INSERT INTO CRMSTUB_USER (USER_ID, PASSWD) VALUES (CONCAT('SMG', :STORE), 'pw')");
        }

        /// <summary>
        /// Deletes from the child order tables first, while the subquery on POS_ORDER can still
        /// find this store's orders. Deleting POS_ORDER earlier would leave those rows unmatched
        /// and behind.
        /// </summary>
        public void Dispose()
        {
            const string orders = "(SELECT ORDERNO FROM POS_ORDER WHERE FDBH = :STORE)";
            foreach (string table in new[] { "ORDER_ITEM", "ORDER_PAY", "ORDER_PERSON", "ORDER_ITEM_PAY", "ORDER_PAYMENT_DETAIL", "ORDER_DELIVERY", "SMG_FKFS" })
            {
                Sql("DELETE FROM " + table + " WHERE ORDERNO IN " + orders);
            }
            // Deletes the remaining rows by the same keys the constructor and the tests used. This
            // includes rows only some tests insert: notices, images, delivery rows, the Alipay
            // system row, and the CRM member and coupon. A DELETE that matches no rows changes
            // nothing.
            foreach (string sql in new[] {
                "DELETE FROM POS_ORDER WHERE FDBH = :STORE", "DELETE FROM BHZT WHERE FDBH = :STORE", "DELETE FROM ORDER_CART WHERE FDBH = :STORE",
                "DELETE FROM B2C_WX WHERE APPID IN ('wxsmgtest', 'alismgtest')", "DELETE FROM FDDEF WHERE FDBH = :STORE", "DELETE FROM VELLAVAN WHERE SKTNO = :TILL",
                "DELETE FROM BM WHERE DEPTID = :ID + 1", "DELETE FROM RYXX WHERE PERSON_ID IN (:ID + 1, :ID + 2)", "DELETE FROM B2C_MDDY WHERE MDID = :STORE",
                "DELETE FROM SPSB WHERE SBID = :ID", "DELETE FROM SPXX WHERE SP_ID IN (:ID + 1, :ID + 2)", "DELETE FROM GTSP WHERE DEPTID = :ID + 1",
                "DELETE FROM SKFS WHERE CODE = :PAYCODE", "DELETE FROM SKFS_SMG WHERE FDBH = :STORE", "DELETE FROM BFCONFIG WHERE FDBH = :STORE",
                "DELETE FROM B2C_FKFSITEM WHERE ID IN (:PAYCODE, :ALIPAYCODE)", "DELETE FROM XCXXSNR WHERE FDBH = :STORE", "DELETE FROM SHOPIMAGE WHERE DEPTID = :ID + 1",
                "DELETE FROM PSFSDEF WHERE FDBH = :STORE", "DELETE FROM B2C_DELIVERY WHERE DELIVERYGUID = CONCAT('DG', :ID)", "DELETE FROM POS_SYSTEM WHERE ID = :ID + 1",
                "DELETE FROM SKTCRMCFG WHERE ID = :ID", "DELETE FROM CRMSTUB_USER WHERE USER_ID = CONCAT('SMG', :STORE)", "DELETE FROM CRMSTUB_SESSION WHERE POS_ID = :TILL",
                "DELETE FROM CRMSTUB_TRANS WHERE STORE_CODE = CONCAT('M', :STORE)", "DELETE FROM CRMSTUB_COUPON WHERE MEMBER_ID = :ID",
                "DELETE FROM CRMSTUB_MEMBER WHERE MEMBER_ID = :ID OR PHONE LIKE CONCAT('P', :ID, '%')" })
            {
                Sql(sql);
            }
            // Login rows are keyed by the shopper's HYID, which only Login learns, so they are
            // removed once per recorded entry. A duplicated entry runs the same deletes twice.
            foreach (string member in members)
            {
                shop.Db.ExecuteNonQuery("DELETE FROM B2C_HYXXWX WHERE DDLY = :DDLY AND HYID = :HYID", new { DDLY = member.Split(':')[0], HYID = member.Split(':')[1] });
                shop.Db.ExecuteNonQuery("DELETE FROM B2C_HYXXTOKEN WHERE DDLY = :DDLY AND USERID = :HYID", new { DDLY = member.Split(':')[0], HYID = member.Split(':')[1] });
            }
            shop.Dispose();
        }

        /// <summary>
        /// Named parameters for every seeding and cleanup statement, of which each statement uses
        /// the ones it names. CRMURL is host and port without a scheme.
        /// </summary>
        private object Keys => new { ID = shop.Id, STORE = Store, TILL = Till, PAYCODE = PayCode, ALIPAYCODE = AliPayCode, PAYURL = PayUrl, CRMURL = "127.0.0.1:8092" };

        private void Sql(string sql) => shop.Db.ExecuteNonQuery(sql, Keys);

        private string One(string sql, object param = null)
        {
            // Falls back to Keys only when no parameters are passed. A caller that passes its own
            // object gets just those names, which is why one cart check passes STORE again.
            DataTable table = shop.Db.ExecuteTable(sql, param ?? Keys);
            // Returns null when there are no rows, else the first cell formatted with the
            // invariant culture, so decimals compare as "12.50" on any machine.
            return table.Rows.Count == 0 ? null : Convert.ToString(table.Rows[0][0], System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Success is Code "0"; on failure, the whole answer becomes the assertion message.
        /// </summary>
        private static void Ok(JObject answer) => Assert.True((string)answer["Code"] == "0", answer.ToString());

        /// <summary>
        /// Needs both a non-zero Code and the exact Msg text.
        /// </summary>
        private static void Refused(JObject answer, string msg) => Assert.True((string)answer["Code"] != "0" && (string)answer["Msg"] == msg, answer.ToString());

        /// <summary>Posts as the mini-program does: signed as a till, with the shopper's token.</summary>
        private JObject Post(string route, object param, string token = null, string sysKey = null)
        {
            // Prefixes the route with cyapi/b2c/. The system key can be swapped, as the Alipay
            // test does, but the secret is always shop.Secret.
            return Shop.Post("cyapi/b2c/" + route, param, sysKey ?? shop.SysKey, shop.Secret, token);
        }

        private static string PostText(string url, string body)
        {
            using (var client = new HttpClient())
            {
                // Blocks on Result and returns the body whatever the status code.
                return client.PostAsync(url, new StringContent(body, Encoding.UTF8, "text/xml")).Result.Content.ReadAsStringAsync().Result;
            }
        }

        /// <summary>Logs a shopper in with a login code; the answer carries the token as openId.</summary>
        private string Login(string code, string ddly = "13", string sysKey = null)
        {
            // Sends no token, since this route is the one that issues it.
            JObject answer = Post("member/wxxcxtoken", new { ddly, code }, null, sysKey);
            Ok(answer);
            // Every successful login in these tests, first or repeat, answers resultNumber 3.
            Assert.Equal(3, (int)answer["Data"]["resultNumber"]);
            string token = (string)answer["Data"]["openId"];
            // Looks the token up in B2C_HYXXTOKEN to learn the shopper's HYID, then records
            // DDLY:HYID for Member and Dispose.
            members.Add(ddly + ":" + One("SELECT USERID FROM B2C_HYXXTOKEN WHERE TOKEN = :TOKEN", new { TOKEN = token }));
            return token;
        }

        /// <summary>
        /// Cart and Order both go through InStore, so each call is made for source 13 at this store
        /// unless the caller overrides it.
        /// </summary>
        private JObject Cart(string token, string route, object param) => Post("shopcart/" + route, InStore(param), token);

        private JObject Order(string token, string route, object param) => Post("order/" + route, InStore(param), token);

        private JObject InStore(object param)
        {
            JObject json = JObject.FromObject(new { ddly = "13", storeId = Store });
            // Merge lets the caller's keys replace these defaults; the cart test sends storeId "0"
            // to override Store.
            json.Merge(JObject.FromObject(param));
            return json;
        }

        [Fact]
        public void LoginIssuesATokenForANewShopperThatTheShopRoutesAccept()
        {
            // A code unique per Id makes this shopper new to the site.
            string token = Login("C" + shop.Id);
            string member = Member(0);
            Assert.Equal("13", One("SELECT DDLY FROM B2C_HYXXWX WHERE HYID = :HYID", new { HYID = member }));
            Assert.Equal(token, One("SELECT TOKEN FROM B2C_HYXXTOKEN WHERE DDLY = 13 AND USERID = :HYID", new { HYID = member }));

            // The same code is the same shopper: one member, whose token is made anew.
            string again = Login("C" + shop.Id);
            // The second login maps to the same HYID, and the token table still holds a single row
            // for it: the token just issued.
            Assert.Equal(member, Member(1));
            Assert.Equal("1", One("SELECT COUNT(*) FROM B2C_HYXXTOKEN WHERE DDLY = 13 AND USERID = :HYID", new { HYID = member }));

            JObject count = Cart(again, "getgoodsnum", new { dhfs = "32" });
            Ok(count);
            // A new shopper's cart is empty, so its goods count is 0.
            Assert.Equal(0, (int)count["Data"]);
            // Prefixing the token with X makes it unknown, and the cart route refuses it.
            Refused(Cart("X" + again, "getgoodsnum", new { dhfs = "32" }), "会员登录信息无效");
            // An empty login code is refused.
            Refused(Post("member/wxxcxtoken", new { ddly = "13", code = "" }), "凭证信息无效！");
        }

        [Fact]
        public void AlipayLoginSignsWithTheKeyItsPayConfigNamesAndBindsTheShopper()
        {
            // A key file path unique per Id in the temp folder; the pay item row points at it.
            string keyFile = Path.Combine(Path.GetTempPath(), "smg" + shop.Id + ".pem");
            var keys = new Org.BouncyCastle.Crypto.Generators.RsaKeyPairGenerator();
            // Generates a 1024-bit RSA key pair with BouncyCastle for this run only.
            keys.Init(new Org.BouncyCastle.Crypto.KeyGenerationParameters(new Org.BouncyCastle.Security.SecureRandom(), 1024));
            try
            {
                // Adds a second system with syskey A{Id}, secret S{Id} and order source 12. Post
                // is given this syskey but still signs with shop.Secret.
                Sql("INSERT INTO POS_SYSTEM (ID, NAME, SYSKEY, SECRETKEY, DDLY) VALUES (:ID + 1, '支付宝小程序', CONCAT('A', :ID), CONCAT('S', :ID), '12')");
                Sql("INSERT INTO B2C_WX (DDLY, APPID, APPSECRET) VALUES (12, 'alismgtest', '')");
                Sql("INSERT INTO BFCONFIG (JLBH, FDBH, LX, CUR_VAL) VALUES (861, :STORE, '支付宝小程序付款方式', :ALIPAYCODE)");
                // The Alipay pay item ALIPAY_PRIVATE_KEY holds the file path, with APPBJ 1.
                shop.Db.ExecuteNonQuery("INSERT INTO B2C_FKFSITEM (ID, FDBH, NAME, VALUE, APPBJ) VALUES (:ID, 0, 'ALIPAY_PRIVATE_KEY', :KEYFILE, 1)",
                    new { ID = AliPayCode, KEYFILE = keyFile });
                // No file exists at that path yet, and the login is refused. Once the file is
                // written below, the same kind of login succeeds.
                Refused(Post("member/wxxcxtoken", new { ddly = "12", code = "Z" + shop.Id }, null, "A" + shop.Id), "支付宝小程序登录凭证校验失败");

                // Writes the private key as base64 of its PKCS#8 PrivateKeyInfo DER encoding, with
                // no PEM header lines.
                File.WriteAllText(keyFile, Convert.ToBase64String(Org.BouncyCastle.Pkcs.PrivateKeyInfoFactory.CreatePrivateKeyInfo(keys.GenerateKeyPair().Private).GetEncoded()));
                string token = Login("Z" + shop.Id, "12", "A" + shop.Id);
                // The shopper's stored OPENID is 2088 followed by 12 digits.
                Assert.Matches("^2088[0-9]{12}$", One("SELECT OPENID FROM B2C_HYXXWX WHERE DDLY = 12 AND HYID = :HYID", new { HYID = Member(0) }));

                // Alipay's trade is created at the gateway the code names itself, out of reach here.
                JObject order = Post("order/createorder", new { ddly = "12", storeId = Store, barcode = Goods1 }, token, "A" + shop.Id);
                Ok(order);
                JObject pay = Post("payment/zfbparaminfo", new { ddly = "12", storeId = Store, orderNum = (string)order["Data"]["orderNum"], paycode = AliPayCode.ToString(),
                    paytype = "2", amount = "12.50" }, token, "A" + shop.Id);
                Refused(pay, "支付宝小程序支付初始化失败");
            }
            finally
            {
                // Runs whether or not the test failed. File.Delete does not throw when the file is
                // absent, which covers a failure before the key was written.
                File.Delete(keyFile);
            }
        }

        [Fact]
        public void MemberBindsByThePhoneTheMiniProgramDecryptsAndListsItsCardAndCoupons()
        {
            // A CRM member with id Id, card V{Id}, phone P{Id} and 80 points, plus one coupon
            // worth 20. The Phone payload below decrypts to this phone.
            Sql("INSERT INTO CRMSTUB_MEMBER (MEMBER_ID, CODE, NAME, PHONE, TYPE_CODE, TYPE_NAME, CENT, DATE_VALID) VALUES (:ID, CONCAT('V', :ID), '会员甲', CONCAT('P', :ID), 1, '金卡', 80, '2099-12-31')");
            Sql("INSERT INTO CRMSTUB_COUPON (MEMBER_ID, VOUCHER_ID, NAME, BALANCE, DATE_VALID) VALUES (:ID, 1, '代金券', 20, '2099-12-31')");
            string code = "B" + shop.Id;
            string token = Login(code);
            JObject plain = Post("member/querymember", new { ddly = "13", storeId = Store }, token);
            Ok(plain);
            // Without encrypted phone data, nothing is bound and resultNumber is 0.
            Assert.Equal(0, (int)plain["Data"]["resultNumber"]);

            // The bind request: the site gets P{Id} from the encrypted data, finds the CRM member
            // with that phone and returns its card.
            JObject bound = Post("member/querymember", Phone(code, "P" + shop.Id), token);
            Ok(bound);
            Assert.Equal("V" + shop.Id, (string)bound["Data"]["Memberlist"][0]["cardNo"]);
            // The shopper's WeChat row now holds the CRM id, the card and the phone, e.g.
            // "1234|V1234|P1234".
            Assert.Equal(shop.Id.ToString() + "|V" + shop.Id + "|P" + shop.Id,
                One("SELECT CONCAT(VIPID, '|', HYKNO, '|', PHONE) FROM B2C_HYXXWX WHERE HYID = :HYID", new { HYID = Member(0) }));
            // Later plain queries return the bound card without any phone data.
            Assert.Equal("V" + shop.Id, (string)Post("member/querymember", new { ddly = "13", storeId = Store }, token)["Data"]["Memberlist"][0]["cardNo"]);

            JObject coupons = Post("member/querymembercoupon", new { ddly = "13", storeId = Store }, token);
            Ok(coupons);
            // validCent is the member's CENT of 80.
            Assert.Equal("80", (string)coupons["Data"]["validCent"]);
            Assert.Equal("代金券", (string)coupons["Data"]["couponList"].Single()["couponTypeName"]);
            // An empty storeId is refused.
            Refused(Post("member/querymembercoupon", new { ddly = "13", storeId = "" }, token), "分店号无效");
        }

        [Fact]
        public void AForcedUpdateTakesTheCardOfAMemberWhoseCardTypeAndVipIdAreStillEmpty()
        {
            string token = Login("F" + shop.Id);
            // bindFlag 2 forces the card in vipInfo onto the shopper named by smgVipId, with
            // cardTypeId and vipId left empty. No CRM member is seeded in this test.
            JObject updated = Post("member/querymember", new { ddly = "13", storeId = Store, bindFlag = "2",
                vipInfo = new { smgVipId = Member(0), cardNo = "V" + shop.Id, cardTypeId = "", vipId = "" } }, token);
            Ok(updated);
            Assert.Equal(1, (int)updated["Data"]["resultNumber"]);
            Assert.Equal("V" + shop.Id, One("SELECT HYKNO FROM B2C_HYXXWX WHERE HYID = :HYID", new { HYID = Member(0) }));
        }

        [Fact]
        public void AShopperWithoutACrmMemberGetsACardOpenedForTheDecryptedPhone()
        {
            string code = "N" + shop.Id;
            string token = Login(code);
            // No CRM member has phone P{Id}N, so binding opens one. The test then reads its card
            // back from CRMSTUB_MEMBER and expects both the answer and the WeChat row to carry it.
            JObject bound = Post("member/querymember", Phone(code, "P" + shop.Id + "N"), token);
            Ok(bound);
            string card = One("SELECT CODE FROM CRMSTUB_MEMBER WHERE PHONE = CONCAT('P', :ID, 'N')");
            Assert.Equal(card, (string)bound["Data"]["Memberlist"][0]["cardNo"]);
            Assert.Equal(card, One("SELECT HYKNO FROM B2C_HYXXWX WHERE HYID = :HYID", new { HYID = Member(0) }));
        }

        /// <summary>
        /// querymember's bind request: the phone as WeChat encrypts it for the mini-program, with the session key of
        /// the login code (AES-128-CBC).
        /// </summary>
        private object Phone(string code, string phone)
        {
            string session;
            using (var client = new HttpClient())
            {
                // Asks the local jscode2session endpoint on port 8095 for the session of this app
                // id and code. Both callers pass the code they logged in with.
                session = client.GetStringAsync("http://127.0.0.1:8095/sns/jscode2session?appid=wxsmgtest&js_code=" + code).Result;
            }
            // Aes.Create defaults to CBC mode with PKCS7 padding and makes a random IV, which is
            // sent along as iv.
            using (Aes aes = Aes.Create())
            {
                // The session's base64 session_key becomes the AES key.
                aes.Key = Convert.FromBase64String((string)JObject.Parse(session)["session_key"]);
                // The plaintext is a JSON object whose phoneNumber field carries the phone.
                byte[] plain = Encoding.UTF8.GetBytes(new JObject { ["phoneNumber"] = phone }.ToString());
                byte[] secret = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                // ddly, storeId and the login code travel with encryptedData and iv, the shape
                // querymember takes for binding.
                return new { ddly = "13", storeId = Store, code, encryptedData = Convert.ToBase64String(secret), iv = Convert.ToBase64String(aes.IV) };
            }
        }

        [Fact]
        public void NearStoresStoreListNoticesAndShopInfo()
        {
            // The notice text joins two items with '|', and infolist returns them as two entries.
            Sql("INSERT INTO XCXXSNR (FDBH, NR, URL) VALUES (:STORE, '满百包邮|周末特价', 'http://img/notice')");
            // DESCRIBE is a reserved word in MySQL, whose backtick quoting and GROUP_CONCAT these
            // statements use.
            Sql("INSERT INTO SHOPIMAGE (DEPTID, LOGO, BACKGROUND, `DESCRIBE`) VALUES (:ID + 1, 'logo.png', 'bg.png', '新鲜水果')");
            // These product routes are posted without a token. The position given is the store's
            // own, so the nearest store is this one, at distance "0".
            JObject near = Post("product/nearstore", new { localtype = "1", longitude = "121.4737", latitude = "31.2304" });
            Ok(near);
            Assert.Equal(Store, (string)near["Data"]["id"]);
            Assert.Equal("0", (string)near["Data"]["distance"]);
            // Moves 0.01 degrees of latitude north. On a 6,378,137 m radius that arc is about
            // 1113.2 m, and the answer gives "1113".
            JObject list = Post("product/storelist", new { localtype = "1", longitude = "121.4737", latitude = "31.2404" });
            Ok(list);
            // Other stores can appear in the list, so only this store's entry is picked.
            Assert.Equal("1113", (string)list["Data"].Single(s => (string)s["id"] == Store)["distance"]);
            JObject notices = Post("product/infolist", new { ddly = "13", storeId = Store });
            Ok(notices);
            Assert.Equal(new[] { "满百包邮", "周末特价" }, notices["Data"]["infoList"].Select(i => (string)i["info"]));
            // deptCode D{Id} is the department seeded in the constructor, and its SHOPIMAGE row
            // supplies the logo and description.
            JObject info = Post("product/queryshopinfo", new { ddly = "13", storeId = Store, deptCode = "D" + shop.Id });
            Ok(info);
            Assert.Equal("食品部|logo.png|新鲜水果", (string)info["Data"]["deptName"] + "|" + info["Data"]["logoUrl"] + "|" + info["Data"]["desc"]);

            // An empty longitude, an empty storeId and an empty deptCode are each refused with
            // their own message.
            Refused(Post("product/nearstore", new { localtype = "1", longitude = "", latitude = "31.2304" }), "无效的经纬度");
            Refused(Post("product/infolist", new { ddly = "13", storeId = "" }), "请选择当前门店");
            Refused(Post("product/queryshopinfo", new { ddly = "13", storeId = Store, deptCode = "" }), "部门信息输入有误");
        }

        [Fact]
        public void CartTakesTwoGoodsListsThemAndSelectsThem()
        {
            string token = Login("K" + shop.Id);
            // addgoods adds 2 × 12.50 = 25.00. The goods guid in its answer is the GOODGUID of the
            // only cart row.
            JObject first = Cart(token, "addgoods", new { barcode = Goods1, count = "2", price = "12.50" });
            Ok(first);
            Assert.Equal("25.00", (string)first["Data"]["totalAmount"]);
            Assert.Equal(One("SELECT GOODGUID FROM ORDER_CART WHERE FDBH = :STORE"), (string)first.SelectToken("Data.goods.goodsGuid"));
            // addgoods_v2 adds 1 × 7.25.
            Ok(Cart(token, "addgoods_v2", new { barcode = Goods2, count = "1", price = "7.25" }));
            // Cart rows in SP_ID order, each giving its quantity and amount.
            Assert.Equal("2|25.00|1|7.25", One("SELECT GROUP_CONCAT(CONCAT(XSSL, '|', XSJE) ORDER BY SP_ID SEPARATOR '|') FROM ORDER_CART WHERE FDBH = :STORE"));

            JObject list = Cart(token, "goodslist_v2", new { });
            Ok(list);
            // Totals over both goods: 2 + 1 = 3 items, and 25.00 + 7.25 = 32.25.
            Assert.Equal("3|32.25", (string)list["Data"]["totalCount"] + "|" + list["Data"]["totalAmount"]);
            // Gathers the guids across every sub-ticket's goods list.
            string[] guids = list["Data"]["subTickets"].SelectMany(t => t["goodsList"]).Select(g => (string)g["goodsGuid"]).ToArray();
            Assert.Equal(2, guids.Length);

            // Deselects only the first guid.
            Ok(Cart(token, "updateselectstatus", new { selectStatus = 0, goodsGuidList = guids.Take(1) }));
            // Sorts by GOODGUID <> :GUID, so the deselected row (false, 0) comes first and gives
            // "0|1". STORE is passed here because One does not use Keys once parameters are given.
            Assert.Equal("0|1", One("SELECT GROUP_CONCAT(SELBJ ORDER BY GOODGUID <> :GUID SEPARATOR '|') FROM ORDER_CART WHERE FDBH = :STORE", new { STORE = Store, GUID = guids[0] }));
            // Reselecting both guids sets each SELBJ to 1.
            Ok(Cart(token, "updateselectstatus", new { selectStatus = 1, goodsGuidList = guids }));
            Assert.Equal("1|1", One("SELECT GROUP_CONCAT(SELBJ ORDER BY SP_ID SEPARATOR '|') FROM ORDER_CART WHERE FDBH = :STORE"));
            // getgoodsnum sums quantities (2 + 1 = 3) rather than counting the 2 rows.
            Assert.Equal(3, (int)Cart(token, "getgoodsnum", new { dhfs = "32" })["Data"]);

            // An empty barcode is refused.
            Refused(Cart(token, "addgoods_v2", new { barcode = "", count = "1" }), "传入条件无效");
            // storeId "0" replaces the store that InStore sets, and is refused as missing.
            Refused(Cart(token, "goodslist_v2", new { storeId = "0" }), "参数缺失:分店号");
        }

        [Fact]
        public void OrderIsPreparedConfirmedDeliveredListedReadAndCancelled()
        {
            string token = Login("O" + shop.Id);
            Ok(Cart(token, "addgoods_v2", new { barcode = Goods1, count = "2" }));
            Ok(Cart(token, "addgoods_v2", new { barcode = Goods2, count = "1" }));
            // createprepare with dhfs 32 turns the two cart goods into a temporary order, whose
            // number createconfirm takes back as tempOrderNum.
            JObject prepared = Order(token, "createprepare", new { dhfs = "32" });
            Ok(prepared);
            string orderNo = (string)prepared["Data"]["orderNum"];
            JObject temp = Order(token, "gettemporderinfo", new { orderNum = orderNo });
            Ok(temp);
            // 3 items for 32.25, as in the cart test.
            Assert.Equal("3|32.25", (string)temp["Data"]["totalCount"] + "|" + temp["Data"]["saleAmount"]);

            JObject confirmed = Order(token, "createconfirm", new { tempOrderNum = orderNo, deliveryType = 0, remark = "送到门口" });
            Ok(confirmed);
            // Confirming returns the amount and the pay code from config 860. It stores status 5,
            // delivery type 0 and the remark as BZ, and empties this store's cart.
            Assert.Equal("32.25|" + PayCode, (string)confirmed["Data"]["amount"] + "|" + confirmed["Data"]["paycode"]);
            Assert.Equal("5|0|送到门口|32.25", One("SELECT CONCAT(STATUS, '|', DELIVERYTYPE, '|', BZ, '|', XSJE) FROM POS_ORDER WHERE ORDERNO = '" + orderNo + "'"));
            Assert.Equal("0", One("SELECT COUNT(*) FROM ORDER_CART WHERE FDBH = :STORE"));

            // Address DG{Id} in the shopper's book and a type-0 delivery name for the store, both
            // inserted only after the order exists.
            Sql("INSERT INTO B2C_DELIVERY (DELIVERYGUID, USERNAME, USERPHONE, RECVUSERNAME, RECVPHONE, RECVADDRESS, DISTRICTCODE, DISTRICTNAME) VALUES " +
                "(CONCAT('DG', :ID), '张三', '13900000001', '李四', '13900000002', '南京路2号', '310101', '黄浦区')");
            Sql("INSERT INTO PSFSDEF (FDBH, SHLX, NAME) VALUES (:STORE, 0, '快递配送')");
            Ok(Order(token, "updatedelivery", new { orderNum = orderNo, deliveryInfo = new { deliveryGUID = "DG" + shop.Id, deliveryType = 0, remark = "工作日送" } }));
            // updatedelivery stores the shopper's HYID, the receiver and the address from DG{Id},
            // and the remark sent here.
            Assert.Equal(Member(0) + "|李四|南京路2号|工作日送", One("SELECT CONCAT(USERID, '|', RECVUSERNAME, '|', RECVADDRESS, '|', REMARK) FROM ORDER_DELIVERY WHERE ORDERNO = '" + orderNo + "'"));
            // an address no longer in the shopper's book is refused and the order keeps the one it has
            Refused(Order(token, "updatedelivery", new { orderNum = orderNo, deliveryInfo = new { deliveryGUID = "DX" + shop.Id, deliveryType = 0 } }), "接口:订单配送信息保存操作,操作:,错误：订单配送信息保存失败！");
            Assert.Equal("李四", One("SELECT RECVUSERNAME FROM ORDER_DELIVERY WHERE ORDERNO = '" + orderNo + "'"));

            // ordertype 1, first page of 10: this order is the only one listed for the shopper.
            JObject list = Order(token, "orderlist", new { pageNo = "1", pageSize = "10", ordertype = "1" });
            Ok(list);
            Assert.Equal(orderNo, (string)list["Data"]["data"].Single()["orderNum"]);
            JObject detail = Order(token, "orderdetail", new { orderNum = orderNo });
            Ok(detail);
            // deliveryTypeName comes from the PSFSDEF row for type 0.
            Assert.Equal("快递配送|南京路2号", (string)detail["Data"]["deliveryInfo"]["deliveryTypeName"] + "|" + detail["Data"]["deliveryInfo"]["recvAddress"]);
            Assert.Equal(2, detail["Data"]["goodsList"].Count());

            Ok(Order(token, "cancel", new { orderNum = orderNo }));
            // Cancelling the unpaid order sets its status to 4.
            Assert.Equal("4", One("SELECT STATUS FROM POS_ORDER WHERE ORDERNO = '" + orderNo + "'"));

            // Empty order numbers and an empty delivery guid are refused, with a different message
            // for each route.
            Refused(Order(token, "createconfirm", new { tempOrderNum = "", deliveryType = 0 }), "订单号无效");
            Refused(Order(token, "updatedelivery", new { orderNum = orderNo, deliveryInfo = new { deliveryGUID = "" } }), "接口: 更新订单配送信息,操作:,错误：数据缺失");
            Refused(Order(token, "cancel", new { orderNum = "" }), "订单号无效");
        }

        [Fact]
        public void PayParametersPayStateAndThePaymentNoticeMarkTheOrderPaid()
        {
            string token = Login("W" + shop.Id);
            // createorder buys one Goods1 without a cart.
            JObject order = Order(token, "createorder", new { barcode = Goods1, count = "1" });
            Ok(order);
            string orderNo = (string)order["Data"]["orderNum"];
            // The order has status 5, delivery type -2 and total 12.50.
            Assert.Equal("5|-2|12.50", One("SELECT CONCAT(STATUS, '|', DELIVERYTYPE, '|', XSJE) FROM POS_ORDER WHERE ORDERNO = '" + orderNo + "'"));
            // This pay request is sent twice; the second time, after payment, it must be refused.
            var payment = new { ddly = "13", storeId = Store, orderNum = orderNo, paycode = PayCode.ToString(), paytype = "1", amount = "12.50", clientip = "127.0.0.1",
                terminalType = "8", code = "W" + shop.Id };

            JObject param = Post("payment/wxparaminfo", payment, token);
            Ok(param);
            // wxparaminfo records the payment in SMG_FKFS. Its REQ_STR is the prepay id, which the
            // pay string carries as prepay_id=.
            string prepayId = One("SELECT REQ_STR FROM SMG_FKFS WHERE ORDERNO = '" + orderNo + "'");
            Assert.Contains("prepay_id=" + prepayId, (string)param["Data"]["payParanStr"]);
            string outTradeNo = One("SELECT OUTTRADENO FROM SMG_FKFS WHERE ORDERNO = '" + orderNo + "'");
            // The out trade number ends with store, till and the order's JLBH, e.g. "434" +
            // "SMG434" + "17" gives "434SMG43417".
            Assert.EndsWith(Store + Till + One("SELECT JLBH FROM POS_ORDER WHERE ORDERNO = '" + orderNo + "'"), outTradeNo);
            Assert.Equal("12.50", One("SELECT JE FROM SMG_FKFS WHERE ORDERNO = '" + orderNo + "'"));
            JObject unpaid = Post("payment/checkpaystate", new { ddly = "13", storeId = Store, orderNum = orderNo }, token);
            Ok(unpaid);
            // The pay state is 2 before payment and 0 once the notice is handled.
            Assert.Equal(2, (int)unpaid["Data"]["state"]);

            // The shopper pays; WeChat Pay's notice reaches wechat/61, which answers nothing and marks the order paid.
            string notice = PostText(PayUrl + "pay/shopperpay", "<xml><out_trade_no>" + outTradeNo + "</out_trade_no></xml>");
            PostText(Shop.Site + "cyapi/b2c/payment/wechat/61", notice);
            // Once paid: status 1, an ORDER_PAY row of PayCode for 12.50, and the payment detail
            // keeps out_trade_no as WBDDH.
            Assert.Equal("1", One("SELECT STATUS FROM POS_ORDER WHERE ORDERNO = '" + orderNo + "'"));
            Assert.Equal(PayCode + "|12.50", One("SELECT CONCAT(SKFS, '|', SKJE) FROM ORDER_PAY WHERE ORDERNO = '" + orderNo + "'"));
            Assert.Equal(outTradeNo, One("SELECT WBDDH FROM ORDER_PAYMENT_DETAIL WHERE ORDERNO = '" + orderNo + "'"));

            Assert.Equal(0, (int)Post("payment/checkpaystate", new { ddly = "13", storeId = Store, orderNum = orderNo }, token)["Data"]["state"]);
            JObject paid = Post("payment/paymentlist", new { ddly = "13", storeId = Store, orderNum = orderNo }, token);
            Ok(paid);
            // Nothing is left to pay (0.00), and the single payment listed is 12.50.
            Assert.Equal("0.00|12.50", (string)paid["Data"]["amount"] + "|" + paid["Data"]["payedList"].Single()["payAmount"]);
            // A paid order can be neither paid again nor cancelled, and a pay request with an
            // empty paycode is refused.
            Refused(Post("payment/wxparaminfo", payment, token), "该订单已支付，不能继续支付");
            Refused(Order(token, "cancel", new { orderNum = orderNo }), "此订单已完成，不允许撤销！");
            Refused(Post("payment/wxparaminfo", new { ddly = "13", storeId = Store, orderNum = orderNo, paycode = "", paytype = "1", amount = "12.50" }, token), "支付信息丢失");
        }
    }
}
