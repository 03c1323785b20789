/*
 * Connects the POS's generic O2O request and response objects to the 收钱吧 (WoSai) payment API for
 * six operations: activation, check-in, barcode sale, pre-created QR sale, refund and query. Each
 * do* method validates its input and builds a WoSai request with an assignData overload, which
 * reads terminal serial, terminal key, payway and device id from settings looked up by shop id and
 * key through CommonUtils.GetReqStr. It then calls the matching WoSaiPay method and turns the
 * result into ResultCode_Sucess, ResultCode_Paying or ResultCode_Error while filling the
 * PosO2OResponse. The JObject assignData overloads copy a returned JSON body into a response
 * object and classify it from result_code and the nested status. Activation and check-in return
 * the terminal key and serial in OutRefundNo so the caller can store them in the shop settings
 * that later sale, refund and query requests read. All state is static: the QR generator and image
 * size are set once by the static constructor.
 */
using System;
using System.Collections.Generic;



using PosProcLibrary.Data;

using PosProcLibrary.Utils;
using Newtonsoft.Json;

namespace PosProcLibrary.Proc.SQB
{
    /// <summary>
    /// Every member is static, so callers use SQBProc.doSale and the other do* methods directly
    /// without creating an instance.
    /// </summary>
    public class SQBProc
    {
        /// <summary>
        /// One QR generator for the whole process, set up in the static constructor and passed to
        /// Core.makeTwoDimentionCode by doPreSale, so every caller shares this instance.
        /// </summary>
        public static DotNetBarcode BarCode;//己方二维码生成器
        /// <summary>
        /// Side length given to the QR image renderer. The initializer value 100 is replaced in the
        /// static constructor by Config.PicWidthHeight unless that value is 0.
        /// </summary>
        private static int picWidthHeight = 100; //二维码宽度高度

        #region 共用返回码 
        /// <summary>
        /// Integer outcome codes returned by every do* method: 0 completed, 1 still pending, -1
        /// failed. The do* methods test the WoSaiPay result for exactly 0 and 1, the same values
        /// the JObject assignData overloads produce, and treat every other value as -1.
        /// </summary>
        public static int ResultCode_Sucess = 0; //交易完成
        public static int ResultCode_Paying = 1; //交易付款中
        public static int ResultCode_Error = -1; //交易失败
        #endregion
        #region 个性化参数
        //平台名称
        public static String PlatName = "[收钱吧]";


        //平台功能代码
        public static String FuncCode_Sale = "SALE";
        /// <summary>
        /// Function codes. doActivate and doCheckIn build their log prefix from PlatName plus one
        /// of these, e.g. "[收钱吧] &lt;ACTIVATE&gt; ", while the other do* methods write their titles
        /// out literally.
        /// </summary>
        public static String FuncCode_Activate = "ACTIVATE";
        public static String FuncCode_CheckIn = "CHECKIN";
        public static String FuncCode_Refund = "REFUND";
        public static String FuncCode_Query = "QUERY";

        public static String FuncCode_PreSale = "PRESALE";//2015-01-08 收钱吧增加预下单
        //平台功能名称
        public static String FuncName_Sale = "付款";
        /// <summary>
        /// doRefund, doQuery and doPreSale prefix these names to ResultMsg_Success1 to build the
        /// success ReturnMsg, e.g. 退款 + 成功 gives 退款成功.
        /// </summary>
        public static String FuncName_Activate = "激活";
        public static String FuncName_CheckIn = "签到";
        public static String FuncName_Refund = "退款";
        public static String FuncName_Query = "查询";

        public static String FuncName_PreSale = "预下单";


        //可能返回并需要转换的字段
        //交易状态
        public static String ResultMsg_Success = "支付成功";
        /// <summary>
        /// ResultMsg_Success goes into TradeState on every success and into ReturnMsg for sale,
        /// activation and check-in. ResultMsg_Paying fills both ReturnMsg and TradeState whenever a
        /// call comes back pending.
        /// </summary>
        public static String ResultMsg_Success1 = "成功";
        public static String ResultMsg_Paying = "正在付款中";
        public static String ResultMsg_Error = "交易失败";

        //平台接口规范返回状态码
        public static String ResultCode_Success = "200";
        public static String ResultCode_ErrorClient = "200";
        public static String ResultCode_ErrorServer = "500";

        //用于判断交易结果用的变量
        //交易状态
        public static String OrderStatus_SuccessPay = "PAY_SUCCESS";
        /// <summary>
        /// PAY_SUCCESS and PAY_IN_PROGRESS are compared with the top-level result_code, not with
        /// the nested status. The sale parser unpacks data only on PAY_SUCCESS, and all four JSON
        /// parsers treat a PAY_IN_PROGRESS result_code as pending.
        /// </summary>
        public static String OrderStatus_ErrorPay = "PAY_FAIL";
        public static String OrderStatus_Paying = "PAY_IN_PROGRESS";
        public static String OrderStatus_ErrorPay1 = "PAY_FAIL_ERROR";
        public static String OrderStatus_ErrorPay2 = "PAY_FAIL_IN_PROGRESS";

        public static String TradeStatus_SuccessCancel = "CANCEL_SUCCESS";
        public static String TradeStatus_ErrorCancel = "CANCEL_ERROR";
        /// <summary>
        /// REFUND_SUCCESS, SUCCESS and PRECREATE_SUCCESS are the result_code values that make the
        /// refund, query and pre-create parsers, in that order, open the nested data object.
        /// </summary>
        public static String TradeStatus_SuccessRefund = "REFUND_SUCCESS";
        public static String TradeStatus_ErrorRefund = "REFUND_ERROR";
        public static String TradeStatus_SuccessQuery = "SUCCESS";
        public static String TradeStatus_SuccessPreSale = "PRECREATE_SUCCESS";

        //订单状态
        public static String OrderStatus_Success = "SUCCESS";
        /// <summary>
        /// Values of status or order_status inside data. SUCCESS confirms a sale, refund or query.
        /// CREATED confirms a pre-created order, and in a query reply it marks the order as still
        /// pending.
        /// </summary>
        public static String OrderStatus_Success_PreSale = "CREATED";
        public static String OrderStatus_Error = "FAIL";

        //收钱吧支付方式
        //支付宝	1
        //微信	3
        //百付宝	4
        //京东	5
        //QQ钱包	6
        public static String PayWay_Alipay = "1";
        /// <summary>
        /// Payway codes are kept as strings because they go into string request fields.
        /// PayWay_Alipay is the default set by IniData, and assignData replaces payway with the
        /// shop's PAYWAY setting.
        /// </summary>
        public static String PayWay_WX = "3";
        public static String PayWay_Baidu = "4";
        public static String PayWay_JD = "5";
        public static String PayWay_QQ = "6";

        //配置参数相关

        public static String Config_PayWay = "PAYWAY";
        /// <summary>
        /// Setting names passed to CommonUtils.GetReqStr along with the shop id. TERMINALKEY and
        /// TERMINALSN are also the labels in the key=value|key=value string that activation and
        /// check-in return, so the stored pair can be read back under the same names.
        /// </summary>
        public static String Config_ActivateCode = "ACTIVATECODE";
        public static String Config_DEVICEID = "DEVICEID";
        public static String Config_ClientName = "CLIENTNAME";
        public static String Config_TerminalSn = "TERMINALSN";
        public static String Config_TerminalKey = "TERMINALKEY";

        //返回数据字段名
        public static String Field_result_code = "result_code";
        /// <summary>
        /// JSON property names read from a reply. result_code, error_code and the error message sit
        /// at the top level; all the others are read from the nested data object.
        /// </summary>
        public static String Field_error_code = "error_code";
        public static String Field_error_message = "";
        public static String Field_terminal_sn = "terminal_sn";
        public static String Field_sn = "sn";
        public static String Field_client_sn = "client_sn";
        public static String Field_trade_no = "trade_no";
        public static String Field_status = "status";
        public static String Field_order_status = "order_status";
        public static String Field_payway = "payway";
        public static String Field_sub_payway = "sub_payway";
        public static String Field_payer_uid = "payer_uid";
        public static String Field_payer_login = "payer_login";
        public static String Field_total_amount = "total_amount";
        public static String Field_net_amount = "net_amount";
        public static String Field_subject = "subject";
        public static String Field_finish_time = "finish_time";
        public static String Field_operator = "operator";
        public static String Field_payment_list = "payment_list";
        /// <summary>
        /// Only the pre-create parser reads qr_code, and doPreSale turns it into QrString and the
        /// image bytes.
        /// </summary>
        public static String Field_qr_code = "qr_code";
        #endregion

