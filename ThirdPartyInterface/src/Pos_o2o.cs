/*
 * Drives one request through a fixed order: two init steps, then a pre-save for SALE, REFUND and
 * CANCEL, then the platform call chosen by AppType, then Save unless that call returned -1. A
 * failed save is only logged and does not change the returned code.
 */
using CommonService;
using CommonService.PubData;
using ThirdPartyInterface.PrivoLix;

namespace ThirdPartyInterface
{
    /// <summary>
    /// 扫码付入口（PRIVOLIX 平台）：读款台与平台配置，消费、退款、撤销前预保存流水，按 AppType 调平台，调用成功后保存结果。
    /// 返回平台的结果码，-1 为失败；response 总有值，失败原因在 returnMsg。
    /// </summary>
    public class Pos_o2o
    {
        public static int PosPay_o2o(P_PosO2OPay request, ref R_PosO2OPay response)
        {
            string msg;
            MsgInfo msgInfo;
            BasePrivoLixCFG basePrivoLix = null;
            response = new R_PosO2OPay();
            // The config step runs only if the first init succeeded; either failure leaves its
            // message in msg.
            if (!O2OSaleProc_PrivoLix.InitData_PrivoLix(ref request, out msg)
                || !O2OSaleProc_PrivoLix.InitData_PrivoLixByCFG(ref request, 0, request.ShopId, out msg, ref basePrivoLix))
            {
                response.returnMsg = msg;
                return -1;
            }

            PrivoLixProc proc = new PrivoLixProc();
            // A null AppType becomes empty and falls to the default branch; upper-casing lets
            // "sale" match SALE.
            string appType = (request.AppType ?? "").ToUpper();
            if ((appType == "SALE" || appType == "REFUND" || appType == "CANCEL") && !proc.PreSave(request, out msgInfo))
            {
                response.returnMsg = msgInfo?.msg;
                return -1;
            }

            int result;
            switch (appType)
            {
                // Each platform method replaces response through its out parameter.
                case "SALE": result = proc.Consume(request, basePrivoLix, out response); break;
                case "QUERY":
                case "SALEQUERY":
                case "REFUNDQUERY": result = proc.Query(request, basePrivoLix, out response); break;
                case "REFUND": result = proc.Refund(request, basePrivoLix, out response); break;
                case "CANCEL": result = proc.Cancel(request, basePrivoLix, out response); break;
                default:
                    response.returnMsg = "交易类型[AppType]错误";
                    return -1;
            }

            if (result != -1 && !proc.Save(request, response, out msgInfo))
            {
                LogHelper.Info("[PosPay_o2o]" + request.PosId, "保存支付结果失败：" + msgInfo?.msg, "O2O");
            }
            return result;
        }
    }
}
