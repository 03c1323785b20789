/*
 * Provides static entry points through which POS callers pay, query, refund, cancel and pre-create
 * codes for Alipay and WeChat orders, and all of them are routed to O2OSaleProc.PosPay_o2o. Each
 * public method writes an input log line, times its inner Do* call with a Stopwatch, and then
 * writes a return log line with the elapsed milliseconds, the result code and, on failure, the
 * error text. Each Do* method builds a fresh PosO2ORequest: its Req_Base carries only the
 * configured logPath, and its Req_Work AppCode and AppType select the channel and operation. The
 * Do* method then maps the PosO2OResponse back into the caller's out or ref values. Calls share no
 * state beyond the constant log codes and the logPath app setting, which is read again on every
 * call. Two overload families exist side by side: one exchanges request and response objects, the
 * other exchanges plain strings by ref.
 */
using PosProcLibrary.Utils;
using System;
using PosProcLibrary.Data;
using System.Web.Script.Serialization;
using System.Runtime.Serialization.Json;
using System.Configuration;
using System.Diagnostics;

namespace PosProcLibrary.Proc
{
    /// <summary>
    /// Every member is static, and each call builds its own request, response and Stopwatch, so no
    /// call depends on an earlier one.
    /// </summary>
    public class SaleProc
    {
        #region 支付宝
        /// <summary>
        /// Operation codes written into the Alipay log lines. DoAlipay tags its own log lines with
        /// appAlipaySale whatever operation type it runs.
        /// </summary>
        private const string appAlipaySale = "0001";//vpos-sale-支付宝交易
        private const string appAlipayQuery = "0002";//vpos-sale-查询支付宝订单交易状态
        private const string appAlipayCancel = "0003";//vpos-sale-支付宝取消订单
        private const string appAlipayBack = "0004";//vpos-sale-支付宝退款
        private const string appAlipayPrecreate = "0005";//vpos-先出码

        /// <summary>
        /// Log codes for the WeChat entry points. They only label log lines and are never placed in
        /// the request sent to PosPay_o2o.
        /// </summary>
        private const string appWXpaySale = "PreCreateSale";//vpos-sale-微信支付宝交易
        private const string appWXPayQuery = "Query";//vpos-sale-查询微信订单交易状态
        private const string appWXPayRefund = "Refund";//vpos-sale-微信退款
        #region ----支付宝----
        //交易
        public static int AlipaySale(string posId, ZFBRequest zfbRequest, out ZFBResponse zfbResponse)
        {
            // The input log records the caller's identifiers and amount before any work starts, so
            // the request is on record even if the call later fails.
            string inputlog = "posId=" + posId + " out_trade_no=" + zfbRequest.Out_trade_no + " total_fee=" + zfbRequest.Total_fee + 
                " Dynamic_id=" + zfbRequest.Dynamic_id + " type=" + zfbRequest.Dynamic_id_type+
                " store_id=" + zfbRequest.Store_id + " operator_id=" + zfbRequest.Operator_id + " Terminal_id=" + zfbRequest.Terminal_id;
            // logPath is read from app settings on every call, and DoAlipay reads the same setting
            // again for its request.
            string logPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
            CommonUtils.WriteInputLog(logPath, posId, appAlipaySale, inputlog);

            // DoAlipay receives a ZFBRequest constructed from the caller's request, not the
            // caller's instance itself.
            ZFBRequest request = new ZFBRequest(zfbRequest);
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int res = 0;
            // Type 0 selects the sale branches in DoAlipay: AppType SALE, with OutTradeNo and
            // TotalFee taken from the request.
            res = DoAlipay(0, request, out zfbResponse);
            sw.Stop();
            // Elapsed time is written as whole milliseconds with an ms suffix, for example 1234ms.
            string use_time = (sw.ElapsedMilliseconds).ToString() + "ms";
            string Return_Log = "";
            // On success the return log carries no message; on any nonzero result it carries
            // zfbResponse.Error, which DoAlipay fills from Resp.ReturnMsg.
            if (res == 0)
            {
                Return_Log = "";
            }
            else
            {
                Return_Log = zfbResponse.Error;
            }
            CommonUtils.WriteReturnInput(logPath, posId, appAlipaySale, use_time, res, Return_Log);
            return res;
        }

