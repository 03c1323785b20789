/*
 * Holds process-wide payment settings as static fields behind static properties: fixed charset and
 * signature-type names, plus merchant ids, keys, certificates and gateway URLs read from
 * appSettings. The static constructor runs once, before the first use of any member and after the
 * field initializers have set their defaults. It fills the fields in three independent try blocks,
 * so an exception in one block does not stop the others from loading. Most properties have public
 * setters, so any caller can overwrite a value for the whole process after loading, and nothing
 * synchronizes those writes. A key absent from appSettings gives null rather than the empty
 * default, except for the store id.
 */
using System;
using System.Configuration;

namespace PosProcLibrary.Proc
{
    public class Config
    {
        #region 常量类型

        // 字符编码 GBK 或 UTF-8
        private static string input_charset_Utf8 = "";
        /// <summary>
        /// Empty until the static constructor assigns the encoding names; the names are meant for
        /// lookups such as Encoding.GetEncoding.
        /// </summary>
        private static string input_charset_Gbk = "";

        /// <summary>
        /// Read-only, unlike most properties in this class, so only code inside Config can change
        /// the value.
        /// </summary>
        public static string Input_charset_Utf8
        {
            get
            {
                return input_charset_Utf8;
            }
        }
        public static string Input_charset_Gbk
        {
            get
            {
                return input_charset_Gbk;
            }
        }

        #endregion

        //签名类型 MD5 或 SHA 或 RSA2
        private static string sign_type_Md5 = "";
        /// <summary>
        /// Like the charset fields, these start empty and receive their names in the static
        /// constructor; they hold only type names, never key material.
        /// </summary>
        private static string sign_type_Sha = "";
        private static string sign_type_Rsa = "";
        public static string Sign_type_Md5
        {
            get
            {
                return sign_type_Md5;
            }
        }
        public static string Sign_type_Sha
        {
            get
            {
                return sign_type_Sha;
            }
        }
        /// <summary>
        /// Returns "RSA2" once the type is initialized; there is no setter.
        /// </summary>
        public static string Sign_type_Rsa
        {
            get
            {
                return sign_type_Rsa;
            }
        }
        //交易开始日期、测试结束日期不能超过（演示案例自定义时间）
        private static DateTime end_dateTime = DateTime.Parse("2016-02-14");
        /// <summary>
        /// Read-only; its value comes from the field initializer above and nothing in this class
        /// changes it.
        /// </summary>
        public static DateTime End_dateTime
        {
            get
            {
                return end_dateTime;
            }
        }

