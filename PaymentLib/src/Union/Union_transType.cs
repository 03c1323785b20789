namespace PaymentLib.Union
{
    /// <summary>
    /// Codes are two-character strings. Keep the leading zero, because "01" and "1" are different
    /// values.
    /// </summary>
    public class Union_transType
    {
        /// <summary>
        /// 支付交易
        /// </summary>
        public const string Pay = "01";

        /// <summary>
        /// 支付撤销交易，仅支持当日交易撤销
        /// </summary>
        public const string PayCancel = "31";
        /// <summary>
        /// 退货交易，仅支持当日交易退货
        /// </summary>
        public const string Refund = "04";
    }
}
