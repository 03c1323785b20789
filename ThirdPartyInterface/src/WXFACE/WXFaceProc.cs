/*
 * Passes the request unchanged to CYInterface_WXFACE.Proc.PosProc.General and returns its result;
 * resObj and msgInfo hold whatever that call sets, including on failure.
 */
using CommonService.PubData;

namespace ThirdPartyInterface.WXFACE
{
    public class WXFaceProc
    {
        /// <summary>
        /// 刷脸服务通用接口
        /// </summary>
        public static bool General(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            if (CYInterface_WXFACE.Proc.PosProc.General(reqObj, out resObj, out msgInfo))
            {
                return true;
            }
            return false;
        }
    }
}
