/*
 * Exposes point-of-sale CRM operations as HTTP POST endpoints. Each handler follows the same path:
 * parse the request body, pass it to a static CrmQuery or CrmDeal method, and wrap the outcome in
 * a ResultInfo<object> envelope. Parsing goes through the base controller's GetParamObject, which
 * signals a rejected request by setting a MsgInfo. The backend methods return a bool and hand back
 * a response and a MsgInfo through ref parameters. Several write endpoints then record the
 * operation through CrmDeal or OTHERINFO_DB once the CRM call succeeds. The gift coupon endpoints
 * form a prepare step followed by a commit-or-cancel step, linked by a pending status. No state is
 * kept between calls; each handler times itself and logs the envelope it returns.
 */
using CommonService;
using CommonService.CrmData;
using CommonService.PubData;
using CommonService.Utils.Common;
using CrmService.Data;
using CrmService.Data.CS;
using CrmService.Deal;
using CrmService.Query;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace BrivoRio.Controllers.CRM
{
    #region GetVipCard
    /// <summary>
    /// Each action's Route is appended to this prefix, so a POST to cyapi/pos/crm/GetVipCard
    /// reaches GetVipCard. The actions take no parameters and read the body through the inherited
    /// GetParamObject. RequestId, which appears in every log line, is also inherited and ties the
    /// response log to the request.
    /// </summary>
    [RoutePrefix("cyapi/pos/crm")]
    public class CrmController : POS.BaseController
    {
        /// <summary>
        /// 查询会员信息
        /// </summary>
        /// <returns></returns>
        [Route("GetVipCard")]
        [HttpPost()]
        public ResultInfo<object> GetVipCard()
        {
            // The request path serves two purposes: it is the key prefix for log entries and the
            // first argument to GetParamObject. For a site hosted at the root it reads
            // /cyapi/pos/crm/GetVipCard. It is read before the try block, so an exception here is
            // not turned into an E3001 envelope.
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            // The timer covers parsing, the CRM call and envelope building. It is stopped just
            // before the response log, so the logged time does not include Web API's own
            // serialization of the result.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            // msg stays null until either parsing or the CRM call reports a problem. While it is
            // null the CRM call is allowed to run, and whichever step fails last owns its
            // contents.
            MsgInfo msg = null;
            VipCard vipCardData = null;
            // Because of the nested branching below, ret is read only after the CRM call has
            // assigned it.
            bool ret = false;
            try
            {
                // GetParamObject deserializes the body into QueryMemberInfoReq and reports
                // rejection by setting msg rather than by throwing. Every handler in this
                // controller passes the same false and three true flags.
                QueryMemberInfoReq request = GetParamObject<QueryMemberInfoReq>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // CrmQuery.GetVipCard returns true with vipCardData filled in, or false with
                    // msg describing the failure. Both values come back through ref parameters,
                    // which is why the locals are declared null beforehand.
                    ret = CrmQuery.GetVipCard(
                        request,
                        ref vipCardData,
                        ref msg);
                    if (ret)
                    {
                        // The card is not sent back as it is; whatever MakeResponseData returns
                        // for it becomes the Data payload of the envelope.
                        result.Data = MakeResponseData(vipCardData);
                        result.Code = "0";
                        result.Msg = "成功";
                    }
                    else
                    {
                        // On a false return, msg is the one GetVipCard filled in. Its code,
                        // message and tips are copied unchanged, so the POS sees the CRM's own
                        // error code rather than a generic one.
                        result.Code = msg.code;
                        result.Msg = msg.msg;
                        result.Tips = msg.tips;
                    }
                }
                else
                {
                    // A parsing failure copies the same three fields from the MsgInfo produced by
                    // GetParamObject, and the CRM is not contacted at all.
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    result.Tips = msg.tips;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, under the path plus _request key. The
                // envelope gets the fixed code E3001 and a fixed text in place of any partial
                // result.
                LogHelper.Info(LocalPath + "_request", RequestId, " 异常【" + ex.Message + "】");
                result.Code = "E3001";
                result.Msg = "查询会员信息,发生异常";
            }
            stopwatch.Stop();
            // The elapsed time is embedded in the log key. With 37 ms, for example, the key
            // becomes /cyapi/pos/crm/GetVipCard_response]_processTime[37ms]_ and the whole
            // envelope is logged with it.
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }

        /// <summary>
        /// 查询会员信息,返回多个卡
        /// </summary>
        /// <returns></returns>
        [Route("GetVipCardList")]
        [HttpPost()]
        public ResultInfo<object> GetVipCardList()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            // A list of VipCard rather than a single card. It stays null until
            // CrmQuery.GetVipCardList fills it through the ref parameter.
            List<VipCard> vipCardData = null;
            bool ret = false;
            try
            {
                // This endpoint takes the same request type as GetVipCard, so a caller can switch
                // between the single-card and multi-card forms without changing the body.
                QueryMemberInfoReq request = GetParamObject<QueryMemberInfoReq>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // The CRM call differs from GetVipCard only in the shape of its result. The
                    // success and failure handling that follows is the same.
                    ret = CrmQuery.GetVipCardList(
                        request,
                        ref vipCardData,
                        ref msg);
                    if (ret)
                    {
                        // The whole list is passed to MakeResponseData as one object, so the
                        // payload shape is decided there, not per card.
                        result.Data = MakeResponseData(vipCardData);
                        result.Code = "0";
                        result.Msg = "成功";
                    }
                    else
                    {
                        result.Code = msg.code;
                        result.Msg = msg.msg;
                        result.Tips = msg.tips;
                    }
                }
                else
                {
                    // Parse errors are reported with the code, message and tips from
                    // GetParamObject, exactly as in GetVipCard.
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    result.Tips = msg.tips;
                }
            }
            catch (Exception ex)
            {
                // This uses the same log key layout as GetVipCard, so both card queries can be
                // traced under the path plus _request key.
                LogHelper.Info(LocalPath + "_request", RequestId, " 异常【" + ex.Message + "】");
                result.Code = "E3001";
                result.Msg = "查询会员信息,发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }



        /// <summary>
        /// 查询会员卡券
        /// </summary>
        /// <returns></returns>
        [Route("GetVipCoupon")]
        [HttpPost()]
        public ResultInfo<object> GetVipCoupon()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            // Holds the coupon result handed back by CrmQuery.GetVipCoupon. It is only read when
            // the call reports success.
            R_QueryVipCoupon response = null;
            bool ret = false;

            try
            {
                QueryMemberInfoReq request = GetParamObject<QueryMemberInfoReq>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // This handler uses the same member query request as the card endpoints; which
                    // fields matter is left to CrmQuery.GetVipCoupon.
                    ret = CrmQuery.GetVipCoupon(
                    request,
                    ref response,
                    ref msg);
                    if (ret)
                    {
                        // Data first receives the raw response and is then replaced by
                        // MakeResponseData's return value. The first assignment exists only to
                        // feed the second, and the same two-step pattern is repeated in most
                        // handlers below.
                        result.Data = response;
                        result.Data = MakeResponseData(result.Data);
                        result.Code = "0";
                        result.Msg = "成功";
                    }
                    else
                    {
                        result.Code = msg.code;
                        result.Msg = msg.msg;
                        result.Tips = msg.tips;
                    }
                }
                else
                {
                    // On a parse failure only the code and message are copied, so Tips keeps
                    // whatever default a new ResultInfo has. The CRM failure branch above does
                    // copy tips.
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                }
        }
            catch (Exception ex)
            {
                // From here on, exceptions are logged with a different argument layout than in the
                // two card queries: request id and path together first, the message second, and a
                // third argument, here "Crm_log".
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "Crm_log");
                result.Code = "E3001";
                result.Msg = "查询会员卡券，发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }

        /// <summary>
        /// 查询储值卡
        /// </summary>
        /// <returns></returns>
        [Route("GetCashCard")]
        [HttpPost()]
        public ResultInfo<object> GetCashCard()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            // Holds the stored-value card result from CrmQuery.GetCashCard. It is read only when
            // the call returns true.
            R_QueryCashCard response = null;
            bool ret = false;

            try
            {
                QueryMemberInfoReq request = GetParamObject<QueryMemberInfoReq>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // The stored-value card lookup reuses the member query request type, and
                    // CrmQuery.GetCashCard decides which of its fields are needed.
                    ret = CrmQuery.GetCashCard(
                    request,
                    ref response,
                    ref msg);
                    if (ret)
                    {
                        result.Data = response;
                        result.Data = MakeResponseData(result.Data);
                        result.Code = "0";
                        result.Msg = "成功";
                    }
                    else
                    {
                        result.Code = msg.code;
                        result.Msg = msg.msg;
                        result.Tips = msg.tips;
                    }
                }
                else
                {
                    // As in GetVipCoupon, a parse failure copies only code and message into the
                    // envelope.
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "Crm_log");
                result.Code = "E3001";
                result.Msg = "查询储值卡，发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }

        /// <summary>
        /// 查询编码券
        /// </summary>
        /// <returns></returns>
        [Route("GetCodedCoupon")]
        [HttpPost()]
        public ResultInfo<object> GetCodedCoupon()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            // The route is named GetCodedCoupon, but the backend call below is
            // CrmQuery.GetCouponCode, and its result type is R_QueryCouponCode.
            R_QueryCouponCode response = null;
            bool ret = false;

            try
            {
                QueryMemberInfoReq request = GetParamObject<QueryMemberInfoReq>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // The result of the CrmQuery call drives the nested success and failure
                    // branches below, the same way as in the earlier query handlers.
                    ret = CrmQuery.GetCouponCode(
                    request,
                    ref response,
                    ref msg);
                    if (ret)
                    {
                        result.Data = response;
                        result.Data = MakeResponseData(result.Data);
                        result.Code = "0";
                        result.Msg = "成功";
                    }
                    else
                    {
                        result.Code = msg.code;
                        result.Msg = msg.msg;
                        result.Tips = msg.tips;
                    }
                }
                else
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                }
            }
            catch (Exception ex)
            {
                // This catch passes "crm" rather than "Crm_log" as the third logging argument, as
                // do the handlers that follow.
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "crm");
                result.Code = "E3001";
                result.Msg = "查询编码券，发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }

        /// <summary>
        /// 在途券查询
        /// </summary>
        /// <returns></returns>
        [Route("GetWaitCoupon")]
        [HttpPost()]
        public ResultInfo<object> GetWaitCoupon()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            R_QueryWaitCoupon response = null;
            // ret must start false. In this handler the success test sits outside the msg check,
            // and a parse failure relies on ret staying false to fall into the error branch.
            bool ret = false;

            try
            {
                QueryMemberInfoReq request = GetParamObject<QueryMemberInfoReq>(LocalPath, false, out msg, true, true, true);
                // The CRM call runs only when parsing succeeded. Otherwise control drops straight
                // to the ret test with ret still false.
                if (msg == null)
                {
                    ret =  CrmQuery.GetWaitCoupon(
                    request,
                    ref response,
                    ref msg);
                }
               
                // Having a single success test serves both paths. A parse failure and a CRM
                // failure both end in the else branch, each with msg set by the step that failed.
                if (ret)
                {
                    result.Data = response;
                    result.Data = MakeResponseData(result.Data);
                    result.Code = "0";
                    result.Msg = "成功";
                }
                else
                {
                    // Unlike the nested handlers, a parse failure here also copies tips, because
                    // both failure kinds share this branch.
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    result.Tips = msg.tips;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "crm");
                result.Code = "E3001";
                result.Msg = "查询编码券，发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }

        /// <summary>
        /// 后刷卡,查询会员信息
        /// </summary>
        /// <returns></returns>
        [Route("GetVipCardToGrantVoucher")]
        [HttpPost()]
        public ResultInfo<object> GetVipCardToGrantVoucher()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            // A single VipCard, as in GetVipCard, but obtained through
            // CrmQuery.GetVipCardToGrantVoucher after the member's card is presented.
            VipCard response = null;
            bool ret = false;

            try
            {
                QueryMemberInfoReq request = GetParamObject<QueryMemberInfoReq>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // The card lookup for granting vouchers goes through its own CrmQuery method,
                    // although it uses the same request and response types as the plain card
                    // query.
                    ret = CrmQuery.GetVipCardToGrantVoucher(
                    request,
                    ref response,
                    ref msg);
                }

                // This handler uses the same flattened branching as GetWaitCoupon, so parse errors
                // reach the else branch through ret staying false.
                if (ret)
                {
                    result.Data = response;
                    result.Data = MakeResponseData(result.Data);
                    result.Code = "0";
                    result.Msg = "成功";
                }
                else
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    result.Tips = msg.tips;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "crm");
                result.Code = "E3001";
                result.Msg = "后刷卡查询会员，发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }


        /// <summary>
        /// 钱买分查询
        /// </summary>
        /// <returns></returns>
        [Route("QueryBuyCentNeedMoney")]
        [HttpPost()]
        public ResultInfo<object> QueryBuyCentNeedMoney()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            BuyCentNeedMoneyResponse response = null;
            bool ret = false;

            try
            {
                // This request type is specific to the money-for-points query, unlike the shared
                // QueryMemberInfoReq used by the lookups above.
                BuyCentNeedMoneyRequest request = GetParamObject<BuyCentNeedMoneyRequest>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // This goes through CrmDeal rather than CrmQuery. The handler treats both the
                    // same: a bool result, a ref response and a ref msg.
                    ret =CrmDeal.BackQueryBuyCentNeedMoney(
                    request,
                    ref response,
                    ref msg);
                }

                // Parse failures and CRM failures both reach the else branch here, because ret is
                // only set when msg was null.
                if (ret)
                {
                    result.Data = response;
                    result.Data = MakeResponseData(result.Data);
                    result.Code = "0";
                    result.Msg = "成功";
                }
                else
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    result.Tips = msg.tips;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "crm");
                result.Code = "E3001";
                result.Msg = "查询钱买分，发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }

        /// <summary>
        /// 钱买分
        /// </summary>
        /// <returns></returns>
        [Route("ProcMoneyToCent")]
        [HttpPost()]
        public ResultInfo<object> ProcMoneyToCent()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            ProcMoneyToCentResponse response = null;
            bool ret = false;

            try
            {
                // The request type for the purchase itself, which is separate from
                // BuyCentNeedMoneyRequest used by the preceding query endpoint.
                ProcMoneyToCentRequest request = GetParamObject<ProcMoneyToCentRequest>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // CrmDeal.BackProcMoneyToCent performs the purchase. The handler adds no step
                    // of its own before or after it.
                    ret = CrmDeal.BackProcMoneyToCent(
                    request,
                    ref response,
                    ref msg);
                }

                if (ret)
                {
                    result.Data = response;
                    result.Data = MakeResponseData(result.Data);
                    result.Code = "0";
                    result.Msg = "成功";
                }
                else
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    result.Tips = msg.tips;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "crm");
                result.Code = "E3001";
                result.Msg = "钱买分，发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }


        /// <summary>
        /// 积分返利
        /// </summary>
        /// <returns></returns>
        [Route("ProcJFFL")]
        [HttpPost()]
        public ResultInfo<object> ProcJFFL()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            ProcJFFLResponse response = null;
            bool ret = false;

            try
            {
                // The rebate request type is parsed the same way as every other request in this
                // controller.
                ProcJFFLRequest request = GetParamObject<ProcJFFLRequest>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // The rebate is first processed by the CRM. Only if it returns true is the
                    // follow-up save below attempted.
                    ret = CrmDeal.BackProcJFFL(
                    request,
                    ref response,
                    ref msg);

                    if (ret)
                    {
                        string orderid;
                        // The response is stored as JSON through SaveOtherInfo, with 0 as the
                        // first argument and the response's JFFLJlbh as the last. The save's bool
                        // replaces ret and its MsgInfo replaces msg. A failed save therefore turns
                        // the whole reply into an error carrying the save's message, even though
                        // the CRM rebate already went through. If response were null, reading
                        // JFFLJlbh would throw and end in E3001.
                        ret = BaseService.Common.DB.OTHERINFO_DB.SaveOtherInfo(0, CommonService.Utils.Common.JsonHelper.ToJson(response), out orderid, out msg, response.JFFLJlbh.ToString());
                    }
                }

                // ret here reflects both the CRM call and the save, so success requires both to
                // have returned true.
                if (ret)
                {
                    result.Data = response;
                    result.Data = MakeResponseData(result.Data);
                    result.Code = "0";
                    result.Msg = "成功";
                }
                else
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    result.Tips = msg.tips;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "crm");
                result.Code = "E3001";
                result.Msg = "积分返利，发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }


        /// <summary>
        /// 取消钱买分
        /// </summary>
        /// <returns></returns>
        [Route("ProcCancelMoneyToCent")]
        [HttpPost()]
        public ResultInfo<object> ProcCancelMoneyToCent()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            ProcCancelMoneyToCentResponse response = null;
            bool ret = false;

            try
            {
                // The cancel request type carries sktno and whatever else
                // CrmDeal.ProcCancelMoneyToCent needs.
                ProcCancelMoneyToCentRequest request = GetParamObject<ProcCancelMoneyToCentRequest>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // The cancellation is a single CRM call. No local record is written or updated
                    // afterwards.
                    ret = CrmDeal.ProcCancelMoneyToCent(
                    request,
                    ref response,
                    ref msg);
                }

                if (ret)
                {
                    result.Data = response;
                    result.Data = MakeResponseData(result.Data);
                    result.Code = "0";
                    result.Msg = "成功";
                }
                else
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    result.Tips = msg.tips;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "crm");
                result.Code = "E3001";
                result.Msg = "取消钱买分，发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }

        /// <summary>
        /// 钱买券查询
        /// </summary>
        /// <returns></returns>
        [Route("QueryMoneyToBuyVoucher")]
        [HttpPost()]
        public ResultInfo<object> QueryMoneyToBuyVoucher()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            QueryMoneyToVoucherResponse response = null;
            bool ret = false;

            try
            {
                // This query request type is separate from PrepareMoneyToVoucherRequest and
                // P_CommitMoneyToVoucher, which are used by the later steps of the
                // money-for-voucher flow.
                QueryMoneyToVoucherRequest request = GetParamObject<QueryMoneyToVoucherRequest>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // CrmDeal.QueryMoneyToBuyVoucher fills response on success. The handler passes
                    // it on without inspecting any field.
                    ret = CrmDeal.QueryMoneyToBuyVoucher(
                    request,
                    ref response,
                    ref msg);
                }

                if (ret)
                {
                    result.Data = response;
                    result.Data = MakeResponseData(result.Data);
                    result.Code = "0";
                    result.Msg = "成功";
                }
                else
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    result.Tips = msg.tips;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "crm");
                result.Code = "E3001";
                result.Msg = "查询钱买券发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }


        /// <summary>
        /// 准备提交钱买券
        /// </summary>
        /// <returns></returns>
        [Route("PrepareMoneyToBuyVoucher")]
        [HttpPost()]
        public ResultInfo<object> PrepareMoneyToBuyVoucher()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            PrepareMoneyToVoucherResponse response = null;
            bool ret = false;

            try
            {
                PrepareMoneyToVoucherRequest request = GetParamObject<PrepareMoneyToVoucherRequest>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // This is the prepare step of the money-for-voucher trade. The commit and
                    // cancel endpoints that follow both take P_CommitMoneyToVoucher.
                    ret = CrmDeal.PrepareMoneyToBuyVoucher(
                    request,
                    ref response,
                    ref msg);
                }

                if (ret)
                {
                    result.Data = response;
                    result.Data = MakeResponseData(result.Data);
                    result.Code = "0";
                    result.Msg = "成功";
                }
                else
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    result.Tips = msg.tips;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "crm");
                result.Code = "E3001";
                result.Msg = "准备提交钱买券发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }


        /// <summary>
        /// 提交钱买券
        /// </summary>
        /// <returns></returns>
        [Route("CommitMoneyToBuyVoucher")]
        [HttpPost()]
        public ResultInfo<object> CommitMoneyToBuyVoucher()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            R_CommitMoneyToVoucher response = null;
            bool ret = false;

            try
            {
                // The commit request type is shared with CancelMoneyToBuyVoucher, so a client can
                // send the same body shape to either route.
                P_CommitMoneyToVoucher request = GetParamObject<P_CommitMoneyToVoucher>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // The commit result is returned as it is. No local record is written here,
                    // unlike the gift and stored-value handlers further down.
                    ret = CrmDeal.CommitMoneyToBuyVoucher(
                    request,
                    ref response,
                    ref msg);
                }

                if (ret)
                {
                    result.Data = response;
                    result.Data = MakeResponseData(result.Data);
                    result.Code = "0";
                    result.Msg = "成功";
                }
                else
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    result.Tips = msg.tips;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "crm");
                result.Code = "E3001";
                result.Msg = "提交钱买券发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }


        /// <summary>
        /// 撤销取消钱买券
        /// </summary>
        /// <returns></returns>
        [Route("CancelMoneyToBuyVoucher")]
        [HttpPost()]
        public ResultInfo<object> CancelMoneyToBuyVoucher()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            R_CommitMoneyToVoucher response = null;
            bool ret = false;

            try
            {
                // This handler takes the same P_CommitMoneyToVoucher body as the commit endpoint
                // and returns the same R_CommitMoneyToVoucher type.
                P_CommitMoneyToVoucher request = GetParamObject<P_CommitMoneyToVoucher>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // The only difference from CommitMoneyToBuyVoucher is the CrmDeal method
                    // called. Parsing, branching and logging are identical.
                    ret = CrmDeal.CancelMoneyToBuyVoucher(
                    request,
                    ref response,
                    ref msg);
                }

                if (ret)
                {
                    result.Data = response;
                    result.Data = MakeResponseData(result.Data);
                    result.Code = "0";
                    result.Msg = "成功";
                }
                else
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    result.Tips = msg.tips;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "crm");
                result.Code = "E3001";
                result.Msg = "撤销取消钱买券发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }


        /// <summary>
        /// 撤销交易标志
        /// </summary>
        /// <returns></returns>
        [Route("CancelCRMJYBZ")]
        [HttpPost()]
        public ResultInfo<object> CancelCRMJYBZ()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            // response is not assigned anywhere in this method, so on success Data is whatever
            // MakeResponseData returns for null.
            R_CancelCRMJYBZ response = null;
            bool ret = false;
            // msg1 collects the text from CheckCRMJYBZIsExist1. It starts empty and is what the
            // failure branch reports.
            string msg1 = "";

            try
            {
                P_CancelCRMJYBZ request = GetParamObject<P_CancelCRMJYBZ>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // The same sktno is checked with the values 0, 1, 5 and 8 in turn. Each later
                    // check runs only if the previous one returned true, so the first false stops
                    // the chain and leaves its text in msg1. For example, if the check with 1
                    // returns false, the checks with 5 and 8 never run.
                    ret = CrmDeal.CheckCRMJYBZIsExist1(request.sktno, 0,out msg1);
                    if (ret)
                    {
                        ret = CrmDeal.CheckCRMJYBZIsExist1(request.sktno, 1, out msg1);
                    }
                    if (ret)
                    {
                        ret = CrmDeal.CheckCRMJYBZIsExist1(request.sktno, 5, out msg1);
                    }

                    if (ret)
                    {
                        ret = CrmDeal.CheckCRMJYBZIsExist1(request.sktno, 8, out msg1);
                    }
                }

                // Success here means every one of the four checks returned true for the given
                // sktno.
                if (ret)
                {
                    result.Data = response;
                    result.Data = MakeResponseData(result.Data);
                    result.Code = "0";
                    result.Msg = "成功";
                }
                else
                {
                    // This branch reports a fixed code "1" and msg1, not msg. If parsing failed,
                    // no check ran and msg1 is still "", so the reply carries code "1" with an
                    // empty message, and the parse MsgInfo is not copied.
                    result.Code = "1";
                    result.Msg = msg1;
                    result.Tips = "";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "crm");
                result.Code = "E3001";
                result.Msg = "crm冲正发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }


        /// <summary>
        /// 折扣券查询
        /// </summary>
        /// <returns></returns>
        [Route("QueryDiscountCoupon")]
        [HttpPost()]
        public ResultInfo<object> QueryDiscountCoupon()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            DiscountCoupon response = null;
            bool ret = false;

            try
            {
                // The discount coupon query uses its own request type and returns a single
                // DiscountCoupon object.
                QueryDiscountCouponInfoReq request = GetParamObject<QueryDiscountCouponInfoReq>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // The lookup goes through CrmQuery, as the other read-style endpoints do, but
                    // uses the flattened branching for parse errors.
                    ret = CrmQuery.GetDiscountCoupon(
                    request,
                    ref response,
                    ref msg);
                }

                if (ret)
                {
                    result.Data = response;
                    result.Data = MakeResponseData(result.Data);
                    result.Code = "0";
                    result.Msg = "成功";
                }
                else
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    result.Tips = msg.tips;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "crm");
                result.Code = "E3001";
                result.Msg = "查询钱买券发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }


        /// <summary>
        /// 完善会员
        /// </summary>
        /// <returns></returns>
        [Route("FinishMember")]
        [HttpPost()]
        public ResultInfo<object> FinishMember()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            R_FinishMember response = null;
            bool ret = false;

            try
            {
                P_FinishMember request = GetParamObject<P_FinishMember>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // The member profile update is sent to the CRM first. The save below runs only
                    // if it succeeds.
                    ret = CrmDeal.FinishMember(
                    request,
                    ref response,
                    ref msg);

                    if (ret)
                    {
                        string orderid;
                        // The response JSON is saved through SaveOtherInfo with 1 as the first
                        // argument and an empty string as the last. As in ProcJFFL, the save's
                        // bool and MsgInfo overwrite ret and msg, so a failed save makes the reply
                        // an error after the CRM has already applied the update.
                        ret = BaseService.Common.DB.OTHERINFO_DB.SaveOtherInfo(1, CommonService.Utils.Common.JsonHelper.ToJson(response), out orderid, out msg, "");
                    }
                }

                if (ret)
                {
                    result.Data = response;
                    result.Data = MakeResponseData(result.Data);
                    result.Code = "0";
                    result.Msg = "成功";
                }
                else
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    result.Tips = msg.tips;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "crm");
                result.Code = "E3001";
                result.Msg = "完善会员，发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }


        #endregion

        #region 老版会员相关接口封装,cy_crm_web,cy_pos_web项目合并

        #region 用户登兑换券--手刷和扫码兑换

        /// <summary>
        /// 查询会员可兑换礼品
        /// </summary>
        /// <returns></returns>
        [Route("QueryMemberGift")]
        [HttpPost()]
        public ResultInfo<object> QueryMemberGift()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            R_QueryMemberGift response = null;
            bool ret = false;

            try
            {
                // The gift query request parsing follows the same pattern as the rest of the
                // controller.
                P_QueryMemberGift request = GetParamObject<P_QueryMemberGift>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // CrmDeal.QueryMemberGift returns the gifts the member can exchange. The
                    // handler only wraps the result.
                    ret = CrmDeal.QueryMemberGift(
                    request,
                    ref response,
                    ref msg);
                }

                if (ret)
                {
                    result.Data = response;
                    result.Data = MakeResponseData(result.Data);
                    result.Code = "0";
                    result.Msg = "成功";
                }
                else
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    result.Tips = msg.tips;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "crm");
                result.Code = "E3001";
                result.Msg = "查询会员可兑换礼品，发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }

        /// <summary>
        /// 会员礼品兑换
        /// </summary>
        /// <returns></returns>
        [Route("ExchangeGift")]
        [HttpPost()]
        public ResultInfo<object> ExchangeGift()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            R_ExchangeGift response = null;
            bool ret = false;

            try
            {
                P_ExchangeGift request = GetParamObject<P_ExchangeGift>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // The exchange is carried out in the CRM first. The local exchange record
                    // below is written only after it succeeds.
                    ret = CrmDeal.ExchangeGift(
                    request,
                    ref response,
                    ref msg);
                    if (ret)
                    {
                        // The exchange is recorded with the used status, converted from the enum's
                        // integer to text, and a last argument of 1. The call's result replaces
                        // ret and its MsgInfo replaces msg, so if the record cannot be written the
                        // POS receives an error even though the CRM exchange is already done.
                        ret = CrmDeal.WriteExchangeGiftJL(request, response, ((int)Constant.Status.Status_Used).ToString(), 1, out msg);
                    }
                }

                if (ret)
                {
                    result.Data = response;
                    result.Data = MakeResponseData(result.Data);
                    result.Code = "0";
                    result.Msg = "成功";
                }
                else
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    result.Tips = msg.tips;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "crm");
                result.Code = "E3001";
                result.Msg = "会员礼品兑换，发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }


        /// <summary>
        /// 查询会礼品券
        /// </summary>
        /// <returns></returns>
        [Route("QueryGiftCoupon")]
        [HttpPost()]
        public ResultInfo<object> QueryGiftCoupon()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            QueryGiftCouponResponse response = null;
            bool ret = false;

            try
            {
                // This query request type is separate from the prepare and commit request types
                // used by the next two endpoints.
                QueryGiftCouponRequest request = GetParamObject<QueryGiftCouponRequest>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // The gift coupon lookup goes through CrmQuery. Its response is returned as it
                    // is, with nothing written afterwards.
                    ret = CrmQuery.QueryGiftCoupon(
                    request,
                    ref response,
                    ref msg);
                }

                if (ret)
                {
                    result.Data = response;
                    result.Data = MakeResponseData(result.Data);
                    result.Code = "0";
                    result.Msg = "成功";
                }
                else
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    result.Tips = msg.tips;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "crm");
                result.Code = "E3001";
                result.Msg = "查询礼品券，发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }

        /// <summary>
        /// 礼品券交易准备
        /// </summary>
        /// <returns></returns>
        [Route("PrepareGiftCoupon")]
        [HttpPost()]
        public ResultInfo<object> PrepareGiftCoupon()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            PrepareToGiftCouponResponse response = null;
            bool ret = false;

            try
            {
                PrepareToGiftCouponRequest request = GetParamObject<PrepareToGiftCouponRequest>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // This is the first step of a two-step gift coupon trade. CommitGiftCoupon
                    // later completes or cancels what this step set up.
                    ret = CrmDeal.PrepareGiftCoupon(
                    request,
                    ref response,
                    ref msg);

                    // The exchange record is built and written inside its own try block with an
                    // empty catch. Any exception there is dropped, ret stays true, and the prepare
                    // reply depends only on the CRM call.
                    if (ret)
                    {
                        //记录兑换记录
                        try
                        {
                            // Request fields are mapped onto the exchange-gift shape that
                            // WriteExchangeGiftJL expects: sktno becomes pos_id, storeCode becomes
                            // store_code, cashierCode becomes person_id and accountDate becomes
                            // sj.
                            P_ExchangeGift p_ExchangeGift = new P_ExchangeGift();
                            p_ExchangeGift.pos_id = request.sktno;
                            p_ExchangeGift.store_code = request.storeCode;
                            p_ExchangeGift.person_id = request.cashierCode;
                            p_ExchangeGift.sj = request.accountDate;
                            p_ExchangeGift.giftList = new List<GiftItem>();
                            // Each coupon becomes one GiftItem. Its code fills both gift_number
                            // and gift_id, and inx is stored as text, so three coupons in the
                            // request give a giftList of three items.
                            foreach (GiftCoupon coupon in request.couponList)
                            {
                                GiftItem giftItem = new GiftItem();
                                giftItem.gift_number = coupon.code;
                                giftItem.gift_id = coupon.code;
                                giftItem.inx = coupon.inx.ToString();
                                p_ExchangeGift.giftList.Add(giftItem);
                            }

                            // An exchange result is built locally, because the prepare response
                            // has a different type from what WriteExchangeGiftJL takes.
                            R_ExchangeGift r_ExchangeGift = new R_ExchangeGift();
                            // Only crm_bill_id is set on this constructed result, taken from the
                            // CRM's server_transaction_id.
                            r_ExchangeGift.crm_bill_id = response.server_transaction_id.ToString();

                            // The record is written with the pending status and a last argument of
                            // 0, whereas ExchangeGift uses the used status and 1. The bool result
                            // is not kept, and any msg this call sets is never read, because ret
                            // is still true.
                            CrmDeal.WriteExchangeGiftJL(p_ExchangeGift, r_ExchangeGift, ((int)Constant.Status.Status_Wait_Used).ToString(), 0, out msg);
                        }
                        catch { }
                    }
                }

                if (ret)
                {
                    result.Data = response;
                    result.Data = MakeResponseData(result.Data);
                    result.Code = "0";
                    result.Msg = "成功";
                }
                else
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    result.Tips = msg.tips;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "crm");
                result.Code = "E3001";
                result.Msg = "礼品券交易准备，发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }


        /// <summary>
        /// 礼品券交易提交
        /// </summary>
        /// <returns></returns>
        [Route("CommitOrCancelToGiftCoupon")]
        [HttpPost()]
        public ResultInfo<object> CommitGiftCoupon()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            CommitOrCancelToGiftCouponResponse response = null;
            bool ret = false;

            try
            {
                // A single request type serves both outcomes of the gift coupon trade. Its step
                // field chooses between commit and cancel.
                CommitOrCancelToGiftCouponRequest request = GetParamObject<CommitOrCancelToGiftCouponRequest>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // CrmDeal.CommitOrCancelGiftCoupon receives the request unchanged, including
                    // step, and completes or cancels the prepared trade in the CRM.
                    ret = CrmDeal.CommitOrCancelGiftCoupon(
                    request,
                    ref response,
                    ref msg);

                    if (ret)
                    {
                        //修改兑换记录
                        int status = 1;
                        // step is lowercased before the comparison, so "Cancel" or "CANCEL" give
                        // status 2 and any other value, such as "commit", keeps status 1. If step
                        // were null, ToLower would throw and the catch would return E3001.
                        if (request.step.ToLower() == "cancel")
                        {
                            status = 2;

                        }
                        // The record update is keyed by sktno, storeCode, transId and the pending
                        // status that PrepareGiftCoupon writes, and moves that record to status 1
                        // or 2. Its result is not assigned to ret, so the reply reflects only the
                        // CRM call.
                        CrmDeal.UpdateEXCHANGEGIFT_CRM(request.sktno, request.storeCode, request.transId.ToString(), ((int)Constant.Status.Status_Wait_Used).ToString(), status, out msg);
                    }
                }

                if (ret)
                {
                    result.Data = response;
                    result.Data = MakeResponseData(result.Data);
                    result.Code = "0";
                    result.Msg = "成功";
                }
                else
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    result.Tips = msg.tips;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "crm");
                result.Code = "E3001";
                result.Msg = "礼品券交易提交，发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }


        /// <summary>
        /// 储值卡充值
        /// </summary>
        /// <returns></returns>
        [Route("czkSaveMoney")]
        [HttpPost()]
        public ResultInfo<object> CZKSaveMoney()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            R_CZKSaveMoney response = null;
            bool ret = false;

            try
            {
                // The top-up request is parsed into P_CZKSaveMoney. The same object is passed both
                // to the CRM and to the record writer below.
                P_CZKSaveMoney request = GetParamObject<P_CZKSaveMoney>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // The CRM applies the stored-value top-up first, and the record below is
                    // written only after it succeeds.
                    ret = CrmDeal.CZKSaveMoney(
                    request,
                    ref response,
                    ref msg);
                    if (ret)
                    {
                        // The top-up is recorded from both the request and the CRM response. The
                        // writer's bool and MsgInfo replace ret and msg, so a failed write returns
                        // an error for a top-up the CRM has already accepted.
                        ret = CrmDeal.WriteCZKSaveMoneyJL(request, response, out msg);
                    }
                }

                if (ret)
                {
                    result.Data = response;
                    result.Data = MakeResponseData(result.Data);
                    result.Code = "0";
                    result.Msg = "成功";
                }
                else
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    result.Tips = msg.tips;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "crm");
                result.Code = "E3001";
                result.Msg = "会员充值，发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }


        /// <summary>
        /// 储值卡充值对账查询
        /// </summary>
        /// <returns></returns>
        [Route("czkSaveMoneyCheck")]
        [HttpPost()]
        public ResultInfo<object> CZKSaveMoneyCheck()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            R_CZKSaveMoneyCheck response = null;
            bool ret = false;

            try
            {
                // The reconciliation request type is separate from the top-up request that
                // CZKSaveMoney takes.
                P_CZKSaveMoneyCheck request = GetParamObject<P_CZKSaveMoneyCheck>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // Unlike CZKSaveMoney, no record is written after this call; the CRM result is
                    // returned as it is.
                    ret = CrmDeal.CZKSaveMoneyCheck(
                    request,
                    ref response,
                    ref msg);
                }

                if (ret)
                {
                    result.Data = response;
                    result.Data = MakeResponseData(result.Data);
                    result.Code = "0";
                    result.Msg = "成功";
                }
                else
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    result.Tips = msg.tips;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "crm");
                result.Code = "E3001";
                result.Msg = "会员充值对账，发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }


        /// <summary>
        /// 储值卡流水上传并扣款
        /// </summary>
        /// <returns></returns>
        [Route("czkDump")]
        [HttpPost()]
        public ResultInfo<object> CZKDump()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            R_CZKDump response = null;
            bool ret = false;

            try
            {
                // The body carries the stored-value transactions to upload and charge, parsed into
                // P_CZKDump.
                P_CZKDump request = GetParamObject<P_CZKDump>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // The CRM uploads the transactions and charges the card before anything is
                    // recorded.
                    ret = CrmDeal.CZKDump(
                    request,
                    ref response,
                    ref msg);
                    if (ret)
                    {
                        // As with the top-up, a failed WriteCZKDumpJL replaces ret and msg, so the
                        // reply becomes an error after the CRM has already charged the card.
                        ret = CrmDeal.WriteCZKDumpJL(request, response, out msg);
                    }
                }

                if (ret)
                {
                    result.Data = response;
                    result.Data = MakeResponseData(result.Data);
                    result.Code = "0";
                    result.Msg = "成功";
                }
                else
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    result.Tips = msg.tips;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "crm");
                result.Code = "E3001";
                result.Msg = "会员充值对账，发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <returns></returns>
        [Route("SendMessage")]
        [HttpPost()]
        public ResultInfo<object> SendMessage()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            // The declared response type is the gift coupon commit type, but no call assigns it,
            // so on success Data is whatever MakeResponseData returns for null.
            CommitOrCancelToGiftCouponResponse response = null;
            bool ret = false;

            try
            {
                SendMessageRequest request = GetParamObject<SendMessageRequest>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // CrmDeal.SendMessage takes only the request and msg. Its bool alone decides
                    // between code "0" and the copied MsgInfo fields.
                    ret = CrmDeal.SendMessage(
                   request,
                    ref msg);
                }

                if (ret)
                {
                    result.Data = response;
                    result.Data = MakeResponseData(result.Data);
                    result.Code = "0";
                    result.Msg = "成功";
                }
                else
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    result.Tips = msg.tips;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "crm");
                result.Code = "E3001";
                result.Msg = "礼品券交易提交，发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }
        #endregion

        /// <summary>
        /// 积分兑换
        /// </summary>
        /// <returns></returns>
        [Route("CentToCoupon")]
        [HttpPost()]
        public ResultInfo<object> CentToCoupon()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            // No response variable is declared here, because CrmQuery.CentToCoupon hands back only
            // a bool and a MsgInfo.
            bool ret = false;

            try
            {
                CentToCouponRequest request = GetParamObject<CentToCouponRequest>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // The points-to-coupon exchange goes through CrmQuery, not CrmDeal, although
                    // it changes data rather than reading it.
                    ret = CrmQuery.CentToCoupon(
                    request,
                     ref msg);
                }

                // On success only Code and Msg are set; Data is left as a new ResultInfo leaves
                // it, and MakeResponseData is not called.
                if (ret)
                {
                    result.Code = "0";
                    result.Msg = "成功";
                }
                else
                {
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                    result.Tips = msg.tips;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "crm");
                result.Code = "E3001";
                result.Msg = "积分兑换，发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }


        /// <summary>
        /// 查询礼品卡
        /// </summary>
        /// <returns></returns>
        [Route("QueryGiftCard")]
        [HttpPost()]
        public ResultInfo<object> QueryGiftCard()
        {
            string LocalPath = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> result = new ResultInfo<object>();
            MsgInfo msg = null;
            // A list of gift card results. Like GetVipCardList, the whole list is wrapped as a
            // single payload.
            List<R_QueryGiftCard> response = null;
            bool ret = false;

            try
            {
                QueryGiftCard request = GetParamObject<QueryGiftCard>(LocalPath, false, out msg, true, true, true);
                if (msg == null)
                {
                    // This handler uses the nested branching of the early card queries, so parse
                    // and CRM failures are handled in separate branches.
                    ret = CrmQuery.QueryGiftCard(
                    request,
                    ref response,
                    ref msg);
                    if (ret)
                    {
                        result.Data = response;
                        result.Data = MakeResponseData(result.Data);
                        result.Code = "0";
                        result.Msg = "成功";
                    }
                    else
                    {
                        result.Code = msg.code;
                        result.Msg = msg.msg;
                        result.Tips = msg.tips;
                    }
                }
                else
                {
                    // As in GetVipCoupon, a parse failure copies only code and message, leaving
                    // Tips unset.
                    result.Code = msg.code;
                    result.Msg = msg.msg;
                }
            }
            catch (Exception ex)
            {
                // This catch logs with "Crm_log", like the coupon and cash card queries, rather
                // than "crm".
                LogHelper.Info(RequestId + ": 接口方法：" + LocalPath, " 异常【" + ex.Message + "】", "Crm_log");
                result.Code = "E3001";
                result.Msg = "查询礼品卡卡，发生异常";
            }
            stopwatch.Stop();
            string processtimeString = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(LocalPath + "_response]_processTime[" + processtimeString + "]_", RequestId, result);
            return result;
        }


    }
    #endregion
}
