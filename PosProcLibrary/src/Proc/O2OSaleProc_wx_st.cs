/*
 * Sends sale, query, refund and cancel requests for one payment channel to a single gateway URL,
 * and turns each reply into a PosO2OResponse plus an integer status. PosPay_o2o_wx_st picks the
 * operation from AppType. Each public operation method logs its inputs, times a private Do method,
 * then logs the status and message. Each Do method fills a request object from the POS request,
 * signs a fixed-order concatenation of its fields through MD5Sign1 with the merchant key,
 * serializes it, sends it with SendReceive and deserializes the reply into ST_RespJson. Every
 * method returns 0 on success and -1 on any failure, with the reason in ReturnMsg.
 */
using PosProcLibrary.Data;
using PosProcLibrary.Utils;
using System;

namespace PosProcLibrary.Proc
{
    /// <summary>
    /// 杉德-微信
    /// </summary>
    public class O2OSaleProc_wx_st
    {
        /// <summary>
        /// Operation names passed to the input and return log writers so that log lines for each
        /// kind of request can be told apart. They are not part of the data sent to the gateway.
        /// </summary>
        private const String appSale = "STWXSale";
        private const String appQuery = "STWXQuery";
        private const String appRefund = "STWXRefund";
        private const String appCancel = "STWXCancel";

        /// <summary>
        /// Charset shared by the signing and sending calls of every request in the process. The
        /// static constructor sets it once, before any static method of the class can run.
        /// </summary>
        private static String input_charset = "";
        private static String sign_type = "";

        /// <summary>
        /// Trim and ToUpper normalize the configured text, so a configured " gbk " is stored as
        /// "GBK".
        /// </summary>
        static O2OSaleProc_wx_st()
        {
            input_charset = Config.Input_charset_Gbk.Trim().ToUpper();
            sign_type = Config.Sign_type_Md5.Trim().ToUpper();
        }

        /// <summary>
        /// 解析错误信息
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        private static String analyzeError(String error)
        {
            String msg = "";
            switch (error)
            {
                case "001":
                    msg = "收款账号不存在";
                    break;
                case "002":
                    msg = "商户流水号重复，请更新流水号";
                    break;
                case "003":
                    msg = "签名错误";
                    break;
                case "004":
                    msg = "支付失败，交易关闭";
                    break;
                case "005":
                    msg = "交易超时";
                    break;
                case "006":
                    msg = "支付宝返回错误交易消息";
                    break;
                case "007":
                    msg = "系统异常";
                    break;
                case "008":
                    msg = "支付失败";
                    break;
                case "009":
                    msg = "订单撤销失败";
                    break;
                case "010":
                    msg = "订单退款失败";
                    break;
                case "011":
                    msg = "交易成功有退款";
                    break;
                case "012":
                    msg = "订单已撤销";
                    break;
                default:
                    msg = error;
                    break;
            }

            return msg;
        }

        /// <summary>
        /// 主方法
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int PosPay_o2o_wx_st(PosProcLibrary.Data.PosO2ORequest request, out PosProcLibrary.Data.PosO2OResponse response)
        {
            // Starts as the failure value; each branch below assigns its own result.
            int r = -1;

            // Upper-casing makes the match case-insensitive, so "sale", "Sale" and "SALE" all
            // reach the sale branch. A null AppType throws here, because ToUpper is called before
            // any branch is chosen.
            switch (request.Req_Work.AppType.ToUpper())
            {
                case "SALE":
                    r = PosPay_o2o_wx_st_Sale(request, out response);
                    break;
                case "QUERY":
                    r = PosPay_o2o_wx_st_Query(request, out response);
                    break;
                case "CANCEL":
                    r = PosPay_o2o_wx_st_Cancel(request, out response);
                    break;
                case "REFUND":
                    r = PosPay_o2o_wx_st_Refund(request, out response);
                    break;
                default:
                    r = -1;
                    // An unknown type still gets a non-null response, so the caller can read
                    // ReturnMsg in every case. The out parameter must also be assigned on every
                    // path.
                    response = new PosO2OResponse();
                    response.ReturnMsg = "交易类型[AppType]错误";
                    break;
            }

            return r;
        }

