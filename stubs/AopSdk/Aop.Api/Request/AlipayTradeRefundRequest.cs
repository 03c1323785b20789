// Stand-in for the Alipay open platform SDK (Aop.Api.Request): API alipay.trade.refund.
using Aop.Api.Response;

namespace Aop.Api.Request
{
    public class AlipayTradeRefundRequest : AopRequest<AlipayTradeRefundResponse>
    {
        public override string GetApiName()
        {
            return "alipay.trade.refund";
        }
    }
}
