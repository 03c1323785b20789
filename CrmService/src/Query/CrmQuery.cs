/*
 * Queries and updates member, coupon, cash card and gift data for a till by passing request fields
 * to CrmTransfer, or for some lookups to the MaoKu or MoBoYunZhou handlers. Each call reports its
 * outcome as a bool plus a MsgInfo built by ErrorMsg. Member and coupon lookups first read the
 * till's VELLAVAN settings by sktno and storeCode. crmChannel 2 sends GetVipCard to MaoKu instead
 * of the CRM. queryCrmByErcode_Channel 3 resolves a scanned code through MoBoYunZhou and rewrites
 * param.condType and param.condValue before the CRM call. On failure the raw reply that
 * CrmTransfer leaves in original_result becomes the message detail, and successful results are
 * copied field by field into response objects.
 */
using CommonService;
using CommonService.CrmData;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using CrmService.CrmTrans;
using CrmService.Data;
using BaseService.Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using ThirdPartyInterface.ThirdPay;

namespace CrmService.Query
{
    /// <summary>
    /// Holds no fields; every method is static and self-contained, so they can be called in any
    /// order.
    /// </summary>
    public class CrmQuery
    {
        /// <summary>
        /// 会员查询
        /// </summary>
        /// <param name="param"></param>
        /// <param name="vipData"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool GetVipCard(QueryMemberInfoReq param, ref VipCard vipData, ref MsgInfo message)
        {
            // Filled by CrmTransfer with its raw reply and used as the error detail when the CRM
            // call fails.
            string original_result = string.Empty;
            // Cleared first so the early failure returns leave vipData null rather than whatever
            // the caller passed in.
            vipData = null;

            VELLAVAN VellavanInfo;
            MsgInfo messageInfo;
            // The lookup's own message in messageInfo is not used; when no settings come back
            // VellavanInfo is null and the else branch below, the normal CRM path, is taken.
            VELLAVANProc.GetVELLAVANInfo(param.sktno, param.storeCode, out VellavanInfo, out messageInfo);

            // crmChannel 2 sends the whole query to MaoKu and skips both the MoBo scan handling
            // and CrmTransfer; any other value, or missing settings, goes to the else branch.
            if (VellavanInfo != null && VellavanInfo.crmChannel == 2)
            {
                //客控直连猫酷
                Object reqObj = null;
                // condType 2 sends the value as MallCardNo. Every other type, including scans,
                // sends it as Mobile.
                if (param.condType == 2)
                {
                    reqObj = new
                    {
                        MallCardNo = param.condValue,
                        sktno = param.sktno,
                        storeid = param.storeCode
                    };
                }
                else
                {
                    reqObj = new
                    {
                        Mobile = param.condValue,
                        sktno = param.sktno,
                        storeid = param.storeCode
                    };
                }

                object result = null;
                // A failed MaoKu call ends the query with false at once; there is no fallback to
                // the CRM.
                if (!MaoKuProcNew.QueryMember_MaoKu(reqObj, out result, out messageInfo))
                {
                    return false;
                }
                // Serializing and re-parsing turns whatever object MaoKu returned into a JObject
                // so its fields can be read by name; a null outcome is reported as E2001.
                var resultInfo = JsonHelper.FromJson<JObject>(JsonHelper.ToJson(result));
                if (resultInfo == null)
                {
                    message = ErrorMsg.E2001("订单会员操作", "猫酷会员查询失败！", "");
                    return false;
                }

                // Maps MaoKu field names onto VipCard: ThirdPartyCardID and MallCardTypeID are
                // converted with DbUtils.GetInt, the rest stay strings, Score becomes validCent
                // and discType is fixed at 0.
                vipData = new VipCard
                {
                    cardId = DbUtils.GetInt(JsonHelper.GetJObjectValue(resultInfo, "ThirdPartyCardID")),
                    cardTypeId = DbUtils.GetInt(JsonHelper.GetJObjectValue(resultInfo, "MallCardTypeID")),
                    cardCode = JsonHelper.GetJObjectValue(resultInfo, "MallCardNo"),
                    mobile = JsonHelper.GetJObjectValue(resultInfo, "Mobile"),
                    birthday = JsonHelper.GetJObjectValue(resultInfo, "Birthday"),
                    cardTypeName = JsonHelper.GetJObjectValue(resultInfo, "MallCardName"),
                    vipName = JsonHelper.GetJObjectValue(resultInfo, "NickName"),
                    validCent = JsonHelper.GetJObjectValue(resultInfo, "Score"),
                    discType = 0
                };
            }
            else
            {
                //除二维码外，其他正常查询
                if (param.condType == 1 && VellavanInfo != null && VellavanInfo.queryCrmByErcode_Channel==3)
                {
                    //墨博云周接口查询二维码类型处理
                    var reqinfo = new { code = param.condValue, timestamp = "1" };
                    // The scanned value travels inside reqinfo with a fixed timestamp of "1",
                    // wrapped with the till and store ids and a fixed request code.
                    var req = new {code= 16.ToString(), sktno = param.sktno, storeid=param.storeCode, reqinfo= reqinfo };
                    object responseData = null;
                    // The handler may fill message itself on failure; the generic E3001 text is
                    // used only when it left message null.
                    if (!MoBoYunZhouProc.Proc_CardInquiryInfo(req, out responseData, out message))
                    {
                        if (message == null)
                        {
                            message = ErrorMsg.E3001("会员查询失败！", "墨博二维码查询失败", "");
                        }
                        return false;
                    }
                    // Same JSON round trip as the MaoKu branch, giving a JObject or null.
                    var resultInfo = JsonHelper.FromJson<JObject>(JsonHelper.ToJson(responseData));
                    if (resultInfo == null)
                    {
                        message = ErrorMsg.E3001("会员查询失败！", "墨博二维码查询失败,返回参数为空！", "");
                        return false;
                    }
                    string phone= JsonHelper.GetJObjectValue(resultInfo, "phone");
                    string cardNo = JsonHelper.GetJObjectValue(resultInfo, "cardNo");
                    string crmCode= JsonHelper.GetJObjectValue(resultInfo, "crmCode");
                    // Card number takes precedence over member ID. A reply with cardNo "C1" and
                    // crmCode "M9" becomes condType 2 with "C1". With cardNo empty and crmCode
                    // "M9" it becomes condType 99 with "M9". With both empty, condType stays 1 and
                    // the scanned value is passed on unchanged.
                    if (!string.IsNullOrEmpty(cardNo))
                    {
                        //手机号或卡号查询
                        param.condType = 2;
                        param.condValue = cardNo;
                    }
                    else if(!string.IsNullOrEmpty(crmCode))
                    {
                        //会员ID查询
                        param.condType = 99;
                        param.condValue = crmCode;
                    }
                    
                }
                //墨博会员查询特殊处理(二维码查询，扫码收银直接获取线上会员id)
                if (param.condType == 1)
                {
                    param.condType = 0;
                }

                // The empty string fills the argument between condValue and verifyCode; condType
                // here may be the rewritten 2, 99 or 0.
                if (!CrmTransfer.GetVipCard(out original_result, out vipData, param.condType, param.condValue, "", param.verifyCode, param.sktno))
                {
                    // E3001 carries the CRM reply text as its detail.
                    message = ErrorMsg.E3001("GetVipCard", original_result, "");
                    return false;
                }
            }

           

            return true;
        }
        /// <summary>
        /// 会员查询List
        /// </summary>
        /// <param name="param"></param>
        /// <param name="vipListData"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool GetVipCardList(QueryMemberInfoReq param, ref List<VipCard> vipListData, ref MsgInfo message)
        {
            string original_result = string.Empty;
            // Cleared so the early returns leave no list behind.
            vipListData = null;

            VELLAVAN VellavanInfo;
            MsgInfo messageInfo;
            // Same settings lookup as GetVipCard, but this method has no MaoKu branch; the
            // settings only decide whether scans go through MoBo.
            VELLAVANProc.GetVELLAVANInfo(param.sktno, param.storeCode, out VellavanInfo, out messageInfo);

            // Only scans (condType 1) on tills whose QR channel is 3 are resolved here; all other
            // inputs go straight to the phone check below.
            if (param.condType == 1 && VellavanInfo != null && VellavanInfo.queryCrmByErcode_Channel == 3)
            {
                //墨博云周接口查询二维码类型处理
                var reqinfo = new { code = param.condValue, timestamp = "1" };
                var req = new { code = 16.ToString(), sktno = param.sktno, storeid = param.storeCode, reqinfo = reqinfo };
                object responseData = null;
                if (!MoBoYunZhouProc.Proc_CardInquiryInfo(req, out responseData, out message))
                {
                    if (message == null)
                    {
                        message = ErrorMsg.E3001("会员查询失败！", "墨博二维码查询失败", "");
                    }

                    return false;
                }
                var resultInfo = JsonHelper.FromJson<JObject>(JsonHelper.ToJson(responseData));
                if (resultInfo == null)
                {
                    message = ErrorMsg.E3001("会员查询失败！", "墨博二维码查询失败,返回参数为空！", "");
                    return false;
                }
                string phone = JsonHelper.GetJObjectValue(resultInfo, "phone");
                string cardNo = JsonHelper.GetJObjectValue(resultInfo, "cardNo");
                string crmCode = JsonHelper.GetJObjectValue(resultInfo, "crmCode");
                // This list query works by phone number, so the MoBo reply must carry phone;
                // unlike GetVipCard, cardNo and crmCode are not used, and an empty phone fails
                // with its own message.
                if (!string.IsNullOrEmpty(phone))
                {
                    //手机号查询
                    param.condType = 3;
                    param.condValue = phone;
                }
                else 
                {
                    message = ErrorMsg.E3001("会员查询失败！", "墨博二维码查询失败,手机号为空！", "");
                    return false;
                }

            }
            
            // Anything but condType 3 is refused before any CRM call, including an unresolved
            // scan. Example: condType 2 with a card number returns false with the phone-only
            // message.
            if (param.condType != 3)
            {
                message = ErrorMsg.E3001("会员查询失败！", "此接口只支持手机号查询！", "");
                return false;
            }
            else if (!CrmTransfer.GetVipCardList(out original_result, out vipListData, param.condType, param.condValue, "", param.verifyCode, param.sktno))
            {
                message = ErrorMsg.E3001("GetVipCardList", original_result, "");
                return false;
            }

            return true;
        }
        /// <summary>
        /// 开卡
        /// </summary>
        /// <param name="param"></param>
        /// <param name="vipData"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool OpenVipCard(OpenMemberCardReq param, ref VipCard vipData, ref MsgInfo message)
        {
            string original_result = string.Empty;
            vipData = null;

            // The whole request object goes to CrmTransfer with no settings lookup or channel
            // routing; failures use E3000 rather than the E3001 used by the member lookups.
            if (!CrmTransfer.OpenVipCard(out original_result, out vipData, param, param.sktno))
            {
                message = ErrorMsg.E3000("OpenVipCard", original_result, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 查询会员优惠券信息
        /// </summary>
        /// <param name="param"></param>
        /// <param name="responseData"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool GetVipCoupon(QueryMemberInfoReq param, ref R_QueryVipCoupon responseData, ref MsgInfo message)
        {
            string original_result = string.Empty;
            // Created up front, so a failed query still leaves the caller a response object rather
            // than null.
            responseData = new R_QueryVipCoupon();
            Coupon[] coupon = null;
            CouponPayLimit[] payLimit = null;
            List<Coupon> couponList = new List<Coupon>();
            List<CouponPayLimit> payLimitList = new List<CouponPayLimit>();
            int vipId = 0;
            string vipCode = "";
            bool isSuccess = false;
            // Stays "0" unless the settlement query below returns an amount.
            string payableAllAmount = "0";

            VELLAVAN VellavanInfo;
            MsgInfo messageInfo;
            VELLAVANProc.GetVELLAVANInfo(param.sktno, param.storeCode, out VellavanInfo, out messageInfo);

            // Only tills with QR channel 3 resolve scans through MoBo. Unlike GetVipCard, this
            // method has no 1-to-0 rewrite, so an unresolved scan reaches CrmTransfer as condType
            // 1.
            if (VellavanInfo != null && VellavanInfo.queryCrmByErcode_Channel == 3)
            {
                //墨博云周接口查询二维码类型处理
                if (param.condType == 1 && VellavanInfo!=null)
                {
                    
                    var reqinfo = new { code = param.condValue, timestamp = "1" };
                    var req = new { code = 16.ToString(), sktno = param.sktno, storeid = param.storeCode, reqinfo = reqinfo };
                    object responseData1 = null;
                    if (!MoBoYunZhouProc.Proc_CardInquiryInfo(req, out responseData1, out message))
                    {
                        if (message == null)
                        {
                            message = ErrorMsg.E3001("会员查询失败！", "墨博二维码查询失败", "");
                        }
                        return false;
                    }

                    var resultInfo = JsonHelper.FromJson<JObject>(JsonHelper.ToJson(responseData1));
                    if (resultInfo == null)
                    {
                        message = ErrorMsg.E3001("会员查询失败！", "墨博二维码查询失败,返回参数为空！", "");
                        return false;
                    }
                    string phone = JsonHelper.GetJObjectValue(resultInfo, "phone");
                    string cardNo = JsonHelper.GetJObjectValue(resultInfo, "cardNo");
                    string crmCode = JsonHelper.GetJObjectValue(resultInfo, "crmCode");
                    // Same precedence as GetVipCard: cardNo gives condType 2, otherwise crmCode
                    // gives condType 99, otherwise condType and condValue stay as sent.
                    if (!string.IsNullOrEmpty(cardNo))
                    {
                        //手机号或卡号查询
                        param.condType = 2;
                        param.condValue = cardNo;
                    }
                    else if (!string.IsNullOrEmpty(crmCode))
                    {
                        //会员ID查询
                        param.condType = 99;
                        param.condValue = crmCode;
                    }
                }
            }

            // A positive serverBillId selects the settlement query, which also returns pay limits
            // and payableAllAmount. Zero or less uses the plain coupon query, leaving payLimit
            // null and payableAllAmount at "0".
            if (param.serverBillId > 0) //结算时查询会员优惠券
            {
                isSuccess = CrmTransfer.GetVipCouponToPay(out original_result, out vipId, out vipCode, out coupon, out payLimit, out payableAllAmount, param.condType, param.condValue, param.cardCodeToCheck, param.verifyCode, param.serverBillId, param.sktno);
            }
            else
            {
                isSuccess = CrmTransfer.GetVipCoupon(out original_result, out vipId, out vipCode, out coupon, param.condType, param.condValue, param.cardCodeToCheck, param.verifyCode, true, param.sktno);
            }

            if (isSuccess)
            {
                responseData.vipId = vipId;
                responseData.vipCode = vipCode;
                responseData.payableAllAmount = payableAllAmount;
                // Each returned coupon is copied into a new Coupon carrying only couponTypeName,
                // couponType, balance and validDate.
                if (coupon != null)
                {
                    couponList = (from c in coupon
                                  select c).ToList();
                    for (int i = 0; i < couponList.Count(); i++)
                    {
                        Coupon item = new Coupon();
                        item.couponTypeName = coupon[i].couponTypeName;
                        item.couponType = coupon[i].couponType;
                        item.balance = coupon[i].balance;
                        item.validDate = coupon[i].validDate;
                        responseData.couponList.Add(item);
                    }
                }

                // Pay limits are copied the same way, keeping couponType, limitMoney and
                // couponName.
                if (payLimit != null)
                {
                    payLimitList = (from c in payLimit
                                    select c).ToList();
                    foreach (var item in payLimitList)
                    {
                        CouponPayLimit item1 = new CouponPayLimit();
                        item1.couponType = item.couponType;
                        item1.limitMoney = item.limitMoney;
                        item1.couponName = item.couponName;
                        responseData.payLimitList.Add(item1);
                    }
                }

                // Filtering runs only at settlement and only when both lists have entries; outside
                // settlement every coupon is returned as CRM sent it.
                if (responseData.couponList != null && responseData.couponList.Count > 0 &&
                    responseData.payLimitList != null && responseData.payLimitList.Count > 0 && param.serverBillId > 0)
                {
                    // Walking backward lets entries be removed from couponList without shifting
                    // the ones not yet visited.
                    for (int i = responseData.couponList.Count - 1; i >= 0; i--)
                    {
                        Coupon tem_coupon = responseData.couponList[i];
                        bool delCoupon = false;
                        foreach(CouponPayLimit tem_payLimit in responseData.payLimitList)
                        {
                            // A coupon is dropped when a limit of its type exists and either its
                            // balance is zero or less, or that limit's limitMoney (parsed with
                            // CommonUtils.StringToMoney) is zero or less. Coupons whose type has
                            // no limit entry are kept. Example: a type-5 coupon with balance 20
                            // and a type-5 limit of "0" is removed; with a limit of "50" it stays.
                            if (tem_coupon.couponType == tem_payLimit.couponType && (tem_coupon.balance <= 0 || CommonUtils.StringToMoney(tem_payLimit.limitMoney) <= 0))
                            {
                                delCoupon = true;
                                break;
                            } 
                        }
                        if(delCoupon)
                        {
                            // Once a coupon is removed, every limit of the same type is removed as
                            // well. A later coupon of that type then finds no limit and is kept by
                            // the check above.
                            responseData.couponList.Remove(tem_coupon);
                            // Backward for the same reason as the outer loop: removals do not
                            // disturb the indexes still to be visited.
                            for (int j = responseData.payLimitList.Count - 1; j >= 0; j--)
                            {
                                CouponPayLimit cpLimit = responseData.payLimitList[j];
                                if (tem_coupon.couponType == cpLimit.couponType)
                                {
                                    responseData.payLimitList.Remove(cpLimit);
                                }
                            }
                        }

                    }
                }

            }
            else
            {
                // E3000 with the CRM reply text covers both the settlement and the plain query
                // failing.
                message = ErrorMsg.E3000("GetVipCoupon", original_result, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 查询会员优惠券数量信息（卡被卡界面使用）
        /// </summary>
        /// <param name="param"></param>
        /// <param name="responseData"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool GetVipCouponCount(QueryMemberInfoReq param, ref R_QueryVipCouponCount responseData, ref MsgInfo message)
        {
            string original_result = string.Empty;
            responseData = new R_QueryVipCouponCount();
            List<Coupon> coupon = null;
            List<Coupon> invalid_couponList = null;
            List<Coupon> used_couponList = null;
            int vipId = 0;
            double validCent = 0.0;
            string vipCode = "";
            bool isSuccess = false;
            //判断查询类型 0：会员id 1：二维码 2：卡号 3：手机号
            if (param.condType == 1)
            {
                // Scans are sent as a member ID (type 0), matching the rewrite in GetVipCard;
                // there is no MoBo resolution or settings lookup here.
                param.condType = 0;
            }
            // The CRM returns the member ids, the points balance validCent and three coupon lists:
            // current, invalid and used.
            isSuccess = CrmTransfer.GetVipCouponCount(out original_result, out vipId, out vipCode, out validCent, out coupon, out invalid_couponList, out used_couponList, param.condType, param.condValue, param.sktno);

            if (isSuccess)
            {
                responseData.vipId = vipId;
                responseData.vipCode = vipCode;
                responseData.validCent = validCent;
                // Each current coupon is copied with the same four fields used in GetVipCoupon.
                if (coupon != null)
                {
                    for (int i = 0; i < coupon.Count(); i++)
                    {
                        Coupon item = new Coupon();
                        item.couponTypeName = coupon[i].couponTypeName;
                        item.couponType = coupon[i].couponType;
                        item.balance = coupon[i].balance;
                        item.validDate = coupon[i].validDate;
                        responseData.couponList.Add(item);
                    }
                }//代金券
                // Invalid coupons are appended to the same couponList after the current ones, with
                // the same four fields.
                if (invalid_couponList != null)
                {
                    for (int i = 0; i < invalid_couponList.Count(); i++)
                    {
                        Coupon item = new Coupon();
                        item.couponTypeName = invalid_couponList[i].couponTypeName;
                        item.couponType = invalid_couponList[i].couponType;
                        item.balance = invalid_couponList[i].balance;
                        item.validDate = invalid_couponList[i].validDate;
                        responseData.couponList.Add(item);
                    }
                }
                // Used coupons go last, so the response order is current, then invalid, then used.
                if (used_couponList != null)
                {
                    for (int i = 0; i < used_couponList.Count(); i++)
                    {
                        Coupon item = new Coupon();
                        item.couponTypeName = used_couponList[i].couponTypeName;
                        item.couponType = used_couponList[i].couponType;
                        item.balance = used_couponList[i].balance;
                        item.validDate = used_couponList[i].validDate;
                        responseData.couponList.Add(item);
                    }
                }
                    
            }
            else
            {
                message = ErrorMsg.E3000("GetVipCouponCount", original_result, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 查询卡内现金
        /// </summary>
        /// <param name="param"></param>
        /// <param name="responseData"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool GetCashCard(QueryMemberInfoReq param, ref R_QueryCashCard responseData, ref MsgInfo message)
        {
            string original_result = string.Empty;
            responseData = new R_QueryCashCard();
            CashCard cash = null;

            // The password from the request is passed through along with the lookup condition and
            // verifyCode.
            bool isSuccess = CrmTransfer.GetCashCard(out original_result, out cash, param.condType, param.condValue, "", param.verifyCode, param.password, param.sktno);
            if (isSuccess)
            {
                // A successful call that returns no card is still a failure, reported as E3003
                // rather than E3000, so a missing card is told apart from a failed call.
                if (cash != null)
                {
                    // Copies six card fields, including balance, bottom and the validity date.
                    responseData.cardId = cash.cardId;
                    responseData.cardCode = cash.cardCode;
                    responseData.cardTypeId = cash.cardTypeId;
                    responseData.balance = cash.balance;
                    responseData.bottom = cash.bottom;
                    responseData.cardDateValid = cash.cardDateValid;
                }
                else
                {
                    message = ErrorMsg.E3003("GetCashCard", original_result, "");
                    return false;
                }

            }
            else
            {
                message = ErrorMsg.E3000("GetCashCard", original_result, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 查询礼品卡
        /// </summary>
        /// <param name="param"></param>
        /// <param name="responseData"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool QueryGiftCard(QueryGiftCard param, ref List<R_QueryGiftCard> responseData, ref MsgInfo message)
        {
            string original_result = string.Empty;
            responseData = new List<R_QueryGiftCard>();
            R_QueryGiftCard responseDataItem = null;

            // The out argument replaces the empty list created above with the CRM result.
            bool isSuccess = CrmTransfer.QueryGiftCard(out original_result, out responseData, param, param.sktno);
            if (isSuccess)
            {
                // Success with a null or empty list is reported as E3003; a non-empty list is
                // returned exactly as the CRM sent it.
                if (responseData != null && responseData.Count > 0)
                {
                }
                else
                {
                    message = ErrorMsg.E3003("QueryGiftCard", original_result, "");
                    return false;
                }

            }
            else
            {
                message = ErrorMsg.E3000("QueryGiftCard", original_result, "");
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// 查询编码券
        /// </summary>
        /// <param name="param"></param>
        /// <param name="responseData"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool GetCouponCode(QueryMemberInfoReq param, ref R_QueryCouponCode responseData, ref MsgInfo message)
        {
            string original_result = string.Empty;
            responseData = new R_QueryCouponCode();
            // message starts as a fresh MsgInfo so the success branches can set msg and code "00"
            // on it. If codedCouponType is neither 0 nor 1, no branch runs and true is returned
            // with this blank message and an empty response.
            message = new MsgInfo();
            int vipId = -1;
            string vipCode = "";
            string payableAllAmount = "0";
            CodeCoupon codeCoupon = null;
            CodeCoupon[] codeCoupon1 = null;
            CodeCouponPayLimit[] codePayLimit = null;
            List<CodeCoupon> codeCouponList = new List<CodeCoupon>();
            List<CodeCouponPayLimit> codePayLimitList = new List<CodeCouponPayLimit>();
            try
            {
                //不带会员查询编码券
                if (param.codedCouponType == 0)
                {
                    LogHelper.Debug("  couponCode【" + param.codedCouponCode + "】   磁道内容【" + param.condType + "】");

                    // The coupon code is checked against the bill: serverBillId and couponMoney go
                    // with it, and payableAllAmount comes back.
                    bool isSuccess = CrmTransfer.GetCodedCoupon(out original_result, out payableAllAmount, out codeCoupon, param.codedCouponCode, param.serverBillId, param.codedCouponType,param.couponMoney, param.sktno);

                    LogHelper.Debug("券号查询返回标志isSuccess = " + isSuccess);

                    if (isSuccess)
                    {
                        // vipId is taken from the coupon itself, and vipCode stays empty because
                        // no member card was queried in this branch.
                        responseData.vipId = codeCoupon.vipId;
                        responseData.vipCode = "";
                        responseData.payableAllAmount = payableAllAmount;
                       
                        //获取编码券
                        CodeCoupon codeCouponItem = new CodeCoupon();
                        codeCouponItem.vipId = codeCoupon.vipId;
                        codeCouponItem.validDate = codeCoupon.validDate;
                        // usedMoney starts at 0 on the returned coupon instead of taking any CRM
                        // value.
                        codeCouponItem.usedMoney = 0;
                        codeCouponItem.limitNumber = codeCoupon.limitNumber;
                        codeCouponItem.limitMoney = codeCoupon.limitMoney;
                        codeCouponItem.balance = codeCoupon.balance;
                        codeCouponItem.couponType = codeCoupon.couponType;
                        codeCouponItem.couponCode = codeCoupon.couponCode;
                        codeCouponItem.codeCouponName = codeCoupon.codeCouponName;
                        codeCouponItem.codeCouponId = codeCoupon.codeCouponId;
                        responseData.coupons.Add(codeCouponItem);
                        message.msg = "查询编码券成功";
                        message.code = "00";
                    }
                    else
                    {
                        message = ErrorMsg.E3001("GetVipCoupon", "编码券查询失败," + original_result, "");
                        return false;
                    }
                }
                //带会员查询编码券
                else if (param.codedCouponType == 1)
                {
                    // The verification code is logged only as "***" when present, never in clear.
                    LogHelper.Debug("  couponCode【" + param.codedCouponCode + "】   磁道内容【" + param.condValue + "】 verifycode【" + (string.IsNullOrEmpty(param.verifyCode) ? "" : "***") + " serverBillId【" + param.serverBillId + "】");
                    // Lists the coded coupons held by the member given by condType and condValue,
                    // against the bill and couponMoney.
                    bool isSuccess = CrmTransfer.GetVipCardCodedCoupon(out original_result, out vipId, out vipCode, out payableAllAmount, out codeCoupon1, out codePayLimit, param.condType, param.condValue, param.serverBillId,param.couponMoney, param.sktno);
                    LogHelper.Debug("卡号查询返回标志 isSuccess = " + isSuccess);
                    if (isSuccess)
                    {
                        // A successful call with no coupon array returns false; so does an empty
                        // array, further down.
                        if (codeCoupon1 == null)
                        {
                            return false;
                        }
                            responseData.vipId = vipId;
                            responseData.vipCode = vipCode;
                            responseData.payableAllAmount = payableAllAmount;
                            //转换成本地变量
                            codeCouponList = (from c in codeCoupon1
                                              select c).ToList();
                            if (codeCouponList.Count > 0)
                            {
                                LogHelper.Debug("编码券列表长度 = " + codeCouponList.Count);
                                foreach (var item in codeCouponList)
                                {
                                    CodeCoupon codeCouponItem = new CodeCoupon();
                                    codeCouponItem.vipId = item.vipId;
                                    codeCouponItem.validDate = item.validDate;
                                    // usedMoney is reset to 0 on each copied coupon, as in the
                                    // single-coupon branch.
                                    codeCouponItem.usedMoney = 0;
                                    codeCouponItem.limitNumber = item.limitNumber;
                                    codeCouponItem.limitMoney = item.limitMoney;
                                    codeCouponItem.balance = item.balance;
                                    codeCouponItem.couponType = item.couponType;
                                    codeCouponItem.couponCode = item.couponCode;
                                    codeCouponItem.codeCouponName = item.codeCouponName;
                                    codeCouponItem.codeCouponId = item.codeCouponId;
                                    responseData.coupons.Add(codeCouponItem);
                                }
                                // The pay-limit list is handed over as one list, not rebuilt field
                                // by field; it is set to null when the CRM sent none.
                                if (codePayLimit != null)
                                {
                                    codePayLimitList = (from c in codePayLimit
                                                        select c).ToList();
                                    LogHelper.Debug("编码券限制列表长度 = " + codePayLimitList.Count);
                                    responseData.codeCouponPaylimit = codePayLimitList;
                                }
                                else
                                    responseData.codeCouponPaylimit = null;

                                message.msg = "查询编码券成功";
                                message.code = "00";
                            }
                            else
                                return false;
                    }
                    else
                    {
                        message = ErrorMsg.E3001("GetVipCardCodedCoupon", "编码券查询失败," + original_result, "");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from either branch becomes an E3001 carrying its message instead
                // of propagating to the caller.
                message = ErrorMsg.E3001("GetVipCardCodedCoupon", "查询编码券异常：" + ex.Message, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 会员待发优惠券查询
        /// </summary>
        /// <param name="param"></param>
        /// <param name="responseData"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool GetWaitCoupon(QueryMemberInfoReq param, ref R_QueryWaitCoupon responseData, ref MsgInfo message)
        {
            string original_result = string.Empty;
            responseData = new R_QueryWaitCoupon();
            SaleMoneyLeftWhenPromCalc[] saleMoneyLeft = null;
            List<SaleMoneyLeftWhenPromCalc> saleMoneyLeftList = new List<SaleMoneyLeftWhenPromCalc>();
            int vipId = 0;
            string vipCode = "";

            bool isSuccess = false;

            // Returns the member ids plus an array describing sale money left toward each
            // promotion rule.
            isSuccess = CrmTransfer.GetWaitCoupon(out original_result, out vipId, out vipCode, out saleMoneyLeft, param.condType, param.condValue, param.cardCodeToCheck, param.verifyCode, true, param.sktno);

            if (isSuccess)
            {
                responseData.vipId = vipId;
                responseData.vipCode = vipCode;
                // A successful call without the array counts as a failure, reported as E3005.
                if (saleMoneyLeft != null)
                {
                    saleMoneyLeftList = (from c in saleMoneyLeft
                                         select c).ToList();
                    for (int i = 0; i < saleMoneyLeftList.Count(); i++)
                    {
                        // Copies five fields per entry: addupTypeDesc, couponTypeName,
                        // promotionName, ruleName and saleMoney.
                        SaleMoneyLeftWhenPromCalc item = new SaleMoneyLeftWhenPromCalc();
                        item.addupTypeDesc = saleMoneyLeftList[i].addupTypeDesc;
                        item.couponTypeName = saleMoneyLeftList[i].couponTypeName;
                        item.promotionName = saleMoneyLeftList[i].promotionName;
                        item.ruleName = saleMoneyLeftList[i].ruleName;
                        item.saleMoney = saleMoneyLeftList[i].saleMoney;
                        responseData.waitCouponList.Add(item);
                    }
                }
                else
                {
                    message = ErrorMsg.E3005("GetWaitCoupon", original_result, "");
                    return false;
                }

            }
            else
            {
                message = ErrorMsg.E3000("GetWaitCoupon", original_result, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 获取可发券会员卡
        /// </summary>
        /// <param name="param"></param>
        /// <param name="data"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool GetVipCardToGrantVoucher(QueryMemberInfoReq param, ref VipCard data, ref MsgInfo message)
        {
            string original_result = string.Empty;
            // data starts as an empty VipCard, which the caller keeps when no qualifying card is
            // found.
            data = new VipCard();
            VipCard vipCard = new VipCard(); 

            if (CrmTransfer.GetVipCardToOfferCoupon(out original_result, out vipCard, param.serverBillId, param.condType, param.condValue, "", param.verifyCode, param.sktno))
            {
                // A card counts only when one is returned with cardId above 0; otherwise E3001
                // carries the CRM text.
                if (vipCard != null && vipCard.cardId > 0)
                {
                    data = vipCard;
                }
                else
                {
                    message = ErrorMsg.E3001("GetVipCardToGrantVoucher", original_result, "");
                    return false;
                }
            }
            else
            {
                message = ErrorMsg.E3000("GetVipCardToGrantVoucher", original_result, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 折扣券查询
        /// </summary>
        /// <param name="param"></param>
        /// <param name="responseData"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool GetDiscountCoupon(QueryDiscountCouponInfoReq param, ref DiscountCoupon responseData, ref MsgInfo message)
        {
            string original_result = string.Empty;
            responseData = new DiscountCoupon();

            bool isSuccess = false;

            // billArticleList is converted to an array before the call, so a null list throws
            // here. The CRM result replaces the responseData created above.
            isSuccess = CrmTransfer.GetDiscountCoupon(out original_result,out responseData,param.couponCode,param.flag,param.billArticleList.ToArray(),param.sktno);

            // Success returns whatever the CRM wrote into responseData without further checks.
            if (isSuccess)
            {

            }
            else
            {
                message = ErrorMsg.E3000("GetDiscountCoupon", original_result, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 检查是否存在预售单
        /// </summary>
        /// <param name="param"></param>
        /// <param name="responseData"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool QueryExistPreSale(QueryExistPreSale param, ref R_QueryExistPreSale responseData, ref MsgInfo message)
        {
            string original_result = string.Empty;
            responseData = new R_QueryExistPreSale();

            bool isSuccess = false;
            bool cansale = false;
            // Asks the CRM by store, department, spcode, member and promotion id whether sale is
            // allowed; cansale is the only result.
            isSuccess = CrmTransfer.QueryExistPreSale(out original_result, out cansale, param.storeCode, param.deptcode, param.spcode, param.vipid, param.prom_id, param.sktno);

            if (isSuccess)
            {
                responseData.cansale = cansale;
            }
            else
            {
                message = ErrorMsg.E3000("QueryExistPreSale", original_result, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 查询礼品卡券
        /// </summary>
        /// <param name="param"></param>
        /// <param name="responseData"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool QueryGiftCoupon(QueryGiftCouponRequest param, ref QueryGiftCouponResponse responseData, ref MsgInfo message)
        {
            string original_result = string.Empty;
            responseData = new QueryGiftCouponResponse();

            // Required fields are checked in this order and only the first empty one is reported.
            // Example: a request missing both storeCode and code names storeCode only.
            if(string.IsNullOrEmpty(param.storeCode))
            {
                message = ErrorMsg.E3000("QueryGiftCoupon", "分店编号[storeCode]不能为空", "");
                return false;
            }
            if (string.IsNullOrEmpty(param.sktno))
            {
                message = ErrorMsg.E3000("QueryGiftCoupon", "收款台号[sktno]不能为空", "");
                return false;
            }
            if (string.IsNullOrEmpty(param.deptCode))
            {
                message = ErrorMsg.E3000("QueryGiftCoupon", "部门代码[deptCode]不能为空", "");
                return false;
            }
            if (string.IsNullOrEmpty(param.code))
            {
                message = ErrorMsg.E3000("QueryGiftCoupon", "券号[code]不能为空", "");
                return false;
            }

            // The whole request is forwarded and the CRM's response object replaces the one
            // created above.
            bool isSuccess = CrmTransfer.QueryGiftCoupon(out original_result, out responseData, param);

            if (!isSuccess)
            {
                message = ErrorMsg.E3000("QueryGiftCoupon", original_result, "");
                return false;
            }

            return true;
        }
        /// <summary>
        /// 积分兑换
        /// </summary>
        /// <param name="param"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool CentToCoupon(CentToCouponRequest param, ref MsgInfo message)
        {
            string original_result = string.Empty;

            // Six string fields are checked in order, each only for null or empty. The point
            // amount cent is not parsed here, so any non-empty text reaches the CRM.
            if (string.IsNullOrEmpty(param.storeCode))
            {
                message = ErrorMsg.E3000("积分兑换", "分店编号[storeCode]不能为空", "");
                return false;
            }
            if (string.IsNullOrEmpty(param.sktno))
            {
                message = ErrorMsg.E3000("积分兑换", "收款台号[sktno]不能为空", "");
                return false;
            }
            if (string.IsNullOrEmpty(param.vipId))
            {
                message = ErrorMsg.E3000("积分兑换", "会员id[vipId]不能为空", "");
                return false;
            }

            if (string.IsNullOrEmpty(param.cent))
            {
                message = ErrorMsg.E3000("积分兑换", "积分[cent]不能为空", "");
                return false;
            }
            if (string.IsNullOrEmpty(param.skyId))
            {
                message = ErrorMsg.E3000("积分兑换", "收款员[skyId]不能为空", "");
                return false;
            }
            if (string.IsNullOrEmpty(param.jlbh))
            {
                message = ErrorMsg.E3000("积分兑换", "小票号[jlbh]不能为空", "");
                return false;
            }

            // Success yields only true; message is left as the caller passed it.
            bool isSuccess = CrmTransfer.CentToCoupon(out original_result, param);

            if (!isSuccess)
            {
                message = ErrorMsg.E3000("积分兑换", original_result, "");
                return false;
            }

            return true;
        }
    }
}
