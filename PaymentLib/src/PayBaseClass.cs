/*
 * Shared base for the payment classes. The constructor gives every instance a logger for its
 * runtime type, and BaseEncoding starts as GBK for subclasses to replace. The POST helpers write a
 * body and return the open HttpWebResponse for the caller to read and dispose. The GET helper
 * reads the text itself and turns any failure into a logged false, and the rest parse amounts,
 * read dictionaries without throwing on missing keys and build random strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using BF.Log.Log;

namespace PaymentLib
{
    /// <summary>
    /// 各支付接口的基类：字符集、日志和向银行提交报文
    /// </summary>
    public abstract class PayBase
    {
        /// <summary>
        /// 与银行交换报文所用的字符集
        /// </summary>
        public Encoding BaseEncoding = Encoding.GetEncoding("GBK");

        protected Logger log;

        protected PayBase()
        {
            // GetType() returns the derived class, so log entries name the concrete payment class.
            log = new Logger(GetType());
        }

        /// <summary>
        /// 以表单方式POST报文
        /// </summary>
        protected HttpWebResponse GetResponse(string url, string postData, Encoding encoding)
        {
            return GetResponse(url, postData, "application/x-www-form-urlencoded", encoding);
        }

        /// <summary>
        /// 以指定的ContentType POST报文
        /// </summary>
        protected HttpWebResponse GetResponse(string url, string postData, string contentType, Encoding encoding)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = contentType;
            // A null postData sends an empty body with ContentLength 0.
            byte[] data = encoding.GetBytes(postData ?? "");
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            // The response is not disposed here, so callers must wrap it in using, as
            // WxPay.PostXml does.
            return (HttpWebResponse)request.GetResponse();
        }

        /// <summary>
        /// GET地址，返回内容放入data；失败返回false
        /// </summary>
        protected bool GetResponse(string url, ref string data, Encoding encoding)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding))
                {
                    // data is only assigned after the whole body is read, so on failure the
                    // caller's value is left as it was.
                    data = reader.ReadToEnd();
                }
                return true;
            }
            catch (Exception ex)
            {
                log.Error("GetResponse", url, ex);
                return false;
            }
        }

        /// <summary>
        /// 金额文本转整数，不能转换时为0
        /// </summary>
        protected int GetInt(string value)
        {
            int i;
            decimal d;
            // "12" gives 12. "12.9" fails the int parse and truncates to 12, "-3.7" gives -3, and
            // null or "abc" gives 0. A decimal outside the int range makes the cast throw
            // OverflowException.
            if (int.TryParse(value, out i)) return i;
            if (decimal.TryParse(value, out d)) return (int)d;
            return 0;
        }

        /// <summary>
        /// 取字典中的值，没有时为空串
        /// </summary>
        protected string GetDicValue(IDictionary<string, string> dic, string key)
        {
            string value;
            return dic.TryGetValue(key, out value) && value != null ? value : "";
        }

        /// <summary>
        /// 随机串(字母和数字，onlyNumber为true时只有数字)
        /// </summary>
        protected string GetRandom(int length, bool onlyNumber)
        {
            string chars = onlyNumber ? "0123456789" : "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            byte[] buffer = new byte[length];
            using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                rng.GetBytes(buffer);
            }
            StringBuilder sb = new StringBuilder(length);
            // Each random byte picks chars[b % chars.Length]; e.g. byte 200 with digits only gives
            // '0'. A length of 0 returns an empty string.
            foreach (byte b in buffer) sb.Append(chars[b % chars.Length]);
            return sb.ToString();
        }
    }
}
