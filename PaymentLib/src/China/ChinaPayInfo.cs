/*
 * Carries one payment request: order number, the amount Je, a CurrencyType, the transaction time
 * and the free text Priv. Every property is a plain get/set over its field with no validation.
 */
using System;

namespace PaymentLib.China
{
	/// <summary>
	/// ChinaPayInfo 的摘要说明。
	/// </summary>
	public class ChinaPayInfo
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

        /// <summary>
        /// Je is an int, so it holds only whole numbers; this class defines no unit and no range.
        /// </summary>
        private int _je;
        /// <summary>
        /// 交易金额
        /// </summary>
        public int Je
        {
            get { return _je; }
            set { _je=value; }
        }

        private CurrencyType _currtype;
        /// <summary>
        /// 货币代码
        /// </summary>
        public CurrencyType Currtype
        {
            get { return _currtype; }
            set { _currtype=value; }
        }

        /// <summary>
        /// If never assigned, TransTime stays at default(DateTime), and nothing here checks for
        /// that.
        /// </summary>
        private DateTime _transTime;
        /// <summary>
        /// 交易时间
        /// </summary>
        public DateTime TransTime
        {
            get { return _transTime; }
            set { _transTime=value; }
        }

        private string _Priv;
        /// <summary>
        /// 扩展信息
        /// </summary>
        public string Priv
        {
            get { return _Priv; }
            set { _Priv=value; }
        }
        /// <summary>
        /// 构造
        /// </summary>
        public ChinaPayInfo()
		{
		}
	}
}
