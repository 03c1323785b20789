/*
 * Forwards a member-payment request unchanged to PosProc.General and returns its boolean result,
 * with resObj and msgInfo left at whatever that call sets them to.
 */
using CYInterface_PayAsMember_UMS.Proc;
using CommonService.PubData;
using CommonService.Utils.Common;

namespace ThirdPartyInterface.PayAsMem_UMS
{
    public class PayAsMemUMSProc
    {
        public static bool General(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;

            if(PosProc.General(reqObj,ref resObj,ref msgInfo))
            {
                return true;
            }
            else
                return false;
                
        }
    }
}
