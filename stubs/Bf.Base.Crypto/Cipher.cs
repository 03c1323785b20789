// Stand-in for the maker's crypto library Bf.Base.Crypto (Cipher, CipherContext, CipherDB):
// a cipher turns text into base64 cipher text and back; the DB preset BF8_DES is DES with an 8-byte key.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Bf.Base.Crypto
{
    public abstract class Cipher
    {
        /// <summary>source 加密为 base64；key 为空时用本算法自带的密钥</summary>
        public abstract string Encrypt(string source, string key);
        /// <summary>base64 密文解密为原文；key 为空时用本算法自带的密钥</summary>
        public abstract string Decrypt(string b64str, string key);
    }

    public class DesCipher : Cipher
    {
        private readonly byte[] _key;
        public DesCipher(string key) { _key = Encoding.ASCII.GetBytes(key.PadRight(8).Substring(0, 8)); }

        private DES Create(string key)
        {
            DES des = DES.Create();
            des.Mode = CipherMode.ECB;
            des.Padding = PaddingMode.PKCS7;
            des.Key = string.IsNullOrEmpty(key) ? _key : Encoding.ASCII.GetBytes(key.PadRight(8).Substring(0, 8));
            return des;
        }

        public override string Encrypt(string source, string key)
        {
            byte[] data = Encoding.UTF8.GetBytes(source ?? "");
            using (DES des = Create(key))
                return Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
        }

        public override string Decrypt(string b64str, string key)
        {
            byte[] data = Convert.FromBase64String(b64str);
            using (DES des = Create(key))
                return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
        }
    }

    public class CipherContext
    {
        protected Cipher _cipher;
        public CipherContext(Cipher cip) { _cipher = cip; }
    }

    /// <summary>数据库用的加密算法</summary>
    public static class CipherDB
    {
        public static readonly Cipher BF8_DES = new DesCipher("BF8_DES!");
    }
}
