/*
 * Exercises the till's order routes end to end: each test seeds database rows keyed by the shop's
 * Id, posts JSON through the shop's client and then reads the resulting rows back with SQL.
 * Seeding goes through the constructor and helpers such as Order, Crm, DutyFree and DutyFreeOrder,
 * and the tests combine them in whatever order each route needs. Cleanup lives in Dispose, which
 * deletes every row those helpers or the routes may have written for this shop and till before the
 * shop itself is released. Successful answers are checked by their Code of "0", and refusals by a
 * fragment of their Msg.
 */
using System;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Linq;
using CommonService.PubData;
using Newtonsoft.Json.Linq;
using OrderService.Proc;
using Xunit;
using static OrderService.Data.OrderCommReqAndRes;

namespace BackEnd.Tests
{
    /// <summary>
    /// Whole-order saving, the offline upload, duty-free (order, kab, mhky) and the other order routes, posted as a till
    /// does: a shop with two goods, a saler and two pay methods; the duty-free tests add the store's duty-free rows, a
    /// traveller's trips on the ZHX replacement (ZHX_TRIP) and read the quota the HNKAB replacement holds (HNKAB_SALE).
    /// </summary>
    public class OrderSaveTests : IDisposable
    {
        /// <summary>
        /// Prefix that Post puts in front of a route name; the kab and mhky tests call shop.Post
        /// directly because their routes live under other prefixes.
        /// </summary>
        private const string Route = "cyapi/pos/order/";
        /// <summary>
        /// Owns the database handle and the HTTP client every helper uses, so it is disposed last,
        /// after all cleanup SQL has run.
        /// </summary>
        private readonly Shop shop = new Shop();
        private int Id => shop.Id;
        private string Store => shop.Store;
        private string Till => shop.Till;
        /// <summary>
        /// Traveller certificate number; Dispose removes HNKAB rows with LIKE 'Z'+Id+'%', which
        /// also covers the Cert+"B" visitor marked as barred in the quota test.
        /// </summary>
        private string Cert => "Z" + Id;
        /// <summary>The tax-order platform's stand-in that the appliance ERP and promotion rows point at (run.sh: 127.0.0.1:8093).</summary>
        private const string PlatformUrl = "http://127.0.0.1:8093/";
        /// <summary>The CRM server's stand-in (run.sh starts it on 127.0.0.1:8092).</summary>
        private const string CrmAddr = "127.0.0.1:8092";
        /// <summary>
        /// Local date shifted by the given days, as yyyy-MM-dd; for example Day(1) is tomorrow,
        /// matching the first ZHX_TRIP flight, and Day(2).Replace("-", "") gives the yyyyMMdd
        /// flight date sendpostverify takes.
        /// </summary>
        private static string Day(int days) => DateTime.Now.AddDays(days).ToString("yyyy-MM-dd");

        /// <summary>
        /// Seeds what every test shares: the store's fields, a saler, a second pay method and two
        /// goods on the store's counter, all keyed by Id so that Dispose can find them again.
        /// </summary>
        public OrderSaveTests()
        {
            // FIELD1 M+Id is the code the CRM rows use as MDDM and STORE_CODE, which is why
            // ProcCancelMoneyToCent refuses it when it is posted in place of the store number.
            Sql("UPDATE FDDEF SET FIELD1 = CONCAT('M', :ID), FIELD2 = '免税店', FIELD3 = CONCAT('S', :ID) WHERE FDBH = :ID");
            // Saler with PERSON_ID Id+1 and code Y+Id in department Id; the salerInfoList,
            // personInfo and ORDER_PERSON rows below all name this person.
            Sql("INSERT INTO RYXX (PERSON_ID, RYDM, PERSON_NAME, DEPTID, WORK_TYPE, STATUS) VALUES (:ID + 1, CONCAT('Y', :ID), '营业员', :ID, 2, 1)");
            // Adds pay method Id+1 only; the tests pay 10.00 or 5.00 with it, next to 15.00 on pay
            // method Id.
            Sql("INSERT INTO SKFS (CODE, NAME, TYPE, ZLCLFS, XSSX) VALUES (:ID + 1, '银行卡', 2, 0, 2)");
            Sql("INSERT INTO SPSB (SBID, NAME) VALUES (:ID, '品牌')");
            // Goods Id at 10.00 and goods Id+1 at 5.00, both in duty-free category L+Id, which
            // DutyFree limits through MSSPLB.
            Sql("INSERT INTO SPXX (SP_ID, SPCODE, FDBH, BARCODE, NAME, LSDJ, STATUS, SB, MS_SPDL, FREE_SPBJ) VALUES " +
                "(:ID, CONCAT('A', :ID), :ID, CONCAT('B', :ID), '商品一', 10, 0, :ID, CONCAT('L', :ID), 0), " +
                "(:ID + 1, CONCAT('A', :ID + 1), :ID, CONCAT('B', :ID + 1), '商品二', 5, 0, :ID, CONCAT('L', :ID), 0)");
            // Places both goods on department Id's counter with SHOPID 0; the presale test relies
            // on this for the saler who has no shop.
            Sql("INSERT INTO GTSP (DEPTID, SP_ID, SHOPID) VALUES (:ID, :ID, 0), (:ID, :ID + 1, 0)");
        }

        /// <summary>
        /// Deletes child rows before their parents, because several child deletes select their
        /// order numbers or IDs from the parent table (POS_ORDER, HNKAB_SALE, CRMSTUB_TRANS).
        /// </summary>
        public void Dispose()
        {
            // Order child tables, which are cleared while POS_ORDER still holds this store's
            // orders.
            foreach (string table in new[] { "ORDER_ITEM", "ORDER_PAY", "ORDER_PERSON", "ORDER_MEM", "ORDER_ITEM_DISC", "ORDER_ITEM_PAY", "ORDER_PAYMENT_DETAIL",
                "POS_ORDER_FREETAX", "POS_CERTIFICATEINFO", "POS_CH_NEW", "SKTPOS_CH_NEW", "ORDER_MEM_ADDCENT", "POS_XSHT", "ORDERTOXSJL", "POS_ORDER_DELIVERY" })
            {
                // Matches either the store's orders or any order number ending in Id, so that rows
                // of orders such as "W"+Id or "F-"+Id are removed even when no POS_ORDER row
                // refers to them.
                Sql("DELETE FROM " + table + " WHERE ORDERNO IN (SELECT ORDERNO FROM POS_ORDER WHERE FDBH = :ID) OR ORDERNO LIKE CONCAT('%', :ID)");
            }
            // Parents and the per-test configuration rows; LIMITCONFIG is matched on the gmts 180
            // and age 16 values that DutyFree inserts.
            foreach (string sql in new[] {
                "DELETE FROM POS_ORDER WHERE FDBH = :ID", "DELETE FROM XSJL WHERE SKTNO = :SKTNO", "DELETE FROM XSJLC WHERE SKTNO = :SKTNO",
                "DELETE FROM XSJLM WHERE SKTNO = :SKTNO", "DELETE FROM XSJLT WHERE SKTNO = :SKTNO", "DELETE FROM XSJLC_SKFS WHERE SKTNO = :SKTNO",
                "DELETE FROM ZL_WLDWMX WHERE SKTNO = :SKTNO", "DELETE FROM ZL_SKFS WHERE CODE = CONCAT('W', :ID)", "DELETE FROM POS_INTERFACE WHERE FDBH = :ID",
                "DELETE FROM RYXX WHERE PERSON_ID = :ID + 1", "DELETE FROM SKFS WHERE CODE IN (:ID + 1, :ID + 7, :ID + 8)", "DELETE FROM SPSB WHERE SBID = :ID",
                "DELETE FROM SPXX WHERE SP_ID IN (:ID, :ID + 1)", "DELETE FROM GTSP WHERE DEPTID = :ID",
                "DELETE FROM HNKAB_SALE_GOODS WHERE VC_INPUTID IN (SELECT VC_INPUTID FROM HNKAB_SALE WHERE VC_VISITORSID LIKE CONCAT('Z', :ID, '%'))",
                "DELETE FROM HNKAB_SALE WHERE VC_VISITORSID LIKE CONCAT('Z', :ID, '%')", "DELETE FROM HNKAB_VISITOR WHERE VC_VISITORSID LIKE CONCAT('Z', :ID, '%')",
                "DELETE FROM ZHX_TRIP WHERE CERTNO = CONCAT('Z', :ID)", "DELETE FROM ORDER_FHDH WHERE ZJHM = CONCAT('Z', :ID)",
                "DELETE FROM POS_MSD WHERE ZJHM = CONCAT('Z', :ID)", "DELETE FROM POS_MSD_LB WHERE ZJHM = CONCAT('Z', :ID)",
                "DELETE FROM MSSPLB WHERE MS_SPLB = CONCAT('L', :ID)", "DELETE FROM CUSTOMSPORT WHERE ID IN (:ID, :ID + 1)", "DELETE FROM LDKACONFIG WHERE FDBH = :ID",
                "DELETE FROM LIMITCONFIG WHERE gmts = 180 AND age = 16",
                "DELETE FROM CRMSTUB_TRANS_ITEM WHERE TRANS_ID IN (SELECT ID FROM CRMSTUB_TRANS WHERE STORE_CODE = CONCAT('M', :ID))",
                "DELETE FROM CRMSTUB_TRANS WHERE STORE_CODE = CONCAT('M', :ID)", "DELETE FROM SKTCRMCFG WHERE ID = :ID", "DELETE FROM CRMSTUB_USER WHERE USER_ID = CONCAT('U', :ID)",
                "DELETE FROM CRMSTUB_SESSION WHERE POS_ID = :SKTNO", "DELETE FROM CRMSTUB_MEMBER WHERE MEMBER_ID = :ID", "DELETE FROM CRMSTUB_COUPON WHERE MEMBER_ID = :ID",
                "DELETE FROM CRMJYBZ WHERE SKTNO = :SKTNO", "DELETE FROM POS_CRMREDO WHERE SKTNO = :SKTNO",
                "DELETE FROM POS_INTERFACE WHERE ID = 102 AND FDBH = -1 AND NAME = CONCAT('家电ERP', :ID)", "DELETE FROM JDERP_KC WHERE BMDM = CONCAT('D', :ID)",
                "DELETE FROM CX_TGD WHERE JLBH = CONCAT('', :ID)", "DELETE FROM POSPRIVOLIXCFG WHERE ID = :ID", "DELETE FROM POSO2OCFG WHERE SKTNO = :SKTNO", "DELETE FROM CX_YSD WHERE FDBH = :ID", "DELETE FROM CX_SPCX WHERE FDBH = :ID" })
            {
                // Each statement binds :ID and :SKTNO through Keys.
                Sql(sql);
            }
            // Must run last, since every Sql call above goes through shop.Db.
            shop.Dispose();
        }

