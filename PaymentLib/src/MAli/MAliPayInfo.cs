using System;

namespace PaymentLib.MAli
{
    /// <summary>
    /// 手机支付宝支付参数
    /// </summary>
    public class MAliPayInfo
    {
        /// <summary>
        /// 订单号，包含在返回报文中的external_trade_no属性
        /// </summary>
        private string _req_id;
        /// <summary>
        /// 订单号，包含在返回报文中的external_trade_no属性
        /// </summary>
        public string Req_id
        {
            get { return _req_id; }
            set { _req_id = value; }
        }
        /// <summary>
        /// 商户订单号
        /// </summary>
        private string _out_trade_no;
        /// <summary>
        /// 商户订单号
        /// </summary>
        public string Out_trade_no
        {
            get { return _out_trade_no; }
            set { _out_trade_no = value; }
        }
        /// <summary>
        /// 名称
        /// </summary>
        private string _subject;
        /// <summary>
        /// 名称
        /// </summary>
        public string Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }
        /// <summary>
        /// 金额
        /// </summary>
        private string _total_fee;
        /// <summary>
        /// 金额
        /// </summary>
        public string Total_fee
        {
            // Unlike the int amounts in the China classes, the fee is a string. Its number format
            // is whatever the caller writes, and nothing here parses it.
            get { return _total_fee; }
            set { _total_fee = value; }
        }
        /// <summary>
        /// 支付超时时间
        /// </summary>
        private TimeSpan _It_b_pay;
        /// <summary>
        /// 支付超时时间
        /// </summary>
        public TimeSpan It_b_pay
        {
            // A TimeSpan defaults to zero, so an unset timeout holds TimeSpan.Zero rather than a
            // missing value.
            get { return _It_b_pay; }
            set { _It_b_pay = value; }
        }
    }
}
