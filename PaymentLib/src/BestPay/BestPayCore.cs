/*
 * Talks to the BestPay endpoints configured in a BestePayBaseInfo. It creates a prestore order,
 * builds the encrypted cashier redirect URL, queries an order, requests a refund, and checks signs
 * on replies and callbacks. Each request first copies the merchant id and other settings from
 * baseInfo into the caller's parameter object, which is changed in place. It then computes an MD5
 * MAC over a fixed subset of fields plus the data key, and sends the fields as a form body or, for
 * payment, encrypts them into a URL. Replies are '&'-separated text for order creation and JSON
 * with success, result and errorCode fields elsewhere. Only PayBestPayOrder makes a second call,
 * fetching a fresh public key each time.
 */
using System;
using System.Linq;
using System.Text;
using PaymentLib.BestPay.Model;
using PaymentLib.BestPay.Util;
using Newtonsoft.Json;
using System.Web;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;

namespace PaymentLib.BestPay
{
    public class BestPayCore : PayBase
    {
        /// <summary>
        /// Settings read on every call rather than copied at construction, so changes to this
        /// object take effect on the next request.
        /// </summary>
        public BestePayBaseInfo baseInfo;
        public BestPayCore(BestePayBaseInfo info)
        {
            this.baseInfo = info;
        }

        #region 预存接口

        /// <summary>
        /// /预存----创建预存订单
        /// </summary>
        public BaseResultInfo CreateBestPayOrder(CreateOrderParamInfo param)
        {
            BaseResultInfo resultinfo = new BaseResultInfo() { flag = false };

            StringBuilder temp = new StringBuilder();
            // MERCHANTID must be filled before the MAC is computed, because the MAC covers it
            // together with ORDERSEQ, ORDERREQTRANSEQ, ORDERREQTIME and RISKCONTROLINFO; every
            // other field is sent unsigned.
            param.MERCHANTID = baseInfo.merchantId;
            param.MAC = GetCreateBestPayOrderMac(param, baseInfo.dataKey);
            // Fields go out in this fixed order, and a null value comes out as an empty one, e.g.
            // 'SUBMERCHANTID=', since string concatenation turns null into an empty string.
            temp.Append("MERCHANTID=" + param.MERCHANTID);
            temp.Append("&SUBMERCHANTID=" + param.SUBMERCHANTID);
            temp.Append("&ORDERSEQ=" + param.ORDERSEQ);
            temp.Append("&ORDERREQTRANSEQ=" + param.ORDERREQTRANSEQ);
            temp.Append("&ORDERREQTIME=" + param.ORDERREQTIME);
            temp.Append("&TRANSCODE=" + param.TRANSCODE);
            temp.Append("&ORDERAMT=" + param.ORDERAMT);
            temp.Append("&ORDERCCY=" + param.ORDERCCY);
            temp.Append("&SERVICECODE=" + param.SERVICECODE);
            temp.Append("&PRODUCTID=" + param.PRODUCTID);
            temp.Append("&PRODUCTDESC=" + Uri.EscapeDataString(param.PRODUCTDESC ?? string.Empty));
            temp.Append("&LOGINNO=" + param.LOGINNO);
            temp.Append("&PROVINCECODE=" + param.PROVINCECODE);
            temp.Append("&CITYCODE=" + param.CITYCODE);
            temp.Append("&DIVDETAILS=" + param.DIVDETAILS);
            temp.Append("&ENCODETYPE=" + param.ENCODETYPE);
            temp.Append("&MAC=" + param.MAC);
            temp.Append("&SESSIONKEY=" + param.SESSIONKEY);
            temp.Append("&ENCODE=" + param.ENCODE);
            temp.Append("&ATTACH=" + Uri.EscapeDataString(param.ATTACH ?? string.Empty));
            temp.Append("&REQUESTSYSTEM=" + param.REQUESTSYSTEM);
            temp.Append("&RISKCONTROLINFO=" + param.RISKCONTROLINFO);
            temp.Append("&MCHNT_BR_CODE=" + param.MCHNT_BR_CODE);

            // '+' is escaped so it is not read as a space by the form decoder; the product
            // description and attach values are escaped in full above, while other values are
            // sent as they are.
            string paramstr = temp.ToString().Replace("+", "%2B");
            log.Info("BestPay-CreateBestPayOrder-paramstr", paramstr);
            
            // Posted as a form body to submitUrl; unlike the query and refund calls, the reply is
            // plain text rather than JSON.
            var result = WebUtil.RequestPostData(baseInfo.submitUrl, paramstr, "application/x-www-form-urlencoded");
            log.Info("BestPay-CreateBestPayOrder-result", result);
            // The reply is expected to be '&'-separated with the code first and the message
            // second. An empty reply returns a failed result, and a reply without '&' uses the
            // whole reply as the message.
            if (string.IsNullOrEmpty(result))
            {
                return resultinfo;
            }
            string[] resultlist = result.Split('&');
            // Both '00' and '1101' count as success. Any other first field, e.g. a reply '01&bad
            // seq', gives flag false with code '01' and msg 'bad seq'; data keeps the whole reply
            // either way.
            if (resultlist[0] == "00" ||resultlist[0] == "1101")
            {
                resultinfo.flag = true;
            }
            resultinfo.code = resultlist[0] ;
            resultinfo.msg = resultlist.Length > 1 ? resultlist[1] : result;
            resultinfo.data = result;

            return resultinfo;
        }

