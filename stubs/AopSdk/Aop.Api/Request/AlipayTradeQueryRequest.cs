// Stand-in for the Alipay open platform SDK (Aop.Api.Request): API alipay.trade.query.
using Aop.Api.Response;

namespace Aop.Api.Request
{
    public class AlipayTradeQueryRequest : AopRequest<AlipayTradeQueryResponse>
    {
        public override string GetApiName()
        {
            return "alipay.trade.query";
        }
    }
}
