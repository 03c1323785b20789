/*
 * Provides static DES encryption and decryption between text and Base64, plus the truncated MD5
 * hash that APIClient uses for request signatures. DesEncrypt and DesDecrypt derive the same
 * 8-byte key in the same way and use it as both key and IV. A value therefore round-trips only
 * when both sides pass the same key, padding mode and cipher mode.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web.Security;

namespace Cynovia.OpenPlatform.Util
{
    public class EncryptHelper
    {
        /// <summary>
        /// DES数据加密
        /// </summary>
        /// <param name="EncryptString">待加密数据</param>
        /// <param name="key">密钥</param>
        public static string DesEncrypt(string EncryptString, string key, System.Security.Cryptography.PaddingMode paddingMode= System.Security.Cryptography.PaddingMode.Zeros, CipherMode mode= CipherMode.ECB)
        {
            // Null or empty plaintext and key are rejected with a plain Exception before any
            // cipher work starts.
            if (string.IsNullOrEmpty(EncryptString))
            {
                throw new Exception("密文不得为空");
            }
            if (string.IsNullOrEmpty(key))
            {
                throw new Exception("密钥不得为空");
            }

            using (DESCryptoServiceProvider dES = new DESCryptoServiceProvider())
            {
                byte[] inputByteArray = Encoding.UTF8.GetBytes(EncryptString);
                byte[] keys = new byte[8];
                // ASCII encoding turns each non-ASCII character into '?', and only the first 8
                // bytes are kept. For example, key abc becomes 61 62 63 followed by five 00 bytes,
                // and two keys that share their first 8 characters encrypt identically.
                byte[] keyBytes = ASCIIEncoding.ASCII.GetBytes(key);
                for (int i = 0; i < 8; i++)
                {
                    if (keyBytes.Length > i)
                        keys[i] = keyBytes[i];
                    else
                        keys[i] = 0x00;
                }
                dES.Key = keys;
                // The IV equals the key; in the default ECB mode the IV is ignored, but in CBC it
                // takes effect.
                dES.IV = keys;
                dES.Mode = mode;
                // With the default Zeros padding, 5 bytes of UTF-8 input are filled out to one
                // 8-byte block with three 00 bytes.
                dES.Padding = paddingMode;

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, dES.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(inputByteArray, 0, inputByteArray.Length);
                        // Writes the final padded block; without this call the last partial block
                        // would be missing from ms.
                        cs.FlushFinalBlock();
                        cs.Close();
                    }
                    string str = Convert.ToBase64String(ms.ToArray());
                    ms.Close();
                    return str;
                }
            }
        }

        /// <summary>
        /// DES数据解密
        /// </summary>
        /// <param name="EncryptString">待解密数据</param>
        /// <param name="key">密钥</param>
        public static string DesDecrypt(string EncryptString, string key, System.Security.Cryptography.PaddingMode paddingMode = System.Security.Cryptography.PaddingMode.Zeros, CipherMode mode = CipherMode.ECB)
        {
            if (string.IsNullOrEmpty(EncryptString))
            {
                throw new Exception("密文不得为空");
            }
            if (string.IsNullOrEmpty(key))
            {
                throw new Exception("密钥不得为空");
            }
            // Spaces are turned back into '+' before Base64 decoding, so text whose '+' signs
            // became spaces, as URL form decoding does, still decodes.
            EncryptString = EncryptString.Replace(" ", "+");

            // Throws FormatException when the input is not valid Base64.
            byte[] inputByteArray = Convert.FromBase64String(EncryptString);
            using (DESCryptoServiceProvider dES = new DESCryptoServiceProvider())
            {
                byte[] keys = new byte[8];
                byte[] keyBytes = ASCIIEncoding.ASCII.GetBytes(key);
                for (int i = 0; i < 8; i++)
                {
                    if (keyBytes.Length > i)
                        keys[i] = keyBytes[i];
                    else
                        keys[i] = 0x00;
                }
                dES.Key = keys;
                dES.IV = keys;
                dES.Mode = mode;
                dES.Padding = paddingMode;

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, dES.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(inputByteArray, 0, inputByteArray.Length);
                        cs.FlushFinalBlock();
                        cs.Close();
                    }
                    // Zeros padding is not stripped on decryption, so the padding returns as
                    // trailing NUL characters; the five-byte example decrypts to its text followed
                    // by three of them.
                    string str = Encoding.UTF8.GetString(ms.ToArray());
                    ms.Close();
                    return str;
                }
            }
        }

        /// <summary>
        /// MD5加密，取加密之后的32位中间16位。
        /// </summary>
        /// <param name="EncryptString">待加密数据</param>
        public static string MD5EncryptTo16(string EncryptString)
        {
            if (string.IsNullOrEmpty(EncryptString))
            {
                throw new Exception("密文不得为空");
            }
            // Returns the MD5 digest as a hexadecimal string, which is 32 characters long.
            string pwd = FormsAuthentication.HashPasswordForStoringInConfigFile(EncryptString, "MD5");

            // Guards against a result too short to take the 16-character slice.
            if (pwd == "" || pwd.Length < 30)
            {
                return string.Empty;
            }
            else
            {
                // Keeps characters 8 through 23, the middle 16 of 32, dropping eight characters
                // from each end.
                return pwd.Substring(8, 16);
            }
        }
    }
}
