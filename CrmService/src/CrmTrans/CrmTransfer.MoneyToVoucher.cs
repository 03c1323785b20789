/*
 * Wraps calls to the CRM front end for a POS. It covers how much a shopping card can be turned
 * into vouchers, a prepare/commit pair that reclaims card-to-voucher funds, looking up a discount
 * coupon for bill items, checking whether a sale can grant or pay vouchers, and sending a text
 * message. Each public method gets a session through the CRMMode setting, calls a private Do*
 * helper that builds a bfcrm_req XML request and posts it with AppService.submitToServer, and
 * retries once with a new session when CheckIsSessionTimeout flags the reply. It then parses the
 * reply into its out parameters. PrepareCancelMoneyToVoucher yields the server transaction id that
 * CommitCancelMoneyToVoucher takes as transId.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Configuration;
using System.Xml;
using BaseService.Common;
using CommonService.PubData;
using CommonService;
using System.Xml.Serialization;
using CommonService.Utils.Common;
using CrmService.Data;
namespace CrmService.CrmTrans
{
    public partial class CrmTransfer
    {
        #region 14.购物卡可以换算成的代金券
        /// <summary>
        /// 购物卡可以换算成的代金券
        /// </summary>
        /// <param name="type">0:原销售单刷卡 1：原销售单小票号</param>
        /// <param name="track_data">当type为0时原销售单刷卡磁道</param>
        /// <param name="old_sktno">原销售收款机号</param>
        /// <param name="old_jlbh">原销售单纪录编号</param>
        /// <param name="sktno">当次POS号，主要用于POS通道配置查找</param>
        public static bool QueryMoneyToBuyVoucher(
            out string msg,
            out QueryMoneyToVoucherResponse res,
            int type,
            string track_data,
            string old_sktno,
            int old_jlbh,
            string sktno)
        {
            DateTime dtStart = DateTime.Now;
            StringBuilder sbTime = new StringBuilder();

            // Out values start empty, so msg is "" and res is null after any early return unless a
            // later step sets them. resXml is declared outside the try so that the catch can hand
            // the raw reply back as msg.
            msg = "";
            res = null;
            string resXml = "";

            try
            {
                CrmConfigData loginData;

                // Only the exact, case-sensitive value "HTTP" selects GetsessionId. Any other
                // value, including a missing key (null), uses GetSessionId_IP. The fourth argument
                // is true on this first attempt and false on the retry below.
                if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                {
                    if (!GetsessionId(sktno, out loginData, out msg, true, "-1"))
                        return false;
                }
                else
                {
                    if (!GetSessionId_IP(sktno, out loginData, out msg, true))
                        return false;
                }

                // The helper returns true only when a non-empty reply came back and passed its
                // marker check. msg is passed by ref, so on failure it carries the helper's error
                // text.
                bool isSucc = DoQueryMoneyToBuyVoucher(ref msg, type, track_data, old_sktno, old_jlbh, sktno, loginData, out resXml);
                if (isSucc) //再次判断会话过期，如果过期则重试
                {
                    // A timeout is read from the reply body, not from the return flag. The session
                    // is fetched again with the fourth argument false, and the request is sent
                    // exactly once more. A second timeout is not retried; its reply goes on to
                    // parsing.
                    if (isSucc && CheckIsSessionTimeout(resXml))
                    {
                        if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                        {
                            if (!GetsessionId(sktno, out loginData, out msg, false, "-1"))
                                return false;
                        }
                        else
                        {
                            if (!GetSessionId_IP(sktno, out loginData, out msg, false))
                                return false;
                        }
                        isSucc = DoQueryMoneyToBuyVoucher(ref msg, type, track_data, old_sktno, old_jlbh, sktno, loginData, out resXml);
                    }
                }
                // LoadXml throws on an empty or malformed reply, and the catch below turns that
                // into a false return.
                XmlDocument xdres = new XmlDocument();
                xdres.LoadXml(resXml);
                XmlNode bfcrm_resp = xdres.DocumentElement;
                // The root element must carry a success attribute. Only the exact value "N" is a
                // business failure; any other value goes on to parsing.
                string retSuccess = bfcrm_resp.Attributes["success"].Value;
                if (retSuccess == "N")
                {
                    msg = XmlUtils.GetChildNodeValue(bfcrm_resp, "message");
                    return false;
                }
                res = new QueryMoneyToVoucherResponse();
                // member_id and promotion_id go through int.Parse. A missing or non-numeric value
                // throws, and the whole call returns false through the catch.
                res.member_id = int.Parse(XmlUtils.GetChildNodeValue(bfcrm_resp, "member_id", true));
                res.promotion_id = int.Parse(XmlUtils.GetChildNodeValue(bfcrm_resp, "promotion_id", true));
                res.member_code = XmlUtils.GetChildNodeValue(bfcrm_resp, "member_code");
                res.promotion_name = XmlUtils.GetChildNodeValue(bfcrm_resp, "promotion_name");

                // The absolute XPath matches because the reply root is bfcrm_resp. Without a
                // voucher_list node no items are added, and the call still returns true.
                XmlNode voucher_list = bfcrm_resp.SelectSingleNode("/bfcrm_resp/voucher_list");
                if (voucher_list != null)
                {
                    // Each child node becomes one item. id and date_valid are read as attributes
                    // and must exist, while name and the two amounts are child elements; the
                    // amounts are converted with StringToMoney.
                    foreach (XmlNode node in voucher_list.ChildNodes)
                    {
                        CashToVoucherItem item = new CashToVoucherItem();
                        item.id = int.Parse(node.Attributes["id"].Value);
                        item.date_valid = node.Attributes["date_valid"].Value;
                        item.name = XmlUtils.GetChildNodeValue(node, "name");
                        item.cash_to_voucher = XmlUtils.GetChildNodeValue(node, "cash_to_voucher", true).StringToMoney();
                        item.balance = XmlUtils.GetChildNodeValue(node, "balance", true).StringToMoney();
                        res.voucherList.Add(item);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // The catch reports the raw reply, possibly empty, as msg. The exception text goes
                // only to the log.
                msg = resXml;
                LogHelper.InfoCrm("QueryMoneyToBuyVoucher", "前置机中转失败:" + ex.Message);
                return false;
            }
        }
        //type:0：按刷卡方式，1：按小票号方式
        private static bool DoQueryMoneyToBuyVoucher(ref string msg,
            int type, string track_data, string old_sktno, int old_jlbh, string sktno,
            CrmConfigData loginData, out string resXml)
        {
            // The cash-register configuration for the current POS is looked up first. Here it only
            // gates the request; none of its fields are used to build it.
            VELLAVAN pVELLAVAN;
            MsgInfo pMsg;
            VELLAVANProc.GetVELLAVANInfo(sktno, "", out pVELLAVAN, out pMsg);
            // With no configuration the method returns false before any request is built, leaving
            // resXml empty.
            if (pVELLAVAN == null)
            {
                resXml = string.Empty;
                pMsg = ErrorMsg.E2001("没有查到款台配置");
                return false;
            }

            // Action code 0114 is written as the app attribute and also passed to submitToServer
            // as the action.
            string action = "0114";

            XmlDocument xd = new XmlDocument();
            // InnerXml below includes this declaration, so the request text begins with a GBK
            // encoding declaration.
            XmlDeclaration xdecl = xd.CreateXmlDeclaration("1.0", "GBK", null);
            xd.AppendChild(xdecl);
            XmlElement eleRoot = xd.CreateElement("bfcrm_req");
            xd.AppendChild(eleRoot);
            eleRoot.SetAttribute("app", action);
            eleRoot.SetAttribute("sessionId", loginData.sessionId);
            eleRoot.SetAttribute("session_id", loginData.sessionId); //兼容升级后，sessionid属性名变小写的情况

            // type 0 identifies the original sale by card track data. type 1 identifies it by the
            // original POS number plus bill number. Any other value sends a request with neither.
            if (type == 0)
            {
                eleRoot.AppendChild(XmlUtils.AppendChildNode(xd, "track_data", track_data));
            }
            else if (type == 1)
            {
                eleRoot.AppendChild(XmlUtils.AppendChildNode(xd, "pos_id", old_sktno));
                eleRoot.AppendChild(XmlUtils.AppendChildNode(xd, "bill_id", old_jlbh.ToString()));
            }

            string data = xd.InnerXml;
            // The request is logged before sending, and the reply only after a send that passed
            // both checks.
            LogHelper.InfoCrm("QueryMoneyToBuyVoucher_req", data);
            resXml = string.Empty;
            try
            {
                // A null or empty reply counts as a timeout and yields a fixed message.
                resXml = AppService.submitToServer(loginData.url, data, action);
                if (string.IsNullOrEmpty(resXml))
                {
                    msg = "访问CRM前置机失败！";
                    return false;//超时
                }

                // A reply that compares at or after the marker text under String.CompareTo is
                // returned verbatim as msg and counts as a failure.
                if (resXml.CompareTo("访问异常") >= 0)
                {
                    msg = resXml;
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = "访问CRM前置机失败:" + ex.Message;
                LogHelper.InfoCrm("QueryMoneyToBuyVoucher", msg);
                return false;
            }
            LogHelper.InfoCrm("QueryMoneyToBuyVoucher_res", resXml);
            return true;
        }
        #endregion
        #region 15.准备核销代金券金额CRM卡换代金券资金回收
        /// <summary>
        /// 准备核销代金券金额
        /// </summary>
        /// <param name="transId">事务ID</param>
        public static bool PrepareCancelMoneyToVoucher(
            out string msg,
            out int transId,
            PrepareMoneyToVoucherRequest req,
            string sktno)
        {
            DateTime dtStart = DateTime.Now;
            StringBuilder sbTime = new StringBuilder();

            msg = "";
            // transId stays 0 on every failure path, so a caller should only use it when the
            // method returns true.
            transId = 0;
            string resXml = "";


            try
            {
                CrmConfigData loginData;

                if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                {
                    if (!GetsessionId(sktno, out loginData, out msg, true, "-1"))
                        return false;
                }
                else
                {
                    if (!GetSessionId_IP(sktno, out loginData, out msg, true))
                        return false;
                }

                // No cash-register configuration lookup happens on this path, unlike the 0114
                // query.
                bool isSucc = DoPrepareCancelMoneyToVoucher(ref msg, req, sktno, loginData, out resXml);
                if (isSucc) //再次判断会话过期，如果过期则重试
                {
                    // This is the same single retry as above: a timed-out session is renewed with
                    // the fourth argument false, and 0108 is sent once more.
                    if (isSucc && CheckIsSessionTimeout(resXml))
                    {
                        if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                        {
                            if (!GetsessionId(sktno, out loginData, out msg, false, "-1"))
                                return false;
                        }
                        else
                        {
                            if (!GetSessionId_IP(sktno, out loginData, out msg, false))
                                return false;
                        }
                        isSucc = DoPrepareCancelMoneyToVoucher(ref msg, req, sktno, loginData, out resXml);
                    }
                }

                // The reply is parsed the same way as the 0114 query; an unparsable reply ends in
                // the catch with the raw reply as msg.
                XmlDocument xdres = new XmlDocument();
                xdres.LoadXml(resXml);
                XmlNode bfcrm_resp = xdres.DocumentElement;
                string retSuccess = bfcrm_resp.Attributes["success"].Value;
                if (retSuccess == "N")
                {
                    msg = XmlUtils.GetChildNodeValue(bfcrm_resp, "message");
                    return false;
                }
                // server_transaction_id is required. A missing node or non-integer text throws,
                // and the call returns false. The parsed id is what CommitCancelMoneyToVoucher
                // later receives as transId.
                XmlNode node = bfcrm_resp.SelectSingleNode("/bfcrm_resp/server_transaction_id");
                transId = int.Parse(node.InnerText);
                return true;
            }
            catch (Exception ex)
            {
                msg = resXml;
                // Failures are logged under the ProcCancelMoneyToCent tag, not under the method
                // name.
                LogHelper.InfoCrm("ProcCancelMoneyToCent", "前置机中转失败:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds and sends the 0108 request. Unlike the private helpers, it wraps the whole build
        /// in a try. A null request or a null card_list therefore yields false with a relay-failure
        /// message instead of throwing to the caller.
        /// </summary>
        public static bool DoPrepareCancelMoneyToVoucher(ref string msg,
            PrepareMoneyToVoucherRequest _req, string sktno, CrmConfigData loginData, out string resXml)
        {
            DateTime dtStart = DateTime.Now;
            // msg is reset on entry because it is passed by ref. Without this, text from the
            // caller's earlier attempt would survive a successful send.
            msg = string.Empty;
            resXml = string.Empty;
            try
            {
                string action = "0108";

                XmlDocument xd = new XmlDocument();
                XmlDeclaration xdecl = xd.CreateXmlDeclaration("1.0", "GBK", null);
                xd.AppendChild(xdecl);
                XmlElement eleRoot = xd.CreateElement("bfcrm_req");
                xd.AppendChild(eleRoot);

                eleRoot.SetAttribute("app", action);
                eleRoot.SetAttribute("sessionId", loginData.sessionId);
                eleRoot.SetAttribute("session_id", loginData.sessionId); //兼容升级后，sessionid属性名变小写的情况
                // The type child is always voucher2cash, whatever the request holds.
                eleRoot.AppendChild(XmlUtils.AppendChildNode(xd, "type", "voucher2cash"));
                eleRoot.AppendChild(XmlUtils.AppendChildNode(xd, "promotion_id", _req.promotion_id.ToString()));

                // The bill element carries the original bill number, sale time, account date and
                // cashier exactly as supplied, with no format checks.
                XmlElement eleBill = xd.CreateElement("bill");
                eleRoot.AppendChild(eleBill);

                eleBill.AppendChild(XmlUtils.AppendChildNode(xd, "bill_id", _req.jlbh.ToString()));
                eleBill.AppendChild(XmlUtils.AppendChildNode(xd, "time_shopping", _req.saleTime));
                eleBill.AppendChild(XmlUtils.AppendChildNode(xd, "date_account", _req.accountDate));
                eleBill.AppendChild(XmlUtils.AppendChildNode(xd, "cashier", _req.cashier));

                XmlElement eleCardList = xd.CreateElement("card_list");
                eleRoot.AppendChild(eleCardList);

                int card_amount = 0; //总卡张数
                // Every entry in card_list becomes its own card element keyed by memberId, with a
                // voucher_list holding exactly one voucher. Entries (member 5, voucher 1) and
                // (member 5, voucher 2) give two card nodes, both with member_id 5, not one card
                // with two vouchers.
                foreach (CashToVoucherItem _card in _req.card_list)
                {
                    XmlElement eleCard = xd.CreateElement("card");
                    eleCard.SetAttribute("member_id", _card.memberId.ToString());
                    eleCardList.AppendChild(eleCard);

                    XmlElement eleVoucherList = xd.CreateElement("voucher_list");
                    eleCard.AppendChild(eleVoucherList);

                    XmlElement eleVoucher = XmlUtils.AppendElement(xd, "voucher", "");
                    eleVoucherList.AppendChild(eleVoucher);
                    eleVoucher.SetAttribute("id", _card.id.ToString());
                    eleVoucher.SetAttribute("date_valid", _card.date_valid.ToString());

                    // The money value is converted with MoneyToDouble and written with
                    // double.ToString(). That call follows the current culture's decimal
                    // separator.
                    double cash_to_voucher = _card.cash_to_voucher.MoneyToDouble();
                    eleVoucher.AppendChild(XmlUtils.AppendChildNode(xd, "amount", cash_to_voucher.ToString()));
                }
                string data = xd.InnerXml;
                LogHelper.InfoCrm("PrepareCancelMoneyToVoucher", data);
                try
                {
                    resXml = AppService.submitToServer(loginData.url, data, action);
                    if (string.IsNullOrEmpty(resXml))
                    {
                        msg = "访问CRM前置机失败！";
                        return false;//超时
                    }

                    if (resXml.CompareTo("访问异常") >= 0)
                    {
                        msg = resXml;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    msg = "访问CRM前置机失败:" + ex.Message;
                    LogHelper.InfoCrm("PrepareCancelMoneyToVoucher", msg);
                    return false;
                }
                // The reply is logged under the same tag as the request, so both appear as
                // PrepareCancelMoneyToVoucher entries.
                LogHelper.InfoCrm("PrepareCancelMoneyToVoucher", resXml);
                return true;
            }
            catch (Exception ex)
            {
                // The outer catch covers failures while building the request, such as a null field
                // on the request. Send failures are handled by the inner catch.
                msg = "前置机中转失败:" + ex.Message;
                LogHelper.InfoCrm("PrepareCancelMoneyToVoucher", msg);
                return false;
            }
        }
        #endregion
        #region 16.提交核销代金券金额CRM卡换代金券资金回收
        /// <summary>
        /// 提交核销代金券金额
        /// </summary>
        /// <param name="transId">事务ID</param>
        /// <param name="transMoney">本次提交总金额</param>
        /// <param name="step">10:提交 90:撤销</param>
        public static bool CommitCancelMoneyToVoucher(
            out string msg,
            out List<R_CommitMoneyToVoucherItem> article_list,
            out string status_before_perform,
            int transId,
            double transMoney,
            string step,
            string sktno)
        {
            // article_list stays null on every failure path. It is created only after the reply
            // reports success.
            msg = "";
            status_before_perform = string.Empty;
            article_list = null;
            try
            {
                CrmConfigData loginData;

                if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                {
                    if (!GetsessionId(sktno, out loginData, out msg, true, "-1"))
                        return false;
                }
                else
                {
                    if (!GetSessionId_IP(sktno, out loginData, out msg, true))
                        return false;
                }
                string resXml;
                // The commit carries only step, transaction id and total. The cards and vouchers
                // were already sent by the prepare call that produced transId.
                bool isSucc = DoCommitCancelMoneyToVoucher(ref msg, step, transId, transMoney, loginData, out resXml);

                if (isSucc) //再次判断会话过期，如果过期则重试
                {
                    // The retry resends the same step and transId with a new session. A second
                    // timed-out reply is parsed as is.
                    if (isSucc && CheckIsSessionTimeout(resXml))
                    {
                        if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                        {
                            if (!GetsessionId(sktno, out loginData, out msg, false, "-1"))
                                return false;
                        }
                        else
                        {
                            if (!GetSessionId_IP(sktno, out loginData, out msg, false))
                                return false;
                        }
                        isSucc = DoCommitCancelMoneyToVoucher(ref msg, step, transId, transMoney, loginData, out resXml);
                    }
                }
                XmlDocument xdres = new XmlDocument();
                xdres.LoadXml(resXml);
                XmlNode bfcrm_resp = xdres.DocumentElement;
                string retSuccess = bfcrm_resp.Attributes["success"].Value;
                if (retSuccess == "N")
                {
                    msg = XmlUtils.GetChildNodeValue(bfcrm_resp, "message");
                    return false;
                }
                // status_before_perform is passed back as the server's raw string, with no
                // interpretation here.
                status_before_perform = XmlUtils.GetChildNodeValue(bfcrm_resp, "status_before_perform"); //提交前的状态
                article_list = new List<R_CommitMoneyToVoucherItem>();
                // Without an article_list node the method returns true with an empty list, not
                // null.
                XmlNode node = bfcrm_resp.SelectSingleNode("/bfcrm_resp/article_list");
                if (node != null)
                {
                    foreach (XmlNode xNode in node.ChildNodes)
                    {
                        R_CommitMoneyToVoucherItem item = new R_CommitMoneyToVoucherItem();
                        // code and dept_sale are read with the third argument false; a line
                        // missing both still adds an item.
                        item.code = XmlUtils.GetChildNodeValue(xNode, "code", false);
                        item.dept_sale = XmlUtils.GetChildNodeValue(xNode, "dept_sale", false);
                        article_list.Add(item);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Unlike the 0114 and 0108 paths, the catch here reports the exception message
                // rather than the raw reply.
                msg = "前置机中转失败:" + ex.Message;
                LogHelper.InfoCrm("CommitCancelMoneyToVoucher", msg);
                return false;
            }
        }

        private static bool DoCommitCancelMoneyToVoucher(ref string msg,
            string step, int transId, double transMoney, CrmConfigData loginData,
            out string resXml)
        {
            string action = "0109";

            XmlDocument xd = new XmlDocument();
            XmlDeclaration xdecl = xd.CreateXmlDeclaration("1.0", "GBK", null);
            xd.AppendChild(xdecl);
            XmlElement eleRoot = xd.CreateElement("bfcrm_req");
            xd.AppendChild(eleRoot);
            eleRoot.SetAttribute("app", action);
            // For an independent cash-card setup, the sessionId attribute is left out and only
            // session_id is sent. Otherwise both spellings are set. The assignment after the if
            // writes session_id in every case; in the else branch it rewrites the same value.
            if (loginData.isIndepentCashCard) //独立CRM返回的sessionId取不到，可能cashCmmo即使前置作为session服务器，返回的属性是大写的，
                                              //那要兼容上一个版本返回小写的了，这里先设置，后面兼容用小写sessionid再取一次试试
            {
            }
            else
            {
                eleRoot.SetAttribute("sessionId", loginData.sessionId);
                eleRoot.SetAttribute("session_id", loginData.sessionId); //兼容升级后，sessionid属性名变小写的情况
            }
            eleRoot.SetAttribute("session_id", loginData.sessionId); //兼容升级后，sessionid属性名变小写的情况

            // step is sent exactly as given. total_amount uses double.ToString(), so its decimal
            // separator follows the current culture.
            eleRoot.AppendChild(XmlUtils.AppendChildNode(xd, "step", step));
            eleRoot.AppendChild(XmlUtils.AppendChildNode(xd, "server_transaction_id", transId.ToString()));
            eleRoot.AppendChild(XmlUtils.AppendChildNode(xd, "total_amount", transMoney.ToString()));

            string data = xd.InnerXml;
            // Log tags are prefixed with the step. Step "10" logs under "10CancelMoneyToVoucher",
            // and "90" under "90CancelMoneyToVoucher".
            LogHelper.InfoCrm(step + "CancelMoneyToVoucher", data);
            resXml = string.Empty;
            try
            {
                resXml = AppService.submitToServer(loginData.url, data, action);
                if (string.IsNullOrEmpty(resXml))
                {
                    msg = "访问CRM前置机失败！";
                    return false;//超时
                }

                if (resXml.CompareTo("访问异常") >= 0)
                {
                    msg = resXml;
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = "访问CRM前置机失败:" + ex.Message;
                LogHelper.InfoCrm(step + "CancelMoneyToVoucher", msg);
                return false;
            }
            LogHelper.InfoCrm(step + "CancelMoneyToVoucher", resXml);
            return true;
        }
        #endregion
        #region 47.返回优惠券
        /// <summary>
        /// 47.返回优惠券
        /// </summary>
        /// <param name="voucherCode">优惠券号码(前台输入)</param>
        /// <param name="flag">刷卡方式,0-刷卡(默认)/1-磁条直接扫描/2-条码扫描/3-手动输入</param>
        /// <param name="billArticles">小票单货品对象数组</param>
        public static bool GetDiscountCoupon(
            out string msg,
            out DiscountCoupon discountCoupons,
            string voucherCode, int flag,
            RSaleBillArticle[] billArticles,
            string sktno)
        {
            DateTime dtStart = DateTime.Now;
            StringBuilder sbTime = new StringBuilder();

            msg = "";
            discountCoupons = null;
            string resXml = "";
            try
            {
                CrmConfigData loginData;

                if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                {
                    if (!GetsessionId(sktno, out loginData, out msg, true, "-1"))
                        return false;
                }
                else
                {
                    if (!GetSessionId_IP(sktno, out loginData, out msg, true))
                        return false;
                }
                // Unlike the three methods above, the reply is parsed only inside the success
                // branch. A failed first send falls through to return false with the helper's msg.
                bool isSucc = DoGetDiscountCoupon(ref msg, voucherCode, flag, billArticles, loginData,
                    out resXml);
                if (isSucc) //再次判断会话过期，如果过期则重试
                {
                    if (isSucc && CheckIsSessionTimeout(resXml))
                    {
                        if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                        {
                            if (!GetsessionId(sktno, out loginData, out msg, false, "-1"))
                                return false;
                        }
                        else
                        {
                            if (!GetSessionId_IP(sktno, out loginData, out msg, false))
                                return false;
                        }
                        isSucc = DoGetDiscountCoupon(ref msg, voucherCode, flag, billArticles, loginData,
                            out resXml);
                    }
                    XmlDocument xdres = new XmlDocument();
                    xdres.LoadXml(resXml);
                    XmlNode bfcrm_resp = xdres.DocumentElement;
                    string retSuccess = bfcrm_resp.Attributes["success"].Value;
                    if (retSuccess == "N")
                    {
                        msg = XmlUtils.GetChildNodeValue(bfcrm_resp, "message");
                        return false;
                    }
                    discountCoupons = new DiscountCoupon();

                    // The voucher node and its id, code, name, begin_date and end_date attributes
                    // are all required; any missing one throws and the catch returns false. The
                    // dates are kept as the server's strings, and id must be an integer.
                    XmlNode voucher = bfcrm_resp.SelectSingleNode("/bfcrm_resp/voucher");
                    string id = voucher.Attributes["id"].Value;
                    discountCoupons.couponId = int.Parse(id);
                    discountCoupons.couponCode = voucher.Attributes["code"].Value;
                    discountCoupons.couponName = voucher.Attributes["name"].Value;
                    discountCoupons.beginDate = voucher.Attributes["begin_date"].Value;
                    discountCoupons.endDate = voucher.Attributes["end_date"].Value;

                    XmlNode article_list = bfcrm_resp.SelectSingleNode("/bfcrm_resp/article_list");

                    if (article_list != null)
                    {
                        // discountBillList is assigned only when article_list exists. Without that
                        // node, the coupon is returned with the property left as the
                        // DiscountCoupon type initialises it.
                        discountCoupons.discountBillList = new List<DiscountCouponBill_CRM>();
                        foreach (XmlNode node in article_list.ChildNodes)
                        {
                            DiscountCouponBill_CRM item = new DiscountCouponBill_CRM();

                            // The inx attribute must exist on every article node. An empty value
                            // leaves item.inx unset, while a non-empty non-numeric value throws.
                            string inx = node.Attributes["inx"].Value;
                            if (!string.IsNullOrEmpty(inx))
                                item.inx = int.Parse(inx);

                            // The discount rate and the zkjd value are read through typed helpers.
                            // discount_bill_id stays a string.
                            item.discountRate = XmlUtils.GetChildNodeValueDouble(node, "rate_discount");
                            item.discountPrecision = XmlUtils.GetChildNodeValueInt(node, "zkjd");
                            item.discountBillId = XmlUtils.GetChildNodeValue(node, "discount_bill_id");
                            discountCoupons.discountBillList.Add(item);
                        }
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                msg = "前置机中转失败:" + ex.Message;
                // Failures are logged under the GetVipCouponToPay tag, not under the method name.
                LogHelper.InfoCrm("GetVipCouponToPay", msg);
                return false;
            }
        }
        private static bool DoGetDiscountCoupon(ref string msg, string voucherCode, int flag,
            RSaleBillArticle[] billArticles, CrmConfigData loginData, out string resXml)
        {
            string action = "0140";

            XmlDocument xd = new XmlDocument();
            XmlDeclaration xdecl = xd.CreateXmlDeclaration("1.0", "GBK", null);
            xd.AppendChild(xdecl);
            XmlElement eleRoot = xd.CreateElement("bfcrm_req");
            xd.AppendChild(eleRoot);
            eleRoot.SetAttribute("app", action);
            eleRoot.SetAttribute("sessionId", loginData.sessionId);
            eleRoot.SetAttribute("session_id", loginData.sessionId); //兼容升级后，sessionid属性名变小写的情况

            // The store code comes from the session configuration, not from the caller. The
            // eligibility check further down takes it as a parameter instead.
            eleRoot.AppendChild(XmlUtils.AppendChildNode(xd, "store_code", loginData.storeCode));
            eleRoot.AppendChild(XmlUtils.AppendChildNode(xd, "voucher_code", voucherCode));
            eleRoot.AppendChild(XmlUtils.AppendChildNode(xd, "flag", flag.ToString()));

            XmlElement eleArticleList = xd.CreateElement("article_list");
            eleRoot.AppendChild(eleArticleList);

            // Each bill article is sent with its inx attribute, department and article code. The
            // reply's article nodes carry an inx that GetDiscountCoupon reads back. A null
            // billArticles array throws here, outside the send try, and ends in the caller's
            // catch.
            foreach (RSaleBillArticle _article in billArticles)
            {
                XmlElement eleArticle = xd.CreateElement("article");
                eleArticle.SetAttribute("inx", _article.Inx.ToString());
                eleArticleList.AppendChild(eleArticle);
                eleArticle.AppendChild(XmlUtils.AppendChildNode(xd, "dept_sale", _article.DeptCode));
                eleArticle.AppendChild(XmlUtils.AppendChildNode(xd, "code", _article.ArticleCode));
            }

            // The request is logged before sending, and the reply only after a send that passed
            // both checks.
            string data = xd.InnerXml;
            LogHelper.InfoCrm("GetDiscountCoupon", data);
            resXml = string.Empty;
            try
            {
                resXml = AppService.submitToServer(loginData.url, data, action);
                if (string.IsNullOrEmpty(resXml))
                {
                    msg = "访问CRM前置机失败！";
                    return false;//超时
                }

                if (resXml.CompareTo("访问异常") >= 0)
                {
                    msg = resXml;
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = "访问CRM前置机失败:" + ex.Message;
                LogHelper.InfoCrm("GetDiscountCoupon", msg);
                return false;
            }
            LogHelper.InfoCrm("GetDiscountCoupon", resXml);
            return true;
        }
        #endregion
        #region 8.验证是否存在发券规则，及判断是否可以使用代金券
        /// <summary>
        /// 消费资格验证
        /// </summary>
        public static bool QueryExistPreSale(
            out string msg,
            out bool cansale,
            string fdbh,
            string deptcode, string spcode, string vipid, string prom_id,
            string sktno)
        {
            DateTime dtStart = DateTime.Now;
            StringBuilder sbTime = new StringBuilder();

            // cansale defaults to false, so every failure path reports that the sale cannot
            // proceed.
            cansale = false;
            msg = "";
            try
            {
                CrmConfigData loginData;

                if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                {
                    if (!GetsessionId(sktno, out loginData, out msg, true, "-1"))
                        return false;
                }
                else
                {
                    if (!GetSessionId_IP(sktno, out loginData, out msg, true))
                        return false;
                }
                string resXml;
                bool res = DoQueryExistPreSale(ref msg, fdbh, deptcode, spcode, vipid, prom_id,
                    loginData, out resXml);
                // The first reply is logged here, before the timeout check. A retried reply is not
                // logged, and the helper logs neither request nor reply.
                LogHelper.InfoCrm("GetWaitCoupon", resXml);

                if (res) //再次判断会话过期，如果过期则重试
                {
                    // The timeout retry resends the same store, department, article, member and
                    // promotion values. The helper stamps a new sale_time on each build.
                    if (res && CheckIsSessionTimeout(resXml))
                    {
                        if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                        {
                            if (!GetsessionId(sktno, out loginData, out msg, false, "-1"))
                                return false;
                        }
                        else
                        {
                            if (!GetSessionId_IP(sktno, out loginData, out msg, false))
                                return false;
                        }
                        res = DoQueryExistPreSale(ref msg, fdbh, deptcode, spcode, vipid, prom_id,
                            loginData, out resXml);
                    }
                    XmlDocument xdres = new XmlDocument();
                    xdres.LoadXml(resXml);
                    XmlNode bfcrm_resp = xdres.DocumentElement;
                    string retSuccess = bfcrm_resp.Attributes["success"].Value;
                    if (retSuccess == "N")
                    {
                        msg = XmlUtils.GetChildNodeValue(bfcrm_resp, "message");
                        return false;
                    }
                    XmlNode child = bfcrm_resp.SelectSingleNode("/bfcrm_resp");
                    string can_grant_voucher = XmlUtils.GetChildNodeValue(bfcrm_resp, "can_grant_voucher", false);
                    string can_pay_voucher = XmlUtils.GetChildNodeValue(bfcrm_resp, "can_pay_voucher", false);

                    // cansale is true when either flag is exactly "Y"; a missing flag counts as
                    // no. The method returns true whenever the server reports success, so true
                    // with cansale false means the check ran and the answer was no.
                    if (can_grant_voucher == "Y" || can_pay_voucher == "Y")
                    {
                        cansale = true;
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                msg = "前置机中转失败:" + ex.Message;
                // Failures are logged under the GetWaitCoupon tag, the same tag used for the reply
                // log above.
                LogHelper.InfoCrm("GetWaitCoupon", msg);
                return false;
            }

        }

        private static bool DoQueryExistPreSale(ref string msg,
            string fdbh,
            string deptcode, string spcode, string vipid, string prom_id,
            CrmConfigData loginData, out string resXml)
        {
            string action = "0149";

            XmlDocument xd = new XmlDocument();
            XmlDeclaration xdecl = xd.CreateXmlDeclaration("1.0", "GBK", null);
            xd.AppendChild(xdecl);
            XmlElement eleRoot = xd.CreateElement("bfcrm_req");
            xd.AppendChild(eleRoot);
            eleRoot.SetAttribute("app", action);
            eleRoot.SetAttribute("sessionId", loginData.sessionId);
            eleRoot.SetAttribute("session_id", loginData.sessionId); //兼容升级后，sessionid属性名变小写的情况

            // store_code here is the caller's fdbh, not the store code from the session
            // configuration.
            eleRoot.AppendChild(XmlUtils.AppendChildNode(xd, "store_code", fdbh));
            eleRoot.AppendChild(XmlUtils.AppendChildNode(xd, "dept_code", deptcode));
            eleRoot.AppendChild(XmlUtils.AppendChildNode(xd, "article_code", spcode));
            // vip_id is omitted entirely when vipid is null or empty, rather than sent as an empty
            // element.
            if (!string.IsNullOrEmpty(vipid))
            {
                eleRoot.AppendChild(XmlUtils.AppendChildNode(xd, "vip_id", vipid));
            }
            // sale_time is this service's local clock at build time, formatted as yyyy-MM-dd
            // HH:mm:ss with a 24-hour clock.
            eleRoot.AppendChild(XmlUtils.AppendChildNode(xd, "sale_time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            eleRoot.AppendChild(XmlUtils.AppendChildNode(xd, "prom_id", prom_id));

            string data = xd.InnerXml;
            resXml = string.Empty;
            try
            {
                // The send follows the same empty-reply and marker checks as the other helpers.
                resXml = AppService.submitToServer(loginData.url, data, action);
                if (string.IsNullOrEmpty(resXml))
                {
                    msg = "访问CRM前置机失败！";
                    return false;//超时
                }

                if (resXml.CompareTo("访问异常") >= 0)
                {
                    msg = resXml;
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = "访问CRM前置机失败:" + ex.Message;
                LogHelper.InfoCrm("GetWaitCoupon", msg);
                return false;
            }
            return true;
        }
        #endregion
        #region 51.发送短信
        public static bool SendMessage(
            out string msg,
            string fdbh,
            string phone, string message, string sktno)
        {
            DateTime dtStart = DateTime.Now;
            StringBuilder sbTime = new StringBuilder();

            msg = "";

            try
            {
                CrmConfigData loginData;

                if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                {
                    if (!GetsessionId(sktno, out loginData, out msg, true, "-1"))
                        return false;
                }
                else
                {
                    if (!GetSessionId_IP(sktno, out loginData, out msg, true))
                        return false;
                }
                string resXml;
                bool res = DoSendMessage(ref msg, fdbh, sktno, phone, message,
                    loginData, out resXml);
                // The first reply is logged before the timeout check. A retried reply is not
                // logged.
                LogHelper.InfoCrm("SendMessage", resXml);

                if (res) //再次判断会话过期，如果过期则重试
                {
                    // Unlike the other methods, a failed retry returns false at once instead of
                    // going on to parse the reply.
                    if (CheckIsSessionTimeout(resXml))
                    {
                        if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                        {
                            if (!GetsessionId(sktno, out loginData, out msg, false, "-1"))
                                return false;
                        }
                        else
                        {
                            if (!GetSessionId_IP(sktno, out loginData, out msg, false))
                                return false;
                        }
                        res = DoSendMessage(ref msg, fdbh, sktno, phone, message,
                            loginData, out resXml);
                        if (!res)
                            return false;
                    }
                    XmlDocument xdres = new XmlDocument();
                    xdres.LoadXml(resXml);
                    XmlNode bfcrm_resp = xdres.DocumentElement;
                    string retSuccess = bfcrm_resp.Attributes["success"].Value;
                    // A reply whose success attribute is anything but "N" counts as sent. No other
                    // fields are read.
                    if (retSuccess == "N")
                    {
                        msg = XmlUtils.GetChildNodeValue(bfcrm_resp, "message");
                        return false;
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                msg = "前置机中转失败:" + ex.Message;
                // The catch covers an unparsable reply and a missing success attribute, reporting
                // the exception text as msg.
                LogHelper.InfoCrm("SendMessage", msg);
                return false;
            }
        }

        private static bool DoSendMessage(ref string msg,
            string fdbh,
            string sktno, string phone, string message,
            CrmConfigData loginData, out string resXml)
        {
            string action = "0156";

            XmlDocument xd = new XmlDocument();
            XmlDeclaration xdecl = xd.CreateXmlDeclaration("1.0", "GBK", null);
            xd.AppendChild(xdecl);
            XmlElement eleRoot = xd.CreateElement("bfcrm_req");
            xd.AppendChild(eleRoot);
            eleRoot.SetAttribute("app", action);
            eleRoot.SetAttribute("sessionId", loginData.sessionId);
            eleRoot.SetAttribute("session_id", loginData.sessionId); //兼容升级后，sessionid属性名变小写的情况

            // The store code comes from the session configuration and pos_id is the current sktno.
            // The phone number is sent in the user_id element.
            eleRoot.AppendChild(XmlUtils.AppendChildNode(xd, "store_code", loginData.storeCode));
            eleRoot.AppendChild(XmlUtils.AppendChildNode(xd, "pos_id", sktno));
            eleRoot.AppendChild(XmlUtils.AppendChildNode(xd, "user_id", phone));
            eleRoot.AppendChild(XmlUtils.AppendChildNode(xd, "message", message));

            string data = xd.InnerXml;
            resXml = string.Empty;
            try
            {
                // The send follows the same empty-reply and marker checks as the other helpers.
                // Neither the request nor the reply is logged on success.
                resXml = AppService.submitToServer(loginData.url, data, action);
                if (string.IsNullOrEmpty(resXml))
                {
                    msg = "访问CRM前置机失败！";
                    return false;//超时
                }

                if (resXml.CompareTo("访问异常") >= 0)
                {
                    msg = resXml;
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = "访问CRM前置机失败:" + ex.Message;
                LogHelper.InfoCrm("SendMessage", msg);
                return false;
            }
            return true;
        }
        #endregion
    }
}
