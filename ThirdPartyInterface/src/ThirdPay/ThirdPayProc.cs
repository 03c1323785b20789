/*
 * Adapts several third-party PosProc backends to one signature: each method takes a request
 * object, resets its out response and MsgInfo to null, and returns a success flag.
 * ThirdPayProc.General chooses the UPAY or YHCLXS backend by comparing the request's InterfaceId
 * with enum values, while each other class is bound to one backend. Backends that report errors as
 * strings have them wrapped in ErrorMsg.E2001, ZRJCZKProc also unwraps a response envelope, and
 * the two MoBoYunZhouProc coupon-list lookups first query the member and then feed its id into the
 * coupon call.
 */
using System;
using CommonService;
using CommonService.PubData;
using static CommonService.PubData.CYInterfaceData;
using CommonService.Utils.Common;
using Newtonsoft.Json.Linq;

namespace ThirdPartyInterface.ThirdPay
{
    public class ThirdPayProc
    {

        public static bool General(Object reqObj, out Object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            // The cast throws InvalidCastException unless reqObj is a CYInterface_Request; a null
            // reqObj gets past the cast but then fails when InterfaceId is read.
            CYInterface_Request req = (CYInterface_Request)reqObj;
            // InterfaceId is compared as text with the enum's integer value, so it must be that
            // number's exact decimal form: if the value were 5, "5" would match while "05" or " 5"
            // would fall through to the unsupported branch.
            if (req.InterfaceId == (((int)(CYInterface_JH_WEB.InterfaceFlagEnum.UPAY)).ToString()))
            {
                // The original reqObj, not a copy, is forwarded, and the backend's flag, response
                // and msgInfo are returned unchanged.
                return CYInterface_UPAY.Proc.PosProc.General(reqObj, ref resObj, ref msgInfo);
            }
            else if (req.InterfaceId == (((int)(CYInterface_JH_WEB.InterfaceFlagEnum.YHCLXS)).ToString()))
            {
                return CYInterface_YHCLXS.Proc.PosProc.General(reqObj, ref resObj, ref msgInfo);
            }
            else
            {
                // Any other InterfaceId, including null, ends here with E1003 and a null resObj.
                msgInfo = ErrorMsg.E1003("", "暂不支持此接口！");
                return false;
            }
        }
    }

    public class UPAYProc
    {
        /// <summary>
        /// Calls the UPAY backend directly, without the InterfaceId check that ThirdPayProc.General
        /// applies, and returns its flag with its resObj and msgInfo as the backend left them.
        /// </summary>
        public static bool General(Object reqObj, out Object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;

            if (CYInterface_UPAY.Proc.PosProc.General(reqObj, ref resObj, ref msgInfo))
            {
                return true;
            }

            return false;
        }
    }

    public class ZRJCZKProc
    {
        /// <summary>
        /// Succeeds only when the backend call succeeds and its response also carries a success
        /// ReturnCode; the envelope is then stripped so callers receive just its Data.
        /// </summary>
        public static bool General(Object reqObj, out Object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;

            if (CYInterface_ZRJCZK.Proc.PosProc.General(reqObj, ref resObj, ref msgInfo))
            {
                // Round-tripping through JSON lets whatever object the backend returned be read as
                // a CYInterface_Resp by its property names.
                CYInterface_Resp resp = JsonHelper.FromJson<CYInterface_Resp>(JsonHelper.ToJson(resObj));
                if (resp == null)
                {
                    msgInfo = ErrorMsg.E2001("接口调用失败");
                    return false;
                }
                else if (resp.ReturnCode != "00"&& resp.ReturnCode != "0")
                {
                    msgInfo = ErrorMsg.E0(resp.ReturnMsg);
                    return false;
                }
                else
                {
                    // Replaces the envelope with its payload, so on success resObj is resp.Data,
                    // which may itself be null.
                    resObj = resp.Data;
                    return true;
                }
            }
            // Reached only when the backend call itself fails; msgInfo is then whatever the
            // backend set.
            return false;
        }
    }

    public class YLPAYProc
    {
        /// <summary>
        /// Pass-through to the YLPAY backend; on false, msgInfo is only what that backend supplied.
        /// </summary>
        public static bool General(Object reqObj, out Object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;

            if (CYInterface_YLPAY.Proc.PosProc.General(reqObj, ref resObj, ref msgInfo))
            {
                return true;
            }
            return false;
        }
    }

    public class PosTongProc
    {
        /// <summary>
        /// Pass-through to the PosTong backend with the same contract as YLPAYProc.General.
        /// </summary>
        public static bool General(Object reqObj, out Object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;

            if (CYInterface_PosTong.Proc.PosProc.General(reqObj, ref resObj, ref msgInfo))
            {
                return true;
            }
            return false;
        }
    }

