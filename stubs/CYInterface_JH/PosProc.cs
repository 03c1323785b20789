// Stand-in for the maker's client library CYInterface_JH (the JH 平台 connector). The remote platform
// it talks to cannot be reached from here, so every call refuses: false, with the reason.
using CommonService.PubData;

namespace CYInterface_JH.Proc
{
    public class PosProc
    {
        private const string Unreachable = "JH 平台接口不可用";

        public static bool General(object reqObj, out object resObj, out string retstr)
        {
            resObj = null;
            retstr = Unreachable;
            return false;
        }
    }
}
