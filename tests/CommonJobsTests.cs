using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The cyapi/pos/common jobs beyond the session, posted to the started site as a till does: base data, offline
    /// data, restaurant tables and menu, cash deposit slips, till report, invoice write-back and order backflow.
    /// </summary>
    public class CommonJobsTests
    {
        private const string Route = "cyapi/pos/common/";
        /// <summary>
        /// Fixed when the class loads, so every test in a run uses the same business date, even
        /// across midnight.
        /// </summary>
        private static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd");

        /// <summary>
        /// Without param, :ID and :SKTNO bind to the shop. Statements that use other names must
        /// pass their own object.
        /// </summary>
        private static DataTable Rows(Shop shop, string sql, object param = null)
        {
            return shop.Db.ExecuteTable(sql, param ?? new { ID = shop.Id, SKTNO = shop.Till });
        }

        private static void Exec(Shop shop, string sql, object param = null)
        {
            shop.Db.ExecuteNonQuery(sql, param ?? new { ID = shop.Id, SKTNO = shop.Till });
        }

        [Fact]
        public void BaseDataRoutesAnswerFromTheirRows()
        {
            using (var shop = new Shop())
            {
                // Every key is derived from shop.Id with its own prefix. Rows of parallel shops
                // never meet, and the finally block deletes exactly these rows.
                var p = new { ID = shop.Id, SKTNO = shop.Till, KH = "G" + shop.Id, OLD = "X" + shop.Id, CODE = "B" + shop.Id, PHONE = "1" + shop.Id, ORDERNO = "O" + shop.Id };
                try
                {
                    // The second card belongs to store -1 and ended yesterday. It drives the
                    // expired-card message below.
                    Exec(shop, "INSERT INTO SKTGLK (KH, FDBH, TYPE, NAME, START_TIME, END_TIME, THXE_DB, ZKXE_DB, THXE_LJ, ZKXE_LJ, STATUS) VALUES"
                        + " (:KH, :ID, 0, '店长卡', NOW() - INTERVAL 1 DAY, NOW() + INTERVAL 1 DAY, 500, 200, 5000, 2000, 0),"
                        + " (:OLD, -1, 0, '旧卡', NOW() - INTERVAL 9 DAY, NOW() - INTERVAL 1 DAY, 1, 1, 1, 1, 0)", p);
                    // '01' has INX 2 and '02' has INX 1, so the list ordered by INX comes back as
                    // "02", "01".
                    Exec(shop, "INSERT INTO SKTGLK_ZKL (KH, DEPTID, SPFL, ZKL, INX) VALUES (:KH, :ID, '01', 0.9, 2), (:KH, :ID, '02', 0.8, 1)", p);
                    Exec(shop, "INSERT INTO POS_ORDER (ORDERNO, SKTNO, FDBH, STATUS) VALUES (:ORDERNO, :SKTNO, :ID, 0)", p);
                    // old.zip (0.9, INX 0) is older than the till's 1.0 and must not be offered.
                    // a.dll (INX 1) is offered whatever its version, even though its row is for
                    // store -1.
                    Exec(shop, "INSERT INTO POS_VERSION (SKTNO, FDBH, VERSION_NEW, INX, FILENAME, LX) VALUES (:SKTNO, :ID, '2.1.0', 0, 'pos.zip', 0),"
                        + " (:SKTNO, -1, '0.9', 0, 'old.zip', 0), (:SKTNO, -1, '1.0.0', 1, 'a.dll', 1)", p);
                    Exec(shop, "INSERT INTO THYYDEF (THYYID, THYYMC) VALUES (:ID, '质量问题')", p);
                    Exec(shop, "INSERT INTO OTHERINFO (ID, LX, INFO) VALUES (:CODE, 1, '备注')", p);
                    Exec(shop, "INSERT INTO SHQY (JLBH, CODE, QYMC) VALUES (:ID, '710101', '某区')", p);
                    Exec(shop, "INSERT INTO GKXX (SJDH, LXR, SHQY, FDBH) VALUES (:PHONE, '张三', :ID, :ID)", p);
                    Exec(shop, "INSERT INTO GTSP_YHCX (SKFS_YH, SKFS_FD, KSRQ, JSRQ, FDBH, YHLX) VALUES (:ID, 7, NOW() - INTERVAL 1 DAY, NOW() + INTERVAL 1 DAY, :ID, 1)", p);
                    Exec(shop, "INSERT INTO BANKDEF (CODE, NAME) VALUES (:CODE, '工商银行')", p);
                    Exec(shop, "INSERT INTO SKFS_CZK (SKFS, MZKTYPE) VALUES (:ID, :ID)", p);
                    // The store (department :ID) is delivered from distribution centre -:ID with its own department.
                    Exec(shop, "UPDATE FDDEF SET DEPTID = :ID, PSZX = -:ID WHERE FDBH = :ID", p);
                    // Negative ids keep the distribution centre apart from real stores and let
                    // cleanup find it by -:ID.
                    Exec(shop, "INSERT INTO FDDEF (FDBH, FDMC, DEPTID, FDLXDM) VALUES (-:ID, '配送中心', -:ID, 0)", p);
                    Exec(shop, "INSERT INTO BM (DEPTID, BMDM, DEPT_NAME, FDBH) VALUES (-:ID, 'B02', '配送部', -:ID)", p);

                    // orderNo names the POS_ORDER row inserted above, so the card is linked to it
                    // and the use is logged.
                    JObject glk = shop.Post(Route + "getglk", new { sktno = shop.Till, storeCode = shop.Store, cardNo = p.KH, type = "0", personCode = shop.Cashier, orderNo = p.ORDERNO, czlx = 1 });
                    Assert.Equal("0", (string)glk["Code"]);
                    // These are the card's ZKXE_DB 200 and THXE_LJ 5000, formatted with two
                    // decimals.
                    Assert.Equal("200.00", (string)glk["Data"]["discountLimitAmount_One"]);
                    Assert.Equal("5000.00", (string)glk["Data"]["returnLimitAmount_Total"]);
                    Assert.Equal(new[] { "02", "01" }, glk["Data"]["glkZklList"].Select(z => (string)z["spfl"]));
                    DataRow use = Rows(shop, "SELECT * FROM GLK_SYJL WHERE KH = :KH", p).Rows[0];
                    Assert.Equal(shop.Till, use["SKTNO"].ToString());
                    Assert.Equal(shop.Id, Convert.ToInt32(use["SKY"]));
                    // The first use of the card is logged with INX 1.
                    Assert.Equal(1, Convert.ToInt32(use["INX"]));
                    Assert.Equal(p.KH, Rows(shop, "SELECT GLKKH FROM POS_ORDER WHERE ORDERNO = :ORDERNO", p).Rows[0]["GLKKH"].ToString());
                    // A card used on an order number that names no order links nothing and logs no use.
                    JObject noOrder = shop.Post(Route + "getglk", new { sktno = shop.Till, storeCode = shop.Store, cardNo = p.KH, type = "0", personCode = shop.Cashier, orderNo = "N" + shop.Id, czlx = 1 });
                    Assert.Equal("2001", (string)noOrder["Code"]);
                    // Still only the one use logged by the first call.
                    Assert.Equal(1, Rows(shop, "SELECT * FROM GLK_SYJL WHERE KH = :KH", p).Rows.Count);
                    // This call sends no person or order, yet the expired card is reported. The
                    // expected text keeps the space before ")".
                    JObject expired = shop.Post(Route + "getglk", new { sktno = shop.Till, storeCode = shop.Store, cardNo = p.OLD, type = "0" });
                    Assert.EndsWith("管理卡(" + p.OLD + " )已失效！", (string)expired["Msg"]);

                    // Program files (INX 0) only when newer than the till's 1.0; other files always.
                    JObject version = shop.Post(Route + "getversion", new { sktno = shop.Till, storeCode = shop.Store, version = "1.0" });
                    Assert.Equal(new[] { "pos.zip", "a.dll" }, version["Data"]["files"].Select(f => (string)f["filename"]));
                    // Versions compare part by part: 2.1.0 is older than a till's 3.0.
                    JObject newer = shop.Post(Route + "getversion", new { sktno = shop.Till, storeCode = shop.Store, version = "3.0" });
                    Assert.Equal(new[] { "a.dll" }, newer["Data"]["files"].Select(f => (string)f["filename"]));

                    JToken kcdd = shop.Post(Route + "getjdinfo", new { storeCode = shop.Store })["Data"]["kcdd"];
                    // The distribution centre is found through the store's PSZX: its name and its
                    // negative department.
                    Assert.Equal("配送中心 " + -shop.Id, (string)kcdd["fdmc"] + " " + (string)kcdd["deptid"]);

                    JObject thyy = shop.Post(Route + "getthyy", new { sktno = shop.Till, storeCode = shop.Store });
                    // Contains rather than Equal, because THYYDEF may already hold other reasons.
                    Assert.Contains(thyy["Data"]["thyyList"], t => (string)t["id"] == p.ID.ToString() && (string)t["name"] == "质量问题");
                    Assert.Equal("备注", (string)shop.Post(Route + "getOtherInfo", new { lx = 1, jlbh = p.CODE })["Data"]["data"]);
                    JObject gkxx = shop.Post(Route + "getGKXXInfo", new { phone = p.PHONE });
                    Assert.Equal("某区", (string)gkxx["Data"]["data"][0]["QYMC"]);
                    Assert.Equal("张三", (string)gkxx["Data"]["data"][0]["LXR"]);
                    JObject yh = shop.Post(Route + "getSKFSYHInfo", new { fdbh = shop.Store, yhlx = "1", skfs_yh = shop.Store });
                    Assert.Equal(7, (int)yh["Data"]["data"][0]["SKFS_FD"]);
                    Assert.Contains(shop.Post(Route + "getZPInfo", new { })["Data"]["data"], b => (string)b["CODE"] == p.CODE);
                    Assert.Equal(shop.Id, (int)shop.Post(Route + "getCZKCode", new { type = shop.Store })["Data"]["data"][0]["SKFS"]);

                    // An empty type matches nothing. It must come back as code 2001, not as an
                    // empty success.
                    JObject none = shop.Post(Route + "getCZKCode", new { type = "" });
                    Assert.Equal("2001", (string)none["Code"]);
                    Assert.Equal("没有查到", (string)none["Msg"]);
                }
                finally
                {
                    // These run even after a failed assertion. Each is keyed by a value in p, so
                    // only this test's rows are removed.
                    foreach (string sql in new[] { "DELETE FROM SKTGLK WHERE KH IN (:KH, :OLD)", "DELETE FROM SKTGLK_ZKL WHERE KH = :KH", "DELETE FROM GLK_SYJL WHERE KH = :KH",
                        "DELETE FROM POS_VERSION WHERE SKTNO = :SKTNO", "DELETE FROM POS_ORDER WHERE ORDERNO = :ORDERNO", "DELETE FROM THYYDEF WHERE THYYID = :ID", "DELETE FROM OTHERINFO WHERE ID = :CODE",
                        "DELETE FROM SHQY WHERE JLBH = :ID", "DELETE FROM GKXX WHERE SJDH = :PHONE", "DELETE FROM GTSP_YHCX WHERE FDBH = :ID",
                        "DELETE FROM BANKDEF WHERE CODE = :CODE", "DELETE FROM SKFS_CZK WHERE SKFS = :ID", "DELETE FROM FDDEF WHERE FDBH = -:ID", "DELETE FROM BM WHERE DEPTID = -:ID" })
                    {
                        Exec(shop, sql, p);
                    }
                }
            }
        }

        [Fact]
        public void MenuListsCategoriesDishesAndFlavours()
        {
            using (var shop = new Shop())
            {
                try
                {
                    // Only category 1 gets a dish, so category 2 must come back with a null
                    // goodsList.
                    Exec(shop, "INSERT INTO CYFL (SXID, SXNR, SHOPID) VALUES (1, '热菜', :ID), (2, '凉菜', :ID)");
                    Exec(shop, "INSERT INTO SPXX (SP_ID, SPCODE, NAME, LSDJ, CYFLID, SHOPID, STATUS) VALUES (:ID, 'C1', '宫保鸡丁', 38, 1, :ID, 0)");
                    Exec(shop, "INSERT INTO CYKW (SXID, SXNR, SHOPID) VALUES (1, '微辣', :ID), (2, '特辣', :ID)");
                    // The flavours are linked in SXID order and expected back in that order.
                    Exec(shop, "INSERT INTO SPXX_CYKW (SP_ID, SXID) VALUES (:ID, 1), (:ID, 2)");

                    JObject menu = shop.Post(Route + "getCYList", new { shopid = shop.Id });
                    Assert.Equal("0", (string)menu["Code"]);
                    JToken hot = menu["Data"]["data"].Single(c => (int)c["flid"] == 1);
                    // LSDJ 38 comes back formatted as "38.00".
                    Assert.Equal("38.00", (string)hot["goodsList"][0]["price"]);
                    Assert.Equal(new[] { "微辣", "特辣" }, hot["goodsList"][0]["flavorList"].Select(f => (string)f["name"]));
                    Assert.Equal(JTokenType.Null, menu["Data"]["data"].Single(c => (int)c["flid"] == 2)["goodsList"].Type);

                    // A shop without a menu is not answered as a success.
                    Assert.NotEqual("0", (string)shop.Post(Route + "getCYList", new { shopid = -shop.Id })["Code"]);
                }
                finally
                {
                    foreach (string sql in new[] { "DELETE FROM CYFL WHERE SHOPID = :ID", "DELETE FROM SPXX WHERE SP_ID = :ID", "DELETE FROM CYKW WHERE SHOPID = :ID", "DELETE FROM SPXX_CYKW WHERE SP_ID = :ID" })
                    {
                        Exec(shop, sql);
                    }
                }
            }
        }

        [Fact]
        public void TableReservedListedAndCancelled()
        {
            using (var shop = new Shop())
            {
                try
                {
                    Exec(shop, "INSERT INTO TABLEDEF (TABLEID, SHOPID, TABLEMC, TABLESIZE, STATUS) VALUES (1, :ID, '一号桌', 4, 0), (2, :ID, '二号桌', 8, 0)");

                    // Only table 1 gets status 1, so the status-1 list must hold exactly that
                    // table.
                    Assert.Equal("0", (string)shop.Post(Route + "changeCYTable", new { id = 1, shopid = shop.Id, status = 1 })["Code"]);
                    JObject busy = shop.Post(Route + "getTableList", new { shopid = shop.Id, status = 1 });
                    Assert.Equal("一号桌", (string)busy["Data"]["data"].Single()["name"]);

                    JObject reserve = shop.Post(Route + "reserveTable", new { id = 2, shopid = shop.Id, name = "李四", phone = "13800000000", beginTime = "2030-01-01 18:00:00", mealsCount = 6 });
                    Assert.Equal("0", (string)reserve["Code"]);
                    string bookNo = (string)reserve["Data"]["data"];
                    JToken booked = shop.Post(Route + "getReserveTableList", new { shopid = shop.Id, tableId = 2 })["Data"]["data"].Single();
                    Assert.Equal(bookNo, (string)booked["bookNo"]);
                    Assert.Equal("2030-01-01 18:00:00", (string)booked["beginTime"]);
                    Assert.Equal(6, (int)booked["mealsCount"]);
                    // Status -1 lists every table, each with its own reservations.
                    JToken table2 = shop.Post(Route + "getTableList", new { shopid = shop.Id, status = -1 })["Data"]["data"].Single(t => (int)t["id"] == 2);
                    Assert.Equal(bookNo, (string)table2["tableReserveList"].Single()["bookNo"]);

                    Assert.Equal("0", (string)shop.Post(Route + "cancelReserveTable", new { bookNo })["Code"]);
                    // Cancelling keeps the booking row and sets STATUS 4. It is the shop's only
                    // booking, so Rows[0] is that row.
                    Assert.Equal(4, Convert.ToInt32(Rows(shop, "SELECT STATUS FROM TABLE_BOOK WHERE SHOPID = :ID").Rows[0]["STATUS"]));
                    Assert.Equal(JTokenType.Null, shop.Post(Route + "getReserveTableList", new { shopid = shop.Id, tableId = 2 })["Data"]["data"].Type);

                    // An empty beginTime is refused.
                    JObject noTime = shop.Post(Route + "reserveTable", new { id = 2, shopid = shop.Id, name = "李四", beginTime = "" });
                    Assert.EndsWith("预约时间为空！", (string)noTime["Msg"]);
                }
                finally
                {
                    Exec(shop, "DELETE FROM TABLEDEF WHERE SHOPID = :ID");
                    Exec(shop, "DELETE FROM TABLE_BOOK WHERE SHOPID = :ID");
                }
            }
        }

        [Fact]
        public void DepositSlipSavedThenQueried()
        {
            using (var shop = new Shop())
            {
                try
                {
                    // 100.00 + 50.50 = 150.50 is expected in both JKD.JE and the queried
                    // totalAmount.
                    var slip = new { sktno = shop.Till, storeCode = shop.Store, personId = shop.Id, jkdPayMoneyList = new[] { new { id = shop.Id, payMoney = "100.00" }, new { id = 7, payMoney = "50.50" } } };
                    JObject saved = shop.Post(Route + "savejkd", slip);
                    Assert.Equal("0", (string)saved["Code"]);
                    string orderNo = (string)saved["Data"]["orderNo"];
                    DataRow jkd = Rows(shop, "SELECT * FROM JKD WHERE SKTNO = :SKTNO").Rows[0];
                    Assert.Equal(orderNo, jkd["JLBH"].ToString());
                    Assert.Equal(150.50m, Convert.ToDecimal(jkd["JE"]));
                    Assert.Equal(shop.Id, Convert.ToInt32(jkd["SKY"]));

                    JToken found = shop.Post(Route + "queryjkd", new { sktno = shop.Till, storeCode = shop.Store, personId = shop.Id })["Data"]["jkdInfoList"].Single();
                    Assert.Equal(orderNo, (string)found["orderNo"]);
                    Assert.Equal("150.50", (string)found["totalAmount"]);
                    Assert.Equal(new[] { "100.00", "50.50" }, found["jkdPayMoneyList"].Select(m => (string)m["payMoney"]));

                    // A second slip for the same till on the same day is refused.
                    Assert.EndsWith("今日已有缴款单！", (string)shop.Post(Route + "savejkd", slip)["Msg"]);
                    Assert.EndsWith("收款台号[sktno]缺失", (string)shop.Post(Route + "queryjkd", new { sktno = "", storeCode = shop.Store })["Msg"]);
                }
                finally
                {
                    // Items are deleted through their slip's JLBH, so this must run before the JKD
                    // rows go.
                    Exec(shop, "DELETE FROM JKDITEM WHERE JLBH IN (SELECT JLBH FROM JKD WHERE SKTNO = :SKTNO)");
                    Exec(shop, "DELETE FROM JKD WHERE SKTNO = :SKTNO");
                }
            }
        }

        [Fact]
        public void OfflineDataDownloadedFromTheSiteItself()
        {
            using (var shop = new Shop())
            {
                // The store's central server (POS_INTERFACE 100) is the started site, signed with the shop's own key.
                var p = new { ID = shop.Id, URL = Shop.Site.TrimEnd('/'), SYSKEY = shop.SysKey, SECRETKEY = shop.Secret,
                    SQLSTR = "select PERSON_ID,RYDM,PERSON_NAME,DEPTID,STATUS,TM,SYNC from RYXX where DEPTID=" + shop.Id };
                try
                {
                    // Interface id 100 for this store points at the site itself, using the shop's
                    // own keys.
                    Exec(shop, "INSERT INTO POS_INTERFACE (ID, FDBH, NAME, APPKEY, APPSECRET, URL) VALUES (100, :ID, '总部', :SYSKEY, :SECRETKEY, :URL)", p);
                    // Definitions are keyed by table name only, so any existing RYXX definition is
                    // removed to make the test's SQL the only one.
                    Exec(shop, "DELETE FROM POSDATADEF WHERE TBLMC = 'RYXX'");
                    Exec(shop, "INSERT INTO POSDATADEF (TBLMC, SQLSTR, KEYSTR, BJ_UPLOAD) VALUES ('RYXX', :SQLSTR, 'PERSON_ID', 0)", p);
                    Exec(shop, "DELETE FROM POSDATADEF WHERE TBLMC = 'BM'");
                    Exec(shop, "INSERT INTO POSDATADEF (TBLMC, SQLSTR, KEYSTR, BJ_UPLOAD) VALUES ('BM', CONCAT('select DEPTID,BMDM,SYNC from BM where DEPTID=', :ID), 'DEPTID', 0)");
                    // The shop's person gets TM 5 and the added one TM 7. The download must record
                    // the highest, 7, in POSDATADEF.
                    Exec(shop, "UPDATE RYXX SET TM = 5 WHERE PERSON_ID = :ID");
                    // SYNC one hour back lets the AGE check below show that v2 left this row's
                    // SYNC as it was.
                    Exec(shop, "INSERT INTO RYXX (PERSON_ID, RYDM, PERSON_NAME, DEPTID, STATUS, TM, SYNC) VALUES (-:ID, 'Y1', '营业员', :ID, 1, 7, NOW() - INTERVAL 1 HOUR)");

                    Assert.Equal("0", (string)shop.Post(Route + "downloadofflinedata", new { sktno = shop.Till, storeCode = shop.Store })["Code"]);
                    Assert.Equal(7, Convert.ToInt32(Rows(shop, "SELECT TM FROM POSDATADEF WHERE TBLMC = 'RYXX'").Rows[0]["TM"]));

                    Assert.Equal("0", (string)shop.Post(Route + "downloadofflinedata_v2", new { sktno = shop.Till, storeCode = shop.Store })["Code"]);
                    // AGE = UNIX(SYNC) + 3600 - UNIX(NOW). With SYNC set to NOW() - 1 hour this is
                    // about 0. The ±60 s range allows for the time the requests took.
                    DataRow sync = Rows(shop, "SELECT D.MAXSYNC, (SELECT UNIX_TIMESTAMP(MAX(SYNC)) FROM RYXX WHERE DEPTID = :ID) NEWEST,"
                        + " (SELECT UNIX_TIMESTAMP(SYNC) FROM RYXX WHERE PERSON_ID = -:ID) + 3600 - UNIX_TIMESTAMP(NOW()) AGE FROM POSDATADEF D WHERE D.TBLMC = 'RYXX'").Rows[0];
                    // MAXSYNC must equal the newest SYNC among the rows that the definition's SQL
                    // selects.
                    Assert.Equal(Convert.ToInt64(sync["NEWEST"]), Convert.ToInt64(sync["MAXSYNC"]));
                    Assert.InRange(Convert.ToInt64(sync["AGE"]), -60, 60);
                    DataRow bm = Rows(shop, "SELECT D.MAXSYNC, (SELECT UNIX_TIMESTAMP(SYNC) FROM BM WHERE DEPTID = :ID) NEWEST FROM POSDATADEF D WHERE D.TBLMC = 'BM'").Rows[0];
                    Assert.Equal(Convert.ToInt64(bm["NEWEST"]), Convert.ToInt64(bm["MAXSYNC"]));

                    Assert.EndsWith("数据[storeCode]缺失", (string)shop.Post(Route + "downloadofflinedata", new { sktno = shop.Till, storeCode = "" })["Msg"]);
                }
                finally
                {
                    Exec(shop, "DELETE FROM POS_INTERFACE WHERE ID = 100 AND FDBH = :ID");
                    Exec(shop, "DELETE FROM POSDATADEF WHERE TBLMC IN ('RYXX', 'BM')");
                    Exec(shop, "DELETE FROM RYXX WHERE PERSON_ID = -:ID");
                }
            }
        }

        /// <summary>Two finished sales of 100.00 and 50.50 on the shop's till today, and one on another till.</summary>
        private static void WriteSales(Shop shop)
        {
            // Two sales on the shop's till total 100 + 50.5 = 150.50. The 9.00 sale on till "U" +
            // Id must stay out of its report.
            foreach (var o in new[] { new { N = 1, SKTNO = shop.Till, JE = 100m }, new { N = 2, SKTNO = shop.Till, JE = 50.5m }, new { N = 3, SKTNO = "U" + shop.Id, JE = 9m } })
            {
                // Order numbers have the form "R<id>-<n>", so DeleteSales can remove them all with
                // one LIKE pattern.
                var row = new { ORDERNO = "R" + shop.Id + "-" + o.N, o.SKTNO, ID = shop.Id, o.JE, JZRQ = Today };
                Exec(shop, "INSERT INTO POS_ORDER (ORDERNO, SKTNO, JLBH, FDBH, JYLX, DDLY, DDGN, KSSJ, JSSJ, SKY, XSJE, STATUS, JZRQ, DJDSTATUS)"
                    + " VALUES (:ORDERNO, :SKTNO, :ID, :ID, 0, 0, 0, NOW(), NOW(), :ID, :JE, 1, :JZRQ, 0)", row);
                Exec(shop, "INSERT INTO ORDER_ITEM (ORDERNO, TCKT_INX, INX, DEPTID, SP_ID, LSDJ, XSSL, XSJE, ZKJE) VALUES (:ORDERNO, 0, 1, :ID, :ID, :JE, 1, :JE, 0)", row);
                Exec(shop, "INSERT INTO ORDER_PAY (ORDERNO, SKFS, SKJE, SKJE_BB, YYJE, ZLJE) VALUES (:ORDERNO, :ID, :JE, :JE, 0, 0)", row);
            }
        }

        private static void DeleteSales(Shop shop)
        {
            // The child tables are cleared before POS_ORDER.
            foreach (string table in new[] { "ORDER_ITEM", "ORDER_PAY", "POS_DDHL", "POS_ORDER" })
            {
                Exec(shop, "DELETE FROM " + table + " WHERE ORDERNO LIKE :LIKE", new { LIKE = "R" + shop.Id + "-%" });
            }
        }

        [Fact]
        public void ReportTotalsTheTillsSalesOfTheDay()
        {
            using (var shop = new Shop())
            {
                try
                {
                    WriteSales(shop);

                    JObject report = shop.Post(Route + "report", new { sktno = shop.Till, storeCode = shop.Store, personId = shop.Id, personCode = shop.Cashier, jzrq = Today });
                    Assert.Equal("0", (string)report["Code"]);
                    Assert.Equal("150.50", (string)report["Data"]["total_sale"]);
                    Assert.Equal(2, (int)report["Data"]["count_sale"]);
                    Assert.Equal("150.50", (string)report["Data"]["reportGroupList"].Single()["amount"]);
                    JToken cash = report["Data"]["reportPayList"].Single();
                    Assert.Equal("现金", (string)cash["name"]);
                    Assert.Equal("150.50", (string)cash["amount"]);
                    Assert.Equal("150.50", (string)cash["amount_bb"]);
                    Assert.Equal(shop.Cashier, (string)report["Data"]["cashierCode"]);

                    // Asked by cashier code alone, another cashier's sale on the till stays out of counts and payments.
                    var other = new { ORDERNO = "R" + shop.Id + "-4", SKTNO = shop.Till, ID = shop.Id, JZRQ = Today };
                    // SKY -:ID marks another cashier's 7.00 sale on the same till. It must change
                    // neither the count of 2 nor the 150.50.
                    Exec(shop, "INSERT INTO POS_ORDER (ORDERNO, SKTNO, JLBH, FDBH, JYLX, DDLY, DDGN, KSSJ, JSSJ, SKY, XSJE, STATUS, JZRQ, DJDSTATUS)"
                        + " VALUES (:ORDERNO, :SKTNO, :ID, :ID, 0, 0, 0, NOW(), NOW(), -:ID, 7, 1, :JZRQ, 0)", other);
                    Exec(shop, "INSERT INTO ORDER_PAY (ORDERNO, SKFS, SKJE, SKJE_BB, YYJE, ZLJE) VALUES (:ORDERNO, :ID, 7, 7, 0, 0)", other);
                    JObject byCode = shop.Post(Route + "report", new { sktno = shop.Till, storeCode = shop.Store, personId = 0, personCode = shop.Cashier, jzrq = Today });
                    Assert.Equal(2, (int)byCode["Data"]["count_sale"]);
                    Assert.Equal("150.50", (string)byCode["Data"]["reportPayList"].Single()["amount"]);

                    Assert.EndsWith("分店无效", (string)shop.Post(Route + "report", new { sktno = shop.Till, storeCode = "", personId = shop.Id })["Msg"]);
                }
                finally
                {
                    DeleteSales(shop);
                }
            }
        }

        [Fact]
        public void InvoiceWrittenBackOnceWithItsItems()
        {
            using (var shop = new Shop())
            {
                var p = new { ORDER_NUM = "V" + shop.Id };
                try
                {
                    // hjje 100 + hjse 6 = jshj 106. The items add up the same way: 60 + 40 and 3.6
                    // + 2.4.
                    var invoice = new { result = "0", msg = "ok", data = new { id = p.ORDER_NUM, order_num = p.ORDER_NUM, fp_dm = "DM1", fp_hm = "HM1", kprq = Today + " 10:00:00", hjje = "100.00", hjse = "6.00", jshj = "106.00",
                        items = new[] { new { id = p.ORDER_NUM, xmmc = "商品A", xmje = "60", se = "3.6", invoice_id = p.ORDER_NUM }, new { id = p.ORDER_NUM, xmmc = "商品B", xmje = "40", se = "2.4", invoice_id = p.ORDER_NUM } } } };
                    Assert.Equal("0", (string)shop.Post(Route + "updateOrderReceiptStatus", invoice)["Code"]);
                    DataRow head = Rows(shop, "SELECT * FROM IMP_ORDER_INVOICE_RESULT WHERE ORDER_NUM = :ORDER_NUM", p).Rows[0];
                    Assert.Equal("HM1", head["FP_HM"].ToString());
                    Assert.Equal(106m, Convert.ToDecimal(head["JSHJ"]));
                    Assert.Equal(2, Rows(shop, "SELECT * FROM IMP_ORDER_INVOICE_RESULTITEM WHERE INVOICE_ID = :ORDER_NUM", p).Rows.Count);

                    // A second post of the same order number is refused, so the two items are not
                    // stored twice.
                    Assert.EndsWith("此单号" + p.ORDER_NUM + "已保存，请勿重复保存。", (string)shop.Post(Route + "updateOrderReceiptStatus", invoice)["Msg"]);
                    Assert.EndsWith("单号为空", (string)shop.Post(Route + "updateOrderReceiptStatus", new { result = "0", data = new { order_num = "" } })["Msg"]);
                }
                finally
                {
                    Exec(shop, "DELETE FROM IMP_ORDER_INVOICE_RESULT WHERE ORDER_NUM = :ORDER_NUM", p);
                    Exec(shop, "DELETE FROM IMP_ORDER_INVOICE_RESULTITEM WHERE INVOICE_ID = :ORDER_NUM", p);
                }
            }
        }

        [Fact]
        public void OrderPushedToTheTaxOrderPlatformKeepsItsTradeNo()
        {
            using (var shop = new Shop())
            {
                // The store's tax-order platform (POS_INTERFACE 99) is the stand-in that run.sh starts.
                var p = new { ID = shop.Id, ORDERNO = "R" + shop.Id + "-1", URL = "http://127.0.0.1:8093/" };
                try
                {
                    Exec(shop, "INSERT INTO POS_INTERFACE (ID, FDBH, NAME, APPKEY, APPSECRET, URL) VALUES (99, :ID, '中台', 'POSKEY', 'POSSECRET', :URL)", p);
                    // WriteSales creates order R<id>-1, which the POS_DDHL row points to.
                    WriteSales(shop);
                    // The job takes the pending order tried least often, so older pending rows are cleared first.
                    Exec(shop, "DELETE FROM POS_DDHL WHERE BJ = 0");
                    Exec(shop, "INSERT INTO POS_DDHL (ORDERNO) VALUES (:ORDERNO)", p);

                    Assert.Equal("0", (string)shop.Post(Route + "POS_DDHL", new { })["Code"]);

                    DataRow ddhl = Rows(shop, "SELECT * FROM POS_DDHL WHERE ORDERNO = :ORDERNO", p).Rows[0];
                    DataRow kept = Rows(shop, "SELECT * FROM TAXORDER_PLATFORM WHERE ORDERNUM = :ORDERNO", p).Rows[0];
                    // BJ 1 after one attempt (FSCS 1). The platform's trade number is kept both in
                    // TAXORDER_PLATFORM and as the row's LSH.
                    Assert.Equal(1, Convert.ToInt32(ddhl["BJ"]));
                    Assert.Equal(1, Convert.ToInt32(ddhl["FSCS"]));
                    Assert.Equal("成功！", ddhl["MSG"].ToString());
                    Assert.Equal(kept["TRADENO"].ToString(), ddhl["LSH"].ToString());
                    Assert.Equal(shop.Store, kept["STORECODE"].ToString());
                }
                finally
                {
                    Exec(shop, "DELETE FROM POS_INTERFACE WHERE ID = 99 AND FDBH = :ID");
                    Exec(shop, "DELETE FROM TAXORDER_PLATFORM WHERE ORDERNUM = :ORDERNO", p);
                    DeleteSales(shop);
                }
            }
        }
    }
}
