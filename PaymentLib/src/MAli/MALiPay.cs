/*
 * Handles mobile Alipay WAP payments in two stages. MAli_Pay sends a trade-create request with XML
 * order data, URL-decodes and parses the reply for a request_token, then builds an
 * auth-and-execute request carrying only that token and returns the result to the caller.
 * MAli_GetPost checks callbacks by HTTP method. A GET (page return) is verified and reported only
 * as Wait. A POST (server notification) is verified, decrypted and its notify_data XML parsed into
 * Success or Fail. GetRequestGet and GetRequestPost copy the incoming parameters into the
 * dictionaries that verification needs.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Web;
using System.Xml;
using BF.Log.Log;

namespace PaymentLib.MAli {
    public class MALiPay : PayBase {
        #region 基础参数

        private MAliBaseInfo baseinfo;

        /// <summary>
        /// Keeps the gateway, callback URLs, seller account and request method used by MAli_Pay;
        /// partner, charset and sign type come from Config instead.
        /// </summary>
        public MALiPay(MAliBaseInfo info) {
            baseinfo = info;
        }

        #endregion

        #region 手机支付支付接口

        /// <summary>
        /// 手机支付支付接口
        /// </summary>
        public string MAli_Pay(MAliPayInfo info) {
            string GATEWAY_NEW = baseinfo.GATEWAY_NEW;
            string format = "xml";
            string v = "2.0";
            string req_id = info.Req_id;
            string notify_url = baseinfo.Notify_url;
            string call_back_url = baseinfo.Call_back_url;
            string merchant_url = baseinfo.Merchant_url;
            string seller_email = baseinfo.Seller_email;
            string out_trade_no = info.Out_trade_no; ; 
            string subject = info.Subject; ; 
            string total_fee = info.Total_fee; ;
            TimeSpan time = info.It_b_pay;
            string it_b_pay = ""; 
            // An unset timeout (TimeSpan defaults to Zero) or MinValue sends "1c". Any other value
            // is sent as whole minutes with the remainder dropped, so 90 minutes 30 seconds
            // becomes "90m".
            if (time == TimeSpan.MinValue || time == TimeSpan.Zero) {
                it_b_pay = "1c";
            } else {
                it_b_pay = (int)time.TotalMinutes + "m";
            }
            #region 第一次请求
            // Every caller-supplied value is XML-escaped with SecurityElement.Escape. it_b_pay is
            // built only from digits and a letter, so it is inserted as is.
            string req_data = "<direct_trade_create_req>" +
                                      "<notify_url>" + SecurityElement.Escape(notify_url) + "</notify_url>" +
                                      "<call_back_url>" + SecurityElement.Escape(call_back_url) + "</call_back_url>" +
                                      "<seller_account_name>" + SecurityElement.Escape(seller_email) + "</seller_account_name>" +
                                      "<out_trade_no>" + SecurityElement.Escape(out_trade_no) + "</out_trade_no>" +
                                      "<subject>" + SecurityElement.Escape(subject) + "</subject>" +
                                      "<total_fee>" + SecurityElement.Escape(total_fee) + "</total_fee>" +
                                      "<it_b_pay>" + it_b_pay + "</it_b_pay>" +
                                      "<merchant_url>" + SecurityElement.Escape(merchant_url) + "</merchant_url>" +
                                      "</direct_trade_create_req>";

            Dictionary<string, string> sParaTemp = new Dictionary<string, string>();
            sParaTemp.Add("partner", Config.Partner);
            sParaTemp.Add("_input_charset", Config.Input_charset.ToLower());
            sParaTemp.Add("sec_id", Config.Sign_type.ToUpper());
            sParaTemp.Add("service", "alipay.wap.trade.create.direct");
            sParaTemp.Add("format", format);
            sParaTemp.Add("v", v);
            sParaTemp.Add("req_id", req_id);
            sParaTemp.Add("req_data", req_data);

            // The two-argument BuildRequest is used here for its reply text, which is decoded and
            // parsed for the token before the second request can be built.
            string html_text1 = Submit.BuildRequest(GATEWAY_NEW, sParaTemp);

            //URLDECODE返回的信息
            Encoding code = Encoding.GetEncoding(Config.Input_charset);
            // The reply must be URL-decoded with the same charset as the request before
            // ParseResponse can read its fields.
            html_text1 = HttpUtility.UrlDecode(html_text1, code);

            //解析远程模拟提交后返回的信息，获得request_token
            Dictionary<string, string> sParaTemp1 = Submit.ParseResponse(html_text1);
            // The Dictionary indexer throws KeyNotFoundException when the reply has no
            // request_token, so a failed first call ends MAli_Pay with an exception instead of
            // returning.
            string request_token = sParaTemp1["request_token"];
            #endregion
            #region 第二次请求
            // The second request carries only the token from the first, so the order details are
            // not sent again.
            string req_data1 = "<auth_and_execute_req><request_token>" + request_token + "</request_token></auth_and_execute_req>";

            Dictionary<string, string> sParaTempToken = new Dictionary<string, string>();
            sParaTempToken.Add("partner", Config.Partner);
            sParaTempToken.Add("_input_charset", Config.Input_charset.ToLower());
            sParaTempToken.Add("sec_id", Config.Sign_type.ToUpper());
            sParaTempToken.Add("service", "alipay.wap.auth.authAndExecute");
            sParaTempToken.Add("format", format);
            sParaTempToken.Add("v", v);
            sParaTempToken.Add("req_data", req_data1);

            //建立请求
            string strMethod = string.IsNullOrEmpty(baseinfo.AliPayRequestType) ? "post" : baseinfo.AliPayRequestType;
            // The method is AliPayRequestType, or "post" when that is empty. The four-argument
            // result is returned unchanged to the caller.
            string html_text = Submit.BuildRequest(GATEWAY_NEW, sParaTempToken, strMethod, "确认");
            #endregion
            return html_text;
        }

        #endregion

        #region 解析支付宝异步返回接口

        /// <summary>
        /// 手机支付宝回调解析
        /// </summary>
        public CallBackInfo MAli_GetPost(HttpContext context) {
            CallBackInfo info = new CallBackInfo();
            // Only GET goes to the page-return branch; every other method, including POST, is
            // handled as a server notification.
            if (context.Request.RequestType.ToLower() == "get") //对页面跳转同步通知页面验证
            {
                Dictionary<string, string> sPara = GetRequestGet(context);
                log.Debug("手机支付宝正确报文get", sPara);
                if (sPara.Count > 0) {
                    Notify aliNotify = new Notify();

                    // Verification uses every query parameter plus the sign value taken from the
                    // query string.
                    bool verifyResult = aliNotify.VerifyReturn(sPara, context.Request.QueryString["sign"]);

                    if (verifyResult) //验证成功
                    {
                        // A verified page return only reports Wait with the order and trade
                        // numbers and no amount; Success comes only from the server notification
                        // branch.
                        string sWIDout_trade_no = context.Request.QueryString["out_trade_no"];
                        string sWIDtrade_no = context.Request.QueryString["trade_no"];
                        //商户订单号
                        info.Type = SuccessType.Wait;
                        info.OrderNumber = sWIDout_trade_no;
                        info.Qid = sWIDtrade_no;
                        info.RespTime = DateTime.Now;
                        // The literal "success" is written back whenever the GET check passes.
                        context.Response.Write("success"); //请不要修改或删除
                    } else {
                        log.Debug("手机支付宝错误报文", sPara);
                        info.Type = SuccessType.Error;
                        info.Msg = ErrorMsg.E1003(BankType.MAliPay);
                    }
                } else {
                    info.Type = SuccessType.Error;
                    info.Msg = "手机支付宝:没有报文";
                }
            }
            else //对服务器异步通知页面验证
            {
                Dictionary<string, string> sPara = GetRequestPost(context);
                log.Debug("手机支付宝正确报文", sPara);
                if (sPara.Count > 0) {
                    Notify aliNotify = new Notify();
                    // The notification is verified before Decrypt runs, and the XML below is read
                    // from the decrypted dictionary.
                    bool verifyResult = aliNotify.VerifyNotify(sPara, context.Request.Form["sign"]);
                    if (verifyResult) {
                        //解密
                        sPara = aliNotify.Decrypt(sPara);
                        //XmlDocument解析
                        try {
                            XmlDocument xmlDoc = new XmlDocument();
                            // With no XmlResolver, LoadXml will not fetch external DTDs or
                            // entities referenced by notify_data.
                            xmlDoc.XmlResolver = null;
                            xmlDoc.LoadXml(sPara["notify_data"]);
                            // A missing node makes SelectSingleNode return null, and the resulting
                            // NullReferenceException is caught below as Error.
                            string sWIDout_trade_no = xmlDoc.SelectSingleNode("/notify/out_trade_no").InnerText; //商户网站唯一订单号
                            string sWIDtrade_no = xmlDoc.SelectSingleNode("/notify/trade_no").InnerText; //支付宝交易号
                            string sWIDtrade_status = xmlDoc.SelectSingleNode("/notify/trade_status").InnerText; //交易状态

                            if (sWIDtrade_status == "TRADE_FINISHED" || sWIDtrade_status == "TRADE_SUCCESS") {
                                // total_fee is in yuan and becomes an integer number of cents:
                                // "12.34" gives 1234. The int cast drops anything beyond two
                                // decimals.
                                int je = (int)(decimal.Parse(xmlDoc.SelectSingleNode("/notify/total_fee").InnerText) * 100);
                                info.OrderNumber = sWIDout_trade_no;
                                info.Qid = sWIDtrade_no;
                                info.OrderAmount = je;
                                info.RespTime = DateTime.Now;
                                info.Type = SuccessType.Success;
                                // "success" is written only for TRADE_FINISHED or TRADE_SUCCESS.
                                // The Fail branch writes nothing.
                                context.Response.Write("success"); //请不要修改或删除
                            } else {
                                info.OrderNumber = sWIDout_trade_no;
                                info.Qid = sWIDtrade_no;
                                info.Type = SuccessType.Fail;
                                info.Msg = "支付宝手机版支付失败:" + sWIDtrade_status;
                            }
                        } catch (Exception ex) {
                            // Any parse or lookup failure, including a missing notify_data key,
                            // yields Error built by E1002.
                            info.Type = SuccessType.Error;
                            info.Msg = ErrorMsg.E1002("支付宝手机支付", ex);
                        }
                    } else {
                        log.Debug("手机支付宝错误报文", sPara);
                        info.Type = SuccessType.Error;
                        info.Msg = ErrorMsg.E1003(BankType.MAliPay);
                    }
                } else {
                    info.Type = SuccessType.Error;
                    info.Msg = "支付宝手机版:没有报文";
                }
            }
            return info;
        }

        #endregion
        /// <summary>
        /// 获取表单报文get
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private Dictionary<string, string> GetRequestGet(HttpContext context) {
            // Copies every query-string key with its value. For a repeated key the
            // NameValueCollection indexer returns the values comma-joined under one key.
            int i = 0;
            Dictionary<string, string> sArray = new Dictionary<string, string>();
            string[] requestItem = context.Request.QueryString.AllKeys;
            for (i = 0; i < requestItem.Length; i++) {
                sArray.Add(requestItem[i], context.Request.QueryString[requestItem[i]]);
            }
            return sArray;
        }
        /// <summary>
        /// 获取表单报文post
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private Dictionary<string, string> GetRequestPost(HttpContext context) {
            // Same copy as GetRequestGet but over the posted form fields, used for server
            // notifications.
            int i = 0;
            Dictionary<string, string> sArray = new Dictionary<string, string>();
            string[] requestItem = context.Request.Form.AllKeys;
            for (i = 0; i < requestItem.Length; i++) {
                sArray.Add(requestItem[i], context.Request.Form[requestItem[i]]);
            }
            return sArray;
        }

    }
}
