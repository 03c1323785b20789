namespace OrderService.Service.SMG_Api
{
    /// <summary>
    /// 小程序请求来源（订单来源 DDLY）
    /// </summary>
    public enum RequestDevFrom
    {
        支付宝 = 12,
        小程序 = 13
    }
}
