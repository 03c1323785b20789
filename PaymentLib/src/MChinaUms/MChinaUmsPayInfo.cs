/*
 * Holds one payment's order number, amount, currency, time and a spare field as simple get/set
 * properties. Unlike the string-initialised base info, these fields keep their language defaults
 * until set: null for strings, 0 for the amount and DateTime.MinValue for the time.
 */
using System;

namespace PaymentLib.MChinaUms
{
    public class MChinaUmsPayInfo
    {
        public MChinaUmsPayInfo()
        {
        }

        #region private属性
        private string _orderid;	//订单号
        /// <summary>
        /// An int holds whole numbers only; the value is stored as given with no range or sign
        /// check.
        /// </summary>
        private int _je;				//交易金额
        private CurrencyType _currtype;			//交易币种
        /// <summary>
        /// DateTime.MinValue until assigned, which a caller can test to tell an unset time.
        /// </summary>
        private DateTime _transTime;	//交易时间
        private string _Priv;				//备用属性
        #endregion

        #region get set 属性

        public string Priv
        {
            get { return _Priv; }
            set { _Priv = value; }
        }
        public DateTime TransTime
        {
            get { return _transTime; }
            set { _transTime = value; }
        }

        public CurrencyType Currtype
        {
            get { return _currtype; }
            set { _currtype = value; }
        }

        public int Je
        {
            get { return _je; }
            set { _je = value; }
        }

        public string Orderid
        {
            get { return _orderid; }
            set { _orderid = value; }
        }
        #endregion
    }
}
