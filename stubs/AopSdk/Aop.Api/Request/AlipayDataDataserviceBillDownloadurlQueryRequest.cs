// Stand-in for the Alipay open platform SDK (Aop.Api.Request): API alipay.data.dataservice.bill.downloadurl.query.
using Aop.Api.Response;

namespace Aop.Api.Request
{
    public class AlipayDataDataserviceBillDownloadurlQueryRequest : AopRequest<AlipayDataDataserviceBillDownloadurlQueryResponse>
    {
        public override string GetApiName()
        {
            return "alipay.data.dataservice.bill.downloadurl.query";
        }
    }
}
