// Stand-in for the Alipay open platform SDK (Aop.Api.Domain): one funding channel of a trade.
using System;
using Newtonsoft.Json;

namespace Aop.Api.Domain
{
    [Serializable]
    public class TradeFundBill : AopObject
    {
        [JsonProperty("fund_channel")]
        public string FundChannel { get; set; }

        [JsonProperty("amount")]
        public string Amount { get; set; }
    }
}
