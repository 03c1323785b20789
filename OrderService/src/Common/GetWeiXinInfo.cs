/*
 * Handles WeiXin mini-program login and membership for an order service. A login code is exchanged
 * with the WeiXin API for an openid, a session key and sometimes a unionid; encrypted user data is
 * AES-decrypted with that session key, and the ids are matched against, or inserted into, the
 * B2C_HYXXWX member table. A successful login issues an MD5-based token stored in B2C_HYXXTOKEN,
 * replacing any earlier token for the same source and user. Later calls look up or open a CRM
 * membership card by mobile, write its fields back to the local member row, and read coupons for a
 * bound card.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using CommonService;
using CommonService.Utils.Db;
using CommonService.Utils.Crypto;
using CommonService.Utils.Common;
using CommonService.PubData;
using CommonService.CrmData;

using WeiXinApi;

using static OrderService.Data.SMG_Data;
using static OrderService.Data.SMG_DataReqAndRes;


namespace OrderService.Common
{
    /// <summary>
    /// Only static methods with no fields of its own. The one shared state is the cached app id and
    /// secret per order source kept by GetWxOneInfo. Most queries filter on the order source ddly,
    /// and GetHYID numbers members per source, so a member id is only meaningful together with its
    /// source.
    /// </summary>
    public class GetWeiXinInfo
    {
        /// <summary>
        /// 登陆后查询openId与会员信息
        /// </summary>
        /// <param name="ddly">订单来源</param>
        /// <param name="code"></param>
        /// <param name="encryptedData"></param>
        /// <param name="iv"></param>
        /// <param name="token"></param>
        /// <param name="openid"></param>
        /// <param name="hyxxInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static int GetWeiXinLoginToken_2(string ddly, string code, string otherCode, string userInfo, string rawData, string signature, string encryptedData, string iv,
            out string token, out string openid, out HYXX_SMG hyxxInfo, out MsgInfo msgInfo)
        {
            // Outputs are reset first so every early return leaves an empty token and openid and a
            // null member. The int result reports how far the login got: 0 nothing usable, 1 a
            // WeiXin session was obtained from code, 2 a member id was found or created, 3 a token
            // was issued, 101 no openid or unionid to key the member on.
            msgInfo = null;
            token = string.Empty;
            openid = string.Empty;

            int iResult = 0;
            string appid = string.Empty;
            string appSecret = string.Empty;

            string session_key = string.Empty;
            hyxxInfo = null;
            WeiXinXcxSessionInfo session = null;
            // At least one credential is needed. code is exchanged with WeiXin, while otherCode is
            // used directly as both openid and unionid and skips the WeiXin call.
            if (string.IsNullOrEmpty(code) && string.IsNullOrEmpty(otherCode))
            {
                msgInfo = ErrorMsg.E2001("凭证信息无效！");
                return iResult;
            }

            // When both are given, otherCode takes precedence and code is ignored.
            if (string.IsNullOrEmpty(otherCode))
            {
                // On failure the helper sets msgInfo, which is passed straight back to the caller
                // with result 0.
                session = GetWexinXCXSessionInfo(ddly, code, out msgInfo);
                if (session == null)
                {
                    return iResult;
                }

                // The unionid is only recovered from encryptedData when WeiXin did not return one.
                // The session_key from this same code exchange is the AES key, so encryptedData
                // and iv must belong to the same login as code.
                if (string.IsNullOrEmpty(session.unionid) && !string.IsNullOrEmpty(encryptedData) && !string.IsNullOrEmpty(iv))
                {

                    // Returns empty on any decryption or Base64 failure, which leaves unionid
                    // empty so the openid fallback below applies.
                    string strEncryptedNickName = AES_128_CBC_Decryp(encryptedData, session.session_key, iv);
                    if (!string.IsNullOrEmpty(strEncryptedNickName))
                    {
                        WX_R_encryptedDataInfo nickInfo = CommonService.Utils.Common.JsonHelper.FromJson<WX_R_encryptedDataInfo>(strEncryptedNickName);
                        LogHelper.Info("GetWeiXinLoginToken_2", "encryptedDataInfo", CommonService.Utils.Common.JsonHelper.ToJson(nickInfo),"");
                        // JSON that parses to null clears unionid, which is then replaced by the
                        // openid below.
                        session.unionid = nickInfo != null ? nickInfo.unionId : string.Empty;
                    }
                }
                // 1 marks a session obtained from code; the otherCode path leaves the result at 0
                // until a member id is found.
                iResult = 1;
            }
            else
            {
                session = new WeiXinXcxSessionInfo()
                {
                    openid = otherCode,
                    unionid = otherCode
                };
            }
            // Falling back to the openid keeps a non-empty key for the member lookup. For example,
            // a session with openid "o1" and no unionid is looked up and stored with unionid "o1".
            if (string.IsNullOrEmpty(session.unionid))
            {
                session.unionid = session.openid;
            }

            // Only the two ids are logged; the session_key is left out of the log.
            LogHelper.Info("GetWeiXinLoginToken_2", "取到session", CommonService.Utils.Common.JsonHelper.ToJson(new { session.openid, session.unionid }) ,"");

            if (string.IsNullOrEmpty(session.unionid))
            {
                return 101;
            }
            string userId = string.Empty;
            string unionError = string.Empty;

            // Looks up the member row for this source and openid, or inserts one with a new id
            // when none exists. An empty id means the lookup or insert failed, and the result then
            // stays at 0 or 1.
            userId = GetBindB2cWxHyId(ddly, session.openid, session.unionid, "");
            if (!string.IsNullOrEmpty(userId))
            {
                iResult = 2;


                TokenUserInfo tokenUserInfo = new TokenUserInfo()
                {
                    userId = userId,
                    appId = ddly,
                    openId = session.openid,
                    unionId = session.unionid,
                    loginTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                };


                // Only the otherCode path reuses a token already stored for this user. A code
                // login always makes a new token, and SaveUserToken deletes the previous token row
                // for the same source and user before inserting it.
                string lastToken = "";
                if (!string.IsNullOrEmpty(otherCode))
                {
                    lastToken = GetTokenByHyid(ddly, userId);
                }
                if (string.IsNullOrEmpty(lastToken))
                {
                        // MakeUserToken returns empty when a required field is missing.
                        // SaveUserToken rejects an empty token, so the result then stays at 2.
                        lastToken = MakeUserToken(tokenUserInfo);
                    // When saving fails, token and openid stay empty even though a member id
                    // exists.
                    if (SaveUserToken(ddly, lastToken, tokenUserInfo))
                    {
                        iResult = 3;
                        token = lastToken;
                        openid = session.openid;
                    }
                }
                else
                {
                        // A reused token is handed back as is, without writing to the token table.
                        iResult = 3;
                        token = lastToken;
                        openid = session.openid;
                }

                // The member row is read again so the caller gets the stored card fields. This
                // runs whenever a member id was found, even if issuing the token failed.
                hyxxInfo = GetWeiXinHyxxTable(ddly, session.openid, session.unionid, "");
            }
            return iResult;
        }

        /// <summary>
        /// 获取调用微信小程序API的session_key、openid
        /// </summary>
        /// <param name="ddly"></param>
        /// <param name="code"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static WeiXinXcxSessionInfo GetWexinXCXSessionInfo(string ddly, string code, out MsgInfo msgInfo)
        {
            // Returns null with msgInfo set when the code or source is missing or the source has
            // no app config. The app id and secret come from GetWxOneInfo, which caches them per
            // source.
            msgInfo = null;
            WeiXinXcxSessionInfo session = null;
            if (string.IsNullOrEmpty(code))
            {
                msgInfo = ErrorMsg.E2001("缺失小程序凭证信息");
                return session;
            }

            if (string.IsNullOrEmpty(ddly))
            {
                msgInfo = ErrorMsg.E2001("缺失订单来源信息");
                return session;
            }

            string appid = string.Empty;
            string appSecret = string.Empty;
            string error = string.Empty;
            B2C_WXInfo wxinfo = new B2C_WXInfo();
            wxinfo = GetWxOneInfo(ddly);
            if (wxinfo == null)
            {
                msgInfo = ErrorMsg.E2001("微信Id无效");
                return session;
            }
            appid = wxinfo.appid;
            appSecret = wxinfo.appsecret;

            //调用微信XCX服务
            WeiXinXcxManager WeiXinXcxManager = new WeiXinXcxManager();
            // WeiXinXcxManager does the code-to-session exchange with the app id and secret. On
            // failure its error text is appended to the message and also logged.
            bool bRet = WeiXinXcxManager.GetWeiXinXcxSessionInfo(appid, appSecret, code, out session, out error);
            if (!bRet)
            {
                msgInfo = ErrorMsg.E2001("小程序登录凭证校验失败" + error);
                LogHelper.Info("GetWexinXCXSessionInfo", "小程序登录凭证校验失败了",error,"");
                return session;
            }
            return session;
        }

        /// <summary>
        /// Reads the app id and secret for an order source. It checks the cache under the key
        /// GetWxOneInfo plus ddly first, then falls back to table B2C_WX and caches a found row
        /// with a lifetime argument of 360.
        /// </summary>
        public static B2C_WXInfo GetWxOneInfo(string ddly)
        {
            B2C_WXInfo entity = new B2C_WXInfo();
            entity = CommonService.Cache.CacheProc.GetCache<B2C_WXInfo>("GetWxOneInfo", ddly);
            if (entity != null)
            {
                return entity;
            }
            // Past the cache check entity is null, so a source with no row returns null, nothing
            // is cached, and callers report the WeiXin id as invalid.
            StringBuilder sbSql = new StringBuilder();
            object para = new object();
            try
            {
                // The source is bound as the :DDLY parameter, and only the first matching row is
                // used.
                sbSql.Append("select appid,appsecret from B2C_WX where DDLY=:DDLY");
                para = new
                {
                    DDLY = ddly
                };
                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), para);
                if (dt != null && dt.Rows.Count > 0)
                {
                    entity = new B2C_WXInfo()
                    {
                        appid = DbUtils.GetString(dt.Rows[0]["appid"]),
                        appsecret = DbUtils.GetString(dt.Rows[0]["appsecret"])
                    };
                }
                if (entity!=null)
                {
                    CommonService.Cache.CacheProc.AddCache("GetWxOneInfo", 360, entity, ddly);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("小程序相关配置查找异常！", ex);
                // On an exception the method returns whatever had been built so far; callers only
                // test for null.
                return entity;
            }
            return entity;
        }

        /// <summary>
        /// 【解密】AES/128/CBC/PKCS7Padding
        /// </summary>
        /// <param name="encryptedText"></param>
        /// <param name="AesKey"></param>
        /// <param name="AesIv"></param>
        /// <returns></returns>
        public static string AES_128_CBC_Decryp(string encryptedText, string AesKey, string AesIv)
        {
            // Ciphertext, key and IV are all Base64 strings. The decoded key length selects the
            // AES size, so a 16-byte key gives AES-128, and the IV must decode to one 16-byte
            // block.
            string decryptedText = string.Empty;
            try
            {
                byte[] Data = Convert.FromBase64String(encryptedText);;
                RijndaelManaged rijalg = new RijndaelManaged();
                rijalg.Key = Convert.FromBase64String(AesKey);
                rijalg.IV = Convert.FromBase64String(AesIv);
                rijalg.Mode = CipherMode.CBC;
                rijalg.Padding = PaddingMode.PKCS7;
                ICryptoTransform transform = rijalg.CreateDecryptor();
                // TransformFinalBlock decrypts the whole buffer and strips the PKCS7 padding. Bad
                // padding, which usually means a wrong key or IV, throws and is caught below.
                byte[] endData = transform.TransformFinalBlock(Data, 0, Data.Length);
                decryptedText = Encoding.UTF8.GetString(endData);
            }
            catch (Exception ex)
            {
                // Any failure logs only the exception message and returns empty, which callers
                // treat as no decrypted data.
                LogHelper.Info("AES_128_CBC_Decryp", "AES_128_CBC_Decryp失败", ex.Message, "");
                decryptedText = string.Empty;
            }
            return decryptedText;
        }

        /// <summary>
        /// 获取微信会员ID
        /// </summary>
        /// <param name="ddly"></param>
        /// <param name="openId"></param>
        /// <param name="unionId"></param>
        /// <param name="hykno"></param>
        /// <param name="hyTypeID"></param>
        /// <returns></returns>
        public static string GetBindB2cWxHyId(string ddly, string openId, string unionId, string hykno, int hyTypeID = -1)
        {
            // Returns the member id bound to these WeiXin ids, creating one when none exists;
            // empty means the lookup or insert failed. hykno and hyTypeID are only written into
            // newly inserted rows.
            string userId = string.Empty;
            HYXX_SMG hyxxInfo = null;
            try
            {
                // Passing "" for hyid makes the lookup match on source plus openid, or on unionid
                // when openid is empty.
                hyxxInfo = GetWeiXinHyxxTable(ddly, openId, unionId, "");
                bool isAdd = false;
                if (hyxxInfo != null)
                {
                    userId = hyxxInfo.smgVipId;
                    if (!string.IsNullOrEmpty(ddly) && !string.IsNullOrEmpty(openId))
                    {
                        // The existing id is kept. A second row under that same id is inserted
                        // only when the found row's source or openid differs from the ones passed
                        // in.
                        if (hyxxInfo.ddly == ddly && hyxxInfo.openId == openId)
                        {
                            isAdd = true;
                        }
                        if (!isAdd)
                        {
                            if (!SaveWeiXinHyxxTable(userId, hyTypeID, ddly, openId, unionId, hykno))
                            {
                                userId = string.Empty;
                            }
                        }
                    }

                }
                else
                {
                    // New members get the next id for this source from GetHYID before their row is
                    // inserted.
                    userId = GetHYID(ddly);
                    if (!SaveWeiXinHyxxTable(userId, hyTypeID, ddly, openId, unionId, hykno))
                    {
                        userId = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions give an empty id, the same result as a failed insert.
                userId = string.Empty;
            }
            return userId;
        }

        /// <summary>
        /// 查询微信会员
        /// </summary>
        /// <param name="ddly"></param>
        /// <param name="openId"></param>
        /// <param name="unionId"></param>
        /// <param name="hyid"></param>
        /// <returns></returns>
        public static HYXX_SMG GetWeiXinHyxxTable(string ddly, string openId, string unionId, string hyid = "")
        {
            // Needs a unionid, or both a source and an openid. Otherwise it returns null without
            // querying.
            HYXX_SMG hyxxInfo = null;
            if (string.IsNullOrEmpty(unionId) && (string.IsNullOrEmpty(ddly) || string.IsNullOrEmpty(openId)))
            {
                return hyxxInfo;
            }
            StringBuilder sbSql = new StringBuilder();
            object para = new object();
            try
            {
                sbSql.Append(" SELECT HYID,OPENID,UNIONID,PHONE,VIPID,HYKNO,HYTYPEID from B2C_HYXXWX ");
                sbSql.Append(" where DDLY =:DDLY");
                // openid takes precedence over unionid as the filter, so unionid only matters when
                // openid is empty. Only the first matching row is read.
                if (!string.IsNullOrEmpty(openId))
                {
                    sbSql.Append(" and OPENID=:OPENID");
                }
                else if (!string.IsNullOrEmpty(unionId))
                {
                    sbSql.Append(" and UNIONID=:UNIONID ");
                }
                if (!string.IsNullOrEmpty(hyid))
                {
                    sbSql.Append(" and HYID=:HYID ");
                }
                // All four values are passed even when their placeholders were not appended to the
                // SQL.
                para = new
                {
                    DDLY = ddly,
                    OPENID = openId,
                    UNIONID = unionId,
                    HYID = hyid
                };

                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), para);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // ddly is copied from the argument rather than read from the row; the SELECT
                    // does not fetch DDLY.
                    hyxxInfo = new HYXX_SMG();
                    hyxxInfo.smgVipId = DbUtils.GetString(dt.Rows[0]["HYID"]);
                    hyxxInfo.openId = DbUtils.GetString(dt.Rows[0]["OPENID"]);
                    hyxxInfo.unionId = DbUtils.GetString(dt.Rows[0]["UNIONID"]);
                    hyxxInfo.ddly = ddly;
                    hyxxInfo.vipId = DbUtils.GetString(dt.Rows[0]["VIPID"]);
                    hyxxInfo.cardNo = DbUtils.GetString(dt.Rows[0]["HYKNO"]);
                    hyxxInfo.cardTypeId = DbUtils.GetString(dt.Rows[0]["HYTYPEID"]);
                    hyxxInfo.phone = DbUtils.GetString(dt.Rows[0]["PHONE"]);
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and return null, the same result as no match.
                LogHelper.Error("B2C_HYXXWX查找异常！", ex);
                return hyxxInfo;
            }
            return hyxxInfo;
        }

        /// <summary>
        /// 保存微信会员
        /// </summary>
        /// <param name="hyid">自定义微信会员ID</param>
        /// <param name="hyTypeID"></param>
        /// <param name="ddly"></param>
        /// <param name="openId"></param>
        /// <param name="unionId"></param>
        /// <param name="hykno"></param>
        /// <param name="vipId"></param>
        /// <returns></returns>
        private static bool SaveWeiXinHyxxTable(string hyid, int hyTypeID, string ddly, string openId, string unionId, string hykno, string vipId = "")
        {

            // Inserts one B2C_HYXXWX row and reports success only when exactly one row was
            // affected. vipId defaults to empty and PHONE is not set here; card and phone fields
            // are filled in later by UpdateHyxxTable.
            bool flg = false;
            StringBuilder sbSql = new StringBuilder();
            object para = null;
            try
            {
                sbSql.Append("insert into B2C_HYXXWX(HYID,DDLY,OPENID,UNIONID,VIPID,HYTYPEID,HYKNO)");
                sbSql.Append("values (:HYID,:DDLY,:OPENID,:UNIONID,:VIPID,:HYTYPEID,:HYKNO)");
                para = new
                {
                    HYID = hyid,
                    DDLY = ddly,
                    OPENID = openId,
                    UNIONID = unionId,
                    HYTYPEID = hyTypeID,
                    HYKNO = hykno,
                    VIPID = vipId
                };
                int upFlg = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), para);
                // Any affected count other than 1 is treated as failure, and the count itself is
                // not logged.
                if (upFlg != 1)
                {
                    LogHelper.Info("SaveWeiXinHyxxTable", "会员保存失败！", null, "");
                    return false;
                }
                flg = true;
            }
            catch (Exception ex)
            {
                LogHelper.Info("SaveWeiXinHyxxTable", "会员保存失败！", ex.Message, "");
                return flg;
            }
            return flg;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ddly">订单来源</param>
        /// <returns></returns>
        private static string GetHYID(string ddly)
        {
            // Produces the next member id for a source as the current maximum HYID plus one, or
            // 1000001 for a source with no rows. An empty source returns empty without querying.
            string hyid = string.Empty;
            if (string.IsNullOrEmpty(ddly))
            {
                return hyid;
            }

            StringBuilder sbSql = new StringBuilder();
            object para = new object();

            try
            {
                // NVL(max(HYID),0) yields 0 when the source has no rows, and the branch below maps
                // that 0 to the first id.
                sbSql.Append(" select " + DbUtils.GetNvl("NVL(max(HYID),0)") + " HYID  from B2C_HYXXWX");
                sbSql.Append(" where DDLY =:DDLY ");
                para = new
                {
                    DDLY = ddly
                };
                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), para);
                if (dt != null && dt.Rows.Count > 0)
                {
                    hyid = DbUtils.GetString(dt.Rows[0]["HYID"]);
                }
                // Example: a maximum of 1000042 gives "1000043", and a maximum of 0 gives
                // "1000001". The id is parsed as long, so values beyond the int range still
                // increment.
                if (hyid == "0")
                {
                    hyid = (1000001).ToString();
                }
                else
                {
                    hyid = (long.Parse(hyid) + 1).ToString();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetHYID查找异常！", ex);
                return hyid;
            }
            return hyid;
        }

        /// <summary>
        /// 订单wxid转会员来源wxid
        /// </summary>
        /// <param name="wxid">订单微信账户来源:小程序：1:62xiaochengxu</param>
        /// <returns></returns>
        public static string GetWxSysId(string wxid)
        {
            // Passes "1", "2" and "3" through unchanged and maps anything else, including null, to
            // empty.
            string sysid = string.Empty;
            if (wxid == "1")
            {
                sysid = "1";
            }
            else if (wxid == "2")
            {
                sysid = "2";
            }
            else if (wxid == "3")
            {
                sysid = "3";
            }
            else
            {
            }
            return sysid;
        }

        /// <summary>
        /// 生成token
        /// </summary>
        /// <param name="tokenInfo"></param>
        /// <returns></returns>
        public static string MakeUserToken(TokenUserInfo tokenInfo)
        {
            // Returns empty when tokenInfo is null or any of userId, appId, openId and loginTime
            // is empty; unionId is optional.
            string tokenStr = string.Empty;
            if (tokenInfo == null)
            {
                return tokenStr;
            }
            if (string.IsNullOrEmpty(tokenInfo.userId) || string.IsNullOrEmpty(tokenInfo.appId) || string.IsNullOrEmpty(tokenInfo.openId) ||
                 string.IsNullOrEmpty(tokenInfo.loginTime))
            {
                return tokenStr;
            }
            // Each field is appended after its name as a label, for example
            // userId=1000001appId=3openId=o1loginTime=..., so any change in a field changes the
            // hash input.
            string slat = "userId=" + tokenInfo.userId + "appId=" + tokenInfo.appId + "openId=" + tokenInfo.openId +
                "loginTime=" + tokenInfo.loginTime;
            if (!string.IsNullOrEmpty(tokenInfo.unionId))
            {
                slat = slat + "unionId=" + tokenInfo.unionId;
            }
            // 16 bytes from a cryptographic random generator are appended, so two logins with the
            // same fields in the same second still get different tokens.
            byte[] nonce = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(nonce);
            }
            slat = slat + "nonce=" + Convert.ToBase64String(nonce);
            // The token is the MD5 digest from EncryptUtils.GetMD5 of that UTF-8 string,
            // uppercased. The fields cannot be read back from it, so SaveUserToken stores them
            // separately as JSON in CONTENT.
            tokenStr = EncryptUtils.GetMD5(slat, "UTF-8");
            if (!string.IsNullOrEmpty(tokenStr))
            {
                tokenStr = tokenStr.ToUpper();
            }
            return tokenStr;
        }

        /// <summary>
        /// 保存用户token
        /// </summary>
        /// <param name="ddly"></param>
        /// <param name="token"></param>
        /// <param name="tokenInfo"></param>
        /// <returns></returns>
        public static bool SaveUserToken(string ddly, string token, TokenUserInfo tokenInfo)
        {
            // Replaces the stored token for one source and user. The delete and the insert share
            // one transaction on the POS provider, so a failed insert rolls back the delete and
            // the old token row remains.
            bool flg = false;
            // All identifying fields must be present before any database work starts; unionId is
            // not required.
            if (string.IsNullOrEmpty(ddly) || string.IsNullOrEmpty(token) || tokenInfo == null || string.IsNullOrEmpty(tokenInfo.userId) ||
                string.IsNullOrEmpty(tokenInfo.appId) || string.IsNullOrEmpty(tokenInfo.openId) || string.IsNullOrEmpty(tokenInfo.loginTime))
            {
                return flg;
            }
            StringBuilder sbSql = new StringBuilder();
            object para = null;
            DataProvider.IDataProvider provider = DbHelper.PosProvider();
            try
            {
                DbHelper.BeginTransaction(provider);
                sbSql.Length = 0;
                // Deleting first keeps one token row per source and user for rows written here,
                // and GetTokenByHyid reads the first such row.
                sbSql.Append("delete from  B2C_HYXXTOKEN where DDLY=:DDLY AND USERID=:USERID");
                para = new
                {
                    DDLY = ddly,
                    USERID = tokenInfo.userId
                };
                DbHelper.DeleteSql(provider, sbSql.ToString(), para);
                sbSql.Length = 0;

                sbSql.Append("INSERT INTO B2C_HYXXTOKEN(TOKEN,DDLY,USERID,LOGINTIME,CONTENT)");
                // LOGINTIME uses the database's own clock, NOW() on MySQL and sysdate otherwise,
                // while CONTENT keeps the caller's loginTime inside the JSON.
                if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.MySql)
                {
                    sbSql.Append("values (:TOKEN,:DDLY,:USERID, NOW(),:CONTENT)");
                }
                else
                {
                    sbSql.Append("values (:TOKEN,:DDLY,:USERID,sysdate,:CONTENT)");
                }
                para = new
                {
                    TOKEN = token,
                    DDLY = ddly,
                    USERID = tokenInfo.userId,
                    CONTENT=CommonService.Utils.Common.JsonHelper.ToJson(tokenInfo)
                };
                int ret = DbHelper.InsertOrUpdateSql(provider, sbSql.ToString(), para);
                // The transaction is committed only when the insert affected at least one row;
                // otherwise it is rolled back.
                if (ret >= 1)
                {
                    flg = true;
                }
                if (flg)
                {
                    DbHelper.CommitTransaction(provider);
                }
                else
                {
                    DbHelper.RollBackTransaction(provider);
                }
            }
            catch (Exception ex)
            {
                // Any exception rolls back both the delete and the insert, logs the message and
                // returns false.
                DbHelper.RollBackTransaction(provider);
                LogHelper.Info("SaveUserToken", "会员登陆信息保存失败！", ex.Message, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 查询token
        /// </summary>
        /// <param name="ddly"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static string GetTokenByHyid(string ddly, string userId)
        {
            // Returns the stored token for a source and user, or empty when either argument is
            // missing, no row exists or the query fails. Only the first row is read.
            string token = string.Empty;
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(ddly))
            {
                return token;
            }

            StringBuilder sbSql = new StringBuilder();
            object para = new object();
            try
            {
                sbSql.Append(" select TOKEN from B2C_HYXXTOKEN");
                sbSql.Append(" where DDLY =:DDLY AND USERID=:USERID");
                para = new
                {
                    DDLY = ddly,
                    USERID = userId
                };
                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), para);
                if (dt != null && dt.Rows.Count > 0)
                {
                    token = DbUtils.GetString(dt.Rows[0]["TOKEN"]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetTokenByHyid查找异常！", ex);
                return token;
            }
            return token;
        }

        /// <summary>
        /// 获取线上会员详情
        /// </summary>
        /// <param name="SMG_hyid"></param>
        /// <returns></returns>
        public static CommonService.CrmData.VipCard GetOnlineMember(int storeId, string SMG_hyid, string ddly)
        {
            // Reads the card fields that UpdateHyxxTable wrote into B2C_HYXXWX for one member id.
            // Returns null when no row matches or the query fails.
            CommonService.CrmData.VipCard member = null;
            StringBuilder sbSql = new StringBuilder();
            object para = new object();
            try
            {
                sbSql.Append("SELECT OPENID,PHONE,VIPID,HYTYPEID,HYKNO from B2C_HYXXWX where HYID=:HYID");

                // Without ddly the lookup matches the id under any source. Ids are numbered per
                // source (see GetHYID), so the first row found is used.
                if (!string.IsNullOrEmpty(ddly))
                {
                    sbSql.Append(" AND DDLY =:DDLY");
                }

                para = new
                {
                    HYID = SMG_hyid,
                    DDLY = ddly
                };

                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), para);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Only the card id, card type, card code and mobile are filled. Callers treat
                    // a cardId of 0 or less as not bound.
                    member = new CommonService.CrmData.VipCard()
                    {
                        cardId = DbUtils.GetInt(dt.Rows[0]["VIPID"]),
                       cardTypeId = DbUtils.GetInt(dt.Rows[0]["HYTYPEID"]),
                       cardCode = DbUtils.GetString(dt.Rows[0]["HYKNO"]),
                        mobile = DbUtils.GetString(dt.Rows[0]["PHONE"])
                    };
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("订单" + SMG_hyid + "会员查找异常！", ex);
                return member;
            }
            return member;
        }

        /// <summary>
        /// 登陆状态下查询并绑定会员
        /// 
        /// </summary>
        /// <param name="SMG_hyid"></param>
        /// <param name="storeId"></param>
        /// <param name="ddly"></param>
        /// <param name="code"></param>
        /// <param name="encryptedData"></param>
        /// <param name="iv"></param>
        /// <param name="bindFlag">0绑定1查询，2强制更新</param>
        /// <param name="mobile"></param>
        /// <param name="hyxxInfo"></param>
        /// <param name="hyxxInfoList"></param>
        /// <param name="msgInfo"></param>
        /// <returns>无用</returns>
        public static int QueryWeiXinLoginMember(string SMG_hyid, string storeId, string ddly, string code,
             string encryptedData, string iv, string bindFlag, string mobile,
            HYXX_SMG hyxxInfo, out List<HYXX_SMG> hyxxInfoList, out MsgInfo msgInfo)
        {
            // bindFlag "2" writes the card fields of the given hyxxInfo into the local row. Any
            // other value either reads the bound card (when encryptedData or iv is missing) or,
            // with encrypted phone data, looks up or opens a CRM card by mobile and stores it. The
            // result is 1 on success and 0 otherwise.
            msgInfo = null;
            hyxxInfoList = null;
            int iResult = 0;

            string appid = string.Empty;
            string appSecret = string.Empty;

            string error = string.Empty;
            string openid = string.Empty;
            string name = string.Empty;

            HYXX_SMG item = null;

            // 1判断crm平台类型 相关接口查询会员信息


            MDDY_CFG mddy_cfg = CommonProcSmg.GetMDDY_CFG(storeId);
            // A store without config is treated as CRM_TYPE 0, which rejects the call.
            if (mddy_cfg == null)
            {
                mddy_cfg = new MDDY_CFG()
                {
                    CRM_TYPE = 0
                };
            }

            if (mddy_cfg.CRM_TYPE == 0)
            {
                msgInfo = ErrorMsg.E2001("不支持此操作！");
                return iResult;
            }
            if (bindFlag == "2")
            {
                if (hyxxInfo == null)
                {
                    msgInfo = ErrorMsg.E2001("绑定的会员信息无效！");
                    return iResult;
                }
                int cardTypeIdNum;
                // TryParse leaves 0 for a non-numeric card type or vip id. UpdateHyxxTable then
                // leaves those columns unchanged, because it only sets them when they are above
                // zero.
                int.TryParse(hyxxInfo.cardTypeId, out cardTypeIdNum);
                int vipIdNum;
                int.TryParse(hyxxInfo.vipId, out vipIdNum);
                // Empty openid and phone key the update on HYID and source and leave PHONE
                // untouched. HYKNO is always overwritten, even with an empty card number.
                if (UpdateHyxxTable(hyxxInfo.smgVipId, ddly, "", "", hyxxInfo.cardNo, "", cardTypeIdNum, vipIdNum))
                {
                    iResult = 1;// 成功
                    msgInfo = null;
                }
                else
                {
                    msgInfo = ErrorMsg.E2001("会员信息更新失败！");
                    return iResult;
                }
                hyxxInfoList = new List<HYXX_SMG>() { hyxxInfo };
                return 1;
            }
            else
            {
                // Without encrypted data, the bound card is read from the local member row instead
                // of calling WeiXin or the CRM.
                if (string.IsNullOrEmpty(encryptedData) || string.IsNullOrEmpty(iv))
                {

                    if (string.IsNullOrEmpty(SMG_hyid))
                    {
                        msgInfo = ErrorMsg.E2001("token无效！");
                        return iResult;
                    }

                    // 获取线上会员信息
                    CommonService.CrmData.VipCard member = GetOnlineMember(int.Parse(storeId), SMG_hyid, ddly);
                    // A missing row or a cardId of 0 or less returns 0 with msgInfo still null,
                    // meaning the member is not bound.
                    if (member == null || member.cardId <= 0)
                    {
                        return 0;
                    }
                    iResult = 1;// 成功
                    item = new HYXX_SMG() { cardNo = member.cardCode, cardTypeId = member.cardTypeId.ToString(), vipId = member.cardId.ToString(), cardName = member.cardTypeName, smgVipId = SMG_hyid };

                }
                else
                {
                    // 获取微信config
                    B2C_WXInfo wxinfo = new B2C_WXInfo();
                    wxinfo = GetWxOneInfo(ddly);
                    if (wxinfo == null)
                    {
                        msgInfo = ErrorMsg.E2001("微信Id无效");
                        return iResult;
                    }
                    appid = wxinfo.appid;
                    appSecret = wxinfo.appsecret;

                    // 调用微信XCX服务
                    WeiXinXcxManager WeiXinXcxManager = new WeiXinXcxManager();
                    WeiXinXcxSessionInfo session = null;
                    WX_R_encryptedDataInfo nickInfo = null;
                    // code must be a fresh login code, because its session_key is the AES key for
                    // encryptedData.
                    bool bRet = WeiXinXcxManager.GetWeiXinXcxSessionInfo(appid, appSecret, code, out session, out error);
                    if (!bRet)
                    {
                        msgInfo = ErrorMsg.E2001("小程序登录凭证校验失败");
                        return iResult;
                    }
                    if (!string.IsNullOrEmpty(encryptedData) && !string.IsNullOrEmpty(iv))
                    {

                        string strEncryptedNickName = AES_128_CBC_Decryp(encryptedData, session.session_key, iv);
                        if (!string.IsNullOrEmpty(strEncryptedNickName))
                        {
                            nickInfo = CommonService.Utils.Common.JsonHelper.FromJson<WX_R_encryptedDataInfo>(strEncryptedNickName);
                            // The decrypted unionId replaces the session value; when it is empty,
                            // the local row's unionid is used below.
                            session.unionid = nickInfo != null ? nickInfo.unionId : string.Empty;
                            // A mobile passed by the caller wins over the decrypted phoneNumber,
                            // and in that case the nickname is not taken either.
                            if (string.IsNullOrEmpty(mobile))
                            {
                                mobile = nickInfo != null ? nickInfo.phoneNumber : string.Empty;
                                name = nickInfo != null ? nickInfo.nickName : string.Empty;
                            }
                        }
                    }

                    // A phone number is required for the CRM lookup; it comes from either the
                    // argument or the decrypted data.
                    if (string.IsNullOrEmpty(mobile))
                    {
                        msgInfo = ErrorMsg.E2001("没有取到手机号!");
                        return iResult;
                    }

                    LogHelper.Info("QueryWeiXinLoginMember", "encryptedDataInfo", CommonService.Utils.Common.JsonHelper.ToJson(nickInfo), "");

                    LogHelper.Info("QueryWeiXinLoginMember", "session", CommonService.Utils.Common.JsonHelper.ToJson(new { session.openid, session.unionid }), "");

                    // 根据openid unionid 查询本地小程序会员信息是否存在
                    HYXX_SMG localHyxx = GetWeiXinHyxxTable(ddly, session.openid, session.unionid, "");
                    CommonService.CrmData.VipCard memberInfo = null;


                    string smg_wx_hyid = "0";
                    // Only a WeiXin identity already recorded locally, for example by the login
                    // flow, goes on to the CRM. Otherwise smg_wx_hyid stays "0", nothing is bound,
                    // and 0 is returned with msgInfo null.
                    if (localHyxx != null && !string.IsNullOrEmpty(localHyxx.smgVipId))
                    {
                        smg_wx_hyid = localHyxx.smgVipId;

                        if (string.IsNullOrEmpty(session.unionid))
                        {
                            session.unionid = localHyxx.unionId;
                        }
                    }

                    if (long.Parse(smg_wx_hyid) > 0)
                    {

                        //1.1 查询会员信息search——mem接口
                        CommonService.CrmData.QueryMemberInfoReq memReq = new CommonService.CrmData.QueryMemberInfoReq()
                        {
                            condType = 1,
                            condValue = mobile,
                            sktno = mddy_cfg.sktno,
                            storeCode = mddy_cfg.mddm_Crm
                        };

                        // msgInfo and memberInfo are created here because the CRM calls below take
                        // them by ref.
                        bool crmFlgGetMember = true;
                        msgInfo = new MsgInfo();
                        memberInfo = new VipCard();
                        List<CommonService.Utils.Common.ConfigData.ConfigInfo> configlist_ = new List<CommonService.Utils.Common.ConfigData.ConfigInfo>();
                        configlist_ = BaseService.Common.ConfigProc.GetConfig(storeId, out msgInfo, 1500001120);
                        // When the store config read with that id has a first value of "1", the
                        // lookup switches from condType 1 to condType 3, still with the mobile as
                        // the value.
                        if (configlist_ != null && configlist_[0].value == "1")
                        {
                            memReq.condType = 3;
                        }
                        if (!CrmService.Query.CrmQuery.GetVipCard(memReq, ref memberInfo, ref msgInfo))
                        {
                            crmFlgGetMember = false;
                            msgInfo = ErrorMsg.E2001("未查到会员!" + msgInfo.msg);
                        }

                        // When no card matches the mobile, a new card is opened carrying the
                        // mobile, name and WeiXin ids.
                        if (!crmFlgGetMember)
                        {

                            // 1.2注册新会员
                            int ddly_smg_wx = 2;
                            // Example: ddly "3" or "13" gives ptlx 1, and any other source gives
                            // 2.
                            if (ddly == (3).ToString() || ddly == (13).ToString())
                            {
                                ddly_smg_wx = 1;
                            }
                            // Without a nickname, the card name is derived from the mobile by
                            // CommonUtils.GetxxxString with arguments 3 and 4.
                            if (string.IsNullOrEmpty(name))
                            {
                                name = CommonService.Utils.Common.CommonUtils.GetxxxString(mobile, 3, 4);
                            }
                            CommonService.CrmData.OpenMemberCardReq reqCrm = new CommonService.CrmData.OpenMemberCardReq()
                            {
                                ptlx = ddly_smg_wx,
                                mobile = mobile,
                                name = name,
                                openid = session.openid,
                                unionid = session.unionid != null ? session.unionid : session.openid,
                                userid = "",
                                storeCode = mddy_cfg.mddm_Crm,
                                sktno = mddy_cfg.sktno
                            };
                            memberInfo = new CommonService.CrmData.VipCard();
                            if (!CrmService.Query.CrmQuery.OpenVipCard(reqCrm, ref memberInfo, ref msgInfo))
                            {
                                msgInfo = ErrorMsg.E2001("会员注册失败!" + msgInfo.msg);
                                return iResult;
                            }
                            if (memberInfo == null)
                            {
                                msgInfo = ErrorMsg.E2001("注册会员失败!" + msgInfo.msg);
                                return iResult;
                            }
                        }

                        // item holds the CRM card whether it was found or newly opened. The update
                        // below stores the card code, type and id plus the mobile on the local row
                        // matched by openid, HYID and source.
                        item = new HYXX_SMG() { cardNo = memberInfo.cardCode, cardTypeId = memberInfo.cardTypeId.ToString(), vipId = memberInfo.cardId.ToString(), cardName = memberInfo.cardTypeName, smgVipId = smg_wx_hyid };
                        // 更新本地小程序会员信息 


                        if (UpdateHyxxTable(smg_wx_hyid, ddly, session.openid, session.unionid, memberInfo.cardCode, mobile, memberInfo.cardTypeId, memberInfo.cardId))
                        {
                            iResult = 1;// 成功
                            msgInfo = null;
                        }
                        else
                        {
                            msgInfo = ErrorMsg.E2001("会员信息更新失败！");
                            return iResult;
                        }
                    }



                }
                // The list holds one entry only when a card was found; otherwise it stays null.
                if (item != null)
                {
                    hyxxInfoList = new List<HYXX_SMG>() { item };
                }


                return iResult;
            }
        }


        /// <summary>
        /// Builds an UPDATE on B2C_HYXXWX that always sets HYKNO, sets PHONE only when non-empty,
        /// and sets HYTYPEID and VIPID only when above zero. It filters by OPENID when given and by
        /// HYID together with DDLY when hyid is given. It succeeds only when exactly one row
        /// changes, so a match on zero or several rows returns false, as do exceptions.
        /// </summary>
        public static bool UpdateHyxxTable(string hyid, string ddly, string openId, string unionId, string hykno, string phone, int hyktypeid, int vipid)
        {
            int iResult = -1;
            StringBuilder sbSql = new StringBuilder();
            try
            {
                object para = new object();
                sbSql.Append("update B2C_HYXXWX set HYKNO=:HYKNO");
                if (!string.IsNullOrEmpty(phone))
                {
                    sbSql.Append(" ,PHONE=:PHONE");
                }
                if (hyktypeid > 0)
                {
                    sbSql.Append(" ,HYTYPEID=:HYTYPEID");
                }
                if (vipid > 0)
                {
                    sbSql.Append(" ,VIPID=:VIPID");
                }
                // 1=1 lets each optional filter that follows start with AND.
                sbSql.Append(" where 1=1");
                if (!string.IsNullOrEmpty(openId))
                {
                    sbSql.Append(" AND OPENID=:OPENID");
                }
                if (!string.IsNullOrEmpty(hyid))
                {
                    sbSql.Append(" AND HYID=:HYID");
                }
                if (!string.IsNullOrEmpty(hyid))
                {
                    sbSql.Append(" AND DDLY=:DDLY");
                }
                para = new
                {
                    HYID = hyid,
                    DDLY = ddly,
                    OPENID = openId,
                    HYTYPEID = hyktypeid,
                    HYKNO = hykno,
                    PHONE = phone,
                    VIPID = vipid
                };
                // Every value is passed as a parameter even when its placeholder was not appended.
                iResult = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), para);
                if (iResult != 1)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 查询优惠券
        /// </summary>
        /// <param name="SMG_hyid"></param>
        /// <param name="storeId"></param>
        /// <param name="ddly"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static R_MemberCouponInfo QueryMemberCoupon(string SMG_hyid, string storeId, string ddly, out MsgInfo msgInfo)
        {
            // Requires a store id, a member id and a CRM-enabled store config. It then checks that
            // the member has a bound card locally before asking the CRM for coupon counts by card
            // id.
            string msg = "";
            msgInfo = null;
            R_MemberCouponInfo memberCouponInfo = null;
            if (string.IsNullOrEmpty(storeId))
            {
                msgInfo = ErrorMsg.E2001("分店号无效");
                return memberCouponInfo;
            }

            if (string.IsNullOrEmpty(SMG_hyid))
            {
                msgInfo = ErrorMsg.E3001();
                return memberCouponInfo;
            }

            // 1判断crm平台类型 相关接口查询会员信息
            MDDY_CFG mddy_cfg = CommonProcSmg.GetMDDY_CFG(storeId);
            if (mddy_cfg == null)
            {
                mddy_cfg = new MDDY_CFG()
                {
                    CRM_TYPE = 0
                };
            }
            if (mddy_cfg.CRM_TYPE == 0)
            {
                msgInfo = ErrorMsg.E2001("不支持此操作！");
                return memberCouponInfo;
            }


            // 1. 查询线上会员信息
            CommonService.CrmData.VipCard onlineMember = GetOnlineMember(int.Parse(storeId), SMG_hyid, ddly);
            // An unbound member is rejected here, so the CRM is only queried with a positive card
            // id.
            if (onlineMember == null || onlineMember.cardId <= 0)
            {
                msgInfo = ErrorMsg.E2001("非会员，请先注册或者绑定！");
                return memberCouponInfo;
            }



            //2 查优惠券
            memberCouponInfo = new R_MemberCouponInfo();
            R_QueryVipCouponCount resCount = new R_QueryVipCouponCount();
            CommonService.CrmData.QueryMemberInfoReq queryReq = new CommonService.CrmData.QueryMemberInfoReq()
            {
                condType = 1,
                condValue = onlineMember.cardId.ToString(),
                sktno = mddy_cfg.sktno
            };
            if (CrmService.Query.CrmQuery.GetVipCouponCount(queryReq, ref resCount, ref msgInfo))
            {
                if (resCount != null)
                {
                    // The valid points total is copied as text.
                    memberCouponInfo.validCent = resCount.validCent.ToString();
                    if (resCount.couponList != null)
                    {
                        // Each of the three lists is created only when the CRM returned that list,
                        // so an absent list stays null rather than empty. Valid coupons are added
                        // as Member_Coupon, while invalid and used ones are built the same way and
                        // cast to MemberCoupon for their lists.
                        memberCouponInfo.couponList = new List<OrderService.Data.SMG_DataReqAndRes.Member_Coupon>();
                        foreach (CommonService.CrmData.Coupon coupon in resCount.couponList)
                        {
                            OrderService.Data.SMG_DataReqAndRes.Member_Coupon coupon_info = new OrderService.Data.SMG_DataReqAndRes.Member_Coupon();
                            coupon_info.couponTypeName = coupon.couponTypeName;
                            coupon_info.couponType = coupon.couponType.ToString();
                            coupon_info.balance = coupon.balance;
                            coupon_info.validDate = coupon.validDate;
                            memberCouponInfo.couponList.Add(coupon_info);
                        }
                    }
                    if (resCount.invalid_couponList != null)
                    {
                        memberCouponInfo.invalidcouponList = new List<OrderService.Data.SMG_DataReqAndRes.MemberCoupon>();
                        foreach (CommonService.CrmData.Coupon coupon in resCount.invalid_couponList)
                        {
                            OrderService.Data.SMG_DataReqAndRes.Member_Coupon coupon_info = new OrderService.Data.SMG_DataReqAndRes.Member_Coupon();
                            coupon_info.couponTypeName = coupon.couponTypeName;
                            coupon_info.couponType = coupon.couponType.ToString();
                            coupon_info.balance = coupon.balance;
                            coupon_info.validDate = coupon.validDate;
                            memberCouponInfo.invalidcouponList.Add((OrderService.Data.SMG_DataReqAndRes.MemberCoupon)coupon_info);
                        }
                    }
                    if (resCount.used_couponList != null)
                    {
                        memberCouponInfo.usedcouponList = new List<OrderService.Data.SMG_DataReqAndRes.MemberCoupon>();
                        foreach (CommonService.CrmData.Coupon coupon in resCount.used_couponList)
                        {
                            OrderService.Data.SMG_DataReqAndRes.Member_Coupon coupon_info = new OrderService.Data.SMG_DataReqAndRes.Member_Coupon();
                            coupon_info.couponTypeName = coupon.couponTypeName;
                            coupon_info.couponType = coupon.couponType.ToString();
                            coupon_info.balance = coupon.balance;
                            coupon_info.validDate = coupon.validDate;
                            memberCouponInfo.usedcouponList.Add((OrderService.Data.SMG_DataReqAndRes.MemberCoupon)coupon_info);
                        }
                    }
                }
            }

            return memberCouponInfo;
        }

    }
}
