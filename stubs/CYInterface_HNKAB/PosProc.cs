// Stand-in for the maker's client library CYInterface_HNKAB (the HNKAB 离岛免税平台 connector). The remote
// platform it talks to cannot be reached from here, so every call refuses: false, with the reason.
using CommonService.PubData;

namespace CYInterface_HNKAB.Proc
{
    public class PosProc
    {
        private const string Unreachable = "HNKAB 平台接口不可用";

        public static bool General(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = ErrorMsg.E2001(Unreachable);
            return false;
        }

        public static bool General(string reqJson, ref object resObj, ref MsgInfo msgInfo)
        {
            msgInfo = ErrorMsg.E2001(Unreachable);
            return false;
        }
    }
}
