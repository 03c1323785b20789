// Stand-in for the Alipay open platform SDK (Aop.Api): the request contract and a common base for requests.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Aop.Api
{
    /// <summary>
    /// The SDK interface also declares terminal type, terminal info, product code and need-encrypt
    /// accessors, which this stub leaves out.
    /// </summary>
    public interface IAopRequest<T> where T : AopResponse
    {
        /// <summary>API名称, 如 alipay.trade.pay</summary>
        string GetApiName();
        /// <summary>应用参数 (biz_content 等)</summary>
        IDictionary<string, string> GetParameters();
        string GetApiVersion();
        void SetApiVersion(string apiVersion);
        string GetNotifyUrl();
        void SetNotifyUrl(string notifyUrl);
        string GetReturnUrl();
        void SetReturnUrl(string returnUrl);
        AopObject GetBizModel();
        void SetBizModel(AopObject bizModel);
    }

    /// <summary>
    /// 请求的公共部分: biz_content (或业务模型), notify_url, return_url, 版本
    /// </summary>
    public abstract class AopRequest<T> : IAopRequest<T> where T : AopResponse
    {
        private string apiVersion = "1.0";
        private string notifyUrl;
        private string returnUrl;
        private AopObject bizModel;

        public string BizContent { get; set; }

        public abstract string GetApiName();

        /// <summary>
        /// Here the request itself serializes the biz model into biz_content when BizContent is
        /// empty; in the SDK, the client does that while executing.
        /// </summary>
        public virtual IDictionary<string, string> GetParameters()
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            string bizContent = this.BizContent;
            if (string.IsNullOrEmpty(bizContent) && bizModel != null)
            {
                bizContent = JsonConvert.SerializeObject(bizModel, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            }
            if (!string.IsNullOrEmpty(bizContent))
            {
                parameters.Add("biz_content", bizContent);
            }
            return parameters;
        }

        public string GetApiVersion() { return apiVersion; }
        public void SetApiVersion(string apiVersion) { this.apiVersion = apiVersion; }
        public string GetNotifyUrl() { return notifyUrl; }
        public void SetNotifyUrl(string notifyUrl) { this.notifyUrl = notifyUrl; }
        public string GetReturnUrl() { return returnUrl; }
        public void SetReturnUrl(string returnUrl) { this.returnUrl = returnUrl; }
        public AopObject GetBizModel() { return bizModel; }
        public void SetBizModel(AopObject bizModel) { this.bizModel = bizModel; }
    }
}
