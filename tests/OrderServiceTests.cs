using System;
using System.Collections.Generic;
using CommonService.PubData;
using DataProvider;
using OrderService.Data;
using PromotionService.Proc.MBDiscount.Proc;
using Xunit;

namespace BackEnd.Tests
{
    public class OrderServiceTests
    {
        [Fact]
        public void TicketTotalsCarryTheStoreMbjzPromotionOfItsGoods()
        {
            IDataProvider db = DataProviderTests.Provider();
            int shop = new Random().Next(100000, int.MaxValue);
            db.ExecuteNonQuery("INSERT INTO MBJZGZ (MBJZID, SHOPID, SP_ID, MBZK, MBJZXE, MBJZQD, KSRQ, JSRQ) VALUES (9, :SHOPID, 301, 20, 0, 100, :KSRQ, :JSRQ)",
                new { SHOPID = shop, KSRQ = DateTime.Now.AddDays(-1), JSRQ = DateTime.Now.AddDays(1) });
            try
            {
                var ticket = new TicketInfo();
                ticket.StoreCode = shop.ToString();
                ticket.GoodsList = new List<Goods>
                {
                    new Goods { Id = 301, Price = 6000, SaleCount = 2, SaleMoney = 12000 },
                    new Goods { Id = 302, Price = 1500, SaleCount = 1, SaleMoney = 1500 },
                };
                var rules = new List<TMbJzD>();
                ProcessMBJZ.SetMbjzDefData(ticket.GoodsList, int.Parse(ticket.StoreCode), rules);
                ProcessMBJZ.ProcessERP_MJ(ticket.GoodsList, rules);

                // 120.00 of goods 301 passes the 100.00 start: 20.00 off per unit, 40.00 in all
                Assert.Equal(13500, ticket.TotalMoney);
                Assert.Equal(4000, ticket.TotalDecDiscount);
                Assert.Equal(4000, ticket.TotalDiscount);
            }
            finally
            {
                db.ExecuteNonQuery("DELETE FROM MBJZGZ WHERE SHOPID = :SHOPID", new { SHOPID = shop });
            }
        }
    }
}
