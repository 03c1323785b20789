/*
 * Static fields shared across the process and read by MAli's Notify, so assigning Partner or Key
 * changes them for every caller at once.
 */
namespace PaymentLib.MAli
{
    /// <summary>
    /// 手机支付宝的合作者身份、密钥、字符集和签名方式(MD5)
    /// </summary>
    internal static class Config
    {
        public static string Partner = "";
        public static string Key = "";
        public static string Input_charset = "utf-8";
        public static string Sign_type = "MD5";
    }
}
