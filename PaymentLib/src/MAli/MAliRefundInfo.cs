namespace PaymentLib.MAli
{
    /// <summary>
    /// 手机支付宝退款信息
    /// </summary>
    public class MAliRefundInfo
    {
    }
}
