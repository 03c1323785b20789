/*
 * Checks a license whose file holds hex text that DES-decrypts to XML carrying an XML-DSig
 * Signature element, verified against an RSA public key stored as XML. CheckLisensce runs the
 * whole check itself and reports the outcome only through its return value and msg.
 * VerifySystemlist hands the check to DigitalSignature and, when it passes, maps that document's
 * systeminfo and projectInfo elements into SystemLicense objects holding nested StoreInfo and
 * Terminal lists. DESDecrypt is the shared decryption step for both paths.
 */
using CommonService.PubData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Web;
using System.Web.Security;
using System.Xml;

namespace CommonService.CommonProc
{
    public class CheckLisensceProc
    {
        /// <summary>
        /// Failures while reading the key, the license file, decryption, parsing or signature
        /// loading return false with a message in msg instead of throwing.
        /// </summary>
        public static bool CheckLisensce(string code, out string msg)
        {
            msg = "";
            System.IO.Stream fs = null;
            string xmlStr =string.Empty;
            string fileName= System.Reflection.Assembly.GetExecutingAssembly().Location;
            // The license path is derived from the folder of the executing assembly: for a
            // location ending in \bin\Svc.dll the file read is \bin\授权文件\License.alledex. This
            // needs at least one backslash in the location.
            fileName = fileName.Substring(0, fileName.LastIndexOf('\\'));
            fileName += "\\授权文件\\License.alledex";
            RSACryptoServiceProvider Rsa;

            //获得公钥并验证XML签名
            try
            {
                // The public key is read from a fixed absolute path in its own try block, so a
                // missing key file is reported with its exception message instead of as an invalid
                // license.
                StreamReader sR = new StreamReader(@"E:\桌面\各种日志\PubKey.xml");
                xmlStr = sR.ReadToEnd();
                sR.Close();
            }
            catch (Exception e) { msg = "公钥文件读取异常！" + e.Message; return false; }
            // These lines sit outside both try blocks, so key XML that FromXmlString cannot parse
            // throws out of the method instead of returning false.
            Rsa = new RSACryptoServiceProvider();
            Rsa.FromXmlString(xmlStr);
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                StreamReader sR = new StreamReader(fileName, System.Text.Encoding.UTF8);
                string str = sR.ReadToEnd().ToString();
                sR.Close();
                // An empty license file is pushed into the catch below and reported as an invalid
                // license.
                if (string.IsNullOrEmpty(str)) throw new Exception();
                // The file content is hex text; it is decrypted with a fixed key string before it
                // can be parsed as XML.
                string xmlStr2 =DESDecrypt(str, "alledex");
                xmlDoc.LoadXml(xmlStr2);
                SignedXml siXml = new SignedXml(xmlDoc);
                // Only the first Signature element in the XML-DSig namespace is used. If there is
                // none, the indexer yields null and LoadXml throws, which ends in the
                // invalid-license message.
                XmlNode node = xmlDoc.GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#")[0];
                siXml.LoadXml(node as XmlElement);
                // The signature is checked against the given RSA key only, so a license signed
                // with any other key fails here.
                if (siXml.CheckSignature(Rsa))
                {
                    msg = "验证通过！";
                    return true;
                }
                else
                {
                    msg = "验证失败！";
                    return false;
                }
            }
            catch (Exception)
            {
                // Every exception in the block maps to this one message, and the original cause is
                // dropped.
                msg = "授权文件无效！";
                return false;
            }
        }

        /// <summary>
        /// 签名校验
        /// </summary>
        public static List<SystemLicense> VerifySystemlist(string systemId = "301")
        {
            var ds = new DigitalSignature();
            string keyFile = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // The key file is resolved from the process working directory, as is the license path
            // inside Verify, so both depend on where the process was started.
            keyFile = System.IO.Directory.GetCurrentDirectory()+"\\授权文件\\PubKey.xml";
            // Verify throws when a file is missing or the license cannot be decrypted or parsed;
            // those exceptions reach the caller. Only a signature mismatch returns false, which
            // gives an empty list.
            bool isOver=ds.Verify(keyFile);
            var systemLicenses =new List<SystemLicense>();
            if (isOver)
            {
                // Tag names are matched case-sensitively anywhere in the document, at any depth.
                XmlNodeList systemNodeList = ds.GetElements("systeminfo");
                XmlNodeList projectNodeList = ds.GetElements("projectInfo");
                foreach (XmlNode systemNode in systemNodeList)
                {
                    var systemLicense = new SystemLicense();
                    systemLicense.Id = systemNode.SelectSingleNode("id")?.InnerText;
                    // With the default "301", only systeminfo elements whose id child is exactly
                    // "301" are kept; passing null or "" keeps every one.
                    if (!string.IsNullOrEmpty(systemId) && systemId!= systemLicense.Id)
                    {
                        continue;
                    }
                    systemLicense.Name = systemNode.SelectSingleNode("name")?.InnerText;
                    systemLicense.Version = systemNode.SelectSingleNode("version")?.InnerText;
                    systemLicense.Expires = systemNode.SelectSingleNode("expires")?.InnerText;
                    XmlNode storeInfos = systemNode.SelectSingleNode("storelist");
                    if (storeInfos != null)
                    {
                        if (storeInfos.HasChildNodes)
                        {
                            // Every child node of storelist becomes a StoreInfo whatever its name,
                            // and a missing child element leaves the matching field null.
                            foreach (XmlNode storeInfo in storeInfos.ChildNodes)
                            {
                                var store = new StoreInfo();
                                store.storeNo = storeInfo.SelectSingleNode("storeno")?.InnerText;
                                store.storeName = storeInfo.SelectSingleNode("storename")?.InnerText;
                                store.storeExpires = storeInfo.SelectSingleNode("storeexpires")?.InnerText;
                                XmlNode terminalInfos = storeInfo.SelectSingleNode("terminallist");
                                if (terminalInfos != null)
                                {
                                    if (terminalInfos.HasChildNodes)
                                    {
                                        foreach (XmlNode terminalInfo in terminalInfos.ChildNodes)
                                        {
                                            var terminal = new Terminal();
                                            terminal.type = terminalInfo.SelectSingleNode("type")?.InnerText;
                                            terminal.sn = terminalInfo.SelectSingleNode("sn")?.InnerText;
                                            terminal.expires = terminalInfo.SelectSingleNode("expires")?.InnerText;
                                            terminal.funcs = terminalInfo.SelectSingleNode("funcs")?.InnerText;
                                            store.terminalList.Add(terminal);
                                        }
                                    }
                                }
                                systemLicense.StoreInfoList.Add(store);
                            }
                        }
                    }
                    systemLicenses.Add(systemLicense);
                    // The first projectInfo element in the document is copied onto each kept
                    // SystemLicense, so all of them carry the same project values. IsWaterMark is
                    // true only for the exact text "true"; "True" gives false.
                    if (projectNodeList!=null&& projectNodeList.Count>0)
                    { 
                        systemLicense.projectInfo = new ProjectInfo {
                            CustomName= projectNodeList[0].SelectSingleNode("customName")?.InnerText,
                            Hth= projectNodeList[0].SelectSingleNode("Hth")?.InnerText,
                            IsWaterMark="true".Equals( projectNodeList[0].SelectSingleNode("IsWaterMark")?.InnerText),
                            ProjectCode= projectNodeList[0].SelectSingleNode("ProjectCode")?.InnerText,
                            ProjectName= projectNodeList[0].SelectSingleNode("ProjectName")?.InnerText,
                        };
                    }
                }
            }
            // The list is empty when the signature fails or no systeminfo matches systemId.
            return systemLicenses;
        }

