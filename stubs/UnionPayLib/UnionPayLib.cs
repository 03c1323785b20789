// Stands in for UnionPay's full-channel (acp 5.0) SDK UnionPayLib: certId is the decimal serial
// number of the signing certificate; the signature is Base64 of RSA-SHA1 over the lower-case hex
// SHA-1 of the fields sorted by name as k=v joined by '&' (signature left out); replies are checked
// with the certificate in the validate folder whose serial number equals their certId.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;

namespace UnionPayLib
{
    public static class CertUtil
    {
        public static string GetSignCertId(string certPath, string certPwd)
        {
            return SerialOf(new X509Certificate2(certPath, certPwd, X509KeyStorageFlags.Exportable));
        }

        internal static string SerialOf(X509Certificate2 cert)
        {
            byte[] big = cert.GetSerialNumber();   // little-endian
            byte[] unsigned = big.Concat(new byte[] { 0 }).ToArray();
            return new BigInteger(unsigned).ToString();
        }
    }

    public static class SDKUtil
    {
        public static bool Sign(Dictionary<string, string> data, string certPath, string certPwd, Encoding encoding)
        {
            X509Certificate2 cert = new X509Certificate2(certPath, certPwd, X509KeyStorageFlags.Exportable);
            RSACryptoServiceProvider key = new RSACryptoServiceProvider();
            key.ImportParameters(((RSA)cert.PrivateKey).ExportParameters(true));
            data.Remove("signature");
            byte[] digest = encoding.GetBytes(Sha1Hex(Plain(data), encoding));
            data["signature"] = Convert.ToBase64String(key.SignData(digest, new SHA1CryptoServiceProvider()));
            return true;
        }

        public static bool Validate(Dictionary<string, string> data, string validateCertDir, Encoding encoding)
        {
            string sign, certId;
            if (!data.TryGetValue("signature", out sign) || !data.TryGetValue("certId", out certId)) return false;
            foreach (string file in Directory.GetFiles(validateCertDir, "*.cer"))
            {
                X509Certificate2 cert = new X509Certificate2(file);
                if (CertUtil.SerialOf(cert) != certId) continue;
                Dictionary<string, string> rest = data.Where(d => d.Key != "signature").ToDictionary(d => d.Key, d => d.Value);
                byte[] digest = encoding.GetBytes(Sha1Hex(Plain(rest), encoding));
                RSACryptoServiceProvider key = new RSACryptoServiceProvider();
                key.ImportParameters(((RSA)cert.PublicKey.Key).ExportParameters(false));
                try { return key.VerifyData(digest, new SHA1CryptoServiceProvider(), Convert.FromBase64String(sign)); }
                catch (FormatException) { return false; }
            }
            return false;
        }

        /// <summary>An HTML page that posts the fields to url on load.</summary>
        public static string CreateAutoSubmitForm(string url, Dictionary<string, string> data, Encoding encoding)
        {
            StringBuilder html = new StringBuilder();
            html.Append("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=" + encoding.WebName + "\"/></head>");
            html.Append("<body onload=\"javascript:document.pay_form.submit();\">");
            html.Append("<form id=\"pay_form\" name=\"pay_form\" action=\"" + HttpUtility.HtmlAttributeEncode(url) + "\" method=\"post\">");
            foreach (KeyValuePair<string, string> d in data)
                html.Append("<input type=\"hidden\" name=\"" + d.Key + "\" id=\"" + d.Key + "\" value=\"" + HttpUtility.HtmlAttributeEncode(d.Value) + "\"/>");
            html.Append("</form></body></html>");
            return html.ToString();
        }

        /// <summary>Parses k=v&amp;k=v; a value in braces may itself hold '&amp;'.</summary>
        public static Dictionary<string, string> CoverstringToDictionary(string text)
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            text = text ?? "";
            int depth = 0, start = 0;
            for (int i = 0; i <= text.Length; i++)
            {
                char c = i < text.Length ? text[i] : '&';
                if (c == '{' || c == '[') depth++;
                else if (c == '}' || c == ']') depth--;
                else if (c == '&' && depth == 0)
                {
                    string part = text.Substring(start, i - start);
                    int n = part.IndexOf('=');
                    if (n > 0) map[part.Substring(0, n)] = part.Substring(n + 1);
                    start = i + 1;
                }
            }
            return map;
        }

        internal static string Plain(Dictionary<string, string> data)
        {
            return string.Join("&", data.Keys.OrderBy(k => k, StringComparer.Ordinal).Select(k => k + "=" + data[k]));
        }

        internal static string Sha1Hex(string s, Encoding encoding)
        {
            using (SHA1 sha1 = SHA1.Create())
                return BitConverter.ToString(sha1.ComputeHash(encoding.GetBytes(s))).Replace("-", "").ToLower();
        }
    }

    /// <summary>Posts form fields to the address it was made with.</summary>
    public class HttpClient
    {
        private readonly string url;

        public string Result { get; private set; }

        public HttpClient(string url)
        {
            this.url = url;
        }

        /// <summary>Returns the HTTP status code; Result holds the reply body.</summary>
        public int Send(Dictionary<string, string> data, Encoding encoding)
        {
            byte[] body = encoding.GetBytes(string.Join("&", data.Select(d => d.Key + "=" + HttpUtility.UrlEncode(d.Value, encoding))));
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded;charset=" + encoding.WebName;
            request.ContentLength = body.Length;
            HttpWebResponse response;
            try
            {
                using (Stream s = request.GetRequestStream()) s.Write(body, 0, body.Length);
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                response = ex.Response as HttpWebResponse;
                if (response == null) { Result = ex.Message; return 0; }
            }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding))
            {
                Result = reader.ReadToEnd();
                return (int)response.StatusCode;
            }
        }
    }
}
