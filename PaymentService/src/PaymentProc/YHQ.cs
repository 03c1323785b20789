/*
 * Records coupon payments (rows with LX 4) for an order in ORDER_PAYMENT_CRM and hands them to the
 * CRM service. PreSave writes one row per yhqCard entry with STATUS 0 in its own transaction. Save
 * writes the same rows with STATUS 1 inside a transaction the caller owns. Commit sends the
 * coupons to CRM and returns a transaction id; Update stores that id in TRANSID and sets STATUS 1,
 * while Cancel sets STATUS 2. Update and Cancel find rows by order number, GUID, card id and
 * coupon type, so they only match rows that an earlier PreSave or Save wrote with the same values.
 * Apart from Commit, which passes on the CRM call's message, failures return false with an
 * ErrorMsg in msgInfo.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using CommonService.PubData;
using CommonService.Utils.Db;
using DataProvider;
using CommonService.Utils.Common;
using CommonService.CommonProc;

namespace PaymentService.PaymentProc
{
    /// <summary>
    /// Holds no fields. Each method either opens its own POS provider or uses the one passed in, so
    /// nothing is kept between calls.
    /// </summary>
    class YHQ
    {
        /// <summary>
        /// Inserts one pending row (STATUS 0) per coupon. The transaction makes the batch
        /// all-or-nothing: if the third of three inserts fails, the first two are rolled back too.
        /// An empty yhqCard list commits an empty transaction and returns true.
        /// </summary>
        public bool PreSave(P_Payment_Consume payitem, out MsgInfo msgInfo)
        {
            int iRtn = -1;
            bool bRtn = false;
            msgInfo = null;

            StringBuilder sbSql = new StringBuilder(); 

            IDataProvider _dataProvider = DbHelper.PosProvider();
            DbHelper.BeginTransaction(_dataProvider);
            try
            {
                for (int i = 0; i <=payitem.yhqCard.Count-1; i++)
                {
                    object objSql = new object(); 

                    sbSql.Length = 0;
                    sbSql.Append("insert into ORDER_PAYMENT_CRM(ORDERNO,INX,SKFS,SKTNO,JLBH,JYSJ,LX,JYTYPE,HYID,CARDID,YHQID,SKJE,STATUS,GUID");
                    sbSql.Append(",YE,PARAM2");
                    sbSql.Append(")");
                    sbSql.Append("values (:ORDERNO,:INX,:SKFS,:SKTNO,:JLBH,:JYSJ,:LX,:JYTYPE,:HYID,:CARDID,:YHQID,:SKJE,:STATUS,:GUID");
                    sbSql.Append(",:YE,:PARAM2");
                    sbSql.Append(")");
                    // INX numbers the rows from 0 in list order. Each row takes its own
                    // DateTime.Now, so rows of one batch may carry slightly different JYSJ values.
                    // LX 4 is the value that Query, Update and Cancel filter on.
                    objSql = new
                    {
                        ORDERNO = payitem.orderno,
                        INX = i,
                        SKFS = payitem.yhqCard[i].payCode,
                        SKTNO = payitem.sktno,
                        JLBH = payitem.jlbh,
                        JYSJ = DateTime.Now,
                        LX = 4,
                        JYTYPE = payitem.saleType,
                        HYID = payitem.yhqCard[i].cardCode,
                        CARDID=payitem.yhqCard[i].cardId,
                        YHQID = payitem.yhqCard[i].couponType,
                        SKJE = payitem.yhqCard[i].usedMoney,
                        STATUS = 0,
                        GUID = payitem.guid,
                        YE = payitem.yhqCard[i].balance,
                        PARAM2=payitem.yhqCard[i].couponTypeName
                    }; 

                    iRtn = DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), objSql);

                    // InsertOrUpdateSql returns the affected row count, and anything other than
                    // exactly 1 counts as a failed insert.
                    if (iRtn != 1)
                    {
                        DbHelper.RollBackTransaction(_dataProvider);
                        msgInfo = ErrorMsg.E2001("YHQ.PreSave", "YHQ.PreSave保存失败！", "");
                        return bRtn;
                    } 
                 }
 
                DbHelper.CommitTransaction(_dataProvider); 
            }
            catch (Exception ex)
            {
                // An exception from any insert also undoes the whole batch before the E1002
                // message is built.
                DbHelper.RollBackTransaction(_dataProvider);

                msgInfo = ErrorMsg.E1002("YHQ.PreSave", "", ex, "");
                return bRtn;
            } 

            return true;
        }

        /// <summary>
        /// 查询优惠券付款明细（LX 4），与储值卡查询同样：没有明细时返回 true，msgInfo 带未找到的提示。
        /// </summary>
        public bool Query(P_Payment_Query payitem, out R_Payment_Query res, out MsgInfo msgInfo)
        {
            res = new R_Payment_Query();
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            try
            {
                sbSql.Append("select SKFS,HYID,CARDID,YHQID,SKJE,YE,PARAM2 from ORDER_PAYMENT_CRM where ORDERNO =:ORDERNO AND LX=4");
                // The SKFS condition is added only when code is non-empty. Without a code, every
                // LX 4 row of the order is returned. There is no ORDER BY, so the order of the
                // list depends on the database.
                if (!string.IsNullOrEmpty(payitem.code))
                {
                    sbSql.Append(" AND SKFS=:SKFS");
                }
                object param = new { ORDERNO = payitem.orderNo, SKFS = payitem.code };

                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), param);
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        CardCoupon coupon = new CardCoupon();
                        coupon.payCode = DbUtils.GetString(dt.Rows[i]["SKFS"]);
                        coupon.cardCode = DbUtils.GetString(dt.Rows[i]["HYID"]);
                        // A coded coupon's line (BMQ) holds the coupon code in CARDID: no card id.
                        coupon.cardId = CommonUtils.StringToInt(DbUtils.GetString(dt.Rows[i]["CARDID"]));
                        coupon.couponType = DbUtils.GetInt(dt.Rows[i]["YHQID"]);
                        coupon.couponTypeName = DbUtils.GetString(dt.Rows[i]["PARAM2"]);
                        // SKJE and YE are read back as strings and are not parsed to numbers here.
                        coupon.usedMoney = DbUtils.GetString(dt.Rows[i]["SKJE"]);
                        coupon.balance = DbUtils.GetString(dt.Rows[i]["YE"]);

                        res.yhqCard.Add(coupon);
                    }
                }
                else
                {
                    msgInfo = ErrorMsg.E2002("YHQ.Query", "没有找到收款方式(" + payitem.orderNo + " )", "");
                }
            }
            catch (Exception ex)
            {
                // An exception is the only case in which Query returns false.
                msgInfo = ErrorMsg.E1002("YHQ.Query", "", ex, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the same insert as PreSave but with STATUS 1 and no transaction calls. It works on
        /// the caller's _dataProvider, so the caller must begin the transaction and then commit it.
        /// If this returns false, the caller must roll back, because rows inserted before the
        /// failure stay in the caller's transaction.
        /// </summary>
        public bool Save(IDataProvider _dataProvider, P_Payment_Consume payitem, out MsgInfo msgInfo)
        {
            int iRtn = -1;
            bool bRtn = false;
            msgInfo = null;

            StringBuilder sbSql = new StringBuilder(); 
 
            try
            {
                for (int i = 0; i <= payitem.yhqCard.Count - 1; i++)
                {
                    object objSql = new object();

                    sbSql.Length = 0;
                    sbSql.Append("insert into ORDER_PAYMENT_CRM(ORDERNO,INX,SKFS,SKTNO,JLBH,JYSJ,LX,JYTYPE,HYID,CARDID,YHQID,SKJE,STATUS,GUID");
                    sbSql.Append(",YE,PARAM2");
                    sbSql.Append(")");
                    sbSql.Append("values (:ORDERNO,:INX,:SKFS,:SKTNO,:JLBH,:JYSJ,:LX,:JYTYPE,:HYID,:CARDID,:YHQID,:SKJE,:STATUS,:GUID");
                    sbSql.Append(",:YE,:PARAM2");
                    sbSql.Append(")");
                    objSql = new
                    {
                        ORDERNO = payitem.orderno,
                        INX = i,
                        SKFS = payitem.yhqCard[i].payCode,
                        SKTNO = payitem.sktno,
                        JLBH = payitem.jlbh,
                        JYSJ = DateTime.Now,
                        LX = 4,
                        JYTYPE = payitem.saleType,
                        HYID = payitem.yhqCard[i].cardCode,
                        CARDID = payitem.yhqCard[i].cardId,
                        YHQID = payitem.yhqCard[i].couponType,
                        SKJE = payitem.yhqCard[i].usedMoney,
                        STATUS = 1,
                        GUID = payitem.guid,
                        YE = payitem.yhqCard[i].balance,
                        PARAM2 = payitem.yhqCard[i].couponTypeName
                    };

                    iRtn = DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), objSql);

                    // Unlike PreSave, there is no rollback here. The false return is the caller's
                    // signal to roll back.
                    if (iRtn != 1)
                    { 
                        msgInfo = ErrorMsg.E2001("YHQ.Save", "YHQ.Save保存失败！", "");
                        return bRtn;
                    }
                }
 
            }
            catch (Exception ex)
            { 
                msgInfo = ErrorMsg.E1002("YHQ.Save", "", ex, "");
                return bRtn;
            }

            return true;
        }

        /// <summary>
        /// Builds one CRM sale request that holds every coupon in yhqCard and sends it in a single
        /// call. Only the coupon transaction id is returned in transId, and the cash-card id from
        /// the same call is discarded. Nothing is written to ORDER_PAYMENT_CRM here.
        /// </summary>
        public bool Commit(P_Payment_Consume payitem, out MsgInfo msgInfo,out int transId)
        {
            int cashCardTransId = 0;
            bool bRtn = false;
            int couponTransId = 0;
            int crmInnerBillId = 0;
            transId = 0;
            msgInfo = null; 

            #region 卡消费
              CrmService.Data.SaveSaleCrmData saleData = new CrmService.Data.SaveSaleCrmData();

            saleData.Sktno = payitem.sktno; 
            string sktno = null;int jlbh=0;
            // Only crmInnerBillId is used from this lookup. Its sktno and jlbh outputs are ignored
            // in favour of payitem's values, and its msgInfo is overwritten by the CRM call below.
            CommonService.CommonProc.CommonProc.GetOrderBaseInfo(0, payitem.orderno, out sktno, out jlbh, out crmInnerBillId, out msgInfo);
            saleData.CrmBillId = crmInnerBillId;
            saleData.Jlbh =  Convert.ToInt32(payitem.jlbh);
            // saleType 0 is sent as a normal sale. Any other value, for example 1, is sent as a
            // back sale.
            if(payitem.saleType==0)
            {
                saleData.IsBackSale = false;
            }else
            {
                saleData.IsBackSale = true;
            }
            for(int i=0;i<payitem.yhqCard.Count;i++)
            {
                CommonService.CrmData.CardCouponConsume coupon = new CommonService.CrmData.CardCouponConsume();
                coupon.cardId = payitem.yhqCard[i].cardId;
                coupon.cardCode = payitem.yhqCard[i].cardCode;
                coupon.couponType = payitem.yhqCard[i].couponType;
                CommonService.LogHelper.Debug("优惠券GDX金额为：" + payitem.yhqCard[i].usedMoney);
                // usedMoney arrives as a string and is converted here. The two debug lines log the
                // value before and after conversion, so a parsing problem shows up in the log.
                coupon.usedMoney = CommonService.Utils.Common.CommonUtils.StringToMoney(payitem.yhqCard[i].usedMoney);
                CommonService.LogHelper.Debug("优惠券GDX转换金额为：" + coupon.usedMoney);
                saleData.CardCouponList.Add(coupon);
            }
            // crmInnerBillId is passed again as an out argument, so CRM's value overwrites it
            // after saleData has already taken the looked-up one.
            bRtn = CrmService.Deal.CrmDeal.CashCardCouponOrCodeCouponTraceToCrm(saleData,  out msgInfo, out cashCardTransId, out couponTransId, out crmInnerBillId);
            if (bRtn)
            {
                transId = couponTransId;
            }
            else
            {
                // On failure transId stays 0, and msgInfo holds whatever the CRM call returned.
                return  false;
            }
            #endregion  

            return true;
        }

        /// <summary>
        /// Marks the matching rows as done (STATUS 1) and stores transid in TRANSID, all in one
        /// transaction. Rows are matched by order number, card id, coupon type, GUID and LX 4.
        /// </summary>
        public bool Update(P_Payment_Consume payitem, int transid,out  MsgInfo msgInfo)
        {
            int iRtn = -1;  
            msgInfo = null;

            StringBuilder sbSql = new StringBuilder();

            IDataProvider _dataProvider =  DbHelper.PosProvider();

            DbHelper.BeginTransaction(_dataProvider);
            try
            {
                for (int i = 0; i <= payitem.yhqCard.Count - 1; i++)
                {
                    object objSql = new object();
                    sbSql.Length = 0;
                    sbSql.Append(" UPDATE ORDER_PAYMENT_CRM  SET STATUS=1 ,TRANSID=:TRANSID WHERE ORDERNO=:ORDERNO  AND CARDID=:CARDID AND LX=:LX AND GUID=:GUID AND YHQID=:YHQID");


                    objSql = new
                    {
                        ORDERNO = payitem.orderno, 
                        TRANSID = transid,
                        CARDID = payitem.yhqCard[i].cardId,
                        YHQID = payitem.yhqCard[i].couponType,
                        LX = 4,
                        GUID = payitem.guid
                    };
                    iRtn = DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), objSql);
                    // Zero matched rows is a failure and undoes the earlier updates. More than one
                    // match is accepted. For example, two coupons with the same card id and type
                    // under one GUID both get updated on each of the two passes.
                    if (iRtn <= 0)
                    {
                        DbHelper.RollBackTransaction(_dataProvider);
                        msgInfo = ErrorMsg.E2001("YHQ.Update", "YHQ.Update 保存失败！", "");
                        return false;
                    }
                }

                DbHelper.CommitTransaction(_dataProvider);
            }
            catch (Exception ex)
            {
                DbHelper.RollBackTransaction(_dataProvider);

                
                msgInfo = ErrorMsg.E1002("YHQ.Update", "", ex, "");
                return false;
            }

            return true;
        }
        /// <summary>
        /// Mirrors Update but sets STATUS 2 and leaves TRANSID untouched. It uses the same
        /// all-or-nothing transaction and the same zero-row failure rule.
        /// </summary>
        public bool Cancel(P_Payment_Consume payitem, out MsgInfo msgInfo)
        {
            int iRtn = -1;
            msgInfo = null;

            StringBuilder sbSql = new StringBuilder();

            IDataProvider _dataProvider =  DbHelper.PosProvider();

            DbHelper.BeginTransaction(_dataProvider);
            try
            {

                for (int i = 0; i <= payitem.yhqCard.Count - 1; i++)
                {
                    object objSql = new object();

                    sbSql.Length = 0;
                    // Like Update, this filters on GUID, so only the LX 4 rows for the order, card
                    // and coupon type written under this payment attempt are set to status 2.
                    sbSql.Append(" UPDATE ORDER_PAYMENT_CRM  SET STATUS=2  WHERE ORDERNO=:ORDERNO  AND CARDID=:CARDID AND LX=:LX AND GUID=:GUID AND YHQID=:YHQID");
 
                    objSql = new
                    {
                        ORDERNO = payitem.orderno, 
                        CARDID = payitem.yhqCard[i].cardId,
                        YHQID = payitem.yhqCard[i].couponType,
                        LX = 4,
                        GUID = payitem.guid
                    };
                    iRtn = DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), objSql);
                    // A coupon with no matching row, such as one never saved under this GUID,
                    // makes the whole cancel roll back.
                    if (iRtn <= 0)
                    {
                        DbHelper.RollBackTransaction(_dataProvider);
                        msgInfo = ErrorMsg.E2001("YHQ.cancel", "YHQ.cancel 保存失败！", "");
                        return false;
                    }
                }
                DbHelper.CommitTransaction(_dataProvider);
            }
            catch (Exception ex)
            {
                DbHelper.RollBackTransaction(_dataProvider);
 
                msgInfo = ErrorMsg.E1002("YHQ.cancel", "", ex, "");
                return false;
            }

            return true;
        }


    }
}
