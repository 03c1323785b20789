/*
 * Connects the order service to Alipay mini-program login, phone-number member binding, trade
 * creation and trade status queries, through two routes: the ExternalApiLib wrapper, fed by
 * GetExternalApiRequestParam from the channel record and the store's pay configuration, and direct
 * Alipay SDK DefaultAopClient calls with explicit keys. Login turns a mini-program code (or an
 * already known user id) into a user id, looks up the bound member and issues or reuses a member
 * token. QueryZFBLoginMember decrypts the phone number, finds or opens a CRM card and writes it
 * back to the member record. Trade creation and query build JSON biz content by hand and map
 * Alipay responses onto PosO2OResponse_zfb plus an int or SuccessType result.
 */
using BaseService.Common;
using CommonService;
using CommonService.CrmData;
using CommonService.PubData;
using CommonService.Utils.Common;
using static CommonService.Utils.Common.ConfigData;
using CrmService.Query;
using static OrderService.Data.SMG_Data;
using Aop.Api;
using Aop.Api.Request;
using Aop.Api.Response;
using PaymentLib;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;

namespace OrderService.Common
{
    /// <summary>
    /// Stateless static helpers; the only shared state is the IsCreateMember setting read from
    /// configuration.
    /// </summary>
    public class GetZFBInfo
    {
        //获取支付宝支付请求参数
        public static ExternalApiLib.ExternalApiRequestParam GetExternalApiRequestParam(string ddly, PayBaseInfo _payBaseInfo)
        {
            // Fixed gateway settings are written first, then the channel app id and secret, then
            // the pay-configuration entries. Each later step overwrites an earlier one where
            // fields overlap. The method always returns a new object, even when both lookups find
            // nothing, in which case only the fixed fields are set.
            ExternalApiLib.ExternalApiRequestParam _requestParam = new ExternalApiLib.ExternalApiRequestParam();
            _requestParam.configType = "alipay";
            _requestParam.charset = "GBK";
            _requestParam.grantType = "authorization_code";
            _requestParam.signType = "RSA2";
            _requestParam.format = "json";
            _requestParam.foreignSystemUrl = "https://openapi.alipay.com/gateway.do";
            // The channel record for ddly supplies the default app id and secret; a null record
            // leaves them unset.
            B2C_WXInfo _wxInfo = GetWeiXinInfo.GetWxOneInfo(ddly);
            if (_wxInfo != null)
            {
                _requestParam.appId = _wxInfo.appid;
                _requestParam.appSecret = _wxInfo.appsecret;
            }
            if (_payBaseInfo != null)
            {
                // SubAppid, when present in AppPram, replaces the channel app id, so it must be
                // applied after the channel lookup.
                if (_payBaseInfo.AppPram.ContainsKey("SubAppid"))
                {
                    _requestParam.appId = _payBaseInfo.AppPram["SubAppid"];
                }
                if (_payBaseInfo.AppPram.ContainsKey("ALIPAY_PRIVATE_KEY"))
                {
                    // The four key entries are passed through CommonUtils.GetFileString before
                    // use, whereas AesSecret is copied as is.
                    _requestParam.systemPrivateSecret = CommonUtils.GetFileString(_payBaseInfo.AppPram["ALIPAY_PRIVATE_KEY"]);
                }
                if (_payBaseInfo.AppPram.ContainsKey("ALIPAY_PUBLIC_KEY"))
                {
                    _requestParam.systemPublicSecret = CommonUtils.GetFileString(_payBaseInfo.AppPram["ALIPAY_PUBLIC_KEY"]);
                }
                if (_payBaseInfo.AppPram.ContainsKey("APP_PRIVATE_KEY"))
                {
                    _requestParam.appPrivateSecret = CommonUtils.GetFileString(_payBaseInfo.AppPram["APP_PRIVATE_KEY"]);
                }
                if (_payBaseInfo.AppPram.ContainsKey("APP_PUBLIC_KEY"))
                {
                    _requestParam.appPublicSecret = CommonUtils.GetFileString(_payBaseInfo.AppPram["APP_PUBLIC_KEY"]);
                }
                if (_payBaseInfo.AppPram.ContainsKey("AesSecret"))
                {
                    _requestParam.appAesSecret = _payBaseInfo.AppPram["AesSecret"];
                }
            }
            return _requestParam;
        }


        /// <summary>
        /// Read once when the type is initialized; a missing setting becomes "0", so a restart is
        /// needed for a changed value to take effect.
        /// </summary>
        public static string isCreateMemberStr = ConfigurationManager.AppSettings["IsCreateMember"] == null ? "0" : ConfigurationManager.AppSettings["IsCreateMember"].ToString();
        public static bool IsCreateMember
        {
            // Only the exact text "1" enables this; "true", " 1" or "2" all read as false.
            get { return isCreateMemberStr == "1"; }
        }
        /// <summary>
        /// Result of AlipayTradeQuery: Fail means no usable response, Wait means unpaid, Success
        /// means paid, and Error covers closed, pending, finished and unknown statuses.
        /// </summary>
        public enum SuccessType
        {             
            Error = 0,
            Success = 1,
            Fail = 2,
            Wait = 3,
            NotFound =4,

        }

