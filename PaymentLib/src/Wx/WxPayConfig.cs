/*
 * Holds WeChat Pay merchant settings in static fields, so one set of values is shared by every
 * caller in the process, and each field starts as an empty string. The class is internal, so only
 * code in this assembly can read or change them.
 */
namespace PaymentLib.Wx
{
     internal class WxPayConfig
    {
        public static string Mch_id
        {
            get {  return WxPayConfig.mch_id; }
            set {  WxPayConfig.mch_id = value; }
        }
        public static string Appid
        {
            get {  return WxPayConfig.appId; }
            set {  WxPayConfig.appId = value; }
        }

        public static string Appkey
        {
            get {  return WxPayConfig.appKey; }
            set {  WxPayConfig.appKey = value; }
        }
        public static string Pay_url
        {
            get {  return WxPayConfig.pay_url; }
            set {  WxPayConfig.pay_url = value; }
        }

        private static string appId = "";
        private static string mch_id = "";
        private static string appKey = "";
        private static string pay_url = "";
    }

}
