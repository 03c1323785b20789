/*
 * Forwards an untyped request to CYInterface_CDKGCZK.Proc.PosProc.General and hands back its
 * success flag, response object and MsgInfo unchanged.
 */
using CommonService.PubData;
using CommonService.Utils.Common;

namespace ThirdPartyInterface.CDKGCZK
{
    public class CDKGCZKProc
    {
        public static bool General(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            if (CYInterface_CDKGCZK.Proc.PosProc.General(reqObj, out resObj, out msgInfo))
            {
                return true;
            }
            return false;
        }
    }

}
