// Stands in for ChinaPay's COM signing component CHINAPAYLib (NetPayClient): RSA-SHA1 signing of
// the request text with the merchant key and checking of the gateway's reply with its public key.
// Key files hold the keys in the .NET RSA XML form (<RSAKeyValue>); signatures are upper-case hex.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CHINAPAYLib
{
    public class NetPayClient
    {
        private string merKeyFile;
        private string pubKeyFile;

        public void setMerKeyFile(string file) { merKeyFile = file; }

        public void setPubKeyFile(string file) { pubKeyFile = file; }

        /// <summary>Signs data with the merchant key; returns "" when the key cannot be read.</summary>
        public string signData(string merId, string data)
        {
            try
            {
                using (RSACryptoServiceProvider rsa = Load(merKeyFile))
                {
                    byte[] sign = rsa.SignData(Encoding.GetEncoding("GBK").GetBytes(data), new SHA1CryptoServiceProvider());
                    return BitConverter.ToString(sign).Replace("-", "");
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>Checks the gateway's signature over the reply fields; "0" when it holds.</summary>
        public string check(string merId, string ordId, string amount, string curyId, string transDate, string transType, string status, string chkValue)
        {
            try
            {
                string plain = merId + ordId + amount + curyId + transDate + transType + status;
                byte[] sign = new byte[chkValue.Length / 2];
                for (int i = 0; i < sign.Length; i++) sign[i] = Convert.ToByte(chkValue.Substring(i * 2, 2), 16);
                using (RSACryptoServiceProvider rsa = Load(pubKeyFile))
                {
                    return rsa.VerifyData(Encoding.GetEncoding("GBK").GetBytes(plain), new SHA1CryptoServiceProvider(), sign) ? "0" : "-1";
                }
            }
            catch (Exception)
            {
                return "-1";
            }
        }

        private static RSACryptoServiceProvider Load(string file)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(File.ReadAllText(file));
            return rsa;
        }
    }
}
