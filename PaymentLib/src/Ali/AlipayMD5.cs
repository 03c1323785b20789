/*
 * Creates and checks MD5 signatures for Alipay parameter strings by appending the key to the text,
 * hashing it in the given charset and comparing the result as lowercase hex.
 */
using System.Text;
using System.Security.Cryptography;

namespace PaymentLib.Ali
{
    /// <summary>
    /// Alipay的MD5处理类
    /// </summary>
    internal sealed class AlipayMD5
    {

        /// <summary>
        /// 生成签名
        /// </summary>
        /// <param name="prestr">需要签名的字符串</param>
        /// <param name="key">密钥</param>
        /// <param name="_input_charset">编码格式</param>
        /// <returns>签名结果</returns>
        public static string Sign(string prestr, string key, string _input_charset)
        {
            // The key is appended directly to the text. Each hash byte becomes two lowercase hex
            // digits, so 0x0A gives "0a" and the result is always 32 characters.
            StringBuilder sb = new StringBuilder(32);
            prestr = prestr + key;
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] t = md5.ComputeHash(Encoding.GetEncoding(_input_charset).GetBytes(prestr));
            for (int i = 0; i < t.Length; i++)
            {
                sb.Append(t[i].ToString("x").PadLeft(2, '0'));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 验证签名
        /// </summary>
        /// <param name="prestr">需要签名的字符串</param>
        /// <param name="sign">签名结果</param>
        /// <param name="key">密钥</param>
        /// <param name="_input_charset">编码格式</param>
        /// <returns>签名结果</returns>
        public static bool Verify(string prestr, string sign, string key, string _input_charset)
        {
            string mysign = Sign(prestr, key, _input_charset);
            if (FixedTimeEquals(mysign, sign))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Every position up to the shorter length is compared, and the lengths are XORed in, so
        /// strings of different length never match. The comparison is case-sensitive, so an
        /// uppercase hex sign fails; two nulls count as equal.
        /// </summary>
        private static bool FixedTimeEquals(string a, string b)
        {
            if (a == null || b == null) return a == b;
            int diff = a.Length ^ b.Length;
            for (int i = 0; i < a.Length && i < b.Length; i++)
            {
                diff |= a[i] ^ b[i];
            }
            return diff == 0;
        }
    }
}
