/*
 * Serves the POS cashier's common POST commands under cyapi/pos/common: terminal init and
 * heartbeat, login, logout and password change, staff, version, report and offline-data lookups,
 * table and reservation handling, JKD records and several code tables. Most handlers share one
 * shape. They take the request path as classFun, start a Stopwatch, parse the body with
 * GetParamObject, and continue only if that leaves msgInfo null. A service call then returns a
 * bool plus an out MsgInfo. Success wraps the payload with MakeResponseData, and failure copies
 * the MsgInfo code, msg and tips. Caught exceptions become CustomCode.Exception, and the elapsed
 * time is logged with the response.
 */
using CommonService;
using CommonService.PubData;
using BrivoRio.Manager;
using OrderService.Proc;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Data;
using DataProvider;
using PlatformService.Proc;

namespace BrivoRio.Controllers.POS
{
    /// <summary>
    /// POS收银服务  →  常用命令.
    /// </summary>
    [RoutePrefix("cyapi/pos/common")]
    public class CommonController : BaseController
    {
        /// <summary>
        /// [9001]测试.<br />
        /// W02
        /// </summary>
        [Route("test")]
        [HttpPost]
        public ResultInfo<object> Test()
        {
            // The request path is the prefix of the timing log and is also handed to
            // GetParamObject as its first argument, so changing a route string changes both.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            // The stopwatch covers parsing, the service work and response building, and it is
            // stopped just before the timing log is written.
            Stopwatch timer = new Stopwatch();
            timer.Start();

            // ret starts empty. The branches below set Code, and Data is filled only on the
            // success path.
            ResultInfo<object> ret = new ResultInfo<object>();

            string msg = "";
            MsgInfo msgInfo = null;
            bool bOK = false;

            string ss = string.Empty;

            // This handler has no try block, so an exception thrown while parsing leaves the
            // method before the timing log is written and reaches the framework unhandled.
            object paramInfo = GetParamObject<object>(classFun, false, out msgInfo, true, true, true);

            // bOK is set to true straight after parsing, so this command answers with
            // CustomCode.Success and a BaseResponseData carrying the empty msg whenever parsing
            // does not throw.
            bOK = true;

            if (bOK)
            {
                ret.Code = CustomCode.Success.ToString();
                ret.Data = new BaseResponseData<string>(msg);
                // MakeResponseData receives the payload that was just built, and its return value
                // replaces ret.Data. The success paths in this controller that carry data all pass
                // it through this call before returning.
                ret.Data = MakeResponseData(ret.Data);
            }
            else
            {
                if (msgInfo == null)
                {
                    ret.Code = "-1";
                    ret.Msg = msg;
                    ret.Tips = msg;
                }
                else
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msgInfo.tips;
                }
            }

            timer.Stop();
            // Elapsed time is written as whole milliseconds with an ms suffix, for example 37ms.
            // It is logged together with the full ResultInfo under this request's RequestId.
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [9003]web连接握手.<br />
        /// W01
        /// </summary>
        [Route("HeartBeat")]
        [HttpPost]
        public ResultInfo<object> CheckWebConnection(BaseRequest __req)
        {
            // Answers a terminal's heartbeat by running a connection test, either the offline one
            // or the init one depending on the isOffline setting. On success it returns the
            // message text produced by that test.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> ret = new ResultInfo<object>();
            string msg = "";
            MsgInfo msgInfo = null;
            bool bOK = false;

            // bLog is passed as the fourth GetParamObject argument and also gates the closing
            // timing log. Because it is false, a heartbeat writes no response timing line from
            // this method.
            bool bLog = false;

            try
            {
                // If parsing fails, msgInfo is set and bOK stays false. The failure branch below
                // then reports the parse message under code 9999.
                BaseRequest paramInfo = GetParamObject<BaseRequest>(classFun, false, out msgInfo, bLog, true, true);
                if (msgInfo == null)
                {
                    //// 此处返回Y时，直接返回幂等ID；返回N时，检查数据库系统状态，并返回相应内容；
                    string _isOffline = ConfigurationManager.AppSettings["isOffline"];
                    // Offline mode is chosen only when isOffline is present and equals Y in any
                    // letter case. A missing or empty setting, or any other value, takes the
                    // online branch.
                    if (!string.IsNullOrEmpty(_isOffline) && _isOffline.ToUpper() == "Y")
                    {
                        // In offline mode the parsed request goes to OfflineProc.TestConnection.
                        // The msg from that call becomes the response data on success.
                        bOK = BaseService.Offline.OfflineProc.TestConnection(paramInfo, out msg, out msgInfo);
                        if (!bOK)
                        {
                            // A false first result triggers exactly one more attempt with the same
                            // request. The response then uses the second attempt's bOK, msg and
                            // msgInfo, and the first attempt's outputs are overwritten.
                            bOK = BaseService.Offline.OfflineProc.TestConnection(paramInfo, out msg, out msgInfo);
                        }
                    }
                    else
                    {
                        // The online check takes no request data. Its msg and msgInfo feed the
                        // same success and failure handling as the offline test.
                        bOK = BaseService.Init.InitPosProc.TestConnection(out msg, out msgInfo);
                    }
                    
                }

                if (bOK)
                {
                    ret.Code = CustomCode.Success.ToString();
                    // On success the payload is the connection test's message text, wrapped as
                    // BaseResponseData<string> and then passed through MakeResponseData.
                    ret.Data = new BaseResponseData<string>(msg);
                    ret.Data = MakeResponseData(ret.Data);
                }
                else
                {
                    // Heartbeat failures use the literal code 9999 rather than the code carried in
                    // msgInfo. Only msg and tips are taken from msgInfo.
                    ret.Code = "9999";
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msgInfo.tips;
                }
            }
            catch (Exception ex)
            {
                // An exception from parsing or from either connection test is logged with
                // RequestId and answered with CustomCode.Exception. The stopwatch is still stopped
                // afterwards.
                LogHelper.Error($"heartbeat-异常", RequestId, ex, "");
                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = $"heartbeat发生异常";
            }

            timer.Stop();

            // bLog is fixed at false, so this block is skipped and heartbeat timings never reach
            // the info log.
            if (bLog)
            {
                string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
                LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");
            }

            return ret;
        }

