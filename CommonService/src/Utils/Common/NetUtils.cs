/*
 * Sends HTTP requests and reports each outcome as a bool, with the response or error text placed
 * in a ref or out parameter. Most failures come back this way rather than as exceptions. The
 * methods cover a JSON POST with one retry, form-encoded POSTs, GETs through WebRequest or
 * RestSharp, and signed calls that read URL, key and secret from PosInterfaceProc settings. The
 * signed calls serialize and sign a body, send it through PostTrans_Json and parse the text it
 * returns. Several methods write process-wide ServicePointManager settings (TLS version,
 * certificate callback, connection limit), and these stay in force for every later request in the
 * process.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Net;
using System.IO;
using System.Text;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Web.Script.Serialization;
using CommonService.PubData;
using CommonService.Utils;
using CommonService.Pos_Interface;
using CommonService.Utils.Common;
using CommonService.Utils.Config;
using CommonService.Utils.Crypto;
using System.Configuration;
using static PlatformService.Data.PlatformDataBase;

namespace CommonService.Utils.Common
{
    /// <summary>
    /// Static helpers with no instance state; the only state they share is the readonly constants
    /// below and the global ServicePointManager settings the methods write.
    /// </summary>
    public class NetUtils
    {

        /// <summary>
        /// Used only by buildHttpRequestGet, as the value of its custom accept-type header.
        /// </summary>
        private static readonly string ACCEPT_TYPE = "application/json";
        /// <summary>
        /// Used only by buildHttpRequestGet as the request Content-Type.
        /// </summary>
        private static readonly string CONTENT_TYPE = "application/json";
        //默认当前浏览器条件
        private static readonly string DefaultUserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
        private static readonly Encoding encoding = Encoding.UTF8;

        /// <summary>
        /// 校验HTTPS请求数据
        /// </summary>
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            //按系统默认规则校验证书
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// POST方式访问
        /// </summary>
        /// <param name="url">访问地址</param>
        /// <param name="data">发送JSON流</param>
        /// <param name="response">响应JSON包</param>
        /// <returns></returns>
        public static bool PostTrans_Json(string url, string data, ref string response, string accessToken = "", int timeout=60000)
        {
            //添加TLS1.2的支持
            try
            {
                // Only the exact value "Y" switches on TLS 1.2, and the assignment replaces the
                // protocol set for the whole process, not just this request.
                string tls12 = ConfigUtils.GetConfigValue("WEB_TLS12");
                if (tls12.Equals("Y"))
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                // Logs the full URL and payload before anything is sent, so a failed call still
                // leaves the outgoing data in the log.
                LogHelper.InfoInterface("接口发送 ", "[" + url + "]数据:" + data);
                // ContentLength below must be the UTF-8 byte count, not the string length; for
                // example, two Chinese characters encode to 6 bytes.
                byte[] byteData = Encoding.UTF8.GetBytes(data);
                // The scheme test ignores case, so "HTTPS" also installs the callback; it is
                // process-wide and stays installed after this call returns.
                if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);//验证证
                }

                // A malformed url makes new Uri throw a UriFormatException, which is not a
                // WebException, so it reaches the outer general catch and returns false without a
                // retry.
                WebRequest request = WebRequest.Create(new Uri(url));
                GC.Collect();
                request.Method = "POST";
                request.ContentType = "application/json";
                request.ContentLength = byteData.Length;
                LogHelper.InfoInterface("PostTrans_Json", "设置超时时间=" + timeout);
                // Timeout is in milliseconds, so the default 60000 is 60 seconds; it bounds
                // GetRequestStream and GetResponse.
                request.Timeout = timeout;
                // A null proxy sends the request directly instead of through the default system
                // proxy.
                request.Proxy = null;
                if (!string.IsNullOrEmpty(accessToken))
                    request.Headers.Add("Authorization",accessToken);
                // The body must be fully written and the stream disposed before GetResponse is
                // called.
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(byteData, 0, byteData.Length);
                }
                // With no encoding argument, StreamReader decodes as UTF-8 unless a byte-order
                // mark says otherwise; the text is trimmed before it is returned.
                StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream());
                string text = reader.ReadToEnd().Trim();
                reader.Close();
                response = text;

                LogHelper.InfoInterface("接口接收 ", "[" + url + "]数据:" + response);
                return true;
            }
            catch (WebException ew)
            {
                //如果是仅离线，则不再发送
                string offlineModel = System.Configuration.ConfigurationManager.AppSettings["isOffline"]; //  是否离线操作
                
                // isOffline is read from appSettings on each failure, and "y" or "Y" stops after
                // the first attempt. Any other value, or a missing key, leads to one more attempt.
                // Timeouts and 4xx/5xx statuses surface from GetResponse as WebException, so a 500
                // reply also triggers the retry.
                if (!string.IsNullOrEmpty(offlineModel) && offlineModel.ToUpper() == "Y")
                {
                    response = "接口访问异常：" + ew.Message;
                    LogHelper.InfoInterface(response,"接口失败");
                    return false;
                }

                //如果不是仅离线，则再重复发送一次
                try
                {
                    // This is the second and last attempt; there is no loop, so at most two
                    // requests go out per call.
                    LogHelper.InfoInterface("接口异常再次发送 ", "[" + url + "]数据:" + data);

                    byte[] byteData = Encoding.UTF8.GetBytes(data);
                    if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))//https发送
                    {
                        ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);//验证证书
                    }

                    WebRequest request = WebRequest.Create(new Uri(url));
                    request.Method = "POST";
                    request.ContentType = "application/json";
                    request.ContentLength = byteData.Length;
                    request.Timeout = timeout;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(byteData, 0, byteData.Length);
                    }

                    StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream());
                    string text = reader.ReadToEnd().Trim();
                    reader.Close();
                    response = text;

                    LogHelper.InfoInterface("接口异常再次接收 ", "数据:" + response);
                    return true;
                }
                catch (WebException ew1)
                {
                    // Both retry catches return false; the message prefix records whether the
                    // second attempt failed at the network level or with another exception.
                    response = "接口网络再次访问异常：" + ew1.Message;
                    LogHelper.InfoInterface(response, "接口网络访问失败");
                    return false;
                }
                catch (Exception ex2)
                {
                    response = "接口再次访问异常：" + ex2.Message;
                    LogHelper.InfoInterface(response, "接口失败");
                    return false;
                }
            }
            catch (Exception ex1)
            {
                // Any exception on the first attempt that is not a WebException (for example, a
                // config or URI error) ends the call here without a retry.
                response = "接口访问异常：" + ex1.Message;
                LogHelper.InfoInterface(response,"接口失败");
                return false;
            }
        }

        /// <summary>
        /// v1：微电停单支付交易，传参为key-value格式
        /// POST方式访问 
        /// </summary>
        /// <param name="url">访问地址</param>
        /// <param name="data">发送XML字符串</param>
        /// <param name="response">响应XML字符串</param>
        /// <returns></returns>
        public static bool PostTrans_value(string url, string data, ref string response)
        {
            //添加TLS1.2的支持
            try
            {
                // Same process-wide TLS 1.2 switch as in PostTrans_Json.
                string tls12 = ConfigUtils.GetConfigValue("WEB_TLS12");
                if (tls12.Equals("Y"))
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

		        // data is sent exactly as given, so the caller must already have joined and
		        // encoded the key=value pairs.
		        byte[] byteData = Encoding.UTF8.GetBytes(data);
                if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);//验证证书
                }

                WebRequest request = WebRequest.Create(new Uri(url));
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
                request.ContentLength = byteData.Length;
                // This method uses a fixed 60-second timeout and accepts no timeout parameter.
                request.Timeout = 60000;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(byteData, 0, byteData.Length);
                }

                StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream());
                string text = reader.ReadToEnd().Trim();
                response = text;
                return true;
            }
            catch (Exception e)
            {
                response = "访问失败：" + e.Message;
                return false;
            }
        }

        /// <summary>
        /// v1：处理交易，传参为key-value格式
        /// POST方式访问 
        /// </summary>
        /// <param name="url">访问地址</param>
        /// <returns></returns>
        public static bool PostTransKeyAndValu1(string url, SortedDictionary<string, string> paramsMap, ref string resp)
        {
            try
            {
                StringBuilder encodedParams = new StringBuilder();
                if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);//验证证书
                }


                WebRequest request = WebRequest.Create(new Uri(url));
                request.Method = "POST";
                // 500000 ms is 500 seconds, about 8 minutes 20 seconds.
                request.Timeout = 500000;
                request.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";

                //封装参数

                if (paramsMap != null && paramsMap.Count != 0)
                {
                    // The counter puts "&" before every pair except the first.
                    int index = 0;
                    // The SortedDictionary yields keys in ordinal order, so the body is stable,
                    // e.g. a=1&b=2. Keys and values are URL-encoded.
                    foreach (String key in paramsMap.Keys)
                    {
                        if (index > 0)
                        {
                            // A null value is sent as an empty string, so {a:null} becomes "a=".
                            // EscapeDataString turns a space into %20 and "&" into %26, so values
                            // cannot break the pair structure.
                            encodedParams.AppendFormat("&{0}={1}", Uri.EscapeDataString(key), Uri.EscapeDataString(paramsMap[key] ?? ""));
                        }
                        else
                        {
                            encodedParams.AppendFormat("{0}={1}", Uri.EscapeDataString(key), Uri.EscapeDataString(paramsMap[key] ?? ""));
                        }
                        index++;
                    }

                    // When paramsMap is null or empty, no body is written and the POST goes out
                    // with no content.
                    byte[] byteData = System.Text.Encoding.UTF8.GetBytes(encodedParams.ToString());
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(byteData, 0, byteData.Length);
                    }
                }

                // The body has already been written by this point, so the log shows exactly what
                // was sent, or an empty string when nothing was.
                LogHelper.InfoInterface("接口发送 ", "[" + url + "]数据:" + encodedParams.ToString());

                // For http and https URIs, WebRequest.Create returns an HttpWebRequest, so the
                // response can be cast to HttpWebResponse.
                HttpWebResponse wr = (HttpWebResponse)request.GetResponse();//在这里对接收到的页面内容进行处理

                // An empty or missing Content-Encoding header falls back to UTF-8; any other value
                // is passed to Encoding.GetEncoding as an encoding name.
                string encoding = wr.ContentEncoding;//获取编码信息
                if (encoding == null || encoding.Length < 1)
                {
                    encoding = "UTF-8"; //默认编码
                }

                StreamReader reader = new StreamReader(wr.GetResponseStream(), System.Text.Encoding.GetEncoding(encoding));
                resp = reader.ReadToEnd();
                LogHelper.InfoInterface("接口接收 ", "[" + url + "]数据:" + resp);
                return true;
            }
            catch (WebException ex)
            {
                // Only WebException is caught here; any other exception propagates to the caller.
                LogHelper.InfoInterface("接口接收 ", "[" + url + "]错误:" + ex);
                resp = "访问失败：" + ex.Message;
                return false;
            }
        }


        /// <summary>
        /// Despite the name, this sends a GET through RestSharp with the parameters in the query
        /// string. It returns false with an error text when the request fails or the status is not successful.
        /// </summary>
        public static bool PostTransKeyAndValu(string url, SortedDictionary<string, string> paramsMap, ref string resp)
        {
            try
            {
                // Builds the same sorted, escaped a=1&b=2 string as PostTransKeyAndValu1.
                StringBuilder encodedParams = new StringBuilder();
                //封装参数
                if (paramsMap != null && paramsMap.Count != 0)
                {
                    int index = 0;
                    foreach (String key in paramsMap.Keys)
                    {
                        if (index > 0)
                        {
                            encodedParams.AppendFormat("&{0}={1}", Uri.EscapeDataString(key), Uri.EscapeDataString(paramsMap[key] ?? ""));
                        }
                        else
                        {
                            encodedParams.AppendFormat("{0}={1}", Uri.EscapeDataString(key), Uri.EscapeDataString(paramsMap[key] ?? ""));
                        }
                        index++;
                    }
                }
                LogHelper.InfoInterface("接口发送 ", "[" + url + "]数据:" + encodedParams.ToString());
                // The query is always joined with "?": url plus {a:1,b:2} gives url?a=1&b=2, and
                // an empty map leaves a trailing "?".
                var client = new RestSharp.RestClient(url + "?"+encodedParams.ToString());
                client.Timeout = -1; 
                var request = new RestSharp.RestRequest(RestSharp.Method.GET);
                RestSharp.IRestResponse response = client.Execute(request);
                // IsSuccessful is true only when the transfer completed and the status is 2xx.
                if (!response.IsSuccessful)
                {
                    // For an HTTP error status, ErrorMessage is usually null, so the status
                    // description (for example "Not Found") is reported instead.
                    resp = "访问失败：" + (response.ErrorMessage ?? response.StatusDescription);
                    LogHelper.InfoInterface("接口接收 ", "[" + url + "]错误:" + resp);
                    return false;
                }
                resp= response.Content;
                LogHelper.InfoInterface("接口接收 ", "[" + url + "]数据:" + resp);
                return true;
            }
            catch (WebException ex)
            {
                LogHelper.InfoInterface("接口接收 ", "[" + url + "]错误:" + ex);
                resp = "访问失败：" + ex.Message;
                return false;
            }
        }




        /// <summary>
        /// v1：GET方式访问，检查CA配置
        /// </summary>
        /// <param name="url"></param>
        /// <param name="resStr"></param>
        /// <returns></returns>
        public static bool Get(string url, ref string resStr)
        {
            // A failed request returns false with resStr set to "发送失败".
            GC.Collect();

            // Declared outside the try so that finally can close the response and abort the
            // request on every path.
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            try
            {
                //添加TLS1.2的支持
                string tls12 = ConfigUtils.GetConfigValue("WEB_TLS12");
                if (tls12.Equals("Y"))
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                // Raises the per-host connection limit for the whole process; ServicePoints
                // created after this call use the new limit.
                ServicePointManager.DefaultConnectionLimit = 200;

                if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                }

                LogHelper.InfoInterface("接口发送 ", "[" + url + "]");
                // The "as" cast gives null for non-HTTP schemes such as file:, so the next line
                // throws, and the catch returns false.
                request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "GET";

                // A non-2xx status throws WebException here, so the caller gets only the fixed
                // failure text; the status detail goes to the log.
                response = request.GetResponse() as HttpWebResponse;
                StreamReader responseReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                resStr = responseReader.ReadToEnd().Trim();
                responseReader.Close();
                LogHelper.InfoInterface("接口接收 ", "数据:" + resStr);
            }
            catch (Exception ex)
            {
                resStr = "发送失败";
                LogHelper.InfoInterface("接口失败", ex.Message + "\r\n" + ex.StackTrace);
                return false;
            }
            finally
            {
                // Runs on both the success and failure paths; closing the response releases the
                // connection back to the pool.
                if (response != null)
                {
                    response.Close();
                }
                if (request != null)
                {
                    request.Abort();
                }
            }

            // Reached only when no exception was thrown, because the catch returns false on its
            // own.
            return true;
        }

        /// <summary>
        /// v1：GET方式访问，报文发送
        /// 构造GET请求（120601）
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <param name="sign"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static bool buildHttpRequestGet(string url, string data, string sign, ref string response)
        {
            try
            {
                // The certificate callback is installed for every call, whether the URL is http or
                // https.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);//验证证书
                // data is appended directly to url with no separator, so the caller must supply
                // the "?" and any escaping.
                HttpWebRequest request = WebRequest.Create(url + data) as HttpWebRequest;
                // HTTP/1.0 with KeepAlive off closes the connection after each response instead of
                // reusing it.
                request.ProtocolVersion = HttpVersion.Version10;
                request.KeepAlive = false;
                request.Method = "GET";
                request.ContentType = CONTENT_TYPE;
                request.UserAgent = DefaultUserAgent;
                // 30-second timeout, shorter than the 60-second default used by the POST helpers.
                request.Timeout = 30000;
                // A custom header named accept-type, separate from the standard Accept header.
                request.Headers["accept-type"] = ACCEPT_TYPE;

                StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream());
                string text = reader.ReadToEnd().Trim();
                response = text;

                return true;
            }
            catch (Exception ex1)
            {
                response = "访问失败：" + ex1.Message;
                LogHelper.InfoInterface("接口访问异常", "[" + url + "]数据:" + response);
                return false;
            }
        }
        /// <summary>
        /// POST方式访问
        /// </summary>
        /// <param name="data">发送JSON流</param>
        /// <param name="response">响应JSON包</param>
        /// <returns></returns>
        public static bool PostTrans_NewService(string storeCode,string methods, object data, out object response, int timeout = 60000)
        {
            // response stays null only on the early return below; on every other false return,
            // finally replaces it with the response text.
            response = null;
            //获取服务器地址、appkey
            InterfaceParamBase webtrip_setting = PosInterfaceProc.GetInterfaceParamBase(storeCode, "100", out var writeJL_Msg);
            // This check runs before the try, so finally does not run and the caller gets false
            // with response null.
            if (webtrip_setting == null || string.IsNullOrEmpty(webtrip_setting.Url) || string.IsNullOrEmpty(webtrip_setting.Appkey) || string.IsNullOrEmpty(webtrip_setting.Appsecret))
            {
                return false;
            }

            // finally reads result to decide whether response should carry the raw text.
            bool result = false;
            string res = "";
            try
            {
                BaseParamInfo baseParam = new BaseParamInfo();
                baseParam.sys_key = webtrip_setting.Appkey;
                baseParam.secretkey = webtrip_setting.Appsecret;
                // Local time, formatted to the second.
                baseParam.timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                baseParam.format = "json";
                baseParam.version = "1.0";
                baseParam.Params_json = JsonHelper.ToJson(data, 0);
                baseParam.companyCode = "";
                // The signature is computed while secretkey still holds the secret; clearing it
                // afterwards sends an empty secretkey in the body. Swapping these two lines would
                // sign with an empty secret.
                baseParam.sign = EncryptUtils.GetSignStr(baseParam);
                baseParam.secretkey = "";
                // The bool result is ignored; on failure, res holds the error text from
                // PostTrans_Json, and the parse below handles it. Any exception this causes goes
                // to the catch.
                PostTrans_Json(webtrip_setting.Url + methods, JsonHelper.ToJson(baseParam), ref res, "", timeout);
                var result_model = JsonHelper.FromJson<ResultInfo<dynamic>>(res, true);
                // Only the codes "0" and "00" count as success; any other code returns false with
                // the raw response in response.
                if (result_model.Code == "0" || result_model.Code == "00")
                {
                    response = result_model.Data;
                    result = true;
                }
                else
                {
                    return false;
                }
                return result;


            }
            catch (Exception ex)
            {
                // The exception message is appended to whatever res already holds, so the caller
                // sees the raw reply followed by the error.
                res += ex.Message;
                LogHelper.Error("PostTrans_NewService异常！", ex);   
                return false;
            }
            finally
            {
                // On every false return inside the try, response becomes res (raw reply or error
                // text) instead of staying null.
                if (!result)
                {
                    response = res;
                }
            }
        }

        #region 中台请求

        /// <summary>
        /// Calls the platform gateway for a store. It resolves the URL, key and secret, signs the
        /// JSON body and posts it through PostTrans_Json. It returns Data (or the whole result when
        /// retrunBase is set) only when RetCode is "0"; in every other case it returns null and
        /// puts the reason in msg.
        /// </summary>
        public static dynamic PlatformBase_Util(string storeId, string orderNo, string method, dynamic paramInfo, out string msg, string ztipurl = "", string ztappkey = "", string ztappsecret = "", bool retrunBase = false, bool writejl = false, string token = "")
        {
            msg = "";
            dynamic data = null;
            try
            {
                // Each argument that was passed in wins on its own; settings of type "99" only
                // fill the blanks. GetInterfaceParamBase overwrites msg.
                if (string.IsNullOrEmpty(ztipurl) || string.IsNullOrEmpty(ztappkey) || string.IsNullOrEmpty(ztappsecret))//参数没有传入时，重新从数据库获取
                {
                    InterfaceParamBase webtrip_setting = PosInterfaceProc.GetInterfaceParamBase(storeId, "99", out msg);
                    if (webtrip_setting != null)
                    {
                        if (string.IsNullOrEmpty(ztipurl))
                        {
                            ztipurl = webtrip_setting.Url;
                        }
                        if (string.IsNullOrEmpty(ztappkey))
                        {
                            ztappkey = webtrip_setting.Appkey;
                        }
                        if (string.IsNullOrEmpty(ztappsecret))
                        {
                            ztappsecret = webtrip_setting.Appsecret;
                        }
                    }
                }
                // Checked again after the fill-in, because the settings may be missing or partly
                // empty; the method returns null with msg set.
                if (string.IsNullOrEmpty(ztipurl) || string.IsNullOrEmpty(ztappkey) || string.IsNullOrEmpty(ztappsecret))
                {
                    msg = "未找到请求相关配置！";
                    return data;
                }
                PlatformRequestInfo request = new PlatformRequestInfo();
                request.data = paramInfo;
                request.token = token;
                string verify_code = "";
                // The signature is the MD5 of secret + compact JSON + secret, and it must match
                // sendData byte for byte. Both serializations therefore use the same call, and
                // changing either one alone breaks verification.
                verify_code = EncryptUtils.SignMd5(System.Text.Encoding.UTF8, (ztappsecret + JsonHelper.ToJson(request, 0) + ztappsecret));
                string sendData = JsonHelper.ToJson(request, 0);

                string res = string.Empty;
                // The query is built by plain concatenation with no escaping; dest is fixed to
                // BFPLAT here.
                string url = ztipurl + "?source=" + ztappkey + "&dest=BFPLAT" + "&op=" + method + "&verifycode=" + verify_code+"&requestId="+GlobalData.GetRequestId();
                // m_authId is added only when GlobalData has a non-empty value.
                if (!string.IsNullOrEmpty(GlobalData.GetAuthid()))
                {
                    url = url + "&m_authId=" +  GlobalData.GetAuthid() ;
                }   
                // One id links the pre-send record to the final record written after the reply.
                string interguid = Guid.NewGuid().ToString("N");
                if (writejl)//提前插入一条记录
                {
                    // When writejl is set, a record with status -1 is stored before sending, so a
                    // call that never returns still leaves a trace.
                    CommonUtils.SaveIntetfaceInfo(storeId, orderNo, "99", "中台接口!" + method, sendData.Replace(" ", ""), "", "", "", -1, interguid);
                }
                // Uses PostTrans_Json's 60-second default with no Authorization header; the token
                // travels inside the body instead.
                bool flag = NetUtils.PostTrans_Json(url, sendData, ref res);
                if (flag)//接口调用成功返回
                {
                    PlatformResultInfo baseResult = JsonHelper.FromJson<PlatformResultInfo>(res, true);
                    if (writejl)
                        CommonUtils.SaveIntetfaceInfo(storeId, orderNo, "99", "中台接口" + method, request, res.Replace(" ", ""), baseResult.RetCode + baseResult.SubRetCode, baseResult.RetMsg + " " + baseResult.SubRetMsg, 1, interguid);

                    if (baseResult.RetCode == "0") //服务调用成功
                    {
                        if (retrunBase)
                        {
                            data = baseResult;
                        }
                        else
                        {
                            // On success without retrunBase, a null Data still yields a bare
                            // object, so a non-null return means success and null means failure.
                            data = new object();
                            if (baseResult.Data != null)
                            {
                                data = baseResult.Data;
                            }
                        }
                    }
                    else
                    {
                        // Both messages are joined with no separator.
                        msg = baseResult.RetMsg + baseResult.SubRetMsg;
                    }
                }
                else
                {
                    //加入接口失败记录
                    if (writejl)
                    {
                        // A failed send is recorded with code "-1" and the error text from
                        // PostTrans_Json.
                        CommonUtils.SaveIntetfaceInfo(storeId, orderNo, "99", "中台接口" + method, request, res.Replace(" ", ""), "-1", "", 1, interguid);
                    }
                    // msg carries PostTrans_Json's error text, for example the retry failure
                    // message.
                    msg = res;
                }
            }
            catch (Exception ex)
            {
                // Any exception yields null with a generic msg; the exception detail goes only to
                // the log.
                LogHelper.Error("中台请求异常！方法：" + method, ex);
                msg = "中台请求异常！";
            }
            return data;
        }

        /// <summary>
        /// Same flow as PlatformBase_Util, except that dest is a parameter, the signing input and
        /// signature are logged, and no m_authId is added to the URL.
        /// </summary>
        public static dynamic PlatformBase_UtilHT(string storeId, string orderNo, string method, dynamic paramInfo, out string msg, string ztipurl = "", string ztappkey = "", string ztappsecret = "", bool retrunBase = false, bool writejl = false, string token = "", string dest = "")
        {
            msg = "";
            dynamic data = null;
            try
            {
                if (string.IsNullOrEmpty(ztipurl) || string.IsNullOrEmpty(ztappkey) || string.IsNullOrEmpty(ztappsecret))//参数没有传入时，重新从数据库获取
                {
                    InterfaceParamBase webtrip_setting = PosInterfaceProc.GetInterfaceParamBase(storeId, "99", out msg);
                    if (webtrip_setting != null)
                    {
                        if (string.IsNullOrEmpty(ztipurl))
                        {
                            ztipurl = webtrip_setting.Url;
                        }
                        if (string.IsNullOrEmpty(ztappkey))
                        {
                            ztappkey = webtrip_setting.Appkey;
                        }
                        if (string.IsNullOrEmpty(ztappsecret))
                        {
                            ztappsecret = webtrip_setting.Appsecret;
                        }
                        if (string.IsNullOrEmpty(dest))
                        {
                            ztappsecret = "BFPLAT";
                        }
                    }
                }
                if (string.IsNullOrEmpty(ztipurl) || string.IsNullOrEmpty(ztappkey) || string.IsNullOrEmpty(ztappsecret))
                {
                    msg = "未找到请求相关配置！";
                    return data;
                }
                PlatformRequestInfo request = new PlatformRequestInfo();
                request.data = paramInfo;
                request.token = token;
                string verify_code = "";
                // Logs the JSON that is signed; the secret is added around it only inside the hash
                // call.
                LogHelper.Info("PlatformBase_Util", "加密串", JsonHelper.ToJson(request, 0), "");
                verify_code = EncryptUtils.SignMd5(System.Text.Encoding.UTF8, (ztappsecret + JsonHelper.ToJson(request, 0) + ztappsecret));
                LogHelper.Info("Platform请求", "加密串", verify_code, "");
                string sendData = JsonHelper.ToJson(request, 0);

                string res = string.Empty;
                // dest is inserted as given, so an empty dest produces "&dest=" in the query.
                string url = ztipurl + "?source=" + ztappkey + "&dest=" + dest + "&op=" + method + "&verifycode=" + verify_code + "&requestId=" + GlobalData.GetRequestId();
                string interguid = Guid.NewGuid().ToString("N");
                if (writejl)//提前插入一条记录
                {
                    CommonUtils.SaveIntetfaceInfo(storeId, orderNo, "99", "中台接口!" + method, sendData.Replace(" ", ""), "", "", "", -1, interguid);
                }
                bool flag = NetUtils.PostTrans_Json(url, sendData, ref res);
                if (flag)//接口调用成功返回
                {
                    PlatformResultInfo baseResult = JsonHelper.FromJson<PlatformResultInfo>(res, true);
                    if (writejl)
                        CommonUtils.SaveIntetfaceInfo(storeId, orderNo, "99", "中台接口" + method, request, res.Replace(" ", ""), baseResult.RetCode + baseResult.SubRetCode, baseResult.RetMsg + " " + baseResult.SubRetMsg, 1, interguid);

                    if (baseResult.RetCode == "0") //服务调用成功
                    {
                        if (retrunBase)
                        {
                            data = baseResult;
                        }
                        else
                        {
                            data = new object();
                            if (baseResult.Data != null)
                            {
                                data = baseResult.Data;
                            }
                        }
                    }
                    else
                    {
                        msg = baseResult.RetMsg + baseResult.SubRetMsg;
                    }
                }
                else
                {
                    //加入接口失败记录
                    if (writejl)
                    {
                        CommonUtils.SaveIntetfaceInfo(storeId, orderNo, "99", "中台接口" + method, request, res.Replace(" ", ""), "-1", "", 1, interguid);
                    }
                    msg = res;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("中台请求异常！方法：" + method, ex);
                msg = "中台请求异常！";
            }
            return data;
        }
        #endregion
    }
}
