/*
 * Process-wide static copies of the merchant id and the two keys; every instance and thread sees
 * the same values. BestPayCore reads its settings from a BestePayBaseInfo instead.
 */
using System;

namespace PaymentLib.BestPay
{
    [Serializable]
    public class BestePayConfigInfo
    {
        private static string _merchantId;  //商户号
        public static string merchantId
        {
            get { return _merchantId; }
            set { _merchantId = value; }
        }

        private static string _dataKey;  //商户数据Key
        public static string dataKey
        {
            get { return _dataKey; }
            set { _dataKey = value; }
        }

        private static string _tradeKey;  //商户交易Key
        public static string tradeKey
        {
            get { return _tradeKey; }
            set { _tradeKey = value; }
        }

    }
}
