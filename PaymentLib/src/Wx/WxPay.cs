/*
 * Handles a payment gateway that exchanges signed xml, covering placing an order, querying it and
 * reading payment notifications. Each outgoing call fills an ordinal-sorted dictionary, signs it
 * with CommonUtil.GetSign and baseinfo.Sign, posts it as text/xml in UTF-8 through
 * PayBase.GetResponse and deserializes the reply with XmlSerializer. Replies are judged in a fixed
 * order: return_code, then the reply's own signature, then result_code. That gives Error, Error,
 * Fail or Success in the returned CallBackInfo, with Wait for unpaid queries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace PaymentLib.Wx
{
    /// <summary>
    /// 微信支付：统一下单、订单查询、支付结果通知。报文为xml，签名见CommonUtil.GetSign
    /// </summary>
    public class WxPay : PayBase
    {
        private PayBaseInfo baseinfo;

        public WxPay(PayBaseInfo info)
        {
            baseinfo = info;
            // Replaces the GBK default, so request bodies and replies are both handled as UTF-8.
            BaseEncoding = Encoding.UTF8;
        }

        /// <summary>
        /// 统一下单。成功时CupReserved为prepay_id；JSAPI时CupReserved2为前端调起支付的参数(json)，否则为code_url
        /// </summary>
        public CallBackInfo Wx_GetEwm(EwmInfo info)
        {
            CallBackInfo cbi = new CallBackInfo() { BankType = baseinfo.BankType };
            SortedDictionary<string, string> dic = new SortedDictionary<string, string>(StringComparer.Ordinal);
            dic["appid"] = Pram("Appid");
            dic["mch_id"] = baseinfo.MerId;
            dic["notify_url"] = baseinfo.BackEndUrl;
            // An empty or missing Trade_type falls back to NATIVE.
            dic["trade_type"] = string.IsNullOrEmpty(Pram("Trade_type")) ? "NATIVE" : Pram("Trade_type");
            // Caller keys are lowercased and written after the fixed fields, so they can override
            // them. Out_trade_no becomes out_trade_no, SubOpenid becomes openid, and an Appid
            // entry would replace the configured appid. A null AppPram throws here.
            foreach (KeyValuePair<string, string> p in info.AppPram)
            {
                // 小程序/公众号的用户标识
                dic[p.Key == "SubOpenid" ? "openid" : p.Key.ToLower()] = p.Value;
            }
            // Signed only after every field is in place, and GetSign ignores any sign key already
            // present.
            dic["sign"] = CommonUtil.GetSign(dic, baseinfo.Sign);
            string xml = PostXml(baseinfo.FrontPayUri, dic);
            WxPay_Qrcode_Return ret = FromXml<WxPay_Qrcode_Return>(xml);
            // Taken from the request, so OrderNumber is set even when the call fails and is empty
            // if the caller sent no out_trade_no.
            cbi.OrderNumber = GetDicValue(dic, "out_trade_no");
            // return_code is checked before CheckSign because CheckSign returns false for a reply
            // with no sign element, which would hide the gateway's return_msg.
            if (ret.return_code != "SUCCESS")
            {
                cbi.Type = SuccessType.Error;
                cbi.Msg = ret.return_msg;
            }
            else if (!CheckSign(xml))
            {
                cbi.Type = SuccessType.Error;
                cbi.Msg = ErrorMsg.E1003(baseinfo.BankType);
            }
            else if (ret.result_code != "SUCCESS")
            {
                cbi.Type = SuccessType.Fail;
                cbi.Msg = ret.err_code + "#" + ret.err_code_des;
            }
            else
            {
                cbi.Type = SuccessType.Success;
                cbi.CupReserved = ret.prepay_id;
                // For JSAPI the result is the signed JSON from JsApiParameters, and other trade
                // types return code_url.
                cbi.CupReserved2 = ret.trade_type == "JSAPI" ? JsApiParameters(dic["appid"], ret.prepay_id) : ret.code_url;
            }
            return cbi;
        }

        /// <summary>
        /// 按商户订单号查询订单。已支付为Success，未支付或支付中为Wait
        /// </summary>
        public CallBackInfo Wx_Sch(SchInfo info)
        {
            CallBackInfo cbi = new CallBackInfo() { BankType = baseinfo.BankType, OrderNumber = info.OrderNumber };
            SortedDictionary<string, string> dic = new SortedDictionary<string, string>(StringComparer.Ordinal);
            dic["appid"] = Pram("Appid");
            dic["mch_id"] = baseinfo.MerId;
            dic["out_trade_no"] = info.OrderNumber;
            // Each query gets a fresh nonce, which is included in the signed fields.
            dic["nonce_str"] = CommonUtil.CreateNoncestr();
            dic["sign"] = CommonUtil.GetSign(dic, baseinfo.Sign);
            string xml = PostXml(baseinfo.SchUri, dic);
            WxPay_SchResult ret = FromXml<WxPay_SchResult>(xml);
            if (ret.return_code != "SUCCESS")
            {
                cbi.Type = SuccessType.Error;
                cbi.Msg = ret.return_msg;
            }
            else if (!CheckSign(xml))
            {
                cbi.Type = SuccessType.Error;
                cbi.Msg = ErrorMsg.E1003(baseinfo.BankType);
            }
            else if (ret.result_code != "SUCCESS")
            {
                cbi.Type = SuccessType.Fail;
                cbi.Msg = ret.err_code + "#" + ret.err_code_des;
            }
            else
            {
                // SUCCESS fills the payment details, and NOTPAY and USERPAYING become Wait. Any
                // other state is Fail with state#description.
                switch (ret.trade_state)
                {
                    case "SUCCESS":
                        cbi.Type = SuccessType.Success;
                        cbi.Qid = ret.transaction_id;
                        cbi.OrderNumber = ret.out_trade_no;
                        cbi.OrderAmount = GetInt(ret.total_fee);
                        // ParseExact throws FormatException if time_end is missing or not in
                        // yyyyMMddHHmmss form, whereas the notification path uses TryParseExact
                        // instead.
                        cbi.RespTime = DateTime.ParseExact(ret.time_end, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                        break;
                    case "NOTPAY":
                    case "USERPAYING":
                        cbi.Type = SuccessType.Wait;
                        cbi.Msg = ret.trade_state_desc;
                        break;
                    default:
                        cbi.Type = SuccessType.Fail;
                        cbi.Msg = ret.trade_state + "#" + ret.trade_state_desc;
                        break;
                }
            }
            return cbi;
        }

        /// <summary>
        /// 解析支付结果通知(xml)
        /// </summary>
        public CallBackInfo Wx_GetPost(string xml)
        {
            CallBackInfo cbi = new CallBackInfo() { BankType = baseinfo.BankType };
            log.Info("微信支付通知", xml);
            WxPay_PayResult ret = FromXml<WxPay_PayResult>(xml);
            if (ret.return_code != "SUCCESS")
            {
                cbi.Type = SuccessType.Error;
                cbi.Msg = ret.return_msg;
            }
            else if (!CheckSign(xml))
            {
                cbi.Type = SuccessType.Error;
                cbi.Msg = ErrorMsg.E1003(baseinfo.BankType);
            }
            else
            {
                // Once the signature holds, result_code alone decides Success or Fail, and the
                // order fields are copied in either case.
                cbi.Type = ret.result_code == "SUCCESS" ? SuccessType.Success : SuccessType.Fail;
                cbi.Msg = ret.err_code + ret.err_code_des;
                cbi.OrderNumber = ret.out_trade_no;
                cbi.Qid = ret.transaction_id;
                cbi.OrderAmount = GetInt(ret.total_fee);
                cbi.CupReserved = ret.attach;
                DateTime time;
                // RespTime stays unset when time_end is absent or malformed.
                if (DateTime.TryParseExact(ret.time_end, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                    cbi.RespTime = time;
            }
            return cbi;
        }

        /// <summary>
        /// 回复微信的支付结果通知
        /// </summary>
        public void Wx_NotifyProcessResult(bool successFlag, string rMsg)
        {
            SortedDictionary<string, string> dic = new SortedDictionary<string, string>(StringComparer.Ordinal);
            dic["return_code"] = successFlag ? "SUCCESS" : "FAIL";
            dic["return_msg"] = successFlag ? "OK" : rMsg;
            // Writes into the current ASP.NET response, so this only works while handling a
            // request; HttpContext.Current is null otherwise.
            HttpContext.Current.Response.Write(CommonUtil.ArrayToXml(dic));
        }

        /// <summary>
        /// 应答的签名校验
        /// </summary>
        private bool CheckSign(string xml)
        {
            // The reply is parsed again into a flat dictionary and its sign is recomputed with the
            // same key. The comparison is exact and case-sensitive.
            Dictionary<string, string> arr = CommonUtil.XmlToArray(xml);
            string sign;
            if (!arr.TryGetValue("sign", out sign)) return false;
            return sign == CommonUtil.GetSign(arr, baseinfo.Sign);
        }

        private string JsApiParameters(string appid, string prepayId)
        {
            SortedDictionary<string, string> pay = new SortedDictionary<string, string>(StringComparer.Ordinal);
            pay["appId"] = appid;
            // Whole seconds since the Unix epoch in UTC as text; e.g. 90 seconds after it gives
            // "90".
            pay["timeStamp"] = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
            pay["nonceStr"] = CommonUtil.CreateNoncestr();
            pay["package"] = "prepay_id=" + prepayId;
            pay["signType"] = "MD5";
            // paySign covers the other five fields, all of which are in the map before signing.
            pay["paySign"] = CommonUtil.GetSign(pay, baseinfo.Sign);
            return JsonConvert.SerializeObject(pay);
        }

        private string Pram(string name)
        {
            // A null AppPram or a missing name yields an empty string.
            return baseinfo.AppPram == null ? "" : GetDicValue(baseinfo.AppPram, name);
        }

        private string PostXml(string url, IDictionary<string, string> dic)
        {
            // Disposes the response that GetResponse leaves open and decodes it with BaseEncoding.
            using (HttpWebResponse response = GetResponse(url, CommonUtil.ArrayToXml(dic), "text/xml", BaseEncoding))
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), BaseEncoding))
            {
                return reader.ReadToEnd();
            }
        }

        private static T FromXml<T>(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
