namespace PaymentLib.MCCB
{
    /// <summary>
    /// Holds the merchant signing key, which varies with the sign algorithm.
    /// </summary>
    public class CCB2BaseInfo
    {
        /// <summary>
        /// 签名密码 可变：针对每个商户 在建行的收银台参数设置里读取 不同算法密码不同
        /// </summary>
        public string SignKey { get; set; }
    }
}
