namespace CommonService.PubData
{
    /// <summary>
    /// Status is an int that can be -1 when the online order failed to be created.
    /// </summary>
    public class Order_KAB_ERPKC_Data
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        public string storeCode { get; set; }

        /// <summary>
        /// O2O订单号
        /// </summary>
        public string orderNo { get; set; }

        /// <summary>
        /// 渠道来源
        /// </summary>
        public int qdType { get; set; }

        /// <summary>
        /// 状态
        /// -1生成O2O单据失败
        /// 0总单生成
        /// 1已提交（O2O订单已经推送门店）
        /// 2已发货
        /// 9已退货
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// O2O订单Guid
        /// </summary>
        public string guid { get; set; }
    }
}