        /// <summary>
        /// Shared Alipay worker for the object-based entry points: type 0 is a sale, 1 a query and
        /// any other value a refund. It fills a PosO2ORequest, calls PosPay_o2o once, logs the
        /// serialized response and translates it into a new ZFBResponse. The int it returns is
        /// PosPay_o2o's result, unchanged.
        /// </summary>
        private static int DoAlipay(int type, ZFBRequest zfbRequest, out ZFBResponse zfbResponse)
        {
            zfbResponse = new ZFBResponse();
            PosO2ORequest Req = new PosO2ORequest();
            PosO2OResponse Resp = new PosO2OResponse();

            string logPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
            // Merchant id, key and seller are sent empty in every request built in this class;
            // only LogPath comes from configuration.
            Req.Req_Base.Mch_Id = "";
            Req.Req_Base.LogPath = logPath;
            Req.Req_Base.Key_o2o = "";
            Req.Req_Base.Seller = "";
            bool IS_CW = false;
            // If the IS_CW setting is missing, Equals is called on null and throws, and the catch
            // turns that into false. Only the exact value Y turns IS_CW on.
            try
            {
                IS_CW = System.Configuration.ConfigurationManager.AppSettings["IS_CW"].Equals("Y");
            }
            catch (Exception)
            {
                IS_CW = false;
            }
            // IS_CW selects the AppCode for every operation type: ZFB when off, ZFB2 when on.
            if (!IS_CW)
            {
                Req.Req_Work.AppCode = "ZFB";
            }
            else
            {
                Req.Req_Work.AppCode = "ZFB2";
            }
           
            if (type == 0)
            {//交易
                Req.Req_Work.AppType = "SALE";
            }
            else if (type == 1)
            {
                Req.Req_Work.AppType = "QUERY";
            }
            else
            {
                Req.Req_Work.AppType = "REFUND";
            }
            // Attach, ClientIp and Desc are always sent empty on the Alipay path, and the buyer's
            // dynamic code goes in BuyerCode.
            Req.Req_Work.Attach = "";
            Req.Req_Work.BuyerCode = zfbRequest.Dynamic_id;
            Req.Req_Work.ClientIp = "";
            Req.Req_Work.Desc = "";
            // The terminal id fills both OldPosId and PosId.
            Req.Req_Work.OldPosId = zfbRequest.Terminal_id;
            //组装
            if (type == 0)
            {
                // A sale sends the caller's Out_trade_no as the new order number, whereas a query
                // sends it as OutTradeNo_Old, the order to look up.
                Req.Req_Work.OutTradeNo = zfbRequest.Out_trade_no;
            }
            else if (type == 1)
            {
                Req.Req_Work.OutTradeNo_Old = zfbRequest.Out_trade_no;
            }
            else
            {
                // For a refund, Trade_no becomes TransactionId_Old and Out_request_no becomes the
                // new OutTradeNo; only the non-IS_CW path also sends Out_trade_no as
                // OutTradeNo_Old. Example: with IS_CW on and type 2, AppCode is ZFB2,
                // TransactionId_Old is set, and OutTradeNo_Old is never assigned here.
                if (IS_CW)
                {
                    Req.Req_Work.TransactionId_Old = zfbRequest.Trade_no;
                    Req.Req_Work.OutTradeNo = zfbRequest.Out_request_no;
                }
                else
                {
                    Req.Req_Work.OutTradeNo_Old = zfbRequest.Out_trade_no;
                    Req.Req_Work.TransactionId_Old = zfbRequest.Trade_no;
                    Req.Req_Work.OutTradeNo = zfbRequest.Out_request_no;
                }
               
            }
            // Operator is fixed at 999999 and receipt number at 1. The caller's Operator_id
            // appears in the sale log but is not sent.
            Req.Req_Work.PersonId = "999999";
            Req.Req_Work.PosId = zfbRequest.Terminal_id;
            Req.Req_Work.ReceiptNo = "1";
            Req.Req_Work.ShopId = zfbRequest.Store_id;
            // Only sales and refunds set an amount. A sale sends Total_fee; a refund sends
            // Refund_amount as TotalFee and empties TotalFee_Old; a query leaves TotalFee
            // unassigned.
            if (type == 0)
            {
                Req.Req_Work.TotalFee = zfbRequest.Total_fee;
            }else if (type == 2)
            {
                Req.Req_Work.TotalFee_Old = "";
                Req.Req_Work.TotalFee = zfbRequest.Refund_amount;
            }
           
            Req.Req_Work.TransactionId = "";

            // This single back-end call returns the code that decides which mapping below applies.
            int res = O2OSaleProc.PosPay_o2o(Req, out Resp);

            // The whole response is serialized into the log under the sale code, for every type
            // and before any mapping, so failed calls are recorded too.
            CommonUtils.WriteInputLog(logPath, zfbRequest.Terminal_id, appAlipaySale, "[privolix微信支付宝] 返回["+res+"] 输出:"+PbUtil.Serialize(Resp));

            // On success, Error and Display_message both end up holding ReturnMsg, because the
            // earlier empty Error is overwritten. Buyer_user_id is empty, and Total_fee is the
            // text form of ActTotalFee.
            if (res == 0)
            {
                zfbResponse.Error = "";
                zfbResponse.Buyer_user_id = "";
                zfbResponse.Out_trade_no = Resp.OutTradeNo;
                zfbResponse.Trade_no = Resp.TransactionId;
                zfbResponse.Total_fee = Resp.ActTotalFee.ToString();
                zfbResponse.Error = Resp.ReturnMsg;
                zfbResponse.Display_message = Resp.ReturnMsg;
                zfbResponse.Trade_status = Resp.TradeState;
                //数据转换
                if (type == 1)
                {
                    // Only a query translates the state: the exact text 支付成功 becomes success, and
                    // any other state passes through unchanged. Sales and refunds always pass
                    // TradeState through as is.
                    if ("支付成功".Equals(Resp.TradeState))
                    {
                        zfbResponse.Trade_status = "success";
                    }
                }
                else
                {
                    zfbResponse.Trade_status = Resp.TradeState;
                }
               
                zfbResponse.Detail_error_des = "";
                //增加立减、优惠金额
                if (Resp.CouponFee != 0 || Resp.CouponFee_Shop != 0)
                {
                    // Discount details are added only when a coupon fee is nonzero. Example:
                    // ActTotalFee 95, CouponFee 5 and CouponFee_Shop 0 give
                    // ActTotalFee=95|CouponFee=5; when both coupons are zero the field stays
                    // empty.
                    zfbResponse.Detail_error_des = "ActTotalFee=" + Resp.ActTotalFee;
                    if (Resp.CouponFee != 0)
                    {
                        zfbResponse.Detail_error_des += "|CouponFee=" + Resp.CouponFee;
                    }
                    if (Resp.CouponFee_Shop != 0)
                    {
                        zfbResponse.Detail_error_des += "|CouponFeeShop=" + Resp.CouponFee_Shop;
                    }
                }

                CommonUtils.WriteInputLog(logPath, zfbRequest.Terminal_id, appAlipaySale, "返回的状态：" + zfbResponse.Trade_status);
            }
            else
            {
                // On failure only Error and Trade_status are filled; the order numbers and amount
                // keep the values of a new ZFBResponse.
                zfbResponse.Error = Resp.ReturnMsg;
                zfbResponse.Trade_status = Resp.TradeState;
            }

            return res;
        }

