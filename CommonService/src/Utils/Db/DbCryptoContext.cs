/*
 * Wraps the inherited cipher so values can be encrypted to and decrypted from either Base64 text
 * or raw bytes. The byte methods only convert through Base64 around the same string calls, so
 * EncToByte output decrypts with DecFromByte.
 */
using System;
using Bf.Base.Crypto;
namespace CommonService.Utils.Db{
    /// <summary>
    /// 加密模块,依赖Bf.Base.Crypto
    /// </summary>
    public class DbCryptoContext : CipherContext
    {
         public DbCryptoContext(Cipher cip) : base(cip) { }

         public string DecFromByte(byte[] buffer)
         {
            string b64str = Convert.ToBase64String(buffer);
            string ret = _cipher.Decrypt(b64str, string.Empty);
            // An empty char array makes TrimEnd strip trailing white-space characters.
            return ret.TrimEnd(new char[]{ });
         }
         public byte [] EncToByte (string source)
         {
             string b64str = _cipher.Encrypt(source, string.Empty);
             return Convert.FromBase64String(b64str);
             
         }
         public string DecFromStr(string  b64str)
         {
             string ret = _cipher.Decrypt(b64str, string.Empty);
             return ret.TrimEnd(new char[]{ });
         }
         public string EncToStr (string source)
         {
             string b64str = _cipher.Encrypt(source, string.Empty);
             return b64str;
         }
    }
}
