/*
 * Builds GBK-declared bfcrm_req XML requests for the CRM front-end server and submits them through
 * AppService.submitToServer. The bfcrm_resp replies cover coded coupon lookup, coupon payment
 * preparation and discount apportionment. Each public method chooses its session source from the
 * CRMMode app setting, then calls a private Do method that serialises the request and reports only
 * transport failures. When CheckIsSessionTimeout flags the reply, the public method fetches
 * session data again and repeats the call once. It then reads the root success attribute, copies
 * the message on N and otherwise fills its out parameters. Every public method turns exceptions,
 * including parse errors, into false plus a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CommonService.Utils.Common;
using CommonService;
using System.Configuration;
using CommonService.PubData;
using DataProvider;
using ThirdPartyInterface;
using CrmService.Data;
using CommonService.CrmData;

namespace CrmService.CrmTrans
{
    public partial class CrmTransfer
    {
        /// <summary>
        /// 使用代码券
        /// </summary>
        private static bool DoGetCodedCoupon(ref string msg, string couponCode, int serverBillId, int flag, string couponMoney, CrmConfigData loginData, out string resXml)
        {
            // The same app code goes into the request's app attribute and is passed to
            // submitToServer. This request carries code, flag and server_bill_id.
            string app = "0122";
            XmlDocument doc = new XmlDocument();
            XmlDeclaration xmldecl;
            // Appending the declaration before the root element makes doc.InnerXml begin with the
            // XML header that names GBK.
            xmldecl = doc.CreateXmlDeclaration("1.0", "GBK", null);
            doc.AppendChild(xmldecl);

            var bfcrm_req = doc.CreateElement("bfcrm_req");

            doc.AppendChild(bfcrm_req);
            bfcrm_req.SetAttribute("app", app);
            // The session id is written under two attribute names, sessionId and session_id, both
            // with the same value from loginData.
            bfcrm_req.SetAttribute("sessionId", loginData.sessionId);
            bfcrm_req.SetAttribute("session_id", loginData.sessionId);
            bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "code", couponCode));
            bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "flag", flag + ""));
            bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "server_bill_id", serverBillId + ""));

            // coupon_money is added only when the text converts to a non-zero money value, and it
            // is sent as the original string. When it converts to zero, the element is omitted.
            if (CommonUtils.StringToMoney(couponMoney) != 0)
            {
                bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "coupon_money", couponMoney));
            }


            // The full request text, including the declaration, is logged before it is sent.
            string sNote = doc.InnerXml;
            LogHelper.InfoCrm("GetCodedCoupon", sNote, "");
            // resXml is assigned before the try, so the out parameter is set even when
            // submitToServer throws.
            resXml = string.Empty;

            try
            {
                resXml = AppService.submitToServer(loginData.url, sNote, app, true);
                
                // An empty or null reply counts as a transport failure with a fixed message. The
                // reply is not parsed here, so success and session checks are left to the caller.
                if (String.IsNullOrEmpty(resXml))
                {
                    msg = "访问CRM前置机失败！";
                    return false;
                }
                else if (resXml.CompareTo("访问异常") >= 0)
                {
                    // When CompareTo against the marker text returns zero or more, the reply text
                    // itself becomes the message and the call reports failure.
                    msg = resXml;
                    return false;
                }


            }
            catch (Exception ex)
            {
                // Exceptions from the submit become a false return with the exception text
                // appended, so callers do not see them thrown from here.
                msg = "访问CRM前置机失败:" + ex.Message;
                LogHelper.InfoCrm("GetCodedCoupon", msg, "");
                return false;
            }

            // True only means a non-empty reply arrived. That reply may still carry success N or a
            // session timeout.
            return true;
        }

        /// <summary>
        /// 使用代码券-支持缓存限制使用产品
        /// </summary>
        public static bool GetVipCardCodedCoupon(out string msg, out int vipId,out string vipCode, out string payableAllAmount, out CodeCoupon[] couponList, out CodeCouponPayLimit[] limitVoucherList, int condType, string condValue, int serverBillId, string couponMoney, string sktno)
        {
            DateTime startTime = DateTime.Now;

            // All out values get defaults first, so an early return leaves vipId 0, vipCode and
            // payableAllAmount empty and both lists null. An exception during parsing can leave
            // fields already read in place.
            msg = string.Empty;
            vipId = 0;
            vipCode = "";
            couponList = null;
            limitVoucherList = null;
            payableAllAmount = string.Empty;

            try
            {
                CrmConfigData loginData;
                // CRMMode equal to HTTP selects GetsessionId; any other value, or a missing
                // setting, selects GetSessionId_IP. The first attempt passes true as the flag
                // argument.
                if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                {
                    if (!GetsessionId(sktno, out loginData, out msg,true,"-1"))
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
                

                string xmlStr;
                bool succ = DoGetVipCardCodedCoupon(ref msg, condValue, serverBillId, condType, couponMoney, loginData, out xmlStr);
                // The timeout check runs only on a reply that arrived. There is one re-login and
                // one repeat call, and the second reply is used whatever it says.
                if (succ && CheckIsSessionTimeout(xmlStr))
                {
                    //session失效，重新登录，再访问一次
                    if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                    {
                        // The retry requests session data with the flag set to false, unlike the
                        // first attempt.
                        if (!GetsessionId(sktno, out loginData, out msg,false,"-1"))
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

                    succ = DoGetVipCardCodedCoupon(ref msg, condValue, serverBillId, condType, couponMoney, loginData, out xmlStr);
                }

                if (succ)
                {
                    LogHelper.InfoCrm("GetVipCardCodedCoupon", xmlStr, "");
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(xmlStr);
                    XmlNode root = xmlDoc.DocumentElement;

                    // A missing success attribute throws and ends in the outer catch. Only the
                    // exact value N counts as a refusal; any other value goes on to parsing.
                    string success = root.Attributes["success"].Value;
                    if (success == "N")
                    {
                        msg = XmlUtils.GetChildNodeValue(root, "message", false);
                        return false;
                    }

                    // The absolute path matches only when the root is named bfcrm_resp. Otherwise
                    // xNode is null, and the resulting exception is reported through the catch.
                    XmlNode xNode = root.SelectSingleNode("/bfcrm_resp");
                    XmlNodeList xList = xNode.ChildNodes;
                    // Children are matched by exact element name in any order. Unknown elements
                    // are ignored, and a repeated element overwrites the earlier value.
                    foreach (XmlNode xCNode in xList)
                    {
                        if (xCNode.Name.Equals("member_id"))
                            vipId = Int32.Parse(xCNode.InnerXml);
                        if (xCNode.Name.Equals("member_code"))
                            vipCode = xCNode.InnerXml;

                        if (xCNode.Name.Equals("payable_all_member"))
                            payableAllAmount = xCNode.InnerXml;

                        // couponList stays null when no voucher_code_list element is sent. It
                        // becomes an empty array when the element is present with no children.
                        if (xCNode.Name.Equals("voucher_code_list"))
                        {
                            XmlNodeList clist = xCNode.ChildNodes;
                            List<CodeCoupon> retList = new List<CodeCoupon>();
                            foreach (XmlNode xXNode in clist)
                            {
                                CodeCoupon tResult = new CodeCoupon();
                                // Each child must carry a code attribute, or reading Value throws.
                                // The other fields come from child elements through XmlUtils, with
                                // voucher_id filling couponType.
                                tResult.couponCode = xXNode.Attributes["code"].Value;
                                tResult.couponType = XmlUtils.GetChildNodeValueInt(xXNode, "voucher_id");
                                tResult.codeCouponId = XmlUtils.GetChildNodeValueInt(xXNode, "code_coupon_id");
                                tResult.codeCouponName = XmlUtils.GetChildNodeValue(xXNode, "code_coupon_name", false);
                                tResult.validDate = XmlUtils.GetChildNodeValue(xXNode, "valid_date", false);
                                tResult.balance = XmlUtils.GetChildNodeValue(xXNode, "balance", true);
                                tResult.limitMoney = XmlUtils.GetChildNodeValue(xXNode, "payable", true);
                                tResult.limitNumber = XmlUtils.GetChildNodeValueInt(xXNode, "limit_number");
                                
                                retList.Add(tResult);
                            }
                            couponList = retList.ToArray();
                        }

                        // Unlike the voucher code list, voucher_id and code_coupon_id come from
                        // attributes here and go through int.Parse. A missing attribute or a
                        // non-number therefore fails the whole call.
                        if (xCNode.Name.Equals("payable_voucher_list"))
                        {
                            List<CodeCouponPayLimit> retList = new List<CodeCouponPayLimit>();
                            XmlNodeList plist = xCNode.ChildNodes;
                            foreach (XmlNode pNode in plist)
                            {
                                CodeCouponPayLimit tResult = new CodeCouponPayLimit();
                                tResult.couponType = int.Parse(pNode.Attributes["voucher_id"].Value);
                                tResult.codeCouponId = int.Parse(pNode.Attributes["code_coupon_id"].Value);
                                tResult.codeCouponName = XmlUtils.GetChildNodeValue(pNode, "code_coupon_name", false);
                                tResult.limitMoney = XmlUtils.GetChildNodeValueDouble(pNode, "payable");
                                // limit_number is read as text and then parsed, so it must hold an
                                // integer string.
                                tResult.limitNumber = int.Parse(XmlUtils.GetChildNodeValue(pNode, "limit_number", true));
                                retList.Add(tResult);
                            }
                            limitVoucherList = retList.ToArray();
                        }

                    }
                }
                else
                {
                    // msg keeps the text set by the failed Do call.
                    LogHelper.InfoCrm("GetVipCardCodedCoupon_else", msg, "");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {

                // Parse and XML errors land here too. Their prefix differs from the transport
                // failure prefix used in the Do methods.
                msg = "前置机中转失败:" + ex.Message;
                LogHelper.InfoCrm("GetVipCardCodedCoupon", msg, "");
                return false;
            }
        }


        /// <summary>
        /// 使用代码券-支持缓存限制使用产品
        /// </summary>
        private static bool DoGetVipCardCodedCoupon(ref string msg, string track_data, int serverBillId, int flag, string couponMoney, CrmConfigData loginData, out string resXml)
        {
            // App code 0146 is used for this lookup. The request is otherwise built like the other
            // requests in this class.
            string app = "0146";
            XmlDocument doc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = doc.CreateXmlDeclaration("1.0", "GBK", null);
            doc.AppendChild(xmldecl);

            var bfcrm_req = doc.CreateElement("bfcrm_req");

            doc.AppendChild(bfcrm_req);
            bfcrm_req.SetAttribute("app", app);
            bfcrm_req.SetAttribute("sessionId", loginData.sessionId);
            bfcrm_req.SetAttribute("session_id", loginData.sessionId);

            // With isUseCondType exactly 1, the same two values are sent as cond_type and
            // cond_value; otherwise, including null or empty, they go as flag and track_data. For
            // condType 2 and condValue ABC that gives either
            // <cond_type>2</cond_type><cond_value>ABC</cond_value> or
            // <flag>2</flag><track_data>ABC</track_data>.
            if (!String.IsNullOrEmpty(loginData.isUseCondType) && loginData.isUseCondType == "1")
            {
                bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "cond_type", flag.ToString()));
                bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "cond_value", track_data));
            }
            else
            {
                bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "flag", flag + ""));
                bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "track_data", track_data));
            }           
            // server_bill_id is sent in both request forms.
            bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "server_bill_id", serverBillId + ""));

            // As in the plain coupon request, an amount that converts to zero leaves coupon_money
            // out.
            if (CommonUtils.StringToMoney(couponMoney) != 0)
            {
                bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "coupon_money", couponMoney));
            }


            string sNote = doc.InnerXml;
            LogHelper.InfoCrm("GetVipCardCodedCoupon", sNote, "");
            resXml = string.Empty;

         try
            {
                // Failure handling matches the other Do methods: an empty reply, the marker
                // comparison and exceptions all give false with msg set.
                resXml = AppService.submitToServer(loginData.url, sNote, app, true);
                if (string.IsNullOrEmpty(resXml))
                {
                    msg = "访问CRM前置机失败！";
                    return false;
                }
                else if (resXml.CompareTo("访问异常") >= 0)
                {
                    msg = resXml;
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = "访问CRM前置机失败:" + ex.Message;
                LogHelper.InfoCrm("GetVipCardCodedCoupon", msg, "");
                return false;
            }

            return true;
        }

        #region 代码券使用支持规则限制

        /// <summary>
        /// 使用代码券参与交易流程
        /// </summary>
        public static bool PrepareTransCodedCouponPayment(out string msg, out int transId, int serverBillId, CodedCouponPayment[] payments, string sktno)
        {
            DateTime startTime = DateTime.Now;

            // transId stays 0 on every failure path, because it is assigned only after the id
            // parses.
            msg = string.Empty;
            transId = 0;

            try
            {
                CrmConfigData loginData;
                if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                {
                    if (!GetsessionId(sktno, out loginData, out msg,true,"-1"))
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

                string xmlStr;
                // payments.ToArray() hands the Do method a new array. A null payments array throws
                // here and is reported by the catch.
                bool succ = DoPrepareTransCodedCouponPayment(ref msg, serverBillId, payments.ToArray(), loginData, out xmlStr);
                if (succ && CheckIsSessionTimeout(xmlStr))
                {
                    //session失效，重新登录，再访问一次
                    if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                    {
                        if (!GetsessionId(sktno, out loginData, out msg,false,"-1"))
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

                    succ = DoPrepareTransCodedCouponPayment(ref msg, serverBillId, payments.ToArray(), loginData, out xmlStr);
                }

                if (succ)
                {
                    LogHelper.InfoCrm(" PrepareTransCodedCouponPayment出参：", xmlStr, "");//出参log
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(xmlStr);
                    XmlNode root = xmlDoc.DocumentElement;

                    // A missing success attribute throws into the catch, just as in the coupon
                    // lookup.
                    string success = root.Attributes["success"].Value;

                    LogHelper.InfoCrm(" GetCodedCoupon请求标志success:",success, "");
                    if (success == "N")
                    {
                        msg = XmlUtils.GetChildNodeValue(root, "message", false);
                        return false;
                    }

                    // The transaction id comes only from server_transaction_id directly under
                    // bfcrm_resp. If that element is absent or not an integer, the call fails
                    // through the catch with transId still 0.
                    XmlNode xNode = root.SelectSingleNode("/bfcrm_resp/server_transaction_id");

                    transId = int.Parse(xNode.InnerText);
                }
                else
                {
                    LogHelper.InfoCrm("PrepareTransCodedCouponPayment_else", msg, "");
                    return false;
                }
                return true;

            }
            catch (Exception ex)
            {
                msg = "前置机中转失败:" + ex.Message;
                LogHelper.InfoCrm("PrepareTransCodedCouponPayment", msg, "");
                return false;
            }
        }

        /// <summary>
        /// 使用代码券参与交易流程
        /// </summary>
        private static bool DoPrepareTransCodedCouponPayment(ref string msg, int serverBillId, CodedCouponPayment[] payments, CrmConfigData loginData, out string resXml)
        {
            // App code 0123 submits the coupon codes together with the amount each one pays.
            string app = "0123";

            XmlDocument doc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = doc.CreateXmlDeclaration("1.0", "GBK", null);
            doc.AppendChild(xmldecl);

            var bfcrm_req = doc.CreateElement("bfcrm_req");

            doc.AppendChild(bfcrm_req);
            bfcrm_req.SetAttribute("app", app);
            bfcrm_req.SetAttribute("sessionId", loginData.sessionId);
            bfcrm_req.SetAttribute("session_id", loginData.sessionId);
            bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "server_bill_id", serverBillId + ""));

            // Items are numbered by inx from 0 in the order of the payments array. For example,
            // two payments give item inx 0 and item inx 1 under code_list.
            XmlElement code_list = doc.CreateElement("code_list");
            bfcrm_req.AppendChild(code_list);
            int inx = 0;
            foreach (CodedCouponPayment info in payments)
            {
                XmlElement item = doc.CreateElement("item");
                item.SetAttribute("inx", inx + "");
                item.AppendChild(XmlUtils.AppendChildNode(doc, "code", info.CouponCode));
                // The amount is written using PayMoney's default string conversion.
                item.AppendChild(XmlUtils.AppendChildNode(doc, "amount", info.PayMoney + ""));

                code_list.AppendChild(item);

                inx++;
            }

            string sNote = doc.InnerXml;
            LogHelper.InfoCrm("PrepareTransCodedCouponPayment入参：", sNote, "");
            resXml = string.Empty;
            try
            {
                resXml = AppService.submitToServer(loginData.url, sNote, app, true);
                if (string.IsNullOrEmpty(resXml))
                {
                    msg = "访问CRM前置机失败！";
                    return false;
                }
                else if (resXml.CompareTo("访问异常") >= 0)
                {
                    msg = resXml;
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = "访问CRM前置机失败:" + ex.Message;
                LogHelper.InfoCrm("PrepareTransCodedCouponPayment", msg, "");
                return false;
            }

            return true;
        }

        #endregion 代码券使用支持规则限制


        /// <summary>
        /// CRM按金额分摊接口
        /// </summary>
        public static bool CalcRSaleBillDecMoney(out string msg, out double decMoney, out RSaleBillArticleDecMoney[] articleDecMoneys,
            int serverBillId, RSaleBillPayment[] payments, string sktno)
        {
            DateTime startTime = DateTime.Now;

            msg = string.Empty;
            // decMoney 0 and a null articleDecMoneys are what the failure paths return, unless
            // parsing throws after decMoney has been set.
            decMoney = 0;
            articleDecMoneys = null;

            try
            {
                CrmConfigData loginData;
                if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                {
                    if (!GetsessionId(sktno, out loginData, out msg,true,"-1"))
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

                string xmlStr;
                // payments is passed as it is here, without the copy made for the coupon payment
                // request.
                bool succ = DoCalcRSaleBillDecMoney(ref msg, serverBillId, payments, loginData, out xmlStr);
                if (succ && CheckIsSessionTimeout(xmlStr))
                {
                    //session失效，重新登录，再访问一次
                    if (ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                    {
                        if (!GetsessionId(sktno, out loginData, out msg,false,"-1"))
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

                    succ = DoCalcRSaleBillDecMoney(ref msg, serverBillId, payments, loginData, out xmlStr);
                }

                if (succ)
                {
                    LogHelper.InfoCrm("CalcRSaleBillDecMoney", xmlStr, "");
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(xmlStr);
                    XmlNode root = xmlDoc.DocumentElement;

                    // On N the message is read from /bfcrm_resp/message. If that element is
                    // missing, xNode is null and the catch reports the failure instead.
                    string success = root.Attributes["success"].Value;
                    if (success == "N")
                    {
                        XmlNode xNode = root.SelectSingleNode("/bfcrm_resp/message");
                        msg = xNode.InnerText;
                        return false;
                    }


                    // dec_sum, the total read as a double from the root's child element, becomes
                    // decMoney.
                    decMoney = XmlUtils.GetChildNodeValueDouble(root, "dec_sum");

                    List<RSaleBillArticleDecMoney> decList = new List<RSaleBillArticleDecMoney>();
                    XmlNode articleDecListNode = root.SelectSingleNode("/bfcrm_resp/article_dec_list");
                    // Without article_dec_list the result is an empty array, not null, so a
                    // successful call always returns a non-null articleDecMoneys.
                    if (articleDecListNode != null)
                    {
                        foreach (XmlNode xCNode in articleDecListNode.ChildNodes)
                        {
                            RSaleBillArticleDecMoney rData = new RSaleBillArticleDecMoney();

                            // article_inx must parse as an integer, or the whole call fails.
                            rData.ArticleInx = int.Parse(XmlUtils.GetChildNodeValue(xCNode, "article_inx", false));
                            rData.DecMoney = XmlUtils.GetChildNodeValueDouble(xCNode, "dec_share");
                            rData.DecMoneyIsExpense = 0;
                            string is_expense = XmlUtils.GetChildNodeValue(xCNode, "is_expense", false);
                            // is_expense values Y, 1 and 2 map to 1; any other value, empty
                            // included, leaves 0. For example, is_expense 2 gives
                            // DecMoneyIsExpense 1, while N gives 0.
                            if (is_expense == "Y" || is_expense == "1" || is_expense == "2")
                            {
                                rData.DecMoneyIsExpense = 1;
                            }

                            decList.Add(rData);
                        }
                    }

                    articleDecMoneys = decList.ToArray();
                }
                else
                {
                    // This generic text replaces the message set by the failed Do call.
                    msg = "请求crm接口失败!";
                    LogHelper.InfoCrm("CalcRSaleBillDecMoney_else", msg, "");
                    return false;
                }

            }
            catch (Exception ex)
            {
                msg = "前置机中转失败:" + ex.Message;
                LogHelper.InfoCrm("CalcRSaleBillDecMoney_catch",msg, "");
                return false;
            }

            // Reached only after a successful parse, because every failure branch returns earlier.
            return true;
        }

        /// <summary>
        /// crm按金额分摊接口
        /// </summary>
        private static bool DoCalcRSaleBillDecMoney(ref string msg, int serverBillId,
            RSaleBillPayment[] payments, CrmConfigData loginData, out string resXml)
        {
            // resXml is set before any request building, so it is assigned on every path,
            // including when building throws.
            resXml = string.Empty;

            string app = "0120";
            XmlDocument doc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = doc.CreateXmlDeclaration("1.0", "GBK", null);
            doc.AppendChild(xmldecl);

            var bfcrm_req = doc.CreateElement("bfcrm_req");

            doc.AppendChild(bfcrm_req);
            bfcrm_req.SetAttribute("app", app);
            bfcrm_req.SetAttribute("sessionId", loginData.sessionId);
            bfcrm_req.SetAttribute("session_id", loginData.sessionId);
            // serverBillId uses ToString here, while the other requests build the same text by
            // concatenation.
            bfcrm_req.AppendChild(XmlUtils.AppendChildNode(doc, "server_bill_id", serverBillId.ToString()));

            XmlElement pay_list = doc.CreateElement("pay_list");
            bfcrm_req.AppendChild(pay_list);
            int inx = 0;
            // Each payment becomes one pay element, with inx counting from 0 in array order and
            // carrying the payment type code and amount. A null payments array throws outside this
            // method's try and is caught by CalcRSaleBillDecMoney.
            foreach (RSaleBillPayment info in payments)
            {
                XmlElement pay = doc.CreateElement("pay");
                pay.SetAttribute("inx", inx.ToString());
                pay_list.AppendChild(pay);
                pay.AppendChild(XmlUtils.AppendChildNode(doc, "type", info.PayTypeCode));
                pay.AppendChild(XmlUtils.AppendChildNode(doc, "amount", info.PayMoney.ToString()));

                inx++;
            }


            string sNote = doc.InnerXml;
            LogHelper.InfoCrm("CalcRSaleBillDecMoney", sNote, "");

            try
            {
                resXml = AppService.submitToServer(loginData.url, sNote, app, true);
                if (string.IsNullOrEmpty(resXml))
                {
                    msg = "访问CRM前置机失败！";
                    return false;
                }
                else if (resXml.CompareTo("访问异常") >= 0)
                {
                    msg = resXml;
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = "访问CRM前置机失败:" + ex.Message;
                LogHelper.InfoCrm("CalcRSaleBillDecMoney", msg, "");
                return false;
            }

            return true;
        }
    }
  }
