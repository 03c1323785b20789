/*
 * Holds the PRIVOLIX platform settings as process-wide static values, filled by the static
 * constructor from the application's appSettings before the class is first used. Settings are read
 * in small try blocks, so a missing or malformed key falls back to a default without stopping
 * later reads. Several integer flags use an inverted mapping in which "Y" gives 0 and other values
 * give 1. SelfposType is derived from four self-service flags together.
 * BasePrivoLix.GetPrivoLixBaseInfo copies many of these values into a request that arrives without
 * a platform Ip, and the public setters change them for every later request.
 */
using System;

namespace PosProcLibrary.Proc.PRIVOLIX
{
    /// <summary>
    /// All members are static, so the class acts as one shared configuration with no instance
    /// state.
    /// </summary>
    public class PrivoLixConfig
    {
        /// <summary>
        /// Read from TEST_PRIVOLIX. When true, GetPrivoLixShopidAndErpCode keeps a "cy789cy" ShopId
        /// or ErpCode instead of clearing it.
        /// </summary>
        private static bool isTestMode = false;

        /// <summary>
        /// Platform address, copied into ReqPrivolixBase.Ip. A request whose Ip is empty is filled
        /// from here, and an empty Ip makes CheckPrivoLixBaseInfo skip its checks.
        /// </summary>
        private static string ip = string.Empty;
        public static string Ip
        {
            get
            {
                return PrivoLixConfig.ip;
            }
            set
            {
                PrivoLixConfig.ip = value;
            }
        }

        private static string port = string.Empty;
        public static string Port
        {
            get { return port; }
            set { port = value; }
        }
        /// <summary>
        /// 0 when NEED_ENCRYPT is "Y" and 1 otherwise. Only 0 makes CheckPrivoLixBaseInfo demand a
        /// 10-character merchant number and a 16-character key.
        /// </summary>
        private static int isCloud;
        public static int IsCloud
        {
            get { return isCloud; }
            set { isCloud = value; }
        }

        /// <summary>
        /// Used by the static constructor to choose IsCloud; GetPrivoLixBaseInfo does not copy it
        /// into the request.
        /// </summary>
        private static bool isNeedEncrypt = false;

        public static bool IsNeedEncrypt
        {
            get { return PrivoLixConfig.isNeedEncrypt; }
            set { PrivoLixConfig.isNeedEncrypt = value; }
        }

        /// <summary>
        /// Merchant number, copied into ReqPrivolixBase.MchId. GetPrivoLixBaseInfoAfter may later
        /// replace it with Req_Base.Mch_Id when IsNeedTransformation is 1.
        /// </summary>
        private static string sPRIVOLIX_SHH = string.Empty;
        public static string SPRIVOLIX_SHH
        {
            get { return sPRIVOLIX_SHH; }
            set { sPRIVOLIX_SHH = value; }
        }

        /// <summary>
        /// Merchant key, copied into ReqPrivolixBase.MchKey, and checked for 16 characters under
        /// the same IsCloud rule.
        /// </summary>
        private static string mchKey = string.Empty;
        public static string MchKey
        {
            get { return mchKey; }
            set { mchKey = value; }
        }

        /// <summary>
        /// Starts at 1, and the constructor sets 0 only for NEED_TRANSFORMATION "Y". A value of 1
        /// lets GetPrivoLixBaseInfoAfter replace the merchant number with a non-empty
        /// Req_Base.Mch_Id.
        /// </summary>
        private static int isNeedTransformation = 1;
        public static int IsNeedTransformation
        {
            get { return PrivoLixConfig.isNeedTransformation; }
            set { PrivoLixConfig.isNeedTransformation = value; }
        }

        private static int isWxZfb = 0;
        public static int IsWxZfb
        {
            get { return PrivoLixConfig.isWxZfb; }
            set { PrivoLixConfig.isWxZfb = value; }
        }

