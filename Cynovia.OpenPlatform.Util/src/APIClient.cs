/*
 * Sends signed JSON POST requests to a remote API, using one process-wide configuration set by
 * Init. Init builds the single instance, and the private constructor stores the AppID, both keys
 * and the base URL in static properties that both send methods read. GetInstance throws until Init
 * has run, and each later Init call replaces the instance and overwrites the shared settings for
 * every caller. PostAsync and Post sign the public key, a timestamp, the JSON body and the private
 * key with EncryptHelper.MD5EncryptTo16, then send the signature in headers with the body.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
namespace Cynovia.OpenPlatform.Util
{
    /// <summary>
    /// API请求类
    /// </summary>
    public class APIClient
    {
        static APIClient _instance;

        /// <summary>
        /// Static, so every reference to any instance sees the values from the most recent Init
        /// call.
        /// </summary>
        static string AppID { get; set; }
        static string PublicKey { get; set; }
        static string PrivateKey { get; set; }
        static string APIUrl { get; set; }

        /// <summary>
        /// 获取单例实例
        /// </summary>
        public static APIClient GetInstance
        {
            get
            {
                if (_instance == null)
                {
                    throw new Exception("请先执行APIClient.Init初始化方法");
                }
                return _instance;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="appID">AppID，应用唯一标识</param>
        /// <param name="publicKey">PublicKey，应用公钥</param>
        /// <param name="privateKey">PrivateKey，应用私钥</param>
        /// <param name="apiUrl">APIUrl，API调用域名，区分国内和海外，请联系对接人获取</param>
        private APIClient(string appID, string publicKey, string privateKey, string apiUrl)
        {
            // These assignments go to static properties, so building a new instance also changes
            // what earlier references send.
            AppID = appID;
            PublicKey = publicKey;
            PrivateKey = privateKey;
            APIUrl = apiUrl;
        }

        /// <summary>
        /// 初始化第三方API调用基础参数
        /// </summary>
        /// <param name="appID">AppID，应用唯一标识</param>
        /// <param name="publicKey">PublicKey，应用公钥</param>
        /// <param name="privateKey">PrivateKey，应用私钥</param>
        /// <param name="apiUrl">APIUrl，API调用域名，区分国内和海外，请联系对接人获取</param>
        public static void Init(string appID, string publicKey, string privateKey, string apiUrl = "https://openapi.platform.example/")
        {
            // Calling Init again discards the previous instance. apiUrl is later joined to APIName
            // by plain concatenation, so the two must agree on where the slash goes.
            _instance = new APIClient(appID, publicKey, privateKey, apiUrl);
        }

        /// <summary>
        /// 主要为MIS3.0版本调用，采用异步的方式发送API请求
        /// </summary>
        /// <param name="APIName">API名称，例如/api/..../Create</param>
        /// <param name="JsonData">API参数，Json数据</param>
        public async Task<string> PostAsync(string APIName, string JsonData)
        {
            //时间戳
            string timeStamp = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            //生成签名，使用MD5加密模式，加密顺序：PublicKey、TimeStamp、Json体、PrivateKey
            string sign = EncryptHelper.MD5EncryptTo16("{publicKey:" + PublicKey + ",timeStamp:" + timeStamp + ",data:" + JsonData + ",privateKey:" + PrivateKey + "}");

            //构造HttpClient
            HttpClientHandler handler = new HttpClientHandler() { AutomaticDecompression = System.Net.DecompressionMethods.GZip };
            // A new client and handler are made for each call, and disposing the client at the end
            // of the using also disposes the handler.
            using (HttpClient httpClient = new HttpClient(handler))
            {
                StringContent content = new StringContent(JsonData, Encoding.UTF8, "application/json");
                // Only the public key and the hash go out in headers, so the private key reaches
                // the request only through the signature. The TimeStamp header carries the same
                // local-time string that was hashed.
                httpClient.DefaultRequestHeaders.Add("AppID", AppID);
                httpClient.DefaultRequestHeaders.Add("TimeStamp", timeStamp);
                httpClient.DefaultRequestHeaders.Add("PublicKey", PublicKey);
                httpClient.DefaultRequestHeaders.Add("Sign", sign);

                // Nothing is inserted between base and name: a base ending in a slash plus
                // api/x/Create gives .../api/x/Create, while a name with a leading slash would
                // produce a double slash.
                var httpResponseMessage = await httpClient.PostAsync(APIUrl + APIName, content);
                // Throws HttpRequestException for any non-2xx status, so callers get the body only
                // on success.
                httpResponseMessage.EnsureSuccessStatusCode();

                return await httpResponseMessage.Content.ReadAsStringAsync();
            }
        }




        /// <summary>
        /// 主要为MIS2.0版本调用，采用同步的方式发送API请求
        /// </summary>
        /// <param name="APIName">API名称，例如api/..../Create</param>
        /// <param name="JsonData">API参数，Json数据</param>
        public string Post(string APIName, string JsonData)
        {
            //时间戳
            string timeStamp = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            //生成签名，基于MD5加密模式，加密顺序：PublicKey、TimeStamp、JsonData、PrivateKey
            string sign = EncryptHelper.MD5EncryptTo16("{publicKey:" + PublicKey + ",timeStamp:" + timeStamp + ",data:" + JsonData + ",privateKey:" + PrivateKey + "}");

            HttpClientHandler handler = new HttpClientHandler();
            handler.AutomaticDecompression = System.Net.DecompressionMethods.GZip;
            using (HttpClient httpClient = new HttpClient(handler))
            {
                StringContent content = new StringContent(JsonData, Encoding.UTF8, "application/json");

                httpClient.DefaultRequestHeaders.Add("AppID", AppID);
                httpClient.DefaultRequestHeaders.Add("TimeStamp", timeStamp);
                httpClient.DefaultRequestHeaders.Add("PublicKey", PublicKey);
                httpClient.DefaultRequestHeaders.Add("Sign", sign);

                // Blocks on the task, so transport failures arrive wrapped in an
                // AggregateException instead of being thrown directly.
                var httpResponseMessage = httpClient.PostAsync(APIUrl + APIName, content).Result;
                httpResponseMessage.EnsureSuccessStatusCode();

                return httpResponseMessage.Content.ReadAsStringAsync().Result;
            }
        }

    }
}
