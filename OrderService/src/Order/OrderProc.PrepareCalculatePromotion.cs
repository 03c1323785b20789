/*
 * Prepares a single ticket before payment by running promotion and member-discount steps, then
 * validating the result. It first loads the counter configuration, which later steps need. Unless
 * the ticket is excluded, it runs either a local discount chain or the platform promotion service,
 * depending on the ZTCX app setting. In the platform path with selection flag 1, it can return
 * early with exchange and gift options for the client to choose from. It then spreads the price
 * difference for OrderFunction 1 sales and applies line discounts. Finally it checks minimum
 * price, MK discount-rate limits and tax.
 */
using CommonService;
using CommonService.PubData;
using CommonService.Utils;
using CommonService.Utils.Common;
using OrderService.Data;
using static OrderService.Data.OrderCommReqAndRes;
using PaymentLib;
using PlatformService.Data;
using PromotionService.Proc;
using PromotionService.Proc.BackDiscount;
using PromotionService.Proc.CountDiscount.Proc;
using PromotionService.Proc.MBDiscount;
using PromotionService.Proc.MBDiscount.Proc;
using PromotionService.Proc.VipDiscount.Proc;
using System;
using System.Collections.Generic;
using System.Configuration;

namespace OrderService.Order
{
    public partial class OrderProc
    {
        /// <summary>
        /// 单张机  销售预处理-促销调用
        /// </summary>
        public static bool PrepareCalculatePromotion(TicketInfo ticket,
            List<Goods> exchangeGoodInfoList, List<Goods> giftGoodsList,
            out MsgInfo msgInfo,
            out List<PreSaleDateItem> ysDateList,
            out List<R_PromationGoods> exchangeGoodsBillInfoList,
            out List<R_PromationGoods> giftGoodsBillList,
            Int32 cxspxzbj = 0, string transferDate = "", string ysdbh = "")
        {
            // Every out parameter is set first, so each early return leaves them defined. The
            // three lists stay null unless the platform path runs with selection flag 1 and the
            // service returns data.
            msgInfo = null;
            ysDateList = null;
            exchangeGoodsBillInfoList = null;
            giftGoodsBillList = null;

            CommonService.PubData.VELLAVAN vellavan;
            // The counter is looked up by the ticket's counter number and store code. A missing
            // counter must stop here, because later code reads its ztcxms and permit_freetax
            // fields without a null check.
            BaseService.Common.VELLAVANProc.GetVELLAVANInfo(ticket.VellavanNo, ticket.StoreCode, out vellavan, out msgInfo);
            if (vellavan == null) //说明 后台没有定义款台
            {
                // This overwrites whatever message the lookup placed in msgInfo.
                msgInfo = ErrorMsg.E2001("没有查到款台配置");
                return false;
            }

            // Logged with the order number appended, so the entry can be found per order.
            LogHelper.Info("PreparePaymoney" + ticket.OrderNo, "", "", "");

            {
                // This flag gates only the promotion block. The price spreading, ProcSL, the
                // minimum-price check, the MK check and the tax step below still run when it is
                // false.
                bool preProcess = true;
                //掌贝也不进行
                if (BaseService.Common.VELLAVANProc.GetProjectCode(ticket.VellavanNo, "105") == ProjectCode.ZB.ToString()
                    && ticket.Parm1 == "1")
                {
                    // The project code comes from the counter lookup with key "105". Only ZB
                    // counters whose ticket has Parm1 equal to "1" skip promotion here.
                    preProcess = false;
                }
                //赠品不需要促销
                if (ticket.OrderFunction == 1
                    || !string.IsNullOrEmpty(ticket.OldOrderNo) )
                {
                    // Promotion is also skipped when OrderFunction is 1 or when the ticket refers
                    // to an earlier order through OldOrderNo.
                    preProcess = false;
                }

                if (preProcess == true)
                {
                    string ztcx = System.Configuration.ConfigurationManager.AppSettings["ZTCX"];
                    // A missing setting, or any value other than Y in any letter case, selects the
                    // local discount chain. Only Y sends the ticket to the platform promotion
                    // service in the else branch.
                    if ((string.IsNullOrEmpty(ztcx) || ztcx.ToUpper() != "Y"))
                    {
                        //store,vellavan,cashier,member参数
                        if (BaseService.Common.VELLAVANProc.GetProjectCode(ticket.VellavanNo, "105") == ProjectCode.SZSL.ToString()
                            || BaseService.Common.VELLAVANProc.GetProjectCode(ticket.VellavanNo, "105") == ProjectCode.MK.ToString())//收银 没有批销 直接做会员
                        {
                            //先清掉会员折扣,不然会有累加
                            foreach (Goods good1 in ticket.GoodsList)
                            {
                                good1.ClearDiscount(false);
                            }

                            //收银会员折扣处理
                            ProcessVipProc_SZSL.ProcessVip(int.Parse(ticket.StoreCode)
                                , ticket.VellavanNo, ticket.Vip, ticket.GoodsList);

                            // SZSL counters stop after the member discount. MK counters also run
                            // the TMbJzD step on the same goods after their member discount.
                            if (BaseService.Common.VELLAVANProc.GetProjectCode(ticket.VellavanNo, "105") == ProjectCode.MK.ToString())
                            {
                                //美加优惠处理
                                List<TMbJzD> smllJzList = new List<TMbJzD>();
                                //美加净折扣信息
                                ProcessMBJZ.SetMbjzDefData(ticket.GoodsList, int.Parse(ticket.StoreCode), smllJzList);

                                // ProcessERP_MJ reads the list that SetMbjzDefData just filled, so
                                // the two calls must stay in this order.
                                ProcessMBJZ.ProcessERP_MJ(ticket.GoodsList, smllJzList);
                            }
                        }
                        else//也没有批销
                        {
                            //先清掉会员折扣,不然会有累加
                            foreach (Goods good1 in ticket.GoodsList)
                            {
                                good1.ClearDiscount(false);

                                // Each good is cleared and then given its back discount one at a
                                // time. This happens before the count discount, which works across
                                // the whole list.
                                BackDiscountProc.ProcessOneGoodsBackDiscount_GZ(int.Parse(ticket.StoreCode), good1, 0);
                            }

                            // The count discount runs after all back discounts are set, and before
                            // the member discount and the split step below.
                            CountDiscountProc.ProcessCountDiscount(ticket.GoodsList, int.Parse(ticket.StoreCode));

                            //统一会员折扣处理
                            ProcessVipProc.ProcessVip(int.Parse(ticket.StoreCode)
                                , ticket.VellavanNo, ticket.Vip, ticket.GoodsList);

                            //自动多货处理
                            foreach (Goods ggg in ticket.GoodsList.ToArray())
                            {
                                // Only a good where just part of the quantity qualified is split.
                                // For example, SaleCount 5 with DiscountCount 3 gives a clone of 2
                                // at full price, while the original keeps 3. The loop walks a
                                // ToArray snapshot, so appended clones are not visited again by
                                // this foreach.
                                if (ggg.DiscountCount > 0 && ggg.SaleCount != ggg.DiscountCount)
                                {
                                    Goods newGood = (Goods)ggg.Clone();
                                    newGood.SaleCount = ggg.SaleCount - ggg.DiscountCount;
                                    // For example, Price 1250 times SaleCount 2 gives SaleMoney
                                    // 2500. The value is cast to Int32, so amounts are kept as
                                    // whole units.
                                    newGood.SaleMoney = (Int32)(newGood.Price * newGood.SaleCount);
                                    ticket.GoodsList.Add(newGood);

                                    // The clone is already in the list, so resetting its discount
                                    // fields here affects that list entry. The clone then gets its
                                    // own ProcessDiscountByDiscount call on the remaining
                                    // quantity.
                                    newGood.Discount = 0;
                                    newGood.DiscountCount = 0;
                                    DiscountProc.ProcessDiscountByDiscount(int.Parse(ticket.StoreCode), newGood);//享受优待列表多货促销

                                    // The original is cut down to the discounted quantity, and its
                                    // SaleMoney is recomputed from Price.
                                    ggg.SaleCount = ggg.DiscountCount;
                                    ggg.SaleMoney = (Int32)(ggg.Price * ggg.SaleCount);
                                }
                                // This runs for every good, split or not, after any split has been
                                // made.
                                DiscountProc.ProcessDiscountByDiscount(int.Parse(ticket.StoreCode), ggg);//享受优待列表多货促销
                            }

                            //美加优惠处理
                            List<TMbJzD> mjjzList = new List<TMbJzD>();
                            //美加净折扣信息
                            ProcessMBJZ.SetMbjzDefData(ticket.GoodsList, int.Parse(ticket.StoreCode), mjjzList);

                            // This runs after the split, so clones added above are included in
                            // SetMbjzDefData and ProcessERP_MJ.
                            ProcessMBJZ.ProcessERP_MJ(ticket.GoodsList, mjjzList);
                        }
                    }
                    else
                    { 
                        {
                            //V5也走PlatFormDiscountProc结算
                            int sl = 0;
                            // Passed to the platform as a string flag. Only OrderFunction.Presale
                            // turns it to "1".
                            string isPreSale = "0";//0,下单；1预销
                            if (ticket.OrderFunction == (int)OrderFunction.Presale)
                            {
                                isPreSale = "1";
                            }
                            List<TicketPayItem> payItems = new List<TicketPayItem>();//可能有优惠券
                            // When the client sends its choices back, each chosen good's Cxdbh,
                            // Cxfaid and Cxfaxh are copied onto every ticket good with the same
                            // GoodsGuid. Chosen goods with no matching GoodsGuid are ignored.
                            if (cxspxzbj == 1)//如果促销商品选择标记=1，则服务器接收选择的促销
                            { 
                                bool changeGoodPromotion = false;
                                //需要传参数   需要加参看TicketInfo和TicketPayItem内容
                                if (exchangeGoodInfoList != null && exchangeGoodInfoList.Count > 0)
                                {
                                    changeGoodPromotion = true;
                                    foreach (Goods good1 in exchangeGoodInfoList)
                                    {
                                        foreach (Goods good2 in ticket.GoodsList)
                                        {
                                            if (good1.GoodsGuid == good2.GoodsGuid)
                                            {
                                                good2.Cxdbh = good1.Cxdbh;
                                                good2.Cxfaid = good1.Cxfaid;
                                                good2.Cxfaxh = good1.Cxfaxh;
                                            }
                                        }
                                    }
                                }

                                // Gift choices are matched by GoodsGuid the same way. Because this
                                // runs after the exchange loop, a good present in both lists ends
                                // up with the gift's promotion fields.
                                if (giftGoodsList != null && giftGoodsList.Count > 0)
                                {
                                    changeGoodPromotion = true;
                                    foreach (Goods good1 in giftGoodsList)
                                    {
                                        foreach (Goods good2 in ticket.GoodsList)
                                        {
                                            if (good1.GoodsGuid == good2.GoodsGuid)
                                            {
                                                good2.Cxdbh = good1.Cxdbh;
                                                good2.Cxfaid = good1.Cxfaid;
                                                good2.Cxfaxh = good1.Cxfaxh;
                                            }
                                        }
                                    }
                                }
                            }

                            sl = ticket.TotalMoney;
                            if (ticket.PayList != null)
                            {
                                foreach (TicketPayItem payItem in ticket.PayList)
                                {
                                    // Every payment not of type 16 is forwarded to ProcessDiscount
                                    // in payItems, where it may act as a coupon.
                                    if (payItem.PayType != 16)//排除现金券类型 16
                                    {
                                        sl -= payItem.PayAmount;
                                        payItems.Add(payItem);
                                    }
                                }
                            }

                            //增加该配置是让会员可以和促销进行展示
                            string selfvipzkandczxzt = System.Configuration.ConfigurationManager.AppSettings["SelfVIPZKandCXZT"];
                            // With SelfVIPZKandCXZT set to Y in any case, member discount runs
                            // before the platform call. Each good's MemberDiscount then becomes
                            // the rounded vipbill.DiscountOne times SaleCount, for example 150
                            // times 3 giving 450.
                            if (!string.IsNullOrEmpty(selfvipzkandczxzt) && selfvipzkandczxzt.ToUpper() == "Y")
                            {
                                ProcessVipProc.ProcessVip(int.Parse(ticket.StoreCode)
                               , ticket.VellavanNo, ticket.Vip, ticket.GoodsList);

                                //赋予优惠
                                foreach (Goods goods in ticket.GoodsList)
                                {
                                    goods.MemberDiscount = CommonUtils.RoundMoney(goods.vipbill.DiscountOne * goods.SaleCount);
                                }
                            }

                            List<PlatformService.Data.PlatformDiscountData.CXYSD_JZRQItem> preSaleDateInfoList = null;
                            List<PlatformService.Data.PlatformDiscountData.CXYSDExtInfo> preSaleExtInfoList = null;
                            bool isFdm = false;
                            List<PlatformService.Data.PlatformDiscountData.GoodBuyInfo> goodBuyInfoList = null;
                            List<PlatformService.Data.PlatformDiscountData.CxReqGoodGift> giftGoodInfoList = null;
                            // These ref values start empty and are filled by ProcessDiscount. Only
                            // the pre-sale date list, the buy-info list and the gift list are read
                            // afterward.
                            string batchCodeInfo = null;

                            //增加导购卡促销单号，仅在折扣时匹配卡导购单
                            //此处也传入了会员卡号，获取优惠信息时，会员走会员zszk配置处理
                            //     OTHER普通会员卡则用导购卡处理
                            PlatformDiscountProc.ProcessDiscount(int.Parse(ticket.StoreCode)
                                , ticket.OrderNo
                                , isPreSale
                                , ticket.GoodsList
                                , payItems //可能有优惠券
                                , ticket.Vip
                                , vellavan.ztcxms
                                , ref preSaleDateInfoList
                                , ref preSaleExtInfoList
                                , ref isFdm
                                , ref goodBuyInfoList
                                , ref giftGoodInfoList
                                , ref batchCodeInfo
                                , ticket.TourGuideCard_CXDDH,
                                0, ysdbh, true);

                            //V5 促销没有显示到商品上，不做考虑。BILLINFO会显示
                            //促销单进入预付款单
                            if (cxspxzbj == 1)//如果促销商品选择标记=1，则服务器接收选择的促销
                            {
                                // Platform results are mapped to the out lists only when the
                                // selection flag is 1. With flag 0 they are not returned to the
                                // caller.
                                if (preSaleDateInfoList != null && preSaleDateInfoList.Count > 0)
                                {
                                    // Each date entry becomes a PreSaleDateItem, with JLBH turned
                                    // into a string and JZRQ copied as is.
                                    ysDateList = new List<PreSaleDateItem>();
                                    foreach (var obj in preSaleDateInfoList)
                                    {
                                        PreSaleDateItem item = new PreSaleDateItem
                                        { jlbh = obj.JLBH.ToString(), jzrq = obj.JZRQ };
                                        ysDateList.Add(item);
                                    }
                                }

                                if (goodBuyInfoList != null && goodBuyInfoList.Count > 0)
                                {
                                    // One row is built for each scheme item of each good, so a
                                    // good with three CXFADEFITEMExtInfoList entries gives three
                                    // rows. Those rows repeat the good's id, department, shop,
                                    // promotion number, scheme id, per-order limit and promotion
                                    // price.
                                    exchangeGoodsBillInfoList = new List<R_PromationGoods>();
                                    foreach (var obj in goodBuyInfoList)
                                    {
                                        foreach (var objbill in obj.CXFADEFITEMExtInfoList)
                                        {
                                            R_PromationGoods item = new R_PromationGoods
                                            {
                                                id = obj.SP_ID.ToString(),
                                                deptId = obj.DEPTID.ToString(),
                                                shopId = obj.SHOPID.ToString(),
                                                cxdbh = obj.CXDBH.ToString(),
                                                cxfaid = obj.FAID.ToString(),
                                                cxfaxh = objbill.INDEX_ID.ToString(),  //赠品中存在类似赠送某某功能，因此赠品节点中出现如下节点，否则该节点不存在
                                                zkl = objbill.ZKL.ToString(),
                                                zkje = objbill.ZKJE.ToString(),
                                                maxSaleCount = objbill.XS_MAX.ToString(),
                                                maxSaleCountdb = obj.LIMIT_PERDC.ToString(),
                                                promotionPrice = CommonUtils.MoneyToString(obj.CXSJ)
                                            };
                                            exchangeGoodsBillInfoList.Add(item);
                                        }
                                    }
                                }

                                if (giftGoodInfoList != null && giftGoodInfoList.Count > 0)
                                {
                                    // One row is built per gift, with maxSaleCount fixed at "1".
                                    // CompensationAmount is divided by 100 using long integer
                                    // division, so 1999 becomes "19".
                                    giftGoodsBillList = new List<R_PromationGoods>();
                                    foreach (var obj in giftGoodInfoList)
                                    {
                                        R_PromationGoods item = new R_PromationGoods
                                        {
                                            id = obj.goodId.ToString(),
                                            deptId = obj.DEPTID.ToString(),
                                            shopId = obj.SHOPID.ToString(),
                                            cxdbh = obj.cxdbh.ToString(),
                                            maxSaleCount = "1",
                                            CompensationAmount = (obj.CompensationAmount / 100L).ToString()//分转元
                                        };
                                        giftGoodsBillList.Add(item);
                                    }
                                }

                                // 促销 存在 赠减 换购 需要返回选择
                                if ((exchangeGoodsBillInfoList != null && exchangeGoodsBillInfoList.Count > 0)
                                    || (giftGoodsBillList != null && giftGoodsBillList.Count > 0))
                                {
                                    // Returning true here ends the call before the
                                    // markdown-barcode check, the price spreading, ProcSL, the
                                    // price checks and the tax step. The caller is expected to
                                    // submit again with the choices, which then arrive through the
                                    // two selection lists.
                                    msgInfo = ErrorMsg.E0("有换购买赠,请选择完再次付款", "");
                                    return true;
                                }
                            }

                            //判断没有促销账的削价码是不能销售的。
                            foreach (Goods g in ticket.GoodsList)
                            {
                                // A good carrying a markdown barcode can be sold only if its
                                // DiscountBillList has an entry with DiscountType 23. This check
                                // runs only in the platform path.
                                if (!string.IsNullOrEmpty(g.Xj_Barcode))
                                {
                                    bool isExitSales = false;
                                    if (g.DiscountBillList != null && g.DiscountBillList.Count > 0)
                                    {
                                        foreach (GoodsDiscountBill goodsDiscountBill in g.DiscountBillList)
                                        {
                                            if (goodsDiscountBill.DiscountType == 23)
                                            {
                                                isExitSales = true;
                                                break;
                                            }
                                        }
                                    }

                                    if (isExitSales == false)
                                    {
                                        msgInfo = ErrorMsg.E2001("商品的削价码无效不允许销售！");
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //非赠品 门店价>销售价 处理成  门店价==销售价
            if (ticket.OrderFunction == 1 && ticket.Jylx == (Int32)enumJYLX.JYLX_XS)
            {
                // The gap between TotalMoney and SaleMoney is spread over the goods in proportion
                // to each good's SaleMoney share of TotalMoney. The last good takes the remainder,
                // so the parts add up to the gap. For example, with TotalMoney 1000, SaleMoney 900
                // and two goods of 600 and 400, the first gets 60 and the last gets 100 - 60 = 40.
                Int32 cj = 0;
                Int32 zjjs = ticket.TotalMoney - ticket.SaleMoney;
                for (Int32 i = 0; i <= ticket.GoodsList.Count - 1; i++)
                {
                    if (i == ticket.GoodsList.Count - 1)
                    {
                        ticket.GoodsList[i].FrontDiscount = zjjs - cj;
                        cj += zjjs;
                    }
                    else
                    {
                        float zb = (float)(ticket.GoodsList[i].SaleMoney) / ticket.TotalMoney;
                        ticket.GoodsList[i].FrontDiscount = CommonUtils.RoundMoney(zjjs * zb);
                        cj += ticket.GoodsList[i].FrontDiscount;
                    }
                }
            }

            //行折扣
            ProcSL(ticket);

            // The following checks apply to sale transactions only. ProcSL has already applied
            // line discounts just above.
            if (ticket.Jylx == (Int32)enumJYLX.JYLX_XS)
            {
                // 美加的赠品购买，价格可以为最低售价以下 分开处理
                if (BaseService.Common.VELLAVANProc.GetProjectCode(ticket.VellavanNo, "105") == ProjectCode.MK.ToString() && ticket.OrderFunction == 1)
                {
                    //直接跳出
                }
                else
                {
                    //验证最低售价
                    foreach (Goods g in ticket.GoodsList)
                    {
                        // This is the unit price after discount. For example, SaleMoney 1000,
                        // Discount 200 and SaleCount 4 give 200, which is then compared against
                        // MinPrice.
                        Double f = (g.SaleMoney - g.Discount) / g.SaleCount;
                        if (f < g.MinPrice)
                        {
                            // Both prices are formatted with MoneyToString. The computed price is
                            // cast to Int32 first.
                            msgInfo = ErrorMsg.E2001("商品" + g.Name + "的价格" + CommonUtils.MoneyToString((Int32)f) + "低于最低售价" + CommonUtils.MoneyToString(g.MinPrice));
                            return false;
                        }
                    }
                }

                if (BaseService.Common.VELLAVANProc.GetProjectCode(ticket.VellavanNo, "105") == ProjectCode.MK.ToString())
                {
                    // The MK discount-rate check runs for every MK sale, including OrderFunction 1
                    // tickets that skipped the minimum-price check above. On failure its msgInfo
                    // is returned as is.
                    if (!OrderProc_GALLEVIA.CheckGoodsMaxZKLAndMinZKL(ticket.StoreCode, ticket.OrderNo, ticket.GoodsList, out msgInfo, ""))
                    {
                        return false;
                    }
                }
            }

            string strTaxCode = "";
            // The tax step runs only when the counter has permit_freetax set to 1 and the ticket
            // is a sale.
            if (vellavan.permit_freetax == 1 && ticket.Jylx == (Int32)enumJYLX.JYLX_XS) //增加非退款且没有免税标识的单据
            {
                //税控
                if (!OrderProc.CalculateTaxALL(int.Parse(ticket.StoreCode)
                    , ticket.OrderNo, ticket.GoodsList, out msgInfo, out strTaxCode))
                {
                    // CalculateTaxALL supplies msgInfo for this failure.
                    return false;
                }
            }
            // On success, msgInfo holds whatever the last call that set it left there, such as the
            // counter lookup, the MK check or the tax step.
            return true;
        }
    }
}
