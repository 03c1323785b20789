/*
 * Business-type code strings for the 2015 UnionPay interface: consumption and query.
 */
namespace PaymentLib.Union2015
{
    public class Union_BizType2015
    {
        public const string Consume = "000201";

        /// <summary>
        /// 用于查询交易
        /// </summary>
        public const string Query = "000000";
    }
}
