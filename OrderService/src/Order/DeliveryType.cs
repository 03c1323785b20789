/*
 * Pickup choices for duty-free travellers, stored as 0, 1 and 2.
 */
namespace OrderService.Order
{
    /// <summary>
    /// 免税旅客提货方式
    /// </summary>
    public enum DeliveryType
    {
        自提 = 0,
        邮寄送货 = 1,
        寄存 = 2
    }
}
