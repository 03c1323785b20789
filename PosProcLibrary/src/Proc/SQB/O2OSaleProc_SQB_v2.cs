/*
 * Routes one scan-payment request for this platform to a per-operation method by its AppType,
 * compared through ToUpper. SALE splits on the buyer's payment code: with none, procPreSale asks
 * for a pre-order; with one, procSale charges it. Each per-operation method writes one log line
 * summarising the request, then hands the same request and out response to the matching
 * SQBProc.do* call and returns its code, where 0 means success. An unrecognised AppType yields -1
 * and a fresh response carrying only an error message.
 */
using System;
using PosProcLibrary.Utils;

/// <summary>
/// <功能ID>2</功能ID>
/// <功能描述>该库提供Android POS的付钱吧扫码支付功能</功能描述>
/// <事件ID>+</事件ID>
/// <事件描述>扫码支付</事件描述>
/// </summary>

namespace PosProcLibrary.Proc.SQB
{
    /// <summary>
    /// Has only static methods and no fields; every value it uses comes from the request passed in.
    /// </summary>
    public class O2OSaleProc_SQB_v2
    {
        /// <summary>
        /// 付钱吧扫码处理
        /// </summary>
        /// <param name="request">输入报文</param>
        /// <param name="response">输出报文</param>
        /// <returns>0成功</returns>
        public static int PosPay_o2o_SQB(Data.PosO2ORequest request, out Data.PosO2OResponse response)
        {
            int iret = -1;
            // A short platform tag that prefixes only the first log line; the per-operation
            // methods build their own prefix from SQBProc names.
            string func = "[付钱吧]";
            // Logs the upper-cased AppType before dispatch; AppType must be non-null here and in
            // the switch, since ToUpper is called on it.
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, func + "<2.1>开始处理: 操作类型:" + request.Req_Work.AppType.ToUpper());
            // The switch upper-cases again, so "sale", "Sale" and "SALE" all take the same branch.
            switch (request.Req_Work.AppType.ToUpper())
            {
                case "SALE":
                    // Null and empty both count as no payment code: BuyerCode "" goes to
                    // procPreSale, while any non-empty value, even a single space, goes to
                    // procSale.
                    if ((request.Req_Work.BuyerCode == null) || (request.Req_Work.BuyerCode == ""))
                        iret = procPreSale(request, out response);
                    else
                        iret = procSale(request, out response);
                    break;
                case "ACTIVATE":
                    iret = procActivate(request, out response);
                    break;
                case "CHECKIN":
                    iret = procCheckIn(request, out response);
                    break;
                case "REFUND":
                    iret = procRefund(request, out response);
                    break;
                case "QUERY":
                    iret = procQuery(request, out response);
                    break;
                // Unknown types such as "PAY" never reach SQBProc; the response is created here
                // because an out parameter must be assigned on every path.
                default:
                    iret = -1;
                    response = new Data.PosO2OResponse();
                    response.ReturnMsg = "交易类型[AppType]错误";
                    break;
            }
            return iret;
        }

