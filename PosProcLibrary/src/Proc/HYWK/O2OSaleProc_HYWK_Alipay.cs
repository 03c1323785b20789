/*
 * Routes point-of-sale payment requests to Alipay open-platform trade calls: QR precreate, barcode
 * pay, query, refund, cancel, a local configuration lookup and a bill download. PosPay_o2o_zfb_v2
 * picks the operation from AppType. Most public PosPay_* wrappers log a summary of the input, time
 * their Do* worker with a Stopwatch and log the elapsed time with the status and message. Each
 * worker reads appSettings and values keyed inside ShopId, builds a JSON biz_content by string
 * concatenation with JsonEscape, chooses signing keys, sends the body through a DefaultAopClient
 * and maps the SDK reply onto a PosO2OResponse. Status is 0 for success and -1 for failure;
 * barcode pay also returns 1 for a payment still waiting on the buyer. The static fields are set
 * once by the static constructor and shared by all calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Aop.Api;
using System.Xml;
using System.Diagnostics;
using PosProcLibrary.Data;
using PosProcLibrary.Utils;
using Aop.Api.Request;
using Aop.Api.Response;

namespace PosProcLibrary.Proc.HYWK
{
    /// <summary>
    /// The only state is the static fields below. Every entry point is static, takes a
    /// PosO2ORequest and reports twice: as an int status and through the out PosO2OResponse. Each
    /// Do* worker creates that response before any step that can fail, so its wrapper can read
    /// ReturnMsg on every return path.
    /// </summary>
    public class O2OSaleProc_HYWK_Alipay
    {
        /// <summary>
        /// These tags label input-log and return-log entries by operation, so an input line can be
        /// paired with its return line. The configuration lookup reuses appSale, so its entries
        /// carry the sale tag.
        /// </summary>
        const string appSale = "ZFB2Sale";
        const string appPreSale = "ZFB2PreSale";

        const string appQuery = "ZFB2Query";
        const string appRefund = "ZFB2Refund";
        const string appCancel = "ZFB2Cancel";

        /// <summary>
        /// Charset and sign type are fixed once by the static constructor and handed unchanged to
        /// every DefaultAopClient built by the workers.
        /// </summary>
        static string input_charset = "";
        static string sign_type = "";
        /// <summary>
        /// Pixel size of the QR image drawn in the precreate path. The static constructor replaces
        /// a 0 from Config with 100, so the image is never requested at size zero.
        /// </summary>
        static int picWidthHeight = 100;

        /// <summary>
        /// One QR encoder is shared by all precreate calls and passed to Core.makeTwoDimentionCode.
        /// Its Type is set to QRCode once, in the static constructor.
        /// </summary>
        public static DotNetBarcode BarCode;

        /// <summary>
        /// Written without escaping as extend_params.sys_service_provider_id in the precreate and
        /// pay bodies. The static constructor leaves it empty, so that field goes out as an empty
        /// string.
        /// </summary>
        static string agentId = "";

        /// <summary>
        /// Runs once, before the first use of any member of the class. Because it is a static
        /// constructor, an exception thrown here surfaces as a TypeInitializationException on that
        /// call and on every later call to the class.
        /// </summary>
        static O2OSaleProc_HYWK_Alipay()
        {
            input_charset = Config.Input_charset_Utf8.Trim().ToUpper();
            sign_type = Config.Sign_type_Rsa.Trim().ToUpper();
            // This assignment replaces the trimmed, upper-cased Config value read on the line
            // before. The sign type reaching DefaultAopClient is therefore the raw appSettings
            // entry, which is null when the key is absent.
            sign_type = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_ZFB2_SIGN];

            picWidthHeight = Config.PicWidthHeight;
            // A size of 0 from Config is treated as unset, and 100 is used in its place.
            if (picWidthHeight == 0)
            {
                picWidthHeight = 100;
            }

            BarCode = new DotNetBarcode();
            BarCode.Type = DotNetBarcode.Types.QRCode;

            agentId = "";
        }

        /// <summary>
        /// Fills a PosO2OResponse_zfb from a gateway XML reply in two passes. First, a forward-only
        /// XmlTextReader copies scalar fields, matched by element name. Then an XmlDocument
        /// collects the fund bill entries. Each case steps one node forward with Read and copies
        /// Value only when it is non-empty, so an element without text leaves its field as it was.
        /// </summary>
        static void analyzeXML(string xmlString, PosO2OResponse_zfb response)
        {
            // The three-argument XmlTextReader constructor takes xmlString as the XML content
            // itself, not as a path or URL, and parses it as a whole document.
            XmlTextReader textRead = new XmlTextReader(xmlString, XmlNodeType.Document, null);
            while (textRead.Read())
            {
                if (textRead.NodeType == XmlNodeType.Element)
                {
                    switch (textRead.Name)
                    {
                        case "is_success":
                            // After this Read the reader sits on the node that follows the start
                            // tag, which is normally its text. For an empty element that node is
                            // an end tag or another element, whose Value is empty, so nothing is
                            // copied.
                            textRead.Read();
                            if (textRead.Value != "")
                            {
                                response.Result = textRead.Value;
                            }
                            break;
                        case "error":
                            textRead.Read();
                            if (textRead.Value != "")
                            {
                                response.Error = textRead.Value;
                            }
                            break;
                        case "result_code":
                            textRead.Read();
                            if (textRead.Value != "")
                            {
                                response.Result_code = textRead.Value;
                            }
                            break;
                        case "detail_error_des":
                            textRead.Read();
                            if (textRead.Value != "")
                            {
                                response.Detail_error_des = textRead.Value;
                            }
                            break;
                        case "qr_code":
                            textRead.Read();
                            if (textRead.Value != "")
                            {
                                response.Code_Url = textRead.Value;
                            }
                            break;
                        case "out_trade_no":
                            textRead.Read();
                            if (textRead.Value != "")
                            {
                                response.Out_trade_no = textRead.Value;
                            }
                            break;
                        case "buyer_user_id":
                            textRead.Read();
                            // The cases from here on also require a Text node. This keeps a
                            // whitespace node or a child element after the start tag from being
                            // taken as the value; the earlier cases copy any non-empty Value.
                            if (textRead.NodeType == XmlNodeType.Text && textRead.Value != "")
                            {
                                response.Buyer_user_id = textRead.Value;
                            }
                            break;
                        case "trade_no":
                            textRead.Read();
                            if (textRead.NodeType == XmlNodeType.Text && textRead.Value != "")
                            {
                                response.Trade_no = textRead.Value;
                            }
                            break;
                        case "trade_status":
                            textRead.Read();
                            if (textRead.NodeType == XmlNodeType.Text && textRead.Value != "")
                            {
                                response.Trade_status = textRead.Value;
                            }
                            break;
                        case "display_message":
                            textRead.Read();
                            if (textRead.NodeType == XmlNodeType.Text && textRead.Value != "")
                            {
                                response.Display_message = textRead.Value;
                            }
                            break;
                    }
                }
            }
            textRead.Close();

            // The same string is parsed again as a DOM so the nested list can be reached by path.
            // The XPath is absolute, so items are found only under a root alipay element with
            // response/alipay beneath it. Any other layout adds no items.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlString);

            XmlNode xn = doc.DocumentElement.SelectSingleNode("/alipay/response/alipay/fund_bill_list");
            if (xn != null)
            {
                // Each child must contain both amount and fund_channel elements; a missing one
                // gives a null node, and the InnerText access throws. Amounts pass through
                // CommonUtils.StringToMoney, and each item is appended to response.fundList, which
                // has to exist already.
                foreach (XmlNode xnChild in xn.ChildNodes)
                {
                    ChannelItem item = new ChannelItem();
                    XmlNode xAmount = xnChild.SelectSingleNode("amount");
                    XmlNode xChannel = xnChild.SelectSingleNode("fund_channel");

                    item.Amount = CommonUtils.StringToMoney(xAmount.InnerText);
                    item.ChannelId = xChannel.InnerText;
                    response.fundList.Add(item);
                }
            }
        }
        /// <summary>
        /// Same two-pass parse as analyzeXML. The scan also copies fund_change, refund_fee and
        /// retry_flag. The channel items are read from refund_detail_item_list instead of
        /// fund_bill_list, and they land in the same fundList.
        /// </summary>
        static void analyzeRefundXML(string xmlString, PosO2OResponse_zfb response)
        {
            XmlTextReader textRead = new XmlTextReader(xmlString, XmlNodeType.Document, null);
            while (textRead.Read())
            {
                if (textRead.NodeType == XmlNodeType.Element)
                {
                    switch (textRead.Name)
                    {
                        case "is_success":
                            textRead.Read();
                            if (textRead.Value != "")
                            {
                                response.Result = textRead.Value;
                            }
                            break;
                        case "error":
                            textRead.Read();
                            if (textRead.Value != "")
                            {
                                response.Error = textRead.Value;
                            }
                            break;
                        case "result_code":
                            textRead.Read();
                            if (textRead.Value != "")
                            {
                                response.Result_code = textRead.Value;
                            }
                            break;
                        case "detail_error_des":
                            textRead.Read();
                            if (textRead.Value != "")
                            {
                                response.Detail_error_des = textRead.Value;
                            }
                            break;
                        case "qr_code":
                            textRead.Read();
                            if (textRead.Value != "")
                            {
                                response.Code_Url = textRead.Value;
                            }
                            break;
                        case "out_trade_no":
                            textRead.Read();
                            if (textRead.Value != "")
                            {
                                response.Out_trade_no = textRead.Value;
                            }
                            break;
                        case "buyer_user_id":
                            textRead.Read();
                            if (textRead.NodeType == XmlNodeType.Text && textRead.Value != "")
                            {
                                response.Buyer_user_id = textRead.Value;
                            }
                            break;
                        case "trade_no":
                            textRead.Read();
                            if (textRead.NodeType == XmlNodeType.Text && textRead.Value != "")
                            {
                                response.Trade_no = textRead.Value;
                            }
                            break;
                        case "trade_status":
                            textRead.Read();
                            if (textRead.NodeType == XmlNodeType.Text && textRead.Value != "")
                            {
                                response.Trade_status = textRead.Value;
                            }
                            break;
                        // fund_change, refund_fee and retry_flag are the fields this parser adds
                        // over analyzeXML. Like the later cases there, each needs a Text node with
                        // a non-empty value before it is copied.
                        case "fund_change":
                            textRead.Read();
                            if (textRead.NodeType == XmlNodeType.Text && textRead.Value != "")
                            {
                                response.Fund_change = textRead.Value;
                            }
                            break;
                        case "refund_fee":
                            textRead.Read();
                            if (textRead.NodeType == XmlNodeType.Text && textRead.Value != "")
                            {
                                response.Refund_fee = textRead.Value;
                            }
                            break;
                        case "retry_flag":
                            textRead.Read();
                            if (textRead.NodeType == XmlNodeType.Text && textRead.Value != "")
                            {
                                response.Retry_flag = textRead.Value;
                            }
                            break;
                        case "display_message":
                            textRead.Read();
                            if (textRead.NodeType == XmlNodeType.Text && textRead.Value != "")
                            {
                                response.Display_message = textRead.Value;
                            }
                            break;
                    }
                }
            }
            textRead.Close();

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlString);

            // Refund channel items sit under the same absolute path prefix as the payment fund
            // list. Each needs the same amount and fund_channel children, or the InnerText access
            // below throws.
            XmlNode xn = doc.DocumentElement.SelectSingleNode("/alipay/response/alipay/refund_detail_item_list");
            if (xn != null)
            {
                foreach (XmlNode xnChild in xn.ChildNodes)
                {
                    ChannelItem item = new ChannelItem();
                    XmlNode xAmount = xnChild.SelectSingleNode("amount");
                    XmlNode xChannel = xnChild.SelectSingleNode("fund_channel");

                    item.Amount = CommonUtils.StringToMoney(xAmount.InnerText);
                    item.ChannelId = xChannel.InnerText;
                    response.fundList.Add(item);
                }
            }
        }
        /// <summary>
        /// Maps a gateway error code to a Chinese message for the POS screen. Any code not listed
        /// comes back unchanged. A null code matches no case, falls to default and is returned as
        /// null.
        /// </summary>
        static string analyzeError(string error)
        {
            string errorMessage = "";

            switch (error)
            {
                case "ILLEGAL_SIGN":
                    errorMessage = "签名不正确";
                    break;
                case "ILLEGAL_DYN_MD5_KEY":
                    errorMessage = "动态秘钥信息错误";
                    break;
                case "ILLEGAL_ENCRYPT":
                    errorMessage = "加密不正确";
                    break;
                case "ILLEGAL_ARGUMENT":
                    errorMessage = "参数不正确";
                    break;
                case "ILLEGAL_SERVICE":
                    errorMessage = "Service参数不正确";
                    break;
                case "ILLEGAL_USER":
                    errorMessage = "用户ID不正确";
                    break;
                case "ILLEGAL_PARTNER":
                    errorMessage = "合作伙伴ID不正确";
                    break;
                case "ILLEGAL_EXTERFACE":
                    errorMessage = "接口配置不正确";
                    break;
                case "ILLEGAL_PARTNER_EXTERFACE":
                    errorMessage = "合作伙伴接口信息不正确";
                    break;
                case "ILLEGAL_SECURITY_PROFILE":
                    errorMessage = "未找到匹配的秘钥配置";
                    break;
                case "ILLEGAL_AGENT":
                    errorMessage = "代理ID不正确";
                    break;
                case "ILLEGAL_SIGN_TYPE":
                    errorMessage = "签名类型不正确";
                    break;
                case "ILLEGAL_CHARSET":
                    errorMessage = "字符集不合法";
                    break;
                case "HAS_NO_PRIVILEGE":
                    errorMessage = "无权访问";
                    break;
                case "INVALID_CHARACTER_SET":
                    errorMessage = "字符集无效";
                    break;
                case "SYSTEM_ERROR":
                    errorMessage = "支付宝系统错误";
                    break;
                case "SESSION_TIMEOUT":
                    errorMessage = "Session超时";
                    break;
                case "ILLEGAL_TARGET_SERVICE":
                    errorMessage = "错误的target_service";
                    break;
                case "ILLEGAL_ACCESS_SWITCH_SYSTEM":
                    errorMessage = "partner不允许访问该类型的系统";
                    break;
                case "EXTERFACE_IS_CLOSED":
                    errorMessage = "接口已关闭";
                    break;
                default:
                    errorMessage = error;
                    break;
            }

            return errorMessage;
        }

        static string JsonEscape(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"':
                        sb.Append("\\\"");
                        break;
                    case '\\':
                        sb.Append("\\\\");
                        break;
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }

        //使用V2,兼容多款产品
        public static int PosPay_o2o_zfb_v2(PosO2ORequest request, out PosO2OResponse response)
        {
            // Status starts at -1, and every branch overwrites it. The unknown-type branch also
            // creates the response itself, so the out parameter is assigned on every path.
            int status = -1;

            //写日志
            string sDebug = "[汇元网科_支付宝2]";
            // AppType is upper-cased here, before any try block, so a null AppType throws out of
            // the dispatcher instead of producing a -1 status. Because of the upper-casing, sale
            // and SALE reach the same branch.
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1>开始处理: 操作类型:" + request.Req_Work.AppType.ToUpper());

            switch (request.Req_Work.AppType.ToUpper())
            {
                case "SALE":
                    // A SALE without a buyer payment code becomes a QR precreate order for the
                    // buyer to scan. A SALE with a code becomes a barcode pay that charges the
                    // presented code directly.
                    if (request.Req_Work.BuyerCode == null || request.Req_Work.BuyerCode == "")
                    {
                        status = PosPay_o2o_zfb_v2_PreSale(request, out response);
                        break;
                    }
                    else
                    {
                        status = PosPay_o2o_zfb_v2_Sale(request, out response);
                    }

                    break;
                case "QUERY":
                    status = PosPay_o2o_zfb_v2_Query(request, out response);
                    break;
                case "CANCEL":
                    status = PosPay_o2o_zfb_v2_Cancel(request, out response);
                    break;
                case "REFUND":
                    status = PosPay_o2o_zfb_v2_Refund(request, out response);
                    break;
                case "GETCFG":
                    status = PosPay_GetCFG(request, out response);
                    break;
                // DOWNBILL takes the bill date and account name from keyed values inside ShopId,
                // not from separate request fields.
                case "DOWNBILL":
                    status = PosPay_o2o_zfb_v2_DownBill(request, out response);
                    break;
                default:
                    status = -1;
                    response = new PosO2OResponse();
                    response.ReturnMsg = "交易类型[AppType]错误";
                    break;
            }

            return status;
        }

        //预下单
        public static int PosPay_o2o_zfb_v2_PreSale(PosO2ORequest request, out PosO2OResponse response)
        {
            // The summary goes to two places: the per-operation input log, tagged appPreSale, and
            // the detailed trace log with the PreSale prefix.
            string sInData = "收款台[" + request.Req_Work.PosId + "]" +
                             " 外部订单[" + request.Req_Work.OutTradeNo + "]" +
                             " 金额[" + request.Req_Work.TotalFee + "]"; ;

            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appPreSale, sInData);

            //写日志
            string sDebug = "[汇元网科_支付宝2] " + "<PreSale>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.2>处理参数:" + sInData);

            // Timing covers only the worker call, which includes the gateway round trip and QR
            // rendering. The logging before and after is not counted.
            Stopwatch sw = new Stopwatch();
            sw.Start();

            int i = DoPosPay_o2o_zfb_v2_PreSale(request, out response);

            sw.Stop();
            string sConsumTime = sw.ElapsedMilliseconds.ToString() + "ms"; ;
            string sRetMessage = "";
            // The worker assigns response on its first line, so ReturnMsg can be read here on
            // every return path, exceptions caught inside the worker included.
            sRetMessage = response.ReturnMsg;

            // Writes the elapsed milliseconds, status code and message under the same tag as the
            // input entry, so the two entries can be matched.
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appPreSale, sConsumTime, i, sRetMessage);

            return i;
        }

        //预下单
        static int DoPosPay_o2o_zfb_v2_PreSale(PosO2ORequest request, out PosO2OResponse response)
        {
            // Created first so every early return leaves a response carrying a message. RBytes
            // stays null unless the flow reaches QR generation.
            response = new PosO2OResponse();
            response.RBytes = null;

            //写日志
            string sDebug = "[汇元网科_支付宝2] " + "<PreSale>";

            string timeout_express;
            DateTime dt = DateTime.Now;

            //交易订单过期时间
            dt = dt.AddMinutes(45);
            // Order expiry is the local clock plus 45 minutes and is sent as time_expire. A clock
            // of 10:20:00 gives 11:05:00; 23:30:00 rolls over to 00:15:00 of the next day.
            timeout_express = dt.ToString("yyyy-MM-dd HH:mm:ss");

            //版本
            string version = "1.0";

            //网关
            string serverUrl = "https://openapi.alipay.gateway.example/4.0/gateway.do";

            // A non-empty gateway address in appSettings takes precedence; a missing or empty
            // entry falls back to the built-in default.
            string _gatewayUrl = "";
            _gatewayUrl = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_HYWK_ALIPAY_URL];
            if (string.IsNullOrEmpty(_gatewayUrl))
            {
                _gatewayUrl = serverUrl;
            }

            //写日志
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.1>处理线下线上店:" + request.Req_Work.ShopId + " Sign_Type:" + sign_type + " 地址:" + _gatewayUrl);

            //获取配置文件使用密钥标识
            bool usePrv = true;
            // Key-source switch. Only the exact values N or NOT select keys carried in the
            // request. Anything else, including a missing key or a lower-case n, selects both keys
            // from Config.
            string sUsePrv = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_USECONFIGKEY];
            if (string.IsNullOrEmpty(sUsePrv))
            {
                sUsePrv = "";
            }
            if (sUsePrv.Equals("N"))
            {
                usePrv = false;
            }
            else if (sUsePrv.Equals("NOT"))
            {
                usePrv = false;
            }

            //获取配置文件中商品配置
            string sGoodName = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_GoodName];
            // A missing or empty goods-name setting falls back to the fixed offline goods label.
            // That label becomes subject, body and the default goods entry unless a Desc replaces
            // it.
            if (string.IsNullOrEmpty(sGoodName))
            {
                sGoodName = "线下商品";
            }
            else if (sGoodName.Equals(""))
            {
                sGoodName = "线下商品";
            }

            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.1.2.1> 【" + CommonUtils.CONFIG_GoodName + "】配置商品名:" + sGoodName + " Sign_Type:" + sign_type + " 传入的商品明细:" + request.Req_Work.Desc);

            //从StoreID里 取数据
            string sProductDesc = "";
            // A goods description keyed inside ShopId replaces the request's Desc, so it wins over
            // the text the POS sent.
            sProductDesc = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_GOODDESC, false);
            if (!string.IsNullOrEmpty(sProductDesc))
            {
                request.Req_Work.Desc = sProductDesc;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.1.2.3> 【StordId中的商品描述存在时,按商品描述：[" + sProductDesc + "】");
            }

            //活动方式：0按报文中的处理,1固定的不参与活动的方式
            string sActivityType = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.Config_AlipayActivityType];
            // Activity mode defaults to 0 when unset. It decides how the discountable and
            // undiscountable amounts are filled when they are not configured.
            if (string.IsNullOrEmpty(sActivityType))
            {
                sActivityType = "0";
            }

            // A non-empty Desc clears the goods name. The JSON builder then uses Desc for subject
            // and body, and the fixed offline label for a default goods entry.
            if (!string.IsNullOrEmpty(request.Req_Work.Desc))
            {
                sGoodName = "";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.1.2.3> 【传入商品明细不为空，按传入 清空后：[" + sGoodName + "] 传入的商品明细:" + request.Req_Work.Desc);
            }

            //校验帐户
            string sCheckCode = "";
            sCheckCode = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_CHECKCODE, false);
            // The account check runs before the gateway client is built, and a failure returns -1
            // at once. The check code comes from ShopId. AppCode must be non-null, because it is
            // upper-cased here outside any try block.
            if (!CommonUtils.CheckCodeIsRight(request.Req_Work.PosId, request.Req_Base.LogPath, request.Req_Work.AppCode.ToUpper(), request.Req_Work.OutTradeNo, sCheckCode))
            {
                response.ReturnMsg = "支付宝2:验证帐户失败";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<4.0> 错误:" + response.ReturnMsg);
                return -1;
            }

            //处理零售商、直营PaySet节点
            bool check = false;
            string sOffline = "";
            string sOnline = "";
            // Both store ids are read from ShopId, and null results are normalised to empty a few
            // lines down so the Equals calls cannot throw.
            sOffline = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_OFFLINE, false);
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.2>线下店:" + sOffline);

            sOnline = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_ONLINE, false);
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3>线上店:" + sOnline);


            if (string.IsNullOrEmpty(sOnline))
            {
                sOnline = "";
            }
            if (string.IsNullOrEmpty(sOffline))
            {
                sOffline = "";
            }
            // Precreate treats the store pair as usable only when both ids are present. With
            // either one missing, store_id falls back to the whole ShopId string and
            // alipay_store_id to the Config value.
            if (!sOffline.Equals("") && !sOnline.Equals(""))
            {
                check = true;
            }

            //按活动方式处理金额
            string sActTotalFee = "";
            string sNoActFee = "";
            // Amounts configured inside ShopId take precedence. The activity mode only fills
            // whichever of the two values is missing.
            sActTotalFee = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.AMOUNT_DISCOUNTABLE, false);
            sNoActFee = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.AMOUNT_UNDISCOUNTABLE, false);

            if (string.IsNullOrEmpty(sActTotalFee))
            {
                sActTotalFee = "";
            }
            if (string.IsNullOrEmpty(sNoActFee))
            {
                sNoActFee = "";
            }

            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3.1.1.1> 配置活动方式:" + sActivityType.ToString() + "  参加活动的金额[" + sActTotalFee.ToString() + "] 不参加活动的金额[" + sNoActFee.ToString() + "]");
            // Example with TotalFee 12.50 and nothing configured: mode 0 sends discountable 12.50
            // and undiscountable 0, while any other mode sends discountable 0 and undiscountable
            // 12.50. A configured value is sent as it is, and the two are not checked against the
            // total.
            if ("0".Equals(sActivityType))
            {
                //这种情况下 如果配置文件中没有配置参与活动的金额[discountable_amount]，取报文的总金额
                if (string.IsNullOrEmpty(sActTotalFee))
                {
                    sActTotalFee = request.Req_Work.TotalFee;
                }

                //这种情况下 如果配置文件中没有配置不参与活动的金额[undiscountable_amount]
                if (string.IsNullOrEmpty(sNoActFee))
                {
                    sNoActFee = "0";
                }
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3.1.1.2.1> 配置活动方式[0],参加活动的是单据金额,不能加活动的是0【" + sActivityType.ToString() + "】  参加活动的金额[" + sActTotalFee.ToString() + "] 不参加活动的金额[" + sNoActFee.ToString() + "]");
            }
            else
            {
                //这种情况下 如果配置文件中没有配置参与活动的金额[discountable_amount]，补0
                if (string.IsNullOrEmpty(sActTotalFee))
                {
                    sActTotalFee = "0";
                }

                //这种情况下 如果配置文件中没有配置不参与活动的金额[undiscountable_amount]，则取报文的总金额
                if (string.IsNullOrEmpty(sNoActFee))
                {
                    sNoActFee = request.Req_Work.TotalFee;
                }
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3.1.1.2.2> 配置活动方式[1],参加活动的是0,不能加活动的是单据金额【" + sActivityType.ToString() + "】  参加活动的金额[" + sActTotalFee.ToString() + "] 不参加活动的金额[" + sNoActFee.ToString() + "]");
            }

            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3.1.1.3> 处理后的金额:  参加活动的金额[" + sActTotalFee.ToString() + "] 不参加活动的金额[" + sNoActFee.ToString() + "]");

            string sGoodDetail = "";
            //由客户端直接传入，精确控制
            //【注】支付宝不支持商品描述超过65个字节

            string ssDesc = request.Req_Work.Attach;
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3.1.2> desc [" + ssDesc + "]");
            ssDesc = CommonUtils.StandString(ssDesc);
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3.1.3> desc [" + ssDesc + "]");

            sGoodDetail = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_DESCASGOODDETAIL];
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3.2>系统配置【商品描述由客户端传入】: [" + sGoodDetail + "]");
            // StandBool normalises the setting. Only the exact result N selects the fixed
            // single-item goods list; any other result inserts the client's Attach text as
            // goods_detail.
            sGoodDetail = CommonUtils.StandBool(sGoodDetail);
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3.3> [2017.12.14]被扫不支持 整理后的系统配置【商品描述由客户端传入】: [" + sGoodDetail + "]");

            //如果未传商品明细，则理解为非扫码点单，
            //直接固定名称，如果传入了商品明细，则按报文中处理
            sGoodDetail = CommonUtils.StandBool(sGoodDetail);
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3.3.1.1> [2018.05.25] 整理后的系统配置【商品描述由客户端传入】: [" + sGoodDetail + "]");
            // Without client goods data the fixed list is used whatever the setting says.
            // Inserting an empty Attach would leave goods_detail with no value and break the JSON.
            if (string.IsNullOrEmpty(ssDesc))
            {
                sGoodDetail = "N";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3.3.2> [2018.05.25] 如果客户端传入的商品明细为空,要修改方式: [" + sGoodDetail + "]");
            }

            try
            {
                // The body is assembled by concatenation in a fixed key order. Every
                // request-derived string goes through JsonEscape; time_expire and agentId are
                // inserted as they are.
                StringBuilder setList = new StringBuilder();
                setList.Append("{\"out_trade_no\":\"" + JsonEscape(request.Req_Work.OutTradeNo) + "\",");

                setList.Append("\"seller_id\":\"" + JsonEscape(request.Req_Base.Seller) + "\",");

                // Amounts are passed as strings exactly as the POS sent them, so their decimal
                // formatting reaches the gateway unchanged.
                setList.Append("\"total_amount\":\"" + JsonEscape(request.Req_Work.TotalFee) + "\",");//订单总金额

                setList.Append("\"discountable_amount\":\"" + JsonEscape(sActTotalFee) + "\",");//可打折金额
                setList.Append("\"undiscountable_amount\":\"" + JsonEscape(sNoActFee) + "\",");//不可打折金额

                {
                    // Subject and body get the same text: Desc when the goods name was cleared
                    // above, and the goods name otherwise.
                    if (string.IsNullOrEmpty(sGoodName))
                    {
                        setList.Append("\"subject\":\"" + JsonEscape(request.Req_Work.Desc) + "\",");//订单总标题
                        setList.Append("\"body\":\"" + JsonEscape(request.Req_Work.Desc) + "\",");//订单总描述
                    }
                    else if (sGoodName.Equals(""))
                    {
                        setList.Append("\"subject\":\"" + JsonEscape(request.Req_Work.Desc) + "\",");//订单总标题
                        setList.Append("\"body\":\"" + JsonEscape(request.Req_Work.Desc) + "\",");//订单总描述
                    }
                    else
                    {
                        //如果配置文件中有主题的配置，则按配置文件中来
                        setList.Append("\"subject\":\"" + JsonEscape(sGoodName) + "\",");//订单总标题
                        setList.Append("\"body\":\"" + JsonEscape(sGoodName) + "\",");//订单总描述
                    }
                }

                // In the fixed form the whole order is one line item, quantity 1, priced at the
                // order total. goods_id and goods_name both use the configured name, or the fixed
                // offline label when a non-empty Desc cleared the name.
                if (sGoodDetail.Equals("N"))
                {
                    //传入的商品明细为空时，增加默认信息
                    if (string.IsNullOrEmpty(sGoodName))
                    {
                        setList.Append("\"goods_detail\":[{\"goods_id\":\"线下商品\",\"goods_name\":\"线下商品\",\"price\":\"" + JsonEscape(request.Req_Work.TotalFee) + "\",\"quantity\":\"1\"}],");//商品明细列表
                    }
                    else
                    {
                        setList.Append("\"goods_detail\":[{\"goods_id\":\"" + JsonEscape(sGoodName) + "\",\"goods_name\":\"" + JsonEscape(sGoodName) + "\",\"price\":\"" + JsonEscape(request.Req_Work.TotalFee) + "\",\"quantity\":\"1\"}],");//商品明细列表
                    }
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3.5.1> 按原来的处理，固定的写法 [" + sGoodDetail + "] 设置的推送商品名[" + sGoodName + "]");//写日志
                }
                else
                {
                    // Attach is inserted raw, not escaped, so it must already be a JSON value such
                    // as an array. Malformed text here makes the whole body invalid.
                    setList.Append("\"goods_detail\":" + ssDesc + ",");//商品明细列表
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3.5.2> 按客户端传入处理 [" + sGoodDetail + "] 传入[ " + ssDesc + " ]");//写日志
                }
                setList.Append("\"operator_id\":\"" + JsonEscape(request.Req_Work.PersonId) + "\",");
                // With both store ids present, they are sent as store_id and alipay_store_id.
                // Otherwise the raw ShopId string goes out as store_id and the Config value as
                // alipay_store_id.
                if (check && !sOffline.Equals(""))
                {
                    setList.Append("\"store_id\":\"" + JsonEscape(sOffline) + "\",");//商户门店编号
                }
                else
                {
                    setList.Append("\"store_id\":\"" + JsonEscape(request.Req_Work.ShopId) + "\",");//商户门店编号
                }

                if (check && !sOnline.Equals(""))
                {
                    setList.Append("\"alipay_store_id\":\"" + JsonEscape(sOnline) + "\",");//支付宝的门店ID
                }
                else
                {
                    setList.Append("\"alipay_store_id\":\"" + JsonEscape(Config.Alipay_store_id) + "\",");//支付宝的门店ID
                }
                setList.Append("\"terminal_id\":\"" + JsonEscape(request.Req_Work.PosId) + "\",");//商户机具终端编号
                setList.Append("\"extend_params\":{\"sys_service_provider_id\":\"" + agentId + "\"},");//系统商编号
                // time_expire closes the object, so it must stay the last field appended; every
                // earlier field ends with a comma.
                setList.Append("\"time_expire\":\"" + timeout_express + "\"}");

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + setList.ToString());
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.3>请求数据:" + setList.ToString());

                string pri = "";
                string pub = "";

                //按参数判断
                if (usePrv)
                {
                    pri = Config.Merchant_private_key;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.1.1.1>私钥 按配置");

                    pub = Config.Alipay_public_key;
                    request.Req_Base.Seller = "";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.2.1.1>公钥 按配置[" + pub + "] 清空Seller[" + request.Req_Base.Seller + "]");
                }
                else
                {
                    // Request mode: a non-empty Key_o2o is the private key, and a non-empty Seller
                    // is the gateway public key. Each falls back to its Config counterpart on its
                    // own, so a request key can be paired with the Config public key. Seller also
                    // went out as seller_id above.
                    if (request.Req_Base.Key_o2o == null || request.Req_Base.Key_o2o == "")
                    {
                        pri = Config.Merchant_private_key;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.1.1>私钥 按配置");
                    }
                    else
                    {
                        pri = request.Req_Base.Key_o2o;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.1.2>私钥 按报文传入的Key_o2o");
                    }


                    if (request.Req_Base.Seller == null || request.Req_Base.Seller == "")
                    {
                        pub = Config.Alipay_public_key;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.2.1>公钥 按配置[" + pub + "]");
                    }
                    else
                    {
                        pub = request.Req_Base.Seller;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.2.2>公钥 按报文传入的Seller [" + pub + "]");
                    }
                }

                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.6>输入数据:Mch_Id[" + request.Req_Base.Mch_Id + "]" +
                                        " ver[" + version + "] 公[" + pub + "]");

                // Mch_Id is passed as the app id and the format argument is empty. The client
                // signs with pri, checks replies against pub, and uses the sign type and charset
                // fixed by the static constructor.
                IAopClient client = new DefaultAopClient(_gatewayUrl, request.Req_Base.Mch_Id, pri, "", version, sign_type, pub, input_charset, true);

                var response2 = Prepay(client, setList.ToString());
                // A null reply is reported as a failure with its own message before any of its
                // fields are read.
                if (response2 == null)
                {
                    response.ReturnMsg = "调用接口返回对象为null";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + response2.Body);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.7>返回数据:" + response2.Body);

                PosO2OResponse_zfb zfbResponse = new PosO2OResponse_zfb();
                // When PrecreateReturn fails, it leaves the gateway message in Error, and that
                // text becomes the POS message unchanged.
                if (!PrecreateReturn(response2, zfbResponse))
                {
                    response.ReturnMsg = zfbResponse.Error;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<4.2> 错误:" + response.ReturnMsg);
                    return -1;
                }

                // QrString holds the raw code content returned by the gateway. RBytes holds an
                // image of that content, drawn at picWidthHeight pixels with the shared encoder.
                response.QrString = zfbResponse.Code_Url;

                //生成二维码
                response.RBytes = Core.makeTwoDimentionCode(zfbResponse.Code_Url, picWidthHeight, BarCode);

                response.ReturnMsg = "交易成功";
                // The buyer has not paid yet, so the whole order total is reported as the actual
                // amount and both coupon amounts are zero. A QUERY on the same OutTradeNo later
                // reports the real split by channel.
                response.ActTotalFee = CommonUtils.StringToMoney(request.Req_Work.TotalFee);
                response.CouponFee = 0;
                response.CouponFee_Shop = 0;
                response.OutRefundNo = "";
                response.RefundId = "";
                response.OutTradeNo = request.Req_Work.OutTradeNo;
                response.TradeState = "";
                response.TransactionId = "";
                response.UserId = "";

                return 0;
            }
            catch (Exception ex)
            {
                // Any exception from escaping, signing, the network call or QR rendering ends
                // here, with -1 and the exception text as the message.
                response.ReturnMsg = "异常：" + ex.Message;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<4.3> 错误:" + response.ReturnMsg);
                return -1;
            }
        }

        //预下单请求
        static AlipayTradePrecreateResponse Prepay(IAopClient client, string biz_content)
        {
            // Wraps the JSON body in a precreate request and runs it through the prepared client.
            // The client adds the common signed parameters and returns the parsed reply, which the
            // caller checks for null.
            AlipayTradePrecreateRequest request = new AlipayTradePrecreateRequest();

            request.BizContent = biz_content;
            IDictionary<string, string> textParams = request.GetParameters();
            var response = client.Execute(request);

            return response;
        }

        //预下单返回
        static bool PrecreateReturn(AlipayTradePrecreateResponse precreateResponse, PosO2OResponse_zfb zfbResponse)
        {
            // Returns true only when the SDK does not mark the reply as an error. On error, Error
            // is Msg alone when SubMsg is empty, otherwise Msg, a comma and SubMsg; Msg A with
            // SubMsg B gives A,B. On success, Error holds the gateway's Msg, and the order number
            // and code URL are copied.
            bool sessionIsValid = false;

            if (precreateResponse.IsError)
            {
                zfbResponse.Error = precreateResponse.SubMsg == "" ? precreateResponse.Msg : precreateResponse.Msg + "," + precreateResponse.SubMsg;
                return sessionIsValid;
            }

            if (precreateResponse.IsError==false)
            {
                sessionIsValid = true;

                //返回数据
                zfbResponse.Error = precreateResponse.Msg;
                zfbResponse.Out_trade_no = precreateResponse.OutTradeNo;
                zfbResponse.Code_Url = precreateResponse.QrCode;

                return sessionIsValid;
            }

            return sessionIsValid;
        }

        /// <summary>
        /// Same wrapper pattern as precreate. The logged summary adds ShopId, operator and the
        /// buyer's payment code, and both log entries carry the sale tag.
        /// </summary>
        public static int PosPay_o2o_zfb_v2_Sale(PosO2ORequest request, out PosO2OResponse response)
        {
            string sInData = "收款台[" + request.Req_Work.PosId + "]" +
                             " 外部订单[" + request.Req_Work.OutTradeNo + "]" +
                             " 消费金额[" + request.Req_Work.TotalFee + "]" +
                             " ShopId[" + request.Req_Work.ShopId + "]" +
                             " 操作人[" + request.Req_Work.PersonId + "]" +
                             " 付款码[" + request.Req_Work.BuyerCode + "]";

            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, sInData);

            //写日志
            string sDebug = "[汇元网科_支付宝2]" + "<消费>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.2>处理参数:" + sInData);

            Stopwatch sw = new Stopwatch();
            sw.Start();

            int i = DoPosPay_o2o_zfb_v2_Sale(request, out response);


            sw.Stop();
            string sConsumTime = sw.ElapsedMilliseconds.ToString() + "ms"; ;
            string sRetMessage = "";
            sRetMessage = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, sConsumTime, i, sRetMessage);

            return i;
        }

        //消费
        static int DoPosPay_o2o_zfb_v2_Sale(PosO2ORequest request, out PosO2OResponse response)
        {
            // Barcode pay charges the code the buyer presented. Setup mirrors precreate, but store
            // handling differs, and a reply can also be a pending payment, which is returned as
            // status 1.
            response = new PosO2OResponse();

            //写日志
            string sDebug = "[汇元网科_支付宝2]" + "<消费>";

            string timeout_express;
            DateTime dt = DateTime.Now;

            //交易订单过期时间
            dt = dt.AddMinutes(45);
            // Same 45-minute expiry rule as precreate, taken from the local clock.
            timeout_express = dt.ToString("yyyy-MM-dd HH:mm:ss");

            //版本
            string version = "1.0";

            //网关
            string serverUrl = "https://openapi.alipay.gateway.example/4.0/gateway.do";

            string _gatewayUrl = "";
            _gatewayUrl = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_HYWK_ALIPAY_URL];
            if (string.IsNullOrEmpty(_gatewayUrl))
            {
                _gatewayUrl = serverUrl;
            }


            //获取配置文件使用密钥标识
            bool usePrv = true;
            string sUsePrv = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_USECONFIGKEY];
            if (string.IsNullOrEmpty(sUsePrv))
            {
                sUsePrv = "";
            }
            if (sUsePrv.Equals("N"))
            {
                usePrv = false;
            }
            else if (sUsePrv.Equals("NOT"))
            {
                usePrv = false;
            }

            //获取配置文件中商品配置
            string sGoodName = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_GoodName];
            if (string.IsNullOrEmpty(sGoodName))
            {
                sGoodName = "线下商品";
            }
            else if (sGoodName.Equals(""))
            {
                sGoodName = "线下商品";
            }

            // This trace line records the configured goods name, sign type, incoming Desc and
            // gateway address before the ShopId overrides are applied.
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.1.2.1> 【" + CommonUtils.CONFIG_GoodName + "】配置商品名:" + sGoodName + " Sign_Type:" + sign_type + " 传入的商品明细:" + request.Req_Work.Desc + " 地址:" + _gatewayUrl);

            //从StoreID里 取数据
            string sProductDesc = "";
            sProductDesc = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_GOODDESC, false);
            if (!string.IsNullOrEmpty(sProductDesc))
            {
                request.Req_Work.Desc = sProductDesc;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.1.2.3> 【StordId中的商品描述存在时,按商品描述：[" + sProductDesc + "】");
            }

            if (!string.IsNullOrEmpty(request.Req_Work.Desc))
            {
                sGoodName = "";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.1.2.3> 【传入商品明细不为空，按传入 清空后：[" + sGoodName + "] 传入的商品明细:" + request.Req_Work.Desc);
            }

            //线上店检查
            bool check = false;
            string txtPaySet = "";
            string IsCheck = "";
            txtPaySet = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_PAYSET];
            if (string.IsNullOrEmpty(txtPaySet))
            {
                txtPaySet = "";
            }

            IsCheck = CommonUtils.GetReqStr(txtPaySet, CommonUtils.CHECK_STOREID_ONLINE, false);
            if (string.IsNullOrEmpty(IsCheck))
            {
                IsCheck = "";
            }

            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.0.1> 标记:" + IsCheck);
            IsCheck = IsCheck.ToUpper();
            if (IsCheck.Equals("N"))
            {
                check = false;
            }
            else if (IsCheck.Equals("FALSE"))
            {
                check = false;
            }

            //不检查线上店代码
            check = false;

            if (check)
            {
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.0.2.1> [设置为检查] 标记:检查代码 ");
            }
            else
            {
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.0.2.2> [设置为不检查] 标记:不检查代码");
            }


            //校验帐户
            string sCheckCode = "";
            // Same account check as precreate. A failure returns -1 before the store ids are read
            // or any gateway client is built.
            sCheckCode = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_CHECKCODE, false);
            if (!CommonUtils.CheckCodeIsRight(request.Req_Work.PosId, request.Req_Base.LogPath, request.Req_Work.AppCode.ToUpper(), request.Req_Work.OutTradeNo, sCheckCode))
            {
                response.ReturnMsg = "支付宝2:验证帐户失败";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<4.0> 错误:" + response.ReturnMsg);
                return -1;
            }

            //处理零售商、直营PaySet节点
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.1>处理线下线上店:" + request.Req_Work.ShopId);
            bool check2 = false;
            string sOffline = "";
            string sOnline = "";
            string sNtfUrl = "";


            sOffline = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_OFFLINE, false);
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.2>线下店:" + sOffline);

            sOnline = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_ONLINE, false);
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3>线上店:" + sOnline);


            if (string.IsNullOrEmpty(sOnline))
            {
                sOnline = "";
            }
            if (string.IsNullOrEmpty(sOffline))
            {
                sOffline = "";
            }

            //有门店号，则说明是直属、零售
            if (!sOffline.Equals("") || !sOnline.Equals(""))
            {
                check2 = true;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.5.1>检查店[true]");
            }
            else
            {
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.5.2>检查店[false]");
            }

            bool chkShop = true;
            if (check2)
            {
                //需要检查  根据实际传的做
                if (!sOnline.Equals(""))
                {
                    chkShop = true;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.5.3.1.1>检查店[数据正确 线上店:不为空]");
                }
                else
                {
                    chkShop = false;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.5.3.1.2>检查店[数据错误 线上店:为空]");
                }

            }
            else
            {
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.5.3.2.1>不检查店");
                // A null Config store id is replaced with empty in the shared Config, so the
                // Equals test on the next line cannot throw. The change stays in Config for later
                // calls.
                if (string.IsNullOrEmpty(Config.Alipay_store_id))
                {
                    Config.Alipay_store_id = "";
                }
                if (!Config.Alipay_store_id.Equals(""))
                {
                    chkShop = true;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.5.3.2.2>不检查店 [数据正确 线上店:不为空]");
                }
                else
                {
                    chkShop = false;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.5.3.2.2>不检查店 [[数据错误 线上店:为空]");
                }
            }

            if (!check)
            {
                chkShop = true;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.5>设置为不检查线上店代码 可以直接通过 PaySet->[" + IsCheck + "]");
            }

            if (!chkShop)
            {
                response.ReturnMsg = "错误:配置[alipay_store_id]不能为空";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<4.1> 错误:" + response.ReturnMsg);
                return -1;
            }

            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3.1.1>");
            string sGoodDetail = "";
            string ssDesc = request.Req_Work.Attach;
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3.1.2> desc [" + ssDesc + "]");
            ssDesc = CommonUtils.StandString(ssDesc);
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3.1.3> desc [" + ssDesc + "]");

            sGoodDetail = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_DESCASGOODDETAIL];
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3.2>系统配置【商品描述由客户端传入】: [" + sGoodDetail + "]");
            sGoodDetail = CommonUtils.StandBool(sGoodDetail);
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3.3.1> [2018.05.25] 整理后的系统配置【商品描述由客户端传入】: [" + sGoodDetail + "]");

            //如果未传商品明细，则理解为非扫码点单，
            //直接固定名称，如果传入了商品明细，则按报文中处理
            //由客户端直接传入，精确控制
            //【注】支付宝不支持商品描述超过65个字节
            if (string.IsNullOrEmpty(ssDesc))
            {
                sGoodDetail = "N";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3.3.2.1> [2018.05.25] 如果客户端传入的商品明细为空,要修改方式: [" + sGoodDetail + "]");
            }

            //配置文件中添加 活动方式：0按报文中的处理(原来的处理方式),1固定的不参与活动的方式(新增方式)
            string sActivityType = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.Config_AlipayActivityType];
            if (string.IsNullOrEmpty(sActivityType))
            {
                sActivityType = "0";
            }

            //按活动方式处理金额
            string sActTotalFee = "";
            string sNoActFee = "";
            sActTotalFee = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.AMOUNT_DISCOUNTABLE, false);
            sNoActFee = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.AMOUNT_UNDISCOUNTABLE, false);

            if (string.IsNullOrEmpty(sActTotalFee))
            {
                sActTotalFee = "";
            }
            if (string.IsNullOrEmpty(sNoActFee))
            {
                sNoActFee = "";
            }

            // Example with TotalFee 30.00, discountable configured as 20.00 and undiscountable not
            // configured: mode 0 sends 20.00 and 0, and any other mode sends 20.00 and 30.00. Only
            // the missing value is filled, and the mode decides how.
            if ("0".Equals(sActivityType))
            {
                //这种情况下 如果配置文件中没有配置参与活动的金额[discountable_amount]，取报文的总金额
                if (string.IsNullOrEmpty(sActTotalFee))
                {
                    sActTotalFee = request.Req_Work.TotalFee;
                }

                //这种情况下 如果配置文件中没有配置不参与活动的金额[undiscountable_amount]
                if (string.IsNullOrEmpty(sNoActFee))
                {
                    sNoActFee = "0";
                }
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3.1.1.2.1> 配置活动方式[0],参加活动的是单据金额,不能加活动的是0【" + sActivityType.ToString() + "】  参加活动的金额[" + sActTotalFee.ToString() + "] 不参加活动的金额[" + sNoActFee.ToString() + "]");
            }
            else
            {
                //这种情况下 如果配置文件中没有配置参与活动的金额[discountable_amount]，补0
                if (string.IsNullOrEmpty(sActTotalFee))
                {
                    sActTotalFee = "0";
                }

                //这种情况下 如果配置文件中没有配置不参与活动的金额[undiscountable_amount]，则取报文的总金额
                if (string.IsNullOrEmpty(sNoActFee))
                {
                    sNoActFee = request.Req_Work.TotalFee;
                }
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3.1.1.2.2> 配置活动方式[1],参加活动的是0,不能加活动的是单据金额【" + sActivityType.ToString() + "】  参加活动的金额[" + sActTotalFee.ToString() + "] 不参加活动的金额[" + sNoActFee.ToString() + "]");
            }

            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3.3.2.2> [2018.07.10] 处理后的金额:  参加活动的金额[" + sActTotalFee.ToString() + "] 不参加活动的金额[" + sNoActFee.ToString() + "]");

            try
            {
                StringBuilder setList = new StringBuilder();
                setList.Append("{\"out_trade_no\":\"" + JsonEscape(request.Req_Work.OutTradeNo) + "\",");
                // scene bar_code together with auth_code asks the gateway to charge the buyer's
                // presented payment code instead of creating an order to scan.
                setList.Append("\"scene\":\"bar_code\",");

                setList.Append("\"seller_id\":\"" + JsonEscape(request.Req_Base.Seller) + "\",");

                setList.Append("\"auth_code\":\"" + JsonEscape(request.Req_Work.BuyerCode) + "\",");
                setList.Append("\"total_amount\":\"" + JsonEscape(request.Req_Work.TotalFee) + "\",");//订单总金额

                setList.Append("\"discountable_amount\":\"" + JsonEscape(sActTotalFee) + "\",");//可打折金额
                setList.Append("\"undiscountable_amount\":\"" + JsonEscape(sNoActFee) + "\",");//不可打折金额

                {
                    if (string.IsNullOrEmpty(sGoodName))
                    {
                        setList.Append("\"subject\":\"" + JsonEscape(request.Req_Work.Desc) + "\",");//订单总标题
                        setList.Append("\"body\":\"" + JsonEscape(request.Req_Work.Desc) + "\",");//订单总描述
                    }
                    else if (sGoodName.Equals(""))
                    {
                        setList.Append("\"subject\":\"" + JsonEscape(request.Req_Work.Desc) + "\",");//订单总标题
                        setList.Append("\"body\":\"" + JsonEscape(request.Req_Work.Desc) + "\",");//订单总描述
                    }
                    else
                    {
                        setList.Append("\"subject\":\"" + JsonEscape(sGoodName) + "\",");//订单总标题
                        setList.Append("\"body\":\"" + JsonEscape(sGoodName) + "\",");//订单总描述
                    }
                }

                if (sGoodDetail.Equals("N"))
                {
                    //传入的商品明细为空时，增加默认信息
                    if (string.IsNullOrEmpty(sGoodName))
                    {
                        setList.Append("\"goods_detail\":[{\"goods_id\":\"线下商品\",\"goods_name\":\"线下商品\",\"price\":\"" + JsonEscape(request.Req_Work.TotalFee) + "\",\"quantity\":\"1\"}],");//商品明细列表
                    }
                    else
                    {
                        setList.Append("\"goods_detail\":[{\"goods_id\":\"" + JsonEscape(sGoodName) + "\",\"goods_name\":\"" + JsonEscape(sGoodName) + "\",\"price\":\"" + JsonEscape(request.Req_Work.TotalFee) + "\",\"quantity\":\"1\"}],");//商品明细列表
                    }
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3.5.1> 按原来的处理，固定的写法 [" + sGoodDetail + "] 设置的推送商品名[" + sGoodName + "]");//写日志
                }
                else
                {
                    setList.Append("\"goods_detail\":" + ssDesc + ",");//商品明细列表
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3.5.2> 按客户端传入处理 [" + sGoodDetail + "] 传入[ " + ssDesc + " ]");//写日志
                }

                setList.Append("\"operator_id\":\"" + JsonEscape(request.Req_Work.PersonId) + "\",");

                // When either store id is present, store_id is the offline id, and it is left out
                // of the body entirely if only the online id exists. With neither id present, the
                // raw ShopId goes out as store_id.
                if (check2)
                {
                    if (!sOffline.Equals(""))
                    {
                        setList.Append("\"store_id\":\"" + JsonEscape(sOffline) + "\",");//商户门店编号
                    }
                }
                else
                {
                    if (!sOffline.Equals(""))
                    {
                        setList.Append("\"store_id\":\"" + JsonEscape(sOffline) + "\",");//商户门店编号
                    }
                    else
                    {
                        setList.Append("\"store_id\":\"" + JsonEscape(request.Req_Work.ShopId) + "\",");//商户门店编号
                    }
                }

                // alipay_store_id is the online id when present and the Config store id otherwise;
                // the result is the same whether or not check2 is set.
                if (check2)
                {
                    if (!sOnline.Equals(""))
                    {
                        setList.Append("\"alipay_store_id\":\"" + JsonEscape(sOnline) + "\",");//支付宝的门店ID
                    }
                    else
                    {
                        setList.Append("\"alipay_store_id\":\"" + JsonEscape(Config.Alipay_store_id) + "\",");//支付宝的门店ID
                    }
                }
                else
                {
                    if (!sOnline.Equals(""))
                    {
                        setList.Append("\"alipay_store_id\":\"" + JsonEscape(sOnline) + "\",");//支付宝的门店ID
                    }
                    else
                    {
                        setList.Append("\"alipay_store_id\":\"" + JsonEscape(Config.Alipay_store_id) + "\",");//支付宝的门店ID
                    }
                }

                setList.Append("\"terminal_id\":\"" + JsonEscape(request.Req_Work.PosId) + "\",");//商户机具终端编号
                setList.Append("\"extend_params\":{\"sys_service_provider_id\":\"" + agentId + "\"},");//系统商编号
                setList.Append("\"time_expire\":\"" + timeout_express + "\"}");

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "输入数据<1.1>DataIn: " + setList.ToString());
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.3>请求数据:" + setList.ToString());

                string pri = "";
                string pub = "";

                //按参数判断
                if (usePrv)
                {
                    pri = Config.Merchant_private_key;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.1.1.1>私钥 按配置");

                    pub = Config.Alipay_public_key;
                    request.Req_Base.Seller = "";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.2.1.1>公钥 按配置[" + pub + "] 清空Seller[" + request.Req_Base.Seller + "]");
                }
                else
                {

                    if (request.Req_Base.Key_o2o == null || request.Req_Base.Key_o2o == "")
                    {
                        pri = Config.Merchant_private_key;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.1.1>私钥 按配置");
                    }
                    else
                    {
                        pri = request.Req_Base.Key_o2o;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.1.2>私钥 按报文传入的Key_o2o");
                    }


                    // In request mode this path also sets an empty or null Seller to empty, so
                    // Seller is never left null after key selection.
                    if (request.Req_Base.Seller == null || request.Req_Base.Seller == "")
                    {
                        pub = Config.Alipay_public_key;
                        request.Req_Base.Seller = "";
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.2.1>公钥 按配置[" + pub + "] 清空Seller[" + request.Req_Base.Seller + "]");
                    }
                    else
                    {
                        pub = request.Req_Base.Seller;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.2.2>公钥 按报文传入的Seller [" + pub + "]");
                    }
                }
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "输入数据<1.3>:Mch_Id[" + request.Req_Base.Mch_Id + "]" +
                                        " ver[" + version + "]" +
                                        "  公[" + pub + "]");

                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.6>输入数据:Mch_Id[" + request.Req_Base.Mch_Id + "]" +
                                        " ver[" + version + "]" +
                                        "  公[" + pub + "]");

                IAopClient client = new DefaultAopClient(_gatewayUrl, request.Req_Base.Mch_Id, pri, "", version, sign_type, pub, input_charset, true);

                var response2 = Pay(client, setList.ToString());
                if (response2 == null)
                {
                    response.ReturnMsg = "调用接口返回对象为null";
                    return -1;
                }
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + response2.Body);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.7>返回数据:" + response2.Body);

                PosO2OResponse_zfb zfbResponse = new PosO2OResponse_zfb();
                // PayReturn gives -1 for a failure, 1 for a payment still awaiting the buyer and 0
                // for a completed payment with its fund list filled.
                int payReturn = PayReturn(request.Req_Work.PosId, request.Req_Base.LogPath, response2, zfbResponse);
                if (payReturn < 0)
                {
                    response.ReturnMsg = zfbResponse.Error;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }
                //支付中，记录日志，返回pos
                else if (payReturn == 1)
                {
                    response.ReturnMsg = "等待付款中";
                    response.OutTradeNo = zfbResponse.Out_trade_no;
                    response.TransactionId = zfbResponse.Trade_no;
                    response.UserId = zfbResponse.Buyer_user_id;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<4.2> 提示:" + response.ReturnMsg +
                                        " OutTradeNo[" + response.OutTradeNo +
                                        "]  TransactionId[" + response.TransactionId +
                                        "]  UserId[" + response.UserId + "] ");
                    return 1;
                }
                else
                {
                    response.ReturnMsg = "交易成功";

                    // Splits the paid amount by channel with exact, case-sensitive matching. The
                    // four listed account channels add to ActTotalFee, MCOUPON and MDISCOUNT add
                    // to CouponFee_Shop, and anything else adds to CouponFee. With ALIPAYACCOUNT
                    // 8.00, MCOUPON 2.00 and one unlisted channel at 1.00, the result is 8.00,
                    // 2.00 and 1.00.
                    for (int i = 0; i <= zfbResponse.fundList.Count - 1; i++)
                    {
                        //如果是系统账户 直接加到实际支付上
                        if (zfbResponse.fundList[i].ChannelId == "ALIPAYACCOUNT" ||
                            zfbResponse.fundList[i].ChannelId == "FINANCEACCOUNT" ||
                            zfbResponse.fundList[i].ChannelId == "PCREDIT" ||
                            zfbResponse.fundList[i].ChannelId == "PCARD")
                        {
                            response.ActTotalFee = response.ActTotalFee + zfbResponse.fundList[i].Amount;
                        }
                        else if (zfbResponse.fundList[i].ChannelId == "MCOUPON" ||
                                 zfbResponse.fundList[i].ChannelId == "MDISCOUNT")
                        {
                            response.CouponFee_Shop = response.CouponFee_Shop + zfbResponse.fundList[i].Amount;
                        }
                        else
                        {
                            response.CouponFee = response.CouponFee + zfbResponse.fundList[i].Amount;
                        }
                    }

                    response.OutRefundNo = "";
                    response.RefundId = "";
                    response.OutTradeNo = zfbResponse.Out_trade_no;
                    // TradeState keeps the raw gateway status code here; the query path translates
                    // it into display text instead.
                    response.TradeState = zfbResponse.Trade_status;
                    response.TransactionId = zfbResponse.Trade_no;
                    response.UserId = zfbResponse.Buyer_user_id;

                    return 0;
                }

            }
            catch (Exception ex)
            {
                // Exceptions from escaping, signing, the call or the fund split all end here, with
                // -1 and the exception text as the message.
                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<4.2> 错误:" + response.ReturnMsg);
                return -1;
            }
        }

        //交易
        static AlipayTradePayResponse Pay(IAopClient client, string biz_content)
        {
            // Same pattern as Prepay, using a trade pay request. The reply carries the buyer id,
            // total and fund bill list that PayReturn reads.
            AlipayTradePayRequest request = new AlipayTradePayRequest();

            request.BizContent = biz_content;

            IDictionary<string, string> textParams = request.GetParameters();
            var response = client.Execute(request);

            return response;
        }

        //下载对账单地址
        static AlipayDataDataserviceBillDownloadurlQueryResponse DownBill(IAopClient client, string biz_content)
        {
            // Builds and runs a bill download-URL query through the client, following the same
            // pattern as the other request helpers.
            AlipayDataDataserviceBillDownloadurlQueryRequest request = new AlipayDataDataserviceBillDownloadurlQueryRequest();

            request.BizContent = biz_content;

            IDictionary<string, string> textParams = request.GetParameters();
            var response = client.Execute(request);

            return response;
        }

        //交易返回
        static int PayReturn(string sPosId, string sDir, AlipayTradePayResponse payResponse, PosO2OResponse_zfb zfbResponse)
        {
            // The raw body is logged before any field is read, so every reply that reaches this
            // point is traced.
            CommonUtils.WriteVELLAVANLog(1, sPosId, sDir, "<2.8.1>处理 返回数据:" + payResponse.Body);

            // Starts at -1, so any path not matched below reports a failure.
            int sessionIsValid = -1;

            if (payResponse.IsError)
            {
                zfbResponse.Error = payResponse.SubMsg == "" ? payResponse.Msg : payResponse.Msg + "," + payResponse.SubMsg;
                return sessionIsValid;
            }

            // Error is set to Msg even on success. If a non-error reply carries a code other than
            // 10000 or 10003, the method falls through with -1, and the caller shows this Msg.
            if (payResponse.IsError==false)
            {
                zfbResponse.Error = payResponse.Msg;
                zfbResponse.Out_trade_no = payResponse.OutTradeNo;
                zfbResponse.Trade_no = payResponse.TradeNo;
                zfbResponse.Buyer_user_id = payResponse.OpenId;
                zfbResponse.Total_fee = payResponse.TotalAmount;

                //10000 成功付款
                //10003 等待用户付款。
                
                if (payResponse.Code == "10003")
                {
                    sessionIsValid = 1;
                    return sessionIsValid;

                }
                else if (payResponse.Code == "10000")
                {
                    sessionIsValid = 0;

                    //优惠券处理
                    if (payResponse.FundBillList != null)
                    {
                        for (int i = 0; i < payResponse.FundBillList.Count; i++)
                        {
                            ChannelItem item = new ChannelItem();

                            item.Amount = CommonUtils.StringToMoney(payResponse.FundBillList[i].Amount);
                            item.ChannelId = payResponse.FundBillList[i].FundChannel;
                            zfbResponse.fundList.Add(item);
                        }
                    }
                return sessionIsValid;
                }

                return sessionIsValid;
            }

            return sessionIsValid;
        }

        /// <summary>
        /// Query wrapper. Only the terminal and order number are logged, because the query body
        /// needs nothing else.
        /// </summary>
        public static int PosPay_o2o_zfb_v2_Query(PosO2ORequest request, out PosO2OResponse response)
        {
            string sInData = "收款台[" + request.Req_Work.PosId + "] 外部订订单号[" + request.Req_Work.OutTradeNo + "]";

            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appQuery, sInData);

            //写日志
            string sDebug = "[汇元网科_支付宝2] " + "<查询>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.2>处理参数:" + sInData);

            Stopwatch sw = new Stopwatch();
            sw.Start();

            int i = DoPosPay_o2o_zfb_v2_Query(request, out response);

            sw.Stop();
            string sConsumTime = sw.ElapsedMilliseconds.ToString() + "ms";
            string sRetMessage = "";
            sRetMessage = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appQuery, sConsumTime, i, sRetMessage);

            return i;
        }

        //查询
        static int DoPosPay_o2o_zfb_v2_Query(PosO2ORequest request, out PosO2OResponse response)
        {
            // Looks up a trade by the POS order number and maps its status, amounts and payment
            // time onto the response.
            response = new PosO2OResponse();

            string timeout_express;
            DateTime dt = DateTime.Now;

            //交易订单过期时间
            dt = dt.AddMinutes(45);
            timeout_express = dt.ToString("yyyy-MM-dd HH:mm:ss");

            //版本
            string version = "1.0";

            //写日志
            string sDebug = "[汇元网科_支付宝2] " + "<查询>";

            //网关
            string serverUrl = "https://openapi.alipay.gateway.example/4.0/gateway.do";

            string _gatewayUrl = "";
            _gatewayUrl = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_HYWK_ALIPAY_URL];
            if (string.IsNullOrEmpty(_gatewayUrl))
            {
                _gatewayUrl = serverUrl;
            }

            //获取配置文件使用密钥标识
            bool usePrv = true;
            string sUsePrv = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_USECONFIGKEY];
            if (string.IsNullOrEmpty(sUsePrv))
            {
                sUsePrv = "";
            }
            if (sUsePrv.Equals("N"))
            {
                usePrv = false;
            }
            else if (sUsePrv.Equals("NOT"))
            {
                usePrv = false;
            }


            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.1> Sign_Type:" + sign_type + " 地址:" + _gatewayUrl);

            try
            {
                StringBuilder setList = new StringBuilder();
                // The body holds only out_trade_no, so the trade is found by the POS order number,
                // not by the gateway trade number.
                setList.Append("{\"out_trade_no\":\"" + JsonEscape(request.Req_Work.OutTradeNo) + "\"}");

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + setList.ToString());
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.3>请求数据:" + setList.ToString());

                string pri = "";
                string pub = "";

                //按参数判断
                if (usePrv)
                {
                    pri = Config.Merchant_private_key;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.1.1.1>私钥 按配置");

                    pub = Config.Alipay_public_key;
                    request.Req_Base.Seller = "";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.2.1.1>公钥 按配置[" + pub + "] 清空Seller[" + request.Req_Base.Seller + "]");
                }
                else
                {
                    if (request.Req_Base.Key_o2o == null || request.Req_Base.Key_o2o == "")
                    {
                        pri = Config.Merchant_private_key;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.1.1>私钥 按配置");
                    }
                    else
                    {
                        pri = request.Req_Base.Key_o2o;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.1.2>私钥 按报文传入的Key_o2o");
                    }


                    if (request.Req_Base.Seller == null || request.Req_Base.Seller == "")
                    {
                        pub = Config.Alipay_public_key;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.2.1>公钥 按配置[" + pub + "]");
                    }
                    else
                    {
                        pub = request.Req_Base.Seller;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.2.2>公钥 按报文传入的Seller [" + pub + "]");
                    }
                }

                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.6>输入数据:Mch_Id[" + request.Req_Base.Mch_Id + "]" +
                                        " ver[" + version + "]" +
                                        " 公[" + pub + "]");

                IAopClient client = new DefaultAopClient(_gatewayUrl, request.Req_Base.Mch_Id, pri, "", version, sign_type, pub, input_charset, true);

                var response2 = Query(client, setList.ToString());

                if (response2 == null)
                {
                    response.ReturnMsg = "调用接口返回对象为null";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + response2.Body);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.7>返回数据:" + response2.Body);

                PosO2OResponse_zfb zfbResponse = new PosO2OResponse_zfb();
                // QueryReturn fails only when the SDK flags an error. A trade found in any status
                // passes here, and its status is judged below.
                if (!QueryReturn(response2, zfbResponse))
                {
                    response.ReturnMsg = zfbResponse.Error;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<4.2> 错误:" + response.ReturnMsg);
                    return -1;
                }

                response.ReturnMsg = "查询成功";

                // Same channel split as the sale path, so querying after a pending sale yields the
                // amounts the sale would have reported on completion.
                for (int i = 0; i <= zfbResponse.fundList.Count - 1; i++)
                {
                    //如果是系统账户 直接加到实际支付上
                    if (zfbResponse.fundList[i].ChannelId == "ALIPAYACCOUNT" ||
                        zfbResponse.fundList[i].ChannelId == "FINANCEACCOUNT" ||
                        zfbResponse.fundList[i].ChannelId == "PCREDIT" ||
                        zfbResponse.fundList[i].ChannelId == "PCARD")
                    {
                        response.ActTotalFee = response.ActTotalFee + zfbResponse.fundList[i].Amount;

                    }
                    else if (zfbResponse.fundList[i].ChannelId == "MCOUPON" ||
                             zfbResponse.fundList[i].ChannelId == "MDISCOUNT")
                    {
                        response.CouponFee_Shop = response.CouponFee_Shop + zfbResponse.fundList[i].Amount;
                    }
                    else
                    {
                        response.CouponFee = response.CouponFee + zfbResponse.fundList[i].Amount;
                    }
                }

                response.OutRefundNo = "";
                response.RefundId = "";
                if (string.IsNullOrEmpty(response.OutRefundNo))
                {
                    response.OutRefundNo = "";
                }

                // OutRefundNo is reused to carry the payment time from SendPayDate, and it
                // replaces the empty values assigned just above.
                response.OutRefundNo = zfbResponse.PayTime;
                response.OutTradeNo = zfbResponse.Out_trade_no;
                response.TradeState = zfbResponse.Trade_status;
                response.TransactionId = zfbResponse.Trade_no;
                response.UserId = zfbResponse.Buyer_user_id;
                // Known statuses are translated into Chinese display text, and the method returns
                // 0. An unknown or null status returns -1 with the raw value in the message, even
                // though the gateway call itself succeeded.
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
                        response.ReturnMsg = "交易状态不明[" + response.TradeState + "]";
                        return -1;
                }
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.7> 状态:" + response.TradeState + " 提示:" + response.ReturnMsg);
                return 0;
            }
            catch (Exception ex)
            {
                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<4.3> 错误:" + response.ReturnMsg);
                return -1;
            }
        }

        //查询
        static AlipayTradeQueryResponse Query(IAopClient client, string biz_content)
        {
            // Runs a trade query with the given body through the prepared client and returns the
            // parsed reply.
            AlipayTradeQueryRequest request = new AlipayTradeQueryRequest();

            request.BizContent = biz_content;
            IDictionary<string, string> textParams = request.GetParameters();
            var response = client.Execute(request);

            return response;
        }

        //查询返回
        static bool QueryReturn(AlipayTradeQueryResponse queryResponse, PosO2OResponse_zfb zfbResponse)
        {
            // Returns true for any reply the SDK does not mark as an error. In that case it copies
            // the trade fields and sets PayTime from SendPayDate. Each fund bill becomes a
            // ChannelItem, with its amount converted by StringToMoney.
            bool session = false;

            if (queryResponse.IsError)
            {
                zfbResponse.Error = queryResponse.SubMsg == "" ? queryResponse.Msg : queryResponse.Msg + "," + queryResponse.SubMsg;
                return session;
            }

            if (queryResponse.IsError==false)
            {
                session = true;

                //返回数据
                zfbResponse.Error = queryResponse.Msg;
                zfbResponse.Trade_no = queryResponse.TradeNo;
                zfbResponse.Out_trade_no = queryResponse.OutTradeNo;
                zfbResponse.Buyer_user_id = queryResponse.OpenId;
                zfbResponse.Trade_status = queryResponse.TradeStatus;
                zfbResponse.Total_fee = queryResponse.TotalAmount;
                zfbResponse.PayTime = queryResponse.SendPayDate;

                if (queryResponse.FundBillList != null)
                {
                    for (int i = 0; i < queryResponse.FundBillList.Count; i++)
                    {
                        ChannelItem item = new ChannelItem();

                        item.Amount = CommonUtils.StringToMoney(queryResponse.FundBillList[i].Amount);
                        item.ChannelId = queryResponse.FundBillList[i].FundChannel;
                        zfbResponse.fundList.Add(item);
                    }
                }

                return session;
            }

            return session;
        }



        /// <summary>
        /// Logs both the original order number and the new refund order number. The worker sends
        /// the refund against the original gateway trade number.
        /// </summary>
        public static int PosPay_o2o_zfb_v2_Refund(PosO2ORequest request, out PosO2OResponse response)
        {
            string sInData = "收款台[" + request.Req_Work.PosId + "]" +
                             " 原外部订单[" + request.Req_Work.OutTradeNo_Old + "]" +
                             " 外部退货订单[" + request.Req_Work.OutTradeNo + "]" +
                             " 退款金额[" + request.Req_Work.TotalFee + "]" +
                             " 操作人[" + request.Req_Work.PersonId + "]";

            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appRefund, sInData);

            //写日志
            string sDebug = "[汇元网科_支付宝2] " + "<退款>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.2>处理参数:" + sInData);

            Stopwatch sw = new Stopwatch();
            sw.Start();

            int i = DoPosPay_o2o_zfb_v2_Refund(request, out response);

            sw.Stop();
            string sConsumTime = sw.ElapsedMilliseconds.ToString() + "ms";
            string sRetMessage = "";
            sRetMessage = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appRefund, sConsumTime, i, sRetMessage);

            return i;
        }

        //退款，这里不检查退款金额是否为0
        static int DoPosPay_o2o_zfb_v2_Refund(PosO2ORequest request, out PosO2OResponse response)
        {
            // Refunds part or all of an earlier trade. The amount is sent as the POS gave it, and
            // the channel split of the refunded money is read back from the reply.
            response = new PosO2OResponse();

            //写日志
            string sDebug = "[汇元网科_支付宝2] " + "<退款>";

            string timeout_express;
            DateTime dt = DateTime.Now;

            //交易订单过期时间
            dt = dt.AddMinutes(45);
            timeout_express = dt.ToString("yyyy-MM-dd HH:mm:ss");

            //版本
            string version = "1.0";
            string serverUrl = "https://openapi.alipay.gateway.example/4.0/gateway.do";

            string _gatewayUrl = "";
            _gatewayUrl = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_HYWK_ALIPAY_URL];
            if (string.IsNullOrEmpty(_gatewayUrl))
            {
                _gatewayUrl = serverUrl;
            }

            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.1>处理线下线上店:" + request.Req_Work.ShopId + " 地址:" + _gatewayUrl);

            //获取配置文件使用密钥标识
            bool usePrv = true;
            string sUsePrv = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_USECONFIGKEY];
            if (string.IsNullOrEmpty(sUsePrv))
            {
                sUsePrv = "";
            }
            if (sUsePrv.Equals("N"))
            {
                usePrv = false;
            }
            else if (sUsePrv.Equals("NOT"))
            {
                usePrv = false;
            }

            //处理零售商、直营PaySet节点
            bool check = false;
            string sOffline = "";
            string sOnline = "";
            sOffline = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_OFFLINE, false);
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.2>线下店:" + sOffline);

            sOnline = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_ONLINE, false);
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3>线上店:" + sOnline);


            if (string.IsNullOrEmpty(sOnline))
            {
                sOnline = "";
            }
            if (string.IsNullOrEmpty(sOffline))
            {
                sOffline = "";
            }
            // As in precreate, the store pair counts only when both ids are present. The refund
            // body sends only store_id, never alipay_store_id.
            if (!sOffline.Equals("") && !sOnline.Equals(""))
            {
                check = true;
            }

            try
            {
                StringBuilder setList = new StringBuilder();
                // The refund targets the original gateway trade number, TransactionId_Old, not
                // OutTradeNo_Old. refund_amount is the request total, unchanged.
                setList.Append("{\"trade_no\":\"" + JsonEscape(request.Req_Work.TransactionId_Old) + "\",");
                setList.Append("\"refund_amount\":\"" + JsonEscape(request.Req_Work.TotalFee) + "\",");

                if (check)
                {
                    if (!sOffline.Equals(""))
                    {
                        setList.Append("\"store_id\":\"" + JsonEscape(sOffline) + "\",");//商户门店编号
                    }
                }
                else
                {
                    setList.Append("\"store_id\":\"" + JsonEscape(request.Req_Work.ShopId) + "\",");//商户门店编号
                }

                setList.Append("\"terminal_id\":\"" + JsonEscape(request.Req_Work.PosId) + "\",");//商户机具终端编号
                // out_request_no is the new POS order number. It identifies this particular refund
                // request among several partial refunds of the same trade.
                setList.Append("\"out_request_no\":\"" + JsonEscape(request.Req_Work.OutTradeNo) + "\"}");

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + setList.ToString());
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.3>请求数据:" + setList.ToString());

                string pri = "";
                string pub = "";

                //按参数判断
                if (usePrv)
                {
                    pri = Config.Merchant_private_key;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.1.1.1>私钥 按配置");

                    pub = Config.Alipay_public_key;
                    request.Req_Base.Seller = "";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.2.1.1>公钥 按配置[" + pub + "] 清空Seller[" + request.Req_Base.Seller + "]");
                }
                else
                {
                    if (request.Req_Base.Key_o2o == null || request.Req_Base.Key_o2o == "")
                    {
                        pri = Config.Merchant_private_key;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.1.1>私钥 按配置");
                    }
                    else
                    {
                        pri = request.Req_Base.Key_o2o;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.1.2>私钥 按报文传入的Key_o2o");
                    }


                    if (request.Req_Base.Seller == null || request.Req_Base.Seller == "")
                    {
                        pub = Config.Alipay_public_key;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.2.1>公钥 按配置[" + pub + "]");
                    }
                    else
                    {
                        pub = request.Req_Base.Seller;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.2.2>公钥 按报文传入的Seller [" + pub + "]");
                    }
                }

                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.6>输入数据:Mch_Id[" + request.Req_Base.Mch_Id + "]" +
                                        " ver[" + version + "] 公[" + pub + "]");

                IAopClient client = new DefaultAopClient(_gatewayUrl, request.Req_Base.Mch_Id, pri, "", version, sign_type, pub, input_charset, true);

                var response2 = Refund(client, setList.ToString());
                if (response2 == null)
                {
                    response.ReturnMsg = "调用接口返回对象为null";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + response2.Body);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.7>返回数据:" + response2.Body);

                PosO2OResponse_zfb zfbResponse = new PosO2OResponse_zfb();
                // RefundReturn fails on an SDK error, and also when the gateway reports that no
                // funds changed.
                if (!RefundReturn(request, response2, zfbResponse))
                {
                    response.ReturnMsg = zfbResponse.Error;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<4.2> 错误:" + response.ReturnMsg);
                    return -1;
                }

                response.ReturnMsg = "退款成功";
                // The amounts are RefundReturn's channel sums, held as strings and converted back
                // with StringToMoney. OutRefundNo echoes the refund request number.
                response.ActTotalFee = CommonUtils.StringToMoney(zfbResponse.Refund_fee);
                response.CouponFee_Shop = CommonUtils.StringToMoney(zfbResponse.Refund_coupon_fee_Shop);
                response.CouponFee = CommonUtils.StringToMoney(zfbResponse.Refund_coupon_fee);
                response.OutRefundNo = request.Req_Work.OutTradeNo;
                response.RefundId = "";
                response.OutTradeNo = zfbResponse.Out_trade_no;
                response.TradeState = zfbResponse.Trade_status;
                response.TransactionId = zfbResponse.Trade_no;
                response.UserId = zfbResponse.Buyer_user_id;

                return 0;
            }
            catch (Exception ex)
            {
                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<4.3> 错误:" + response.ReturnMsg);
                return -1;
            }
        }

        //退款
        static AlipayTradeRefundResponse Refund(IAopClient client, string biz_content)
        {
            // Runs a trade refund with the given body through the prepared client and returns the
            // parsed reply.
            AlipayTradeRefundRequest request = new AlipayTradeRefundRequest();

            request.BizContent = biz_content;
            IDictionary<string, string> textParams = request.GetParameters();
            var response = client.Execute(request);

            return response;
        }

        //退款返回
        static bool RefundReturn(PosO2ORequest request, AlipayTradeRefundResponse refundResponse, PosO2OResponse_zfb zfbResponse)
        {
            // Returns true only for a non-error reply whose fund_change is Y, in any letter case.
            // The channel amounts do not come from SDK properties; they come from a second parse
            // of the raw Body into AlipayRefundResponse.
            bool session = false;

            //写日志
            string sDebug = "[汇元网科_支付宝2] " + "<退款>";

            if (refundResponse.IsError)
            {
                zfbResponse.Error = refundResponse.SubMsg == "" ? refundResponse.Msg : refundResponse.Msg + "," + refundResponse.SubMsg;
                return session;
            }

            if (refundResponse.IsError==false)
            {
                session = true;

                //返回数据
                zfbResponse.Error = refundResponse.Msg;
                zfbResponse.Trade_no = refundResponse.TradeNo;
                zfbResponse.Out_trade_no = refundResponse.OutTradeNo;
                zfbResponse.Buyer_user_id = refundResponse.OpenId;
                zfbResponse.Fund_change = refundResponse.FundChange;
                zfbResponse.Total_fee = refundResponse.RefundFee;



                double dActTotalFee = 0;
                double dCashCouponAmount = 0;
                double dMerchantCouponAmount = 0;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<3.1.1> 退款处理: " + refundResponse.Body);

                // The body is deserialized to reach refund_detail_item_list. A null list, a null
                // fund_channel or an amount that Double.Parse cannot read throws here, and the
                // refund worker's catch turns that into -1.
                AlipayRefundResponse response = Utils.PbUtil.Deserialize<AlipayRefundResponse>(refundResponse.Body);


                // This entry goes to the logPath directory from appSettings, not to the request's
                // LogPath, so it lands apart from the per-terminal trace.
                CommonUtils.WriteInputString(@System.Configuration.ConfigurationManager.AppSettings["logPath"], "refundResponse.ChannelItemList: " + response.alipay_trade_refund_response.refund_detail_item_list.Count);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<3.1.2> 退款渠道数:" + response.alipay_trade_refund_response.refund_detail_item_list.Count);

                // Same channel split as for payments, summed as doubles. With ALIPAYACCOUNT 5.00
                // and MCOUPON 1.00, the refund, shop-coupon and other-coupon sums are 5, 1 and 0,
                // and ToString writes them as 5, 1 and 0.
                foreach (var itemDetail in response.alipay_trade_refund_response.refund_detail_item_list)
                {
                    //如果是系统账户 直接加到实际支付上
                    if (itemDetail.fund_channel.Equals("ALIPAYACCOUNT") ||
                        itemDetail.fund_channel.Equals("FINANCEACCOUNT") ||
                        itemDetail.fund_channel.Equals("PCREDIT") ||
                        itemDetail.fund_channel.Equals("PCARD"))
                    {
                        dActTotalFee += Double.Parse(itemDetail.amount);
                    }
                    else if (itemDetail.fund_channel.Equals("MCOUPON") ||
                             itemDetail.fund_channel.Equals("MDISCOUNT"))
                    {
                        dMerchantCouponAmount += Double.Parse(itemDetail.amount);
                    }
                    else
                    {
                        dCashCouponAmount += Double.Parse(itemDetail.amount);
                    }
                }

                zfbResponse.Refund_coupon_fee = dCashCouponAmount.ToString();
                zfbResponse.Refund_fee = dActTotalFee.ToString();
                zfbResponse.Refund_coupon_fee_Shop = dMerchantCouponAmount.ToString();

                CommonUtils.WriteInputString(@System.Configuration.ConfigurationManager.AppSettings["logPath"],
                             "zfbResponse.Refund_coupon_fee: " + zfbResponse.Refund_coupon_fee + ",zfbResponse.Refund_fee: " + zfbResponse.Refund_fee + "zfbResponse.Refund_coupon_fee_Shop: " +
                             zfbResponse.Refund_coupon_fee_Shop);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<3.1.3> 退券金额: " + zfbResponse.Refund_coupon_fee +
                                        "退Shop券金额: " + zfbResponse.Refund_coupon_fee_Shop + " 退款金额:" + zfbResponse.Refund_fee);


                // A successful call that moved no money still fails: Error gets a suffix and false
                // is returned. A null FundChange makes ToUpper throw, and the worker's catch
                // reports that as well.
                if (!zfbResponse.Fund_change.ToUpper().Equals("Y"))
                {
                    session = false;
                    zfbResponse.Error = zfbResponse.Error + ",退货资金没有发生变动";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<3.4.1> 错误: " + zfbResponse.Error);
                }

                return session;
            }

            return session;
        }

        //撤单
        public static int PosPay_o2o_zfb_v2_Cancel(PosO2ORequest request, out PosO2OResponse response)
        {
            // Cancel wrapper. Only the terminal and order number are logged, because the cancel
            // body needs only out_trade_no.
            string sInData = "收款台[" + request.Req_Work.PosId + "]" +
                             " 外部订单号[" + request.Req_Work.OutTradeNo + "]";

            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appCancel, sInData);

            //写日志
            string sDebug = "[汇元网科_支付宝2] <关闭单据>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.2>处理参数:" + sInData);

            Stopwatch sw = new Stopwatch();
            sw.Start();

            int i = DoPosPay_o2o_zfb_v2_Cancel(request, out response);


            sw.Stop();
            string sConsumTime = sw.ElapsedMilliseconds.ToString() + "ms";
            string sRetMessage = "";
            sRetMessage = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appCancel, sConsumTime, i, sRetMessage);

            return i;
        }

        //撤销
        static int DoPosPay_o2o_zfb_v2_Cancel(PosO2ORequest request, out PosO2OResponse response)
        {
            response = new PosO2OResponse();

            //写日志
            string sDebug = "[汇元网科_支付宝2] <关闭单据>";

            string timeout_express;
            DateTime dt = DateTime.Now;

            //交易订单过期时间
            dt = dt.AddMinutes(45);
            timeout_express = dt.ToString("yyyy-MM-dd HH:mm:ss");

            //版本
            string version = "1.0";

            string serverUrl = "https://openapi.alipay.gateway.example/4.0/gateway.do";

            string _gatewayUrl = "";
            _gatewayUrl = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_HYWK_ALIPAY_URL];
            if (string.IsNullOrEmpty(_gatewayUrl))
            {
                _gatewayUrl = serverUrl;
            }

            //获取配置文件使用密钥标识
            bool usePrv = true;
            string sUsePrv = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_USECONFIGKEY];
            if (string.IsNullOrEmpty(sUsePrv))
            {
                sUsePrv = "";
            }
            if (sUsePrv.Equals("N"))
            {
                usePrv = false;
            }
            else if (sUsePrv.Equals("NOT"))
            {
                usePrv = false;
            }


            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.1> Sign_Type:" + sign_type + " 地址:" + _gatewayUrl);

            try
            {
                StringBuilder setList = new StringBuilder();
                // Cancel identifies the trade by out_trade_no alone.
                setList.Append("{\"out_trade_no\":\"" + JsonEscape(request.Req_Work.OutTradeNo) + "\"}");

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + setList.ToString());
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.3>请求数据:" + setList.ToString());

                string pri = "";
                string pub = "";

                //按参数判断
                if (usePrv)
                {
                    pri = Config.Merchant_private_key;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.1.1.1>私钥 按配置");

                    pub = Config.Alipay_public_key;
                    request.Req_Base.Seller = "";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.2.1.1>公钥 按配置[" + pub + "] 清空Seller[" + request.Req_Base.Seller + "]");
                }
                else
                {
                    if (request.Req_Base.Key_o2o == null || request.Req_Base.Key_o2o == "")
                    {
                        pri = Config.Merchant_private_key;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.1.1>私钥 按配置");
                    }
                    else
                    {
                        pri = request.Req_Base.Key_o2o;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.1.2>私钥 按报文传入的Key_o2o");
                    }


                    if (request.Req_Base.Seller == null || request.Req_Base.Seller == "")
                    {
                        pub = Config.Alipay_public_key;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.2.1>公钥 按配置[" + pub + "]");
                    }
                    else
                    {
                        pub = request.Req_Base.Seller;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.2.2>公钥 按报文传入的Seller [" + pub + "]");
                    }
                }

                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.6>输入数据:Mch_Id[" + request.Req_Base.Mch_Id + "]" +
                                        " ver[" + version + "] 公[" + pub + "]");

                IAopClient client = new DefaultAopClient(_gatewayUrl, request.Req_Base.Mch_Id, pri, "", version, sign_type, pub, input_charset, true);

                var response2 = Cancel(client, setList.ToString());
                if (response2 == null)
                {
                    response.ReturnMsg = "调用接口返回对象为null";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + response2.Body);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.7>返回数据:" + response2.Body);

                PosO2OResponse_zfb zfbResponse = new PosO2OResponse_zfb();
                // CancelReturn also fails when the gateway asks for a retry. A -1 here can
                // therefore mean the cancel should be sent again, and the message says so.
                if (!CancelReturn(response2, zfbResponse))
                {
                    response.ReturnMsg = zfbResponse.Error;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<4.2> 错误:" + response.ReturnMsg);
                    return -1;
                }

                response.ReturnMsg = "撤销成功";

                // A cancelled order leaves nothing paid, so all three amounts are zero.
                // CancelReturn does not fill Trade_status, so TradeState carries the new object's
                // initial value.
                response.ActTotalFee = 0;
                response.CouponFee_Shop = 0;
                response.CouponFee = 0;
                response.OutRefundNo = "";
                response.RefundId = "";
                response.OutTradeNo = zfbResponse.Out_trade_no;
                response.TradeState = zfbResponse.Trade_status;
                response.TransactionId = zfbResponse.Trade_no;
                response.UserId = zfbResponse.Buyer_user_id;


                return 0;
            }
            catch (Exception ex)
            {
                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<4.3> 错误:" + response.ReturnMsg);
                return -1;
            }
        }

        //撤销
        static AlipayTradeCancelResponse Cancel(IAopClient client, string biz_content)
        {
            // Runs a trade cancel with the given body through the prepared client and returns the
            // parsed reply.
            AlipayTradeCancelRequest request = new AlipayTradeCancelRequest();

            request.BizContent = biz_content;

            IDictionary<string, string> textParams = request.GetParameters();
            var response = client.Execute(request);

            return response;
        }

        /// <summary>
        /// Returns true only for a non-error reply whose RetryFlag is not Y. RetryFlag is copied on
        /// error replies too, so the caller sees it either way. On a non-error reply, a null
        /// RetryFlag makes ToUpper throw, which the cancel worker catches.
        /// </summary>
        static bool CancelReturn(AlipayTradeCancelResponse cancelResponse, PosO2OResponse_zfb zfbResponse)
        {
            bool session = false;

            if (cancelResponse.IsError)
            {
                zfbResponse.Error = cancelResponse.SubMsg == "" ? cancelResponse.Msg : cancelResponse.Msg + "," + cancelResponse.SubMsg;
                zfbResponse.Retry_flag = cancelResponse.RetryFlag;
                return session;
            }

            if (cancelResponse.IsError==false)
            {
                session = true;

                //返回数据
                zfbResponse.Error = cancelResponse.Msg;
                zfbResponse.Retry_flag = cancelResponse.RetryFlag;
                zfbResponse.Out_trade_no = cancelResponse.OutTradeNo;
                zfbResponse.Trade_no = cancelResponse.TradeNo;

                if (zfbResponse.Retry_flag.ToUpper().Equals("Y"))
                {
                    session = false;
                    zfbResponse.Error = zfbResponse.Error + ",可以重发撤销请求";
                }

                return session;
            }

            return session;
        }


        /// <summary>
        /// Returns platform connection settings to the POS without calling the gateway. It logs
        /// under the sale tag.
        /// </summary>
        public static int PosPay_GetCFG(PosO2ORequest request, out PosO2OResponse response)
        {
            string sInData = "收款台[" + request.Req_Work.PosId + " ]" +
                             " 外部订单[" + request.Req_Work.OutTradeNo + " ]" +
                             " 消费金额[" + request.Req_Work.TotalFee + " ]" +
                             " 付款码[" + request.Req_Work.BuyerCode + "]";


            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, sInData);

            //写日志
            string sDebug = "[汇元网科_支付宝2.0]" + "<获取支付平台的配置>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.2>处理参数:" + sInData);

            Stopwatch sw = new Stopwatch();
            sw.Start();

            int i = DoPosPay_GetCFG(request, out response);

            sw.Stop();
            string sConsumTime = sw.ElapsedMilliseconds.ToString() + "ms"; ;
            string sRetMessage = "";
            sRetMessage = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, sConsumTime, i, sRetMessage);

            return i;
        }

        //获取支付平台的配置
        static int DoPosPay_GetCFG(PosO2ORequest request, out PosO2OResponse response)
        {
            //写日志
            string sDebug = "[支付宝2.0]" + "<获取支付平台的配置>";

            response = new PosO2OResponse();

            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.1.1>");

            try
            {
                int sessionIsValid = 0;
                string errorStr = "";

                MobilePayConfig config = new MobilePayConfig();

                // DoGetAlipayConfig fills config and an error text. Any non-zero result becomes
                // -1, with that text appended to the message.
                if (CommonUtils.DoGetAlipayConfig(request.Req_Work.PosId, request.Req_Base.LogPath, sessionIsValid, out config, out errorStr) != 0)
                {
                    response.ReturnMsg = "微信取连接配置失败" + errorStr;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }

                response.ReturnMsg = "获取微信配置成功";

                response.ActTotalFee = 0;
                response.CouponFee = 0;
                response.CouponFee_Shop = 0;
                response.OutRefundNo = "";
                response.RefundId = "";
                response.UserId = config.log;//log
                // The settings travel in reused fields: OutRefundNo carries a pipe-separated
                // string and QrString carries the URL. With key k, merchant m, seller s and
                // subject t, the string is KEY=k|MERID=m|SELLER=s|SUBJECT=t.
                response.OutRefundNo = "KEY=" + config.key +
                                  "|MERID=" + config.merchant +
                                  "|SELLER=" + config.seller +
                                  "|SUBJECT=" + config.subject;
                response.QrString = config.url;
                response.TradeState = "";
                response.TransactionId = "";
                response.UserId = "";

                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<3.1> 操作成功 :");

                return 0;
            }
            catch (Exception ex)
            {
                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<4.5> 错误:" + response.ReturnMsg);
                return -1;
            }
        }


        /// <summary>
        /// This wrapper writes only the trace line, not the input and return logs. ShopId is logged
        /// as the download date because the worker reads the date from it.
        /// </summary>
        public static int PosPay_o2o_zfb_v2_DownBill(PosO2ORequest request, out PosO2OResponse response)
        {
            string sInData = "收款台[" + request.Req_Work.PosId + "]" +
                             " 下载日期[" + request.Req_Work.ShopId + "]" +
                             " ";

            //写日志
            string sDebug = "[汇元网科_支付宝2]" + "<下载交易数据>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.2>处理参数:" + sInData);

            Stopwatch sw = new Stopwatch();
            sw.Start();

            int i = DoPosPay_o2o_zfb_v2_DownBill(request, out response);

            sw.Stop();
            string sConsumTime = sw.ElapsedMilliseconds.ToString() + "ms";
            string sRetMessage = "";
            sRetMessage = response.ReturnMsg;

            return i;
        }

        //下载交易数据
        static int DoPosPay_o2o_zfb_v2_DownBill(PosO2ORequest request, out PosO2OResponse response)
        {
            response = new PosO2OResponse();

            //写日志
            string sDebug = "[汇元网科_支付宝2]" + "<下载数据>";

            string timeout_express;
            DateTime dt = DateTime.Now;

            //交易订单过期时间
            dt = dt.AddMinutes(45);
            timeout_express = dt.ToString("yyyy-MM-dd HH:mm:ss");

            //版本
            string version = "1.0";
            string serverUrl = "https://openapi.alipay.gateway.example/4.0/gateway.do";

            string _gatewayUrl = "";
            _gatewayUrl = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_HYWK_ALIPAY_URL];
            if (string.IsNullOrEmpty(_gatewayUrl))
            {
                _gatewayUrl = serverUrl;
            }

            //获取配置文件使用密钥标识
            bool usePrv = true;
            string sUsePrv = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_USECONFIGKEY];
            if (string.IsNullOrEmpty(sUsePrv))
            {
                sUsePrv = "";
            }
            if (sUsePrv.Equals("N"))
            {
                usePrv = false;
            }
            else if (sUsePrv.Equals("NOT"))
            {
                usePrv = false;
            }
            dt = DateTime.Now;
            string sBillDate = dt.ToString("yyyyMMdd");
            string sAccountName = "";
            string sShortBillDate = "";

            // The bill date sent is the STOREID_BILLDATE value from ShopId. GetShortDate turns it
            // into the form used in the CSV file name, and the account name comes from ShopId as
            // well.
            sBillDate = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_BILLDATE, false);
            sAccountName = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.CONFIG_ACCCOUNT, false);
            sShortBillDate = CommonUtils.GetShortDate(sBillDate);

            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.1.3.3.1> [2018.07.09] 日期[" + sBillDate + "]  文件日期[" + sShortBillDate + "]  帐户[" + sAccountName + "]  地址:" + _gatewayUrl);

            try
            {

                //组织请求内容
                StringBuilder setList = new StringBuilder();
                // Asks for the trade bill of bill_date. The reply carries a download URL rather
                // than the bill data itself.
                setList.Append("{\"bill_type\":\"trade\",");
                setList.Append("\"bill_date\":\"" + JsonEscape(sBillDate) + "\"}");

                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.3>请求数据:" + setList.ToString());

                string pri = "";
                string pub = "";

                //按参数判断
                if (usePrv)
                {
                    pri = Config.Merchant_private_key;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.1.1.1>私钥 按配置");

                    pub = Config.Alipay_public_key;
                    request.Req_Base.Seller = "";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.2.1.1>公钥 按配置[" + pub + "] 清空Seller[" + request.Req_Base.Seller + "]");
                }
                else
                {
                    if (request.Req_Base.Key_o2o == null || request.Req_Base.Key_o2o == "")
                    {
                        pri = Config.Merchant_private_key;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.1.1>私钥 按配置");
                    }
                    else
                    {
                        pri = request.Req_Base.Key_o2o;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.1.2>私钥 按报文传入的Key_o2o");
                    }


                    if (request.Req_Base.Seller == null || request.Req_Base.Seller == "")
                    {
                        pub = Config.Alipay_public_key;
                        request.Req_Base.Seller = "";
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.2.1>公钥 按配置[" + pub + "] 清空Seller[" + request.Req_Base.Seller + "]");
                    }
                    else
                    {
                        pub = request.Req_Base.Seller;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.5.2.2>公钥 按报文传入的Seller [" + pub + "]");
                    }
                }

                // Keys are chosen by the same rules as the trade workers, and the client is built
                // the same way.
                IAopClient temp_client = new DefaultAopClient(_gatewayUrl, request.Req_Base.Mch_Id, pri, "", version, sign_type, pub, input_charset, true);

                Aop.Api.Request.AlipayDataDataserviceBillDownloadurlQueryRequest request2 = new Aop.Api.Request.AlipayDataDataserviceBillDownloadurlQueryRequest();
                request2.BizContent = setList.ToString();

                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.7.1>请求数据:" + request2.BizContent.ToString());

                // An error reply normally has no BillDownloadUrl. DoDownBill reports an empty URL
                // as a failure with its own message, so the gateway's error text appears only in
                // the trace log.
                var response2 = temp_client.Execute(request2);

                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.7.2>返回数据:" + response2.Body);

                string sUrl = "";
                string sDownMsg = "";

                sUrl = response2.BillDownloadUrl;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<2.7.3.1>下载地址:" + sUrl);

                int downReturn = DoDownBill(request.Req_Work.PosId, request.Req_Base.LogPath,
                            sUrl,
                            sShortBillDate,
                            sAccountName,
                            ref sDownMsg);

                PosO2OResponse_zfb zfbResponse = new PosO2OResponse_zfb();
                zfbResponse.Error = sDownMsg;

                // DoDownBill's status is passed through: below zero means failure with its
                // message, and zero means success.
                int payReturn = downReturn;
                if (payReturn < 0)
                {
                    response.ReturnMsg = zfbResponse.Error;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }
                else if (payReturn == 1)
                {
                    response.ReturnMsg = "等待付款中";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<4.2> 提示:" + response.ReturnMsg);
                    return 1;
                }
                else
                {
                    response.ReturnMsg = "交易成功";
                    return 0;
                }
            }
            catch (Exception ex)
            {
                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, sDebug + "<4.2> 错误:" + response.ReturnMsg);
                return -1;
            }
        }
        //(String sUrl,String sDate, String sAccount)
        public static int DoDownBill(string sDevice, string sPos, string sUrl, string sDate, string sAccount, ref string msg)
        {
            // Downloads the bill archive from sUrl, unzips it under the log directory and loads
            // the trade-detail CSV into the summary table. It returns 0 once the CSV has been
            // read, even with no rows, and -1 with msg set otherwise. sDevice and sPos are passed
            // to the trace log only, as terminal and log path.
            msg = "";
            int iStatus = -1;

            if (string.IsNullOrEmpty(sUrl))
            {
                msg = "失败:下载地址为空";
                return iStatus;
            }

            //写日志
            string sDebug = "[下载文件]";
            // sDate and sAccount are converted with ToString outside any try block, so a null
            // value throws before the download and is caught by the calling worker.
            CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, sDebug + "<1.1>下载地址:" + sUrl.ToString() +
                                                              " 日期[" + sDate.ToString() + "] " +
                                                              " 帐户[" + sAccount.ToString() + "] ");

            //先访问
            try
            {
                CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, sDebug + "<1.2.1>准备访问下载地址:");
                System.Net.WebRequest myRequest = System.Net.WebRequest.Create(sUrl);
                CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, sDebug + "<1.2.2>成功：访问下载地址:");
            }
            catch (System.Net.WebException we)
            {
                msg = "失败1:访问地址失败[" + sUrl + "]" + we.Message;
                CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, sDebug + "<4.1.1>下载失败:" + msg);
                return iStatus;
            }

            CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, sDebug + "<2.1> 准备下载地址:" + sUrl.ToString());

            //开始下载
            try
            {
                // Files go under logPath from appSettings, in a zfbbill subfolder that is created
                // on first use.
                string sLogDir = @System.Configuration.ConfigurationManager.AppSettings["logPath"]; ;
                sLogDir += @"\zfbbill";

                //本地文件
                string sLstDownFile = "";
                string sDate2 = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                sLstDownFile = "down" + sDate2 + ".zip";

                // The archive name uses the current time to the second: down, then yyyyMMddHHmmss,
                // then .zip. Two downloads within the same second therefore write to the same
                // file.
                string sDownFile = sLogDir + @"\down" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip";

                if (!System.IO.Directory.Exists(sLogDir))
                {
                    //创建目录
                    System.IO.Directory.CreateDirectory(sLogDir);
                }

                CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, sDebug + "<2.2.1> 本地生成文件地址:" + sDownFile.ToString());

                System.Net.WebClient webClient = new System.Net.WebClient();
                CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, sDebug + "<2.2.2> 下载URL地址:" + sUrl.ToString());

                // DownloadFile blocks until the whole archive is written. A failed transfer throws
                // WebException, which the outer catch reports as failure 2.
                webClient.DownloadFile(sUrl, sDownFile);

                CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, sDebug + "<2.2.3.1> 下载成功,准备:OpenRead");

                string sZipFile = "";

                string sTempDir = "";
                sTempDir = sLogDir + @"\123\";

                //解压文件
                sZipFile = sDownFile;
                CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, sDebug + "<2.2.3.2> 解压文件[" + sZipFile + "] ");
                // Every archive is unpacked into the same fixed 123 folder, and the CSV is then
                // located there by name.
                ZipHelper.UnZip(sZipFile, sTempDir);

                CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, sDebug + "<2.2.3.3> 删除文件[" + sZipFile + "] ");
                CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, sDebug + "<2.2.3.5> 操作完成");


                //开始取出来
                List<AliPayDetail> list = new List<AliPayDetail>();
                try
                {
                    // The CSV path is built from the account and the short date: account A with
                    // date D gives A_D_业务明细.csv inside the 123 folder. Any exception from reading
                    // or saving is caught below as failure 3.
                    sTempDir = sLogDir + @"\123\" + sAccount + "_" + sDate + "_业务明细.csv";
                    CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, sDebug + "<2.2.5.1.1> 准备读取目录下的CSV [" + sTempDir + "] ");

                    //取支付宝中的CSV文件
                    CsvFunc.OpenCSV(sTempDir, out list);

                    CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, sDebug + "<2.2.5.1.2> 准备读取目录下的CSV [取到的单据数据:" + list.Count + "] ");
                    // Success is set as soon as the CSV has been read. An empty list still returns
                    // 0 but saves nothing.
                    iStatus = 0;
                    //写到汇总表
                    if (list.Count > 0)
                    {
                        // Rows are saved under the short bill date sDate, along with the terminal
                        // and log path used for tracing.
                        CommonUtils.SaveAliPayDataList(sDevice, sPos, sDate, "0", list);
                    }
                }
                catch (Exception ex)
                {
                    iStatus = -1;
                    msg = "失败3:读取或导入文件失败" + ex.Message;
                    CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, sDebug + "<2.2.4.1> 错误: [" + ex.Message + "] ");
                }
            }
            catch (System.Net.WebException we)
            {
                msg = "失败2:下载文件失败" + we.Message;
                CommonUtils.WriteVELLAVANLog(1, sDevice, sPos, sDebug + "<4.1.2>下载失败:" + msg);
                return iStatus;
            }

            return iStatus;
        }
    }
}
