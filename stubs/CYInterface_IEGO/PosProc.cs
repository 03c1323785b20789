// Stand-in for the maker's client library CYInterface_IEGO (the IEGO 平台 connector). The remote platform it talks
// to cannot be reached from here. The one call whose request and answer the project types itself, the coupon-gain
// calculation of OrderService's order backflow to IEGO (TradeType lorroza.omp.event.coupongain.cpfcalc, OrderProc_IEGO), is
// answered by a small working replacement: the coupons that its own rules (IEGO_COUPONRULE, CYInterface_IEGO.sql;
// rows a test or a user gives it) grant to the sale's store and amount, as coupon_gain. Every other call, whose JSON
// the project passes through untouched, refuses: false, with the reason.
using System;
using System.Collections.Generic;
using System.Data;
using CommonService.PubData;
using CommonService.Utils.Db;
using Newtonsoft.Json.Linq;

namespace CYInterface_IEGO.Proc
{
    public class PosProc
    {
        private const string Unreachable = "IEGO 平台接口不可用";
        private const string CouponGain = "lorroza.omp.event.coupongain.cpfcalc";

        public static bool General(object reqObj, ref object resObj, ref MsgInfo msgInfo)
        {
            msgInfo = ErrorMsg.E2001(Unreachable);
            return false;
        }

        public static bool General<T>(object reqObj, out T resObj, out MsgInfo msgInfo)
        {
            resObj = default(T);
            msgInfo = null;
            CYInterfaceData.CYInterface_Request request = reqObj as CYInterfaceData.CYInterface_Request;
            if (request == null || request.TradeType != CouponGain || request.Data == null)
            {
                msgInfo = ErrorMsg.E2001(Unreachable);
                return false;
            }
            JObject sale = JObject.FromObject(request.Data)["singleInfo"] as JObject;
            if (sale == null)
            {
                msgInfo = ErrorMsg.E2001("singleInfo不能为空");
                return false;
            }
            // 按门店与订单金额取返券规则：ORD_AMT 达到 MINAMT 的规则各返一张券
            DataTable rules = DbHelper.SelectAll("select COUPON_NAME,COUPON_CLASS,COUPON_TYPE,FACE_VALUE,VALID_DAYS,NOTE from IEGO_COUPONRULE where FDBH=:FDBH and MINAMT<=:ORD_AMT order by MINAMT",
                new { FDBH = (string)sale["FDBH"], ORD_AMT = (double)sale["ORD_AMT"] });
            JArray coupons = new JArray();
            foreach (DataRow rule in rules.Rows)
            {
                coupons.Add(new JObject
                {
                    ["coupon_name"] = DbUtils.GetString(rule["COUPON_NAME"]),
                    ["amount"] = DbUtils.GetString(rule["FACE_VALUE"]),
                    ["face_value"] = DbUtils.GetString(rule["FACE_VALUE"]),
                    ["coupon_class"] = DbUtils.GetString(rule["COUPON_CLASS"]),
                    ["coupon_type"] = DbUtils.GetString(rule["COUPON_TYPE"]),
                    ["exp_date"] = DateTime.Today.AddDays(DbUtils.GetInt(rule["VALID_DAYS"])).ToString("yyyy-MM-dd"),
                    ["describe"] = DbUtils.GetString(rule["NOTE"])
                });
            }
            object answer = new CYInterfaceData.CYInterface_Resp { ReturnCode = "0", ReturnMsg = "成功", Data = new JObject { ["coupon_gain"] = coupons } };
            resObj = (T)answer;
            return true;
        }
    }
}
