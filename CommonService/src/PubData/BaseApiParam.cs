namespace CommonService.PubData
{
    #region web api两个接口的实体


    // <summary>
    // 瓜果销售接口返回类
    // </summary>
    public class melon_res_sale
    {
        /// <summary>
        /// 云学堂交易号
        /// </summary>
        public string transactionId;
    }

    /// <summary>
    /// 瓜果销售查询接口（子订单）
    /// </summary>
    public class res_salequery
    {
        /// <summary>
        /// 订单状态
        /// </summary>
        public string status ;

        /// <summary>
        /// 支付订单号
        /// </summary>
        public string paymentOrderId ;
        /// <summary>
        /// 商品订单号
        /// </summary>
        public string goodsOrderId ;
        /// <summary>
        /// 云学堂交易号
        /// </summary>
        public string transactionId ;

        /// <summary>
        /// 订单总金额
        /// </summary>
        public double totalAmount ;

        /// <summary>
        /// 订单实付金额
        /// </summary>
        public double actualAmount ;

        /// <summary>
        /// 优惠总金额
        /// </summary>
        public double discountAmount ;

     
        /// <summary>
        /// 云退款已完成的总金额
        /// </summary>
        public double refundSuccessAmount ;
        /// <summary>
        /// 已发起退款（包含退款中）的金额
        /// </summary>
        public double refundApproveAmount ;

       
        /// <summary>
        /// 小票格式
        /// </summary>
        public string receiptContent ;

    }


    #region 生产退款返回结果

    /// <summary>
    /// 瓜果退款接口返回类
    /// </summary>
    public class melon_res_refund
    {
        /// <summary>
        /// 订单状态
        /// </summary>
        public string status;

       /// <summary>
       /// 瓜果交易号
       /// </summary>
        public string refundId ; 
        /// <summary>
        /// 小票格式
        /// </summary>
        public string receiptContent ;
        
    }

    /// <summary>
    /// 瓜果退款接口查询返回类
    /// </summary>
    public class melon_res_refundquery
    {
        /// <summary>
        /// 退款状态
        /// </summary>
        public string status;

        /// <summary>
        /// 瓜果交易号
        /// </summary>
        public string refundId;
        /// <summary>
        /// 小票格式
        /// </summary>
        public string receiptContent;
    }

    #endregion 生产退款返回结果

    #endregion

}