        /// <summary>
        /// 获取支付宝登录token
        /// </summary>
        /// <param name="ddly"></param>
        /// <param name="code"></param>
        /// <param name="otherCode"></param>
        /// <param name="token"></param>
        /// <param name="hyxxInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static int  GetZFBLoginToken(string ddly, string code, string otherCode, out string token, out HYXX_SMG hyxxInfo, out MsgInfo msgInfo)
        {
            // The out values are cleared first so every early return leaves them empty. The flag
            // actually reaches four values: 0 means no credential or failed exchange, 1 means an
            // identity but no bound member, 2 means a bound member whose token could not be saved,
            // and 3 means a token was returned.
            msgInfo = null;
            token = string.Empty;
            hyxxInfo = null;
            int flag = 0;//0-无授权：1-有授权无绑卡信息；2-已绑卡
            string hyid = string.Empty;

            // At least one of code or otherCode is required; when both are given, otherCode takes
            // precedence and code is ignored.
            if(string.IsNullOrEmpty(code) && string.IsNullOrEmpty(otherCode))
            {
                msgInfo = ErrorMsg.E1001("凭证信息！", "");
                return flag;
            }
            AlipaySessionInfo sessionInfo = null;
            //根据code 获取登录 openid
            if(string.IsNullOrEmpty(otherCode))
            {
                try
                {
                    // With no otherCode, code is exchanged through ExternalApiLib, using pay
                    // configuration looked up by ddly alone with no store number.
                    PayBaseInfo _payBaseInfo = CommonProcSmg.GetPayBaseInfo("", "", ddly);
                    ExternalApiLib.ExternalApiRequestParam _requestParam = GetExternalApiRequestParam(ddly, _payBaseInfo);
                    if(_requestParam == null)
                    {
                        msgInfo = ErrorMsg.E2001("支付宝小程序登录失败");
                        return flag;
                    }
                    ExternalApiLib.ExternalApiBase eea = new ExternalApiLib.ExternalApiBase();
                    ExternalApiLib.ExternalApiLoginInfo _externalApiLoginInfo = new ExternalApiLib.ExternalApiLoginInfo();
                    string msg = "";
                    // GetDataOfLogin fills the login info and message by ref; the message is
                    // logged but not passed back to the caller.
                    bool blnRet = eea.GetDataOfLogin(_requestParam, code, ref _externalApiLoginInfo, ref msg);
                    if (!blnRet)
                    {
                        LogHelper.Info("GetZFBLoginToken接口调用返回错误！" + msg, "");
                        msgInfo = ErrorMsg.E2001("支付宝小程序支付初始化失败");
                        return flag;
                    }
                    sessionInfo = new AlipaySessionInfo();
                    // The single openId fills both UserId and AlipayUserId, so the member lookups
                    // later see the same value in both slots.
                    sessionInfo.UserId = _externalApiLoginInfo.openId;
                    sessionInfo.AlipayUserId = _externalApiLoginInfo.openId;
                }
                catch (Exception ex)
                {
                    // Any exception in the exchange, including from the configuration lookup,
                    // returns flag 0 with a verification failure message.
                    LogHelper.Error("GetZFBLoginToken接口调用异常！", ex);
                    msgInfo = ErrorMsg.E2001("支付宝小程序登录凭证校验失败");
                    return flag;
                }
            }
            else
            {
                // otherCode is taken directly as the user id, skipping the Alipay exchange
                // entirely.
                sessionInfo = new AlipaySessionInfo();
                sessionInfo.UserId = otherCode;
                sessionInfo.AlipayUserId = otherCode;
            }
            
             
            //判断返回是否有openid
            if(string.IsNullOrEmpty(sessionInfo.UserId))
            {
                // Reached when the exchange succeeded but returned no openId, or when otherCode
                // was empty.
                msgInfo = ErrorMsg.E2001("支付宝小程序登录凭证校验失败");
                return flag;
            }

            // An identity exists from here on, so the result is at least 1 even if no member is
            // bound.
            flag = 1;

            //查询是否已绑定会员卡
            hyid = GetWeiXinInfo.GetBindB2cWxHyId(ddly, sessionInfo.UserId, sessionInfo.AlipayUserId, "");

            string sSmg_Token = string.Empty;
            string sOpenId = string.Empty;
            // A non-empty hyid means this Alipay user is already bound to a member record.
            if (!string.IsNullOrEmpty(hyid))
            {
                flag = 2;//已绑卡
                #region 会员身份token保存
                //保存token信息
                string sWxSysId = GetWeiXinInfo.GetWxSysId(ddly);
                // Token payload: the member id, the channel as appId, and the user id in both
                // openId and unionId, with a local timestamp in yyyy-MM-dd HH:mm:ss form.
                TokenUserInfo tui = new TokenUserInfo
                {
                    userId = hyid,
                    appId = ddly,
                    openId = sessionInfo.UserId,
                    unionId = sessionInfo.AlipayUserId,
                    loginTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                };
                string sSaveToken = "";
                // An existing token for the member is reused only on the otherCode path; the code
                // path always mints and saves a new one.
                if (!string.IsNullOrEmpty(otherCode))
                {
                    sSaveToken = GetWeiXinInfo.GetTokenByHyid(ddly, hyid);
                }
                if (String.IsNullOrEmpty(sSaveToken))
                {
                    sSaveToken = GetWeiXinInfo.MakeUserToken(tui);
                    // The token is returned, and flag raised to 3, only if saving succeeds; on a
                    // save failure the caller gets flag 2 and an empty token.
                    if (GetWeiXinInfo.SaveUserToken(ddly, sSaveToken, tui))
                    {
                        flag = 3;
                        token = sSaveToken;
                    }
                }
                else
                {
                    flag = 3;
                    token = sSaveToken;
                }
                #endregion
                //获取会员信息
                hyxxInfo = GetWeiXinInfo.GetWeiXinHyxxTable(ddly, sessionInfo.UserId, sessionInfo.AlipayUserId, "");
            }
            
            // Member info is loaded only for bound users, so hyxxInfo stays null for flags 0 and
            // 1.
            return flag;
        }