        #region 静态填充
        /*描   述:静态填充
         *生成日期:2017/4/11 20:38:06
         */
        static SQBProc()
        {
            // The static constructor runs once, before any static member is first used, so the QR
            // size and generator are ready before doPreSale renders an image.
            picWidthHeight = Config.PicWidthHeight;
            // A configured size of 0 falls back to 100, so an unset setting still gives the
            // renderer a nonzero side length.
            if (picWidthHeight == 0)
            {
                picWidthHeight = 100;
            }

            BarCode = new DotNetBarcode();
            // The symbology is fixed to QR here, once. doPreSale relies on this and never sets the
            // type itself.
            BarCode.Type = DotNetBarcode.Types.QRCode;
        }
        #endregion

        #region 填充数据初值
        /// <summary>
        /// Fills the out response so that every listed string is empty, every amount is 0 and
        /// RBytes is null. It always returns true.
        /// </summary>
        public static bool IniData(out PosO2OResponse desc)
        {
            // Each do* method calls this overload, through a res it has just created, before doing
            // anything else.
            desc = new PosO2OResponse();
            desc.ActTotalFee = 0;
            desc.CouponFee = 0;
            desc.CouponFee_Shop = 0;
            desc.OutRefundNo = "";
            desc.OutTradeNo = "";
            desc.QrString = "";
            desc.RBytes = null;
            desc.RefundId = "";
            desc.ReturnMsg = "";
            desc.TradeState = "";
            desc.TransactionId = "";
            desc.UserId = "";

            return true;
        }
        #region WoSai
      
        /// <summary>
        /// Blank pay request with every string empty and payway preset to the Alipay code "1". It
        /// always returns true.
        /// </summary>
        public static bool IniData(out WoSaiDataSaleReq desc)
        {
            desc = new WoSaiDataSaleReq();

            desc.terminal_sn = "";
            desc.client_sn = "";
            desc.total_amount = "";
            desc.payway = PayWay_Alipay;
            desc.dynamic_id = "";
            desc.subject = "";
            desc.sOperator = "";
            desc.description = "";
            desc.longitude = "";
            desc.latitude = "";
            desc.device_id = "";
            desc.extended = "";
            desc.reflect = "";
            desc.notify_url = "";

            return true;
        }

        /// <summary>
        /// Blank pre-create request: the pay request's fields without dynamic_id and device_id, and
        /// payway preset the same way.
        /// </summary>
        public static bool IniData(out WoSaiDataPreSaleReq desc)
        {
            desc = new WoSaiDataPreSaleReq();

            desc.terminal_sn = "";
            desc.client_sn = "";
            desc.total_amount = "";
            desc.payway = PayWay_Alipay;
            desc.subject = "";
            desc.sOperator = "";
            desc.description = "";
            desc.longitude = "";
            desc.latitude = "";
            desc.extended = "";
            desc.reflect = "";
            desc.notify_url = "";

            return true;
        }

        /// <summary>
        /// Blank pre-create response covering every field the pre-create parser can fill, including
        /// qr_code and status_code.
        /// </summary>
        public static bool IniData(out WoSaiDataPreSaleResp desc)
        {
            desc = new WoSaiDataPreSaleResp();

            desc.client_sn = "";
            desc.error_code = "";
            desc.error_message = "";
            desc.net_amount = PayWay_Alipay;
            desc.order_status = "";
            desc.payment_list = "";
            desc.payway = "";
            desc.qr_code = "";
            desc.result_code = "";
            desc.sn = "";
            desc.sOperator = "";
            desc.status = "";
            desc.status_code = "";
            desc.sub_payway = "";
            desc.subject = "";
            desc.trade_no = "";
            desc.total_amount = "";


            return true;
        }

        /// <summary>
        /// Activation and check-in replies share the same four fields. terminal_sn and terminal_key
        /// are what a successful call hands back.
        /// </summary>
        public static bool IniData(out WoSaiDataActivateResp desc)
        {
            desc = new WoSaiDataActivateResp();

            desc.terminal_sn = "";
            desc.terminal_key = "";
            desc.errorCode = "";
            desc.errorMsg = "";

            return true;
        }

        /// <summary>
        /// Same shape as the activation reply. doCheckIn reads terminal_key and terminal_sn from it
        /// on success.
        /// </summary>
        public static bool IniData(out WoSaiDataCheckInResp desc)
        {
            desc = new WoSaiDataCheckInResp();

            desc.terminal_sn = "";
            desc.terminal_key = "";
            desc.errorCode = "";
            desc.errorMsg = "";

            return true;
        }

        /// <summary>
        /// Blank pay response covering every field the sale parser copies from data, plus the
        /// top-level result and error fields.
        /// </summary>
        public static bool IniData(out WoSaiDataSaleResp desc)
        {
            desc = new WoSaiDataSaleResp();
            desc.client_sn = "";
            desc.error_code = "";
            desc.error_message = "";
            desc.finish_time = "";
            desc.net_amount = "";
            desc.order_status = "";
            desc.payer_login = "";
            desc.payer_uid = "";
            desc.payment_list = "";
            desc.payway = "";
            desc.result_code = "";
            desc.sn = "";
            desc.sOperator = "";
            desc.status = "";
            desc.sub_payway = "";
            desc.subject = "";
            desc.terminal_sn = "";
            desc.total_amount = "";
            desc.trade_no = "";

            return true;
        }

        /// <summary>
        /// Blank refund response. channel_finish_time is preset here, although the refund parser
        /// does not read it.
        /// </summary>
        public static bool IniData(out WoSaiDataRefundResp desc)
        {
            desc = new WoSaiDataRefundResp();
            desc.channel_finish_time = "";
            desc.client_sn = "";
            desc.error_code = "";
            desc.error_message = "";
            desc.finish_time = "";
            desc.net_amount = "";
            desc.order_status = "";
            desc.result_code = "";
            desc.sn = "";
            desc.sOperator = "";
            desc.status = "";
            desc.subject = "";
            desc.terminal_sn = "";
            desc.total_amount = "";
            desc.trade_no = "";

            return true;
        }

        /// <summary>
        /// Blank query response. The payment_list field is preset, although the query parser does
        /// not read it.
        /// </summary>
        public static bool IniData(out WoSaiDataQueryResp desc)
        {
            desc = new WoSaiDataQueryResp();
            desc.channel_finish_time = "";
            desc.client_sn = "";
            desc.error_code = "";
            desc.error_message = "";
            desc.finish_time = "";
            desc.net_amount = "";
            desc.order_status = "";
            desc.result_code = "";
            desc.sn = "";
            desc.sOperator = "";
            desc.status = "";
            desc.subject = "";
            desc.terminal_sn = "";
            desc.total_amount = "";
            desc.trade_no = "";
            desc.payment_list = "";

            return true;
        }
    #endregion
        #endregion

        #region 数据填充



        /// <summary>
        /// Builds the activation request. app_id comes from Mch_Id; code, device_id and name come
        /// from the shop's ACTIVATECODE, DEVICEID and CLIENTNAME settings; client_sn is the POS id;
        /// vendor_sn and vendor_key come from Seller and Key_o2o. Request values go through
        /// StandString, while setting values are used exactly as GetReqStr returns them. It always
        /// returns true.
        /// </summary>
        public static bool assignData(PosO2ORequest sour, out WoSaiDataActivateReq desc)
        {
            String vTmp = "";
            desc = new WoSaiDataActivateReq();
            desc.app_id = CommonUtils.StandString(sour.Req_Base.Mch_Id);
            vTmp = CommonUtils.GetReqStr(sour.Req_Work.ShopId, Config_ActivateCode, false);
            desc.code = vTmp;
            vTmp = CommonUtils.GetReqStr(sour.Req_Work.ShopId, Config_DEVICEID, false);
            desc.device_id = vTmp; 
            desc.client_sn = CommonUtils.StandString(sour.Req_Work.PosId);
            desc.name = CommonUtils.GetReqStr(sour.Req_Work.ShopId, Config_ClientName, false);
            desc.vendor_sn = CommonUtils.StandString(sour.Req_Base.Seller);
            desc.vendor_key = CommonUtils.StandString(sour.Req_Base.Key_o2o);
             
            return true;
        }

