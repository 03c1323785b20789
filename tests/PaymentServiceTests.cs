/*
 * Exercises BasePayment.CancelPayment against ORDER_PAYMENT_CRM rows that each test inserts under
 * a random order number. A test builds a P_Payment_Consume whose orderno, sktno, jlbh and, for
 * coupons, guid match the seeded rows. It calls CancelPayment and checks both its boolean result
 * and the STATUS values read back, where 0 is pre-saved, 1 confirmed and 2 cancelled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CommonService.PubData;
using CommonService.Utils.Db;
using PaymentService;
using Xunit;

namespace BackEnd.Tests
{
    public class PaymentServiceTests
    {
        /// <summary>
        /// Reads the STATUS of the payment row for one order and card; it takes the first row, so
        /// the test errors if no such row exists.
        /// </summary>
        private static int Status(string orderno, int cardId)
        {
            DataTable dt = DbHelper.SelectAll("SELECT STATUS FROM ORDER_PAYMENT_CRM WHERE ORDERNO = :ORDERNO AND CARDID = :CARDID",
                new { ORDERNO = orderno, CARDID = cardId });
            return Convert.ToInt32(dt.Rows[0]["STATUS"]);
        }

        /// <summary>
        /// 取消储值卡付款是全有或全无：有一张卡找不到付款明细，整笔回滚、已有的明细仍是预保存；卡都对上时全部标为已取消（STATUS 2）。
        /// </summary>
        [Fact]
        public void CancellingCardPaymentsIsAllOrNothing()
        {
            // Six random digits give each test its own order number, so rows from other runs are
            // not matched.
            string orderno = "PAY" + new Random().Next(100000, 999999);
            Assert.Equal(1, DbHelper.InsertOrUpdateSqlWithTran(
                "INSERT INTO ORDER_PAYMENT_CRM (ORDERNO, INX, SKTNO, JLBH, LX, CARDID, SKJE, STATUS, GUID) VALUES (:ORDERNO, 0, 'T1', '9', 2, :CARDID, '10.00', 0, 'g')",
                new { ORDERNO = orderno, CARDID = 5001 }));
            P_Payment_Consume req = new P_Payment_Consume
            {
                orderno = orderno,
                sktno = "T1",
                jlbh = "9",
                type = 2,
                czkCard = new List<CashCard_Save> { new CashCard_Save { cardId = 5001 }, new CashCard_Save { cardId = 5002 } }
            };

            // Card 5002 has no row for this order, so the whole cancel returns false and card
            // 5001's row must stay at 0 rather than being cancelled on its own.
            Assert.False(BasePayment.CancelPayment(req, out R_Payment_Consume res, out MsgInfo msg));
            Assert.Equal(0, Status(orderno, 5001));

            // With 5002 removed, every listed card has its pre-saved row, so the same request now
            // succeeds and 5001 moves to 2.
            req.czkCard.RemoveAt(1);
            Assert.True(BasePayment.CancelPayment(req, out res, out msg));
            Assert.Equal(2, Status(orderno, 5001));
        }

        /// <summary>
        /// 储值卡取消失败而后面的优惠券取消成功时，整次取消仍报失败。
        /// </summary>
        [Fact]
        public void CancellingFailsWhenACardFailsThoughTheCouponsCancel()
        {
            string orderno = "PAY" + new Random().Next(100000, 999999);
            // Only the coupon row (LX 4, card 5003, coupon type 7) is seeded; card 5001 in czkCard
            // has no row, which makes it the failing card.
            Assert.Equal(1, DbHelper.InsertOrUpdateSqlWithTran(
                "INSERT INTO ORDER_PAYMENT_CRM (ORDERNO, INX, SKTNO, JLBH, LX, CARDID, YHQID, SKJE, STATUS, GUID) VALUES (:ORDERNO, 0, 'T1', '9', 4, 5003, 7, '5.00', 1, 'g')",
                new { ORDERNO = orderno }));
            P_Payment_Consume req = new P_Payment_Consume
            {
                orderno = orderno,
                sktno = "T1",
                jlbh = "9",
                guid = "g",
                type = 4,
                czkCard = new List<CashCard_Save> { new CashCard_Save { cardId = 5001 } },
                yhqCard = new List<CardCoupon> { new CardCoupon { cardId = 5003, couponType = 7 } }
            };

            Assert.False(BasePayment.CancelPayment(req, out R_Payment_Consume res, out MsgInfo msg));
        }

        /// <summary>
        /// 取消优惠券付款只取消本次付款（GUID）的明细，同一张卡同一券种之前已确认的付款仍是 STATUS 1。
        /// </summary>
        [Fact]
        public void CancellingCouponsLeavesAnEarlierAttemptConfirmed()
        {
            string orderno = "PAY" + new Random().Next(100000, 999999);
            Assert.Equal(2, DbHelper.InsertOrUpdateSqlWithTran(
                "INSERT INTO ORDER_PAYMENT_CRM (ORDERNO, INX, SKTNO, JLBH, LX, CARDID, YHQID, SKJE, STATUS, GUID) VALUES (:ORDERNO, 0, 'T1', '9', 4, 5003, 7, '5.00', 1, 'g1'), (:ORDERNO, 1, 'T1', '9', 4, 5003, 7, '3.00', 0, 'g2')",
                new { ORDERNO = orderno }));
            P_Payment_Consume req = new P_Payment_Consume
            {
                orderno = orderno,
                sktno = "T1",
                jlbh = "9",
                guid = "g2",
                type = 4,
                yhqCard = new List<CardCoupon> { new CardCoupon { cardId = 5003, couponType = 7 } }
            };

            Assert.True(BasePayment.CancelPayment(req, out R_Payment_Consume res, out MsgInfo msg));
            DataTable dt = DbHelper.SelectAll("SELECT GUID, STATUS FROM ORDER_PAYMENT_CRM WHERE ORDERNO = :ORDERNO ORDER BY INX", new { ORDERNO = orderno });
            // Each row is joined as GUID and STATUS in INX order, so g1 staying at 1 and g2
            // becoming 2 are checked together.
            Assert.Equal(new[] { "g1 1", "g2 2" }, new[] { dt.Rows[0]["GUID"] + " " + dt.Rows[0]["STATUS"], dt.Rows[1]["GUID"] + " " + dt.Rows[1]["STATUS"] });
        }
    }
}
