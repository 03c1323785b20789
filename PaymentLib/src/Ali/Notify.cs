/*
 * Checks an incoming Alipay notification in two parts. First, the sign must match an MD5 signature
 * rebuilt from the filtered, key-sorted parameters using Submit's static helpers and the key in
 * the AliBaseInfo given to the constructor. Second, when a notify_id is present, a GET to the
 * gateway must return exactly the text true. Verify returns true only when both parts pass.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace PaymentLib.Ali
{
    /// <summary>
    /// 支付宝通知的验证：签名按Submit的规则用本实例设置的Sign验证；有notify_id时再向网关确认通知为真
    /// </summary>
    internal class Notify
    {
        AliBaseInfo baseinfo;
        public Notify(AliBaseInfo info)
        {
            baseinfo = info;
        }

        public bool Verify(SortedDictionary<string, string> inputPara, string notify_id, string sign)
        {
            // The signature is always checked, even when the gateway check will decide the result.
            bool isSign = GetSignVeryfy(inputPara, sign);
            // Starts as true so that without a notify_id only the signature decides; for example,
            // an empty notify_id with a matching sign returns true.
            string responseTxt = "true";
            if (!string.IsNullOrEmpty(notify_id))
            {
                responseTxt = GetResponseTxt(notify_id);
            }
            return responseTxt == "true" && isSign;
        }

        private bool GetSignVeryfy(SortedDictionary<string, string> inputPara, string sign)
        {
            string preSignStr = Submit.CreateLinkString(Submit.FilterPara(inputPara));
            return !string.IsNullOrEmpty(sign) && AlipayMD5.Verify(preSignStr, sign, baseinfo.Sign, baseinfo.Input_charset);
        }

        /// <summary>
        /// 向网关查询notify_id是否为支付宝发出的通知
        /// </summary>
        private string GetResponseTxt(string notify_id)
        {
            // GateUri is used directly as the prefix of the query, so no separator is added here,
            // and notify_id is appended without URL encoding.
            string veryfy_url = baseinfo.GateUri + "service=notify_verify&partner=" + baseinfo.Partner + "&notify_id=" + notify_id;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(veryfy_url);
                // The timeout is 120000 ms, so a slow gateway can block the caller for up to two
                // minutes.
                request.Timeout = 120000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.Default))
                {
                    // The reply is decoded with Encoding.Default, the platform default encoding,
                    // not with Input_charset.
                    return reader.ReadToEnd();
                }
            }
            catch (WebException exp)
            {
                // A WebException becomes a text that never equals true, so Verify returns false
                // instead of throwing; other exception types are not caught here.
                return "错误：" + exp.Message;
            }
        }
    }
}
