/*
 * Hashing, request signing and symmetric cipher helpers that share no state. Both MD5 entry points
 * go through Md5Hex: GetMD5 upper-cases the digest and SignMd5 returns it lowercase. GetSignStr
 * builds a canonical string from request fields and hashes it with GetMD5. Both DES methods end in
 * DesDecryptBytes, and both AES methods take their cipher setup from CreateAes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using CommonService.PubData;
using CommonService.Utils.Common;

namespace CommonService.Utils.Crypto
{
    /// <summary>
    /// 加密、签名工具
    /// </summary>
    public static class EncryptUtils
    {
        /// <summary>
        /// MD5，返回大写十六进制
        /// </summary>
        public static string GetMD5(string source, string charset)
        {
            return Md5Hex(Encoding.GetEncoding(charset), source).ToUpper();
        }

        /// <summary>
        /// MD5 签名，返回小写十六进制
        /// </summary>
        public static string SignMd5(Encoding encoding, string source)
        {
            return Md5Hex(encoding, source);
        }

        private static string Md5Hex(Encoding encoding, string source)
        {
            using (MD5 md5 = MD5.Create())
            {
                // A null source hashes as the empty string instead of throwing.
                byte[] hash = md5.ComputeHash(encoding.GetBytes(source ?? ""));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                {
                    // x2 writes each byte as two lowercase hex digits, so byte 10 becomes 0a and
                    // the 16-byte hash becomes 32 characters.
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// 请求参数签名：sys_key、timestamp、format、version、Params_json（及非空的 token、companyCode、m_authid）
        /// 按名称排序后名值相连，前后加 secretkey，取 MD5（大写）。与服务端 BaseController 的校验一致。
        /// </summary>
        public static string GetSignStr(BaseParamInfo paramInfo)
        {
            if (paramInfo == null)
                return string.Empty;
            // The five fixed fields are always added, even when null. Optional fields are added
            // only when non-empty, so an empty token leaves the name token out of the string
            // entirely.
            Dictionary<string, object> dicParam = new Dictionary<string, object>();
            dicParam.Add("sys_key", paramInfo.sys_key);
            dicParam.Add("timestamp", paramInfo.timestamp);
            dicParam.Add("format", paramInfo.format);
            dicParam.Add("version", paramInfo.version);
            dicParam.Add("Params_json", paramInfo.Params_json);
            if (!string.IsNullOrEmpty(paramInfo.token))
                dicParam.Add("token", paramInfo.token);
            if (!string.IsNullOrEmpty(paramInfo.companyCode))
                dicParam.Add("companyCode", paramInfo.companyCode);
            if (!string.IsNullOrEmpty(paramInfo.m_authid))
                dicParam.Add("m_authid", paramInfo.m_authid);
            string resultStr = "";
            // Names and values are joined with no separator in key order, e.g. format=json and
            // sys_key=abc give formatjsonsys_keyabc.
            foreach (var item in dicParam.OrderBy(d => d.Key))
            {
                // Non-string values are serialized as compact JSON. Strings are appended as they
                // are, and a null value appends only its name.
                if (item.Value != null && item.Value.GetType() != typeof(string))
                    resultStr += item.Key + JsonHelper.ToJson(item.Value, 0);
                else
                    resultStr += item.Key + item.Value;
            }
            if (!string.IsNullOrEmpty(paramInfo.secretkey))
                resultStr = paramInfo.secretkey + resultStr + paramInfo.secretkey;
            return GetMD5(resultStr, "UTF-8");
        }

        /// <summary>
        /// DES 解密（CBC，密钥与向量取 key 的前8字节），密文为 base64
        /// </summary>
        public static string DesDecrypt(string source, string key)
        {
            return Encoding.UTF8.GetString(DesDecryptBytes(Convert.FromBase64String(source), key));
        }

        /// <summary>
        /// CRM 会员二维码（64位十六进制密文）按 key 做 DES 解密，得到“卡号,校验码”串
        /// </summary>
        public static string DesEncryptCrmEwm(string key, string source)
        {
            // Each pair of hex characters becomes one byte, so 64 characters give 32 bytes. A
            // non-hex pair throws.
            byte[] data = new byte[source.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = Convert.ToByte(source.Substring(i * 2, 2), 16);
            }
            return Encoding.UTF8.GetString(DesDecryptBytes(data, key)).TrimEnd('\0');
        }

        private static byte[] DesDecryptBytes(byte[] data, string key)
        {
            // A key shorter than 8 characters is padded with spaces, and a longer one is cut to 8.
            // Any non-ASCII character makes the UTF-8 bytes longer than 8, which the DES key
            // setter rejects.
            byte[] keyBytes = Encoding.UTF8.GetBytes(key.PadRight(8).Substring(0, 8));
            using (DES des = DES.Create())
            {
                des.Key = keyBytes;
                // The same 8 bytes serve as both key and IV.
                des.IV = keyBytes;
                return des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length);
            }
        }

        /// <summary>
        /// AES 加密（CBC，PKCS7），返回 base64
        /// </summary>
        public static string AESEncrypt(string source, string key, string iv)
        {
            byte[] data = Encoding.UTF8.GetBytes(source);
            using (Aes aes = CreateAes(key, iv))
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
        }

        /// <summary>
        /// AES 解密（CBC，PKCS7），密文为 base64
        /// </summary>
        public static string AESDecrypt(string source, string key, string iv)
        {
            byte[] data = Convert.FromBase64String(source);
            using (Aes aes = CreateAes(key, iv))
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
        }

        private static Aes CreateAes(string key, string iv)
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            // Key and IV are the raw UTF-8 bytes of the text. The key must encode to 16, 24 or 32
            // bytes and the iv to exactly 16, or the setters throw.
            aes.Key = Encoding.UTF8.GetBytes(key);
            aes.IV = Encoding.UTF8.GetBytes(iv);
            return aes;
        }
    }
}
