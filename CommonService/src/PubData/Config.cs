/*
 * Holds payment-related settings as static values. Five charset and sign-type strings are fixed in
 * code, one date is parsed from a literal, and a set of URLs, ids and keys is read from the
 * application's appSettings section. The static constructor runs once, before the first use of any
 * Config member, and overwrites the empty-string initializers, which run before it. Keys missing
 * from the configuration come back as null, not empty. Most values have public setters, so code
 * can replace a value at run time for the whole process; the charset, sign-type and date values
 * are read-only.
 */
using System;
using System.Configuration;
using System.Xml.Serialization;

namespace CommonService.PubData
{
    public class Config
    {
        //编码类型
        private static String input_charset_Utf8 = "";
        private static String input_charset_Gbk = "";
        //签名方式
        private static String sign_type_Md5 = "";
        private static String sign_type_Sha = "";
        private static String sign_type_Rsa = "";
       //结束时间
        private static DateTime end_dateTime = DateTime.Parse("2016-02-14");

        private static Int32 picWidthHeight = 0;

        /// <summary>
        /// These initial empty strings last only until the static constructor assigns the
        /// appSettings value, which is null when its key is absent.
        /// </summary>
        private static String notifyUrl = "";
        private static String certificate = "";
        private static String goods_tag = "";
        private static String lpqUrl = "";
        private static String stzfbUrl = "";
        private static String stwxUrl = "";
        private static String alipay_public_key = "";
        private static String merchant_private_key = "";
        private static String alipay_store_id = "";
        private static String zfbPID = "";
        private static String zfbKEY = "";
        private static String seller_email = "";
        private static String subject = "";
        private static String mch_id = "";
        private static String URL_YIZF_Sale = "";
        private static String URL_YIZF_Query = "";
        private static String URL_YIZF_Cancel = "";
        private static String URL_YIZF_Refund = "";

        /// <summary>
        /// Runs once per application domain before any member is used. An exception escaping a type
        /// initializer makes every later Config access fail, which is why the configuration reads
        /// sit inside catch blocks.
        /// </summary>
        static Config()
        {
            input_charset_Utf8 = "UTF-8";
            input_charset_Gbk = "GBK";
            sign_type_Md5 = "MD5";
            sign_type_Sha = "SHA";
            sign_type_Rsa = "RSA2";

            // A missing or non-numeric picWidthHeight leaves PicWidthHeight at 0, and the reads
            // after it still run.
            try
            {
                Int32.TryParse(ConfigurationManager.AppSettings["picWidthHeight"], out picWidthHeight);
                // If a read in this block throws, every later read in the same block is skipped
                // and those fields keep their empty-string initial values; only a key that is
                // merely absent gives null.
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

                URL_YIZF_Sale = ConfigurationManager.AppSettings["URL_YIZF_Sale"];
                URL_YIZF_Query = ConfigurationManager.AppSettings["URL_YIZF_Query"];
                URL_YIZF_Cancel = ConfigurationManager.AppSettings["URL_YIZF_Cancel"];
                URL_YIZF_Refund = ConfigurationManager.AppSettings["URL_YIZF_Refund"]; ;

            }
            catch { }

            // Kept in its own try block so these three reads still happen when the block above
            // throws partway through.
            try
            {
                alipay_public_key = ConfigurationManager.AppSettings["alipay_public_key"];
                merchant_private_key = ConfigurationManager.AppSettings["merchant_private_key"];
                alipay_store_id = ConfigurationManager.AppSettings["alipay_store_id"];

            }
            catch { }
        }

        public static String Input_charset_Utf8
        {
            get { return input_charset_Utf8; }
        }

        public static String Input_charset_Gbk
        {
            get { return input_charset_Gbk; }
        }

        public static String Sign_type_Md5
        {
            get { return sign_type_Md5; }
        }

        public static String Sign_type_Sha
        {
            get { return sign_type_Sha; }
        }

        public static String Sign_type_Rsa
        {
            get { return sign_type_Rsa; }
        }

        /// <summary>
        /// Read-only: there is no setter, and the value comes from the initializer rather than from
        /// configuration.
        /// </summary>
        public static DateTime End_dateTime
        {
            get { return end_dateTime; }
        }

        //支付宝交易公钥
        public static String Alipay_public_key
        {
            // Assigning through the setter replaces the startup value for every caller in the
            // process; the next read anywhere sees the new value.
            get { return alipay_public_key; }
            set { alipay_public_key = value; }
        }

        //门店编号
        public static String Alipay_store_id
        {
            get { return alipay_store_id; }
            set { alipay_store_id = value; }
        }

        //商户私钥
        public static String Merchant_private_key
        {
            get { return merchant_private_key; }
            set { merchant_private_key = value; }
        }

        /// <summary>
        /// Despite the Get prefix, these are read-write properties; the setter replaces the URL
        /// loaded at startup.
        /// </summary>
        public static String GetURLYIZFSale
        {
            get { return URL_YIZF_Sale; }
            set { URL_YIZF_Sale = value; }
        }

        public static String GetURLYIZFQuery
        {
            get { return URL_YIZF_Query; }
            set { URL_YIZF_Query = value; }
        }

        public static String GetURLYIZFCancel
        {
            get { return URL_YIZF_Cancel; }
            set { URL_YIZF_Cancel = value; }
        }

        public static String GetURLYIZFRefund
        {
            get { return URL_YIZF_Refund; }
            set { URL_YIZF_Refund = value; }
        }

        public static Int32 PicWidthHeight
        {
            get
            {
                return picWidthHeight;
            }
            set
            {
                picWidthHeight = value;
            }
        }
        public static String NotifyUrl
        {
            get
            {
                return notifyUrl;
            }
            set
            {
                notifyUrl = value;
            }
        }
        public static String Certificate
        {
            get
            {
                return certificate;
            }
            set
            {
                certificate = value;
            }
        }
        public static String Goods_tag
        {
            get
            {
                return goods_tag;
            }
            set
            {
                goods_tag = value;
            }
        }
        public static String LpqUrl
        {
            get
            {
                return lpqUrl;
            }
            set
            {
                lpqUrl = value;
            }
        }
        public static String StzfbUrl
        {
            get
            {
                return stzfbUrl;
            }
            set
            {
                stzfbUrl = value;
            }
        }
        public static String StwxUrl
        {
            get
            {
                return stwxUrl;
            }
            set
            {
                stwxUrl = value;
            }
        }
        public static String ZfbPID
        {
            get
            {
                return zfbPID;
            }
            set
            {
                zfbPID = value;
            }
        }
        public static String ZfbKEY
        {
            get
            {
                return zfbKEY;
            }
            set
            {
                zfbKEY = value;
            }
        }
        public static String Seller_email
        {
            get
            {
                return seller_email;
            }
            set
            {
                seller_email = value;
            }
        }
        public static String Subject
        {
            get
            {
                return subject;
            }
            set
            {
                subject = value;
            }
        }
        public static String Mch_id
        {
            get
            {
                return mch_id;
            }
            set
            {
                mch_id = value;
            }
        }


    }
}
