// Stand-in for the CRM server's mini-program calls (CRM 前置机), the part that OrderService's shop (cyapi/b2c/member) reaches
// through CrmService's CrmQuery: app 0149 opens a member card for a shopper's mobile (OpenVipCard), app 0401 answers a member's
// points and coupons (GetVipCouponCount: valid, expired and used coupons of CRMSTUB_COUPON).
using System;
using System.Data;
using System.Xml;

namespace CrmServer
{
    public partial class Call
    {
        // 0149：小程序开卡，手机号已有会员时答该会员
        private void OpenCard()
        {
            if (string.IsNullOrEmpty(V("mobile"))) throw new Refusal("手机号不能为空");
            DataRow m = db.Row("SELECT * FROM CRMSTUB_MEMBER WHERE PHONE=@0 ORDER BY MEMBER_ID", V("mobile"));
            if (m == null)
            {
                long id = Convert.ToInt64(db.Row("SELECT COALESCE(MAX(MEMBER_ID),0)+1 N FROM CRMSTUB_MEMBER")["N"]);
                db.Exec("INSERT INTO CRMSTUB_MEMBER (MEMBER_ID, CODE, NAME, PHONE, TYPE_CODE, TYPE_NAME) VALUES (@0,@1,@2,@3,0,'小程序会员')",
                    id, "W" + id, V("name"), V("mobile"));
                m = MemberById(id);
            }
            AddMember(resp, m);
        }

        // 0401：会员积分与优惠券（cond_type 0 会员ID，3 手机号，其余为卡号）
        private void MemberCouponCount()
        {
            DataRow m = V("cond_type") == "0" ? MemberById(Num(V("cond_value"))) : Member();
            Put(resp, "member_id", m["MEMBER_ID"]);
            Put(resp, "member_code", m["CODE"]);
            Put(resp, "valid_cent", m["CENT"]);
            XmlElement valid = El(resp, "coupons"), invalid = El(resp, "invalid_coupons"), used = El(resp, "used_coupons");
            foreach (DataRow c in db.Rows("SELECT * FROM CRMSTUB_COUPON WHERE MEMBER_ID=@0 ORDER BY VOUCHER_ID", m["MEMBER_ID"]))
            {
                bool expired = c["DATE_VALID"] != DBNull.Value && Convert.ToDateTime(c["DATE_VALID"]) < DateTime.Today;
                XmlElement e = El(Dec(c["BALANCE"]) <= 0 ? used : expired ? invalid : valid, "coupon");
                e.SetAttribute("id", Text(c["VOUCHER_ID"]));
                e.SetAttribute("valid_date", Text(c["DATE_VALID"]));
                Put(e, "name", c["NAME"]);
                Put(e, "balance", c["BALANCE"]);
            }
        }
    }
}