        /// <summary>
        /// Query entry point: logs the order numbers, runs DoAlipay with type 1 and logs the
        /// result. DoAlipay looks the order up by Out_trade_no only, so Trade_no appears only in
        /// the log.
        /// </summary>
        public static int AlipayQuery(string posId, ZFBRequest zfbRequest, out ZFBResponse zfbResponse)
        {
            string inputlog = "posId=" + posId + " out_trade_no=" + zfbRequest.Out_trade_no + " trade_no=" + zfbRequest.Trade_no;
            string logPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
            CommonUtils.WriteInputLog(logPath, posId, appAlipayQuery, inputlog);

            ZFBRequest request = new ZFBRequest(zfbRequest);
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int res = 0;
            res = DoAlipay(1, request, out zfbResponse);
            sw.Stop();
            string use_time = (sw.ElapsedMilliseconds).ToString() + "ms";
            string Return_Log = "";
            if (res == 0)
            {
                Return_Log = "";
            }
            else
            {
                Return_Log = zfbResponse.Error;
            }
            CommonUtils.WriteReturnInput(logPath, posId, appAlipayQuery, use_time, res, Return_Log);
            return res;
        }

        /// <summary>
        /// Refund entry point: DoAlipay with type 2 sends Refund_amount as the amount,
        /// Out_request_no as the new order number and Trade_no as the old transaction id.
        /// </summary>
        public static int AlipayBack(string posId, ZFBRequest zfbRequest, out ZFBResponse zfbResponse)
        {
            string inputlog = "posId=" + posId + " out_trade_no=" + zfbRequest.Out_trade_no + " trade_no=" + zfbRequest.Trade_no + " refund_amount=" + zfbRequest.Refund_amount
                + " out_request_no=" + zfbRequest.Out_request_no + " refund_reason=" + zfbRequest.Refund_reason + " operator_id=" + zfbRequest.Operator_id;
            string logPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
            CommonUtils.WriteInputLog(logPath, posId, appAlipayBack, inputlog);

            ZFBRequest request = new ZFBRequest(zfbRequest);
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int res = 0;
            res = DoAlipay(2, request, out zfbResponse);
            sw.Stop();
            string use_time = (sw.ElapsedMilliseconds).ToString() + "ms";
            string Return_Log = "";
            if (res == 0)
            {
                Return_Log = "";
            }
            else
            {
                Return_Log = zfbResponse.Error;
            }
            CommonUtils.WriteReturnInput(logPath, posId, appAlipayBack, use_time, res, Return_Log);
            return res;
        }

        /// <summary>
        /// Pre-create entry point for the object-based API. The code bytes come back through
        /// rBytes, which stays null whenever the back end returns nonzero.
        /// </summary>
        public static int AlipayPrecreate(string posId, ZFBRequest zfbRequest, out ZFBResponse zfbResponse, out byte[] rBytes)
        {
            string inputlog = "posId=" + posId + " out_trade_no=" + zfbRequest.Out_trade_no + " total_fee=" + zfbRequest.Total_fee +
                " store_id=" + zfbRequest.Store_id + " operator_id=" + zfbRequest.Operator_id + " Terminal_id=" + zfbRequest.Terminal_id;
            string logPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
            CommonUtils.WriteInputLog(logPath, posId, appAlipayPrecreate, inputlog);

            ZFBRequest request = new ZFBRequest(zfbRequest);
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int res = 0;
            res = DoAlipayPrecreate(request, out zfbResponse, out rBytes);
            sw.Stop();
            string use_time = (sw.ElapsedMilliseconds).ToString() + "ms";
            string Return_Log = "";
            if (res == 0)
            {
                Return_Log = "";
            }
            else
            {
                Return_Log = zfbResponse.Error;
            }
            CommonUtils.WriteReturnInput(logPath, posId, appAlipayPrecreate, use_time, res, Return_Log);
            return res;
        }

