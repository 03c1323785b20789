/*
 * Holds the inputs of an Alipay refund batch: batch number, refund date, notify address and a
 * single refund item, from which the batch count is derived.
 */
using System;
using PaymentLib.Ali;
namespace PaymentLib.Ali
{
    /// <summary>
    /// 支付宝退款参数.
    /// </summary>
    public class AliRefundInfo
    {
        /// <summary>
        /// An unset date reads as DateTime.MinValue. Turning it into the eight-digit year-month-day
        /// text is left to the caller.
        /// </summary>
        private DateTime _refund_date; //退款日期
        private string _batch_no;

        /// <summary>
        /// 退款详细数据.
        /// </summary>
        AliRefundItemInfo _detail_data;

        public AliRefundItemInfo Detail_data
        {
            get
            {
                return _detail_data;
            }

            set
            {
                _detail_data = value;
            }
        }

        /// <summary>
        /// 退款总笔数, decimal(3,0) 总笔数必须大于或等于传入的退款详细数据集合的 长度
        /// </summary>
        public string Batch_num
        {
            get
            {
                // Batch_num is read-only and derived from the single item slot: a set Detail_data
                // gives "1" and null gives "0", so the count never goes above 1.
                if (_detail_data != null)
                {
                    return "1";
                }
                else
                {
                    return "0";
                }
            }
        }

        /// <summary>
        /// 退款批次号.
        /// </summary>
        public string Batch_no
        {
            get
            {
                return _batch_no;
            }

            set
            {
                _batch_no = value;
            }
        }

        /// <summary>
        /// 格式为：年[4位]月[2位]日[2位].
        /// </summary>
        public DateTime Refund_date
        {
            get
            {
                return _refund_date;
            }

            set
            {
                _refund_date = value;
            }
        }

        /// <summary>
        /// Declared after the other members but works the same way: a plain stored string with no
        /// URL check.
        /// </summary>
        private string _notify_url;

        /// <summary>
        /// 支付宝通知URL.
        /// </summary>
        public string Notify_url
        {
            get
            {
                return _notify_url;
            }

            set
            {
                _notify_url = value;
            }
        }
    } //end AliRefundInfo.
}
