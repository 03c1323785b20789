/*
 * Sends CRM requests over either HTTP or a raw TCP socket and returns the reply text. The
 * url-based submitToServer reads AppSettings "CRMMode": for "HTTP" it prefixes the XML with
 * CRMDataFlag, the app code and an eight-digit length, then calls Trans; otherwise it splits the
 * url into host and port and calls the socket overload. The socket overload writes one framed
 * message and reads the reply frame, using ReadFull for fixed-size parts. Trans and TransNew are
 * standalone HTTP senders. Both set the process-wide ServicePointManager certificate callback
 * whenever the url is https.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Configuration;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO;

namespace CrmService.CrmTrans
{
    public class AppService
    {
        public AppService()
        {
        }

        /// <summary>
        /// Four-character application codes; in HTTP mode the chosen code sits right after
        /// CRMDataFlag in the request prefix.
        /// </summary>
        public const string APPCODE_LOGIN = "0000";
        public const string APPCODE_LOGOUT = "0001";
        public const string APPCODE_GETCONTACT = "0501";
        /// <summary>
        /// Opens every outgoing frame in both HTTP and TCP modes, and the TCP reply starts with the
        /// same number of bytes.
        /// </summary>
        private const string CRMDataFlag = "BFCRMXML";
        /// <summary>
        /// Sent after the XML in each TCP frame; its byte length fills the two-digit field of the
        /// length header.
        /// </summary>
        private const string CRMDataVerifyCode = "12345678";

        public string FAppSession;//应用会话ID


        /// <summary>
        /// Accepts a server certificate only when SslPolicyErrors is None, so any chain or name
        /// error fails the request.
        /// </summary>
        public static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }
        /// <summary>
        /// Returns true with the trimmed gbk-decoded reply in response, or false with response set
        /// to an error message, so callers must check the return value before treating response as
        /// data.
        /// </summary>
        public static bool Trans(string url, string data, string accessToken, ref string response, bool isGet = false)
        {
            // Default timeout is 20000 ms; a config value is taken as seconds, so "30" becomes
            // 30000 ms.
            int timeout = 20000;

            //获取配置文件中的超时时间
            var conf = BaseService.Common.ConfigProc.GetConfig("-1", out var msg, 1500001124L);
            if (conf != null)
            {
                // int.Parse runs before the try block, so a non-numeric config value throws to the
                // caller instead of producing a false return.
                timeout = int.Parse(conf[0].value) * 1000;
            }


            try
            {
                CommonService.LogHelper.Info("新crm请求", url, data, "");
                // These gbk bytes are only written as the POST body; the GET path sends data as
                // text in the url.
                byte[] bs = Encoding.GetEncoding("gbk").GetBytes(data); //这里可以指定铭感字的编码方式代码是gbk.
                if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    // The callback is static on ServicePointManager, so it also applies to every
                    // later request made by the process.
                    ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                }
                WebRequest req = WebRequest.Create(new Uri(url));
                StreamReader reader;

                #region get请求参数
                if (isGet)
                {
                    // The GET request built here carries the data in the url and replaces req, so
                    // the response below comes from it.
                    WebRequest wq = WebRequest.Create(url + "&" + data);
                    HttpWebRequest hwRequest = (HttpWebRequest)wq;
                    hwRequest.Method = "GET";
                    hwRequest.ContentType = "application/x-www-form-urlencoded";
                    hwRequest.Timeout = timeout; //设置按照数据的超时秒数
                    req = wq;

                }
                else
                {
                    req.Method = "POST";
                    req.ContentType = "application/x-www-form-urlencoded";
                    // ContentLength must equal the gbk byte count written below, not the character
                    // count of data.
                    req.ContentLength = bs.Length;
                    req.Timeout = timeout; //设置按照数据的超时秒数
                    using (Stream reqStream = req.GetRequestStream())
                    {
                        reqStream.Write(bs, 0, bs.Length);
                    }
                }
                #endregion

                #region 获取返回数据
                reader = new StreamReader(req.GetResponse().GetResponseStream(), Encoding.GetEncoding("gbk"));
                response = reader.ReadToEnd().Trim();
                CommonService.LogHelper.InfoCrm(url + " 接收:", response, "");
                CommonService.LogHelper.Info("crm接收", url, response, "");
                #endregion

                return true;
            }
            catch (Exception e)
            {
                // Any exception from the first attempt, including a timeout, repeats the whole
                // request once with the same timeout.
                CommonService.LogHelper.Info("crm 访问异常 再次发送", url, e.Message, "");
                try
                {
                    CommonService.LogHelper.Info("新crm请求2", url, data, "");
                    byte[] bs = Encoding.GetEncoding("gbk").GetBytes(data); //这里可以指定铭感字的编码方式代码是gbk.
                    if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                    {
                        ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                    }
                    WebRequest req = WebRequest.Create(new Uri(url));
                    StreamReader reader;

                    #region get请求参数
                    if (isGet)
                    {
                        WebRequest wq = WebRequest.Create(url + "&" + data);
                        HttpWebRequest hwRequest = (HttpWebRequest)wq;
                        hwRequest.Method = "GET";
                        hwRequest.ContentType = "application/x-www-form-urlencoded";
                        hwRequest.Timeout = timeout; //设置按照数据的超时秒数
                        req = wq;

                    }
                    else
                    {
                        req.Method = "POST";
                        req.ContentType = "application/x-www-form-urlencoded";
                        req.ContentLength = bs.Length;
                        req.Timeout = timeout; //设置按照数据的超时秒数
                        using (Stream reqStream = req.GetRequestStream())
                        {
                            reqStream.Write(bs, 0, bs.Length);
                        }
                    }
                    #endregion

                    #region 获取返回数据
                    reader = new StreamReader(req.GetResponse().GetResponseStream(), Encoding.GetEncoding("gbk"));
                    response = reader.ReadToEnd().Trim();
                    CommonService.LogHelper.InfoCrm(url + " 接收:", response, "");
                    CommonService.LogHelper.Info("crm接收", url, response, "");
                    #endregion

                    return true;
                }
                catch (Exception ex)
                {
                    // Only the second failure reaches the caller, as false plus this prefixed
                    // message; the first failure is logged only.
                    response = "访问异常：" + ex.Message;
                    CommonService.LogHelper.Info("crm 访问异常", url, ex.Message, "");
                    return false;
                }
            }
        }
       
        /// <summary>
        /// Unlike Trans, it encodes the body as UTF-8 but still decodes the reply as gbk, uses a
        /// fixed 100-second timeout, does no retry and writes no log.
        /// </summary>
        public static bool TransNew(string url, string data, string accessToken, ref string response, bool isGet = false)
        {
            try
            {
                byte[] bs = Encoding.UTF8.GetBytes(data);
                if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                }
                WebRequest req = WebRequest.Create(new Uri(url));
                StreamReader reader;

                #region get请求参数
                if (isGet)
                {
                    WebRequest wq = WebRequest.Create(url + "&" + data);
                    HttpWebRequest hwRequest = (HttpWebRequest)wq;
                    hwRequest.Method = "GET";
                    hwRequest.ContentType = "application/x-www-form-urlencoded";
                    hwRequest.Timeout = 100 * 1000; //设置按照数据的超时秒数
                    req = wq;

                }
                else
                {
                    req.Method = "POST";
                    req.ContentType = "application/x-www-form-urlencoded";
                    req.ContentLength = bs.Length;
                    req.Timeout = 100 * 1000; //设置按照数据的超时秒数
                    using (Stream reqStream = req.GetRequestStream())
                    {
                        reqStream.Write(bs, 0, bs.Length);
                    }
                }
                #endregion

                #region 获取返回数据
                reader = new StreamReader(req.GetResponse().GetResponseStream(), Encoding.GetEncoding("gbk"));
                response = reader.ReadToEnd().Trim();
                #endregion

                return true;
            }
            catch (Exception ex)
            {
                // The message uses a different prefix from Trans's error text, so callers that
                // look at the text can tell which sender failed.
                response = "访问失败：" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// In HTTP mode bRespBack is not consulted, and the TCP branch always asks for a reply.
        /// </summary>
        public static string submitToServer(string url,string strXml, string appCode, bool bRespBack = true)
        {
            if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
            {
                string retXml = "";
                byte[] xmlBytes = System.Text.Encoding.Default.GetBytes(strXml);
                // The length counts Encoding.Default bytes, padded to eight digits: appCode "0501"
                // with a 250-byte XML gives CRMDataFlag + "0501" + "00000250" + XML.
                int nLen = xmlBytes.Length;
                strXml = CRMDataFlag + appCode + string.Format("{0:D8}", nLen) + strXml;
                if (Trans(url,strXml, "", ref retXml))
                {
                    // A successful reply has its first 16 characters stripped; a reply of 16
                    // characters or fewer is returned whole.
                    if (retXml.Length > 16)
                    {
                        retXml = retXml.Substring(16);
                    }
                }
                // When Trans fails, retXml holds its error message and is returned as if it were a
                // reply.
                return retXml;

            }
            else
            {
                string retXml = "";
                // The url here has the form host:port; the text before the last colon is the host
                // and the rest is parsed as the port, so "crmhost:9000" gives port 9000. A url
                // with no colon throws ArgumentOutOfRangeException.
                string IP = url.Substring(0, url.LastIndexOf(":"));
                int Port = Int32.Parse(url.Substring(url.LastIndexOf(":") + 1, url.Length - IP.Length - 1));
               
                CommonService.LogHelper.Info( "IP:" + IP + " 端口号：" + Port + " 发送:" + strXml,  "");
                retXml = submitToServer( strXml, IP, Port, true);
                CommonService.LogHelper.Info( "接收：" + retXml,  "");


                return retXml;
            }
        }

        /// <summary>
        /// Exceptions from Connect, the reads or the header parse are not caught here and reach the
        /// caller.
        /// </summary>
        public static string submitToServer(string strXml, string Ip, int Port, bool bRespBack)
        {
            string RetXml = "";
            TcpClient client = new TcpClient();
            client.Connect(Ip, Port);
            NetworkStream stream = client.GetStream();
            // 发送请求数据
            byte[] conFlag = System.Text.Encoding.Default.GetBytes(CRMDataFlag);
            byte[] xmlData = System.Text.Encoding.Default.GetBytes(strXml);
            byte[] verify = System.Text.Encoding.Default.GetBytes(CRMDataVerifyCode);
            // Ten ASCII digits: two for the verify code length, then eight for the XML byte
            // length, so an 8-byte code and 1234-byte XML give "0800001234".
            byte[] dataLength = System.Text.Encoding.Default.GetBytes(string.Format("{0:D2}{1:D8}", verify.Length, xmlData.Length));
            // Order on the wire is flag, length header, XML, verify code; the reply is read back
            // in the same layout.
            stream.Write(conFlag, 0, conFlag.Length);
            stream.Write(dataLength, 0, dataLength.Length);
            stream.Write(xmlData, 0, xmlData.Length);
            stream.Write(verify, 0, verify.Length);

            if (bRespBack)
            {
                // 读取返回数据
                {
                    StringBuilder sb = new StringBuilder();
                    // The reply flag is read into the conFlag buffer only to consume it; its
                    // content is not compared.
                    ReadFull(stream, conFlag, conFlag.Length);
                    dataLength = new byte[10];
                    ReadFull(stream, dataLength, 10);
                    // The last eight header digits give the reply body length in bytes; non-digit
                    // text makes int.Parse throw FormatException.
                    int len = int.Parse(System.Text.Encoding.GetEncoding("gb2312").GetString(dataLength, 0, 10).Substring(2, 8));
                    int verifylen = int.Parse(System.Text.Encoding.GetEncoding("gb2312").GetString(dataLength, 0, 10).Substring(0, 2));

                    CommonService.LogHelper.Info("len:" + len, "");

                    byte[] bytes = new byte[len];
                    int _len = 0;
                    int totalLen = 0;
                    do
                    {
                        // If the peer closes early, Read returns 0 and the loop stops, so only the
                        // bytes received so far are decoded.
                        _len = stream.Read(bytes, totalLen, len - totalLen);
                        if (_len <= 0)
                            break;
                        // Each read fills the buffer after the bytes already received, so the text
                        // is decoded once, never goes past len bytes.
                        totalLen += _len;

                        CommonService.LogHelper.Info("len_read:" + _len + ",totalRead:" + totalLen, "");
                    }
                    while (totalLen < len);
                    // The body is decoded as gb2312, while the request was encoded with
                    // Encoding.Default.
                    sb.Append(System.Text.Encoding.GetEncoding("gb2312").GetString(bytes, 0, totalLen));
                    RetXml = sb.ToString();
                }
            }
            stream.Flush();
            // The stream is closed before the client, and only after the reply has been fully
            // read.
            stream.Close();
            client.Close();
            return RetXml;
        }

        /// <summary>
        /// Reads exactly count bytes, looping because one Read may return fewer than asked; it
        /// throws IOException if the connection closes first.
        /// </summary>
        private static void ReadFull(NetworkStream stream, byte[] buffer, int count)
        {
            int offset = 0;
            while (offset < count)
            {
                int n = stream.Read(buffer, offset, count - offset);
                if (n <= 0)
                    throw new IOException("连接已关闭");
                offset += n;
            }
        }

        private string CreateConnect()
        {
            return "";
        }

        private void DisConnect()
        {

        }
    }
}