        /// <summary>
        /// Sends only the device id and terminal serial, both from shop settings, plus the POS id.
        /// The terminal serial must already exist, which is why doCheckIn rejects a request whose
        /// TERMINALSN setting is empty.
        /// </summary>
        public static bool assignData(PosO2ORequest sour, out WoSaiDataCheckInReq desc)
        {
            String vTmp = "";
            desc = new WoSaiDataCheckInReq();
            vTmp = CommonUtils.GetReqStr(sour.Req_Work.ShopId, Config_DEVICEID, false);
            desc.device_id = vTmp;
            vTmp = CommonUtils.GetReqStr(sour.Req_Work.ShopId, Config_TerminalSn, false);
            desc.terminal_sn = vTmp;
            desc.client_sn = CommonUtils.StandString(sour.Req_Work.PosId);
             
            return true;
        }


        /// <summary>
        /// Maps a POS sale onto a WoSai pay request. OutTradeNo becomes client_sn, the merchant
        /// order number that refund and query later send as client_sn. BuyerCode becomes
        /// dynamic_id.
        /// </summary>
        public static bool assignData(PosO2ORequest sour, out WoSaiDataSaleReq desc)
        {
            Int32 iTmp = 0;
            String vTmp = "";
            desc = new WoSaiDataSaleReq();
            //填充设置
            //金额
            desc.client_sn = CommonUtils.StandString(sour.Req_Work.OutTradeNo);

            // TotalFee is converted by StringToMoney and written as a decimal string. For example,
            // if the conversion returns 1250, total_amount becomes "1250".
            iTmp = CommonUtils.StringToMoney(sour.Req_Work.TotalFee);
            desc.total_amount = "" + iTmp;

            // Payway comes from the shop's PAYWAY setting, not from the request, so every sale in
            // one shop uses the same configured payway.
            vTmp = CommonUtils.GetReqStr(sour.Req_Work.ShopId, Config_PayWay, false);
            desc.payway = CommonUtils.StandString(vTmp);


            vTmp = CommonUtils.GetReqStr(sour.Req_Work.ShopId, Config_TerminalSn, false);
            desc.terminal_sn = CommonUtils.StandString(vTmp);

            // The terminal key obtained at activation or check-in goes into the request. With no
            // stored key, the field is whatever StandString makes of the setting.
            vTmp = CommonUtils.GetReqStr(sour.Req_Work.ShopId, Config_TerminalKey, false);
            desc.terminal_key = CommonUtils.StandString(vTmp);


            // The customer's scanned payment code. doSale returns an error before reaching this
            // point when BuyerCode is empty.
            desc.dynamic_id = CommonUtils.StandString(sour.Req_Work.BuyerCode);


            desc.subject = CommonUtils.StandString(sour.Req_Work.Desc);

            desc.sOperator = CommonUtils.StandString(sour.Req_Work.PersonId);

            // Attach fills both description and reflect.
            desc.description = CommonUtils.StandString(sour.Req_Work.Attach);

            desc.longitude = "";
            desc.latitude = "";

            // Here device_id is the POS id. Activation and check-in instead send the shop's
            // DEVICEID setting.
            desc.device_id = CommonUtils.StandString(sour.Req_Work.PosId);

            desc.extended = "";

            desc.reflect = CommonUtils.StandString(sour.Req_Work.Attach);
            desc.notify_url = "";
            desc.posId = CommonUtils.StandString(sour.Req_Work.PosId);

            return true;
        }

        /// <summary>
        /// Same mapping as the pay request but with no dynamic_id or device_id. A pre-created order
        /// carries no customer payment code; the QR code comes back in the reply.
        /// </summary>
        public static bool assignData(PosO2ORequest sour, out WoSaiDataPreSaleReq desc)
        {
            Int32 iTmp = 0;
            String vTmp = "";
            desc = new WoSaiDataPreSaleReq();
            //填充设置
            //金额
            desc.client_sn = CommonUtils.StandString(sour.Req_Work.OutTradeNo);

            // Same amount conversion as the sale, so a pre-created order and a direct sale for the
            // same TotalFee send the same total_amount.
            iTmp = CommonUtils.StringToMoney(sour.Req_Work.TotalFee);
            desc.total_amount = "" + iTmp;

            vTmp = CommonUtils.GetReqStr(sour.Req_Work.ShopId, Config_PayWay, false);
            desc.payway = CommonUtils.StandString(vTmp);


            vTmp = CommonUtils.GetReqStr(sour.Req_Work.ShopId, Config_TerminalSn, false);
            desc.terminal_sn = CommonUtils.StandString(vTmp);

            vTmp = CommonUtils.GetReqStr(sour.Req_Work.ShopId, Config_TerminalKey, false);
            desc.terminal_key = CommonUtils.StandString(vTmp);

            desc.subject = CommonUtils.StandString(sour.Req_Work.Desc);

            desc.sOperator = CommonUtils.StandString(sour.Req_Work.PersonId);

            desc.description = CommonUtils.StandString(sour.Req_Work.Attach);

            desc.longitude = "";
            desc.latitude = "";

            desc.extended = "";

            desc.reflect = CommonUtils.StandString(sour.Req_Work.Attach);
            desc.notify_url = "";
            desc.posId = CommonUtils.StandString(sour.Req_Work.PosId);

            return true;
        }


        /// <summary>
        /// Identifies the original order by OutTradeNo_Old (client_sn) and TransactionId_Old (sn),
        /// and the refund itself by OutTradeNo (client_tsn) and ReceiptNo (refund_request_no). If
        /// OutTradeNo_Old was empty, doRefund has already copied OutTradeNo into it, so for such a
        /// request client_sn and client_tsn are equal.
        /// </summary>
        public static bool assignData(PosO2ORequest sour, out WoSaiDataRefundReq desc)
        {
            Int32 iTmp = 0;
            String vTmp = "";
            desc = new WoSaiDataRefundReq();

            vTmp = CommonUtils.GetReqStr(sour.Req_Work.ShopId, Config_TerminalSn, false);
            desc.terminal_sn = CommonUtils.StandString(vTmp);
            desc.client_sn = CommonUtils.StandString(sour.Req_Work.OutTradeNo_Old);
            desc.sn = CommonUtils.StandString(sour.Req_Work.TransactionId_Old);
            desc.client_tsn = CommonUtils.StandString(sour.Req_Work.OutTradeNo);
                       
            desc.refund_request_no = CommonUtils.StandString(sour.Req_Work.ReceiptNo);
              
            desc.sOperator = CommonUtils.StandString(sour.Req_Work.PersonId);

            // The refund amount is converted the same way as a sale amount, so the refund is sized
            // by this request's TotalFee, not by the original order's total.
            iTmp = CommonUtils.StringToMoney(sour.Req_Work.TotalFee);
            desc.refund_amount = "" + iTmp;

            vTmp = CommonUtils.GetReqStr(sour.Req_Work.ShopId, Config_TerminalKey, false);
            desc.terminal_key = CommonUtils.StandString(vTmp);
            desc.posId = CommonUtils.StandString(sour.Req_Work.PosId);

            return true;
        }

        /// <summary>
        /// Query request that locates the order by OutTradeNo_Old and TransactionId_Old;
        /// TransactionId_Old may be empty. Before calling this, doQuery makes sure OutTradeNo_Old
        /// is set.
        /// </summary>
        public static bool assignData(PosO2ORequest sour, out WoSaiDataQueryReq desc)
        {
            String vTmp = "";
            desc = new WoSaiDataQueryReq();

            vTmp = CommonUtils.GetReqStr(sour.Req_Work.ShopId, Config_TerminalSn, false);
            desc.terminal_sn = CommonUtils.StandString(vTmp);
            desc.client_sn = CommonUtils.StandString(sour.Req_Work.OutTradeNo_Old);
            desc.sn = CommonUtils.StandString(sour.Req_Work.TransactionId_Old);
            vTmp = CommonUtils.GetReqStr(sour.Req_Work.ShopId, Config_TerminalKey, false);
            desc.terminal_key = CommonUtils.StandString(vTmp);
            desc.posId = CommonUtils.StandString(sour.Req_Work.PosId);

            return true;


        }



