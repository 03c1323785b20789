/*
 * Plain data holder for an order's payment result, with no logic of its own. Fields come in three
 * groups: four request fields under the WeChat region, two trade numbers under the Alipay region,
 * then shared amount, status and time fields. Every value is a string.
 */
namespace ExternalApiLib
{
    /// <summary>
    /// Amounts and times are strings, so nothing here parses, totals or checks their format; the
    /// text is kept exactly as set.
    /// </summary>
    public class ExternalApiOrderInfo
    {
        #region 微信返回参数
        public string timeStamp { get; set; }

        public string nonceStr { get; set; }

        public string signType { get; set; }

        public string paySign { get; set; }
        #endregion

        #region 支付宝返回参数
        /// <summary>
        /// trade_no and out_trade_no keep snake_case, unlike the camelCase fields around them.
        /// </summary>
        public string trade_no { get; set; }
        public string out_trade_no { get; set; }
        #endregion

        /// <summary>
        /// 实际支付总金额
        /// </summary>
        public string payAmount { get; set; }
        /// <summary>
        /// 订单总金额
        /// </summary>
        public string totalAmount { get; set; }
        /// <summary>
        /// 优惠金额
        /// </summary>
        public string discountAmount { get; set; }
        /// <summary>
        /// 商家优惠金额
        /// </summary>
        public string merchantDiscountAmount { get; set; }
        /// <summary>
        /// 交易状态
        /// </summary>
        public string tradeStatus { get; set; }
        /// <summary>
        /// 交易状态名称
        /// </summary>
        public string tradeStatusName { get; set; }
        /// <summary>
        /// 实际支付时间
        /// </summary>
        public string sendPayDate { get; set; }
        /// <summary>
        /// 订单提交时间
        /// </summary>
        public string orderPayTime { get; set; }



    }
}
