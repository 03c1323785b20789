/*
 * Records stored-value card payments for an order in ORDER_PAYMENT_CRM and reports them to the
 * CRM. Every row read or written here has LX = 2. PreSave inserts one row per entry in czkCard
 * with STATUS 0. Update sets STATUS 1 and a transaction id on the rows that match the same order,
 * card and GUID. Cancel sets STATUS 2 on the rows that match the same order and card. Each of
 * those three runs in a single database transaction and rolls the whole batch back as soon as one
 * statement does not touch exactly one row. Query reads the rows back, and Commit sends the card
 * amounts to the CRM and returns the cash card transaction id.
 */
using System;
using System.Text;
using System.Data;
using static PaymentService.BasePayment;
using CrmService.Deal;
using CommonService.Utils.Db;
using CommonService.PubData;
using CommonService.CommonProc;

namespace PaymentService.PaymentProc
{
    /// <summary>
    /// The public methods return false with msgInfo set when they fail. Query differs: an empty
    /// result still returns true.
    /// </summary>
    class CZK : BasePaymentInterface
    {
        public bool Cancel(P_Payment_Consume payitem, out MsgInfo msgInfo)
        {
            int iRes = -1;
            msgInfo = null;


            StringBuilder sbSql = new StringBuilder();
            var db = DbHelper.PosProvider();
            DbHelper.BeginTransaction(db);

            try
            {
                // An empty czkCard list runs no updates and commits, so Cancel returns true. A
                // null list throws inside the try, which ends in the rollback and E1002 branch.
                for (int i = 0; i <= payitem.czkCard.Count - 1; i++)
                {
                    var param = new Object();
                    sbSql.Length = 0;
                    sbSql.Append(" UPDATE ORDER_PAYMENT_CRM  SET STATUS=2 WHERE ORDERNO=:ORDERNO  AND CARDID=:CARDID AND LX=:LX ");
                    param = new
                    {
                        ORDERNO = payitem.orderno,
                        CARDID = payitem.czkCard[i].cardId,
                        LX = 2
                    };
                    iRes = DbHelper.InsertOrUpdateSql(db, sbSql.ToString(), param, 0);

                    // A row count other than 1 aborts every card in the request. If the same card
                    // id is listed twice, PreSave gave it two rows with INX 0 and 1, so this
                    // update touches 2 rows and everything is rolled back. A count of 0 means no
                    // pre-saved row exists for that order and card.
                    if (iRes != 1)
                    {
                        DbHelper.RollBackTransaction(db);
                        msgInfo = ErrorMsg.E2001("CZK.Cancel", "CZK.Cancel！", "");
                        return false;
                    }
                }

                DbHelper.CommitTransaction(db);

            }
            catch (Exception ex)
            {
                DbHelper.RollBackTransaction(db);
                msgInfo = ErrorMsg.E1002("CZK.Cancel", "", ex, "");
                return false;
            }


            return true;
        }

        public bool Query(P_Payment_Query payitem, out R_Payment_Query res, out MsgInfo msgInfo)
        {
            res = new R_Payment_Query();
            int iRes = -1;
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            try
            {
                object param = new Object();

                // A null or empty code takes the else branch and does not filter on SKFS.
                if (!string.IsNullOrEmpty(payitem.code))
                {
                    sbSql.Append("select ORDERNO,INX,SKFS,SKTNO,JLBH,JYSJ,LX,JYTYPE,CARDID,SKJE,STATUS,YE,TRANSID from ORDER_PAYMENT_CRM where ORDERNO =:ORDERNO AND SKFS=:SKFS AND LX=2");

                    param = new
                    {
                        ORDERNO = payitem.orderNo,
                        SKFS = payitem.code
                    };
                }
                else
                {
                    sbSql.Append("select ORDERNO,INX,SKFS,SKTNO,JLBH,JYSJ,LX,JYTYPE,CARDID,SKJE,STATUS,YE,TRANSID from ORDER_PAYMENT_CRM where ORDERNO =:ORDERNO AND LX=2");

                    param = new
                    {
                        ORDERNO = payitem.orderNo
                    };
                }

                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), param);
                // When no rows are found, res is reset and an E2002 message is set, but the method
                // still returns true. Callers must check msgInfo to tell an empty result from a
                // full one.
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        CashCard_Save cashcard = new CashCard_Save();

