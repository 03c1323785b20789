// Stand-in for the Alipay open platform SDK (Aop.Api.Request): API alipay.trade.create.
using Aop.Api.Response;

namespace Aop.Api.Request
{
    public class AlipayTradeCreateRequest : AopRequest<AlipayTradeCreateResponse>
    {
        public override string GetApiName()
        {
            return "alipay.trade.create";
        }
    }
}
