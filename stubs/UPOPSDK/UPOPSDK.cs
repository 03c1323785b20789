// Stands in for UnionPay's UPOP 1.0 SDK (UPOPSDK): builds the request fields from the loaded
// configuration, signs them (MD5 over the fields sorted by name as k=v joined by '&', followed by
// '&' and the MD5 of the security key), and posts them to the configured gateway address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using UPOPSDK.Util;

namespace UPOPSDK.Util
{
    public class StrDictSerializable : Dictionary<string, string>
    {
    }
}

namespace UPOPSDK
{
    public static class UPOPSrv
    {
        public class ConfigInf
        {
            public string backPayURL;
            public string frontPayURL;
            public string queryURL;
            public string securityKey;
            public string signMethod;
            public StrDictSerializable payParamsPredef;
            public string[] payParams;
            public string[] payParamsNotEmpty;
            public string[] queryParams;
            public string[] merReservedParams;
        }

        internal static ConfigInf Conf = new ConfigInf();

        public static void LoadConf(ConfigInf conf)
        {
            Conf = conf;
        }

        internal static Encoding Charset
        {
            get
            {
                string cs;
                if (Conf.payParamsPredef != null && Conf.payParamsPredef.TryGetValue("charset", out cs) && !string.IsNullOrEmpty(cs))
                    return Encoding.GetEncoding(cs);
                return Encoding.UTF8;
            }
        }

        internal static string Md5(string s)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Charset.GetBytes(s))).Replace("-", "").ToLower();
        }

        /// <summary>Fields named in names, from args first and then the predefined ones, signed.</summary>
        internal static Dictionary<string, string> Build(Dictionary<string, string> args, string[] names)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (string name in names ?? new string[0])
            {
                string v;
                if (args.TryGetValue(name, out v) || (Conf.payParamsPredef != null && Conf.payParamsPredef.TryGetValue(name, out v)))
                    fields[name] = v ?? "";
                else
                    fields[name] = "";
            }
            List<string> reserved = new List<string>();
            foreach (string name in Conf.merReservedParams ?? new string[0])
            {
                string v;
                if (args.TryGetValue(name, out v) && !string.IsNullOrEmpty(v)) reserved.Add(name + "=" + v);
            }
            if (reserved.Count > 0) fields["merReserved"] = "{" + string.Join("&", reserved) + "}";
            fields["signMethod"] = string.IsNullOrEmpty(Conf.signMethod) ? "MD5" : Conf.signMethod;
            fields["signature"] = Sign(fields);
            return fields;
        }

        internal static string Sign(Dictionary<string, string> fields)
        {
            string plain = string.Join("&", fields.Keys.Where(k => k != "signature" && k != "signMethod")
                .OrderBy(k => k, StringComparer.Ordinal).Select(k => k + "=" + fields[k]));
            return Md5(plain + "&" + Md5(Conf.securityKey ?? ""));
        }

        internal static string Post(string url, Dictionary<string, string> fields)
        {
            Encoding enc = Charset;
            string body = string.Join("&", fields.Select(f => f.Key + "=" + HttpUtility.UrlEncode(f.Value, enc)));
            byte[] data = enc.GetBytes(body);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = data.Length;
            using (Stream s = request.GetRequestStream()) s.Write(data, 0, data.Length);
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), enc))
                return reader.ReadToEnd();
        }
    }

    public class FrontPaySrv
    {
        private readonly Dictionary<string, string> fields;

        public FrontPaySrv(Dictionary<string, string> args)
        {
            fields = UPOPSrv.Build(args, UPOPSrv.Conf.payParams);
        }

        /// <summary>An HTML page that posts the signed fields to the front pay address on load.</summary>
        public string CreateHtml()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<html><body onload=\"javascript:document.pay_form.submit();\">");
            sb.Append("<form id=\"pay_form\" name=\"pay_form\" action=\"" + HttpUtility.HtmlAttributeEncode(UPOPSrv.Conf.frontPayURL) + "\" method=\"post\">");
            foreach (KeyValuePair<string, string> f in fields)
                sb.Append("<input type=\"hidden\" name=\"" + f.Key + "\" value=\"" + HttpUtility.HtmlAttributeEncode(f.Value) + "\"/>");
            sb.Append("</form></body></html>");
            return sb.ToString();
        }
    }

    public class BackPaySrv
    {
        private readonly Dictionary<string, string> fields;

        public BackPaySrv(Dictionary<string, string> args)
        {
            fields = UPOPSrv.Build(args, UPOPSrv.Conf.payParams);
        }

        public SrvResponse Request()
        {
            return new SrvResponse(UPOPSrv.Post(UPOPSrv.Conf.backPayURL, fields));
        }
    }

    public class QuerySrv
    {
        private readonly Dictionary<string, string> fields;

        public QuerySrv(Dictionary<string, string> args)
        {
            fields = UPOPSrv.Build(args, UPOPSrv.Conf.queryParams);
        }

        public SrvResponse Request()
        {
            return new SrvResponse(UPOPSrv.Post(UPOPSrv.Conf.queryURL, fields));
        }
    }

    /// <summary>A gateway reply k=v&amp;k=v; a value in braces may itself hold '&amp;'.</summary>
    public class SrvResponse
    {
        public Dictionary<string, string> Fields = new Dictionary<string, string>();

        public SrvResponse(string text)
        {
            int depth = 0, start = 0;
            text = text ?? "";
            for (int i = 0; i <= text.Length; i++)
            {
                char c = i < text.Length ? text[i] : '&';
                if (c == '{') depth++;
                else if (c == '}') depth--;
                else if (c == '&' && depth == 0)
                {
                    string part = text.Substring(start, i - start);
                    int n = part.IndexOf('=');
                    if (n > 0) Fields[part.Substring(0, n)] = part.Substring(n + 1);
                    start = i + 1;
                }
            }
        }

        public string ResponseCode
        {
            get { return HasField("respCode") ? Fields["respCode"] : ""; }
        }

        public bool HasField(string name)
        {
            return Fields.ContainsKey(name);
        }
    }
}
