/*
 * Relays five POS requests about saving invoices to WeChat card packages to SaveToWeChatCardsProc:
 * fetching a ticket, setting the merchant contact, saving an invoice card, getting an
 * authorisation page link and querying authorisation data. Every action parses the body with
 * GetParamObject and calls the service inside its own inner try, so a failing call is logged with
 * an operation-specific message. It then builds a ResultInfo: on success Code "0", the service
 * data passed through MakeResponseData and Msg "成功"; otherwise Code "-1" with the service's or
 * parser's message. An outer catch turns any other exception into Code "2002", and each call is
 * timed and logged.
 */
using System;
using System.Diagnostics;
using System.Web;
using System.Web.Http;

namespace BrivoRio.Controllers.POS
{
    /// <summary>
    /// 发票保存到微信卡包
    /// </summary>
    [RoutePrefix("cyapi/pos/savetowechatcards")]
    public class SaveWeChatCardsController : BaseController
    {
        /// <summary>
        /// 锁机器获取ticket
        /// </summary>
        /// <returns></returns>
        [Route("getticket2")]
        public CommonService.PubData.ResultInfo<Object> GetTicket2()
        {
            // Passed to GetParamObject and used as the prefix of every log line this action
            // writes.
            string requestUrl = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            CommonService.PubData.ResultInfo<Object> resultObj = new CommonService.PubData.ResultInfo<Object>();
            // Shared by the parser and the service call, so a parse error stops the call and its
            // message becomes the response message.
            CommonService.PubData.MsgInfo errorInfo = null;

            object resultData = null;

            bool audRet = false;
            try
            {
                // The body is parsed as a plain object with no fixed shape and handed on as is;
                // this action checks no fields itself.
                object paramInfo = this.GetParamObject<object>(requestUrl, false, out errorInfo);
                if (errorInfo == null)
                {
                    try
                    {
                        // The inner try catches only failures of the service call and logs them
                        // with a ticket-specific text; audRet stays false, so the failure branch
                        // below still runs.
                        audRet = ThirdPartyInterface.SaveToWeChatCards.SaveToWeChatCardsProc.GetTicket2(paramInfo, out  resultData, out  errorInfo);
                    }
                    catch (Exception ex)
                    {
                        CommonService.LogHelper.Error(requestUrl, this.RequestId, "获取ticket异常" + ex.Message);
                        resultObj.Code = "2002";
                        resultObj.Msg = "获取ticket发生异常";
                    }
                }

                if (!audRet)
                {
                    // Every failure is reported as -1, whatever code errorInfo holds; only its
                    // message is passed on, or 失败 when there is none.
                    resultObj.Code = "-1";

                    if (errorInfo != null)
                    {
                        resultObj.Msg = errorInfo.msg;
                    }
                    else
                    {
                        resultObj.Msg = "失败";
                    }
                }
                else {
                    // Success is the only path that sets Data, so failures return no data.
                    resultObj.Code = "0";
                    resultObj.Data = resultData;
                    resultObj.Data = MakeResponseData(resultObj.Data);
                    // Msg 成功 is set after Data, so a success response carries a message as well as
                    // the data.
                    resultObj.Msg = "成功"; 
                }
            }
            catch (Exception err)
            {
                // Reached for exceptions outside the service call, such as in parameter parsing or
                // MakeResponseData.
                CommonService.LogHelper.Error(requestUrl, this.RequestId, "获取ticket_异常" + err.Message);
                resultObj.Code = "2002";
                resultObj.Msg = "获取ticket_发生异常";
            }

            watch.Stop();

            string executeTime = watch.ElapsedMilliseconds.ToString() + "ms";
            // Written after both catches, so every outcome is timed and logged.
            CommonService.LogHelper.Info(requestUrl + "_response]_processTime[" + executeTime + "]_", this.RequestId, resultObj);

            return resultObj;
        }


