/*
 * Verifies the license file in the process working directory and keeps its decrypted XML so
 * callers can query it afterwards. Verify must run first because it fills _xmlDoc, and until then
 * GetElements returns null. Read, decrypt and parse failures come out as exceptions, and a false
 * return means only a signature mismatch.
 */
using CommonService.PubData;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace CommonService.CommonProc
{
    public class DigitalSignature
    {
        XmlDocument _xmlDoc = null;
        private string _rMsg;
       
        /// <summary>
        /// 验证签名
        /// </summary>
        /// <param name="keyFile">公钥文件路径</param>
        /// <returns></returns>
        public bool Verify(string keyFile)
        {
            bool opResult = false;
            System.IO.Stream fs = null;
            string xmlStr = string.Empty;
            string filePath = System.IO.Directory.GetCurrentDirectory() + "\\授权文件\\License.alledex";

            // A missing license file makes this constructor throw, and nothing in Verify catches
            // that.
            System.IO.StreamReader sR = new System.IO.StreamReader(filePath, System.Text.Encoding.UTF8);
            String signxml = sR.ReadToEnd().ToString();
            sR.Close();
            if (string.IsNullOrEmpty(signxml))
            {
                // An empty license file throws an exception without a message; the reason is kept
                // only in _rMsg.
                _rMsg = "未找到授权文件！";
                throw new Exception();
            }
            RSACryptoServiceProvider Rsa;
            try
            {
                System.IO.StreamReader sR1 = new System.IO.StreamReader(keyFile);
                xmlStr = sR1.ReadToEnd();
                sR1.Close();
            }
            catch (Exception e)
            {
                _rMsg = e.Message; throw new Exception("公钥文件未找到");
            }
            Rsa = new RSACryptoServiceProvider();
            Rsa.FromXmlString(xmlStr);
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                if (string.IsNullOrEmpty(signxml)) throw new Exception();
                string xmlStr2 = CheckLisensceProc.DESDecrypt(signxml, "alledex");
                xmlDoc.LoadXml(xmlStr2);
                // The document is stored before the signature is checked, so GetElements returns
                // data even after Verify returned false.
                _xmlDoc = xmlDoc;
                SignedXml siXml = new SignedXml(xmlDoc);
                XmlNode node = xmlDoc.GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#")[0];
                siXml.LoadXml((XmlElement)node);
                if (siXml.CheckSignature(Rsa)) opResult = true;

            }
            catch
            {
                // Decryption, parse and signature-loading errors are all replaced by this one
                // exception, and the original cause is dropped.
                throw new Exception("授权文件无效！");
            }
            return opResult;
        }

        public XmlNodeList GetElements(string key)
        {
            XmlNodeList n = null;
            if (_xmlDoc != null)
            {
                n = _xmlDoc.GetElementsByTagName(key);
            }
            return n;
        }
    }
}
