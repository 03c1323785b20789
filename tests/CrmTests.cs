/*
 * Each test class instance owns a new Shop, and shop.Id seeds every key: member ids, card codes,
 * phone, store code and coded-coupon codes. This keeps one test's rows apart from another's. The
 * constructor seeds the till's CRM config, a CRM login, two members sharing one phone and three
 * point rules. Dispose deletes by the same keys. Requests go through Post with the route prefix,
 * and Ok checks for Code "0". The SQL helpers bind ID, SKTNO and URL from Keys, so every statement
 * can refer to :ID and :SKTNO.
 */
using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The CRM jobs (cyapi/pos/crm) posted as a till does, against the CRM server's stand-in (stubs/CrmServer): the till's
    /// SKTCRMCFG row points at it, its CRMSTUB_* rows are the CRM's state. Each test checks the answer, the CRM's state
    /// and the local rows written.
    /// </summary>
    public class CrmTests : IDisposable
    {
        /// <summary>
        /// Every job name passed to Post is appended to this prefix.
        /// </summary>
        private const string Route = "cyapi/pos/crm/";
        /// <summary>
        /// Expiry date sent in the card lists for PrepareMoneyToBuyVoucher; it equals the
        /// DATE_VALID seeded for coupons.
        /// </summary>
        private const string Valid = "2099-12-31";
        private readonly Shop shop = new Shop();
        /// <summary>
        /// Vip and Vip2 are the two members seeded in the constructor, with MEMBER_ID equal to
        /// shop.Id and shop.Id + 1; Card and Card2 are their codes.
        /// </summary>
        private int Vip => shop.Id;
        private int Vip2 => shop.Id + 1;
        private string Card => "C" + shop.Id;
        private string Card2 => "C" + shop.Id + "B";
        /// <summary>
        /// Both members get this phone, so a lookup by phone returns two cards.
        /// </summary>
        private string Phone => "P" + shop.Id;
        /// <summary>
        /// Store code of the till's SKTCRMCFG row; point rules, CRM transactions and gifts on the
        /// CRM side are keyed on it.
        /// </summary>
        private string Mddm => "M" + shop.Id;
        /// <summary>
        /// Coded-coupon codes take the form K&lt;id&gt;-n, and Dispose removes them all through the
        /// K&lt;id&gt;- prefix.
        /// </summary>
        private string Code(int n) => "K" + shop.Id + "-" + n;
        /// <summary>
        /// Local date as yyyy-MM-dd, used for account dates, the sale time and the daily deposit
        /// check.
        /// </summary>
        private static string Today => DateTime.Now.ToString("yyyy-MM-dd");

        public CrmTests()
        {
            // The till's CRM config: MDDM, CRMUSER and MDID derive from ID, and URL comes from
            // Keys so the service reaches the local CRM server. CRMUSER and the password must
            // match the CRMSTUB_USER row below, or every CRM call fails at login.
            Sql("INSERT INTO SKTCRMCFG (ID, SKTNO, MDDM, CRMUSER, CRMPASSWD, SHDM, MDID, URL) VALUES (:ID, :SKTNO, CONCAT('M', :ID), CONCAT('U', :ID), 'pw', 'S1', :ID, :URL)");
            Sql("INSERT INTO CRMSTUB_USER (USER_ID, PASSWD) VALUES (CONCAT('U', :ID), 'pw')");
            // Member ID holds a gold card with 500 points and a balance of 200. Member ID + 1
            // holds a stored-value card at zero. The later arithmetic starts from these values;
            // for example, 500 points less 150 exchanged leaves 350.
            Sql("INSERT INTO CRMSTUB_MEMBER (MEMBER_ID, CODE, NAME, PHONE, TYPE_CODE, TYPE_NAME, CENT, BALANCE, DATE_VALID) VALUES " +
                "(:ID, CONCAT('C', :ID), '会员甲', CONCAT('P', :ID), 1, '金卡', 500, 200, '2099-12-31'), " +
                "(:ID + 1, CONCAT('C', :ID, 'B'), '会员乙', CONCAT('P', :ID), 2, '储值卡', 0, 0, '2099-12-31')");
            // Three rules for this store. BUYCENT at rate 0.1 prices points, so 100 points cost
            // 10. JFFL at 0.05 with a minimum of 50 pays rebates, so 100 points return 5 and 10
            // points are refused. CENT2COUPON at 0.1 with a minimum of 50 turns 100 points into a
            // 10.00 coupon of voucher ID.
            Sql("INSERT INTO CRMSTUB_CENTRULE (STORE_CODE, KIND, RATE, MIN_CENT, VOUCHER_ID, VOUCHER_NAME, DATE_VALID) VALUES " +
                "(CONCAT('M', :ID), 'BUYCENT', 0.1, 0, NULL, NULL, NULL), (CONCAT('M', :ID), 'JFFL', 0.05, 50, NULL, NULL, NULL), " +
                "(CONCAT('M', :ID), 'CENT2COUPON', 0.1, 50, :ID, '积分券', '2099-12-31')");
        }

        /// <summary>
        /// Deletes in dependency order. OTHERINFO and CRMSTUB_TRANS_ITEM rows are found through
        /// CRMSTUB_TRANS ids, so they must go before CRMSTUB_TRANS; likewise CZKSAVEMONEY_PAYMENT
        /// goes before CZKSAVEMONEY. OTHERINFO rows with LX = 1 are not touched here.
        /// </summary>
        public void Dispose()
        {
            foreach (string sql in new[] {
                "DELETE FROM OTHERINFO WHERE LX = 0 AND ID IN (SELECT ID FROM CRMSTUB_TRANS WHERE STORE_CODE = CONCAT('M', :ID))",
                "DELETE FROM CRMSTUB_TRANS_ITEM WHERE TRANS_ID IN (SELECT ID FROM CRMSTUB_TRANS WHERE STORE_CODE = CONCAT('M', :ID))",
                "DELETE FROM CRMSTUB_TRANS WHERE STORE_CODE = CONCAT('M', :ID)", "DELETE FROM SKTCRMCFG WHERE ID = :ID",
                "DELETE FROM CRMSTUB_USER WHERE USER_ID = CONCAT('U', :ID)", "DELETE FROM CRMSTUB_SESSION WHERE POS_ID = :SKTNO",
                "DELETE FROM CRMSTUB_MEMBER WHERE MEMBER_ID IN (:ID, :ID + 1)", "DELETE FROM CRMSTUB_COUPON WHERE MEMBER_ID IN (:ID, :ID + 1)",
                "DELETE FROM CRMSTUB_CODEDCOUPON WHERE CODE LIKE CONCAT('K', :ID, '-%')", "DELETE FROM CRMSTUB_WAITCOUPON WHERE MEMBER_ID = :ID",
                "DELETE FROM CRMSTUB_GIFT WHERE GIFT_ID IN (:ID, :ID + 1, :ID + 2)", "DELETE FROM CRMSTUB_CENTRULE WHERE STORE_CODE = CONCAT('M', :ID)",
                "DELETE FROM CRMSTUB_M2V WHERE MEMBER_ID = :ID", "DELETE FROM CRMSTUB_MESSAGE WHERE POS_ID = :SKTNO",
                "DELETE FROM EXCHANGEGIFT_CRM WHERE POS_ID = :SKTNO",
                "DELETE FROM CZKSAVEMONEY_PAYMENT WHERE JLBH IN (SELECT JLBH FROM CZKSAVEMONEY WHERE SKTNO = :SKTNO)",
                "DELETE FROM CZKSAVEMONEY WHERE SKTNO = :SKTNO", "DELETE FROM CZKDUMP WHERE SKTNO = :SKTNO",
                "DELETE FROM POS_CRMREDO WHERE SKTNO = :SKTNO", "DELETE FROM CRMJYBZ WHERE SKTNO = :SKTNO" })
            {
                Sql(sql);
            }
            // Shop is disposed only after the deletes, because Sql runs through its Db.
            shop.Dispose();
        }

        /// <summary>
        /// Every statement gets all three parameters. URL is the local CRM server's address that
        /// the constructor writes into SKTCRMCFG.
        /// </summary>
        private object Keys => new { ID = shop.Id, SKTNO = shop.Till, URL = "127.0.0.1:8092" };

        private void Sql(string sql) => shop.Db.ExecuteNonQuery(sql, Keys);

        private DataRow[] Rows(string sql)
        {
            return shop.Db.ExecuteTable(sql, Keys).Rows.Cast<DataRow>().ToArray();
        }

        /// <summary>
        /// Reads the first column of the first row as invariant-culture text, so decimals compare
        /// as "500.00" in any locale. A query that returns no rows throws here rather than yielding
        /// an empty string.
        /// </summary>
        private string One(string sql) => Convert.ToString(Rows(sql)[0][0], System.Globalization.CultureInfo.InvariantCulture);

        private JObject Post(string route, object param) => shop.Post(Route + route, param);

        /// <summary>
        /// The whole answer becomes the failure message, so the service's error text shows in the
        /// test output.
        /// </summary>
        private static void Ok(JObject answer) => Assert.True((string)answer["Code"] == "0", answer.ToString());

        [Fact]
        public void MemberLookupAndList()
        {
            // In these tests condType 2 goes with a card code and condType 3 with a phone number.
            JObject card = Post("GetVipCard", new { sktno = shop.Till, storeCode = shop.Store, condType = 2, condValue = Card });
            Ok(card);
            Assert.Equal(Vip, (int)card["Data"]["cardId"]);
            Assert.Equal("金卡", (string)card["Data"]["cardTypeName"]);
            // CENT 500 comes back formatted with two decimals.
            Assert.Equal("500.00", (string)card["Data"]["validCent"]);

            JObject list = Post("GetVipCardList", new { sktno = shop.Till, storeCode = shop.Store, condType = 3, condValue = Phone });
            Ok(list);
            // The shared phone yields both members, in id order.
            Assert.Equal(new[] { Vip, Vip2 }, list["Data"].Select(c => (int)c["cardId"]));

            JObject grant = Post("GetVipCardToGrantVoucher", new { sktno = shop.Till, storeCode = shop.Store, condType = 2, condValue = Card2, serverBillId = 1 });
            Ok(grant);
            Assert.Equal(Vip2, (int)grant["Data"]["cardId"]);

            // An unknown card code gives E3001 carrying the CRM's not-found message.
            JObject none = Post("GetVipCard", new { sktno = shop.Till, storeCode = shop.Store, condType = 2, condValue = "X" + Card });
            Assert.Equal("E3001", (string)none["Code"]);
            Assert.Contains("会员不存在", (string)none["Msg"]);
            // The till logged in once (app 0000) and keeps the CRM's session.
            Assert.Equal(One("SELECT SESSION_ID FROM CRMSTUB_SESSION WHERE POS_ID = :SKTNO"), One("SELECT SESSION_ID FROM SKTCRMCFG WHERE ID = :ID"));
        }

        [Fact]
        public void AnExpiredSessionLogsInAgainAndAWrongCrmPasswordGivesTheCrmsMessage()
        {
            Ok(Post("GetVipCard", new { sktno = shop.Till, storeCode = shop.Store, condType = 2, condValue = Card }));
            // SESSION_ID is saved on the till's config after the first successful call.
            string first = One("SELECT SESSION_ID FROM SKTCRMCFG WHERE ID = :ID");
            // Dropping the CRM's session leaves the stored one stale, so the next call must log in
            // again and save the new session id.
            Sql("DELETE FROM CRMSTUB_SESSION WHERE POS_ID = :SKTNO");

            Ok(Post("GetVipCard", new { sktno = shop.Till, storeCode = shop.Store, condType = 2, condValue = Card }));
            string second = One("SELECT SESSION_ID FROM SKTCRMCFG WHERE ID = :ID");
            Assert.NotEqual(first, second);
            Assert.Equal(second, One("SELECT SESSION_ID FROM CRMSTUB_SESSION WHERE POS_ID = :SKTNO"));

            // With no session and a changed CRM password, the login fails and the CRM's own
            // message comes back under E3001.
            Sql("DELETE FROM CRMSTUB_SESSION WHERE POS_ID = :SKTNO");
            Sql("UPDATE CRMSTUB_USER SET PASSWD = 'other' WHERE USER_ID = CONCAT('U', :ID)");
            JObject refused = Post("GetVipCard", new { sktno = shop.Till, storeCode = shop.Store, condType = 2, condValue = Card });
            Assert.Equal("E3001", (string)refused["Code"]);
            Assert.Contains("用户名或密码错误", (string)refused["Msg"]);
        }

        [Fact]
        public void CouponsCodedCouponsWaitingCouponsAndDiscountCoupons()
        {
            // The third coupon expired in 2000, so the member's list below holds only the balances
            // 20 and 8.
            Sql("INSERT INTO CRMSTUB_COUPON (MEMBER_ID, VOUCHER_ID, NAME, BALANCE, DATE_VALID) VALUES " +
                "(:ID, :ID, '券A', 20, '2099-12-31'), (:ID, :ID + 1, '券B', 8, '2099-12-31'), (:ID, :ID + 2, '过期券', 5, '2000-01-01')");
            // A bill of 15 at STATUS 0 under ID = shop.Id; it becomes the serverBillId of the
            // second query.
            Sql("INSERT INTO CRMSTUB_TRANS (ID, KIND, STATUS, STORE_CODE, MEMBER_ID, AMOUNT) VALUES (:ID, 'BILL', 0, CONCAT('M', :ID), :ID, 15)");
            Sql("INSERT INTO CRMSTUB_CODEDCOUPON (CODE, VOUCHER_ID, CODE_COUPON_ID, NAME, BALANCE, DATE_VALID, MEMBER_ID, DEPT_CODE, RATE, ZKJD) VALUES " +
                "(CONCAT('K', :ID, '-1'), :ID, 1, '编码券', 30, '2099-12-31', NULL, NULL, 0, 0), " +
                "(CONCAT('K', :ID, '-2'), :ID, 2, '会员编码券', 12, '2099-12-31', :ID, NULL, 0, 0), " +
                "(CONCAT('K', :ID, '-3'), :ID, 3, '折扣券', 0, '2099-12-31', NULL, 'D1', 0.8, 3)");
            Sql("INSERT INTO CRMSTUB_WAITCOUPON (MEMBER_ID, PROMOTION, GRANT_RULE, VOUCHER, ADD_UP_TYPE, AMOUNT) VALUES (:ID, '满百送', '满100送10', '券A', '按单', 60)");

            JObject coupons = Post("GetVipCoupon", new { sktno = shop.Till, storeCode = shop.Store, condType = 2, condValue = Card });
            Ok(coupons);
            Assert.Equal(new[] { "20", "8" }, coupons["Data"]["couponList"].Select(c => (string)c["balance"]));

            // With serverBillId, the answer adds the bill's payable 15.00 and a limit for each
            // coupon. The limits are 15.00 for the 20 coupon and 8.00 for the 8 coupon, the
            // smaller of each balance and 15.
            JObject toPay = Post("GetVipCoupon", new { sktno = shop.Till, storeCode = shop.Store, condType = 2, condValue = Card, serverBillId = shop.Id });
            Ok(toPay);
            Assert.Equal("15.00", (string)toPay["Data"]["payableAllAmount"]);
            Assert.Equal(new[] { "15.00", "8.00" }, toPay["Data"]["payLimitList"].Select(c => (string)c["limitMoney"]));

            // codedCouponType 0 looks up one code. limitMoney 10.00 follows the couponMoney sent,
            // which is below the 30.00 balance.
            JObject coded = Post("GetCodedCoupon", new { sktno = shop.Till, storeCode = shop.Store, codedCouponType = 0, codedCouponCode = Code(1), couponMoney = "10.00" });
            Ok(coded);
            Assert.Equal("30.00", (string)coded["Data"]["coupons"][0]["balance"]);
            Assert.Equal("10.00", (string)coded["Data"]["coupons"][0]["limitMoney"]);

            // codedCouponType 1 lists the coupons tied to a member, and only K-2 has MEMBER_ID
            // set.
            JObject ofMember = Post("GetCodedCoupon", new { sktno = shop.Till, storeCode = shop.Store, codedCouponType = 1, condType = 2, condValue = Card });
            Ok(ofMember);
            Assert.Equal(Code(2), (string)ofMember["Data"]["coupons"].Single()["couponCode"]);

            // The waiting coupon's AMOUNT 60 comes back as saleMoney 60.00.
            JObject waiting = Post("GetWaitCoupon", new { sktno = shop.Till, storeCode = shop.Store, condType = 2, condValue = Card });
            Ok(waiting);
            Assert.Equal("60.00", (string)waiting["Data"]["waitCouponList"].Single()["saleMoney"]);

            JObject discount = Post("QueryDiscountCoupon", new { storeCode = shop.Store, sktno = shop.Till, couponCode = Code(3), flag = 0, billArticleList = new[] {
                new { Inx = 1, DeptCode = "D1", ArticleCode = "A1", SaleNum = 1, SaleMoney = 1000 }, new { Inx = 2, DeptCode = "D2", ArticleCode = "A2", SaleNum = 2, SaleMoney = 2400 } } });
            Ok(discount);
            JToken line = discount["Data"]["discountBillList"].Single();
            Assert.Equal(1, (int)line["inx"]);
            Assert.Equal(0.8, (double)line["discountRate"]);
        }

        [Fact]
        public void MoneyToPointsAndItsReversal()
        {
            // At BUYCENT 0.1, 100 points cost 10. czkBalance reports the member's stored-value
            // balance of 200.
            JObject price = Post("QueryBuyCentNeedMoney", new { vipId = Vip, needBuyCent = "100", sktno = shop.Till });
            Ok(price);
            Assert.Equal("10", (string)price["Data"]["buyMoney"]);
            Assert.Equal("200", (string)price["Data"]["czkBalance"]);

            // Money here is in fen: 600 cash plus 400 stored value is 1000, the 10 yuan price. The
            // member goes from 500 points and 200.00 to 600 points and 196.00.
            JObject bought = Post("ProcMoneyToCent", new { vipId = Vip, buyCent = "100", cashMoney = 600, czkMoney = 400, yhqMoney = 0,
                personCode = shop.Cashier, personName = "收银员", sktno = shop.Till, oldSktno = shop.Till, oldJlbh = 1 });
            Ok(bought);
            int jlbh = (int)bought["Data"]["moneyToCentJlbh"];
            Assert.Equal("600.00|196.00", One("SELECT CONCAT(CENT, '|', BALANCE) FROM CRMSTUB_MEMBER WHERE MEMBER_ID = :ID"));

            // originMoney 1000 is the same total in fen. The reversal restores 500 points and
            // 200.00, gets its own record number and hands back the 600 cash part.
            JObject cancelled = Post("ProcCancelMoneyToCent", new { originJLBH = jlbh, originMoney = 1000, sktno = shop.Till });
            Ok(cancelled);
            Assert.NotEqual(jlbh, (int)cancelled["Data"]["jlbh"]);
            Assert.Equal(600, (int)cancelled["Data"]["cashMoney"]);
            Assert.Equal(Card, (string)cancelled["Data"]["member_code"]);
            Assert.Equal("500.00|200.00", One("SELECT CONCAT(CENT, '|', BALANCE) FROM CRMSTUB_MEMBER WHERE MEMBER_ID = :ID"));

            // A second reversal of the same record is refused with code 02.
            JObject again = Post("ProcCancelMoneyToCent", new { originJLBH = jlbh, originMoney = 1000, sktno = shop.Till });
            Assert.Equal("02", (string)again["Code"]);
            Assert.Contains("已冲正", (string)again["Msg"]);
        }

        [Fact]
        public void PointsRebateAndPointsToCoupon()
        {
            // At JFFL 0.05, 100 points return 5. The result is also stored as JSON in OTHERINFO
            // type 0 under the returned record number.
            JObject rebate = Post("ProcJFFL", new { vipId = Vip, fljf = 100, personName = "收银员", vellavanNo = shop.Till, vipCode = Card, yjf = "500" });
            Ok(rebate);
            int jlbh = (int)rebate["Data"]["JFFLJlbh"];
            Assert.Equal("5", (string)rebate["Data"]["flje"]);
            Assert.Contains("\"flje\":\"5\"", One("SELECT INFO FROM OTHERINFO WHERE LX = 0 AND ID = '" + jlbh + "'"));

            // 10 points is under MIN_CENT 50, so no rebate is paid, and the earlier 100 leaves 500
            // - 100 = 400 points.
            JObject belowLimit = Post("ProcJFFL", new { vipId = Vip, fljf = 10, personName = "收银员", vellavanNo = shop.Till });
            Assert.Equal("积分返利失败没有达到下限", (string)belowLimit["Msg"]);
            Assert.Equal("400.00", One("SELECT CENT FROM CRMSTUB_MEMBER WHERE MEMBER_ID = :ID"));

            // CENT2COUPON at 0.1 turns 100 points into a 10.00 coupon whose VOUCHER_ID is shop.Id,
            // leaving 300 points.
            Ok(Post("CentToCoupon", new { storeCode = shop.Store, sktno = shop.Till, jlbh = "1", vipId = Vip.ToString(), cent = "100", skyId = shop.Id.ToString() }));
            Assert.Equal("300.00", One("SELECT CENT FROM CRMSTUB_MEMBER WHERE MEMBER_ID = :ID"));
            Assert.Equal("10.00", One("SELECT BALANCE FROM CRMSTUB_COUPON WHERE MEMBER_ID = :ID AND VOUCHER_ID = :ID"));
        }

        [Fact]
        public void VouchersBoughtWithMoneyArePreparedThenCommittedOrCancelled()
        {
            Sql("INSERT INTO CRMSTUB_COUPON (MEMBER_ID, VOUCHER_ID, NAME, BALANCE, DATE_VALID) VALUES (:ID, :ID, '券A', 20, '2099-12-31'), (:ID, :ID + 1, '券B', 8, '2099-12-31')");
            // Two money-to-voucher rows for bill 7 on this till: 10 into voucher ID and 5 into
            // voucher ID + 1.
            Sql("INSERT INTO CRMSTUB_M2V (MEMBER_ID, PROMOTION_ID, PROMOTION_NAME, POS_ID, BILL_ID, VOUCHER_ID, CASH_TO_VOUCHER) VALUES " +
                "(:ID, :ID, '钱买券', :SKTNO, 7, :ID, 10), (:ID, :ID, '钱买券', :SKTNO, 7, :ID + 1, 5)");

            JObject query = Post("QueryMoneyToBuyVoucher", new { type = 1, old_sktno = shop.Till, old_jlbh = 7, sktno = shop.Till });
            Ok(query);
            Assert.Equal(shop.Id, (int)query["Data"]["promotion_id"]);
            // cash_to_voucher comes back in fen, so 10 becomes 1000 and 5 becomes 500.
            Assert.Equal(new[] { 1000, 500 }, query["Data"]["voucherList"].Select(v => (int)v["cash_to_voucher"]));

            // Card list for PrepareMoneyToBuyVoucher, with amounts and balances in fen; balance
            // 2000 is the 20.00 coupon.
            object Cards(int first, int second) => new[] {
                new { id = shop.Id, date_valid = Valid, name = "券A", cash_to_voucher = first, balance = 2000, memberId = Vip },
                new { id = shop.Id + 1, date_valid = Valid, name = "券B", cash_to_voucher = second, balance = 800, memberId = Vip } };
            JObject prepared = Post("PrepareMoneyToBuyVoucher", new { sktno = shop.Till, promotion_id = shop.Id, jlbh = 7, saleTime = Today + " 10:00:00",
                accountDate = Today, cashier = shop.Cashier, card_list = Cards(1000, 500) });
            Ok(prepared);
            int trans = (int)prepared["Data"]["server_transaction_id"];
            // total_amount 1500 is 1000 + 500. After the commit the coupons read 10.00 and 3.00,
            // that is 20 - 10 and 8 - 5.
            JObject committed = Post("CommitMoneyToBuyVoucher", new { sktno = shop.Till, server_transaction_id = trans, total_amount = 1500 });
            Ok(committed);
            Assert.Equal("0", (string)committed["Data"]["status_before_perform"]);
            Assert.Equal("10.00|3.00", One("SELECT GROUP_CONCAT(BALANCE ORDER BY VOUCHER_ID SEPARATOR '|') FROM CRMSTUB_COUPON WHERE MEMBER_ID = :ID"));
            // Once committed, the member has no money-bought vouchers left when queried by card
            // code with type 0.
            Assert.Contains("没有用钱买的券", (string)Post("QueryMoneyToBuyVoucher", new { type = 0, track_data = Card, sktno = shop.Till })["Msg"]);

            // This prepare omits saleTime, accountDate and cashier.
            JObject second = Post("PrepareMoneyToBuyVoucher", new { sktno = shop.Till, promotion_id = shop.Id, jlbh = 7, card_list = Cards(500, 300) });
            Ok(second);
            int trans2 = (int)second["Data"]["server_transaction_id"];
            // Cancelling the second transaction leaves the balances at 10.00 and 3.00, and a later
            // commit of it is refused as already cancelled.
            Ok(Post("CancelMoneyToBuyVoucher", new { sktno = shop.Till, server_transaction_id = trans2, total_amount = 800 }));
            Assert.Contains("已撤销", (string)Post("CommitMoneyToBuyVoucher", new { sktno = shop.Till, server_transaction_id = trans2, total_amount = 800 })["Msg"]);
            Assert.Equal("10.00|3.00", One("SELECT GROUP_CONCAT(BALANCE ORDER BY VOUCHER_ID SEPARATOR '|') FROM CRMSTUB_COUPON WHERE MEMBER_ID = :ID"));
        }

        [Fact]
        public void MemberCompletion()
        {
            // Records the OTHERINFO type 1 ids beforehand, so the one row FinishMember adds can be
            // found and deleted; Dispose does not remove LX = 1 rows.
            string before = string.Join(",", Rows("SELECT ID FROM OTHERINFO WHERE LX = 1").Select(r => r[0]));
            JObject done = Post("FinishMember", new { member_id = Vip.ToString(), store_code = shop.Store, pos_id = shop.Till, gender = "1", birthday = "1990-01-01",
                member_name = "会员丙", person_id = shop.Id.ToString(), person_name = "收银员", vip_card_code = Card + "N" });
            Ok(done);
            Assert.Equal("会员丙|1|1990-01-01|" + Card + "N", One("SELECT CONCAT(NAME, '|', SEX, '|', BIRTHDAY, '|', CODE) FROM CRMSTUB_MEMBER WHERE MEMBER_ID = :ID"));
            DataRow[] saved = Rows("SELECT ID FROM OTHERINFO WHERE LX = 1").Where(r => !before.Split(',').Contains((string)r[0])).ToArray();
            Assert.Single(saved);
            Sql("DELETE FROM OTHERINFO WHERE LX = 1 AND ID = '" + saved[0][0] + "'");

            // Card2 already belongs to the second member, so giving its code to the first one is
            // refused.
            JObject taken = Post("FinishMember", new { member_id = Vip.ToString(), pos_id = shop.Till, vip_card_code = Card2 });
            Assert.Contains("已被其他会员使用", (string)taken["Msg"]);
            Assert.Equal("会员无效", (string)Post("FinishMember", new { member_id = "", pos_id = shop.Till })["Msg"]);
        }

        [Fact]
        public void GiftsQueriedAndExchangedForPoints()
        {
            // Gift C costs 1000 points, above the member's 500, so the query lists only A and B.
            // Gift B has a stock of one.
            Sql("INSERT INTO CRMSTUB_GIFT (GIFT_ID, STORE_CODE, NAME, BARCODE, DEC_POINTS, STOCK) VALUES " +
                "(:ID, CONCAT('M', :ID), '礼品A', 'G1', 100, 5), (:ID + 1, CONCAT('M', :ID), '礼品B', 'G2', 50, 1), (:ID + 2, CONCAT('M', :ID), '礼品C', 'G3', 1000, 5)");

            JObject gifts = Post("QueryMemberGift", new { member_id = Vip.ToString(), store_code = shop.Store, pos_id = shop.Till, gift_name = "", gift_barcode = "" });
            Ok(gifts);
            Assert.Equal("500.00", (string)gifts["Data"]["valid_points"]);
            Assert.Equal(new[] { shop.Id.ToString(), (shop.Id + 1).ToString() }, gifts["Data"]["giftList"].Select(g => (string)g["gift_id"]));

            var giftList = new[] { new { inx = "1", gift_id = shop.Id.ToString(), gift_name = "礼品A", gift_number = "1" }, new { inx = "2", gift_id = (shop.Id + 1).ToString(), gift_name = "礼品B", gift_number = "1" } };
            // One A at 100 plus one B at 50 costs 150, leaving 350 points. Each gift writes its
            // own EXCHANGEGIFT_CRM row, and stock goes from 5 to 4 and from 1 to 0.
            JObject exchanged = Post("ExchangeGift", new { member_id = Vip.ToString(), store_code = shop.Store, pos_id = shop.Till, person_id = shop.Id.ToString(), person_name = "收银员", giftList });
            Ok(exchanged);
            Assert.Equal("150.00", (string)exchanged["Data"]["total_dec_points"]);
            Assert.Equal("350.00", (string)exchanged["Data"]["valid_points"]);
            Assert.Equal("1|1|" + Mddm, One("SELECT CONCAT(MIN(TYPE), '|', MIN(STATUS), '|', MIN(STORE_CODE)) FROM EXCHANGEGIFT_CRM WHERE POS_ID = :SKTNO AND CRM_BILL_ID = " + (string)exchanged["Data"]["crm_bill_id"]));
            Assert.Equal(2, Rows("SELECT 1 FROM EXCHANGEGIFT_CRM WHERE POS_ID = :SKTNO").Length);
            Assert.Equal("4|0", One("SELECT GROUP_CONCAT(STOCK ORDER BY GIFT_ID SEPARATOR '|') FROM CRMSTUB_GIFT WHERE GIFT_ID IN (:ID, :ID + 1)"));

            // B is now out of stock, and the refused exchange leaves the points at 350.
            JObject soldOut = Post("ExchangeGift", new { member_id = Vip.ToString(), pos_id = shop.Till, giftList = giftList.Skip(1) });
            Assert.Contains("库存不足", (string)soldOut["Msg"]);
            Assert.Equal("350.00", One("SELECT CENT FROM CRMSTUB_MEMBER WHERE MEMBER_ID = :ID"));
        }

        [Fact]
        public void GiftCouponsQueriedPreparedConfirmedAndReversed()
        {
            // Two gift coupons of COUPON_TYPE 3 and balance 50: K-4 is limited to dept D1 and K-5
            // has no dept.
            Sql("INSERT INTO CRMSTUB_CODEDCOUPON (CODE, VOUCHER_ID, CODE_COUPON_ID, COUPON_TYPE, NAME, BALANCE, DATE_VALID, DEPT_CODE) VALUES " +
                "(CONCAT('K', :ID, '-4'), :ID, 4, 3, '礼品券', 50, '2099-12-31', 'D1'), (CONCAT('K', :ID, '-5'), :ID, 5, 3, '礼品券', 50, '2099-12-31', NULL)");
            object Query(string code, string dept) => new { sktno = shop.Till, storeCode = shop.Store, deptCode = dept, condType = 0, code };
            // K-4 is refused in D2 and accepted in D1.
            Assert.False((bool)Post("QueryGiftCoupon", Query(Code(4), "D2"))["Data"]["canUse"]);
            Assert.True((bool)Post("QueryGiftCoupon", Query(Code(4), "D1"))["Data"]["canUse"]);

            JObject prepared = Post("PrepareGiftCoupon", new { sktno = shop.Till, storeCode = shop.Store, deptCode = "D1", jlbh = "9", accountDate = Today,
                cashierCode = shop.Cashier, couponList = new[] { new { code = Code(4), inx = 1 }, new { code = Code(5), inx = 2 } } });
            Ok(prepared);
            int trans = (int)prepared["Data"]["server_transaction_id"];
            // Prepare writes EXCHANGEGIFT_CRM rows with TYPE 0 and STATUS 0 under the returned CRM
            // transaction id.
            Assert.Equal("0|0", One("SELECT CONCAT(MAX(TYPE), '|', MAX(STATUS)) FROM EXCHANGEGIFT_CRM WHERE POS_ID = :SKTNO AND CRM_BILL_ID = " + trans));
            // Once K-5 is held by the prepared transaction, it no longer shows as usable.
            Assert.False((bool)Post("QueryGiftCoupon", Query(Code(5), "D1"))["Data"]["canUse"]);

            object Step(string step) => new { sktno = shop.Till, storeCode = shop.Store, step, transId = trans };
            JObject confirmed = Post("CommitOrCancelToGiftCoupon", Step("confirm"));
            Ok(confirmed);
            // Confirm reports status 0 before it ran. Local rows move to 1 and the CRM marks both
            // coupons 2.
            Assert.Equal("0", (string)confirmed["Data"]["statusBeforePerform"]);
            Assert.Equal("1", One("SELECT GROUP_CONCAT(DISTINCT STATUS) FROM EXCHANGEGIFT_CRM WHERE POS_ID = :SKTNO"));
            Assert.Equal("2", One("SELECT GROUP_CONCAT(DISTINCT STATUS) FROM CRMSTUB_CODEDCOUPON WHERE CODE LIKE CONCAT('K', :ID, '-%')"));

            JObject reversed = Post("CommitOrCancelToGiftCoupon", Step("cancel"));
            Ok(reversed);
            // Cancel after confirm reports status 1 before it ran. It sets local rows to 2 and
            // returns both coupons to 0.
            Assert.Equal("1", (string)reversed["Data"]["statusBeforePerform"]);
            Assert.Equal("2", One("SELECT GROUP_CONCAT(DISTINCT STATUS) FROM EXCHANGEGIFT_CRM WHERE POS_ID = :SKTNO"));
            Assert.Equal("0", One("SELECT GROUP_CONCAT(DISTINCT STATUS) FROM CRMSTUB_CODEDCOUPON WHERE CODE LIKE CONCAT('K', :ID, '-%')"));
        }

        [Fact]
        public void StoredValueSavedCheckedAndMoved()
        {
            // A deposit of 150.00 paid as 100.00 cash plus a bank-card amount. The parameter sets
            // that second amount, so a test can send parts that don't add up to ckje.
            object Save(string second) => new { store_code = shop.Store, pos_id = shop.Till, member_id = Vip.ToString(), ckje = "150.00", personCode = shop.Cashier,
                personName = "收银员", ryid = shop.Id.ToString(), payList = new[] {
                    new { inx = "1", code = "1", name = "现金", amount = "100.00", bj_yhk = "0" }, new { inx = "2", code = "3", name = "银行卡", amount = second, bj_yhk = "1" } } };
            JObject saved = Post("czkSaveMoney", Save("50.00"));
            Ok(saved);
            // The balance goes from 200 to 350 with the 150 deposit. The CZKSAVEMONEY row keeps
            // the store code and shop.Id as FDBH.
            Assert.Equal("350.00", (string)saved["Data"]["ye"]);
            Assert.Equal(saved["Data"]["jlbh"] + "|150.00|350.00|" + Mddm + "|" + shop.Id, One("SELECT CONCAT(JLBH, '|', CKJE, '|', YE, '|', MDDM, '|', FDBH) FROM CZKSAVEMONEY WHERE SKTNO = :SKTNO"));
            Assert.Equal("100.00|50.00", One("SELECT GROUP_CONCAT(P.JE ORDER BY P.INX SEPARATOR '|') FROM CZKSAVEMONEY_PAYMENT P JOIN CZKSAVEMONEY S ON S.JLBH = P.JLBH WHERE S.SKTNO = :SKTNO"));
            // 100 + 40 = 140 does not match ckje 150, so the deposit is refused.
            Assert.Contains("不符", (string)Post("czkSaveMoney", Save("40.00"))["Msg"]);

            // Today's deposits at this till by this cashier add up to the single 150.00.
            JObject check = Post("czkSaveMoneyCheck", new { store_code = shop.Store, pos_id = shop.Till, personCode = shop.Cashier, date_account = Today });
            Ok(check);
            Assert.Equal("150.00", (string)check["Data"]["ckje"]);

            // The whole 350.00 balance moves from the first member to the second, leaving 0.00 and
            // 350.00, and a CZKDUMP row records the move.
            JObject moved = Post("czkDump", new { store_code = shop.Store, pos_id = shop.Till, personCode = shop.Cashier, personName = "收银员", memberid_from = Vip.ToString(), memberid_to = Vip2.ToString() });
            Ok(moved);
            Assert.Equal("350.00", (string)moved["Data"]["je"]);
            Assert.Equal(Vip + "|" + Vip2 + "|350.00", One("SELECT CONCAT(MEMBERID_FROM, '|', MEMBERID_TO, '|', JE) FROM CZKDUMP WHERE SKTNO = :SKTNO"));
            Assert.Equal("0.00|350.00", One("SELECT GROUP_CONCAT(BALANCE ORDER BY MEMBER_ID SEPARATOR '|') FROM CRMSTUB_MEMBER WHERE MEMBER_ID IN (:ID, :ID + 1)"));
            // An empty target member id is refused before any move.
            Assert.Equal("转入卡无效", (string)Post("czkDump", new { pos_id = shop.Till, memberid_from = Vip.ToString(), memberid_to = "" })["Msg"]);
        }

        [Fact]
        public void CashCardsGiftCardsAndMessages()
        {
            // The second member gets a card password and a balance of 80 for the cash-card lookup.
            Sql("UPDATE CRMSTUB_MEMBER SET PASSWD = '123456', BALANCE = 80 WHERE MEMBER_ID = :ID + 1");
            JObject cash = Post("GetCashCard", new { sktno = shop.Till, storeCode = shop.Store, condType = 2, condValue = Card2, password = "123456" });
            Ok(cash);
            Assert.Equal(80.0, (double)cash["Data"]["balance"]);
            Assert.Contains("密码错误", (string)Post("GetCashCard", new { sktno = shop.Till, storeCode = shop.Store, condType = 2, condValue = Card2, password = "1" })["Msg"]);

            // The lookup by card code returns the balance 200.00, and mAmount 100.00 echoes
            // total_amount.
            JObject gift = Post("QueryGiftCard", new { sktno = shop.Till, req_data = Card, total_amount = "100.00" });
            Ok(gift);
            Assert.Equal(Vip, (int)gift["Data"][0]["iMemberID"]);
            Assert.Equal("200.00|100.00", (string)gift["Data"][0]["mBalance"] + "|" + (string)gift["Data"][0]["mAmount"]);

            // The message is stored against the phone as USER_ID.
            Ok(Post("SendMessage", new { sktno = shop.Till, storeCode = shop.Store, phone = Phone, message = "您的积分已到账" }));
            Assert.Equal(Phone + "|您的积分已到账", One("SELECT CONCAT(USER_ID, '|', MESSAGE) FROM CRMSTUB_MESSAGE WHERE POS_ID = :SKTNO"));
        }

        [Fact]
        public void PendingBillsAreResentAndFlaggedPaymentsReversed()
        {
            // A bill with 12 points still at STATUS 0 on the CRM, plus a POS_CRMREDO row asking
            // for it to be resent. After CancelCRMJYBZ the redo row is gone, the bill is at 1 and
            // the member has 500 + 12 = 512 points.
            Sql("INSERT INTO CRMSTUB_TRANS (ID, KIND, STATUS, STORE_CODE, MEMBER_ID, AMOUNT, CENT) VALUES (:ID, 'BILL', 0, CONCAT('M', :ID), :ID, 120, 12)");
            Sql("INSERT INTO POS_CRMREDO (ORDERNO, FDBH, SKTNO, XFJLID, FQHYID, HYKNO) VALUES (CONCAT('O', :ID), :ID, :SKTNO, :ID, 0, CONCAT('C', :ID))");
            Sql("INSERT INTO CRMSTUB_COUPON (MEMBER_ID, VOUCHER_ID, NAME, BALANCE, DATE_VALID) VALUES (:ID, :ID, '券A', 15, '2099-12-31')");
            // Payment transaction ID + 1 at STATUS 1 has taken 5 from the coupon, which is why the
            // coupon starts at 15.
            Sql("INSERT INTO CRMSTUB_TRANS (ID, KIND, STATUS, STORE_CODE, AMOUNT) VALUES (:ID + 1, 'PAYVOUCHER', 1, CONCAT('M', :ID), 5)");
            Sql("INSERT INTO CRMSTUB_TRANS_ITEM (TRANS_ID, INX, MEMBER_ID, VOUCHER_ID, AMOUNT) VALUES (:ID + 1, 1, :ID, :ID, 5)");
            // JLBH 77 is marked STATUS 2 and points at the payment transaction with 500 fen, so it
            // is reversed: the transaction goes to 2, the coupon back to 20.00 and the row is
            // deleted. JLBH 78 is at STATUS 0 and stays.
            Sql("INSERT INTO CRMJYBZ (SKTNO, CRMJYLX, JLBH, VAL1, VAL2, STATUS) VALUES (:SKTNO, 1, '77', :ID + 1, 500, 2), (:SKTNO, 0, '78', :ID + 9, 99, 0)");

            Ok(Post("CancelCRMJYBZ", new { sktno = shop.Till, type = "" }));
            Assert.Empty(Rows("SELECT 1 FROM POS_CRMREDO WHERE SKTNO = :SKTNO"));
            Assert.Equal("1|512.00", One("SELECT CONCAT(T.STATUS, '|', M.CENT) FROM CRMSTUB_TRANS T JOIN CRMSTUB_MEMBER M ON M.MEMBER_ID = T.MEMBER_ID WHERE T.ID = :ID"));
            Assert.Equal("2|20.00", One("SELECT CONCAT(T.STATUS, '|', C.BALANCE) FROM CRMSTUB_TRANS T, CRMSTUB_COUPON C WHERE T.ID = :ID + 1 AND C.MEMBER_ID = :ID"));
            Assert.Equal("78", One("SELECT GROUP_CONCAT(JLBH) FROM CRMJYBZ WHERE SKTNO = :SKTNO"));
        }

        [Fact]
        public void APendingBillWaitsUntilTheTillLogsInToTheCrm()
        {
            Sql("INSERT INTO CRMSTUB_TRANS (ID, KIND, STATUS, STORE_CODE, MEMBER_ID, AMOUNT, CENT) VALUES (:ID, 'BILL', 0, CONCAT('M', :ID), :ID, 120, 12)");
            Sql("INSERT INTO POS_CRMREDO (ORDERNO, FDBH, SKTNO, XFJLID, FQHYID, HYKNO) VALUES (CONCAT('O', :ID), :ID, :SKTNO, :ID, 0, CONCAT('C', :ID))");
            // The wrong CRM password makes the next login fail.
            Sql("UPDATE CRMSTUB_USER SET PASSWD = 'other' WHERE USER_ID = CONCAT('U', :ID)");

            JObject refused = Post("GetVipCard", new { sktno = shop.Till, storeCode = shop.Store, condType = 2, condValue = Card });
            Assert.Contains("用户名或密码错误", (string)refused["Msg"]);
            // a failed login resends nothing, so the bill keeps all its tries
            Assert.Equal("0", One("SELECT FSCS FROM POS_CRMREDO WHERE SKTNO = :SKTNO"));

            // With the password restored, the next successful login also resends the pending bill,
            // so the redo row goes and the CRM bill reaches STATUS 1.
            Sql("UPDATE CRMSTUB_USER SET PASSWD = 'pw' WHERE USER_ID = CONCAT('U', :ID)");
            Ok(Post("GetVipCard", new { sktno = shop.Till, storeCode = shop.Store, condType = 2, condValue = Card }));
            Assert.Empty(Rows("SELECT 1 FROM POS_CRMREDO WHERE SKTNO = :SKTNO"));
            Assert.Equal("1", One("SELECT STATUS FROM CRMSTUB_TRANS WHERE ID = :ID"));
        }
    }
}
