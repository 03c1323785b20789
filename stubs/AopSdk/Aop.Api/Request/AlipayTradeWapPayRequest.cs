// Stand-in for the Alipay open platform SDK (Aop.Api.Request): API alipay.trade.wap.pay.
using Aop.Api.Response;

namespace Aop.Api.Request
{
    public class AlipayTradeWapPayRequest : AopRequest<AlipayTradeWapPayResponse>
    {
        public override string GetApiName()
        {
            return "alipay.trade.wap.pay";
        }
    }
}
