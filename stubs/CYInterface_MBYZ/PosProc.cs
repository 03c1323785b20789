// Stand-in for the maker's client library CYInterface_MBYZ (the 墨博云舟平台 connector). The remote platform
// it talks to cannot be reached from here, so every call refuses: false, with the reason.
using CommonService.PubData;

namespace CYInterface_MBYZ.Proc
{
    public partial class PosProc
    {
        private const string Unreachable = "墨博云舟平台接口不可用";

        public static bool Proc_CardInquiryInfo(object reqObj, ref object resObj, ref string result)
        {
            result = Unreachable;
            return false;
        }

        public static bool Proc_MemberSimpleInfo(object reqObj, ref object resObj, ref string result)
        {
            result = Unreachable;
            return false;
        }

        public static bool Proc_CouponSn(object reqObj, ref object resObj, ref string result)
        {
            result = Unreachable;
            return false;
        }

        public static bool Proc_CouponList(object reqObj, ref object resObj, ref string result)
        {
            result = Unreachable;
            return false;
        }

        public static bool Proc_CouponWriteBack(object reqObj, ref object resObj, ref string result)
        {
            result = Unreachable;
            return false;
        }

        public static bool Proc_CouponBatchWriteBack(object reqObj, ref object resObj, ref string result)
        {
            result = Unreachable;
            return false;
        }

        public static bool Proc_GetPosTradeDetail(object reqObj, ref object resObj, ref string result)
        {
            result = Unreachable;
            return false;
        }

        public static bool Proc_GWKSale(object reqObj, ref object resObj, ref string result)
        {
            result = Unreachable;
            return false;
        }

        public static bool Proc_GWKRefund(object reqObj, ref object resObj, ref string result)
        {
            result = Unreachable;
            return false;
        }

        public static bool Proc_GWKQuery(object reqObj, ref object resObj, ref string result)
        {
            result = Unreachable;
            return false;
        }
    }
}
