// Stands in for ChinaPay's 2016 gateway security SDK chinapaysecure (SecssUtil): the fields are
// sorted by name, joined as k=v with '&' (Signature left out), signed RSA-SHA512 with the merchant
// PKCS#12 key and Base64-encoded; replies are checked the same way with the gateway certificate.
// init(dir) reads dir/security.properties: sign.file, sign.file.password, verify.file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace chinapaysecure
{
    public class SecssUtil
    {
        private string signFile, signPassword, verifyFile;
        private string errCode = "00", errMsg = "", signValue;

        public bool init(string configDir)
        {
            try
            {
                Dictionary<string, string> p = new Dictionary<string, string>();
                foreach (string line in File.ReadAllLines(Path.Combine(configDir, "security.properties")))
                {
                    int n = line.IndexOf('=');
                    if (n > 0 && !line.TrimStart().StartsWith("#")) p[line.Substring(0, n).Trim()] = line.Substring(n + 1).Trim();
                }
                p.TryGetValue("sign.file", out signFile);
                p.TryGetValue("sign.file.password", out signPassword);
                p.TryGetValue("verify.file", out verifyFile);
                return Ok();
            }
            catch (Exception ex)
            {
                return Fail("01", ex.Message);
            }
        }

        public void sign(Hashtable fields)
        {
            try
            {
                X509Certificate2 cert = new X509Certificate2(signFile, signPassword, X509KeyStorageFlags.Exportable);
                RSACryptoServiceProvider key = new RSACryptoServiceProvider();
                key.ImportParameters(((RSA)cert.PrivateKey).ExportParameters(true));
                signValue = Convert.ToBase64String(key.SignData(Encoding.UTF8.GetBytes(Plain(fields)), "SHA512"));
                Ok();
            }
            catch (Exception ex)
            {
                signValue = null;
                Fail("02", ex.Message);
            }
        }

        public void verify(Hashtable fields)
        {
            try
            {
                if (fields["Signature"] == null) { Fail("03", "no Signature"); return; }
                byte[] sig = Convert.FromBase64String(fields["Signature"].ToString());
                X509Certificate2 cert = new X509Certificate2(verifyFile);
                RSACryptoServiceProvider key = new RSACryptoServiceProvider();
                key.ImportParameters(((RSA)cert.PublicKey.Key).ExportParameters(false));
                if (key.VerifyData(Encoding.UTF8.GetBytes(Plain(fields)), "SHA512", sig)) Ok();
                else Fail("04", "signature does not match");
            }
            catch (Exception ex)
            {
                Fail("03", ex.Message);
            }
        }

        public string getSign() { return signValue; }
        public string getErrCode() { return errCode; }
        public string getErrMsg() { return errMsg; }

        private static string Plain(Hashtable fields)
        {
            return string.Join("&", fields.Keys.Cast<object>().Select(k => k.ToString())
                .Where(k => k != "Signature").OrderBy(k => k, StringComparer.Ordinal)
                .Select(k => k + "=" + Convert.ToString(fields[k])));
        }

        private bool Ok() { errCode = "00"; errMsg = ""; return true; }
        private bool Fail(string code, string msg) { errCode = code; errMsg = msg; return false; }
    }
}
