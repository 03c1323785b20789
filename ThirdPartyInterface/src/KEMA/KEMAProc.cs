/*
 * Two static methods forward a request to CYInterface_KEMA.Proc.PosProc.General and convert the
 * error string of a false result into a MsgInfo through ErrorMsg.E2001.
 */
using CommonService.PubData;
using CommonService.Utils.Common;
using System;

namespace ThirdPartyInterface.KEMA
{
    public class KEMAProc
    {
        /// <summary>
        /// CY通用接口
        /// </summary>
        public static bool General(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            String retstr;
            if (!CYInterface_KEMA.Proc.PosProc.General(reqObj, out resObj, out retstr))
            {
                msgInfo = ErrorMsg.E2001(retstr);
                return false;
            }

            return true;
        }

        public static bool Procl_SelectCoupon(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            String retstr;
            // Calls the same General method with the same arguments as General above, so both
            // methods behave identically for a given request.
            if (!CYInterface_KEMA.Proc.PosProc.General(reqObj, out resObj, out retstr))
            {
                msgInfo = ErrorMsg.E2001(retstr);
                return false;
            }

            return true;
        }
    }
}
