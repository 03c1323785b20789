// Stand-in for the maker's client library CYInterface_MaoKu (the 猫酷平台 connector). The remote platform
// it talks to cannot be reached from here, so every call refuses: false, with the reason.
using CommonService.PubData;

namespace CYInterface_MaoKu.Proc
{
    public class PosProc
    {
        private const string Unreachable = "猫酷平台接口不可用";

        public static bool QueryCoupon(object reqObj, ref object resObj, ref MsgInfo msgInfo)
        {
            msgInfo = ErrorMsg.E2001(Unreachable);
            return false;
        }

        public static bool UseCoupon_V2(object reqObj, ref object resObj, ref MsgInfo msgInfo)
        {
            msgInfo = ErrorMsg.E2001(Unreachable);
            return false;
        }

        public static bool UseCheckCoupon_V2(object reqObj, ref object resObj, ref MsgInfo msgInfo)
        {
            msgInfo = ErrorMsg.E2001(Unreachable);
            return false;
        }

        public static bool CancelCoupon_V2(object reqObj, ref object resObj, ref MsgInfo msgInfo)
        {
            msgInfo = ErrorMsg.E2001(Unreachable);
            return false;
        }

        public static bool QueryMember(object reqObj, ref object resObj, ref MsgInfo msgInfo)
        {
            msgInfo = ErrorMsg.E2001(Unreachable);
            return false;
        }

        public static bool Return(object reqObj, ref object resObj, ref MsgInfo msgInfo)
        {
            msgInfo = ErrorMsg.E2001(Unreachable);
            return false;
        }

        public static bool Inform_V2(object reqObj, ref object resObj, ref MsgInfo msgInfo)
        {
            msgInfo = ErrorMsg.E2001(Unreachable);
            return false;
        }

        public static bool AddCent(object reqObj, ref object resObj, ref MsgInfo msgInfo)
        {
            msgInfo = ErrorMsg.E2001(Unreachable);
            return false;
        }
    }
}
