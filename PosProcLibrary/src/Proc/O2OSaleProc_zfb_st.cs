/*
 * Sends sale, query, refund and cancel requests for a POS terminal to one configured endpoint,
 * Config.StzfbUrl, and turns each reply into a PosO2OResponse. PosPay_o2o_zfb_st picks the
 * operation from AppType. Each public operation method logs its inputs, times its private Do
 * counterpart, then logs the return code and message. Each Do method builds a request object and
 * signs a concatenation of its fields with MD5Sign1, using Key_o2o and the shared input_charset.
 * It then serializes the request, calls Core.SendReceive, deserializes an ST_RespJson and maps
 * result_code and the error fields to 0 or -1 with a message. The static constructor sets the
 * charset before any of this runs.
 */
using System;
using PosProcLibrary.Utils;
using PosProcLibrary.Data;

namespace PosProcLibrary.Proc
{
    /// <summary>
    /// Every member is static. The only shared values are the two strings set once by the static
    /// constructor, so concurrent calls share no other state.
    /// </summary>
    public class O2OSaleProc_zfb_st
    {

        #region 私有变量

        /// <summary>
        /// Upper-cased charset name read from Config. It is passed both to MD5Sign1 and to
        /// Core.SendReceive, so the signed text and the sent text use the same encoding.
        /// </summary>
        private static string input_charset = "" ;
        private static string sign_type = "" ;
        /// <summary>
        /// Operation names written into the input and return logs, one per public operation, so log
        /// lines from the four paths can be told apart.
        /// </summary>
        private const string appSale = "STZFBSale";
        private const string appQuery = "STZFBQuery";
        private const string appRefund = "STZFBRefund";
        private const string appCancel = "STZFBCancel";

        #endregion 

        #region 初始化

        /// <summary>
        /// Runs once, before any static member is first used, so input_charset is set before any Do
        /// method signs or sends. Trim and ToUpper normalise stray spaces and case in the
        /// configured value: for example ' gbk ' becomes 'GBK'.
        /// </summary>
        static O2OSaleProc_zfb_st()
        {
            input_charset = Config.Input_charset_Gbk.Trim().ToUpper();
            sign_type = Config.Sign_type_Md5.Trim().ToUpper();
        }

        /// <summary>
        /// Translates a server error code into a Chinese message for ReturnMsg. Codes '001' to
        /// '012' have fixed texts. Any other value falls to default and is returned unchanged, so
        /// the caller still shows the raw code. The Do methods call it only when the reply's errMsg
        /// is empty.
        /// </summary>
        private static string analyzeError(string error)
        {
            string errMsg = "";
            switch (error)
            {
                case "001":
                    errMsg = "收款账号不存在";
                    break;
                case "002":
                    errMsg = "商户流水号重复，请更新流水号";
                    break;
                case "003":
                    errMsg = "签名错误";
                    break;
                case "004":
                    errMsg = "支付失败，交易关闭";
                    break;
                case "005":
                    errMsg = "交易超时";
                    break;
                case "006":
                    errMsg = "支付宝返回错误交易消息";
                    break;
                case "007":
                    errMsg = "系统异常";
                    break;
                case "008":
                    errMsg = "支付失败";
                    break;
                case "009":
                    errMsg = "订单撤销失败";
                    break;
                case "010":
                    errMsg = "订单退款失败";
                    break;
                case "011":
                    errMsg = "交易成功有退款";
                    break;
                case "012":
                    errMsg = "订单已撤销";
                    break;
                default:
                    errMsg = error;
                    break;
            }
            return errMsg;
        }
        #endregion

        #region 支付入口函数
        /// <summary>
        /// 支付入口函数
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns>0 - 成功  -1 - 失败</returns>
        public static int PosPay_o2o_zfb_st(PosO2ORequest request, out PosO2OResponse response)
        {
            // Starts as failure. Every switch branch overwrites it and also assigns the out
            // response, as C# requires before returning.
            int retCode = -1;

            // AppType is upper-cased before matching, so 'sale', 'Sale' and 'SALE' all reach the
            // sale path. The four accepted values are SALE, QUERY, CANCEL and REFUND.
            switch (request.Req_Work.AppType.ToUpper())
            {
                case "SALE":
                    retCode = PosPay_o2o_zfb_st_Sale(request, out response);
                    break;
                case "QUERY":
                    retCode = PosPay_o2o_zfb_st_Query(request, out response);
                    break;
                case "CANCEL":
                    retCode = PosPay_o2o_zfb_st_Cancel(request, out response);
                    break;
                case "REFUND":
                    retCode = PosPay_o2o_zfb_st_Refund(request, out response);
                    break;
                // An unknown type never touches the network: a fresh response carrying only an
                // error message is returned with -1.
                default:
                    retCode = -1;
                    response = new PosO2OResponse();
                    response.ReturnMsg = "交易类型[AppType]错误";
                    break;
            }
            return retCode;
        }
        #endregion

