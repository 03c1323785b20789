using System;

namespace PaymentLib
{
    /// <summary>
    /// 支付、查询、退款及银行回传的处理结果
    /// </summary>
    public class CallBackInfo
    {
        /// <summary>
        /// 结果类型
        /// </summary>
        public SuccessType Type { get; set; }
        /// <summary>
        /// 信息
        /// </summary>
        public string Msg { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNumber { get; set; }
        /// <summary>
        /// 金额(分)
        /// </summary>
        public int OrderAmount { get; set; }
        /// <summary>
        /// 币种
        /// </summary>
        public CurrencyType OrderCurrency { get; set; }
        /// <summary>
        /// 银行流水号
        /// </summary>
        public string Qid { get; set; }
        /// <summary>
        /// 银行应答时间
        /// </summary>
        public DateTime RespTime { get; set; }
        /// <summary>
        /// 保留域
        /// </summary>
        public string CupReserved { get; set; }
        /// <summary>
        /// 保留域2(微信支付为前端调起支付的参数)
        /// </summary>
        public string CupReserved2 { get; set; }
        /// <summary>
        /// 银行类型
        /// </summary>
        public BankType BankType { get; set; }
        /// <summary>
        /// 支付凭证号
        /// </summary>
        public string VoucherNo { get; set; }
    }
}
