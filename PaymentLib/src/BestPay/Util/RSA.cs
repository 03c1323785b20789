/*
 * Encrypts text with an RSA public key through BouncyCastle. The Base64 key is parsed, a PKCS#1
 * v1.5 cipher is set to encrypt, and the UTF-8 bytes go through a single block. Input longer than
 * the key allows makes ProcessBlock throw; for example, a 1024-bit key allows at most 117 bytes.
 */
using System;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Security;

namespace PaymentLib.BestPay.Util
{
    /// <summary>
    /// 用平台下发的RSA公钥加密
    /// </summary>
    internal static class RSA
    {
        /// <summary>
        /// 用Base64的公钥(X.509 SubjectPublicKeyInfo)以PKCS#1填充加密文本，返回Base64
        /// </summary>
        public static string SignData(string text, string pubKey)
        {
            AsymmetricKeyParameter key = PublicKeyFactory.CreateKey(Convert.FromBase64String(pubKey));
            IAsymmetricBlockCipher cipher = new Pkcs1Encoding(new RsaEngine());
            cipher.Init(true, key);
            byte[] data = Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(cipher.ProcessBlock(data, 0, data.Length));
        }
    }
}