        /// <summary>
        /// After the constructor runs, this holds 32 characters: either "G" plus 31 spaces, or 32
        /// spaces.
        /// </summary>
        private static string goodTag = "";
        public static string GoodTag
        {
            get { return PrivoLixConfig.goodTag; }
            set { PrivoLixConfig.goodTag = value; }
        }

        /// <summary>
        /// After the constructor runs, this is an empty string rather than null.
        /// GetPrivoLixShopidAndErpCode pads it to 32 characters when ShopId carries no online store
        /// id.
        /// </summary>
        private static string alipayStoreId = "";
        /// <summary>
        /// alipay_store_id
        /// (字符集：GB2312).不超过32位
        /// </summary>
        public static string AlipayStoreId
        {
            get { return PrivoLixConfig.alipayStoreId; }
            set { PrivoLixConfig.alipayStoreId = value; }
        }

        /// <summary>
        /// Copied into the request as IsSPquantity; the constructor reads it from the SPquantity
        /// key.
        /// </summary>
        private static int isSPquantity = 0;

        public static int IsSPquantity
        {
            get { return PrivoLixConfig.isSPquantity; }
            set { PrivoLixConfig.isSPquantity = value; }
        }

        /// <summary>
        /// Copied into the request as IsUploadSp, read from IS_UPLOAD_SP with the same mapping as
        /// SPquantity.
        /// </summary>
        private static int isUploadProductToPlatform = 0;

        public static int IsUploadProductToPlatform
        {
            get { return PrivoLixConfig.isUploadProductToPlatform; }
            set { PrivoLixConfig.isUploadProductToPlatform = value; }
        }

        /// <summary>
        /// Starts at 1, and a missing IS_QUERY_POS also gives 1, so only "Y" yields 0.
        /// </summary>
        private static int isQueryPos = 1;

        public static int IsQueryPos
        {
            get { return PrivoLixConfig.isQueryPos; }
            set { PrivoLixConfig.isQueryPos = value; }
        }

        /// <summary>
        /// Same rule as IsQueryPos, read from IS_LOCALSPECIAL: only "Y" yields 0.
        /// </summary>
        private static int isLocalSpecial = 1;

        public static int IsLocalSpecial
        {
            get { return PrivoLixConfig.isLocalSpecial; }
            set { PrivoLixConfig.isLocalSpecial = value; }
        }

        /// <summary>
        /// Set once in the constructor to 0, 2, 3, 4 or 5 from the four private self-service flags
        /// below. GetPrivoLixBaseInfo copies it into the request and may lower 5 to 0 there.
        /// </summary>
        private static int selfposType = 0;
        public static int SelfposType
        {
            get { return selfposType; }
            set { selfposType = value; }
        }
        /// <summary>
        /// This flag and the three after it are private and are read only by the SelfposType choice
        /// in the constructor.
        /// </summary>
        private static bool isSelfServicePos = false;

      
        private static bool isTXDSelfServicePos = false;
      

        private static bool isJDSelfServicePos = false;
      

        private static bool isDOUBLESCREENPos = false;
       

        /// <summary>
        /// Defaults to 1. WX_REFUND_SHARECOUPON "Y" gives 0, and a missing key keeps 1.
        /// </summary>
        private static int isWechatRefundShareCoupon = 1;//云打印退款时是否打印退款卡券
        public static int IsWechatRefundShareCoupon
        {
            get { return PrivoLixConfig.isWechatRefundShareCoupon; }
            set { PrivoLixConfig.isWechatRefundShareCoupon = value; }
        }

        /// <summary>
        /// Defaults to 1 and becomes 0 only when ZFB_REFUND_PAYLIST is "Y"; copied into the request
        /// as IsZFBRefundPayList.
        /// </summary>
        private static int isZFBRefundPayList = 1;

        public static int IsZFBRefundPayList
        {
            get { return PrivoLixConfig.isZFBRefundPayList; }
            set { PrivoLixConfig.isZFBRefundPayList = value; }
        }