        /// <summary>
        /// 获取支付宝支付参数
        /// </summary>
        /// <param name="ddly"></param>
        /// <param name="req"></param>
        /// <param name="resp"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool GetAlipayPayInfo(string ddly, TradeCreateRequest req, out PosO2OResponse_zfb resp, out MsgInfo msgInfo)
        {
            string appId = string.Empty;
            string zfbToken = string.Empty;
            msgInfo = null;
            bool bln = true;
            resp = null;
            try
            {
                // Pay configuration here is looked up by the store number req.fdbh as well as
                // ddly, so store-specific keys apply.
                PayBaseInfo _payBaseInfo = CommonProcSmg.GetPayBaseInfo("", req.fdbh, ddly);
                ExternalApiLib.ExternalApiRequestParam _requestParam = GetExternalApiRequestParam(ddly, _payBaseInfo);
                if (_requestParam == null)
                {
                    msgInfo = ErrorMsg.E2001("支付宝小程序支付初始化失败");
                    return false;
                }

                ////创建API对应的request
                System.Text.StringBuilder _biz_content = new StringBuilder();
                // The biz content is plain string concatenation with field values inserted
                // unchanged. For example, outTradeNo A1 and buyerId B2 give
                // {"out_trade_no":"A1","buyer_id":"B2",...}. req.agentId is nested under
                // extend_params as the service provider id.
                _biz_content.Append("{\"out_trade_no\":\"" + req.outTradeNo + "\",");
                _biz_content.Append("\"buyer_id\":\"" + req.buyerId + "\",");
                _biz_content.Append("\"extend_params\":{\"sys_service_provider_id\":\"" + req.agentId + "\"},");
                _biz_content.Append("\"store_id\":\"" + req.fdbh + "\",");
                // total_amount is sent as a quoted string of whatever text req.totalAmount
                // produces.
                _biz_content.Append("\"total_amount\":\"" + req.totalAmount + "\",");
                // Subject and body both carry the same fixed product label rather than per-order
                // goods names.
                string sGoodsName = "扫码购商品";
                _biz_content.Append("\"subject\":\"" + sGoodsName + "\",");
                _biz_content.Append("\"body\":\"" + sGoodsName + "\"}");

                LogHelper.Info("AlipayTradeCreate", "请求参数：" + req.outTradeNo, _biz_content, "");
                ExternalApiLib.ExternalApiBase eea = new ExternalApiLib.ExternalApiBase();
                ExternalApiLib.ExternalApiPayInfo _externalApiPayInfo;
                string msg;
                // bln holds the wrapper result, and msg is discarded on failure.
                bln = eea.GetDataOfPayInfo(_requestParam, _biz_content.ToString(), out _externalApiPayInfo, out msg);
                if (!bln)
                {
                    msgInfo = ErrorMsg.E2001("支付宝小程序支付初始化失败");
                    return false;
                }

                // resp is created only on success; every failure path leaves it null.
                resp = new PosO2OResponse_zfb();
                resp.TradeNo= _externalApiPayInfo.trade_no;
                resp.OutTradeNo = _externalApiPayInfo.out_trade_no;
            }
            catch(Exception e)
            {
                // Exceptions are logged and reported with the same message as a wrapper failure,
                // so callers cannot tell the two apart.
                LogHelper.Error("GetAlipayPayInfo异常！", e);
                msgInfo = ErrorMsg.E2001("支付宝小程序支付初始化失败");
                return false;
            }
            return true;

        }

        /// <summary>
        /// 支付宝登录
        /// </summary>
        /// <param name="ddly"></param>
        /// <param name="code"></param>
        /// <param name="SessionIdInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static int GetZFBLoginInfo(string ddly, string code, out AlipaySessionInfo SessionIdInfo, out MsgInfo msgInfo)
        {
            // Flag 0 means failure with msgInfo set; flag 1 means SessionIdInfo is filled.
            msgInfo = null;
            SessionIdInfo = null;
            int flag = 0;//0-无授权：1-有授权
            string appId = string.Empty;
            string zfbToken = string.Empty;

            // Both the code and a channel record for ddly are required before any remote call.
            if (string.IsNullOrEmpty(code))
            {
                msgInfo = ErrorMsg.E2001("缺失小程序凭证信息");
                return flag;
            }
            B2C_WXInfo _wxInfo = GetWeiXinInfo.GetWxOneInfo(ddly);
            if (_wxInfo == null)
            {
                msgInfo = ErrorMsg.E2001("支付宝Id无效");
                return flag;
            }
            appId = _wxInfo.appid;

            // Parameters are built here instead of through GetExternalApiRequestParam: utf-8
            // rather than GBK, and no keys or secret from pay configuration, only the channel app
            // id.
            ExternalApiLib.ExternalApiRequestParam _requestParam = new ExternalApiLib.ExternalApiRequestParam();
            _requestParam.configType = "alipay";

            _requestParam.charset = "utf-8";
            _requestParam.grantType = "authorization_code";
            _requestParam.signType = "RSA2";
            _requestParam.foreignSystemUrl = "https://openapi.alipay.com/gateway.do";
            _requestParam.appId = _wxInfo.appid;
            ExternalApiLib.ExternalApiBase eea = new ExternalApiLib.ExternalApiBase();
            ExternalApiLib.ExternalApiLoginInfo _externalApiLoginInfo = new ExternalApiLib.ExternalApiLoginInfo();
            string msg = "";
            // On failure the wrapper message in msg is not logged or returned.
            bool blnRet = eea.GetDataOfLogin(_requestParam, code, ref _externalApiLoginInfo, ref msg);
            
            if (!blnRet)
            {
                msgInfo = ErrorMsg.E2001("支付宝小程序支付初始化失败");
                return flag;
            }
            flag = 1;
            SessionIdInfo = new AlipaySessionInfo();
            // Unlike GetZFBLoginToken, this maps externalId to AlipayUserId and keeps the access
            // token, with openId as UserId.
            SessionIdInfo.AlipayUserId = _externalApiLoginInfo.externalId;
            SessionIdInfo.AccessToken = _externalApiLoginInfo.accessToken;
            SessionIdInfo.UserId = _externalApiLoginInfo.openId;
            return flag;
        }

