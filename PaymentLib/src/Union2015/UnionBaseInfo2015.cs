/*
 * Holds, as plain settable properties, the values for UnionPay full-channel requests: one class
 * for the merchant's fixed settings, and one each for a payment, a query and a refund. The three
 * request classes share the same type, channel, access, order, time and amount fields. The payment
 * class adds a reserved field and a timeout, and the refund class adds OrigQryId. No class checks
 * or converts its values; each is held exactly as set.
 */
using System;

namespace PaymentLib.Union2015
{
    /// <summary>
    /// 银联全渠道商户参数
    /// </summary>
    public class UnionBaseInfo2015
    {
        public string Version { get; set; }
        public string Encoding { get; set; }
        /// <summary>
        /// Path of the signing certificate file; SignCertPwd is the password that opens it, so the
        /// two are set together.
        /// </summary>
        public string SignCertPath { get; set; }
        public string SignCertPwd { get; set; }
        public string FrontUrl { get; set; }
        public string BackUrl { get; set; }
        public string ChannelType { get; set; }
        public string MerId { get; set; }
        public string FrontTransUrl { get; set; }
        public string BackTransUrl { get; set; }
        public string SingleQueryUrl { get; set; }
        public string ValidateCertDir { get; set; }
    }

    /// <summary>
    /// 银联全渠道支付信息(TxnAmt单位为分)
    /// </summary>
    public class UnionPayInfo2015
    {
        public string TxnType { get; set; }
        public string TxnSubType { get; set; }
        public string BizType { get; set; }
        public string SignMethod { get; set; }
        public string ChannelType { get; set; }
        public string AccessType { get; set; }
        public string OrderId { get; set; }
        public DateTime TxnTime { get; set; }
        /// <summary>
        /// Whole cents, so 12.34 yuan is held as 1234; an int caps the amount at 2147483647 cents.
        /// </summary>
        public int TxnAmt { get; set; }
        public string ReqReserved { get; set; }
        public TimeSpan TimeOut { get; set; }
    }

    /// <summary>
    /// 银联全渠道查询信息
    /// </summary>
    public class UnionSchInfo2015
    {
        public string TxnType { get; set; }
        public string TxnSubType { get; set; }
        public string BizType { get; set; }
        public string SignMethod { get; set; }
        public string ChannelType { get; set; }
        public string AccessType { get; set; }
        public string OrderId { get; set; }
        public DateTime TxnTime { get; set; }
        public int TxnAmt { get; set; }
    }

    /// <summary>
    /// 银联全渠道退货信息
    /// </summary>
    public class UnionRefoundInfo2015
    {
        public string TxnType { get; set; }
        public string TxnSubType { get; set; }
        public string BizType { get; set; }
        public string SignMethod { get; set; }
        public string ChannelType { get; set; }
        public string AccessType { get; set; }
        public string OrderId { get; set; }
        public DateTime TxnTime { get; set; }
        public int TxnAmt { get; set; }
        public string OrigQryId { get; set; }
    }
}
