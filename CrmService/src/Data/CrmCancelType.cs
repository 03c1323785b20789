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
        CodeCoupon = 8,

        /// <summary>
        /// 储值付款撤销（同储值卡冲正）
        /// </summary>
        CASH = CardCash,

        /// <summary>
        /// 银行卡付款返储值撤销（同储值卡冲正）
        /// </summary>
        BANK = CardCash,

        /// <summary>
        /// 编码券付款撤销（同编码券冲正）
        /// </summary>
        MONEYAPPCODE = CodeCoupon,

        /// <summary>
        /// 退货撤销（同退货冲正）
        /// </summary>
        Sales_refund = ReturnTrace,

        /// <summary>
        /// 退款确认撤回（同退货冲正）
        /// </summary>
        CrmConfirm = ReturnTrace,

        /// <summary>
        /// 储值卡付款取消（同储值卡冲正）
        /// </summary>
        ZL_CANCEL_CZKTRANS = CardCash,

        /// <summary>
        /// 优惠券付款取消（同优惠券冲正）
        /// </summary>
        ZL_CANCEL_YHQTRANS = Coupon,

        /// <summary>
        /// 编码券付款取消（同编码券冲正）
        /// </summary>
        CRM_CANCEL_CODETOCPN = CodeCoupon

    }
}
