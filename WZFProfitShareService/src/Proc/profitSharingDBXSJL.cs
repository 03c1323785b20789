/*
 * Turns O2OWX payment and refund rows into ProfitShareInfo objects for automatic profit sharing
 * and its reversal, and records a share before it is used. GetOrderPaymentInfo picks today's
 * unshared payments and works out the split from the active WXFZDEF receiver, or it picks payments
 * whose recorded share is still at status 0. GetOrderPaymentInfo_ProfitSharingReturn picks refund
 * rows and recovers the original sale's receiver and amount through the old till and record
 * numbers. PreSaveOrderProfitShareInfo inserts the ORDER_PROFITSHARE row with STATUS 1. That table
 * links the methods, since its rows decide which payments and refunds each query returns again.
 * Each method catches any exception and reports it through the out MsgInfo.
 */
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using WZFProfitShareService.Data.CommReqAndRes;



namespace WZFProfitShareService.Proc
{
    /// <summary>
    /// 微信支付宝自动分账
    /// </summary>
    public class profitSharingDBXSJL
    {
        /// <summary>
        /// 获取需要分账交易
        /// </summary>
        public static List<ProfitShareInfo> GetOrderPaymentInfo(int queryLx, out MsgInfo msgInfo)
        {
            // msgInfo stays null on success, and orders stays null when the query finds no rows,
            // so callers must check for null as well as for an empty list.
            msgInfo = null;
            List<ProfitShareInfo> orders = null;
            StringBuilder sbSql = new StringBuilder();
            try
            {
                object Params = new object();
                sbSql.Length = 0;
                sbSql.Append(" select A.SKTNO,A.JLBH,A.OUTTRADENO,A.TRADENO,A.JYSJ,A.DDJE,A.SFJE,A.YHJE,A.YHJE_SHOP ");
                sbSql.Append(" from O2OWX  A ");
                sbSql.Append(" where A.TYPE = 0 ");
                //0查交易未分账的 1查分账未成功的
                if (queryLx == 0)
                {
                    // Both branches keep only transactions dated today, using MySQL syntax or
                    // TRUNC/SYSDATE syntax, so query type 0 never picks up a payment after its own
                    // day.
                    if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.MySql)
                        sbSql.Append(" AND TO_DAYS(NOW()) - TO_DAYS(A.JYSJ) = 0 ");
                    else
                        sbSql.Append(" AND TRUNC(A.JYSJ) = TRUNC(SYSDATE) ");
                    // Skips any payment that already has an ORDER_PROFITSHARE row, whatever its
                    // status, so once PreSaveOrderProfitShareInfo stores a row this query stops
                    // returning the payment.
                    sbSql.Append(" AND NOT EXISTS(SELECT 1 FROM ORDER_PROFITSHARE R WHERE A.OUTTRADENO = R.OUTTRADENO)");
                    // Needs at least one sale line whose product's HTH has item 42,
                    // profit_sharing, set to 'Y' in B2C_FKFSITEM; payments without such a line are
                    // not returned.
                    sbSql.Append(" AND EXISTS(SELECT 1 FROM XSJLC  C, SPXX X, B2C_FKFSITEM M");
                    sbSql.Append(" where C.SKTNO = A.SKTNO AND C.JLBH = A.JLBH AND C.SP_ID = X.SP_ID");
                    sbSql.Append(" AND M.HTH = X.HTH AND M.id = 42 and M.name = 'profit_sharing' AND M.VALUE = 'Y')");
                }
                else
                {
                    // Any queryLx other than 0 lands here: payments whose share row has status 0
                    // and FSCS of 4 or less. For these rows only the identifying fields are
                    // filled, and amount, split and receivers stay unset.
                    sbSql.Append(" AND  EXISTS(SELECT 1 FROM ORDER_PROFITSHARE R WHERE A.OUTTRADENO = R.OUTTRADENO and R.status = 0 AND R.FSCS  <= 4 )");
                }
                Params = new
                {

                };
                // Params is an empty object because neither query variant binds variables, and the
                // receiver query below reuses it.
                DataTable drResult = DbHelper.SelectAll(sbSql.ToString(), Params);
                if (drResult != null && drResult.Rows.Count > 0)
                {
                    LogHelper.Info("微信支付宝自动分账接口查到了", "");
                    orders = new List<ProfitShareInfo>();
                    for (int i = 0; i < drResult.Rows.Count; i++)
                    {
                        ProfitShareInfo order = new ProfitShareInfo();
                        order.posid = DbUtils.GetString(drResult.Rows[i]["SKTNO"]);
                        order.listno = DbUtils.GetString(drResult.Rows[i]["JLBH"]);
                        order.transaction_id = DbUtils.GetString(drResult.Rows[i]["TRADENO"]);
                        order.out_trade_no = DbUtils.GetString(drResult.Rows[i]["OUTTRADENO"]);
                        // trade_date holds JYSJ as an eight-digit yyyyMMdd string, while jysj
                        // keeps the full DateTime.
                        order.trade_date = DbUtils.GetDateTime(drResult.Rows[i]["JYSJ"]).ToString("yyyyMMdd");
                        order.jysj = DbUtils.GetDateTime(drResult.Rows[i]["JYSJ"]);
                        if (queryLx == 0)
                        {
                            // The shared base is the paid amount plus both discounts, so SFJE 90,
                            // YHJE 6 and YHJE_SHOP 4 give 100. DDJE is selected but not read.
                            order.amount = DbUtils.GetMoney(drResult.Rows[i]["SFJE"]) + DbUtils.GetMoney(drResult.Rows[i]["YHJE"])+ DbUtils.GetMoney(drResult.Rows[i]["YHJE_SHOP"]); //应收金额
                            // Both parts are left-padded to six digits, so till 12 and record 345
                            // give 000012000345. Longer values are not cut, so the result can be
                            // longer than twelve characters.
                            order.out_order_no = order.posid.ToString().PadLeft(6, '0') + order.listno.ToString().PadLeft(6, '0');
                            DataTable receiverDef = null;
                            sbSql.Length = 0;
                            // WXFZDEF is read again for every payment row, and only the first
                            // active row is used, so one receiver gets every share.
                            sbSql.Append("  SELECT F.WXH,F.NAME,F.RELATION,F.FZBL,F.SXFBL FROM WXFZDEF F ");
                            sbSql.Append("  WHERE  F.STATUS = 1");
                            receiverDef = DbHelper.SelectAll(sbSql.ToString(), Params);
                            if (receiverDef != null && receiverDef.Rows.Count > 0)
                            {
                                List<ReceiverInfo_profitShare> list = new List<ReceiverInfo_profitShare>();
                                ReceiverInfo_profitShare receiver = new ReceiverInfo_profitShare();
                                receiver.trans_in_type = DbUtils.GetString(receiverDef.Rows[0]["RELATION"]);
                                receiver.trans_in = DbUtils.GetString(receiverDef.Rows[0]["WXH"]);
                                order.FZBL= DbUtils.GetInt(receiverDef.Rows[0]["FZBL"]);
                                order.SXFBL = DbUtils.GetDouble(receiverDef.Rows[0]["SXFBL"]);
                                order.ACCOUNT = receiver.trans_in;
                                // FZBL works as a percentage and SXFBL as a fraction, and the int
                                // cast truncates. Example: amount 100, FZBL 30 and SXFBL 0.006
                                // give 100*30*0.994*0.01 = 29.82, so FZJE is 29.
                                order.FZJE = (int)(order.amount * order.FZBL *(1- order.SXFBL) * 0.01);
                                // The shop keeps the remainder, 100 - 29 = 71 in that example. SXF
                                // is worked out separately and is not subtracted from either part.
                                order.FZJE_SHOP = (order.amount- order.FZJE);
                                // Truncated in the same way as FZJE, so 100 * 0.006 = 0.6 becomes
                                // 0.
                                order.SXF= (int)(order.amount * order.SXFBL);
                                receiver.amount = order.FZJE;
                                receiver.description = "单笔分账";

                                string receiverJson = JsonHelper.ToJson(receiver);
                                LogHelper.Info("取到的数据：" + receiverJson, "");

                                list.Add(receiver);
                                // receivers is a JSON array holding the single receiver, with line
                                // breaks removed so the value stays on one line.
                                order.receivers = JsonHelper.ToJson(list).Replace("\r\n", "");
                                LogHelper.Info(" parm.receivers：" + order.receivers, "");
                            }
                        }
                        // The row is added even when no active WXFZDEF row exists, and then its
                        // split and receivers stay unset.
                        orders.Add(order);
                    }
                }
                else
                {
                    LogHelper.Info("微信支付宝自动分账接口：没查到交易", "");
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("微信支付宝自动分账接口：异常了", "", ex.ToString());
                // On an exception the rows collected so far are returned along with msgInfo, so a
                // non-null list does not by itself mean success.
                msgInfo = ErrorMsg.E1002("GetOrderPaymentInfo", "", ex, TipsMsg.GetTipInfo("20041"));
                return orders;
            }
            return orders;
        }

