// Stand-in for the swiftpass (威富通) SDK: swiftpass.utils helpers (random nonce, parameters as XML, MD5).
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Security;
using System.Text;

namespace swiftpass.utils
{
    public class Utils
    {
        /// <summary>32 位随机串</summary>
        public static string random()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>参数转为 &lt;xml&gt;&lt;key&gt;&lt;![CDATA[value]]&gt;&lt;/key&gt;...&lt;/xml&gt;</summary>
        public static string toXml(Hashtable _params)
        {
            StringBuilder sb = new StringBuilder("<xml>");
            foreach (DictionaryEntry de in _params)
            {
                string key = de.Key.ToString();
                sb.Append("<").Append(key).Append("><![CDATA[").Append(de.Value == null ? "" : de.Value.ToString())
                  .Append("]]></").Append(key).Append(">");
            }
            return sb.Append("</xml>").ToString();
        }
    }

    public class Utils1
    {
        public static string random()
        {
            return Utils.random();
        }

        public static string toXml(Hashtable _params)
        {
            return Utils.toXml(_params);
        }

        /// <summary>参数转为 &lt;xml&gt;&lt;key&gt;value&lt;/key&gt;...&lt;/xml&gt;, 值按 XML 转义, 不用 CDATA</summary>
        public static string toXml1(Hashtable _params)
        {
            StringBuilder sb = new StringBuilder("<xml>");
            foreach (DictionaryEntry de in _params)
            {
                string key = de.Key.ToString();
                sb.Append("<").Append(key).Append(">").Append(SecurityElement.Escape(de.Value == null ? "" : de.Value.ToString()))
                  .Append("</").Append(key).Append(">");
            }
            return sb.Append("</xml>").ToString();
        }
    }

    public class MD5Util
    {
        /// <summary>MD5, 大写十六进制</summary>
        public static string GetMD5(string encypStr, string charset)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.GetEncoding(charset).GetBytes(encypStr));
                StringBuilder sb = new StringBuilder(32);
                foreach (byte b in hash) sb.Append(b.ToString("X2"));
                return sb.ToString();
            }
        }
    }
}