    public class IEGOProc
    {
        /// <summary>
        /// (0099)会员权益查询
        /// </summary>
        public static bool General(Object reqObj, out Object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;

            // The backend's flag is returned directly, so response and error details come only
            // from the ref arguments it fills.
            return CYInterface_IEGO.Proc.PosProc.General(reqObj, ref resObj, ref msgInfo);
        }
    }

    /// <summary>
    /// Each method forwards to one CYInterface_MaoKu PosProc call and returns its flag; the names
    /// differ between layers, for example UseCouponCheck_MaoKu calls UseCheckCoupon_V2 and
    /// QueryCoupon_MaoKu calls QueryCoupon.
    /// </summary>
    public class MaoKuProcNew
    {
        /// <summary>
        /// (0101)查询优惠券
        /// </summary>
        public static bool QueryCoupon_MaoKu(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            return CYInterface_MaoKu.Proc.PosProc.QueryCoupon(reqObj, ref resObj, ref msgInfo);
        }

        /// <summary>
        /// (0102/UseCoupon_V2)核销优惠券
        /// </summary>
        public static bool UseCoupon_MaoKu_V2(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            return CYInterface_MaoKu.Proc.PosProc.UseCoupon_V2(reqObj, ref resObj, ref msgInfo);
        }

        /// <summary>
        /// （0102/UseCheckCoupon_V2）验证优惠券
        /// </summary>
        public static bool UseCouponCheck_MaoKu(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            return CYInterface_MaoKu.Proc.PosProc.UseCheckCoupon_V2(reqObj, ref resObj, ref msgInfo);
        }

        /// <summary>
        ///  (0103/CancelCoupon_V2)核销交易冲正
        /// </summary>
        public static bool CancelCoupon_V2(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            return CYInterface_MaoKu.Proc.PosProc.CancelCoupon_V2(reqObj, ref resObj, ref msgInfo);
        }

        /// <summary>
        /// （0108）会员信息
        /// </summary>
        public static bool QueryMember_MaoKu(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            return CYInterface_MaoKu.Proc.PosProc.QueryMember(reqObj, ref resObj, ref msgInfo);
        }


        /// <summary>
        /// （0104）接收退货通知
        /// </summary>
        public static bool Return(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            return CYInterface_MaoKu.Proc.PosProc.Return(reqObj, ref resObj, ref msgInfo);
        }

        /// <summary>
        /// （0106/Inform_V2）接收购物通知
        /// </summary>
        public static bool Inform_V2(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            return CYInterface_MaoKu.Proc.PosProc.Inform_V2(reqObj, ref resObj, ref msgInfo);
        }

        /// <summary>
        /// （0110）指定会员加积分
        /// </summary>
        public static bool AddCent(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            return CYInterface_MaoKu.Proc.PosProc.AddCent(reqObj, ref resObj, ref msgInfo);
        }
    }

    /// <summary>
    /// The single-call methods here turn the backend's string error into E2001, with a fixed
    /// summary as the message and the backend string as the detail, and pass the backend's resObj
    /// through unchanged on success.
    /// </summary>
    public class MoBoYunZhouProc
    {
        /// <summary>
        /// 墨博云舟会员二维码查询
        /// </summary>
        public static bool Proc_CardInquiryInfo(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            // The backend reports errors as text in result; starting from an empty string means
            // E2001 gets "" as its detail if the backend writes nothing.
            string result = "";
            if (CYInterface_MBYZ.Proc.PosProc.Proc_CardInquiryInfo(reqObj, ref resObj, ref result))
            {
                return true;
            }
            else
            {
                msgInfo = ErrorMsg.E2001("墨博云舟接口调用失败！", result, "");
                return false;
            }
        }

        /// <summary>
        /// 墨博云舟会员基本信息查询
        /// </summary>
        public static bool Proc_MemberSimpleInfo(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            string result = "";
            if (CYInterface_MBYZ.Proc.PosProc.Proc_MemberSimpleInfo(reqObj, ref resObj, ref result))
            {
                return true;
            }
            else
            {
                msgInfo = ErrorMsg.E2001("墨博云舟接口调用失败！", result, "");
                return false;
            }
        }

        /// <summary>
        /// 墨博云舟优惠券查询
        /// </summary>
        public static bool Proc_CouponSn(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            string result = "";
            if (CYInterface_MBYZ.Proc.PosProc.Proc_CouponSn(reqObj, ref resObj, ref result))
            {
                return true;
            }
            else
            {
                msgInfo = ErrorMsg.E2001("墨博云舟接口调用失败！", result, "");
                return false;
            }
        }