        #region 支付宝通用接口
        /// <summary>
        /// Builds a fixed ZFB SALE request with no buyer code, uses the caller's Operator_id as
        /// PersonId, and does not consult IS_CW. On success it returns only rBytes and leaves
        /// zfbResponse as a new, empty ZFBResponse; on failure rBytes stays null and only Error is
        /// set from ReturnMsg.
        /// </summary>
        private static int DoAlipayPrecreate(ZFBRequest zfbRequest,out ZFBResponse zfbResponse,out byte[] rBytes)
        {
            rBytes = null;
            zfbResponse = new ZFBResponse();
            PosO2ORequest Req = new PosO2ORequest();
            PosO2OResponse Resp = new PosO2OResponse();

            string logPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
            Req.Req_Base.Mch_Id = "";
            Req.Req_Base.LogPath = logPath;
            Req.Req_Base.Key_o2o = "";
            Req.Req_Base.Seller = "";

            Req.Req_Work.AppCode = "ZFB";
            Req.Req_Work.AppType = "SALE";
            // BuyerCode is sent empty here, unlike the sale in DoAlipay, which sends the buyer's
            // Dynamic_id.
            Req.Req_Work.BuyerCode = "";
            Req.Req_Work.OutTradeNo = zfbRequest.Out_trade_no;
            Req.Req_Work.PersonId =zfbRequest.Operator_id;
            Req.Req_Work.PosId = zfbRequest.Terminal_id;
            Req.Req_Work.ReceiptNo = "1";
            Req.Req_Work.ShopId = zfbRequest.Store_id;
            Req.Req_Work.TotalFee = zfbRequest.Total_fee;
  
            int res = O2OSaleProc.PosPay_o2o(Req, out Resp);

            if (res == 0)
            {
                // On success the bytes are handed back at once, and ReturnMsg is not copied
                // anywhere.
                rBytes = Resp.RBytes;                
                return res;
            }
            else
            {
                zfbResponse.Error = Resp.ReturnMsg;
            }

            return res;
        }
        #endregion

        #endregion

        #endregion
        #region ----微信支付----
        /// <summary>
        /// WeChat sale entry point: logs the client ip, terminal, order number and amount, then
        /// runs DoWXpaySale. The code bytes and any error text come back through rBytes and msg.
        /// </summary>
        public static int WXpaySale( WXRequest request_wx,out byte[] rBytes,out string msg)
        {
            msg = "";
            string inputlog = "ip:" + request_wx.ClientIp + " posId=" + request_wx.PosId + " Out_Trade_no=" + request_wx.Out_trade_no
                + " TotalFee=" + request_wx.TotalFee;
            string logPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
            CommonUtils.WriteInputLog(logPath, request_wx.PosId, appWXpaySale, inputlog);
            Stopwatch sw=new Stopwatch();
            sw.Start();
            int res = DoWXpaySale(request_wx, out rBytes, out msg);
            sw.Stop();
            string use_time = (sw.ElapsedMilliseconds).ToString() + "ms";
            string Retuen_log = ""; ;
            if (res == 0)
            {
                Retuen_log = "";
            }
            else
            {
                // On failure, msg is serialized as a JSON string and its double quotes are
                // stripped for the log, so timeout becomes "timeout" and then timeout again; any
                // quotes inside msg are removed the same way.
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                Retuen_log = (serializer.Serialize(msg)).Replace("\"", "");
                
            }
            CommonUtils.WriteReturnInput(logPath, request_wx.PosId, appWXpaySale, use_time, res, Retuen_log);
            return res;
        }



        /// <summary>
        /// Builds a WX SALE request from the WXRequest fields and calls PosPay_o2o once. Only a
        /// result of -1 copies ReturnMsg into msg; rBytes is taken from the response for every
        /// result, so a failed call still returns whatever RBytes the response holds.
        /// </summary>
        private static int DoWXpaySale(WXRequest request_wx, out byte[] rBytes, out string msg)
        {
            msg = "";
            PosO2ORequest Req = new PosO2ORequest();
            PosO2OResponse Resp = new PosO2OResponse();
            string logPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
            Req.Req_Base.Mch_Id = "";
            Req.Req_Base.LogPath = logPath;
            Req.Req_Base.Key_o2o = "";
            Req.Req_Base.Seller = "";

            // WX with SALE selects the WeChat sale. Unlike the Alipay path, ClientIp, Desc,
            // PersonId and ReceiptNo all come from the caller.
            Req.Req_Work.AppCode = "WX";
            Req.Req_Work.AppType = "SALE";
            Req.Req_Work.Attach = "";
            Req.Req_Work.BuyerCode = "";
            Req.Req_Work.ClientIp = request_wx.ClientIp;
            Req.Req_Work.Desc = request_wx.Desc;
            Req.Req_Work.OldPosId = request_wx.OldPosId;
            Req.Req_Work.OutTradeNo = request_wx.Out_trade_no;
            Req.Req_Work.PersonId = request_wx.PersonId;
            Req.Req_Work.PosId = request_wx.PosId;
            Req.Req_Work.ReceiptNo = request_wx.Receipt_no;
            Req.Req_Work.ShopId = request_wx.ShopId;
            // The amount passes through CommonUtils.MoneyToDouble and is written back as text, so
            // the request carries that method's numeric form rather than the caller's original
            // string.
            Req.Req_Work.TotalFee = CommonUtils.MoneyToDouble(request_wx.TotalFee).ToString();
            Req.Req_Work.TransactionId = "";

            int res = O2OSaleProc.PosPay_o2o(Req, out Resp);
            if (res == -1)
            {
                msg = Resp.ReturnMsg;
            }
            rBytes = Resp.RBytes;
            return res;
        }

