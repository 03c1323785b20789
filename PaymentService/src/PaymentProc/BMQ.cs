/*
 * Keeps one ORDER_PAYMENT_CRM row per bmqCard entry, keyed by orderno, couponCode as BMQID and LX
 * type_04, and moves each row through statuses. PreSave inserts the rows with status_00. Commit
 * sends coupon codes and amounts to CRM and returns a transaction id, Update sets STATUS 1 with
 * that TRANSID, and Cancel sets STATUS 2. Save inserts the same rows with status_01 on a provider
 * supplied by the caller. PreSave, Update and Cancel each open their own transaction on
 * DbHelper.PosProvider() and roll back at the first row that fails.
 */
using System;
using System.Linq;
using System.Text;

using DataProvider;
using CommonService;
using CommonService.Utils.Db;
using CommonService.Utils.Common;
using CommonService.PubData;

using CrmService.Model;
using CrmService.Deal;
using CrmService.Data;
using CrmService;
using CommonService.CommonProc;


namespace PaymentService.PaymentProc
{
    /// <summary>
    /// Holds no fields; each method works only from its arguments, so creating a new instance for
    /// every stage carries nothing over between calls.
    /// </summary>
    internal class BMQ
    {
        /// <summary>
        /// 付款预保存
        /// </summary>
        /// <param name="payitem"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public bool PreSave(P_Payment_Consume payitem, out MsgInfo msgInfo)
        {

            int dbresult = -1;
            bool bo_flag = false;
            msgInfo = null;
            StringBuilder strSql = new StringBuilder();
            IDataProvider dataProvider = DbHelper.PosProvider();
            // The transaction begins before the try, so the catch can roll it back whatever fails
            // inside the loop.
            DbHelper.BeginTransaction(dataProvider);
            try
            {

                // INX is the entry's list position; for two coupons the rows get INX 0 and 1.
                for (int i = 0; i <= payitem.bmqCard.Count - 1; i++)
                {
                    object param = new object();

                    // Clearing the builder each pass keeps it holding just this row's statement.
                    strSql.Length = 0;
                    strSql.Append("insert into ORDER_PAYMENT_CRM(ORDERNO,INX,SKFS,SKTNO,JLBH,JYSJ,LX,JYTYPE,HYID,CARDID,YHQID,BMQID,BMQCODE,SKJE,STATUS,GUID)");
                    strSql.Append("values (:ORDERNO,:INX,:SKFS,:SKTNO,:JLBH,:JYSJ,:LX,:JYTYPE,:HYID,:CARDID,:YHQID,:BMQID,:BMQCODE,:SKJE,:STATUS,:GUID)");

                    // couponCode fills CARDID, BMQID and BMQCODE alike. HYID and YHQID are empty
                    // strings, JYSJ is the local insertion time, and GUID ties the row to this
                    // request.
                    param = new
                    {
                        ORDERNO = payitem.orderno,
                        INX = i,
                        SKFS = payitem.bmqCard[i].payCode,
                        SKTNO = payitem.sktno,
                        JLBH = payitem.jlbh,
                        JYSJ = DateTime.Now,
                        LX = (int)enumPaymentMode.type_04,
                        JYTYPE = payitem.saleType,
                        HYID = "",
                        CARDID = payitem.bmqCard[i].couponCode,
                        YHQID = "",
                        BMQID = payitem.bmqCard[i].couponCode,
                        BMQCODE = payitem.bmqCard[i].couponCode,
                        SKJE = payitem.bmqCard[i].amount,
                        STATUS = (int)enumPaymentStatus.status_00,
                        GUID = payitem.guid
                    };

                    dbresult = DbHelper.InsertOrUpdateSql(dataProvider, strSql.ToString(), param, (int)enumSqlTye.SqlTst_Insert);
                    // Anything other than exactly one inserted row rolls back every row already
                    // inserted in this call and returns false.
                    if (dbresult != 1)
                    {
                        DbHelper.RollBackTransaction(dataProvider);
                        msgInfo = ErrorMsg.E2001("BMQ.PreSave", "BMQ.PreSave保存失败！", "");
                        return bo_flag;
                    }
                }

                DbHelper.CommitTransaction(dataProvider);

            }
            catch (Exception ex)
            {
                DbHelper.RollBackTransaction(dataProvider);
                msgInfo = ErrorMsg.E1002("BMQ.PreSave", "", ex, "");
                return bo_flag;
            }

            return true;

        }