        /// <summary>
        /// 付钱吧处理_付款
        /// </summary>
        /// <param name="request">输入报文</param>
        /// <param name="response">输出报文</param>
        /// <returns>0成功</returns>
        public static int procSale(Data.PosO2ORequest request, out Data.PosO2OResponse response)
        {
            // The attach amount is fixed at "0" and appears only in the log text; it is not passed
            // to doSale.
            string attach_amt = "0";
            // The current local date as eight digits, yyyyMMdd, used only in the log line.
            string orderdate = DateTime.Now.ToString("yyyyMMdd");
            // A summary of the request for the log; the key is written as a fixed mask rather than
            // read from the request, and TotalFee is repeated as the order and product amount.
            string spara = "收款台[" + request.Req_Work.PosId + "]外部订单_OrderNo[" + request.Req_Work.OutTradeNo + "]" +
                " 金额[" + request.Req_Work.TotalFee + "]" +
                " MerchantId[" + request.Req_Base.Mch_Id + "] SubMerchantId[" + request.Req_Base.Seller + "] Key[******]" +
                " 付款码[" + request.Req_Work.BuyerCode + "]" +
                " 分店[" + request.Req_Work.ShopId + "] OrderReqNo[" + request.Req_Work.ReceiptNo + "]" +
                " 订单日期OrderDate[" + orderdate + "]" +
                " 订单金额OrderAmt[" + request.Req_Work.TotalFee + "]" +
                " 产品金额ProductAmt[" + request.Req_Work.TotalFee + "]" +
                " 附加金额AttachAmt[" + attach_amt + "]";
            // The prefix combines SQBProc's platform name with the sale operation label, so log
            // lines from different operations can be told apart.
            string func = SQB.SQBProc.PlatName + " <" + SQB.SQBProc.FuncName_Sale + "> ";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, func + "<2.2>处理参数:" + spara);
            // The return code and response come straight from SQBProc.doSale; nothing here checks
            // or alters them.
            int iret = SQB.SQBProc.doSale(request, out response);
            return iret;
        }

        /// <summary>
        /// 付钱吧处理_预下单
        /// </summary>
        /// <param name="request">输入报文</param>
        /// <param name="response">输出报文</param>
        /// <returns>0成功</returns>
        public static int procPreSale(Data.PosO2ORequest request, out Data.PosO2OResponse response)
        {
            // Reached when SALE arrives with a null or empty payment code; the same summary is
            // logged, with the payment code brackets empty.
            string attach_amt = "0";
            string orderdate = DateTime.Now.ToString("yyyyMMdd");
            string spara = "收款台[" + request.Req_Work.PosId + "]外部订单_OrderNo[" + request.Req_Work.OutTradeNo + "]" +
                " 金额[" + request.Req_Work.TotalFee + "]" +
                " MerchantId[" + request.Req_Base.Mch_Id + "] SubMerchantId[" + request.Req_Base.Seller + "] Key[******]" +
                " 付款码[" + request.Req_Work.BuyerCode + "]" +
                " 分店[" + request.Req_Work.ShopId + "] OrderReqNo[" + request.Req_Work.ReceiptNo + "]" +
                " 订单日期OrderDate[" + orderdate + "]" +
                " 订单金额OrderAmt[" + request.Req_Work.TotalFee + "]" +
                " 产品金额ProductAmt[" + request.Req_Work.TotalFee + "]" +
                " 附加金额AttachAmt[" + attach_amt + "]";
            // The prefix uses the pre-sale label, so a SALE without a payment code is logged under
            // a different operation name than one with it.
            string func = SQB.SQBProc.PlatName + " <" + SQB.SQBProc.FuncName_PreSale + "> ";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, func + "<2.2>处理参数:" + spara);
            // doPreSale receives the unchanged request, and its result is returned as is.
            int iret = SQB.SQBProc.doPreSale(request, out response);
            return iret;
        }

        /// <summary>
        /// 付钱吧扫码处理_退款
        /// </summary>
        /// <param name="request">输入报文</param>
        /// <param name="response">输出报文</param>
        /// <returns>0成功</returns>
        public static int procRefund(Data.PosO2ORequest request, out Data.PosO2OResponse response)
        {
            // Refund logs the same field set as a sale; any field the request leaves null shows as
            // empty between its brackets.
            string attach_amt = "0";
            string orderdate = DateTime.Now.ToString("yyyyMMdd");
            string spara = "收款台[" + request.Req_Work.PosId + "]外部订单_OrderNo[" + request.Req_Work.OutTradeNo + "]" +
                " 金额[" + request.Req_Work.TotalFee + "]" +
                " MerchantId[" + request.Req_Base.Mch_Id + "] SubMerchantId[" + request.Req_Base.Seller + "] Key[******]" +
                " 付款码[" + request.Req_Work.BuyerCode + "]" +
                " 分店[" + request.Req_Work.ShopId + "] OrderReqNo[" + request.Req_Work.ReceiptNo + "]" +
                " 订单日期OrderDate[" + orderdate + "]" +
                " 订单金额OrderAmt[" + request.Req_Work.TotalFee + "]" +
                " 产品金额ProductAmt[" + request.Req_Work.TotalFee + "]" +
                " 附加金额AttachAmt[" + attach_amt + "]";
            string func = SQB.SQBProc.PlatName + " <" + SQB.SQBProc.FuncName_Refund + "> ";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, func + "<2.2>处理参数:" + spara);
            // The result of doRefund is passed back unchanged.
            int iret = SQB.SQBProc.doRefund(request, out response);
            return iret;
        }

        /// <summary>
        /// 付钱吧扫码处理_查询
        /// </summary>
        /// <param name="request">输入报文</param>
        /// <param name="response">输出报文</param>
        /// <returns>0成功</returns>
        public static int procQuery(Data.PosO2ORequest request, out Data.PosO2OResponse response)
        {
            // Query writes the same summary shape; OutTradeNo and ReceiptNo are the order
            // identifiers present in it.
            string attach_amt = "0";
            string orderdate = DateTime.Now.ToString("yyyyMMdd");
            string spara = "收款台[" + request.Req_Work.PosId + "]外部订单_OrderNo[" + request.Req_Work.OutTradeNo + "]" +
                " 金额[" + request.Req_Work.TotalFee + "]" +
                " MerchantId[" + request.Req_Base.Mch_Id + "] SubMerchantId[" + request.Req_Base.Seller + "] Key[******]" +
                " 付款码[" + request.Req_Work.BuyerCode + "]" +
                " 分店[" + request.Req_Work.ShopId + "] OrderReqNo[" + request.Req_Work.ReceiptNo + "]" +
                " 订单日期OrderDate[" + orderdate + "]" +
                " 订单金额OrderAmt[" + request.Req_Work.TotalFee + "]" +
                " 产品金额ProductAmt[" + request.Req_Work.TotalFee + "]" +
                " 附加金额AttachAmt[" + attach_amt + "]";
            string func = SQB.SQBProc.PlatName + " <" + SQB.SQBProc.FuncName_Query + "> ";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, func + "<2.2>处理参数:" + spara);
            // doQuery decides the outcome; this method adds only the log line.
            int iret = SQB.SQBProc.doQuery(request, out response);
            return iret;
        }

        /// <summary>
        /// 付钱吧扫码处理_激活
        /// </summary>
        /// <param name="request">输入报文</param>
        /// <param name="response">输出报文</param>
        /// <returns>0成功</returns>
        public static int procActivate(Data.PosO2ORequest request, out Data.PosO2OResponse response)
        {
            // Activation and check-in also log the order-shaped summary, so their log lines follow
            // the same layout as payment lines.
            string attach_amt = "0";
            string orderdate = DateTime.Now.ToString("yyyyMMdd");
            string spara = "收款台[" + request.Req_Work.PosId + "]外部订单_OrderNo[" + request.Req_Work.OutTradeNo + "]" +
                " 金额[" + request.Req_Work.TotalFee + "]" +
                " MerchantId[" + request.Req_Base.Mch_Id + "] SubMerchantId[" + request.Req_Base.Seller + "] Key[******]" +
                " 付款码[" + request.Req_Work.BuyerCode + "]" +
                " 分店[" + request.Req_Work.ShopId + "] OrderReqNo[" + request.Req_Work.ReceiptNo + "]" +
                " 订单日期OrderDate[" + orderdate + "]" +
                " 订单金额OrderAmt[" + request.Req_Work.TotalFee + "]" +
                " 产品金额ProductAmt[" + request.Req_Work.TotalFee + "]" +
                " 附加金额AttachAmt[" + attach_amt + "]";
            string func = SQB.SQBProc.PlatName + " <" + SQB.SQBProc.FuncName_Activate + "> ";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, func + "<2.2>处理参数:" + spara);
            // doActivate receives the whole request; its return code becomes the result of
            // PosPay_o2o_SQB for ACTIVATE.
            int iret = SQB.SQBProc.doActivate(request, out response);
            return iret;
        }

        /// <summary>
        /// 付钱吧扫码处理_签到
        /// </summary>
        /// <param name="request">输入报文</param>
        /// <param name="response">输出报文</param>
        /// <returns>0成功</returns>
        public static int procCheckIn(Data.PosO2ORequest request, out Data.PosO2OResponse response)
        {
            // The same log preparation as every other operation in this class.
            string attach_amt = "0";
            string orderdate = DateTime.Now.ToString("yyyyMMdd");
            string spara = "收款台[" + request.Req_Work.PosId + "]外部订单_OrderNo[" + request.Req_Work.OutTradeNo + "]" +
                " 金额[" + request.Req_Work.TotalFee + "]" +
                " MerchantId[" + request.Req_Base.Mch_Id + "] SubMerchantId[" + request.Req_Base.Seller + "] Key[******]" +
                " 付款码[" + request.Req_Work.BuyerCode + "]" +
                " 分店[" + request.Req_Work.ShopId + "] OrderReqNo[" + request.Req_Work.ReceiptNo + "]" +
                " 订单日期OrderDate[" + orderdate + "]" +
                " 订单金额OrderAmt[" + request.Req_Work.TotalFee + "]" +
                " 产品金额ProductAmt[" + request.Req_Work.TotalFee + "]" +
                " 附加金额AttachAmt[" + attach_amt + "]";
            string func = SQB.SQBProc.PlatName + " <" + SQB.SQBProc.FuncName_CheckIn + "> ";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, func + "<2.2>处理参数:" + spara);
            // doCheckIn's code is returned to the dispatcher as is.
            int iret = SQB.SQBProc.doCheckIn(request, out response);
            return iret;
        }
    }
}
