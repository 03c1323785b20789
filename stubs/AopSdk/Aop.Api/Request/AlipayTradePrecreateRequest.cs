// Stand-in for the Alipay open platform SDK (Aop.Api.Request): API alipay.trade.precreate.
using Aop.Api.Response;

namespace Aop.Api.Request
{
    public class AlipayTradePrecreateRequest : AopRequest<AlipayTradePrecreateResponse>
    {
        public override string GetApiName()
        {
            return "alipay.trade.precreate";
        }
    }
}
