/*
 * Reads shop records by SHOPID from WY_SHOPDEF and WY_SHOPITEM. Each method runs one parameterized
 * query, takes only the first returned row, and shares no state with the others. When nothing
 * matches, a method returns its empty default ("" or null) and leaves msgInfo null; on an
 * exception it logs the message, sets msgInfo through E1002 and returns the same default.
 */
using System;
using System.Text;
using System.Data;
using CommonService;
using System.Data.Common;
using CommonService.Utils.Db;
using BaseUtilsNew;
using CommonService.Utils.Crypto;
using CommonService.Utils.Common;
using CommonService.PubData;

namespace BaseService.Common
{
    public class ShopProc
    {

        /// <summary>
        /// Returns "" both when no shop matches and when the query throws; only the exception case
        /// sets msgInfo.
        /// </summary>
        public static string GetShopName(int shopid, out MsgInfo msgInfo)
        {
            msgInfo = null;

            string shopName = "";
            StringBuilder str = new StringBuilder();
            try
            {
                object obj = new object();
                str.Append("select SHOPMC from WY_SHOPDEF  where  SHOPID=:SHOPID ");
                obj = new { SHOPID = shopid };
                DataTable dt = DbHelper.SelectAll(str.ToString(), obj);

                if (dt != null && dt.Rows.Count > 0)
                {
                    shopName = DbUtils.GetString(dt.Rows[0]["SHOPMC"]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("Login", "GetShopName", "取商铺名称失败" + ex.Message);
                msgInfo = ErrorMsg.E1002("GetShopName", "", ex);
                return shopName;
            }
            return shopName;
        }

        /// <summary>
        /// Returns null when no row matches, so callers must check for null even when msgInfo is
        /// null.
        /// </summary>
        public static ShopInfo GetShopInfo(int shopid, out MsgInfo msgInfo)
        {
            msgInfo = null;

            ShopInfo shopinfo = null;
            StringBuilder str = new StringBuilder();
            try
            {
                object obj = new object();
                // Fills the shop's name, code and id from the first row only.
                str.Append("select SHOPMC,SHOPDM,SHOPID from WY_SHOPDEF  where SHOPID=:SHOPID ");
                obj = new { SHOPID = shopid };
                DataTable dt = DbHelper.SelectAll(str.ToString(), obj);

                if (dt != null && dt.Rows.Count > 0)
                {
                    shopinfo = new ShopInfo();
                    shopinfo.shopName = DbUtils.GetString(dt.Rows[0]["SHOPMC"]);
                    shopinfo.shopCode = DbUtils.GetString(dt.Rows[0]["SHOPDM"]);
                    shopinfo.shopId = DbUtils.GetInt(dt.Rows[0]["SHOPID"]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("Login", "GetShopInfo", "商铺信息获取异常！" + ex.Message);
                msgInfo = ErrorMsg.E1002("商铺信息获取异常！", "", ex);
                return shopinfo;
            }
            return shopinfo;
        }

        //获取商铺基本信息
        public static ShopItemInfo GetShopItemInfo(int shopid, out MsgInfo msgInfo)
        {
            // Reads the contract number and department id from WY_SHOPITEM; if several rows share
            // the SHOPID, only the first returned is used.
            msgInfo = null;

            ShopItemInfo shopinfo = null;
            StringBuilder str = new StringBuilder();
            try
            {
                object obj = new object();
                str.Append("select HTH,DEPTID from WY_SHOPITEM  where SHOPID=:SHOPID ");
                obj = new { SHOPID = shopid };
                DataTable dt = DbHelper.SelectAll(str.ToString(), obj);

                if (dt != null && dt.Rows.Count > 0)
                {
                    shopinfo = new ShopItemInfo();
                    shopinfo.hth = DbUtils.GetString(dt.Rows[0]["HTH"]);//合同号
                    // GetInt here has no explicit fallback, unlike the station lookup in
                    // PasswordProc.
                    shopinfo.deptId = DbUtils.GetInt(dt.Rows[0]["DEPTID"]);//租赁部门之门店代码
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("Login", "GetShopInfo", "商铺信息获取异常！" + ex.Message);
                msgInfo = ErrorMsg.E1002("商铺信息获取异常！", "", ex);
                return shopinfo;
            }
            return shopinfo;
        }
    }
}
