
/*
 * Plain data carriers for CCB payments. CCBBaseInfo gathers merchant, gateway and query settings,
 * CCBPayInfo holds an order id with its amount, and CCBPaySchInfo names the order to look up. No
 * property is validated or defaulted, so every string starts as null and Je starts at 0.
 */
namespace PaymentLib.CCB
{
    /// <summary>
    /// 建行支付商户参数
    /// </summary>
    public class CCBBaseInfo
    {
        /// <summary>
        /// Every value, including dates and times, is kept as a string, so formatting is left to
        /// whoever fills them in.
        /// </summary>
        public string MERCHANTID { get; set; }
        public string POSID { get; set; }
        public string BRANCHID { get; set; }
        public string CURCODE { get; set; }
        public string TXCODE { get; set; }
        public string REMARK1 { get; set; }
        public string REMARK2 { get; set; }
        public string TYPE { get; set; }
        public string PUB { get; set; }
        public string GATEWAY { get; set; }
        public string CLIENTIP { get; set; }
        public string REGINFO { get; set; }
        public string PROINFO { get; set; }
        public string REFERER { get; set; }
        public string URL { get; set; }
        public string QUPWD { get; set; }
        public string ORDERDATE { get; set; }
        public string BEGORDERTIME { get; set; }
        public string ENDORDERTIME { get; set; }
        public string KIND { get; set; }
        public string STATUS { get; set; }
        public string SEL_TYPE { get; set; }
        public string PAGE { get; set; }
        public string OPERATOR { get; set; }
        public string CHANNEL { get; set; }
    }

    /// <summary>
    /// 建行支付信息(Je单位为分)
    /// </summary>
    public class CCBPayInfo
    {
        public string Orderid { get; set; }
        /// <summary>
        /// Je is an int in fen, so 12.34 yuan is 1234; the largest amount it can hold is
        /// int.MaxValue fen.
        /// </summary>
        public int Je { get; set; }
    }

    /// <summary>
    /// 建行订单查询信息
    /// </summary>
    public class CCBPaySchInfo
    {
        public string OrderID { get; set; }
    }
}
