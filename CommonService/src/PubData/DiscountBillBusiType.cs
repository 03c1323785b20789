namespace CommonService.PubData
{
    /// <summary>
    /// 商品优惠单的业务类型（GoodsDiscountBill.DiscountType，与 DiscountType 的编号一致）
    /// </summary>
    public enum DiscountBillBusiType
    {
        /// <summary>
        /// Goods casts these to int to compare with GoodsDiscountBill.DiscountType. The numbers
        /// match the DiscountType enum.
        /// </summary>
        FrontRate = 1,          //前台打折
        SalePromotion = 3,      //促销（后台优惠）
        DecreasePrice = 7,      //单品满减
        Member = 11,            //会员优惠
        ChangePrice = 12,       //变价
        YouHuiJe = 16,          //交易金额减免
        FrontRateTS = 20,       //前台打折(特殊)
        DaoGou = 21,            //导游优惠
        YHQDiscount = 24,       //优惠券优惠
        GroupBuyDiscount = 26,  //组合优惠
    }
}
