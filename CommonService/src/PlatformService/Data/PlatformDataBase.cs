/*
 * Shared envelope for platform service calls. A request carries a token and any data payload. A
 * response carries top-level and sub-level codes and messages plus an untyped Data result.
 */
namespace PlatformService.Data
{
    /// <summary>
    /// 中台请求与返回的公共结构
    /// </summary>
    public class PlatformDataBase
    {
        /// <summary>
        /// 中台请求体
        /// </summary>
        public class PlatformRequestInfo
        {
            public string token;
            public object data;
        }

        /// <summary>
        /// 中台返回体：RetCode 为 "0" 时服务调用成功
        /// </summary>
        public class PlatformResultInfo
        {
            public string RetCode;
            public string RetMsg;
            public string SubRetCode;
            public string SubRetMsg;
            public object Data;
        }
    }
}
