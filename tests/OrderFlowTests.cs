using System;
using System.Data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The order lifecycle of a till (cyapi/pos/order) posted to the started site as a till does, over a shop with a
    /// salesperson, two goods (10.00 scanned by its SPBARCODE, 25.50 by its code), a second pay method and the till's
    /// SKTCRMCFG row pointing at the CRM server's stand-in (stubs/CrmServer).
    /// </summary>
    public class OrderFlowTests
    {
        /// <summary>
        /// Prefix put in front of every action name in Till.Post and the print call, so "create"
        /// posts to the order route's create action.
        /// </summary>
        private const string Route = "cyapi/pos/order/";
        private const string Crm = "127.0.0.1:8092";
        /// <summary>
        /// Offset added to the shop id to give the second salesperson, second goods and second pay
        /// method ids that cannot equal the first goods' id; the seed and cleanup SQL write the
        /// same offset literally as :ID + 1000000000, so both must change together.
        /// </summary>
        private const int Second = 1000000000;

        /// <summary>
        /// Fixture for one till: owns a Shop, seeds rows keyed by its id, posts order actions with
        /// the till's own fields filled in, and removes everything again on Dispose.
        /// </summary>
        private sealed class Till : IDisposable
        {
            /// <summary>
            /// Its Id, Store, Till and Cashier key every seeded row and every request, which keeps
            /// concurrent fixtures apart.
            /// </summary>
            public readonly Shop Shop = new Shop();
            /// <summary>
            /// PERSON_ID of the seeded salesperson, whom requests name by the code "Y" + id;
            /// ORDER_ITEM.YYY holds this number.
            /// </summary>
            public int Saler => Shop.Id + Second;
            /// <summary>
            /// SP_ID of the second goods (25.50); the seeded second pay method has the same CODE,
            /// so tests also pass this value as a payCode.
            /// </summary>
            public int Goods2 => Shop.Id + Second;

            /// <summary>
            /// If any insert fails, Dispose deletes whatever was already seeded before the
            /// exception goes on: a using statement never disposes an object whose constructor
            /// threw, so without this a failed seed would leave rows behind.
            /// </summary>
            public Till()
            {
                try
                {
                    // Seeding needs Shop to exist first, which its field initializer guarantees
                    // before the constructor body runs.
                    Seed();
                }
                catch
                {
                    Dispose();
                    throw;
                }
            }

            private void Seed()
            {
                foreach (string sql in new[] {
                    "INSERT INTO RYXX (PERSON_ID, RYDM, PERSON_NAME, DEPTID, SHOPID, WORK_TYPE, STATUS) VALUES (:ID + 1000000000, CONCAT('Y', :ID), '营业员', :ID, :ID, 2, 1)",
                    "INSERT INTO SPSB (SBID, NAME) VALUES (:ID, '商标')",
                    "INSERT INTO SPXX (SP_ID, SPCODE, FDBH, BARCODE, NAME, UNIT, LSDJ, STATUS, SPFL, SB, SHOPID) VALUES (:ID, CONCAT('P', :ID), :ID, CONCAT('P', :ID), '商品一', '个', 10.00, 0, '0101', :ID, :ID), " +
                    "(:ID + 1000000000, CONCAT('Q', :ID), :ID, CONCAT('Q', :ID), '商品二', '个', 25.50, 0, '0201', :ID, :ID)",
                    "INSERT INTO SPBARCODE (BARCODE, SP_ID, LX, FREE_SPBJ) VALUES (CONCAT('B', :ID), :ID, 0, 0)",
                    "INSERT INTO GTSP (DEPTID, SP_ID, SHOPID, GZKCSL, XSSL) VALUES (:ID, :ID, :ID, 100, 0), (:ID, :ID + 1000000000, :ID, 100, 0)",
                    "INSERT INTO SKFS (CODE, NAME, TYPE, ZLCLFS, XSSX) VALUES (:ID + 1000000000, '现金二', 1, 0, 2)",
                    "INSERT INTO VELLAVAN_SKFS (SKTNO, SKFSID) VALUES (:SKTNO, :ID + 1000000000)",
                    "INSERT INTO CRMSTUB_USER (USER_ID, PASSWD) VALUES (CONCAT('u', :ID), 's')",
                    "INSERT INTO CRMSTUB_MEMBER (MEMBER_ID, CODE, NAME, TYPE_CODE, TYPE_NAME, CENT) VALUES (:ID, CONCAT('V', :ID), '会员', 1, '金卡', 100)" })
                {
                    Shop.Sql(sql);
                }
                // Runs through Db.ExecuteNonQuery with its own argument object because it also
                // needs MDDM, CRMUSER and URL; MDDM "M" + id is the store code the CRM rules in
                // later tests are filed under.
                Shop.Db.ExecuteNonQuery("INSERT INTO SKTCRMCFG (ID, SKTNO, MDDM, CRMUSER, CRMPASSWD, URL) VALUES (:ID, :SKTNO, :MDDM, :CRMUSER, 's', :URL)",
                    new { ID = Shop.Id, SKTNO = Shop.Till, MDDM = "M" + Shop.Id, CRMUSER = "u" + Shop.Id, URL = Crm });
            }

            /// <summary>Posts to an order route with the till's storeCode, sktno, ddly 0 and ddlx 0 added.</summary>
            public JObject Post(string route, object param)
            {
                // Defaults go in first and the caller's fields are merged over them; Json.NET's
                // Merge replaces a property of the same name, which is how tests send sktno "",
                // storeCode "" or ddlx "1" instead.
                JObject p = JObject.FromObject(new { storeCode = Shop.Store, sktno = Shop.Till, ddly = "0", ddlx = "0" });
                p.Merge(JObject.FromObject(param));
                return Shop.Post(Route + route, p);
            }

            public DataTable Rows(string sql, object arg = null)
            {
                // With no argument the query gets this till's SKTNO and ID. A caller passing its
                // own object must supply every parameter its SQL names, since the defaults are
                // then not added.
                return Shop.Db.ExecuteTable(sql, arg ?? new { SKTNO = Shop.Till, ID = Shop.Id });
            }

            public void Dispose()
            {
                Shop.Sql("DELETE FROM CRMSTUB_TRANS_ITEM WHERE TRANS_ID IN (SELECT XFJLID FROM POS_ORDER WHERE SKTNO = :SKTNO)");
                Shop.Sql("DELETE FROM CRMSTUB_TRANS WHERE ID IN (SELECT XFJLID FROM POS_ORDER WHERE SKTNO = :SKTNO)");
                // QTTHSL rows are keyed by ORDERNO as well, so returned-quantity rows a test seeds
                // for a sale of this till go with its orders.
                foreach (string table in new[] { "ORDER_ITEM", "ORDER_ITEM_DISC", "ORDER_ITEM_DISCCOUPON", "ORDER_PAY", "ORDER_ITEM_PAY", "ORDER_PERSON", "ORDER_MEM", "QTTHSL" })
                {
                    Shop.Sql("DELETE FROM " + table + " WHERE ORDERNO IN (SELECT ORDERNO FROM POS_ORDER WHERE SKTNO = :SKTNO)");
                }
                // Covers the seed rows plus rows a test may add (fee goods, CRM rules, group
                // items) and the CRM session row for the seeded user, which nothing here inserts.
                foreach (string sql in new[] {
                    "DELETE FROM POS_ORDER WHERE SKTNO = :SKTNO", "DELETE FROM RYXX WHERE PERSON_ID = :ID + 1000000000", "DELETE FROM SPSB WHERE SBID = :ID",
                    "DELETE FROM SPXX WHERE FDBH = :ID", "DELETE FROM SPBARCODE WHERE SP_ID = :ID", "DELETE FROM GTSP WHERE DEPTID = :ID",
                    "DELETE FROM SKFS WHERE CODE = :ID + 1000000000", "DELETE FROM SKTCRMCFG WHERE ID = :ID", "DELETE FROM CRMSTUB_USER WHERE USER_ID = CONCAT('u', :ID)",
                    "DELETE FROM CRMSTUB_SESSION WHERE USER_ID = CONCAT('u', :ID)", "DELETE FROM CRMSTUB_MEMBER WHERE MEMBER_ID = :ID",
                    "DELETE FROM MZKSXFSPTS WHERE FDBH = :ID", "DELETE FROM SKTGROUPITEM WHERE ID = :ID",
                    "DELETE FROM CRMSTUB_CENTRULE WHERE STORE_CODE = CONCAT('M', :ID)", "DELETE FROM CRMSTUB_DECRULE WHERE STORE_CODE = CONCAT('M', :ID)" })
                {
                    Shop.Sql(sql);
                }
                // Shop is disposed last, after every row that uses its id is gone.
                Shop.Dispose();
            }

            /// <summary>Creates an order and adds both goods, 2 × 10.00 by barcode and 1 × 25.50 by code.</summary>
            public string OrderWithGoods()
            {
                // create answers with the new order number in Data.orderNo; operatorCode names the
                // shop's cashier.
                string orderNo = (string)Post("create", new { orderFunction = 0, operatorCode = Shop.Cashier })["Data"]["orderNo"];
                // "B" + id is the SPBARCODE row of the first goods, so this becomes the line at
                // INX 0 with 2 × 10.00 = 20.00, sold by the salesperson "Y" + id.
                Assert.Equal("0", (string)Post("addgoods", new { orderNo, barcode = "B" + Shop.Id, personCode = "Y" + Shop.Id, count = "2" })["Code"]);
                // "Q" + id is both SPCODE and BARCODE of the second goods; 1 × 25.50 brings the
                // order to 45.50.
                Assert.Equal("0", (string)Post("addgoods", new { orderNo, barcode = "Q" + Shop.Id, personCode = "Y" + Shop.Id, count = "1" })["Code"]);
                return orderNo;
            }
        }

        /// <summary>
        /// Code must be anything but "0" and Msg must end with msg, so any prefix the service puts
        /// before the expected text still passes.
        /// </summary>
        private static void Refused(JObject answer, string msg)
        {
            Assert.NotEqual("0", (string)answer["Code"]);
            Assert.EndsWith(msg, (string)answer["Msg"]);
        }

        /// <summary>
        /// Each action is first refused on an empty key field, then done for real, walking one
        /// order through goods, member, promotion, CRM upload, fee goods, pay, commit, numbering
        /// and query.
        /// </summary>
        [Fact]
        public void SaleFromCreateToCommitAndQuery()
        {
            using (var till = new Till())
            {
                Refused(till.Post("create", new { orderFunction = 0, operatorCode = "" }), "收款员无效！");
                Refused(till.Post("addgoods", new { orderNo = "1", barcode = "", personCode = "Y" + till.Shop.Id, count = "1" }), "条码无效");
                string orderNo = till.OrderWithGoods();
                // Ordered by INX so row 0 is the barcode line (goods 1) and row 1 the 25.50 line.
                DataTable items = till.Rows("SELECT SP_ID, LSDJ, XSSL, XSJE, YYY, CXSPBJ, SKTNO FROM ORDER_ITEM WHERE ORDERNO = :ORDERNO ORDER BY INX", new { ORDERNO = orderNo });
                Assert.Equal(2, items.Rows.Count);
                Assert.Equal(till.Shop.Id, Convert.ToInt32(items.Rows[0]["SP_ID"]));
                Assert.Equal(20.00m, items.Rows[0]["XSJE"]);
                // The line stores the salesperson's PERSON_ID, not the code "Y" + id that was
                // sent.
                Assert.Equal(till.Saler, Convert.ToInt32(items.Rows[1]["YYY"]));

                Refused(till.Post("addmember", new { orderNo, cardNo = "", condType = "1", isNew = true }), "卡号信息无效");
                JObject member = till.Post("addmember", new { orderNo, cardNo = "V" + till.Shop.Id, condType = "1", isNew = true });
                Assert.Equal(till.Shop.Id, (int)member["Data"]["memberCardId"]);
                Assert.Equal(till.Shop.Id, Convert.ToInt32(till.Rows("SELECT HYID FROM ORDER_MEM WHERE ORDERNO = :ORDERNO", new { ORDERNO = orderNo }).Rows[0]["HYID"]));

                Refused(till.Post("preparecalculatepromotion", new { orderNo = "" }), "订单信息无效");
                // 20.00 + 25.50 = 45.50, with no promotion rules present.
                Assert.Equal("45.50", (string)till.Post("preparecalculatepromotion", new { orderNo })["Data"]["totalAmount"]);

                // the CRM store's rules: 0.1 point for each 1.00 a member spends, 5.00 off every 40.00 paid with the first cash
                till.Shop.Sql("INSERT INTO CRMSTUB_CENTRULE (STORE_CODE, KIND, RATE) VALUES (CONCAT('M', :ID), 'SALECENT', 0.1)");
                till.Shop.Sql("INSERT INTO CRMSTUB_DECRULE (STORE_CODE, PAY_TYPE, FULL_MONEY, DEC_MONEY) VALUES (CONCAT('M', :ID), :ID, 40, 5)");
                Refused(till.Post("prepare", new { orderNo = "" }), "订单信息无效");
                JObject prepare = till.Post("prepare", new { orderNo });
                Assert.Equal("45.50", (string)prepare["Data"]["totalAmount"]);
                DataRow order = till.Rows("SELECT STATUS, JLBH, XSJE, XFJLID FROM POS_ORDER WHERE ORDERNO = :ORDERNO", new { ORDERNO = orderNo }).Rows[0];
                // A prepared order has STATUS 2.
                Assert.Equal(2, Convert.ToInt32(order["STATUS"]));
                Assert.Equal(45.50m, order["XSJE"]);
                // the CRM holds the bill the till uploaded, under the id the order keeps
                Assert.Equal((int)prepare["Data"]["serverBillId"], Convert.ToInt32(order["XFJLID"]));
                Assert.Equal(45.50m, till.Rows("SELECT AMOUNT FROM CRMSTUB_TRANS WHERE ID = :ID AND KIND = 'BILL'", new { ID = order["XFJLID"] }).Rows[0]["AMOUNT"]);
                // Both lines are still there after prepare.
                Assert.Equal(2, till.Rows("SELECT * FROM ORDER_ITEM WHERE ORDERNO = :ORDERNO", new { ORDERNO = orderNo }).Rows.Count);

                // the fee goods of the store's stored-value card payments are named by goods class
                till.Shop.Sql("INSERT INTO MZKSXFSPTS (SPCODE, FDBH, SPFL) VALUES ('FEE', :ID, '02')");
                Refused(till.Post("checkpoundage", new { orderNo = "" }), "订单号无效");
                // The second goods is class '0201', which begins with the '02' of the fee row.
                Assert.Equal("FEE", (string)till.Post("checkpoundage", new { orderNo })["Data"]["goodsCode"]);

                // An empty payAmount is refused before anything is paid.
                Refused(till.Post("addpay", new { orderNo, payList = new[] { new { payCode = till.Shop.Id.ToString(), payType = "1", payAmount = "" } } }), "付款方式金额无效！");
                // 40.00 on the first pay method meets FULL_MONEY 40 once, so 5.00 comes off; 40.00
                // + 0.50 on the second method + 5.00 = 45.50 leaves 0.00 payable.
                JObject pay = till.Post("addpay", new { orderNo, payList = new[] {
                    new { payCode = till.Shop.Id.ToString(), payType = "1", payAmount = "40.00" },
                    new { payCode = till.Goods2.ToString(), payType = "1", payAmount = "0.50" } } });
                Assert.Equal("5.00", (string)pay["Data"]["decMoney"]);
                Assert.Equal("0.00", (string)pay["Data"]["amountPayable"]);
                DataTable pays = till.Rows("SELECT SKFS, SKJE FROM ORDER_PAY WHERE ORDERNO = :ORDERNO ORDER BY SKJE DESC", new { ORDERNO = orderNo });
                // Sorted by SKJE descending so the two payments come back in a fixed order.
                Assert.Equal(new object[] { 40.00m, 0.50m }, new[] { pays.Rows[0]["SKJE"], pays.Rows[1]["SKJE"] });
                // A fully paid order has STATUS 3.
                Assert.Equal(3, Convert.ToInt32(till.Rows("SELECT STATUS FROM POS_ORDER WHERE ORDERNO = :ORDERNO", new { ORDERNO = orderNo }).Rows[0]["STATUS"]));

                // the presale rules of the goods the salesperson sells (none without the promotion platform)
                Refused(till.Post("queryPresaleRule", new { orderNo, personCode = "" }), "人员信息无效");
                // Data is still a JSON object when no rule is found.
                Assert.Equal(JTokenType.Object, till.Post("queryPresaleRule", new { orderNo, personCode = "Y" + till.Shop.Id, personType = "2" })["Data"].Type);

                Refused(till.Post("commit", new { orderNo = "" }), "订单信息无效");
                JObject commit = till.Post("commit", new { orderNo });
                // 0.1 × 45.50 = 4.55 points under the SALECENT rate, added to the member's 100 to
                // make 104.55.
                Assert.Equal("4.55", (string)commit["Data"]["cent"]);
                Assert.Equal(104.55m, till.Rows("SELECT CENT FROM CRMSTUB_MEMBER WHERE MEMBER_ID = :ID").Rows[0]["CENT"]);
                order = till.Rows("SELECT STATUS, JLBH, JSSJ FROM POS_ORDER WHERE ORDERNO = :ORDERNO", new { ORDERNO = orderNo }).Rows[0];
                // A committed order has STATUS 1 and an end time in JSSJ.
                Assert.Equal(1, Convert.ToInt32(order["STATUS"]));
                Assert.NotEqual(DBNull.Value, order["JSSJ"]);
                // commit rewrites the lines: the salesperson stays in YYY and the promotion flag in CXSPBJ
                items = till.Rows("SELECT YYY, CXSPBJ, BGH, JLBH FROM ORDER_ITEM WHERE ORDERNO = :ORDERNO ORDER BY INX", new { ORDERNO = orderNo });
                Assert.Equal(till.Saler, Convert.ToInt32(items.Rows[0]["YYY"]));
                Assert.Equal(0, Convert.ToInt32(items.Rows[0]["CXSPBJ"]));
                // Committed lines carry the order's JLBH.
                Assert.Equal(order["JLBH"], items.Rows[1]["JLBH"]);
                // getmaxjlbh answers with the next number, one above the JLBH just committed;
                // sending sktno "" instead of the till's number is refused.
                Assert.Equal((Convert.ToInt32(order["JLBH"]) + 1).ToString(), (string)till.Post("getmaxjlbh", new { })["Data"]["jlbh"]);
                Refused(till.Post("getmaxjlbh", new { sktno = "" }), "收款台号[sktno]无效！");

                Refused(till.Post("query", new { storeCode = "", orderNo }), "分店编号无效");
                // Committed orders (status "1") of this till from today 00:00 to tomorrow 00:00;
                // only this order qualifies.
                JObject query = till.Post("query", new { orderNo = "", status = "1", pageNo = 0, pageSize = 10,
                    beginTime = DateTime.Today.ToString("yyyy-MM-dd HH:mm:ss"), endTime = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss") });
                Assert.Equal("1", (string)query["Data"]["orderCount"]);
                // 40.50 is 45.50 less the 5.00 taken off by the pay rule.
                Assert.Equal("40.50", (string)query["Data"]["orderList"][0]["totalAmount"]);
                // The second pay method appears by name with its 0.50.
                Assert.Contains("现金二:0.50", (string)query["Data"]["orderList"][0]["payListInfoStr"]);

                // print goes as far as the report renderer's stand-in
                Refused(till.Shop.Post(Route + "print", new { tplName = "", orderno = orderNo }), "模板名参数缺失");
            }
        }

        /// <summary>
        /// Extra addgoods fields (ckdd, ydbj, desc) must reach the line.
        /// </summary>
        [Fact]
        public void GoodsAddedWithAWarehouseKeepTheirRemarkAndBookingFlag()
        {
            using (var till = new Till())
            {
                // a booked goods under negative-sale control takes no appliance stock check for its warehouse
                till.Shop.Sql("UPDATE SPXX SET FKCXSBJ = 1 WHERE SP_ID = :ID");
                // The flag above is set before the order exists so addgoods sees it.
                string orderNo = (string)till.Post("create", new { orderFunction = 0, operatorCode = till.Shop.Cashier })["Data"]["orderNo"];
                Assert.Equal("0", (string)till.Post("addgoods", new { orderNo, barcode = "B" + till.Shop.Id, personCode = "Y" + till.Shop.Id, count = "1",
                    ckdd = "CK1", ydbj = 1, desc = "少冰" })["Code"]);
                DataRow item = till.Rows("SELECT YDBJ, DESCMSG, BZ FROM ORDER_ITEM WHERE ORDERNO = :ORDERNO", new { ORDERNO = orderNo }).Rows[0];
                // desc lands in both DESCMSG and BZ, and ydbj in YDBJ.
                Assert.Equal(new object[] { 1, "少冰", "少冰" }, new object[] { Convert.ToInt32(item["YDBJ"]), item["DESCMSG"], item["BZ"] });
            }
        }

        /// <summary>
        /// Calls the order loader directly rather than through HTTP.
        /// </summary>
        [Fact]
        public void OrderLoadedWholeWithoutATicketComesBackWithItsGoods()
        {
            using (var till = new Till())
            {
                string orderNo = till.OrderWithGoods();
                // Starts null and is filled through ref by the call.
                OrderService.Data.TicketInfo ticket = null;
                OrderService.Order.OrderDB.GetOrderInfoAll_New(till.Shop.Id, orderNo, ref ticket, out CommonService.PubData.MsgInfo msg);
                // With ticket?. a null ticket fails as 2 against null instead of throwing a
                // NullReferenceException.
                Assert.Equal(2, ticket?.GoodsList.Count);
            }
        }

        [Fact]
        public void ExchangeGoodsWithoutADiscountAmountIsRefusedWithAMessage()
        {
            using (var till = new Till())
            {
                string orderNo = till.OrderWithGoods();
                // A discount rate of 20 but an empty zkje for the shop's first goods.
                var exchange = new OrderService.Data.OrderCommReqAndRes.R_PromationGoods { id = till.Shop.Id.ToString(), deptId = till.Shop.Id.ToString(), zkje = "", zkl = "20" };
                // The answer is null and the reason comes back through msg.
                Assert.Null(OrderService.Proc.OrderCommProc.GetPromationGoods(1, till.Shop.Store, till.Shop.Till, orderNo, exchange, out CommonService.PubData.MsgInfo msg));
                Assert.NotNull(msg);
            }
        }

        /// <summary>
        /// Returns one line of a sale that exists only as rows seeded here, then commits the
        /// return.
        /// </summary>
        [Fact]
        public void CommittedSaleIsReturnedLineByLine()
        {
            using (var till = new Till())
            {
                // Committed sale "S" + id with JLBH 1 and total 45.50; the lines that follow are
                // INX 0 (2 × 10.00, GUID "G1" + id) and INX 1 (25.50, GUID "G2" + id), both by the
                // salesperson, and one payment of 45.50.
                till.Shop.Sql("INSERT INTO POS_ORDER (ORDERNO, SKTNO, JLBH, FDBH, JYLX, DDLY, DDGN, KSSJ, JSSJ, SKY, XSJE, STATUS) VALUES " +
                    "(CONCAT('S', :ID), :SKTNO, 1, :ID, 0, 0, 0, NOW(), NOW(), :ID, 45.50, 1)");
                till.Shop.Sql("INSERT INTO ORDER_ITEM (ORDERNO, SKTNO, JLBH, TCKT_INX, INX, DEPTID, DEPTCODE, SP_ID, BARCODE, CODE, INPUTCODE, LSDJ, XSSL, XSJE, ZKJE, CRMINX, GUID, YYY, CXSPBJ) VALUES " +
                    "(CONCAT('S', :ID), :SKTNO, 1, 0, 0, :ID, 'B01', :ID, CONCAT('P', :ID), CONCAT('P', :ID), CONCAT('B', :ID), 10.00, 2, 20.00, 0, 0, CONCAT('G1', :ID), :ID + 1000000000, 0), " +
                    "(CONCAT('S', :ID), :SKTNO, 1, 0, 1, :ID, 'B01', :ID + 1000000000, CONCAT('Q', :ID), CONCAT('Q', :ID), CONCAT('Q', :ID), 25.50, 1, 25.50, 0, 1, CONCAT('G2', :ID), :ID + 1000000000, 0)");
                till.Shop.Sql("INSERT INTO ORDER_PAY (ORDERNO, SKTNO, JLBH, SKFS, SKJE, YYJE) VALUES (CONCAT('S', :ID), :SKTNO, 1, :ID, 45.50, 0)");
                string sale = "S" + till.Shop.Id;

                // querygoods looks up the barcode "B" + id and answers with the goods' code "P" +
                // id; an empty sktno is refused.
                Refused(till.Post("querygoods", new { sktno = "", barcode = "B" + till.Shop.Id }), "收款台无效");
                JObject goods = till.Post("querygoods", new { barcode = "B" + till.Shop.Id });
                Assert.Equal("P" + till.Shop.Id, (string)goods["Data"]["code"]);

                // Names the sale's first line by goodsGuid with a count of -1 and money of -10.00.
                var line = new { id = till.Shop.Id.ToString(), goodsGuid = "G1" + till.Shop.Id, code = "P" + till.Shop.Id, barcode = "P" + till.Shop.Id,
                    price = "10.00", saleCount = "-1", saleMoney = "-10.00", discount = "0", deptId = till.Shop.Id.ToString(), deptCode = "B01" };
                // ddlx "1" replaces the default "0" for the return flow; an empty oldOrderNo is
                // refused.
                Refused(till.Post("backgoodsprepare", new { ddlx = "1", operatorCode = till.Shop.Cashier, oldOrderNo = "", goodsList = new[] { line } }), "原订单号无效");
                JObject back = till.Post("backgoodsprepare", new { ddlx = "1", operatorCode = till.Shop.Cashier, oldOrderNo = sale, returnReason = "退货", goodsList = new[] { line } });
                Assert.Equal("-10.00", (string)back["Data"]["totalAmount"]);
                string orderNo = (string)back["Data"]["orderNo"];
                // The return order is prepared (STATUS 2), has JYLX 1 and points back at the sale
                // by order number, till and JLBH 1.
                DataRow order = till.Rows("SELECT STATUS, JYLX, OLDORDERNO, SKTNO_OLD, JLBH_OLD, THYY, XSJE FROM POS_ORDER WHERE ORDERNO = :ORDERNO", new { ORDERNO = orderNo }).Rows[0];
                Assert.Equal(new object[] { 2, 1, sale, till.Shop.Till, 1, "退货", -10.00m },
                    new object[] { Convert.ToInt32(order["STATUS"]), Convert.ToInt32(order["JYLX"]), order["OLDORDERNO"], order["SKTNO_OLD"], Convert.ToInt32(order["JLBH_OLD"]), order["THYY"], order["XSJE"] });

                // addpay and commit also send ddlx "1"; the payment is the negative amount of the
                // return.
                Assert.Equal("0", (string)till.Post("addpay", new { ddlx = "1", orderNo, payList = new[] { new { payCode = till.Shop.Id.ToString(), payType = "1", payAmount = "-10.00" } } })["Code"]);
                Assert.Equal("0", (string)till.Post("commit", new { ddlx = "1", orderNo })["Code"]);
                order = till.Rows("SELECT STATUS, XSJE FROM POS_ORDER WHERE ORDERNO = :ORDERNO", new { ORDERNO = orderNo }).Rows[0];
                Assert.Equal(1, Convert.ToInt32(order["STATUS"]));
                Assert.Equal(-10.00m, till.Rows("SELECT SKJE FROM ORDER_PAY WHERE ORDERNO = :ORDERNO", new { ORDERNO = orderNo }).Rows[0]["SKJE"]);
                // the sale record of the return names the sale it returns
                DataRow record = till.Rows("SELECT XSJE, JYLX, SKTNO_OLD, JLBH_OLD FROM XSJL WHERE WBBH = :ORDERNO", new { ORDERNO = orderNo }).Rows[0];
                Assert.Equal(new object[] { -10.00m, 1, till.Shop.Till, 1 },
                    new object[] { record["XSJE"], Convert.ToInt32(record["JYLX"]), record["SKTNO_OLD"], Convert.ToInt32(record["JLBH_OLD"]) });
                // The returned quantity is filed under the original sale's ORDERNO, as the next
                // test seeds it by hand for a partly returned line.
                DataRow returned = till.Rows("SELECT SP_ID, THSL FROM QTTHSL WHERE ORDERNO = :ORDERNO", new { ORDERNO = sale }).Rows[0];
                Assert.Equal(till.Shop.Id, Convert.ToInt32(returned["SP_ID"]));
                Assert.Equal(1m, returned["THSL"]);
            }
        }

        /// <summary>
        /// A line of 2 with 1 already returned may give back only 1 more.
        /// </summary>
        [Fact]
        public void PartlyReturnedLineReturnsOnlyWhatIsLeft()
        {
            using (var till = new Till())
            {
                // a sale of 2 × 10.00 of which 1 was already returned
                till.Shop.Sql("INSERT INTO POS_ORDER (ORDERNO, SKTNO, JLBH, FDBH, JYLX, DDLY, DDGN, KSSJ, JSSJ, SKY, XSJE, STATUS) VALUES " +
                    "(CONCAT('S', :ID), :SKTNO, 1, :ID, 0, 0, 0, NOW(), NOW(), :ID, 20.00, 1)");
                till.Shop.Sql("INSERT INTO ORDER_ITEM (ORDERNO, SKTNO, JLBH, TCKT_INX, INX, DEPTID, DEPTCODE, SP_ID, BARCODE, CODE, INPUTCODE, LSDJ, XSSL, XSJE, ZKJE, CRMINX, GUID, YYY, CXSPBJ) VALUES " +
                    "(CONCAT('S', :ID), :SKTNO, 1, 0, 0, :ID, 'B01', :ID, CONCAT('P', :ID), CONCAT('P', :ID), CONCAT('B', :ID), 10.00, 2, 20.00, 0, 0, CONCAT('G1', :ID), :ID + 1000000000, 0)");
                till.Shop.Sql("INSERT INTO ORDER_PAY (ORDERNO, SKTNO, JLBH, SKFS, SKJE, YYJE) VALUES (CONCAT('S', :ID), :SKTNO, 1, :ID, 20.00, 0)");
                // TCKT_INX 0 and INX 0 match the sale's only line; THSL 1 of its 2 pieces is
                // already returned.
                till.Shop.Sql("INSERT INTO QTTHSL (ORDERNO, TCKT_INX, INX, SP_ID, THSL) VALUES (CONCAT('S', :ID), 0, 0, :ID, 1)");
                // For count "2" this builds saleCount "-2" and saleMoney "-20.00"; for "1", "-1"
                // and "-10.00".
                Func<string, object> line = count => new { id = till.Shop.Id.ToString(), goodsGuid = "G1" + till.Shop.Id, code = "P" + till.Shop.Id, barcode = "P" + till.Shop.Id,
                    price = "10.00", saleCount = "-" + count, saleMoney = "-" + count + "0.00", discount = "0", deptId = till.Shop.Id.ToString(), deptCode = "B01" };

                // 2 is more than the 1 left, and the refusal ends with the quantity asked for.
                Refused(till.Post("backgoodsprepare", new { ddlx = "1", operatorCode = till.Shop.Cashier, oldOrderNo = "S" + till.Shop.Id, returnReason = "退货", goodsList = new[] { line("2") } }), "退单为：-2");
                // The one piece left is accepted at -10.00.
                Assert.Equal("-10.00", (string)till.Post("backgoodsprepare", new { ddlx = "1", operatorCode = till.Shop.Cashier, oldOrderNo = "S" + till.Shop.Id, returnReason = "退货", goodsList = new[] { line("1") } })["Data"]["totalAmount"]);
            }
        }

        [Fact]
        public void FrontDiscountAndDiscountCouponLowerTheLines()
        {
            using (var till = new Till())
            {
                till.Shop.Sql("INSERT INTO CRMSTUB_CODEDCOUPON (CODE, VOUCHER_ID, CODE_COUPON_ID, NAME, BEGIN_DATE, DATE_VALID, RATE, STATUS) VALUES (CONCAT('K', :ID), 9, 72, '折扣券', '2020-01-01', '2099-12-31', 0.8, 0)");
                try
                {
                    string orderNo = till.OrderWithGoods();
                    DataTable items = till.Rows("SELECT GUID FROM ORDER_ITEM WHERE ORDERNO = :ORDERNO ORDER BY INX", new { ORDERNO = orderNo });
                    // In INX order: first is the 2 × 10.00 line, second the 25.50 line.
                    string first = (string)items.Rows[0]["GUID"], second = (string)items.Rows[1]["GUID"];

                    // An empty discountType is refused.
                    Refused(till.Post("frontdiscount", new { orderNo, goodsGuid = first, discountType = "", discount = "9" }), "前台折扣类型无效");
                    // 9 折 on 2 × 10.00 takes 2.00 off that line
                    JObject front = till.Post("frontdiscount", new { orderNo, goodsGuid = first, discountType = "0", discount = "9" });
                    // 20.00 × (1 − 0.9) = 2.00, so 45.50 becomes 43.50.
                    Assert.Equal("2.00", (string)front["Data"]["totalDiscount"]);
                    Assert.Equal("43.50", (string)front["Data"]["totalAmount"]);
                    DataRow disc = till.Rows("SELECT INX, ZKJE, ZKLX, ZKL FROM ORDER_ITEM_DISC WHERE ORDERNO = :ORDERNO", new { ORDERNO = orderNo }).Rows[0];
                    // The row is on line INX 0 with ZKLX 1, and the "9" sent is stored as the rate
                    // 0.9.
                    Assert.Equal(new object[] { 0, 2.00m, 1, 0.9m }, new object[] { Convert.ToInt32(disc["INX"]), disc["ZKJE"], Convert.ToInt32(disc["ZKLX"]), disc["ZKL"] });

                    // the CRM's 8 折 coupon on the second line: 25.50 × 0.2
                    Refused(till.Post("usediscountcoupon", new { orderNo, couponCode = "", flag = 1 }), "折扣券号无效");
                    // flag 1 applies the coupon to the order.
                    Assert.Equal("0", (string)till.Post("usediscountcoupon", new { orderNo, couponCode = "K" + till.Shop.Id, flag = 1 })["Code"]);
                    DataTable coupon = till.Rows("SELECT GUID, ZKJE, YHQNO FROM ORDER_ITEM_DISCCOUPON WHERE ORDERNO = :ORDERNO AND GUID = :GUID", new { ORDERNO = orderNo, GUID = second });
                    // 25.50 × 0.2 = 5.10, recorded against the second line's GUID.
                    Assert.Equal(5.10m, coupon.Rows[0]["ZKJE"]);

                    // The same 5.10 is written into the line's own ZKJE.
                    Assert.Equal(5.10m, till.Rows("SELECT ZKJE FROM ORDER_ITEM WHERE GUID = :GUID", new { GUID = second }).Rows[0]["ZKJE"]);

                    // prepare reads the coupon back (ORDER_ITEM_DISC ZKLX 24) and keeps it: 45.50 - 2.00 - 4.00 - 5.10
                    Assert.Equal("34.40", (string)till.Post("prepare", new { orderNo })["Data"]["totalAmount"]);
                    // After prepare the coupon discount sits in ORDER_ITEM_DISC as ZKLX 24 on line
                    // INX 1.
                    Assert.Equal(5.10m, till.Rows("SELECT ZKJE FROM ORDER_ITEM_DISC WHERE ORDERNO = :ORDERNO AND ZKLX = 24 AND INX = 1", new { ORDERNO = orderNo }).Rows[0]["ZKJE"]);
                    Assert.Equal("0", (string)till.Post("addpay", new { orderNo, payList = new[] { new { payCode = till.Shop.Id.ToString(), payType = "1", payAmount = "34.40" } } })["Code"]);
                    // Paying exactly the prepared 34.40 lets the order commit at that total.
                    Assert.Equal("34.40", (string)till.Post("commit", new { orderNo })["Data"]["totalAmount"]);
                    // the bill's confirmation at the CRM uses the coupon
                    Assert.Equal(2, Convert.ToInt32(till.Rows("SELECT STATUS FROM CRMSTUB_CODEDCOUPON WHERE CODE = :CODE", new { CODE = "K" + till.Shop.Id }).Rows[0]["STATUS"]));
                }
                finally
                {
                    // These CRM transactions are not reached by Dispose, which only finds them
                    // through POS_ORDER.XFJLID; they go before their items because they are found
                    // by a subquery on those items.
                    till.Shop.Sql("DELETE FROM CRMSTUB_TRANS WHERE KIND = 'DISCCODED' AND ID IN (SELECT TRANS_ID FROM CRMSTUB_TRANS_ITEM WHERE CODE = CONCAT('K', :ID))");
                    till.Shop.Sql("DELETE FROM CRMSTUB_TRANS_ITEM WHERE CODE = CONCAT('K', :ID)");
                    till.Shop.Sql("DELETE FROM CRMSTUB_CODEDCOUPON WHERE CODE = CONCAT('K', :ID)");
                }
            }
        }

        [Fact]
        public void ManagerCardSingleLimitCountsOnlyTheLineDiscounted()
        {
            using (var till = new Till())
            {
                // the order's manager card allows 3.00 per discount and half of any line
                string orderNo = till.OrderWithGoods();
                // Card "G" + id in the shop; 346 links it to this order through GLK_SYJL, which
                // needs ORDERNO and KH and so goes through ExecuteNonQuery.
                till.Shop.Sql("INSERT INTO SKTGLK (KH, FDBH, TYPE, NAME, ZKXE_DB, ZKXE_LJ, LJZKJE, STATUS) VALUES (CONCAT('G', :ID), :ID, 0, '店长卡', 3, 1000, 0, 0)");
                till.Shop.Sql("INSERT INTO SKTGLK_ZKL (KH, SPFL, ZKL, INX) VALUES (CONCAT('G', :ID), '', 50, 1)");
                till.Shop.Db.ExecuteNonQuery("INSERT INTO GLK_SYJL (ORDERNO, KH, INX, STATUS) VALUES (:ORDERNO, :KH, 1, 1)", new { ORDERNO = orderNo, KH = "G" + till.Shop.Id });
                try
                {
                    DataTable items = till.Rows("SELECT GUID FROM ORDER_ITEM WHERE ORDERNO = :ORDERNO ORDER BY INX", new { ORDERNO = orderNo });
                    // The first discount is 2.00, within the 3.00 limit.
                    Assert.Equal("0", (string)till.Post("frontdiscount", new { orderNo, goodsGuid = (string)items.Rows[0]["GUID"], discountType = "0", discount = "9" })["Code"]);
                    // 9 折 on 25.50 is 2.55, within the 3.00; the 2.00 already on the first line is not counted again
                    JObject front = till.Post("frontdiscount", new { orderNo, goodsGuid = (string)items.Rows[1]["GUID"], discountType = "0", discount = "9" });
                    Assert.Equal("0", (string)front["Code"]);
                    // The order's total discount is 2.00 + 2.55 = 4.55; had the 3.00 limit been
                    // checked against that sum, this call would have been refused.
                    Assert.Equal("4.55", (string)front["Data"]["totalDiscount"]);
                }
                finally
                {
                    // All three card tables are keyed by KH, which Dispose does not delete.
                    foreach (string table in new[] { "SKTGLK", "SKTGLK_ZKL", "GLK_SYJL" })
                    {
                        till.Shop.Sql("DELETE FROM " + table + " WHERE KH = CONCAT('G', :ID)");
                    }
                }
            }
        }

        [Fact]
        public void CountDiscountRowKeepsItsBillWhenAddpayWritesItAgain()
        {
            using (var till = new Till())
            {
                // 9 折 from 2 pieces of goods 1 (JSZKD bill :ID, line 2): 2.00 off
                till.Shop.Sql("INSERT INTO JSZKD (BILLID, INX, SHOPID, SP_ID, MINCOUNT, MAXCOUNT, ZKL, KSRQ, JSRQ) VALUES (:ID, 2, :ID, :ID, 2, 0, 0.9, '2020-01-01', '2099-12-31')");
                try
                {
                    // The discount is picked up at prepare: 45.50 − 2.00 = 43.50.
                    string orderNo = till.OrderWithGoods();
                    Assert.Equal("43.50", (string)till.Post("prepare", new { orderNo })["Data"]["totalAmount"]);
                    // addpay writes the discount rows again; the check after it shows what
                    // survives.
                    Assert.Equal("0", (string)till.Post("addpay", new { orderNo, payList = new[] { new { payCode = till.Shop.Id.ToString(), payType = "1", payAmount = "43.50" } } })["Code"]);
                    Assert.Equal("2.00|3|" + till.Shop.Id + "|" + till.Shop.Id + "|2", (string)till.Rows("SELECT CONCAT(ZKJE, '|', ZKLX, '|', REFNO, '|', CXDBH, '|', CXDINX) AS R FROM ORDER_ITEM_DISC WHERE ORDERNO = :ORDERNO",
                        new { ORDERNO = orderNo }).Rows[0]["R"]);
                }
                finally
                {
                    // Dispose does not delete JSZKD rows.
                    till.Shop.Sql("DELETE FROM JSZKD WHERE BILLID = :ID");
                }
            }
        }

        /// <summary>
        /// Each action is refused when the order's status does not allow it, and accepted once it
        /// does.
        /// </summary>
        [Fact]
        public void StatusesGateTheSteps()
        {
            using (var till = new Till())
            {
                string orderNo = till.OrderWithGoods();
                // a gift line (promotion flag 3) goes at prepare, the ordinary lines stay
                till.Shop.Sql("INSERT INTO ORDER_ITEM (ORDERNO, TCKT_INX, INX, SP_ID, XSSL, XSJE, CXSPBJ, GUID) SELECT ORDERNO, 0, 2, SP_ID, 1, 0, 3, 'GIFT' FROM ORDER_ITEM WHERE ORDERNO = '" + orderNo + "' AND INX = 0");
                // addpay before prepare is refused.
                Refused(till.Post("addpay", new { orderNo, payList = new[] { new { payCode = till.Shop.Id.ToString(), payType = "1", payAmount = "45.50" } } }), "此订单状态，不允许此操作！");
                Assert.Equal("0", (string)till.Post("prepare", new { orderNo })["Code"]);
                // prepare removed the gift line and kept the two ordinary ones.
                Assert.Equal(2, till.Rows("SELECT * FROM ORDER_ITEM WHERE ORDERNO = :ORDERNO", new { ORDERNO = orderNo }).Rows.Count);
                Assert.Equal("0", (string)till.Post("addpay", new { orderNo, payList = new[] { new { payCode = till.Shop.Id.ToString(), payType = "1", payAmount = "45.50" } } })["Code"]);
                Assert.Equal("0", (string)till.Post("commit", new { orderNo })["Code"]);
                // A committed order takes no member and cannot be cancelled.
                Refused(till.Post("addmember", new { orderNo, cardNo = "V" + till.Shop.Id, condType = "1", isNew = true }), "此订单状态，不允许此操作！");
                Refused(till.Post("cancel", new { orderNo }), "此订单已完成，不允许撤销！");

                // A fresh order that has not been prepared or paid can be cancelled.
                string other = (string)till.Post("create", new { orderFunction = 0, operatorCode = till.Shop.Cashier })["Data"]["orderNo"];
                Refused(till.Post("cancel", new { orderNo = "" }), "订单信息无效");
                Assert.Equal("0", (string)till.Post("cancel", new { orderNo = other })["Code"]);
                DataRow cancelled = till.Rows("SELECT STATUS, QXSJ FROM POS_ORDER WHERE ORDERNO = :ORDERNO", new { ORDERNO = other }).Rows[0];
                // A cancelled order has STATUS 4 and a cancel time in QXSJ.
                Assert.Equal(4, Convert.ToInt32(cancelled["STATUS"]));
                Assert.NotEqual(DBNull.Value, cancelled["QXSJ"]);
            }
        }

        [Fact]
        public void MaokuPostOfAnOrderGivenByKeysThatIsNotFoundEndsAsFinished()
        {
            // Only the keys, as the job passes them, of an order that no table holds.
            var keys = new OrderService.Data.TicketInfo { StoreCode = "1", OrderNo = "NF" + new Random().Next(100000, 999999), VellavanNo = "200001" };

            // No Till is made because nothing here reads or writes seeded rows; the call reports
            // success for an order that cannot be found.
            Assert.True(OrderService.Proc.OrderCommProc.DoPostOrdertoMaoku(keys, out CommonService.PubData.MsgInfo msg));
        }

        [Fact]
        public void SortNumberIsOnePerTravellerAndFlight()
        {
            using (var till = new Till())
            {
                // The flight number includes the shop id, so parallel fixtures never share sort
                // numbers.
                string flight = "F" + till.Shop.Id;
                try
                {
                    // An empty idNo is refused.
                    Refused(till.Post("getsortno", new { orderNo = "", idType = 1, idNo = "", flightNo = flight, leaveType = 1, leaveDate = "2030-01-01 10:00:00" }), "证件信息无效");
                    // Only idNo varies; flight, leave type and leave time stay fixed across calls.
                    Func<string, string> sortNo = idNo => (string)till.Post("getsortno", new { orderNo = "", idType = 1, idNo, flightNo = flight, leaveType = 1, leaveDate = "2030-01-01 10:00:00" })["Data"]["sortNo"];
                    Assert.Equal("1", sortNo("A1"));
                    Assert.Equal("2", sortNo("A2"));
                    // The same traveller on the same flight gets the same number back instead of a
                    // new one.
                    Assert.Equal("1", sortNo("A1"));
                    // Three requests leave only two rows, one for each traveller.
                    Assert.Equal(2, till.Rows("SELECT * FROM ORDER_FHDH WHERE HBH = :HBH", new { HBH = flight }).Rows.Count);
                }
                finally
                {
                    // Dispose does not delete ORDER_FHDH rows, so they are removed here by flight
                    // number.
                    till.Shop.Db.ExecuteNonQuery("DELETE FROM ORDER_FHDH WHERE HBH = :HBH", new { HBH = flight });
                }
            }
        }
    }
}
