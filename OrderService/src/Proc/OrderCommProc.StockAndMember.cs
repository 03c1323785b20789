/*
 * Validates stock before goods are sold on an order and attaches a member card to an existing
 * order, then reprices that order's goods. CheckStock either checks stock locally against the
 * order's goods list and a store stock-control setting, or queries stock held per location and
 * compares it with what is already on the order plus the new quantity. AddOrderMember validates
 * the request and loads the order. It optionally registers the member in CRM and hands the
 * attachment to OrderProc.AddOrderMember. It then reloads the order goods and runs one of several
 * discount paths chosen by app settings and the till's project code.
 */
using System;
using System.Collections.Generic;
using CrmService.Query;
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using CYInterface_IEGO;
using CYInterface_TRTZT;
using GoodsService.Bussiness;
using OrderService.Order;
using CYInterface_HNKAB;
using CommonService.Utils;
using System.Data.OleDb;
using ThirdPartyInterface;
using System.Web.Script.Serialization;
using BaseService.Common;

namespace OrderService.Proc
{
    public partial class OrderCommProc
    {
        /// <summary>
        /// Returns true when the requested quantity may be sold, otherwise false with msgInfo set.
        /// A non-empty guid means an existing line's quantity is being changed, so quantity already
        /// on the order is not added again. An empty guid means a new line. Goods with an empty
        /// Ckdd use the regular store checks; any other Ckdd uses the remote location stock query.
        /// </summary>
        public static bool CheckStock(string count, string guid, Goods goods, Data.TicketInfo ticketInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;

            #region 卷烟订单检查限量

            if (string.IsNullOrEmpty(goods.Ckdd))
            {
                #region 常规订单检查库存

                // Goods with CtrlNegSell above zero skip the regular check entirely and fall
                // through to return true.
                if (goods.CtrlNegSell <= 0)
                {
                    // KCKZFS selects how stock is controlled: 0 or 2 checks the whole goods list
                    // at once, and any other value checks this one item against its sellable
                    // count.
                    var commdata = ConfigProc.GetConfigData(ticketInfo.StoreCode, out msgInfo);
                    //需要检查库存
                    if (commdata.KCKZFS == 0 || commdata.KCKZFS == 2)
                    {
                        String strMsg;
                        //修改商品数量
                        if (!string.IsNullOrEmpty(guid))
                        {
                            // Every line sharing this GoodsGuid gets the new count, so the list
                            // passed to CheckGoodsCanSaleCount reflects the edit. Double.Parse
                            // throws on a non-numeric count.
                            foreach (Goods g in ticketInfo.GoodsList)
                            {
                                if (g.GoodsGuid == goods.GoodsGuid)
                                {
                                    g.SaleCount = Double.Parse(count);
                                }
                            }
                        }
                        else
                        {
                            if (ticketInfo.GoodsList == null)
                            {
                                // The new goods are added to the caller's ticketInfo list, so the
                                // caller sees this line in GoodsList even when the check fails.
                                ticketInfo.GoodsList = new List<Goods>();
                            }
                            ticketInfo.GoodsList.Add(goods);
                        }


                        if (!GoodsProc.CheckGoodsCanSaleCount(ticketInfo.StoreCode, ticketInfo.VellavanNo,
                            ticketInfo.OrderNo, ticketInfo.GoodsList, commdata.KCKZFS, out strMsg, -1))
                        {
                            msgInfo = ErrorMsg.E2001(strMsg);
                            return false;
                        }
                    }
                    else
                    {
                        //切割统计可以销售的
                        double dbCanSaleCount = GoodsProc.GetGoodsCanSaleCount(goods.Id, goods.DeptId, goods.CtrlNegSell, goods.NegSell);

                        //大于0 说明本场卖过商品
                        double dbSaleCount;
                        //修改商品数量
                        if (string.IsNullOrEmpty(guid))
                        {
                            // Quantity of the same goods and department already on the order. For
                            // example, a sellable count of 10, 8 already ordered and 3 requested
                            // gives 11 > 10, which is rejected.
                            dbSaleCount = OrderDB.GetOrderGoodsSaleCount(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo,
                                    goods.Id, goods.DeptId);
                        }
                        else
                        {
                            // When editing an existing line, only the new SaleCount is compared,
                            // without the order's existing quantity.
                            dbSaleCount = 0;
                        }
                        LogHelper.Info("KXSSL=" + dbCanSaleCount + " YXSSL=" + dbSaleCount + " goods.SaleCount=" +
                                       goods.SaleCount);
                        if (dbCanSaleCount < dbSaleCount + goods.SaleCount)
                        {
                            msgInfo =
                                ErrorMsg.E2001("商品的销售数量" + (dbSaleCount + goods.SaleCount) + "超过了可销售数量" +
                                               dbCanSaleCount);
                            return false;
                        }
                    }
                }
                #endregion
            }
            else
            {

                // IHsfs of 3 or more combined with Spjx other than 1 is refused before any stock
                // query.
                if (goods.IHsfs >= 3 && goods.Spjx != 1)
                {
                    msgInfo = ErrorMsg.E2001("联营租赁商品只能选择常规机");
                    return false;
                }


                if (goods.Yd_bj == 1 && goods.CtrlNegSell > 0)
                {
                    //卷烟商控商品不需要检查限量
                }
                else
                {
                    // Yd_bj 0 with IHsfs 3 or more and Lykcbj 0 needs no stock check, so this
                    // branch is intentionally empty.
                    if (goods.Yd_bj == 0 && goods.IHsfs >= 3 && goods.Lykcbj == 0) { }
                    else
                    {
                        Data.OrderCommReqAndRes.P_GetJDGoodStock p_get = new Data.OrderCommReqAndRes.P_GetJDGoodStock();
                        Data.OrderCommReqAndRes.R_GetJDGoodStock r_get = new Data.OrderCommReqAndRes.R_GetJDGoodStock();
                        PlatformService.Data.PlatformOrderData.GetJDSPKC_ITEM get_item =
                            new PlatformService.Data.PlatformOrderData.GetJDSPKC_ITEM();
                        get_item.BMDM = goods.DeptCode;
                        get_item.SPCODE = goods.Code;
                        get_item.SPJX = goods.Spjx;
                        get_item.CKDD = goods.Ckdd;
                        p_get.storeCode = ticketInfo.StoreCode;
                        // When the config list is non-null, its first entry's value decides
                        // whether stock is queried for today.
                        var config_list = ConfigProc.GetConfig("-1", out msgInfo, (long)ReturnConfigRemark.IsTodayStockStatus);
                        if (config_list != null)
                        {
                            p_get.isQueryToday = config_list[0].value;
                        }
                        p_get.List.Add(get_item);
                        bool bRes = GetJDGoodStock(p_get, out r_get, out msgInfo);
                        // On a failed or empty stock reply, msgInfo is whatever GetJDGoodStock
                        // returned.
                        if (!bRes || r_get == null || r_get.list == null || r_get.list.Count == 0)
                        {
                            return false;
                        }
                        double dbSaleCount;
                        //修改商品数量
                        if (string.IsNullOrEmpty(guid))
                        {
                            // Unlike the regular branch, this count is narrowed by Ckdd and Spjx
                            // as well as goods and department.
                            dbSaleCount = OrderDB.GetOrderGoodsSaleCount(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, goods.Id, goods.DeptId, goods.Ckdd, goods.Spjx);
                        }
                        else
                        {
                            dbSaleCount = 0;
                        }
                        if (goods.Ckdd == "1")
                        {
                            // Ckdd "1" compares against sales-department stock minus quantity
                            // already in payment. For example, xsbmkc "20" and payedCount "5"
                            // leave 15, so 12 on the order plus 4 requested (16) fails. The
                            // message shows only the requested SaleCount, not the sum.
                            if ((goods.SaleCount + dbSaleCount) > (float.Parse(r_get.list[0].xsbmkc) - float.Parse(r_get.list[0].payedCount)))
                            {
                                msgInfo = ErrorMsg.E2001("商品" + goods.Name + "的销售数量" + goods.SaleCount + "超过了销售部门可用库存" + r_get.list[0].xsbmkc + " 和已开始付款的数量:" + r_get.list[0].payedCount);
                                return false;
                            }
                        }
                        // Ckdd "0" uses distribution-centre stock. Any Ckdd other than "0" or "1"
                        // performs no comparison and returns true.
                        if (goods.Ckdd == "0")
                        {
                            if ((goods.SaleCount + dbSaleCount) >
                                (float.Parse(r_get.list[0].pszxkc) - float.Parse(r_get.list[0].payedCount)))
                            {
                                msgInfo = ErrorMsg.E2001("商品" + goods.Name + "的销售数量" + goods.SaleCount + "超过了配送中心可用库存" +
                                                         r_get.list[0].pszxkc + " 和已开始付款的数量:" + r_get.list[0].payedCount);
                                return false;
                            }
                        }
                    }
                }




            }
            #endregion

            return true;
        }

