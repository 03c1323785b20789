/*
 * Exercises order-side money rules against a live database and the running site: count discounts,
 * spreading coupon money and payments over goods lines, refusing a coupon on a cancelled order,
 * drawing document numbers concurrently, and paging the order list. Tests that touch the database
 * seed rows under a random number or a Shop's Id, and delete them in finally blocks so a failing
 * assertion still cleans up. The three split tests build their orders in memory, seed no rows, and
 * call the static OrderSave methods directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommonService.PubData;
using DataProvider;
using Newtonsoft.Json.Linq;
using OrderService.Data;
using PromotionService.Proc.CountDiscount.Proc;
using Xunit;

namespace BackEnd.Tests
{
    public class OrderServiceTests
    {
        [Fact]
        public void TicketTotalsCarryTheCountDiscountOfItsGoods()
        {
            IDataProvider db = DataProviderTests.Provider();
            // A random number between 100000 and int.MaxValue keys both the rule's BILLID and
            // SHOPID, so the finally block can remove exactly this rule by SHOPID.
            int shop = new Random().Next(100000, int.MaxValue);
            // One count-discount rule for goods 301: from 2 to 2 units at rate 0.5. It runs from a
            // day before now to a day after, so it is in force whatever the time of the run.
            db.ExecuteNonQuery("INSERT INTO JSZKD (BILLID, INX, SHOPID, SP_ID, MINCOUNT, MAXCOUNT, ZKL, KSRQ, JSRQ) VALUES (:BILLID, 1, :SHOPID, 301, 2, 2, 0.5, :KSRQ, :JSRQ)",
                new { BILLID = shop, SHOPID = shop, KSRQ = DateTime.Now.AddDays(-1), JSRQ = DateTime.Now.AddDays(1) });
            try
            {
                var ticket = new TicketInfo();
                ticket.StoreCode = shop.ToString();
                ticket.GoodsList = new List<Goods>
                {
                    new Goods { Id = 301, Price = 1000, SaleCount = 3, SaleMoney = 3000 },
                    new Goods { Id = 302, Price = 1500, SaleCount = 1, SaleMoney = 1500 },
                };
                // The store code goes back through int.Parse, so it must stay the numeric shop
                // number. Goods 302 has no rule, and the totals below show it gets no discount.
                CountDiscountProc.ProcessCountDiscount(ticket.GoodsList, int.Parse(ticket.StoreCode));

                // 3 units reach the 2-unit start; at most 2 units are sold at half price
                Assert.Equal(2, ticket.GoodsList[0].DiscountCount);
                // TotalMoney is the gross 3000 + 1500 = 4500, so the discount is not taken off it.
                Assert.Equal(4500, ticket.TotalMoney);
                // 2 discounted units × price 1000 × (1 − 0.5) = 1000; the third unit of goods 301
                // stays at full price.
                Assert.Equal(1000, ticket.TotalDiscount);
            }
            finally
            {
                db.ExecuteNonQuery("DELETE FROM JSZKD WHERE SHOPID = :SHOPID", new { SHOPID = shop });
            }
        }

        /// <summary>
        /// Builds a goods line whose inx equals its id, with amount and discount in cents (6000
        /// stands for 60.00 in the split tests).
        /// </summary>
        private static R_PosGoodsItemInfo PosGoods(int id, int amount, int discount = 0)
        {
            return new R_PosGoodsItemInfo { id = id, inx = id, tickInx = 0, deptId = 1, amount = amount, discount = discount };
        }

        /// <summary>
        /// Builds a pay line; the tests pass the same string as both id and type.
        /// </summary>
        private static R_PosOrderPayItemInfo PosPay(string id, string type, int money)
        {
            return new R_PosOrderPayItemInfo { id = id, type = type, money = money };
        }

        [Fact]
        public void CouponMoneyIsSharedOverGoodsByAmountAndLastGoodsTakesTheRest()
        {
            // 60.00 + 40.00 paid with a 10.00 paper coupon (type 3) and 90.00 cash
            var order = new R_PosOrderInfo
            {
                totalMoney = 10000,
                goodsList = new List<R_PosGoodsItemInfo> { PosGoods(1, 6000), PosGoods(2, 4000) },
                payList = new List<R_PosOrderPayItemInfo> { PosPay("3", "3", 1000), PosPay("1", "1", 9000) }
            };

            // The first line's share is 1000 × 6000 / 10000 = 600. The last line takes 1000 − 600
            // = 400 instead of its own computed share, so the shares add up to the coupon money.
            OrderService.Order.OrderSave.ProportionPreferentialMoneyToGoods(order);

            Assert.Equal(600, order.goodsList[0].preferentialAmount);
            Assert.Equal(400, order.goodsList[1].preferentialAmount);
        }

        [Fact]
        public void NoCouponPaymentLeavesGoodsWithoutPreferentialMoney()
        {
            var order = new R_PosOrderInfo
            {
                totalMoney = 10000,
                goodsList = new List<R_PosGoodsItemInfo> { PosGoods(1, 6000), PosGoods(2, 4000) },
                payList = new List<R_PosOrderPayItemInfo> { PosPay("1", "1", 10000) }
            };

            // With only a type 1 cash line there is no coupon money to share, so both lines stay
            // at 0.
            OrderService.Order.OrderSave.ProportionPreferentialMoneyToGoods(order);

            Assert.Equal(0, order.goodsList[0].preferentialAmount);
            Assert.Equal(0, order.goodsList[1].preferentialAmount);
        }

        [Fact]
        public void PaymentIsSplitOverGoodsNetOfDiscountWithTheRemainderOnTheLastGoods()
        {
            // 1.00 paid over lines netting 2.00 and 1.00: 0.67 and 0.33
            var order = new R_PosOrderInfo
            {
                totalMoney = 300,
                goodsList = new List<R_PosGoodsItemInfo> { PosGoods(1, 250, 50), PosGoods(2, 100) },
                payList = new List<R_PosOrderPayItemInfo> { PosPay("1", "1", 100) }
            };

            // Net amounts are 250 − 50 = 200 and 100, 300 in all. The first share is 100 × 200 /
            // 300 = 66.67, rounded to 67 rather than cut to 66. The last line takes 100 − 67 = 33,
            // and Skje holds each line's share.
            List<GoodsPamentData> split = OrderService.Order.OrderSave.ProportionPaymentToGoods_801(order);

            Assert.Equal(2, split.Count);
            Assert.Equal(67, split[0].Skje);
            Assert.Equal(33, split[1].Skje);
        }

        [Fact]
        public void DiscountCouponLeavesACancelledOrderCancelled()
        {
            // Shop gives the run its Id, Store, Till, Cashier and Db, and is disposed when the
            // test ends.
            using (var shop = new Shop())
            {
                // Seeds a salesperson coded Y plus the id, which addgoods sends as personCode.
                // PERSON_ID is the id offset by 1000000000, and the cleanup deletes it with the
                // same offset.
                shop.Sql("INSERT INTO RYXX (PERSON_ID, RYDM, PERSON_NAME, DEPTID, SHOPID, WORK_TYPE, STATUS) VALUES (:ID + 1000000000, CONCAT('Y', :ID), '营业员', :ID, :ID, 2, 1)");
                shop.Sql("INSERT INTO SPSB (SBID, NAME) VALUES (:ID, '商标')");
                // Goods with barcode P plus the id at 10.00, tied to the brand above through SB.
                // GTSP below gives it 100 units of stock, so one unit can be added.
                shop.Sql("INSERT INTO SPXX (SP_ID, SPCODE, FDBH, BARCODE, NAME, UNIT, LSDJ, STATUS, SPFL, SB, SHOPID) VALUES (:ID, CONCAT('P', :ID), :ID, CONCAT('P', :ID), '商品一', '个', 10.00, 0, '0101', :ID, :ID)");
                shop.Sql("INSERT INTO GTSP (DEPTID, SP_ID, SHOPID, GZKCSL, XSSL) VALUES (:ID, :ID, :ID, 100, 0)");
                // Every call carries storeCode, sktno, ddly and ddlx. JObject.Merge then adds the
                // route's own parameters, and a same-named value replaces the base one.
                Func<string, object, JObject> post = (route, param) =>
                {
                    JObject p = JObject.FromObject(new { storeCode = shop.Store, sktno = shop.Till, ddly = "0", ddlx = "0" });
                    p.Merge(JObject.FromObject(param));
                    return shop.Post("cyapi/pos/order/" + route, p);
                };
                try
                {
                    // The order number returned by create is carried through every later call.
                    string orderNo = (string)post("create", new { orderFunction = 0, operatorCode = shop.Cashier })["Data"]["orderNo"];
                    Assert.Equal("0", (string)post("addgoods", new { orderNo, barcode = "P" + shop.Id, personCode = "Y" + shop.Id, count = "1" })["Code"]);
                    Assert.Equal("0", (string)post("cancel", new { orderNo })["Code"]);

                    // taking a coupon off a cancelled order is refused, and the order stays cancelled (4)
                    JObject answer = post("usediscountcoupon", new { orderNo, couponCode = "K" + shop.Id, flag = 1, cancelUseCoupon = true });
                    Assert.NotEqual("0", (string)answer["Code"]);
                    // EndsWith allows text before the cancelled-order message.
                    Assert.EndsWith("此订单已取消，不允许折扣券折扣！", (string)answer["Msg"]);
                    // Reads the stored status directly, so a refusal that still changed the row
                    // fails here.
                    Assert.Equal(4, Convert.ToInt32(shop.Db.ExecuteTable("SELECT STATUS FROM POS_ORDER WHERE ORDERNO = :ORDERNO", new { ORDERNO = orderNo }).Rows[0]["STATUS"]));
                }
                finally
                {
                    // These child rows are found through POS_ORDER by till, so they must be
                    // deleted before POS_ORDER itself. Deleting POS_ORDER first would leave them
                    // behind.
                    foreach (string table in new[] { "ORDER_ITEM", "ORDER_ITEM_DISC", "ORDER_ITEM_DISCCOUPON", "ORDER_PAY", "ORDER_PERSON" })
                    {
                        shop.Sql("DELETE FROM " + table + " WHERE ORDERNO IN (SELECT ORDERNO FROM POS_ORDER WHERE SKTNO = :SKTNO)");
                    }
                    // Then the order header and the seeded person, brand, goods and stock rows,
                    // each removed by the key it was inserted with.
                    foreach (string sql in new[] { "DELETE FROM POS_ORDER WHERE SKTNO = :SKTNO", "DELETE FROM RYXX WHERE PERSON_ID = :ID + 1000000000", "DELETE FROM SPSB WHERE SBID = :ID", "DELETE FROM SPXX WHERE FDBH = :ID", "DELETE FROM GTSP WHERE DEPTID = :ID" })
                    {
                        shop.Sql(sql);
                    }
                }
            }
        }

        [Fact]
        public void DocumentNumbersDrawnAtOnceAreAllDifferent()
        {
            // 4 callers draw 20 numbers each from one table's counter at the same time
            string table = "T" + new Random().Next(100000, int.MaxValue);
            // Shared by all four threads, so each Add is made under a lock on the list.
            var numbers = new List<string>();
            // The counter row starts at 0, so 80 draws should give 1 through 80.
            DataProviderTests.Provider().ExecuteNonQuery("INSERT INTO BHZT (TBLNAME, REC_NUM) VALUES (:TBLNAME, 0)", new { TBLNAME = table });
            try
            {
                Thread[] threads = Enumerable.Range(0, 4).Select(t => new Thread(() =>
                {
                    for (int i = 0; i < 20; i++)
                    {
                        string n = OrderService.Order.OrderProc_GALLEVIA.UpdateBHZT(table);
                        lock (numbers) numbers.Add(n);
                    }
                })).ToArray();
                // All threads are started before any is joined, so their draws overlap.
                foreach (Thread thread in threads) thread.Start();
                foreach (Thread thread in threads) thread.Join();

                Assert.Equal(80, numbers.Count);
                // Sorting by int.Parse rather than as strings keeps "10" after "9". Matching 1..80
                // exactly shows that no number is repeated or skipped.
                Assert.Equal(Enumerable.Range(1, 80).Select(n => n.ToString()), numbers.OrderBy(n => int.Parse(n)));
            }
            finally
            {
                DataProviderTests.Provider().ExecuteNonQuery("DELETE FROM BHZT WHERE TBLNAME = :TBLNAME", new { TBLNAME = table });
            }
        }

        [Fact]
        public void AnOrderListWithoutAnOrderNumberIsPaged()
        {
            IDataProvider db = DataProviderTests.Provider();
            int store = new Random().Next(100000, int.MaxValue);
            // All three orders share FDBH equal to the random store, so the query sees only these.
            db.ExecuteNonQuery("INSERT INTO POS_ORDER (ORDERNO, FDBH) VALUES (CONCAT('L1-', :ID), :ID), (CONCAT('L2-', :ID), :ID), (CONCAT('L3-', :ID), :ID)", new { ID = store });
            try
            {
                MsgInfo msg;
                // No orderNo is set, so the list is paged: page 2 of size 2 over three orders
                // holds one order.
                var query = new OrderCommReqAndRes.P_QueryOrder { storeCode = store.ToString(), pageNo = 2, pageSize = 2 };
                // The single order on page 2 is L1-, so the listing puts L1- after L2- and L3-.
                Assert.Equal(new[] { "L1-" + store }, OrderService.Order.OrderDB.GetOrderList(query, out msg).Select(o => o.orderNo));
            }
            finally
            {
                db.ExecuteNonQuery("DELETE FROM POS_ORDER WHERE FDBH = :ID", new { ID = store });
            }
        }
    }
}
