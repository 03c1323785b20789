/*
 * Sends WeChat Pay style requests for a point-of-sale terminal and turns the XML replies into a
 * PosO2OResponse. PosPay_o2o_wx routes on the upper-cased AppType to one public wrapper per
 * operation. Each wrapper logs the input, times its Do method with a Stopwatch, and logs the
 * return code and message. Most Do methods build a sorted parameter set, have
 * BuildRequest.BuildRequestPara_wx sign it with the shared static key, post it through Core.Post,
 * parse the reply with analyzeXML, and check return_code before result_code. The result is 0 on
 * success, 1 for a micropay still waiting on the buyer, and -1 on any failure.
 */
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PosProcLibrary.Data;
using PosProcLibrary.Proc;
using PosProcLibrary.Utils;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Xml;
using System.Xml.XPath;

namespace PosProcLibrary.Proc.HYWK
{
   /// <summary>
   /// All members are static, so the process has one set of credentials and one QR encoder. The
   /// static constructor fills these fields, and none of the methods in this class changes them
   /// afterwards.
   /// </summary>
   public class O2OSaleProc_HYWK_WX
    {
        /// <summary>
        /// These are operation tags for CommonUtils.WriteInputLog and WriteReturnInput, so each log
        /// entry names its operation. The certificate check, bill download, OpenId and config
        /// wrappers also log under appSale, so their entries carry the sale tag.
        /// </summary>
        private const string appSale = "WXSale"; //微信付款
        private const string appPreSale = "WXPreSale"; //微信条码下单
        private const string appQuery = "WXQuery"; //微信查询
        private const string appRefund = "WXRefund"; //微信退款
        private const string appCancel = "WXCancel"; //微信关闭单据

        /// <summary>
        /// These are names of AppSettings entries, not the values themselves. The Do methods look
        /// them up in ConfigurationManager.AppSettings to get the certificate-check address and
        /// merchant number, the OpenId address, the bill download address and the bill save type.
        /// They are public and not readonly, so assigning one changes which setting is read.
        /// </summary>
        public static string WX_URL_CheckCertificate = "WX_URL_CheckCertificate";
        public static string WX_MCHID_CheckCertificate = "WX_MCHID_CheckCertificate";
        public static string WX_URL_GetOpenId = "WX_URL_GetOpenId";
        public static string WX_URL_DownBill = "WX_URL_DownBill";
        public static string WX_SAVE_TYPE = "WX_SAVEBILL_TYPE";

        /// <summary>
        /// These settings are filled once by the static constructor and shared by every request.
        /// The charset goes to nonce generation and signing, sign_type and key go to
        /// BuildRequestPara_wx, and certificateKey with certificate go to Core.Post for every
        /// operation except the pre-sale.
        /// </summary>
        static string input_charset = "";
        static string sign_type = "";
        static String appId = "";
        static String mch_id = "";
        static String key = "";
        static string certificate = "";
        static string certificateKey = "";
        /// <summary>
        /// Sent as op_user_id in refund requests only; the value used is the one last assigned in
        /// the static constructor.
        /// </summary>
        static string op_user_id = "";
        /// <summary>
        /// Sent only in micropay sale requests, as goods_tag.
        /// </summary>
        static string goods_tag = "";
        /// <summary>
        /// Size handed to Core.makeTwoDimentionCode when the pre-sale renders its QR image. The
        /// static constructor replaces a configured 0 with 100.
        /// </summary>
        static int picWidthHeight = 100;

        /// <summary>
        /// A single encoder, set to the QR type by the static constructor, that every pre-sale
        /// passes to Core.makeTwoDimentionCode. All calls share this one instance.
        /// </summary>
        public static System.DotNetBarcode BarCode;

