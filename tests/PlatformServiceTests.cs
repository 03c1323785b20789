/*
 * Tests two calls against database rows under random store numbers: the promotion discount call,
 * which fails without a complete promotion interface row, and the interface lookup, which prefers
 * a store's own row over a shared one. Each test inserts rows into POS_INTERFACE and deletes them
 * in a finally block, so the rows are removed even when an assertion fails.
 */
using System;
using CommonService.Pos_Interface;
using DataProvider;
using PlatformService.Proc;
using Xunit;
using static PlatformService.Data.PlatformDiscountData;

namespace BackEnd.Tests
{
    public class PlatformServiceTests
    {
        [Fact]
        public void PromotionCallNeedsTheStoresPromotionInterfaceWithUrlKeyAndSecret()
        {
            IDataProvider db = DataProviderTests.Provider();
            // Next's upper bound is exclusive, so store is at most int.MaxValue - 1, and store + 1
            // below cannot overflow.
            int store = new Random().Next(100000, int.MaxValue);
            string msg;

            // The random store is expected to have no promotion interface row, so the call returns
            // null and sets the not-found message.
            Assert.Null(PlatformProc.PlatformProcDiscount(store.ToString(), "O1", new CXQueryRequest(), out msg));
            Assert.Equal("未找到促销接口的相关配置！", msg);

            // APPKEY is left empty while the secret and URL are set, and the assertion expects a
            // configuration error with null returned.
            db.ExecuteNonQuery("INSERT INTO POS_INTERFACE (ID, FDBH, NAME, APPKEY, APPSECRET, URL) VALUES (:ID, :FDBH, '促销', '', 'secret', :URL)",
                new { ID = (int)InterfaceType.INTERFACE_TYPE_CX, FDBH = store + 1, URL = "http://127.0.0.1:1/" });
            try
            {
                Assert.Null(PlatformProc.PlatformProcDiscount((store + 1).ToString(), "O1", new CXQueryRequest(), out msg));
                Assert.Equal("促销接口相关配置错误！", msg);
            }
            finally
            {
                db.ExecuteNonQuery("DELETE FROM POS_INTERFACE WHERE FDBH = :FDBH", new { FDBH = store + 1 });
            }
        }

        [Fact]
        public void InterfaceLookupPrefersTheStoresRowAndListsEachKindApart()
        {
            IDataProvider db = DataProviderTests.Provider();
            int store = new Random().Next(100000, int.MaxValue), id = new Random().Next(1000000, int.MaxValue);
            string msg;
            // The shared row (FDBH -1) and the store's row carry the same random id; the 850 row
            // belongs to the store.
            db.ExecuteNonQuery("INSERT INTO POS_INTERFACE (ID, FDBH, NAME, URL) VALUES (:ID, -1, '共用', 'http://shared/'), (:ID, :FDBH, '门店', 'http://store/'), (850, :FDBH, '门店800', '')",
                new { ID = id, FDBH = store });
            try
            {
                // Both rows match the id, and the store's URL wins over the shared one.
                Assert.Equal("http://store/", PosInterfaceProc.GetInterfaceParamBase(store.ToString(), id.ToString(), out msg).Url);

                // The id is at least 1000000, so it is absent from the kind-800 list but present
                // when 0 is passed.
                Assert.DoesNotContain(PosInterfaceProc.GetInterfaceParamBase(store.ToString(), 800, out msg), i => i.Id == id);
                Assert.Contains(PosInterfaceProc.GetInterfaceParamBase(store.ToString(), 0, out msg), i => i.Id == id);
            }
            finally
            {
                // Matching on ID as well as FDBH also removes the shared -1 row.
                db.ExecuteNonQuery("DELETE FROM POS_INTERFACE WHERE ID = :ID OR FDBH = :FDBH", new { ID = id, FDBH = store });
            }
        }
    }
}
