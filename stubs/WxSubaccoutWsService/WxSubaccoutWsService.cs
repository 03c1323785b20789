// Stand-in for the remote profit-sharing WebService (WxSubaccoutWsService) that WZFProfitShareService's
// WZFProfitShareService.PrivoLixProfitShare client calls over SOAP 1.1. The real gateway can't be had here.
// It answers every operation from the request it gets: returnCode SUCCESS, the request's order numbers echoed,
// and resultCode PROCESSING (nothing split) unless a test's own call sets ResultCode.
// Run: mono WxSubaccoutWsService.exe [http://127.0.0.1:8091/]   (the site's setting WxSubaccoutWsServiceUrl points here)
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace WxSubaccoutWsService
{
    public static class WxSubaccoutWsServiceStandIn
    {
        /// <summary>resultCode of every answer; PROCESSING unless a test sets it.</summary>
        public static string ResultCode = "PROCESSING";

        public static HttpListener Start(string prefix)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch { return; }
                    Answer(context);
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Answer(HttpListenerContext context)
        {
            string request = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(request);
            XmlElement operation = (XmlElement)doc.SelectSingleNode("//*[local-name()='Body']/*");
            JObject param = JObject.Parse(operation.SelectSingleNode("*[local-name()='arg0']").InnerText);
            JObject answer = new JObject
            {
                ["returnCode"] = "SUCCESS",
                ["returnMsg"] = "OK",
                ["resultCode"] = ResultCode,
                ["out_order_no"] = param["out_order_no"],
                ["out_trade_no"] = param["out_trade_no"],
                ["out_return_no"] = param["out_return_no"]
            };
            string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                + "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + "<ns:" + operation.LocalName + "Response xmlns:ns=\"" + operation.NamespaceURI + "\"><return>"
                + SecurityElement.Escape(answer.ToString(Newtonsoft.Json.Formatting.None))
                + "</return></ns:" + operation.LocalName + "Response></soap:Body></soap:Envelope>";
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public static void Main(string[] args)
        {
            Start(args.Length > 0 ? args[0] : "http://127.0.0.1:8091/");
            Console.WriteLine("WxSubaccoutWsService stand-in listening");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