        /// <summary>
        /// Fetches the public key and its index used by PayBestPayOrder. Returns null when the
        /// reply is empty, does not parse into a JObject, or has a success value other than 'true'
        /// in any letter case. Otherwise the nested 'result' value is deserialized into
        /// PubKeyResultInfo, so callers must handle null.
        /// </summary>
        public PubKeyResultInfo BestPay_GetPubKey()
        {
            PubKeyResultInfo result = null;
            
            string iurl = baseInfo.pubKeyUrl;

            // The request body is this four-value content object serialized to JSON; the first
            // three values are left empty and only the fourth carries a value.
            ContentCls<string, string, string, string> temp = new ContentCls<string, string, string, string>("" ,"", "", "INTER.SYSTEM.001");

            string ContentType = "application/json";

            string iparamstr = Newtonsoft.Json.JsonConvert.SerializeObject(temp);
            string weixinResult = WebUtil.RequestPostData(iurl, iparamstr, ContentType);

            log.Info("BestPay-BestPay_GetPubKey-result", weixinResult);

            if (string.IsNullOrEmpty(weixinResult))
            {
                return result;
            }
            JObject jb = WebUtil.ConvertToJObject(weixinResult);

            if (jb != null)
            {
                if (WebUtil.GetJObjectValue(jb, "success").ToUpper() == "TRUE")
                {
                    result = JsonConvert.DeserializeObject<PubKeyResultInfo>(WebUtil.GetJObjectValue(jb, "result"));
                }
            }
            return result;
        }

