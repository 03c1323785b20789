/*
 * Runs the two CRM checkout round trips for a retail sale bill: a prepare step that sends the
 * bill's payments and reads back points, per-article coupon shares, coupons to grant and coupons
 * paid, and a final checkout step that reads back point totals, granted coupons, amounts still
 * short of a grant, lottery entries and coupon deduction details. Each public method first gets a
 * CRM session, taking the HTTP path when the CRMMode app setting is "HTTP" and the IP path
 * otherwise. It then sends the request, and if the reply reports a timed-out session it fetches a
 * session again and resends once. The XML reply is then parsed into out values. Any exception
 * during the session fetch, the send or the parse ends in the method's outer catch, which logs it
 * and returns false with a message.
 */
using BaseService.Common;
using CommonService;
using CommonService.CrmData;
using CommonService.PubData;
using CommonService.Utils;
using CommonService.Utils.Common;
using CrmService.Data;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Timers;
using System.Xml;

namespace CrmService.CrmTrans
{
    public partial class CrmTransfer
    {
        #region 优惠券结算业务方法

        #region 结算和回写开始

        /// <summary>
        /// Returns true only when the prepare reply loads and its root success attribute is not
        /// "N"; on false, msg holds the CRM message, the session or transport error text, or the
        /// exception text. Every out value is reset first, but an exception part-way through
        /// parsing leaves the values parsed before it filled and the rest at their reset values.
        /// storeId defaults to "-1" and is passed only to the HTTP session lookup.
        /// </summary>
        public static bool PrepareCheckOutRSaleBill(out string msg, out double billCent, out bool needVipToOfferCoupon, out string payBackVipCode, out bool needBuyCent, out string offerCouponVipCode, out RSaleBillArticleCent[] articleCents, out RSaleBillArticleCoupon[] articleCoupons, out OfferBackCoupon[] offerBackCoupons, out CouponPayback[] paybackCoupons, int serverBillId, RSaleBillPayment[] payments, bool couponPaid, string sktno, int memberIdToReturnVoucher, int memberIdToGrantVoucher, string storeId = "-1")
        {
            DateTime start = DateTime.Now;
            msg = string.Empty;
            billCent = 0;
            payBackVipCode = "";

            articleCents = null;
            articleCoupons = null;
            offerBackCoupons = null;
            paybackCoupons = null;

            needVipToOfferCoupon = false;
            needBuyCent = false;
            offerCouponVipCode = string.Empty;

            string projectCode = VELLAVANProc.GetProjectCode("", "105");
            bool bRes = false;
            try
            {
                CrmConfigData loginData;
                // The mode text is compared exactly, so any other value, including a missing
                // setting (null), takes the IP session path.
                if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                {
                    // On failure msg is whatever the session helper wrote through its out
                    // parameter, and it is returned as is.
                    bRes = GetsessionId(sktno, out loginData, out msg, true, storeId);
                    if (!bRes)
                    { return false; }
                }
                else
                {
                    if (!GetSessionId_IP(sktno, out loginData, out msg, true))
                    {
                        return false;
                    }

                }
                string respXml;

                // The worker writes its own error text into msg through ref and returns the raw
                // reply text in respXml.
                bool isSucc = DoPrepareCheckOutRSaleBill(ref msg, serverBillId, payments, memberIdToReturnVoucher, memberIdToGrantVoucher, loginData, out respXml);
                // The timeout check runs only when the send itself succeeded; the session is
                // fetched again and the request resent a single time, with no further retry if the
                // second reply also reports a timeout.
                if (isSucc && CheckIsSessionTimeout(respXml))
                {
                    if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                    {
                        bRes = GetsessionId(sktno, out loginData, out msg, true, storeId);
                        if (!bRes)
                        { return false; }
                    }
                    else
                    {
                        // On this second fetch the IP path passes false as the fourth argument
                        // where the first fetch passed true, while the HTTP path above passes true
                        // both times.
                        if (!GetSessionId_IP(sktno, out loginData, out msg, false))
                        {
                            return false;
                        }
                    }

                    isSucc = DoPrepareCheckOutRSaleBill(ref msg, serverBillId, payments, memberIdToReturnVoucher, memberIdToGrantVoucher, loginData, out respXml);
                }

                // The reply is loaded whether or not the send succeeded; an empty or non-XML
                // respXml makes LoadXml throw, and the outer catch then replaces msg with its own
                // prefixed text.
                XmlDocument resp = new XmlDocument();
                resp.LoadXml(respXml);
                XmlNode root = resp.DocumentElement;
                // A root without a success attribute throws here and is reported through the outer
                // catch; any value other than "N" counts as success.
                string success = root.Attributes["success"].Value;
                if (success == "N")
                {
                    // The absolute XPath expects the root element to be bfcrm_resp; a missing
                    // message node throws and also ends in the catch.
                    XmlNode msgNode = root.SelectSingleNode("/bfcrm_resp/message");
                    msg = msgNode.InnerText;
                    return false;
                }

                // Scalar results are read straight from children of the root; how a missing child
                // is converted is left to XmlUtils.
                billCent = XmlUtils.GetChildNodeValueDouble(root, "cent_gain");

                payBackVipCode = XmlUtils.GetChildNodeValue(root, "pay_back_vipcode", false);
                // needBuyCent is true only for the exact text "Y"; any other or empty value gives
                // false.
                needBuyCent = XmlUtils.GetChildNodeValue(root, "bRequire_buy_jf", false) == "Y";

                List<RSaleBillArticleCent> listArticleCents = new List<RSaleBillArticleCent>();

                // When the node is absent the list stays empty, so articleCents becomes an empty
                // array rather than null on the success path; the same holds for the three other
                // arrays parsed below.
                XmlNode articleList = root.SelectSingleNode("/bfcrm_resp/article_list");
                if (articleList != null)
                {
                    foreach (XmlNode articleCent in articleList.ChildNodes)
                    {
                        RSaleBillArticleCent item = new RSaleBillArticleCent();
                        // int.Parse throws on a missing or non-numeric inx attribute, which aborts
                        // the whole parse into the outer catch.
                        item.ArticleInx = int.Parse(articleCent.Attributes["inx"].Value);
                        item.Cent = XmlUtils.GetChildNodeValueDouble(articleCent, "cent_sp");
                        listArticleCents.Add(item);
                    }
                }
                articleCents = listArticleCents.ToArray();

                List<RSaleBillArticleCoupon> listArticleCoupons = new List<RSaleBillArticleCoupon>();

                XmlNode payCouponArticles = root.SelectSingleNode("/bfcrm_resp/pay_voucher_article_list");
                if (payCouponArticles != null)
                {
                    foreach (XmlNode articleCoupon in payCouponArticles.ChildNodes)
                    {
                        RSaleBillArticleCoupon item = new RSaleBillArticleCoupon();
                        // voucher_id and article_inx both go through int.Parse, so either one
                        // missing or non-numeric aborts the parse.
                        item.CouponType = int.Parse(XmlUtils.GetChildNodeValue(articleCoupon, "voucher_id", false));
                        item.ArticleInx = int.Parse(XmlUtils.GetChildNodeValue(articleCoupon, "article_inx", false));
                        item.ShareRate = XmlUtils.GetChildNodeValueDouble(articleCoupon, "share_rate");
                        // A zero share rate is stored as a full share of 1, so an entry with rate
                        // 0 and amount 30 keeps shared money 30 with rate 1.
                        if (item.ShareRate == 0)
                        {
                            item.ShareRate = 1;
                        }
                        item.SharedMoney = XmlUtils.GetChildNodeValueDouble(articleCoupon, "amount");
                        item.SaleMoney_yqbl = XmlUtils.GetChildNodeValueDouble(articleCoupon, "yqbl_xfje");
                        item.YhqMoney_yqbl = XmlUtils.GetChildNodeValueDouble(articleCoupon, "yqbl_yhqje");
                        listArticleCoupons.Add(item);
                    }
                }
                articleCoupons = listArticleCoupons.ToArray();


                List<OfferBackCoupon> listPromotionOffers = new List<OfferBackCoupon>();

                XmlNode ofcoupons = root.SelectSingleNode("/bfcrm_resp/grant_voucher_list");
                if (ofcoupons != null)
                {
                    // The two member codes come from attributes of the list element, default to
                    // empty strings, and are shared by every voucher in the list.
                    string paperCouponCode = "";
                    string vipCouponCode = "";
                    if (ofcoupons.Attributes["paper_coupon_member_code"] != null)
                    {
                        paperCouponCode = ofcoupons.Attributes["paper_coupon_member_code"].Value;
                    }
                    if (ofcoupons.Attributes["member_code"] != null)
                    {
                        vipCouponCode = ofcoupons.Attributes["member_code"].Value;
                    }

                    foreach (XmlNode ofcoupon in ofcoupons.ChildNodes)
                    {
                        OfferBackCoupon item = new OfferBackCoupon();

                        // id and date_valid are required attributes here; if either is missing,
                        // reading Value throws and the whole call fails.
                        item.couponType = int.Parse(ofcoupon.Attributes["id"].Value);
                        item.validDate = ofcoupon.Attributes["date_valid"].Value;
                        item.couponTypeName = XmlUtils.GetChildNodeValue(ofcoupon, "name", false);
                        item.offerMoney = XmlUtils.GetChildNodeValue(ofcoupon, "amount", true);
                        item.balance = XmlUtils.GetChildNodeValue(ofcoupon, "balance", true);
                        item.isVipVoucher = XmlUtils.GetChildNodeValueBool(ofcoupon, "is_vip_voucher");
                        // is_vip_voucher is read twice: once as a flag and once as raw text, to
                        // tell whether the element is there at all. When present, special_type
                        // becomes "0" with the list's paper code, switched to "1" with the list's
                        // member code when the flag is true; when absent, both fields keep the
                        // values OfferBackCoupon starts with.
                        string isVipVoucher = XmlUtils.GetChildNodeValue(ofcoupon, "is_vip_voucher", false);
                        if (!String.IsNullOrEmpty(isVipVoucher))//有返利标签说明是实体券返券
                        {
                            item.special_type = "0";
                            item.paperCouponCode = paperCouponCode;
                            if (item.isVipVoucher)
                            {
                                item.special_type = "1";
                                item.paperCouponCode = vipCouponCode;
                            }
                        }
                        // The relative path finds only a code_coupon_list directly under this
                        // voucher.
                        XmlNode codeCoupons = ofcoupon.SelectSingleNode("code_coupon_list");
                        if (codeCoupons != null)
                        {
                            foreach (XmlNode codeCoupon in codeCoupons.ChildNodes)
                            {
                                CodeCouponPayback r = new CodeCouponPayback();
                                // The id here goes through int.Parse, so a code_coupon_id it
                                // cannot read throws into the outer catch rather than the
                                // per-coupon handler below.
                                r.codeCouponId = int.Parse(XmlUtils.GetChildNodeValue(codeCoupon, "code_coupon_id", false));
                                r.codeCouponName = XmlUtils.GetChildNodeValue(codeCoupon, "code_coupon_name", false).ToString();
                                r.couponCode = XmlUtils.GetChildNodeValue(codeCoupon, "code", false).ToString();
                                // The optional fields sit in their own try, so one unreadable
                                // value is logged and the coupon is still added with whatever
                                // fields were set before the error.
                                try
                                {
                                    // Each optional child is read only when present, so an absent
                                    // balance, amount or diff_deduct keeps the field's default;
                                    // only a missing amount is logged.
                                    XmlNode amountNode = codeCoupon.SelectSingleNode("balance");
                                    if (amountNode != null)
                                    {
                                        r.balance = XmlUtils.GetChildNodeValue(codeCoupon, "balance", true);
                                    }
                                    XmlNode balanceNode = codeCoupon.SelectSingleNode("amount");
                                    if (balanceNode != null)
                                    {
                                        r.amount = XmlUtils.GetChildNodeValue(codeCoupon, "amount", true);
                                    }
                                    else
                                    {
                                        LogHelper.InfoCrm("PrepareCheckOutRSaleBill", "解析日志——amount为空 ", "");
                                    }
                                    XmlNode diffNode = codeCoupon.SelectSingleNode("diff_deduct");
                                    if (diffNode != null)
                                    {
                                        r.diff_deduct = XmlUtils.GetChildNodeValue(codeCoupon, "diff_deduct", true);
                                    }
                                    // TryParse leaves couponType at 0 when the text is absent or
                                    // not a number, without throwing.
                                    int.TryParse(XmlUtils.GetChildNodeValue(codeCoupon, "code_coupon_type", false), out r.couponType);
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.InfoCrm("PrepareCheckOutRSaleBill", "解析字段报错，原因:" + ex.Message, "");
                                }

                                // date_valid is read outside the inner try, so an exception from
                                // this read is not handled per coupon and ends the whole call.
                                r.dateValid = XmlUtils.GetChildNodeValue(codeCoupon, "date_valid", false).ToString();
                                item.codeCoupons.Add(r);
                            }
                        }
                        listPromotionOffers.Add(item);
                    }
                }
                offerBackCoupons = listPromotionOffers.ToArray();

                needVipToOfferCoupon = XmlUtils.GetChildNodeValueBool(root, "need_vip_grant_voucher");

                List<CouponPayback> listCouponPaybacks = new List<CouponPayback>();

                // pay_voucher_list has two levels: each child groups vouchers under an optional
                // member_code attribute, and each grandchild is one paid voucher.
                XmlNode payCoupons = root.SelectSingleNode("/bfcrm_resp/pay_voucher_list");
                if (payCoupons != null)
                {
                    foreach (XmlNode payCoupon in payCoupons.ChildNodes)
                    {
                        string memberCode = "";
                        if (payCoupon.Attributes["member_code"] != null)
                        {
                            memberCode = payCoupon.Attributes["member_code"].Value;
                        }

                        foreach (XmlNode payCouponNode in payCoupon.ChildNodes)
                        {
                            CouponPayback item = new CouponPayback();

                            // id is a required attribute on each paid voucher; if it is missing or
                            // non-numeric, the parse fails.
                            item.couponType = int.Parse(payCouponNode.Attributes["id"].Value);
                            item.couponTypeName = XmlUtils.GetChildNodeValue(payCouponNode, "name", false);
                            item.payMoney = XmlUtils.GetChildNodeValue(payCouponNode, "amount", true);
                            item.balance = XmlUtils.GetChildNodeValue(payCouponNode, "balance", true);
                            item.cardCode = XmlUtils.GetChildNodeValue(payCouponNode, "member_code", false);
                            item.paperCouponCode = XmlUtils.GetChildNodeValue(payCouponNode, "paper_coupon_member_code2", false);
                            // A voucher without its own member_code takes the group's code, which
                            // is empty when the group has none.
                            if (string.IsNullOrEmpty(item.cardCode))
                            {
                                item.cardCode = memberCode;
                            }


                            XmlNode codeCoupons = payCouponNode.SelectSingleNode("code_coupon_list");
                            if (codeCoupons != null)
                            {
                                foreach (XmlNode codeCoupon in codeCoupons.ChildNodes)
                                {
                                    CodeCouponPayback r = new CodeCouponPayback();
                                    // Here the id is read with GetChildNodeValueInt, and unlike
                                    // the grant branch no diff_deduct, coupon type or validity
                                    // date is read for these code coupons.
                                    r.codeCouponId = XmlUtils.GetChildNodeValueInt(codeCoupon, "code_coupon_id");
                                    r.codeCouponName = XmlUtils.GetChildNodeValue(codeCoupon, "code_coupon_name", false).ToString();
                                    r.couponCode = XmlUtils.GetChildNodeValue(codeCoupon, "code", false).ToString();
                                    try
                                    {
                                        XmlNode amountNode = codeCoupon.SelectSingleNode("balance");
                                        if (amountNode != null)
                                        {
                                            r.balance = XmlUtils.GetChildNodeValue(codeCoupon, "balance", true);
                                        }
                                        XmlNode balanceNode = codeCoupon.SelectSingleNode("amount");
                                        if (balanceNode != null)
                                        {
                                            r.amount = XmlUtils.GetChildNodeValue(codeCoupon, "amount", true);
                                        }
                                        else
                                        {
                                            LogHelper.InfoCrm("PrepareCheckOutRSaleBill", "解析日志——amount为空 ", "");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelper.InfoCrm("PrepareCheckOutRSaleBill", "解析字段报错，原因:" + ex.Message, "");
                                    }
                                    item.codeCoupons.Add(r);
                                }
                            }
                            listCouponPaybacks.Add(item);
                        }
                    }
                }
                // Reaching this point means every section parsed, so all four arrays are non-null,
                // possibly empty.
                paybackCoupons = listCouponPaybacks.ToArray();
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the session calls, the send or the parse lands here; out
                // values already set before it stay as they are.
                msg = "前置机中转失败!" + ex.Message;
                LogHelper.InfoCrm("PrepareCheckOutRSaleBill", msg, "");
                return false;
            }

        }

        /// <summary>
        /// Builds the prepare request for serverBillId under the current session, logs it, posts it
        /// to loginData.url and hands back the raw reply. Returns false with msg set when the post
        /// throws, returns nothing, or matches the error check below; otherwise it returns true and
        /// leaves checking the reply's content to the caller.
        /// </summary>
        private static bool DoPrepareCheckOutRSaleBill(ref string msg, int serverBillId, RSaleBillPayment[] payments, int memberIdToReturnVoucher, int memberIdToGrantVoucher, CommonService.PubData.CrmConfigData loginData, out string resXml)
        {
            // app_id is used both as the request's app attribute and as the id passed to
            // submitToServer.
            string app_id = "0104";

            XmlDocument doc = new XmlDocument();
            // The declaration names GBK, and doc.InnerXml includes it, so the sent text carries
            // that encoding label.
            XmlDeclaration nd = doc.CreateXmlDeclaration("1.0", "GBK", null);
            doc.AppendChild(nd);
            XmlElement bfcrm_req = doc.CreateElement("bfcrm_req");
            doc.AppendChild(bfcrm_req);
            bfcrm_req.SetAttribute("app", app_id);
            // The same session id is sent under both attribute spellings, sessionId and
            // session_id.
            bfcrm_req.SetAttribute("sessionId", loginData.sessionId);
            bfcrm_req.SetAttribute("session_id", loginData.sessionId);
            bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "step", "prepare"));
            bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "server_bill_id", serverBillId.ToString()));
            // The shopping time is the local clock when the request is built, as a four-digit
            // year, month and day separated by dots, then 24-hour time.
            bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "time_shopping", DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss")));
            // Member ids are sent only when positive; zero or a negative value leaves the element
            // out.
            if (memberIdToGrantVoucher > 0)
                bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "member_id_grant_voucher", memberIdToGrantVoucher.ToString()));
            if (memberIdToReturnVoucher > 0)
                bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "member_id_return_voucher", memberIdToReturnVoucher.ToString()));

            XmlElement pay_list = doc.CreateElement("pay_list");
            bfcrm_req.AppendChild(pay_list);

            // inx numbers the pay elements in the order of payments, so three payments get inx 0,
            // 1 and 2; a null payments array throws at the foreach, before the try below, and
            // reaches the caller's catch.
            int inx = 0;
            foreach (RSaleBillPayment item in payments)
            {
                XmlElement pay = doc.CreateElement("pay");
                pay.SetAttribute("inx", inx.ToString());
                pay_list.AppendChild(pay);

                pay.AppendChild(XmlUtils.AppendChildNode(doc, "type", item.PayTypeCode));
                pay.AppendChild(XmlUtils.AppendChildNode(doc, "amount", item.PayMoney.ToString()));

                // is_buycent is sent only as "Y" and is left out when Jfbcbj is false.
                if (item.Jfbcbj)
                {
                    pay.AppendChild(XmlUtils.AppendChildNode(doc, "is_buycent", "Y"));
                }

                // A null or empty share list sends no article_share_list element for that payment.
                if (item.ArticleShareList != null && item.ArticleShareList.Count > 0)
                {
                    XmlElement xmlShareList = doc.CreateElement("article_share_list");
                    pay.AppendChild(xmlShareList);
                    foreach (ArticleShare share in item.ArticleShareList)
                    {
                        XmlElement xmlShare = doc.CreateElement("article_share");
                        xmlShareList.AppendChild(xmlShare);

                        xmlShare.AppendChild(XmlUtils.AppendChildNode(doc, "article_inx", share.ArticleInx));
                        xmlShare.AppendChild(XmlUtils.AppendChildNode(doc, "share_money", share.ShareMoney));
                    }
                }

                inx++;
            }
            string xml = doc.InnerXml;
            // The full request text is logged before sending, including the session id.
            LogHelper.InfoCrm("DoPrepareCheckOutRSaleBill", xml.ToString(), "");
            // resXml is set before the try so the out value is assigned even when the post throws.
            resXml = string.Empty;
            try
            {
                resXml = AppService.submitToServer(loginData.url, xml, app_id, true);//AppService
                // A null or empty reply is reported as a failure to reach the CRM front machine.
                if (string.IsNullOrEmpty(resXml))
                {
                    msg = "访问CRM前置机失败！";
                    return false;
                }

                // CompareTo orders the reply against the marker text under the current culture; a
                // reply that sorts equal to or after it is treated as error text and copied into
                // msg.
                if (resXml.CompareTo("访问异常") >= 0)
                {
                    msg = resXml;
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = "访问CRM前置机失败:" + ex.Message;
                LogHelper.InfoCrm("DoPrepareCheckOutRSaleBill", msg, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends the checkout step for serverBillId and returns true only when the reply loads and
        /// its success attribute is not "N". All out values are reset first. CouponDeduSaleInfoList
        /// stays null unless the reply carries coupon_dedu_sale_list, while the three arrays become
        /// empty arrays when their sections are absent. memberIdToGrantVoucher and memberCode are
        /// passed straight through to DoCheckOutRSaleBill.
        /// </summary>
        public static bool CheckOutRSaleBill(out string msg, out double billCent, out double vipCent, out double cent_bh, out double cent_cs, out string companycent, out OfferCoupon[] offerCoupons, out SaleMoneyLeftWhenPromCalc[] leftSaleMoneys, out LottoItem[] lottos, out List<CouponMoneyDeduSaleInfo> CouponDeduSaleInfoList, int serverBillId, string sktno, int memberIdToGrantVoucher, string memberCode, string storeId = "-1")
        {
            DateTime start = DateTime.Now;
            msg = string.Empty;
            billCent = 0;
            vipCent = 0;
            cent_bh = 0;
            cent_cs = 0;
            companycent = string.Empty;
            offerCoupons = null;
            leftSaleMoneys = null;
            lottos = null;
            CouponDeduSaleInfoList = null;

            bool bRes = false;
            try
            {
                CrmConfigData loginData;
                if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                {
                    bRes = GetsessionId(sktno, out loginData, out msg, true, storeId);
                    if (!bRes)
                    { return false; }
                }
                else
                {
                    if (!GetSessionId_IP(sktno, out loginData, out msg, true))
                    {
                        return false;
                    }
                }
                string respXml;

                bool isSucc = DoCheckOutRSaleBill(ref msg, serverBillId, memberIdToGrantVoucher, memberCode, loginData, out respXml);
                // The same single retry on a timed-out session as in the prepare step, except that
                // here the HTTP path passes false as the fourth argument on the second fetch.
                if (isSucc && CheckIsSessionTimeout(respXml))
                {

                    if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                    {
                        bRes = GetsessionId(sktno, out loginData, out msg, false, storeId);
                        if (!bRes)
                        { return false; }
                    }
                    else
                    {
                        if (!GetSessionId_IP(sktno, out loginData, out msg, false))
                        {
                            return false;
                        }
                    }
                    isSucc = DoCheckOutRSaleBill(ref msg, serverBillId, memberIdToGrantVoucher, memberCode, loginData, out respXml);
                }

                // As in the prepare step, the reply is loaded whatever isSucc is, so a failed send
                // with non-XML text ends in the outer catch.
                XmlDocument resp = new XmlDocument();
                resp.LoadXml(respXml);
                XmlNode root = resp.DocumentElement;
                string success = root.Attributes["success"].Value;
                if (success == "N")
                {
                    XmlNode msgNode = root.SelectSingleNode("/bfcrm_resp/message");
                    msg = msgNode.InnerText;
                    return false;
                }

                billCent = XmlUtils.GetChildNodeValueDouble(root, "cent_gain");
                vipCent = XmlUtils.GetChildNodeValueDouble(root, "total_cent_valid");

                cent_bh = XmlUtils.GetChildNodeValueDouble(root, "total_cent_bh");

                cent_cs = XmlUtils.GetChildNodeValueDouble(root, "total_cent_cs");

                // company_cent is kept as raw text, unlike the four numeric point totals above.
                companycent = XmlUtils.GetChildNodeValue(root, "company_cent", false);

                List<OfferCoupon> listOfferCoupons = new List<OfferCoupon>();

                XmlNode grantVouchers = root.SelectSingleNode("/bfcrm_resp/grant_voucher_list");
                if (grantVouchers != null)
                {
                    // The list-level paper and member codes default to empty strings and are
                    // shared by all vouchers, as in the prepare step.
                    string paperCouponCode = "";
                    string vipCouponCode = "";
                    if (grantVouchers.Attributes["paper_coupon_member_code"] != null)
                    {
                        paperCouponCode = grantVouchers.Attributes["paper_coupon_member_code"].Value;
                    }
                    if (grantVouchers.Attributes["member_code"] != null)
                    {
                        vipCouponCode = grantVouchers.Attributes["member_code"].Value;
                    }

                    foreach (XmlNode grantVoucher in grantVouchers.ChildNodes)
                    {
                        OfferCoupon item = new OfferCoupon();

                        item.couponType = int.Parse(grantVoucher.Attributes["id"].Value);
                        item.validDate = grantVoucher.Attributes["date_valid"].Value;
                        item.couponTypeName = XmlUtils.GetChildNodeValue(grantVoucher, "name", false);
                        item.offerMoney = XmlUtils.GetChildNodeValue(grantVoucher, "amount", true);
                        item.balance = XmlUtils.GetChildNodeValue(grantVoucher, "balance", true);
                        // special_type is first taken from the reply's own special_type child, and
                        // is then overwritten when is_vip_voucher is present, by the same "0"/"1"
                        // rule as in the prepare step.
                        item.special_type = XmlUtils.GetChildNodeValue(grantVoucher, "special_type", false);
                        item.note1 = XmlUtils.GetChildNodeValue(grantVoucher, "paper_voucher_note1", false);
                        item.note2 = XmlUtils.GetChildNodeValue(grantVoucher, "paper_voucher_note2", false);
                        item.lx = XmlUtils.GetChildNodeValue(grantVoucher, "lx", false); //会否自动发券，Y是，N否
                        item.isVipVoucher = XmlUtils.GetChildNodeValueBool(grantVoucher, "is_vip_voucher");
                        string isVipVoucher = XmlUtils.GetChildNodeValue(grantVoucher, "is_vip_voucher", false);
                        if (!String.IsNullOrEmpty(isVipVoucher))//有返利标签说明是实体券返券
                        {
                            item.special_type = "0";
                            item.paperCouponCode = paperCouponCode;
                            if (item.isVipVoucher)
                            {
                                item.special_type = "1";
                                item.paperCouponCode = vipCouponCode;
                            }
                        }
                        XmlNode codeCoupons = grantVoucher.SelectSingleNode("code_coupon_list");
                        if (codeCoupons != null)
                        {
                            foreach (XmlNode codeCoupon in codeCoupons.ChildNodes)
                            {
                                CodeCouponPayback r = new CodeCouponPayback();
                                r.codeCouponId = XmlUtils.GetChildNodeValueInt(codeCoupon, "code_coupon_id");
                                r.codeCouponName = XmlUtils.GetChildNodeValue(codeCoupon, "code_coupon_name", false).ToString();
                                r.couponCode = XmlUtils.GetChildNodeValue(codeCoupon, "code", false).ToString();
                                // Code coupons here also carry code_coupon_note in note1; their
                                // coupon type and validity date are read after the inner try, so
                                // an exception from those reads is not handled per coupon.
                                r.note1 = XmlUtils.GetChildNodeValue(codeCoupon, "code_coupon_note", false).ToString();
                                try
                                {
                                    XmlNode amountNode = codeCoupon.SelectSingleNode("balance");
                                    if (amountNode != null)
                                    {
                                        r.balance = XmlUtils.GetChildNodeValue(codeCoupon, "balance", true);
                                    }
                                    XmlNode balanceNode = codeCoupon.SelectSingleNode("amount");
                                    if (balanceNode != null)
                                    {
                                        r.amount = XmlUtils.GetChildNodeValue(codeCoupon, "amount", true);
                                    }

                                    XmlNode diffNode = codeCoupon.SelectSingleNode("diff_deduct");
                                    if (diffNode != null)
                                    {
                                        r.diff_deduct = XmlUtils.GetChildNodeValue(codeCoupon, "diff_deduct", true);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.InfoCrm("CheckOutRSaleBill", "解析字段报错，原因:" + ex.Message, "");
                                }
                                r.couponType = XmlUtils.GetChildNodeValueInt(codeCoupon, "code_coupon_type");
                                r.dateValid = XmlUtils.GetChildNodeValue(codeCoupon, "date_valid", false).ToString();
                                item.codeCoupons.Add(r);
                            }
                        }
                        listOfferCoupons.Add(item);
                    }
                }
                offerCoupons = listOfferCoupons.ToArray();

                // The log records how many grant vouchers were parsed for this bill.
                LogHelper.InfoCrm("CheckOutRSaleBill", "serverbillid=" + serverBillId + ",返券列表长度:" + listOfferCoupons.Count, "");

                List<SaleMoneyLeftWhenPromCalc> listLeftMoneys = new List<SaleMoneyLeftWhenPromCalc>();

                // Each entry describes an amount collected toward a grant rule; every field,
                // including the amount, is kept as text.
                XmlNode leftMoneys = root.SelectSingleNode("/bfcrm_resp/amount_list_waiting_grant_voucher");
                if (leftMoneys != null)
                {
                    foreach (XmlNode node in leftMoneys.ChildNodes)
                    {
                        SaleMoneyLeftWhenPromCalc item = new SaleMoneyLeftWhenPromCalc();
                        item.addupTypeDesc = XmlUtils.GetChildNodeValue(node, "add_up_type", false);
                        item.couponTypeName = XmlUtils.GetChildNodeValue(node, "voucher", false);
                        item.promotionName = XmlUtils.GetChildNodeValue(node, "promotion", false);
                        item.ruleName = XmlUtils.GetChildNodeValue(node, "grant_rule", false);
                        item.saleMoney = XmlUtils.GetChildNodeValue(node, "amount", false);

                        listLeftMoneys.Add(item);
                    }
                }
                leftSaleMoneys = listLeftMoneys.ToArray();

                List<LottoItem> listLottos = new List<LottoItem>();

                XmlNode lottoList = root.SelectSingleNode("/bfcrm_resp/cjhm_list");
                if (lottoList != null)
                {
                    foreach (XmlNode lotto in lottoList.ChildNodes)
                    {
                        LottoItem item = new LottoItem();
                        // cjid goes through int.Parse, so an unreadable id fails the whole call.
                        item.id = int.Parse(XmlUtils.GetChildNodeValue(lotto, "cjid", false));
                        item.name = XmlUtils.GetChildNodeValue(lotto, "cjname", false);
                        item.code = XmlUtils.GetChildNodeValue(lotto, "cjhm", false);
                        item.cjsj = XmlUtils.GetChildNodeValue(lotto, "cjsj", false);

                        listLottos.Add(item);
                    }
                }
                lottos = listLottos.ToArray();


                XmlNode coupondeducesaleList = root.SelectSingleNode("/bfcrm_resp/coupon_dedu_sale_list");
                // Unlike the other sections, the list is created only when this node exists, so
                // callers get null when the reply has none and an empty list when it is present
                // but has no children.
                if (coupondeducesaleList != null)//表示有返券参与券抵商品金额的抵扣总额度的
                {
                    CouponDeduSaleInfoList = new List<CouponMoneyDeduSaleInfo>();
                    foreach (XmlNode coupondeducesale in coupondeducesaleList.ChildNodes)//券抵扣金额类型
                    {
                        CouponMoneyDeduSaleInfo item = new CouponMoneyDeduSaleInfo();
                        item.CouponType = XmlUtils.GetChildNodeValueInt(coupondeducesale, "coupon_id");
                        item.DeduSaleMoneyType = XmlUtils.GetChildNodeValueInt(coupondeducesale, "dedu_type");

                        // article_list is read relative to each coupon entry; each article's
                        // department, code, sale amount, quantity, amount counted for coupon
                        // granting and share go into that entry's DeduArticles.
                        XmlNode deducesaleArticleNode = coupondeducesale.SelectSingleNode("article_list");//商品抵扣信息
                        if (deducesaleArticleNode != null)
                        {
                            foreach (XmlNode deducesaleArticle in deducesaleArticleNode.ChildNodes)
                            {
                                DeduArticle article = new DeduArticle();
                                article.DeptCode = XmlUtils.GetChildNodeValue(deducesaleArticle, "dept_code", false);
                                article.ArticleCode = XmlUtils.GetChildNodeValue(deducesaleArticle, "article_code", false);
                                article.SaleMoney = XmlUtils.GetChildNodeValueDouble(deducesaleArticle, "sale_money");
                                article.SaleNum = XmlUtils.GetChildNodeValueDouble(deducesaleArticle, "sale_number");
                                article.SaleMoneyForOfferCoupon = XmlUtils.GetChildNodeValueDouble(deducesaleArticle, "sale_money_offer");
                                article.ShareMoney = XmlUtils.GetChildNodeValueDouble(deducesaleArticle, "share_money");
                                item.DeduArticles.Add(article);
                            }
                        }
                        CouponDeduSaleInfoList.Add(item);
                    }
                }

                // Reaching this point means every section parsed; the three arrays are non-null
                // and CouponDeduSaleInfoList follows the rule above.
                return true;
            }
            catch (Exception ex)
            {
                // The same handler as in the prepare step, with a colon in the prefix; out values
                // set before the exception stay set.
                msg = "前置机中转失败:" + ex.Message;
                LogHelper.InfoCrm("CheckOutRSaleBill", msg, "");
                return false;
            }
        }

        #endregion
        #endregion
    }
}
