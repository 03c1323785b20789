/*
 * Reads and writes order payment rows through parameterized SQL run by DbHelper. Each reader
 * builds a select statement, adding a clause only for filters that are not empty, and maps every
 * row to an OrderPayitem. It then appends that item to a list the caller passes in, so several
 * readers can fill one list in turn. GetOrderPayment does this with CRM rows first and detail rows
 * second. Errors inside the query steps are caught and reported through msgInfo with a false
 * return. SavePayment_o2o checks for a matching active row before inserting a new one under the
 * order's next INX.
 */
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace BaseService.Common
{
    /// <summary>
    /// Has no fields; every member is static, so calls share nothing except the database.
    /// </summary>
    public class OrderPaymentProc
    {
        #region ORDER_PAYMENT_DETAIL

        /// <summary>
        /// 获取付款信息
        /// </summary>
        /// <param name="orderno"></param>
        /// <param name="code"></param>
        /// <param name="status"></param>
        /// <param name="response"></param>
        /// <param name="msgInfo"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        public static bool GetOrderPayment(string orderno,string code,string status,out List<OrderPayitem> response, out MsgInfo msgInfo, int flag, string guid = "")
        {
            // Both out values are cleared first so every early return leaves them in a known
            // state.
            msgInfo = null;
            response = null;
            bool okSql = false;
            // Only the case where both are null is rejected; a single null, or empty strings, pass
            // through to the readers below.
            if (orderno == null&&code==null)
            {
                msgInfo = ErrorMsg.E2001("同步付款失败", "数据缺失", TipsMsg.GetTipInfo("20040"));//同步付款失败|数据缺失|请检查数据传入
                return false;
            }
            try
            {
                // A fresh list is created here and both readers append to it, so CRM rows always
                // come before detail rows in the result.
                response = new List<OrderPayitem>();
                //CRM收款
                okSql = GetOrderPayment_crm(orderno, code, status, ref response, out msgInfo, flag);
                // The CRM reader returns true even when it finds no rows, so an empty CRM result
                // does not stop the detail read; its msgInfo is then replaced by the next call's
                // out value.
                if (!okSql)
                {
                    return false;
                }
                //客单付款
                okSql = GetOrderPayment_o2o(orderno, "","", code, status, ref response, out msgInfo, flag);
                // Empty sktno and jlbh switch those filters off, and orderStatus takes its default
                // of 1, so only detail rows with ORDERSTATUS 1 are read.
                if (!okSql)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any rows gathered before the exception are dropped so the caller never sees a
                // partial list.
                response = null;
                msgInfo = ErrorMsg.E1002("查找付款明细失败", "", ex, TipsMsg.GetTipInfo("20041"));
                return false;
            }
            // True can come back with msgInfo set, when the detail reader found no rows; callers
            // must check the list rather than msgInfo alone.
            return true;
        }

        /// <summary>
        /// 获取CRM付款信息
        /// </summary>
        /// <param name="orderno"></param>
        /// <param name="code"></param>
        /// <param name="status"></param>
        /// <param name="response"></param>
        /// <param name="msgInfo"></param>
        /// <param name="flag">1:收款</param>
        /// <returns></returns>
        public static bool GetOrderPayment_crm(string orderno, string code, string status, ref List<OrderPayitem> response, out MsgInfo msgInfo, int flag, bool byhq = false)
        {
            //set defaut value
            msgInfo = null;

            // The builder is local; the query is assembled piece by piece below.
            StringBuilder sbSql = new StringBuilder();

            try
            {
                // Placeholder only; the real parameter object is assigned once the SQL text is
                // complete.
                dynamic parms = new { };
                sbSql.Length = 0;
                sbSql.Append("select A.GUID,A.SKJE,A.LX,A.HYID,JYSJ,A.BMQCODE,A.YE,A.SKFS");
                // With byhq the query also joins SKFS on YHQID and returns B.CODE, which is used
                // as pay_code in place of A.SKFS.
                if (byhq)
                {
                    sbSql.Append(",B.CODE");
                }
                sbSql.Append(",A.PARAM2");
                // A flag of 1 reads SKTORDER_PAYMENT_CRM; any other value reads ORDER_PAYMENT_CRM.
                if (flag == 1)
                {
                    sbSql.Append(" from SKTORDER_PAYMENT_CRM A ");
                }
                else
                {
                    sbSql.Append(" from ORDER_PAYMENT_CRM A ");
                }
                if (byhq)
                {
                    sbSql.Append(" , SKFS B ");
                }
                // ORDERNO and STATUS are always bound, so both must match exactly for a row to be
                // returned.
                sbSql.Append(" where A.ORDERNO =:ORDERNO AND A.STATUS=:STATUS ");
                if (byhq)
                {
                    sbSql.Append(" AND A.YHQID=B.YHQID");
                }
                // The SKFS condition is added only for a non-empty code; the parameter object
                // still carries SKFS either way.
                if (!string.IsNullOrEmpty(code))                {
                    sbSql.Append(" AND A.SKFS=:SKFS ");
                }

                parms = new { ORDERNO = orderno, SKFS = code, STATUS = status};

                //获取支付方式付款数据
                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), parms);
                // When no rows are found the list is left unchanged, msgInfo gets a not-found
                // message, and the method still returns true.
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {

                        OrderPayitem item = new OrderPayitem();
                        item.pay_guid = DbUtils.GetString(dt.Rows[i]["GUID"]);
                        item.pay_amount = DbUtils.GetString(dt.Rows[i]["SKJE"]);
                        item.pay_cardNo = DbUtils.GetString(dt.Rows[i]["HYID"]);
                        item.pay_type = DbUtils.GetString(dt.Rows[i]["LX"]);

                        item.param1 = DbUtils.GetString(dt.Rows[i]["BMQCODE"]);
                        item.pay_balance = DbUtils.GetString(dt.Rows[i]["YE"]);
                        if (byhq)
                        {
                            // The joined coupon code replaces the payment code, so byhq changes
                            // what pay_code means for the caller.
                            item.pay_code = DbUtils.GetString(dt.Rows[i]["CODE"]);
                        }else
                        {
                            item.pay_code = DbUtils.GetString(dt.Rows[i]["SKFS"]);

                        }
                        // Times are rendered as 14 digits in 24-hour form, so 2:05:09 pm ends in
                        // 140509.
                        item.pay_time = DbUtils.GetDateTime(dt.Rows[i]["JYSJ"]).ToString("yyyyMMddHHmmss");
                        // CRM rows start with bfind set to false.
                        item.bfind = false;
                        item.param2= DbUtils.GetString(dt.Rows[i]["PARAM2"]);


                        // The list is not created here; a null list throws on Add, which the catch
                        // below turns into a false return.
                        response.Add(item);
                    }
                }
                else
                {
                    // The order number is put into the message text so the empty lookup can be
                    // traced.
                    msgInfo = ErrorMsg.E2002("GetOrderPayment_CRM", "没有找到收款方式(" + orderno + " )", TipsMsg.GetTipInfo("20041"));
                }
            }
            catch (Exception ex)
            {
                // A failed query or a bad column read lands here; rows already added to the
                // caller's list stay there.
                msgInfo = ErrorMsg.E1002("GetOrderPayment_CRM", "", ex, TipsMsg.GetTipInfo("20041"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取客单付款信息
        /// </summary>
        /// <param name="orderno"></param>
        /// <param name="code"></param>
        /// <param name="status"></param>
        /// <param name="response"></param>
        /// <param name="msgInfo"></param>
        /// <param name="flag">1:收款</param>
        /// <returns></returns>
        public static bool GetOrderPayment_o2o(string orderno,string sktno,string jlbh, string code, string status, ref List<OrderPayitem> response, out MsgInfo msgInfo, int flag,int orderStatus=1)
        {
            //set defaut value
            msgInfo = null;

            // The builder is filled below; ORDERSTATUS and STATUS are always part of the filter.
            StringBuilder sbSql = new StringBuilder();

            try
            {
                dynamic parms = new { };
                sbSql.Length = 0;
                // ISREPEAT is selected here and read with GetInt below.
                sbSql.Append("select GUID,SKJE,YHJE,YHJE_SHOP,SKFS,LX,KH,CKH,LSH,PZH,SHDDH,WBDDH,JYSJ,PARAM1,PARAM2,ISREPEAT");
                // The same version check guards the reads of YJYRQ, YZDH and YXQ below; the two
                // checks must agree, or the row reads ask for columns the query did not select.
                if (CommonUtils.CheckVersionBig("1.08"))
                {
                    sbSql.Append(",YJYRQ,YZDH,YXQ");
                }
                // A flag of 1 reads SKTORDER_PAYMENT_DETAIL; any other value reads
                // ORDER_PAYMENT_DETAIL.
                if (flag==1)
                {
                    sbSql.Append(" from SKTORDER_PAYMENT_DETAIL");
                }
                else
                {
                    sbSql.Append(" from ORDER_PAYMENT_DETAIL");
                }
                // The default orderStatus of 1 applies unless the caller passes another value.
                sbSql.Append(" where ORDERSTATUS = :ORDERSTATUS");
                // Each optional filter is added only when its value is non-empty; with all four
                // empty the query returns every row with the given ORDERSTATUS and STATUS.
                if (!string.IsNullOrEmpty(sktno))
                {
                    sbSql.Append(" AND SKTNO =:SKTNO ");
                }
                if (!string.IsNullOrEmpty(jlbh))
                {
                    sbSql.Append(" AND JLBH = :JLBH ");
                }
                if (!string.IsNullOrEmpty(orderno))
                {
                    sbSql.Append(" AND ORDERNO =:ORDERNO");
                }
                if (!string.IsNullOrEmpty(code))
                {
                    sbSql.Append(" AND SKFS=:SKFS");
                }
                sbSql.Append(" AND STATUS=:STATUS ");
                // Rows come back oldest first, so they are appended to the list in transaction
                // order.
                sbSql.Append(" ORDER BY JYSJ");

                // Every possible parameter is bound even when its clause was not added above.
                parms = new { ORDERNO = orderno, SKTNO = sktno, JLBH = jlbh, SKFS = code, STATUS = status,ORDERSTATUS=orderStatus };

                //获取支付方式付款数据
                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), parms);
                // As in the CRM reader, an empty result sets msgInfo but still returns true.
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {

                        OrderPayitem item = new OrderPayitem();
                        item.pay_guid = DbUtils.GetString(dt.Rows[i]["GUID"]);
                        item.pay_amount = DbUtils.GetString(dt.Rows[i]["SKJE"]);
                        item.pay_yhje = DbUtils.GetString(dt.Rows[i]["YHJE"]);
                        item.pay_yhje_shop = DbUtils.GetString(dt.Rows[i]["YHJE_SHOP"]);
                        item.pay_code = DbUtils.GetString(dt.Rows[i]["SKFS"]);
                        item.pay_type = DbUtils.GetString(dt.Rows[i]["LX"]);
                        item.pay_cardNo = DbUtils.GetString(dt.Rows[i]["KH"]);
                        item.pay_ckh = DbUtils.GetString(dt.Rows[i]["CKH"]);
                        item.pay_lsh = DbUtils.GetString(dt.Rows[i]["LSH"]);
                        item.pay_pzh = DbUtils.GetString(dt.Rows[i]["PZH"]);
                        item.transactionId = DbUtils.GetString(dt.Rows[i]["SHDDH"]);
                        item.outTradeNo = DbUtils.GetString(dt.Rows[i]["WBDDH"]);
                        item.pay_time = DbUtils.GetDateTime(dt.Rows[i]["JYSJ"]).ToString("yyyyMMddHHmmss");
                        item.param1 = DbUtils.GetString(dt.Rows[i]["PARAM1"]);
                        item.param2 = DbUtils.GetString(dt.Rows[i]["PARAM2"]);
                        // ISREPEAT is read as an integer, unlike the string fields around it.
                        item.isRepeat= DbUtils.GetInt(dt.Rows[i]["ISREPEAT"]);
                        if (CommonUtils.CheckVersionBig("1.08"))
                        {
                            item.jyrqOld=DbUtils.GetString(dt.Rows[i]["YJYRQ"]);
                            item.zdhOld=DbUtils.GetString(dt.Rows[i]["YZDH"]);
                            item.yxq=DbUtils.GetString(dt.Rows[i]["YXQ"]);
                        }

                        response.Add(item);
                    }
                }
                else
                {
                    // The message names this reader and the order so an empty detail lookup can be
                    // told apart from an empty CRM lookup.
                    msgInfo = ErrorMsg.E2002("GetOrderPayment_o2o", "没有找到收款方式(" + orderno + " )", TipsMsg.GetTipInfo("20041"));
                }
            }
            catch (Exception ex)
            {
                // Rows appended before the failure remain in the caller's list.
                msgInfo = ErrorMsg.E1002("GetOrderPayment_o2o", "", ex, TipsMsg.GetTipInfo("20041"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取优惠交易信息
        /// </summary>
        /// <param name="orderno"></param>
        /// <param name="response"></param>
        /// <param name="msgInfo"></param>
        /// <param name="flag">1:收款</param>
        /// <returns></returns>
        public static bool GetOrderPayment_DJD(string orderno, ref List<OrderPayitem> response, out MsgInfo msgInfo, int flag)
        {
            //set defaut value
            msgInfo = null;

            // Two queries run in turn on this builder: detail rows first, then CRM rows.
            StringBuilder sbSql = new StringBuilder();

            try
            {
                dynamic parms = new { };
                sbSql.Length = 0;
                // Columns are qualified with A because the DJD table is joined in.
                sbSql.Append("select A.GUID,A.SKJE,A.YHJE,A.YHJE_SHOP,A.SKFS,A.LX,A.KH,A.CKH,A.LSH,A.PZH,A.SHDDH,A.WBDDH,A.JYSJ,A.PARAM1,A.PARAM2");
                if (CommonUtils.CheckVersionBig("1.08"))
                {
                    sbSql.Append(",A.YJYRQ,A.YZDH,A.YXQ");
                }
                // A flag of 1 pairs the SKT-prefixed detail and DJD tables; any other value pairs
                // the plain ones.
                if (flag == 1)
                {
                    sbSql.Append(" from SKTORDER_PAYMENT_DETAIL A,SKTORDER_PAY_DJD B");
                }
                else
                {
                    sbSql.Append(" from ORDER_PAYMENT_DETAIL A,ORDER_PAY_DJD B");
                }
                // Detail rows are matched when their ORDERNO equals a DJD row's DJDH and the
                // payment codes agree, for DJD rows belonging to the given order; the result
                // covers payments recorded under the linked DJDH numbers.
                sbSql.Append(" where  A.ORDERNO=B.DJDH AND A.SKFS=B.SKFS AND B.ORDERNO=:ORDERNO");
                // Only rows with STATUS 1 and ORDERSTATUS 1 are taken; these are fixed, not caller
                // parameters.
                sbSql.Append(" AND A.STATUS=1 AND A.ORDERSTATUS = 1 ");
                sbSql.Append(" ORDER BY A.JYSJ");

                parms = new { ORDERNO = orderno};

                //获取支付方式付款数据
                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), parms);
                // An empty result here is silent: no msgInfo is set and the CRM query still runs.
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        OrderPayitem item = new OrderPayitem();
                        item.pay_guid = DbUtils.GetString(dt.Rows[i]["GUID"]);
                        item.pay_amount = DbUtils.GetString(dt.Rows[i]["SKJE"]);
                        item.pay_yhje = DbUtils.GetString(dt.Rows[i]["YHJE"]);
                        item.pay_yhje_shop = DbUtils.GetString(dt.Rows[i]["YHJE_SHOP"]);
                        item.pay_code = DbUtils.GetString(dt.Rows[i]["SKFS"]);
                        item.pay_type = DbUtils.GetString(dt.Rows[i]["LX"]);
                        item.pay_cardNo = DbUtils.GetString(dt.Rows[i]["KH"]);
                        item.pay_ckh = DbUtils.GetString(dt.Rows[i]["CKH"]);
                        item.pay_lsh = DbUtils.GetString(dt.Rows[i]["LSH"]);
                        item.pay_pzh = DbUtils.GetString(dt.Rows[i]["PZH"]);
                        item.transactionId = DbUtils.GetString(dt.Rows[i]["SHDDH"]);
                        item.outTradeNo = DbUtils.GetString(dt.Rows[i]["WBDDH"]);
                        item.pay_time = DbUtils.GetDateTime(dt.Rows[i]["JYSJ"]).ToString("yyyyMMddHHmmss");
                        item.param1 = DbUtils.GetString(dt.Rows[i]["PARAM1"]);
                        item.param2 = DbUtils.GetString(dt.Rows[i]["PARAM2"]);
                        if (CommonUtils.CheckVersionBig("1.08"))
                        {
                            item.jyrqOld = DbUtils.GetString(dt.Rows[i]["YJYRQ"]);
                            item.zdhOld = DbUtils.GetString(dt.Rows[i]["YZDH"]);
                            item.yxq = DbUtils.GetString(dt.Rows[i]["YXQ"]);
                        }
                        response.Add(item);
                    }
                }

                //CRM收款
                sbSql.Length = 0;
                // The builder was reset just above, so this second query starts from empty text.
                sbSql.Append("select A.GUID,A.SKJE,A.LX,A.HYID,JYSJ,A.BMQCODE,A.YE,A.SKFS");
                sbSql.Append(",A.PARAM2");
                if (flag == 1)
                {
                    sbSql.Append(" from SKTORDER_PAYMENT_CRM A ,SKTORDER_PAY_DJD B");
                }
                else
                {
                    sbSql.Append(" from ORDER_PAYMENT_CRM A ,ORDER_PAY_DJD B");
                }
                // The CRM side filters on STATUS 1 only; the CRM tables are not filtered on
                // ORDERSTATUS.
                sbSql.Append(" where A.ORDERNO =B.DJDH AND A.STATUS=1 AND A.SKFS=B.SKFS AND B.ORDERNO=:ORDERNO");

                parms = new { ORDERNO = orderno};

                //获取支付方式付款数据
                dt = DbHelper.SelectAll(sbSql.ToString(), parms);
                // CRM rows are appended after the detail rows, and an empty result again sets no
                // message.
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        OrderPayitem item = new OrderPayitem();
                        item.pay_guid = DbUtils.GetString(dt.Rows[i]["GUID"]);
                        item.pay_amount = DbUtils.GetString(dt.Rows[i]["SKJE"]);
                        item.pay_cardNo = DbUtils.GetString(dt.Rows[i]["HYID"]);
                        item.pay_type = DbUtils.GetString(dt.Rows[i]["LX"]);

                        item.param1 = DbUtils.GetString(dt.Rows[i]["BMQCODE"]);
                        item.pay_balance = DbUtils.GetString(dt.Rows[i]["YE"]);
                        item.pay_code = DbUtils.GetString(dt.Rows[i]["SKFS"]);
                        item.pay_time = DbUtils.GetDateTime(dt.Rows[i]["JYSJ"]).ToString("yyyyMMddHHmmss");
                        item.bfind = false;
                        item.param2 = DbUtils.GetString(dt.Rows[i]["PARAM2"]);


                        response.Add(item);
                    }
                }
           }
            catch (Exception ex)
            {
                // Rows from the first query may already be in the list when the second one fails.
                msgInfo = ErrorMsg.E1002("GetOrderPayment_DJD", "", ex, TipsMsg.GetTipInfo("20041"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取POS付款明细信息
        /// </summary>
        /// <param name="parm"></param>
        /// <param name="response"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool GetOrderPayment_o2o(OrderPayitem parm, ref List<OrderPayitem> response, out MsgInfo msgInfo)
        {
            //set defaut value
            msgInfo = null;

            // This overload takes its filters from an OrderPayitem and always starts with the
            // plain detail table.
            StringBuilder sbSql = new StringBuilder();

            try
            {
                dynamic parms = new { };

                // The time is always bound, but it only constrains the query when pay_time is
                // given.
                DateTime datetime = DateTime.Now;
                if (!string.IsNullOrEmpty(parm.pay_time))
                {
                    // Convert.ToDateTime parses with the current culture; text it cannot parse
                    // throws and is caught below as a false return.
                    datetime = Convert.ToDateTime(parm.pay_time);
                }
                sbSql.Length = 0;
                sbSql.Append("select SKTNO,JLBH,ORDERNO,GUID,SKJE,SKFS,LX,KH,CKH,LSH,PZH,SHDDH,WBDDH,JYSJ,PARAM1,PARAM2,JYTYPE,YHJE,YHJE_SHOP,ORDERSTATUS");
                if (CommonUtils.CheckVersionBig("1.08"))
                {
                    sbSql.Append(",YJYRQ,YZDH,YXQ");
                }
                // No flag here: the plain table is tried first and the SKT table only as a
                // fallback.
                sbSql.Append(" from ORDER_PAYMENT_DETAIL");
                // An empty orderStatus widens the match to ORDERSTATUS 0 or 1; a given value must
                // match exactly.
                if (string.IsNullOrEmpty(parm.orderStatus))
                {
                    sbSql.Append(" where ORDERSTATUS IN (0,1) ");
                }
                else
                {
                    sbSql.Append(" where ORDERSTATUS = :ORDERSTATUS ");
                }
                if (!string.IsNullOrEmpty(parm.status))
                {
                    sbSql.Append(" AND STATUS = :STATUS");
                }
                if (!string.IsNullOrEmpty(parm.sktno))
                {
                    sbSql.Append(" AND SKTNO =:SKTNO ");
                }
                if (!string.IsNullOrEmpty(parm.jlbh))
                {
                    sbSql.Append(" AND JLBH = :JLBH ");
                }
                if (!string.IsNullOrEmpty(parm.orderNo))
                {
                    sbSql.Append(" AND ORDERNO =:ORDERNO");
                }
                if (!string.IsNullOrEmpty(parm.pay_code))
                {
                    sbSql.Append(" AND SKFS=:SKFS");
                }
                if (!string.IsNullOrEmpty(parm.pay_type))
                {
                    sbSql.Append(" AND LX=:LX");
                }
                if (!string.IsNullOrEmpty(parm.pay_ckh))
                {
                    sbSql.Append(" AND CKH=:CKH");
                }
                if (!string.IsNullOrEmpty(parm.pay_lsh))
                {
                    sbSql.Append(" AND LSH=:LSH");
                }
                if (!string.IsNullOrEmpty(parm.pay_pzh))
                {
                    sbSql.Append(" AND PZH=:PZH");
                }

                if (!string.IsNullOrEmpty(parm.transactionId))
                {
                    sbSql.Append(" AND SHDDH=:SHDDH");
                }
                if (!string.IsNullOrEmpty(parm.outTradeNo))
                {
                    sbSql.Append(" AND WBDDH=:WBDDH");
                }
                if (!string.IsNullOrEmpty(parm.jytype))
                {
                    sbSql.Append(" AND JYTYPE=:JYTYPE");
                }
                if (!string.IsNullOrEmpty(parm.pay_time))
                {
                    // Both bounds are strict: a pay_time of 10:00 matches rows after 10:00 and
                    // before 10:00 the next day.
                    sbSql.Append(" AND JYSJ>:JYSJ AND JYSJ<:JYSJ1");
                }
                // Newest rows come first in the list.
                sbSql.Append(" ORDER BY JYSJ DESC");

                parms = new
                {
                    ORDERNO = parm.orderNo,
                    SKTNO = parm.sktno,
                    JLBH = parm.jlbh,
                    SKFS = parm.pay_code,
                    LX = parm.pay_type,
                    ORDERSTATUS=parm.orderStatus,
                    CKH=parm.pay_ckh,
                    LSH=parm.pay_lsh,
                    PZH=parm.pay_pzh,
                    SHDDH = parm.transactionId,
                    WBDDH = parm.outTradeNo,
                    JYTYPE = parm.jytype,
                    STATUS = parm.status,
                    JYSJ = datetime,
                    JYSJ1 = datetime.AddDays(1)
                };

                //获取支付方式付款数据
                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), parms);
                // When the plain table has no match, the same SQL and parameters are rerun against
                // SKTORDER_PAYMENT_DETAIL by renaming the table in the text; the name occurs once
                // at this point.
                if (dt==null|| dt.Rows.Count<=0)
                {
                    string sql1 = sbSql.ToString();
                    sql1= sql1.Replace("ORDER_PAYMENT_DETAIL", "SKTORDER_PAYMENT_DETAIL");
                    dt = DbHelper.SelectAll(sql1, parms);
                }
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {

                        OrderPayitem item = new OrderPayitem();
                        item.sktno= DbUtils.GetString(dt.Rows[i]["SKTNO"]);
                        item.jlbh = DbUtils.GetString(dt.Rows[i]["JLBH"]);
                        item.orderNo = DbUtils.GetString(dt.Rows[i]["ORDERNO"]);
                        item.pay_guid = DbUtils.GetString(dt.Rows[i]["GUID"]);
                        item.pay_amount = DbUtils.GetString(dt.Rows[i]["SKJE"]);
                        item.pay_code = DbUtils.GetString(dt.Rows[i]["SKFS"]);
                        item.pay_type = DbUtils.GetString(dt.Rows[i]["LX"]);
                        item.pay_cardNo = DbUtils.GetString(dt.Rows[i]["KH"]);
                        item.pay_ckh = DbUtils.GetString(dt.Rows[i]["CKH"]);
                        item.pay_lsh = DbUtils.GetString(dt.Rows[i]["LSH"]);
                        item.pay_pzh = DbUtils.GetString(dt.Rows[i]["PZH"]);
                        item.transactionId = DbUtils.GetString(dt.Rows[i]["SHDDH"]);
                        item.outTradeNo = DbUtils.GetString(dt.Rows[i]["WBDDH"]);
                        item.pay_time = DbUtils.GetDateTime(dt.Rows[i]["JYSJ"]).ToString("yyyyMMddHHmmss");
                        item.param1 = DbUtils.GetString(dt.Rows[i]["PARAM1"]);
                        item.param2 = DbUtils.GetString(dt.Rows[i]["PARAM2"]);
                        // JYTYPE is read as an integer and turned back into text, so the check
                        // below compares against "0".
                        item.jytype = DbUtils.GetInt(dt.Rows[i]["JYTYPE"]).ToString();
                        item.pay_yhje = DbUtils.GetString(dt.Rows[i]["YHJE"]);
                        item.orderStatus=DbUtils.GetString(dt.Rows[i]["ORDERSTATUS"]);
                        item.pay_yhje_shop = DbUtils.GetString(dt.Rows[i]["YHJE_SHOP"]);
                        if (CommonUtils.CheckVersionBig("1.08"))
                        {
                            item.jyrqOld=DbUtils.GetString(dt.Rows[i]["YJYRQ"]);
                            item.zdhOld=DbUtils.GetString(dt.Rows[i]["YZDH"]);
                            item.yxq=DbUtils.GetString(dt.Rows[i]["YXQ"]);
                        }
                        //撤销交易，原交易是否已撤销
                        if (!string.IsNullOrEmpty(item.jytype)&& item.jytype.Equals("0"))
                        {
                            // The builder and parms can be reused here because the main query,
                            // including any fallback, has already run.
                            sbSql.Length = 0;
                            // Only the plain detail table is searched, even when the row itself
                            // came from the SKT table.
                            sbSql.Append(" SELECT COUNT(*) AS COUNT FROM ORDER_PAYMENT_DETAIL WHERE STATUS = 1 AND  JYTYPE IN (1,2)");
                            sbSql.Append(" AND (WBDDH = :WBDDH ");
                            sbSql.Append(" OR SHDDH = :SHDDH) ");

                            parms = new { WBDDH = item.outTradeNo, SHDDH = item.transactionId };
                            DataTable dt1 = DbHelper.SelectAll(sbSql.ToString(), parms);
                            // If this count query returns no table or no row, returnFlag is left
                            // unset for the item.
                            if (dt1 != null && dt1.Rows.Count > 0)
                            {
                                int num = 0;
                                num = DbUtils.GetInt(dt1.Rows[0]["COUNT"]);
                                // Any count above zero counts as reversed, for example one refund
                                // row gives 1.
                                if (num > 0)
                                {
                                    item.returnFlag = "1";   //已撤销
                                }
                                else
                                {
                                    item.returnFlag = "0";   //未撤销
                                }
                            }
                        }
                        else
                        {
                            // Rows that are not payments get -1, meaning the reversal check does
                            // not apply.
                            item.returnFlag = "-1";
                        }

                        // Each row is appended to the list even when its reversal state could not
                        // be read.
                        response.Add(item);
                    }
                }

            }
            catch (Exception ex)
            {
                // Rows appended before the failure stay in the caller's list.
                msgInfo = ErrorMsg.E1002("GetOrderPayment_o2o", "", ex, TipsMsg.GetTipInfo("20041"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// 保存付款明细
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool SavePayment_o2o(P_PosO2OPay request, R_PosO2OPay response, out MsgInfo msgInfo)
        {
            // An empty PayType is replaced with 12 on the request object itself, so the caller
            // sees the change.
            if (string.IsNullOrEmpty(request.PayType))
            {
                request.PayType = 12.ToString();
            }
            // Holds the row count from the insert; only a value of 1 is treated as success.
            int updateStatus = -1;

            //set defaut value
            msgInfo = null;

            StringBuilder sbSql = new StringBuilder();
            // Zero is also the result for any AppType not listed in the switch, so unknown types
            // are stored as payments; the match ignores case through ToUpper.
            int jytype = 0;
            //交易类别（0-付款，1-撤销，2-退款）
            switch (request.AppType.ToUpper())
            {
                case "SALE":
                    jytype = 0;
                    break;
                case "SALEQUERY":
                    jytype = 0;
                    break;
                case "REFUND":
                    jytype = 2;
                    break;
                case "REFUNDQUERY":
                    jytype = 2;
                    break;
                case "CANCEL":
                    jytype = 1;
                    break;
            }

            try
            {
                //交易判重
                int sl = 0;
                // INX stays 1 if the max query below returns no row.
                int id = 1;

                dynamic parms = new { };
                sbSql.Length = 0;
                // The duplicate check looks for an active row on the same order that matches each
                // non-empty id among transactionId, lsh, ckh and pzh; if all four are empty, any
                // active row on the order counts as a duplicate.
                sbSql.Append("select Count(*) SL from ORDER_PAYMENT_DETAIL ");
                sbSql.Append(" where ORDERNO =:ORDERNO AND STATUS=:STATUS");
                if (!string.IsNullOrEmpty(response.transactionId))
                {
                    sbSql.Append(" AND SHDDH=:SHDDH");
                }
                if (!string.IsNullOrEmpty(response.lsh))
                {
                    sbSql.Append(" AND LSH=:LSH");
                }
                if (!string.IsNullOrEmpty(response.ckh))
                {
                    sbSql.Append(" AND CKH=:CKH");
                }
                if (!string.IsNullOrEmpty(response.pzh))
                {
                    sbSql.Append(" AND PZH=:PZH");
                }

                // STATUS is fixed at 1, the same value the insert writes, so only active rows
                // count.
                parms = new { ORDERNO = request.Orderno, STATUS = 1,SHDDH=response.transactionId,LSH=response.lsh,CKH=response.ckh,PZH=response.pzh};

                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), parms);
                if (dt != null && dt.Rows.Count > 0)
                {
                    sl = DbUtils.GetInt(dt.Rows[0]["SL"]);
                }

                // A match returns true with msgInfo null and writes nothing, so repeated calls for
                // the same transaction are harmless.
                if (sl > 0)
                {
                    //存在，不新增，算成功
                    return true;
                }

                //获取成交时间

                DateTime jysj = DateTime.Now;
                if (!string.IsNullOrEmpty(response.orderTime))
                {
                    // DateTime.Parse uses the current culture; bad text throws and is caught below
                    // as a false return.
                    jysj = DateTime.Parse(response.orderTime);
                }


                sbSql.Length = 0;
                // The next INX is the highest INX on the order plus one, counting rows of any
                // status: INX 1 and 2 give 3, and no rows give 0 + 1 = 1.
                sbSql.Append("SELECT (" + DbUtils.GetNvl("NVL(MAX(INX),0)+1") + ") INX FROM ORDER_PAYMENT_DETAIL ");
                sbSql.Append(" WHERE ORDERNO=:ORDERNO");
                parms = new { ORDERNO = request.Orderno };
                dt = DbHelper.SelectAll(sbSql.ToString(), parms);
                if (dt != null && dt.Rows.Count > 0)
                {
                    id = DbUtils.GetInt(dt.Rows[0]["INX"]);
                }

                //新增
                sbSql.Length = 0;
                // ORDERSTATUS is not in the column list, so its value comes from the table's
                // default.
                sbSql.Append("insert into ORDER_PAYMENT_DETAIL(ORDERNO,INX,SKFS,SKTNO,JLBH,JYSJ,LX,JYTYPE,SKJE,YHJE,YHJE_SHOP,SHDDH,WBDDH,SCANCODE,STATUS,GUID,PARAM1,PARAM2,CKH,PZH,LSH)");
                sbSql.Append("values (:ORDERNO,:INX,:SKFS,:SKTNO,:JLBH,:JYSJ,:LX,:JYTYPE,:SKJE,:YHJE,:YHJE_SHOP,:SHDDH,:WBDDH,:SCANCODE,:STATUS,:GUID,:PARAM1,:PARAM2,:CKH,:PZH,:LSH)");
                parms = new
                {
                    ORDERNO = request.Orderno,
                    INX = id,
                    SKFS = request.PayCode,
                    SKTNO = request.PosId,
                    JLBH = request.ReceiptNo,
                    JYSJ = jysj,
                    LX = request.PayType,
                    JYTYPE = jytype,
                    SKJE = CommonUtils.MoneyToString(response.actTotalFee+response.couponFee+response.couponFee_Shop),
                    YHJE = CommonUtils.MoneyToString(response.couponFee),
                    YHJE_SHOP = CommonUtils.MoneyToString(response.couponFee_Shop),
                    SHDDH = response.transactionId,
                    WBDDH = response.outTradeNo,
                    SCANCODE = request.BuyerCode,
                    STATUS = 1,
                    GUID = request.Guid,
                    PARAM1 = response.param1,
                    PARAM2 = response.param2,
                    CKH=response.ckh,
                    PZH=response.pzh,
                    LSH=response.lsh
                };                

                // The insert goes through the transactional helper, and its return value is
                // compared with 1 below.
                updateStatus = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), parms);

                // Any count other than 1 is reported as a save failure.
                if (updateStatus != 1)
                {
                    msgInfo = ErrorMsg.E2001("SavePayment_o2o", "SavePayment_o2o保存失败！", TipsMsg.GetTipInfo("20042"));
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Parse errors, query errors and insert errors all end here with a false return.
                msgInfo = ErrorMsg.E1002("SavePayment_o2o", "", ex, TipsMsg.GetTipInfo("20042"));
                return false;
            }
            return true;
        }



        #endregion


        #region ORDER_PAY_THJL

        /// <summary>
        /// 获取已退付款信息
        /// </summary>
        /// <param name="orderno"></param>
        /// <param name="response"></param>
        /// <param name="msgInfo"></param>
        /// <param name="flag">1:收款</param>
        /// <returns></returns>
        public static bool GetOrderPayment_YTJL(string orderno, ref List<OrderPayitem> response, out MsgInfo msgInfo, int flag)
        {
            //set defaut value
            msgInfo = null;

            StringBuilder sbSql = new StringBuilder();

            try
            {
                dynamic parms = new { };
                sbSql.Length = 0;
                // Refund amounts are summed per payment code: refunds of 30 and 20 under one code
                // give a single item of 50.
                sbSql.Append("select SUM(A.TKJE) AS TKJE,A.SKFS");
                sbSql.Append(" from ORDER_PAY_THJL A");
                // Rows are matched on ORDERNO_OLD, so the order number passed in is the order
                // being refunded; flag does not change the table.
                sbSql.Append(" where  A.ORDERNO_OLD = :ORDERNO GROUP BY A.SKFS");

                parms = new { ORDERNO = orderno };

                //获取支付方式信息
                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), parms);
                // No refunds means nothing is added and no message is set, with a true return.
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        OrderPayitem item = new OrderPayitem();
                        // Only pay_amount and pay_code are filled; every other field of these
                        // items is left at its default.
                        item.pay_amount = DbUtils.GetMoney(dt.Rows[i]["TKJE"]).ToString();
                        item.pay_code = DbUtils.GetString(dt.Rows[i]["SKFS"]);
                        response.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // Items added before the failure stay in the caller's list.
                msgInfo = ErrorMsg.E1002("GetOrderPayment_YTJL", "", ex, TipsMsg.GetTipInfo("20041"));
                return false;
            }
            return true;
        }

        #endregion
    }
}
