// Stand-in for the maker's client library CYInterface_JDFW (the 京东服务平台 connector). The remote platform
// it talks to cannot be reached from here, so every call refuses: false, with the reason.
using CommonService.PubData;

namespace CYInterface_JDFW.Proc
{
    public class PosProc
    {
        private const string Unreachable = "京东服务平台接口不可用";

        public static bool General(object reqObj, out object resObj, out string retstr)
        {
            resObj = null;
            retstr = Unreachable;
            return false;
        }
    }
}
