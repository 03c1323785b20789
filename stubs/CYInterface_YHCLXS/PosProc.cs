// Stand-in for the maker's client library CYInterface_YHCLXS (the 银联存量小商户平台 connector). The remote platform
// it talks to cannot be reached from here, so every call refuses: false, with the reason.
using CommonService.PubData;

namespace CYInterface_YHCLXS.Proc
{
    public class PosProc
    {
        private const string Unreachable = "银联存量小商户平台接口不可用";

        public static bool General(object reqObj, ref object resObj, ref MsgInfo msgInfo)
        {
            msgInfo = ErrorMsg.E2001(Unreachable);
            return false;
        }
    }
}
