/*
 * Holds one merchant's BestPay settings as plain properties: the merchant id, two keys, and the
 * endpoint and callback URLs. BestPayCore keeps a reference to an instance and reads it on every
 * request. It uses dataKey as the KEY in every MAC and sign, tradeKey as the MERCHANTPWD of the
 * cashier request, and the URLs as targets for order creation, public-key lookup, payment, query
 * and refund.
 */
using System;

namespace PaymentLib.BestPay
{
    [Serializable]
    public class BestePayBaseInfo
    {
        #region 私有字段
        private string _merchantId;  //商户号
        private string _dataKey;  //商户数据Key
        private string _tradeKey;  //商户交易Key
        private string _input_charset;
        private string _submiturl;
        private string _pubkeyurl;
        private string _payurl;
        private string _paybeforeurl;
        private string _paybackurl;
        private string _searchpayurl;
        private string _refundurl;
        private string _refundbackurl;
        private string _refundcancelurl;
        #endregion

        public string merchantId
        {
            get { return _merchantId; }
            set { _merchantId = value; }
        }

        public string dataKey
        {
            get { return _dataKey; }
            set { _dataKey = value; }
        }

        public string tradeKey
        {
            get { return _tradeKey; }
            set { _tradeKey = value; }
        }

        /// <summary>
        /// The only property with a fallback: an unset or empty charset reads as an empty string,
        /// while every other property reads as null until set.
        /// </summary>
        public string input_charset
        {
            get
            {
                if (!string.IsNullOrEmpty(_input_charset))
                {
                    return _input_charset;
                }
                else
                {
                    return "";
                }
            }
            set { _input_charset = value; }
        }

        public string submitUrl
        {
            get { return _submiturl; }
            set { _submiturl = value; }
        }

        public string pubKeyUrl
        {
            get { return _pubkeyurl; }
            set { _pubkeyurl = value; }
        }

        public string payUrl
        {
            get { return _payurl; }
            set { _payurl = value; }
        }

        /// <summary>
        /// payBeforeUrl and payBackUrl are written into every cashier request as BEFOREMERCHANTURL
        /// and BACKMERCHANTURL; only the latter is signed.
        /// </summary>
        public string payBeforeUrl
        {
            get { return _paybeforeurl; }
            set { _paybeforeurl = value; }
        }

        public string payBackUrl
        {
            get { return _paybackurl; }
            set { _paybackurl = value; }
        }

        public string searchPayUrl
        {
            get { return _searchpayurl; }
            set { _searchpayurl = value; }
        }

        public string refundUrl
        {
            get { return _refundurl; }
            set { _refundurl = value; }
        }

        /// <summary>
        /// Sent as bgUrl with every refund request; it is not part of the refund MAC.
        /// </summary>
        public string refundBackUrl
        {
            get { return _refundbackurl; }
            set { _refundbackurl = value; }
        }

        public string refundCancelUrl
        {
            get { return _refundcancelurl; }
            set { _refundcancelurl = value; }
        }
    }
}
