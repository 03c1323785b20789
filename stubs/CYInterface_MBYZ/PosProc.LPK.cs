// Stand-in for the maker's client library CYInterface_MBYZ: its 礼品卡 (gift card) calls, answered from the gift
// cards and trades the platform's replacement holds (MBYZ_LPK, MBYZ_LPKTRADE): a sale lowers a card's balance, a
// refund of that sale restores it.
using System;
using System.Data;
using CommonService.PubData;
using CommonService.Utils.Db;

namespace CYInterface_MBYZ.Proc
{
    public partial class PosProc
    {
        /// <summary>礼品卡信息查询</summary>
        public static bool Proc_LPKInfo(object reqObj, ref object resObj, ref string result)
        {
            P_MBYZ_LPKINFO req = (P_MBYZ_LPKINFO)reqObj;
            if (string.IsNullOrEmpty(req.cardNo)) { result = "卡号不能为空"; return false; }
            DataRow card = Row("select CARDNO,BALANCE from MBYZ_LPK where CARDNO=:CARDNO", new { CARDNO = req.cardNo });
            if (card == null) { result = "礼品卡不存在"; return false; }
            resObj = new R_MBYZ_LPKINFO { cardNo = req.cardNo, balance = Money(card["BALANCE"]) };
            return true;
        }

        /// <summary>礼品卡消费</summary>
        public static bool Proc_LPKSale(object reqObj, ref object resObj, ref string result)
        {
            P_MBYZ_LPKSALE req = (P_MBYZ_LPKSALE)reqObj;
            decimal amount;
            if (string.IsNullOrEmpty(req.cardNo)) { result = "卡号不能为空"; return false; }
            if (!Amount(req.tradeAmount, out amount, ref result)) return false;
            if (Row("select 1 from MBYZ_LPK where CARDNO=:CARDNO", new { CARDNO = req.cardNo }) == null) { result = "礼品卡不存在"; return false; }
            if (DbHelper.InsertOrUpdateSqlWithTran("update MBYZ_LPK set BALANCE=BALANCE-:AMOUNT where CARDNO=:CARDNO and BALANCE>=:AMOUNT",
                new { AMOUNT = amount, CARDNO = req.cardNo }) != 1)
            {
                result = "礼品卡余额不足";
                return false;
            }
            string tradeNo = NewNo();
            DateTime now = DateTime.Now;
            DbHelper.InsertOrUpdateSqlWithTran("insert into MBYZ_LPKTRADE (TRADENO,TYPE,CARDNO,AMOUNT,OUTTRADENO,TRADETIME) values (:TRADENO,1,:CARDNO,:AMOUNT,:OUTTRADENO,:TRADETIME)",
                new { TRADENO = tradeNo, CARDNO = req.cardNo, AMOUNT = amount, OUTTRADENO = req.outTradeNo, TRADETIME = now });
            resObj = new R_MBYZ_LPKSALE { cardNo = req.cardNo, tradeAmount = Money(amount), tradeNo = tradeNo, tradeTime = now.ToString("yyyy-MM-dd HH:mm:ss") };
            return true;
        }

        /// <summary>礼品卡退货：退回该笔消费（可分次，合计不超过消费金额）</summary>
        public static bool Proc_LPKRefund(object reqObj, ref object resObj, ref string result)
        {
            P_MBYZ_LPKREFUND req = (P_MBYZ_LPKREFUND)reqObj;
            decimal amount;
            if (string.IsNullOrEmpty(req.tradeNo)) { result = "原交易号不能为空"; return false; }
            if (!Amount(req.refundAmount, out amount, ref result)) return false;
            DataRow sale = Row("select CARDNO,AMOUNT,(select " + DbUtils.GetNvl("NVL(SUM(AMOUNT),0)") + " from MBYZ_LPKTRADE where ORIGTRADENO=:TRADENO) REFUNDED"
                + " from MBYZ_LPKTRADE where TRADENO=:TRADENO and TYPE=1", new { TRADENO = req.tradeNo });
            if (sale == null || DbUtils.GetString(sale["CARDNO"]) != req.cardNo) { result = "原交易不存在"; return false; }
            if (amount > Convert.ToDecimal(sale["AMOUNT"]) - Convert.ToDecimal(sale["REFUNDED"])) { result = "退款金额超过可退金额"; return false; }
            string refundNo = NewNo();
            DbHelper.InsertOrUpdateSqlWithTran("update MBYZ_LPK set BALANCE=BALANCE+:AMOUNT where CARDNO=:CARDNO", new { AMOUNT = amount, CARDNO = req.cardNo });
            DbHelper.InsertOrUpdateSqlWithTran("insert into MBYZ_LPKTRADE (TRADENO,TYPE,CARDNO,AMOUNT,ORIGTRADENO,TRADETIME) values (:TRADENO,2,:CARDNO,:AMOUNT,:ORIGTRADENO,:TRADETIME)",
                new { TRADENO = refundNo, CARDNO = req.cardNo, AMOUNT = amount, ORIGTRADENO = req.tradeNo, TRADETIME = DateTime.Now });
            DataRow card = Row("select BALANCE from MBYZ_LPK where CARDNO=:CARDNO", new { CARDNO = req.cardNo });
            resObj = new R_MBYZ_LPKREFUND { cardNo = req.cardNo, refundAmount = Money(amount), balance = Money(card["BALANCE"]), refundNo = refundNo };
            return true;
        }

        /// <summary>礼品卡退货状态查询：payStatus 1 该笔消费已退款，0 未退款</summary>
        public static bool Proc_LPKQuery(object reqObj, ref object resObj, ref string result)
        {
            P_MBYZ_LPKQUERY req = (P_MBYZ_LPKQUERY)reqObj;
            if (string.IsNullOrEmpty(req.tradeNo)) { result = "原交易号不能为空"; return false; }
            if (Row("select 1 from MBYZ_LPKTRADE where TRADENO=:TRADENO and TYPE=1", new { TRADENO = req.tradeNo }) == null) { result = "原交易不存在"; return false; }
            bool refunded = Row("select 1 from MBYZ_LPKTRADE where ORIGTRADENO=:TRADENO", new { TRADENO = req.tradeNo }) != null;
            resObj = new R_MBYZ_LPKQUERY { payStatus = refunded ? "1" : "0" };
            return true;
        }
    }
}
