/*
 * Sends point-of-sale requests to a CRM front-end server as XML and turns its XML replies into out
 * parameters and result objects, covering stored-value cards, member coupons, gifts and bill
 * steps. Public entry methods get a session through GetsessionId or GetSessionId_IP, chosen by the
 * CRMMode app setting, and then call a private Do* builder that posts the request and returns the
 * raw reply. When CheckIsSessionTimeout flags that reply, the entry method fetches the session
 * again and repeats the call once. The entry method then reads the root's success attribute: on N
 * it copies message into msg, and otherwise it maps child elements into its outputs. The Do*
 * builders shown here share one envelope: a GBK declaration, a bfcrm_req root, an app code and the
 * session id. They also run the same checks on what AppService.submitToServer returns.
 */
using BaseService.Common;
using CommonService;
using CommonService.CrmData;
using CommonService.PubData;
using CommonService.Utils;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Xml;
using CommonService.Utils.Crypto;
using CrmService.Data;
using CommonService.Utils.Common;

namespace CrmService.CrmTrans
{
    /// <summary>
    /// POS参数传递接口
    /// </summary>
    public partial class CrmTransfer
    {

        #region 赠送VIP
        /// <summary>
        /// Before sending, this method overwrites req.mddm with the session's storeCode, so any
        /// store code the caller set is replaced. On a reply with success="N", msg gets the message
        /// element and res keeps the value passed in. Otherwise res is replaced by a new R_CZKDump
        /// holding only je.
        /// </summary>
        public static bool CZKDump(out string msg, P_CZKDump req, ref R_CZKDump res)
        {


            DateTime beginTime = DateTime.Now;
            StringBuilder sb = new StringBuilder();

            msg = string.Empty;
            string response = "";

            try
            {
                CrmConfigData loginData;
                // Only the exact, case-sensitive value HTTP selects GetsessionId. A missing key or
                // any other value goes through GetSessionId_IP. Both fill loginData, and on a
                // false return their msg is passed straight back.
                if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                {
                    if (!GetsessionId(req.pos_id, out loginData, out msg, true, "-1"))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!GetSessionId_IP(req.pos_id, out loginData, out msg, true))
                    {
                        return false;
                    }
                }
                req.mddm = loginData.storeCode;
                //web服务调用 前置机接口
                bool bResult = DoCZKDump(ref msg, req, loginData, out response);
                // The retry happens only when the first call returned true and
                // CheckIsSessionTimeout flags its reply. The session is then fetched again with
                // false in place of true, and the call is made once more, with no further retry.
                // The retry's result is not checked before parsing, so LoadXml gets whatever
                // response then holds.
                if (bResult && CheckIsSessionTimeout(response))
                {
                    if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                    {
                        if (!GetsessionId(req.pos_id, out loginData, out msg, false, "-1"))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!GetSessionId_IP(req.pos_id, out loginData, out msg, false))
                        {
                            return false;
                        }
                    }
                    bResult = DoCZKDump(ref msg, req, loginData, out response);
                }
                // An empty or non-XML response makes LoadXml throw, and a root without a success
                // attribute makes the Value access throw. Both cases end in the catch below.
                XmlDocument docRes = new XmlDocument();
                docRes.LoadXml(response);
                XmlNode rootRespNode = docRes.DocumentElement;
                string attr_success = rootRespNode.Attributes["success"].Value;

                // Only the literal N counts as a refusal; any other value, Y included, is treated
                // as success.
                if (attr_success == "N")
                {
                    msg = XmlUtils.GetChildNodeValue(rootRespNode, "message");

                    return false;
                }

                // res is a fresh object, so no field of the caller's instance survives except what
                // is set here.
                res = new R_CZKDump();
                res.je = XmlUtils.GetChildNodeValue(rootRespNode, "je", true);

