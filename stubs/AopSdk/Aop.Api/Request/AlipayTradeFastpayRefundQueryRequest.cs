// Stand-in for the Alipay open platform SDK (Aop.Api.Request): API alipay.trade.fastpay.refund.query.
using Aop.Api.Response;

namespace Aop.Api.Request
{
    public class AlipayTradeFastpayRefundQueryRequest : AopRequest<AlipayTradeFastpayRefundQueryResponse>
    {
        public override string GetApiName()
        {
            return "alipay.trade.fastpay.refund.query";
        }
    }
}
