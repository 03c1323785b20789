/*
 * Forwards a request to CYInterface_JH.Proc.PosProc.General; when that returns false, its error
 * string becomes a MsgInfo via ErrorMsg.E2001.
 */
using CommonService.PubData;
using CommonService.Utils.Common;
using System;

namespace ThirdPartyInterface.JHWEB
{
    public class JHWEBProc
    {
        /// <summary>
        /// CY通用接口
        /// </summary>
        public static bool General(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            String retstr;
            if (!CYInterface_JH.Proc.PosProc.General(reqObj, out resObj, out retstr))
            {
                msgInfo = ErrorMsg.E2001(retstr);
                return false;
              }

            return true;
        }
    }
}
