/*
 * Checks an operator's login password and lets an operator change it, working against the XTCZY
 * login table and the RYXX person table. CheckPassword finds the stored password by person code,
 * turns it back into comparable text in a way that depends on the database type and the
 * NOLOGINDecrypt setting, then checks that the operator may use the given counter. For one project
 * code it also applies the store's password policy. The two change methods verify the old password
 * the same way before writing an encrypted new value. Every method reports failure by returning
 * false with msgInfo set, and none throws.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using CommonService;
using System.Data.Common;
using CommonService.Utils.Db;
using BaseUtilsNew;
using CommonService.Utils.Crypto;
using System.Configuration;
using CommonService.Utils.Common;
using static CommonService.Utils.Common.ConfigData;
using CommonService.PubData;
using Bf.Base.Crypto;

namespace BaseService.Common
{
    public class PasswordProc
    {
        /// <summary>
        /// Static context built once for the type with the BF8_DES cipher setting;
        /// ChangePassWord_old1 is the only method here that calls it.
        /// </summary>
        private static DbCryptoContext _dc = new DbCryptoContext(CipherDB.BF8_DES);

        //密码校验
        public static bool CheckPassword(string sktno,string fdbh,string personCode, int personid, string password, out MsgInfo msgInfo)
        {
            // Returns true only when the operator with code personCode exists, the password
            // matches, the operator may work at counter sktno, and, for the matching project, the
            // typed password passes the policy of store fdbh.
            msgInfo = null;
            StringBuilder str = new StringBuilder();
            int personId = -1;//人员ID
            // Kept aside because on Oracle password is replaced by its MD5 digest, while the
            // policy check further down needs the text as typed.
            string plainPassword = password;

            try
            {
                object obj = new object();
                str.Length = 0;
                // Joins the login table with the person table so the lookup is by person code;
                // only the first returned row is used.
                str.Append("select A.LOGIN_PASSWORD,A.OPER_STATION,A.PERSON_ID from XTCZY A,RYXX B where A.PERSON_ID=B.PERSON_ID and B.RYDM=:RYDM ");
                obj = new { RYDM = personCode };
                LogHelper.Info("Login", "GetPerson", str + "");
                DataTable dt = DbHelper.SelectAll(str.ToString(), obj);

                if (dt != null && dt.Rows.Count > 0)
                {
                    string decryptPass = "";//解密后
                    string encryptPass = DbUtils.GetString(dt.Rows[0]["LOGIN_PASSWORD"]);//加密后的
                    personId = DbUtils.GetInt(dt.Rows[0]["PERSON_ID"]);

                    // An empty stored value leaves decryptPass empty, so only an empty submitted
                    // password can then match.
                    if (encryptPass != "")
                    {
                        // On Oracle the stored value is compared as it is against the UTF-8 MD5 of
                        // the input; other databases hold bytes that must be turned back into text
                        // first.
                        if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.ORACLE)
                        {
                            decryptPass = encryptPass;
                            password = EncryptUtils.SignMd5(Encoding.UTF8, password);
                        }
                        else
                        {
                            // Unless this setting is "Y" in any letter case, the bytes are
                            // decrypted; with "Y" they are read as a hex string and decoded to
                            // text.
                            string isNoDecrypt = ConfigurationManager.AppSettings["NOLOGINDecrypt"];
                            if (string.IsNullOrEmpty(isNoDecrypt) || isNoDecrypt.ToUpper() != "Y")
                            {
                                decryptPass = CommonUtils.Decrypt((byte[])dt.Rows[0]["LOGIN_PASSWORD"]);
                            }
                            else
                            {
                                decryptPass = CommonUtils.BytetoString((byte[])dt.Rows[0]["LOGIN_PASSWORD"]);
                                decryptPass = CommonUtils.HexStringToString(decryptPass);
                            }
                        }
                    }
                    else
                    {
                        decryptPass = "";
                    }

                    // Trimming drops the trailing spaces added when a password is padded to 12
                    // characters on change; an unknown person and a wrong password get the same
                    // message.
                    if (!decryptPass.Trim().Equals(password))
                    {
                        msgInfo = ErrorMsg.E2002("ChangePassWord", "用户名或密码不正确", TipsMsg.GetTipInfo("20028"));
                        return false;
                    }
                    //人员的操作岗位判断
                    string stationid = "";
                    // -1 is the fallback passed to GetInt; with that value no station restriction
                    // is checked and the login is allowed at any counter.
                    stationid = DbUtils.GetInt(dt.Rows[0]["OPER_STATION"], -1).ToString();
                    if (stationid != "-1")
                    {
                        str.Length = 0;
                        // Passes only if XTCZY_STATION has a row for this person code whose
                        // STATION_ID equals sktno.
                        str.Append("select A.STATION_ID from XTCZY_STATION A,RYXX B where A.PERSON_ID=B.PERSON_ID and B.RYDM=:RYDM and A.STATION_ID=:STATION_ID");
                        obj = new { RYDM = personCode, STATION_ID = sktno };
                        LogHelper.Info("Login", "GetPerson", str + "");
                        DataTable dt2 = DbHelper.SelectAll(str.ToString(), obj);

                        if (dt2 != null && dt2.Rows.Count > 0)
                        {
                        }
                        else
                        {
                            msgInfo = ErrorMsg.E2002("CheckPassword", "对不起，您不能操作本款台", TipsMsg.GetTipInfo("20009"));
                            return false;
                        }
                    }
                }
                else
                {
                    msgInfo = ErrorMsg.E2002("ChangePassWord", "用户名或密码不正确", TipsMsg.GetTipInfo("20028"));
                    return false;
                }

                #region 添加密码策略。
                // The policy applies only when the counter's project code, looked up with "105",
                // equals ProjectCode.VELROVIA; otherwise the method returns true after the checks
                // above.
                string projectCode = VELLAVANProc.GetProjectCode(sktno, "105");
                if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.VELROVIA.ToString()))
                {
                    string pwdType = "0";//密码策略（0, 不强制  1, 180 天更改  2, 60天更改 3, 初始密码	4, 有效	5,无效）
                    string origanlPwd = "";//密码为原始密码策略
                    // Config 15 supplies the policy type and config 14 the original-password
                    // setting; only the first entry of each list is read, and a null list keeps
                    // the defaults "0" and "".
                    List<ConfigInfo> configs = ConfigProc.GetConfig(fdbh, out msgInfo, 15);//获取门店密码策略。
                    if (configs != null)
                    {
                        pwdType = configs[0].value;
                    }
                    configs = ConfigProc.GetConfig(fdbh, out msgInfo, 14);//获取门店密码策略。
                    if (configs != null)
                    {
                        origanlPwd = configs[0].value;
                    }
                    LogHelper.Info("Login", "pwdType=", pwdType);
                    // Type "0" skips the rule check; any other value hands the typed password,
                    // type and original-password setting to CheckPassRule, which fills reason when
                    // it fails.
                    if (pwdType != "0")
                    {
                        var reason = "";
                        if (!CommonUtils.CheckPassRule(plainPassword,pwdType,origanlPwd,ref reason))
                        {
                            msgInfo = ErrorMsg.E888(reason, personId.ToString());
                            return false;
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception from the queries or helpers ends here as false with a generic
                // E1002 message.
                msgInfo = ErrorMsg.E1002("CheckPassword", "", ex,TipsMsg.GetTipInfo("20011"));
                return false;
            }

            return true;
        }

        //更改密码
        public static bool ChangePassWord_old(P_ChangePassWord paramInfo, out MsgInfo msgInfo)
        {
            // Checks the old password for paramInfo.personId, encrypts the new one, applies the
            // store policy when a counter is given, then writes the new bytes; returns true only
            // after the update succeeds.
            msgInfo = null;
            int updateNumber = -1;
            StringBuilder str = new StringBuilder();
            object obj = new object();

            #region 检验原密码
            try
            {
                str.Length = 0;
                str.Append("select A.LOGIN_PASSWORD,A.PERSON_ID from XTCZY A where PERSON_ID=:PERSON_ID  ");
                obj = new { PERSON_ID = paramInfo.personId };

                DataTable dt = DbHelper.SelectAll(str.ToString(), obj);

                if (dt != null && dt.Rows.Count > 0)
                {
                    string decryptPass = "";

                    string isNoDecrypt = ConfigurationManager.AppSettings["NOLOGINDecrypt"];
                    if (string.IsNullOrEmpty(isNoDecrypt) || isNoDecrypt.ToUpper() != "Y")
                    {
                        decryptPass = CommonUtils.Decrypt((byte[])dt.Rows[0]["LOGIN_PASSWORD"]);
                    }
                    else
                    {
                        decryptPass = CommonUtils.BytetoString((byte[])dt.Rows[0]["LOGIN_PASSWORD"]);
                        decryptPass = CommonUtils.HexStringToString(decryptPass);
                    }

                    // Unlike CheckPassword there is no Oracle branch here, so the stored bytes are
                    // always decrypted or hex-decoded before comparing.
                    if (!decryptPass.Trim().Equals(paramInfo.old_password))
                    {
                        msgInfo = ErrorMsg.E2002("ChangePassWord", "用户名或密码不正确",TipsMsg.GetTipInfo("20028"));
                        return false;
                    }
                }
                else
                {
                    // A missing person uses a different tip code from a wrong password, though the
                    // text shown is the same.
                    msgInfo = ErrorMsg.E2002("ChangePassWord", "用户名或密码不正确",TipsMsg.GetTipInfo("20029"));

                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("ChangePassWord", "", ex,TipsMsg.GetTipInfo("20030"));
                return false;
            }
            #endregion

            #region 新密码加密
            //密码
            Security sec = new Security();
            // The new password is padded to 12 characters before encryption, e.g. "abc" becomes
            // "abc" followed by nine spaces; PadRight never shortens longer passwords.
            byte[] enCryptBytes = sec.Encrypt(paramInfo.password.PadRight(12, ' '));
            LogHelper.Info("ChangePassWord", "", enCryptBytes.ToString());
            #endregion
            #region 检验新密码
            // Without a counter number the project code can't be looked up, so the policy check is
            // skipped entirely.
            if (!string.IsNullOrEmpty(paramInfo.sktno))
            {
                string projectCode = VELLAVANProc.GetProjectCode(paramInfo.sktno, "105");
                if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.VELROVIA.ToString()))
                {
                    // Never reassigned, so E888 below receives "-1" as the person id.
                    int person_id = -1;
                    string pwdType = "0";//密码策略（0, 不强制  1, 180 天更改  2, 60天更改 3, 初始密码	4, 有效	5,无效）
                    string origanlPwd = "";//密码为原始密码策略
                    // The store code comes from paramInfo.storeCode here, in place of the fdbh
                    // argument used in CheckPassword.
                    List<ConfigInfo> configs = ConfigProc.GetConfig(paramInfo.storeCode, out msgInfo, 15);//获取门店密码策略。
                    if (configs != null)
                    {
                        pwdType = configs[0].value;
                    }
                    configs = ConfigProc.GetConfig(paramInfo.storeCode, out msgInfo, 14);//获取门店密码策略。
                    if (configs != null)
                    {
                        origanlPwd = configs[0].value;
                    }
                    LogHelper.Info("Login", "pwdType=", pwdType);
                    if (pwdType != "0")
                    {
                        var reason = "";
                        if (!CommonUtils.CheckPassRule(paramInfo.password, pwdType, origanlPwd, ref reason))
                        {
                            msgInfo = ErrorMsg.E888(reason, person_id.ToString());
                            return false;
                        }
                    }
                }
            }
            #endregion

            #region 修改密码
            LogHelper.Info("ChangePassWord", "", enCryptBytes.ToString());
            try
            {
                str.Length = 0;
                str.Append(" update XTCZY set LOGIN_PASSWORD=:LOGIN_PASSWORD where PERSON_ID=:PERSON_ID ");
                obj = new { LOGIN_PASSWORD = enCryptBytes, PERSON_ID = paramInfo.personId };
                updateNumber = DbHelper.InsertOrUpdateSqlWithTran(str.ToString(), obj);

                // Zero rows or more than one row both count as failure.
                if (!(updateNumber == 1))
                {
                    msgInfo = ErrorMsg.E2001("ChangePassWord", "ChangePassWord失败！", TipsMsg.GetTipInfo("20030"));
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("ChangePassWord", "", ex, TipsMsg.GetTipInfo("20030"));
                return false;
            }
            #endregion

            return true;
        }

        //密码相关
        public static bool ChangePassWord_old1(P_ChangePassWord paramInfo, out MsgInfo msgInfo)
        {
            // Same old-password check as ChangePassWord_old, but it applies no password policy and
            // stores the new password as a hex string rather than raw bytes.
            msgInfo = null;
            int updateNumber = -1;
            StringBuilder str = new StringBuilder();
            object obj = new object();

            #region 检验原密码
            try
            {
                str.Length = 0;
                str.Append("select A.LOGIN_PASSWORD,A.PERSON_ID from XTCZY A where PERSON_ID=:PERSON_ID  ");
                obj = new { PERSON_ID = paramInfo.personId };

                DataTable dt = DbHelper.SelectAll(str.ToString(), obj);

                if (dt != null && dt.Rows.Count > 0)
                {
                    
                    string decryptPass = _dc.DecFromByte((byte[])dt.Rows[0]["LOGIN_PASSWORD"]);

                    string isNoDecrypt = ConfigurationManager.AppSettings["NOLOGINDecrypt"];
                    if (string.IsNullOrEmpty(isNoDecrypt) || isNoDecrypt.ToUpper() != "Y")
                    {
                        // The value decrypted through _dc above is replaced here by one of the two
                        // conversions chosen by NOLOGINDecrypt.
                        decryptPass = CommonUtils.Decrypt((byte[])dt.Rows[0]["LOGIN_PASSWORD"]);
                    }
                    else
                    {
                        decryptPass = CommonUtils.BytetoString((byte[])dt.Rows[0]["LOGIN_PASSWORD"]);
                        decryptPass = CommonUtils.HexStringToString(decryptPass);
                    }

                    if (!decryptPass.Trim().Equals(paramInfo.old_password))
                    {
                        msgInfo = ErrorMsg.E2002("ChangePassWord", "密码不正确", TipsMsg.GetTipInfo("20028"));
                        return false;
                    }
                }
                else
                {
                    // Names the missing person id in the message, unlike the other change method.
                    msgInfo = ErrorMsg.E2002("ChangePassWord", "没有找到人员(" + paramInfo.personId + "  )"  , TipsMsg.GetTipInfo("20029"));

                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("ChangePassWord", "", ex, TipsMsg.GetTipInfo("20030"));
                return false;
            }
            #endregion

            //密码
            byte[] sourceData = Encoding.Default.GetBytes(paramInfo.password.PadRight(12, ' '));
            // The padded text was turned into bytes with the system default encoding, not UTF-8,
            // before CommonUtils.Encrypt runs on it.
            sourceData = CommonUtils.Encrypt(sourceData);
            StringBuilder strBuilder = new StringBuilder();
            for (int i = 0; i < sourceData.Length; i++)
            {
                // Each byte becomes two lowercase hex digits: 0x0A gives "a", padded to "0a", and
                // 0xF3 gives "f3", so the string is twice as long as the byte array.
                String hexString = Convert.ToString(sourceData[i], 16);
                if (hexString.Length == 1)
                {
                    strBuilder.Append("0" + hexString);
                }
                else
                {
                    strBuilder.Append(hexString);
                }
            }

            try
            {
                str.Length = 0;
                str.Append(" update XTCZY set LOGIN_PASSWORD=:LOGIN_PASSWORD where PERSON_ID=:PERSON_ID ");
                // The hex text, not the encrypted bytes, is bound to LOGIN_PASSWORD.
                obj = new { LOGIN_PASSWORD = strBuilder.ToString(), PERSON_ID = paramInfo.personId };
                updateNumber = DbHelper.InsertOrUpdateSqlWithTran(str.ToString(), obj);

                if (!(updateNumber == 1))
                {
                    msgInfo = ErrorMsg.E2001("ChangePassWord", "ChangePassWord失败！", TipsMsg.GetTipInfo("20030"));
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("ChangePassWord", "", ex, TipsMsg.GetTipInfo("20030"));
                return false;
            }

            return true;
        }

    }
}
