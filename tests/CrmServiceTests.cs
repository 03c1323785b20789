/*
 * Calls CrmDeal directly, with no HTTP layer in between. WriteCancelFile, ReadTrans, UpdateStatus
 * and DeleteCancel all take the same till number and record type, and the write, update and delete
 * also name record 157. ReadTrans reports that it found nothing by leaving transId at 0, and both
 * the check before marking and the check after deletion rely on that.
 */
using System;
using CrmService.Data;
using CrmService.Deal;
using Xunit;

namespace BackEnd.Tests
{
    public class CrmServiceTests
    {
        /// <summary>
        /// CRM 冲正记录：金额按分存入 CRMJYBZ，只有标为冲正中（STATUS 2）的记录才被读出冲正，读出时换回元；清除后不再读到。
        /// </summary>
        [Fact]
        public void ReversalRecordIsReadOnlyOnceMarkedAndGivesBackTheAmountInYuan()
        {
            // A random till number keeps these CRMJYBZ rows apart from those of other runs.
            string sktno = "T" + new Random().Next(10000, 99999);
            int type = (int)CrmCancelType.CardCash;
            long jlbh = 157;

            Assert.True(CrmDeal.WriteCancelFile(sktno, type, jlbh, 77, 12.34, out string msg), msg);
            CrmDeal.ReadTrans(sktno, type, out int billId, out int transId, out double money, out msg);
            Assert.Equal(0, transId);

            Assert.Equal(1, CrmDeal.UpdateStatus(null, sktno, type, jlbh, 2, out msg));
            Assert.True(CrmDeal.ReadTrans(sktno, type, out billId, out transId, out money, out msg), msg);
            Assert.Equal(157, billId);
            Assert.Equal(77, transId);
            Assert.Equal(12.34, money, 2);

            CrmDeal.DeleteCancel(null, sktno, type, jlbh);
            CrmDeal.ReadTrans(sktno, type, out billId, out transId, out money, out msg);
            Assert.Equal(0, transId);
        }
    }
}
