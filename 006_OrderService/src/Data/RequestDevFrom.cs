namespace OrderService.Service.SMG_Api
{
    /// <summary>
    /// 请求来源（订单来源 ddly）：13 微信小程序，12 支付宝小程序
    /// </summary>
    public enum RequestDevFrom
    {
        支付宝 = 12,
        小程序 = 13,
    }
}
