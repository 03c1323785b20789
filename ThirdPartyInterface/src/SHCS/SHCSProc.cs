/*
 * Forwards a request to CYInterface_SHCS's PosProc.General and returns its flag; on failure
 * msgInfo holds whatever that call set, possibly null.
 */
using CommonService;
using CommonService.PubData;

namespace ThirdPartyInterface.SHCS
{
    public class SHCSProc
    {
        public static bool General(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            if (CYInterface_SHCS.Proc.PosProc.General(reqObj, ref resObj, ref msgInfo))
            {
                return true;
            }

            return false;
        }
    }
}
