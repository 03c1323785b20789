
namespace ThirdPartyInterface.SyviRa
{
    /// <summary>
    /// Thin facade that forwards box-barcode requests to the sales component's SyviRaProc of the
    /// same name; the boolean result is returned unchanged.
    /// </summary>
    public class SyviRaProc
    {
        #region ------------- 对外接口 --------------

        /// <summary>
        /// 提交条码请求
        /// </summary>
        public static bool QueryBoxCode(object reqObj, out object resObj, out CommonService.PubData.MsgInfo msgInfo)
        {
            // Out parameters must be assigned before being passed by ref to the sales component.
            resObj = null;
            msgInfo = null;
            if (SyviRaSale.Proc.SyviRaProc.QueryBoxCode(reqObj, ref resObj, ref msgInfo))
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// 保存条码请求
        /// </summary>
        public static bool SaveBoxCode(object reqObj, out object resObj, out CommonService.PubData.MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            if (SyviRaSale.Proc.SyviRaProc.SaveBoxCode(reqObj, ref resObj, ref msgInfo))
            {
                return true;
            }
            else return false;
        }

        #endregion
    }
}
