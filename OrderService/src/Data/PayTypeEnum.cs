using CommonService.PubData;

namespace OrderService.Data
{
    /// <summary>
    /// 收款方式类型（SKFS.TYPE，取值同 PayItemType）中不算实收现金的几类
    /// </summary>
    public enum PayTypeEnum
    {
        /// <summary>
        /// Each value copies its PayItemType constant, so integer type codes convert to and from
        /// this enum unchanged.
        /// </summary>
        Card = PayItemType.CZK,            //储值卡
        Voucher = PayItemType.PAPERYHQ,    //纸质优惠券
        VoucherDJQ = PayItemType.YHQK,     //优惠券（代金券）
        Check = PayItemType.ZP,            //支票
        FrienSend = PayItemType.MBDY,      //小程序赠送抵用
    }
}