        /// <summary>
        /// 调接口的商家要做不同的渠道种类，加的标识  
        /// 这样两个渠道的数据就会分开查询管理
        /// </summary>
        private static string sCHANNEL_TYPE = string.Empty;
        /// <summary>
        /// 调接口的商家要做不同的渠道种类，加的标识  
        /// 这样两个渠道的数据就会分开查询管理
        /// </summary>
        public static string SCHANNEL_TYPE
        {
            get { return PrivoLixConfig.sCHANNEL_TYPE; }
            set { PrivoLixConfig.sCHANNEL_TYPE = value; }
        }

        private static bool isQUERY = false;

        public static bool IsTestMode
        {
            get { return PrivoLixConfig.isTestMode; }
            set { PrivoLixConfig.isTestMode = value; }
        }

        /// <summary>
        /// Defaults to 200 and stays 200 when picWidthHeight is empty or is not a valid integer.
        /// </summary>
        private static int picWidthHeight = 200;

        public static int PicWidthHeight
        {
            get { return PrivoLixConfig.picWidthHeight; }
            set { PrivoLixConfig.picWidthHeight = value; }
        }

        public static DotNetBarcode BarCode;

        /// <summary>
        /// This flag and the payment-channel switches after it are each true only for the exact
        /// value "Y" of their key, and false for anything else or a missing key.
        /// GetPrivoLixBaseInfo copies none of them into ReqPrivolixBase, so code that needs them
        /// reads these properties directly.
        /// </summary>
        private static bool isDIGITALRMB_BC = false;

        public static bool IsDIGITALRMB_BC
        {
            get { return PrivoLixConfig.isDIGITALRMB_BC; }
            set { PrivoLixConfig.isDIGITALRMB_BC = value; }
        }

        private static bool isDIGITALRMB_CCB = false;

        public static bool IsDIGITALRMB_CCB
        {
            get { return PrivoLixConfig.isDIGITALRMB_CCB; }
            set { PrivoLixConfig.isDIGITALRMB_CCB = value; }
        }

        private static bool isPayChannel_HKRT = false;

        public static bool IsPayChannel_HKRT
        {
            get { return PrivoLixConfig.isPayChannel_HKRT; }
            set { PrivoLixConfig.isPayChannel_HKRT = value; }
        }

        private static bool isPayChannel_CS = false;
        public static bool IsPayChannel_CS
        {
            get { return PrivoLixConfig.isPayChannel_CS; }
            set { PrivoLixConfig.isPayChannel_CS = value; }
        }


        private static bool isPayChannel_ABCAPP = false;

        public static bool IsPayChannel_ABCAPP
        {
            get { return PrivoLixConfig.isPayChannel_ABCAPP; }
            set { PrivoLixConfig.isPayChannel_ABCAPP = value; }
        }

        private static bool isPayChannel_TLZF = false;

        public static bool IsPayChannel_TLZF
        {
            get { return PrivoLixConfig.isPayChannel_TLZF; }
            set { PrivoLixConfig.isPayChannel_TLZF = value; }
        }



        private static bool isPayChannel_CKJHZF = false;

        public static bool IsPayChannel_CKJHZF
        {
            get { return PrivoLixConfig.isPayChannel_CKJHZF; }
            set { PrivoLixConfig.isPayChannel_CKJHZF = value; }
        }

        private static bool isPayChannel_YSPOSZF = false;

        public static bool IsPayChannel_YSPOSZF
        {
            get { return PrivoLixConfig.isPayChannel_YSPOSZF; }
            set { PrivoLixConfig.isPayChannel_YSPOSZF = value; }
        }

        private static bool isPayChannel_XIGUAZF = false;

        public static bool IsPayChannel_XIGUAZF
        {
            get { return PrivoLixConfig.isPayChannel_XIGUAZF; }
            set { PrivoLixConfig.isPayChannel_XIGUAZF = value; }
        }

        private static bool isPayChannel_NSHZF = false;

        public static bool IsPayChannel_NSHZF
        {
            get { return PrivoLixConfig.isPayChannel_NSHZF; }
            set { PrivoLixConfig.isPayChannel_NSHZF = value; }
        }

