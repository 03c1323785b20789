/*
 * Serves POS payment requests against the Alipay open-platform gateway. PosPay_o2o_zfb_v2
 * dispatches on AppType to one of seven operations: a QR precreate (a SALE without a buyer code),
 * a barcode pay, a query, a cancel, a refund, a configuration fetch or a daily bill download. Most
 * public entry points log the input, time a private worker and log its code and ReturnMsg. Each
 * gateway worker builds the biz_content JSON by hand, picks keys from configuration or from the
 * request, calls the SDK and maps the reply onto PosO2OResponse. Charset, sign type, QR size,
 * barcode generator and agent id are static, set once and shared.
 */
using System;
using System.IO;
using System.Web;
using System.Xml;
using System.Net;
using System.Text;
using System.Configuration;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using PosProcLibrary.Utils;
using PosProcLibrary.Data;
using Aop.Api;
using Aop.Api.Request;
using Aop.Api.Response;

namespace PosProcLibrary.Proc
{
    public class O2OSaleProc_zfb_v2
    {
        /// <summary>
        /// Application tags written into the input and return logs so that each operation's entries
        /// can be told apart; the configuration fetch logs under the appSale tag as well.
        /// </summary>
        private const string appSale = "ZFB2Sale";
        private const string appPreSale = "ZFB2PreSale";
        private const string appQuery = "ZFB2Query";
        private const string appRefund = "ZFB2Refund";
        private const string appCancel = "ZFB2Cancel";

        /// <summary>
        /// Charset handed to every DefaultAopClient. The static constructor loads it from Config,
        /// trimmed and upper-cased, so the empty initial value is only seen before that constructor
        /// has run.
        /// </summary>
        private static string input_charset = "";  //1:交易请求支付宝的编码格式
        /// <summary>
        /// Signature type passed to every DefaultAopClient and written into several log lines. The
        /// static constructor assigns it twice, and the second value is the one that stays.
        /// </summary>
        private static string sign_type = "";      //2:签名方式 
        /// <summary>
        /// Side length passed to Core.makeTwoDimentionCode when the precreate QR picture is
        /// rendered. It defaults to 100, and a configured value of 0 is turned back into 100.
        /// </summary>
        private static int picWidthHeight = 100;   //3:二维码图片宽度、高度

        /// <summary>
        /// Single QR-code generator shared by every precreate call. It is created once in the
        /// static constructor with its type set to QRCode, then passed to Core.makeTwoDimentionCode
        /// together with the code text.
        /// </summary>
        public static System.DotNetBarcode BarCode;

        /// <summary>
        /// Service-provider id written into extend_params.sys_service_provider_id of the precreate
        /// and barcode-pay bodies. It is appended without JsonText, so it must not contain quotes
        /// or backslashes.
        /// </summary>
        private static string agentId = "<SYS_SERVICE_PROVIDER_PID>";  //	系统商pid

        /// <summary>
        /// Runs once before any member of the class is used. Every worker reads input_charset,
        /// sign_type, picWidthHeight and BarCode without checking them, so a new shared setting
        /// that the workers depend on belongs here too.
        /// </summary>
        static O2OSaleProc_zfb_v2()
        {
            // Trim and ToUpper run on the Config values directly, so a null Config value would
            // make type initialisation fail, and every later call into this class would then throw
            // TypeInitializationException.
            input_charset = Config.Input_charset_Utf8.Trim().ToUpper();
            sign_type = Config.Sign_type_Rsa.Trim().ToUpper();
            // This replaces the Config value read just above, so the CONFIG_ZFB2_SIGN app setting
            // decides the signing type, taken as written without trimming or upper-casing. A
            // missing key makes the AppSettings indexer return null.
            sign_type = ConfigurationManager.AppSettings[CommonUtils.CONFIG_ZFB2_SIGN];
            picWidthHeight = Config.PicWidthHeight;
            // Zero means that no QR size was configured, so the default of 100 is restored.
            if (picWidthHeight == 0)
            {
                picWidthHeight = 100;
            }
            //取码
            BarCode = new System.DotNetBarcode();
            // The generator is configured for QR output once here; callers only hand it text and a
            // size.
            BarCode.Type = System.DotNetBarcode.Types.QRCode;
            agentId = "<SYS_SERVICE_PROVIDER_PID>";
        }

        #region 分析支付宝返回的XML
        /// <summary>
        /// Fills a PosO2OResponse_zfb from an XML reply whose payload sits under
        /// /alipay/response/alipay. A forward-only XmlTextReader first copies the text of
        /// recognised elements, then an XmlDocument pass gathers the fund_bill_list entries into
        /// fundList. Both passes parse the same string, so malformed XML throws in the first pass
        /// that meets the error, and the exception goes to the caller.
        /// </summary>
        private static void analyzeXML(string xmlString, PosO2OResponse_zfb response)
        {
            // This constructor overload takes the XML text itself as document content, not a file
            // name or URL.
            XmlTextReader reader = new XmlTextReader(xmlString, XmlNodeType.Document, null);
            while (reader.Read())
            {
                // Only element start nodes are examined. For a recognised name, the extra Read()
                // moves onto the node after the start tag, normally its text, and the outer loop
                // then continues from there.
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "is_success":
                            // The first six cases copy the following node's Value whenever it is
                            // non-empty, without checking its node type. The cases from
                            // buyer_user_id onward also require a Text node, so an empty element
                            // such as <trade_no/> leaves that field unchanged. An element that
                            // appears twice keeps its last non-empty value.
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
                        // qr_code carries the text the customer scans; it is stored as Code_Url,
                        // the same field the precreate worker turns into a picture.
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
                            if (reader.NodeType == XmlNodeType.Text && reader.Value != "")
                            {
                                response.Buyer_user_id = reader.Value;
                            }
                            break;
                        case "trade_no":
                            reader.Read();
                            if (reader.NodeType == XmlNodeType.Text && reader.Value != "")
                            {
                                response.Trade_no = reader.Value;
                            }
                            break;
                        case "trade_status":
                            reader.Read();
                            if (reader.NodeType == XmlNodeType.Text && reader.Value != "")
                            {
                                response.Trade_status = reader.Value;
                            }
                            break;
                        case "display_message":
                            reader.Read();
                            if (reader.NodeType == XmlNodeType.Text && reader.Value != "")
                            {
                                response.Display_message = reader.Value;
                            }
                            break;
                    }
                }
            }
            reader.Close();