        /// <summary>
        /// Runs once per application domain, before the first access to any static member. The
        /// field initializers have already run, so each field keeps its default until its block
        /// reaches it.
        /// </summary>
        static Config()
        {
            input_charset_Utf8 = "UTF-8";
            input_charset_Gbk = "GBK";
            sign_type_Md5 = "MD5";
            sign_type_Sha = "SHA";
            sign_type_Rsa = "RSA2";
            // picWidthHeight is parsed first. If it is missing or not an integer, it is set to 0
            // and the remaining keys in this block still load.
            try
            {
                int.TryParse(ConfigurationManager.AppSettings["picWidthHeight"], out picWidthHeight);
                // AppSettings returns null for a missing key, so each of these fields ends up
                // null, not "", when its key is absent; callers must handle null.
                notifyUrl = ConfigurationManager.AppSettings["notifyUrl"];
                certificate = ConfigurationManager.AppSettings["certificate"];
                goods_tag = ConfigurationManager.AppSettings["goods_tag"];
                lpqUrl = ConfigurationManager.AppSettings["lpqUrl"];
                stzfbUrl = ConfigurationManager.AppSettings["stzfbUrl"];
                stwxUrl = ConfigurationManager.AppSettings["stwxUrl"];
                zfbPID = ConfigurationManager.AppSettings["zfbPID"];
                zfbKEY = ConfigurationManager.AppSettings["zfbKEY"];
                seller_email = ConfigurationManager.AppSettings["seller_email"];
                subject = ConfigurationManager.AppSettings["subject"];
                mch_id = ConfigurationManager.AppSettings["mch_id"];

                // The settings file uses upper-case WX_ key names that differ from the field
                // names, and this is the only place that maps one to the other.
                WXPId = ConfigurationManager.AppSettings["WX_PID"];
                WXmch_id = ConfigurationManager.AppSettings["WX_mch_id"];
                WXkey = ConfigurationManager.AppSettings["WX_KEY"];
                WXcertificateKey = ConfigurationManager.AppSettings["WX_CERKEY"];
                WXop_user_id = ConfigurationManager.AppSettings["WX_OP_USER_ID"];

                // The four URL_YIZF_ keys have the same names as their fields; if any earlier read
                // in this block throws, these stay at "".
                URL_YIZF_Sale = ConfigurationManager.AppSettings["URL_YIZF_Sale"];
                URL_YIZF_Query = ConfigurationManager.AppSettings["URL_YIZF_Query"];
                URL_YIZF_Cancel = ConfigurationManager.AppSettings["URL_YIZF_Cancel"];
                URL_YIZF_Refund = ConfigurationManager.AppSettings["URL_YIZF_Refund"];
            }
            catch
            {
            }

            // A separate block, so that a failure while reading the first group does not stop the
            // key pair and store id from loading.
            try
            {
                alipay_public_key = ConfigurationManager.AppSettings["alipay_public_key"];
                merchant_private_key = ConfigurationManager.AppSettings["merchant_private_key"];
                alipay_store_id = ConfigurationManager.AppSettings["alipay_store_id"];
                // Only the store id is normalized: a missing key gives "" here, while a missing
                // public or private key stays null.
                if (string.IsNullOrEmpty(alipay_store_id))
                {
                    alipay_store_id = "";
                }
            }
            catch
            {
                // If reading throws, the store id is reset to ""; the two keys keep whatever was
                // assigned before the exception.
                alipay_store_id = "";
            }

            // picWidthHeight and goods_tag are read here a second time. If picWidthHeight is
            // missing or not an integer, it is set to 0 and appId2 through goods_tag still load.
            try
            {
                // Sets 1 and 2 each have an app id, merchant id, key and operator id, and they are
                // read only in this block.
                appId1 = ConfigurationManager.AppSettings["appId1"];
                mch_id1 = ConfigurationManager.AppSettings["mch_id1"];
                key1 = ConfigurationManager.AppSettings["key1"];
                op_user_id1 = ConfigurationManager.AppSettings["op_user_id1"];
                picPath = ConfigurationManager.AppSettings["picPath"];
                int.TryParse(ConfigurationManager.AppSettings["picWidthHeight"], out picWidthHeight);
                appId2 = ConfigurationManager.AppSettings["appId2"];
                mch_id2 = ConfigurationManager.AppSettings["mch_id2"];
                key2 = ConfigurationManager.AppSettings["key2"];
                op_user_id2 = ConfigurationManager.AppSettings["op_user_id2"];
                // This overwrites the goods_tag assigned in the first block, so the value read
                // here is the one that remains.
                goods_tag = ConfigurationManager.AppSettings["goods_tag"];
            }
            catch
            {
            }

            // Assigned unconditionally after the try blocks and equal to the field initializers,
            // so these are "UTF-8" and "MD5" whether or not the settings loaded.
            input_charset1 = "UTF-8";
            input_charset2 = "UTF-8";
            sign_type1 = "MD5";
            sign_type2 = "MD5";
        }

        #region 支付宝提供给商户的服务接入网关URL(新)
        //新网关(证书)
        private static string alipay_public_key = "";
        /// <summary>
        /// The public setter lets code supply the key at run time instead of from appSettings;
        /// every later reader in the process sees the new value.
        /// </summary>
        public static string Alipay_public_key
        {
            set { alipay_public_key = value; }
            get { return alipay_public_key; }
        }

        private static string alipay_store_id = "";
        public static string Alipay_store_id
        {
            set { alipay_store_id = value; }
            get { return alipay_store_id; }
        }

