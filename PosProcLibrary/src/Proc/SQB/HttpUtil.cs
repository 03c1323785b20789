/*
 * Sends a JSON body by HTTP POST, UTF-8 encoded, with an Authorization header built from vendor_sn
 * and a signature, and returns the whole response body read as UTF-8 text.
 */
using System;
using System.Text;
using System.Net;
using System.IO;

namespace PosProcLibrary.Proc.SQB
{
    public class HttpUtil
    {
        public static String httpPost(String url, String body, String sign, String vendor_sn)
        {
            HttpWebRequest request = null;
            Encoding encoding = new System.Text.UTF8Encoding();
            // ContentLength is set from this byte array rather than body.Length, because
            // multi-byte UTF-8 characters make the byte count larger than the character count.
            byte[] postData = encoding.GetBytes(body);
            if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                request = WebRequest.Create(url) as HttpWebRequest;
            }
            else
            {
                request = WebRequest.Create(url) as HttpWebRequest;
            }
            request.Method = "POST";
            request.ContentType = "application/json";
            // The header value is vendor_sn, one space, then sign.
            request.Headers.Add(HttpRequestHeader.Authorization, vendor_sn + " " + sign);

            request.ContentLength = postData.Length;
            Stream stream = request.GetRequestStream();
            stream.Write(postData, 0, postData.Length);
            stream.Close();
            // GetResponse throws WebException for error statuses, so only a successful response
            // body is returned.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                Encoding enc = System.Text.Encoding.GetEncoding("UTF-8");
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), enc))
                {
                    return sr.ReadToEnd();
                }
            }
        }
    }
}
