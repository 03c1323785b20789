/*
 * Produces hex digests used as signatures: MD5 over text in a named charset, SHA-1 over ASCII
 * text, and MD5 over the text with a key appended. It also checks a given signature against a
 * fresh MD5 digest. Each call builds its own hash provider, so calls share no state.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace PosProcLibrary.Utils
{
    /// <summary>
    /// 加密方法
    /// </summary>
    public class Encrypt
    {

        public static string GetMD5(string encypStr, string charset)
        {
            MD5CryptoServiceProvider m5 = new MD5CryptoServiceProvider();
            byte[] inputBye;
            try
            {
                inputBye = System.Text.Encoding.GetEncoding(charset).GetBytes(encypStr);
            }
            catch (Exception)
            {
                // Encoding.GetEncoding throws for an unknown charset name, which leads here, so
                // the text is then hashed as GB2312.
                inputBye = System.Text.Encoding.GetEncoding("GB2312").GetBytes(encypStr);
            }
            string str = BitConverter.ToString(m5.ComputeHash(inputBye));
            // BitConverter gives pairs like "0A-1B"; removing the dashes and upper-casing leaves
            // 32 upper-case hex characters.
            return str.Replace("-", "").ToUpper();
        }

        /// <summary>
        /// 待签名字符串
        /// </summary>
        /// <param name="str">待签名字符串</param>
        /// <returns>签名</returns>
        public static string Sign(string str)
        {
            SHA1CryptoServiceProvider hs = new SHA1CryptoServiceProvider();
            // ASCIIEncoding turns each non-ASCII character into '?', so texts that differ only in
            // such characters give the same digest.
            byte[] input = new ASCIIEncoding().GetBytes(str);
            string str2 = BitConverter.ToString(hs.ComputeHash(input));
            return str2.Replace("-", "").ToLower();
        }

        /// <summary>
        /// 签名字符串
        /// </summary>
        /// <param name="prestr">需要签名的字符串</param>
        /// <param name="key">密钥</param>
        /// <param name="_input_charset">编码格式</param>
        /// <returns>签名结果</returns>
        public static string MD5Sign(string prestr, string key, string _input_charset)
        {
            StringBuilder sb = new StringBuilder(32);
            // The key is joined with a literal "&key=" before hashing: "a=1" with key "k" hashes
            // "a=1&key=k".
            prestr = prestr + "&key=" + key;
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] t = md5.ComputeHash(System.Text.Encoding.GetEncoding(_input_charset).GetBytes(prestr));
            for (int i = 0; i < t.Length; i++)
            {
                // "x" drops a leading zero and PadLeft puts it back: byte 0x0A gives "a", then
                // "0a". The result is 32 lower-case hex characters.
                sb.Append(t[i].ToString("x").PadLeft(2, '0'));
            }
            return sb.ToString();
        }
        //MD5签名-翼支付
        public static string MD5Sign1(string prestr, string key, string _input_charset)
        {
            StringBuilder sb = new StringBuilder(32);
            // Unlike MD5Sign, the key is appended with no separator: "a=1" with key "k" hashes
            // "a=1k".
            prestr = prestr + key;
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] t = md5.ComputeHash(System.Text.Encoding.GetEncoding(_input_charset).GetBytes(prestr));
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
        /// <param name="sign">对比的签名结果</param>
        /// <returns>true 或 false</returns>
        public static bool Verify(string prestr, string sign, string key, string _input_charset)
        {
            // Plain, case-sensitive string equality, so an upper-case signature never matches the
            // lower-case digest that MD5Sign returns.
            if (MD5Sign(prestr, key, _input_charset) == sign)
            {
                return true;
            }
            return false;
        }
    }
}
