/*
 * Checks Alipay mobile callbacks with MD5 against Config.Key. Page returns are verified over
 * parameters prepared by Submit.FilterPara and CreateLinkString, while asynchronous notifications
 * are verified over four named fields in a fixed order. Both methods return false at once when
 * sign is empty.
 */
using System.Collections.Generic;

namespace PaymentLib.MAli
{
    /// <summary>
    /// 手机支付宝返回和通知的验签(MD5)
    /// </summary>
    internal class Notify
    {
        /// <summary>
        /// 页面跳转返回：除sign外的参数排序后验签
        /// </summary>
        public bool VerifyReturn(Dictionary<string, string> inputPara, string sign)
        {
            string preSignStr = Submit.CreateLinkString(Submit.FilterPara(inputPara));
            return !string.IsNullOrEmpty(sign) && AlipayMD5.Verify(preSignStr, sign, Config.Key, Config.Input_charset);
        }

        /// <summary>
        /// 异步通知：按service、v、sec_id、notify_data的固定次序验签
        /// </summary>
        public bool VerifyNotify(Dictionary<string, string> inputPara, string sign)
        {
            // A missing field becomes an empty value, so the text always has all four parts; for
            // example, input holding only service=x gives service=x&v=&sec_id=&notify_data=.
            string preSignStr = "service=" + Get(inputPara, "service") + "&v=" + Get(inputPara, "v")
                + "&sec_id=" + Get(inputPara, "sec_id") + "&notify_data=" + Get(inputPara, "notify_data");
            return !string.IsNullOrEmpty(sign) && AlipayMD5.Verify(preSignStr, sign, Config.Key, Config.Input_charset);
        }

        /// <summary>
        /// MD5方式的notify_data是明文，原样返回
        /// </summary>
        public Dictionary<string, string> Decrypt(Dictionary<string, string> inputPara)
        {
            // Returns the same dictionary instance rather than a copy, so later changes made
            // through the result also change the input.
            return inputPara;
        }

        private static string Get(Dictionary<string, string> para, string key)
        {
            string value;
            // TryGetValue avoids a KeyNotFoundException when a field is absent.
            return para.TryGetValue(key, out value) ? value : "";
        }
    }
}
