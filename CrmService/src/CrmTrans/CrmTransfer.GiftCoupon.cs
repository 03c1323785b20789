/*
 * Relays gift-coupon, points-to-coupon and gift-card requests from the POS side to the CRM
 * front-end as XML and turns the replies into result objects. Each public method first gets a
 * session from the CRMMode setting and hands it to a private Do method. That method builds a
 * GBK-declared zalvivex_req document and posts it with AppService.submitToServer. If the reply
 * reports a session timeout, the public method gets a new session and resends once, then reads the
 * root success attribute and the child elements. Failures never throw to the caller: they return
 * false with the reason in msg. The int server_transaction_id returned by the pre-redeem call is
 * the value the confirm-or-cancel request sends back under the same element name.
 */
using CommonService;
using CommonService.Utils.Common;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Xml;

using ApiConfig = System.Configuration.ConfigurationManager;
using CrmService.Data;
using CommonService.PubData;
using CommonService.CrmData;

namespace CrmService.CrmTrans
{
    /// <summary>
    /// CRM中转
    /// </summary>
    public partial class CrmTransfer
    {
        #region 礼品券
        /// <summary>
        /// 11.1９.２礼品券查询接口（105）
        /// </summary>
        public static bool QueryGiftCoupon(out string msg, out QueryGiftCouponResponse response, QueryGiftCouponRequest request)
        {
            // Both out parameters are set before anything can fail, and every early return leaves
            // response null, so callers must check the returned bool before using it.
            msg = string.Empty;
            response = null;
            try
            {
                //开始获取会话ID
                CrmConfigData loginData = null;
                // Only the exact, case-sensitive text "HTTP" selects GetsessionId, which also gets
                // an extra "-1" argument. Any other value, including a missing key that reads as
                // null, selects GetSessionId_IP. Either one fills loginData with the sessionId,
                // storeCode and url the Do method needs, or sets msg and fails.
                if (ApiConfig.AppSettings["CRMMode"] == "HTTP")
                {
                    if (!GetsessionId(request.sktno, out loginData, out msg, true, "-1"))
                        return false;
                }
                else
                {
                    if (!GetSessionId_IP(request.sktno, out loginData, out msg, true))
                        return false;
                }
                // The request is logged before sending and the reply after it whatever the
                // outcome. When the Do method failed before submitting, the logged reply is the
                // empty string it assigned.
                LogHelper.InfoCrm("QueryGiftCoupon", request, "");
                string resXml;
                //调用CRM
                bool isSucc = DoQueryGiftCoupon(ref msg, request, loginData, out resXml);
                LogHelper.InfoCrm("QueryGiftCoupon", resXml, "");
                //处理返回报文信息
                if (isSucc)
                {
                    // A transport-level success can still carry a session-timeout reply, which
                    // CheckIsSessionTimeout detects from the raw text. The new session is
                    // requested with false where the first lookup passed true. The resent reply
                    // then goes straight to parsing without a second timeout check.
                    if (CheckIsSessionTimeout(resXml))
                    {
                        if (ApiConfig.AppSettings["CRMMode"] == "HTTP")
                        {
                            if (!GetsessionId(request.sktno, out loginData, out msg, false, "-1"))
                                return false;
                        }
                        else
                        {
                            if (!GetSessionId_IP(request.sktno, out loginData, out msg, false))
                                return false;
                        }

                        // DoQueryGiftCoupon rebuilds the whole document, so the fresh
                        // loginData.sessionId reaches both session attributes of the resent
                        // request.
                        isSucc = DoQueryGiftCoupon(ref msg, request, loginData, out resXml);
                        if (!isSucc)
                            return false;
                    }
                    // LoadXml throws on text that is not well-formed XML. The outer catch turns
                    // that into a false return carrying the exception message.
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(resXml);
                    XmlNode nodeRoot = xmlDoc.DocumentElement;

                    // If the root has no success attribute, the indexer yields null and .Value
                    // throws, which is also caught below. Only the exact value "N" counts as a
                    // rejection, so any other value falls through and is treated as success.
                    string successFlag = nodeRoot.Attributes["success"].Value;
                    if (successFlag == "N")
                    {
                        // The CRM's own message element becomes msg, so the caller can show why
                        // the request was rejected.
                        msg = XmlUtils.GetChildNodeValue(nodeRoot, "message");
                        return false;
                    }
                    response = new QueryGiftCouponResponse();
                    // Element names differ from property names: code fills couponCode, coupon_type
                    // fills codeCouponType, and valid_date stays a string in dateValid. The Int
                    // and Bool helpers turn the element text into typed values.
                    response.couponCode = XmlUtils.GetChildNodeValue(nodeRoot, "code");
                    response.codeCouponId = XmlUtils.GetChildNodeValueInt(nodeRoot, "code_coupon_id");
                    response.codeCouponType = XmlUtils.GetChildNodeValueInt(nodeRoot, "coupon_type");
                    response.codeCouponName = XmlUtils.GetChildNodeValue(nodeRoot, "code_coupon_name");
                    response.dateValid = XmlUtils.GetChildNodeValue(nodeRoot, "valid_date");
                    response.canUse = XmlUtils.GetChildNodeValueBool(nodeRoot, "can_use");
                    return true;
                }
                // Reached only when the first DoQueryGiftCoupon call failed, in which case msg
                // already holds its reason.
                return false;
            }
            catch (Exception ex)
            {
                // Session lookup, parsing and request-building errors all end here. This prefix
                // sets them apart from transport errors, which the Do method reports with its own
                // "访问CRM前置机失败" prefix.
                msg = "前置机中转失败:" + ex.Message;
                LogHelper.InfoCrm("QueryGiftCoupon", msg, "");
                return false;
            }
        }