        /// <summary>
        /// （墨博）会员可用优惠券查询
        /// </summary>
        public static bool Proc_CouponList(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            string result = "";
            if (CYInterface_MBYZ.Proc.PosProc.Proc_CouponList(reqObj, ref resObj, ref result))
            {
                return true;
            }
            else
            {
                msgInfo = ErrorMsg.E2001("墨博云舟接口调用失败！", result, "");
                return false;
            }
        }

        /// <summary>
        /// （会员卡号优惠券查询）会员可用优惠券查询
        /// </summary>
        public static bool Proc_CouponList_ByCardNo(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            // Makes two backend calls in sequence: it resolves the card number to a member through
            // the card inquiry, then lists that member's coupons using the original request with
            // memberId added.
            resObj = null;
            msgInfo = null;
            // The request is rebuilt as a JObject so fields can be read by name and memberId
            // inserted later; it must contain a "data" object, otherwise the cast yields null and
            // reading cardNo throws.
            JObject data = JsonHelper.FromJson<JObject>(JsonHelper.ToJson(reqObj));
            JObject inputData = (JObject)data["data"];
            string cardNo = (string)inputData["cardNo"];
            // The card inquiry payload is queryType "1" with the card number taken from
            // data.cardNo.
            Object memberData = new
            {
                cardNo = JsonHelper.GetJObjectValue(inputData, "cardNo"),
                queryType = "1",
            };
            // Envelope for the inquiry: channelId is the MBYZ enum value as a decimal string, and
            // sktno and storeId are copied from the top level of the incoming request.
            Object jsonData1 = new
            {
                channelId = ((int)CYInterface_MBYZ.Proc.InterfaceFlagEnum.MBYZ).ToString(),
                sktno = JsonHelper.GetJObjectValue(data, "sktno"),
                storeId = JsonHelper.GetJObjectValue(data, "storeId"),
                data = memberData
            };

            object memberResObj;
            // Proc_CardInquiryInfo sets msgInfo itself on failure, so its E2001 normally reaches
            // the caller; the E3001 below is used only if msgInfo is still null.
            if (!Proc_CardInquiryInfo(jsonData1, out memberResObj, out msgInfo))
            {
                if (msgInfo == null)
                {
                    msgInfo = ErrorMsg.E3001("会员查询失败！", "墨博二维码查询失败");
                }

                return false;
            }
            else
            {
                // memberResObj is converted to a JObject so memberId can be read by name; a null
                // result is reported as an empty response rather than as a backend failure.
                JObject memberDataNew = JsonHelper.FromJson<JObject>(JsonHelper.ToJson(memberResObj));
                if (memberDataNew == null)
                {
                    msgInfo = ErrorMsg.E3001("会员查询失败！", "墨博二维码查询失败,返回参数为空！");
                    return false;
                }
                else
                {
                    string memberId = JsonHelper.GetJObjectValue(memberDataNew, "memberId");
                    // inputData is the same token held inside data, so this write adds memberId to
                    // the request passed to Proc_CouponList below; cardNo and the other fields
                    // stay as sent.
                    inputData["memberId"] = memberId;
                    string result = "";
                    // Calls the backend directly rather than this class's Proc_CouponList, with
                    // the same E2001 handling; on success resObj carries the coupon-list response.
                    if (CYInterface_MBYZ.Proc.PosProc.Proc_CouponList(data, ref resObj, ref result))
                    {
                        return true;
                    }
                    else
                    {
                        msgInfo = ErrorMsg.E2001("墨博云舟接口调用失败！", result, "");
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// （手机号优惠券查询）会员可用优惠券查询
        /// </summary>
        public static bool Proc_CouponList_ByPhone(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            // Follows the same two-step flow as Proc_CouponList_ByCardNo, but finds the member by
            // mobile number through Proc_MemberSimpleInfo.
            resObj = null;
            msgInfo = null;
            JObject data = JsonHelper.FromJson<JObject>(JsonHelper.ToJson(reqObj));
            JObject inputData = (JObject)data["data"];
            string cardNo = (string)inputData["cardNo"];
            // The phone number is read from the request's cardNo field, so callers put the mobile
            // number there; queryType is "phone" instead of "1".
            Object memberData = new
            {
                mobilePhone = JsonHelper.GetJObjectValue(inputData, "cardNo"),
                queryType = "phone",
            };
            Object jsonData1 = new
            {
                channelId = ((int)CYInterface_MBYZ.Proc.InterfaceFlagEnum.MBYZ).ToString(),
                sktno = JsonHelper.GetJObjectValue(data, "sktno"),
                storeId = JsonHelper.GetJObjectValue(data, "storeId"),
                data = memberData
            };
            object memberResObj;
            // As with the card inquiry, the fallback E3001 applies only when Proc_MemberSimpleInfo
            // leaves msgInfo null.
            if (!Proc_MemberSimpleInfo(jsonData1, out memberResObj, out msgInfo))
            {
                if (msgInfo == null)
                {
                    msgInfo = ErrorMsg.E3001("会员查询失败！", "（墨博）手机号查询会员失败");
                }

                return false;
            }
            else
            {
                JObject memberDataNew = JsonHelper.FromJson<JObject>(JsonHelper.ToJson(memberResObj));
                if (memberDataNew == null)
                {
                    msgInfo = ErrorMsg.E3001("会员查询失败！", "（墨博）手机号查询失败,返回参数为空！");
                    return false;
                }
                else
                {
                    // This lookup yields the member's id under "id", not "memberId" as the card
                    // inquiry does, but it is stored as memberId for the coupon-list call.
                    string memberId = JsonHelper.GetJObjectValue(memberDataNew, "id");
                    inputData["memberId"] = memberId;
                    string result = "";
                    if (CYInterface_MBYZ.Proc.PosProc.Proc_CouponList(data, ref resObj, ref result))
                    {
                        return true;
                    }
                    else
                    {
                        msgInfo = ErrorMsg.E2001("墨博云舟接口调用失败！", result, "");
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// 墨博云舟优惠券核销
        /// </summary>
        public static bool Proc_CouponWriteBack(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            string result = "";
            if (CYInterface_MBYZ.Proc.PosProc.Proc_CouponWriteBack(reqObj, ref resObj, ref result))
            {
                return true;
            }
            else
            {
                msgInfo = ErrorMsg.E2001("墨博云舟接口调用失败！", result, "");
                return false;
            }
        }

        /// <summary>
        /// 墨博云舟组合消费优惠券核销
        /// </summary>
        public static bool Proc_CouponBatchWriteBack(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            string result = "";
            // Same wrapping as Proc_CouponWriteBack, but for the combined-consumption batch call;
            // the whole request is forwarded as given.
            if (CYInterface_MBYZ.Proc.PosProc.Proc_CouponBatchWriteBack(reqObj, ref resObj, ref result))
            {
                return true;
            }
            else
            {
                msgInfo = ErrorMsg.E2001("墨博云舟接口调用失败！", result, "");
                return false;
            }
        }

        /// <summary>
        /// 墨博云舟交易详情查询
        /// </summary>
        public static bool Proc_GetPosTradeDetail(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            string result = "";
            if (CYInterface_MBYZ.Proc.PosProc.Proc_GetPosTradeDetail(reqObj, ref resObj, ref result))
            {
                return true;
            }
            else
            {
                msgInfo = ErrorMsg.E2001("墨博云舟接口调用失败！", result, "");
                return false;
            }
        }

        /// <summary>
        /// 储值卡消费
        /// </summary>
        public static bool Proc_GWKsale(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            string result = "";
            // The backend method is Proc_GWKSale with a capital S, while this wrapper is
            // Proc_GWKsale; callers must use the wrapper's spelling.
            if (CYInterface_MBYZ.Proc.PosProc.Proc_GWKSale(reqObj, ref resObj, ref result))
            {
                return true;
            }
            else
            {
                msgInfo = ErrorMsg.E2001("墨博云舟接口调用失败！", result, "");
                return false;
            }
        }

        /// <summary>
        /// 储值卡退货
        /// </summary>
        public static bool Proc_GWKRefund(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            string result = "";
            if (CYInterface_MBYZ.Proc.PosProc.Proc_GWKRefund(reqObj, ref resObj, ref result))
            {
                return true;
            }
            else
            {
                msgInfo = ErrorMsg.E2001("墨博云舟接口调用失败！", result, "");
                return false;
            }
        }

        /// <summary>
        /// 墨博储值卡查询余额
        /// </summary>
        public static bool Proc_GWKQuery(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            string result = "";
            if (CYInterface_MBYZ.Proc.PosProc.Proc_GWKQuery(reqObj, ref resObj, ref result))
            {
                return true;
            }
            else
            {
                msgInfo = ErrorMsg.E2001("墨博云舟接口调用失败！", result, "");
                return false;
            }
        }
    }

    public class YHCLXSProc
    {
        /// <summary>
        /// 韵恒策划会员积分消费抵扣接口
        /// </summary>
        public static bool General(Object reqObj, out Object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;

            // Same backend as the YHCLXS branch of ThirdPayProc.General, called here without the
            // InterfaceId check.
            return CYInterface_YHCLXS.Proc.PosProc.General(reqObj, ref resObj, ref msgInfo);
        }
    }
}
