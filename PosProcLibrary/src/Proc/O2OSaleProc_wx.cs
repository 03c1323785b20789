/*
 * Carries point-of-sale payment operations to WeChat Pay and maps the replies back into the
 * caller's response object. PosPay_o2o_wx dispatches on AppType to one public wrapper per
 * operation. Each wrapper logs the input, times a private Do* worker with a Stopwatch, and logs
 * the elapsed milliseconds, result code and message. A worker fills a SortedDictionary of
 * parameters, signs it with BuildRequestPara_wx using the static key and sign type, sends it with
 * Core.Post, and parses the XML reply with analyzeXML before copying fields out. Workers return 0
 * on success and -1 on failure or exception; the barcode sale can also return 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Security.Cryptography;
using System.Xml;


using PosProcLibrary.Data;
using PosProcLibrary.Utils;
using System.Configuration;

using System.Drawing.Imaging;



namespace PosProcLibrary.Proc
{
    /// <summary>
    /// Every member is static, so all requests in the process share the credentials, charset, sign
    /// type, QR size and the single BarCode generator set up once by the static constructor.
    /// </summary>
    public class O2OSaleProc_wx
    {
        
        /// <summary>
        /// Tags passed to WriteInputLog and WriteReturnInput to label log entries per operation.
        /// The certificate check, bill download, openid lookup and config fetch have no tag of
        /// their own and log under appSale.
        /// </summary>
        const string appSale = "WXSale";
        const string appPreSale = "WXPreSale";
        const string appQuery = "WXQuery";
        const string appRefund = "WXRefund";
        const string appCancel = "WXCancel";


        /// <summary>
        /// These hold appSettings key names, not endpoint values. DoPosPay_Certificate reads the
        /// URL and merchant id through them, and DoPosPay_GetOpenId reads its own URL key but
        /// reuses WX_MCHID_CheckCertificate for the merchant id.
        /// </summary>
        public static string WX_URL_CheckCertificate = "WX_URL_CheckCertificate";
        public static string WX_MCHID_CheckCertificate = "WX_MCHID_CheckCertificate";

        public static string WX_URL_GetOpenId = "WX_URL_GetOpenId";

        /// <summary>
        /// appSettings key for the bill download endpoint, read by DoPosPay_DownBill.
        /// </summary>
        public static string WX_URL_DownBill = "WX_URL_DownBill";
        /// <summary>
        /// appSettings key for the record type that DoPosPay_DownBill hands to ProcWXXML; when the
        /// setting is missing or empty, "0" is used.
        /// </summary>
        public static string WX_SAVE_TYPE = "WX_SAVEBILL_TYPE";

        /// <summary>
        /// Filled by the static constructor from Config, trimmed and upper-cased. input_charset
        /// goes to getNoncestr and BuildRequestPara_wx; sign_type goes to BuildRequestPara_wx.
        /// </summary>
        private static string input_charset = "";
        private static string sign_type = "";

        /// <summary>
        /// Merchant credentials used by every worker. key is the secret that BuildRequestPara_wx
        /// signs with. certificate and certificateKey go to Core.Post for every call except the QR
        /// pre-sale, which passes mch_id and an empty string instead.
        /// </summary>
        private static string appId = "";
        private static string mch_id = "";
        private static string key = "";
        private static string certificate = "";
        private static string certificateKey = "";
        /// <summary>
        /// Sent as op_user_id only in the refund request.
        /// </summary>
        private static string op_user_id = "";
        /// <summary>
        /// Sent as goods_tag only in the barcode sale request.
        /// </summary>
        private static string goods_tag = "";

        /// <summary>
        /// Size argument for makeTwoDimentionCode when the pre-sale renders its QR image. The
        /// static constructor replaces a configured 0 with 100.
        /// </summary>
        private static int picWidthHeight = 100;

        /// <summary>
        /// QR generator shared by all calls. The static constructor creates it and sets its type to
        /// QRCode, and DoPosPay_o2o_wx_PreSale passes it to makeTwoDimentionCode.
        /// </summary>
        public static DotNetBarcode BarCode;

        // 构造函数    
        static O2OSaleProc_wx()
        {
            #region 配置读取
            // Runs once, before the first static member is used. The charset and sign type are
            // normalised to trimmed upper case so every later signing call sees the same form.
            input_charset = Config.Input_charset_Utf8.Trim().ToUpper();
            sign_type = Config.Sign_type_Md5.Trim().ToUpper();

            // An empty GetWX_appId selects fixed literal credentials. The same empty test later
            // decides whether the pre-sale and barcode sale add sub_mch_id, so the two places must
            // stay consistent.
            if ("".Equals(Config.GetWX_appId))
            {
                appId = "YOUR_WX_APPID";
                mch_id = "YOUR_MCH_ID";
                key = "YOUR_WX_API_KEY";
                certificate = Config.Certificate.Trim();
                certificateKey = "YOUR_MCH_ID";
                op_user_id = "YOUR_MCH_ID";
                goods_tag = Config.Goods_tag.Trim();
                // A configured size of 0 falls back to 100. Any other value, negative ones
                // included, is used as given.
                picWidthHeight = Config.PicWidthHeight;
                if (picWidthHeight == 0)
                {
                    picWidthHeight = 100;
                }
                // The generator is created here, so the QR path in DoPosPay_o2o_wx_PreSale depends
                // on this constructor having run.
                BarCode = new DotNetBarcode();
                BarCode.Type = DotNetBarcode.Types.QRCode;

            }
            else
            {
                 // With a configured appId, all credentials come from Config. certificate and
                 // goods_tag are read and trimmed the same way in both branches.
                 appId = Config.GetWX_appId;
                 mch_id = Config.GetWX_mch_id;
                 key = Config.GetWX_key;
                 certificate = Config.Certificate.Trim();
                 certificateKey = Config.GetWX_certKey;
                 op_user_id = Config.GetWX_opUserId;
                 goods_tag = Config.Goods_tag.Trim();
                picWidthHeight = Config.PicWidthHeight;
                if (picWidthHeight == 0)
                {
                    picWidthHeight = 100;
                }
                BarCode = new DotNetBarcode();
                BarCode.Type = DotNetBarcode.Types.QRCode;
            }
            #endregion


        }

       
        /// <summary>
        /// Fills response from a reply string in one streaming pass over elements whose names it
        /// knows, then, only when refund_count was set, makes a second pass for the indexed refund
        /// fields. A field is only written when its text is non-empty, so fields that are missing
        /// or empty keep whatever the PosO2OResponse_wx object already held. Unknown elements are
        /// ignored, and a reply that is not well-formed XML throws from Read, which each worker's
        /// catch turns into -1.
        /// </summary>
        private static void analyzeXML(string xmlString,PosO2OResponse_wx response)
        {
            // XmlNodeType.Document makes the reader treat the string as a complete document, not a
            // fragment.
            XmlTextReader reader = new XmlTextReader(xmlString, XmlNodeType.Document, null);//字符串到xml流
            // A null resolver stops the reader from fetching any external DTD or entity that the
            // reply text refers to.
            reader.XmlResolver = null;
            
            while (reader.Read())//读xml流
            {
                // Only start tags are matched. End tags, whitespace and text nodes fall through to
                // the next Read.
                if (reader.NodeType == XmlNodeType.Element)//判断是元素节点
                {
                    // Matching is case-sensitive on the exact tag name.
                    switch (reader.Name)
                    {
                        case "return_code":
                            // This Read moves from the start tag to its child node. For content
                            // such as <return_code><![CDATA[SUCCESS]]></return_code> the child is
                            // a CDATA node whose Value is SUCCESS. For an empty element the reader
                            // lands on the next node instead, whose Value is usually empty, so
                            // nothing is stored.
                            reader.Read();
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
                        case "refund_count":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Refund_count = reader.Value;
                            }                        
                            break;
                        case "code_url":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.Code_Url = reader.Value;
                            }                        
                            break;
                        // time_end is stored as PayTime. Only DoPosPay_o2o_wx_Query uses it,
                        // turning it into OutRefundNo through standDateTimeStr.
                        case "time_end":
                            reader.Read();
                            if (reader.Value != "")
                            {
                                response.PayTime = reader.Value;
                            }  
                            break;
                        // Tags without a case, including the indexed refund tags, are skipped in
                        // this pass.
                        default:
                            break;
                    }          
                }
            }
            // The reader is closed before the second pass so that pass can start again from the
            // top of the same string.
            reader.Close();

            // Indexed refund entries are parsed only when the first pass found a non-empty
            // refund_count.
            if (response.Refund_count == null || response.Refund_count == "")
            {
                ;
            }
            else
            {
                // A new reader is needed because XmlTextReader reads forward only and cannot
                // rewind.
                reader = new XmlTextReader(xmlString, XmlNodeType.Document, null);//字符串到xml流
                reader.XmlResolver = null;
                while (reader.Read())//读xml流
                {
                    if (reader.NodeType == XmlNodeType.Element)//判断是元素节点
                    {
                        // For each element the name is compared against every index from 0 to
                        // count-1. With refund_count "2", an element named refund_fee_1 matches at
                        // i = 1 and its text is appended to Refund_fees. The lists therefore fill
                        // in document order, not index order. int.Parse runs on every iteration,
                        // so a non-numeric count throws.
                        for (int i = 0; i <= int.Parse(response.Refund_count) - 1; i++)
                        {
                            // Exact string matches are used, so out_refund_no_1 cannot be taken
                            // for out_refund_no_10; each index builds its own full name.
                            if (reader.Name == "out_refund_no_" + i)
                            {
                                reader.Read();
                                if (reader.Value != "")
                                {
                                    // Non-empty values are appended to lists on the response
                                    // object, so a second call with the same object would add to
                                    // entries already there.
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
        }

        /// <summary>
        /// Turns a WeChat err_code into a fixed local message for the codes listed, and returns any
        /// other code unchanged. Workers append the result in brackets after err_code_des.
        /// </summary>
        private static string analyzeError(string error)
        {
            string errMsg = "";
            switch (error)
            {
                case "NOAUTH":
                    errMsg = "商户无权限";
                    break;
                case "AUTHCODEEXPIRE":
                    errMsg = "授权码已过期";
                    break;
                case "NOTENOUGH":
                    errMsg = "余额不足";
                    break;
                case "NOTSUPORTCARD":
                    errMsg = "不支持卡类型";
                    break;
                case "ORDERPAID":
                    errMsg = "商户订单已支付";
                    break;
                case "ORDERCLOSED":
                    errMsg = "订单已关闭";
                    break;
                case "BANKERROR":
                    errMsg = "银行系统异常";
                    break;
                case "SYSTEMERROR":
                    errMsg = "系统错误";
                    break;
                case "ORDERNOTEXIST":
                    errMsg = "订单不存在";
                    break;
                // Unknown codes pass through as-is. A null code also reaches this branch and
                // yields null, which string concatenation in the callers prints as nothing.
                default:
                    errMsg = error;
                    break;
            }
            return errMsg;
        }

        #region 调用入口
        /// <summary>
        /// Single entry point. It optionally normalises amounts for THC callers, then routes by
        /// AppType, compared case-insensitively, to one wrapper. The out response is always
        /// assigned, either by the wrapper or by the default branch. The result is the wrapper's
        /// code: 0 for success, -1 for failure, and 1 only from the barcode sale when payment is
        /// still pending.
        /// </summary>
        public static int PosPay_o2o_wx(PosO2ORequest request, out PosO2OResponse response)
        {
            int iRet = -1;

            string Log = "[微信]_[20180508_15]";
            CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.1>开始处理: 操作类型:" + request.Req_Work.AppType.ToUpper());


            // Param3 equal to "THC" marks input amounts given in the smallest currency unit. Both
            // the current and the old amount are divided by 100 before any worker sees them.
            if (!string.IsNullOrEmpty(request.Req_Work.Param3))
            {
                if (request.Req_Work.Param3.Equals("THC"))
                {
                    //传入的金额单位是分, 需要除以100, 包括传入的OLD金额
                    if (!string.IsNullOrEmpty(request.Req_Work.TotalFee))
                    {
                        // Example: TotalFee "1250" becomes 12.5 and is stored back as the string
                        // "12.5". The request object is changed in place, so the caller sees the
                        // converted value afterwards.
                        request.Req_Work.TotalFee = (CommonUtils.StringToDouble(request.Req_Work.TotalFee) / 100).ToString();
                    }
                    if (!string.IsNullOrEmpty(request.Req_Work.TotalFee_Old))
                    {
                        request.Req_Work.TotalFee_Old = (CommonUtils.StringToDouble(request.Req_Work.TotalFee_Old) / 100).ToString();
                    }

                    // Clearing Mch_Id makes every worker that adds sub_mch_id fall back to
                    // Config.Mch_id for THC callers.
                    request.Req_Base.Mch_Id = "";
                }
            }


            switch (request.Req_Work.AppType.ToUpper())
            {
                case "SALE":
                    // A sale without a buyer code becomes a QR pre-sale, where the payer scans a
                    // code shown by the till. With a buyer code it becomes a barcode sale that
                    // charges the scanned payment code.
                    if (request.Req_Work.BuyerCode == null || request.Req_Work.BuyerCode == "")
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

                    iRet = PosPay_GetOpenId(request, out response);
                    break;
                case "GETCFG":

                    iRet = PosPay_GetCFG(request, out response);
                    break;
                // An unknown AppType never reaches a worker. It returns -1 with a fixed message in
                // a new response.
                default:
                    iRet = -1;
                    response = new PosO2OResponse();
                    response.ReturnMsg = "交易类型[AppType]错误";
                    break;
            }

            return iRet;
        }
        #endregion

        #region 预消费 线下（条码消费）
        /// <summary>
        /// Logs the till, order number and amount, runs the pre-sale worker under a Stopwatch, and
        /// logs the elapsed time with the worker's code and message. The worker always assigns
        /// response, so reading ReturnMsg afterwards is safe.
        /// </summary>
        public static int PosPay_o2o_wx_PreSale(PosO2ORequest request, out PosO2OResponse response)
        {
            string strInput = "收款台[" + request.Req_Work.PosId + "] 外部订单[" + request.Req_Work.OutTradeNo + "] 金额[" + request.Req_Work.TotalFee + "]";

            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appPreSale, strInput);

            string Log = "[微信] <PreSale>";

            CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.2>处理参数:" + strInput);



            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            int iProcRet = DoPosPay_o2o_wx_PreSale(request, out response);



            sw.Stop();
            string Time = sw.ElapsedMilliseconds.ToString() + "ms";

            string Output = "";
            Output = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appPreSale, Time, iProcRet, Output);

            return iProcRet;

        }
        /// <summary>
        /// Creates a QR payment order through the unifiedorder endpoint with trade_type NATIVE. On
        /// success the returned code_url goes into QrString, and a rendered image goes into RBytes.
        /// The shop check code is validated before any network call. RBytes stays null on every
        /// failure path.
        /// </summary>
        private static int DoPosPay_o2o_wx_PreSale(PosO2ORequest request, out PosO2OResponse response)
        {
            response = new PosO2OResponse();
            response.RBytes = null;
            #region 变量


            string MOYE_URL = "https://api.mch.weixin.qq.com/pay/unifiedorder";

            string nonce_str = Core.getNoncestr(input_charset);

            string get_Url = "";

            string get_Result = "";


            string Log = "[微信] <PreSale>";

            string checkStr = "";
            // The check string is taken from ShopId using the STOREID_CHECKCODE selector.
            // CheckCodeIsRight then compares it against AppCode and OutTradeNo, and a mismatch
            // stops the request before anything is sent.
            checkStr = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_CHECKCODE, false);
            if (!CommonUtils.CheckCodeIsRight(request.Req_Work.PosId, request.Req_Base.LogPath, request.Req_Work.AppCode.ToUpper(), request.Req_Work.OutTradeNo, checkStr))
            {
                response.ReturnMsg = "微信:验证帐户失败";
                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.0> 错误:" + response.ReturnMsg);

                return -1;
            }





            
            // The goods name comes from appSettings. A missing or empty value becomes a fixed
            // default, so it is never empty after this block.
            string goodsName = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_GoodName];
            if (string.IsNullOrEmpty(goodsName))
            {
                goodsName = "线下商品";
                
            }
            else
            {
                if (goodsName.Equals(""))
                {
                    goodsName = "线下商品";

                }
            }

            // An optional version value; when present it is added as a version parameter in the
            // signed request.
            string version = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_WX_VERSION];
            if (string.IsNullOrEmpty(version))
            {
                version = "";

            }
            CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.1.1.2>推送的商品名:" + goodsName + " 版本号[" + version + "]");

            #endregion
            try
            {
                // SortedDictionary keeps the parameters ordered by key before they go to
                // BuildRequestPara_wx. Add throws on a duplicate key, and the catch turns that
                // into -1.
                SortedDictionary<string, string> sParaTemp = new SortedDictionary<string, string>();
                sParaTemp.Add("appid", appId);

                // body is goodsName, or the request's Desc when goodsName is empty.
                if (string.IsNullOrEmpty(goodsName))
                {
                    sParaTemp.Add("body", request.Req_Work.Desc);
                }
                else
                {
                    if (goodsName.Equals(""))
                    {
                        sParaTemp.Add("body", request.Req_Work.Desc);
                    }
                    else
                    {
                        sParaTemp.Add("body", goodsName);
                    }
                }

                if (!string.IsNullOrEmpty(version))
                {
                    sParaTemp.Add("version", version);
                }



                sParaTemp.Add("device_info", request.Req_Work.PosId);
                sParaTemp.Add("mch_id", mch_id);
                sParaTemp.Add("nonce_str", nonce_str);
                sParaTemp.Add("notify_url", Config.NotifyUrl);
                sParaTemp.Add("out_trade_no", request.Req_Work.OutTradeNo);
                // product_id reuses the till's order number, so it and out_trade_no always carry
                // the same value.
                sParaTemp.Add("product_id", request.Req_Work.OutTradeNo);
                sParaTemp.Add("spbill_create_ip", request.Req_Work.ClientIp);

                // sub_mch_id is sent only in the fixed-credential mode, where GetWX_appId is
                // empty. It is the request's Mch_Id, or Config.Mch_id when that is null or empty.
                if ("".Equals(Config.GetWX_appId))
                {
                    if (request.Req_Base.Mch_Id==null || request.Req_Base.Mch_Id=="")
                    {
                        sParaTemp.Add("sub_mch_id", Config.Mch_id);
                    }
                    else
                    {
                        sParaTemp.Add("sub_mch_id", request.Req_Base.Mch_Id);
                    }
                    
                }

                // The amount passes through StringToMoney and is sent as that result's string
                // form.
                sParaTemp.Add("total_fee", CommonUtils.StringToMoney(request.Req_Work.TotalFee).ToString());
                sParaTemp.Add("trade_type", "NATIVE");

                Dictionary<string, string> aa = new Dictionary<string, string>();
                // BuildRequestPara_wx receives the ordered parameters with the sign type, key and
                // charset, and returns the dictionary that is both logged and posted.
                aa = BuildRequest.BuildRequestPara_wx(sParaTemp, sign_type, key, input_charset);

                get_Url = Core.CreateLinkString(aa);

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + get_Url);

                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.3>【2018.05.08_8】 请求数据:" + get_Url);
                // Unlike the other calls, this one passes mch_id and an empty string where the
                // others pass certificateKey and certificate.
                get_Result = Core.Post(request.Req_Work.PosId, request.Req_Base.LogPath, MOYE_URL, aa, mch_id, "", false);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + get_Result);
                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.5> 返回数据:" + get_Result);


                PosO2OResponse_wx wxResponse = new PosO2OResponse_wx();
                analyzeXML(get_Result, wxResponse);

                //通信标识
                if ("FAIL".Equals(wxResponse.Return_code))
                {
                    response.ReturnMsg = wxResponse.Return_msg;
                    CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }

                //业务结果
                if ("FAIL".Equals(wxResponse.Result_code))
                {
                    response.ReturnMsg = wxResponse.Err_code_des + "(" + analyzeError(wxResponse.Err_code) + ")";
                    CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.2> 错误:" + response.ReturnMsg);
                    return -1;
                }

                if (!("SUCCESS".Equals(wxResponse.Return_code) && "SUCCESS".Equals(wxResponse.Result_code)))
                {
                    response.ReturnMsg = "消费失败";
                    CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.3> 错误:" + response.ReturnMsg);
                    return -1;
                }

                // code_url is returned both as text and as image bytes from makeTwoDimentionCode,
                // sized by picWidthHeight.
                response.QrString = wxResponse.Code_Url;
                response.RBytes = Core.makeTwoDimentionCode(wxResponse.Code_Url, picWidthHeight, BarCode);



                response.ReturnMsg = "交易成功";

                
                
                // The amount actually paid is total minus coupon. With total_fee 1000 and
                // coupon_fee 200, ActTotalFee is 800; with coupon_fee 0 it is 1000. int.Parse
                // throws on any value that is not an integer, and the catch turns that into -1.
                if (int.Parse(wxResponse.Coupon_fee) != 0)
                {
                    response.ActTotalFee = int.Parse(wxResponse.Total_fee) - int.Parse(wxResponse.Coupon_fee);
                }
                else
                {
                    response.ActTotalFee = int.Parse(wxResponse.Total_fee);
                }


                response.CouponFee = int.Parse(wxResponse.Coupon_fee);
                response.CouponFee_Shop = 0;
                // OutRefundNo and RefundId copied here can be repacked by ReAssignData just below,
                // depending on the platform version.
                response.OutRefundNo = wxResponse.Out_refund_no;
                response.RefundId = wxResponse.Refund_id;
                response.OutTradeNo = wxResponse.Out_trade_no;
                response.TradeState = wxResponse.Trade_state;
                response.TransactionId = wxResponse.Transaction_id;
                response.UserId = wxResponse.Openid;

                
                // 重新赋值
                ReAssignData(wxResponse, ref response);




                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.5> 交易成功 金额:" + response.CouponFee+ " 流水号:"+response.TransactionId);

                // Success is reported only after the QR image is built and all amounts have
                // parsed.
                return 0;
            }
            catch (Exception ep)
            {
                response.ReturnMsg = "异常：" + ep.Message;
                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.5> 错误:" + response.ReturnMsg);

                return -1;
            }


        }
        #endregion

        #region 消费 线下（条码消费）
        /// <summary>
        /// Barcode sale wrapper. It logs the till, order, amount and payment code, times the
        /// worker, and logs its code and message. A return of 1 passes through unchanged so the
        /// caller can tell a pending payment from a failure.
        /// </summary>
        public static int PosPay_o2o_wx_Sale(PosO2ORequest request, out PosO2OResponse response)
        {
            string strInput = "收款台[" + request.Req_Work.PosId + " ] 外部订单[" + request.Req_Work.OutTradeNo + " ] 消费金额[" + request.Req_Work.TotalFee + " ] 付款码[" + request.Req_Work.BuyerCode + "]";

            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, strInput);

            string Log = "[微信]<消费>";

            CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.2>处理参数:" + strInput);

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            int iProcRet = DoPosPay_o2o_wx_Sale(request, out response);

            sw.Stop();
            string Time = sw.ElapsedMilliseconds.ToString() + "ms";

            string Output = "";
            Output = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, Time, iProcRet, Output);

            return iProcRet;

        }
        /// <summary>
        /// Charges the payer's scanned payment code through the micropay endpoint. It returns 0
        /// when paid, -1 on failure, and 1 when the reply's err_code_des equals a fixed text. In
        /// that last case it fills the amounts and ids from the reply so the caller can follow up,
        /// for example through QUERY.
        /// </summary>
        private static int DoPosPay_o2o_wx_Sale(PosO2ORequest request, out PosO2OResponse response)
        {
            string Log = "[微信]<消费>";
            response = new PosO2OResponse();

            string MOYE_URL = "https://api.mch.weixin.qq.com/pay/micropay";

            string nonce_str = Core.getNoncestr(input_charset);

            string get_Url = "";
            string get_Result = "";

            CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.1.1.1>处理线下线上店:" + request.Req_Work.ShopId + " 验证密码");

            string goodsName = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_GoodName];
            if (string.IsNullOrEmpty(goodsName))
            {
                goodsName = "线下商品";

            }
            else
            {
                if (goodsName.Equals(""))
                {
                    goodsName = "线下商品";
                }
            }

            string version = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_WX_VERSION];
            if (string.IsNullOrEmpty(version))
            {
                version = "";

            }

            CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.1.1.2>推送的商品名:" + goodsName + " 版本号["+version+"]");
            
            
            
            string checkStr="";
            checkStr = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_CHECKCODE, false);
            // The shop check code is validated here, after the goods name and version are read but
            // before the try block, so a mismatch returns -1 without any request being built.
            if (!CommonUtils.CheckCodeIsRight(request.Req_Work.PosId,request.Req_Base.LogPath, request.Req_Work.AppCode.ToUpper(), request.Req_Work.OutTradeNo, checkStr))
            {
                response.ReturnMsg = "微信:验证帐户失败";
                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.0> 错误:" + response.ReturnMsg);
                return -1;
            }
            
            try
            {
                SortedDictionary<string, string> sParaTemp = new SortedDictionary<string, string>();
                sParaTemp.Add("appid", appId);
                
                // attach carries the goods name and detail carries the request's Attach text. Both
                // are part of the signed parameter set.
                sParaTemp.Add("attach", goodsName);
                sParaTemp.Add("detail", request.Req_Work.Attach);
                // BuyerCode is the code scanned from the payer, and the dispatcher only routes
                // here when it is non-empty.
                sParaTemp.Add("auth_code", request.Req_Work.BuyerCode);

                if (string.IsNullOrEmpty(goodsName))
                {
                    sParaTemp.Add("body", request.Req_Work.Desc);
                }
                else
                {
                    if (goodsName.Equals(""))
                    {
                        sParaTemp.Add("body", request.Req_Work.Desc);
                    }
                    else
                    {
                        sParaTemp.Add("body", goodsName);
                    }
                }

                
                sParaTemp.Add("device_info", request.Req_Work.PosId);
                sParaTemp.Add("goods_tag", goods_tag);

                if (!string.IsNullOrEmpty(version))
                {
                    sParaTemp.Add("version", version);
                }

                sParaTemp.Add("mch_id", mch_id);
                
                sParaTemp.Add("nonce_str", nonce_str);
                sParaTemp.Add("out_trade_no", request.Req_Work.OutTradeNo);

                sParaTemp.Add("spbill_create_ip", request.Req_Work.ClientIp);

                if ("".Equals(Config.GetWX_appId))
                {
                    if (request.Req_Base.Mch_Id == null || request.Req_Base.Mch_Id == "")
                    {
                        sParaTemp.Add("sub_mch_id", Config.Mch_id);
                    }
                    else
                    {
                        sParaTemp.Add("sub_mch_id", request.Req_Base.Mch_Id);
                    }
                    
                }
                // time_expire and time_start are always added as empty strings.
                sParaTemp.Add("time_expire", "");
                sParaTemp.Add("time_start", "");
                sParaTemp.Add("total_fee", CommonUtils.StringToMoney(request.Req_Work.TotalFee).ToString());

                

                Dictionary<string, string> aa = new Dictionary<string, string>();
                aa = BuildRequest.BuildRequestPara_wx(sParaTemp, sign_type, key, input_charset);

                get_Url = Core.CreateLinkString(aa);

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + get_Url);

                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.3>【2018.05.08_2】请求数据:" + get_Url.ToString());


                // Uses the certificate key and certificate with false as the last argument, as the
                // query does. Refund and cancel pass true.
                get_Result = Core.Post(request.Req_Work.PosId, request.Req_Base.LogPath, MOYE_URL, aa, certificateKey, certificate, false);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + get_Result);
                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.7>返回数据:" + get_Result);

                PosO2OResponse_wx wxResponse = new PosO2OResponse_wx();
                analyzeXML(get_Result, wxResponse);

                //通信标识
                if ("FAIL".Equals(wxResponse.Return_code))
                {
                    response.ReturnMsg = wxResponse.Return_msg;
                    CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }

                //业务结果
                if ("FAIL".Equals(wxResponse.Result_code))
                {
                    response.ReturnMsg = wxResponse.Err_code_des +  "(" + analyzeError(wxResponse.Err_code) +")";
                    CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.2> 错误:" + response.ReturnMsg);

                    // Among FAIL results, only this exact err_code_des text is treated as pending
                    // rather than failed. Any other wording returns -1 with the message built
                    // above.
                    if (wxResponse.Err_code_des == "需要用户输入支付密码")
                    {
                        
                        response.ReturnMsg = "等待付款中";

                        // Amounts are derived as on success, for example 500 total with 0 coupon
                        // gives ActTotalFee 500, so the caller already knows what is due when it
                        // is confirmed.
                        if (int.Parse(wxResponse.Coupon_fee) != 0)
                        {
                            response.ActTotalFee = int.Parse(wxResponse.Total_fee) - int.Parse(wxResponse.Coupon_fee);
                        }
                        else
                        {
                            response.ActTotalFee = int.Parse(wxResponse.Total_fee);
                        }

                        response.CouponFee = int.Parse(wxResponse.Coupon_fee);
                        response.CouponFee_Shop = 0;
                        response.OutRefundNo = wxResponse.Out_refund_no;
                        response.RefundId = wxResponse.Refund_id;
                        response.OutTradeNo =  wxResponse.Out_trade_no;
                        response.TradeState = wxResponse.Trade_state;
                        response.TransactionId = wxResponse.Transaction_id;
                        response.UserId = wxResponse.Openid;

                        CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.2> 提示:" + response.ReturnMsg);

                        // 1 is returned only from this method and means the payment is not yet
                        // final.
                        return 1;
                    }


                    return -1;
                }

                // This branch is reached when neither code was FAIL but they are not both SUCCESS.
                // The same pending text is still checked, with refund ids set to empty strings
                // instead of taken from the reply.
                if (!("SUCCESS".Equals(wxResponse.Return_code) && "SUCCESS".Equals(wxResponse.Result_code)))
                {
                    response.ReturnMsg = "消费失败";
                    if (wxResponse.Err_code_des == "需要用户输入支付密码")
                    {
                        response.ReturnMsg = "等待付款中";

                        if (int.Parse(wxResponse.Coupon_fee) != 0)
                        {
                            response.ActTotalFee = int.Parse(wxResponse.Total_fee) - int.Parse(wxResponse.Coupon_fee);
                        }
                        else
                        {
                            response.ActTotalFee = int.Parse(wxResponse.Total_fee);
                        }

                        response.CouponFee = int.Parse(wxResponse.Coupon_fee);
                        response.CouponFee_Shop = 0;
                        response.OutRefundNo = "";
                        response.RefundId = "";
                        response.OutTradeNo =  wxResponse.Out_trade_no;
                        response.TradeState = wxResponse.Trade_state;
                        response.TransactionId = wxResponse.Transaction_id;
                        response.UserId = wxResponse.Openid;

                        CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.3> 错误:" + response.ReturnMsg);
                        return 1;
                    }


                    return -1;
                }

                // Full success: the paid amount is total minus coupon, and the refund fields are
                // cleared before ReAssignData may repack them.
                response.ReturnMsg = "交易成功";
                if (int.Parse(wxResponse.Coupon_fee) != 0)
                {
                    response.ActTotalFee = int.Parse(wxResponse.Total_fee) - int.Parse(wxResponse.Coupon_fee);
                }
                else
                {
                    response.ActTotalFee = int.Parse(wxResponse.Total_fee);
                }

                response.CouponFee = int.Parse(wxResponse.Coupon_fee);
                response.CouponFee_Shop = 0;
                response.OutRefundNo = "";
                response.RefundId = "";
                response.OutTradeNo =  wxResponse.Out_trade_no;
                response.TradeState = wxResponse.Trade_state;
                response.TransactionId = wxResponse.Transaction_id;
                response.UserId = wxResponse.Openid;

                // 重新赋值
                ReAssignData(wxResponse, ref response);


                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<3.1> 操作成功 :");

                return 0;
            }
            catch (Exception ep)
            {
                response.ReturnMsg = "异常:" + ep.Message;
                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.5> 错误:" + response.ReturnMsg);

                return -1;
            }


        }
        #endregion
        #region 平台版本相关


        /// <summary>
        /// 初始化
        /// </summary>
        public static bool IniData(out AddtionData data)
        {
            // Resets every extra field to an empty string and always returns false, whatever the
            // outcome.
            bool bRet = false;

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

            return bRet;
        }

        /// <summary>
        /// Changes the response only for the platform versions VERSION_2 to VERSION_5. For those it
        /// packs the version and the current OutRefundNo and RefundId into one pipe-separated
        /// OutRefundNo and puts promotion_detail into RefundId. VERSION_1 and any other value leave
        /// the response untouched. It always returns true, so callers ignore the result. It must
        /// run after OutRefundNo and RefundId are set, because it reads them.
        /// </summary>
        public static bool ReAssignData(PosO2OResponse_wx sourData, ref PosO2OResponse descData)
        {
            int iVersion = 0;
            // GetPlatVersion is read on every call, not cached, so a change in its source takes
            // effect on the next transaction.
            string cVersion = CommonUtils.GetPlatVersion();

            // Both the VERSION_1 match and the final else return before any change; iVersion is
            // only used below for the versions that repack.
            if (CommonUtils.VERSION_1.Equals(cVersion))
            {
                iVersion = 0;
                return true;
            }
            else if (CommonUtils.VERSION_2.Equals(cVersion))
            {
                iVersion = 1;
            }
            else if (CommonUtils.VERSION_3.Equals(cVersion))
            {
                iVersion = 1;
            }
            else if (CommonUtils.VERSION_4.Equals(cVersion))
            {
                iVersion = 1;
            }
            else if (CommonUtils.VERSION_5.Equals(cVersion))
            {
                iVersion = 1;
            }else
            {
                iVersion = 0;
                return true;
            }

            if (iVersion == 1)
            {
                string tOutRefundNo="";
                string tRefundId="";


                // Example: OutRefundNo "R1" and RefundId "X9" become CONFIG_VERSION + "=" +
                // cVersion + "|OutRefundNo=R1|RefundId=X9". A null value concatenates as empty,
                // giving "|RefundId=".
                tOutRefundNo = CommonUtils.CONFIG_VERSION + "=" + cVersion +
                    "|OutRefundNo=" + descData.OutRefundNo +
                    "|RefundId=" + descData.RefundId ;

                // RefundId now carries the raw promotion_detail text, which analyzeXML sets only
                // when the element was present and non-empty.
                tRefundId = sourData.Promotion_detail;


                descData.OutRefundNo = tOutRefundNo;
                descData.RefundId = tRefundId;


            }


            return true;

        }


        #endregion

#region 查询交易
        /// <summary>
        /// Query wrapper. It logs the till and order number, times the worker, and logs the elapsed
        /// time, code and message.
        /// </summary>
        public static int PosPay_o2o_wx_Query(PosO2ORequest request, out PosO2OResponse response)
        {
            string strInput = "收款台[" + request.Req_Work.PosId + " ] 外部订单[" + request.Req_Work.OutTradeNo + "]";

            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appQuery, strInput);

            string Log = "[微信] <查询>";

            CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.2>处理参数:" + strInput);

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            int iProcRet = DoPosPay_o2o_wx_Query(request, out response);

            sw.Stop();
            string Time = sw.ElapsedMilliseconds.ToString() + "ms";

            string Output = "";
            Output = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appQuery, Time, iProcRet, Output);

            return iProcRet;

        }
        /// <summary>
        /// Looks up an order by out_trade_no through orderquery, with transaction_id sent empty. It
        /// returns 0 with amounts, ids, the formatted pay time in OutRefundNo and a readable trade
        /// state; it does no shop check-code validation.
        /// </summary>
        private static int DoPosPay_o2o_wx_Query(PosO2ORequest request, out PosO2OResponse response)
        {
            response = new PosO2OResponse();

            #region 变量
            string MOYE_URL = "https://api.mch.weixin.qq.com/pay/orderquery";

            string nonce_str = Core.getNoncestr(input_charset);

            string get_Url = "";
            string get_Result = "";

            string version = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_WX_VERSION];
            if (string.IsNullOrEmpty(version))
            {
                version = "";

            }


            string Log = "[微信] <查询>";
            CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.1.1.2> 版本号[" + version + "]");
            #endregion
            try
            {

                SortedDictionary<string, string> sParaTemp = new SortedDictionary<string, string>();
                sParaTemp.Add("appid", appId);
                sParaTemp.Add("mch_id", mch_id);
                sParaTemp.Add("nonce_str", nonce_str);
                sParaTemp.Add("out_trade_no", request.Req_Work.OutTradeNo);


                // Unlike the pre-sale and barcode sale, this adds sub_mch_id in both credential
                // modes. It uses the request's Mch_Id, or Config.Mch_id when that is null or
                // empty.
                if (request.Req_Base.Mch_Id == null || request.Req_Base.Mch_Id == "")
                {
                    sParaTemp.Add("sub_mch_id", Config.Mch_id);
                }
                else
                {
                    sParaTemp.Add("sub_mch_id", request.Req_Base.Mch_Id);
                }

                sParaTemp.Add("transaction_id", "");

                if (!string.IsNullOrEmpty(version))
                {
                    sParaTemp.Add("version", version);
                }


                Dictionary<string, string> aa = new Dictionary<string, string>();
                aa = BuildRequest.BuildRequestPara_wx(sParaTemp, sign_type, key, input_charset);

                get_Url = Core.CreateLinkString(aa);

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + get_Url);

                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.3>【2018.05.08_3】请求数据:" + get_Url.ToString());


                get_Result = Core.Post(request.Req_Work.PosId, request.Req_Base.LogPath, MOYE_URL, aa, certificateKey, certificate, false);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + get_Result);
                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.7>返回数据:" + get_Result);

                PosO2OResponse_wx wxResponse = new PosO2OResponse_wx();
                analyzeXML(get_Result, wxResponse);

                //通信标识
                if ("FAIL".Equals(wxResponse.Return_code))
                {
                    response.ReturnMsg = wxResponse.Return_msg;
                    CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }

                //业务结果
                if ("FAIL".Equals(wxResponse.Result_code))
                {
                    response.ReturnMsg = wxResponse.Err_code_des + "(" + analyzeError(wxResponse.Err_code) + ")";
                    CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.2> 错误:" + response.ReturnMsg);
                    return -1;
                }

                // Reaching this branch means neither code was FAIL but they are not both SUCCESS,
                // for example when the reply carries no result_code.
                if (!("SUCCESS".Equals(wxResponse.Return_code) && "SUCCESS".Equals(wxResponse.Result_code)))
                {
                    response.ReturnMsg = "查询失败";
                    CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.3> 错误:" + response.ReturnMsg);
                    return -1;
                }

                response.ReturnMsg = "查询成功";
                // Same derivation as the sales: 1000 total with 300 coupon gives ActTotalFee 700.
                if (int.Parse(wxResponse.Coupon_fee) != 0)
                {
                    response.ActTotalFee = int.Parse(wxResponse.Total_fee) - int.Parse(wxResponse.Coupon_fee);
                }
                else
                {
                    response.ActTotalFee = int.Parse(wxResponse.Total_fee);
                }

                response.CouponFee = int.Parse(wxResponse.Coupon_fee);
                response.CouponFee_Shop = 0;


                response.OutRefundNo = wxResponse.Out_refund_no;
                response.RefundId = wxResponse.Refund_id;
                response.OutTradeNo = wxResponse.Out_trade_no;

                response.TradeState = wxResponse.Trade_state;
                response.TransactionId = wxResponse.Transaction_id;
                response.UserId = wxResponse.Openid;

                if (string.IsNullOrEmpty(response.OutRefundNo))
                {
                    response.OutRefundNo = "";
                }            

                // Whatever refund number was copied above, OutRefundNo ends up as the pay time
                // from time_end formatted by standDateTimeStr. So for a query this field carries
                // the payment time into ReAssignData.
                response.OutRefundNo = CommonUtils.standDateTimeStr(wxResponse.PayTime);

                
                // 重新赋值
                ReAssignData(wxResponse, ref response);


                // The state is translated after ReAssignData, so the repacking sees the raw code.
                // Codes not listed, or a null state, are left as returned.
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
                    default:
                        break;

                }

                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.7> 状态:" + response.TradeState + " 提示:" + response.ReturnMsg);

                return 0;
            }
            catch (Exception ep)
            {
                response.ReturnMsg = "异常:" + ep.Message;
                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.3> 错误:" + response.ReturnMsg);

                return -1;
            }


        }
        #endregion

        #region 退货
        /// <summary>
        /// Refund wrapper. The log line shows OutTradeNo labelled as the refund number and
        /// OutTradeNo_Old as the original order, matching how the worker uses them.
        /// </summary>
        public static int PosPay_o2o_wx_Refund(PosO2ORequest request, out  PosO2OResponse response)
        {
            #region 变量
            string strInput = "posId=" + request.Req_Work.PosId +
                " oldPosId=" + request.Req_Work.OldPosId +
                " OutTradeNo_Old=" + request.Req_Work.OutTradeNo_Old +
                " OutRefundNo=" + request.Req_Work.OutTradeNo +
                " RefundAmt=" + request.Req_Work.TotalFee +
                " TotalFee_Old=" + request.Req_Work.TotalFee_Old;

            

            #endregion

            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appRefund, strInput);
            string Log = "[微信] <退款>";

            CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.2>处理参数:" + strInput);

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            int iProcRet = DoPosPay_o2o_wx_Refund(request, out response);

            sw.Stop();
            string Time = sw.ElapsedMilliseconds.ToString() + "ms";

            string Output = "";
            Output = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appRefund, Time, iProcRet, Output);

            return iProcRet;
        }

        /// <summary>
        /// Requests a refund of TotalFee against the original order OutTradeNo_Old, with
        /// TotalFee_Old as the original total, through the refund endpoint. It returns 0 with the
        /// refunded amounts and ids, or -1. There is no shop check-code validation.
        /// </summary>
        private static int DoPosPay_o2o_wx_Refund(PosO2ORequest request, out  PosO2OResponse response)
        {
            response = new PosO2OResponse();

            #region 变量
            string MOYE_URL = "https://api.mch.weixin.qq.com/secapi/pay/refund";

            string nonce_str = Core.getNoncestr(input_charset);

            string get_Url = "";
            string get_Result = "";

            string Log = "[微信]<退款>";

            string version = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_WX_VERSION];
            if (string.IsNullOrEmpty(version))
            {
                version = "";

            }
            CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.1.1>处理线下线上店:" + request.Req_Work.ShopId + " 版本号[" + version + "]");

            #endregion
            try
            {
                SortedDictionary<string, string> sParaTemp = new SortedDictionary<string, string>();
                sParaTemp.Add("appid", appId);
                // device_info is the till of the original sale, OldPosId, not the till asking for
                // the refund.
                sParaTemp.Add("device_info", request.Req_Work.OldPosId);
                sParaTemp.Add("mch_id", mch_id);
                sParaTemp.Add("nonce_str", nonce_str);
                sParaTemp.Add("op_user_id", op_user_id);
                // The request's current OutTradeNo is the new refund number; the original order
                // goes in out_trade_no.
                sParaTemp.Add("out_refund_no", request.Req_Work.OutTradeNo);
                sParaTemp.Add("out_trade_no", request.Req_Work.OutTradeNo_Old);
                // refund_fee and total_fee both pass through StringToMoney. A partial refund sends
                // a TotalFee smaller than TotalFee_Old.
                sParaTemp.Add("refund_fee", CommonUtils.StringToMoney(request.Req_Work.TotalFee).ToString());
                if (request.Req_Base.Mch_Id == null || request.Req_Base.Mch_Id == "")
                {
                    sParaTemp.Add("sub_mch_id", Config.Mch_id);
                }
                else
                {
                    sParaTemp.Add("sub_mch_id", request.Req_Base.Mch_Id);
                }
                sParaTemp.Add("total_fee", CommonUtils.StringToMoney(request.Req_Work.TotalFee_Old).ToString());
                sParaTemp.Add("transaction_id", "");





                Dictionary<string, string> aa = new Dictionary<string, string>();
                aa = BuildRequest.BuildRequestPara_wx(sParaTemp, sign_type, key, input_charset);
                get_Url = Core.CreateLinkString(aa);

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + get_Url);

                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.3>【2018.05.08_1】请求数据:" + get_Url.ToString());


                // true as the last argument is used here and by cancel, both of which post to
                // secapi paths.
                get_Result = Core.Post(request.Req_Work.PosId, request.Req_Base.LogPath, MOYE_URL, aa, certificateKey, certificate, true);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + get_Result);
                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.7>返回数据:" + get_Result);


                PosO2OResponse_wx wxResponse = new PosO2OResponse_wx();
                analyzeXML(get_Result, wxResponse);

                //通信标识
                if ("FAIL".Equals(wxResponse.Return_code))
                {
                    response.ReturnMsg = wxResponse.Return_msg;
                    CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }

                //业务结果
                if ("FAIL".Equals(wxResponse.Result_code))
                {
                    response.ReturnMsg = wxResponse.Err_code_des + "(" + analyzeError(wxResponse.Err_code) + ")";
                    CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.2> 错误:" + response.ReturnMsg);
                    return -1;
                }

                if (!("SUCCESS".Equals(wxResponse.Return_code) && "SUCCESS".Equals(wxResponse.Result_code)))
                {
                    response.ReturnMsg = "退款失败";
                    CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.3> 错误:" + response.ReturnMsg);
                    return -1;
                }

                response.ReturnMsg = "退款成功";
                // The net refunded amount is refund minus coupon refund. With refund_fee 1000 and
                // coupon_refund_fee 100, ActTotalFee is 900.
                if (int.Parse(wxResponse.Coupon_refund_fee) != 0)
                {
                    response.ActTotalFee = int.Parse(wxResponse.Refund_fee) - int.Parse(wxResponse.Coupon_refund_fee);
                }
                else
                {
                    response.ActTotalFee = int.Parse(wxResponse.Refund_fee);
                }

                response.CouponFee = int.Parse(wxResponse.Coupon_refund_fee);
                response.CouponFee_Shop = 0;
                response.OutRefundNo = wxResponse.Out_refund_no;
                response.RefundId = wxResponse.Refund_id;
                response.OutTradeNo =  wxResponse.Out_trade_no;
                response.TradeState = wxResponse.Trade_state;
                response.TransactionId = wxResponse.Transaction_id;
                response.UserId = wxResponse.Openid;
                
                // 重新赋值
                ReAssignData(wxResponse, ref response);


                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<3.1> 操作成功 :");

                return 0;
            }
            catch (Exception ep)
            {
                response.ReturnMsg = "异常:" + ep.Message;
                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.5> 错误:" + response.ReturnMsg);

                return -1;
            }


        }
        #endregion

        #region 撤销交易
        /// <summary>
        /// Cancel wrapper. It logs the till and order number, times the worker, and logs the
        /// elapsed time, code and message.
        /// </summary>
        public static int PosPay_o2o_wx_Cancel(PosO2ORequest request, out  PosO2OResponse response)
        {
            #region 变量
            string strInput = "posId=" + request.Req_Work.PosId + " out_trade_no=" + request.Req_Work.OutTradeNo;
            #endregion

            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appCancel, strInput);
            string Log = "[微信] <关闭单据>";

            CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.2>处理参数:" + strInput);

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            int iProcRet = DoPosPay_o2o_wx_Cancel(request, out response);

            sw.Stop();
            string Time = sw.ElapsedMilliseconds.ToString() + "ms";

            string Output = "";
            Output = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appCancel, Time, iProcRet, Output);

            return iProcRet;
        }

        /// <summary>
        /// Reverses an order by out_trade_no through the reverse endpoint. It reports the refund
        /// amounts from the reply and uses the request's own order number in the response.
        /// </summary>
        private static int DoPosPay_o2o_wx_Cancel(PosO2ORequest request, out  PosO2OResponse response)
        {
            response = new PosO2OResponse();

            #region 变量
            string MOYE_URL = "https://api.mch.weixin.qq.com/secapi/pay/reverse";

            string nonce_str = Core.getNoncestr(input_charset);

            string get_Url = "";
            string get_Result = "";

            string Log = "[微信] <关闭单据>";

            string version = System.Configuration.ConfigurationManager.AppSettings[CommonUtils.CONFIG_WX_VERSION];
            if (string.IsNullOrEmpty(version))
            {
                version = "";

            }
            CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.1.1>处理线下线上店:" + request.Req_Work.ShopId + " 版本号[" + version + "]");

            #endregion
            try
            {

                SortedDictionary<string, string> sParaTemp = new SortedDictionary<string, string>();
                sParaTemp.Add("appid", appId);
                sParaTemp.Add("mch_id", mch_id);
                sParaTemp.Add("nonce_str", nonce_str);
                // Only the order number identifies what is reversed; no amount is sent.
                sParaTemp.Add("out_trade_no", request.Req_Work.OutTradeNo);



                if (request.Req_Base.Mch_Id == null || request.Req_Base.Mch_Id == "")
                {
                    sParaTemp.Add("sub_mch_id", Config.Mch_id);
                }
                else
                {
                    sParaTemp.Add("sub_mch_id", request.Req_Base.Mch_Id);
                }



                Dictionary<string, string> aa = new Dictionary<string, string>();
                aa = BuildRequest.BuildRequestPara_wx(sParaTemp, sign_type, key, input_charset);
                get_Url = Core.CreateLinkString(aa);

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataIn: " + get_Url);

                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.3>【2018.05.08_5】请求数据:" + get_Url.ToString());


                // Posts with the certificate and true as the last argument, as refund does.
                get_Result = Core.Post(request.Req_Work.PosId, request.Req_Base.LogPath, MOYE_URL, aa, certificateKey, certificate, true);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + get_Result);
                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.7>返回数据:" + get_Result);


                PosO2OResponse_wx wxResponse = new PosO2OResponse_wx();
                analyzeXML(get_Result, wxResponse);

                //通信标识
                if ("FAIL".Equals(wxResponse.Return_code))
                {
                    response.ReturnMsg = wxResponse.Return_msg;
                    CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }

                //业务结果
                if ("FAIL".Equals(wxResponse.Result_code))
                {
                    response.ReturnMsg = wxResponse.Err_code_des + "(" + analyzeError(wxResponse.Err_code) + ")";
                    CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.2> 错误:" + response.ReturnMsg);
                    return -1;
                }

                if (!("SUCCESS".Equals(wxResponse.Return_code) && "SUCCESS".Equals(wxResponse.Result_code)))
                {
                    response.ReturnMsg = "撤销失败";
                    CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.3> 错误:" + response.ReturnMsg);
                    return -1;
                }

                response.ReturnMsg = "撤销成功";
                // Amounts come from refund_fee and coupon_refund_fee. If the reply lacks them,
                // int.Parse throws and the catch returns -1 even though the reply itself passed
                // the SUCCESS checks.
                if (int.Parse(wxResponse.Coupon_refund_fee) != 0)
                {
                    response.ActTotalFee = int.Parse(wxResponse.Refund_fee) - int.Parse(wxResponse.Coupon_refund_fee);
                }
                else
                {
                    response.ActTotalFee = int.Parse(wxResponse.Refund_fee);
                }

                response.CouponFee = int.Parse(wxResponse.Coupon_refund_fee);
                response.CouponFee_Shop = 0;
                response.OutRefundNo = wxResponse.Out_refund_no;
                response.RefundId = wxResponse.Refund_id;
                // OutTradeNo is taken from the request rather than the reply, unlike the other
                // workers.
                response.OutTradeNo =  request.Req_Work.OutTradeNo;
                response.TradeState = wxResponse.Trade_state;
                response.TransactionId = wxResponse.Transaction_id;
                response.UserId = wxResponse.Openid;
                // 重新赋值
                ReAssignData(wxResponse, ref response);


                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<3.1> 操作成功 :");

                return 0;
            }
            catch (Exception ep)
            {
                response.ReturnMsg = "异常:" + ep.Message;
                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.5> 错误:" + response.ReturnMsg);

                return -1;
            }


        }
        #endregion

        #region 检查证书
        /// <summary>
        /// Certificate-check wrapper. It logs under the sale tag and times the worker like the
        /// others.
        /// </summary>
        public static int PosPay_Certificate(PosO2ORequest request, out PosO2OResponse response)
        {
            #region 变量
            string strInput = "收款台[" + request.Req_Work.PosId + " ] 外部订单[" + request.Req_Work.OutTradeNo + " ] 消费金额[" + request.Req_Work.TotalFee + " ] 付款码[" + request.Req_Work.BuyerCode + "]";

            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, strInput);

            string Log = "[微信]<检查证书>";

            CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.2>处理参数:" + strInput);

            #endregion

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            int iProcRet = DoPosPay_Certificate(request, out response);

            sw.Stop();
            string Time = sw.ElapsedMilliseconds.ToString() + "ms";

            string Output = "";
            Output = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, Time, iProcRet, Output);

            return iProcRet;
        }

        /// <summary>
        /// Sends a signed request holding only the merchant id and nonce to a URL from appSettings.
        /// Success needs only return_code SUCCESS.
        /// </summary>
        private static int DoPosPay_Certificate(PosO2ORequest request, out PosO2OResponse response)
        {
            #region 变量
            string Log = "[微信]<检查证书>";

            response = new PosO2OResponse();


            // Endpoint and merchant id both come from appSettings, so this check can target an
            // address and merchant different from the ones used for payments.
            string MOYE_URL = System.Configuration.ConfigurationManager.AppSettings[WX_URL_CheckCertificate];

            string wx_MchId = System.Configuration.ConfigurationManager.AppSettings[WX_MCHID_CheckCertificate];

            string nonce_str = Core.getNoncestr(input_charset);

            string get_Url = "";


            string get_Result = "";
            #endregion

            CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.1.1.1>处理线下线上店:" + request.Req_Work.ShopId + " 验证证书 地址【 "+MOYE_URL+"】 MchId["+wx_MchId+"]");





            try
            {

                SortedDictionary<string, string> sParaTemp = new SortedDictionary<string, string>();
                // Only mch_id and nonce_str are signed here, with no appid or sub_mch_id.
                sParaTemp.Add("mch_id", wx_MchId);
                sParaTemp.Add("nonce_str", nonce_str);


                Dictionary<string, string> aa = new Dictionary<string, string>();
                aa = BuildRequest.BuildRequestPara_wx(sParaTemp, sign_type, key, input_charset);
                get_Url = Core.CreateLinkString(aa);

                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.3>请求数据:【2018.05.08】" + get_Url.ToString());

                get_Result = Core.Post(request.Req_Work.PosId, request.Req_Base.LogPath, MOYE_URL, aa, certificateKey, certificate, false);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + get_Result);
                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.7>返回数据:" + get_Result);


                PosO2OResponse_wx wxResponse = new PosO2OResponse_wx();
                analyzeXML(get_Result, wxResponse);

                //通信标识
                if ("FAIL".Equals(wxResponse.Return_code))
                {
                    response.ReturnMsg = "微信检查证书" + wxResponse.Return_msg;
                    CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }

                //业务结果
                if ("FAIL".Equals(wxResponse.Result_code))
                {
                    response.ReturnMsg = "微信检查证书" + wxResponse.Err_code_des + "(" + analyzeError(wxResponse.Err_code) + ")";
                    CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.2> 错误:" + response.ReturnMsg);
                    return -1;
                }

                // Only return_code has to be SUCCESS. A missing result_code still counts as
                // success, as long as it is not FAIL.
                if (!("SUCCESS".Equals(wxResponse.Return_code)))
                {
                    response.ReturnMsg = "微信检查证书失败";

                    return -1;
                }

                response.ReturnMsg = "微信检查证书成功";


                // The money fields are zeroed; the id and state fields are copied from the reply,
                // which for this call may leave them at their initial values.
                response.ActTotalFee = 0;





                response.CouponFee = 0;
                response.CouponFee_Shop = 0;
                response.OutRefundNo = "";
                response.RefundId = "";
                response.OutTradeNo =  wxResponse.Out_trade_no;
                response.TradeState = wxResponse.Trade_state;
                response.TransactionId = wxResponse.Transaction_id;
                response.UserId = wxResponse.Openid;

                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<3.1> 操作成功 :");

                return 0;
            }
            catch (Exception ep)
            {
                response.ReturnMsg = "异常:" + ep.Message;
                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.5> 错误:" + response.ReturnMsg);

                return -1;
            }


        }

        #endregion

        #region 下载交易数据

        /// <summary>
        /// Bill download wrapper. It logs under the sale tag and times the worker.
        /// </summary>
        public static int PosPay_DownBill(PosO2ORequest request, out PosO2OResponse response)
        {
            #region 变量
            string strInput = "收款台[" + request.Req_Work.PosId + " ] 外部订单[" + request.Req_Work.OutTradeNo + " ] 消费金额[" + request.Req_Work.TotalFee + " ] 付款码[" + request.Req_Work.BuyerCode + "]";

            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, strInput);

            string Log = "[微信]<下载交易数据>";

            CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.2>处理参数:" + strInput);

            #endregion

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            int iProcRet = DoPosPay_DownBill(request, out response);


            sw.Stop();
            string Time = sw.ElapsedMilliseconds.ToString() + "ms";

            string Output = "";
            Output = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, Time, iProcRet, Output);

            return iProcRet;
        }

        /// <summary>
        /// Downloads the bill for one day. An XML reply means an error or status reply and is
        /// checked like the other calls. Any other reply is treated as bill text and handed to
        /// ProcWXXML for storage.
        /// </summary>
        private static int DoPosPay_DownBill(PosO2ORequest request, out PosO2OResponse response)
        {
            #region 变量
            string Log = "[微信]<下载数据>";
            string AddtionData = "";
            response = new PosO2OResponse();


            string MOYE_URL = System.Configuration.ConfigurationManager.AppSettings[WX_URL_DownBill];

            string nonce_str = Core.getNoncestr(input_charset);

            string get_Url = "";
            string get_Result = "";
            string cYmd;

            // Today's date is formatted first, but the next step overwrites cYmd with the value
            // taken from ShopId.
            DateTime c_Date = DateTime.Now.Date;
            cYmd = c_Date.ToString("yyyyMMdd");


            // The bill date is read from ShopId with the STOREID_BILLDATE selector, so callers
            // pass the date packed into that field.
            cYmd = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_BILLDATE, false);

            CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.1.1.1>处理线下线上店:" + request.Req_Work.ShopId + " 下载交易数据 地址【 " + MOYE_URL + "】");

            #endregion





            try
            {

                SortedDictionary<string, string> sParaTemp = new SortedDictionary<string, string>();
                sParaTemp.Add("appid", appId);
                sParaTemp.Add("mch_id", mch_id);
                sParaTemp.Add("nonce_str", nonce_str);
                if (request.Req_Base.Mch_Id == null || request.Req_Base.Mch_Id == "")
                {
                    sParaTemp.Add("sub_mch_id", Config.Mch_id);
                }
                else
                {
                    sParaTemp.Add("sub_mch_id", request.Req_Base.Mch_Id);
                }
                
                // bill_type ALL asks for every transaction type for the date.
                sParaTemp.Add("bill_date", cYmd);
                sParaTemp.Add("bill_type", "ALL");


                Dictionary<string, string> aa = new Dictionary<string, string>();
                aa = BuildRequest.BuildRequestPara_wx(sParaTemp, sign_type, key, input_charset);
                get_Url = Core.CreateLinkString(aa);

                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.3>【2018.05.08_6】请求数据:" + get_Url.ToString());

                get_Result = Core.Post(request.Req_Work.PosId, request.Req_Base.LogPath, MOYE_URL, aa, certificateKey, certificate, false);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + get_Result);
                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.7>返回数据:" + get_Result);

                PosO2OResponse_wx wxResponse = new PosO2OResponse_wx();

                // The first five characters decide the path. A reply shorter than five characters
                // makes Substring throw, and the catch turns that into -1.
                if (get_Result.Substring(0, 5) == "<xml>")
                {
                    analyzeXML(get_Result, wxResponse);
                    //通信标识
                    if ("FAIL".Equals(wxResponse.Return_code))
                    {
                        response.ReturnMsg = "下载微信数据失败" + wxResponse.Return_msg;
                        CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.1> 错误:" + response.ReturnMsg);
                        return -1;
                    }

                    //业务结果
                    if ("FAIL".Equals(wxResponse.Result_code))
                    {
                        response.ReturnMsg = "下载微信数据" + wxResponse.Err_code_des + "(" + analyzeError(wxResponse.Err_code) + ")";
                        CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.2> 错误:" + response.ReturnMsg);
                        return -1;
                    }

                    // An XML reply that passes all checks falls through to return 0 without any
                    // bill data being saved.
                    if (!("SUCCESS".Equals(wxResponse.Return_code)))
                    {
                        response.ReturnMsg = "下载微信数据失败";
                        return -1;
                    }
                }
                else
                {
                    // The raw reply is the bill text and is logged whole, along with its length.
                    AddtionData = get_Result;
                    CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.8.2> 返回数据长:" + get_Result.Count() + " 处理后返回数据:" + AddtionData);

                    string recordType = "0";
                    
                    // The record type selects how ProcWXXML saves the bill, and defaults to "0"
                    // when the setting is missing or empty.
                    recordType = System.Configuration.ConfigurationManager.AppSettings[WX_SAVE_TYPE];
                    if (string.IsNullOrEmpty(recordType))
                    {
                        recordType = "0";

                    }
                 

                    // Only a 0 from ProcWXXML counts as success. Any other value returns -1.
                    if (CommonUtils.ProcWXXML(request.Req_Work.PosId, request.Req_Base.LogPath, cYmd, recordType, AddtionData) == 0)
                    {
                        response.ReturnMsg = "微信下载数据成功";
                        response.ActTotalFee = 0;
                        response.CouponFee = 0;
                        response.CouponFee_Shop = 0;
                        response.OutRefundNo = "";
                        response.RefundId = "";
                        // wxResponse was never parsed on this path, so these fields take its
                        // initial values.
                        response.OutTradeNo =  wxResponse.Out_trade_no;
                        response.TradeState = wxResponse.Trade_state;
                        response.TransactionId = wxResponse.Transaction_id;
                        response.UserId = wxResponse.Openid;
                    }
                    else
                    {
                        response.ReturnMsg = "下载微信数据失败";
                        return -1;
                    }
                }


                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<3.1> 操作成功 :");

                return 0;
            }
            catch (Exception ep)
            {
                response.ReturnMsg = "异常:" + ep.Message;
                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.5> 错误:" + response.ReturnMsg);

                return -1;
            }


        }


        #endregion

        #region GetOpenId

        /// <summary>
        /// Openid lookup wrapper. It logs under the sale tag and times the worker.
        /// </summary>
        public static int PosPay_GetOpenId(PosO2ORequest request, out PosO2OResponse response)
        {
            #region 变量
            string strInput = "收款台[" + request.Req_Work.PosId + " ] 外部订单[" + request.Req_Work.OutTradeNo + " ] 消费金额[" + request.Req_Work.TotalFee + " ] 付款码[" + request.Req_Work.BuyerCode + "]";

            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, strInput);

            string Log = "[微信]<获取OPENID>";

            CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.2>处理参数:" + strInput);

            #endregion

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            int iProcRet = DoPosPay_GetOpenId(request, out response);

            sw.Stop();
            string Time = sw.ElapsedMilliseconds.ToString() + "ms";

            string Output = "";
            Output = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, Time, iProcRet, Output);

            return iProcRet;
        }

        /// <summary>
        /// Looks up the payer's openid from a scanned payment code. It posts to a URL from
        /// appSettings and returns the openid in UserId.
        /// </summary>
        private static int DoPosPay_GetOpenId(PosO2ORequest request, out PosO2OResponse response)
        {
            #region 变量
            string Log = "[微信]<获取OPENID>";
            // sub_appid stays empty but is still added to the signed parameters.
            string sub_appid = "";

            response = new PosO2OResponse();


            string MOYE_URL = System.Configuration.ConfigurationManager.AppSettings[WX_URL_GetOpenId];

            string wx_MchId = System.Configuration.ConfigurationManager.AppSettings[WX_MCHID_CheckCertificate];

            string nonce_str = Core.getNoncestr(input_charset);

            string get_Url = "";


            string get_Result = "";
            #endregion

            CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.1.1.1>处理线下线上店:" + request.Req_Work.ShopId + " 验证地址【 " + MOYE_URL + "】 MchId[" + wx_MchId + "]");





            try
            {

                SortedDictionary<string, string> sParaTemp = new SortedDictionary<string, string>();
                sParaTemp.Add("appid", appId);
                sParaTemp.Add("sub_appid", sub_appid);
                
                // The merchant id reuses the certificate-check setting instead of the static
                // mch_id.
                sParaTemp.Add("mch_id", wx_MchId);
                if (request.Req_Base.Mch_Id == null || request.Req_Base.Mch_Id == "")
                {
                    sParaTemp.Add("sub_mch_id", Config.Mch_id);
                }
                else
                {
                    sParaTemp.Add("sub_mch_id", request.Req_Base.Mch_Id);
                }
                
                
                // BuyerCode carries the scanned payment code, as in the barcode sale.
                sParaTemp.Add("auth_code", request.Req_Work.BuyerCode);
                sParaTemp.Add("nonce_str", nonce_str);


                Dictionary<string, string> aa = new Dictionary<string, string>();
                aa = BuildRequest.BuildRequestPara_wx(sParaTemp, sign_type, key, input_charset);
                get_Url = Core.CreateLinkString(aa);

                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.3>请求数据:【2018.05.14】" + get_Url.ToString());

                get_Result = Core.Post(request.Req_Work.PosId, request.Req_Base.LogPath, MOYE_URL, aa, certificateKey, certificate, false);
                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.7>返回数据:" + get_Result);


                PosO2OResponse_wx wxResponse = new PosO2OResponse_wx();
                analyzeXML(get_Result, wxResponse);

                //通信标识
                if ("FAIL".Equals(wxResponse.Return_code))
                {
                    response.ReturnMsg = "微信获取OpenId" + wxResponse.Return_msg;
                    CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.1> 错误:" + response.ReturnMsg);
                    return -1;
                }

                //业务结果
                if ("FAIL".Equals(wxResponse.Result_code))
                {
                    response.ReturnMsg = "微信获取OpenId" + wxResponse.Err_code_des + "(" + analyzeError(wxResponse.Err_code) + ")";
                    CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.2> 错误:" + response.ReturnMsg);
                    return -1;
                }

                // As with the certificate check, only return_code has to be SUCCESS for the lookup
                // to succeed.
                if (!("SUCCESS".Equals(wxResponse.Return_code)))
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
                response.OutTradeNo =  wxResponse.Out_trade_no;
                response.TradeState = wxResponse.Trade_state;
                response.TransactionId = wxResponse.Transaction_id;
                // UserId carries the openid returned by the lookup.
                response.UserId = wxResponse.Openid;

                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<3.1> 操作成功 :");

                return 0;
            }
            catch (Exception ep)
            {
                response.ReturnMsg = "异常:" + ep.Message;
                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.5> 错误:" + response.ReturnMsg);

                return -1;
            }


        }



        #endregion

        #region GetCFG

        /// <summary>
        /// Config-fetch wrapper. It logs under the sale tag and times the worker.
        /// </summary>
        public static int PosPay_GetCFG(PosO2ORequest request, out PosO2OResponse response)
        {
            #region 变量
            string strInput = "收款台[" + request.Req_Work.PosId + " ] 外部订单[" + request.Req_Work.OutTradeNo + " ] 消费金额[" + request.Req_Work.TotalFee + " ] 付款码[" + request.Req_Work.BuyerCode + "]";

            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, strInput);

            string Log = "[微信]<获取支付平台的配置>";

            CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.2>处理参数:" + strInput);

            #endregion

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            int iProcRet = DoPosPay_GetCFG(request, out response);

            sw.Stop();
            string Time = sw.ElapsedMilliseconds.ToString() + "ms";

            string Output = "";
            Output = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, Time, iProcRet, Output);

            return iProcRet;
        }

        /// <summary>
        /// Fetches payment settings through DoGetWXpayConfig and returns them packed into response
        /// fields, without any signed request to WeChat.
        /// </summary>
        private static int DoPosPay_GetCFG(PosO2ORequest request, out PosO2OResponse response)
        {
            #region 变量
            string Log = "[微信]<获取支付平台的配置>";





            response = new PosO2OResponse();

            #endregion

            CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<2.1.1.1>");


            try
            {

                // payCFG stays 0 and is passed as the config selector.
                int payCFG = 0;
                string errMsg = "";
                //从微信支付平台拿支付所需配置
                MobilePayConfig rMobilePayConfig = new MobilePayConfig();


                // Any non-zero result returns -1 with errMsg appended to the failure message.
                if (CommonUtils.DoGetWXpayConfig(request.Req_Work.PosId, request.Req_Base.LogPath, payCFG, out rMobilePayConfig, out errMsg) != 0)
                {
                    response.ReturnMsg = "微信取连接配置失败" + errMsg;
                    CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.1> 错误:" + response.ReturnMsg);

                    return -1;
                }

                response.ReturnMsg = "获取微信配置成功";


                response.ActTotalFee = 0;





                response.CouponFee = 0;
                response.CouponFee_Shop = 0;
                response.OutRefundNo = "";
                response.RefundId = "";

                response.UserId = rMobilePayConfig.log;

                // The settings are packed into one pipe-separated string. With key "k", merchant
                // "m", seller "s" and subject "t" it reads "KEY=k|MERID=m|SELLER=s|SUBJECT=t".
                response.OutRefundNo = "KEY=" + rMobilePayConfig.key + "|MERID=" + rMobilePayConfig.merchant + "|SELLER=" + rMobilePayConfig.seller + "|SUBJECT=" + rMobilePayConfig.subject;
                // QrString carries the configured url, not a payment code.
                response.QrString = rMobilePayConfig.url;
                response.TradeState = "";
                response.TransactionId = "";
                // UserId is assigned twice, and this later empty value is the one returned.
                response.UserId = "";

                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<3.1> 操作成功 :");

                return 0;
            }
            catch (Exception ep)
            {
                response.ReturnMsg = "异常:" + ep.Message;
                CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, request.Req_Work.PosId, request.Req_Base.LogPath, Log + "<4.5> 错误:" + response.ReturnMsg);

                return -1;
            }


        }



        #endregion
    }
}