        /// <summary>
        /// Parameter object that Sql and Rows bind to :ID and :SKTNO; statements needing other
        /// parameters call shop.Db directly with their own object.
        /// </summary>
        private object Keys => new { ID = Id, SKTNO = Till };

        /// <summary>
        /// Runs a statement with the shop's Id and till bound as :ID and :SKTNO.
        /// </summary>
        private void Sql(string sql) => shop.Db.ExecuteNonQuery(sql, Keys);

        /// <summary>
        /// Runs a query with the same bindings and returns its rows as an array.
        /// </summary>
        private DataRow[] Rows(string sql) => shop.Db.ExecuteTable(sql, Keys).Rows.Cast<DataRow>().ToArray();

        /// <summary>
        /// First column of the first row as an invariant-culture string; a query that finds no row
        /// throws IndexOutOfRangeException on the [0] index, which fails the test.
        /// </summary>
        private string One(string sql) => Convert.ToString(Rows(sql)[0][0], CultureInfo.InvariantCulture);

        /// <summary>
        /// Posts to an order route under the cyapi/pos/order/ prefix and returns the parsed answer.
        /// </summary>
        private JObject Post(string route, object param) => shop.Post(Route + route, param);

        /// <summary>
        /// Success means the answer's Code is "0"; the whole answer is the assertion message, so a
        /// failure shows the server's Msg.
        /// </summary>
        private static void Ok(JObject answer) => Assert.True((string)answer["Code"] == "0", answer.ToString());

        /// <summary>
        /// Checks only that Msg contains the fragment; a missing Msg becomes "", so the assertion
        /// fails with the answer text instead of throwing NullReferenceException.
        /// </summary>
        private static void Refused(JObject answer, string msg) => Assert.True(((string)answer["Msg"] ?? "").Contains(msg), answer.ToString());

        /// <summary>An order of the shop's till: its two goods (2 × 10.00, 1 × 5.00), paid 15.00 + 10.00, sold by the saler.</summary>
        private void Order(string orderNo, int jlbh, int status, int ddly = 1)
        {
            // Header with XSJE 25 = 20 + 5, the till's cashier Id as SKY and the given status and
            // order source.
            shop.Db.ExecuteNonQuery("INSERT INTO POS_ORDER (ORDERNO, SKTNO, JLBH, FDBH, JYLX, DDLY, DDGN, KSSJ, TJSJ, SKY, XSJE, STATUS, JZRQ) " +
                "VALUES (:ORDERNO, :SKTNO, :JLBH, :ID, 0, :DDLY, 0, NOW(), NOW(), :ID, 25, :STATUS, CURDATE())",
                new { ORDERNO = orderNo, SKTNO = Till, JLBH = jlbh, ID = Id, DDLY = ddly, STATUS = status });
            // Item GUIDs orderNo-1 and orderNo-2 are the keys that DutyFreeOrder's
            // POS_ORDER_FREETAX rows refer to.
            shop.Db.ExecuteNonQuery("INSERT INTO ORDER_ITEM (ORDERNO, SKTNO, JLBH, TCKT_INX, INX, SP_ID, BARCODE, CODE, LSDJ, XSSL, XSJE, ZKJE, YHJE, DEPTID, GUID) VALUES " +
                "(:ORDERNO, :SKTNO, :JLBH, 0, 1, :ID, CONCAT('B', :ID), CONCAT('A', :ID), 10, 2, 20, 0, 0, :ID, CONCAT(:ORDERNO, '-1')), " +
                "(:ORDERNO, :SKTNO, :JLBH, 0, 2, :ID + 1, CONCAT('B', :ID + 1), CONCAT('A', :ID + 1), 5, 1, 5, 0, 0, :ID, CONCAT(:ORDERNO, '-2'))",
                new { ORDERNO = orderNo, SKTNO = Till, JLBH = jlbh, ID = Id });
            // Pays of 15.00 on pay method Id and 10.00 on Id+1, summing to the header's 25.00.
            shop.Db.ExecuteNonQuery("INSERT INTO ORDER_PAY (ORDERNO, SKTNO, JLBH, SKFS, SKJE, YYJE) VALUES (:ORDERNO, :SKTNO, :JLBH, :ID, 15, 0), (:ORDERNO, :SKTNO, :JLBH, :ID + 1, 10, 0)",
                new { ORDERNO = orderNo, SKTNO = Till, JLBH = jlbh, ID = Id });
            // Saler Id+1 for sub-ticket 0, the only sub-ticket the items use.
            shop.Db.ExecuteNonQuery("INSERT INTO ORDER_PERSON (ORDERNO, SKTNO, JLBH, TCKT_INX, YYY, DEPTID) VALUES (:ORDERNO, :SKTNO, :JLBH, 0, :ID + 1, :ID)",
                new { ORDERNO = orderNo, SKTNO = Till, JLBH = jlbh, ID = Id });
        }

        /// <summary>The till on the CRM's stand-in (stubs/CrmServer, as CrmTests sets it up).</summary>
        private void Crm()
        {
            // URL holds host:port without a scheme; the store code M+Id and user U+Id are the keys
            // the CRMSTUB tables and Dispose use.
            shop.Db.ExecuteNonQuery("INSERT INTO SKTCRMCFG (ID, SKTNO, MDDM, CRMUSER, CRMPASSWD, SHDM, MDID, URL) VALUES (:ID, :SKTNO, CONCAT('M', :ID), CONCAT('U', :ID), 'pw', 'S1', :ID, :URL)",
                new { ID = Id, SKTNO = Till, URL = CrmAddr });
            // CRM login row whose user and password match the till configuration above.
            Sql("INSERT INTO CRMSTUB_USER (USER_ID, PASSWD) VALUES (CONCAT('U', :ID), 'pw')");
        }

        /// <summary>
        /// A duty-free till (CAN_MS) and store: the free-tax limits, one goods category, the departure port (CUSTOMSPORT 903) and the
        /// store's port config, and the traveller's two flights on the ZHX replacement, tomorrow and the day after.
        /// </summary>
        private void DutyFree()
        {
            // Turns the till into a duty-free one.
            Sql("UPDATE VELLAVAN SET CAN_MS = 1 WHERE SKTNO = :SKTNO");
            // Clears all limits first so that the single row inserted next is the one the routes
            // read.
            Sql("DELETE FROM LIMITCONFIG");
            // Sets the 100000 amount limits; the quota test reads unUseTaxMoney 99980.3 = 100000 −
            // 19.7 from them.
            Sql("INSERT INTO LIMITCONFIG (gmjexz, age, sqzxe, bsgmcs, wsgmcs, kmsje, gmts) VALUES (100000, 16, 100000, 0, 0, 0, 180)");
            // XGSL 3 allows three pieces in category L+Id: checkgoodsfreetax accepts 1 + 2 = 3
            // pieces and refuses 3 + 1 = 4.
            Sql("INSERT INTO MSSPLB (MS_SPLB, MS_LBMC, XGSL, XGZL) VALUES (CONCAT('L', :ID), '化妆品', 3, 0)");
            // Row Id (type 903) supplies the departure customs name 美兰+Id that appears as LDKA and
            // departureCustoms, and CONTENT4 P+Id matches the trips' DEPPORT; row Id+1 (type 904)
            // is the one LDKACONFIG points at.
            Sql("INSERT INTO CUSTOMSPORT (ID, LX, NAME, CNAME, CONTENT, CONTENT1, CONTENT3, CONTENT4) VALUES " +
                "(:ID, 903, 'HAK', '美兰机场', CONCAT('美兰', :ID), '提货点', 'HAK', CONCAT('P', :ID)), (:ID + 1, 904, '海关', '海关', '6401', '', '', '')");
            // Links the store to port row Id and, through ZGCUSTPORTID, to row Id+1.
            Sql("INSERT INTO LDKACONFIG (FDBH, LDKAID, ZGCUSTPORTID, KACUSTPORTID, LIMITTIME) VALUES (:ID, :ID, :ID + 1, '6402', 0)");
            // Flight F1+Id tomorrow to PEK and F2+Id the day after to SHA, both departing from
            // P+Id; the certificate is bound to F1 first and the flight-change test moves it to
            // F2.
            shop.Db.ExecuteNonQuery("INSERT INTO ZHX_TRIP (CERTNO, LEAVETYPE, TRAVELNO, TRAVELDATE, CERTTYPE, PASNAME, TRAVELCABIN, DEPPORT, ARRPORT) VALUES " +
                "(:CERT, 'flt', CONCAT('F1', :ID), :D1, '1', '旅客', 'Y', CONCAT('P', :ID), 'PEK'), (:CERT, 'flt', CONCAT('F2', :ID), :D2, '1', '旅客', 'Y', CONCAT('P', :ID), 'SHA')",
                new { CERT = Cert, ID = Id, D1 = Day(1), D2 = Day(2) });
        }