        /// <summary>
        /// /预存----订单提交--跳转收银台---需要登录
        /// </summary>
        public BaseResultInfo PayBestPayOrder(PayOrderParamInfo payparaminfo)
        {
            BaseResultInfo resultinfo = new BaseResultInfo() { flag = false };

            StringBuilder temp = new StringBuilder();
            // These four values come from baseInfo and overwrite anything the caller set. They
            // must be set before the sign, which covers MERCHANTID, MERCHANTPWD and
            // BACKMERCHANTURL; BEFOREMERCHANTURL is sent but not signed.
            payparaminfo.MERCHANTPWD = baseInfo.tradeKey;
            payparaminfo.MERCHANTID = baseInfo.merchantId;
            payparaminfo.BEFOREMERCHANTURL = baseInfo.payBeforeUrl;
            payparaminfo.BACKMERCHANTURL = baseInfo.payBackUrl;
           
            payparaminfo.SIGN = GetPayBestPayOrderSign(payparaminfo, baseInfo.dataKey);

            // Required fields are appended even when empty. The guarded ones below (WAPCHANNEL,
            // REMARK, CITYCODE, PROVINCECODE, tid, key_index, key_tid) are left out entirely when
            // null or empty. Unlike CreateBestPayOrder, no value is URL-escaped here, because the
            // whole string is encrypted instead.
            temp.Append("SERVICE=" + payparaminfo.SERVICE);
            temp.Append("&MERCHANTID=" + payparaminfo.MERCHANTID);
            temp.Append("&MERCHANTPWD=" + payparaminfo.MERCHANTPWD);
            temp.Append("&SUBMERCHANTID=" + payparaminfo.SUBMERCHANTID);
            temp.Append("&BEFOREMERCHANTURL=" + payparaminfo.BEFOREMERCHANTURL);
            temp.Append("&BACKMERCHANTURL=" + payparaminfo.BACKMERCHANTURL);
            temp.Append("&SIGNTYPE=" + payparaminfo.SIGNTYPE);
            temp.Append("&SIGN=" + payparaminfo.SIGN);
            if (!string.IsNullOrEmpty(payparaminfo.WAPCHANNEL))
            {
               temp.Append("&WAPCHANNEL=" + payparaminfo.WAPCHANNEL);
            }
            temp.Append("&USERLANGUAGE=" + payparaminfo.USERLANGUAGE);
            if (!string.IsNullOrEmpty(payparaminfo.REMARK))
            {
                temp.Append("&REMARK=" + payparaminfo.REMARK);
            }
            temp.Append("&ORDERSEQ=" + payparaminfo.ORDERSEQ);
            temp.Append("&ORDERREQTRANSEQ=" + payparaminfo.ORDERREQTRANSEQ);
            temp.Append("&ORDERTIME=" + payparaminfo.ORDERTIME);
            temp.Append("&ORDERVALIDITYTIME=" + payparaminfo.ORDERVALIDITYTIME);
            temp.Append("&ORDERAMOUNT=" + payparaminfo.ORDERAMOUNT);
            temp.Append("&CURTYPE=" + payparaminfo.CURTYPE);
            temp.Append("&PRODUCTID=" + payparaminfo.PRODUCTID);
            temp.Append("&PRODUCTDESC=" + payparaminfo.PRODUCTDESC);
            temp.Append("&SUBJECT=" + payparaminfo.SUBJECT);
            temp.Append("&PRODUCTAMOUNT=" + payparaminfo.PRODUCTAMOUNT);
            temp.Append("&ATTACHAMOUNT=" + payparaminfo.ATTACHAMOUNT);
            temp.Append("&ATTACH=" + payparaminfo.ATTACH);
            temp.Append("&DIVDETAILS=" + payparaminfo.DIVDETAILS);
            temp.Append("&ACCOUNTID=" + payparaminfo.ACCOUNTID);
            temp.Append("&CUSTOMERID=" + payparaminfo.CUSTOMERID);
            temp.Append("&USERIP=" + payparaminfo.USERIP);
            temp.Append("&BUSITYPE=" + payparaminfo.BUSITYPE);
            temp.Append("&SWTICHACC=" + payparaminfo.SWTICHACC);
            if (!string.IsNullOrEmpty(payparaminfo.CITYCODE))
            {
                temp.Append("&CITYCODE=" + payparaminfo.CITYCODE);
            }
            if (!string.IsNullOrEmpty(payparaminfo.PROVINCECODE))
            {
                temp.Append("&PROVINCECODE=" + payparaminfo.PROVINCECODE);
            }
            if (!string.IsNullOrEmpty(payparaminfo.tid))
            {
                temp.Append("&tid=" + payparaminfo.tid);
            }
            if (!string.IsNullOrEmpty(payparaminfo.key_index))
            {
                temp.Append("&key_index=" + payparaminfo.key_index);
            }
            if (!string.IsNullOrEmpty(payparaminfo.key_tid))
            {
                temp.Append("&key_tid=" + payparaminfo.key_tid);
            }
            
            // The public key is fetched after the plain string is built and before anything is
            // encrypted. If it cannot be fetched, the method returns flag false with errormsg set
            // and data unset.
            PubKeyResultInfo data = BestPay_GetPubKey();

            if (data == null)
            {
                resultinfo.errormsg = "支付公钥接口获取信息失败";
                return resultinfo;
            }
            
            // A key from GetRandom is drawn on every call and used both for the AES step and,
            // through RSA.SignData, as encryKey.
            string key = GetRandom(32, false);

            //AES加密 明文
            string paramstr = temp.ToString();
            //添加去除 密码参数
            Regex re = new Regex("(^|&)MERCHANTPWD=([^&]*)");
            // Only the logged copy has the password value blanked, e.g. '...&MERCHANTPWD=abc&...'
            // is logged as '...&MERCHANTPWD=&...'; the string passed to AES below still carries
            // it.
            log.Info("BestPay-PayBestPayOrder-paramstr", re.Replace(paramstr, "&MERCHANTPWD="));
            
            string encryStr = WebUtil.AESE128_CBC_PKCS7_ENCRY(paramstr, key);

            //RSA 加密key
            string sendRSAencryKey = RSA.SignData(key, data.pubKey);

            // Fixed platform tag appended to every cashier URL.
            string platform = "wap_3.0";
            // keyIndex is the index returned together with the public key. Every '+' in the
            // finished URL, including any in encryKey and encryStr, becomes %2B so it is not
            // decoded as a space.
            string resultUrl = string.Format("{0}?keyIndex={1}&encryKey={2}&encryStr={3}&platform={4}",baseInfo.payUrl, data.keyIndex, sendRSAencryKey, encryStr, platform).Replace("+", "%2B");
            
            log.Info("BestPay-PayBestPayOrder-resultUrl", resultUrl);

            resultinfo.flag = true;
            resultinfo.data = resultUrl;

            return resultinfo;
        }

