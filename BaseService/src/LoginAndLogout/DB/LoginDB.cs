/*
 * Loads the keyboard definitions for a register. The register (vellavan) row leads through its
 * group (sktgroup) to a keyboard definition (kbdef), whose keys are joined to their function names
 * in BFFUNCTIONDEF. Each result row becomes one KBConfig.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using CommonService;
using CommonService.PubData;
using static CommonService.PubData.LoginData;
using CommonService.Utils.Db;
using CommonService.Utils.Common;
using BaseService.Common.DB;

namespace BaseService.LoginAndLogout.DB
{
    public class LoginDB   
    {
        public static bool GetKBConfigs(string  sktno, out List<KBConfig> KBConfigs, out MsgInfo msgInfo)
        {
            msgInfo = null;
            KBConfigs = null;
            bool result = false;
            try
            {
                StringBuilder sbSql = new StringBuilder();

                object _param = new object();
                sbSql.Length = 0;
                // The inner joins drop any key whose functionvk has no BFFUNCTIONDEF row, so such
                // keys never appear in the result.
                sbSql.Append("select k.vk,k.vkname,k.functionvk,f.functionname,K.combinationKey,K.COMBINATIONKEYNAME  ");
                sbSql.Append(" from vellavan s, sktgroup g, kbdef k, BFFUNCTIONDEF f ");
                sbSql.Append(" where s.groupid = g.id and g.kbid = k.id and k.functionvk = f.functionvk ");
                sbSql.Append(" and s.sktno=:SKTNO ");


                _param = new { SKTNO = sktno };
                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), _param);
                // When no rows match, the method returns true with KBConfigs left null rather than
                // an empty list, so callers must handle null on success.
                if (dt != null && dt.Rows.Count > 0)
                {
                    KBConfigs = new List<KBConfig>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        KBConfig kbConfig = new KBConfig();
                        kbConfig.vkID = DbUtils.GetString(dt.Rows[i]["vk"]);
                        kbConfig.vkName = DbUtils.GetString(dt.Rows[i]["vkname"]);
                        kbConfig.functionId = DbUtils.GetString(dt.Rows[i]["functionvk"]);
                        kbConfig.functionName = DbUtils.GetString(dt.Rows[i]["functionname"]);
                        kbConfig.combinationKey = DbUtils.GetString(dt.Rows[i]["combinationKey"]);
                        kbConfig.combinationKeyName = DbUtils.GetString(dt.Rows[i]["COMBINATIONKEYNAME"]);
                        KBConfigs.Add(kbConfig);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetKBConfigs", "取键盘定义失败", ex, "");
                // The exception is logged with its detail, while the caller gets a plain failure
                // message without it.
                msgInfo = ErrorMsg.E2001("GetKBConfigs", "取键盘定义失败", "");
                return false;
            }
            return true;
        }
    }
}
