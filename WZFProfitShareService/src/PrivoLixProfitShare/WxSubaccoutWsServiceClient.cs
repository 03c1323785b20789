/*
 * Sends one SOAP request per call and returns the text of the answer's return element, or null
 * when there is none. Each public method only fixes the operation name. Invoke builds the
 * envelope, reads the service URL from appSettings on every call, and lets network and XML parsing
 * errors propagate.
 */
using System.Configuration;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace WZFProfitShareService.PrivoLixProfitShare
{
    /// <summary>
    /// 分账平台 WebService（WxSubaccoutWsService）客户端：请求 JSON 作为 arg0 以 SOAP 1.1 发送，返回 return 的内容。
    /// 服务地址取 appSettings 的 WxSubaccoutWsServiceUrl。
    /// </summary>
    public class WxSubaccoutWsServiceClient
    {
        private const string Namespace = "http://tempuri.org/";

        /// <summary>9.1 分账接收方添加</summary>
        public string SubaccountAdd(string arg0) { return Invoke("SubaccountAdd", arg0); }
        /// <summary>9.2 分账解绑</summary>
        public string unbundleAccount(string arg0) { return Invoke("unbundleAccount", arg0); }
        /// <summary>9.3 请求单次分账</summary>
        public string profitSharing(string arg0) { return Invoke("profitSharing", arg0); }
        /// <summary>9.4 请求单次分账结果查询</summary>
        public string profitSharingQuery(string arg0) { return Invoke("profitSharingQuery", arg0); }
        /// <summary>9.5 请求完结分账</summary>
        public string profitSharingFinish(string arg0) { return Invoke("profitSharingFinish", arg0); }
        /// <summary>9.6 请求完结分账结果查询</summary>
        public string profitSharingFinshQuery(string arg0) { return Invoke("profitSharingFinshQuery", arg0); }
        /// <summary>9.7 请求分账回退</summary>
        public string profitSharingReturn(string arg0) { return Invoke("profitSharingReturn", arg0); }
        /// <summary>9.8 请求分账回退结果查询</summary>
        public string profitSharingReturnQuery(string arg0) { return Invoke("profitSharingReturnQuery", arg0); }

        private string Invoke(string operation, string arg0)
        {
            // SecurityElement.Escape turns the JSON's quotes, &, < and > into entities, so {"a":1}
            // is sent as {&quot;a&quot;:1}; a null arg0 leaves the element empty.
            string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                + "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + "<ns:" + operation + " xmlns:ns=\"" + Namespace + "\"><arg0>" + SecurityElement.Escape(arg0) + "</arg0></ns:" + operation + ">"
                + "</soap:Body></soap:Envelope>";
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                // An empty quoted SOAPAction, which in SOAP 1.1 means the request URI identifies
                // the target.
                client.Headers["SOAPAction"] = "\"\"";
                // A missing WxSubaccoutWsServiceUrl key gives a null address and UploadString
                // throws; HTTP failures throw WebException.
                string response = client.UploadString(ConfigurationManager.AppSettings["WxSubaccoutWsServiceUrl"], envelope);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(response);
                // local-name() ignores the namespace prefix, and the search covers the whole
                // document and takes the first return element.
                XmlNode ret = doc.SelectSingleNode("//*[local-name()='return']");
                return ret == null ? null : ret.InnerText;
            }
        }
    }
}
