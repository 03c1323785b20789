/*
 * Checks two GoodsProc lookups against rows the tests insert: GetSPID resolving a goods code for a
 * store, and GetGoodsCanSaleCount under several negative-stock modes. Each test seeds rows keyed
 * by a random id through the shared data provider, asserts on them, and deletes them in finally so
 * a failed assertion still cleans up.
 */
using System;
using CommonService.PubData;
using DataProvider;
using GoodsService.Bussiness;
using Xunit;

namespace BackEnd.Tests
{
    public class GoodsServiceTests
    {
        [Fact]
        public void GoodsCodeIsFoundInTheStoreOrAmongTheSharedGoods()
        {
            IDataProvider db = DataProviderTests.Provider();
            // The exclusive upper bound keeps spId at most int.MaxValue - 2, so spId + 1 for the
            // second row cannot overflow.
            int spId = new Random().Next(100000, int.MaxValue - 1);
            string code = "G" + spId;
            db.ExecuteNonQuery("INSERT INTO SPXX (SP_ID, SPCODE, FDBH) VALUES (:SP_ID, :SPCODE, 7)", new { SP_ID = spId, SPCODE = code });
            // The FDBH -1 row is expected to be found from store 8 below, while the store-7 row is
            // not.
            db.ExecuteNonQuery("INSERT INTO SPXX (SP_ID, SPCODE, FDBH) VALUES (:SP_ID, :SPCODE, -1)", new { SP_ID = spId + 1, SPCODE = code + "S" });
            try
            {
                MsgInfo msg;
                Assert.Equal(spId, GoodsProc.GetSPID(code, "7", out msg));
                Assert.Equal(-1, GoodsProc.GetSPID(code, "8", out msg));
                Assert.Equal(spId + 1, GoodsProc.GetSPID(code + "S", "8", out msg));
            }
            finally
            {
                db.ExecuteNonQuery("DELETE FROM SPXX WHERE SP_ID IN (:A, :B)", new { A = spId, B = spId + 1 });
            }
        }

        [Fact]
        public void SaleableCountFollowsTheNegativeStockMode()
        {
            IDataProvider db = DataProviderTests.Provider();
            int deptId = new Random().Next(100000, int.MaxValue);
            // stock 10, sold 4, below-zero limit 2
            db.ExecuteNonQuery("INSERT INTO GTSP (DEPTID, SP_ID, GZKCSL, XSSL, FKCTS) VALUES (:DEPTID, 1, 10, 4, 2)", new { DEPTID = deptId });
            try
            {
                // Mode 0 expects 6, the stock of 10 less the 4 sold; in mode -1 the last argument
                // decides between 9999999 (for 3) and 6 (for 1).
                Assert.Equal(6, GoodsProc.GetGoodsCanSaleCount(1, deptId, 0, 3));
                Assert.Equal(9, GoodsProc.GetGoodsCanSaleCount(1, deptId, -2, 3));
                Assert.Equal(9999999, GoodsProc.GetGoodsCanSaleCount(1, deptId, -1, 3));
                Assert.Equal(6, GoodsProc.GetGoodsCanSaleCount(1, deptId, -1, 1));
            }
            finally
            {
                db.ExecuteNonQuery("DELETE FROM GTSP WHERE DEPTID = :DEPTID", new { DEPTID = deptId });
            }
        }
    }
}
