/*
 * Adapts CYInterface_TRTZT's PosProc.General to the out-parameter signature: a success passes its
 * response through, while a failure string is turned into an E2001 MsgInfo and logged.
 */
using CommonService;
using CommonService.PubData;

namespace ThirdPartyInterface.TRTZT
{
    public class TRTZTProc
    {
        public static bool General(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            string result = "";
            if (CYInterface_TRTZT.Proc.PosProc.General(reqObj, ref resObj, ref result))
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