        /// <summary>
        /// Builds the request, posts it, and returns true only when the reply is non-empty and
        /// passes the marker check; it does not parse the XML. msg is passed by ref, so a success
        /// leaves the caller's msg untouched. Exceptions while building the document occur outside
        /// the try and reach the caller's catch.
        /// </summary>
        private static bool DoQueryGiftCoupon(ref string msg
            , QueryGiftCouponRequest request
            , CrmConfigData loginData, out string resXml)
        {
            // The same appId is written into the app attribute and passed as the third argument of
            // submitToServer, so the two always agree for a given request.
            string appId = "0154";
            XmlDocument posSendDoc = new XmlDocument();
            XmlDeclaration xmldecl;
            // The declaration only names GBK. InnerXml returns a string that includes the
            // declaration, and the bytes actually sent are decided by submitToServer.
            xmldecl = posSendDoc.CreateXmlDeclaration("1.0", "GBK", null);
            posSendDoc.AppendChild(xmldecl);
            XmlElement root = posSendDoc.CreateElement("zalvivex_req");
            posSendDoc.AppendChild(root);
            root.SetAttribute("app", appId);
            // The one session id is written under two attribute spellings, both taken from the
            // same loginData.
            root.SetAttribute("sessionId", loginData.sessionId);
            root.SetAttribute("session_id", loginData.sessionId);
            // store_code comes from the session configuration rather than from the request. pos_id
            // is request.sktno, the same terminal number used to get the session.
            root.AppendChild(XmlUtils.AppendChildNode(posSendDoc, "store_code", loginData.storeCode));
            root.AppendChild(XmlUtils.AppendChildNode(posSendDoc, "pos_id", request.sktno));
            root.AppendChild(XmlUtils.AppendChildNode(posSendDoc, "dept_code", request.deptCode));
            // condType goes out as its ToString text.
            root.AppendChild(XmlUtils.AppendChildNode(posSendDoc, "cond_type", request.condType.ToString()));
            root.AppendChild(XmlUtils.AppendChildNode(posSendDoc, "code", request.code));
            string xmlStrSend = posSendDoc.InnerXml;
            // resXml is an out parameter, so it is assigned here before the try. An exception from
            // submitToServer therefore leaves it as the empty string.
            resXml = string.Empty;
            try
            {
                resXml = AppService.submitToServer(loginData.url, xmlStrSend, appId, true);
                if (string.IsNullOrEmpty(resXml))
                {
                    msg = "访问CRM前置机失败！";
                    return false;
                }
                // Any reply that sorts at or after the marker text under culture-sensitive
                // CompareTo ordering is reported as failure, with the raw reply itself as msg.
                if (resXml.CompareTo("访问异常") >= 0)
                {
                    msg = resXml;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Submission exceptions are logged under the Do method's name. The caller then
                // also logs its empty resXml.
                msg = "访问CRM前置机失败:" + ex.Message;
                LogHelper.InfoCrm("DoQueryGiftCoupon", msg, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 11.1９．３礼品券预核销接口（106）
        /// </summary>
        public static bool PrepareGiftCoupon(out string msg, out PrepareToGiftCouponResponse response, PrepareToGiftCouponRequest request, string sktno)
        {
            // Same flow as QueryGiftCoupon, except the session is looked up with the separate
            // sktno argument while pos_id is taken from request.sktno, so the two values can
            // differ.
            msg = string.Empty;
            response = null;
            try
            {
                //开始获取会话ID
                CrmConfigData loginData = null;
                if (ApiConfig.AppSettings["CRMMode"] == "HTTP")
                {
                    if (!GetsessionId(sktno, out loginData, out msg, true, "-1"))
                        return false;
                }
                else
                {
                    if (!GetSessionId_IP(sktno, out loginData, out msg, true))
                        return false;
                }
                LogHelper.InfoCrm("PrepareGiftCoupon", request, "");
                string resXml;
                //调用CRM
                bool isSucc = DoPrepareGiftCoupon(ref msg, request, loginData, out resXml);
                LogHelper.InfoCrm("PrepareGiftCoupon", resXml, "");
                //处理返回报文信息
                if (isSucc)
                {
                    // Same single re-login and resend as the coupon query, again using the
                    // separate sktno.
                    if (CheckIsSessionTimeout(resXml))
                    {
                        if (ApiConfig.AppSettings["CRMMode"] == "HTTP")
                        {
                            if (!GetsessionId(sktno, out loginData, out msg, false, "-1"))
                                return false;
                        }
                        else
                        {
                            if (!GetSessionId_IP(sktno, out loginData, out msg, false))
                                return false;
                        }

                        isSucc = DoPrepareGiftCoupon(ref msg, request, loginData, out resXml);
                        if (!isSucc)
                            return false;
                    }
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(resXml);
                    XmlNode nodeRoot = xmlDoc.DocumentElement;

                    string successFlag = nodeRoot.Attributes["success"].Value;
                    if (successFlag == "N")
                    {
                        msg = XmlUtils.GetChildNodeValue(nodeRoot, "message");
                        return false;
                    }
                    response = new PrepareToGiftCouponResponse();
                    // Only server_transaction_id is read, as an int; no other reply element is
                    // kept.
                    response.server_transaction_id = XmlUtils.GetChildNodeValueInt(nodeRoot, "server_transaction_id");
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                msg = "前置机中转失败:" + ex.Message;
                LogHelper.InfoCrm("PrepareGiftCoupon", msg, "");
                return false;
            }
        }

        /// <summary>
        /// Extends the query request with bill, accounting-date and cashier fields and a
        /// coupon_list of the coupons to pre-redeem.
        /// </summary>
        private static bool DoPrepareGiftCoupon(ref string msg
            , PrepareToGiftCouponRequest request
            , CrmConfigData loginData, out string resXml)
        {
            string appId = "0155";
            XmlDocument posSendDoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = posSendDoc.CreateXmlDeclaration("1.0", "GBK", null);
            posSendDoc.AppendChild(xmldecl);
            XmlElement root = posSendDoc.CreateElement("zalvivex_req");
            posSendDoc.AppendChild(root);
            root.SetAttribute("app", appId);
            root.SetAttribute("sessionId", loginData.sessionId);
            root.SetAttribute("session_id", loginData.sessionId);
            root.AppendChild(XmlUtils.AppendChildNode(posSendDoc, "store_code", loginData.storeCode));
            root.AppendChild(XmlUtils.AppendChildNode(posSendDoc, "pos_id", request.sktno));
            root.AppendChild(XmlUtils.AppendChildNode(posSendDoc, "dept_code", request.deptCode));
            // jlbh is sent as bill_id, accountDate as account_date and cashierCode as person_code,
            // each as given.
            root.AppendChild(XmlUtils.AppendChildNode(posSendDoc, "bill_id", request.jlbh));
            root.AppendChild(XmlUtils.AppendChildNode(posSendDoc, "account_date", request.accountDate));
            root.AppendChild(XmlUtils.AppendChildNode(posSendDoc, "person_code", request.cashierCode));
            
            // The coupon_list element is appended even when the list is empty. A null
            // request.couponList makes the foreach throw, and because the loop sits outside the
            // try, that exception reaches PrepareGiftCoupon's catch.
            XmlElement couponList = posSendDoc.CreateElement("coupon_list");
            root.AppendChild(couponList);
            foreach (GiftCoupon gc in request.couponList)
            {
                XmlElement node = posSendDoc.CreateElement("item");
                couponList.AppendChild(node);
                // Each coupon becomes one item element in list order, holding inx as its ToString
                // text and the coupon code, e.g. inx 1 with code C01 gives item/inx=1,
                // item/code=C01.
                node.AppendChild(XmlUtils.AppendChildNode(posSendDoc, "inx", gc.inx.ToString()));
                node.AppendChild(XmlUtils.AppendChildNode(posSendDoc, "code", gc.code));
            }
            string xmlStrSend = posSendDoc.InnerXml;
            resXml = string.Empty;
            try
            {
                resXml = AppService.submitToServer(loginData.url, xmlStrSend, appId, true);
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
                LogHelper.InfoCrm("DoPrepareGiftCoupon", msg, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 11.1９．４礼品券确认或冲正接口（142）
        /// </summary>
        public static bool ConfirmOrCancelGiftCoupon(out string msg, out CommitOrCancelToGiftCouponResponse response, CommitOrCancelToGiftCouponRequest request)
        {
            // The session is looked up with request.sktno, the same value sent as pos_id.
            msg = string.Empty;
            response = null;
            try
            {
                //开始获取会话ID
                CrmConfigData loginData = null;
                if (ApiConfig.AppSettings["CRMMode"] == "HTTP")
                {
                    if (!GetsessionId(request.sktno, out loginData, out msg, true, "-1"))
                        return false;
                }
                else
                {
                    if (!GetSessionId_IP(request.sktno, out loginData, out msg, true))
                        return false;
                }
                LogHelper.InfoCrm("ConfirmOrCancelGiftCoupon", request, "");
                string resXml;
                //调用CRM
                bool isSucc = DoConfirmOrCancelGiftCoupon(ref msg, request, loginData, out resXml);
                LogHelper.InfoCrm("ConfirmOrCancelGiftCoupon", resXml, "");
                //处理返回报文信息
                if (isSucc)
                {
                    // Same single re-login and resend as the other coupon calls.
                    if (CheckIsSessionTimeout(resXml))
                    {
                        if (ApiConfig.AppSettings["CRMMode"] == "HTTP")
                        {
                            if (!GetsessionId(request.sktno, out loginData, out msg, false, "-1"))
                                return false;
                        }
                        else
                        {
                            if (!GetSessionId_IP(request.sktno, out loginData, out msg, false))
                                return false;
                        }

                        isSucc = DoConfirmOrCancelGiftCoupon(ref msg, request, loginData, out resXml);
                        if (!isSucc)
                            return false;
                    }
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(resXml);
                    XmlNode nodeRoot = xmlDoc.DocumentElement;

                    string successFlag = nodeRoot.Attributes["success"].Value;
                    if (successFlag == "N")
                    {
                        msg = XmlUtils.GetChildNodeValue(nodeRoot, "message");
                        return false;
                    }
                    response = new CommitOrCancelToGiftCouponResponse();
                    // status_before_perform is returned as raw text with no interpretation.
                    response.statusBeforePerform = XmlUtils.GetChildNodeValue(nodeRoot, "status_before_perform");
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                msg = "前置机中转失败:" + ex.Message;
                LogHelper.InfoCrm("ConfirmOrCancelGiftCoupon", msg, "");
                return false;
            }
        }

        /// <summary>
        /// Sends only store, terminal, step and transaction id. step goes out as given, and transId
        /// as its ToString text.
        /// </summary>
        private static bool DoConfirmOrCancelGiftCoupon(ref string msg
            , CommitOrCancelToGiftCouponRequest request
            , CrmConfigData loginData, out string resXml)
        {
            string appId = "0109";
            XmlDocument posSendDoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = posSendDoc.CreateXmlDeclaration("1.0", "GBK", null);
            posSendDoc.AppendChild(xmldecl);
            XmlElement root = posSendDoc.CreateElement("zalvivex_req");
            posSendDoc.AppendChild(root);
            root.SetAttribute("app", appId);
            root.SetAttribute("sessionId", loginData.sessionId);
            root.SetAttribute("session_id", loginData.sessionId);
            root.AppendChild(XmlUtils.AppendChildNode(posSendDoc, "store_code", loginData.storeCode));
            root.AppendChild(XmlUtils.AppendChildNode(posSendDoc, "pos_id", request.sktno));
            root.AppendChild(XmlUtils.AppendChildNode(posSendDoc, "step", request.step));
            root.AppendChild(XmlUtils.AppendChildNode(posSendDoc, "server_transaction_id", request.transId.ToString()));

            string xmlStrSend = posSendDoc.InnerXml;
            resXml = string.Empty;
            try
            {
                resXml = AppService.submitToServer(loginData.url, xmlStrSend, appId, true);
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
                LogHelper.InfoCrm("DoConfirmOrCancelGiftCoupon", msg, "");
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// 11.14.4积分兑换优惠券
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public static bool CentToCoupon(out string msg, CentToCouponRequest request)
        {
            // Has no response object: success means only that the reply was not rejected.
            msg = string.Empty;
            try
            {
                //开始获取会话ID
                CrmConfigData loginData = null;
                if (ApiConfig.AppSettings["CRMMode"] == "HTTP")
                {
                    if (!GetsessionId(request.sktno, out loginData, out msg, true, "-1"))
                        return false;
                }
                else
                {
                    if (!GetSessionId_IP(request.sktno, out loginData, out msg, true))
                        return false;
                }
                LogHelper.InfoCrm("CentToCoupon", request, "");
                string resXml;
                //调用CRM
                bool isSucc = DoCentToCoupon(ref msg, request, loginData, out resXml);
                LogHelper.InfoCrm("CentToCoupon", resXml, "");
                //处理返回报文信息
                if (isSucc)
                {
                    // Same single re-login and resend as the coupon calls.
                    if (CheckIsSessionTimeout(resXml))
                    {
                        if (ApiConfig.AppSettings["CRMMode"] == "HTTP")
                        {
                            if (!GetsessionId(request.sktno, out loginData, out msg, false, "-1"))
                                return false;
                        }
                        else
                        {
                            if (!GetSessionId_IP(request.sktno, out loginData, out msg, false))
                                return false;
                        }

                        isSucc = DoCentToCoupon(ref msg, request, loginData, out resXml);
                        if (!isSucc)
                            return false;
                    }
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(resXml);
                    XmlNode nodeRoot = xmlDoc.DocumentElement;

                    string successFlag = nodeRoot.Attributes["success"].Value;
                    if (successFlag == "N")
                    {
                        msg = XmlUtils.GetChildNodeValue(nodeRoot, "message");
                        return false;
                    }

                    // Returns true without reading any reply element.
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                msg = "前置机中转失败:" + ex.Message;
                LogHelper.InfoCrm("QueryGiftCoupon", msg, "");
                return false;
            }
        }

        /// <summary>
        /// Unlike the coupon requests, this sends no store_code. The member is identified by vipId
        /// as member_id, cent goes in fljf and skyId in sky_id.
        /// </summary>
        private static bool DoCentToCoupon(ref string msg
            , CentToCouponRequest request
            , CrmConfigData loginData, out string resXml)
        {
            string appId = "0142";
            XmlDocument posSendDoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = posSendDoc.CreateXmlDeclaration("1.0", "GBK", null);
            posSendDoc.AppendChild(xmldecl);
            XmlElement root = posSendDoc.CreateElement("zalvivex_req");
            posSendDoc.AppendChild(root);
            root.SetAttribute("app", appId);
            root.SetAttribute("sessionId", loginData.sessionId);
            root.SetAttribute("session_id", loginData.sessionId);
            root.AppendChild(XmlUtils.AppendChildNode(posSendDoc, "member_id", request.vipId));
            root.AppendChild(XmlUtils.AppendChildNode(posSendDoc, "pos_id", request.sktno));
            root.AppendChild(XmlUtils.AppendChildNode(posSendDoc, "fljf", request.cent));
            root.AppendChild(XmlUtils.AppendChildNode(posSendDoc, "bill_id", request.jlbh));
            root.AppendChild(XmlUtils.AppendChildNode(posSendDoc, "sky_id", request.skyId));
            string xmlStrSend = posSendDoc.InnerXml;
            resXml = string.Empty;
            try
            {
                resXml = AppService.submitToServer(loginData.url, xmlStrSend, appId, true);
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
                LogHelper.InfoCrm("DoCentToCoupon", msg, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 查询礼品卡信息
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="cardList"></param>
        /// <param name="req"></param>
        /// <returns></returns>
        public static bool QueryGiftCard(out string msg, out List<CommonService.CrmData.R_QueryGiftCard> cardList, QueryGiftCard req, string sktno)
        {
            // cardList also stays null on a successful reply with no gift_card_list element, so a
            // null list does not by itself mean failure.
            msg = string.Empty;
            cardList = null;
            try
            {
                //开始获取会话ID
                CrmConfigData loginData = null;
                if (ApiConfig.AppSettings["CRMMode"] == "HTTP")
                {
                    if (!GetsessionId(sktno, out loginData, out msg, true, "-1"))
                        return false;
                }
                else
                {
                    if (!GetSessionId_IP(sktno, out loginData, out msg, true))
                        return false;
                }
                // Unlike the coupon calls, nothing is logged here; DoQueryGiftCard logs the
                // outgoing XML and the reply itself.
                string resXml;
                //调用CRM查询储值卡
                bool isSucc = DoQueryGiftCard(ref msg, req.req_data, req.total_amount, loginData, out resXml);
                if (isSucc)
                {
                    //是否需要重新登录
                    if (isSucc && CheckIsSessionTimeout(resXml))
                    {
                        if (ApiConfig.AppSettings["CRMMode"] == "HTTP")
                        {
                            if (!GetsessionId(sktno, out loginData, out msg, false, "-1"))
                                return false;
                        }
                        else
                        {
                            if (!GetSessionId_IP(sktno, out loginData, out msg, false))
                                return false;
                        }
                        isSucc = DoQueryGiftCard(ref msg, req.req_data, req.total_amount, loginData, out resXml);
                    }
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(resXml);
                    XmlNode nodeRoot = xmlDoc.DocumentElement;
                    string successFlag = nodeRoot.Attributes["success"].Value;
                    if (successFlag == "N")
                    {
                        msg = XmlUtils.GetChildNodeValue(nodeRoot, "message");
                        return false;
                    }
                    // The XPath is absolute from the document root, so it only matches when the
                    // reply root is named zalvivex_resp. Any other root leaves cardList null while
                    // the method still returns true.
                    XmlNode cardNode = nodeRoot.SelectSingleNode("/zalvivex_resp/gift_card_list");
                    if (cardNode != null)
                    {
                        cardList = new List<CommonService.CrmData.R_QueryGiftCard>();
                        // Each child of gift_card_list becomes one card, in document order.
                        foreach (XmlNode node in cardNode.ChildNodes)
                        {
                            CommonService.CrmData.R_QueryGiftCard card = new CommonService.CrmData.R_QueryGiftCard();
                            // Every item needs an id attribute, or .Value throws and the whole
                            // call returns false. An empty id leaves iMemberID at its default, and
                            // non-numeric text makes int.Parse throw.
                            string idVal = node.Attributes["id"].Value;
                            if (!string.IsNullOrEmpty(idVal))
                                card.iMemberID = int.Parse(idVal);
                            card.sMemberCode = XmlUtils.GetChildNodeValue(node, "code");
                            // balance and amount are kept as strings, with no numeric conversion.
                            card.mBalance = XmlUtils.GetChildNodeValue(node, "balance");
                            card.mAmount = XmlUtils.GetChildNodeValue(node, "amount");
                            string validTime = XmlUtils.GetChildNodeValue(node, "date_valid");
                            // The date is converted only when date_valid has text, so an empty or
                            // missing date leaves dateValid at its default.
                            if (!string.IsNullOrEmpty(validTime))
                                card.dateValid = CommonUtils.StringToDateTime(validTime);
                            card.iHYKTYPE = CommonUtils.StringToInt(XmlUtils.GetChildNodeValue(node, "hyktype"), -1);
                            cardList.Add(card);
                        }
                    }
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                msg = "前置机中转失败:" + ex.Message;
                LogHelper.InfoCrm("GetCashCard", msg, "");
                return false;
            }
        }

        /// <summary>
        /// Unlike the other Do methods, this posts to loginData.czkUrl instead of url and sends no
        /// store or terminal fields. It also logs the outgoing XML itself.
        /// </summary>
        private static bool DoQueryGiftCard(ref string msg, string code
            , string amount, CrmConfigData loginData, out string resXml)
        {
            string appId = "0158";
            XmlDocument posSendDoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = posSendDoc.CreateXmlDeclaration("1.0", "GBK", null);
            posSendDoc.AppendChild(xmldecl);
            XmlElement root = posSendDoc.CreateElement("zalvivex_req");
            posSendDoc.AppendChild(root);
            root.SetAttribute("app", appId);
            root.SetAttribute("sessionId", loginData.sessionId);
            root.SetAttribute("session_id", loginData.sessionId);
            root.AppendChild(XmlUtils.AppendChildNode(posSendDoc, "req_data", code));
            root.AppendChild(XmlUtils.AppendChildNode(posSendDoc, "total_amount", amount));
            string xmlStrSend = posSendDoc.InnerXml;
            LogHelper.InfoCrm("QueryGiftCard", xmlStrSend, "");
            resXml = string.Empty;
            try
            {
                resXml = AppService.submitToServer(loginData.czkUrl, xmlStrSend, appId, true);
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
                LogHelper.InfoCrm("QueryGiftCard", msg, "");
                return false;
            }

            // The reply is logged only after it passes both transport checks, since failures
            // return earlier.
            LogHelper.InfoCrm("DoQueryGiftCard", resXml, "");
            return true;
        }
    }
}
