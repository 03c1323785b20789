/*
 * Forwards an untyped request to CYInterface_DZFP_LORROZA_CH.Proc.PosProc.General and returns that
 * call's bool, response object and MsgInfo as they come back.
 */
using CommonService.PubData;

namespace ThirdPartyInterface.DZFP_LORROZA_CH
{
    public class DZFPCHProc
    {
        /// <summary>
        /// CY通用接口
        /// </summary>
        public static bool General(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            if (CYInterface_DZFP_LORROZA_CH.Proc.PosProc.General(reqObj, out resObj, out msgInfo))
            {
                return true;
            }
            return false;
        }
    }
}
