/*
 * Posts a gift-card sale to the running site's mbyz route, signed with a POS_SYSTEM key pair the
 * test inserts. It then checks the refusal code returned to the till and the payment-detail row
 * left in the database.
 */
using System;
using System.Data;
using CommonService.PubData;
using DataProvider;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// cyapi/pos/mbyz posted to the started site as a till does (see Shop.Post).
    /// </summary>
    public class MBYZTests
    {
        private readonly IDataProvider db;
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own id for its
        /// POS_SYSTEM row, order number, till and guid.
        /// </summary>
        private readonly int id = new Random().Next(100000, 999999999);

        public MBYZTests()
        {
            BaseServiceTests.KeepAppConfig();
            db = DataProviderTests.Provider();
        }

        /// <summary>
        /// 礼品卡消费先预保存付款明细，墨博云舟拒绝时不回写（STATUS 仍为 0），拒绝的原因原样到收银机。
        /// </summary>
        [Fact]
        public void RefusedGiftCardSaleKeepsThePreSavedRowUnconfirmed()
        {
            // The SYSKEY and SECRETKEY inserted here are the same pair later passed to Shop.Post
            // to sign the request.
            db.ExecuteNonQuery("INSERT INTO POS_SYSTEM (ID, NAME, SYSKEY, SECRETKEY) VALUES (:ID, 'POS', :SYSKEY, :SECRETKEY)", new { ID = id, SYSKEY = "K" + id, SECRETKEY = "S" + id });
            try
            {
                JObject res = Shop.Post("cyapi/pos/mbyz/lpksale", new { posId = "T" + id, jlbh = "1", orderNo = "O" + id, cardNo = "C1", tradeAmount = "10.00", guid = "G" + id },
                    "K" + id, "S" + id);

                Assert.Equal("2001", (string)res["Code"]);
                Assert.Contains("礼品卡不存在", (string)res["Msg"]);
                DataTable dt = db.ExecuteTable("SELECT STATUS, LX FROM ORDER_PAYMENT_DETAIL WHERE ORDERNO = :ORDERNO", new { ORDERNO = "O" + id });
                Assert.Single(dt.Rows);
                Assert.Equal(0, Convert.ToInt32(dt.Rows[0]["STATUS"]));
                Assert.Equal((int)PayItemType.MBYZ, Convert.ToInt32(dt.Rows[0]["LX"]));
            }
            finally
            {
                // Both deletes run even when an assertion fails; the detail row is removed by
                // order number because the test never learns its own id.
                db.ExecuteNonQuery("DELETE FROM POS_SYSTEM WHERE ID = :ID", new { ID = id });
                db.ExecuteNonQuery("DELETE FROM ORDER_PAYMENT_DETAIL WHERE ORDERNO = :ORDERNO", new { ORDERNO = "O" + id });
            }
        }
    }
}
