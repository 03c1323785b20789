/*
 * Wraps the CYInterface_MBYZ PosProc calls and keeps ORDER_PAYMENT_DETAIL in step with them. Each
 * interface method goes through Call, which reports failure in msgInfo and converts the untyped
 * result to the caller's response type. For write-off, card sale and card refund, PreSave inserts
 * a placeholder row carrying the request's guid before the remote call. The matching Update finds
 * that row by guid afterwards, so an Update without a prior PreSave returns false.
 */
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using System;
using System.Data;
using System.Text;
using CYInterface_MBYZ.Proc;

namespace ThirdPartyInterface.MBYZ
{
    /// <summary>
    /// 墨博云舟 券/礼品卡对接：调用 CYInterface_MBYZ，核销/消费/退货前预保存、成功后回写订单付款明细
    /// </summary>
    public class MBYZProc
    {
        /// <summary>
        /// Shape shared by the PosProc methods passed to Call: the request goes in, the result
        /// object and error text come back through ref, and the return value is success.
        /// </summary>
        private delegate bool ProcCall(object reqObj, ref object resObj, ref string result);

        //付款明细 LX：墨博云舟
        private const int LX = (int)PayItemType.MBYZ;

        #region -- 接口调用 --

        /// <summary>
        /// 券号查询
        /// </summary>
        public static bool INFO(P_MBYZ_INFO req, out R_MBYZ_INFO res, ref MsgInfo msgInfo)
        {
            return Call(PosProc.Proc_CouponSn, req, out res, ref msgInfo);
        }

        /// <summary>
        /// 会员二维码查询
        /// </summary>
        public static bool InquiryInfo(P_MBYZ_INQUERY req, out R_MBYZ_INQUERY res, ref MsgInfo msgInfo)
        {
            return Call(PosProc.Proc_CardInquiryInfo, req, out res, ref msgInfo);
        }

        /// <summary>
        /// 柜台券核销
        /// </summary>
        public static bool ServiceCash_desk(P_MBYZ_ServiceCash_desk req, out R_MBYZ_ServiceCash_desk res, ref MsgInfo msgInfo)
        {
            return Call(PosProc.Proc_CouponWriteBack, req, out res, ref msgInfo);
        }

        /// <summary>
        /// 礼品卡信息查询
        /// </summary>
        public static bool LPKINFO(P_MBYZ_LPKINFO req, out R_MBYZ_LPKINFO res, ref MsgInfo msgInfo)
        {
            return Call(PosProc.Proc_LPKInfo, req, out res, ref msgInfo);
        }

        /// <summary>
        /// 礼品卡消费
        /// </summary>
        public static bool LPKSALE(P_MBYZ_LPKSALE req, out R_MBYZ_LPKSALE res, ref MsgInfo msgInfo)
        {
            return Call(PosProc.Proc_LPKSale, req, out res, ref msgInfo);
        }

        /// <summary>
        /// 礼品卡退货
        /// </summary>
        public static bool LPKREFUND(P_MBYZ_LPKREFUND req, out R_MBYZ_LPKREFUND res, ref MsgInfo msgInfo)
        {
            return Call(PosProc.Proc_LPKRefund, req, out res, ref msgInfo);
        }

        /// <summary>
        /// 礼品卡退货状态查询
        /// </summary>
        public static bool LPKQUERY(P_MBYZ_LPKQUERY req, out R_MBYZ_LPKQUERY res, ref MsgInfo msgInfo)
        {
            return Call(PosProc.Proc_LPKQuery, req, out res, ref msgInfo);
        }

        /// <summary>
        /// Runs one interface call and types its result; T comes from the caller's out argument,
        /// for example R_MBYZ_INFO for INFO.
        /// </summary>
        private static bool Call<T>(ProcCall proc, object req, out T res, ref MsgInfo msgInfo)
        {
            // On failure res stays default (null for class types), so callers must check the
            // return value before reading it.
            res = default(T);
            object resObj = null;
            string result = "";
            if (!proc(req, ref resObj, ref result))
            {
                // Any msgInfo passed in is overwritten; the text the interface put in result is
                // kept as the error detail.
                msgInfo = ErrorMsg.E2001("墨博云舟接口调用失败！", result, "");
                return false;
            }
            // Serializes the untyped result to JSON and reads it back as T, so the two only need
            // matching property names, not a shared type.
            res = JsonHelper.FromJson<T>(JsonHelper.ToJson(resObj));
            return true;
        }

        #endregion

        #region -- 预保存 --

        public static bool PreSave(P_MBYZ_ServiceCash_desk req, ref MsgInfo msgInfo)
        {
            // Write-off has no order number, so every coupon write-off row is filed under order 0
            // and INX keeps counting across all of them.
            return PreSave("0", req.posId, req.jlbh, 0, 0, req.couponSn, req.guid, ref msgInfo);
        }

        public static bool PreSave(P_MBYZ_LPKSALE req, ref MsgInfo msgInfo)
        {
            return PreSave(req.orderNo, req.posId, req.jlbh, 0, 0, req.cardNo, req.guid, ref msgInfo);
        }

        public static bool PreSave(P_MBYZ_LPKREFUND req, ref MsgInfo msgInfo)
        {
            // Refunds are written as JYTYPE 1, which the LPKQUERY Update matches to set STATUS 3,
            // and they start at STATUS 2 rather than 0.
            return PreSave(req.orderNo, req.posId, req.jlbh, 1, 2, req.cardNo, req.guid, ref msgInfo);
        }

