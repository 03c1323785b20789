// Stand-in for the maker's client library CYInterface_SJGO (the SJGO 平台 connector). The remote platform
// it talks to cannot be reached from here, so every call refuses: false, with the reason.
using CommonService.PubData;

namespace CYInterface_SJGO.Proc
{
    public class PosProc
    {
        private const string Unreachable = "SJGO 平台接口不可用";

        public static bool General(object reqObj, ref object resObj, ref string result)
        {
            result = Unreachable;
            return false;
        }
    }
}
