/*
 * Computes MD5 and SHA1 digests as hex strings and signs or verifies strings with a shared key.
 * GetMD5 and the keyed Sign hash the bytes of a chosen text encoding, while the one-argument Sign
 * hashes ASCII bytes with SHA1. Verify recomputes the keyed MD5 signature and compares it with the
 * given one. The keyed Sign writes the masked input and the result to the common log through
 * WriteInputString.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Web;
using PosProcLibrary.Utils;

namespace PosProcLibrary.Proc
{
    public class YipayMD5
    {
        public YipayMD5()
        {

        }

        /// <summary>
        /// Exceptions from the log writer are swallowed, so a logging failure never interrupts
        /// signing.
        /// </summary>
        private static void WriteInputString(string input)
        {
            try
            {
                string _dateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                CommonUtils.WriteLog("{ Time:" + _dateTime + " Input:" + input  + " }");
            }
            catch
            {

            }
        }
        /// <summary>
        /// 生成MD5摘要
        /// </summary>
        /// <param name="encypStr"></param>
        /// <param name="charset"></param>
        /// <returns></returns>
        public static string GetMD5(string encypStr, string charset)
        {
            MD5CryptoServiceProvider m5 = new MD5CryptoServiceProvider();
            //创建md5对象
            byte[] inputBye;
            byte[] outputBye;

            //使用指定编码把字符串转化为字节数组，失败时使用GB2312编码．
            try
            {
                // If the charset is unknown or null, or encoding fails for any other reason, the
                // string is encoded as GB2312 instead.
                inputBye = Encoding.GetEncoding(charset).GetBytes(encypStr);
            }
            catch (Exception ex)
            {
                inputBye = Encoding.GetEncoding("GB2312").GetBytes(encypStr);
            }

            outputBye = m5.ComputeHash(inputBye);

            // Produces 32 upper-case hex characters, because removing the dashes from BitConverter
            // output leaves two digits per byte.
            return BitConverter.ToString(outputBye).Replace("-", "").ToUpper();
        }

        /// <summary>
        /// 微信公众账号/开放平台签名
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string Sign(string str)
        {
            SHA1CryptoServiceProvider SHA = new SHA1CryptoServiceProvider();

            ASCIIEncoding encoding = new ASCIIEncoding();
            // ASCIIEncoding replaces each non-ASCII character with '?', so such text hashes as if
            // it contained question marks.
            byte[] testbyte = encoding.GetBytes(str);
            return BitConverter.ToString(SHA.ComputeHash(testbyte)).Replace("-", "").ToLower();  //sha1签名最好小写；不然签名报错 
        }

        /// <summary>
        /// 翼支付MD5签名处理（大写签名）
        /// </summary>
        /// <param name="prestr">需要加密的字符串</param>
        /// <param name="key">密钥</param>
        /// <param name="_input_charset">编码格式</param>
        /// <returns>字符串签名</returns>
        public static string Sign(string prestr, string key, string _input_charset)
        {
            StringBuilder sb = new StringBuilder(32);

            // The key is appended as "&KEY=" plus the key. The log line below cuts the string at
            // the last "&KEY=" so the key itself is not written out.
            prestr = prestr + "&KEY=" + key;
            WriteInputString("翼支付字符串:原始串: " + prestr.Substring(0, prestr.LastIndexOf("&KEY=")) + "&KEY=***");  

            MD5 md5 = new MD5CryptoServiceProvider();
            // Unlike GetMD5, there is no GB2312 fallback here, so an unknown charset throws.
            byte[] t = md5.ComputeHash(Encoding.GetEncoding(_input_charset).GetBytes(prestr));
            for (int i = 0; i < t.Length; i++)
            {
                // Each byte becomes two lower-case hex digits. For example, 0x0A gives "a", padded
                // to "0a", and the whole string is upper-cased on return.
                sb.Append(t[i].ToString("x").PadLeft(2, '0'));
            }

            WriteInputString("翼支付字符串:加密串: " + sb.ToString().ToUpper());
            return sb.ToString().ToUpper();
        }

        /// <summary>
        /// 翼支付MD5验签处理
        /// </summary>
        /// <param name="prestr">需要签名的字符串</param>
        /// <param name="sign">签名结果</param>
        /// <param name="key">密钥</param>
        /// <param name="_input_charset">编码格式</param>
        /// <returns>验签结果</returns>
        public static bool Verify(string prestr, string sign, string key, string _input_charset)
        {
            // The comparison is an exact, case-sensitive string match, so a lower-case signature
            // fails even when its hex value matches.
            if (Sign(prestr, key, _input_charset) == sign)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

    }

   
}
