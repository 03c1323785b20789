namespace CommonService.PubData
{
    /// <summary>
    /// Settings for one payment channel; which fields apply depends on payChannel, and the rest
    /// stay null.
    /// </summary>
    public class MobilePayConfig
    {
        /// <summary>
        /// 支付通道 ZFB支付宝1.0，ZFB2支付宝2.0，WX微信, LPQ乐剖琪支付
        /// </summary>
        public string payChannel;

        /// <summary>
        /// 支付的url地址
        /// </summary>
        public string url;

        /// <summary>
        /// 支付时使用的公钥或md5的key（支付宝1.0使用）或秘钥文件地址（支付宝2.0使用）
        /// </summary>
        public string key;

        /// <summary>
        /// 支付宝的partnerID(支付宝1.0使用)
        /// </summary>
        public string seller;

        /// <summary>
        /// 支付标题(支付宝1.0使用)
        /// </summary>
        public string subject;

        /// <summary>
        /// 支付日志记录的路径(支付宝1.0使用)
        /// </summary>
        public string log;

        /// <summary>
        /// 微信的mch_id
        /// </summary>
        public string merchant;
    }
}
