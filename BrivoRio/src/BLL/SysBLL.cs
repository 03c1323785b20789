/*
 * Looks up a calling system by sys_key through SysProc and, when a system id comes back, copies
 * the id, key and related fields into ApiSystemInfo.
 */
using CommonService.PubData;
using BaseService.System;

namespace BrivoRio.BLL
{
    /// <summary>
    /// 接入系统授权：按 sys_key 取 POS_SYSTEM 中的系统标识与密钥
    /// </summary>
    public class SysBLL
    {
        /// <summary>
        /// sys_key 没有登记时 sysInfo 为 null
        /// </summary>
        public bool GetApiSysInfo(string sys_key, string interfaceId, out ApiSystemInfo sysInfo)
        {
            sysInfo = null;
            string sysId, secretKey, shdm, wxid, ddly, dhfs;
            new SysProc().GetApiSysInfo(sys_key, out sysId, out secretKey, out shdm, out wxid, out ddly, out dhfs);
            // A null or empty sysId counts as an unregistered key, so the method returns false
            // with sysInfo left null.
            if (string.IsNullOrEmpty(sysId))
            {
                return false;
            }
            sysInfo = new ApiSystemInfo { sysId = sysId, secretKey = secretKey, shdm = shdm, wxid = wxid, ddly = ddly, dhfs = dhfs };
            return true;
        }
    }
}
