// Stand-in for the Alipay open platform SDK (Aop.Api.Response): answer of AlipayTradeWapPay.
using System;

namespace Aop.Api.Response
{
    [Serializable]
    public class AlipayTradeWapPayResponse : AopResponse
    {
    }
}
