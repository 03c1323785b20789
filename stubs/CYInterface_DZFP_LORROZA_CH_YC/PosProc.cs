// Stand-in for the maker's client library CYInterface_DZFP_LORROZA_CH_YC (the 电子发票平台 connector). The remote platform
// it talks to cannot be reached from here, so every call refuses: false, with the reason.
using CommonService.PubData;

namespace CYInterface_DZFP_LORROZA_CH_YC.Proc
{
    public class PosProc
    {
        private const string Unreachable = "电子发票平台接口不可用";

        public static bool General(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = ErrorMsg.E2001(Unreachable);
            return false;
        }
    }
}
