namespace PosProcLibrary.Data
{
    /// <summary>
    /// 支付宝对帐单业务明细的一行
    /// </summary>
    public class AliPayDetail
    {
        /// <summary>
        /// One row of the Alipay business-detail CSV. Every column is kept as the raw text read
        /// from the file.
        /// </summary>
        public string TradeNo;        //支付宝交易号
        public string OutTradeNo;     //商户订单号
        public string BizType;        //业务类型
        public string GoodsName;      //商品名称
        public string CreateTime;     //创建时间
        public string FinishTime;     //完成时间
        public string StoreId;        //门店编号
        public string TerminalId;     //终端号
        /// <summary>
        /// Amounts stay as text in yuan. Nothing in this class parses or checks them.
        /// </summary>
        public string OrderAmount;    //订单金额（元）
        public string ReceiptAmount;  //商家实收（元）
        public string Memo;           //备注
    }
}