        /// <summary>
        /// [9004]订单回流.
        /// </summary>
        [Route("POS_DDHL")]
        [HttpPost]
        public ResultInfo<object> POS_DDHL()
        {
            // Calls OrderCommProc.BackgroundThreadPostOrder without reading any request
            // parameters. The reply carries only a code, plus a message on failure.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> ret = new ResultInfo<object>();

            bool bOK = true;

            // This handler has no try block, so an exception from this call leaves the method
            // before the timing log. Only the bool result decides the reply.
            bOK = OrderCommProc.BackgroundThreadPostOrder();

            if (bOK)
            {
                ret.Code = CustomCode.Success.ToString();
            }
            else
            {
                // Failure uses the literal code -1 and the fixed text 失败, because
                // BackgroundThreadPostOrder returns no MsgInfo to copy.
                ret.Code = "-1";
                ret.Msg = "失败";
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            // Unlike the heartbeat, this handler writes its timing line whenever the call returns
            // normally, whether it succeeded or not.
            LogHelper.Info($"{classFun}_response_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [10001]POS初始化.<br />
        /// Q01
        /// </summary>
        [Route("init")]
        [HttpPost]
        public ResultInfo<object> Init()
        {
            // Initialises a terminal by passing the parsed P_Init to InitPosProc.InitPos. On
            // success the R_Init that InitPos fills is returned through MakeResponseData.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            R_Init data = null;
            bool bOK = false;

            try
            {
                // All three trailing GetParamObject flags are true here, as in most handlers.
                // Login differs in the last flag, and the offline-data lookups differ in the
                // fifth.
                P_Init paramInfo = GetParamObject<P_Init>(classFun, false, out msgInfo, true, true, true);
                // InitPos runs only if the body parsed. A parse error is reported from the else
                // branch with the parse message's own code, msg and tips.
                if (msgInfo == null)
                {
                    bOK = BaseService.Init.InitPosProc.InitPos(paramInfo, out data, out msgInfo);
                    if (!bOK)
                    {
                        // When InitPos fails, the code, msg and tips all come from the msgInfo it
                        // filled, and no data is attached.
                        ret.Code = msgInfo.code;
                        ret.Msg = msgInfo.msg;
                        ret.Tips = msgInfo.tips;
                    }
                    else
                    {
                        ret.Code = CustomCode.Success.ToString();
                        // The R_Init from InitPos is the reply payload and goes through
                        // MakeResponseData like the other payloads.
                        ret.Data = data;
                        ret.Data = MakeResponseData(ret.Data);
                    }
                }
                else
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msgInfo.tips;
                }
            }
            catch (Exception ex)
            {
                // The log text and the exception message reuse the login wording, so a search for
                // 登陆-异常 also returns init failures.
                LogHelper.Error($"登陆-异常", RequestId, ex, "");
                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = "登录发生异常";
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [10002]用户登录登出.<br />
        /// W04
        /// </summary>
        [Route("login")]
        [HttpPost]
        public ResultInfo<object> Login(P_LoginInfo __req)
        {
            // Logs a cashier in through up to three steps: an optional platform password check,
            // the local LoginManager login, and, for suitable terminals, a CRM login whose two
            // length values are copied into the login result. Only the first two steps decide
            // whether the reply is a success.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            R_LoginInfo data = null;
            bool bOK = false;

            try
            {
                P_LoginInfo paramInfo = GetParamObject<P_LoginInfo>(classFun, false, out msgInfo, true, true, false);
                if (msgInfo == null)
                {
                    string _zhtylogin = ConfigurationManager.AppSettings["ZTLOGIN"];
                    // When ZTLOGIN is missing, empty or anything other than Y, LoginManager.Login
                    // runs alone. When ZTLOGIN is Y, the platform password check must pass first,
                    // and LoginManager.Login runs only after it succeeds.
                    if (string.IsNullOrEmpty(_zhtylogin) || _zhtylogin.ToUpper() != "Y")
                    {
                        bOK = LoginManager.Login(paramInfo, out data, out msgInfo);
                    }
                    else
                    {
                        // The platform check receives the terminal number, store code, person
                        // code, person ID and password from the request. A false result skips the
                        // local login, and its msgInfo becomes the reply's error.
                        bOK = PlatformProc.CheckPassword(paramInfo.sktno, paramInfo.storeCode, paramInfo.personCode, paramInfo.personID, paramInfo.password, out msgInfo);
                        if (bOK)
                        {
                            // LoginManager.Login writes data and msgInfo again. The platform
                            // check's msgInfo is therefore reported only when that check itself
                            // fails.
                            bOK = LoginManager.Login(paramInfo, out data, out msgInfo);
                        }
                    }
                   
                    // This block runs only after a successful login, and nothing in it sets bOK
                    // back to false. A CRM failure therefore never turns a successful login into
                    // an error reply.
                    if (bOK)
                    {
                        //连接会员系统
                        CommonService.PubData.VELLAVAN posInfo = null;

                        // The VELLAVAN lookup writes into msgInfo, but the lookup result is not checked
                        // here. If the login already succeeded, this msgInfo is not returned,
                        // because bOK alone decides the outcome below.
                        BaseService.Common.VELLAVANProc.GetVELLAVANInfo(paramInfo.sktno, paramInfo.storeCode, out posInfo, out msgInfo); 

                        // The member system is contacted only for terminals whose crmChannel is 0.
                        // A missing VELLAVAN record skips this step.
                        if (posInfo!=null && posInfo.crmChannel==0)
                        {
                            // This try covers only the CRM steps. Any exception from them is
                            // logged and swallowed, which leaves the login response unchanged.
                            try
                            {
                                string _nocrm = ConfigurationManager.AppSettings["NOCRM"];
                                // NOCRM set to Y, in any letter case, skips the CRM calls
                                // entirely. Otherwise checkHasLogin runs first and supplies the
                                // actConfig that CrmTransfer.Login needs.
                                if (string.IsNullOrEmpty(_nocrm) || _nocrm.ToUpper() != "Y")
                                {                                    
                                    CommonService.PubData.CrmConfigData actConfig = null;
                                    string ErrMsg = "";
                                    string vellaVanCode = "";
                                    int iChangeLoingPassword = 0;
                                    // rets and verify_member receive the two length values that
                                    // are copied into data.vellavan when both CRM calls succeed.
                                    int rets = 0;
                                    bool LoginSuss = false;
                                    int verify_member = 0;

                                    // If checkHasLogin returns false, CrmTransfer.Login is not
                                    // called. The login result then keeps whatever vellavan
                                    // lengths LoginManager.Login put there.
                                    bool b = CrmService.CrmTrans.CrmTransfer.checkHasLogin(paramInfo.sktno, out actConfig, out ErrMsg);

                                    if (b)
                                    {
                                        b = CrmService.CrmTrans.CrmTransfer.Login(paramInfo.sktno, actConfig, out ErrMsg, out vellaVanCode, out iChangeLoingPassword,
                                        out rets, out LoginSuss, out verify_member);
                                    }
                                   
                                    // b holds either checkHasLogin's false or CrmTransfer.Login's
                                    // result, so the lengths are copied only when both CRM calls
                                    // succeed.
                                    if(b)
                                    {
                                        // data.vellavan belongs to the object LoginManager.Login
                                        // returned. For example, with rets 6 and verify_member 8,
                                        // the client receives length_verify_cashcard 6 and
                                        // length_verify_membercard 8.
                                        data.vellavan.length_verify_cashcard = rets;
                                        data.vellavan.length_verify_membercard = verify_member;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // The CRM failure is logged with fixed text rather than with
                                // RequestId, unlike the method's outer exception handler.
                                LogHelper.Error("Login", "crm登陆失败", ex, "");
                            }
                        }
                        if (bOK)
                        {
                            // The login result is wrapped only here, so a failed login attaches no
                            // data to the reply.
                            ret.Data = MakeResponseData(data);
                        }
                    }

                    if (!bOK)
                    {
                        // When the platform check or LoginManager.Login fails, its msgInfo
                        // supplies the reply's code, msg and tips. The VELLAVAN lookup runs only
                        // after success, so it cannot affect this branch.
                        ret.Code = msgInfo.code;
                        ret.Msg = msgInfo.msg;
                        ret.Tips = msgInfo.tips;
                    }
                    else
                    {
                        // The success code is set after the data is attached, and this path puts
                        // no Msg text in the reply.
                        ret.Code = CustomCode.Success.ToString();
                    }
                }
                else
                {
                    // A parse failure copies code and msg but not tips, unlike the other failure
                    // paths in this method.
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from parsing, the platform check, LoginManager or the VELLAVAN lookup
                // land here. CRM exceptions are caught by the inner handler and do not reach this
                // one.
                LogHelper.Error($"登陆-异常", RequestId, ex, "");
                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = $"登录发生异常";
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [10003]退出登录.<br />
        /// W05
        /// </summary>
        [Route("loginout")]
        [HttpPost]
        public ResultInfo<object> LoginOut(P_MONITOR __req)
        {
            // Logs the terminal user out by passing the parsed P_MONITOR to LogoutProc.LoginOut.
            // That call returns only a bool and msgInfo, so the reply has a code and message but
            // no data.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            bool bOK = false;

            try
            {
                P_MONITOR paramInfo = GetParamObject<P_MONITOR>(classFun, false, out msgInfo, true, true, true);
                if (msgInfo == null)
                {
                    bOK = BaseService.LoginAndLogout.LogoutProc.LoginOut(paramInfo, out msgInfo);
                }
                // bOK stays false when parsing fails, so this single check handles both parse
                // errors and logout failures, and both report through msgInfo.
                if (!bOK)
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msgInfo.tips;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    // On success the reply carries the fixed message 成功 and no data.
                    ret.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"登出-异常", RequestId, ex, "");
                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = $"登出发生异常";
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [10004]修改密码.<br />
        /// W05
        /// </summary>
        [Route("changepassword")]
        [HttpPost]
        public ResultInfo<object> ChangePassWord(P_ChangePassWord __req)
        {
            // Changes a password. In offline mode the request is refused before parsing. Otherwise
            // the ZTLOGIN setting routes the change to the local or the platform implementation.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            bool bOK = false;

            try
            {
                string _isOffline = ConfigurationManager.AppSettings["isOffline"];
                // With isOffline set to Y, the body is never parsed. An E2001 message built with
                // tip 20028 is returned as an ordinary failure, because bOK stays false.
                if (!string.IsNullOrEmpty(_isOffline) && _isOffline.ToUpper() == "Y")
                {
                    msgInfo = ErrorMsg.E2001("修改密码", "脱机不支持此操作！", TipsMsg.GetTipInfo("20028"));
                }
                else
                {
                    P_ChangePassWord paramInfo = GetParamObject<P_ChangePassWord>(classFun, false, out msgInfo, true, true, true);
                    if (msgInfo == null)
                    {
                        // This is the same ZTLOGIN switch as in login. Y sends the change to
                        // PlatformProc.ChangePassWord, and any other or missing value sends it to
                        // PasswordProc.ChangePassWord_old.
                        string _zhtylogin = ConfigurationManager.AppSettings["ZTLOGIN"];
                        if (string.IsNullOrEmpty(_zhtylogin) || _zhtylogin.ToUpper() != "Y")
                        {
                            bOK = BaseService.Common.PasswordProc.ChangePassWord_old(paramInfo, out msgInfo);
                        }
                        else
                        {
                            bOK = PlatformProc.ChangePassWord(paramInfo, out msgInfo);
                        }
                    }
                }
                
                // The offline refusal, parse errors and failed changes all arrive here with bOK
                // false. Each reports the msgInfo set by the step that stopped the request.
                if (!bOK)
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msgInfo.tips;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    ret.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"修改密码-异常", RequestId, ex, "");
                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = $"修改密码发生异常";
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [10005]获取管理卡.<br />
        /// W05
        /// </summary>
        [Route("getglk")]
        [HttpPost]
        public ResultInfo<object> GetGLK(CommonService.PubData.P_GLK __req)
        {
            // Returns the GLK record for the parsed P_GLK through GlkProc.GetGLK. Data is attached
            // only when that call succeeds.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            R_GLK data = null;

            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            bool bOK = false;

            try
            {
                P_GLK paramInfo = GetParamObject<P_GLK>(classFun, false, out msgInfo, true, true, true);
                if (msgInfo == null)
                {
                    // GetGLK fills data and msgInfo together. A false result leaves data
                    // unattached and lets the failure branch copy msgInfo.
                    bOK = BaseService.Common.GlkProc.GetGLK(paramInfo, out data, out msgInfo);
                    if (bOK)
                    {
                        ret.Data = data;
                        ret.Data = MakeResponseData(ret.Data);
                    }
                }
                
                if (!bOK)
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msgInfo.tips;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    ret.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"查管理卡-异常", RequestId, ex, "");
                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = $"查管理卡发生异常";
                // If the exception came after a call that had already filled msgInfo, its tips are
                // kept. Otherwise Tips stays null through the null-conditional access.
                ret.Tips = msgInfo?.tips;
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [10006]获取营业员.<br />
        /// Q01
        /// </summary>
        [Route("getperson")]
        [HttpPost]
        public ResultInfo<object> GetPerson(P_Person __req)
        {
            // Looks up a staff member and copies the fields into R_Person. It can also attach a
            // goods list fetched for the person's shop and department, filtered by a permit_zg
            // value taken from the terminal.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            R_Person data = null;

            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            bool bOK = false;

            try
            {
                P_Person paramInfo = GetParamObject<P_Person>(classFun, false, out msgInfo, true, true, true);
                if (msgInfo == null)
                {
                    // This Person instance is replaced by GetPerson's out argument below.
                    CommonService.PubData.Person person = new CommonService.PubData.Person();
                    // An empty or missing personType defaults to 2 before the lookup, and the
                    // default is written back into paramInfo.
                    if(string.IsNullOrEmpty(paramInfo.personType))
                    {
                        paramInfo.personType = "2";
                    }
                    // The store code, terminal number, person code, person ID and type are all
                    // passed. On success, Person provides the fields copied into R_Person below.
                    bOK = BaseService.Common.PersonProc.GetPerson(paramInfo.storeCode, paramInfo.sktno, paramInfo.personCode, paramInfo.personId, paramInfo.personType, out person, out msgInfo);
                    
                    if (bOK)
                    {
                        // R_Person is built only after a successful lookup. ShopID is converted
                        // with ToString, while the department ID is copied unchanged.
                        data = new R_Person();
                        data.personCode = person.PersonCode;
                        data.personDeptCode = person.PersonDeptCode;
                        data.personDeptId = person.PersonDeptId;
                        data.personDeptName = person.PersonDeptName;
                        data.personId = person.PersonId;
                        data.personName = person.PersonName;
                        data.shopId = person.ShopID.ToString();

                        // Goods are added only when needGoodsList equals 1. Any other value
                        // returns the person without a goods list.
                        if (paramInfo.needGoodsList == 1)
                        {
                            // permit_zg starts at 1 and stays 1 when sktno is empty or the
                            // VELLAVAN record is missing. For example, a request without a
                            // terminal number fetches goods with permit_zg 1.
                            int permit_zg = 1;
                            if(!string.IsNullOrEmpty(paramInfo.sktno))
                            {
                                // When the terminal's project code "105" matches PARA00105,
                                // permit_zg is forced to 0 without reading the VELLAVAN record.
                                // Otherwise the terminal's own permit_zg is used if the record
                                // exists.
                                if (BaseService.Common.VELLAVANProc.GetProjectCode(paramInfo.sktno, "105") == ProjectCode.PARA00105.ToString())
                                {
                                    permit_zg = 0;
                                }
                                else
                                {
                                    CommonService.PubData.VELLAVAN posInfo = null;

                                    // This lookup overwrites msgInfo. The value is not checked
                                    // here, and GetSPList replaces it below.
                                    BaseService.Common.VELLAVANProc.GetVELLAVANInfo(paramInfo.sktno, paramInfo.storeCode, out posInfo, out msgInfo);

                                    if (posInfo != null)
                                    {
                                        // Only a found VELLAVAN record replaces the default, and
                                        // its own permit_zg value is used as stored.
                                        permit_zg = posInfo.permit_zg;
                                    }
                                }
                            }

                            // GetSPList's result replaces bOK. A failed goods lookup therefore
                            // turns the whole reply into an error, with the person data still
                            // attached.
                            bOK = GoodsService.Bussiness.GoodsProc.GetSPList(permit_zg, paramInfo.storeCode, person.ShopID, person.PersonDeptId.ToString(), out List<BaseGoods> goodsList, out msgInfo, 10);
                            if (bOK && goodsList != null)
                            {
                                // The goods list is attached only when the call succeeded and the
                                // returned list is not null.
                                data.goodsList = goodsList;
                            }
                            else
                            {
                                // This line is reached when GetSPList fails or returns a null
                                // list. The message is logged under the fixed tag Login, with an
                                // empty string used when msg is null.
                                LogHelper.Info("Login", "GetSPList", msgInfo.msg ?? "", "");
                            }
                        }
                        
                        // The person data is wrapped here whether or not a goods list was added.
                        ret.Data = data;
                        ret.Data = MakeResponseData(ret.Data);
                    }
                }
                // Both a failed person lookup and a failed goods lookup reach this branch and
                // report the most recent msgInfo.
                if (!bOK)
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msgInfo.tips;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    ret.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"获取营业员-异常", RequestId, ex, "");
                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = $"获取营业员发生异常";
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [10008]获取版本.<br />
        /// W02
        /// </summary>
        [Route("getversion")]
        [HttpPost]
        public ResultInfo<object> GetVERSION(P_VERSION __req)
        {
            // Returns version information from PosVersionProc.GetVERSION for the parsed P_VERSION.
            // Data is attached only on success.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            R_VERSION data = null;

            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            bool bOK = false;

            try
            {
                P_VERSION paramInfo = GetParamObject<P_VERSION>(classFun, false, out msgInfo, true, true, true);
                if (msgInfo == null)
                {
                    // GetVERSION fills data and msgInfo. The reply takes one or the other
                    // depending on its bool result.
                    bOK = BaseService.Common.PosVersionProc.GetVERSION(paramInfo, out data, out msgInfo);
                    if (bOK)
                    {
                        ret.Data = data;
                        ret.Data = MakeResponseData(ret.Data);
                    }
                }

                if (!bOK)
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msgInfo.tips;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    ret.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                // The log and exception texts here speak of an update even though this handler
                // only reads the version. A search for 更新版本-异常 matches both this endpoint and
                // updatesktstatus.
                LogHelper.Error($"更新版本-异常", RequestId, ex, "");
                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = $"更新版本发生异常";
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [10009]更新机构状态信息.<br />
        /// 更新机构、收款机，业务日等服务器上对应的状态信息。<br />
        /// W08
        /// </summary>
        [Route("updatesktstatus")]
        [HttpPost]
        public ResultInfo<object> UpateSKTSTATUS(P_MONITOR __req)
        {
            // Hands the parsed P_MONITOR to VELLAVANProc.UpdateVellavanStatus on a separate task
            // and builds the reply without waiting for that task.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            // bOK starts true, and a parse failure does not change it. In that case the reply is
            // CustomCode.Success as well.
            bool bOK = true;

            // bLog is false here too, so it is passed to GetParamObject and it disables the timing
            // log at the end.
            bool bLog = false;

            try
            {
                P_MONITOR paramInfo = GetParamObject<P_MONITOR>(classFun, false, out msgInfo, bLog, true, true);
                if (msgInfo == null)
                {
                    // The lambda writes bOK and msgInfo, the same locals the reply is built from.
                    // The task is started and not awaited, so the check below can run before the
                    // update finishes.
                    Task task = new Task(() =>
                    {
                        bOK = BaseService.Common.VELLAVANProc.UpdateVellavanStatus(paramInfo, out msgInfo);
                    });
                    task.Start();
                }

                // The reply reflects bOK at the moment of this check, not necessarily the result
                // of the update started above.
                if (!bOK)
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msgInfo.tips;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    ret.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"更新版本-异常", RequestId, ex, "");
                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = $"更新版本发生异常";
            }

            timer.Stop();

            // bLog is false, so, like the heartbeat, this handler writes no timing line.
            if (bLog)
            {
                string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
                LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");
            }

            return ret;
        }

        /// <summary>
        /// [10010]获取班报.<br />
        /// W04
        /// </summary>
        [Route("report")]
        [HttpPost]
        public ResultInfo<object> GetReport(P_Report __req)
        {
            // Fetches the report for the parsed P_Report through ReportProc.GetReport and returns
            // the R_Report on success.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            R_Report data = null;

            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            bool bOK = false;

            try
            {
                P_Report paramInfo = GetParamObject<P_Report>(classFun, false, out msgInfo, true, true, true);
                if (msgInfo == null)
                {
                    // GetReport fills data and msgInfo. Only a true result attaches the report to
                    // the reply.
                    bOK = BaseService.Report.ReportProc.GetReport(paramInfo, out data, out msgInfo);
                    if (bOK)
                    {
                        ret.Data = data;
                        ret.Data = MakeResponseData(ret.Data);
                    }
                }

                if (!bOK)
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msgInfo.tips;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    ret.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"班报-异常", RequestId, ex, "");
                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = $"班报发生异常";
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [10011]获取退货原因.
        /// W01
        /// </summary>
        [Route("getthyy")]
        [HttpPost]
        public ResultInfo<object> GetTHYY(P_THYY __req)
        {
            // Reads the THYY definitions directly from THYYDEF_DB.GetTHYYDEF and returns R_THYY on
            // success. Failures copy that call's msgInfo.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
            timer.Start();

            R_THYY data = null;

            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            bool bOK = false;

            try
            {
                P_THYY paramInfo = GetParamObject<P_THYY>(classFun, false, out msgInfo, true, true, true);
                if (msgInfo == null)
                {
                    // The parsed P_THYY is passed as a whole, so any filtering is done inside
                    // GetTHYYDEF.
                    bOK = BaseService.Common.DB.THYYDEF_DB.GetTHYYDEF(paramInfo, out data, out msgInfo);
                    if (bOK)
                    {
                        ret.Data = data;
                        ret.Data = MakeResponseData(ret.Data);
                    }
                }

                if (!bOK)
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msgInfo.tips;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    ret.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"获取退货原因-异常", RequestId, ex, "");
                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = $"获取退货原因发生异常";
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [10012]获取待下载数据.
        /// G01
        /// </summary>
        [Route("getdownloadofflinedata")]
        [HttpPost]
        public ResultInfo<object> GetDownloadOfflineData()
        {
            // Lists the offline data waiting for download through OfflineProc.GetOfflineDataList
            // and returns the R_GetOffline result on success.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            DataTable dt = null;

            R_GetOffline data = null;

            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            bool bOK = false;

            try
            {
                // The fifth GetParamObject flag is false here, unlike most handlers. The v2 route
                // below parses the same way.
                P_GetWaitOffline paramInfo = GetParamObject<P_GetWaitOffline>(classFun, false, out msgInfo, true, false, true);

                if (msgInfo == null)
                {
                    // GetOfflineDataList fills data and msgInfo. Only a true result attaches the
                    // list.
                    bOK = BaseService.Offline.OfflineProc.GetOfflineDataList(paramInfo, out data, out msgInfo);
                    if (bOK)
                    {
                        ret.Data = data;
                        ret.Data = MakeResponseData(ret.Data);
                    }
                }

                if (!bOK)
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msgInfo.tips;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    ret.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"获取待下载脱机数据-异常", RequestId, ex, "");
                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = $"获取待下载脱机数据发生异常";
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [10013]下载脱机数据.
        /// U01
        /// </summary>
        [Route("downloadofflinedata")]
        [HttpPost]
        public ResultInfo<object> DownloadOfflineData()
        {
            // Uses the two-argument GetParamObject overload and passes the BaseRequest to
            // OfflineProc.DownloadOfflineData. The reply holds only a code and message.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            bool bOK = false;

            try
            {
                BaseRequest paramInfo = GetParamObject<BaseRequest>(classFun, out msgInfo);
                if (msgInfo == null)
                {
                    // DownloadOfflineData returns no payload, so success is reported with the
                    // fixed message 成功 alone.
                    bOK = BaseService.Offline.OfflineProc.DownloadOfflineData(paramInfo, out msgInfo);
                }

                if (!bOK)
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msgInfo.tips;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    ret.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"获取脱机数据-异常", RequestId, ex, "");
                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = $"获取脱机数据发生异常";
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;

        }

        /// <summary>
        /// [10017]获取京东活动
        /// </summary>
        [Route("getjdinfo")]
        [HttpPost]
        public ResultInfo<object> GetJDInfo(P_JDInfo __req)
        {
            // Delegates to JDManager.GetJDInfo from the imported BrivoRio.Manager namespace and
            // returns R_JDInfo on success.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            R_JDInfo data = null;

            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            bool bOK = false;

            try
            {
                P_JDInfo paramInfo = GetParamObject<P_JDInfo>(classFun, false, out msgInfo, true, true, true);
                if (msgInfo == null)
                {
                    // The parsed P_JDInfo is passed as a whole. GetJDInfo fills data and msgInfo,
                    // and the reply uses one or the other.
                    bOK = JDManager.GetJDInfo(paramInfo, out data, out msgInfo);
                    if (bOK)
                    {
                        ret.Data = data;
                        ret.Data = MakeResponseData(ret.Data);
                    }
                }

                if (!bOK)
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msgInfo.tips;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    ret.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"获取jdinfo-异常", RequestId, ex, "");
                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = $"获取jdinfo发生异常";
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [20001]拉取餐饮子类信息
        /// </summary>
        [Route("getCYList")]
        [HttpPost]
        public ResultInfo<object> GetCYList()
        {
            // Fetches the CY category list for a shop. FoodProc.GetCYFLList returns the list
            // itself rather than a bool, so success is inferred from a non-null result.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> ret = new ResultInfo<object>();

            // data is created before parsing so the list can be assigned straight to data.data.
            R_GETCYList data = new R_GETCYList();

            MsgInfo msgInfo = null;
            string msg = "";
            bool bOK = false;

            try
            {
                P_GETCYList paramInfo = GetParamObject<P_GETCYList>(classFun, false, out msgInfo, true, true, true);

                if (msgInfo == null)
                {
                    // Only paramInfo.shopid is used from the request here, and msgInfo is filled
                    // by GetCYFLList.
                    data.data = GoodsService.Bussiness.FoodProc.GetCYFLList(paramInfo.shopid, out msgInfo);
                    // A null list means failure. An empty list that is not null still counts as
                    // success and is returned as it is.
                    if (data.data != null)
                    {
                        bOK = true;
                    }
                }

                if (!bOK)
                {
                    // Failures here use CustomCode.Msg and the local msg, which nothing in this
                    // method assigns. The client therefore receives the code without text, and
                    // GetCYFLList's msgInfo is not copied.
                    ret.Code = CustomCode.Msg.ToString();
                    ret.Msg = msg;
                    ret.Tips = msg;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    ret.Data = data;
                    ret.Data = MakeResponseData(ret.Data);
                }
            }
            catch (Exception ex)
            {
                // The exception is concatenated into the log text and into Msg and Tips, so the
                // client sees the exception's full ToString output.
                LogHelper.Error($"{classFun}", RequestId, " 查询餐饮商品异常！" + ex, "");

                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = " 查询餐饮商品异常" + ex;
                ret.Tips = ret.Msg;
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [20002]更改餐桌状态
        /// </summary>
        [Route("changeCYTable")]
        [HttpPost]
        public ResultInfo<object> ChangeCYTable(P_CHAGNETABLE __req)
        {
            // Sets a table's status through TableProc.ChangeTableStatus, using the status, shop ID
            // and table ID from the P_CHAGNETABLE request. The reply carries no data.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> ret = new ResultInfo<object>();

            MsgInfo msgInfo = null;
            bool bOK = false;

            try
            {
                P_CHAGNETABLE paramInfo = GetParamObject<P_CHAGNETABLE>(classFun, false, out msgInfo, true, true, true);

                if (msgInfo == null)
                {
                    // The argument order is status, shopid, id, so swapping these request fields
                    // changes which value the service treats as the table.
                    bOK = BaseService.Table.TableProc.ChangeTableStatus(paramInfo.status, paramInfo.shopid, paramInfo.id, out msgInfo);
                }

                if (!bOK)
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msgInfo.tips;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    ret.Msg = "成功";

                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"更改餐桌状态-异常", RequestId, ex, "");
                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = $"更改餐桌状态发生异常";
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;

        }

        /// <summary>
        /// [20003]拉取餐桌列表数据
        /// </summary>
        [Route("getTableList")]
        [HttpPost]
        public ResultInfo<object> GetTableList()
        {
            // Lists a shop's tables, optionally narrowed by status. It reuses the P_GETCYList
            // request type for shopid and status.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> ret = new ResultInfo<object>();

            R_GETTABLEList data = new R_GETTABLEList();

            MsgInfo msgInfo = null;
            string msg = "";
            bool bOK = false;

            try
            {
                P_GETCYList paramInfo = GetParamObject<P_GETCYList>(classFun, false, out msgInfo, true, true, true);

                if (msgInfo == null)
                {
                    // The out argument writes the table list straight into data.data. data holds
                    // the list whether or not the call succeeds, but it is returned only on
                    // success.
                    bOK = BaseService.Table.TableProc.GetTable(paramInfo.shopid, out data.data, out msgInfo, paramInfo.status);
                }

                if (!bOK)
                {
                    // As in getCYList, failure reports CustomCode.Msg with the empty local msg and
                    // leaves the msgInfo text out of the reply.
                    ret.Code = CustomCode.Msg.ToString();
                    ret.Msg = msg;
                    ret.Tips = msg;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    ret.Data = data;
                    ret.Data = MakeResponseData(ret.Data);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"{classFun}", RequestId, " 查询餐桌列表异常！" + ex, "");

                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = " 查询餐桌列表异常" + ex;
                ret.Tips = ret.Msg;
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [20004]预定餐桌
        /// </summary>
        [Route("reserveTable")]
        [HttpPost]
        public ResultInfo<object> ReserveTable()
        {
            // Reserves a table through TableProc.ReserveTable and returns the new reservation ID
            // wrapped in BaseResponseData<string>.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> ret = new ResultInfo<object>();

            object data = new object();

            MsgInfo msgInfo = null;
            string msg = "";
            bool bOK = false;

            try
            {
                P_ReserveTable paramInfo = GetParamObject<P_ReserveTable>(classFun, false, out msgInfo, true, true, true);

                if (msgInfo == null)
                {
                    // The reservation ID comes back through an out variable declared inline, so it
                    // exists only when parsing succeeded.
                    bOK = BaseService.Table.TableProc.ReserveTable(paramInfo, out string reservationId, out msgInfo);
                    // The wrapper is built even when the reservation fails, but it is attached to
                    // the reply only on success.
                    data = new BaseResponseData<string>(reservationId);
                }

                if (!bOK)
                {
                    // Failure uses CustomCode.Msg with Msg taken from msgInfo and Tips taken from
                    // the local msg, which stays empty in this method.
                    ret.Code = CustomCode.Msg.ToString();
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msg;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    ret.Data = data;
                    ret.Data = MakeResponseData(ret.Data);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"{classFun}", RequestId, " 预定餐桌异常！" + ex, "");

                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = " 预定餐异常" + ex;
                ret.Tips = ret.Msg;
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [20005]取消预定餐桌
        /// </summary>
        [Route("cancelReserveTable")]
        [HttpPost]
        public ResultInfo<object> CancelReserveTable()
        {
            // Cancels a reservation through TableProc.CancelReserveTable. On success the reply
            // data is a bare object passed through MakeResponseData.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> ret = new ResultInfo<object>();

            object data = new object();

            MsgInfo msgInfo = null;
            string msg = "";
            bool bOK = false;

            try
            {
                P_CancelReserveTable paramInfo = GetParamObject<P_CancelReserveTable>(classFun, false, out msgInfo, true, true, true);

                if (msgInfo == null)
                {
                    // The parsed P_CancelReserveTable is passed as a whole. Only the bool result
                    // decides the reply, and msgInfo is not copied on failure.
                    bOK = BaseService.Table.TableProc.CancelReserveTable(paramInfo, out msgInfo);
                }

                if (!bOK)
                {
                    ret.Code = CustomCode.Msg.ToString();
                    ret.Msg = msg;
                    ret.Tips = msg;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    ret.Data = data;
                    ret.Data = MakeResponseData(ret.Data);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"{classFun}", RequestId, " 取消预定餐桌异常！" + ex, "");

                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = " 取消预定餐异常" + ex;
                ret.Tips = ret.Msg;
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [20006]查询预定列表
        /// </summary>
        [Route("getReserveTableList")]
        [HttpPost]
        public ResultInfo<object> GetReserveTableList()
        {
            // Lists a shop's reservations and passes tableId from the P_GETCYList request as the
            // optional last argument of GetTableReserveList.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> ret = new ResultInfo<object>();

            object data = new object();

            MsgInfo msgInfo = null;
            string msg = "";
            bool bOK = false;

            try
            {
                P_GETCYList paramInfo = GetParamObject<P_GETCYList>(classFun, false, out msgInfo, true, true, true);

                if (msgInfo == null)
                {
                    // The list comes back through an inline out variable and is wrapped straight
                    // away, before the success check.
                    bOK = BaseService.Table.TableProc.GetTableReserveList(paramInfo.shopid, out List<TableReserve> tableReservesList, out msgInfo, paramInfo.tableId);
                    // The list is wrapped before the success check, so a null list from a
                    // successful call is returned inside the wrapper.
                    data = new BaseResponseData<List<TableReserve>>(tableReservesList);
                }

                if (!bOK)
                {
                    ret.Code = CustomCode.Msg.ToString();
                    ret.Msg = msg;
                    ret.Tips = msg;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    ret.Data = data;
                    ret.Data = MakeResponseData(ret.Data);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"{classFun}", RequestId, " 查询预定列表异常！" + ex, "");

                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = " 查询预定列表异常" + ex;
                ret.Tips = ret.Msg;
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [20008]查询其他信息
        /// </summary>
        [Route("getOtherInfo")]
        [HttpPost]
        public ResultInfo<object> GetOtherInfo(CommonService.PubData.P_GetOtherInfo __req)
        {
            // Reads a string from OTHERINFO_DB.GetOtherInfo, keyed by the request's lx and jlbh,
            // and returns it wrapped in BaseResponseData<string>.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> ret = new ResultInfo<object>();

            MsgInfo msgInfo = null;
            bool bOK = false;

            try
            {
                P_GetOtherInfo paramInfo = GetParamObject<P_GetOtherInfo>(classFun, false, out msgInfo, true, true, true);

                if (msgInfo == null)
                {
                    // The string result is attached only when GetOtherInfo reports success.
                    // Otherwise its msgInfo fills the error reply.
                    bOK = BaseService.Common.DB.OTHERINFO_DB.GetOtherInfo(paramInfo.lx, paramInfo.jlbh, out string rsData, out msgInfo);
                    if (bOK)
                    {
                        ret.Data = new BaseResponseData<string>(rsData);
                        ret.Data = MakeResponseData(ret.Data);
                    }
                }

                if (!bOK)
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msgInfo.tips;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    ret.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                // The exception texts repeat the jdinfo wording of getjdinfo, so log entries for
                // this endpoint appear under 获取jdinfo-异常.
                LogHelper.Error($"获取jdinfo-异常", RequestId, ex, "");
                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = $"获取jdinfo发生异常";
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [20009]交款单保存
        /// </summary>
        [Route("savejkd")]
        [HttpPost]
        public ResultInfo<object> SaveJKD()
        {
            // Saves a JKD record through JkdProc.SaveJKDInfo and returns the resulting R_JKD with
            // the message 成功 on success.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            CommonService.PubData.R_JKD data = null;
            bool bOK = false;

            try
            {
                P_JKD paramInfo = GetParamObject<P_JKD>(classFun, false, out msgInfo, true, true, true);
                if (msgInfo == null)
                {
                    // SaveJKDInfo fills data and msgInfo. The R_JKD is attached only in the
                    // success branch below.
                    bOK = GoodsService.Bussiness.JkdProc.SaveJKDInfo(paramInfo, out data, out msgInfo);
                    
                }

                if (!bOK)
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msgInfo.tips;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    ret.Msg = "成功";
                    ret.Data = data;
                    ret.Data = MakeResponseData(ret.Data);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"缴款单保存-异常", RequestId, ex, "");
                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = $"缴款单保存发生异常";
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [20010]缴款单查询
        /// </summary>
        [Route("queryjkd")]
        [HttpPost]
        public ResultInfo<object> QueryJKD()
        {
            // Queries JKD records. QueryJKDInfo returns the data directly, so success depends on
            // msgInfo staying null rather than on a bool.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            CommonService.PubData.R_JKD_QUERY data = null;
            bool bOK = false;

            try
            {
                P_JKD_QUERY paramInfo = GetParamObject<P_JKD_QUERY>(classFun, false, out msgInfo, true, true, true);
                if (msgInfo == null)
                {
                    data=GoodsService.Bussiness.JkdProc.QueryJKDInfo(paramInfo, out msgInfo);                   
                }

                // A parse error, or any msgInfo set by QueryJKDInfo, makes the reply a failure
                // even when data came back. Null data with a null msgInfo is still a success.
                if (msgInfo!=null)
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msgInfo.tips;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    ret.Msg = "成功";
                    ret.Data = data;
                    ret.Data = MakeResponseData(ret.Data);
                }
            }
            catch (Exception ex)
            {
                // The exception handler reuses the save wording, so query failures are logged as
                // 缴款单保存-异常.
                LogHelper.Error($"缴款单保存-异常", RequestId, ex, "");
                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = $"缴款单保存发生异常";
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [10012]获取待下载数据.
        /// G01
        /// </summary>
        [Route("getdownloadofflinedata_v2")]
        [HttpPost]
        public ResultInfo<object> GetDownloadOfflineData_V2()
        {
            // Makes the same GetOfflineDataList call with the same parsing flags as
            // getdownloadofflinedata, under a separate route.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            DataTable dt = null;

            R_GetOffline data = null;

            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            bool bOK = false;

            try
            {
                P_GetWaitOffline paramInfo = GetParamObject<P_GetWaitOffline>(classFun, false, out msgInfo, true, false, true);

                if (msgInfo == null)
                {
                    // The result and its handling match the non-v2 lookup exactly, so a change to
                    // one route does not reach the other.
                    bOK = BaseService.Offline.OfflineProc.GetOfflineDataList(paramInfo, out data, out msgInfo);
                    if (bOK)
                    {
                        ret.Data = data;
                        ret.Data = MakeResponseData(ret.Data);
                    }
                }

                if (!bOK)
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msgInfo.tips;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    ret.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"获取待下载脱机数据-异常", RequestId, ex, "");
                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = $"获取待下载脱机数据发生异常";
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [20011]获取管控信息
        /// </summary>
        [Route("getGKXXInfo")]
        [HttpPost]
        public ResultInfo<object> GetGKXXInfo(CommonService.PubData.P_GetGKXXInfo __req)
        {
            // Reads GKXX data as an untyped object from GKXX_DB.GetGKXXInfo and wraps it in
            // BaseResponseData<object> on success. The exception texts reuse the jdinfo wording.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> ret = new ResultInfo<object>();

            MsgInfo msgInfo = null;
            bool bOK = false;

            try
            {
                P_GetGKXXInfo paramInfo = GetParamObject<P_GetGKXXInfo>(classFun, false, out msgInfo, true, true, true);

                if (msgInfo == null)
                {
                    // The out object is declared inline, so its shape is decided entirely by
                    // GetGKXXInfo.
                    bOK = BaseService.Common.DB.GKXX_DB.GetGKXXInfo(paramInfo, out object data, out msgInfo);
                    if (bOK)
                    {
                        ret.Data = new BaseResponseData<object>(data);
                        ret.Data = MakeResponseData(ret.Data);
                    }
                }

                if (!bOK)
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msgInfo.tips;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    ret.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"获取jdinfo-异常", RequestId, ex, "");
                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = $"获取jdinfo发生异常";
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [10013]下载脱机数据.
        /// U01
        /// </summary>
        [Route("downloadofflinedata_v2")]
        [HttpPost]
        public ResultInfo<object> DownloadOfflineData_V2()
        {
            // Mirrors downloadofflinedata but calls OfflineProc.DownloadOfflineData_V2, with the
            // BaseRequest from the two-argument GetParamObject.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            bool bOK = false;

            try
            {
                BaseRequest paramInfo = GetParamObject<BaseRequest>(classFun, out msgInfo);
                if (msgInfo == null)
                {
                    // Only the service method differs from the first download route. The reply
                    // again carries a code and message with no data.
                    bOK = BaseService.Offline.OfflineProc.DownloadOfflineData_V2(paramInfo, out msgInfo);
                }

                if (!bOK)
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msgInfo.tips;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    ret.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"获取脱机数据-异常", RequestId, ex, "");
                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = $"获取脱机数据发生异常";
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;

        }
        /// <summary>
        /// [20012]获取授信方式优惠信息
        /// </summary>
        [Route("getSKFSYHInfo")]
        [HttpPost]
        public ResultInfo<object> GetSKFSYHInfo(CommonService.PubData.P_GetSKFSYHInfo __req)
        {
            // Reads SKFSYH data from GTSP_YHCX_DB.GetSKFSYHInfo as an object and wraps it in
            // BaseResponseData<object> when the call succeeds.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> ret = new ResultInfo<object>();

            MsgInfo msgInfo = null;
            bool bOK = false;

            try
            {
                P_GetSKFSYHInfo paramInfo = GetParamObject<P_GetSKFSYHInfo>(classFun, false, out msgInfo, true, true, true);

                if (msgInfo == null)
                {
                    // The parsed P_GetSKFSYHInfo is passed as a whole, and the untyped result is
                    // returned without any conversion here.
                    bOK = BaseService.Common.DB.GTSP_YHCX_DB.GetSKFSYHInfo(paramInfo, out object data, out msgInfo);
                    if (bOK)
                    {
                        ret.Data = new BaseResponseData<object>(data);
                        ret.Data = MakeResponseData(ret.Data);
                    }
                }

                if (!bOK)
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msgInfo.tips;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    ret.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"获取info-异常", RequestId, ex, "");
                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = $"获取info发生异常";
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [20013]获取组盘
        /// </summary>
        [Route("getZPInfo")]
        [HttpPost]
        public ResultInfo<object> GetZPInfo(P_GetZPInfo __req)
        {
            // Reads ZP data through BANKDEF_DB.GetZPInfo and returns it wrapped in
            // BaseResponseData<object>. Failures copy that call's msgInfo.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> ret = new ResultInfo<object>();

            MsgInfo msgInfo = null;
            bool bOK = false;

            try
            {
                P_GetZPInfo paramInfo = GetParamObject<P_GetZPInfo>(classFun, false, out msgInfo, true, true, true);

                if (msgInfo == null)
                {
                    // The result object is attached only when GetZPInfo returns true.
                    bOK = BaseService.Common.DB.BANKDEF_DB.GetZPInfo(paramInfo, out object data, out msgInfo);
                    if (bOK)
                    {
                        ret.Data = new BaseResponseData<object>(data);
                        ret.Data = MakeResponseData(ret.Data);
                    }
                }

                if (!bOK)
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msgInfo.tips;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    ret.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"获取zpinfo-异常", RequestId, ex, "");
                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = $"获取zpinfo发生异常";
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [20014]订单信息查询
        /// </summary>
        [Route("querysaleinfo")]
        [HttpPost]
        public ResultInfo<object> QuerySaleInfo()
        {
            // Queries sale information through ReportProc_LANVEZO.QuerySaleInfo and returns
            // R_QuerySaleInfo. The success reply sets no Msg text.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            CommonService.PubData.R_QuerySaleInfo data = null;
            bool bOK = false;

            try
            {
                P_QuerySaleInfo paramInfo = GetParamObject<P_QuerySaleInfo>(classFun, false, out msgInfo, true, true, true);
                if (msgInfo == null)
                {
                    // QuerySaleInfo fills data and msgInfo. Only a true result attaches the sale
                    // information.
                    bOK = BaseService.Report.ReportProc_LANVEZO.QuerySaleInfo(paramInfo, out data, out msgInfo);
                    if (bOK)
                    {
                        ret.Data = data;
                        ret.Data = MakeResponseData(ret.Data);
                    }
                }

                if (!bOK)
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msgInfo.tips;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"订单信息查询-异常", RequestId, ex, "");
                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = $"订单信息查询异常";
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [20015]获取充值卡类型
        /// </summary>
        [Route("getCZKCode")]
        [HttpPost]
        public ResultInfo<object> GetCZKCode(CommonService.PubData.P_GetCZKCode __req)
        {
            // Reads CZK codes from MZKDEF_DB.GetCZKCode and wraps them in BaseResponseData<object>
            // on success.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> ret = new ResultInfo<object>();

            MsgInfo msgInfo = null;
            bool bOK = false;

            try
            {
                P_GetCZKCode paramInfo = GetParamObject<P_GetCZKCode>(classFun, false, out msgInfo, true, true, true);

                if (msgInfo == null)
                {
                    // The parsed P_GetCZKCode is passed as a whole, and the untyped result is
                    // returned as it is.
                    bOK = BaseService.Common.DB.MZKDEF_DB.GetCZKCode(paramInfo, out object data, out msgInfo);
                    if (bOK)
                    {
                        ret.Data = new BaseResponseData<object>(data);
                        ret.Data = MakeResponseData(ret.Data);
                    }
                }

                if (!bOK)
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msgInfo.tips;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    ret.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"获取GetCZKCode-异常", RequestId, ex, "");
                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = $"获取GetCZKCode发生异常";
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }

        /// <summary>
        /// [20022]补打发票
        /// </summary>
        [Route("updateOrderReceiptStatus")]
        [HttpPost]
        public ResultInfo<object> UpdateOrderReceiptStatus(CommonService.PubData.P_UpdateOrderReceiptStatus __req)
        {
            // Updates an order's receipt status through UpdateOrderReceiptStatus_DB and returns
            // that call's result object wrapped in BaseResponseData<object>.
            String classFun = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch timer = new Stopwatch();
            timer.Start();

            ResultInfo<object> ret = new ResultInfo<object>();

            MsgInfo msgInfo = null;
            bool bOK = false;

            try
            {
                P_UpdateOrderReceiptStatus paramInfo = GetParamObject<P_UpdateOrderReceiptStatus>(classFun, false, out msgInfo, true, true, true);

                if (msgInfo == null)
                {
                    // The out object from the update becomes the reply payload on success. On
                    // failure its msgInfo supplies code, msg and tips.
                    bOK = BaseService.Common.DB.UpdateOrderReceiptStatus_DB.UpdateOrderReceiptStatus(paramInfo, out object data, out msgInfo);
                    if (bOK)
                    {
                        ret.Data = new BaseResponseData<object>(data);
                        ret.Data = MakeResponseData(ret.Data);
                    }
                }

                if (!bOK)
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                    ret.Tips = msgInfo.tips;
                }
                else
                {
                    ret.Code = CustomCode.Success.ToString();
                    ret.Msg = "成功";
                }
            }
            catch (Exception ex)
            {
                // The exception texts name the request type P_UpdateOrderReceiptStatus rather than
                // a descriptive action.
                LogHelper.Error($"获取P_UpdateOrderReceiptStatus-异常", RequestId, ex, "");
                ret.Code = CustomCode.Exception.ToString();
                ret.Msg = $"获取P_UpdateOrderReceiptStatus发生异常";
            }

            timer.Stop();
            string processTime = timer.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info($"{classFun}_response]_processTime[{processTime}]_", RequestId, ret, "");

            return ret;
        }
    }
}
