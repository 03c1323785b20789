/*
 * Builds signed XML requests for a payment gateway's micropay, refund and query services, posts
 * them over HTTP and turns the XML replies into PosO2OResponse values plus an integer result code.
 * sale, refund and query follow the same path: read the URL, key, brand_id and op_shop_id from
 * AppSettings, with a non-empty key on the request taking precedence over the configured one. They
 * then reject missing inputs, fill a Hashtable of parameters, sign it with createSign, serialise
 * it, send it through call and parse the reply with getResponse. Each reply is judged in two
 * layers, status first and result_code second. Only a reply that passes both has its sign
 * recomputed by checkSign, using the same key, before any fields are copied into the response.
 * Callers get ResultCode_Sucess (0), ResultCode_Paying (1) while the buyer is still paying, or
 * ResultCode_Error (-1) with a ReturnMsg that starts with 失败.
 */
using PosProcLibrary.Data;
using PosProcLibrary.Utils;
using swiftpass.utils;
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Linq;

namespace PosProcLibrary.Proc.ZHZFPT
{
    /// <summary>
    /// Holds no instance state: every member is static, and the public static fields below are the
    /// only values shared between calls.
    /// </summary>
    internal class ZHZFPT
    {
		/// <summary>
		/// AppSettings key names. AppSettings returns null for an absent key, and every entry point
		/// rejects null and empty alike before any request is sent.
		/// </summary>
		public static string CONFIG_ZHZFPT_URL = "ZHZFPT_URL";
		/// <summary>
		/// Names the configured signing key, which is used only when the request's Key_o2o is null
		/// or empty.
		/// </summary>
		public static string CONFIG_ZHZFPT_KEY = "ZHZFPT_KEY";

		/// <summary>
		/// Values returned by sale, refund and query. 1 is produced only by sale (need_query) and
		/// by query (USERPAYING); refund returns only 0 or -1.
		/// </summary>
		public static int ResultCode_Sucess = 0;
		public static int ResultCode_Paying = 1;
		public static int ResultCode_Error = -1;
		/// <summary>
		/// Texts placed in ReturnMsg. ResultMsg_Success is also written into TradeState by sale and
		/// query.
		/// </summary>
		public static string ResultMsg_Success = "消费成功";
		public static string ResultMsg_Paying = "正在付款中";
		/// <summary>
		/// AppSettings key names for the brand and shop identifiers. Their values are sent as
		/// brand_id and op_shop_id and must be non-empty for any operation to proceed.
		/// </summary>
		public static string Config_Field_brand_id = "brand_id";
		public static string Config_Field_op_shop_id = "op_shop_id";

