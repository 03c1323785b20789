/*
 * Placeholder handler that prepares a default response with O2OSaleProc_BestPay3.IniData, sets a
 * not-connected message, logs the operation type and returns -1.
 */
using PosProcLibrary.Data;
using PosProcLibrary.Utils;

namespace PosProcLibrary.Proc
{
    /// <summary>
    /// 联通沃支付。接口的服务码、地址和签名规则不在本程序中, 这里只记录请求并返回失败。
    /// </summary>
    public class O2OSaleProc_Wopay
    {
        public static int PosPay_o2o_Wopay(PosO2ORequest request, out PosO2OResponse response)
        {
            O2OSaleProc_BestPay3.IniData(out response);
            response.ReturnMsg = "联通沃支付:接口未接入";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, "[联通沃支付] 操作类型:" + request.Req_Work.AppType + " " + response.ReturnMsg);
            return -1;
        }
    }
}
