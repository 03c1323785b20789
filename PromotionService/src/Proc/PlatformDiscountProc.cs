/*
 * Sends the order to the platform promotion engine and writes the returned per-line promotion
 * discounts back onto the goods. The request holds every line, tagged with its index in goodsList,
 * plus the payments and the member's card and groups. When a response arrives, each line's
 * BackDiscount is cleared and then filled again from the details that the engine returns for that
 * index. The ref output lists are replaced only when the response contains them; otherwise the
 * caller's values stay. A null response puts the error text in msg and leaves the goods untouched.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CommonService;
using CommonService.CrmData;
using CommonService.PubData;
using PlatformService.Proc;
using static PlatformService.Data.PlatformDiscountData;

namespace PromotionService.Proc
{
    /// <summary>
    /// 平台（中台）促销：把订单商品、付款、会员送到中台促销引擎计算（PlatformProc.PlatformProcDiscount），
    /// 再把返回的商品优惠明细记到商品的促销优惠上。金额单位：分。
    /// </summary>
    public class PlatformDiscountProc
    {
        /// <summary>
        /// 计算平台促销。
        /// ysbj：预售办结标记（"0" 未办结）；ztcxms：款台的整体促销模式；
        /// jzrqList/extInfoList/goodBuyList/giftList 为引擎返回的预售交货日期、预售促销、加购换购、赠品；
        /// matched 为是否有商品匹配到促销；msg 为引擎未能计算时的原因；
        /// cxspxzbj = 1 时把商品上已选择的促销（Cxdbh/Cxfaid/Cxfaxh）送给引擎；ysdbh 为预售单号；allResult 要求引擎返回全部优惠信息。
        /// </summary>
        public static void ProcessDiscount(int storeId, string orderNo, string ysbj, List<Goods> goodsList, List<TicketPayItem> payList,
            VipCard vip, string ztcxms, ref List<CXYSD_JZRQItem> jzrqList, ref List<CXYSDExtInfo> extInfoList, ref bool matched,
            ref List<GoodBuyInfo> goodBuyList, ref List<CxReqGoodGift> giftList, ref string msg,
            string tourGuideCard_CXDDH = "", int cxspxzbj = 0, string ysdbh = "", bool allResult = false)
        {
            // matched is cleared first so that an early return reports false. msg is only written
            // when the engine call fails.
            matched = false;
            if (goodsList == null || goodsList.Count == 0)
            {
                return;
            }
            CXQueryRequest request = new CXQueryRequest();
            request.ddbh = orderNo;
            // An empty or null presale flag is sent as "0".
            request.ysbj = string.IsNullOrEmpty(ysbj) ? "0" : ysbj;
            request.cxdbh = tourGuideCard_CXDDH ?? "";
            request.pYSDBH = ysdbh;
            request.allResult = allResult ? "1" : "0";
            for (int i = 0; i < goodsList.Count; i++)
            {
                Goods goods = goodsList[i];
                CXGoods cxGoods = new CXGoods();
                // inx is the line's position in goodsList. Response details are mapped back by
                // this index, so the list must not be reordered before they are applied.
                cxGoods.inx = i;
                // Both erpId and fdbh carry GoodsGuid.
                cxGoods.erpId = goods.GoodsGuid;
                cxGoods.fdbh = goods.GoodsGuid;
                cxGoods.goodId = goods.Id.ToString();
                cxGoods.price = goods.Price;
                cxGoods.num = goods.SaleCount;
                cxGoods.amount = goods.SaleMoney;
                cxGoods.frontdiscount = goods.FrontDiscount;
                cxGoods.frontdiscount_ts = goods.FrontDiscount_TS;
                cxGoods.deptId = goods.DeptCode;
                cxGoods.channel = ztcxms;
                cxGoods.shopId = storeId.ToString();
                cxGoods.stampBj = goods.Stamp;
                cxGoods.discountcoupons = goods.DiscountCouponDiscount;
                cxGoods.XJ_BARCODE = goods.Xj_Barcode;
                // Previously chosen promotion ids are sent only when cxspxzbj is 1. Otherwise
                // those request fields keep their defaults.
                if (cxspxzbj == 1)
                {
                    cxGoods.cxdbh = goods.Cxdbh;
                    cxGoods.cxfaid = goods.Cxfaid;
                    cxGoods.cxfaxh = goods.Cxfaxh;
                }
                request.goodList.Add(cxGoods);
            }
            if (payList != null)
            {
                foreach (TicketPayItem pay in payList)
                {
                    CXPayMent payment = new CXPayMent();
                    payment.payCode = pay.PayCode.ToString();
                    payment.payName = pay.PayName;
                    payment.payType = pay.PayType.ToString();
                    payment.paymentFee = pay.PayAmount.ToString();
                    payment.overflowAmount = pay.OverflowAmount.ToString();
                    request.paymentInfoList.Add(payment);
                }
            }
            if (vip != null)
            {
                request.vipInfo.vipId = vip.cardId.ToString();
                request.vipInfo.vipName = vip.vipName;
                request.vipInfo.vipCardNo = vip.cardCode;
                request.vipInfo.vipTye = vip.cardTypeId.ToString();
                // The group list is created only when the card has one; otherwise the request's
                // default remains.
                if (vip.vipCardGroupList != null)
                {
                    request.vipInfo.vipGroupInfoList = new List<CXVipGroup>();
                    foreach (VipCard_Group group in vip.vipCardGroupList)
                    {
                        request.vipInfo.vipGroupInfoList.Add(new CXVipGroup { vipGroupId = group.id, vipGroupName = group.name });
                    }
                }
            }

            string errMsg;
            CXQueryResponse response = PlatformProc.PlatformProcDiscount(storeId.ToString(), orderNo, request, out errMsg);
            // On failure the goods and the ref lists are left exactly as they were.
            if (response == null)
            {
                msg = errMsg;
                return;
            }

            // 先清掉上次的促销优惠，再按返回明细记入
            foreach (Goods goods in goodsList)
            {
                // Only BackDiscount and IRefNo_ZK are cleared. A line that gets no new detail
                // keeps its earlier backdiscountbill, Cxdbh/Cxfaid/Cxfaxh and discount bills.
                goods.BackDiscount = 0;
                goods.IRefNo_ZK = 0;
            }
            if (response.goodDiscountDetailInfoList != null)
            {
                foreach (GoodsDiscountDetailInfo detail in response.goodDiscountDetailInfoList)
                {
                    // Details with an index outside goodsList, or with no detail list, are
                    // skipped.
                    if (detail.inx < 0 || detail.inx >= goodsList.Count || detail.discountDetailInfoList == null)
                    {
                        continue;
                    }
                    Goods goods = goodsList[detail.inx];
                    int total = 0;
                    DiscountDetailInfo first = null;
                    foreach (DiscountDetailInfo info in detail.discountDetailInfoList)
                    {
                        // Each fee is parsed and rounded separately before summing. For example,
                        // "150.5" and "20" give 151 + 20 = 171.
                        total += ToMoney(info.discountFee);
                        if (first == null)
                        {
                            // The first detail supplies the promotion ids used for the whole line,
                            // even when several details were summed.
                            first = info;
                        }
                    }
                    // An empty detail list does not count as a match.
                    if (first == null)
                    {
                        continue;
                    }
                    matched = true;
                    goods.BackDiscount = total;
                    // goods.backdiscountbill is dereferenced here, so it must already exist on
                    // each returned line. Ids that are not numeric become 0 through ToInt.
                    goods.backdiscountbill.BillId = ToInt(first.cxdbh);
                    goods.backdiscountbill.Inx = ToInt(first.cxdInx);
                    goods.backdiscountbill.Refno = ToInt(first.cxfaid);
                    goods.backdiscountbill.DiscountMoney = total;
                    goods.IRefNo_ZK = goods.backdiscountbill.BillId;
                    goods.Cxdbh = first.cxdbh;
                    goods.Cxfaid = first.cxfaid;
                    // Cxfaxh takes the promotion line index cxdInx.
                    goods.Cxfaxh = first.cxdInx;
                    // 促销明细记到商品的促销优惠单上（ZTCX 时 BackDiscount 会维护该优惠单）
                    foreach (GoodsDiscountBill bill in goods.DiscountBillList)
                    {
                        // Only sale-promotion bills in DiscountBillList are updated. If a line has
                        // none, the ids live only on backdiscountbill.
                        if (bill.DiscountType == (int)DiscountBillBusiType.SalePromotion)
                        {
                            bill.BillId = goods.backdiscountbill.BillId;
                            bill.Inx = goods.backdiscountbill.Inx;
                            bill.Refno = goods.backdiscountbill.Refno;
                            bill.Cxdbh = first.cxdbh;
                            bill.CxdInx = first.cxdInx;
                            bill.Cxfaid = first.cxfaid;
                            bill.Cxhdbh = first.cxhdbh;
                            bill.Ftbl = first.ftbl;
                            bill.Ssftfs = first.ssftfs;
                            bill.Jkd = first.jkd;
                            bill.Cxjj_hs = first.cxjj_hs;
                            bill.Jxsyh = first.jxsyh;
                            bill.DiscountContent = first.cxcontent;
                        }
                    }
                }
            }
            if (response.CXYSD_JZRQInfo != null && response.CXYSD_JZRQInfo.CXYSD_JZRQInfoList != null)
            {
                jzrqList = response.CXYSD_JZRQInfo.CXYSD_JZRQInfoList;
                // Presale delivery dates alone count as a match, even when no line got a discount.
                matched = matched || jzrqList.Count > 0;
            }
            if (response.CXYSDExtInfoList != null)
            {
                extInfoList = response.CXYSDExtInfoList;
                matched = matched || extInfoList.Count > 0;
            }
            if (response.goodBuyInfoList != null)
            {
                // The trade-up and gift lists never affect matched.
                goodBuyList = response.goodBuyInfoList;
            }
            if (response.cxReqGoodGiftsList != null)
            {
                giftList = response.cxReqGoodGiftsList;
            }
        }

        /// <summary>
        /// Parses with NumberStyles.Any under the invariant culture, so "1,234.50" reads as 1234.50
        /// and becomes 1235. Empty or unparsable text gives 0. A value beyond the int range throws
        /// on the decimal-to-int cast.
        /// </summary>
        private static int ToMoney(string value)
        {
            decimal d;
            if (string.IsNullOrEmpty(value) || !decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out d))
            {
                return 0;
            }
            return (int)Math.Round(d, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// TryParse sets i to 0 on failure or null input, so bad ids become 0.
        /// </summary>
        private static int ToInt(string value)
        {
            int i;
            int.TryParse(value, out i);
            return i;
        }
    }
}