        /// <summary>
        /// 扫码支付
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int PosPay_o2o_wx_st_Sale(PosProcLibrary.Data.PosO2ORequest request, out PosProcLibrary.Data.PosO2OResponse response)
        {
            ////写入输入参数日志
            String InputStr = "posId=" + request.Req_Work.PosId + " out_trade_no=" + request.Req_Work.OutTradeNo
                + " total_fee=" + request.Req_Work.TotalFee
                + " BuyerCode=" + request.Req_Work.BuyerCode;
            // The input log is written before the stopwatch starts, so its cost is not part of the
            // elapsed time logged after the call.
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, InputStr);

            // Times only the Do call. The elapsed milliseconds become text such as "350ms" in the
            // return log.
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            //处理核心
            int r = DoPosPay_o2o_wx_st_Sale(request, out response);

            //写入返回参数日志
            sw.Stop();
            String spendTime = sw.ElapsedMilliseconds.ToString() + "ms";
            String returnStr = "";
            // The Do method sets ReturnMsg on every path it can return by, including its catch
            // block, so the message is available here for success and failure alike.
            returnStr = response.ReturnMsg;
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, spendTime, r, returnStr);
            return r;
        }
        /// <summary>
        /// Does the real sale. A buyer code scanned at the POS is sent as dynamic_id, together with
        /// the amount and the merchant's own order number.
        /// </summary>
        private static int DoPosPay_o2o_wx_st_Sale(PosProcLibrary.Data.PosO2ORequest request, out PosProcLibrary.Data.PosO2OResponse response)
        {
            // Created before the try block so that the early returns and the catch block all write
            // into the same object the caller receives.
            response = new PosO2OResponse();

            // All four operations post to this same URL. Only the service value in the body
            // differs between them.
            String url = Config.StwxUrl;
            String DataIn = "";//请求参数
            String DataOut = "";//返回参数

            try
            {
                PosProcLibrary.Data.STWX_saleJson stwx_saleJson = new PosProcLibrary.Data.STWX_saleJson();
                stwx_saleJson.service = "wx_pay";
                stwx_saleJson.terminal_no = request.Req_Work.PosId;
                // Fourteen digits: four-digit year, then month, day, hour, minute and second. The
                // same stored value goes into the signed text and the body, so both always match.
                stwx_saleJson.timestamp = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                stwx_saleJson.subject = request.Req_Work.Desc;
                stwx_saleJson.dynamic_id = request.Req_Work.BuyerCode;
                stwx_saleJson.total_fee = request.Req_Work.TotalFee;
                stwx_saleJson.out_trade_no = request.Req_Work.OutTradeNo;
                // The merchant id from the base request is sent as oto_pid and is also part of the
                // signature.
                stwx_saleJson.oto_pid = request.Req_Base.Mch_Id;

                //签名原串格式：dynamic_id+oto_pid+out_trade_no+service+subject+terminal_no+timestamp+total_fee+key
                //签名方式：MD5
                //sign=md5(dynamic_id+oto_pid+out_trade_no+service+subject+terminal_no+timestamp+total_fee+key)
                String mySign = PosProcLibrary.Utils.Encrypt.MD5Sign1(stwx_saleJson.dynamic_id + stwx_saleJson.oto_pid + stwx_saleJson.out_trade_no + stwx_saleJson.service + stwx_saleJson.subject + stwx_saleJson.terminal_no + stwx_saleJson.timestamp + stwx_saleJson.total_fee, request.Req_Base.Key_o2o, input_charset);
                // The sign is set only after every signed field has been filled, so it covers the
                // final values.
                stwx_saleJson.sign = mySign;

                // Serialized after signing, so the sign field is included in the body.
                DataIn = PosProcLibrary.Utils.PbUtil.Serialize<STWX_saleJson>(stwx_saleJson);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + DataIn);

                // SendReceive reports transport failure as false. DataOut is logged either way,
                // because on failure it holds the text added to the network error message.
                bool sendSuccess = PosProcLibrary.Utils.Core.SendReceive(DataIn, input_charset, url, out DataOut, request.Req_Base.LogPath);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + DataOut);

                if (sendSuccess == false)
                {
                    response.ReturnMsg = "网络异常:" + DataOut;
                    return -1;
                }

                // If deserialization throws, or yields null, the check on the next line fails with
                // an exception. The catch block then returns -1 with that exception's message.
                PosProcLibrary.Data.ST_RespJson respJson = PosProcLibrary.Utils.PbUtil.Deserialize<PosProcLibrary.Data.ST_RespJson>(DataOut);

                // Only an exact, case-sensitive "SUCCESS" counts as success, so a null or
                // lower-case result_code is treated as a failure. The gateway's own errMsg is
                // preferred. The err_code table is used only when errMsg is exactly empty.
                if (!"SUCCESS".Equals(respJson.result_code))
                {
                    if (respJson.errMsg != "")
                    {
                        response.ReturnMsg = "失败:" + respJson.errMsg;
                    }
                    else
                    {
                        response.ReturnMsg = "失败:" + analyzeError(respJson.err_code);
                    }
                    return -1;
                }

                response.ReturnMsg = "交易成功";
                // The amount reported is the requested TotalFee converted by StringToMoney, not an
                // amount read from the reply. Both coupon amounts are reported as zero.
                response.ActTotalFee = CommonUtils.StringToMoney(request.Req_Work.TotalFee);
                response.CouponFee_Shop = 0;
                response.CouponFee = 0;

                response.OutRefundNo = "";
                response.RefundId = "";
                // The order number, transaction number and buyer id come from the gateway reply,
                // not from the request.
                response.OutTradeNo = respJson.out_trade_no;
                response.TradeState = "";
                response.TransactionId = respJson.trade_no;
                response.UserId = respJson.buyer_logon_id;

                return 0;
            }
            catch (Exception err)
            {
                // Any exception from signing, serializing, sending or parsing ends here. As a
                // result, this method returns -1 instead of throwing to its wrapper.
                response.ReturnMsg = "异常:" + err.Message;
                return -1;
            }
        }

        /// <summary>
        /// 交易查询
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int PosPay_o2o_wx_st_Query(PosProcLibrary.Data.PosO2ORequest request, out PosProcLibrary.Data.PosO2OResponse response)
        {
            ////写入输入参数日志
            String InputStr = "posId=" + request.Req_Work.PosId
                + " out_trade_no=" + request.Req_Work.OutTradeNo;
            // The query log carries only the terminal and order number, because no amount or buyer
            // code takes part in a query.
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appQuery, InputStr);

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            //处理核心
            int r = DoPosPay_o2o_wx_st_Query(request, out response);

            //写入返回参数日志
            sw.Stop();
            String spendTime = sw.ElapsedMilliseconds.ToString() + "ms";
            String returnStr = "";
            returnStr = response.ReturnMsg;
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appQuery, spendTime, r, returnStr);
            return r;
        }
        /// <summary>
        /// Looks up an existing order by the merchant order number in OutTradeNo. It follows the
        /// same build, sign, send and parse steps as the sale.
        /// </summary>
        private static int DoPosPay_o2o_wx_st_Query(PosProcLibrary.Data.PosO2ORequest request, out PosProcLibrary.Data.PosO2OResponse response)
        {
            response = new PosO2OResponse();

            String url = Config.StwxUrl;
            String DataIn = "";//请求参数
            String DataOut = "";//返回参数

            try
            {
                PosProcLibrary.Data.STWX_queryJson stwx_queryJson = new PosProcLibrary.Data.STWX_queryJson();

                stwx_queryJson.service = "wx_pay_query";
                stwx_queryJson.terminal_no = request.Req_Work.PosId;
                // Generated fresh for each query and used in both the signature and the body.
                stwx_queryJson.timestamp = System.DateTime.Now.ToString("yyyyMMddHHmmss");

                stwx_queryJson.out_trade_no = request.Req_Work.OutTradeNo;
                stwx_queryJson.oto_pid = request.Req_Base.Mch_Id;

                //签名原串格式：oto_pid+out_trade_no+service+terminal_no+timestamp+key
                //签名方式：MD5
                //sign=md5(oto_pid+out_trade_no+service+terminal_no+timestamp+key)
                String mySign = PosProcLibrary.Utils.Encrypt.MD5Sign1(stwx_queryJson.oto_pid + stwx_queryJson.out_trade_no + stwx_queryJson.service + stwx_queryJson.terminal_no + stwx_queryJson.timestamp, request.Req_Base.Key_o2o, input_charset);
                stwx_queryJson.sign = mySign;

                DataIn = PosProcLibrary.Utils.PbUtil.Serialize<STWX_queryJson>(stwx_queryJson);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + DataIn);

                bool sendSuccess = PosProcLibrary.Utils.Core.SendReceive(DataIn, input_charset, url, out DataOut, request.Req_Base.LogPath);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + DataOut);

                if (sendSuccess == false)
                {
                    response.ReturnMsg = "网络异常:" + DataOut;
                    return -1;
                }

                // Query replies are parsed into the same ST_RespJson type as the other operations,
                // so the same success test and error mapping apply.
                PosProcLibrary.Data.ST_RespJson respJson = PosProcLibrary.Utils.PbUtil.Deserialize<PosProcLibrary.Data.ST_RespJson>(DataOut);

                if (!"SUCCESS".Equals(respJson.result_code))
                {
                    if (respJson.errMsg != "")
                    {
                        response.ReturnMsg = "失败:" + respJson.errMsg;
                    }
                    else
                    {
                        response.ReturnMsg = "失败:" + analyzeError(respJson.err_code);
                    }
                    return -1;
                }

                response.ReturnMsg = "查询成功";
                // A query reports no amount, so ActTotalFee is 0. TradeState is left empty rather
                // than filled from the reply, so callers can learn only success or failure of the
                // lookup from this response.
                response.ActTotalFee = 0;
                response.CouponFee_Shop = 0;
                response.CouponFee = 0;

                response.OutRefundNo = "";
                response.RefundId = "";
                response.OutTradeNo = respJson.out_trade_no;
                response.TradeState = "";
                response.TransactionId = respJson.trade_no;
                response.UserId = respJson.buyer_logon_id;

                return 0;
            }
            catch (Exception err)
            {
                response.ReturnMsg = "异常:" + err.Message;
                return -1;
            }
        }

        /// <summary>
        /// 交易退款
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int PosPay_o2o_wx_st_Refund(PosProcLibrary.Data.PosO2ORequest request, out PosProcLibrary.Data.PosO2OResponse response)
        {
            ////写入输入参数日志
            String InputStr = "posId=" + request.Req_Work.PosId
                + " OutTradeNo_Old=" + request.Req_Work.OutTradeNo_Old
                + " OutRefundNo=" + request.Req_Work.OutTradeNo
                + " RefundAmt=" + request.Req_Work.TotalFee;
            // In the refund log, OutTradeNo is labelled OutRefundNo and TotalFee is labelled
            // RefundAmt. The refund reuses those request fields for the new refund serial and the
            // refund amount.
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appRefund, InputStr);

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            // Timing covers only the Do call, as in the other wrappers.
            sw.Start();
            //处理核心
            int r = DoPosPay_o2o_wx_st_Refund(request, out response);

            //写入返回参数日志
            sw.Stop();
            String spendTime = sw.ElapsedMilliseconds.ToString() + "ms";
            String returnStr = "";
            returnStr = response.ReturnMsg;
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appRefund, spendTime, r, returnStr);
            return r;
        }
        /// <summary>
        /// Refunds part or all of an earlier sale. It needs three values: the original order
        /// number, a new refund serial, and the amount to refund.
        /// </summary>
        private static int DoPosPay_o2o_wx_st_Refund(PosProcLibrary.Data.PosO2ORequest request, out PosProcLibrary.Data.PosO2OResponse response)
        {
            response = new PosO2OResponse();

            String url = Config.StwxUrl;
            String DataIn = "";//请求参数
            String DataOut = "";//返回参数

            try
            {
                PosProcLibrary.Data.ST_refundJson st_refundJson = new PosProcLibrary.Data.ST_refundJson();

                st_refundJson.terminal_no = request.Req_Work.PosId;
                st_refundJson.service = "wx_pay_refund";
                // The refund amount is taken from TotalFee unchanged, as a string. The same text
                // is signed, sent and later converted for ActTotalFee.
                st_refundJson.refund_fee = request.Req_Work.TotalFee;//退款金额
                st_refundJson.timestamp = System.DateTime.Now.ToString("yyyyMMddHHmmss");

                st_refundJson.out_request_no = request.Req_Work.OutTradeNo;//退款流水号
                st_refundJson.out_trade_no = request.Req_Work.OutTradeNo_Old;//老的交易订单号
                st_refundJson.oto_pid = request.Req_Base.Mch_Id;

                //签名原串格式：oto_pid+out_request_no+out_trade_no+refund_fee+service+terminal_no+timestamp+key
                //签名方式：MD5
                String mySign = PosProcLibrary.Utils.Encrypt.MD5Sign1(st_refundJson.oto_pid + st_refundJson.out_request_no + st_refundJson.out_trade_no + st_refundJson.refund_fee + st_refundJson.service + st_refundJson.terminal_no + st_refundJson.timestamp, request.Req_Base.Key_o2o, input_charset);
                st_refundJson.sign = mySign;

                DataIn = PosProcLibrary.Utils.PbUtil.Serialize<ST_refundJson>(st_refundJson);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + DataIn);

                bool sendSuccess = PosProcLibrary.Utils.Core.SendReceive(DataIn, input_charset, url, out DataOut, request.Req_Base.LogPath);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + DataOut);

                if (sendSuccess == false)
                {
                    response.ReturnMsg = "网络异常:" + DataOut;
                    return -1;
                }

                // Refund replies use the same response type, and therefore the same SUCCESS test
                // and error mapping, as the sale.
                PosProcLibrary.Data.ST_RespJson respJson = PosProcLibrary.Utils.PbUtil.Deserialize<PosProcLibrary.Data.ST_RespJson>(DataOut);

                if (!"SUCCESS".Equals(respJson.result_code))
                {
                    if (respJson.errMsg != "")
                    {
                        response.ReturnMsg = "失败:" + respJson.errMsg;
                    }
                    else
                    {
                        response.ReturnMsg = "失败:" + analyzeError(respJson.err_code);
                    }
                    return -1;
                }

                response.ReturnMsg = "退款成功";
                // ActTotalFee echoes the requested refund amount. OutRefundNo echoes the serial
                // sent as out_request_no, while OutTradeNo is taken from the reply.
                response.ActTotalFee = CommonUtils.StringToMoney(request.Req_Work.TotalFee);
                response.CouponFee_Shop = 0;
                response.CouponFee = 0;

                response.OutRefundNo = request.Req_Work.OutTradeNo;
                response.RefundId = "";
                response.OutTradeNo = respJson.out_trade_no;
                response.TradeState = "";
                response.TransactionId = respJson.trade_no;
                response.UserId = respJson.buyer_logon_id;

                return 0;
            }
            catch (Exception err)
            {
                response.ReturnMsg = "异常:" + err.Message;
                return -1;
            }
        }

        /// <summary>
        /// 交易撤销
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int PosPay_o2o_wx_st_Cancel(PosProcLibrary.Data.PosO2ORequest request, out PosProcLibrary.Data.PosO2OResponse response)
        {
            ////写入输入参数日志
            String InputStr = "posId=" + request.Req_Work.PosId
                + " out_trade_no=" + request.Req_Work.OutTradeNo;
            // The cancel log carries only the terminal and the order number being cancelled.
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appCancel, InputStr);

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            //处理核心
            int r = DoPosPay_o2o_wx_st_Cancel(request, out response);

            //写入返回参数日志
            sw.Stop();
            String spendTime = sw.ElapsedMilliseconds.ToString() + "ms";
            String returnStr = "";
            returnStr = response.ReturnMsg;
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appCancel, spendTime, r, returnStr);
            return r;
        }
        /// <summary>
        /// Cancels an order named by this request's OutTradeNo. The refund, by contrast, names the
        /// original order through OutTradeNo_Old.
        /// </summary>
        private static int DoPosPay_o2o_wx_st_Cancel(PosProcLibrary.Data.PosO2ORequest request, out PosProcLibrary.Data.PosO2OResponse response)
        {
            response = new PosO2OResponse();

            String url = Config.StwxUrl;
            String DataIn = "";//请求参数
            String DataOut = "";//返回参数

            try
            {
                PosProcLibrary.Data.ST_cancelJson stwx_cancelJson = new PosProcLibrary.Data.ST_cancelJson();

                stwx_cancelJson.terminal_no = request.Req_Work.PosId;
                stwx_cancelJson.service = "wx_pay_cancel";
                // Generated fresh for each cancel and used in both the signature and the body.
                stwx_cancelJson.timestamp = System.DateTime.Now.ToString("yyyyMMddHHmmss");

                stwx_cancelJson.out_trade_no = request.Req_Work.OutTradeNo;
                stwx_cancelJson.oto_pid = request.Req_Base.Mch_Id;

                //签名原串格式：oto_pid+out_trade_no+service+terminal_no+timestamp+key
                //签名方式：MD5
                String mySign = PosProcLibrary.Utils.Encrypt.MD5Sign1(stwx_cancelJson.oto_pid + stwx_cancelJson.out_trade_no + stwx_cancelJson.service + stwx_cancelJson.terminal_no + stwx_cancelJson.timestamp, request.Req_Base.Key_o2o, input_charset);
                stwx_cancelJson.sign = mySign;

                DataIn = PosProcLibrary.Utils.PbUtil.Serialize<ST_cancelJson>(stwx_cancelJson);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + DataIn);

                bool sendSuccess = PosProcLibrary.Utils.Core.SendReceive(DataIn, input_charset, url, out DataOut, request.Req_Base.LogPath);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + DataOut);

                if (sendSuccess == false)
                {
                    response.ReturnMsg = "网络异常:" + DataOut;
                    return -1;
                }

                // Cancel replies use the same ST_RespJson parsing, so the same SUCCESS test and
                // error mapping apply.
                PosProcLibrary.Data.ST_RespJson respJson = PosProcLibrary.Utils.PbUtil.Deserialize<PosProcLibrary.Data.ST_RespJson>(DataOut);

                if (!"SUCCESS".Equals(respJson.result_code))
                {
                    if (respJson.errMsg != "")
                    {
                        response.ReturnMsg = "失败:" + respJson.errMsg;
                    }
                    else
                    {
                        response.ReturnMsg = "失败:" + analyzeError(respJson.err_code);
                    }
                    return -1;
                }

                response.ReturnMsg = "撤销成功";
                // A cancel reports no amount, so ActTotalFee is 0. The order number, transaction
                // number and buyer id are still copied from the reply.
                response.ActTotalFee = 0;
                response.CouponFee_Shop = 0;
                response.CouponFee = 0;

                response.OutRefundNo = "";
                response.RefundId = "";
                response.OutTradeNo = respJson.out_trade_no;
                response.TradeState = "";
                response.TransactionId = respJson.trade_no;
                response.UserId = respJson.buyer_logon_id;

                return 0;
            }
            catch (Exception err)
            {
                // Exceptions become a -1 status with the message text, matching the other three
                // operations.
                response.ReturnMsg = "异常:" + err.Message;
                return -1;
            }
        }
    }
}
