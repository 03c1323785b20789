/*
 * Tests promotion rules read from database rows under a random shop id: a rule that caps the
 * combined discount and shares it among goods, and member discounts chosen goods-first, then by
 * department, then store-wide. Amounts are integers in hundredths, so 4000 stands for 40.00. Each
 * test inserts its rule rows, runs the processing on an in-memory goods list, checks the discount
 * fields, and deletes the rows in a finally block.
 */
using System;
using System.Collections.Generic;
using CommonService.CrmData;
using CommonService.PubData;
using DataProvider;
using PromotionService.Proc.MBDiscount.Proc;
using PromotionService.Proc.VipDiscount.Proc;
using Xunit;

namespace BackEnd.Tests
{
    public class PromotionServiceTests
    {
        private static Goods NewGoods(int id, int deptId, int price, double count)
        {
            // SaleMoney truncates price times count to an int; for price 1000 and count 2 it is
            // 2000.
            return new Goods { Id = id, DeptId = deptId, Price = price, SaleCount = count, SaleMoney = (int)(price * count) };
        }

        [Fact]
        public void StoreMbjzDiscountIsCappedAndSharedByEachGoodsDiscount()
        {
            IDataProvider db = DataProviderTests.Provider();
            int shop = new Random().Next(100000, int.MaxValue);
            // Two rows of rule 7 with a cap of 12 and a start of 50, valid from yesterday to
            // tomorrow: goods 101 gets 10.00 and goods 102 gets 5.00.
            foreach (var r in new[] { new { SP_ID = 101, MBZK = "10.00" }, new { SP_ID = 102, MBZK = "5.00" } })
            {
                db.ExecuteNonQuery("INSERT INTO MBJZGZ (MBJZID, SHOPID, SP_ID, MBZK, MBJZXE, MBJZQD, KSRQ, JSRQ) VALUES (7, :SHOPID, :SP_ID, :MBZK, 12, 50, :KSRQ, :JSRQ)",
                    new { SHOPID = shop, r.SP_ID, r.MBZK, KSRQ = DateTime.Now.AddDays(-1), JSRQ = DateTime.Now.AddDays(1) });
            }
            try
            {
                // 40.00 + 30.00 reaches the 50.00 start; the rule discount 10.00 + 5.00 is capped at 12.00
                var goods = new List<Goods> { NewGoods(101, 1, 4000, 1), NewGoods(102, 1, 3000, 1), NewGoods(103, 1, 2000, 1) };
                var rules = new List<TMbJzD>();
                // SetMbjzDefData fills rules from the shop's rows for these goods, and
                // ProcessERP_MJ must run after it to apply them.
                ProcessMBJZ.SetMbjzDefData(goods, shop, rules);
                ProcessMBJZ.ProcessERP_MJ(goods, rules);

                // The 1200 cap is shared in proportion to each goods' own rule discount: 1200 ×
                // 10/15 = 800 and 1200 × 5/15 = 400. Goods 103 has no rule row and gets 0.
                Assert.Equal(800, goods[0].DecreaseDiscount);
                Assert.Equal(400, goods[1].DecreaseDiscount);
                Assert.Equal(0, goods[2].DecreaseDiscount);
                // IRefNo_MJ carries the rule's MBJZID.
                Assert.Equal(7, goods[0].IRefNo_MJ);
            }
            finally
            {
                db.ExecuteNonQuery("DELETE FROM MBJZGZ WHERE SHOPID = :SHOPID", new { SHOPID = shop });
            }
        }

        [Fact]
        public void VipDiscountTakesTheGoodsRuleBeforeTheDeptRuleBeforeTheStoreRule()
        {
            IDataProvider db = DataProviderTests.Provider();
            int shop = new Random().Next(100000, int.MaxValue);
            // For card type 3 there are three rules: store-wide 0.95 (no dept, no goods), dept 7
            // at 0.9, and goods 201 at 0.8.
            var rules = new[]
            {
                new { BILLID = shop, INX = 1, DEPTID = 0, SP_ID = 0, ZKL = "0.95" },
                new { BILLID = shop, INX = 2, DEPTID = 7, SP_ID = 0, ZKL = "0.9" },
                new { BILLID = shop, INX = 3, DEPTID = 0, SP_ID = 201, ZKL = "0.8" },
            };
            foreach (var r in rules)
            {
                db.ExecuteNonQuery("INSERT INTO HYZKGZ (BILLID, INX, SHOPID, HYKTYPE, DEPTID, SP_ID, ZKL, KSRQ, JSRQ) VALUES (:BILLID, :INX, :SHOPID, 3, :DEPTID, :SP_ID, :ZKL, :KSRQ, :JSRQ)",
                    new { r.BILLID, r.INX, SHOPID = shop, r.DEPTID, r.SP_ID, r.ZKL, KSRQ = DateTime.Now.AddDays(-1), JSRQ = DateTime.Now.AddDays(1) });
            }
            try
            {
                var goods = new List<Goods> { NewGoods(201, 7, 1000, 2), NewGoods(202, 7, 1000, 1), NewGoods(203, 8, 1000, 1) };
                ProcessVipProc.ProcessVip(shop, "01", new VipCard { cardTypeId = 3, canDiscount = true }, goods);

                // Per-unit discounts: goods 201 takes its goods rule, 1000 × (1 − 0.8) = 200;
                // goods 202 takes the dept 7 rule, 1000 × 0.1 = 100; goods 203 (dept 8) falls back
                // to the store rule, 1000 × 0.05 = 50.
                Assert.Equal(new[] { 200, 100, 50 }, new[] { goods[0].vipbill.DiscountOne, goods[1].vipbill.DiscountOne, goods[2].vipbill.DiscountOne });
                // MemberDiscount is the per-unit 200 times the count of 2.
                Assert.Equal(400, goods[0].MemberDiscount);

                // A card that may not discount gets nothing
                ProcessVipProc.ProcessVip(shop, "01", new VipCard { cardTypeId = 3, canDiscount = false }, goods);
                // Runs on the same list, so the 400 set earlier must be cleared to 0.
                Assert.Equal(0, goods[0].MemberDiscount);
            }
            finally
            {
                db.ExecuteNonQuery("DELETE FROM HYZKGZ WHERE SHOPID = :SHOPID", new { SHOPID = shop });
            }
        }
    }
}
