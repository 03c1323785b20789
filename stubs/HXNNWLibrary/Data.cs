// Stand-in for HXNNWLibrary's data classes (航信诺诺网 scan-to-invoice request and response).
namespace HXNNWLibrary.Data
{
    /// <summary>
    /// 扫码开票请求
    /// </summary>
    public class invoiceReq
    {
        public string operater;  // 接口标识码
        public string orderno;   // 记录编号
        public string content;
    }

    /// <summary>
    /// 扫码开票结果
    /// </summary>
    public class invoiceRes
    {
        public string status;
        public string message;
    }
}