        private static bool isPayChannel_ICBCZF = false;

        public static bool IsPayChannel_ICBCZF
        {
            get { return PrivoLixConfig.isPayChannel_ICBCZF; }
            set { PrivoLixConfig.isPayChannel_ICBCZF = value; }
        }

        private static bool isPayChannel_TLZF_B8 = false;

        public static bool IsPayChannel_TLZF_B8
        {
            get { return PrivoLixConfig.isPayChannel_TLZF_B8; }
            set { PrivoLixConfig.isPayChannel_TLZF_B8 = value; }
        }

        /// <summary>
        /// Read from IS_HDYGCS under the same exact "Y" rule, and not copied into the request
        /// block.
        /// </summary>
        private static bool isHDYGCS = false;

        public static bool IsHDYGCS
        {
            get { return PrivoLixConfig.isHDYGCS; }
            set { PrivoLixConfig.isHDYGCS = value; }
        }

        /// <summary>
        /// Runs once, before the first use of any static member, and after the static field
        /// initializers, so every value set here replaces its initializer. Each read of appSettings
        /// sits inside a try block.
        /// </summary>
        static PrivoLixConfig()
        {
            try
            {
                // A missing key makes AppSettings return null, and Equals on null throws
                // NullReferenceException; that is how a missing key reaches the catch and its
                // default. The same pattern holds for every later Equals("Y") read.
                PrivoLixConfig.IsTestMode = System.Configuration.ConfigurationManager.AppSettings["TEST_PRIVOLIX"].Equals("Y");
            }
            catch (Exception)
            {
                PrivoLixConfig.IsTestMode = false;
            }

            try
            {
                // AppSettings returns null for a missing key without throwing, so a missing key
                // leaves Ip or Port null. The catch values apply only when reading the
                // configuration itself throws.
                PrivoLixConfig.Ip = System.Configuration.ConfigurationManager.AppSettings["IP_WOZF"];
                PrivoLixConfig.Port = System.Configuration.ConfigurationManager.AppSettings["PORT_WOZF"];
            }
            catch
            {
                Ip = "203.0.113.10";
                Port = "8885";
            }

            try
            {
                // Reads the merchant number and key with the same null behavior for missing keys
                // as Ip and Port.
                PrivoLixConfig.SPRIVOLIX_SHH = System.Configuration.ConfigurationManager.AppSettings["PRIVOLIX_SHH"];
                PrivoLixConfig.MchKey = System.Configuration.ConfigurationManager.AppSettings["PRIVOLIX_KEY"];
            }
            catch
            {
                SPRIVOLIX_SHH = "0000000000";

                MchKey = "MCH_KEY_16_CHARS";
            }
            try
            {
                PrivoLixConfig.IsNeedEncrypt = System.Configuration.ConfigurationManager.AppSettings["NEED_ENCRYPT"].Equals("Y");
            }
            catch (Exception)
            {
                PrivoLixConfig.IsNeedEncrypt = false;
            }
            // IsCloud follows NEED_ENCRYPT inversely: encryption on gives 0, which turns on the
            // merchant number and key checks in CheckPrivoLixBaseInfo.
            if (PrivoLixConfig.IsNeedEncrypt)
            {
                PrivoLixConfig.IsCloud = 0;
            }
            else
            {
                PrivoLixConfig.IsCloud = 1;
            }

            try
            {
                // Inverted mapping: "Y" gives 0, and any other value or a missing key gives 1. For
                // example, NEED_TRANSFORMATION=N keeps the Mch_Id replacement on.
                if (System.Configuration.ConfigurationManager.AppSettings["NEED_TRANSFORMATION"].Equals("Y"))
                {
                    PrivoLixConfig.IsNeedTransformation = 0;
                }
                else
                {
                    PrivoLixConfig.IsNeedTransformation = 1;
                }
            }
            catch (Exception)
            {
                PrivoLixConfig.IsNeedTransformation = 1;
            }

            try
            {
                // A missing key gives 0, the same result as "Y", while any other value such as "N"
                // gives 1.
                if (System.Configuration.ConfigurationManager.AppSettings["IS_WXZFB"].Equals("Y"))
                {
                    PrivoLixConfig.IsWxZfb = 0;
                }
                else
                {
                    PrivoLixConfig.IsWxZfb = 1;
                }
            }
            catch (Exception)
            {
                PrivoLixConfig.IsWxZfb = 0;
            }

            try
            {
                // Only whether goods_tag is non-empty is kept. For example, "ABC" becomes "G"
                // followed by 31 spaces, and the text itself is dropped.
                PrivoLixConfig.GoodTag = System.Configuration.ConfigurationManager.AppSettings["goods_tag"];
                if (string.IsNullOrEmpty(PrivoLixConfig.GoodTag))
                {
                    PrivoLixConfig.GoodTag = " ".PadRight(32, ' ');
                }
                else
                {
                    PrivoLixConfig.GoodTag = "G".PadRight(32, ' ');
                }
            }
            catch (Exception)
            {
                PrivoLixConfig.GoodTag = " ".PadRight(32, ' ');
            }

            try
            {
                // A missing alipay_store_id gives null, which is turned into "" so later padding
                // has a string to work on.
                PrivoLixConfig.AlipayStoreId = System.Configuration.ConfigurationManager.AppSettings["alipay_store_id"];
                if (string.IsNullOrEmpty(PrivoLixConfig.AlipayStoreId))
                {
                    PrivoLixConfig.AlipayStoreId = "";
                }
            }
            catch (Exception)
            {
                PrivoLixConfig.AlipayStoreId = "";
            }


            try
            {
                // "Y" gives 0 and any other value gives 1, but a missing key gives 0, the same as
                // "Y".
                if (System.Configuration.ConfigurationManager.AppSettings["SPquantity"].Equals("Y"))
                {
                    PrivoLixConfig.IsSPquantity = 0;
                }
                else
                {
                    PrivoLixConfig.IsSPquantity = 1;
                }
            }
            catch (Exception)
            {
                PrivoLixConfig.IsSPquantity = 0;
            }

            try
            {
                // Same mapping as SPquantity: "Y" or a missing key gives 0, and other values give
                // 1.
                if (System.Configuration.ConfigurationManager.AppSettings["IS_UPLOAD_SP"].Equals("Y"))
                {
                    PrivoLixConfig.IsUploadProductToPlatform = 0;
                }
                else
                {
                    PrivoLixConfig.IsUploadProductToPlatform = 1;
                }
            }
            catch (Exception)
            {
                PrivoLixConfig.IsUploadProductToPlatform = 0;
            }

            try
            {
                if (System.Configuration.ConfigurationManager.AppSettings["IS_QUERY_POS"].Equals("Y"))
                {
                    PrivoLixConfig.IsQueryPos = 0;
                }
                else
                {
                    PrivoLixConfig.IsQueryPos = 1;
                }
            }
            catch (Exception)
            {
                PrivoLixConfig.IsQueryPos = 1;
            }

            try
            {
                if (System.Configuration.ConfigurationManager.AppSettings["IS_LOCALSPECIAL"].Equals("Y"))
                {
                    PrivoLixConfig.IsLocalSpecial = 0;
                }
                else
                {
                    PrivoLixConfig.IsLocalSpecial = 1;
                }
            }
            catch (Exception)
            {
                PrivoLixConfig.IsLocalSpecial = 1;
            }

            try
            {
                if (System.Configuration.ConfigurationManager.AppSettings["WX_REFUND_SHARECOUPON"].Equals("Y"))
                {
                    PrivoLixConfig.IsWechatRefundShareCoupon = 0;
                }
                else
                {
                    PrivoLixConfig.IsWechatRefundShareCoupon = 1;
                }
            }
            catch (Exception)
            {
                PrivoLixConfig.IsWechatRefundShareCoupon = 1;
            }

            try
            {
                if (System.Configuration.ConfigurationManager.AppSettings["ZFB_REFUND_PAYLIST"].Equals("Y"))
                {
                    PrivoLixConfig.IsZFBRefundPayList = 0;
                }
                else
                {
                    PrivoLixConfig.IsZFBRefundPayList = 1;
                }
            }
            catch (Exception)
            {
                PrivoLixConfig.IsZFBRefundPayList = 1;
            }

            try
            {
                // An unparsable value such as "abc", or one outside the int range, makes int.Parse
                // throw, and the catch restores 200. Zero and negative numbers are accepted as
                // they are.
                if (string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["picWidthHeight"]))
                {
                    PrivoLixConfig.PicWidthHeight = 200;
                }
                else
                {
                    PrivoLixConfig.PicWidthHeight = int.Parse(System.Configuration.ConfigurationManager.AppSettings["picWidthHeight"]);
                }

            }
            catch (Exception)
            {
                PrivoLixConfig.PicWidthHeight = 200;
            }