        private static string merchant_private_key = "";
        public static string Merchant_private_key
        {
            set { merchant_private_key = value; }
            get { return merchant_private_key; }
        }
        //新网关(密钥)
        #endregion

        #region 翼支付提供给商户的服务接入网关URL(新)
        // 交易相关功能
        private static string URL_YIZF_Sale = "";
        /// <summary>
        /// The GetURLYIZF properties are the only outside access to the URL_YIZF_ fields, which are
        /// private despite their upper-case names.
        /// </summary>
        public static string GetURLYIZFSale
        {
            set { URL_YIZF_Sale = value; }
            get { return URL_YIZF_Sale; }
        }
        private static string URL_YIZF_Query = "";
        public static string GetURLYIZFQuery
        {
            set { URL_YIZF_Query = value; }
            get { return URL_YIZF_Query; }
        }

        private static string URL_YIZF_Cancel = "";
        public static string GetURLYIZFCancel
        {
            set { URL_YIZF_Cancel = value; }
            get { return URL_YIZF_Cancel; }
        }
        private static string URL_YIZF_Refund = "";
        public static string GetURLYIZFRefund
        {
            set { URL_YIZF_Refund = value; }
            get { return URL_YIZF_Refund; }
        }
        #endregion

        #region 易生提供给商户的服务接入网关URL(新)

        /// <summary>
        /// The setter accepts any int, including zero or negative values; no range is checked here.
        /// </summary>
        private static int picWidthHeight = 0;
        public static int PicWidthHeight
        {
            set { picWidthHeight = value; }
            get { return picWidthHeight; }
        }
        private static string notifyUrl = "";
        public static string NotifyUrl
        {
            set { notifyUrl = value; }
            get { return notifyUrl; }
        }
        /// <summary>
        /// Holds the raw appSettings string; this class neither loads nor checks a certificate.
        /// </summary>
        private static string certificate = "";
        public static string Certificate
        {
            set { certificate = value; }
            get { return certificate; }
        }
        private static string goods_tag = "";
        public static string Goods_tag
        {
            set { goods_tag = value; }
            get { return goods_tag; }
        }
        private static string lpqUrl = "";
        public static string LpqUrl
        {
            set { lpqUrl = value; }
            get { return lpqUrl; }
        }
        private static string stzfbUrl = "";
        public static string StzfbUrl
        {
            set { stzfbUrl = value; }
            get { return stzfbUrl; }
        }
        private static string stwxUrl = "";
        public static string StwxUrl
        {
            set { stwxUrl = value; }
            get { return stwxUrl; }
        }
        private static string zfbPID = "";
        public static string ZfbPID
        {
            set { zfbPID = value; }
            get { return zfbPID; }
        }
        private static string zfbKEY = "";
        public static string ZfbKEY
        {
            set { zfbKEY = value; }
            get { return zfbKEY; }
        }
        private static string seller_email = "";
        public static string Seller_email
        {
            set { seller_email = value; }
            get { return seller_email; }
        }
        private static string subject = "";
        public static string Subject
        {
            set { subject = value; }
            get { return subject; }
        }
        private static string mch_id = "";
        public static string Mch_id
        {
            set { mch_id = value; }
            get { return mch_id; }
        }
        /// <summary>
        /// The field WXPId is exposed as GetWX_appId and loaded from the WX_PID key, so the three
        /// names refer to one value.
        /// </summary>
        private static string WXPId = "";
        public static string GetWX_appId
        {
            set { WXPId = value; }
            get { return WXPId; }
        }
        private static string WXmch_id = "";
        public static string GetWX_mch_id
        {
            set { WXmch_id = value; }
            get { return WXmch_id; }
        }
        private static string WXkey = "";
        public static string GetWX_key
        {
            set { WXkey = value; }
            get { return WXkey; }
        }
        private static string WXcertificateKey = "";
        public static string GetWX_certKey
        {
            set { WXcertificateKey = value; }
            get { return WXcertificateKey; }
        }
        private static string WXop_user_id = "";
        public static string GetWX_opUserId
        {
            set { WXop_user_id = value; }
            get { return WXop_user_id; }
        }

