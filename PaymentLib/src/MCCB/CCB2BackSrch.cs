using System;

namespace PaymentLib.MCCB
{
    /// <summary>
    /// Refund query request. refId and qid may be left empty.
    /// </summary>
    public class CCB2BackSrch
    {

        /// <summary>
        /// 版本号 固定值 1.0.0
        /// </summary>
        [ParamModel(ParamName = "version", IsCanBeEmpty = false)]
        public string Version { get { return "1.0.0"; } }

        /// <summary>
        /// 字符集 固定值 UTF-8
        /// </summary>
        [ParamModel(ParamName = "charset", IsCanBeEmpty = false)]
        public string CharSet { get { return "UTF-8"; } }

        /// <summary>
        /// 签名方式 固定值 MD5
        /// </summary>
        [ParamModel(ParamName = "signMethod", IsCanBeEmpty = false)]
        public string SignMehtod { get { return "MD5"; } }

  
        /// <summary>
        /// 交易类型 2退货
        /// </summary>
        [ParamModel(ParamName = "transType", IsCanBeEmpty = false)]
        public string TransType { get { return "02"; } }

        /// <summary>
        /// 商户号
        /// </summary>
        [ParamModel(ParamName = "merId", IsCanBeEmpty = false)]
        public string MerId { get; set; }

        /// <summary>
        /// 交易日期格式yyyyMMddHHmmss
        /// </summary>
        [ParamModel(ParamName = "orderTime", IsCanBeEmpty = false)]
        public string OrderTime { get; set; }

        /// <summary>
        /// 	商户退货流水号，建议应包含对应的原 商户订单号。
        /// </summary>
        [ParamModel(ParamName = "orderNumber", IsCanBeEmpty = false)]
        public string OrderNumber { get; set; }

        /// <summary>
        /// 	建行商户流水号
        /// </summary>
        [ParamModel(ParamName = "refId", IsCanBeEmpty = true)]
        public string RefId { get; set; }

        /// <summary>
        /// 商户订单交易对应的建行 8 位订单流水 号
        /// </summary>
        [ParamModel(ParamName = "qid", IsCanBeEmpty = true)]
        public string Qid { get; set; }
    }
}
