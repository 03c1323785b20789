/*
 * Relays coupon queries, coupon-payment steps and a few cancellations to a CRM front-end server as
 * XML requests with a bfcrm_req root and a GBK declaration. Each public method first gets a
 * CrmConfigData session. It uses GetsessionId when the CRMMode app setting is exactly HTTP and
 * GetSessionId_IP otherwise, then builds the request, posts it with AppService.submitToServer and
 * reads a bfcrm_resp reply. In that reply, a success attribute of N marks failure, with the text
 * in message. The query and cancel methods check for an expired session with
 * CheckIsSessionTimeout, fetch a new session and resend once. A coupon payment runs as
 * PrepareTransCouponPayment, which reads a server_transaction_id into transId, and
 * ConfirmTransCouponPayment or CancelTransCouponPayment then send a transId back as
 * server_transaction_id; each public method catches its own exceptions and reports through its
 * bool result and msg.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.Linq;
using CommonService;
using CommonService.CrmData;
using CommonService.PubData;
using CommonService.Utils;
using CommonService.Utils.Common;
using System.Configuration;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace CrmService.CrmTrans
{
    public partial class CrmTransfer
    {
        #region 优惠券

        /// <summary>
        /// 查询会员优惠券数量
        /// </summary>
        public static bool GetVipCouponCount(out string msg, out int vipId, out string vipCode, out double vipCent,
            out System.Collections.Generic.List<Coupon> couponList, out List<Coupon> invalid_couponList,
            out List<Coupon> used_couponList, int condType, string condValue, string sktno)
        {
            DateTime dt = DateTime.Now;
            StringBuilder log = new StringBuilder();

            // Every out value is assigned up front, so each early return leaves defined results:
            // zero, an empty string or null lists.
            msg = string.Empty;
            vipId = 0;
            vipCode = string.Empty;
            vipCent = 0;
            couponList = null;
            invalid_couponList = null;
            used_couponList = null;
            try
            {
                CrmConfigData loginData;
                // This is an exact, case-sensitive string comparison; a missing CRMMode key gives
                // null and selects the IP path.
                if (System.Configuration.ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                {
                    // A failed lookup returns at once, with msg as the lookup method left it and
                    // the other outputs at their defaults.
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

                string strResXml;
                // DoGetVipCouponCount only sends and checks transport status; it returns the raw
                // reply through strResXml and sets msg itself when it fails, in which case nothing
                // is parsed and the method falls through to return false.
                bool isSucc = DoGetVipCouponCount(ref msg, condValue, condType, loginData, out strResXml);
                if (isSucc)
                {
                    // isSucc is already true inside this block, so only the timeout test decides.
                    // On timeout the session is fetched again, passing false where the first
                    // lookup passed true, and the request is resent once with the new loginData.
                    if (isSucc && CheckIsSessionTimeout(strResXml))
                    {
                        if (System.Configuration.ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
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
                        // The resend's isSucc is not checked again, and the reply is not tested
                        // for timeout a second time. If this send fails with an exception or an
                        // empty reply, strResXml is empty, LoadXml throws, and the outer catch
                        // reports it.
                        isSucc = DoGetVipCouponCount(ref msg, condValue, condType, loginData, out strResXml);
                    }
                    #region 解析返回数据
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    doc.LoadXml(strResXml);
                    XmlNode rootNode = doc.DocumentElement;
                    // A root element without a success attribute makes this throw, which ends in
                    // the outer catch. Only the exact value N counts as failure; any other value
                    // goes on to parsing.
                    string str_success = rootNode.Attributes["success"].Value;
                    if (str_success == "N")
                    {
                        msg = XmlUtils.GetChildNodeValue(rootNode, "message");
                        return false;
                    }
                    // The absolute path /bfcrm_resp matches only when the root element has that
                    // name; otherwise the result is null and reading ChildNodes throws into the
                    // catch.
                    XmlNode node_bfcrm_resp = rootNode.SelectSingleNode("/bfcrm_resp");
                    XmlNodeList nodes = node_bfcrm_resp.ChildNodes;
                    foreach (XmlNode node in nodes)
                    {
                        // Children are matched by name, so their order does not matter and unknown
                        // elements are skipped; a repeated element overwrites the earlier value.
                        // int.Parse and double.Parse use the current culture and throw on
                        // malformed text, which aborts the parse but leaves fields already read in
                        // the out parameters.
                        if (node.Name.Equals("member_id"))
                            vipId = int.Parse(node.InnerXml);
                        if (node.Name.Equals("member_code"))
                            vipCode = node.InnerXml;
                        if (node.Name.Equals("valid_cent"))
                            vipCent = double.Parse(node.InnerXml);
                        // couponList stays null when the reply has no coupons element and becomes
                        // an empty list when the element has no children, so a caller has to
                        // handle both. A second coupons element would replace the list built from
                        // the first.
                        if (node.Name.Equals("coupons"))
                        {
                            couponList = new System.Collections.Generic.List<Coupon>();
                            XmlNodeList nodesCoupon = node.ChildNodes;
                            foreach (XmlNode nodeCoupon in nodesCoupon)
                            {//优惠券类型、名称及数量
                                Coupon coupon = new Coupon();
                                // A missing id or valid_date attribute makes Attributes return
                                // null and throws, abandoning the whole reply rather than skipping
                                // one coupon.
                                coupon.couponType = int.Parse(nodeCoupon.Attributes["id"].Value);
                                coupon.couponTypeName = XmlUtils.GetChildNodeValue(nodeCoupon, "name");
                                coupon.balance = XmlUtils.GetChildNodeValueDouble(nodeCoupon, "balance");
                                coupon.validDate = nodeCoupon.Attributes["valid_date"].Value;
                                couponList.Add(coupon);
                            }
                        }
                        // invalid_coupons and used_coupons use the same per-coupon layout, each
                        // filling its own list with the same null versus empty behaviour.
                        if (node.Name.Equals("invalid_coupons"))
                        {
                            invalid_couponList = new System.Collections.Generic.List<Coupon>();
                            XmlNodeList nodesCoupon = node.ChildNodes;
                            foreach (XmlNode nodeCoupon in nodesCoupon)
                            {//优惠券类型、名称及数量
                                Coupon coupon = new Coupon();
                                coupon.couponType = int.Parse(nodeCoupon.Attributes["id"].Value);
                                coupon.couponTypeName = XmlUtils.GetChildNodeValue(nodeCoupon, "name");
                                coupon.balance = XmlUtils.GetChildNodeValueDouble(nodeCoupon, "balance");
                                coupon.validDate = nodeCoupon.Attributes["valid_date"].Value;
                                invalid_couponList.Add(coupon);
                            }
                        }
                        if (node.Name.Equals("used_coupons"))
                        {
                            used_couponList = new System.Collections.Generic.List<Coupon>();
                            XmlNodeList nodesCoupon = node.ChildNodes;
                            foreach (XmlNode nodeCoupon in nodesCoupon)
                            {//优惠券类型、名称及数量
                                Coupon coupon = new Coupon();
                                coupon.couponType = int.Parse(nodeCoupon.Attributes["id"].Value);
                                coupon.couponTypeName = XmlUtils.GetChildNodeValue(nodeCoupon, "name");
                                coupon.balance = XmlUtils.GetChildNodeValueDouble(nodeCoupon, "balance");
                                coupon.validDate = nodeCoupon.Attributes["valid_date"].Value;
                                used_couponList.Add(coupon);
                            }
                        }
                    }
                    #endregion
                    // Reaching this point means the reply was not marked N; any output the reply
                    // did not contain keeps its initial default.
                    return true;
                }

                // Reached only when the first DoGetVipCouponCount call failed; msg then holds the
                // text that call set.
                return false;
            }
            catch (Exception ex)
            {
                // Any exception from session lookup, XML parsing or number conversion lands here;
                // msg is overwritten with the relay-failure text and logged under the method name.
                msg = "前置机中转失败:" + ex.Message;
                LogHelper.InfoCrm("GetVipCouponCount", msg);
                return false;
            }
        }

        /// <summary>
        /// Builds and sends the coupon-count request and reports only transport status. It returns
        /// true when a non-empty reply arrived that does not compare at or after the error marker,
        /// and leaves parsing and the timeout check to the caller.
        /// </summary>
        private static bool DoGetVipCouponCount(ref string msg, string condValue, int condType,
            CrmConfigData loginData, out string resXml)
        {
            // The same variable feeds both the app attribute and the submitToServer argument, so
            // the two cannot differ.
            string app = "0401";
            #region 打包数据

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            System.Xml.XmlDeclaration xmldecl;
            // The declaration only names GBK; doc.InnerXml below is a string, so the actual byte
            // encoding is decided inside submitToServer.
            xmldecl = doc.CreateXmlDeclaration("1.0", "GBK", null);
            doc.AppendChild(xmldecl);
            XmlElement bfcrm_req = doc.CreateElement("bfcrm_req");
            doc.AppendChild(bfcrm_req);
            bfcrm_req.SetAttribute("app", app);
            // The session id goes into both attribute spellings, sessionId and session_id, with
            // the same value.
            bfcrm_req.SetAttribute("sessionId", loginData.sessionId);
            bfcrm_req.SetAttribute("session_id", loginData.sessionId);

            // condValue and condType are passed through unchanged, condType as decimal text (2
            // becomes "2"), and store_code comes from the session data rather than from the
            // caller.
            bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "cond_value", condValue));
            bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "cond_type", condType.ToString()));
            bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "store_code", loginData.storeCode));

            #endregion
            // InnerXml includes the XML declaration, so the sent string begins with the version
            // 1.0, GBK declaration before bfcrm_req.
            string inputXml = doc.InnerXml;
            // resXml is cleared before the call so that it has a defined value, empty, when
            // submitToServer throws.
            resXml = string.Empty;
            #region 访问CRM前置机
            try
            {
                resXml = AppService.submitToServer(loginData.url, inputXml, app, true);
                // A null or empty reply counts as a failed relay.
                if (string.IsNullOrEmpty(resXml))
                {
                    msg = "访问CRM前置机失败！";
                    return false;
                }
                // CompareTo is a culture-sensitive ordering comparison, not an equality or prefix
                // test. Any reply that sorts at or after the marker text is treated as an error,
                // becomes msg, and is still handed back in resXml.
                if (resXml.CompareTo("访问异常") >= 0)
                {
                    msg = resXml;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Transport exceptions are turned into false plus msg here, and resXml stays
                // empty.
                msg = "访问CRM前置机失败:" + ex.Message;
                LogHelper.InfoCrm("DoGetVipCouponCount", msg);
                return false;
            }
            #endregion
            return true;
        }

        /// <summary>
        /// 计算实收金额，已消费金额可以发优惠劵
        /// </summary>
        public static bool GetWaitCoupon(out string msg, out int vipId, out string vipCode,
            out SaleMoneyLeftWhenPromCalc[] leftSaleMoneys, int condType, string condValue,
            string cardCodeToCheck, string verifyCode, bool requireValidDate, string sktno)
        {
            DateTime dt = DateTime.Now;
            StringBuilder log = new StringBuilder();

            // leftSaleMoneys stays null unless the reply contains an
            // amount_list_waiting_grant_voucher element.
            msg = string.Empty;
            vipId = 0;
            vipCode = string.Empty;
            leftSaleMoneys = null;
            try
            {
                CrmConfigData loginData;
                if (System.Configuration.ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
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

                string strResXml;
                // DoGetWaitCoupon sends condValue as track_data and condType as flag, together
                // with verifyCode and the Y/N form of requireValidDate.
                bool isSucc = DoGetWaitCoupon(ref msg, condValue, verifyCode, requireValidDate, condType,
                    loginData, out strResXml);
                // The raw reply is logged before isSucc is checked, so an empty string is logged when
                // the call failed.
                LogHelper.InfoCrm("GetWaitCoupon", strResXml);

                if (isSucc)
                {
                    // The timeout handling matches GetVipCouponCount: one session refresh passing
                    // false and one resend. Only the first reply is written to the log by the call
                    // above, not the resent one.
                    if (isSucc && CheckIsSessionTimeout(strResXml))
                    {
                        if (System.Configuration.ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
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
                        isSucc = DoGetWaitCoupon(ref msg, condValue, verifyCode, requireValidDate, condType,
                        loginData, out strResXml);
                    }
                    #region 解析返回数据
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    // Only the reply from the last send is parsed; a failed resend leaves empty or
                    // error text that makes LoadXml throw into the catch.
                    doc.LoadXml(strResXml);
                    XmlNode rootNode = doc.DocumentElement;
                    string str_success = rootNode.Attributes["success"].Value;
                    if (str_success == "N")
                    {
                        msg = XmlUtils.GetChildNodeValue(rootNode, "message");
                        return false;
                    }
                    XmlNode node_bfcrm_resp = rootNode.SelectSingleNode("/bfcrm_resp");
                    XmlNodeList nodes = node_bfcrm_resp.ChildNodes;
                    foreach (XmlNode node in nodes)
                    {
                        if (node.Name.Equals("member_id"))
                            vipId = int.Parse(node.InnerXml);
                        if (node.Name.Equals("member_code"))
                            vipCode = node.InnerXml;
                        // Each child of this element becomes one SaleMoneyLeftWhenPromCalc holding
                        // the accumulation type, voucher, promotion, rule and amount exactly as
                        // text. amount is not converted to a number here, so malformed amounts
                        // cannot make this parse fail.
                        if (node.Name.Equals("amount_list_waiting_grant_voucher"))
                        {
                            XmlNodeList nodesLeft = node.ChildNodes;
                            System.Collections.Generic.List<SaleMoneyLeftWhenPromCalc> leftMoneyList =
                                new System.Collections.Generic.List<SaleMoneyLeftWhenPromCalc>();
                            foreach (XmlNode nodeMoneyToEnterCoupon in nodesLeft)
                            {
                                SaleMoneyLeftWhenPromCalc left = new SaleMoneyLeftWhenPromCalc();

                                left.addupTypeDesc = XmlUtils.GetChildNodeValue(nodeMoneyToEnterCoupon, "add_up_type");
                                left.couponTypeName = XmlUtils.GetChildNodeValue(nodeMoneyToEnterCoupon, "voucher");
                                left.promotionName = XmlUtils.GetChildNodeValue(nodeMoneyToEnterCoupon, "promotion");
                                left.ruleName = XmlUtils.GetChildNodeValue(nodeMoneyToEnterCoupon, "grant_rule");
                                left.saleMoney = XmlUtils.GetChildNodeValue(nodeMoneyToEnterCoupon, "amount");
                                leftMoneyList.Add(left);
                            }
                            // An element with no children yields an empty array, while a missing
                            // element leaves null; if the element appeared twice, the later one
                            // wins.
                            leftSaleMoneys = leftMoneyList.ToArray();
                        }
                    }
                    #endregion
                    return true;
                }
                // Reached only when the first DoGetWaitCoupon call failed, with msg set by that
                // call.
                return false;
            }
            catch (Exception ex)
            {
                msg = "前置机中转失败:" + ex.Message;
                LogHelper.InfoCrm("GetWaitCoupon", msg);
                return false;
            }
        }

        /// <summary>
        /// Builds and sends the waiting-coupon request and hands back the raw reply under the same
        /// success rules as DoGetVipCouponCount. Unlike that request, it carries no store_code.
        /// </summary>
        private static bool DoGetWaitCoupon(ref string msg, string condValue, string verifyCode, bool requireValidDate,
            int condType, CrmConfigData loginData, out string resXml)
        {
            string app = "0115";
            #region 打包数据
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            System.Xml.XmlDeclaration xmldecl;
            xmldecl = doc.CreateXmlDeclaration("1.0", "GBK", null);
            doc.AppendChild(xmldecl);
            XmlElement bfcrm_req = doc.CreateElement("bfcrm_req");
            doc.AppendChild(bfcrm_req);
            bfcrm_req.SetAttribute("app", app);
            bfcrm_req.SetAttribute("sessionId", loginData.sessionId);
            bfcrm_req.SetAttribute("session_id", loginData.sessionId);

            bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "track_data", condValue));
            bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "verify_code", verifyCode));
            // require_valid_date is always present, as Y or N, so the server never has to supply a
            // default.
            if (requireValidDate)
                bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "require_valid_date", "Y"));
            else
                bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "require_valid_date", "N"));
            // condType travels as flag here, whereas the coupon-count request sends it as
            // cond_type.
            bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "flag", condType.ToString()));
            #endregion
            string inputXml = doc.InnerXml;
            resXml = string.Empty;
            #region 访问CRM前置机
            try
            {
                resXml = AppService.submitToServer(loginData.url, inputXml, app, true);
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
                msg = "访问CRM前置机失败:" + ex.Message;
                // Failures are logged under the GetWaitCoupon tag, the same tag the public method
                // uses.
                LogHelper.InfoCrm("GetWaitCoupon", msg);
                return false;
            }
            #endregion
            return true;
        }

        /// <summary>
        /// 取消交易-储值卡支付
        /// </summary>
        public static bool CancelTransCashCardPayment(out string msg,
            int transId, int serverBillId, double transMoney, string sktno)
        {
            // Only msg is an output; transId and transMoney are what the cancel request carries.
            msg = string.Empty;

            try
            {
                CrmConfigData loginData;
                if (System.Configuration.ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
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

                string strResXml;
                bool isSucc = DoCancelTransCashCardPayment(ref msg, transId, transMoney, loginData, out strResXml);

                // Unlike the query methods, parsing here is not guarded by isSucc. When the first
                // call fails, strResXml is empty, LoadXml throws, and the outer catch replaces msg
                // with the relay failure text.
                if (isSucc && CheckIsSessionTimeout(strResXml))
                {
                    if (System.Configuration.ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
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
                    // The resend uses the refreshed loginData, and its isSucc is not checked, so
                    // parsing the reply alone decides the result.
                    isSucc = DoCancelTransCashCardPayment(ref msg, transId, transMoney, loginData, out strResXml);
                }
                #region 解析返回数据
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml(strResXml);
                XmlNode rootNode = doc.DocumentElement;
                // Nothing besides the success flag and, on N, the message is read from this reply.
                string str_success = rootNode.Attributes["success"].Value;

                if (str_success == "N")
                {
                    msg = XmlUtils.GetChildNodeValue(rootNode, "message");
                    return false;
                }
                #endregion
                // true means the last reply parsed as XML and was not marked N.
                return true;
            }
            catch (Exception ex)
            {
                msg = "前置机中转失败:" + ex.Message;
                LogHelper.InfoCrm("CancelTransCashCardPayment", msg);
                return false;
            }
        }

        /// <summary>
        /// Builds the cash-card cancel request and sends it to loginData.czkUrl, whereas the coupon
        /// requests use loginData.url. The request is logged before sending, and the reply is
        /// logged when the send counts as successful.
        /// </summary>
        private static bool DoCancelTransCashCardPayment(ref string msg, int transId, double transMoney,
            CrmConfigData loginData, out string resXml)
        {
            // This app code is also used by the coupon cancel and confirm requests; the step
            // element tells cancel apart from confirm.
            string app = "0109";
            #region 打包数据

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            System.Xml.XmlDeclaration xmldecl;
            xmldecl = doc.CreateXmlDeclaration("1.0", "GBK", null);
            doc.AppendChild(xmldecl);
            XmlElement bfcrm_req = doc.CreateElement("bfcrm_req");
            doc.AppendChild(bfcrm_req);
            bfcrm_req.SetAttribute("app", app);
            // For an independent cash card only session_id is written, by the statement after this
            // block. Otherwise both sessionId and session_id are written, with session_id set
            // twice to the same value.
            if (loginData.isIndepentCashCard)
            {
            }
            else
            {
                bfcrm_req.SetAttribute("sessionId", loginData.sessionId);
                bfcrm_req.SetAttribute("session_id", loginData.sessionId);
            }
            bfcrm_req.SetAttribute("session_id", loginData.sessionId);

            bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "step", "cancel"));
            bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "server_transaction_id", transId.ToString()));
            // double.ToString uses the current culture, so 12.5 is written as "12.5" where the
            // decimal separator is a dot and "12,5" where it is a comma.
            bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "total_amount", transMoney.ToString()));

            #endregion
            string inputXml = doc.InnerXml;
            LogHelper.InfoCrm("CancelTransCashCardPayment", inputXml);

            resXml = string.Empty;
            #region 访问CRM前置机
            try
            {

                // The cash-card endpoint receives the request; the reply checks below match the
                // other helpers.
                resXml = AppService.submitToServer(loginData.czkUrl, inputXml, app, true);  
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
                msg = "访问CRM前置机失败:" + ex.Message;
                LogHelper.InfoCrm("CancelTransCashCardPayment", msg);
                return false;
            }
            // Reached only after the reply passed both checks, so failed sends leave just the
            // request and, for exceptions, the error text in the log.
            LogHelper.InfoCrm("CancelTransCashCardPayment", resXml);
            #endregion
            return true;
        }

        /// <summary>
        /// 取消交易-优惠券支付
        /// </summary>
        public static bool CancelTransCouponPayment(out string msg, 
            int transId, int serverBillId, double transMoney, string sktno)
        {
            // The flow mirrors the cash-card cancel, but the request goes to loginData.url through
            // DoCancelTransCouponPayment.
            msg = string.Empty;

            try
            {
                CrmConfigData loginData;
                if (System.Configuration.ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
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

                string strResXml;
                bool isSucc = DoCancelTransCouponPayment(ref msg, transId, transMoney, loginData, out strResXml);

                // An expired session leads to one refresh passing false and one resend; a failed
                // first send skips this and makes the parse below throw into the catch.
                if (isSucc && CheckIsSessionTimeout(strResXml))
                {
                    if (System.Configuration.ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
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
                    isSucc = DoCancelTransCouponPayment(ref msg, transId, transMoney, loginData, out strResXml);
                }
                #region 解析返回数据
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml(strResXml);
                XmlNode rootNode = doc.DocumentElement;
                // Only an exact N marks failure; any other success value returns true.
                string str_success = rootNode.Attributes["success"].Value;

                if (str_success == "N")
                {
                    msg = XmlUtils.GetChildNodeValue(rootNode, "message");
                    return false;
                }
                #endregion
                return true;
            }
            catch (Exception ex)
            {
                msg = "前置机中转失败:" + ex.Message;
                LogHelper.InfoCrm("CancelTransCouponPayment", msg);
                return false;
            }
        }

        /// <summary>
        /// Builds the coupon-payment cancel request with the same app code and elements as
        /// ConfirmTransCouponPayment but step cancel, sent to loginData.url, with both request and
        /// successful reply logged.
        /// </summary>
        private static bool DoCancelTransCouponPayment(ref string msg, int transId, double transMoney,
            CrmConfigData loginData, out string resXml)
        {
            string app = "0109";
            #region 打包数据

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            System.Xml.XmlDeclaration xmldecl;
            xmldecl = doc.CreateXmlDeclaration("1.0", "GBK", null);
            doc.AppendChild(xmldecl);
            XmlElement bfcrm_req = doc.CreateElement("bfcrm_req");
            doc.AppendChild(bfcrm_req);
            bfcrm_req.SetAttribute("app", app);
            bfcrm_req.SetAttribute("sessionId", loginData.sessionId);
            bfcrm_req.SetAttribute("session_id", loginData.sessionId);

            bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "step", "cancel"));
            // transId is sent as server_transaction_id, the element name PrepareTransCouponPayment
            // reads its transId from.
            bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "server_transaction_id", transId.ToString()));
            // transMoney is formatted with the current culture, as in the other amount fields.
            bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "total_amount", transMoney.ToString()));

            #endregion
            string inputXml = doc.InnerXml;
            LogHelper.InfoCrm("CancelTransCouponPayment", inputXml);

            resXml = string.Empty;
            #region 访问CRM前置机
            try
            {

                resXml = AppService.submitToServer(loginData.url, inputXml, app, true);    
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
                msg = "访问CRM前置机失败:" + ex.Message;
                LogHelper.InfoCrm("CancelTransCouponPayment", msg);
                return false;
            }
            LogHelper.InfoCrm("CancelTransCouponPayment", resXml);
            #endregion
            return true;
        }

        /// <summary>
        /// 取消消费退货单
        /// </summary>
        public static bool CancelRSaleBackBill(out string msg,
            int serverBillId, long billId, string sktno)
        {
            // Unlike the payment cancels, this one identifies its target by bill ids rather than a
            // transaction id.
            msg = string.Empty;

            try
            {
                CrmConfigData loginData;
                if (System.Configuration.ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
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

                string strResXml;
                // Both serverBillId and billId are forwarded to DoCancelRSaleBackBill, which
                // writes them as server_bill_id and bill_id.
                bool isSucc = DoCancelRSaleBackBill(ref msg, serverBillId, billId, loginData, out strResXml);

                // One session refresh and resend on timeout, as in the other cancels; the resend's
                // result is judged only by parsing.
                if (isSucc && CheckIsSessionTimeout(strResXml))
                {
                    if (System.Configuration.ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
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
                    isSucc = DoCancelRSaleBackBill(ref msg, serverBillId, billId, loginData, out strResXml);
                }
                #region 解析返回数据
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml(strResXml);
                XmlNode rootNode = doc.DocumentElement;
                string str_success = rootNode.Attributes["success"].Value;

                if (str_success == "N")
                {
                    msg = XmlUtils.GetChildNodeValue(rootNode, "message");
                    return false;
                }
                #endregion
                return true;
            }
            catch (Exception ex)
            {
                msg = "前置机中转失败:" + ex.Message;
                LogHelper.InfoCrm("CancelRSaleBackBill", msg);
                return false;
            }
        }

        /// <summary>
        /// Builds the sale-back cancel request with its own app code and step cancel. billId is a
        /// long and is written as its full decimal text, so values beyond the int range pass
        /// through intact.
        /// </summary>
        private static bool DoCancelRSaleBackBill(ref string msg, int serverBillId, long billId,
            CrmConfigData loginData, out string resXml)
        {
            string app = "0104";
            #region 打包数据

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            System.Xml.XmlDeclaration xmldecl;
            xmldecl = doc.CreateXmlDeclaration("1.0", "GBK", null);
            doc.AppendChild(xmldecl);
            XmlElement bfcrm_req = doc.CreateElement("bfcrm_req");
            doc.AppendChild(bfcrm_req);
            bfcrm_req.SetAttribute("app", app);
            bfcrm_req.SetAttribute("sessionId", loginData.sessionId);
            bfcrm_req.SetAttribute("session_id", loginData.sessionId);

            bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "step", "cancel"));
            bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "server_bill_id", serverBillId.ToString()));
            bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "bill_id", billId.ToString()));

            #endregion
            string inputXml = doc.InnerXml;
            LogHelper.InfoCrm("CancelRSaleBackBill", inputXml);

            resXml = string.Empty;
            #region 访问CRM前置机
            try
            {

                resXml = AppService.submitToServer(loginData.url, inputXml, app, true);     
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
                msg = "访问CRM前置机失败:" + ex.Message;
                LogHelper.InfoCrm("CancelRSaleBackBill", msg);
                return false;
            }
            LogHelper.InfoCrm("CancelRSaleBackBill", resXml);
            #endregion
            return true;
        }

        /// <summary>
        /// 准备交易-优惠券支付
        /// </summary>
        public static bool PrepareTransCouponPayment(out string msg, out int transId, out double cent,
            int serverBillId, CrmService.Data.CouponPayment[] payments, string sktno)
        {
            DateTime dt = DateTime.Now;
            // transId stays 0 on every failure path, including a malformed id in a success reply.
            msg = string.Empty;
            transId = 0;
            cent = 0;
            try
            {
                CrmConfigData loginData;
                if (System.Configuration.ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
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
               
                #region 打包数据
                // The request is built and sent inline rather than through a helper, so this
                // method sends once and has no session-timeout check or resend.
                string app = "0108";
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                System.Xml.XmlDeclaration xmldecl;
                xmldecl = doc.CreateXmlDeclaration("1.0", "GBK", null);
                doc.AppendChild(xmldecl);
                XmlElement bfcrm_req = doc.CreateElement("bfcrm_req");
                doc.AppendChild(bfcrm_req);
                bfcrm_req.SetAttribute("app", app);
                bfcrm_req.SetAttribute("sessionId", loginData.sessionId);
                bfcrm_req.SetAttribute("session_id", loginData.sessionId);

                // type is fixed to pay and serverBillId is sent as server_bill_id ahead of the
                // card list.
                bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "type", "pay"));
                bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "server_bill_id", serverBillId.ToString()));

                //刷卡列表
                XmlElement card_list = doc.CreateElement("card_list");
                bfcrm_req.AppendChild(card_list);
                int id = 0;
                // Each payment becomes its own card element holding one voucher, so two payments
                // for the same VipId give two card elements, not one card with two vouchers. A
                // null payments array throws here into the outer catch, and an empty one sends an
                // empty card_list.
                foreach (var payUnit in payments)
                {
                    XmlElement node = doc.CreateElement("card");
                    node.SetAttribute("member_id", payUnit.VipId.ToString());
                    card_list.AppendChild(node);


                    XmlElement voucher_list = doc.CreateElement("voucher_list");
                    node.AppendChild(voucher_list);
                    // The voucher carries CouponType as its id attribute and PayMoney, in
                    // current-culture text, as its amount child.
                    XmlElement node_id = XmlUtils.AppendElement(doc, "voucher", ""); ;
                    voucher_list.AppendChild(node_id);
                    node_id.SetAttribute("id", payUnit.CouponType.ToString());
                    node_id.AppendChild(XmlUtils.AppendChildNode(doc, "amount", payUnit.PayMoney.ToString()));
                }
                #endregion
                string inputXml = doc.InnerXml;
                LogHelper.InfoCrm("PrepareTransCouponPayment", inputXml);

                string resXml = string.Empty;
                #region 访问CRM前置机
                try
                {

                    // Sent to loginData.url; the empty-reply and marker checks match the helper
                    // methods.
                    resXml = AppService.submitToServer(loginData.url, inputXml, app, true);     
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
                    msg = "访问CRM前置机失败:" + ex.Message;
                    LogHelper.InfoCrm("PrepareTransCouponPayment", msg);
                    return false;
                }
                // The reply is logged only after it passed both send checks.
                LogHelper.InfoCrm("PrepareTransCouponPayment", resXml);
                #endregion
                #region 解析返回数据
                System.Xml.XmlDocument docRes = new System.Xml.XmlDocument();
                // A reply that is not well-formed XML throws here and is reported through the
                // outer catch.
                docRes.LoadXml(resXml);
                XmlNode rootNode = docRes.DocumentElement;
                string str_success = rootNode.Attributes["success"].Value;

                if (str_success == "N")
                {
                    msg = XmlUtils.GetChildNodeValue(rootNode, "message");
                    return false;
                }
                // A success reply must contain server_transaction_id. If it is absent, xnTransId is
                // null and the method reports a relay failure. cent is never filled from the reply
                // and stays 0.
                XmlNode xnTransId = rootNode.SelectSingleNode("/bfcrm_resp/server_transaction_id");
                // int.Parse throws on a non-numeric or out-of-range id, which also ends in the
                // outer catch with transId still 0.
                transId = int.Parse(xnTransId.InnerText);
                #endregion
                return true;
            }
            catch (Exception ex)
            {
                msg = "前置机中转失败:" + ex.Message;
                LogHelper.InfoCrm("PrepareTransCouponPayment", msg);
                return false;
            }
        }

        /// <summary>
        /// 确认交易-优惠券支付
        /// </summary>
        public static bool ConfirmTransCouponPayment(out string msg, 
            int transId, int serverBillId, double transMoney, string sktno)
        {
            // Only msg is an output; transId and transMoney go into the request.
            msg = string.Empty;

            try
            {
                CrmConfigData loginData;
                if (System.Configuration.ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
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

                #region 打包数据
                // The request is built and sent inline, so, like PrepareTransCouponPayment, it has
                // no session-timeout check or resend.
                string app = "0109";
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                System.Xml.XmlDeclaration xmldecl;
                xmldecl = doc.CreateXmlDeclaration("1.0", "GBK", null);
                doc.AppendChild(xmldecl);
                XmlElement bfcrm_req = doc.CreateElement("bfcrm_req");
                doc.AppendChild(bfcrm_req);
                bfcrm_req.SetAttribute("app", app);
                bfcrm_req.SetAttribute("sessionId", loginData.sessionId);
                bfcrm_req.SetAttribute("session_id", loginData.sessionId);

                // step confirm is the only element that differs from the coupon cancel request,
                // which uses the same app code.
                bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "step", "confirm"));
                bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "server_transaction_id", transId.ToString()));
                // transMoney is written in current-culture text, the same way the cancel request
                // writes it.
                bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "total_amount", transMoney.ToString()));

                #endregion
                string inputXml = doc.InnerXml;
                LogHelper.InfoCrm("ConfirmTransCouponPayment", inputXml);

                string resXml = string.Empty;
                #region 访问CRM前置机
                try
                {
                    // Sent to loginData.url, the same endpoint as the coupon cancel.
                    resXml = AppService.submitToServer(loginData.url, inputXml, app, true);    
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
                    msg = "访问CRM前置机失败:" + ex.Message;
                    LogHelper.InfoCrm("ConfirmTransCouponPayment", msg);
                    return false;
                }
                LogHelper.InfoCrm("ConfirmTransCouponPayment", resXml);
                #endregion
                #region 解析返回数据
                System.Xml.XmlDocument docRes = new System.Xml.XmlDocument();
                // A reply that is not well-formed XML throws here and ends in the outer catch with
                // the relay-failure message.
                docRes.LoadXml(resXml);
                XmlNode rootNode = docRes.DocumentElement;
                string str_success = rootNode.Attributes["success"].Value;

                if (str_success == "N")
                {
                    msg = XmlUtils.GetChildNodeValue(rootNode, "message");
                    return false;
                }
                #endregion
                // true means only that the reply was not marked N; no other field of the reply is
                // read.
                return true;
            }
            catch (Exception ex)
            {
                msg = "前置机中转失败:" + ex.Message;
                LogHelper.InfoCrm("ConfirmTransCouponPayment", msg);
                return false;
            }
        }
        #endregion

    }
}
