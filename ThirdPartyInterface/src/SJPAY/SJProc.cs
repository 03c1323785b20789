/*
 * Calls CYInterface_SJPAY's PosProc.General, which reports errors as a string; on failure that
 * string becomes an E2001 MsgInfo and is also logged at info level after a failure prefix.
 */
using CommonService;
using CommonService.PubData;

namespace ThirdPartyInterface.SJPAY
{
    public class SJProc
    {
        public static bool General(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            string result = "";
            if (CYInterface_SJPAY.Proc.PosProc.General(reqObj, ref resObj, ref result))
            {
                return true;
            }
            else
            {
                msgInfo = ErrorMsg.E2001(result);
                LogHelper.Info("调用接口失败:" + result, "");
                return false;
            }
        }
    }
}
