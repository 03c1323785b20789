// Stand-in for the maker's utility library BaseUtilsNew: Security encrypts passwords with the database cipher
// (Bf.Base.Crypto CipherDB.BF8_DES) into the hex text the password fields hold, and decrypts the base64 cipher text kept in the PWD setting; callers keep
// the setting as it is when it is not cipher text.
using System;
using Bf.Base.Crypto;

namespace BaseUtilsNew
{
    public class Security
    {
        public byte[] Encrypt(string source)
        {
            // 库中密码字段存密文的十六进制文本（CommonUtils.Decrypt 按此读回）
            byte[] cipher = Convert.FromBase64String(CipherDB.BF8_DES.Encrypt(source, string.Empty));
            return System.Text.Encoding.ASCII.GetBytes(BitConverter.ToString(cipher).Replace("-", ""));
        }

        public string Decrypt(string source)
        {
            return CipherDB.BF8_DES.Decrypt(source, string.Empty);
        }
    }
}
