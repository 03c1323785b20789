/*
 * Turns point-of-sale gift-card requests into signed form posts to a remote service and maps the
 * text replies back onto a shared response object. PosPay_o2o_lpq picks one of six operations from
 * the request's AppType: two kinds of sale, balance query, refund, cancel, and refund cancel. Each
 * public operation method logs its inputs, times its private Do… method and logs the result code
 * and message. Each Do… method does the same steps in order: read the signing mode from app
 * settings, build a sorted parameter map, sign it, post it, then parse the '&'-separated reply by
 * position. The two static fields set in the static constructor are shared by every call, and
 * every path returns 0 for success or -1 for failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PosProcLibrary.Utils;
using PosProcLibrary.Data;

namespace PosProcLibrary.Proc
{
    /// <summary>
    /// 礼品卡支付处理类。
    /// </summary>
    public class O2OSaleProc_lpq
    {
        #region 交易类型名
        /// <summary>
        /// These names are only labels for WriteInputLog and WriteReturnInput, so log entries can
        /// be grouped by operation; none of them goes into the posted data.
        /// </summary>
        private const string appSale = "LPQSale_BC";             // 刷卡消费
        private const string appPreSale = "LPQSale_BA";          // 扫码消费
        private const string appQuery = "LPQQuery";              // 余额查询
        private const string appRefund = "LPQRefund";            // 退款
        private const string appCancel = "LPQCancel";            // 撤销
        private const string appRefundCancel = "LPQRefundCancel";// 退款撤销
        #endregion

        /// <summary>
        /// Set once in the static constructor and passed unchanged to both request builders on
        /// every call.
        /// </summary>
        private static String input_charset;          // 字符集类型.
        /// <summary>
        /// Passed to the builders and also written into each call's first log line.
        /// </summary>
        private static String sign_type;              // 签名类型. MD5

        /// <summary>
        /// Runs once, before the first use of any member of the class. Later calls all read the
        /// values stored here.
        /// </summary>
        static O2OSaleProc_lpq()
        {
            //从配置文件中加载以下变数
            input_charset = "";
            sign_type = "";

            // Both Config values are trimmed and upper-cased, so " md5 " is stored as "MD5". If
            // either value is null, Trim throws, the type initializer fails, and every later call
            // into this class throws TypeInitializationException.
            input_charset = Config.Input_charset_Utf8.Trim().ToUpper();
            sign_type = Config.Sign_type_Md5.Trim().ToUpper();
        }

        #region 解析请求返回
        /// <summary>
        /// Parses a reply by position, not by key name. Segment 0 is the transaction id, segment 1
        /// the status and segment 2 the error text. Example: "a=T100&amp;b=0&amp;c=ok" gives
        /// Transid "T100", Status "0", Error_info "ok". The sale, scan-sale and refund paths all
        /// share this parser.
        /// </summary>
        private static void analyzeStr_sale(string str, PosO2OResponse_lpq response)
        {
            string[] mainStr = str.Split('&');

            int posTmp;
            // The value is everything after the first '='. A value that itself contains '=' stays
            // whole. A segment with no '=' gives IndexOf -1, so posTmp becomes 0 and the whole
            // segment is taken. A reply with fewer than three segments throws
            // IndexOutOfRangeException, and the calling Do… method's catch block turns that into
            // -1.
            posTmp = mainStr[1].IndexOf("=") + 1;
            response.Status = mainStr[1].Substring(posTmp, mainStr[1].Length - posTmp);
            posTmp = mainStr[2].IndexOf("=") + 1;
            response.Error_info = mainStr[2].Substring(posTmp, mainStr[2].Length - posTmp);
            posTmp = mainStr[0].IndexOf("=") + 1;
            response.Transid = mainStr[0].Substring(posTmp, mainStr[0].Length - posTmp);
        }

        /// <summary>
        /// Reads only two positional segments: segment 1 is the status and segment 0 is the error
        /// text. Example: "x=none&amp;y=0" gives Error_info "none" and Status "0". Transid is not
        /// set here, so the cancel paths take ids from the request instead.
        /// </summary>
        private static void analyzeStr_cancel(string str, PosO2OResponse_lpq response)
        {
            string[] mainStr = str.Split('&');

            int posTmp;
            posTmp = mainStr[1].IndexOf("=") + 1;
            response.Status = mainStr[1].Substring(posTmp, mainStr[1].Length - posTmp);
            posTmp = mainStr[0].IndexOf("=") + 1;
            response.Error_info = mainStr[0].Substring(posTmp, mainStr[0].Length - posTmp);
        }

        /// <summary>
        /// Same layout as analyzeStr_sale, except that segment 0 is stored as the balance rather
        /// than a transaction id.
        /// </summary>
        private static void analyzeStr_query(string str, PosO2OResponse_lpq response)
        {
            string[] mainStr = str.Split('&');

            int posTmp;
            posTmp = mainStr[1].IndexOf("=") + 1;
            response.Status = mainStr[1].Substring(posTmp, mainStr[1].Length - posTmp);
            posTmp = mainStr[2].IndexOf("=") + 1;
            response.Error_info = mainStr[2].Substring(posTmp, mainStr[2].Length - posTmp);
            posTmp = mainStr[0].IndexOf("=") + 1;
            // This string is later converted with CommonUtils.StringToMoney and returned as
            // ActTotalFee by the query path.
            response.Balance = mainStr[0].Substring(posTmp, mainStr[0].Length - posTmp);
        }
        #endregion

        #region 礼品卡
        /// <summary>
        /// 礼品卡外部接口函数
        /// </summary>
        public static Int32 PosPay_o2o_lpq(PosO2ORequest request, out PosO2OResponse response)
        {
            Int32 ret = -1;
            // Upper-casing makes the match case-insensitive, so "sale_b" also works. There is no
            // try block here, so a null AppType throws straight to the caller.
            switch (request.Req_Work.AppType.ToUpper())
            {
                // Card swipe: goes to the path that posts service barcode_pay with the buyer code
                // sent as "barcode".
                case "SALE":                //刷卡
                    ret = PosPay_o2o_lpq_Sale(request, out response);
                    break;
                // Scan: goes to the path that posts service balance_pay with the buyer code sent
                // as "userid".
                case "SALE_B":              //扫码（B扫C）
                    ret = PosPay_o2o_lpq_PreSale(request, out response);
                    break;
                case "QUERY":
                    ret = PosPay_o2o_lpq_Query(request, out response);
                    break;
                case "REFUND":
                    ret = PosPay_o2o_lpq_Refund(request, out response);
                    break;
                case "CANCEL":
                    ret = PosPay_o2o_lpq_Cancel(request, out response);
                    break;
                case "CANCEL_R":
                    ret = PosPay_o2o_lpq_RefundCancel(request, out response);
                    break;
                // An unknown type returns -1 with a fresh response whose ReturnMsg holds the error
                // text. Nothing is logged here, because logging is done only inside the
                // per-operation methods.
                default:
                    ret = -1;
                    response = new PosO2OResponse();
                    response.ReturnMsg = "交易类型[AppType]错误";
                    break;
            }
            return ret;
        }

        /// <summary>
        /// 礼品卡扫码消费
        /// </summary>
        public static Int32 PosPay_o2o_lpq_PreSale(PosO2ORequest request, out PosO2OResponse response)
        {
            // Space-separated summary for the input log. Null fields become empty text in the
            // concatenation and do not throw.
            string inStr = "posId=" + request.Req_Work.PosId
                                                + " out_trade_no=" + request.Req_Work.OutTradeNo
                                                + " total_fee=" + request.Req_Work.TotalFee
                                                + " BuyerCode=" + request.Req_Work.BuyerCode
                                                + " Desc=" + request.Req_Work.Desc
                                                + " ShopId=" + request.Req_Work.ShopId;
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appPreSale, inStr);

            // The stopwatch covers the whole inner call, including signing, the network post and
            // parsing. The logged time is therefore end-to-end for the request.
            Stopwatch sw = new Stopwatch();
            sw.Start();

            Int32 ret = DoPosPay_o2o_lpq_PreSale(request, out response);

            sw.Stop();
            // Example: 842 elapsed milliseconds are logged as "842ms".
            string timeConsuming = sw.ElapsedMilliseconds.ToString() + "ms";
            string retStr = "";

            // The inner method assigns response before its try block, so ReturnMsg can be read
            // here after both success and failure.
            retStr = response.ReturnMsg;

            // Writes the result log entry that pairs with the input log entry above: the same log
            // path, POS id and type label, plus elapsed time, return code and message.
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appPreSale, timeConsuming, ret, retStr);
            return ret;
        }
        /// <summary>
        /// 礼品卡扫码消费(内部处理)
        /// 方法名：DoPosPay_o2o_lpq_PreSale
        /// 功  能：处理具体交易。
        /// 参  数：
        /// 返回值：交易结果 0=成功
        /// </summary>
        private static Int32 DoPosPay_o2o_lpq_PreSale(PosO2ORequest request, out PosO2OResponse response)
        {
            // Assigned first so that the out parameter is set before anything can throw inside the
            // try block.
            response = new PosO2OResponse();
            string url = Config.LpqUrl + "/Pay.aspx";
            string reqData = "";
            string postData = "";

            string Sign_Type_New = "0";//1加密方式，nullOr0非加密方式
            // Read from app settings on each call rather than once in the static constructor. Only
            // the exact string "1" selects the second builder; "0", "2" or " 1" all fall to the
            // other one.
            Sign_Type_New = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_LPQ_SIGNTYPE];
            if (string.IsNullOrEmpty(Sign_Type_New))
            {
                // A missing or empty setting is treated as "0".
                Sign_Type_New = "0";
            }

            // Prefix for every detailed log line written during this call.
            string mainFunName = "[礼品卡消费] <DoPosPay_o2o_lpq_Sale>";
            // 日志
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.1.1> Desc:" + request.Req_Work.Desc + " Sign_Type:" + sign_type + " 请求地址:" + url + " 验证方式:" + Sign_Type_New);
            try
            {
                //待请求参数数组
                SortedDictionary<String, String> sParaTemp = new SortedDictionary<String, String>();
                sParaTemp.Add("amount", request.Req_Work.TotalFee);
                sParaTemp.Add("body", request.Req_Work.Desc);
                sParaTemp.Add("orderid", request.Req_Work.OutTradeNo);
                sParaTemp.Add("posid", request.Req_Work.PosId);
                sParaTemp.Add("service", "balance_pay");
                sParaTemp.Add("storecode", request.Req_Base.Mch_Id);
                // For balance_pay the buyer code is sent under "userid", while the swipe path
                // sends it under "barcode".
                sParaTemp.Add("userid", request.Req_Work.BuyerCode);

                Dictionary<String, String> sPara = new Dictionary<string, string>();

                if ("1".Equals(Sign_Type_New))
                {
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.1.1.2.1>[BuildRequestPara_hd2] 用新的验证方式:" + Sign_Type_New);
                    // This builder also gets the POS id and log path, so it can write its own log
                    // entries. Both builders receive the same sorted map, sign type, Key_o2o and
                    // charset.
                    sPara = BuildRequest.BuildRequestPara_hd2(request.Req_Work.PosId, request.Req_Base.LogPath, sParaTemp, sign_type, request.Req_Base.Key_o2o, input_charset);
                }
                else
                {
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.1.1.2.2>[BuildRequestPara_hd] 用原来的验证方式:" + Sign_Type_New);
                    sPara = BuildRequest.BuildRequestPara_hd(sParaTemp, sign_type, request.Req_Base.Key_o2o, input_charset);
                }
                // 生成页面请求 串 字符传  发送 服务器
                reqData = Core.CreateLinkString_url(sPara);
                
                // The full request string is written twice: here as a "DataIn:" line and again in
                // the detailed log below.
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + reqData);

                // 日志
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.2.1.1> 请求数据:" + reqData);

                // 发送
                postData = Core.Post(url, reqData);

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + postData);

                // 日志
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.2.1.2> 回复数据:" + postData);

                PosO2OResponse_lpq response_lpq = new PosO2OResponse_lpq();

                //解析返回内容
                analyzeStr_sale(postData, response_lpq);

                // Only the exact string "0" counts as success. Any other value, including " 0" or
                // null, returns -1 with the reply's error text as the message.
                if (response_lpq.Status != "0")
                {
                    response.ReturnMsg = response_lpq.Error_info;
                    return -1;
                }

                // 返回
                response.ReturnMsg = "交易成功";
                // The amount returned is the amount that was requested, converted by
                // StringToMoney. This parser does not read an amount from the reply.
                response.ActTotalFee = CommonUtils.StringToMoney(request.Req_Work.TotalFee);
                response.CouponFee = 0;
                response.CouponFee_Shop = 0;
                response.OutRefundNo = "";
                response.RefundId = "";
                response.OutTradeNo = request.Req_Work.OutTradeNo;
                response.TradeState = "";
                // The server's transaction id from reply segment 0. The refund and cancel paths
                // later send it back as TransactionId_Old.
                response.TransactionId = response_lpq.Transid;
                response.UserId = "";
                return 0;
            }
            catch (Exception e)
            {
                // The caller sees only the exception message, prefixed with "异常：". The return code
                // is the same -1 used for a rejected reply.
                response.ReturnMsg = "异常：" + e.Message;
                return -1;
            }

        }
        /// <summary>
        /// 礼品卡刷卡消费
        /// </summary>
        public static Int32 PosPay_o2o_lpq_Sale(PosO2ORequest request, out PosO2OResponse response)
        {
            // Same logging and timing wrapper as the scan sale; only the type label appSale and
            // the inner method differ.
            string inStr = "posId=" + request.Req_Work.PosId
                                                + " out_trade_no=" + request.Req_Work.OutTradeNo
                                                + " total_fee=" + request.Req_Work.TotalFee
                                                + " BuyerCode=" + request.Req_Work.BuyerCode
                                                + " Desc=" + request.Req_Work.Desc
                                                + " ShopId=" + request.Req_Work.ShopId;
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, inStr);

            Stopwatch sw = new Stopwatch();
            sw.Start();

            Int32 ret = DoPosPay_o2o_lpq_Sale(request, out response);

            sw.Stop();
            string timeConsuming = sw.ElapsedMilliseconds.ToString() + "ms";
            string retStr = "";

            retStr = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, timeConsuming, ret, retStr);
            return ret;
        }
        /// <summary>
        /// 礼品卡消费(内部处理)
        /// 方法名：DoPosPay_o2o_lpq_Sale
        /// 功  能：处理刷卡消费交易。
        /// 参  数：
        /// 返回值：交易结果 0=成功
        /// </summary>
        private static Int32 DoPosPay_o2o_lpq_Sale(PosO2ORequest request, out PosO2OResponse response)
        {
            // Posts to the same Pay.aspx endpoint as the scan sale. The two are told apart only by
            // the service value and by the buyer-code key.
            response = new PosO2OResponse();
            string url = Config.LpqUrl + "/Pay.aspx";
            string reqData = "";
            string postData = "";

            string Sign_Type_New = "0";//1加密方式，nullOr0非加密方式
            Sign_Type_New = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_LPQ_SIGNTYPE];
            if (string.IsNullOrEmpty(Sign_Type_New))
            {
                Sign_Type_New = "0";
            }

            string mainFunName = "[礼品卡消费] <DoPosPay_o2o_lpq_Sale>";
            // 日志
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.1.1> Desc:" + request.Req_Work.Desc + " Sign_Type:" + sign_type + " 请求地址:" + url + " 验证方式:" + Sign_Type_New);
            try
            {
                //待请求参数数组
                SortedDictionary<String, String> sParaTemp = new SortedDictionary<String, String>();
                sParaTemp.Add("amount", request.Req_Work.TotalFee);
                // The buyer code is sent as "barcode" here. With sorted keys the order is amount,
                // barcode, body, orderid, posid, service, storecode.
                sParaTemp.Add("barcode", request.Req_Work.BuyerCode);
                sParaTemp.Add("body", request.Req_Work.Desc);
                sParaTemp.Add("orderid", request.Req_Work.OutTradeNo);
                sParaTemp.Add("posid", request.Req_Work.PosId);
                sParaTemp.Add("service", "barcode_pay");
                sParaTemp.Add("storecode", request.Req_Base.Mch_Id);

                Dictionary<String, String> sPara = new Dictionary<string, string>();

                // Same signing choice as the other paths: exactly "1" selects the builder that
                // takes the POS id and log path.
                if ("1".Equals(Sign_Type_New))
                {
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.1.1.2.1>[BuildRequestPara_hd2] 用新的验证方式:" + Sign_Type_New);
                    sPara = BuildRequest.BuildRequestPara_hd2(request.Req_Work.PosId, request.Req_Base.LogPath, sParaTemp, sign_type, request.Req_Base.Key_o2o, input_charset);
                }
                else
                {
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.1.1.2.2>[BuildRequestPara_hd] 用原来的验证方式:" + Sign_Type_New);
                    sPara = BuildRequest.BuildRequestPara_hd(sParaTemp, sign_type, request.Req_Base.Key_o2o, input_charset);
                }
                // 生成页面请求 串 字符传  发送 服务器
                reqData = Core.CreateLinkString_url(sPara);

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + reqData);

                // 日志
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.2.1.1> 请求数据:" + reqData);

                // 发送
                postData = Core.Post(url, reqData);

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + postData);
                
                // 日志
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.2.1.2> 回复数据:" + postData);
                
                PosO2OResponse_lpq response_lpq = new PosO2OResponse_lpq();

                //解析返回内容
                analyzeStr_sale(postData, response_lpq);

                if (response_lpq.Status != "0")
                {
                    response.ReturnMsg = response_lpq.Error_info;
                    // This path also writes failure and success results into the detailed log, in
                    // addition to the summary the wrapper writes.
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.2.2.4.1> 失败 返回:" + response.ReturnMsg);
                    return -1;
                }

                // 返回
                response.ReturnMsg = "交易成功";
                // As with the scan sale, the requested amount is echoed back rather than a figure
                // from the reply.
                response.ActTotalFee = CommonUtils.StringToMoney(request.Req_Work.TotalFee);
                response.CouponFee = 0;
                response.CouponFee_Shop = 0;
                response.OutRefundNo = "";
                response.RefundId = "";
                response.OutTradeNo = request.Req_Work.OutTradeNo;
                response.TradeState = "";
                response.TransactionId = response_lpq.Transid;
                response.UserId = "";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.2.2.2> 成功 返回:" + response.ReturnMsg + " 金额:" + response.ActTotalFee.ToString());
                return 0;
            }
            catch (Exception e)
            {
                // The exception message is logged on the next line as well as returned.
                response.ReturnMsg = "异常:" + e.Message; 
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.2.2.4.2> 失败 返回:" + response.ReturnMsg);
                return -1;
            }

        }

        /// <summary>
        /// 礼品卡余额查询
        /// </summary>
        public static Int32 PosPay_o2o_lpq_Query(PosO2ORequest request, out PosO2OResponse response)
        {
            // A balance query carries only the POS id, shop id and buyer code, so only those are
            // logged.
            string inStr = "posId=" + request.Req_Work.PosId
                                                + " ShopId=" + request.Req_Work.ShopId
                                                + " BuyerCode=" + request.Req_Work.BuyerCode;
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appQuery, inStr);

            Stopwatch sw = new Stopwatch();
            sw.Start();

            Int32 ret = DoPosPay_o2o_lpq_Query(request, out response);

            sw.Stop();
            string timeConsuming = sw.ElapsedMilliseconds.ToString() + "ms";
            string retStr = "";

            retStr = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appQuery, timeConsuming, ret, retStr);
            return ret;
        }
        /// <summary>
        /// 礼品卡余额查询(内部处理)
        /// 方法名：DoPosPay_o2o_lpq_Query
        /// 功  能：处理余额查询交易。
        /// 参  数：
        /// 返回值：交易结果 0=成功
        /// </summary>
        private static Int32 DoPosPay_o2o_lpq_Query(PosO2ORequest request, out PosO2OResponse response)
        {
            response = new PosO2OResponse();
            // Queries go to their own endpoint, Query.aspx, not to Pay.aspx.
            string url = Config.LpqUrl + "/Query.aspx";
            string reqData = "";
            string postData = "";

            string Sign_Type_New = "0";//1加密方式，nullOr0非加密方式
            Sign_Type_New = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_LPQ_SIGNTYPE];
            if (string.IsNullOrEmpty(Sign_Type_New))
            {
                Sign_Type_New = "0";
            }

            string mainFunName = "[礼品卡查询] <DoPosPay_o2o_lpq_Query>";
            // 日志
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.1.1> Desc:" + request.Req_Work.Desc + " Sign_Type:" + sign_type + " 请求地址:" + url + " 验证方式:" + Sign_Type_New);
            try
            {
                //待请求参数数组
                SortedDictionary<String, String> sParaTemp = new SortedDictionary<String, String>();
                // Four parameters in sorted order: posid, service, storecode, userid. No amount or
                // order number is sent.
                sParaTemp.Add("posid", request.Req_Work.PosId);
                sParaTemp.Add("service", "balance_query");
                sParaTemp.Add("storecode", request.Req_Base.Mch_Id);
                sParaTemp.Add("userid", request.Req_Work.BuyerCode);

                Dictionary<String, String> sPara = new Dictionary<string, string>();

                if ("1".Equals(Sign_Type_New))
                {
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.1.1.2.1>[BuildRequestPara_hd2] 用新的验证方式:" + Sign_Type_New);
                    sPara = BuildRequest.BuildRequestPara_hd2(request.Req_Work.PosId, request.Req_Base.LogPath, sParaTemp, sign_type, request.Req_Base.Key_o2o, input_charset);
                }
                else
                {
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.1.1.2.2>[BuildRequestPara_hd] 用原来的验证方式:" + Sign_Type_New);
                    sPara = BuildRequest.BuildRequestPara_hd(sParaTemp, sign_type, request.Req_Base.Key_o2o, input_charset);
                }
                // 生成页面请求 串 字符传  发送 服务器
                reqData = Core.CreateLinkString_url(sPara);

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + reqData);

                // 日志
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.2.1.1> 请求数据:" + reqData);

                // 发送
                postData = Core.Post(url, reqData);

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + postData);

                // 日志
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.2.1.2> 回复数据:" + postData);
                
                PosO2OResponse_lpq response_lpq = new PosO2OResponse_lpq();

                //解析返回内容
                analyzeStr_query(postData, response_lpq);

                if (response_lpq.Status != "0")
                {
                    response.ReturnMsg = response_lpq.Error_info;
                    return -1;
                }

                // 返回
                response.ReturnMsg = "交易成功";
                // ActTotalFee carries the card balance here, not a payment amount. Example: a
                // reply segment "x=25.50" feeds "25.50" to StringToMoney.
                response.ActTotalFee = CommonUtils.StringToMoney(response_lpq.Balance);
                response.CouponFee = 0;
                response.CouponFee_Shop = 0;
                response.OutRefundNo = "";
                response.RefundId = "";
                // The query request has no order number of its own, so this just echoes whatever
                // OutTradeNo the caller put in the request.
                response.OutTradeNo = request.Req_Work.OutTradeNo;
                response.TradeState = "";
                response.TransactionId = response_lpq.Transid;
                response.UserId = "";
                return 0;
            }
            catch (Exception e)
            {
                response.ReturnMsg = "异常:" + e.Message;
                return -1;
            }
        }


        /// <summary>
        /// 礼品卡退货
        /// </summary>
        public static Int32 PosPay_o2o_lpq_Refund(PosO2ORequest request, out PosO2OResponse response)
        {
            // For a refund, OutTradeNo is the new refund order number and TotalFee is the refund
            // amount; the log labels name them that way.
            string inStr = "posId=" + request.Req_Work.PosId
                                                + " oldPosId=" + request.Req_Work.OldPosId
                                                + " TransactionId_Old=" + request.Req_Work.TransactionId_Old
                                                + " OutRefundNo=" + request.Req_Work.OutTradeNo
                                                + " RefundAmt=" + request.Req_Work.TotalFee;
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appRefund, inStr);

            Stopwatch sw = new Stopwatch();
            sw.Start();

            Int32 ret = DoPosPay_o2o_lpq_Refund(request, out response);

            sw.Stop();
            string timeConsuming = sw.ElapsedMilliseconds.ToString() + "ms";
            string retStr = "";

            retStr = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appRefund, timeConsuming, ret, retStr);
            return ret;
        }
        /// <summary>
        /// 礼品卡退货(内部处理)
        /// 方法名：DoPosPay_o2o_lpq_Refund
        /// 功  能：处理退货交易。
        /// 参  数：
        /// 返回值：交易结果 0=成功
        /// </summary>
        private static Int32 DoPosPay_o2o_lpq_Refund(PosO2ORequest request, out PosO2OResponse response)
        {
            response = new PosO2OResponse();
            // Refunds post to Refund.aspx.
            string url = Config.LpqUrl + "/Refund.aspx";
            string reqData = "";
            string postData = "";

            string Sign_Type_New = "0";//1加密方式，nullOr0非加密方式
            Sign_Type_New = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_LPQ_SIGNTYPE];
            if (string.IsNullOrEmpty(Sign_Type_New))
            {
                Sign_Type_New = "0";
            }

            string mainFunName = "[礼品卡退货] <DoPosPay_o2o_lpq_Refund>";
            // 日志
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.1.1> Desc:" + request.Req_Work.Desc + " Sign_Type:" + sign_type + " 请求地址:" + url + " 验证方式:" + Sign_Type_New);
            try
            {
                //待请求参数数组
                SortedDictionary<String, String> sParaTemp = new SortedDictionary<String, String>();
                // Sorted order: amount, body, posid, refundorderid, service, storecode, transid,
                // userid. The refund is tied to the original sale through transid.
                sParaTemp.Add("amount", request.Req_Work.TotalFee);
                sParaTemp.Add("body", request.Req_Work.Desc);
                sParaTemp.Add("posid", request.Req_Work.PosId);
                sParaTemp.Add("refundorderid", request.Req_Work.OutTradeNo);
                sParaTemp.Add("service", "balance_refund");
                sParaTemp.Add("storecode", request.Req_Base.Mch_Id);
                // This is the transaction id that an earlier sale returned in TransactionId.
                sParaTemp.Add("transid", request.Req_Work.TransactionId_Old);
                // "userid" is sent as an empty string, not left out, so it is still part of the
                // map that is signed.
                sParaTemp.Add("userid", "");

                Dictionary<String, String> sPara = new Dictionary<string, string>();

                if ("1".Equals(Sign_Type_New))
                {
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.1.1.2.1>[BuildRequestPara_hd2] 用新的验证方式:" + Sign_Type_New);
                    sPara = BuildRequest.BuildRequestPara_hd2(request.Req_Work.PosId, request.Req_Base.LogPath, sParaTemp, sign_type, request.Req_Base.Key_o2o, input_charset);
                }
                else
                {
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.1.1.2.2>[BuildRequestPara_hd] 用原来的验证方式:" + Sign_Type_New);
                    sPara = BuildRequest.BuildRequestPara_hd(sParaTemp, sign_type, request.Req_Base.Key_o2o, input_charset);
                }
                // 生成页面请求 串 字符传  发送 服务器
                reqData = Core.CreateLinkString_url(sPara);

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + reqData);

                // 日志
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.2.1.1> 请求数据:" + reqData);

                // 发送
                postData = Core.Post(url, reqData);

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + postData);

                // 日志
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.2.1.2> 回复数据:" + postData);
                
                PosO2OResponse_lpq response_lpq = new PosO2OResponse_lpq();

                //解析返回内容
                analyzeStr_sale(postData, response_lpq);

                if (response_lpq.Status != "0")
                {
                    response.ReturnMsg = response_lpq.Error_info;
                    return -1;
                }

                // 返回
                response.ReturnMsg = "交易成功";
                response.ActTotalFee = CommonUtils.StringToMoney(request.Req_Work.TotalFee);
                response.CouponFee = 0;
                response.CouponFee_Shop = 0;
                // The request's OutTradeNo, which is the refund order number, is returned as
                // OutRefundNo.
                response.OutRefundNo = request.Req_Work.OutTradeNo;
                // The id the server gave to this refund is returned as RefundId.
                response.RefundId = response_lpq.Transid;
                // OutTradeNo is set to the literal "0" on a successful refund, not to any order
                // number.
                response.OutTradeNo = "0";
                response.TradeState = "";
                // TransactionId goes back to the original sale's id from the request, not the
                // refund id.
                response.TransactionId = request.Req_Work.TransactionId_Old;
                response.UserId = "";
                return 0;
            }
            catch (Exception e)
            {
                response.ReturnMsg = "异常:" + e.Message;
                return -1;
            }
        }

        /// <summary>
        /// 礼品卡取消
        /// </summary>
        public static Int32 PosPay_o2o_lpq_Cancel(PosO2ORequest request, out PosO2OResponse response)
        {
            // A cancel refers to an earlier sale by its order number and transaction id, and both
            // are logged.
            string inStr = "posId=" + request.Req_Work.PosId
                                                + " total_fee=" + request.Req_Work.TotalFee
                                                + " OutTradeNo_Old=" + request.Req_Work.OutTradeNo_Old
                                                + " TransactionId_Old=" + request.Req_Work.TransactionId_Old;
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appCancel, inStr);

            Stopwatch sw = new Stopwatch();
            sw.Start();

            Int32 ret = DoPosPay_o2o_lpq_Cancel(request, out response);

            sw.Stop();
            string timeConsuming = sw.ElapsedMilliseconds.ToString() + "ms";
            string retStr = "";

            retStr = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appCancel, timeConsuming, ret, retStr);
            return ret;
        }
        /// <summary>
        /// 礼品卡取消(内部处理)
        /// 方法名：DoPosPay_o2o_lpq_Cancel
        /// 功  能：处理撤消交易。
        /// 参  数：
        /// 返回值：交易结果 0=成功
        /// </summary>
        private static Int32 DoPosPay_o2o_lpq_Cancel(PosO2ORequest request, out PosO2OResponse response)
        {
            response = new PosO2OResponse();
            // Cancels post to the same Pay.aspx endpoint as sales, with service balance_paycancel.
            string url = Config.LpqUrl + "/Pay.aspx";
            string reqData = "";
            string postData = "";

            string Sign_Type_New = "0";//1加密方式，nullOr0非加密方式
            Sign_Type_New = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_LPQ_SIGNTYPE];
            if (string.IsNullOrEmpty(Sign_Type_New))
            {
                Sign_Type_New = "0";
            }

            string mainFunName = "[礼品卡取消] <DoPosPay_o2o_lpq_Cancel>";
            // 日志
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.1.1> Desc:" + request.Req_Work.Desc + " Sign_Type:" + sign_type + " 请求地址:" + url + " 验证方式:" + Sign_Type_New);
            try
            {
                //待请求参数数组
                SortedDictionary<String, String> sParaTemp = new SortedDictionary<String, String>();
                sParaTemp.Add("amount", request.Req_Work.TotalFee);
                // The original sale's order number is sent as "orderid". Sorted order: amount,
                // orderid, posid, service, storecode, transid, userid.
                sParaTemp.Add("orderid", request.Req_Work.OutTradeNo_Old);
                sParaTemp.Add("posid", request.Req_Work.PosId);
                sParaTemp.Add("service", "balance_paycancel");
                sParaTemp.Add("storecode", request.Req_Base.Mch_Id);
                sParaTemp.Add("transid", request.Req_Work.TransactionId_Old);
                sParaTemp.Add("userid", "");

                Dictionary<String, String> sPara = new Dictionary<string, string>();

                if ("1".Equals(Sign_Type_New))
                {
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.1.1.2.1>[BuildRequestPara_hd2] 用新的验证方式:" + Sign_Type_New);
                    sPara = BuildRequest.BuildRequestPara_hd2(request.Req_Work.PosId, request.Req_Base.LogPath, sParaTemp, sign_type, request.Req_Base.Key_o2o, input_charset);
                }
                else
                {
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.1.1.2.2>[BuildRequestPara_hd] 用原来的验证方式:" + Sign_Type_New);
                    sPara = BuildRequest.BuildRequestPara_hd(sParaTemp, sign_type, request.Req_Base.Key_o2o, input_charset);
                }
                // 生成页面请求 串 字符传  发送 服务器
                reqData = Core.CreateLinkString_url(sPara);
                
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + reqData);

                // 日志
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.2.1.1> 请求数据:" + reqData);

                // 发送
                postData = Core.Post(url, reqData);

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + postData);

                // 日志
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.2.1.2> 回复数据:" + postData);
                
                PosO2OResponse_lpq response_lpq = new PosO2OResponse_lpq();

                //解析返回内容
                analyzeStr_cancel(postData, response_lpq);

                if (response_lpq.Status != "0")
                {
                    response.ReturnMsg = response_lpq.Error_info;
                    return -1;
                }

                // 返回
                response.ReturnMsg = "冲正成功";
                response.ActTotalFee = CommonUtils.StringToMoney(request.Req_Work.TotalFee);
                response.CouponFee = 0;
                response.CouponFee_Shop = 0;
                response.OutRefundNo = "";
                response.RefundId = "";
                // Both returned ids are the original sale's, because the cancel reply carries no
                // transaction id.
                response.OutTradeNo = request.Req_Work.OutTradeNo_Old;
                response.TradeState = "";
                response.TransactionId = request.Req_Work.TransactionId_Old;
                response.UserId = "";
                return 0;
            }
            catch (Exception e)
            {
                response.ReturnMsg = "异常:" + e.Message;
                return -1;
            }

        }

        /// <summary>
        /// 礼品卡退货取消
        /// </summary>
        public static Int32 PosPay_o2o_lpq_RefundCancel(PosO2ORequest request, out PosO2OResponse response)
        {
            // A refund cancel refers to an earlier refund: OutTradeNo_Old and TransactionId_Old
            // hold that refund's order number and id.
            string inStr = "posId=" + request.Req_Work.PosId
                                                + " total_fee=" + request.Req_Work.TotalFee
                                                + " OutTradeNo_Old=" + request.Req_Work.OutTradeNo_Old
                                                + " TransactionId_Old=" + request.Req_Work.TransactionId_Old;
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appRefundCancel, inStr);

            Stopwatch sw = new Stopwatch();
            sw.Start();

            Int32 ret = DoPosPay_o2o_lpq_RefundCancel(request, out response);

            sw.Stop();
            string timeConsuming = sw.ElapsedMilliseconds.ToString() + "ms";
            string retStr = "";

            retStr = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appRefundCancel, timeConsuming, ret, retStr);
            return ret;
        }
        /// <summary>
        /// 礼品卡退货取消(内部处理)
        /// 方法名：DoPosPay_o2o_lpq_RefundCancel
        /// </summary>
        private static Int32 DoPosPay_o2o_lpq_RefundCancel(PosO2ORequest request, out PosO2OResponse response)
        {
            response = new PosO2OResponse();
            // Refund cancels post to Refund.aspx, the same endpoint as refunds.
            string url = Config.LpqUrl + "/Refund.aspx";
            string reqData = "";
            string postData = "";

            string Sign_Type_New = "0";//1加密方式，nullOr0非加密方式
            Sign_Type_New = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_LPQ_SIGNTYPE];
            if (string.IsNullOrEmpty(Sign_Type_New))
            {
                Sign_Type_New = "0";
            }

            string mainFunName = "[礼品卡消费] <DoPosPay_o2o_lpq_Sale>";
            // 日志
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.1.1> Desc:" + request.Req_Work.Desc + " Sign_Type:" + sign_type + " 请求地址:" + url + " 验证方式:" + Sign_Type_New);
            try
            {
                //待请求参数数组
                SortedDictionary<String, String> sParaTemp = new SortedDictionary<String, String>();
                // The sorted map orders the keys as amount, posid, refundorderid, refundtransid,
                // service, storecode, userid, no matter what order they are added in.
                sParaTemp.Add("amount", request.Req_Work.TotalFee);
                sParaTemp.Add("posid", request.Req_Work.PosId);
                sParaTemp.Add("refundorderid", request.Req_Work.OutTradeNo_Old);
                sParaTemp.Add("service", "balance_refundcancel");
                sParaTemp.Add("storecode", request.Req_Base.Mch_Id);
                // The id that the refund path returned as RefundId belongs here, sent as
                // "refundtransid".
                sParaTemp.Add("refundtransid", request.Req_Work.TransactionId_Old);
                sParaTemp.Add("userid", "");

                Dictionary<String, String> sPara = new Dictionary<string, string>();

                if ("1".Equals(Sign_Type_New))
                {
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.1.1.2.1>[BuildRequestPara_hd2] 用新的验证方式:" + Sign_Type_New);
                    sPara = BuildRequest.BuildRequestPara_hd2(request.Req_Work.PosId, request.Req_Base.LogPath, sParaTemp, sign_type, request.Req_Base.Key_o2o, input_charset);
                }
                else
                {
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.1.1.2.2>[BuildRequestPara_hd] 用原来的验证方式:" + Sign_Type_New);
                    sPara = BuildRequest.BuildRequestPara_hd(sParaTemp, sign_type, request.Req_Base.Key_o2o, input_charset);
                }
                // 生成页面请求 串 字符传  发送 服务器
                reqData = Core.CreateLinkString_url(sPara);
                
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + reqData);

                // 日志
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.2.1.1> 请求数据:" + reqData);

                // 发送
                postData = Core.Post(url, reqData);

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + postData);

                // 日志
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, mainFunName + "<1.2.1.2> 回复数据:" + postData);

                PosO2OResponse_lpq response_lpq = new PosO2OResponse_lpq();

                //解析返回内容
                analyzeStr_cancel(postData, response_lpq);

                if (response_lpq.Status != "0")
                {
                    response.ReturnMsg = response_lpq.Error_info;
                    return -1;
                }

                // 返回
                response.ReturnMsg = "退款冲正成功";
                response.ActTotalFee = CommonUtils.StringToMoney(request.Req_Work.TotalFee);
                response.CouponFee = 0;
                response.CouponFee_Shop = 0;
                response.OutRefundNo = "";
                response.RefundId = "";
                response.OutTradeNo = request.Req_Work.OutTradeNo_Old;
                response.TradeState = "";
                response.TransactionId = request.Req_Work.TransactionId_Old;
                response.UserId = "";
                return 0;
            }
            catch (Exception e)
            {
                response.ReturnMsg = "异常:" + e.Message;
                return -1;
            }

        }

        #endregion
    }
}
