namespace PaymentLib.MAli
{
    /// <summary>
    /// Gateway and callback settings, all plain strings with no URL or format check. Each stays
    /// null until assigned, so callers must set every one they send.
    /// </summary>
    public  class MAliBaseInfo
    {
        /// <summary>
        /// 手机支付宝地址
        /// </summary>
        private string _GATEWAY_NEW;
        /// <summary>
        /// 手机支付宝地址
        /// </summary>
        public string GATEWAY_NEW
        {
            get { return _GATEWAY_NEW; }
            set { _GATEWAY_NEW = value; }
        }
        /// <summary>
        /// 后台回调Url
        /// </summary>
        private string _notify_url;
        /// <summary>
        /// 后台回调Url
        /// </summary>
        public string Notify_url
        {
            get { return _notify_url; }
            set { _notify_url = value; }
        }
        /// <summary>
        /// 商户订单回调Url
        /// </summary>
        private string _call_back_url;
        /// <summary>
        /// 商户订单回调Url
        /// </summary>
        public string Call_back_url
        {
            get { return _call_back_url; }
            set { _call_back_url = value; }
        }
        /// <summary>
        /// 到期时跳转的url
        /// </summary>
        private string _merchant_url;
        /// <summary>
        /// 到期时跳转的url
        /// </summary>
        public string Merchant_url
        {
            get { return _merchant_url; }
            set { _merchant_url = value; }
        }
        /// <summary>
        /// SELLER_EMAIL
        /// </summary>
        private string _seller_email;
        /// <summary>
        /// SELLER_EMAIL
        /// </summary>
        public string Seller_email
        {
            get { return _seller_email; }
            set { _seller_email = value; }
        }

        /// <summary>
        /// 支付宝无线请求方式
        /// </summary>
        public string AliPayRequestType
        {
            // The backing field is declared below this property. Field order in C# has no effect
            // on the value read here.
            get { return _aliPayRequestType; }
            set { _aliPayRequestType = value; }
        }
        /// <summary>
        /// 支付宝无线请求方式
        /// </summary>
        private string _aliPayRequestType;
    }
}
