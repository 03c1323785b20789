// Stand-in for the Alipay open platform SDK (Aop.Api.Domain): business model AlipayTradeAppPayModel.
using System;
using Newtonsoft.Json;

namespace Aop.Api.Domain
{
    /// <summary>
    /// This stub keeps only some of the SDK model's fields; the SDK class also has passback_params.
    /// </summary>
    [Serializable]
    public class AlipayTradeAppPayModel : AopObject
    {
        [JsonProperty("body")]
        public string Body { get; set; }

        [JsonProperty("subject")]
        public string Subject { get; set; }

        [JsonProperty("total_amount")]
        public string TotalAmount { get; set; }

        [JsonProperty("out_trade_no")]
        public string OutTradeNo { get; set; }

        [JsonProperty("product_code")]
        public string ProductCode { get; set; }

        [JsonProperty("timeout_express")]
        public string TimeoutExpress { get; set; }

        [JsonProperty("store_id")]
        public string StoreId { get; set; }
    }
}
