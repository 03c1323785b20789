namespace ExternalApiLib
{
    /// <summary>
    /// 凭据验证
    /// </summary>
    public class ExternalApiLoginInfo
    {
        /// <summary>
        /// 用户唯一标识
        /// </summary>
        public string openId { get; set; }

        /// <summary>
        /// 授权会话密钥
        /// </summary>
        public string accessToken { get; set; }

        /// <summary>
        /// 支付宝token
        /// </summary>
        public string externalId { get; set; }
    }
}
