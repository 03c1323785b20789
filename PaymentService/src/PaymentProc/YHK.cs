/*
 * Stores bank card payment rows for an order in ORDER_PAYMENT_DETAIL, and writes a separate
 * per-tender discount list to ORDER_ITEM_OTHERPAY. PreSave first marks earlier rows with the same
 * order, sale type and payment code as ORDERSTATUS -1. It then inserts one row per card with
 * ORDERSTATUS 1 and STATUS 0, all in one transaction, so a failed insert also undoes the marking.
 * Cancel sets STATUS 2 on rows matched by order, LSH and LX. Query returns the order's LX 1 rows.
 * SaveGood_Pay_YHJE deletes the order's discount rows for each listed tender before inserting the
 * new ones, again under one transaction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using static PaymentService.BasePayment;
using CrmService.Deal;
using CommonService.Utils.Db;
using CommonService.PubData;

namespace PaymentService.PaymentProc
{
    /// <summary>
    /// Bank card payments, kept in ORDER_PAYMENT_DETAIL. LX comes from the request type (1) rather than
    /// a fixed value, and Cancel and Query find the rows by it.
    /// </summary>
    public class YHK : BasePaymentInterface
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
                // An empty yhkCard list commits with no updates and returns true. A null list
                // throws and ends in the E1002 branch.
                for (int i = 0; i <= payitem.yhkCard.Count - 1; i++)
                {
                    var param = new Object();
                    sbSql.Length = 0;
                    sbSql.Append(" UPDATE ORDER_PAYMENT_DETAIL SET STATUS=2 WHERE ORDERNO=:ORDERNO AND LSH=:LSH AND LX=:LX");

                    param = new
                    {
                        ORDERNO = payitem.orderno,
                        LSH = payitem.yhkCard[i].Lsh,
                        LX = payitem.type
                    };

                    iRes = DbHelper.InsertOrUpdateSql(db, sbSql.ToString(), param, 0);

                    // Each card must hit exactly one row. Two rows sharing an LSH for the order
                    // and type, or none, roll back the cancellation of every card in the request.
                    if (iRes != 1)
                    {
                        DbHelper.RollBackTransaction(db);
                        msgInfo = ErrorMsg.E2001("YHK.Cancel", "YHK.Cancel保存失败！", "");
                        return false;
                    }
                }

                DbHelper.CommitTransaction(db);

            }
            catch (Exception ex)
            {
                DbHelper.RollBackTransaction(db);
                msgInfo = ErrorMsg.E1002("YHK.Cancel", "", ex, "");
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

                // A null or empty code drops the SKFS filter and returns all LX 1 rows of the
                // order. Cancel matches LX against payitem.type instead.
                if (!string.IsNullOrEmpty(payitem.code))
                {
                    sbSql.Append("select ORDERNO,INX,SKFS,SKTNO,JLBH,JYSJ,LX,JYTYPE,SKJE,YHJE,YHJE_SHOP,YHID,KH,CKH,PZH,LSH,STATUS from ORDER_PAYMENT_DETAIL where ORDERNO =:ORDERNO AND SKFS=:SKFS AND LX=1");

                    param = new
                    {
                        ORDERNO = payitem.orderNo,
                        SKFS = payitem.code
                    };
                }
                else
                {
                    sbSql.Append("select ORDERNO,INX,SKFS,SKTNO,JLBH,JYSJ,LX,JYTYPE,SKJE,YHJE,YHJE_SHOP,YHID,KH,CKH,PZH,LSH,STATUS from ORDER_PAYMENT_DETAIL where ORDERNO =:ORDERNO AND LX=1");

                    param = new
                    {
                        ORDERNO = payitem.orderNo
                    };
                }

                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), param);
                // When nothing is found, res is reset and an E2002 message is set, but the return
                // value is still true, so callers must check msgInfo.
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        YHData yhkcard = new YHData();

                        yhkcard.Cardno = DbUtils.GetString(dt.Rows[i]["KH"]);
                        yhkcard.Amount = DbUtils.GetString(dt.Rows[i]["SKJE"]);
                        yhkcard.Yhje = DbUtils.GetString(dt.Rows[i]["YHJE"]);
                        yhkcard.Yhje_shop = DbUtils.GetString(dt.Rows[i]["YHJE_SHOP"]);
                        yhkcard.Yhid = DbUtils.GetString(dt.Rows[i]["YHID"]);
                        yhkcard.Ckh = DbUtils.GetString(dt.Rows[i]["CKH"]);
                        yhkcard.Pzh = DbUtils.GetString(dt.Rows[i]["PZH"]);
                        // The Lsh read here is the key Cancel uses to find this row again.
                        yhkcard.Lsh = DbUtils.GetString(dt.Rows[i]["LSH"]);

                        res.yhkCard.Add(yhkcard);
                    }
                }
                else
                {
                    res = new R_Payment_Query();
                    msgInfo = ErrorMsg.E2002("YHK.Query", "没有找到收款方式(" + payitem.orderNo + " )", "");
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("YHK.Query", "", ex, "");
                return false;
            }

            return true;
        }

        public bool PreSave(P_Payment_Consume payitem, out MsgInfo msgInfo)
        {
            int iRes = -1;
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();

            var db = DbHelper.PosProvider();
            DbHelper.BeginTransaction(db);

            try
            {
                var param = new object();
                for (int i = 0; i <= payitem.yhkCard.Count - 1; i++)
                {
                    // An empty per-card SaleType or Type falls back to the request's value and is
                    // written back into the caller's payitem. For example, saleType 1 and an empty
                    // card SaleType give "1". The insert loop below relies on these values being
                    // filled.
                    if (string.IsNullOrEmpty(payitem.yhkCard[i].SaleType))
                        payitem.yhkCard[i].SaleType = payitem.saleType.ToString();

                    if (string.IsNullOrEmpty(payitem.yhkCard[i].Type))
                        payitem.yhkCard[i].Type = payitem.type.ToString();

                    sbSql.Length = 0;
                    // Earlier rows with the same order, sale type and SKFS get ORDERSTATUS -1, so
                    // the rows inserted below with ORDERSTATUS 1 supersede them. The count is not
                    // checked, so zero matches lets the save go on. Because this shares the
                    // transaction, a failed insert restores the earlier status.
                    sbSql.Append(" update ORDER_PAYMENT_DETAIL set ORDERSTATUS=-1");
                    sbSql.Append(" where ORDERNO =:ORDERNO AND  JYTYPE=:JYTYPE ");
                    sbSql.Append(" AND SKFS=:SKFS ");

                    // JYTYPE here is the request's saleType, while the insert uses each card's
                    // SaleType. The two differ only when a card supplied its own value.
                    param = new
                    {
                        ORDERNO = payitem.orderno,
                        SKFS = payitem.yhkCard[i].Skfs,
                        JYTYPE = payitem.saleType
                    };

                    iRes = DbHelper.InsertOrUpdateSql(db, sbSql.ToString(), param, 0);
                }

                for (int i = 0; i <= payitem.yhkCard.Count - 1; i++)
                {
                    sbSql.Length = 0;
                    sbSql.Append("insert into ORDER_PAYMENT_DETAIL(ORDERNO,INX,SKFS,SKTNO,JLBH,JYSJ,LX,JYTYPE,SKJE,YHJE,YHJE_SHOP,YHID,KH,CKH,PZH,LSH,STATUS,GUID,ISREPEAT,WBDDH,SHDDH,ORDERSTATUS");
                    // When CheckVersionBig("1.08") is true, the original trade date, original
                    // terminal and validity columns are added. The same check guards the
                    // placeholder list below, so the column count and the value count stay equal.
                    if (CommonService.Utils.Common.CommonUtils.CheckVersionBig("1.08"))
                    {
                        sbSql.Append(",YJYRQ,YZDH,YXQ");
                    }
                    sbSql.Append(",PARAM1");
                    sbSql.Append(")");
                    sbSql.Append("values (:ORDERNO,:INX,:SKFS,:SKTNO,:JLBH,:JYSJ,:LX,:JYTYPE,:SKJE,:YHJE,:YHJE_SHOP,:YHID,:KH,:CKH,:PZH,:LSH,:STATUS,:GUID,:ISREPEAT,:WBDDH,:SHDDH,:ORDERSTATUS");
                    if (CommonService.Utils.Common.CommonUtils.CheckVersionBig("1.08"))
                    {
                        sbSql.Append(",:YJYRQ,:YZDH,:YXQ");
                    }
                    sbSql.Append(",:PARAM1");
                    sbSql.Append(")");

                    // INX is the card's position in the list. LX and JYTYPE come from the card's
                    // own Type and SaleType, which may have been defaulted above. WBDDH and SHDDH
                    // carry the external and merchant order numbers.
                    param = new
                    {
                        ORDERNO = payitem.orderno,//ORDERNO
                        INX = i,//INX
                        SKFS = payitem.yhkCard[i].Skfs,//SKFS
                        SKTNO = payitem.sktno,//SKTNO
                        JLBH = payitem.jlbh,//JLBH
                        JYSJ = DateTime.Now,//JYSJ
                        LX = payitem.yhkCard[i].Type,//LX
                        JYTYPE = payitem.yhkCard[i].SaleType,//JYTYPE
                        SKJE = payitem.yhkCard[i].Amount,//SKJE
                        YHJE = payitem.yhkCard[i].Yhje,//YHJE
                        YHJE_SHOP = payitem.yhkCard[i].Yhje_shop,//YHJE_SHOP
                        YHID = payitem.yhkCard[i].Yhid,//YHID
                        KH = payitem.yhkCard[i].Cardno,//KH
                        CKH = payitem.yhkCard[i].Ckh,//CKH
                        PZH = payitem.yhkCard[i].Pzh,//PZH
                        LSH = payitem.yhkCard[i].Lsh,//LSH
                        WBDDH = payitem.yhkCard[i].Wbddh, //外部订单号 Param2
                        SHDDH = payitem.yhkCard[i].Shddh, //商户订单号 Param3
                        ORDERSTATUS = 1,
                        ISREPEAT = payitem.yhkCard[i].IsRepeat, //重复标记
                        YJYRQ = payitem.yhkCard[i].JyrqOld, //原支付交易日期
                        YZDH = payitem.yhkCard[i].ZdhOld, //原支付终端号
                        YXQ = payitem.yhkCard[i].Yxq, //yxq
                        GUID = payitem.guid,//GUID
                        STATUS = 0, //STATUS
                        PARAM1 = payitem.yhkCard[i].Param1//Param1
                    };
                    iRes = DbHelper.InsertOrUpdateSql(db, sbSql.ToString(), param, 0);

                    // A count other than one row rolls back all inserts and the ORDERSTATUS -1
                    // marking made earlier in this call.
                    if (iRes != 1)
                    {
                        DbHelper.RollBackTransaction(db);
                        msgInfo = ErrorMsg.E2001("YHK.Save", "YHK.Save保存失败！", "");
                        return false;
                    }
                }

                DbHelper.CommitTransaction(db);

            }
            catch (Exception ex)
            {
                DbHelper.RollBackTransaction(db);
                msgInfo = ErrorMsg.E1002("YHK.Save", "", ex, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 哈席系统优惠金额部分处理
        /// </summary>
        public bool SaveGood_Pay_YHJE(string saleType, string storeId, string orderNo, string sktno, long jlbh, List<OtherYHJEData> otherPayList, out MsgInfo msg)
        {
            msg = null;
            int iRes = -1;

            // A null list returns false with msg still null and no transaction opened. An empty
            // list deletes and inserts nothing, commits and returns true.
            if (otherPayList == null)
                return false;

            StringBuilder sbSql = new StringBuilder();
            var db = DbHelper.PosProvider();
            object param = new object();
            DbHelper.BeginTransaction(db);

            try
            {
                foreach (var item in otherPayList)
                {
                    //覆盖 将表里面的哈希卡优惠信息清空
                    sbSql.Length = 0;
                    // The delete is always by order, narrowed by SKTNO when sktno is non-empty and
                    // by SKFS when the item's skfs is non-empty. An item with an empty skfs
                    // therefore clears every discount row of the order, or of that till. The
                    // deleted count is not checked, so nothing to delete is not an error.
                    sbSql.Append(" delete from ORDER_ITEM_OTHERPAY");
                    sbSql.Append(" where ORDERNO =:ORDERNO");
                    if (!string.IsNullOrEmpty(sktno))
                        sbSql.Append(" AND SKTNO =:SKTNO");

                    if (!string.IsNullOrEmpty(item.skfs))
                        sbSql.Append(" AND SKFS =:SKFS");

                    param = new
                    {
                        ORDERNO = orderNo
                        ,
                        SKTNO = sktno
                        ,
                        SKFS = item.skfs
                    };
                    iRes = DbHelper.DeleteSql(db, sbSql.ToString(), param);
                }
                // All deletes finish before any insert. Two items with the same skfs therefore
                // both end up stored, and one item's delete never removes another item's new row.
                foreach (var item in otherPayList)
                {
                    // Any saleType other than empty or "0" forces the discount negative. For
                    // example, "5" and "-5" both become minus 5 in MoneyToString's format. The new
                    // value is written into the caller's item.
                    if (!string.IsNullOrEmpty(saleType) && saleType != "0")
                        item.yhje = "-" + CommonService.Utils.Common.CommonUtils.MoneyToString(Math.Abs(CommonService.Utils.Common.CommonUtils.StringToMoney(item.yhje)));

                    sbSql.Length = 0;
                    sbSql.Append("insert into ORDER_ITEM_OTHERPAY(ORDERNO,SKTNO,JLBH,SKFS,YHJE,GUID");
                    sbSql.Append(")");
                    sbSql.Append("values (:ORDERNO,:SKTNO,:JLBH,:SKFS,:YHJE,:GUID");
                    sbSql.Append(")");

                    // The long receipt number is passed as text, and GUID comes from each item
                    // rather than from the request.
                    param = new
                    {
                        ORDERNO = orderNo,//ORDERNO
                        SKTNO = sktno,//SKTNO
                        JLBH = jlbh.ToString(),//JLBH
                        SKFS = item.skfs,//SKFS
                        YHJE = item.yhje,
                        GUID = item.guid
                    };
                    iRes = DbHelper.InsertOrUpdateSql(db, sbSql.ToString(), param, 0);

                    // A failed insert is logged with the order number, and the rollback also
                    // restores every row deleted in the first loop.
                    if (iRes != 1)
                    {
                        CommonService.LogHelper.Error("ORDER_ITEM_OTHERPAY保存失败！orderNo=" + orderNo, null);
                        DbHelper.RollBackTransaction(db);
                        msg = ErrorMsg.E2001("ORDER_ITEM_OTHERPAY保存失败！orderNo=" + orderNo);
                        return false;
                    }
                }

                DbHelper.CommitTransaction(db);

            }
            catch (Exception ex)
            {
                // The exception is logged. Its text is appended to the order number in the
                // returned message, and all deletes and inserts are rolled back.
                CommonService.LogHelper.Error("ORDER_ITEM_OTHERPAY保存异常！orderNo=" + orderNo, ex);
                msg = ErrorMsg.E2001("ORDER_ITEM_OTHERPAY保存异常！orderNo=" + orderNo + ex);
                DbHelper.RollBackTransaction(db);
                return false;
            }

            return true;
        }
    }
}
