/*
 * Two static pass-through methods send the request to KJFP_BW or QueryFP_BW of
 * CYInterface_DZFP_BW.Proc.PosProc and return that call's bool, response and MsgInfo.
 */
using CommonService.PubData;

namespace ThirdPartyInterface.DZFP_BWY
{
    class Data
    { 
    
    }
    public class DZFPProc_BWY
    {
        /// <summary>
        /// 开具发票接口
        /// </summary>
        public static bool FPKJ_BWY(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            // Passing the same out variables on to the callee means the caller receives exactly
            // what KJFP_BW assigned, not these initial nulls.
            resObj = null;
            msgInfo = null;
            if (CYInterface_DZFP_BW.Proc.PosProc.KJFP_BW(reqObj, out resObj, out msgInfo))
            {
                return true;
            }
            return false;

        }
        /// <summary>
        /// 发票查验接口
        /// </summary>
        public static bool FPCX_BWY(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            if (CYInterface_DZFP_BW.Proc.PosProc.QueryFP_BW(reqObj, out resObj, out msgInfo))
            {
                return true;
            }
            return false;
        }

    }
}
