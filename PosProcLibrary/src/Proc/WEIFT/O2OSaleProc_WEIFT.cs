/*
 * Routes a scan-payment request for this platform to a sale, query or refund handler by its
 * upper-cased AppType. Each handler writes one log line summarising the request under a fixed
 * label, then passes the request unchanged to the matching WFTProc method and returns its code, 0
 * meaning success. Any other AppType, including ACTIVATE or CHECKIN, gets -1 and a new response
 * holding only an error message.
 */
using System;
using PosProcLibrary.Utils;

/// <summary>
/// <功能ID>2</功能ID>
/// <功能描述>该库提供Android POS的威富通扫码支付功能</功能描述>
/// <事件ID>+</事件ID>
/// <事件描述>扫码支付</事件描述>
/// </summary>

namespace PosProcLibrary.Proc.WEIFT
{
    /// <summary>
    /// Has only static methods and no fields; each call works solely from the request it is given.
    /// </summary>
    public class O2OSaleProc_WEIFT
    {
        /// <summary>
        /// 威富通扫码处理
        /// </summary>
        /// <param name="request">输入报文</param>
        /// <param name="response">输出报文</param>
        /// <returns>0成功</returns>
        public static int PosPay_o2o_WEIFT(Data.PosO2ORequest request, out Data.PosO2OResponse response)
        {
            int iret = -1;
            string func = "[威富通]";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, func + "<2.1>开始处理: 操作类型:" + request.Req_Work.AppType.ToUpper());
            // The comparison goes through ToUpper, so AppType casing does not matter, but AppType
            // must not be null here or in the log line above.
            switch (request.Req_Work.AppType.ToUpper())
            {
                case "SALE":
                    iret = WEIFT_Sale(request, out response);
                    break;
                case "QUERY":
                    iret = WEIFT_Query(request, out response);
                    break;
                case "REFUND":
                    iret = WEIFT_Refund(request, out response);
                    break;
                // Unlike the SQB dispatcher there is no pre-order split; SALE always goes to
                // WEIFT_Sale whatever BuyerCode holds.
                default:
                    iret = -1;
                    // The out response must be assigned on every path, so the error case creates
                    // one here.
                    response = new Data.PosO2OResponse();
                    response.ReturnMsg = "交易类型[AppType]错误";
                    break;
            }
            return iret;
        }

        /// <summary>
        /// 付款
        /// </summary>
        /// <param name="request">输入报文</param>
        /// <param name="response">输出报文</param>
        /// <returns>0成功</returns>
        public static int WEIFT_Sale(Data.PosO2ORequest request, out Data.PosO2OResponse response)
        {
            // The attach amount is a constant "0" shown only in the log.
            string attach_amt = "0";
            string orderdate = DateTime.Now.ToString("yyyyMMdd");
            // The summary prints a mask in place of any key and repeats TotalFee as both the order
            // and product amount.
            string spara = "收款台[" + request.Req_Work.PosId + "]外部订单_OrderNo[" + request.Req_Work.OutTradeNo + "]" +
                " 金额[" + request.Req_Work.TotalFee + "]" +
                " MerchantId[" + request.Req_Base.Mch_Id + "] SubMerchantId[" + request.Req_Base.Seller + "] Key[******]" +
                " 付款码[" + request.Req_Work.BuyerCode + "]" +
                " 分店[" + request.Req_Work.ShopId + "] OrderReqNo[" + request.Req_Work.ReceiptNo + "]" +
                " 订单日期OrderDate[" + orderdate + "]" +
                " 订单金额OrderAmt[" + request.Req_Work.TotalFee + "]" +
                " 产品金额ProductAmt[" + request.Req_Work.TotalFee + "]" +
                " 附加金额AttachAmt[" + attach_amt + "]";
            string func = "[威富通] <付款>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, func + "<2.2>处理参数:" + spara);
            // WFTProc.sale fills the response and supplies the return code, which is passed back
            // unchanged.
            int iret =  MelvoBex.Methods.WFTProc.sale(request, out response);			return iret;
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="request">输入报文</param>
        /// <param name="response">输出报文</param>
        /// <returns>0成功</returns>
        public static int WEIFT_Query(Data.PosO2ORequest request, out Data.PosO2OResponse response)
        {
            string orderdate = DateTime.Now.ToString("yyyyMMdd");
            // Query logs only the terminal and order identifiers and today's date; no amount or
            // merchant fields are included.
            string spara = "收款台[" + request.Req_Work.PosId + "] 外部订单_OrderNo[" + request.Req_Work.OutTradeNo + "] " +
                " OrderReqNo[" + request.Req_Work.ReceiptNo + "]" +
                " OrderDate[" + orderdate + "]";
            string func = "[威富通] <查询>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, func + "<2.2>处理参数:" + spara);
            // The query outcome is whatever WFTProc.query returns.
            int iret =  MelvoBex.Methods.WFTProc.query(request, out response);			return iret;
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="request">输入报文</param>
        /// <param name="response">输出报文</param>
        /// <returns>0成功</returns>
        public static int WEIFT_Refund(Data.PosO2ORequest request, out Data.PosO2OResponse response)
        {
            string orderdate = DateTime.Now.ToString("yyyyMMdd");
            // Refund logs Seller under a configuration label and TransactionId_Old as refundReqNo,
            // next to the amount and merchant id.
            string spara = "收款台[" + request.Req_Work.PosId + "]外部订单_OrderNo[" + request.Req_Work.OutTradeNo + "]" +
                " 金额[" + request.Req_Work.TotalFee + "]" +
                " MerchantId[" + request.Req_Base.Mch_Id + "] 配置[" + request.Req_Base.Seller + "]" +
                " OrderReqNo[" + request.Req_Work.ReceiptNo + "]" +
                 " refundReqNo[" + request.Req_Work.TransactionId_Old + "]" +
                " 订单金额OrderAmt[" + request.Req_Work.TotalFee + "]";
            string func = "[威富通] <退款>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, func + "<2.2>处理参数:" + spara);
            // WFTProc.refund supplies both the response and the code returned here.
            int iret =  MelvoBex.Methods.WFTProc.refund(request, out response);			return iret;
        }
    }
}
