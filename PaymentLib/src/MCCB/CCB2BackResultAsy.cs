using System;

namespace PaymentLib.MCCB
{
    /// <summary>
    /// The asynchronous refund notice the bank sends to backEndUrl. State 03 means success and 05
    /// means failure.
    /// </summary>
    public class CCB2BackResultAsy
    { /// <summary>
       ///退款响应版本号固定值1.0.0
     /// </summary>
        [ParamModel(ParamName = "version", IsCanBeEmpty = false)]
        public string Version { get; set; }
        /// <summary>
        /// 字符集固定值UTF-8
        /// </summary>
        [ParamModel(ParamName = "charset", IsCanBeEmpty = false)]
        public string CharSet { get; set; }
        /// <summary>
        /// 加密方式固定值MD5
        /// </summary>
        [ParamModel(ParamName = "signMethod", IsCanBeEmpty = false)]
        public string SignMehtod { get; set; }

        /// <summary>
        /// 交易类型 N 要求接口返回时原样输出
        /// 退货时：02
        /// </summary>
        [ParamModel(ParamName = "transType", IsCanBeEmpty = false)]
        public string TransType { get; set; }       

        /// <summary>
        /// 商户号
        /// </summary>
        [ParamModel(ParamName = "merId", IsCanBeEmpty = false)]
        public string MerId { get; set; }
        
      

        /// <summary>
        /// 商户订单号
        /// </summary>
        [ParamModel(ParamName = "orderNumber", IsCanBeEmpty = false)]
        public string OrderNumber { get; set; }
        /// <summary>
        /// 商户订单交易对应的建行 8 位订单流水号
        /// </summary>
        [ParamModel(ParamName = "qid", IsCanBeEmpty = false)]
        public string Qid { get; set; }

        /// <summary>
        /// 退货流水号 建行退货流水号
        /// </summary>
        [ParamModel(ParamName = "refId", IsCanBeEmpty = false)]
        public string RefId { get; set; }

        /// <summary>
        /// 退货金额
        /// </summary>
        [ParamModel(ParamName = "refAmount", IsCanBeEmpty = false)]
        public string RefAmount { get; set; }

        /// <summary>
        /// 退货状态N 03：退货成功
        ///05：退货失败
        /// </summary>
        [ParamModel(ParamName = "state", IsCanBeEmpty = false)]
        public string State { get; set; }


        /// <summary>
        /// 退货失败原因
        /// </summary>
        [ParamModel(ParamName = "desp", IsCanBeEmpty = true)]
        public string Desp { get; set; }

        /// <summary>
        /// 订单币种 
        /// </summary>
        [ParamModel(ParamName = "orderCurrency", IsCanBeEmpty = false)]
        public string OrderCurrency { get; set; }
        
        /// <summary>
        /// 商户订单时间
        /// </summary>
        [ParamModel(ParamName = "orderTime", IsCanBeEmpty = false)]
        public string OrderTime { get; set; }
        /// <summary>
        /// 退货确认日期建行退货交易确认时间YYYYMMDDHHmmss
        /// </summary>
        [ParamModel(ParamName = "refConfTime", IsCanBeEmpty = false)]
        public string RefConfTime { get; set; }
        /// <summary>
        /// 商户保留域 1商 户域，原样输出
        /// </summary>
        [ParamModel(ParamName = "merReserved1", IsCanBeEmpty = true)]
        public string MerReserved1 { get; set; }
           /// <summary>
        ///  签名
        /// </summary>
        [ParamModel(ParamName = "sign", IsCanBeEmpty = false)]
        public string Sign { get; set; }
    }
}
