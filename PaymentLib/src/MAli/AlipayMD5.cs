/*
 * Produces and checks MD5 signatures by hashing the string to be signed with the key appended,
 * encoded in the given charset, and rendering the digest as lowercase hex. Verify recomputes the
 * signature through Sign and compares it with the supplied one character by character.
 */
using System.Web;
using System.Security.Cryptography;
using System.Text;

namespace PaymentLib.MAli
{
    /// <summary>
    /// AlipayMD5
    /// 功能：生成签名结果和获取通知验证结果
    /// 版本：3.3
    /// 日期：2012-07-09
    /// 说明：
    /// 以下代码只是为了方便商户接口开发者测试接口而提供的样例代码，商户可以根据自己接口的需要，按照技术文档编写，并非一定要使用该代码。
    /// 该代码仅供学习和研究支付宝接口使用，只是提供一个参考。
    /// 
    /// ///////////////////注意///////////////////
    /// 如果签名或验证不成功，请参考技术文档中或"c#_util"调试DEMO。
    ///</summary>
    public sealed class AlipayMD5
    {
        public AlipayMD5() { }
        /// <summary>
        /// 签名字符串
        /// </summary>
        /// <param name="prestr">需要签名的字符串</param>
        /// <param name="key">密钥</param>
        /// <param name="_input_charset">编码格式</param>
        /// <returns>签名结果</returns>
        public static string Sign(string prestr, string key, string _input_charset)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(32);
            prestr = prestr + key;

            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

            // GetEncoding throws for a charset name it does not recognise, so a bad charset makes
            // the call fail rather than return a signature.
            byte[] t = md5.ComputeHash(System.Text.Encoding.GetEncoding(_input_charset).GetBytes(prestr));
            for (int i = 0; i < t.Length; i++)
            {
                // Each byte becomes two lowercase hex digits, for example 10 formats as "a" and
                // pads to "0a", so the 16-byte digest yields 32 characters.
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
        /// <returns>验证结果</returns>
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

        private static bool FixedTimeEquals(string a, string b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }
            // Differing lengths make diff nonzero from the start, and the loop then visits every
            // shared position instead of stopping at the first mismatch.
            int diff = a.Length ^ b.Length;
            for (int i = 0; i < a.Length && i < b.Length; i++)
            {
                diff |= a[i] ^ b[i];
            }
            return diff == 0;
        }         
    }
}
