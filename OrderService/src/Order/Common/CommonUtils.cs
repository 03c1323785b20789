namespace OrderService.Order.Common
{
    /// <summary>
    /// 订单库用到的公用方法，即 CommonService.Utils.Common.CommonUtils
    /// </summary>
    public class CommonUtils : CommonService.Utils.Common.CommonUtils
    {
    }
}
