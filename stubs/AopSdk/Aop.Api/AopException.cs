// Stand-in for the Alipay open platform SDK (Aop.Api): the SDK's exception.
using System;

namespace Aop.Api
{
    public class AopException : Exception
    {
        public AopException(string message) : base(message) { }
        public AopException(string message, Exception innerException) : base(message, innerException) { }
        public AopException(string errorCode, string errorMsg) : base(errorCode + ":" + errorMsg)
        {
            this.ErrorCode = errorCode;
            this.ErrorMsg = errorMsg;
        }
        public string ErrorCode { get; private set; }
        public string ErrorMsg { get; private set; }
    }
}
