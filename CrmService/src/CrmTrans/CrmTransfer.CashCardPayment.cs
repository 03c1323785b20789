/*
 * Handles stored-value card payments, member coupon lookups, coded coupon lookups and member
 * article discounts by posting XML requests (declared as GBK) to a CRM front-end server. Every
 * public method except ConfirmTransCashCardPayment works the same way. It gets a session through
 * GetsessionId when the CRMMode app setting is "HTTP" and through GetSessionId_IP otherwise, then
 * has a private Do... builder post the request with AppService.submitToServer. If
 * CheckIsSessionTimeout recognizes the reply, it logs in again and sends the request once more.
 * The public method then reads the bfcrm_resp root: success="N" turns the message child into msg
 * and returns false, and any other value lets result fields flow into out parameters. Card payment
 * needs two calls in order: a prepare request returns server_transaction_id, and the caller passes
 * that id to ConfirmTransCashCardPayment.
 */
using BaseService.Common;
using CommonService;
using CommonService.CrmData;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Crypto;
using CrmService.Data;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using System.Xml;

namespace CrmService.CrmTrans
{
    public partial class CrmTransfer
    {
        /// <summary>储值卡消费预处理
        /// 
        /// </summary>
        /// <param name="msg">提示信息</param>
        /// <param name="transId">CRM预处理单据号</param>
        /// <param name="cent">CRM会员优惠</param>
        /// <param name="data">预处理时，需传入business_id 业务单据号,非 CrmHandCash时 传入 server_bill_id</param>
        /// <returns>是否成功</returns>
        public static bool PrepareTransCashCardPayment(out string msg, out int transId, out double cent, MoneyCardData data, string sktno)
        {
            DateTime beforDt = DateTime.Now;
            // Out values get defaults first so that every early return, including the catch,
            // leaves them defined; cent is not assigned anywhere else in this method, so callers
            // always get 0.
            msg = string.Empty;
            transId = 0;
            cent = 0;
            try
            {
                //从收款机获取会话编号
                CrmConfigData loginData;
                // Only the exact value "HTTP" selects GetsessionId; a missing or different CRMMode
                // setting falls through to GetSessionId_IP. This first login passes true, and the
                // re-login branch below passes false.
                if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                {
                    if (!GetsessionId(sktno,out loginData, out msg, true, "-1"))
                    {
                        // A failed login returns with whatever msg the login helper wrote; no
                        // request is sent.
                        return false;
                    }
                }
                else
                {
                    if (!GetSessionId_IP(sktno, out loginData, out msg, true))
                    {
                        return false;
                    }
                }
                string resXml;
                bool ret = false;
                // isIndepentCashCard picks the request form. The "2" builder identifies the sale
                // by store, POS number, BillId, cashier and account date; the other builder uses
                // the CRM-side ServerBillId. Both send app 0106 with the same card list.
                if (loginData.isIndepentCashCard)
                {
                    ret = DoPrepareTransCashCardPayment2(ref msg, sktno, data.BillId, data.Cashier, data.AccountDate, data.CashCards.ToArray(), loginData, out resXml);
                }
                else
                {
                    ret = DoPrepareTransCashCardPayment(ref msg, data.ServerBillId, data.CashCards.ToArray(), loginData, out resXml);
                }
                // The reply is logged even when the request step failed, so resXml can be empty or
                // error text at this point.
                LogHelper.InfoCrm("PrepareTransCashCardPayment", resXml);
                // A retry happens only when the post itself succeeded and the reply is a session
                // timeout. The request is rebuilt with the fresh loginData and sent exactly once
                // more; a second timeout is not retried.
                if (ret && CheckIsSessionTimeout(resXml))
                {
                    //重新登录crm
                    if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                    {
                        if (!GetsessionId(sktno,out loginData, out msg, false, "-1"))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!GetSessionId_IP(sktno, out loginData, out msg, false))
                        {
                            return false;
                        }
                    }
                    if (loginData.isIndepentCashCard)
                    {
                        ret = DoPrepareTransCashCardPayment2(ref msg, sktno, data.BillId, data.Cashier, data.AccountDate, data.CashCards.ToArray(), loginData, out resXml);
                    }
                    else
                    {
                        ret = DoPrepareTransCashCardPayment(ref msg, data.ServerBillId, data.CashCards.ToArray(), loginData, out resXml);
                    }
                }

                // Parsing is reached whatever ret is. After a failed request step, resXml is empty
                // or non-XML text, LoadXml throws, and the catch below supplies msg.
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(resXml);
                XmlNode root = xml.DocumentElement;
                // A missing success attribute throws a NullReferenceException into the catch. Only
                // the exact value "N" counts as a refusal; any other value goes on to read the
                // transaction id.
                string success = root.Attributes["success"].Value;
                if (success == "N")
                {
                    msg = root.GetChildNodeValue("message");
                    return false;
                }
                // The XPath is absolute, so it matches only under a bfcrm_resp root. A missing
                // node or non-integer text throws before assignment, so transId stays 0 and the
                // catch reports the error.
                XmlNode xnTransId = root.SelectSingleNode("/bfcrm_resp/server_transaction_id");
                transId = int.Parse(xnTransId.InnerText);
                return true;
            }
            catch (Exception ex)
            {
                // Every exception raised in this method or thrown out of the builders (XML load,
                // missing node, number parse) ends here as one message and a false result.
                msg = string.Format("前置机中转失败:{0}", ex.Message);
                LogHelper.InfoCrm("PrepareTransCashCardPayment", msg);
                return false;
            }
        }