        /// <summary>A finished duty-free order of the till (ddly 23) whose two goods are sold free of tax (20.00 and 5.00).</summary>
        private string DutyFreeOrder(int jlbh)
        {
            // For example, jlbh 8 gives "D8-"+Id, the number the lock-release test uses when it
            // deletes the items.
            string orderNo = "D" + jlbh + "-" + Id;
            // Status 1 (finished) with order source 23, the ddly every duty-free route is posted
            // with.
            Order(orderNo, jlbh, 1, 23);
            shop.Db.ExecuteNonQuery("UPDATE POS_ORDER SET BJ_FREETAX = 1 WHERE ORDERNO = :ORDERNO", new { ORDERNO = orderNo });
            // Free-tax amounts 20 + 5 = 25 become the sale's N_TOTALPRICES 25.00 and the quota's
            // taxedMoney 25; the piece counts 2 + 1 = 3 give hasBuyCount 3.
            shop.Db.ExecuteNonQuery("INSERT INTO POS_ORDER_FREETAX (ORDERNO, GUID, SP_ID, TAXAMOUNT, TAXFREEAMOUNT, MS_SPDL, XSSL, FREETAX_SL, TAX_SL) VALUES " +
                "(:ORDERNO, CONCAT(:ORDERNO, '-1'), :ID, 0, 20, CONCAT('L', :ID), 2, 2, 0), (:ORDERNO, CONCAT(:ORDERNO, '-2'), :ID + 1, 0, 5, CONCAT('L', :ID), 1, 1, 0)",
                new { ORDERNO = orderNo, ID = Id });
            // Callers pass this number to Bind, ked, edch and cancelinventorylock.
            return orderNo;
        }

        /// <summary>
        /// Binds the traveller Cert to the order; the phone P+Id is what querycustomertrip later
        /// finds the trip by.
        /// </summary>
        private JObject Bind(string orderNo) => Post("bindidentity", new { storeCode = Store, ddly = "23", sktno = Till, orderNo, leaveType = 0, passengerName = "旅客",
            nationality = "CHN", birthday = "1990-01-01", idType = 1, idNo = Cert, local = "1", phone = "P" + Id });

        /// <summary>
        /// Reads the quota a certificate has used, under the kab prefix instead of the order
        /// prefix.
        /// </summary>
        private JObject Quota(string idNo) => shop.Post("cyapi/pos/kab/qryquotaused", new { storeCode = Store, sktno = Till, idNo, idType = 1 });

        /// <summary>
        /// Money is in cents: price 1000 is 10.00 and amount 2000 = 2 × 1000, so the lines total
        /// (2000 + 500) / 100 = 25.00 once saved.
        /// </summary>
        private object Goods => new[] {
            new { id = Id, inx = 1, tickInx = 0, barcode = "B" + Id, code = "A" + Id, count = 2, price = 1000, amount = 2000, discount = 0, deptId = Id },
            new { id = Id + 1, inx = 2, tickInx = 0, barcode = "B" + (Id + 1), code = "A" + (Id + 1), count = 1, price = 500, amount = 500, discount = 0, deptId = Id } };

        /// <summary>
        /// 1500 + 1000 = 2500 cents, matching totalMoney.
        /// </summary>
        private object Pays => new[] { new { id = Id.ToString(), type = "1", money = 1500 }, new { id = (Id + 1).ToString(), type = "2", money = 1000 } };

        /// <summary>
        /// The partner order carries no goods; its line comes from the ZL_WLDWMX mapping.
        /// </summary>
        [Fact]
        public void SavePosOrderSavesAPartnersOrderAsTheTillsSaleRecordOnce()
        {
            // Maps partner code W+Id to the till, department, goods Id, saler Id+1 and cashier Id.
            Sql("INSERT INTO ZL_WLDWMX (CODE, SKTNO, DEPTID, SP_ID, YYR, SKY) VALUES (CONCAT('W', :ID), :SKTNO, :ID, :ID, :ID + 1, :ID)");
            // Maps the partner's pay ids 1 and 2 to the ERP pay methods Id and Id+1.
            Sql("INSERT INTO ZL_SKFS (CODE, SKFS, ERP_SKFS) VALUES (CONCAT('W', :ID), 1, :ID), (CONCAT('W', :ID), 2, :ID + 1)");
            // Amounts in cents: SaleMoney 2500 is saved as 25.00 and the pays 1500 and 1000 as
            // 15.00 and 10.00.
            var order = new { OrderNo = "W" + Id, CashierNo = Till, SaleMoney = 2500, TranNum = 1,
                PayList = new[] { new { PayMoney = 1500, ThreePayId = 1 }, new { PayMoney = 1000, ThreePayId = 2 } } };
            Ok(Post("SavePosOrder", order));

            // Expects record 1, the TranNum posted, with the cashier Id as SKY.
            Assert.Equal("1|25.00|S1|" + Id, One("SELECT CONCAT(JLBH, '|', XSJE, '|', LBDM, '|', SKY) FROM XSJL WHERE SKTNO = :SKTNO AND WBBH = CONCAT('W', :ID)"));
            // The whole 25.00 lands on the single mapped goods Id.
            Assert.Equal(Id + "|25.00", One("SELECT CONCAT(SP_ID, '|', XSJE) FROM XSJLC WHERE SKTNO = :SKTNO"));
            Assert.Equal(new[] { "15.00", "10.00" }, Rows("SELECT SKJE FROM XSJLM WHERE SKTNO = :SKTNO ORDER BY SKFS").Select(r => Convert.ToString(r[0], CultureInfo.InvariantCulture)));
            // The saler comes from the mapping row, Id+1.
            Assert.Equal((Id + 1).ToString(), One("SELECT YYY FROM XSJLT WHERE SKTNO = :SKTNO"));

            // The same order number posted again is refused, so the till records it only once.
            Refused(Post("SavePosOrder", order), "W" + Id + ":该小票号已经存在");
            // An empty order number is refused before anything is written.
            Refused(Post("SavePosOrder", new { OrderNo = "", CashierNo = Till, SaleMoney = 2500, TranNum = 1 }), "没有传入订单号");
        }

        /// <summary>
        /// The same order resent with another flowNo gets the first record back and no new row.
        /// </summary>
        [Fact]
        public void SaveOrderWritesTheSaleRecordInVersion801And105AndAnswersAResentOrderWithItsRecord()
        {
            // Version 801 till sale (ddly 1), record 1, with the cent-valued Goods and Pays.
            var sale = new { version = "801", storeCode = Store, storeId = Store, ddly = 1, orderNo = "V801-" + Id, cashierNo = Till, flowNo = 1,
                saleTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), jzrq = Day(0), totalMoney = 2500, totalCount = "3", personID = Id.ToString(), checkFlow = 1,
                goodsList = Goods, payList = Pays, salerInfoList = new[] { new { tickInx = 0, personId = Id + 1, personCode = "Y" + Id, personDeptId = Id.ToString() } } };
            JObject saved = Post("saveorder", sale);
            Ok(saved);
            // The answer names the record the order was saved as.
            Assert.Equal(1, (int)saved["Data"]["flowNo"]);
            Assert.Equal("25.00", One("SELECT XSJE FROM XSJL WHERE SKTNO = :SKTNO AND JLBH = 1"));
            // The pay split per record sums to the 25.00 sale.
            Assert.Equal("25.00", One("SELECT SUM(SKJE) FROM XSJLC_SKFS WHERE SKTNO = :SKTNO AND JLBH = 1"));
            // ORDERTOXSJL links the order number to record 1, the record a resend is answered
            // with.
            Assert.Equal("1", One("SELECT JLBH FROM ORDERTOXSJL WHERE ORDERNO = CONCAT('V801-', :ID)"));
            // Every field is copied from the first post except flowNo, which is changed to 9.
            JObject again = Post("saveorder", new { sale.version, sale.storeCode, sale.storeId, sale.ddly, sale.orderNo, sale.cashierNo, flowNo = 9, sale.saleTime,
                sale.jzrq, sale.totalMoney, sale.totalCount, sale.personID, sale.checkFlow, sale.goodsList, sale.payList, sale.salerInfoList });
            Ok(again);
            // Still record 1, not 9.
            Assert.Equal(1, (int)again["Data"]["flowNo"]);
            // One XSJL row proves the resend wrote nothing.
            Assert.Equal("1", One("SELECT COUNT(*) FROM XSJL WHERE SKTNO = :SKTNO"));

            // A deposit till (ddly 2) names its store by department code; goods that carry their department id need no lookup.
            Sql("UPDATE BM SET BMDM = CONCAT('D', :ID) WHERE DEPTID = :ID");
            // Empty payment split for each goods line.
            var split = new object[0];
            // Record 4 is posted as the deposit till's sale, with the shop's cashier as personID.
            Ok(Post("saveorder", new { sale.version, storeCode = "D" + Id, ddly = 2, orderNo = "BK-" + Id, sale.cashierNo, flowNo = 4, sale.saleTime, sale.jzrq, sale.totalMoney,
                sale.totalCount, personID = shop.Cashier, sale.checkFlow, sale.payList, sale.salerInfoList, goodsList = new[] {
                new { id = Id, inx = 1, count = 2, price = 1000, amount = 2000, deptId = Id, goodsPamentDataList = split },
                new { id = Id + 1, inx = 2, count = 1, price = 500, amount = 500, deptId = Id, goodsPamentDataList = split } } }));
            // Saved as record 4 with the same 25.00 total.
            Assert.Equal("25.00", One("SELECT XSJE FROM XSJL WHERE SKTNO = :SKTNO AND JLBH = 4"));

