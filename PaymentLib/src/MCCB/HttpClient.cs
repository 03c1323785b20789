/*
 * Sends one HTTP request to a fixed URL and returns the reply text. GetString POSTs PostingData as
 * a URL-encoded form when it holds any entries and otherwise leaves the request at its default
 * GET, and both the body and the reply use the constructor's encoding.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace PaymentLib.MCCB
{
    /// <summary>
    /// 以表单方式提交数据并取回应答文本
    /// </summary>
    internal class HttpClient
    {
        private readonly string url;
        private readonly Encoding encoding;

        /// <summary>
        /// 要提交的表单数据
        /// </summary>
        public Dictionary<string, string> PostingData = new Dictionary<string, string>();

        public HttpClient(string url, Encoding encoding)
        {
            this.url = url;
            this.encoding = encoding;
        }

        /// <summary>
        /// 有表单数据时POST，否则GET，返回应答文本
        /// </summary>
        public string GetString()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            if (PostingData.Count > 0)
            {
                // Values are URL-encoded in the same encoding as the body, while keys go in
                // unencoded; e.g. {amt="1 0"} in UTF-8 becomes amt=1+0.
                byte[] data = encoding.GetBytes(string.Join("&", PostingData.Select(p => p.Key + "=" + HttpUtility.UrlEncode(p.Value, encoding))));
                request.Method = HttpVerb.POST.ToString();
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = data.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            // HTTP error statuses surface as WebException from GetResponse, and nothing here
            // catches them.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
