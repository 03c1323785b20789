/*
 * Four static pass-through methods, each sending the untyped request to one method of
 * CYInterface_DZFP.Proc.PosProc: General, CancelFP, KJFP or QueryFP. Each returns that call's
 * bool, along with the response object and MsgInfo it set. The methods share no state and can be
 * called in any order. All request handling and error reporting happen in the callee.
 */
using CommonService.PubData;

namespace ThirdPartyInterface.DZFP
{
    public class DZFPProc
    {
        /// <summary>
        /// CY通用接口
        /// </summary>
        public static bool General(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            // C# requires out parameters to be assigned before returning; the callee's own out
            // arguments overwrite these nulls on every path.
            resObj = null;
            msgInfo = null;
            if (CYInterface_DZFP.Proc.PosProc.General(reqObj, out resObj, out msgInfo))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 冲红接口
        /// </summary>
        public static bool Cancel(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            if (CYInterface_DZFP.Proc.PosProc.CancelFP(reqObj, out resObj, out msgInfo))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 开具发票接口
        /// </summary>
        public static bool FPKJ(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            if (CYInterface_DZFP.Proc.PosProc.KJFP(reqObj, out resObj, out msgInfo))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 发票查验接口
        /// </summary>
        public static bool FPCX(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            if (CYInterface_DZFP.Proc.PosProc.QueryFP(reqObj, out resObj, out msgInfo))
            {
                return true;
            }
            return false;
        }
    }
}
