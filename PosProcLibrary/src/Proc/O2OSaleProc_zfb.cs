/*
 * Turns point-of-sale payment requests into signed calls to the Alipay acquiring gateway and maps
 * its XML replies back into a common PosO2OResponse. PosPay_o2o_zfb picks one public operation by
 * AppType. Each public operation logs its inputs, times a private Do… method, then logs the result
 * code and message. Each Do… method builds a key-sorted parameter set and signs it through
 * BuildRequestPara_zfb, sends it with Core.GetHttpServer, parses the reply into a
 * PosO2OResponse_zfb with analyzeXML or analyzeRefundXML, and copies the fields across. Results
 * are 0 for success and -1 for failure, plus 1 for a pending barcode sale; charset, sign type, QR
 * size and a shared QR encoder are fixed once in the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using PosProcLibrary.Utils;
using PosProcLibrary.Data;


namespace PosProcLibrary.Proc
{
    /// <summary>
    /// All members are static, so the only state shared between calls is held in the static fields
    /// below, and callers use the class name directly.
    /// </summary>
    public class O2OSaleProc_zfb
    {
        /// <summary>
        /// Application labels handed to the log writers, one per public operation, so each input
        /// and result log entry names the operation that wrote it.
        /// </summary>
        private const string appSale = "ZFBSale";
        private const string appPreSale = "ZFBPreSale";
        private const string appQuery = "ZFBQuery";
        private const string appRefund = "ZFBRefund";
        private const string appCancel = "ZFBCancel";
        /// <summary>
        /// Set by the static constructor; the same string is sent as _input_charset, passed to the
        /// signer and passed to GetHttpServer, so all three always agree.
        /// </summary>
        private static string input_charset = "";
        private static string sign_type = "";
        /// <summary>
        /// Pixel size handed to makeTwoDimentionCode for the pre-sale QR image.
        /// </summary>
        private static int picWidthHeight = 100;
        /// <summary>
        /// One encoder instance, set to QR mode in the static constructor, is reused by every
        /// pre-sale; because it is public and static, a change to its settings elsewhere affects
        /// all later QR images.
        /// </summary>
        public static System.DotNetBarcode BarCode = null;
        /// <summary>
        /// Sent as AGENT_ID inside the extend_params JSON of the pre-sale and barcode sale
        /// requests.
        /// </summary>
        private static string agentId = "YOUR_AGENT_ID";//代理商ID

        /// <summary>
        /// Runs once, before the class is first used, so Config must be readable by then; an
        /// exception thrown here surfaces as a TypeInitializationException on this use and every
        /// later use of the class.
        /// </summary>
        static O2OSaleProc_zfb()
        {
            // Trimmed and upper-cased so that stray spaces or case in the configuration do not
            // reach the signed parameters.
            input_charset = Config.Input_charset_Utf8.Trim().ToUpper();
            sign_type = Config.Sign_type_Md5.Trim().ToUpper();
            picWidthHeight = Config.PicWidthHeight;
            // Only a configured size of exactly 0 falls back to 100; any other value, including a
            // negative one, is used as given.
            if(picWidthHeight == 0)
            {
                picWidthHeight = 100;
            }
            BarCode = new System.DotNetBarcode();
            BarCode.Type = System.DotNetBarcode.Types.QRCode;
            agentId = "YOUR_AGENT_ID";
        }

        /// <summary>
        /// 解析XML信息
        /// </summary>
        /// <param name="xmlString"></param>
        /// <param name="response"></param>
        private static void analyzeXML(string xmlString, PosO2OResponse_zfb response)
        {
            // Reads the reply in two passes: a streaming pass copies the text of known elements
            // into response wherever they appear, then a DOM pass collects the fund list. The
            // streaming pass matches element names at any depth, so a name that appears more than
            // once keeps its last non-empty value. Malformed XML throws from either pass, and the
            // calling Do… method's catch turns that into -1.
            XmlTextReader reader = new XmlTextReader(xmlString, XmlNodeType.Document, null);
            // With no resolver, DTDs or external entities referenced by the reply are not fetched
            // while it is read.
            reader.XmlResolver = null;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Only start tags are examined; end tags, text and whitespace nodes reached by
                    // the outer Read fall through the if.
                    string name = reader.Name;
                    switch (name)
                    {
                        case "is_success":
                            // Steps onto the element's first child; for <is_success>T</is_success>
                            // that is the text node whose Value is "T". A node with an empty Value
                            // is skipped, so an earlier value is kept.
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Result = reader.Value;
                            }
                            break;
                        case "error":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Error = reader.Value;
                            }
                            break;
                        case "result_code":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Result_code = reader.Value;
                            }
                            break;
                        case "detail_error_des":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Detail_error_des = reader.Value;
                            }
                            break;
                        case "qr_code":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Code_Url = reader.Value;
                            }
                            break;
                        case "out_trade_no":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Out_trade_no = reader.Value;
                            }
                            break;
                        case "buyer_user_id":
                            reader.Read();
                            // These cases also require a text node, so an empty element such as
                            // <trade_no/> leaves the field unchanged instead of taking the Value
                            // of whatever node follows it.
                            if (XmlNodeType.Text == reader.NodeType)
                            {
                                if (reader.Value != "")
                                {
                                    response.Buyer_user_id = reader.Value;
                                }
                            }
                            break;
                        case "trade_no":
                            reader.Read();
                            if (XmlNodeType.Text == reader.NodeType)
                            {
                                if (reader.Value != "")
                                {
                                    response.Trade_no = reader.Value;
                                }
                            }
                            break;
                        case "trade_status":
                            reader.Read();
                            if (XmlNodeType.Text == reader.NodeType)
                            {
                                if (reader.Value != "")
                                {
                                    response.Trade_status = reader.Value;
                                }
                            }
                            break;
                        case "display_message":
                            reader.Read();
                            if (XmlNodeType.Text == reader.NodeType)
                            {
                                if (reader.Value != "")
                                {
                                    response.Display_message = reader.Value;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            // The streaming reader is closed before the same string is parsed again as a document.
            reader.Close();

            //实收，优惠
            XmlDocument oXml = new XmlDocument();
            oXml.XmlResolver = null;
            oXml.LoadXml(xmlString);

            // Absolute path: only a fund_bill_list nested exactly under alipay/response/alipay is
            // read, and a reply without one leaves fundList as it was.
            XmlNode FundListNode = oXml.DocumentElement.SelectSingleNode("/alipay/response/alipay/fund_bill_list");
            if (FundListNode != null)
            {
                // Each child becomes one ChannelItem. Example: a child holding
                // <amount>9.50</amount> and <fund_channel>10</fund_channel> adds Amount 9.50,
                // converted by StringToMoney, with ChannelId "10". If either child element is
                // missing, SelectSingleNode returns null, and reading its InnerText throws.
                foreach (XmlNode fundNode in FundListNode.ChildNodes)
                {
                    ChannelItem item = new ChannelItem();
                    XmlNode amountNode = fundNode.SelectSingleNode("amount");
                    XmlNode fund_channelNode = fundNode.SelectSingleNode("fund_channel");
                    item.Amount = CommonUtils.StringToMoney(amountNode.InnerText);
                    item.ChannelId = fund_channelNode.InnerText;
                    // Items are appended, never cleared, so fundList holds only what this reply
                    // listed when response starts out fresh, as it does in every caller.
                    response.fundList.Add(item);
                }
            }
        }

        /// <summary>
        /// 解析XML信息
        /// </summary>
        /// <param name="xmlString"></param>
        /// <param name="response"></param>
        private static void analyzeRefundXML(string xmlString, PosO2OResponse_zfb response)
        {
            // Uses the same two-pass parsing as analyzeXML. It also reads fund_change, refund_fee
            // and retry_flag, and it takes amounts from refund_detail_item_list rather than
            // fund_bill_list. Refund and cancel replies are both parsed here.
            XmlTextReader reader = new XmlTextReader(xmlString, XmlNodeType.Document, null);
            reader.XmlResolver = null;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string name = reader.Name;
                    switch (name)
                    {
                        case "is_success":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Result = reader.Value;
                            }
                            break;
                        case "error":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Error = reader.Value;
                            }
                            break;
                        case "result_code":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Result_code = reader.Value;
                            }
                            break;
                        case "detail_error_des":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Detail_error_des = reader.Value;
                            }
                            break;
                        case "qr_code":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Code_Url = reader.Value;
                            }
                            break;
                        case "out_trade_no":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Out_trade_no = reader.Value;
                            }
                            break;
                        case "buyer_user_id":
                            reader.Read();
                            if (XmlNodeType.Text == reader.NodeType)
                            {
                                if (reader.Value != "")
                                {
                                    response.Buyer_user_id = reader.Value;
                                }
                            }
                            break;
                        case "trade_no":
                            reader.Read();
                            if (XmlNodeType.Text == reader.NodeType)
                            {
                                if (reader.Value != "")
                                {
                                    response.Trade_no = reader.Value;
                                }
                            }
                            break;
                        case "trade_status":
                            reader.Read();
                            if (XmlNodeType.Text == reader.NodeType)
                            {
                                if (reader.Value != "")
                                {
                                    response.Trade_status = reader.Value;
                                }
                            }
                            break;
                        // These three cases exist only in this parser; a reply passed through
                        // analyzeXML leaves Fund_change, Refund_fee and Retry_flag unset.
                        case "fund_change":
                            reader.Read();
                            if (XmlNodeType.Text == reader.NodeType)
                            {
                                if (reader.Value != "")
                                {
                                    response.Fund_change = reader.Value;
                                }
                            }
                            break;
                        case "refund_fee":
                            reader.Read();
                            if (XmlNodeType.Text == reader.NodeType)
                            {
                                if (reader.Value != "")
                                {
                                    response.Refund_fee = reader.Value;
                                }
                            }
                            break;
                        case "retry_flag":
                            reader.Read();
                            if (XmlNodeType.Text == reader.NodeType)
                            {
                                if (reader.Value != "")
                                {
                                    response.Retry_flag = reader.Value;
                                }
                            }
                            break;
                        case "display_message":
                            reader.Read();
                            if (XmlNodeType.Text == reader.NodeType)
                            {
                                if (reader.Value != "")
                                {
                                    response.Display_message = reader.Value;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            reader.Close();

            //实收，优惠 退款
            XmlDocument oXml = new XmlDocument();
            oXml.XmlResolver = null;
            oXml.LoadXml(xmlString);
            // Refund items have the same amount and fund_channel children as sale fund items, so
            // they fill the same fundList; the refund path later sorts them by channel names
            // instead of the numeric channel ids used for sales.
            XmlNode FundListNode = oXml.DocumentElement.SelectSingleNode("/alipay/response/alipay/refund_detail_item_list");
            if (FundListNode != null)
            {
                foreach (XmlNode fundNode in FundListNode.ChildNodes)
                {
                    ChannelItem item = new ChannelItem();
                    XmlNode amountNode = fundNode.SelectSingleNode("amount");
                    XmlNode fund_channelNode = fundNode.SelectSingleNode("fund_channel");
                    item.Amount = CommonUtils.StringToMoney(amountNode.InnerText);
                    item.ChannelId = fund_channelNode.InnerText;
                    response.fundList.Add(item);
                }
            }
        }


        #region 分析返回XML

        /// <summary>
        /// 错误代码分析
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        private static string analyzeError(string error)
        {
            // Maps the gateway's error code to a Chinese message for the operator. An unlisted
            // code is returned unchanged. A null code reaches default and comes back as null, so
            // ReturnMsg is null when is_success is F and the reply has no error element.
            string result = "";
            switch (error)
            {
                case "ILLEGAL_SIGN":
                    result = "签名不正确";
                    break;
                case "ILLEGAL_DYN_MD5_KEY":
                    result = "动态秘钥信息错误";
                    break;
                case "ILLEGAL_ENCRYPT":
                    result = "加密不正确";
                    break;
                case "ILLEGAL_ARGUMENT":
                    result = "参数不正确";
                    break;
                case "ILLEGAL_SERVICE":
                    result = "Service参数不正确";
                    break;
                case "ILLEGAL_USER":
                    result = "用户ID不正确";
                    break;
                case "ILLEGAL_PARTNER":
                    result = "合作伙伴ID不正确";
                    break;
                case "ILLEGAL_EXTERFACE":
                    result = "接口配置不正确";
                    break;
                case "ILLEGAL_PARTNER_EXTERFACE":
                    result = "合作伙伴接口信息不正确";
                    break;
                case "ILLEGAL_SECURITY_PROFILE":
                    result = "未找到匹配的秘钥配置";
                    break;
                case "ILLEGAL_AGENT":
                    result = "代理ID不正确";
                    break;
                case "ILLEGAL_SIGN_TYPE":
                    result = "签名类型不正确";
                    break;
                case "ILLEGAL_CHARSET":
                    result = "字符集不合法";
                    break;
                case "HAS_NO_PRIVILEGE":
                    result = "无权访问";
                    break;
                case "INVALID_CHARACTER_SET":
                    result = "字符集无效";
                    break;
                case "SYSTEM_ERROR":
                    result = "支付宝系统错误";
                    break;
                case "SESSION_TIMEOUT":
                    result = "Session超时";
                    break;
                case "ILLEGAL_TARGET_SERVICE":
                    result = "错误的target_service";
                    break;
                case "ILLEGAL_ACCESS_SWITCH_SYSTEM":
                    result = "partner不允许访问该类型的系统";
                    break;
                case "EXTERFACE_IS_CLOSED":
                    result = "接口已关闭";
                    break;
                // Returning an unlisted code as it is keeps the raw code visible in ReturnMsg and
                // in the result log.
                default:
                    result = error;
                    break;
            }

            return result;
        }
        #endregion


        #region 功能函数
        /// <summary>
        /// 调用接口处理交易流程
        /// </summary>
        /// <param name="request">请求</param>
        /// <param name="response">响应</param>
        /// <returns></returns>
        public static int PosPay_o2o_zfb(PosO2ORequest request, out PosO2OResponse response)
        {
            // Stays -1 unless a branch assigns a result.
            int result = -1;
            // Dispatch is case-insensitive, so "sale" and "SALE" both match. A null AppType throws
            // here, before any response is assigned, because this method has no try/catch.
            switch (request.Req_Work.AppType.ToUpper())
            {
                case "SALE":
                    // A null or empty BuyerCode selects the QR pre-order. Any other value is sent
                    // as the dynamic_id of a barcode payment. Example: AppType "Sale" with
                    // BuyerCode "" goes to PosPay_o2o_zfb_PreSale.
                    if (request.Req_Work.BuyerCode == null || request.Req_Work.BuyerCode == "")
                        result = PosPay_o2o_zfb_PreSale(request, out response);
                    else
                        result = PosPay_o2o_zfb_Sale(request, out response);
                    break;
                case "QUERY":
                    result = PosPay_o2o_zfb_Query(request, out response);
                    break;
                case "CANCEL":
                    result = PosPay_o2o_zfb_Cancel(request, out response);
                    break;
                case "REFUND":
                    result = PosPay_o2o_zfb_Refund(request,out response);
                    break;
                // An unknown type still returns a response object, so the caller can always read
                // ReturnMsg from it.
                default:
                    result = -1;
                    response = new PosO2OResponse();
                    response.ReturnMsg = "交易类型[AppType]错误";
                    break;
            }
            return result;
        }

        /// <summary>
        /// 支付宝预下单
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int PosPay_o2o_zfb_PreSale(PosO2ORequest request, out PosO2OResponse response)
        {
            //输入日志记录
            string inputLogMessage = "posId=" + request.Req_Work.PosId
                                     + " out_trade_no=" + request.Req_Work.OutTradeNo
                                     + " total_fee=" + request.Req_Work.TotalFee;
            // Logs the request before the gateway call. The response is assigned in
            // DoPosPay_o2o_zfb_PreSale before its try block, so reading ReturnMsg afterwards never
            // meets a null response.
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appPreSale, inputLogMessage);
            System.Diagnostics.Stopwatch st = new System.Diagnostics.Stopwatch();
            st.Start();

            // Timed by the stopwatch around it, so the figure logged includes signing, the network
            // exchange, parsing and QR rendering.
            int result = DoPosPay_o2o_zfb_PreSale(request, out response);

            st.Stop();
            // Whole milliseconds with a unit suffix, for example "1520ms", written together with
            // the result code and message.
            string mstime = st.ElapsedMilliseconds.ToString() + "ms";
            string resultMessage = "";
            resultMessage = response.ReturnMsg;
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appPreSale, mstime, result, resultMessage);

            return result;
        }

        /// <summary>
        ///  支付宝预下单
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private static int DoPosPay_o2o_zfb_PreSale(PosO2ORequest request, out PosO2OResponse response)
        {
            // Assigned before the try so every return path, the catch included, hands back an
            // object; RBytes stays null unless the QR image is produced.
            response = new PosO2OResponse();
            response.RBytes = null;

            //向支付宝接口发出请求
            string serverUrl = "https://mapi.alipay.com/gateway.do?";
            bool respFlag = false;
            string requestUrl = "";
            string responseString = "";
            try
            {
                //组装公共参数
                SortedDictionary<string, string> paraTemp = new SortedDictionary<string, string>();
                // SortedDictionary keeps the parameters ordered by key whatever the order of the
                // Add calls, and that order is how BuildRequestPara_zfb receives them. Add throws
                // on a repeated key, so each name may be added only once per request.
                paraTemp.Add("_input_charset", input_charset);
                paraTemp.Add("alipay_ca_request", "2");
                // body and subject both take Desc and both fall back to Config.Subject when Desc
                // is null or empty, so the two always carry the same text.
                if (request.Req_Work.Desc == null || request.Req_Work.Desc == "")
                {
                    paraTemp.Add("body", Config.Subject.Trim());
                }
                else
                {
                    paraTemp.Add("body", request.Req_Work.Desc);
                }
                paraTemp.Add("currency", "RMB");
                // Only an exactly empty ShopId drops STORE_TYPE and STORE_ID; a null ShopId still
                // takes this branch and yields an empty STORE_ID. Example: PosId "T01" and ShopId
                // "S9" give {"AGENT_ID":"…","TERMINAL_ID":"T01","STORE_TYPE":"1","STORE_ID":"S9"}.
                if (request.Req_Work.ShopId != "")
                {
                    paraTemp.Add("extend_params", "{\"AGENT_ID\":\"" + agentId + "\",\"TERMINAL_ID\":\"" + request.Req_Work.PosId + "\",\"STORE_TYPE\":\"1\",\"STORE_ID\":\"" + request.Req_Work.ShopId + "\"}");
                }
                else
                {
                    paraTemp.Add("extend_params", "{\"AGENT_ID\":\"" + agentId + "\",\"TERMINAL_ID\":\"" + request.Req_Work.PosId + "\"}");
                }
                paraTemp.Add("it_b_pay", "45m");
                // Only an exactly empty PersonId skips the two operator parameters; a null
                // PersonId still adds operator_id, with a null value.
                if (!"".Equals(request.Req_Work.PersonId))
                {
                    paraTemp.Add("operator_id", request.Req_Work.PersonId);
                    paraTemp.Add("operator_type", "1");
                }
                paraTemp.Add("out_trade_no", request.Req_Work.OutTradeNo);
                // A merchant id on the request overrides the configured partner id; seller_email
                // and the signing key below follow the same request-first, config-fallback
                // pattern.
                if (request.Req_Base.Mch_Id == null || request.Req_Base.Mch_Id == "")
                {
                    paraTemp.Add("partner", Config.ZfbPID.Trim());
                }
                else
                {
                    paraTemp.Add("partner", request.Req_Base.Mch_Id);
                }
                // QR_CODE_OFFLINE with the precreate service is what makes this a pre-order that
                // returns a QR code rather than a charge.
                paraTemp.Add("product_code", "QR_CODE_OFFLINE");
                paraTemp.Add("seller_id", "");
                if (request.Req_Base.Seller == null || request.Req_Base.Seller == "")
                {
                    paraTemp.Add("seller_email", Config.Seller_email.Trim());
                }
                else
                {
                    paraTemp.Add("seller_email", request.Req_Base.Seller);
                }
                paraTemp.Add("service", "alipay.acquire.precreate");
                paraTemp.Add("sign_type", sign_type);
                if (request.Req_Work.Desc == null || request.Req_Work.Desc == "")
                {
                    paraTemp.Add("subject", Config.Subject.Trim());
                }
                else
                {
                    paraTemp.Add("subject", request.Req_Work.Desc);
                }
                // TotalFee is sent as the string the request carries; it is not reformatted or
                // checked here.
                paraTemp.Add("total_fee", request.Req_Work.TotalFee);

                //采用动态秘钥
                string key = "";
                // A non-empty per-request key wins over Config.ZfbKEY. The key is passed only to
                // the signer and is never added to paraTemp itself.
                if (request.Req_Base.Key_o2o == null || request.Req_Base.Key_o2o == "")
                {
                    key = Config.ZfbKEY.Trim();
                }
                else
                {
                    key = request.Req_Base.Key_o2o;
                }
                Dictionary<string, string> sPara = new Dictionary<string, string>();
                //生成请求
                requestUrl = Core.CreateLinkString(BuildRequest.BuildRequestPara_zfb(paraTemp, sign_type, key, input_charset));
               
                // The signed parameters, joined by CreateLinkString, become the query string of
                // the fixed gateway endpoint.
                serverUrl = serverUrl + requestUrl;

                // The full URL with its signature, and afterwards the raw reply, are written to
                // the log, so each exchange can be seen exactly as sent and received.
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + serverUrl);
                //与服务端通讯
                responseString = Core.GetHttpServer(serverUrl, 60000, input_charset, out respFlag);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + responseString);

                // A failed exchange is not parsed; whatever text GetHttpServer returned is added
                // to the message as it is.
                if (!respFlag)
                {
                    response.ReturnMsg = "网络异常:" + responseString;
                    return -1;
                }

                PosO2OResponse_zfb responseZfb = new PosO2OResponse_zfb();
                analyzeXML(responseString, responseZfb);
                // is_success F is reported through analyzeError. Any other value, including none
                // at all, falls through to the result_code check.
                if ("F".Equals(responseZfb.Result))
                {

                    response.ReturnMsg = analyzeError(responseZfb.Error);
                    return -1;
                }
                // For a pre-order only SUCCESS counts. The message prefers display_message and
                // falls back to detail_error_des, which may itself be null.
                if (!"SUCCESS".Equals(responseZfb.Result_code))
                {
                    if (responseZfb.Display_message == null || responseZfb.Display_message == "")
                    {
                        response.ReturnMsg = responseZfb.Detail_error_des;
                    }
                    else
                    {
                        response.ReturnMsg = responseZfb.Display_message;
                    }
                    return -1;
                }
                
                // The QR content is kept as text in QrString and also drawn as an image of
                // picWidthHeight pixels with the shared encoder.
                response.QrString = responseZfb.Code_Url;
                response.RBytes = Core.makeTwoDimentionCode(responseZfb.Code_Url, picWidthHeight, BarCode);
                response.ReturnMsg = "交易成功";
                // ActTotalFee echoes the requested TotalFee, converted by StringToMoney, instead
                // of an amount from the reply. The discount fields are zero and the buyer,
                // transaction and state fields are empty.
                response.ActTotalFee = CommonUtils.StringToMoney(request.Req_Work.TotalFee);
                response.CouponFee = 0;
                response.CouponFee_Shop = 0;
                response.OutRefundNo = "";
                response.RefundId = "";
                response.OutTradeNo = responseZfb.Out_trade_no;
                response.TradeState = "";
                response.TransactionId = "";
                response.UserId = "";
                return 0;

            }
            catch (Exception ex)
            {
                // Any exception, whether from building parameters, parsing XML or drawing the QR
                // image, ends as -1 with the exception message.
                response.ReturnMsg = "异常：" + ex.Message.ToString();
                return -1;
            }
        }

        /// <summary>
        /// 支付宝刷卡交易
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int PosPay_o2o_zfb_Sale(PosO2ORequest request, out PosO2OResponse response)
        {
            //输入日志记录
            string inputLogMessage = "posId=" + request.Req_Work.PosId
                                     + " out_trade_no=" + request.Req_Work.OutTradeNo
                                     + " total_fee=" + request.Req_Work.TotalFee
                                     + " ShopId=" + request.Req_Work.ShopId
                                     + " PersonId=" + request.Req_Work.PersonId
                                     + " BuyerCode=" + request.Req_Work.BuyerCode;
            // Uses the same logging and timing pattern as the pre-sale; the input line also
            // records shop, operator and the scanned buyer code.
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, inputLogMessage);

            System.Diagnostics.Stopwatch st = new System.Diagnostics.Stopwatch();
            st.Start();
            // The out response is always assigned inside DoPosPay_o2o_zfb_Sale before any work, so
            // the result log below can read its message.
            int result = DoPosPay_o2o_zfb_Sale(request, out response);

            st.Stop();
            string mstime = st.ElapsedMilliseconds.ToString() + "ms";
            string resultMessage = "";
            resultMessage = response.ReturnMsg;
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, mstime, result, resultMessage);
            
            return result;
        }

        /// <summary>
        /// 实际执行支付宝刷卡交易
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private static int DoPosPay_o2o_zfb_Sale(PosO2ORequest request, out PosO2OResponse response)
        {
            // Assigned before the try, so every path, the catch included, returns an object. No QR
            // image is made on this path.
            response = new PosO2OResponse();            

            //向支付宝接口发出请求
            string serverUrl = "https://mapi.alipay.com/gateway.do?";
            bool respFlag = false;
            string requestUrl = "";
            string responseString = "";
            try
            {
                //组装公共参数
                SortedDictionary<string, string> paraTemp = new SortedDictionary<string, string>();
                paraTemp.Add("_input_charset", input_charset);
                paraTemp.Add("alipay_ca_request", "2");
                if (request.Req_Work.Desc == null || request.Req_Work.Desc == "")
                {
                    paraTemp.Add("body", Config.Subject.Trim());
                }
                else
                {
                    paraTemp.Add("body", request.Req_Work.Desc);
                }
                paraTemp.Add("currency", "RMB");
                // The scanned code goes out as dynamic_id of type bar_code. Together with
                // BARCODE_PAY_OFFLINE and the createandpay service below, this is what separates
                // the request from a pre-order.
                paraTemp.Add("dynamic_id", request.Req_Work.BuyerCode);
                paraTemp.Add("dynamic_id_type", "bar_code");
                if (request.Req_Work.ShopId != "")
                {
                    paraTemp.Add("extend_params", "{\"AGENT_ID\":\"" + agentId + "\",\"TERMINAL_ID\":\"" + request.Req_Work.PosId + "\",\"STORE_TYPE\":\"1\",\"STORE_ID\":\"" + request.Req_Work.ShopId + "\"}");
                }
                else
                {
                    paraTemp.Add("extend_params", "{\"AGENT_ID\":\"" + agentId + "\",\"TERMINAL_ID\":\"" + request.Req_Work.PosId + "\"}");
                }
                // Apart from the three barcode-specific parameters, the set matches the pre-sale,
                // including the extend_params and operator rules.
                paraTemp.Add("it_b_pay", "45m");
                if (!"".Equals(request.Req_Work.PersonId))
                {
                    paraTemp.Add("operator_id", request.Req_Work.PersonId);
                    paraTemp.Add("operator_type", "1");
                }
                paraTemp.Add("out_trade_no", request.Req_Work.OutTradeNo);
                if (request.Req_Base.Mch_Id == null || request.Req_Base.Mch_Id == "")
                {
                    paraTemp.Add("partner", Config.ZfbPID.Trim());
                }
                else
                {
                    paraTemp.Add("partner", request.Req_Base.Mch_Id);
                }
                paraTemp.Add("product_code", "BARCODE_PAY_OFFLINE");
                paraTemp.Add("seller_id", "");
                if (request.Req_Base.Seller == null || request.Req_Base.Seller == "")
                {
                    paraTemp.Add("seller_email", Config.Seller_email.Trim());
                }
                else
                {
                    paraTemp.Add("seller_email", request.Req_Base.Seller);
                }
                paraTemp.Add("service", "alipay.acquire.createandpay");
                paraTemp.Add("sign_type", sign_type);
                if (request.Req_Work.Desc == null || request.Req_Work.Desc == "")
                {
                    paraTemp.Add("subject", Config.Subject.Trim());
                }
                else
                {
                    paraTemp.Add("subject", request.Req_Work.Desc);
                }
                paraTemp.Add("total_fee", request.Req_Work.TotalFee);

                //采用动态秘钥
                string key = "";
                if (request.Req_Base.Key_o2o == null || request.Req_Base.Key_o2o == "")
                {
                    key = Config.ZfbKEY.Trim();
                }
                else
                {
                    key = request.Req_Base.Key_o2o;
                }
                Dictionary<string, string> sPara = new Dictionary<string, string>();
                //生成请求
                requestUrl = Core.CreateLinkString(BuildRequest.BuildRequestPara_zfb(paraTemp, sign_type, key, input_charset));
               
                serverUrl = serverUrl + requestUrl;
                
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + serverUrl);
                //与服务端通讯
                responseString = Core.GetHttpServer(serverUrl, 60000, input_charset, out respFlag);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + responseString);

                // A failed exchange returns -1 without parsing, even if a payment may already have
                // been attempted.
                if (!respFlag)
                {
                    response.ReturnMsg = "网络异常:" + responseString;
                    return -1;
                }

                PosO2OResponse_zfb responseZfb = new PosO2OResponse_zfb();
                analyzeXML(responseString, responseZfb);
                if ("F".Equals(responseZfb.Result))
                {

                    response.ReturnMsg = analyzeError(responseZfb.Error);
                    return -1;
                }
                // These three result codes are treated as pending. They return 1 with the
                // awaiting-payment message, a value distinct from both success (0) and failure
                // (-1).
                if ("ORDER_SUCCESS_PAY_FAIL".Equals(responseZfb.Result_code) || "ORDER_SUCCESS_PAY_INPROCESS".Equals(responseZfb.Result_code) || "UNKNOWN".Equals(responseZfb.Result_code))
                {
                    response.ReturnMsg = "等待付款中";                       
                    return 1;
                }
                // Only ORDER_SUCCESS_PAY_SUCCESS goes on to success. Any other code is a failure,
                // reported with display_message or else detail_error_des.
                if (!"ORDER_SUCCESS_PAY_SUCCESS".Equals(responseZfb.Result_code))
                {
                    if (responseZfb.Display_message == null || responseZfb.Display_message == "")
                    {
                        response.ReturnMsg = responseZfb.Detail_error_des;
                    }
                    else
                    {
                        response.ReturnMsg = responseZfb.Display_message;
                    }
                    return -1;
                }
                response.ReturnMsg = "交易成功";
                // Sorts the fund list into three amounts by ChannelId: "10" or "90" sets
                // ActTotalFee, "102" or "104" adds to CouponFee_Shop, and anything else adds to
                // CouponFee. Example: (10, 9.50), (102, 0.50), (30, 0.20) give 9.50, 0.50 and
                // 0.20. ActTotalFee is assigned rather than added, so the last matching entry
                // stands. An empty list leaves all three at their initial values.
                for (int i = 0; i <= (responseZfb.fundList.Count) - 1; i++)
                {
                    if (responseZfb.fundList[i].ChannelId == "10" || responseZfb.fundList[i].ChannelId == "90")
                    {
                        response.ActTotalFee = responseZfb.fundList[i].Amount;
                    }
                    else if (responseZfb.fundList[i].ChannelId == "102" || responseZfb.fundList[i].ChannelId == "104")
                    {
                        response.CouponFee_Shop = response.CouponFee_Shop + responseZfb.fundList[i].Amount;
                    }
                    else
                    {
                        response.CouponFee = response.CouponFee + responseZfb.fundList[i].Amount;
                    }
                }
                response.OutRefundNo = "";
                response.RefundId = "";
                response.OutTradeNo = responseZfb.Out_trade_no;
                // Trade_status is copied raw here, unlike the query path, which replaces it with a
                // translated label.
                response.TradeState = responseZfb.Trade_status;
                response.TransactionId = responseZfb.Trade_no;
                response.UserId = responseZfb.Buyer_user_id;
                return 0;
            }
            catch (Exception ex)
            {
                // An exception, including one from XML parsing after a completed exchange, is
                // reported only as -1 with its message.
                response.ReturnMsg = "异常:" + ex.Message.ToString();
                return -1;
            }
        }

        /// <summary>
        /// 支付宝查询
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int PosPay_o2o_zfb_Query(PosO2ORequest request, out PosO2OResponse response)
        {
            //输入日志记录
            string inputLogMessage = "posId=" + request.Req_Work.PosId + " out_trade_no=" + request.Req_Work.OutTradeNo;
            // The query input log records only the terminal and the order number, the two values
            // the query depends on.
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appQuery, inputLogMessage);
            System.Diagnostics.Stopwatch st = new System.Diagnostics.Stopwatch();
            st.Start();

            // Timed and logged like the other operations; the return code passes through
            // unchanged.
            int result = DoPosPay_o2o_zfb_Query(request, out response);

            st.Stop();
            string mstime = st.ElapsedMilliseconds.ToString() + "ms";
            string resultMessage = "";
            resultMessage = response.ReturnMsg;
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appQuery, mstime, result, resultMessage);

            return result;
        }

        /// <summary>
        /// 支付宝查询
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private static int DoPosPay_o2o_zfb_Query(PosO2ORequest request, out PosO2OResponse response)
        {
            // Assigned before the try so the caller always receives an object.
            response = new PosO2OResponse();

            //向支付宝接口发出请求
            string serverUrl = "https://mapi.alipay.com/gateway.do?";
            bool respFlag = false;
            string requestUrl = "";
            string responseString = "";
            try
            {
                //组装公共参数
                SortedDictionary<string, string> paraTemp = new SortedDictionary<string, string>();
                paraTemp.Add("_input_charset", input_charset);
                paraTemp.Add("alipay_ca_request", "2");
                // The order is identified to the gateway by out_trade_no from the request.
                paraTemp.Add("out_trade_no", request.Req_Work.OutTradeNo);
                if (request.Req_Base.Mch_Id == null || request.Req_Base.Mch_Id == "")
                {
                    paraTemp.Add("partner", Config.ZfbPID.Trim());
                }
                else
                {
                    paraTemp.Add("partner", request.Req_Base.Mch_Id);
                }
                paraTemp.Add("service", "alipay.acquire.query");
                paraTemp.Add("sign_type", sign_type);
                paraTemp.Add("trade_no", "");

                //采用动态秘钥
                string key = "";
                if (request.Req_Base.Key_o2o == null || request.Req_Base.Key_o2o == "")
                {
                    key = Config.ZfbKEY.Trim();
                }
                else
                {
                    key = request.Req_Base.Key_o2o;
                }
                Dictionary<string, string> sPara = new Dictionary<string, string>();
                //生成请求
                requestUrl = Core.CreateLinkString(BuildRequest.BuildRequestPara_zfb(paraTemp, sign_type, key, input_charset));
                
                serverUrl = serverUrl + requestUrl;
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + serverUrl);
                //与服务端通讯
                responseString = Core.GetHttpServer(serverUrl, 60000, input_charset, out respFlag);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + responseString);

                if (!respFlag)
                {
                    response.ReturnMsg = "网络异常:" + responseString;
                    return -1;
                }

                PosO2OResponse_zfb responseZfb = new PosO2OResponse_zfb();
                analyzeXML(responseString, responseZfb);
                // Rejections are reported through analyzeError, exactly as in the payment paths.
                if ("F".Equals(responseZfb.Result))
                {

                    response.ReturnMsg = analyzeError(responseZfb.Error);
                    return -1;
                }
                // Only SUCCESS is accepted here; whether the order is actually paid is decided
                // later from trade_status.
                if (!"SUCCESS".Equals(responseZfb.Result_code))
                {
                    if (responseZfb.Display_message == null || responseZfb.Display_message == "")
                    {
                        response.ReturnMsg = responseZfb.Detail_error_des;
                    }
                    else
                    {
                        response.ReturnMsg = responseZfb.Display_message;
                    }
                    return -1;
                }
                response.ReturnMsg = "查询成功";
                // Uses the same channel split and assignment rules as the barcode sale, applied to
                // the fund list of the queried order.
                for (int i = 0; i <= (responseZfb.fundList.Count) - 1; i++)
                {
                    if (responseZfb.fundList[i].ChannelId == "10" || responseZfb.fundList[i].ChannelId == "90")
                    {
                        response.ActTotalFee = responseZfb.fundList[i].Amount;
                    }
                    else if (responseZfb.fundList[i].ChannelId == "102" || responseZfb.fundList[i].ChannelId == "104")
                    {
                        response.CouponFee_Shop = response.CouponFee_Shop + responseZfb.fundList[i].Amount;
                    }
                    else
                    {
                        response.CouponFee = response.CouponFee + responseZfb.fundList[i].Amount;
                    }
                }
                response.OutRefundNo = "";
                response.RefundId = "";
                response.OutTradeNo = responseZfb.Out_trade_no;
                response.TradeState = responseZfb.Trade_status;
                response.TransactionId = responseZfb.Trade_no;
                response.UserId = responseZfb.Buyer_user_id;
                // Replaces the raw state with a Chinese label. A return of 0 therefore covers
                // waiting, closed and finished orders alike, so the caller must read TradeState,
                // not just the code. Example: TRADE_SUCCESS becomes 支付成功 and the result is 0. An
                // unlisted or missing state returns -1 with 交易状态不明[...] even though the other
                // fields are filled; a missing one shows as empty brackets.
                switch (response.TradeState)
                {
                        case "WAIT_BUYER_PAY":
                            response.TradeState = "等待付款中";
                            break;
                        case "TRADE_CLOSED":
                            response.TradeState = "交易已关闭";
                            break;
                        case "TRADE_SUCCESS":
                            response.TradeState = "支付成功";
                            break;
                        case "TRADE_PENDING":
                            response.TradeState = "买家付款完成，等待卖家收款";
                            break;
                        case "TRADE_FINISHED":
                            response.TradeState = "交易已结束";
                            break;
                        default:
                            response.ReturnMsg = "交易状态不明["+response.TradeState+"]";
                            return -1;
                }

                return 0;
            }
            catch (Exception ex)
            {
                response.ReturnMsg = "异常:" + ex.Message.ToString();
                return -1;
            }
        }

        /// <summary>
        /// 支付宝退货
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int PosPay_o2o_zfb_Refund(PosO2ORequest request, out PosO2OResponse response)
        {
            //输入日志记录
            string inputLogMessage = "posId=" + request.Req_Work.PosId
                                     + " OutTradeNo_Old=" + request.Req_Work.OutTradeNo_Old
                                     + " OutRefundNo=" + request.Req_Work.OutTradeNo
                                     + " RefundAmt=" + request.Req_Work.TotalFee
                                     + " PersonId=" + request.Req_Work.PersonId;
            // For refunds, OutTradeNo carries this refund's own request number and OutTradeNo_Old
            // the original order. TotalFee is the refund amount, which is why the log labels
            // differ from the field names.
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appRefund, inputLogMessage);

            System.Diagnostics.Stopwatch st = new System.Diagnostics.Stopwatch();
            st.Start();
            // The response comes from DoPosPay_o2o_zfb_Refund, which assigns it before doing any
            // work.
            int result = DoPosPay_o2o_zfb_Refund(request, out response);

            st.Stop();
            string mstime = st.ElapsedMilliseconds.ToString() + "ms";
            string resultMessage = "";
            resultMessage = response.ReturnMsg;
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appRefund, mstime, result, resultMessage);

            return result;
        }

        /// <summary>
        /// 支付宝退货
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private static int DoPosPay_o2o_zfb_Refund(PosO2ORequest request, out PosO2OResponse response)
        {
            // Assigned before the try so every path, the catch included, hands back an object.
            response = new PosO2OResponse();

            //向支付宝接口发出请求
            string serverUrl = "https://mapi.alipay.com/gateway.do?";
            bool respFlag = false;
            string requestUrl = "";
            string responseString = "";
            try
            {
                //组装公共参数
                SortedDictionary<string, string> paraTemp = new SortedDictionary<string, string>();
                paraTemp.Add("_input_charset", input_charset);
                paraTemp.Add("alipay_ca_request", "2");
                // Uses the same empty-string rule for operator fields as the payment paths.
                if (!"".Equals(request.Req_Work.PersonId))
                {
                    paraTemp.Add("operator_id", request.Req_Work.PersonId);
                    paraTemp.Add("operator_type", "1");
                }
                // out_request_no identifies this refund and out_trade_no the order being refunded;
                // on success the same OutTradeNo is returned as OutRefundNo.
                paraTemp.Add("out_request_no", request.Req_Work.OutTradeNo);
                paraTemp.Add("out_trade_no", request.Req_Work.OutTradeNo_Old);
                if (request.Req_Base.Mch_Id == null || request.Req_Base.Mch_Id == "")
                {
                    paraTemp.Add("partner", Config.ZfbPID.Trim());
                }
                else
                {
                    paraTemp.Add("partner", request.Req_Base.Mch_Id);
                }
                // The order of Add calls has no effect: the SortedDictionary still places
                // refund_amount and refund_reason before service when it is enumerated for
                // signing.
                paraTemp.Add("service", "alipay.acquire.refund");
                paraTemp.Add("refund_amount", request.Req_Work.TotalFee);
                paraTemp.Add("refund_reason", ""); 
                paraTemp.Add("sign_type", sign_type);
                paraTemp.Add("trade_no", "");

                //采用动态秘钥
                string key = "";
                if (request.Req_Base.Key_o2o == null || request.Req_Base.Key_o2o == "")
                {
                    key = Config.ZfbKEY.Trim();
                }
                else
                {
                    key = request.Req_Base.Key_o2o;
                }
                Dictionary<string, string> sPara = new Dictionary<string, string>();
                //生成请求
                requestUrl = Core.CreateLinkString(BuildRequest.BuildRequestPara_zfb(paraTemp, sign_type, key, input_charset));
                
                serverUrl = serverUrl + requestUrl;
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + serverUrl);
                //与服务端通讯
                responseString = Core.GetHttpServer(serverUrl, 60000, input_charset, out respFlag);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + responseString);
                // As in the other operations, a failed exchange ends the call before any parsing.
                if (!respFlag)
                {
                    response.ReturnMsg = "网络异常:" + responseString;
                    return -1;
                }

                PosO2OResponse_zfb responseZfb = new PosO2OResponse_zfb();
                // The refund parser is used so that refund_detail_item_list, not fund_bill_list,
                // fills fundList.
                analyzeRefundXML(responseString, responseZfb);
                if ("F".Equals(responseZfb.Result))
                {

                    response.ReturnMsg = analyzeError(responseZfb.Error);
                    return -1;
                }
                // For refunds only SUCCESS counts, with the same message fallback as elsewhere.
                if (!"SUCCESS".Equals(responseZfb.Result_code))
                {
                    if (responseZfb.Display_message == null || responseZfb.Display_message == "")
                    {
                        response.ReturnMsg = responseZfb.Detail_error_des;
                    }
                    else
                    {
                        response.ReturnMsg = responseZfb.Display_message;
                    }
                    return -1;
                }
                response.ReturnMsg = "退款成功";
                // Refund items are sorted by channel name: ALIPAYACCOUNT and FINANCEACCOUNT add to
                // ActTotalFee, MDISCOUNT and MCOUPON add to CouponFee_Shop, and the rest add to
                // CouponFee. All three amounts accumulate here. Example: (ALIPAYACCOUNT, 5.00),
                // (FINANCEACCOUNT, 2.00), (MCOUPON, 1.00) give ActTotalFee 7.00 and CouponFee_Shop
                // 1.00.
                for (int i = 0; i <= (responseZfb.fundList.Count) - 1; i++)
                {
                    if (responseZfb.fundList[i].ChannelId == "ALIPAYACCOUNT" || responseZfb.fundList[i].ChannelId == "FINANCEACCOUNT")
                    {
                        response.ActTotalFee = response.ActTotalFee + responseZfb.fundList[i].Amount;
                    }
                    else if (responseZfb.fundList[i].ChannelId == "MDISCOUNT" || responseZfb.fundList[i].ChannelId == "MCOUPON")
                    {
                        response.CouponFee_Shop = response.CouponFee_Shop + responseZfb.fundList[i].Amount;
                    }
                    else
                    {
                        response.CouponFee = response.CouponFee + responseZfb.fundList[i].Amount;
                    }
                }
                // The refund is identified to the caller by its own request number; RefundId stays
                // empty.
                response.OutRefundNo = request.Req_Work.OutTradeNo;
                response.RefundId = "";
                response.OutTradeNo = responseZfb.Out_trade_no;
                response.TradeState = responseZfb.Trade_status;
                response.TransactionId = responseZfb.Trade_no;
                response.UserId = responseZfb.Buyer_user_id;
                return 0;
            }
            catch (Exception ex)
            {
                response.ReturnMsg = "异常:" + ex.Message.ToString();
                return -1;
            }
        }

        /// <summary>
        /// 支付宝撤销
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int PosPay_o2o_zfb_Cancel(PosO2ORequest request, out PosO2OResponse response)
        {
            //输入日志记录
            string inputLogMessage = "posId=" + request.Req_Work.PosId + " out_trade_no=" + request.Req_Work.OutTradeNo;
            // Cancel is logged with the terminal and order number only.
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appCancel, inputLogMessage);
            System.Diagnostics.Stopwatch st = new System.Diagnostics.Stopwatch();
            st.Start();

            // As with the other operations, the response is assigned inside the Do… method before
            // any work, so the message read below exists.
            int result = DoPosPay_o2o_zfb_Cancel(request, out response);

            st.Stop();
            string mstime = st.ElapsedMilliseconds.ToString() + "ms";
            string resultMessage = "";
            resultMessage = response.ReturnMsg;
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appCancel, mstime, result, resultMessage);

            return result;
        }

        /// <summary>
        /// 支付宝撤销
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private static int DoPosPay_o2o_zfb_Cancel(PosO2ORequest request, out PosO2OResponse response)
        {
            // Assigned before the try so every path, the catch included, hands back an object.
            response = new PosO2OResponse();

            //向支付宝接口发出请求
            string serverUrl = "https://mapi.alipay.com/gateway.do?";
            bool respFlag = false;
            string requestUrl = "";
            string responseString = "";
            try
            {
                //组装公共参数
                SortedDictionary<string, string> paraTemp = new SortedDictionary<string, string>();
                paraTemp.Add("_input_charset", input_charset);
                paraTemp.Add("alipay_ca_request", "2");
                // A cancel names the order by out_trade_no only and carries no amount.
                paraTemp.Add("out_trade_no", request.Req_Work.OutTradeNo);
                if (request.Req_Base.Mch_Id == null || request.Req_Base.Mch_Id == "")
                {
                    paraTemp.Add("partner", Config.ZfbPID.Trim());
                }
                else
                {
                    paraTemp.Add("partner", request.Req_Base.Mch_Id);
                }
                paraTemp.Add("service", "alipay.acquire.cancel");
                paraTemp.Add("sign_type", sign_type);
                paraTemp.Add("trade_no", "");

                //采用动态秘钥
                string key = "";
                if (request.Req_Base.Key_o2o == null || request.Req_Base.Key_o2o == "")
                {
                    key = Config.ZfbKEY.Trim();
                }
                else
                {
                    key = request.Req_Base.Key_o2o;
                }
                Dictionary<string, string> sPara = new Dictionary<string, string>();
                //生成请求
                requestUrl = Core.CreateLinkString(BuildRequest.BuildRequestPara_zfb(paraTemp, sign_type, key, input_charset));
                
                serverUrl = serverUrl + requestUrl;
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + serverUrl);
                //与服务端通讯
                responseString = Core.GetHttpServer(serverUrl, 60000, input_charset, out respFlag);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + responseString);

                // A failed exchange ends the call before any parsing.
                if (!respFlag)
                {
                    response.ReturnMsg = "网络异常:" + responseString;
                    return -1;
                }

                PosO2OResponse_zfb responseZfb = new PosO2OResponse_zfb();
                // analyzeRefundXML is used because it is the parser that fills Retry_flag, which
                // is checked below.
                analyzeRefundXML(responseString, responseZfb);
                if ("F".Equals(responseZfb.Result))
                {

                    response.ReturnMsg = analyzeError(responseZfb.Error);
                    return -1;
                }
                // A cancel must first report SUCCESS, with the same message fallback as the other
                // operations.
                if (!"SUCCESS".Equals(responseZfb.Result_code))
                {
                    if (responseZfb.Display_message == null || responseZfb.Display_message == "")
                    {
                        response.ReturnMsg = responseZfb.Detail_error_des;
                    }
                    else
                    {
                        response.ReturnMsg = responseZfb.Display_message;
                    }
                    return -1;
                }
                // Even after SUCCESS, a retry_flag of Y, in any case, is reported as a failure
                // that asks the operator to retry.
                if (responseZfb.Retry_flag.ToUpper() == "Y")
                {
                    response.ReturnMsg = "撤销失败,请重试";
                    return -1;
                }
                response.ReturnMsg = "撤销成功";
                // The three amount fields are zeroed rather than read from the reply; only the
                // identifiers and the raw state are copied.
                response.ActTotalFee = 0;
                response.CouponFee_Shop = 0;
                response.CouponFee = 0;
                response.OutRefundNo = "";
                response.RefundId = "";
                response.OutTradeNo = responseZfb.Out_trade_no;
                response.TradeState = responseZfb.Trade_status;
                response.TransactionId = responseZfb.Trade_no;
                response.UserId = responseZfb.Buyer_user_id;
                return 0;
            }
            catch (Exception ex)
            {
                // Any exception during building, sending or parsing ends as -1 with the exception
                // message.
                response.ReturnMsg = "异常:" + ex.Message.ToString();
                return -1;
            }
        }
        #endregion
    }
}
