// Stand-in for the Alipay open platform SDK (Aop.Api.Request): API alipay.trade.cancel.
using Aop.Api.Response;

namespace Aop.Api.Request
{
    public class AlipayTradeCancelRequest : AopRequest<AlipayTradeCancelResponse>
    {
        public override string GetApiName()
        {
            return "alipay.trade.cancel";
        }
    }
}
