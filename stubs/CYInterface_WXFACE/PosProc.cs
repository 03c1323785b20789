// Stand-in for the maker's client library CYInterface_WXFACE (the 微信刷脸平台 connector). The remote platform
// it talks to cannot be reached from here, so every call refuses: false, with the reason.
using CommonService.PubData;

namespace CYInterface_WXFACE.Proc
{
    public class PosProc
    {
        private const string Unreachable = "微信刷脸平台接口不可用";

        public static bool General(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = ErrorMsg.E2001(Unreachable);
            return false;
        }
    }
}
