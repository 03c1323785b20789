// Stand-in for the maker's client library CYInterface_IEGO (the IEGO 平台 connector). The remote platform
// it talks to cannot be reached from here, so every call refuses: false, with the reason.
using CommonService.PubData;

namespace CYInterface_IEGO.Proc
{
    public class PosProc
    {
        private const string Unreachable = "IEGO 平台接口不可用";

        public static bool General(object reqObj, ref object resObj, ref MsgInfo msgInfo)
        {
            msgInfo = ErrorMsg.E2001(Unreachable);
            return false;
        }

        public static bool General<T>(object reqObj, out T resObj, out MsgInfo msgInfo)
        {
            resObj = default(T);
            msgInfo = ErrorMsg.E2001(Unreachable);
            return false;
        }
    }
}