        /// <summary>
        /// DES解密
        /// </summary>
        public static string DESDecrypt(string Text, string sKey)
        {
            DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
            int len;
            // Text is read as hex, two characters per byte: "0AFF" becomes {0x0A, 0xFF}. An odd
            // trailing character is ignored, and a non-hex pair throws FormatException.
            len = Text.Length / 2;
            byte[] inputByteArray = new byte[len];
            int x, i;
            for (x = 0; x < len; x++)
            {
                i = Convert.ToInt32(Text.Substring(x * 2, 2), 16);
                inputByteArray[x] = (byte)i;
            }
            // Key and IV are both the first 8 characters of the uppercase hex MD5 of sKey, taken
            // as ASCII bytes, which gives the 8 bytes DES needs.
            DES.Key = System.Text.ASCIIEncoding.ASCII.GetBytes(FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            DES.IV = System.Text.ASCIIEncoding.ASCII.GetBytes(FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            CryptoStream cs = new CryptoStream(ms, DES.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // FlushFinalBlock decrypts the last block and strips padding. It throws
            // CryptographicException when the padding is invalid, for example when the key or the
            // input is wrong.
            cs.FlushFinalBlock();
            // Encoding.Default is the machine's ANSI code page on .NET Framework, so non-ASCII
            // text in the license decodes according to that setting.
            return System.Text.Encoding.Default.GetString(ms.ToArray());
        }

        /// <summary>
        /// Filled by VerifySystemlist. projectInfo stays null when the document has no projectInfo
        /// element.
        /// </summary>
        [Serializable]
        public class SystemLicense
        {
            string id;
            string name;
            string version;
            string expires;
            public string Id
            {
                get { return id; }
                set { id = value; }
            }
            public string Name
            {
                get { return name; }
                set { name = value; }
            }
            public string Version
            {
                get { return version; }
                set { version = value; }
            }
            public string Expires
            {
                get { return expires; }
                set { expires = value; }
            }
            /// <summary>
            /// 项目信息
            /// </summary>
            public ProjectInfo projectInfo { get; set; }
            /// <summary>
            /// Created empty so that VerifySystemlist can add stores without a null check.
            /// </summary>
            List<StoreInfo> storeInfoList = new List<StoreInfo>();
            public List<StoreInfo> StoreInfoList
            {
                get { return storeInfoList; }
                set { storeInfoList = value; }
            }
        }
        [Serializable]
        public class ProjectInfo
        {
           public string ProjectName { get; set; }
           public string ProjectCode { get; set; }
           public string CustomName { get; set; }
           public string Hth { get; set; }
            /// <summary>
            /// 是否需要展示项目水印
            /// </summary>
           public bool IsWaterMark { get; set; }
        }
        /// <summary>
        /// VerifySystemlist fills only storeNo, storeName, storeExpires and terminalList from the
        /// license XML; the other fields stay null there.
        /// </summary>
        [Serializable]
        public class StoreInfo
        {
            public string storeNo;
            public string storeName;
            public string storeExpires;
            List<Terminal> _terminalList = new List<Terminal>();
            public List<Terminal> terminalList
            {
                get { return _terminalList; }
                set { _terminalList = value; }
            }
            public string fdlxdm;
            public string srvid_hs;
            public string wlzxbh;
            public string ytId;
            public string fddm;
            public string storeAddress;
            public string contactPerson;
            public string contactNumber;
        }
        /// <summary>
        /// Each field takes the text of the matching child element of a terminallist entry; funcs
        /// keeps that text unparsed.
        /// </summary>
        [Serializable]
        public class Terminal
        {
            public string type;
            public string sn;
            public string expires;
            public string funcs;
        }
    }
}