        /// <summary>
        /// /查询订单
        /// </summary>
        public BaseResultInfo SreachBestPayOrder(SearchOrderPayParamInfo paramInfo)
        {
            BaseResultInfo resultinfo = new BaseResultInfo() { flag = false };

            // merchantId is copied in before the MAC. The MAC uses upper-case names (MERCHANTID,
            // ORDERNO, ORDERREQNO, ORDERDATE) while the form body below uses the camel-case ones,
            // so the two strings differ but cover the same four values.
            paramInfo.merchantId = baseInfo.merchantId;
            string mac = GetSreachOrderMac(paramInfo, baseInfo.dataKey);

            StringBuilder tempbuilder = new StringBuilder();
            tempbuilder.Append("merchantId=" + paramInfo.merchantId);
            tempbuilder.Append("&orderNo=" + paramInfo.orderNo);
            tempbuilder.Append("&orderReqNo=" + paramInfo.orderReqNo);
            tempbuilder.Append("&orderDate=" + paramInfo.orderDate);
            tempbuilder.Append("&mac=" + mac);

            log.Info("BestPay-SreachBestPayOrder-paramstr", tempbuilder.ToString());
            
            // The reply is read as JSON; 'result' holds a second JSON string with the order fields
            // and their sign.
            var result = WebUtil.RequestPostData(baseInfo.searchPayUrl, tempbuilder.ToString(), "application/x-www-form-urlencoded");
            log.Info("BestPay-SreachBestPayOrder-result", result);

            JObject jb = WebUtil.ConvertToJObject(result);

            if (jb != null)
            {
                if (WebUtil.GetJObjectValue(jb, "success").ToUpper() == "TRUE")
                {
                    string resultdata = WebUtil.GetJObjectValue(jb, "result");
                    SearchOrderPayResultInfo orderresult = JsonConvert.DeserializeObject<SearchOrderPayResultInfo>(resultdata);

                    // The sign is recomputed over the deserialized fields and compared with exact
                    // string equality, so only an upper-case sign from the reply can match.
                    if (GetSreachOrderResultSign(orderresult, baseInfo.dataKey) == orderresult.sign)
                    {
                        resultinfo.flag = true;
                    }
                    else 
                    {
                        resultinfo.errormsg = "交易查询数据验签失败";
                    }

                    // data holds the raw result JSON whether or not the sign matched, so flag, not
                    // data, tells whether it was verified.
                    resultinfo.data = resultdata;
                }
                else 
                {
                    // On an unsuccessful reply only code is filled; errormsg then gets the generic
                    // message below.
                    resultinfo.code = WebUtil.GetJObjectValue(jb, "errorCode");
                }
            }
            // Any failure that set no message of its own (an unparsed reply, or success false)
            // ends with the generic no-result message, so errormsg is never empty when flag is
            // false.
            if (!resultinfo.flag && string.IsNullOrEmpty(resultinfo.errormsg))
            {
                resultinfo.errormsg = "查询无返回结果";
            }
              return resultinfo;
        }