        /*描    述:返回json与结构体转换
        *生成日期:2017/4/11 18:50:55
        */

        public static Int32 assignData(Newtonsoft.Json.Linq.JObject sour, out WoSaiDataSaleResp desc)
        {
            // Parses a pay reply into desc and classifies it. It returns 0 when result_code is
            // PAY_SUCCESS and data.status is SUCCESS, 1 when result_code is PAY_IN_PROGRESS, and
            // -1 in every other case, including a null sour.
            Int32 vResult = -1;
            desc = new WoSaiDataSaleResp();

            if (sour == null)
            {
                return -1;
            }
            //resultCode	应答结果	M4	返回码	
            //errorCode	错误代码	M4	返回码为除200外其他值	见附录6.4
            //errorMsg	错误信息	AN20	返回码为除200外其他值	

            try
            {
                // Top-level fields are copied only when present. This overload creates desc with
                // new and does not call IniData, so absent fields keep whatever the new object
                // holds.
                if (sour[Field_result_code] != null) { desc.result_code = sour[Field_result_code].ToString(); }

                if (sour[Field_error_code] != null) { desc.error_code = sour[Field_error_code].ToString(); }
                if (sour[Field_error_message] != null) { desc.error_message = sour[Field_error_message].ToString(); }

                // The nested data object is unpacked only for PAY_SUCCESS. For a pending or failed
                // reply desc.status is never filled from data, and the classification below rests
                // on result_code alone.
                if (OrderStatus_SuccessPay.Equals(desc.result_code))
                {
                    //下面是option

                    Newtonsoft.Json.Linq.JObject OptionObj = Newtonsoft.Json.Linq.JObject.Parse(sour["data"].ToString());
                    // data is turned back into text and parsed as its own JObject. If data is
                    // missing or not an object, an exception is thrown and caught below, desc
                    // keeps only the fields copied before that point, and the classification still
                    // runs.
                    if (OptionObj != null)
                    {

                        //terminal_sn	终端编号	AN20		
                        //sn	收钱吧侧交易流水号	AN32	
                        //client_sn	商户订单号	AN32		
                        //trade_no	系统参考号	AN32		
                        //status	交易状态	AN32	见附录6.5	
                        //order_status	订单状态	AN32	见附录6.6	
                        //payway	支付方式	N1	见附录6.3	
                        //sub_payway	支付子方式	N2	见附录6.10	
                        //payer_uid	支付用户ID	AN64	不超过64位，为保护用户隐私，该参数值不固定。返回的规则可能会有变更	
                        //payer_login	支付登录名	AN64	不超过64位，为保护用户隐私，该参数值不固定。返回的规则可能会有变更	
                        //total_amount	订单金额	N12		
                        //net_amount	实收金额	N12	实际金额≤订单金额	
                        //subject	商品描述	AN128		
                        //payment_list	优惠明细	List	见优惠数据定义	
                        //finish_time	完成时间	Date	时间格式：yyyy-MM-dd HH:mm:ss
                        //operator	操作员号	AN32	调用接口时传入的字段	


                        if (OptionObj[Field_terminal_sn] != null) { desc.terminal_sn = OptionObj[Field_terminal_sn].ToString(); }
                        if (OptionObj[Field_sn] != null) { desc.sn = OptionObj[Field_sn].ToString(); }
                        if (OptionObj[Field_client_sn] != null) { desc.client_sn = OptionObj[Field_client_sn].ToString(); }
                        if (OptionObj[Field_trade_no] != null) { desc.trade_no = OptionObj[Field_trade_no].ToString(); }
                        if (OptionObj[Field_status] != null) { desc.status = OptionObj[Field_status].ToString(); }
                        if (OptionObj[Field_order_status] != null) { desc.order_status = OptionObj[Field_order_status].ToString(); }
                        if (OptionObj[Field_payway] != null) { desc.payway = OptionObj[Field_payway].ToString(); }
                        if (OptionObj[Field_sub_payway] != null) { desc.sub_payway = OptionObj[Field_sub_payway].ToString(); }
                        if (OptionObj[Field_payer_uid] != null) { desc.payer_uid = OptionObj[Field_payer_uid].ToString(); }
                        if (OptionObj[Field_payer_login] != null) { desc.payer_login = OptionObj[Field_payer_login].ToString(); }
                        if (OptionObj[Field_total_amount] != null) { desc.total_amount = OptionObj[Field_total_amount].ToString(); }
                        if (OptionObj[Field_net_amount] != null) { desc.net_amount = OptionObj[Field_net_amount].ToString(); }
                        if (OptionObj[Field_subject] != null) { desc.subject = OptionObj[Field_subject].ToString(); }
                        if (OptionObj[Field_finish_time] != null) { desc.finish_time = OptionObj[Field_finish_time].ToString(); }
                        if (OptionObj[Field_operator] != null) { desc.sOperator = OptionObj[Field_operator].ToString(); }
                        if (OptionObj[Field_payment_list] != null) { desc.payment_list = OptionObj[Field_payment_list].ToString(); }


                    }
                }

            }
            catch (Exception mye)
            {
            }

            vResult = -1;
            // Example: PAY_SUCCESS with data.status SUCCESS gives 0; PAY_SUCCESS with any other
            // status gives -1; PAY_IN_PROGRESS gives 1 without looking at data.
            if (OrderStatus_SuccessPay.Equals(desc.result_code))
            {
                if (OrderStatus_Success.Equals(desc.status))
                {
                    vResult = 0;
                }
            }
            else if (OrderStatus_Paying.Equals(desc.result_code))
            {
                vResult = 1;
            }

            return vResult;
        }

        /// <summary>
        /// Parses a refund reply. data is unpacked when result_code is REFUND_SUCCESS, and the
        /// result is 0 only if data.status is also SUCCESS. A PAY_IN_PROGRESS result_code gives 1,
        /// and anything else, including null input, gives -1.
        /// </summary>
        public static Int32 assignData(Newtonsoft.Json.Linq.JObject sour, out WoSaiDataRefundResp desc)
        {
            Int32 vResult = -1;
            desc = new WoSaiDataRefundResp();

            if (sour == null)
            {
                return -1;
            }
            //resultCode	应答结果	M4	返回码	
            //errorCode	错误代码	M4	返回码为除200外其他值	见附录6.4
            //errorMsg	错误信息	AN20	返回码为除200外其他值	

            try
            {
                // Top-level result and error fields are read first, so a failed refund still
                // carries its error code and message for the failure text that doRefund builds.
                if (sour[Field_result_code] != null) { desc.result_code = sour[Field_result_code].ToString(); }

                if (sour[Field_error_code] != null) { desc.error_code = sour[Field_error_code].ToString(); }
                if (sour[Field_error_message] != null) { desc.error_message = sour[Field_error_message].ToString(); }
                if (TradeStatus_SuccessRefund.Equals(desc.result_code))
                {
                    //下面是option

                    Newtonsoft.Json.Linq.JObject OptionObj = Newtonsoft.Json.Linq.JObject.Parse(sour["data"].ToString());
                    if (OptionObj != null)
                    {
                        if (OptionObj[Field_terminal_sn] != null) { desc.terminal_sn = OptionObj[Field_terminal_sn].ToString(); }
                        if (OptionObj[Field_sn] != null) { desc.sn = OptionObj[Field_sn].ToString(); }
                        if (OptionObj[Field_client_sn] != null) { desc.client_sn = OptionObj[Field_client_sn].ToString(); }
                        if (OptionObj[Field_trade_no] != null) { desc.trade_no = OptionObj[Field_trade_no].ToString(); }
                        if (OptionObj[Field_status] != null) { desc.status = OptionObj[Field_status].ToString(); }
                        if (OptionObj[Field_order_status] != null) { desc.order_status = OptionObj[Field_order_status].ToString(); }

                        if (OptionObj[Field_subject] != null) { desc.subject = OptionObj[Field_subject].ToString(); }

                        if (OptionObj[Field_finish_time] != null) { desc.finish_time = OptionObj[Field_finish_time].ToString(); }
                        if (OptionObj[Field_operator] != null) { desc.sOperator = OptionObj[Field_operator].ToString(); }



                    }
                }

            }
            catch (Exception mye)
            {
            }

            vResult = -1;
            // Example: REFUND_SUCCESS with data.status SUCCESS gives 0; REFUND_SUCCESS whose data
            // cannot be parsed leaves status unset and gives -1.
            if (TradeStatus_SuccessRefund.Equals(desc.result_code))
            {
                if (OrderStatus_Success.Equals(desc.status))
                {
                    vResult = 0;
                }
            }
            else if (OrderStatus_Paying.Equals(desc.result_code))
            {
                vResult = 1;
            }

            return vResult;
        }

