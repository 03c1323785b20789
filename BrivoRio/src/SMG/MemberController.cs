/*
 * Provides three POST endpoints under cyapi/b2c/member for WeChat or Alipay mini-program clients:
 * open a login session, look up or bind member records, and list member coupons. Each action reads
 * the request path as its log key and starts a stopwatch. It then parses the posted JSON through
 * GetParamObject, passes the fields to GetWeiXinInfo or GetZFBInfo, and maps the returned MsgInfo
 * onto a ResultInfo code and message. A null MsgInfo is the success signal throughout; Code "0"
 * means success and "2002" marks an exception caught in the action. The session and member-query
 * actions pick the platform service from the server-wide SystemInfo.ddly, not from the ddly the
 * client sends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Web.Http;
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using Newtonsoft.Json.Linq;
using OrderService.Common;
using static OrderService.Data.SMG_Data;
using OrderService.Service.SMG_Api;
using BrivoRio.Controllers.POS;

namespace BrivoRio.Controllers.SMG
{
    /// <summary>
    /// 会员
    /// </summary>
    [RoutePrefix("cyapi/b2c/member")]
    public class MemberController : BaseController
    {
        /// <summary>
        /// 微信/支付宝小程序获取SessionInfo
        /// </summary>
        /// <returns></returns>
        [Route("wxxcxtoken")]
        [HttpPost]
        public ResultInfo<object> GetWeiXinXCXSessionInfo()
        {
            // The request path doubles as the function name in every log entry written for this
            // call.
            var funcName = System.Web.HttpContext.Current.Request.Url.LocalPath;

            // 计算处理时间
            var sw = new Stopwatch();
            // Started before parsing, so the logged time covers parsing, the platform call and
            // building the response.
            sw.Start();

            var result = new ResultInfo<object>();
            MsgInfo msg = null;

            string ddly = string.Empty;
            string code = string.Empty;
            string otherCode = string.Empty;

            string openId = string.Empty;
            string sessionKey = string.Empty;
            HYXX_SMG hyinfo = null;

            string userInfo = string.Empty;
            string rawData = string.Empty;
            string signature = string.Empty;
            string encryptedData = string.Empty;
            string iv = string.Empty;

            // Stays 0 unless a platform login call runs and returns a value; it is echoed back to
            // the client as resultNumber.
            int resultNumber = 0;

            try
            {
                // post数据转换
                var retObj = GetParamObject<JObject>(funcName, false, out msg);
                // GetParamObject reports parse problems through msg, and a non-null msg skips the
                // platform call below and becomes the response code. This action passes false as
                // the second argument, while the member query actions pass true and also send
                // MemberId.
                if (null != retObj)
                {
                    ddly = JsonHelper.GetJObjectValue(retObj, "ddly");
                    code = JsonHelper.GetJObjectValue(retObj, "code");
                    otherCode = JsonHelper.GetJObjectValue(retObj, "otherCode");

                    userInfo = JsonHelper.GetJObjectValue(retObj, "userInfo");
                    rawData = JsonHelper.GetJObjectValue(retObj, "rawData");
                    signature = JsonHelper.GetJObjectValue(retObj, "signature");
                    encryptedData = JsonHelper.GetJObjectValue(retObj, "encryptedData");
                    iv = JsonHelper.GetJObjectValue(retObj, "iv");
                    // A missing ddly falls back to the configured SystemInfo.ddly, so the login
                    // calls receive a non-empty source value.
                    if (string.IsNullOrEmpty(ddly))
                    {
                        ddly = SystemInfo.ddly;
                    }
                }

                if (msg == null)
                {
                    // The branch tests SystemInfo.ddly, not the request's ddly. If it matches
                    // neither 小程序 nor 支付宝, no call is made and msg stays null. The client then
                    // gets Code "0" with resultNumber 0, an empty openId and a null cardNo.
                    if (SystemInfo.ddly == ((int)RequestDevFrom.小程序).ToString())
                    {
                        // The WeChat path also receives the signed profile fields (userInfo,
                        // rawData, signature, encryptedData, iv); the Alipay path below uses only
                        // the two codes.
                        resultNumber = GetWeiXinInfo.GetWeiXinLoginToken_2(ddly, code, otherCode, userInfo,
                            rawData, signature, encryptedData, iv,
                            out openId, out sessionKey, out hyinfo, out msg);
                    }
                    else if (SystemInfo.ddly == ((int)RequestDevFrom.支付宝).ToString())
                    {
                        resultNumber = GetZFBInfo.GetZFBLoginToken(ddly, code, otherCode, out openId, out hyinfo, out msg);
                    }
                }

                // Even on error the payload carries resultNumber 0, so clients can read the same
                // field on both outcomes.
                if (msg != null)
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    result.Data = new
                    {
                        resultNumber = 0
                    };
                    result.Data = MakeResponseData(result.Data);
                }
                else
                {
                    result.Code = "0";
                    // hyinfo can still be null after a call that set no msg, hence the
                    // null-conditional when reading cardNo.
                    result.Data = new
                    {
                        resultNumber = resultNumber,
                        openId = openId,
                        cardNo = hyinfo?.cardNo
                    };
                    result.Data = MakeResponseData(result.Data);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(funcName, RequestId, "获取微信/支付宝小程序登录会话信息-异常!" + ex, "");

                // Only Code and Msg are overwritten here; Data keeps whatever was assigned before
                // the exception.
                result.Code = "2002";
                result.Msg = "获取微信/支付宝小程序登录会话信息-异常";
            }

            sw.Stop();
            var processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            // Logged after the catch, so failed calls are timed and recorded along with successful
            // ones.
            LogHelper.Info(funcName + "_response]_processTime[" + processTime + "]_", RequestId, result, "");
            return result;
        }

         /// <summary>
        /// 获取会员信息
        /// </summary>
        /// <returns></returns>
        [Route("querymember")]
        [HttpPost]
        public ResultInfo<object> QueryMember()
        {
            var funcName = System.Web.HttpContext.Current.Request.Url.LocalPath;

            // 计算处理时间
            var sw = new Stopwatch();
            sw.Start();

            var result = new ResultInfo<object>();
            MsgInfo msg = null;

            string ddly = string.Empty;
            string code = string.Empty;
            string storeId = string.Empty;
            string encryptedData = string.Empty;
            string iv = string.Empty;
            string mobile = string.Empty;
            string bindFlag = string.Empty;
            string cardNo = string.Empty;
            string vipInfo = string.Empty;
            HYXX_SMG hyxx = null;
            List<HYXX_SMG> memberlist = null;
            int resultNumber = 0;

            try
            {
                // post数据转换
                var retObj = GetParamObject<JObject>(funcName, true, out msg);
                // Unlike the session action, parsing is called with true and the member's MemberId
                // from the base controller is passed on to the platform query.
                if (null != retObj)
                {
                    ddly = JsonHelper.GetJObjectValue(retObj, "ddly");
                    code = JsonHelper.GetJObjectValue(retObj, "code");
                    storeId = JsonHelper.GetJObjectValue(retObj, "storeId");
                    encryptedData = JsonHelper.GetJObjectValue(retObj, "encryptedData");
                    iv = JsonHelper.GetJObjectValue(retObj, "iv");
                    mobile = JsonHelper.GetJObjectValue(retObj, "mobile");
                    bindFlag = JsonHelper.GetJObjectValue(retObj, "bindFlag");
                    cardNo = JsonHelper.GetJObjectValue(retObj, "cardNo");
                    vipInfo = JsonHelper.GetJObjectValue(retObj, "vipInfo");
                    // vipInfo is a JSON string nested inside the posted JSON. It is deserialized
                    // into HYXX_SMG, and hyxx stays null when vipInfo is absent, so the platform
                    // call gets member details only when the client sends them.
                    if (!string.IsNullOrEmpty(vipInfo))
                    {
                        hyxx = new HYXX_SMG();
                        hyxx = JsonHelper.FromJson<HYXX_SMG>(vipInfo);
                    }
                    if (string.IsNullOrEmpty(ddly))
                    {
                        ddly = SystemInfo.ddly;
                    }
                }

                if (msg == null)
                {
                    // Same platform switch as the session action; with no match, memberlist stays
                    // null and resultNumber stays 0.
                    if (SystemInfo.ddly == ((int)RequestDevFrom.小程序).ToString())
                    {
                        resultNumber = GetWeiXinInfo.QueryWeiXinLoginMember(MemberId, storeId, ddly, code, encryptedData, iv, bindFlag, mobile, hyxx, out memberlist, out msg);
                    }
                    else if (SystemInfo.ddly == ((int)RequestDevFrom.支付宝).ToString())
                    {
                        resultNumber = GetZFBInfo.QueryZFBLoginMember(MemberId, storeId, ddly, code, encryptedData, iv, bindFlag, mobile, hyxx, out memberlist, out msg);
                    }
                }

                // A plain query has no encryptedData and a bindFlag other than "2". It answers
                // Code "0" with memberlist even when msg was set. For example, an empty
                // encryptedData with bindFlag "1" takes this branch whatever the platform call
                // reported.
                if (string.IsNullOrEmpty(encryptedData) && bindFlag != "2")
                {
                    result.Code = "0";
                    result.Data = new
                    {
                        resultNumber = resultNumber,
                        Memberlist = memberlist
                    };
                    result.Data = MakeResponseData(result.Data);
                }
                else
                {
                    // Decrypt or bind requests succeed only when resultNumber is 1 or 2 and msg is
                    // null. For example, resultNumber 2 with a null msg yields Code "0", while
                    // resultNumber 1 with a msg returns that msg's code and resultNumber 0.
                    if (!(resultNumber == 1 || resultNumber == 2) || msg != null)
                    {
                        result.Code = msg.code;
                        result.Msg = msg.msg;
                        result.Data = new
                        {
                            resultNumber = 0
                        };
                        result.Data = MakeResponseData(result.Data);
                    }
                    else
                    {
                        result.Code = "0";
                        result.Data = new
                        {
                            resultNumber = resultNumber,
                            Memberlist = memberlist
                        };
                        result.Data = MakeResponseData(result.Data);
                    }
                }


            }
            catch (Exception ex)
            {
                LogHelper.Error(funcName, RequestId, "获取会员信息-异常!" + ex, "");

                result.Code = "2002";
                result.Msg = "获取会员信息-异常";
            }

            sw.Stop();
            var processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(funcName + "_response]_processTime[" + processTime + "]_", RequestId, result, "");
            return result;
        }

        /// <summary>
        /// 获取会员优惠券
        /// </summary>
        /// <returns></returns>
        [Route("querymembercoupon")]
        [HttpPost]
        public ResultInfo<object> QueryMemberCoupon()
        {
            var funcName = System.Web.HttpContext.Current.Request.Url.LocalPath;

            // 计算处理时间
            var sw = new Stopwatch();
            sw.Start();

            var result = new ResultInfo<object>();
            MsgInfo msg = null;

            string ddly = string.Empty;
            string storeId = string.Empty;

            try
            {
                // post数据转换
                var retObj = GetParamObject<JObject>(funcName, true, out msg);
                if (null != retObj)
                {
                    ddly = JsonHelper.GetJObjectValue(retObj, "ddly");
                    storeId = JsonHelper.GetJObjectValue(retObj, "storeId");
                    if (string.IsNullOrEmpty(ddly))
                    {
                        ddly = SystemInfo.ddly;
                    }
                }

                if (msg == null)
                {
                    // The coupon query goes through GetWeiXinInfo whatever platform
                    // SystemInfo.ddly names, and it receives the ddly after the SystemInfo.ddly
                    // fallback.
                    result.Data = GetWeiXinInfo.QueryMemberCoupon(MemberId, storeId, ddly, out msg);
                    result.Data = MakeResponseData(result.Data);
                }

                // The null test runs on what MakeResponseData returned. A null result with no msg
                // to explain it falls back to Code "2001".
                if (result.Data == null)
                {
                    if (msg != null)
                    {
                        result.Code = msg.code;
                        result.Msg = msg.msg;
                        result.Data = null;
                    }
                    else
                    {
                        result.Code = "2001";
                        result.Msg = "接口调用异常！";
                        result.Data = null;
                    }

                }
                else
                {
                    // Any non-null payload counts as success here; msg is not consulted on this
                    // branch.
                    result.Code = "0";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(funcName, RequestId, "获取会员信息-异常!" + ex, "");

                result.Code = "2002";
                result.Msg = "获取会员信息-异常";
            }

            sw.Stop();
            var processTime = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(funcName + "_response]_processTime[" + processTime + "]_", RequestId, result, "");
            return result;
        }
    }
}
