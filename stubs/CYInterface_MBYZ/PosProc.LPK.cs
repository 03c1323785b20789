// Stand-in for the maker's client library CYInterface_MBYZ: its 礼品卡 (gift card) calls. The remote platform
// cannot be reached from here, so every call refuses: false, with the reason.
namespace CYInterface_MBYZ.Proc
{
    public partial class PosProc
    {
        public static bool Proc_LPKInfo(object reqObj, ref object resObj, ref string result)
        {
            result = Unreachable;
            return false;
        }

        public static bool Proc_LPKSale(object reqObj, ref object resObj, ref string result)
        {
            result = Unreachable;
            return false;
        }

        public static bool Proc_LPKRefund(object reqObj, ref object resObj, ref string result)
        {
            result = Unreachable;
            return false;
        }

        public static bool Proc_LPKQuery(object reqObj, ref object resObj, ref string result)
        {
            result = Unreachable;
            return false;
        }
    }
}
