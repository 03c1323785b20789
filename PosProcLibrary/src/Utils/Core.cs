/*
 * Transport and string helpers used by the signers and payment handlers. Parameter dictionaries
 * become key=value&... strings, raw for signing and URL-encoded for sending. Every HTTP call goes
 * through HttpSend, which writes an optional body and reads the whole reply in the given encoding.
 * Fixed-length GBK messages go to the PrivoLix service over a plain TCP socket, and one helper
 * renders a QR code to PNG bytes. The XML and form Post methods let exceptions escape, while
 * GetHttpServer, SendReceive and submitToServer catch them and report failure through their
 * results.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using PosProcLibrary.Data;
using PosProcLibrary.Proc.PRIVOLIX;

namespace PosProcLibrary.Utils
{
    /// <summary>
    /// 支付接口公用的通讯与串处理: 参数串、随机串、HTTP 收发、socket 收发、二维码图片
    /// </summary>
    public class Core
    {
        /// <summary>
        /// 参数组成 key=value&amp;key=value (按字典原有顺序, 值不编码)
        /// </summary>
        public static string CreateLinkString(Dictionary<string, string> dicArray)
        {
            StringBuilder prestr = new StringBuilder();
            foreach (KeyValuePair<string, string> temp in dicArray)
            {
                // Pairs follow the dictionary's enumeration order and values are not escaped, as
                // the signature needs; {a=1,b=2} becomes a=1&b=2, and an empty dictionary becomes
                // "".
                prestr.Append(temp.Key + "=" + temp.Value + "&");
            }
            if (prestr.Length > 0)
            {
                prestr.Remove(prestr.Length - 1, 1);
            }
            return prestr.ToString();
        }

        /// <summary>
        /// 参数组成 key=value&amp;key=value, 值按 UTF-8 做 URL 编码
        /// </summary>
        public static string CreateLinkString_url(Dictionary<string, string> dicArray)
        {
            StringBuilder prestr = new StringBuilder();
            foreach (KeyValuePair<string, string> temp in dicArray)
            {
                // Only values are encoded, as UTF-8; HttpUtility.UrlEncode turns a space into +
                // and non-ASCII into %XX byte sequences, while keys go out as given.
                prestr.Append(temp.Key + "=" + HttpUtility.UrlEncode(temp.Value, Encoding.UTF8) + "&");
            }
            if (prestr.Length > 0)
            {
                prestr.Remove(prestr.Length - 1, 1);
            }
            return prestr.ToString();
        }

        /// <summary>
        /// 32 位随机串
        /// </summary>
        public static string getNoncestr(string charset)
        {
            // Format N gives 32 lowercase hex digits with no hyphens.
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// 参数按 &lt;xml&gt; 报文 POST 到 url (微信接口); useCert 时带商户证书 (certPath, 密码 certPassword)
        /// </summary>
        public static string Post(string posId, string logPath, string url, Dictionary<string, string> param, string certPassword, string certPath, bool useCert)
        {
            StringBuilder xml = new StringBuilder("<xml>");
            foreach (KeyValuePair<string, string> kv in param)
            {
                // Each value is wrapped in CDATA so XML special characters in it need no escaping;
                // keys become element names unchanged.
                xml.Append("<" + kv.Key + "><![CDATA[" + kv.Value + "]]></" + kv.Key + ">");
            }
            xml.Append("</xml>");

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            req.ContentType = "text/xml";
            req.Timeout = 60000;
            if (useCert)
            {
                // The merchant certificate is loaded from the file with MachineKeySet, which puts
                // its private key in the machine key store rather than the current user's.
                req.ClientCertificates.Add(new X509Certificate2(certPath, certPassword, X509KeyStorageFlags.MachineKeySet));
            }
            string result = HttpSend(req, Encoding.UTF8.GetBytes(xml.ToString()), Encoding.UTF8);
            // Only the URL and the reply length are logged, not the body.
            CommonUtils.WriteVELLAVANLog(CommonUtils.LOGLEVEL_1, posId, logPath, "[Post] " + url + " 返回长度:" + result.Length);
            return result;
        }

        /// <summary>
        /// 表单串 POST 到 url, 返回应答
        /// </summary>
        public static string Post(string url, string data)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            req.Timeout = 60000;
            // data must already be form-encoded, for example by CreateLinkString_url; exceptions
            // reach the caller.
            return HttpSend(req, Encoding.UTF8.GetBytes(data), Encoding.UTF8);
        }

        /// <summary>
        /// GET url; respFlag 表示通讯是否成功, 失败时返回异常信息
        /// </summary>
        public static string GetHttpServer(string url, int timeout, string charset, out bool respFlag)
        {
            respFlag = false;
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "GET";
                req.Timeout = timeout;
                // charset only decodes the reply, since a GET sends no body; GetResponse throws
                // WebException for HTTP error statuses, so those also end with respFlag false and
                // the exception message as the result.
                string result = HttpSend(req, null, Encoding.GetEncoding(charset));
                respFlag = true;
                return result;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 报文 POST 到 url; 失败时 recvData 为异常信息, 返回 false
        /// </summary>
        public static bool SendReceive(string sendData, string charset, string url, out string recvData, string logPath)
        {
            try
            {
                Encoding enc = Encoding.GetEncoding(charset);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "POST";
                // The same charset encodes the body, decodes the reply and is named in the
                // Content-Type header.
                req.ContentType = "application/json;charset=" + charset;
                req.Timeout = 60000;
                recvData = HttpSend(req, enc.GetBytes(sendData), enc);
                return true;
            }
            catch (Exception ex)
            {
                recvData = ex.Message;
                CommonUtils.WriteInputString(logPath, "SendReceive 异常: " + ex.Message);
                return false;
            }
        }

        private static string HttpSend(HttpWebRequest req, byte[] body, Encoding enc)
        {
            if (body != null)
            {
                // ContentLength must be set before GetRequestStream is opened; with a null body,
                // as for GET, no request stream is opened at all.
                req.ContentLength = body.Length;
                using (Stream s = req.GetRequestStream())
                {
                    s.Write(body, 0, body.Length);
                }
            }
            using (HttpWebResponse rsp = (HttpWebResponse)req.GetResponse())
            using (StreamReader reader = new StreamReader(rsp.GetResponseStream(), enc))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// 定长报文 (GBK) 经 socket 发到 PrivoLix 服务 (Ip:Port), 读回应答; 失败返回 ""
        /// </summary>
        public static string submitToServer(PosPrivoLixBase privoLix, string dataIn, string logPath, bool waitReply)
        {
            return submitToServer(privoLix.Ip, privoLix.Port, dataIn, logPath, waitReply);
        }

        public static string submitToServer(string dataIn, string logPath, bool waitReply)
        {
            return submitToServer(PrivoLixConfig.Ip, PrivoLixConfig.Port, dataIn, logPath, waitReply);
        }

        private static string submitToServer(string ip, string port, string dataIn, string logPath, bool waitReply)
        {
            Encoding gbk = Encoding.GetEncoding("GBK");
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.ReceiveTimeout = 60000;
                    client.SendTimeout = 60000;
                    // A port that is not a number throws FormatException inside the try and ends
                    // as "".
                    client.Connect(ip, int.Parse(port));
                    NetworkStream stream = client.GetStream();
                    byte[] data = gbk.GetBytes(dataIn);
                    stream.Write(data, 0, data.Length);
                    if (!waitReply)
                    {
                        // Without waitReply the call returns "" right after sending, the same
                        // value a failure returns.
                        return "";
                    }
                    MemoryStream received = new MemoryStream();
                    byte[] buffer = new byte[4096];
                    int n;
                    // Reads until the server closes the connection; the reply is decoded only at
                    // the end, so a GBK character split across reads stays whole. A receive
                    // timeout throws and discards what was read.
                    while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        received.Write(buffer, 0, n);
                    }
                    return gbk.GetString(received.ToArray());
                }
            }
            catch (Exception ex)
            {
                CommonUtils.WriteInputString(logPath, "submitToServer[" + ip + ":" + port + "] 异常: " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// 生成 size x size 的二维码 PNG 图片
        /// </summary>
        public static byte[] makeTwoDimentionCode(string text, int size, DotNetBarcode barCode)
        {
            using (Bitmap bmp = new Bitmap(size, size))
            using (Graphics g = Graphics.FromImage(bmp))
            using (MemoryStream ms = new MemoryStream())
            {
                // A new Bitmap starts transparent, so it is cleared to white before the code is
                // drawn; the result is the PNG bytes of a size-by-size image.
                g.Clear(Color.White);
                barCode.WriteBar(text, 0, 0, size, size, g);
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
}
