/*
 * Converts orders between the stored TicketInfo and Goods models and the R_* request/response
 * models, and checks that a requested order matches the order in the database.
 * OrderAssign(TicketInfo) builds an R_Order by calling GoodsAssign and MemberAssign for each line
 * and member, and it can load cashier data through OrderDB. OrderAssign(R_Order) does the reverse
 * using the private overloads, and any exception there yields null. OrderPrepareAssign reuses
 * GoodsAssign and resolves exchange and gift lines through GetPromationGoods, stopping at the
 * first lookup that reports an error. Money crosses the boundary either as stored values scaled by
 * 0.01 or through CommonUtils.MoneyToString/StringToMoney.
 */
using CommonService;
using CommonService.CrmData;
using CommonService.PubData;
using CommonService.Utils.Common;
using OrderService.Common;
using OrderService.Data;
using static OrderService.Data.OrderCommReqAndRes;
using OrderService.Order;
using System;
using System.Collections.Generic;
using System.Globalization;
using LottoItem = CrmService.Data.LottoItem;

namespace OrderService.Proc
{
    public partial class OrderCommProc
    {
        /// <summary>
        /// Returns true only when ddly exactly equals the string form of one of four OrderSource
        /// members. The comparison is ordinal and case-sensitive, so a null or empty ddly returns
        /// false.
        /// </summary>
        public static bool CheckXCX(string ddly)
        {
            if (ddly == OrderSource.SMG_WX.ToString()
                || ddly == OrderSource.SMG_ZFB.ToString()
                || ddly == OrderSource.GZH_WX.ToString()
                || ddly == OrderSource.GZH_ZFB.ToString())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the order exists and its source, type, till number and store code
        /// all equal the caller's values. On false, msgInfo holds the reason.
        /// </summary>
        public static bool CheckOrder(object paramInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("数据异常");
                return false;
            }
            // Serialising to JSON and reading the result back as BaseOrderInfo accepts any request
            // object whose JSON carries the same field names. Fields it lacks stay at their
            // defaults and will then fail the comparison below.
            string json = JsonHelper.ToJson(paramInfo);
            BaseOrderInfo orderInfo = JsonHelper.FromJson<BaseOrderInfo>(json);
            // storeCode must be numeric, because int.Parse throws on anything else and this method
            // has no catch. The call also fills msgInfo.
            TicketInfo dbTicket = OrderDB.GetOrderInfo(int.Parse(orderInfo.storeCode), orderInfo.orderNo, out msgInfo, "", "", 0, "", "");
            if (dbTicket == null)
            {
                // msgInfo here is the one set by OrderDB.GetOrderInfo, so the caller sees the
                // lookup's own error.
                return false;
            }
            // Ddly and Jylx are compared in their string forms. For example, a stored Ddly of 2
            // matches only the text "2", not "02".
            if (dbTicket.Ddly.ToString() != orderInfo.ddly
                || dbTicket.Jylx.ToString() != orderInfo.ddlx
                || dbTicket.VellavanNo != orderInfo.sktno
                || dbTicket.StoreCode != orderInfo.storeCode)
            {
                msgInfo = ErrorMsg.E2001("传入订单信息与数据库订单信息不符！");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps a stored Goods line to the response model. Amounts read straight from Goods are
        /// scaled by 0.01 and formatted with double.ToString, so a stored Price of 1250 becomes
        /// "12.5". Other amounts go through CommonUtils.MoneyToString.
        /// </summary>
        public static R_OrderGoods GoodsAssign(CommonService.PubData.Goods goods)
        {
            // saleMoney includes tax: SaleMoney 1000 with TaxAmount 60 gives (1000+60)*0.01 =
            // "10.6". Both classType and goodsType come from GoodsType, while classTypeNew comes
            // from ClassType.
            R_OrderGoods orderGoods = new R_OrderGoods()
            {
                ctrlNegSell = goods.CtrlNegSell,
                inputCode = goods.InputCode,
                barcode = goods.BarCode,
                code = goods.Code,
                id = goods.Id.ToString(),
                goodsGuid = goods.GoodsGuid,
                name = goods.Name,
                unit = goods.Unit,
                price = (goods.Price * 0.01).ToString(),
                saleCount = goods.SaleCount.ToString(),
                hasedRefundCount = goods.HasedRefundCount.ToString(),
                saleMoney = ((goods.SaleMoney + goods.TaxAmount) * 0.01).ToString(),
                discount = (goods.Discount * 0.01).ToString(),
                preferentialMoney = (goods.PreferentialMoney * 0.01).ToString(),
                deptId = goods.DeptId.ToString(),
                deptCode = goods.DeptCode,
                deptName = goods.DeptName,
                classType = goods.GoodsType.ToString(),
                typeName = goods.TypeName,
                status = goods.Status.ToString(),
                classTypeNew = goods.ClassType.ToString(),
                goodsType = goods.GoodsType.ToString(),
                bulkType = goods.BulkSpType.ToString(),
                packaged = goods.Packaged,
                ticktInx = goods.SubTicktInx,
                ticktGoodsInx = goods.SubGoodsInx,
                taxAmount = (goods.TaxAmount * 0.01).ToString(),
                taxRate = goods.Ms_sl.ToString(),
                freeTaxAmount = CommonUtils.MoneyToString(goods.TaxFreeAmount),
                wsjg = CommonUtils.MoneyToString(goods.Ms_wsjg),
                taxed = goods.Taxed,
                inx = goods.CrmInx,
                stamp = goods.Stamp,
                promoteGoodsSign = goods.PromotionGoodsbj,
                canDecimal = goods.CanDecimal,
                ms_xlmc = goods.Ms_xlmc,
                canSaleCount = goods.CanSaleCount,
                packageNo = goods.PackageNo,
                specifications = goods.Spgg,
                articleNumber = goods.Sphh,
                productColor = goods.Sphs,
                suitCount = goods.Free_tzjs.ToString(),
                goldGoods_DJ = goods.Dj_Gold,
                currencyRate = goods.CurrencyRate.ToString(),
                price_WB = (goods.Price_WB * 0.01).ToString(),
                processingFee = (goods.ProcessingFee * 0.01).ToString(),
                processingFee_WB = (goods.ProcessingFee_WB * 0.01).ToString(),
                machineType = goods.Spjx,
                tasteId = goods.TasteId,
                tasteName = goods.TasteName,
                desc = goods.Remark,
                flavorList = goods.flavorList,
                barcode_XJ = goods.Xj_Barcode,
                ydbj = goods.Yd_bj,
                tjrCode = goods.TjrCode,
                discountBillList = goods.DiscountBillList,
                originalOrderNo = goods.OriginalOrderNo,
                minPrice = (goods.MinPrice * 0.01).ToString(),
                sbName = goods.SbName
            };
            // When the line already carries discount bills, they are passed through unchanged in
            // discountBillList. frontDiscount is then taken only from bills with DiscountType 1,
            // and if several exist the last one wins. Without such a bill, frontDiscount stays
            // unset.
            if (goods.DiscountBillList != null && goods.DiscountBillList.Count > 0)
            {
                foreach (GoodsDiscountBill bill in goods.DiscountBillList)
                {
                    if (bill.DiscountType == 1)
                    {
                        orderGoods.frontDiscount = CommonUtils.MoneyToString(bill.DiscountMoney);
                    }
                }
            }
            else
            {
                // With no bills, frontDiscount is filled even when it is zero. A bill list is then
                // rebuilt from the separate discount fields, skipping zero amounts.
                orderGoods.frontDiscount = CommonUtils.MoneyToString(goods.FrontDiscount);
                orderGoods.discountBillList = new List<GoodsDiscountBill>();
                // Bills are added in a fixed order with type codes 1, 3, 11, 7, 16. For example,
                // FrontDiscount 100 and MemberDiscount 50 produce two bills: type 1 for 100, then
                // type 11 for 50.
                if (goods.FrontDiscount != 0)
                {
                    GoodsDiscountBill frontBill = new GoodsDiscountBill() { DiscountType = 1, DiscountMoney = goods.FrontDiscount };
                    orderGoods.discountBillList.Add(frontBill);
                }
                if (goods.BackDiscount != 0)
                {
                    GoodsDiscountBill backBill = new GoodsDiscountBill() { DiscountType = 3, DiscountMoney = goods.BackDiscount };
                    orderGoods.discountBillList.Add(backBill);
                }
                if (goods.MemberDiscount != 0)
                {
                    GoodsDiscountBill memberBill = new GoodsDiscountBill() { DiscountType = 11, DiscountMoney = goods.MemberDiscount };
                    orderGoods.discountBillList.Add(memberBill);
                }
                if (goods.DecreaseDiscount != 0)
                {
                    GoodsDiscountBill decreaseBill = new GoodsDiscountBill() { DiscountType = 7, DiscountMoney = goods.DecreaseDiscount };
                    orderGoods.discountBillList.Add(decreaseBill);
                }
                if (goods.DecreasePreferential != 0)
                {
                    GoodsDiscountBill decreasePreferentialBill = new GoodsDiscountBill() { DiscountType = 16, DiscountMoney = goods.DecreasePreferential };
                    orderGoods.discountBillList.Add(decreasePreferentialBill);
                }
            }
            return orderGoods;
        }

        /// <summary>
        /// Rebuilds a Goods from a request line for OrderAssign(R_Order). Only identity, price,
        /// count, money, discount, department and index fields are copied back; the other
        /// R_OrderGoods fields are dropped.
        /// </summary>
        private static CommonService.PubData.Goods GoodsAssign(R_OrderGoods goods)
        {
            CommonService.PubData.Goods result = new CommonService.PubData.Goods();
            // An empty inputCode leaves the Goods default in place instead of overwriting it.
            if (!string.IsNullOrEmpty(goods.inputCode))
            {
                result.InputCode = goods.inputCode;
            }
            result.BarCode = goods.barcode;
            result.Code = goods.code;
            // int.Parse and double.Parse throw on null or non-numeric text. The caller's try/catch
            // then turns the whole conversion into null.
            result.Id = int.Parse(goods.id);
            result.GoodsGuid = goods.goodsGuid;
            result.Price = CommonUtils.StringToMoney(goods.price);
            result.SaleCount = double.Parse(goods.saleCount);
            result.SaleMoney = CommonUtils.StringToMoney(goods.saleMoney);
            result.Discount = CommonUtils.StringToMoney(goods.discount);
            if (!string.IsNullOrEmpty(goods.deptId))
            {
                // NumberStyles.None accepts digits only. "12" parses, but " 12", "-1" or "+1"
                // throw.
                result.DeptId = int.Parse(goods.deptId, NumberStyles.None);
            }
            if (!string.IsNullOrEmpty(goods.deptCode))
            {
                result.DeptCode = goods.deptCode;
            }
            result.Packaged = goods.packaged;
            result.SubTicktInx = goods.ticktInx;
            result.SubGoodsInx = goods.ticktGoodsInx;
            result.CrmInx = goods.inx;
            return result;
        }

        /// <summary>
        /// Copies a stored VipCard into the response member model. A missing thisCent becomes "0",
        /// so memberCent is never null or empty.
        /// </summary>
        private static R_MemberInfo MemberAssign(VipCard vipCard)
        {
            R_MemberInfo memberInfo = new R_MemberInfo()
            {
                memberCardId = vipCard.cardId,
                memberCardNo = vipCard.cardCode,
                memberCardTypeId = vipCard.cardTypeId,
                memberName = vipCard.vipName,
                memberPhone = vipCard.mobile,
                memberCardTypeName = vipCard.cardTypeName,
                memberCardValidCent = vipCard.validCent,
                cent_bh = vipCard.cent_bh,
                cent_gwzx = vipCard.cent_gwzx,
                vipCardPointList = vipCard.vipCardPointList
            };
            if (!string.IsNullOrEmpty(vipCard.thisCent))
            {
                memberInfo.memberCent = vipCard.thisCent;
            }
            else
            {
                memberInfo.memberCent = "0";
            }
            return memberInfo;
        }

        /// <summary>
        /// Reverse of the member mapping above. Mobile, cent_bh and cent_gwzx are not carried back,
        /// so a VipCard built here has them at their defaults.
        /// </summary>
        private static VipCard MemberAssign(R_MemberInfo memberInfo)
        {
            VipCard vipCard = new VipCard()
            {
                cardId = memberInfo.memberCardId,
                cardCode = memberInfo.memberCardNo,
                cardTypeId = memberInfo.memberCardTypeId,
                vipName = memberInfo.memberName,
                cardTypeName = memberInfo.memberCardTypeName,
                validCent = memberInfo.memberCardValidCent,
                vipCardPointList = memberInfo.vipCardPointList
            };
            if (!string.IsNullOrEmpty(memberInfo.memberCent))
            {
                vipCard.thisCent = memberInfo.memberCent;
            }
            else
            {
                vipCard.thisCent = "0";
            }
            return vipCard;
        }

        /// <summary>
        /// Builds the full response order from a stored ticket, and returns null for a null ticket.
        /// Goods are grouped into sub-tickets by their ticket index. Each sub-ticket gets the saler
        /// with the same index, and payments, lottos, coupons, passenger and delivery data are
        /// attached.
        /// </summary>
        public static R_Order OrderAssign(TicketInfo ticketInfo)
        {
            R_Order order = null;
            if (ticketInfo == null)
            {
                return order;
            }
            List<R_SubTicket> subTickets = new List<R_SubTicket>();
            order = new R_Order()
            {
                ddly = ticketInfo.Ddly.ToString(),
                ddlx = ticketInfo.Jylx.ToString(),
                orderNo = ticketInfo.OrderNo,
                sktno = ticketInfo.VellavanNo,
                jlbh = ticketInfo.Jlbh.ToString(),
                oldOrderNo = ticketInfo.OldOrderNo,
                oldSktno = ticketInfo.OldVellavanNo,
                oldJlbh = ticketInfo.OldJlbh.ToString(),
                storeCode = ticketInfo.StoreCode,
                totalCount = ticketInfo.TotalCount.ToString(),
                totalAmount = CommonUtils.MoneyToString(ticketInfo.SaleMoney),
                totalTaxAmount = CommonUtils.MoneyToString(ticketInfo.TotalTaxMoney),
                totalDiscount = CommonUtils.MoneyToString(ticketInfo.TotalDiscount),
                changeAmount = CommonUtils.MoneyToString(ticketInfo.ChangeMoney),
                serverBillId = ticketInfo.CrmServiceBillId.ToString(),
                orderTime = ticketInfo.JSSJ.ToString("yyyy-MM-dd HH:mm:ss"),
                orderBeginTime = ticketInfo.KSSJ.ToString("yyyy-MM-dd HH:mm:ss"),
                needBuyCent = ticketInfo.IsNeedBuyCent,
                needVipToOfferCoupon = ticketInfo.NeedVipToOfferCoupon,
                cent = ticketInfo.Jyjf.ToString(),
                status = ticketInfo.Status.ToString(),
                djdStatus = ticketInfo.DJDstatus.ToString(),
                orderFunction = ticketInfo.OrderFunction,
                returnTax = ticketInfo.ReturnTax,
                pickUpStatus = ticketInfo.PickUpStatus,
                tableId = ticketInfo.TableId,
                mealsCount = ticketInfo.MealsCount,
                invoiceAmount = CommonUtils.MoneyToString(ticketInfo.InvoiceAmount)
            };
            if (ticketInfo.Vip != null)
            {
                // totalCent is set only when a member is present, and it carries the card's
                // validCent string.
                order.totalCent = ticketInfo.Vip.validCent;
                order.memberInfo = MemberAssign(ticketInfo.Vip);
            }
            else
            {
                order.memberInfo = null;
            }
            // If the ticket has a cashier id but no loaded cashier, the order flag is read first
            // and passed into the cashier lookup. The result is stored back on the caller's
            // ticketInfo, so a later call with the same object skips this lookup. StoreCode must
            // be numeric for int.Parse.
            if (ticketInfo.Skyid > 0 && ticketInfo.SKYInfo == null)
            {
                MsgInfo skyMsg = null;
                int orderFlag;
                OrderDB.GetOrderFlag(ticketInfo.StoreCode, ticketInfo.OrderNo, "", "", "", out orderFlag);
                ticketInfo.SKYInfo = OrderDB.GetOrderSKY(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, out skyMsg, orderFlag);
            }
            // casherInfo stays unset when no cashier could be loaded, either because the lookup
            // returned null or because Skyid is not positive.
            if (ticketInfo.SKYInfo != null)
            {
                R_PersonInfo casherInfo = new R_PersonInfo()
                {
                    personId = ticketInfo.SKYInfo.PersonId,
                    personCode = ticketInfo.SKYInfo.PersonCode,
                    personName = ticketInfo.SKYInfo.PersonName,
                    shopId = ticketInfo.SKYInfo.ShopID.ToString()
                };
                order.casherInfo = casherInfo;
            }
            // Sums SaleCount of lines whose PromotionGoodsbj is "3". The total is reported as
            // giftGoodsCount, e.g. two such lines with counts 1 and 2 give "3".
            double giftGoodsCount = 0d;
            if (ticketInfo.GoodsList != null)
            {
                foreach (CommonService.PubData.Goods goods in ticketInfo.GoodsList)
                {
                    bool found = false;
                    int foundIndex = 0;
                    if (goods.PromotionGoodsbj == "3")
                    {
                        giftGoodsCount += goods.SaleCount;
                    }
                    R_OrderGoods orderGoods = GoodsAssign(goods);
                    // Sub-tickets are keyed by the string form of ticktInx and appear in
                    // first-seen order. For example, goods with indexes 0, 1, 0 give two
                    // sub-tickets: index 0 holding lines one and three, and index 1 holding line
                    // two.
                    if (subTickets.Count == 0)
                    {
                        R_SubTicket subTicket = new R_SubTicket();
                        subTicket.deptCode = orderGoods.deptCode;
                        subTicket.tcktInx = orderGoods.ticktInx.ToString();
                        subTicket.packageNo = orderGoods.packageNo;
                        if (ticketInfo.SalerInfoList != null && ticketInfo.SalerInfoList.Count > 0)
                        {
                            foreach (ShopEmployeeInfo saler in ticketInfo.SalerInfoList)
                            {
                                // Every saler whose TicktInx equals this sub-ticket's index is
                                // applied in turn, so if several match, the last one's person and
                                // department name remain.
                                if (int.Parse(subTicket.tcktInx) == saler.TicktInx)
                                {
                                    YYYInfo personInfo = new YYYInfo();
                                    personInfo.personCode = saler.PersonCode;
                                    personInfo.personId = saler.PersonId;
                                    personInfo.personName = saler.PersonName;
                                    personInfo.personDeptCode = saler.PersonDeptCode;
                                    personInfo.personDeptId = saler.PersonDeptId;
                                    personInfo.shopId = saler.ShopID.ToString();
                                    personInfo.shopName = saler.ShopName;
                                    personInfo.personDeptName = saler.PersonDeptName;
                                    subTicket.deptName = saler.PersonDeptName;
                                    subTicket.personInfo = personInfo;
                                }
                            }
                        }
                        // Adding the sub-ticket before its first line is fine because the list
                        // holds the same object. goodsList must already be initialised by
                        // R_SubTicket.
                        subTickets.Add(subTicket);
                        subTicket.goodsList.Add(orderGoods);
                    }
                    else
                    {
                        // Linear search for an existing sub-ticket with the same index. The cost
                        // grows with the number of distinct indexes, which stays small per ticket.
                        for (int i = 0; i < subTickets.Count; i++)
                        {
                            if (subTickets[i].tcktInx == orderGoods.ticktInx.ToString())
                            {
                                found = true;
                                foundIndex = i;
                                break;
                            }
                        }
                        if (found)
                        {
                            subTickets[foundIndex].goodsList.Add(orderGoods);
                        }
                        else
                        {
                            // An unseen index starts a new sub-ticket, built and matched to a
                            // saler the same way as the first one.
                            R_SubTicket newSubTicket = new R_SubTicket();
                            newSubTicket.deptCode = orderGoods.deptCode;
                            newSubTicket.tcktInx = orderGoods.ticktInx.ToString();
                            newSubTicket.packageNo = orderGoods.packageNo;
                            if (ticketInfo.SalerInfoList != null && ticketInfo.SalerInfoList.Count > 0)
                            {
                                foreach (ShopEmployeeInfo saler in ticketInfo.SalerInfoList)
                                {
                                    if (int.Parse(newSubTicket.tcktInx) == saler.TicktInx)
                                    {
                                        YYYInfo personInfo = new YYYInfo();
                                        personInfo.personCode = saler.PersonCode;
                                        personInfo.personId = saler.PersonId;
                                        personInfo.personName = saler.PersonName;
                                        personInfo.personDeptCode = saler.PersonDeptCode;
                                        personInfo.personDeptId = saler.PersonDeptId;
                                        personInfo.personDeptName = saler.PersonDeptName;
                                        personInfo.shopId = saler.ShopID.ToString();
                                        newSubTicket.deptName = saler.PersonDeptName;
                                        newSubTicket.personInfo = personInfo;
                                    }
                                }
                            }
                            subTickets.Add(newSubTicket);
                            newSubTicket.goodsList.Add(orderGoods);
                        }
                    }
                }
            }
            order.subTickets = subTickets;
            // payListInfoStr starts empty and each payment appends "name:amount" followed by two
            // spaces. So two payments yield "A:x  B:y  " with a trailing double space.
            order.payListInfoStr = "";
            order.giftGoodsCount = giftGoodsCount.ToString();
            if (ticketInfo.PayList != null)
            {
                foreach (TicketPayItem payItem in ticketInfo.PayList)
                {
                    R_OrderPayInfo payInfo = new R_OrderPayInfo();
                    payInfo.payName = payItem.PayName;
                    payInfo.yhqid = payItem.Yhqid;
                    payInfo.payCode = payItem.PayCode;
                    payInfo.payAmount = CommonUtils.MoneyToString(payItem.PayAmount);
                    payInfo.payAmount_kt = CommonUtils.MoneyToString(payItem.PayAmount_kt);
                    payInfo.overflowAmount = CommonUtils.MoneyToString(payItem.OverflowAmount);
                    payInfo.payType = payItem.PayType;
                    payInfo.isCoded = payItem.Iscoded;
                    payInfo.taxAmount = CommonUtils.MoneyToString(payItem.PayAmount_tax_share);
                    if (payItem.PayInfoList != null)
                    {
                        payInfo.payInfoList = new List<OrderPayitem>();
                        payInfo.payInfoList = payItem.PayInfoList;
                    }
                    // order.payList and order.lottoList are appended to directly, so R_Order must
                    // create them; a null ticket PayList leaves them as constructed.
                    order.payList.Add(payInfo);
                    order.payListInfoStr = order.payListInfoStr + payItem.PayName + ":" + CommonUtils.MoneyToString(payItem.PayAmount) + "  ";
                }
            }
            if (ticketInfo.DjdPayInfoList != null)
            {
                order.djdPayInfoList = ticketInfo.DjdPayInfoList;
            }
            if (ticketInfo.LottosList != null)
            {
                foreach (LottoItem lottoItem in ticketInfo.LottosList)
                {
                    Lottos lotto = new Lottos()
                    {
                        lottoCode = lottoItem.code,
                        lottoId = lottoItem.id.ToString(),
                        lottoName = lottoItem.name,
                        lottoTime = lottoItem.cjsj
                    };
                    order.lottoList.Add(lotto);
                }
            }
            if (ticketInfo.OfferCouponList != null)
            {
                order.offerCouponList = ticketInfo.OfferCouponList;
            }
            if (ticketInfo.WaitOfferCouponList != null)
            {
                order.waitOfferCouponList = ticketInfo.WaitOfferCouponList;
            }
            if (ticketInfo.PassengerInfo != null)
            {
                order.passengerInfo = ticketInfo.PassengerInfo;
                // The phone masking runs only for phones longer than 6 characters, and the ID
                // masking only for ID numbers longer than 9. Shorter values leave phoneSensitive
                // and idNoSensitive as they were.
                if (!string.IsNullOrEmpty(order.passengerInfo.phone) && order.passengerInfo.phone.Length > 6)
                {
                    order.passengerInfo.phoneSensitive = CommonUtils.GetxxxString(order.passengerInfo.phone, 3, 4);
                }
                if (!string.IsNullOrEmpty(order.passengerInfo.idNo) && order.passengerInfo.idNo.Length > 9)
                {
                    order.passengerInfo.idNoSensitive = CommonUtils.GetxxxString(order.passengerInfo.idNo, 6, 4);
                }
                MsgInfo configMsg;
                // Looks up the departure customs entry by its id under config type 903. When the
                // lookup returns null, departureCustoms keeps its existing value and configMsg is
                // not examined.
                var freeTaxConfig = CommonProcTax.GetConfig_FREETAX(ticketInfo.StoreCode, order.passengerInfo.departureCustomsId, 903, "", out configMsg);
                if (freeTaxConfig != null)
                {
                    order.passengerInfo.departureCustoms = freeTaxConfig.name;
                }
            }
            // DeliveryList is assigned without a null check, so a null list on the ticket gives a
            // null deliveryList.
            order.deliveryList = ticketInfo.DeliveryList;
            return order;
        }

        /// <summary>
        /// Builds a stored ticket from a request order, and returns null for a null order. Any
        /// parse failure or missing nested object is caught, logged and turned into null, so
        /// callers must treat null as "could not convert".
        /// </summary>
        public static TicketInfo OrderAssign(R_Order order)
        {
            TicketInfo ticketInfo = null;
            if (order == null)
            {
                return ticketInfo;
            }
            try
            {
                ticketInfo = new TicketInfo()
                {
                    Ddly = int.Parse(order.ddly),
                    Jylx = int.Parse(order.ddlx),
                    OrderNo = order.orderNo,
                    VellavanNo = order.sktno,
                    Jlbh = CommonUtils.StringToInt(order.jlbh),
                    StoreCode = order.storeCode,
                    SaleMoney = CommonUtils.StringToMoney(order.totalAmount),
                    TotalDiscount = CommonUtils.StringToMoney(order.totalDiscount),
                    TotalTaxMoney = CommonUtils.StringToMoney(order.totalTaxAmount),
                    ChangeMoney = CommonUtils.StringToMoney(order.changeAmount),
                    CrmServiceBillId = int.Parse(order.serverBillId),
                    JSSJ = CommonUtils.StringToDateTime(order.orderTime),
                    KSSJ = CommonUtils.StringToDateTime(order.orderBeginTime),
                    IsNeedBuyCent = order.needBuyCent,
                    NeedVipToOfferCoupon = order.needVipToOfferCoupon,
                    Status = CommonUtils.StringToInt(order.status),
                    DJDstatus = CommonUtils.StringToInt(order.djdStatus),
                    PickUpStatus = order.pickUpStatus,
                    OrderFunction = order.orderFunction,
                    ReturnTax = order.returnTax
                };
                double cent;
                // The TryParse result is ignored, so an empty or non-numeric cent leaves Jyjf at 0
                // instead of failing.
                double.TryParse(order.cent, out cent);
                ticketInfo.Jyjf = cent;
                if (order.memberInfo != null)
                {
                    ticketInfo.Vip = MemberAssign(order.memberInfo);
                }
                else
                {
                    ticketInfo.Vip = null;
                }
                if (order.casherInfo != null)
                {
                    // Only id, code and name come back for the cashier; shopId from casherInfo is
                    // not copied.
                    ticketInfo.SKYInfo = new CommonService.PubData.Person()
                    {
                        PersonId = order.casherInfo.personId,
                        PersonCode = order.casherInfo.personCode,
                        PersonName = order.casherInfo.personName
                    };
                }
                // Both lists are created even when there are no sub-tickets, so callers get empty
                // lists, not null.
                ticketInfo.GoodsList = new List<CommonService.PubData.Goods>();
                ticketInfo.SalerInfoList = new List<ShopEmployeeInfo>();
                if (order.subTickets != null)
                {
                    foreach (R_SubTicket subTicket in order.subTickets)
                    {
                        foreach (R_OrderGoods orderGoods in subTicket.goodsList)
                        {
                            CommonService.PubData.Goods goods = GoodsAssign(orderGoods);
                            ticketInfo.GoodsList.Add(goods);
                        }
                        // One saler per distinct sub-ticket index, using the first sub-ticket that
                        // carries that index. Every sub-ticket must have personInfo set, otherwise
                        // the resulting exception makes the whole method return null.
                        bool salerExists = false;
                        foreach (ShopEmployeeInfo saler in ticketInfo.SalerInfoList)
                        {
                            if (saler.TicktInx.ToString() == subTicket.tcktInx)
                            {
                                salerExists = true;
                                break;
                            }
                        }
                        if (!salerExists)
                        {
                            ShopEmployeeInfo saler = new ShopEmployeeInfo();
                            saler.TicktInx = CommonUtils.StringToInt(subTicket.tcktInx);
                            saler.PersonCode = subTicket.personInfo.personCode;
                            saler.PersonId = subTicket.personInfo.personId;
                            saler.PersonName = subTicket.personInfo.personName;
                            saler.PersonDeptCode = subTicket.personInfo.personDeptCode;
                            saler.PersonDeptId = subTicket.personInfo.personDeptId;
                            saler.PersonDeptName = subTicket.personInfo.personDeptName;
                            ticketInfo.SalerInfoList.Add(saler);
                        }
                    }
                }
                // PayList is always created. Each payment's amounts go back through StringToMoney,
                // and its name, code and type are copied as given.
                ticketInfo.PayList = new List<TicketPayItem>();
                if (order.payList != null)
                {
                    foreach (R_OrderPayInfo payInfo in order.payList)
                    {
                        TicketPayItem payItem = new TicketPayItem();
                        payItem.PayName = payInfo.payName;
                        payItem.PayCode = payInfo.payCode;
                        payItem.PayAmount = CommonUtils.StringToMoney(payInfo.payAmount);
                        payItem.OverflowAmount = CommonUtils.StringToMoney(payInfo.overflowAmount);
                        payItem.PayAmount_kt = CommonUtils.StringToMoney(payInfo.payAmount_kt);
                        payItem.PayAmount_tax_share = CommonUtils.StringToMoney(payInfo.taxAmount);
                        payItem.PayType = payInfo.payType;
                        if (payInfo.payInfoList != null)
                        {
                            payItem.PayInfoList = new List<OrderPayitem>();
                            payItem.PayInfoList = payInfo.payInfoList;
                        }
                        ticketInfo.PayList.Add(payItem);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("OrderAssign异常！", ex);
                ticketInfo = null;
            }
            return ticketInfo;
        }

        /// <summary>
        /// Remaps a discount type code only for version "705" or "801". For example, version "705"
        /// with type 11 gives 2, while version "900" with type 11, or an empty version, returns 11
        /// unchanged. Codes without a mapping, such as 16, also pass through unchanged.
        /// </summary>
        public static int DicountTypeAssign(string version, int discountType)
        {
            int result = discountType;
            if (string.IsNullOrEmpty(version))
            {
                return result;
            }
            try
            {
                if (version == "705" || version == "801")
                {
                    if (discountType == 1)
                    {
                        result = 1;
                    }
                    else if (discountType == 11)
                    {
                        result = 2;
                    }
                    else if (discountType == 3)
                    {
                        result = 3;
                    }
                    else if (discountType == 7)
                    {
                        result = 4;
                    }
                    else if (discountType == 12)
                    {
                        result = 6;
                    }
                    else if (discountType == 8)
                    {
                        result = 10;
                    }
                    else if (discountType == 6)
                    {
                        result = 11;
                    }
                    else if (discountType == 13)
                    {
                        result = 12;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("DicountTypeAssign异常了！", ex);
            }
            return result;
        }

        /// <summary>
        /// Builds the pre-settlement view of a ticket. It requires ticketInfo.GoodsList to be
        /// non-null, since it is enumerated without a check. Returns null with msgInfo set if any
        /// exchange or gift lookup reports an error.
        /// </summary>
        public static R_OrderPrepare OrderPrepareAssign(TicketInfo ticketInfo, List<PreSaleDateItem> ysDateList, List<R_PromationGoods> exchangeGoodsBillInfoList, List<R_PromationGoods> giftGoodsBillList, out MsgInfo msgInfo)
        {
            msgInfo = null;
            R_OrderPrepare prepare = new R_OrderPrepare()
            {
                goodsList = new List<R_OrderGoods>(),
                totalAmount = CommonUtils.MoneyToString(ticketInfo.TotalMoney - ticketInfo.TotalDiscount - ticketInfo.TotalDecPreferential + ticketInfo.TotalTaxMoney),
                totalCount = ticketInfo.TotalCount.ToString(),
                totalTaxAmount = CommonUtils.MoneyToString(ticketInfo.TotalTaxMoney),
                totalDiscount = CommonUtils.MoneyToString(ticketInfo.TotalDiscount),
                jlbh = ticketInfo.Jlbh.ToString(),
                serverBillId = ticketInfo.CrmServiceBillId.ToString(),
                orderNo = ticketInfo.OrderNo,
                sktno = ticketInfo.VellavanNo,
                storeCode = ticketInfo.StoreCode,
                ddly = ticketInfo.Ddly.ToString(),
                orderFunction = ticketInfo.OrderFunction
            };
            prepare.decMoney = CommonUtils.MoneyToString(ticketInfo.TotalDecDiscount);
            prepare.decPreferentialMoney = CommonUtils.MoneyToString(ticketInfo.TotalDecPreferential);
            foreach (CommonService.PubData.Goods goods in ticketInfo.GoodsList)
            {
                R_OrderGoods orderGoods = GoodsAssign(goods);
                prepare.goodsList.Add(orderGoods);
            }
            if (ysDateList != null)
            {
                prepare.ysDateList = ysDateList;
            }
            // Each exchange line is re-resolved through GetPromationGoods with kind 1 (gifts use
            // 0). A lookup that returns null without an error is skipped silently.
            if (exchangeGoodsBillInfoList != null && exchangeGoodsBillInfoList.Count > 0)
            {
                foreach (R_PromationGoods exchangeGoods in exchangeGoodsBillInfoList)
                {
                    R_PromationGoods promationGoods = GetPromationGoods(1, ticketInfo.StoreCode, ticketInfo.VellavanNo, ticketInfo.OrderNo, exchangeGoods, out msgInfo);
                    // The first lookup error aborts the whole preparation. Lines already resolved
                    // are discarded, and the prefixed message goes back to the caller through
                    // msgInfo.
                    if (msgInfo != null)
                    {
                        msgInfo.msg = "没有查到换购商品信息！" + msgInfo.msg;
                        msgInfo.tips = "没有查到换购商品信息！" + msgInfo.tips;
                        return null;
                    }
                    if (promationGoods != null)
                    {
                        prepare.exchangeGoodsBillInfoList.Add(promationGoods);
                    }
                }
            }
            if (giftGoodsBillList != null && giftGoodsBillList.Count > 0)
            {
                foreach (R_PromationGoods giftGoods in giftGoodsBillList)
                {
                    R_PromationGoods promationGoods = GetPromationGoods(0, ticketInfo.StoreCode, ticketInfo.VellavanNo, ticketInfo.OrderNo, giftGoods, out msgInfo);
                    // Same abort rule for gifts. By this point all exchange lines have already
                    // succeeded, since any error there would have returned earlier.
                    if (msgInfo != null)
                    {
                        msgInfo.msg = "没有查到赠品信息！" + msgInfo.msg;
                        msgInfo.tips = "没有查到赠品信息！" + msgInfo.tips;
                        return null;
                    }
                    if (promationGoods != null)
                    {
                        prepare.giftGoodsBillList.Add(promationGoods);
                    }
                }
            }
            return prepare;
        }

        /// <summary>
        /// Posts a fixed sample ticket through DoPostOrdertoMaoku. It ignores the result and
        /// msgInfo, and returns true whatever happens unless the call throws.
        /// </summary>
        public static bool OrderTest()
        {
            TicketInfo ticketInfo = new TicketInfo();
            ticketInfo.StoreCode = "1";
            ticketInfo.OrderNo = "10120211229110114106";
            ticketInfo.VellavanNo = "200001";
            ticketInfo.Jlbh = 0L;
            ticketInfo.Ddly = 0;
            MsgInfo msgInfo;
            DoPostOrdertoMaoku(ticketInfo, out msgInfo);
            return true;
        }

        /// <summary>
        /// Returns true and does nothing else.
        /// </summary>
        public static bool OrderTest1()
        {
            return true;
        }
    }
}