        /// <summary>
        /// Attaches a member to an order and reprices its goods. On success memberInfo holds the
        /// card data plus every order line. Any validation, lookup or discount failure returns
        /// false with msgInfo. Exceptions inside the try block are converted to an E1002 message.
        /// </summary>
        public static bool AddOrderMember(Data.OrderCommReqAndRes.P_GetMemberInfo paramInfo,
            out Data.OrderCommReqAndRes.R_MemberInfo memberInfo, out MsgInfo msgInfo)
        {
            memberInfo = null;
            msgInfo = null;

            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("添加订单会员", "数据缺失", "");
                return false;
            }

            // Order source, order number and, for new cards, card number and card type are
            // required before any database access.
            if (string.IsNullOrEmpty(paramInfo.ddly))
            {
                msgInfo = ErrorMsg.E2001("订单来源无效");
                return false;
            }

            if (string.IsNullOrEmpty(paramInfo.orderNo))
            {
                msgInfo = ErrorMsg.E2001("订单信息无效");
                return false;
            }
            if (paramInfo.isNew)
            {
                if (string.IsNullOrEmpty(paramInfo.cardNo))
                {
                    msgInfo = ErrorMsg.E2001("卡号信息无效");
                    return false;
                }

                if (string.IsNullOrEmpty(paramInfo.condType))
                {
                    msgInfo = ErrorMsg.E2001("卡类型无效");
                    return false;
                }
            }