        /// <summary>
        /// 设置商户联系方式
        /// </summary>
        /// <returns></returns>
        [Route("setcontact")]
        public CommonService.PubData.ResultInfo<Object> SetContact()
        {
            string requestUrl = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            CommonService.PubData.ResultInfo<Object> resultObj = new CommonService.PubData.ResultInfo<Object>();
            CommonService.PubData.MsgInfo errorInfo = null;

            object resultData = null;

            bool audRet = false;
            try
            {
                // SetContact, like GetTicket2, receives the untyped parsed body directly.
                object paramInfo = this.GetParamObject<object>(requestUrl, false, out errorInfo);
                if (errorInfo == null)
                {
                    try
                    {
                        // Exceptions here are logged as a contact-setting failure and leave audRet
                        // false.
                        audRet = ThirdPartyInterface.SaveToWeChatCards.SaveToWeChatCardsProc.SetContact(paramInfo, out  resultData, out  errorInfo);
                    }
                    catch (Exception ex)
                    {
                        CommonService.LogHelper.Error(requestUrl, this.RequestId, "设置商户联系方式异常" + ex.Message);
                        resultObj.Code = "2002";
                        resultObj.Msg = "设置商户联系方式发生异常";
                    }
                }

                if (!audRet)
                {
                    // errorInfo may hold a parse error or one from SetContact; either way the code
                    // sent is -1.
                    resultObj.Code = "-1";

                    if (errorInfo != null)
                    {
                        resultObj.Msg = errorInfo.msg;
                    }
                    else
                    {
                        resultObj.Msg = "失败";
                    }
                }
                else {
                    // On success the service's resultData becomes Data after MakeResponseData.
                    resultObj.Code = "0";
                    resultObj.Data = resultData;
                    resultObj.Data = MakeResponseData(resultObj.Data);
                    resultObj.Msg = "成功"; 
                }
            }
            catch (Exception err)
            {
                // Catches exceptions from parsing or response shaping; Code becomes 2002 with a
                // fixed message.
                CommonService.LogHelper.Error(requestUrl, this.RequestId, "设置商户联系方式_异常" + err.Message);
                resultObj.Code = "2002";
                resultObj.Msg = "设置商户联系方式_发生异常";
            }

            watch.Stop();

            string executeTime = watch.ElapsedMilliseconds.ToString() + "ms";
            CommonService.LogHelper.Info(requestUrl + "_response]_processTime[" + executeTime + "]_", this.RequestId, resultObj);

            return resultObj;
        }

        /// <summary>
        /// 发票保存到微信卡包
        /// </summary>
        /// <returns></returns>
        [Route("savewxcard")]
        public CommonService.PubData.ResultInfo<Object> SaveWXCard()
        {
            string requestUrl = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            CommonService.PubData.ResultInfo<Object> resultObj = new CommonService.PubData.ResultInfo<Object>();
            CommonService.PubData.MsgInfo errorInfo = null;

            object resultData = null;

            bool audRet = false;
            try
            {
                // Unlike the other actions, this one serialises the parsed body back to a JSON
                // string before the call, because SaveWXCard takes the request as a string.
                object paramInfo = this.GetParamObject<object>(requestUrl, false, out errorInfo);
                if (errorInfo == null)
                {
                    try
                    {
                        audRet = ThirdPartyInterface.SaveToWeChatCards.SaveToWeChatCardsProc.SaveWXCard(CommonService.Utils.Common.JsonHelper.ToJson(paramInfo), out  resultData, out errorInfo);
                    }
                    catch (Exception ex)
                    {
                        CommonService.LogHelper.Error(requestUrl, this.RequestId, "发票保存到微信卡包异常" + ex.Message);
                        resultObj.Code = "2002";
                        resultObj.Msg = "发票保存到微信卡包发生异常";
                    }
                }

                if (!audRet)
                {
                    // A failed save, a parse error or a caught service exception all end here with
                    // Code -1.
                    resultObj.Code = "-1";

                    if (errorInfo != null)
                    {
                        resultObj.Msg = errorInfo.msg;
                    }
                    else
                    {
                        resultObj.Msg = "失败";
                    }
                }
                else {
                    // The result returned by SaveWXCard goes out as Data, shaped by
                    // MakeResponseData.
                    resultObj.Code = "0";
                    resultObj.Data = resultData;
                    resultObj.Data = MakeResponseData(resultObj.Data);
                    resultObj.Msg = "成功"; 
                }
            }
            catch (Exception err)
            {
                // Exceptions outside the inner try, such as from parsing or MakeResponseData, get
                // Code 2002.
                CommonService.LogHelper.Error(requestUrl, this.RequestId, "发票保存到微信卡包_异常" + err.Message);
                resultObj.Code = "2002";
                resultObj.Msg = "发票保存到微信卡包_发生异常";
            }

            watch.Stop();

            string executeTime = watch.ElapsedMilliseconds.ToString() + "ms";
            CommonService.LogHelper.Info(requestUrl + "_response]_processTime[" + executeTime + "]_", this.RequestId, resultObj);

            return resultObj;
        }

