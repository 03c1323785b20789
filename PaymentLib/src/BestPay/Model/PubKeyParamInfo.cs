// 功能说明: 下发公钥(实体类).

using System;

namespace PaymentLib.BestPay.Model
{
    /// <summary>
    /// All four values are required, yet the class accepts nulls and empty strings, so the caller
    /// must check them before sending.
    /// </summary>
    [Serializable]
    public class PubKeyParamInfo
    {
        /// <summary>
        /// 密钥索引(不能为空)
        /// </summary>
        public string keyIndex
        {
            get;
            set;
        }

        /// <summary>
        ///  加密密钥(不能为空)
        /// </summary>
        public string encryKey
        {
            get;
            set;
        }

        /// <summary>
        ///  加密字符串(不能为空)
        /// </summary>
        public string encryStr
        {
            get;
            set;
        }

        /// <summary>
        /// 交易类型 (不能为空)
        ///  1代表应用的 交易类型
        /// </summary>
        public string interCode
        {
            get;
            set;
        }

    }//End Class
}
