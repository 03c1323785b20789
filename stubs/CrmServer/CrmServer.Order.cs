// Stand-in for the CRM server's sale bills (CRM 前置机), the part that 006's order flow reaches through 005 CrmDeal:
// app 0103 saves a till's sale or return bill (UpLoadGoodsToCrm, BackUpLoadGoodsToCrm), 0120 works out the bill's
// decrease by its payments (CalDecMoneyToCrm). Confirming a bill (0104, CheckOutRSaleBill) is the Perform of
// CrmServer.cs.
// A bill is a CRMSTUB_TRANS row of KIND BILL (ID = server_bill_id); the stand-in holds no full-reduction rules, so a
// bill's decrease is 0.
using System.Xml;

namespace CrmServer
{
    public partial class Call
    {
        // 0103：保存消费单（退货单），金额为各商品实收金额之和
        private void SaveBill()
        {
            decimal amount = 0;
            foreach (XmlNode article in req.SelectNodes("bill/article_list/article")) amount += Num(article.SelectSingleNode("amount")?.InnerText);
            object memberId = Num(V("member_id")) > 0 ? (object)Num(V("member_id")) : null;
            long id = NewTrans("BILL", 0, memberId, amount, billId: V("bill/@id"));
            Put(resp, "server_bill_id", id);
            Put(resp, "dec_sum", 0m);
        }

        // 0120：按付款计算消费单的减免
        private void BillDecMoney()
        {
            Bill();
            Put(resp, "dec_sum", 0m);
        }
    }
}
