/*
 * Holds the four values Union_Sch sends to QuerySrv: order number, transaction type, order time
 * and merReserved.
 */
using System;
using System.Web;

namespace PaymentLib.Union
{
    public class UnionSchInfo
    {
        public string MerReserved
        {
            get { return _merReserved; }
            set { _merReserved = value; }
        }

        /// <summary>
        /// Formatted as yyyyMMddHHmmss, the same format union_LoadPayInfo uses for orderTime.
        /// </summary>
        public DateTime OrderTime
        {
            get { return _orderTime; }
            set { _orderTime = value; }
        }

        public string OrderNumber
        {
            get { return _orderNumber; }
            set { _orderNumber = value; }
        }

        /// <summary>
        /// Sent unchanged as transType.
        /// </summary>
        public string TransType
        {
            get { return _transType; }
            set { _transType = value; }
        }

        private string _transType;
        private string _orderNumber;
        private DateTime _orderTime;
        private string _merReserved;
    }
}
