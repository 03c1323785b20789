/*
 * Holds the Alipay open-platform settings in static fields shared across the whole process; each
 * field stays null until something assigns it.
 */
namespace PaymentLib.ALiPay2
{
    /// <summary>
    /// 支付宝开放平台(Aop)的应用参数，由ALiPay2的构造函数设置
    /// </summary>
    internal static class Config
    {
        public static string app_id;
        public static string gatewayUrl;
        public static string private_key;
        public static string alipay_public_key;
        public static string sign_type;
        public static string charset;
        public static string format;
    }
}
