using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using CrmService.Data;
using CrmService.Deal;
using DataProvider;
using GoodsService.Bussiness;
using PaymentLib;
using PaymentLib.Wx;
using PaymentService;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

using BaseService.Report;
using BaseService.Common;
using OrderService.OrderQuery;
using OrderService.Order;
using OrderService.Print;

namespace OrderService.Proc
{
    /// <summary>
    /// 扫码购功能逻辑处理类
    /// </summary>
    public class SMG_OrderCommProc
    {
        /// <summary>
        /// Bank type that HasPay passes to PayLib.GetPost together with the notification stream; it
        /// is the only use of this constant.
        /// </summary>
        private const BankType WeiXinNotifyBankType = (BankType)10;

        /// <summary>
        /// 商品包装类
        /// </summary>
        /// <param name="goods"></param>
        /// <returns></returns>
        private static Data.SMG_DataReqAndRes.R_ShopCartGoodsItem GoodAssign(CommonService.PubData.Goods goods)
        {
            // Maps one stored goods row to the response item. Money fields are stored in
            // hundredths and scaled by 0.01 into double strings: a Price of 1250 becomes "12.5".
            // amount is SaleMoney minus Discount, so SaleMoney 1000 with Discount 200 gives "8",
            // and totalAmount stays the undiscounted "10". The two sub-ticket indexes are copied
            // as raw ints. The shopping-cart methods later overwrite tcktInx, tcktGoodsInx and inx
            // with their own numbering.
            Data.SMG_DataReqAndRes.R_ShopCartGoodsItem goodsItem = new Data.SMG_DataReqAndRes.R_ShopCartGoodsItem()
            {
                barcode = goods.BarCode,
                code = goods.Code,
                id = goods.Id.ToString(),
                goodsGuid = goods.GoodsGuid,
                name = goods.Name,
                specification = goods.Spgg,
                price = (goods.Price*0.01).ToString(),
                count = goods.SaleCount.ToString(),
                returnCount = goods.HasedRefundCount.ToString(),
                amount = ((goods.SaleMoney - goods.Discount) * 0.01).ToString(),
                discount = (goods.Discount * 0.01).ToString(),
                totalAmount = (goods.SaleMoney * 0.01).ToString(),
                deptId = goods.DeptId.ToString(),
                deptCode = goods.DeptCode,
                deptName = goods.DeptName,
                goodsType = goods.GoodsType,
                bulkType = goods.BulkSpType.ToString(),
                tcktInx = goods.SubTicktInx,
                tcktGoodsInx = goods.SubGoodsInx,
                inx = goods.CrmInx.ToString(),
                goodsNotes = goods.Remark
            };
            return goodsItem;
        }

