/*
 * Validates order requests and carries out the order-opening steps. CreatOrder and AddOrderGoods
 * check request fields and fill defaults, then pass the work to OrderProc; an exception in that
 * call turns into a false return. OpenOrder builds a TicketInfo in memory from the request, looks
 * up the till configuration and draws an order number. It then optionally attaches a member card,
 * saves the order row and builds the goods list. After that it checks stock through CheckStock,
 * prices the ticket with OrderProc.PreparePaymoney and maps the result into R_OpenOrder.
 * CheckStock either checks each goods line against local sale limits or batches lines that have a
 * Ckdd value into one GetJDGoodStock query. All four methods return bool; the out parameters carry
 * the result and, on most failure paths, a MsgInfo.
 */
using System;
using System.Collections.Generic;
using CommonService.Utils.Common;
using CommonService.PubData;
using CommonService;
using BaseService.Common;
using CommonService.CrmData;
using OrderService.Data;
using ThirdPartyInterface;
using static OrderService.Data.OrderCommReqAndRes;
using OrderService.Order;
using CrmService.Query;
using GoodsService.Bussiness;
using DataProvider;
using PlatformService.Data;
using PlatformService.Proc;

namespace OrderService.Proc
{
    public partial class OrderCommProc
    {
        #region Order


        /// <summary>
        /// Checks the request before any database work: paramInfo, ddly, sktno and operatorCode
        /// must be non-empty, and SMG_hyid must be too when CheckXCX(ddly) holds. Order creation
        /// itself is OrderProc.CreatOrder, and its resData and msgInfo reach the caller unchanged.
        /// </summary>
        public static bool CreatOrder(string SMG_hyid, P_CreatOrderInfo paramInfo, out R_CreatOrderInfo resData, out MsgInfo msgInfo)
        {
            msgInfo = null;
            resData = null;
            string errorcode = string.Empty;

            if (paramInfo == null)
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("订单创建", "数据缺失","");
                return false;
            }

            if (string.IsNullOrEmpty(paramInfo.ddly))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("订单来源无效");
                return false;
            }