        /// <summary>
        /// 获取需要分账回退的交易
        /// </summary>
        public static List<ProfitShareInfo> GetOrderPaymentInfo_ProfitSharingReturn(out MsgInfo msgInfo)
        {
            msgInfo = null;
            List<ProfitShareInfo> orders = null;
            StringBuilder sbSql = new StringBuilder();
            try
            {
                object Params = new object();
                sbSql.Length = 0;
                sbSql.Append(" select A.SKTNO,A.JLBH,A.OUTTRADENO,A.TRADENO,A.JYSJ,A.DDJE,A.SFJE,A.YHJE,A.YHJE_SHOP ");
                sbSql.Append(" from O2OWX  A ");
                // TYPE 1 marks refund rows. Unlike the payment query, this one has no date limit.
                sbSql.Append(" where A.TYPE = 1 ");
                // A refund is dropped once its own ORDER_PROFITSHARE row has status 1, or status 0
                // with FSCS above 3. Refunds with no row, or with status 0 and FSCS up to 3, come
                // back on every run.
                sbSql.Append(" AND NOT EXISTS(SELECT 1 FROM ORDER_PROFITSHARE R WHERE A.OUTTRADENO = R.OUTTRADENO and (R.status = 1 or (R.status = 0 AND R.FSCS > 3 ) ))");
                Params = new
                {

                };
                DataTable drResult = DbHelper.SelectAll(sbSql.ToString(), Params);
                if (drResult != null && drResult.Rows.Count > 0)
                {
                    LogHelper.Info("微信支付宝自动分账回退接口查到了", "");
                    orders = new List<ProfitShareInfo>();
                    for (int i = 0; i < drResult.Rows.Count; i++)
                    {

                        ProfitShareInfo order = new ProfitShareInfo();
                        order.description = "分账回退";
                        order.posid = DbUtils.GetString(drResult.Rows[i]["SKTNO"]);
                        order.listno = DbUtils.GetString(drResult.Rows[i]["JLBH"]);
                        order.transaction_id = DbUtils.GetString(drResult.Rows[i]["TRADENO"]);
                        order.out_trade_no = DbUtils.GetString(drResult.Rows[i]["OUTTRADENO"]);
                        // The millisecond timestamp suffix makes out_return_no different on each
                        // run. For example, till 7 and record 88 give 000007000088 followed by 17
                        // digits.
                        order.out_return_no = order.posid.ToString().PadLeft(6, '0') + order.listno.ToString().PadLeft(6, '0') + DateTime.Now.ToString("yyyyMMddHHmmssfff");
                        #region 拿原分账信息

                        sbSql.Length = 0;
                        // XSJL links this refund record to the sale it reverses through SKTNO_OLD
                        // and JLBH_OLD. SKTXSJL is tried only when XSJL has no row.
                        sbSql.Append(" SELECT SKTNO_OLD,JLBH_OLD FROM XSJL ");
                        sbSql.Append(" where SKTNO =:SKTNO AND JLBH = :JLBH");
                        Params = new
                        {
                            SKTNO = order.posid,
                            JLBH = order.listno
                        };
                        int JLBH_OLD = 0;
                        string SKTNO_OLD = "";
                        DataTable drDetail = DbHelper.SelectAll(sbSql.ToString(), Params);
                        if (drDetail != null && drDetail.Rows.Count > 0)
                        {
                            JLBH_OLD = DbUtils.GetInt(drDetail.Rows[0]["JLBH_OLD"]);
                            SKTNO_OLD = DbUtils.GetString(drDetail.Rows[0]["SKTNO_OLD"]);
                        }
                        else
                        {
                            sbSql.Length = 0;
                            sbSql.Append(" SELECT SKTNO_OLD,JLBH_OLD FROM SKTXSJL ");
                            sbSql.Append(" where SKTNO =:SKTNO AND JLBH = :JLBH");
                            drDetail = DbHelper.SelectAll(sbSql.ToString(), Params);
                            if (drDetail != null && drDetail.Rows.Count > 0)
                            {
                                JLBH_OLD = DbUtils.GetInt(drDetail.Rows[0]["JLBH_OLD"]);
                                SKTNO_OLD = DbUtils.GetString(drDetail.Rows[0]["SKTNO_OLD"]);
                            }
                        }

                        // JLBH_OLD stays 0 when neither table has a link. In that case this
                        // refund row is skipped and the loop moves on to the next one.
                        if (JLBH_OLD > 0)
                        {
                            sbSql.Length = 0;
                            // The original sale's O2OWX_FZ row leads to its ORDER_PROFITSHARE
                            // entry, and that entry's stored RECEIVERS JSON and OUTORDERNO are
                            // reused. Only the first match is read.
                            sbSql.Append("  SELECT P.RECEIVERS,P.OUTORDERNO  FROM O2OWX_FZ F,ORDER_PROFITSHARE P ");
                            sbSql.Append("  WHERE F.OUTTRADENO = P.OUTTRADENO ");
                            sbSql.Append("  AND F.SKTNO =:SKTNO AND F.JLBH = :JLBH");
                            Params = new
                            {
                                SKTNO = SKTNO_OLD,
                                JLBH = JLBH_OLD
                            };
                            string receivers = "";
                            drDetail = DbHelper.SelectAll(sbSql.ToString(), Params);
                            // If no original share is found, the refund is still added, with
                            // out_order_no, the return fields and receivers left unset.
                            if (drDetail != null && drDetail.Rows.Count > 0)
                            {
                                receivers = DbUtils.GetString(drDetail.Rows[0]["RECEIVERS"]);
                                order.out_order_no = DbUtils.GetString(drDetail.Rows[0]["OUTORDERNO"]);
                                LogHelper.Info("取到的原分账接收方信息：" + receivers, "");
                                //反序列化成对象 
                                List<ReceiverInfo_profitShare> list = JsonHelper.FromJson<List<ReceiverInfo_profitShare>>(receivers);
                                // Each pass overwrites the return fields, so with several
                                // receivers only the last one is kept. Here receivers becomes that
                                // single object's JSON, not an array as in GetOrderPaymentInfo.
                                foreach (ReceiverInfo_profitShare receiver in list)
                                {
                                    order.return_account_type = receiver.trans_in_type;
                                    order.return_account = receiver.trans_in;
                                    order.return_amount = receiver.amount.ToString();
                                    //序列化 
                                    order.receivers = JsonHelper.ToJson(receiver);
                                }
                            }
                        }
                        else
                        {
                            continue;
                        }
                        orders.Add(order);
                        #endregion
                    }
                }
                else
                {
                    LogHelper.Info("微信支付宝自动分账回退接口：没查到交易", "");
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("微信支付宝自动分账回退接口：异常了", "", ex.ToString());
                // As in GetOrderPaymentInfo, partly built results come back together with msgInfo.
                msgInfo = ErrorMsg.E1002("GetOrderPaymentInfo_ProfitSharingReturn", "", ex, TipsMsg.GetTipInfo("20041"));
                return orders;
            }
            return orders;
        }


        /// <summary>
        /// 预存分账记录
        /// </summary>
        /// <param name="request">信息</param>
        public static bool PreSaveOrderProfitShareInfo(ProfitShareInfo request, out MsgInfo msgInfo)
        {
            // Returns true both after a successful insert and when a record is already present.
            // Returns false, with msgInfo set, after a failed insert or any exception.
            msgInfo = null;
            int result = -1;
            StringBuilder sbSql = new StringBuilder();
            try
            {
                int orderNum = 0;
                object Params = new object();
                sbSql.Length = 0;
                // Looks for an existing status-1 record of this payment. Only a positive INX
                // counts as present, so a status-1 row with INX 0 does not stop the insert below.
                sbSql.Append("select INX from ORDER_PROFITSHARE where OUTTRADENO =:OUTTRADENO AND STATUS=:STATUS");
                Params = new
                {
                    OUTTRADENO = request.out_trade_no,
                    STATUS = 1
                };
                DataTable drResult = DbHelper.SelectAll(sbSql.ToString(), Params);
                if (drResult != null && drResult.Rows.Count > 0)
                {
                    orderNum = DbUtils.GetInt(drResult.Rows[0]["INX"]);
                }
                if (orderNum > 0)
                {
                    return true;
                }
                sbSql.Length = 0;
                // orderNum is still 0 here when no status-1 row was found, so the new record gets
                // INX 0. JYSJ and FZSJ both take the database's current time, not request.jysj.
                sbSql.Append("insert into ORDER_PROFITSHARE(OUTTRADENO,OUTORDERNO,SKTNO,JLBH,INX,JYSJ,FZSJ,DDLY,DEPTID,FZBL,XSJE,FZJE_SHOP,FZJE,SXF,ACCOUNT,STATUS)");
                if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.MySql)
                    sbSql.Append(" values(:OUTTRADENO,:OUTORDERNO,:SKTNO,:JLBH,:INX,NOW(),NOW(),:DDLY,:DEPTID,:FZBL,:XSJE,:FZJE_SHOP,:FZJE,:SXF,:ACCOUNT,:STATUS)");
                else
                    sbSql.Append(" values(:OUTTRADENO,:OUTORDERNO,:SKTNO,:JLBH,:INX,sysdate,sysdate,:DDLY,:DEPTID,:FZBL,:XSJE,:FZJE_SHOP,:FZJE,:SXF,:ACCOUNT,:STATUS)");
                // int.Parse throws on a non-numeric listno, and the catch turns that into false.
                // The amounts are stored as text through CommonUtils.MoneyToString.
                Params = new
                {
                    OUTTRADENO = request.out_trade_no,
                    OUTORDERNO = request.out_order_no,
                    SKTNO = request.posid,
                    JLBH = int.Parse(request.listno),
                    INX = orderNum,
                    DDLY = request.DDLY,
                    DEPTID = request.DEPTID,
                    FZBL = request.FZBL,
                    XSJE = CommonUtils.MoneyToString(request.amount),
                    FZJE_SHOP=CommonUtils.MoneyToString(request.FZJE_SHOP),
                    FZJE =  CommonUtils.MoneyToString(request.FZJE),
                    SXF= CommonUtils.MoneyToString(request.SXF),
                    ACCOUNT = request.ACCOUNT,
                    STATUS = 1
                };
                // Any result other than exactly one affected row counts as a failure.
                result = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), Params);
                if (result != 1)
                {
                    msgInfo = ErrorMsg.E2001("PreSaveOrderProfitShareInfo", "PreSaveOrderProfitShareInfo保存失败！", TipsMsg.GetTipInfo("20042"));
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("PreSaveOrderProfitShareInfo", "", ex, TipsMsg.GetTipInfo("20042"));
                return false;
            }
            return true;
        }

    }
}
