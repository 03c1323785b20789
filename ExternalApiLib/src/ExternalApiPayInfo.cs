/*
 * Carries trade_no and out_trade_no copied from a trade-creation response.
 */
namespace ExternalApiLib
{
    /// <summary>
    /// 外部平台创建支付交易的返回
    /// </summary>
    public class ExternalApiPayInfo
    {
        public string trade_no { get; set; }
        public string out_trade_no { get; set; }
    }
}
