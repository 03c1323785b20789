// Stand-in for the maker's sales component SyviRaSale (box-barcode requests). The system it
// forwards to cannot be reached from here, so every call refuses: false, with the reason.
using CommonService.PubData;

namespace SyviRaSale.Proc
{
    public class SyviRaProc
    {
        private const string Unreachable = "SyviRa 条码接口不可用";

        public static bool QueryBoxCode(object reqObj, ref object resObj, ref MsgInfo msgInfo)
        {
            msgInfo = ErrorMsg.E2001(Unreachable);
            return false;
        }

        public static bool SaveBoxCode(object reqObj, ref object resObj, ref MsgInfo msgInfo)
        {
            msgInfo = ErrorMsg.E2001(Unreachable);
            return false;
        }
    }
}
