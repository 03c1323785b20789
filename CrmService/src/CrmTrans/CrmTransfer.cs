/*
 * Manages the CRM session for each POS terminal and a queue of checkouts that must be sent to the
 * CRM again. checkHasLogin and checkHasLogin_IP build the terminal's CRM settings from the
 * SKTCRMCFG tables and share them through the "CRMINFO" cache under the key "&" plus the terminal
 * number. Login and Login_IP post a GBK XML login request and parse the session from the XML
 * reply. GetsessionId and GetSessionId_IP put these steps together and store the new session with
 * updateSessionId. Once a session is known, they replay the POS_CRMREDO rows that QueryPOS_CRMREDO
 * and UpdatePOS_CRMREDO read and update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Configuration;
using CommonService;
using CommonService.Utils;
using System.Data;
using CommonService.PubData;
using CommonService.Utils.Db;
using CommonService.Utils.Common;
using CrmService.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CommonService.Cache;
using BaseService.Common;

namespace CrmService.CrmTrans
{
    /// <summary>
    /// CRM的变换类
    /// </summary>
    public partial class CrmTransfer
    {
        #region 提交至CRM的重传逻辑
        /// <summary>
        /// 查询待重传的POS_CRMREDO
        /// </summary>
        /// <param name="sktno"></param>
        /// <returns></returns>
        public static List<CrmService.Data.CheckoutToCrmReq> QueryPOS_CRMREDO(string sktno)
        {
            // Stays null when no rows match or when the query throws, so callers test for null
            // rather than for an empty list.
            List<CrmService.Data.CheckoutToCrmReq> _timeOutReqList = null;
            try
            {
                StringBuilder sb = new StringBuilder();
                object param = new object();
                sb.Length = 0;
                sb.Append(" SELECT ORDERNO,FDBH,SKTNO,XFJLID,FQHYID,HYKNO FROM POS_CRMREDO");
                sb.Append(" WHERE SKTNO=:SKTNO");
                // FSCS counts failed resends and UpdatePOS_CRMREDO raises it by one on each
                // failure. A row at FSCS 9 that fails again reaches 10 and is no longer picked up
                // here. Sorting by FSCS ascending sends the rows with the fewest failures first.
                sb.Append(" AND FSCS<10");
                sb.Append(" ORDER BY FSCS ");
                param = new
                {
                    SKTNO = sktno
                };
                // The anonymous object's property names must match the :SKTNO placeholder in the
                // SQL.
                DataTable dt = DbHelper.SelectAll(sb.ToString(), param);

                if (dt != null && dt.Rows.Count > 0)
                {
                    _timeOutReqList = new List<Data.CheckoutToCrmReq>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        //重新封装参数，提交给CRM
                        Data.CheckoutToCrmReq checkOutParam = new Data.CheckoutToCrmReq();

                        // ORDERNO, FDBH, SKTNO and XFJLID are copied so UpdatePOS_CRMREDO can find
                        // the same row again with its four-column WHERE clause. XFJLID, FQHYID and
                        // HYKNO are the values DoCheckOutRSaleBill resends.
                        checkOutParam.OrderNo = DbUtils.GetString(dt.Rows[i]["ORDERNO"]);
                        checkOutParam.StoreId = DbUtils.GetString(dt.Rows[i]["FDBH"]);
                        checkOutParam.Sktno = DbUtils.GetString(dt.Rows[i]["SKTNO"]);
                        checkOutParam.CrmBillId = DbUtils.GetInt(dt.Rows[i]["XFJLID"]);
                        checkOutParam.MemberIdToGrantVoucher = DbUtils.GetInt(dt.Rows[i]["FQHYID"]);
                        checkOutParam.MemberNo = DbUtils.GetString(dt.Rows[i]["HYKNO"]);
                        _timeOutReqList.Add(checkOutParam);
                    }
                }
            }
            catch (Exception e)
            {
                // If a row fails to convert partway through the loop, the rows added before it are
                // still returned.
                LogHelper.Error("QueryPOS_CRMREDO异常！", e);
            }

            return _timeOutReqList;
        }

        /// <summary>
        /// 更新POS_CRMREDO失败次数
        /// </summary>
        /// <param name="checkOutReq">要更新的数据</param>
        /// <param name="msg">错误消息</param>
        /// <param name="fscs">失败大于0，成功删除 小于0</param>
        /// <returns>true：成功，false：失败</returns>
        public static bool UpdatePOS_CRMREDO(CrmService.Data.CheckoutToCrmReq checkOutReq, string msg, int fscs = -1)
        {
            int num = -1;
            StringBuilder sb = new StringBuilder();
            object param = new object();
            try
            {
                // When isOffline is set to anything other than Y, the method reports success
                // without touching the table. An empty or missing setting goes on to the update
                // path, as Y does.
                string isOffline = ConfigurationManager.AppSettings["isOffline"];
                if (!string.IsNullOrEmpty(isOffline) && isOffline.ToUpper() != "Y")
                {
                    return true;
                }
                // The default fscs of -1 means the resend succeeded, so the row is removed. Any
                // value of 0 or above records another failure instead.
                if (fscs < 0)
                {
                    sb.Length = 0;
                    sb.Append(" delete from POS_CRMREDO");
                    sb.Append(" where ORDERNO =:ORDERNO AND FDBH=:FDBH AND SKTNO=:SKTNO AND XFJLID=:XFJLID");
                    param = new
                    {
                        ORDERNO = checkOutReq.OrderNo,
                        FDBH = checkOutReq.StoreId,
                        SKTNO = checkOutReq.Sktno,
                        XFJLID = checkOutReq.CrmBillId
                    };
                    // A count of zero means no row had all four key values, for example because
                    // another pass already deleted it. That is reported as false.
                    num = DbHelper.DeleteSqlWithTran(sb.ToString(), param);
                    if (num <= 0)
                    {
                        return false;
                    }
                }
                else
                {
                    sb.Length = 0;
                    sb.Append(" update POS_CRMREDO set MSG=:MSG");
                    // The increment happens in SQL, so fscs only chooses the branch; the value
                    // passed in is never written to the table.
                    sb.Append(" ,FSCS=(FSCS+1)");
                    sb.Append(" where ORDERNO =:ORDERNO AND FDBH=:FDBH AND SKTNO=:SKTNO AND XFJLID=:XFJLID");
                    param = new
                    {
                        ORDERNO = checkOutReq.OrderNo,
                        FDBH = checkOutReq.StoreId,
                        SKTNO = checkOutReq.Sktno,
                        XFJLID = checkOutReq.CrmBillId,
                        MSG = msg
                    };
                    num = DbHelper.InsertOrUpdateSqlWithTran(sb.ToString(), param);
                    // The key must match exactly one row. None, or more than one, gives false,
                    // although the rows may already have been changed.
                    if (num != 1)
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                // Exceptions are turned into false without logging, so callers see only the
                // boolean.
                return false;
            }
            return true;
        }
        #endregion
        #region CRM登录
        /// <summary>
        /// 到CRM执行登录动作，并记录本次的SESSION_ID
        /// </summary>
        /// <param name="sktno">收款台编会</param>
        /// <param name="needCheck">是否需要检查已登录</param>
        private static bool GetsessionId(string sktno, out CrmConfigData loginData, out string msg, bool needCheck = true, string fdbh = "-1")
        {
            // Logs in to the CRM for a terminal unless a usable session is already known, then
            // caches the login data. Pending resend rows are then flushed in the finally block,
            // but only once a usable session is known.
            msg = "";
            // Stays null only if checkHasLogin finds no settings. Login then fails with its "check
            // SKTCRMCFG" message.
            loginData = null;
            string session;
            bool loggedIn = false;
            try
            {
                bool isDbgetSessionId = false;
                // A cache hit returns true at once. A database lookup also returns true whenever a
                // row is found, because checkHasLogin builds a non-empty comma-joined session id
                // from the row.
                if (isDbgetSessionId = checkHasLogin(sktno, out loginData, out msg, fdbh))
                {
                    // With needCheck false, a known session is skipped and the code falls through
                    // to a fresh Login that uses the loaded settings.
                    if (needCheck)
                    {
                        loggedIn = true;
                        return true;
                    }
                }

                int length_verify_cashcard;
                int storeId;
                int length_verify_membercard;
                bool haspromotion;

                // Login sends loginData.sessionId, here the composed id from checkHasLogin, as the
                // m_authid attribute.
                if (Login(sktno, loginData, out msg, out session, out storeId, out length_verify_cashcard, out haspromotion, out length_verify_membercard))
                {
                    // Replaces the composed id with the session returned by the CRM before
                    // caching, so later cache hits return the real session.
                    loginData.sessionId = session;
                    //取返回的SESSION_ID，并记录在收款台CRM配置参数表里（providertype=1）
                    updateSessionId(sktno, session, out msg);
                    // Uses the key checkHasLogin reads, so the next call with needCheck true finds
                    // this session in the cache and skips the login.
                    CacheProc.AddCache("CRMINFO",20, loginData, "&" + sktno);
                    loggedIn = true;
                    return true;
                }

                return false;
            }
            finally
            {
                //只要有一次登录成功了，就能确定前面的交易都已经提交到的CRM，不能等到最后的提交交易的时候去重传，否则很可能重传了多次
                //就提交到CRM失败了
                if (loggedIn && (CommonUtils.CheckVersionBig("1.29")||
                    VELLAVANProc.GetProjectCode(sktno, "105") == ProjectCode.OTHER.ToString()))
                {
                    // Runs only after a cached or new session, and only when
                    // CheckVersionBig("1.29") or the "105" project code lookup returns OTHER.
                    // Because this is a finally block, the resend finishes before the caller gets
                    // the login result.
                    try
                    {
                        List<CrmService.Data.CheckoutToCrmReq> _timeOutReqList = QueryPOS_CRMREDO(sktno);
                        if (_timeOutReqList != null)
                        {
                            foreach (CrmService.Data.CheckoutToCrmReq checkOutReq in _timeOutReqList)
                            {
                                CrmService.Data.JsCrmReturnParamFromCheckOut _result = new Data.JsCrmReturnParamFromCheckOut();
                                string checkOutJsonStr;
                                // Each queued checkout is resent with the session just obtained.
                                // msg is passed by ref, so it carries the last row's message back
                                // to the caller.
                                if (DoCheckOutRSaleBill(ref msg, checkOutReq.CrmBillId, checkOutReq.MemberIdToGrantVoucher,
                                    checkOutReq.MemberNo, loginData, out checkOutJsonStr))
                                {
                                    // With the default fscs, UpdatePOS_CRMREDO deletes the row, so
                                    // it is not sent again.
                                    UpdatePOS_CRMREDO(checkOutReq, msg);
                                }
                                else
                                {
                                    // A failed resend raises FSCS by one. QueryPOS_CRMREDO stops
                                    // returning the row once FSCS reaches 10.
                                    UpdatePOS_CRMREDO(checkOutReq, msg, 1);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are only logged and not rethrown, so they never change the
                        // boolean login result.
                        LogHelper.InfoCrm("crm正式提交redo异常！", ex.Message, "");
                    }
                    
                }
            }
            
        }


        /// <summary>
        /// Does the same as GetsessionId but reads settings through checkHasLogin_IP, which returns
        /// true only for a stored session. It still calls Login, not Login_IP.
        /// </summary>
        private static bool GetSessionId_IP(string sktno, out CrmConfigData loginData, out string msg, bool needCheck = true)
        {
            msg = "";
            // This instance is replaced by the out value of checkHasLogin_IP, which can be null
            // when no settings exist.
            loginData = new CrmConfigData();
            bool loggedIn = false;

            try
            {
                string session;
                //检查是否已登录
                bool isDbgetSessionId = false;
                // True only when a session came from the cache or from SESSION_ID. A row with an
                // empty SESSION_ID falls through to Login with the loaded settings.
                if (isDbgetSessionId = checkHasLogin_IP(sktno, out loginData, out msg))
                {
                    if (needCheck)
                    {
                        LogHelper.Info("取得的session_id1", "");
                        loggedIn = true;
                        return true;
                    }
                }

                int length_verify_cashcard;
                int storeId;
                int length_verify_membercard;
                bool haspromotion;

                // Login posts to loginData.url and reads the session element named by the CRMMode
                // setting.
                if (Login(sktno, loginData, out msg, out session, out storeId, out length_verify_cashcard, out haspromotion, out length_verify_membercard))
                {
                    loginData.sessionId = session;
                    LogHelper.Info("取得的session_id2", "");
                    //取返回的SESSION_ID，并记录在收款台CRM配置参数表里（providertype=1）
                    updateSessionId(sktno, session, out msg);
                    CacheProc.AddCache("CRMINFO",20, loginData, "&" + sktno);
                    loggedIn = true;
                    return true;
                }

                return false;
            }
            finally
            {
                //只要有一次登录成功了，就能确定前面的交易都已经提交到的CRM，不能等到最后的提交交易的时候去重传，否则很可能重传了多次
                //就提交到CRM失败了
                if (loggedIn && (CommonUtils.CheckVersionBig("1.29")||
                     VELLAVANProc.GetProjectCode(sktno, "105") == ProjectCode.OTHER.ToString()))
                {
                    try
                    {
                        // Same replay as in GetsessionId: a success deletes the row and a failure
                        // raises FSCS.
                        List<CrmService.Data.CheckoutToCrmReq> _timeOutReqList = QueryPOS_CRMREDO(sktno);
                        if (_timeOutReqList != null)
                        {
                            foreach (CrmService.Data.CheckoutToCrmReq checkOutReq in _timeOutReqList)
                            {
                                CrmService.Data.JsCrmReturnParamFromCheckOut _result = new Data.JsCrmReturnParamFromCheckOut();
                                string checkOutJsonStr;
                                if (DoCheckOutRSaleBill(ref msg, checkOutReq.CrmBillId, checkOutReq.MemberIdToGrantVoucher,
                                    checkOutReq.MemberNo, loginData, out checkOutJsonStr))
                                {
                                    UpdatePOS_CRMREDO(checkOutReq, msg);
                                }
                                else
                                {
                                    UpdatePOS_CRMREDO(checkOutReq, msg, 1);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.InfoCrm("crm正式提交redo异常！", ex.Message, "");
                    }
                    
                }

            }
        }
        /// <summary>
        /// 登录CRM，并得到SessionId(中压解决方案)
        /// </summary>
        /// <param name="sktno">收款台编号</param>
        /// <param name="loginData">登录配置</param>
        /// <param name="msg">错误消息提示</param>
        /// <param name="session">session</param>
        /// <param name="storeId">门店ID</param>
        /// <param name="length_verify_cashcard">密码长度</param>
        /// <param name="exist_grant_voucher_promotion"></param>
        /// <returns></returns>
        public static bool Login_IP(string sktno, CrmConfigData loginData, out string msg, out string session, out int storeId, out int length_verify_cashcard, out bool exist_grant_voucher_promotion)
        {
            // Every out value is set first, so a failure return leaves empty or zero values rather
            // than unassigned ones.
            msg = string.Empty;
            session = string.Empty;
            storeId = 0;
            length_verify_cashcard = 0;
            exist_grant_voucher_promotion = false;
            if (loginData == null)
            {
                msg = "请检查款台的SKTCRMCFG配置";
                return false;
            }
            try
            {
                // The app code goes into the root attribute and is also passed to submitToServer.
                string app = "0000";
                XmlDocument doc = new XmlDocument();
                // The declaration names GBK. doc.InnerXml keeps the declaration text, but the
                // string's actual encoding depends on submitToServer.
                XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", "GBK", null);
                doc.AppendChild(dec);
                XmlElement root = doc.CreateElement("bfcrm_req");
                doc.AppendChild(root);
                root.SetAttribute("app", app);
                root.AppendChild(XmlUtils.AppendChildNode(doc, "store", loginData.storeCode));
                root.AppendChild(XmlUtils.AppendChildNode(doc, "machine", sktno));
                root.AppendChild(XmlUtils.AppendChildNode(doc, "bfcrm_user", loginData.CrmUser));
                root.AppendChild(XmlUtils.AppendChildNode(doc, "password", loginData.CrmPassword));
                root.AppendChild(XmlUtils.AppendChildNode(doc, "system", "bfpos"));


                //2016-01-30 优化成xml字符串格式，虽然json格式已经很简洁，但是不存在json解析库问题。
                string reqSql = doc.InnerXml;
                string wsgsout = string.Empty;
                try
                {
                    // The request is posted to the settings' url. An empty reply is treated as a
                    // failed call to the front-end server.
                    wsgsout = AppService.submitToServer(loginData.url, reqSql, app, true);
                    if (string.IsNullOrEmpty(wsgsout))
                    {
                        msg = "访问CRM前置机失败！";
                        return false;
                    }
                    if (wsgsout.CompareTo("访问异常") >= 0)
                    {
                        msg = wsgsout;
                        return false;
                    }

                }
                catch (Exception e)
                {
                    // Transport exceptions are logged and returned in msg, and the reply is not
                    // parsed.
                    msg = "访问CRM前置机失败:" + e.Message;
                    LogHelper.InfoCrm("Login", msg, "");

                    return false;
                }

                LogHelper.InfoCrm("Login", wsgsout, "");
                XmlDocument loginResultDoc = new XmlDocument();
                // A reply that is not XML throws here and reaches the outer catch, so msg starts
                // with the relay-failure text.
                loginResultDoc.LoadXml(wsgsout);
                XmlNode loginRoot = loginResultDoc.DocumentElement;
                // A missing success attribute throws a NullReferenceException, which the outer
                // catch also handles.
                string success = loginRoot.Attributes["success"].Value;
                // Only "N" counts as a refusal. Any other value, including an empty one, is parsed
                // as a success.
                if (success == "N")
                {
                    foreach (XmlNode _node in loginRoot.ChildNodes)
                    {
                        // The CRM's message element becomes msg. If there are several, the last
                        // one wins.
                        if (_node.Name.Equals("message")) msg = _node.InnerXml;
                    }
                    return false;
                }
                else
                {

                    // The absolute XPath requires the root element to be bfcrm_resp. Otherwise
                    // responseRoot is null and the reads below fail into the outer catch.
                    XmlNode responseRoot = loginRoot.SelectSingleNode("/bfcrm_resp");
                    session = XmlUtils.GetChildNodeValue(responseRoot, "sessionId", false);
                    exist_grant_voucher_promotion = "Y".Equals(XmlUtils.GetChildNodeValue(responseRoot, "exist_grant_voucher_promotion", false));
                    // Unlike Login, both numbers go straight to int.Parse. A missing or
                    // non-numeric storeid makes the whole login return false, even though the
                    // session was already read.
                    storeId = int.Parse(XmlUtils.GetChildNodeValue(responseRoot, "storeid", true));
                    length_verify_cashcard = int.Parse(XmlUtils.GetChildNodeValue(responseRoot, "length_verify_cashcard", true));
                }

                return true;
            }
            catch (Exception e)
            {
                msg = "前置机中转失败:" + e.Message;
                LogHelper.InfoCrm("Login", msg, "");

                return false;
            }
        }

        //从缓存或数据库中根据收款台获取CRM的配置信息
        private static bool checkHasLogin_IP(string sktno, out CommonService.PubData.CrmConfigData loginData, out string message)
        {
            // Returns a cached entry as is. Otherwise it loads one settings row and caches it only
            // when it holds a session.
            message = string.Empty;
            loginData = null;
            // A cache hit returns true; this method caches only data that carries a sessionId.
            loginData = CacheProc.GetCache<CommonService.PubData.CrmConfigData>("CRMINFO", "&" + sktno);
            if (loginData != null)
            {
                return true;
            }
            
            try
            {
                //获取CRM的ClientTag和SessionId
                StringBuilder sb = new StringBuilder();
                string configGroup = ConfigurationManager.AppSettings["ConfigGroup"];
                // The branches here are the reverse of checkHasLogin. A missing or non-Y
                // ConfigGroup reads by SKTNO, and only Y joins through VELLAVAN.CRMID.
                if (string.IsNullOrEmpty(configGroup) || configGroup.ToUpper() != "Y")
                {
                    sb.AppendLine("SELECT MDDM,CRMIP,CRMPORT,CRMUSER,CRMPASSWD,SHDM,MDID,URL,CZKURL,SESSION_ID FROM SKTCRMCFG WHERE SKTNO=:SKTNO");
                }
                else
                {
                    sb.AppendLine("SELECT A.MDDM,A.CRMIP,A.CRMPORT,A.CRMUSER,A.CRMPASSWD,A.SHDM,A.MDID,A.URL,A.CZKURL,A.SESSION_ID FROM SKTCRMCFG A,VELLAVAN B  WHERE B.SKTNO=:SKTNO AND B.CRMID=A.ID");
                }
                
                // Only the first row is used if several match.
                DataTable dt = DbHelper.SelectAll(sb.ToString(), new { SKTNO = sktno });
                if (dt.Rows.Count > 0)
                {
                    loginData = new CommonService.PubData.CrmConfigData();
                    loginData.storeCode = DbUtils.GetString(dt.Rows[0]["MDDM"].ToString());
                    loginData.CrmIp = DbUtils.GetString(dt.Rows[0]["CRMIP"].ToString());
                    loginData.CrmPort = DbUtils.GetString(dt.Rows[0]["CRMPORT"].ToString());
                    loginData.CrmUser = DbUtils.GetString(dt.Rows[0]["CRMUSER"].ToString());
                    loginData.CrmPassword = DbUtils.GetString(dt.Rows[0]["CRMPASSWD"].ToString());
                    loginData.merchantCode = DbUtils.GetString(dt.Rows[0]["SHDM"].ToString());
                    // MDID is passed without ToString, unlike the other columns.
                    loginData.storeId = DbUtils.GetString(dt.Rows[0]["MDID"]);
                    loginData.url = DbUtils.GetString(dt.Rows[0]["URL"].ToString());
                    loginData.czkUrl = DbUtils.GetString(dt.Rows[0]["CZKURL"].ToString());
                    loginData.isIndepentCashCard = false;
                    // A blank CZKURL makes cash-card calls use the main CRM url. A set value marks
                    // the cash-card service as independent.
                    if (string.IsNullOrEmpty(loginData.czkUrl))
                    {
                        loginData.czkUrl = loginData.url;
                    }
                    else
                        loginData.isIndepentCashCard = true;

                    // This is the session stored by updateSessionId after an earlier login.
                    loginData.sessionId = DbUtils.GetString(dt.Rows[0]["SESSION_ID"].ToString());
                }
                else
                {
                    // Only a missing or Y ConfigGroup falls back to the terminal-group query. A
                    // set non-Y value ends with "configuration not found".
                    if (!string.IsNullOrEmpty(configGroup) && configGroup.ToUpper() != "Y")
                    {
                        message = "未找到此款台的配置信息！";
                        LogHelper.Info("未找到此款台的配置信息！", "");
                        return false;
                    }

                    sb.Length = 0;
                    // Finds the CRM settings through the terminal's group in SKTGROUP when no
                    // direct link exists.
                    sb.Append("SELECT A.MDDM,A.CRMIP,A.CRMPORT,A.CRMUSER,A.CRMPASSWD,A.SHDM,A.MDID,A.URL,A.CZKURL,A.SESSION_ID FROM SKTCRMCFG A,VELLAVAN B,SKTGROUP C WHERE B.SKTNO=:SKTNO AND B.GROUPID=C.ID AND C.CRMID=A.ID");
                    //不存在客户端的配置，就去服务器的配置里找
                    dt = DbHelper.SelectAll(sb.ToString(), new { SKTNO = sktno });
                    if (dt.Rows.Count > 0)
                    {
                        loginData = new CommonService.PubData.CrmConfigData();
                        loginData.storeCode = DbUtils.GetString(dt.Rows[0]["MDDM"].ToString());
                        loginData.CrmIp = DbUtils.GetString(dt.Rows[0]["CRMIP"].ToString());
                        loginData.CrmPort = DbUtils.GetString(dt.Rows[0]["CRMPORT"].ToString());
                        loginData.CrmUser = DbUtils.GetString(dt.Rows[0]["CRMUSER"].ToString());
                        loginData.CrmPassword = DbUtils.GetString(dt.Rows[0]["CRMPASSWD"].ToString());
                        loginData.merchantCode = DbUtils.GetString(dt.Rows[0]["SHDM"].ToString());
                        loginData.storeId = DbUtils.GetString(dt.Rows[0]["MDID"]);
                        loginData.url = DbUtils.GetString(dt.Rows[0]["URL"].ToString());
                        loginData.czkUrl = DbUtils.GetString(dt.Rows[0]["CZKURL"].ToString());
                        loginData.isIndepentCashCard = false;
                        if (string.IsNullOrEmpty(loginData.czkUrl))
                        {
                            loginData.czkUrl = loginData.url;
                        }
                        else
                            loginData.isIndepentCashCard = true;
                        loginData.sessionId = DbUtils.GetString(dt.Rows[0]["SESSION_ID"].ToString());
                    }
                    else
                    {
                        message = "未找到此款台的配置信息！";
                        LogHelper.Info("未找到此款台的配置信息！", "");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Database errors give false with the exception text in message.
                message = "查找SESSION_ID失败:" + ex.Message.ToString();
                LogHelper.Info("登录失败信息:" + message, "");
                return false;
            }
            
            if (loginData != null)
            {
                List<CommonService.Utils.Common.ConfigData.ConfigInfo> configList;
                MsgInfo configMsg;
                // isUseCondType is copied from the first entry of the fetched list whenever the
                // list is not null.
                configList = ConfigProc.GetConfig("-1", out configMsg, 1500001120L);
                if (configList != null)
                {
                    loginData.isUseCondType = configList[0].value;
                }
                // Settings without a session are not cached, so each call repeats the database
                // lookup until a login stores a session.
                if (!string.IsNullOrEmpty(loginData.sessionId))
                {
                    CacheProc.AddCache("CRMINFO", 20, loginData, "&" + sktno);
                }
            }
            // Compares the stored session with the empty string to report whether a usable session
            // exists.
            return loginData.sessionId != string.Empty;
        }
        #endregion

        #region CRM Login

        /// <summary>
        /// 更新数据库中的SessionId
        /// </summary>
        /// <param name="sktno">收款台</param>
        /// <param name="sessionId">Session</param>
        /// <param name="message">错误消息提示</param>
        /// <returns></returns>
        private static bool updateSessionId(string sktno, string sessionId, out string message)
        {
            // Writes the CRM session to SKTCRMCFG so checkHasLogin_IP can reuse it after the cache
            // entry is gone.
            message = string.Empty;
            StringBuilder sb = new StringBuilder();
            int res = 0;
            try
            {
                object param = new object();

                sb.Length = 0;
                // The update is keyed on SKTNO in SKTCRMCFG, so when the configuration is found
                // through VELLAVAN.CRMID or a group, no row may match and false is returned.
                sb.Append("UPDATE SKTCRMCFG SET SESSION_ID= :SESSION_ID  where SKTNO = :SKTNO ");
                param = new { SESSION_ID = sessionId, SKTNO = sktno };
                // The result is the number of affected rows. Zero means no SKTCRMCFG row has this
                // SKTNO.
                res = DbHelper.InsertOrUpdateSqlWithTran(sb.ToString(), param);
                if (res <= 0)
                {
                    message = "更新收款台配置表SESSION_ID失败！";
                    return false;
                }
            }

            catch (Exception e)
            {
                // Errors are logged and returned in message, and nothing is thrown.
                message = "更新收款台配置表SESSION_ID异常:" + e.Message.ToString();
                LogHelper.Info("更新收款台配置表SESSION_ID异常:" + e.Message , "");

                return false;
            }
            return true;
        }

        /// <summary>
        /// 依据款台号取得已登录信息
        /// </summary>
        /// <param name="sktno">收款号</param>
        /// <param name="loginData">登录信息</param>
        /// <param name="message">返回的错误信息</param>
        /// <returns>-1没有登录，其它为登录的StoreId</returns>
        public static bool checkHasLogin(string sktno, out CrmConfigData loginData, out string message, string storeId = "-1")
        {
            // The project code is looked up with an empty terminal number. It decides whether the
            // JFQD column is read.
            string projectcode = VELLAVANProc.GetProjectCode("", "105");
            message = string.Empty;
            loginData = null;
            DataTable dtCard = null;
            // A cached entry, whether it holds a composed id or a real CRM session, ends the
            // lookup with true.
            loginData = CacheProc.GetCache<CrmConfigData>("CRMINFO","&" + sktno);
            if (loginData != null)
            {
                return true;
            }

            try
            {
                string sessionId = string.Empty;
                //获取CRM的ClientTag和SessionId
                StringBuilder sb = new StringBuilder();
                string configGroup = ConfigurationManager.AppSettings["ConfigGroup"];
                // A set, non-Y ConfigGroup reads SKTCRMCFG by terminal number. When the setting is
                // missing or Y, the configuration is reached through VELLAVAN.CRMID.
                if (!string.IsNullOrEmpty(configGroup) && configGroup.ToUpper() != "Y")
                {
                    // A set, non-Y ConfigGroup reads only the row for this terminal and never
                    // falls back to the group query.
                    sb.AppendLine("SELECT MDDM,CRMIP,CRMPORT,CRMUSER,CRMPASSWD,SHDM,MDID,URL,CZKURL FROM SKTCRMCFG WHERE SKTNO=:SKTNO");
                }
                else
                {
                    
                    sb.AppendLine(" SELECT A.MDDM,A.CRMIP,A.CRMPORT,A.CRMUSER,A.CRMPASSWD,A.SHDM,A.MDID,A.URL,A.CZKURL");
                    // JFQD is selected only for the LT project code and only in the VELLAVAN join.
                    // The group query never selects it.
                    if (!string.IsNullOrEmpty(projectcode) &&
                        projectcode.Equals(ProjectCode.LT.ToString()))
                    {
                        sb.AppendLine(" ,JFQD");
                    }
                    sb.AppendLine(" FROM SKTCRMCFG A,VELLAVAN B  WHERE B.SKTNO=:SKTNO AND B.CRMID=A.ID");

                }
                
                // storeId is passed to DbHelper.SelectAll only for this query. The group fallback
                // query is run without it.
                dtCard = DbHelper.SelectAll(sb.ToString(), new { SKTNO = sktno },storeId);
                if (dtCard.Rows.Count > 0)
                {
                    loginData = new CrmConfigData();
                    // Every settings row starts with an empty session, which is then replaced with
                    // the composed id below.
                    loginData.sessionId = string.Empty;
                    loginData.storeId = DbUtils.GetString(dtCard.Rows[0]["MDID"]);
                    loginData.storeCode = DbUtils.GetString(dtCard.Rows[0]["MDDM"].ToString());
                    loginData.merchantCode = DbUtils.GetString(dtCard.Rows[0]["SHDM"].ToString());
                    loginData.CrmUser = DbUtils.GetString(dtCard.Rows[0]["CRMUSER"].ToString());
                    loginData.CrmPassword = DbUtils.GetString(dtCard.Rows[0]["CRMPASSWD"].ToString());
                    loginData.url = DbUtils.GetString(dtCard.Rows[0]["URL"].ToString());
                    loginData.czkUrl = DbUtils.GetString(dtCard.Rows[0]["CZKURL"].ToString());
                    loginData.isIndepentCashCard = false;
                    // A blank CZKURL makes cash-card requests use url. A set value marks the
                    // cash-card service as independent.
                    if (string.IsNullOrEmpty(loginData.czkUrl))
                    {
                        loginData.czkUrl = loginData.url;
                    }
                    else
                    {
                        loginData.isIndepentCashCard = true;
                    }
                    // For merchant "M1", store code "S01", store id "5" and terminal "001", the id
                    // is "M1,S01,5,001". With an auth id "A9" it becomes "M1,S01,5,001,A9".
                    loginData.sessionId = loginData.merchantCode + ","
                        + loginData.storeCode + "," + loginData.storeId + "," + sktno;

                    if (!string.IsNullOrEmpty(GlobalData.GetAuthid()))
                    {
                        loginData.sessionId = loginData.sessionId + "," + GlobalData.GetAuthid();
                    }
                    // CrmIp is set to the url rather than to the CRMIP column, which is selected
                    // but not read.
                    loginData.CrmIp = loginData.url;
                    if (!string.IsNullOrEmpty(projectcode) &&
                        projectcode.Equals(ProjectCode.LT.ToString()))
                    {
                        // xsbj is read only when JFQD was selected, so other projects keep the
                        // default value.
                        loginData.xsbj = DbUtils.GetInt(dtCard.Rows[0]["JFQD"]);
                    }
                }
                else
                {
                    // Stops here for a set, non-Y ConfigGroup. A missing or Y setting goes on to
                    // the group lookup.
                    if (!string.IsNullOrEmpty(configGroup) && configGroup.ToUpper() != "Y")
                    {
                        message = "未找到此款台的配置信息！";
                        LogHelper.Info("未找到此款台的配置信息！", "");
                        return false;
                    }
                    sb.Length = 0;
                    // Gets the CRM settings through the terminal's group when VELLAVAN.CRMID gives
                    // no row. This query has no JFQD column.
                    sb.Append("SELECT A.MDDM,A.CRMIP,A.CRMPORT,A.CRMUSER,A.CRMPASSWD,A.SHDM,A.MDID,A.URL,A.CZKURL" +
                        "  FROM SKTCRMCFG A,VELLAVAN B,SKTGROUP C WHERE B.SKTNO=:SKTNO AND B.GROUPID=C.ID AND C.CRMID=A.ID");
                    //不存在客户端的配置，就去服务器的配置里找
                    dtCard = DbHelper.SelectAll(sb.ToString(), new { SKTNO = sktno });
                    if (dtCard.Rows.Count > 0)
                    {
                        loginData = new CrmConfigData();
                        loginData.sessionId = string.Empty;
                        loginData.storeId = DbUtils.GetString(dtCard.Rows[0]["MDID"]);
                        loginData.storeCode = DbUtils.GetString(dtCard.Rows[0]["MDDM"].ToString());
                        loginData.merchantCode = DbUtils.GetString(dtCard.Rows[0]["SHDM"].ToString());
                        loginData.CrmUser = DbUtils.GetString(dtCard.Rows[0]["CRMUSER"].ToString());
                        loginData.CrmPassword = DbUtils.GetString(dtCard.Rows[0]["CRMPASSWD"].ToString());
                        loginData.url = DbUtils.GetString(dtCard.Rows[0]["URL"].ToString());
                        loginData.czkUrl = DbUtils.GetString(dtCard.Rows[0]["CZKURL"].ToString());
                        loginData.isIndepentCashCard = false;
                        if (string.IsNullOrEmpty(loginData.czkUrl))
                        {
                            loginData.czkUrl = loginData.url;
                        }
                        else
                        {
                            loginData.isIndepentCashCard = true;
                        }
                        loginData.sessionId = loginData.merchantCode + ","
                            + loginData.storeCode + "," + loginData.storeId + "," + sktno;

                        if (!string.IsNullOrEmpty(GlobalData.GetAuthid()))
                        {
                            loginData.sessionId = loginData.sessionId + "," + GlobalData.GetAuthid();
                        }
                        loginData.CrmIp = loginData.url;
                    }
                    else
                    {
                        message = "未找到此款台的配置信息！";
                        LogHelper.Info("未找到此款台的配置信息！", "");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors leave loginData null and return false with the exception text.
                message = "查找SESSION_ID失败:" + ex.Message.ToString();
                LogHelper.Info("登录失败信息:" + message, "");
                return false;
            }

            if (loginData != null)
            {
                List<CommonService.Utils.Common.ConfigData.ConfigInfo> configList;
                MsgInfo configMsg;
                // isUseCondType is copied from the first entry of the fetched list whenever the
                // list is not null.
                configList = ConfigProc.GetConfig("-1", out configMsg, 1500001120L);
                if (configList != null)
                {
                    loginData.isUseCondType = configList[0].value;
                }
                // Unlike checkHasLogin_IP, this caches every row it finds, so a later call returns
                // true from the cache with the composed id.
                CacheProc.AddCache("CRMINFO", 20, loginData, "&" + sktno);
            }
            // The composed id always has commas, so this is true whenever a settings row was
            // found.
            return loginData.sessionId != string.Empty;
        }

        /// <summary>
        /// 登录CRM，并得到SessionId
        /// </summary>
        /// <param name="sktno">收款台编号</param>
        /// <param name="loginData">登录配置</param>
        /// <param name="msg">错误消息提示</param>
        /// <param name="session">session</param>
        /// <param name="storeId">门店ID</param>
        /// <param name="length_verify_cashcard">密码长度</param>
        /// <param name="exist_grant_voucher_promotion"></param>
        /// <param name="length_verify_membercard"></param>
        /// <returns></returns>
        public static bool Login(string sktno, CrmConfigData loginData, out string msg, out string session, out int storeId, out int length_verify_cashcard, out bool exist_grant_voucher_promotion, out int length_verify_membercard)
        {
            // Every out value is set first, so a failure return leaves empty or zero values.
            msg = string.Empty;
            session = string.Empty;
            storeId = 0;
            length_verify_cashcard = 0;
            exist_grant_voucher_promotion = false;
            length_verify_membercard = 0;
            if (loginData == null)
            {
                msg = "请检查款台的SKTCRMCFG配置";
                return false;
            }
            try
            {
                string app = "0000";
                XmlDocument doc = new XmlDocument();
               
                XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", "GBK", null);
                doc.AppendChild(dec);
                XmlElement root = doc.CreateElement("bfcrm_req");
                doc.AppendChild(root);
                // The app code "0000" goes into the root attribute and is also passed to
                // submitToServer.
                root.SetAttribute("app", app);
                root.AppendChild(XmlUtils.AppendChildNode(doc, "store", loginData.storeCode));
                root.AppendChild(XmlUtils.AppendChildNode(doc, "machine", sktno));
                root.AppendChild(XmlUtils.AppendChildNode(doc, "bfcrm_user", loginData.CrmUser));
                root.AppendChild(XmlUtils.AppendChildNode(doc, "password", loginData.CrmPassword));
                // Sends the current sessionId, which after checkHasLogin is the comma-joined id,
                // as an attribute of the request root.
                root.SetAttribute("m_authid", loginData.sessionId);
                
                // The global auth id, when present, is also sent as a child element of the
                // request.
                string authId = GlobalData.GetAuthid();
                if (!string.IsNullOrEmpty(authId))
                {
                    root.AppendChild(XmlUtils.AppendChildNode(doc, "m_authid", authId));
                }
                // The system element is appended after the optional m_authid element, so it stays
                // last in the request.
                root.AppendChild(XmlUtils.AppendChildNode(doc, "system", "bfpos"));


                //2016-01-30 优化成xml字符串格式，虽然json格式已经很简洁，但是不存在json解析库问题。
                string reqSql = doc.InnerXml;
                string wsgsout = string.Empty;
                try
                {
                    // An empty reply or a transport exception ends the login with a message, and
                    // the reply is not parsed.
                    wsgsout = AppService.submitToServer(loginData.url, reqSql, app, true);
                    if (string.IsNullOrEmpty(wsgsout))
                    {
                        msg = "访问CRM前置机失败！";
                        return false;
                    }
                    if (wsgsout.CompareTo("访问异常") >= 0)
                    {
                        msg = wsgsout;
                        return false;
                    }

                }
                catch (Exception e)
                {
                    msg = "访问CRM前置机失败:" + e.Message;
                    LogHelper.InfoCrm("Login", msg, "");

                    return false;
                }

                LogHelper.InfoCrm("Login", wsgsout, "");
                XmlDocument loginResultDoc = new XmlDocument();
                // A reply that is not XML throws here, and the outer catch returns false with the
                // relay-failure prefix.
                loginResultDoc.LoadXml(wsgsout);
                XmlNode loginRoot = loginResultDoc.DocumentElement;
                string success = loginRoot.Attributes["success"].Value;
                // Only "N" is a refusal. msg then takes the text of the last message element.
                if (success == "N")
                {
                    foreach (XmlNode _node in loginRoot.ChildNodes)
                    {
                        if (_node.Name.Equals("message")) msg = _node.InnerXml;
                    }
                    return false;
                }
                else
                {
                    XmlNode responseRoot = loginRoot.SelectSingleNode("/bfcrm_resp");
                    // With CRMMode HTTP the session is read from sessionId. With any other or
                    // missing value it is read from session_id.
                    if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")

                    {
                        session = XmlUtils.GetChildNodeValue(responseRoot, "sessionId", false);
                    }
                    else
                    {
                        session = XmlUtils.GetChildNodeValue(responseRoot, "session_id", false);
                    }
                    exist_grant_voucher_promotion = "Y".Equals(XmlUtils.GetChildNodeValue(responseRoot, "exist_grant_voucher_promotion", false));
                    // Each number is parsed only when its element is non-empty, so a missing
                    // storeid leaves 0. A non-numeric value still throws into the outer catch.
                    string tmpStr = XmlUtils.GetChildNodeValue(responseRoot, "storeid", true);
                   
                    // The value is read again for parsing rather than reusing tmpStr, and the
                    // result is the same.
                    if (!string.IsNullOrEmpty(tmpStr))
                    {
                        storeId = int.Parse(XmlUtils.GetChildNodeValue(responseRoot, "storeid", true));
                    }
                    tmpStr = XmlUtils.GetChildNodeValue(responseRoot, "length_verify_cashcard", true);
                    if (!string.IsNullOrEmpty(tmpStr))
                    {
                        length_verify_cashcard = int.Parse(XmlUtils.GetChildNodeValue(responseRoot, "length_verify_cashcard", true));
                    }
                    tmpStr = XmlUtils.GetChildNodeValue(responseRoot, "length_verify_membercard", true);
                    if (!string.IsNullOrEmpty(tmpStr))
                    {
                        length_verify_membercard = int.Parse(XmlUtils.GetChildNodeValue(responseRoot, "length_verify_membercard", true));
                    }
                    
                }

                // Reaching this point means success was not "N" and every present number parsed.
                // The session may still be empty if the element was missing.
                return true;
            }
            catch (Exception e)
            {
                msg = "前置机中转失败:" + e.Message;
                LogHelper.InfoCrm("Login", msg, "");

                return false;
            }

        }

        #endregion

    }
}
