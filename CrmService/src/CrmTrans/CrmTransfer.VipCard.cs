/*
 * Builds GBK-declared bfcrm_req XML requests for a CRM front-end, each tagged with an app code and
 * the current session id, sends them through AppService.submitToServer and parses the bfcrm_resp
 * replies into VipCard objects. GetVipCard, GetVipCardList and OpenVipCard share one flow. They
 * log in through GetsessionId or GetSessionId_IP, chosen by the CRMMode app setting, then call a
 * Do* helper that builds and sends the request. If CheckIsSessionTimeout sees a session failure,
 * they log in again and resend exactly once before parsing. DoCZKSaveMoney and DoCZKSaveMoneyCheck
 * only build and send their requests and hand back the raw reply.
 */
using System;
using System.Xml;

using System.Collections.Generic;

using BaseService.Common;
using CommonService;
using CommonService.Utils;
using CommonService.Utils.Crypto;
using CommonService.PubData;
using CommonService.CrmData;

namespace CrmService.CrmTrans
{
    public partial class CrmTransfer
    {
        /// <summary>
        /// Returns true only when the reply root has success="N" and a fail_type child equal to
        /// "session". Any other reply, including one that cannot be parsed, returns false, so the
        /// callers then parse the reply normally instead of logging in again.
        /// </summary>
        private static bool CheckIsSessionTimeout(string resXml)
        {
            try
            {
                XmlDocument outXmlDoc = new XmlDocument();
                outXmlDoc.LoadXml(resXml);
                XmlNode resXmlNode = outXmlDoc.DocumentElement;
                // XmlAttributeCollection returns null for a missing attribute, so a reply without
                // success throws here and ends in the catch below, which returns false.
                string strSuccess = resXmlNode.Attributes["success"].Value;
                if (strSuccess == "N")
                {
                    // The second argument differs between this branch and the else branch, so the
                    // log shows which branch was taken.
                    LogHelper.Info("CheckIsSessionTimeout=" + strSuccess, "000000");
                    string fail_type = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(resXmlNode, "fail_type", false);
                    string message = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(resXmlNode, "message", false);
                    // The match is exact and case-sensitive, so only the literal "session" counts
                    // as a timeout.
                    if (fail_type.Equals("session"))
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    LogHelper.Info("CheckIsSessionTimeout=" + strSuccess, "1111111");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and mapped to false, so a malformed reply never triggers
                // a second login; the caller's own parsing then raises the error.
                LogHelper.InfoCrm("前置机中转失败", ex.Message, "");
                return false;
            }
        }

        /// <summary>
        /// 获取CRM会员卡
        /// </summary>
        public static bool GetVipCard(out string msg, out VipCard vipCard, int condType, string condValue, string cardCodeToCheck, string verifyCode, string sktno)
        {
            // Both out values are set first, so every return path leaves vipCard null unless the
            // reply was parsed successfully.
            msg = string.Empty;
            vipCard = null;
            try
            {
                //登录
                CrmConfigData loginData;
                // Only the exact value "HTTP" selects GetsessionId, which takes the extra "-1"
                // argument. Any other value, including a missing key, uses GetSessionId_IP. Both
                // fill loginData, whose sessionId and url are used by the request helper.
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

                string resXml;
                // msg is passed by ref so the helper can replace it with a transport error; on
                // success it is left as it was.
                bool isSucc = DoGetVipCard(ref msg, condType, condValue, loginData, out resXml);
                if (isSucc)
                {
                    // On a session failure, the login is repeated with the fourth argument set to
                    // false instead of true, and the same condType and condValue are sent once
                    // more. There is no third attempt.
                    if (isSucc && CheckIsSessionTimeout(resXml))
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
                        // resXml now holds the second reply, and everything below parses that one.
                        isSucc = DoGetVipCard(ref msg, condType, condValue, loginData, out resXml);

                    }
                    XmlDocument outXmlDoc = new XmlDocument();
                    // LoadXml throws on text that is not XML; the outer catch turns that into a
                    // false result with the exception message.
                    outXmlDoc.LoadXml(resXml);
                    XmlNode resXmlNode = outXmlDoc.DocumentElement;
                    string strSuccess = resXmlNode.Attributes["success"].Value;
                    // A reply with success="N" returns false with msg set to its message child,
                    // and vipCard stays null.
                    if (strSuccess == "N")
                    {
                        string fail_type = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(resXmlNode, "fail_type", false);
                        string message = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(resXmlNode, "message", false);
                        msg = message;
                        return false;
                    }
                    // The card is created before the child check below, so a member element
                    // carrying only an id returns true with just cardId set.
                    vipCard = new VipCard();
                    // This absolute path requires the root to be bfcrm_resp. A reply without a
                    // member element leaves memberNode null, and the next line then throws into
                    // the outer catch.
                    XmlNode memberNode = resXmlNode.SelectSingleNode("/bfcrm_resp/member");
                    string id = memberNode.Attributes["id"].Value;
                    // int.Parse throws on an empty or non-numeric id, which fails the whole lookup
                    // through the outer catch.
                    vipCard.cardId = int.Parse(id);
                    if (memberNode.ChildNodes.Count > 0)
                    {
                        vipCard.cardCode = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "code", false);
                        vipCard.vipName = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "name", false);
                        // type_code and, further down, sex are parsed with int.Parse, so a
                        // non-numeric value in either fails the whole lookup rather than only one
                        // field.
                        vipCard.cardTypeId = int.Parse(CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "type_code", true));
                        vipCard.cardTypeName = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "type_name", false);
                        vipCard.canOwnCoupon = CommonService.Utils.Common.XmlUtils.GetChildNodeValueBool(memberNode, "permit_voucher");
                        vipCard.canDiscount = CommonService.Utils.Common.XmlUtils.GetChildNodeValueBool(memberNode, "permit_discount");
                        vipCard.canCent = CommonService.Utils.Common.XmlUtils.GetChildNodeValueBool(memberNode, "cumulate_cent");
                        vipCard.canReturn = CommonService.Utils.Common.XmlUtils.GetChildNodeValueBool(memberNode, "permit_th");
                        string discType = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "discount_method", false);
                        // The discount method maps "rate" to 1 and "price" to 2; any other text
                        // maps to 0.
                        if (discType.Equals("rate"))
                            vipCard.discType = 1; //按折扣
                        else if (discType.Equals("price"))
                            vipCard.discType = 2; //按价格
                        else
                            vipCard.discType = 0;
                        // The point balances are stored as the strings from the reply and are not
                        // converted to numbers here.
                        vipCard.validCent = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "cent_available", true);
                        vipCard.stageCent = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "cent_period", true);
                        vipCard.yearCent = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "cent_bn", true);
                        vipCard.cent_bh = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "cent_available_bh", true);
                        vipCard.cent_gwzx = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "cent_available_gwzx", true);
                        vipCard.hello = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "hello", false);
                        vipCard.sexType = int.Parse(CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "sex", true));
                        vipCard.cardDateValid = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "yxq", false);
                        vipCard.mobile = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "phone", false);
                        vipCard.idNo = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "sfzbh", false);
                        vipCard.birthday = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "csrq", false);

                        // The absolute path reads the group list under the first member element.
                        // vipCardGroupList stays null when the element is absent and is an empty
                        // list when the element has no children.
                        XmlNode vipGroupListNode = resXmlNode.SelectSingleNode("/bfcrm_resp/member/vip_group_list");
                        if (vipGroupListNode != null)
                        {
                            vipCard.vipCardGroupList = new List<VipCard_Group>();
                            // Each child becomes one group in document order, and each must carry
                            // an id attribute.
                            foreach (XmlNode xmlNode in vipGroupListNode.ChildNodes)
                            {
                                VipCard_Group item = new VipCard_Group();
                                item.id = xmlNode.Attributes["id"].Value;
                                item.name = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(xmlNode, "name", false);
                                vipCard.vipCardGroupList.Add(item);
                            }
                        }
                        // Each child of points_list must carry a jflxid attribute. validPoints is
                        // kept as text, and vipCardPointList stays null when the element is
                        // absent.
                        XmlNode pointslistNode = resXmlNode.SelectSingleNode("/bfcrm_resp/member/points_list");
                        if (pointslistNode != null)
                        {
                            vipCard.vipCardPointList = new List<VipCard_Points>();
                            foreach (XmlNode xmlNode in pointslistNode.ChildNodes)
                            {
                                VipCard_Points item = new VipCard_Points();
                                item.jflxid = xmlNode.Attributes["jflxid"].Value;
                                item.jflx_name = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(xmlNode, "jflx_name", false);
                                item.validPoints = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(xmlNode, "validPoints", false);
                                vipCard.vipCardPointList.Add(item);
                            }
                        }
                    }
                    // True is returned even when the member element had no child nodes.
                    return true;
                }
                // Reached only when the first call to DoGetVipCard failed; msg then holds that
                // helper's error text.
                return false;
            }
            catch (Exception ex)
            {
                // Every exception in login, parsing or conversion ends here as false. msg gets the
                // fixed prefix plus the exception text and is logged under GetVipCard.
                msg = "前置机中转失败:" + ex.Message;
                LogHelper.InfoCrm("GetVipCard", msg, "");
                return false;
            }
        }

        /// <summary>
        /// Builds and sends the app 0101 member lookup and returns the raw reply without parsing
        /// it. It returns false with msg set when sending fails or the reply is empty or rejected.
        /// </summary>
        private static bool DoGetVipCard(ref string msg, int condType, string condValue, CrmConfigData loginData, out string resXml)
        {
            // The app code is written into the root attribute and also passed to submitToServer.
            string strApp = "0101";
            // The conversion block below runs only when the project code for "105" is non-empty
            // and equals the name of ProjectCode.GARDETEC.
            string projectCode = BaseService.Common.VELLAVANProc.GetProjectCode("", "105");
            if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(CommonService.PubData.ProjectCode.GARDETEC.ToString()))
            {
                string storeCode = "CRM7075000000000";
                // Under that project, a condValue of exactly 64 characters is passed to
                // DesEncryptCrmEwm together with a fixed store code. The result is split on
                // commas: for a result "A,B", condValue becomes "A" and condType becomes 2. A
                // result without a comma makes SrcID[1] throw, which this method does not catch,
                // so it reaches the caller's catch.
                if (!string.IsNullOrEmpty(condValue) && condValue.Length == 64)
                {
                    string srcStrID = EncryptUtils.DesEncryptCrmEwm(storeCode, condValue);
                    string[] SrcID = srcStrID.Split(',');
                    string srcStr = SrcID[0];
                    string strCrmMemID = SrcID[1];
                    // Only the local parameter copies change, so the caller still holds the
                    // original value, and its retry call repeats this conversion.
                    condType = 2;//代表卡号

                    condValue = srcStr;
                }
            }
            XmlDocument inXmlDoc = new XmlDocument();
            // The declaration names GBK, and the session id goes under both the sessionId and
            // session_id attribute names.
            XmlDeclaration inXmlDeclaration = inXmlDoc.CreateXmlDeclaration("1.0", "GBK", null);
            inXmlDoc.AppendChild(inXmlDeclaration);
            XmlElement inXmlRoot = inXmlDoc.CreateElement("bfcrm_req");
            inXmlDoc.AppendChild(inXmlRoot);
            inXmlRoot.SetAttribute("app", strApp);
            inXmlRoot.SetAttribute("sessionId", loginData.sessionId);
            inXmlRoot.SetAttribute("session_id", loginData.sessionId);
            // condType 99 sends the value as member_id and skips the isUseCondType choice below.
            if (condType == 99)
            {
                inXmlRoot.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "member_id", condValue));
            }
            else
            {
                // When isUseCondType is "1", condType 2 with value "123" is sent as cond_type=2
                // and cond_value=123. For any other setting, including null or empty, the same
                // pair is sent as flag=2 and track_data=123.
                if (!string.IsNullOrEmpty(loginData.isUseCondType) && loginData.isUseCondType == "1")
                {
                    inXmlRoot.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "cond_type", condType.ToString()));
                    inXmlRoot.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "cond_value", condValue));
                }
                else
                {
                    inXmlRoot.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "flag", condType.ToString()));
                    inXmlRoot.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "track_data", condValue));
                }
            }

            // require_vip_group=Y is added for every condType, including 99.
            inXmlRoot.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "require_vip_group", "Y"));

            // InnerXml includes the declaration, and the full request is logged before it is sent.
            string req = inXmlDoc.InnerXml;
            LogHelper.InfoCrm("GetVipCard", req, "");
            // resXml is set before the try so the out parameter has a value on every path,
            // including the catch.
            resXml = string.Empty;

            //请求CRM前置机
            try
            {
                resXml = AppService.submitToServer(loginData.url, req, strApp, true);
                // A null or empty reply is reported with the fixed front-end failure message.
                if (string.IsNullOrEmpty(resXml))
                {
                    msg = "访问CRM前置机失败！";
                    return false;
                }
                if (!(resXml.CompareTo("访问异常") < 0))
                {
                    msg = resXml;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Only exceptions from the send step are caught here. resXml stays empty and msg
                // gets the fixed prefix plus the exception text.
                msg = "访问CRM前置机失败:" + ex.Message;
                LogHelper.InfoCrm("【GetVipCard】", msg, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the same login, single retry and failure handling as GetVipCard, but reads a
        /// member_list and returns one VipCard per child element.
        /// </summary>
        public static bool GetVipCardList(out string msg, out List<VipCard> VipCardList, int condType, string condValue, string cardCodeToCheck, string verifyCode, string sktno)
        {
            msg = string.Empty;
            // VipCardList is null on every failure before parsing starts. After a success reply it
            // is at least an empty list.
            VipCardList = null;
            try
            {
                //登录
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

                string resXml;
                bool isSucc = DoGetVipCard(ref msg, condType, condValue, loginData, out resXml);
                if (isSucc)
                {
                    // On a session failure, login is repeated with false and the request is resent
                    // once, as in GetVipCard.
                    if (isSucc && CheckIsSessionTimeout(resXml))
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

                        isSucc = DoGetVipCard(ref msg, condType, condValue, loginData, out resXml);

                    }

                    XmlDocument outXmlDoc = new XmlDocument();
                    outXmlDoc.LoadXml(resXml);
                    XmlNode resXmlNode = outXmlDoc.DocumentElement;
                    string strSuccess = resXmlNode.Attributes["success"].Value;
                    // A reply with success="N" returns false with msg set from its message child,
                    // and VipCardList stays null.
                    if (strSuccess == "N")
                    {
                        string fail_type = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(resXmlNode, "fail_type", false);
                        string message = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(resXmlNode, "message", false);
                        msg = message;
                        return false;
                    }
                    VipCardList = new List<VipCard>();
                    // A success reply without member_list returns true with an empty list.
                    XmlNode memberListNode = resXmlNode.SelectSingleNode("/bfcrm_resp/member_list");
                    if (memberListNode != null)
                    {
                        // Unlike GetVipCard, every member here has all fields read with no
                        // child-count check. A missing id, type_code or sex therefore throws for
                        // that member.
                        foreach (XmlNode memberNode in memberListNode.ChildNodes)
                        {
                            VipCard vipCard = new VipCard();
                            string id = memberNode.Attributes["id"].Value;
                            vipCard.cardId = int.Parse(id);
                            vipCard.cardCode = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "code", false);
                            vipCard.vipName = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "name", false);
                            vipCard.cardTypeId = int.Parse(CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "type_code", true));
                            vipCard.cardTypeName = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "type_name", false);
                            vipCard.canOwnCoupon = CommonService.Utils.Common.XmlUtils.GetChildNodeValueBool(memberNode, "permit_voucher");
                            vipCard.canDiscount = CommonService.Utils.Common.XmlUtils.GetChildNodeValueBool(memberNode, "permit_discount");
                            vipCard.canCent = CommonService.Utils.Common.XmlUtils.GetChildNodeValueBool(memberNode, "cumulate_cent");
                            vipCard.canReturn = CommonService.Utils.Common.XmlUtils.GetChildNodeValueBool(memberNode, "permit_th");
                            string discType = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "discount_method", false);
                            if (discType.Equals("rate"))
                                vipCard.discType = 1; //按折扣
                            else if (discType.Equals("price"))
                                vipCard.discType = 2; //按价格
                            else
                                vipCard.discType = 0;
                            vipCard.validCent = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "cent_available", true);
                            vipCard.stageCent = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "cent_period", true);
                            vipCard.yearCent = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "cent_bn", true);
                            vipCard.cent_bh = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "cent_available_bh", true);
                            vipCard.cent_gwzx = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "cent_available_gwzx", true);
                            vipCard.hello = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "hello", false);
                            vipCard.sexType = int.Parse(CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "sex", true));
                            vipCard.cardDateValid = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "yxq", false);
                            vipCard.mobile = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "phone", false);
                            vipCard.idNo = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "sfzbh", false);
                            vipCard.birthday = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "csrq", false);

                            // These relative paths read the lists under the current member, so
                            // each card gets only its own groups and points.
                            XmlNode vipGroupListNode = memberNode.SelectSingleNode("vip_group_list");
                            if (vipGroupListNode != null)
                            {
                                vipCard.vipCardGroupList = new List<VipCard_Group>();
                                foreach (XmlNode xmlNode in vipGroupListNode.ChildNodes)
                                {
                                    VipCard_Group item = new VipCard_Group();
                                    item.id = xmlNode.Attributes["id"].Value;
                                    item.name = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(xmlNode, "name", false);
                                    vipCard.vipCardGroupList.Add(item);
                                }
                            }
                            XmlNode pointslistNode = memberNode.SelectSingleNode("points_list");
                            if (pointslistNode != null)
                            {
                                vipCard.vipCardPointList = new List<VipCard_Points>();
                                foreach (XmlNode xmlNode in pointslistNode.ChildNodes)
                                {
                                    VipCard_Points item = new VipCard_Points();
                                    item.jflxid = xmlNode.Attributes["jflxid"].Value;
                                    item.jflx_name = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(xmlNode, "jflx_name", false);
                                    item.validPoints = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(xmlNode, "validPoints", false);
                                    vipCard.vipCardPointList.Add(item);
                                }
                            }
                            // A card is added only after all its fields parse. An exception on a
                            // later member returns false, but the cards already added stay in
                            // VipCardList.
                            VipCardList.Add(vipCard);
                        }
                    }


                    return true;
                }
                // Reached only when the first DoGetVipCard call failed; msg holds that helper's
                // error text.
                return false;
            }
            catch (Exception ex)
            {
                // Any exception here becomes false, with msg set to the fixed prefix plus the
                // exception text and logged under GetVipCardList.
                msg = "前置机中转失败:" + ex.Message;
                LogHelper.InfoCrm("GetVipCardList", msg, "");
                return false;
            }
        }

        /// <summary>
        /// Opens a member card through app 0149, using the same login, single retry and success="N"
        /// handling as GetVipCard, and parses the returned member the same way.
        /// </summary>
        public static bool OpenVipCard(out string msg, out VipCard vipCard, OpenMemberCardReq openMemberCardReq, string sktno)
        {
            msg = string.Empty;
            vipCard = null;
            try
            {
                //登录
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

                string resXml;
                // The same request object is reused unchanged for the retry after a fresh login.
                bool isSucc = DoOpenVipCard(ref msg, openMemberCardReq, loginData, out resXml);
                if (isSucc)
                {
                    if (isSucc && CheckIsSessionTimeout(resXml))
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
                        isSucc = DoOpenVipCard(ref msg, openMemberCardReq, loginData, out resXml);
                    }

                    XmlDocument outXmlDoc = new XmlDocument();
                    outXmlDoc.LoadXml(resXml);
                    XmlNode resXmlNode = outXmlDoc.DocumentElement;
                    string strSuccess = resXmlNode.Attributes["success"].Value;
                    if (strSuccess == "N")
                    {
                        string fail_type = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(resXmlNode, "fail_type", false);
                        string message = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(resXmlNode, "message", false);
                        msg = message;
                        return false;
                    }
                    // The card is created before the child check, so a member with only an id
                    // returns true with just cardId set.
                    vipCard = new VipCard();
                    XmlNode memberNode = resXmlNode.SelectSingleNode("/bfcrm_resp/member");
                    string id = memberNode.Attributes["id"].Value;
                    vipCard.cardId = int.Parse(id);
                    // Compared with GetVipCard, this reads neither cent_available_bh,
                    // cent_available_gwzx, sfzbh, csrq nor points_list, so those fields keep their
                    // defaults.
                    if (memberNode.ChildNodes.Count > 0)
                    {
                        vipCard.cardCode = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "code", false);
                        vipCard.vipName = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "name", false);
                        vipCard.cardTypeId = int.Parse(CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "type_code", true));
                        vipCard.cardTypeName = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "type_name", false);
                        vipCard.canOwnCoupon = CommonService.Utils.Common.XmlUtils.GetChildNodeValueBool(memberNode, "permit_voucher");
                        vipCard.canDiscount = CommonService.Utils.Common.XmlUtils.GetChildNodeValueBool(memberNode, "permit_discount");
                        vipCard.canCent = CommonService.Utils.Common.XmlUtils.GetChildNodeValueBool(memberNode, "cumulate_cent");
                        vipCard.canReturn = CommonService.Utils.Common.XmlUtils.GetChildNodeValueBool(memberNode, "permit_th");
                        string discType = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "discount_method", false);
                        if (discType.Equals("rate"))
                            vipCard.discType = 1; //按折扣
                        else if (discType.Equals("price"))
                            vipCard.discType = 2; //按价格
                        else
                            vipCard.discType = 0;
                        vipCard.validCent = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "cent_available", true);
                        vipCard.stageCent = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "cent_period", true);
                        vipCard.yearCent = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "cent_bn", true);
                        vipCard.hello = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "hello", false);
                        vipCard.sexType = int.Parse(CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "sex", true));
                        vipCard.cardDateValid = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "yxq", false);
                        vipCard.mobile = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(memberNode, "phone", false);


                        // The absolute path reads the groups of the first member element;
                        // vipCardGroupList stays null when the element is absent.
                        XmlNode vipGroupListNode = resXmlNode.SelectSingleNode("/bfcrm_resp/member/vip_group_list");
                        if (vipGroupListNode != null)
                        {
                            vipCard.vipCardGroupList = new List<VipCard_Group>();
                            foreach (XmlNode xmlNode in vipGroupListNode.ChildNodes)
                            {
                                VipCard_Group item = new VipCard_Group();
                                item.id = xmlNode.Attributes["id"].Value;
                                item.name = CommonService.Utils.Common.XmlUtils.GetChildNodeValue(xmlNode, "name", false);
                                vipCard.vipCardGroupList.Add(item);
                            }
                        }
                    }
                    return true;
                }
                // Reached only when the first DoOpenVipCard call failed; msg holds its error text.
                return false;

            }
            catch (Exception ex)
            {
                // Any exception becomes false, with msg set to the fixed prefix plus the exception
                // text and logged under OpenVipCard.
                msg = "前置机中转失败:" + ex.Message;
                LogHelper.InfoCrm("OpenVipCard", msg, "");
                return false;
            }
        }

        /// <summary>
        /// Builds the app 0149 request from the OpenMemberCardReq fields and sends it with the
        /// session from loginData. It returns the raw reply for the caller to parse.
        /// </summary>
        private static bool DoOpenVipCard(ref string msg, OpenMemberCardReq openCardReq, CrmConfigData loginData, out string resXml)
        {
            //api表单0149
            string strApp = "0149";

            XmlDocument inXmlDoc = new XmlDocument();
            XmlDeclaration inXmlDeclaration = inXmlDoc.CreateXmlDeclaration("1.0", "GBK", null);
            inXmlDoc.AppendChild(inXmlDeclaration);
            XmlElement inXmlRoot = inXmlDoc.CreateElement("bfcrm_req");
            inXmlDoc.AppendChild(inXmlRoot);
            inXmlRoot.SetAttribute("app", strApp);
            inXmlRoot.SetAttribute("sessionId", loginData.sessionId);
            // The session id is written under both attribute names, as in the lookup request.
            inXmlRoot.SetAttribute("session_id", loginData.sessionId);

            // ptlx is sent in its ToString form, and the other fields are sent as given, in this
            // fixed element order.
            inXmlRoot.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "ptlx", openCardReq.ptlx.ToString()));
            inXmlRoot.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "unionid", openCardReq.unionid));
            inXmlRoot.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "openid", openCardReq.openid));
            inXmlRoot.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "userid", openCardReq.userid));
            inXmlRoot.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "mobile", openCardReq.mobile));
            inXmlRoot.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "name", openCardReq.name));

            // person_id and person_name come from the request's personId and personName.
            inXmlRoot.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "person_id", openCardReq.personId));
            inXmlRoot.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "person_name", openCardReq.personName));

            string req = inXmlDoc.InnerXml;
            LogHelper.InfoCrm("OpenVipCard请求", req, "");
            // resXml is set before the try so the out parameter is assigned even when sending
            // throws.
            resXml = string.Empty;

            //请求CRM前置机
            try
            {
                resXml = AppService.submitToServer(loginData.url, req, strApp, true);
                // The reply is logged before any check, so empty or rejected replies also appear
                // in the log.
                LogHelper.InfoCrm("OpenVipCard响应", resXml, "");
                if (string.IsNullOrEmpty(resXml))
                {
                    msg = "访问CRM前置机失败！";
                    return false;
                }
                if (!(resXml.CompareTo("访问异常") < 0))
                {
                    msg = resXml;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Send failures return false with the exception text, and resXml stays empty.
                msg = "访问CRM前置机失败:" + ex.Message;
                LogHelper.InfoCrm("【OpenVipCard】", msg, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 增减扣余额请求
        /// </summary>
        private static bool DoCZKSaveMoney(ref string msg, CrmService.Data.P_CZKSaveMoney cZKSaveMoneyReq, CrmConfigData loginData, out string resXml)
        {
            //api表单0157
            string strApp = "0157";

            // Builds the app 0157 request with the same root, declaration and double session
            // attributes as the other requests; the reply is returned unparsed.
            XmlDocument inXmlDoc = new XmlDocument();
            XmlDeclaration inXmlDeclaration = inXmlDoc.CreateXmlDeclaration("1.0", "GBK", null);
            inXmlDoc.AppendChild(inXmlDeclaration);
            XmlElement inXmlRoot = inXmlDoc.CreateElement("bfcrm_req");
            inXmlDoc.AppendChild(inXmlRoot);
            inXmlRoot.SetAttribute("app", strApp);
            inXmlRoot.SetAttribute("sessionId", loginData.sessionId);
            inXmlRoot.SetAttribute("session_id", loginData.sessionId);

            // Some request fields go out under different element names: mddm is sent as
            // store_code, personCode as cashier and personName as cashier_name.
            inXmlRoot.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "store_code", cZKSaveMoneyReq.mddm));
            inXmlRoot.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "pos_id", cZKSaveMoneyReq.pos_id));
            inXmlRoot.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "member_id", cZKSaveMoneyReq.member_id));
            inXmlRoot.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "ckje", cZKSaveMoneyReq.ckje));
            inXmlRoot.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "cashier", cZKSaveMoneyReq.personCode));
            inXmlRoot.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "cashier_name", cZKSaveMoneyReq.personName));
            inXmlRoot.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "ryid", cZKSaveMoneyReq.ryid));
            // pay_list is appended even when payList has no items. A null payList makes the
            // foreach throw, and this method does not catch that.
            XmlElement payListElement = inXmlDoc.CreateElement("pay_list");
            inXmlRoot.AppendChild(payListElement);
            foreach (CrmService.Data.Payitem coupon_detailitem in cZKSaveMoneyReq.payList)
            {
                // Each payment becomes a pay element with an inx attribute and type, name, amount
                // and bj_yhk children; type carries the item's code.
                XmlElement inrow = inXmlDoc.CreateElement("pay");
                inrow.SetAttribute("inx", coupon_detailitem.inx); ;
                payListElement.AppendChild(inrow);
                inrow.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "type", coupon_detailitem.code));
                inrow.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "name", coupon_detailitem.name));
                inrow.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "amount", coupon_detailitem.amount));
                inrow.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "bj_yhk", coupon_detailitem.bj_yhk));
            }
            // The request, including every payment line, is logged before it is sent.
            string req = inXmlDoc.InnerXml;
            LogHelper.InfoCrm("DoCZKSaveMoney请求", req, "");
            resXml = string.Empty;

            //请求CRM前置机
            try
            {
                resXml = AppService.submitToServer(loginData.url, req, strApp, true);
                // The reply is logged before it is checked, so failed replies are recorded too.
                LogHelper.InfoCrm("DoCZKSaveMoney响应", resXml, "");
                if (string.IsNullOrEmpty(resXml))
                {
                    msg = "访问CRM前置机失败！";
                    return false;
                }
                if (!(resXml.CompareTo("访问异常") < 0))
                {
                    msg = resXml;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Send failures return false with the exception text, and resXml stays empty.
                msg = "访问CRM前置机失败:" + ex.Message;
                LogHelper.InfoCrm("【DoCZKSaveMoney】", msg, "");
                return false;
            }

            return true;
        }
       
      
        /// <summary>
        /// 增减扣余额核对
        /// </summary>
        private static bool DoCZKSaveMoneyCheck(ref string msg, CrmService.Data.P_CZKSaveMoneyCheck cZKSaveMoneyCheckReq, CrmConfigData loginData, out string resXml)
        {
            //api表单0150
            string strApp = "0150";

            // Builds the app 0150 check request from four fields of the check object and returns
            // the raw reply without parsing it.
            XmlDocument inXmlDoc = new XmlDocument();
            XmlDeclaration inXmlDeclaration = inXmlDoc.CreateXmlDeclaration("1.0", "GBK", null);
            inXmlDoc.AppendChild(inXmlDeclaration);
            XmlElement inXmlRoot = inXmlDoc.CreateElement("bfcrm_req");
            inXmlDoc.AppendChild(inXmlRoot);
            inXmlRoot.SetAttribute("app", strApp);
            inXmlRoot.SetAttribute("sessionId", loginData.sessionId);
            inXmlRoot.SetAttribute("session_id", loginData.sessionId);
            inXmlRoot.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "store_code", cZKSaveMoneyCheckReq.store_code));
            inXmlRoot.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "pos_id", cZKSaveMoneyCheckReq.pos_id));
            inXmlRoot.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "cashier", cZKSaveMoneyCheckReq.personCode));
            // date_account is sent as the string the caller supplies, with no conversion here.
            inXmlRoot.AppendChild(CommonService.Utils.Common.XmlUtils.AppendChildNode(inXmlDoc, "date_account", cZKSaveMoneyCheckReq.date_account));
            
            string req = inXmlDoc.InnerXml;
            LogHelper.InfoCrm("DoCZKSaveMoneyCheck请求", req, "");
            resXml = string.Empty;

            //请求CRM前置机
            try
            {
                resXml = AppService.submitToServer(loginData.url, req, strApp, true);
                // The reply is logged before the empty and rejection checks below.
                LogHelper.InfoCrm("DoCZKSaveMoneyCheck响应", resXml, "");
                if (string.IsNullOrEmpty(resXml))
                {
                    msg = "访问CRM前置机失败！";
                    return false;
                }
                if (!(resXml.CompareTo("访问异常") < 0))
                {
                    msg = resXml;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Send failures return false with the exception text appended, and resXml stays
                // empty.
                msg = "访问CRM前置机失败:" + ex.Message;
                LogHelper.InfoCrm("【DoCZKSaveMoneyCheck】", msg, "");
                return false;
            }

            return true;
        }
    }
}