            // Order sources for which CheckXCX returns true are refused this operation.
            if (CheckXCX(paramInfo.ddly))
            {
                msgInfo = ErrorMsg.E2001("此来源订单不支持此功能");
                return false;
            }

            try
            {
                var ticketInfo = OrderDB.GetOrderInfo(Int32.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
                // GetOrderInfo's own msgInfo is passed back when the order is missing.
                if (null == ticketInfo) return false;
                // Orders with status 1, 3, 4 or 6 may not have a member attached.
                if (ticketInfo.Status == 1 || ticketInfo.Status == 4 || ticketInfo.Status == 3 || ticketInfo.Status == 6)
                {
                    msgInfo = ErrorMsg.E2001("此订单状态，不允许此操作！");
                    return false;
                }

                // These order details supply PersonId and PersonName for CRM registration below.
                ticketInfo.SKYInfo = OrderDB.GetOrderSKY(Int32.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, out msgInfo);

                // The order's own VellavanNo overrides a missing or different caller value.
                // Registration and discount processing then use the order's till.
                if (string.IsNullOrEmpty(paramInfo.sktno) || paramInfo.sktno != ticketInfo.VellavanNo)
                {
                    paramInfo.sktno = ticketInfo.VellavanNo;
                }

                CommonService.CrmData.VipCard vipcard;

                #region 在CRM注册会员

                // Only isCreate "1" registers the member in CRM; cardNo is sent as the mobile
                // number and ptlx is fixed at 0. The resulting card is not passed on, because
                // attachment below takes its card from OrderProc.AddOrderMember.
                if (paramInfo.isCreate == "1")
                {
                    var openVipCardReq = new CommonService.CrmData.OpenMemberCardReq()
                    {
                        ptlx = 0,
                        mobile = paramInfo.cardNo,
                        storeCode = paramInfo.storeCode,
                        sktno = paramInfo.sktno,
                        personId = ticketInfo.SKYInfo.PersonId.ToString(),
                        personName = ticketInfo.SKYInfo.PersonName,
                        name = paramInfo.memberName
                    };
                    vipcard = new CommonService.CrmData.VipCard();
                    if (!CrmService.Query.CrmQuery.OpenVipCard(openVipCardReq, ref vipcard, ref msgInfo))
                    {
                        // The CRM message is appended to the prefix, which relies on OpenVipCard
                        // leaving msgInfo non-null on failure.
                        msgInfo = ErrorMsg.E2001("会员注册失败!" + msgInfo.msg);
                        return false;
                    }
                    if (vipcard == null)
                    {
                        msgInfo = ErrorMsg.E2001("注册会员失败!" + msgInfo.msg);
                        return false;
                    }
                  
                }

                #endregion
                CommonService.CrmData.VipCard vbcard = null;

                // The order's DeliveryType is passed through. Failures after this call return
                // false without this method undoing the attachment.
                if (!OrderProc.AddOrderMember(paramInfo, out vbcard, out msgInfo, ticketInfo.DeliveryType))
                {
                    memberInfo = null;
                    return false;
                }

                // memberInfo stays null when no card comes back, and no goods are added to it at
                // the end.
                if (null != vbcard)
                {
                    memberInfo = MemberAssign(vbcard);
                }

                #region 处理订单的会员折扣及促销折扣 优惠卷

                //获取订单商品
                ticketInfo.GoodsList = OrderDB.GetOrderGoodsList(Int32.Parse(paramInfo.storeCode), paramInfo.orderNo,
                            out msgInfo);

                if (ticketInfo.GoodsList != null && ticketInfo.GoodsList.Count > 0)
                {
                    // ZTCX not set to "Y" (compared case-insensitively via ToUpper) selects the
                    // per-project discount paths. "Y" selects the platform discount engine.
                    string strZt = System.Configuration.ConfigurationManager.AppSettings["ZTCX"];

                    if (string.IsNullOrEmpty(strZt) || strZt.ToUpper() != "Y")
                    {
                        // Tills whose project code for "105" is ZQHOP or SSL use the SZSL VIP
                        // routine and skip rebate and brand discount processing.
                        if (VELLAVANProc.GetProjectCode(ticketInfo.VellavanNo, "105") == ProjectCode.ZQHOP.ToString() || VELLAVANProc.GetProjectCode(ticketInfo.VellavanNo, "105") == ProjectCode.SSL.ToString())
                        {
                            PromotionService.Proc.VipDiscount.Proc.ProcessVipProc_SZSL.ProcessVip(int.Parse(ticketInfo.StoreCode),
                                ticketInfo.VellavanNo, vbcard, ticketInfo.GoodsList);

                        }
                        else
                        {
                            string strNocrm = System.Configuration.ConfigurationManager.AppSettings["NOCRM"];
                            // Member discount is skipped when NOCRM is "Y" or the order is a
                            // BaoGuo order, but rebate and brand discounts below still run for
                            // every line.
                            if ((string.IsNullOrEmpty(strNocrm) || strNocrm.ToUpper() != "Y") && ticketInfo.OrderFunction != (int)OrderFunction.BaoGuo)
                            {
                                //先处理正常的会员折扣和促销
                                PromotionService.Proc.VipDiscount.Proc.ProcessVipProc.ProcessVip(int.Parse(paramInfo.storeCode),
                                     paramInfo.sktno, vbcard, ticketInfo.GoodsList);
                            }

                            // Rebates run after member discounts, and brand discounts are
                            // reprocessed last, so each sees the prices left by the previous step.
                            foreach (Goods good in ticketInfo.GoodsList)
                            {
                                //后处理返利
                                PromotionService.Proc.BackDiscount.BackDiscountProc.ProcessOneGoodsBackDiscount_GZ(int.Parse(paramInfo.storeCode), good, 0);

                                //重新处理品牌现价折扣
                                PromotionService.Proc.DiscountProc.ProcessDiscountByDiscount(int.Parse(paramInfo.storeCode), good);
                            }

                        }
                    }
                    else
                    {
                        List<CommonService.PubData.TicketPayItem> payList = new List<CommonService.PubData.TicketPayItem>();
                        // Rebate orders are sent to the platform engine with transaction type "1",
                        // and all others with "0".
                        string transType = "0";
                        if (ticketInfo.OrderFunction == (int)OrderFunction.Rebate)
                        {
                            transType = "1";
                        }
                        //先处理正常的会员折扣和促销
                        string strselfzt = System.Configuration.ConfigurationManager.AppSettings["SelfVIPZKandCXZT"];
                        if (!string.IsNullOrEmpty(strselfzt) && strselfzt.ToUpper() == "Y")
                        {
                            //会员
                            PromotionService.Proc.VipDiscount.Proc.ProcessVipProc.ProcessVip(int.Parse(paramInfo.storeCode),
                                paramInfo.sktno, vbcard, ticketInfo.GoodsList);

                            foreach (CommonService.PubData.Goods goods in ticketInfo.GoodsList)
                            {
                                // Member discount is the per-unit VIP discount times quantity,
                                // rounded as money. For example, DiscountOne 1.5 and SaleCount 3
                                // give 4.5.
                                goods.MemberDiscount = CommonService.Utils.Common.CommonUtils.RoundMoney(goods.vipbill.DiscountOne * goods.SaleCount);
                            }
                        }

                        List<PlatformService.Data.PlatformDiscountData.CXYSD_JZRQItem> proc_jzrq_list = new List<PlatformService.Data.PlatformDiscountData.CXYSD_JZRQItem>();
                        List<PlatformService.Data.PlatformDiscountData.CXYSDExtInfo> cxysd_ext_list = new List<PlatformService.Data.PlatformDiscountData.CXYSDExtInfo>();
                        bool bProc = false;
                        List<PlatformService.Data.PlatformDiscountData.GoodBuyInfo> buyGoodsList = new List<PlatformService.Data.PlatformDiscountData.GoodBuyInfo>();
                        List<PlatformService.Data.PlatformDiscountData.CxReqGoodGift> cxGiftGoods_Need = new List<PlatformService.Data.PlatformDiscountData.CxReqGoodGift>();
                        string errMsg = null;

                        // An empty payment list and empty result collections are passed. The ref
                        // outputs and errMsg are not inspected afterwards here.
                        PromotionService.Proc.PlatformDiscountProc.ProcessDiscount(int.Parse(paramInfo.storeCode),
                            paramInfo.orderNo, transType,
                            ticketInfo.GoodsList, payList, vbcard, "", ref proc_jzrq_list, ref cxysd_ext_list, ref bProc, ref buyGoodsList, ref cxGiftGoods_Need, ref errMsg, ticketInfo.TourGuideCard_CXDDH, 0, paramInfo.ysdbh);

                        foreach (CommonService.PubData.Goods good in ticketInfo.GoodsList)
                        {
                            // A line with a markdown barcode must have received a markdown
                            // promotion discount bill from the engine. Otherwise the whole
                            // operation is refused with this message.
                            if (!string.IsNullOrEmpty(good.Xj_Barcode))
                            {

                                bool bExistXjmBq = false;
                                if (good.DiscountBillList != null && good.DiscountBillList.Count > 0)
                                {
                                    foreach (var v in good.DiscountBillList)
                                    {
                                        if (v.DiscountType == (int)CommonService.PubData.DiscountType.XJM_PromitionDiscountType)
                                        {
                                            bExistXjmBq = true;
                                            break;
                                        }
                                    }
                                }

                                if (!bExistXjmBq)
                                {
                                    msgInfo = ErrorMsg.E2001("商品的削价码无效不允许销售！");
                                    return false;
                                }

                            }
                        }

                    }
                }
                #endregion
                // Every line is converted, but it is only collected when a member card came back.
                foreach (CommonService.PubData.Goods goodsR in ticketInfo.GoodsList)
                {
                    var orderGoods = GoodsAssign(goodsR);

                    if (null != memberInfo)
                    {
                        memberInfo.goodsList.Add(orderGoods);
                    }
                }
            }
            catch (Exception ex)
            {
                // The order number goes into the error text, and memberInfo is cleared so no
                // partial result is returned.
                memberInfo = null;
                msgInfo = ErrorMsg.E1002("添加订单会员" + paramInfo.orderNo, "", ex);
                return false;
            }


            return true;
        }
    }
}
