using System;
namespace PaymentLib.MCCB
{
    /// <summary>
    /// Payment query request. Version, charset, sign method and type are fixed.
    /// </summary>
    public class CCB2PaySrch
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
        /// 交易类别
        /// </summary>
        [ParamModel(ParamName = "payType", IsCanBeEmpty = true)]
        public string PayType { get { return "B2C"; } }

        /// <summary>
        /// 	交易类型 固定值 01
        /// </summary>
        [ParamModel(ParamName = "transType", IsCanBeEmpty = false)]
        public string TransType { get { return "01"; } }

        /// <summary>
        /// 商户号
        /// </summary>
        [ParamModel(ParamName = "merId", IsCanBeEmpty = false)]
        public string MerId { get; set; }

        /// <summary>
        /// 商户订单号
        /// </summary>
        [ParamModel(ParamName = "orderNumber", IsCanBeEmpty = true)]
        public string OrderNumber { get; set; }

        /// <summary>
        /// 交易日期格式yyyyMMddHHmmss
        /// </summary>
        [ParamModel(ParamName = "orderTime", IsCanBeEmpty = true)]
        public string OrderTime { get; set; }

        /// <summary>
        /// 	建行商户流水号
        /// </summary>
        [ParamModel(ParamName = "qid", IsCanBeEmpty = true)]
        public string Qid { get; set; }
    }
}