        /// <summary>
        /// Parses a query reply. When result_code is SUCCESS it copies data, including total_amount
        /// and net_amount, which doQuery uses for ActTotalFee. Null input returns -1 before
        /// anything is read.
        /// </summary>
        public static Int32 assignData(Newtonsoft.Json.Linq.JObject sour, out WoSaiDataQueryResp desc)
        {
            Int32 vResult = -1;
            desc = new WoSaiDataQueryResp();

            if (sour == null)
            {
                return -1;
            }
            //resultCode	应答结果	M4	返回码	
            //errorCode	错误代码	M4	返回码为除200外其他值	见附录6.4
            //errorMsg	错误信息	AN20	返回码为除200外其他值	

            try
            {
                if (sour[Field_result_code] != null) { desc.result_code = sour[Field_result_code].ToString(); }

                if (sour[Field_error_code] != null) { desc.error_code = sour[Field_error_code].ToString(); }
                if (sour[Field_error_message] != null) { desc.error_message = sour[Field_error_message].ToString(); }
                // The query reply is opened on SUCCESS, a different result_code from the pay
                // reply's PAY_SUCCESS, so the sale and query parsers cannot share a status check.
                if (TradeStatus_SuccessQuery.Equals(desc.result_code))
                {
                    //下面是option

                    Newtonsoft.Json.Linq.JObject OptionObj = Newtonsoft.Json.Linq.JObject.Parse(sour["data"].ToString());
                    if (OptionObj != null)
                    {
                        /*data	string	订单数据
                        terminal_sn	string	终端编号
                        sn	string	收钱吧侧交易流水号
                        client_sn	string	商户订单号
                        trade_no	string	系统参考号
                        status	string	交易状态
                        order_status	string	订单状态
                        total_amount	string	订单金额
                        net_amount	string	实收金额
                        subject	string	商品描述
                        finish_time	string	完成时间
                        operator	string	操作员号*/



                        if (OptionObj[Field_terminal_sn] != null) { desc.terminal_sn = OptionObj[Field_terminal_sn].ToString(); }
                        if (OptionObj[Field_sn] != null) { desc.sn = OptionObj[Field_sn].ToString(); }
                        if (OptionObj[Field_client_sn] != null) { desc.client_sn = OptionObj[Field_client_sn].ToString(); }
                        if (OptionObj[Field_trade_no] != null) { desc.trade_no = OptionObj[Field_trade_no].ToString(); }
                        if (OptionObj[Field_status] != null) { desc.status = OptionObj[Field_status].ToString(); }
                        if (OptionObj[Field_order_status] != null) { desc.order_status = OptionObj[Field_order_status].ToString(); }

                        if (OptionObj[Field_total_amount] != null) { desc.total_amount = OptionObj[Field_total_amount].ToString(); }
                        if (OptionObj[Field_net_amount] != null) { desc.net_amount = OptionObj[Field_net_amount].ToString(); }
                        if (OptionObj[Field_subject] != null) { desc.subject = OptionObj[Field_subject].ToString(); }

                        if (OptionObj[Field_finish_time] != null) { desc.finish_time = OptionObj[Field_finish_time].ToString(); }
                        if (OptionObj[Field_operator] != null) { desc.sOperator = OptionObj[Field_operator].ToString(); }


                    }
                }

            }
            catch (Exception mye)
            {
            }

            // A query returns 0 only when result_code is SUCCESS and the order's data status is
            // also SUCCESS. A result_code of PAY_IN_PROGRESS, or SUCCESS with an order still in
            // CREATED state, returns 1. Any other combination returns -1, which doQuery reports
            // as a failure.
            vResult = -1;
            if (TradeStatus_SuccessQuery.Equals(desc.result_code))
            {
                if (OrderStatus_Success.Equals(desc.status))
                {
                    vResult = 0;
                }
                else if (OrderStatus_Success_PreSale.Equals(desc.status) || OrderStatus_Success_PreSale.Equals(desc.order_status))
                {
                    // Either status or order_status equal to CREATED is enough to give the pending
                    // result.
                    vResult = 1;
                }
            }
            else if (OrderStatus_Paying.Equals(desc.result_code))
            {
                vResult = 1;
            }

            return vResult;
        }



        /// <summary>
        /// Parses a pre-create reply. data, including qr_code, is copied when result_code is
        /// PRECREATE_SUCCESS, and the result is 0 only when data.status is CREATED. A
        /// PAY_IN_PROGRESS result_code gives 1, and everything else gives -1.
        /// </summary>
        public static Int32 assignData(Newtonsoft.Json.Linq.JObject sour, out WoSaiDataPreSaleResp desc)
        {
            Int32 vResult = -1;
            desc = new WoSaiDataPreSaleResp();

            if (sour == null)
            {
                return -1;
            }


            //resultCode	应答结果	M4	返回码	
            //errorCode	错误代码	M4	返回码为除200外其他值	见附录6.4
            //errorMsg	错误信息	AN20	返回码为除200外其他值	

            try
            {
                // Error code and message are read before the success test, so doPreSale can report
                // them when the order is not created.
                if (sour[Field_result_code] != null) { desc.result_code = sour[Field_result_code].ToString(); }

                if (sour[Field_error_code] != null) { desc.error_code = sour[Field_error_code].ToString(); }
                if (sour[Field_error_message] != null) { desc.error_message = sour[Field_error_message].ToString(); }

                if (TradeStatus_SuccessPreSale.Equals(desc.result_code))
                {
                    //下面是option

                    Newtonsoft.Json.Linq.JObject OptionObj = Newtonsoft.Json.Linq.JObject.Parse(sour["data"].ToString());
                    if (OptionObj != null)
                    {

                        /*sn	string	收钱吧侧交易流水号
                        client_sn	string	商户订单号
                        trade_no	string	系统参考号
                        status	string	交易状态
                        order_status	string	订单状态
                        payway	string	支付方式
                        sub_payway	string	支付子方式
                        qr_code	string	二维码内容
                        total_amount	string	实际订单金额
                        net_amount	string	实收有效金额
                        operator	string	操作员号
                        subject	string	商品描述*/

                        if (OptionObj[Field_sn] != null) { desc.sn = OptionObj[Field_sn].ToString(); }
                        if (OptionObj[Field_client_sn] != null) { desc.client_sn = OptionObj[Field_client_sn].ToString(); }
                        if (OptionObj[Field_trade_no] != null) { desc.trade_no = OptionObj[Field_trade_no].ToString(); }
                        if (OptionObj[Field_status] != null) { desc.status = OptionObj[Field_status].ToString(); }
                        if (OptionObj[Field_order_status] != null) { desc.order_status = OptionObj[Field_order_status].ToString(); }
                        if (OptionObj[Field_payway] != null) { desc.payway = OptionObj[Field_payway].ToString(); }
                        if (OptionObj[Field_sub_payway] != null) { desc.sub_payway = OptionObj[Field_sub_payway].ToString(); }
                        // qr_code is the text that doPreSale returns as QrString and encodes into
                        // RBytes.
                        if (OptionObj[Field_qr_code] != null) { desc.qr_code = OptionObj[Field_qr_code].ToString(); }
                        if (OptionObj[Field_total_amount] != null) { desc.total_amount = OptionObj[Field_total_amount].ToString(); }
                        if (OptionObj[Field_net_amount] != null) { desc.net_amount = OptionObj[Field_net_amount].ToString(); }
                        if (OptionObj[Field_operator] != null) { desc.sOperator = OptionObj[Field_operator].ToString(); }
                        if (OptionObj[Field_subject] != null) { desc.subject = OptionObj[Field_subject].ToString(); }


                    }
                }

            }
            catch (Exception mye)
            {
            }

            vResult = -1;
            // Example: PRECREATE_SUCCESS with data.status CREATED gives 0; PRECREATE_SUCCESS with
            // data.status SUCCESS gives -1, because success here means created, not paid.
            if (TradeStatus_SuccessPreSale.Equals(desc.result_code))
            {
                if (OrderStatus_Success_PreSale.Equals(desc.status))
                {
                    vResult = 0;
                }
            }
            else if (OrderStatus_Paying.Equals(desc.result_code))
            {
                vResult = 1;
            }

            return vResult;
        }



