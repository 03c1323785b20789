/*
 * Holds a public-key response: key and random-code indexes, encrypted key, public key, session ID,
 * token flag and wait time. All values are kept as strings, so any parsing, such as reading
 * waitTime as a number, is left to the caller.
 */
using System;

namespace PaymentLib.BestPay.Model
{
    /// <summary>
    /// Marked serializable so instances can go through runtime serialization; every property is an
    /// auto-property with no checks.
    /// </summary>
    [Serializable]
    public class PubKeyResultInfo
    {
        /// <summary>
        /// 随机码检索ID
        /// </summary>
        public string aesIndex
        {
            get;
            set;
        }

        /// <summary>
        /// 加密后的秘钥
        /// </summary>
        public string aesRandomId
        {
            get;
            set;
        }

        /// <summary>
        /// Token验证标示
        /// </summary>
        public string imgVerifyFlag
        {
            get;
            set;
        }

        /// <summary>
        /// 公钥索引
        /// </summary>
        public string keyIndex
        {
            get;
            set;
        }

        /// <summary>
        /// 公钥
        /// </summary>
        public string pubKey
        {
            get;
            set;
        }

        /// <summary>
        /// 会话ID
        /// </summary>
        public string sessionId
        {
            get;
            set;
        }

        /// <summary>
        /// 等待时间
        /// </summary>
        public string waitTime
        {
            get;
            set;
        }
    }
}