            //取支付方式明细
            XmlDocument xmldoc = new XmlDocument();
            // The DOM pass parses the whole string again because the channel list is selected by
            // XPath, which the streaming reader cannot do.
            xmldoc.LoadXml(xmlString);
            // The absolute XPath matches only the nested alipay/response/alipay layout. A reply
            // without fund_bill_list leaves fundList as it was.
            XmlNode listNode = xmldoc.DocumentElement.SelectSingleNode("/alipay/response/alipay/fund_bill_list");
            if (listNode != null)
            {
                foreach (XmlNode bNode in listNode.ChildNodes)
                {
                    ChannelItem item = new ChannelItem();
                    // Each child must contain amount and fund_channel. If either is missing,
                    // SelectSingleNode returns null and the InnerText access below throws, which
                    // aborts the parse after the scalar fields have already been filled.
                    XmlNode amountNode = bNode.SelectSingleNode("amount");
                    XmlNode channelIdNode = bNode.SelectSingleNode("fund_channel");
                    // For example, a child with amount 8.00 and fund_channel ALIPAYACCOUNT becomes
                    // a ChannelItem of 8.00 on that channel, appended after any items already in
                    // fundList.
                    item.Amount = CommonUtils.StringToMoney(amountNode.InnerText);
                    item.ChannelId = channelIdNode.InnerText;
                    response.fundList.Add(item);
                }
            }
        }



        /// <summary>
        /// Refund counterpart of analyzeXML. It runs the same two-pass parse, also copies
        /// fund_change, refund_fee and retry_flag, and reads channel entries from
        /// refund_detail_item_list instead of fund_bill_list. The same node-type rules and
        /// missing-child behaviour apply.
        /// </summary>
        private static void analyzeRefundXML(string xmlString, PosO2OResponse_zfb response)
        {
            XmlTextReader reader = new XmlTextReader(xmlString, XmlNodeType.Document, null);
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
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
                            if (reader.NodeType == XmlNodeType.Text && reader.Value != "")
                            {
                                response.Buyer_user_id = reader.Value;
                            }
                            break;
                        case "trade_no":
                            reader.Read();
                            if (reader.NodeType == XmlNodeType.Text && reader.Value != "")
                            {
                                response.Trade_no = reader.Value;
                            }
                            break;
                        case "trade_status":
                            reader.Read();
                            if (reader.NodeType == XmlNodeType.Text && reader.Value != "")
                            {
                                response.Trade_status = reader.Value;
                            }
                            break;
                        // fund_change is copied as plain text; this parser does not interpret Y or
                        // N.
                        case "fund_change":
                            reader.Read();
                            if (reader.NodeType == XmlNodeType.Text && reader.Value != "")
                            {
                                response.Fund_change = reader.Value;
                            }
                            break;
                        // refund_fee is stored as the text the gateway sent, with no conversion to
                        // money.
                        case "refund_fee":
                            reader.Read();
                            if (reader.NodeType == XmlNodeType.Text && reader.Value != "")
                            {
                                response.Refund_fee = reader.Value;
                            }
                            break;
                        case "retry_flag":
                            reader.Read();
                            if (reader.NodeType == XmlNodeType.Text && reader.Value != "")
                            {
                                response.Retry_flag = reader.Value;
                            }
                            break;
                        case "display_message":
                            reader.Read();
                            if (reader.NodeType == XmlNodeType.Text && reader.Value != "")
                            {
                                response.Display_message = reader.Value;
                            }
                            break;
                    }
                }
            }
            reader.Close();

            //取支付方式明细
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xmlString);
            // Refund channel details live in refund_detail_item_list. Each child adds its amount
            // and fund_channel to fundList exactly as in the payment parser.
            XmlNode listNode = xmldoc.DocumentElement.SelectSingleNode("/alipay/response/alipay/refund_detail_item_list");
            if (listNode != null)
            {
                foreach (XmlNode bNode in listNode.ChildNodes)
                {
                    ChannelItem item = new ChannelItem();
                    XmlNode amountNode = bNode.SelectSingleNode("amount");
                    XmlNode channelIdNode = bNode.SelectSingleNode("fund_channel");
                    item.Amount = CommonUtils.StringToMoney(amountNode.InnerText);
                    item.ChannelId = channelIdNode.InnerText;
                    response.fundList.Add(item);
                }
            }
        }
        #endregion

        #region 分析返回的错误
        /// <summary>
        /// Turns a gateway error code into a Chinese description for display. Matching is exact and
        /// case-sensitive, so illegal_sign is not translated. Any code not listed, and a null code,
        /// fall through to the default and come back unchanged.
        /// </summary>
        private static string analyzeError(string error)
        {
            string desc = "";
            switch (error)
            {
                case "ILLEGAL_SIGN":
                    desc = "签名不正确";
                    break;
                case "ILLEGAL_DYN_MD5_KEY":
                    desc = "动态秘钥信息错误";
                    break;
                case "ILLEGAL_ENCRYPT":
                    desc = "加密不正确";
                    break;
                case "ILLEGAL_ARGUMENT":
                    desc = "参数不正确";
                    break;
                case "ILLEGAL_SERVICE":
                    desc = "Service参数不正确";
                    break;
                case "ILLEGAL_USER":
                    desc = "用户ID不正确";
                    break;
                case "ILLEGAL_PARTNER":
                    desc = "合作伙伴ID不正确";
                    break;
                case "ILLEGAL_EXTERFACE":
                    desc = "接口配置不正确";
                    break;
                case "ILLEGAL_PARTNER_EXTERFACE":
                    desc = "合作伙伴接口信息不正确";
                    break;
                case "ILLEGAL_SECURITY_PROFILE":
                    desc = "未找到匹配的秘钥配置";
                    break;
                case "ILLEGAL_AGENT":
                    desc = "代理ID不正确";
                    break;
                case "ILLEGAL_SIGN_TYPE":
                    desc = "签名类型不正确";
                    break;
                case "ILLEGAL_CHARSET":
                    desc = "字符集不合法";
                    break;
                case "HAS_NO_PRIVILEGE":
                    desc = "无权访问";
                    break;
                case "INVALID_CHARACTER_SET":
                    desc = "字符集无效";
                    break;
                case "SYSTEM_ERROR":
                    desc = "支付宝系统错误";
                    break;
                case "SESSION_TIMEOUT":
                    desc = "Session超时";
                    break;
                case "ILLEGAL_TARGET_SERVICE":
                    desc = "错误的target_service";
                    break;
                case "ILLEGAL_ACCESS_SWITCH_SYSTEM":
                    desc = "partner不允许访问该类型的系统";
                    break;
                case "EXTERFACE_IS_CLOSED":
                    desc = "接口已关闭";
                    break;
                // Unknown codes pass through, so for example TRADE_NOT_EXIST is returned as
                // TRADE_NOT_EXIST rather than as an empty string.
                default:
                    desc = error;
                    break;
            }
            return desc;
        }
        #endregion

        /// <summary>
        /// Entry point for every operation of this class. It may rewrite TotalFee and TotalFee_Old
        /// on the request, then chooses a worker from AppType. The chosen worker assigns response,
        /// and the integer it returns is passed straight back to the caller.
        /// </summary>
        public static int PosPay_o2o_zfb_v2(PosO2ORequest request, out PosO2OResponse response)
        {
            // Every branch of the switch overwrites this value, so -1 is set again explicitly for
            // an unknown AppType.
            int res = -1;

            string successFlag = "[支付宝2]";
            // AppType is upper-cased here and again in the switch, so a null AppType throws at
            // this point, before any worker runs and outside any try block.
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, successFlag + "<2.1>开始处理: 操作类型:" + request.Req_Work.AppType.ToUpper());

            // Param3 equal to THC (exact case here) marks amounts that arrive scaled by 100. Both
            // amounts are divided and written back into the request, so every later step sees the
            // divided value, including the logs, the JSON body and refund_amount.
            if (!string.IsNullOrEmpty(request.Req_Work.Param3))
            {
                if (request.Req_Work.Param3.Equals("THC"))
                {
                    if (!string.IsNullOrEmpty(request.Req_Work.TotalFee))
                    {
                        // For example, TotalFee 1234 becomes 12.34 and 1230 becomes 12.3, because
                        // double.ToString drops trailing zeros. An empty amount is left as it is.
                        request.Req_Work.TotalFee = (CommonUtils.StringToDouble(request.Req_Work.TotalFee) / 100).ToString();
                    }
                    if (!string.IsNullOrEmpty(request.Req_Work.TotalFee_Old))
                    {
                        request.Req_Work.TotalFee_Old = (CommonUtils.StringToDouble(request.Req_Work.TotalFee_Old) / 100).ToString();
                    }
                }
            }


            // Matching is on the upper-cased AppType, so sale and SALE reach the same worker.
            switch (request.Req_Work.AppType.ToUpper())
            {
                case "SALE":    //消费
                    // A SALE without a buyer payment code is sent as a precreate, which yields a
                    // QR code for the customer to scan. With a code it becomes a barcode pay that
                    // uses the code as auth_code. Both null and empty count as no code.
                    if(request.Req_Work.BuyerCode==null || request.Req_Work.BuyerCode=="")
                    {
                        res = PosPay_o2o_zfb_v2_PreSale(request, out response);
                    }
                    else
                    {
                        res = PosPay_o2o_zfb_v2_Sale(request, out response);
                    }
                    break;
                // Query, cancel and refund go straight to their wrappers; each one reads the
                // fields it needs from Req_Work on its own.
                case "QUERY":      //查询
                    res = PosPay_o2o_zfb_v2_Query(request, out response);
                    break;
                case "CANCEL":     //撤销
                    res = PosPay_o2o_zfb_v2_Cancel(request, out response);
                    break;
                case "REFUND":     //退货
                    res = PosPay_o2o_zfb_v2_Refund(request, out response);
                    break;
                // GETCFG and DOWNBILL do not use the trade APIs. GETCFG reads platform
                // configuration, and DOWNBILL fetches and imports a bill file.
                case "GETCFG":
                    res = PosPay_GetCFG(request, out response);
                    break;
                case "DOWNBILL":
                    res = PosPay_o2o_zfb_v2_DownBill(request, out response);
                    break;
                // An unrecognised type still produces a non-null response that carries the
                // message, so callers can read ReturnMsg without a null check.
                default:     //操作类型
                    res = -1;
                    response = new PosO2OResponse();
                    response.ReturnMsg = "交易类型[AppType]错误";
                    break;
            }
            return res;
        }
        /// <summary>
        /// Logging and timing wrapper around the precreate worker. It writes the input line under
        /// the ZFB2PreSale tag, times the worker with a Stopwatch, then writes the elapsed
        /// milliseconds, the return code and ReturnMsg. It catches nothing, so anything the worker
        /// throws before its own try block reaches the caller.
        /// </summary>
        public static int PosPay_o2o_zfb_v2_PreSale(PosO2ORequest request, out PosO2OResponse response)
        {
            string desc = "收款台[" + request.Req_Work.PosId + "] 外部订单[" + request.Req_Work.OutTradeNo + "] 金额[" + request.Req_Work.TotalFee + "]";
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId
                , appPreSale
                , desc
            );
            string successFlag = "[支付宝2] <PreSale>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, successFlag + "<2.2>处理参数:" + desc);
            //计时记录
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            // The worker assigns response on its first line, so ReturnMsg can be read below on
            // every path that returns normally.
            int nInt = DoPosPay_o2o_zfb_v2_PreSale(request, out response);
            //计时结束
            sw.Stop();
            // Elapsed time is formatted like 153ms for the return log.
            string elapsePart = sw.ElapsedMilliseconds.ToString() + "ms";

            string retParam = "";
            retParam = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appPreSale, elapsePart, nInt, retParam);

            return nInt;
        }

        /// <summary>
        /// 【预授权*】
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private static int DoPosPay_o2o_zfb_v2_PreSale(PosO2ORequest request, out PosO2OResponse response)
        {
            // Precreate worker. It checks configuration and the check code, derives the discount
            // split and the goods lines, builds biz_content, signs and sends it as an
            // AlipayTradePrecreateRequest, and on success turns the returned code into picture
            // bytes. It returns 0 on success and -1 on any failure, with ReturnMsg saying why.
            response = new PosO2OResponse();
            // Cleared so that a failed call carries no picture bytes; only the success path fills
            // RBytes.
            response.RBytes = null;
            string gateway_url = "https://openapi.alipay.com/gateway.do";
            // The expiry is local time plus 45 minutes. For example, a request at 10:00:00 gets
            // 10:45:00 of the same day, and one made after 23:15 rolls over to the next day.
            DateTime app_sys_time = DateTime.Now;
            app_sys_time = app_sys_time.AddMinutes(45);
            string time_expire = app_sys_time.ToString("yyyy-MM-dd HH:mm:ss");  //支付宝有效时间,交易自动关闭时间
            // Version 1.0 goes to DefaultAopClient as the API version argument.
            string version = "1.0";
            string desc = "[支付宝2] <PreSale>";

            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.1>处理线下线上店:" + request.Req_Work.ShopId + " Sign_Type:" + sign_type);

            #region <2.1.1>---加载配置文件参数
            // isUseConfig stays true unless the CONFIG_USECONFIGKEY setting is exactly N or NOT,
            // matched case-sensitively. Both values have the same effect here: the request may
            // then supply its own keys. A missing setting keeps the configured keys.
            bool isUseConfig = true;

            string strIsUseConfig = ConfigurationManager.AppSettings[CommonUtils.CONFIG_USECONFIGKEY];
            if (string.IsNullOrEmpty(strIsUseConfig))
            {
                strIsUseConfig = "";
            }
            if (strIsUseConfig.Equals("N"))
            {
                //不读取配置：固定写死商品名
                isUseConfig = false;
            }
            else if (strIsUseConfig.Equals("NOT"))
            {
                //不读取配置：写本地商品名
                isUseConfig = false;
            }

            // Configured goods name for subject, body and the single goods line. When the setting
            // is missing or empty, the built-in default name is used instead.
            string sConfigGoodName = ConfigurationManager.AppSettings[CommonUtils.CONFIG_GoodName];
            if (string.IsNullOrEmpty(sConfigGoodName))
            {
                sConfigGoodName = "线下商品";
            }
            else if(sConfigGoodName.Equals(""))
            {
                sConfigGoodName = "线下商品";
            }

            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.1.2.1> 【" + CommonUtils.CONFIG_GoodName + "】配置商品名:" + sConfigGoodName + " Sign_Type:" + sign_type + " 传入的商品明细:" + request.Req_Work.Desc);

            //StordId中的商品描述存在时,按商品描述
            string sJHStoreId = "";
            // GetReqStr looks up the STOREID_GOODDESC entry in the ShopId string. When one is
            // found it replaces Desc on the request itself, so the later precedence rule treats it
            // like a description sent by the client.
            sJHStoreId = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_GOODDESC, false);
            if (!string.IsNullOrEmpty(sJHStoreId))
            {
                request.Req_Work.Desc = sJHStoreId;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.1.2.3> 【StordId中的商品描述存在时,按商品描述：[" + sJHStoreId + "】");
            }

            //配置支付宝活动方式，0 单据全部[参加支付宝左上角优惠活动],1 单据全部[不参加支付宝左上角优惠活动]
            string sAlipayActivityType = ConfigurationManager.AppSettings[CommonUtils.Config_AlipayActivityType];
            // A missing activity-mode setting means mode 0. The mode decides which part of the
            // bill may take part in platform promotions when ShopId gives no explicit amounts.
            if (string.IsNullOrEmpty(sAlipayActivityType))
            {
                sAlipayActivityType = "0";  //0:按以前处理
            }

            //优先获取传入的商品明细
            if (!string.IsNullOrEmpty(request.Req_Work.Desc))
            {
                // Precedence: a non-empty Desc clears the configured name. Subject and body then
                // carry Desc, and in single-line goods mode the goods line falls back to the
                // built-in default name.
                sConfigGoodName = "";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.1.2.3> 【传入商品明细不为空，按传入 清空后：[" + sConfigGoodName + "] 传入的商品明细:" + request.Req_Work.Desc);
            }

            //检查配置参数
            String test = "";
            // The check code comes from the STOREID_CHECKCODE entry of ShopId and is verified
            // together with the upper-cased AppCode and OutTradeNo. This runs before the try
            // block, so a failed check returns -1 without contacting the gateway, and an exception
            // here, such as from a null AppCode, reaches the caller.
            test = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_CHECKCODE, false);
            if (!CommonUtils.CheckCodeIsRight(request.Req_Work.PosId, request.Req_Base.LogPath
                , request.Req_Work.AppCode.ToUpper(), request.Req_Work.OutTradeNo, test))
            {
                response.ReturnMsg = "支付宝2:验证帐户失败";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.0> 错误:" + response.ReturnMsg);
                return -1;
            }
            #endregion

            #region <2.1.2>---处理请求体
            // bDisCount is set only when both the offline and the online store ids are found in
            // ShopId; those ids then replace ShopId and the configured store id in the body. The
            // barcode-pay worker sets the same flag when either id is present.
            bool bDisCount = false;
            //目的：可以区分线上线下   
            string storeId_offline = "";
            string storeId_online = "";
            storeId_offline = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_OFFLINE, false);
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.2>线下店:" + storeId_offline);
            storeId_online = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_ONLINE, false);
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3>线上店:" + storeId_online);
            // GetReqStr results are turned into empty strings when null, so that the Equals calls
            // below cannot meet a null.
            if (string.IsNullOrEmpty(storeId_online))
            {
                storeId_online = "";
            }
            if (string.IsNullOrEmpty(storeId_offline))
            {
                storeId_offline = "";
            }
            if (!storeId_offline.Equals("") && !storeId_online.Equals(""))
            {
                //检查线上线下门店代码是否存在
                bDisCount = true;
            }

            string nstrMoney1 = "";
            string nstrMoney2 = "";
            // Explicit discountable and undiscountable amounts may be carried in ShopId. They are
            // passed on as given and are not compared with TotalFee.
            nstrMoney1 = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.AMOUNT_DISCOUNTABLE, false);
            nstrMoney2 = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.AMOUNT_UNDISCOUNTABLE, false);
            if (string.IsNullOrEmpty(nstrMoney1))
            {
                nstrMoney1 = "";
            }
            if (string.IsNullOrEmpty(nstrMoney2))
            {
                nstrMoney2 = "";
            }

            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3.1.1.1> 配置活动方式:" + sAlipayActivityType.ToString() + "  参加活动的金额[" + nstrMoney1.ToString() + "] 不参加活动的金额[" + nstrMoney2.ToString() + "]");

            // Mode 0 fills a missing discountable amount with the whole bill and a missing
            // undiscountable amount with 0; any other mode does the reverse. With TotalFee 50.00
            // and nothing in ShopId, mode 0 sends 50.00 and 0, and mode 1 sends 0 and 50.00. A
            // ShopId value of 30 under mode 0 is kept, and only the other side defaults to 0.
            if ("0".Equals(sAlipayActivityType))
            {
                if (string.IsNullOrEmpty(nstrMoney1))
                {
                    nstrMoney1 = request.Req_Work.TotalFee;
                }
                if (string.IsNullOrEmpty(nstrMoney2))
                {
                    nstrMoney2 = "0";
                }
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3.1.1.2.1> 配置活动方式[0],参加活动的是单据金额,不能加活动的是0【" + sAlipayActivityType.ToString() + "】  参加活动的金额[" + nstrMoney1.ToString() + "] 不参加活动的金额[" + nstrMoney2.ToString() + "]");
            }
            else
            {
                if (string.IsNullOrEmpty(nstrMoney1))
                {
                    nstrMoney1 = "0";
                }
                if (string.IsNullOrEmpty(nstrMoney2))
                {
                    nstrMoney2 = request.Req_Work.TotalFee;
                }
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3.1.1.2.2> 配置活动方式[1],参加活动的是0,不能加活动的是单据金额【" + sAlipayActivityType.ToString() + "】  参加活动的金额[" + nstrMoney1.ToString() + "] 不参加活动的金额[" + nstrMoney2.ToString() + "]");
            }
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3.1.1.3> 处理后的金额:  参加活动的金额[" + nstrMoney1.ToString() + "] 不参加活动的金额[" + nstrMoney2.ToString() + "]");
            #endregion

            #region <2.1.3>---按客户端传入商品名明细
            string strDescByClient = "";
            // attach is the client's goods list. It is sent as the goods_detail array when the
            // goods-detail setting allows it, and it is logged before and after StandString so the
            // normalisation can be compared.
            string attach = request.Req_Work.Attach;

            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3.1.2> desc [" + attach + "]");
            attach = CommonUtils.StandString(attach);
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3.1.3> desc [" + attach + "]");

            // strDescByClient comes from CONFIG_DESCASGOODDETAIL normalised by StandBool. The
            // value N selects one built-in goods line; any other value sends attach as the
            // goods_detail array.
            strDescByClient = ConfigurationManager.AppSettings[CommonUtils.CONFIG_DESCASGOODDETAIL];
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3.2>系统配置【商品描述由客户端传入】: [" + strDescByClient + "]");
            strDescByClient = CommonUtils.StandBool(strDescByClient);
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3.3> [2017.12.14]被扫不支持 整理后的系统配置【商品描述由客户端传入】: [" + strDescByClient + "]");

            strDescByClient = CommonUtils.StandBool(strDescByClient);
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3.3.1.1> [2018.05.25] 整理后的系统配置【商品描述由客户端传入】: [" + strDescByClient + "]");
            // An empty attach forces single-line mode, because otherwise JsonValue would be handed
            // nothing to parse.
            if (string.IsNullOrEmpty(attach))
            {
                strDescByClient = "N";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3.3.2> [2018.05.25] 如果客户端传入的商品明细为空,要修改方式: [" + strDescByClient + "]");
            }
            #endregion


            try
            {
                #region <2.2>-生成返回报文
                // biz_content is assembled by hand as JSON. Every request-supplied string passes
                // through JsonText for escaping, and amounts are sent as JSON strings. Each
                // fragment ends with a comma except the last one, so a field added in between must
                // keep that pattern.
                StringBuilder xmlSb = new StringBuilder();
                xmlSb.Append("{\"out_trade_no\":\"" + JsonText(request.Req_Work.OutTradeNo) + "\",");
                // seller_id is taken from Seller before the key section runs, so clearing Seller
                // later for configured keys does not change this value. When keys come from the
                // request, the same Seller text is also used as the Alipay public key.
                xmlSb.Append("\"seller_id\":\"" + JsonText(request.Req_Base.Seller) + "\",");
                // total_amount is the request's TotalFee text as it stands, already divided by 100
                // when Param3 was THC.
                xmlSb.Append("\"total_amount\":\"" + JsonText(request.Req_Work.TotalFee) + "\",");      //total_amount
                xmlSb.Append("\"discountable_amount\":\"" + JsonText(nstrMoney1) + "\",");
                xmlSb.Append("\"undiscountable_amount\":\"" + JsonText(nstrMoney2) + "\",");
                //设置的商品名
                if (string.IsNullOrEmpty(sConfigGoodName))
                {
                    // subject and body get the configured name when it survived the precedence
                    // rule, otherwise Desc. A null Desc is sent as an empty string, because
                    // JsonText returns empty for null.
                    xmlSb.Append("\"subject\":\"" + JsonText(request.Req_Work.Desc) + "\"," + "\"body\":\"" + JsonText(request.Req_Work.Desc) + "\",");
                }
                else if(sConfigGoodName.Equals(""))
                {
                    xmlSb.Append("\"subject\":\"" + JsonText(request.Req_Work.Desc) + "\"," + "\"body\":\"" + JsonText(request.Req_Work.Desc) + "\",");
                }
                else
                {
                    xmlSb.Append("\"subject\":\"" + JsonText(sConfigGoodName) + "\"," + "\"body\":\"" + JsonText(sConfigGoodName) + "\",");
                }
                //按客户端传入商品明细 和 配置参数:CONFIG_DESCASGOODDETAIL
                if(strDescByClient.Equals("N"))
                {
                    // In N mode the goods list holds one line priced at the whole TotalFee with
                    // quantity 1; a 50.00 bill becomes one item at 50.00. Its id and name are the
                    // configured name or, if that was cleared, the built-in default. Otherwise
                    // attach is parsed and re-serialised by JsonValue, so malformed attach JSON
                    // throws and ends in the catch with -1.
                    if (string.IsNullOrEmpty(sConfigGoodName))
                    {
                        xmlSb.Append("\"goods_detail\":[{\"goods_id\":\"线下商品\",\"goods_name\":\"线下商品\",\"price\":\"" + JsonText(request.Req_Work.TotalFee) + "\",\"quantity\":\"1\"}],");
                    }
                    else
                    {
                        xmlSb.Append("\"goods_detail\":[{\"goods_id\":\"" + JsonText(sConfigGoodName) + "\",\"goods_name\":\"" + JsonText(sConfigGoodName) + "\",\"price\":\"" + JsonText(request.Req_Work.TotalFee) + "\",\"quantity\":\"1\"}],");
                    }
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3.5.1> 按原来的处理，固定的写法 [" + strDescByClient + "] 设置的推送商品名[" + sConfigGoodName + "]");
                }
                else
                {
                    //第二版按商品明细传
                    xmlSb.Append("\"goods_detail\":" + JsonValue(attach) + ",");
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3.5.2> 按客户端传入处理 [" + strDescByClient + "] 传入[ " + attach+" ]");
                }
                // operator_id is the request's PersonId, escaped like the other request fields.
                xmlSb.Append("\"operator_id\":\"" + JsonText(request.Req_Work.PersonId) + "\",");
                // With both store ids present, the offline id becomes store_id and the online id
                // becomes alipay_store_id. Otherwise store_id is the raw ShopId string and
                // alipay_store_id comes from Config.Alipay_store_id.
                if (bDisCount && !storeId_offline.Equals(""))
                {
                    xmlSb.Append("\"store_id\":\"" + JsonText(storeId_offline) + "\",");
                }
                else
                {
                    xmlSb.Append("\"store_id\":\"" + JsonText(request.Req_Work.ShopId) + "\",");
                }
                if (bDisCount && !storeId_online.Equals(""))
                {
                    xmlSb.Append("\"alipay_store_id\":\"" + JsonText(storeId_online) + "\",");
                }
                else
                {
                    xmlSb.Append("\"alipay_store_id\":\"" + JsonText(Config.Alipay_store_id) + "\",");
                }
                xmlSb.Append("\"terminal_id\":\"" + JsonText(request.Req_Work.PosId) + "\",");
                // agentId and time_expire are appended without JsonText; both are produced inside
                // this class rather than taken from the request.
                xmlSb.Append("\"extend_params\":{\"sys_service_provider_id\":\"" + agentId + "\"},");
                xmlSb.Append("\"time_expire\":\"" + time_expire + "\"}");

                // The complete body goes to both the input log and the detailed log, including
                // subject, goods and amounts.
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + xmlSb.ToString());
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.3>请求数据:" + xmlSb.ToString());
                #endregion

                #region <2.5>---加载配置文件中私钥信息
                string _merchant_private_key = "";
                string _alipay_public_key = "";

                // Key selection. With isUseConfig, both keys come from Config and Seller is
                // blanked on the caller's request object. Otherwise Key_o2o, when non-empty,
                // supplies the merchant private key and Seller, when non-empty, supplies the
                // Alipay public key; each falls back to Config on its own.
                if (isUseConfig)
                {
                    _merchant_private_key = Config.Merchant_private_key;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.1.1.1>私钥 按配置[***]");
                    _alipay_public_key = Config.Alipay_public_key;
                    // The body was already built, so blanking Seller here only changes what later
                    // readers of the request object see, not the seller_id already in the body.
                    request.Req_Base.Seller = "";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.2.1.1>公钥 按配置[" + _alipay_public_key + "] 清空Seller[" + request.Req_Base.Seller + "]");
                }
                else
                {
                    if (request.Req_Base.Key_o2o == null || request.Req_Base.Key_o2o == "")
                    {
                        _merchant_private_key = Config.Merchant_private_key;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.1.1>私钥 按配置[***]");
                    }
                    else
                    {
                        // The private key text itself is never logged; only the masked marker is
                        // written.
                        _merchant_private_key = request.Req_Base.Key_o2o;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.1.2>私钥 按报文传入的Key_o2o [***]");
                    }

                    if (request.Req_Base.Seller == null || request.Req_Base.Seller == "")
                    {
                        _alipay_public_key = Config.Alipay_public_key;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.2.1>公钥 按配置[" + _alipay_public_key + "]");
                    }
                    else
                    {
                        _alipay_public_key = request.Req_Base.Seller;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.2.2>公钥 按报文传入的Seller [" + _alipay_public_key + "]");
                    }
                }
                #endregion
                #region <2.6>-提交客户端
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.6>输入数据:Mch_Id[" + request.Req_Base.Mch_Id + "] ver[" + version + "] 公[" + _alipay_public_key + "] 私[***]");

                // The client is given the gateway address, Mch_Id as the application id, the
                // chosen private key, an empty format argument, version 1.0, the static sign type,
                // the chosen public key, the static charset and true as the SDK's keyFromFile
                // flag. Every gateway worker repeats the same construction.
                IAopClient client = new DefaultAopClient(gateway_url,
                    request.Req_Base.Mch_Id,
                    _merchant_private_key,
                    "",
                    version, 
                    sign_type, 
                    _alipay_public_key,
                    input_charset, 
                true);
                // Prepay wraps the JSON into an AlipayTradePrecreateRequest and executes it
                // synchronously; any exception thrown during the call is handled by the catch
                // below.
                AlipayTradePrecreateResponse response1 = Prepay(client, xmlSb.ToString());

                //先判断对象是否为Null
                if (response1 == null)
                {
                    // A null reply is treated as a failure before Body is read.
                    response.ReturnMsg = "调用接口返回对象为null";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + response1.Body);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.7>返回数据:" + response1.Body);

                #endregion
                #region <3.1>---处理返回数据
                PosO2OResponse_zfb zfbResponse = new PosO2OResponse_zfb();
                // PrecreateReturn fills zfbResponse. When it returns false, Error holds the
                // gateway Msg and SubMsg, which become ReturnMsg unchanged.
                if (!PrecreateReturn(response1, zfbResponse))
                {
                    response.ReturnMsg = zfbResponse.Error;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.2> 错误:" + response.ReturnMsg);
                    return -1;
                }

                // QrString keeps the raw code text so the caller can render it itself. RBytes
                // holds the picture produced by the shared generator at the picWidthHeight size.
                response.QrString = zfbResponse.Code_Url;
                response.RBytes = Core.makeTwoDimentionCode(zfbResponse.Code_Url, picWidthHeight, BarCode);
                response.ReturnMsg = "交易成功";
                // No money has moved yet, so ActTotalFee echoes the requested total and the coupon
                // fields are zero; the trade state, transaction id and user id stay empty.
                response.ActTotalFee = CommonUtils.StringToMoney(request.Req_Work.TotalFee);
                response.CouponFee = 0;
                response.CouponFee_Shop = 0;
                response.OutRefundNo = "";
                response.RefundId = "";
                // OutTradeNo is echoed from the request rather than from the reply.
                response.OutTradeNo = request.Req_Work.OutTradeNo; 
                response.TradeState = "";
                response.TransactionId = "";
                response.UserId = "";

                return 0;
            }

            catch (Exception ex)
            {
                // Any exception from JSON handling, key loading or the gateway call becomes
                // ReturnMsg with the exception text, and the worker returns -1.
                response.ReturnMsg = "异常：" + ex.Message;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.3> 错误:" + response.ReturnMsg);
                return -1;
            }

            #endregion
        }

        /// <summary>
        /// Escapes a value for use inside a JSON string literal: quotes, backslashes and control
        /// characters are escaped, so a"b is sent as a\"b. A null value becomes an empty string, so
        /// a missing request field yields an empty JSON string instead of an exception.
        /// </summary>
        private static string JsonText(string value)
        {
            return HttpUtility.JavaScriptStringEncode(value);
        }

        /// <summary>
        /// Checks that attach is well-formed JSON and re-serialises it in compact form. Invalid
        /// input makes DeserializeObject throw, and the calling worker's catch turns that into -1.
        /// </summary>
        private static string JsonValue(string json)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            // The round trip through object form drops the client's original whitespace, so the
            // goods array sent to the gateway can differ in layout from attach while carrying the
            // same values.
            return serializer.Serialize(serializer.DeserializeObject(json));
        }

        /// <summary>
        /// Wraps biz_content into an AlipayTradePrecreateRequest and sends it through the given
        /// client, returning the SDK response. Pay, Query, Refund, Cancel and DownBill follow the
        /// same pattern with their own request types.
        /// </summary>
        private static AlipayTradePrecreateResponse Prepay(IAopClient client
            , string biz_content
            )
        {
            AlipayTradePrecreateRequest requet = new AlipayTradePrecreateRequest();

            requet.BizContent = biz_content;
            IDictionary<string, string> param = requet.GetParameters();

            return client.Execute(requet);
        }

        /// <summary>
        /// 二维码返回分析
        /// </summary>
        /// <param name="precreateResponse"></param>
        /// <param name="zfbResponse"></param>
        /// <returns></returns>
        private static bool PrecreateReturn(AlipayTradePrecreateResponse precreateResponse, PosO2OResponse_zfb zfbResponse)
        {
            // Maps a precreate reply. When IsError is set, only Error is filled and the result is
            // false. Otherwise Error holds Msg, the merchant order number and the QR code text are
            // copied, and the result is true.
            bool bReturn = false;
            if (precreateResponse.IsError)
            {
                // Error is Msg alone when SubMsg is the empty string, otherwise Msg, a comma and
                // SubMsg; for example, Business Failed with SubMsg Trade not exist gives Business
                // Failed,Trade not exist. A null SubMsg is not equal to the empty string, so Error
                // then ends in a bare comma.
                zfbResponse.Error = precreateResponse.SubMsg == "" ? precreateResponse.Msg : precreateResponse.Msg + "," + precreateResponse.SubMsg;

                return bReturn;
            }

            if (!precreateResponse.IsError)
            {
                bReturn = true;
                // On success Error carries the gateway's Msg text; the calling worker replaces
                // ReturnMsg with its own success text.
                zfbResponse.Error = precreateResponse.Msg;
                zfbResponse.Out_trade_no = precreateResponse.OutTradeNo; ;
                zfbResponse.Code_Url = precreateResponse.QrCode;            //二维码代码

                return bReturn;
            }
            return bReturn;
        }


        /// <summary>
        /// Logging and timing wrapper for barcode pay, under the ZFB2Sale tag. Its input line also
        /// records ShopId, the operator and the buyer payment code.
        /// </summary>
        public static int PosPay_o2o_zfb_v2_Sale(PosO2ORequest request, out PosO2OResponse response)
        {
            string desc = "收款台[" + request.Req_Work.PosId + "] 外部订单[" + request.Req_Work.OutTradeNo + "] 消费金额[" + request.Req_Work.TotalFee + "] ShopId[" + request.Req_Work.ShopId + "] 操作人[" + request.Req_Work.PersonId + "] 付款码[" + request.Req_Work.BuyerCode + "]";
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId
                , appSale
                , desc
            );
            string successFlag = "[支付宝2]<消费>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, successFlag + "<2.2>处理参数:" + desc);
            //计时记录
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            int nInt = DoPosPay_o2o_zfb_v2_Sale(request, out response);
            //计时结束
            sw.Stop();
            string elapsePart = sw.ElapsedMilliseconds.ToString() + "ms";

            string retParam = "";
            retParam = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, elapsePart, nInt, retParam);

            return nInt;
        }

        /// <summary>
        /// Barcode-pay worker. It shares the configuration, goods-name and amount rules of the
        /// precreate worker but sends scene bar_code with auth_code, and it evaluates a rule about
        /// the Alipay store id. It returns 0 on success, -1 on failure, and 1 when the gateway
        /// reports that the payment is still waiting for the buyer.
        /// </summary>
        private static int DoPosPay_o2o_zfb_v2_Sale(PosO2ORequest request, out PosO2OResponse response)
        {
            response = new PosO2OResponse();
            string gateway_url = "https://openapi.alipay.com/gateway.do";
            DateTime app_sys_time = DateTime.Now;
            app_sys_time = app_sys_time.AddMinutes(45);
            // The same 45-minute local expiry as in the precreate worker is sent as time_expire.
            string time_expire = app_sys_time.ToString("yyyy-MM-dd HH:mm:ss");  //支付宝有效时间,交易自动关闭时间
            string version = "1.0";
            string desc = "[支付宝2]<消费>";


            #region <2.1.1>---加载配置文件参数
            bool isUseConfig = true;

            string strIsUseConfig = ConfigurationManager.AppSettings[CommonUtils.CONFIG_USECONFIGKEY];
            if (string.IsNullOrEmpty(strIsUseConfig))
            {
                strIsUseConfig = "";
            }
            if (strIsUseConfig.Equals("N"))
            {
                //不读取配置：固定写死商品名
                isUseConfig = false;
            }
            else if (strIsUseConfig.Equals("NOT"))
            {
                //不读取配置：写本地商品名
                isUseConfig = false;
            }

            // Configured goods name with the same defaulting as in the precreate worker.
            string sConfigGoodName = ConfigurationManager.AppSettings[CommonUtils.CONFIG_GoodName];
            if (string.IsNullOrEmpty(sConfigGoodName))
            {
                sConfigGoodName = "线下商品";
            }
            else if (sConfigGoodName.Equals(""))
            {
                sConfigGoodName = "线下商品";
            }
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.1.2.1> 【" + CommonUtils.CONFIG_GoodName + "】配置商品名:" + sConfigGoodName + " Sign_Type:" + sign_type + " 传入的商品明细:" + request.Req_Work.Desc);

            //StordId中的商品描述存在时,按商品描述
            string sJHStoreId = "";
            // As in the precreate worker, a STOREID_GOODDESC entry in ShopId overwrites Desc on
            // the request.
            sJHStoreId = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_GOODDESC, false);
            if (!string.IsNullOrEmpty(sJHStoreId))
            {
                request.Req_Work.Desc = sJHStoreId;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.1.2.3> 【StordId中的商品描述存在时,按商品描述：[" + sJHStoreId + "】");
            }


            //优先获取传入的商品明细
            if (!string.IsNullOrEmpty(request.Req_Work.Desc))
            {
                // A non-empty Desc clears the configured name, exactly as in the precreate worker.
                sConfigGoodName = "";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.1.2.3> 【传入商品明细不为空，按传入 清空后：[" + sConfigGoodName + "] 传入的商品明细:" + request.Req_Work.Desc);
            }



            // isCheckShop and strParam1 come from the CHECK_STOREID_ONLINE entry of the PAYSET app
            // setting, upper-cased, where N or FALSE ask for no check.
            bool isCheckShop = false;
            string strPaySet = "";
            string strParam1 = "";
            
            strPaySet = ConfigurationManager.AppSettings[CommonUtils.CONFIG_PAYSET];
            if (string.IsNullOrEmpty(strPaySet))
            {
                strPaySet = "";
            }
            strParam1 = CommonUtils.GetReqStr(strPaySet, CommonUtils.CHECK_STOREID_ONLINE, false);
            if (string.IsNullOrEmpty(strParam1))
            {
                strParam1 = "";
            }
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.0.1> 标记:" + strParam1);

            strParam1 = strParam1.ToUpper();
            if (strParam1.Equals("N"))
            {
                isCheckShop = false;
            }
            else if (strParam1.Equals("FALSE"))
            {
                isCheckShop = false;
            }

            // Whatever PAYSET holds, isCheckShop is false from this point on, so the store-id
            // result computed below is replaced by true before it is tested.
            isCheckShop = false;
            if (isCheckShop)
            {
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.0.2.1> [设置为检查] 标记:检查代码 ");
            }
            else
            {
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.0.2.2> [设置为不检查] 标记:不检查代码");
            }




            //检查配置参数
            String test = "";
            // Verified before the try block, as in the precreate worker; a failure returns -1
            // without calling the gateway.
            test = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_CHECKCODE, false);
            if(!CommonUtils.CheckCodeIsRight(request.Req_Work.PosId, request.Req_Base.LogPath
                , request.Req_Work.AppCode.ToUpper(), request.Req_Work.OutTradeNo, test))
            {
                response.ReturnMsg = "支付宝2:验证帐户失败";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.0> 错误:" + response.ReturnMsg);
                return -1;
            }
            #endregion


            #region <2.1.2>---处理请求体
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.1>处理线下线上店:" + request.Req_Work.ShopId);

            //目的：可以区分线上线下   
            bool bDisCount = false;
            
            string storeId_offline = "";
            string storeId_online = "";
            string strDescByClient = "";
            storeId_offline = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_OFFLINE, false);
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.2>线下店:" + storeId_offline);
            storeId_online = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_ONLINE, false);
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3>线上店:" + storeId_online);

            if (string.IsNullOrEmpty(storeId_online))
            {
                storeId_online = "";
            }
            if (string.IsNullOrEmpty(storeId_offline))
            {
                storeId_offline = "";
            }

            // Here either store id alone is enough to set bDisCount, unlike the precreate and
            // refund workers, which need both.
            if (!storeId_offline.Equals("") || !storeId_online.Equals(""))
            {
                //检查线上线下门店代码是否存在
                bDisCount = true;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.5.1>检查店[true]");
            }
            else
            {
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.5.2>检查店[false]");
            }

            //设置为不检查代码时，数据按正确处理
            bool isRightData = true;    //工作中数据是否正确
            // isRightData: with store ids present, an online id is required; without them,
            // Config.Alipay_store_id must be non-empty.
            if (bDisCount)
            {
                //线上店存在时数据正确
                if (!storeId_online.Equals(""))
                {
                    isRightData = true;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.5.3.1.1>检查店[数据正确 线上店:不为空]");
                }
                else
                {
                    isRightData = false;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.5.3.1.2>检查店[数据错误 线上店:为空]");
                }
            }
            else
            {
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.5.3.2.1>不检查店");
                if (string.IsNullOrEmpty(Config.Alipay_store_id))
                {
                    // A null Config.Alipay_store_id is rewritten to the empty string on Config
                    // itself, so later requests see the empty string as well.
                    Config.Alipay_store_id = "";
                }
                if (!Config.Alipay_store_id.Equals(""))
                {
                    isRightData = true;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.5.3.2.2>不检查店 [数据正确 线上店:不为空]");
                }
                else
                {
                    isRightData = false;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.5.3.2.2>不检查店 [[数据错误 线上店:为空]");
                }
            }

            if (!isCheckShop)
            {
                // With isCheckShop false, the outcome computed above is discarded and the request
                // continues.
                isRightData = true;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.5>设置为不检查线上店代码 可以直接通过 PaySet->[" + strParam1 + "]");
            }

            if(!isRightData)
            {
                response.ReturnMsg = "错误:配置[alipay_store_id]不能为空";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.1> 错误:"+response.ReturnMsg);
                return -1;
            }

            #endregion

            #region <2.1.3>---按客户端传入商品名明细
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3.1.1>");
            string attach = request.Req_Work.Attach;
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3.1.2> desc [" + attach + "]");
            // StandString normalises the client's goods list before it is checked for emptiness
            // and parsed.
            attach = CommonUtils.StandString(attach);
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3.1.3> desc [" + attach + "]");

            strDescByClient = ConfigurationManager.AppSettings[CommonUtils.CONFIG_DESCASGOODDETAIL];
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3.2>系统配置【商品描述由客户端传入】: [" + strDescByClient + "]");
            strDescByClient = CommonUtils.StandBool(strDescByClient);
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3.3.1> [2018.05.25] 整理后的系统配置【商品描述由客户端传入】: [" + strDescByClient + "]");
            // As in the precreate worker, an empty attach forces the single built-in goods line.
            if (string.IsNullOrEmpty(attach))
            {
                strDescByClient = "N";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3.3.2.1> [2018.05.25] 如果客户端传入的商品明细为空,要修改方式: [" + strDescByClient + "]");
            }

            #endregion

            #region <2.1.4>---参加活动的金额
            //配置支付宝活动方式，0 单据全部[参加支付宝左上角优惠活动],1 单据全部[不参加支付宝左上角优惠活动]
            string sAlipayActivityType = ConfigurationManager.AppSettings[CommonUtils.Config_AlipayActivityType];
            // Same activity-mode defaulting as in the precreate worker. Here the amounts are
            // computed after the goods section but still before the body is built.
            if (string.IsNullOrEmpty(sAlipayActivityType))
            {
                sAlipayActivityType = "0";  //0:按以前处理
            }

            string nstrMoney1 = "";
            string nstrMoney2 = "";
            nstrMoney1 = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.AMOUNT_DISCOUNTABLE, false);
            nstrMoney2 = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.AMOUNT_UNDISCOUNTABLE, false);

            if (string.IsNullOrEmpty(nstrMoney1))
            {
                nstrMoney1 = "";
            }
            if (string.IsNullOrEmpty(nstrMoney2))
            {
                nstrMoney2 = "";
            }

            // Mode 0: TotalFee 20.00 with no amounts in ShopId yields discountable 20.00 and
            // undiscountable 0. Any other mode yields 0 and 20.00. Values found in ShopId are kept
            // as they are.
            if ("0".Equals(sAlipayActivityType))
            {
                if (string.IsNullOrEmpty(nstrMoney1))
                {
                    nstrMoney1 = request.Req_Work.TotalFee;
                }
                if (string.IsNullOrEmpty(nstrMoney2))
                {
                    nstrMoney2 = "0";
                }
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3.1.1.2.1> 配置活动方式[0],参加活动的是单据金额,不能加活动的是0【" + sAlipayActivityType.ToString() + "】  参加活动的金额[" + nstrMoney1.ToString() + "] 不参加活动的金额[" + nstrMoney2.ToString() + "]");
            }
            else
            {
                if (string.IsNullOrEmpty(nstrMoney1))
                {
                    nstrMoney1 = "0";
                }
                if (string.IsNullOrEmpty(nstrMoney2))
                {
                    nstrMoney2 = request.Req_Work.TotalFee;
                }
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3.1.1.2.2> 配置活动方式[1],参加活动的是0,不能加活动的是单据金额【" + sAlipayActivityType.ToString() + "】  参加活动的金额[" + nstrMoney1.ToString() + "] 不参加活动的金额[" + nstrMoney2.ToString() + "]");
            }
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3.3.2.2> [2018.07.10] 处理后的金额:  参加活动的金额[" + nstrMoney1.ToString() + "] 不参加活动的金额[" + nstrMoney2.ToString() + "]");
            #endregion



            try
            {
                #region <2.2>-生成返回报文
                StringBuilder xmlSb = new StringBuilder();
                xmlSb.Append("{\"out_trade_no\":\"" + JsonText(request.Req_Work.OutTradeNo) + "\",");
                // scene bar_code with auth_code marks a merchant-scanned payment that uses the
                // code from the buyer's app. When this worker is reached through the dispatcher,
                // BuyerCode is non-empty.
                xmlSb.Append("\"scene\":\"bar_code\",");
                xmlSb.Append("\"seller_id\":\"" + JsonText(request.Req_Base.Seller) + "\",");
                xmlSb.Append("\"auth_code\":\"" + JsonText(request.Req_Work.BuyerCode) + "\",");
                xmlSb.Append("\"total_amount\":\"" + JsonText(request.Req_Work.TotalFee) + "\",");
                xmlSb.Append("\"discountable_amount\":\"" + JsonText(nstrMoney1) + "\",");
                xmlSb.Append("\"undiscountable_amount\":\"" + JsonText(nstrMoney2) + "\",");
                //设置的商品名
                if (string.IsNullOrEmpty(sConfigGoodName))
                {
                    xmlSb.Append("\"subject\":\"" + JsonText(request.Req_Work.Desc) + "\"," + "\"body\":\"" + JsonText(request.Req_Work.Desc) + "\",");
                }
                else if (sConfigGoodName.Equals(""))
                {
                    xmlSb.Append("\"subject\":\"" + JsonText(request.Req_Work.Desc) + "\"," + "\"body\":\"" + JsonText(request.Req_Work.Desc) + "\",");
                }
                else
                {
                    xmlSb.Append("\"subject\":\"" + JsonText(sConfigGoodName) + "\"," + "\"body\":\"" + JsonText(sConfigGoodName) + "\",");
                }

                //按客户端传入商品明细 和 配置参数:CONFIG_DESCASGOODDETAIL
                if (strDescByClient.Equals("N"))
                {
                    // Single-line goods mode, identical to the precreate worker: one item at the
                    // whole TotalFee, named after the configured name or the built-in default.
                    if (string.IsNullOrEmpty(sConfigGoodName))
                    {
                        xmlSb.Append("\"goods_detail\":[{\"goods_id\":\"线下商品\",\"goods_name\":\"线下商品\",\"price\":\"" + JsonText(request.Req_Work.TotalFee) + "\",\"quantity\":\"1\"}],");
                    }
                    else
                    {
                        xmlSb.Append("\"goods_detail\":[{\"goods_id\":\"" + JsonText(sConfigGoodName) + "\",\"goods_name\":\"" + JsonText(sConfigGoodName) + "\",\"price\":\"" + JsonText(request.Req_Work.TotalFee) + "\",\"quantity\":\"1\"}],");
                    }
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3.5.1> 按原来的处理，固定的写法 [" + strDescByClient + "] 设置的推送商品名[" + sConfigGoodName + "]");
                }
                else
                {
                    //第二版按商品明细传
                    xmlSb.Append("\"goods_detail\":" + JsonValue(attach) + ",");
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3.5.2> 按客户端传入处理 [" + strDescByClient + "] 传入[ " + attach+" ]");
                }




                xmlSb.Append("\"operator_id\":\"" + JsonText(request.Req_Work.PersonId) + "\",");

                // store_id cases: an offline id is used whenever it is present. If only an online
                // id is present, bDisCount is set with an empty offline id, and store_id is then
                // left out of the body entirely. With neither id, store_id is the raw ShopId
                // string.
                if (bDisCount)
                {
                    if (!storeId_offline.Equals(""))
                    {
                        xmlSb.Append("\"store_id\":\"" + JsonText(storeId_offline) + "\",");
                    }
                }
                else if (!storeId_offline.Equals(""))
                {
                    xmlSb.Append("\"store_id\":\"" + JsonText(storeId_offline) + "\",");
                }
                else
                {
                    xmlSb.Append("\"store_id\":\"" + JsonText(request.Req_Work.ShopId) + "\",");
                }

                // alipay_store_id is the online id when present and otherwise
                // Config.Alipay_store_id, whether or not bDisCount is set.
                if (bDisCount)
                {
                    if (!storeId_online.Equals(""))
                    {
                        xmlSb.Append("\"alipay_store_id\":\"" + JsonText(storeId_online) + "\",");
                    }
                    else
                    {
                        xmlSb.Append("\"alipay_store_id\":\"" + JsonText(Config.Alipay_store_id) + "\",");
                    }
                }
                else if (!storeId_online.Equals(""))
                {
                    xmlSb.Append("\"alipay_store_id\":\"" + JsonText(storeId_online) + "\",");
                }
                else
                {
                    xmlSb.Append("\"alipay_store_id\":\"" + JsonText(Config.Alipay_store_id) + "\",");
                }
                xmlSb.Append("\"terminal_id\":\"" + JsonText(request.Req_Work.PosId) + "\",");
                xmlSb.Append("\"extend_params\":{\"sys_service_provider_id\":\"" + agentId + "\"},");
                xmlSb.Append("\"time_expire\":\"" + time_expire + "\"}");

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "输入数据<1.1>DataIn: " + xmlSb.ToString());
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.3>请求数据:" + xmlSb.ToString());
                #endregion

                #region <2.5>---加载配置文件中私钥信息
                string _merchant_private_key = "";
                string _alipay_public_key = "";

                // Same key selection as in the precreate worker, except that a null Seller is also
                // turned into the empty string on the request below.
                if (isUseConfig)
                {
                    _merchant_private_key = Config.Merchant_private_key;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.1.1.1>私钥 按配置[***]");
                    _alipay_public_key = Config.Alipay_public_key;
                    request.Req_Base.Seller = "";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.2.1.1>公钥 按配置[" + _alipay_public_key + "] 清空Seller[" + request.Req_Base.Seller + "]");
                }
                else
                {
                    if (request.Req_Base.Key_o2o == null || request.Req_Base.Key_o2o == "")
                    {
                        _merchant_private_key = Config.Merchant_private_key;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.1.1>私钥 按配置[***]");
                    }
                    else
                    {
                        _merchant_private_key = request.Req_Base.Key_o2o;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.1.2>私钥 按报文传入的Key_o2o [***]");
                    }

                    if (request.Req_Base.Seller == null || request.Req_Base.Seller == "")
                    {
                        _alipay_public_key = Config.Alipay_public_key;
                        // This normalisation happens after seller_id has already been written into
                        // the body.
                        request.Req_Base.Seller = "";
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.2.1>公钥 按配置[" + _alipay_public_key + "] 清空Seller[" + request.Req_Base.Seller + "]");
                    }
                    else
                    {
                        _alipay_public_key = request.Req_Base.Seller;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.2.2>公钥 按报文传入的Seller [" + _alipay_public_key + "]");
                    }
                }
                #endregion
                #region <2.6>-提交客户端

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "输入数据<1.3>:Mch_Id[" + request.Req_Base.Mch_Id + "] ver[" + version + "]  公[" + _alipay_public_key + "] 私[***]");
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.6>输入数据:Mch_Id[" + request.Req_Base.Mch_Id + "] ver[" + version + "]  公[" + _alipay_public_key + "] 私[***]");

                IAopClient client = new DefaultAopClient(gateway_url,
                    request.Req_Base.Mch_Id,
                    _merchant_private_key,
                    "",
                    version,
                    sign_type,
                    _alipay_public_key,
                    input_charset,
                    true);
                // Pay sends an AlipayTradePayRequest synchronously with the same client settings
                // as the other workers.
                AlipayTradePayResponse response1 = Pay(client, xmlSb.ToString());

                //先判断对象是否为Null
                if (response1 == null)
                {
                    // This null-reply path returns without a detailed log line; the wrapper still
                    // logs ReturnMsg.
                    response.ReturnMsg = "调用接口返回对象为null";
                    return -1;
                }


                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + response1.Body);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.7>返回数据:" + response1.Body);

                #endregion
                #region <3.1>---处理返回数据
                PosO2OResponse_zfb zfbResponse = new PosO2OResponse_zfb();
                // PayReturn returns -1 for a gateway error or an unexpected code, 1 for code 10003
                // and 0 for code 10000, and fills zfbResponse in each case.
                int nInt = PayReturn(request.Req_Work.PosId, request.Req_Base.LogPath, response1, zfbResponse);
                if (nInt < 0)
                {
                    response.ReturnMsg = zfbResponse.Error;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }
                //待确认(等待用户付款)
                if (nInt == 1)
                {
                    // Pending payment: the worker returns 1 with the merchant and gateway trade
                    // numbers and the buyer id, and leaves the amount fields as created.
                    response.ReturnMsg = "等待付款中";
                    response.OutTradeNo = zfbResponse.Out_trade_no;
                    response.TransactionId = zfbResponse.Trade_no;
                    response.UserId = zfbResponse.Buyer_user_id;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.2> 提示:" + response.ReturnMsg
                        + " OutTradeNo[" + response.OutTradeNo.ToString() + "]  TransactionId[" + response.TransactionId.ToString() + "]  UserId[" + response.UserId.ToString() + "] ");
                    return 1;
                }

                // The loop below splits the channel list. ALIPAYACCOUNT, FINANCEACCOUNT, PCREDIT
                // and PCARD are added to ActTotalFee, MCOUPON and MDISCOUNT to CouponFee_Shop, and
                // every other channel to CouponFee. For ALIPAYACCOUNT 8.00, MDISCOUNT 2.00 and
                // DISCOUNT 1.00 the result is 8.00, 2.00 and 1.00, each added onto the freshly
                // created response.
                response.ReturnMsg = "交易成功";
                //支付方式金额汇总
                for (int i = 0; i <= zfbResponse.fundList.Count - 1; i++)
                {
                    if ((zfbResponse.fundList[i].ChannelId == "ALIPAYACCOUNT") ||
                           (zfbResponse.fundList[i].ChannelId == "FINANCEACCOUNT") ||
                           (zfbResponse.fundList[i].ChannelId == "PCREDIT") ||
                           (zfbResponse.fundList[i].ChannelId == "PCARD")
                       )
                    {
                        response.ActTotalFee += zfbResponse.fundList[i].Amount;
                    }
                    else if ((zfbResponse.fundList[i].ChannelId == "MCOUPON") ||
                        (zfbResponse.fundList[i].ChannelId == "MDISCOUNT")
                       )
                    {
                        response.CouponFee_Shop += zfbResponse.fundList[i].Amount;
                    }
                    else
                    {
                        response.CouponFee += zfbResponse.fundList[i].Amount;
                    }
                }
                response.OutRefundNo = "";
                response.RefundId = "";
                // The order and transaction numbers come from the gateway reply, not from the
                // request.
                response.OutTradeNo = zfbResponse.Out_trade_no;
                response.TradeState = zfbResponse.Trade_status;
                response.TransactionId = zfbResponse.Trade_no;
                response.UserId = zfbResponse.Buyer_user_id;

                return 0;
            }
            catch (Exception ex)
            {
                // Exceptions anywhere in body building, key selection, the call or the mapping end
                // here with -1.
                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.2> 错误:" + response.ReturnMsg);
                return -1;
            }
            #endregion
        }

        /// <summary>
        /// Barcode-pay counterpart of Prepay: it sets BizContent on an AlipayTradePayRequest and
        /// returns the client's response.
        /// </summary>
        private static AlipayTradePayResponse Pay(IAopClient client
            , string biz_content
            )
        {
            AlipayTradePayRequest request = new AlipayTradePayRequest();

            request.BizContent = biz_content;
            IDictionary<string, string> param = request.GetParameters();

            return client.Execute(request);
        }

        /// <summary>
        /// Builds and executes a bill download URL query from biz_content. The download worker
        /// below creates the same request type directly on its own client.
        /// </summary>
        private static AlipayDataDataserviceBillDownloadurlQueryResponse DownBill(IAopClient client
            , string biz_content
            )
        {
            AlipayDataDataserviceBillDownloadurlQueryRequest request = new AlipayDataDataserviceBillDownloadurlQueryRequest();

            request.BizContent = biz_content;
            IDictionary<string, string> param = request.GetParameters();

            return client.Execute(request);
        }


        /// <summary>
        /// 消费返回分析
        /// </summary>
        /// <param name="payResponse"></param>
        /// <param name="zfbResponse"></param>
        /// <returns></returns>
        private static int PayReturn(
            string sPosId, string sDir
            , AlipayTradePayResponse payResponse, PosO2OResponse_zfb zfbResponse)
        {
            // Maps a barcode-pay reply into zfbResponse and returns -1, 0 or 1. Error replies keep
            // Msg and SubMsg as in PrecreateReturn. For a non-error reply the trade numbers, buyer
            // id and total are copied first, and then Code decides the result.
            CommonUtils.WriteVELLAVANLog(1, sPosId, sDir, "<2.8.1>处理 返回数据:" + payResponse.Body);


            int iReturn = -1;
            if (payResponse.IsError)
            {
                // Same Msg and SubMsg joining as in PrecreateReturn.
                zfbResponse.Error = payResponse.SubMsg == "" ? payResponse.Msg : payResponse.Msg + "," + payResponse.SubMsg;

                return iReturn;
            }

            if (!payResponse.IsError)
            {                
                zfbResponse.Error = payResponse.Msg;
                zfbResponse.Out_trade_no = payResponse.OutTradeNo;   
                zfbResponse.Trade_no = payResponse.TradeNo;          //交易流水号
                zfbResponse.Buyer_user_id = payResponse.BuyerUserId; //用户号
                // A null buyer id becomes the empty string, so callers can log it without a null
                // check.
                if (string.IsNullOrEmpty(zfbResponse.Buyer_user_id))
                {
                    zfbResponse.Buyer_user_id = "";
                }
                else
                {
                    zfbResponse.Buyer_user_id.Equals("");
                }
                CommonUtils.WriteVELLAVANLog(1, sPosId, sDir, "<2.8.5> 处理完成");

                zfbResponse.Total_fee = payResponse.TotalAmount;

                // Code 10003 gives 1 and fills no channel list. Code 10000 gives 0 and fills
                // fundList. Any other code gives -1 while Error holds Msg.
                if (payResponse.Code == "10003")
                {
                    iReturn = 1;
                    return iReturn;
                }
                if (payResponse.Code == "10000")
                {
                    iReturn = 0;
                    //Fund_channel 支付渠道列表
                    if (payResponse.FundBillList != null)
                    {
                        // Each bill entry is converted with StringToMoney and appended in gateway
                        // order; a null FundBillList leaves fundList empty.
                        for (int i = 0; i < payResponse.FundBillList.Count; i++)
                        {
                            ChannelItem item = new ChannelItem();
                            item.Amount = CommonUtils.StringToMoney(payResponse.FundBillList[i].Amount);  //渠道支付金额
                            item.ChannelId = payResponse.FundBillList[i].FundChannel;     //渠道ID
                            zfbResponse.fundList.Add(item);
                        }
                    }
                    return iReturn;
                }

                return iReturn;
            }
            return iReturn;
        }

        /// <summary>
        /// Logging and timing wrapper for the query worker, tagged ZFB2Query. The input line
        /// records only the POS and the merchant order number.
        /// </summary>
        public static int PosPay_o2o_zfb_v2_Query(PosO2ORequest request, out PosO2OResponse response)
        {
            //获取日志打印内容
            string successFlag = "收款台[" + request.Req_Work.PosId+"] 外部订订单号[" + request.Req_Work.OutTradeNo + "]";
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId
                , appQuery
                , successFlag
            );
            string desc = "[支付宝2] <查询>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.2>处理参数:" + successFlag);
            //计时记录
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            int nInt = DoPosPay_o2o_zfb_v2_Query(request, out response);
            //计时结束
            sw.Stop();
            string elapsePart = sw.ElapsedMilliseconds.ToString() + "ms";

            //记录输出日志信息
            string retParam = "";
            retParam = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appQuery, elapsePart, nInt, retParam);

            return nInt;
        }
        /// <summary>
        /// 【查询】
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private static int DoPosPay_o2o_zfb_v2_Query(PosO2ORequest request, out PosO2OResponse response)
        {
            // Query worker. It asks the gateway for the state of OutTradeNo, maps channel amounts
            // as the barcode-pay worker does, reports the payment time through OutRefundNo, and
            // translates the trade status into display text. An unknown status makes it return -1
            // even though the call itself succeeded.
            response = new PosO2OResponse();

            string gateway_url = "https://openapi.alipay.com/gateway.do";
            DateTime app_sys_time = DateTime.Now;
            app_sys_time = app_sys_time.AddMinutes(45);
            string time_expire = app_sys_time.ToString("yyyy-MM-dd HH:mm:ss");  //支付宝有效时间,交易自动关闭时间
            string version = "1.0";
            string desc = "[支付宝2] <查询>";



            #region <2.1.1>---加载配置文件参数
            bool isUseConfig = true;

            string strIsUseConfig = ConfigurationManager.AppSettings[CommonUtils.CONFIG_USECONFIGKEY];
            if (string.IsNullOrEmpty(strIsUseConfig))
            {
                strIsUseConfig = "";
            }
            if (strIsUseConfig.Equals("N"))
            {
                //不读取配置：固定写死商品名
                isUseConfig = false;
            }
            else if (strIsUseConfig.Equals("NOT"))
            {
                //不读取配置：写本地商品名
                isUseConfig = false;
            }
            #endregion

            try
            {

                #region <2.2>-生成返回报文
                StringBuilder xmlSb = new StringBuilder();

                // The query identifies the order only by the merchant's out_trade_no; the expiry
                // computed above is not part of this body.
                xmlSb.Append("{\"out_trade_no\":\"" + JsonText(request.Req_Work.OutTradeNo) + "\"}");

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + xmlSb.ToString());
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.3>请求数据:" + xmlSb.ToString());
                #endregion

                #region <2.5>---加载配置文件中私钥信息
                string _merchant_private_key = "";
                string _alipay_public_key = "";

                // Same key selection as in the precreate worker, including blanking Seller on the
                // request when configured keys are used.
                if (isUseConfig)
                {
                    _merchant_private_key = Config.Merchant_private_key;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.1.1.1>私钥 按配置[***]");
                    _alipay_public_key = Config.Alipay_public_key;
                    request.Req_Base.Seller = "";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.2.1.1>公钥 按配置[" + _alipay_public_key + "] 清空Seller[" + request.Req_Base.Seller + "]");
                }
                else
                {
                    if (request.Req_Base.Key_o2o == null || request.Req_Base.Key_o2o == "")
                    {
                        _merchant_private_key = Config.Merchant_private_key;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.1.1>私钥 按配置[***]");
                    }
                    else
                    {
                        _merchant_private_key = request.Req_Base.Key_o2o;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.1.2>私钥 按报文传入的Key_o2o [***]");
                    }

                    if (request.Req_Base.Seller == null || request.Req_Base.Seller == "")
                    {
                        _alipay_public_key = Config.Alipay_public_key;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.2.1>公钥 按配置[" + _alipay_public_key + "]");
                    }
                    else
                    {
                        _alipay_public_key = request.Req_Base.Seller;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.2.2>公钥 按报文传入的Seller [" + _alipay_public_key + "]");
                    }
                }
                #endregion
                #region <2.6>-提交客户端
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.6>输入数据:Mch_Id[" + request.Req_Base.Mch_Id + "] ver[" + version + "] 公[" + _alipay_public_key + "] 私[***]");

                bool keyFromFile = true;
                IAopClient client = new DefaultAopClient(gateway_url,
                    request.Req_Base.Mch_Id,
                    _merchant_private_key,
                    "",
                    version, sign_type, _alipay_public_key,
                    input_charset, 
                    keyFromFile);
                // Query sends an AlipayTradeQueryRequest built from that body.
                AlipayTradeQueryResponse response1 = Query(client, xmlSb.ToString());
                
                if (response1 == null)
                {
                    response.ReturnMsg = "调用接口返回对象为null";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }


                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + response1.Body);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.7>返回数据:" + response1.Body);

                #endregion
                #region <3.1>---处理返回数据
                PosO2OResponse_zfb zfbResponse = new PosO2OResponse_zfb();
                // QueryReturn copies the status, numbers, buyer OpenId, total, payment date and
                // channel list, or fills Error on a gateway error.
                if (!QueryReturn(response1, zfbResponse))
                {
                    response.ReturnMsg = zfbResponse.Error;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.2> 错误:" + response.ReturnMsg);
                    return -1;
                }

                response.ReturnMsg = "查询成功";
                //支付方式金额汇总
                for (int i = 0; i <= zfbResponse.fundList.Count - 1; i++)
                {
                    // Same channel split as in the barcode-pay worker: account channels go to
                    // ActTotalFee, MCOUPON and MDISCOUNT to CouponFee_Shop, and the rest to
                    // CouponFee.
                    if ((zfbResponse.fundList[i].ChannelId == "ALIPAYACCOUNT") ||
                           (zfbResponse.fundList[i].ChannelId == "FINANCEACCOUNT") ||
                           (zfbResponse.fundList[i].ChannelId == "PCREDIT")||
                           (zfbResponse.fundList[i].ChannelId == "PCARD")
                       )
                    {
                        response.ActTotalFee += zfbResponse.fundList[i].Amount;
                    }
                    else if ((zfbResponse.fundList[i].ChannelId == "MCOUPON") ||
                        (zfbResponse.fundList[i].ChannelId == "MDISCOUNT")
                       )
                    {
                        response.CouponFee_Shop += zfbResponse.fundList[i].Amount;
                    }
                    else
                    {
                        response.CouponFee += zfbResponse.fundList[i].Amount;
                    }
                }
                response.OutRefundNo = "";
                response.RefundId = "";

                //交易付款时间
                if (string.IsNullOrEmpty(response.OutRefundNo))
                {
                    response.OutRefundNo = "";
                }
                // OutRefundNo is reused to carry the payment time taken from SendPayDate; for an
                // order that has not been paid it may be null or empty.
                response.OutRefundNo = zfbResponse.PayTime;

                response.OutTradeNo = zfbResponse.Out_trade_no;
                response.TradeState = zfbResponse.Trade_status;
                response.TransactionId = zfbResponse.Trade_no;
                response.UserId = zfbResponse.Buyer_user_id;


                //为了维护，设置翻译交易状态
                switch (response.TradeState)
                {
                    // The raw status is replaced by display text for WAIT_BUYER_PAY, TRADE_CLOSED,
                    // TRADE_SUCCESS, TRADE_PENDING and TRADE_FINISHED. Any other value, including
                    // null, returns -1 with the raw status in ReturnMsg and skips the outcome log
                    // line below.
                    case "WAIT_BUYER_PAY":	//交易创建，等待买家付款。
                        response.TradeState = "等待付款中";
                        break;
                    case "TRADE_CLOSED":	//未付款交易超时关闭，或支付完成后全额退款。
                        response.TradeState = "交易已关闭";
                        break;
                    case "TRADE_SUCCESS":	//交易支付成功。
                        response.TradeState = "支付成功";
                        break;
                    case "TRADE_PENDING":	//交易结算中。
                        response.TradeState = "买家付款完成，等待卖家收款";
                        break;
                    case "TRADE_FINISHED":	//交易成功且结束，即不可再做任何操作。
                        response.TradeState = "交易已结束";
                        break;
                    default:
                        response.ReturnMsg = "交易状态不明[" + response.TradeState + "]";
                        return -1;
                }
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.7> 状态:" + response.TradeState + " 提示:" + response.ReturnMsg);
                #endregion

                return 0;
            }
            catch (Exception ex)
            {
                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.3> 错误:" + response.ReturnMsg);
                return -1;
            }
        }

        private static AlipayTradeQueryResponse Query(IAopClient client
            , string biz_content
            )
        {
            AlipayTradeQueryRequest request = new AlipayTradeQueryRequest();

            request.BizContent = biz_content;
            IDictionary<string, string> param = request.GetParameters();

            return client.Execute(request);
        }

        /// <summary>
        /// 查询返回分析
        /// </summary>
        /// <param name="queryResponse"></param>
        /// <param name="zfbResponse"></param>
        /// <returns></returns>
        private static bool QueryReturn(AlipayTradeQueryResponse queryResponse, PosO2OResponse_zfb zfbResponse)
        {
            // Maps a query reply. On IsError only Error is filled and false is returned. Otherwise
            // the fields are copied, with OpenId used as the buyer id and SendPayDate as PayTime,
            // and the FundBillList entries become ChannelItems.
            bool bReturn = false;
            if (queryResponse.IsError)
            {
                zfbResponse.Error = queryResponse.SubMsg == "" ? queryResponse.Msg : queryResponse.Msg + "," + queryResponse.SubMsg;

                return bReturn;
            }

            if (!queryResponse.IsError)
            {
                bReturn = true;
                zfbResponse.Error = queryResponse.Msg;
                zfbResponse.Trade_no = queryResponse.TradeNo;
                zfbResponse.Out_trade_no = queryResponse.OutTradeNo;
                zfbResponse.Buyer_user_id = queryResponse.OpenId;
                zfbResponse.Trade_status = queryResponse.TradeStatus;
                zfbResponse.Total_fee = queryResponse.TotalAmount;
                zfbResponse.PayTime = queryResponse.SendPayDate;

                //Fund_channel 支付渠道列表
                if (queryResponse.FundBillList != null)
                {
                    // Amounts go through StringToMoney; a null FundBillList leaves fundList empty.
                    for (int i = 0; i < queryResponse.FundBillList.Count; i++)
                    {
                        ChannelItem item = new ChannelItem();
                        item.Amount = CommonUtils.StringToMoney(queryResponse.FundBillList[i].Amount);  //渠道支付金额
                        item.ChannelId = queryResponse.FundBillList[i].FundChannel;     //渠道ID
                        zfbResponse.fundList.Add(item);
                    }
                }

                return bReturn;
            }
            return bReturn;
        }

        /// <summary>
        /// Logging and timing wrapper for refunds, tagged ZFB2Refund. The input line records both
        /// the order being refunded and the new refund order number.
        /// </summary>
        public static int PosPay_o2o_zfb_v2_Refund(PosO2ORequest request, out PosO2OResponse response)
        {
            string desc = "收款台[" + request.Req_Work.PosId + "] 原外部订单[" + request.Req_Work.OutTradeNo_Old + "] 外部退货订单[" + request.Req_Work.OutTradeNo + "] 退款金额["
                + request.Req_Work.TotalFee + "] 操作人[" + request.Req_Work.PersonId + "]";
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId
                , appRefund
                , desc
            );
            string successFlag = "[支付宝2] <退款>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, successFlag + "<2.2>处理参数:" + desc);
            //计时记录
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            int nInt = DoPosPay_o2o_zfb_v2_Refund(request, out response);
            //计时结束
            sw.Stop();
            string elapsePart = sw.ElapsedMilliseconds.ToString() + "ms";

            string retParam = "";
            retParam = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appRefund, elapsePart, nInt, retParam);

            return nInt;
        }

        /// <summary>
        /// 【退款】
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private static int DoPosPay_o2o_zfb_v2_Refund(PosO2ORequest request, out PosO2OResponse response)
        {
            // Refund worker. It identifies the paid order, asks for refund_amount equal to
            // TotalFee under refund request number OutTradeNo, and accepts the result only when
            // RefundReturn reports that money moved. The returned amounts come from the
            // per-channel refund details.
            response = new PosO2OResponse();
            string gateway_url = "https://openapi.alipay.com/gateway.do";
            DateTime app_sys_time = DateTime.Now;
            app_sys_time = app_sys_time.AddMinutes(45);
            string time_expire = app_sys_time.ToString("yyyy-MM-dd HH:mm:ss");  //支付宝有效时间,交易自动关闭时间
            string version = "1.0";
            string desc = "[支付宝2] <退款>";

            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.1>处理线下线上店:" + request.Req_Work.ShopId);

            #region <2.1.1>---加载配置文件参数
            bool isUseConfig = true;

            string strIsUseConfig = ConfigurationManager.AppSettings[CommonUtils.CONFIG_USECONFIGKEY];
            if (string.IsNullOrEmpty(strIsUseConfig))
            {
                strIsUseConfig = "";
            }
            if (strIsUseConfig.Equals("N"))
            {
                //不读取配置：固定写死商品名
                isUseConfig = false;
            }
            else if (strIsUseConfig.Equals("NOT"))
            {
                //不读取配置：写本地商品名
                isUseConfig = false;
            }
            #endregion

            #region <2.1.2>---
            bool bDisCount = false;
            string storeId_offline = "";
            string storeId_online = "";
            storeId_offline = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_OFFLINE, false);
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.2>线下店:" + storeId_offline);
            storeId_online = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_ONLINE, false);
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3>线上店:" + storeId_online);

            if (string.IsNullOrEmpty(storeId_online))
            {
                storeId_online = "";
            }
            if (string.IsNullOrEmpty(storeId_offline))
            {
                storeId_offline = "";
            }

            // bDisCount needs both store ids, as in the precreate worker. Only store_id depends on
            // it, since the refund body has no alipay_store_id.
            if (!storeId_offline.Equals("") && !storeId_online.Equals(""))
            {
                //检查线上线下门店代码是否存在
                bDisCount = true;
            }
            #endregion

            try
            {
                #region <2.2>-生成返回报文
                StringBuilder xmlSb = new StringBuilder();
                // Choosing the key of the paid order: a TransactionId_Old starting with 20 is sent
                // as the gateway trade_no. Otherwise it is sent as out_trade_no, except that
                // Param3 THC, in any case here, sends OutTradeNo_Old instead. A one-character
                // TransactionId_Old makes Substring throw, and the catch turns that into -1.
                if(!string.IsNullOrEmpty(request.Req_Work.TransactionId_Old) && request.Req_Work.TransactionId_Old.Substring(0,2).Equals("20"))
                {
                    xmlSb.Append("{\"trade_no\":\"" + JsonText(request.Req_Work.TransactionId_Old) + "\",");
                }
                else
                {
                    if (string.IsNullOrEmpty(request.Req_Work.Param3))
                    {
                        xmlSb.Append("{\"out_trade_no\":\"" + JsonText(request.Req_Work.TransactionId_Old) + "\",");
                    }
                    else if (request.Req_Work.Param3.ToUpper().Equals("THC"))
                    {
                        //特惠退货逻辑
                        xmlSb.Append("{\"out_trade_no\":\"" + JsonText(request.Req_Work.OutTradeNo_Old) + "\",");
                    }
                    else
                    {
                        xmlSb.Append("{\"out_trade_no\":\"" + JsonText(request.Req_Work.TransactionId_Old) + "\",");
                    }
                }
                
                // refund_amount is TotalFee as the request holds it, already divided by 100 when
                // the dispatcher saw Param3 THC.
                xmlSb.Append("\"refund_amount\":\"" + JsonText(request.Req_Work.TotalFee) + "\",");

                if (bDisCount && !storeId_offline.Equals(""))
                {
                    xmlSb.Append("\"store_id\":\"" + JsonText(storeId_offline) + "\",");
                }
                else
                {
                    xmlSb.Append("\"store_id\":\"" + JsonText(request.Req_Work.ShopId) + "\",");
                }
                // out_request_no carries this refund's OutTradeNo, which is also returned to the
                // caller as OutRefundNo.
                xmlSb.Append("\"terminal_id\":\"" + JsonText(request.Req_Work.PosId) + "\"," +
                        "\"out_request_no\":\"" + JsonText(request.Req_Work.OutTradeNo) + "\"}");

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + xmlSb.ToString());
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.3>请求数据:" + xmlSb.ToString());
                #endregion

                #region <2.5>---加载配置文件中私钥信息
                string _merchant_private_key = "";
                string _alipay_public_key = "";

                // Same key selection as in the other workers; the refund body was built before
                // Seller can be blanked here.
                if (isUseConfig)
                {
                    _merchant_private_key = Config.Merchant_private_key;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.1.1.1>私钥 按配置[***]");
                    _alipay_public_key = Config.Alipay_public_key;
                    request.Req_Base.Seller = "";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.2.1.1>公钥 按配置[" + _alipay_public_key + "] 清空Seller[" + request.Req_Base.Seller + "]");
                }
                else
                {
                    if (request.Req_Base.Key_o2o == null || request.Req_Base.Key_o2o == "")
                    {
                        _merchant_private_key = Config.Merchant_private_key;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.1.1>私钥 按配置[***]");
                    }
                    else
                    {
                        _merchant_private_key = request.Req_Base.Key_o2o;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.1.2>私钥 按报文传入的Key_o2o [***]");
                    }

                    if (request.Req_Base.Seller == null || request.Req_Base.Seller == "")
                    {
                        _alipay_public_key = Config.Alipay_public_key;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.2.1>公钥 按配置[" + _alipay_public_key + "]");
                    }
                    else
                    {
                        _alipay_public_key = request.Req_Base.Seller;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.2.2>公钥 按报文传入的Seller [" + _alipay_public_key + "]");
                    }
                }
                #endregion
                #region <2.6>-提交客户端
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.6>输入数据:Mch_Id[" + request.Req_Base.Mch_Id + "] ver[" + version + "] 公[" + _alipay_public_key + "] 私[***]");

                bool keyFromFile = true;
                IAopClient client = new DefaultAopClient(gateway_url,
                    request.Req_Base.Mch_Id,
                    _merchant_private_key,
                    "",
                    version, sign_type, _alipay_public_key,
                    input_charset, 
                    keyFromFile);
                // Refund sends an AlipayTradeRefundRequest built from that body.
                AlipayTradeRefundResponse response1 = Refund(client, xmlSb.ToString());

                if (response1 == null)
                {
                    response.ReturnMsg = "调用接口返回对象为null";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }


                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + response1.Body);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.7>返回数据:" + response1.Body);

                #endregion
                #region <3.1>---处理返回数据
                PosO2OResponse_zfb zfbResponse = new PosO2OResponse_zfb();
                // RefundReturn returns false both for gateway errors and for accepted replies
                // whose fund_change is not Y; either way Error becomes ReturnMsg.
                if (!RefundReturn(request, response1, zfbResponse))
                {
                    response.ReturnMsg = zfbResponse.Error;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.2> 错误:" + response.ReturnMsg);
                    return -1;
                }

                response.ReturnMsg = "退款成功";
                // The three totals come back from RefundReturn as double strings and are converted
                // to money again with StringToMoney.
                response.ActTotalFee = CommonUtils.StringToMoney(zfbResponse.Refund_fee);
                response.CouponFee_Shop = CommonUtils.StringToMoney(zfbResponse.Refund_coupon_fee_Shop);
                response.CouponFee = CommonUtils.StringToMoney(zfbResponse.Refund_coupon_fee);
                // OutRefundNo reports this refund's own number, and OutTradeNo reports the order
                // number returned by the gateway.
                response.OutRefundNo = request.Req_Work.OutTradeNo;
                response.RefundId = "";
                response.OutTradeNo = zfbResponse.Out_trade_no;
                response.TradeState = zfbResponse.Trade_status;
                response.TransactionId = zfbResponse.Trade_no;
                response.UserId = zfbResponse.Buyer_user_id;
                #endregion
                return 0;
            }
            catch (Exception ex)
            {
                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.3> 错误:" + response.ReturnMsg);
                return -1;
            }
        }

        private static AlipayTradeRefundResponse Refund(IAopClient client
            , string biz_content
            )
        {
            AlipayTradeRefundRequest request = new AlipayTradeRefundRequest();

            request.BizContent = biz_content;
            IDictionary<string, string> param = request.GetParameters();

            return client.Execute(request);
        }

        /// <summary>
        /// 退货申请返回分析
        /// </summary>
        /// <param name="refundResponse"></param>
        /// <param name="zfbResponse"></param>
        /// <returns></returns>
        private static bool RefundReturn(PosO2ORequest request, AlipayTradeRefundResponse refundResponse, PosO2OResponse_zfb zfbResponse)
        {
            // Maps a refund reply. Error replies keep Msg and SubMsg as elsewhere. Accepted
            // replies copy the numbers, OpenId, fund_change and refund fee, then read Body again
            // to reach refund_detail_item_list, sum its amounts per channel group into three
            // strings, and finally require fund_change to be Y.
            bool bReturn = false;
            string desc = "[支付宝2] <退款>";
            if (refundResponse.IsError)
            {
                zfbResponse.Error = refundResponse.SubMsg == "" ? refundResponse.Msg : refundResponse.Msg + "," + refundResponse.SubMsg;

                return bReturn;
            }

            if (!refundResponse.IsError)
            {
                bReturn = true;
                zfbResponse.Error = refundResponse.Msg;
                zfbResponse.Trade_no = refundResponse.TradeNo;
                zfbResponse.Out_trade_no = refundResponse.OutTradeNo;
                zfbResponse.Buyer_user_id = refundResponse.OpenId;
                zfbResponse.Fund_change = refundResponse.FundChange;
                zfbResponse.Total_fee = refundResponse.RefundFee;

                // nRefund_Coupon_Fee sums the account channels and becomes Refund_fee,
                // nRefund_Coupon_Fee_Shop sums MCOUPON and MDISCOUNT, and nRefund_Coupon_Fee_Total
                // sums all other channels.
                double nRefund_Coupon_Fee = 0;          //退款金额->实收金额:退给用户
                double nRefund_Coupon_Fee_Total = 0;    //退券金额:聚合
                double nRefund_Coupon_Fee_Shop = 0;     //退Shop券

                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<3.1.1> 退款处理: "+refundResponse.Body);

                // Channel details are read from the raw Body deserialised into
                // AlipayRefundResponse. Body must therefore contain alipay_trade_refund_response
                // with a refund_detail_item_list, or the Count access throws and the caller's
                // catch returns -1.
                AlipayRefundResponse refundItem_Response = PbUtil.Deserialize<AlipayRefundResponse>(refundResponse.Body);
                // This line goes to the folder named by the logPath app setting, not to the
                // request's LogPath.
                CommonUtils.WriteInputString(ConfigurationManager.AppSettings["logPath"], "refundResponse.ChannelItemList: " + refundItem_Response.alipay_trade_refund_response.refund_detail_item_list.Count);
                //退款渠道明细列表
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<3.1.2> 退款渠道数:" + refundItem_Response.alipay_trade_refund_response.refund_detail_item_list.Count);

                // The grouping matches the barcode-pay worker. Double.Parse uses the current
                // culture, so amounts such as 9.50 depend on a dot decimal separator in that
                // culture.
                foreach (ChannelItem2 channelItem in refundItem_Response.alipay_trade_refund_response.refund_detail_item_list)
                {
                    if (channelItem.fund_channel.Equals("ALIPAYACCOUNT") ||
                           (channelItem.fund_channel.Equals("FINANCEACCOUNT")) ||
                           (channelItem.fund_channel.Equals("PCREDIT")) ||
                           (channelItem.fund_channel.Equals("PCARD")
                       )
                     )
                    {
                        nRefund_Coupon_Fee += Double.Parse(channelItem.amount);
                    }
                    else if ((channelItem.fund_channel.Equals("MCOUPON")) ||
                        (channelItem.fund_channel.Equals("MDISCOUNT")
                       )
                       )
                    {
                        nRefund_Coupon_Fee_Shop += Double.Parse(channelItem.amount);
                    }
                    else
                    {
                        nRefund_Coupon_Fee_Total += Double.Parse(channelItem.amount);
                    }
                }

                //退券金额
                zfbResponse.Refund_coupon_fee = nRefund_Coupon_Fee_Total.ToString();

                //退款金额
                zfbResponse.Refund_fee = nRefund_Coupon_Fee.ToString();

                //Shop退券
                zfbResponse.Refund_coupon_fee_Shop = nRefund_Coupon_Fee_Shop.ToString();


                CommonUtils.WriteInputString(ConfigurationManager.AppSettings["logPath"],
                    "zfbResponse.Refund_coupon_fee: " + zfbResponse.Refund_coupon_fee + ",zfbResponse.Refund_fee: " + zfbResponse.Refund_fee +
                    "zfbResponse.Refund_coupon_fee_Shop: " + zfbResponse.Refund_coupon_fee_Shop);
                // For details ALIPAYACCOUNT 9.50 and MCOUPON 0.50, the strings are Refund_fee 9.5,
                // Refund_coupon_fee_Shop 0.5 and Refund_coupon_fee 0, since double.ToString drops
                // trailing zeros.
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<3.1.3> 退券金额: " + zfbResponse.Refund_coupon_fee + "退Shop券金额: " + zfbResponse.Refund_coupon_fee_Shop + " 退款金额:" + zfbResponse.Refund_fee);

                #region 验证退货是否成功
                //退货申请失败也返回，要解析才知道是否成功
                if (!zfbResponse.Fund_change.ToUpper().Equals("Y"))
                {
                    // An accepted reply whose fund_change is not Y is reported as a failure, with
                    // a note appended to Msg. A null fund_change throws on ToUpper and ends as -1
                    // in the caller's catch.
                    bReturn = false;
                    zfbResponse.Error = zfbResponse.Error + ",退货资金没有发生变动";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<3.4.1> 错误: " + zfbResponse.Error);
                }
                #endregion

                return bReturn;
            }
            return bReturn;
        }



        /// <summary>
        /// Logging and timing wrapper for cancellation, tagged ZFB2Cancel; the target is the
        /// request's current OutTradeNo.
        /// </summary>
        public static int PosPay_o2o_zfb_v2_Cancel(PosO2ORequest request, out PosO2OResponse response)
        {
            //获取日志打印内容
            string successFlag = "收款台[" + request.Req_Work.PosId + "] 外部订单号[" + request.Req_Work.OutTradeNo + "]";
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId
                , appCancel
                , successFlag
            );
            string desc = "[支付宝2] <关闭单据>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.2>处理参数:" + successFlag);
            //计时记录
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            int nInt = DoPosPay_o2o_zfb_v2_Cancel(request, out response);
            //计时结束
            sw.Stop();
            string elapsePart = sw.ElapsedMilliseconds.ToString() + "ms";

            //记录输出日志信息
            string retParam = "";
            retParam = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appCancel, elapsePart, nInt, retParam);

            return nInt;
        }

        /// <summary>
        /// 【撤销】
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private static int DoPosPay_o2o_zfb_v2_Cancel(PosO2ORequest request, out PosO2OResponse response)
        {
            // Cancel worker. It sends an AlipayTradeCancelRequest for OutTradeNo and treats the
            // cancel as done only when the gateway accepts it and does not ask for a retry. On
            // success every amount field is zero.
            response = new PosO2OResponse();

            string gateway_url = "https://openapi.alipay.com/gateway.do";
            DateTime app_sys_time = DateTime.Now;
            app_sys_time = app_sys_time.AddMinutes(45);
            string time_expire = app_sys_time.ToString("yyyy-MM-dd HH:mm:ss");  //支付宝有效时间,交易自动关闭时间
            string version = "1.0";
            string desc = "[支付宝2] <关闭单据>";

            #region <2.1.1>---加载配置文件参数
            bool isUseConfig = true;

            string strIsUseConfig = ConfigurationManager.AppSettings[CommonUtils.CONFIG_USECONFIGKEY];
            if (string.IsNullOrEmpty(strIsUseConfig))
            {
                strIsUseConfig = "";
            }
            if (strIsUseConfig.Equals("N"))
            {
                //不读取配置：固定写死商品名
                isUseConfig = false;
            }
            else if (strIsUseConfig.Equals("NOT"))
            {
                //不读取配置：写本地商品名
                isUseConfig = false;
            }
            #endregion


            try
            {

                #region <2.2>-生成返回报文
                StringBuilder xmlSb = new StringBuilder();
                // Only out_trade_no is sent, so the cancel targets the merchant order number, not
                // TransactionId_Old.
                xmlSb.Append("{\"out_trade_no\":\"" + JsonText(request.Req_Work.OutTradeNo) + "\"}");

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + xmlSb.ToString());
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.3>请求数据:" + xmlSb.ToString());
                #endregion

                #region <2.5>---加载配置文件中私钥信息
                string _merchant_private_key = "";
                string _alipay_public_key = "";

                if (isUseConfig)
                {
                    _merchant_private_key = Config.Merchant_private_key;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.1.1.1>私钥 按配置[***]");
                    _alipay_public_key = Config.Alipay_public_key;
                    request.Req_Base.Seller = "";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.2.1.1>公钥 按配置[" + _alipay_public_key + "] 清空Seller[" + request.Req_Base.Seller + "]");
                }
                else
                {
                    if (request.Req_Base.Key_o2o == null || request.Req_Base.Key_o2o == "")
                    {
                        _merchant_private_key = Config.Merchant_private_key;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.1.1>私钥 按配置[***]");
                    }
                    else
                    {
                        _merchant_private_key = request.Req_Base.Key_o2o;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.1.2>私钥 按报文传入的Key_o2o [***]");
                    }

                    if (request.Req_Base.Seller == null || request.Req_Base.Seller == "")
                    {
                        _alipay_public_key = Config.Alipay_public_key;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.2.1>公钥 按配置[" + _alipay_public_key + "]");
                    }
                    else
                    {
                        _alipay_public_key = request.Req_Base.Seller;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.2.2>公钥 按报文传入的Seller [" + _alipay_public_key + "]");
                    }
                }
                #endregion
                #region <2.6>-提交客户端
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.6>输入数据:Mch_Id[" + request.Req_Base.Mch_Id + "] ver[" + version + "] 公[" + _alipay_public_key + "] 私[***]");

                bool keyFromFile = true;
                // Same client construction as in the other workers, with keyFromFile named
                // explicitly.
                IAopClient client = new DefaultAopClient(gateway_url,
                    request.Req_Base.Mch_Id,
                    _merchant_private_key,
                    "",
                    version, sign_type, _alipay_public_key,
                    input_charset, 
                    keyFromFile);
                AlipayTradeCancelResponse response1 = Cancel(client, xmlSb.ToString());

                if (response1 == null)
                {
                    response.ReturnMsg = "调用接口返回对象为null";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }


                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + response1.Body);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.7>返回数据:" + response1.Body);

                #endregion
                #region <3.1>---处理返回数据
                PosO2OResponse_zfb zfbResponse = new PosO2OResponse_zfb();
                // CancelReturn returns false for gateway errors and for replies flagged for retry,
                // with the reason in Error.
                if (!CancelReturn(response1, zfbResponse))
                {
                    response.ReturnMsg = zfbResponse.Error;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.2> 错误:" + response.ReturnMsg);
                    return -1;
                }

                response.ReturnMsg = "撤销成功";
                // A cancelled order moved no money that this response reports, so all three
                // amounts are set to zero.
                response.ActTotalFee = 0;
                response.CouponFee_Shop = 0;
                response.CouponFee = 0;
                response.OutRefundNo = "";
                response.RefundId = "";
                response.OutTradeNo = zfbResponse.Out_trade_no;
                response.TradeState = zfbResponse.Trade_status;
                response.TransactionId = zfbResponse.Trade_no;
                response.UserId = zfbResponse.Buyer_user_id;
                #endregion
                return 0;
            }

            catch (Exception ex)
            {
                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.3> 错误:" + response.ReturnMsg);
                return -1;
            }
        }

        private static AlipayTradeCancelResponse Cancel(IAopClient client
            , string biz_content
            )
        {
            AlipayTradeCancelRequest request = new AlipayTradeCancelRequest();

            request.BizContent = biz_content;
            IDictionary<string, string> param = request.GetParameters();

            return client.Execute(request);
        }

        /// <summary>
        /// 撤销返回分析
        /// </summary>
        /// <param name="cancelResponse"></param>
        /// <param name="zfbResponse"></param>
        /// <returns></returns>
        private static bool CancelReturn(AlipayTradeCancelResponse cancelResponse, PosO2OResponse_zfb zfbResponse)
        {
            // Maps a cancel reply. Errors keep Msg and SubMsg and also store RetryFlag without
            // acting on it. An accepted reply with retry_flag Y still becomes false, with a note
            // that the cancel may be sent again; any other flag gives true. A null RetryFlag on an
            // accepted reply throws on ToUpper.
            bool bReturn = false;
            if (cancelResponse.IsError)
            {
                zfbResponse.Error = cancelResponse.SubMsg == "" ? cancelResponse.Msg : cancelResponse.Msg + "," + cancelResponse.SubMsg;
                zfbResponse.Retry_flag = cancelResponse.RetryFlag;

                return bReturn;
            }

            if (!cancelResponse.IsError)
            {
                bReturn = true;
                zfbResponse.Error = cancelResponse.Msg;
                zfbResponse.Retry_flag = cancelResponse.RetryFlag;
                zfbResponse.Out_trade_no = cancelResponse.OutTradeNo;
                zfbResponse.Trade_no = cancelResponse.TradeNo;

                if (zfbResponse.Retry_flag.ToUpper().Equals("Y"))
                {
                    //可以重新发起撤销请求表示：当重试标记为"Y"时，表示可以对交易发起撤销，
                    //建议商户每间隔一段时间发起一次撤销重试操作，直至接口返回重试标记为"N"为止。
                    bReturn = false;
                    zfbResponse.Error = zfbResponse.Error + ",可以重发撤销请求";
                }

                return bReturn;
            }
            return bReturn;
        }

        public static int PosPay_GetCFG(PosO2ORequest request, out PosO2OResponse response)
        {
            // Logging and timing wrapper for the configuration fetch. It logs under the appSale
            // tag and records the order, amount and payment code fields of the request.
            string successFlag = "收款台[" + request.Req_Work.PosId 
                + " ] 外部订单[" + request.Req_Work.OutTradeNo
                + " ] 消费金额[" + request.Req_Work.TotalFee 
                + " ] 付款码[" + request.Req_Work.BuyerCode + "]";
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId
                , appSale
                , successFlag
            );
            string desc = "[支付宝2.0]<获取支付平台的配置>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.2>处理参数:" + successFlag);
            //计时记录
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            int nInt = DoPosPay_GetCFG(request, out response);
            //计时结束
            sw.Stop();
            string elapsePart = sw.ElapsedMilliseconds.ToString() + "ms";

            string retParam = "";
            retParam = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, elapsePart, nInt, retParam);

            return nInt;
        }
        /// <summary>
        /// 自动获取支付宝平台的配置信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private static int DoPosPay_GetCFG(PosO2ORequest request, out PosO2OResponse response)
        {
            // Reads platform connection settings through CommonUtils.DoGetAlipayConfig with index
            // 0 and packs them into fields that normally carry trade data. It returns 0 when the
            // helper returns 0, otherwise -1 with the helper's message appended.
            string desc = "[支付宝2.0]<获取支付平台的配置>";
            response = new PosO2OResponse();

            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.1.1>");
            try
            {
                int nIDE = 0; string msg = "";
                MobilePayConfig cfg = new MobilePayConfig();
                if (CommonUtils.DoGetAlipayConfig(request.Req_Work.PosId
                    , request.Req_Base.LogPath
                    , nIDE
                    , out cfg
                    , out msg
                    ) == 0)
                {
                    response.ReturnMsg = "获取微信配置成功";
                    response.ActTotalFee = 0;
                    response.CouponFee = 0;
                    response.CouponFee_Shop = 0;
                    response.OutRefundNo = "";
                    response.RefundId = "";
                    response.UserId = cfg.log;
                    // The settings are written as pipe-separated NAME=value pairs, for example
                    // KEY=k|MERID=m|SELLER=s|SUBJECT=x, while the connection URL goes to QrString.
                    response.OutRefundNo = "KEY=" + cfg.key + "|MERID=" + cfg.merchant + "|SELLER=" + cfg.seller + "|SUBJECT=" + cfg.subject;
                    response.QrString = cfg.url;
                    response.TradeState = "";
                    response.TransactionId = "";
                    response.UserId = "";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<3.1> 操作成功 :");
                    return 0;
                }
                else
                {
                    response.ReturnMsg = "微信取连接配置失败" + msg;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }
            }
            catch (Exception ex)
            {
                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.5> 错误:" + response.ReturnMsg);
                return -1;
            }
        }

        public static int PosPay_o2o_zfb_v2_DownBill(PosO2ORequest request, out PosO2OResponse response)
        {
            // Timing wrapper for the bill download. Here ShopId carries the bill date and account
            // entries, and no input or return line is written through WriteInputLog or
            // WriteReturnInput.
            string desc = "收款台[" + request.Req_Work.PosId + "] 下载日期[" + request.Req_Work.ShopId + "] ";
            string successFlag = "[支付宝2]<下载交易数据>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, successFlag + "<2.2>处理参数:" + desc);
            //计时记录
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            int nInt = DoPosPay_o2o_zfb_v2_DownBill(request, out response);
            //计时结束
            sw.Stop();
            string elapsePart = sw.ElapsedMilliseconds.ToString() + "ms";
            string retParam = "";
            retParam = response.ReturnMsg;
            return nInt;
        }



        private static int DoPosPay_o2o_zfb_v2_DownBill(PosO2ORequest request, out PosO2OResponse response)
        {
            // Bill download worker. It reads the bill date and account from ShopId, asks the
            // gateway for the download URL of that day's trade bill, then lets DoDownBill fetch,
            // unzip, read and store the CSV. A negative DoDownBill result becomes -1 with its
            // message.
            response = new PosO2OResponse();
            string gateway_url = "https://openapi.alipay.com/gateway.do";
            DateTime app_sys_time = DateTime.Now;
            app_sys_time = app_sys_time.AddMinutes(45);
            string time_expire = app_sys_time.ToString("yyyy-MM-dd HH:mm:ss");  //支付宝有效时间,交易自动关闭时间
            string version = "1.0";
            string desc = "[支付宝2]<下载数据>";


            #region <2.1.1>---加载配置文件参数
            bool isUseConfig = true;
            string strIsUseConfig = ConfigurationManager.AppSettings[CommonUtils.CONFIG_USECONFIGKEY];
            if (string.IsNullOrEmpty(strIsUseConfig))
            {
                strIsUseConfig = "";
            }
            if (strIsUseConfig.Equals("N"))
            {
                //不读取配置：固定写死商品名
                isUseConfig = false;
            }
            else if (strIsUseConfig.Equals("NOT"))
            {
                //不读取配置：写本地商品名
                isUseConfig = false;
            }


            app_sys_time = DateTime.Now;
            // billDate starts as today in yyyyMMdd form but is replaced by the STOREID_BILLDATE
            // entry of ShopId. sDay, derived from it by GetShortDate, is the date used in the CSV
            // file name, and strAct is the account part of that name.
            string billDate = app_sys_time.ToString("yyyyMMdd");     //账单日期
            string sDay = "";
            string strAct = "";
            billDate = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_BILLDATE, false);
            strAct = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.CONFIG_ACCCOUNT, false);
            sDay = CommonUtils.GetShortDate(billDate);
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3.3.1> [2018.07.09] 日期[" + billDate+"]  文件日期["+sDay+"]  帐户["+strAct+"] ");
            #endregion

            try
            {

                #region <2.2>-生成返回报文
                StringBuilder xmlSb = new StringBuilder();
                // bill_type trade requests the trade bill for the given bill_date.
                xmlSb.Append("{\"bill_type\":\"trade\",");
                xmlSb.Append("\"bill_date\":\"" + JsonText(billDate) + "\"}");

                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.3>请求数据:" + xmlSb.ToString());
                #endregion
                #region <2.5>---加载配置文件中私钥信息
                string _merchant_private_key = "";
                string _alipay_public_key = "";

                // Same key selection as in the other workers; a null Seller is turned into the
                // empty string here as well.
                if (isUseConfig)
                {
                    _merchant_private_key = Config.Merchant_private_key;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.1.1.1>私钥 按配置[***]");
                    _alipay_public_key = Config.Alipay_public_key;
                    request.Req_Base.Seller = "";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.2.1.1>公钥 按配置[" + _alipay_public_key + "] 清空Seller[" + request.Req_Base.Seller + "]");
                }
                else
                {
                    if (request.Req_Base.Key_o2o == null || request.Req_Base.Key_o2o == "")
                    {
                        _merchant_private_key = Config.Merchant_private_key;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.1.1>私钥 按配置[***]");
                    }
                    else
                    {
                        _merchant_private_key = request.Req_Base.Key_o2o;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.1.2>私钥 按报文传入的Key_o2o [***]");
                    }

                    if (request.Req_Base.Seller == null || request.Req_Base.Seller == "")
                    {
                        _alipay_public_key = Config.Alipay_public_key;
                        request.Req_Base.Seller = "";
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.2.1>公钥 按配置[" + _alipay_public_key + "] 清空Seller[" + request.Req_Base.Seller + "]");
                    }
                    else
                    {
                        _alipay_public_key = request.Req_Base.Seller;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.2.2>公钥 按报文传入的Seller [" + _alipay_public_key + "]");
                    }
                }
                #endregion

                #region 下载交易报表
                bool keyFromFile = true;
                // Same client settings as the trade workers, typed as DefaultAopClient here.
                DefaultAopClient cs = new DefaultAopClient(gateway_url,
                    request.Req_Base.Mch_Id,
                    _merchant_private_key,
                    "",
                    version, sign_type, _alipay_public_key,
                    input_charset,
                    keyFromFile);
                AlipayDataDataserviceBillDownloadurlQueryRequest orderRequest =
                            new AlipayDataDataserviceBillDownloadurlQueryRequest();
                orderRequest.BizContent = xmlSb.ToString();
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.7.1>请求数据:" + orderRequest.BizContent.ToString());
                AlipayDataDataserviceBillDownloadurlQueryResponse orderResponse =
                            cs.Execute(orderRequest);

                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.7.2>返回数据:" + orderResponse.Body);

                string sUrl = "";
                string sBackMsg = "";
                // An empty BillDownloadUrl makes DoDownBill return -1 with its empty-address
                // message.
                sUrl = orderResponse.BillDownloadUrl;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.7.3.1>下载地址:" + sUrl);

                // sDay, not billDate, is passed as the file-name date, and strAct as the account.
                int nDown = DoDownBill(request.Req_Work.PosId, request.Req_Base.LogPath, sUrl, sDay, strAct, ref sBackMsg);

                #endregion

                #region <3.1>---处理返回数据
                PosO2OResponse_zfb zfbResponse = new PosO2OResponse_zfb();
                // nInt takes DoDownBill's result, and sBackMsg becomes the error text used below.
                int nInt = nDown;
                zfbResponse.Error = sBackMsg;
                if (nInt < 0)
                {
                    response.ReturnMsg = zfbResponse.Error;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }

                //待确认(等待用户付款)
                if (nInt == 1)
                {
                    response.ReturnMsg = "等待付款中";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.2> 提示:" + response.ReturnMsg);
                    return 1;
                }

                response.ReturnMsg = "交易成功";
                #endregion
                return 0;
            }
            catch (Exception ex)
            {
                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.2> 错误:" + response.ReturnMsg);
                return -1;
            }

        }
        private static int DoPosPay_o2o_zfb_v2_DownBill_Old(PosO2ORequest request, out PosO2OResponse response)
        {
            // Bill download worker that passes billDate itself as the file-name date and an empty
            // account name to DoDownBill. It does not inspect DoDownBill's result: after the call
            // it returns 0 unless an exception was thrown.
            response = new PosO2OResponse();
            string gateway_url = "https://openapi.alipay.com/gateway.do";
            DateTime app_sys_time = DateTime.Now;
            app_sys_time = app_sys_time.AddMinutes(45);
            string time_expire = app_sys_time.ToString("yyyy-MM-dd HH:mm:ss");  //支付宝有效时间,交易自动关闭时间
            string version = "1.0";
            string desc = "[支付宝2]<下载数据>";


            #region <2.1.1>---加载配置文件参数
            bool isUseConfig = true;
            string strIsUseConfig = ConfigurationManager.AppSettings[CommonUtils.CONFIG_USECONFIGKEY];
            if (string.IsNullOrEmpty(strIsUseConfig))
            {
                strIsUseConfig = "";
            }
            if (strIsUseConfig.Equals("N"))
            {
                //不读取配置：固定写死商品名
                isUseConfig = false;
            }
            else if (strIsUseConfig.Equals("NOT"))
            {
                //不读取配置：写本地商品名
                isUseConfig = false;
            }


            app_sys_time = DateTime.Now;
            string billDate = app_sys_time.ToString("yyyyMMdd");     //账单日期
            // The ShopId entry replaces today's date, as in the worker above.
            billDate = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_BILLDATE, false);
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1.3.3.1> [2018.07.09] 日期[" + billDate+"] ");
            #endregion

            try
            {

                #region <2.2>-生成返回报文
                StringBuilder xmlSb = new StringBuilder();
                xmlSb.Append("{\"bill_type\":\"trade\",");
                xmlSb.Append("\"bill_date\":\"" + JsonText(billDate) + "\"}");

                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.3>请求数据:" + xmlSb.ToString());
                #endregion
                #region <2.5>---加载配置文件中私钥信息
                string _merchant_private_key = "";
                string _alipay_public_key = "";

                if (isUseConfig)
                {
                    _merchant_private_key = Config.Merchant_private_key;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.1.1.1>私钥 按配置[***]");
                    _alipay_public_key = Config.Alipay_public_key;
                    request.Req_Base.Seller = "";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.2.1.1>公钥 按配置[" + _alipay_public_key + "] 清空Seller[" + request.Req_Base.Seller + "]");
                }
                else
                {
                    if (request.Req_Base.Key_o2o == null || request.Req_Base.Key_o2o == "")
                    {
                        _merchant_private_key = Config.Merchant_private_key;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.1.1>私钥 按配置[***]");
                    }
                    else
                    {
                        _merchant_private_key = request.Req_Base.Key_o2o;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.1.2>私钥 按报文传入的Key_o2o [***]");
                    }

                    if (request.Req_Base.Seller == null || request.Req_Base.Seller == "")
                    {
                        _alipay_public_key = Config.Alipay_public_key;
                        request.Req_Base.Seller = "";
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.2.1>公钥 按配置[" + _alipay_public_key + "] 清空Seller[" + request.Req_Base.Seller + "]");
                    }
                    else
                    {
                        _alipay_public_key = request.Req_Base.Seller;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.5.2.2>公钥 按报文传入的Seller [" + _alipay_public_key + "]");
                    }
                }
                #endregion

                #region 下载交易报表
                bool keyFromFile = true;
                DefaultAopClient cs = new DefaultAopClient(gateway_url,
                    request.Req_Base.Mch_Id,
                    _merchant_private_key,
                    "",
                    version, sign_type, _alipay_public_key,
                    input_charset, 
                    keyFromFile);
                AlipayDataDataserviceBillDownloadurlQueryRequest orderRequest =
                            new AlipayDataDataserviceBillDownloadurlQueryRequest();
                orderRequest.BizContent = xmlSb.ToString();
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.7.1>请求数据:" + orderRequest.BizContent.ToString());
                AlipayDataDataserviceBillDownloadurlQueryResponse orderResponse =
                            cs.Execute(orderRequest);

                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.7.2>返回数据:" + orderResponse.Body);

                string sUrl = "";
                string sBackMsg = "";
                string sActName = "";
                sUrl = orderResponse.BillDownloadUrl;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.7.3.1>下载地址:" + sUrl);

                DoDownBill(request.Req_Work.PosId, request.Req_Base.LogPath, sUrl, billDate, sActName, ref sBackMsg);



                #endregion

                #region <3.1>---处理返回数据
                PosO2OResponse_zfb zfbResponse = new PosO2OResponse_zfb();
                int nInt = 0;
                if (nInt < 0)
                {
                    response.ReturnMsg = zfbResponse.Error;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }

                //待确认(等待用户付款)
                if (nInt == 1)
                {
                    response.ReturnMsg = "等待付款中";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.2> 提示:" + response.ReturnMsg);
                    return 1;
                }

                response.ReturnMsg = "交易成功";
                #endregion
                return 0;
            }
            catch (Exception ex)
            {
                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.2> 错误:" + response.ReturnMsg);
                return -1;
            }

        }

        /// <summary>
        /// 从 url 下载
        /// </summary>
        /// <param name="sDevice"></param>
        /// <param name="sPos"></param>
        /// <param name="sUrl"></param>
        /// <param name="sDate"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static int DoDownBill(string sDevice, string sPos, string sUrl
            , string sDate, string sAccount, ref string msg)
        {
            // Downloads the bill zip from sUrl, saves it under the logPath app setting in a
            // zfbbill folder and unzips it into a 123 subfolder. It then reads the
            // account-and-date CSV with CsvFunc.OpenCSV and stores the rows through
            // SaveAliPayDataList. It returns 0 on success and -1 on failure with msg set. sDevice
            // and sPos serve only as the POS id and log path of the log calls.
            msg = "";
            int flag = -1;
            // An empty URL fails at once with flag -1 and nothing is written to disk.
            if (string.IsNullOrEmpty(sUrl))
            {
                msg = "失败:下载地址为空";
                return flag;
            }
            const string zipFileName = "zfbbill";
            CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, "[下载文件]" + "<1.1>下载地址:" + sUrl.ToString()+" 日期["+ sDate.ToString()+"]  帐户["+ sAccount.ToString()+"] ");

            try
            {
                CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, "[下载文件]" + "<1.2.1>准备访问下载地址:");
                // WebRequest.Create only builds a request object for the URL; no data is sent at
                // this step.
                WebRequest www = WebRequest.Create(sUrl);
                CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, "[下载文件]" + "<1.2.2>成功：访问下载地址:");
            }
            catch (WebException m)
            {
                msg = "失败1:访问地址失败[" + sUrl + "]" + m.Message;
                CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, "[下载文件]" + "<4.1.1>下载失败:" + msg);
                return flag;
            }
            CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, "[下载文件]" + "<2.1> 准备下载地址:" + sUrl.ToString());

            try
            {
                //日志目录
                String filePath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
                // Files go to the zfbbill folder under logPath, created on demand. The zip is
                // named down followed by a yyyyMMddHHmmss timestamp, so two downloads within the
                // same second use the same file name.
                filePath += "\\"+zipFileName;
                string downwhen = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                string fileName = "down" + downwhen + ".zip";
                string localPath = filePath + "\\down" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip";

                if (!Directory.Exists(filePath))
                    Directory.CreateDirectory(filePath);


                CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, "[下载文件]" + "<2.2.1> 本地生成文件地址:" + localPath.ToString());


                WebClient MyWebClient = new WebClient();
                CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, "[下载文件]" + "<2.2.2> 下载URL地址:" + sUrl.ToString());

                // DownloadFile throws WebException on an HTTP or network failure, which the outer
                // catch reports as failure 2. File-system or unzip errors are not WebException and
                // propagate to the calling worker's catch.
                MyWebClient.DownloadFile(sUrl, localPath);

                CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, "[下载文件]" + "<2.2.3.1> 下载成功,准备:OpenRead");

                String sFilePath = "";
                String sUnZipPath = filePath + "\\123\\";
                sFilePath = localPath;
                CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, "[下载文件]" + "<2.2.3.2> 解压文件[" + sFilePath + "] ");
                // Every download unzips into the same 123 folder, so the CSV read below is picked
                // by its name, not by which archive produced it.
                ZipHelper.UnZip(sFilePath, sUnZipPath);
                CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, "[下载文件]" + "<2.2.3.3> 删除文件[" + sFilePath + "] ");
                CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, "[下载文件]" + "<2.2.3.5> 操作完成");

                // 2.读取文件
                List<AliPayDetail> list = new List<AliPayDetail>();
                try
                {
                    //帐户_日期_业务明细.csv
                    sFilePath = filePath + "\\123\\" + sAccount + "_" + sDate + "_业务明细.csv";


                    // The path is the account, an underscore, the date, then a constant suffix;
                    // for account acct and date D the file is acct_D_ plus that suffix. If the
                    // archive holds a differently named file, OpenCSV fails and the inner catch
                    // reports failure 3.
                    CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, "[下载文件]" + "<2.2.5.1.1> 准备读取目录下的CSV [" + sFilePath + "] ");
                    CsvFunc.OpenCSV(sFilePath, out list);
                    CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, "[下载文件]" + "<2.2.5.1.2> 准备读取目录下的CSV [取到的单据数据:" + list.Count + "] ");

                    // Success is recorded before saving. An empty list returns 0 without touching
                    // the database, and an exception while saving resets the flag to -1.
                    flag = 0;
                    if (list.Count > 0)
                    {
                        //插入数据库表
                        CommonUtils.SaveAliPayDataList(sDevice, sPos, sDate, "0", list);
                    }                   


                }
                catch (Exception ex)
                {
                    flag = -1;
                    msg = "失败3:读取或导入文件失败" + ex.Message;
                    CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, "[下载文件]" + "<2.2.4.1> 错误: [" + ex.Message + "] ");
                }

            }
            catch (WebException m)
            {
                msg = "失败2:下载文件失败" + m.Message;
                CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, "[下载文件]" + "<4.1.2>下载失败:" + msg);
                return flag;
            }
            // Reached after the inner try, so flag is 0 on success or -1 with msg set by the inner
            // catch.
            return flag;
        }
    }
}