        /// <summary>
        /// 支付宝登录
        /// </summary>
        /// <param name="ddly"></param>
        /// <param name="code"></param>
        /// <param name="SessionIdInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static int GetZFBSessionIdInfo(string ddly, string code, out AlipaySessionInfo SessionIdInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            SessionIdInfo = null;
            int flag = 0;//0-无授权：1-有授权
            string appId = string.Empty;
            string zfbToken = string.Empty;

            if (string.IsNullOrEmpty(code))
            {
                msgInfo = ErrorMsg.E2001("缺失小程序凭证信息");
                return flag;
            }
            B2C_WXInfo _wxInfo = GetWeiXinInfo.GetWxOneInfo(ddly);
            if (_wxInfo == null)
            {
                msgInfo = ErrorMsg.E2001("支付宝Id无效");
                return flag;
            }
            appId = _wxInfo.appid;

            AlipaySessionInfo alipaySessionInfo = null;
            // Uses the direct SDK route in GetAlipayLoginInfo instead of ExternalApiLib, with the
            // channel app id.
            bool bln = GetAlipayLoginInfo(appId, code, out alipaySessionInfo);
            if (!bln)
            {
                msgInfo = ErrorMsg.E2001("支付宝小程序登录凭证校验失败");
                return flag;
            }
            flag = 1;
            // Fields are copied into a fresh object, so the returned instance is not the one
            // filled by GetAlipayLoginInfo.
            SessionIdInfo = new AlipaySessionInfo();
            SessionIdInfo.AlipayUserId = alipaySessionInfo.AlipayUserId;
            SessionIdInfo.AccessToken = alipaySessionInfo.AccessToken;
            SessionIdInfo.UserId = alipaySessionInfo.UserId;
            return flag;
        }
        /// <summary>
        /// 获取支付宝登录信息
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="code"></param>
        /// <param name="sessionInfo"></param>
        /// <returns></returns>
        public static bool GetAlipayLoginInfo(string appId, string code, out AlipaySessionInfo sessionInfo)
        {
            // sessionInfo is never null on return; on failure its fields are simply left unset.
            sessionInfo = new AlipaySessionInfo();
            string gatewayUrl = string.Empty;
            string APP_PUBLIC_KEY = string.Empty;
            bool blnRet = false;
            gatewayUrl = "https://openapi.alipay.com/gateway.do";
            string APP_PRIVATE_KEY = "";
            string ALIPAY_PUBLIC_KEY = "";
            try
            {
                // The key arguments are file paths. In the Alipay SDK, the final true argument to
                // DefaultAopClient means the keys are loaded from files, matching these paths.
                APP_PRIVATE_KEY = @"C:\cert合光证书pem\private_key_pkcs1.pem";
                ALIPAY_PUBLIC_KEY = @"C:\cert合光证书pem\public_key.pem";

                bool isUpdate = true;
                DefaultAopClient client = new DefaultAopClient(gatewayUrl, appId, APP_PRIVATE_KEY, "json", "1.0", "RSA2", ALIPAY_PUBLIC_KEY, "UTF-8", isUpdate);
                AlipaySystemOauthTokenRequest request = new AlipaySystemOauthTokenRequest();
                // alipay.system.oauth.token with grant type authorization_code exchanges the
                // one-time code for a token and user ids.
                request.GrantType = "authorization_code";
                request.Code = code;
                var parameters = request.GetParameters();
                AlipaySystemOauthTokenResponse response = client.Execute<AlipaySystemOauthTokenResponse>(request); 
                // A null or error response is logged only as a configuration problem; the
                // response's own error message is not recorded.
                if (response == null || response.IsError)
                {
                    LogHelper.Info("小程序相关配置查找异常！", "getAlipayLoginInfo");
                    return blnRet;
                }

                sessionInfo.AccessToken = response.AccessToken;
                sessionInfo.AlipayUserId = response.AlipayUserId;
                sessionInfo.UserId = response.UserId;

            }
            catch (Exception e)
            {
                LogHelper.Error("getAlipayLoginInfo异常！", e);
                return blnRet;
            }

            // true is reached only after all three fields have been copied from a non-error
            // response.
            blnRet = true;
            return blnRet;
        }