        /// <summary>
        /// WeChat query entry point. payResult is passed by ref and filled in place by
        /// DoWXPayQuery, and on success the return log records the serialized payResult instead of
        /// an empty message.
        /// </summary>
        public static int WXPayQuery(string out_trade_no,ref WXPayResult payResult,ref string msg)
        {
            // 订单号
            msg = "";
            string inputlog = "out_trade_no=" + out_trade_no;
            string logPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
            // No terminal id is available in a query, so both log lines use an empty posId.
            CommonUtils.WriteInputLog(logPath, "", appWXPayQuery, inputlog);

            Stopwatch sw = new Stopwatch();
            sw.Start();
            int res = DoWXPayQuery(out_trade_no, ref payResult,ref msg);

            sw.Stop();
            string use_time = (sw.ElapsedMilliseconds).ToString() + "ms";
            string Retuen_log = ""; ;
            if (res ==0)
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                Retuen_log = (serializer.Serialize(payResult)).Replace("\"", "");
            }
            else
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                Retuen_log = (serializer.Serialize(msg)).Replace("\"", "");
            }
            CommonUtils.WriteReturnInput(logPath, "", appWXPayQuery, use_time, res, Retuen_log);
            return res;
        }

        /// <summary>
        /// Queries a WX order by its old order number. A result of -1 sets msg, marks the order as
        /// status 2 and returns without touching the other fields; any other result copies the
        /// numbers and amounts from the response and then derives the status.
        /// </summary>
        private static int DoWXPayQuery(string out_trade_no, ref WXPayResult wxResponse, ref string msg)
        {
            msg = "";
            PosO2ORequest Req = new PosO2ORequest();
            PosO2OResponse Resp = new PosO2OResponse();
            string logPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
            Req.Req_Base.Mch_Id = "";
            Req.Req_Base.LogPath = logPath;
            Req.Req_Base.Key_o2o = "";
            Req.Req_Base.Seller = "";

            // A WX query sends only the old order number; every other work field is left
            // unassigned.
            Req.Req_Work.AppCode = "WX";
            Req.Req_Work.AppType = "QUERY";
            Req.Req_Work.OutTradeNo_Old = out_trade_no;
            int res = O2OSaleProc.PosPay_o2o(Req, out Resp);
            if (res == -1)
            {
                msg = Resp.ReturnMsg;
                wxResponse.Status = 2;
                wxResponse.Trade_status = "2";
                return res;
            }

            wxResponse.Out_trade_no = Resp.OutTradeNo;
            wxResponse.TransactionId = Resp.TransactionId;
            // TotalFee is ActTotalFee plus CouponFee, whereas DoWXPayRefund reports ActTotalFee
            // alone; Coupon_fee always holds the coupon by itself.
            wxResponse.TotalFee = Resp.ActTotalFee + Resp.CouponFee;
            wxResponse.Coupon_fee = Resp.CouponFee;

            // Status and Trade_status are 1 only when TradeState is exactly 支付成功; a null, empty or
            // any other state gives 2.
            if (!string.IsNullOrEmpty(Resp.TradeState))
            {
                if (Resp.TradeState.Equals("支付成功"))
                {
                    wxResponse.Status = 1;
                    wxResponse.Trade_status = "1";
                }
                else
                {
                    wxResponse.Status = 2;
                    wxResponse.Trade_status = "2";
                }
            }
            else
            {
                wxResponse.Status = 2;
                wxResponse.Trade_status = "2";
            }
            return res;
        }

        /// <summary>
        /// WeChat refund entry point: logs the client ip, product and the old transaction and order
        /// identifiers, runs DoWXPayRefund, and writes msg to the return log only on failure.
        /// </summary>
        public static int WXPayRefund(WXRequest request, ref WXPayResult payResult, ref string msg)
        {
            msg = "";
            string inputlog = "ip:" + request.ClientIp + " ProductId=" + request.ProductId 
                + " old_transactionId=" + request.TransactionId_old + " old_trade_no=" + request.OutTradeNo_old;
            string logPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
            CommonUtils.WriteInputLog(logPath, request.PosId, appWXPayRefund, inputlog);
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int res = DoWXPayRefund(request, ref payResult, ref msg);

            sw.Stop();
            string use_time = (sw.ElapsedMilliseconds).ToString() + "ms";
            string Return_log = "";
            if(res==0)
            {
            }
            else
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                Return_log = (serializer.Serialize(msg)).Replace("\"", "");
            }
            CommonUtils.WriteReturnInput(logPath, request.PosId, appWXPayRefund, use_time, res, Return_log);
            return res;
        }

        /// <summary>
        /// Builds a WX REFUND request and maps the response the same way DoWXPayQuery does, except
        /// for the success text and the reported amount.
        /// </summary>
        private static int DoWXPayRefund(WXRequest request_wx,  ref WXPayResult wxResponse, ref string msg)
        {
            msg="";
            PosO2ORequest Req = new PosO2ORequest();
            PosO2OResponse Resp = new PosO2OResponse();
            string logPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
            Req.Req_Base.Mch_Id = "";
            Req.Req_Base.LogPath = logPath;
            Req.Req_Base.Key_o2o = "";
            Req.Req_Base.Seller = "";

            Req.Req_Work.AppCode = "WX";
            Req.Req_Work.AppType = "REFUND";
            Req.Req_Work.Attach = "";
            Req.Req_Work.BuyerCode = "";
            Req.Req_Work.ClientIp = request_wx.ClientIp;
            Req.Req_Work.Desc = request_wx.Desc;
            Req.Req_Work.OldPosId = request_wx.OldPosId;
            Req.Req_Work.OutTradeNo = request_wx.Out_trade_no;
            Req.Req_Work.PersonId = request_wx.PersonId;
            Req.Req_Work.PosId = request_wx.PosId;
            Req.Req_Work.ReceiptNo = request_wx.Receipt_no;
            Req.Req_Work.ShopId = request_wx.ShopId;
            // TotalFee carries the caller's TotalFee and TotalFee_Old carries RefundFee, each
            // passed through MoneyToDouble.
            Req.Req_Work.TotalFee = CommonUtils.MoneyToDouble(request_wx.TotalFee).ToString();
            Req.Req_Work.TotalFee_Old = CommonUtils.MoneyToDouble(request_wx.RefundFee).ToString();
            Req.Req_Work.TransactionId = "";

            // The order to refund is identified by OutTradeNo_old, falling back to
            // TransactionId_old when that is null or empty; either value travels in
            // OutTradeNo_Old.
            if(string.IsNullOrEmpty(request_wx.OutTradeNo_old))
            {
                Req.Req_Work.OutTradeNo_Old = request_wx.TransactionId_old;
            }
            else
            {
                Req.Req_Work.OutTradeNo_Old = request_wx.OutTradeNo_old;
            }
            

            int res = O2OSaleProc.PosPay_o2o(Req, out Resp);
            // Only -1 counts as failure here: it sets msg and status 2 and returns before any
            // response field is copied.
            if (res == -1)
            {
                msg = Resp.ReturnMsg;
                wxResponse.Status = 2;
                wxResponse.Trade_status = "2";
                return res;
            }

            wxResponse.Out_trade_no = Resp.OutTradeNo;
            wxResponse.TransactionId = Resp.TransactionId;
            wxResponse.TotalFee = Resp.ActTotalFee;
            wxResponse.Coupon_fee = Resp.CouponFee;

            if (!string.IsNullOrEmpty(Resp.TradeState))
            {
                // Here success is the exact text SUCCESS, not the query's success text; anything
                // else, including null or empty, gives status 2.
                if (Resp.TradeState.Equals("SUCCESS"))
                {
                    wxResponse.Status = 1;
                    wxResponse.Trade_status = "1";
                }
                else
                {
                    wxResponse.Status = 2;
                    wxResponse.Trade_status = "2";
                }
            }
            else
            {
                wxResponse.Status = 2;
                wxResponse.Trade_status = "2";
            }
            return res;
        }
        #endregion

        #region 2014-02----简化的接口
        #region 支付
        /// <summary>
        /// Simplified Alipay sale that takes plain strings. The ref outputs are written by
        /// DoAlipayPay, and buyer_user_id is passed along but never assigned.
        /// </summary>
        public static int AlipaySale(string posId, string out_trade_no, string total_fee,string buyer_id, ref string buyer_user_id,ref string return_out_trade_no, ref string return_trade_no, ref string msg)
        {
            string inputlog = "posId=" + posId+ " out_trade_no=" + out_trade_no + " total_fee=" + total_fee+" Dynamic_id=" + buyer_id;
            string logPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
            CommonUtils.WriteInputLog(logPath, posId, appAlipaySale, inputlog);
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int res = 0;
            res = DoAlipayPay(posId, out_trade_no, total_fee, buyer_id, ref buyer_user_id, ref return_out_trade_no, ref return_trade_no, ref msg);
            sw.Stop();
            string use_time = (sw.ElapsedMilliseconds).ToString() + "ms";
            string Return_Log = "";
            if (res == 0)
            {
                Return_Log = "";
            }
            else
            {
                Return_Log = msg;
            }
            CommonUtils.WriteReturnInput(logPath, posId, appAlipaySale, use_time, res, Return_Log);
            return res;
        }




        /// <summary>
        /// Sends a ZFB SALE with the buyer code, an empty shop and PersonId 1. On success it
        /// returns the order number and transaction id and sets msg to the fixed text 支付成功; on
        /// failure only msg is set, from ReturnMsg, and the other refs keep the caller's values.
        /// </summary>
        private static int DoAlipayPay(string posId, string out_trade_no, string total_fee,string buyer_id, ref string buyer_user_id, ref string return_out_trade_no, ref string return_trade_no,ref string msg)
        {
            PosO2ORequest Req = new PosO2ORequest();
            PosO2OResponse Resp = new PosO2OResponse();

            string logPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
            Req.Req_Base.Mch_Id = "";
            Req.Req_Base.LogPath = logPath;
            Req.Req_Base.Key_o2o = "";
            Req.Req_Base.Seller = "";

            Req.Req_Work.AppCode = "ZFB";
            Req.Req_Work.AppType = "SALE";
            Req.Req_Work.BuyerCode = buyer_id;
            Req.Req_Work.OutTradeNo = out_trade_no;
            // PersonId 1 and ReceiptNo 1 are fixed in every simplified request, and PosId here is
            // the caller's posId.
            Req.Req_Work.PersonId = "1";
            Req.Req_Work.PosId = posId;
            Req.Req_Work.ReceiptNo = "1";
            Req.Req_Work.ShopId = "";
            Req.Req_Work.TotalFee =total_fee;

            int res = O2OSaleProc.PosPay_o2o(Req, out Resp);
            if(res==0)
            {
                return_out_trade_no = Resp.OutTradeNo;
                return_trade_no = Resp.TransactionId;
                msg = "支付成功";
                return res;
            }
            else
            {
                msg = Resp.ReturnMsg;
            }
            return res;
        }
        #endregion

        #region 查询订单
        /// <summary>
        /// Simplified query. Unlike the object-based AlipayQuery it does no status translation, so
        /// trade_status is the back end's raw TradeState.
        /// </summary>
        public static int AlipayQuery(string out_trade_no, string trade_no, ref string buyer_user_id, ref string trade_status, ref string return_out_trade_no, ref string return_trade_no, ref string msg)
        {
            string inputlog = " out_trade_no=" + out_trade_no + " trade_no=" + trade_no;
            string logPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
            CommonUtils.WriteInputLog(logPath, "", appAlipayQuery, inputlog);

            Stopwatch sw = new Stopwatch();
            sw.Start();
            int res = 0;
            res = DoAlipayQuery(out_trade_no, trade_no, ref buyer_user_id, ref trade_status, ref return_out_trade_no, ref return_trade_no, ref msg);
            sw.Stop();
            string use_time = (sw.ElapsedMilliseconds).ToString() + "ms";
            string Return_Log = "";
            if (res == 0)
            {
                Return_Log = "";
            }
            else
            {
                Return_Log = msg;
            }
            CommonUtils.WriteReturnInput(logPath, "", appAlipayQuery, use_time, res, Return_Log);
            return res;
        }

        /// <summary>
        /// Sends a ZFB QUERY by OutTradeNo_Old with TotalFee 0. Every ref output except
        /// buyer_user_id is copied from the response whatever the result.
        /// </summary>
        private static int DoAlipayQuery(string out_trade_no, string trade_no,  ref string buyer_user_id, ref string trade_status, ref string return_out_trade_no, ref string return_trade_no, ref string msg)
        {
            PosO2ORequest Req = new PosO2ORequest();
            PosO2OResponse Resp = new PosO2OResponse();

            string logPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
            Req.Req_Base.Mch_Id = "";
            Req.Req_Base.LogPath = logPath;
            Req.Req_Base.Key_o2o = "";
            Req.Req_Base.Seller = "";

            Req.Req_Work.AppCode = "ZFB";
            Req.Req_Work.AppType = "QUERY";
            Req.Req_Work.BuyerCode = "";
            Req.Req_Work.OutTradeNo_Old = out_trade_no;
            Req.Req_Work.PersonId = "1";
            Req.Req_Work.PosId = "";
            Req.Req_Work.ReceiptNo = "1";
            Req.Req_Work.ShopId = "";
            Req.Req_Work.TotalFee = "0";
            
            int res = O2OSaleProc.PosPay_o2o(Req, out Resp);
            trade_status = Resp.TradeState;
            return_out_trade_no = Resp.OutTradeNo;
            return_trade_no = Resp.TransactionId;
            msg = Resp.ReturnMsg;
            return res;
        }
        #endregion

        #region 退款
        /// <summary>
        /// Simplified refund. DoAlipayBack always uses AppCode ZFB2, whatever IS_CW says.
        /// </summary>
        public static int AlipayBack(string out_trade_no, string trade_no,string refund_amount,string out_request_no, ref string buyer_user_id, ref string return_out_trade_no, ref string return_trade_no, ref string msg)
        {
            string inputlog = " out_trade_no=" + out_trade_no + " trade_no=" + trade_no + " refund_amount=" + refund_amount+" out_request_no="+out_request_no;
            string logPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
            CommonUtils.WriteInputLog(logPath, "", appAlipayBack, inputlog);
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int res = 0;
            res = DoAlipayBack(out_trade_no, trade_no, refund_amount, out_request_no, ref buyer_user_id, ref return_out_trade_no, ref return_trade_no, ref msg);
            sw.Stop();
            string use_time = (sw.ElapsedMilliseconds).ToString() + "ms";
            string Return_Log = "";
            if (res == 0)
            {
                Return_Log = "";
            }
            else
            {
                Return_Log = msg;
            }
            CommonUtils.WriteReturnInput(logPath, "", appAlipayBack, use_time, res, Return_Log);
            return res;
        }



        /// <summary>
        /// Sends a ZFB2 REFUND: the original order goes in OutTradeNo_Old and TransactionId_Old,
        /// out_request_no becomes the new OutTradeNo, and refund_amount becomes TotalFee. All ref
        /// outputs, including buyer_user_id from UserId, are copied from the response for every
        /// result.
        /// </summary>
        private static int DoAlipayBack(string out_trade_no, string trade_no, string refund_amount, string out_request_no, ref string buyer_user_id, ref string return_out_trade_no, ref string return_trade_no, ref string msg)
        {
            PosO2ORequest Req = new PosO2ORequest();
            PosO2OResponse Resp = new PosO2OResponse();


            string logPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
            Req.Req_Base.Mch_Id = "";
            Req.Req_Base.LogPath = logPath;
            Req.Req_Base.Key_o2o = "";
            Req.Req_Base.Seller = "";

            Req.Req_Work.AppCode = "ZFB2";//客户调用和直联使用2，这是记录的流水标记
            Req.Req_Work.AppType = "REFUND";
            Req.Req_Work.BuyerCode = "";
            Req.Req_Work.OutTradeNo_Old = out_trade_no;
            Req.Req_Work.OutTradeNo = out_request_no;
            Req.Req_Work.PersonId = "1";
            Req.Req_Work.PosId = "";
            Req.Req_Work.ReceiptNo = "1";
            Req.Req_Work.ShopId = "";
            Req.Req_Work.TotalFee_Old = "";
            Req.Req_Work.TotalFee = refund_amount;
            Req.Req_Work.TransactionId_Old = trade_no;
            Req.Req_Work.TransactionId = "";

            int res = O2OSaleProc.PosPay_o2o(Req, out Resp);
            buyer_user_id = Resp.UserId;
            return_out_trade_no = Resp.OutTradeNo;
            return_trade_no = Resp.TransactionId;
            msg = Resp.ReturnMsg;
            return res;
        }
        #endregion

        #region 取消
        /// <summary>
        /// Cancel entry point. The cancel is sent as a REFUND request with amount 0 rather than as
        /// a separate operation type.
        /// </summary>
        public static int AlipayCancel(string out_trade_no, string trade_no, ref string return_out_trade_no, ref string return_trade_no, ref string msg)
        {
            string inputlog = " out_trade_no=" + out_trade_no + " trade_no=" + trade_no;
            string logPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
            CommonUtils.WriteInputLog(logPath, "", appAlipayCancel, inputlog);
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int res = 0;
            res = DoAlipayCancel(out_trade_no, trade_no, ref return_out_trade_no, ref return_trade_no, ref msg);
            sw.Stop();
            string use_time = (sw.ElapsedMilliseconds).ToString() + "ms";
            string Return_Log = "";
            if (res == 0)
            {
                Return_Log = "";
            }
            else
            {
                Return_Log = msg;
            }
            CommonUtils.WriteReturnInput(logPath, "", appAlipayCancel, use_time, res, Return_Log);
            return res;
        }


       
        /// <summary>
        /// Same shape as DoAlipayBack, but with AppCode ZFB, an empty new order number and TotalFee
        /// 0. The results are copied from the response whatever code comes back.
        /// </summary>
        private static int DoAlipayCancel(string out_trade_no, string trade_no, ref string return_out_trade_no, ref string return_trade_no, ref string msg)
        {
            PosO2ORequest Req = new PosO2ORequest();
            PosO2OResponse Resp = new PosO2OResponse();


            string logPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
            Req.Req_Base.Mch_Id = "";
            Req.Req_Base.LogPath = logPath;
            Req.Req_Base.Key_o2o = "";
            Req.Req_Base.Seller = "";

            Req.Req_Work.AppCode = "ZFB";
            Req.Req_Work.AppType = "REFUND";
            Req.Req_Work.BuyerCode = "";
            Req.Req_Work.OutTradeNo_Old = out_trade_no;
            Req.Req_Work.OutTradeNo = "";
            Req.Req_Work.PersonId = "1";
            Req.Req_Work.PosId = "";
            Req.Req_Work.ReceiptNo = "1";
            Req.Req_Work.ShopId = "";
            Req.Req_Work.TotalFee_Old = "";
            Req.Req_Work.TotalFee = "0";
            Req.Req_Work.TransactionId_Old = trade_no;
            Req.Req_Work.TransactionId = "";

            int res = O2OSaleProc.PosPay_o2o(Req, out Resp);
            return_out_trade_no = Resp.OutTradeNo;
            return_trade_no = Resp.TransactionId;
            msg = Resp.ReturnMsg;
            return res;
        }
        #endregion

        

        #region 预先出码
        /// <summary>
        /// Simplified pre-create. Unlike the object-based overload, rBytes and msg are always
        /// overwritten from the response, even on failure.
        /// </summary>
        public static int AlipayPrecreate(string out_trade_no, string total_fee, ref byte[] rBytes, ref string msg)
        {
            string inputlog = " out_trade_no=" + out_trade_no + " total_fee=" + total_fee;
            string logPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
            CommonUtils.WriteInputLog(logPath, "", appAlipayPrecreate, inputlog);
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int res = 0;
            res = DoAlipayPrecreate(out_trade_no, total_fee, ref rBytes, ref msg);
            sw.Stop();
            string use_time = (sw.ElapsedMilliseconds).ToString() + "ms";
            string Return_Log = "";
            if (res == 0)
            {
                Return_Log = "";
            }
            else
            {
                Return_Log = msg;
            }
            CommonUtils.WriteReturnInput(logPath, "", appAlipayPrecreate, use_time, res, Return_Log);
            return res;
        }

        /// <summary>
        /// Sends a ZFB SALE with no buyer code, PersonId 1 and empty terminal and shop. For every
        /// result, rBytes carries the response bytes and msg carries ReturnMsg.
        /// </summary>
        private static int DoAlipayPrecreate(string out_trade_no, string total_fee, ref byte[] rBytes, ref string msg)
        {
            PosO2ORequest Req = new PosO2ORequest();
            PosO2OResponse Resp = new PosO2OResponse();


            string logPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
            Req.Req_Base.Mch_Id = "";
            Req.Req_Base.LogPath = logPath;
            Req.Req_Base.Key_o2o = "";
            Req.Req_Base.Seller = "";

            Req.Req_Work.AppCode = "ZFB";
            Req.Req_Work.AppType = "SALE";
            Req.Req_Work.BuyerCode = "";
            Req.Req_Work.OutTradeNo = out_trade_no;
            Req.Req_Work.PersonId = "1";
            Req.Req_Work.PosId = "";
            Req.Req_Work.ReceiptNo = "1";
            Req.Req_Work.ShopId = "";
            Req.Req_Work.TotalFee = total_fee;

            int res = O2OSaleProc.PosPay_o2o(Req, out Resp);
            rBytes = Resp.RBytes;
            msg = Resp.ReturnMsg;
            return res;
        }
        #endregion
        #endregion
    }
}