		/// <summary>
		/// Prefix and suffix passed with the request's Desc to CommonUtils.standString in sale and
		/// refund. The resulting sDesc appears only in the log lines there.
		/// </summary>
		public static string GoodDetail_Start = "{\"goods_detail\":";
		public static string GoodDetail_End = "}";
		/// <summary>
		/// Charges the buyer's scanned code (auth_code) through unified.trade.micropay and returns
		/// 0, 1 or -1. On every return res holds a response object whose ReturnMsg states the
		/// outcome.
		/// </summary>
		public static int sale(PosO2ORequest req, out PosO2OResponse res)
		{
			res = new PosO2OResponse();

			IniData(out res);

			string Title = "[ZHZFPT] <付款>";
			CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.0>执行功能:付款[Sale] ");
            string out_trade_no = req.Req_Work.OutTradeNo;
            res = new PosO2OResponse();

            string xmlRet;
            int outHttp;
            string outMsg = string.Empty;

            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.1.1> [准备加载数据_loadCfg] ");

            // Sent as nonce_str, so this value is also part of the signed string.
            string random = Utils1.random();

            string vellaVan050Url = "";
            string sKEYValue = "";
            string outKEYValue = "";

            //  调用威富通
            string Mch_id = req.Req_Base.Mch_Id;
            string sKey_O2O = req.Req_Base.Key_o2o;
            // AppSettings is read on each call; a missing entry reads as null, and the checks
            // below catch it.
            vellaVan050Url = System.Configuration.ConfigurationManager.AppSettings[CONFIG_ZHZFPT_URL];
            sKEYValue = System.Configuration.ConfigurationManager.AppSettings[CONFIG_ZHZFPT_KEY];
            string Key_Field_brand_id = System.Configuration.ConfigurationManager.AppSettings[Config_Field_brand_id];
            string Key_Field_op_shop_id = System.Configuration.ConfigurationManager.AppSettings[Config_Field_op_shop_id];

            // Key precedence: the request's Key_o2o is used whenever it is non-empty, and the
            // configured key applies only otherwise. The chosen key signs the request and later
            // verifies the reply, so both steps must use the same value.
            outKEYValue = sKey_O2O;
            if (string.IsNullOrEmpty(sKey_O2O))
            {
                outKEYValue = sKEYValue;
            }

            // The checks run in a fixed order: brand_id, op_shop_id, key, URL, buyer code, amount,
            // order number. The first failure returns -1 before any network call, with ReturnMsg
            // set to 失败 plus the reason.
            if (string.IsNullOrEmpty(Key_Field_brand_id))
            {
                outMsg = "支付brand_id为空";
                res.ReturnMsg = outMsg;
                res.ReturnMsg = "失败" + outMsg;
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.4>[支付失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }
            if (string.IsNullOrEmpty(Key_Field_op_shop_id))
            {
                outMsg = "支付op_shop_id为空";
                res.ReturnMsg = outMsg;
                res.ReturnMsg = "失败" + outMsg;
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.5>[支付失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }
            if (string.IsNullOrEmpty(outKEYValue))
            {
                outMsg = "支付Key为空";
                res.ReturnMsg = outMsg;
                res.ReturnMsg = "失败" + outMsg;
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.6>[支付失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }
            if (string.IsNullOrEmpty(vellaVan050Url))
            {
                outMsg = "支付地址为空";
                res.ReturnMsg = outMsg;
                res.ReturnMsg = "失败" + outMsg;
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.7>[支付失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }
            if (string.IsNullOrEmpty(req.Req_Work.BuyerCode))
            {
                outMsg = "支付码为空";
                res.ReturnMsg = outMsg;
                res.ReturnMsg = "失败" + outMsg;
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.8>[支付失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }
            if (string.IsNullOrEmpty(req.Req_Work.TotalFee))
            {
                outMsg = "付款金额为空";
                res.ReturnMsg = outMsg;
                res.ReturnMsg = "失败" + outMsg;
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.9>[支付失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }
            if (string.IsNullOrEmpty(req.Req_Work.OutTradeNo))
            {
                outMsg = "线下订单号为空";
                res.ReturnMsg = outMsg;
                res.ReturnMsg = "失败" + outMsg;
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.10>[支付失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }

            // The checks above already returned on an empty brand_id or op_shop_id, so both
            // branches run here and body is 分店:<brand> <shop>. For example, brand B01 and shop S9
            // give 分店:B01 S9.
            string sDeviceInfo = "";
            if (!string.IsNullOrEmpty(Key_Field_brand_id))
            {
                sDeviceInfo = "分店:" + Key_Field_brand_id + " ";
            }
            if (!string.IsNullOrEmpty(Key_Field_op_shop_id))
            {
                sDeviceInfo += Key_Field_op_shop_id;
            }

            string sDesc = "";
            sDesc = CommonUtils.standString(req.Req_Work.Desc, GoodDetail_Start, GoodDetail_End);

            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.1.1> [准备组织串]  配置中的brand_id[ " + Key_Field_brand_id + " ]  配置中的op_shop_id[ " + Key_Field_op_shop_id + " ]  配置中的KEY[ ***]  配置中的Url[ " + vellaVan050Url + " ]  随机数[ " + random + " ]  sDesc:" + sDesc);
            // Insertion order is irrelevant because createSign sorts the keys. Each value must be
            // a string, since createSign casts every value to string. Each key is added once,
            // because Hashtable.Add throws on a duplicate key.
            Hashtable p = new Hashtable();
            p.Add("service", "unified.trade.micropay");
            p.Add("brand_id", Key_Field_brand_id);
            p.Add("op_shop_id", Key_Field_op_shop_id);
            // PosId is left-padded with zeros to eight characters, so 123 becomes 00000123, and a
            // PosId of eight or more characters is sent unchanged. The same padded value fills
            // device_info and op_device_id.
            p.Add("device_info", req.Req_Work.PosId.PadLeft(8, '0'));
            p.Add("op_device_id", req.Req_Work.PosId.PadLeft(8, '0'));
            p.Add("buss_type", "00");
            p.Add("body", sDeviceInfo);
            p.Add("out_trade_no", req.Req_Work.OutTradeNo);
            p.Add("mch_create_ip", req.Req_Work.ClientIp);
            p.Add("nonce_str", random);
            // TotalFee goes through CommonUtils.StringToMoney and is sent in that value's ToString
            // form.
            p.Add("total_fee", CommonUtils.StringToMoney(req.Req_Work.TotalFee).ToString());
            p.Add("auth_code", req.Req_Work.BuyerCode);

            // The signature is computed over the parameter set as it stands here. Adding or
            // changing a parameter after this point, other than sign, would leave sign out of step
            // with the parameters actually sent.
            string signStr = createSign(req.Req_Work.PosId, req.Req_Base.LogPath, p, outKEYValue);

            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.1.2> MD5签名串[" + signStr + "]");
            p.Add("sign", signStr);
            string reqStr = Utils1.toXml1(p);

            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.3.1>准备向ZHZFPT请求 XML：" + reqStr);
            // call returns true only when a reply body was read. On false, outMsg holds the
            // exception message and xmlRet stays empty, which leads to the final else branch.
            bool bRet = call(req.Req_Work.PosId, req.Req_Base.LogPath, out_trade_no, vellaVan050Url, reqStr, out xmlRet, out outHttp, out outMsg);

            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.2>ZHZFPT回复  状态[" + outHttp + "]  返回值[" + bRet.ToString() + "]  提示[" + outMsg + "]  返回XML " + xmlRet);

            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.3> 下一步:判断返回值");
            if (bRet)
            {
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.1> 返回值:成功 [ " + bRet.ToString() + "]  再具体处理");
                // getResponse needs a root element named xml. It throws on malformed XML or
                // repeated element names, and sale does not catch these exceptions, so they reach
                // the caller.
                Hashtable respMap = getResponse(xmlRet);
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.2> 处理返回");

                string Result_Code = "";
                string Trade_type = "";
                string Transaction_id = "";
                string Out_transaction_id = "";
                string Out_trade_no = "";
                string Time_end = "";
                string Device_info = "";
                // Defaults that remain when the success branch does not run. Pay_result and the
                // fee totals feed only the log and the amounts computed below.
                int Pay_result = -1;
                int Total_fee = 0;
                int Coupon_fee = 0;
                int Coupon_fee_YL = 0;
                int Coupon_fee_YL_Shops = 0;
                //设置需要重试标识-----------------------取数据
                if (respMap.Contains("need_query"))
                {
                    CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.3.1> 读一下[ need_query ]");
                    string sNeedQuery = "";
                    sNeedQuery = (string)respMap["need_query"];
                    bool isNeedQuery = CommonUtils.StandStrToBool(sNeedQuery);
                    CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.3.1>是否需要查询：" + sNeedQuery);
                    CommonUtils.WriteLog("是否需要查询：" + sNeedQuery);
                    // These are direct casts of possibly absent elements; if status or result_code
                    // is missing, the cast gives null and calling Equals on it throws
                    // NullReferenceException.
                    if (((string)respMap["status"]).Equals("0") && ((string)respMap["result_code"]).Equals("0"))
                    {
                        Transaction_id = (string)respMap["transaction_id"];
                        Out_transaction_id = (string)respMap["out_transaction_id"];
                        Out_trade_no = (string)respMap["out_trade_no"];
                    }
                    if (isNeedQuery)
                    {
                        res.ReturnMsg = ResultMsg_Paying;
                        res.TransactionId = Transaction_id;
                        res.OutTradeNo = Out_trade_no;
                        CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.3.2> Transaction_id[" + Transaction_id + "]  Out_transaction_id[" + Out_transaction_id + "]  Out_trade_no[" + Out_trade_no + "]  需要再查 返回  提示:[ " + res.ReturnMsg + " " + (string)respMap["err_msg"] + " ]");

                        return ResultCode_Paying;
                    }
                }
                string Result_Desc = "";
                string Result_version = (string)respMap["version"];
                string Result_charset = (string)respMap["charset"];
                Result_Desc = (string)respMap["status"];
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.1> 请求的结果：" + Result_Desc);

                // First layer: a status other than 0 skips to the message-based failure below.
                // Second layer: when status is 0, a result_code other than 0 reports err_code and
                // err_msg.
                if (((string)respMap["status"]).Equals("0"))
                {
                    Result_Code = (string)respMap["result_code"];
                    CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.1> 业务结果码：" + Result_Code);
                    string Result_Mch_id = (string)respMap["mch_id"];
                    string Result_nonce_str = (string)respMap["nonce_str"];

                    string Result_sign = (string)respMap["sign"];
                    if (((string)respMap["result_code"]).Equals("0"))
                    {
                        CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.2> 当状态为0时 处理结果 ");
                        // The reply's signature is verified only on this success path, with the
                        // key that signed the request. A mismatch turns an apparently successful
                        // charge into -1 before any amount is copied.
                        if (!checkSign(req.Req_Work.PosId, req.Req_Base.LogPath, respMap, outKEYValue))
                        {
                            res.ReturnMsg = "失败签名校验错误";
                            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.11>[支付失败 返回] " + res.ReturnMsg);
                            return ResultCode_Error;
                        }
                        res.ReturnMsg = ResultMsg_Success;
                        // Every field is read with a direct cast, so an absent element gives null.
                        // For pay_result or total_fee, int.Parse then throws, and the exception
                        // propagates to the caller.
                        Key_Field_brand_id = (string)respMap["brand_id"];
                        Key_Field_op_shop_id = (string)respMap["op_shop_id"];
                        Mch_id = (string)respMap["mch_id"];
                        Device_info= (string)respMap["device_info"];
                        Trade_type = (string)respMap["trade_type"];
                        Pay_result = int.Parse((string)respMap["pay_result"]);
                        Transaction_id = (string)respMap["transaction_id"];
                        Out_transaction_id = (string)respMap["out_transaction_id"];
                        Out_trade_no = (string)respMap["out_trade_no"];
                        Total_fee = int.Parse((string)respMap["total_fee"]);
                        // coupon_fee is optional; when it is absent, nothing is subtracted for it.
                        if (respMap.Contains("coupon_fee"))
                        {
                            Coupon_fee = int.Parse((string)respMap["coupon_fee"]);
                        }
                        else
                        {
                            Coupon_fee = 0;
                        }
                        //增加银联优惠
                        if (respMap.Contains("unionpay_discount"))
                        {
                            // Optional discount text, turned into a YL by PbUtil.Deserialize. An
                            // empty element leaves both discount amounts at 0. Per YL's field
                            // comments, discountAmt is the whole discount and mchtDiscountAmt is
                            // the part the shop funds.
                            string unionpay_discount = (string)respMap["unionpay_discount"];
                            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.2> unionpay_discount= " + unionpay_discount);
                            //{"discountAmt":"1500","mchtDiscountAmt":"0"}
                            if (unionpay_discount.Length > 0)
                            {
                                YL myYL = PbUtil.Deserialize<YL>(unionpay_discount);
                                Coupon_fee_YL = int.Parse(myYL.discountAmt);
                                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.2>" + Coupon_fee_YL);
                                Coupon_fee_YL_Shops = int.Parse(myYL.mchtDiscountAmt);
                                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.2>" + Coupon_fee_YL_Shops);
                            }
                        }

                        Time_end = (string)respMap["time_end"];
                        // Worked example: total_fee 10000, coupon_fee 500, discountAmt 1500 and
                        // mchtDiscountAmt 300 give ActTotalFee = 10000 − 500 − 1500 = 8000,
                        // CouponFee = 500 + 1500 − 300 = 1700 and CouponFee_Shop = 300. The full
                        // discount lowers the amount paid, while the shop-funded share moves from
                        // CouponFee into CouponFee_Shop.
                        res.ActTotalFee = Total_fee - Coupon_fee - Coupon_fee_YL;
                        res.CouponFee = Coupon_fee + Coupon_fee_YL - Coupon_fee_YL_Shops;
                        res.CouponFee_Shop = Coupon_fee_YL_Shops;
                        res.OutRefundNo = "";
                        res.OutTradeNo = Out_trade_no;
                        // QrString carries the device_info echoed in the reply.
                        res.QrString = Device_info;
                        res.RBytes = null;
                        res.RefundId = "";
                        res.ReturnMsg = ResultMsg_Success;
                        res.TradeState = ResultMsg_Success;
                        res.TransactionId = Transaction_id;
                        res.UserId = "";//out_user_id
                        CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.3> [支付成功 返回] Trade_type[" + Trade_type + "]  Pay_result[" + Pay_result + "]  Transaction_id[" + Transaction_id + "]  Out_transaction_id[" + Out_transaction_id + "]  Out_trade_no[" + Out_trade_no + "]  Total_fee[" + Total_fee + "]  Coupon_fee[" + Coupon_fee + "]  Coupon_fee_YL[" + Coupon_fee_YL + "]  Coupon_fee_YL_shop[" + Coupon_fee_YL_Shops + "]  返回实付[" + res.ActTotalFee + "] Time_end[" + Time_end + "] ");
                        return ResultCode_Sucess;

                    }
                    else
                    {
                        // The reply's err_code and err_msg are joined without a separator:
                        // err_code E and err_msg M give 失败Code=EM. An absent element concatenates
                        // as empty text.
                        res.ReturnMsg = ("失败Code=" + (string)respMap["err_code"]) + (string)respMap["err_msg"];
                        CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.1>[支付失败 返回] " + res.ReturnMsg);
                        return ResultCode_Error;
                    }
                }
                    // Reached only when status is not 0; the reply's message text becomes the
                    // reason.
                    res.ReturnMsg = "失败" + (string)respMap["message"];
                    CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.2>[支付失败 返回] " + res.ReturnMsg);
                    return ResultCode_Error;
            }
            else
            {
                // Transport failure: the reason is the exception message returned by call.
                res.ReturnMsg = outMsg;
                res.ReturnMsg = "失败" + outMsg;
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.3>[支付失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }
        }

        /// <summary>
        /// Refunds an earlier payment through unified.trade.refund, identifying it by
        /// TransactionId_Old and OutTradeNo_Old and using the current OutTradeNo as the refund
        /// number. Key selection, checks, signing and reply handling match sale, but there is no
        /// need_query step, so only 0 or -1 comes back.
        /// </summary>
        public static int refund(PosO2ORequest req, out PosO2OResponse res)
		{
            res = new PosO2OResponse();

            IniData(out res);

            string Title = "[ZHZFPT] <付款>";
            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.0>执行功能:退款[refund] ");
            string out_trade_no = req.Req_Work.OutTradeNo;
            res = new PosO2OResponse();

            string xmlRet;
            int outHttp;
            string outMsg = string.Empty;

            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.1.1> [准备加载数据_loadCfg] ");

            string random = Utils1.random();

            string vellaVan050Url = "";
            string sKEYValue = "";
            string outKEYValue = "";

            //  调用威富通
            string Mch_id = req.Req_Base.Mch_Id;
            string sKey_O2O = req.Req_Base.Key_o2o;
            vellaVan050Url = System.Configuration.ConfigurationManager.AppSettings[CONFIG_ZHZFPT_URL];
            sKEYValue = System.Configuration.ConfigurationManager.AppSettings[CONFIG_ZHZFPT_KEY];
            string Key_Field_brand_id = System.Configuration.ConfigurationManager.AppSettings[Config_Field_brand_id];
            string Key_Field_op_shop_id = System.Configuration.ConfigurationManager.AppSettings[Config_Field_op_shop_id];

            outKEYValue = sKey_O2O;
            if (string.IsNullOrEmpty(sKey_O2O))
            {
                outKEYValue = sKEYValue;
            }

            if (string.IsNullOrEmpty(Key_Field_brand_id))
            {
                outMsg = "支付brand_id为空";
                res.ReturnMsg = outMsg;
                res.ReturnMsg = "失败" + outMsg;
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.4>[支付失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }
            if (string.IsNullOrEmpty(Key_Field_op_shop_id))
            {
                outMsg = "支付op_shop_id为空";
                res.ReturnMsg = outMsg;
                res.ReturnMsg = "失败" + outMsg;
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.5>[支付失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }
            if (string.IsNullOrEmpty(outKEYValue))
            {
                outMsg = "支付Key为空";
                res.ReturnMsg = outMsg;
                res.ReturnMsg = "失败" + outMsg;
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.6>[退款失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }
            if (string.IsNullOrEmpty(vellaVan050Url))
            {
                outMsg = "支付地址为空";
                res.ReturnMsg = outMsg;
                res.ReturnMsg = "失败" + outMsg;
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.7>[退款失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }
            // No buyer code is needed here. TotalFee is the amount to refund, and the original
            // payment's fields go into the request as given.
            if (string.IsNullOrEmpty(req.Req_Work.TotalFee))
            {
                outMsg = "退款金额为空";
                res.ReturnMsg = outMsg;
                res.ReturnMsg = "失败" + outMsg;
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.9>[退款失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }
            if (string.IsNullOrEmpty(req.Req_Work.OutTradeNo))
            {
                outMsg = "线下订单号为空";
                res.ReturnMsg = outMsg;
                res.ReturnMsg = "失败" + outMsg;
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.10>[退款失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }

            string sDeviceInfo = "";
            if (!string.IsNullOrEmpty(Key_Field_brand_id))
            {
                // Same text as in sale, but refund does not send it as body; it appears only in
                // the log line below.
                sDeviceInfo = "分店:" + Key_Field_brand_id + " ";
            }
            if (!string.IsNullOrEmpty(Key_Field_op_shop_id))
            {
                sDeviceInfo += Key_Field_op_shop_id;
            }

            string sDesc = "";
            sDesc = CommonUtils.standString(req.Req_Work.Desc, GoodDetail_Start, GoodDetail_End);

            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.1.1> [准备组织串]  配置中的brand_id[ " + Key_Field_brand_id + " ]  配置中的op_shop_id[ " + Key_Field_op_shop_id + " ]  配置中的KEY[ ***]  配置中的Url[ " + vellaVan050Url + " ]  随机数[ " + random + " ]  ShopDetail:" + sDeviceInfo + " sDesc:" + sDesc);
            Hashtable p = new Hashtable();
            p.Add("service", "unified.trade.refund");
            p.Add("brand_id", Key_Field_brand_id);
            p.Add("op_shop_id", Key_Field_op_shop_id);
            p.Add("device_info", req.Req_Work.PosId.PadLeft(8, '0'));
            p.Add("op_device_id", req.Req_Work.PosId.PadLeft(8, '0'));
            p.Add("buss_type", "00");
            // The current order number becomes out_refund_no. transaction_id and out_trade_no
            // below both point at the original payment.
            p.Add("out_refund_no", req.Req_Work.OutTradeNo); //商户/门店的退款系统内部的退款单号
            p.Add("transaction_id", req.Req_Work.TransactionId_Old);
            p.Add("out_trade_no", req.Req_Work.OutTradeNo_Old);
            // total_fee carries the original payment's amount and refund_fee the amount refunded
            // now; both go through StringToMoney. A partial refund therefore sends a refund_fee
            // smaller than total_fee.
            p.Add("total_fee", CommonUtils.StringToMoney(req.Req_Work.TotalFee_Old).ToString());
            p.Add("refund_fee", CommonUtils.StringToMoney(req.Req_Work.TotalFee).ToString());
            p.Add("refund_channel", "ORIGINAL");
            // The raw PosId is sent here, without the eight-character zero padding applied to
            // device_info and op_device_id.
            p.Add("sf_refund_device_id", req.Req_Work.PosId);
            // A fixed address is sent, not the request's ClientIp that sale uses.
            p.Add("mch_create_ip", "127.0.0.1");
            p.Add("op_user_id", req.Req_Work.PersonId);                                     //收银员工号
            p.Add("nonce_str", random);

            string signStr = createSign(req.Req_Work.PosId, req.Req_Base.LogPath, p, outKEYValue);

            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.1.2> MD5签名串[" + signStr + "]");
            p.Add("sign", signStr);
            string reqStr = Utils1.toXml1(p);

            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.3.1>准备向ZHZFPT请求 XML：" + reqStr);
            bool bRet = call(req.Req_Work.PosId, req.Req_Base.LogPath, out_trade_no, vellaVan050Url, reqStr, out xmlRet, out outHttp, out outMsg);

            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.2>ZHZFPT回复  状态[" + outHttp + "]  返回值[" + bRet.ToString() + "]  提示[" + outMsg + "]  返回XML " + xmlRet);

            if (bRet)
            {
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.1> 返回值:成功 [ " + bRet.ToString() + "]  再具体处理");
                // Unlike sale, no need_query element is consulted, so an unfinished refund is
                // reported only through status, result_code or an exception.
                Hashtable respMap = getResponse(xmlRet);

                string Result_Desc = "";
                string Result_Code = "";
                string Trade_type = "";
                string Transaction_id = "";
                string Out_transaction_id = "";
                string Out_trade_no = "";
                string Time_end = "";
                int Pay_result = -1;
                int Total_fee = 0;
                int Coupon_fee = 0;

                string Result_version = (string)respMap["version"];
                string Result_charset = (string)respMap["charset"];
                Result_Desc = (string)respMap["status"];
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.1> 请求的结果：" + Result_Desc);

                if (((string)respMap["status"]).Equals("0"))
                {
                    Result_Code = (string)respMap["result_code"];
                    CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.1> 业务结果码：" + Result_Code);
                    string Result_Mch_id = (string)respMap["mch_id"];
                    string Result_nonce_str = (string)respMap["nonce_str"];

                    string Result_sign = (string)respMap["sign"];
                    if (((string)respMap["result_code"]).Equals("0"))
                    {
                        CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.2> 当状态为0时 处理结果 ");
                        if (!checkSign(req.Req_Work.PosId, req.Req_Base.LogPath, respMap, outKEYValue))
                        {
                            res.ReturnMsg = "失败签名校验错误";
                            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.11>[退款失败 返回] " + res.ReturnMsg);
                            return ResultCode_Error;
                        }
                        res.ReturnMsg = ResultMsg_Success; ;
                        // Identifiers are copied from the reply, not from the request, so they
                        // reflect what the gateway recorded.
                        res.TransactionId = (string)respMap["transaction_id"];
                        res.OutTradeNo = (string)respMap["out_trade_no"];
                        res.OutRefundNo = (string)respMap["out_refund_no"];
                        res.RefundId = (string)respMap["refund_id"];
                        // refund_fee is required in the reply. ActTotalFee = refund_fee −
                        // coupon_fee, so 5000 − 200 = 4800 with CouponFee 200. No shop-funded
                        // share is read for refunds, so CouponFee_Shop is 0.
                        Total_fee = int.Parse((string)respMap["refund_fee"]);
                        if (respMap.Contains("coupon_fee"))
                        {
                            Coupon_fee = int.Parse((string)respMap["coupon_fee"]);
                        }
                        else
                        {
                            Coupon_fee = 0;
                        }

                        res.ActTotalFee = Total_fee - Coupon_fee;
                        res.CouponFee = Coupon_fee;
                        res.CouponFee_Shop = 0;
                        res.QrString = (string)respMap["device_info"];
                        res.RBytes = null;
                        res.TradeState = "交易成功";
                        res.UserId = "";//out_user_id

                        CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.3> [退款成功 返回] Trade_type[" + Trade_type + "]  Pay_result[" + Pay_result + "]  Transaction_id[" + Transaction_id + "]  Out_transaction_id[" + Out_transaction_id + "]  Out_trade_no[" + Out_trade_no + "]  Total_fee[" + Total_fee + "]  Coupon_fee[" + Coupon_fee + "]  实际返回[" + res.ActTotalFee + "] Time_end[" + Time_end + "]  out_refund_no["+ res.OutRefundNo +"] transaction_id["+ res.TransactionId + "] out_trade_no["+res.OutTradeNo+"] refund_id["+res.RefundId+"]");
                        return ResultCode_Sucess;
                    }
                    else
                    {
                        res.ReturnMsg = ("失败Code=" + (string)respMap["err_code"]) + (string)respMap["err_msg"];
                        CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.1>[支付失败 返回] " + res.ReturnMsg);
                        return ResultCode_Error;
                    }
                }
                    res.ReturnMsg = "失败" + (string)respMap["message"];
                    CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.2>[支付失败 返回] " + res.ReturnMsg);
                    return ResultCode_Error;
            }
            else
            {
                res.ReturnMsg = outMsg;
                res.ReturnMsg = "失败" + outMsg;
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.3>[支付失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }
        }

        /// <summary>
        /// Asks unified.trade.query for an order's state by OutTradeNo or TransactionId and maps
        /// trade_state to a result. SUCCESS gives 0 after a signature check, USERPAYING gives 1,
        /// and any other state gives -1 with the state text in ReturnMsg.
        /// </summary>
        public static int query(PosO2ORequest req, out PosO2OResponse res)
		{
			res = new PosO2OResponse();

			IniData(out res);

			string Title = "[ZHZFPT] <查询>";
			CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.0>执行功能:付款[query] ");
			string out_trade_no = req.Req_Work.OutTradeNo;
			res = new PosO2OResponse();

			string xmlRet;
			int outHttp;
			string outMsg = string.Empty;

			string random = Utils1.random();

			string vellaVan050Url = "";
			string sKEYValue = "";
			string outKEYValue = "";

			//  调用威富通
			string Mch_id = req.Req_Base.Mch_Id;
			string sKey_O2O = req.Req_Base.Key_o2o;
			vellaVan050Url = System.Configuration.ConfigurationManager.AppSettings[CONFIG_ZHZFPT_URL];
			sKEYValue = System.Configuration.ConfigurationManager.AppSettings[CONFIG_ZHZFPT_KEY];
            string Key_Field_brand_id = System.Configuration.ConfigurationManager.AppSettings[Config_Field_brand_id];
            string Key_Field_op_shop_id = System.Configuration.ConfigurationManager.AppSettings[Config_Field_op_shop_id];


            outKEYValue = sKey_O2O;
			if (string.IsNullOrEmpty(sKey_O2O))
			{
				outKEYValue = sKEYValue;
			}

            if (string.IsNullOrEmpty(Key_Field_brand_id))
            {
                outMsg = "支付brand_id为空";
                res.ReturnMsg = outMsg;
                res.ReturnMsg = "失败" + outMsg;
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.4>[支付失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }
            if (string.IsNullOrEmpty(Key_Field_op_shop_id))
            {
                outMsg = "支付op_shop_id为空";
                res.ReturnMsg = outMsg;
                res.ReturnMsg = "失败" + outMsg;
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.5>[支付失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }

            if (string.IsNullOrEmpty(outKEYValue))
			{
				outMsg = "支付Key为空";
				res.ReturnMsg = outMsg;
				res.ReturnMsg = "失败" + outMsg;
				CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.6>[支付失败 返回] " + res.ReturnMsg);
				return ResultCode_Error;
			}
			if (string.IsNullOrEmpty(vellaVan050Url))
			{
				outMsg = "支付地址为空";
				res.ReturnMsg = outMsg;
				res.ReturnMsg = "失败" + outMsg;
				CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.7>[支付失败 返回] " + res.ReturnMsg);
				return ResultCode_Error;
			}
			// Either identifier alone passes this check; -1 follows only when both are null or
			// empty. Brand and shop ids are still required, as in sale.
			if (string.IsNullOrEmpty(req.Req_Work.OutTradeNo) && string .IsNullOrEmpty(req.Req_Work.TransactionId))
			{
				outMsg = "[订单号为空]";
				res.ReturnMsg = outMsg;
				res.ReturnMsg = "失败 " + outMsg;
				CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.10>[支付失败 返回] " + res.ReturnMsg);
				return ResultCode_Error;
			}

			CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.1.1> [准备组织串]  配置中的brand_id[ " + Key_Field_brand_id + " ]  配置中的op_shop_id[ " + Key_Field_op_shop_id + " ]  配置中的KEY[ ***]  配置中的Url[ " + vellaVan050Url + " ]  随机数[ " + random + " ] ");
			#region   <2.3.1.1> [准备组织串] 或 <EPAY支付> 或 <微信支付>
			// This changes the caller's request object: a null TransactionId stays an empty string
			// after the method returns. createSign treats null and empty the same, skipping both.
			if (string.IsNullOrEmpty(req.Req_Work.TransactionId))
			{
				req.Req_Work.TransactionId = "";
			}

            
            // This is a smaller parameter set than sale's: no device ids, IP, amount or auth code.
            // Whichever identifier is empty is left out of the signature by createSign.
            Hashtable p = new Hashtable();
            p.Add("service", "unified.trade.query");
            p.Add("brand_id", Key_Field_brand_id);
            p.Add("op_shop_id", Key_Field_op_shop_id);
            p.Add("buss_type", "00");
            p.Add("transaction_id", req.Req_Work.TransactionId);
            p.Add("out_trade_no", req.Req_Work.OutTradeNo);
            p.Add("nonce_str", random);

            string signStr = createSign(req.Req_Work.PosId, req.Req_Base.LogPath, p, outKEYValue);

			CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.1.2> MD5签名串[" + signStr + "]");
			p.Add("sign", signStr);
			string reqStr = Utils1.toXml(p);

			CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.3.1>准备向ZHZFTPT请求 XML：" + reqStr);
			bool bRet = call(req.Req_Work.PosId, req.Req_Base.LogPath, out_trade_no, vellaVan050Url, reqStr, out xmlRet, out outHttp, out outMsg);

			CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.2>ZHZFTPT回复  状态[" + outHttp + "]  返回值[" + bRet.ToString() + "]  提示[" + outMsg + "]  返回XML " + xmlRet);
			

			if (bRet)
			{
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.1> 返回值:成功 [ " + bRet.ToString() + "]  再具体处理");
                Hashtable respMap = getResponse(xmlRet);


                string Result_Code = "";
                string Trade_type = "";
                string Transaction_id = "";
                string Out_transaction_id = "";
                string Out_trade_no = "";
                string Time_end = "";
                int Pay_result = -1;
                int Total_fee = 0;
                int Coupon_fee = 0;

                string Result_version = (string)respMap["version"];
                string Result_charset = (string)respMap["charset"];
                string Result_status = (string)respMap["status"];

                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.2> 处理返回");
                if (((string)respMap["status"]).Equals("0"))
                {
                    Result_Code = (string)respMap["result_code"];
                    CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.1> 业务结果码：" + Result_Code);
                    string Result_Mch_id = (string)respMap["mch_id"];
                    string Result_nonce_str = (string)respMap["nonce_str"];

                    string Result_sign = (string)respMap["sign"];
                    if (((string)respMap["result_code"]).Equals("0"))
                    {
                        // trade_state is cast directly; when it is absent, calling Equals on the
                        // null value throws NullReferenceException.
                        string Result_Trade_state = (string)respMap["trade_state"];
                        if (((string)respMap["trade_state"]).Equals("SUCCESS"))
                        {
                            // The signature is checked only for SUCCESS. USERPAYING and failure
                            // states return without verification.
                            if (!checkSign(req.Req_Work.PosId, req.Req_Base.LogPath, respMap, outKEYValue))
                            {
                                res.ReturnMsg = "失败签名校验错误";
                                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.5>[支付失败 返回] " + res.ReturnMsg);
                                return ResultCode_Error;
                            }
                            res.ReturnMsg = ResultMsg_Success;
                            Trade_type = (string)respMap["trade_type"];

                            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.2> 当状态为0时 处理结果 ");
                            Transaction_id = (string)respMap["transaction_id"];
                            Out_transaction_id = (string)respMap["out_transaction_id"];
                            Out_trade_no = (string)respMap["out_trade_no"];
                            Total_fee = int.Parse((string)respMap["total_fee"]);
                            if (respMap.Contains("coupon_fee"))
                            {
                                Coupon_fee = int.Parse((string)respMap["coupon_fee"]);
                            }
                            else
                            {
                                Coupon_fee = 0;
                            }
                            Time_end = (string)respMap["time_end"];

                            // Only coupon_fee is subtracted here, and unionpay_discount is not
                            // read. For example, total_fee 10000 and coupon_fee 500 give
                            // ActTotalFee 9500 and CouponFee 500.
                            res.ActTotalFee = Total_fee - Coupon_fee;
                            res.CouponFee = Coupon_fee;
                            res.CouponFee_Shop = 0;
                            res.OutRefundNo = "";
                            res.OutTradeNo = Out_trade_no;
                            res.QrString = (string)respMap["device_info"];
                            res.RBytes = null;
                            res.RefundId = "";
                            res.ReturnMsg = ResultMsg_Success;
                            res.TradeState = ResultMsg_Success;
                            res.TransactionId = Transaction_id;
                            res.UserId = "";//out_user_id

                            CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.3> [支付成功 返回] Trade_type[" + Trade_type + "]  Pay_result[" + Pay_result + "]  Transaction_id[" + Transaction_id + "]  Out_transaction_id[" + Out_transaction_id + "]  Out_trade_no[" + Out_trade_no + "]  Total_fee[" + Total_fee + "]  Coupon_fee[" + Coupon_fee + "]  实际返回[" + res.ActTotalFee + "] Time_end[" + Time_end + "] ");
                            return ResultCode_Sucess;
                            //trade_state	String(32)	N	SUCCESS:支付成功 REFUND:转入退款 NOTPAY:未支付 CLOSED:已关闭 REVOKED:已撤销(刷卡支付) USERPAYING:用户支付中 PAYERROR:支付失败
                        }
                        else
                        {
                            // USERPAYING returns 1 so the caller can tell a pending payment from a
                            // failed one; every other non-SUCCESS state returns -1.
                            if (((string)respMap["trade_state"]).Equals("USERPAYING"))
                            {
                                res.ReturnMsg = ResultMsg_Paying;
                                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.3.2> 需要再查 返回  提示:[ " + res.ReturnMsg + " " + (string)respMap["err_msg"] + " ]");
                                return ResultCode_Paying;
                            }
                            else
                            {
                                res.ReturnMsg = "失败" + (string)respMap["trade_state"];
                                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.2>[支付失败 返回] " + res.ReturnMsg);
                                return ResultCode_Error;
                            }
                        }
                    }
                    else {
                        // A result_code other than 0 reports only err_msg, without the err_code
                        // that sale and refund include.
                        res.ReturnMsg = "失败"+(string)respMap["err_msg"];
                        CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.3>[支付失败 返回] " + res.ReturnMsg);
                        return ResultCode_Error;
                    }
                }
                    res.ReturnMsg = "失败" + (string)respMap["message"];
                    CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.4>[支付失败 返回] " + res.ReturnMsg);
                    return ResultCode_Error;
            }
            else
            {
                // The transport failure reason comes from call's exception message.
                res.ReturnMsg = "失败" + outMsg;
                CommonUtils.WriteVELLAVANLog(1, req.Req_Work.PosId, req.Req_Base.LogPath, Title + "<2.3.2.5.5.2.4.4>[支付失败 返回] " + res.ReturnMsg);
                return ResultCode_Error;
            }
            #endregion EPAY支付 或 微信支付
        }
        /// <summary>
        /// Posts req as UTF-8 bytes to url and reads the whole reply as UTF-8 text into res. Any
        /// exception returns false with errMsg set to its message. statusCode is taken from a
        /// response only when one exists. GetResponse throws WebException for error statuses before
        /// response is assigned, so in that case statusCode is left at 0.
        /// </summary>
        static bool call(string PosId, string LogPath, string outTradeNo, string url, string req, out string res, out int statusCode, out string errMsg)
		{
			res = string.Empty;
			errMsg = string.Empty;
			statusCode = 0;
			StreamReader sr = null;
			HttpWebResponse response = null;
			string Title = "[ZHZFPT] <请求>";
			CommonUtils.WriteVELLAVANLog(1, PosId, LogPath, "");
			CommonUtils.WriteVELLAVANLog(1, PosId, LogPath, Title + "<2.3.3.1.1> URL[ " + url + " ] 单据号:" + outTradeNo+ "  请求数据 " + req);

			HttpWebRequest httpReq = null;
			try
			{
				httpReq = (HttpWebRequest)WebRequest.Create(url);
				string reqData = req;
				// The timeout is 30000 ms and applies to getting the request stream and the
				// response. A server that takes longer makes call return false with the timeout
				// exception's message.
				httpReq.Timeout = 30000; //30秒
				// The request is switched to POST only when there is a body; a null req leaves the
				// default GET with no body.
				if (reqData != null)
				{
					byte[] QueryData = Encoding.UTF8.GetBytes(reqData);
					httpReq.Method = "POST";
					// ContentLength must count bytes, not characters. A Chinese character such as
					// 中 takes three UTF-8 bytes, so the two counts differ for non-ASCII text.
					httpReq.ContentLength = QueryData.Length;
					Stream writer = httpReq.GetRequestStream();
					writer.Write(QueryData, 0, QueryData.Length);
					writer.Close();
				}

				// Must come after the body is written and the writer closed; GetResponse sends the
				// request and waits for the reply.
				response = (HttpWebResponse)httpReq.GetResponse();
				sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
				res = sr.ReadToEnd();
				sr.Close();
				response.Close();
			}
			catch (Exception e)
			{
				// Only the message is kept; the exception type and any response body are not
				// passed back to the caller.
				errMsg = e.Message;
				if (response != null)
				{
					statusCode = Convert.ToInt32(response.StatusCode);
					CommonUtils.WriteVELLAVANLog(1, PosId, LogPath, Title + "<2.3.3.1.3> statusCode: " + statusCode);
				}
				CommonUtils.WriteVELLAVANLog(1, PosId, LogPath, Title + "<2.3.3.1.5>");
				return false;
			}
			// The try block completed, so response is non-null here and its status code is
			// recorded.
			statusCode = Convert.ToInt32(response.StatusCode);

			CommonUtils.WriteVELLAVANLog(1, PosId, LogPath, Title + "<2.3.3.1.6> statusCode: " + statusCode);
			CommonUtils.WriteVELLAVANLog(1, PosId, LogPath, "");
			return true;
		}
		/// <summary>
		/// Joins k=v&amp; pairs in sorted key order, skipping null or empty values and the keys
		/// sign and key. It then appends key=&lt;secret&gt; and returns MD5Util.GetMD5 of that
		/// text, uppercased. For example, service=a, nonce_str=n and an empty out_trade_no produce
		/// nonce_str=n&amp;service=a&amp;key=K before hashing.
		/// </summary>
		private static string createSign(string PosId, string LogPath, Hashtable parameters, string key)
		{
			StringBuilder sb = new StringBuilder();
			/*所有参与传参的参数按照accsii排序（升序）*/
			ArrayList akeys = new ArrayList(parameters.Keys);
			// ArrayList.Sort on strings uses Comparer.Default, which compares by the current
			// culture.
			akeys.Sort();

			foreach (string k in akeys)
			{
				// The cast throws InvalidCastException if any value is not a string, so callers
				// must store strings only.
				string v = (string)parameters[k];
				if (v != null && !"".CompareTo(v).Equals(0) && !"sign".CompareTo(k).Equals(0) && !"key".CompareTo(k).Equals(0))
				{
					sb.Append(k + "=" + v + "&");
				}
			}
			// keyStart marks where the secret begins, so the log can print the text before it and
			// mask the rest.
			int keyStart = sb.Length;
			sb.Append("key=" + key);
			string Title = "[ZHZFPT] <签名>";
			CommonUtils.WriteVELLAVANLog(1, PosId, LogPath, "");
			CommonUtils.WriteVELLAVANLog(1, PosId, LogPath, Title + "<2.3.3.5.1> 签名串为：" + sb.ToString(0, keyStart) + "key=***");
			// The result is uppercased; checkSign compares without regard to case, so letter case
			// never decides a reply check.
			string sign = MD5Util.GetMD5(sb.ToString(), "utf-8").ToUpper();
			CommonUtils.WriteVELLAVANLog(1, PosId, LogPath, "");
			return sign;
		}

        /// <summary>
        /// Recomputes the signature over every element of the parsed reply except sign (and any
        /// element named key), using the given key. It returns false when sign is missing or empty.
        /// Any new element the gateway adds to a reply is included in the recomputation
        /// automatically.
        /// </summary>
        private static bool checkSign(string PosId, string LogPath, Hashtable parameters, string key)
        {
            string sign = parameters["sign"] as string;
            if (string.IsNullOrEmpty(sign))
            {
                return false;
            }
            string expected = createSign(PosId, LogPath, parameters, key);
            // The comparison is ordinal but ignores case, so an uppercase expected value matches a
            // lowercase sign.
            return string.Equals(expected, sign, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Flattens the direct children of the root &lt;xml&gt; element into a map from name to
        /// inner text; nested markup collapses to its text. For example,
        /// &lt;xml&gt;&lt;status&gt;0&lt;/status&gt;&lt;/xml&gt; gives status → 0. A repeated
        /// element name makes Hashtable.Add throw ArgumentException. A root not named xml makes
        /// SelectSingleNode return null, and the loop then throws NullReferenceException.
        /// </summary>
        public static Hashtable getResponse(string content)
        {
            Hashtable treeMap = new Hashtable();
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external resources referenced from the reply, such as a DTD, are
            // not fetched while loading.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(content);
            // Only elements directly under the root are collected; deeper elements contribute only
            // through their parent's text.
            foreach (XmlNode ChildNode in xmlDoc.SelectSingleNode("xml").ChildNodes)
            {
                treeMap.Add(ChildNode.Name, ChildNode.InnerText);
            }
            return treeMap;
        }

        #region      数据初始化
        /// <summary>
        /// Creates a fresh response with zero amounts, empty strings and a null RBytes, and always
        /// returns true.
        /// </summary>
        public static bool IniData(out PosO2OResponse desc)
        {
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
        #endregion

        /// <summary>
        /// Target of the unionpay_discount text in sale. Both amounts are strings that sale parses
        /// with int.Parse, so a non-numeric or absent value throws there.
        /// </summary>
        public class YL
        {
            public string discountAmt;     //		优惠金额，单位为分
            public string mchtDiscountAmt;     //		由门店出资金额，单位为分
        }
    }
}