        #region 消费前置
        public static int PosPay_o2o_zfb_st_Sale(PosO2ORequest request, out PosO2OResponse response)
        {
            // Builds the space-separated key=value summary that is written to the input log before
            // anything is sent.
            string input_str = "posId=" + request.Req_Work.PosId +
                                " out_trade_no=" + request.Req_Work.OutTradeNo +
                                " total_fee=" + request.Req_Work.TotalFee +
                                " BuyerCode=" + request.Req_Work.BuyerCode;
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, input_str);
            // The stopwatch wraps only the Do call, so ExecuteTime covers signing, the network
            // round trip and parsing, but not the logging around it.
            System.Diagnostics.Stopwatch watch2 = new System.Diagnostics.Stopwatch();
            watch2.Start();
            int retCode = DoPosPay_o2o_zfb_st_Sale(request, out response);
            watch2.Stop();
            string ExecuteTime = watch2.ElapsedMilliseconds.ToString() + "ms";
            string return_MSG = "";
            // response is non-null here because the Do method assigns it on its first line, before
            // any step that can fail.
            return_MSG = response.ReturnMsg;
            // Logs the elapsed time, return code and final message under appSale, pairing this
            // entry with the input log written above.
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, ExecuteTime, retCode, return_MSG);
            return retCode;
        }
        #endregion

        #region 消费前置-具体实现
        /// <summary>
        /// Performs a sale: builds an STZFB_saleJson, signs it, sends it and maps the reply.
        /// Returns 0 only when result_code is exactly 'SUCCESS'. A network failure, any other
        /// result code or an exception gives -1, with ReturnMsg prefixed '网络异常:', '失败:' or '异常:'
        /// respectively.
        /// </summary>
        private static int DoPosPay_o2o_zfb_st_Sale(PosO2ORequest request, out PosO2OResponse response)
        {
            // Created before the try so that the catch block and every early return can write
            // ReturnMsg into it.
            response = new PosO2OResponse();
            //url
            string WebUrl = Config.StzfbUrl;
            //发送数据
            string sendData = "";
            //返回数据
            string recvData = "";

            try
            {
                STZFB_saleJson req = new STZFB_saleJson();
                req.terminal_no = request.Req_Work.PosId;
                // Generated once and reused in the sign string below. Calling DateTime.Now again
                // there could cross a second boundary and make the sent timestamp differ from the
                // signed one. The format yields 14 digits of local time.
                req.timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
                req.subject = request.Req_Work.Desc;
                req.dynamic_id = request.Req_Work.BuyerCode;
                req.total_fee = request.Req_Work.TotalFee;
                req.out_trade_no = request.Req_Work.OutTradeNo;
                req.oto_pid = request.Req_Base.Mch_Id;

                String signOrgin = "";

                // Joins the fields with no separators in a fixed order: BuyerCode, Mch_Id,
                // OutTradeNo, Desc, PosId, timestamp, TotalFee. The receiver can verify the sign
                // only if it joins the same values in the same order, so reordering or adding a
                // field breaks every sale. For example, 'B', 'M', 'T', 'D', 'P' and '100' with
                // stamp S give 'BMTDP' + S + '100'.
                signOrgin = request.Req_Work.BuyerCode + request.Req_Base.Mch_Id + request.Req_Work.OutTradeNo + request.Req_Work.Desc + request.Req_Work.PosId
                            + req.timestamp + request.Req_Work.TotalFee;
                // The signature uses the per-merchant Key_o2o and the same charset that
                // SendReceive uses for the body.
                String mySign = Encrypt.MD5Sign1(signOrgin, request.Req_Base.Key_o2o, input_charset);
                req.sign = mySign;

                sendData = PbUtil.Serialize(req);

                // The raw outgoing and incoming text is logged on both sides of the call, so a
                // failed exchange still leaves both in the log.
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + sendData);
                bool bSucc = Core.SendReceive(sendData, input_charset, WebUrl, out recvData, request.Req_Base.LogPath);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + recvData);
                // On transport failure recvData is not parsed; whatever SendReceive put into it is
                // appended to the message.
                if (!bSucc)
                {
                    response.ReturnMsg = "网络异常:" + recvData;
                    return -1;
                }

                ST_RespJson resp = PbUtil.Deserialize<ST_RespJson>(recvData);

                // The literal is the receiver of Equals, so a missing result_code compares false
                // instead of throwing. The check is case-sensitive: only exactly 'SUCCESS' counts.
                if (!"SUCCESS".Equals(resp.result_code))
                {
                    // A non-empty errMsg from the server is shown as it is; otherwise err_code is
                    // translated through analyzeError.
                    if (resp.errMsg != "")
                    {
                        response.ReturnMsg = "失败:" + resp.errMsg;
                    }
                    else
                    {
                        response.ReturnMsg = "失败:" + analyzeError(resp.err_code);
                    }
                    return -1;
                }

                response.ReturnMsg = "交易成功";
                // ActTotalFee is converted from the requested TotalFee string, not taken from the
                // reply. Coupon, refund and state fields are left zero or empty for a sale.
                response.ActTotalFee = CommonUtils.StringToMoney(request.Req_Work.TotalFee);
                response.CouponFee_Shop = 0;
                response.CouponFee = 0;
                response.OutRefundNo = "";
                response.RefundId = "";
                // The identifiers come from the reply: OutTradeNo takes out_trade_no,
                // TransactionId takes trade_no and UserId takes buyer_logon_id.
                response.OutTradeNo = resp.out_trade_no;
                response.TradeState = "";
                response.TransactionId = resp.trade_no;
                response.UserId = resp.buyer_logon_id;
            }
            catch (Exception e)
            {
                // Any exception while building, serializing, sending or parsing becomes -1 with
                // the exception text, so the caller gets a return code instead of a thrown
                // exception.
                response.ReturnMsg = "异常:" + e.Message;
                return -1;
            }

            return 0;
        }
        #endregion
        #region 订单查询
        /// <summary>
        /// 订单查询
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int PosPay_o2o_zfb_st_Query(PosO2ORequest request, out PosO2OResponse response)
        {
            // The query logs only the terminal and the order number, the two request fields it
            // sends besides the merchant id.
            string input_str = "posId=" + request.Req_Work.PosId +
                                " out_trade_no=" + request.Req_Work.OutTradeNo;
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appQuery, input_str);
            System.Diagnostics.Stopwatch watch2 = new System.Diagnostics.Stopwatch();
            watch2.Start();
            int retCode = DoPosPay_o2o_zfb_st_Query(request, out response);
            watch2.Stop();
            string ExecuteTime = watch2.ElapsedMilliseconds.ToString() + "ms";
            string return_MSG = "";
            return_MSG = response.ReturnMsg;
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appQuery, ExecuteTime, retCode, return_MSG);
            return retCode;
        }
        #endregion 订单查询

        #region 订单查询-具体实现
        /// <summary>
        /// 订单查询-具体实现
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private static int DoPosPay_o2o_zfb_st_Query(PosO2ORequest request, out PosO2OResponse response)
        {
            // Follows the same send-and-map flow as the sale, with a smaller request and a
            // different sign string.
            response = new PosO2OResponse();
            //url
            string WebUrl = Config.StzfbUrl;
            //发送数据
            string sendData = "";
            //返回数据
            string recvData = "";

            try
            {
                STZFB_queryJson req = new STZFB_queryJson();
                req.terminal_no = request.Req_Work.PosId;
                req.timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
                req.out_trade_no = request.Req_Work.OutTradeNo;
                req.oto_pid = request.Req_Base.Mch_Id;

                String signOrgin = "";

                // Sign order for a query is Mch_Id, OutTradeNo, PosId, timestamp, joined without
                // separators. For example, 'M', 'T', 'P' with stamp S give 'MTP' + S.
                signOrgin = request.Req_Base.Mch_Id + request.Req_Work.OutTradeNo + request.Req_Work.PosId + req.timestamp;
                String mySign = Encrypt.MD5Sign1(signOrgin, request.Req_Base.Key_o2o, input_charset);
                req.sign = mySign;

                sendData = PbUtil.Serialize(req);

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + sendData);
                bool bSucc = Core.SendReceive(sendData, input_charset, WebUrl, out recvData, request.Req_Base.LogPath);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + recvData);
                if (!bSucc)
                {
                    response.ReturnMsg = "网络异常:" + recvData;
                    return -1;
                }

                ST_RespJson resp = PbUtil.Deserialize<ST_RespJson>(recvData);

                // Same success rule as the sale: only an exact 'SUCCESS' result_code passes.
                if (!"SUCCESS".Equals(resp.result_code))
                {
                    if (resp.errMsg != "")
                    {
                        response.ReturnMsg = "失败:" + resp.errMsg;
                    }
                    else
                    {
                        response.ReturnMsg = "失败:" + analyzeError(resp.err_code);
                    }
                    return -1;
                }

                response.ReturnMsg = "查询成功";
                // A successful query copies only the identifiers from the reply. ActTotalFee stays
                // 0 and TradeState stays empty, so no amount or state is reported through this
                // response.
                response.ActTotalFee = 0;
                response.CouponFee_Shop = 0;
                response.CouponFee = 0;
                response.OutRefundNo = "";
                response.RefundId = "";
                response.OutTradeNo = resp.out_trade_no;
                response.TradeState = "";
                response.TransactionId = resp.trade_no;
                response.UserId = resp.buyer_logon_id;
            }
            catch (Exception e)
            {
                response.ReturnMsg = "异常:" + e.Message;
                return -1;
            }

            return 0;
        }
        #endregion

        #region 退款
        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int PosPay_o2o_zfb_st_Refund(PosO2ORequest request, out PosO2OResponse response)
        {
            // In a refund, OutTradeNo carries the new refund request number, OutTradeNo_Old the
            // original sale's order number, and TotalFee the refund amount.
            string input_str = "posId=" + request.Req_Work.PosId +
                                " OutTradeNo_Old=" + request.Req_Work.OutTradeNo_Old +
                                " OutRefundNo=" + request.Req_Work.OutTradeNo +
                                " RefundAmt=" + request.Req_Work.TotalFee;
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appRefund, input_str);
            System.Diagnostics.Stopwatch watch2 = new System.Diagnostics.Stopwatch();
            watch2.Start();
            // Timing and logging mirror the sale wrapper, tagged with appRefund.
            int retCode = DoPosPay_o2o_zfb_st_Refund(request, out response);
            watch2.Stop();
            string ExecuteTime = watch2.ElapsedMilliseconds.ToString() + "ms";
            string return_MSG = "";
            return_MSG = response.ReturnMsg;
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appRefund, ExecuteTime, retCode, return_MSG);
            return retCode;
        }
        #endregion 退款

        #region 退款处理
        /// <summary>
        /// 退款处理
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private static int DoPosPay_o2o_zfb_st_Refund(PosO2ORequest request, out PosO2OResponse response)
        {
            // For a refund, the original order is addressed by out_trade_no and the refund itself
            // by out_request_no.
            response = new PosO2OResponse();
            //url
            string WebUrl = Config.StzfbUrl;
            //发送数据
            string sendData = "";
            //返回数据
            string recvData = "";

            try
            {
                ST_refundJson req = new ST_refundJson();
                req.terminal_no = request.Req_Work.PosId;
                // service is fixed to 'refund', and the same literal appears in the sign string
                // below, so both must change together.
                req.service = "refund";
                req.refund_fee = request.Req_Work.TotalFee;
                req.timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
                // The request's OutTradeNo becomes out_request_no, and OutTradeNo_Old becomes
                // out_trade_no, the sale being refunded.
                req.out_request_no = request.Req_Work.OutTradeNo;
                req.out_trade_no = request.Req_Work.OutTradeNo_Old;
                req.oto_pid = request.Req_Base.Mch_Id;

                String signOrgin = "";

                // Sign order for a refund: Mch_Id, refund number, original order number, refund
                // amount, 'refund', PosId, timestamp. For example, 'M', 'R', 'T', '50', 'P' with
                // stamp S give 'MRT50refundP' + S.
                signOrgin = request.Req_Base.Mch_Id + request.Req_Work.OutTradeNo + request.Req_Work.OutTradeNo_Old + request.Req_Work.TotalFee
                    + "refund" + request.Req_Work.PosId + req.timestamp;
                String mySign = Encrypt.MD5Sign1(signOrgin, request.Req_Base.Key_o2o, input_charset);
                req.sign = mySign;

                sendData = PbUtil.Serialize(req);

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + sendData);
                bool bSucc = Core.SendReceive(sendData, input_charset, WebUrl, out recvData, request.Req_Base.LogPath);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + recvData);
                if (!bSucc)
                {
                    response.ReturnMsg = "网络异常:" + recvData;
                    return -1;
                }

                ST_RespJson resp = PbUtil.Deserialize<ST_RespJson>(recvData);

                if (!"SUCCESS".Equals(resp.result_code))
                {
                    if (resp.errMsg != "")
                    {
                        response.ReturnMsg = "失败:" + resp.errMsg;
                    }
                    else
                    {
                        response.ReturnMsg = "失败:" + analyzeError(resp.err_code);
                    }
                    return -1;
                }

                response.ReturnMsg = "退款成功";
                // The refunded amount is reported from the request's TotalFee, and OutRefundNo
                // echoes the number sent as out_request_no. OutTradeNo and TransactionId come from
                // the reply.
                response.ActTotalFee = CommonUtils.StringToMoney(request.Req_Work.TotalFee);
                response.CouponFee_Shop = 0;
                response.CouponFee = 0;
                response.OutRefundNo = request.Req_Work.OutTradeNo;
                response.RefundId = "";
                response.OutTradeNo = resp.out_trade_no;
                response.TradeState = "";
                response.TransactionId = resp.trade_no;
                response.UserId = resp.buyer_logon_id;
            }
            catch (Exception e)
            {
                response.ReturnMsg = "异常:" + e.Message;
                return -1;
            }

            return 0;
        }
        #endregion 退款处理

        #region 撤销
        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int PosPay_o2o_zfb_st_Cancel(PosO2ORequest request, out PosO2OResponse response)
        {
            // Cancel logs only the terminal and the order number to be cancelled.
            string input_str = "posId=" + request.Req_Work.PosId +
                                " out_trade_no=" + request.Req_Work.OutTradeNo;
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appCancel, input_str);
            System.Diagnostics.Stopwatch watch2 = new System.Diagnostics.Stopwatch();
            watch2.Start();
            int retCode = DoPosPay_o2o_zfb_st_Cancel(request, out response);
            watch2.Stop();
            string ExecuteTime = watch2.ElapsedMilliseconds.ToString() + "ms";
            string return_MSG = "";
            return_MSG = response.ReturnMsg;
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appCancel, ExecuteTime, retCode, return_MSG);
            return retCode;
        }
        #endregion 撤销

        #region 撤销-具体实现
        /// <summary>
        /// 撤销-具体实现
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private static int DoPosPay_o2o_zfb_st_Cancel(PosO2ORequest request, out PosO2OResponse response)
        {
            // For a cancel, the order is addressed by out_trade_no with service fixed to 'cancel';
            // no amount is sent or signed.
            response = new PosO2OResponse();
            //url
            string WebUrl = Config.StzfbUrl;
            //发送数据
            string sendData = "";
            //返回数据
            string recvData = "";

            try
            {
                ST_cancelJson req = new ST_cancelJson();
                req.terminal_no = request.Req_Work.PosId;
                req.service = "cancel";
                req.timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
                req.out_trade_no = request.Req_Work.OutTradeNo;
                req.oto_pid = request.Req_Base.Mch_Id;

                String signOrgin = "";

                // Sign order for a cancel: Mch_Id, OutTradeNo, 'cancel', PosId, timestamp. For
                // example, 'M', 'T', 'P' with stamp S give 'MTcancelP' + S. The literal must match
                // req.service above.
                signOrgin = request.Req_Base.Mch_Id + request.Req_Work.OutTradeNo + "cancel" + request.Req_Work.PosId + req.timestamp;
                String mySign = Encrypt.MD5Sign1(signOrgin, request.Req_Base.Key_o2o, input_charset);
                req.sign = mySign;

                sendData = PbUtil.Serialize(req);

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + sendData);
                bool bSucc = Core.SendReceive(sendData, input_charset, WebUrl, out recvData, request.Req_Base.LogPath);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + recvData);
                if (!bSucc)
                {
                    response.ReturnMsg = "网络异常:" + recvData;
                    return -1;
                }

                ST_RespJson resp = PbUtil.Deserialize<ST_RespJson>(recvData);

                if (!"SUCCESS".Equals(resp.result_code))
                {
                    if (resp.errMsg != "")
                    {
                        response.ReturnMsg = "失败:" + resp.errMsg;
                    }
                    else
                    {
                        response.ReturnMsg = "失败:" + analyzeError(resp.err_code);
                    }
                    return -1;
                }

                response.ReturnMsg = "撤销成功";
                // A successful cancel reports no amount; only the reply's identifiers and
                // buyer_logon_id are copied.
                response.ActTotalFee = 0;
                response.CouponFee_Shop = 0;
                response.CouponFee = 0;
                response.OutRefundNo = "";
                response.RefundId = "";
                response.OutTradeNo = resp.out_trade_no;
                response.TradeState = "";
                response.TransactionId = resp.trade_no;
                response.UserId = resp.buyer_logon_id;
            }
            catch (Exception e)
            {
                // As in the other operations, any exception ends as -1 with its message prefixed
                // '异常:'.
                response.ReturnMsg = "异常:" + e.Message;
                return -1;
            }

            return 0;
        }
        #endregion 撤销-具体实现
    }
}
