/*
 * Gives the promotion layer's discount kinds the numeric values of DiscountBillBusiType and
 * DiscountType, so they cast directly to those types.
 */
using CommonService.PubData;

namespace PromotionService.Proc
{
    /// <summary>
    /// 商品优惠单（GoodsDiscountBill）的优惠类型，与 Goods.DiscountBillList 的类型一致
    /// </summary>
    public enum DisType
    {
        Front = (int)DiscountBillBusiType.FrontRate,
        /// <summary>
        /// Back has the same value as PromotionType.XJCX, so both identify the same sale-promotion
        /// bills.
        /// </summary>
        Back = (int)DiscountBillBusiType.SalePromotion,
        Change = (int)DiscountBillBusiType.ChangePrice,
        Decrease = (int)DiscountBillBusiType.DecreasePrice,
    }

    /// <summary>
    /// 小票优惠类型
    /// </summary>
    public enum TicketDisType
    {
        赠品优惠 = (int)DiscountType.BuyOneFreeOne,
    }
}
