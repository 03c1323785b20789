namespace PosProcLibrary.Proc
{
    /// <summary>
    /// 翼支付返回的业务结果 (YiResponse.result)
    /// </summary>
    public class YiResult
    {
        public string merchantId;   //商户号
        public string orderNo;      //订单号
        public string orderReqNo;   //订单请求流水号
        public string ourTransNo;   //翼支付交易流水号
        public string transAmt;     //交易金额(分)
        /// <summary>
        /// A is still in progress, so it counts as neither success nor failure; only B is success.
        /// </summary>
        public string transStatus;  //交易状态 A 处理中, B 成功, C 失败
    }
}
