/*
 * Builds XML requests for a CRM front-end server, sends them, and reads the replies. The requests
 * cover sale returns, point-to-money queries and orders, point rebates, member completion, gift
 * query and exchange, and stored-value deposits and their checks. Every public method here first
 * obtains a CrmConfigData login for a till, through GetsessionId when the CRMMode setting is
 * "HTTP" and through GetSessionId_IP otherwise. It then hands that login to a private Do method.
 * If CheckIsSessionTimeout flags the reply, it logs in again with false instead of true and
 * resends once. It then loads the reply, whose root must be bfcrm_resp, reads its success
 * attribute, and fills outputs. The Do methods shown build a GBK-declared bfcrm_req document with
 * an app code and session id, log it, and post it through AppService.submitToServer.
 */
using System;
using System.Text;
using System.Xml;
using CommonService;
using CommonService.Utils.Common;
using CommonService.PubData;
using System.Configuration;
using BaseService.Common;
using CrmService.Data;

namespace CrmService.CrmTrans
{
    public partial class CrmTransfer
    {
        /// <summary>
        /// 提交退货信息
        /// </summary>
        private static bool DoSaveRSaleBackBillArticles(ref string msg, RSaleBillHead billHead, RSaleBillArticle[] billArticles, CrmConfigData loginData, out string resXml)
        {
            #region 组建XML
            //提交退货单
            string app = "0103";
            // Null when the key is absent, and the test below treats null or empty the same as
            // "Y".
            string configGroup = ConfigurationManager.AppSettings["ConfigGroup"];
            VELLAVAN vellavanInfo = null;
            String PROJECTCODE = "";
            try
            {
                // A missing key gives null, not an exception; null or empty both count as "no
                // project" in the test below.
                PROJECTCODE = System.Configuration.ConfigurationManager.AppSettings["PROJECTCODE"];
            }
            catch (Exception)
            {
                PROJECTCODE = "";
            }
            // VELLAVAN lookup runs only when ConfigGroup is unset or "Y" (any case) and PROJECTCODE is
            // empty. With a project code set, the request goes out without any till-specific point
            // type.
            bool useVellavan = (string.IsNullOrEmpty(configGroup) || configGroup.ToUpper() == "Y") && string.IsNullOrEmpty(PROJECTCODE);
            if (useVellavan) //没有项目，则放开SKT查询。
            {
                MsgInfo msgInfo;
                // The till is looked up by the bill's PosId. With no match, the method returns
                // false before any XML is built, and resXml is empty.
                VELLAVANProc.GetVELLAVANInfo(billHead.PosId, "", out vellavanInfo, out msgInfo, 0);
                if (vellavanInfo == null)
                {
                    resXml = string.Empty;
                    msgInfo = ErrorMsg.E2001("没有查到款台配置");
                    return false;
                }
            }
            // From here on the request is assembled in memory; nothing is sent until
            // submitToServer below.
            XmlDocument xmlDoc = new XmlDocument();  //创建XmlDocument对象
            XmlDeclaration xmldecl;   //创建XmlDeclaration对象
            // InnerXml later includes this declaration in the returned string, so the receiver
            // sees GBK named in the text itself.
            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "GBK", null); //设置XML参数
            xmlDoc.AppendChild(xmldecl);  //添加进xml文档
            string jylx = string.Empty;
            XmlElement root;//定义根节点
            // The reply is expected back under a bfcrm_resp root, which the public callers in this
            // class select by absolute path.
            root = xmlDoc.CreateElement("bfcrm_req");    //创建元素
            xmlDoc.AppendChild(root);//添加进xml文档
            // The same app value is passed to submitToServer below, so the attribute and the call
            // carry one code.
            root.SetAttribute("app", app);//设置根元素属性
            // The session id comes from the login data the caller obtained before calling this
            // method.
            root.SetAttribute("sessionId", loginData.sessionId);   //登陆获取
            root.SetAttribute("session_id", loginData.sessionId);   //登陆获取
            root.SetAttribute("session_id", loginData.sessionId);   //登陆获取
            // VipId is written through ToString; a VipId of 0 is sent as "0", not omitted.
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "member_id", billHead.VipId.ToString()));//会员ID
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "pre_sale_date", billHead.Pre_sale_date));
            // jflxid is written only when the VELLAVAN lookup ran. When useVellavan is true, the earlier
            // guard has already ensured vellavanInfo is set.
            if (useVellavan)
            {
                // Only permit_freetax equal to 1 selects msjfbj; any other value, for example 0 or
                // 2, selects ysjfbj.
                if (vellavanInfo != null && vellavanInfo.permit_freetax == 1)
                {
                    root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "jflxid", vellavanInfo.msjfbj));//积分类型ID
                }
                else
                {
                    root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "jflxid", vellavanInfo.ysjfbj));//积分类型ID
                }
            }
            // jylx is fixed to "return" in this method and ends up as the head's type element.
            jylx = "return";
            XmlElement xeRoot, xeHead;  //声明根元素和头结构

            //<bill id="原销售流水">
            xeRoot = xmlDoc.CreateElement("bill"); //创建根元素
            // The bill element sits under the root and carries the return bill's own id; the id of
            // the sale it refers to goes in bill_id_old.
            root.AppendChild(xeRoot);  //添加元素至Document
            xeRoot.SetAttribute("id", billHead.BillId.ToString());//设置属性

            //<head>
            xeHead = xmlDoc.CreateElement("head"); //创建单据元素
            // The head holds bill-level fields; the article lines follow it in a sibling
            // article_list element.
            xeRoot.AppendChild(xeHead);
            xeHead.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "type", jylx));
            xeHead.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "time_shopping", billHead.SaleTime));
            xeHead.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "date_account", billHead.AccountDate));
            xeHead.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "cashier", billHead.Cashier));
            // machine_old and bill_id_old carry OriginalPosId and OriginalBillId, tying this
            // return to an earlier sale record.
            xeHead.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "machine_old", billHead.OriginalPosId));
            xeHead.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "bill_id_old", billHead.OriginalBillId.ToString()));
            xeHead.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "order_no", billHead.OrderNo));

            // article_list is always written, even when there are no articles, giving an empty
            // element.
            XmlElement eleArticle_list = xmlDoc.CreateElement("article_list"); //创建单据元素
            xeRoot.AppendChild(eleArticle_list);
            // One article element per array entry, in array order. A null array throws here,
            // before the try around the send, so the exception reaches the caller.
            foreach (RSaleBillArticle billArticle in billArticles)
            {
                XmlElement eleArticle = xmlDoc.CreateElement("article"); //创建单据元素
                // inx is this line's number and inx_old the line number in the original bill, both
                // as attributes rather than child elements.
                eleArticle.SetAttribute("inx", billArticle.Inx.ToString()); //序号
                eleArticle.SetAttribute("inx_old", billArticle.Inx_Old.ToString());//原序号 
                eleArticle_list.AppendChild(eleArticle);

                eleArticle.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "dept_sale", billArticle.DeptCode));//柜组
                eleArticle.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "code", billArticle.ArticleCode));//货号
                eleArticle.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "quantity", billArticle.SaleNum.ToString()));//数量
                // Numbers go through ToString with the current culture, so the decimal separator
                // follows the machine's settings.
                eleArticle.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "amount", billArticle.SaleMoney.ToString()));//实收金额
                // Each discount element is written only when its amount is nonzero. For example,
                // DiscMoney 0 and VipDiscMoney 5 produce amount_discount_member alone.
                if (billArticle.DiscMoney != 0)
                    eleArticle.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "amount_discount", billArticle.DiscMoney.ToString()));//活动折扣金额
                if (billArticle.VipDiscMoney != 0)
                    eleArticle.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "amount_discount_member", billArticle.VipDiscMoney.ToString()));//会员折扣金额
                if (billArticle.DecDiscMoney != 0)
                    eleArticle.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "amount_discount_dec", billArticle.DecDiscMoney.ToString()));//核销折扣金额
                // bj_bcjhd is always present: "Y" when IsNoProm is true, otherwise "N".
                if (billArticle.IsNoProm)
                    eleArticle.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "bj_bcjhd", "Y"));
                else
                    eleArticle.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "bj_bcjhd", "N"));
                // shop_id is taken per article, so lines in one return may name different shops.
                eleArticle.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "shop_id", billArticle.ShopId));
            }

            // InnerXml serialises the whole document, declaration included, into the request
            // string.
            string strXml = xmlDoc.InnerXml;
            // The request is logged before sending, so it is on record even if the send fails.
            LogHelper.InfoCrm("SaveRSaleBackBillArticles", strXml, "");
            // resXml is reset here so that a thrown send leaves the out value empty rather than
            // unassigned.
            resXml = string.Empty;

            #endregion



            // Network and server errors are caught here and turned into a false result with a
            // message.
            try
            {
                //send to crm webservice
                resXml = AppService.submitToServer(loginData.url, strXml, app, true);
                // A null or empty reply counts as failure, with a fixed message in msg.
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
            catch (Exception exp)
            {
                // The exception text is appended to the message and also logged.
                msg = "访问CRM前置机失败:" + exp.Message;
                LogHelper.InfoCrm("SaveRSaleBackBillArticles", msg, "");
                return false;
            }
            // Only replies that passed both checks above are logged under this label.
            LogHelper.InfoCrm("SaveRSaleBackBillArticles", resXml, "");

            // True means a reply arrived. The reply's own success attribute is not examined here,
            // and the caller is left to read it.
            return true;
        }

        #region 积分->市场通
        /// <summary>
        /// 1.2.21 	GetMoneyToBuyCent 积分兑换金额 和 查询积分接口
        /// </summary>
        /// <param name="msg">异常信息</param>
        /// <param name="useMoney">使用的积分</param>
        /// <param name="czkBalance">储值卡余额</param>
        public static bool GetMoneyToBuyCent(out string msg, out double useMoney, out double czkBalance, int memberid, string buyCent, string sktno)
        {

            DateTime beginTime = DateTime.Now;
            StringBuilder sbLog = new StringBuilder();
            // Outputs start at empty and 0.0, so any early false return leaves useMoney and
            // czkBalance at 0.0.
            msg = string.Empty;
            useMoney = 0.0;
            czkBalance = 0.0;
            // resXml starts empty so the catch below can copy it into msg even when no reply was
            // received.
            string resXml = "";

            try
            {
                CrmConfigData loginData;
                // The comparison is exact and case-sensitive: only "HTTP" picks GetsessionId, and
                // any other value or a missing key picks GetSessionId_IP.
                if (System.Configuration.ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
                {
                    // The first login passes true and the retry below passes false. On a false
                    // result, msg already holds the login's message.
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


                // resXml is the raw reply text; isProc is true only when the Do method received a
                // non-empty reply.
                bool isProc = DoGetMoneyToBuyCent(ref msg, memberid, buyCent, sktno, loginData, out resXml);
                // At most one retry. The second reply is parsed as is, even if it again looks like
                // a timeout.
                if (isProc && CheckIsSessionTimeout(resXml))//如果IsSuccess是N需要判断sessionTimeou防止session过期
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


                    // The retry uses the freshly obtained loginData, so it carries the new session
                    // id.
                    isProc = DoGetMoneyToBuyCent(ref msg, memberid, buyCent, sktno, loginData, out resXml);
                }


                // The reply is parsed whatever isProc holds. An empty resXml makes LoadXml throw,
                // which lands in the catch below.
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.LoadXml(resXml);
                System.Xml.XmlNode root = xmlDoc.DocumentElement;
                // A root without a success attribute throws NullReferenceException here, which is
                // also handled by the catch.
                string isSuccess = root.Attributes["success"].Value;

                // Only the exact value "N" is treated as failure; any other value, including "n",
                // goes on to read the result fields.
                if (isSuccess == "N")
                {
                    msg = XmlUtils.GetChildNodeValue(root, "message", false);
                    return false;
                }
                // buy_money is read as a double from a direct child of the root.
                useMoney = XmlUtils.GetChildNodeValueDouble(root, "buy_money");//使用的
                // The absolute path only matches when the root element is named bfcrm_resp; the
                // card balance comes from its member child.
                System.Xml.XmlNode nodeMember = root.SelectSingleNode("/bfcrm_resp/member");
                czkBalance = XmlUtils.GetChildNodeValueDouble(nodeMember, "czkye");//卡余额
            }
            catch (Exception exp)
            {
                // On any exception msg becomes the raw reply text, which is empty when no reply
                // was received; the exception text goes only to the log.
                msg = resXml;
                LogHelper.InfoCrm("GetMoneyToBuyCent", "前置机中转失败:" + exp.Message, "");
                return false;
            }

            return true;
        }



        /// <summary>
        /// 积分兑换金额查询
        /// </summary>
        private static bool DoGetMoneyToBuyCent(ref string msg, int memberid, string buyCent, string sktno, CrmConfigData loginData, out string resXml)
        {
            VELLAVAN vellavanInfo;
            MsgInfo msgInfo;
            // The till number sktno drives the lookup. Without a match, the method returns false
            // with an empty resXml, and nothing is sent.
            VELLAVANProc.GetVELLAVANInfo(sktno, "", out vellavanInfo, out msgInfo, 0);
            if (vellavanInfo == null)
            {
                resXml = string.Empty;
                msgInfo = ErrorMsg.E2001("没有查到款台配置");
                return false;
            }

            // The same app code goes on the root and into submitToServer below.
            string app = "0117";
            XmlDocument xmlDoc = new XmlDocument();  //创建XmlDocument对象
            XmlDeclaration xmldecl;   //创建XmlDeclaration对象
            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "GBK", null); //设置XML参数
            xmlDoc.AppendChild(xmldecl);  //添加进xml文档


            XmlElement root;//定义根节点
            root = xmlDoc.CreateElement("bfcrm_req");    //创建元素
            xmlDoc.AppendChild(root);//添加进xml文档
            root.SetAttribute("app", app);//设置根元素属性
            // Only the sessionId attribute is written here, not session_id.
            root.SetAttribute("sessionId", loginData.sessionId);   //登陆获取
            // memberid is sent as its decimal string. buyCent is passed through as the caller's
            // string, unvalidated.
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "memberid", memberid.ToString()));//HTTP必传
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "thjf", buyCent));//HTTP必传

            // The null check always succeeds here, because the guard above has already returned
            // when vellavanInfo is null.
            if (vellavanInfo != null)
            {
                // The same choice as in the return request: permit_freetax 1 sends msjfbj,
                // anything else sends ysjfbj.
                if (vellavanInfo.permit_freetax == 1)
                {
                    root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "jflxid", vellavanInfo.msjfbj));//HTTP必传  积分类型ID，文档19页段配置269
                }
                else
                {
                    root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "jflxid", vellavanInfo.ysjfbj));//HTTP必传  积分类型ID，文档19页段配置269
                }
            }

            // The request is logged with a _req suffix and the reply with _res, so the two can be
            // paired in the log.
            string strXml = xmlDoc.InnerXml;
            LogHelper.InfoCrm("GetMoneyToBuyCent_req", strXml, "");
            resXml = string.Empty;



            // Any exception from the send becomes a false result with the exception text in msg.
            try
            {
                //send to crm webservice
                resXml = AppService.submitToServer(loginData.url, strXml, app, true);
                // A null or empty reply is reported with a fixed message.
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
            catch (Exception exp)
            {
                msg = "访问CRM前置机失败:" + exp.Message;
                LogHelper.InfoCrm("GetMoneyToBuyCent", msg, "");
                return false;
            }

            LogHelper.InfoCrm("GetMoneyToBuyCent_res", resXml, "");

            // True only says a non-empty reply arrived; GetMoneyToBuyCent then decides success
            // from the reply's success attribute.
            return true;
        }
        /// <summary>
        /// 1.2.22 ProcMoneyToCent
        /// 开卡机，积分兑换写入会员信息
        /// </summary>
        /// <param name="msg">异常信息</param>
        /// <param name="memberid">会员id</param>
        /// <param name="buyCent">使用的积分</param>
        /// <param name="cashMoney">使用现金金额</param>
        /// <param name="czkje">储值卡金额</param>
        /// <param name="skydm">收银员代码</param>
        /// <param name="skymc">>收银员名称</param>
        /// <param name="jzrq">记账日期</param>
        /// <param name="sktno">款台号</param>
        /// <param name="oldJlbh">旧机器记录编号</param>
        /// <param name="oldSktno">旧机器号</param>
        public static bool ProcMoneyToCent(out string msg, out int jlbh, int memberid, string buyCent, double cashMoney, double czkje, double yhqje, string skydm, string skymc, string jzrq, string sktno, string oldSktno, int oldJlbh)
        {

            DateTime beginTime = DateTime.Now;
            StringBuilder sbLog = new StringBuilder();
            msg = string.Empty;
            // jlbh starts at -1 and keeps that value on every false return, including a failed
            // int.Parse below.
            jlbh = -1;

            string resXml = "";

            try
            {
                CrmConfigData loginData;


                // Same login choice as elsewhere: exactly "HTTP" uses GetsessionId, anything else
                // uses GetSessionId_IP.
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




                // All payment amounts and the original till and record number are passed through
                // unchanged to the request builder.
                bool isProc = DoProcMoneyToCent(ref msg, memberid, buyCent, cashMoney, czkje, yhqje, skydm, skymc, jzrq, sktno, loginData, oldSktno, oldJlbh, out resXml);
                // A flagged timeout triggers one fresh login, with false, and one resend with the
                // same arguments.
                if (isProc && CheckIsSessionTimeout(resXml))//如果IsSuccess是N需要判断sessionTimeou防止session过期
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

                    isProc = DoProcMoneyToCent(ref msg, memberid, buyCent, cashMoney, czkje, yhqje, skydm, skymc, jzrq, sktno, loginData, oldSktno, oldJlbh, out resXml);
                }


                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                // An empty or non-XML reply throws here and is reported through the catch with msg
                // set to that reply text.
                xmlDoc.LoadXml(resXml);
                System.Xml.XmlNode root = xmlDoc.DocumentElement;
                string isSuccess = root.Attributes["success"].Value;

                if (isSuccess == "N")
                {
                    msg = XmlUtils.GetChildNodeValue(root, "message", false);
                    return false;
                }
                // jlbh must be present and an integer; otherwise int.Parse throws, the catch
                // returns false, and jlbh stays -1.
                jlbh = int.Parse(XmlUtils.GetChildNodeValue(root, "jlbh", true));//使用的
            }
            catch (Exception exp)
            {
                // msg receives the raw reply, replacing any message the Do method or login set.
                msg = resXml;
                LogHelper.InfoCrm("GetMoneyToBuyCent", "前置机中转失败:" + exp.Message, "");
                return false;
            }
            return true;
        }


        /// <summary>
        /// 积分消费订单 
        /// </summary>
        private static bool DoProcMoneyToCent(ref string msg, int memberid, string buyCent, double cashMoney, double czkje, double yhqje, string skydm, string skymc, string jzrq, string sktno, CrmConfigData loginData, string oldSktno, int oldJlbh, out string resXml)
        {
            VELLAVAN vellavanInfo;
            MsgInfo msgInfo;
            // Without a till configuration for sktno, no request is built and the method returns
            // false with an empty resXml.
            VELLAVANProc.GetVELLAVANInfo(sktno, "", out vellavanInfo, out msgInfo, 0);
            if (vellavanInfo == null)
            {
                resXml = string.Empty;
                msgInfo = ErrorMsg.E2001("没有查到款台配置");
                return false;
            }

            string app = "0118";
            XmlDocument xmlDoc = new XmlDocument();  //创建XmlDocument对象
            XmlDeclaration xmldecl;   //创建XmlDeclaration对象
            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "GBK", null); //设置XML参数
            xmlDoc.AppendChild(xmldecl);  //添加进xml文档


            XmlElement root;//定义根节点
            root = xmlDoc.CreateElement("bfcrm_req");    //创建元素
            xmlDoc.AppendChild(root);//添加进xml文档
            root.SetAttribute("app", app);//设置根元素属性
            root.SetAttribute("sessionId", loginData.sessionId);   //登陆获取
            // Both sessionId and session_id are written on this request, each holding the same
            // login session value.
            root.SetAttribute("session_id", loginData.sessionId);   //登陆获取
            // store_code comes from the login data, not from a parameter, so it follows whichever
            // login produced loginData.
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "store_code", loginData.storeCode));//HTTP必传
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "pos_id", sktno));//HTTP必传
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "memberid", memberid.ToString()));//HTTP必传
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "thjf", buyCent));//HTTP必传
            // The three amounts are formatted with the current culture. For example, 12.5 becomes
            // "12.5" under an invariant-style culture.
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "czkje", czkje.ToString()));//HTTP必传
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "yhqje", yhqje.ToString()));//HTTP必传
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "xj", cashMoney.ToString()));//HTTP必传
            // skydm is dereferenced here outside any try, so a null cashier code throws to the
            // caller; skymc below is null-guarded instead.
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "operator", skydm.ToString()));//HTTP必传
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "jzrq", jzrq.ToString()));//HTTP必传
            // A null cashier name is sent as an empty element, so skymc is always present.
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "skymc", skymc ?? string.Empty));//HTTP非必传
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "machine_old", oldSktno));//HTTP非必传
            // oldJlbh is always written, even when there is no earlier record; whatever value the
            // caller passes is sent.
            root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "bill_id_old", oldJlbh.ToString()));//HTTP非必传

            if (vellavanInfo != null)
            {
                // permit_freetax 1 selects msjfbj; all other values select ysjfbj for jflxid.
                if (vellavanInfo.permit_freetax == 1)
                {
                    root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "jflxid", vellavanInfo.msjfbj));//HTTP必传  积分类型ID，文档19页段配置269
                }
                else
                {
                    root.AppendChild(XmlUtils.AppendChildNode(xmlDoc, "jflxid", vellavanInfo.ysjfbj));//HTTP必传  积分类型ID，文档19页段配置269
                }
            }

            // The serialised request, declaration included, is logged before the send.
            string strXml = xmlDoc.InnerXml;
            LogHelper.InfoCrm("ProcMoneyToCent_req", strXml, "");
            resXml = string.Empty;



            try
            {
                //send to crm webservice
                resXml = AppService.submitToServer(loginData.url, strXml, app, true);
                if (string.IsNullOrEmpty(resXml))
                {
                    msg = "访问CRM前置机失败！";
                    return false;
                }
                // When either check fails, msg explains why and the method returns false without
                // logging a _res entry.
                if (resXml.CompareTo("访问异常") >= 0)
                {
                    msg = resXml;
                    return false;
                }
            }
            catch (Exception exp)
            {
                msg = "访问CRM前置机失败:" + exp.Message;
                LogHelper.InfoCrm("ProcMoneyToCent", msg, "");
                return false;
            }

            LogHelper.InfoCrm("ProcMoneyToCent_res", resXml, "");


            // True means only that a reply arrived; the success attribute is read by the caller.
            return true;
        }




        /// <summary>
        /// 兑换金额
        /// </summary>
        public static bool ProcJFFL(out string msg, out int jlbh, out double flje, out double jfused, int memberid, double fljf, string skymc, string sktno)
        {

            DateTime beginTime = DateTime.Now;
            StringBuilder sbLog = new StringBuilder();
            msg = string.Empty;
            // All four outputs start at -1 or 0, and each keeps that value unless its own parse
            // below succeeds.
            jlbh = -1;
            flje = 0;
            jfused = 0;
            string resXml = "";

            try
            {
                CrmConfigData loginData;

                // CRMMode selects the login routine exactly as in the other public methods of this
                // class.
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


                // fljf and skymc are handed to DoProcJFFL along with the login data; its reply
                // comes back in resXml.
                bool isProc = DoProcJFFL(ref msg, memberid, fljf, skymc, sktno, loginData, out resXml);
                // Retry once after a fresh login when the reply is flagged as a session timeout.
                if (isProc && CheckIsSessionTimeout(resXml))//如果IsSuccess是N需要判断sessionTimeou防止session过期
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

                    isProc = DoProcJFFL(ref msg, memberid, fljf, skymc, sktno, loginData, out resXml);
                }


                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                // An empty reply from a failed send makes LoadXml throw, ending in the catch with
                // msg set to the empty string.
                xmlDoc.LoadXml(resXml);
                System.Xml.XmlNode root = xmlDoc.DocumentElement;
                string isSuccess = root.Attributes["success"].Value;

                // A success value of "N" returns the server's message; any other value proceeds to
                // parse the results.
                if (isSuccess == "N")
                {
                    msg = XmlUtils.GetChildNodeValue(root, "message", false);
                    return false;
                }
                // The three values are parsed in order, so a partial failure leaves earlier ones
                // set. For example, if jlbh parses but jf_used does not, jlbh keeps its value,
                // jfused and flje stay 0, and the method returns false.
                jlbh = int.Parse(XmlUtils.GetChildNodeValue(root, "jlbh", true));//使用的
                jfused = double.Parse(XmlUtils.GetChildNodeValue(root, "jf_used", true));//使用的
                flje = double.Parse(XmlUtils.GetChildNodeValue(root, "flje", true));//使用的


            }
            catch (Exception exp)
            {
                // msg becomes the raw reply text and the exception detail goes only to the log.
                msg = resXml;
                LogHelper.InfoCrm("ProcJFFL", "前置机中转失败:" + exp.Message, "");
                return false;
            }
            return true;
        }

        #endregion

        #region V1.2.23 完成开卡会员资料
        /// <summary>
        /// V1.2.23 完成开卡会员资料
        /// </summary>
        public static bool FinishMember(out string msg, P_FinishMember req, ref R_FinishMember res)
        {

            DateTime beginTime = DateTime.Now;
            StringBuilder sbLog = new StringBuilder();
            msg = string.Empty;

            string resXml = "";

            try
            {
                CrmConfigData loginData;

                // The till id comes from req.pos_id; a null req throws here, inside the try, and
                // is reported through the catch.
                if (System.Configuration.ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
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
                // req.store_code is overwritten with the store code from the first login before
                // the request is built. The retry path does not reassign it.
                req.store_code = loginData.storeCode;
                // DoFinishMember builds the request from req and sends it with this login.
                bool isProc = DoFinishMember(ref msg, req, loginData, out resXml);
                // One retry after a flagged timeout, with a fresh login.
                if (isProc && CheckIsSessionTimeout(resXml))//如果IsSuccess是N需要判断sessionTimeou防止session过期
                {
                    if (System.Configuration.ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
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

                    isProc = DoFinishMember(ref msg, req, loginData, out resXml);
                }


                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                // The reply must be well-formed XML; otherwise the catch returns false with msg
                // holding the reply text.
                xmlDoc.LoadXml(resXml);
                System.Xml.XmlNode root = xmlDoc.DocumentElement;
                string isSuccess = root.Attributes["success"].Value;

                // On "N" the server's message element becomes msg.
                if (isSuccess == "N")
                {
                    msg = XmlUtils.GetChildNodeValue(root, "message", false);
                    return false;
                }

                // res is never assigned in this method, so the caller's object comes back
                // unchanged on success as well as on failure.
                return true;

            }
            catch (Exception exp)
            {
                // Exceptions from login, sending or parsing all end here with msg set to the raw
                // reply.
                msg = resXml;
                LogHelper.InfoCrm("FinishMember", "前置机中转失败:" + exp.Message, "");
                return false;
            }
        }
        #endregion
        #region V1.2.24 查询会员礼品 V1.2.25 礼品兑换
        /// <summary>
        ///  V1.2.24 查询会员礼品
        /// </summary>
        public static bool QueryMemberGift(out string msg, P_QueryMemberGift req, ref R_QueryMemberGift res)
        {

            DateTime beginTime = DateTime.Now;
            StringBuilder sbLog = new StringBuilder();
            msg = string.Empty;

            string resXml = "";

            try
            {
                CrmConfigData loginData;

                if (System.Configuration.ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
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
                // req.store_code is replaced by the store code from the login data before sending.
                req.store_code = loginData.storeCode;
                // DoQueryMemberGift receives the login and req and returns the raw reply in
                // resXml.
                bool isProc = DoQueryMemberGift(ref msg, req, loginData, out resXml);
                // At most one resend after a fresh login when the reply is flagged as a timeout.
                if (isProc && CheckIsSessionTimeout(resXml))//如果IsSuccess是N需要判断sessionTimeou防止session过期
                {
                    if (System.Configuration.ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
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

                    isProc = DoQueryMemberGift(ref msg, req, loginData, out resXml);


                }


                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                // Parsing happens regardless of isProc; empty text throws into the catch.
                xmlDoc.LoadXml(resXml);
                System.Xml.XmlNode root = xmlDoc.DocumentElement;
                string isSuccess = root.Attributes["success"].Value;

                // "N" means failure with the server's message, and res is left as the caller
                // passed it.
                if (isSuccess == "N")
                {
                    msg = XmlUtils.GetChildNodeValue(root, "message", false);
                    return false;
                }

                // res is replaced with a new object before any field is read. A later exception
                // therefore leaves the caller holding a partly filled result alongside a false
                // return.
                res = new R_QueryMemberGift();
                res.valid_points = XmlUtils.GetChildNodeValue(root, "valid_points", true);
                // gift_list is optional: without it, the result carries valid_points and whatever
                // list the new object starts with.
                XmlNode nodegift = root.SelectSingleNode("/bfcrm_resp/gift_list");
                if (nodegift != null)
                {
                    // Every child of gift_list becomes one GiftItem, in document order. A child
                    // without an inx attribute throws, and the catch returns false.
                    foreach (XmlNode itm in nodegift.ChildNodes)
                    {
                        GiftItem item = new GiftItem();
                        item.inx = itm.Attributes["inx"].Value;
                        item.gift_id = XmlUtils.GetChildNodeValue(itm, "gift_id", false);
                        item.gift_name = XmlUtils.GetChildNodeValue(itm, "gift_name", false);
                        item.dec_points = XmlUtils.GetChildNodeValue(itm, "dec_points", false);
                        item.gift_number = XmlUtils.GetChildNodeValue(itm, "gift_number", false);
                        res.giftList.Add(item);
                    }
                }
                // Success returns the points and the gift list built above.
                return true;

            }
            catch (Exception exp)
            {
                // msg receives the raw reply and the exception message is logged under
                // QueryMemberGift.
                msg = resXml;
                LogHelper.InfoCrm("QueryMemberGift", "前置机中转失败:" + exp.Message, "");
                return false;
            }


        }
        /// <summary>
        /// V1.2.25 礼品兑换
        /// </summary>
        public static bool ExchangeGift(out string msg, P_ExchangeGift req, ref R_ExchangeGift res)
        {

            DateTime beginTime = DateTime.Now;
            StringBuilder sbLog = new StringBuilder();
            msg = string.Empty;

            string resXml = "";

            try
            {
                CrmConfigData loginData;

                if (System.Configuration.ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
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
                // The store code from login replaces whatever req.store_code held.
                req.store_code = loginData.storeCode;
                // DoExchangeGift sends the exchange request and returns the raw reply text.
                bool isProc = DoExchangeGift(ref msg, req, loginData, out resXml);
                // A flagged timeout causes one fresh login and one resend; the second reply is
                // used as is.
                if (isProc && CheckIsSessionTimeout(resXml))//如果IsSuccess是N需要判断sessionTimeou防止session过期
                {
                    if (System.Configuration.ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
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

                    isProc = DoExchangeGift(ref msg, req, loginData, out resXml);


                }


                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                // Non-XML or empty reply text throws here and is reported through the catch.
                xmlDoc.LoadXml(resXml);
                System.Xml.XmlNode root = xmlDoc.DocumentElement;
                string isSuccess = root.Attributes["success"].Value;

                // On "N" res is not replaced and msg carries the server's message.
                if (isSuccess == "N")
                {
                    msg = XmlUtils.GetChildNodeValue(root, "message", false);
                    return false;
                }
                // res is replaced only after the success check, and the three fields are copied as
                // strings without conversion.
                res = new R_ExchangeGift();
                res.crm_bill_id = XmlUtils.GetChildNodeValue(root, "crm_bill_id", true);
                res.total_dec_points = XmlUtils.GetChildNodeValue(root, "total_dec_points", true);
                res.valid_points = XmlUtils.GetChildNodeValue(root, "valid_points", true);
                return true;

            }
            catch (Exception exp)
            {
                // msg becomes the raw reply; the exception detail is logged under ExchangeGift.
                msg = resXml;
                LogHelper.InfoCrm("ExchangeGift", "前置机中转失败:" + exp.Message, "");
                return false;
            }

        }
        #endregion V1.2.25 礼品兑换

        #region V1.3.11 消费存取款 V1.3.12 消费存取款校验

        /// <summary>
        /// V1.3.11 消费存取款 
        /// </summary>
        public static bool CZKSaveMoney(out string msg, P_CZKSaveMoney req, ref R_CZKSaveMoney res)
        {

            DateTime beginTime = DateTime.Now;
            StringBuilder sbLog = new StringBuilder();
            msg = string.Empty;

            string resXml = "";

            try
            {
                CrmConfigData loginData;

                if (System.Configuration.ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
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
                // This request stores the login's store code in req.mddm rather than in a
                // store_code field.
                req.mddm = loginData.storeCode;
                // DoCZKSaveMoney sends req with the login data and returns the raw reply.
                bool isProc = DoCZKSaveMoney(ref msg, req, loginData, out resXml);
                // One retry with a fresh login when the reply is flagged as a timeout.
                if (isProc && CheckIsSessionTimeout(resXml))//如果IsSuccess是N需要判断sessionTimeou防止session过期
                {
                    if (System.Configuration.ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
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

                    isProc = DoCZKSaveMoney(ref msg, req, loginData, out resXml);


                }


                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                // The reply is parsed even after a failed send; empty text throws into the catch.
                xmlDoc.LoadXml(resXml);
                System.Xml.XmlNode root = xmlDoc.DocumentElement;
                string isSuccess = root.Attributes["success"].Value;

                // "N" returns the server's message and leaves res untouched.
                if (isSuccess == "N")
                {
                    msg = XmlUtils.GetChildNodeValue(root, "message", false);
                    return false;
                }
                // After success, res is a new object with ckje, ye and jlbh copied as strings from
                // direct children of the root.
                res = new R_CZKSaveMoney();
                res.ckje = XmlUtils.GetChildNodeValue(root, "ckje", true);
                res.ye = XmlUtils.GetChildNodeValue(root, "ye", true);
                res.jlbh = XmlUtils.GetChildNodeValue(root, "jlbh", true);
                return true;

            }
            catch (Exception exp)
            {
                // Any exception reports the raw reply in msg and logs the exception under
                // CZKSaveMoney.
                msg = resXml;
                LogHelper.InfoCrm("CZKSaveMoney", "前置机中转失败:" + exp.Message, "");
                return false;
            }

        }
        /// <summary>
        /// V1.3.12 消费存取款校验 
        /// </summary>
        public static bool CZKSaveMoneyCheck(out string msg, P_CZKSaveMoneyCheck req, ref R_CZKSaveMoneyCheck res)
        {

            DateTime beginTime = DateTime.Now;
            StringBuilder sbLog = new StringBuilder();
            msg = string.Empty;

            string resXml = "";

            try
            {
                CrmConfigData loginData;

                if (System.Configuration.ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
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
                // Unlike CZKSaveMoney, this request takes the store code in req.store_code.
                req.store_code = loginData.storeCode;
                // DoCZKSaveMoneyCheck sends the check request and returns the raw reply.
                bool isProc = DoCZKSaveMoneyCheck(ref msg, req, loginData, out resXml);
                // One resend after a fresh login when the reply is flagged as a session timeout.
                if (isProc && CheckIsSessionTimeout(resXml))//如果IsSuccess是N需要判断sessionTimeou防止session过期
                {
                    if (System.Configuration.ConfigurationManager.AppSettings["CRMMode"] == "HTTP")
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

                    isProc = DoCZKSaveMoneyCheck(ref msg, req, loginData, out resXml);
                }


                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                // An empty or malformed reply throws here, and the catch returns false.
                xmlDoc.LoadXml(resXml);
                System.Xml.XmlNode root = xmlDoc.DocumentElement;
                string isSuccess = root.Attributes["success"].Value;

                // On "N" the server's message is returned in msg and res is left as passed in.
                if (isSuccess == "N")
                {
                    msg = XmlUtils.GetChildNodeValue(root, "message", false);
                    return false;
                }
                // The check result carries only ckje, read as a string from the root's children.
                res = new R_CZKSaveMoneyCheck();

                res.ckje = XmlUtils.GetChildNodeValue(root, "ckje", true);
                return true;

            }
            catch (Exception exp)
            {
                // msg receives the raw reply text; the exception is logged under
                // CZKSaveMoneyCheck.
                msg = resXml;
                LogHelper.InfoCrm("CZKSaveMoneyCheck", "前置机中转失败:" + exp.Message, "");
                return false;
            }

        }
        #endregion
    }
}