            try
            {
                PrivoLixConfig.SCHANNEL_TYPE = System.Configuration.ConfigurationManager.AppSettings["CHANNEL_TYPE"];
                // Turns null into an empty string, so the prefixing in BasePrivoLix can test it
                // with IsNullOrEmpty.
                if (string.IsNullOrEmpty(PrivoLixConfig.SCHANNEL_TYPE))
                {
                    PrivoLixConfig.SCHANNEL_TYPE = "";
                }
            }
            catch (Exception)
            {
                PrivoLixConfig.SCHANNEL_TYPE = "";
            }

            try
            {
                // The self-service flags are read before the SelfposType choice below, which
                // depends on all four.
                PrivoLixConfig.isSelfServicePos = System.Configuration.ConfigurationManager.AppSettings["IS_SELFSERVICEPOS"].Equals("Y");
            }
            catch (Exception)
            {
                PrivoLixConfig.isSelfServicePos = false;
            }


            try
            {
                PrivoLixConfig.isTXDSelfServicePos = System.Configuration.ConfigurationManager.AppSettings["IS_TXDSELFSERVICEPOS"].Equals("Y");
            }
            catch (Exception)
            {
                PrivoLixConfig.isTXDSelfServicePos = false;
            }

            try
            {
                PrivoLixConfig.isJDSelfServicePos = System.Configuration.ConfigurationManager.AppSettings["IS_JDSELFSERVICEPOS"].Equals("Y");
            }
            catch (Exception)
            {
                PrivoLixConfig.isJDSelfServicePos = false;
            }

