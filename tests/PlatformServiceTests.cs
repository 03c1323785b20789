using System;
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
            int store = new Random().Next(100000, int.MaxValue);
            string msg;

            Assert.Null(PlatformProc.PlatformProcDiscount(store.ToString(), "O1", new CXQueryRequest(), out msg));
            Assert.Equal("未找到促销接口的相关配置！", msg);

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
    }
}