                return true;
            }
            catch (Exception ex)
            {
                // msg becomes the raw response text, which is empty when no reply was received.
                // The exception message goes only to the log.
                msg = response;
                LogHelper.InfoCrm("CZKDump", "前置机中转失败:" + ex.Message);
                return false;
            }
        }

        #region 调用中台赠送接口
        /// <summary>
        /// Builds an app 0122 request carrying memberid, fljf and skymc, posts it to loginData.url
        /// and hands the raw reply back in resXml. For memberid 1001 and fljf 12.5 the body holds
        /// &lt;memberid&gt;1001&lt;/memberid&gt;&lt;fljf&gt;12.5&lt;/fljf&gt;. fljf is formatted
        /// with double.ToString under the current culture.
        /// </summary>
        private static bool DoProcJFFL(ref string msg, int memberid, double fljf, string skymc, string sktno, CrmConfigData loginData, out string resXml)
        {
            string app = "0122";
            XmlDocument doc = new XmlDocument();
            // The declaration names GBK, but doc.InnerXml is a .NET string; how it is encoded on
            // the wire is up to AppService.submitToServer.
            var xmldecl = doc.CreateXmlDeclaration("1.0", "GBK", null);
            doc.AppendChild(xmldecl);
            XmlElement root = doc.CreateElement("bfcrm_req");
            doc.AppendChild(root);

            root.SetAttribute("app", app);
            // The request carries the session id under both attribute spellings, sessionId and
            // session_id.
            root.SetAttribute("sessionId", loginData.sessionId);
            root.SetAttribute("session_id", loginData.sessionId);

            root.AppendChild(XmlUtils.AppendChildNode(doc, "memberid", memberid.ToString()));
            root.AppendChild(XmlUtils.AppendChildNode(doc, "fljf", fljf.ToString()));
            root.AppendChild(XmlUtils.AppendChildNode(doc, "skymc", skymc));

            // The full request is logged before sending, and the reply is logged after a
            // successful call.
            string requestxml = doc.InnerXml;
            LogHelper.InfoCrm("DoProcJFFL", requestxml);

            resXml = string.Empty;
            try
            {
                resXml = AppService.submitToServer(loginData.url, requestxml, app, true);
                if (string.IsNullOrEmpty(resXml))
                {
                    msg = "访问CRM前置机失败！";
                    return false;
                }
                // Two kinds of reply count as failures: a null or empty reply, and any reply that
                // CompareTo places at or after the text 访问异常. CompareTo is culture-sensitive, so
                // this is an ordering test, not an equality or prefix test. A reply caught by this
                // test becomes msg as it is.
                if (resXml.CompareTo("访问异常") >= 0)
                {
                    msg = resXml;
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = "访问CRM前置机失败:" + ex.Message;
                LogHelper.InfoCrm("DoProcJFFL", msg);
                return false;
            }

            LogHelper.InfoCrm("DoProcJFFL_res", resXml);
            return true;
        }
        #endregion
        #endregion

        #region 完善会员信息
        /// <summary>
        /// Builds an app 0151 request that copies nine P_FinishMember values into child elements
        /// with matching names, in a fixed order. It posts the request to loginData.url with the
        /// same reply checks as DoProcJFFL, and the raw reply is left for the caller to parse.
        /// </summary>
        private static bool DoFinishMember(ref string msg, P_FinishMember paramInfo, CrmConfigData loginData, out string resXml)
        {
            string app = "0151";
            XmlDocument doc = new XmlDocument();
            var xmldecl = doc.CreateXmlDeclaration("1.0", "GBK", null);
            doc.AppendChild(xmldecl);
            XmlElement root = doc.CreateElement("bfcrm_req");
            doc.AppendChild(root);

            root.SetAttribute("app", app);
            root.SetAttribute("sessionId", loginData.sessionId);
            root.SetAttribute("session_id", loginData.sessionId);

            // Values are passed to XmlUtils.AppendChildNode without conversion, so whatever format
            // the caller used, for example for birthday, reaches the CRM as given.
            root.AppendChild(XmlUtils.AppendChildNode(doc, "store_code", paramInfo.store_code));
            root.AppendChild(XmlUtils.AppendChildNode(doc, "pos_id", paramInfo.pos_id));
            root.AppendChild(XmlUtils.AppendChildNode(doc, "member_id", paramInfo.member_id));
            root.AppendChild(XmlUtils.AppendChildNode(doc, "gender", paramInfo.gender));
            root.AppendChild(XmlUtils.AppendChildNode(doc, "birthday", paramInfo.birthday));
            root.AppendChild(XmlUtils.AppendChildNode(doc, "member_name", paramInfo.member_name));
            root.AppendChild(XmlUtils.AppendChildNode(doc, "person_id", paramInfo.person_id));
            root.AppendChild(XmlUtils.AppendChildNode(doc, "person_name", paramInfo.person_name));
            root.AppendChild(XmlUtils.AppendChildNode(doc, "vip_card_code", paramInfo.vip_card_code));

            string requestxml = doc.InnerXml;
            LogHelper.InfoCrm("DoFinishMember", requestxml);

            resXml = string.Empty;
            try
            {
                resXml = AppService.submitToServer(loginData.url, requestxml, app, true);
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
                LogHelper.InfoCrm("DoFinishMember", msg);
                return false;
            }

            LogHelper.InfoCrm("DoFinishMember_res", resXml);
            return true;
        }


        #endregion

        #region 查询可兑换会员礼品
        /// <summary>
        /// Builds an app 0152 request with store, POS and member ids plus gift_name and
        /// gift_barcode from P_QueryMemberGift. It posts the request to loginData.url and logs the
        /// reply under DoQueryMemberGift_res before returning it unparsed.
        /// </summary>
        private static bool DoQueryMemberGift(ref string msg, P_QueryMemberGift paramInfo, CrmConfigData loginData, out string resXml)
        {
            string app = "0152";
            XmlDocument doc = new XmlDocument();
            var xmldecl = doc.CreateXmlDeclaration("1.0", "GBK", null);
            doc.AppendChild(xmldecl);
            XmlElement root = doc.CreateElement("bfcrm_req");
            doc.AppendChild(root);

            root.SetAttribute("app", app);
            root.SetAttribute("sessionId", loginData.sessionId);
            root.SetAttribute("session_id", loginData.sessionId);

            root.AppendChild(XmlUtils.AppendChildNode(doc, "store_code", paramInfo.store_code));
            root.AppendChild(XmlUtils.AppendChildNode(doc, "pos_id", paramInfo.pos_id));
            root.AppendChild(XmlUtils.AppendChildNode(doc, "member_id", paramInfo.member_id));
            root.AppendChild(XmlUtils.AppendChildNode(doc, "gift_name", paramInfo.gift_name));
            root.AppendChild(XmlUtils.AppendChildNode(doc, "gift_barcode", paramInfo.gift_barcode));

            string requestxml = doc.InnerXml;
            LogHelper.InfoCrm("DoQueryMemberGift", requestxml);

            resXml = string.Empty;
            try
            {
                resXml = AppService.submitToServer(loginData.url, requestxml, app, true);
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
                LogHelper.InfoCrm("DoQueryMemberGift", msg);
                return false;
            }

            LogHelper.InfoCrm("DoQueryMemberGift_res", resXml);
            return true;
        }

        #endregion

        #region 提交兑换会员礼品 
        /// <summary>
        /// Builds an app 0153 request whose gift_list holds one item element per GiftItem, in list
        /// order. Each item has an inx attribute and gift_id and gift_number children. Two gifts
        /// give &lt;gift_list&gt;&lt;item inx="..."&gt;...&lt;/item&gt;&lt;item
        /// inx="..."&gt;...&lt;/item&gt;&lt;/gift_list&gt;.
        /// </summary>
        private static bool DoExchangeGift(ref string msg, P_ExchangeGift paramInfo, CrmConfigData loginData, out string resXml)
        {
            string app = "0153";
            XmlDocument doc = new XmlDocument();
            var xmldecl = doc.CreateXmlDeclaration("1.0", "GBK", null);
            doc.AppendChild(xmldecl);
            XmlElement root = doc.CreateElement("bfcrm_req");
            doc.AppendChild(root);

            root.SetAttribute("app", app);
            root.SetAttribute("sessionId", loginData.sessionId);
            root.SetAttribute("session_id", loginData.sessionId);

            root.AppendChild(XmlUtils.AppendChildNode(doc, "store_code", paramInfo.store_code));
            root.AppendChild(XmlUtils.AppendChildNode(doc, "pos_id", paramInfo.pos_id));
            root.AppendChild(XmlUtils.AppendChildNode(doc, "member_id", paramInfo.member_id));
            root.AppendChild(XmlUtils.AppendChildNode(doc, "person_id", paramInfo.person_id));
            root.AppendChild(XmlUtils.AppendChildNode(doc, "person_name", paramInfo.person_name));
            // gift_list is appended even when giftList is empty, which gives an empty element.
            // giftList must not be null, because the foreach runs outside the try and a null list
            // would throw to the caller.
            XmlElement xmlGiftList = doc.CreateElement("gift_list");
            root.AppendChild(xmlGiftList);
            int index = 0;
            foreach (GiftItem item in paramInfo.giftList)
            {
                XmlElement newGift = doc.CreateElement("item");
                // inx is copied from each item rather than counted here, so the numbering the CRM
                // sees is whatever the caller put in the items.
                newGift.SetAttribute("inx", item.inx);
                newGift.AppendChild(XmlUtils.AppendChildNode(doc, "gift_id", item.gift_id));
                newGift.AppendChild(XmlUtils.AppendChildNode(doc, "gift_number", item.gift_number));
                xmlGiftList.AppendChild(newGift);
            }

            string requestxml = doc.InnerXml;
            LogHelper.InfoCrm("DoExchangeGift", requestxml);

            resXml = string.Empty;
            try
            {
                resXml = AppService.submitToServer(loginData.url, requestxml, app, true);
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
                LogHelper.InfoCrm("DoExchangeGift", msg);
                return false;
            }

            LogHelper.InfoCrm("DoExchangeGift_res", resXml);
            return true;
        }
        #endregion

        #region 取消兑换
        /// <summary>
        /// Sends originJLBH and the converted originTotalMoney through app 0133. On success it
        /// returns the jlbh, xj and member_code from the reply, plus one SPITEM per article. The
        /// out values start as jlbh -1, cashMoney 0, an empty member_code and a null splist, and
        /// they keep these values on a refusal or a session failure.
        /// </summary>
        public static bool ProcCancelMoneyToCent(out List<SPITEM> splist, out string msg, out int jlbh, out double cashMoney, out string member_code, int originJLBH, int originTotalMoney, string sktno)
        {
            DateTime beginTime = DateTime.Now;
            StringBuilder sb = new StringBuilder();

            msg = string.Empty;
            jlbh = -1;
            cashMoney = 0;
            member_code = string.Empty;
            splist = null;
            string response = "";
            try
            {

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
                //原金额转化成报文所需金额
                double originAmount = CommonUtils.MoneyToDouble(originTotalMoney);

                bool bResult = DoProcCancelMoneyToCent(ref msg, originJLBH, originAmount, sktno, loginData, out response);
                if (bResult && CheckIsSessionTimeout(response))
                {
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
                    bResult = DoProcCancelMoneyToCent(ref msg, originJLBH, originAmount, sktno, loginData, out response);
                }

                XmlDocument docRes = new XmlDocument();
                docRes.LoadXml(response);
                XmlNode rootRespNode = docRes.DocumentElement;
                string attr_success = rootRespNode.Attributes["success"].Value;

                if (attr_success == "N")
                {
                    msg = XmlUtils.GetChildNodeValue(rootRespNode, "message");

                    return false;
                }
                // jlbh must parse as an int. A missing or non-numeric value throws and ends in the
                // catch, which reports the raw response in msg.
                jlbh = int.Parse(XmlUtils.GetChildNodeValue(rootRespNode, "jlbh", true));
                cashMoney = XmlUtils.GetChildNodeValueDouble(rootRespNode, "xj");
                member_code = XmlUtils.GetChildNodeValue(rootRespNode, "member_code");

                // After a successful reply, splist is not null: with no article_list it stays an
                // empty list.
                splist = new List<SPITEM>();

                // The absolute path /bfcrm_resp/article_list is resolved from the document root,
                // so it matches only when the reply's root element is bfcrm_resp. Each child node
                // of article_list becomes one SPITEM with only CODE and DEPTCODE filled, from code
                // and dept_sale.
                XmlNode xmlArticleList = rootRespNode.SelectSingleNode("/bfcrm_resp/article_list");
                if (xmlArticleList != null)
                {
                    foreach (XmlNode xmlArticle in xmlArticleList.ChildNodes)
                    {
                        SPITEM spItem = new SPITEM();
                        spItem.CODE = XmlUtils.GetChildNodeValue(xmlArticle, "code");
                        spItem.DEPTCODE = XmlUtils.GetChildNodeValue(xmlArticle, "dept_sale");

                        splist.Add(spItem);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = response;
                LogHelper.InfoCrm("ProcCancelMoneyToCent", "前置机中转失败:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Looks up the till configuration for sktno through VELLAVANProc.GetVELLAVANInfo. When
        /// nothing is found it returns false with an empty resXml before any request is built.
        /// Otherwise it sends jlbh and total_amount to loginData.url.
        /// </summary>
        private static bool DoProcCancelMoneyToCent(ref string msg, int jlbh, double totalAmount, string sktno, CrmConfigData loginData, out string resXml)
        {
            VELLAVAN vellavan;
            MsgInfo msgInfo;
            VELLAVANProc.GetVELLAVANInfo(sktno, "", out vellavan, out msgInfo);
            if (vellavan == null)
            {
                resXml = string.Empty;
                msgInfo = ErrorMsg.E2001("没有查到款台配置");
                return false;
            }
            string app = "0133";
            XmlDocument doc = new XmlDocument();
            var xmldecl = doc.CreateXmlDeclaration("1.0", "GBK", null);
            doc.AppendChild(xmldecl);
            XmlElement root = doc.CreateElement("bfcrm_req");
            doc.AppendChild(root);

            root.SetAttribute("app", app);
            root.SetAttribute("sessionId", loginData.sessionId);
            root.SetAttribute("session_id", loginData.sessionId);

            root.AppendChild(XmlUtils.AppendChildNode(doc, "jlbh", jlbh.ToString()));
            // total_amount uses double.ToString under the current culture, like the other numeric
            // fields in this class.
            root.AppendChild(XmlUtils.AppendChildNode(doc, "total_amount", totalAmount.ToString()));

            string requestxml = doc.InnerXml;
            LogHelper.InfoCrm("ProcCancelMoneyToCent_req", requestxml);

            resXml = string.Empty;
            try
            {
                resXml = AppService.submitToServer(loginData.url, requestxml, app, true);
                // Same reply checks as the other builders: an empty reply, or one ordered at or
                // after 访问异常, returns false.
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
                LogHelper.InfoCrm("ProcCancelMoneyToCent", msg);
                return false;
            }

            LogHelper.InfoCrm("ProcCancelMoneyToCent_res", resXml);
            return true;
        }
        #endregion

        #region 负零售确认

        /// <summary>
        /// Builds an app 0104 request with step fixed to confirm, the server bill id, and pgryid
        /// fixed to 0. time_shopping is the server's current local time in yyyy.MM.dd HH:mm:ss
        /// form, not a time supplied by the caller.
        /// </summary>
        private static bool DoCheckOutRSaleBill(ref string msg, int serverBillId, int memberIdToGrantVoucher, string memberCode, CrmConfigData loginData, out string resXml)
        {
            string app = "0104";
            XmlDocument doc = new XmlDocument();
            var xmldecl = doc.CreateXmlDeclaration("1.0", "GBK", null);
            doc.AppendChild(xmldecl);
            XmlElement root = doc.CreateElement("bfcrm_req");
            doc.AppendChild(root);

            root.SetAttribute("app", app);
            root.SetAttribute("sessionId", loginData.sessionId);
            root.SetAttribute("session_id", loginData.sessionId);

            root.AppendChild(XmlUtils.AppendChildNode(doc, "step", "confirm"));
            root.AppendChild(XmlUtils.AppendChildNode(doc, "server_bill_id", serverBillId.ToString()));
            root.AppendChild(XmlUtils.AppendChildNode(doc, "time_shopping", DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss")));
            root.AppendChild(XmlUtils.AppendChildNode(doc, "pgryid", "0"));
            // member_id_grant_voucher is sent only for a positive id, so 0 or a negative value
            // leaves the element out. member_code is left out only when it equals the empty
            // string.
            if (memberIdToGrantVoucher > 0) root.AppendChild(XmlUtils.AppendChildNode(doc, "member_id_grant_voucher", memberIdToGrantVoucher.ToString()));
            if (memberCode != string.Empty) root.AppendChild(XmlUtils.AppendChildNode(doc, "member_code", memberCode.ToString()));

            string requestxml = doc.InnerXml;
            LogHelper.InfoCrm("CheckOutRSaleBill", requestxml);

            resXml = string.Empty;
            try
            {
                resXml = AppService.submitToServer(loginData.url, requestxml, app, true);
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
                LogHelper.InfoCrm("CheckOutRSaleBill", msg);
                return false;
            }

            // The request and the reply are both logged under the same tag, CheckOutRSaleBill.
            LogHelper.InfoCrm("CheckOutRSaleBill", resXml);
            return true;
        }
        #endregion

        #region 储蓄卡

        /// <summary>
        /// Looks up a stored-value card by condType and condValue, with verifyCode and password. On
        /// success it fills a new CashCard from member_id, member_code, balance, bottom, hyktype,
        /// date_valid and permit_th. On a refusal or a failed request cashCard stays null.
        /// </summary>
        public static bool GetCashCard(out string msg, out CashCard cashCard, int condType, string condValue, string cardCodeToCheck, string verifyCode, string password, string sktno)
        {
            DateTime beginTime = DateTime.Now;

            msg = string.Empty;
            cashCard = null;
            try
            {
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
                string response;
                //web服务调用 前置机接口
                bool bResult = DoGetCashCard(ref msg, condValue, condType, verifyCode, password, loginData, out response);
                // When the first request fails, the method returns false with the msg set by
                // DoGetCashCard. Only a successful first request goes on to the timeout check and
                // the parsing.
                if (bResult)
                {
                    if (bResult && CheckIsSessionTimeout(response))
                    {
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
                        bResult = DoGetCashCard(ref msg, condValue, condType, verifyCode, password, loginData, out response);
                    }

                    XmlDocument docRes = new XmlDocument();
                    docRes.LoadXml(response);
                    XmlNode rootRespNode = docRes.DocumentElement;
                    string attr_success = rootRespNode.Attributes["success"].Value;

                    if (attr_success == "N")
                    {
                        msg = XmlUtils.GetChildNodeValue(rootRespNode, "message");

                        return false;
                    }

                    cashCard = new CashCard();

                    XmlNode xmlVoucherList = rootRespNode.SelectSingleNode("/bfcrm_resp");
                    // member_id and hyktype must parse as int. A missing, empty or non-numeric
                    // value throws, and the catch puts 前置机中转失败 plus the exception message into
                    // msg.
                    cashCard.cardId = int.Parse(XmlUtils.GetChildNodeValue(rootRespNode, "member_id", true));
                    cashCard.cardCode = XmlUtils.GetChildNodeValue(rootRespNode, "member_code");
                    cashCard.balance = XmlUtils.GetChildNodeValueDouble(rootRespNode, "balance");
                    cashCard.bottom = XmlUtils.GetChildNodeValueDouble(rootRespNode, "bottom");
                    cashCard.cardTypeId = int.Parse(XmlUtils.GetChildNodeValue(rootRespNode, "hyktype", true));
                    cashCard.cardDateValid = XmlUtils.GetChildNodeValue(rootRespNode, "date_valid");
                    cashCard.canReturn = XmlUtils.GetChildNodeValueBool(rootRespNode, "permit_th");


                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                msg = "前置机中转失败:" + ex.Message;
                LogHelper.InfoCrm("GetCashCard", msg);

                return false;
            }
        }

        /// <summary>
        /// Builds an app 0105 request with verify_code and member_password. Unlike the other
        /// builders here, it posts to loginData.czkUrl instead of loginData.url.
        /// </summary>
        private static bool DoGetCashCard(ref string msg, string condValue, int condType, string verifyCode, string password, CrmConfigData loginData, out string resXml)
        {
            string app = "0105";
            //获取卡信息
            XmlDocument doc = new XmlDocument();
            var xmldecl = doc.CreateXmlDeclaration("1.0", "GBK", null);
            doc.AppendChild(xmldecl);
            XmlElement root = doc.CreateElement("bfcrm_req");
            doc.AppendChild(root);

            root.SetAttribute("app", app);
            root.SetAttribute("sessionId", loginData.sessionId);
            root.SetAttribute("session_id", loginData.sessionId);

            root.AppendChild(XmlUtils.AppendChildNode(doc, "verify_code", verifyCode));
            root.AppendChild(XmlUtils.AppendChildNode(doc, "member_password", password));
            // When isUseCondType is 1, the lookup is sent as cond_type and cond_value. A null,
            // empty or any other value sends the same two values as flag and track_data. For
            // condType 2 and condValue ABC the body holds either
            // <cond_type>2</cond_type><cond_value>ABC</cond_value> or
            // <flag>2</flag><track_data>ABC</track_data>.
            if (!string.IsNullOrEmpty(loginData.isUseCondType) && loginData.isUseCondType == "1")
            {
                root.AppendChild(XmlUtils.AppendChildNode(doc, "cond_type", condType.ToString()));
                root.AppendChild(XmlUtils.AppendChildNode(doc, "cond_value", condValue));
            }
            else
            {
                root.AppendChild(XmlUtils.AppendChildNode(doc, "flag", condType.ToString()));
                root.AppendChild(XmlUtils.AppendChildNode(doc, "track_data", condValue));
            }

            string requestxml = doc.InnerXml;
            // requestxml is captured before any masking, and the masking is done on a deep clone.
            // The request that is sent therefore still carries the real password, while the log
            // shows ****** in member_password.
            XmlDocument logDoc = (XmlDocument)doc.CloneNode(true);
            XmlNode passwordNode = logDoc.DocumentElement.SelectSingleNode("member_password");
            if (passwordNode != null) passwordNode.InnerText = "******";
            LogHelper.InfoCrm("GetCashCard", logDoc.InnerXml);

            resXml = string.Empty;
            try
            {
                resXml = AppService.submitToServer(loginData.czkUrl, requestxml, app, true);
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
                LogHelper.InfoCrm("GetCashCard", msg);
                return false;
            }

            // The reply is logged in full once it has passed the checks above.
            LogHelper.InfoCrm("DoGetCashCard", resXml);
            return true;
        }


        #endregion

        #region 会员卡
        /// <summary>
        /// Looks up a member by condType and condValue and returns the member_id, the member_code
        /// and the coupons in voucher_list. coupons stays null on a refusal or a failed request. It
        /// becomes an empty array when the reply has no vouchers.
        /// </summary>
        public static bool GetVipCoupon(out string msg, out int vipId, out string vipCode, out Coupon[] coupons, int condType, string condValue, string cardCodeToCheck, string verifyCode, bool requireValidDate, string sktno)
        {
            DateTime beginTime = DateTime.Now;
            StringBuilder sb = new StringBuilder();

            msg = string.Empty;
            vipId = 0;
            vipCode = string.Empty;
            coupons = null;
            try
            {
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
                string response;
                //web服务调用 前置机接口
                bool bResult = DoGetVipCoupon(ref msg, condValue, verifyCode, requireValidDate, condType, loginData, out response);
                if (bResult)
                {
                    if (bResult && CheckIsSessionTimeout(response))
                    {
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
                        bResult = DoGetVipCoupon(ref msg, condValue, verifyCode, requireValidDate, condType, loginData, out response);
                    }

                    XmlDocument docRes = new XmlDocument();
                    docRes.LoadXml(response);
                    XmlNode rootRespNode = docRes.DocumentElement;
                    string attr_success = rootRespNode.Attributes["success"].Value;

                    if (attr_success == "N")
                    {
                        msg = XmlUtils.GetChildNodeValue(rootRespNode, "message");

                        return false;
                    }

                    // SelectSingleNode with /bfcrm_resp finds the root only when it is named
                    // bfcrm_resp; otherwise xmlVoucherList is null and ChildNodes throws into the
                    // catch. The loop matches member_id, member_code and voucher_list by exact
                    // element name and skips every other child.
                    XmlNode xmlVoucherList = rootRespNode.SelectSingleNode("/bfcrm_resp");
                    List<Coupon> couponList = new List<Coupon>();
                    XmlNodeList nodes = xmlVoucherList.ChildNodes;
                    foreach (XmlNode childNode in nodes)
                    {
                        if (childNode.Name.Equals("member_id"))
                            vipId = Int32.Parse(childNode.InnerXml);
                        if (childNode.Name.Equals("member_code"))
                            vipCode = childNode.InnerXml;

                        if (childNode.Name.Equals("voucher_list"))
                        {
                            XmlNodeList voucherNodes = childNode.ChildNodes;
                            foreach (XmlNode voucherNode in voucherNodes)
                            {
                                Coupon voucher = new Coupon();
                                // Each voucher node needs id and date_valid attributes. If either
                                // is missing, the indexer returns null, the Value access throws,
                                // and the call fails. Two item children give two Coupon entries,
                                // in reply order.
                                voucher.couponType = Int32.Parse(voucherNode.Attributes["id"].Value);
                                voucher.couponTypeName = XmlUtils.GetChildNodeValue(voucherNode, "name");
                                voucher.balance = XmlUtils.GetChildNodeValueDouble(voucherNode, "balance");
                                voucher.validDate = voucherNode.Attributes["date_valid"].Value;
                                couponList.Add(voucher);
                            }
                        }

                    }
                    // ToArray runs only after the whole loop. A parse error partway through leaves
                    // coupons null, even though vipId or vipCode may already be set.
                    coupons = couponList.ToArray();

                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                msg = "前置机中转失败:" + ex.Message;
                LogHelper.InfoCrm("GetVipCoupon", msg);
                return false;
            }
        }

        /// <summary>
        /// Builds an app 0107 request with verify_code, require_valid_date as Y or N, and the
        /// lookup pair named by the same isUseCondType rule as DoGetCashCard. It posts the request
        /// to loginData.url and, unlike the other builders, does not log the reply.
        /// </summary>
        private static bool DoGetVipCoupon(ref string msg, string condValue, string verifyCode, bool requireValidDate, int condType, CrmConfigData loginData, out string resXml)
        {
            string app = "0107";
            string productCode = BaseService.Common.VELLAVANProc.GetProjectCode(string.Empty, "105");
            // condValue is checked for the 64-character form only when GetProjectCode returns the
            // name of ProjectCode.SYTEVO. A null or empty product code skips the check.
            if (!string.IsNullOrEmpty(productCode) && productCode.Equals(ProjectCode.SYTEVO.ToString()))
            {
                //二维码反解密处理
                string key = "CRM_EWM_KEY_0000";
                // A condValue of exactly 64 characters is passed with the fixed key to
                // EncryptUtils.DesEncryptCrmEwm. The first comma-separated field of the result
                // then replaces condValue, and condType becomes 2. Values of any other length are
                // sent unchanged. The result must contain a comma, because array[1] is read; a
                // throw here reaches the catch in GetVipCoupon.
                if (!string.IsNullOrEmpty(condValue) && condValue.Length == 64)
                {
                    string deResult = EncryptUtils.DesEncryptCrmEwm(key, condValue);
                    string[] array = deResult.Split(',');
                    string cardCode = array[0];
                    string mcard = array[1];
                    condType = 2;
                    condValue = cardCode;
                }
            }

            //获取卡信息
            XmlDocument doc = new XmlDocument();
            var xmldecl = doc.CreateXmlDeclaration("1.0", "GBK", null);
            doc.AppendChild(xmldecl);
            XmlElement root = doc.CreateElement("bfcrm_req");
            doc.AppendChild(root);

            root.SetAttribute("app", app);
            root.SetAttribute("sessionId", loginData.sessionId);
            root.SetAttribute("session_id", loginData.sessionId);

            root.AppendChild(XmlUtils.AppendChildNode(doc, "verify_code", verifyCode));
            // requireValidDate is sent as the literal Y or N.
            if (requireValidDate)
                root.AppendChild(XmlUtils.AppendChildNode(doc, "require_valid_date", "Y"));
            else
                root.AppendChild(XmlUtils.AppendChildNode(doc, "require_valid_date", "N"));
            if (!string.IsNullOrEmpty(loginData.isUseCondType) && loginData.isUseCondType == "1")
            {
                root.AppendChild(XmlUtils.AppendChildNode(doc, "cond_type", condType.ToString()));
                root.AppendChild(XmlUtils.AppendChildNode(doc, "cond_value", condValue));
            }
            else
            {
                root.AppendChild(XmlUtils.AppendChildNode(doc, "flag", condType.ToString()));
                root.AppendChild(XmlUtils.AppendChildNode(doc, "track_data", condValue));
            }
            string requestxml = doc.InnerXml;
            // The request is logged before sending; this request has no password element.
            LogHelper.InfoCrm("GetVipCoupon", requestxml);

            resXml = string.Empty;
            try
            {
                resXml = AppService.submitToServer(loginData.url, requestxml, app, true);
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
                LogHelper.InfoCrm("GetVipCoupon", msg);
                return false;
            }

            return true;
        }


        #endregion
    }
}