            try
            {
                PrivoLixConfig.isDOUBLESCREENPos = System.Configuration.ConfigurationManager.AppSettings["IS_DOUBLESCREENPOS"].Equals("Y");
            }
            catch (Exception)
            {
                PrivoLixConfig.isDOUBLESCREENPos = false;
            }


            // The checks run in this order, so with IS_SELFSERVICEPOS "Y" the TXD flag outranks
            // JD, and JD outranks double screen; for example, TXD and JD both "Y" give 2. Without
            // IS_SELFSERVICEPOS, the three variant flags are ignored and the type is 0.
            if (isSelfServicePos && isTXDSelfServicePos)
            {
                SelfposType = 2;
            }
            else if (isSelfServicePos && isJDSelfServicePos)
            {
                SelfposType = 3;
            }
            else if (isSelfServicePos && isDOUBLESCREENPos)
            {
                SelfposType = 4;
            }
            else if (isSelfServicePos)
            {
                // Plain self-service. GetPrivoLixBaseInfo may change this back to 0 for buyer codes
                // that start with 10 to 15.
                SelfposType = 5;
            }
            else
            {
                SelfposType = 0;
            }

            try
            {
                // The digital currency and payment-channel reads from here on are independent of
                // one another and of SelfposType, so their order has no effect.
                PrivoLixConfig.IsDIGITALRMB_BC = System.Configuration.ConfigurationManager.AppSettings["IS_DIGITALRMB_BC"].Equals("Y");
            }
            catch (Exception)
            {
                PrivoLixConfig.IsDIGITALRMB_BC = false;
            }

