/*
 * Prepares a ticket for payment: it reprices the goods, checks prices and markdown codes, uploads
 * the sale or return to CRM, saves the order in one database transaction, and then takes the tax
 * and stock locks. Repricing uses local ERP promotion steps unless the ZTCX setting is "Y", in
 * which case one PlatformDiscountProc call does it. That call can also report pre-sale dates or
 * exchange and gift offers. When offers come back, the method stops early and returns true with a
 * prompt, so the caller can have the choices made and call again with cxspxzbj set to 1. Every
 * failure path returns false with msgInfo set, except the exception path, which only logs.
 */
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using CrmService.Data;
using DataProvider;
using OrderService.Data;
using static OrderService.Data.OrderCommReqAndRes;
using OrderService.Proc;
using PlatformService.Data;
using static PlatformService.Data.PlatformDiscountData;
using PromotionService.Proc.BackDiscount;
using PromotionService.Proc.VipDiscount.Proc;
using System;
using System.Collections.Generic;

namespace OrderService.Order
{
    /// <summary>
    /// 订单处理
    /// </summary>
    public partial class OrderProc
    {
        #region 准备付款
        /// <summary>
        /// 准备付款
        /// </summary>
        public static bool PreparePaymoney(TicketInfo ticket, List<Goods> exchangeGoodInfoList,
            List<Goods> giftGoodsList, out MsgInfo msgInfo, out List<PreSaleDateItem> ysDateList,
            out List<R_PromationGoods> exchangeGoodsBillInfoList, out List<R_PromationGoods> giftGoodsBillList, int cxspxzbj = 0, string transferDate = "", string nocrmupload = "", List <OriginalOrderList> originalOrderLists=null,
            string ysdbh="", string xshth = "")
        {

            // Clear all out parameters first, so that every early return leaves the lists null
            // unless a branch below fills them.
            msgInfo = null;
            ysDateList = null;
            exchangeGoodsBillInfoList = null;
            giftGoodsBillList = null;

            VELLAVAN vellavan;
            // GetVELLAVANInfo also writes msgInfo, but when no register config is found that
            // message is replaced by the fixed error below.
            BaseService.Common.VELLAVANProc.GetVELLAVANInfo(ticket.VellavanNo, ticket.StoreCode, out vellavan, out msgInfo);
            if (vellavan == null)
            {
                msgInfo = ErrorMsg.E2001("没有查到款台配置");
                return false;
            }

            LogHelper.Info("PreparePaymoney" + ticket.OrderNo, "", "", "");
            // For YC orders a non-empty transferDate becomes the ticket's old settlement date; the
            // same value is also passed to the CRM upload later.
            if (ticket.OrderFunction == OrderFunctionEnum.YC)
            {
                if (!string.IsNullOrEmpty(transferDate))
                {
                    ticket.Oldjzrq = transferDate;
                }
            }
            // Repricing is skipped when any of these holds: project YF24 with Parm1 "1", an SK
            // order, or a set OldOrderNo. When skipped, the goods keep the discounts they already
            // carry.
            bool isdiscount = true;

            #region  换电减折不叠加参数874
            if (BaseService.Common.VELLAVANProc.GetProjectCode(ticket.VellavanNo, ((int)ParamInfo.Param_ProjectCode).ToString()) == ProjectCode.YF24.ToString())
            {
                if (ticket.Parm1 == "1")
                {
                    isdiscount = false;
                }
            }
            #endregion

            if (ticket.OrderFunction == OrderFunctionEnum.SK)
            {
                isdiscount = false;
            }
            //无小票退货重新计价
            if (!String.IsNullOrEmpty(ticket.OldOrderNo))
            {
                isdiscount = false;
            }
            // Local promotion path runs unless the ZTCX setting is exactly "Y" (case-insensitive);
            // with "Y" the platform promotion service in the else branch is used instead.
            if (isdiscount)
            {
                string ztcx = System.Configuration.ConfigurationManager.AppSettings["ZTCX"];
                if (string.IsNullOrEmpty(ztcx) || ztcx.ToUpper() != "Y")
                {
                    if (BaseService.Common.VELLAVANProc.GetProjectCode(ticket.VellavanNo, ((int)ParamInfo.Param_ProjectCode).ToString())
                        ==
                        ProjectCode.YF8.ToString()
                        || BaseService.Common.VELLAVANProc.GetProjectCode(ticket.VellavanNo, ((int)ParamInfo.Param_ProjectCode).ToString())
                        ==
                        ProjectCode.YF11.ToString())
                    {
                        // YF8 and YF11 clear each line's discounts, then apply only the SZSL
                        // member discount; YF11 also adds the threshold reduction afterwards.
                        foreach (var vv in ticket.GoodsList)
                        {
                            vv.ClearDiscount(false);
                        }
                        //会员折扣
                        ProcessVipProc_SZSL.ProcessVip(int.Parse(ticket.StoreCode), ticket.VellavanNo, ticket.Vip, ticket.GoodsList);

                        if (BaseService.Common.VELLAVANProc.GetProjectCode(ticket.VellavanNo, ((int)ParamInfo.Param_ProjectCode).ToString()) == ProjectCode.YF11.ToString())
                        {
                            var listTMbJzD = new List<CommonService.PubData.TMbJzD>();
                            PromotionService.Proc.MBDiscount.Proc.ProcessMBJZ.SetMbjzDefData(ticket.GoodsList, int.Parse(ticket.StoreCode), listTMbJzD);
                            PromotionService.Proc.MBDiscount.Proc.ProcessMBJZ.ProcessERP_MJ(ticket.GoodsList, listTMbJzD);
                        }
                    }
                    else
                    {
                        // The general path works in a fixed order: clear and back-discount each
                        // line, then count discount, then member discount, then split lines, then
                        // per-line discount, then threshold reduction. Each step reads the
                        // discounts written by the steps before it.
                        foreach (var vv in ticket.GoodsList)
                        {
                            vv.ClearDiscount(false);
                            //无小票退货
                            BackDiscountProc.ProcessOneGoodsBackDiscount_GZ(int.Parse(ticket.StoreCode), vv, 0);
                        }
                        //计数折扣
                        PromotionService.Proc.CountDiscount.Proc.CountDiscountProc.ProcessCountDiscount(
                            ticket.GoodsList,
                            int.Parse(ticket.StoreCode));
                        //会员折扣
                        ProcessVipProc.ProcessVip(int.Parse(ticket.StoreCode), ticket.VellavanNo, ticket.Vip, ticket.GoodsList);
                        // Enumerates a copy because split lines are appended to ticket.GoodsList
                        // inside the loop; enumerating the live list while adding to it would
                        // throw.
                        foreach (var vv in new List<Goods>(ticket.GoodsList))
                        {
                            // A line only partly covered by the member/count discount is split.
                            // For example, SaleCount 5 with DiscountCount 2 gives a clone with
                            // SaleCount 3 and SaleMoney Price*3, and leaves the original at 2
                            // units and Price*2.
                            if (vv.DiscountCount > 0 && vv.SaleCount != vv.DiscountCount)
                            {
                                var sale_new = (Goods)vv.Clone();
                                sale_new.SaleCount = vv.SaleCount - vv.DiscountCount;
                                // The int cast truncates the product toward zero rather than
                                // rounding it.
                                sale_new.SaleMoney = (int)(sale_new.Price * sale_new.SaleCount);
                                ticket.GoodsList.Add(sale_new);

                                // The clone starts with its discounts cleared and DiscountCount 0,
                                // so only the plain discount below applies to the undiscounted
                                // units.
                                sale_new.ClearDiscount(true);
                                sale_new.DiscountCount = 0;
                                //折扣
                                PromotionService.Proc.DiscountProc.ProcessDiscountByDiscount(int.Parse(ticket.StoreCode), sale_new);

                                vv.SaleCount = vv.DiscountCount;
                                vv.SaleMoney = (int)(vv.Price * vv.SaleCount);
                            }
                            //折扣
                            PromotionService.Proc.DiscountProc.ProcessDiscountByDiscount(int.Parse(ticket.StoreCode), vv);
                        }
                        //满减
                        var listTMbJzD = new List<CommonService.PubData.TMbJzD>();
                        // Threshold reduction runs over the whole list, split lines included;
                        // SetMbjzDefData fills listTMbJzD, which ProcessERP_MJ then consumes.
                        PromotionService.Proc.MBDiscount.Proc.ProcessMBJZ.SetMbjzDefData(ticket.GoodsList, int.Parse(ticket.StoreCode), listTMbJzD);
                        PromotionService.Proc.MBDiscount.Proc.ProcessMBJZ.ProcessERP_MJ(ticket.GoodsList, listTMbJzD);

                    }

                }
                else
                {
                    // cxzt tells the platform call whether this is a YC order ("1") or not ("0").
                    string cxzt = "0";
                    if (ticket.OrderFunction == OrderFunctionEnum.YC)
                    {
                        cxzt = "1";
                    }


                    List<TicketPayItem> traPayItem = new List<TicketPayItem>();
                    // With cxspxzbj 1 the caller is returning offer choices. Each exchange or gift
                    // item's Cxdbh, Cxfaid and Cxfaxh are copied onto every ticket line with the
                    // same GoodsGuid. Lines with no match are left unchanged.
                    if (cxspxzbj == 1)//需调整ticket中的销售促销信息
                    {
                        if (exchangeGoodInfoList != null && exchangeGoodInfoList.Count > 0)
                        {
                            foreach (var itemexchange in exchangeGoodInfoList)
                            {
                                foreach (var item in ticket.GoodsList)
                                {
                                    if (itemexchange.GoodsGuid == item.GoodsGuid)
                                    {
                                        item.Cxdbh = itemexchange.Cxdbh;
                                        item.Cxfaid = itemexchange.Cxfaid;
                                        item.Cxfaxh = itemexchange.Cxfaxh;
                                    }
                                }
                            }
                        }
                        if (giftGoodsList != null && giftGoodsList.Count > 0)
                        {
                            foreach (var itemgift in giftGoodsList)
                            {
                                foreach (var item in ticket.GoodsList)
                                {
                                    if (itemgift.GoodsGuid == item.GoodsGuid)
                                    {
                                        item.Cxdbh = itemgift.Cxdbh;
                                        item.Cxfaid = itemgift.Cxfaid;
                                        item.Cxfaxh = itemgift.Cxfaxh;
                                    }
                                }
                            }
                        }

                    }



                    // Every payment except the tenderCode.换电券 tender is passed to the promotion
                    // calculation; a null PayList yields an empty list.
                    if (ticket.PayList != null)
                    {
                        foreach (var vv in ticket.PayList)
                        {
                            if (vv.PayType != (int)tenderCode.换电券)
                            {
                                traPayItem.Add(vv);
                            }
                        }
                    }
                    string selfVip = System.Configuration.ConfigurationManager.AppSettings["SelfVIPZKandCXZT"];
                    // When SelfVIPZKandCXZT is "Y", the member discount is computed locally before
                    // the platform call. Each line's MemberDiscount is its per-unit
                    // vipbill.DiscountOne times SaleCount, rounded by RoundMoney.
                    if (!string.IsNullOrEmpty(selfVip) && selfVip.ToUpper() == "Y")
                    {
                        ProcessVipProc.ProcessVip(int.Parse(ticket.StoreCode), ticket.VellavanNo, ticket.Vip, ticket.GoodsList);
                        foreach (var goodsItem in ticket.GoodsList)
                        {
                            goodsItem.MemberDiscount = CommonService.Utils.Common.CommonUtils.RoundMoney(goodsItem.vipbill.DiscountOne * goodsItem.SaleCount);
                        }
                    }
                    List<CXYSD_JZRQItem> ysJzrqList = null;
                    List<CXYSDExtInfo> ysExtInfoList = null;
                    bool ztcxFlag = false;
                    List<GoodBuyInfo> goodBuyList = null;
                    List<CxReqGoodGift> goodGiftList = null;
                    string ztcxMessage = null;
                    // Reprices ticket.GoodsList. The ref lists come back filled with pre-sale
                    // dates, pre-sale extension info, purchase offers and gift offers. The final
                    // true argument and ysdbh are passed straight through.
                    PromotionService.Proc.PlatformDiscountProc.ProcessDiscount(int.Parse(ticket.StoreCode), ticket.OrderNo,
                    cxzt, ticket.GoodsList, traPayItem, ticket.Vip, vellavan.ztcxms, ref ysJzrqList, ref ysExtInfoList, ref ztcxFlag, ref goodBuyList, ref goodGiftList,
                    ref ztcxMessage, ticket.TourGuideCard_CXDDH, cxspxzbj, ysdbh, true);


                    // On the follow-up call (cxspxzbj 1) this block is skipped, so offers are not
                    // offered again and ysDateList stays null.
                    if (cxspxzbj != 1)//调整时不会重新处理  买赠
                    {
                        //参数472 查询返回日期
                        if (BaseService.Common.VELLAVANProc.GetProjectCode(ticket.VellavanNo, ((int)ParamInfo.Param_ProjectCode).ToString())
                            ==
                            ProjectCode.YF1.ToString())
                        {
                            // Only under YF1: every settlement-date record inside each extension
                            // entry becomes one PreSaleDateItem.
                            if (ysExtInfoList != null && ysExtInfoList.Count > 0)
                            {
                                ysDateList = new List<PreSaleDateItem>();
                                foreach (var vv in ysExtInfoList)
                                {
                                    foreach (var ss in vv.CXYSD_JZRQInfoList)
                                    {
                                        PreSaleDateItem preSaleDateItem = new PreSaleDateItem()
                                        {
                                            jlbh = ss.JLBH.ToString(),
                                            jzrq = ss.JZRQ
                                        };
                                        ysDateList.Add(preSaleDateItem);
                                    }

                                }

                            }
                        }
                        #region 需交预售定金
                        // When ysJzrqList is non-empty, a new ysDateList is built, replacing any
                        // list made from ysExtInfoList just above.
                        if (ysJzrqList != null && ysJzrqList.Count > 0)
                        {
                            ysDateList = new List<PreSaleDateItem>();
                            foreach (var vv in ysJzrqList)
                            {
                                PreSaleDateItem preSaleDateItem = new PreSaleDateItem()
                                {
                                    jlbh = vv.JLBH.ToString(),
                                    jzrq = vv.JZRQ
                                };
                                ysDateList.Add(preSaleDateItem);
                            }

                        }
                        #endregion

                        #region 烟酒无促销数据时，需将随机赠品和主商品返回
                        // Each purchase offer gives one R_PromationGoods per offer-plan item. The
                        // header fields come from the offer, and index, rate, amount and max count
                        // come from the item.
                        if (goodBuyList != null && goodBuyList.Count > 0)
                        {
                            exchangeGoodsBillInfoList = new List<R_PromationGoods>();
                            foreach (var vv in goodBuyList)
                            {
                                foreach (var ss in vv.CXFADEFITEMExtInfoList)
                                {
                                    R_PromationGoods R_PromationGoods = new R_PromationGoods()
                                    {
                                        id = vv.SP_ID.ToString(),
                                        deptId = vv.DEPTID.ToString(),
                                        shopId = vv.SHOPID.ToString(),
                                        cxdbh = vv.CXDBH.ToString(),
                                        cxfaid = vv.FAID.ToString(),
                                        cxfaxh = ss.INDEX_ID.ToString(),
                                        zkl = ss.ZKL.ToString(),
                                        zkje = ss.ZKJE.ToString(),
                                        maxSaleCount = ss.XS_MAX.ToString(),
                                        maxSaleCountdb = vv.LIMIT_PERDC.ToString(),//换购才有
                                        promotionPrice = CommonService.Utils.Common.CommonUtils.MoneyToString(vv.CXSJ)//换购才有
                                    };
                                    exchangeGoodsBillInfoList.Add(R_PromationGoods);
                                }
                            }
                        }
                        if (goodGiftList != null && goodGiftList.Count > 0)
                        {
                            giftGoodsBillList = new List<R_PromationGoods>();
                            foreach (var vv in goodGiftList)
                            {
                                // Each gift gives exactly one entry. maxSaleCount is "1" unless
                                // the project is YF24, where the gift's ZPSL quantity is used.
                                // CompensationAmount is divided by 100 before being written as
                                // text.
                                R_PromationGoods R_PromationGoods = new R_PromationGoods()
                                {
                                    id = vv.goodId.ToString(),
                                    deptId = vv.DEPTID.ToString(),
                                    shopId = vv.SHOPID.ToString(),
                                    cxdbh = vv.cxdbh.ToString(),
                                    maxSaleCount = "1",
                                    CompensationAmount = (vv.CompensationAmount / 100).ToString(),
                                };
                                if (BaseService.Common.VELLAVANProc.GetProjectCode(ticket.VellavanNo, ((int)ParamInfo.Param_ProjectCode).ToString()) == ProjectCode.YF24.ToString())
                                {
                                    R_PromationGoods.maxSaleCount = vv.ZPSL.ToString();
                                }
                                giftGoodsBillList.Add(R_PromationGoods);
                            }
                        }
                        #endregion
                        // Returns true before anything is saved and before a record number is
                        // assigned. The caller sees success plus this prompt together with the
                        // offer lists, and must call again after the choices are made.
                        if (exchangeGoodsBillInfoList != null && exchangeGoodsBillInfoList.Count > 0 || giftGoodsBillList != null && giftGoodsBillList.Count > 0)
                        {
                            msgInfo = ErrorMsg.E0("有换购买赠,请选择完再次付款", "");
                            return true;
                        }
                    }
                    // Any line with a markdown barcode must carry at least one XJCX discount bill
                    // after repricing, or the whole preparation fails. This check runs only on the
                    // platform-promotion path.
                    foreach (var vv in ticket.GoodsList)
                    {
                        if (!string.IsNullOrEmpty(vv.Xj_Barcode))
                        {
                            bool issaleCodeOk = false;
                            if (vv.DiscountBillList != null && vv.DiscountBillList.Count > 0)
                            {
                                foreach (var bb in vv.DiscountBillList)
                                {
                                    if (bb.DiscountType == (int)PromotionType.XJCX)
                                    {
                                        issaleCodeOk = true;
                                        break;
                                    }
                                }
                            }
                            if (!issaleCodeOk)
                            {
                                msgInfo = ErrorMsg.E2001("商品的削价码无效不允许销售！");
                                return false;
                            }
                        }
                    }
                }

            }
            // For SK sales the rounding-off amount (TotalMoney minus SaleMoney) is spread over the
            // lines as FrontDiscount in proportion to SaleMoney. Each line's discount bills are
            // cleared first.
            if (ticket.OrderFunction == OrderFunctionEnum.SK && ticket.Jylx == 0)
            {
                //计算折扣优惠时分摊金额给iget计算税用，因此抹零也参与计算
                int haveMa = 0;
                int allMa = ticket.TotalMoney - ticket.SaleMoney;
                for (int jj = 0; jj <= ticket.GoodsList.Count - 1; jj++)
                {
                    ticket.GoodsList[jj].DiscountBillList.Clear();
                    if (jj == ticket.GoodsList.Count - 1)
                    {
                        // The last line takes whatever remains, so the shares always sum exactly
                        // to allMa. For example, with allMa 10 and SaleMoney 300, 300 and 400 out
                        // of 1000, the lines get 3, 3 and 10-6=4. A single-line ticket takes the
                        // whole amount.
                        ticket.GoodsList[jj].FrontDiscount = allMa - haveMa;
                        haveMa += allMa;
                    }
                    else
                    {
                        float divider = (float)ticket.GoodsList[jj].SaleMoney / (float)ticket.TotalMoney;
                        ticket.GoodsList[jj].FrontDiscount = CommonService.Utils.Common.CommonUtils.RoundMoney((double)((float)allMa * divider));
                        haveMa += ticket.GoodsList[jj].FrontDiscount;
                    }
                }
            }

            // ProcSL runs after all discounts are final and before the price checks below.
            ProcSL(ticket);
            if (ticket.Jylx == 0)
            {
                //商品售价低于最低售价校验
                if (!(BaseService.Common.VELLAVANProc.GetProjectCode(ticket.VellavanNo, ((int)ParamInfo.Param_ProjectCode).ToString()) == ProjectCode.YF11.ToString()
                    && ticket.OrderFunction == OrderFunctionEnum.SK))
                {
                    // The net unit price is checked against the minimum price, except for YF11 SK
                    // orders. For example, SaleMoney 1000, Discount 300 and SaleCount 2 give 350;
                    // with MinPrice 400 the order is rejected.
                    foreach (var vv in ticket.GoodsList)
                    {
                        var spAverage = (vv.SaleMoney - vv.Discount) / (double)vv.SaleCount;
                        if (spAverage < vv.MinPrice)
                        {
                            msgInfo = ErrorMsg.E2001("商品" + vv.Name + "的价格" + CommonService.Utils.Common.CommonUtils.MoneyToString((int)spAverage) + "低于最低售价" + CommonService.Utils.Common.CommonUtils.MoneyToString(vv.MinPrice));
                            return false;
                        }
                    }
                }

                // YF11 sales additionally must pass the maximum/minimum discount-rate check; its
                // msgInfo is returned as is.
                if (BaseService.Common.VELLAVANProc.GetProjectCode(ticket.VellavanNo, ((int)ParamInfo.Param_ProjectCode).ToString()) == ProjectCode.YF11.ToString())
                {
                    if (!OrderProc_GALLEVIA.CheckGoodsMaxZKLAndMinZKL(ticket.StoreCode, ticket.OrderNo, ticket.GoodsList, out msgInfo))
                    {
                        return false;
                    }
                }
            }



            // The ticket's salesperson code overwrites every line's code, but only on non-return
            // tickets and only when a code is set.
            if (String.IsNullOrEmpty(ticket.OldOrderNo))
            {
                //售货员
                foreach (var vv in ticket.GoodsList)
                {
                    if (!String.IsNullOrEmpty(ticket.TjrCode))
                    {
                        vv.TjrCode = ticket.TjrCode;
                    }
                }
            }

            // A record number is allocated once; a positive Jlbh from an earlier call is kept, so
            // repeated preparations reuse it.
            if (ticket.Jlbh <= 0)
            {
                ticket.Jlbh = GetJLBH(ticket.VellavanNo, int.Parse(ticket.StoreCode));
                if (ticket.Jlbh <= 0)
                {
                    msgInfo = ErrorMsg.E2001("准备付款,记录编号获取失败！");
                    return false;
                }
            }

            //金税计算税额
            string jsslgzbh = "";

            // Tax amounts are computed only for registers with permit_freetax 1 and only when Jylx
            // is 0.
            if (vellavan.permit_freetax == 1 && ticket.Jylx == 0)
            {
                if (!CalculateTaxALL(int.Parse(ticket.StoreCode), ticket.OrderNo, ticket.GoodsList, out msgInfo, out jsslgzbh))
                {
                    return false;
                }
            }
            // CRM upload is skipped when any of these holds: nocrmupload is non-empty, the order
            // is SK, crmChannel is non-zero, NOCRM is "Y", the order is a manual point exchange,
            // or CrmOnline is 1 after CheckCrmOnline runs.
            if (string.IsNullOrEmpty(nocrmupload))
            {
                if (ticket.OrderFunction != OrderFunctionEnum.SK)
                {
                    if (vellavan.crmChannel == 0)
                    {
                        OrderCommProc.CheckCrmOnline(ticket, out msgInfo);
                        string nocrm = System.Configuration.ConfigurationManager.AppSettings["NOCRM"];
                        if ((string.IsNullOrEmpty(nocrm) || nocrm.ToUpper() != "Y")
                            && ticket.OrderFunction != OrderFunctionEnum.MANUAL_POINT_EXCHANGE
                            && 1 != ticket.CrmOnline)
                        {
                            // Jylx 1 goes through the return upload in the else branch; any other
                            // value uploads a normal consumption.
                            if (ticket.Jylx != 1)
                            {
                                ConsumUploadGoodsToCrmOutputParam consumUploadOut = new ConsumUploadGoodsToCrmOutputParam();
                                if (!OrderCRM.UpGoodsToCRM(ticket, transferDate, out consumUploadOut, out msgInfo))
                                {
                                    return false;
                                }
                                ticket.CrmServiceBillId = consumUploadOut.serverBillId;

                                //商品的CRM促销明细返回需要保存（提交的时候使用）
                                //如果需要显示CRM的商品的促销明细，那么也需要更新
                                string isUpCRMMBJZ = System.Configuration.ConfigurationManager.AppSettings["CRMMBJZ"];
                                // With CRMMBJZ "Y", CRM's per-article reductions are matched to
                                // lines by CrmInx and multiplied by 100 with rounding. A
                                // DecMoneyIsExpense of 0 goes to DecreaseDiscount; any other value
                                // goes to DecreasePreferential.
                                if (!string.IsNullOrEmpty(isUpCRMMBJZ) && isUpCRMMBJZ.ToUpper() == "Y")
                                {
                                    foreach (var gg in ticket.GoodsList)
                                    {
                                        foreach (var pp in consumUploadOut.articleDecMoneysList)
                                        {
                                            if (gg.CrmInx == pp.ArticleInx)
                                            {
                                                if (pp.DecMoneyIsExpense == 0)
                                                {
                                                    gg.DecreaseDiscount = CommonService.Utils.Common.CommonUtils.RoundMoney(pp.DecMoney * 100);
                                                }
                                                else
                                                {
                                                    gg.DecreasePreferential = CommonService.Utils.Common.CommonUtils.RoundMoney(pp.DecMoney * 100);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                BackUploadGoodsToCrmOutputParam backUploadOut = new BackUploadGoodsToCrmOutputParam();
                                if (!OrderCRM.UpGoodsToCRMForBack(ticket, out backUploadOut, out msgInfo))
                                {
                                    return false;
                                }
                                // The return upload's results (coupon paybacks, points to buy or
                                // return, buy money, lottery and voucher flags) are copied onto
                                // the ticket so they are saved with it below.
                                ticket.CrmServiceBillId = backUploadOut.serverBillId;
                                ticket.CouponPaybackList = backUploadOut.couponPaybackList;
                                ticket.OfferBackCouponList = backUploadOut.offerBackCouponList;
                                ticket.IsNeedBuyCent = backUploadOut.isNeedBuyCent;
                                ticket.NeedBuyCent = backUploadOut.needBuyCent;
                                ticket.NeedReturnCent = backUploadOut.needReturnCent;
                                ticket.BuyMoney = backUploadOut.buy_money;
                                ticket.Islottery = backUploadOut.isLottery;
                                ticket.IsNeedVipBackVoucher = backUploadOut.isNeedVipBackVoucher;
                            }
                        }
                    }
                }
            }

            ticket.TJSJ = DateTime.Now;

            // The submit time is taken from the database clock, and the ticket is marked SUBMITTED
            // before the write below.
            ticket.TJSJ = CommonService.Utils.Db.DbUtils.GetDatebaseDateTime();
            ticket.Status = (int)OrderStatusEnum.SUBMITTED;
            var provider = CommonService.Utils.Db.DbHelper.PosProvider();
            try
            {
                // The order, receive links, delivery rows, sales contract and pay record are
                // written in one transaction; any false result or exception rolls all of them
                // back.
                CommonService.Utils.Db.DbHelper.BeginTransaction(provider);
                bool flag = OrderDB.UpDateOrderAndOrderItem(provider, ticket, out msgInfo);

                //数据叠加
                if (ticket.OrderFunction == OrderFunctionEnum.SALE_ORIGINAL_ORDERNO && originalOrderLists != null
                    && flag)
                {
                    // Receive links are replaced, not appended: existing rows are deleted, then
                    // one row is saved for each original order, stopping at the first failure.
                    flag = OrderDB.DelPOS_ORDER_Receive(provider, int.Parse(ticket.StoreCode), ticket.OrderNo, out msgInfo);
                    foreach (var vv in originalOrderLists)
                    {
                        flag = flag && OrderDB.SavePOS_ORDER_Receive(provider, int.Parse(ticket.StoreCode), ticket.OrderNo, int.Parse(vv.storeCode), vv.originalOrderNo, out msgInfo);
                        if (!flag)
                        {
                            break;
                        }
                    }
                }
                //叠加配送数据
                if (ticket.DeliveryList != null && ticket.DeliveryList.Count > 0
                    && flag)
                {
                    // Delivery rows are replaced the same way; once flag is false, the && skips
                    // the remaining saves.
                    flag = OrderDB.DelPOS_ORDER_DELIVERY(provider, int.Parse(ticket.StoreCode), ticket.OrderNo, out msgInfo);
                    foreach (DELIVERYITEM vv in ticket.DeliveryList)
                    {
                        flag = flag && OrderDB.SavePOS_ORDER_DELIVERY(provider, int.Parse(ticket.StoreCode), ticket.OrderNo, vv, out msgInfo);
                    }
                }
                if (vellavan.projectCode == ProjectCode.YF2.ToString())
                {
                    // Only for YF2: the sales contract number is saved when one is given and the
                    // ticket has no parent order.
                    if (!string.IsNullOrEmpty(xshth) && string.IsNullOrEmpty(ticket.ParentOrderno))
                    {
                        flag = flag && OrderDB.SavePOS_XSHT(provider, xshth, ticket, out msgInfo);
                    }
                }
                if (flag)
                {
                    // The pay record is written only if everything before it succeeded, with
                    // TotalDecPreferential as its amount.
                    flag = OrderDB.SaveORDER_PAY_MD(provider, ticket.OrderNo, ticket.VellavanNo, ticket.Jlbh, ticket.TotalDecPreferential, out msgInfo);
                }
                if (!flag)
                {
                    DbHelper.RollBackTransaction(provider);
                    return false;
                }
                DbHelper.CommitTransaction(provider);
            }
            catch (Exception exc)
            {
                // An exception rolls back and logs, but msgInfo keeps whatever the last step set,
                // so it may be null here.
                DbHelper.RollBackTransaction(provider);
                LogHelper.Error("PreparePaymoney", exc);
                return false;
            }

            string t_Type = "0";
            // t_Type is "1" when Ddly is 2, 3, 12 or 13, and "0" for any other value.
            if (!((ticket.Ddly != 3) && (ticket.Ddly != 2) && (ticket.Ddly != 13)) || (ticket.Ddly == 12))
            {
                t_Type = "1";
            }

            if (vellavan.permit_freetax == 1)//金税需要处理
            {
                // The lock id joins msdbh, t_Type, six characters of OrderNo starting at index 2,
                // the rest of OrderNo from index 9, and the current HHmmss. OrderNo must therefore
                // be at least 9 characters long.
                string lockID = vellavan.msdbh + t_Type + ticket.OrderNo.Substring(2, 6) + ticket.OrderNo.Substring(9)
                        + System.DateTime.Now.ToString("HHmmss");
                if (ticket.Jylx == 0)
                {
                    // The KABED lock runs after the commit, so a false here returns with the order
                    // already saved as SUBMITTED.
                    bool usekaok = TaxOrderProc.LockKABED(ticket,
                        ticket.TJSJ.ToString("yyyyMMddHHmmss"), lockID, out msgInfo);
                    if (!usekaok)
                    {
                        return false;
                    }
                }
            }
            ConfigData.ConfigDataItem config = BaseService.Common.ConfigProc.GetConfigData(ticket.StoreCode, out msgInfo);
            // The ERP stock lock runs only when the store config exists with KCKZFS 0 or 2, and
            // only for Jylx 0.
            if (config != null && (config.KCKZFS == 0 || config.KCKZFS == 2))//锁定库存一致
            {
                bool useERPOk = true;
                if (ticket.Jylx == 0)
                {
                    useERPOk = TaxOrderProc.LockERPKC(ticket,
                        ticket.TJSJ.ToString("yyyyMMddHHmmss"), out msgInfo);
                    if (!useERPOk)
                    {
                        if (ticket.Jylx == 0)
                        {
                            // When the stock lock fails, the KABED lock is released. The release
                            // writes to a separate msgInfo1, so the caller still gets the
                            // stock-lock message.
                            bool unuseKaok = TaxOrderProc.UnLockKABED(ticket,
                                ticket.VellavanNo, CH_Status.SUCCESS, out var msgInfo1);
                            if (!unuseKaok)
                            {
                                return false;
                            }
                        }
                        return false;
                    }
                }
            }

            return true;

        }

        #endregion
    }
}
