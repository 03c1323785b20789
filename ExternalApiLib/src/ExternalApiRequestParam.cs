/*
 * Settings for one platform account, read by ExternalApiBase. The gateway URL, app ID, key pair,
 * format, charset and sign type build the SDK client. appAesSecret, a base64 key, decrypts phone
 * data.
 */
namespace ExternalApiLib
{
    /// <summary>
    /// 外部平台(支付宝/微信小程序)接口请求参数
    /// </summary>
    public class ExternalApiRequestParam
    {
        /// <summary>平台类型：alipay</summary>
        public string configType { get; set; }
        public string charset { get; set; }
        /// <summary>
        /// Sent as GrantType of the token request.
        /// </summary>
        public string grantType { get; set; }
        public string signType { get; set; }
        public string format { get; set; }
        /// <summary>平台网关地址</summary>
        public string foreignSystemUrl { get; set; }
        public string appId { get; set; }
        public string appSecret { get; set; }
        /// <summary>应用私钥(签名用)</summary>
        public string systemPrivateSecret { get; set; }
        /// <summary>平台公钥(验签用)</summary>
        public string systemPublicSecret { get; set; }
        public string appPrivateSecret { get; set; }
        public string appPublicSecret { get; set; }
        /// <summary>内容加密(AES)密钥</summary>
        public string appAesSecret { get; set; }
    }
}
