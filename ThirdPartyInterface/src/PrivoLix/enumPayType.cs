using CommonService.PubData;

namespace ThirdPartyInterface.PrivoLix
{
    /// <summary>
    /// 收款方式类型（SKFS.TYPE），PrivoLix 扫码付各渠道，取值同 PayItemType
    /// </summary>
    public enum enumPayType
    {
        /// <summary>
        /// Members take their numbers from PayItemType, so a cast between the two enums keeps the
        /// value.
        /// </summary>
        WxPay = PayItemType.PRIVOLIX,           //微信扫码付
        WeChatPay = PayItemType.PRIVOLIX_WX,    //微信
        AliPay = PayItemType.PRIVOLIX_ZFB,      //支付宝
        YLCode = PayItemType.PRIVOLIX_YSF,      //银联二维码（云闪付）
        UPlanPay = PayItemType.SHIJIPAY,        //银联
    }
}
