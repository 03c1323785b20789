/*
 * Defines a serializable exception type whose only constructor hands its message string to
 * Exception.
 */
using System;
using PaymentLib.Wx;

namespace PaymentLib.Wx
{
    /// <summary>
    /// 微信支付SDK运行时异常
    /// </summary>
    [Serializable]
    public class SDKRuntimeException : Exception
    {
        private const long serialVersionUID = 1L;

        public SDKRuntimeException(String str) : base(str) { }
    }
}
