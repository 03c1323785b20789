/*
 * Keeps one ORDER_PROFITSHARE row per out_trade_no for the split process.
 * PreSaveOrderProfitShareInfo runs before a platform call: it inserts a new row with STATUS 0, or,
 * when a row already exists, either reports it as done or reloads the order number and amount for
 * a resend. UpdateOrderProfitShareInfo runs after the call and records the outcome on the same
 * row, so it fails if no presave inserted one. GetOrderPaymentInfo only delegates to
 * profitSharingDBXSJL.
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
    /// 微信支付宝自动分账：分账记录（ORDER_PROFITSHARE）读写
    /// </summary>
    public class profitSharingDB
    {
        /// <summary>
        /// 获取需要分账交易（当天未分账的销售）
        /// </summary>
        public static List<ProfitShareInfo> GetOrderPaymentInfo(out MsgInfo msgInfo)
        {
            return profitSharingDBXSJL.GetOrderPaymentInfo(0, out msgInfo);
        }

        /// <summary>
        /// 预存分账记录
        /// </summary>
        /// <param name="request">信息</param>
        /// <param name="lx">0分账 1分账回退 2分账查询</param>
        /// <param name="isfenringid">大于0：该交易已分账（回退）成功</param>
        public static bool PreSaveOrderProfitShareInfo(ProfitShareInfo request, int lx, out MsgInfo msgInfo, out int isfenringid)
        {
            msgInfo = null;
            isfenringid = 0;
            StringBuilder sbSql = new StringBuilder();
            try
            {
                object Params = new object();
                // Looks up by OUTTRADENO alone, whatever lx is, and only the first returned row is
                // read.
                sbSql.Append("select STATUS,OUTORDERNO,XSJE from ORDER_PROFITSHARE where OUTTRADENO =:OUTTRADENO");
                Params = new
                {
                    OUTTRADENO = request.out_trade_no
                };
                DataTable drResult = DbHelper.SelectAll(sbSql.ToString(), Params);
                if (drResult != null && drResult.Rows.Count > 0)
                {
                    //已有记录：成功的不再处理，未成功的补齐分账单号、金额后重发
                    if (DbUtils.GetInt(drResult.Rows[0]["STATUS"]) == 1)
                    {
                        // This returns true too, so callers must read isfenringid, not the return
                        // value, to skip trades already split.
                        isfenringid = 1;
                        return true;
                    }
                    // For a resend, empty fields fall back to the stored row: an empty
                    // out_order_no takes OUTORDERNO, and an amount of 0 takes XSJE.
                    if (string.IsNullOrEmpty(request.out_order_no))
                        request.out_order_no = DbUtils.GetString(drResult.Rows[0]["OUTORDERNO"]);
                    if (request.amount == 0)
                        request.amount = DbUtils.GetMoney(drResult.Rows[0]["XSJE"]);
                    // No insert and no change to the existing row; STATUS and FSCS move only
                    // through UpdateOrderProfitShareInfo.
                    return true;
                }
                sbSql.Length = 0;
                sbSql.Append("insert into ORDER_PROFITSHARE(OUTTRADENO,OUTORDERNO,SKTNO,JLBH,INX,JYSJ,FZSJ,DDLY,DEPTID,FZBL,XSJE,FZJE_SHOP,FZJE,SXF,ACCOUNT,RECEIVERS,STATUS,FSCS)");
                // The current time is NOW() on MySQL and sysdate otherwise; STATUS and FSCS always
                // start at 0.
                if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.MySql)
                    sbSql.Append(" values(:OUTTRADENO,:OUTORDERNO,:SKTNO,:JLBH,:INX,NOW(),NOW(),:DDLY,:DEPTID,:FZBL,:XSJE,:FZJE_SHOP,:FZJE,:SXF,:ACCOUNT,:RECEIVERS,0,0)");
                else
                    sbSql.Append(" values(:OUTTRADENO,:OUTORDERNO,:SKTNO,:JLBH,:INX,sysdate,sysdate,:DDLY,:DEPTID,:FZBL,:XSJE,:FZJE_SHOP,:FZJE,:SXF,:ACCOUNT,:RECEIVERS,0,0)");
                // JLBH uses int.Parse on listno, so text such as "A12" throws and ends in the
                // E1002 branch; INX holds lx, for example 1 for a split return.
                Params = new
                {
                    OUTTRADENO = request.out_trade_no,
                    OUTORDERNO = request.out_order_no,
                    SKTNO = request.posid,
                    JLBH = int.Parse(request.listno),
                    INX = lx,
                    DDLY = request.DDLY,
                    DEPTID = request.DEPTID,
                    FZBL = request.FZBL,
                    XSJE = CommonUtils.MoneyToString(request.amount),
                    FZJE_SHOP = CommonUtils.MoneyToString(request.FZJE_SHOP),
                    FZJE = CommonUtils.MoneyToString(request.FZJE),
                    SXF = CommonUtils.MoneyToString(request.SXF),
                    ACCOUNT = request.ACCOUNT,
                    RECEIVERS = request.receivers
                };
                int result = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), Params);
                // Anything but exactly one inserted row is a failure.
                if (result != 1)
                {
                    msgInfo = ErrorMsg.E2001("PreSaveOrderProfitShareInfo", "PreSaveOrderProfitShareInfo保存失败！", TipsMsg.GetTipInfo("20042"));
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown; they become an E1002 message with tip 20042, and
                // the method returns false.
                msgInfo = ErrorMsg.E1002("PreSaveOrderProfitShareInfo", "", ex, TipsMsg.GetTipInfo("20042"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// 分账结果写表：平台结果 SUCCESS 置成功（STATUS=1），否则仍为未成功（STATUS=0）；发送次数加1
        /// </summary>
        public static bool UpdateOrderProfitShareInfo(ProfitShareInfo request, string resultCode, string returnMsg, out MsgInfo msgInfo)
        {
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            try
            {
                // FSCS rises by one on every call, so it counts attempts whether or not they
                // succeeded.
                sbSql.Append("update ORDER_PROFITSHARE set STATUS=:STATUS,FSCS=FSCS+1,RESULTCODE=:RESULTCODE,RETURNMSG=:RETURNMSG,");
                if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.MySql)
                    sbSql.Append("FZSJ=NOW()");
                else
                    sbSql.Append("FZSJ=sysdate");
                sbSql.Append(" where OUTTRADENO =:OUTTRADENO");
                object Params = new
                {
                    STATUS = resultCode == "SUCCESS" ? 1 : 0,
                    RESULTCODE = resultCode,
                    RETURNMSG = returnMsg,
                    OUTTRADENO = request.out_trade_no
                };
                int result = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), Params);
                // Fails when no row, or more than one, carries this OUTTRADENO.
                if (result != 1)
                {
                    msgInfo = ErrorMsg.E2001("UpdateOrderProfitShareInfo", "UpdateOrderProfitShareInfo保存失败！", TipsMsg.GetTipInfo("20042"));
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("UpdateOrderProfitShareInfo", "", ex, TipsMsg.GetTipInfo("20042"));
                return false;
            }
            return true;
        }
    }
}