        /// <summary>储值卡消费预处理
        /// 
        /// </summary>
        /// <param name="msg">提示信息</param>
        /// <param name="serverBillId">server_bill_id</param>
        /// <param name="payments">储值卡支付明细</param>
        /// <param name="loginData">CRM登录信息</param>
        /// <param name="resXml">CRM返回报文</param>
        /// <returns>是否成功</returns>
        private static bool DoPrepareTransCashCardPayment(ref string msg, int serverBillId, CashCardPayment[] payments, CrmConfigData loginData, out string resXml)
        {
            // Builds bfcrm_req with app 0106, the session id under both the sessionId and
            // session_id attribute names, a server_bill_id child, and one card element per
            // payment. It returns true for any reply that is not empty and not error text, and
            // leaves the success check to the caller.
            string app = "0106"; //储值卡消费预处理(传入server_bill_id)
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "GBK", null);
            xmlDoc.AppendChild(xmldecl);
            XmlElement root = xmlDoc.CreateElement("bfcrm_req");
            xmlDoc.AppendChild(root);
            root.SetAttribute("app", app);
            root.SetAttribute("sessionId", loginData.sessionId);
            root.SetAttribute("session_id", loginData.sessionId);

            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "server_bill_id", serverBillId.ToString()));

            XmlElement xnCards = xmlDoc.CreateElement("card_list");
            root.AppendChild(xnCards);

            // Each payment becomes <card member_id=CardId><amount>PayMoney</amount></card> in
            // array order; an empty payments array still sends an empty card_list.
            foreach (CashCardPayment pay in payments)
            {
                XmlElement xnCard = xmlDoc.CreateElement("card");
                xnCard.SetAttribute("member_id", pay.CardId.ToString());
                xnCard.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "amount", pay.PayMoney.ToString()));
                xnCards.AppendChild(xnCard);
            }
            // The InnerXml of an XmlDocument includes the declaration node, so the logged and
            // posted string begins with the GBK declaration.
            string postXml = xmlDoc.InnerXml;
            LogHelper.InfoCrm("PrepareTransCashCardPayment", postXml);

            // resXml is set before the try so that it is defined on every return path, including
            // the catch.
            resXml = string.Empty;
            try
            {
                // Card payment requests go to loginData.czkUrl; the coupon and discount requests
                // in this class use loginData.url.
                resXml = AppService.submitToServer(loginData.czkUrl, postXml, app, true);
                if (string.IsNullOrEmpty(resXml))
                {
                    msg = "访问CRM前置机失败！";
                    return false;
                }
                // String.CompareTo orders strings by culture rules, so this branch is taken for
                // any reply that sorts at or after the marker text, not only one equal to it. Such
                // a reply becomes msg as it stands.
                if (resXml.CompareTo("访问异常") >= 0)
                {
                    msg = resXml;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // A transport exception becomes msg and false here, so the caller skips the
                // session-timeout retry.
                msg = string.Format("访问CRM前置机失败:{0}", ex.Message);
                LogHelper.InfoCrm("PrepareTransCashCardPayment", msg);
                return false;
            }
            return true;
        }


        /// <summary>储值卡支付预处理
        /// 
        /// </summary>
        /// <param name="msg">提示信息</param>
        /// <param name="transId">CRM预处理单据号</param>
        /// <param name="cent">CRM会员优惠</param>
        /// <param name="billId">业务单据号</param>
        /// <param name="cashier">收银员工号</param>
        /// <param name="accountDate">营业日期</param>
        /// <param name="payments">卡号</param>
        /// <returns>是否成功</returns>
        public static bool PrepareTransCashCardPayment2(out string msg, out int transId, out double cent, int billId, string cashier, string accountDate, CashCardPayment[] payments, string sktno)
        {
            DateTime beforDt = DateTime.Now;
            // Follows the same flow as PrepareTransCashCardPayment, but always uses the
            // store/POS/bill-id request form whatever isIndepentCashCard holds, and takes its
            // fields as separate arguments instead of a MoneyCardData.
            msg = string.Empty;
            transId = 0;
            cent = 0;
            try
            {
                //从收款机获取会话编号
                CrmConfigData loginData;
                if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                {
                    if (!GetsessionId(sktno,out loginData, out msg, true, "-1"))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!GetSessionId_IP(sktno, out loginData, out msg, true))
                    {
                        return false;
                    }
                }
                string resXml;

                // The builder call sits outside its own try, so an unparseable accountDate throws
                // straight into this method's catch.
                bool ret = DoPrepareTransCashCardPayment2(ref msg, sktno, billId, cashier, accountDate, payments, loginData, out resXml);

                LogHelper.InfoCrm("PrepareTransCashCardPayment", resXml);

                // The retry condition works as in PrepareTransCashCardPayment: a successful post
                // whose reply is a session timeout triggers one re-login and one resend.
                if (ret && CheckIsSessionTimeout(resXml))
                {
                    //重新登录crm
                    if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                    {
                        if (!GetsessionId(sktno,out loginData, out msg, false, "-1"))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!GetSessionId_IP(sktno, out loginData, out msg, false))
                        {
                            return false;
                        }
                    }

                    ret = DoPrepareTransCashCardPayment2(ref msg, sktno, billId, cashier, accountDate, payments, loginData, out resXml);
                }

                XmlDocument xml = new XmlDocument();
                xml.LoadXml(resXml);
                XmlNode root = xml.DocumentElement;
                // A missing success attribute throws into the catch; only "N" is treated as a
                // refusal.
                string success = root.Attributes["success"].Value;
                if (success == "N")
                {
                    msg = root.GetChildNodeValue("message");
                    return false;
                }
                XmlNode xnTransId = root.SelectSingleNode("/bfcrm_resp/server_transaction_id");
                // server_transaction_id must parse as an int. That value is what
                // ConfirmTransCashCardPayment later needs as transId.
                transId = int.Parse(xnTransId.InnerText);
                return true;
            }
            catch (Exception ex)
            {
                msg = string.Format("前置机中转失败:{0}", ex.Message);
                LogHelper.InfoCrm("PrepareTransCashCardPayment", msg);
                return false;
            }
        }
        /// <summary>
        /// Sends app 0106 without any session attributes. The sale is identified by
        /// loginData.storeCode, the POS number sktno, billId, cashier and a normalized account
        /// date, followed by the same card_list as the server_bill_id form.
        /// </summary>
        private static bool DoPrepareTransCashCardPayment2(ref string msg, string sktno, int billId, string cashier, string accountDate, CashCardPayment[] payments, CrmConfigData loginData, out string resXml)
        {
            string app = "0106"; //储值卡消费预处理
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "GBK", null);
            xmlDoc.AppendChild(xmldecl);
            XmlElement root = xmlDoc.CreateElement("bfcrm_req");
            xmlDoc.AppendChild(root);
            root.SetAttribute("app", app);
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "store_code", loginData.storeCode));
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "pos_id", sktno));
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "bill_id", billId.ToString()));
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "cashier", cashier));
            // The format info makes "yyyy-MM-dd" the short date pattern used to parse accountDate,
            // and the value is written back in the same form, so a dashed year-month-day input
            // passes through unchanged. A null accountDate becomes DateTime.MinValue. Unparseable
            // text throws before the try, so the exception leaves this method.
            var dtFormatInfo = new System.Globalization.DateTimeFormatInfo { ShortDatePattern = "yyyy-MM-dd" };
            var dt = Convert.ToDateTime(accountDate, dtFormatInfo);
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "date_account", dt.ToString("yyyy-MM-dd")));

            XmlElement xnCards = xmlDoc.CreateElement("card_list");
            root.AppendChild(xnCards);

            // Card elements are built the same way as in the server_bill_id form: member_id from
            // CardId and an amount child from PayMoney.
            foreach (CashCardPayment pay in payments)
            {
                XmlElement xnCard = xmlDoc.CreateElement("card");
                xnCard.SetAttribute("member_id", pay.CardId.ToString());
                xnCard.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "amount", pay.PayMoney.ToString()));
                xnCards.AppendChild(xnCard);
            }
            string postXml = xmlDoc.InnerXml;
            LogHelper.InfoCrm("PrepareTransCashCardPayment", postXml);

            resXml = string.Empty;
            try
            {
                // The transport checks match DoPrepareTransCashCardPayment: an empty reply or an
                // error-text reply returns false with msg set, and the reply is otherwise handed
                // back unparsed.
                resXml = AppService.submitToServer(loginData.czkUrl, postXml, app, true);
                if (string.IsNullOrEmpty(resXml))
                {
                    msg = "访问CRM前置机失败！";
                    return false;
                }
                if (resXml.CompareTo("访问异常") >= 0)
                {
                    msg = resXml;
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = string.Format("访问CRM前置机失败:{0}", ex.Message);
                LogHelper.InfoCrm("PrepareTransCashCardPayment", msg);
                return false;
            }
            return true;
        }

        /// <summary>独立储值卡消费确认
        /// 
        /// </summary>
        /// <param name="msg">提示信息</param>
        /// <param name="transId">预处理返回的CRM预处理单据号</param>
        /// <param name="serverBillId">业务单据号</param>
        /// <param name="transMoney">现金交易额</param>
        /// <returns></returns>
        public static bool ConfirmTransCashCardPayment(out string msg, int transId, int serverBillId, double transMoney, string sktno)
        {
            // This is the second step after a prepare call. It sends app 0109 to czkUrl with
            // step=confirm, the transId from the prepare reply, and total_amount. Unlike the other
            // public methods it has no session-timeout check and no retry.
            msg = string.Empty;
            try
            {
                //从收款机获取会话编号
                CrmConfigData loginData;
                if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                {
                    if (!GetsessionId(sktno,out loginData, out msg, true, "-1"))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!GetSessionId_IP(sktno, out loginData, out msg, true))
                    {
                        return false;
                    }
                }
                string app = "0109"; //储值卡消费确认
                XmlDocument xmlDoc = new XmlDocument();
                XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "GBK", null);
                xmlDoc.AppendChild(xmldecl);
                XmlElement root = xmlDoc.CreateElement("bfcrm_req");
                xmlDoc.AppendChild(root);
                root.SetAttribute("app", app);
                root.SetAttribute("sessionId", loginData.sessionId);
                root.SetAttribute("session_id", loginData.sessionId);

                root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "step", "confirm"));
                root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "server_transaction_id", transId.ToString()));
                // double.ToString() formats with the current culture, so the decimal separator in
                // total_amount follows the host's settings.
                root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "total_amount", transMoney.ToString()));
                string postXml = xmlDoc.InnerXml;
                LogHelper.InfoCrm("ConfirmTransCashCardPayment", postXml);

                string resXml = string.Empty;
                // This inner try handles transport failures, worded 访问CRM前置机失败. Parsing failures
                // further down reach the outer catch and are worded 前置机中转失败.
                try
                {
                    resXml = AppService.submitToServer(loginData.czkUrl, postXml, app, true);
                    if (string.IsNullOrEmpty(resXml))
                    {
                        msg = "访问CRM前置机失败！";
                        return false;
                    }
                    if (resXml.CompareTo("访问异常") >= 0)
                    {
                        msg = resXml;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    msg = string.Format("访问CRM前置机失败:{0}", ex.Message);
                    LogHelper.InfoCrm("ConfirmTransCashCardPayment", msg);
                    return false;
                }
                // The reply is logged before parsing so that a malformed reply is still recorded.
                LogHelper.InfoCrm("ConfirmTransCashCardPayment", resXml);
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(resXml);
                XmlNode rootNode = xml.DocumentElement;
                // A missing success attribute throws into the outer catch; only "N" fails the
                // call, and any other value counts as confirmed.
                string success = rootNode.Attributes["success"].Value;
                if (success == "N")
                {
                    msg = rootNode.GetChildNodeValue("message");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = string.Format("前置机中转失败:{0}", ex.Message);
                LogHelper.InfoCrm("ConfirmTransCashCardPayment", msg);
                return false;
            }
        }
        public static bool GetVipCouponToPay(out string msg, out int vipId, out string vipCode, out Coupon[] coupons, out CouponPayLimit[] payLimits,out string payableAllAmount, int condType, string condValue, string cardCodeToCheck, string verifyCode, int serverBillId, string sktno)
        {
            DateTime beforDt = DateTime.Now;
            StringBuilder sbLog = new StringBuilder();
            // On failure coupons and payLimits stay null; on success they are always arrays, which
            // may be empty.
            msg = string.Empty;
            vipId = 0;
            vipCode = string.Empty;
            coupons = null;
            payLimits = null;
            payableAllAmount = string.Empty;
            try
            {
                //从收款机获取会话编号
                CrmConfigData loginData;
                if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                {
                    if (!GetsessionId(sktno,out loginData, out msg, true, "-1"))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!GetSessionId_IP(sktno, out loginData, out msg, true))
                    {
                        return false;
                    }
                }
                string resXml;
                // condType is passed in the builder's flag position; the builder may rewrite both
                // the flag and condValue before sending.
                bool ret = DoGetVipCouponToPay(ref msg, condValue, verifyCode, serverBillId, condType, loginData, out resXml);
                // Unlike the payment methods, a failed first request returns false at once with
                // the builder's msg and never reaches the parser.
                if (ret)
                {
                    // After a timeout, the one resend's result is not checked here. A bad second
                    // reply fails in LoadXml or in the success check below.
                    if (ret && CheckIsSessionTimeout(resXml))
                    {
                        //重新登录crm
                        if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                        {
                            if (!GetsessionId(sktno,out loginData, out msg, false, "-1"))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            if (!GetSessionId_IP(sktno, out loginData, out msg, false))
                            {
                                return false;
                            }
                        }

                        ret = DoGetVipCouponToPay(ref msg, condValue, verifyCode, serverBillId, condType, loginData, out resXml);
                    }

                    XmlDocument xml = new XmlDocument();
                    xml.LoadXml(resXml);
                    XmlNode root = xml.DocumentElement;
                    string success = root.Attributes["success"].Value;
                    if (success == "N")
                    {
                        msg = root.GetChildNodeValue("message");
                        return false;
                    }

                    //获取会员券列表
                    XmlNode xnBfcrm = root.SelectSingleNode("/bfcrm_resp");
                    // Only direct children of bfcrm_resp are examined, matched by element name.
                    // Unknown names are ignored, a repeated member_id or member_code overwrites
                    // the earlier value, and repeated voucher lists keep appending.
                    XmlNodeList xnList = xnBfcrm.ChildNodes;
                    List<Coupon> listCoupon = new List<Coupon>();
                    List<CouponPayLimit> listLimit = new List<CouponPayLimit>();
                    foreach (XmlNode xn in xnList)
                    {
                        if (xn.Name.Equals("member_id"))
                            vipId = int.Parse(xn.InnerXml);
                        if (xn.Name.Equals("member_code"))
                            vipCode = xn.InnerXml;
                        if (xn.Name.Equals("payable_all_member"))
                        {
                            payableAllAmount = xn.InnerXml;
                        }
                        if (xn.Name.Equals("voucher_list"))
                        {

                            XmlNodeList cpList = xn.ChildNodes;
                            foreach (XmlNode cpNode in cpList)
                            {
                                // Each child of voucher_list becomes a Coupon whose type comes
                                // from the id attribute and whose name and balance come from child
                                // elements; validDate is always set empty here. A child without an
                                // id attribute throws.
                                Coupon coupon = new Coupon();
                                coupon.couponType = int.Parse(cpNode.Attributes["id"].Value);
                                coupon.couponTypeName = cpNode.GetChildNodeValue("name");
                                coupon.balance = cpNode.GetChildNodeValueDouble("balance");
                                coupon.validDate = string.Empty;
                                listCoupon.Add(coupon);
                            }
                        }
                        if (xn.Name.Equals("payable_voucher_list"))
                        {
                            XmlNodeList cpList = xn.ChildNodes;
                            foreach (XmlNode cpNode in cpList)
                            {
                                // Each payable_voucher_list child becomes a CouponPayLimit keyed
                                // by the same id attribute, so callers can match limits to coupons
                                // by couponType.
                                CouponPayLimit limit = new CouponPayLimit();
                                limit.couponType = int.Parse(cpNode.Attributes["id"].Value);
                                limit.couponName = cpNode.GetChildNodeValue("name");
                                limit.limitMoney = cpNode.GetChildNodeValue("payable", true);
                                listLimit.Add(limit);
                            }
                        }

                    }
                    // Arrays are produced only after the whole reply has been walked, so a parse
                    // error part-way through leaves both outputs null.
                    coupons = listCoupon.ToArray();
                    payLimits = listLimit.ToArray();
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                msg = string.Format("前置机中转失败:{0}", ex.Message);
                LogHelper.InfoCrm("GetVipCouponToPay", msg);
                return false;
            }
        }

        /// <summary>
        /// 获取会员可用券
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="condValue"></param>
        /// <param name="verifyCode"></param>
        /// <param name="serverBillId"></param>
        /// <param name="flag"></param>
        /// <param name="loginData"></param>
        /// <param name="resXml"></param>
        /// <returns></returns>
        private static bool DoGetVipCouponToPay(ref string msg, string condValue, string verifyCode, int serverBillId, int flag, CrmConfigData loginData, out string resXml)
        { 
            // Builds app 0107, which goes to loginData.url rather than czkUrl. Before building,
            // condValue may be replaced by a decoded card value.
            string app = "0107"; //会员券替代
            // The project code decides whether the decoding branch below runs; a null or empty
            // code skips it.
            var projectCode = BaseService.Common.VELLAVANProc.GetProjectCode("", "105");
            // This only applies to the pelmeno project code. A 64-character condValue is treated
            // as an encrypted QR payload: it is decrypted and split on commas, the first field
            // replaces condValue, and the condition type is forced to 2.
            if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.pelmeno.ToString()))
            {
                string strKEY = "PLACEHOLDER_KEY1";
                // Only values of exactly 64 characters are decoded; shorter or longer values, such
                // as plain card numbers, are sent unchanged.
                if (!string.IsNullOrEmpty(condValue) && condValue.Length == 64)
                {
                    string decrypted = EncryptUtils.DesEncryptCrmEwm(strKEY, condValue);
                    // The decoded text needs at least one comma. Without one, arr[1] throws
                    // IndexOutOfRangeException before the try, and the exception reaches
                    // GetVipCouponToPay's catch.
                    string[] arr = decrypted.Split(',');
                    string cardValue = arr[0];
                    string extraValue = arr[1];
                    flag = 2;
                    condValue = cardValue;
                }
            }
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "GBK", null);
            xmlDoc.AppendChild(xmldecl);
            XmlElement root = xmlDoc.CreateElement("bfcrm_req");
            xmlDoc.AppendChild(root);
            root.SetAttribute("app", app);
            root.SetAttribute("sessionId", loginData.sessionId);
            root.SetAttribute("session_id", loginData.sessionId);
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "verify_code", verifyCode));
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "server_bill_id", serverBillId.ToString()));
            // time_shopping is the local clock at the moment the request is built, formatted with
            // dashes and a 24-hour time.
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "time_shopping", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            // Requests the payable_all_member field, which GetVipCouponToPay reads into
            // payableAllAmount.
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "get_payable_all_member", "Y"));

            // Only an isUseCondType of exactly "1" selects the cond_type/cond_value element names;
            // anything else, including null, sends the same two values as track_data and flag. For
            // example, flag 2 and value V become cond_type=2, cond_value=V in the first form and
            // track_data=V, flag=2 in the second.
            if (!string.IsNullOrEmpty(loginData.isUseCondType) && loginData.isUseCondType == "1")
            {
                root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "cond_type", flag.ToString()));
                root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "cond_value", condValue));
            }
            else
            {
                root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "track_data", condValue));
                root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "flag", flag.ToString()));
            }

            string postXml = xmlDoc.InnerXml;
            LogHelper.InfoCrm("GetVipCouponToPay", postXml);

            resXml = string.Empty;
            try
            {
                resXml = AppService.submitToServer(loginData.url, postXml, app, true);
                if (string.IsNullOrEmpty(resXml))
                {
                    msg = "访问CRM前置机失败！";
                    return false;
                }
                if (resXml.CompareTo("访问异常") >= 0)
                {
                    msg = resXml;
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = string.Format("访问CRM前置机失败:{0}", ex.Message);
                LogHelper.InfoCrm("GetVipCouponToPay", msg);
                return false;
            }
            // This builder logs the reply only after the transport checks pass; the failure paths
            // log msg instead.
            LogHelper.InfoCrm("GetVipCouponToPay", resXml);
            return true;
        }

        /// <summary>获取优惠折扣
        /// 1.大连用于计算商品优惠
        /// 2.河北用于 非会员优惠的折扣 计算
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="discs"></param>
        /// <param name="vipId"></param>
        /// <param name="vipType"></param>
        /// <param name="articles"></param>
        /// <param name="sktno"></param>
        /// <returns></returns>
        public static bool GetArticleVipDisc(out string msg, out ArticleVipDisc[] discs, int vipId, int vipType, DeptArticleCode[] articles, string sktno)
        {
            DateTime beforDt = DateTime.Now;
            // discs stays null on every failure path, including a parse error part-way through the
            // article list.
            msg = string.Empty;
            discs = null;
            try
            {
                //从收款机获取会话编号
                CrmConfigData loginData;
                if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                {
                    if (!GetsessionId(sktno, out loginData, out msg, true, "-1"))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!GetSessionId_IP(sktno, out loginData, out msg, true))
                    {
                        return false;
                    }
                }
                string resXml;
                bool ret = DoGetArticleVipDisc(ref msg, vipId, vipType, articles, loginData, out resXml);
                // The retry rule matches the other lookups: one re-login and one resend when a
                // successful post returns a session timeout.
                if (ret && CheckIsSessionTimeout(resXml))
                {
                    //重新登录crm
                    if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                    {
                        if (!GetsessionId(sktno, out loginData, out msg, false, "-1"))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!GetSessionId_IP(sktno, out loginData, out msg, false))
                        {
                            return false;
                        }
                    }

                    ret = DoGetArticleVipDisc(ref msg, vipId, vipType, articles, loginData, out resXml);
                }
                // Logged after any retry, so only the final reply is recorded here.
                LogHelper.InfoCrm("GetArticleVipDisc", resXml);

                XmlDocument xml = new XmlDocument();
                xml.LoadXml(resXml);
                XmlNode root = xml.DocumentElement;
                // A missing success attribute throws into the catch; only "N" is treated as a
                // refusal.
                string success = root.Attributes["success"].Value;
                LogHelper.InfoCrm("success:", success);
                if (success == "N")
                {
                    msg = root.GetChildNodeValue("message");
                    return false;
                }

                //获取商品折扣列表
                List<ArticleVipDisc> listDisc = new List<ArticleVipDisc>();
                // If article_list is missing, xnList is null, the foreach throws a
                // NullReferenceException, and the catch returns false.
                XmlNode xnList = root.SelectSingleNode(@"/bfcrm_resp/article_list");
                // Enumerating an XmlNode visits its child nodes, so each element under
                // article_list yields one ArticleVipDisc, in reply order.
                foreach (XmlNode xn in xnList)
                {
                    ArticleVipDisc disc = new ArticleVipDisc();
                    // inx echoes the GoodInx sent in the request, which lets the caller map each
                    // discount back to its sale line.
                    disc.GoodInx = int.Parse(xn.Attributes["inx"].Value.ToString());
                    // rate_discount and zkjd go straight into double.Parse and int.Parse. Text
                    // that does not parse throws and fails the whole call; double.Parse also
                    // follows the current culture's decimal separator.
                    disc.DiscRate = double.Parse(xn.GetChildNodeValue("rate_discount"));
                    disc.PrecisionType = int.Parse(xn.GetChildNodeValue("zkjd"));
                    disc.DiscBillId = int.Parse(xn.GetChildNodeValue("discount_bill_id", true));
                    disc.MultiDiscRate = double.Parse(xn.GetChildNodeValue("rate_discount_multiply", true));
                    listDisc.Add(disc);
                }
                discs = listDisc.ToArray();
                return true;
            }
            catch (Exception ex)
            {
                msg = string.Format("前置机中转失败:{0}", ex.Message);
                LogHelper.InfoCrm("GetArticleVipDisc", msg);
                return false;
            }
        }
        private static bool DoGetArticleVipDisc(ref string msg, int vipId, int vipType, DeptArticleCode[] articles, CrmConfigData loginData, out string resXml)
        {
            // Builds app 0102 with the member id and type, the current time, and one article per
            // requested sale line, and posts it to loginData.url.
            string app = "0102"; //获取会员商品折扣
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "GBK", null);
            xmlDoc.AppendChild(xmldecl);
            XmlElement root = xmlDoc.CreateElement("bfcrm_req");
            xmlDoc.AppendChild(root);
            root.SetAttribute("app", app);
            root.SetAttribute("sessionId", loginData.sessionId);
            root.SetAttribute("session_id", loginData.sessionId);
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "member_id", vipId.ToString()));
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "member_type", vipType.ToString()));
            // This timestamp uses dots between the date parts, unlike the dashed formats in the
            // other requests.
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "datetime", DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss")));
            XmlElement xnArticles = xmlDoc.CreateElement("article_list");
            root.AppendChild(xnArticles);
            var n = 0;
            // Each article carries its GoodInx as the inx attribute plus its sale department and
            // article code; an empty array sends an empty article_list.
            foreach (DeptArticleCode good in articles)
            {
                XmlElement xnArticle = xmlDoc.CreateElement("article");
                xnArticle.SetAttribute("inx", good.GoodInx.ToString());
                xnArticles.AppendChild(xnArticle);
                xnArticle.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "dept_sale", good.DeptCode));
                xnArticle.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "code", good.ArticleCode));
                n++;
            }
            string postXml = xmlDoc.InnerXml;
            LogHelper.InfoCrm("GetArticleVipDisc", postXml);

            resXml = string.Empty;
            try
            {
                // The transport checks match the other builders: an empty or error-text reply
                // returns false with msg set.
                resXml = AppService.submitToServer(loginData.url, postXml, app, true);
                if (string.IsNullOrEmpty(resXml))
                {
                    msg = "访问CRM前置机失败！";
                    return false;
                }
                if (resXml.CompareTo("访问异常") >= 0)
                {
                    msg = resXml;
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = string.Format("访问CRM前置机失败:{0}", ex.Message);
                LogHelper.InfoCrm("GetArticleVipDisc", msg);
                return false;
            }
            return true;
        }
        
        /// <summary>获取编码券
        /// 
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="payableAllAmount"></param>
        /// <param name="coupon"></param>
        /// <param name="couponCode"></param>
        /// <param name="serverBillId"></param>
        /// <param name="flag"></param>
        /// <param name="couponMoney"></param>
        /// <param name="sktno"></param>
        /// <returns></returns>
        public static bool GetCodedCoupon(out string msg, out string payableAllAmount, out CodeCoupon coupon, string couponCode, int serverBillId, int flag, string couponMoney, string sktno)
        {
            DateTime beforDt = DateTime.Now;
            // coupon stays null and payableAllAmount stays empty on every failure path.
            msg = string.Empty;
            coupon = null;
            payableAllAmount = string.Empty;
            try
            {
                //从收款机获取会话编号
                CrmConfigData loginData;
                if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                {
                    if (!GetsessionId(sktno, out loginData, out msg, true, "-1"))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!GetSessionId_IP(sktno, out loginData, out msg, true))
                    {
                        return false;
                    }
                }

                string resXml;
                // The builder gets the coupon code, serverBillId, flag and couponMoney as given;
                // this method only handles login, retry and reply parsing.
                bool ret = DoGetCodedCoupon(ref msg, couponCode, serverBillId, flag, couponMoney, loginData, out resXml);
                if (ret && CheckIsSessionTimeout(resXml))
                {
                    //重新登录crm
                    if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                    {
                        if (!GetsessionId(sktno, out loginData, out msg, false, "-1"))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!GetSessionId_IP(sktno, out loginData, out msg, false))
                        {
                            return false;
                        }
                    }

                    ret = DoGetCodedCoupon(ref msg, couponCode, serverBillId, flag, couponMoney, loginData, out resXml);
                }

                // Unlike GetArticleVipDisc, the final ret is checked here. A failed first request
                // or failed resend returns false with the builder's msg, logged under
                // GetCodedCoupon_else.
                if (ret)
                {
                    LogHelper.InfoCrm("GetCodedCoupon", resXml);
                    XmlDocument xml = new XmlDocument();
                    xml.LoadXml(resXml);
                    XmlNode root = xml.DocumentElement;
                    string success = root.Attributes["success"].Value;
                    LogHelper.InfoCrm(" GetCodedCoupon请求标志success:", success);
                    if (success == "N")
                    {
                        msg = root.GetChildNodeValue("message");
                        return false;
                    }
                    // The CodeCoupon is created before its fields are read, so a success reply
                    // with no child elements still returns true, with a default coupon and an
                    // empty payableAllAmount.
                    coupon = new CodeCoupon();
                    XmlNode xnBfcrm = root.SelectSingleNode("/bfcrm_resp");
                    if (xnBfcrm.ChildNodes.Count > 0)
                    {
                        // Every field is read by name from the direct children of bfcrm_resp.
                        // voucher_id fills couponType, and member_id gives the member the coupon
                        // belongs to.
                        coupon.couponType = xnBfcrm.GetChildNodeValueInt("voucher_id");
                        coupon.codeCouponId = xnBfcrm.GetChildNodeValueInt("code_coupon_id");
                        coupon.couponCode = xnBfcrm.GetChildNodeValue("coupon_code");
                        coupon.codeCouponName = xnBfcrm.GetChildNodeValue("code_coupon_name");
                        coupon.validDate = xnBfcrm.GetChildNodeValue("valid_date");
                        coupon.balance = xnBfcrm.GetChildNodeValue("balance", true);
                        coupon.limitMoney = xnBfcrm.GetChildNodeValue("payable", true);
                        coupon.limitNumber = xnBfcrm.GetChildNodeValueInt("limit_number");
                        coupon.vipId = xnBfcrm.GetChildNodeValueInt("member_id");
                        payableAllAmount = xnBfcrm.GetChildNodeValue("payable_all_member");

                    }
                }
                else
                {
                    LogHelper.InfoCrm("GetCodedCoupon_else", msg);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions from XML loading or field reads end here; coupon may already hold a
                // partly filled object when the throw happens after it was created.
                msg = string.Format("前置机中转失败:{0}", ex.Message);
                LogHelper.InfoCrm("GetCodedCoupon", msg);
                return false;
            }
        }
    }
}
