/*
 * Sends sale, return and membership requests to a CRM front-end service as GBK-declared
 * "bfcrm_req" XML documents and reads the "bfcrm_resp" replies back into the caller's objects.
 * Each public method first gets a CrmConfigData session, using GetsessionId when the CRMMode app
 * setting is "HTTP" and GetSessionId_IP otherwise. It then calls a private Do* builder that writes
 * the request, posts it through AppService.submitToServer and hands back the raw reply. If
 * CheckIsSessionTimeout flags that reply, the public method fetches a new session and sends the
 * request once more. Finally it reads the success attribute and the result nodes, turning any
 * exception into a false return with a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CommonService.PubData;
using CommonService.CrmData;
using CommonService;
using CommonService.Utils.Common;
using BaseService.Common;
using CrmService.Data;
using System.Configuration;
using CommonService.Utils.Crypto;
using DataProvider;

namespace CrmService.CrmTrans
{
    public partial class CrmTransfer
    {
        /// <summary>
        /// Builds and posts a request carrying store, till, cashier and a member_from/member_to
        /// pair, and returns the raw reply in resXml without parsing it. Returns true only when a
        /// non-empty reply comes back that does not match the error check below. Both "sessionId"
        /// and "session_id" attributes carry the same session value, as in the other builders here.
        /// On any failure msg holds the reason and resXml is either empty or the error text.
        /// </summary>
        private static bool DoCZKDump(ref string msg, P_CZKDump cZKSaveMoneyCheckReq, CrmConfigData loginData, out string resXml)
        {
            string app = "0151";
            XmlDocument xd = new XmlDocument();
            XmlDeclaration xmlDec = xd.CreateXmlDeclaration("1.0", "GBK", null);
            xd.AppendChild(xmlDec);
            XmlElement root = xd.CreateElement("bfcrm_req");
            xd.AppendChild(root);
            root.SetAttribute("app", app);
            root.SetAttribute("sessionId", loginData.sessionId);
            root.SetAttribute("session_id", loginData.sessionId);

            root.AppendChild(XmlUtils.AppendChildNode(xd, "store_code", cZKSaveMoneyCheckReq.mddm));
            root.AppendChild(XmlUtils.AppendChildNode(xd, "pos_id", cZKSaveMoneyCheckReq.pos_id));
            root.AppendChild(XmlUtils.AppendChildNode(xd, "cashier", cZKSaveMoneyCheckReq.personCode));
            root.AppendChild(XmlUtils.AppendChildNode(xd, "cashier_name", cZKSaveMoneyCheckReq.personName));
            root.AppendChild(XmlUtils.AppendChildNode(xd, "memberid_from", cZKSaveMoneyCheckReq.memberid_from));
            root.AppendChild(XmlUtils.AppendChildNode(xd, "memberid_to", cZKSaveMoneyCheckReq.memberid_to));

            // InnerXml holds the whole document, declaration included, and this string is both
            // logged and sent.
            string reqXml = xd.InnerXml;

            LogHelper.InfoCrm("DoCZKDump请求", reqXml, "");
            // resXml is an out parameter, so it has to be assigned before the try; if
            // submitToServer throws, the caller still gets an empty string.
            resXml = string.Empty;
            try
            {
                //访问平台
                resXml = AppService.submitToServer(loginData.url, reqXml, app, true);
                LogHelper.InfoCrm("DoCZKDump响应", resXml, "");

                if (string.IsNullOrEmpty(resXml))
                {
                    msg = "访问CRM前置机失败！";
                    return false;
                }
                // Replies that compare at or after the marker text under string.CompareTo are
                // treated as an error message from the transport layer and passed to the caller
                // unchanged in msg.
                if (resXml.CompareTo("访问异常") >= 0)
                {
                    msg = resXml;
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = "访问CRM前置机失败:" + ex.Message;
                //添加日志
                LogHelper.InfoCrm("【DoCZKDump】", msg, "");
                return false;

            }
            return true;
        }

        /// <summary>
        /// 获取会员卡信息，并赠送礼券
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="vipCard"></param>
        /// <param name="serverBillId"></param>
        /// <param name="condType"></param>
        /// <param name="condValue"></param>
        /// <param name="cardCodeToCheck"></param>
        /// <param name="verifyCode"></param>
        /// <param name="sktno"></param>
        /// <returns></returns>
        public static bool GetVipCardToOfferCoupon(out string msg, out VipCard vipCard, int serverBillId, int condType, string condValue, string cardCodeToCheck, string verifyCode, string sktno)
        {
            // Both out values are reset first, so every early return leaves msg empty or set by
            // the session call and vipCard null.
            msg = string.Empty;
            vipCard = null;

            try
            {
                CrmConfigData loginData;
                // The CRMMode setting picks the session source: exactly "HTTP" uses GetsessionId
                // with till id sktno and store "-1", and any other value, a missing key included,
                // uses GetSessionId_IP.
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
                // condValue and condType are passed by value, so any rewrite of a QR code inside
                // DoGetVipCardToOfferCoupon is not seen here.
                bool rtn = DoGetVipCardToOfferCoupon(ref msg, serverBillId, condValue, condType, loginData, out resXml);
                //检查凭证是否过期
                if (rtn && CheckIsSessionTimeout(resXml))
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
                    rtn = DoGetVipCardToOfferCoupon(ref msg, serverBillId, condValue, condType, loginData, out resXml);
                }

                // A missing or malformed reply makes LoadXml throw, and the catch below reports it
                // as a relay failure.
                XmlDocument xd = new XmlDocument();
                xd.LoadXml(resXml);
                XmlNode root = xd.DocumentElement;
                // The root must carry a success attribute; only the exact value "N" counts as a
                // refusal, and any other value goes on to member parsing.
                string success = root.Attributes["success"].Value;
                if (success == "N")
                {
                    string failType = XmlUtils.GetChildNodeValue(root, "fail_type", false);
                    string message = XmlUtils.GetChildNodeValue(root, "message", false);
                    msg = message;
                    return false;
                }
                vipCard = new VipCard();
                // The absolute XPath expects the root element to be named bfcrm_resp; a reply
                // without a member node throws, which ends in the catch.
                XmlNode memberNode = root.SelectSingleNode("/bfcrm_resp/member");
                string cardId = memberNode.Attributes["id"].Value;
                // The member id attribute must be an integer string, otherwise int.Parse throws
                // and the whole call fails.
                vipCard.cardId = int.Parse(cardId);
                // A member node with no child elements still yields a VipCard that has only cardId
                // set and every other field left at its default.
                if (memberNode.ChildNodes.Count > 0)
                {
                    vipCard.cardCode = XmlUtils.GetChildNodeValue(memberNode, "code", false);
                    vipCard.vipName = XmlUtils.GetChildNodeValue(memberNode, "name", false);
                    // type_code is read with the flag set to true, unlike the other fields, and
                    // must parse as an integer.
                    vipCard.cardTypeId = int.Parse(XmlUtils.GetChildNodeValue(memberNode, "type_code", true));
                    vipCard.cardTypeName = XmlUtils.GetChildNodeValue(memberNode, "type_name", false);
                    vipCard.canOwnCoupon = XmlUtils.GetChildNodeValueBool(memberNode, "permit_voucher");
                    vipCard.canDiscount = XmlUtils.GetChildNodeValueBool(memberNode, "permit_discount");
                    vipCard.canCent = XmlUtils.GetChildNodeValueBool(memberNode, "cumulate_cent");
                    vipCard.canReturn = XmlUtils.GetChildNodeValueBool(memberNode, "permit_th");
                    // discount_method maps to discType: "rate" gives 1, "price" gives 2, and any
                    // other text gives 0, e.g. an empty value gives 0.
                    string discmethod = XmlUtils.GetChildNodeValue(memberNode, "discount_method", false);
                    if (discmethod.Equals("rate")) vipCard.discType = 1;
                    else if (discmethod.Equals("price")) vipCard.discType = 2;
                    else vipCard.discType = 0;
                }
            }
            catch (Exception ex)
            {
                // Any exception here, including parse errors, replaces whatever msg the earlier
                // steps set.
                msg = "前置机中转失败:" + ex.Message;
                LogHelper.InfoCrm("GetVipCardToOfferCoupon", msg, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取会员信息，并赠送礼券
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="serverBillId"></param>
        /// <param name="condValue"></param>
        /// <param name="condType"></param>
        /// <param name="loginData"></param>
        /// <param name="resXml"></param>
        /// <returns></returns>
        private static bool DoGetVipCardToOfferCoupon(ref string msg, int serverBillId, string condValue, int condType, CrmConfigData loginData, out string resXml)
        {
            // Builds the lookup request that carries the bill's server id and the member search
            // key, and returns the raw reply to GetVipCardToOfferCoupon for parsing.
            string app = "0121";

            //项目代码
            string projectCode = VELLAVANProc.GetProjectCode("", "105");
            // The QR handling only runs when the project code returned by
            // VELLAVANProc.GetProjectCode equals ProjectCode.RALRAREL.
            if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.RALRAREL.ToString()))
            {
                string prefixOfCrm = "CRM7075000000000";
                //如果是crm二维码
                if (!string.IsNullOrEmpty(condValue) && condValue.Length == 64)
                {
                    // The decrypted text is split on commas: the first part replaces condValue and
                    // condType is forced to 2. For example, a 64-character scan that decrypts to
                    // "A,B" is sent as cond value "A" with type 2. A result without a comma makes
                    // condValues[1] throw, and the caller's catch turns that into a failure.
                    string decString = EncryptUtils.DesEncryptCrmEwm(prefixOfCrm, condValue);
                    string[] condValues = decString.Split(',');

                    string dynamicBarCode = condValues[0];
                    string verifyCode = condValues[1];
                    condType = 2;
                    condValue = dynamicBarCode;
                }
            }

            XmlDocument xd = new XmlDocument();
            XmlDeclaration xmlDec = xd.CreateXmlDeclaration("1.0", "GBK", null);
            xd.AppendChild(xmlDec);
            XmlElement root = xd.CreateElement("bfcrm_req");
            xd.AppendChild(root);
            root.SetAttribute("app", app);
            root.SetAttribute("sessionId", loginData.sessionId);
            root.SetAttribute("session_id", loginData.sessionId);

            root.AppendChild(XmlUtils.AppendChildNode(xd, "server_bill_id", serverBillId.ToString()));
            // The session's isUseCondType setting chooses the element names: "1" sends
            // cond_type/cond_value, and anything else, null included, sends the same two values as
            // flag/track_data.
            if (!string.IsNullOrEmpty(loginData.isUseCondType) && loginData.isUseCondType == "1")
            {
                root.AppendChild(XmlUtils.AppendChildNode(xd, "cond_type", condType.ToString()));
                root.AppendChild(XmlUtils.AppendChildNode(xd, "cond_value", condValue));
            }
            else
            {
                root.AppendChild(XmlUtils.AppendChildNode(xd, "flag", condType.ToString()));
                root.AppendChild(XmlUtils.AppendChildNode(xd, "track_data", condValue));
            }
            string reqXml = xd.InnerXml;

            LogHelper.InfoCrm("GetVipCardToOfferCoupon", reqXml, "");
            resXml = string.Empty;
            try
            {
                //访问平台
                resXml = AppService.submitToServer(loginData.url, reqXml, app, true);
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
                //添加日志
                LogHelper.InfoCrm("GetVipCardToOfferCoupon", msg, "");
                return false;

            }
            // The reply is logged only after it has passed the empty and error checks; failures
            // are logged in the catch or not at all.
            LogHelper.InfoCrm("GetVipCardToOfferCoupon", resXml, "");
            return true;
        }
        


        /// <summary>
        /// 保存单据
        /// </summary>
        /// <returns></returns>
        public static bool SaveRSaleBillArticles(out string msg, out int serverBillId, out double decMoney, out RSaleBillArticleDecMoney[] articleDecMoneys, out RSaleBillArticlePromFlag[] articlePromFlags, RSaleBillHead billHead, RSaleBillArticle[] billArticles, DiscountVoucherCode[] voucherCodeArtciles, ArticleVoucherDisc[] voucherDiscArtciles)
        {
            // Saves a sale or return bill to the CRM and returns the server bill id, the total
            // discount (dec_sum) and the per-article discount split. articlePromFlags is set to
            // null here and is never filled by this method.
            DateTime df1 = DateTime.Now;
            msg = string.Empty;
            serverBillId = 0;
            decMoney = 0;
            articleDecMoneys = null;
            articlePromFlags = null;

            //项目代码
            string projectCode = VELLAVANProc.GetProjectCode("", "105");

            bool flag = false;
            try
            {
                CrmConfigData loginData;

                if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                {
                    // In HTTP mode the session is requested for the bill's till and store, so the
                    // session depends on billHead.PosId and billHead.StoreId.
                    flag = GetsessionId(billHead.PosId, out loginData, out msg, true, billHead.StoreId);
                    if (!flag)
                    {
                        return false;
                    }
                }

                else
                {
                    if (!GetSessionId_IP(billHead.PosId, out loginData, out msg, true))
                    {
                        return false;
                    }
                }
                string resXml;
                // A failed first call is not retried; control falls through to the final return
                // false with msg as set by DoSaveRSaleBillArticles.
                bool rtn = DoSaveRSaleBillArticles(ref msg, billHead, billArticles, loginData, voucherCodeArtciles, voucherDiscArtciles, out resXml);
                // The raw reply is logged here whether or not the call succeeded, so an empty
                // string can appear in the log.
                LogHelper.InfoCrm("SaveRSaleBillArticles", resXml, "");
                if (rtn)
                {

                    //检查凭证是否过期
                    if (rtn && CheckIsSessionTimeout(resXml))
                    {
                        if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                        {
                            flag = GetsessionId(billHead.PosId, out loginData, out msg, false, billHead.StoreId);
                            if (!flag)
                            {
                                return false;
                            }
                        }

                        else
                        {
                            if (!GetSessionId_IP(billHead.PosId, out loginData, out msg, false))
                            {
                                return false;
                            }
                        }
                        // The retried call reuses the same head, articles and voucher lists, so
                        // the server receives the same bill a second time under the new session.
                        rtn = DoSaveRSaleBillArticles(ref msg, billHead, billArticles, loginData, voucherCodeArtciles, voucherDiscArtciles, out resXml);
                    }

                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml(resXml);
                    XmlNode root = xd.DocumentElement;
                    string success = root.Attributes["success"].Value;
                    // On refusal only the message child is copied into msg; serverBillId and
                    // decMoney stay 0.
                    if (success == "N")
                    {
                        msg = XmlUtils.GetChildNodeValue(root, "message", false);
                        return false;
                    }

                    XmlNode serverBillIdNode = root.SelectSingleNode("/bfcrm_resp/server_bill_id");
                    // server_bill_id must exist and be an integer; otherwise the exception is
                    // caught and the save reports failure even though the server accepted the
                    // bill.
                    serverBillId = int.Parse(serverBillIdNode.InnerText);

                    //小票金额，ps:3.7 之前版本 小票金额 后台有错误
                    if (XmlUtils.GetChildNodeValue(root, "dec_sum", true).Length > 0)
                    {
                        decMoney = XmlUtils.GetChildNodeValueDouble(root, "dec_sum");
                    }

                    //小票分摊
                    List<RSaleBillArticleDecMoney> articleDecMoneyList = new List<RSaleBillArticleDecMoney>();
                    XmlNode articleDecMoneyNode = root.SelectSingleNode("/bfcrm_resp/article_dec_list");
                    if (articleDecMoneyNode != null)
                    {
                        foreach (XmlNode innerNode in articleDecMoneyNode.ChildNodes)
                        {
                            RSaleBillArticleDecMoney dec = new RSaleBillArticleDecMoney();
                            dec.ArticleInx = int.Parse(XmlUtils.GetChildNodeValue(innerNode, "article_inx", false));
                            dec.DecMoney = XmlUtils.GetChildNodeValueDouble(innerNode, "dec_share");
                            dec.DecMoneyIsExpense = 0;
                            string isExpense = XmlUtils.GetChildNodeValue(innerNode, "is_expense", false);
                            //1：表示是费用项
                            if (isExpense == "Y" || isExpense == "1" || isExpense == "2")
                            {
                                dec.DecMoneyIsExpense = 1;
                            }
                            articleDecMoneyList.Add(dec);
                        }
                    }
                    articleDecMoneys = articleDecMoneyList.ToArray();

                    return true;
                }
                // Reached only when the first DoSaveRSaleBillArticles call returned false.
                return false;
            }
            catch (Exception ex)
            {
                msg = "前置机中转失败:" + ex.Message;
                //添加日志
                LogHelper.InfoCrm("SaveRSaleBillArticles", msg, "");
                return false;
            }
        }

        /// <summary>
        /// 保存小票信息
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="billHead"></param>
        /// <param name="billArticles"></param>
        /// <param name="loginData"></param>
        /// <param name="voucherCodeArtciles"></param>
        /// <param name="voucherDiscArtciles"></param>
        /// <param name="resXml"></param>
        /// <returns></returns>
        private static bool DoSaveRSaleBillArticles(ref string msg, RSaleBillHead billHead, RSaleBillArticle[] billArticles, CrmConfigData loginData, DiscountVoucherCode[] voucherCodeArtciles, ArticleVoucherDisc[] voucherDiscArtciles, out string resXml)
        {
            // Writes the full bill document: member, points type, head, article list, voucher
            // codes and per-article voucher splits. It returns the raw reply without parsing it.
            string app = "0103";

            VELLAVAN vellavan = null;
            string projectCode = "";
            try
            {
                // A configured PROJECTCODE skips the till lookup, so vellavan stays null and no jflxid
                // element is sent.
                projectCode = ConfigurationManager.AppSettings["PROJECTCODE"];
            }
            catch (Exception)
            {
                projectCode = "";
            }
            // With no PROJECTCODE setting, the till configuration for PosId and StoreCode must
            // exist; if it does not, the method returns false with an empty reply, and msg is left
            // as it was.
            if (string.IsNullOrEmpty(projectCode))
            {
                //查询款台配置，用于传参
                MsgInfo msgInfo;
                VELLAVANProc.GetVELLAVANInfo(billHead.PosId, billHead.StoreCode, out vellavan, out msgInfo, 0);
                if (vellavan == null)
                {
                    resXml = string.Empty;
                    msgInfo = ErrorMsg.E2001("没有查到款台配置");
                    return false;
                }
            }

            XmlDocument xd = new XmlDocument();
            XmlDeclaration xmlDeclaration = xd.CreateXmlDeclaration("1.0", "GBK", null);
            xd.AppendChild(xmlDeclaration);
            XmlElement root = xd.CreateElement("bfcrm_req");
            xd.AppendChild(root);
            root.SetAttribute("app", app);
            root.SetAttribute("sessionId", loginData.sessionId);
            root.SetAttribute("session_id", loginData.sessionId);
            // VipId -1 marks a bill without a member, and then neither member_id nor member_code
            // is written.
            if (billHead.VipId != -1)
            {
                root.AppendChild(XmlUtils.AppendChildNode(xd, "member_id", billHead.VipId.ToString()));
                root.AppendChild(XmlUtils.AppendChildNode(xd, "member_code", billHead.VipCode));
            }
            root.AppendChild(XmlUtils.AppendChildNode(xd, "pre_sale_date", billHead.Pre_sale_date));


            //免税机构取免税积分参数    
            if (vellavan != null)
            {
                if (vellavan.permit_freetax == 1)
                {
                    root.AppendChild(XmlUtils.AppendChildNode(xd, "jflxid", vellavan.msjfbj));
                }
                else
                {
                    root.AppendChild(XmlUtils.AppendChildNode(xd, "jflxid", vellavan.ysjfbj));
                }
            }

            //添加小票节点
            XmlElement billNode = xd.CreateElement("bill");
            root.AppendChild(billNode);
            billNode.SetAttribute("id", billHead.BillId.ToString());
            XmlElement headNode = xd.CreateElement("head");
            billNode.AppendChild(headNode);
            string saleType = string.Empty;
            // BillType 0 is sent as "sale"; every other value, not just 1, is sent as "return".
            if (billHead.BillType == 0)
                saleType = "sale";
            else
                saleType = "return";
            headNode.AppendChild(XmlUtils.AppendChildNode(xd, "type", saleType));
            headNode.AppendChild(XmlUtils.AppendChildNode(xd, "time_shopping", billHead.SaleTime));
            headNode.AppendChild(XmlUtils.AppendChildNode(xd, "date_account", billHead.AccountDate));
            headNode.AppendChild(XmlUtils.AppendChildNode(xd, "cashier", billHead.Cashier));
            headNode.AppendChild(XmlUtils.AppendChildNode(xd, "machine_old", billHead.OriginalPosId));
            headNode.AppendChild(XmlUtils.AppendChildNode(xd, "bill_id_old", billHead.OriginalBillId.ToString()));
            headNode.AppendChild(XmlUtils.AppendChildNode(xd, "order_no", billHead.OrderNo));
            // projectCode here comes from the PROJECTCODE app setting, not from
            // VELLAVANProc.GetProjectCode as in the public methods. TORBENO takes bj_xs from the
            // session's xsbj, and RENTETRA takes it from the bill head.
            if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.TORBENO.ToString()))
            {
                headNode.AppendChild(XmlUtils.AppendChildNode(xd, "bj_xs", loginData.xsbj.ToString()));
            }
            else if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.RENTETRA.ToString()))
            {
                headNode.AppendChild(XmlUtils.AppendChildNode(xd, "bj_xs", billHead.Xsbj.ToString()));
            }
            // is_not_delete "Y" is added only for RALLATRA bills whose head Xsbj equals 1; every
            // other case omits the element.
            if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.RALLATRA.ToString())
                && billHead.Xsbj == 1)
            {
                headNode.AppendChild(XmlUtils.AppendChildNode(xd, "is_not_delete", "Y"));
            }
            XmlElement articleListNode = xd.CreateElement("article_list");
            billNode.AppendChild(articleListNode);
            // Articles are written in array order with their inx and inx_old indexes, and these
            // indexes are what the reply's article_inx values refer back to.
            foreach (RSaleBillArticle billArticle in billArticles)
            {
                XmlElement articleNode = xd.CreateElement("article");
                articleNode.SetAttribute("inx", billArticle.Inx.ToString());
                articleNode.SetAttribute("inx_old", billArticle.Inx_Old.ToString());
                articleListNode.AppendChild(articleNode);
                articleNode.AppendChild(XmlUtils.AppendChildNode(xd, "dept_sale", billArticle.DeptCode));
                articleNode.AppendChild(XmlUtils.AppendChildNode(xd, "code", billArticle.ArticleCode));
                articleNode.AppendChild(XmlUtils.AppendChildNode(xd, "quantity", billArticle.SaleNum.ToString()));
                articleNode.AppendChild(XmlUtils.AppendChildNode(xd, "amount", billArticle.SaleMoney.ToString()));
                //新增简称
                if (!string.IsNullOrEmpty(billArticle.Brief))
                {
                    articleNode.AppendChild(XmlUtils.AppendChildNode(xd, "brief", billArticle.Brief));
                }

                //分摊后小于等于零是否允许参加且分摊
                if (billArticle.IsNoProm)
                    articleNode.AppendChild(XmlUtils.AppendChildNode(xd, "bj_bcjhd", "Y"));
                else
                    articleNode.AppendChild(XmlUtils.AppendChildNode(xd, "bj_bcjhd", "N"));
                if (billArticle.IsNoDecM)//是否只赠送积分
                    articleNode.AppendChild(XmlUtils.AppendChildNode(xd, "bj_bcjmj", "Y"));
                else
                    articleNode.AppendChild(XmlUtils.AppendChildNode(xd, "bj_bcjmj", "N"));
                //是否全单不累计金额
                if (billArticle.IsNoCent)
                    articleNode.AppendChild(XmlUtils.AppendChildNode(xd, "no_cent", "Y"));
                else
                    articleNode.AppendChild(XmlUtils.AppendChildNode(xd, "no_cent", "N"));

                // Discount amounts are written only when non-zero; a missing amount_discount
                // element therefore means zero.
                if (billArticle.DiscMoney != 0)
                    articleNode.AppendChild(XmlUtils.AppendChildNode(xd, "amount_discount", billArticle.DiscMoney.ToString()));
                if (billArticle.VipDiscMoney != 0)
                    articleNode.AppendChild(XmlUtils.AppendChildNode(xd, "amount_discount_member", billArticle.VipDiscMoney.ToString()));
                articleNode.AppendChild(XmlUtils.AppendChildNode(xd, "shop_id", billArticle.ShopId));
            }

            //优惠券明细(按小票)
            XmlElement discNode = xd.CreateElement("disc_voucher_code_list");
            billNode.AppendChild(discNode);
            foreach (DiscountVoucherCode code in voucherCodeArtciles)
            {
                discNode.AppendChild(XmlUtils.AppendChildNode(xd, "code", code.couponCode));
            }

            //优惠券分摊(按单品)
            XmlElement discVoucherNode = xd.CreateElement("article_voucher_disc_list");
            billNode.AppendChild(discVoucherNode);
            // Each voucher split becomes an item tied to an article by inx; voucher_id and
            // disc_bill_id are both filled from discountBillId, and the amount is formatted by
            // CommonUtils.MoneyToString.
            foreach (ArticleVoucherDisc code in voucherDiscArtciles)
            {
                XmlElement itemNode = xd.CreateElement("item");
                discVoucherNode.AppendChild(itemNode);
                itemNode.AppendChild(XmlUtils.AppendChildNode(xd, "article_inx", code.inx.ToString()));
                itemNode.AppendChild(XmlUtils.AppendChildNode(xd, "voucher_id", code.discountBillId.ToString()));
                itemNode.AppendChild(XmlUtils.AppendChildNode(xd, "amount_disc", (CommonUtils.MoneyToString(code.discountMoney))));
                itemNode.AppendChild(XmlUtils.AppendChildNode(xd, "disc_bill_id", code.discountBillId.ToString()));
                itemNode.AppendChild(XmlUtils.AppendChildNode(xd, "rate_disc", code.discountRate.ToString()));
            }

            string reqXml = xd.InnerXml;

            LogHelper.InfoCrm("SaveRSaleBillArticles", reqXml, "");
            resXml = string.Empty;
            try
            {
                //访问平台
                resXml = AppService.submitToServer(loginData.url, reqXml, app, true);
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
                //添加日志
                LogHelper.InfoCrm("SaveRSaleBillArticles", msg, "");
                return false;

            }
            return true;
        }

        /// <summary>
        /// 保存退货小票单据
        /// </summary>
        /// <returns></returns>
        public static bool SaveRSaleBackBillArticles(out string msg, out int serverBillId, out bool isNeedBuyCent, out string NeedBuyCentMoney, out string NeedBuyCent, out string NeedReturnCent, out bool isLottery, out bool isNeedVipBackVoucher, out OfferBackCoupon[] offerBackCoupons, out CouponPayback[] paybackCoupons, RSaleBillHead billHead, RSaleBillArticle[] billArticles)
        {
            // Saves a return bill and reads the server's answers: bill ids, points to return or
            // buy back, lottery and voucher-return flags, vouchers to hand back and vouchers paid
            // for. All outputs get defaults first, so a refusal leaves them at "0", false or null.
            DateTime df1 = DateTime.Now;
            msg = string.Empty;
            serverBillId = 0;
            int save_bill_id_old = 0;
            isNeedBuyCent = false;
            isLottery = false;
            NeedBuyCentMoney = "0";
            NeedBuyCent = "0";
            NeedReturnCent = "0";
            offerBackCoupons = null;
            paybackCoupons = null;

            isNeedVipBackVoucher = false;

            // resXml is declared outside the try so the catch can return the raw reply as the
            // message.
            string resXml = "";
            //项目代码
            string projectCode = VELLAVANProc.GetProjectCode("", "105");
            bool flag = false;
            try
            {
                CrmConfigData loginData;

                if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                {
                    flag = GetsessionId(billHead.PosId, out loginData, out msg, true, billHead.StoreId);
                    if (!flag)
                    {
                        return false;
                    }
                }
                else
                {
                    if (!GetSessionId_IP(billHead.PosId, out loginData, out msg, true))
                    {
                        return false;
                    }
                }
                // Unlike SaveRSaleBillArticles, a false result here is not checked: parsing goes
                // ahead, and an empty reply makes LoadXml throw into the catch.
                bool rtn = DoSaveRSaleBackBillArticles(ref msg, billHead, billArticles, loginData, out resXml);
                //检查凭证是否过期
                if (rtn && CheckIsSessionTimeout(resXml))
                {
                    if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                    {
                        flag = GetsessionId(billHead.PosId, out loginData, out msg, false, billHead.StoreId);
                        if (!flag)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!GetSessionId_IP(billHead.PosId, out loginData, out msg, false))
                        {
                            return false;
                        }
                    }
                    rtn = DoSaveRSaleBackBillArticles(ref msg, billHead, billArticles, loginData, out resXml);
                }
                XmlDocument xd = new XmlDocument();
                xd.LoadXml(resXml);
                XmlNode root = xd.DocumentElement;
                string success = root.Attributes["success"].Value;
                if (success == "N")
                {
                    msg = XmlUtils.GetChildNodeValue(root, "message", false);
                    return false;
                }
                XmlNode serverBillIdNode = root.SelectSingleNode("/bfcrm_resp/server_bill_id");
                serverBillId = int.Parse(serverBillIdNode.InnerText);
                // server_bill_id_old is optional and is parsed into a local that nothing else in
                // this method reads.
                XmlNode serverBillIdOldNode = root.SelectSingleNode("/bfcrm_resp/server_bill_id_old");
                if (serverBillIdOldNode != null)
                {
                    save_bill_id_old = int.Parse(serverBillIdOldNode.InnerText);
                }
                // thjf, when present, is copied as raw text into NeedReturnCent; otherwise it
                // stays "0".
                XmlNode thjfNode = root.SelectSingleNode("/bfcrm_resp/thjf");
                if (thjfNode != null)
                {
                    NeedReturnCent = thjfNode.InnerText;
                }
                XmlNode isLotteryNode = root.SelectSingleNode("/bfcrm_resp/is_lottery");
                // Flag nodes are tested for presence first, and only the exact text "Y" counts as
                // true.
                if (isLotteryNode != null)
                {
                    isLottery = (XmlUtils.GetChildNodeValue(root, "is_lottery", false) == "Y");
                }
                XmlNode isNeedVipBackVoucherNode = root.SelectSingleNode("/bfcrm_resp/need_vip_back_voucher");
                if (isNeedVipBackVoucherNode != null)
                {
                    isNeedVipBackVoucher = (XmlUtils.GetChildNodeValue(root, "need_vip_back_voucher", false) == "Y");
                }
                XmlNode isNeedBuyCentNode = root.SelectSingleNode("/bfcrm_resp/bRequire_buy_jf");
                XmlNode needBuyCentMessageNode = root.SelectSingleNode("/bfcrm_resp/msg_buy_jf");
                // When bRequire_buy_jf is present, the buy-back money, points and message are read
                // together, and msg then holds the server's buy-back text even on success.
                if (isNeedBuyCentNode != null)
                {
                    isNeedBuyCent = (XmlUtils.GetChildNodeValue(root, "bRequire_buy_jf", false) == "Y");
                    NeedBuyCentMoney = XmlUtils.GetChildNodeValue(root, "buy_money", false);
                    NeedBuyCent = XmlUtils.GetChildNodeValue(root, "cent_to_buy", false);
                    msg = XmlUtils.GetChildNodeValue(root, "msg_buy_jf", false);
                }
                // If cent_to_buy came back empty, the points to buy fall back to the return
                // points, e.g. thjf "120" with an empty cent_to_buy gives NeedBuyCent "120".
                if (string.IsNullOrEmpty(NeedBuyCent))
                {
                    NeedBuyCent = NeedReturnCent;
                }

                List<OfferBackCoupon> offerBackCouponList = new List<OfferBackCoupon>();
                XmlNode offerBackCouponNode = root.SelectSingleNode("/bfcrm_resp/grant_voucher_list");
                if (offerBackCouponNode != null)
                {
                    // Each child of grant_voucher_list must carry integer id and date_valid
                    // attributes; a missing attribute throws and fails the whole save.
                    foreach (XmlNode innerNode in offerBackCouponNode.ChildNodes)
                    {
                        OfferBackCoupon coupon = new OfferBackCoupon();
                        coupon.couponType = int.Parse(innerNode.Attributes["id"].Value);
                        coupon.validDate = innerNode.Attributes["date_valid"].Value;//不能使用get_child_node_value函数获取objNode的date_valid
                        coupon.couponTypeName = XmlUtils.GetChildNodeValue(innerNode, "name", false);
                        coupon.offerMoney = XmlUtils.GetChildNodeValue(innerNode, "amount", true);
                        coupon.balance = XmlUtils.GetChildNodeValue(innerNode, "balance", true);
                        coupon.difference = XmlUtils.GetChildNodeValue(innerNode, "diff_deduct", true);
                        offerBackCouponList.Add(coupon);
                    }
                }
                offerBackCoupons = offerBackCouponList.ToArray();

                List<CouponPayback> paybackCouponList = new List<CouponPayback>();
                XmlNode paybackCouponNode = root.SelectSingleNode("/bfcrm_resp/pay_voucher_list");
                if (paybackCouponNode != null)
                {
                    // pay_voucher_list has two levels, and each grandchild becomes one
                    // CouponPayback entry, with its id attribute parsed as the coupon type.
                    foreach (XmlNode innerNode11 in paybackCouponNode.ChildNodes)
                    {
                        foreach (XmlNode innerNode in innerNode11.ChildNodes)
                        {
                            CouponPayback coupon = new CouponPayback();
                            coupon.couponType = int.Parse(innerNode.Attributes["id"].Value);
                            coupon.couponTypeName = XmlUtils.GetChildNodeValue(innerNode, "name", false);

                            coupon.payMoney = XmlUtils.GetChildNodeValue(innerNode, "amount", true);
                            coupon.pay_cent = XmlUtils.GetChildNodeValue(innerNode, "pay_cent", false);
                            paybackCouponList.Add(coupon);
                        }
                    }
                }
                paybackCoupons = paybackCouponList.ToArray();
                return true;
            }
            catch (Exception ex)
            {
                // On an exception the caller receives the raw reply text as msg, which may be
                // empty, while the exception text goes only to the log.
                msg = resXml;
                //添加日志
                LogHelper.InfoCrm("SaveRSaleBackBillArticles", "前置机中转失败:" + ex.Message, "");
                return false;
            }

        }

    }
}