        /// <summary>
        /// 调用前保存付款明细，STATUS：0表示还没提交，1表示已经成功，2表示需要回退，3表示回退完成
        /// </summary>
        private static bool PreSave(string orderNo, string posId, string jlbh, int jyType, int status, string kh, string guid, ref MsgInfo msgInfo)
        {
            StringBuilder dbCmdText = new StringBuilder();
            try
            {
                int inx = 0;
                // Next position within the order is the highest INX plus one, so rows 1 and 2 give
                // 3 and an order with no rows gives 1.
                dbCmdText.Append("SELECT " + DbUtils.GetNvl("NVL(MAX(INX),0)+1") + " MAXINX FROM ORDER_PAYMENT_DETAIL WHERE ORDERNO=:ORDERNO");
                DataTable dt = DbHelper.SelectAll(dbCmdText.ToString(), new { ORDERNO = orderNo });
                if (dt != null && dt.Rows.Count > 0)
                {
                    inx = DbUtils.GetInt(dt.Rows[0]["MAXINX"]);
                }
                // SKFS -1 and SKJE 0 are placeholders; Update fills in the amount once the
                // interface call succeeds.
                object dbParms = new
                {
                    ORDERNO = orderNo,
                    INX = inx,
                    SKFS = -1,
                    SKTNO = posId,
                    JLBH = jlbh,
                    JYSJ = DateTime.Now,
                    LX = LX,
                    JYTYPE = jyType,
                    SKJE = 0,
                    KH = kh,
                    STATUS = status,
                    GUID = guid
                };
                dbCmdText.Length = 0;
                dbCmdText.Append("insert into ORDER_PAYMENT_DETAIL(ORDERNO,INX,SKFS,SKTNO,JLBH,JYSJ,LX,JYTYPE,SKJE,KH,STATUS,GUID)");
                dbCmdText.Append("values (:ORDERNO,:INX,:SKFS,:SKTNO,:JLBH,:JYSJ,:LX,:JYTYPE,:SKJE,:KH,:STATUS,:GUID)");
                // Only exactly one inserted row counts as success; Update later relies on this row
                // for its guid match.
                if (DbHelper.InsertOrUpdateSqlWithTran(dbCmdText.ToString(), dbParms) != 1)
                {
                    msgInfo = ErrorMsg.E2001("mbyz", "mbyz.PreSave保存失败！！！", "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("mbyz.PreSave", "", ex, "");
                return false;
            }
            return true;
        }

        #endregion

        #region -- 回写订单付款明细 --

        /// <summary>
        /// 柜台券核销成功：回写券后金额
        /// </summary>
        public static bool Update(P_MBYZ_ServiceCash_desk req, string amount, ref MsgInfo msgInfo)
        {
            return Update(" STATUS=1,SKJE=:SKJE ", "GUID=:GUID", new { SKJE = amount, SKTNO = req.posId, JLBH = req.jlbh, LX = LX, GUID = req.guid }, ref msgInfo);
        }

        /// <summary>
        /// 礼品卡消费成功：回写消费金额、墨博交易号
        /// </summary>
        public static bool Update(P_MBYZ_LPKSALE req, string tradeAmount, string tradeNo, ref MsgInfo msgInfo)
        {
            return Update(" STATUS=1,SKJE=:SKJE,LSH=:LSH ", "GUID=:GUID", new { SKJE = tradeAmount, LSH = tradeNo, SKTNO = req.posId, JLBH = req.jlbh, LX = LX, GUID = req.guid }, ref msgInfo);
        }

        /// <summary>
        /// 礼品卡退货成功：回写退款金额、退款单号
        /// </summary>
        public static bool Update(P_MBYZ_LPKREFUND req, string refundAmount, string refundNo, ref MsgInfo msgInfo)
        {
            // Leaves STATUS unchanged, so the refund row keeps the 2 written by PreSave until the
            // LPKQUERY Update sets 3.
            return Update(" SKJE=:SKJE,LSH=:LSH ", "GUID=:GUID", new { SKJE = refundAmount, LSH = refundNo, SKTNO = req.posId, JLBH = req.jlbh, LX = LX, GUID = req.guid }, ref msgInfo);
        }

        /// <summary>
        /// 退货支付成功：退货明细回写状态为已退货
        /// </summary>
        public static bool Update(P_MBYZ_LPKQUERY req, ref MsgInfo msgInfo)
        {
            // No guid here: every refund row for this POS and JLBH with the MBYZ type is set to 3,
            // however many there are.
            return Update(" STATUS=3 ", "JYTYPE=1", new { SKTNO = req.posId, JLBH = req.jlbh, LX = LX }, ref msgInfo);
        }

        private static bool Update(string set, string where, object dbParms, ref MsgInfo msgInfo)
        {
            try
            {
                // The set and where fragments carry their own spaces; LPKQUERY's call yields "
                // UPDATE ORDER_PAYMENT_DETAIL SET STATUS=3 WHERE SKTNO=:SKTNO AND JLBH=:JLBH AND
                // LX=:LX AND JYTYPE=1".
                string dbCmdText = " UPDATE ORDER_PAYMENT_DETAIL SET" + set + "WHERE SKTNO=:SKTNO AND JLBH=:JLBH AND LX=:LX AND " + where;
                // Zero rows updated, for example when no row has that guid, is a failure; any
                // positive count, even several rows, is success.
                if (DbHelper.InsertOrUpdateSqlWithTran(dbCmdText, dbParms) <= 0)
                {
                    msgInfo = ErrorMsg.E2001("mbyz.Update", "mbyz.Update 保存失败！！！", "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("mbyz.Update", "", ex, "");
                return false;
            }
            return true;
        }

        #endregion
    }
}
