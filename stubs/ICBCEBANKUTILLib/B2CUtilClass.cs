// Stands in for ICBC's e-bank COM signing component ICBCEBANKUTILLib (B2CUtilClass): RSA-SHA1
// signatures in Base64. init(bankCert, merchantCert, merchantKey, password) loads the bank's
// certificate (to check notices), the merchant's certificate (returned by getCert) and the
// merchant's PKCS#12 key file; return codes are 0 for success.
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ICBCEBANKUTILLib
{
    public class B2CUtilClass
    {
        private X509Certificate2 bankCert, merCert, merKey;
        private int rc;

        public int init(string bankCertFile, string merCertFile, string merKeyFile, string password)
        {
            try
            {
                bankCert = new X509Certificate2(bankCertFile);
                merCert = new X509Certificate2(merCertFile);
                merKey = new X509Certificate2(merKeyFile, password, X509KeyStorageFlags.Exportable);
                return rc = 0;
            }
            catch (Exception)
            {
                return rc = -1;
            }
        }

        /// <summary>Base64 signature of the text's default-code-page bytes; "" on failure.</summary>
        public string signC(string text, int length)
        {
            try
            {
                RSACryptoServiceProvider key = new RSACryptoServiceProvider();
                key.ImportParameters(((RSA)merKey.PrivateKey).ExportParameters(true));
                rc = 0;
                return Convert.ToBase64String(key.SignData(Encoding.Default.GetBytes(text), new SHA1CryptoServiceProvider()));
            }
            catch (Exception)
            {
                rc = -2;
                return "";
            }
        }

        public int verifySignC(string text, int length, string sign, int signLength)
        {
            try
            {
                RSACryptoServiceProvider key = new RSACryptoServiceProvider();
                key.ImportParameters(((RSA)bankCert.PublicKey.Key).ExportParameters(false));
                return rc = key.VerifyData(Encoding.Default.GetBytes(text), new SHA1CryptoServiceProvider(), Convert.FromBase64String(sign)) ? 0 : -3;
            }
            catch (Exception)
            {
                return rc = -3;
            }
        }

        /// <summary>The merchant certificate in Base64 (DER).</summary>
        public string getCert(int which)
        {
            if (merCert == null) { rc = -4; return ""; }
            return Convert.ToBase64String(merCert.RawData);
        }

        public int getRC()
        {
            return rc;
        }
    }
}
