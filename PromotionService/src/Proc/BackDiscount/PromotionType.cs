/*
 * Gives the markdown promotion the same numeric value as the sale-promotion discount bill type, so
 * the two can be cast into each other.
 */
using CommonService.PubData;

namespace PromotionService.Proc.BackDiscount
{
    /// <summary>
    /// 促销类型：削价码商品的削价促销由促销引擎按削价码（XJ_BARCODE）匹配，记为商品的促销优惠单
    /// </summary>
    public enum PromotionType
    {
        XJCX = (int)DiscountBillBusiType.SalePromotion,
    }
}