        /// <summary>
        /// /预存----退款
        /// </summary>
        public BaseResultInfo RefundBestPayOrder(RefundOrderParamInfo paraminfo)
        {
            BaseResultInfo resultinfo = new BaseResultInfo() { flag = false };
 
            // merchantId and bgUrl overwrite the caller's values before the MAC. merchantPwd stays
            // as the caller set it, unlike PayBestPayOrder, which takes it from tradeKey.
            paraminfo.merchantId = baseInfo.merchantId;
            paraminfo.bgUrl = baseInfo.refundBackUrl;

            paraminfo.mac = GetCreateRefundOrderMac(paraminfo, baseInfo.dataKey);

            StringBuilder temp = new StringBuilder();
            temp.Append("merchantId=" + paraminfo.merchantId);
            temp.Append("&subMerchantId=" + paraminfo.subMerchantId);
            temp.Append("&merchantPwd=" + paraminfo.merchantPwd);
            temp.Append("&oldOrderNo=" + paraminfo.oldOrderNo);
            temp.Append("&oldOrderReqNo=" + paraminfo.oldOrderReqNo);
            temp.Append("&refundReqNo=" + paraminfo.refundReqNo);
            temp.Append("&refundReqDate=" + paraminfo.refundReqDate);
            temp.Append("&transAmt=" + paraminfo.transAmt);
            temp.Append("&ledgerDetail=" + paraminfo.ledgerDetail);
            temp.Append("&channel=" + paraminfo.channel);
            temp.Append("&mac=" + paraminfo.mac);
            temp.Append("&bgUrl=" + paraminfo.bgUrl);


            // '+' is escaped as in CreateBestPayOrder; no value is otherwise URL-escaped.
            string paramstr = temp.ToString().Replace("+", "%2B");
            
            //添加去除 密码参数
            Regex re = new Regex("(^|&)merchantPwd=([^&]*)");
            // The password value is blanked only in the logged copy; the posted body keeps it.
            log.Info("BestPay-RefundBestPayOrder-paramstr", re.Replace(paramstr, "&merchantPwd="));
            var result = WebUtil.RequestPostData(baseInfo.refundUrl, paramstr, "application/x-www-form-urlencoded");
            log.Info("BestPay-RefundBestPayOrder-result", result);

            // data starts as the sent body, so when the reply does not parse into a JObject the
            // caller gets back the request string instead of a reply.
            resultinfo.data = paramstr;
            JObject jb = WebUtil.ConvertToJObject(result);
            if (jb != null)
            {
                // flag is never set in this method and stays false on every path. A successful
                // reply shows as data replaced by its result value, with code and errormsg unset.
                if (WebUtil.GetJObjectValue(jb, "success").ToUpper() == "TRUE")
                {
                    resultinfo.data = WebUtil.GetJObjectValue(jb, "result");
                }
                else
                {
                    resultinfo.code = WebUtil.GetJObjectValue(jb, "errorCode");
                    resultinfo.errormsg = WebUtil.GetJObjectValue(jb, "errorMsg");
                }
            }
            return resultinfo;
        }
        /// <summary>
        /// Checks a payment callback by recomputing its sign with dataKey and comparing it with
        /// SIGN case-sensitively; since the computed value is upper-case, a lower-case SIGN fails.
        /// </summary>
        public bool VerifyPayResultData(OrderPayAsyncResultInfo info)
        {
            string sign =  GetSreachOrderResultAsyncSign(info, baseInfo.dataKey);
            return info.SIGN == sign;
        }

        #endregion


        #region 处理

