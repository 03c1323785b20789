/*
 * Generic holder for four values that the constructor sets and that stay settable through
 * properties; the type arguments let the caller choose each field's type, for example
 * ContentCls<string,string,string,string>.
 */
namespace PaymentLib.BestPay.Model
{
    /// <summary>
    /// 下发公钥接口的请求内容(与PubKeyParamInfo的字段相同)
    /// </summary>
    internal class ContentCls<T1, T2, T3, T4>
    {
        public ContentCls(T1 keyIndex, T2 encryKey, T3 encryStr, T4 interCode)
        {
            this.keyIndex = keyIndex;
            this.encryKey = encryKey;
            this.encryStr = encryStr;
            this.interCode = interCode;
        }

        public T1 keyIndex { get; set; }
        public T2 encryKey { get; set; }
        public T3 encryStr { get; set; }
        public T4 interCode { get; set; }
    }
}
