/*
 * Holds the fields of a refund response, with each property tagged by ParamModel to give its wire
 * parameter name and whether an empty value is allowed. Unlike the request types, every property
 * has a public setter and no fixed value, so all data comes from the response itself.
 */
using System;

namespace PaymentLib.MCCB
{
    /// <summary>
    /// Of the nine mapped properties, only MerReserved1 is marked IsCanBeEmpty = true; the other
    /// eight, Sign and RespCode included, are flagged as required.
    /// </summary>
    public class CCB2BackResult
    {
        /// <summary>
        ///1.0.0
        /// </summary>
        [ParamModel(ParamName = "version", IsCanBeEmpty = false)]
        public string Version { get; set; }

        /// <summary>
        ///UTF-8
        /// </summary>
        [ParamModel(ParamName = "charset", IsCanBeEmpty = false)]
        public string CharSet { get; set; }

        /// <summary>
        /// 	签名方式MD5
        /// </summary>
        [ParamModel(ParamName = "signMethod", IsCanBeEmpty = false)]
        public string SignMehtod { get; set; }

        /// <summary>
        /// 交易类型
        /// </summary>
        [ParamModel(ParamName = "transType", IsCanBeEmpty = false)]
        public string TransType { get; set; }

        /// <summary>
        ///建行返回退货交易流水号
        /// </summary>
        [ParamModel(ParamName = "refId", IsCanBeEmpty = false)]
        public string RefId { get; set; }

        /// <summary>
        /// 返回码
        /// </summary>
        [ParamModel(ParamName = "respCode", IsCanBeEmpty = false)]
        public string RespCode { get; set; }

        /// <summary>
        /// 返回信息
        /// </summary>
        [ParamModel(ParamName = "respMsg", IsCanBeEmpty = false)]
        public string RespMsg { get; set; }

        /// <summary>
        /// 商户保留域 1
        /// </summary>
        [ParamModel(ParamName = "merReserved1", IsCanBeEmpty = true)]
        public string MerReserved1 { get; set; }

        /// <summary>
        ///签名
        /// </summary>
        [ParamModel(ParamName = "sign", IsCanBeEmpty = false)]
        public string Sign { get; set; }
    }
}
