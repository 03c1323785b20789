/*
 * Computes an MD5 digest of a string encoded in the named charset and returns it as uppercase hex.
 * If looking up that charset or encoding with it throws, for example because the name is null or
 * unknown, the string is encoded in GB2312 instead.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Web;

namespace PaymentLib.Ten
{
    public class MD5Util
    {
        /// <summary>
        /// GB2312(中文标准)
        /// ISO-8859-1(拉丁码表)
        /// BIG5(繁体码表)
        /// GBK
        /// UTF-8
        /// </summary>
        /// <param name="encypStr"></param>
        /// <returns></returns>
        public static string GetMD5(string encypStr, string charset)
        {
            //因为是32位的，所以这里选择了MD5 这里列出所有的加密方式：MD5,RIPEMD160,SHA,SHA256,SHA384,SHA512
            MD5CryptoServiceProvider get_md5 = new MD5CryptoServiceProvider();
            byte[] buffer;
            try
            {
                buffer = Encoding.GetEncoding(charset).GetBytes(encypStr);
            }
            catch (Exception)
            {
                buffer = Encoding.GetEncoding("GB2312").GetBytes(encypStr);
            }

            // BitConverter renders the 16 hash bytes as dash-separated pairs such as "0A-1B-…";
            // removing the dashes leaves 32 hex characters, which are then uppercased.
            return BitConverter.ToString(get_md5.ComputeHash(buffer)).Replace("-", "").ToUpper();
        }

    }

}