        /// <summary>
        /// 组合订单简单信息（接口R_TempOrderDetalInfo使用）
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <returns></returns>
        private static Data.SMG_DataReqAndRes.R_OrderDetalInfoBase OrderAssignBase(Data.TicketInfo ticketInfo)
        {
            // Builds the short order view that GetTempOrderDetailInfo copies into
            // R_TempOrderDetalInfo. totalAmount comes from TotalMoney, and saleAmount is SaleMoney
            // minus TotalDecPreferential, whereas OrderAssign derives both from SaleMoney and
            // TotalDiscount. Any exception is logged, and the method returns whatever was built:
            // null if the initializer itself failed.
            Data.SMG_DataReqAndRes.R_OrderDetalInfoBase info = null;
            try
            {
                info = new Data.SMG_DataReqAndRes.R_OrderDetalInfoBase
                {
                    orderNum = ticketInfo.OrderNo,
                    ddly = ticketInfo.Ddly.ToString(),
                    status = ticketInfo.Status.ToString(),
                    storeId = ticketInfo.StoreCode,
                    totalCount =ticketInfo.TotalCount.ToString(),
                    totalAmount = CommonUtils.MoneyToString(ticketInfo.TotalMoney),
                    totalDiscount = CommonUtils.MoneyToString(ticketInfo.TotalDiscount),
                    saleAmount = CommonUtils.MoneyToString(ticketInfo.SaleMoney - ticketInfo.TotalDecPreferential),
                    orderTime = ticketInfo.KSSJ.ToString("yyyy-MM-dd HH:mm:ss"),
                    payTime = ticketInfo.JSSJ.ToString("yyyy-MM-dd HH:mm:ss"),
                    remark = ticketInfo.Remark
                };
                //订单信息
                if (ticketInfo.GoodsList!=null)
                {
                    // goodsList is created only when the ticket has a goods list, so a ticket
                    // without one yields a null list rather than an empty one.
                    info.goodsList = new List<Data.SMG_DataReqAndRes.R_ShopCartGoodsItem>();
                    foreach (CommonService.PubData.Goods goods in ticketInfo.GoodsList)
                    {
                        Data.SMG_DataReqAndRes.R_ShopCartGoodsItem goodsItem = GoodAssign(goods);
                        info.goodsList.Add(goodsItem);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed here, so callers must treat a null or partly filled
                // result as a failed conversion.
                LogHelper.Error("扫码购临时订单转换异常！", ex);
            }

            return info;
        }
        /// <summary>
        /// 组合订单信息
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <returns></returns>
        private static Data.SMG_DataReqAndRes.R_OrderDetalInfo OrderAssign(Data.TicketInfo ticketInfo)
        {
            // Converts a full TicketInfo into the detail view used by GetOrderDetailInfo and,
            // through it, GetOrderTypeList. It fills the header fields, rewrites status into the
            // client's status codes, then maps goods, payments and returned coupons. Any exception
            // is logged and the partly built or null info is returned.
            Data.SMG_DataReqAndRes.R_OrderDetalInfo info = null;
            try
            {
                List<Data.SMG_DataReqAndRes.R_SMG_SubTicket> deprtList = new List<Data.SMG_DataReqAndRes.R_SMG_SubTicket>();
                // totalAmount is SaleMoney and saleAmount is SaleMoney minus TotalDiscount, both
                // through MoneyToString. The status string set here is always replaced by the
                // branches below. payFlag starts at "0" and turns to "1" only when a payment row
                // is mapped.
                info = new Data.SMG_DataReqAndRes.R_OrderDetalInfo
                {
                    sktno = ticketInfo.VellavanNo,
                    tradeNo = ticketInfo.Jlbh.ToString(),
                    orderNum = ticketInfo.OrderNo,
                    ddly = ticketInfo.Ddly.ToString(),
                    status = ticketInfo.Status.ToString(),
                    storeId = ticketInfo.StoreCode,
                    totalCount =ticketInfo.TotalCount.ToString(),
                    totalAmount = CommonUtils.MoneyToString(ticketInfo.SaleMoney),
                    totalDiscount = CommonUtils.MoneyToString(ticketInfo.TotalDiscount),
                    saleAmount = CommonUtils.MoneyToString(ticketInfo.SaleMoney - ticketInfo.TotalDiscount),
                    orderTime = ticketInfo.KSSJ.ToString("yyyy-MM-dd HH:mm:ss"),
                    payTime = ticketInfo.JSSJ.ToString("yyyy-MM-dd HH:mm:ss"),
                    cent = ticketInfo.Jyjf.ToString(),
                    remark = ticketInfo.Remark,
                    payFlag = "0"
                };

                // Only Status 1 looks at delivery. Status 4 maps to "11", and every other value
                // maps to "-1", so callers never see the stored Status directly.
                if (ticketInfo.Status == 1)
                {
                    // For DeliveryType -2 the delivery progress is ignored and the client always
                    // gets "4".
                    if (ticketInfo.DeliveryType == -2)//店内自取
                    {
                        info.status = "4";
                    }
                    else
                    {
                        // DeliveryStatus maps as follows: 0 to "0", 1 to "1", 2 to "4", 3 to "3",
                        // and both 4 and 5 to "5". Any other value falls back to "0". For example,
                        // a finished order with DeliveryStatus 2 and DeliveryType 0 is reported as
                        // "4".
                        switch (ticketInfo.DeliveryStatus)
                        {
                            case 0:
                                info.status = "0";
                                break;
                            case 1:
                                info.status = "1";
                                break;
                            case 2:
                                info.status = "4";
                                break;
                            case 3:
                                info.status = "3";
                                break;
                            case 4:
                                info.status = "5";
                                break;
                            case 5:
                                info.status = "5";
                                break;
                            default:
                                info.status = "0";
                                break;
                        }
                    }
                }
                else if (ticketInfo.Status == 4)
                {
                    //已撤销
                    info.status = "11";
                }
                else
                {
                    // Any status other than 1 or 4 maps to the same "-1", so the client cannot
                    // tell those statuses apart.
                    info.status = "-1";
                }
                //订单信息
                if (ticketInfo.GoodsList!=null)
                {
                    info.goodsList = new List<Data.SMG_DataReqAndRes.R_ShopCartGoodsItem>();
                    foreach (CommonService.PubData.Goods goods in ticketInfo.GoodsList)
                    {
                        Data.SMG_DataReqAndRes.R_ShopCartGoodsItem goodsItem = GoodAssign(goods);
                        info.goodsList.Add(goodsItem);

                        bool deptBj = false;
                        int deptInx = 0;
                        if (deprtList.Count == 0)
                        {
                            Data.SMG_DataReqAndRes.R_SMG_SubTicket subTicket = new Data.SMG_DataReqAndRes.R_SMG_SubTicket();
                            subTicket.deptCode = goodsItem.deptCode;
                            subTicket.deptId = goodsItem.deptId;
                            subTicket.deptName = goodsItem.deptName;
                            subTicket.tcktInx = goodsItem.tcktInx.ToString();

                            //营业员信息
                            if (ticketInfo.SalerInfoList != null&& ticketInfo.SalerInfoList.Count>0)
                            {
                                foreach (Data.ShopEmployeeInfo item in ticketInfo.SalerInfoList)
                                {
                                    if (int.Parse(subTicket.tcktInx) == item.TicktInx)
                                    {
                                        Data.SMG_DataReqAndRes.SMG_Person person = new Data.SMG_DataReqAndRes.SMG_Person();
                                        person.personCode = item.PersonCode;
                                        person.personId = item.PersonId.ToString();
                                        person.personName = item.PersonName;
                                        person.deptCode = item.PersonDeptCode;
                                        person.deptId = item.PersonDeptId.ToString();
                                        person.deptName = item.PersonDeptName;

                                        subTicket.personList.Add(person);
                                    }
                                }
                            }

                            deprtList.Add(subTicket);

                            subTicket.goodsList.Add(goodsItem);
                        }
                        else
                        {
                            for (int m = 0; m < deprtList.Count; m++)
                            {
                                if (deprtList[m].deptCode == goodsItem.deptCode)
                                {
                                    deptBj = true;
                                    deptInx = m;
                                    break;
                                }
                            }
                            if (deptBj)
                            {
                                deprtList[deptInx].goodsList.Add(goodsItem);
                            }
                            else
                            {
                                Data.SMG_DataReqAndRes.R_SMG_SubTicket subTicket = new Data.SMG_DataReqAndRes.R_SMG_SubTicket();
                                subTicket.deptCode = goodsItem.deptCode;
                                subTicket.deptName = goodsItem.deptName;
                                subTicket.deptId = goodsItem.deptId;
                                subTicket.tcktInx = goodsItem.tcktInx.ToString();
                                //营业员信息
                                if (ticketInfo.SalerInfoList != null&& ticketInfo.SalerInfoList.Count>0 )
                                {
                                    foreach (Data.ShopEmployeeInfo item in ticketInfo.SalerInfoList)
                                    {
                                        if (int.Parse(subTicket.tcktInx) == item.TicktInx)
                                        {
                                            Data.SMG_DataReqAndRes.SMG_Person person = new Data.SMG_DataReqAndRes.SMG_Person();
                                            person.personCode = item.PersonCode;
                                            person.personId = item.PersonId.ToString();
                                            person.personName = item.PersonName;
                                            person.deptCode = item.PersonDeptCode;
                                            person.deptId = item.PersonDeptId.ToString();
                                            person.deptName = item.PersonDeptName;

                                            subTicket.personList.Add(person);
                                        }
                                    }
                                }
                                deprtList.Add(subTicket);
                                subTicket.goodsList.Add(goodsItem);
                            }
                        }

                    }
                }
                //订单收款方式
                if (ticketInfo.PayList != null)
                {
                    // Each stored payment becomes an item with its name, its code as id and its
                    // amount through MoneyToString. Setting payFlag inside the loop means a single
                    // payment row is enough to mark the order as having payments.
                    info.payList = new List<Data.SMG_DataReqAndRes.SMG_PayItem1>();
                    foreach (CommonService.PubData.TicketPayItem pay in ticketInfo.PayList)
                    {
                        Data.SMG_DataReqAndRes.SMG_PayItem1 payItem = new Data.SMG_DataReqAndRes.SMG_PayItem1();
                        payItem.name = pay.PayName;
                        payItem.id = pay.PayCode.ToString();
                        payItem.paymoney = CommonUtils.MoneyToString(pay.PayAmount);
                        info.payList.Add(payItem);
                        info.payFlag = "1";
                    }
                }
                //订单优惠券
                if (ticketInfo.OfferBackCouponList!=null)
                {
                    // Coupons returned by the order are listed with their type as number. balance
                    // and validDate are copied with plain ToString, without MoneyToString scaling,
                    // and description is always empty.
                    info.offerCouponList = new List<Data.SMG_DataReqAndRes.R_SMG_Coupon>();
                    foreach (OfferBackCoupon offerCoupon in ticketInfo.OfferBackCouponList)
                    {
                        Data.SMG_DataReqAndRes.R_SMG_Coupon coupon = new Data.SMG_DataReqAndRes.R_SMG_Coupon();
                        coupon.name = offerCoupon.couponTypeName;
                        coupon.number = offerCoupon.couponType.ToString();
                        coupon.useMoney = offerCoupon.balance.ToString();
                        coupon.deadLine = offerCoupon.validDate.ToString();
                        coupon.description = "";

                        info.offerCouponList.Add(coupon);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("扫码购订单转换异常！", ex);
            }
            return info;
        }
        /// <summary>
        /// 组合付款方式信息
        /// </summary>
        /// <param name="pay"></param>
        /// <returns></returns>
        private static Data.SMG_DataReqAndRes.SMG_PayItem PayAssign(TicketPayItem pay)
        {
            // Maps a stored payment row for GetOrderFkfsList. PayCode fills both paycode and id,
            // the amount goes through MoneyToString, and PayType becomes paytype.
            Data.SMG_DataReqAndRes.SMG_PayItem payItem = new Data.SMG_DataReqAndRes.SMG_PayItem()
            {
                name = pay.PayName,
                paycode = pay.PayCode.ToString(),
                id = pay.PayCode.ToString(),
                payAmount = CommonUtils.MoneyToString(pay.PayAmount),
                paytype = pay.PayType.ToString()
            };
            return payItem;
        }
        /// <summary>
        /// 扫码购：添加购物车商品
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool AddOrderCartGoods(string SMG_hyid, Data.SMG_DataReqAndRes.P_AddShopCartInfo paramInfo, out string goodsGuid, out MsgInfo msgInfo)
        {
            // Checks the request and then hands the actual cart insert to
            // OrderProc_SMG.AddOrderCartGoods, which also supplies goodsGuid for the added line.
            // The method returns true only when that call succeeds. goodsGuid is reset first, so
            // every early return leaves it empty.
            goodsGuid = string.Empty;
            msgInfo = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("添加购物车商品", "数据缺失", "");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.ddly))
            {
                msgInfo = ErrorMsg.E2001("订单来源无效");
                return false;
            }
            if (string.IsNullOrEmpty(SMG_hyid))
            {
                msgInfo = ErrorMsg.E3001();
                return false;
            }
            // Either storeId or storeCode must be present. When only storeId is given it is copied
            // into storeCode, because the downstream calls read storeCode alone.
            if (string.IsNullOrEmpty(paramInfo.storeId) && string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("分店无效");
                return false;
            }
            else if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                paramInfo.storeCode = paramInfo.storeId;
            }
            // A missing count is treated as one unit. CreateOrderFast applies the same default
            // before it calls this method.
            if (string.IsNullOrEmpty(paramInfo.count))
            {
                paramInfo.count = "1";
            }

            try
            {
                CommonService.PubData.Goods goods = null;
                // The goods out value is not used here; only the success flag, goodsGuid and
                // msgInfo travel back to the caller.
                bool result = OrderProc_SMG.AddOrderCartGoods(SMG_hyid, paramInfo,out goodsGuid, out goods, out msgInfo);
                if (!result)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the cart insert turn into a false return.
                ErrorMsg.E1002("添加商品" + paramInfo.orderNo, "", ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// 扫码购：获取拆分订单商品
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static Data.SMG_DataReqAndRes.R_MultShopCartGoodsListInfo GetMultShopCartGoodsList(string SMG_hyid, Data.SMG_DataReqAndRes.P_ShopCartGoodsListInfo paramInfo, string goodsGuid, out MsgInfo msgInfo, int selbj = 0)
        {
            // Reads the member's cart and splits it into sub tickets by department, the same way
            // MakeOrderPrepareInfo will split the order. It also totals count, amount and
            // discount. When goodsGuid matches a line, that line is returned separately in
            // info.goods so the client can show the item it just added. selbj is passed through to
            // the cart query unchanged.
            msgInfo = null;

            Data.SMG_DataReqAndRes.R_MultShopCartGoodsListInfo info = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("查询购物车商品", "数据缺失", "");
                return info;
            }
            if (string.IsNullOrEmpty(paramInfo.ddly))
            {
                msgInfo = ErrorMsg.E2001("订单来源无效");
                return info;
            }
            if (string.IsNullOrEmpty(SMG_hyid))
            {
                msgInfo = ErrorMsg.E3001();
                return info;
            }
            if (string.IsNullOrEmpty(paramInfo.storeId) && string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("分店无效");
                return info;
            }
            else if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                paramInfo.storeCode = paramInfo.storeId;
            }

            try
            {
                // The totals start as "0" strings, so an empty or missing cart still returns a
                // valid object with zero totals.
                info = new Data.SMG_DataReqAndRes.R_MultShopCartGoodsListInfo()
                {
                    storeId = paramInfo.storeCode,
                    totalCount = "0",
                    totalAmount = "0",
                    totalDiscount="0"
                };
                // Totals are summed as decimals from the formatted item strings, not from the raw
                // stored money, so they carry the same 0.01 scaling.
                decimal totalAmount = 0;
                decimal totalCount = 0;
                decimal totalDiscount = 0;

                List<Data.SMG_DataReqAndRes.R_SMG_SubTicket> deprtList = new List<Data.SMG_DataReqAndRes.R_SMG_SubTicket>();

                // GetCSMCDM fills cscmcdm, a department code prefix, and subfhtcode. In this
                // method departId is not used afterwards. Goods whose deptCode starts with cscmcdm
                // are merged into one sub ticket.
                string subfhtcode = string.Empty;
                string cscmcdm = string.Empty;
                int departId = 0;
                //取数据
                OrderProc_SMG.GetCSMCDM(paramInfo.storeId, ref subfhtcode, ref cscmcdm, ref departId);
                // The prefix length used by the Substring comparisons below. When cscmcdm is empty
                // the length is 0, and the IsNullOrEmpty checks keep the prefix rule from being
                // applied.
                int _strlength = cscmcdm.Length;

                // storeCode must parse as an int here. When the cart query returns null, the
                // zero-total info is returned together with the query's msgInfo.
                List<CommonService.PubData.Goods> goodsList = OrderProc_SMG.GetShopCartGoodsList_SMG(SMG_hyid, paramInfo.ddly, Convert.ToInt32(paramInfo.storeCode), out msgInfo, selbj);
                if (goodsList == null)
                {
                    return info;
                }

                // deprrInx numbers sub tickets in the order they are created, and goodsInx numbers
                // goods across the whole cart. Both start at 0 and are written into each item's
                // tcktInx and inx.
                int deprrInx = 0;
                int goodsInx = 0;
                for (int i = 0; i < goodsList.Count; i++)
                {
                    bool deptBj = false;
                    int deptInx = 0;
                    Data.SMG_DataReqAndRes.R_ShopCartGoodsItem goodsItem = new Data.SMG_DataReqAndRes.R_ShopCartGoodsItem();
                    goodsItem = GoodAssign(goodsList[i]);
                    // If goodsGuid occurs on more than one line, the last matching line wins,
                    // because info.goods is overwritten on each match.
                    if (!string.IsNullOrEmpty(goodsGuid))
                    {
                        if (goodsGuid.Equals(goodsItem.goodsGuid))
                        {
                            info.goods = goodsItem;
                        }
                    }
                    // The first item always opens sub ticket 0. When its deptCode starts with
                    // cscmcdm, the sub ticket takes cscmcdm as its code and subfhtcode as its
                    // name, so later goods under the same prefix can join it.
                    if (deprtList.Count == 0)
                    {
                        Data.SMG_DataReqAndRes.R_SMG_SubTicket subTicket = new Data.SMG_DataReqAndRes.R_SMG_SubTicket();
                        // Substring(0, _strlength) needs the deptCode to be at least as long as
                        // cscmcdm. A shorter code throws, and the catch below turns that into an
                        // E1002 message.
                        if (!string.IsNullOrEmpty(cscmcdm) && goodsItem.deptCode.Substring(0, _strlength) == cscmcdm)
                        {
                            subTicket.deptCode = cscmcdm;
                            subTicket.deptName = subfhtcode;
                        }
                        else
                        {
                            subTicket.deptCode = goodsItem.deptCode;
                            subTicket.deptName = goodsItem.deptName;
                        }
                        subTicket.tcktInx = deprrInx.ToString();

                        deprtList.Add(subTicket);

                        // The first item of the cart gets tcktGoodsInx 0. Later items get the
                        // target sub ticket's goods count before they are added, plus one.
                        goodsItem.tcktGoodsInx = 0;
                        goodsItem.tcktInx = deprrInx;
                        goodsItem.inx = goodsInx.ToString();
                        goodsInx += 1;
                        subTicket.goodsList.Add(goodsItem);
                    }
                    else
                    {
                        // An item joins an existing sub ticket when the deptCodes are equal, or
                        // when both share the cscmcdm prefix. For example, with cscmcdm "0102" and
                        // goods coded "010201", "010305" and "010288": the first opens sub ticket
                        // 0 coded "0102", the second opens sub ticket 1, and the third joins sub
                        // ticket 0 with tcktGoodsInx 2.
                        for (int m = 0; m < deprtList.Count; m++)
                        {
                            //增加市场对应的部门判断
                            if
                            (
                                (!string.IsNullOrEmpty((cscmcdm))
                                 && (deprtList[m].deptCode.Substring(0, _strlength) == goodsItem.deptCode.Substring(0, _strlength))
                                 && (goodsItem.deptCode.Substring(0, _strlength) == cscmcdm))
                                || (deprtList[m].deptCode == goodsItem.deptCode)
                             )
                            {
                                deptBj = true;
                                deptInx = m;
                                break;
                            }
                        }
                        if (deptBj)
                        {
                            // The item joins the sub ticket found by the search, so its tcktInx is
                            // that list position and not deprrInx.
                            goodsItem.tcktGoodsInx = deprtList[deptInx].goodsList.Count + 1;
                            goodsItem.tcktInx = deptInx;
                            goodsItem.inx = goodsInx.ToString();
                            goodsInx += 1;
                            deprtList[deptInx].goodsList.Add(goodsItem);
                        }
                        else
                        {
                            // A new sub ticket always takes the item's own deptCode and name, even
                            // if the code starts with cscmcdm. Only the very first sub ticket is
                            // renamed to cscmcdm.
                            Data.SMG_DataReqAndRes.R_SMG_SubTicket subTicket = new Data.SMG_DataReqAndRes.R_SMG_SubTicket();
                            subTicket.deptCode = goodsItem.deptCode;
                            subTicket.deptName = goodsItem.deptName;
                            // deprrInx is incremented before use, so a new sub ticket's tcktInx
                            // equals its position in deprtList, which matches the deptInx used for
                            // joining items.
                            deprrInx += 1;
                            subTicket.tcktInx = deprrInx.ToString();

                            deprtList.Add(subTicket);

                            goodsItem.tcktGoodsInx = subTicket.goodsList.Count + 1;
                            goodsItem.tcktInx = deprrInx;
                            goodsItem.inx = goodsInx.ToString();
                            goodsInx += 1;
                            subTicket.goodsList.Add(goodsItem);
                        }
                    }

                    // decimal.Parse reads the strings that GoodAssign produced with ToString in
                    // the same culture. Empty strings are skipped rather than counted as zero.
                    if (!string.IsNullOrEmpty(goodsItem.amount))
                    {
                        totalAmount += decimal.Parse(goodsItem.amount);
                    }
                    if (!string.IsNullOrEmpty(goodsItem.count))
                    {
                        totalCount += decimal.Parse(goodsItem.count);
                    }
                    if (!string.IsNullOrEmpty(goodsItem.discount))
                    {
                        totalDiscount += decimal.Parse(goodsItem.discount);
                    }
                }
                // Counts are rounded to whole units with F0, and money is shown with two decimals:
                // a summed amount of 8.5 becomes "8.50".
                info.totalCount = totalCount.ToString("F0");
                info.totalAmount = totalAmount.ToString("F2");
                info.totalDiscount = totalDiscount.ToString("F2");
                info.subTickets = deprtList;
            }
            catch (Exception ex)
            {
                // If an exception occurs partway, the partly built info is still returned, with
                // msgInfo set and subTickets not yet attached.
                msgInfo = ErrorMsg.E1002("获取购物车商品", "", ex);
            }
            return info;
        }
        /// <summary>
        /// 扫码购：获取购物车商品不拆分
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static Data.SMG_DataReqAndRes.R_ShopCartGoodsListInfo GetShopCartGoodsList(string SMG_hyid, Data.SMG_DataReqAndRes.P_ShopCartGoodsListInfo paramInfo, string goodsGuid, out MsgInfo msgInfo, int selbj = 0)
        {
            // Same cart read as GetMultShopCartGoodsList without the department split: the goods
            // come back as one flat list with the same totals and the same goodsGuid matching.
            msgInfo = null;

            Data.SMG_DataReqAndRes.R_ShopCartGoodsListInfo info = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("查询购物车商品", "数据缺失", "");
                return info;
            }
            if (string.IsNullOrEmpty(paramInfo.ddly))
            {
                msgInfo = ErrorMsg.E2001("订单来源无效");
                return info;
            }
            if (string.IsNullOrEmpty(SMG_hyid))
            {
                msgInfo = ErrorMsg.E3001();
                return info;
            }
            if (string.IsNullOrEmpty(paramInfo.storeId) && string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("分店无效");
                return info;
            }
            else if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                paramInfo.storeCode = paramInfo.storeId;
            }

            try
            {
                info = new Data.SMG_DataReqAndRes.R_ShopCartGoodsListInfo()
                {
                    storeId = paramInfo.storeCode,
                    totalCount = "0",
                    totalAmount = "0",
                    totalDiscount = "0"
                };
                decimal totalAmount = 0;
                decimal totalCount = 0;
                decimal totalDiscount = 0;

                List<Data.SMG_DataReqAndRes.R_ShopCartGoodsItem> goodsItemlist = new List<Data.SMG_DataReqAndRes.R_ShopCartGoodsItem>();
                // The cart query also sets msgInfo. When the query returns null, the zero-total
                // info is returned with that message.
                List<CommonService.PubData.Goods> goodsList = OrderProc_SMG.GetShopCartGoodsList_SMG(SMG_hyid, paramInfo.ddly, Convert.ToInt32(paramInfo.storeCode), out msgInfo, selbj);
                if (goodsList == null)
                {
                    return info;
                }
                for (int i = 0; i < goodsList.Count; i++)
                {
                    Data.SMG_DataReqAndRes.R_ShopCartGoodsItem goodsItem = new Data.SMG_DataReqAndRes.R_ShopCartGoodsItem();
                    goodsItem = GoodAssign(goodsList[i]);
                    goodsItemlist.Add(goodsItem);
                    // If several lines share goodsGuid, the last one is kept in info.goods.
                    if (!string.IsNullOrEmpty(goodsGuid))
                    {
                        if (goodsGuid.Equals(goodsItem.goodsGuid))
                        {
                            info.goods = goodsItem;
                        }
                    }
                    if (!string.IsNullOrEmpty(goodsItem.amount))
                    {
                        totalAmount += decimal.Parse(goodsItem.amount);
                    }
                    if (!string.IsNullOrEmpty(goodsItem.count))
                    {
                        totalCount += decimal.Parse(goodsItem.count);
                    }
                    if (!string.IsNullOrEmpty(goodsItem.discount))
                    {
                        totalDiscount += decimal.Parse(goodsItem.discount);
                    }
                }
                // Totals use the same formatting as the split view: whole units for count and two
                // decimals for amount and discount.
                info.totalCount = totalCount.ToString("F0");
                info.totalAmount = totalAmount.ToString("F2");
                info.totalDiscount = totalDiscount.ToString("F2");
                info.goodsList = goodsItemlist;
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("获取购物车商品", "", ex);
            }
            return info;
        }
        /// <summary>
        /// 扫码购：设置购物车商品参与计算标记
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool UpdateSelbjToShopCart_V2(string SMG_hyid, Data.SMG_DataReqAndRes.P_UpdateShopCartGoodsSelect paramInfo, out MsgInfo msgInfo)
        {
            // Checks the request, then lets OrderProc_SMG.UpdateSelbjToShopCart record whether
            // cart lines take part in the calculation. MakeOrderPrepareInfo later builds orders
            // only from lines fetched with selbj 1.
            bool result = false;
            msgInfo = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("更新购物车商品选择状态", "数据缺失", "");
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.ddly))
            {
                msgInfo = ErrorMsg.E1003("订单来源", "订单来源");
                return result;
            }
            if (string.IsNullOrEmpty(SMG_hyid))
            {
                msgInfo = ErrorMsg.E3001();
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.storeId) && string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E1003("分店编号", "分店编号");
                return result;
            }
            else if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                paramInfo.storeCode = paramInfo.storeId;
            }
            // Only 0 and 1 are accepted as selectStatus. Any other value is refused before the
            // database is touched.
            if (paramInfo.selectStatus != 0 && paramInfo.selectStatus != 1)
            {
                msgInfo = ErrorMsg.E1003("选则状态", "选则状态");
                return result;
            }
            try
            {
                // The result of the delegate is returned as it is. An exception leaves result
                // false, and the error message built in the catch is not assigned to msgInfo.
                result = OrderProc_SMG.UpdateSelbjToShopCart(SMG_hyid, paramInfo, out msgInfo);

                if (!result)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                ErrorMsg.E1002("商品状态选择" + paramInfo.orderNo, "", ex);
            }
            return result;
        }
        /// <summary>
        /// 扫码购：创建临时订单、预算并保存
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="orderNum">返回生成订单号</param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool MakeOrderPrepareInfo(string SMG_hyid, Data.SMG_DataReqAndRes.P_TempOrderCreateInfo paramInfo, out string orderNum, out MsgInfo msgInfo)
        {
            // Creates a temporary order from the selected cart lines and prepares it for payment.
            // The steps are: create the order header, reload it, attach the member, split goods
            // into department sub tickets, check stock, assign salespeople and save them in one
            // transaction, then compute promotions with PreparePaymoney. orderNum is set only
            // after every step succeeds, and the order number travels onward in paramInfo.orderNo.
            orderNum = string.Empty;
            msgInfo = null;
            bool result = false;

            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001(" 创建临时订单信息", "数据缺失", "");
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.ddly))
            {
                msgInfo = ErrorMsg.E2001("创建临时订单信息业务无效");
                return result;
            }
            if (string.IsNullOrEmpty(SMG_hyid))
            {
                msgInfo = ErrorMsg.E3001();
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.storeId) && string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("分店无效");
                return false;
            }
            else if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                paramInfo.storeCode = paramInfo.storeId;
            }
            try
            {
                // The JSON round trip copies every field with a matching name from the scan-to-buy
                // request into the generic create-order request. The new object built on the line
                // above is replaced by this copy.
                Data.OrderCommReqAndRes.P_CreatOrderInfo pCreatOrder = new Data.OrderCommReqAndRes.P_CreatOrderInfo();
                pCreatOrder = JsonHelper.FromJson<Data.OrderCommReqAndRes.P_CreatOrderInfo>(JsonHelper.ToJson(paramInfo));
                // The two fields that the request does not carry are fixed here for every order
                // made by this method.
                pCreatOrder.ddlx = "0";
                pCreatOrder.orderFunction= 0;

                //获取收款台信息
                Data.SMG_Data.MDDY_CFG mddyCfgInfo = OrderService.Common.CommonProcSmg.GetMDDY_CFG(paramInfo.storeCode);
                // The store's MDDY_CFG supplies default sktno, operator code, salesperson and
                // stock mode. Without a configured sktno the order cannot be created.
                if (mddyCfgInfo == null || string.IsNullOrEmpty(mddyCfgInfo.sktno))
                {
                    msgInfo = ErrorMsg.E2001("未找到此门店的相关配置！");
                    return false;
                }
                // Values sent by the client take priority. The store configuration fills in sktno
                // and operatorCode only when they are empty.
                if (string.IsNullOrEmpty(pCreatOrder.sktno))
                {
                    pCreatOrder.sktno = mddyCfgInfo.sktno;
                }
                if (string.IsNullOrEmpty(pCreatOrder.operatorCode))
                {
                    pCreatOrder.operatorCode = mddyCfgInfo.skydm;
                }
                // Checked again after the fallbacks because the configuration's skydm may itself
                // be empty.
                if (string.IsNullOrEmpty(pCreatOrder.sktno))
                {
                    msgInfo = ErrorMsg.E2001("收款台无效！");
                    return false;
                }
                if (string.IsNullOrEmpty(pCreatOrder.operatorCode))
                {
                    msgInfo = ErrorMsg.E2001("收款员无效！");
                    return false;
                }

                Data.OrderCommReqAndRes.R_CreatOrderInfo rCreatOrder;
                // OrderProc.CreatOrder creates the order header and returns its number in
                // rCreatOrder.orderNo.
                result = OrderProc.CreatOrder(SMG_hyid, pCreatOrder, out rCreatOrder, out msgInfo);
                if (!result)
                {
                    return false;
                }
                // paramInfo now carries the order number and the sktno actually used. The stock
                // check and the salesperson save below read these values.
                paramInfo.orderNo = rCreatOrder.orderNo;
                paramInfo.sktno = pCreatOrder.sktno;

                Data.TicketInfo ticketInfo = OrderDB.GetOrderInfo(Convert.ToInt32(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
                if (ticketInfo == null)
                {
                    return false;
                }
                // The freshly created order is refused if its Status is 1, 3 or 4.
                if (ticketInfo.Status == 1 || ticketInfo.Status == 4 || ticketInfo.Status == 3)
                {
                    msgInfo = ErrorMsg.E2001("此订单状态，不允许此操作！");
                    return false;
                }
                // The goods come from the member's cart lines marked with selbj 1, not from the
                // order itself. An empty selection stops the order with the message for "no
                // goods".
                ticketInfo.GoodsList = OrderProc_SMG.GetShopCartGoodsList_SMG(SMG_hyid, paramInfo.ddly, Convert.ToInt32(paramInfo.storeCode), out msgInfo, 1);
                if (ticketInfo == null || ticketInfo.GoodsList == null || ticketInfo.GoodsList.Count <= 0)
                {
                    msgInfo = ErrorMsg.E2001("订单无商品");
                    return false;
                }
                // If the member has a card, it is attached to the order through AddOrderMember
                // with the fixed condType, isNew and last argument shown. Failure to attach stops
                // the whole creation. Without a card, Vip stays null.
                CommonService.CrmData.VipCard vip = OrderService.Common.GetWeiXinInfo.GetOnlineMember(Convert.ToInt32(paramInfo.storeCode), SMG_hyid, paramInfo.ddly);
                if (vip != null && vip.cardId > 0)//如果微信会员存在
                {
                    Data.OrderCommReqAndRes.P_GetMemberInfo pMemberInfo = new Data.OrderCommReqAndRes.P_GetMemberInfo();
                    pMemberInfo.ddly = paramInfo.ddly;
                    pMemberInfo.orderNo = ticketInfo.OrderNo;
                    pMemberInfo.cardNo = vip.cardId.ToString();
                    pMemberInfo.sktno = ticketInfo.VellavanNo;
                    pMemberInfo.storeCode = ticketInfo.StoreCode;
                    pMemberInfo.condType = "99";
                    pMemberInfo.isNew = true;
                    if (!OrderProc.AddOrderMember(pMemberInfo, out vip, out msgInfo, -2))
                    {
                        return false;
                    }
                    ticketInfo.Vip = vip;
                }
                else
                {
                    ticketInfo.Vip = null;
                }

                // Same department prefix lookup as GetMultShopCartGoodsList, but keyed by
                // storeCode. Here departId becomes the deptId of a merged sub ticket.
                string subfhtcode = string.Empty;
                string cscmcdm = string.Empty;
                int departId = 0;
                //取数据
                OrderProc_SMG.GetCSMCDM(paramInfo.storeCode, ref subfhtcode, ref cscmcdm, ref departId);
                int _strlength = cscmcdm.Length;

                // Repeats the cart's department split on the order goods so that the sub ticket
                // numbering matches what the client was shown. The SubTicktInx and SubGoodsInx
                // written into each Goods stay on ticketInfo.GoodsList, which PreparePaymoney
                // receives later.
                List<Data.OrderCommReqAndRes.R_SubTicket> deprtList = new List<Data.OrderCommReqAndRes.R_SubTicket>();
                int deprrInx = 0;
                for (int i = 0; i < ticketInfo.GoodsList.Count; i++)
                {
                    bool deptBj = false;
                    int deptInx = 0;
                    CommonService.PubData.Goods goods = new CommonService.PubData.Goods();
                    goods = ticketInfo.GoodsList[i];
                    // When the first item matches the cscmcdm prefix, sub ticket 0 gets cscmcdm as
                    // its code and departId as its id. Otherwise it uses the item's own deptCode
                    // and DeptId.
                    if (deprtList.Count == 0)
                    {
                        Data.OrderCommReqAndRes.R_SubTicket subTicket = new Data.OrderCommReqAndRes.R_SubTicket();
                        if (!string.IsNullOrEmpty(cscmcdm) && goods.DeptCode.Substring(0, _strlength) == cscmcdm)
                        {
                            subTicket.deptCode = cscmcdm;
                            subTicket.deptId = departId;
                        }
                        else
                        {
                            subTicket.deptCode = goods.DeptCode;
                            subTicket.deptId = goods.DeptId;
                        }
                        subTicket.tcktInx = deprrInx.ToString();
                        deprtList.Add(subTicket);

                        goods.SubGoodsInx = 0;
                        goods.SubTicktInx = deprrInx;

                        // The R_OrderGoods entries are empty. Only their count matters, because
                        // the count gives the next item's SubGoodsInx within that sub ticket.
                        Data.OrderCommReqAndRes.R_OrderGoods goodsItem = new Data.OrderCommReqAndRes.R_OrderGoods();
                        subTicket.goodsList.Add(goodsItem);


                    }
                    else
                    {
                        // The match rule is the same as in GetMultShopCartGoodsList: equal
                        // deptCode, or a shared cscmcdm prefix. A deptCode shorter than cscmcdm
                        // throws in Substring.
                        for (int m = 0; m < deprtList.Count; m++)
                        {
                            if
                            (
                                (!string.IsNullOrEmpty((cscmcdm))
                                 && (deprtList[m].deptCode.Substring(0, _strlength) == goods.DeptCode.Substring(0, _strlength))
                                 && (goods.DeptCode.Substring(0, _strlength) == cscmcdm))
                                || (deprtList[m].deptCode == goods.DeptCode)
                            )
                            {
                                deptBj = true;
                                deptInx = m;
                                break;
                            }
                        }
                        if (deptBj)
                        {
                            // The first item is numbered 0. Every later item is numbered by the
                            // sub ticket's count before it is added, plus one.
                            goods.SubGoodsInx = deprtList[deptInx].goodsList.Count + 1;
                            goods.SubTicktInx = deptInx;

                            Data.OrderCommReqAndRes.R_OrderGoods goodsItem = new Data.OrderCommReqAndRes.R_OrderGoods();
                            deprtList[deptInx].goodsList.Add(goodsItem);

                        }
                        else
                        {
                            // deprrInx is incremented before being assigned, so it equals this sub
                            // ticket's position in deprtList.
                            Data.OrderCommReqAndRes.R_SubTicket subTicket = new Data.OrderCommReqAndRes.R_SubTicket();
                            subTicket.deptCode = goods.DeptCode;
                            subTicket.deptId = goods.DeptId;
                            deprrInx += 1;
                            subTicket.tcktInx = deprrInx.ToString();
                            deprtList.Add(subTicket);

                            goods.SubGoodsInx = subTicket.goodsList.Count + 1;
                            goods.SubTicktInx = deprrInx;

                            Data.OrderCommReqAndRes.R_OrderGoods goodsItem = new Data.OrderCommReqAndRes.R_OrderGoods();
                            subTicket.goodsList.Add(goodsItem);

                        }
                    }
                }
                //商品库存以及商品销售先对边界控制
                foreach (CommonService.PubData.Goods item in ticketInfo.GoodsList)
                {
                    // Stock is checked only for goods whose CtrlNegSell is 0 or less. The store
                    // configuration is read again for every such item. When MDDY_CFG.KCKZFS is 3
                    // and the store config's KCKZFS is 0 or 2, GoodsProc.CheckGoodsCanSaleCount
                    // validates the item against the whole goods list. Otherwise the sellable
                    // quantity from GetGoodsCanSaleCount is compared with the quantity summed by
                    // GetGoodsSaleCount. For example, 5 sellable against 6 ordered stops the
                    // order.
                    if (item.CtrlNegSell <= 0)
                    {
                        //库存控制到收银员
                        CommonService.Utils.Common.ConfigData.ConfigDataItem config_tmp = BaseService.Common.ConfigProc.GetConfigData(paramInfo.storeCode, out msgInfo);
                        if (mddyCfgInfo.KCKZFS == 3 && config_tmp != null && (config_tmp.KCKZFS == 0 || config_tmp.KCKZFS == 2))
                        {
                            string strMsg;
                            // This check passes the whole goods list and the item id, together
                            // with the sktno and order number that were stored in paramInfo after
                            // the order was created.
                            if (!GoodsProc.CheckGoodsCanSaleCount(paramInfo.storeCode, paramInfo.sktno, paramInfo.orderNo, ticketInfo.GoodsList, config_tmp.KCKZFS, out strMsg, item.Id))
                            {
                                msgInfo = ErrorMsg.E2001(strMsg);
                                return false;
                            }
                        }
                        else
                        {
                            //此处销售数量加上退货数量才是真正销售数量
                            double cangou = GoodsProc.GetGoodsCanSaleCount(item.Id, item.DeptId, item.CtrlNegSell, item.NegSell);

                            // GetGoodsSaleCount receives the whole goods list, so several lines of
                            // the same goods and department are counted against one sellable
                            // quantity.
                            double saleCount = OrderProc_SMG.GetGoodsSaleCount(Convert.ToInt32(paramInfo.storeCode), ticketInfo.GoodsList, item.Id, item.DeptId);
                            if (cangou < saleCount)
                            {
                                msgInfo = ErrorMsg.E2001("商品的销售数量" + saleCount + "超过了可销售数量" + cangou);
                                return false;
                            }
                        }
                    }
                }

                // The salesperson list is rebuilt from scratch. Each entry saved below is also
                // added here, so PreparePaymoney sees the same assignments that were written to
                // the database.
                ticketInfo.SalerInfoList = new List<Data.ShopEmployeeInfo>();
                // When the client supplies salespeople, it must send exactly one per sub ticket.
                // For example, 3 sub tickets with 2 salespeople is refused.
                if (paramInfo.personList != null && paramInfo.personList.Count > 0)
                {

                    //部类对应受理部类（水果，生鲜无导购营业员以商品对应营业员承担业绩）
                    if (deprtList.Count != paramInfo.personList.Count)
                    {
                        msgInfo = ErrorMsg.E2001("营业员信息有误");
                        return false;
                    }
                    // Each salesperson takes the tcktInx of the first sub ticket with an equal
                    // deptCode. A salesperson whose deptCode matches no sub ticket keeps the
                    // tcktInx the client sent.
                    for (int i = 0; i < paramInfo.personList.Count; i++)
                    {
                        foreach (Data.OrderCommReqAndRes.R_SubTicket item in deprtList)
                        {
                            if (paramInfo.personList[i].deptCode.Equals(item.deptCode))
                            {
                                paramInfo.personList[i].tcktInx = item.tcktInx;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    //收单台配置的营业员
                    if (string.IsNullOrEmpty(mddyCfgInfo.yyydm))
                    {
                        // Without client salespeople, the store configuration must name one in
                        // yyydm, and that person is assigned to every sub ticket.
                        msgInfo = ErrorMsg.E2001("营业员信息无效！");
                        return false;
                    }
                    CommonService.PubData.Person person;
                    // The salesperson is looked up with the order's store code and sktno. A failed
                    // lookup, or a null person, stops the order and logs the lookup message.
                    if (!BaseService.Common.PersonProc.GetPerson(ticketInfo.StoreCode, ticketInfo.VellavanNo, mddyCfgInfo.yyydm, 0, "2", out person, out msgInfo)
                       || person == null)
                    {

                        msgInfo = ErrorMsg.E2001("营业员信息查找失败！" + msgInfo.msg);
                        LogHelper.Info("MakeOrderPrepareInfo", "营业员信息查找失败！", msgInfo.msg ?? "");
                        return false;
                    }
                    // Builds one entry per sub ticket, all with the same personId but each with
                    // its own deptCode, deptId and tcktInx.
                    paramInfo.personList = new List<Data.SMG_DataReqAndRes.SMG_YYYInfo>();
                    foreach (Data.OrderCommReqAndRes.R_SubTicket item in deprtList)
                    {
                        Data.SMG_DataReqAndRes.SMG_YYYInfo ss = new Data.SMG_DataReqAndRes.SMG_YYYInfo() { deptCode = item.deptCode, deptId = item.deptId.ToString(), tcktInx = item.tcktInx, personId = person.PersonId.ToString() };
                        paramInfo.personList.Add(ss);
                    }
                }
                // All salesperson rows are written in one transaction, so a failure on any row
                // leaves none of them saved.
                IDataProvider provider = DbHelper.PosProvider();
                DbHelper.BeginTransaction(provider);
                try
                {
                    foreach (Data.SMG_DataReqAndRes.SMG_YYYInfo item in paramInfo.personList)
                    {
                        Data.ShopEmployeeInfo shopEmployeeInfoEx = new Data.ShopEmployeeInfo() { TicktInx = int.Parse(item.tcktInx), PersonId = int.Parse(item.personId), PersonDeptId = int.Parse(item.deptId) };
                        ticketInfo.SalerInfoList.Add(shopEmployeeInfoEx);
                        // The tcktInx, personId and deptId strings are parsed with int.Parse and
                        // Convert.ToInt32, so any non-numeric value throws. That exception reaches
                        // the rollback below.
                        result = OrderDB.SaveOrder_Person(provider, Convert.ToInt32(paramInfo.storeCode), paramInfo.sktno, paramInfo.orderNo, Convert.ToInt32(item.personId), Convert.ToInt32(item.tcktInx), Convert.ToInt32(item.deptId), 0, out msgInfo);
                        if (!result)
                        {
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    // The transaction is rolled back before the exception is rethrown. The outer
                    // catch then reports it as an E1002 message.
                    DbHelper.RollBackTransaction(provider);
                    throw;
                }
                // A false result from SaveOrder_Person ends the loop early. The rows already
                // written are discarded by this rollback.
                if (!result)
                {
                    DbHelper.RollBackTransaction(provider);
                    return false;
                }
                DbHelper.CommitTransaction(provider);

                // When the order already has a Skyid, its SKY record is loaded for the promotion
                // calculation. If that record is missing, the method stops with false.
                if (ticketInfo.Skyid > 0)
                {
                    ticketInfo.SKYInfo = OrderDB.GetOrderSKY(Convert.ToInt32(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
                    if (ticketInfo.SKYInfo == null)
                    {
                        return false;
                    }
                }

                //计算优惠
                List<Data.OrderCommReqAndRes.PreSaleDateItem> preSaleDateList = null;
                List<Data.OrderCommReqAndRes.R_PromationGoods> promationGoodsList = null;
                List<Data.OrderCommReqAndRes.R_PromationGoods> giftGoodsList = null;
                // PreparePaymoney computes the discounts on the fully assembled ticket: goods with
                // sub ticket indexes, member and salespeople. The pre-sale, promotion and gift
                // lists it returns are not used by this method.
                result = OrderProc.PreparePaymoney(ticketInfo, null, null, out msgInfo, out preSaleDateList, out promationGoodsList, out giftGoodsList);
                if (!result)
                {
                    return false;
                }
                orderNum = ticketInfo.OrderNo;
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("创建临时订单", "", ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// 获取临时订单信息(扫码购购物车信息)
        /// </summary>
        /// <param name="SMG_hyid"></param>
        /// <param name="storeCode"></param>
        /// <param name="ddly"></param>
        /// <param name="orderNo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static Data.SMG_DataReqAndRes.R_TempOrderDetalInfo GetTempOrderDetailInfo(string SMG_hyid, string storeCode, string ddly, string orderNo, out MsgInfo msgInfo)
        {
            // Returns the temporary order for the cart page. It loads the order with the status
            // filter "2" and flag -1, checks that it belongs to SMG_hyid, then lets
            // OrderQueryProc_SMG.GetTempOrderinfo fill the temporary-order fields.
            Data.SMG_DataReqAndRes.R_TempOrderDetalInfo info = null;
            msgInfo = null;
            if (string.IsNullOrEmpty(ddly))
            {
                msgInfo = ErrorMsg.E2001("查询临时订单信息业务无效");
                return info;
            }
            if (string.IsNullOrEmpty(SMG_hyid))
            {
                msgInfo = ErrorMsg.E3001();
                return info;
            }
            if (string.IsNullOrEmpty(storeCode))
            {
                msgInfo = ErrorMsg.E2001("分店无效");
                return info;
            }
            try
            {
                // Only orderNo, storeCode, ddly and status from this object are passed to the
                // query below; smgHyid is set on it but the ownership check is done separately.
                Data.OrderCommReqAndRes.P_QueryOrder queryOrderParam = new Data.OrderCommReqAndRes.P_QueryOrder();
                queryOrderParam.orderNo = orderNo;
                queryOrderParam.storeCode = storeCode;
                queryOrderParam.smgHyid = SMG_hyid;
                queryOrderParam.ddly = ddly;
                queryOrderParam.status = "2";
                // On a failed lookup msgInfo is expected to carry the reason, and its msg is
                // appended to the message.
                Data.TicketInfo ticketInfo = OrderDB.GetOrderInfoAllBase(Convert.ToInt32(queryOrderParam.storeCode), orderNo, ddly, out msgInfo, queryOrderParam.status, -1);
                if (ticketInfo == null)
                {
                    msgInfo = ErrorMsg.E2001("订单查询失败！" + msgInfo.msg);
                    return info;
                }
                // An order that belongs to a different member is refused with a mismatch message
                // rather than returned.
                if (ticketInfo.SMG_hyid.ToString() != SMG_hyid)
                {
                    msgInfo = ErrorMsg.E2001("订单查询失败！订单人员不匹配");
                    return info;
                }
                Data.SMG_DataReqAndRes.R_OrderDetalInfoBase baseInfo = OrderAssignBase(ticketInfo);
                // The JSON round trip turns the base view into the temporary-order type and copies
                // every field with a matching name.
                info = JsonHelper.FromJson<Data.SMG_DataReqAndRes.R_TempOrderDetalInfo>(JsonHelper.ToJson(baseInfo));

                OrderQueryProc_SMG.GetTempOrderinfo(info);
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("查询临时订单", "orderNo", ex);
            }
            return info;
        }
        /// <summary>
        /// 扫码购：生成订单
        /// </summary>
        /// <param name="SMG_hyid"></param>
        /// <param name="paramInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool MakeOrderConfirm(string SMG_hyid, Data.SMG_DataReqAndRes.P_ConfirmOrderCreateInfo paramInfo, out Data.SMG_DataReqAndRes.R_ConfirmOrderCreateInfo payInfo, out MsgInfo msgInfo)
        {
            // Turns a temporary order into one that is ready for payment. It checks stock, lets
            // OrderProc_SMG.MakeOrderConfirm save the confirmation, records coupon payments
            // through PaymentService and OrderAddPay, then records any other client payments. When
            // the remaining amount is zero, the order is committed at once. payInfo returns the
            // order number, the amount still payable and the store's first default payment method.
            msgInfo = null;
            payInfo = null;
            bool result = false;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("生成订单信息", "数据缺失", "");
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.tempOrderNum))
            {
                msgInfo = ErrorMsg.E2001("订单号无效");
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.ddly))
            {
                msgInfo = ErrorMsg.E2001("订单信息业务无效");
                return result;
            }
            if (string.IsNullOrEmpty(SMG_hyid))
            {
                msgInfo = ErrorMsg.E3001();
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.storeId) && string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("分店无效");
                return false;
            }
            else if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                paramInfo.storeCode = paramInfo.storeId;
            }

            // deliveryType must lie between -2 and 1 inclusive. For example, -3 or 2 is refused.
            if (paramInfo.deliveryType < -2 || paramInfo.deliveryType > 1)
            {
                msgInfo = ErrorMsg.E2001("配送方式选择错误");
                return result;
            }

            // Every coupon payment needs a non-negative numeric payType and payCode and a
            // non-empty payMoney. Convert.ToInt32 runs here, outside the try block, so a
            // non-numeric code throws to the caller.
            if (paramInfo.couponPayments != null)
            {
                foreach (Data.SMG_DataReqAndRes.CouponPayment_POS item in paramInfo.couponPayments)
                {
                    if (string.IsNullOrEmpty(item.payType) || Convert.ToInt32(item.payType) < 0)
                    {
                        msgInfo = ErrorMsg.E2001("优惠券付款方式类型无效！");
                        return false;
                    }
                    if (string.IsNullOrEmpty(item.payCode) || Convert.ToInt32(item.payCode) < 0)
                    {
                        msgInfo = ErrorMsg.E2001("优惠券付款方式代码无效！");
                        return false;
                    }
                    if (string.IsNullOrEmpty(item.payMoney))
                    {
                        msgInfo = ErrorMsg.E2001("优惠券付款方式金额无效！");
                        return false;
                    }
                }
            }

            // selfShopId defaults to "-1".
            if (string.IsNullOrEmpty(paramInfo.selfShopId))
            {
                paramInfo.selfShopId = "-1";
            }
            //保存自取信息需要的参数
            if (paramInfo.deliveryType != -1)
            {
                // Only deliveryType -1 keeps a client selfShopId. Every other type forces it back
                // to "-1".
                paramInfo.selfShopId = "-1";
            }

            // The temporary order number becomes the order number that every later call in this
            // method uses.
            paramInfo.orderNo = paramInfo.tempOrderNum;

            try
            {
                //获取收款台信息
                Data.SMG_Data.MDDY_CFG mddyCfgInfo = OrderService.Common.CommonProcSmg.GetMDDY_CFG(paramInfo.storeCode);
                // The store configuration must exist with a sktno, because its KCKZFS drives the
                // stock check below.
                if (mddyCfgInfo == null || string.IsNullOrEmpty(mddyCfgInfo.sktno))
                {
                    msgInfo = ErrorMsg.E2001("未找到此门店的相关配置！");
                    return false;
                }
                //创建订单信息
                Data.TicketInfo ticketInfo = OrderDB.GetOrderInfo(Convert.ToInt32(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
                if (ticketInfo == null)
                {
                    return false;
                }
                // Only orders with Status 2 or 5 pass. For example, Status 5 makes both
                // comparisons false and continues, while Status 3 is refused by the second
                // comparison.
                if (ticketInfo.Status != 2 && ticketInfo.Status != 5 || ticketInfo.Status == 3)
                {
                    msgInfo = ErrorMsg.E2001("此订单状态，不允许此操作！");
                    return false;
                }

                // The goods are reloaded from the order, not from the cart, so the confirmation
                // works on what MakeOrderPrepareInfo saved.
                ticketInfo.GoodsList = OrderDB.GetOrderGoodsList(Convert.ToInt32(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
                if (ticketInfo.GoodsList == null || ticketInfo.GoodsList.Count <= 0)
                {
                    return false;
                }
                // The paramInfo.sktno passed here is the client's value, because it is overwritten
                // with the order's sktno only further down.
                ticketInfo.PayList = OrderDB.GetOrderPayList(Convert.ToInt32(paramInfo.storeCode), paramInfo.orderNo, paramInfo.sktno, out msgInfo);

                // Same stock rule as in MakeOrderPrepareInfo, applied again because stock may have
                // changed since the temporary order was created.
                foreach (CommonService.PubData.Goods item in ticketInfo.GoodsList)
                {
                    if (item.CtrlNegSell <= 0)
                    {
                        //库存控制到收银员
                        CommonService.Utils.Common.ConfigData.ConfigDataItem config_tmp = BaseService.Common.ConfigProc.GetConfigData(paramInfo.storeCode, out msgInfo);
                        if (mddyCfgInfo.KCKZFS == 3 && config_tmp != null && (config_tmp.KCKZFS == 0 || config_tmp.KCKZFS == 2))
                        {
                            string strMsg;
                            if (!GoodsProc.CheckGoodsCanSaleCount(paramInfo.storeCode, paramInfo.sktno, paramInfo.orderNo, ticketInfo.GoodsList, config_tmp.KCKZFS, out strMsg, item.Id))
                            {
                                msgInfo = ErrorMsg.E2001(strMsg);
                                return false;
                            }
                        }
                        else
                        {
                            //此处销售数量加上退货数量才是真正销售数量
                            double cangou = GoodsProc.GetGoodsCanSaleCount(item.Id, item.DeptId, item.CtrlNegSell, item.NegSell);
                            double saleCount = OrderProc_SMG.GetGoodsSaleCount(Convert.ToInt32(paramInfo.storeCode), ticketInfo.GoodsList, item.Id, item.DeptId);
                            if (cangou < saleCount)
                            {
                                msgInfo = ErrorMsg.E2001("商品的销售数量" + saleCount + "超过了可销售数量" + cangou);
                                return false;
                            }
                        }
                    }
                }
                // The order's own sktno and Jlbh replace any client values before
                // OrderProc_SMG.MakeOrderConfirm runs.
                paramInfo.sktno = ticketInfo.VellavanNo;
                paramInfo.jlbh = ticketInfo.Jlbh.ToString();

                result = OrderProc_SMG.MakeOrderConfirm(SMG_hyid, paramInfo, out msgInfo);

                if (!result)
                {
                    return false;
                }
                // The amount starts as SaleMoney minus the recorded TotalSKJE. The payment steps
                // below replace it with the amountPayable that the payment calls report.
                payInfo = new Data.SMG_DataReqAndRes.R_ConfirmOrderCreateInfo()
                {
                    orderNum = ticketInfo.OrderNo,
                    amount = CommonUtils.MoneyToString(ticketInfo.SaleMoney - ticketInfo.TotalSKJE)
                };
                //默认收款方式
                List<Data.SMG_DataReqAndRes.SMG_PayItem> payList = OrderService.Common.CommonProcSmg.GetSKFSList(paramInfo.storeCode, paramInfo.ddly);
                // The first configured payment method for the store and ddly is offered as the
                // default for the next payment step.
                if (payList != null && payList.Count > 0)
                {
                    payInfo.paycode = payList[0].paycode;
                    payInfo.paytype = payList[0].paytype;
                }

                bool error = false;

                // Coupon payments are grouped by payCode. Each code gets one P_Payment_Consume
                // with its own GUID, holding one CardCoupon entry per coupon.
                List<CommonService.PubData.P_Payment_Consume> pConsumeList = new List<CommonService.PubData.P_Payment_Consume>();
                //保存优惠券收款
                if (paramInfo.couponPayments != null && paramInfo.couponPayments.Count > 0)
                {
                    // Coupon payments need the online member's card, because every CardCoupon
                    // carries its cardId and cardCode.
                    CommonService.CrmData.VipCard vip = OrderService.Common.GetWeiXinInfo.GetOnlineMember(Convert.ToInt32(paramInfo.storeCode), SMG_hyid, paramInfo.ddly);
                    if (vip == null)
                    {
                        msgInfo = ErrorMsg.E2001("会员信息无效！");
                        return false;
                    }
                    // couponPayItems adds up the coupon amounts per payCode. Each code's total is
                    // later sent as a single OrderAddPay line after its consume has been saved.
                    Dictionary<string, Data.OrderCommReqAndRes.PayItem> couponPayItems = new Dictionary<string, Data.OrderCommReqAndRes.PayItem>();
                    foreach (Data.SMG_DataReqAndRes.CouponPayment_POS yhqItem in paramInfo.couponPayments)
                    {
                        Data.OrderCommReqAndRes.PayItem couponPayItem;
                        if (!couponPayItems.TryGetValue(yhqItem.payCode, out couponPayItem))
                        {
                            couponPayItem = new Data.OrderCommReqAndRes.PayItem();
                            couponPayItems.Add(yhqItem.payCode, couponPayItem);
                        }
                        // The running total and the new payMoney are each converted with
                        // StringToMoney, added, scaled by 0.01 and turned back into a string. Two
                        // coupons with the same code therefore appear as one combined line.
                        couponPayItem.payAmount = ((CommonUtils.StringToMoney(couponPayItem.payAmount) + CommonUtils.StringToMoney(yhqItem.payMoney)) * 0.01).ToString();
                        couponPayItem.payCode = yhqItem.payCode;
                        couponPayItem.payType = yhqItem.payType;

                        CommonService.PubData.CardCoupon yhqTmp = new CommonService.PubData.CardCoupon()
                        {
                            couponType = int.Parse(yhqItem.couponType),
                            usedMoney = yhqItem.payMoney,
                            cardId = vip.cardId,
                            cardCode = vip.cardCode
                        };
                        // The search by code keeps one consume per payCode. A second coupon with
                        // the same code is added to the existing consume instead of creating a new
                        // one.
                        CommonService.PubData.P_Payment_Consume pConsume = pConsumeList.Find(m => m.code == yhqItem.payCode);
                        if (pConsume == null)
                        {
                            pConsume = new CommonService.PubData.P_Payment_Consume()
                            {
                                orderno = paramInfo.orderNo,
                                storeCode = paramInfo.storeCode,
                                type = int.Parse(yhqItem.payType),
                                code = yhqItem.payCode,
                                saleType = ticketInfo.Jylx,
                                guid = Guid.NewGuid().ToString("N")
                            };
                            pConsumeList.Add(pConsume);
                        }
                        pConsume.yhqCard.Add(yhqTmp);
                    }

                    if (pConsumeList.Count > 0)
                    {
                        CommonService.PubData.R_Payment_Consume consumeResult = null;
                        foreach (CommonService.PubData.P_Payment_Consume pay in pConsumeList)
                        {
                            // Each consume is saved before its payment line is added to the order.
                            // The first failure, in either call, sets error and stops the loop.
                            // Consumes not yet saved are still cancelled by the loop further down.
                            if (!PaymentService.BasePayment.SavePayment(pay, out consumeResult, out msgInfo))
                            {
                                error = true;
                                break;
                            }
                            Data.OrderCommReqAndRes.P_OrderAddPay couponAddPay = new Data.OrderCommReqAndRes.P_OrderAddPay()
                            {
                                payList = new List<Data.OrderCommReqAndRes.PayItem>(),
                                clearPay = false,
                                ddly = ticketInfo.Ddly.ToString(),
                                orderNo = ticketInfo.OrderNo,
                                storeCode = ticketInfo.StoreCode,
                                sktno = ticketInfo.VellavanNo
                            };
                            // The dictionary holds every code in pConsumeList, because both
                            // collections were filled by the same loop.
                            couponAddPay.payList.Add(couponPayItems[pay.code]);
                            Data.OrderCommReqAndRes.R_OrderAddPay couponAddPayResult;
                            if (!OrderCommProc.OrderAddPay(SMG_hyid, couponAddPay, out couponAddPayResult, out msgInfo))
                            {
                                error = true;
                                break;
                            }
                            // The amount shown to the client follows the consume result after each
                            // code is processed, so the last code processed sets it.
                            payInfo.amount = consumeResult.amountPayable;
                        }
                    }
                }

                // The other client payments are sent in a single OrderAddPay call. clearPay stays
                // false, so coupon lines added above are kept.
                if (paramInfo.payList!=null&& paramInfo.payList.Count>0)
                {
                    Data.OrderCommReqAndRes.P_OrderAddPay oaInfo = new Data.OrderCommReqAndRes.P_OrderAddPay()
                    {
                        payList = new List<Data.OrderCommReqAndRes.PayItem>(),
                        clearPay = false,
                        ddly = ticketInfo.Ddly.ToString(),
                        orderNo = ticketInfo.OrderNo,
                        storeCode = ticketInfo.StoreCode,
                        sktno = ticketInfo.VellavanNo
                    };
                    Data.OrderCommReqAndRes.R_OrderAddPay Raddpay;
                    foreach (Data.SMG_DataReqAndRes.SMG_PayItem item in paramInfo.payList)
                    {
                        Data.OrderCommReqAndRes.PayItem payitem = new Data.OrderCommReqAndRes.PayItem();
                        payitem.payAmount = item.payAmount;
                        payitem.payCode = item.paycode;
                        payitem.payType = item.paytype;
                        oaInfo.payList.Add(payitem);
                    }

                    result = OrderCommProc.OrderAddPay(SMG_hyid, oaInfo, out Raddpay, out msgInfo);
                    if (!result)
                    {
                        error = true;
                    }
                    // When the call succeeds, the remaining amount reported by OrderAddPay
                    // replaces the amount from the coupon step.
                    payInfo.amount = Raddpay.amountPayable;
                }

                // A failure while paying with coupons or other payments cancels every coupon
                // consume that was built, whether or not it was saved, and the confirmation then
                // reports false.
                if (error && pConsumeList != null && pConsumeList.Count > 0)
                {
                    foreach (CommonService.PubData.P_Payment_Consume pay in pConsumeList)
                    {
                        CommonService.PubData.R_Payment_Consume temp = null;
                        PaymentService.BasePayment.CancelPayment(pay, out temp, out msgInfo);
                    }

                    return false;
                }

                // Once coupons and payments leave nothing to pay, the order is committed here with
                // the fixed voucher member values shown, and no payment platform is called.
                if (CommonUtils.StringToMoney(payInfo.amount) == 0)
                {
                    Data.OrderCommReqAndRes.P_CommitOrder pComInfo = new Data.OrderCommReqAndRes.P_CommitOrder()
                    {
                        ddly = ticketInfo.Ddly.ToString(),
                        orderNo = ticketInfo.OrderNo,
                        storeCode = ticketInfo.StoreCode,
                        memberIdToGrantVoucher = "-100",
                        memberIdToReturnVoucher = "-100"
                    };
                    bool yinhui, cilent;
                    result = OrderProc.OrderCommit(pComInfo, out yinhui, out cilent, out msgInfo, null);
                    if (!result)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("创建正式订单", "", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 扫描购购物流程
        /// </summary>
        /// <param name="SMG_hyid"></param>
        /// <param name="paramInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool CreateOrderFast(string SMG_hyid, Data.SMG_DataReqAndRes.P_AddShopCartInfo paramInfo, out Data.SMG_DataReqAndRes.R_ConfirmOrderCreateInfo payInfo, out MsgInfo msgInfo)
        {
            // Creates a ready-to-pay order from one scanned barcode by chaining AddOrderCartGoods,
            // MakeOrderPrepareInfo and MakeOrderConfirm. Each step's failure is returned at once
            // with that step's msgInfo. payInfo from the confirmation is what the client uses to
            // pay.
            msgInfo = null;
            payInfo = null;
            bool result = false;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("快速开单", "数据缺失", "");
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.barcode))
            {
                msgInfo = ErrorMsg.E2001("条码无效");
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.ddly))
            {
                msgInfo = ErrorMsg.E2001("订单来源无效");
                return result;
            }
            if (string.IsNullOrEmpty(SMG_hyid))
            {
                msgInfo = ErrorMsg.E3001();
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.storeId) && string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("分店无效");
                return false;
            }
            else if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                paramInfo.storeCode = paramInfo.storeId;
            }
            if (string.IsNullOrEmpty(paramInfo.count))
            {
                paramInfo.count = "1";
            }
            try
            {
                string  goodsGuid = string.Empty;

                //添加商品
                result = AddOrderCartGoods(SMG_hyid, paramInfo, out goodsGuid, out msgInfo);

                // AddOrderCartGoods repeats the same validation and count default, so the fallback
                // storeCode set above is what it receives.
                if (!result)
                {
                    return result;
                }
                // The temporary order is built from the cart lines fetched with selbj 1, so any
                // other selected cart lines are included along with the scanned item.
                Data.SMG_DataReqAndRes.P_TempOrderCreateInfo paramInfoTemp = new Data.SMG_DataReqAndRes.P_TempOrderCreateInfo()
                {
                    ddly = paramInfo.ddly,
                    storeId = paramInfo.storeId,
                    storeCode = paramInfo.storeCode,
                    sktno = paramInfo.sktno
                };
                string orderNum = "";
                //创建临时订单
                result = MakeOrderPrepareInfo(SMG_hyid, paramInfoTemp, out orderNum, out msgInfo);

                // orderNum holds the temporary order number only when this call succeeded, and
                // that number is handed to the confirmation as tempOrderNum.
                if (!result)
                {
                    return result;
                }

                //创建订单信息
                Data.SMG_DataReqAndRes.P_ConfirmOrderCreateInfo confirmInfo = new Data.SMG_DataReqAndRes.P_ConfirmOrderCreateInfo()
                {
                    ddly = paramInfo.ddly,
                    storeId = paramInfo.storeId,
                    storeCode = paramInfo.storeCode,
                    dhfs = "8",
                    tempOrderNum = orderNum,
                    deliveryType = -2//快速开单店内自取
                };
                //生成订单信息
                result = MakeOrderConfirm(SMG_hyid, confirmInfo, out payInfo, out msgInfo);

                // The confirmation is made with dhfs "8" and deliveryType -2, with no coupons or
                // client payments, so payInfo reports the full remaining amount unless the order
                // totals zero.
                if (!result)
                {
                    return result;
                }

            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("快速开单", "", ex);
            }

            return true;
        }

        /// <summary>
        /// 订单取消接口
        /// </summary>
        /// <param name="SMG_hyid"></param>
        /// <param name="ddly"></param>
        /// <param name="storeCode"></param>
        /// <param name="orderNo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool CancelOrder(string SMG_hyid, string ddly, string storeCode, string orderNo, out MsgInfo msgInfo)
        {
            // Cancels a scan-to-buy order for its owner. Completed orders are refused, and an
            // order that is already cancelled returns true without changes. An order with any
            // payment type other than CASH, BANK, MONEYAPP and EBT is refused, and each CASH, BANK
            // or coded MONEYAPP payment must pass the CRM check. Only then is the status set to
            // CANCEL in a transaction.
            msgInfo = null;
            bool result = false;

            if (string.IsNullOrEmpty(orderNo))
            {
                msgInfo = ErrorMsg.E2001("订单号无效");
                return result;
            }
            if (string.IsNullOrEmpty(ddly))
            {
                msgInfo = ErrorMsg.E2001("订单信息业务无效");
                return result;
            }
            if (string.IsNullOrEmpty(SMG_hyid))
            {
                msgInfo = ErrorMsg.E3001();
                return result;
            }
            if (string.IsNullOrEmpty(storeCode))
            {
                msgInfo = ErrorMsg.E2001("分店无效");
                return false;
            }
            try
            {
                // The order is read without a ddly filter, so ownership is checked by SMG_hyid
                // alone.
                Data.TicketInfo ticketInfo = OrderDB.GetOrderInfo(Convert.ToInt32(storeCode), orderNo, out msgInfo);
                if (ticketInfo == null)
                {
                    return false;
                }
                if (ticketInfo.SMG_hyid.ToString() != SMG_hyid)
                {
                    msgInfo = ErrorMsg.E2001("订单查询失败！订单人员不匹配");
                    return false;
                }
                if (ticketInfo.Status == 1)
                {
                    msgInfo = ErrorMsg.E2001("此订单已完成，不允许撤销！");
                    return false;
                }
                //撤销过
                if (ticketInfo.Status == 4)
                {
                    // Status 4 returns true, so cancelling a second time succeeds without touching
                    // the database.
                    return true;
                }
                //获取已付的收款方式
                List<CommonService.PubData.TicketPayItem> payedList = OrderDB.GetOrderPayList(Convert.ToInt32(storeCode), orderNo, ticketInfo.VellavanNo, out msgInfo);
                // Payments are read with the order's sktno. An order with no payments goes
                // straight to the status change.
                if (payedList != null && payedList.Count > 0)
                {
                    // A single payment of a type outside CASH, BANK, MONEYAPP and EBT refuses the
                    // whole cancellation with the "partly paid" message, before any CRM check
                    // runs.
                    bool partBj = false;
                    foreach (CommonService.PubData.TicketPayItem pay in payedList)
                    {
                        if (pay.PayType != (int)CommonService.PubData.PayType.PAY_CASH && pay.PayType != (int)CommonService.PubData.PayType.PAY_BANK && pay.PayType != (int)CommonService.PubData.PayType.PAY_MONEYAPP && pay.PayType != (int)CommonService.PubData.PayType.PAY_EBT)
                        {
                            partBj = true;
                            break;
                        }
                    }
                    if (partBj)
                    {
                        msgInfo = ErrorMsg.E2001("订单已经部分付款，不能取消！");
                        return false;
                    }
                    foreach (CommonService.PubData.TicketPayItem pay in payedList)
                    {
                        string errMsg = "";
                        // CASH and BANK payments need CheckCRMJYBZIsExist to return true for their
                        // cancel type and the order's sktno and Jlbh. A false result stops the
                        // cancellation with errMsg.
                        if (pay.PayType == (int)CommonService.PubData.PayType.PAY_CASH)
                        {
                            //取消储值退款
                            if (!CrmDeal.CheckCRMJYBZIsExist(ticketInfo.VellavanNo, (int)CrmCancelType.CASH, ticketInfo.Jlbh, out errMsg))
                            {
                                msgInfo = ErrorMsg.E2001("订单取消失败！" + errMsg);
                                return false;
                            }
                        }
                        else if (pay.PayType == (int)CommonService.PubData.PayType.PAY_BANK)
                        {
                            //返储值对应
                            if (!CrmDeal.CheckCRMJYBZIsExist(ticketInfo.VellavanNo, (int)CrmCancelType.BANK, ticketInfo.Jlbh, out errMsg))
                            {
                                msgInfo = ErrorMsg.E2001("订单取消失败！" + errMsg);
                                return false;
                            }
                        }
                        else if (pay.PayType == (int)CommonService.PubData.PayType.PAY_MONEYAPP && pay.Iscoded == 1)
                        {
                            //返储值对应
                            if (CrmDeal.CheckCRMJYBZIsExist(ticketInfo.VellavanNo, (int)CrmCancelType.MONEYAPPCODE, ticketInfo.Jlbh, out errMsg))
                            {
                                // For MONEYAPP payments with Iscoded 1, the cancellation stops
                                // when CheckCRMJYBZIsExist returns true. EBT payments and uncoded
                                // MONEYAPP payments are not checked.
                                msgInfo = ErrorMsg.E2001("订单取消失败！" + errMsg);
                                return false;
                            }
                        }
                    }
                }
                // The status change runs in its own transaction. Any exception inside it rolls
                // back and returns false without setting a message.
                IDataProvider provider = DbHelper.PosProvider();
                try
                {
                    DbHelper.BeginTransaction(provider);
                    bool updateResult = OrderDB.ChangeOrderStatus(provider, Convert.ToInt32(storeCode), orderNo, OrderStatus.CANCEL, out msgInfo);
                    // A false result whose msgInfo.code is "-1" still commits and returns true.
                    // Any other failure code rolls back.
                    if (!updateResult && msgInfo.code != "-1")
                    {
                        //如果返回结果错误并且不是-1代码，都认为数据库操作失败
                        DbHelper.RollBackTransaction(provider);
                        return false;
                    }
                    DbHelper.CommitTransaction(provider);
                }
                catch (Exception)
                {
                    DbHelper.RollBackTransaction(provider);
                    return false;
                }

            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("创建临时订单", "", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 扫码购订单列表
        /// </summary>
        /// <param name="SMG_hyid"></param>
        /// <param name="storeCode"></param>
        /// <param name="pageNo"></param>
        /// <param name="pageSize"></param>
        /// <param name="ddly"></param>
        /// <param name="ordertype"></param>
        /// <param name="totalCount"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static List<Data.SMG_DataReqAndRes.R_OrderDetalInfo> GetOrderTypeList(string SMG_hyid, string storeCode, string pageNo, string pageSize, string ddly, string ordertype, out int totalCount, out MsgInfo msgInfo)
        {
            // Returns one page of the member's orders of the given ordertype as full detail views,
            // built one by one through GetOrderDetailInfo.
            msgInfo = null;
            totalCount = 0;

            int _pageSize = 0;
            int _pageNo = 1;
            List<Data.SMG_DataReqAndRes.R_OrderDetalInfo> info = null;
            if (string.IsNullOrEmpty(ddly))
            {
                msgInfo = ErrorMsg.E2001("订单来源无效");
                return info;
            }
            if (string.IsNullOrEmpty(SMG_hyid))
            {
                msgInfo = ErrorMsg.E3001();
                return info;
            }
            if (string.IsNullOrEmpty(storeCode))
            {
                msgInfo = ErrorMsg.E2001("分店无效");
                return info;
            }
            // A pageNo that does not parse becomes 1, and a pageSize that does not parse becomes
            // 10.
            if (!int.TryParse(pageNo, out _pageNo))
            {
                _pageNo = 1;
            }
            if (!int.TryParse(pageSize, out _pageSize))
            {
                _pageSize = 10;
            }

            // A pageNo of 0 or less becomes 1. A negative pageSize becomes 10, while a pageSize of
            // 0 is passed through unchanged.
            if (_pageNo <= 0) _pageNo = 1;
            if (_pageSize < 0) _pageSize = 10;

            try
            {
                // When the page query finds no orders, info stays null and msgInfo keeps the
                // query's message.
                List<Data.QueryData> orderList = OrderQueryProc_SMG.GetOrderNoListByType(SMG_hyid, storeCode, _pageNo, _pageSize, ddly, ordertype, out msgInfo);

                if (orderList == null || orderList.Count <= 0)
                {
                    return info;
                }
                info = new List<Data.SMG_DataReqAndRes.R_OrderDetalInfo>();
                foreach (Data.QueryData item in orderList)
                {
                    // A failure on one order is logged and that order is left out, so the rest of
                    // the page is still returned.
                    try
                    {
                        Data.SMG_DataReqAndRes.R_OrderDetalInfo order = GetOrderDetailInfo(SMG_hyid, storeCode, ddly, item.orderNo, out msgInfo, item.flag);
                        if (order != null)
                        {
                            info.Add(order);
                        }
                    }
                    catch (Exception er)
                    {
                        LogHelper.Error("GetOrderTypeList" + item.orderNo, er);
                    }
                }
                // totalCount is the number of details built for this page, not a total over all
                // pages.
                totalCount = info.Count;
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("获取订单列表", "", ex);
            }
            return info;
        }

        /// <summary>
        /// 获取订单统一接口（该接口包含：订单详情页、订单撤销、支付完成、等待支付） v4添加配送方式
        /// </summary>
        /// <param name="SMG_hyid"></param>
        /// <param name="storeCode"></param>
        /// <param name="ddly"></param>
        /// <param name="orderNo"></param>
        /// <param name="msgInfo"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        public static Data.SMG_DataReqAndRes.R_OrderDetalInfo GetOrderDetailInfo(string SMG_hyid, string storeCode, string ddly, string orderNo, out MsgInfo msgInfo, int flag = -1)
        {
            // Loads one order in full for its owner and converts it with OrderAssign. It then adds
            // delivery and self-pickup details, store name and invoice flags.
            Data.SMG_DataReqAndRes.R_OrderDetalInfo info = null;
            msgInfo = null;
            if (string.IsNullOrEmpty(ddly))
            {
                msgInfo = ErrorMsg.E2001("查询订单详情信息业务无效");
                return info;
            }
            if (string.IsNullOrEmpty(SMG_hyid))
            {
                msgInfo = ErrorMsg.E3001();
                return info;
            }
            if (string.IsNullOrEmpty(storeCode))
            {
                msgInfo = ErrorMsg.E2001("分店无效");
                return info;
            }
            if (string.IsNullOrEmpty(orderNo))
            {
                msgInfo = ErrorMsg.E2001("小票号无效");
                return info;
            }
            try
            {
                // The default flag -1 means "look it up": GetOrderFlag finds the flag for the
                // order. GetOrderTypeList skips this lookup by passing the flag from its query
                // row.
                if (flag == -1)
                {
                    OrderDB.GetOrderFlag(storeCode, orderNo, "", "", ddly, out flag);
                }
                // The status filter is empty here, so orders in any status are returned, unlike
                // the "2" filter used for temporary orders.
                Data.TicketInfo ticketInfo = OrderDB.GetOrderInfoAllBase(Convert.ToInt32(storeCode), orderNo, ddly, out msgInfo, "", flag);
                if (ticketInfo == null)
                {
                    msgInfo = ErrorMsg.E2001("订单查询失败！" + msgInfo.msg);
                    return info;
                }
                // SMG_hyid is compared as a string, so the stored id must format exactly as the
                // caller's value.
                if (ticketInfo.SMG_hyid.ToString() != SMG_hyid)
                {
                    msgInfo = ErrorMsg.E2001("订单查询失败！订单人员不匹配");
                    return info;
                }
                info = OrderAssign(ticketInfo);

                // Delivery and self-pickup details are written straight into the view's fields
                // through out parameters, using the same flag.
                OrderQueryProc_SMG.GetOrder_DeliveryInfo_SelfShopInfo(ticketInfo, out info.deliveryInfo, out info.selfShopInfo, flag);
                // Both invoice flags start at "0". Only showInvoiceFlag is replaced from the store
                // configuration, and only when that configuration exists.
                info.showInvoiceFlag = "0";
                info.invoiceFlag = "0";
                Data.SMG_Data.MDDY_CFG mddyInfo = OrderService.Common.CommonProcSmg.GetMDDY_CFG(info.storeId);
                if (mddyInfo != null)
                {
                    info.storeName = mddyInfo.mdmc;
                    info.showInvoiceFlag = mddyInfo.KPQKXSBJ.ToString();
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("查询订单详情", orderNo, ex);
            }
            return info;
        }
        /// <summary>
        /// 扫码购：更新订单配送信息
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool UpdateOrder_Delivery(string smg_hyid, Data.SMG_DataReqAndRes.P_UpdateOrderDeliveryInfo paramInfo, out MsgInfo msgInfo)
        {
            // Checks the delivery details and delegates the update to
            // OrderProc_SMG.UpdateOrder_Delivery once the order's sktno and Jlbh are known.
            // Completed orders are refused.
            msgInfo = null;
            bool result = false;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("更新订单配送信息", "数据缺失", "");
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.ddly))
            {
                msgInfo = ErrorMsg.E2001("更新订单配送信息", "订单来源无效", "");
                return result;
            }
            if (paramInfo.deliveryInfo == null)
            {
                msgInfo = ErrorMsg.E2001(" 更新订单配送信息", "配送信息无效", "");
                return result;
            }
            // For a ddly accepted by CheckXCX, a member id and a deliveryGUID are both required.
            if (OrderCommProc.CheckXCX(paramInfo.ddly))
            {
                if (string.IsNullOrEmpty(smg_hyid))
                {
                    msgInfo = ErrorMsg.E3001();
                    return result;
                }
                if (string.IsNullOrEmpty(paramInfo.deliveryInfo.deliveryGUID))
                {
                    msgInfo = ErrorMsg.E2001(" 更新订单配送信息", "数据缺失", "");
                    return result;
                }
            }

            // Without a deliveryGUID, the address must be given in full: receiver address, phone
            // and name, plus the orderer's name and phone.
            if (string.IsNullOrEmpty(paramInfo.deliveryInfo.deliveryGUID))
            {
                if ((string.IsNullOrEmpty(paramInfo.deliveryInfo.recvAddress) || string.IsNullOrEmpty(paramInfo.deliveryInfo.recvMphone) || string.IsNullOrEmpty(paramInfo.deliveryInfo.recvUserName)))
                {
                    msgInfo = ErrorMsg.E2001("更新订单配送信息", "收货人信息无效", "");
                    return result;
                }
                if ((string.IsNullOrEmpty(paramInfo.deliveryInfo.userName) || string.IsNullOrEmpty(paramInfo.deliveryInfo.userMphone)))
                {
                    msgInfo = ErrorMsg.E2001("更新订单配送信息", "订货人信息无效", "");
                    return result;
                }
            }
            if (string.IsNullOrEmpty(paramInfo.storeCode) && string.IsNullOrEmpty(paramInfo.storeId))
            {
                msgInfo = ErrorMsg.E2001("分店无效");
                return false;
            }
            else if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                paramInfo.storeCode = paramInfo.storeId;
            }
            // Either orderNum or orderNo is accepted. orderNum is copied into orderNo when orderNo
            // is empty.
            if (string.IsNullOrEmpty(paramInfo.orderNum) && string.IsNullOrEmpty(paramInfo.orderNo))
            {
                msgInfo = ErrorMsg.E2001("小票号无效");
                return false;
            }
            else if (string.IsNullOrEmpty(paramInfo.orderNo))
            {
                paramInfo.orderNo = paramInfo.orderNum;
            }

            try
            {
                // The lookup is filtered by ddly, so an order from a different ddly is reported as
                // not found.
                Data.TicketInfo ticketInfo = OrderDB.GetOrderInfo(Convert.ToInt32(paramInfo.storeCode), paramInfo.orderNo, out msgInfo, "",paramInfo.ddly);
                if (ticketInfo == null)
                {
                    msgInfo = ErrorMsg.E2001("订单查询失败！" + msgInfo.msg);
                    return result;
                }
                if (ticketInfo.Status == 1)
                {
                    msgInfo = ErrorMsg.E2001("订单已完成！不允许修改配送地址");
                    return result;
                }
                // The order's sktno and Jlbh are copied into paramInfo because the delegate uses
                // them to identify the order.
                paramInfo.sktno = ticketInfo.VellavanNo;
                paramInfo.jlbh = ticketInfo.Jlbh.ToString();

                result = OrderProc_SMG.UpdateOrder_Delivery(smg_hyid, paramInfo, out msgInfo);

            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("购物车操作", "", ex);
                return false;
            }

            return result;
        }
        /// <summary>
        /// 微信支付和支付宝参数获取（以非独立会员）
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="resultInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool GetPreparePayInfo_WX_ZFB(string smg_hyid, Data.SMG_DataReqAndRes.P_PaymentWeixinParamInfo paramInfo, out Data.SMG_DataReqAndRes.R_PaymentParamInfo resultInfo, out MsgInfo msgInfo)
        {
            // Prepares an online payment for the remaining amount of an order. It first asks
            // CheckOrderBankPay whether the order is already paid, then checks the status, stock
            // and amount. It builds a platform order number, gets the prepay parameters from
            // WeChat (ddly "13") or Alipay (ddly "12"), and records them with UpdateSMG_FKFS so
            // that the later checks can find the trade. Any other ddly leaves result false.
            msgInfo = null;
            resultInfo = null;
            bool result = false;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("支付信息丢失");
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.orderNum) || string.IsNullOrEmpty(paramInfo.amount) || string.IsNullOrEmpty(paramInfo.paycode) || string.IsNullOrEmpty(paramInfo.paytype))
            {
                msgInfo = ErrorMsg.E2001("支付信息丢失");
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.ddly))
            {
                msgInfo = ErrorMsg.E2001("订单来源无效");
                return result;
            }
            if (string.IsNullOrEmpty(smg_hyid))
            {
                msgInfo = ErrorMsg.E3001();
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.storeId) && string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("订单支付", "分店号缺少", "");
                return result;
            }
            else if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                paramInfo.storeCode = paramInfo.storeId;
            }
            // orderNum is required above and becomes orderNo when orderNo is empty. Later lookups
            // read orderNo, while CheckOrderBankPay and UpdateSMG_FKFS use orderNum.
            if (string.IsNullOrEmpty(paramInfo.orderNo))
            {
                paramInfo.orderNo = paramInfo.orderNum;
            }
            try
            {
                // CheckOrderBankPay also queries the earlier trades recorded for the order and may
                // add their payments or commit the order. A 0 result means nothing is left to pay,
                // so no new trade is started.
                int query = CheckOrderBankPay(smg_hyid,paramInfo.storeCode, paramInfo.orderNum, paramInfo.ddly ,out msgInfo,false);
                if (query == 0)
                {
                    msgInfo = ErrorMsg.E2001("该订单已支付，不能继续支付");
                    return result;
                }
                 // Messages left by the payment check are dropped so that they cannot leak into
                 // this method's result.
                 msgInfo = null;
                //获取收款台信息
                Data.SMG_Data.MDDY_CFG mddyCfgInfo = OrderService.Common.CommonProcSmg.GetMDDY_CFG(paramInfo.storeCode);
                if (mddyCfgInfo == null)
                {
                    msgInfo = ErrorMsg.E2001("无效的收款台配置");
                    return false;
                }

                Data.TicketInfo ticketInfo = OrderDB.GetOrderInfo(Convert.ToInt32(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
                if (ticketInfo == null)
                {
                    return false;
                }
                // Orders with Status 2, 3 or 5 may be paid. Any other status is refused.
                if (ticketInfo.Status != 2 && ticketInfo.Status != 5 && ticketInfo.Status != 3)
                {
                    msgInfo = ErrorMsg.E2001("此订单状态，不允许此操作！");
                    return false;
                }

                ticketInfo.GoodsList = OrderDB.GetOrderGoodsList(Convert.ToInt32(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
                if (ticketInfo.GoodsList.Count <= 0)
                {
                    return false;
                }

                //商品库存以及商品销售先对边界控制
                foreach (CommonService.PubData.Goods item in ticketInfo.GoodsList)
                {

                    // Same stock rule as in MakeOrderPrepareInfo, checked once more just before
                    // money is requested.
                    if (item.CtrlNegSell <= 0)
                    {
                        //库存控制到收银员
                        CommonService.Utils.Common.ConfigData.ConfigDataItem config_tmp = BaseService.Common.ConfigProc.GetConfigData(paramInfo.storeCode, out msgInfo);
                        if (mddyCfgInfo.KCKZFS == 3 && config_tmp != null && (config_tmp.KCKZFS == 0 || config_tmp.KCKZFS == 2))
                        {
                            string strMsg;
                            if (!GoodsProc.CheckGoodsCanSaleCount(paramInfo.storeCode, paramInfo.sktno, paramInfo.orderNo, ticketInfo.GoodsList, config_tmp.KCKZFS, out strMsg, item.Id))
                            {
                                msgInfo = ErrorMsg.E2001(strMsg);
                                return false;
                            }
                        }
                        else
                        {
                            //此处销售数量加上退货数量才是真正销售数量
                            double cangou = GoodsProc.GetGoodsCanSaleCount(item.Id, item.DeptId, item.CtrlNegSell, item.NegSell);

                            double saleCount = OrderProc_SMG.GetGoodsSaleCount(Convert.ToInt32(paramInfo.storeCode), ticketInfo.GoodsList, item.Id, item.DeptId);
                            if (cangou < saleCount)
                            {
                                msgInfo = ErrorMsg.E2001("商品的销售数量" + saleCount + "超过了可销售数量" + cangou);
                                return false;
                            }
                        }
                    }
                }

                ticketInfo.PayList = OrderDB.GetOrderPayList(Convert.ToInt32(paramInfo.storeCode), paramInfo.orderNo, paramInfo.sktno, out msgInfo);
                // The amount still due is transport fee plus sale money minus amounts already
                // received. For example, TransportFee 500, SaleMoney 10000 and TotalSKJE 2000 give
                // 8500. The client's amount must convert to exactly that value.
                int needPayAmount = ticketInfo.TransportFee + ticketInfo.SaleMoney - ticketInfo.TotalSKJE;
                LogHelper.Info("GetPreparePayInfo", "获取支付参数！" + paramInfo.orderNum, "前端微信支付金额：" + CommonUtils.StringToMoney(paramInfo.amount) + "，总支付金额:" + ticketInfo.SaleMoney + ",剩余应付金额：" + needPayAmount);

                //检查支付金额
                if (needPayAmount != CommonUtils.StringToMoney(paramInfo.amount))
                {
                    msgInfo = ErrorMsg.E2001("微信支付金额错误");
                    return result;
                }

                // The two-hour default is replaced by parsing paytimeout. A TimeSpan tick is 100
                // ns, so 3.6e10 ticks is one hour, and "2" gives 7.2e10 ticks, the same two hours.
                TimeSpan timeout = new TimeSpan(2, 0, 0);
                string paytimeout = "2";
                double paytimeoutTimeout;
                if (double.TryParse(paytimeout, out paytimeoutTimeout))
                {
                    timeout = new TimeSpan((long)(paytimeoutTimeout * 3.6e+10));
                }

                // The timestamp uses a fixed culture and the format yyyyMMddHHmmss, which always
                // produces 14 digits.
                CultureInfo cinfo = CultureInfo.CreateSpecificCulture("en-US");//以en-US格式显示时间
                string format = "yyyyMMddHHmmss";//自定义格式。
                string dt = DateTime.Now.ToString(format, cinfo);

                string paddedSktno = "";
                string sktno = "";
                string orderNumber = "";
                string paddedStoreCode = "";
                sktno = ticketInfo.VellavanNo;
                // sktno is left-padded to six characters. The store code is left-padded to three,
                // and a longer store code keeps only its last three characters: "7" becomes "007"
                // and "1234" becomes "234".
                paddedSktno = sktno.PadLeft(6, '0');

                paddedStoreCode = paramInfo.storeCode.PadLeft(3, '0');
                if (paddedStoreCode.Length > 3)
                    paddedStoreCode = paddedStoreCode.Substring(paddedStoreCode.Length - 3, 3);

                // The platform order number is the 14-digit timestamp, then the 3-character store
                // code, then the 6-character sktno, then Jlbh. HasPay and HasPayNew read the store
                // code at offset 14, the sktno at offset 17 and Jlbh from offset 23.
                orderNumber = dt + paddedStoreCode + paddedSktno + ticketInfo.Jlbh;


                // Je is the client amount converted with StringToMoney. It was already checked
                // against needPayAmount, so it equals the amount due.
                PayInfo payInfo = new PayInfo
                {
                    TimeOut = timeout,
                    Currency = (CurrencyType)0,
                    Ip = paramInfo.clientip,
                    Je = CommonUtils.StringToMoney(paramInfo.amount),
                    OrderTime = DateTime.Now,
                    OrderNumber = orderNumber,
                    SpName = "微信扫码购"
                };
                if (paramInfo.ddly == "12")
                {
                    payInfo.SpName = "支付宝扫码购";
                }
                string nonce_str = "";
                CallBackInfo cbi = new CallBackInfo();

                // Payment parameters are looked up by paycode, store and ddly. Both platform
                // branches read their settings from this object.
                PayBaseInfo pbinfo = OrderService.Common.CommonProcSmg.GetPayBaseInfo(paramInfo.paycode, paramInfo.storeCode, paramInfo.ddly);

                if (paramInfo.ddly == "13")//微信
                {
                    nonce_str = CommonUtil.CreateNoncestr();
                    string ip = payInfo.Ip;

                    PayLib lib = new PayLib(pbinfo);

                    EwmInfo ewmInfo = new EwmInfo();
                    // The request parameters are kept in a SortedDictionary, so they are always
                    // ordered by key whatever order they were added in.
                    SortedDictionary<string, string> dic = new SortedDictionary<string, string>();
                    dic.Add("Body", payInfo.SpName);
                    dic.Add("Nonce_str", nonce_str);
                    dic.Add("Out_trade_no", payInfo.OrderNumber);
                    dic.Add("Total_fee", payInfo.Je.ToString());


                    // For terminalType "8", the payer's openid is taken from the stored member
                    // record. If that record has no openid, it comes from a session obtained with
                    // the client's code. Other terminals send the client IP instead.
                    if (paramInfo.terminalType == "8")
                    {
                        string openid = string.Empty;
                        Data.SMG_Data.HYXX_SMG object_Hyxx = null;
                        object_Hyxx = OrderService.Common.GetWeiXinInfo.GetWeiXinHyxxTable(ticketInfo.Ddly.ToString(), "", "", smg_hyid);
                        if (object_Hyxx == null || string.IsNullOrEmpty(object_Hyxx.openId))
                        {
                            // A failed session lookup returns false with the message from the
                            // session call.
                            WeiXinApi.WeiXinXcxSessionInfo xcxSession = OrderService.Common.GetWeiXinInfo.GetWexinXCXSessionInfo(paramInfo.ddly, paramInfo.code, out msgInfo);
                            if (xcxSession == null)
                            {
                                return result;
                            }
                            openid = xcxSession.openid;
                        }
                        else
                        {
                            openid = object_Hyxx.openId;
                        }
                        dic.Add("SubOpenid", openid);
                    }
                    else
                    {
                        dic.Add("Spbill_create_ip",ip);
                    }

                    ewmInfo.AppPram = dic;
                    // GetEwm asks the platform for prepay data. Any type other than Success
                    // returns false with the platform's message.
                    cbi = lib.GetEwm(ewmInfo);
                    if (cbi.Type != SuccessType.Success)
                    {
                        msgInfo = ErrorMsg.E2001(cbi.Msg);
                        return result;
                    }
                    // result is set true before the database write and reset to false if that
                    // write fails, so success needs both the platform call and the write.
                    result = true;
                    // The record stores the payment method, orderNum, nonce_str, the CupReserved
                    // value and the PayInfo that holds the platform order number.
                    // CheckOrderBankPay reads this record later to query the trade. CupReserved2
                    // is what the client receives.
                    if (OrderProc_DB_SMG.UpdateSMG_FKFS(paramInfo.storeCode, paramInfo.paycode, paramInfo.paytype, "0", paramInfo.orderNum, nonce_str, cbi.CupReserved, sktno, ticketInfo.Jlbh, payInfo, ""))
                    {
                        resultInfo = new Data.SMG_DataReqAndRes.R_PaymentParamInfo()
                        {
                            result = "0",
                            orderNum = paramInfo.orderNum,
                            payParanStr = cbi.CupReserved2
                        };
                        result = true;
                    }
                    else
                    {
                        msgInfo = ErrorMsg.E2001("微信支付参数写付款方式异常");
                        LogHelper.Info("GetPreparePayInfo", "GetPreparePayInfo" + paramInfo.orderNo, "写SMG_FKFS异常!");
                        result = false;
                    }
                }
                else if (paramInfo.ddly == "12")//支付宝
                {
                    // The Alipay settings TOKEN, PID and SUBPID are read only when present. A
                    // missing key leaves the value empty.
                    string TOKEN = "";
                    string PID = "";
                    string SUBPID = "";
                    if (pbinfo.AppPram.ContainsKey("TOKEN"))
                    {
                        TOKEN = pbinfo.AppPram["TOKEN"];
                    }
                    if (pbinfo.AppPram.ContainsKey("PID"))
                    {
                        PID = pbinfo.AppPram["PID"];
                    }
                    if (pbinfo.AppPram.ContainsKey("SUBPID"))
                    {
                        SUBPID = pbinfo.AppPram["SUBPID"];
                    }

                    OrderService.Data.SMG_Data.TradeCreateRequest alipayInfo = new OrderService.Data.SMG_Data.TradeCreateRequest();
                    Data.SMG_Data.PosO2OResponse_zfb response = null;
                    alipayInfo.agentId = PID;
                    alipayInfo.appAuthToken = TOKEN;
                    alipayInfo.seller = SUBPID;
                    alipayInfo.outTradeNo = orderNumber;
                    alipayInfo.totalAmount = paramInfo.amount;
                    alipayInfo.fdbh = paramInfo.storeCode;

                    // GetAlipayPayInfo creates the trade under the same platform order number. Its
                    // result decides whether the payment record is written.
                    result = OrderService.Common.GetZFBInfo.GetAlipayPayInfo(paramInfo.ddly, alipayInfo, out response, out msgInfo);

                    if (result)
                    {
                        // The Alipay TradeNo is stored with the payment record and returned as
                        // both TradeNo and payParanStr.
                        if (OrderProc_DB_SMG.UpdateSMG_FKFS(paramInfo.storeCode, paramInfo.paycode, paramInfo.paytype, "0", paramInfo.orderNum, "", "", sktno, ticketInfo.Jlbh, payInfo, response.TradeNo))
                        {
                            resultInfo = new Data.SMG_DataReqAndRes.R_PaymentParamInfo()
                            {
                                result = "0",
                                orderNum = paramInfo.orderNum,
                                TradeNo = response.TradeNo,
                                payParanStr = response.TradeNo
                            };
                            result = true;
                        }
                        else
                        {
                            msgInfo = ErrorMsg.E2001("支付宝支付参数写付款方式异常");
                            LogHelper.Info("支付宝支付参数写付款方式", "GetZPreparePayInfo:" + paramInfo.orderNo, "写SMG_FKFS错误!");
                            result = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception gives a generic message. The error is logged with the order number
                // and the method returns false.
                msgInfo = ErrorMsg.E2001("支付参数获取异常");
                LogHelper.Error("支付参数获取异常!" + paramInfo.orderNo, ex);
                result = false;
            }
            return result;
        }
        /// <summary>
        ///微信支付和支付宝参数获取（平台）
        /// </summary>
        /// <param name="smg_hyid"></param>
        /// <param name="paramInfo"></param>
        /// <param name="resultInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool GetPreparePayInfo_WX_ZFB_TEST(string smg_hyid, Data.SMG_DataReqAndRes.P_PaymentWeixinParamInfo paramInfo, out Data.SMG_DataReqAndRes.R_PaymentParamInfo resultInfo, out MsgInfo msgInfo)
        {
            // Checks its input like GetPreparePayInfo_WX_ZFB, except that smg_hyid is not checked.
            msgInfo = null;
            resultInfo = null;
            bool result = false;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("支付信息丢失");
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.orderNum) || string.IsNullOrEmpty(paramInfo.amount) || string.IsNullOrEmpty(paramInfo.paycode) || string.IsNullOrEmpty(paramInfo.paytype))
            {
                msgInfo = ErrorMsg.E2001("支付信息丢失");
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.ddly))
            {
                msgInfo = ErrorMsg.E2001("订单来源无效");
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.storeId) && string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("订单支付", "分店号缺少", "");
                return result;
            }
            else if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                paramInfo.storeCode = paramInfo.storeId;
            }
            if (string.IsNullOrEmpty(paramInfo.orderNo))
            {
                paramInfo.orderNo = paramInfo.orderNum;
            }
            try
            {
                string ALIPAY_APPID = "";
                string ALIPAY_PRIVATE_KEY = "";
                string ALIPAY_PUBLIC_KEY = "";
                string TOKEN = "";
                string PID = "";
                string SUBPID = "";

                // Each AppPram key is copied only when present, so an absent key leaves its
                // variable empty.
                PayBaseInfo pbinfo = OrderService.Common.CommonProcSmg.GetPayBaseInfo(paramInfo.paycode, paramInfo.storeCode, paramInfo.ddly);
                if (pbinfo.AppPram.ContainsKey("Appid"))
                {
                    ALIPAY_APPID = pbinfo.AppPram["Appid"];
                }
                if (pbinfo.AppPram.ContainsKey("ALIPAY_PRIVATE_KEY"))
                {
                    ALIPAY_PRIVATE_KEY = pbinfo.AppPram["ALIPAY_PRIVATE_KEY"];
                }
                if (pbinfo.AppPram.ContainsKey("ALIPAY_PUBLIC_KEY"))
                {
                    ALIPAY_PUBLIC_KEY = pbinfo.AppPram["ALIPAY_PUBLIC_KEY"];
                }
                if (pbinfo.AppPram.ContainsKey("TOKEN"))
                {
                    TOKEN = pbinfo.AppPram["TOKEN"];
                }
                if (pbinfo.AppPram.ContainsKey("PID"))
                {
                    PID = pbinfo.AppPram["PID"];
                }
                if (pbinfo.AppPram.ContainsKey("SUBPID"))
                {
                    SUBPID = pbinfo.AppPram["SUBPID"];
                }
                OrderService.Data.SMG_Data.TradeCreateRequest alipayInfo = new OrderService.Data.SMG_Data.TradeCreateRequest();
                alipayInfo.appId = ALIPAY_APPID;
                alipayInfo.agentId = PID;
                alipayInfo.appAuthToken = TOKEN;
                alipayInfo.seller = SUBPID;
                alipayInfo.totalAmount = paramInfo.amount;
                alipayInfo.timeoutExpress = "2h";
                alipayInfo.fdbh = paramInfo.storeCode;
                alipayInfo.ALIPAY_PUBLIC_KEY = ALIPAY_PUBLIC_KEY;
                alipayInfo.ALIPAY_PRIVATE_KEY = ALIPAY_PRIVATE_KEY;
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E2001("支付参数获取异常");
                LogHelper.Error("支付参数获取异常!" + paramInfo.orderNo, ex);
                result = false;
            }

            return result;
        }



        /// <summary>
        /// 扫码购：获取微信支付参数
        /// </summary>
        /// <param name="smg_hyid"></param>
        /// <param name="paramInfo"></param>
        /// <param name="resultInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool GetWeiXinPreparePayInfo(string smg_hyid, Data.SMG_DataReqAndRes.P_PaymentWeixinParamInfo paramInfo, out Data.SMG_DataReqAndRes.R_PaymentParamInfo resultInfo, out MsgInfo msgInfo)
        {
            // The WeChat-only version of GetPreparePayInfo_WX_ZFB. It runs the same payment check,
            // status check, stock check, amount check and order-number layout, then always takes
            // the GetEwm path whatever the ddly, and records the trade with UpdateSMG_FKFS.
            msgInfo = null;
            resultInfo = null;
            bool result = false;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("支付信息丢失");
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.orderNum) || string.IsNullOrEmpty(paramInfo.amount) || string.IsNullOrEmpty(paramInfo.paycode) || string.IsNullOrEmpty(paramInfo.paytype))
            {
                msgInfo = ErrorMsg.E2001("支付信息丢失");
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.ddly))
            {
                msgInfo = ErrorMsg.E2001("订单来源无效");
                return result;
            }
            if (string.IsNullOrEmpty(smg_hyid))
            {
                msgInfo = ErrorMsg.E3001();
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.storeId) && string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("订单支付", "分店号缺少", "");
                return result;
            }
            else if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                paramInfo.storeCode = paramInfo.storeId;
            }
            if (string.IsNullOrEmpty(paramInfo.orderNo))
            {
                paramInfo.orderNo = paramInfo.orderNum;
            }
            try
            {

                // A 0 from CheckOrderBankPay means the order is already settled, so no new trade
                // is requested.
                int query = CheckOrderBankPay(smg_hyid, paramInfo.storeCode, paramInfo.orderNum, paramInfo.ddly, out msgInfo,false);
                if (query == 0)
                {
                    msgInfo = ErrorMsg.E2001("该订单已支付，不能继续支付");
                    return result;
                }
                msgInfo = null;
                //获取收款台信息
                Data.SMG_Data.MDDY_CFG mddyCfgInfo = OrderService.Common.CommonProcSmg.GetMDDY_CFG(paramInfo.storeCode);
                if (mddyCfgInfo == null)
                {
                    msgInfo = ErrorMsg.E2001("无效的收款台配置");
                    return false;
                }

                Data.TicketInfo ticketInfo = OrderDB.GetOrderInfo(Convert.ToInt32(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
                if (ticketInfo == null)
                {
                    return false;
                }
                if (ticketInfo.Status != 2 && ticketInfo.Status != 5 && ticketInfo.Status != 3)
                {
                    msgInfo = ErrorMsg.E2001("此订单状态，不允许此操作！");
                    return false;
                }

                ticketInfo.GoodsList = OrderDB.GetOrderGoodsList(Convert.ToInt32(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
                if (ticketInfo.GoodsList.Count <= 0)
                {
                    return false;
                }

                //商品库存以及商品销售先对边界控制
                foreach (CommonService.PubData.Goods item in ticketInfo.GoodsList)
                {
                    if (item.CtrlNegSell <= 0)
                    {
                        //库存控制到收银员
                        CommonService.Utils.Common.ConfigData.ConfigDataItem config_tmp = BaseService.Common.ConfigProc.GetConfigData(paramInfo.storeCode, out msgInfo);
                        if (mddyCfgInfo.KCKZFS == 3 && config_tmp != null && (config_tmp.KCKZFS == 0 || config_tmp.KCKZFS == 2))
                        {
                            string strMsg;
                            if (!GoodsProc.CheckGoodsCanSaleCount(paramInfo.storeCode, paramInfo.sktno, paramInfo.orderNo, ticketInfo.GoodsList, config_tmp.KCKZFS, out strMsg, item.Id))
                            {
                                msgInfo = ErrorMsg.E2001(strMsg);
                                return false;
                            }
                        }
                        else
                        {
                            //此处销售数量加上退货数量才是真正销售数量
                            double cangou = GoodsProc.GetGoodsCanSaleCount(item.Id, item.DeptId, item.CtrlNegSell, item.NegSell);

                            double saleCount = OrderProc_SMG.GetGoodsSaleCount(Convert.ToInt32(paramInfo.storeCode), ticketInfo.GoodsList, item.Id, item.DeptId);
                            if (cangou < saleCount)
                            {
                                msgInfo = ErrorMsg.E2001("商品的销售数量" + saleCount + "超过了可销售数量" + cangou);
                                return false;
                            }
                        }
                    }
                }

                ticketInfo.PayList = OrderDB.GetOrderPayList(Convert.ToInt32(paramInfo.storeCode), paramInfo.orderNo, paramInfo.sktno, out msgInfo);
                int needPayAmount = ticketInfo.TransportFee + ticketInfo.SaleMoney - ticketInfo.TotalSKJE;
                LogHelper.Info("GetWeiXinPreparePayInfo", "GetWeiXinPreparePayInfo " + paramInfo.orderNum, "前端微信支付金额：" + CommonUtils.StringToMoney(paramInfo.amount) + "，总支付金额:" + ticketInfo.SaleMoney + ",剩余应付金额：" + needPayAmount);

                //检查支付金额
                if (needPayAmount != CommonUtils.StringToMoney(paramInfo.amount))
                {
                    msgInfo = ErrorMsg.E2001("微信支付金额错误");
                    return result;
                }

                // The timeout works out to two hours, as in GetPreparePayInfo_WX_ZFB: "2" times
                // 3.6e10 ticks.
                TimeSpan timeout = new TimeSpan(2, 0, 0);
                string paytimeout = "2";
                double paytimeoutTimeout;
                if (double.TryParse(paytimeout, out paytimeoutTimeout))
                {
                    timeout = new TimeSpan((long)(paytimeoutTimeout * 3.6e+10));
                }

                CultureInfo cinfo = CultureInfo.CreateSpecificCulture("en-US");//以en-US格式显示时间
                string format = "yyyyMMddHHmmss";//自定义格式。
                string dt = DateTime.Now.ToString(format, cinfo);

                string paddedSktno = "";
                string paddedStoreCode = "";
                string orderNumber = "";
                string sktno=ticketInfo.VellavanNo ;

                // Uses the same padding as the combined method, so HasPay can split the platform
                // order number at offsets 14, 17 and 23.
                paddedStoreCode = paramInfo.storeCode;
                paddedSktno = sktno.PadLeft(6, '0');
                paddedStoreCode = paddedStoreCode.PadLeft(3, '0');
                if (paddedStoreCode.Length > 3)
                    paddedStoreCode = paddedStoreCode.Substring(paddedStoreCode.Length - 3, 3);

                orderNumber = dt + paddedStoreCode + paddedSktno + ticketInfo.Jlbh;


                PayInfo payInfo = new PayInfo
                {
                    TimeOut = timeout,
                    Currency = (CurrencyType)0,
                    Ip = paramInfo.clientip,
                    Je = CommonUtils.StringToMoney(paramInfo.amount),
                    OrderTime = DateTime.Now,
                    OrderNumber = orderNumber,
                    SpName = "微信扫码购"
                };
                string nonce_str = "";
                string ip = payInfo.Ip;
                nonce_str = CommonUtil.CreateNoncestr();



                PayBaseInfo pbinfo = OrderService.Common.CommonProcSmg.GetPayBaseInfo(paramInfo.paycode, paramInfo.storeCode, paramInfo.ddly);


                PayLib lib = new PayLib(pbinfo);


                EwmInfo ewmInfo = new EwmInfo();
                SortedDictionary<string, string> dic = new SortedDictionary<string, string>();
                dic.Add("Body", payInfo.SpName);
                dic.Add("Nonce_str", nonce_str);
                dic.Add("Out_trade_no", payInfo.OrderNumber);
                dic.Add("Total_fee", payInfo.Je.ToString());


                // terminalType "8" sends the payer's openid, taken from the stored member record
                // or from the code-based session. Other terminals send the client IP.
                if (paramInfo.terminalType == "8")
                {
                    string openid = string.Empty;
                    Data.SMG_Data.HYXX_SMG object_Hyxx = null;
                    object_Hyxx = OrderService.Common.GetWeiXinInfo.GetWeiXinHyxxTable(ticketInfo.Ddly.ToString(), "", "", smg_hyid);
                    if (object_Hyxx == null || string.IsNullOrEmpty(object_Hyxx.openId))
                    {
                        WeiXinApi.WeiXinXcxSessionInfo xcxSession = OrderService.Common.GetWeiXinInfo.GetWexinXCXSessionInfo(paramInfo.ddly, paramInfo.code, out msgInfo);
                        if (xcxSession == null)
                        {
                            return result;
                        }
                        openid = xcxSession.openid;
                    }
                    else
                    {
                        openid = object_Hyxx.openId;
                    }
                    dic.Add("SubOpenid", openid);
                }
                else
                {
                    dic.Add("Spbill_create_ip", ip);
                }

                ewmInfo.AppPram = dic;
                CallBackInfo cbi = new CallBackInfo();
                cbi = lib.GetEwm(ewmInfo);
                if (cbi.Type != SuccessType.Success)
                {
                    msgInfo = ErrorMsg.E2001(cbi.Msg);
                    return result;//支付参数获取失败返回
                }
                result = true;
                // Success needs both the prepay call and the payment record write. A failed write
                // sets the message and returns false even though prepay data was received.
                if (OrderProc_DB_SMG.UpdateSMG_FKFS(paramInfo.storeCode, paramInfo.paycode, paramInfo.paytype, "0", paramInfo.orderNum, nonce_str, cbi.CupReserved, sktno, ticketInfo.Jlbh, payInfo, ""))
                {
                    resultInfo = new Data.SMG_DataReqAndRes.R_PaymentParamInfo()
                    {
                        result = "0",
                        orderNum = paramInfo.orderNum,
                        payParanStr = cbi.CupReserved2
                    };
                    result = true;
                }
                else
                {
                    msgInfo = ErrorMsg.E2001("微信支付参数写付款方式异常");
                    LogHelper.Info("GetWeiXinPreparePayInfo", "GetWeiXinPreparePayInfo" + paramInfo.orderNo, "写SMG_FKFS异常!");
                    result = false;
                }

            }
            catch (Exception)
            {
                // Exceptions here are not logged. They become a generic message and a false
                // result.
                msgInfo = ErrorMsg.E2001("微信支付参数获取异常");
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 扫码购：检查订单是否支付完成
        /// </summary>
        /// <param name="smg_hyid"></param>
        /// <param name="storeCode"></param>
        /// <param name="orderNo"></param>
        /// <param name="ddly"></param>
        /// <param name="msgInfo"></param>
        /// <param name="back"></param>
        /// <returns></returns>
        public static int CheckOrderBankPay(string smg_hyid, string storeCode, string orderNo, string ddly, out MsgInfo msgInfo, bool back = false)
        {
            // Queries the platform for each trade recorded for an unpaid order and copies
            // confirmed payments into the order. The result is 0 when the order is settled and 2
            // by default, including every validation failure. A trade query with an unexpected
            // outcome sets 1. After all queries, a remaining amount of zero forces 0 and commits
            // the order.
            msgInfo = null;
            int result = 2;
            if (string.IsNullOrEmpty(orderNo))
            {
                msgInfo = ErrorMsg.E2001("订单信息丢失");
                return result;
            }
            if (string.IsNullOrEmpty(storeCode))
            {
                msgInfo = ErrorMsg.E2001("门店信息丢失");
                return result;
            }
            // back set to true skips the ddly and member id checks. The ddly is still used below
            // to choose the platform, so with an empty ddly no trade is queried.
            if (!back)
            {
                if (string.IsNullOrEmpty(ddly))
                {
                    msgInfo = ErrorMsg.E2001("订单来源信息丢失");
                    return result;
                }
                if (string.IsNullOrEmpty(smg_hyid))
                {
                    msgInfo = ErrorMsg.E3001();
                    return result;
                }
            }
            try
            {
                //获取收款台信息
                Data.SMG_Data.MDDY_CFG mddyCfgInfo = OrderService.Common.CommonProcSmg.GetMDDY_CFG(storeCode);
                if (mddyCfgInfo == null)
                {
                    msgInfo = ErrorMsg.E2001("无效的收款台配置");
                    return result;
                }

                Data.TicketInfo ticketInfo = OrderDB.GetOrderInfo(Convert.ToInt32(storeCode), orderNo, out msgInfo);
                if (ticketInfo == null)
                {
                    return result;
                }
                // An order with Status 1 returns 0 at once.
                if (ticketInfo.Status == 1)
                {
                    return 0;
                }
                // Orders with Status 2, 3 or 5 go on to the trade queries. Any other status
                // returns 2 with a message.
                if (ticketInfo.Status != 2 && ticketInfo.Status != 5 && ticketInfo.Status != 3)
                {
                    msgInfo = ErrorMsg.E2001("此订单状态，不允许此操作！");
                    return result;
                }

                ticketInfo.GoodsList = OrderDB.GetOrderGoodsList(Convert.ToInt32(storeCode), orderNo, out msgInfo);
                // An order without goods returns 2 without querying any trade.
                if (ticketInfo.GoodsList.Count <= 0)
                {
                    return result;
                }
                int amountPayable = OrderQueryProc_SMG.GetOrderAmountPayable(storeCode, orderNo);


                LogHelper.Info("CheckOrderBankPay", "CheckOrderBankPay " + orderNo, "订单金额:" + ticketInfo.SaleMoney + ",剩余应付金额：" + amountPayable);
                // If nothing is left to pay, 0 is returned before any platform query is made.
                if (amountPayable <= 0 || ticketInfo.Status == 1)
                {
                    return 0;
                }
                // Only recorded trades of the kind given by the 0 argument are queried. With no
                // records the result stays 2.
                List<Data.SMG_Data.PaymentInfo> pslist = OrderProc_DB_SMG.GetSMG_FKFSList_SMG(storeCode, orderNo, ticketInfo.VellavanNo, 0, out msgInfo);
                if (pslist == null || pslist.Count <= 0)
                {
                    return result;
                }

                // Each recorded trade overwrites result, so without the zero-amount check below
                // the outcome of the last trade queried is returned.
                foreach (Data.SMG_Data.PaymentInfo paymentinfo in pslist)
                {
                    PayBaseInfo pbinfo = OrderService.Common.CommonProcSmg.GetPayBaseInfo(paymentinfo.skfs, storeCode, ddly);
                    if (ddly == "13")
                    {
                        PayLib lib = new PayLib(pbinfo);
                        SchInfo schinfo = new SchInfo()
                        {
                            OrderNumber = paymentinfo.outTradeNo,
                            Qid = paymentinfo.outTradeNo,
                            OrderTime = paymentinfo.orderTime
                        };

                        // The trade is looked up by the platform order number stored in the
                        // record, which is also sent as Qid.
                        CallBackInfo callbackinfo = lib.Sch(schinfo);
                        LogHelper.Info("CheckOrderBankPay", "平台查询返回! " + orderNo, callbackinfo);
                        switch (callbackinfo.Type)
                        {
                            // On success the payment is saved through SavePayment_o2o and added to
                            // the order with OrderAddPay. Failures of either call are only logged,
                            // and the trade still counts as paid with result 0.
                            case SuccessType.Success:
                                P_PosO2OPay pPosO2OPay = new P_PosO2OPay()
                                {
                                    Orderno = orderNo,
                                    PayCode = paymentinfo.skfs,
                                    PayType = paymentinfo.skfsType,
                                    PosId = ticketInfo.VellavanNo,
                                    ReceiptNo = ticketInfo.Jlbh.ToString(),
                                    AppType = "SALE",
                                    Guid = Guid.NewGuid().ToString("N")
                                };
                                R_PosO2OPay rPosO2OPay = new R_PosO2OPay()
                                {
                                    actTotalFee = callbackinfo.OrderAmount,
                                    couponFee = 0,
                                    couponFee_Shop = 0,
                                    transactionId = callbackinfo.Qid,
                                    outTradeNo = callbackinfo.OrderNumber
                                };
                                pPosO2OPay.BuyerCode = "";
                                if (!OrderPaymentProc.SavePayment_o2o(pPosO2OPay, rPosO2OPay, out msgInfo))
                                {
                                    LogHelper.Info("SavePayment_o2o失败：" + orderNo + ":" + msgInfo, "");
                                    msgInfo = null;
                                }

                                Data.OrderCommReqAndRes.P_OrderAddPay pOrderAddPay = new Data.OrderCommReqAndRes.P_OrderAddPay()
                                {
                                    payList = new List<Data.OrderCommReqAndRes.PayItem>(),
                                    clearPay = false,
                                    ddly = ticketInfo.Ddly.ToString(),
                                    orderNo = ticketInfo.OrderNo,
                                    storeCode = ticketInfo.StoreCode,
                                    sktno = ticketInfo.VellavanNo
                                };
                                Data.OrderCommReqAndRes.PayItem item = new Data.OrderCommReqAndRes.PayItem()
                                {
                                    payAmount = CommonUtils.MoneyToString(callbackinfo.OrderAmount),
                                    payCode = paymentinfo.skfs,
                                    payType = paymentinfo.skfsType
                                };
                                pOrderAddPay.payList.Add(item);

                                // The amount added is the platform's OrderAmount formatted with
                                // MoneyToString, not the amount the client sent earlier.
                                bool r_AddPay = OrderCommProc.OrderAddPay(smg_hyid, pOrderAddPay, out Data.OrderCommReqAndRes.R_OrderAddPay rAddPay, out msgInfo);
                                if (!r_AddPay)
                                {
                                    LogHelper.Info("CheckOrderBankPay", "同步交易失败! " + orderNo + " 收款方式：" + paymentinfo.skfs, msgInfo);
                                }
                                msgInfo = null;
                                result = 0;
                                break;
                            // Failed and pending trades both give 2, so a later check can try
                            // again.
                            case SuccessType.Fail:
                                result = 2;
                                break;
                            case SuccessType.Wait:
                                result = 2;
                                break;
                            // Any other outcome gives 1.
                            default:
                                result = 1;
                                break;
                        }
                    }
                    else if (ddly == "12")
                    {
                        // The Alipay query uses Appid, the key pair and TOKEN from the payment
                        // settings, each read only when present.
                        string ALIPAY_APPID = "";
                        string ALIPAY_PRIVATE_KEY = "";
                        string ALIPAY_PUBLIC_KEY = "";
                        string TOKEN = "";
                        if (pbinfo.AppPram.ContainsKey("Appid"))
                        {
                            ALIPAY_APPID = pbinfo.AppPram["Appid"];
                        }
                        if (pbinfo.AppPram.ContainsKey("ALIPAY_PRIVATE_KEY"))
                        {
                            ALIPAY_PRIVATE_KEY = pbinfo.AppPram["ALIPAY_PRIVATE_KEY"];
                        }
                        if (pbinfo.AppPram.ContainsKey("ALIPAY_PUBLIC_KEY"))
                        {
                            ALIPAY_PUBLIC_KEY = pbinfo.AppPram["ALIPAY_PUBLIC_KEY"];
                        }
                        if (pbinfo.AppPram.ContainsKey("TOKEN"))
                        {
                            TOKEN = pbinfo.AppPram["TOKEN"];
                        }
                        OrderService.Data.SMG_Data.TradeQueryRequest tradeQueryRequest = new OrderService.Data.SMG_Data.TradeQueryRequest();
                        tradeQueryRequest.OutTradeNo = paymentinfo.outTradeNo;
                        tradeQueryRequest.appAuthToken = TOKEN;
                        tradeQueryRequest.appId = ALIPAY_APPID;
                        tradeQueryRequest.ALIPAY_PUBLIC_KEY = ALIPAY_PUBLIC_KEY;
                        tradeQueryRequest.ALIPAY_PRIVATE_KEY = ALIPAY_PRIVATE_KEY;
                        Data.SMG_Data.PosO2OResponse_zfb response = new OrderService.Data.SMG_Data.PosO2OResponse_zfb();
                        // Alipay's Error outcome is handled below like Fail and Wait and gives 2.
                        // Only outcomes not listed give 1.
                        OrderService.Common.GetZFBInfo.SuccessType zfbResult = OrderService.Common.GetZFBInfo.AlipayTradeQuery(tradeQueryRequest, out response);
                        LogHelper.Info("CheckOrderBankPay" + orderNo, "支付宝订单查询结果！" + zfbResult, response);
                        switch (zfbResult)
                        {
                            case OrderService.Common.GetZFBInfo.SuccessType.Success:
                                P_PosO2OPay pPosO2OPay = new P_PosO2OPay()
                                {
                                    Orderno = orderNo,
                                    PayCode = paymentinfo.skfs,
                                    PayType = paymentinfo.skfsType,
                                    PosId = ticketInfo.VellavanNo,
                                    ReceiptNo = ticketInfo.Jlbh.ToString(),
                                    AppType = "SALE",
                                    Guid = Guid.NewGuid().ToString("N")
                                };
                                // The received amount is converted from the Total_fee string with
                                // StringToMoney for the saved payment. The order line added below
                                // uses Total_fee as it stands.
                                R_PosO2OPay rPosO2OPay = new R_PosO2OPay()
                                {
                                    actTotalFee = CommonUtils.StringToMoney(response.Total_fee),
                                    couponFee = 0,
                                    couponFee_Shop = 0,
                                    transactionId = response.TradeNo,
                                    outTradeNo = response.OutTradeNo
                                };
                                pPosO2OPay.BuyerCode = "";
                                if (!OrderPaymentProc.SavePayment_o2o(pPosO2OPay, rPosO2OPay, out msgInfo))
                                {
                                    LogHelper.Info("SavePayment_o2o失败：" + orderNo + ":" + msgInfo, "");
                                    msgInfo = null;
                                }

                                Data.OrderCommReqAndRes.P_OrderAddPay pOrderAddPay = new Data.OrderCommReqAndRes.P_OrderAddPay()
                                {
                                    payList = new List<Data.OrderCommReqAndRes.PayItem>(),
                                    clearPay = false,
                                    ddly = ticketInfo.Ddly.ToString(),
                                    orderNo = ticketInfo.OrderNo,
                                    storeCode = ticketInfo.StoreCode,
                                    sktno = ticketInfo.VellavanNo
                                };
                                Data.OrderCommReqAndRes.PayItem item = new Data.OrderCommReqAndRes.PayItem()
                                {
                                    payAmount = response.Total_fee,
                                    payCode = paymentinfo.skfs,
                                    payType = paymentinfo.skfsType
                                };
                                pOrderAddPay.payList.Add(item);

                                bool r_AddPay = OrderCommProc.OrderAddPay(smg_hyid, pOrderAddPay, out Data.OrderCommReqAndRes.R_OrderAddPay rAddPay, out msgInfo);
                                if (!r_AddPay)
                                {
                                    LogHelper.Info("CheckOrderBankPay", "同步交易失败! " + orderNo + " 收款方式：" + paymentinfo.skfs, msgInfo);
                                }
                                msgInfo = null;
                                result = 0;
                                break;
                            case OrderService.Common.GetZFBInfo.SuccessType.Fail:
                                result = 2;
                                break;
                            case OrderService.Common.GetZFBInfo.SuccessType.Wait:
                                result = 2;
                                break;
                            case OrderService.Common.GetZFBInfo.SuccessType.Error:
                                result = 2;
                                break;
                            default:
                                result = 1;
                                break;
                        }
                    }
                }
                // The remaining amount is read again after all trades. If it is zero, the order is
                // committed and the result becomes 0. A failed commit is only logged.
                amountPayable = OrderQueryProc_SMG.GetOrderAmountPayable(storeCode, orderNo);
                if (amountPayable == 0)
                {
                    result = 0;
                    Data.OrderCommReqAndRes.P_CommitOrder pComInfo = new Data.OrderCommReqAndRes.P_CommitOrder()
                    {
                        ddly = ticketInfo.Ddly.ToString(),
                        orderNo = ticketInfo.OrderNo,
                        storeCode = ticketInfo.StoreCode,
                        memberIdToGrantVoucher = "-100",
                        memberIdToReturnVoucher = "-100"
                    };
                    bool yinhui, cilent;
                    bool r_Commit = OrderProc.OrderCommit(pComInfo, out yinhui, out cilent, out msgInfo, null);
                    if (!r_Commit)
                    {
                        LogHelper.Info("CheckOrderBankPay", "完成交易失败! " + orderNo, msgInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E2001("订单支付结果检查异常！");
                LogHelper.Error("CheckOrderBankPay异常!" + orderNo, ex);
            }
            return result;
        }

        /// <summary>
        /// 扫码购：微信支付结果通知处理
        /// </summary>
        /// <param name="s">通知内容</param>
        /// <returns>商户订单号</returns>
        public static string HasPay(Stream s)
        {
            // Handles a WeChat payment notification from a stream. It parses the notification with
            // PayLib.GetPost and finds the order by splitting the platform order number. For
            // orders with Status 2, 3 or 5 it records the payment, adds it to the order and
            // commits when nothing is left to pay. It returns the platform order number so the
            // caller can report it.
            MsgInfo msgInfo = null;
            string ddly = "13";
            string storeCode = "";
            string orderNo = "";
            string sktno = "";
            string paycode = "";
            string paytype = "";
            // The notification carries no store, so the payment method and payment settings come
            // from the first method configured for ddly "13" with an empty store code.
            List<Data.SMG_DataReqAndRes.SMG_PayItem> payList = OrderService.Common.CommonProcSmg.GetSKFSList("", ddly);
            if (payList != null && payList.Count > 0)
            {
                paycode = payList[0].paycode;
                paytype = payList[0].paytype;
            }
            PayBaseInfo pbinfo = OrderService.Common.CommonProcSmg.GetPayBaseInfo(paycode, storeCode, ddly);
            PayLib lib = new PayLib(pbinfo);
            // The notification body is parsed against the payment settings chosen above. Only a
            // Success result is applied to the order.
            CallBackInfo cbi = lib.GetPost(s, WeiXinNotifyBankType);
            LogHelper.Info("HasPay", "获取call支付结果", cbi);
            if (cbi.Type == SuccessType.Success)
            {
                string jlbh = "";
                // These offsets follow the layout built in the prepare-pay methods. For example, a
                // timestamp followed by "007", "000012" and Jlbh "345" gives storeCode "007",
                // sktno "000012" and jlbh "345".
                storeCode = cbi.OrderNumber.Substring(14, 3);
                jlbh = cbi.OrderNumber.Substring(23, cbi.OrderNumber.Length - 23);
                sktno = cbi.OrderNumber.Substring(17, 6);
                int status = 0;
                // The order is looked up by store code, Jlbh, sktno and ddly. Its status comes
                // back through status, and the order number is empty when nothing matches.
                orderNo = OrderDB.GetOrderNo(storeCode, jlbh, sktno, ddly, out status, out msgInfo);
                if (string.IsNullOrEmpty(orderNo))
                {
                    LogHelper.Info("HasPay", "交易流水号查询失败!storeCode=" + storeCode + "jlbh=" + jlbh + " sktno=" + sktno, msgInfo);
                    return "";
                }
                // Only Status 2, 3 and 5 are applied. Any other status skips recording, so a
                // repeated notification does not add a second payment once the order has moved to
                // another status.
                if (status == 5 || status == 2 || status == 3)
                {
                    P_PosO2OPay pPosO2OPay = new P_PosO2OPay()
                    {
                        Orderno = orderNo,
                        PayCode = paycode,
                        PosId = sktno,
                        ReceiptNo = jlbh,
                        AppType = "SALE",
                        BuyerCode = "",
                        PayType = paytype,
                        Guid = Guid.NewGuid().ToString("N")
                    };
                    R_PosO2OPay rPosO2OPay = new R_PosO2OPay()
                    {
                        actTotalFee = cbi.OrderAmount,
                        couponFee = 0,
                        couponFee_Shop = 0,
                        transactionId = cbi.Qid,
                        outTradeNo = cbi.OrderNumber
                    };
                    if (!OrderPaymentProc.SavePayment_o2o(pPosO2OPay, rPosO2OPay, out msgInfo))
                    {
                        LogHelper.Info("SavePayment_o2o失败：" + orderNo + ":" + msgInfo, "");
                        msgInfo = null;
                    }
                    Data.OrderCommReqAndRes.P_OrderAddPay pOrderAddPay = new Data.OrderCommReqAndRes.P_OrderAddPay()
                    {
                        payList = new List<Data.OrderCommReqAndRes.PayItem>(),
                        clearPay = false,
                        ddly = ddly,
                        orderNo = orderNo,
                        storeCode = storeCode,
                        sktno = sktno
                    };
                    Data.OrderCommReqAndRes.PayItem item = new Data.OrderCommReqAndRes.PayItem()
                    {
                        payAmount = CommonUtils.MoneyToString(cbi.OrderAmount),
                        payCode = paycode,
                        payType = payList[0].paytype
                    };
                    pOrderAddPay.payList.Add(item);
                    Data.OrderCommReqAndRes.R_OrderAddPay rAddPay;
                    // The payment is added with an empty member id, because a notification carries
                    // no member.
                    bool r_AddPay = OrderCommProc.OrderAddPay("", pOrderAddPay, out rAddPay, out msgInfo);
                    if (!r_AddPay)
                    {
                        LogHelper.Info("HasPay", "同步交易失败! " + orderNo + " 收款方式：" + item.payCode, msgInfo);
                    }
                    // The order is committed as soon as the remaining amount is zero. A failed
                    // commit is only logged.
                    int amountPayable = OrderQueryProc_SMG.GetOrderAmountPayable(storeCode, orderNo);
                    if (amountPayable == 0)
                    {
                        Data.OrderCommReqAndRes.P_CommitOrder pComInfo = new Data.OrderCommReqAndRes.P_CommitOrder()
                        {
                            ddly = ddly,
                            orderNo = orderNo,
                            storeCode = storeCode,
                            memberIdToGrantVoucher = "-100",
                            memberIdToReturnVoucher = "-100"
                        };
                        bool yinhui, cilent;
                        r_AddPay = OrderProc.OrderCommit(pComInfo, out yinhui, out cilent, out msgInfo, null);
                        if (!r_AddPay)
                        {
                            LogHelper.Info("HasPay", "完成交易失败! " + orderNo, msgInfo);
                        }
                    }
                }
            }
            // The platform is answered after every notification, whether or not it was applied to
            // an order.
            lib.NotifyBankProcessResult(false, "");
            return cbi.OrderNumber;
        }

        /// <summary>
        /// 扫码购：微信支付结果通知处理（XML通知，查询确认）
        /// </summary>
        /// <param name="xml">通知内容</param>
        /// <returns>商户订单号</returns>
        public static string HasPayNew(string xml)
        {
            // Handles a WeChat notification given as XML. It uses the notification only for
            // out_trade_no and transaction_id, then gets the trade status from the platform with
            // lib.Sch. Order lookup, payment recording and commit then follow HasPay. Any
            // exception returns an empty string.
            MsgInfo msgInfo = null;
            string ddly = "13";
            string storeCode = "";
            string orderNo = "";
            string sktno = "";
            string paycode = "";
            string paytype = "";
            try
            {
                List<Data.SMG_DataReqAndRes.SMG_PayItem> payList = OrderService.Common.CommonProcSmg.GetSKFSList("", ddly);
                if (payList != null && payList.Count > 0)
                {
                    paycode = payList[0].paycode;
                    paytype = payList[0].paytype;
                }
                XmlDocument doc = new XmlDocument();
                // With XmlResolver set to null, LoadXml does not fetch external resources such as
                // DTDs referenced by the document.
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                XmlElement root = doc.DocumentElement;
                // A missing out_trade_no or transaction_id node makes SelectSingleNode return
                // null, and the exception that follows is caught and returns "".
                string outTradeNo = root.SelectSingleNode("out_trade_no").InnerText;
                string transactionId = root.SelectSingleNode("transaction_id").InnerText;
                SchInfo schinfo = new SchInfo()
                {
                    OrderNumber = outTradeNo,
                    Qid = transactionId,
                    OrderTime = DateTime.Now
                };
                PayBaseInfo pbinfo = OrderService.Common.CommonProcSmg.GetPayBaseInfo(paycode, storeCode, ddly);
                PayLib lib = new PayLib(pbinfo);
                // Acting on the platform's query result instead of the notification body means the
                // order is updated only for a trade the platform reports as successful.
                CallBackInfo cbi = lib.Sch(schinfo);
                LogHelper.Info("HasPay", "获取call支付结果", cbi);
                if (cbi.Type == SuccessType.Success)
                {
                    string jlbh = "";
                    storeCode = cbi.OrderNumber.Substring(14, 3);
                    jlbh = cbi.OrderNumber.Substring(23, cbi.OrderNumber.Length - 23);
                    sktno = cbi.OrderNumber.Substring(17, 6);
                    int status = 0;
                    orderNo = OrderDB.GetOrderNo(storeCode, jlbh, sktno, ddly, out status, out msgInfo);
                    if (string.IsNullOrEmpty(orderNo))
                    {
                        LogHelper.Info("HasPay", "交易流水号查询失败!storeCode=" + storeCode + "jlbh=" + jlbh + " sktno=" + sktno, msgInfo);
                        return "";
                    }
                    if (status == 5 || status == 2 || status == 3)
                    {
                        P_PosO2OPay pPosO2OPay = new P_PosO2OPay()
                        {
                            Orderno = orderNo,
                            PayCode = paycode,
                            PosId = sktno,
                            ReceiptNo = jlbh,
                            AppType = "SALE",
                            BuyerCode = "",
                            PayType = paytype,
                            Guid = Guid.NewGuid().ToString("N")
                        };
                        R_PosO2OPay rPosO2OPay = new R_PosO2OPay()
                        {
                            actTotalFee = cbi.OrderAmount,
                            couponFee = 0,
                            couponFee_Shop = 0,
                            transactionId = cbi.Qid,
                            outTradeNo = cbi.OrderNumber
                        };
                        if (!OrderPaymentProc.SavePayment_o2o(pPosO2OPay, rPosO2OPay, out msgInfo))
                        {
                            LogHelper.Info("SavePayment_o2o失败：" + orderNo + ":" + msgInfo, "");
                            msgInfo = null;
                        }
                        Data.OrderCommReqAndRes.P_OrderAddPay pOrderAddPay = new Data.OrderCommReqAndRes.P_OrderAddPay()
                        {
                            payList = new List<Data.OrderCommReqAndRes.PayItem>(),
                            clearPay = false,
                            ddly = ddly,
                            orderNo = orderNo,
                            storeCode = storeCode,
                            sktno = sktno
                        };
                        Data.OrderCommReqAndRes.PayItem item = new Data.OrderCommReqAndRes.PayItem()
                        {
                            payAmount = CommonUtils.MoneyToString(cbi.OrderAmount),
                            payCode = paycode,
                            payType = payList[0].paytype
                        };
                        pOrderAddPay.payList.Add(item);
                        Data.OrderCommReqAndRes.R_OrderAddPay rAddPay;
                        bool r_AddPay = OrderCommProc.OrderAddPay("", pOrderAddPay, out rAddPay, out msgInfo);
                        if (!r_AddPay)
                        {
                            LogHelper.Info("HasPay", "同步交易失败! " + orderNo + " 收款方式：" + item.payCode, msgInfo);
                        }
                        int amountPayable = OrderQueryProc_SMG.GetOrderAmountPayable(storeCode, orderNo);
                        if (amountPayable == 0)
                        {
                            Data.OrderCommReqAndRes.P_CommitOrder pComInfo = new Data.OrderCommReqAndRes.P_CommitOrder()
                            {
                                ddly = ddly,
                                orderNo = orderNo,
                                storeCode = storeCode,
                                memberIdToGrantVoucher = "-100",
                                memberIdToReturnVoucher = "-100"
                            };
                            bool yinhui, cilent;
                            r_AddPay = OrderProc.OrderCommit(pComInfo, out yinhui, out cilent, out msgInfo, null);
                            if (!r_AddPay)
                            {
                                LogHelper.Info("HasPay", "完成交易失败! " + orderNo, msgInfo);
                            }
                        }
                    }
                    else
                    {
                        // Orders whose status is not 2, 3 or 5 are logged and left unchanged.
                        LogHelper.Info("HasPay", "交易流水号查询成功!status=" + status, "交易完成");
                    }
                }
                lib.NotifyBankProcessResult(false, "");
                return cbi.OrderNumber;
            }
            catch
            {
                // Every failure here returns an empty string, so the caller cannot tell a parse
                // error from an unknown order.
                return "";
            }
        }

        /// <summary>
        /// 扫码购收款方式
        /// </summary>
        /// <param name="hyid"></param>
        /// <param name="storeCode"></param>
        /// <param name="orderNo"></param>
        /// <param name="terminalType"></param>
        /// <param name="ddly"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static Data.SMG_DataReqAndRes.PaymentPayedInfo GetOrderFkfsList(string hyid, string storeCode, string orderNo, string terminalType, string ddly, out MsgInfo msgInfo)
        {
            // Returns the store's payment methods, the remaining amount and the payments already
            // recorded on the order. The order's owner is not checked here; hyid only has to be
            // non-empty.
            msgInfo = null;

            Data.SMG_DataReqAndRes.PaymentPayedInfo info = null;
            if (string.IsNullOrEmpty(hyid))
            {
                msgInfo = ErrorMsg.E3001();
                return info;
            }
            if (string.IsNullOrEmpty(orderNo))
            {
                msgInfo = ErrorMsg.E2001("查询支付方式列表", "订单号缺失", "");
                return info;
            }
            if (string.IsNullOrEmpty(storeCode))
            {
                msgInfo = ErrorMsg.E2001("门店信息丢失");
                return info;
            }
            if (string.IsNullOrEmpty(ddly))
            {
                msgInfo = ErrorMsg.E2001("订单来源丢失");
                return info;
            }
            try
            {
                //获取付款方式
                info = new Data.SMG_DataReqAndRes.PaymentPayedInfo();

                // Without configured payment methods a non-null info is still returned, with the
                // message and no amount filled in.
                info.payList = OrderService.Common.CommonProcSmg.GetSKFSList(storeCode, ddly);
                if (info.payList == null || info.payList.Count <= 0)
                {
                    msgInfo = ErrorMsg.E2001("未找到收款方式！");
                    return info;
                }
                // The amount is taken from GetOrderAmountPayable, the same figure used to decide
                // when to commit, formatted with MoneyToString.
                int amountPayable = OrderQueryProc_SMG.GetOrderAmountPayable(storeCode, orderNo);
                info.amount = CommonUtils.MoneyToString(amountPayable);
                //获取已付款方式
                List<CommonService.PubData.TicketPayItem> payedList = OrderDB.GetOrderPayList(Convert.ToInt32(storeCode), orderNo, "", out msgInfo);
                // Payments are read with an empty sktno. When any exist, the lookup's message is
                // cleared and each row is mapped with PayAssign.
                if (payedList != null && payedList.Count > 0)
                {
                    // The message is cleared only when payments exist, so an order without
                    // payments may return the lookup's message alongside a filled info.
                    msgInfo = null;
                    info.payedList = new List<Data.SMG_DataReqAndRes.SMG_PayItem>();
                    foreach (CommonService.PubData.TicketPayItem pay in payedList)
                    {
                        Data.SMG_DataReqAndRes.SMG_PayItem payInfo = new Data.SMG_DataReqAndRes.SMG_PayItem();
                        payInfo = PayAssign(pay);
                        info.payedList.Add(payInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetOrderFkfsList异常:" + orderNo, ex);
                msgInfo = ErrorMsg.E2002("程序发生异常!");
            }
            return info;
        }
        /// <summary>
        /// 扫码购：平台端打印报表
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool PrintReport(CommonService.PubData.P_Report paramInfo, out MsgInfo msgInfo)
        {
            // Prints a report for a store and sktno through ReportProc.GetReport and
            // PrintProc.ReportPrint. It falls back to storeId, to today's date and to the
            // configured sktno when these are missing.
            CommonService.PubData.R_Report resultInfo = null;
            msgInfo = null;
            // baseInfo refers to the same object as paramInfo, so the storeCode and sktno
            // fallbacks written through it are also seen by ReportProc.GetReport.
            CommonService.PubData.BaseRequest baseInfo = paramInfo;
            if (string.IsNullOrEmpty(baseInfo.storeCode))
            {
                baseInfo.storeCode = paramInfo.storeId;
            }
            if (string.IsNullOrEmpty(baseInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("分店无效");
                return false;
            }
            // jzrq defaults to today's date in yyyy-MM-dd form.
            if (string.IsNullOrEmpty(paramInfo.jzrq))
            {
                paramInfo.jzrq = DateTime.Now.ToString("yyyy-MM-dd");
            }
            try
            {
                Data.SMG_Data.MDDY_CFG mddyCfgInfo = OrderService.Common.CommonProcSmg.GetMDDY_CFG(baseInfo.storeCode);
                // A missing store configuration is only logged. Printing continues with whatever
                // sktno the request carried.
                if (mddyCfgInfo == null)
                {
                    LogHelper.Error("未找到此门店的相关配置！", (Exception)null);
                }
                if (string.IsNullOrEmpty(baseInfo.sktno) && mddyCfgInfo != null)
                {
                    baseInfo.sktno = mddyCfgInfo.sktno;
                }
                // The empty-sktno refusal applies only when a configuration was found, so without
                // one an empty sktno is passed to the report and the printer.
                if (string.IsNullOrEmpty(baseInfo.sktno) && mddyCfgInfo != null)
                {
                    msgInfo = ErrorMsg.E2001("收款台无效！");
                    return false;
                }

                // A failed lookup or a null report gives the "no report found" message, replacing
                // any message from GetReport.
                if (!ReportProc.GetReport(paramInfo, out resultInfo, out msgInfo) || resultInfo == null)
                {
                    msgInfo = ErrorMsg.E2001("没有找到需要打印的报表！");
                    return false;
                }

                // The last argument passed to ReportPrint is false.
                PrintProc.ReportPrint(baseInfo.storeCode, baseInfo.sktno, resultInfo, false);
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("打印报表异常！", "", ex);
            }
            return true;
        }
    }
}