        /// <summary>
        /// 获取支付宝登录信息
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="code"></param>
        /// <param name="sessionInfo"></param>
        /// <returns></returns>
        public static bool GetAlipayLoginInfo1(string appId, string code, out AlipaySessionInfo sessionInfo)
        {
            // Same flow as GetAlipayLoginInfo, but it signs with RSA rather than RSA2, uses the
            // GBK charset and calls through the IAopClient interface.
            sessionInfo = new AlipaySessionInfo();
            string gatewayUrl = string.Empty;
            string APP_PUBLIC_KEY = string.Empty;
            bool blnRet = false;

            gatewayUrl = "https://openapi.alipay.com/gateway.do";
            string APP_PRIVATE_KEY = "";
            string ALIPAY_PUBLIC_KEY = "";
            try
            {
                APP_PRIVATE_KEY = @"C:\cert合光证书pem\private_key_pkcs1.pem";
                ALIPAY_PUBLIC_KEY = @"C:\cert合光证书pem\public_key.pem";

                IAopClient client = new DefaultAopClient(gatewayUrl, appId, APP_PRIVATE_KEY, "json", "1.0", "RSA", ALIPAY_PUBLIC_KEY, "GBK", true);
                AlipaySystemOauthTokenRequest request = new AlipaySystemOauthTokenRequest();
                request.GrantType = "authorization_code";
                request.Code = code;

                // The non-generic Execute overload infers the response type from the request.
                AlipaySystemOauthTokenResponse response = client.Execute(request);
                if (response == null || response.IsError)
                {
                    LogHelper.Info("小程序相关配置查找异常！", "getAlipayLoginInfo");
                    return blnRet;
                }

                sessionInfo.AccessToken = response.AccessToken;
                sessionInfo.AlipayUserId = response.AlipayUserId;
                sessionInfo.UserId = response.UserId;

            }
            catch (Exception e)
            {
                LogHelper.Error("getAlipayLoginInfo异常！", e);
                return blnRet;
            }

            blnRet = true;
            return blnRet;
        }

