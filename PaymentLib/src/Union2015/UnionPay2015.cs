/*
 * Builds, signs and exchanges UnionPay transaction messages for one merchant configuration held in
 * a UnionBaseInfo2015. Each outgoing operation fills a string dictionary from the shared
 * configuration plus a per-call info object. It signs that dictionary with the merchant
 * certificate through SDKUtil.Sign. The payment call then renders an auto-submitting HTML form,
 * while query and refund post the data through HttpClient and parse the reply. Replies and posted
 * notifications are checked with SDKUtil.Validate against the certificate directory and mapped
 * onto a CallBackInfo whose Type is Success, Fail or Error.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Globalization;
using UnionPayLib;

namespace PaymentLib.Union2015
{
    /// <summary>
    /// The log used for non-success results is inherited from PayBase.
    /// </summary>
    public class UnionPay2015 : PayBase
    {
        /// <summary>
        /// Merchant settings shared by every call: version, encoding, merchant id, certificate
        /// paths and the endpoint URLs. The field is assigned once in the constructor and only read
        /// afterwards.
        /// </summary>
        private UnionBaseInfo2015 _baseInfo;

        public UnionPay2015(UnionBaseInfo2015 info)
            : base()
        {
            // The settings object is stored as given with no null check, so a null only surfaces
            // as a NullReferenceException on the first call.
            _baseInfo = info;
        }
        /// <summary>
        /// 银联插件接口支付form方式
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public string pay(UnionPayInfo2015 info)
        {
            // Builds the front-end consumption request and returns HTML that submits it from the
            // browser; nothing is sent from the server here, so this method cannot report whether
            // the payment succeeded.
            var data = new Dictionary<string, string>();
            //公共参数
            data["version"] = _baseInfo.Version;
            data["encoding"] = _baseInfo.Encoding;
            // The certificate id comes from the same path and password that SDKUtil.Sign uses
            // below.
            data["certId"] = CertUtil.GetSignCertId(_baseInfo.SignCertPath, _baseInfo.SignCertPwd);

            data["txnType"] = info.TxnType;
            data["txnSubType"] = info.TxnSubType;
            data["bizType"] = info.BizType;
            data["frontUrl"] = _baseInfo.FrontUrl;
            data["backUrl"] = _baseInfo.BackUrl;
            data["signMethod"] = info.SignMethod;
            //07- PC、平板 08-手机
            data["channelType"] = string.IsNullOrEmpty(_baseInfo.ChannelType) ? info.ChannelType
                : _baseInfo.ChannelType;
            data["accessType"] = info.AccessType;
            data["merId"] = _baseInfo.MerId;

            //订单
            data["orderId"] = info.OrderId;
            // The time is fourteen digits, year through seconds; the query method formats its
            // TxnTime the same way.
            data["txnTime"] = info.TxnTime.ToString("yyyyMMddHHmmss");
            data["txnAmt"] = info.TxnAmt.ToString();

            // Currency is fixed to 156, the same code the callback maps to CurrencyType.人民, and
            // TxnAmt is sent as its plain ToString text.
            data["currencyCode"] = "156";

            //请求方保留域，透传字段，查询、通知、对账文件中均会原样出现，如有需要请启用并修改自己希望透传的数据
            if (!string.IsNullOrEmpty(info.ReqReserved))
            {
                data["reqReserved"] = info.ReqReserved;
            }




            //订单超时时间。
            //超过此时间后，除网银交易外，其他交易银联系统会拒绝受理，提示超时。 跳转银行网银交易如果超时后交易成功，会自动退款，大约5个工作日金额返还到持卡人账户。
            //此时间建议取支付时的北京时间加15分钟。
            //超过超时时间调查询接口应当做失败处理，如果查询时返回订单不存在，建议样例写法是超时时间再加5分钟查一次，如果订单不存在即可认为失败。
            if (info.TimeOut.TotalSeconds > 0)
            {
                data["payTimeout"] = info.TxnTime.Add(info.TimeOut).ToString("yyyyMMddHHmmss");
            }

            //发送签发名

            SDKUtil.Sign(data, _baseInfo.SignCertPath, _baseInfo.SignCertPwd, Encoding.UTF8);

            //生成HTML自动跳转（GET方式访问网址）
            string html = SDKUtil.CreateAutoSubmitForm(_baseInfo.FrontTransUrl, data, Encoding.UTF8);
            return html;

        }

        /// <summary>
        /// 银联查询交易
        /// </summary>
        /// <returns></returns>
        public CallBackInfo UnionPay_Sch(UnionSchInfo2015 info)
        {
            // Asks the single-query endpoint for the state of an earlier order identified by
            // OrderId and TxnTime.
            CallBackInfo cb = new CallBackInfo();
            var data = new Dictionary<string, string>();

            data["version"] = _baseInfo.Version;
            data["encoding"] = _baseInfo.Encoding;
            data["certId"] = CertUtil.GetSignCertId(_baseInfo.SignCertPath, _baseInfo.SignCertPwd);
            data["signMethod"] = info.SignMethod;
            data["txnType"] = info.TxnType; //交易类型
            data["txnSubType"] = info.TxnSubType;
            data["bizType"] = info.BizType;
            data["accessType"] = info.AccessType;

            data["channelType"] = info.ChannelType;
            data["orderId"] = info.OrderId;

            data["merId"] = _baseInfo.MerId;
            data["txnTime"] = info.TxnTime.ToString("yyyyMMddHHmmss");


            //发送签发名
            SDKUtil.Sign(data, _baseInfo.SignCertPath, _baseInfo.SignCertPwd, Encoding.UTF8);
            //通过http发送请求
            HttpClient hc = new HttpClient(_baseInfo.SingleQueryUrl);
            int status = hc.Send(data, Encoding.UTF8);
            string result = hc.Result;
            // Any status other than 200 gives Error with the raw body in Msg, without parsing or
            // validation.
            if (status == 200)
            {
                var resData = SDKUtil.CoverstringToDictionary(result);

                // The decision uses origRespCode, the state of the original order, rather than the
                // query's own respCode; a reply without that key gives an empty code and therefore
                // Fail once the signature checks out.
                string respCode = resData.ContainsKey("origRespCode") ? resData["origRespCode"] : "";
                //验证签名、参数等
                if (SDKUtil.Validate(resData, _baseInfo.ValidateCertDir, Encoding.UTF8))
                {
                    cb.Type = respCode == "00" ? SuccessType.Success : SuccessType.Fail;
                    cb.OrderNumber = resData["orderId"];
                    // Only a successful original order fills Qid, amount, reserved data and time.
                    if (cb.Type == SuccessType.Success)
                    {
                        cb.Qid = resData["queryId"];
                        // Convert.ToInt32 turns "1000" into 1000; a non-numeric or out-of-range
                        // amount throws instead of producing a result.
                        cb.OrderAmount = Convert.ToInt32(resData["txnAmt"]);
                        cb.CupReserved = resData.ContainsKey("reqReserved") ? resData["reqReserved"] : "";
                        cb.RespTime = DateTime.ParseExact(resData["txnTime"], "yyyyMMddHHmmss",
                            System.Globalization.CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        cb.Msg = "支付未成功,返回报文=[" + result + "]";
                    }


                }
                else
                {
                    cb.Type = SuccessType.Error;
                    cb.Msg = "商户端验证返回报文签名失败,返回报文=[" + result + "]";
                }

            }
            else
            {
                cb.Type = SuccessType.Error;
                cb.Msg = "请求失败,返回报文=[" + result + "]";
            }
            // Every non-success outcome, from transport error to a failed signature, logs the raw
            // reply text before returning.
            if (cb.Type != SuccessType.Success)
            {
                log.Info("UnionPay2015返回结果", result);
            }
            return cb;
        }

        /// <summary>
        /// 银联退货
        /// </summary>
        /// <returns></returns>
        public CallBackInfo refound(UnionRefoundInfo2015 info)
        {

            // Sends a refund against the original transaction named by OrigQryId to the back-end
            // endpoint and reads the synchronous reply.
            CallBackInfo cb = new CallBackInfo();
            var data = new Dictionary<string, string>();

            data["version"] = _baseInfo.Version;
            data["encoding"] = _baseInfo.Encoding;
            data["certId"] = CertUtil.GetSignCertId(_baseInfo.SignCertPath, _baseInfo.SignCertPwd);
            data["signMethod"] = info.SignMethod;
            data["txnType"] = info.TxnType; //交易类型
            data["txnSubType"] = info.TxnSubType;
            data["bizType"] = info.BizType;
            data["accessType"] = info.AccessType;

            data["channelType"] = info.ChannelType;
            data["orderId"] = info.OrderId;

            data["merId"] = _baseInfo.MerId;
            data["origQryId"] = info.OrigQryId;
            // Unlike pay and query, the transaction time is the server's current local time, not a
            // value from the info object.
            data["txnTime"] = DateTime.Now.ToString("yyyyMMddHHmmss");
            data["txnAmt"] = info.TxnAmt.ToString();
            data["backUrl"] = _baseInfo.BackUrl;


            string result = "";
            //发送签发名
            SDKUtil.Sign(data, _baseInfo.SignCertPath, _baseInfo.SignCertPwd, Encoding.UTF8);
            //通过http发送请求
            HttpClient hc = new HttpClient(_baseInfo.BackTransUrl);
            int status = hc.Send(data, Encoding.UTF8);
            result = hc.Result;
            if (status == 200)
            {
                //验证签名并解析返回的结果到字典
                if (result != null && result!= string.Empty)
                {
                    var resData = SDKUtil.CoverstringToDictionary(result);
                    string respCode = resData["respCode"];
                    //验证签名、参数等
                    if (SDKUtil.Validate(resData, _baseInfo.ValidateCertDir, Encoding.UTF8))
                    {
                        // The refund's own respCode decides the result: 00 becomes Success and any
                        // other code Fail, while queryId, txnAmt and txnTime are read in both
                        // cases.
                        cb.Type = (respCode == "00" ? SuccessType.Success : SuccessType.Fail);
                        cb.OrderNumber = resData["orderId"];
                        cb.Qid = resData["queryId"];
                        cb.OrderAmount = Convert.ToInt32(resData["txnAmt"]);
                        cb.CupReserved = resData.ContainsKey("reqReserved") ? resData["reqReserved"] : "";
                        cb.RespTime = DateTime.ParseExact(resData["txnTime"], "yyyyMMddHHmmss",
                            System.Globalization.CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        // A failed signature is Fail here, whereas the query method reports the
                        // same case as Error.
                        cb.Type = SuccessType.Fail;
                        cb.Msg = "商户端验证返回报文签名失败,返回报文=[" + result + "]";
                    }
                }
                else
                {
                    result = hc.Result;
                    cb.Type = SuccessType.Fail;
                    cb.Msg = "请求失败,返回报文=[" + result + "]";
                }

            }
            else
            {
                cb.Type = SuccessType.Fail;
                cb.Msg = "请求失败,返回报文=[" + result + "]";
            }
            if (cb.Type != SuccessType.Success)
            {
                log.Info("UnionPay2015返回结果", result);
            }
            return cb;
        }


        /// <summary>
        /// 银联回调操作
        /// </summary>
        public CallBackInfo UnionPay2015_GetPost(HttpContext context)
        {
            // Turns a posted notification into a CallBackInfo; a request that is not POST is Fail
            // without reading the form.
            CallBackInfo cb = new CallBackInfo();
            if (context.Request.HttpMethod == "POST")
            {
                var respParam = new Dictionary<string, string>();
                var keys = context.Request.Form.AllKeys;
                for (var i = 0; i < keys.Length; i++)
                {
                    // Each form field is copied as posted; NameValueCollection joins repeated
                    // values of one key with commas.
                    respParam.Add(keys[i], context.Request.Form[keys[i]]);
                }
                var respCode = respParam["respCode"];

                //从银联的返回报文里获取交易结果码 respCode
                //验证签名
                if (SDKUtil.Validate(respParam, _baseInfo.ValidateCertDir, Encoding.UTF8))
                {
                    // With a valid signature Msg is set even on success, as the bracketed respCode
                    // followed by respMsg, for example "[00]" plus the message text.
                    cb.Msg = "[" + respCode + "]" + respParam["respMsg"];
                    // The amount comes from settleAmt, not txnAmt as in the query and refund
                    // replies.
                    cb.OrderAmount = Convert.ToInt32(respParam["settleAmt"]);
                    // Any settleCurrencyCode other than 156 is recorded as CurrencyType.美元.
                    cb.OrderCurrency = respParam["settleCurrencyCode"] == "156" ? CurrencyType.人民 : CurrencyType.美元;
                    cb.OrderNumber = respParam["orderId"];
                    cb.Qid = respParam["queryId"];
                    cb.RespTime = DateTime.ParseExact(respParam["txnTime"], "yyyyMMddHHmmss", CultureInfo.CurrentCulture);
                    cb.Type = respCode == "00" ? SuccessType.Success : SuccessType.Fail;
                    cb.CupReserved = respParam.ContainsKey("reqReserved") ?  respParam["reqReserved"]: "";
                }
                else
                {
                    // The whole parameter dictionary is logged before the Fail result is returned.
                    log.Info("验证签名参数", respParam);
                    cb.Type = SuccessType.Fail;
                    cb.Msg = "验证签名失败";
                }
            }
            else
            {
                cb.Type = SuccessType.Fail;
                cb.Msg = "未获取到付款信息";

            }
            return cb;
        }
    }

}