            try
            {
                PrivoLixConfig.IsDIGITALRMB_CCB = System.Configuration.ConfigurationManager.AppSettings["IS_DIGITALRMB_CCB"].Equals("Y");
            }
            catch (Exception)
            {
                PrivoLixConfig.IsDIGITALRMB_CCB = false;
            }

            try
            {
                PrivoLixConfig.IsPayChannel_HKRT = System.Configuration.ConfigurationManager.AppSettings["IS_HKRT"].Equals("Y");
            }
            catch (Exception)
            {
                PrivoLixConfig.IsPayChannel_HKRT = false;
            }


            try
            {
                PrivoLixConfig.IsPayChannel_CS = System.Configuration.ConfigurationManager.AppSettings["IS_CSZF"].Equals("Y");
            }
            catch (Exception)
            {
                PrivoLixConfig.IsPayChannel_CS = false;
            }

            try
            {
                PrivoLixConfig.IsPayChannel_ABCAPP = System.Configuration.ConfigurationManager.AppSettings["IS_ABCAPP"].Equals("Y");
            }
            catch (Exception)
            {
                PrivoLixConfig.IsPayChannel_ABCAPP = false;
            }

            try
            {
                PrivoLixConfig.IsPayChannel_TLZF = System.Configuration.ConfigurationManager.AppSettings["IS_TLZF"].Equals("Y");
            }
            catch (Exception)
            {
                PrivoLixConfig.IsPayChannel_TLZF = false;
            }

            try
            {
                PrivoLixConfig.IsPayChannel_CKJHZF = System.Configuration.ConfigurationManager.AppSettings["IS_CKJHZF"].Equals("Y");
            }
            catch (Exception)
            {
                PrivoLixConfig.IsPayChannel_CKJHZF = false;
            }


            try
            {
                PrivoLixConfig.IsPayChannel_YSPOSZF = System.Configuration.ConfigurationManager.AppSettings["IS_YSPOSZF"].Equals("Y");
            }
            catch (Exception)
            {
                PrivoLixConfig.IsPayChannel_YSPOSZF = false;
            }

            try
            {
                PrivoLixConfig.IsPayChannel_XIGUAZF = System.Configuration.ConfigurationManager.AppSettings["IS_XIGUAZF"].Equals("Y");
            }
            catch (Exception)
            {
                PrivoLixConfig.IsPayChannel_XIGUAZF = false;
            }

            try
            {
                PrivoLixConfig.IsPayChannel_NSHZF = System.Configuration.ConfigurationManager.AppSettings["IS_NSHZF"].Equals("Y");
            }
            catch (Exception)
            {
                PrivoLixConfig.IsPayChannel_NSHZF = false;
            }

            try
            {
                PrivoLixConfig.IsPayChannel_ICBCZF = System.Configuration.ConfigurationManager.AppSettings["IS_ICBCZF"].Equals("Y");
            }
            catch (Exception)
            {
                PrivoLixConfig.IsPayChannel_ICBCZF = false;
            }


            try
            {
                PrivoLixConfig.IsPayChannel_TLZF_B8 = System.Configuration.ConfigurationManager.AppSettings["IS_TLZF_B8"].Equals("Y");
            }
            catch (Exception)
            {
                PrivoLixConfig.IsPayChannel_TLZF_B8 = false;
            }

            try
            {
                // The last setting read; like the payment switches, it stays false unless
                // IS_HDYGCS is exactly "Y".
                PrivoLixConfig.IsHDYGCS = System.Configuration.ConfigurationManager.AppSettings["IS_HDYGCS"].Equals("Y");
            }
            catch (Exception)
            {
                PrivoLixConfig.IsHDYGCS = false;
            }

        }
    }

}
