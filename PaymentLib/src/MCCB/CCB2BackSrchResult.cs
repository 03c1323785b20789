namespace PaymentLib.MCCB
{
    /// <summary>
    /// Refund query reply, deserialised from a "document" root. The lowercase names must match the
    /// XML elements.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("document")]
    public class CCB2BackSrchResult
    {
        /// <summary>
        /// 版本号 1.0.0
        /// </summary>
        public string version { get; set; }

        /// <summary>
        /// 字符集 固定UTF-8
        /// </summary>
        public string charset { get; set; }

        /// <summary>
        /// 返回码 1返回成功,其它出现错误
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
        public list[] lists { get; set; }
    }

    /// <summary>
    /// One refund record in the query reply. payAmount is the refund amount asked for and
    /// refundAmount is what was actually refunded.
    /// </summary>
    public class list
    {
        /// <summary>
        ///交易类型
        /// </summary>
        public string transType { get; set; }

        /// <summary>
        ///商户号
        /// </summary>
        public string merId { get; set; }

        /// <summary>
        ///商户订单号
        /// </summary>
        public string orderNumber { get; set; }

        /// <summary>
        /// 	建行返回商户退货流水号
        /// </summary>
        public string refId { get; set; }

        /// <summary>
        /// 商户订单交易对应的建行 8 位订单流水号
        /// </summary>
        public string qid { get; set; }

        /// <summary>
        ///退货金额
        /// </summary>
        public string payAmount { get; set; }

        /// <summary>
        ///实际退货金额
        /// </summary>
        public string refundAmount { get; set; }

        /// <summary>
        ///订单币种 156
        /// </summary>
        public string orderCurrency { get; set; }

        /// <summary>
        /// 退货状态：03 退货成功 05 退货失败 98 银行未返回处理中 99 退款失败
        /// </summary>
        public string state { get; set; }

        /// <summary>
        ///建行退货交易确认时间
        /// </summary>
        public string refConfTime { get; set; }
        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }
    }
}