        /// <summary>
        /// Runs once, before the first use of the class. Values from Config are trimmed, and the
        /// charset and sign type are also upper-cased, so signing always sees one spelling. appId,
        /// key, certificateKey and op_user_id come from AppSettings, which gives null for an absent
        /// entry. An exception thrown here makes every later use of the class fail with a
        /// TypeInitializationException.
        /// </summary>
        static O2OSaleProc_HYWK_WX()
        {
            // Upper-casing gives one spelling; for example, a configured " utf-8 " becomes "UTF-8"
            // before it reaches getNoncestr and BuildRequestPara_wx.
            input_charset = Config.Input_charset_Utf8.Trim().ToUpper();
            sign_type = Config.Sign_type_Md5.Trim().ToUpper();
            mch_id = "";
            certificate = Config.Certificate.Trim();
            op_user_id = "YOUR_OP_USER_ID";

            appId = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_HYWK_APPID];
            key = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_HYWK_KEY];
            certificateKey = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_HYWK_CERTKEY];
            op_user_id = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_HYWK_USERID];

            goods_tag = Config.Goods_tag.Trim();
            picWidthHeight = Config.PicWidthHeight;
            // Only exactly 0 falls back to 100; any other configured value, negative ones
            // included, is kept as it is.
            if (picWidthHeight == 0)
            {
                picWidthHeight = 100;
            }
            // The encoder is created and set to the QR type here, so the first pre-sale already
            // finds it ready.
            BarCode = new System.DotNetBarcode();
            BarCode.Type = System.DotNetBarcode.Types.QRCode;
        }

        /// <summary>
        /// 解析XML
        /// </summary>
        /// <param name="xmlString"> 服务请求返回的结果 </param>
        /// <param name="response">返回结果</param>
        static void analyzeXML(String xmlString, PosO2OResponse_wx response)
        {
            // Parses the reply as a whole document in two passes. The first pass copies the text
            // of each known element into the matching property. The second pass runs only when
            // refund_count was found, and collects the numbered refund elements into lists. If an
            // element appears twice, the last non-empty text wins. An element whose following node
            // has empty text leaves its property as it was.
            XmlTextReader reader = new XmlTextReader(xmlString, XmlNodeType.Document, null);
            // With no resolver set, the reader does not fetch external DTDs or entities that the
            // reply refers to.
            reader.XmlResolver = null;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "return_code":
                            // Read moves from the start tag to the node inside it. For text or
                            // CDATA content, that node's Value is the element text; for example,
                            // <return_code><![CDATA[SUCCESS]]></return_code> yields SUCCESS.
                            reader.Read();
                            // Empty text is skipped, so a property that already holds a value is
                            // not overwritten with an empty string.
                            if (reader.Value != "")
                            {
                                response.Return_code = reader.Value;
                            }
                            break;
                        case "promotion_detail":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Promotion_detail = reader.Value;
                            }
                            break;
                        case "return_msg":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Return_msg = reader.Value;
                            }
                            break;
                        case "result_code":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Result_code = reader.Value;
                            }
                            break;
                        case "err_code":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Err_code = reader.Value;
                            }
                            break;
                        case "err_code_des":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Err_code_des = reader.Value;
                            }
                            break;
                        case "openid":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Openid = reader.Value;
                            }
                            break;
                        // total_fee and coupon_fee stay strings here. The Do methods convert them
                        // with int.Parse, so a non-numeric value fails in the caller's try block,
                        // not in this parser.
                        case "total_fee":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Total_fee = reader.Value;
                            }
                            break;
                        case "coupon_fee":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Coupon_fee = reader.Value;
                            }
                            break;
                        case "transaction_id":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Transaction_id = reader.Value;
                            }
                            break;
                        case "out_trade_no":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Out_trade_no = reader.Value;
                            }
                            break;
                        case "trade_state":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Trade_state = reader.Value;
                            }
                            break;
                        // out_refund_no, refund_id and refund_fee hold the unsuffixed fields. The
                        // numbered forms such as out_refund_no_0 are collected only by the second
                        // pass.
                        case "out_refund_no":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Out_refund_no = reader.Value;
                            }
                            break;
                        case "refund_id":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Refund_id = reader.Value;
                            }
                            break;
                        case "refund_fee":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Refund_fee = reader.Value;
                            }
                            break;
                        case "coupon_refund_fee":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Coupon_refund_fee = reader.Value;
                            }
                            break;
                        // refund_count decides whether the second pass runs and how many numbered
                        // suffixes it looks for.
                        case "refund_count":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Refund_count = reader.Value;
                            }
                            break;
                        // code_url is the link that the pre-sale returns in QrString and renders
                        // as a QR image.
                        case "code_url":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Code_Url = reader.Value;
                            }
                            break;
                        // time_end is stored as PayTime, which the query converts with
                        // CommonUtils.standDateTimeStr.
                        case "time_end":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.PayTime = reader.Value;
                            }
                            break;
                    }
                }
            }
            reader.Close();
            // Without refund_count the method stops after one pass. A count that is not an integer
            // makes int.Parse throw out of this method, into the try block of the calling Do
            // method.
            if (response.Refund_count == null || response.Refund_count == "")
            { 
                return; 
            }
            // A second reader is needed because XmlTextReader only moves forward and the first one
            // is already closed.
            reader = new XmlTextReader(xmlString, XmlNodeType.Document, null);
            reader.XmlResolver = null;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // The count is parsed again for every element. For refund_count "2", each
                    // element name is compared with the suffixes _0 and _1, so out_refund_no_1 is
                    // collected but out_refund_no_2 is not. A count of 0 or less runs no
                    // comparisons.
                    int refund_count = int.Parse(response.Refund_count);
                    for(int i=0; i<=refund_count-1; i++)
                    {
                        if (reader.Name == "out_refund_no_" + i)
                        {
                            // After this Read the reader sits on the text node. Its name matches
                            // none of the later suffixes, so the rest of the loop does nothing for
                            // this element.
                            reader.Read();
                            if (reader.Value != "")
                            {
                                // Values are appended in the order the elements appear in the
                                // document, so a list index follows document order, not the
                                // numeric suffix.
                                response.Out_refund_nos.Add(reader.Value);
                            }
                        }
                        else if (reader.Name == "refund_id_" + i)
                        {
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Refund_ids.Add(reader.Value);
                            }
                        }
                        else if (reader.Name == "refund_channel_" + i)
                        {
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Refund_channels.Add(reader.Value);
                            }
                        }
                        else if (reader.Name == "refund_fee_" + i)
                        {
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Refund_fees.Add(reader.Value);
                            }
                        }
                        else if (reader.Name == "coupon_refund_fee_" + i)
                        {
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Coupon_refund_fees.Add(reader.Value);
                            }
                        }
                        else if (reader.Name == "refund_status_" + i)
                        {
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Refund_status.Add(reader.Value);
                            }
                        }
                    }
                }
            }
            reader.Close();
        }


        /// <summary>
        /// 解析 Error
        /// </summary>
        /// <param name="error"> 错误代码 </param>
        static string analyzeError(String error)
        {
            // Maps a gateway error code to a short Chinese message for the operator. For example,
            // NOTENOUGH becomes the insufficient-balance text, so a failed sale shows err_code_des
            // followed by that text in brackets.
            String returnMsg = "";
            switch (error)
            {
                case "NOAUTH":
                    returnMsg = "商户无权限";
                    break;
                case "AUTHCODEEXPIRE":
                    returnMsg = "授权码已过期";
                    break;
                case "NOTENOUGH":
                    returnMsg = "余额不足";
                    break;
                case "NOTSUPORTCARD":
                    returnMsg = "不支持卡类型";
                    break;
                case "ORDERPAID":
                    returnMsg = "商户订单已支付";
                    break;
                case "ORDERCLOSED":
                    returnMsg = "订单已关闭";
                    break;
                case "BANKERROR":
                    returnMsg = "银行系统异常";
                    break;
                case "SYSTEMERROR":
                    returnMsg = "系统错误";
                    break;
                case "ORDERNOTEXIST":
                    returnMsg = "订单不存在";
                    break;
                // Any other code, including null, is returned unchanged, so the operator still
                // sees the raw code.
                default:
                    returnMsg = error;
                    break;
            }
            return returnMsg;
        }

        public static int PosPay_o2o_wx(PosO2ORequest request, out PosO2OResponse response)
        {

            // Starts at -1, so only a handled operation can report success.
            int iRet = -1;
            string WorkDesc = "[微信]_[20180508_15]";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.1>开始处理: 操作类型:" + request.Req_Work.AppType.ToUpper());

            // ToUpper makes the match case-insensitive; "sale" and "SALE" take the same branch.
            // Every branch assigns response, as the out parameter requires.
            switch (request.Req_Work.AppType.ToUpper())
            {
                case "SALE":
                    // A sale without a buyer code becomes a pre-sale, which returns a QR code for
                    // the buyer to scan. A sale with a buyer code goes to micropay, which charges
                    // that code directly.
                    if ((request.Req_Work.BuyerCode == null) || (request.Req_Work.BuyerCode == ""))
                    {
                        iRet = PosPay_o2o_wx_PreSale(request, out response);
                    }
                    else
                    {
                        iRet = PosPay_o2o_wx_Sale(request, out response);
                    }
                    break;
                case "QUERY":
                    iRet = PosPay_o2o_wx_Query(request, out response);
                    break;
                case "CANCEL":
                    iRet = PosPay_o2o_wx_Cancel(request, out response);
                    break;
                case "REFUND":
                    iRet = PosPay_o2o_wx_Refund(request, out response);
                    break;
                case "CHECK":
                    iRet = PosPay_Certificate(request, out response);
                    break;
                case "DOWNBILL":
                    iRet = PosPay_DownBill(request, out response);
                    break;
                case "GETOPENID":
                    //获取OpenId
                    iRet = PosPay_GetOpenId(request, out response);
                    break;
                case "GETCFG":
                    //获取支付平台的配置
                    iRet = PosPay_GetCFG(request, out response);
                    break;
                // An unknown type returns -1 with a message and makes no network call.
                default:
                    iRet = -1;
                    response = new PosO2OResponse();
                    response.ReturnMsg = "交易类型[AppType]错误";
                    break;
            }

            return iRet;
        }

        /// <summary>
        /// 微信条码下单
        /// </summary>
        public static int PosPay_o2o_wx_PreSale(PosO2ORequest request, out PosO2OResponse response)
        {
            // Builds one readable line with the terminal, order and amount for the input log.
            string req_params = "收款台[" + request.Req_Work.PosId + "] 外部订单[" + request.Req_Work.OutTradeNo + "] 金额[" + request.Req_Work.TotalFee + "]";
            //日志文件处理
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appPreSale, req_params);
            string WorkDesc = "[微信] <PreSale>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.2>处理参数:" + req_params);
            // Timing covers only the Do method, not the logging around it. The elapsed
            // milliseconds go into the return log together with iRet and the message.
            System.Diagnostics.Stopwatch s1 = new Stopwatch();
            s1.Start();
            //业务流程处理
            int iRet = DoPosPay_o2o_wx_PreSale(request, out response);
            s1.Stop();
            string elapsedTime = s1.ElapsedMilliseconds.ToString() + "ms";
            //日志文件处理
            string resp_params = "";
            // The Do method assigns response before any return, so ReturnMsg is set here. An
            // exception that escapes the Do method skips this return log entirely.
            resp_params = response.ReturnMsg;
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appPreSale, elapsedTime, iRet, resp_params);
            return iRet;
        }

        static int DoPosPay_o2o_wx_PreSale(PosO2ORequest request, out PosO2OResponse response)
        {

            string WorkDesc = "[微信] <PreSale_20180810>";
            // This base address is used when the CONFIG_HYWK_WX_URL setting is missing or empty.
            // The operation path is appended after that choice; for example, a configured base B
            // becomes B/pay/unifiedorder.
            string defaultUrl = "https://payapi.mch.weixin.paygate.example/4.0";
            string reqUrl = "";

            response = new PosO2OResponse();
            // RBytes starts null, so a failed pre-sale returns no image.
            response.RBytes = null;

            // A fresh nonce is made for each request and goes into the signed parameters.
            string noncestr = Core.getNoncestr(input_charset); //随机数
            string getRequestDataStr_req = "";
            string resultStr = "";

            //地址
            reqUrl = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_HYWK_WX_URL];
            if (string.IsNullOrEmpty(reqUrl)) { reqUrl = defaultUrl; }
            reqUrl = reqUrl + "/pay/unifiedorder";

            string checkCode = "";
            // GetReqStr takes the check code out of ShopId. CheckCodeIsRight must accept it for
            // this app code and order before anything is sent; on failure the method returns -1
            // without a network call. This check sits outside the try block, so an exception from
            // it reaches the caller.
            checkCode = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_CHECKCODE, false);
            if (!CommonUtils.CheckCodeIsRight(request.Req_Work.PosId, request.Req_Base.LogPath, request.Req_Work.AppCode.ToUpper(), request.Req_Work.OutTradeNo, checkCode))
            {
                response.ReturnMsg = "微信:验证帐户失败";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.0> 错误:" + response.ReturnMsg);
                return -1;
            }

            // The configured goods name is sent as body. When the setting is missing or empty, a
            // fixed offline-goods name is used instead.
            string goodName = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_GoodName];
            if (string.IsNullOrEmpty(goodName))
            {
                goodName = "线下商品";
            }
            else if (goodName.Equals(""))
            {
                goodName = "线下商品";
            }

            // A missing version setting becomes an empty string, and an empty version means no
            // version parameter is sent at all.
            string hywkver = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_WX_VERSION];
            if (string.IsNullOrEmpty(hywkver))
            {
                hywkver = "";
            }

            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.1.1.2>推送的商品名:" + goodName + " 版本号[" + hywkver + "] 地址:" + reqUrl);

            try
            {
                //构建请求数据 start
                SortedDictionary<string, string> sParaTemp = new SortedDictionary<string, string>();

                sParaTemp.Add("appid", appId);         //公众账号ID
                if (string.IsNullOrEmpty(goodName))
                {
                    sParaTemp.Add("body", request.Req_Work.Desc);
                }
                else if (goodName.Equals(""))
                {
                    sParaTemp.Add("body", request.Req_Work.Desc);
                }
                else
                {
                    sParaTemp.Add("body", goodName);          //商品描述
                }

                //增加版本号 先判断版本号不为空的情况
                if (!string.IsNullOrEmpty(hywkver))
                {
                    sParaTemp.Add("version", hywkver);          //版本号
                }

                sParaTemp.Add("device_info", request.Req_Work.PosId);  //设备号
                sParaTemp.Add("nonce_str", noncestr); //随机字符串
                sParaTemp.Add("notify_url", Config.NotifyUrl);   //通知地址
                sParaTemp.Add("out_trade_no", request.Req_Work.OutTradeNo); //商户订单号
                // product_id reuses the order number, so the same value is sent under two keys.
                sParaTemp.Add("product_id", request.Req_Work.OutTradeNo); //商户订单号
                sParaTemp.Add("spbill_create_ip", request.Req_Work.ClientIp); //spbill_create_ip

                // A merchant number in the request wins; a null or empty one falls back to
                // Config.Mch_id. Every operation except the certificate check uses this same rule.
                if ((request.Req_Base.Mch_Id == null) || (request.Req_Base.Mch_Id == ""))
                {
                    sParaTemp.Add("mch_id", Config.Mch_id); //商户号
                }
                else
                {
                    sParaTemp.Add("mch_id", request.Req_Base.Mch_Id);          //商户号
                }
                // The amount text is converted by CommonUtils.StringToMoney and sent as the string
                // form of the result.
                sParaTemp.Add("total_fee", CommonUtils.StringToMoney(request.Req_Work.TotalFee).ToString());        //总金额

                // NATIVE asks the gateway for a code_url for the buyer to scan, rather than
                // charging a buyer code.
                sParaTemp.Add("trade_type", "NATIVE");       //交易类型

                Dictionary<string, string> param1 = new Dictionary<string, string>();
                // The signer receives the sorted set, the sign type, the shared key and the
                // charset. It returns the dictionary that is both logged through CreateLinkString
                // and posted, so the log shows the parameters that were sent.
                param1 = BuildRequest.BuildRequestPara_wx(sParaTemp, sign_type, key, input_charset);//生成url上的参数

                getRequestDataStr_req = Core.CreateLinkString(param1);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + getRequestDataStr_req);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.3>【2018.05.08_8】 请求数据:" + getRequestDataStr_req);
                // 请求，以获得响应
                resultStr = Core.Post(request.Req_Work.PosId, request.Req_Base.LogPath, reqUrl, param1, mch_id, "", false);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + resultStr);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.5> 返回数据:" + resultStr);
                PosO2OResponse_wx response1 = new PosO2OResponse_wx();
                analyzeXML(resultStr, response1);
                // Failures are checked in order. A return_code of FAIL reports return_msg. A
                // result_code of FAIL reports err_code_des with the translated err_code. Anything
                // else not SUCCESS on both codes, such as a missing return_code, gets a generic
                // failure message.
                if ("FAIL".Equals(response1.Return_code))
                {
                    response.ReturnMsg = response1.Return_msg;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }
                else if ("FAIL".Equals(response1.Result_code))
                {
                    response.ReturnMsg = response1.Err_code_des + "(" + analyzeError(response1.Err_code) + ")";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.2> 错误:" + response.ReturnMsg);
                    return -1;
                }
                else if (!"SUCCESS".Equals(response1.Return_code) || !"SUCCESS".Equals(response1.Result_code))
                {
                    response.ReturnMsg = "消费失败";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.3> 错误:" + response.ReturnMsg);
                    return -1;
                }

                // The raw code_url goes back in QrString. It is also rendered, at size
                // picWidthHeight with the shared encoder, into the image bytes in RBytes.
                response.QrString = response1.Code_Url;
                response.RBytes = Core.makeTwoDimentionCode(response1.Code_Url,picWidthHeight, BarCode);

                response.ReturnMsg = "交易成功";
               
                //折扣问题
                if (int.Parse(response1.Coupon_fee) != 0)
                {
                    response.ActTotalFee = int.Parse(response1.Total_fee) - (int.Parse(response1.Coupon_fee));
                }
                else
                {
                    response.ActTotalFee = int.Parse(response1.Total_fee);
                }
                response.CouponFee = int.Parse(response1.Coupon_fee);
                // The shop's share of the discount is always reported as 0.
                response.CouponFee_Shop = 0;
                response.OutRefundNo = response1.Out_refund_no;
                response.RefundId = response1.Refund_id;
                response.OutTradeNo = response1.Out_trade_no;
                response.TradeState = response1.Trade_state;
                response.TransactionId = response1.Transaction_id;
                response.UserId = response1.Openid;
                ReAssignData(response1, ref response);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.5> 交易成功 金额:" + response.CouponFee + " 流水号:" + response.TransactionId);
                return 0;
            }
            catch (Exception ex)
            {
                // Any exception, whether from signing, posting, parsing or int.Parse, becomes -1
                // with its message.
                response.ReturnMsg = "异常：" + ex.Message;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.5> 错误:" + response.ReturnMsg);
                return -1;
            }
        }


        /// <summary>
        /// 微信付款
        /// </summary>
        public static int PosPay_o2o_wx_Sale(PosO2ORequest request, out PosO2OResponse response)
        {
            // Same logging and timing as the pre-sale wrapper, with the buyer code added to the
            // logged parameters.
            string req_params = "收款台[" + request.Req_Work.PosId + " ] 外部订单[" + request.Req_Work.OutTradeNo + " ] 消费金额[" + request.Req_Work.TotalFee + " ] 付款码[" + request.Req_Work.BuyerCode + "]";
            //日志文件处理
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, req_params);
            string WorkDesc = "[微信]<消费>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.2>处理参数:" + req_params);
            System.Diagnostics.Stopwatch s1 = new Stopwatch();
            s1.Start();
            //业务流程处理
            int iRet = DoPosPay_o2o_wx_Sale(request, out response);
            s1.Stop();
            string elapsedTime = s1.ElapsedMilliseconds.ToString() + "ms";
            //日志文件处理
            string resp_params = "";
            resp_params = response.ReturnMsg;
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, elapsedTime, iRet, resp_params);
            return iRet;
        }

        static int DoPosPay_o2o_wx_Sale(PosO2ORequest request, out PosO2OResponse response)
        {
            // Charges a buyer code through /pay/micropay. Unlike the pre-sale, it returns 1 when
            // the gateway says the buyer still has to enter a payment password. In that case it
            // fills in the amounts and order fields from the reply.
            string WorkDesc = "[汇元网科_微信_HYWKWX]<消费>";

            response = new PosO2OResponse();
            string defaultUrl = "https://payapi.mch.weixin.paygate.example/4.0";
            string reqUrl = "";

            String noncestr = Core.getNoncestr(input_charset); //随机数
            String getRequestDataStr_req = "";
            String resultStr = "";

            //地址
            reqUrl = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_HYWK_WX_URL];
            if (string.IsNullOrEmpty(reqUrl)) { reqUrl = defaultUrl; }
            // The base address follows the same fallback as the pre-sale, with the micropay path
            // appended.
            reqUrl = reqUrl + "/pay/micropay";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.1.1.1>处理线下线上店:" + request.Req_Work.ShopId + " 验证密码 地址:" + reqUrl);

            string goodName = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_GoodName];
            if (string.IsNullOrEmpty(goodName))
            {
                goodName = "线下商品";
            }
            else if (goodName.Equals(""))
            {
                goodName = "线下商品";
            }
            string hywkver = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_WX_VERSION];
            if (string.IsNullOrEmpty(hywkver))
            {
                hywkver = "";
            }
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.1.1.2>推送的商品名:" + goodName + " 版本号[" + hywkver + "]");

            // Same check-code gate as the pre-sale, run after the address and goods name are
            // logged and before the try block.
            string checkCode = "";
            checkCode = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_CHECKCODE, false);
            if (!CommonUtils.CheckCodeIsRight(request.Req_Work.PosId, request.Req_Base.LogPath, request.Req_Work.AppCode.ToUpper(), request.Req_Work.OutTradeNo, checkCode))
            {
                response.ReturnMsg = "微信:验证帐户失败";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.0> 错误:" + response.ReturnMsg);
                return -1;
            }

            try
            {
                //构建请求数据 start
                SortedDictionary<string, string> sParaTemp = new SortedDictionary<string, string>();

                sParaTemp.Add("appid", appId);         //公众账号ID
                // attach carries the goods name and detail carries Req_Work.Attach. body also uses
                // the goods name, so the name is sent twice.
                sParaTemp.Add("attach", goodName);              //商品名称
                sParaTemp.Add("detail", request.Req_Work.Attach);              //优惠信息
                // auth_code is the buyer code. The dispatcher routes a sale here only when that
                // code is non-empty.
                sParaTemp.Add("auth_code", request.Req_Work.BuyerCode);  //授权码
                if (string.IsNullOrEmpty(goodName))
                {
                    sParaTemp.Add("body", request.Req_Work.Desc);
                }
                else if (goodName.Equals(""))
                {
                    sParaTemp.Add("body", request.Req_Work.Desc);
                }
                else
                {
                    sParaTemp.Add("body", goodName);
                }
                sParaTemp.Add("device_info", request.Req_Work.PosId);  //设备号
                sParaTemp.Add("goods_tag", goods_tag);       //商品标记
                //增加版本号 先判断版本号不为空的情况
                if (!string.IsNullOrEmpty(hywkver))
                {
                    sParaTemp.Add("version", hywkver);          //版本号
                }
                sParaTemp.Add("nonce_str", noncestr); //随机字符串
                sParaTemp.Add("out_trade_no", request.Req_Work.OutTradeNo); //商户订单号
                sParaTemp.Add("spbill_create_ip", request.Req_Work.ClientIp); //spbill_create_ip
                if ((request.Req_Base.Mch_Id == null) || (request.Req_Base.Mch_Id == ""))
                {
                    sParaTemp.Add("mch_id", Config.Mch_id); //商户号
                }
                else
                {
                    sParaTemp.Add("mch_id", request.Req_Base.Mch_Id);          //商户号
                }
                // time_start and time_expire are sent as empty strings, but they are still keys in
                // the signed set.
                sParaTemp.Add("time_expire", "");            //交易结束时间
                sParaTemp.Add("time_start", "");             //交易起始时间
                sParaTemp.Add("total_fee", CommonUtils.StringToMoney(request.Req_Work.TotalFee).ToString());        //总金额

                Dictionary<string, string> param = new Dictionary<string, string>();
                param = BuildRequest.BuildRequestPara_wx(sParaTemp, sign_type, key, input_charset);//生成url上的参数

                getRequestDataStr_req = Core.CreateLinkString(param);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + getRequestDataStr_req);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.3>【2018.05.08_2】请求数据:" + getRequestDataStr_req.ToString());
                // 请求，以获得响应
                resultStr = Core.Post(request.Req_Work.PosId, request.Req_Base.LogPath,reqUrl, param, certificateKey, certificate, false);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + resultStr);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.7>返回数据:" + resultStr);

                PosO2OResponse_wx response1 = new PosO2OResponse_wx();
                analyzeXML(resultStr, response1);
                if ("FAIL".Equals(response1.Return_code))
                {
                    response.ReturnMsg = response1.Return_msg;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }
                else if ("FAIL".Equals(response1.Result_code))
                {
                    response.ReturnMsg = response1.Err_code_des + "(" + analyzeError(response1.Err_code) + ")";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.2> 错误:" + response.ReturnMsg);
                    // The exact Chinese text meaning that the user must enter a payment password
                    // turns this FAIL into a pending result. ReturnMsg becomes the
                    // waiting-for-payment text and the method returns 1. The match is on the exact
                    // err_code_des text, so any other wording takes the -1 path.
                    if (response1.Err_code_des == "需要用户输入支付密码")
                    {
                        response.ReturnMsg = "等待付款中";
                        //根据流水金额反算折扣前后金额
                        if (int.Parse(response1.Coupon_fee) != 0)
                        {
                            response.ActTotalFee = int.Parse(response1.Total_fee) - (int.Parse(response1.Coupon_fee)); ;
                        }
                        else
                        {
                            response.ActTotalFee = int.Parse(response1.Total_fee);
                        }
                        response.CouponFee = int.Parse(response1.Coupon_fee);
                        response.CouponFee_Shop = 0;
                        response.OutRefundNo = response1.Out_refund_no;
                        response.RefundId = response1.Refund_id;
                        response.OutTradeNo = response1.Out_trade_no;
                        response.TradeState = response1.Trade_state;
                        response.TransactionId = response1.Transaction_id;
                        response.UserId = response1.Openid;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.2> 提示:" + response.ReturnMsg);
                        return 1;
                    }
                    return -1;
                }
                else if (!"SUCCESS".Equals(response1.Return_code) || !"SUCCESS".Equals(response1.Result_code))
                {
                    response.ReturnMsg = "消费失败";
                    if (response1.Err_code_des == "需要用户输入支付密码")
                    {
                        response.ReturnMsg = "等待付款中";
                        //根据流水金额反算折扣前后金额
                        if (int.Parse(response1.Coupon_fee) != 0)
                        {
                            response.ActTotalFee = int.Parse(response1.Total_fee) - (int.Parse(response1.Coupon_fee)); ;
                        }
                        else
                        {
                            response.ActTotalFee = int.Parse(response1.Total_fee);
                        }
                        response.CouponFee = int.Parse(response1.Coupon_fee);
                        response.CouponFee_Shop = 0;
                        // A sale has no refund, so both refund fields are returned empty rather
                        // than taken from the reply.
                        response.OutRefundNo = "";
                        response.RefundId = "";
                        response.OutTradeNo = response1.Out_trade_no;
                        response.TradeState = response1.Trade_state;
                        response.TransactionId = response1.Transaction_id;
                        response.UserId = response1.Openid;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.3> 错误:" + response.ReturnMsg);
                        return 1;
                    }
                    return -1;
                }

                // Reached only when both return_code and result_code are SUCCESS.
                response.ReturnMsg = "交易成功";

                //折扣问题
                if (int.Parse(response1.Coupon_fee) != 0)
                {
                    response.ActTotalFee = int.Parse(response1.Total_fee) - (int.Parse(response1.Coupon_fee)); ;
                }
                else
                {
                    response.ActTotalFee = int.Parse(response1.Total_fee);
                }
                response.CouponFee = int.Parse(response1.Coupon_fee);
                response.CouponFee_Shop = 0;
                response.OutRefundNo = "";
                response.RefundId = "";
                response.OutTradeNo = response1.Out_trade_no;
                response.TradeState = response1.Trade_state;
                response.TransactionId = response1.Transaction_id;
                response.UserId = response1.Openid;
                ReAssignData(response1, ref response);
  
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<3.1> 操作成功 :");
                return 0;
            }
            catch (Exception ex)
            {

                // Exceptions from posting, parsing or int.Parse all end here with -1. The pending
                // result is therefore also lost if parsing its amounts fails.
                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.5> 错误:" + response.ReturnMsg);
                return -1;
            }
        }

        /// <summary>
        /// 第三方用的
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool IniData(out AddtionData data)
        {
            // Creates a new AddtionData with every field set to an empty string, and returns false
            // regardless of anything else.
            bool IsOk = false;
            data = new AddtionData();
            data.other1 = "";
            data.other2 = "";
            data.other3 = "";
            data.other4 = "";
            data.other5 = "";
            data.other6 = "";
            data.other7 = "";
            data.other8 = "";
            data.other9 = "";
            data.other10 = "";
            data.promotion = "";
            return IsOk;
        }

        public static bool ReAssignData(PosO2OResponse_wx sourData, ref PosO2OResponse descData)
        {
            // Returns true without reading sourData or changing descData. The calls after each
            // successful parse therefore leave the response exactly as it was built.
            return true;
        }

        /// <summary>
        /// 查询
        /// </summary>
        public static int PosPay_o2o_wx_Query(PosO2ORequest request, out PosO2OResponse response)
        {
            // Logs only the terminal and order, because a query carries no amount.
            string req_params = "收款台[" + request.Req_Work.PosId + " ] 外部订单[" + request.Req_Work.OutTradeNo + "]";
            //日志文件处理
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appQuery, req_params);
            string WorkDesc = "[微信] <查询>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.2>处理参数:" + req_params);
            System.Diagnostics.Stopwatch s1 = new Stopwatch();
            s1.Start();
            //业务流程处理
            int iRet = DoPosPay_o2o_wx_Query(request, out response);
            s1.Stop();
            string elapsedTime = s1.ElapsedMilliseconds.ToString() + "ms";
            //日志文件处理
            string resp_params = "";
            resp_params = response.ReturnMsg;
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appQuery, elapsedTime, iRet, resp_params);
            return iRet;
        }

        static int DoPosPay_o2o_wx_Query(PosO2ORequest request, out PosO2OResponse response)
        {
            // Looks up one order through /pay/orderquery, with no check-code gate, then translates
            // the gateway trade state into a Chinese label.
            response = new PosO2OResponse();

            String noncestr = Core.getNoncestr(input_charset); //随机数
            String getRequestDataStr_req = "";
            String resultStr = "";

            //地址
            String defaultUrl = "https://payapi.mch.weixin.paygate.example/4.0";
            String reqUrl = "";

            reqUrl = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_HYWK_WX_URL];
            if (string.IsNullOrEmpty(reqUrl)) { reqUrl = defaultUrl; }
            reqUrl = reqUrl + "/pay/orderquery";

            string hywkver = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_WX_VERSION];
            if (string.IsNullOrEmpty(hywkver))
            {
                hywkver = "";
            }
            string WorkDesc = "[汇元网科_微信_HYWKWX] <查询>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.1.1.2> 版本号[" + hywkver + "] 地址:" + reqUrl);

            try
            {
                //构建请求数据 start
                SortedDictionary<string, string> sParaTemp = new SortedDictionary<string, string>();

                sParaTemp.Add("appid", appId);         //公众账号ID
                sParaTemp.Add("nonce_str", noncestr); //随机字符串
                sParaTemp.Add("out_trade_no", request.Req_Work.OutTradeNo); //商户订单号
                if ((request.Req_Base.Mch_Id == null) || (request.Req_Base.Mch_Id == ""))
                {
                    sParaTemp.Add("mch_id", Config.Mch_id); //商户号
                }
                else
                {
                    sParaTemp.Add("mch_id", request.Req_Base.Mch_Id);          //商户号
                }
                // transaction_id is sent empty, so out_trade_no is the only order identifier that
                // carries a value.
                sParaTemp.Add("transaction_id", "");//微信的订单号
                //增加版本号 先判断版本号不为空的情况
                if (!string.IsNullOrEmpty(hywkver))
                {
                    sParaTemp.Add("version", hywkver);          //版本号
                }

                Dictionary<string, string> param = new Dictionary<string, string>();
                param = BuildRequest.BuildRequestPara_wx(sParaTemp, sign_type, key, input_charset);//生成url上的参数

                getRequestDataStr_req = Core.CreateLinkString(param);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + getRequestDataStr_req);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.3>【2018.05.08_3】请求数据:" + getRequestDataStr_req.ToString());
                // 请求，以获得响应
                resultStr = Core.Post(request.Req_Work.PosId, request.Req_Base.LogPath, reqUrl, param, certificateKey, certificate, false);

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + resultStr);
                
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.7>返回数据:" + resultStr);
                PosO2OResponse_wx resp_IXEC = new PosO2OResponse_wx();
                analyzeXML(resultStr, resp_IXEC);
                if ("FAIL".Equals(resp_IXEC.Return_code))
                {
                    response.ReturnMsg = resp_IXEC.Return_msg;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }
                else if ("FAIL".Equals(resp_IXEC.Result_code))
                {
                    response.ReturnMsg = resp_IXEC.Err_code_des + "(" + analyzeError(resp_IXEC.Err_code) + ")";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.2> 错误:" + response.ReturnMsg);
                    return -1;
                }
                else if (!"SUCCESS".Equals(resp_IXEC.Return_code) || !"SUCCESS".Equals(resp_IXEC.Result_code))
                {
                    response.ReturnMsg = "查询失败";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.3> 错误:" + response.ReturnMsg);
                    return -1;
                }
                // A query that gets a SUCCESS reply returns 0 whatever the trade state. Callers
                // must read TradeState to know whether the order was paid.
                response.ReturnMsg = "查询成功";
                //根据流水金额反算折扣前后金额
                if (int.Parse(resp_IXEC.Coupon_fee) != 0)
                {
                    response.ActTotalFee = int.Parse(resp_IXEC.Total_fee) - (int.Parse(resp_IXEC.Coupon_fee));
                }
                else
                {
                    response.ActTotalFee = int.Parse(resp_IXEC.Total_fee);
                }
                response.CouponFee = int.Parse(resp_IXEC.Coupon_fee);
                response.CouponFee_Shop = 0;
                response.OutRefundNo = resp_IXEC.Out_refund_no;
                response.RefundId = resp_IXEC.Refund_id;
                response.OutTradeNo = resp_IXEC.Out_trade_no;
                response.TradeState = resp_IXEC.Trade_state;
                response.TransactionId = resp_IXEC.Transaction_id;
                response.UserId = resp_IXEC.Openid;
                if (string.IsNullOrEmpty(response.OutRefundNo))
                {
                    response.OutRefundNo = "";
                }
                // OutRefundNo is then set to the time_end value converted by
                // CommonUtils.standDateTimeStr. On a query, this field therefore carries the
                // payment time, not a refund number.
                response.OutRefundNo = CommonUtils.standDateTimeStr(resp_IXEC.PayTime);
                ReAssignData(resp_IXEC, ref response);
                // Known state codes become Chinese labels; for example, NOTPAY becomes the
                // not-paid text and USERPAYING the user-paying text. Any other code, null
                // included, is kept exactly as the gateway sent it.
                switch (response.TradeState)
                {
                    case "SUCCESS":
                        response.TradeState = "支付成功";
                        break;
                    case "NOTPAY":
                        response.TradeState = "未支付";
                        break;
                    case "REFUND":
                        response.TradeState = "转入退款";
                        break;
                    case "CLOSED":
                        response.TradeState = "交易已关闭";
                        break;
                    case "REVERSE":
                        response.TradeState = "交易已冲正";
                        break;
                    case "REVOK":
                        response.TradeState = "交易已撤销";
                        break;
                    case "USERPAYING":
                        response.TradeState = "用户支付中";
                        break;
                    case "PAYERROR":
                        response.TradeState = "支付失败";
                        break;
                }
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.7> 状态:" + response.TradeState + " 提示:" + response.ReturnMsg);
                return 0;
            }
            catch (Exception ex)
            {
                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.3> 错误:" + response.ReturnMsg);
                return -1;
            }
        }

        /// <summary>
        /// 退款
        /// </summary>
        public static int PosPay_o2o_wx_Refund(PosO2ORequest request, out PosO2OResponse response)
        {
            // In a refund request, OutTradeNo is the new refund number and OutTradeNo_Old is the
            // paid order. Both are logged together with the refund and original amounts.
            string req_params = "posId=" + request.Req_Work.PosId + " oldPosId=" + request.Req_Work.OldPosId + " OutTradeNo_Old=" + request.Req_Work.OutTradeNo_Old + " OutRefundNo=" + request.Req_Work.OutTradeNo + " RefundAmt=" + request.Req_Work.TotalFee + " TotalFee_Old=" + request.Req_Work.TotalFee_Old;
            //日志文件处理
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appRefund, req_params);
            string WorkDesc = "[微信] <退款>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.2>处理参数:" + req_params);
            System.Diagnostics.Stopwatch s1 = new Stopwatch();
            s1.Start();
            //业务流程处理
            int iRet = DoPosPay_o2o_wx_Refund(request, out response);
            s1.Stop();
            string elapsedTime = s1.ElapsedMilliseconds.ToString() + "ms";
            //日志文件处理
            string resp_params = "";
            resp_params = response.ReturnMsg;
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appRefund, elapsedTime, iRet, resp_params);
            return iRet;
        }
        static int DoPosPay_o2o_wx_Refund(PosO2ORequest request, out PosO2OResponse response)
        {
            // Refunds part or all of an earlier order through /secapi/pay/refund, with no
            // check-code gate. The net refund is taken from refund_fee minus coupon_refund_fee in
            // the reply.
            response = new PosO2OResponse();

            String noncestr = Core.getNoncestr(input_charset); //随机数
            String getRequestDataStr_req = "";
            String resultStr = "";

            string WorkDesc = "[微信]<退款>";
            //地址
            String defaultUrl = "https://payapi.mch.weixin.paygate.example/4.0";
            String reqUrl = "";

            reqUrl = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_HYWK_WX_URL];
            if (string.IsNullOrEmpty(reqUrl)) { reqUrl = defaultUrl; }
            reqUrl = reqUrl + "/secapi/pay/refund";

            string hywkver = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_WX_VERSION];
            if (string.IsNullOrEmpty(hywkver))
            {
                hywkver = "";
            }
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.1.1>处理线下线上店:" + request.Req_Work.ShopId + " 版本号[" + hywkver + "] 地址:" + reqUrl);

            try
            {
                //构建请求数据 start
                SortedDictionary<string, string> sParaTemp = new SortedDictionary<string, string>();

                sParaTemp.Add("appid", appId);         //公众账号ID
                // device_info names the terminal of the original sale (OldPosId), not the terminal
                // asking for the refund.
                sParaTemp.Add("device_info", request.Req_Work.OldPosId);  //设备号
                sParaTemp.Add("nonce_str", noncestr); //随机字符串
                sParaTemp.Add("op_user_id", op_user_id); //操作员
                // The current OutTradeNo becomes out_refund_no, and OutTradeNo_Old becomes
                // out_trade_no. For example, refunding 300 of a 1000 order sends the StringToMoney
                // forms of 300 as refund_fee and 1000 as total_fee.
                sParaTemp.Add("out_refund_no", request.Req_Work.OutTradeNo); //商户退款单号
                sParaTemp.Add("out_trade_no", request.Req_Work.OutTradeNo_Old); //订单号
                sParaTemp.Add("refund_fee", CommonUtils.StringToMoney(request.Req_Work.TotalFee).ToString()); //退款金额
                if ((request.Req_Base.Mch_Id == null) || (request.Req_Base.Mch_Id == ""))
                {
                    sParaTemp.Add("mch_id", Config.Mch_id); //商户号
                }
                else
                {
                    sParaTemp.Add("mch_id", request.Req_Base.Mch_Id);          //商户号
                }
                sParaTemp.Add("total_fee", CommonUtils.StringToMoney(request.Req_Work.TotalFee_Old).ToString()); //订单总金额
                sParaTemp.Add("transaction_id", "");//微信的订单号

                Dictionary<string, string> param = new Dictionary<string, string>();
                param = BuildRequest.BuildRequestPara_wx(sParaTemp, sign_type, key, input_charset);//生成url上的参数

                getRequestDataStr_req = Core.CreateLinkString(param);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + getRequestDataStr_req);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.3>【2018.08.13_1】修改请求数据方式:" + getRequestDataStr_req.ToString());
                // 请求，以获得响应
                resultStr = Core.Post(request.Req_Work.PosId, request.Req_Base.LogPath, reqUrl, param, certificateKey, certificate, false);
                
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + resultStr);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.7>返回数据:" + resultStr);
                PosO2OResponse_wx response1 = new PosO2OResponse_wx();
                analyzeXML(resultStr, response1);
                if ("FAIL".Equals(response1.Return_code))
                {
                    response.ReturnMsg = response1.Return_msg;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }
                else if ("FAIL".Equals(response1.Result_code))
                {
                    response.ReturnMsg = response1.Err_code_des + "(" + analyzeError(response1.Err_code) + ")";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.2> 错误:" + response.ReturnMsg);
                    return -1;
                }
                else if (!"SUCCESS".Equals(response1.Return_code) || !"SUCCESS".Equals(response1.Result_code))
                {
                    response.ReturnMsg = "退款失败";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.3> 错误:" + response.ReturnMsg);
                    return -1;
                }
                response.ReturnMsg = "退款成功";
                //根据流水金额反算折扣前后金额
                if (int.Parse(response1.Coupon_refund_fee) != 0)
                {
                    response.ActTotalFee = int.Parse(response1.Refund_fee) - (int.Parse(response1.Coupon_refund_fee));
                }
                else
                {
                    response.ActTotalFee = int.Parse(response1.Refund_fee);
                }
                response.CouponFee = int.Parse(response1.Coupon_refund_fee);
                response.CouponFee_Shop = 0;
                response.OutRefundNo = response1.Out_refund_no;
                response.RefundId = response1.Refund_id;
                response.OutTradeNo = response1.Out_trade_no;
                response.TradeState = response1.Trade_state;
                response.TransactionId = response1.Transaction_id;
                response.UserId = response1.Openid;
                ReAssignData(response1, ref response);
                
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<3.1> 操作成功 :");
                return 0;
            }
            catch (Exception ex)
            {
                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.5> 错误:" + response.ReturnMsg);
                return -1;
            }
        }

        /// <summary>
        /// 关闭单据
        /// </summary>
        public static int PosPay_o2o_wx_Cancel(PosO2ORequest request, out PosO2OResponse response)
        {
            // Logs only the terminal and order, because a reversal carries no amount.
            string req_params = "posId=" + request.Req_Work.PosId + " out_trade_no=" + request.Req_Work.OutTradeNo;
            //日志文件处理
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appCancel, req_params);
            string WorkDesc = "[微信] <关闭单据>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.2>处理参数:" + req_params);
            System.Diagnostics.Stopwatch s1 = new Stopwatch();
            s1.Start();
            //业务流程处理
            int iRet = DoPosPay_o2o_wx_Cancel(request, out response);
            s1.Stop();
            string elapsedTime = s1.ElapsedMilliseconds.ToString() + "ms";
            //日志文件处理
            string resp_params = "";
            resp_params = response.ReturnMsg;
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appCancel, elapsedTime, iRet, resp_params);
            return iRet;
        }

        static int DoPosPay_o2o_wx_Cancel(PosO2ORequest request, out PosO2OResponse response)
        {

            // Reverses an order through /secapi/pay/reverse, identified by out_trade_no alone.
            // This is the only post in the class that passes true as the last Core.Post argument.
            response = new PosO2OResponse();

            String noncestr = Core.getNoncestr(input_charset); //随机数
            String getRequestDataStr_req = "";
            String resultStr = "";

            String defaultUrl = "https://payapi.mch.weixin.paygate.example/4.0";
            String reqUrl = "";

            reqUrl = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_HYWK_WX_URL];
            if (string.IsNullOrEmpty(reqUrl)) { reqUrl = defaultUrl; }
            // The base address follows the same fallback as the other operations, with the reverse
            // path appended.
            reqUrl = reqUrl + "/secapi/pay/reverse";

            string WorkDesc = "[微信] <关闭单据>";
            string hywkver = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_WX_VERSION];
            if (string.IsNullOrEmpty(hywkver))
            {
                hywkver = "";
            }
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.1.1>处理线下线上店:" + request.Req_Work.ShopId + " 版本号[" + hywkver + "] 地址:" + reqUrl);

            try
            {
                //构建请求数据 start
                SortedDictionary<string, string> sParaTemp = new SortedDictionary<string, string>();

                sParaTemp.Add("appid", appId);         //公众账号ID
                sParaTemp.Add("nonce_str", noncestr); //随机字符串
                sParaTemp.Add("out_trade_no", request.Req_Work.OutTradeNo); //商户订单号
                if ((request.Req_Base.Mch_Id == null) || (request.Req_Base.Mch_Id == ""))
                {
                    sParaTemp.Add("mch_id", Config.Mch_id); //商户号
                }
                else
                {
                    sParaTemp.Add("mch_id", request.Req_Base.Mch_Id);          //商户号
                }

                Dictionary<string, string> param = new Dictionary<string, string>();
                param = BuildRequest.BuildRequestPara_wx(sParaTemp, sign_type, key, input_charset);//生成url上的参数

                getRequestDataStr_req = Core.CreateLinkString(param);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + getRequestDataStr_req);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.3>【2018.05.08_5】请求数据:" + getRequestDataStr_req.ToString());
                // 请求，以获得响应
                resultStr = Core.Post(request.Req_Work.PosId, request.Req_Base.LogPath, reqUrl, param, certificateKey, certificate, true);

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + resultStr);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.7>返回数据:" + resultStr);
                PosO2OResponse_wx response1 = new PosO2OResponse_wx();
                analyzeXML(resultStr, response1);
                if ("FAIL".Equals(response1.Return_code))
                {
                    response.ReturnMsg = response1.Return_msg;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }
                else if ("FAIL".Equals(response1.Result_code))
                {
                    response.ReturnMsg = response1.Err_code_des + "(" + analyzeError(response1.Err_code) + ")";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.2> 错误:" + response.ReturnMsg);
                    return -1;
                }
                else if (!"SUCCESS".Equals(response1.Return_code) || !"SUCCESS".Equals(response1.Result_code))
                {
                    response.ReturnMsg = "撤销失败";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.3> 错误:" + response.ReturnMsg);
                    return -1;
                }
                response.ReturnMsg = "撤销成功";
                //根据流水金额反算折扣前后金额
                if (int.Parse(response1.Coupon_refund_fee) != 0)
                {
                    response.ActTotalFee = int.Parse(response1.Refund_fee) - (int.Parse(response1.Coupon_refund_fee));
                }
                else
                {
                    response.ActTotalFee = int.Parse(response1.Refund_fee);
                }
                response.CouponFee = int.Parse(response1.Coupon_refund_fee);
                response.CouponFee_Shop = 0;
                response.OutRefundNo = response1.Out_refund_no;
                response.RefundId = response1.Refund_id;
                // OutTradeNo is copied from the request, not from the reply.
                response.OutTradeNo = request.Req_Work.OutTradeNo;
                response.TradeState = response1.Trade_state;
                response.TransactionId = response1.Transaction_id;
                response.UserId = response1.Openid;
                ReAssignData(response1, ref response);
               
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<3.1> 操作成功 :");
                return 0;
            }
            catch (Exception ex)
            {
                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.5> 错误:" + response.ReturnMsg);
                return -1;
            }
        }

        /// <summary>
        /// 检查证书
        /// </summary>
        public static int PosPay_Certificate(PosO2ORequest request, out PosO2OResponse response)
        {
            // Logs under appSale with the same sale-style parameter line.
            string req_params = "收款台[" + request.Req_Work.PosId + " ] 外部订单[" + request.Req_Work.OutTradeNo + " ] 消费金额[" + request.Req_Work.TotalFee + " ] 付款码[" + request.Req_Work.BuyerCode + "]";
            //日志文件处理
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, req_params);
            string WorkDesc = "[微信]<检查证书>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.2>处理参数:" + req_params);
            System.Diagnostics.Stopwatch s1 = new Stopwatch();
            s1.Start();
            //业务流程处理
            int iRet = DoPosPay_Certificate(request, out response);
            s1.Stop();
            string elapsedTime = s1.ElapsedMilliseconds.ToString() + "ms";
            //日志文件处理
            string resp_params = "";
            resp_params = response.ReturnMsg;
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, elapsedTime, iRet, resp_params);
            return iRet;
        }

        static int DoPosPay_Certificate(PosO2ORequest request, out PosO2OResponse response)
        {
            // Checks the certificate setup by posting only mch_id and nonce_str to the
            // WX_URL_CheckCertificate address. The merchant number comes from the
            // WX_MCHID_CheckCertificate setting, not from the request. A missing address setting
            // leaves reqUrl null when it reaches Core.Post.
            string WorkDesc = "[微信]<检查证书>";

            response = new PosO2OResponse();

            //地址
            var reqUrl = System.Configuration.ConfigurationManager.AppSettings[WX_URL_CheckCertificate];
            string tMchId = System.Configuration.ConfigurationManager.AppSettings[WX_MCHID_CheckCertificate];
            String noncestr = Core.getNoncestr(input_charset); //随机数
            String getRequestDataStr_req = "";
            String resultStr = "";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.1.1.1>处理线下线上店:" + request.Req_Work.ShopId + " 验证证书 地址【 " + reqUrl + "】 MchId["+ tMchId+ "]");

            try
            {
                //构建请求数据 start
                SortedDictionary<string, string> sParaTemp = new SortedDictionary<string, string>();

                sParaTemp.Add("mch_id", tMchId);        //商户号
                sParaTemp.Add("nonce_str", noncestr); //随机字符串

                Dictionary<string, string> param = new Dictionary<string, string>();
                param = BuildRequest.BuildRequestPara_wx(sParaTemp, sign_type, key, input_charset);//生成url上的参数

                getRequestDataStr_req = Core.CreateLinkString(param);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc+ "<2.3>请求数据:【2018.05.08】" + getRequestDataStr_req.ToString());
                // 请求，以获得响应
                resultStr = Core.Post(request.Req_Work.PosId, request.Req_Base.LogPath, reqUrl, param, certificateKey, certificate, false);
                
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + resultStr);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.7>返回数据:" + resultStr);
                PosO2OResponse_wx response1 = new PosO2OResponse_wx();
                analyzeXML(resultStr, response1);
                if ("FAIL".Equals(response1.Return_code))
                {
                    response.ReturnMsg = "微信检查证书" + response1.Return_msg;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }
                else if ("FAIL".Equals(response1.Result_code))
                {
                    response.ReturnMsg = "微信检查证书" + response1.Err_code_des + "(" + analyzeError(response1.Err_code) + ")";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.2> 错误:" + response.ReturnMsg);
                    return -1;
                }
                else if (!"SUCCESS".Equals(response1.Return_code))
                {
                    response.ReturnMsg = "微信检查证书失败";
                    return -1;
                }
                
                response.ReturnMsg = "微信检查证书成功";
                // A certificate check moves no money, so every amount is 0.
                response.ActTotalFee = 0;
                response.CouponFee = 0;
                response.CouponFee_Shop = 0;
                response.OutRefundNo = "";
                response.RefundId = "";
                response.OutTradeNo = response1.Out_trade_no;
                response.TradeState = response1.Trade_state;
                response.TransactionId = response1.Transaction_id;
                response.UserId = response1.Openid;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<3.1> 操作成功 :");
                return 0;
            }
            catch (Exception ex)
            {

                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.5> 错误:" + response.ReturnMsg);
                return -1;
            }
        }

        /// <summary>
        /// 下载交易数据
        /// </summary>
        public static int PosPay_DownBill(PosO2ORequest request, out PosO2OResponse response)
        {
            // Logs under appSale with the same sale-style parameter line.
            string req_params = "收款台[" + request.Req_Work.PosId + " ] 外部订单[" + request.Req_Work.OutTradeNo + " ] 消费金额[" + request.Req_Work.TotalFee + " ] 付款码[" + request.Req_Work.BuyerCode + "]";
            //日志文件处理
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, req_params);
            string WorkDesc = "[微信]<下载交易数据>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.2>处理参数:" + req_params);
            System.Diagnostics.Stopwatch s1 = new Stopwatch();
            s1.Start();
            //业务流程处理
            int iRet = DoPosPay_DownBill(request, out response);
            s1.Stop();
            string elapsedTime = s1.ElapsedMilliseconds.ToString() + "ms";
            //日志文件处理
            string resp_params = "";
            resp_params = response.ReturnMsg;
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, elapsedTime, iRet, resp_params);
            return iRet;
        }

        static int DoPosPay_DownBill(PosO2ORequest request, out PosO2OResponse response)
        {
            // Downloads the bill list (bill_type ALL) for a date and hands the raw text to
            // CommonUtils.ProcWXXML. A reply in XML form is instead treated as a status or error
            // message.
            string WorkDesc = "[微信]<下载数据>";
            string auxMsg = "";

            response = new PosO2OResponse();

            //地址
            var reqUrl = System.Configuration.ConfigurationManager.AppSettings[WX_URL_DownBill];
            String noncestr = Core.getNoncestr(input_charset); //随机数
            String getRequestDataStr_req = "";
            String resultStr = "";
            string billDate = "";
            DateTime dtNow = DateTime.Now;
            billDate = dtNow.ToString("yyyyMMdd");
            // The bill date sent is whatever GetReqStr extracts from ShopId under
            // STOREID_BILLDATE. The same value is passed to ProcWXXML.
            billDate = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_BILLDATE, false);
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.1.1.1>处理线下线上店:" + request.Req_Work.ShopId + " 下载交易数据 地址【 " + reqUrl + "】");

            try
            {
                //构建请求数据 start
                SortedDictionary<string, string> sParaTemp = new SortedDictionary<string, string>();

                sParaTemp.Add("appid", appId);        //公众账号ID
                sParaTemp.Add("nonce_str", noncestr); //随机字符串
                if ((request.Req_Base.Mch_Id == null) || (request.Req_Base.Mch_Id == ""))
                {
                    sParaTemp.Add("mch_id", Config.Mch_id); //商户号
                }
                else
                {
                    sParaTemp.Add("mch_id", request.Req_Base.Mch_Id);          //商户号
                }
                sParaTemp.Add("bill_date", billDate);
                sParaTemp.Add("bill_type", "ALL");

                Dictionary<string, string> param = new Dictionary<string, string>();
                param = BuildRequest.BuildRequestPara_wx(sParaTemp, sign_type, key, input_charset);//生成url上的参数

                getRequestDataStr_req = Core.CreateLinkString(param);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.3>【2018.05.08_6】请求数据:" + getRequestDataStr_req.ToString());
                // 请求，以获得响应
                resultStr = Core.Post(request.Req_Work.PosId, request.Req_Base.LogPath, reqUrl, param, certificateKey, certificate, false);

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + resultStr);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.7>返回数据:" + resultStr);
                PosO2OResponse_wx response1 = new PosO2OResponse_wx();
                // A reply starting with <xml> is parsed as a status message; anything else is
                // taken as bill data. Substring reads the first five characters, so a reply
                // shorter than that throws and the catch returns -1.
                if (resultStr.Substring(0, 5) == "<xml>")
                {
                    analyzeXML(resultStr, response1);
                    if ("FAIL".Equals(response1.Return_code))
                    {
                        response.ReturnMsg = "下载微信数据失败" +response1.Return_msg;
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.1> 错误:" + response.ReturnMsg);
                        return -1;
                    }
                    else if ("FAIL".Equals(response1.Result_code))
                    {
                        response.ReturnMsg = "下载微信数据" + response1.Err_code_des + "(" + analyzeError(response1.Err_code) + ")";
                        CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.2> 错误:" + response.ReturnMsg);
                        return -1;
                    }
                    else if (!"SUCCESS".Equals(response1.Return_code))
                    {
                        response.ReturnMsg = "下载微信数据失败";
                        return -1;
                    }
                }
                else
                {
                    // The raw bill text is logged with its length, then passed to ProcWXXML
                    // without changes.
                    auxMsg = resultStr;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.8.2> 返回数据长:" + resultStr.Count() + " 处理后返回数据:" + auxMsg);
                    string destWXFilePath_SaveType = "0";
                    // The save type defaults to "0" when the WX_SAVEBILL_TYPE setting is missing
                    // or empty, and is passed to ProcWXXML as a string.
                    destWXFilePath_SaveType = System.Configuration.ConfigurationManager.AppSettings[WX_SAVE_TYPE];
                    if (string.IsNullOrEmpty(destWXFilePath_SaveType))
                    {
                        destWXFilePath_SaveType = "0";
                    }
                    // ProcWXXML returning 0 means success. The order fields are then copied from
                    // response1, which this branch never filled from the reply.
                    if(CommonUtils.ProcWXXML(request.Req_Work.PosId, request.Req_Base.LogPath, billDate,destWXFilePath_SaveType, auxMsg) == 0)
                    {
                        response.ReturnMsg = "微信下载数据成功";
                        response.ActTotalFee = 0;
                        response.CouponFee = 0;
                        response.CouponFee_Shop = 0;
                        response.OutRefundNo = "";
                        response.RefundId = "";
                        response.OutTradeNo = response1.Out_trade_no;
                        response.TradeState = response1.Trade_state;
                        response.TransactionId = response1.Transaction_id;
                        response.UserId = response1.Openid;
                    }
                    else
                    {
                        response.ReturnMsg = "下载微信数据失败";
                        return -1;
                    }
                }
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<3.1> 操作成功 :");
                
                return 0;
            }
            catch (Exception ex)
            {

                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.5> 错误:" + response.ReturnMsg);
                return -1;
            }
        }


        /// <summary>
        /// 获取OPENID
        /// </summary>
        public static int PosPay_GetOpenId(PosO2ORequest request, out PosO2OResponse response)
        {
            // Logs under appSale with the same sale-style parameter line.
            string req_params = "收款台[" + request.Req_Work.PosId + " ] 外部订单[" + request.Req_Work.OutTradeNo + " ] 消费金额[" + request.Req_Work.TotalFee + " ] 付款码[" + request.Req_Work.BuyerCode + "]";
            //日志文件处理
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, req_params);
            string WorkDesc = "[微信]<获取OPENID>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.2>处理参数:" + req_params);
            System.Diagnostics.Stopwatch s1 = new Stopwatch();
            s1.Start();
            //业务流程处理
            int iRet = DoPosPay_GetOpenId(request, out response);
            s1.Stop();
            string elapsedTime = s1.ElapsedMilliseconds.ToString() + "ms";
            //日志文件处理
            string resp_params = "";
            resp_params = response.ReturnMsg;
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, elapsedTime, iRet, resp_params);
            return iRet;
        }

        static int DoPosPay_GetOpenId(PosO2ORequest request, out PosO2OResponse response)
        {
            // Requests the buyer's OpenId for a scanned buyer code. sub_appid is sent as an empty
            // string. The merchant number from WX_MCHID_CheckCertificate is only logged; mch_id
            // follows the usual request-or-Config rule.
            string sub_appId = "";
            string WorkDesc = "[微信]<获取OPENID>";

            response = new PosO2OResponse();

            //地址
            var reqUrl = System.Configuration.ConfigurationManager.AppSettings[WX_URL_GetOpenId];
            var tMchId = System.Configuration.ConfigurationManager.AppSettings[WX_MCHID_CheckCertificate];
            String noncestr = Core.getNoncestr(input_charset); //随机数
            String getRequestDataStr_req = "";
            String resultStr = "";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.1.1.1>处理线下线上店:" + request.Req_Work.ShopId + " 验证地址【 " + reqUrl + "】 MchId[" + tMchId + "]");

            try
            {
                //构建请求数据 start
                SortedDictionary<string, string> sParaTemp = new SortedDictionary<string, string>();

                sParaTemp.Add("appid", appId);        //公众账号ID
                sParaTemp.Add("sub_appid", sub_appId); //子商户公众账号ID

                if ((request.Req_Base.Mch_Id == null) || (request.Req_Base.Mch_Id == ""))
                {
                    sParaTemp.Add("mch_id", Config.Mch_id); //商户号
                }
                else
                {
                    sParaTemp.Add("mch_id", request.Req_Base.Mch_Id);          //商户号
                }
                sParaTemp.Add("auth_code", request.Req_Work.BuyerCode); //授权码
                sParaTemp.Add("nonce_str", noncestr); //随机字符串

                Dictionary<string, string> param = new Dictionary<string, string>();
                param = BuildRequest.BuildRequestPara_wx(sParaTemp, sign_type, key, input_charset);//生成url上的参数

                getRequestDataStr_req = Core.CreateLinkString(param);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.3>请求数据:【2018.05.14】" + getRequestDataStr_req.ToString());
                // 请求，以获得响应
                resultStr = Core.Post(request.Req_Work.PosId, request.Req_Base.LogPath, reqUrl, param, certificateKey, certificate, false);

                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.7>返回数据:" + resultStr);
                PosO2OResponse_wx response1 = new PosO2OResponse_wx();
                analyzeXML(resultStr, response1);
                if ("FAIL".Equals(response1.Return_code))
                {
                    response.ReturnMsg = "微信获取OpenId" + response1.Return_msg;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }
                else if ("FAIL".Equals(response1.Result_code))
                {
                    response.ReturnMsg = "微信获取OpenId" + response1.Err_code_des + "(" + analyzeError(response1.Err_code) + ")";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.2> 错误:" + response.ReturnMsg);
                    return -1;
                }
                else if (!"SUCCESS".Equals(response1.Return_code))
                {
                    response.ReturnMsg = "微信获取OpenId失败";
                    return -1;
                }
                
                response.ReturnMsg = "微信获取OpenId成功";
                response.ActTotalFee = 0;
                response.CouponFee = 0;
                response.CouponFee_Shop = 0;
                response.OutRefundNo = "";
                response.RefundId = "";
                response.OutTradeNo = response1.Out_trade_no;
                response.TradeState = response1.Trade_state;
                response.TransactionId = response1.Transaction_id;
                // The OpenId comes back in UserId, and the amounts are zero.
                response.UserId = response1.Openid;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<3.1> 操作成功 :");
                return 0;
            }
            catch (Exception ex)
            {

                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.5> 错误:" + response.ReturnMsg);
                return -1;
            }
        }

        /// <summary>
        /// GetCFG
        /// </summary>
        public static int PosPay_GetCFG(PosO2ORequest request, out PosO2OResponse response)
        {
            // Logs under appSale. This operation makes no gateway call.
            string req_params = "收款台[" + request.Req_Work.PosId + " ] 外部订单[" + request.Req_Work.OutTradeNo + " ] 消费金额[" + request.Req_Work.TotalFee + " ] 付款码[" + request.Req_Work.BuyerCode + "]";
            //日志文件处理
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, req_params);
            string WorkDesc = "[微信]<获取支付平台的配置>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.2>处理参数:" + req_params);
            System.Diagnostics.Stopwatch s1 = new Stopwatch();
            s1.Start();
            //业务流程处理
            int iRet = DoPosPay_GetCFG(request, out response);
            s1.Stop();
            string elapsedTime = s1.ElapsedMilliseconds.ToString() + "ms";
            //日志文件处理
            string resp_params = "";
            resp_params = response.ReturnMsg;
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, elapsedTime, iRet, resp_params);
            return iRet;
        }

        static int DoPosPay_GetCFG(PosO2ORequest request, out PosO2OResponse response)
        {
            // Reads the payment configuration through CommonUtils.DoGetWXpayConfig, without
            // calling the gateway, and packs it into response fields.
            string WorkDesc = "[微信]<获取支付平台的配置>";

            response = new PosO2OResponse();

            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<2.1.1.1>");
            try
            {
                // Sub-merchant type 0 is passed unchanged to DoGetWXpayConfig.
                int subMchType = 0;
                string url = "";
                MobilePayConfig con = new MobilePayConfig();
                // A non-zero result means failure, and the url out value is appended to the
                // message.
                if (CommonUtils.DoGetWXpayConfig(request.Req_Work.PosId, request.Req_Base.LogPath, subMchType, out con, out url) != 0)
                {
                    response.ReturnMsg = "微信取连接配置失败" + url;
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }                
                response.ReturnMsg = "获取微信配置成功";
                response.ActTotalFee = 0;
                response.CouponFee = 0;
                response.CouponFee_Shop = 0;
                response.OutRefundNo = "";
                response.RefundId = "";
                response.UserId = con.log;
                // The configuration values are packed into OutRefundNo in the form
                // KEY=...|MERID=...|SELLER=...|SUBJECT=..., so the caller has to split on '|' and
                // '=' to read them.
                response.OutRefundNo = "KEY=" + con.key + "|MERID=" + con.merchant + "|SELLER=" + con.seller + "|SUBJECT="+ con.subject;
                // The configured url is returned in QrString.
                response.QrString = con.url;
                response.TradeState = "";
                response.TransactionId = "";
                response.UserId = "";

                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<3.1> 操作成功 :");
                return 0;
            }
            catch (Exception ex)
            {
                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, WorkDesc + "<4.5> 错误:" + response.ReturnMsg);
                return -1;
            }
        }
    }
}
