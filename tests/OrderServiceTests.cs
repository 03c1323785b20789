using System;
using System.Collections.Generic;
using CommonService.PubData;
using DataProvider;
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
            // A random shop id keeps this test's JSZKD row apart from any other row, and the
            // finally block deletes only by this SHOPID.
            int shop = new Random().Next(100000, int.MaxValue);
            // A count discount for goods 301: it starts at 2 units, at most 2 units are
            // discounted, at rate 0.5, valid from yesterday to tomorrow so the current time falls
            // inside.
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
                // The store id is parsed back from StoreCode, so StoreCode must stay a plain
                // integer string.
                CountDiscountProc.ProcessCountDiscount(ticket.GoodsList, int.Parse(ticket.StoreCode));

                // 3 units reach the 2-unit start; at most 2 units are sold at half price
                Assert.Equal(2, ticket.GoodsList[0].DiscountCount);
                // 3000 + 1500 = 4500; TotalMoney is the sum of SaleMoney, before discount.
                Assert.Equal(4500, ticket.TotalMoney);
                // 2 discounted units × 1000 × 0.5 = 1000; the third unit of 301 and all of 302
                // stay at full price.
                Assert.Equal(1000, ticket.TotalDiscount);
            }
            finally
            {
                // The discount row is removed even when an assert fails.
                db.ExecuteNonQuery("DELETE FROM JSZKD WHERE SHOPID = :SHOPID", new { SHOPID = shop });
            }
        }

        private static R_PosGoodsItemInfo PosGoods(int id, int amount, int discount = 0)
        {
            // inx equals id, so every line in an order has a distinct index.
            return new R_PosGoodsItemInfo { id = id, inx = id, tickInx = 0, deptId = 1, amount = amount, discount = discount };
        }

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

            // The first line gets 1000 × 6000 / 10000 = 600, and the last line gets the rest, 1000
            // − 600 = 400.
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

            // Cash (type 1) is the only payment, so there is nothing to spread over the goods.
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

            // The lines net 250 − 50 = 200 and 100. The first share, 100 × 200 / 300 = 66.67,
            // rounds up to 67, and the last line takes 100 − 67 = 33.
            List<GoodsPamentData> split = OrderService.Order.OrderSave.ProportionPaymentToGoods_801(order);

            Assert.Equal(2, split.Count);
            Assert.Equal(67, split[0].Skje);
            Assert.Equal(33, split[1].Skje);
        }
    }
}
