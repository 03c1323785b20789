/*
 * Receives a form post with sktno, jlbh and content, passes them to DZFPProc.General, and answers
 * with only the outcome message as plain text. On success the object General returns is reshaped
 * into an invoiceRes by a JSON round trip. A false return or an exception instead sets status 9999
 * and a message. The whole response object is logged, but only its message reaches the caller.
 */
using System;
using System.Web.Http;

namespace BrivoRio.Controllers.POS
{
    /// <summary>
    /// 航信诺诺网
    /// 1、开具数电发票
    /// </summary>
    public class HXNNWController : ApiController
    {
        /// <summary>
        /// 开发票
        /// </summary>
        /// <param name="sktno"></param>
        /// <param name="jlbh"></param>
        /// <param name="content"></param>
        /// <returns>是否成功</returns>
        [HttpPost]
        [Route("invoice/scan")]
        public System.Net.Http.HttpResponseMessage invoiceProc()
        {
            CommonService.PubData.MsgInfo errorInfo = null;

            // 已经申明了，HttpContextBase, 但是引用的时候，会调用到 System.Web.HttpContext 这个坑爹类， 这里用全路径，避免坑爹！！！
            System.Web.HttpContextBase httpContextBase = (System.Web.HttpContextBase)base.Request.Properties["MS_HttpContext"];//获取传统context    
            System.Web.HttpRequestBase request = httpContextBase.Request;//定义传统request对象   

            HXNNWLibrary.Data.invoiceReq req = new HXNNWLibrary.Data.invoiceReq();
            req.operater = request.Form["sktno"];    // 接口标识码
            req.orderno = request.Form["jlbh"];      // 记录编号
            req.content = request.Form["content"];

            CommonService.LogHelper.Info("", "invoiceProc", "接口标识：" + req.operater + ",订单号：" + req.orderno + ",content值：" + req.content);
            HXNNWLibrary.Data.invoiceRes result = new HXNNWLibrary.Data.invoiceRes();

            object data = new object();
            try
            {
                bool ret = ThirdPartyInterface.DZFP.DZFPProc.General(req, out data, out errorInfo);
                if (ret == true)
                {
                    // Serialising data and reading it back as invoiceRes maps whatever object
                    // General returned onto the invoice response fields by JSON name.
                    result = CommonService.Utils.Common.JsonHelper.FromJson<HXNNWLibrary.Data.invoiceRes>(CommonService.Utils.Common.JsonHelper.ToJson(data));
                }
                else
                {
                    if (errorInfo != null)
                    {
                        result.status = "9999";
                        result.message = "扫码开票异常:" + errorInfo.msg;
                    }
                    else
                    {
                        result.status = "9999";
                        result.message = "失败";
                    }
                }
            }
            catch (Exception ex)
            {
                result.status = "9999";
                result.message = "扫码开票异常:" + ex.Message;
                CommonService.LogHelper.Error("invoiceProc异常", result.message, ex);
            }

            CommonService.LogHelper.Info("invoiceProc", CommonService.Utils.Common.JsonHelper.ToJson(result));

            // Only message is sent and status never leaves the server; the Substring below drops
            // the first and last characters of the serialised message, which are the quotes around
            // a JSON string literal, leaving its escaped text as the body.
            string strRet = CommonService.Utils.Common.JsonHelper.ToJson(result.message);
            System.Net.Http.HttpResponseMessage response = new System.Net.Http.HttpResponseMessage
            {
                Content = new System.Net.Http.StringContent(strRet.Substring(1, strRet.Length - 2), System.Text.Encoding.GetEncoding("UTF-8"), "text/plain")
            };

            return response;
        }
    }
}
