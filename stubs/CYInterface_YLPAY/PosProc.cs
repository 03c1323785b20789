// Stand-in for the maker's client library CYInterface_YLPAY (the 银联平台 connector). The remote platform
// it talks to cannot be reached from here, so every call refuses: false, with the reason.
using CommonService.PubData;

namespace CYInterface_YLPAY.Proc
{
    public class PosProc
    {
        private const string Unreachable = "银联平台接口不可用";

        public static bool General(object reqObj, ref object resObj, ref MsgInfo msgInfo)
        {
            msgInfo = ErrorMsg.E2001(Unreachable);
            return false;
        }
    }
}
