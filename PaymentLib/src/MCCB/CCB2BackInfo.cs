using System;

namespace PaymentLib.MCCB
{
    /// <summary>
    /// Refund request. transType is fixed at "02", and orderNumber is the refund serial rather than
    /// the original order.
    /// </summary>
    public class CCB2BackInfo
    {
        /// <summary>
        ///  退款请求版本号 固定值 1.0.0
        /// </summary>
        [ParamModel(ParamName = "version", IsCanBeEmpty = false)]
        public string Version { get { return "1.0.0"; } }

        /// <summary>
        /// 字符集 固定值UTF-8
        /// </summary>
        [ParamModel(ParamName = "charset", IsCanBeEmpty = false)]
        public string CharSet { get { return "UTF-8"; } }

        /// <summary>
        ///  签名方法 固定值 MD5
        /// </summary>
        [ParamModel(ParamName = "signMethod", IsCanBeEmpty = false)]
        public string SignMehtod { get { return "MD5"; } }

        /// <summary>
        /// 交易类型：退货时：02
        /// </summary>
        [ParamModel(ParamName = "transType", IsCanBeEmpty = false)]
        public string TransType { get { return "02"; } }

        /// <summary>
        /// 商户号
        /// </summary>
        [ParamModel(ParamName = "merId", IsCanBeEmpty = false)]
        public string MerId { get; set; }

        /// <summary>
        /// 后台通知地址:退货结果通知地址(建行主动通知)
        /// </summary>
        [ParamModel(ParamName = "backEndUrl", IsCanBeEmpty = true)]
        public string BackEndUrl { get; set; }

        /// <summary>
        /// 退货交易时间
        /// </summary>
        [ParamModel(ParamName = "orderTime", IsCanBeEmpty = false)]
        public string OrderTime { get { return DateTime.Now.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo); } }

        /// <summary>
        /// 退货流水号
        /// </summary>
        [ParamModel(ParamName = "orderNumber", IsCanBeEmpty = false)]
        public string OrderNumber { get; set; }

        /// <summary>
        /// 商户订单交易对应的建行 8 位订单流 水号
        /// </summary>
        [ParamModel(ParamName = "qid", IsCanBeEmpty = false)]
        public string Qid { get; set; }

        /// <summary>
        /// 退货金额 以分为单位
        /// </summary>
        [ParamModel(ParamName = "refAmount", IsCanBeEmpty = false)]
        public string RefAmount { get; set; }

        /// <summary>
        ///  订单币种 固定值 156
        /// </summary>
        [ParamModel(ParamName = "orderCurrency", IsCanBeEmpty = false)]
        public string OrderCurrency { get { return "156"; } }

        /// <summary>
        /// 退款信息 USER 全额退款方式：退款发往原银行卡账户
        /// </summary>
        [ParamModel(ParamName = "refInfo", IsCanBeEmpty = true)]
        public string RefInfo { get; set; }

        /// <summary>
        /// 商户保留域1 全小写、数字和-_  组合，最大长度 64 位
        /// </summary>
        [ParamModel(ParamName = "merReserved1", IsCanBeEmpty = true)]
        public string MerReserved1 { get; set; }

    }
}
