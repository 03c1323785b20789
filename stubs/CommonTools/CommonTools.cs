// Stand-in for the BestPay (翼支付) SDK helpers (namespace CommonTools): SHA256withRSA signing with the merchant's
// PKCS#12 certificate, checking with a certificate's public key, and posting JSON to the URL given.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace CommonTools
{
    public class SHA256WithRSA
    {
        /// <summary>用证书(.pfx/.p12)私钥做 SHA256withRSA 签名, 返回 Base64</summary>
        public string Sign(string data, string certificatePath, string password)
        {
            X509Certificate2 cert = new X509Certificate2(certificatePath, password, X509KeyStorageFlags.Exportable);
            using (RSA rsa = cert.GetRSAPrivateKey())
            {
                byte[] sign = rsa.SignData(Encoding.UTF8.GetBytes(data), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                return Convert.ToBase64String(sign);
            }
        }

        /// <summary>用证书(.cer)公钥验 SHA256withRSA 签名</summary>
        public bool Verify(string data, string sign, string certificatePath)
        {
            try
            {
                X509Certificate2 cert = new X509Certificate2(certificatePath);
                using (RSA rsa = cert.GetRSAPublicKey())
                {
                    return rsa.VerifyData(Encoding.UTF8.GetBytes(data), Convert.FromBase64String(sign), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch
            {
                return false;
            }
        }
    }

    public class HttpHelper
    {
        /// <summary>POST JSON 到 url, 返回应答内容</summary>
        public static string GetPage(string url, string postData)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            req.ContentType = "application/json;charset=UTF-8";
            byte[] data = Encoding.UTF8.GetBytes(postData);
            req.ContentLength = data.Length;
            using (Stream s = req.GetRequestStream())
            {
                s.Write(data, 0, data.Length);
            }
            using (HttpWebResponse rsp = (HttpWebResponse)req.GetResponse())
            using (StreamReader reader = new StreamReader(rsp.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
