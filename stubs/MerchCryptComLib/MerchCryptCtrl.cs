// Stands in for CMBC's merchant crypto COM component MerchCryptComLib (MerchCryptCtrl): reads
// certificate files into Base64, seals text for the bank (CMS enveloped data to the bank's
// certificate, Base64) and opens the bank's sealed replies with the merchant's PKCS#12 key.
// retCode is 0 for success.
using System;
using System.IO;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace MerchCryptComLib
{
    public interface IMerchCryptCtrl
    {
        int retCode { get; }
        string cert { get; }
        string EnveData { get; }
        string DecrData { get; }
        void readcert(string path);
        void EnvelopData(string data, string peerCert, string ownCert, string password);
        void DecryptData(string data, string peerCert, string ownCert, string password);
    }

    public class MerchCryptCtrl : IMerchCryptCtrl
    {
        public int retCode { get; private set; }
        public string cert { get; private set; }
        public string EnveData { get; private set; }
        public string DecrData { get; private set; }

        public void readcert(string path)
        {
            try
            {
                cert = Convert.ToBase64String(File.ReadAllBytes(path));
                retCode = 0;
            }
            catch (Exception)
            {
                cert = null;
                retCode = -1;
            }
        }

        public void EnvelopData(string data, string peerCert, string ownCert, string password)
        {
            try
            {
                X509Certificate2 peer = new X509Certificate2(Convert.FromBase64String(peerCert));
                EnvelopedCms cms = new EnvelopedCms(new ContentInfo(Encoding.UTF8.GetBytes(data)));
                cms.Encrypt(new CmsRecipient(peer));
                EnveData = Convert.ToBase64String(cms.Encode());
                retCode = 0;
            }
            catch (Exception)
            {
                EnveData = null;
                retCode = -2;
            }
        }

        public void DecryptData(string data, string peerCert, string ownCert, string password)
        {
            try
            {
                X509Certificate2 own = new X509Certificate2(Convert.FromBase64String(ownCert), password, X509KeyStorageFlags.Exportable);
                EnvelopedCms cms = new EnvelopedCms();
                cms.Decode(Convert.FromBase64String(data));
                cms.Decrypt(new X509Certificate2Collection(own));
                DecrData = Encoding.UTF8.GetString(cms.ContentInfo.Content);
                retCode = 0;
            }
            catch (Exception)
            {
                DecrData = null;
                retCode = -3;
            }
        }
    }
}
