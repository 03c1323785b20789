/*
 * Applies cashier-entered front discounts and CRM discount coupons to a stored order, and looks up
 * goods by barcode together with a sellable quantity. Both discount methods follow the same path.
 * They load the order and reject statuses 1, 3 and 4, then load the till configuration and the
 * order lines, and write per-line discount fields onto the Goods objects. When the ZTCX app
 * setting is Y they re-run member and promotion pricing, and finally they save the order in one
 * POS transaction with its status set to OrderZT.XZ. The front discount also checks each line and
 * the call's total against the glkData limits, and every method reports failure through a false
 * return and the msgInfo out parameter.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using BaseService.Common;
using CommonService;
using CommonService.PubData;
using CommonService.Utils;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using CrmService.Data;
using CrmService.Query;
using DataProvider;
using GoodsService.Bussiness;
using OrderService.Data;
using static OrderService.Data.OrderCommReqAndRes;
using PlatformService.Data;
using static PlatformService.Data.PlatformDiscountData;
using PromotionService.Proc;
using PromotionService.Proc.VipDiscount.Proc;

namespace OrderService.Order
{
    public partial class OrderProc
    {
        /// <summary>
        /// 无线收银前台折扣
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool OrderFrontDiscount(P_OrderFrontDiscount paramInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            // storeCode must parse as an integer, or Int32.Parse throws before any check runs.
            // When the order is missing, the lookup's own msgInfo is replaced by the fixed
            // not-found message.
            TicketInfo order = OrderDB.GetOrderInfo(Int32.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo, "", paramInfo.ddly, 0,"","");
            if (order == null)
            {
                msgInfo = ErrorMsg.E2001("未找到此订单");
                return false;
            }

            // Statuses 1, 3 and 4 are rejected, each with its own message; every other status
            // value passes on to discounting.
            if (order.Status == 1)
            {
                msgInfo = ErrorMsg.E2001("此订单已完成，不允许前台折扣！");
                return false;
            }

            if (order.Status == 3)
            {
                msgInfo = ErrorMsg.E2001("此订单已付过款，不允许前台折扣！");
                return false;
            }

            if (order.Status == 4)
            {
                msgInfo = ErrorMsg.E2001("此订单已取消，不允许前台折扣！");
                return false;
            }

            // The till configuration is needed later because vellavan.ztcxms is passed to promotion
            // pricing; without it the order cannot be re-priced.
            VELLAVAN vellavan;
            VELLAVANProc.GetVELLAVANInfo(order.VellavanNo,order.StoreCode, out vellavan, out msgInfo,0);
            if (vellavan == null)
            {
                msgInfo = ErrorMsg.E2001("未找到此订单款台配置");
                return false;
            }

            // The lines are loaded apart from the header into order.GoodsList. The whole order
            // object, these Goods instances included, is what UpDateOrderAndOrderItem receives at
            // the end, so the fields set below are the ones handed to the save.
            order.GoodsList = OrderDB.GetOrderGoodsList(Int32.Parse(paramInfo.storeCode), paramInfo.orderNo,
                out msgInfo, 0, 1);
            // An order without lines is rejected before any discount arithmetic runs.
            if (order.GoodsList.Count <= 0)
            {
                msgInfo = ErrorMsg.E2001("订单无商品");
                return false;
            }
            //会员信息
            if (VELLAVANProc.GetProjectCode(order.VellavanNo) == ProjectCode.SZSL.ToString())
            {
                // For the SZSL project the member is read with the store code and order number
                // stored on the order; other projects use the values from the request. The result
                // lands on order.Vip, which the VIP and promotion pricing calls below receive.
                order.Vip = OrderDB.GetOrderMember(int.Parse(order.StoreCode), order.OrderNo, 0);
            }
            else
            {
                order.Vip = OrderDB.GetOrderMember(Int32.Parse(paramInfo.storeCode), paramInfo.orderNo, 0);
            }

            // Sums the front discount granted by this call, for the ZKXE_DB and ZKXE_LJ checks at
            // the end. Whole-order rate mode adds each line's amount, amount mode takes the
            // entered amount, and single-line mode adds the matched line's two front-discount
            // fields.
            int needDiscount = 0;//累计此次折扣

            // When GetOrderGLK returns null, every per-line rule check and both total-limit checks
            // below are skipped. The lookup's message is discarded.
            var glkData=OrderDB.GetOrderGLK(int.Parse(order.StoreCode),order.VellavanNo,order.OrderNo,out _);
            int discountTemp = -1;
            // discount is parsed as a double in every mode, so it must be numeric even when it is
            // a money amount, or Double.Parse throws. In rate mode it is a rate on a scale of 10:
            // 8.5 leaves a discount of 1 − 0.85 = 15% of Price × SaleCount.
            double dbljsRebate = Double.Parse(paramInfo.discount);
            // An empty goodsGuid discounts the whole order; otherwise only lines whose GoodsGuid
            // matches are discounted, in the branch further down.
            if (string.IsNullOrEmpty(paramInfo.goodsGuid))
            {
                // discountType "0" applies the rate to each line on its own; any other value
                // treats discount as one money amount that is split across the lines.
                if (paramInfo.discountType == "0")
                {
                    foreach (Goods g in order.GoodsList)
                    {
                        // Example: Price 1000, SaleCount 2 and discount 8.5 give 2000 × 0.15 =
                        // 300. The amount is based on list price times quantity, but it is then
                        // bounded by the line's SaleMoney.
                        discountTemp= CommonUtils.RoundMoney(g.Price * g.SaleCount * (1 - dbljsRebate * 0.1));
                        // Magnitudes are compared, so negative quantities or amounts are bounded
                        // the same way. A single line over its SaleMoney aborts the whole call
                        // before anything is saved.
                        if (Math.Abs(discountTemp) <= Math.Abs(g.SaleMoney))
                        {
                            g.ClearDiscount(true);
                            // specialDiscountType "1" stores the amount in FrontDiscount_TS with
                            // type ZT_FrontDiscount_NewToOld. Any other value, including null or
                            // empty, uses FrontDiscount with type FrontDiscount, and
                            // FrontDiscount_TS is not assigned here.
                            if (!string.IsNullOrEmpty(paramInfo.specialDiscountType) &&
                                paramInfo.specialDiscountType == "1")
                            {
                                g.FrontDiscount_TS = discountTemp;
                                g.DiscountType = (int) OrderJDLX.ZT_FrontDiscount_NewToOld;
                            }
                            else
                            {
                                g.FrontDiscount = discountTemp;
                                g.DiscountType = (int)OrderJDLX.FrontDiscount;
                            }

                            bool IsFind =false;
                            // Per-line limit check: the first rule in GLKZKLList that matches this
                            // line and has a positive ZKL sets the line's cap. A non-null glkData
                            // with a null or empty list rejects the whole call.
                            if (glkData!= null)
                            {
                                if (glkData.GLKZKLList != null && glkData.GLKZKLList.Count > 0)
                                {
                                    foreach (GLKData_ZKL zkl in glkData.GLKZKLList)
                                    {
                                        // A rule filters only on the fields it sets. A positive
                                        // HTH must equal the line's HTH, and a non-empty SPFL or
                                        // BMDM must be a prefix of ClassType or DeptCode.
                                        // ClassType and DeptCode must be at least as long as the
                                        // rule's code, or Substring throws.
                                        if (zkl.HTH > 0)
                                        {
                                            if (zkl.HTH != g.HTH)
                                                continue;
                                        }
                                        if (!string.IsNullOrEmpty(zkl.SPFL))
                                        {
                                            if (zkl.SPFL != g.ClassType.Substring(0, zkl.SPFL.Length))
                                                continue;
                                        }
                                        if (!string.IsNullOrEmpty(zkl.BMDM))
                                        {
                                            if (zkl.BMDM != g.DeptCode.Substring(0, zkl.BMDM.Length))
                                                continue;
                                        }
                                        // A matching rule whose ZKL is zero or less does not count
                                        // as found, and the search moves on to the later rules.
                                        if (zkl.ZKL > 0)
                                        {
                                            IsFind = true;
                                            // The cap is (100 − ZKL)% of SaleMoney, with 0.5 added
                                            // before the int cast. Example: ZKL 90 and SaleMoney
                                            // 2000 give 10 × 0.01 × 2000 + 0.5, cast to 200, so
                                            // the 300 from a rate of 8.5 above is rejected.
                                            var xe = (int) (((100 - zkl.ZKL) * 0.01 * g.SaleMoney) + 0.5);
                                            if (!string.IsNullOrEmpty(paramInfo.specialDiscountType) &&
                                                paramInfo.specialDiscountType == "1")
                                            {
                                                // Only the field written above is compared,
                                                // following the same specialDiscountType choice.
                                                if (xe < g.FrontDiscount_TS)
                                                {
                                                    msgInfo = ErrorMsg.E2001("折扣金额超过管理卡单品的限额！");
                                                    return false;
                                                }
                                            }
                                            else
                                            {
                                                 if (xe < g.FrontDiscount)
                                                {
                                                    msgInfo = ErrorMsg.E2001("折扣金额超过管理卡单品的限额！");
                                                    return false;
                                                }
                                            }
                                           
                                            // The first qualifying rule ends the search; later
                                            // rules are not consulted for this line.
                                            break;
                                        }
                                    }

                                    // If no rule applies to a line, the whole call fails, even
                                    // when other lines matched.
                                    if (IsFind == false)
                                    {
                                        msgInfo = ErrorMsg.E2001("此管理卡定义的权限不适用于此订单！");
                                        return false;
                                    }


                                }
                                else
                                {
                                    msgInfo = ErrorMsg.E2001("此管理卡单品的限额未定义！");
                                    return false;
                                }
                            }


                            needDiscount += discountTemp;
                        }
                        else
                        {
                            msgInfo = ErrorMsg.E2001("前台折扣不能大于商品销售金额");
                            return false;
                        }
                    }
                }
                else
                {
                    // Amount mode bounds the entered amount by magnitude against the order's
                    // TotalMoney, not against any single line.
                    if (Math.Abs(CommonUtils.StringToMoney(paramInfo.discount) ) >  Math.Abs(order.TotalMoney))
                    {
                        msgInfo = ErrorMsg.E2001("前台折扣不能大于商品销售金额");
                        return false;
                    }

                    //计算行折扣
                    var lyDiscount = CommonUtils.StringToMoney(paramInfo.discount);//前台折扣金额
                    // The full entered amount counts toward the limits, however it is split.
                    needDiscount = lyDiscount;
                    int allocatedDiscount = 0;
                    // Every line except the last gets a share proportional to SaleMoney /
                    // TotalMoney, and the last gets the remainder. This makes the shares add up to
                    // exactly the entered amount despite rounding. Example: 100 over lines of 300
                    // and 700 with TotalMoney 1000 gives 30, then 100 − 30 = 70.
                    for (int i = 0; i <= order.GoodsList.Count - 1; i++)
                    {
                        var g = order.GoodsList[i];
                        g.ClearDiscount(true);
                        if (i == order.GoodsList.Count - 1)
                        {
                            if ((!string.IsNullOrEmpty(paramInfo.specialDiscountType) &&
                                 paramInfo.specialDiscountType == "1"))
                            {
                                g.FrontDiscount_TS = lyDiscount - allocatedDiscount;
                                g.DiscountType = (int)OrderJDLX.ZT_FrontDiscount_NewToOld;
                            }
                            else
                            {
                                g.FrontDiscount = lyDiscount - allocatedDiscount;
                                g.DiscountType = (int)OrderJDLX.FrontDiscount;
                            }
                        }
                        else
                        {
                            // The ratio is computed in float before RoundMoney. Any rounding drift
                            // from it ends up in the last line's remainder.
                            var bl = ((float) (g.SaleMoney)) / ((float) (order.TotalMoney));
                            if (!string.IsNullOrEmpty(paramInfo.specialDiscountType) &&
                                paramInfo.specialDiscountType == "1")
                            {
                                g.FrontDiscount_TS = CommonUtils.RoundMoney(bl * lyDiscount);
                                g.DiscountType = (int)OrderJDLX.ZT_FrontDiscount_NewToOld;
                                allocatedDiscount += g.FrontDiscount_TS;
                            }
                            else
                            {
                                g.FrontDiscount = CommonUtils.RoundMoney(bl * lyDiscount);
                                g.DiscountType = (int)OrderJDLX.FrontDiscount;
                                allocatedDiscount += g.FrontDiscount;
                            }
                        }

                        #region 管理卡折扣

                        // This is the same first-match rule search as in rate mode, applied to
                        // each line's share; the share is compared with the cap from that line's
                        // SaleMoney.
                        bool IsFind =false;
                        if (glkData!= null)
                        {
                            if (glkData.GLKZKLList != null && glkData.GLKZKLList.Count > 0)
                            {
                                foreach (GLKData_ZKL zkl in glkData.GLKZKLList)
                                {
                                    if (zkl.HTH > 0)
                                    {
                                        if (zkl.HTH != g.HTH)
                                            continue;
                                    }
                                    if (!string.IsNullOrEmpty(zkl.SPFL))
                                    {
                                        if (zkl.SPFL != g.ClassType.Substring(0, zkl.SPFL.Length))
                                            continue;
                                    }
                                    if (!string.IsNullOrEmpty(zkl.BMDM))
                                    {
                                        if (zkl.BMDM != g.DeptCode.Substring(0, zkl.BMDM.Length))
                                            continue;
                                    }
                                    if (zkl.ZKL > 0)
                                    {
                                        IsFind = true;
                                        var xe = (int) (((100 - zkl.ZKL) * 0.01 * g.SaleMoney) + 0.5);
                                        if (!string.IsNullOrEmpty(paramInfo.specialDiscountType) &&
                                            paramInfo.specialDiscountType == "1")
                                        {
                                            if (xe < g.FrontDiscount_TS)
                                            {
                                                msgInfo = ErrorMsg.E2001("折扣金额超过管理卡单品的限额！");
                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            if (xe < g.FrontDiscount)
                                            {
                                                msgInfo = ErrorMsg.E2001("折扣金额超过管理卡单品的限额！");
                                                return false;
                                            }
                                        }


                                        break;
                                    }
                                }

                                if (IsFind == false)
                                {
                                    msgInfo = ErrorMsg.E2001("此管理卡定义的权限不适用于此订单！");
                                    return false;
                                }
                            }
                            else
                            {
                                msgInfo = ErrorMsg.E2001("此管理卡单品的限额未定义！");
                                return false;
                            }
                        }

                        #endregion
                    }
                }

                // ZTCX = Y, in any letter case, re-prices the whole order after the front discount
                // is set. With any other value, or no setting, only the front-discount fields
                // change.
                string ztcx = ConfigurationManager.AppSettings["ZTCX"];
                if (!string.IsNullOrEmpty(ztcx) && ztcx.ToUpper() == "Y")
                {
                    List<TicketPayItem> ticketPayItem = new List<TicketPayItem>();
                    //计算排序规则
                    string sortRule = "0";
                    // Orders whose OrderFunction is YD are priced with sort rule "1"; all others
                    // use "0".
                    if (order.OrderFunction == (int) OrderGNType.YD)
                        sortRule = "1";

                    // When SelfVIPZKandCXZT is Y, member pricing runs before promotions. Each
                    // line's MemberDiscount becomes vipbill.DiscountOne times SaleCount through
                    // RoundMoney; for example, 12 × 3 gives 36.
                    string ZKCXZT = System.Configuration.ConfigurationManager.AppSettings["SelfVIPZKandCXZT"];
                    if ((!string.IsNullOrEmpty(ZKCXZT)) && ZKCXZT.ToUpper() == "Y")
                    {
                        ProcessVipProc.ProcessVip(Int32.Parse(order.StoreCode), order.VellavanNo, order.Vip, order.GoodsList);
                        foreach (Goods g in order.GoodsList)
                        {
                            g.MemberDiscount =
                                CommonUtils.RoundMoney(g.vipbill.DiscountOne * g.SaleCount);
                        }
                    }

                    //计算折扣
                    List<CXYSD_JZRQItem> cxysd_zjrqList = null;
                    List<CXYSDExtInfo> cxysdExtInfoList = null;
                    bool IsHaveJFCX = false;
                    List<GoodBuyInfo> goodBuyInfoList = null;
                    List<CxReqGoodGift> cxReqGoodGiftList = null;
                    string returnMsg = null;
                    // ProcessDiscount works on the same Goods objects that now carry the front
                    // discount, and uses the till's ztcxms from the configuration loaded above.
                    PlatformDiscountProc.ProcessDiscount(Int32.Parse(paramInfo.storeCode), paramInfo.orderNo, sortRule,
                        order.GoodsList, ticketPayItem, order.Vip, vellavan.ztcxms, ref cxysd_zjrqList, ref cxysdExtInfoList,
                        ref IsHaveJFCX, ref goodBuyInfoList, ref cxReqGoodGiftList, ref returnMsg,
                        order.TourGuideCard_CXDDH);
                    // A non-empty returnMsg is passed back as tips in a new MsgInfo. It does not
                    // stop the call, which still goes on to the checks and the save.
                    if (!string.IsNullOrEmpty(returnMsg))
                    {
                        msgInfo = new MsgInfo();
                        msgInfo.tips = returnMsg;
                    }
                }
            }
            else
            {
                // Single-line mode: every line whose GoodsGuid equals the request's is discounted.
                // If none matches, no line changes, needDiscount stays 0 and the order is still
                // saved.
                foreach (Goods g in order.GoodsList)
                {
                    if (paramInfo.goodsGuid == g.GoodsGuid)
                    {
                        g.ClearDiscount(true);
                        // Here discountType "0" is the same rate on a scale of 10. Any other value
                        // reads discount as a money amount through StringToMoney, bounded by this
                        // line's SaleMoney.
                        if (paramInfo.discountType == "0")
                            discountTemp = CommonUtils.RoundMoney(g.Price*g.SaleCount*(1 - dbljsRebate*0.1));
                        else
                            discountTemp = CommonUtils.StringToMoney(paramInfo.discount);

                        if (Math.Abs(discountTemp) <= Math.Abs(g.SaleMoney))
                        {
                            if (!string.IsNullOrEmpty(paramInfo.specialDiscountType) &&
                                paramInfo.specialDiscountType == "1")
                            {
                                g.FrontDiscount_TS = discountTemp;
                                g.DiscountType = (int) OrderJDLX.ZT_FrontDiscount_NewToOld;
                            }
                            else
                            {
                                g.FrontDiscount = discountTemp;
                                g.DiscountType = (int)OrderJDLX.FrontDiscount;
                            }
                        }
                        else
                        {
                            msgInfo = ErrorMsg.E2001("前台折扣不能大于商品销售金额");
                            return false;
                        }


                        // The limit check mirrors the whole-order modes, but its failure message
                        // names the goods rather than the order.
                        bool IsFind =false;
                        if (glkData!= null)
                        {
                            if (glkData.GLKZKLList != null && glkData.GLKZKLList.Count > 0)
                            {
                                foreach (GLKData_ZKL zkl in glkData.GLKZKLList)
                                {
                                    if (zkl.HTH > 0)
                                    {
                                        if (zkl.HTH != g.HTH)
                                            continue;
                                    }
                                    if (!string.IsNullOrEmpty(zkl.SPFL))
                                    {
                                        if (zkl.SPFL != g.ClassType.Substring(0, zkl.SPFL.Length))
                                            continue;
                                    }
                                    if (!string.IsNullOrEmpty(zkl.BMDM))
                                    {
                                        if (zkl.BMDM != g.DeptCode.Substring(0, zkl.BMDM.Length))
                                            continue;
                                    }
                                    if (zkl.ZKL > 0)
                                    {
                                        IsFind = true;
                                        var xe = (int) (((100 - zkl.ZKL) * 0.01 * g.SaleMoney) + 0.5);
                                        if (!string.IsNullOrEmpty(paramInfo.specialDiscountType) &&
                                            paramInfo.specialDiscountType == "1")
                                        {
                                            if (xe < g.FrontDiscount_TS)
                                            {
                                                msgInfo = ErrorMsg.E2001("折扣金额超过管理卡单品的限额！");
                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            if (xe < g.FrontDiscount)
                                            {
                                                msgInfo = ErrorMsg.E2001("折扣金额超过管理卡单品的限额！");
                                                return false;
                                            }
                                        }

                                        break;
                                    }
                                }

                                if (IsFind == false)
                                {
                                    msgInfo = ErrorMsg.E2001("此管理卡定义的权限不适用于此商品！");
                                    return false;
                                }
                            }
                            else
                            {
                                msgInfo = ErrorMsg.E2001("此管理卡单品的限额未定义！");
                                return false;
                            }
                        }


                        // Repricing runs inside the loop, once for each matched line, and it
                        // covers the entire GoodsList, not only the discounted line.
                        string ztcx = ConfigurationManager.AppSettings["ZTCX"];
                        if (!string.IsNullOrEmpty(ztcx) && ztcx.ToUpper() == "Y")
                        {
                            //计算排序规则
                            List<TicketPayItem> ticketPayItem = new List<TicketPayItem>();
                            //计算排序规则
                            string sortRule = "0";
                            if (order.OrderFunction == (int) OrderGNType.YD)
                                sortRule = "1";

                            string ZKCXZT = System.Configuration.ConfigurationManager.AppSettings["SelfVIPZKandCXZT"];
                            if ((!string.IsNullOrEmpty(ZKCXZT)) && ZKCXZT.ToUpper() == "Y")
                            {
                                ProcessVipProc.ProcessVip(Int32.Parse(order.StoreCode), order.VellavanNo, order.Vip,
                                    order.GoodsList);
                                foreach (Goods gg in order.GoodsList)
                                {
                                    gg.MemberDiscount =
                                        CommonUtils.RoundMoney(gg.vipbill.DiscountOne*gg.SaleCount);
                                }
                            }

                            //计算折扣
                            List<CXYSD_JZRQItem> cxysd_zjrqList = null;
                            List<CXYSDExtInfo> cxysdExtInfoList = null;
                            bool IsHaveJFCX = false;
                            List<GoodBuyInfo> goodBuyInfoList = null;
                            List<CxReqGoodGift> cxReqGoodGiftList = null;
                            string returnMsg = null;
                            PlatformDiscountProc.ProcessDiscount(Int32.Parse(paramInfo.storeCode), paramInfo.orderNo,
                                sortRule, order.GoodsList, ticketPayItem, order.Vip, vellavan.ztcxms, ref cxysd_zjrqList,
                                ref cxysdExtInfoList, ref IsHaveJFCX, ref goodBuyInfoList, ref cxReqGoodGiftList, ref returnMsg,
                                order.TourGuideCard_CXDDH);
                            if (!string.IsNullOrEmpty(returnMsg))
                            {
                                msgInfo = new MsgInfo();
                                msgInfo.tips = returnMsg;
                            }
                        }
                    }

                    // Only the matched line counts toward the card limits, with either its
                    // normal or its special-type front discount.
                    if (paramInfo.goodsGuid == g.GoodsGuid)
                        needDiscount += g.FrontDiscount + g.FrontDiscount_TS;
                }
            }
            if (VELLAVANProc.GetProjectCode(order.VellavanNo) == ProjectCode.SZSL.ToString()
                || VELLAVANProc.GetProjectCode(order.VellavanNo) == ProjectCode.GALLEVIA.ToString())
            {
                // For the SZSL and GALLEVIA projects, ProcessVipProc_SZSL runs over all lines
                // after the front discount in all three modes, independent of the ZTCX setting.
                ProcessVipProc_SZSL.ProcessVip(Int32.Parse(order.StoreCode), order.VellavanNo, order.Vip, order.GoodsList);
            }



            foreach (Goods g in order.GoodsList)
            {
                if (order.Jylx == (int) OrderJYLX.YD)
                {
                    // Only orders whose Jylx is YD are checked. The net unit price is (SaleMoney −
                    // Discount) / SaleCount. Example: SaleMoney 2000, Discount 300 and SaleCount 2
                    // give 850, which fails against a MinPrice of 900 and rejects the whole call.
                    var price = (g.SaleMoney - g.Discount)/g.SaleCount;
                    //业代订单如果商品价格低于最低售价,则不允许订单保存
                    if (price < g.MinPrice)
                    {
                        msgInfo = ErrorMsg.E2001("商品" + g.Name + "的价格" + CommonUtils.MoneyToString((int)price) + "低于最低售价" +
                                                 CommonUtils.MoneyToString(g.MinPrice));
                        return false;
                    }
                    //判断商品最大折扣率和最小折扣率
                    if (VELLAVANProc.GetProjectCode(order.VellavanNo) == ProjectCode.GALLEVIA.ToString())
                    {
                        // CheckGoodsMaxZKLAndMinZKL receives the whole GoodsList and the request's
                        // goodsGuid, and it is called once for every line this loop visits.
                        if (!OrderProc_GALLEVIA.CheckGoodsMaxZKLAndMinZKL(order.StoreCode, order.OrderNo, order.GoodsList,out msgInfo, paramInfo.goodsGuid))
                        {
                            return false;
                        }
                    }
                }
            }

            // The totals are checked only after every line has passed. ZKXE_DB caps this call's
            // needDiscount, and ZKXE_LJ caps LJZKJE plus needDiscount. Example: ZKXE_LJ 5000,
            // LJZKJE 4800 and needDiscount 300 give 5100, which is rejected.
            if (glkData != null)
            {
                if (glkData.ZKXE_DB < needDiscount)
                {
                    msgInfo = ErrorMsg.E2001("折扣金额超过管理卡单笔限额！");
                    return false;
                }

                if (glkData.ZKXE_LJ < glkData.LJZKJE + needDiscount)
                {
                    msgInfo = ErrorMsg.E2001("折扣金额超过管理卡累计限额！");
                    return false;
                }
            }

            // The header and lines are written in one transaction, and the status is set to
            // OrderZT.XZ just before the write. A false result or any exception rolls back. An
            // exception is logged and reported only as false, so msgInfo keeps whatever was last
            // assigned.
            IDataProvider posProvider = DbHelper.PosProvider();
            try
            {
                DbHelper.BeginTransaction(posProvider);
                order.Status = (int) OrderZT.XZ;
                if (!OrderDB.UpDateOrderAndOrderItem(posProvider, order, out msgInfo, false))
                {
                    DbHelper.RollBackTransaction(posProvider);
                    return false;
                }
                DbHelper.CommitTransaction(posProvider);
            }
            catch (Exception ex)
            {
                DbHelper.RollBackTransaction(posProvider);
                LogHelper.Error("OrderFrontDiscount", ex);
                return false;
            }

            return true;

        }

        /// <summary>
        /// 根据条码查找商品信息
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="goods"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool QueryGoodsInfo(P_QueryGoods paramInfo, out Goods goods, out MsgInfo msgInfo)
        {
            msgInfo = null;
            goods = null;
            // The lookup always passes OrderJYLX.YD and the request's till number sktno. A null
            // result returns false with whatever msgInfo GoodsProc set.
            goods = GoodsProc.GetGoodsInfo(Int32.Parse(paramInfo.storeCode), OrderJYLX.YD, paramInfo.barcode, "",paramInfo.sktno, out msgInfo);
            if (goods == null)
                return false;

            // The msgInfo from QuerySPFLName is not checked, and later calls may replace it.
            GoodsProc.QuerySPFLName(Int32.Parse(paramInfo.storeCode), goods, out msgInfo);
            //根据输入barCode赋值给Goods_InputCode
            goods.InputCode = paramInfo.barcode;
            // Only goods that are not Packaged must pass CheckGoodsBM against the request's deptId
            // and shopId.
            if (!(goods.Packaged))
            {
                if (!GoodsProc.CheckGoodsBM(goods, paramInfo.deptId, paramInfo.shopId, out msgInfo))
                {
                    return false;
                }
            }
            //前台查询时，不控制负库存的商品直接返回最大库存数
            if (goods.CtrlNegSell > 0)
            {
                // Goods with CtrlNegSell above zero report the fixed string 99999 instead of a
                // computed count.
                goods.CanSaleCount = "99999";
            }
            else
            {
                var configInfo = ConfigProc.GetConfigData(paramInfo.storeCode, out msgInfo);
                // KCKZFS picks the stock source. 2 asks the ERP by code, department code and
                // barcode, and 0 leaves CanSaleCount as GetGoodsInfo returned it. Any other value
                // uses the local count from Id, DeptId and the two negative-sale fields.
                if (configInfo.KCKZFS == 0 || configInfo.KCKZFS == 2)
                {
                    if (configInfo.KCKZFS == 2)
                    {
                        goods.CanSaleCount =
                            GoodsProc.CheckGoodsCanSaleCount_ERP(goods.Code, goods.DeptCode, goods.BarCode)
                                .ToString();
                    }
                }
                else
                {
                    goods.CanSaleCount =
                        GoodsProc.GetGoodsCanSaleCount(goods.Id, goods.DeptId, goods.CtrlNegSell, goods.NegSell)
                            .ToString();
                }
            }
            
            return true;
        }

        /// <summary>
        /// 订单优惠卷折扣
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="discountCouponRes"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool OrderDiscountCoupon(P_OrderDiscountCouponDiscount paramInfo, out DiscountCoupon discountCouponRes, out MsgInfo msgInfo)
        {
            // Applies or removes a CRM discount coupon, re-prices the order and saves it. As for
            // the cashier discount, completed, paid and cancelled orders are blocked.
            msgInfo = null;
            discountCouponRes = null;
            TicketInfo order = null;

            // The order and its lines are read with −1 in the position where OrderFrontDiscount
            // passes 0; the status rules are the same.
            order = OrderDB.GetOrderInfo(Int32.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo, "", paramInfo.ddly, -1,"","");
            if (order == null)
            {
                msgInfo = ErrorMsg.E2001("未找到此订单");
                return false;
            }
            if (order.Status == 1)
            {
                msgInfo = ErrorMsg.E2001("此订单已完成，不允许折扣券折扣！");
                return false;
            }
            if (order.Status == 3)
            {
                msgInfo = ErrorMsg.E2001("此订单已付过款，不允许折扣券折扣！");
                return false;
            }
            if (order.Status == 4)
            {
                msgInfo = ErrorMsg.E2001("此订单已取消，不允许折扣券折扣！");
                return false;
            }
            VELLAVAN vellavan;
            if(string.IsNullOrEmpty(paramInfo.sktno))
            {
                // The request's sktno is overwritten with the order's till number, so the till
                // lookup and the CRM request below both use it.
                paramInfo.sktno =order.VellavanNo;
            }
            VELLAVANProc.GetVELLAVANInfo(paramInfo.sktno, paramInfo.storeCode, out vellavan, out msgInfo,0);
            if (vellavan == null)
            {
                msgInfo = ErrorMsg.E2001("未找到此订单款台配置");
                return false;
            }

            order.GoodsList = OrderDB.GetOrderGoodsList(Int32.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo, -1, 1);
            if (order.GoodsList.Count <= 0)
            {
                msgInfo = ErrorMsg.E2001("订单无商品，不允许使用折扣券");
                return false;
            }
            //查询前验证
            if (!paramInfo.cancelUseCoupon)
            {
                // Coupon validation runs only when applying a coupon. With cancelUseCoupon set,
                // discountCouponRes stays null and the call goes straight to resetting the lines.
                QueryDiscountCouponInfoReq req = new QueryDiscountCouponInfoReq();
                req.billArticleList = new List<RSaleBillArticle>();
                req.storeCode = paramInfo.storeCode;
                req.sktno = paramInfo.sktno;
                req.couponCode = paramInfo.couponCode;
                req.flag = paramInfo.flag;
                for (int i = 0; i < order.GoodsList.Count; i++)
                {
                    RSaleBillArticle bill = new RSaleBillArticle();
                    // Each line's CrmInx is set to its list position and sent as Inx. The inx
                    // values in the returned discountBillList are matched against CrmInx below.
                    order.GoodsList[i].CrmInx = i;
                    bill.Inx = order.GoodsList[i].CrmInx;
                    bill.Inx_Old = -1;
                    bill.DeptCode = order.GoodsList[i].DeptCode;
                    bill.ArticleCode = order.GoodsList[i].Code;
                    bill.ArticleId = order.GoodsList[i].Id;
                    bill.SaleNum = order.GoodsList[i].SaleCount;
                    req.billArticleList.Add(bill);
                }
                discountCouponRes = new DiscountCoupon();
                bool isResult = CrmQuery.GetDiscountCoupon(req, ref discountCouponRes, ref msgInfo);
                if (!isResult)
                {
                    return false;
                }
                // A successful CRM call is not enough: an empty couponCode, or a missing begin or
                // end date, also rejects the coupon.
                if (string.IsNullOrEmpty(discountCouponRes.couponCode))
                {
                    msgInfo = ErrorMsg.E2001("折扣券查询返回失败,券号无效！");
                    return false;
                }
                if (string.IsNullOrEmpty(discountCouponRes.beginDate) || string.IsNullOrEmpty(discountCouponRes.endDate))
                {
                    msgInfo = ErrorMsg.E2001("折扣券查询返回失败,券使用日期无效！");
                    return false;
                }
                // Convert.ToDateTime throws on an unparseable date. Only the date parts are
                // compared, so the coupon is usable on both its begin day and its end day.
                DateTime datetime1 = Convert.ToDateTime(discountCouponRes.beginDate);
                DateTime datetime2 = Convert.ToDateTime(discountCouponRes.endDate);
                if (DateTime.Compare(datetime1.Date, DateTime.Now.Date) > 0)
                {
                    msgInfo = ErrorMsg.E2001("未到开始使用日期！");
                    return false;
                }
                if (DateTime.Compare(datetime2.Date, DateTime.Now.Date) < 0)
                {
                    msgInfo = ErrorMsg.E2001("已失效！");
                    return false;
                }
            }
            //计算折扣金额
            foreach (Goods detailItem in order.GoodsList)
            {
                // Every line's coupon discount and bill list are reset first, so lines the coupon
                // no longer covers lose any earlier coupon discount. On cancel this reset is the
                // whole effect, because there is no result to apply.
                detailItem.DiscountCouponDiscount = 0;
                detailItem.DiscountCouponBillList.Clear();
                if (discountCouponRes != null && discountCouponRes.discountBillList != null && discountCouponRes.discountBillList.Count > 0)
                {
                    foreach (DiscountCouponBill_CRM item in discountCouponRes.discountBillList)
                    {
                        if (detailItem.CrmInx == item.inx)
                        {
                            // Only rates strictly between 0 and 1 discount a line; other rates
                            // leave it at zero. If several entries share an inx, each qualifying
                            // one is added to the bill list, and the last one sets
                            // DiscountCouponDiscount.
                            if (item.discountRate > 0 && item.discountRate < 1)
                            {
                                // Example: rate 0.88 on SaleMoney 1234 gives 0.12 × 1234 = 148.08,
                                // which is rounded by RoundMoney.
                                int discounttemp = CommonUtils.RoundMoney((1 - item.discountRate) * detailItem.SaleMoney);
                                // Integer division truncates toward zero. Precision 1 cuts to a
                                // multiple of 100 and precision 2 to a multiple of 10, so 148
                                // becomes 100 or 140; 0 or any other value keeps the amount
                                // unchanged.
                                switch (item.discountPrecision)
                                {
                                    case 0:
                                        break;
                                    case 1:
                                        discounttemp = (discounttemp / 100) * 100;
                                        break;
                                    case 2:
                                        discounttemp = (discounttemp / 10) * 10;
                                        break;
                                }
                                detailItem.DiscountCouponDiscount = CommonUtils.RoundMoney(discounttemp);
                                DiscountCouponBill bill = new DiscountCouponBill();
                                bill.couponCode = discountCouponRes.couponCode;
                                bill.couponId = discountCouponRes.couponId;
                                bill.inx = detailItem.CrmInx;
                                bill.discountRate = item.discountRate;
                                bill.discountBillId = item.discountBillId;
                                // The bill records the truncated amount, the same value given to
                                // DiscountCouponDiscount, along with the coupon id and the CRM
                                // bill id.
                                bill.discountMoney = discounttemp;
                                detailItem.DiscountCouponBillList.Add(bill);
                            }
                        }
                    }
                }

            }

            #region 会员折扣和促销处理
            // Repricing works as in OrderFrontDiscount. Coupons face no glkData limit check.
            string ztcx = ConfigurationManager.AppSettings["ZTCX"];
            if (!string.IsNullOrEmpty(ztcx) && ztcx.ToUpper() == "Y")
            {
                //计算排序规则
                List<TicketPayItem> ticketPayItem = new List<TicketPayItem>();
                //计算排序规则
                string sortRule = "0";
                if (order.OrderFunction == (int)OrderGNType.YD)
                    sortRule = "1";

                string ZKCXZT = System.Configuration.ConfigurationManager.AppSettings["SelfVIPZKandCXZT"];
                if ((!string.IsNullOrEmpty(ZKCXZT)) && ZKCXZT.ToUpper() == "Y")
                {
                    ProcessVipProc.ProcessVip(Int32.Parse(order.StoreCode), order.VellavanNo, order.Vip, order.GoodsList);
                    foreach (Goods g in order.GoodsList)
                    {
                        g.MemberDiscount =
                            CommonUtils.RoundMoney(g.vipbill.DiscountOne * g.SaleCount);
                    }
                }

                //计算折扣
                List<CXYSD_JZRQItem> cxysd_zjrqList = null;
                List<CXYSDExtInfo> cxysdExtInfoList = null;
                bool IsHaveJFCX = false;
                List<GoodBuyInfo> goodBuyInfoList = null;
                List<CxReqGoodGift> cxReqGoodGiftList = null;
                string returnMsg = null;
                PlatformDiscountProc.ProcessDiscount(Int32.Parse(paramInfo.storeCode), paramInfo.orderNo, sortRule,
                        order.GoodsList, ticketPayItem, order.Vip, vellavan.ztcxms, ref cxysd_zjrqList, ref cxysdExtInfoList,
                        ref IsHaveJFCX, ref goodBuyInfoList, ref cxReqGoodGiftList, ref returnMsg,
                        order.TourGuideCard_CXDDH);
                if (!string.IsNullOrEmpty(returnMsg))
                {
                    msgInfo = new MsgInfo();
                    msgInfo.tips = returnMsg;
                }
            }
            #endregion 会员折扣和促销处理结束

            //保存折扣券信息到订单中
            IDataProvider posProvider = DbHelper.PosProvider();
            // Saved as for the front discount: one transaction, status set to OrderZT.XZ, and a
            // rollback on false or exception. discountCouponRes stays filled even when the save
            // fails.
            try
            {
                DbHelper.BeginTransaction(posProvider);
                order.Status = (int)OrderZT.XZ;
                if (!OrderDB.UpDateOrderAndOrderItem(posProvider, order, out msgInfo, false))
                {
                    DbHelper.RollBackTransaction(posProvider);
                    return false;
                }
                DbHelper.CommitTransaction(posProvider);
            }
            catch (Exception ex)
            {
                DbHelper.RollBackTransaction(posProvider);
                LogHelper.Error("OrderDiscountCoupon", ex);
                return false;
            }
            return true;
        }
    }

}
