/*
 * Acts as a static bridge between the till-side service and CRM, reached through CrmTransfer. Each
 * public method checks its request, calls one or more CrmTransfer operations, copies the out
 * values into response objects and reports failure through a bool plus a MsgInfo or string
 * message, usually with code "02" when CRM refuses or throws. Stored-value card, coupon,
 * coded-coupon and return-bill trades follow a prepare, record, confirm sequence. Once CRM accepts
 * a prepare step, a row goes into CRMJYBZ, and the trade is reversed through Cancel if writing
 * that row or confirming fails. Rows flagged with status 2 by UpdateStatus are read back by
 * ReadTrans and reversed, and Cancel deletes them once CRM accepts the reversal. Gift exchange,
 * card top-up and card transfer results are written to local tables, each inside its own database
 * transaction.
 */
using CommonService;
using CommonService.CrmData;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using CrmService.CrmTrans;
using CrmService.Data;
using DataProvider;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace CrmService.Deal
{
    /// <summary>
    /// Every member is static and the class has no fields, so each call takes its state only from
    /// its arguments, from CRM and from the CRMJYBZ and local record tables.
    /// </summary>
    public class CrmDeal
    {
        /// <summary>
        /// 上传商品至Crm
        /// </summary>
        /// <returns></returns>
        public static bool UpLoadGoodsToCrm(UploadGoodsToCrm req, ref ConsumUploadGoodsToCrmOutputParam res, ref MsgInfo message)
        {
            // tmpErrmsg starts empty, so the E3006 message built in the catch holds whatever CRM
            // wrote into it before throwing, or an empty text if it wrote nothing.
            string tmpErrmsg = string.Empty;
            // An empty RSaleBillHead stands in when the request carries none, so CRM receives a
            // head object; the article list is kept only when it has at least one entry.
            RSaleBillHead rSaleBillHead = new RSaleBillHead();
            if (req.rSaleBillHead != null)
                rSaleBillHead = req.rSaleBillHead;
            List<RSaleBillArticle> rSaleBillArtciles = null;
            if (req.rSaleBillArtciles != null && req.rSaleBillArtciles.Count > 0)
                rSaleBillArtciles = req.rSaleBillArtciles;
            // Defaults for the CRM outputs; billCent is filled by CRM but is not copied into the
            // response.
            int serverBillId = 0;
            double billCent = 0;
            RSaleBillArticleDecMoney[] articleDecMoneys;
            RSaleBillArticlePromFlag[] articlePromFlag;
            List<RSaleBillArticleDecMoney> articleDecMoneysList = new List<RSaleBillArticleDecMoney>();
            List<RSaleBillArticlePromFlag> articlePromFlagList = new List<RSaleBillArticlePromFlag>();
            try
            {
                // A single CRM call saves the sale lines together with the voucher-code and
                // voucher-discount lines. It returns the server bill id plus the per-article
                // discount amounts and promotion flags.
                if (CrmTransfer.SaveRSaleBillArticles(out tmpErrmsg, out serverBillId, out billCent, out articleDecMoneys, out articlePromFlag,
                                                       rSaleBillHead, rSaleBillArtciles.ToArray(),
                                                     req.rVoucherCodeArtciles.ToArray(), req.rVoucherDiscArtciles.ToArray()))
                {
                    // Only the server bill id and the two article arrays reach res. Their items
                    // are appended to the lists res already holds rather than replacing them, so a
                    // reused response object keeps its earlier entries.
                    res.serverBillId = serverBillId;
                    if (articleDecMoneys != null)
                    {
                        articleDecMoneysList = articleDecMoneys.ToList();
                        foreach (RSaleBillArticleDecMoney articleDecMoney in articleDecMoneysList)
                        {
                            res.articleDecMoneysList.Add(articleDecMoney);
                        }
                    }
                    if (articlePromFlag != null)
                    {
                        articlePromFlagList = articlePromFlag.ToList();
                        foreach (RSaleBillArticlePromFlag articlePromFlagItem in articlePromFlagList)
                        {
                            res.articlePromFlagsList.Add(articlePromFlagItem);
                        }
                    }

                }

                else
                {
                    // A false return from CRM maps to E3000 carrying CRM's own text, while an
                    // exception maps to E3006 and is logged to the crm log with only the exception
                    // message.
                    message = ErrorMsg.E3000("UpLoadGoodsToCrm", tmpErrmsg);
                    return false;
                }

            }
            catch (Exception ex)
            {
                // The exception's stack trace is not logged, only its message, and the caller's
                // MsgInfo contains just the CRM text gathered so far.
                message = ErrorMsg.E3006("UpLoadGoodsToCrm", tmpErrmsg);
                LogHelper.Info("接口方法：UpLoadGoodsToCrm", " 异常【" + ex.Message + "】", "crm");
                return false;

            }

            return true;
        }
        /// <summary>
        /// 查询折价券交易价格
        /// </summary>
        /// <param name="req"></param>
        /// <param name="discsList"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool GetVipDiscToCrm(GetVipDiscToCrmReq req, ref List<ArticleVipDisc> discsList, ref string msg)
        {
            // msg and discsList are reset before any check, so a caller sees an empty list, not
            // its old one, even when the method returns false.
            msg = string.Empty;
            ArticleVipDisc[] articleVipDiscs = null;
            discsList = new List<ArticleVipDisc>();
            // An empty goods list is rejected before CRM is contacted, and the message says so
            // directly without the CRM prefix used below.
            if (req.GoodList.Count <= 0)
            {
                msg = "商品列表为空！";
                return false;
            }
            // On success a null discount array from CRM leaves the empty list in place, so callers
            // can iterate the result directly. On failure CRM's text is prefixed, which tells a
            // CRM refusal apart from the empty-list check.
            if (CrmTransfer.GetArticleVipDisc(out msg, out articleVipDiscs,
                req.VipId, req.VipType, req.GoodList.ToArray(), req.Sktno))
            {
                if (articleVipDiscs != null)
                {
                    discsList = articleVipDiscs.ToList();
                }
            }
            else
            {
                msg = "请求接口失败," + msg;
                return false;
            }
            return true;
        }
        /// <summary>
        /// 计算优惠金额
        /// </summary>
        /// <returns></returns>
        public static bool CalDecMoneyToCrm(CalDecMoneyToCrmReq req, ref string msg, ref double decMoney, ref List<RSaleBillArticleDecMoney> articlesDecMList)
        {
            // All three outputs are reset up front, so an early failure leaves decMoney at 0 and
            // an empty article list rather than values from a previous call.
            msg = string.Empty;
            decMoney = 0;
            articlesDecMList = new List<RSaleBillArticleDecMoney>();

            // Each till payment becomes a CRM payment line: the amount is converted with
            // MathUtils.MoneyToDouble and the payment id, as text, becomes the pay type code. This
            // loop sits outside the try, so an exception in it reaches the caller instead of
            // turning into a false return.
            List<RSaleBillPayment> payParam = new List<RSaleBillPayment>();
            foreach (RPayment payment in req.PaymentList)
            {
                RSaleBillPayment rSale = new RSaleBillPayment();
                rSale.PayMoney = MathUtils.MoneyToDouble(payment.PayedMoney);
                rSale.PayTypeCode = payment.Id.ToString();
                payParam.Add(rSale);
            }

            RSaleBillArticleDecMoney[] articleDecMoneys;
            try
            {
                // CRM computes the discount for the bill already registered under ServerBillId
                // from these payment lines. It returns the total in decMoney and the split per
                // article in the array.
                if (CrmTransfer.CalcRSaleBillDecMoney(out msg, out decMoney, out articleDecMoneys, req.ServerBillId, payParam.ToArray(), req.Sktno))
                {
                    if (articleDecMoneys != null)
                    {
                        articlesDecMList = articleDecMoneys.ToList();
                    }
                }
                else
                {
                    msg = "请求接口失败," + msg;
                    return false;
                }
            }
            catch (Exception)
            {
                // Any exception is reported as a CRM front-end error; the exception's own text is
                // neither added to msg nor logged.
                msg = "CRM前置机报错" + msg;
                return false;
            }
            return true;
        }


        /// <summary>
        /// 退货上传商品至Crm
        /// </summary>
        /// <returns></returns>
        public static bool BackUpLoadGoodsToCrm(UploadGoodsToCrm req, ref BackUploadGoodsToCrmOutputParam res, ref MsgInfo message)
        {


            string title = string.Empty;
            RSaleBillHead rSaleBillHead = null;
            rSaleBillHead = req.rSaleBillHead;
            List<RSaleBillArticle> rSaleBillArtciles = null;
            if (req.rSaleBillArtciles != null && req.rSaleBillArtciles.Count > 0)
                rSaleBillArtciles = req.rSaleBillArtciles;
            int serverBillId = 0;
            // Defaults for the CRM outputs. The three amounts start as the text "0" and are
            // replaced by whatever CRM returns; isNeedVipBackVoucher needs no default because the
            // out argument assigns it.
            bool isNeedBuyCent = false;
            bool isNeedVipBackVoucher;
            bool isLottery = false;

            string os_buy_cent = "0";
            string os_need_buy_cent = "0";
            string os_need_return_cent = "0";
            OfferBackCoupon[] offerBackCouponArr;
            CouponPayback[] couponPaybackArr;

            List<OfferBackCoupon> offerBackCouponListTrans = new List<OfferBackCoupon>();
            List<CouponPayback> couponPaybackListTrans = new List<CouponPayback>();
            List<CodeCouponPayback> codeCouponPaybackListTrans = new List<CodeCouponPayback>();
            try
            {

                // A single CRM call saves the return bill. It reports whether points must be
                // bought, the related amounts as text, the lottery flag, whether the member must
                // hand back vouchers, and the coupons to take back or pay back.
                bool successFlag = CrmTransfer.SaveRSaleBackBillArticles(out title, out serverBillId, out isNeedBuyCent, out os_buy_cent, out os_need_buy_cent, out os_need_return_cent, out isLottery,
                                                       out isNeedVipBackVoucher, out offerBackCouponArr, out couponPaybackArr, rSaleBillHead, rSaleBillArtciles.ToArray());
                if (successFlag)
                {
                    // billId echoes the request so the caller can match CRM's server bill id to
                    // its own bill; the coupon arrays are appended to the lists already in res.
                    res.serverBillId = serverBillId;
                    res.billId = req.billId;

                    res.isNeedBuyCent = isNeedBuyCent;

                    res.needBuyCent = os_need_buy_cent;
                    res.buy_money = os_buy_cent;
                    res.needReturnCent = os_need_return_cent;
                    res.isLottery = isLottery;
                    res.isNeedVipBackVoucher = isNeedVipBackVoucher;
                    if (offerBackCouponArr != null)
                    {
                        offerBackCouponListTrans = offerBackCouponArr.ToList();
                        foreach (OfferBackCoupon offerBackCoupon in offerBackCouponListTrans)
                        {
                            res.offerBackCouponList.Add(offerBackCoupon);
                        }
                    }

                    if (couponPaybackArr != null)
                    {
                        couponPaybackListTrans = couponPaybackArr.ToList();
                        foreach (CouponPayback couponPayBack in couponPaybackListTrans)
                        {
                            res.couponPaybackList.Add(couponPayBack);
                        }
                    }


                }

                else
                {
                    // A false return is reported as E3006 with CRM's text, while an exception
                    // becomes E3001 with the full exception text appended to whatever CRM left in
                    // title.
                    message = ErrorMsg.E3006("退货上传CRM失败", title);
                    return false;
                }


            }
            catch (Exception ex)
            {
                message = ErrorMsg.E3001("CRM前置机错误", title + ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// 退单钱买分计算买分金额
        /// </summary>
        /// <param name="req"></param>
        /// <param name="res"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool BackQueryBuyCentNeedMoney(BuyCentNeedMoneyRequest req, ref BuyCentNeedMoneyResponse res, ref MsgInfo message)
        {
            // message is replaced with a fresh MsgInfo before validation, so the caller's original
            // object is never changed. Messages set after the CRM call go into this new instance.
            string title = string.Empty;

            double buyCentAmount = 0.0;
            double vipCZKTotalMoney = 0.0;

            message = new MsgInfo();
            try
            {
                // The checks run in order: request present, till number present, points to buy
                // present, member id positive. The first one that fails decides the error
                // returned.
                if (req == null)
                {
                    message = ErrorMsg.E2001("BackQueryBuyCentNeedMoney", "请求参数缺失");
                    return false;
                }
                else
                {
                    if (string.IsNullOrEmpty(req.sktno))
                    {
                        message = ErrorMsg.E2001("收款台无效");
                        return false;
                    }

                    if (string.IsNullOrEmpty(req.needBuyCent ?? ""))
                    {
                        message = ErrorMsg.E2001("需要买的积分无效");
                        return false;
                    }

                    if (req.vipId <= 0)
                    {
                        message = ErrorMsg.E2001("会员无效");
                        return false;
                    }


                    // CRM returns the money needed to buy the requested points and the member's
                    // total stored-value card balance.
                    bool flag = CrmTransfer.GetMoneyToBuyCent(out title, out buyCentAmount, out vipCZKTotalMoney, req.vipId, req.needBuyCent, req.sktno);

                    if (flag)
                    {
                        // Both amounts become text through default double formatting, so 12.5
                        // becomes "12.5" and 12 becomes "12", with no fixed number of decimals.
                        res = new BuyCentNeedMoneyResponse();
                        res.buyMoney = buyCentAmount + "";
                        res.czkBalance = vipCZKTotalMoney + "";
                    }
                    else
                    {
                        message.msg = "查询退货钱买积分接口时出错:" + title;
                        message.code = "02";
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                message.msg = "【BackProcMoneyToCent】CRM前置机错误:" + title + ex.ToString();
                message.code = "02";
                return false;
            }

            return true;
        }
        /// <summary>
        /// 退货钱买分处理
        /// </summary>
        /// <param name="req"></param>
        /// <param name="res"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool BackProcMoneyToCent(ProcMoneyToCentRequest req, ref ProcMoneyToCentResponse res, ref MsgInfo message)
        {
            // p_jlbh starts at -1 and is replaced by the record number CRM assigns to the points
            // purchase.
            string title = string.Empty;
            int p_jlbh = -1;
            // Validation and the money conversions run outside the try. An exception from
            // CommonUtils.MoneyToDouble therefore reaches the caller; only the CRM call is
            // guarded.
            if (req == null)
            {
                message = ErrorMsg.E2001("BackProcMoneyToCent", "请求参数缺失");
                return false;
            }
            else
            {
                if (string.IsNullOrEmpty(req.sktno))
                {
                    message = ErrorMsg.E2001("收款台无效");
                    return false;
                }

                if (req.vipId <= 0)
                {
                    message = ErrorMsg.E2001("会员无效");
                    return false;
                }



                // The cash, stored-value card and coupon parts of the payment are each converted
                // with CommonUtils.MoneyToDouble before they are sent.
                double cashMoney = CommonUtils.MoneyToDouble(req.cashMoney);
                double czkMoney = CommonUtils.MoneyToDouble(req.czkMoney);
                double yhqMoney = CommonUtils.MoneyToDouble(req.yhqMoney);

                message = new MsgInfo();
                try
                {
                    // The purchase carries the current date formatted as yyyy-MM-dd. req.oldSktno
                    // and req.oldJlbh are passed alongside the current till number.
                    bool flag = CrmTransfer.ProcMoneyToCent(out title, out p_jlbh,
                                req.vipId, req.buyCent, cashMoney, czkMoney,
                                yhqMoney, req.personCode, req.personName, DateTime.Now.ToString("yyyy-MM-dd"), req.sktno,
                                req.oldSktno, req.oldJlbh);

                    if (flag)
                    {
                        res = new ProcMoneyToCentResponse();
                        res.moneyToCentJlbh = p_jlbh;
                        // Success sets only msg; code keeps whatever default a new MsgInfo has.
                        message.msg = "钱买分付款成功！";
                    }
                    else
                    {
                        message.msg = "钱买分付款失败" + title;
                        message.code = "02";
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    message.msg = "【BackProcMoneyToCent】CRM前置机错误:" + title + ex.ToString();
                    message.code = "02";
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// 积分返利
        /// </summary>
        /// <returns></returns>
        public static bool BackProcJFFL(ProcJFFLRequest req, ref ProcJFFLResponse res, ref MsgInfo message)
        {
            // Only the member id is checked here; the rebate points and the other fields in req go
            // to CRM without checks.
            string title = string.Empty;
            int JFFLJlbh = -1;
            double jfUsed = 0;
            double flje = 0;
            if (req == null)
            {
                message = ErrorMsg.E2001("BackProcJFFL", "请求参数缺失");
                return false;
            }
            else
            {
                if (req.vipId <= 0)
                {
                    message = ErrorMsg.E2001("会员无效");
                    return false;
                }



                message = new MsgInfo();
                try
                {
                    // CRM returns the rebate record number, the rebate amount and the points used.
                    bool flag = CrmTransfer.ProcJFFL(out title, out JFFLJlbh, out flje, out jfUsed, req.vipId, req.fljf, req.personName, req.vellavanNo);

                    if (flag)
                    {
                        // A successful call that returns record number 0 is still treated as
                        // failure. According to the message, the points did not reach the rebate
                        // threshold, so no response object is built.
                        if (JFFLJlbh == 0)
                        {
                            message.msg = "积分返利失败没有达到下限";
                            message.code = "02";
                            return false;
                        }
                        // The response mixes CRM results, turned into text with default
                        // formatting, with values echoed from the request. It is stamped with the
                        // current local time in the default string form.
                        res = new ProcJFFLResponse();
                        res.JFFLJlbh = JFFLJlbh;
                        res.jfUsed = jfUsed.ToString();
                        res.flje = flje.ToString();
                        res.vellavanNo = req.vellavanNo;
                        res.time = System.DateTime.Now.ToString();
                        res.vipCode = req.vipCode;
                        res.yjf = req.yjf;
                        message.msg = "积分返利成功！";
                    }
                    else
                    {
                        message.msg = "积分返利失败" + title;
                        message.code = "02";
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    message.msg = "【BackProcJFFL】CRM前置机错误:" + title + ex.ToString();
                    message.code = "02";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 完善会员信息
        /// </summary>
        /// <returns></returns>
        public static bool FinishMember(P_FinishMember req, ref R_FinishMember res, ref MsgInfo message)
        {
            // Only a null request and an empty member id are rejected here; every other field goes
            // to CRM unchanged.
            string title = string.Empty;
            int JFFLJlbh = -1;
            double jfUsed = 0;
            double flje = 0;
            if (req == null)
            {
                message = ErrorMsg.E2001("FinishMember", "请求参数缺失");
                return false;
            }
            if (string.IsNullOrEmpty(req.member_id))
            {
                message = ErrorMsg.E2001("会员无效");
                return false;
            }
            message = new MsgInfo();
            try
            {
                // CRM fills res directly through the ref argument. Whatever it assigned before
                // returning therefore stays visible to the caller, even when it reports failure.
                bool flag = CrmTransfer.FinishMember(out title, req, ref res);

                if (flag)
                {
                    // res is set to an empty instance only when CRM left it null.
                    if (res == null)
                        res = new R_FinishMember();
                    message.msg = "完善会员信息成功！";

                }
                else
                {
                    message.msg = "完善会员信息失败" + title;
                    message.code = "02";
                    return false;
                }
            }
            catch (Exception ex)
            {
                message.msg = "【FinishMember】CRM前置机错误:" + title + ex.ToString();
                message.code = "02";
                return false;
            }
            return true;
        }
        /// <summary>
        /// 查询会员可兑换礼品
        /// </summary>
        /// <returns></returns>
        public static bool QueryMemberGift(P_QueryMemberGift req, ref R_QueryMemberGift res, ref MsgInfo message)
        {
            // Same pattern as FinishMember: a null request and an empty member id are rejected,
            // and CRM fills res through the ref argument. Only the messages are set here, and
            // there is no empty fallback when res comes back null.
            string title = string.Empty;
            int JFFLJlbh = -1;
            double jfUsed = 0;
            double flje = 0;
            if (req == null)
            {
                message = ErrorMsg.E2001("QueryMemberGift", "请求参数缺失");
                return false;
            }
            if (string.IsNullOrEmpty(req.member_id))
            {
                message = ErrorMsg.E2001("会员无效");
                return false;
            }
            message = new MsgInfo();
            try
            {
                bool flag = CrmTransfer.QueryMemberGift(out title, req, ref res);

                if (flag)
                {
                    message.msg = "查询会员可兑换礼品成功！";

                }
                else
                {
                    message.msg = "查询会员可兑换礼品失败" + title;
                    message.code = "02";
                    return false;
                }
            }
            catch (Exception ex)
            {
                message.msg = "【QueryMemberGift】CRM前置机错误:" + title + ex.ToString();
                message.code = "02";
                return false;
            }
            return true;
        }
        /// <summary>
        /// 会员兑换礼品
        /// </summary>
        /// <returns></returns>
        public static bool ExchangeGift(P_ExchangeGift req, ref R_ExchangeGift res, ref MsgInfo message)
        {
            // Only the CRM call happens here. Recording the exchange locally is the job of
            // WriteExchangeGiftJL and UpdateEXCHANGEGIFT_CRM, which this method does not call.
            string title = string.Empty;
            int JFFLJlbh = -1;
            double jfUsed = 0;
            double flje = 0;
            if (req == null)
            {
                message = ErrorMsg.E2001("ExchangeGift", "请求参数缺失");
                return false;
            }
            if (string.IsNullOrEmpty(req.member_id))
            {
                message = ErrorMsg.E2001("会员无效");
                return false;
            }
            message = new MsgInfo();
            try
            {
                bool flag = CrmTransfer.ExchangeGift(out title, req, ref res);
                if (flag)
                {
                    message.msg = "会员兑换礼品成功！";
                }
                else
                {
                    message.msg = "会员兑换礼品失败" + title;
                    message.code = "02";
                    return false;
                }
            }
            catch (Exception ex)
            {
                message.msg = "【ExchangeGift】CRM前置机错误:" + title + ex.ToString();
                message.code = "02";
                return false;
            }
            return true;
        }
        /// <summary>
        /// 储值卡充值
        /// </summary>
        /// <returns></returns>
        public static bool CZKSaveMoney(P_CZKSaveMoney req, ref R_CZKSaveMoney res, ref MsgInfo message)
        {
            // Checks the member id and forwards the top-up to CRM. The local CZKSAVEMONEY record
            // is written separately by WriteCZKSaveMoneyJL, which reads jlbh and the balance from
            // the res filled here.
            string title = string.Empty;
            int JFFLJlbh = -1;
            double jfUsed = 0;
            double flje = 0;
            if (req == null)
            {
                message = ErrorMsg.E2001("CZKSaveMoney", "请求参数缺失");
                return false;
            }
            if (string.IsNullOrEmpty(req.member_id))
            {
                message = ErrorMsg.E2001("会员无效");
                return false;
            }
            message = new MsgInfo();
            try
            {
                bool flag = CrmTransfer.CZKSaveMoney(out title, req, ref res);
                if (flag)
                {
                    message.msg = "会员充值成功！";
                }
                else
                {
                    message.msg = "会员充值失败" + title;
                    message.code = "02";
                    return false;
                }
            }
            catch (Exception ex)
            {
                message.msg = "【CZKSaveMoney】CRM前置机错误:" + title + ex.ToString();
                message.code = "02";
                return false;
            }
            return true;
        }
        /// <summary>
        /// 前台充值对账
        /// </summary>
        /// <returns></returns>
        public static bool CZKSaveMoneyCheck(P_CZKSaveMoneyCheck req, ref R_CZKSaveMoneyCheck res, ref MsgInfo message)
        {
            // Reconciliation is keyed by till, so pos_id is the only field checked besides the
            // request itself.
            string title = string.Empty;
            if (req == null)
            {
                message = ErrorMsg.E2001("CZKSaveMoneyCheck", "请求参数缺失");
                return false;
            }
            if (string.IsNullOrEmpty(req.pos_id))
            {
                message = ErrorMsg.E2001("收款台无效");
                return false;
            }
            message = new MsgInfo();
            try
            {
                bool flag = CrmTransfer.CZKSaveMoneyCheck(out title, req, ref res);
                if (flag)
                {
                    message.msg = "前台充值对账成功！";
                }
                else
                {
                    message.msg = "前台充值对账失败" + title;
                    message.code = "02";
                    return false;
                }
            }
            catch (Exception ex)
            {
                message.msg = "【CZKSaveMoneyCheck】CRM前置机错误:" + title + ex.ToString();
                message.code = "02";
                return false;
            }
            return true;
        }
        /// <summary>
        /// 储值卡转储
        /// </summary>
        /// <returns></returns>
        public static bool CZKDump(P_CZKDump req, ref R_CZKDump res, ref MsgInfo message)
        {
            // Till, source card and target card must all be non-empty before CRM is asked to move
            // the balance; the amount is not checked here.
            string title = string.Empty;
            if (req == null)
            {
                message = ErrorMsg.E2001("CZKDump", "请求参数缺失");
                return false;
            }
            if (string.IsNullOrEmpty(req.pos_id))
            {
                message = ErrorMsg.E2001("收款台无效");
                return false;
            }
            if (string.IsNullOrEmpty(req.memberid_from))
            {
                message = ErrorMsg.E2001("转出卡无效");
                return false;
            }
            if (string.IsNullOrEmpty(req.memberid_to))
            {
                message = ErrorMsg.E2001("转入卡无效");
                return false;
            }
            message = new MsgInfo();
            try
            {
                bool flag = CrmTransfer.CZKDump(out title, req, ref res);
                if (flag)
                {
                    message.msg = "前台转储成功！";
                }
                else
                {
                    message.msg = "前台转储失败" + title;
                    message.code = "02";
                    return false;
                }
            }
            catch (Exception ex)
            {
                message.msg = "【CZKDump】CRM前置机错误:" + title + ex.ToString();
                message.code = "02";
                return false;
            }
            return true;
        }
        /// <summary>
        /// 钱买积分付款冲正
        /// </summary>
        /// <returns></returns>
        public static bool ProcCancelMoneyToCent(ProcCancelMoneyToCentRequest req, ref ProcCancelMoneyToCentResponse res, ref MsgInfo message)
        {
            // The item list starts empty and is replaced by the one CRM returns through the out
            // argument.
            string title = string.Empty;
            int jlbh = -1;
            List<SPITEM> splist = new List<SPITEM>();
            if (req == null)
            {
                message = ErrorMsg.E2001("ProcCancelMoneyToCent", "请求参数缺失");
                return false;
            }
            if (string.IsNullOrEmpty(req.sktno))
            {
                message = ErrorMsg.E2001("收款台无效");
                return false;
            }
            if (req.originJLBH <= 0)
            {
                message = ErrorMsg.E2001("原订单号无效");
                return false;
            }
            double cashMoney = 0;
            string member_code = string.Empty;
            message = new MsgInfo();
            try
            {
                // CRM reverses the earlier points purchase identified by originJLBH and
                // originMoney. It returns a new record number, a cash amount, the member code and
                // the item list.
                bool flag = CrmTransfer.ProcCancelMoneyToCent(out splist, out title, out jlbh, out cashMoney, out member_code, req.originJLBH, req.originMoney, req.sktno);
                if (flag)
                {
                    res = new ProcCancelMoneyToCentResponse();
                    res.jlbh = jlbh;
                    // cashMoney is turned into text and passed through CommonUtils.StringToMoney,
                    // so the response carries whatever money type that helper produces rather than
                    // the raw double.
                    res.cashMoney = CommonUtils.StringToMoney(cashMoney.ToString());
                    res.member_code = member_code;
                    res.splist = splist;
                    message.msg = "取消钱买分付款成功！";
                }
                else
                {
                    message.msg = "取消钱买分付款失败" + title;
                    message.code = "02";
                    return false;
                }
            }
            catch (Exception ex)
            {
                message.msg = "【ProcCancelMoneyToCent】CRM前置机错误:" + title + ex.ToString();
                message.code = "02";
                return false;
            }
            return true;
        }
        #region V18需求增加储值卡、优惠券交易

        /// <summary>
        /// 储值卡支付交易方法
        /// </summary>
        /// <returns></returns>
        public static bool CashCardCouponOrCodeCouponTraceToCrm(SaveSaleCrmData req, out MsgInfo message, out int cashCardTransId, out int couponTransId, out int codeCouponTransId)
        {
            LogHelper.Debug("储值卡、优惠券、编码券交易请求");

            // All three transaction ids start at -1. Each keeps -1 when its kind had no items,
            // because the trace methods only assign an id after a prepare call.
            cashCardTransId = -1;
            couponTransId = -1;
            codeCouponTransId = -1;
            message = new MsgInfo();

            // MoneyCardData gathers everything the three trades need: till, CRM server bill id,
            // local bill number, cashier, accounting date and bill type.
            CrmService.Data.MoneyCardData data = new CrmService.Data.MoneyCardData();
            data.PosId = req.Sktno;
            data.ServerBillId = req.CrmBillId;
            data.BillId = req.Jlbh;
            data.Cashier = req.Cashier;
            data.AccountDate = req.AccountDate;
            // When no cashier is given, a fixed default code is used and the accounting date is
            // reset to today, replacing any date the request carried.
            if (string.IsNullOrEmpty(data.Cashier))
            {
                data.Cashier = "001";
                data.AccountDate = DateTime.Today.ToString("yyyy-MM-dd");
            }

            bool isBackSale = false;
            // BillType tells the later steps whether this is a return. For example, CrmCouponTrace
            // returns without contacting CRM when it sees RSaleBillType.Back.
            if (req.IsBackSale == true)
            {
                isBackSale = true;
                data.BillType = (int)RSaleBillType.Back;
            }
            else
            {
                data.BillType = (int)RSaleBillType.Normal;
            }

            LogHelper.Debug("方法名【CashCardCouponOrCodeCouponTrace】1_储值卡");
            // Card amounts are converted with MathUtils.MoneyToDouble. Coupon and coded-coupon
            // amounts are divided by 100 instead, so a usedMoney of 1250 becomes 12.5.
            foreach (CashCardItem cash in req.CashCardList)
            {
                CrmService.Data.CashCardPayment cashCardPayment = new CrmService.Data.CashCardPayment();
                cashCardPayment.CardId = cash.MCardID;
                cashCardPayment.PayMoney = CommonService.Utils.Common.MathUtils.MoneyToDouble(cash.MMoney);
                data.CashCards.Add(cashCardPayment);
            }

            LogHelper.Debug("方法名【CashCardCouponOrCodeCouponTrace】2_优惠券");

            foreach (CardCouponConsume cardCoupon in req.CardCouponList)
            {
                LogHelper.Debug("优惠券的消费金额为：" + cardCoupon.usedMoney);
                CrmService.Data.CouponPayment couponPayment = new CrmService.Data.CouponPayment();
                // The coupon's cardId is stored in the VipId field of the payment, and the coupon
                // type is copied unchanged.
                couponPayment.VipId = cardCoupon.cardId;
                couponPayment.CouponType = cardCoupon.couponType;
                couponPayment.PayMoney = cardCoupon.usedMoney / 100d;
                LogHelper.Debug("优惠券添加的金额为：" + couponPayment.PayMoney);
                data.CouponPayments.Add(couponPayment);
            }

            LogHelper.Info("方法名【CashCardCouponOrCodeCouponTrace】3_编码券");
            foreach (CodeCouponItem codeCoupon in req.CodeCouponList)
            {
                CodedCouponPayment codedCouponPayment = new CodedCouponPayment();
                codedCouponPayment.CouponCode = codeCoupon.couponCode;
                codedCouponPayment.PayMoney = codeCoupon.usedMoney * 0.01;
                data.CodedCouponPayments.Add(codedCouponPayment);
            }

            LogHelper.Debug("  储值卡 数量： " + data.CashCards.Count + "  优惠券 数量：" + data.CouponPayments.Count + "  编码券 数量：" + data.CodedCouponPayments.Count);
            // Pending reversals are checked and trades attempted only when at least one list has
            // entries. Otherwise the method succeeds without contacting CRM and the ids stay at
            // -1.
            if (data.CashCards.Count > 0 || data.CouponPayments.Count > 0 || data.CodedCouponPayments.Count > 0)
            {
                string msg = string.Empty;
                bool flag = SaveMoneyCashCardPaymentAndCouponPayment(data, out cashCardTransId, out couponTransId, out codeCouponTransId, out msg);

                LogHelper.Debug("调用方法【SaveMoneyCashCardPaymentAndCouponPayment】返回flag = " + flag + " 提示信息：" + msg);
                if (!flag)
                {
                    // The detailed text from the trades is wrapped in E3000, so the caller
                    // receives a single MsgInfo.
                    message = ErrorMsg.E3000("CashCardCouponOrCodeCouponTrace", msg);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Before any new trade, leftover CRMJYBZ records for this bill are replayed as reversals.
        /// Card and coupon records are replayed only when that kind is being paid now, return
        /// records always, and coded-coupon records only when coded coupons are paid. A failed
        /// replay stops the method before any new money moves.
        /// </summary>
        private static bool SaveMoneyCashCardPaymentAndCouponPayment(CrmService.Data.MoneyCardData data, out int cashCardTransId, out int couponTransId, out int codeCouponTransId, out string msg)
        {
            msg = string.Empty;
            cashCardTransId = -1;
            couponTransId = -1;
            codeCouponTransId = -1;
            int cashCardFlag = -1;
            int couponFlag = -1;
            // codeCouponFlag starts at 0 while the other two start at -1, but all three are
            // overwritten by the trace calls before they are compared.
            int codeCouponFlag = 0;
            if (data.CashCards != null && data.CashCards.Count() > 0)
            {
                if (!CheckCRMJYBZIsExist(data.PosId, Convert.ToInt32(CrmCancelType.CardCash), data.BillId, out msg))
                {
                    return false;
                }
            }

            if (data.CouponPayments != null && data.CouponPayments.Count() > 0)
            {
                if (!CheckCRMJYBZIsExist(data.PosId, Convert.ToInt32(CrmCancelType.Coupon), data.BillId, out msg))
                {
                    return false;
                }
            }

            if (!CheckCRMJYBZIsExist(data.PosId, Convert.ToInt32(CrmCancelType.ReturnTrace), data.BillId, out msg))
            {
                return false;
            }


            if (data.CodedCouponPayments != null && data.CodedCouponPayments.Count() > 0)
            {
                if (!CheckCRMJYBZIsExist(data.PosId, Convert.ToInt32(CrmCancelType.CodeCoupon), data.BillId, out msg))
                {
                    return false;
                }
            }

            // The three trades run one after another without stopping at a failure, so a card
            // trade can be confirmed even when a later coupon trade fails. The result is true only
            // when all three flags are 0, and msg holds the text of whichever trade wrote it last.
            try
            {
                //CRM储值卡交易
                cashCardFlag = CrmCashCardsTrace(data, ref cashCardTransId, ref msg);
                LogHelper.Debug("CRM储值卡交易返回标志：" + cashCardFlag);


                //CRM优惠券交易
                couponFlag = CrmCouponTrace(data, ref couponTransId, ref msg);
                LogHelper.Debug("CRM优惠券交易返回标志：" + couponFlag);


                //CRM编码券交易
                codeCouponFlag = CrmCodeCouponTrace(data, ref codeCouponTransId, ref msg);

                // An exception in any trace method skips the remaining ones and is returned as
                // text, while trades already confirmed stay confirmed.
                if (cashCardFlag == 0 && couponFlag == 0 && codeCouponFlag == 0)
                {
                    LogHelper.Debug("CRM储值卡优惠券编码券交易返回true ");
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("CRM报错 :" + ex.ToString(), "Crm_log");
                msg = "CRM报错 :" + ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Returns 0 for success or when there are no coded coupons, and 1 for failure. The sum of
        /// all coded-coupon amounts is what gets recorded and confirmed; for example, lines of 5.00
        /// and 7.50 give 12.5.
        /// </summary>
        private static int CrmCodeCouponTrace(CrmService.Data.MoneyCardData data, ref int codeCouponTransId, ref string msg)
        {
            int codeCouponFlag;
            //***V23***Sx4028666d 编码券交易
            double codedCouponTotalMoney = 0;
            if (data.CodedCouponPayments.Count > 0)
            {
                LogHelper.Info("=============进入到编码券扣钱|退款==========");

                #region 编码券交易动作

                #region 获取编码券的总金额并组装编码券参数

                foreach (CodedCouponPayment codedCoupon in data.CodedCouponPayments)
                {
                    codedCouponTotalMoney = codedCouponTotalMoney + codedCoupon.PayMoney;
                }
                LogHelper.Info(" 编码券的总金额为codedCouponTotalMoney：" + codedCouponTotalMoney);
                #endregion


                #region 编码券交易并处理交易备注
                // Prepare step: CRM reserves all coded coupons against the server bill and returns
                // the transaction id that the record, confirm and reversal steps all refer to.
                codeCouponFlag = CrmService.CrmTrans.CrmTransfer.PrepareTransCodedCouponPayment(out msg, out codeCouponTransId, data.ServerBillId, data.CodedCouponPayments.ToArray(), data.PosId) ? 0 : 1;

                LogHelper.Info("编码券预提交返回标志codeCouponFlag：" + (codeCouponFlag == 0));

                // The reversal record is written before confirming, so every prepared trade that
                // reaches the confirm step has a record. If the write fails, the prepared trade is
                // reversed at once and reported as failed.
                if (codeCouponFlag == 0)
                {
                    //预提交成功写冲正表
                    if (!WriteCancelFile(data.PosId, Convert.ToInt32(CrmCancelType.CodeCoupon), data.BillId, codeCouponTransId, codedCouponTotalMoney, out msg))
                    {

                        Cancel(data.PosId, Convert.ToInt32(CrmCancelType.CodeCoupon), codeCouponTransId, data.ServerBillId, codedCouponTotalMoney, data.BillId, out msg);

                        LogHelper.Info("编码券预提交成功写CRMJYBZ失败！");
                        codeCouponFlag = 1;
                    }
                    else
                    {

                        // Confirmation goes through CrmTransfer's coupon confirmation call with
                        // the summed amount. On failure the trade is reversed and msg is replaced
                        // with a fixed text, replacing CRM's own reason.
                        int confirmCodeCouponFlag = CrmService.CrmTrans.CrmTransfer.ConfirmTransCouponPayment(out msg, codeCouponTransId, data.ServerBillId, codedCouponTotalMoney, data.PosId) ? 0 : 1;

                        LogHelper.Info("编码券确认扣款返回标志confirmCodeCouponFlag = " + (confirmCodeCouponFlag == 0));
                        if (confirmCodeCouponFlag != 0)
                        {
                            Cancel(data.PosId, Convert.ToInt32(CrmCancelType.CodeCoupon), codeCouponTransId, data.ServerBillId, codedCouponTotalMoney, data.BillId, out msg);
                            msg = "CRM编码券确认扣款失败！";
                            codeCouponFlag = 1;
                        }
                        else
                        {
                            // After a successful confirm the CRMJYBZ row stays in place with
                            // status 0. In this class, rows are removed only by Cancel through
                            // DeleteCancel.
                            codeCouponFlag = 0;

                        }
                    }
                }
                else
                {
                    msg = "CRM编码券预扣款失败！";
                    codeCouponFlag = 1;
                }

                #endregion

                #endregion
            }
            else
            {
                codeCouponFlag = 0;
            }
            return codeCouponFlag;
        }

        /// <summary>
        /// Follows the same prepare, record, confirm sequence as the coded-coupon trade, keyed by
        /// CrmCancelType.Coupon. It returns 0 immediately for return bills, so coupon payments on a
        /// return are not sent to CRM here.
        /// </summary>
        private static int CrmCouponTrace(CrmService.Data.MoneyCardData data, ref int couponTransId, ref string msg)
        {
            int couponFlag;
            if (data.CouponPayments.Count > 0)
            {
                if (data.BillType == (int)RSaleBillType.Back)
                {
                    return 0;
                }
                LogHelper.Debug("=============进入到优惠券扣钱|退款==========");

                #region 优惠券交易动作
                double couponTotalMoney = 0;


                #region 获取优惠券的总金额并组装优惠券参数
                foreach (CouponPayment coupon in data.CouponPayments)
                {
                    couponTotalMoney = couponTotalMoney + coupon.PayMoney;
                }
                LogHelper.Debug(" 优惠券的总金额为couponTotalMoney：" + couponTotalMoney);
                #endregion


                #region 优惠券交易并处理交易备注

                // CRM prepares the deduction for every coupon line in one call. The summed
                // couponTotalMoney computed above, not a figure from CRM, is what gets recorded
                // and confirmed.
                couponFlag = CrmService.CrmTrans.CrmTransfer.PrepareTransCouponPayment(out msg, out couponTransId, out double backMoney, data.ServerBillId, data.CouponPayments.ToArray(), data.PosId) ? 0 : 1;

                LogHelper.Debug("优惠券预提交返回标志couponFlag：" + (couponFlag == 0));

                if (couponFlag == 0)
                {

                    //预提交成功写冲正表
                    if (!WriteCancelFile(data.PosId, Convert.ToInt32(CrmCancelType.Coupon), data.BillId, couponTransId, couponTotalMoney, out msg))
                    {

                        Cancel(data.PosId, Convert.ToInt32(CrmCancelType.Coupon), couponTransId, data.ServerBillId, couponTotalMoney, data.BillId, out msg);
                        LogHelper.Debug("优惠券预提交成功写CRMJYBZ失败！");
                        couponFlag = 1;
                    }
                    else
                    {
                        int couponConfirmFlag = CrmTransfer.ConfirmTransCouponPayment(out msg, couponTransId, data.ServerBillId, couponTotalMoney, data.PosId) ? 0 : 1;


                        LogHelper.Debug("优惠券确认扣钱返回的标志couponConfirmFlag:" + (couponConfirmFlag == 0));

                        if (couponConfirmFlag != 0)
                        {

                            Cancel(data.PosId, (int)CrmCancelType.Coupon, couponTransId, data.ServerBillId, couponTotalMoney, data.BillId, out msg);
                            msg = "CRM优惠券确认款失败！";
                            couponFlag = 1;
                        }
                        else
                        {
                            couponFlag = 0;

                        }
                    }

                }
                else
                {
                    msg = "CRM优惠券预扣款失败！";
                    couponFlag = 1;
                }

                #endregion

                #endregion
            }
            else
            {
                couponFlag = 0;
            }

            return couponFlag;
        }

        /// <summary>
        /// The stored-value card version of the same sequence; its prepare call receives the whole
        /// MoneyCardData instead of just an array of card lines.
        /// </summary>
        private static int CrmCashCardsTrace(CrmService.Data.MoneyCardData data, ref int cashCardTransId, ref string msg)
        {
            int cashCardFlag;

            if (data.CashCards.Count > 0)
            {
                LogHelper.Debug("=============进入到储值卡扣钱|退款==========");

                #region 储值卡交易动作

                double cashCardTotalMoney = 0;

                #region 获取储值卡的总金额并组装储值卡参数

                foreach (CashCardPayment cashCard in data.CashCards)
                {
                    cashCardTotalMoney = cashCardTotalMoney + cashCard.PayMoney;
                }
                LogHelper.Debug(" 储值卡的总金额为cashCardTotalMoney：" + cashCardTotalMoney);
                #endregion

                //获取储值卡交易时间戳
                DateTime start = DateTime.Now;

                //调用方法并返回flag
                var results = CrmService.CrmTrans.CrmTransfer.PrepareTransCashCardPayment(out msg, out cashCardTransId, out double money, data, data.PosId);
                // When the prepare step fails, msg keeps CRM's own text, unlike the coupon trades,
                // which replace it with a fixed message.
                cashCardFlag = results ? 0 : 1;
                LogHelper.Debug("储值卡预提交返回标志casdCardFlag：" + results);

                // Example: two cards paying 30 and 20 give cashCardTotalMoney 50, which
                // WriteCancelFile stores in VAL2 as 50 * 100 rounded by CommonUtils.RoundMoney,
                // and which the confirm call then sends as 50.
                if (cashCardFlag == 0)
                {
                    //预提交成功，写冲正表
                    bool writeCrm = WriteCancelFile(data.PosId, Convert.ToInt32(CrmCancelType.CardCash), data.BillId, cashCardTransId, cashCardTotalMoney, out msg);

                    if (!writeCrm)
                    {
                        Cancel(data.PosId, Convert.ToInt32(CrmCancelType.CardCash), cashCardTransId, data.ServerBillId, cashCardTotalMoney, data.BillId, out msg);
                        LogHelper.Debug("储值卡预提交成功写CRMJYBZ失败！");
                        cashCardFlag = 1;
                    }
                    else
                    {
                        int cashFlag = CrmService.CrmTrans.CrmTransfer.ConfirmTransCashCardPayment(out msg, cashCardTransId, data.ServerBillId, cashCardTotalMoney, data.PosId) ? 0 : 1;



                        LogHelper.Debug("储值卡确认扣钱返回的标志cashFlag:" + (cashFlag == 0));

                        if (cashFlag != 0)
                        {

                            Cancel(data.PosId, (int)CrmCancelType.CardCash, cashCardTransId, data.ServerBillId, cashCardTotalMoney, data.BillId, out msg);
                            msg = "CRM储值卡确认扣款失败！";
                            cashCardFlag = 1;
                        }
                        else
                        {
                            cashCardFlag = 0;
                        }
                    }

                }
                else
                {
                    cashCardFlag = 1;
                }
                #endregion
            }
            else
            {
                cashCardFlag = 0;
            }

            return cashCardFlag;
        }

        #endregion

        #region 销售 预提交和提交 至CRM

        /// <summary>
        /// prepareData is set to null first and built only after CRM accepts the prepare step, so a
        /// false return leaves it null.
        /// </summary>
        public static bool PrepareCheckOutRSaleBillToCrm(RPrepareCheckReq req, ref JsCrmReturnParamfromJmPrepareCheckOut prepareData, ref string msg)
        {
            msg = string.Empty;
            prepareData = null;

            CrmService.Data.CrmBeforeSaveData crmBeforeSaveData;
            // Request mapping runs outside the try, so an exception while converting payments
            // reaches the caller instead of becoming a false return.
            SaveSalePrepareCheckReqData(req, out crmBeforeSaveData);


            try
            {
                LogHelper.Info(" 预提交参数--crmBeforeSaveData==="
                + "CouponPaid:" + crmBeforeSaveData.CouponPaid
                + "===ServerBillId:" + crmBeforeSaveData.ServerBillId
                + "===MemberIdToReturnVoucher:" + crmBeforeSaveData.MemberIdToReturnVoucher
                + "===MemberIdToGrantVoucher" + crmBeforeSaveData.MemberIdToGrantVoucher);

                double billCent = 0;
                string payBackVipCode = "";
                bool needVipToOfferCoupon = false;
                bool needByCent = false;
                string offerCouponVipCode = "";
                List<OfferBackCoupon> offerBackCouponList = new List<OfferBackCoupon>();
                List<CouponPayback> payBackCouponList = new List<CouponPayback>();
                List<RSaleBillArticleCent> rsaleArticleCent = new List<RSaleBillArticleCent>();
                List<RSaleBillArticleCoupon> rsaleArticleCoupon = new List<RSaleBillArticleCoupon>();


                // When the helper fails, msg already holds the CRM reason, and pending reversals
                // for this bill have already been replayed inside it.
                bool flag = PrepareCheckOutRSaleBill(req, crmBeforeSaveData,
                    out msg, out billCent, out payBackVipCode, out needVipToOfferCoupon, out needByCent,
                    out offerCouponVipCode, out rsaleArticleCent, out rsaleArticleCoupon, out offerBackCouponList, out payBackCouponList);

                if (flag)
                {
                    prepareData = new JsCrmReturnParamfromJmPrepareCheckOut();
                    prepareData.BillCent = billCent;
                    prepareData.PayBackVipCode = payBackVipCode;
                    prepareData.NeedVipToOfferCoupon = needVipToOfferCoupon;
                    prepareData.NeedBuyCent = needByCent;
                    prepareData.OfferCouponVipCode = offerCouponVipCode;
                    prepareData.RSaleBillArticleCent = rsaleArticleCent;
                    prepareData.RSaleBillArticleCoupon = rsaleArticleCoupon;
                    prepareData.OfferBackCouponList = offerBackCouponList;
                    prepareData.PayBackCouponList = payBackCouponList;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // The exception text is placed before any text CRM had already left in msg.
                msg = "操作异常：" + ex.Message + msg;
                return false;
            }
            return true;
        }


        /// <summary>
        /// Turns till payments into CRM payment lines. On a return (ReturnFlag 1) every amount is
        /// forced negative, and otherwise positive, whatever sign the till sent. For example, 12.5
        /// or -12.5 becomes -12.5 on a return and 12.5 on a sale.
        /// </summary>
        private static void SaveSalePrepareCheckReqData(RPrepareCheckReq req, out CrmService.Data.CrmBeforeSaveData crmBeforeSaveData)
        {
            crmBeforeSaveData = new Data.CrmBeforeSaveData();
            List<RSaleBillPayment> rSaleBillPaymentList = new List<RSaleBillPayment>();
            foreach (RPayment payInfoItem in req.PayMents)
            {
                RSaleBillPayment rSaleBillPayment = new RSaleBillPayment();
                rSaleBillPayment.PayTypeCode = payInfoItem.Id.ToString();
                rSaleBillPayment.Jfbcbj = false;
                if (req.ReturnFlag == 1)
                {
                    rSaleBillPayment.PayMoney = -Math.Abs(MathUtils.MoneyToDouble(payInfoItem.PayedMoney));
                }
                else
                {
                    rSaleBillPayment.PayMoney = Math.Abs(MathUtils.MoneyToDouble(payInfoItem.PayedMoney));
                }
                // Only payments of type RPaymentType.Jfbcbj carry the Jfbcbj flag; every other
                // line keeps false.
                if (payInfoItem.PaymentType == (int)RPaymentType.Jfbcbj)
                {
                    rSaleBillPayment.Jfbcbj = true;
                }
                // The empty list created here is immediately replaced by the payment's own
                // ArticleShareList, so the line ends up with whatever that list is, including
                // null.
                if (rSaleBillPayment.ArticleShareList == null)
                {
                    rSaleBillPayment.ArticleShareList = new List<CrmService.Data.ArticleShare>();
                }
                rSaleBillPayment.ArticleShareList = payInfoItem.ArticleShareList;
                rSaleBillPaymentList.Add(rSaleBillPayment);
            }

            crmBeforeSaveData.PaymentList = rSaleBillPaymentList;
            // CouponPaid is fixed to false here. The voucher member ids and the CRM bill id are
            // copied straight from the request.
            crmBeforeSaveData.CouponPaid = false;
            crmBeforeSaveData.MemberIdToReturnVoucher = req.MemberIdToReturnVoucher;
            crmBeforeSaveData.MemberIdToGrantVoucher = req.MemberIdToGrantVoucher;
            crmBeforeSaveData.ServerBillId = req.CrmBillId;
        }

        /// <summary>
        /// All outputs get empty defaults before the CRM call, so on failure the caller receives
        /// empty lists rather than nulls.
        /// </summary>
        private static bool PrepareCheckOutRSaleBill(RPrepareCheckReq req, CrmService.Data.CrmBeforeSaveData crmBeforeSaveData, out string msg,
            out double billCent, out string payBackVipCode, out bool needVipToOfferCoupon, out bool needByCent,
            out string offerCouponVipCode, out List<RSaleBillArticleCent> articleCentList, out List<RSaleBillArticleCoupon> articleCouponList,
            out List<OfferBackCoupon> offerBackCouponList, out List<CouponPayback> payBackCouponList)
        {
            string title = "";
            billCent = 0;
            payBackVipCode = "";
            needVipToOfferCoupon = false;
            needByCent = false;
            offerCouponVipCode = string.Empty;
            offerBackCouponList = new List<OfferBackCoupon>();
            payBackCouponList = new List<CouponPayback>();
            articleCentList = new List<RSaleBillArticleCent>();
            articleCouponList = new List<RSaleBillArticleCoupon>();

            #region crm 预提交
            RSaleBillArticleCent[] rsaleArticleCentArr;
            RSaleBillArticleCoupon[] rsaleArticleCouponArr;
            OfferBackCoupon[] offerbackCouponArr;
            CouponPayback[] paybackCouponArr;

            // CRM prepares checkout for the server bill using the payment lines. It returns the
            // bill's points, whether a member is needed to grant or take back coupons, whether
            // points must be bought, and per-article points and coupons.
            var flag = CrmService.CrmTrans.CrmTransfer.PrepareCheckOutRSaleBill(out msg, out billCent, out needVipToOfferCoupon,
                                                                                  out payBackVipCode, out needByCent, out offerCouponVipCode,
                                                                                out rsaleArticleCentArr, out rsaleArticleCouponArr, out offerbackCouponArr,
                                                                                out paybackCouponArr, crmBeforeSaveData.ServerBillId,
                                                                                  crmBeforeSaveData.PaymentList.ToArray(), crmBeforeSaveData.CouponPaid, req.Sktno,
                                                                                  crmBeforeSaveData.MemberIdToReturnVoucher, crmBeforeSaveData.MemberIdToGrantVoucher, req.StoreId);



            LogHelper.Info(" PrepareCheckOutRSaleBillNew接口返回的--结果：" + flag, "");
            try
            {
                // On failure, every kind of reversal record for this bill is replayed through
                // CheckCRMJYBZIsExist, so card, coupon, return and coded-coupon trades already
                // recorded against it get reversed. Their results are ignored, and msg keeps the
                // CRM reason because their messages go into title.
                if (!flag)
                {
                    msg = "PrepareCheckOutRSaleBill接口返回为false,原因为：" + msg;
                    CheckCRMJYBZIsExist(req.Sktno, (int)CrmCancelType.CardCash, req.BillId, out title);//预提交失败，检查是否有储值卡冲正记录。如果有冲正报文，重新进行交易
                    CheckCRMJYBZIsExist(req.Sktno, (int)CrmCancelType.Coupon, req.BillId, out title);//预提交失败，检查有没有优惠券冲正记录。
                    CheckCRMJYBZIsExist(req.Sktno, (int)CrmCancelType.ReturnTrace, req.BillId, out title);//预提交失败 检查退货冲正报文
                    CheckCRMJYBZIsExist(req.Sktno, (int)CrmCancelType.CodeCoupon, req.BillId, out title);//预提交失败，检查是否有编码券冲正记录。如果有冲正报文，重新进行交易
                    return false;
                }
                else
                {
                    if (rsaleArticleCentArr != null)
                    {
                        articleCentList = rsaleArticleCentArr.ToList();
                    }

                    if (rsaleArticleCouponArr != null)
                    {
                        articleCouponList = rsaleArticleCouponArr.ToList();
                    }

                    if (offerbackCouponArr != null)
                    {
                        offerBackCouponList = offerbackCouponArr.ToList();
                    }

                    if (paybackCouponArr != null)
                    {
                        payBackCouponList = paybackCouponArr.ToList();
                    }

                    // For a return, a ReturnTrace record is written with the CRM bill id in the
                    // transaction-id slot and an amount of 0, and Cancel later hands that value to
                    // CancelRSaleBackBill. If the write fails, the return is reversed right away
                    // with transaction id -1.
                    if (req.ReturnFlag == 1)
                    {
                        if (!WriteCancelFile(req.Sktno, (int)Data.CrmCancelType.ReturnTrace, req.BillId, req.CrmBillId, 0, out msg))
                        {
                            Cancel(req.Sktno, (int)Data.CrmCancelType.ReturnTrace, -1, req.CrmBillId, 0, req.BillId, out msg);
                            msg = "写退货冲正记录失败，交易已经冲正！";
                            return false;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // An exception while handling the result triggers the same reversal replay as a
                // CRM refusal, but with the types in a different order.
                msg = "执行PrepareCheckOutRSaleBill出错:" + ex.Message;
                CheckCRMJYBZIsExist(req.Sktno, (int)CrmCancelType.CardCash, req.BillId, out title);//预提交失败，检查是否有储值卡冲正记录。如果有冲正报文，重新进行交易
                CheckCRMJYBZIsExist(req.Sktno, (int)CrmCancelType.ReturnTrace, req.BillId, out title);//预提交失败 检查退货冲正报文
                CheckCRMJYBZIsExist(req.Sktno, (int)CrmCancelType.Coupon, req.BillId, out title);//预提交失败，检查有没有优惠券冲正记录。
                CheckCRMJYBZIsExist(req.Sktno, (int)CrmCancelType.CodeCoupon, req.BillId, out title);//预提交失败，检查是否有编码券冲正记录。如果有冲正报文，重新进行交易

                return false;
            }

            #endregion
            return true;
        }

        /// <summary>
        /// res is replaced by a new object before the call. On failure the caller therefore gets an
        /// empty response together with CRM's msg, not its previous response.
        /// </summary>
        public static bool CheckoutToCrm(CheckoutToCrmReq req, ref JsCrmReturnParamFromCheckOut res, ref string msg)
        {
            msg = string.Empty;
            double billCent = 0;
            double vipCent = 0;
            double cent_bh = 0;         //本小票新增惠赠券赠送积分，用于终端打印本次积分使用
            double cent_cs = 0;
            string companyCent = string.Empty;
            OfferCoupon[] offerCouponsArr;
            CommonService.CrmData.SaleMoneyLeftWhenPromCalc[] saleMoneyLeftWhenPromCalcArr;
            LottoItem[] lottoItemArr;
            List<OfferCoupon> offerCouponListCheckoutTrans = new List<OfferCoupon>();
            List<CommonService.CrmData.SaleMoneyLeftWhenPromCalc> saleMoneyLeftWhenPromCalcListTrans = new List<CommonService.CrmData.SaleMoneyLeftWhenPromCalc>();
            List<LottoItem> lottoItemList = new List<LottoItem>();
            res = new JsCrmReturnParamFromCheckOut();
            try
            {
                List<CommonService.CrmData.CouponMoneyDeduSaleInfo> couponDeduSaleInfoList;
                // Final checkout of the server bill. CRM returns bill and member points, company
                // points as text, coupons granted, money left after promotion calculation, lottery
                // entries and coupon deduction details.
                bool flag = CrmService.CrmTrans.CrmTransfer.CheckOutRSaleBill(out msg, out billCent, out vipCent, out cent_bh,
                                                    out cent_cs, out companyCent, out offerCouponsArr, out saleMoneyLeftWhenPromCalcArr, out lottoItemArr,
                                                    out couponDeduSaleInfoList,
                                                    req.CrmBillId, req.Sktno, req.MemberIdToGrantVoucher, req.MemberNo, req.StoreId);
                if (flag)
                {
                    // Null arrays become empty lists, but couponDeduSaleInfoList is passed on
                    // exactly as CRM returned it, without a null check.
                    if (offerCouponsArr != null)
                    {
                        offerCouponListCheckoutTrans = offerCouponsArr.ToList();
                    }
                    if (saleMoneyLeftWhenPromCalcArr != null)
                    {
                        saleMoneyLeftWhenPromCalcListTrans = saleMoneyLeftWhenPromCalcArr.ToList();
                    }
                    if (lottoItemArr != null)
                    {
                        lottoItemList = lottoItemArr.ToList();
                    }
                    res.OfferCouponListCheckout = offerCouponListCheckoutTrans;

                    res.CrmSaleMoneyLeftWhenPromCalc = saleMoneyLeftWhenPromCalcListTrans;
                    res.Lottos = lottoItemList;
                    res.CouponDeduSaleInfoList = couponDeduSaleInfoList;
                    res.VipCent = vipCent;
                    res.BillCent = billCent;
                    res.CompanyCent = companyCent;
                    res.Cent_bh = cent_bh;
                    res.Cent_cs = cent_cs;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = "CRM 销售保存失败,异常:" + ex.ToString();
                return false;
            }
            return true;
        }
        #endregion

        #region 撤单暂时支持储值卡、优惠券、退货、编码券
 /// <summary>
        /// 检查冲正记录（储值卡、优惠券）并实施冲正 业务涉及------【Sx92cb148c~S7553f29e】
        /// </summary>
        /// <param name="sktno">收款台号</param>
        /// <param name="type">0代表储值卡冲正；1代表优惠券冲正：5代表退货报文冲正；8代表编码券冲正</param>
        /// <param name="jlbh">小票号</param>
        /// <param name="msg">错误信息</param>
        /// <returns></returns>
        public static bool CheckCRMJYBZIsExist(string sktno, int type, long jlbh, out string msg)
        {
            // First marks this bill's records of the given type with status 2. It then reads the
            // first status-2 record of that type for the till and reverses it with Cancel, which
            // deletes the record once CRM accepts. When no record is found, transId stays 0 and
            // the method counts that as success.
            msg = "";
            try
            {
                int billId = 0;
                int transId = 0;
                double money = 0;
                LogHelper.Debug("方法名【CancelMoneyCardOrReturnGoods】 入参：jlbh=" + jlbh + " 类型type=" + type);

                // Zero updated rows is not an error here; only -1, which UpdateStatus returns when
                // the update throws, makes this method return false.
                int updatedCount = UpdateStatus(null, sktno, type, jlbh, 2, out msg);


                if (updatedCount != -1)
                {
                    // ReadTrans filters only by till, type and status, not by bill number, so it
                    // may return a status-2 record of the same type that belongs to another bill.
                    // Cancel then deletes by that record's own bill number.
                    bool readTransFlag = ReadTrans(sktno, type, out billId, out transId, out money, out msg);



                    LogHelper.Debug("  方法【ReadTrans】返回flag=" + readTransFlag + "    transId =" + transId + "  billId = " + billId + "  money(元为单位)=" + money + "  msg=" + msg);
                    // transId 0 is ReadTrans's default when no row matches, so this check treats
                    // 'nothing to reverse' as success before readTransFlag is looked at.
                    if (transId == 0) return true;
                    if (readTransFlag)
                    {
                        LogHelper.Debug(" 存在冲正记录！  readTransFlag:" + readTransFlag);
                        // The record's VAL1 is passed as both transaction id and CRM bill id. Card
                        // and coupon reversals use the first, and return reversals use the second,
                        // which for ReturnTrace records is the CRM bill id stored by
                        // PrepareCheckOutRSaleBill.
                        if (!Cancel(sktno, type, transId, transId, money, billId, out msg))
                        {
                            return false;

                        }
                    }
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                msg = "CRM报错: " + ex.Message.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// 如果只有冲正报文，而没有其他报文提示，只发起冲正交易，不提示：
        /// </summary>
        /// <returns></returns>
        public static bool CheckCRMJYBZIsExist1(string sktno, int type, out string msg)
        {
            // Works from the till and type alone: it reads the first status-2 record, marks that
            // record's bill with status 2 again and reverses it. Because ReadTrans only sees
            // status-2 rows, records still at status 0 are not touched here.
            msg = "";
            try
            {
                int billId = 0;
                int transId = 0;
                double money = 0;
                LogHelper.Debug("方法名【CheckCRMJYBZIsExist1】 入参：sktno=" + sktno + " 类型type=" + type);


                bool readTransFlag = ReadTrans(sktno, type, out billId, out transId, out money, out msg);



                LogHelper.Debug("  方法【ReadTrans】返回flag=" + readTransFlag + "    transId =" + transId + "  billId = " + billId + "  money(元为单位)=" + money + "  msg=" + msg);
                if (transId == 0) return true;
                if (readTransFlag)
                {

                    // If the update throws, the reversal is skipped and the method still returns
                    // true, with the error left in msg.
                    int updatedCount = UpdateStatus(null, sktno, type, billId, 2, out msg);
                    if (updatedCount != -1)
                    {
                        LogHelper.Debug(" 存在冲正记录！  readTransFlag:" + readTransFlag);
                        if (!Cancel(sktno, type, transId, transId, money, billId, out msg))
                        {
                            return false;

                        }
                    }



                }
                else
                {
                    return true;
                }


            }
            catch (Exception ex)
            {
                msg = "CRM报错: " + ex.Message.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// 更新CRMJYBZ备注状态
        /// </summary>
        /// <param name="_dataProvider">数据库操作对象</param>
        /// <param name="sktno">收款台号</param>
        /// <param name="type">0代表储值卡冲正；1代表优惠券冲正 5代表退货报文 8代表编码券冲正</param>
        /// <param name="jlbh">本次销售小票流水号</param>
        /// <param name="status">状态</param>
        /// <param name="msg">执行结果记录信息</param>
        /// <returns>更新的记录数，-1代表异常</returns>
        public static int UpdateStatus(IDataProvider _dataProvider, string sktno, int type, long jlbh, int status, out string msg)
        {

            // Oracle receives the bill number as an int parameter and other databases as text, the
            // same split that DeleteCancel and WriteCancelFile use for the JLBH column.
            msg = "";
            int res = 0;
            string jlbhstr = jlbh + "";
            StringBuilder sbSql = new StringBuilder();

            try
            {
                sbSql.Length = 0;
                sbSql.Append(" update CRMJYBZ set STATUS = :STATUS  where SKTNO = :SKTNO and JLBH= :JLBH ");
                sbSql.Append(" and CRMJYLX= :CRMJYLX");
                object param = new object();
                if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.Oracle)
                {
                    param = new
                    {
                        SKTNO = sktno,
                        STATUS = status,
                        JLBH = (int)jlbh,
                        CRMJYLX = type
                    };
                }
                else
                {
                    param = new
                    {
                        SKTNO = sktno,
                        STATUS = status,
                        JLBH = jlbhstr,
                        CRMJYLX = type
                    };
                }
                // Without a provider the update runs in its own transaction; with one, it joins
                // the caller's work on that provider. Every call in this class passes null.
                if (_dataProvider == null)
                    res = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), param);
                else
                    res = DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), param);

            }
            catch (Exception ex)
            {
                msg = "更新备注表状态异常: " + ex.Message.ToString();
                LogHelper.Info("状态失败" + ex.Message, "");
                return -1;
            }

            return res;//成功更新到备注表

        }
        /// <summary>
        /// 进入方法前检查CRMJYBZ备注表是否有需要冲正的报文
        /// </summary>
        /// <param name="msg">返回信息</param> 
        /// <returns>true 存在冲正报文  false代表不存在冲正报文或查询异常</returns>
        public static bool ReadTrans(string sktno, int type, out int billId, out int transId, out double money, out string msg)
        {
            // The defaults are billId -1, transId 0 and money 0. Callers read transId 0 as
            // 'nothing to reverse', which is exactly what these defaults give when no row matches
            // or the query throws.
            billId = -1;
            transId = 0;
            money = 0;
            msg = "";
            StringBuilder sbSql = new StringBuilder();
            try
            {
                object param = new object();
                // Only rows already flagged with status 2 are returned. Rows written by
                // WriteCancelFile start at status 0 and stay invisible here until UpdateStatus
                // flags them.
                sbSql.Append(" select JLBH,VAL1,VAL2 from CRMJYBZ where SKTNO= :SKTNO and CRMJYLX= :CRMJYLX and STATUS= :STATUS");
                param = new
                {
                    SKTNO = sktno,
                    CRMJYLX = type,
                    STATUS = 2,
                };

                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), param);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Only the first row is used. VAL1 holds the CRM transaction id and VAL2 the
                    // amount in hundredths, which is converted back with CommonUtils.MoneyToDouble
                    // and logged as yuan.
                    billId = DbUtils.GetInt(dt.Rows[0]["JLBH"]);
                    transId = DbUtils.GetInt(dt.Rows[0]["VAL1"]);
                    int moneyInt = DbUtils.GetInt(dt.Rows[0]["VAL2"]);
                    money = CommonUtils.MoneyToDouble(moneyInt);
                }
                else
                {
                    msg = "无冲正记录";
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("查询冲正记录异常，" + ex.Message, "");
                msg = "查询冲正记录异常，" + ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// CRM储值卡支付、优惠券支付、退货冲正方法
        /// </summary>
        /// <param name="sktno"></param>
        /// <param name="type"></param>
        /// <param name="transId"></param>
        /// <param name="crmBillId"></param>
        /// <param name="transMoney"></param>
        /// <param name="jlbh"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public static bool Cancel(string sktno, int type, int transId, int crmBillId, double transMoney, long jlbh, out string error)
        {
            // Each supported type calls its own CRM reversal and, on success, deletes this bill's
            // CRMJYBZ rows of that type. A type matching none of the branches does nothing and
            // returns true. DeleteCancel's result is not checked, so a reversal CRM accepted
            // counts as success even if the row remains.
            error = string.Empty;
            try
            {
                LogHelper.Debug("  向crm发起冲正的入参：jlbh=" + jlbh + " 冲正类型type=" + type + "  trandsId = " + transId + "   crmBillId = " + crmBillId + "   transMoney = " + transMoney + "   jlbh = " + jlbh);
                if (type == (int)CrmCancelType.CardCash)
                {
                    // Card and coupon reversals pass 0 in place of a CRM bill id, along with the
                    // amount in yuan as recorded.
                    if (!CrmTransfer.CancelTransCashCardPayment(out error, transId, 0, transMoney, sktno))	//储值卡冲正
                    {
                        return false;
                    }
                    LogHelper.Debug("向crm发起储值卡冲正【CancelTransCashCardPayment】成功");
                    DeleteCancel(null, sktno, type, jlbh);//清除含有type类型的记录 通道删除法

                }
                else if (type == (int)CrmCancelType.Coupon)
                {
                    if (!CrmTransfer.CancelTransCouponPayment(out error, transId, 0, transMoney, sktno))	//优惠券冲正
                    {
                        return false;
                    }
                    LogHelper.Debug("向crm发起优惠券冲正【CancelTransCouponPayment】成功");
                    DeleteCancel(null, sktno, type, jlbh);//清除含有type类型的记录 通道删除法
                }
                else if (type == (int)CrmCancelType.ReturnTrace)
                {

                    // A return reversal needs no transaction id or amount, only the CRM bill id,
                    // the local bill number and the till.
                    if (!CrmTransfer.CancelRSaleBackBill(out error, crmBillId, jlbh, sktno))	//退货冲正
                    {
                        return false;
                    }
                    LogHelper.Debug("向crm发起退货冲正【CancelRSaleBackBill】成功");
                    DeleteCancel(null, sktno, type, jlbh);//清除含有type类型的记录 通道删除法

                }
                //冲正编码券
                else if (type == (int)CrmCancelType.CodeCoupon)
                {
                    if (!CrmService.CrmTrans.CrmTransfer.CancelTransCashCardPayment(out error, transId, 0, transMoney, sktno))
                    {
                        return false;
                    }
                    else
                    {
                        LogHelper.Debug("向crm发起编码券冲正【CancelTransCashCardPayment】成功");
                        DeleteCancel(null, sktno, type, jlbh);//清除含有type类型的记录 通道删除法                        
                    }

                }
            }
            catch (Exception ex)
            {
                error = "Cancel 异常:" + ex ;
                return false;
            }

            return true;
        }
        /// <summary>
        /// 删除冲正记录
        /// </summary>
        /// <param name="_dataProvider">数据库操作对象</param>
        /// <param name="sktno">收款台号</param>
        /// <param name="type">0代表储值卡冲正；1代表优惠券冲正 5代表退货冲正 8代表编码券编码券冲正</param>
        /// <param name="jlbh">小票单号</param>
        /// <returns>int类型 -1,代表删除备注表出错 1代表找到需要冲正的记录，0代表没有需要冲正的记录</returns>
        public static int DeleteCancel(IDataProvider _dataProvider, string sktno, int type, long jlbh)
        {
            // Looks up matching rows first and deletes only when some exist. It returns the delete
            // count, 0 when nothing matched, or -1 when an exception occurs.
            string title = "";
            int res = -1;
            string jlbhstr = jlbh + "";
            try
            {
                StringBuilder sbSql = new StringBuilder();
                object param = new object();

                sbSql.Length = 0;
                sbSql.Append(" select JLBH,VAL1,VAL2 from CRMJYBZ where SKTNO= :SKTNO and JLBH=:JLBH ");
                // A negative type drops the CRMJYLX filter from both the select and the delete, so
                // every record of the bill on that till is removed regardless of type.
                if (type >= 0)
                {
                    sbSql.Append(" AND CRMJYLX= :CRMJYLX");
                }
                if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.Oracle)
                {
                    param = new
                    {
                        SKTNO = sktno,
                        CRMJYLX = type,
                        JLBH = (int)jlbh
                    };
                }
                else
                {
                    param = new
                    {
                        SKTNO = sktno,
                        CRMJYLX = type,
                        JLBH = jlbhstr
                    };
                }

                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), param);
                if (dt != null && dt.Rows.Count > 0)
                {
                    sbSql.Length = 0;
                    sbSql.Append("delete from CRMJYBZ where SKTNO = :SKTNO AND JLBH = :JLBH ");
                    if (type >= 0)
                    {
                        sbSql.Append(" AND CRMJYLX= :CRMJYLX");
                    }
                    if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.Oracle)
                    {
                        param = new
                        {
                            SKTNO = sktno,
                            CRMJYLX = type,
                            JLBH = (int)jlbh
                        };
                    }
                    else
                    {
                        param = new
                        {
                            SKTNO = sktno,
                            CRMJYLX = type,
                            JLBH = jlbhstr
                        };
                    }
                    if (_dataProvider == null)
                        res = DbHelper.DeleteSqlWithTran(sbSql.ToString(), param);
                    else
                        res = DbHelper.DeleteSql(_dataProvider, sbSql.ToString(), param);

                    LogHelper.Debug(" 删除冲正记录返回DBRes：" + res);
                }
                else//没有需要冲正的记录
                {
                    res = 0;
                    LogHelper.Debug(" 没有查到需要冲正的记录");
                }

            }
            catch (Exception ex)
            {
                // On an exception res is returned as it stands, -1 unless the delete had already
                // set it. The error text is neither logged nor returned.
                title = "删除备注表出错: " + ex.Message.ToString();
                return res;
            }


            return res;

        }


        /// <summary>
        /// 写冲正表（支持储值卡、优惠券、退货CRM交易）
        /// </summary>
        /// <param name="sktno">收款台号</param>
        /// <param name="type">0代表储值卡冲正；1代表优惠券冲正 5代表退货冲正 8代表编码券冲正</param>
        /// <param name="jlbh">小票单号</param>
        /// <param name="transId">返回CRM交易编号</param>
        /// <param name="money">交易金额，单位：元</param>
        /// <param name="msg">返回交易结果</param>
        /// <returns></returns>
        public static bool WriteCancelFile(string sktno, int type, long jlbh, int transId, double money, out string msg)
        {
            // Stores a reversal record for one CRM trade: VAL1 holds the transaction id (or the
            // CRM bill id for returns), VAL2 the amount in hundredths, and STATUS 0. For example,
            // 12.34 yuan is multiplied to 1234 and rounded by CommonUtils.RoundMoney before the
            // insert.
            msg = string.Empty;
            StringBuilder sbSql = new StringBuilder();
            int affectedRows = -1;
            int moneyInt = CommonUtils.RoundMoney(money * 100);
            string jlbhs = jlbh + "";
            try
            {
                object param = new object();
                sbSql.Length = 0;
                // The Oracle statement also sets FWID to 0 and binds JLBH as int; the other
                // statement leaves FWID out and binds JLBH as text.
                if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.Oracle)
                {
                    sbSql.Append("insert into CRMJYBZ(SKTNO,CRMJYLX,JLBH,VAL1,VAL2,STATUS,FWID)");
                    sbSql.Append("values(:SKTNO,:CRMJYLX,:JLBH,:VAL1,:VAL2,:STATUS,:FWID)");

                    param = new
                    {
                        SKTNO = sktno,
                        CRMJYLX = type,
                        JLBH = (int)jlbh,
                        VAL1 = transId,
                        VAL2 = moneyInt,
                        STATUS = 0,
                        FWID = 0
                    };
                }
                else
                {
                    sbSql.Append("insert into CRMJYBZ(SKTNO,CRMJYLX,JLBH,VAL1,VAL2,STATUS)");
                    sbSql.Append("values(:SKTNO,:CRMJYLX,:JLBH,:VAL1,:VAL2,:STATUS)");

                    param = new
                    {
                        SKTNO = sktno,
                        CRMJYLX = type,
                        JLBH = jlbhs,
                        VAL1 = transId,
                        VAL2 = moneyInt,
                        STATUS = 0
                    };
                }

                affectedRows = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), param);
                LogHelper.Debug("插入交易备注返回结果：" + affectedRows);
                // Exactly one inserted row counts as success. Any other count, or an exception,
                // returns false, and the trace callers then reverse the prepared trade.
                if (affectedRows != 1)
                {
                    msg = "保存冲正记录失败！";
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = "保存冲正记录异常，" + ex.Message;
                LogHelper.Debug("插入交易备注异常：" + ex.Message);
                return false;
            }
            return true;
        }
        #endregion

        #region 惠赠券模块

        #region 储值卡、会员礼品兑换接口
        /// <summary>
        /// 兑换会员礼品
        /// </summary>
        /// <param name="req"></param>
        /// <param name="res"></param>
        /// <param name="type">01:储值卡支付 02，礼品兑换 03，积分兑换</param>
        /// <param name="status">插入时为1；确认成功更新为2</param>
        /// <param name="msg"></param>
        /// <returns>False:失败；True：成功</returns>
        public static bool WriteExchangeGiftJL(P_ExchangeGift req, R_ExchangeGift res, string type, int status, out MsgInfo msg)
        {
            // Writes one EXCHANGEGIFT_CRM row per gift inside a single transaction on a new POS
            // provider, so either every gift is recorded or none is. An empty gift list commits
            // nothing and still returns true.
            msg=null;
            IDataProvider _dataProvider = DbHelper.PosProvider();//创建数据库操作对象
            StringBuilder sbSql = new StringBuilder();
            int affectedRows = -1;
            // An empty time in the request is filled with the current local time as text, which
            // also changes the caller's request object.
            if (string.IsNullOrEmpty(req.sj))
            {
                req.sj = DateTime.Now.ToString();
            }
           
            try
            {
                DbHelper.BeginTransaction(_dataProvider);//开启事务
                object param = new object();
                foreach (GiftItem item in req.giftList){
                    sbSql.Length = 0;
                    sbSql.Append("insert into EXCHANGEGIFT_CRM(MEMBER_ID,STORE_CODE,POS_ID,PERSON_ID,PERSON_NAME,INX,GIFT_ID,GIFT_NAME,CRM_BILL_ID,TOTAL_DEC_POINTS,VALID_POINTS,TYPE,SJ,STATUS) ");
                    sbSql.Append("values(:MEMBER_ID,:STORE_CODE,:POS_ID,:PERSON_ID,:PERSON_NAME,:INX,:GIFT_ID,:GIFT_NAME,:CRM_BILL_ID,:TOTAL_DEC_POINTS,:VALID_POINTS,:TYPE,:SJ,:STATUS)");
                    // Member, store, till and cashier come from the request; the CRM bill id and
                    // point totals come from CRM's response. Every row of one exchange repeats the
                    // same bill id and totals.
                    param = new
                    {
                        MEMBER_ID = req.member_id,
                        STORE_CODE = req.store_code,
                        POS_ID = req.pos_id,
                        PERSON_ID = req.person_id,
                        PERSON_NAME =req.person_name,
                        INX = item.inx,
		                GIFT_ID = item.gift_id,
                        GIFT_NAME = item.gift_name,
                        CRM_BILL_ID = res.crm_bill_id,
                        TOTAL_DEC_POINTS = res.total_dec_points,
                        VALID_POINTS = res.valid_points,
                        TYPE = type,
                        SJ = req.sj,
                        STATUS = status
                    };
                    affectedRows = DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), param);
                    if (affectedRows != 1)
                    {
                        msg = ErrorMsg.E2001("插入EXCHANGEGIFT_CRM失败");
                        // The first insert not reported as exactly one row rolls back every row
                        // already written for this exchange.
                        DbHelper.RollBackTransaction(_dataProvider);//回滚事务
                        return false;
                    }
                }
                DbHelper.CommitTransaction(_dataProvider);//提交事务
            }
            catch (Exception ex)
            {
                msg = ErrorMsg.E2001("插入EXCHANGEGIFT_CRM失败");
                DbHelper.RollBackTransaction(_dataProvider);//回滚事务
                LogHelper.Info("插入EXCHANGEGIFT_CRM失败：" + ex.Message, "");
                return false;
            }
            return true;
        }
        #endregion

        #region 储值卡充值接口
        /// <summary>
        /// 储值卡充值
        /// </summary>
        /// <returns></returns>
        public static bool WriteCZKSaveMoneyJL(P_CZKSaveMoney req, R_CZKSaveMoney res, out MsgInfo msg)
        {
            // Writes the top-up header into CZKSAVEMONEY and one CZKSAVEMONEY_PAYMENT row per
            // payment, all under CRM's jlbh from res and inside one transaction, so the header and
            // its payments are saved or discarded together.
            msg = null;
            IDataProvider _dataProvider = DbHelper.PosProvider();//创建数据库操作对象
            StringBuilder sbSql = new StringBuilder();
            int affectedRows = -1;

            try
            {
                DbHelper.BeginTransaction(_dataProvider);//开启事务
                object param = new object();
                sbSql.Length = 0;
                sbSql.Append("insert into CZKSAVEMONEY(JLBH,MEMBER_ID,FDBH,SKTNO,PERSON_CODE,SJ,CKJE,YE,MDDM) ");
                sbSql.Append("values(:JLBH,:MEMBER_ID,:FDBH,:SKTNO,:PERSON_CODE,:SJ,:CKJE,:YE,:MDDM)");
                // The record time is the current local time rather than a value from the request,
                // and the balance YE comes from CRM's response.
                param = new
                {
                    JLBH = res.jlbh,
                    MEMBER_ID = req.member_id,
                    FDBH = req.store_code,
                    SKTNO = req.pos_id,
                    PERSON_CODE = req.personCode,
                    SJ = DateTime.Now,
                    CKJE = req.ckje,
                    YE = res.ye,
                    MDDM = req.mddm,
                };
                affectedRows = DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), param);
                if (affectedRows != 1)
                {
                    msg = ErrorMsg.E2001("插入CZKSaveMoney失败");
                    DbHelper.RollBackTransaction(_dataProvider);//回滚事务
                    return false;
                }
                // Payment rows reuse the header's JLBH, store and MDDM, so they can be joined back
                // to the header row written above.
                foreach (Payitem item in req.payList)
                {
                    sbSql.Length = 0;
                    sbSql.Append("insert into CZKSAVEMONEY_PAYMENT(JLBH,INX,CODE,JE,BJ_YHK,FDBH,MDDM) ");
                    sbSql.Append("values(:JLBH,:INX,:CODE,:JE,:BJ_YHK,:FDBH,:MDDM)");
                    param = new
                    {
                        JLBH = res.jlbh,
                        INX = item.inx,
                        CODE = item.code,
                        JE = item.amount,
                        BJ_YHK=item.bj_yhk,
                        FDBH = req.store_code,
                        MDDM = req.mddm,
                    };
                    affectedRows = DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), param);
                    if (affectedRows != 1)
                    {
                        msg = ErrorMsg.E2001("插入CZKSaveMoney_PAYMENT失败");
                        DbHelper.RollBackTransaction(_dataProvider);//回滚事务
                        return false;
                    }
                }
                DbHelper.CommitTransaction(_dataProvider);//提交事务
            }
            catch (Exception ex)
            {
                msg = ErrorMsg.E2001("插入CZKSaveMoney失败");
                DbHelper.RollBackTransaction(_dataProvider);//回滚事务
                LogHelper.Info("插入CZKSaveMoney失败：" + ex.Message, "");
                return false;
            }
            return true;
        }
        #endregion

        #region 储值卡转储接口

        /// <summary>
        /// 储值卡转储
        /// </summary>
        /// <returns></returns>
        public static bool WriteCZKDumpJL(P_CZKDump req, R_CZKDump res, out MsgInfo msg)
        {
            // Records one transfer in CZKDUMP inside its own transaction. The amount comes from
            // CRM's response, the two member ids from the request, and the time is the current
            // local time.
            msg = null;
            IDataProvider _dataProvider = DbHelper.PosProvider();//创建数据库操作对象
            StringBuilder sbSql = new StringBuilder();
            int affectedRows = -1;

            try
            {
                DbHelper.BeginTransaction(_dataProvider);//开启事务
                object param = new object();
                sbSql.Length = 0;
                sbSql.Append("insert into CZKDUMP(MDDM,FDBH,SKTNO,PERSON_CODE,SJ,MEMBERID_FROM,MEMBERID_TO,JE) ");
                sbSql.Append("values(:MDDM,:FDBH,:SKTNO,:PERSON_CODE,:SJ,:MEMBERID_FROM,:MEMBERID_TO,:JE)");
                param = new
                {
                    MDDM = req.mddm,
                    FDBH = req.store_code,
                    SKTNO = req.pos_id,
                    PERSON_CODE = req.personCode,
                    SJ = DateTime.Now,
                    MEMBERID_FROM = req.memberid_from,
                    MEMBERID_TO = req.memberid_to,
                    JE = res.je,
                };
                affectedRows = DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), param);
                if (affectedRows != 1)
                {
                    // The two messages differ only by suffix: 1 marks an unexpected row count and
                    // 2 an exception.
                    msg = ErrorMsg.E2001("插入CZKDump失败1");
                    DbHelper.RollBackTransaction(_dataProvider);//回滚事务
                    return false;
                }
                DbHelper.CommitTransaction(_dataProvider);//提交事务

            }
            catch (Exception ex)
            {
                msg = ErrorMsg.E2001("插入CZKDump失败2");
                DbHelper.RollBackTransaction(_dataProvider);//回滚事务
                LogHelper.Info("插入CZKDump失败：" + ex.Message, "");
                return false;
            }
            return true;
        }
        #endregion

        #region 兑换会员礼品表修改状态接口
        /// <summary>
        /// 兑换会员礼品
        /// </summary>
        /// <param name="sktno"></param>
        /// <param name="storeCode"></param>
        /// <param name="crmbillid"></param>
        /// <param name="type">01:储值卡支付 02，礼品兑换 03，积分兑换</param>
        /// <param name="status">插入时为1；确认成功更新为2</param>
        /// <returns>False:失败；True：成功</returns>
        public static bool UpdateEXCHANGEGIFT_CRM(string sktno, string storeCode, string crmbillid, string type, int status, out MsgInfo msg)
        {
            // Updates every gift row of one CRM bill for the given till, store and type, skipping
            // rows already at status 2. When no row matches, for example because all of them are
            // already at status 2, the method reports failure.
            msg = null;
            StringBuilder sbSql = new StringBuilder();
            int affectedRows = -1;
            try
            {
                object param = new object();
                sbSql.Length = 0;
                sbSql.Append(" update EXCHANGEGIFT_CRM set STATUS=:STATUS ");
                sbSql.Append(" where POS_ID=:POS_ID");
                sbSql.Append(" AND STORE_CODE=:STORE_CODE");
                sbSql.Append(" AND CRM_BILL_ID=:CRM_BILL_ID");
                sbSql.Append(" AND TYPE=:TYPE");
                sbSql.Append(" AND STATUS<>2");
                param = new
                {
                    STATUS = status,
                    STORE_CODE = storeCode,
                    POS_ID = sktno,
                    CRM_BILL_ID = crmbillid,
                    TYPE = type,
                };
                // Runs in its own transaction, and any count of one or more is success, since one
                // exchange can have several gift rows.
                affectedRows = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), param);
                if (affectedRows < 1)
                {
                    msg = ErrorMsg.E2001("更新EXCHANGEGIFT_CRM失败");
                    return false;//失败
                }
            }
            catch (Exception ex)
            {
                msg = ErrorMsg.E2001("更新EXCHANGEGIFT_CRM失败");
                LogHelper.Info("更新EXCHANGEGIFT_CRM失败：" + ex.Message, "");
                return false;//失败
            }
            return true;
        }
        #endregion

        #endregion

        #region 券交易相关

        #region 查询钱买券

        /// <summary>
        /// 查询钱买券
        /// </summary>
        /// <param name="req"></param>
        /// <param name="res"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool QueryMoneyToBuyVoucher(QueryMoneyToVoucherRequest req, ref QueryMoneyToVoucherResponse res, ref MsgInfo message)
        {
            string title = string.Empty;
            string name = "查询钱买券";
            int jlbh = -1;
            if (req == null)
            {
                message = ErrorMsg.E2001("QueryMoneyToBuyVoucher", "请求参数缺失");
                return false;
            }
            if (string.IsNullOrEmpty(req.sktno))
            {
                message = ErrorMsg.E2001("收款台无效");
                return false;
            }
            // Only types 0 and 1 are accepted; the track data and the old till and bill numbers go
            // to CRM as given.
            if (req.type != 0 && req.type != 1)
            {
                message = ErrorMsg.E2001("类型无效");
                return false;
            }
            double cashMoney = 0;
            string member_code = string.Empty;
            message = new MsgInfo();
            try
            {
                // CRM replaces res through the out argument, so the instance created just before
                // the call is discarded once CRM assigns its own.
                res = new QueryMoneyToVoucherResponse();
                bool flag = CrmTransfer.QueryMoneyToBuyVoucher(out title, out res,
                            req.type, req.track_data,
                            req.old_sktno, req.old_jlbh,
                             req.sktno);
                if (flag)
                {
                    message.msg = name + "成功！";

                }
                else
                {
                    message.msg = name + "失败" + title;
                    message.code = "02";
                    return false;
                }
            }
            catch (Exception ex)
            {
                message.msg = "【" + name + "】CRM前置机错误:" + title + ex.ToString();
                message.code = "02";
                return false;
            }
            return true;
        }
        #endregion

        #region 预提交（或者说预计算）取消钱买券

        /// <summary>
        /// 预提交（或者说预计算）取消钱买券
        /// </summary>
        /// <param name="req"></param>
        /// <param name="res"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool PrepareMoneyToBuyVoucher(PrepareMoneyToVoucherRequest req, ref PrepareMoneyToVoucherResponse res, ref MsgInfo message)
        {
            // First of two steps. CRM returns a server transaction id, and the commit and cancel
            // methods below reject any request that carries 0 for it.
            string title = string.Empty;
            string name = "预提交钱买券";
            int jlbh = -1;
            if (req == null)
            {
                message = ErrorMsg.E2001(name, "请求参数缺失");
                return false;
            }
            if (string.IsNullOrEmpty(req.sktno))
            {
                message = ErrorMsg.E2001("收款台无效");
                return false;
            }
            // The card list must hold at least one entry; the whole request object is then handed
            // to CRM together with the till number.
            if (req.card_list == null || req.card_list.Count == 0)
            {
                message = ErrorMsg.E2001("券列表为空");
                return false;
            }
            int server_transaction_id = 0;
            message = new MsgInfo();
            try
            {
                res = new PrepareMoneyToVoucherResponse();
                bool flag = CrmTransfer.PrepareCancelMoneyToVoucher(out title,
                    out server_transaction_id,
                     req, req.sktno);

                if (flag)
                {
                    res.server_transaction_id = server_transaction_id;
                    message.msg = name + "成功！";
                }
                else
                {
                    message.msg = name + "失败" + title;
                    message.code = "02";
                    return false;
                }
            }
            catch (Exception ex)
            {
                message.msg = "【" + name + "】CRM前置机错误:" + title + ex.ToString();
                message.code = "02";
                return false;
            }
            return true;
        }
        #endregion
        #region  提交/撤销  取消钱买券

        /// <summary>
        /// 提交取消钱买券
        /// </summary>
        /// <param name="req"></param>
        /// <param name="res"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool CommitMoneyToBuyVoucher(P_CommitMoneyToVoucher req, ref R_CommitMoneyToVoucher res, ref MsgInfo message)
        {
            // Uses the same CRM call as CancelMoneyToBuyVoucher, differing only in the action text
            // "confirm".
            string title = string.Empty;
            string name = "提交取消钱买券";
            int jlbh = -1;
            if (req == null)
            {
                message = ErrorMsg.E2001(name, "请求参数缺失");
                return false;
            }
            if (string.IsNullOrEmpty(req.sktno))
            {
                message = ErrorMsg.E2001("收款台无效");
                return false;
            }
            if (req.server_transaction_id == 0)
            {
                message = ErrorMsg.E2001("server_transaction_id不允许为空");
                return false;
            }
            int server_transaction_id = 0;
            message = new MsgInfo();
            try
            {
                res = new R_CommitMoneyToVoucher();
                List<R_CommitMoneyToVoucherItem> article_list = new List<R_CommitMoneyToVoucherItem>();
                string status_before_perform;
                // The total arrives in the request's money form and is converted with
                // CommonUtils.MoneyToDouble before being sent.
                double total_amount_money = CommonUtils.MoneyToDouble(req.total_amount);
                bool flag = CrmTransfer.CommitCancelMoneyToVoucher(out title,
                    out article_list,
                    out status_before_perform
                   , req.server_transaction_id, total_amount_money, "confirm",
                     req.sktno);

                if (flag)
                {
                    // CRM reports the transaction's status before this action and the affected
                    // articles, and both are copied into res.
                    res.status_before_perform = status_before_perform;
                    res.article_list = article_list;
                    message.msg = name + "成功！";
                }
                else
                {
                    message.msg = name + "失败" + title;
                    message.code = "02";
                    return false;
                }
            }
            catch (Exception ex)
            {
                message.msg = "【" + name + "】CRM前置机错误:" + title + ex.ToString();
                message.code = "02";
                return false;
            }
            return true;
        }
        /// <summary>
        /// 撤销提交取消钱买券
        /// </summary>
        /// <param name="req"></param>
        /// <param name="res"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool CancelMoneyToBuyVoucher(P_CommitMoneyToVoucher req, ref R_CommitMoneyToVoucher res, ref MsgInfo message)
        {
            // Sends the "cancel" action for a transaction opened by PrepareMoneyToBuyVoucher;
            // validation and response handling match CommitMoneyToBuyVoucher.
            string title = string.Empty;
            string name = "撤销取消钱买券";
            int jlbh = -1;
            if (req == null)
            {
                message = ErrorMsg.E2001(name, "请求参数缺失");
                return false;
            }
            if (string.IsNullOrEmpty(req.sktno))
            {
                message = ErrorMsg.E2001("收款台无效");
                return false;
            }
            if (req.server_transaction_id == 0)
            {
                message = ErrorMsg.E2001("server_transaction_id不允许为空");
                return false;
            }
            int server_transaction_id = 0;
            message = new MsgInfo();
            try
            {
                res = new R_CommitMoneyToVoucher();
                List<R_CommitMoneyToVoucherItem> article_list = new List<R_CommitMoneyToVoucherItem>();
                string status_before_perform;
                double total_amount_money = CommonUtils.MoneyToDouble(req.total_amount);
                bool flag = CrmTransfer.CommitCancelMoneyToVoucher(out title,
                      out article_list,
                      out status_before_perform
                     , req.server_transaction_id, total_amount_money, "cancel",
                       req.sktno);

                if (flag)
                {
                    res.status_before_perform = status_before_perform;
                    res.article_list = article_list;
                    message.msg = name + "成功！";
                }
                else
                {
                    message.msg = name + "失败" + title;
                    message.code = "02";
                    return false;
                }
            }
            catch (Exception ex)
            {
                message.msg = "【" + name + "】CRM前置机错误:" + title + ex.ToString();
                message.code = "02";
                return false;
            }
            return true;
        }

        #endregion

        #region 礼品券交易接口

        #region 礼品券交易预处理

        /// <summary>
        /// 礼品券交易预处理 十五
        /// </summary>
        /// <param name="req">预处理参数</param>
        public static bool PrepareGiftCoupon(PrepareToGiftCouponRequest req, ref PrepareToGiftCouponResponse res, ref MsgInfo message)
        {
            // Validation errors here use E3000 with the field name in brackets. Store, till,
            // department, cashier, bill number and a non-empty coupon list are all required.
            string title = string.Empty;
            string name = "礼品券交易准备";
            if (req == null)
            {
                message = ErrorMsg.E3000(name, "请求参数缺失");
                return false;
            }
            if (string.IsNullOrEmpty(req.storeCode))
            {
                message = ErrorMsg.E3000(name, "分店编号[storeCode]不能为空");
                return false;
            }
            if (string.IsNullOrEmpty(req.sktno))
            {
                message = ErrorMsg.E3000(name, "收款台号[sktno]不能为空");
                return false;
            }
            if (string.IsNullOrEmpty(req.deptCode))
            {
                message = ErrorMsg.E3000(name, "部门代码[deptCode]不能为空");
                return false;
            }
            if (string.IsNullOrEmpty(req.cashierCode))
            {
                message = ErrorMsg.E3000(name, "收款员代码[cashierCode]不能为空");
                return false;
            }
            if (string.IsNullOrEmpty(req.jlbh))
            {
                message = ErrorMsg.E3000(name, "小票号[jlbh]不能为空");
                return false;
            }
            if (req.couponList == null || req.couponList.Count <= 0)
            {
                message = ErrorMsg.E3000(name, "请求参数券列表[couponList]缺失");
                return false;
            }
            message = new MsgInfo();
            try
            {
                res = new PrepareToGiftCouponResponse();
                // CRM replaces res through the out argument. On failure only message is set, and
                // res holds whatever CRM assigned.
                bool flag = CrmTransfer.PrepareGiftCoupon(out title, out res, req, req.sktno);
                if (!flag)
                {
                    message.msg = name + "失败！" + title;
                    message.code = "02";
                    return false;
                }
            }
            catch (Exception ex)
            {
                message.msg = "【" + name + "】异常:" + title + ex.ToString();
                message.code = "02";
                return false;
            }
            return true;
        }

        #endregion

        #region 礼品券交易提交和冲正

        /// <summary>
        /// 礼品券交易提交和冲正(先预提交,再提交或冲正,第一步不能冲正,提交或冲正出错重复调用一次) 十六
        /// </summary>
        /// <param name="req">提交或冲正参数</param>
        public static bool CommitOrCancelGiftCoupon(CommitOrCancelToGiftCouponRequest req, ref CommitOrCancelToGiftCouponResponse res, ref MsgInfo message)
        {
            // step and a positive transId are required, but the step text is not checked against
            // any list of values here; it reaches CRM inside req.
            string title = string.Empty;
            string name = "礼品券交易提交或冲正";
            if (req == null)
            {
                message = ErrorMsg.E3000(name, "请求参数缺失");
                return false;
            }
            if (string.IsNullOrEmpty(req.storeCode))
            {
                message = ErrorMsg.E3000(name, "分店编号[storeCode]不能为空");
                return false;
            }
            if (string.IsNullOrEmpty(req.sktno))
            {
                message = ErrorMsg.E3000(name, "收款台号[sktno]不能为空");
                return false;
            }
            if (string.IsNullOrEmpty(req.step))
            {
                message = ErrorMsg.E3000(name, "操作步骤[step]不能为空");
                return false;
            }
            if (req.transId <= 0)
            {
                message = ErrorMsg.E3000(name, "crm交易号[transId]不能小于0");
                return false;
            }
            message = new MsgInfo();
            try
            {
                res = new CommitOrCancelToGiftCouponResponse();
                // The whole request goes to CRM, and unlike the prepare call, no till number is
                // passed as a separate argument.
                bool flag = CrmTransfer.ConfirmOrCancelGiftCoupon(out title, out res, req);

                if (!flag)
                {
                    message.msg = name + "失败！" + title;
                    message.code = "02";
                    return false;
                }
            }
            catch (Exception ex)
            {
                message.msg = "【" + name + "】异常:" + title + ex.ToString();
                message.code = "02";
                return false;
            }
            return true;
        }

        #endregion
        #endregion

        #region 其他接口

        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="req">发送短信请求参数</param>
        public static bool SendMessage(SendMessageRequest req, ref MsgInfo message)
        {
            // Store, till, phone number and message text must all be non-empty. CRM sends the
            // message, and only a bool plus text come back.
            string title = string.Empty;
            string name = "消息发送";
            if (req == null)
            {
                message = ErrorMsg.E3000(name, "请求参数缺失");
                return false;
            }
            if (string.IsNullOrEmpty(req.storeCode))
            {
                message = ErrorMsg.E3000(name, "分店编号[storeCode]不能为空");
                return false;
            }
            if (string.IsNullOrEmpty(req.sktno))
            {
                message = ErrorMsg.E3000(name, "收款台号[sktno]不能为空");
                return false;
            }
            if (string.IsNullOrEmpty(req.phone))
            {
                message = ErrorMsg.E3000(name, "手机号[phone]不能为空");
                return false;
            }
            if (string.IsNullOrEmpty(req.message))
            {
                message = ErrorMsg.E3000(name, "消息[message]不能为空");
                return false;
            }
            message = new MsgInfo();
            try
            {
                bool flag = CrmTransfer.SendMessage(out title, req.storeCode, req.phone, req.message, req.sktno);

                if (!flag)
                {
                    message.msg = name + "失败！" + title;
                    message.code = "02";
                    return false;
                }
            }
            catch (Exception ex)
            {
                message.msg = "【" + name + "】异常:" + title + ex.ToString();
                message.code = "02";
                return false;
            }
            return true;
        }
        #endregion

        #endregion
    }
}
