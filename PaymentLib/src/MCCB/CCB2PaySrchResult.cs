namespace PaymentLib.MCCB
{
    /// <summary>
    /// Deserialised from an XML reply whose root element is "document". Property names match the
    /// element names case-sensitively.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("document")]
    public class CCB2PaySrchResult
    {
        /// <summary>
        /// 版本号 固定值 1.0.0
        /// </summary>
        public string version { get; set; }

        /// <summary>
        /// 字符集
        /// </summary>
        public string charset { get; set; }

        /// <summary>
        /// 返回码  1返回成功,其它出现错误
        /// </summary>
        public string respCode { get; set; }

        /// <summary>
        /// 返回信息
        /// </summary>
        public string respMsg { get; set; }

        /// <summary>
        /// 记录数
        /// </summary>
        public string recordCount { get; set; }

        /// <summary>
        /// 签名方式
        /// </summary>
        public string signMethod { get; set; }

        /// <summary>
        /// 查询订单节点
        /// </summary>
        public queryorder[] queryorders { get; set; }
    }


    /// <summary>
    /// One order entry in the payment query reply. All amounts are strings in fen.
    /// </summary>
    public class queryorder
    {
        /// <summary>
        /// 	交易类别 固定值  B2C
        /// </summary>
        public string payType { get; set; }

        /// <summary>
        /// 交易类型 固定值 01
        /// </summary>
        public string transType { get; set; }

        /// <summary>
        /// 商户号
        /// </summary>
        public string merId { get; set; }

        /// <summary>
        /// 商户订单号
        /// </summary>
        public string orderNumber { get; set; }

        /// <summary>
        /// 建行商户流水号
        /// </summary>
        public string qid { get; set; }


        /// <summary>
        /// 商户订单金额 以分为单位
        /// </summary>
        public string orderAmount { get; set; }

        /// <summary>
        /// 实际支付金额 以分为单位
        /// </summary>
        public string payAmount { get; set; }

        /// <summary>
        /// 交易状态：01 支付成功 ；有两种值分别为：
        ///   02 支付失败（包含支付成功后发起退货／退款成功的订单）
        ///   03 支付挂起（用户支付时未进行最终确认，该笔交易一直挂起没有完成） 
        ///  04 订单关闭（部分订单会因超出最大挂起时间而变为关闭状态） 
        ///  06 仅支付成功状态下的订单才可发起退货／退款 
        /// </summary>
        public string state { get; set; }

        /// <summary>
        /// 退款金额  以分为单位 
        /// </summary>
        public string refundAmount { get; set; }

        /// <summary>
        /// 交易币种 固定值 156-人民币
        /// </summary>
        public string orderCurrency { get; set; }

        /// <summary>
        /// 商户订单时间
        /// </summary>
        public string orderTime { get; set; }

        /// <summary>
        /// 商户保留域 1
        /// </summary>
        public string merReserved1 { get; set; }

        /// <summary>
        /// 商户保留域 2
        /// </summary>
        public string merReserved2 { get; set; }

        /// <summary>
        /// 商户保留域 3
        /// </summary>
        public string merReserved3 { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }
    }
}