                        // SKJE and YE stay strings, while CARDID and TRANSID are read as integers.
                        // PreSave never writes TRANSID; Update is the only method in this class
                        // that sets it.
                        cashcard.amount = DbUtils.GetString(dt.Rows[i]["SKJE"]);
                        cashcard.cardId = DbUtils.GetInt(dt.Rows[i]["CARDID"]);
                        cashcard.transid = DbUtils.GetInt(dt.Rows[i]["TRANSID"]);
                        cashcard.status = DbUtils.GetString(dt.Rows[i]["STATUS"]);
                        cashcard.balance = DbUtils.GetString(dt.Rows[i]["YE"]);

                        res.czkCard.Add(cashcard);
                    }
                }
                else
                {
                    res = new R_Payment_Query();
                    msgInfo = CommonService.PubData.ErrorMsg.E2002("CZK.Query", "没有找到收款方式(" + payitem.orderNo + " )", "");
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("CZK.Query", "", ex, "");
                return false;
            }

            return true;
        }

        public bool PreSave(P_Payment_Consume payitem, out MsgInfo msgInfo)
        {
            int iRes = -1;
            bool bRes = false;
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();

            var db = DbHelper.PosProvider();
            DbHelper.BeginTransaction(db);

            try
            {
                // A null czkCard throws here and reaches the catch, which rolls back and returns
                // false.
                for (int i = 0; i <= payitem.czkCard.Count - 1; i++)
                {
                    var param = new Object();
                    sbSql.Length = 0;
                    sbSql.Append("insert into ORDER_PAYMENT_CRM(ORDERNO,INX,SKFS,SKTNO,JLBH,JYSJ,LX,JYTYPE,HYID,CARDID,SKJE,STATUS,GUID,YE)");
                    sbSql.Append("values (:ORDERNO,:INX,:SKFS,:SKTNO,:JLBH,:JYSJ,:LX,:JYTYPE,:HYID,:CARDID,:SKJE,:STATUS,:GUID,:YE)");
                    // INX is the card's position in the list, so three cards get INX 0, 1 and 2.
                    // HYID takes the card number, CARDID takes the card id, and the row time is
                    // the server's current time.
                    param = new
                    {
                        ORDERNO = payitem.orderno,//ORDERNO
                        INX = i,//INX
                        SKFS = payitem.czkCard[i].payCode,//SKFS
                        SKTNO = payitem.sktno,//SKTNO
                        JLBH = payitem.jlbh,//JLBH
                        JYSJ = DateTime.Now,//JYSJ
                        LX = 2,//LX
                        JYTYPE = payitem.saleType,//JYTYPE
                        HYID = payitem.czkCard[i].cardNo,//HYID
                        CARDID = payitem.czkCard[i].cardId,//CARDID
                        SKJE = payitem.czkCard[i].amount,//SKJE
                        STATUS = 0,//STATUS
                        GUID = payitem.guid,//GUID
                        YE=payitem.czkCard[i].balance //YE                        
                    };
                    iRes = DbHelper.InsertOrUpdateSql(db, sbSql.ToString(), param, 0);

                    // Any count other than one row undoes all inserts made earlier in this call,
                    // because they share the transaction.
                    if (iRes != 1)
                    {
                        DbHelper.RollBackTransaction(db);
                        msgInfo = ErrorMsg.E2001("CZK.PreSave", "CZK.PreSave保存失败！", "");
                        return bRes;
                    }
                }

                DbHelper.CommitTransaction(db);

            }
            catch (Exception ex)
            {
                DbHelper.RollBackTransaction(db);
                msgInfo = ErrorMsg.E1002("CZK.PreSave", "", ex, "");
                return bRes;
            }

            return true;
        }

        public bool Update(P_Payment_Consume payitem, int transid, out MsgInfo msgInfo)
        {
            int iRes = -1;
            msgInfo = null;

            StringBuilder sbSql = new StringBuilder();
            var db = DbHelper.PosProvider();
            DbHelper.BeginTransaction(db);

            try
            {
                for (int i = 0; i <= payitem.czkCard.Count - 1; i++)
                {
                    var param = new Object();
                    sbSql.Length = 0;
                    // Unlike Cancel, this also matches GUID, so only rows saved by PreSave with
                    // this request's guid move to STATUS 1 and get the TRANSID. Cancel matches by
                    // order and card alone.
                    sbSql.Append(" UPDATE ORDER_PAYMENT_CRM  SET STATUS=1 ,TRANSID=:TRANSID WHERE ORDERNO=:ORDERNO  AND CARDID=:CARDID AND LX=:LX AND GUID=:GUID");
                    param = new
                    {
                        ORDERNO = payitem.orderno,
                        TRANSID = transid,
                        CARDID = payitem.czkCard[i].cardId,
                        LX = 2,
                        GUID = payitem.guid
                    };
                    iRes = DbHelper.InsertOrUpdateSql(db, sbSql.ToString(), param, 0);

                    // Zero matched rows, for example a guid that differs from the one used at
                    // PreSave, rolls back every card's update.
                    if (iRes != 1)
                    {
                        DbHelper.RollBackTransaction(db);
                        msgInfo = ErrorMsg.E2001("CZK.Commit", "CZK.Commit 保存失败！", "");
                        return false;
                    }
                }

                DbHelper.CommitTransaction(db);

            }
            catch (Exception ex)
            {
                DbHelper.RollBackTransaction(db);
                msgInfo = ErrorMsg.E1002("CZK.Commit", "", ex, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a CRM sale record from the request and its card list, posts it through CrmDeal,
        /// and on success hands back the cash card transaction id in transId. On failure transId
        /// stays 0 and msgInfo holds the CRM call's message.
        /// </summary>
        public bool Commit(P_Payment_Consume payitem, out MsgInfo msgInfo, out int transId)
        {
            int couponTransId = 0;
            
            int cashCardTransId = 0;
            int transNo = 0;
            transId = 0;
            msgInfo = null;

            var saveSaleCrmData = new CrmService.Data.SaveSaleCrmData();
            saveSaleCrmData.Sktno = payitem.sktno;
            //获取绩效人及收银机编号和小票号
            string sktno; int jlbh;
            // Reads the till number, receipt number and CRM bill number stored for the order.
            // transNo becomes CrmBillId. The msgInfo set here is replaced by the CRM call further
            // down.
            CommonProc.GetOrderBaseInfo(0, payitem.orderno, out sktno, out jlbh, out transNo, out msgInfo);
            saveSaleCrmData.Sktno = sktno;
            saveSaleCrmData.Jlbh = jlbh;
            saveSaleCrmData.CrmBillId = transNo;
            // This overwrites the receipt number read just above, so the value sent to the CRM
            // comes from payitem.jlbh. Convert.ToInt32 throws FormatException for non-numeric
            // text, and that exception leaves this method.
            saveSaleCrmData.Jlbh = Convert.ToInt32(payitem.jlbh);
            saveSaleCrmData.Cashier = payitem.cashier;
            saveSaleCrmData.AccountDate = payitem.accountDate;
            // A saleType of 0 is an ordinary sale. Any other value, for example 1, sends the data
            // as a return.
            if (payitem.saleType == 0)    //消费
            {
                saveSaleCrmData.IsBackSale = false;
            }
            else
            {
                saveSaleCrmData.IsBackSale = true;
            }
            for (int i = 0; i < payitem.czkCard.Count; i++)
            {
                var cashCard = new CrmService.Data.CashCardItem();
                cashCard.MCardID = payitem.czkCard[i].cardId;
                // Each card contributes its id and its amount string converted to money by
                // StringToMoney.
                cashCard.MMoney = CommonService.Utils.Common.CommonUtils.StringToMoney(payitem.czkCard[i].amount);

                saveSaleCrmData.CashCardList.Add(cashCard);
            }

            // Only cashCardTransId leaves the method. The coupon transaction id is dropped, and so
            // is the transNo that the call writes back.
            bool result = CrmService.Deal.CrmDeal.CashCardCouponOrCodeCouponTraceToCrm(saveSaleCrmData, out msgInfo, out cashCardTransId, out couponTransId, out transNo);
            if (result)
            {
                transId = cashCardTransId;
            }
            else
            {
                return false;
            }

            return true;
        }
    }
}
