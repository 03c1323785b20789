namespace CrmService.Data
{
    /// <summary>
    /// 消费撤销类型
    /// </summary>
    public enum CrmCancelType
    {
        /// <summary>
        /// 储值卡销售
        /// </summary>
        CardCash = 0,

        /// <summary>
        /// 优惠券操作
        /// </summary>
        Coupon = 1,

        /// <summary>
        /// 退货运回充值（同86接口）
        /// </summary>
        ReturnTrace = 5,

        /// <summary>
        /// 优惠券操作
        /// </summary>
        CodeCoupon = 8

    }
}
