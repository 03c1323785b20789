/*
 * Logs a cashier in at a checkout counter. It checks the password, loads the cashier with person
 * type "1", verifies that the counter belongs to the store, checks the counter's status with the
 * client version and MAC, and loads the counter record. It then fills R_LoginInfo with
 * permissions, discount limit, payment methods, configs and keyboard layout. Each step reports
 * failure through msgInfo and returns false at once, so later steps never run after a failed one.
 * Shop name, code and contract number are added only when the cashier has a shop.
 */
using System.Collections.Generic;
using CommonService.PubData;
using CommonService.Utils.Db;
using BaseService.Common;
using BaseService.LoginAndLogout.DB;
using static CommonService.PubData.LoginData;

namespace BrivoRio.Manager
{
    /// <summary>
    /// 收款员登录：校验密码，取收款员，占用款台（POS_MONITOR），再取款台、权限、收款方式等登录数据
    /// </summary>
    public class LoginManager
    {
        public static bool Login(P_LoginInfo paramInfo, out R_LoginInfo data, out MsgInfo msgInfo)
        {
            data = null;
            msgInfo = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E1004();
                return false;
            }

            //密码校验
            if (!PasswordProc.CheckPassword(paramInfo.sktno, paramInfo.storeCode, paramInfo.personCode, paramInfo.personID, paramInfo.password, out msgInfo))
            {
                return false;
            }

            //收款员（人员类型 1）
            Person person;
            if (!PersonProc.GetPerson(paramInfo.storeCode, paramInfo.sktno, paramInfo.personCode, paramInfo.personID, "1", out person, out msgInfo))
            {
                return false;
            }

            //款台与门店
            if (!VELLAVANProc.CheckVellavanAndShopBinding(paramInfo.sktno, paramInfo.storeCode, person.PersonId, out msgInfo))
            {
                return false;
            }

            //占用款台
            if (!VELLAVANProc.CheckVellavanStatus(paramInfo.sktno, paramInfo.storeCode, person.PersonId, paramInfo.version, paramInfo.mac, "", out msgInfo))
            {
                return false;
            }

            VELLAVAN vellavan;
            if (!VELLAVANProc.GetVELLAVANInfo(paramInfo.sktno, paramInfo.storeCode, out vellavan, out msgInfo))
            {
                return false;
            }

            // From here on, a failed step returns false with data already assigned and partly
            // filled, so callers have to go by the return value.
            data = new R_LoginInfo();
            data.cashierId = person.PersonId;
            data.cashierCode = person.PersonCode;
            data.cashierName = person.PersonName;
            data.cashierDeptId = person.PersonDeptId.ToString();
            data.cashierDeptCode = person.PersonDeptCode;
            data.cashierDeptName = person.PersonDeptName;
            data.shopId = person.ShopID;
            data.vellavan = vellavan;
            // The business date comes from the database clock, not the web server's clock.
            data.jzrq = DbUtils.GetDatebaseDateTime().ToString("yyyy-MM-dd");

            //权限
            List<permissionsItem> permissionsList;
            if (!PersonProc.GetPersonPermissions(paramInfo.storeCode, person.PersonId, out permissionsList, out msgInfo))
            {
                return false;
            }
            data.permissionsList = permissionsList;

            //最大折扣率
            string maxCashierDiscountRate;
            if (!PersonProc.GetCashierDiscountRate(person.PersonId, out maxCashierDiscountRate, out msgInfo))
            {
                return false;
            }
            data.maxCashierDiscountRate = maxCashierDiscountRate;

            //收款方式
            List<BasePay> payList;
            if (!SkfsProc.GetSKFSList(paramInfo.storeCode, paramInfo.sktno, out payList, out msgInfo))
            {
                return false;
            }
            data.payList = payList;

            //系统参数
            var configs = ConfigProc.GetConfig(paramInfo.storeCode, out msgInfo);
            if (msgInfo != null)
            {
                return false;
            }
            if (configs != null)
            {
                data.configs = configs;
            }

            //键盘定义
            List<KBConfig> kbConfigs;
            if (!LoginDB.GetKBConfigs(paramInfo.sktno, out kbConfigs, out msgInfo))
            {
                return false;
            }
            if (kbConfigs != null)
            {
                data.KBConfigs = kbConfigs;
            }

            //商铺
            if (person.ShopID > 0)
            {
                // Failures of the two shop lookups do not stop the login. A null result only
                // leaves the shop fields unset.
                ShopInfo shopInfo = ShopProc.GetShopInfo(person.ShopID, out msgInfo);
                if (shopInfo != null)
                {
                    data.shopName = shopInfo.shopName;
                    data.shopCode = shopInfo.shopCode;
                }
                ShopItemInfo shopItemInfo = ShopProc.GetShopItemInfo(person.ShopID, out msgInfo);
                if (shopItemInfo != null)
                {
                    data.hth = shopItemInfo.hth;
                }
            }
            // Clears any message left by the shop lookups, so a successful login returns a null
            // msgInfo.
            msgInfo = null;
            return true;
        }
    }
}
