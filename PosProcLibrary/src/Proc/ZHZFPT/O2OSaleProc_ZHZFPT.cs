/*
 * Dispatches one O2O payment request to the sale, query or refund call of ZHZFPT according to its
 * AppType. Before dispatching, PosPay_o2o_ZHZFPT logs the start and, when Param3 is "THC", divides
 * the amounts on the request in place by 100. Each per-operation method writes its parameters to
 * the log, with the key masked as "***", and returns the result and response of the matching
 * ZHZFPT call unchanged.
 */
using System;
using System.Data.SqlClient;
using PosProcLibrary.Data;
using PosProcLibrary.Utils;

namespace PosProcLibrary.Proc.ZHZFPT
{
    /// <summary>
    /// 日志专属处理类[ZHZFPT]
    /// </summary>
    class O2OSaleProc_ZHZFPT
    {
        /// <summary>
        /// ZHZFPT O2O主动扫条码支付、SYL的商业模式统一处理
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int PosPay_o2o_ZHZFPT(PosO2ORequest request, out PosO2OResponse response)
        {
            int num = -1;
            string _tag = "[ZHZFPT]";
            // AppType must not be null, because ToUpper is called on it here and again in the
            // switch without a check.
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, _tag + "<2.1>开始处理: 操作类型:" + request.Req_Work.AppType.ToUpper());

            // The division changes the request object itself, so the caller sees the converted
            // amounts afterwards. For example, TotalFee "1250" becomes 12.5 and is stored as
            // "12.5". Empty amounts are left as they are.
            if (!string.IsNullOrEmpty(request.Req_Work.Param3) && request.Req_Work.Param3.Equals("THC"))
            {
                //以“分”为单位的整型 参加支付接口的参数 商户订单支付金额=n×100
                if (!string.IsNullOrEmpty(request.Req_Work.TotalFee))
                {
                    request.Req_Work.TotalFee = (CommonUtils.StringToDouble(request.Req_Work.TotalFee) / 100).ToString();
                }

                if (!string.IsNullOrEmpty(request.Req_Work.TotalFee_Old))
                {
                    request.Req_Work.TotalFee_Old = (CommonUtils.StringToDouble(request.Req_Work.TotalFee_Old) / 100).ToString();
                }
            }
            // The match ignores case, so "sale" and "SALE" both reach ZHZFPT_Sale.
            switch (request.Req_Work.AppType.ToUpper())
            {
                case "SALE":
                    num = ZHZFPT_Sale(request, out response);
                    break;
                case "QUERY":
                    num = ZHZFPT_Query(request, out response);
                    break;
                case "REFUND":
                    num = ZHZFPT_Refund(request, out response);
                    break;
                // An unknown type still assigns a new response, as the out parameter requires, and
                // carries a message saying that AppType is wrong.
                default:
                    num = -1;
                    response = new PosO2OResponse();
                    response.ReturnMsg = "交易类型[AppType]错误";
                    break;
            }

            return num;
        }

        /// <summary>
        /// ZHZFPT 付款操作
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int ZHZFPT_Sale(PosO2ORequest request, out PosO2OResponse response)
        {
            // The attach value and the order date appear only in the log text. The order date is
            // the local date in yyyyMMdd form at the time of logging.
            string _attach = "0";
            string _OrderDate = DateTime.Now.ToString("yyyyMMdd");
            string reqMsg = "收款台[" + request.Req_Work.PosId + "]外部订单_OrderNo[" + request.Req_Work.OutTradeNo + "] 金额[" + request.Req_Work.TotalFee + "] MerchantId[" + request.Req_Base.Mch_Id + "] SubMerchantId[" + request.Req_Base.Seller + "] Key[***] 付款码[" + request.Req_Work.BuyerCode + "] 分店[" + request.Req_Work.ShopId + "] OrderReqNo[" + request.Req_Work.ReceiptNo + "] 订单日期OrderDate[" + _OrderDate + "] 订单金额OrderAmt[" + request.Req_Work.TotalFee + "] 产品金额ProductAmt[" + request.Req_Work.TotalFee + "] 附加金额AttachAmt[" + _attach + "]";
            string _tag = "[ZHZFPT] <付款>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, _tag + "<2.2>处理参数:" + reqMsg);

            // The return code and response come straight from ZHZFPT.sale with no mapping.
            return ZHZFPT.sale(request, out response);
        }

        /// <summary>
        /// ZHZFPT 查询
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int ZHZFPT_Query(PosO2ORequest request, out PosO2OResponse response)
        {
            // The query log shows OutTradeNo, the fixed receipt number and today's date.
            string _OrderDate = DateTime.Now.ToString("yyyyMMdd");
            string reqMsg = "收款台[" + request.Req_Work.PosId + "] 外部订单_OrderNo[" + request.Req_Work.OutTradeNo + "]  OrderReqNo[" + request.Req_Work.ReceiptNo + "] OrderDate[" + _OrderDate + "]";
            string _tag = "[威富通] <查询>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, _tag + "<2.2>处理参数:" + reqMsg);

            return ZHZFPT.query(request, out response);
        }


        /// <summary>
        /// ZHZFPT 退款
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int ZHZFPT_Refund(PosO2ORequest request, out PosO2OResponse response)
        {
            string _OrderDate = DateTime.Now.ToString("yyyyMMdd");
            // The log labels TransactionId_Old as the refund request number and shows TotalFee as
            // both the amount and the order amount.
            string reqMsg = "收款台[" + request.Req_Work.PosId + "]外部订单_OrderNo[" + request.Req_Work.OutTradeNo + "] 金额[" + request.Req_Work.TotalFee + "] MerchantId[" + request.Req_Base.Mch_Id + "] 配置[" + request.Req_Base.Seller + "] OrderReqNo[" + request.Req_Work.ReceiptNo + "] refundReqNo[" + request.Req_Work.TransactionId_Old + "] 订单金额OrderAmt[" + request.Req_Work.TotalFee + "]";
            string _tag = "[ZHZFPT] <退款>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, _tag + "<2.2>处理参数:" + reqMsg);

            // The return code and response come straight from ZHZFPT.refund with no mapping.
            return ZHZFPT.refund(request, out response);
        }
    }
}