        /// <summary>
        /// 提供后台跨日付款对应的保存方法
        /// </summary>
        /// <param name="_dataProvider"></param>
        /// <param name="payitem"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public bool Save(IDataProvider _dataProvider, P_Payment_Consume payitem, out MsgInfo msgInfo)
        {

            int dbresult = -1;
            bool bo_flag = false;
            msgInfo = null;
            StringBuilder strSql = new StringBuilder();

            // No transaction is opened here. Rows go straight to _dataProvider, and a failed
            // insert returns false, leaving rows already inserted in this call to the caller's
            // transaction handling.
            try
            {

                for (int i = 0; i <= payitem.bmqCard.Count - 1; i++)
                {

                    object param = new object();

                    strSql.Length = 0;
                    strSql.Append("insert into ORDER_PAYMENT_CRM(ORDERNO,INX,SKFS,SKTNO,JLBH,JYSJ,LX,JYTYPE,HYID,CARDID,YHQID,BMQID,BMQCODE,SKJE,STATUS,GUID)");
                    strSql.Append("values (:ORDERNO,:INX,:SKFS,:SKTNO,:JLBH,:JYSJ,:LX,:JYTYPE,:HYID,:CARDID,:YHQID,:BMQID,:BMQCODE,:SKJE,:STATUS,:GUID)");

                    // Uses the same row layout as PreSave, except that STATUS is status_01.
                    param = new
                    {
                        ORDERNO = payitem.orderno,
                        INX = i,
                        SKFS = payitem.bmqCard[i].payCode,
                        SKTNO = payitem.sktno,
                        JLBH = payitem.jlbh,
                        JYSJ = DateTime.Now,
                        LX = (int)enumPaymentMode.type_04,
                        JYTYPE = payitem.saleType,
                        HYID = "",
                        CARDID = payitem.bmqCard[i].couponCode,
                        YHQID = "",
                        BMQID = payitem.bmqCard[i].couponCode,
                        BMQCODE = payitem.bmqCard[i].couponCode,
                        SKJE = payitem.bmqCard[i].amount,
                        STATUS = (int)enumPaymentStatus.status_01,
                        GUID = payitem.guid
                    };
                    dbresult = DbHelper.InsertOrUpdateSql(_dataProvider, strSql.ToString(), param, (int)enumSqlTye.SqlTst_Insert);
                    if (dbresult != 1)
                    {
                        msgInfo = ErrorMsg.E2001("BMQ.Save", "BMQ.Save保存失败！", "");
                        return bo_flag;
                    }
                }
            }
            catch (Exception ex)
            { 
                msgInfo = ErrorMsg.E1002("BMQ.PreSave", "", ex, "");
                return bo_flag;
            }

            return true;

        }