        #endregion


        #region 翼支付提供给商户的服务接入网关URL(新)
        // 交易相关功能
        public static string URL_BestPay3_Query { get; private set; }

        /// <summary>
        /// The static constructor never sets these BestPay3 auto-properties, so they stay null
        /// until a caller assigns them through the matching public wrapper properties below.
        /// </summary>
        public static string NotifyURL_BestPay3 { get; private set; }

        public static string URL_BestPay3_Refund { get; private set; }

        public static string URL_BestPay3_Sale { get; private set; }

        public static string URL_BestPay3_RefundQuery { get; private set; }

        // 字符编码 GBK 或 UTF-8
        private static string input_charset1 = "UTF-8";
        /// <summary>
        /// Given the same value here and again in the static constructor, so it is "UTF-8" either
        /// way.
        /// </summary>
        private static string input_charset2 = "UTF-8";

        public static string Input_charset1
        {
            get
            {
                return input_charset1;
            }
        }
        public static string Input_charset2
        {
            get
            {
                return input_charset2;
            }
        }
        //签名类型 MD5 或 SHA 或 RSA2
        private static string sign_type1 = "MD5";
        private static string sign_type2 = "MD5";

        public static string Sign_type1
        {
            get
            {
                return sign_type1;
            }
        }
        public static string Sign_type2
        {
            get
            {
                return sign_type2;
            }
        }
        /// <summary>
        /// Public wrapper over the private setter of URL_BestPay3_Sale; reading either property
        /// gives the same value, and the same pattern holds for the wrappers that follow.
        /// </summary>
        public static string GetURLBestPay3Sale
        {
            set { URL_BestPay3_Sale = value; }
            get { return URL_BestPay3_Sale; }
        }
        public static string GetURLBestPay3Query
        {
            set { URL_BestPay3_Query = value; }
            get { return URL_BestPay3_Query; }
        }
        public static string GetNotifyURLBestPay3
        {
            set { NotifyURL_BestPay3 = value; }
            get { return NotifyURL_BestPay3; }
        }
        public static string GetURLBestPay3Refund
        {
            set { URL_BestPay3_Refund = value; }
            get { return URL_BestPay3_Refund; }
        }
        public static string GetURLBestPay3RefundQuery
        {
            set { URL_BestPay3_RefundQuery = value; }
            get { return URL_BestPay3_RefundQuery; }
        }
        #endregion

        #region 封装

        /// <summary>
        /// Sets 1 and 2 have the same shape, and nothing in this class chooses between them.
        /// </summary>
        private static string appId1 = "";
        public static string AppId1
        {
            set { appId1 = value; }
            get { return appId1; }
        }
        private static string mch_id1 = "";
        public static string Mch_id1
        {
            set { mch_id1 = value; }
            get { return mch_id1; }
        }
        private static string key1 = "";
        public static string Key1
        {
            set { key1 = value; }
            get { return key1; }
        }

        private static string op_user_id1 = "";
        public static string Op_user_id1
        {
            set { op_user_id1 = value; }
            get { return op_user_id1; }
        }

        /// <summary>
        /// Loaded from the picPath key; this class only stores the string and does not check that
        /// the path exists.
        /// </summary>
        private static string picPath = "";
        public static string PicPath
        {
            set { picPath = value; }
            get { return picPath; }
        }

        private static string appId2 = "";
        public static string AppId2
        {
            set { appId2 = value; }
            get { return appId2; }
        }
        private static string mch_id2 = "";
        public static string Mch_id2
        {
            set { mch_id2 = value; }
            get { return mch_id2; }
        }
        private static string key2 = "";
        public static string Key2
        {
            set { key2 = value; }
            get { return key2; }
        }

        private static string op_user_id2 = "";
        public static string Op_user_id2
        {
            set { op_user_id2 = value; }
            get { return op_user_id2; }
        }
        #endregion
    }
}
