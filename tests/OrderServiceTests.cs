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
            int shop = new Random().Next(100000, int.MaxValue);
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
                CountDiscountProc.ProcessCountDiscount(ticket.GoodsList, int.Parse(ticket.StoreCode));

                // 3 units reach the 2-unit start; at most 2 units are sold at half price
                Assert.Equal(2, ticket.GoodsList[0].DiscountCount);
                Assert.Equal(4500, ticket.TotalMoney);
                Assert.Equal(1000, ticket.TotalDiscount);
            }
            finally
            {
                db.ExecuteNonQuery("DELETE FROM JSZKD WHERE SHOPID = :SHOPID", new { SHOPID = shop });
            }
        }
    }
}
