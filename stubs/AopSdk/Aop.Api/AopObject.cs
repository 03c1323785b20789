// Stand-in for the Alipay open platform SDK (Aop.Api): base of the business models (Aop.Api.Domain).
using System;

namespace Aop.Api
{
    [Serializable]
    public abstract class AopObject
    {
    }
}