        /// <summary>
        /// 预存------创建预存订单Mac
        /// </summary>
        public string GetCreateBestPayOrderMac(CreateOrderParamInfo paraminfo, string key)
        {
            StringBuilder tempbuilder = new StringBuilder();
            tempbuilder.Append("MERCHANTID=" + paraminfo.MERCHANTID);
            tempbuilder.Append("&ORDERSEQ=" + paraminfo.ORDERSEQ);
            tempbuilder.Append("&ORDERREQTRANSEQ=" + paraminfo.ORDERREQTRANSEQ);
            tempbuilder.Append("&ORDERREQTIME=" + paraminfo.ORDERREQTIME);
            tempbuilder.Append("&RISKCONTROLINFO=" + paraminfo.RISKCONTROLINFO);
            tempbuilder.Append("&KEY=" + key);

            string mac = WebUtil.GetMD5(tempbuilder.ToString(), "UTF-8").ToUpper();
            return mac;
        }
        /// <summary>
        /// 预存------预存订单提交Sign
        /// </summary>
        public string GetPayBestPayOrderSign(PayOrderParamInfo paramInfo, string key)
        {
            StringBuilder tempbuilder = new StringBuilder();
            tempbuilder.Append("SERVICE=" + paramInfo.SERVICE);
            tempbuilder.Append("&MERCHANTID=" + paramInfo.MERCHANTID);
            tempbuilder.Append("&MERCHANTPWD=" + paramInfo.MERCHANTPWD);
            tempbuilder.Append("&SUBMERCHANTID=" + paramInfo.SUBMERCHANTID);
            tempbuilder.Append("&BACKMERCHANTURL=" + paramInfo.BACKMERCHANTURL);
            tempbuilder.Append("&ORDERSEQ=" + paramInfo.ORDERSEQ);
            tempbuilder.Append("&ORDERREQTRANSEQ=" + paramInfo.ORDERREQTRANSEQ);
            tempbuilder.Append("&ORDERTIME=" + paramInfo.ORDERTIME);
            tempbuilder.Append("&ORDERVALIDITYTIME=" + paramInfo.ORDERVALIDITYTIME);
            tempbuilder.Append("&CURTYPE=" + paramInfo.CURTYPE);
            tempbuilder.Append("&ORDERAMOUNT=" + paramInfo.ORDERAMOUNT);
            tempbuilder.Append("&SUBJECT=" + paramInfo.SUBJECT);
            tempbuilder.Append("&PRODUCTID=" + paramInfo.PRODUCTID);
            tempbuilder.Append("&PRODUCTDESC=" + paramInfo.PRODUCTDESC);
            tempbuilder.Append("&CUSTOMERID=" + paramInfo.CUSTOMERID);
            tempbuilder.Append("&SWTICHACC=" + paramInfo.SWTICHACC);
            tempbuilder.Append("&KEY=" + key);

            string mac = WebUtil.GetMD5(tempbuilder.ToString(), "UTF-8").ToUpper();
            return mac;
        }
        /// <summary>
        /// 预存------查询订单Mac
        /// </summary>
        public string GetSreachOrderMac(SearchOrderPayParamInfo paramInfo, string key)
        {
            StringBuilder tempbuilder = new StringBuilder();
            tempbuilder.Append("MERCHANTID=" + paramInfo.merchantId);
            tempbuilder.Append("&ORDERNO=" + paramInfo.orderNo);
            tempbuilder.Append("&ORDERREQNO=" + paramInfo.orderReqNo);
            tempbuilder.Append("&ORDERDATE=" + paramInfo.orderDate);
            tempbuilder.Append("&KEY=" + key);

            string mac = WebUtil.GetMD5(tempbuilder.ToString(), "UTF-8").ToUpper();
            return mac;
        }