            // Version 105 of a till's own sale (ddly 1) is a duty-free store's (FDLXDM 2).
            Sql("UPDATE FDDEF SET FDLXDM = 2 WHERE FDBH = :ID");
            // Record 2 posted as version 105, which also writes the POS_ORDER rows.
            Ok(Post("saveorder", new { version = "105", sale.storeCode, sale.storeId, sale.ddly, orderNo = "V105-" + Id, sale.cashierNo, flowNo = 2, sale.saleTime,
                sale.jzrq, sale.totalMoney, sale.totalCount, sale.personID, sale.checkFlow, sale.goodsList, sale.payList, sale.salerInfoList }));
            // The order header carries the record number 2 and the 25.00 total.
            Assert.Equal("2|25.00", One("SELECT CONCAT(JLBH, '|', XSJE) FROM POS_ORDER WHERE ORDERNO = CONCAT('V105-', :ID)"));
            // One ORDER_ITEM row for each of the two goods lines.
            Assert.Equal("2", One("SELECT COUNT(*) FROM ORDER_ITEM WHERE ORDERNO = CONCAT('V105-', :ID)"));
            // PROCPOS_ORDER makes the order the till's sale record 2.
            Assert.Equal("V105-" + Id + "|2", One("SELECT CONCAT(WBBH, '|', (SELECT COUNT(*) FROM XSJLC C WHERE C.SKTNO = X.SKTNO AND C.JLBH = 2)) FROM XSJL X WHERE SKTNO = :SKTNO AND JLBH = 2"));

            // An empty version is refused before the store is looked up.
            Refused(Post("saveorder", new { version = "", storeCode = Store }), "版本号[version]不能为空");
        }

