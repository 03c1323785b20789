using CommonService.PubData;

namespace WZFProfitShareService.Data.CommReqAndRes
{
    /// <summary>
    /// 接口配置参数（POS_INTERFACE）
    /// </summary>
    public class InterfaceParam : InterfaceParamBase
    {
    }
}
