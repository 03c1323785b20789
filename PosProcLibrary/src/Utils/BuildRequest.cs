/*
 * Turns a sorted parameter set into the signed set that payment and gift-card requests send. Each
 * builder first runs FilterPara, which drops sign, sign_type and empty values and keeps key order.
 * It then joins the rest with Core.CreateLinkString and hashes that string with the key. Only
 * after hashing does it add sign, and sign_type in every variant except the WeChat one, so neither
 * takes part in its own digest.
 */
using System.Collections.Generic;


namespace PosProcLibrary.Utils
{
    /// <summary>
    /// 生成带签名的请求参数: 去掉空值和签名参数, 按参数名排序后签名
    /// </summary>
    public class BuildRequest
    {
        /// <summary>
        /// 除去空值和签名参数 (sign, sign_type)
        /// </summary>
        private static Dictionary<string, string> FilterPara(SortedDictionary<string, string> dicArrayPre)
        {
            Dictionary<string, string> dicArray = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> temp in dicArrayPre)
            {
                // The key test ignores case, so SIGN or Sign_Type are dropped too; a parameter
                // whose value is null or empty is neither signed nor returned, so it is never
                // sent.
                if (temp.Key.ToLower() != "sign" && temp.Key.ToLower() != "sign_type" && !string.IsNullOrEmpty(temp.Value))
                {
                    dicArray.Add(temp.Key, temp.Value);
                }
            }
            return dicArray;
        }

        /// <summary>
        /// 微信: sign = MD5(key1=value1&amp;...&amp;key=KEY) 大写
        /// </summary>
        public static Dictionary<string, string> BuildRequestPara_wx(SortedDictionary<string, string> sParaTemp, string sign_type, string key, string _input_charset)
        {
            Dictionary<string, string> sPara = FilterPara(sParaTemp);
            // With {appid=a, mch_id=b} and key K the digest input is appid=a&mch_id=b&key=K; the
            // order comes from the SortedDictionary, so the other side must sort keys the same way
            // to get the same digest.
            string prestr = Core.CreateLinkString(sPara) + "&key=" + key;
            sPara.Add("sign", Encrypt.GetMD5(prestr, _input_charset).ToUpper());
            return sPara;
        }

        /// <summary>
        /// 支付宝(MD5): sign = MD5(key1=value1&amp;...&amp;key=KEY) 小写, 加 sign 和 sign_type
        /// </summary>
        public static Dictionary<string, string> BuildRequestPara_zfb(SortedDictionary<string, string> sParaTemp, string sign_type, string key, string _input_charset)
        {
            Dictionary<string, string> sPara = FilterPara(sParaTemp);
            sPara.Add("sign", Encrypt.MD5Sign(Core.CreateLinkString(sPara), key, _input_charset));
            sPara.Add("sign_type", sign_type);
            return sPara;
        }

        /// <summary>
        /// 礼品卡(原来的验证方式): 同支付宝 MD5
        /// </summary>
        public static Dictionary<string, string> BuildRequestPara_hd(SortedDictionary<string, string> sParaTemp, string sign_type, string key, string _input_charset)
        {
            return BuildRequestPara_zfb(sParaTemp, sign_type, key, _input_charset);
        }

        /// <summary>
        /// 礼品卡(新的验证方式): sign = MD5(key1=value1&amp;...&amp;key=KEY) 大写, 加 sign 和 sign_type
        /// </summary>
        public static Dictionary<string, string> BuildRequestPara_hd2(string posId, string logPath, SortedDictionary<string, string> sParaTemp, string sign_type, string key, string _input_charset)
        {
            Dictionary<string, string> sPara = FilterPara(sParaTemp);
            string prestr = Core.CreateLinkString(sPara);
            // The logged source string shows the key as ***; the real key is appended only to the
            // digest input on the next line.
            CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, posId, logPath, "[BuildRequestPara_hd2] 签名原串:" + prestr + "&key=***");
            sPara.Add("sign", Encrypt.GetMD5(prestr + "&key=" + key, _input_charset).ToUpper());
            sPara.Add("sign_type", sign_type);
            return sPara;
        }
    }
}