            // A member id is required only for sources that CheckXCX accepts; other sources may
            // create an order with an empty SMG_hyid.
            if (CheckXCX(paramInfo.ddly))
            {
                if (string.IsNullOrEmpty(SMG_hyid))
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("登陆信息(会员)无效");
                    return false;
                }
            }

            // Null or empty becomes "", so the request passed on never carries null here.
            if (string.IsNullOrEmpty(paramInfo.oldVellavanNo))
                paramInfo.oldVellavanNo = "";

            if (string.IsNullOrEmpty(paramInfo.sktno))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("收款台无效！");
                return false;
            }

            if (string.IsNullOrEmpty(paramInfo.operatorCode))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("收款员无效！");
                return false;
            }

            try
            {
                // On a false result, the resData and msgInfo filled by OrderProc.CreatOrder are
                // returned as they are.
                bool dbResult = OrderService.Order.OrderProc.CreatOrder(SMG_hyid, paramInfo, out resData, out msgInfo);
                if (!dbResult)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                resData = null;
                // Any exception from the creation call becomes an E1002 message with resData reset
                // to null.
                msgInfo = CommonService.PubData.ErrorMsg.E1002("CreatOrder" , "" , ex , "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates a goods-add request and fills defaults, then calls OrderProc.AddOrderGoods.
        /// The returned Goods is converted with GoodsAssign, and the presale date list and
        /// CXYSDInfo list from the same call are attached. goodsGuid comes from the downstream
        /// call; R_Goods stays null unless that call returns a Goods.
        /// </summary>
        public static bool AddOrderGoods(string SMG_hyid, P_AddGoodsInfo paramInfo, out string goodsGuid, out R_OrderGoods R_Goods, out MsgInfo msgInfo)
        {
            goodsGuid = string.Empty;
            msgInfo = null;
            R_Goods = null;

            if (paramInfo == null)
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("添加商品", "数据缺失","");
                return false;
            }

            if (string.IsNullOrEmpty(paramInfo.ddly))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("订单来源无效");
                return false;
            }

            // Either barcode or goodsGuid is enough; the request is rejected only when both are
            // empty.
            if (string.IsNullOrEmpty(paramInfo.barcode) && string.IsNullOrEmpty(paramInfo.goodsGuid))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("条码无效");
                return false;
            }

            // Exactly one identity is checked: CheckXCX sources need SMG_hyid, and every other
            // source needs sktno instead.
            if (CheckXCX(paramInfo.ddly))
            {
                if (string.IsNullOrEmpty(SMG_hyid))
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("登陆信息(会员)无效");
                    return false;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(paramInfo.sktno))
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("收款台信息无效");
                    return false;
                }
            }
            // Defaults: count becomes "1" and stamp becomes "0". Example: stamp "" becomes "0" and
            // passes the range check below, while "2" or "-1" is rejected.
            if (string.IsNullOrEmpty(paramInfo.count))
                paramInfo.count = "1";
            if (string.IsNullOrEmpty(paramInfo.stamp))
                paramInfo.stamp = "0";
            // Only 0 and 1 are accepted for stamp.
            if (int.Parse(paramInfo.stamp) > 1 || int.Parse(paramInfo.stamp) < 0)
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("印花标记无效");
                return false;
            }

            // The literal text "null", in any letter case, is treated like a missing guid, so the
            // downstream call gets "" in both cases.
            if (string.IsNullOrEmpty(paramInfo.goodsGuid) || paramInfo.goodsGuid.ToLower() == "null")
                paramInfo.goodsGuid = "";

            if (string.IsNullOrEmpty(paramInfo.personCode))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("营业员信息无效");
                return false;
            }

            try
            {
                Goods G_addInfo = null;
                // ydDateList and cxysdList come from the same call and are copied onto R_Goods
                // only when a Goods is returned.
                bool dbResult = OrderService.Order.OrderProc.AddOrderGoods(SMG_hyid, paramInfo, out goodsGuid, out G_addInfo, out List<PreSaleDateItem> ydDateList, out List<CXYSDInfo> cxysdList,out msgInfo);
                if (!dbResult)
                {
                    return false;
                }
                // A true result with no Goods is still reported as failure, and R_Goods is left
                // null.
                if (G_addInfo != null)
                {
                    R_Goods = GoodsAssign(G_addInfo);
                    R_Goods.ysDateList = ydDateList;
                    R_Goods.cxysdList = cxysdList;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // On an exception, R_Goods is cleared and the error is logged with the order
                // number.
                R_Goods = null;
                CommonService.PubData.ErrorMsg.E1002("添加商品"+paramInfo.orderNo, "", ex, "");
                CommonService.LogHelper.Error("添加商品-异常", paramInfo.orderNo, ex,"");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens an order in one pass and returns its priced summary. The steps run in a fixed
        /// order because each needs the output of an earlier one. The till configuration and order
        /// number come first. Then come the optional member, the cashier and the saved order row,
        /// followed by the goods list, the stock check and pricing. Last are the optional customer
        /// save and the mapping to R_OpenOrder. res is assigned only at the very end, so it stays
        /// null on every early return; an exception is logged and turned into an E2001 message.
        /// </summary>
        public static bool OpenOrder(P_OpenOrder paramInfo, out R_OpenOrder res, out MsgInfo msgInfo)
        {
            res = null;
            msgInfo = null;
            if (paramInfo == null)
            {
                msgInfo = CommonService.PubData.ErrorMsg.E1004();
                return false;
            }

            // A null subTickets list is rejected here; an empty list is not.
            if (paramInfo.subTickets == null)
            {
                msgInfo = CommonService.PubData.ErrorMsg.E1003("没有商品");
                return false;
            }

            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E1003("storeCode", "分店编号无效");
                return false;
            }

            // orderFunction defaults to "8" and must parse as an integer further on.
            if (string.IsNullOrEmpty(paramInfo.orderFunction))
                paramInfo.orderFunction = "8";

            // Declared outside the try so the same variable can hold the card lookup request and,
            // later, the coupon requests.
            QueryMemberInfoReq QMIInfo = null;

            try
            {
                TicketInfo ticketInfo = new TicketInfo();
                // The ticket starts with status CREAT, Jylx 0 and both KSSJ and TJSJ set to the
                // current time. ddly and orderFunction are parsed here, so non-numeric values
                // throw and end in the catch at the bottom.
                ticketInfo = new TicketInfo()
                {
                    StoreCode = paramInfo.storeCode,
                    VellavanNo = paramInfo.sktno,
                    KSSJ = DateTime.Now,
                    TJSJ = DateTime.Now,
                    Ddly = int.Parse(paramInfo.ddly),
                    Jylx = 0,
                    OrderFunction = int.Parse(paramInfo.orderFunction),
                    Status = (int)OrderStatus.CREAT,
                    OldOrderNo = "",
                    Oldjzrq = "",
                    SMG_hyid = 0,
                    Phone = "",
                    ChangeMoney = 0
                };

                VELLAVAN vellavanInfo;
                // vellavanInfo is needed later: CheckGoodsBMOrCSMCDM takes it, and its projectCode
                // decides CSBS. A missing till configuration therefore stops the order here.
                BaseService.Common.VELLAVANProc.GetVELLAVANInfo(ticketInfo.VellavanNo, ticketInfo.StoreCode, out vellavanInfo, out msgInfo);
                if (vellavanInfo == null)
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("没有查到款台配置");
                    return false;
                }

                string orderNo = "";
                // A number is drawn from GetOrderNo for this store and till when the ticket has
                // none; the local orderNo is also the value SavePOS_ORDER receives.
                if (string.IsNullOrEmpty(ticketInfo.OrderNo))
                {
                    orderNo = OrderProc.GetOrderNo(paramInfo.storeCode, paramInfo.sktno, out msgInfo);
                    ticketInfo.OrderNo = orderNo;
                    if (string.IsNullOrEmpty(ticketInfo.OrderNo))
                    {
                        msgInfo = CommonService.PubData.ErrorMsg.E2001("订单号获取失败！");
                        return false;
                    }
                }

                #region 会员信息

                // The member step runs only when both condType and cardNo are supplied; condType
                // must be numeric.
                if (!string.IsNullOrEmpty(paramInfo.condType) && !string.IsNullOrEmpty(paramInfo.cardNo))
                {
                    QMIInfo = new QueryMemberInfoReq()
                    {
                        condType = int.Parse(paramInfo.condType),
                        condValue = paramInfo.cardNo,
                        sktno = paramInfo.sktno,
                        storeCode = paramInfo.storeCode
                    };

                    // When the first value of config YYYDYHYKLJC is "1", the lookup is forced to
                    // VipInputType.card whatever condType was sent, while vipInfo.inputType below
                    // still records the condType from the request.
                    var configCheck = BaseService.Common.ConfigProc.GetConfig(paramInfo.storeCode, out msgInfo, (int)ConfigHardCode.YYYDYHYKLJC);
                    if (configCheck != null)
                    {
                        if (configCheck[0].value == "1")
                        {
                            QMIInfo.condType = (int)VipInputType.card;
                        }
                    }

                    // GetVipCard takes msgInfo by ref, so it receives a fresh instance instead of
                    // whatever GetConfig left in it.
                    msgInfo = new MsgInfo();
                    VipCard vipInfo = null;

                    if (!CrmQuery.GetVipCard(QMIInfo, ref vipInfo, ref msgInfo))
                    {
                        return false;
                    }

                    vipInfo.inputType = paramInfo.condType;

                    // The member is kept only when SaveMember returns true and leaves msgInfo
                    // null; a true result that also carries a message still aborts the order.
                    bool saveResult = OrderDB.SaveMember(int.Parse(paramInfo.storeCode), ticketInfo.OrderNo, ticketInfo.VellavanNo, vipInfo, out msgInfo);
                    if (msgInfo == null && saveResult)
                    {
                        ticketInfo.Vip = vipInfo;
                    }
                    else
                    {
                        return false;
                    }
                }

                #endregion

                #region 收款员

                int operatorId = -1;
                // The cashier is looked up with mode "1"; its PersonId becomes operatorId on the
                // order row, and the full Person is stored as SKYInfo.
                bool operatorResult = BaseService.Common.PersonProc.GetPerson(paramInfo.storeCode, paramInfo.sktno, paramInfo.operatorCode, 0, "1", out Person operatorInfo, out msgInfo);
                if (operatorResult && operatorInfo != null)
                {
                    operatorId = operatorInfo.PersonId;
                    ticketInfo.SKYInfo = operatorInfo;
                }
                else
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("人员信息查找失败！");
                    // msg is read here without a null check on msgInfo, because E2001 has just
                    // assigned it.
                    CommonService.LogHelper.Info("", "savecontract", msgInfo.msg ?? "", "");
                    return false;
                }

                // The order row is written with status CREAT, type NORMAL, the cashier's
                // operatorId and the xshth and parentOrderno values, before any goods are built.
                bool saveOrderResult = OrderDB.SavePOS_ORDER(0, 0, "", int.Parse(paramInfo.storeCode), paramInfo.sktno, orderNo, ticketInfo.Ddly, OrderService.Order.OrderStatus.CREAT, OrderJYLX.NORMAL,
                                                             int.Parse(paramInfo.orderFunction), operatorId, "", "", "", out msgInfo, "", 0, paramInfo.xshth, paramInfo.parentOrderno, "");
                if (!saveOrderResult)
                {
                    return false;
                }

                #endregion

                #region 订单头

                // deptId, shopId and personId hold the values of the current sub-ticket's saler
                // and stay -1 until the first saler is found.
                int deptId = -1;
                int shopId = -1;
                int personId = -1;
                OrderJYLX orderJYLX = OrderJYLX.NORMAL;

                List<Goods> otherGoods = new List<Goods>();

                ticketInfo.GoodsList = new List<Goods>();
                ticketInfo.SalerInfoList = new List<ShopEmployeeInfo>();
                // ticktInx counts sub-tickets from 0 and is written to both saler entries
                // (TicktInx) and goods (SubTicktInx).
                int ticktInx = 0;

                // When xshth and parentOrderno are both given and the till's XTPZMC project code
                // is "2", the goods and salers are copied from the parent order. The copied lines
                // are rescaled so their prices add up to one target price, and the goods in the
                // request are not used otherwise.
                if (!string.IsNullOrEmpty(paramInfo.xshth) && !string.IsNullOrEmpty(paramInfo.parentOrderno)
                    && BaseService.Common.VELLAVANProc.GetProjectCode(ticketInfo.VellavanNo, ((int)ConfigHardCode.XTPZMC).ToString()) == "2")
                {
                    string price = "0";
                    if (paramInfo.subTickets != null)
                    {
                        // Only the price of the first goods line in the first sub-ticket is used
                        // as the target total.
                        price = paramInfo.subTickets[0].goods[0].price;
                    }
                    int totalPrice = 0;
                    var ticketInfoResult = OrderDB.GetOrderInfo(int.Parse(paramInfo.storeCode), paramInfo.parentOrderno, out msgInfo);
                    // rate scales the parent's net line values to the target. Example: parent
                    // SaleMoney 1000 and target 500 give rate 0.5, so a line with SaleMoney 300
                    // and Discount 20 becomes Price (int)(280 * 0.5) = 140.
                    double rate = (double)CommonUtils.StringToMoney(price) / ticketInfoResult.SaleMoney;
                    ticketInfo.SalerInfoList = OrderDB.GetOrderSalerList(int.Parse(paramInfo.storeCode), paramInfo.parentOrderno, out msgInfo);
                    ticketInfo.GoodsList = OrderDB.GetOrderGoodsList(int.Parse(paramInfo.storeCode), paramInfo.parentOrderno, out msgInfo, 0, 1, false,-1);

                    // Each copied line has its discounts cleared, its count set to 1 and its
                    // SaleMoney made equal to the rounded Price, and its Price is added to
                    // totalPrice.
                    foreach (var v in ticketInfo.GoodsList)
                    {
                        v.Price = (int)((v.SaleMoney - v.Discount) * rate);
                        v.ClearDiscount(true);
                        totalPrice += v.Price;
                        v.SaleCount = 1;
                        v.SaleMoney = CommonUtils.RoundMoney(v.Price * v.SaleCount);
                    }

                    // The int cast truncates, so totalPrice can miss the target. The whole gap is
                    // moved onto the last line. Example: target 500 and line prices 140 + 213 +
                    // 146 = 499, so the last line gains 1 and becomes 147.
                    if (totalPrice < CommonUtils.StringToMoney(price))
                    {
                        ticketInfo.GoodsList[ticketInfo.GoodsList.Count - 1].Price = ticketInfo.GoodsList[ticketInfo.GoodsList.Count - 1].Price + (CommonUtils.StringToMoney(price) - totalPrice);
                        ticketInfo.GoodsList[ticketInfo.GoodsList.Count - 1].SaleMoney = CommonUtils.RoundMoney(ticketInfo.GoodsList[ticketInfo.GoodsList.Count - 1].Price * ticketInfo.GoodsList[ticketInfo.GoodsList.Count - 1].SaleCount);

                    }
                    else if (totalPrice > CommonUtils.StringToMoney(price))
                    {
                        ticketInfo.GoodsList[ticketInfo.GoodsList.Count - 1].Price = ticketInfo.GoodsList[ticketInfo.GoodsList.Count - 1].Price - (totalPrice - CommonUtils.StringToMoney(price));
                        ticketInfo.GoodsList[ticketInfo.GoodsList.Count - 1].SaleMoney = CommonUtils.RoundMoney(ticketInfo.GoodsList[ticketInfo.GoodsList.Count - 1].Price * ticketInfo.GoodsList[ticketInfo.GoodsList.Count - 1].SaleCount);
                    }

                    // In this branch the ticket's SaleMoney comes from the ticket totals, not from
                    // a per-line sum as in the other branch.
                    ticketInfo.SaleMoney = ticketInfo.TotalMoney - ticketInfo.TotalDiscount;
                }
                else
                {
                    // Each sub-ticket needs a saler found with mode "2". That saler's shop and
                    // person id, and its department unless the sub-ticket supplies a positive
                    // deptId, apply to every goods line of that sub-ticket.
                    foreach (var tick in paramInfo.subTickets)
                    {
                        bool result = BaseService.Common.PersonProc.GetPerson(paramInfo.storeCode, paramInfo.sktno, tick.personCode, -1, "2", out Person salerInfo, out msgInfo);
                        if (result && salerInfo != null)
                        {
                            // A positive deptId from the request overrides the saler's own
                            // department for the department/shop check below.
                            if (tick.deptId > 0)
                                deptId = tick.deptId;
                            else
                                deptId = salerInfo.PersonDeptId;
                            shopId = salerInfo.ShopID;
                            personId = salerInfo.PersonId;

                            ShopEmployeeInfo shopEmployInfo = new ShopEmployeeInfo();
                            shopEmployInfo.TicktInx = ticktInx;
                            shopEmployInfo.PersonDeptId = salerInfo.PersonDeptId;
                            shopEmployInfo.PersonCode = salerInfo.PersonCode;
                            shopEmployInfo.PersonId = salerInfo.PersonId;
                            shopEmployInfo.PersonName = salerInfo.PersonName;
                            shopEmployInfo.PersonDeptCode = salerInfo.PersonDeptCode;
                            shopEmployInfo.PersonDeptId = salerInfo.PersonDeptId;
                            shopEmployInfo.PersonDeptName = salerInfo.PersonDeptName;
                            shopEmployInfo.ShopID = salerInfo.ShopID;

                            ticketInfo.SalerInfoList.Add(shopEmployInfo);
                        }
                        else
                        {
                            msgInfo = CommonService.PubData.ErrorMsg.E2001("营业员信息查找失败！");
                            CommonService.LogHelper.Info("", "AddGoods", msgInfo.msg ?? "", "");
                            return false;
                        }
                        // tick_count is the position of a goods line within its sub-ticket, stored
                        // as SubGoodsInx.
                        int tick_count = 0;
                        foreach (var goodsInput in tick.goods)
                        {
                            CommonService.PubData.Goods goods = null;

                            // Without xshth, goods are loaded by code through GetGoodsInfo, and a
                            // miss aborts with that call's message. With xshth, only Code and Id
                            // are set, and the code must parse as an integer.
                            if (string.IsNullOrEmpty(paramInfo.xshth))
                            {
                                goods = GoodsProc.GetGoodsInfo(int.Parse(ticketInfo.StoreCode), orderJYLX, goodsInput.code, ticketInfo.OrderNo, ticketInfo.VellavanNo, out msgInfo);

                                if (goods == null)
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                goods = new Goods();
                                goods.Code = goodsInput.code;
                                goods.Id = int.Parse(goodsInput.code);
                            }

                            goods.Yd_bj = goodsInput.ydbj;
                            goods.PersonId = personId;
                            goods.Ckdd = goodsInput.ckdd;
                            goods.Spjx = goodsInput.machineType;//机器类型

                            goods.SubTicktInx = ticktInx;
                            goods.SubGoodsInx = tick_count;
                            // A guid supplied by the caller is kept; otherwise a new one is made
                            // in format "N", which is 32 hex digits without hyphens.
                            if (string.IsNullOrEmpty(goodsInput.guid))
                                goods.GoodsGuid = System.Guid.NewGuid().ToString("N");
                            else
                                goods.GoodsGuid = goodsInput.guid;
                            goods.InputCode = goodsInput.code;

                            // The request price replaces the catalogue price only when it is
                            // positive; front_discount is always taken from the request.
                            if (CommonUtils.StringToMoney(goodsInput.price) > 0)
                                goods.Price = CommonUtils.StringToMoney(goodsInput.price);
                            goods.FrontDiscount = CommonUtils.StringToMoney(goodsInput.front_discount);

                            // Count and SaleMoney are set from the request only when BulkSpType is
                            // 0; other goods keep the values they were loaded with.
                            if (goods.BulkSpType == 0)
                            {
                                goods.SaleCount = goodsInput.count;
                                goods.SaleMoney = CommonUtils.RoundMoney(goods.Price * goods.SaleCount);
                            }

                            if (string.IsNullOrEmpty(paramInfo.xshth))
                            {
                                #region 配置参数
                                // The department/shop check runs only for ordinary orders; orders
                                // with xshth skip it.
                                bool checkCSResult = GoodsProc.CheckGoodsBMOrCSMCDM(int.Parse(paramInfo.storeCode), goods, deptId, shopId, vellavanInfo, out msgInfo);
                                if (!checkCSResult)
                                {
                                    return false;
                                }
                                #endregion
                            }

                            // The ticket's SaleMoney grows by each line's net amount: SaleMoney
                            // minus Discount.
                            ticketInfo.SaleMoney += (goods.SaleMoney - goods.Discount);

                            ticketInfo.GoodsList.Add(goods);
                            tick_count++;
                        }

                        ticktInx++;
                    }
                }

                #endregion

                #region 库存不足错误提示

                // Stock is checked only without xshth. bj = 1 makes CheckStock add up quantities
                // from the goods list in memory rather than reading them from the database.
                if (string.IsNullOrEmpty(paramInfo.xshth))
                {
                    bool checkResult = CheckStock(ticketInfo, out msgInfo, 1);

                    if (!checkResult)
                    {
                        return false;
                    }
                }

                #endregion

                #region 营销员提成人员信息

                ticketInfo.TjrCode = paramInfo.tjrCode;

                #endregion

                #region 退换货号
                ticketInfo.Xshth = paramInfo.xshth;
                #endregion

                #region 配送信息
                // An explicit deliveryList wins. Otherwise, a single DELIVERYITEM is built when
                // both jDBuyerInfo and jDDeliveryInfo are present, and in all other cases
                // DeliveryList is not assigned here.
                if (paramInfo.deliveryList != null)
                {
                    ticketInfo.DeliveryList = paramInfo.deliveryList;
                }
                else if (paramInfo.jDBuyerInfo != null && paramInfo.jDDeliveryInfo != null)
                {
                    DELIVERYITEM newDx = new DELIVERYITEM()
                    {
                        originalOrderNo = ticketInfo.OrderNo,
                        originalStoreId = int.Parse(ticketInfo.StoreCode),
                        phone = paramInfo.jDBuyerInfo.phone,
                        name = paramInfo.jDBuyerInfo.name,
                        address = paramInfo.jDBuyerInfo.address,
                        azqyId = paramInfo.jDBuyerInfo.azqyId,
                        shqyId = paramInfo.jDBuyerInfo.shqyId,
                        bz = paramInfo.jDBuyerInfo.bz,
                        azfs = paramInfo.jDBuyerInfo.azfs,
                        shsd = paramInfo.jDBuyerInfo.shsd,
                        floor = paramInfo.jDBuyerInfo.floor,
                        hasElevator = paramInfo.jDBuyerInfo.hasElevator,

                        shrq = paramInfo.jDDeliveryInfo.shrq,
                        ckbm = paramInfo.jDDeliveryInfo.ckbm,
                        shfs = paramInfo.jDDeliveryInfo.shfs,
                        shlx = paramInfo.jDDeliveryInfo.shlx,
                        shqy1 = paramInfo.jDDeliveryInfo.shqy1,
                        shqy2 = paramInfo.jDDeliveryInfo.shqy2,
                        shqy3 = paramInfo.jDDeliveryInfo.shqy3,
                        shfy = paramInfo.jDDeliveryInfo.shfy,
                    };

                    ticketInfo.DeliveryList = new List<DELIVERYITEM>();
                    ticketInfo.DeliveryList.Add(newDx);
                }

                #endregion

                #region 订单操作进入
                // CSBS is "1" for every till project code except yz and zt, and "" for those two;
                // it is passed to PreparePaymoney.
                string CSBS = "";
                if (vellavanInfo.projectCode != ((int)ProjectCode.yz).ToString() && vellavanInfo.projectCode != ((int)ProjectCode.zt).ToString())
                {
                    CSBS = "1";
                }

                ticketInfo.ParentOrderno = paramInfo.parentOrderno;

                // The response below reads the ticket's totals, Jlbh and CrmServiceBillId after
                // this call. The out lists it returns are not used in this method.
                var prepared = OrderProc.PreparePaymoney(ticketInfo, null, null, out msgInfo, out List<PreSaleDateItem> ysDateList, out List<R_PromationGoods> newList, out List<R_PromationGoods> oldCloneList,
                                                        1, "", CSBS, null, "", paramInfo.xshth);

                if (!prepared)
                {
                    return false;
                }
                #endregion

                #region 保存顾客信息（来自京东配送）
                // The customer save is best effort: exceptions are logged and swallowed and
                // SaveGKXX's message is ignored, so this step never fails the order. prepared is
                // always true at this point.
                if (ticketInfo.DeliveryList != null && prepared)
                {
                    try
                    {
                        var param = PlatProc.GetSaveGKXXParam(paramInfo.storeCode, ticketInfo.DeliveryList, out string message);
                        if (param != null)
                        {
                            PlatformProc.SaveGKXX(param, out message);
                        }
                    }
                    catch (Exception exx)
                    {
                        CommonService.LogHelper.Error("保存顾客信息失败", exx);
                        CommonService.LogHelper.Info("保存顾客信息失败", "");
                    }
                }
                #endregion

                #region 返回接口数据

                R_OpenOrder RES_OpenOrder = new R_OpenOrder();
                RES_OpenOrder.goodsList = new List<R_OrderGoods>();
                // totalAmount is the gross total less discounts and preferential deductions, plus
                // tax. Example: TotalMoney 1000, TotalDiscount 100, TotalDecPreferential 20 and
                // TotalTaxMoney 0 give 880.
                RES_OpenOrder.totalAmount = CommonUtils.MoneyToString(
                    ticketInfo.TotalMoney - ticketInfo.TotalDiscount - ticketInfo.TotalDecPreferential + ticketInfo.TotalTaxMoney);
                RES_OpenOrder.totalCount = ticketInfo.TotalCount.ToString();
                RES_OpenOrder.totalTaxAmount = CommonUtils.MoneyToString(ticketInfo.TotalTaxMoney);
                RES_OpenOrder.totalDiscount = CommonUtils.MoneyToString(ticketInfo.TotalDiscount);

                // decMoney combines both deduction totals; decPreferentialMoney is filled only
                // when the preferential part is non-zero.
                RES_OpenOrder.decMoney = CommonUtils.MoneyToString(ticketInfo.TotalDecDiscount + ticketInfo.TotalDecPreferential);
                if (ticketInfo.TotalDecPreferential != 0)
                {
                    RES_OpenOrder.decPreferentialMoney = CommonUtils.MoneyToString(ticketInfo.TotalDecPreferential);
                }
                RES_OpenOrder.jlbh = ticketInfo.Jlbh.ToString();
                RES_OpenOrder.serverBillId = ticketInfo.CrmServiceBillId.ToString();
                RES_OpenOrder.orderNo = ticketInfo.OrderNo;
                RES_OpenOrder.sktno = ticketInfo.VellavanNo;
                RES_OpenOrder.storeCode = ticketInfo.StoreCode;
                RES_OpenOrder.ddly = ticketInfo.Ddly.ToString();
                RES_OpenOrder.orderFunction = ticketInfo.OrderFunction;

                foreach (Goods item in ticketInfo.GoodsList)
                {
                    R_OrderGoods goods = GoodsAssign(item);
                    RES_OpenOrder.goodsList.Add(goods);
                }

                // This repeats the member condition but builds new requests from the original
                // condType, not the card type that may have been forced earlier, and adds
                // CrmServiceBillId. A failed coupon query does not fail the order.
                if (!string.IsNullOrEmpty(paramInfo.condType) && !string.IsNullOrEmpty(paramInfo.cardNo))
                {
                    #region 优惠券 绿色通道

                    CommonService.PubData.R_QueryVipCoupon T_couponList = new R_QueryVipCoupon();
                    QMIInfo = new QueryMemberInfoReq()
                    {
                        condType = int.Parse(paramInfo.condType),
                        condValue = paramInfo.cardNo,
                        sktno = paramInfo.sktno,
                        storeCode = paramInfo.storeCode,
                        serverBillId = ticketInfo.CrmServiceBillId
                    };

                    // Coupon and pay-limit lists are attached only when the query succeeds and
                    // returns a non-null couponList.
                    if (CrmQuery.GetVipCoupon(QMIInfo, ref T_couponList, ref msgInfo))
                    {
                        if (T_couponList != null && T_couponList.couponList != null)
                        {
                            RES_OpenOrder.couponList = T_couponList.couponList;
                            RES_OpenOrder.payLimitList = T_couponList.payLimitList;
                        }
                    }
                    #endregion
                    #region 代金券

                    CommonService.PubData.R_QueryCouponCode T_codeCouponList = new R_QueryCouponCode();
                    // codedCouponType 1 selects the coded coupon query; its results are attached
                    // only when coupons is non-null.
                    QMIInfo = new QueryMemberInfoReq()
                    {
                        codedCouponType = 1,
                        condType = int.Parse(paramInfo.condType),
                        condValue = paramInfo.cardNo,
                        sktno = paramInfo.sktno,
                        storeCode = paramInfo.storeCode,
                        serverBillId = ticketInfo.CrmServiceBillId
                    };

                    if (CrmQuery.GetCouponCode(QMIInfo, ref T_codeCouponList, ref msgInfo))
                    {
                        if (T_codeCouponList != null && T_codeCouponList.coupons != null)
                        {
                            RES_OpenOrder.codeCouponPaylimit = T_codeCouponList.codeCouponPaylimit;
                            RES_OpenOrder.coupons = T_codeCouponList.coupons;
                        }
                    }
                    #endregion
                }

                // vipId and vipCode are set only when the member step attached a card.
                if (ticketInfo.Vip != null)
                {
                    RES_OpenOrder.vipId = ticketInfo.Vip.cardId;
                    RES_OpenOrder.vipCode = ticketInfo.Vip.cardCode;
                }

                res = RES_OpenOrder;

                #endregion
            }
            catch (Exception ex)
            {
                // Any exception after validation is logged, and the caller gets a generic E2001
                // message with res still null.
                CommonService.LogHelper.Error("保存开单", ex);
                msgInfo = CommonService.PubData.ErrorMsg.E2001("保存开单异常！");
                return false;
            }
            return true;
        }

       

        /// <summary>
        /// 检查库存是否可以销售
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool CheckStock(TicketInfo ticketInfo, out MsgInfo msgInfo,int bj=0)
        {
            // Returns true when every line passes, or at once when the system-wide check below
            // applies; otherwise it returns false at the first failing line.
            msgInfo = null;
            //京东的不用判断
            bool flagJD = false;
            // The project code is read with an empty till number. When it equals ProjectCode.jd
            // and the order function is yingyeyuan, every stock check is skipped.
            string projectCode = VELLAVANProc.GetProjectCode("", ((int)ConfigHardCode.XTPZMC).ToString());

            if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(((int)ProjectCode.jd).ToString()))
            {
                if (ticketInfo.OrderFunction == (int)OrderFunction.yingyeyuan)
                {
                    flagJD = true;
                }
            }

            if (flagJD)
            {
                return true;
            }

            #region 检查商品库存

            // config.KCKZFS chooses how lines without Ckdd are checked.
            var config = BaseService.Common.ConfigProc.GetConfigData(ticketInfo.StoreCode, out msgInfo);

            P_GetJDGoodStock reg = new P_GetJDGoodStock();
            R_GetJDGoodStock resd = new R_GetJDGoodStock();
            bool query = false;

            // Lines without Ckdd are checked one at a time against local limits, and only when
            // CtrlNegSell is 0 or less. Lines with Ckdd are collected into reg for a single remote
            // stock query after the loop.
            foreach (var goods in ticketInfo.GoodsList)
            {
                if (string.IsNullOrEmpty(goods.Ckdd))
                {
                    if (goods.CtrlNegSell <= 0)
                    {
                        // For KCKZFS 0 or 2, CheckGoodsCanSaleCount checks this goods Id against
                        // the whole goods list. For any other mode, the quantity already saved on
                        // the order is compared with GetGoodsCanSaleCount. Example: 3 can be sold
                        // and 5 are saved, so the check fails.
                        if (config.KCKZFS == 0 || config.KCKZFS == 2)
                        {
                            if (!GoodsProc.CheckGoodsCanSaleCount(ticketInfo.StoreCode, ticketInfo.VellavanNo, ticketInfo.OrderNo, ticketInfo.GoodsList, config.KCKZFS, out string msg1, goods.Id))
                            {
                                msgInfo = CommonService.PubData.ErrorMsg.E2001(msg1);
                                return false;
                            }
                        }
                        else
                        {
                            double canSaleCount = GoodsProc.GetGoodsCanSaleCount(goods.Id, goods.DeptId, goods.CtrlNegSell, goods.NegSell);
                            double saleCount = OrderDB.GetOrderGoodsSaleCount(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, goods.Id, goods.DeptId);

                            if (canSaleCount < saleCount)
                            {
                                msgInfo = CommonService.PubData.ErrorMsg.E2001("商品的销售数量" + saleCount + "超过了可销售数量" + canSaleCount);
                                return false;
                            }
                        }

                    }
                }
                else
                {
                    // query marks that at least one line needs the remote check.
                    query = true;

                    #region 纠错

                    // Goods with IHsfs 3 or above must use machine type Cg; any other machine type
                    // fails the whole check.
                    if (goods.IHsfs >= 3 && goods.Spjx != (int)SpjxSj.Cg)
                    {
                        msgInfo = CommonService.PubData.ErrorMsg.E2001("联营租赁商品只能选择常规机");
                        return false;
                    }

                    // Lines with Yd_bj 1 and a positive CtrlNegSell are not sent to the remote
                    // query.
                    if (goods.Yd_bj == 1 && goods.CtrlNegSell > 0)
                    {
                        continue;
                    }

                    #endregion

                    //预订商品和租赁商品，不再检查库存。
                    if (goods.Yd_bj == 0)
                    {
                        // Among lines with Yd_bj 0, goods with IHsfs 3 or above and Lykcbj 0 are
                        // also left out of the query.
                        if (goods.IHsfs >= 3 && goods.Lykcbj == 0)
                        {
                            continue;
                        }
                    }

                    PlatformService.Data.PlatformOrderData.GetJDSPKC_ITEM tmpJDinfo = new PlatformService.Data.PlatformOrderData.GetJDSPKC_ITEM();
                    tmpJDinfo.BMDM = goods.DeptCode;
                    tmpJDinfo.SPCODE = goods.Code;
                    tmpJDinfo.SPJX = goods.Spjx;
                    tmpJDinfo.CKDD = goods.Ckdd;
                    reg.List.Add(tmpJDinfo);
                    reg.storeCode = ticketInfo.StoreCode;

                    // isQueryToday comes from the config stored under store "-1". It is read again
                    // for each collected line, and the last value read is the one sent.
                    var useDbTodayStock = BaseService.Common.ConfigProc.GetConfig("-1", out msgInfo, (int)ConfigHardCode.USEDB_JDTODAY);
                    if (useDbTodayStock != null)
                    {
                        reg.isQueryToday = useDbTodayStock[0].value;
                    }
                }
            }

            // One query covers all collected lines. A failed call or an empty result list fails
            // the whole check, with whatever message GetJDGoodStock returned.
            if (query && reg.List != null && reg.List.Count > 0)
            {
                var stockFound = GetJDGoodStock(reg, out resd, out msgInfo);
                if (!(stockFound && resd != null && resd.list != null) || resd.list.Count == 0)
                {
                    return false;
                }

                // Each stock row is matched to goods lines by code, Spjx and Ckdd. A line with no
                // matching row is not checked here.
                foreach (var jdk in resd.list)
                {
                    foreach (var G in ticketInfo.GoodsList)
                    {
                        if (G.Code == jdk.spcode && G.Spjx == jdk.spjx && G.Ckdd == jdk.ckdd)
                        {
                            double count = 0;

                            // With bj 1, quantities are added up in memory over all lines with the
                            // same Id, DeptId and Ckdd. Example: two lines of the same goods with
                            // counts 2 and 3 give 5. Otherwise the saved order quantity for that
                            // Id, DeptId, Ckdd and Spjx is read.
                            if (bj == 1)
                            {
                                foreach (var G1 in ticketInfo.GoodsList)
                                {
                                    if (G.Id == G1.Id && G.DeptId == G1.DeptId && G.Ckdd == G1.Ckdd)
                                    {
                                        count += G1.SaleCount;
                                    }
                                }

                            }
                            else
                            {
                                count = OrderDB.GetOrderGoodsSaleCount(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, G.Id, G.DeptId, G.Ckdd, G.Spjx);
                            }

                            // Ckdd "1" is checked against xsbmkc and Ckdd "0" against pszxkc, each
                            // minus payedCount. Example: xsbmkc 10, payedCount 6 and count 5 fail
                            // because 5 > 4. Any other Ckdd value passes unchecked.
                            if (G.Ckdd == "1")
                            {
                                if (count > float.Parse(jdk.xsbmkc) - float.Parse(jdk.payedCount))
                                {
                                    msgInfo = CommonService.PubData.ErrorMsg.E2001("商品" + G.Name + "的销售数量" + count + "超过了销售部门可用库存" + jdk.xsbmkc + " 和已开始付款的数量:" + jdk.payedCount);
                                    return false;
                                }
                            }

                            if (G.Ckdd == "0")
                            {
                                if (count > float.Parse(jdk.pszxkc) - float.Parse(jdk.payedCount))
                                {
                                    msgInfo = CommonService.PubData.ErrorMsg.E2001("商品" + G.Name + "的销售数量" + count + "超过了配送中心可用库存" + jdk.pszxkc + " 和已开始付款的数量:" + jdk.payedCount);
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            // Reached only when no line failed, or when no line needed the remote query.
            return true;
        }
        #endregion

      
    }
}