        /// <summary>
        /// 预存------查询后验签
        /// </summary>
        public string GetSreachOrderResultSign(SearchOrderPayResultInfo paramInfo, string key)
        {
            string signstr = string.Empty;
            StringBuilder tempbuilder = new StringBuilder();
            tempbuilder.Append("MERCHANTID=" + paramInfo.merchantId);
            tempbuilder.Append("&ORDERNO=" + paramInfo.orderNo);
            tempbuilder.Append("&ORDERREQNO=" + paramInfo.orderReqNo);
            tempbuilder.Append("&ORDERDATE=" + paramInfo.orderDate);
            tempbuilder.Append("&OURTRANSNO=" + paramInfo.ourTransNo);
            tempbuilder.Append("&TRANSAMT=" + paramInfo.transAmt);
            tempbuilder.Append("&TRANSSTATUS=" + paramInfo.transStatus);
            tempbuilder.Append("&ENCODETYPE=" + paramInfo.encodeType);
            tempbuilder.Append("&KEY=" + key);

            string mac = WebUtil.GetMD5(tempbuilder.ToString(), "UTF-8").ToUpper();
            return mac;
        }

        /// <summary>
        /// 预存------预存后验签
        /// </summary>
        public string GetSreachOrderResultAsyncSign(OrderPayAsyncResultInfo paramInfo, string key)
        {
            string signstr = string.Empty;
            StringBuilder tempbuilder = new StringBuilder();
            tempbuilder.Append("UPTRANSEQ=" + paramInfo.UPTRANSEQ);
            tempbuilder.Append("&MERCHANTID=" + paramInfo.MERCHANTID);
            tempbuilder.Append("&ORDERSEQ=" + paramInfo.ORDERSEQ);
            tempbuilder.Append("&ORDERAMOUNT=" + paramInfo.ORDERAMOUNT);
            tempbuilder.Append("&RETNCODE=" + paramInfo.RETNCODE);
            tempbuilder.Append("&RETNINFO=" + paramInfo.RETNINFO);
            tempbuilder.Append("&TRANDATE=" + paramInfo.TRANDATE);
            tempbuilder.Append("&KEY=" + key);

            string mac = WebUtil.GetMD5(tempbuilder.ToString(), "UTF-8").ToUpper();
            return mac;
        }


        /// <summary>
        /// /预存------退款MAC
        /// </summary>
        public string GetCreateRefundOrderMac(RefundOrderParamInfo paramInfo, string dataKey)
        {
            StringBuilder tempbuilder = new StringBuilder();
            tempbuilder.Append("MERCHANTID=" + paramInfo.merchantId);
            tempbuilder.Append("&MERCHANTPWD=" + paramInfo.merchantPwd);
            tempbuilder.Append("&OLDORDERNO=" + paramInfo.oldOrderNo);
            tempbuilder.Append("&OLDORDERREQNO=" + paramInfo.oldOrderReqNo);
            tempbuilder.Append("&REFUNDREQNO=" + paramInfo.refundReqNo);
            tempbuilder.Append("&REFUNDREQDATE=" + paramInfo.refundReqDate);
            tempbuilder.Append("&TRANSAMT=" + paramInfo.transAmt);
            tempbuilder.Append("&LEDGERDETAIL=" + paramInfo.ledgerDetail);
            tempbuilder.Append("&KEY=" + dataKey);

            string mac = WebUtil.GetMD5(tempbuilder.ToString(), "UTF-8").ToUpper();
            return mac;
        }

        /// <summary>
        /// /预存------退款回调  
        /// </summary>
        public string GetOrderRefundResultMac(OrderRefundResultInfo paramInfo, string dataKey)
        {

            StringBuilder tempbuilder = new StringBuilder();
            tempbuilder.Append("MERCHANTCODE=" + paramInfo.merchantCode);
            tempbuilder.Append("&OLDORDERNO=" + paramInfo.oldOrderNo);
            tempbuilder.Append("&OLDORDERREQNO=" + paramInfo.oldOrderReqNo);
            tempbuilder.Append("&OURTRANSNO=" + paramInfo.ourTransNo);
            tempbuilder.Append("&REFUNDREQNO=" + paramInfo.refundReqNo);
            tempbuilder.Append("&TRANSAMT=" + paramInfo.transAmt);
            tempbuilder.Append("&TRANSSTATUS=" + paramInfo.transStatus);
            tempbuilder.Append("&KEY=" + dataKey);

            string mac = WebUtil.GetMD5(tempbuilder.ToString(), "UTF-8").ToUpper();
            return mac;
        }
        #endregion



    }
}
