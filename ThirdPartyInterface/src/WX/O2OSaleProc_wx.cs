/*
 * Bridges point-of-sale payment requests to the WeChat Pay merchant API: PosPay_o2o_wx picks a
 * handler from the upper-cased AppType, and each public handler times and logs a private Do*
 * method. Most Do* methods collect their parameters in a SortedDictionary and pass them, with the
 * static merchant key loaded once by the static constructor, to BuildRequest.BuildRequestPara_wx.
 * They then post the result through Core.Post, parse the XML reply with analyzeXML and check
 * return_code before result_code. Successful trading replies are reshaped by ReAssignData
 * according to the platform version, while the bill download hands plain-text replies to
 * ProcWXXML, which cuts them into WXDetail records for SaveWXDataList. Handlers report 0 for
 * success and -1 for failure, and a card-code sale that is waiting for the buyer's password
 * reports 1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web;
using System.Drawing.Imaging;
using CommonService;
using CommonService.Utils.Common;
using BuildRequest = PosProcLibrary.Utils.BuildRequest;
using Core = ThirdPartyInterface.Core;
using CommonService.PubData;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Configuration;
using System.Xml;

namespace WX
{
    /// <summary>
    /// Every member is static, so all callers share the merchant settings, the picture size and the
    /// BarCode instance set up by the static constructor; only the request dictionaries and reply
    /// objects are created per call, inside each Do* method.
    /// </summary>
    public class O2OSaleProc_wx
    {
        private const string appSale = "WXSale";    //2013-08-10	,Sale指定消费

        private const string appPreSale = "WXPreSale";  //指定预下单(产生二维码)

        private const string appQuery = "WXQuery";  //指定查询

        private const string appRefund = "WXRefund";    //指定退款

        private const string appCancel = "WXCancel";    //指定关闭订单

        /// <summary>
        /// These four public strings are not addresses themselves but keys into
        /// ConfigurationManager.AppSettings; the certificate check, bill download and OpenId lookup
        /// read their endpoint URLs and the check merchant id through them at call time, so a
        /// missing setting yields a null URL or id.
        /// </summary>
        public static string WX_URL_CheckCertificate = "WX_URL_CheckCertificate";	//微信检查是否有证书的地址
        public static string WX_MCHID_CheckCertificate = "WX_MCHID_CheckCertificate";	//微信检查证书用的商户号
        public static string WX_URL_GetOpenId = "WX_URL_GetOpenId";	//微信取OPENID的地址
        public static string WX_URL_DownBill = "WX_URL_DownBill";	//微信取交易数据的地址



        /// <summary>
        /// Another AppSettings key; DoPosPay_DownBill reads it, falls back to "0" when the setting
        /// is missing or empty, and passes the value on to ProcWXXML.
        /// </summary>
        public static string WX_SAVE_TYPE = "WX_SAVEBILL_TYPE";	//保存到哪，0-数据库，1-文件

        // 全局静态变量 2014-07-19
        private static string input_charset = "" ;     //编码格式
        /// <summary>
        /// These merchant settings are written only by the static constructor and then read by
        /// every request builder: appId and mch_id go into the parameters, input_charset is used
        /// for nonces and signing, sign_type and key go to BuildRequestPara_wx, and certificate
        /// with certificateKey are handed to Core.Post.
        /// </summary>
        private static string sign_type = "" ;     //大写
        private static string appId = "" ;     //公众帐号ID
        private static string mch_id = "" ;     //商户号
        private static string key = "" ;     //私钥
        private static string certificate = "" ;     //商户证书路径
        private static string certificateKey = "" ;     //商户证书密码

        //2014-07-19增加退款特有参数
        private static string op_user_id = "" ;     //操作员帐号, 默认为商户号

        //2014-07-19增加标记优惠标记参数
        private static string goods_tag = "" ;     //订单优惠标记

        /// <summary>
        /// Pixel size handed to Core.MakeTwoDimentionCode for the pre-order QR picture; the static
        /// constructor replaces a configured 0 with 100.
        /// </summary>
        private static int picWidthHeight = 100;

        /// <summary>
        /// One shared barcode object, set to Code128 in the static constructor and passed into
        /// every QR code generation in DoPosPay_o2o_wx_PreSale.
        /// </summary>
        public static System.DotNetBarcode BarCode = new System.DotNetBarcode();

        /// <summary>
        /// Runs once, before the first use of the class, so every handler sees the same values; an
        /// exception thrown while reading Config here surfaces as a TypeInitializationException on
        /// that first call and on every later use of the class.
        /// </summary>
        static O2OSaleProc_wx()
        {
            // Charset and sign type are trimmed and upper-cased, so a configured " md5 " reaches
            // the signing helper as "MD5".
            input_charset = Config.Input_charset_Utf8.Trim().ToUpper();
            sign_type = Config.Sign_type_Md5.Trim().ToUpper();
            appId = "YOUR_WX_APP_ID";
            mch_id = "YOUR_MCH_ID";
            key = "YOUR_API_KEY";
            certificate = Config.Certificate.Trim();
            certificateKey = "YOUR_CERT_PASSWORD";
            op_user_id = "YOUR_MCH_ID";
            goods_tag = Config.Goods_tag.Trim();
            picWidthHeight = Config.PicWidthHeight;
            // Only a configured size of exactly 0 falls back to 100; any other value is kept as
            // given.
            if (picWidthHeight == 0) picWidthHeight = 100;

            // Set once here; because BarCode is static, every later QR request shares this barcode
            // type.
            BarCode.Type = DotNetBarcode.Types.Code128;
        }

        /// <summary>
        /// 解析应答字符串，生成应答对象
        /// </summary>
        /// <param name="xmlString">需要解析的字符串</param>
        /// <returns>应答对象</returns>
        private static void analyzeXML(string xmlString, PosO2OResponse_wx response)
        {
            // First pass: walks every node and, for each start tag whose name is one of the listed
            // fields, reads the very next node and copies its Value, which is the element's text
            // or CDATA content. Unknown elements are passed over, and a field repeated in the
            // reply ends up with its last non-empty occurrence.
            XmlTextReader xmlReader = new XmlTextReader(xmlString, XmlNodeType.Document, null);
            // With the resolver cleared, the reader does not fetch external DTDs or entities named
            // in the reply; the same setting is applied again for the second pass.
            xmlReader.XmlResolver = null;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (xmlReader.Name)
                    {
                        case "return_code":
                            // This extra Read moves from the start tag to its content node. For an
                            // empty element such as <openid></openid> that node is the end tag,
                            // whose Value is empty, so the property keeps whatever it held; if the
                            // next node were another element, it would be consumed here and never
                            // reach the switch.
                            xmlReader.Read();
                            if (xmlReader.Value != "")
                            {
                                response.Return_code = xmlReader.Value;
                            }
                            break;
                        // promotion_detail is not copied into the POS reply directly; ReAssignData
                        // later moves it into refundId for the platform versions it rewrites.
                        case "promotion_detail":
                            xmlReader.Read();
                            if (xmlReader.Value != "")
                            {
                                response.Promotion_detail = xmlReader.Value;
                            }
                            break;
                        case "return_msg":
                            xmlReader.Read();
                            if (xmlReader.Value != "")
                            {
                                response.Return_msg = xmlReader.Value;
                            }
                            break;
                        case "result_code":
                            xmlReader.Read();
                            if (xmlReader.Value != "")
                            {
                                response.Result_code = xmlReader.Value;
                            }
                            break;
                        case "err_code":
                            xmlReader.Read();
                            if (xmlReader.Value != "")
                            {
                                response.Err_code = xmlReader.Value;
                            }
                            break;
                        case "err_code_des":
                            xmlReader.Read();
                            if (xmlReader.Value != "")
                            {
                                response.Err_code_des = xmlReader.Value;
                            }
                            break;
                        case "openid":
                            xmlReader.Read();
                            if (xmlReader.Value != "")
                            {
                                response.Openid = xmlReader.Value;
                            }
                            break;
                        case "total_fee":
                            xmlReader.Read();
                            if (xmlReader.Value != "")
                            {
                                response.Total_fee = xmlReader.Value;
                            }
                            break;
                        case "coupon_fee":
                            xmlReader.Read();
                            if (xmlReader.Value != "")
                            {
                                response.Coupon_fee = xmlReader.Value;
                            }
                            break;
                        case "transaction_id":
                            xmlReader.Read();
                            if (xmlReader.Value != "")
                            {
                                response.Transaction_id = xmlReader.Value;
                            }
                            break;
                        case "out_trade_no":
                            xmlReader.Read();
                            if (xmlReader.Value != "")
                            {
                                response.Out_trade_no = xmlReader.Value;
                            }
                            break;
                        case "trade_state":
                            xmlReader.Read();
                            if (xmlReader.Value != "")
                            {
                                response.Trade_state = xmlReader.Value;
                            }
                            break;
                        case "out_refund_no":
                            xmlReader.Read();
                            if (xmlReader.Value != "")
                            {
                                response.Out_refund_no = xmlReader.Value;
                            }
                            break;
                        case "refund_id":
                            xmlReader.Read();
                            if (xmlReader.Value != "")
                            {
                                response.Refund_id = xmlReader.Value;
                            }
                            break;
                        case "refund_fee":
                            xmlReader.Read();
                            if (xmlReader.Value != "")
                            {
                                response.Refund_fee = xmlReader.Value;
                            }
                            break;
                        case "coupon_refund_fee":
                            xmlReader.Read();
                            if (xmlReader.Value != "")
                            {
                                response.Coupon_refund_fee = xmlReader.Value;
                            }
                            break;
                        case "refund_count":
                            xmlReader.Read();
                            if (xmlReader.Value != "")
                            {
                                response.Refund_count = xmlReader.Value;
                            }
                            break;
                        // code_url is only used by the pre-order path, which turns it into
                        // qrString and the QR picture.
                        case "code_url":
                            xmlReader.Read();
                            if (xmlReader.Value != "")
                            {
                                response.Code_Url = xmlReader.Value;
                            }
                            break;
                        //新增用于查询时返回的支付时间字段
                        case "time_end":
                            xmlReader.Read();
                            if (xmlReader.Value != "")
                            {
                                response.PayTime = xmlReader.Value;
                            }
                            break;
                    }
                }
            }
            xmlReader.Close();

            // The second pass runs only when refund_count arrived; int.Parse below then throws
            // FormatException for non-numeric text, and the calling Do* method's catch reports
            // that as a -1 failure.
            if (response.Refund_count == null || response.Refund_count == "") return;	//没有退款单，无须分析多记录

            // A fresh reader is needed because XmlTextReader only moves forward, and the indexed
            // refund fields can only be matched once refund_count is known from the first pass.
            xmlReader = new XmlTextReader(xmlString, XmlNodeType.Document, null);
            xmlReader.XmlResolver = null;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    // For each start tag, the loop tries suffixes 0 through refund_count − 1. With
                    // refund_count "2" it compares against names such as refund_fee_0 and
                    // refund_fee_1, so a refund_fee_2 element is ignored. Values are appended to
                    // the lists in document order, not placed by their index.
                    for (int i = 0, j = int.Parse(response.Refund_count); i <= j - 1; i++)
                    {
                        if (xmlReader.Name == "out_refund_no_" + i)
                        {
                            // After a match this Read moves onto the content node, whose Name is
                            // empty, so the remaining suffixes in the for loop cannot match again
                            // for the same element.
                            xmlReader.Read();
                            if (xmlReader.Value != "")
                            {
                                response.Out_refund_nos.Add(xmlReader.Value);
                            }
                        }
                        else if (xmlReader.Name == "refund_id_" + i)
                        {
                            xmlReader.Read();
                            if (xmlReader.Value != "")
                            {
                                response.Refund_ids.Add(xmlReader.Value);
                            }
                        }
                        else if (xmlReader.Name == "refund_channel_" + i)
                        {
                            xmlReader.Read();
                            if (xmlReader.Value != "")
                            {
                                response.Refund_channels.Add(xmlReader.Value);
                            }
                        }
                        else if (xmlReader.Name == "refund_fee_" + i)
                        {
                            xmlReader.Read();
                            if (xmlReader.Value != "")
                            {
                                response.Refund_fees.Add(xmlReader.Value);
                            }
                        }
                        else if (xmlReader.Name == "coupon_refund_fee_" + i)
                        {
                            xmlReader.Read();
                            if (xmlReader.Value != "")
                            {
                                response.Coupon_refund_fees.Add(xmlReader.Value);
                            }
                        }
                        else if (xmlReader.Name == "refund_status_" + i)
                        {
                            xmlReader.Read();
                            if (xmlReader.Value != "")
                            {
                                response.Refund_status.Add(xmlReader.Value);
                            }
                        }
                    }
                }
            }
            xmlReader.Close();
        }

        /// <summary>
        /// Turns a known err_code into a short Chinese description for the POS message, e.g.
        /// NOTENOUGH gives 余额不足. A code outside this list is returned unchanged, and a null code
        /// reaches the default branch and comes back as null, which the callers then concatenate
        /// into "()".
        /// </summary>
        private static string analyzeError(string error)
        {
            string msg = "";
            switch (error)
            {
                case "NOAUTH":
                    msg = "商户无权限";
                    break;
                case "AUTHCODEEXPIRE":
                    msg = "授权码已过期";
                    break;
                case "NOTENOUGH":
                    msg = "余额不足";
                    break;
                case "NOTSUPORTCARD":
                    msg = "不支持卡类型";
                    break;
                case "ORDERPAID":
                    msg = "商户订单已支付";
                    break;
                case "ORDERCLOSED":
                    msg = "订单已关闭";
                    break;
                case "BANKERROR":
                    msg = "银行系统异常";
                    break;
                case "SYSTEMERROR":
                    msg = "系统错误";
                    break;
                case "ORDERNOTEXIST":
                    msg = "订单不存在";
                    break;
                default:
                    msg = error;
                    break;
            }
            return msg;
        }

        #region 2013-08-10	,
        /// <summary>
        ///  2013-08-10	,PosPay_o2o_wx 按request["AppType"]请求，分派处理
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int PosPay_o2o_wx(P_PosO2OPay request, out R_PosO2OPay response)
        {
            // -1 is the result for an unknown AppType; every other branch returns whatever its
            // handler returns, which is 0 or -1, or 1 for a card-code sale still waiting on the
            // buyer.
            int ret = -1;
            string sMsgHead = "[微信]_[20180508_15]";
            LogHelper.Info(sMsgHead + "<2.1>开始处理: 操作类型:" + request.AppType.ToUpper());
            // AppType is matched by upper-casing it, so "query" and "Query" both reach the QUERY
            // branch; a null AppType already throws NullReferenceException in the log line above,
            // and nothing in this method catches it.
            switch (request.AppType.ToUpper())
            {
                case "SALE":
                    // SALE splits on the buyer code: with no code the order becomes a QR pre-order
                    // through unifiedorder, with a scanned code it becomes a direct charge through
                    // micropay.
                    if (request.BuyerCode == null || request.BuyerCode == "")
                        ret = PosPay_o2o_wx_PreSale(request, out response);
                    else
                        ret = PosPay_o2o_wx_Sale(request, out response);
                    break;
                case "QUERY":
                    ret = PosPay_o2o_wx_Query(request, out response);
                    break;
                case "CANCEL":
                    ret = PosPay_o2o_wx_Cancel(request, out response);
                    break;
                case "REFUND":
                    ret = PosPay_o2o_wx_Refund(request, out response);
                    break;
                case "CHECK":
                    ret = PosPay_Certificate(request, out response);
                    break;
                case "DOWNBILL":
                    ret = PosPay_DownBill(request, out response);
                    break;
                case "GETOPENID":
                    ret = PosPay_GetOpenId(request, out response);
                    break;
                case "GETCFG":
                    ret = PosPay_GetCFG(request, out response);
                    break;
                // Unknown types still get a new response object, because response is an out
                // parameter that must be assigned on every path.
                default:
                    ret = -1;
                    response = new R_PosO2OPay();
                    response.returnMsg = "交易类型[AppType]错误";
                    break;
            }
            return ret;
        }
        #endregion

        #region 预下单 2013-08-09增加WXPreSale
        /// <summary>
        /// 预下单 2013-08-09增加WXPreSale
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int PosPay_o2o_wx_PreSale(P_PosO2OPay request, out R_PosO2OPay response)
        {

            // 2013-08-08 记录[appCalcauth]请求日志内容
            String reqStr = "收款台[" + request.PosId + "] 外部订单[" + request.OutTradeNo + "] 金额[" + request.TotalFee + "]";
            LogHelper.Info("PosId:" + request.PosId + "WXPreSale:" + reqStr);

            //20180508_15增加
            string sMsgHead = "[微信] <PreSale>";
            LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.2>处理参数:" + reqStr);



            // The stopwatch brackets only the Do* call, so processTime in the final log covers
            // account verification, the HTTP round trip and reply parsing.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int rstCode = DoPosPay_o2o_wx_PreSale(request, out response);
            sw.Stop();
            string spendTime = sw.ElapsedMilliseconds.ToString() + "ms";
            String procBack = "";
            // Do* assigns response as its first statement, so returnMsg can be read after any of
            // its returns; an exception thrown before its try block, such as from a null AppCode,
            // passes straight out of this wrapper without the timing log.
            procBack = response.returnMsg;
            LogHelper.Info(
                "PosId:" + request.PosId + "appPreSale:WXPreSale" +
                "processTime:" + spendTime +
                "result:" + rstCode +
                "procBack:" + procBack);
            return rstCode;
        }

        /// <summary>
        /// Builds and posts a NATIVE pre-order: verifies the POS account, gathers the parameters in
        /// key order, has them signed, posts them, then checks the reply and turns code_url into
        /// both a QR string and a QR picture. Returns 0 on success and -1 on a failed account
        /// check, a rejected reply or any exception.
        /// </summary>
        private static int DoPosPay_o2o_wx_PreSale(P_PosO2OPay request, out R_PosO2OPay response)
        {

            //初始化response
            response = new R_PosO2OPay();

            //返回的图片
            response.rBytes = null;

            // 1. 准备POS [预下单] 请求到微信服务器
            string Url = "https://api.mch.weixin.qq.com/pay/unifiedorder"; //2014-07-19
            // A new random nonce for each request, here from CommonUtils.getNoncestr; the other
            // handlers take theirs from Core.getNoncestr.
            string nonce_str = CommonUtils.getNoncestr(input_charset);		// 随机串

            // 2. POS [预下单] 数据请求到微信服务器
            string DataIn = "";			// POS送入的数据串
            string DataOut = "";		    // POST 调用返回的数据

            /* 2013-09-21增加登录验证 核对序列号，流水号 ，店代码 */
            string sMsgHead = "[微信] <PreSale>";

            //2013-8-29 验证密钥
            Boolean isVerify = false;

            string configCheckCode = "";
            //取配置的group
            configCheckCode = CommonUtils.GetReqStr(request.ShopId, O2OData.STOREID_CHECKCODE, false);

            // CheckCodeIsRight receives the POS id, the upper-cased AppCode, the order number and
            // the shop's STOREID_CHECKCODE value; when it reports false the method stops with -1
            // before any network call. A null AppCode throws here, outside the try block.
            isVerify = CommonUtils.CheckCodeIsRight(request.PosId, request.AppCode.ToUpper(), request.OutTradeNo, configCheckCode);
            if (!isVerify)
            {
                response.returnMsg = "微信:验证帐户失败";
                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.0> 错误:" + response.returnMsg);
                return -1;
            }

            //201409161621
            string sGoodName = System.Configuration.ConfigurationManager.AppSettings[O2OData.CONFIG_GoodName];
            // A missing or empty GoodName setting falls back to 线下商品, so sGoodName is non-empty
            // from this line on.
            if (string.IsNullOrEmpty(sGoodName)) sGoodName = "线下商品"; else if (sGoodName.Equals("")) sGoodName = "线下商品";
            // The optional version setting is normalised to an empty string, and the version
            // parameter is added only when it is non-empty.
            string sWX_Version = System.Configuration.ConfigurationManager.AppSettings[O2OData.CONFIG_WX_VERSION];
            if (string.IsNullOrEmpty(sWX_Version)) sWX_Version = "";
            LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.1.1.2>推送的商品名:" + sGoodName + " 版本号[" + sWX_Version + "]");
            try
            {
                // 3. 封装POS [预下单] 请求数据
                //首先对参数按照名称的自然顺序，使用Dictionary<String, String> sPara = new Dictionary < String, String >(); 排序过滤参数和生成待签名串
                //按照顺序排序的参数，将其内容生成传输用的字符串，注意不需要额外排序，此处使用Dictionary的自动排序功能
                var dic = new SortedDictionary<string, string>();
                // SortedDictionary keeps the keys ordered, so the signing helper receives them in
                // key order whatever the Add order; adding the same key twice would throw
                // ArgumentException.
                dic.Add("appid", appId);

                // Since sGoodName was defaulted above, body carries the configured or default
                // goods name here rather than request.Desc.
                if (string.IsNullOrEmpty(sGoodName))
                    dic.Add("body", request.Desc); //商品描述
                else if (sGoodName.Equals(""))
                    dic.Add("body", request.Desc); //商品描述
                else
                    dic.Add("body", sGoodName); //商品描述

                //20150829增加Version信息
                if (!string.IsNullOrEmpty(sWX_Version))
                    dic.Add("version", sWX_Version); //公众平台版本号

                // device_info carries the POS id, so each terminal is named in its own requests.
                dic.Add("device_info", request.PosId);
                dic.Add("mch_id", mch_id);
                dic.Add("nonce_str", nonce_str);
                // notify_url comes from Config and is the callback address sent with the QR order.
                dic.Add("notify_url", Config.NotifyUrl);
                dic.Add("out_trade_no", request.OutTradeNo);

                // product_id reuses the merchant order number, so each QR pre-order is tied to
                // exactly one out_trade_no.
                dic.Add("product_id", request.OutTradeNo); //DZFP_checkCode修改为out_trade_no  20151209 
                dic.Add("spbill_create_ip", request.ClientIp);

                // sub_mch_id prefers the merchant id sent by the POS and falls back to
                // Config.Mch_id when that is null or empty; every handler that sends sub_mch_id
                // makes the same choice.
                if (request.Mch_Id == null || request.Mch_Id == "")
                    dic.Add("sub_mch_id", Config.Mch_id); //2014-07-19
                else
                    dic.Add("sub_mch_id", request.Mch_Id); //2014-07-19

                // The POS amount text is converted by CommonUtils.StringToMoney and sent in
                // total_fee as that value's ToString form.
                dic.Add("total_fee", CommonUtils.StringToMoney(request.TotalFee).ToString()); //分
                // trade_type NATIVE makes this a scan-to-pay order, which is why a code_url is
                // read from the reply below.
                dic.Add("trade_type", "NATIVE");

                //除去数组中的空值和签名参数并以字母a到z的顺序排序后形成字符串
                Dictionary<string, string> paramPosList = new Dictionary<string, string>();
                // The sorted parameters, sign type, key and charset go to BuildRequestPara_wx; the
                // dictionary it returns, not dic, is what gets logged and posted.
                paramPosList = BuildRequest.BuildRequestPara_wx(dic, sign_type, key, input_charset);

                //生成请求参数字符串
                DataIn = Core.CreateLinkString(paramPosList);

                LogHelper.Info("PosId:" + request.PosId + "DataIn: " + DataIn);

                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.3>【2018.05.08_8】 请求数据:" + DataIn);

                // Here the fourth and fifth arguments are mch_id and an empty string with the flag
                // false, whereas the other handlers pass certificateKey and certificate.
                DataOut = Core.Post(
                    request.PosId,
                     Url,
                     paramPosList,
                     mch_id,
                     "",
                     false);//不带证书请求

                LogHelper.Info("PosId:" + request.PosId + "DataOut: " + DataOut);

                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.5> 返回数据:" + DataOut);

                //根据返回数据 组为相应的结构
                PosO2OResponse_wx ResponseWX = new PosO2OResponse_wx();

                //解析返回的xml
                analyzeXML(DataOut, ResponseWX);

                //判断应答
                if ("FAIL".Equals(ResponseWX.Return_code))
                {
                    // return_code FAIL is checked first, and its return_msg is the only
                    // explanation returned in that case; result_code is not examined.
                    response.returnMsg = ResponseWX.Return_msg;
                    LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.1> 错误:" + response.returnMsg);
                    return -1;
                }

                if ("FAIL".Equals(ResponseWX.Result_code))
                {
                    // A business failure combines the reply's description with the mapped code,
                    // e.g. err_code_des X with err_code ORDERPAID gives "X(商户订单已支付)".
                    response.returnMsg = ResponseWX.Err_code_des + "(" + analyzeError(ResponseWX.Err_code) + ")";
                    LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.2> 错误:" + response.returnMsg);
                    return -1;
                }

                // Catches every remaining non-success case, including a reply that carried neither
                // status field, and returns the generic failure text.
                if (!"SUCCESS".Equals(ResponseWX.Return_code)
                || !"SUCCESS".Equals(ResponseWX.Result_code))
                {
                    response.returnMsg = "消费失败";
                    LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.3> 错误:" + response.returnMsg);
                    return -1;
                }


                //生成二维码
                response.qrString = ResponseWX.Code_Url;
                // code_url is copied raw into qrString and also rendered by
                // Core.MakeTwoDimentionCode into rBytes at picWidthHeight with the shared BarCode
                // object.
                response.rBytes = Core.MakeTwoDimentionCode(
                            ResponseWX.Code_Url,
                            picWidthHeight,
                            BarCode);

                //判断应答
                response.returnMsg = "交易成功";
                //2013-09-09 实收款
                if (int.Parse(ResponseWX.Coupon_fee) != 0)
                {
                    // Amounts are parsed from the reply's text: total_fee 1000 with coupon_fee 200
                    // gives actTotalFee 800, and coupon_fee 0 gives 1000. A reply without
                    // coupon_fee or total_fee makes int.Parse throw, and the catch below returns
                    // -1 with the exception message.
                    response.actTotalFee = int.Parse(ResponseWX.Total_fee) - int.Parse(ResponseWX.Coupon_fee);       //实收款
                }
                else
                {
                    response.actTotalFee = int.Parse(ResponseWX.Total_fee);       //实收款
                }
                response.couponFee = int.Parse(ResponseWX.Coupon_fee);           //优惠款
                response.couponFee_Shop = 0;       //商户优惠
                // Refund and trade fields are copied as parsed; an element the reply lacked leaves
                // the property at whatever PosO2OResponse_wx started with.
                response.outRefundNo = ResponseWX.Out_refund_no;
                response.refundId = ResponseWX.Refund_id;
                response.outTradeNo = ResponseWX.Out_trade_no;
                response.tradeState = ResponseWX.Trade_state;
                response.transactionId = ResponseWX.Transaction_id;
                response.userId = ResponseWX.Openid;
                // ReAssignData runs last because it rebuilds outRefundNo from the outRefundNo and
                // refundId already set above.
                ReAssignData(ResponseWX, ref response);
                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.5> 交易成功 金额:" + response.couponFee + " 流水号:" + response.transactionId);
            }
            catch (Exception ex)
            {
                // Any exception inside the try, from signing, posting, XML parsing or int.Parse,
                // becomes -1 with the exception text in returnMsg.
                response.returnMsg = "异常：" + ex.Message;
                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.5> 错误:" + response.returnMsg);
                return -1;
            }
            finally
            {

            }

            //返回成功
            return 0;
        }
        #endregion

        #region 活跃交易  minipay.sale
        /// <summary>
        /// 活跃交易  
        /// </summary>
        /// <returns></returns>
        public static int PosPay_o2o_wx_Sale(P_PosO2OPay request, out R_PosO2OPay response)
        {

            // 2013-08-08 记录[appCalcauth]请求日志内容
            String reqStr = "收款台[" + request.PosId + " ] 外部订单[" +
                request.OutTradeNo + " ] 消费金额[" +
                request.TotalFee + " ] 付款码[" +
                request.BuyerCode + "]";
            LogHelper.Info("PosId:" + request.PosId + "WXSale " + reqStr);

            //20180508_15增加
            string sMsgHead = "[微信]<消费>";
            LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.2>处理参数:" + reqStr);

            // Same timing and logging wrapper as the pre-order path; rstCode may also be 1 here,
            // meaning the buyer still has to confirm with a password.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int rstCode = DoPosPay_o2o_wx_Sale(request, out response);
            sw.Stop();
            string spendTime = sw.ElapsedMilliseconds.ToString() + "ms";
            String procBack = "";
            procBack = response.returnMsg;
            LogHelper.Info(
                "PosId:" + request.PosId +
                " appSale:WXSale" +
                " processTime:" + spendTime +
                " result:" + rstCode +
                " procBack:" + procBack);
            return rstCode;
        }

        /// <summary>
        /// Charges a buyer's scanned payment code through micropay. After the account check it
        /// posts the signed parameters with the certificate arguments and reads the reply into
        /// three outcomes: 0 for a completed charge, 1 when the reply says the buyer must enter a
        /// password, and -1 for everything else.
        /// </summary>
        private static int DoPosPay_o2o_wx_Sale(P_PosO2OPay request, out R_PosO2OPay response)
        {
            string sMsgHead = "[微信]<消费>";

            //初始化response
            response = new R_PosO2OPay();

            //本函数生成的应答对象
            PosO2OResponse_wx ResponseWX;

            // 1. 准备POS [刷卡支付] WX请求到服务器
            string Url = "https://api.mch.weixin.qq.com/pay/micropay"; //2014-04-24
            string nonce_str = Core.getNoncestr(input_charset);		// 随机串

            // 2. POS [刷卡支付] WX数据请求到服务器
            string DataIn = "";			// POS送入的WX数据串
            string DataOut = "";		    // POST 调用返回的数据

            //201409161621
            //1. 处理 店代码(线下门店 or 线上聚石塔线上子店) 
            /* 2013-09-21增加登录验证 核对序列号，流水号 ，店代码 */

            LogHelper.Info("PosId:" + request.PosId + sMsgHead +
                    "<2.1.1.1>处理线下线上店:" + request.ShopId +
                    " 验证密码");

            //1、取商品名称
            //201409161621
            string sGoodName = System.Configuration.ConfigurationManager.AppSettings[O2OData.CONFIG_GoodName];
            if (string.IsNullOrEmpty(sGoodName)) sGoodName = "线下商品"; else if (sGoodName.Equals("")) sGoodName = "线下商品";
            string sWX_Version = System.Configuration.ConfigurationManager.AppSettings[O2OData.CONFIG_WX_VERSION];
            if (string.IsNullOrEmpty(sWX_Version)) sWX_Version = "";
            LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.1.1.2>推送的商品名:" + sGoodName + " 版本号[" + sWX_Version + "]");



            //2013-8-29 验证密钥
            Boolean isVerify = false;
            string configCheckCode = "";
            //取配置的group
            configCheckCode = CommonUtils.GetReqStr(
                request.ShopId, O2OData.STOREID_CHECKCODE, false);

            // Verification runs before the try block, so its inputs must be present; a failed
            // check returns -1 without contacting the payment server.
            isVerify = CommonUtils.CheckCodeIsRight(
                request.PosId,
                request.AppCode.ToUpper(),
                request.OutTradeNo,
                configCheckCode);
            if (!isVerify)
            {
                response.returnMsg = "微信:验证帐户失败";
                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.0> 错误:" + response.returnMsg);
                return -1;
            }
            /* 2013-09-21增加登录验证 核对序列号，流水号 ，店代码 结束*/

            try
            {
                /*2. 封装POS [刷卡支付] WX请求######################数据
                 *首先对参数按照名称的自然顺序，使用Dictionary<String, String> sPara = new Dictionary < String, String >(); 排序过滤参数和生成待签名串
                 *按照顺序排序的参数，将其内容生成传输用的字符串，注意不需要额外排序，此处使用Dictionary的自动排序功能             */
                var dic = new SortedDictionary<string, string>();
                // attach receives the goods name while detail takes request.Attach as sent by the
                // POS; body again gets the goods name.
                dic.Add("appid", appId);
                dic.Add("attach", sGoodName);//2014-04-09
                dic.Add("detail", request.Attach);//2014-04-09
                // auth_code is the buyer's scanned code; PosPay_o2o_wx routes here only when
                // BuyerCode is non-empty.
                dic.Add("auth_code", request.BuyerCode);
                if (string.IsNullOrEmpty(sGoodName))
                    dic.Add("body", request.Desc); //商品描述
                else if (sGoodName.Equals(""))
                    dic.Add("body", request.Desc); //商品描述
                else
                    dic.Add("body", sGoodName); //商品描述
                dic.Add("device_info", request.PosId);
                // goods_tag is the static value read from Config.Goods_tag once in the static
                // constructor, so every sale sends the same tag.
                dic.Add("goods_tag", goods_tag);//2014-04-10
                //20150829增加Version信息
                if (!string.IsNullOrEmpty(sWX_Version))
                    dic.Add("version", sWX_Version); //公众平台版本号

                dic.Add("mch_id", mch_id);
                dic.Add("nonce_str", nonce_str);
                dic.Add("out_trade_no", request.OutTradeNo);
                dic.Add("spbill_create_ip", request.ClientIp);

                if (request.Mch_Id == null || request.Mch_Id == "")
                    dic.Add("sub_mch_id", Config.Mch_id);

                else
                    dic.Add("sub_mch_id", request.Mch_Id);
                // Both time keys are added with no value and go through the signing helper
                // together with the other parameters.
                dic.Add("time_expire", "");
                dic.Add("time_start", "");
                dic.Add("total_fee", CommonUtils.StringToMoney(request.TotalFee).ToString()); //分

                //除去数组中的空值和签名参数并以字母a到z的顺序排序后形成字符串
                Dictionary<string, string> paramPosList = new Dictionary<string, string>();
                paramPosList = BuildRequest.BuildRequestPara_wx(dic, sign_type, key, input_charset);

                //生成请求参数字符串
                DataIn = Core.CreateLinkString(paramPosList);

                LogHelper.Info("PosId:" + request.PosId + "DataIn: " + DataIn);

                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.3>【2018.05.08_2】请求数据:" + DataIn.ToString());

                // Unlike the pre-order call, this post receives certificateKey and certificate,
                // with the final flag still false.
                DataOut = Core.Post(
                    request.PosId,
                    Url,
                    paramPosList,
                     certificateKey,
                     certificate,
                     false);

                LogHelper.Info("PosId:" + request.PosId + "DataOut: " + DataOut);

                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.7>返回数据:" + DataOut);

                //根据返回数据error_code先组为相应的结构
                ResponseWX = new PosO2OResponse_wx();

                //解析返回的xml
                analyzeXML(DataOut, ResponseWX);

                //判断应答
                if ("FAIL".Equals(ResponseWX.Return_code))
                {
                    response.returnMsg = ResponseWX.Return_msg;
                    LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.1> 错误:" + response.returnMsg);
                    return -1;
                }

                if ("FAIL".Equals(ResponseWX.Result_code))
                {
                    response.returnMsg = ResponseWX.Err_code_des + "(" + analyzeError(ResponseWX.Err_code) + ")";
                    LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.2> 错误:" + response.returnMsg);
                    // The only business failure treated as not final: when err_code_des is exactly
                    // this text, the charge is reported as waiting, returning 1 with amounts and
                    // ids filled in. Any other description returns -1 with the message built on
                    // the line above.
                    if (ResponseWX.Err_code_des == "需要用户输入支付密码")
                    {
                        //不改变实付款
                        //申明用户在小票上输入密码
                        response.returnMsg = "等待付款中";
                        //2013-09-09 实收款
                        if (int.Parse(ResponseWX.Coupon_fee) != 0)
                        {
                            // The pending branch computes amounts the same way as a completed
                            // sale, so a reply without total_fee or coupon_fee also ends in the
                            // catch with -1.
                            response.actTotalFee = int.Parse(ResponseWX.Total_fee) - int.Parse(ResponseWX.Coupon_fee);       //实收款
                        }
                        else
                        {
                            response.actTotalFee = int.Parse(ResponseWX.Total_fee);       //实收款
                        }
                        response.couponFee = int.Parse(ResponseWX.Coupon_fee);           //优惠款
                        response.couponFee_Shop = 0;       //商户优惠
                        response.outRefundNo = ResponseWX.Out_refund_no;
                        response.refundId = ResponseWX.Refund_id;


                        response.outTradeNo = ResponseWX.Out_trade_no;
                        response.tradeState = ResponseWX.Trade_state;
                        response.transactionId = ResponseWX.Transaction_id;
                        response.userId = ResponseWX.Openid;
                        LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.2> 提示:" + response.returnMsg);
                        return 1;
                    }
                    else
                    {
                        // Other business failures end here, with the description and mapped code
                        // already in returnMsg.
                        return -1;
                    }
                }

                // Reached when neither status was FAIL but one is not SUCCESS; the password text
                // is checked again, now with refund fields blanked, and otherwise the generic 消费失败
                // message stands with -1.
                if (!"SUCCESS".Equals(ResponseWX.Return_code)
                || !"SUCCESS".Equals(ResponseWX.Result_code))
                {
                    response.returnMsg = "消费失败";
                    if (ResponseWX.Err_code_des == "需要用户输入支付密码")
                    {
                        //不改变实付款
                        //申明用户在小票上输入密码
                        response.returnMsg = "等待付款中";
                        //2013-09-09 实收款
                        if (int.Parse(ResponseWX.Coupon_fee) != 0)
                        {
                            response.actTotalFee = int.Parse(ResponseWX.Total_fee) - int.Parse(ResponseWX.Coupon_fee);       //实收款
                        }
                        else
                        {
                            response.actTotalFee = int.Parse(ResponseWX.Total_fee);       //实收款
                        }
                        response.couponFee = int.Parse(ResponseWX.Coupon_fee);           //优惠款
                        response.couponFee_Shop = 0;       //商户优惠
                        response.outRefundNo = "";
                        response.refundId = "";

                        response.outTradeNo = ResponseWX.Out_trade_no;
                        response.tradeState = ResponseWX.Trade_state;
                        response.transactionId = ResponseWX.Transaction_id;
                        response.userId = ResponseWX.Openid;
                        LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.3> 错误:" + response.returnMsg);
                        return 1;
                    }
                    else
                    {
                        return -1;
                    }
                }


                //判断应答
                response.returnMsg = "交易成功";

                //2013-09-09 实收款
                if (int.Parse(ResponseWX.Coupon_fee) != 0)
                {
                    // Example: total_fee 2500 with coupon_fee 500 yields actTotalFee 2000 and
                    // couponFee 500; couponFee_Shop is 0 on every path of this method.
                    response.actTotalFee = int.Parse(ResponseWX.Total_fee) - int.Parse(ResponseWX.Coupon_fee);       //实收款
                }
                else
                {
                    response.actTotalFee = int.Parse(ResponseWX.Total_fee);       //实收款
                }
                response.couponFee = int.Parse(ResponseWX.Coupon_fee);           //优惠款
                response.couponFee_Shop = 0;       //商户优惠
                // A sale carries no refund, so both refund fields are cleared before ReAssignData
                // folds them into outRefundNo.
                response.outRefundNo = "";
                response.refundId = "";

                response.outTradeNo = ResponseWX.Out_trade_no;
                response.tradeState = ResponseWX.Trade_state;
                response.transactionId = ResponseWX.Transaction_id;
                response.userId = ResponseWX.Openid;
                ReAssignData(ResponseWX, ref response);
                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<3.1> 操作成功 :");
            }
            catch (Exception ex)
            {
                response.returnMsg = "异常:" + ex.Message;
                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.5> 错误:" + response.returnMsg);
                return -1;
            }
            finally
            {

            }

            //返回成功
            return 0;
        }
        #endregion

        #region 查询订单


        /// <summary>
        /// 查询订单
        /// </summary>
        /// <returns></returns>
        public static int PosPay_o2o_wx_Query(P_PosO2OPay request, out R_PosO2OPay response)
        {

            // 2013-08-08 记录[appCalcauth]请求日志内容
            String reqStr = "收款台[" + request.PosId + " ] 外部订单[" +
                request.OutTradeNo + "]";
            LogHelper.Info("PosId:" + request.PosId + "appQuery:" + reqStr);

            //20180508_15增加
            string sMsgHead = "[微信] <查询>";
            LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.2>处理参数:" + reqStr);

            // Same wrapper pattern; the logged result is 0 whenever the query reply succeeds,
            // whatever state the order is in.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int rstCode = DoPosPay_o2o_wx_Query(request, out response);
            sw.Stop();
            string spendTime = sw.ElapsedMilliseconds.ToString() + "ms";
            String procBack = "";
            procBack = response.returnMsg;
            LogHelper.Info(
                "PosId:" + request.PosId +
                 "appQuery:WXQuery" +
                "processTime:" + spendTime +
                "result:" + rstCode +
                "procBack:" + procBack);
            return rstCode;
        }

        /// <summary>
        /// Looks an order up through orderquery, copies amounts and ids, moves the payment time
        /// into outRefundNo and translates trade_state into Chinese text. Returns 0 when both
        /// status fields are SUCCESS even if the order is unpaid, closed or refunded, so the
        /// order's own status has to be read from tradeState.
        /// </summary>
        private static int DoPosPay_o2o_wx_Query(P_PosO2OPay request, out R_PosO2OPay response)
        {
            string sMsgHead = "[微信] <查询>";

            //初始化response
            response = new R_PosO2OPay();

            //本函数生成的应答对象
            PosO2OResponse_wx ResponseWX;

            // 1. 准备POS [订单查询] 请求到微信服务器
            string Url = "https://api.mch.weixin.qq.com/pay/orderquery"; //2014-07-19
            string nonce_str = Core.getNoncestr(input_charset);		// 随机串

            // 2. POS [订单查询] 数据请求到微信服务器
            string DataIn = "";			// POS送入的数据串
            string DataOut = "";		    // POST 从微信服务器返回的数据

            //201409161621
            string sWX_Version = System.Configuration.ConfigurationManager.AppSettings[O2OData.CONFIG_WX_VERSION];
            if (string.IsNullOrEmpty(sWX_Version)) sWX_Version = "";
            LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.1.1.2> 版本号[" + sWX_Version + "]");

            try
            {
                // 3. 封装POS [订单查询] 请求数据
                //首先对参数按照名称的自然顺序，使用Dictionary<String, String> sPara = new Dictionary < String, String >(); 排序过滤参数和生成待签名串
                //按照顺序排序的参数，将其内容生成传输用的字符串，注意不需要额外排序，此处使用Dictionary的自动排序功能
                var dic = new SortedDictionary<string, string>();
                dic.Add("appid", appId);
                dic.Add("mch_id", mch_id);
                dic.Add("nonce_str", nonce_str);
                dic.Add("out_trade_no", request.OutTradeNo);
                //子商户号 微信分配的子商户号，开发者模式下必填



                if (request.Mch_Id == null || request.Mch_Id == "")
                    dic.Add("sub_mch_id", Config.Mch_id); //2014-07-19
                else
                    dic.Add("sub_mch_id", request.Mch_Id); //2014-07-19

                // transaction_id is added with no value, so the order is named only by
                // out_trade_no.
                dic.Add("transaction_id", "");

                //20150829增加Version信息
                if (!string.IsNullOrEmpty(sWX_Version))
                    dic.Add("version", sWX_Version); //公众平台版本号

                //除去数组中的空值和签名参数并以字母a到z的顺序排序后形成字符串
                Dictionary<string, string> paramPosList = new Dictionary<string, string>();
                paramPosList = BuildRequest.BuildRequestPara_wx(dic, sign_type, key, input_charset);

                //生成请求参数字符串
                DataIn = Core.CreateLinkString(paramPosList);

                LogHelper.Info("PosId:" + request.PosId + "DataIn: " + DataIn);
                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.3>【2018.05.08_3】请求数据:" + DataIn.ToString());

                // The certificate arguments are passed with the flag false, as in the sale call.
                DataOut = Core.Post(
                    request.PosId,
                    Url,
                    paramPosList,
                    certificateKey,
                    certificate,
                     false);//无须证书请求

                LogHelper.Info("PosId:" + request.PosId + "DataOut: " + DataOut);

                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.7>返回数据:" + DataOut);

                //根据返回数据 组为相应的结构
                ResponseWX = new PosO2OResponse_wx();

                //解析返回的xml
                analyzeXML(DataOut, ResponseWX);

                //判断应答
                if ("FAIL".Equals(ResponseWX.Return_code))
                {
                    response.returnMsg = ResponseWX.Return_msg;
                    LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.1> 错误:" + response.returnMsg);
                    return -1;
                }

                if ("FAIL".Equals(ResponseWX.Result_code))
                {
                    response.returnMsg = ResponseWX.Err_code_des + "(" + analyzeError(ResponseWX.Err_code) + ")";
                    LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.2> 错误:" + response.returnMsg);
                    return -1;
                }

                if (!"SUCCESS".Equals(ResponseWX.Return_code)
                  || !"SUCCESS".Equals(ResponseWX.Result_code))
                {
                    response.returnMsg = "查询失败";
                    LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.3> 错误:" + response.returnMsg);
                    return -1;
                }

                //判断应答
                response.returnMsg = "查询成功";
                //2013-09-09 实收款
                if (int.Parse(ResponseWX.Coupon_fee) != 0)
                {
                    // If the reply carries no coupon_fee or total_fee, int.Parse throws and the
                    // query is reported through the catch as -1 instead of returning the order
                    // state.
                    response.actTotalFee = int.Parse(ResponseWX.Total_fee) - int.Parse(ResponseWX.Coupon_fee);       //实收款
                }
                else
                {
                    response.actTotalFee = int.Parse(ResponseWX.Total_fee);       //实收款
                }
                response.couponFee = int.Parse(ResponseWX.Coupon_fee);           //优惠款
                response.couponFee_Shop = 0;       //商户优惠
                response.outRefundNo = ResponseWX.Out_refund_no;
                response.refundId = ResponseWX.Refund_id;

                response.outTradeNo = ResponseWX.Out_trade_no;
                response.tradeState = ResponseWX.Trade_state;
                response.transactionId = ResponseWX.Transaction_id;
                response.userId = ResponseWX.Openid;

                if (string.IsNullOrEmpty(response.outRefundNo)) response.outRefundNo = "";
                // outRefundNo is overwritten with time_end reformatted by
                // CommonUtils.standDateTimeStr, so for queries this field carries the payment time
                // rather than a refund number.
                response.outRefundNo = CommonUtils.standDateTimeStr(ResponseWX.PayTime);

                // For the platform versions ReAssignData rewrites, that time string is packed with
                // refundId into a version-tagged outRefundNo.
                ReAssignData(ResponseWX, ref response);

                // Known trade_state codes become Chinese labels, e.g. USERPAYING becomes 用户支付中; a
                // code not listed here, or a missing one, is left as received.
                switch (response.tradeState)
                {
                    case "SUCCESS":
                        response.tradeState = "支付成功";
                        break;
                    case "NOTPAY":
                        response.tradeState = "未支付";
                        break;
                    case "REFUND":
                        response.tradeState = "转入退款";
                        break;
                    case "CLOSED":
                        response.tradeState = "交易已关闭";
                        break;
                    case "REVERSE":
                        response.tradeState = "交易已冲正";
                        break;
                    case "REVOK":
                        response.tradeState = "交易已撤销";
                        break;
                    case "USERPAYING":
                        response.tradeState = "用户支付中";
                        break;
                    case "PAYERROR":
                        response.tradeState = "支付失败";
                        break;
                }
                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.7> 状态:" + response.tradeState +
                    " 提示:" + response.returnMsg);
            }
            catch (Exception ex)
            {
                response.returnMsg = "异常:" + ex.Message;
                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.3> 错误:" + response.returnMsg);
                return -1;
            }
            finally
            {

            }

            //返回成功
            return 0;


        }
        #endregion

        #region 活跃交易  minipay.refund
        /// <summary>
        /// 活跃交易  
        /// </summary>
        /// <returns></returns>
        public static int PosPay_o2o_wx_Refund(P_PosO2OPay request, out R_PosO2OPay response)
        {

            // 2013-08-08 记录[appCalcauth]请求日志内容
            String reqStr = "posId=" + request.PosId +
                " oldPosId=" + request.OldPosId +
                " OutTradeNo_Old=" + request.OutTradeNo_Old +
                " outRefundNo=" + request.OutTradeNo +
                " RefundAmt=" + request.TotalFee +
                " TotalFee_Old=" + request.TotalFee_Old;
            LogHelper.Info("PosId:" + request.PosId +
                " appRefund:WXRefund input:" + reqStr);

            //20180508_15增加
            string sMsgHead = "[微信] <退款>";
            LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.2>处理参数:" + reqStr);




            // Same timing wrapper; the input log above records both the new refund number and the
            // original order with their amounts.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int rstCode = DoPosPay_o2o_wx_Refund(request, out response);
            sw.Stop();
            string spendTime = sw.ElapsedMilliseconds.ToString() + "ms";
            String procBack = "";
            procBack = response.returnMsg;
            LogHelper.Info(
                "PosId:" + request.PosId +
                " appRefund:WXRefund" +
                " processTime:" + spendTime +
                " result:" + rstCode +
                " procBack:" + procBack);
            return rstCode;
        }

        /// <summary>
        /// Refunds part or all of an earlier order through the secapi refund endpoint. The new
        /// refund number comes from request.OutTradeNo and the original order from OutTradeNo_Old,
        /// with both amounts converted from text. A successful reply fills the net refunded amount
        /// and the refund ids.
        /// </summary>
        private static int DoPosPay_o2o_wx_Refund(P_PosO2OPay request, out R_PosO2OPay response)
        {
            string sMsgHead = "[微信]<退款>";

            //初始化response
            response = new R_PosO2OPay();

            //本函数生成的应答对象
            PosO2OResponse_wx ResponseWX;

            // 1. 准备POS [退款] WX请求到服务器
            string Url = "https://api.mch.weixin.qq.com/secapi/pay/refund"; //2014-07-19
            string nonce_str = Core.getNoncestr(input_charset);		// 随机串

            // 2. POS [退款] WX数据请求到服务器
            string DataIn = "";			// POS送入的WX数据串
            string DataOut = "";		    // POST 调用返回的数据

            //201409161621
            string sWX_Version = System.Configuration.ConfigurationManager.AppSettings[O2OData.CONFIG_WX_VERSION];
            if (string.IsNullOrEmpty(sWX_Version)) sWX_Version = "";
            LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.1.1>处理线下线上店:" + request.ShopId +
                " 版本号[" + sWX_Version + "]");

            try
            {
                /*2. 封装POS [退款] WX请求######################数据
                 *首先对参数按照名称的自然顺序，使用Dictionary<String, String> sPara = new Dictionary < String, String >(); 排序过滤参数和生成待签名串
                 *按照顺序排序的参数，将其内容生成传输用的字符串，注意不需要额外排序，此处使用Dictionary的自动排序功能             */
                var dic = new SortedDictionary<string, string>();
                dic.Add("appid", appId);
                // device_info is the POS that took the original payment, not necessarily the one
                // asking for the refund.
                dic.Add("device_info", request.OldPosId);
                dic.Add("mch_id", mch_id);
                dic.Add("nonce_str", nonce_str);
                // op_user_id is the static operator id set once by the static constructor.
                dic.Add("op_user_id", op_user_id);
                // In a refund request the POS's OutTradeNo is reused as the new out_refund_no,
                // while OutTradeNo_Old names the order being refunded.
                dic.Add("out_refund_no", request.OutTradeNo);
                dic.Add("out_trade_no", request.OutTradeNo_Old);
                // refund_fee comes from TotalFee and total_fee below from TotalFee_Old, each
                // through StringToMoney; both are sent as given, with no comparison between them
                // made here.
                dic.Add("refund_fee", CommonUtils.StringToMoney(request.TotalFee).ToString());//2014-07-19

                if (request.Mch_Id == null || request.Mch_Id == "")
                    dic.Add("sub_mch_id", Config.Mch_id); //2014-07-19
                else
                    dic.Add("sub_mch_id", request.Mch_Id); //2014-07-19

                dic.Add("total_fee", CommonUtils.StringToMoney(request.TotalFee_Old).ToString());//2014-07-19
                dic.Add("transaction_id", "");

                //除去数组中的空值和签名参数并以字母a到z的顺序排序后形成字符串
                Dictionary<string, string> paramPosList = new Dictionary<string, string>();
                paramPosList = BuildRequest.BuildRequestPara_wx(dic, sign_type, key, input_charset);

                //生成请求参数字符串
                DataIn = Core.CreateLinkString(paramPosList);

                LogHelper.Info("PosId:" + request.PosId + "DataIn: " + DataIn);

                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.3>【2018.05.08_1】请求数据:" + DataIn.ToString());
                // The final true flag is passed only for the refund and reverse calls, both on
                // secapi paths.
                DataOut = Core.Post(
                    request.PosId,
                    Url,
                    paramPosList,
                    certificateKey,
                    certificate,
                     true);

                LogHelper.Info("PosId:" + request.PosId + "DataOut: " + DataOut);

                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.7>返回数据:" + DataOut);

                //根据返回数据error_code先组为相应的结构
                ResponseWX = new PosO2OResponse_wx();

                //解析返回的xml
                analyzeXML(DataOut, ResponseWX);

                //判断应答
                if ("FAIL".Equals(ResponseWX.Return_code))
                {
                    response.returnMsg = ResponseWX.Return_msg;
                    LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.1> 错误:" + response.returnMsg);
                    return -1;
                }

                if ("FAIL".Equals(ResponseWX.Result_code))
                {
                    response.returnMsg = ResponseWX.Err_code_des + "(" + analyzeError(ResponseWX.Err_code) + ")";
                    LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.2> 错误:" + response.returnMsg);
                    return -1;
                }

                if (!"SUCCESS".Equals(ResponseWX.Return_code)
                || !"SUCCESS".Equals(ResponseWX.Result_code))
                {
                    response.returnMsg = "退款失败";
                    LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.3> 错误:" + response.returnMsg);
                    return -1;
                }

                //判断应答
                response.returnMsg = "退款成功";
                //2013-09-09 实收款
                if (int.Parse(ResponseWX.Coupon_refund_fee) != 0)
                {
                    // Net refund: refund_fee 3000 with coupon_refund_fee 500 gives actTotalFee
                    // 2500 and couponFee 500. A reply without coupon_refund_fee makes int.Parse
                    // throw, and the catch reports -1.
                    response.actTotalFee = int.Parse(ResponseWX.Refund_fee) - int.Parse(ResponseWX.Coupon_refund_fee);       //实收款
                }
                else
                {
                    response.actTotalFee = int.Parse(ResponseWX.Refund_fee);       //实收款
                }
                response.couponFee = int.Parse(ResponseWX.Coupon_refund_fee);           //优惠款
                response.couponFee_Shop = 0;       //商户优惠
                // Refund number and id come from the reply; ReAssignData below may fold them into
                // a version-tagged outRefundNo and replace refundId with promotion_detail.
                response.outRefundNo = ResponseWX.Out_refund_no;
                response.refundId = ResponseWX.Refund_id;

                response.outTradeNo = ResponseWX.Out_trade_no;
                response.tradeState = ResponseWX.Trade_state;
                response.transactionId = ResponseWX.Transaction_id;
                response.userId = ResponseWX.Openid;
                ReAssignData(ResponseWX, ref response);
                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<3.1> 操作成功 :");
            }
            catch (Exception ex)
            {
                response.returnMsg = "异常:" + ex.Message;
                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.5> 错误:" + response.returnMsg);
                return -1;
            }
            finally
            {

            }

            //返回成功
            return 0;
        }
        #endregion

        #region 活跃交易 minipay.cancel
        /// <summary>
        /// 活跃交易  
        /// </summary>
        /// <returns></returns>
        public static int PosPay_o2o_wx_Cancel(P_PosO2OPay request, out R_PosO2OPay response)
        {

            // 2013-08-08 记录[appCalcauth]请求日志内容
            String reqStr = "posId=" + request.PosId +
                " out_trade_no=" + request.OutTradeNo;
            LogHelper.Info("PosId:" + request.PosId + " appCancel:WXCancel input:" + reqStr);

            //20180508_15增加
            string sMsgHead = "[微信] <关闭单据>";
            LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.2>处理参数:" + reqStr);


            // Same timing wrapper around the reverse call.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int rstCode = DoPosPay_o2o_wx_Cancel(request, out response);
            sw.Stop();
            string spendTime = sw.ElapsedMilliseconds.ToString() + "ms";
            String procBack = "";
            procBack = response.returnMsg;
            LogHelper.Info(
                "PosId:" + request.PosId +
                " appCancel:WXCancel" +
                " processTime:" + spendTime +
                " result:" + rstCode +
                " procBack:" + procBack);
            return rstCode;
        }

        /// <summary>
        /// Reverses an order through the secapi reverse endpoint, sending only out_trade_no and
        /// sub_mch_id besides the common fields. Success needs SUCCESS in both status fields, after
        /// which the amount fields are read from the refund elements of the reply.
        /// </summary>
        private static int DoPosPay_o2o_wx_Cancel(P_PosO2OPay request, out R_PosO2OPay response)
        {
            //初始化response
            response = new R_PosO2OPay();

            //本函数生成的应答对象
            PosO2OResponse_wx ResponseWX;

            // 1. 准备POS [撤销] WX请求到服务器
            string Url = "https://api.mch.weixin.qq.com/secapi/pay/reverse"; //2014-07-19
            string nonce_str = Core.getNoncestr(input_charset);		// 随机串

            // 2. POS [撤销] WX数据请求到服务器
            string DataIn = "";			// POS送入的WX数据串
            string DataOut = "";		    // POST 调用返回的数据
            string sMsgHead = "[微信] <关闭单据>";

            //201409161621
            string sWX_Version = System.Configuration.ConfigurationManager.AppSettings[O2OData.CONFIG_WX_VERSION];
            if (string.IsNullOrEmpty(sWX_Version)) sWX_Version = "";
            LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.1.1>处理线下线上店:" + request.ShopId +
                " 版本号[" + sWX_Version + "]");

            try
            {
                /*2. 封装POS [撤销] WX请求######################数据
                 *首先对参数按照名称的自然顺序，使用Dictionary<String, String> sPara = new Dictionary < String, String >(); 排序过滤参数和生成待签名串
                 *按照顺序排序的参数，将其内容生成传输用的字符串，注意不需要额外排序，此处使用Dictionary的自动排序功能             */
                var dic = new SortedDictionary<string, string>();
                dic.Add("appid", appId);
                dic.Add("mch_id", mch_id);
                dic.Add("nonce_str", nonce_str);
                dic.Add("out_trade_no", request.OutTradeNo);
                //子商户号 微信分配的子商户号，开发者模式下必填

                if (request.Mch_Id == null || request.Mch_Id == "")
                    dic.Add("sub_mch_id", Config.Mch_id); //2014-07-19
                else
                    dic.Add("sub_mch_id", request.Mch_Id); //2014-07-19

                //除去数组中的空值和签名参数并以字母a到z的顺序排序后形成字符串
                Dictionary<string, string> paramPosList = new Dictionary<string, string>();
                paramPosList = BuildRequest.BuildRequestPara_wx(dic, sign_type, key, input_charset);

                //生成请求参数字符串
                DataIn = Core.CreateLinkString(paramPosList);

                LogHelper.Info("PosId:" + request.PosId + "DataIn: " + DataIn);

                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.3>【2018.05.08_5】请求数据:" + DataIn.ToString());
                // Sent with the certificate arguments and the true flag, like the refund call.
                DataOut = Core.Post(
                    request.PosId,
                    Url,
                    paramPosList,
                    certificateKey,
                    certificate,
                    true);

                LogHelper.Info("PosId:" + request.PosId + "DataOut: " + DataOut);

                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.7>返回数据:" + DataOut);

                //根据返回数据error_code先组为相应的结构
                ResponseWX = new PosO2OResponse_wx();

                //解析返回的xml
                analyzeXML(DataOut, ResponseWX);

                //判断应答
                if ("FAIL".Equals(ResponseWX.Return_code))
                {
                    response.returnMsg = ResponseWX.Return_msg;
                    LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.1> 错误:" + response.returnMsg);
                    return -1;
                }

                if ("FAIL".Equals(ResponseWX.Result_code))
                {
                    response.returnMsg = ResponseWX.Err_code_des + "(" + analyzeError(ResponseWX.Err_code) + ")";
                    LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.2> 错误:" + response.returnMsg);
                    return -1;
                }

                if (!"SUCCESS".Equals(ResponseWX.Return_code)
                || !"SUCCESS".Equals(ResponseWX.Result_code))
                {
                    response.returnMsg = "撤销失败";
                    LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.3> 错误:" + response.returnMsg);
                    return -1;
                }

                //判断应答
                response.returnMsg = "撤销成功";
                //2013-09-09 实收款
                if (int.Parse(ResponseWX.Coupon_refund_fee) != 0)
                {
                    // This path parses refund_fee and coupon_refund_fee, so a reverse reply
                    // lacking them throws in int.Parse and the cancel is reported through the
                    // catch with -1.
                    response.actTotalFee = int.Parse(ResponseWX.Refund_fee) - int.Parse(ResponseWX.Coupon_refund_fee);       //实收款
                }
                else
                {
                    response.actTotalFee = int.Parse(ResponseWX.Refund_fee);       //实收款
                }
                response.couponFee = int.Parse(ResponseWX.Coupon_refund_fee);           //优惠款
                response.couponFee_Shop = 0;       //商户优惠
                response.outRefundNo = ResponseWX.Out_refund_no;
                response.refundId = ResponseWX.Refund_id;

                // outTradeNo is echoed from the request rather than the reply, so it is set even
                // when the reply omits out_trade_no.
                response.outTradeNo = request.OutTradeNo;
                response.tradeState = ResponseWX.Trade_state;
                response.transactionId = ResponseWX.Transaction_id;
                response.userId = ResponseWX.Openid;
                ReAssignData(ResponseWX, ref response);
                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<3.1> 操作成功 :");
            }
            catch (Exception ex)
            {
                response.returnMsg = "异常:" + ex.Message;
                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.5> 错误:" + response.returnMsg);
                return -1;
            }
            finally
            {

            }

            //返回成功
            return 0;
        }
        #endregion

        #region 检查证书
        /// <summary>
        /// 检查证书
        /// </summary>
        /// <returns></returns>
        public static int PosPay_Certificate(P_PosO2OPay request, out R_PosO2OPay response)
        {

            // 2013-08-08 记录[appCalcauth]请求日志内容
            String reqStr = "收款台[" + request.PosId + " ] 外部订单[" +
                request.OutTradeNo + " ] 消费金额[" +
                request.TotalFee + " ] 付款码[" +
                request.BuyerCode + "]";
            LogHelper.Info("PosId:" + request.PosId + " appSale:WXSale input:" + reqStr);

            //20180508_15增加
            string sMsgHead = "[微信]<检查证书>";
            LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.2>处理参数:" + reqStr);

            // Same timing wrapper; the result is DoPosPay_Certificate's 0 or -1.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int rstCode = DoPosPay_Certificate(request, out response);
            sw.Stop();
            string spendTime = sw.ElapsedMilliseconds.ToString() + "ms";
            String procBack = "";
            procBack = response.returnMsg;
            LogHelper.Info(
                "PosId:" + request.PosId +
                " appSale:WXSale" +
                " processTime:" + spendTime +
                " result:" + rstCode +
                " procBack:" + procBack);
            return rstCode;
        }

        /// <summary>
        /// Posts a minimal signed request, only mch_id and nonce_str, to the URL from the
        /// WX_URL_CheckCertificate setting and reports whether it answers with SUCCESS. No amounts
        /// are involved; on success every money field is 0.
        /// </summary>
        private static int DoPosPay_Certificate(P_PosO2OPay request, out R_PosO2OPay response)
        {
            string sMsgHead = "[微信]<检查证书>";

            //初始化response
            response = new R_PosO2OPay();

            // 1. 准备POS [检查证书] WX请求到服务器
            string Url = System.Configuration.ConfigurationManager.AppSettings[WX_URL_CheckCertificate];

            // This local mch_id hides the static field for the rest of the method, so the
            // configured check merchant id is what gets signed and logged.
            string mch_id = System.Configuration.ConfigurationManager.AppSettings[WX_MCHID_CheckCertificate];

            string nonce_str = Core.getNoncestr(input_charset);		// 随机串

            // 2. POS [检查证书] WX数据请求到服务器
            string DataIn = "";			// POS送入的WX数据串
            string DataOut = "";		    // POST 调用返回的数据

            LogHelper.Info("PosId:" + request.PosId + sMsgHead +
                    "<2.1.1.1>处理线下线上店:" + request.ShopId +
                    " 验证证书 地址【 " + Url + "】 MchId[" + mch_id + "]");

            try
            {
                /*2. 封装POS [检查证书] WX请求######################数据
                 *首先对参数按照名称的自然顺序，使用Dictionary<String, String> sPara = new Dictionary < String, String >(); 排序过滤参数和生成待签名串
                 *按照顺序排序的参数，将其内容生成传输用的字符串，注意不需要额外排序，此处使用Dictionary的自动排序功能             */
                var dic = new SortedDictionary<string, string>();
                dic.Add("mch_id", mch_id);
                dic.Add("nonce_str", nonce_str);

                //除去数组中的空值和签名参数并以字母a到z的顺序排序后形成字符串
                Dictionary<string, string> paramPosList = new Dictionary<string, string>();
                // Still signed with the static sign type, key and charset.
                paramPosList = BuildRequest.BuildRequestPara_wx(dic, sign_type, key, input_charset);

                //生成请求参数字符串
                DataIn = Core.CreateLinkString(paramPosList);

                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.3>请求数据:【2018.05.08】" + DataIn.ToString());
                DataOut = Core.Post(
                    request.PosId,
                    Url,
                    paramPosList,
                    certificateKey,
                    certificate,
                    false);

                LogHelper.Info("PosId:" + request.PosId + "DataOut: " + DataOut);

                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.7>返回数据:" + DataOut);

                //根据返回数据error_code先组为相应的结构
                PosO2OResponse_wx ResponseWX = new PosO2OResponse_wx();

                //解析返回的xml
                analyzeXML(DataOut, ResponseWX);

                //判断应答
                if ("FAIL".Equals(ResponseWX.Return_code))
                {
                    response.returnMsg = "微信检查证书" + ResponseWX.Return_msg;
                    LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.1> 错误:" + response.returnMsg);
                    return -1;
                }

                if ("FAIL".Equals(ResponseWX.Result_code))
                {
                    response.returnMsg = "微信检查证书" + ResponseWX.Err_code_des + "(" + analyzeError(ResponseWX.Err_code) + ")";
                    LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.2> 错误:" + response.returnMsg);
                    return -1;
                }

                // Only return_code has to be SUCCESS here; unlike the trading handlers, a reply
                // without result_code is accepted.
                if (!"SUCCESS".Equals(ResponseWX.Return_code))
                {
                    response.returnMsg = "微信检查证书失败";
                    return -1;
                }

                //判断应答
                response.returnMsg = "微信检查证书成功";
                response.actTotalFee = 0;       //实收款
                response.couponFee = 0;           //优惠款
                response.couponFee_Shop = 0;       //商户优惠
                response.outRefundNo = "";
                response.refundId = "";

                response.outTradeNo = ResponseWX.Out_trade_no;
                response.tradeState = ResponseWX.Trade_state;
                response.transactionId = ResponseWX.Transaction_id;
                response.userId = ResponseWX.Openid;
                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<3.1> 操作成功 :");
            }
            catch (Exception ex)
            {
                response.returnMsg = "异常:" + ex.Message;
                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.5> 错误:" + response.returnMsg);
                return -1;
            }
            finally
            {

            }

            //返回成功
            return 0;
        }
        #endregion

        #region 下载交易数据
        /// <summary>
        /// 下载交易数据
        /// </summary>
        /// <returns></returns>
        public static int PosPay_DownBill(P_PosO2OPay request, out R_PosO2OPay response)
        {

            // 2013-08-08 记录[appCalcauth]请求日志内容
            String reqStr = "收款台[" + request.PosId + " ] 外部订单[" +
                request.OutTradeNo + " ] 消费金额[" +
                request.TotalFee + " ] 付款码[" +
                request.BuyerCode + "]";
            LogHelper.Info("PosId:" + request.PosId + " appSale:WXSale input:" + reqStr);

            //20180508_15增加
            string sMsgHead = "[微信]<下载交易数据>";
            LogHelper.Info("PosId:" + request.PosId + "PosId:" + request.PosId + " " + sMsgHead + "<2.2>处理参数:" + reqStr);

            // Same timing wrapper; the result is DoPosPay_DownBill's 0 or -1.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int rstCode = DoPosPay_DownBill(request, out response);
            sw.Stop();
            string spendTime = sw.ElapsedMilliseconds.ToString() + "ms";
            String procBack = "";
            procBack = response.returnMsg;
            LogHelper.Info(
                "PosId:" + request.PosId +
                " appSale:WXSale" +
                " processTime:" + spendTime +
                " result:" + rstCode +
                " procBack:" + procBack);
            return rstCode;
        }

        /// <summary>
        /// Downloads the bill for one date with bill_type ALL from the URL in WX_URL_DownBill. The
        /// reply is either an XML status envelope, checked like the other calls, or plain bill
        /// text, which ProcWXXML cuts into records for saving; in the text case ProcWXXML's result
        /// decides success.
        /// </summary>
        private static int DoPosPay_DownBill(P_PosO2OPay request, out R_PosO2OPay response)
        {
            string sMsgHead = "[微信]<下载数据>";
            string DataOut2 = "";
            //初始化response
            response = new R_PosO2OPay();

            // 1. 准备POS [下载交易数据] WX请求到服务器
            string Url = System.Configuration.ConfigurationManager.AppSettings[WX_URL_DownBill];

            string nonce_str = Core.getNoncestr(input_charset);		// 随机串

            // 2. POS [下载交易数据] WX数据请求到服务器
            string DataIn = "";			// POS送入的WX数据串
            string DataOut = "";		    // POST 调用返回的数据

            // bill_date starts as today in yyyyMMdd form and is then replaced by the shop's
            // STOREID_BILLDATE value from CommonUtils.GetReqStr, so the configured date is what
            // gets sent.
            string bill_date = DateTime.Now.ToString("yyyyMMdd");
            //从配置文件中读日期
            bill_date = CommonUtils.GetReqStr(request.ShopId, O2OData.STOREID_BILLDATE, false);

            LogHelper.Info("PosId:" + request.PosId + sMsgHead +
                    "<2.1.1.1>处理线下线上店:" + request.ShopId +
                    " 下载交易数据 地址【 " + Url + "】");

            try
            {
                /*2. 封装POS [下载交易数据] WX请求######################数据
                 *首先对参数按照名称的自然顺序，使用Dictionary<String, String> sPara = new Dictionary < String, String >(); 排序过滤参数和生成待签名串
                 *按照顺序排序的参数，将其内容生成传输用的字符串，注意不需要额外排序，此处使用Dictionary的自动排序功能             */
                var dic = new SortedDictionary<string, string>();
                dic.Add("appid", appId);
                dic.Add("mch_id", mch_id);
                dic.Add("nonce_str", nonce_str);

                if (request.Mch_Id == null || request.Mch_Id == "")
                    dic.Add("sub_mch_id", Config.Mch_id); //2014-07-19
                else
                    dic.Add("sub_mch_id", request.Mch_Id); //2014-07-19

                dic.Add("bill_date", bill_date);
                // bill_type ALL requests every transaction kind in one text, which ProcWXXML then
                // reads column by column.
                dic.Add("bill_type", "ALL");

                //除去数组中的空值和签名参数并以字母a到z的顺序排序后形成字符串
                Dictionary<string, string> paramPosList = new Dictionary<string, string>();
                paramPosList = BuildRequest.BuildRequestPara_wx(dic, sign_type, key, input_charset);

                //生成请求参数字符串
                DataIn = Core.CreateLinkString(paramPosList);

                LogHelper.Info(
                    "PosId:" + request.PosId +
                    "PosId:" + request.PosId + sMsgHead +
                    "<2.3>【2018.05.08_6】请求数据:" + DataIn.ToString());

                // Sent with the certificate arguments and the false flag.
                DataOut = Core.Post(
                    request.PosId,
                    Url,
                    paramPosList,
                    certificateKey,
                    certificate,
                    false);

                LogHelper.Info("PosId:" + request.PosId + "DataOut: " + DataOut);

                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.7>返回数据:" + DataOut);

                //根据返回数据error_code先组为相应的结构
                PosO2OResponse_wx ResponseWX = new PosO2OResponse_wx();

                // A reply whose first five characters are <xml> is treated as a status envelope;
                // anything else is taken as bill text. A reply shorter than five characters makes
                // Substring throw ArgumentOutOfRangeException, which the catch turns into -1.
                if (DataOut.Substring(0, 5) == "<xml>")
                {
                    //解析返回的xml
                    analyzeXML(DataOut, ResponseWX);

                    //判断应答
                    if ("FAIL".Equals(ResponseWX.Return_code))
                    {
                        response.returnMsg = "下载微信数据失败" + ResponseWX.Return_msg;
                        LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.1> 错误:" + response.returnMsg);
                        return -1;
                    }

                    if ("FAIL".Equals(ResponseWX.Result_code))
                    {
                        response.returnMsg = "下载微信数据" + ResponseWX.Err_code_des + "(" + analyzeError(ResponseWX.Err_code) + ")";
                        LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.2> 错误:" + response.returnMsg);
                        return -1;
                    }

                    // An XML reply that passes all three checks falls through to the success log
                    // and returns 0 without any bill data being processed.
                    if (!"SUCCESS".Equals(ResponseWX.Return_code))
                    {
                        response.returnMsg = "下载微信数据失败";
                        return -1;
                    }
                }
                else
                {
                    //根据返回数据 组为相应的结构
                    DataOut2 = DataOut;
                    LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.8.2> 返回数据长:" + DataOut2.Count() + " 处理后返回数据:" + DataOut2);

                    int i_ret = -1;
                    string sSaveType = "0";
                    //取配置的Saveto，'0'-数据库，1-文件

                    sSaveType = ConfigurationManager.AppSettings[WX_SAVE_TYPE];
                    // A missing or empty WX_SAVEBILL_TYPE setting defaults to "0"; the value
                    // travels through ProcWXXML into SaveWXDataList.
                    if (string.IsNullOrEmpty(sSaveType)) sSaveType = "0"; else if (sSaveType.Equals("")) sSaveType = "0";
                    //取数据库操作方式为保存
                    i_ret = ProcWXXML(request.PosId, "", bill_date, sSaveType, DataOut2);

                    // Only a 0 from ProcWXXML counts as success; the order fields then come from
                    // the unparsed ResponseWX and so carry its initial values.
                    if (i_ret == 0)
                    {

                        //判断应答
                        response.returnMsg = "微信下载数据成功";
                        response.actTotalFee = 0;       //实收款
                        response.couponFee = 0;           //优惠款
                        response.couponFee_Shop = 0;       //商户优惠
                        response.outRefundNo = "";
                        response.refundId = "";

                        response.outTradeNo = ResponseWX.Out_trade_no;
                        response.tradeState = ResponseWX.Trade_state;
                        response.transactionId = ResponseWX.Transaction_id;
                        response.userId = ResponseWX.Openid;
                    }
                    else
                    {
                        response.returnMsg = "下载微信数据失败";
                        return -1;
                    }
                }
                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<3.1> 操作成功 :");
            }
            catch (Exception ex)
            {
                response.returnMsg = "异常:" + ex.Message;
                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.5> 错误:" + response.returnMsg);
                return -1;
            }
            finally
            {

            }

            //返回成功
            return 0;
        }
        #endregion

        #region 获取OpenId
        /// <summary>
        /// 获取OpenId
        /// </summary>
        /// <returns></returns>
        public static int PosPay_GetOpenId(P_PosO2OPay request, out R_PosO2OPay response)
        {

            // 2013-08-08 记录[appCalcauth]请求日志内容
            String reqStr = "收款台[" + request.PosId + " ] 外部订单[" +
                request.OutTradeNo + " ] 消费金额[" +
                request.TotalFee + " ] 付款码[" +
                request.BuyerCode + "]";
            LogHelper.Info("PosId:" + request.PosId + " appSale:WXSale input:" + reqStr);

            //20180508_15增加
            string sMsgHead = "[微信]<获取OPENID>";
            LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.2>处理参数:" + reqStr);

            // Same timing wrapper; the OpenId itself is returned in response.userId.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int rstCode = DoPosPay_GetOpenId(request, out response);
            sw.Stop();
            string spendTime = sw.ElapsedMilliseconds.ToString() + "ms";
            String procBack = "";
            procBack = response.returnMsg;
            LogHelper.Info(
                "PosId:" + request.PosId +
                " appSale:WXSale" +
                " processTime:" + spendTime +
                " result:" + rstCode +
                " procBack:" + procBack);
            return rstCode;
        }

        /// <summary>
        /// Asks the URL in WX_URL_GetOpenId for the buyer's OpenId, sending the scanned BuyerCode
        /// as auth_code, and returns it in userId. Like the certificate check it requires only
        /// return_code SUCCESS and reports every money field as 0.
        /// </summary>
        private static int DoPosPay_GetOpenId(P_PosO2OPay request, out R_PosO2OPay response)
        {
            string sub_appId = "";
            string sMsgHead = "[微信]<获取OPENID>";

            //初始化response
            response = new R_PosO2OPay();

            // 1. 准备POS [获取OpenId] WX请求到服务器
            string Url = System.Configuration.ConfigurationManager.AppSettings[WX_URL_GetOpenId];

            // mch_id comes from the WX_MCHID_CheckCertificate setting and hides the static field,
            // while appid still comes from the static appId.
            string mch_id = System.Configuration.ConfigurationManager.AppSettings[WX_MCHID_CheckCertificate];

            string nonce_str = Core.getNoncestr(input_charset);		// 随机串

            // 2. POS [获取OpenId] WX数据请求到服务器
            string DataIn = "";			// POS送入的WX数据串
            string DataOut = "";		    // POST 调用返回的数据

            LogHelper.Info("PosId:" + request.PosId + sMsgHead +
                    "<2.1.1.1>处理线下线上店:" + request.ShopId +
                    " 验证地址【 " + Url + "】 MchId[" + mch_id + "]");

            try
            {
                /*2. 封装POS [获取OpenId] WX请求######################数据
                 *首先对参数按照名称的自然顺序，使用Dictionary<String, String> sPara = new Dictionary < String, String >(); 排序过滤参数和生成待签名串
                 *按照顺序排序的参数，将其内容生成传输用的字符串，注意不需要额外排序，此处使用Dictionary的自动排序功能             */
                var dic = new SortedDictionary<string, string>();
                dic.Add("appid", appId);
                // sub_appid is sent from the local sub_appId, which nothing in this method
                // changes.
                dic.Add("sub_appid", sub_appId);
                dic.Add("mch_id", mch_id);

                if (request.Mch_Id == null || request.Mch_Id == "")
                    dic.Add("sub_mch_id", Config.Mch_id); //2014-04-24
                else
                    dic.Add("sub_mch_id", request.Mch_Id); //2014-04-24

                // auth_code is the buyer's scanned code from BuyerCode; a null BuyerCode is stored
                // as a null value, which SortedDictionary allows.
                dic.Add("auth_code", request.BuyerCode);
                dic.Add("nonce_str", nonce_str);

                //除去数组中的空值和签名参数并以字母a到z的顺序排序后形成字符串
                Dictionary<string, string> paramPosList = new Dictionary<string, string>();

                paramPosList = BuildRequest.BuildRequestPara_wx(dic, sign_type, key, input_charset);


                //生成请求参数字符串
                DataIn = Core.CreateLinkString(paramPosList);

                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.3>请求数据:【2018.05.14】" + DataIn.ToString());
                DataOut = Core.Post(
                    request.PosId,
                    Url,
                    paramPosList,
                    certificateKey,
                    certificate,
                    false);

                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.7>返回数据:" + DataOut);

                //根据返回数据error_code先组为相应的结构
                PosO2OResponse_wx ResponseWX = new PosO2OResponse_wx();

                //解析返回的xml
                analyzeXML(DataOut, ResponseWX);

                //判断应答
                if ("FAIL".Equals(ResponseWX.Return_code))
                {
                    response.returnMsg = "微信获取OpenId" + ResponseWX.Return_msg;
                    LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.1> 错误:" + response.returnMsg);
                    return -1;
                }

                if ("FAIL".Equals(ResponseWX.Result_code))
                {
                    response.returnMsg = "微信获取OpenId" + ResponseWX.Err_code_des + "(" + analyzeError(ResponseWX.Err_code) + ")";
                    LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.2> 错误:" + response.returnMsg);
                    return -1;
                }

                if (!"SUCCESS".Equals(ResponseWX.Return_code))
                {
                    response.returnMsg = "微信获取OpenId失败";
                    return -1;
                }

                //判断应答
                response.returnMsg = "微信获取OpenId成功";
                response.actTotalFee = 0;       //实收款
                response.couponFee = 0;           //优惠款
                response.couponFee_Shop = 0;       //商户优惠
                response.outRefundNo = "";
                response.refundId = "";

                response.outTradeNo = ResponseWX.Out_trade_no;
                response.tradeState = ResponseWX.Trade_state;
                response.transactionId = ResponseWX.Transaction_id;
                // The OpenId parsed from the reply's openid element is the value the caller reads.
                response.userId = ResponseWX.Openid;
                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<3.1> 操作成功 :");
            }
            catch (Exception ex)
            {
                response.returnMsg = "异常:" + ex.Message;
                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.5> 错误:" + response.returnMsg);
                return -1;
            }
            finally
            {

            }

            //返回成功
            return 0;
        }
        #endregion

        #region 获支付平台的配置
        /// <summary>
        /// 获取支付平台的配置
        /// </summary>
        /// <returns></returns>
        public static int PosPay_GetCFG(P_PosO2OPay request, out R_PosO2OPay response)
        {

            // 2013-08-08 记录[appCalcauth]请求日志内容
            String reqStr = "收款台[" + request.PosId + " ] 外部订单[" +
                request.OutTradeNo + " ] 消费金额[" +
                request.TotalFee + " ] 付款码[" +
                request.BuyerCode + "]";
            LogHelper.Info("PosId:" + request.PosId + " appSale:WXSale input:" + reqStr);

            //20180508_15增加
            string sMsgHead = "[微信]<获取支付平台的配置>";
            LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.2>处理参数:" + reqStr);


            // Same timing wrapper; no network call happens inside DoPosPay_GetCFG.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int rstCode = DoPosPay_GetCFG(request, out response);
            sw.Stop();
            string spendTime = sw.ElapsedMilliseconds.ToString() + "ms";
            String procBack = "";
            procBack = response.returnMsg;
            LogHelper.Info(
                "PosId:" + request.PosId +
                " appSale:WXSale" +
                " processTime:" + spendTime +
                " result:" + rstCode +
                " procBack:" + procBack);
            return rstCode;
        }

        //根据不同的渠道标志 调入用户本地配置信息
        public static int DoGetWXpayConfig(string posId,
            string sPath,
            int shopId,
            out MobilePayConfig config,
            out string message)
        {
            // message starts empty and config is rebuilt and cleared by IniData, so the caller
            // receives cleared fields; posId and shopId appear only in the log, and sPath is not
            // read.
            message = "";
            config = new MobilePayConfig();

            IniData(ref config);

            string sMsgHead = "[取配置信息_微信]";

            LogHelper.Info("PosId:" + posId + sMsgHead +
                "<1.1> 店代码[" + shopId + "]");

            return 0;
        }

        /// <summary>
        /// Builds the GETCFG reply from DoGetWXpayConfig alone and packs the config fields into the
        /// generic R_PosO2OPay fields; returns 0 on success and -1 on a non-zero helper result or
        /// an exception.
        /// </summary>
        private static int DoPosPay_GetCFG(P_PosO2OPay request, out R_PosO2OPay response)
        {
            int i_ret = -1;

            string sMsgHead = "[微信]<获取支付平台的配置>";

            //初始化response
            response = new R_PosO2OPay();

            LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<2.1.1.1>");
            try
            {
                // shopId is fixed at 0 and sPath is empty, so no shop-specific lookup is
                // requested.
                int shopId = 0;
                string message = "";
                MobilePayConfig cf = new MobilePayConfig();

                // The config comes back through an out parameter; a non-zero result is reported
                // with the helper's message appended.
                i_ret = DoGetWXpayConfig(request.PosId, "", shopId, out cf, out message);
                if (i_ret != 0)
                {
                    response.returnMsg = "微信取连接配置失败" + message;
                    LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.1> 错误:" + response.returnMsg);
                    return -1;
                }

                //判断应答
                response.returnMsg = "获取微信配置成功";
                response.actTotalFee = 0;       //实收款
                response.couponFee = 0;           //优惠款
                response.couponFee_Shop = 0;       //商户优惠
                response.outRefundNo = "";
                response.refundId = "";

                response.userId = cf.log; //2016-01-27 log字段传的是支付平台的公钥
                // The config fields are packed into one string, e.g. key k, merchant m, seller s
                // and subject t give KEY=k|MERID=m|SELLER=s|SUBJECT=t.
                response.outRefundNo = "KEY=" + cf.key + "|MERID=" + cf.merchant + "|SELLER=" + cf.seller + "|SUBJECT=" + cf.subject;
                // qrString is reused to carry the config url to the POS.
                response.qrString = cf.url; //2016-01-27 url字段传的是支付平台的URL

                // The remaining identity fields are returned blank, userId included, so only
                // returnMsg, outRefundNo and qrString carry configuration data.
                response.tradeState = "";
                response.transactionId = "";
                response.userId = "";
                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<3.1> 操作成功 :");
            }
            catch (Exception ex)
            {
                response.returnMsg = "异常:" + ex.Message;
                LogHelper.Info("PosId:" + request.PosId + sMsgHead + "<4.5> 错误:" + response.returnMsg);
                return -1;
            }
            finally
            {

            }

            //返回成功
            return 0;
        }


        /// <summary>
        /// Sets all seven MobilePayConfig fields to empty strings and returns true on its only
        /// path.
        /// </summary>
        public static Boolean IniData(ref MobilePayConfig config)
        {

            Boolean b_ret = false;

            config.key = "";
            config.log = "";
            config.merchant = "";
            config.payChannel = "";
            config.seller = "";
            config.subject = "";
            config.url = "";

            b_ret = true;
            return b_ret;
        }
        #endregion

        /// <summary>
        /// 在processO2O2Pay中，把sour根据机构，分派数据字段到destr
        /// </summary>
        /// <param name="sourData"></param>
        /// <param name="descData"></param>
        /// <returns></returns>
        public static Boolean ReAssignData(PosO2OResponse_wx sourData, ref R_PosO2OPay descData)
        {
            // The platform version decides whether the reply is rewritten: VERSION_1 and any
            // unrecognised value return at once with descData untouched, while VERSION_2 to
            // VERSION_5 go on to the rewrite below. The method returns true on every path.
            int userFlag = 0;
            Boolean b_ret = false;
            // 2015-8-14 停用了main.config中的平台标志(一平台N业务用)
            string sPlatVersion = CommonUtils.GetPlatVersion();
            if (O2OData.VERSION_1.Equals(sPlatVersion))
            {
                userFlag = 0;
                return true;
            }
            else if (O2OData.VERSION_2.Equals(sPlatVersion))
            {
                userFlag = 1;
            }
            else if (O2OData.VERSION_3.Equals(sPlatVersion))
            {
                userFlag = 1;
            }
            else if (O2OData.VERSION_4.Equals(sPlatVersion))
            {
                userFlag = 1;
            }
            else if (O2OData.VERSION_5.Equals(sPlatVersion))
            {
                userFlag = 1;
            }
            else
            {
                userFlag = 0;
                return true;
            }

            if (userFlag != 1) return true;

            String strOutRefundNo;
            string strRefundId;
            string strPromotion_detail;

            // Packs the version and the two refund fields into outRefundNo: for version V,
            // outRefundNo R and refundId F the result is the text of O2OData.CONFIG_VERSION
            // followed by =V|outRefundNo=R|refundId=F, and a null field leaves nothing between its
            // = and the next |.
            strOutRefundNo = O2OData.CONFIG_VERSION + "=" + sPlatVersion + "|outRefundNo=" + descData.outRefundNo + "|refundId=" + descData.refundId;
            strPromotion_detail = sourData.Promotion_detail;
            descData.outRefundNo = strOutRefundNo;
            // refundId then carries the reply's promotion_detail, which is why it is overwritten
            // only after its old value was copied into outRefundNo.
            descData.refundId = strPromotion_detail;
            b_ret = true;
            return b_ret;
        }


        #region 保存到数据库
        /// <summary>
        /// Takes the parsed bill records; a null or empty list returns -1 before anything else. It
        /// converts sDate with CommonUtils.standDateFromStr and asks GetMaxId for the current
        /// highest record number before logging.
        /// </summary>
        public static int SaveWXDataList(string sDevice, string sPath,
            string sDate, string sSaveType, List<WXDetail> wxTranList)
        {
            int i_ret = -1;
            if (wxTranList == null) return i_ret;
            if (wxTranList.Count <= 0) return i_ret;

            int sCmxCnt = 0;
            string message = "";

            System.DateTime selfDate = DateTime.Now;
            selfDate = CommonUtils.standDateFromStr(sDate);

            //取本次账务处理的最大流水号
            GetMaxId(sDevice, sPath, out sCmxCnt, out message);

            string sMsgHead = "[保存数据]";
            LogHelper.Info(sMsgHead + "<1.1>"); //20150913HC追加
            LogHelper.Info(sMsgHead + "<1.2.1> [GetDBConnection]"); //20150917HC追加

            return i_ret;
        }

        #endregion

        /// <summary>
        /// 2016-03-11 ProcWXXML
        /// </summary>
        /// <param name="sDevice"></param>
        /// <param name="sPath"></param>
        /// <param name="sDate"></param>
        /// <param name="sSaveType"></param>
        /// <param name="sour"></param>
        /// <returns></returns>
        public static int ProcWXXML(string sDevice, string sPath,
            string sDate, string sSaveType, string sour)
        {
            // Splits raw bill text into WXDetail records by position, passes the complete ones to
            // SaveWXDataList and returns its result, or -1 when no record was complete.
            int i_ret = -1;
            WXDetail myObj = new WXDetail();
            List<WXDetail> wxTranList = new List<WXDetail>();
            //------------------------------------------------------------
            string sMsgHead;

            sMsgHead = "处理字符串";
            LogHelper.Info(sMsgHead + "<1.1.1> 输入字符串的长度:" + sour.Count());

            string strSrc = sour;

            //把逗号替换为空格
            string strDest = strSrc.Replace(",", " ");	//2014-06-02
            // Commas were turned into spaces just before, and the text is now cut at every
            // backtick; piece 0 is the text before the first backtick and each following piece is
            // read as one field value.
            string[] arrInfo = strDest.Split('`');

            // Piece 0 split on spaces gives the column count, which sets how many pieces make up
            // one record; with 24 tokens every record consumes 24 pieces.
            string[] arrInfo0 = arrInfo[0].Split(' ');
            string str = "";

            //去空格太多，导致误判
            Boolean bFlag = false;
            bFlag = true;

            // Record fields start at piece 1, after piece 0; iIndex always points at the first
            // piece of the next record.
            int iIndex = 1;

            int iNextIndex = 0;
            int arrLen = arrInfo.Length;
            LogHelper.Info(sMsgHead + "<1.1.2> 准备处理的字符串长Length:" + arrLen + " 字符串计数count:" + arrInfo.Count() + " 去空格后的长:" + strDest.Count());

            // These splits and the log below only describe the input, yet they need at least three
            // pieces; with fewer the indexing throws IndexOutOfRangeException, which reaches the
            // catch in DoPosPay_DownBill.
            string[] arrInfo_0 = arrInfo[0].Split(' ');
            string[] arrInfo_1 = arrInfo[1].Split(' ');
            string[] arrInfo_2 = arrInfo[2].Split(' ');
            string[] arrInfo_Last2 = arrInfo[arrLen - 2].Split(' ');
            string[] arrInfo_Last1 = arrInfo[arrLen - 1].Split(' ');
            LogHelper.Info(sMsgHead + "<1.1.3> 序号0[" + arrInfo[0] + "] 长" + arrInfo_0.Length +
                " 序号1:" + arrInfo[1] + "] 长" + arrInfo_1.Length +
                " 序号2:" + arrInfo[2] + "] 长" + arrInfo_2.Length +
                "  最后二项:" + arrInfo[arrLen - 2] + "] 长" + arrInfo_Last2.Length +
                "  最后一项:" + arrInfo[arrLen - 1] + "] 长" + arrInfo_Last1.Length +
                " ");

            // i counts pieces already consumed rather than indexing them. With 24 columns and 50
            // pieces, the first record reads pieces 1–24 and i jumps to 24 with iIndex 25; the
            // second reads 25–48; the third starts at 49, finds no piece 50, is marked bad and
            // dropped, and i then passes 50.
            for (int i = 0; i < arrLen; i++)
            {
                int j = 0;

                // Each record starts as good and as a new WXDetail, so a failed earlier record
                // leaves no fields behind.
                bFlag = true;
                myObj = new WXDetail();
                j = 0;
                for (; j < arrInfo0.Length; j++)
                {
                    // A record needs pieces iIndex through iIndex plus column count minus one; the
                    // first index past the end of arrInfo marks the record bad and stops filling
                    // it.
                    iNextIndex = arrInfo.Length;
                    if (iNextIndex > (j + iIndex))
                    {
                        if (arrInfo[(j + iIndex)] != null)
                            str = arrInfo[(j + iIndex)];
                        else
                        {
                            str = "";
                            bFlag = false;
                        }
                    }
                    else
                    {
                        str = "";
                        bFlag = false;
                    }
                    if (!bFlag)
                    {
                        //20150713HC追加保错误时退出
                        break;
                    }
                    //[s]检查记录顺序
                    if (j == 0)
                    {
                        // Fields are assigned purely by column position j, 0 to 23; with more than
                        // 24 columns the extra pieces are consumed but not stored, and with fewer
                        // the later fields stay unset.
                        myObj.tradeTime = str;
                    }
                    else if (j == 1)
                        myObj.publicAccount = str;
                    else if (j == 2)
                        myObj.merchantNo = str;
                    else if (j == 3)
                        myObj.subMerchantNo = str;
                    else if (j == 4)
                        myObj.deviceNo = str;
                    else if (j == 5)
                        myObj.wxOrderNo = str;
                    else if (j == 6)
                        myObj.merchantOrderNo = str;
                    else if (j == 7)
                        myObj.userNo = str;
                    else if (j == 8)
                        myObj.tranType = str;
                    else if (j == 9)
                        myObj.tranStatus = str;
                    else if (j == 10)
                        myObj.payingBank = str;
                    else if (j == 11)
                        myObj.moneyType = str;
                    else if (j == 12)
                        myObj.totalMoney = str;
                    else if (j == 13)
                        myObj.luckyMoneyCompany = str;
                    else if (j == 14)
                        myObj.wxBackOrderNo = str;
                    else if (j == 15)
                        myObj.merchantBackOrderNo = str;
                    else if (j == 16)
                        myObj.backMoney = str;
                    else if (j == 17)
                        myObj.backLuckyMoneyCompany = str;
                    else if (j == 18)
                        myObj.backType = str;
                    else if (j == 19)
                        myObj.backStatus = str;
                    else if (j == 20)
                        myObj.merchantName = str;
                    else if (j == 21)
                        myObj.merchantData = str;
                    else if (j == 22)
                        myObj.serviceCharge = str;
                    else if (j == 23)
                    {
                        // The rate column keeps only the text up to its first % and puts the %
                        // back before CommonUtils.StandString2, e.g. "0.60% " becomes "0.60%"; a
                        // value without % makes Substring throw ArgumentOutOfRangeException, which
                        // is not caught in this method.
                        string strTmp = "";
                        //截取到%为止
                        strTmp = str.Substring(0, str.IndexOf('%'));
                        strTmp = strTmp + "%";
                        myObj.tranRate = CommonUtils.StandString2(strTmp);
                    }
                } //end for j----

                // Every record attempt is serialised to JSON and logged, good or bad, so rejected
                // rows can be inspected.
                string sJson = CommonService.Utils.Common.JsonHelper.ToJson(myObj);
                if (bFlag)
                    LogHelper.Info(sMsgHead + "<1.2.1> 检查正确时  第" + i + "行 " + sJson);
                else
                    LogHelper.Info(sMsgHead + "<1.2.2> 检查错误时  第" + i + "行 " + sJson);
                // Only records whose every column was present are kept.
                if (bFlag)
                {
                    wxTranList.Add(myObj);
                    LogHelper.Info(sMsgHead + "<1.2.3.1> 检查正确时  添加数据 数据条数:" + wxTranList.Count());
                }
                // Reaching this count only adds a log line showing the last two pieces; the list
                // is not limited or split.
                if (wxTranList.Count() >= 1044)
                {
                    LogHelper.Info(sMsgHead + "<1.2.3.2> 现在的条数是1044 要开始检查了 :" + wxTranList.Count() +
                        " 最后二项:" + arrInfo[arrLen - 2] + "]  最后一项:" + arrInfo[arrLen - 1] + "] ");
                }
                // Together with the loop's own i++, this moves i forward by the column count,
                // matching the iIndex step below.
                i = i + arrInfo0.Length - 1;
                iIndex = iIndex + arrInfo0.Length;
            } //end for arrInfo----
            if (wxTranList == null) return -1;
            // Text that produced no complete record returns -1 without calling SaveWXDataList.
            if (wxTranList.Count <= 0) return -1;

            LogHelper.Info(sMsgHead + "<1.2.3.3> 数据总条数:" + wxTranList.Count);

            // Device, path, date and save type pass through unchanged, and the method's result is
            // whatever SaveWXDataList returns.
            i_ret = SaveWXDataList(sDevice, sPath, sDate, sSaveType, wxTranList);

            return i_ret;
        }

        #region 取当天明细表的最大流水号

        /// <summary>
        /// 取当天明细表的最大流水号
        /// </summary>
        /// <param name="sDevice"></param>
        /// <param name="sPath"></param>
        /// <param name="id"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool GetMaxId(string sDevice, string sPath, out int id, out string message)
        {
            // Only logs, then reports id 0, an empty message and true; sDevice and sPath are not
            // read.
            id = 0;

            message = "";

            int iRet = 0;
            string sMsgHead = "[取最大记录号_WXZFJL_PT]";
            LogHelper.Info(sMsgHead + "<1.1>");
            return true;
        }
        #endregion
    }
}
