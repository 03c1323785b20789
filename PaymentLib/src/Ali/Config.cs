/*
 * Holds Alipay settings in static fields shared by the whole process. Each ALiPay constructor
 * overwrites them, so the values come from the instance built last.
 */
namespace PaymentLib.Ali
{
    class Config
    {
        #region 字段
        /// <summary>
        /// The four settings start as empty strings, while the gateway and refund addresses stay
        /// null until assigned.
        /// </summary>
        private static string partner = "";
        private static string key = "";
        private static string input_charset = "";
        private static string sign_type = "";
        #endregion
        /// <summary>
        /// The gateway address is exposed through the property GateUri1, since a member named
        /// GateUri already exists in this class.
        /// </summary>
        static string GateUri;
        static string _RefundUri;
        /// <summary>
        /// The static constructor does nothing; the field initializers supply the defaults.
        /// </summary>
        static Config()
        {
            
        }
        public static string GateUri1
        {
            get
            {
                    return GateUri;
            }
            set
            {
                GateUri = value;
            }
        }
        public static string RefundUri
        {
            get
            {
                return _RefundUri;
            }
            set
            {
                _RefundUri = value;
            }
        }
        public static string Partner
        {
            get
            {
                return partner;
            }
            set
            {
                partner = value;
            }
        }
        public static string Key
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
            }

        }
        public static string Input_charset
        {
            get
            {
                return input_charset;
            }
            set
            {
                input_charset = value;
            }
        }
        public static string Sign_type
        {
            get
            {
                return sign_type;
            }
            set
            {
                sign_type = value;
            }
        }
    }
}
