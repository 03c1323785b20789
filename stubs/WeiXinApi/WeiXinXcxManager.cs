// Stand-in for the WeiXinApi library's mini-program login (code2session): it really calls the
// jscode2session endpoint, at the base address of the WeiXinApiUrl setting (default https://api.weixin.qq.com).
using System;
using System.Configuration;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace WeiXinApi
{
    /// <summary>
    /// 小程序登录凭证校验结果
    /// </summary>
    public class WeiXinXcxSessionInfo
    {
        public string openid { get; set; }
        public string session_key { get; set; }
        public string unionid { get; set; }
        public int errcode { get; set; }
        public string errmsg { get; set; }
    }

    public class WeiXinXcxManager
    {
        /// <summary>
        /// code 换取 openid、unionid、session_key；失败时 error 为微信返回的错误或异常信息
        /// </summary>
        public bool GetWeiXinXcxSessionInfo(string appid, string appSecret, string code, out WeiXinXcxSessionInfo session, out string error)
        {
            session = null;
            error = string.Empty;
            string baseUrl = ConfigurationManager.AppSettings["WeiXinApiUrl"];
            if (string.IsNullOrEmpty(baseUrl))
            {
                baseUrl = "https://api.weixin.qq.com";
            }
            string url = baseUrl.TrimEnd('/') + "/sns/jscode2session?appid=" + Uri.EscapeDataString(appid ?? "")
                + "&secret=" + Uri.EscapeDataString(appSecret ?? "") + "&js_code=" + Uri.EscapeDataString(code ?? "")
                + "&grant_type=authorization_code";
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    string json = client.DownloadString(url);
                    WeiXinXcxSessionInfo info = JsonConvert.DeserializeObject<WeiXinXcxSessionInfo>(json);
                    if (info == null || info.errcode != 0 || string.IsNullOrEmpty(info.openid))
                    {
                        error = info == null ? json : info.errcode + ":" + info.errmsg;
                        return false;
                    }
                    session = info;
                    return true;
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }
}
