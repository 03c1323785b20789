// Stand-in for the Alipay open platform SDK (Aop.Api.Response): answer of AlipayTradeAppPay.
using System;

namespace Aop.Api.Response
{
    [Serializable]
    public class AlipayTradeAppPayResponse : AopResponse
    {
    }
}
