// Stand-in for the CRM server's sale bills (CRM 前置机), the part that OrderService's order flow reaches through CrmService's CrmDeal:
// app 0103 saves a till's sale or return bill (UpLoadGoodsToCrm, BackUpLoadGoodsToCrm), 0120 works out the bill's
// decrease by its payments (CalDecMoneyToCrm). Confirming a bill (0104, CheckOutRSaleBill) is the Perform of
// CrmServer.cs.
// A bill is a CRMSTUB_TRANS row of KIND BILL (ID = server_bill_id) with its articles as CRMSTUB_TRANS_ITEM rows; a
// member's sale earns the points of the store's SALECENT rule (CRMSTUB_CENTRULE), its payments get the decrease of the
// store's full-reduction rules (CRMSTUB_DECRULE). The discount coupons the bill names (disc_voucher_code_list) are kept
// as a DISCCODED transaction of the bill (REF_ID) and used when the bill is confirmed.
using System;
using System.Data;
using System.Linq;
using System.Xml;

namespace CrmServer
{
    public partial class Call
    {
        // 0103：保存消费单（退货单），金额为各商品实收金额之和；会员的消费单按 SALECENT 规则得积分（no_cent 的商品不计）
        private void SaveBill()
        {
            XmlNode[] articles = req.SelectNodes("bill/article_list/article").Cast<XmlNode>().ToArray();
            decimal amount = articles.Sum(a => Num(a.SelectSingleNode("amount")?.InnerText));
            decimal centAmount = articles.Where(a => a.SelectSingleNode("no_cent")?.InnerText != "Y").Sum(a => Num(a.SelectSingleNode("amount")?.InnerText));
            object memberId = Num(V("member_id")) > 0 ? (object)Num(V("member_id")) : null;
            string[] codes = req.SelectNodes("bill/disc_voucher_code_list/code").Cast<XmlNode>().Select(c => c.InnerText).ToArray();
            foreach (string code in codes)
                UsableCoded(code);
            DataRow rule = db.Row("SELECT RATE FROM CRMSTUB_CENTRULE WHERE STORE_CODE=@0 AND KIND='SALECENT'", store);
            decimal cent = memberId != null && V("bill/head/type") == "sale" && rule != null ? Math.Round(centAmount * Dec(rule["RATE"]), 2) : 0;
            long id = NewTrans("BILL", 0, memberId, amount, cent, billId: V("bill/@id"));
            foreach (XmlElement a in articles)
                db.Exec("INSERT INTO CRMSTUB_TRANS_ITEM (TRANS_ID, INX, CODE, AMOUNT) VALUES (@0,@1,@2,@3)",
                    id, a.GetAttribute("inx"), a.SelectSingleNode("code")?.InnerText, Num(a.SelectSingleNode("amount")?.InnerText));
            if (codes.Length > 0)
            {
                long discId = NewTrans("DISCCODED", 0, memberId, refId: id);
                foreach (string code in codes)
                    db.Exec("INSERT INTO CRMSTUB_TRANS_ITEM (TRANS_ID, CODE) VALUES (@0,@1)", discId, code);
            }
            Put(resp, "server_bill_id", id);
            PutDecrease(id, new[] { ("", amount) });
        }

        // 0120：按付款计算消费单的减免
        private void BillDecMoney()
        {
            PutDecrease(Bill()["ID"], req.SelectNodes("pay_list/pay").Cast<XmlNode>()
                .Select(p => (p.SelectSingleNode("type")?.InnerText, Num(p.SelectSingleNode("amount")?.InnerText))).ToArray());
        }

        /// <summary>
        /// dec_sum, the decrease that the store's rules give the payments (at 0103 the bill's amount, a payment without a
        /// pay code that only the rules of every payment take), and its share on each article of the bill by amount
        /// (article_dec_list), the last taking the rest.
        /// </summary>
        private void PutDecrease(object billId, (string type, decimal amount)[] pays)
        {
            decimal dec = 0;
            foreach (DataRow r in db.Rows("SELECT * FROM CRMSTUB_DECRULE WHERE STORE_CODE=@0 AND FULL_MONEY>0", store))
            {
                string type = (string)r["PAY_TYPE"];
                decimal times = Math.Floor(pays.Where(p => type == "" || p.type == type).Sum(p => p.amount) / Dec(r["FULL_MONEY"]));
                if (times > 0) dec += times * Dec(r["DEC_MONEY"]);
            }
            Put(resp, "dec_sum", dec);
            DataRow[] articles = db.Rows("SELECT INX, AMOUNT FROM CRMSTUB_TRANS_ITEM WHERE TRANS_ID=@0 ORDER BY INX", billId);
            decimal total = articles.Sum(a => Dec(a["AMOUNT"])), left = dec;
            if (dec == 0 || total == 0) return;
            XmlElement list = El(resp, "article_dec_list");
            for (int i = 0; i < articles.Length; i++)
            {
                decimal share = i == articles.Length - 1 ? left : Math.Round(dec * Dec(articles[i]["AMOUNT"]) / total, 2);
                left -= share;
                XmlElement article = El(list, "article");
                Put(article, "article_inx", articles[i]["INX"]);
                Put(article, "dec_share", share);
            }
        }
    }
}
