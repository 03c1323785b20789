/*
 * Carries one refund request: the original order number, the amount Je, the transaction time
 * TransDate and the refund order number Refoundorderid, all as unchecked get/set properties.
 */
using System;
namespace PaymentLib.China
{
	/// <summary>
	/// ChinaPayRefoundInfo 的摘要说明。
	/// </summary>
	public class ChinaPayRefoundInfo
	{
        private string _orderid;
        /// <summary>
        /// 订单号
        /// </summary>
        public string Orderid
        {
            get { return _orderid; }
            set { _orderid=value; }
        }

        private int _je;
        /// <summary>
        /// 交易金额
        /// </summary>
        public int Je
        {
            get { return _je; }
            set { _je=value; }
        }

        private DateTime _TransDate;
        /// <summary>
        /// 交易时间
        /// </summary>
        public DateTime TransDate
        {
            get { return _TransDate; }
            set { _TransDate=value; }
        }

        /// <summary>
        /// Stored on its own, apart from Orderid; nothing here links the two values or requires
        /// them to differ.
        /// </summary>
        private string _refoundorderid;
        /// <summary>
        /// 退款订单号
        /// </summary>
        public string Refoundorderid
        {
            get { return _refoundorderid; }
            set { _refoundorderid=value; }
        }
        /// <summary>
        /// 构造方法
        /// </summary>
        public ChinaPayRefoundInfo()
		{
		}
    }
}
