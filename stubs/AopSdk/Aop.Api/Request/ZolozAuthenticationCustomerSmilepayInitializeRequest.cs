// Stand-in for the Alipay open platform SDK (Aop.Api.Request): API zoloz.authentication.customer.smilepay.initialize.
using Aop.Api.Response;

namespace Aop.Api.Request
{
    public class ZolozAuthenticationCustomerSmilepayInitializeRequest : AopRequest<ZolozAuthenticationCustomerSmilepayInitializeResponse>
    {
        public override string GetApiName()
        {
            return "zoloz.authentication.customer.smilepay.initialize";
        }
    }
}
