/*
 * Sends point-of-sale payment operations to a payment gateway and turns its replies into a
 * PosO2OResponse plus a result code. PosPay_o2o_BestPay3 picks sale, sale query, refund query or
 * refund from the request's AppType; each public method only logs its inputs and then calls a
 * private _Do method. Each _Do method reads a URL from Config and a certificate path and password
 * from app settings, fills a key/value dictionary, signs the getSign string of it with
 * SHA256WithRSA, and serializes the same fields plus sign to JSON. It posts that JSON with
 * HttpHelper.GetPage and maps the reply's success flag and tradeStatus onto the response. IniData
 * gives every path a blank response, and CheckCallbackSign rebuilds the sale field set from an
 * incoming notification to check its signature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using PosProcLibrary.Utils;
using PosProcLibrary.Data;
using System.Security.Cryptography.X509Certificates;
using System.Configuration;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Data;


namespace PosProcLibrary.Proc
{
    /// <summary>
    /// 翼支付3.0
    /// </summary>
    public class O2OSaleProc_BestPay3
    {
        /// <summary>
        /// 各种结果
        /// </summary>
        public static int ResultCode_Sucess = 0;
        /// <summary>
        /// Paying means the gateway reported WAITFORPAY; Error is -1, the same value every local
        /// posRes starts at, so a reply whose tradeStatus is none of SUCCESS, FAIL or WAITFORPAY
        /// also comes back as -1.
        /// </summary>
        public static int ResultCode_Paying = 1;
        public static int ResultCode_Error = -1;

        /// <summary>
        /// Entry point: routes one request to the sale, sale query, refund query or refund path and
        /// hands back that path's result code and response unchanged.
        /// </summary>
        public static int PosPay_o2o_BestPay3(PosO2ORequest request, out PosO2OResponse response)
        {
            int posRes = -1;
            string StrPosName = "[翼支付3.0]";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, StrPosName + "<2.1>" + "开始处理: " + "操作类型:" + request.Req_Work.AppType.ToUpper());
            // AppType is upper-cased before matching, so "sale", "Sale" and "SALE" all take the
            // sale path.
            switch (request.Req_Work.AppType.ToUpper())
            {
                case "SALE": //SALE才用这个方法
                    posRes = BestPay_Sale(request, out response);
                    break;
                case "SALEQUERY"://单独查询
                    posRes = BestPay_Query(request, out response);
                    break;
                case "REFUNDQUERY"://单独查询
                    posRes = BestPay_RefundQuery(request, out response);
                    break;
                case "REFUND"://单独退款
                    posRes = BestPay_Refund(request, out response);
                    break;
                // An unknown AppType makes no gateway call; the caller gets -1 and a response that
                // holds only the error message.
                default:
                    posRes = -1;
                    response = new PosO2OResponse();
                    response.ReturnMsg = "交易类型[AppType]错误";
                    break;
            }
            return posRes;
        }

        /// <summary>
        /// Builds the text that is signed and verified: every entry becomes key=value, joined with
        /// '&amp;' in ascending key order. For example, {outTradeNo:"A1", merchantNo:"M9"} gives
        /// "merchantNo=M9&amp;outTradeNo=A1". An empty map gives an empty string.
        /// </summary>
        private static String getSign(Dictionary<String, String> map)
        {
            // Sorting by key makes the string independent of insertion order, so the Add order in
            // the callers does not matter; only the set of keys and values does.
            var s = map.OrderBy(p => p.Key);

            StringBuilder sb = new StringBuilder();
            foreach (var item in s)
            {
                sb.Append(item.Key + "=" + item.Value).Append("&");
            }
            // Every item adds a trailing '&', and TrimEnd removes the last one so the string ends
            // with the final value.
            return sb.ToString().TrimEnd('&');
        }

        /// <summary>
        /// Logs the sale parameters and hands off to BestPay_Sale_Do; orderAmtStr and orderDateStr
        /// are built here only for the log line and are not sent.
        /// </summary>
        public static int BestPay_Sale(PosO2ORequest request, out PosO2OResponse response)
        {
            string orderAmtStr = "0";//附加金额
            string orderDateStr = DateTime.Now.ToString("yyyyMMdd");
            StringBuilder temp = new StringBuilder();
            temp.Append("收款台[" + request.Req_Work.PosId + "]").Append("外部订单_OrderNo[" + request.Req_Work.OutTradeNo + "] ")
              .Append("金额[" + request.Req_Work.TotalFee + "] ")
              .Append("MerchantId[" + request.Req_Base.Mch_Id + "] ")
              .Append("SubMerchantId[" + request.Req_Base.Seller + "] ")
              .Append("付款码[" + request.Req_Work.BuyerCode + "] ")
              .Append("分店[" + request.Req_Work.ShopId + "] ")
              .Append("OrderReqNo[" + request.Req_Work.ReceiptNo + "] ")
              .Append("订单日期OrderDate[" + orderDateStr + "] ")
              .Append("订单金额OrderAmt[" + request.Req_Work.TotalFee + "] ")
              .Append("产品金额ProductAmt[" + request.Req_Work.TotalFee + "] ")
              .Append("附加金额AttachAmt[" + orderAmtStr + "]");
            string StrPosName = "[翼支付3.0] " + "<付款>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, StrPosName + "<2.2>" + "处理参数:" + temp.ToString()); ;
            return BestPay_Sale_Do(request, out response);
        }

        /// <summary>
        /// Performs a sale: signs 19 fields, posts them with the signature, and maps tradeStatus to
        /// a result code. Any exception (config, signing, network, parsing) ends in the catch block
        /// with -1 and the exception message.
        /// </summary>
        private static int BestPay_Sale_Do(PosO2ORequest request, out PosO2OResponse response)
        {
            int posRes = -1;
            response = new PosO2OResponse();
            // IniData assigns a fresh blank object to response, so every field starts as empty or
            // zero before the gateway reply is read.
            IniData(out response);
            string StrPosName = "[翼支付3.0] " + "<付款>";
            string url = Config.GetURLBestPay3Sale;
            string notifyUrlStr = Config.GetNotifyURLBestPay3;
            // The certificate path and password are passed to SHA256WithRSA.Sign; the same path
            // setting is used by CheckCallbackSign for verification.
            String certificatepath=ConfigurationManager.AppSettings["BestPay3_certificate_path"];
            string certifPassword = ConfigurationManager.AppSettings["BestPay3_certificate_passwd"];

            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, StrPosName + "<2.3.0>" + "地址 " + url);
            try
            {
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, StrPosName + "<2.1.2> 设置信息:" + request.Req_Base.Seller);

                string ccy = "156";
                string requestDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                string tradeChannel = "APP";
                string accessCode = "EXTERNAL_PAYMENT";
                string goodsInfo = "线下商品";
                string subject = "翼支付3.0";
                string ledgerAccount = string.Empty;
                string storeName = "百货";
                string timeOut = "20";
                // The keys and values here must match the JSON object below field for field,
                // because the gateway checks the signature against the body; adding a field to one
                // place and not the other changes what is signed.
                Dictionary<String, String> dirData = new Dictionary<String, String>();
                dirData.Add("merchantNo", request.Req_Base.Mch_Id);
                dirData.Add("outTradeNo", request.Req_Work.OutTradeNo);
                dirData.Add("tradeAmt", request.Req_Work.TotalFee.ToString());
                dirData.Add("ccy", ccy);
                dirData.Add("requestDate", requestDate);
                dirData.Add("tradeChannel", tradeChannel);
                dirData.Add("accessCode", accessCode);
                dirData.Add("authCode", request.Req_Work.BuyerCode);
                dirData.Add("subject", subject);
                dirData.Add("goodsInfo", goodsInfo);
                dirData.Add("operator", request.Req_Work.PersonId);
                dirData.Add("notifyUrl", notifyUrlStr);
                dirData.Add("storeCode", request.Req_Base.Seller);
                dirData.Add("storeName", storeName);
                dirData.Add("terminalCode", request.Req_Work.PosId);
                dirData.Add("timeOut", timeOut);
                // goodsDetails, riskControlInfo and ledgerAccount are sent as empty strings and
                // still take part in signing, as "goodsDetails=" and so on.
                dirData.Add("goodsDetails", ledgerAccount);
                dirData.Add("riskControlInfo", ledgerAccount);
                dirData.Add("ledgerAccount", ledgerAccount);

  
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, StrPosName
              + "certifypath:" + certificatepath);

                // The signature is made over the sorted key=value string from getSign, not over
                // the JSON text that is posted.
                string result = new CommonTools.SHA256WithRSA().Sign(getSign(dirData), certificatepath, certifPassword);

                // The anonymous object repeats the signed fields and adds sign; @operator is
                // needed because operator is a C# keyword, and it is serialized under the name
                // "operator".
                string jsonData = JsonConvert.SerializeObject(new
                {
                    merchantNo = request.Req_Base.Mch_Id,
                    outTradeNo = request.Req_Work.OutTradeNo,
                    tradeAmt = request.Req_Work.TotalFee.ToString(),
                    ccy = ccy,
                    requestDate = requestDate,
                    tradeChannel = tradeChannel,
                    accessCode = accessCode,
                    authCode = request.Req_Work.BuyerCode,
                    subject = subject,
                    goodsInfo = goodsInfo,
                    @operator = request.Req_Work.PersonId,
                    notifyUrl = notifyUrlStr,
                    storeCode = request.Req_Base.Seller,
                    storeName = storeName,
                    terminalCode = request.Req_Work.PosId,
                    timeOut = timeOut,
                    goodsDetails = ledgerAccount,
                    riskControlInfo = ledgerAccount,
                    ledgerAccount = ledgerAccount,
                    sign = result,
                });
                string filelogstr = StrPosName + "销售输入数据:" + PbUtil.Serialize(jsonData);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, filelogstr);

              

                //订单发送到服务接口
                var resStr = CommonTools.HttpHelper.GetPage(url, jsonData);
                // The raw reply must be a JSON object; the cast to JObject throws into the catch
                // block if it is an array or not JSON.
                JObject jsonRes = (JObject)JsonConvert.DeserializeObject(resStr);
                filelogstr = StrPosName + "销售输出数据:" + PbUtil.Serialize(resStr);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, filelogstr);//输出
                // result is turned back into text and parsed again, so it is read whether it
                // arrives as a nested object or as a string that holds JSON.
                JObject resultObj = (JObject)JsonConvert.DeserializeObject(jsonRes["result"].ToString());
                // success is compared as lower-cased text, so both a JSON true and a string "true"
                // count as success.
                if (jsonRes["success"].ToString().ToLower() == "true")
                {
                    response.OutTradeNo = resultObj["outTradeNo"].ToString();//out_trade_no
                    response.TransactionId = resultObj["tradeNo"].ToString();// trade_no
                    response.TradeState = resultObj["tradeStatus"].ToString();//状态
                    // tradeAmt must parse as an int; any other value throws into the catch block,
                    // and the fields set above are lost when IniData resets the response there.
                    response.ActTotalFee = int.Parse(resultObj["tradeAmt"].ToString());// tradeAmt
                    response.CouponFee = 0;
                    if (response.TradeState == "SUCCESS")
                    {
                        posRes = ResultCode_Sucess;
                    }
                    else if (response.TradeState == "FAIL")
                    {
                        posRes = ResultCode_Error;
                    }
                    else if (response.TradeState == "WAITFORPAY")
                    {
                        posRes = ResultCode_Paying;
                    }
                }
                else
                {
                    // On a non-success reply the gateway's errorMsg is copied into ReturnMsg and
                    // the method returns at once with Error.
                    response.ReturnMsg = "调用接口:执行错误[" + jsonRes["errorMsg"].ToString();
                    posRes = ResultCode_Error;
                    return ResultCode_Error;
                }
                return posRes;
            }
            catch (Exception exp)
            {
                // The catch block discards any partly filled response, logs the stack trace, and
                // returns Error with the exception message.
                IniData(out response);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, exp.StackTrace);
                response.ReturnMsg = exp.Message.ToString();
                return ResultCode_Error;
            }
        }

        /// <summary>
        /// Logs the query parameters and hands off to BestPay_Query_Do; Desc is shown in the log as
        /// OrderDate but is not sent to the gateway.
        /// </summary>
        public static int BestPay_Query(PosO2ORequest request, out PosO2OResponse response)
        {
            StringBuilder temp = new StringBuilder();
            temp.Append("收款台[" + request.Req_Work.PosId + "] ")
              .Append("外部订单_OrderNo[" + request.Req_Work.OutTradeNo + "]  ")
              .Append("OrderReqNo[" + request.Req_Work.ReceiptNo + "] ")
              .Append("OrderDate[" + request.Req_Work.Desc + "]");
            string StrPosName = "[翼支付3.0] " + "<查询>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, StrPosName + "<2.2>" + "处理参数:" + temp.ToString());
            return BestPay_Query_Do(request, out response);
        }

        /// <summary>
        /// Queries one sale by outTradeNo and maps its tradeStatus the same way as a sale, so a
        /// caller can poll a sale that came back as Paying.
        /// </summary>
        private static int BestPay_Query_Do(PosO2ORequest request, out PosO2OResponse response)
        {

            int posRes = -1;
            response = new PosO2OResponse();
            IniData(out response);
            string StrPosName = "[翼支付3.0] " + "<查询>";
            string url = Config.GetURLBestPay3Query;

            string certificatepath = ConfigurationManager.AppSettings["BestPay3_certificate_path"];
            string certifPassword = ConfigurationManager.AppSettings["BestPay3_certificate_passwd"];
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, StrPosName + "<2.3.0>" + "地址 " + url);
            try
            {
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, StrPosName + "<2.1.2> 设置信息:" + request.Req_Work.Desc);

                string merchantNo = request.Req_Base.Mch_Id;
                // tradeDate is stamped with the current time, not taken from the request.
                string tradeDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                String outTradeNo = request.Req_Work.OutTradeNo;
                // Only merchantNo, outTradeNo and tradeDate are signed, and the JSON body carries
                // exactly these three plus sign.
                Dictionary<String, String> dirData = new Dictionary<String, String>();
                dirData.Add("merchantNo", request.Req_Base.Mch_Id);
                dirData.Add("outTradeNo", outTradeNo);
                dirData.Add("tradeDate", tradeDate);
                string result = new CommonTools.SHA256WithRSA().Sign(getSign(dirData), certificatepath, certifPassword);
                string jsonData = JsonConvert.SerializeObject(new
                {
                    merchantNo = merchantNo,
                    outTradeNo = outTradeNo,
                    tradeDate = tradeDate,
                    sign = result,

                });
                //订单发送到服务接口
                string filelogstr = StrPosName + "订单查询输入的数据:" + PbUtil.Serialize(jsonData);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, filelogstr);
                var resStr = CommonTools.HttpHelper.GetPage(url, jsonData);
                filelogstr = StrPosName + "订单查询输出数据:" + PbUtil.Serialize(resStr);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, filelogstr); // 输出
                // Unlike the sale path, the reply is logged before it is parsed, so a malformed
                // reply is still written to the log before the catch block runs.
                JObject COnresult = (JObject)JsonConvert.DeserializeObject(resStr);
                JObject jsonRes = (JObject)JsonConvert.DeserializeObject(COnresult["result"].ToString());
                if (COnresult["success"].ToString().ToLower() == "true")//SUCCESS
                {
                    if (COnresult["success"].ToString().ToLower() == "true")//SUCCESS
                    {
                        // The response takes the order number, state, amount and gateway trade
                        // number from the parsed result; CouponFee is always 0 on this path.
                        response.OutTradeNo = jsonRes["outTradeNo"].ToString();
                        response.TradeState = jsonRes["tradeStatus"].ToString();//状态
                        response.ActTotalFee = int.Parse(jsonRes["tradeAmt"].ToString());
                        response.TransactionId = jsonRes["tradeNo"].ToString();// trade_no
                        response.CouponFee = 0;
                        if (response.TradeState == "SUCCESS")
                        {
                            posRes = ResultCode_Sucess;
                        }
                        else if (response.TradeState == "FAIL")
                        {
                            posRes = ResultCode_Error;
                        }
                        else if (response.TradeState == "WAITFORPAY")
                        {
                            posRes = ResultCode_Paying;
                        }
                    }
                    else
                    {
                        response.ReturnMsg = "调用接口:执行错误[" + COnresult["errorMsg"].ToString();
                        posRes = ResultCode_Error;
                    }
                }
                else
                {
                    response.ReturnMsg = "调用接口:执行错误[" + COnresult["errorMsg"].ToString();
                    posRes = ResultCode_Error;
                }
                return posRes;
            }
            catch (Exception exp)
            {
                // On any exception the response is reset and only ReturnMsg, prefixed with the
                // exception text, is filled; no log entry is written here.
                IniData(out response);
                response.ReturnMsg = "异常:" + exp.Message.ToString();
                return -1;
            }
        }

        /// <summary>
        /// Logs refund query parameters and hands off to BestPay_RefundQuery_Do; the date in the
        /// log is today's date, not a value from the request.
        /// </summary>
        public static int BestPay_RefundQuery(PosO2ORequest request, out PosO2OResponse response)
        {
            CommonUtils.GetReqStr(request.Req_Work.Desc, "ORDERDATE", false);
            string orderDateStr = DateTime.Now.ToString("yyyyMMdd");
            StringBuilder temp = new StringBuilder();
            temp.Append("收款台[" + request.Req_Work.PosId + "] ")
              .Append("外部订单_OrderNo[" + request.Req_Work.OutTradeNo + "]  ")
              .Append("OrderReqNo[" + request.Req_Work.ReceiptNo + "] ")
              .Append("OrderDate[" + orderDateStr + "]");
            string StrPosName = "[翼支付3.0] " + "<查询>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, StrPosName + "<2.2>" + "处理参数:" + temp.ToString());
            return BestPay_RefundQuery_Do(request, out response);
        }

        /// <summary>
        /// Queries the state of a refund; the numbers sent must match those used by
        /// BestPay_Refund_Do for the same refund.
        /// </summary>
        private static int BestPay_RefundQuery_Do(PosO2ORequest request, out PosO2OResponse response)
        {
            int posRes = -1;
            response = new PosO2OResponse();
            IniData(out response);
            string StrPosName = "[翼支付3.0] " + "<查询>";
            string url = Config.GetURLBestPay3RefundQuery;
            string certificatepath = ConfigurationManager.AppSettings["BestPay3_certificate_path"];
            string certifPassword = ConfigurationManager.AppSettings["BestPay3_certificate_passwd"];
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, StrPosName + "<2.3.0>" + "地址 " + url);
            try
            {
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, StrPosName + "<2.1.2> 设置信息:" + request.Req_Work.Desc);

                string refundDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                String outTradeNo = request.Req_Work.OutTradeNo;
                Dictionary<String, String> dirData = new Dictionary<String, String>();
                // As in the refund call, outTradeNo carries the original sale's number from
                // TransactionId_Old and outRequestNo carries this request's OutTradeNo, the
                // refund's own number.
                dirData.Add("outTradeNo", request.Req_Work.TransactionId_Old);
                dirData.Add("outRequestNo", outTradeNo);
                dirData.Add("merchantNo", request.Req_Base.Mch_Id);
                dirData.Add("refundDate", refundDate);
                string result = new CommonTools.SHA256WithRSA().Sign(getSign(dirData), certificatepath, certifPassword);

                string jsonData = JsonConvert.SerializeObject(new
                {
                    outTradeNo = request.Req_Work.TransactionId_Old
                    ,
                    outRequestNo = outTradeNo,
                    merchantNo = request.Req_Base.Mch_Id,
                    refundDate = refundDate,
                    sign = result,
                });
                //订单发送到服务接口
                string filelogstr = StrPosName + "退货查询输入数据:" + PbUtil.Serialize(jsonData);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, filelogstr);
                var resStr = CommonTools.HttpHelper.GetPage(url, jsonData);
                JObject COnresult = (JObject)JsonConvert.DeserializeObject(resStr);
                filelogstr = StrPosName + "退货查询输出数据:" + PbUtil.Serialize(resStr);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, filelogstr);
                // As on the sale path, result is re-serialized and parsed as its own JSON object
                // before success is checked.
                JObject jsonRes = (JObject)JsonConvert.DeserializeObject(COnresult["result"].ToString());
                //SUCCESS 

                if (COnresult["success"].ToString().ToLower() == "true")
                {
                    response.OutTradeNo = jsonRes["outTradeNo"].ToString();
                    response.TradeState = jsonRes["tradeStatus"].ToString();//状态
                    // For a refund the amount read is refundAmt, and it is stored in ActTotalFee;
                    // a value that is not an int throws into the catch block.
                    response.ActTotalFee = int.Parse(jsonRes["refundAmt"].ToString());
                    response.TransactionId = jsonRes["tradeNo"].ToString();// trade_no
                    // OutRefundNo is copied from the request's TransactionId_Old, not from the
                    // reply.
                    response.OutRefundNo = request.Req_Work.TransactionId_Old;
                    response.CouponFee = 0;
                    if (response.TradeState == "SUCCESS")
                    {
                        posRes = ResultCode_Sucess;
                    }
                    else if (response.TradeState == "FAIL")
                    {
                        posRes = ResultCode_Error;
                    }
                    else if (response.TradeState == "WAITFORPAY")
                    {
                        posRes = ResultCode_Paying;
                    }
                }
                else
                {
                    response.ReturnMsg = "调用接口:执行错误[" + COnresult["errorMsg"].ToString();
                    posRes = ResultCode_Error;
                }
                return posRes;
            }
            catch (Exception exp)
            {
                IniData(out response);
                response.ReturnMsg = "异常:" + exp.Message.ToString();
                return -1;
            }
        }

        /// <summary>
        /// Logs the refund parameters and hands off to BestPay_Refund_Do; Desc is not logged here
        /// but is required by the next step.
        /// </summary>
        public static int BestPay_Refund(PosO2ORequest request, out PosO2OResponse response)
        {
            StringBuilder temp = new StringBuilder();
            temp.Append("收款台[" + request.Req_Work.PosId + "]")
              .Append("外部订单_OrderNo[" + request.Req_Work.OutTradeNo + "] ")
              .Append("金额[" + request.Req_Work.TotalFee + "] ")
              .Append("MerchantId[" + request.Req_Base.Mch_Id + "] ")
              .Append("配置[" + request.Req_Base.Seller + "] ")
              .Append("OrderReqNo[" + request.Req_Work.ReceiptNo + "] ")
              .Append("refundReqNo[" + request.Req_Work.TransactionId_Old + "] ")
              .Append("订单金额OrderAmt[" + request.Req_Work.TotalFee + "]");
            string StrPosName = "[翼支付3.0] " + "<退款>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, StrPosName + "<2.2>" + "处理参数:" + temp.ToString());
            return BestPay_Refund_Do(request, out response);
        }

        /// <summary>
        /// Sends a refund for an earlier sale and maps the refund's tradeStatus to a result code.
        /// Precondition: Req_Work.Desc holds the original sale date as yyyyMMdd.
        /// </summary>
        private static int BestPay_Refund_Do(PosO2ORequest request, out PosO2OResponse response)
        {
            int posRes = -1;
            response = new PosO2OResponse();
            IniData(out response);
            string StrPosName = "[翼支付3.0] " + "<退款>";
            // This parse runs before the try block, so a Desc that is not exactly eight digits in
            // yyyyMMdd form throws to the caller instead of returning -1. The parsed date gets a
            // time of 00:00:00 and is sent as originalTradeDate.
            string tradeDate = DateTime.ParseExact(request.Req_Work.Desc, "yyyyMMdd",
                          System.Globalization.CultureInfo.GetCultureInfo("en-US")).ToString("yyyy-MM-dd HH:mm:ss");
            string url = Config.GetURLBestPay3Refund;
            string notifyUrlStr = Config.GetNotifyURLBestPay3;
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, StrPosName + "<2.3.0>" + "地址 " + url);
            try
            {
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, StrPosName + "<2.1.2> 设置信息:" + request.Req_Base.Seller);
                // Unlike the other paths, the certificate settings are read inside the try block.
                string certificatepath = ConfigurationManager.AppSettings["BestPay3_certificate_path"];
                string certifPassword = ConfigurationManager.AppSettings["BestPay3_certificate_passwd"];
                string merchantNo = request.Req_Base.Mch_Id;
                string requestDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                string tradeChannel = "APP";
                string accessCode = "EXTERNAL_PAYMENT";
                string ledgerAccount = string.Empty;//清算账号  
                string refundCause = "退款";//退款原因
                string ccy = "156";
                string remark = "退款";
                Dictionary<String, String> dirData = new Dictionary<String, String>();
                // The refund's own number goes in outRequestNo and the original sale number in
                // outTradeNo; the signed map holds these 14 fields, and the JSON body repeats them
                // plus sign.
                dirData.Add("outRequestNo", request.Req_Work.OutTradeNo);
                dirData.Add("merchantNo", merchantNo);
                dirData.Add("outTradeNo", request.Req_Work.TransactionId_Old);
                dirData.Add("refundAmt", request.Req_Work.TotalFee.ToString());
                dirData.Add("requestDate", requestDate);
                dirData.Add("originalTradeDate", tradeDate);
                dirData.Add("operator", request.Req_Work.PersonId);
                dirData.Add("tradeChannel", tradeChannel);
                dirData.Add("accessCode", accessCode);
                dirData.Add("ledgerAccount", ledgerAccount);
                dirData.Add("refundCause", refundCause);
                dirData.Add("notifyUrl", notifyUrlStr);
                dirData.Add("ccy", ccy);
                dirData.Add("remark", remark);
                string result = new CommonTools.SHA256WithRSA().Sign(getSign(dirData), certificatepath, certifPassword);
                string jsonData = JsonConvert.SerializeObject(new
                {
                    merchantNo = merchantNo,
                    outTradeNo = request.Req_Work.TransactionId_Old,
                    outRequestNo = request.Req_Work.OutTradeNo,
                    refundAmt = request.Req_Work.TotalFee.ToString(),
                    requestDate = requestDate,
                    originalTradeDate = tradeDate,
                    @operator = request.Req_Work.PersonId,
                    tradeChannel = tradeChannel,
                    accessCode = accessCode,
                    ledgerAccount = ledgerAccount,
                    refundCause = refundCause,
                    notifyUrl = notifyUrlStr,
                    ccy = ccy,
                    remark = remark,
                    sign = result,
                });
                string filelogstr = StrPosName + "退货输入的数据:" + PbUtil.Serialize(jsonData);//输入
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, filelogstr);
                var resStr = CommonTools.HttpHelper.GetPage(url, jsonData);
                filelogstr = StrPosName + "退货返回的数据:" + PbUtil.Serialize(resStr);//输出
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, filelogstr);
                JObject COnresult = (JObject)JsonConvert.DeserializeObject(resStr);
                JObject jsonRes = (JObject)JsonConvert.DeserializeObject(COnresult["result"].ToString());
                if (COnresult["success"].ToString().ToLower() == "true")
                {
                    response.OutTradeNo = jsonRes["outTradeNo"].ToString();
                    response.TradeState = jsonRes["tradeStatus"].ToString();//状态
                    // refundAmt from the reply is stored in ActTotalFee. CouponFee is not set here
                    // and keeps the 0 from IniData.
                    response.ActTotalFee = int.Parse(jsonRes["refundAmt"].ToString());
                    response.TransactionId = jsonRes["tradeNo"].ToString();// trade_no
                    response.OutRefundNo = request.Req_Work.TransactionId_Old;
                    if (response.TradeState == "SUCCESS")
                    {
                        posRes = ResultCode_Sucess;
                    }
                    else if (response.TradeState == "FAIL")
                    {
                        posRes = ResultCode_Error;
                    }
                    else if (response.TradeState == "WAITFORPAY")
                    {
                        posRes = ResultCode_Paying;
                    }
                }
                else
                {
                    response.ReturnMsg = "调用接口:执行错误[" + COnresult["errorMsg"].ToString();
                    posRes = ResultCode_Error;
                }
                return posRes;
            }
            catch (Exception exp)
            {
                // Only the exception message is logged; the reset response has an empty ReturnMsg,
                // so the caller sees -1 with no text.
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, StrPosName + "<2.9> " + "错误[" + exp.Message + "] ");
                IniData(out response);
                return -1;
            }
        }

        /// <summary>
        /// Replaces the out parameter with a new response whose strings are empty, whose amounts
        /// are 0 and whose RBytes is null; it always returns true.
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

        /// <summary>
        /// Checks the signature of an incoming sale notification by rebuilding the 19 sale fields
        /// and verifying the getSign string against the sign value. Each listed field must be
        /// present in jsonData, or ToString on the missing token throws to the caller.
        /// </summary>
        public static bool CheckCallbackSign(JObject jsonData)
        {
            string sign = jsonData["sign"].ToString();
            Dictionary<String, String> dirData = new Dictionary<String, String>();
            dirData.Add("merchantNo", jsonData["merchantNo"].ToString());
            dirData.Add("outTradeNo", jsonData["outTradeNo"].ToString());
            // The notification's payAmt is signed under the key tradeAmt, matching the key the
            // sale request used.
            dirData.Add("tradeAmt", jsonData["payAmt"].ToString());
            dirData.Add("ccy", jsonData["ccy"].ToString());
            dirData.Add("requestDate", jsonData["requestDate"].ToString());
            dirData.Add("tradeChannel", jsonData["tradeChannel"].ToString());
            dirData.Add("accessCode", jsonData["accessCode"].ToString());
            dirData.Add("authCode", jsonData["authCode"].ToString());
            dirData.Add("subject", jsonData["subject"].ToString());
            dirData.Add("goodsInfo", jsonData["goodsInfo"].ToString());
            dirData.Add("operator", jsonData["operator"].ToString());
            dirData.Add("notifyUrl", jsonData["notifyUrl"].ToString());
            dirData.Add("storeCode", jsonData["storeCode"].ToString());
            dirData.Add("storeName", jsonData["storeName"].ToString());
            dirData.Add("terminalCode", jsonData["terminalCode"].ToString());
            dirData.Add("timeOut", jsonData["timeOut"].ToString());
            dirData.Add("goodsDetails", jsonData["goodsDetails"].ToString());
            dirData.Add("riskControlInfo", jsonData["riskControlInfo"].ToString());
            dirData.Add("ledgerAccount", jsonData["ledgerAccount"].ToString());
            // Verification uses the same certificate path setting as signing, without the
            // password; the result is passed straight back to the caller.
            return new CommonTools.SHA256WithRSA().Verify(getSign(dirData), sign, ConfigurationManager.AppSettings["BestPay3_certificate_path"]);
        }
    }
}
