// Stand-in for the Alipay open platform SDK (Aop.Api.Response): answer of AlipayDataDataserviceBillDownloadurlQuery.
using System;
using System.Collections.Generic;
using Aop.Api.Domain;
using Newtonsoft.Json;

namespace Aop.Api.Response
{
    [Serializable]
    public class AlipayDataDataserviceBillDownloadurlQueryResponse : AopResponse
    {
        [JsonProperty("bill_download_url")]
        public string BillDownloadUrl { get; set; }
    }
}