        /// <summary>
        /// 检测是否已登录会员
        /// </summary>
        /// <param name="SMG_hyid">会员id</param>
        /// <param name="storeId"></param>
        /// <param name="ddly"></param>
        /// <param name="code">支付宝凭证</param>
        /// <param name="encryptedData">手机号授权密文</param>
        /// <param name="iv">授权向量</param>
        /// <param name="bindFlag"> 绑定，1-是；0-否；2-保存</param>
        /// <param name="mobile"></param>
        /// <param name="hyxxInfo"></param>
        /// <param name="hyxxInfoList"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static int QueryZFBLoginMember(string SMG_hyid, string storeId, string ddly, string code, string encryptedData, string iv, string bindFlag, string mobile, HYXX_SMG hyxxInfo, out List<HYXX_SMG> hyxxInfoList, out MsgInfo msgInfo)
        {
            // The result is 1 on success and 0 otherwise. A 0 can come with msgInfo null, meaning
            // nothing was found rather than an error, as when no online member exists or SMG_hyid
            // is not positive.
            msgInfo = null;
            hyxxInfoList = null;
            int flag = 0;
            
            string hyid = string.Empty;
            string mobile_smg = string.Empty;
            string mobile_mask = string.Empty;
            string openId = string.Empty;
            HYXX_SMG hyxx = null;

            // A store with no configuration is treated as CRM_TYPE 0, which the next check
            // rejects.
            MDDY_CFG _mddyCfg = CommonProcSmg.GetMDDY_CFG(storeId);
            if (_mddyCfg == null)
            {
                _mddyCfg = new MDDY_CFG() { CRM_TYPE = 0 };
            }

            //绑定门店不支持无码会员
            if (_mddyCfg.CRM_TYPE == 0)
            {
                msgInfo = ErrorMsg.E2001("不支持此操作！");
                return flag;
            }

            //绑定会员卡
            if (bindFlag == "2")
            {
                // bindFlag "2" saves the caller-supplied hyxxInfo directly, with no token or phone
                // checks. int.Parse on cardTypeId or vipId throws a FormatException for
                // non-numeric text, and nothing here catches it.
                if (hyxxInfo == null)
                {
                    msgInfo = ErrorMsg.E2001("绑定的会员信息无效！");
                    return flag;
                }
                //更新客户会员信息
                if (GetWeiXinInfo.UpdateHyxxTable(hyxxInfo.smgVipId, ddly, "", "", hyxxInfo.cardNo, "", int.Parse(hyxxInfo.cardTypeId), int.Parse(hyxxInfo.vipId)))
                {
                    flag = 1;
                    msgInfo = null;
                }
                else
                {
                    msgInfo = ErrorMsg.E2001("会员信息更新失败！");
                    return flag;
                }
                // The saved record is echoed back as the single list entry.
                hyxxInfoList = new List<HYXX_SMG>() { hyxxInfo };
                return 1;
            }

            // Every other path needs the member id taken from the token.
            if (string.IsNullOrEmpty(SMG_hyid))
            {
                msgInfo = ErrorMsg.E2001("token无效！");
                return flag;
            }

            // With neither encrypted data nor a code, the member's existing online card is looked
            // up; storeId must parse as an int or an exception propagates.
            if (string.IsNullOrEmpty(encryptedData) && string.IsNullOrEmpty(code))
            {
                //获取在线会员
                VipCard _vipCardData = GetWeiXinInfo.GetOnlineMember(int.Parse(storeId), SMG_hyid, ddly);
                // No card, or a card id of zero or less, returns 0 with msgInfo left null.
                if (_vipCardData == null || _vipCardData.cardId <= 0)
                {
                    return 0;
                }
                flag = 1;
                hyxx = new HYXX_SMG
                {
                    cardNo = _vipCardData.cardCode,
                    cardTypeId = _vipCardData.cardTypeId.ToString(),
                    vipId = _vipCardData.cardId.ToString(),
                    cardName = _vipCardData.cardTypeName,
                    smgVipId = SMG_hyid
                };
            }
            else
            {
                //解密
                if (string.IsNullOrEmpty(mobile))
                {
                    PayBaseInfo _payBaseInfo = CommonProcSmg.GetPayBaseInfo("", storeId, ddly);
                    ExternalApiLib.ExternalApiRequestParam _requestParam = GetExternalApiRequestParam(ddly, _payBaseInfo);
                    if (_requestParam == null)
                    {
                        msgInfo = ErrorMsg.E2001("支付宝小程序初始化失败");
                        return flag;
                    }
                    ExternalApiLib.ExternalApiBase eea = new ExternalApiLib.ExternalApiBase();
                    ExternalApiLib.ExternalApiPhoneInfo _externalApiPhoneInfo = default(ExternalApiLib.ExternalApiPhoneInfo);
                    string msg="";
                    bool blnRet = eea.GetDataOfPhoneInfo(_requestParam, code, encryptedData, iv, ref _externalApiPhoneInfo, ref msg);
                    if (!blnRet)
                    {
                        LogHelper.Info("QueryZFBLoginMember接口调用返回错误！" + msg, "");
                        msgInfo = ErrorMsg.E2001("支付宝小程序获取手机号失败！");
                        return flag;
                    }
                    // phoneNumber is preferred, and purePhoneNumber is used only when phoneNumber
                    // is empty.
                    mobile = _externalApiPhoneInfo.phoneNumber;
                    if (string.IsNullOrEmpty(mobile))
                    {
                        mobile = _externalApiPhoneInfo.purePhoneNumber;
                    }
                }

                if (string.IsNullOrEmpty(mobile))
                {
                    msgInfo = ErrorMsg.E2001("没有取到手机号!");
                    return flag;
                }
                #region 自动开卡
                VipCard vipCard = null;
                // Card lookup or creation runs only for a positive numeric SMG_hyid. Zero or a
                // negative value skips everything and returns 0 with no list, and non-numeric text
                // throws.
                if (long.Parse(SMG_hyid) > 0)
                {
                    // The CRM is queried by mobile with condType 1 by default, and switches to
                    // condType 3 when the store configuration entry's first value is "1".
                    QueryMemberInfoReq queryInfoReq = new QueryMemberInfoReq { condType = 1, condValue = mobile, sktno = _mddyCfg.sktno, storeCode = _mddyCfg.mddm_Crm };
                    //查询是否激活会员手机号查询
                    List<ConfigInfo> lstConfig = ConfigProc.GetConfig(storeId, out msgInfo, 1500001120L);
                    if (lstConfig != null && lstConfig[0].value == "1")
                    {
                        queryInfoReq.condType = 3;
                    }
                    bool bflag = true;
                    // msgInfo set by GetConfig is discarded here so GetVipCard starts from a fresh
                    // object.
                    msgInfo = new MsgInfo();
                    vipCard = new VipCard();

                    // A failed lookup does not end the method; it falls through to opening a new
                    // card, which is the automatic card-opening path.
                    if (!CrmQuery.GetVipCard(queryInfoReq, ref vipCard, ref msgInfo))
                    {
                        bflag = false;
                        msgInfo = ErrorMsg.E2001("未查到会员!" + msgInfo.msg);
                    }

                    if (!bflag)
                    {
                        // Platform type is 1 for ddly "3" or "13" and 2 for every other channel.
                        int ptlx = (ddly == "3" || ddly == "13") ? 1 : 2;
                        if (string.IsNullOrEmpty(mobile_mask))
                        {
                            // mobile_mask is always empty at this point, so the holder name always
                            // becomes CommonUtils.GetxxxString(mobile, 3, 4).
                            mobile_mask = CommonUtils.GetxxxString(mobile, 3, 4);
                        }
                        OpenMemberCardReq opencard = new OpenMemberCardReq
                        {
                            ptlx = ptlx,
                            mobile = mobile,
                            name = mobile_mask,
                            userid = "",
                            storeCode = _mddyCfg.mddm_Crm,
                            sktno = _mddyCfg.sktno
                        };

                        vipCard = new VipCard();
                        if (!CrmQuery.OpenVipCard(opencard, ref vipCard, ref msgInfo))
                        {
                            msgInfo = ErrorMsg.E2001("会员注册失败!" + msgInfo.msg);
                            return flag;
                        }
                        // A successful OpenVipCard call that leaves the card null is treated as a
                        // registration failure too.
                        if (vipCard == null)
                        {
                            msgInfo = ErrorMsg.E2001("注册会员失败!" + msgInfo.msg);
                            return flag;
                        }
                    }

                    // The found or newly opened card becomes the returned member entry, keyed to
                    // SMG_hyid.
                    hyxx = new HYXX_SMG
                    {
                        cardNo = vipCard.cardCode,
                        cardTypeId = vipCard.cardTypeId.ToString(),
                        vipId = vipCard.cardId.ToString(),
                        cardName = vipCard.cardTypeName,
                        smgVipId = SMG_hyid
                    };

                    // The member record is updated with the card and mobile; only success clears
                    // msgInfo and sets flag 1.
                    if (GetWeiXinInfo.UpdateHyxxTable(SMG_hyid, ddly, "", "", vipCard.cardCode, mobile, vipCard.cardTypeId, vipCard.cardId))
                    {
                        flag = 1;
                        msgInfo = null;
                    }
                    else
                    {
                        msgInfo = ErrorMsg.E2001("会员信息更新失败！");
                        return flag;
                    }
                }
                #endregion
            }

            // hyxx is non-null only on the success paths, so hyxxInfoList stays null whenever 0 is
            // returned.
            if (hyxx != null)
            {
                hyxxInfoList = new List<HYXX_SMG>() { hyxx };
            }

            return flag;
            
        }
        /// <summary>
        ///  交易创建：返回支付宝订单号，返回10000表示成功，10003表示等待用户支付
        /// </summary>
        /// <param name="client">阿里开放平台配置信息</param>
        /// <param name="biz_content">转换后的json串</param>
        /// <param name="appAuthToken">token</param>
        /// <returns></returns>
        private static AlipayTradeCreateResponse TradeCreate(IAopClient client, string biz_content, string appAuthToken)
        {
            // The app auth token goes in as the third Execute argument, with no access token.
            AlipayTradeCreateRequest request = new AlipayTradeCreateRequest();
            request.BizContent = biz_content;
            var parameters = request.GetParameters();
            return client.Execute(request, null, appAuthToken);
        }

