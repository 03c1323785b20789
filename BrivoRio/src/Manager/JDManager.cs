/*
 * Gathers JD delivery and installation reference data for one store by calling seven JdProc
 * lookups in a fixed order with the same store code. If any lookup reports a message, the call
 * stops with that message and no data. A lookup that returns a null list leaves the matching
 * R_JDInfo field at its default.
 */
using CommonService.PubData;
using BaseService.Common;

namespace BrivoRio.Manager
{
    /// <summary>
    /// 京东配送安装基础数据：库存地点、收货方式、收货区域、送货类型、安装区域、安装方式、送货时段
    /// </summary>
    public class JDManager
    {
        public static bool GetJDInfo(P_JDInfo paramInfo, out R_JDInfo data, out MsgInfo msgInfo)
        {
            data = null;
            msgInfo = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E1004();
                return false;
            }
            string storeId = paramInfo.storeCode;
            R_JDInfo result = new R_JDInfo();

            // Each lookup reports failure through msgInfo rather than through its return value, so
            // msgInfo is tested before the list is used.
            var kcdd = JdProc.GetKCDDList(storeId, out msgInfo);
            if (msgInfo != null) return false;
            if (kcdd != null) result.kcdd = kcdd;

            var shfslist = JdProc.GetSHFSList(storeId, out msgInfo);
            if (msgInfo != null) return false;
            if (shfslist != null) result.shfslist = shfslist;

            var shqylist = JdProc.GetSHQYList(storeId, out msgInfo);
            if (msgInfo != null) return false;
            if (shqylist != null) result.shqylist = shqylist;

            var shlxlist = JdProc.GetSHLXList(storeId, out msgInfo);
            if (msgInfo != null) return false;
            if (shlxlist != null) result.shlxlist = shlxlist;

            var azqylist = JdProc.GetAZQYList(storeId, out msgInfo);
            if (msgInfo != null) return false;
            if (azqylist != null) result.azqylist = azqylist;

            var azfsList = JdProc.GetAZFSList(storeId, out msgInfo);
            if (msgInfo != null) return false;
            if (azfsList != null) result.azfsList = azfsList;

            var shsdList = JdProc.GetSHSDList(storeId, out msgInfo);
            if (msgInfo != null) return false;
            if (shsdList != null) result.shsdList = shsdList;

            // data is assigned only after every lookup has succeeded, so a failed call always
            // leaves data null.
            data = result;
            return true;
        }
    }
}
