/*
 * Writes and reads order-related records for CRM rebate retries, payment refund amounts and
 * handling-fee goods settings, each as a static method on the partial OrderDB class. The CRM retry
 * insert uses DbHelper's own transactional call and only logs problems, so callers never learn of
 * a failure. The refund-detail insert runs through the caller's data provider and reports errors
 * through msgInfo and a false result. The fee-goods lookup returns true with no data when nothing
 * matches, so "not configured" and "query failed" are told apart by the return value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

using CommonService;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using CommonService.PubData;

using DataProvider;
using OrderService.Data;
using static OrderService.Data.OrderCommReqAndRes;
using CrmService;
using CrmService.Data;

namespace OrderService.Order
{
    public partial class OrderDB
    {
        ///#region SavePOS_CRMREDO-保存CRM返利失败记录

        /// <summary>
        /// 保存POS_CRMREDO-保存CRM返利失败记录
        /// </summary>
        public static void SavePOS_CRMREDO(CheckoutToCrmReq checkOutReq)
        {
            // Every exception is logged and swallowed, so a failed insert shows up only in the
            // log, never to the caller.
            try
            {
                StringBuilder sqlBuilder = new StringBuilder();
                object param = new object();
                DataTable dt = new DataTable();

                sqlBuilder.Length = 0;
                sqlBuilder.Append(" INSERT INTO POS_CRMREDO(ORDERNO,FDBH,SKTNO,XFJLID,FQHYID,HYKNO) ");
                sqlBuilder.Append(" VALUES (:ORDERNO,:FDBH,:SKTNO,:XFJLID,:FQHYID,:HYKNO ) ");
                param = new
                {
                    ORDERNO = checkOutReq.OrderNo,              //单头交易流水号
                    FDBH = checkOutReq.StoreId,                 //POS门店编码
                    SKTNO = checkOutReq.Sktno,                  //收款台号
                    XFJLID = checkOutReq.CrmBillId,             //消费记录ID（CRM系统中的单据ID）
                    FQHYID = checkOutReq.MemberIdToGrantVoucher,//返券会员ID 
                    HYKNO = checkOutReq.MemberNo                //会员卡号
                };
                // Any affected-row count other than exactly one counts as failure, but it is only
                // logged and execution simply continues.
                if (DbHelper.InsertOrUpdateSqlWithTran(sqlBuilder.ToString(), param) !=1)
                {
                    LogHelper.Info("SavePOS_CRMREDO失败！");
                }
            }
            catch(Exception ex)
            {
                LogHelper.Error("SavePOS_CRMREDO异常！", ex);
            }
        }

        ///#endregion

        #region SaveORDER_PAY_THJL - 保存订单收款方式退货金额明细

        /// <summary>
        /// 保存订单收款方式退货金额明细。
        /// </summary>
        public static bool SaveORDER_PAY_THJL(IDataProvider dataProvider, string orderNo, string orderno_old, List<TicketPayItem> payList, string skfsControlTkjeList, out MsgInfo msgInfo)
        {
            msgInfo = null; int ret = -1;
            int i;
            StringBuilder sqlBuilder = new StringBuilder();
            object param = new object();
            string skfsCode;
            // With no original order number, the refund rows point back at the current order
            // itself.
            if (string.IsNullOrEmpty(orderno_old))
                orderno_old = orderNo;
            string[] arrSkfsTkjeControl = skfsControlTkjeList.Split(';');
            try
            {
                for (i = 0; i <= payList.Count - 1; i++)
                {
                    skfsCode = payList[i].PayCode.ToString();
                    // Matching is exact string equality on the semicolon-separated entries; with
                    // list "01;05", a payment coded "05" gets one row and one coded "03" gets
                    // none.
                    arrSkfsTkjeControl = skfsControlTkjeList.Split(';');
                    foreach (string controlledCode in arrSkfsTkjeControl)
                    {
                        if (skfsCode.Equals(controlledCode))
                        {
                            //根据交易的订单号、原订单号、总次数为该笔交易明细记录一行
                            sqlBuilder.Length = 0;
                            sqlBuilder.Append("insert into ORDER_PAY_THJL(ORDERNO,ORDERNO_OLD,SKFS,TKJE)");
                            sqlBuilder.Append(" values (:ORDERNO,:ORDERNO_OLD,:SKFS,:TKJE)");
                            param = new
                            {
                                ORDERNO = orderNo,
                                ORDERNO_OLD = orderno_old,
                                SKFS = payList[i].PayCode,
                                TKJE = CommonUtils.MoneyToString(Math.Abs(payList[i].PayAmount))
                            };
                            ret = DbHelper.InsertOrUpdateSql(dataProvider, sqlBuilder.ToString(), param);
                            if (ret != 1)
                            {
                                // Stops at the first insert that does not affect exactly one row;
                                // rows already written for earlier payment items are not undone
                                // here.
                                msgInfo = ErrorMsg.E2001("收款方式退款明细保存！", "保存失败！"); return false;
                            }
                            // Leaving the inner loop keeps it to one row per payment item, even if
                            // its code appears twice in the control list.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any database or parsing exception becomes an E1002 message for this order
                // number, with false returned.
                msgInfo = ErrorMsg.E1002("收款方式退款明细保存", orderNo, ex); return false;
            }

            return true;
        }

        #endregion

        #region GetMZKSXFSPTS - 查询手续费相关商品配置

        /// <summary>
        /// 查询手续费相关商品配置
        /// </summary>
        public static bool GetMZKSXFSPTS(string fdbh, string sktno, string orderNo, out R_CheckPoundage resData, out MsgInfo msgInfo)
        {
            msgInfo = null;
            resData = null;

            StringBuilder sqlBuilder = new StringBuilder();

            try
            {
                sqlBuilder.Length = 0;
                object param = new object();
                // Links the store's fee configuration to this order's items through the goods
                // table, restricted to goods of the same store.
                sqlBuilder.Append("SELECT DISTINCT A.SPCODE FROM MZKSXFSPTS A,ORDER_ITEM B,SPXX X ");
                sqlBuilder.Append(" WHERE X.SP_ID=B.SP_ID AND X.FDBH=A.FDBH");
                // The configured category works as a prefix: a configured SPFL of "01" matches
                // goods categories "0101" and "0102".
                sqlBuilder.Append(" AND substr(X.SPFL,1,LENGTH(A.SPFL))=A.SPFL");//财务标准取当前商品分类
                sqlBuilder.Append(" AND A.FDBH=:FDBH AND B.ORDERNO=:ORDERNO");
                param = new
                {
                    FDBH = fdbh,
                    ORDERNO=orderNo
                };

                DataTable dt = DbHelper.SelectAll(sqlBuilder.ToString(), param);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Only the first row's SPCODE is used; if several distinct codes match, the
                    // query sets no order, so which one wins is not fixed.
                    resData = new R_CheckPoundage()
                    {
                        goodsCode = DbUtils.GetString(dt.Rows[0]["SPCODE"])
                    };

                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("读取手续费配置", "", ex);
                return false;
            }

            // Reaching here with resData still null means no configured fee goods matched the
            // order, which is not an error.
            return true;
        }

        #endregion

    }
}