        /// <summary>
        /// 创建接口返回报文处理
        /// </summary>
        /// <param name="createResponse"></param>
        /// <param name="zfbResponse"></param>
        /// <returns></returns>
        private static bool createReturn(AlipayTradeCreateResponse createResponse, PosO2OResponse_zfb zfbResponse)
        {
            bool blnRet = false;
            // Error text joins Msg and SubMsg with a comma when SubMsg is not exactly empty. For
            // example, Msg "Business Failed" and SubMsg "bad buyer" give "Business Failed,bad
            // buyer", while a null SubMsg gives "Business Failed,".
            if (createResponse.IsError)
            {
                zfbResponse.ReturnMsg = createResponse.SubMsg == "" ? createResponse.Msg : createResponse.Msg + "," + createResponse.SubMsg;
                return blnRet;
            }
            if (!createResponse.IsError)
            {
                // On success only the message and the two trade numbers are copied into
                // zfbResponse.
                blnRet = true;
                zfbResponse.ReturnMsg = createResponse.Msg;
                zfbResponse.OutTradeNo = createResponse.OutTradeNo;
                zfbResponse.TradeNo = createResponse.TradeNo;
                return blnRet;
            }
            return blnRet;
        }

        /// <summary>
        /// 支付宝下单
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public static int AlipayTradeCreate(TradeCreateRequest req, out PosO2OResponse_zfb resp)
        {
            // resp is always non-null; the result is -1 on any failure and 0 once Alipay accepts
            // the trade.
            resp = new PosO2OResponse_zfb();
            int rt = -1;
            string gatewayUrl = "https://openapi.alipay.com/gateway.do";
            #region 阿里配置信息读取

            // Each of the public key, private key and app id falls back to app settings only when
            // the request leaves it empty, and the fallback is written back into req. A missing
            // setting yields null, not an exception.
            if (string.IsNullOrEmpty(req.ALIPAY_PUBLIC_KEY))
            {
                try
                {
                    req.ALIPAY_PUBLIC_KEY = ConfigurationManager.AppSettings["privolix_public_key"];
                }
                catch { }
            }
            if (string.IsNullOrEmpty(req.ALIPAY_PRIVATE_KEY))
            {
                try
                {
                    req.ALIPAY_PRIVATE_KEY = ConfigurationManager.AppSettings["privolix_private_key"];
                }
                catch { }
            }
            if (string.IsNullOrEmpty(req.appId))
            {
                try
                {
                    req.appId = ConfigurationManager.AppSettings["APPID"];
                }
                catch { }
            }
            #endregion
            bool isUpdate = true;
            // Keys go to DefaultAopClient exactly as held in req or the settings, with the same
            // final flag as GetAlipayLoginInfo.
            IAopClient client = new DefaultAopClient(gatewayUrl, req.appId, req.ALIPAY_PRIVATE_KEY, "JSON", "1.0", "RSA2", req.ALIPAY_PUBLIC_KEY, "UTF-8", isUpdate);

            ////创建API对应的request
            System.Text.StringBuilder _biz_content = new StringBuilder();
            // Same biz content layout as GetAlipayPayInfo, sent directly through the SDK instead
            // of ExternalApiLib.
            _biz_content.Append("{\"out_trade_no\":\"" + req.outTradeNo + "\",");
            _biz_content.Append("\"buyer_id\":\"" + req.buyerId + "\",");
            _biz_content.Append("\"extend_params\":{\"sys_service_provider_id\":\"" + req.agentId + "\"},");
            _biz_content.Append("\"store_id\":\"" + req.fdbh + "\",");
            _biz_content.Append("\"total_amount\":\"" + req.totalAmount + "\",");
            string sGoodsName = "扫码购商品";
            _biz_content.Append("\"subject\":\"" + sGoodsName + "\",");
            _biz_content.Append("\"body\":\"" + sGoodsName + "\"}");

            LogHelper.Info("AlipayTradeCreate", "请求参数：" + req.outTradeNo, _biz_content, "");
            // The request and response are both logged under the merchant order number, so a
            // failed call can be traced by outTradeNo.
            AlipayTradeCreateResponse createResponse = TradeCreate(client, _biz_content.ToString(), req.appAuthToken);
            LogHelper.Info("AlipayTradeCreate", "返回参数：" + req.outTradeNo, createResponse, "");
            if (createResponse == null)
            {
                resp.ReturnMsg = "调用接口返回对象为null";
                return rt;
            }
            // createReturn fills ReturnMsg on both outcomes, so resp carries Alipay's message even
            // when -1 is returned.
            if (!createReturn(createResponse, resp))
            {
                return rt;
            }
            rt = 0;
            return rt;
        }




        /// <summary>
        /// Executes alipay.trade.query with the supplied BizContent and returns the SDK response
        /// unchanged.
        /// </summary>
        private static AlipayTradeQueryResponse TradeQuery(IAopClient client, string biz_content, string appAuthToken)
        {
            AlipayTradeQueryRequest request = new AlipayTradeQueryRequest();
            request.BizContent = biz_content;
            var parameters = request.GetParameters();
            return client.Execute(request);
        }

