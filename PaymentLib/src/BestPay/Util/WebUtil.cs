// 功能说明: Web通讯组件.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
namespace PaymentLib.BestPay.Util
{
    /// <summary>
    /// Web应用组件类.
    /// </summary>
    public class WebUtil
    {
        /// <summary>
        /// 功能说明:AES128加密算法(CBC模式,PCKS7填充方式)
        /// </summary>
        /// <param name="inputtext">要加密的原字符</param>
        /// <param name="key">密钥</param>
        /// <returns>加密后的字符</returns>
        public static string AESE128_CBC_PKCS7_ENCRY(string inputtext, string key)
        {
            // A fixed 16-byte IV, one AES block, is used on every call, so the same text and key
            // always give the same ciphertext.
            byte[] _IV = new byte[]{ 
                0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0
            };

            // The key's UTF-8 bytes are used as the AES key directly. Sixteen bytes gives AES-128,
            // and a length outside 16, 24 or 32 bytes makes the Key assignment below throw.
            byte[] _Key = System.Text.Encoding.UTF8.GetBytes(key);
            Byte[] toEncryptArray = System.Text.Encoding.UTF8.GetBytes(inputtext);

            RijndaelManaged rDel = new RijndaelManaged();

            rDel.KeySize = 128;
            rDel.BlockSize = 128;
            rDel.Key = _Key;
            rDel.IV = _IV;
            rDel.Mode = CipherMode.CBC;
            rDel.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = rDel.CreateEncryptor();
            // PKCS7 always adds 1 to 16 bytes of padding, so a 20-byte input and a 16-byte input
            // both give 32 bytes.
            Byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

            // The ciphertext is returned as Base64; for example, 32 bytes become 44 characters.
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// 功能说明: 请求Web接口数据(post请求.)
        /// </summary>
        /// <param name="POSTURL">请求的URL</param>
        /// <param name="PostData">请求的参数串</param>
        /// <returns>返回接口返回的字符串</returns>
        public static string RequestPostData(string POSTURL, string PostData, string contentypestr = "application/x-www-form-urlencoded")
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(POSTURL);
            request.Method = "POST";
            // The body is encoded as UTF-8 whatever charset the content type names. ContentLength
            // must equal the byte count, not the character count.
            byte[] postdatabyte = new UTF8Encoding().GetBytes(PostData);
            request.ContentType = contentypestr;
            request.ContentLength = postdatabyte.Length;
            // 30000 ms is the 30-second limit for getting the request stream and the response;
            // when it runs out, a WebException is thrown.
            request.Timeout = 30000;
            using (System.IO.Stream stream = request.GetRequestStream())
            {
                stream.Write(postdatabyte, 0, postdatabyte.Length);
            }

            HttpWebResponse objResponse;

            // GetResponse throws WebException for error statuses such as 404 or 500, so only
            // successful responses reach the reader.
            objResponse = (HttpWebResponse)request.GetResponse();

            string content = string.Empty;
            // The response is always decoded as UTF-8, ignoring any charset the server sends.
            Encoding enc = System.Text.Encoding.GetEncoding("UTF-8");
            using (System.IO.StreamReader sr = new System.IO.StreamReader(objResponse.GetResponseStream(), enc))
            {
                content = sr.ReadToEnd();
                sr.Close();
            }
            return content;
        }

        /// <summary>
        /// 功能说明: 请求接收程序(get方式请求).
        /// </summary>
        /// <param name="GetURL">请求Web接口的URL</param>
        /// <param name="GetData">请求的字符串</param>
        /// <returns>返回Web接口返回的字符串</returns>
        public static string RequestGetData(string GetURL, string GetData, string contentypestr = "application/x-www-form-urlencoded")
        {
            if (!string.IsNullOrEmpty(GetData))
            {
                GetURL += (GetURL.IndexOf("?") > 0) ? ((GetURL.EndsWith("?") || GetURL.EndsWith("&") || GetData.StartsWith("&")) ? GetData : ("&" + GetData)) : ("?" + GetData);
            }
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(GetURL);
            request.Method = "GET";
            new UTF8Encoding();
            request.ContentType = contentypestr;
            request.Timeout = 30000;

            HttpWebResponse objResponse;
            objResponse = (HttpWebResponse)request.GetResponse();

            string content = string.Empty;
            Encoding enc = System.Text.Encoding.GetEncoding("UTF-8");
            using (System.IO.StreamReader sr = new System.IO.StreamReader(objResponse.GetResponseStream(), enc))
            {
                content = sr.ReadToEnd();
                sr.Close();
            }
            return content;
        }

        #region 计算MD5

        /// <summary>
        /// 功能说明:对字符串进行MD5计算(小写十六进制).
        /// </summary>
        /// <param name="s">要计算的字符串</param>
        /// <param name="_input_charset">编码格式</param>
        /// <returns></returns>
        public static string GetMD5(string s, string _input_charset = "UTF-8")
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // The charset name picks the encoding before hashing, so the same text can hash
            // differently under different charsets; an unknown name throws.
            Byte[] t = md5.ComputeHash(Encoding.GetEncoding(_input_charset).GetBytes(s));
            StringBuilder sb = new StringBuilder(32);
            for (int i = 0; i < t.Length; i++)
            {
                // Each byte becomes two lowercase hex digits: 0x0a gives "a", which is padded to
                // "0a". The 16-byte hash therefore yields 32 characters.
                sb.Append(t[i].ToString("x").PadLeft(2, '0'));
            }
            return sb.ToString();
        }

        #endregion 计算MD5

        /// <summary>
        /// 功能说明: 转换json为jobject对像.
        /// </summary>
        /// <param name="jsonString">json字符.</param>
        /// <returns>JObject对像(类似字典).</returns>
        public static JObject ConvertToJObject(string jsonString)
        {
            JObject jObject = null;
            // Null or empty input returns null rather than an empty object, and malformed JSON
            // throws from the deserializer.
            if (!string.IsNullOrEmpty(jsonString))
            {
                jObject = JsonConvert.DeserializeObject<JObject>(jsonString);
            }
            return jObject;
        }

        /// <summary>
        /// 功能说明: 获取JObject中指定名称的值(不区分大小写).
        /// </summary>
        /// <param name="jObject">JObject对像.</param>
        /// <param name="name">名称.</param>
        /// <returns>对应的值,不存在时返回空字符.</returns>
        public static string GetJObjectValue(JObject jObject, string name)
        {
            if (jObject == null)
            {
                return string.Empty;
            }
            Newtonsoft.Json.Linq.JToken outJToken = null;
            // Matching ignores case under the current culture, so "RetCode" finds "retcode". A
            // missing name leaves the token null.
            jObject.TryGetValue(name, StringComparison.CurrentCultureIgnoreCase, out outJToken);
            if (outJToken != null)
            {
                // A string token returns its bare text without quotes, while object or array
                // tokens come back as JSON text.
                return outJToken.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// 微信支付的随机串.
        /// </summary>
        public static string CreateNonceStr(int length)
        {
            string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            string res = "";
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                for (int i = 0; i < length; i++)
                {
                    rng.GetBytes(buffer);
                    // Four random bytes form a uint, and its remainder by 62 picks the character;
                    // for example, 100 % 62 = 38 gives 'M'. A length of 0 or less returns an empty
                    // string.
                    res += chars[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)chars.Length)];
                }
            }
            return res;
        }
    } //end  WebUtil.
}
