/*
 * Forwards a request to CYInterface_WLMQJCFP.Proc.PosProc.General, which reports failure as a
 * plain string. On false, that string is wrapped into a MsgInfo through ErrorMsg.E2001, so callers
 * get the same signature as the other wrappers.
 */
using System;
using CommonService.PubData;

namespace ThirdPartyInterface.DZFP_WLMQJC
{
    public class DZFP_WLMQJCProc
    {
        /// <summary>
        /// CY通用接口
        /// </summary>
        public static bool General(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            String retstr;
            if (CYInterface_WLMQJCFP.Proc.PosProc.General(reqObj, out resObj, out retstr))
            {
                return true;
            }
            else
            {
                msgInfo = ErrorMsg.E2001(retstr);
                return false;
            }

        }
    }
}
