// Stand-in for the maker's client library CYInterface_MBYZ (the 墨博云舟平台 connector). The remote platform can't
// be reached from here. The typed calls that the project's own code builds and reads (MBYZProc's coupon, member
// QR code and counter coupon calls, and the member lookup by phone that couponlistbyphone reads) are answered by a
// small working replacement from the platform's state in its own tables (CYInterface_MBYZ.sql). The calls that
// only pass the till's JSON through refuse: false, with the reason.
using System;
using System.Data;
using System.Globalization;
using System.Text;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using Newtonsoft.Json.Linq;

namespace CYInterface_MBYZ.Proc
{
    public partial class PosProc
    {
        private const string Unreachable = "墨博云舟平台接口不可用";

        private static DataRow Row(string sql, object param)
        {
            DataTable dt = DbHelper.SelectAll(sql, param);
            return dt != null && dt.Rows.Count > 0 ? dt.Rows[0] : null;
        }

        private static string Money(object value) => Convert.ToDecimal(value).ToString("0.00", CultureInfo.InvariantCulture);

        /// <summary>A positive amount, or false with the reason.</summary>
        private static bool Amount(string text, out decimal amount, ref string result)
        {
            if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out amount) && amount > 0) return true;
            result = "金额无效";
            return false;
        }

        private static string NewNo() => DateTime.Now.ToString("yyyyMMddHHmmssfff") + new Random().Next(1000, 9999);

        /// <summary>会员二维码查询：二维码内容（N 明文时为 Base64）对应的会员</summary>
        public static bool Proc_CardInquiryInfo(object reqObj, ref object resObj, ref string result)
        {
            P_MBYZ_INQUERY req = reqObj as P_MBYZ_INQUERY;
            if (req == null) { result = Unreachable; return false; }
            if (string.IsNullOrEmpty(req.code)) { result = "二维码内容不能为空"; return false; }
            if (req.encrypteType != "N") { result = "不支持加密二维码"; return false; }
            string code;
            try { code = Encoding.UTF8.GetString(Convert.FromBase64String(req.code)); }
            catch (FormatException) { result = "二维码内容不是Base64编码"; return false; }
            DataRow member = Row("select ID,CARDNO from MBYZ_MEMBER where QRCODE=:QRCODE", new { QRCODE = code });
            if (member == null) { result = "会员不存在"; return false; }
            resObj = new { cardNo = DbUtils.GetString(member["CARDNO"]), memberId = DbUtils.GetString(member["ID"]) };
            return true;
        }

        /// <summary>会员基本信息查询（按手机号）</summary>
        public static bool Proc_MemberSimpleInfo(object reqObj, ref object resObj, ref string result)
        {
            JObject req = JsonHelper.FromJson<JObject>(JsonHelper.ToJson(reqObj));
            string phone = (string)req?.SelectToken("data.mobilePhone");
            if (string.IsNullOrEmpty(phone)) { result = "手机号不能为空"; return false; }
            DataRow member = Row("select ID,CARDNO,NAME,MOBILEPHONE from MBYZ_MEMBER where MOBILEPHONE=:MOBILEPHONE", new { MOBILEPHONE = phone });
            if (member == null) { result = "会员不存在"; return false; }
            resObj = new
            {
                id = DbUtils.GetString(member["ID"]), cardNo = DbUtils.GetString(member["CARDNO"]),
                name = DbUtils.GetString(member["NAME"]), mobilePhone = DbUtils.GetString(member["MOBILEPHONE"])
            };
            return true;
        }

        /// <summary>券号查询</summary>
        public static bool Proc_CouponSn(object reqObj, ref object resObj, ref string result)
        {
            P_MBYZ_INFO req = reqObj as P_MBYZ_INFO;
            if (req == null) { result = Unreachable; return false; }
            if (string.IsNullOrEmpty(req.couponSn)) { result = "券号不能为空"; return false; }
            DataRow coupon = Row("select * from MBYZ_COUPON where COUPONSN=:COUPONSN", new { COUPONSN = req.couponSn });
            if (coupon == null) { result = "券不存在"; return false; }
            resObj = new R_MBYZ_INFO
            {
                name = DbUtils.GetString(coupon["NAME"]),
                starttime = coupon["STARTTIME"] == DBNull.Value ? "" : Convert.ToDateTime(coupon["STARTTIME"]).ToString("yyyy-MM-dd HH:mm:ss"),
                endtime = coupon["ENDTIME"] == DBNull.Value ? "" : Convert.ToDateTime(coupon["ENDTIME"]).ToString("yyyy-MM-dd HH:mm:ss"),
                status = DbUtils.GetInt(coupon["STATUS"]).ToString(),
                value = Money(coupon["VALUE"]),
                msg = CouponUnusable(coupon) ?? "可用"
            };
            return true;
        }

        private static string CouponUnusable(DataRow coupon)
        {
            if (DbUtils.GetInt(coupon["STATUS"]) != 0) return "券已核销";
            if (coupon["STARTTIME"] != DBNull.Value && Convert.ToDateTime(coupon["STARTTIME"]) > DateTime.Now) return "券未到使用时间";
            if (coupon["ENDTIME"] != DBNull.Value && Convert.ToDateTime(coupon["ENDTIME"]) < DateTime.Now) return "券已过期";
            return null;
        }

        /// <summary>柜台券核销：核销金额为券面额，最多到核销金额（未传时为订单金额）</summary>
        public static bool Proc_CouponWriteBack(object reqObj, ref object resObj, ref string result)
        {
            P_MBYZ_ServiceCash_desk req = reqObj as P_MBYZ_ServiceCash_desk;
            if (req == null) { result = Unreachable; return false; }
            if (string.IsNullOrEmpty(req.couponSn)) { result = "券号不能为空"; return false; }
            decimal limit;
            if (!Amount(string.IsNullOrEmpty(req.veriftAmount) ? req.amount : req.veriftAmount, out limit, ref result)) return false;
            DataRow coupon = Row("select * from MBYZ_COUPON where COUPONSN=:COUPONSN", new { COUPONSN = req.couponSn });
            if (coupon == null) { result = "券不存在"; return false; }
            result = CouponUnusable(coupon);
            if (result != null) return false;
            string flowNo = NewNo();
            if (DbHelper.InsertOrUpdateSqlWithTran("update MBYZ_COUPON set STATUS=1,FLOWNO=:FLOWNO,OUTTRADENO=:OUTTRADENO where COUPONSN=:COUPONSN and STATUS=0",
                new { FLOWNO = flowNo, OUTTRADENO = req.outTradeNo, COUPONSN = req.couponSn }) != 1)
            {
                result = "券已核销";
                return false;
            }
            resObj = new R_MBYZ_ServiceCash_desk { amount = Money(Math.Min(Convert.ToDecimal(coupon["VALUE"]), limit)), flowNo = flowNo };
            return true;
        }

        public static bool Proc_CouponList(object reqObj, ref object resObj, ref string result)
        {
            result = Unreachable;
            return false;
        }

        public static bool Proc_CouponBatchWriteBack(object reqObj, ref object resObj, ref string result)
        {
            result = Unreachable;
            return false;
        }

        public static bool Proc_GetPosTradeDetail(object reqObj, ref object resObj, ref string result)
        {
            result = Unreachable;
            return false;
        }

        public static bool Proc_GWKSale(object reqObj, ref object resObj, ref string result)
        {
            result = Unreachable;
            return false;
        }

        public static bool Proc_GWKRefund(object reqObj, ref object resObj, ref string result)
        {
            result = Unreachable;
            return false;
        }

        public static bool Proc_GWKQuery(object reqObj, ref object resObj, ref string result)
        {
            result = Unreachable;
            return false;
        }
    }
}