        /// <summary>
        /// 查询接口返回报文处理
        /// </summary>
        /// <param name="queryResponse"></param>
        /// <param name="zfbResponse"></param>
        /// <returns></returns>
        private static bool QueryReturn(AlipayTradeQueryResponse queryResponse, PosO2OResponse_zfb zfbResponse)
        {
            bool blnRet = false;
            if (queryResponse.IsError)
            {
                // On error only ReturnMsg is set, using the same Msg/SubMsg joining rule as
                // createReturn.
                zfbResponse.ReturnMsg = queryResponse.SubMsg==""? queryResponse.Msg: queryResponse.Msg+","+queryResponse.SubMsg;
            }
            if (!queryResponse.IsError)
            {
                // On success the status, amount and pay time are copied as Alipay's raw strings;
                // AlipayTradeQuery translates the status afterwards.
                blnRet = true;
                zfbResponse.ReturnMsg = queryResponse.Msg;
                zfbResponse.TradeNo = queryResponse.TradeNo;
                zfbResponse.OutTradeNo = queryResponse.OutTradeNo;
                zfbResponse.Buyer_user_id = queryResponse.BuyerUserId;
                zfbResponse.Trade_status = queryResponse.TradeStatus;
                zfbResponse.Total_fee = queryResponse.TotalAmount;
                zfbResponse.PayTime = queryResponse.SendPayDate;
                return blnRet;
            }
            return blnRet;
        }
        /// <summary>
        /// 支付宝交易查询
        /// </summary>
        /// <param name="req"></param>
        /// <param name="resp"></param>
        /// <returns></returns>
        public static GetZFBInfo.SuccessType AlipayTradeQuery(TradeQueryRequest req, out PosO2OResponse_zfb resp)
        {
            // resp is always non-null, and Fail is the result whenever no usable response comes
            // back.
            resp = new PosO2OResponse_zfb();
            SuccessType rt = GetZFBInfo.SuccessType.Fail;
            string gatewayUrl = "https://openapi.alipay.com/gateway.do";
            // Same settings fallback as AlipayTradeCreate, writing the resolved values back into
            // req.
            if (string.IsNullOrEmpty(req.ALIPAY_PUBLIC_KEY))
            {
                try
                {
                    req.ALIPAY_PUBLIC_KEY = ConfigurationManager.AppSettings["privolix_public_key"];
                }
                catch { }
            }
            if (string.IsNullOrEmpty(req.ALIPAY_PRIVATE_KEY))
            {
                try
                {
                    req.ALIPAY_PRIVATE_KEY = ConfigurationManager.AppSettings["privolix_private_key"];
                }
                catch { }
            }
            if (string.IsNullOrEmpty(req.appId))
            {
                try
                {
                    req.appId = ConfigurationManager.AppSettings["APPID"];
                }
                catch { }
            }

            bool isUpdate = true;
            IAopClient client = new DefaultAopClient(gatewayUrl, req.appId, req.ALIPAY_PRIVATE_KEY, "json", "1.0", "RSA2", req.ALIPAY_PUBLIC_KEY, "UTF-8", isUpdate);

            ////创建API对应的request
            System.Text.StringBuilder biz_content = new StringBuilder();
            // The trade is looked up by merchant order number only.
            biz_content.Append("{\"out_trade_no\":\"" + req.OutTradeNo + "\"}");

            LogHelper.Info("支付宝查询（AlipayTradeQuery）", "请求参数：" + req.OutTradeNo, biz_content, "");
            AlipayTradeQueryResponse queryResponse = TradeQuery(client, biz_content.ToString(), req.appAuthToken);
            LogHelper.Info("支付宝查询（AlipayTradeQuery）", "返回参数：" + req.OutTradeNo, queryResponse, "");
            if (queryResponse == null)
            {
                resp.ReturnMsg = "调用接口返回对象为null";
                return rt;
            }
            if (!QueryReturn(queryResponse, resp))
            {
                return rt;
            }

            // Trade_status is replaced by display text. Only TRADE_SUCCESS gives Success and only
            // WAIT_BUYER_PAY gives Wait; for example, TRADE_FINISHED becomes Error even though the
            // trade completed.
            switch (resp.Trade_status)
            {
                case "WAIT_BUYER_PAY":
                    {
                        resp.Trade_status = "等待付款中";
                        rt = GetZFBInfo.SuccessType.Wait;
                        break;
                    }
                case "TRADE_CLOSED":
                    {
                        resp.Trade_status = "交易已关闭";
                        rt = GetZFBInfo.SuccessType.Error;
                        break;
                    }
                case "TRADE_SUCCESS":
                    {
                        resp.Trade_status = "支付成功";
                        rt = GetZFBInfo.SuccessType.Success;

                        break;
                    }
                case "TRADE_PENDING":
                    {
                        resp.Trade_status = "买家付款完成，等待卖家收款";
                        rt = GetZFBInfo.SuccessType.Error;
                        break;
                    }
                case "TRADE_FINISHED":
                    {
                        resp.Trade_status = "交易已结束";
                        rt = GetZFBInfo.SuccessType.Error;
                        break;
                    }
                default:
                    {
                        // An unrecognized status keeps its raw Trade_status, puts it in brackets
                        // in ReturnMsg and returns Error.
                        resp.ReturnMsg = "交易状态不明[" + resp.Trade_status + "]";
                        return GetZFBInfo.SuccessType.Error;
                    }
            }

            return rt;
        }


    }
}
