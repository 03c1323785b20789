using System;

namespace PaymentLib.China
{
    /// <summary>
    /// Plain holder for one payment request. No setter validates, so an unset string stays null and
    /// an unset TransTime stays DateTime.MinValue.
    /// </summary>
    public class ChinaPayInfo
    {
        /// <summary>
        /// 金额
        /// </summary>
        private int _je;
        /// <summary>
        /// 金额
        /// </summary>
        public int Je
        {
            // The amount is a whole int, so a fractional value must be converted before it is set
            // here. Negative amounts are not rejected.
            get { return _je; }
            set { _je = value; }
        }
        /// <summary>
        /// 订单号
        /// </summary>
        private string _orderid;
        /// <summary>
        /// 订单号
        /// </summary>
        public string Orderid
        {
            get { return _orderid; }
            set { _orderid = value; }
        }
        /// <summary>
        /// 私有域
        /// </summary>
        private string _priv;
        /// <summary>
        /// 私有域
        /// </summary>
        public string Priv
        {
            get { return _priv; }
            set { _priv = value; }
        }

        public DateTime TransTime { get; set; }
    }

    /// <summary>
    /// Query input. TransDate is a value type, so a lookup built without setting it carries
    /// DateTime.MinValue.
    /// </summary>
    public class ChinaPaySchInfo
    {
        private DateTime _transdate;

        public DateTime TransDate {
            get { return _transdate; }
            set { _transdate = value; }
        }

        /// <summary>
        /// 订单号
        /// </summary>
        private string _orderid;
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderID {
            get { return _orderid; }
            set { _orderid = value; }
        }

        /// <summary>
        /// 附属项字段
        /// 中国 退款用存储退款id号
        /// </summary>
        private string _resv;
        /// <summary>
        /// 附属项字段
        /// 中国 退款用存储退款id号
        /// </summary>
        public string Resv {
            get { return _resv; }
            set { _resv = value; }
        }
    }

    /// <summary>
    /// 中国退款信息
    /// </summary>
    public class ChinaPayRefoundInfo
    {
        /// <summary>
        /// 金额
        /// </summary>
        private int _je;
        /// <summary>
        /// 金额
        /// </summary>
        public int Je
        {
            get { return _je; }
            set { _je = value; }
        }
        /// <summary>
        /// 订单号
        /// </summary>
        private string _orderid;
        /// <summary>
        /// 订单号
        /// </summary>
        public string Orderid
        {
            get { return _orderid; }
            set { _orderid = value; }
        }

        private DateTime _transdate;

        public DateTime TransDate {
            get { return _transdate; }
            set { _transdate = value; }
        }

        /// <summary>
        /// Stored apart from Orderid. Nothing here checks that the two differ or that either one is
        /// set.
        /// </summary>
        private string _refoundorderid; 
        /// <summary>
        /// 退款订单
        /// </summary>
        public string Refoundorderid
        {
            get { return _refoundorderid; }
            set { _refoundorderid = value; }
        }
    }
}
