// Stand-in for the Alipay open platform SDK (Aop.Api.Request): API alipay.trade.pay.
using Aop.Api.Response;

namespace Aop.Api.Request
{
    public class AlipayTradePayRequest : AopRequest<AlipayTradePayResponse>
    {
        public override string GetApiName()
        {
            return "alipay.trade.pay";
        }
    }
}
