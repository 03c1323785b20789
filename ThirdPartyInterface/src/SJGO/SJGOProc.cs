/*
 * Calls CYInterface_SJGO's PosProc.General, which reports failure as a plain string rather than a
 * MsgInfo; on false that string, null if never written, is wrapped by ErrorMsg.E2001.
 */
using CommonService.PubData;

namespace ThirdPartyInterface.SJGO
{
    public class SJGOProc
    {
        public static bool General(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            string result = null;
            if (CYInterface_SJGO.Proc.PosProc.General(reqObj, ref resObj, ref result))
            {
                return true;
            }
            else
            {
                msgInfo = ErrorMsg.E2001(result);
                return false;
            }
        }
    }
}
