/*
 * Base Web API controller for POS endpoints. It reads a request envelope from form fields or a
 * JSON body, can AES-decrypt its Params_json, and looks up the calling system by sys_key. It then
 * checks the envelope fields, the timestamp and the MD5 signature, an optional cashier login and
 * member token, and finally turns the payload into the caller's type. GetParamObject runs these
 * steps in order, and GetBaseParamInfo must run before anything that reads SystemInfo, such as
 * signing or the token lookup, because only it fills _sysInfo. MakeResponseData encrypts replies
 * with the same date-based key scheme, Check_MD does a repeat-request lookup by requestId, and
 * several steps are switched by appSettings flags.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Data;
using System.Text;
using BrivoRio.BLL;
using CommonService.PubData;
using CommonService.Utils.Crypto;
using CommonService;
using CommonService.Utils.Common;
using CommonService.CommonProc;
using System.Threading;

namespace BrivoRio.Controllers.POS
{
    /// <summary>
    /// Web API creates a new controller instance for each request by default, so the private fields
    /// below hold the state of one request only.
    /// </summary>
    public class BaseController : System.Web.Http.ApiController
    {
        /// <summary>
        /// 系统信息
        /// </summary>
        public ApiSystemInfo SystemInfo => _sysInfo; 


        /// <summary>
        /// Set from the envelope's sys_key in GetBaseParamInfo.
        /// </summary>
        private string _syskey;

        /// <summary>
        /// Filled through the out parameter of SysBLL.GetApiSysInfo. It stays null until
        /// GetBaseParamInfo runs, and GetSignStr and CheckMemberLoginToken dereference it.
        /// </summary>
        private ApiSystemInfo _sysInfo = null;

        /// <summary>
        /// Server-side id used only to tag log entries. It is separate from the client-sent
        /// requestId, which Check_MD and GlobalData use.
        /// </summary>
        private string _requestId;

        protected string RequestId => _requestId;

        /// <summary>
        /// Stays null unless CheckMemberLoginToken has run.
        /// </summary>
        private string _memberId;

        protected string MemberId => _memberId;

        public string Syskey { get => _syskey; set => _syskey = value; }

        public BaseController() : base()
        {
            // A fresh GUID for each instance, so log lines from one request can be grouped.
            _requestId = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Builds the envelope from form fields when any are posted, and otherwise from the JSON
        /// body. Any failure, including bad JSON or a failed decryption, returns null.
        /// </summary>
        public BaseParamInfo GetRequestValue(bool writeLog)
        {
            BaseParamInfo requestValue = null;
            try
            {
                byte[] buffer = new byte[HttpContext.Current.Request.InputStream.Length];
                // The stream is rewound because earlier pipeline steps, or a previous call such as
                // the one in Check_MD, may have read it to the end. Without this, Read would
                // return no bytes.
                HttpContext.Current.Request.InputStream.Position = 0;
                HttpContext.Current.Request.InputStream.Read(buffer, 0, buffer.Length);
                string s = Encoding.UTF8.GetString(buffer);
                // Form-encoded requests take precedence, and the raw body text s is used only by
                // the JSON branch.
                if (HttpContext.Current.Request.Form.Count > 0)
                {
                    requestValue = new BaseParamInfo();
                    requestValue.sys_key = HttpContext.Current.Request.Form["sys_key"];
                    requestValue.timestamp = HttpContext.Current.Request.Form["timestamp"];
                    requestValue.format = HttpContext.Current.Request.Form["format"];
                    requestValue.version = HttpContext.Current.Request.Form["version"];
                    requestValue.sign = HttpContext.Current.Request.Form["sign"];
                    requestValue.Params_json = HttpContext.Current.Request.Form["Params_json"];
                    requestValue.token = HttpContext.Current.Request.Form["token"];
                    requestValue.companyCode = HttpContext.Current.Request.Form["companycode"];
                    requestValue.m_authid = HttpContext.Current.Request.Form["m_authid"];
                    requestValue.requestId = HttpContext.Current.Request.Form["requestId"];
                    if (requestValue.Params_json != null && !string.IsNullOrEmpty(requestValue.Params_json.ToString()))
                    {
                        // Form values are URL-decoded once more and common HTML entities are
                        // undone. For example, {&quot;a&quot;:1} becomes {"a":1}, and tabs and
                        // newline-tab pairs are removed. Because &quot; is replaced before &amp;,
                        // the text &amp;quot; ends as &quot; and not as a quote.
                        requestValue.Params_json = HttpUtility.UrlDecode(requestValue.Params_json.ToString(), System.Text.Encoding.GetEncoding("UTF-8"));
                        requestValue.Params_json = requestValue.Params_json.ToString().Replace("&quot;", "\"").Replace("&nbsp;", "").Replace("&amp;", "&").Replace("\n\t", "").Replace("\t", "");
                    }
                }
                else
                {
                    // In the JSON branch, the whole body is the envelope, with Params_json as one
                    // of its members.
                    requestValue = JsonHelper.FromJson<BaseParamInfo>(s);
                }
                if(requestValue != null)
                {
                    // Decryption runs for both branches and before ValidateParam, so the signature
                    // is checked over the decrypted Params_json.
                    requestValue.Params_json = TransDataDecrypt(requestValue.Params_json);
                }
                // These are copied into GlobalData only when present. If requestValue is null
                // here, the exception is caught below and the method still returns null.
                if (!string.IsNullOrEmpty(requestValue.requestId)) { GlobalData.requestIdLocal.Value = requestValue.requestId; }
                if (!string.IsNullOrEmpty(requestValue.m_authid)) { GlobalData.authidLocal.Value = requestValue.m_authid; }
            }
            catch (Exception)
            {
                // GetParamObject reports this null as E1004.
                requestValue = null;
            }
            return requestValue;
        }

        /// <summary>
        /// Runs the checks in order: envelope read, system lookup, field and signature check,
        /// cashier login, then member token. Each failure sets rMsg and returns default(T), which
        /// is null for reference types. Callers can skip the keyword scan or the cashier login with
        /// the flags.
        /// </summary>
        public T GetParamObject<T>(string interfaceName, bool isCheckLogin, out MsgInfo rMsg, bool writeLog=true, bool checkSql=true,bool CheckVELLAVANLogin=true) where T : class
        {
            rMsg = null;
            T model = default(T);
            // interfaceName is used as the interface id for the system lookup, and the database
            // lookup is always on here.
            BaseParamInfo baseInfo = GetBaseParamInfo(interfaceName, true, writeLog);
            if (baseInfo == null)
            {
                rMsg = ErrorMsg.E1004();
                return model;
            }
            // A null SystemInfo means no system record was found for this sys_key and interface.
            if (SystemInfo == null)
            {
                rMsg = ErrorMsg.E1006("系统访问");
                return model;
            }
            bool IsPass = ValidateParam(baseInfo, out rMsg, checkSql); 
            if (!IsPass)
            {
                return model;
            }
            if (CheckVELLAVANLogin)
            {
                // CheckSKTNOLogin is also gated by the CHECKSKTLOGIN setting, so it may pass
                // without checking anything.
                IsPass = CheckSKTNOLogin(baseInfo, out rMsg);
            }
            if (!IsPass)
            {
                return model;
            }
            if (isCheckLogin)
            {
                // CheckMemberLoginToken reports failure only through rMsg and sets MemberId on
                // success.
                CheckMemberLoginToken(baseInfo.token, out rMsg);
                if (rMsg != null)
                {
                    return model;
                }
            }
            // A string T receives the decrypted Params_json unparsed.
            if (typeof(T).FullName == "System.String")
            {
                model = baseInfo.Params_json as T;
            }
            else
            {
                model = JsonHelper.FromJson<T>(baseInfo.Params_json.ToString(), true);
            }

            return model;
        }

        /// <summary>
        /// Convenience overload with no member-token check; logging, keyword scanning and the
        /// cashier login keep their default of true.
        /// </summary>
        public T GetParamObject<T>(string interfaceName, out MsgInfo rMsg) where T : class
        {
            rMsg = null;
            T model = default(T);

            return GetParamObject<T>(interfaceName, false, out rMsg);
        }

        protected BaseParamInfo GetBaseParamInfo(string interfaceId = "", bool database = true, bool writeLog = true)
        {
            // The request's local path is used only as the log category.
            string strInterface = HttpContext.Current.Request.Url.LocalPath;
            BaseParamInfo baseInfo = new BaseParamInfo();
            try
            {
                baseInfo = GetRequestValue(writeLog);
                if (baseInfo == null)
                {
                    return baseInfo;
                }
                if (writeLog)
                {
                    // Logs the whole envelope after decryption, keyed by this instance's
                    // RequestId.
                    LogHelper.Info(strInterface, RequestId, baseInfo);
                }
                Syskey = baseInfo.sys_key;
                SysBLL sysBLL = new SysBLL();
                string useCls = string.Empty;
                // With database false, no lookup runs. If _sysInfo is still null, an empty
                // ApiSystemInfo is created so that later code sees a non-null SystemInfo.
                if (database)
                {
                    sysBLL.GetApiSysInfo(baseInfo.sys_key, interfaceId, out _sysInfo);
                }
                if (_sysInfo != null)
                {
                    // The sys_id is copied onto the envelope because CheckSKTNOLogin requires it
                    // to be non-empty.
                    baseInfo.sys_id = SystemInfo.sysId;
                }
                else if (!database)
                {
                    _sysInfo = new ApiSystemInfo();
                }
            }
            catch (Exception ex)
            {
                // Any exception discards the partial envelope and returns null.
                baseInfo = null;
                LogHelper.Error("GetBaseParamInfo requestId:" + RequestId, ex);
            }
            return baseInfo;
        }

        /// <summary>
        /// 公共入参验证
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ValidateParam(BaseParamInfo paramInfo, out MsgInfo rMsg, bool checkSql = true)
        {
            rMsg = null;
            try
            {
                // The checks stop at the first failure, so rMsg names only the first missing or
                // wrong field. format must equal "json" and version must equal "1.0" exactly,
                // including case.
                if (string.IsNullOrEmpty(paramInfo.sys_key))
                {
                    rMsg = ErrorMsg.E1001("sys_key");
                    return false;
                }
                if (string.IsNullOrEmpty(paramInfo.timestamp))
                {
                    rMsg = ErrorMsg.E1001("timestamp");
                    return false;
                }
                if (string.IsNullOrEmpty(paramInfo.format))
                {
                    rMsg = ErrorMsg.E1001("format");
                    return false;
                }
                if (paramInfo.format != "json")
                {
                    rMsg = ErrorMsg.E1003("format", "必须为json");
                    return false;
                }
                if (string.IsNullOrEmpty(paramInfo.version))
                {
                    rMsg = ErrorMsg.E1001("version");
                    return false;
                }
                if (paramInfo.version != "1.0")
                {
                    rMsg = ErrorMsg.E1003("version", "必须为1.0");
                    return false;
                }
                if (string.IsNullOrEmpty(paramInfo.sign))
                {
                    rMsg = ErrorMsg.E1001("sign");
                    return false;
                }             

                if (checkSql)
                {
                    // Scans the decrypted payload with the type 1 keyword list of ProcessSqlStr.
                    if (!ProcessSqlStr(paramInfo.Params_json.ToString(), 1))
                    {
                        rMsg = ErrorMsg.E1003("Params_json");
                        return false;
                    }
                }
                // The ten-minute timestamp window is enforced only when CHECKTIMESTAMP is "Y", in
                // any case.
                string ts_check = ConfigurationManager.AppSettings["CHECKTIMESTAMP"];
                if (!string.IsNullOrEmpty(ts_check) && ts_check.ToUpper() == "Y")
                {
                    if (!CheckTimestamp(paramInfo.timestamp))
                    {
                        rMsg = ErrorMsg.E1003("timestamp", "超时或格式错误");
                        return false;
                    }
                }
                ts_check = ConfigurationManager.AppSettings["TEST_MODE"];
                // The signature check is skipped when TEST_MODE is "Y". Otherwise the computed
                // digest is upper-cased and compared exactly with the sent sign, so a client that
                // sends "ab12" where "AB12" is computed fails.
                if (string.IsNullOrEmpty(ts_check) || ts_check.ToUpper() != "Y")
                {
                    var sign = GetSignStr(paramInfo);
                    if (!sign.ToUpper().Equals(paramInfo.sign))
                    {
                        rMsg = ErrorMsg.E1005();
                        return false;
                    }
                }                
            }
            catch (Exception ex)
            {
                // Any exception ends as E2001, for example a null SystemInfo met by GetSignStr or
                // a null Params_json during the scan.
                rMsg = ErrorMsg.E2001(null, "签名验证异常", "服务内部异常");
                LogHelper.Error("签名验证异常 requestId:" + RequestId, ex);
                return false;
            }
            return true;
        }

       /// <summary>
        /// 收银台登陆验证
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool CheckSKTNOLogin(BaseParamInfo paramInfo, out MsgInfo rMsg)
        {
            rMsg = null;
            // The whole check runs only when CHECKSKTLOGIN is "Y". Otherwise it returns true with
            // rMsg null.
            var test_mode = ConfigurationManager.AppSettings["CHECKSKTLOGIN"];
            if (!string.IsNullOrEmpty(test_mode) && test_mode.ToUpper() == "Y")
            {
                try
                {
                    if (string.IsNullOrEmpty(paramInfo.sys_key))
                    {
                        rMsg = ErrorMsg.E1001("sys_key");
                        return false;
                    }
                    // sys_id is set only when GetBaseParamInfo found a system record, so an
                    // unknown system fails here with E1006.
                    if (string.IsNullOrEmpty(paramInfo.sys_id))
                    {
                        rMsg = ErrorMsg.E1006();
                        return false;
                    }                
                    if (string.IsNullOrEmpty(paramInfo.timestamp))
                    {
                        rMsg = ErrorMsg.E1001("timestamp");
                        return false;
                    }
                    if (string.IsNullOrEmpty(paramInfo.format))
                    {
                        rMsg = ErrorMsg.E1001("format");
                        return false;
                    }
                    if (paramInfo.format != "json")
                    {
                        rMsg = ErrorMsg.E1003("format", "必须为json");
                        return false;
                    }
                    if (string.IsNullOrEmpty(paramInfo.version))
                    {
                        rMsg = ErrorMsg.E1001("version");
                        return false;
                    }
                    if (paramInfo.version != "1.0")
                    {
                        rMsg = ErrorMsg.E1003("version", "必须为1.0");
                        return false;
                    }
                    if (string.IsNullOrEmpty(paramInfo.sign))
                    {
                        rMsg = ErrorMsg.E1001("sign");
                        return false;
                    }
                    // sktno and fdbh are required only by this check, and ValidateParam ignores
                    // them.
                    if (string.IsNullOrEmpty(paramInfo.sktno))
                    {
                        rMsg = ErrorMsg.E1001("sktno");
                        return false;
                    }
                    if (string.IsNullOrEmpty(paramInfo.fdbh))
                    {
                        rMsg = ErrorMsg.E1001("fdbh");
                        return false;
                    }
                    //验证收钱码登陆
                    if (!BaseService.Common.VELLAVANProc.CheckVELLAVANLogin(paramInfo.sktno, paramInfo.fdbh, out rMsg))
                    {
                        // On failure, rMsg comes from CheckVELLAVANLogin itself.
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    rMsg = ErrorMsg.E2001(null, "登陆验证", "服务内部异常");
                    LogHelper.Error("登陆验证异常 requestId:" + RequestId, ex);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 校验字符参数
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public bool CheckSqlInject(string val)
        {
            try
            {
                // Padding with spaces lets a keyword at the very start or end match as a whole
                // word. For example, "select name" becomes " select name ", which contains "
                // select " and returns true, while "selection" does not match.
                val = " " + val + " ";
                string[] chars = { "insert", "delete", "update", "select", "declare", "drop", "truncate", "and" };

                foreach (string s in chars)
                {
                    if (val.ToLower().IndexOf(" " + s + " ") >= 0)
                    {
                        // This method returns true when a keyword is found, which is the opposite
                        // polarity to ProcessSqlStr.
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("参数验证异常 requestId:" + RequestId, ex);
                // An exception counts as a match.
                return true;
            }
            return false;
        }

        /// <summary>
        /// 验证请求时间戳
        /// </summary>
        public bool CheckTimestamp(string val)
        {
            try
            {
                // The value is parsed with Convert.ToDateTime in the current culture and compared
                // with local server time. The window is ±10 minutes with both ends included: at
                // 12:00, "11:50:00" passes and "11:49:59" fails. Any parse error returns false.
                DateTime timeReq = Convert.ToDateTime(val);
                if (DateTime.Compare(timeReq, DateTime.Now.AddMinutes(-10)) < 0
                    || DateTime.Compare(timeReq, DateTime.Now.AddMinutes(10)) > 0)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Scans every query-string value with the stricter type 0 list and every form value with
        /// type 1, and returns false at the first hit. Exceptions are swallowed, and the method
        /// then returns true.
        /// </summary>
        public static bool StartProcessRequest()
        {
            try
            {
                string parameter = "";

                string work = "";

                if (HttpContext.Current.Request.QueryString != null)
                {
                    for (int i = 0; i < HttpContext.Current.Request.QueryString.Count; ++i)
                    {
                        parameter = HttpContext.Current.Request.QueryString.Keys[i];
                        work = HttpContext.Current.Request.QueryString[parameter];
                        // The type 0 list holds bare fragments such as "and", "count" and the
                        // single quote, so ordinary values like "band" or "account" are rejected.
                        if (!ProcessSqlStr(work, 0))
                        {
                            return false;
                        }
                    }
                }

                if (HttpContext.Current.Request.Form != null)
                {
                    for (int i = 0; i < HttpContext.Current.Request.Form.Count; ++i)
                    {
                        parameter = HttpContext.Current.Request.Form.Keys[i];
                        work = HttpContext.Current.Request.Form[parameter];
                        // Form values use the type 1 list, whose entries end with a space, so only
                        // a keyword followed by a space matches.
                        if (!ProcessSqlStr(HttpContext.Current.Request.Form[parameter], 1))
                        {
                            return false;
                        }
                    }
                }
            }
            catch { }
            return true;
        }

        /// <summary>
        /// Returns true when none of the listed fragments occurs in Str, comparing
        /// case-insensitively as plain substrings. With type 1, "SELECT name" fails because it
        /// contains "select ".
        /// </summary>
        private static bool ProcessSqlStr(string Str, int type)
        {
            string SqlStr;
            if (type == 1)
                SqlStr = @"exec |insert |select |delete |update |count |chr |mid |master |truncate |char |declare ";
            else
                SqlStr = @"'|and|exec|insert|select|delete|update|count|*|chr|mid|master|truncate|char|declare";
            bool ReturnValue = true;
            try
            {
                // An empty string passes at once. A null Str throws at ToUpper and is caught,
                // which returns false.
                if (Str != "")
                {
                    string[] anySqlStr = SqlStr.Split('|');
                    foreach (string ss in anySqlStr)
                    {
                        if (Str.ToUpper().IndexOf(ss.ToUpper()) >= 0)
                        {
                            ReturnValue = false;
                            break;
                        }
                    }
                }
            }
            catch
            {
                ReturnValue = false;
            }
            return ReturnValue;
        }

        /// <summary>
        /// 校验会员登陆
        /// </summary>
        /// <param name="token"></param>
        /// <param name="msgInfo"></param>
        public void CheckMemberLoginToken(string token, out MsgInfo msgInfo)
        {
            msgInfo = null;
            BaseService.System.SysProc ep = new BaseService.System.SysProc();
            // Resolves the member id from the token through SysProc, using SystemInfo.ddly.
            // SystemInfo must already be loaded, and failure is reported only through msgInfo.
            _memberId = ep.GetHyIdByToken(SystemInfo.ddly, token, out msgInfo);          
        }

        /// <summary>
        /// 签名
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <returns></returns>
        public string GetSignStr(BaseParamInfo paramInfo)
        {
            if (paramInfo == null)
                return string.Empty;
            // The five base fields are always included, even when null. token, companyCode and
            // m_authid are included only when non-empty, so a client must sign exactly the
            // optional fields it sends, using the key name "companyCode".
            Dictionary<string, object> dicParam = new Dictionary<string, object>();
            dicParam.Add("sys_key", paramInfo.sys_key);
            dicParam.Add("timestamp", paramInfo.timestamp);
            dicParam.Add("format", paramInfo.format);
            dicParam.Add("version", paramInfo.version);
            dicParam.Add("Params_json", paramInfo.Params_json);
            if (!string.IsNullOrEmpty(paramInfo.token))
            {
                dicParam.Add("token", paramInfo.token);
            }
            if (!string.IsNullOrEmpty(paramInfo.companyCode))
            {
                dicParam.Add("companyCode", paramInfo.companyCode);
            }
            if (!string.IsNullOrEmpty(paramInfo.m_authid))
            {
                dicParam.Add("m_authid", paramInfo.m_authid);
            }
            return MakeSign(dicParam, SystemInfo.secretKey);
        }

        /// <summary>
        /// 请求参数签名
        /// </summary>
        /// <param name="dicParam"></param>
        /// <param name="SecretKey"></param>
        /// <returns></returns>
        public string MakeSign(Dictionary<string, object> dicParam, string SecretKey)
        {
            string signStr = string.Empty;
            if (dicParam == null || dicParam.Count == 0)
                return signStr;
            StringBuilder paramstr = new StringBuilder();
            string resultStr = "";
            // Keys are sorted with the default string comparer, which is culture-sensitive.
            // "format" therefore sorts before "Params_json", although an ordinal sort would
            // reverse them.
            var param = dicParam.OrderBy(d => d.Key).ToDictionary(k => k.Key, v => v.Value);
            foreach (var item in param)
            {

                paramstr.Append(item.Key).Append(item.Value);
                // Non-string values are JSON-serialized before joining. A null value throws here,
                // which ValidateParam turns into E2001.
                if (item.Value.GetType() != typeof(string))
                {
                    resultStr += item.Key + CommonService.Utils.Common.JsonHelper.ToJson(item.Value,0);
                }
                else
                {
                    resultStr += item.Key + item.Value;
                }
            }
            // With a non-empty secret, the string becomes secret + key1value1key2value2... +
            // secret before the UTF-8 MD5 hash. An empty secret hashes the bare string.
            if (!string.IsNullOrEmpty(SecretKey))
            {
                resultStr = SecretKey + resultStr + SecretKey;
            }
            signStr = EncryptUtils.GetMD5(resultStr, "UTF-8");
            LogHelper.Debug("加密后:" + RequestId, signStr);
            return signStr;
        }

        /// <summary>
        /// 前端数据进行解密
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static object TransDataDecrypt(object content)
        {
            // Runs only when ENCRYPT_MODE is exactly "Y", and unlike the other flags this one is
            // case-sensitive. The first 32 characters are a prefix: its characters 0–3 and 12–15
            // derive the key and IV, and the rest is AES ciphertext. Null content, or content
            // shorter than 32 characters, throws.
            var encryptMode = ConfigurationManager.AppSettings["ENCRYPT_MODE"];
            if (!string.IsNullOrEmpty(encryptMode) && encryptMode.Equals("Y"))
            {
                string pre32Str = content.ToString().Substring(0, 32);
                string rstr = pre32Str.Substring(0, 16);
                string sstr = pre32Str.Substring(0,4);
                string estr = pre32Str.Substring(12,4);
                string tmpKey = GetAESParam(1, sstr, estr);
                string tmpIv = GetAESParam(2, sstr, estr);
                content = CommonService.Utils.Crypto.EncryptUtils.AESDecrypt(content.ToString().Substring(32, content.ToString().Length - 32), tmpKey, tmpIv);
                LogHelper.Debug("解密后:" + content, "");
            }
            return content;
        }
        /// <summary>
        /// 对返回的的参数进行加密
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public string TransDataEncrypt(string content)
        {
            var encryptMode = ConfigurationManager.AppSettings["ENCRYPT_MODE"];
            if (!string.IsNullOrEmpty(encryptMode) && encryptMode.Equals("Y"))
            {
                // A nonce is hashed with MD5, and characters 0–3 and 12–15 of the lower-case
                // digest derive the key and IV. The output is the nonce followed by the
                // ciphertext.
                string rstr = CommonUtils.getNoncestr("utf-8");
                string dsstr = EncryptUtils.GetMD5(rstr, "utf-8").ToLower();
                string sstr = dsstr.Substring(0, 16);
                string sskey = sstr.Substring(0,4);
                string eekey = sstr.Substring(12,4);
                string tmpKey = GetAESParam(1, sskey, eekey);
                string tmpIv = GetAESParam(2, sskey, eekey);
                content = rstr + CommonService.Utils.Crypto.EncryptUtils.AESEncrypt(content,tmpKey,tmpIv);
            }
            return content;
        }
        /// <summary>
        /// 获取AESkey
        /// </summary>
        /// <param name="type">1 key，其他为iv</param>
        /// <param name="p1">获取first4</param>
        /// <param name="p2">获取end4</param>
        /// <returns></returns>
        public static string GetAESParam(int type,string p1,string p2)
        {
            // Only type 2 uses the IV layout, and every other value, including 1, uses the key
            // layout. With p1 "ab12", p2 "cd34" on 5 March, the key input is "ab12" + "0305" +
            // suffix + "cd34" and the IV input is "cd34" + suffix + "0305" + "ab12". The suffix is
            // the last four characters of a fixed string.
            string orStr = "cypos";
            // The server's local date is part of the input, so data encrypted on one day cannot be
            // decrypted with the next day's key.
            string tDate = DateTime.Now.ToString("MMdd");
            string cstr = string.Empty;
            if (type == 2)
                cstr = p2 + orStr.Substring(orStr.Length - 4, 4) + tDate + p1;
            else
                cstr = p1 + tDate + orStr.Substring(orStr.Length - 4, 4) + p2;
            string tstr = EncryptUtils.GetMD5(cstr, "utf-8").ToLower();
            // Returns the last 16 characters of the lower-case MD5 hex digest.
            return tstr.Substring(tstr.Length-16, 16);
        }
        /// <summary>
        /// 响应数据加密
        /// </summary>
        /// <param name="resObj"></param>
        /// <returns></returns>
        public object MakeResponseData(object resObj)
        {
            // Null is returned unchanged. When ENCRYPT_MODE is "Y", strings are encrypted directly
            // and other objects are JSON-serialized first. Otherwise the object is returned as is.
            if (resObj != null)
            {
                var encryptMode = ConfigurationManager.AppSettings["ENCRYPT_MODE"];
                if (!string.IsNullOrEmpty(encryptMode) && encryptMode.Equals("Y"))
                {
                    if (resObj.GetType() == typeof(string))
                    {
                        return TransDataEncrypt(resObj.ToString());
                    }
                    else
                    {
                        return TransDataEncrypt(JsonHelper.ToJson(resObj,0));
                    }
                }
            }
            return resObj;
        }

        /// <summary>
        /// 幂等检查
        /// </summary>
        /// <returns></returns>
        public ResultInfo<object> Check_MD()
        {
            // A null result means the request should proceed normally. It is returned at once when
            // CommonUtils.CheckVersionBig("1.35") is false.
            ResultInfo<object> info = null;
            if (!CommonUtils.CheckVersionBig("1.35"))
            {
                return info;
            }
            try
            {

                // Rereads the body, which works because GetRequestValue rewinds the stream. This
                // also sets the GlobalData values again.
                BaseParamInfo paramInfo = GetRequestValue(false);
                if (paramInfo == null)
                {
                    return info;
                }
                bool inProgressElsewhere = false;
                var data = CheckAndSaveData.SelectRequest(paramInfo.requestId, 1);
                // Only more than one stored record for the client requestId counts as a repeat, so
                // a single record never triggers a result.
                if (data != null && data.Count > 1)
                {
                    foreach (var d in data)
                    {
                        // Records from the current managed thread are skipped; the id is formatted
                        // to two digits, so thread 7 matches "07". Another thread's record with lx
                        // 1 returns its stored result at once, and any other lx marks the request
                        // as still in progress.
                        if (d.threadId != Thread.CurrentThread.ManagedThreadId.ToString("00"))
                        {
                            if (d.lx == 1)
                            {
                                //已处理                                                                
                                return d.info;
                            }
                            inProgressElsewhere = true;
                        }
                    }
                    if (inProgressElsewhere)
                    {
                        //正在处理 返回处理中
                        info = new ResultInfo<object>();
                        // Code "999" tells the caller that the same requestId is still being
                        // handled.
                        info.Code = "999";
                        info.Msg = "服务处理中......";
                        info.Tips = "服务处理中......";
                        return info;
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are only logged, and null lets the request go on.
                LogHelper.Error("幂等检查异常 requestId:" + RequestId, ex);
            }
            return info;
        }
    }
}
