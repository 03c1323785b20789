using System.Collections.Generic;

namespace CommonService.CrmData
{
    /// <summary>
    /// 用券抵扣的销售信息（按券类型分摊到商品）
    /// </summary>
    public class CouponMoneyDeduSaleInfo
    {
        /// <summary>
        /// Members are PascalCase, unlike the other CRM classes, so serialized names differ in
        /// case.
        /// </summary>
        public int CouponType;                  //券类型ID
        public int DeduSaleMoneyType;           //抵扣销售金额方式
        /// <summary>
        /// Not initialized here, so it is null until assigned.
        /// </summary>
        public List<DeduArticle> DeduArticles;  //抵扣商品
    }

    /// <summary>
    /// 抵扣商品
    /// </summary>
    public class DeduArticle
    {
        public string DeptCode;                 //部门编码
        public string ArticleCode;              //商品编码
        public double SaleNum;                  //数量
        public double SaleMoney;                //销售金额
        public double SaleMoneyForOfferCoupon;  //返券销售金额
        public double ShareMoney;               //分摊金额
    }
}
