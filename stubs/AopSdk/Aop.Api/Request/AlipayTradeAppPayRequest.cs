// Stand-in for the Alipay open platform SDK (Aop.Api.Request): API alipay.trade.app.pay.
using Aop.Api.Response;

namespace Aop.Api.Request
{
    public class AlipayTradeAppPayRequest : AopRequest<AlipayTradeAppPayResponse>
    {
        public override string GetApiName()
        {
            return "alipay.trade.app.pay";
        }
    }
}
