/*
 * Forwards an untyped request to CYInterface_HDCRM.Proc.PosProc.General and returns that call's
 * bool, response object and MsgInfo unchanged.
 */
using CommonService.PubData;

namespace ThirdPartyInterface.HDCRM
{
    public class HDCRMProc
    {
        /// <summary>
        /// CY通用接口
        /// </summary>
        public static bool General(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            if (CYInterface_HDCRM.Proc.PosProc.General(reqObj, out resObj, out msgInfo))
            {
                return true;
            }
            return false;
        }
    }

}
