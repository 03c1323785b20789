using System;

namespace PaymentLib.MCCB
{
    /// <summary>
    /// 支付结果
    /// </summary>
    public class CCB2ResultInfo
    {
        /// <summary>
        /// 版本号 固定值 1.0.0 String 1.0.0
        /// </summary>
        [ParamModel(ParamName = "version", IsCanBeEmpty = false)]
        public string Version { get; set; }

        /// <summary>
        /// 字符集 固定值 UTF-8
        /// </summary>
        [ParamModel(ParamName = "charset", IsCanBeEmpty = false)]
        public string CharSet { get; set; }

        /// <summary>
        /// 加密方式,MD5/RSA String MD5 
        /// </summary>
        [ParamModel(ParamName = "signMethod", IsCanBeEmpty = false)]
        public string SignMehtod { get; set; }

        /// <summary>
        /// 支付方式: B2C-信用卡 String B2C
        /// </summary>
        [ParamModel(ParamName = "payType", IsCanBeEmpty = false)]
        public string PayType { get; set; }

        /// <summary>
        /// 交易类型: 01-消费  String 01
        /// </summary>
        [ParamModel(ParamName = "transType", IsCanBeEmpty = false)]
        public string TransType { get; set; }

        /// <summary>
        /// 商户号：registerId 值   String
        /// </summary>
        [ParamModel(ParamName = "merId", IsCanBeEmpty = false)]
        public string MerId { get; set; }

        /// <summary>
        /// 商户订单号     String
        /// </summary>
        [ParamModel(ParamName = "orderNumber", IsCanBeEmpty = false)]
        public string OrderNumber { get; set; }

        /// <summary>
        /// 建行流水号 String
        /// </summary>
        [ParamModel(ParamName = "qid", IsCanBeEmpty = false)]
        public string Qid { get; set; }

        /// <summary>
        /// 用户订单金额 以分为单位 
        /// </summary>
        [ParamModel(ParamName = "orderAmount", IsCanBeEmpty = false)]
        public string OrderAmount { get; set; }

        /// <summary>
        /// 实际支付金额 以分为单位 实际支付金额 建行统一支付，未使用积分时，实际支付金额等于订单金额；使用积分支付时，实际支付金额等于订单金额减去积分支付金额。实际支付金额最终依 据支付成功时参数中的支付金额字段为准
        /// </summary>
        [ParamModel(ParamName = "payAmount", IsCanBeEmpty = false)]
        public string PaymentAmount { get; set; }

        /// <summary>
        /// 支付结果 有三种值，分别为： 01─支付成功 02─支付失败 03─支付挂起 
        /// </summary>
        [ParamModel(ParamName = "state", IsCanBeEmpty = false)]
        public string State { get; set; }

        /// <summary>
        /// 交易币种 固定值 156-人民币 String 156
        /// </summary>
        [ParamModel(ParamName = "orderCurrency", IsCanBeEmpty = false)]
        public string OrderCurrency { get; set; }

        /// <summary>
        /// 商户订单时间 支付日期 格式：（YYYYMMDDHHmmss）
        /// 交易日期，即建行设备产生交易的日期，格式 yyyyMMddHHmmss。
        /// </summary>
        [ParamModel(ParamName = "orderTime", IsCanBeEmpty = false)]
        public string OrderTime { get; set; }

        /// <summary>
        /// 商户保留域 1  全小写、数字和-_组合，最大长度 64 位
        /// </summary>
        [ParamModel(ParamName = "merReserved1", IsCanBeEmpty = false)]
        public string MerReserved1 { get; set; }

        /// <summary>
        /// 商户保留域 2  全小写、数字和-_组合，最大长度 64 位
        /// </summary>
        [ParamModel(ParamName = "merReserved2", IsCanBeEmpty = false)]
        public string MerReserved2 { get; set; }

        /// <summary>
        /// 商户保留域 3  全小写、数字和-_组合，最大长度 64 位
        /// </summary>
        [ParamModel(ParamName = "merReserved3", IsCanBeEmpty = false)]
        public string MerReserved3 { get; set; }

        /// <summary>
        /// 签名(RSA 加密、MD5 摘要)
        /// </summary>
        [ParamModel(ParamName = "sign", IsCanBeEmpty = true)]
        public string Sign { get; set; }
    }
}
