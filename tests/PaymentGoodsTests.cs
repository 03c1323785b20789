using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using CommonService.Utils.Db;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Goods and inventory (cyapi/pos/product), mobile pay (cyapi/pos/o2o), the invoice scan (/invoice/scan) and the
    /// box-code partner (cyapi/pos/syvira), posted to the started site as a till does.
    /// </summary>
    public class PaymentGoodsTests
    {
        /// <summary>Two goods of the shop's store under one two-level category (code + "01"), a third under code + "02", with counter stock.</summary>
        private static string SeedGoods(Shop shop)
        {
            // Two random capital letters make the top-level category code, so separate runs are
            // unlikely to share one. The code is returned so that DeleteGoods can remove code,
            // code + "01", code + "02" and anything deeper by prefix.
            string code = "" + (char)('A' + new Random().Next(26)) + (char)('A' + new Random().Next(26));
            // The tests expect the category tree to follow the code prefix: the two-letter code is
            // the top level, and code + "01" and code + "02" come back as its subCategoryList.
            shop.Db.ExecuteNonQuery("INSERT INTO SPFL (SPFL, NAME, SPFLID) VALUES (:A, '水果', 1), (:B, '苹果类', 2), (:C, '乳品', 3)",
                new { A = code, B = code + "01", C = code + "02" });
            // P1 (12.5) and P2 (6.8) share category code + "01", and P3 (3.2) goes to code + "02".
            // All three carry shop.Id as store number FDBH, and their SP_IDs run :ID, :ID + 1 and
            // :ID + 2, which later updates and inventory posts address by number.
            shop.Db.ExecuteNonQuery("INSERT INTO SPXX (SP_ID, SPCODE, FDBH, BARCODE, NAME, SPGG, LSDJ, SPFL, SZSPBJ) VALUES " +
                "(:ID, 'P1', :ID, 'B1', '苹果', '500g', 12.5, :B, 1), (:ID + 1, 'P2', :ID, 'B2', '香蕉', '1kg', 6.8, :B, 2), (:ID + 2, 'P3', :ID, 'B3', '牛奶', '250ml', 3.2, :C, 1)",
                new { ID = shop.Id, B = code + "01", C = code + "02" });
            // Counter stock GZKCSL and sold quantity XSSL for each good: 100/10, 50/5 and 30/0.
            shop.Sql("INSERT INTO GTSP (DEPTID, SP_ID, GZKCSL, XSSL) VALUES (:ID, :ID, 100, 10), (:ID, :ID + 1, 50, 5), (:ID, :ID + 2, 30, 0)");
            // Each sub-category gets one brand: brand 1 under code + "01" and brand 2 under code +
            // "02". Listing code + "01" therefore shows a single brand, while the top-level code
            // spreads two brands across pages.
            shop.Db.ExecuteNonQuery("INSERT INTO SPFL_SB (SPFL, SBID, SBNAME) VALUES (:B, 1, '红富士'), (:C, 2, '光明')", new { B = code + "01", C = code + "02" });
            return code;
        }

        /// <summary>
        /// Removes what SeedGoods and the tests add. The LIKE on code + "%" also catches deeper
        /// categories such as code + "0201". The inventory tables are cleared by store number for
        /// the inventory test.
        /// </summary>
        private static void DeleteGoods(Shop shop, string code)
        {
            shop.Db.ExecuteNonQuery("DELETE FROM SPFL WHERE SPFL LIKE :C", new { C = code + "%" });
            shop.Db.ExecuteNonQuery("DELETE FROM SPFL_SB WHERE SPFL LIKE :C", new { C = code + "%" });
            shop.Sql("DELETE FROM SPXX WHERE FDBH = :ID");
            shop.Sql("DELETE FROM GTSP WHERE DEPTID = :ID");
            shop.Sql("DELETE FROM POS_INVENTORY WHERE FDBH = :ID");
            shop.Sql("DELETE FROM POS_INVENTORY_ITEM WHERE FDBH = :ID");
        }

        /// <summary>
        /// Seeds one category tree and walks the three read endpoints over it. It then checks a
        /// paged second-level listing and the parameter errors. The try/finally keeps seeded rows
        /// from outliving a failed assertion.
        /// </summary>
        [Fact]
        public void CategoriesGoodsListsAndSearchAnswerFromTheShopsGoods()
        {
            using (var shop = new Shop())
            {
                string code = SeedGoods(shop);
                try
                {
                    // categoryLevel 1 with subCategory 1 asks for top-level categories together
                    // with their children. Assert.Single expects only the seeded code to appear
                    // for this store.
                    JObject res = shop.Post("cyapi/pos/product/categorylist", new { storeCode = shop.Store, deptId = shop.Store, categoryLevel = 1, subCategory = 1 });
                    Assert.Equal("0", (string)res["Code"]);
                    JToken top = Assert.Single(res["Data"]);
                    Assert.Equal(code, (string)top["type"]);
                    Assert.Equal("水果", (string)top["typeName"]);
                    Assert.Equal(new[] { code + "01", code + "02" }, top["subCategoryList"].Select(t => (string)t["type"]));

                    // Listing code + "01" returns only P1 and P2, with P2 (6.8) expected before P1
                    // (12.5). tradeMarkId "1" asks for the brand list, which holds the one brand
                    // seeded for that category.
                    res = shop.Post("cyapi/pos/product/categorygoodslist", new { storeCode = shop.Store, type = code + "01", sortKeyword = "1", tradeMarkId = "1" });
                    Assert.Equal("0", (string)res["Code"]);
                    Assert.Equal(new[] { "香蕉", "苹果" }, res["Data"]["goodsList"].Select(t => (string)t["name"]));
                    Assert.Equal("6.8", (string)res["Data"]["goodsList"][0]["price"]);
                    Assert.Equal("红富士", (string)Assert.Single(res["Data"]["tradeMarkList"])["tradeMarkName"]);
                    // a category given by id alone (no code) has no brands to list, and is no error
                    Assert.Equal("0", (string)shop.Post("cyapi/pos/product/categorygoodslist", new { storeCode = shop.Store, typeId = "1", tradeMarkId = "1" })["Code"]);

                    // queryType "-1" with queryData "B" matches all three seeded barcodes, B1 to
                    // B3. With sortType "2", the expected order P1, P2, P3 runs from the highest
                    // price and stock down to the lowest.
                    res = shop.Post("cyapi/pos/product/searchgoods", new { storeCode = shop.Store, queryType = "-1", queryData = "B", sortKeyword = "1", sortType = "2" });
                    Assert.Equal("0", (string)res["Code"]);
                    Assert.Equal(new[] { "P1", "P2", "P3" }, res["Data"]["goodsList"].Select(t => (string)t["code"]));
                    // Stock is counter stock less quantity sold: 100 - 10 = 90, 50 - 5 = 45 and 30
                    // - 0 = 30.
                    Assert.Equal(new[] { "90", "45", "30" }, res["Data"]["goodsList"].Select(t => (string)t["stock"]));

                    // the category on page 2 lists its sub-categories from the first
                    shop.Db.ExecuteNonQuery("INSERT INTO SPFL (SPFL, NAME, SPFLID) VALUES (:A, '酸奶', 4)", new { A = code + "0201" });
                    // Moving P3 into the new code + "0201" gives that category goods of this
                    // store.
                    shop.Sql("UPDATE SPXX SET SPFL = CONCAT(SPFL, '01') WHERE FDBH = :ID AND SPCODE = 'P3'");
                    // At level 2 the seeded categories are code + "01" and code + "02". With
                    // pageSize 1, page 2 holds only code + "02", whose single child is code +
                    // "0201".
                    res = shop.Post("cyapi/pos/product/categorylist", new { storeCode = shop.Store, deptId = shop.Store, categoryLevel = 2, subCategory = 1, pageNo = 2, pageSize = 1 });
                    Assert.Equal(code + "0201", (string)Assert.Single(Assert.Single(res["Data"])["subCategoryList"])["type"]);

                    // An empty storeCode and a missing category are reported in Msg, while
                    // searchgoods reports its store error in Tips.
                    Assert.Equal("参数非法:分店号", (string)shop.Post("cyapi/pos/product/categorylist", new { storeCode = "" })["Msg"]);
                    Assert.Equal("参数非法:商品分类", (string)shop.Post("cyapi/pos/product/categorygoodslist", new { storeCode = shop.Store })["Msg"]);
                    Assert.Equal("无效的分店", (string)shop.Post("cyapi/pos/product/searchgoods", new { storeCode = "" })["Tips"]);
                }
                finally
                {
                    DeleteGoods(shop, code);
                }
            }
        }

        /// <summary>
        /// Checks that deptId and deptCode may come together with a category code, and that the
        /// brand list is paged by pageNo and pageSize.
        /// </summary>
        [Fact]
        public void CategoryGoodsListTakesTheDepartmentIdAndCodeTogetherAndPagesItsBrands()
        {
            using (var shop = new Shop())
            {
                string code = SeedGoods(shop);
                try
                {
                    // With the top-level code as type, the list covers the goods of both
                    // sub-categories, so P1, P2 and P3 all come back.
                    JObject res = shop.Post("cyapi/pos/product/categorygoodslist", new { storeCode = shop.Store, type = code, deptId = shop.Store, deptCode = "B01" });
                    Assert.Equal("0", (string)res["Code"]);
                    Assert.Equal(new[] { "P1", "P2", "P3" }, res["Data"]["goodsList"].Select(t => (string)t["code"]));

                    // pageSize 1 splits the two brands of the top-level code across pages 1 and 2.
                    // The names are sorted before comparing because the test does not fix which
                    // brand comes first.
                    JObject page1 = shop.Post("cyapi/pos/product/categorygoodslist", new { storeCode = shop.Store, type = code, tradeMarkId = "1", pageNo = 1, pageSize = 1 });
                    JObject page2 = shop.Post("cyapi/pos/product/categorygoodslist", new { storeCode = shop.Store, type = code, tradeMarkId = "1", pageNo = 2, pageSize = 1 });
                    Assert.Equal(new[] { "光明", "红富士" }, new[] { Assert.Single(page1["Data"]["tradeMarkList"]), Assert.Single(page2["Data"]["tradeMarkList"]) }
                        .Select(t => (string)t["tradeMarkName"]).OrderBy(n => n));
                }
                finally
                {
                    DeleteGoods(shop, code);
                }
            }
        }

        /// <summary>Goods found by article number (with its two item names), by pinyin code (with the brand) and, for YOYO, sorted by sales.</summary>
        [Fact]
        public void GoodsFoundByArticleNumberPinyinAndSalesQuantity()
        {
            using (var shop = new Shop())
            {
                string code = SeedGoods(shop);
                // The brand row is keyed on shop.Id like the other seeded rows, so P2's SB below
                // can point at it.
                shop.Sql("INSERT INTO SPSB (SBID, NAME) VALUES (:ID, '都乐')");
                // Only P2 gets article number H2, both item names, pinyin code XJ and this brand,
                // so each search below can expect a single hit.
                shop.Sql("UPDATE SPXX SET HH = 'H2', ITEM1NAME = '产地', ITEM2NAME = '等级', PYM = 'XJ', SB = :ID WHERE SP_ID = :ID + 1");
                // P3's SPXX sales quantity is set to 9, which the sales-sorted search below
                // expects to put P3 first.
                shop.Sql("UPDATE SPXX SET XSSL = 9 WHERE SP_ID = :ID + 2");
                try
                {
                    // queryType "2" searches by article number, and the answer carries the good's
                    // two item names.
                    JToken goods = Assert.Single(shop.Post("cyapi/pos/product/searchgoods", new { storeCode = shop.Store, queryType = "2", queryData = "H2" })["Data"]["goodsList"]);
                    Assert.Equal("产地 等级", (string)goods["item1name"] + " " + (string)goods["item2name"]);
                    // The same search can come as a queryList of type/data pairs. Type "9" with XJ
                    // finds P2 by pinyin code, and sbName carries the brand name from SPSB.
                    goods = Assert.Single(shop.Post("cyapi/pos/product/searchgoods", new { storeCode = shop.Store, queryList = new[] { new { queryType = "9", queryData = "XJ" } } })["Data"]["goodsList"]);
                    Assert.Equal("香蕉 都乐", (string)goods["name"] + " " + (string)goods["sbName"]);
                    // sortKeyword "2" with sortType "2" is expected to put P3 (sales 9) ahead of
                    // P1. This endpoint answers with Data.Items and a plu field, not goodsList and
                    // code.
                    JObject res = shop.Post("cyapi/pos/product/searchgoodsforyoyo", new { storeCode = shop.Store, sortKeyword = "2", sortType = "2" });
                    Assert.Equal(new[] { "P3", "P1" }, res["Data"]["Items"].Select(t => (string)t["plu"]));
                }
                finally
                {
                    // The brand row is removed separately because DeleteGoods does not touch SPSB.
                    shop.Sql("DELETE FROM SPSB WHERE SBID = :ID");
                    DeleteGoods(shop, code);
                }
            }
        }

        /// <summary>A till of project Project_CzDFYHC (till group item 99/5) searches by article number with its item names, and by pinyin code with the brand.</summary>
        [Fact]
        public void ProjectCzdfyhcTillFindsGoodsWithItemNamesAndBrand()
        {
            using (var shop = new Shop())
            {
                string code = SeedGoods(shop);
                // The POS_DATA row with LX 99 and ID 5 may already exist from another run, so
                // INSERT IGNORE keeps this step from failing. Only the SKTGROUPITEM row below is
                // tied to this shop.
                shop.Sql("INSERT IGNORE INTO POS_DATA (LX, ID, MC, STATUS) VALUES (99, 5, '项目代码', 1)");
                // The group item keyed on shop.Id carries the project code as its content, for
                // attribute type 99 and value 5.
                shop.Sql("INSERT INTO SKTGROUPITEM (ID, SXLX, SXVAL, CONTENT) VALUES (:ID, 99, 5, 'Project_CzDFYHC')");
                shop.Sql("INSERT INTO SPSB (SBID, NAME) VALUES (:ID, '都乐')");
                shop.Sql("UPDATE SPXX SET HH = 'H2', ITEM1NAME = '产地', ITEM2NAME = '等级', SB = :ID WHERE SP_ID = :ID + 1");
                try
                {
                    // Here queryType "2" is given both at the top and inside queryList. The result
                    // is still the one good with article number H2, together with its item names.
                    JToken goods = Assert.Single(shop.Post("cyapi/pos/product/searchgoods", new { storeCode = shop.Store, sktno = shop.Till, queryType = "2", queryList = new[] { new { queryType = "2", queryData = "H2" } } })["Data"]["goodsList"]);
                    Assert.Equal("产地 等级", (string)goods["item1name"] + " " + (string)goods["item2name"]);
                    // With two entries in queryList, the answer is still the single good P2, with
                    // its name and brand.
                    goods = Assert.Single(shop.Post("cyapi/pos/product/searchgoods", new { storeCode = shop.Store, sktno = shop.Till, queryList = new[] { new { queryType = "2", queryData = "H2" }, new { queryType = "9", queryData = "XJ" } } })["Data"]["goodsList"]);
                    Assert.Equal("香蕉 都乐", (string)goods["name"] + " " + (string)goods["sbName"]);
                }
                finally
                {
                    // Rows keyed on this shop are removed before DeleteGoods, which does not touch
                    // SKTGROUPITEM or SPSB.
                    shop.Sql("DELETE FROM SKTGROUPITEM WHERE ID = :ID");
                    shop.Sql("DELETE FROM SPSB WHERE SBID = :ID");
                    DeleteGoods(shop, code);
                }
            }
        }

        /// <summary>
        /// Restaurant food categories come from the WY_CYFL rows of a WY_SHOPDEF restaurant in this
        /// store, not from SPFL.
        /// </summary>
        [Fact]
        public void FoodCategoriesOfTheRestaurantListTheirGoods()
        {
            using (var shop = new Shop())
            {
                string code = SeedGoods(shop);
                // The restaurant's SHOPID and FDBH are both shop.Id, which ties it to the store
                // that the isFood requests name.
                shop.Sql("INSERT INTO WY_SHOPDEF (SHOPID, SHOPMC, FDBH) VALUES (:ID, '餐厅', :ID)");
                // Two food categories, with SXID :ID and :ID + 1.
                shop.Sql("INSERT INTO WY_CYFL (SXID, SXNR, SHOPID) VALUES (:ID, '热菜', :ID), (:ID + 1, '凉菜', :ID)");
                // SP_ID < :ID + 2 selects P1 and P2 only, so P3 stays outside the food category.
                shop.Sql("UPDATE SPXX SET CYFLID = :ID WHERE FDBH = :ID AND SP_ID < :ID + 2");
                try
                {
                    JObject res = shop.Post("cyapi/pos/product/categorylist", new { storeCode = shop.Store, deptId = shop.Store, isFood = 1 });
                    // The expected order follows SXID.
                    Assert.Equal(new[] { "热菜", "凉菜" }, res["Data"].Select(t => (string)t["typeName"]));

                    // typeId shop.Store names the category whose SXID is :ID, the one P1 and P2
                    // were put into.
                    res = shop.Post("cyapi/pos/product/categorygoodslist", new { storeCode = shop.Store, isFood = 1, typeId = shop.Store });
                    Assert.Equal(new[] { "P1", "P2" }, res["Data"]["goodsList"].Select(t => (string)t["code"]));
                }
                finally
                {
                    shop.Sql("DELETE FROM WY_SHOPDEF WHERE SHOPID = :ID");
                    shop.Sql("DELETE FROM WY_CYFL WHERE SHOPID = :ID");
                    DeleteGoods(shop, code);
                }
            }
        }

        /// <summary>
        /// Saves counts for two goods and checks that each count appears in both goods listings
        /// against the good it was saved for.
        /// </summary>
        [Fact]
        public void InventorySavedShowsInTheGoodsLists()
        {
            using (var shop = new Shop())
            {
                string code = SeedGoods(shop);
                try
                {
                    // inx fixes the line order. The first good is named by shop.Store and the
                    // second by Id + 1, the SP_IDs seeded for P1 and P2.
                    var goodList = new[] { new { id = shop.Store, count = "5", inx = 0 }, new { id = (shop.Id + 1).ToString(), count = "3", inx = 1 } };
                    JObject res = shop.Post("cyapi/pos/product/saveinventory", new { storeId = shop.Store, sktno = shop.Till, lsh = "L1", type = "0", bj = 0, personId = shop.Store, goodList });
                    Assert.Equal("0", (string)res["Code"]);
                    // The header is looked up by store and LSH 'L10', the value the test expects
                    // for posted lsh "L1" with type "0". Lines are joined on store and LSH and
                    // read in INX order, so row 0 holds the count of 5.
                    DataTable items = DbHelper.SelectAll("SELECT I.SPID, I.COUNT FROM POS_INVENTORY H, POS_INVENTORY_ITEM I WHERE H.FDBH = :FDBH AND H.LSH = 'L10' AND I.FDBH = H.FDBH AND I.LSH = H.LSH ORDER BY I.INX",
                        new { FDBH = shop.Id });
                    Assert.Equal(2, items.Rows.Count);
                    Assert.Equal(5, Convert.ToInt32(items.Rows[0]["COUNT"]));

                    // queryType "0" with an empty queryData lists the store's goods.
                    // queryInventory with bj "0" adds inventoryGoodCount to each entry.
                    res = shop.Post("cyapi/pos/product/searchgoods", new { storeCode = shop.Store, queryType = "0", queryData = "", queryInventory = true, bj = "0" });
                    var counted = res["Data"]["goodsList"].ToDictionary(t => (string)t["code"], t => (string)t["inventoryGoodCount"]);
                    Assert.Equal("5", counted["P1"]);
                    Assert.Equal("3", counted["P2"]);
                    // P3 was not counted, so its inventoryGoodCount comes back null rather than
                    // zero.
                    Assert.Null(counted["P3"]);

                    res = shop.Post("cyapi/pos/product/categorygoodslist", new { storeCode = shop.Store, type = code, bj = "0" });
                    // The category listing of the top-level code carries the same counts, in P1,
                    // P2, P3 order.
                    Assert.Equal(new[] { "5", "3", null }, res["Data"]["goodsList"].Select(t => (string)t["inventoryGoodCount"]));

                    // An empty storeId is refused with a message that names the field.
                    Assert.Equal("参数缺失:storeid", (string)shop.Post("cyapi/pos/product/saveinventory", new { storeId = "", goodList })["Msg"]);
                }
                finally
                {
                    DeleteGoods(shop, code);
                }
            }
        }

        /// <summary>
        /// Only checks that the report runs for today's business date and that an empty store is
        /// refused.
        /// </summary>
        [Fact]
        public void PrintReportComputesTheStoresReport()
        {
            using (var shop = new Shop())
            {
                // jzrq is today's local date, formatted yyyy-MM-dd.
                JObject res = shop.Post("cyapi/pos/product/printreport", new { storeCode = shop.Store, sktno = shop.Till, jzrq = DateTime.Now.ToString("yyyy-MM-dd") });
                Assert.Equal("0", (string)res["Code"]);
                Assert.Equal("分店无效", (string)shop.Post("cyapi/pos/product/printreport", new { storeCode = "" })["Msg"]);
            }
        }

        /// <summary>The buyer pays a recorded sale at the PRIVOLIX stand-in (127.0.0.1:8096).</summary>
        private static string BuyerPays(string outTradeNo)
        {
            // Opens a connection to the same address and port that OnGateway writes into the
            // gateway configuration. It sends one ASCII line, PAY followed by the merchant order
            // number, and returns the one-line answer; the tests expect OK followed by the fee in
            // cents.
            using (var client = new TcpClient("127.0.0.1", 8096))
            {
                byte[] line = Encoding.ASCII.GetBytes("PAY " + outTradeNo + "\n");
                client.GetStream().Write(line, 0, line.Length);
                // ReadLine waits until the listener ends its answer with a newline or closes the
                // connection.
                return new System.IO.StreamReader(client.GetStream()).ReadLine();
            }
        }

        /// <summary>
        /// Runs a PRIVOLIX test on a shop whose till reaches the gateway's stand-in (its rows as in the README), with the order
        /// no and merchant order no that it pays under; removes those rows and the order's payment records afterwards.
        /// </summary>
        private static void OnGateway(Action<Shop, string, string> test)
        {
            // Each call gets its own Shop. The gateway configuration is keyed on shop.Id and the
            // till's O2O configuration on its till number, and both name ERP code E1.
            using (var shop = new Shop())
            {
                shop.Sql("INSERT INTO POSPRIVOLIXCFG (ID, IP, PORT, ERPCODE, IS_CLOUD, IS_TRANSFORMATION) VALUES (:ID, '127.0.0.1', '8096', 'E1', 1, 1)");
                shop.Sql("INSERT INTO POSO2OCFG (SKTNO, PRIVOLIX_MCHID, ERPCODE) VALUES (:SKTNO, '', 'E1')");
                // Order number O + Id and merchant order number OT + Id are unique per shop. The
                // finally block below removes payment records by this order number.
                string orderNo = "O" + shop.Id;
                try
                {
                    test(shop, orderNo, "OT" + shop.Id);
                }
                finally
                {
                    shop.Sql("DELETE FROM POSPRIVOLIXCFG WHERE ID = :ID");
                    shop.Sql("DELETE FROM POSO2OCFG WHERE SKTNO = :SKTNO");
                    // Payment records are matched by ORDERNO, so rows written under any merchant
                    // or refund number of this order go too.
                    shop.Db.ExecuteNonQuery("DELETE FROM ORDER_PAYMENT_DETAIL WHERE ORDERNO = :ORDERNO", new { ORDERNO = orderNo });
                }
            }
        }

        /// <summary>
        /// A sale starts in process, and a query before payment fails. The same query after
        /// BuyerPays succeeds and records the payment.
        /// </summary>
        [Fact]
        public void O2oSaleIsUnpaidAtTheGatewayUntilTheBuyerPaysAndTheQuerySavesIt()
        {
            OnGateway((shop, orderNo, outTradeNo) =>
            {
                // TotalFee is in cents: 1970 shows as 19.70 in the payment rows checked below.
                JObject res = shop.Post("cyapi/pos/o2o/PosPay_o2o", new
                {
                    AppCode = "PRIVOLIX", AppType = "SALE", PosId = shop.Till, ReceiptNo = "1", Orderno = orderNo, PayCode = shop.Store,
                    Guid = "G1", OutTradeNo = outTradeNo, TotalFee = "1970", BuyerCode = "134567890123456789", PersonId = shop.Store
                });
                Assert.Equal("0", (string)res["Code"]);
                // The sale answers with Code 0, but its trade state is INPROCESS because the buyer
                // has not paid yet.
                Assert.Equal("1", (string)res["Data"]["returnflag"]);
                Assert.Equal("INPROCESS", (string)res["Data"]["tradeState"]);

                // The query names the sale by OutTradeNo_Old and carries a new Guid. The same
                // object is posted both before and after payment.
                var query = new { AppCode = "PRIVOLIX", AppType = "SALEQUERY", PosId = shop.Till, ReceiptNo = "1", Orderno = orderNo, PayCode = shop.Store, Guid = "G2", OutTradeNo_Old = outTradeNo, PersonId = shop.Store };
                res = shop.Post("cyapi/pos/o2o/PosPay_o2o", query);
                Assert.Equal("-1", (string)res["Code"]);
                Assert.Equal("订单未支付", (string)res["Msg"]);

                // BuyerPays settles the sale at the listener, which answers with the fee it took.
                Assert.Equal("OK 1970", BuyerPays(outTradeNo));
                res = shop.Post("cyapi/pos/o2o/PosPay_o2o", query);
                Assert.Equal("0", (string)res["Code"]);
                Assert.Equal("支付成功", (string)res["Data"]["tradeState"]);
                // actTotalFee comes back as an integer number of cents.
                Assert.Equal(1970, (int)res["Data"]["actTotalFee"]);

                // Three rows in INX order: the 19.70 sale under the merchant number with STATUS 0;
                // a 0.00 row with STATUS 1 and no merchant number; and, after the paid query, an
                // LX 3 row of 19.70 with STATUS 1.
                Assert.Equal(new[] { "0 19.70 0 " + outTradeNo, "0 0.00 1 ", "3 19.70 1 " + outTradeNo }, PaymentRows(orderNo));

                // Only AppCode, AppType and PosId are sent, and the empty AppType is what the
                // message names.
                res = shop.Post("cyapi/pos/o2o/PosPay_o2o", new { AppCode = "PRIVOLIX", AppType = "", PosId = shop.Till });
                Assert.Equal("交易类型[AppType]错误", (string)res["Msg"]);
            });
        }

        /// <summary>Posts a PRIVOLIX PosPay_o2o of the shop's till (the gateway's rows as in the README) with the given fields.</summary>
        private static JObject O2o(Shop shop, string appType, object fields)
        {
            // Builds the fields that each PosPay_o2o call here shares, then merges the test's own
            // fields into them. JObject.Merge replaces a property that appears in both, so a test
            // can override a base field.
            JObject param = JObject.FromObject(new { AppCode = "PRIVOLIX", AppType = appType, PosId = shop.Till, ReceiptNo = "1", PayCode = shop.Store, PersonId = shop.Store });
            param.Merge(JObject.FromObject(fields));
            return shop.Post("cyapi/pos/o2o/PosPay_o2o", param);
        }

        /// <summary>LX, SKJE, STATUS and WBDDH of an order's ORDER_PAYMENT_DETAIL rows.</summary>
        private static IEnumerable<string> PaymentRows(string orderNo)
        {
            // INX order makes the sequence stable, so tests can compare the whole list. An empty
            // WBDDH shows as a trailing space.
            DataTable rows = DbHelper.SelectAll("SELECT LX, SKJE, STATUS, WBDDH FROM ORDER_PAYMENT_DETAIL WHERE ORDERNO = :ORDERNO ORDER BY INX", new { ORDERNO = orderNo });
            return rows.Rows.Cast<DataRow>().Select(r => r["LX"] + " " + r["SKJE"] + " " + r["STATUS"] + " " + r["WBDDH"]);
        }

        /// <summary>
        /// A paid 19.70 sale is partly refunded with 5.00 and the refund is queried. A second
        /// refund beyond the remaining amount is then refused.
        /// </summary>
        [Fact]
        public void O2oRefundOfAPaidSaleIsRecordedQueriedAndRefusedBeyondItsRest()
        {
            OnGateway((shop, orderNo, outTradeNo) =>
            {
                // Refund numbers RF + Id and, for the refused refund, RG + Id keep the two refunds
                // apart in the payment rows.
                string refundNo = "RF" + shop.Id;
                O2o(shop, "SALE", new { Orderno = orderNo, Guid = "G1", OutTradeNo = outTradeNo, TotalFee = "1970", BuyerCode = "134567890123456789" });
                Assert.Equal("OK 1970", BuyerPays(outTradeNo));
                // TotalFee 500 of TotalFee_Old 1970 refunds 5.00. OutTradeNo is the refund's own
                // number, and OutTradeNo_Old is the paid sale's number.
                JObject res = O2o(shop, "REFUND", new { Orderno = orderNo, Guid = "G2", OutTradeNo = refundNo, OutTradeNo_Old = outTradeNo, TotalFee = "500", TotalFee_Old = "1970" });
                Assert.Equal("0", (string)res["Code"]);
                Assert.Equal(500, (int)res["Data"]["actTotalFee"]);
                Assert.Equal(refundNo, (string)res["Data"]["outRefundNo"]);

                // The refund query names both numbers. Its answer gives the refunded 500 and, as
                // outTradeNo, the number of the original sale.
                res = O2o(shop, "REFUNDQUERY", new { Orderno = orderNo, Guid = "G3", OutTradeNo = refundNo, OutTradeNo_Old = outTradeNo });
                Assert.Equal("0", (string)res["Code"]);
                Assert.Equal(500, (int)res["Data"]["actTotalFee"]);
                Assert.Equal(outTradeNo, (string)res["Data"]["outTradeNo"]);

                // After 500 of 1970, 1470 cents remain refundable, so a refund of 1500 is refused
                // with a message stating both figures.
                res = O2o(shop, "REFUND", new { Orderno = orderNo, Guid = "G4", OutTradeNo = "RG" + shop.Id, OutTradeNo_Old = outTradeNo, TotalFee = "1500", TotalFee_Old = "1970" });
                Assert.Equal("-1", (string)res["Code"]);
                Assert.Equal("退款金额1500超过可退金额1470", (string)res["Msg"]);

                // In INX order: the sale and its 0.00 row; the refund under RF at STATUS 0 and
                // then 1; an LX 4 row of 5.00 under the sale's number; and the refused refund of
                // 15.00 under RG, still at STATUS 0.
                Assert.Equal(new[] { "0 19.70 0 " + outTradeNo, "0 0.00 1 ", "2 5.00 0 " + refundNo, "2 5.00 1 " + refundNo, "4 5.00 1 " + outTradeNo, "2 15.00 0 RG" + shop.Id },
                    PaymentRows(orderNo));
            });
        }

        /// <summary>
        /// A refund that carries goods detail in Attach, here a weighed good with a four-decimal
        /// quantity, goes through for the full amount.
        /// </summary>
        [Fact]
        public void O2oRefundOfWeighedGoodsIsSent()
        {
            OnGateway((shop, orderNo, outTradeNo) =>
            {
                O2o(shop, "SALE", new { Orderno = orderNo, Guid = "G1", OutTradeNo = outTradeNo, TotalFee = "1543", BuyerCode = "134567890123456789" });
                Assert.Equal("OK 1543", BuyerPays(outTradeNo));
                // lsdj 1250 times quantity 1.2345 gives 1543.125, which matches the 1543 cents of
                // the sale and of the refund.
                string goods = "[{\"spcode\":\"P1\",\"spbarcode\":\"B1\",\"spname\":\"苹果\",\"splm\":\"01\",\"splmmc\":\"水果\",\"spsb\":\"1\",\"lsdj\":\"1250\",\"quantity\":\"1.2345\",\"unit\":\"kg\",\"obligate\":\"\"}]";
                JObject res = O2o(shop, "REFUND", new { Orderno = orderNo, Guid = "G2", OutTradeNo = "RF" + shop.Id, OutTradeNo_Old = outTradeNo, TotalFee = "1543", TotalFee_Old = "1543", Attach = goods });
                Assert.Equal("0", (string)res["Code"]);
                Assert.Equal(1543, (int)res["Data"]["actTotalFee"]);
            });
        }

        /// <summary>
        /// Cancels a sale that the buyer never paid, then checks the query answer and the payment
        /// rows.
        /// </summary>
        [Fact]
        public void O2oCancelClosesAnUnpaidSale()
        {
            OnGateway((shop, orderNo, outTradeNo) =>
            {
                O2o(shop, "SALE", new { Orderno = orderNo, Guid = "G1", OutTradeNo = outTradeNo, TotalFee = "1970", BuyerCode = "134567890123456789" });
                // CANCEL names the unpaid sale by OutTradeNo_Old, and no BuyerPays call comes
                // before it.
                JObject res = O2o(shop, "CANCEL", new { Orderno = orderNo, Guid = "G2", OutTradeNo_Old = outTradeNo, TotalFee = "1970" });
                Assert.Equal("0", (string)res["Code"]);
                Assert.Equal("SUCCESS", (string)res["Data"]["tradeState"]);
                // After the cancel, a query of the same sale is refused with its message in Msg.
                Assert.Equal("交易已关闭", (string)O2o(shop, "SALEQUERY", new { Orderno = orderNo, Guid = "G3", OutTradeNo_Old = outTradeNo })["Msg"]);
                // The sale and its 0.00 row, then an LX 1 row of 19.70 at STATUS 0 and an LX 1 row
                // of 0.00 at STATUS 1 that carries the sale's number.
                Assert.Equal(new[] { "0 19.70 0 " + outTradeNo, "0 0.00 1 ", "1 19.70 0 ", "1 0.00 1 " + outTradeNo }, PaymentRows(orderNo));
            });
        }

        /// <summary>
        /// Posts a form straight to invoice/scan under Shop.Site, bypassing Shop.Post, and returns
        /// the body as plain text. Each .Result blocks until the response is read.
        /// </summary>
        private static string Scan(string sktno, string jlbh, string content)
        {
            using (var client = new HttpClient())
            {
                var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "sktno", sktno }, { "jlbh", jlbh }, { "content", content } });
                return client.PostAsync(Shop.Site + "invoice/scan", form).Result.Content.ReadAsStringAsync().Result;
            }
        }

        /// <summary>
        /// The first scan of a record is accepted and stored. A repeat is answered from the stored
        /// scan, and a missing record number is refused.
        /// </summary>
        [Fact]
        public void InvoiceScanIsKeptAndAnsweredFromTheScansKept()
        {
            // A random till number keeps this test's DZFP_SCAN rows apart. The scan is stored with
            // it in OPERATER and the record number in ORDERNO, as the query below expects.
            string till = "T" + new Random().Next(100000, 999999999);
            try
            {
                Assert.Equal("记录88扫码开票已受理", Scan(till, "88", "QR1"));
                DataTable dt = DbHelper.SelectAll("SELECT CONTENT FROM DZFP_SCAN WHERE OPERATER = :OPERATER AND ORDERNO = '88'", new { OPERATER = till });
                Assert.Equal("QR1", dt.Rows[0]["CONTENT"]);
                // Scanning the same record again is answered with the record number and a date,
                // here today's, instead of a second acceptance.
                Assert.StartsWith("记录88已于" + DateTime.Now.ToString("yyyy-MM-dd"), Scan(till, "88", "QR1"));
                // An empty record number is refused, and the answer reports the missing parameter.
                Assert.Equal("扫码开票异常:参数缺失:记录编号", Scan(till, "", "QR1"));
            }
            finally
            {
                // This test has no Shop, so cleanup goes through DbHelper by the random till
                // number.
                DbHelper.InsertOrUpdateSqlWithTran("DELETE FROM DZFP_SCAN WHERE OPERATER = :OPERATER", new { OPERATER = till });
            }
        }

        /// <summary>
        /// A prepared order of 19.70 (two goods) on the shop's till (no CRM bill), pay codes for stored value (:ID + 1), coupons (:ID + 2,
        /// coupon type :ID) and bank cards (:ID + 3), the till's SKTCRMCFG row at the CRM stand-in (127.0.0.1:8092) and, there,
        /// a login user and two members :ID and :ID + 1 with 90.00 and 50.00 stored and a coupon of 20.00 and 10.00 each.
        /// </summary>
        private static string SeedOrder(Shop shop)
        {
            // Every statement below draws :ID, :SKTNO, :ORDERNO, :USER_ID and :URL from one
            // parameter object.
            string orderNo = "PO" + shop.Id;
            var ids = new { ID = shop.Id, SKTNO = shop.Till, ORDERNO = orderNo, USER_ID = "u" + shop.Id, URL = "127.0.0.1:8092" };
            // The item totals are 12.50 x 1 + 3.60 x 2 = 12.50 + 7.20 = 19.70, equal to the
            // order's XSJE.
            foreach (string sql in new[] {
                "INSERT INTO POS_ORDER (ORDERNO, SKTNO, JLBH, FDBH, JYLX, DDLY, DDGN, KSSJ, SKY, XSJE, STATUS, XFJLID, JZRQ) VALUES (:ORDERNO, :SKTNO, :ID, :ID, 0, 0, 0, NOW(), :ID, 19.70, 2, 0, DATE_FORMAT(NOW(), '%Y-%m-%d'))",
                "INSERT INTO ORDER_ITEM (ORDERNO, TCKT_INX, INX, DEPTID, SP_ID, BARCODE, LSDJ, XSSL, XSJE, ZKJE, GUID) VALUES (:ORDERNO, 0, 0, :ID, :ID, 'B1', 12.50, 1, 12.50, 0, 'g1'), (:ORDERNO, 0, 1, :ID, :ID + 1, 'B2', 3.60, 2, 7.20, 0, 'g2')",
                "INSERT INTO SPXX (SP_ID, SPCODE, FDBH, BARCODE, NAME, LSDJ) VALUES (:ID, 'P1', :ID, 'B1', '苹果', 12.5), (:ID + 1, 'P2', :ID, 'B2', '牛奶', 3.6)",
                "INSERT INTO SKFS (CODE, NAME, TYPE, YHQID) VALUES (:ID + 1, '储值卡', 4, NULL), (:ID + 2, '优惠券', 5, :ID), (:ID + 3, '银行卡', 3, NULL)",
                "INSERT INTO VELLAVAN_SKFS (SKTNO, SKFSID) VALUES (:SKTNO, :ID + 1), (:SKTNO, :ID + 2), (:SKTNO, :ID + 3)",
                "INSERT INTO SKTCRMCFG (ID, SKTNO, MDDM, CRMUSER, CRMPASSWD, SHDM, MDID, URL) VALUES (:ID, :SKTNO, 'M1', :USER_ID, 'pw', 'S1', :ID, :URL)",
                "INSERT INTO CRMSTUB_USER (USER_ID, PASSWD) VALUES (:USER_ID, 'pw')",
                "INSERT INTO CRMSTUB_MEMBER (MEMBER_ID, CODE, BALANCE) VALUES (:ID, 'C1', 90), (:ID + 1, 'C2', 50)",
                "INSERT INTO CRMSTUB_COUPON (MEMBER_ID, VOUCHER_ID, BALANCE) VALUES (:ID, :ID, 20), (:ID + 1, :ID, 10)" })
            {
                shop.Db.ExecuteNonQuery(sql, ids);
            }
            return orderNo;
        }

        /// <summary>
        /// Removes the order, its items and pay rows, the pay codes, the CRM configuration and the
        /// CRMSTUB rows of members :ID and :ID + 1.
        /// </summary>
        private static void DeleteOrder(Shop shop, string orderNo)
        {
            var ids = new { ID = shop.Id, SKTNO = shop.Till, ORDERNO = orderNo, USER_ID = "u" + shop.Id };
            // CRMSTUB_TRANS is cleared before CRMSTUB_TRANS_ITEM because the first delete finds
            // its ids through the items; in the other order the transactions would stay.
            foreach (string sql in new[] {
                "DELETE FROM POS_ORDER WHERE ORDERNO = :ORDERNO", "DELETE FROM SPXX WHERE FDBH = :ID", "DELETE FROM ORDER_ITEM WHERE ORDERNO = :ORDERNO", "DELETE FROM ORDER_PAY WHERE ORDERNO = :ORDERNO",
                "DELETE FROM ORDER_PAYMENT_CRM WHERE ORDERNO = :ORDERNO", "DELETE FROM ORDER_PAYMENT_DETAIL WHERE ORDERNO = :ORDERNO",
                "DELETE FROM SKFS WHERE CODE IN (:ID + 1, :ID + 2, :ID + 3)", "DELETE FROM VELLAVAN_SKFS WHERE SKTNO = :SKTNO", "DELETE FROM SKTCRMCFG WHERE ID = :ID",
                "DELETE FROM CRMJYBZ WHERE SKTNO = :SKTNO", "DELETE FROM CRMSTUB_USER WHERE USER_ID = :USER_ID", "DELETE FROM CRMSTUB_SESSION WHERE USER_ID = :USER_ID",
                "DELETE FROM CRMSTUB_TRANS WHERE ID IN (SELECT TRANS_ID FROM CRMSTUB_TRANS_ITEM WHERE MEMBER_ID IN (:ID, :ID + 1))",
                "DELETE FROM CRMSTUB_TRANS_ITEM WHERE MEMBER_ID IN (:ID, :ID + 1)",
                "DELETE FROM CRMSTUB_MEMBER WHERE MEMBER_ID IN (:ID, :ID + 1)", "DELETE FROM CRMSTUB_COUPON WHERE MEMBER_ID IN (:ID, :ID + 1)" })
            {
                shop.Db.ExecuteNonQuery(sql, ids);
            }
        }

        /// <summary>
        /// Reads BALANCE for members :ID and :ID + 1 from the named table in MEMBER_ID order, so
        /// index 0 is the first member.
        /// </summary>
        private static string[] Crm(Shop shop, string table)
        {
            DataTable dt = DbHelper.SelectAll("SELECT BALANCE FROM " + table + " WHERE MEMBER_ID IN (:A, :B) ORDER BY MEMBER_ID", new { A = shop.Id, B = shop.Id + 1 });
            return dt.Rows.Cast<DataRow>().Select(r => r["BALANCE"].ToString()).ToArray();
        }

        /// <summary>
        /// One string per CRM payment line, in INX order: amount, status and " T" when TRANSID is
        /// positive. A null TRANSID counts as 0 and adds nothing.
        /// </summary>
        private static string[] Lines(string orderNo)
        {
            DataTable dt = DbHelper.SelectAll("SELECT CARDID, SKJE, STATUS, TRANSID FROM ORDER_PAYMENT_CRM WHERE ORDERNO = :ORDERNO ORDER BY INX", new { ORDERNO = orderNo });
            return dt.Rows.Cast<DataRow>().Select(r => r["SKJE"] + " " + r["STATUS"] + (Convert.ToInt32(r["TRANSID"] is DBNull ? 0 : r["TRANSID"]) > 0 ? " T" : "")).ToArray();
        }

        /// <summary>
        /// Sums the order's ORDER_PAY rows. With no rows SUM gives NULL, and DBNull prints as an
        /// empty string, the value the coupon tests expect after a cancel.
        /// </summary>
        private static string Paid(string orderNo)
        {
            DataTable dt = DbHelper.SelectAll("SELECT SUM(SKJE) S FROM ORDER_PAY WHERE ORDERNO = :ORDERNO", new { ORDERNO = orderNo });
            return dt.Rows[0]["S"].ToString();
        }

        /// <summary>
        /// Pays the whole order from two stored-value cards, queries the lines, cancels them, and
        /// then checks a closed order and a missing store.
        /// </summary>
        [Fact]
        public void StoredValuePaymentIsConsumedQueriedAndCancelledAtTheCrm()
        {
            using (var shop = new Shop())
            {
                string orderNo = SeedOrder(shop);
                try
                {
                    // The stored-value pay code is :ID + 1, as seeded in SKFS.
                    string czk = (shop.Id + 1).ToString();
                    // 10.00 from member C1 and 9.70 from C2 pay the whole 19.70 order. The
                    // balances sent are the members' seeded 90.00 and 50.00.
                    var cards = new[] { new { payCode = czk, cardNo = "C1", cardId = shop.Id, amount = "10.00", balance = "90.00" }, new { payCode = czk, cardNo = "C2", cardId = shop.Id + 1, amount = "9.70", balance = "50.00" } };
                    JObject res = shop.Post("cyapi/pos/payment/Consume", new { orderno = orderNo, storeCode = shop.Store, guid = "G1", type = 2, saleType = 0, czkCard = cards });
                    Assert.Equal("0", (string)res["Code"]);
                    // 19.70 - 10.00 - 9.70 leaves 0.00 payable.
                    Assert.Equal("0.00", (string)res["Data"]["amountPayable"]);
                    Assert.Equal(new[] { "10.00 1 T", "9.70 1 T" }, Lines(orderNo));
                    // The CRM balances drop to 90.00 - 10.00 = 80.00 and 50.00 - 9.70 = 40.30.
                    Assert.Equal(new[] { "80.00", "40.30" }, Crm(shop, "CRMSTUB_MEMBER"));
                    Assert.Equal("19.70", Paid(orderNo));

                    // A query by order, pay code and type 2 returns the card lines with their
                    // amounts and status 1.
                    res = shop.Post("cyapi/pos/payment/Query", new { orderNo, code = czk, type = 2 });
                    Assert.Equal(new[] { "10.00 1", "9.70 1" }, res["Data"]["czkCard"].Select(t => (string)t["amount"] + " " + (string)t["status"]));
                    // a query without a payment code lists the order's card payments of every code
                    res = shop.Post("cyapi/pos/payment/Query", new { orderNo, type = 2 });
                    Assert.Equal(2, res["Data"]["czkCard"].Count());

                    // Cancel names the same cards and pay code. The lines move to status 2 and
                    // keep their transaction ids, the balances return to their seeded values, and
                    // 19.70 is payable again.
                    res = shop.Post("cyapi/pos/payment/Cancel", new { orderno = orderNo, storeCode = shop.Store, sktno = shop.Till, jlbh = shop.Store, guid = "G1", type = 2, code = czk, czkCard = cards });
                    Assert.Equal("0", (string)res["Code"]);
                    Assert.Equal("19.70", (string)res["Data"]["data"]["amountPayable"]);
                    Assert.Equal(new[] { "10.00 2 T", "9.70 2 T" }, Lines(orderNo));
                    Assert.Equal(new[] { "90.00", "50.00" }, Crm(shop, "CRMSTUB_MEMBER"));

                    // a closed order refuses the pay; the cards' reversal then fails too (each card has two lines) and is reported
                    shop.Db.ExecuteNonQuery("UPDATE POS_ORDER SET STATUS = 6 WHERE ORDERNO = :ORDERNO", new { ORDERNO = orderNo });
                    // A fresh guid is used after the order status is set to 6.
                    res = shop.Post("cyapi/pos/payment/Consume", new { orderno = orderNo, storeCode = shop.Store, guid = "G3", type = 2, saleType = 0, czkCard = cards });
                    Assert.Equal("此订单状态，不允许此操作！取消收款方式失败", (string)res["Msg"]);

                    // With an empty storeCode the request is refused, and the message is in Tips.
                    res = shop.Post("cyapi/pos/payment/Consume", new { orderno = orderNo, storeCode = "", guid = "G2", type = 2, czkCard = cards });
                    Assert.Equal("storeCode数据缺失", (string)res["Tips"]);
                }
                finally
                {
                    DeleteOrder(shop, orderNo);
                }
            }
        }

        /// <summary>
        /// Pays part of the order with two member coupons through Consume_CRM, then queries the
        /// lines, cancels them and checks a missing guid.
        /// </summary>
        [Fact]
        public void CouponPaymentIsConsumedQueriedAndCancelledAtTheCrm()
        {
            using (var shop = new Shop())
            {
                string orderNo = SeedOrder(shop);
                try
                {
                    // Coupon pay code :ID + 2, whose SKFS row ties it to coupon type :ID.
                    string yhq = (shop.Id + 2).ToString();
                    var coupons = new[] { new { cardId = shop.Id, cardCode = "C1", couponType = shop.Id, usedMoney = "5.00", balance = "20.00", payCode = yhq }, new { cardId = shop.Id + 1, cardCode = "C2", couponType = shop.Id, usedMoney = "3.00", balance = "10.00", payCode = yhq } };
                    // Consume_CRM takes the coupons as yhqCard with type 4. 5.00 + 3.00 leave
                    // 19.70 - 8.00 = 11.70 payable.
                    JObject res = shop.Post("cyapi/pos/payment/Consume_CRM", new { orderno = orderNo, storeCode = shop.Store, guid = "G1", type = 4, saleType = 0, yhqCard = coupons });
                    Assert.Equal("0", (string)res["Code"]);
                    Assert.Equal("11.70", (string)res["Data"]["amountPayable"]);
                    Assert.Equal(new[] { "5.00 1 T", "3.00 1 T" }, Lines(orderNo));
                    // Coupon balances become 20 - 5 = 15.00 and 10 - 3 = 7.00.
                    Assert.Equal(new[] { "15.00", "7.00" }, Crm(shop, "CRMSTUB_COUPON"));

                    res = shop.Post("cyapi/pos/payment/Query", new { orderNo, code = yhq, type = 4 });
                    Assert.Equal(new[] { "C1 5.00", "C2 3.00" }, res["Data"]["yhqCard"].Select(t => (string)t["cardCode"] + " " + (string)t["usedMoney"]));
                    res = shop.Post("cyapi/pos/payment/Query", new { orderNo, type = 4 });
                    Assert.Equal(2, res["Data"]["yhqCard"].Count());

                    res = shop.Post("cyapi/pos/payment/Cancel", new { orderno = orderNo, storeCode = shop.Store, sktno = shop.Till, jlbh = shop.Store, guid = "G1", type = 4, code = yhq, yhqCard = coupons });
                    Assert.Equal("0", (string)res["Code"]);
                    Assert.Equal(new[] { "5.00 2 T", "3.00 2 T" }, Lines(orderNo));
                    Assert.Equal(new[] { "20.00", "10.00" }, Crm(shop, "CRMSTUB_COUPON"));
                    // After the cancel no ORDER_PAY total is left, which Paid reads as an empty
                    // string.
                    Assert.Equal("", Paid(orderNo));

                    // An empty guid is refused, and the message is in Tips.
                    res = shop.Post("cyapi/pos/payment/Consume_CRM", new { orderno = orderNo, storeCode = shop.Store, guid = "", type = 4, yhqCard = coupons });
                    Assert.Equal("guid数据缺失", (string)res["Tips"]);
                }
                finally
                {
                    DeleteOrder(shop, orderNo);
                }
            }
        }

        /// <summary>
        /// Pays part of the order with two coded coupons through Consume, then queries and cancels
        /// them, and checks that a coupon cannot pay more than its balance.
        /// </summary>
        [Fact]
        public void CodedCouponPaymentIsConsumedQueriedAndCancelledAtTheCrm()
        {
            using (var shop = new Shop())
            {
                string orderNo = SeedOrder(shop);
                // Coupon codes K + Id + "-1" and "-2" are unique per shop, and A sorts before B
                // under ORDER BY CODE.
                var codes = new { A = "K" + shop.Id + "-1", B = "K" + shop.Id + "-2" };
                try
                {
                    // Both coded coupons stay valid far ahead and hold 5 and 3, the amounts paid
                    // below.
                    shop.Db.ExecuteNonQuery("INSERT INTO CRMSTUB_CODEDCOUPON (CODE, NAME, BALANCE, DATE_VALID) VALUES (:A, '编码券', 5, '2099-12-31'), (:B, '编码券', 3, '2099-12-31')", codes);
                    // Coupons joins the two coupons' STATUS values in code order. This local Lines
                    // shadows the class helper and starts each line with CARDID, which the
                    // assertions expect to hold the coupon code.
                    string Coupons() => string.Join(",", DbHelper.SelectAll("SELECT STATUS FROM CRMSTUB_CODEDCOUPON WHERE CODE IN (:A, :B) ORDER BY CODE", codes).Rows.Cast<DataRow>().Select(r => r["STATUS"]));
                    string[] Lines() => DbHelper.SelectAll("SELECT CARDID, SKJE, STATUS FROM ORDER_PAYMENT_CRM WHERE ORDERNO = :ORDERNO ORDER BY INX", new { ORDERNO = orderNo })
                        .Rows.Cast<DataRow>().Select(r => r["CARDID"] + " " + r["SKJE"] + " " + r["STATUS"]).ToArray();
                    string bmq = (shop.Id + 2).ToString();
                    var coupons = new[] { new { payCode = bmq, couponCode = codes.A, amount = "5.00" }, new { payCode = bmq, couponCode = codes.B, amount = "3.00" } };
                    // Coded coupons go through Consume as bmqCard under the coupon pay code. 8.00
                    // of 19.70 leaves 11.70 payable.
                    JObject res = shop.Post("cyapi/pos/payment/Consume", new { orderno = orderNo, storeCode = shop.Store, guid = "G1", type = 4, saleType = 0, bmqCard = coupons });
                    Assert.Equal("0", (string)res["Code"]);
                    Assert.Equal("11.70", (string)res["Data"]["amountPayable"]);
                    Assert.Equal(new[] { codes.A + " 5.00 1", codes.B + " 3.00 1" }, Lines());
                    // Both coupons show STATUS 2 after the consume and 0 after the cancel below.
                    Assert.Equal("2,2", Coupons());

                    res = shop.Post("cyapi/pos/payment/Query", new { orderNo, code = bmq, type = 4 });
                    Assert.Equal(new[] { "5.00", "3.00" }, res["Data"]["yhqCard"].Select(t => (string)t["usedMoney"]));

                    res = shop.Post("cyapi/pos/payment/Cancel", new { orderno = orderNo, storeCode = shop.Store, sktno = shop.Till, jlbh = shop.Store, guid = "G1", type = 4, code = bmq, bmqCard = coupons });
                    Assert.Equal("0", (string)res["Code"]);
                    Assert.Equal(new[] { codes.A + " 5.00 2", codes.B + " 3.00 2" }, Lines());
                    Assert.Equal("0,0", Coupons());
                    Assert.Equal("", Paid(orderNo));

                    // a coupon pays no more than it holds
                    res = shop.Post("cyapi/pos/payment/Consume", new { orderno = orderNo, storeCode = shop.Store, guid = "G2", type = 4, saleType = 0, bmqCard = new[] { new { payCode = bmq, couponCode = codes.B, amount = "4.00" } } });
                    Assert.Equal("CRM编码券预扣款失败！", (string)res["Tips"]);
                    Assert.Equal("0,0", Coupons());
                }
                finally
                {
                    DeleteOrder(shop, orderNo);
                    // Coded-coupon transactions are found by CODE, not by member, so DeleteOrder
                    // does not reach them. Transactions go before their items, for the same reason
                    // as in DeleteOrder.
                    shop.Db.ExecuteNonQuery("DELETE FROM CRMSTUB_TRANS WHERE ID IN (SELECT TRANS_ID FROM CRMSTUB_TRANS_ITEM WHERE CODE IN (:A, :B))", codes);
                    shop.Db.ExecuteNonQuery("DELETE FROM CRMSTUB_TRANS_ITEM WHERE CODE IN (:A, :B)", codes);
                    shop.Db.ExecuteNonQuery("DELETE FROM CRMSTUB_CODEDCOUPON WHERE CODE IN (:A, :B)", codes);
                }
            }
        }

        /// <summary>Bank-card lines (type 1) are saved on the order and the payment query finds the lines that were saved.</summary>
        [Fact]
        public void BankCardLinesSavedAreTheLinesTheQueryFinds()
        {
            using (var shop = new Shop())
            {
                string orderNo = SeedOrder(shop);
                try
                {
                    // The bank-card pay code is :ID + 3, as seeded in SKFS.
                    string yhk = (shop.Id + 3).ToString();
                    // type 1 with yhkCard lines that name the pay code in Skfs. 10.00 + 9.70 cover
                    // the 19.70 order.
                    JObject res = shop.Post("cyapi/pos/payment/Consume", new
                    {
                        orderno = orderNo, storeCode = shop.Store, guid = "G1", type = 1, saleType = 0,
                        yhkCard = new[] { new { Skfs = yhk, Cardno = "6222001", Amount = "10.00", Ckh = "CK1", Pzh = "PZ1", Lsh = "LS1" }, new { Skfs = yhk, Cardno = "6222002", Amount = "9.70", Ckh = "CK2", Pzh = "PZ2", Lsh = "LS2" } }
                    });
                    Assert.Equal("0", (string)res["Code"]);
                    Assert.Equal("19.70", Paid(orderNo));

                    // The query returns the saved lines in posting order, with card number, amount
                    // and Lsh.
                    res = shop.Post("cyapi/pos/payment/Query", new { orderNo, code = yhk, type = 1 });
                    Assert.Equal(new[] { "6222001 10.00 LS1", "6222002 9.70 LS2" }, res["Data"]["yhkCard"].Select(t => (string)t["Cardno"] + " " + (string)t["Amount"] + " " + (string)t["Lsh"]));
                }
                finally
                {
                    DeleteOrder(shop, orderNo);
                }
            }
        }

        /// <summary>
        /// The box-code query posts store, till and box code. The partner's refusal comes back as
        /// Code -1, with the message in Msg.
        /// </summary>
        [Fact]
        public void SyviraAnswersThePartnersRefusalAsMinusOne()
        {
            using (var shop = new Shop())
            {
                JObject res = shop.Post("cyapi/pos/syvira/query", new { storeCode = shop.Store, sktno = shop.Till, boxCode = "X1" });
                Assert.Equal("-1", (string)res["Code"]);
                Assert.Equal("SyviRa 条码接口不可用", (string)res["Msg"]);
            }
        }
    }
}
