/*
 * Carries one status query: order number OrderID, transaction time TransDate and the free text
 * Resv. Each is a plain get/set property with no validation.
 */
using System;
namespace PaymentLib.China
{
	/// <summary>
	/// ChinaPaySchInfo 的摘要说明。
	/// </summary>
	public class ChinaPaySchInfo
	{
        private string _OrderID;
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderID
        {
            get { return _OrderID; }
            set { _OrderID=value; }
        }

        /// <summary>
        /// If never assigned, TransDate stays at default(DateTime).
        /// </summary>
        private DateTime _transDate;
        /// <summary>
        /// 交易时间
        /// </summary>
        public DateTime TransDate
        {
            get { return _transDate; }
            set { _transDate=value; }
        }

        private string _Resv;
        /// <summary>
        /// 传递给交易机构的信息
        /// </summary>
        public string Resv
        {
            get { return _Resv; }
            set { _Resv=value; }
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        public ChinaPaySchInfo()
		{
		}
	}
}