        /// <summary>
        /// 获取授权页链接
        /// </summary>
        /// <returns></returns>
        [Route("getauthurl")]
        public CommonService.PubData.ResultInfo<Object> GetAuthurl()
        {
            string requestUrl = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            CommonService.PubData.ResultInfo<Object> resultObj = new CommonService.PubData.ResultInfo<Object>();
            CommonService.PubData.MsgInfo errorInfo = null;

            object resultData = null;

            bool audRet = false;
            try
            {
                // The authorisation-link request is parsed into the typed GetAuthUrlReq, so the
                // body's shape is fixed by that class rather than passed through as an object.
                CYInterface_SAVETOWECHATCARDS.PubData.GetAuthUrlReq paramInfo = this.GetParamObject<CYInterface_SAVETOWECHATCARDS.PubData.GetAuthUrlReq>(requestUrl, false, out errorInfo);
                if (errorInfo == null)
                {
                    try
                    {
                        // An exception is logged as an authorisation-link failure and leaves
                        // audRet false for the branch below.
                        audRet = ThirdPartyInterface.SaveToWeChatCards.SaveToWeChatCardsProc.GetAuthurl(paramInfo, out  resultData, out  errorInfo);
                    }
                    catch (Exception ex)
                    {
                        CommonService.LogHelper.Error(requestUrl, this.RequestId, "获取授权页链接异常" + ex.Message);
                        resultObj.Code = "2002";
                        resultObj.Msg = "获取授权页链接发生异常";
                    }
                }

                // Reached when GetAuthurl returned false, when parsing failed, or when the call
                // threw.
                if (!audRet)
                {
                    resultObj.Code = "-1";

                    if (errorInfo != null)
                    {
                        resultObj.Msg = errorInfo.msg;
                    }
                    else
                    {
                        resultObj.Msg = "失败";
                    }
                }
                else {
                    // resultData is whatever GetAuthurl produced, passed through MakeResponseData
                    // before returning.
                    resultObj.Code = "0";
                    resultObj.Data = resultData;
                    resultObj.Data = MakeResponseData(resultObj.Data);
                    resultObj.Msg = "成功"; 
                }
            }
            catch (Exception err)
            {
                CommonService.LogHelper.Error(requestUrl, this.RequestId, "获取授权页链接_异常" + err.Message);
                resultObj.Code = "2002";
                resultObj.Msg = "获取授权页链接_发生异常";
            }

            watch.Stop();

            string executeTime = watch.ElapsedMilliseconds.ToString() + "ms";
            CommonService.LogHelper.Info(requestUrl + "_response]_processTime[" + executeTime + "]_", this.RequestId, resultObj);

            return resultObj;
        }

        /// <summary>
        /// 查询授权信息
        /// </summary>
        /// <returns></returns>
        [Route("getauthdata")]
        public CommonService.PubData.ResultInfo<Object> GetAuthData()
        {
            string requestUrl = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch watch = new Stopwatch();
            watch.Start();

            CommonService.PubData.ResultInfo<Object> resultObj = new CommonService.PubData.ResultInfo<Object>();
            CommonService.PubData.MsgInfo errorInfo = null;

            object resultData = null;

            bool audRet = false;
            try
            {
                // Parsed into GetAuthDataReq, the typed request for the authorisation-data query.
                CYInterface_SAVETOWECHATCARDS.PubData.GetAuthDataReq paramInfo = this.GetParamObject<CYInterface_SAVETOWECHATCARDS.PubData.GetAuthDataReq>(requestUrl, false, out errorInfo);
                if (errorInfo == null)
                {
                    try
                    {
                        // Same inner-catch pattern: an exception is logged with a query-specific
                        // text and audRet stays false.
                        audRet = ThirdPartyInterface.SaveToWeChatCards.SaveToWeChatCardsProc.GetAuthData(paramInfo, out  resultData, out  errorInfo);
                    }
                    catch (Exception ex)
                    {
                        CommonService.LogHelper.Error(requestUrl, this.RequestId, "查询授权信息异常" + ex.Message);
                        resultObj.Code = "2002";
                        resultObj.Msg = "查询授权信息发生异常";
                    }
                }

                if (!audRet)
                {
                    // A failed query reports -1 with errorInfo's message, or 失败 when errorInfo is
                    // still null.
                    resultObj.Code = "-1";

                    if (errorInfo != null)
                    {
                        resultObj.Msg = errorInfo.msg;
                    }
                    else
                    {
                        resultObj.Msg = "失败";
                    }
                }
                else {
                    // On success the authorisation data from GetAuthData is returned as Data.
                    resultObj.Code = "0";
                    resultObj.Data = resultData;
                    resultObj.Data = MakeResponseData(resultObj.Data);
                    resultObj.Msg = "成功"; 
                }
            }
            catch (Exception err)
            {
                CommonService.LogHelper.Error(requestUrl, this.RequestId, "查询授权信息_异常" + err.Message);
                resultObj.Code = "2002";
                resultObj.Msg = "查询授权信息_发生异常";
            }

            watch.Stop();

            string executeTime = watch.ElapsedMilliseconds.ToString() + "ms";
            // Logs the elapsed milliseconds and the final result for this request id, after all
            // error handling.
            CommonService.LogHelper.Info(requestUrl + "_response]_processTime[" + executeTime + "]_", this.RequestId, resultObj);

            return resultObj;
        }
    }
}
