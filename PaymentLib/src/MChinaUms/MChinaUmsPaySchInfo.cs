/*
 * Holds the fields for one lookup of an order: order id, date, a spare field and a transaction id.
 * None is initialised, so strings read as null and the date as DateTime.MinValue until a caller
 * sets them.
 */
using System;

namespace PaymentLib.MChinaUms
{
    public class MChinaUmsPaySchInfo
    {
        public MChinaUmsPaySchInfo()
        {
        }

        #region private 属性

        private string _OrderID;
        private DateTime _transDate;
        private string _Resv;
        private string _transid;
        #endregion

        #region get set 属性

        public string Resv
        {
            get { return _Resv; }
            set { _Resv = value; }
        }

        public DateTime TransDate
        {
            get { return _transDate; }
            set { _transDate = value; }
        }

        public string OrderID
        {
            get { return _OrderID; }
            set { _OrderID = value; }
        }

        /// <summary>
        /// The lowercase property name is public as written, so callers must use it exactly.
        /// </summary>
        public string transid
        {
            get { return _transid; }
            set { _transid = value; }
        }
        #endregion
    }
}