        #endregion


        #region 功能执行

        /*描    述:激活
       *生成日期:2017/4/11 18:50:55
       */
        public static Int32 doActivate(PosO2ORequest req, out PosO2OResponse res)
        {
            // Checks Mch_Id, then the shop's ACTIVATECODE setting, then its DEVICEID setting. At
            // the first empty value it returns ResultCode_Error with a ReturnMsg prefixed by 失败.
            // Otherwise it sends the activation, and only a WoSaiPay.activate result of 0 counts
            // as success.
            Int32 vResult = -1;

            res = new PosO2OResponse();
            //消除错误信息
            IniData(out res);

            string vPlatTitle = PlatName + " <" + FuncCode_Activate + "> ";
            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.0>执行功能:");

            //消除错误信息
            res = new PosO2OResponse();

            string vErr = string.Empty;
            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.1.1> [准备加载数据] ");

            // Each early return writes ReturnMsg twice; only the second, 失败-prefixed text reaches
            // the caller.
            if (string.IsNullOrEmpty(req.Req_Base.Mch_Id))
            {
                vErr = "应用帐户为空";
                res.ReturnMsg = vErr;
                //取返回文字的交易状态
                res.ReturnMsg = "失败" + vErr;

                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<4.1>[失败返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }

            if (string.IsNullOrEmpty(CommonUtils.GetReqStr(req.Req_Work.ShopId, Config_ActivateCode, false)))
            {
                vErr = "激活内容为空";
                res.ReturnMsg = vErr;
                //取返回文字的交易状态
                res.ReturnMsg = "失败" + vErr;

                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<4.2>[失败返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }

            if (string.IsNullOrEmpty(CommonUtils.GetReqStr(req.Req_Work.ShopId, Config_DEVICEID, false)))
            {
                vErr = "设备唯一身份ID为空";
                res.ReturnMsg = vErr;
                //取返回文字的交易状态
                res.ReturnMsg = "失败" + vErr;

                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<4.2>[失败返回]  " + res.ReturnMsg);
                return ResultCode_Error;
            }



            string sRefundId = "";

            WoSaiDataActivateReq reqData = new WoSaiDataActivateReq();
            WoSaiDataActivateResp resData = new WoSaiDataActivateResp();


            assignData(req, out reqData);
            // Any result other than 0 is a failure here; activation has no pending state.
            vResult = WoSaiPay.activate(reqData, out resData);
            // The log records result code, error code, message and terminal serial before
            // branching, so failed activations are traceable too.
            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.2.1> [返回数据] 返回码[" + resData.result_code + "] 错误代码[" + resData.errorCode + "] 提示[" + resData.errorMsg + "] 终端号[" + resData.terminal_sn + "]");

            if (vResult == 0)
            {
                // On success the key pair is packed as TERMINALKEY=<key>|TERMINALSN=<sn>, e.g. key
                // k1 and serial t9 give "TERMINALKEY=k1|TERMINALSN=t9", and returned through
                // OutRefundNo.
                sRefundId = "";
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.3.1> 返回值:成功 [ " + vResult.ToString() + "]  再具体处理");

                //务必保存好该值，下次交易初始化需要填入
                sRefundId = PosProcLibrary.Proc.SQB.SQBProc.Config_TerminalKey + "=" + resData.terminal_key + "|" + PosProcLibrary.Proc.SQB.SQBProc.Config_TerminalSn + "=" + resData.terminal_sn;


                res.ReturnMsg = ResultMsg_Success;

                res.ActTotalFee = 0;
                res.CouponFee = 0;
                res.CouponFee_Shop = 0;
                res.OutRefundNo = sRefundId;
                res.OutTradeNo = "";
                res.QrString = "";
                res.RBytes = null;
                res.RefundId = "";
                res.ReturnMsg = ResultMsg_Success;
                res.TradeState = ResultMsg_Success;
                res.TransactionId = "";
                res.UserId = "";

                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.3.2.1> [成功返回] 终端号[" + resData.terminal_sn + "]");
                return ResultCode_Sucess;
            }

            // The failure text joins result code, error code and message, e.g.
            // 失败_返回码_X_错误代码_Y_提示_Z, so ReturnMsg and the log carry the platform's reason.
            vErr = "返回码_" + resData.result_code + "_错误代码_" + resData.errorCode + "_提示_" + resData.errorMsg;
            res.ReturnMsg = "失败_" + vErr;

            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.3.2.2>[失败返回] " + res.ReturnMsg);
            return ResultCode_Error;
        }
        /*描    述:签到
        *生成日期:2017/4/11 18:50:55
        */
        public static Int32 doCheckIn(PosO2ORequest req, out PosO2OResponse res)
        {
            // Same flow as doActivate with one extra TERMINALSN check. On success it returns the
            // key pair from the reply in OutRefundNo, in the same TERMINALKEY=...|TERMINALSN=...
            // form, for the caller to store.
            Int32 vResult = -1;

            res = new PosO2OResponse();
            //消除错误信息
            IniData(out res);

            string vPlatTitle = PlatName + " <" + FuncCode_CheckIn + "> ";
            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.0>执行功能:");


            //消除错误信息
            res = new PosO2OResponse();

            string vErr = string.Empty;
            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.1.1> [准备加载数据] ");

            if (string.IsNullOrEmpty(req.Req_Base.Mch_Id))
            {
                vErr = "应用帐户为空";
                res.ReturnMsg = vErr;
                //取返回文字的交易状态
                res.ReturnMsg = "失败" + vErr;

                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<4.1>[失败返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }

            if (string.IsNullOrEmpty(CommonUtils.GetReqStr(req.Req_Work.ShopId, Config_ActivateCode, false)))
            {
                vErr = "激活内容为空";
                res.ReturnMsg = vErr;
                //取返回文字的交易状态
                res.ReturnMsg = "失败" + vErr;

                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<4.2>[失败返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }

            if (string.IsNullOrEmpty(CommonUtils.GetReqStr(req.Req_Work.ShopId, Config_DEVICEID, false)))
            {
                vErr = "设备唯一身份ID为空";
                res.ReturnMsg = vErr;
                //取返回文字的交易状态
                res.ReturnMsg = "失败" + vErr;

                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<4.2>[失败返回]  " + res.ReturnMsg);
                return ResultCode_Error;
            }

            // Check-in sends an existing terminal serial, so it cannot succeed before activation
            // has produced one and the caller has saved it to the shop settings.
            if (string.IsNullOrEmpty(CommonUtils.GetReqStr(req.Req_Work.ShopId, Config_TerminalSn, false)))
            {
                vErr = "终端号为空";
                res.ReturnMsg = vErr;
                //取返回文字的交易状态
                res.ReturnMsg = "失败" + vErr;

                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<4.3>[失败返回]  " + res.ReturnMsg);
                return ResultCode_Error;
            }

            string sRefundId = "";

            WoSaiDataCheckInReq reqData = new WoSaiDataCheckInReq();
            WoSaiDataCheckInResp resData = new WoSaiDataCheckInResp();


            assignData(req, out reqData);
            vResult = WoSaiPay.checkIn(reqData, out resData);

            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.2.1> [返回数据] 返回码[" + resData.result_code + "] 错误代码[" + resData.errorCode + "] 提示[" + resData.errorMsg + "] 终端号[" + resData.terminal_sn + "]");

            // As with activation, only 0 counts as success, and any other result falls through to
            // the error text below.
            if (vResult == 0)
            {
                sRefundId = "";
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.3.1> 返回值:成功 [ " + vResult.ToString() + "]  再具体处理");

                //务必保存好该值，下次交易初始化需要填入
                sRefundId = PosProcLibrary.Proc.SQB.SQBProc.Config_TerminalKey + "=" + resData.terminal_key + "|" + PosProcLibrary.Proc.SQB.SQBProc.Config_TerminalSn + "=" + resData.terminal_sn;


                res.ReturnMsg = ResultMsg_Success;

                res.ActTotalFee = 0;
                res.CouponFee = 0;
                res.CouponFee_Shop = 0;
                res.OutRefundNo = sRefundId;
                res.OutTradeNo = "";
                res.QrString = "";
                res.RBytes = null;
                res.RefundId = "";
                res.ReturnMsg = ResultMsg_Success;
                res.TradeState = ResultMsg_Success;
                res.TransactionId = "";
                res.UserId = "";

                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.3.2.1> [成功返回] 终端号[" + resData.terminal_sn + "]");
                return ResultCode_Sucess;
            }

            vErr = "返回码_" + resData.result_code + "_错误代码_" + resData.errorCode + "_提示_" + resData.errorMsg;
            res.ReturnMsg = "失败_" + vErr;

            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.3.2.2>[失败返回] " + res.ReturnMsg);
            return ResultCode_Error;
        }


        /*描    述:销售
       *生成日期:2017/4/11 18:50:55
       */
        public static Int32 doSale(PosO2ORequest req, out PosO2OResponse res)
        {

            // Validates BuyerCode, TotalFee and OutTradeNo in that order, then sends a pay
            // request. A result of 0 becomes ResultCode_Sucess with amounts and ids filled; 1
            // becomes ResultCode_Paying carrying only the sn; anything else becomes
            // ResultCode_Error.
            Int32 vResult = -1;

            res = new PosO2OResponse();
            //消除错误信息
            IniData(out res);


            string vPlatTitle = "[收钱吧] <付款>";
            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.0>执行功能:付款[Sale] ");

            //消除错误信息
            res = new PosO2OResponse();

            string vErr = string.Empty;
            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.1.1> [准备加载数据_loadCfg] ");

            // Without a payment code there is nothing for the platform to charge, so the call is
            // refused before any request is built.
            if (string.IsNullOrEmpty(req.Req_Work.BuyerCode))
            {
                vErr = "支付码为空";
                res.ReturnMsg = vErr;
                //取返回文字的交易状态
                res.ReturnMsg = "失败" + vErr;

                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.2.5.5.2.4.8>[支付失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }

            if (string.IsNullOrEmpty(req.Req_Work.TotalFee))
            {
                vErr = "付款金额为空";
                res.ReturnMsg = vErr;
                //取返回文字的交易状态
                res.ReturnMsg = "失败" + vErr;

                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.2.5.5.2.4.9>[支付失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }


            // OutTradeNo becomes client_sn, the number that a later refund or query uses to find
            // this order, so it must not be empty.
            if (string.IsNullOrEmpty(req.Req_Work.OutTradeNo))
            {
                vErr = "线下订单号为空";
                res.ReturnMsg = vErr;
                //取返回文字的交易状态
                res.ReturnMsg = "失败" + vErr;

                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.2.5.5.2.4.10>[支付失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }
             


            WoSaiDataSaleReq reqData = new WoSaiDataSaleReq();
            WoSaiDataSaleResp resData = new WoSaiDataSaleResp();


            assignData(req, out reqData);
            vResult = WoSaiPay.pay(reqData, out resData);
            // The full response is logged before branching, so pending and failed replies are
            // recorded as well.
            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.1.1> [消费完成]  返回[ " + vResult + " ]  数据[ " + PbUtil.Serialize(resData) + "] ");

            if (vResult == 0)
            {
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.2.5.1> 返回值:成功 [ " + vResult.ToString() + "]  再具体处理");

                res.ReturnMsg = ResultMsg_Success;



                // ActTotalFee is the returned total_amount converted with StringToMoney1. Both
                // coupon fields stay 0 because payment_list is not broken down here.
                res.ActTotalFee = CommonUtils.StringToMoney1(resData.total_amount);
                res.CouponFee = 0;
                res.CouponFee_Shop = 0;
                res.OutRefundNo = "";
                res.OutTradeNo = resData.client_sn;
                res.QrString = "";
                res.RBytes = null;
                res.RefundId = "";
                res.ReturnMsg = ResultMsg_Success;
                res.TradeState = ResultMsg_Success;
                // TransactionId is the platform's sn, and OutTradeNo repeats the returned
                // client_sn. These are the values that refund and query send as sn and client_sn
                // when they are passed back in as TransactionId_Old and OutTradeNo_Old.
                res.TransactionId = resData.sn;
                res.UserId = resData.payer_login;

                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.2.5.5.2.3> [支付成功 返回]");
                return ResultCode_Sucess;
            }

            // Pending: only the sn and the 正在付款中 text are set. Every other field keeps the value
            // given when res was created.
            if (vResult == 1)
            {
                res.ReturnMsg = ResultMsg_Paying;

                res.TradeState = ResultMsg_Paying;
                res.TransactionId = resData.sn;
                return ResultCode_Paying;
            }


            vErr = "返回码_" + resData.result_code + "_错误代码_" + resData.error_code + "_提示_" + resData.error_message;
            res.ReturnMsg = "失败_" + vErr;
            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.2.5.5.2.4.3>[支付失败 返回] " + res.ReturnMsg);
            return ResultCode_Error;
        }

        /*描    述:预下单收款
       *生成日期:2017/4/11 18:50:55
       */
        public static Int32 doPreSale(PosO2ORequest req, out PosO2OResponse res)
        {
            // Like doSale but without a payment code. On success the reply's qr_code is returned
            // as QrString and also rendered into an image in RBytes, using the shared generator
            // and the configured size.
            Int32 vResult = -1;

            res = new PosO2OResponse();
            //消除错误信息
            IniData(out res);

            string vPlatTitle = "[收钱吧] <预下单>";

            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.0>执行功能:预下单[PreSale] ");

            //消除错误信息
            res = new PosO2OResponse();

            string vErr = string.Empty;

            // Only TotalFee and OutTradeNo are required here, because the pre-create request
            // carries no payment code.
            if (string.IsNullOrEmpty(req.Req_Work.TotalFee))
            {
                vErr = "付款金额为空";
                res.ReturnMsg = vErr;
                //取返回文字的交易状态
                res.ReturnMsg = "失败" + vErr;

                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.2.5.5.2.4.9>[支付失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }


            if (string.IsNullOrEmpty(req.Req_Work.OutTradeNo))
            {
                vErr = "线下订单号为空";
                res.ReturnMsg = vErr;
                //取返回文字的交易状态
                res.ReturnMsg = "失败" + vErr;

                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.2.5.5.2.4.10>[支付失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }



            WoSaiDataPreSaleReq reqData = new WoSaiDataPreSaleReq();
            WoSaiDataPreSaleResp resData = new WoSaiDataPreSaleResp();


            assignData(req, out reqData);
            vResult = WoSaiPay.precreate(reqData, out resData);
            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.1.1> [预下单完成]  返回[ " + vResult + " ]  数据[ " + PbUtil.Serialize(resData) + "] ");

            if (vResult == 0)
            {
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.2.5.1> 返回值:成功 [ " + vResult.ToString() + "]  再具体处理");



                res.ActTotalFee = CommonUtils.StringToMoney1(resData.total_amount);
                res.CouponFee = 0;
                res.CouponFee_Shop = 0;
                res.OutRefundNo = "";
                res.OutTradeNo = resData.client_sn;
                // QrString keeps the raw text, while RBytes receives the image from
                // Core.makeTwoDimentionCode at picWidthHeight, so the caller can show either one.
                res.QrString = resData.qr_code;

                //二维码的图片
                res.RBytes = Core.makeTwoDimentionCode(res.QrString, picWidthHeight, BarCode);


                res.RefundId = "";
                // ReturnMsg becomes 预下单成功, while TradeState uses 支付成功, the same text a completed
                // sale gets.
                res.ReturnMsg = FuncName_PreSale + ResultMsg_Success1;
                res.TradeState = ResultMsg_Success;
                res.TransactionId = resData.sn;

                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.2.5.5.2.3> [预下单成功 返回]");
                return ResultCode_Sucess;
            }

            // A pending pre-create returns only the sn and the 正在付款中 text, like a pending sale.
            if (vResult == 1)
            {
                res.ReturnMsg = ResultMsg_Paying;

                res.TradeState = ResultMsg_Paying;
                res.TransactionId = resData.sn;
                return ResultCode_Paying;
            }


            vErr = "返回码_" + resData.result_code + "_错误代码_" + resData.error_code + "_提示_" + resData.error_message;
            res.ReturnMsg = "失败_" + vErr;
            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.2.5.5.2.4.3>[支付失败 返回] " + res.ReturnMsg);
            return ResultCode_Error;
        }




        /*描    述:退款
       *生成日期:2017/4/11 18:50:55
       */
        public static Int32 doRefund(PosO2ORequest req, out PosO2OResponse res)
        {

            // Validates the original order number, the amount, the refund's own number
            // (OutTradeNo) and the refund request number (ReceiptNo), sends the refund, and maps
            // its 0, 1 and other results the way doSale does.
            Int32 vResult = -1;

            res = new PosO2OResponse();
            //消除错误信息
            IniData(out res);


            string vPlatTitle = "[收钱吧] <退款>";
            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.0>执行功能:退款[Refund] ");

            //消除错误信息
            res = new PosO2OResponse();

            string vErr = string.Empty;
            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.1.1> [准备加载数据_loadCfg] ");


            // An empty OutTradeNo_Old is filled from OutTradeNo on the request object itself. The
            // check below therefore fails only when both are empty, and assignData sees the filled
            // value.
            if (string.IsNullOrEmpty(req.Req_Work.OutTradeNo_Old))
            {
                req.Req_Work.OutTradeNo_Old = req.Req_Work.OutTradeNo;
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.1.1.2> [OutTradeNo_Old为空,用OutTradeNo] 修改后:OutTradeNo_Old [" + req.Req_Work.OutTradeNo_Old + "]");


            }
            if (string.IsNullOrEmpty(req.Req_Work.OutTradeNo_Old))
            {
                vErr = "原销售线下交易号为空";
                res.ReturnMsg = vErr;
                //取返回文字的交易状态
                res.ReturnMsg = "失败" + vErr;

                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.2.5.5.2.4.8>[支付失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }

            // The refund amount is required; it is converted and sent as refund_amount.
            if (string.IsNullOrEmpty(req.Req_Work.TotalFee))
            {
                vErr = "退款金额为空";
                res.ReturnMsg = vErr;
                //取返回文字的交易状态
                res.ReturnMsg = "失败" + vErr;

                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.2.5.5.2.4.9>[支付失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }


            if (string.IsNullOrEmpty(req.Req_Work.OutTradeNo))
            {
                vErr = "退款线下流水为空";
                res.ReturnMsg = vErr;
                //取返回文字的交易状态
                res.ReturnMsg = "失败" + vErr;

                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.2.5.5.2.4.10>[支付失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }

            

            // ReceiptNo is sent as refund_request_no, so an empty one is rejected before any call
            // is made.
            if (string.IsNullOrEmpty(req.Req_Work.ReceiptNo))
            {
                vErr = "退款序列号为空";
                res.ReturnMsg = vErr;
                //取返回文字的交易状态
                res.ReturnMsg = "失败" + vErr;

                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.2.5.5.2.4.10>[支付失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }

            WoSaiDataRefundReq reqData = new WoSaiDataRefundReq();
            WoSaiDataRefundResp resData = new WoSaiDataRefundResp();

            assignData(req, out reqData);
            vResult = WoSaiPay.refund(reqData, out resData);
            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.1.1> [退款完成]  返回[ " + vResult + " ]  数据[ " + PbUtil.Serialize(resData) + "] ");

            if (vResult == 0)
            {
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.2.5.1> 返回值:成功 [ " + vResult.ToString() + "]  再具体处理");

                res.ReturnMsg = FuncName_Refund + ResultMsg_Success1;

                // ActTotalFee reports the total_amount from the refund reply, and TransactionId
                // reports the sn from that reply.
                res.ActTotalFee = CommonUtils.StringToMoney1(resData.total_amount);
                res.CouponFee = 0;
                res.CouponFee_Shop = 0;
                res.OutRefundNo = "";
                res.OutTradeNo = resData.client_sn;
                res.QrString = "";
                res.RBytes = null;
                res.RefundId = "";
                res.TradeState = ResultMsg_Success;
                res.TransactionId = resData.sn;
                res.UserId = "";

                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.2.5.5.2.3> [退款成功 返回]");
                return ResultCode_Sucess;
            }

            // A pending refund is reported with the same 正在付款中 text used for a pending sale.
            if (vResult == 1)
            {
                res.ReturnMsg = ResultMsg_Paying;

                res.TradeState = ResultMsg_Paying;
                res.TransactionId = resData.sn;
                return ResultCode_Paying;
            }

            vErr = "返回码_" + resData.result_code + "_错误代码_" + resData.error_code + "_提示_" + resData.error_message;
            res.ReturnMsg = "失败_" + vErr;
            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.2.5.5.2.4.3>[支付失败 返回] " + res.ReturnMsg);
            return ResultCode_Error;
        }


        /*描    述:查询
       *生成日期:2017/4/11 18:50:55
       */
        public static Int32 doQuery(PosO2ORequest req, out PosO2OResponse res)
        {
            // Looks up an order by OutTradeNo_Old, falling back to OutTradeNo, and by
            // TransactionId_Old, then maps WoSaiPay.query's 0, 1 and other results the way doSale
            // does.
            Int32 vResult = -1;

            res = new PosO2OResponse();
            //消除错误信息
            IniData(out res);


            string vPlatTitle = "[收钱吧] <查询>";
            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.0>执行功能:查询[Query] ");

            //消除错误信息
            res = new PosO2OResponse();

            string vErr = string.Empty;
            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.1.1> [准备加载数据_loadCfg]  申请单据号[" + req.Req_Work.OutTradeNo + "] 原查询单据号[" + req.Req_Work.OutTradeNo_Old + "]");


            // Same fallback as doRefund. For example, a query whose OutTradeNo is A001 and whose
            // OutTradeNo_Old is empty looks up client_sn A001.
            if (string.IsNullOrEmpty(req.Req_Work.OutTradeNo_Old))
            {
                req.Req_Work.OutTradeNo_Old = req.Req_Work.OutTradeNo;
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.1.2> [如果查询单据号为空,就用申请单据号]  申请单据号[" + req.Req_Work.OutTradeNo + "] 查询单据号[" + req.Req_Work.OutTradeNo_Old + "]");

            }

            if (string.IsNullOrEmpty(req.Req_Work.OutTradeNo_Old))
            {
                vErr = "原销售线下交易号为空";
                res.ReturnMsg = vErr;
                //取返回文字的交易状态
                res.ReturnMsg = "失败" + vErr;

                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.2.5.5.2.4.8>[支付失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }


            WoSaiDataQueryReq reqData = new WoSaiDataQueryReq();
            WoSaiDataQueryResp resData = new WoSaiDataQueryResp();

            assignData(req, out reqData);
            vResult = WoSaiPay.query(reqData, out resData);
            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.1.1> [查询完成]  返回[ " + vResult + " ]  数据[ " + PbUtil.Serialize(resData) + "] ");

            if (vResult == 0)
            {
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.2.5.1> 返回值:成功 [ " + vResult.ToString() + "]  再具体处理");

                // On success ReturnMsg is 查询成功 and TradeState is 支付成功. ActTotalFee and
                // TransactionId come from the located order's total_amount and sn.
                res.ReturnMsg = FuncName_Query + ResultMsg_Success1;

                res.ActTotalFee = CommonUtils.StringToMoney1(resData.total_amount);
                res.CouponFee = 0;
                res.CouponFee_Shop = 0;
                res.OutRefundNo = "";
                res.OutTradeNo = resData.client_sn;
                res.QrString = "";
                res.RBytes = null;
                res.RefundId = "";
                res.TradeState = ResultMsg_Success;
                res.TransactionId = resData.sn;
                res.UserId = "";

                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.2.5.5.2.3> [查询成功 返回]");
                return ResultCode_Sucess;
            }

            // A pending result leaves the order to be queried again. Only sn and the 正在付款中 texts
            // are set.
            if (vResult == 1)
            {
                res.ReturnMsg = ResultMsg_Paying;

                res.TradeState = ResultMsg_Paying;
                res.TransactionId = resData.sn;
                return ResultCode_Paying;
            }

            // Any other result is reported with the platform's result code, error code and
            // message, in the same 失败_ format as the other operations.
            vErr = "返回码_" + resData.result_code + "_错误代码_" + resData.error_code + "_提示_" + resData.error_message;
            res.ReturnMsg = "失败_" + vErr;
            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, vPlatTitle + "<2.3.2.5.5.2.4.3>[支付失败 返回] " + res.ReturnMsg);
            return ResultCode_Error;

        }


        #endregion


    }
}
