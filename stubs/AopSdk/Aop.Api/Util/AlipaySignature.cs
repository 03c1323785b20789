// Stand-in for the Alipay open platform SDK (Aop.Api.Util): RSA (SHA1withRSA) / RSA2 (SHA256withRSA) signing and
// checking over the sorted "key=value&..." string of the parameters, keys given as PEM text or base64 (PKCS#8 or
// PKCS#1 private keys, X.509 public keys) or, with keyFromFile, as the path of such a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace Aop.Api.Util
{
    /// <summary>
    /// Unlike the SDK's AlipaySignature, this stub has no encrypt, decrypt or combined
    /// sign-and-encrypt helpers; it only builds the sign string, signs and checks signatures.
    /// </summary>
    public class AlipaySignature
    {
        /// <summary>待签名串: 按参数名(ordinal)排序, 跳过空参数名和空值, 以 key=value 用 &amp; 连接</summary>
        public static string GetSignContent(IDictionary<string, string> parameters)
        {
            StringBuilder query = new StringBuilder();
            foreach (KeyValuePair<string, string> kv in parameters.OrderBy(p => p.Key, StringComparer.Ordinal))
            {
                if (!string.IsNullOrEmpty(kv.Key) && !string.IsNullOrEmpty(kv.Value))
                {
                    query.Append(kv.Key).Append("=").Append(kv.Value).Append("&");
                }
            }
            return query.ToString().TrimEnd('&');
        }

        public static string RSASign(IDictionary<string, string> parameters, string privateKeyPem, string charset, string signType)
        {
            return RSASignCharSet(GetSignContent(parameters), privateKeyPem, charset, false, signType);
        }

        public static string RSASign(IDictionary<string, string> parameters, string privateKeyPem, string charset, bool keyFromFile, string signType)
        {
            return RSASignCharSet(GetSignContent(parameters), privateKeyPem, charset, keyFromFile, signType);
        }

        public static string RSASign(string data, string privateKeyPem, string charset, string signType, bool keyFromFile)
        {
            return RSASignCharSet(data, privateKeyPem, charset, keyFromFile, signType);
        }

        public static string RSASignCharSet(string data, string privateKeyPem, string charset, bool keyFromFile, string signType)
        {
            try
            {
                ISigner signer = SignerUtilities.GetSigner(Algorithm(signType));
                signer.Init(true, LoadPrivateKey(ReadKey(privateKeyPem, keyFromFile)));
                byte[] bytes = GetEncoding(charset).GetBytes(data);
                signer.BlockUpdate(bytes, 0, bytes.Length);
                return Convert.ToBase64String(signer.GenerateSignature());
            }
            catch (Exception ex)
            {
                throw new AopException("您使用的私钥格式错误，请检查RSA私钥配置" + ",charset = " + charset, ex);
            }
        }

        public static bool RSACheckContent(string signContent, string sign, string publicKeyPem, string charset, string signType)
        {
            return RSACheckContent(signContent, sign, publicKeyPem, charset, signType, false);
        }

        public static bool RSACheckContent(string signContent, string sign, string publicKeyPem, string charset, string signType, bool keyFromFile)
        {
            try
            {
                ISigner signer = SignerUtilities.GetSigner(Algorithm(signType));
                string key = ReadKey(publicKeyPem, keyFromFile);
                signer.Init(false, PublicKeyFactory.CreateKey(Convert.FromBase64String(key)));
                byte[] bytes = GetEncoding(charset).GetBytes(signContent);
                signer.BlockUpdate(bytes, 0, bytes.Length);
                return signer.VerifySignature(Convert.FromBase64String(sign));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>异步通知验签: 去掉 sign 和 sign_type 后验签</summary>
        public static bool RSACheckV1(IDictionary<string, string> parameters, string publicKeyPem, string charset, string signType, bool keyFromFile)
        {
            string sign = parameters.ContainsKey("sign") ? parameters["sign"] : null;
            IDictionary<string, string> rest = new Dictionary<string, string>(parameters);
            rest.Remove("sign");
            rest.Remove("sign_type");
            return RSACheckContent(GetSignContent(rest), sign, publicKeyPem, charset, signType, keyFromFile);
        }

        public static bool RSACheckV1(IDictionary<string, string> parameters, string publicKeyPem, string charset)
        {
            return RSACheckV1(parameters, publicKeyPem, charset, "RSA", false);
        }

        /// <summary>验签: 只去掉 sign 后验签</summary>
        public static bool RSACheckV2(IDictionary<string, string> parameters, string publicKeyPem, string charset, string signType, bool keyFromFile)
        {
            string sign = parameters.ContainsKey("sign") ? parameters["sign"] : null;
            IDictionary<string, string> rest = new Dictionary<string, string>(parameters);
            rest.Remove("sign");
            return RSACheckContent(GetSignContent(rest), sign, publicKeyPem, charset, signType, keyFromFile);
        }

        private static string Algorithm(string signType)
        {
            return "RSA2".Equals(signType, StringComparison.OrdinalIgnoreCase) ? "SHA256WithRSA" : "SHA1WithRSA";
        }

        internal static Encoding GetEncoding(string charset)
        {
            return string.IsNullOrEmpty(charset) ? Encoding.UTF8 : Encoding.GetEncoding(charset);
        }

        // keyFromFile: 密钥是文件路径; 该路径不存在时按密钥内容处理
        private static string ReadKey(string key, bool keyFromFile)
        {
            if (keyFromFile && File.Exists(key))
            {
                key = File.ReadAllText(key);
            }
            StringBuilder sb = new StringBuilder();
            foreach (string line in (key ?? "").Split('\n'))
            {
                if (!line.StartsWith("-----"))
                {
                    sb.Append(line.Trim());
                }
            }
            return sb.ToString();
        }

        private static AsymmetricKeyParameter LoadPrivateKey(string base64)
        {
            byte[] der = Convert.FromBase64String(base64);
            try
            {
                return PrivateKeyFactory.CreateKey(der);
            }
            catch (Exception)
            {
                // PKCS#1 RSAPrivateKey
                RsaPrivateKeyStructure k = RsaPrivateKeyStructure.GetInstance(Asn1Object.FromByteArray(der));
                return new RsaPrivateCrtKeyParameters(k.Modulus, k.PublicExponent, k.PrivateExponent,
                    k.Prime1, k.Prime2, k.Exponent1, k.Exponent2, k.Coefficient);
            }
        }
    }
}
