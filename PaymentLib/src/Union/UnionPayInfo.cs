/*
 * Carries one order's data into UnionPay's requests. union_LoadPayInfo copies the order number,
 * amount, currency, time, customer IP, callback URLs, commodity fields and OrigQid into every pay,
 * refund and cancel request. TimeOut is read only by Union_PayFront, and the card number, CVN2 and
 * expiry only by Union_PayBack. Properties are plain field wrappers with no validation.
 */
using System;
using System.Web;

namespace PaymentLib.Union
{
    /// <summary>
    /// 商户银联支付需要的信息
    /// </summary>
    public class UnionPayInfo
    {
        public string CardExpire
        {
            get { return _cardExpire; }
            set { _cardExpire = value; }
        }
        public string CardCvn2
        {
            get { return _cardCvn2; }
            set { _cardCvn2 = value; }
        }
        public string CardNumber
        {
            get { return _cardNumber; }
            set { _cardNumber = value; }
        }
        /// <summary>
        /// Passed into requests unchanged, null included, whereas the other strings copied by
        /// union_LoadPayInfo are turned into "" when null.
        /// </summary>
        public string OrigQid
        {
            get { return _origQid; }
            set { _origQid = value; }
        }
        public string Ip
        {
            get { return _ip; }
            set { _ip = value; }
        }

        /// <summary>
        /// Sent as commodityQuantity; an unset value goes out as "0".
        /// </summary>
        public int SPSL
        {
            get { return _SPSL; }
            set { _SPSL = value; }
        }

        /// <summary>
        /// Sent as commodityUnitPrice through decimal.ToString, so its scale shows: 9.90m is sent
        /// as "9.90".
        /// </summary>
        public decimal SPDJ
        {
            get { return _SPDJ; }
            set { _SPDJ = value; }
        }

        public string SPname
        {
            get { return _SPname; }
            set { _SPname = value; }
        }

        public string SPuri
        {
            get { return _SPuri; }
            set { _SPuri = value; }
        }

        public string BackEndUrl
        {
            get { return _backEndUrl; }
            set { _backEndUrl = value; }
        }

        public string FrontEndUrl
        {
            get { return _frontEndUrl; }
            set { _frontEndUrl = value; }
        }

        /// <summary>
        /// Converted to whole milliseconds for transTimeout, so the default TimeSpan.Zero is sent
        /// as "0".
        /// </summary>
        public TimeSpan TimeOut
        {
            get { return _timeOut; }
            set { _timeOut = value; }
        }

        public DateTime OrderTime
        {
            get { return _orderTime; }
            set { _orderTime = value; }
        }

        /// <summary>
        /// Only CurrencyType.人民 produces a currency code; any other value sends an empty
        /// orderCurrency, although the constructor lists orderCurrency as a field that must not be
        /// empty.
        /// </summary>
        public CurrencyType CurrencyType
        {
            get { return _currencyType; }
            set { _currencyType = value; }
        }

        public decimal OrderAmount
        {
            get { return _orderAmount; }
            set { _orderAmount = value; }
        }

        public decimal Price
        {
            get { return _price; }
            set { _price = value; }
        }

        public string OrderNumber
        {
            get { return _orderNumber; }
            set { _orderNumber = value; }
        }

        #region private
        private string _orderNumber;
        private decimal _price;
        private decimal _orderAmount;
        private CurrencyType _currencyType;
        private DateTime _orderTime;
        private TimeSpan _timeOut;
        private string _frontEndUrl;
        private string _backEndUrl;
        
        private string _SPuri;
        private string _SPname;
        private decimal _SPDJ; //商品单价
        private int _SPSL;
        private string _ip;
        private string _origQid;
        private string _cardNumber;
        private string _cardCvn2;
        private string _cardExpire;
        #endregion
    }
}