        /// <summary>
        /// Card details posted in yhkList are kept as ORDER_PAYMENT_DETAIL rows.
        /// </summary>
        [Fact]
        public void SaveOrder105KeepsTheCardPaymentDetail()
        {
            // Version 105 is posted for a store whose FDLXDM is 2, as in the test above.
            Sql("UPDATE FDDEF SET FDLXDM = 2 WHERE FDBH = :ID");
            // The card line pays 1000 cents on pay method Id+1, with the card number 6222+Id and
            // the serial L+Id.
            Ok(Post("saveorder", new { version = "105", storeCode = Store, storeId = Store, ddly = 1, orderNo = "C105-" + Id, cashierNo = Till, flowNo = 3,
                saleTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), jzrq = Day(0), totalMoney = 2500, totalCount = "3", personID = Id.ToString(), checkFlow = 1,
                goodsList = Goods, payList = Pays, yhkList = new[] { new { id = (Id + 1).ToString(), money = 1000, payno = "6222" + Id, jylsh = "L" + Id } } }));
            // Saved as 10.00 together with the card number and the serial.
            Assert.Equal("10|6222" + Id + "|L" + Id, One("SELECT CONCAT(SKJE, '|', KH, '|', LSH) FROM ORDER_PAYMENT_DETAIL WHERE ORDERNO = CONCAT('C105-', :ID)"));
        }

        /// <summary>
        /// Posts an order already stored in POS_ORDER to the site configured in POS_INTERFACE 1,
        /// which saves it as a sale record.
        /// </summary>
        [Fact]
        public void SaveOrderTestPostsAFinishedOrderToTheSitesSaveOrder()
        {
            // Interface 1 points at the started site itself, with the trailing slash removed from
            // its address; VAL1 801 is the version the saveorder call uses.
            shop.Db.ExecuteNonQuery("INSERT INTO POS_INTERFACE (ID, FDBH, NAME, APPKEY, APPSECRET, URL, VAL1, VAL2) VALUES (1, :ID, '线上服务', CONCAT('K', :ID), CONCAT('S', :ID), :URL, '801', '1')",
                new { ID = Id, URL = Shop.Site.TrimEnd('/') });
            // Finished order (status 1) with record 5.
            Order("T-" + Id, 5, 1);
            Ok(Post("saveorder_test", new { StoreCode = Store, OrderNo = "T-" + Id, Ddly = 1 }));
            // Record 5 carries the order's 25.00 and the cashier Id.
            Assert.Equal("25.00|" + Id, One("SELECT CONCAT(XSJE, '|', SKY) FROM XSJL WHERE SKTNO = :SKTNO AND JLBH = 5"));
            // The lines come in INX order: 2 × 10.00 and 1 × 5.00.
            Assert.Equal("20.00,5.00", One("SELECT GROUP_CONCAT(XSJE ORDER BY INX) FROM XSJLC WHERE SKTNO = :SKTNO AND JLBH = 5"));

            // An order number with no POS_ORDER row is refused.
            Refused(Post("saveorder_test", new { StoreCode = Store, OrderNo = "X-" + Id, Ddly = 1 }), "未找到此订单");
        }

        /// <summary>
        /// saveorder_10 takes its amounts as decimal strings, not cents, and its record number as
        /// jlbh.
        /// </summary>
        [Fact]
        public void SaveOrder10SavesTheOrderWithItsSaleRecord()
        {
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Record 3, with one sub-ticket for saler Id+1 and its two goods lines; 20.00 + 5.00 =
            // 25.00 and 15.00 + 10.00 = 25.00.
            Ok(Post("saveorder_10", new { storeCode = Store, ddly = "1", sktno = Till, jlbh = "3", orderNo = "S10-" + Id, ddlx = "0", serverBillId = "0", orderTime = now, orderBeginTime = now,
                casherInfo = new { personId = Id, personCode = shop.Cashier },
                totalAmount = "25.00", totalDiscount = "0", totalCount = "3", status = "1",
                subTickets = new[] { new { deptId = Id, tcktInx = "0", personInfo = new { personId = Id + 1, personCode = "Y" + Id }, goodsList = new[] {
                    new { id = Id.ToString(), code = "A" + Id, barcode = "B" + Id, price = "10.00", saleCount = "2", saleMoney = "20.00", discount = "0", deptId = Id.ToString(), inx = 1 },
                    new { id = (Id + 1).ToString(), code = "A" + (Id + 1), barcode = "B" + (Id + 1), price = "5.00", saleCount = "1", saleMoney = "5.00", discount = "0", deptId = Id.ToString(), inx = 2 } } } },
                payList = new[] { new { payCode = Id, payName = "现金", payAmount = "15.00" }, new { payCode = Id + 1, payName = "银行卡", payAmount = "10.00" } } }));
            // The posted jlbh 3 becomes the header's record number.
            Assert.Equal("3|25.00", One("SELECT CONCAT(JLBH, '|', XSJE) FROM POS_ORDER WHERE ORDERNO = CONCAT('S10-', :ID)"));
            // Pays ordered by SKFS, so Id comes before Id+1.
            Assert.Equal("15.00,10.00", One("SELECT GROUP_CONCAT(SKJE ORDER BY SKFS) FROM ORDER_PAY WHERE ORDERNO = CONCAT('S10-', :ID)"));
            // The sale record 3 holds 25.00 over two lines.
            Assert.Equal("25.00|2", One("SELECT CONCAT(XSJE, '|', (SELECT COUNT(*) FROM XSJLC C WHERE C.SKTNO = X.SKTNO AND C.JLBH = 3)) FROM XSJL X WHERE SKTNO = :SKTNO AND JLBH = 3"));

            // An empty store code is refused first.
            Refused(Post("saveorder_10", new { storeCode = "" }), "分店编号[storeCode]不能为空");
        }

        /// <summary>
        /// The offline upload is posted in cents under the upload route's own field names.
        /// </summary>
        [Fact]
        public void TheOnlineSiteSavesAnUploadedOfflineOrderAndRefusesToUploadItself()
        {
            // Record 6, 2500 cents in total, split over goods 2000 + 500 and pays 1500 + 1000.
            var ticket = new { StoreCode = Store, VellavanNo = Till, Jlbh = 6, OrderNo = "F-" + Id, Ddly = 1, TotalMoney = 2500, SaleMoney = 2500, TotalSKJE = 2500,
                SKYInfo = new { PersonId = Id },
                GoodsList = new[] { new { Id, Code = "A" + Id, Price = 1000, SaleCount = 2, SaleMoney = 2000, DeptId = Id },
                    new { Id = Id + 1, Code = "A" + (Id + 1), Price = 500, SaleCount = 1, SaleMoney = 500, DeptId = Id } },
                PayList = new[] { new { PayCode = Id, PayAmount = 1500 }, new { PayCode = Id + 1, PayAmount = 1000 } } };
            Ok(Post("saveofflineorder", ticket));
            // Saved as 25.00 on record 6.
            Assert.Equal("6|25.00", One("SELECT CONCAT(JLBH, '|', XSJE) FROM POS_ORDER WHERE ORDERNO = CONCAT('F-', :ID)"));
            Assert.Equal("15.00,10.00", One("SELECT GROUP_CONCAT(SKJE ORDER BY SKFS) FROM ORDER_PAY WHERE ORDERNO = CONCAT('F-', :ID)"));
            // The sale record names the offline order as its WBBH.
            Assert.Equal("F-" + Id, One("SELECT WBBH FROM XSJL WHERE SKTNO = :SKTNO AND JLBH = 6"));
            // An empty order number is refused.
            Refused(Post("saveofflineorder", new { StoreCode = Store, OrderNo = "" }), "订单编号[orderNo]不能为空");

            // Upload request for this till.
            var upload = new { storeCode = Store, ddly = "1", sktno = Till };
            // Without a POS_INTERFACE 1 row the upload is refused as misconfigured.
            Refused(Post("uploadofflineorder", upload), "线上服务配置错误");
            // Adds interface 1 so that the next refusal comes from the offline check instead.
            Sql("INSERT INTO POS_INTERFACE (ID, FDBH, NAME, APPKEY, APPSECRET, URL) VALUES (1, :ID, '线上服务', CONCAT('K', :ID), CONCAT('S', :ID), 'http://127.0.0.1')");
            // Only a till's offline server (isOffline Y) uploads; the started site is the online one.
            Refused(Post("uploadofflineorder", upload), "非脱机服务");
        }

        /// <summary>
        /// Runs a duty-free sale through its life: bind, lock the quota (ked), change the flight,
        /// then rescind (edch), checking the quota after each step.
        /// </summary>
        [Fact]
        public void ATravellerIsBoundTheSaleUsesTheQuotaTheFlightChangesAndTheSaleIsRescinded()
        {
            // Duty-free till, limits, ports and trips.
            DutyFree();
            // Order D7-Id.
            string orderNo = DutyFreeOrder(7);
            JObject bound = Bind(orderNo);
            Ok(bound);
            // Nothing is counted against the quota until ked.
            Assert.Equal("0", (string)bound["Data"]["taxedMoney"]);
            // The certificate row takes the first trip F1 (tomorrow), the port name 美兰+Id as LDKA
            // and the trip's departure port P+Id as CFD.
            Assert.Equal("F1" + Id + "|" + Day(1) + "|美兰" + Id + "|P" + Id,
                One("SELECT CONCAT(HBH, '|', DATE(LDSJ), '|', LDKA, '|', CFD) FROM POS_CERTIFICATEINFO WHERE ORDERNO = '" + orderNo + "'"));

            // Writes the HNKAB_SALE row for the order.
            Ok(Post("ked", new { storeCode = Store, ddly = "23", sktno = Till, orderNo }));
            // Status 0 with the 25.00 of free-tax amounts, on flight F1.
            Assert.Equal("25.00|0|F1" + Id, One("SELECT CONCAT(N_TOTALPRICES, '|', STATUS, '|', VC_FLIGHTS) FROM HNKAB_SALE WHERE ORDERNO = '" + orderNo + "'"));
            JObject used = Quota(Cert);
            Ok(used);
            // 20 + 5 = 25 of free-tax money used.
            Assert.Equal("25", (string)used["Data"]["taxedMoney"]);
            Assert.Equal("1", (string)used["Data"]["buyTimes"]);
            // 2 + 1 = 3 pieces in category L+Id, the full XGSL allowance.
            Assert.Equal("3", (string)used["Data"]["goodsLimitInfos"].Single(g => (string)g["goodsType"] == "L" + Id)["hasBuyCount"]);

            // Moves the order from F1 tomorrow to F2 the day after, both of which are trips of the
            // traveller.
            Ok(Post("changeflightinfo", new { storeCode = Store, ddly = "23", sktno = Till, orderNo, passengerName = "旅客", idType = 1, idNo = Cert,
                flightNo = "F2" + Id, flightDate = Day(2), oldFlightNo = "F1" + Id, oldFlightDate = Day(1), leaveType = 0, orderList = new[] { new { orderNo } } }));
            // Both the certificate row and the sale row now name F2.
            Assert.Equal("F2" + Id, One("SELECT HBH FROM POS_CERTIFICATEINFO WHERE ORDERNO = '" + orderNo + "'"));
            Assert.Equal("F2" + Id, One("SELECT VC_FLIGHTS FROM HNKAB_SALE WHERE ORDERNO = '" + orderNo + "'"));
            // F9 is not among the traveller's trips, so the change is refused.
            Refused(Post("changeflightinfo", new { storeCode = Store, ddly = "23", sktno = Till, orderNo, passengerName = "旅客", idType = 1, idNo = Cert,
                flightNo = "F9" + Id, flightDate = Day(2), oldFlightNo = "F2" + Id, oldFlightDate = Day(2), leaveType = 0 }), "旅客没有此行程");

            // Rescinds the sale.
            Ok(Post("edch", new { storeCode = Store, ddly = "23", sktno = Till, orderNo }));
            // Status 2 marks the sale as rescinded.
            Assert.Equal("2", One("SELECT STATUS FROM HNKAB_SALE WHERE ORDERNO = '" + orderNo + "'"));
            // The rescinded sale no longer counts: taxedMoney is back to 0.
            Assert.Equal("0", (string)Quota(Cert)["Data"]["taxedMoney"]);

            // An empty certificate number is refused.
            Refused(Post("bindidentity", new { storeCode = Store, ddly = "23", sktno = Till, orderNo, idType = 1, idNo = "" }), "证件信息无效");
        }

        /// <summary>
        /// Releases a quota lock, checks goods against the category limit and finds a trip by
        /// phone.
        /// </summary>
        [Fact]
        public void ALockedSaleIsReleasedTheGoodsAreCheckedAgainstTheLimitsAndTheTripIsFoundByPhone()
        {
            // Same duty-free setup, with order D8-Id.
            DutyFree();
            string orderNo = DutyFreeOrder(8);
            Ok(Bind(orderNo));
            Ok(Post("ked", new { storeCode = Store, ddly = "23", sktno = Till, orderNo }));
            // Status 3 is set on the order before the lock is released.
            shop.Db.ExecuteNonQuery("UPDATE POS_ORDER SET STATUS = 3 WHERE ORDERNO = :ORDERNO", new { ORDERNO = orderNo });
            // An Action, so that the same lock row can be written again after the first release
            // removes it.
            Action lockSale = () => shop.Db.ExecuteNonQuery("INSERT INTO POS_CH_NEW (ORDERNO, FDBH, SKTNO, JLBH, BJ, FSCS, STATUS, QDTYPE, CZSJ, GUID) VALUES (:ORDERNO, :ID, :SKTNO, 8, 0, 0, 10, 0, NOW(), :ORDERNO)",
                new { ORDERNO = orderNo, ID = Id, SKTNO = Till });
            lockSale();
            // Releasing the lock rescinds the sale and moves the lock out of POS_CH_NEW.
            Ok(Post("cancelinventorylock", new { storeCode = Store, ddly = "23", sktno = Till, orderNo }));
            // The HNKAB sale is rescinded (status 2).
            Assert.Equal("2", One("SELECT STATUS FROM HNKAB_SALE WHERE ORDERNO = '" + orderNo + "'"));
            // The POS_CH_NEW row is gone, and SKTPOS_CH_NEW holds status 3 with its message.
            Assert.Equal("0|3|已冲红", One("SELECT CONCAT((SELECT COUNT(*) FROM POS_CH_NEW WHERE ORDERNO = '" + orderNo + "'), '|', STATUS, '|', MSG) FROM SKTPOS_CH_NEW WHERE ORDERNO = '" + orderNo + "'"));
            // A lock that can't be released (the order has no goods left) is reported, not answered as released.
            lockSale();
            // Removes the goods of D8-Id, so the second release has nothing to release.
            Sql("DELETE FROM ORDER_ITEM WHERE ORDERNO = CONCAT('D8-', :ID)");
            Refused(Post("cancelinventorylock", new { storeCode = Store, ddly = "23", sktno = Till, orderNo }), "冲红订单额度锁定错误");
            // An empty order number is refused.
            Refused(Post("cancelinventorylock", new { storeCode = Store, ddly = "23", orderNo = "" }), "订单号无效");

            // 1 piece of goods Id plus 2 of Id+1 is 3 pieces in category L+Id, within XGSL 3.
            var check = new { storeCode = Store, ddly = "23", sktno = Till, idType = 1, idNo = Cert, local = "1",
                goodsList = new[] { new { id = Id, saleCount = "1", saleMoney = "10.00" }, new { id = Id + 1, saleCount = "2", saleMoney = "10.00" } } };
            // Accepted as within the limits.
            Ok(Post("checkgoodsfreetax", check));
            // 3 + 1 = 4 pieces exceed the category's 3.
            JObject over = Post("checkgoodsfreetax", new { check.storeCode, check.ddly, check.sktno, check.idType, check.idNo, check.local,
                goodsList = new[] { new { id = Id, saleCount = "3", saleMoney = "30.00" }, new { id = Id + 1, saleCount = "1", saleMoney = "5.00" } } });
            // Refused with Code -1.
            Assert.Equal("-1", (string)over["Code"]);

            // Finds the traveller by certificate and the phone P+Id stored by Bind.
            JObject trip = Post("querycustomertrip", new { storeCode = Store, idNo = Cert, idType = 1, phone = "P" + Id });
            Ok(trip);
            // The first trip, F1, with the departure customs name from CUSTOMSPORT.
            Assert.Equal("F1" + Id, (string)trip["Data"]["flightNo"]);
            Assert.Equal("美兰" + Id, (string)trip["Data"]["departureCustoms"]);
            // Another phone finds no trip.
            Refused(Post("querycustomertrip", new { storeCode = Store, idNo = Cert, idType = 1, phone = "X" + Id }), "没有查到行程信息");
        }

        /// <summary>
        /// Queries, checks and post-verifies flights against the traveller's ZHX_TRIP rows, under
        /// the mhky prefix.
        /// </summary>
        [Fact]
        public void FlightsAreQueriedCheckedAndPostVerifiedOnTheTravellersTrips()
        {
            DutyFree();
            // Trip query for F1 tomorrow.
            var trip = new { storeCode = Store, sktno = Till, idNo = Cert, idType = 1, passengerName = "旅客", leaveType = 0, leaveDate = Day(1), flightNo = "F1" + Id };
            JObject found = shop.Post("cyapi/pos/mhky/querytripinfo", trip);
            Ok(found);
            // Flight, date, departure port P+Id and arrival PEK come from the first ZHX_TRIP row.
            Assert.Equal("F1" + Id + "|" + Day(1) + "|P" + Id + "|PEK",
                (string)found["Data"]["flightNo"] + "|" + (string)found["Data"]["flightDate"] + "|" + (string)found["Data"]["depPort"] + "|" + (string)found["Data"]["arrPort"]);
            // F1 on Day(1) is one of the trips.
            Ok(shop.Post("cyapi/pos/mhky/checktripinfo", trip));
            // F1 flies on Day(1), not Day(2), so the check is refused.
            Refused(shop.Post("cyapi/pos/mhky/checktripinfo", new { trip.storeCode, trip.sktno, trip.idNo, trip.idType, trip.passengerName, trip.leaveType, leaveDate = Day(2), trip.flightNo }),
                "旅客没有此行程");
            // An unknown certificate has no trips.
            Refused(shop.Post("cyapi/pos/mhky/querytripinfo", new { trip.storeCode, trip.sktno, idNo = "X" + Cert, trip.idType, trip.passengerName, trip.leaveType }), "未查到旅客行程");
            // An empty date and flight are refused as invalid.
            Refused(shop.Post("cyapi/pos/mhky/checktripinfo", new { trip.storeCode, trip.idNo, trip.idType, trip.passengerName, leaveDate = "", flightNo = "" }), "航班信息无效");

            // Post-verification of F2 on its yyyyMMdd date.
            var post = new { storeCode = Store, sktno = Till, orderNo = "P-" + Id, saleDate = Day(0), fltDate = Day(2).Replace("-", ""), fltNumber = "F2" + Id, pasNipp = Cert, pasName = "旅客" };
            JObject verified = shop.Post("cyapi/pos/mhky/sendpostverify", post);
            Ok(verified);
            // The flag Y confirms the flight.
            Assert.Equal("Y", (string)verified["Data"]["flag"]);
            // F1 on Day(2)'s date is not one of the traveller's flights.
            Refused(shop.Post("cyapi/pos/mhky/sendpostverify", new { post.storeCode, post.saleDate, post.fltDate, fltNumber = "F1" + Id, post.pasNipp }), "未查到旅客航班");
            // An empty passenger certificate is refused.
            Refused(shop.Post("cyapi/pos/mhky/sendpostverify", new { post.storeCode, post.saleDate, post.fltDate, post.fltNumber, pasNipp = "" }), "证件号无效");
        }

        /// <summary>
        /// Reports quota used from outside and bars a traveller, then reads both back through
        /// qryquotaused.
        /// </summary>
        [Fact]
        public void QuotaUsedIsReportedAndATravellerWithARecordIsBarred()
        {
            DutyFree();
            // Adds 19.70 to the certificate's used quota.
            var used = new { Jlbh = "U-" + Id, Sktno = Till, StoreId = Store, TradeType = "updateQuotaUsed", InterfaceId = "1", Data = new { VC_VISITORSID = Cert, N_AMOUNT = "19.70" } };
            Ok(shop.Post("cyapi/pos/kab/updatequotaused", used));
            JObject quota = Quota(Cert);
            Ok(quota);
            // 19.70 is read back as 19.7.
            Assert.Equal("19.7", (string)quota["Data"]["taxedMoney"]);
            // 100000 − 19.7 = 99980.3 left.
            Assert.Equal("99980.3", (string)quota["Data"]["unUseTaxMoney"]);

            // Marks Cert+"B" as a barred traveller.
            Ok(shop.Post("cyapi/pos/kab/shillegal", new { Jlbh = "I-" + Id, Sktno = Till, StoreId = Store, TradeType = "shillegal", InterfaceId = "1", Data = new { VC_VISITORSID = Cert + "B" } }));
            // The barred certificate's quota is refused.
            Refused(Quota(Cert + "B"), "此顾客为违规旅客");
            // An empty trade type is refused.
            Refused(shop.Post("cyapi/pos/kab/shillegal", new { StoreId = Store, TradeType = "" }), "交易类型无效");
            // Without N_AMOUNT the amount is refused.
            Refused(shop.Post("cyapi/pos/kab/updatequotaused", new { used.Jlbh, used.StoreId, used.TradeType, Data = new { VC_VISITORSID = Cert } }), "额度无效");
            // An empty certificate is refused.
            Refused(Quota(""), "证件信息无效");
        }

        /// <summary>
        /// Receiving copies the lines of prepared orders into the new order, each line keeping its
        /// source order number.
        /// </summary>
        [Fact]
        public void AReceivingOrderTakesTheLinesOfPreparedOrders()
        {
            Crm();
            // O1 and O2 are prepared (status 2); O3 is finished (status 1).
            Order("O1-" + Id, 11, 2);
            Order("O2-" + Id, 12, 2);
            Order("O3-" + Id, 13, 1);
            // The receiving order itself: record 10, DDGN 8, no amount yet, status 0.
            shop.Db.ExecuteNonQuery("INSERT INTO POS_ORDER (ORDERNO, SKTNO, JLBH, FDBH, JYLX, DDLY, DDGN, KSSJ, SKY, XSJE, STATUS) VALUES (:ORDERNO, :SKTNO, 10, :ID, 0, 1, 8, NOW(), :ID, 0, 0)",
                new { ORDERNO = "N-" + Id, SKTNO = Till, ID = Id });
            JObject received = Post("ReceiveOrder", new { storeCode = Store, ddly = "1", sktno = Till, jlbh = "10", orderNo = "N-" + Id, isNewOrder = "1",
                originalOrderLists = new[] { new { storeCode = Store, originalOrderNo = "O1-" + Id }, new { storeCode = Store, originalOrderNo = "O2-" + Id } } });
            Ok(received);
            // 2 × 25.00 = 50.00 from O1 and O2.
            Assert.Equal("50.00", (string)received["Data"]["totalAmount"]);
            // Four lines, two from each source order, in sub-ticket and line order.
            Assert.Equal("O1-" + Id + ",O1-" + Id + ",O2-" + Id + ",O2-" + Id,
                One("SELECT GROUP_CONCAT(ORDERNO_ORIGINAL ORDER BY TCKT_INX, INX) FROM ORDER_ITEM WHERE ORDERNO = CONCAT('N-', :ID)"));

            // Only a prepared (预结算, status 2) order can be received.
            Refused(Post("ReceiveOrder", new { storeCode = Store, ddly = "1", sktno = Till, orderNo = "N-" + Id,
                originalOrderLists = new[] { new { storeCode = Store, originalOrderNo = "O3-" + Id } } }), "订单不存在");
            // Without originalOrderLists the request is refused.
            Refused(Post("ReceiveOrder", new { storeCode = Store, orderNo = "N-" + Id }), "原始单号数据缺失");
        }

        /// <summary>
        /// One goods posted as barcode, count and price becomes a saved order and sale record in
        /// one call.
        /// </summary>
        [Fact]
        public void AFastTransactionSavesTheOrderAndAnswersTheTicket()
        {
            Crm();
            // 2 × 10.00 = 20.00, paid 15.00 + 5.00.
            var fast = new { storeCode = Store, ddly = "1", sktno = Till, ddlx = "0", operatorCode = shop.Cashier, operatorId = Id, inputBarcode = "B" + Id, goodsId = Id,
                personCode = "Y" + Id, personId = Id + 1, count = "2", goodsPrice = "10.00",
                payList = new[] { new { pay_mode = 1, pay_code = Id.ToString(), pay_amount = "15.00", pay_name = "现金" }, new { pay_mode = 1, pay_code = (Id + 1).ToString(), pay_amount = "5.00", pay_name = "银行卡" } } };
            JObject ticket = Post("fasttransaction", fast);
            Ok(ticket);
            // The answered total is 20.00.
            Assert.Equal("20.00", (string)ticket["Data"]["totalAmount"]);
            // The order number is generated by the route and read from the answer.
            string orderNo = (string)ticket["Data"]["orderNo"];
            // Saved as finished (status 1).
            Assert.Equal("1|20.00", One("SELECT CONCAT(STATUS, '|', XSJE) FROM POS_ORDER WHERE ORDERNO = '" + orderNo + "'"));
            Assert.Equal("15.00,5.00", One("SELECT GROUP_CONCAT(SKJE ORDER BY SKFS) FROM ORDER_PAY WHERE ORDERNO = '" + orderNo + "'"));
            // The sale record names the order as its WBBH.
            Assert.Equal("20.00", One("SELECT XSJE FROM XSJL WHERE WBBH = '" + orderNo + "'"));

            // A price of 0 is refused as an invalid amount.
            Refused(Post("fasttransaction", new { fast.storeCode, fast.ddly, fast.sktno, fast.ddlx, fast.operatorCode, goodsPrice = "0", fast.payList }), "金额无效");
        }

        /// <summary>
        /// A scanned pay (pay_mode 0, pay_type 12) is posted with the card number and the out-trade
        /// number.
        /// </summary>
        [Fact]
        public void AFastTransactionPaidByScanKeepsTheScannedPay()
        {
            Crm();
            Sql("INSERT INTO POSPRIVOLIXCFG (ID, IP, PORT, ERPCODE, IS_CLOUD, IS_TRANSFORMATION) VALUES (:ID, '127.0.0.1', '8096', 'E1', 1, 1)");
            Sql("INSERT INTO POSO2OCFG (SKTNO, PRIVOLIX_MCHID, ERPCODE) VALUES (:SKTNO, '', 'E1')");
            JObject ticket = Post("fasttransaction", new { storeCode = Store, ddly = "1", sktno = Till, ddlx = "0", operatorCode = shop.Cashier, operatorId = Id, inputBarcode = "B" + Id,
                goodsId = Id, personCode = "Y" + Id, personId = Id + 1, count = "2", goodsPrice = "10.00", payList = new[] {
                    new { pay_mode = 0, pay_type = "12", pay_code = (Id + 1).ToString(), pay_amount = "20.00", pay_name = "银行卡", pay_cardNo = "134567890123456789", outTradeNo = "OT" + Id } } });
            Ok(ticket);
            // The whole 20.00 stays on the one scanned pay.
            Assert.Equal("20.00", One("SELECT GROUP_CONCAT(SKJE) FROM ORDER_PAY WHERE ORDERNO = '" + (string)ticket["Data"]["orderNo"] + "'"));
        }

        /// <summary>
        /// Cancels a points purchase and a voucher purchase made with money, checking the member's
        /// points and the vouchers' balances on the CRM tables.
        /// </summary>
        [Fact]
        public void MoneyBoughtPointsAndVouchersAreCancelledOnTheCrm()
        {
            Crm();
            // Member Id holds 500 points.
            Sql("INSERT INTO CRMSTUB_MEMBER (MEMBER_ID, CODE, NAME, CENT, BALANCE, DATE_VALID) VALUES (:ID, CONCAT('C', :ID), '会员', 500, 0, '2099-12-31')");
            // Vouchers of 20 and 10.
            Sql("INSERT INTO CRMSTUB_COUPON (MEMBER_ID, VOUCHER_ID, NAME, BALANCE, DATE_VALID) VALUES (:ID, :ID, '券A', 20, '2099-12-31'), (:ID, :ID + 1, '券B', 10, '2099-12-31')");
            // The MONEY2CENT transaction bought 250 points for 25.
            Sql("INSERT INTO CRMSTUB_TRANS (ID, KIND, STATUS, STORE_CODE, POS_ID, MEMBER_ID, AMOUNT, CASH, CENT) VALUES (:ID, 'MONEY2CENT', 1, CONCAT('M', :ID), :SKTNO, :ID, 25, 25, 250)");
            // Pay methods of type 7 and type 8; the voucher cancellation saves a type 8 pay.
            Sql("INSERT INTO SKFS (CODE, NAME, TYPE, ZLCLFS, XSSX) VALUES (:ID + 7, '钱买分', 7, 0, 7), (:ID + 8, '钱买券', 8, 0, 8)");
            Order("CC-" + Id, 21, 0);
            Order("CV-" + Id, 22, 0);
            // The two orders start without pays, so the pays read back below are the ones the
            // cancellations write.
            Sql("DELETE FROM ORDER_PAY WHERE ORDERNO IN (CONCAT('CC-', :ID), CONCAT('CV-', :ID))");

            JObject cent = Post("ProcCancelMoneyToCent", new { storeCode = Store, orderNo = "CC-" + Id, originJLBH = Id, originSktno = Till, originMoney = "25.00" });
            Ok(cent);
            // The 25.00 paid is answered as the cash to return.
            Assert.Equal("25.00", (string)cent["Data"]["cashMoney"]);
            // The transaction becomes status 2 and the member keeps 500 − 250 = 250 points.
            Assert.Equal("2|250.00", One("SELECT CONCAT(T.STATUS, '|', M.CENT) FROM CRMSTUB_TRANS T, CRMSTUB_MEMBER M WHERE T.ID = :ID AND M.MEMBER_ID = :ID"));
            Assert.Equal("1", One("SELECT STATUS FROM POS_ORDER WHERE ORDERNO = CONCAT('CC-', :ID)"));
            // A pay of −25.00 and one of 25.00.
            Assert.Equal("-25.00,25.00", One("SELECT GROUP_CONCAT(P.SKJE ORDER BY P.SKJE) FROM ORDER_PAY P WHERE P.ORDERNO = CONCAT('CC-', :ID)"));
            // An empty originMoney is refused.
            Refused(Post("ProcCancelMoneyToCent", new { storeCode = Store, orderNo = "CC-" + Id, originMoney = "" }), "金额数据缺失");
            // The store's CRM code in place of its number fails the cancellation instead of answering success.
            Refused(Post("ProcCancelMoneyToCent", new { storeCode = "M" + Id, orderNo = "CC-" + Id, originMoney = "25.00" }), "操作出现程序错误");

            // Amounts in cents: 1500 of voucher Id and 1000 of voucher Id+1 are taken back.
            JObject voucher = Post("ProcCancelMoneyToVoucher", new { storeCode = Store, orderNo = "CV-" + Id, promotion_id = Id, total_amount = "25.00", card_list = new[] {
                new { id = Id, date_valid = "2099-12-31", name = "券A", cash_to_voucher = 1500, balance = 2000, memberId = Id },
                new { id = Id + 1, date_valid = "2099-12-31", name = "券B", cash_to_voucher = 1000, balance = 1000, memberId = Id } } });
            Ok(voucher);
            // 20 − 15 = 5.00 and 10 − 10 = 0.00 left.
            Assert.Equal("5.00,0.00", One("SELECT GROUP_CONCAT(BALANCE ORDER BY VOUCHER_ID) FROM CRMSTUB_COUPON WHERE MEMBER_ID = :ID"));
            // Finished with XSJE 0.00.
            Assert.Equal("1|0.00", One("SELECT CONCAT(STATUS, '|', XSJE) FROM POS_ORDER WHERE ORDERNO = CONCAT('CV-', :ID)"));
            // The positive pay is of type 8.
            Assert.Equal("8", One("SELECT S.TYPE FROM ORDER_PAY P, SKFS S WHERE P.SKFS = S.CODE AND P.ORDERNO = CONCAT('CV-', :ID) AND P.SKJE > 0"));
        }

        /// <summary>
        /// openOrder builds an order from goods codes; onlineticketbindvipid refuses a second
        /// member on the same order.
        /// </summary>
        [Fact]
        public void AnOrderIsOpenedFromTwoGoodsAndAnOnlineTicketIsBoundToAMemberOnce()
        {
            // Counts are sent as numbers and prices as strings: 2 × 10.00 + 1 × 5.00.
            JObject opened = Post("openOrder", new { operatorCode = shop.Cashier, sktno = Till, storeCode = Store, ddly = "1",
                subTickets = new[] { new { personCode = "Y" + Id, goods = new[] { new { code = "A" + Id, count = 2.0, price = "10.00" }, new { code = "A" + (Id + 1), count = 1.0, price = "5.00" } } } } });
            Ok(opened);
            Assert.Equal("25.00", (string)opened["Data"]["totalAmount"]);
            // Lines saved as 20.00 and 5.00.
            Assert.Equal("20.00,5.00", One("SELECT GROUP_CONCAT(XSJE ORDER BY INX) FROM ORDER_ITEM WHERE ORDERNO = '" + (string)opened["Data"]["orderNo"] + "'"));
            // Without subTickets the order is refused.
            Refused(Post("openOrder", new { operatorCode = shop.Cashier, sktno = Till, storeCode = Store, ddly = "1" }), "没有商品");

            // Finished order with record 31.
            Order("BV-" + Id, 31, 1);
            JObject bound = Post("onlineticketbindvipid", new { storeCode = Store, ddly = "1", sktno = Till, jlbh = "31", orderNo = "BV-" + Id, vipId = Id.ToString() });
            Ok(bound);
            // The member Id and the record 31 are stored for the order.
            Assert.Equal(Id + "|31", One("SELECT CONCAT(HYID, '|', JLBH) FROM ORDER_MEM_ADDCENT WHERE ORDERNO = CONCAT('BV-', :ID)"));
            // A second bind on the same order is refused.
            Refused(Post("onlineticketbindvipid", new { storeCode = Store, ddly = "1", orderNo = "BV-" + Id, vipId = Id.ToString() }), "不允许重复绑定会员");
            // An empty member id is refused.
            Refused(Post("onlineticketbindvipid", new { storeCode = Store, ddly = "1", orderNo = "BV-" + Id, vipId = "" }), "会员id无效");
        }

        /// <summary>
        /// A contract lists its child orders and their goods, and the three contract routes refuse
        /// their requests.
        /// </summary>
        [Fact]
        public void SalesContractsAreListedAndTheContractRoutesAnswerTheirFailure()
        {
            Order("H-" + Id, 41, 1);
            Order("H1-" + Id, 42, 1);
            Order("H2-" + Id, 43, 1);
            // H1 and H2 become children of H with an end time set; H is the order that POS_XSHT
            // names.
            Sql("UPDATE POS_ORDER SET PARENTORDERNO = CONCAT('H-', :ID), JSSJ = NOW() WHERE ORDERNO IN (CONCAT('H1-', :ID), CONCAT('H2-', :ID))");
            // Contract C+Id over order H for 25.00, status 2.
            Sql("INSERT INTO POS_XSHT (XSHTH, ORDERNO, DDJE, ZKJE, STATUS, YFJE) VALUES (CONCAT('C', :ID), CONCAT('H-', :ID), 25, 0, 2, 0)");
            JObject one = Post("getXSHT", new { storeCode = Store, xshth = "C" + Id });
            Ok(one);
            // Exactly one contract is answered.
            JToken contract = one["Data"]["data"].Single();
            // The child orders in name order.
            Assert.Equal(new[] { "H1-" + Id, "H2-" + Id }, contract["orderList"].Select(o => (string)o["orderNo"]).OrderBy(o => o));
            // Two goods entries.
            Assert.Equal(2, contract["goodsList"].Count());
            // Lists today's contracts in one page of up to 500.
            JObject listed = Post("getXSHT", new { storeCode = Store, beginTime = Day(0) + " 00:00:00", endTime = Day(0) + " 23:59:59", pageNo = 1, pageSize = 500 });
            Ok(listed);
            Assert.Contains(listed["Data"]["data"], c => (string)c["xshth"] == "C" + Id);
            // A store code alone is refused.
            Refused(Post("getXSHT", new { storeCode = Store }), "参数不正确");

            Refused(Post("saveContract", new { aName = "甲", bName = "乙" }), "保存合同失败");
            Refused(Post("getContractList", new { status = "1" }), "合同查询失败");
            Refused(Post("getContract", new { contractId = "C" + Id }), "合同查询失败");
        }

        /// <summary>
        /// Changes an order's status by record number and its accounting date by order number.
        /// </summary>
        [Fact]
        public void ModifiedDatesAndStatusesFindTheOrderWithoutAProjectToApplyThem()
        {
            Order("M-" + Id, 51, 1);
            // Record 51 is found by its number (isTradeNo 0).
            Ok(Post("updataorderstatus", new { storeId = Store, cashierNo = Till, orderNum = 51, isTradeNo = 0, status = 2 }));
            // Record 59 does not exist, and the message names it.
            Refused(Post("updataorderstatus", new { storeId = Store, cashierNo = Till, orderNum = 59, isTradeNo = 0 }), "未查到此交易信息59");
            Ok(Post("modifyorderjzrq", new { version = "801", storeCode = Store, orderList = new[] { new { orderNo = "M-" + Id, jzrq = Day(0) } } }));
            // An empty orderList is refused.
            Refused(Post("modifyorderjzrq", new { version = "801", storeCode = Store }), "订单信息[orderList]不能为空");
        }

        /// <summary>
        /// Appliance stock comes from the ERP interface 102 and group-buy goods from interface 2,
        /// both at PlatformUrl.
        /// </summary>
        [Fact]
        public void ApplianceStockAndAGroupBuyVouchersGoodsComeFromThePlatform()
        {
            // Interface 102 with FDBH −1 has a fixed key, so any existing row is removed before
            // this test's one is inserted.
            Sql("DELETE FROM POS_INTERFACE WHERE ID = 102 AND FDBH = -1");
            shop.Db.ExecuteNonQuery("INSERT INTO POS_INTERFACE (ID, FDBH, NAME, APPKEY, APPSECRET, URL, VAL1) VALUES (102, -1, CONCAT('家电ERP', :ID), 'POSKEY', 'POSSECRET', :URL, 'BFERP')",
                new { ID = Id, URL = PlatformUrl });
            // Stock in department D+Id: goods Id holds 5 in the sales department and 20 in the
            // distribution centre, goods Id+1 holds 1 and 3.
            Sql("INSERT INTO JDERP_KC (BMDM, SPCODE, SPJX, CKDD, XSBMKC, PSZXKC) VALUES (CONCAT('D', :ID), CONCAT('A', :ID), 1, CONCAT('K', :ID), 5, 20), " +
                "(CONCAT('D', :ID), CONCAT('A', :ID + 1), 2, CONCAT('K', :ID), 1, 3)");
            // A paid order (status 3) to deliver from the warehouse holds 2 of the first goods.
            Order("J-" + Id, 61, 3);
            // The order's lines are of model 1, the model of the first goods.
            Sql("UPDATE ORDER_ITEM SET SPJX = 1 WHERE ORDERNO = CONCAT('J-', :ID)");
            // The order is delivered from warehouse K+Id, the ckdd that is queried.
            Sql("INSERT INTO POS_ORDER_DELIVERY (ORDERNO, FDBH, CKBM) VALUES (CONCAT('J-', :ID), :ID, CONCAT('K', :ID))");
            JObject stock = Post("getJDGoodStock", new { storeCode = Store, ckdd = "K" + Id, List = new[] {
                new { BMDM = "D" + Id, SPCODE = "A" + Id, SPJX = 1 }, new { BMDM = "D" + Id, SPCODE = "A" + (Id + 1), SPJX = 2 } } });
            Ok(stock);
            // The order's 2 pieces of goods Id appear as payedCount; goods Id+1 has none.
            Assert.Equal(new[] { "5|20|2|2", "1|3|0|0" }, stock["Data"]["list"].Select(g =>
                (string)g["xsbmkc"] + "|" + (string)g["pszxkc"] + "|" + (string)g["payedCount"] + "|" + (string)g["openCount"]));
            // The platform answers the appliance refund lookup with its refusal.
            Refused(Post("getJDSALEDDSQTK", new { ORDERNO = "J-" + Id }), "不支持的操作[BFERP/GetJDSALEDDSQTK]");

            Crm();
            shop.Db.ExecuteNonQuery("INSERT INTO POS_INTERFACE (ID, FDBH, NAME, APPKEY, APPSECRET, URL, VAL1) VALUES (2, :ID, '团购单', 'POSKEY', 'POSSECRET', :URL, 'ERP'), " +
                "(101, :ID, '促销服务', 'POSKEY', 'POSSECRET', :URL, 'CXSRV')", new { ID = Id, URL = PlatformUrl });
            // Group buy Id: 2 of goods Id at 8 (list price 10) and 1 of goods Id+1 at 5; CONCAT
            // turns Id into the JLBH string.
            Sql("INSERT INTO CX_TGD (JLBH, FDBH, SP_ID, LSDJ, TGDJ, XSSL) VALUES (CONCAT('', :ID), :ID, :ID, 10, 8, 2), (CONCAT('', :ID), :ID, :ID + 1, 5, 5, 1)");
            // Empty order G with record 62 and status 0, for the group buy to fill.
            Sql("INSERT INTO POS_ORDER (ORDERNO, SKTNO, JLBH, FDBH, JYLX, DDLY, DDGN, KSSJ, SKY, XSJE, STATUS) VALUES (CONCAT('G-', :ID), :SKTNO, 62, :ID, 0, 1, 0, NOW(), :ID, 0, 0)");
            var use = new { storeCode = Store, ddly = "1", sktno = Till, orderNo = "G-" + Id, groupBuyOrderNo = Id.ToString(), personCode = "Y" + Id, personId = Id + 1 };
            // Group buy 9+Id has no CX_TGD rows and is refused.
            Refused(Post("useGroupBuyOrder", new { use.storeCode, use.sktno, use.orderNo, groupBuyOrderNo = "9" + Id }), "团购单查询失败");
            Ok(Post("useGroupBuyOrder", use));
            // The order becomes status 2.
            Assert.Equal("2", One("SELECT STATUS FROM POS_ORDER WHERE ORDERNO = CONCAT('G-', :ID)"));
            Assert.Equal(Id + ":2.000," + (Id + 1) + ":1.000", One("SELECT GROUP_CONCAT(CONCAT(SP_ID, ':', XSSL) ORDER BY INX) FROM ORDER_ITEM WHERE ORDERNO = CONCAT('G-', :ID)"));
            // An empty group-buy number is refused.
            Refused(Post("useGroupBuyOrder", new { use.storeCode, use.sktno, use.orderNo, groupBuyOrderNo = "" }), "团购单号无效");
        }

        /// <summary>The store's promotion service (POS_INTERFACE 101) on the platform's stand-in.</summary>
        private void PromotionService() => shop.Db.ExecuteNonQuery("INSERT INTO POS_INTERFACE (ID, FDBH, NAME, APPKEY, APPSECRET, URL, VAL1) " +
            "VALUES (101, :ID, '促销服务', 'POSKEY', 'POSSECRET', :URL, 'CXSRV')", new { ID = Id, URL = PlatformUrl });

        /// <summary>
        /// Presale rules for the store and the saler's goods are read from CX_YSD through the
        /// promotion service.
        /// </summary>
        [Fact]
        public void PresaleRulesOfTheStoreAndTheSalersGoodsComeFromThePromotionService()
        {
            // Interface 101 for this store.
            PromotionService();
            // Counter goods with no shop.
            Sql("UPDATE SPXX SET SHOPID = 0 WHERE FDBH = :ID");   // the goods the saler (no shop: 0) sells at the counter (GTSP SHOPID 0)
            // Rule 1 of the saler's first goods (two delivery dates), rule 2 of the whole store, rule 3 of the other goods only.
            Sql("INSERT INTO CX_YSD (YSDBH, FDBH, SP_ID, BJ_KDJ, DESCRIPTION, JZRQ) VALUES (1, :ID, :ID, 1, '定金预售', '2030-01-10'), " +
                "(1, :ID, :ID, 1, '定金预售', '2030-01-20'), (2, :ID, NULL, 2, '全店预售', '2030-02-01'), (3, :ID, :ID + 1, 1, '商品二预售', '2030-03-01')");
            // Person type 2 with the saler's code Y+Id.
            JObject rules = Post("queryPresaleRule", new { storeCode = Store, sktno = Till, personCode = "Y" + Id, personType = "2" });
            Ok(rules);
            // Rule 1 is answered for each of its two dates and rule 2 once; rule 3 does not
            // appear.
            Assert.Equal(new[] { "1:2030-01-10", "1:2030-01-20", "2:2030-02-01" }, rules["Data"]["ysDateList"].Select(d => (string)d["jlbh"] + ":" + (string)d["jzrq"]));
            // Each rule appears once in cxysdList, with its BJ_KDJ and description.
            Assert.Equal(new[] { "1:1:定金预售", "2:2:全店预售" }, rules["Data"]["cxysdList"].Select(r => (string)r["YSDBH"] + ":" + (string)r["BJ_KDJ"] + ":" + (string)r["description"]));
        }

        /// <summary>
        /// Prepares an order in process with ZTCX set, so that the goods discount comes from
        /// CX_SPCX.
        /// </summary>
        [Fact]
        public void PrepareWithZtcxTakesTheGoodsPromotionsOfThePromotionService()
        {
            Crm();
            PromotionService();
            Sql("INSERT INTO CX_SPCX (CXDBH, CXDINX, CXFAID, FDBH, SP_ID, ZKL, CXCONTENT) VALUES (7, 1, 70, :ID, :ID, 0.8, '8折')");
            // Counter stock of 10 for both goods.
            Sql("UPDATE GTSP SET GZKCSL = 10 WHERE DEPTID = :ID");
            // Open order Z (status 0) with the usual two lines.
            Order("Z-" + Id, 71, 0);
            // ZTCX is a setting of Web.config (the started site's is empty): this prepare runs here with it set to Y in the
            // configuration that ConfigurationManager.AppSettings is read from.
            KeyValueConfigurationElement ztcx = BaseServiceTests.AppSetting("ZTCX");
            // Kept so that the finally block can restore it for the other tests.
            string shipped = ztcx.Value;
            R_OrderPrepare prepared;
            MsgInfo msg;
            // Changes the setting only for the OrderPrepare call below.
            ztcx.Value = "Y";
            try
            {
                // Called directly instead of over HTTP, because the setting changed here belongs
                // to this process's configuration.
                Assert.True(OrderCommProc.OrderPrepare("", new P_OrderPrepare { storeCode = Store, ddly = "1", ddlx = "0", sktno = Till, orderNo = "Z-" + Id },
                    out prepared, out msg), msg?.msg);
            }
            finally
            {
                // Restored even when the prepare fails or throws.
                ztcx.Value = shipped;
            }
            // 20% of the 20.00 line is 4.00; the 5.00 line has no promotion.
            Assert.Equal("4.00", prepared.totalDiscount);
            Assert.Equal("4.00|7|1|70", One("SELECT CONCAT(ZKJE, '|', CXDBH, '|', CXDINX, '|', REFNO) FROM ORDER_ITEM_DISC WHERE ORDERNO = CONCAT('Z-', :ID)"));
            // The order is now prepared (status 2) and the discounts sit on the first line only:
            // 4.00 and 0.00.
            Assert.Equal("2|4.00,0.00", One("SELECT CONCAT(MAX(O.STATUS), '|', GROUP_CONCAT(I.ZKJE ORDER BY I.INX)) FROM POS_ORDER O, ORDER_ITEM I " +
                "WHERE I.ORDERNO = O.ORDERNO AND O.ORDERNO = CONCAT('Z-', :ID)"));
        }
    }
}