        /// <summary>
        /// 付款提交
        /// </summary>
        /// <param name="payitem"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public bool Commit(P_Payment_Consume payitem, out MsgInfo msgInfo, out int transId)
        {
            int couponTransId = 0;
            int codeCouponTransId = 0;
            int iCrmbillid = 0;
            int cashCardTransId = 0;
            transId = 0;
            msgInfo = null;
            SaveSaleCrmData saveSale = new SaveSaleCrmData();
            saveSale.Sktno = payitem.sktno;

            string sktno;
            int jlbh;
            // The order lookup supplies only crmbillid; its bool result is not checked, and sktno
            // and jlbh are taken from payitem instead.
            CommonProc.GetOrderBaseInfo(0, payitem.orderno, out sktno, out jlbh, out iCrmbillid, out msgInfo);

            saveSale.CrmBillId = iCrmbillid;
            saveSale.Jlbh = Convert.ToInt32(payitem.jlbh);
            // saleType 0 sets IsBackSale to false, and any other value, such as 1 or -1, sets it
            // to true.
            if (payitem.saleType == 0)
            {
                saveSale.IsBackSale = false;
            }
            else
            {
                saveSale.IsBackSale = true;
            }

            for (int i = 0; i < payitem.bmqCard.Count; i++)
            {
                CodeCouponItem codecouponitem = new CodeCouponItem();
                codecouponitem.couponCode = payitem.bmqCard[i].couponCode;
                // Amounts arrive as strings and are converted with CommonUtils.StringToMoney
                // before being added to the CRM request.
                codecouponitem.usedMoney = CommonUtils.StringToMoney(payitem.bmqCard[i].amount);
                LogHelper.Debug("BMQ金额为：" + payitem.bmqCard[i].amount);
                saveSale.CodeCouponList.Add(codecouponitem);
            }
            // The CRM call returns three ids, but only couponTransId goes back as transId;
            // BasePayment passes it on to Update.
            bool bo_flag = CrmDeal.CashCardCouponOrCodeCouponTraceToCrm(saveSale, out msgInfo, out cashCardTransId, out couponTransId, out codeCouponTransId);

            if (bo_flag)
            {
                transId = couponTransId;
            }
            else
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// 付款保存
        /// </summary>
        /// <param name="payitem"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public bool Update(P_Payment_Consume payitem, int transid, out MsgInfo msgInfo)
        {

            int dbresult = -1;
            msgInfo = null;

            StringBuilder strSql = new StringBuilder();
            IDataProvider dataProvider = DbHelper.PosProvider();
            DbHelper.BeginTransaction(dataProvider);
            try
            {
                for (int i = 0; i <= payitem.bmqCard.Count - 1; i++)
                {
                    object param = new object();

                    strSql.Length = 0;
                    // Rows are matched by orderno, couponCode as BMQID, LX and guid, so only rows
                    // inserted under this request's guid are marked with STATUS 1 and the commit's
                    // TRANSID.
                    strSql.Append(" UPDATE ORDER_PAYMENT_CRM  SET STATUS=1 ,TRANSID=:TRANSID WHERE ORDERNO=:ORDERNO  AND BMQID=:BMQID AND LX=:LX AND GUID=:GUID ");
                    param = new
                    {
                        ORDERNO = payitem.orderno,
                        TRANSID = transid,
                        BMQID = payitem.bmqCard[i].couponCode,
                        LX = (int)enumPaymentMode.type_04,
                        GUID = payitem.guid
                    };

                    dbresult = DbHelper.InsertOrUpdateSql(dataProvider, strSql.ToString(), param, (int)enumSqlTye.SqlTst_Insert);
                    // Zero affected rows counts as a failure, for example a coupon never pre-saved
                    // under this guid, and rolls back the updates already made. More than one
                    // matched row is accepted.
                    if (dbresult <= 0)
                    {
                        DbHelper.RollBackTransaction(dataProvider);
                        msgInfo = ErrorMsg.E2001("BMQ.Update", "BMQ.Update 保存失败！", "");
                        return false;
                    }
                }

                DbHelper.CommitTransaction(dataProvider);
            }
            catch (Exception ex)
            {
                DbHelper.RollBackTransaction(dataProvider);
                msgInfo = ErrorMsg.E1002("BMQ.Update", "", ex, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 取消付款
        /// </summary>
        /// <param name="payitem"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool Cancel(P_Payment_Consume payitem, out MsgInfo msgInfo)
        {
            int dbresult = -1;
            msgInfo = null;

            StringBuilder strSql = new StringBuilder();
            IDataProvider dataProvider = DbHelper.PosProvider();
          
            DbHelper.BeginTransaction(dataProvider);
            try
            {

                for (int i = 0; i <= payitem.bmqCard.Count - 1; i++)
                {
                    object param = new object();

                    strSql.Length = 0;
                    // Unlike Update, this match leaves out GUID, so rows for the same order and
                    // coupon are set to STATUS 2 whichever request inserted them.
                    strSql.Append(" UPDATE ORDER_PAYMENT_CRM  SET STATUS=2  WHERE ORDERNO=:ORDERNO  AND BMQID=:BMQID AND LX=:LX  ");
                    param = new
                    {
                        ORDERNO = payitem.orderno,
                        BMQID = payitem.bmqCard[i].couponCode,
                        LX = (int)enumPaymentMode.type_04
                    };

                    dbresult = DbHelper.InsertOrUpdateSql(dataProvider, strSql.ToString(), param, (int)enumSqlTye.SqlTst_Insert);
                    // As in Update, zero affected rows rolls back the earlier entries' status
                    // changes and returns false.
                    if (dbresult <= 0)
                    {
                        DbHelper.RollBackTransaction(dataProvider);
                        msgInfo = ErrorMsg.E2001("BMQ.cancel", "BMQ.cancel 保存失败！", "");
                        return false;
                    }

                }

                DbHelper.CommitTransaction(dataProvider);

            }
            catch (Exception ex)
            {
                DbHelper.RollBackTransaction(dataProvider);
                msgInfo = ErrorMsg.E1002("BMQ.cancel", "", ex, "");
                return false;
            }
            return true;
        }



    }
}
